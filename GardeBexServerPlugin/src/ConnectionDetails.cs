using System;
using IR.Integriti.Integration.Interface;

namespace GardeBexServerPlugin
{
    /// <summary>
    /// What every persisted connection keeps about its device.
    /// </summary>
    public class ConnectionDetails
    {
        public Guid DeviceId { get; set; }

        public DeviceInfo DeviceInfo { get; set; }

        public LoggingOracle LoggingOracle { get; set; }
    }
}
