// Stand-in for the host server's database objects: plain records of what the host holds.
using System;

namespace IR.Integriti.DbObjects
{
    public class HostRecord
    {
        public long ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Raised by the host at each change of the record.
        /// </summary>
        public long RowVersion { get; set; }
    }

    public class Door : HostRecord
    {
        public const int DefaultUnlockTime = 5;

        public bool Locked { get; set; } = true;

        /// <summary>
        /// Seconds a timed unlock lasts.
        /// </summary>
        public int UnlockTime { get; set; } = DefaultUnlockTime;
    }

    public class User : HostRecord
    {
        public byte[] Photo { get; set; }
    }

    public class Controller : HostRecord { }

    public class Area : HostRecord
    {
        public bool Armed { get; set; }
    }

    public class Input : HostRecord
    {
        public GlobalState State { get; set; }
    }

    public class Aux : HostRecord
    {
        public bool On { get; set; }
    }

    public enum GlobalState { Off, On }

    public class ReviewBase
    {
        public enum Transitions
        {
            AreaArmed, AreaDisArmed, AreaArmed_24Hr, AreaDisArmed_24Hr, AreaDefered, AreaAlreadyArmed, AreaAlreadyDisArmed,
            AreaAlreadyArmed_24Hr, AreaAlreadyDisArmed_24Hr, AreaExitCancelled,
            XmitAreaArmed, XmitAreaDisArmed, XmitAreaArmed_24Hr, XmitAreaDisArmed_24Hr, XmitAreaDefered, XmitAreaAlreadyArmed,
            XmitAreaAlreadyDisArmed, XmitAreaAlreadyArmed_24Hr, XmitAreaAlreadyDisArmed_24Hr, XmitAreaExitCancelled,
            DoorLock, DoorUnlock, DoorTimedLock, DoorTimedUnlock, DoorLockRefreshed, DoorUnlockRefreshed, DoorTimedLockRefreshed,
            DoorTimedUnlockRefreshed, DoorTimedUnlockUnnecessary, DoorError, DoorResume, DoorNotOpened, DoorHandleOpen, DoorNormalOpen,
            UserDeniedIn, UserDeniedOut, UserGrantedIn, UserGrantedOut, UserDeniedPassbackIn, UserDeniedPassbackOut,
            UserGrantedPassbackIn, UserGrantedPassbackOut,
            GlobalStateAlarm, GlobalStateMask, GlobalStateOrient, GlobalStateFault, GlobalStateRange, GlobalStateTamperl,
            GlobalStateTamperh, GlobalStateTamper, GlobalStateZstFail, GlobalStateLowBatt, GlobalStateCryptFail, GlobalStatePollFail,
            GlobalStateSoaking, GlobalStateSoakFail, GlobalStateIsolate, GlobalStateSealed,
            AuxStateOn, AuxStateOff, SingleAuxChange,
            XmitStateAlarm, XmitStateTamperl, XmitStateTamperh, XmitStateTamper, XmitStateIsolate, XmitStateSealed,
            IsolateStateAlarm, IsolateStateTamperl, IsolateStateTamperh, IsolateStateTamper, IsolateStateIsolate, IsolateStateSealed,
            ZSTStateAlarm, ZSTStateTamperl, ZSTStateTamperh, ZSTStateTamper, ZSTStateIsolate, ZSTStateSealed,
            ControllerConnected, ControllerDisconnected
        }
    }

    /// <summary>
    /// One line of the host's event log.
    /// </summary>
    public class Review : ReviewBase
    {
        public Guid ID { get; set; }

        public Transitions Transition { get; set; }

        public string Message { get; set; }

        public long DoorID { get; set; }

        public long AreaID { get; set; }

        public long ControllerID { get; set; }

        public long UserID { get; set; }

        public long InputID { get; set; }

        public long AuxID { get; set; }

        public DateTime UtcTime { get; set; }
    }
}
