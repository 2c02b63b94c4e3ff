using System;
using System.IO;
using GardeBexServerPlugin;
using IR.Integriti.Integration.Interface;
using Newtonsoft.Json;

namespace Example
{
    /// <summary>
    /// Does the host's part and no more: loads the plug-in into the stand-in host with the records of
    /// site.json and runs one device, with the settings XML file named on the command line, until Enter.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var host = JsonConvert.DeserializeObject<StandInHost>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.json")));
            var description = (GardeBexServerPluginDescription)new GardeBexServerPluginHost().GetPluginDescriptors()[0];
            try
            {
                description.Initialize(host);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Initialize: {ex.Message}");
            }

            var device = new DeviceInfo { DeviceId = Guid.NewGuid(), DeviceFQ = "Example device", Attributes = args.Length > 0 ? File.ReadAllText(args[0]) : null };
            var settings = (ServerConnectionDetails)description.RetrieveAttributesForDefaultEditor(device);
            device.Attributes = description.SerializeDeviceAttributes(device, settings);
            if (args.Length == 0)
                Console.WriteLine($"No settings file given: the defaults, port {settings.Port} and secret key {settings.SecretKey}:{Environment.NewLine}{device.Attributes}");

            description.AssignDeviceIntegritiAPI(device, null);
            GardeBexPersistedConnection.BeginPersistedConnection(device);
            Console.WriteLine($"Listening on port {settings.Port}. Press Enter to stop.");
            Console.ReadLine();
            description.StopPersistedConnection(device.DeviceId);
        }
    }
}
