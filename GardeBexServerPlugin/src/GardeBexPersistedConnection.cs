/*
 * Keeps per-device connection state in a static dictionary keyed by device id and runs each
 * device's listener lifecycle from it. CreateConnectionDetails must run first. It reads the server
 * settings from the device attributes, builds the database manager and logger, and stores the
 * entry. BeginPersistedConnection then looks the entry up and starts a background listener thread,
 * hooking review events to GardeBexConnectionManager. StopPersistedConnection undoes this: it
 * tears down the listener, thread, client and event hook, removes the entry, disposes the API and
 * logs the stop. The same details object is passed to the connection manager's thread and
 * handlers, so they share its state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using IR.Integration.Util;
using IR.Integriti.Common;
using IR.Integriti.DbObjects;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using System.Net.Sockets;
using DorreVex;
using System.Net;

namespace GardeBexServerPlugin
{ 
  public class GardeBexPersistedConnection
  {
    /// <summary>
    /// Mutable state for one device; DeviceId, DeviceInfo and LoggingOracle are assigned here but
    /// belong to the base class.
    /// </summary>
    public class GardeBexConnectionDetails : ConnectionDetails
    {
      private DatabaseManager m_DatabaseManager;
      private ServerConnectionDetails m_ServerDetails;
      private TcpListener m_Listener;
      private TcpClientConnection m_clientConnection;
      private Thread m_listenerThread;
      private IApi m_API;
      private bool m_Running;
      private bool m_Connected;
      private bool m_SendingEvents;

      public GardeBexConnectionDetails()
      {
      }

      public DatabaseManager DatabaseManager
      {
        get => m_DatabaseManager;
        set => m_DatabaseManager = value;
      }

      public ServerConnectionDetails ServerDetails
      {
        get => m_ServerDetails;
        set => m_ServerDetails = value;
      }

      public TcpListener Listener
      {
        get => m_Listener;
        set => m_Listener = value;
      }

      public TcpClientConnection ClientConnection
      {
        get => m_clientConnection;
        set => m_clientConnection = value;
      }

      public Thread ListenerThread
      {
        get => m_listenerThread;
        set => m_listenerThread = value;
      }

      public IApi IntegritiApi
      {
        get => m_API;
        set => m_API = value;
      }

      public bool Running
      {
        get => m_Running;
        set => m_Running = value;
      }

      public bool Connected
      {
        get => m_Connected;
        set => m_Connected = value;
      }

      public bool SendingEvents
      {
        get => m_SendingEvents;
        set => m_SendingEvents = value;
      }
    }

    /// <summary>
    /// An entry exists from CreateConnectionDetails until StopPersistedConnection, so
    /// PersistedConnectionEnabled reports that a device is registered, not that its listener is
    /// running.
    /// </summary>
    public static Dictionary<Guid, GardeBexConnectionDetails> s_activePersistedConnections =
      new Dictionary<Guid, GardeBexConnectionDetails>();

    private static IHostInterface Host => GardeBexServerPluginDescription.HostInterface;

    public static bool PersistedConnectionEnabled(Guid deviceId) =>
      s_activePersistedConnections.ContainsKey(deviceId);

    /// <summary>
    /// Throws if CreateConnectionDetails was never called for this device or the entry was removed
    /// by a stop; errors while starting are only logged, and the bool result of
    /// CreatePersistedConnection is ignored here.
    /// </summary>
    public static void BeginPersistedConnection(DeviceInfo deviceInfo)
    {
      GardeBexConnectionDetails activeConnectionDetail;
      if (!s_activePersistedConnections.TryGetValue(deviceInfo.DeviceId, out activeConnectionDetail))
        throw new Exception("No connection details are available for this device.");
      CreatePersistedConnection(activeConnectionDetail);
    }

    public static void CreateConnectionDetails(DeviceInfo deviceInfo, IApi api)
    {
      GardeBexConnectionDetails connectionDetail = new GardeBexConnectionDetails();
      connectionDetail.IntegritiApi = api;
      connectionDetail.ServerDetails = IntegrationSerializeHelper.DeserializeItem<ServerConnectionDetails>(deviceInfo.Attributes);
      connectionDetail.DeviceId = deviceInfo.DeviceId;
      connectionDetail.DeviceInfo = deviceInfo;
      // ServerDetails must deserialize to a non-null object here, because its
      // ReviewTransitionsToMonitor is read straight away.
      connectionDetail.DatabaseManager = new DatabaseManager(GardeBexServerPluginDescription.IntegrationName, Host, connectionDetail.ServerDetails.ReviewTransitionsToMonitor, connectionDetail);
      // The same comma-separated transition setting passed to the database manager is parsed into
      // enum values, which the logger receives.
      List<ReviewBase.Transitions> transitionList = Misc.ConvertCommaSeparatedStringToEnumList<ReviewBase.Transitions>(connectionDetail.ServerDetails.ReviewTransitionsToMonitor);
      connectionDetail.LoggingOracle = new LoggingOracle(connectionDetail, transitionList);

      // The indexer replaces any existing entry for this device without stopping it.
      s_activePersistedConnections[deviceInfo.DeviceId] = connectionDetail;
    }

    private static bool CreatePersistedConnection(GardeBexConnectionDetails connectionDetails)
    {
      // started becomes true only when StartListener returns without throwing; a failure is caught
      // and logged, so callers never see the exception.
      bool started = false;
      try
      {
        StartListener(connectionDetails);
        started = true;
        connectionDetails.LoggingOracle.LogConnectionStarted(connectionDetails.DeviceInfo);
      }
      catch (Exception ex)
      {
        connectionDetails.LoggingOracle.LogConnectionFailed(connectionDetails.DeviceInfo, ex);
      }
      return started;
    }

    private static void StartListener(GardeBexConnectionDetails connectionDetails)
    {
      // Binds to every local interface on the configured port; the listener is only constructed
      // here and reaches the thread through the details object.
      connectionDetails.Listener = new TcpListener(IPAddress.Any, connectionDetails.ServerDetails.Port);
      // Subscribed before the thread starts; StopConnection removes it with a new delegate, which
      // matches because delegates to the same static method compare equal.
      connectionDetails.DatabaseManager.ReviewReceived += new DatabaseManager.ReviewReceivedHandler(GardeBexConnectionManager.DatabaseManager_ReviewReceived);
      // Set before Start so the new thread sees Running as true from its first check.
      connectionDetails.Running = true;
      connectionDetails.ListenerThread = new Thread(new ParameterizedThreadStart(GardeBexConnectionManager.ClientListenerThread));
      // A background thread does not keep the process alive at shutdown.
      connectionDetails.ListenerThread.IsBackground = true;
      connectionDetails.ListenerThread.Start(connectionDetails);
      connectionDetails.LoggingOracle.Log(Sys.SW, string.Format("Listening on port {0} for device {1}.", connectionDetails.ServerDetails.Port, connectionDetails.DeviceInfo.DeviceFQ));
    }

    /// <summary>
    /// For an unknown id nothing is stopped, removed or disposed, and the logger is null, so
    /// nothing is logged either.
    /// </summary>
    public static void StopPersistedConnection(Guid deviceId)
    {
      GardeBexConnectionDetails connectionDetails;
      if (s_activePersistedConnections.TryGetValue(deviceId, out connectionDetails))
      {
        StopConnection(connectionDetails);
        s_activePersistedConnections.Remove(deviceId);
      }
      (connectionDetails?.IntegritiApi as IDisposable)?.Dispose();
      LoggingOracle loggingOracle = connectionDetails?.LoggingOracle;
      DeviceInfo deviceInfo = connectionDetails?.DeviceInfo;
      // The placeholder DeviceInfo uses the id string as its name so the stop log still identifies
      // the device when the details carry no DeviceInfo.
      if (deviceInfo == null)
      {
        deviceInfo = new DeviceInfo();
        deviceInfo.DeviceId = deviceId;
        deviceInfo.DeviceFQ = deviceId.ToString();
      }
      loggingOracle?.LogConnectionStopped(deviceInfo);
    }

    private static void StopConnection(GardeBexConnectionDetails connectionDetails)
    {
      // Running is cleared before anything else is shut down. After that, event sending, the
      // listener, the thread and the client connection are stopped in that order.
      connectionDetails.Running = false;
      GardeBexConnectionManager.StopSendingEvents(connectionDetails);
      connectionDetails.Listener?.Stop();
      if (connectionDetails.ListenerThread?.IsAlive ?? false)
        connectionDetails.ListenerThread.Abort();
      connectionDetails.ClientConnection?.Close();
      connectionDetails.LoggingOracle.Log(Sys.SW, string.Format("Persisted connection stopped for device {0}.", connectionDetails.DeviceInfo.DeviceFQ));
      // Unhooked so a stopped device no longer forwards reviews to the connection manager.
      connectionDetails.DatabaseManager.ReviewReceived -= new DatabaseManager.ReviewReceivedHandler(GardeBexConnectionManager.DatabaseManager_ReviewReceived);
      connectionDetails.Connected = false;
      connectionDetails.SendingEvents = false;
      // The review receiver is stopped last, after the flags are reset.
      connectionDetails.DatabaseManager.StopReviewReceiver();
    }

}
 }
