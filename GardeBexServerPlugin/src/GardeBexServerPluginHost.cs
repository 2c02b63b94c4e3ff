/*
 * Exposes this assembly's one plugin description to the host, creating a new instance on each
 * call.
 */
using System.Collections.Generic;
using IR.Integriti.Integration.Interface;

namespace GardeBexServerPlugin
{
  public class GardeBexServerPluginHost : IPluginHost
  {
    public List<IPluginDescription> GetPluginDescriptors() => new List<IPluginDescription>()
    {
      new GardeBexServerPluginDescription()
    };
  }
}
