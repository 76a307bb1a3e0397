/*
 * Contract exposing the proxy settings to use for web access.
 */
namespace SIInformer2.Utils
{
    public interface IWebSetting
    {
        ProxySetting ProxySetting { get; }
    }
}
