// Stand-in for the host server itself, which is another program and is not rebuilt: it holds its
// records in memory, carries out the controls on them, keeps its review and the device states, and
// writes its log to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IR.Integriti.Common;
using IR.Integriti.DbObjects;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using Transitions = IR.Integriti.DbObjects.ReviewBase.Transitions;

namespace IR.Integriti.Integration.Interface
{
    public class StandInHost : IHostInterface
    {
        private readonly object m_Lock = new object();

        public List<Door> Doors { get; set; } = new List<Door>();
        public List<User> Users { get; set; } = new List<User>();
        public List<Controller> Controllers { get; set; } = new List<Controller>();
        public List<Area> Areas { get; set; } = new List<Area>();
        public List<Input> Inputs { get; set; } = new List<Input>();
        public List<Aux> Auxes { get; set; } = new List<Aux>();
        public List<Review> Review { get; } = new List<Review>();
        public Dictionary<Guid, DeviceState> DeviceStates { get; } = new Dictionary<Guid, DeviceState>();

        /// <summary>
        /// Where the host's log and its controls are written.
        /// </summary>
        public TextWriter Output { get; set; } = Console.Out;

        public bool UnlockDoor(long id, int seconds) =>
            Change(Doors, id, door => door.Locked = false, Transitions.DoorTimedUnlock, $"unlocked for {seconds} s");

        public bool UnlockDoorLatched(long id) => Change(Doors, id, door => door.Locked = false, Transitions.DoorUnlock, "unlocked");

        public bool LockDoor(long id) => Change(Doors, id, door => door.Locked = true, Transitions.DoorLock, "locked");

        public bool ArmArea(long id) => Change(Areas, id, area => area.Armed = true, Transitions.AreaArmed, "armed");

        public bool DisarmArea(long id) => Change(Areas, id, area => area.Armed = false, Transitions.AreaDisArmed, "disarmed");

        public bool SetAux(long id, bool on) =>
            Change(Auxes, id, aux => aux.On = on, on ? Transitions.AuxStateOn : Transitions.AuxStateOff, on ? "on" : "off");

        /// <summary>
        /// A pulse turns the auxiliary on for a moment and leaves it off.
        /// </summary>
        public bool PulseAux(long id) => Change(Auxes, id, aux => aux.On = false, Transitions.SingleAuxChange, "pulsed");

        public bool SetInputState(long id, GlobalState state) => Change(Inputs, id, input => input.State = state,
            state == GlobalState.On ? Transitions.GlobalStateAlarm : Transitions.GlobalStateSealed, $"state {state}");

        public void AddReview(Review review)
        {
            lock (m_Lock)
            {
                review.ID = Guid.NewGuid();
                review.UtcTime = DateTime.UtcNow;
                Review.Add(review);
            }
        }

        public List<Review> GetReviewAfter(DateTime utcTime)
        {
            lock (m_Lock)
                return Review.Where(review => review.UtcTime > utcTime).OrderBy(review => review.UtcTime).ToList();
        }

        public void WriteLog(LogVerbosity level, Sys system, string message) => Output.WriteLine($"[{level}] {system}: {message}");

        public void UpdateDeviceState(Guid deviceId, DeviceState state, string message)
        {
            lock (m_Lock)
                DeviceStates[deviceId] = state;
            Output.WriteLine($"Device {deviceId} is {state}: {message}");
        }

        private bool Change<T>(List<T> records, long id, Action<T> change, Transitions transition, string what) where T : HostRecord
        {
            lock (m_Lock)
            {
                T record = records.FirstOrDefault(r => r.ID == id);
                if (record == null)
                    return false;
                change(record);
                record.RowVersion++;
                string message = $"{typeof(T).Name} {id} '{record.Name}' {what}";
                AddReview(new Review
                {
                    Transition = transition,
                    Message = message,
                    DoorID = record is Door ? id : 0,
                    AreaID = record is Area ? id : 0,
                    InputID = record is Input ? id : 0,
                    AuxID = record is Aux ? id : 0
                });
                Output.WriteLine(message);
                return true;
            }
        }
    }
}
