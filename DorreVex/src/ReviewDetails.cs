/*
 * Carries one event log entry as a plain settable data object: a Guid identity, a message, a
 * ReviewType, the numeric ids of the door, area, control module, user, input and aux it relates
 * to, and the time it was inserted. Each property reads and writes its own backing field with no
 * checks, so any value, including a null message or zero ids, is accepted. LocalTimeInserted is
 * not stored but computed on each read by converting UtcTimeInserted to the local time zone of the
 * machine reading it.
 */
using System;

namespace DorreVex
{
    /// <summary>
    /// Simple class for serializing ACM event logs between ACM and client
    /// </summary>
    public class ReviewDetails 
    {
        #region Property fields
        private Guid _id;
        private String _message;
        private ReviewType _type;
        private long _doorId;
        private long _areaId;
        private long _controlModuleId;
        private long _userId;
        private long _inputId;
        private long _auxId;
        private DateTime _utcTimeInserted;
        #endregion

        /// <summary>
        /// Leaves every field at its default (empty Guid, null message, zero ids,
        /// DateTime.MinValue) so a deserializer can fill the properties afterwards.
        /// </summary>
        public ReviewDetails() { }

        public ReviewDetails(Guid id, String message, ReviewType type, 
            long doorId, long areaId, long controlModuleId, 
            long userId, long inputId, long auxId,
            DateTime utcTimeInserted)
        {
            // Values go through the property setters, which here only store them in the matching
            // fields.
            Id = id;
            Message = message;
            ReviewType = type;
            DoorId = doorId;
            AreaId = areaId;
            ControlModuleId = controlModuleId;
            UserId = userId;
            InputId = inputId;
            AuxId = auxId;
            UtcTimeInserted = utcTimeInserted;
        }

        public Guid Id { get => _id; set => _id = value; }

        public String Message { get => _message; set => _message = value; }

        public ReviewType ReviewType { get => _type; set => _type = value; }

        public long DoorId { get => _doorId; set => _doorId = value; }

        public long AreaId { get => _areaId; set => _areaId = value; }

        public long ControlModuleId { get => _controlModuleId; set => _controlModuleId = value; }

        public long UserId { get => _userId; set => _userId = value; }

        public long InputId { get => _inputId; set => _inputId = value; }

        public long AuxId { get => _auxId; set => _auxId = value; }

        /// <summary>
        /// Date time this object was created the the UTC timezone.
        /// </summary>
        public DateTime UtcTimeInserted { get => _utcTimeInserted; set => _utcTimeInserted = value; }

        /// <summary>
        /// Date time this object was created the the local timezone.
        /// </summary>
        public DateTime LocalTimeInserted => UtcTimeInserted.ToLocalTime();
    }
}
