/*
 * Serializable pair of a plugin name and its parameter string.
 */
namespace SIInformer2.Utils
{
  [System.Serializable]
  public class PluginParams
  {
    public string Name { get; set; }
    public string Parameters { get; set; }
  }
}
