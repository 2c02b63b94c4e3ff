// Stand-in for the host server's plug-in interface (the real one ships with the host program):
// only the members that the plug-in, its start and its tests call.
using System;
using System.Collections.Generic;
using IR.Integriti.Common;
using IR.Integriti.DbObjects;
using IR.Integriti.Integration.Interface.InterfaceTypes;

namespace IR.Integriti.Integration.Interface
{
    public interface IPluginHost
    {
        List<IPluginDescription> GetPluginDescriptors();
    }

    public interface IPluginDescription
    {
        void Initialize(IHostInterface hostInterface);
    }

    public interface ISpecifyTargetProcessorType { }

    public interface IUseDefaultConfigurationEditor
    {
        object RetrieveAttributesForDefaultEditor(DeviceInfo context);

        string SerializeDeviceAttributes(DeviceInfo context, object attributes);
    }

    public interface IPersistedConnection
    {
        void BeginPersistedConnection(DeviceInfo device);

        void StopPersistedConnection(Guid deviceId);
    }

    /// <summary>
    /// The API the host hands to each device; the plug-in only keeps it and disposes of it.
    /// </summary>
    public interface IApi { }

    public interface IDeviceConnection { }

    public class DeviceInfo
    {
        public Guid DeviceId { get; set; }

        public string DeviceFQ { get; set; }

        /// <summary>
        /// The device's settings, serialized by the plug-in.
        /// </summary>
        public string Attributes { get; set; }
    }

    public enum LogVerbosity { Debug, Info, Warning, Error, Fatal }

    /// <summary>
    /// What the plug-in reaches of the host: its records, its controls, its review, its log and its
    /// device states.
    /// </summary>
    public interface IHostInterface
    {
        List<Door> Doors { get; }
        List<User> Users { get; }
        List<Controller> Controllers { get; }
        List<Area> Areas { get; }
        List<Input> Inputs { get; }
        List<Aux> Auxes { get; }

        bool UnlockDoor(long id, int seconds);
        bool UnlockDoorLatched(long id);
        bool LockDoor(long id);
        bool ArmArea(long id);
        bool DisarmArea(long id);
        bool SetAux(long id, bool on);
        bool PulseAux(long id);
        bool SetInputState(long id, GlobalState state);

        /// <summary>
        /// Review inserted after the given UTC time, oldest first.
        /// </summary>
        List<Review> GetReviewAfter(DateTime utcTime);

        void WriteLog(LogVerbosity level, Sys system, string message);

        void UpdateDeviceState(Guid deviceId, DeviceState state, string message);
    }
}

namespace IR.Integriti.Integration.Interface.InterfaceTypes
{
    public enum DeviceType { SoftwareRecord }

    public enum ProcessorType { MercuryIP }

    public enum DeviceState { ERROR }
}
