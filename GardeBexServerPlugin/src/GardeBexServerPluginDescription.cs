/*
 * Acts as the host-facing entry point for the integration. Initialize stores the host interface in
 * a static property that GardeBexPersistedConnection reads, validates the license and registers a
 * label modifier, which Unload removes again. A device's settings are a ServerConnectionDetails
 * serialized into its attributes, and the editor and serialize methods convert between the two
 * forms. The persisted-connection calls are forwarded to GardeBexPersistedConnection: assigning
 * the API creates the details, begin checks the license and feature first, and stop tears the
 * connection down.
 */
using System;
using System.IO;
using System.Reflection;
using IR.Integration.Util;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Integriti.Integration.IntegritiInterface;

namespace GardeBexServerPlugin
{
  public partial class GardeBexServerPluginDescription : IPluginDescription, ISpecifyTargetProcessorType, IUseDefaultConfigurationEditor, IIntegritiPluginDescription, IPersistedConnection
  {
    /// <summary>
    /// Null until Initialize runs; shared with other classes through HostInterface.
    /// </summary>
    private static IHostInterface s_HostInterface;
    public const int REQUIRED_VERSION_NUMBER = 21;
    public const string LICENSE_NAME = "GardeBex Integration";
    public const int FEATURE_NUMBER = 41;

    public static IHostInterface HostInterface
    {
      get => s_HostInterface;
      private set => s_HostInterface = value;
    }

    /// <summary>
    /// A fixed id, so every instance reports the same plugin identity.
    /// </summary>
    public Guid PluginId => new Guid("4b3f0585-5000-41c2-8395-fe26e120a6e0");

    public static string IntegrationName => "GardeBex Integration";

    /// <summary>
    /// For an assembly at "...\GardeBexServerPlugin.dll" this gives "GardeBex Integration -
    /// GardeBexServerPlugin".
    /// </summary>
    public string PluginName =>
      IntegrationName + " - " + Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);

    public void Initialize(IHostInterface hostInterface)
    {
      HostInterface = hostInterface;
      // The host is stored before validation because the license check takes it as an argument.
      IntegritiLicense.ValidateLicense(HostInterface, REQUIRED_VERSION_NUMBER, true);
      LabelModifier.AddModifier(CaptionHelper.GetCaption(IntegrationName), new LabelDelegate(LabelForPlugin));
    }

    public void Unload()
    {
      // A new delegate to the same method on this instance compares equal to the one added in
      // Initialize, so removal works.
      LabelModifier.RemoveModifier(CaptionHelper.GetCaption(IntegrationName), new LabelDelegate(LabelForPlugin));
    }

    public DeviceType RetrieveNewDeviceType() => DeviceType.SoftwareRecord;

    public Type RetrieveEditorType(DeviceInfo context) => null;

    /// <summary>
    /// Anything other than a ServerConnectionDetails serializes to null.
    /// </summary>
    public string SerializePluginObject(object data) =>
      data is ServerConnectionDetails
        ? IntegrationSerializeHelper.SerializeItem<ServerConnectionDetails>(data as ServerConnectionDetails)
        : null;

    public IDeviceConnection CreateDeviceConnection(DeviceInfo deviceInfo) => null;

    public Type RetrieveDeviceConnectionType(DeviceInfo deviceInfo) => null;

    public ProcessorType GetTargetProcessorType() => ProcessorType.MercuryIP;

    public object RetrieveAttributesForDefaultEditor(DeviceInfo context)
    {
      ServerConnectionDetails serverConnectionDetails =
        IntegrationSerializeHelper.DeserializeItem<ServerConnectionDetails>(context.Attributes);
      // Falls back to default settings so the editor always receives an object, even for a new
      // device with no attributes.
      if (serverConnectionDetails == null)
        serverConnectionDetails = new ServerConnectionDetails();
      return serverConnectionDetails;
    }

    public string SerializeDeviceAttributes(DeviceInfo context, object attributes) => !(attributes is ServerConnectionDetails) ? null : IntegrationSerializeHelper.SerializeItem<ServerConnectionDetails>(attributes as ServerConnectionDetails);

    public object RetrieveCustomRepositoryEditorForField(DeviceInfo context, string fieldName) => null;

    public string RetrieveIntegrationKey() => "XProtectACM";

    public void AssignDeviceIntegritiAPI(DeviceInfo device, IApi integritiAPI) => GardeBexPersistedConnection.CreateConnectionDetails(device, integritiAPI);

    /// <summary>
    /// Both the license and the feature are checked before the connection is started.
    /// </summary>
    public void BeginPersistedConnection(DeviceInfo device)
    {
      IntegritiLicense.ValidateLicense(HostInterface, REQUIRED_VERSION_NUMBER, false);
      IntegritiLicense.ValidateLicenseFeature(HostInterface, device, FEATURE_NUMBER, IntegrationName);
      GardeBexPersistedConnection.BeginPersistedConnection(device);
    }

    public void StopPersistedConnection(Guid deviceId) => GardeBexPersistedConnection.StopPersistedConnection(deviceId);
  }
}
