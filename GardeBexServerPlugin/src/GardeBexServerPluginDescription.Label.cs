namespace GardeBexServerPlugin
{
  public partial class GardeBexServerPluginDescription
  {
    /// <summary>
    /// The label shown under the integration's caption is the plug-in's name.
    /// </summary>
    private string LabelForPlugin(string label) => PluginName;
  }
}
