/*
 * Defines the shared enumerations for exchanged messages: the message kind, the request kind, what
 * a query or control targets, how a request ended, and the event categories reported. Each member
 * has an explicit integer, so the numbers fix the values, not the order of declaration. Changing a
 * number changes what any stored or serialized integer maps to. ControlType and ReviewType members
 * also carry System.ComponentModel Description attributes. Their readable text is separate from
 * the member name and can be read back through reflection.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace DorreVex
{
    /// <summary>
    /// There are three message kinds, numbered 0 to 2. In C#, any other integer can still be cast
    /// to this type, but it names no member.
    /// </summary>
    public enum DataType
    {
        Request = 0,
        Response = 1,
        Event = 2,

    }

    /// <summary>
    /// Query (0) and SingleEntityQuery (3) are separate values, so code that switches on this type
    /// must handle each one on its own.
    /// </summary>
    public enum RequestType
    {
        Query = 0,
        Control = 1,
        StartSendEvents = 2,
        SingleEntityQuery = 3,

    }

    /// <summary>
    /// These are the entity categories a query can target, numbered 0 to 5 in declaration order.
    /// </summary>
    public enum QueryType
    {
        Doors = 0,
        Users = 1,
        Controllers = 2,
        Areas = 3,
        Inputs = 4,
        Auxes = 5,

    }
    
    /// <summary>
    /// default(ControlType) is UnlockDoor (0), so an unset field reads as an unlock command. Each
    /// Description gives a spelled-out label, for example AuxOff shows as "Auxiliary Off".
    /// </summary>
    public enum ControlType
    {
        [Description("Unlock Door")] UnlockDoor = 0,
        [Description("Timed Unlock Door")] TimedUnlockDoor = 1,
        [Description("Lock Door")] LockDoor = 2,
        [Description("Arm Area")] ArmArea = 3,
        [Description("Disarm Area")] DisarmArea = 4,
        /// <summary>
        /// Unknown takes value 5 in the middle of the list, with AuxOff through AuxPulse (6 to 11)
        /// after it. A numeric range therefore cannot separate real commands from this case, so
        /// compare against members explicitly.
        /// </summary>
        [Description("Unknown")] Unknown = 5,
        [Description("Auxiliary Off")] AuxOff = 6,
        [Description("Auxiliary On")] AuxOn = 7,
        [Description("Restore Input")] RestoreInput = 8,
        [Description("Alarm Input")] AlarmInput = 9,
        [Description("Tamper Input")] TamperInput = 10,
        [Description("Auxiliary Pulse")] AuxPulse = 11

    }
    /// <summary>
    /// Success is 0, the default value of the type, so an unassigned RequestResult reads as
    /// Success.
    /// </summary>
    public enum RequestResult
    {
        Success = 0,
        Error = 1,
        Disconnected = 2,
        NoResponse = 3,
        DisabledInSettings = 4,
        UnknownRequest = 5,

    }
    /// <summary>
    /// Event categories are numbered contiguously from 0 to 80 and grouped by subject: area, Xmit,
    /// door, user, input state, aux, Xmit state, isolate state, zone self-test and controller.
    /// </summary>
    public enum ReviewType
    {
        [Description("Area Armed")] AreaArmed = 0,
        [Description("Area Dis-Armed")] AreaDisArmed = 1,
        [Description("Area 24 Hour Armed")] AreaArmed_24Hr = 2,
        [Description("Area 24 Hour Dis-Armed")] AreaDisArmed_24Hr = 3,
        [Description("Area Deferred")] AreaDefered = 4,
        [Description("Area Already Armed")] AreaAlreadyArmed = 5,
        [Description("Area Already Dis-Armed")] AreaAlreadyDisArmed = 6,
        [Description("Area Already 24 Hour Armed")] AreaAlreadyArmed_24Hr = 7,
        [Description("Area Already 24 Hour Dis-Armed")] AreaAlreadyDisArmed_24Hr = 8,
        [Description("Area Exit Cancelled")] AreaExitCancelled = 9,

        /// <summary>
        /// This group mirrors the area group above in the same order, offset by 10. For example,
        /// AreaArmed 0 pairs with XmitAreaArmed 10, and AreaExitCancelled 9 pairs with
        /// XmitAreaExitCancelled 19.
        /// </summary>
        [Description("Xmit Armed")] XmitAreaArmed = 10,
        [Description("Xmit Dis-Armed")] XmitAreaDisArmed = 11,
        [Description("Xmit 24 Hour Armed")] XmitAreaArmed_24Hr = 12,
        [Description("Xmit 24 Hour Dis-Armed")] XmitAreaDisArmed_24Hr = 13,
        [Description("Xmit Deferred")] XmitAreaDefered = 14,
        [Description("Xmit Already Armed")] XmitAreaAlreadyArmed = 15,
        [Description("Xmit Already Dis-Armed")] XmitAreaAlreadyDisArmed = 16,
        [Description("Xmit 24 Hour Already Armed")] XmitAreaAlreadyArmed_24Hr = 17,
        [Description("Xmit 24 Hour Already Dis-Armed")] XmitAreaAlreadyDisArmed_24Hr = 18,
        [Description("Xmit Exit Cancelled")] XmitAreaExitCancelled = 19,

        [Description("Door Lock")] DoorLock = 20,
        [Description("Door Unlock")] DoorUnlock = 21,
        [Description("Door Timed Lock")] DoorTimedLock = 22,
        [Description("Door Timed Unlock")] DoorTimedUnlock = 23,
        [Description("Door Lock Refreshed")] DoorLockRefreshed = 24,
        [Description("Door Unlock Refreshed")] DoorUnlockRefreshed = 25,
        [Description("Door Timed Lock Refreshed")] DoorTimedLockRefreshed = 26,
        [Description("Door Timed Unlock Refreshed")] DoorTimedUnlockRefreshed = 27,
        [Description("Door Timed Unlock Unnecessary")] DoorTimedUnlockUnnecessary = 28,
        [Description("Door Error")] DoorError = 29,
        /// <summary>
        /// The label does not always follow the member name: DoorResume shows as "Door Override
        /// Cancelled". Renaming a member therefore leaves its label unchanged.
        /// </summary>
        [Description("Door Override Cancelled")] DoorResume = 30,
        [Description("Door Not Opened")] DoorNotOpened = 31,
        /// <summary>
        /// DoorHandleOpen and DoorNormalOpen are told apart in their labels by whether the door
        /// opened while locked or during free access.
        /// </summary>
        [Description("Door Opened (While Locked)")] DoorHandleOpen = 32,
        [Description("Door Opened (Free Access)")] DoorNormalOpen = 33,

        [Description("User Denied In")] UserDeniedIn = 34,
        [Description("User Denied Out")] UserDeniedOut = 35,
        [Description("User Granted In")] UserGrantedIn = 36,
        [Description("User Granted Out")] UserGrantedOut = 37,
        [Description("User Denied In (Passback)")] UserDeniedPassbackIn = 38,
        [Description("User Denied Out (Passback)")] UserDeniedPassbackOut = 39,
        [Description("User Granted In (Passback)")] UserGrantedPassbackIn = 40,
        [Description("User Granted Out (Passback)")] UserGrantedPassbackOut = 41,

        /// <summary>
        /// GlobalState members carry labels starting with "Input State", and the Tamperl and
        /// Tamperh suffixes read as Tamper Low and Tamper High.
        /// </summary>
        [Description("Input State Alarm")] GlobalStateAlarm = 42,
        [Description("Input State Mask")] GlobalStateMask = 43,
        [Description("Input State Orient")] GlobalStateOrient = 44,
        [Description("Input State Fault")] GlobalStateFault = 45,
        [Description("Input State Range")] GlobalStateRange = 46,
        [Description("Input State Tamper Low")] GlobalStateTamperl = 47,
        [Description("Input State Tamper High")] GlobalStateTamperh = 48,
        [Description("Input State Tamper")] GlobalStateTamper = 49,
        [Description("Input State Zst Fail")] GlobalStateZstFail = 50,
        [Description("Input State Low Batt")] GlobalStateLowBatt = 51,
        [Description("Input State Crypt Fail")] GlobalStateCryptFail = 52,
        [Description("Input State Poll Fail")] GlobalStatePollFail = 53,
        [Description("Input State Soaking")] GlobalStateSoaking = 54,
        [Description("Input State Soak Fail")] GlobalStateSoakFail = 55,
        [Description("Input State Isolate")] GlobalStateIsolate = 56,
        [Description("Input State Sealed")] GlobalStateSealed = 57,

        [Description("Aux State On")] AuxStateOn = 58,
        [Description("Aux State Off")] AuxStateOff = 59,
        [Description("Single Aux Change")] SingleAuxChange = 60,

        /// <summary>
        /// The Xmit-state, isolate-state and zone self-test groups each list the same six states in
        /// the same order, six values apart. For example, XmitStateAlarm is 61, IsolateStateAlarm
        /// is 67 and ZSTStateAlarm is 73.
        /// </summary>
        [Description("Xmit State Alarm")] XmitStateAlarm = 61,
        [Description("Xmit State Tamper Low")] XmitStateTamperl = 62,
        [Description("Xmit State Tamper High")] XmitStateTamperh = 63,
        [Description("Xmit State Tamper")] XmitStateTamper = 64,
        [Description("Xmit State Isolate")] XmitStateIsolate = 65,
        [Description("Xmit State Sealed")] XmitStateSealed = 66,

        [Description("Isolate State Alarm")] IsolateStateAlarm = 67,
        [Description("Isolate State Tamper Low")] IsolateStateTamperl = 68,
        [Description("Isolate State Tamper High")] IsolateStateTamperh = 69,
        [Description("Isolate State Tamper")] IsolateStateTamper = 70,
        [Description("Isolate State Isolate")] IsolateStateIsolate = 71,
        [Description("Isolate State Sealed")] IsolateStateSealed = 72,

        [Description("Zone Self Test State Alarm")] ZSTStateAlarm = 73,
        [Description("Zone Self Test State Tamper Low")] ZSTStateTamperl = 74,
        [Description("Zone Self Test State Tamper High")] ZSTStateTamperh = 75,
        [Description("Zone Self Test State Tamper")] ZSTStateTamper = 76,
        [Description("Zone Self Test State Isolate")] ZSTStateIsolate = 77,
        [Description("Zone Self Test State Sealed")] ZSTStateSealed = 78,

        /// <summary>
        /// The controller connection events close the range at 80. Appending new members after them
        /// keeps every earlier value unchanged.
        /// </summary>
        [Description("Controller Connected")] ControllerConnected = 79,
        [Description("Controller Disconnected")] ControllerDisconnected = 80


    }
}
