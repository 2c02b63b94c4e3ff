/*
 * Serves one connection's queries, controls and event feed from the host interface. Queries order
 * a host record list by ID and map records to DorreVex details, either a page of at most PageSize
 * or the single record with an id. Controls go straight to the host and return its success flag.
 * StartReview runs a timer that polls the host's review from a moving time position, drops
 * transitions outside the filter and raises ReviewReceived with the rest; the timer, the position
 * and each read share one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorreVex;
using IR.Integriti.Common;
using IR.Integriti.DbObjects;
using IR.Integriti.Integration.Interface;
using static GardeBexServerPlugin.GardeBexPersistedConnection;
using Transitions = IR.Integriti.DbObjects.ReviewBase.Transitions;

namespace GardeBexServerPlugin
{
    /// <summary>
    /// Reads the host's records as DorreVex details, carries out controls through the host, and
    /// hands new review of the monitored transitions on through <see cref="ReviewReceived"/>.
    /// </summary>
    public class DatabaseManager
    {
        public delegate void ReviewReceivedHandler(GardeBexConnectionDetails details, IEnumerable<ReviewDetails> review);

        /// <summary>
        /// Page asks for one record more than this to learn whether another page follows.
        /// </summary>
        public const int PageSize = 50;
        private static readonly TimeSpan ReviewInterval = TimeSpan.FromMilliseconds(500);

        private readonly string m_IntegrationName;
        private readonly IHostInterface m_Host;
        /// <summary>
        /// Review whose transition is not in this list is read and stepped over, never handed on.
        /// </summary>
        private readonly List<Transitions> m_EventFilter;
        private readonly GardeBexConnectionDetails m_Details;
        /// <summary>
        /// Serialises the timer callbacks, which can overlap, so each read starts from the position
        /// the last one left.
        /// </summary>
        private readonly object m_ReviewLock = new object();
        private Timer m_ReviewTimer;
        // Time of the last review read; review after it is handed on next.
        private DateTime m_ReviewPosition = DateTime.MinValue;

        public DatabaseManager(string integrationName, IHostInterface host, string eventFilter, GardeBexConnectionDetails details)
        {
            m_IntegrationName = integrationName;
            m_Host = host;
            m_EventFilter = Misc.ConvertCommaSeparatedStringToEnumList<Transitions>(eventFilter);
            m_Details = details;
        }

        public event ReviewReceivedHandler ReviewReceived;

        #region Queries
        public List<DoorDetails> GetDoors(int startIndex, out bool moreEntities) => Page(m_Host.Doors, startIndex, out moreEntities, ToDetails);

        /// <summary>
        /// The photo is sent only when includeDetails is true; otherwise Photo is null.
        /// </summary>
        public List<UserDetails> GetUsers(bool includeDetails, int startIndex, out bool moreEntities) =>
            Page(m_Host.Users, startIndex, out moreEntities, user => ToDetails(user, includeDetails));

        public List<ControllerDetails> GetControllers(int startIndex, out bool moreEntities) => Page(m_Host.Controllers, startIndex, out moreEntities, ToDetails);

        public List<AreaDetails> GetAreas(int startIndex, out bool moreEntities) => Page(m_Host.Areas, startIndex, out moreEntities, ToDetails);

        public List<AuxDetails> GetControllerAuxOutputs(int startIndex, out bool moreEntities) => Page(m_Host.Auxes, startIndex, out moreEntities, ToDetails);

        public List<InputDetails> GetControllerInputs(int startIndex, out bool moreEntities) => Page(m_Host.Inputs, startIndex, out moreEntities, ToDetails);

        /// <summary>
        /// Each single lookup gives null when no record has the id.
        /// </summary>
        public DoorDetails GetDoor(long id) => Find(m_Host.Doors, id, ToDetails);

        public UserDetails GetUser(long id, bool includeDetails) => Find(m_Host.Users, id, user => ToDetails(user, includeDetails));

        public ControllerDetails GetController(long id) => Find(m_Host.Controllers, id, ToDetails);

        public AreaDetails GetArea(long id) => Find(m_Host.Areas, id, ToDetails);

        public AuxDetails GetControllerAux(long id) => Find(m_Host.Auxes, id, ToDetails);

        public InputDetails GetControllerInput(long id) => Find(m_Host.Inputs, id, ToDetails);

        /// <summary>
        /// One page of the records in id order; moreEntities tells whether any follow it.
        /// </summary>
        private static List<TDetails> Page<TRecord, TDetails>(IEnumerable<TRecord> records, int startIndex, out bool moreEntities, Func<TRecord, TDetails> toDetails)
            where TRecord : HostRecord
        {
            // Example: with 120 records, startIndex 50 keeps 51, so moreEntities is true and the
            // records at positions 50 to 99 are returned; startIndex 100 keeps 20 and gives false.
            // A start at or past the count gives an empty page, and a negative one skips nothing.
            List<TRecord> page = records.OrderBy(record => record.ID).Skip(startIndex).Take(PageSize + 1).ToList();
            moreEntities = page.Count > PageSize;
            return page.Take(PageSize).Select(toDetails).ToList();
        }

        private static TDetails Find<TRecord, TDetails>(IEnumerable<TRecord> records, long id, Func<TRecord, TDetails> toDetails)
            where TRecord : HostRecord where TDetails : class
        {
            TRecord record = records.FirstOrDefault(r => r.ID == id);
            return record == null ? null : toDetails(record);
        }

        private static DoorDetails ToDetails(Door door) => new DoorDetails(door.ID, door.Name, door.Locked, door.RowVersion);

        private static UserDetails ToDetails(User user, bool includeDetails) =>
            new UserDetails(user.ID, user.Name, includeDetails ? user.Photo : null, user.RowVersion);

        private static ControllerDetails ToDetails(Controller controller) => new ControllerDetails(controller.ID, controller.Name, controller.RowVersion);

        private static AreaDetails ToDetails(Area area) => new AreaDetails(area.ID, area.Name, area.Armed, area.RowVersion);

        private static AuxDetails ToDetails(Aux aux) => new AuxDetails(aux.ID, aux.Name, aux.On, aux.RowVersion);

        /// <summary>
        /// Only GlobalState.On is sent as true.
        /// </summary>
        private static InputDetails ToDetails(Input input) => new InputDetails(input.ID, input.Name, input.State == GlobalState.On, input.RowVersion);

        private static ReviewDetails ToDetails(Review review) => new ReviewDetails(review.ID, review.Message,
            GardeBexConnectionManager.ReviewTransitionToEventType(review.Transition), review.DoorID, review.AreaID,
            review.ControllerID, review.UserID, review.InputID, review.AuxID, review.UtcTime);
        #endregion

        #region Controls
        /// <summary>
        /// Unlocks for the door's own unlock time, or for DefaultDoorUnlockTime where the door keeps
        /// the host's default.
        /// </summary>
        public bool DoorUnlock(long id)
        {
            Door door = m_Host.Doors.FirstOrDefault(d => d.ID == id);
            // An unknown id gives false without calling the host. A door left at
            // Door.DefaultUnlockTime unlocks for the configured DefaultDoorUnlockTime, say 8
            // seconds, while one set to 12 unlocks for 12.
            return door != null && m_Host.UnlockDoor(id, door.UnlockTime == Door.DefaultUnlockTime ? m_Details.ServerDetails.DefaultDoorUnlockTime : door.UnlockTime);
        }

        public bool DoorUnlockLatched(long id) => m_Host.UnlockDoorLatched(id);

        public bool DoorLock(long id) => m_Host.LockDoor(id);

        public bool AreaArm(long id) => m_Host.ArmArea(id);

        public bool AreaDisarm(long id) => m_Host.DisarmArea(id);

        public bool AuxActive(long id) => m_Host.SetAux(id, true);

        public bool AuxInactive(long id) => m_Host.SetAux(id, false);

        public bool AuxPulse(long id) => m_Host.PulseAux(id);

        public bool AuxSetGlobalState(long id, GlobalState state) => m_Host.SetInputState(id, state);
        #endregion

        #region Review
        /// <summary>
        /// Review is read from the last review handed on, but from no earlier than EventLookback ago.
        /// </summary>
        public void ResetReview()
        {
            lock (m_ReviewLock)
            {
                // The position only moves forward. With a lookback of 10 minutes, a position 30
                // minutes old jumps to 10 minutes ago, while one 2 minutes old stays, so nothing
                // is resent. Without this call before StartReview the first read starts at
                // DateTime.MinValue.
                DateTime earliest = DateTime.UtcNow - m_Details.ServerDetails.EventLookback;
                if (m_ReviewPosition < earliest)
                    m_ReviewPosition = earliest;
            }
        }

        public void StartReview()
        {
            lock (m_ReviewLock)
            {
                // A second start keeps the running timer, so reads are not doubled.
                if (m_ReviewTimer == null)
                    m_ReviewTimer = new Timer(ReadReview, null, ReviewInterval, ReviewInterval);
            }
        }

        public void StopReviewReceiver()
        {
            lock (m_ReviewLock)
            {
                // Dispose does not wait for a running callback, so one read may still finish after
                // this returns.
                m_ReviewTimer?.Dispose();
                m_ReviewTimer = null;
            }
        }

        private void ReadReview(object state)
        {
            lock (m_ReviewLock)
            {
                // While sending is off the position stays put, so review from that time is handed
                // on once sending resumes, unless ResetReview moves the position first.
                if (!m_Details.SendingEvents)
                    return;
                try
                {
                    List<Review> review = m_Host.GetReviewAfter(m_ReviewPosition);
                    if (review.Count == 0)
                        return;
                    // Taken before filtering, so review the filter drops is not read again.
                    m_ReviewPosition = review.Max(r => r.UtcTime);
                    List<ReviewDetails> monitored = review.Where(r => m_EventFilter.Contains(r.Transition)).Select(ToDetails).ToList();
                    // The position has already moved, so if a handler throws, the catch logs it
                    // and that batch is not offered again.
                    if (monitored.Count > 0)
                        ReviewReceived?.Invoke(m_Details, monitored);
                }
                catch (Exception ex)
                {
                    // Logged at Error; if the host read failed, the next tick retries from the
                    // unchanged position.
                    OperationLogger.LogLine(m_Details.LoggingOracle, $"{m_IntegrationName} could not read the review", ex);
                }
            }
        }
        #endregion
    }
}
