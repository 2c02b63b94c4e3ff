// Stand-in for the host server's licensing and plug-in description interface. The licence check
// always refuses: this stand-in holds no licence, and nothing passes it.
using System;
using IR.Integriti.Integration.Interface;

namespace IR.Integriti.Integration.IntegritiInterface
{
    public interface IIntegritiPluginDescription
    {
        void AssignDeviceIntegritiAPI(DeviceInfo device, IApi integritiAPI);
    }

    public static class IntegritiLicense
    {
        public static void ValidateLicense(IHostInterface host, int versionNumber, bool initialising) =>
            throw new UnauthorizedAccessException($"The licence for version {versionNumber} is refused: the host holds no licence.");

        public static void ValidateLicenseFeature(IHostInterface host, DeviceInfo device, int featureNumber, string licenseName) =>
            throw new UnauthorizedAccessException($"The licence feature {featureNumber} of '{licenseName}' is refused: the host holds no licence.");
    }
}
