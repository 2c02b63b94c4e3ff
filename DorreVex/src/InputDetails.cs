using Newtonsoft.Json;

namespace DorreVex
{
    /// <summary>
    /// Simple class for serializing input about attributes between ACM and client
    /// </summary>
    public class InputDetails : EntityDetails
    {
        #region Property fields
        private readonly bool _isAlarm;
        #endregion

        public InputDetails() : base() { }

        [JsonConstructor]
        public InputDetails(long id, string name, bool isAlarm, long rowVersion) : base(id, name, rowVersion)
        {
            _isAlarm = isAlarm;
        }

        public bool IsSealed => !IsAlarm;

        public bool IsAlarm => _isAlarm;
    }
}
