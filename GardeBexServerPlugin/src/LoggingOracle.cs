/*
 * Writes a persisted connection's log lines to the host through its static HostInterface, dropping
 * any line whose level is below the LogVerbosity in the connection's server details. The named
 * helpers fix the subsystem to Sys.SW and choose the level; UpdateDeviceState also reports the new
 * state to the host. When the host interface is null, nothing is written or reported.
 */
using System;
using System.Collections.Generic;
using IR.Integriti.Common;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using static GardeBexServerPlugin.GardeBexPersistedConnection;
using Transitions = IR.Integriti.DbObjects.ReviewBase.Transitions;

namespace GardeBexServerPlugin
{
    /// <summary>
    /// Writes a connection's log lines to the host's log, leaving out those below the device's
    /// LogVerbosity.
    /// </summary>
    public class LoggingOracle
    {
        private readonly GardeBexConnectionDetails m_Details;
        /// <summary>
        /// Used only for its count in the start message.
        /// </summary>
        private readonly List<Transitions> m_Transitions;

        public LoggingOracle(GardeBexConnectionDetails details, List<Transitions> transitions)
        {
            m_Details = details;
            m_Transitions = transitions;
        }

        private static IHostInterface Host => GardeBexServerPluginDescription.HostInterface;

        public void Log(Sys system, string message, LogVerbosity level = LogVerbosity.Info)
        {
            // The comparison uses the enum's numeric order, so a line passes when its level is at
            // or above the configured one.
            if (level >= m_Details.ServerDetails.LogVerbosity)
                Host?.WriteLog(level, system, message);
        }

        public void LogConnectionStarted(DeviceInfo device) =>
            Log(Sys.SW, $"Persisted connection started for device {device.DeviceFQ}, monitoring {m_Transitions.Count} review transitions.");

        public void LogConnectionFailed(DeviceInfo device, Exception ex) =>
            Log(Sys.SW, $"Persisted connection for device {device.DeviceFQ} failed: {ex.Message}", LogVerbosity.Error);

        public void LogConnectionStopped(DeviceInfo device) => Log(Sys.SW, $"Connection to device {device.DeviceFQ} closed.");

        public void ClientConnected(Guid deviceId, string remoteEndPoint) => Log(Sys.SW, $"Client {remoteEndPoint} connected to device {deviceId}.");

        public void ClientDisconnected(Guid deviceId) => Log(Sys.SW, $"Client disconnected from device {deviceId}.");

        public void UpdateDeviceState(Guid deviceId, DeviceState state, string message)
        {
            // Logged at Error for any state, and the state still goes to the host even when this
            // log line is filtered out.
            Log(Sys.SW, $"Device {deviceId} is {state}: {message}", LogVerbosity.Error);
            Host?.UpdateDeviceState(deviceId, state, message);
        }
    }
}
