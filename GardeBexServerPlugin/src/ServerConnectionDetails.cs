/*
 * Holds the settings for one plugin connection to a GardeBex server: the listening port, a
 * generated secret key, which Integriti object kinds to synchronise, whether commands are allowed,
 * which review events to forward and how far back to replay them, and log verbosity. Each property
 * gets a usable default from its initializer, so a new instance works without setup. Category,
 * DisplayName, Display group and Description attributes group and label every visible setting in a
 * property editor. The look-back period is shown as a TimeSpan but stored as a tick count.
 */
namespace GardeBexServerPlugin
{
    #region [ - USING - ]

    // BUILTIN

    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Xml.Serialization;

    // INTEGRITI

    using IR.Integriti.DbObjects;
    using IR.Integriti.Integration.Interface;
    using IR.Integration.Util;

    // LOCAL

    using DorreVex;

    #endregion

    /// <summary>
    /// This entity describes the objects (properties) with respect to setting up a connection to a Vendor/System.
    /// <para>
    /// It is for the plugin to do the work of connecting to that system.
    /// </para>
    /// </summary>
    [Serializable]
    public class ServerConnectionDetails
    {
        /// <summary>
        /// Property initializers run before the constructor body, so these assignments are the
        /// final values: Port ends at 85 and SecretKey at the Guid made here, replacing the one
        /// made by the initializer.
        /// </summary>
        public ServerConnectionDetails()
        {
            Port = 85;
            // A fresh key is made for each new instance; when XmlSerializer restores a saved
            // instance it sets properties after this constructor runs, so the stored key replaces
            // this one.
            SecretKey = Guid.NewGuid();
        }

        /// <summary>
        /// The setter accepts any int with no range check, so values outside the valid TCP port
        /// range are not rejected here.
        /// </summary>
        [Category("Connection")]
        [Display(GroupName = "Connection/")]
        [Description("The port to receive requests from the Milestone server on")]
        [DisplayName("Port")]
        public int Port { get; set; } = 85;

        /// <summary>
        /// ReadOnly(true) only stops editing in the property editor; the key is generated, never
        /// typed in, and code can still assign it.
        /// </summary>
        [Category("Connection")]
        [DisplayName("Secret Key")]
        [Display(GroupName = "Connection/")]
        [Description("Enter this key into the settings in the Milestone plugin")]
        [ReadOnly(true)]
        public Guid SecretKey { get; set; } = Guid.NewGuid();

        [Category("Synchronisation")]
        [Display(GroupName = "Synchronisation/")]
        [Description("Select to synchronise Integriti Areas with the selected GardeBex Server")]
        [DisplayName("Synchronise Areas")]
        public bool SynchroniseAreas { get; set; } = true;

        [Category("Synchronisation")]
        [Display(GroupName = "Synchronisation/")]
        [Description("Select to synchronise Integriti Controllers with the selected GardeBex Server")]
        [DisplayName("Synchronise Controllers")]
        public bool SynchroniseControllers { get; set; } = true;

        [Category("Synchronisation")]
        [Display(GroupName = "Synchronisation/")]
        [Description("Select to synchronise Integriti Doors with the selected GardeBex Server")]
        [DisplayName("Synchronise Doors")]
        public bool SynchroniseDoors { get; set; } = true;

        [Category("Synchronisation")]
        [Display(GroupName = "Synchronisation/")]
        [Description("Select to synchronise Integriti Users with the selected GardeBex Server")]
        [DisplayName("Synchronise Users")]
        public bool SynchroniseUsers { get; set; } = true;

        /// <summary>
        /// Has effect alongside SynchroniseUsers; turning it off shortens GardeBex start-up.
        /// </summary>
        [Category("Synchronisation")]
        [Display(GroupName = "Synchronisation/")]
        [Description("Select to synchronise Integriti Users' Photos with the selected GardeBex Server. De-selecting this can help speed up the start-up time of the GardeBex system.")]
        [DisplayName("Synchronise User Photos")]
        public bool SynchroniseUserPhotos { get; set; } = true;

        [Category("Synchronisation")]
        [Display(GroupName = "Synchronisation/")]
        [Description("Select to synchronise Integriti Inputs with the selected GardeBex Server")]
        [DisplayName("Synchronise Inputs")]
        public bool SynchroniseInputs { get; set; } = true;

        [Category("Synchronisation")]
        [Display(GroupName = "Synchronisation/")]
        [Description("Select to synchronise Integriti Auxiliaries with the selected GardeBex Server")]
        [DisplayName("Synchronise Auxiliaries")]
        public bool SynchroniseAuxes { get; set; } = true;

        [Category("Commands")]
        [Display(GroupName = "Commands/")]
        [Description("Select to allow the selected GardeBex Server to perform commands on the Integriti System")]
        [DisplayName("Allow Commands")]
        public bool AllowCommands { get; set; } = true;

        /// <summary>
        /// Value is in seconds; any int is accepted, including zero or negative, as nothing here
        /// checks the range.
        /// </summary>
        [Category("Commands")]
        [Display(GroupName = "Commands/")]
        [Description("When using the “Timed Unlock Door” command from Milestone, the door will unlock based on the default number of seconds specified.  \n" +
            "This is only valid where the door unlock time in Integriti has not been changed and remains at the default, i.e. if the door unlock time has been set to “7 seconds” in Integriti (instead of the default of 5 seconds), the door unlock time in Integriti will override this setting and the “Timed Unlock Door” command from Milestone will unlock the door for 7 seconds to follow the settings in Integriti.")]
        [DisplayName("Default Door Unlock Time (Seconds)")]
        public int DefaultDoorUnlockTime { get; set; } = 5;

        /// <summary>
        /// The default joins every ReviewType name with commas and no spaces, so all transitions
        /// are monitored until the user narrows the list; this class does not check that stored
        /// names still exist in the enum.
        /// </summary>
        [Category("Events")]
        [EnumList(typeof(ReviewType))]
        [DisplayName("Review Transitions To Monitor")]
        [Display(GroupName = "Events/")]
        [Description(
            "Select the types of Review Transitions to send to Milestone.  By default, all Review Transitions are selected.  A corresponding Alarm Definition will need to be created in Milestone for the event to appear in Milestone’s Alarm Manager.")]
        public string ReviewTransitionsToMonitor { get; set; } = string.Join(",", Enum.GetNames(typeof(ReviewType)));

        /// <summary>
        /// Review messages carry the events and state changes the GardeBex relies on, so
        /// turning this off stops those updates.
        /// </summary>
        [Category("Events")]
        [Description("Select to send details of new Review Messages to the selected Milestone Event Server.\n" +
                                    "This is necessary to receive events and state changes in the GardeBex")]
        [DisplayName("Send Review Messages")]
        [Display(GroupName = "Events/")]
        public bool SendReviewMessages { get; set; } = true;

        /// <summary>
        /// Backing store for EventLookback and the form that gets persisted, because EventLookback
        /// is XmlIgnore. The default is one day: 24 h × 3600 s × 10,000,000 ticks/s =
        /// 864,000,000,000 ticks. Browsable(false) hides it from the property editor.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        public long EventLookbackTicks { get; set; } = TimeSpan.FromDays(1).Ticks;

        [Display(GroupName = "Events/")]
        [XmlIgnore]
        [TimeEditor(MinimumValueMS = 0, MaximumValueMS = 429496729500L, EditMask = @"hh 'hours' mm 'mins'")]
        [Description("Select the maximum number of hours to look back through Review when the server is offline.\r\n" +
                             "e.g. If set to 24 hours, and the connection to GardeBex is offline for 30 hours, the earliest 6 hours of Review won't be sent to GardeBex. " +
                             "However, if the connection is only offline for 12 hours, all missed Review records will be synchronised.")]
        [DisplayName("Event Look-back (Hours)")]
        [Category("Events")]
        public TimeSpan EventLookback
        {
            // TimeSpan is itself a tick count, so this conversion and the setter below are exact.
            // Setting 30 hours stores 1,080,000,000,000 ticks and reads back as 30 hours.
            get => TimeSpan.FromTicks(EventLookbackTicks);
            set => EventLookbackTicks = value.Ticks;
        }

        /// <summary>
        /// Defaults to Warning, so lower-level logs are dropped unless the user lowers the level.
        /// </summary>
        [Category("Logging")]
        [DisplayName("Log Verbosity")]
        [Display(GroupName = "Logging/")]
        [Description("Only logs of the specified level or higher will be logged.\r\n" +
                             "If Warning is selected, only Warning, Error and Fatal logs will be written to the log.")]
        public LogVerbosity LogVerbosity { get; set; } = LogVerbosity.Warning;

        /// <summary>
        /// Returns only the port, so a default instance shows as "85", and two connections on the
        /// same port display identically.
        /// </summary>
        public override string ToString()
        {
            return $"{Port}";
        }
    }
}
