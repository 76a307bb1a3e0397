/*
 * Contract for update settings: a base URL, an ignorable hash, and saving.
 */
namespace SIInformer2.Utils
{
    public interface IUpdateSetting
    {
        string UpdateBaseUrl { get; set; }
        int IgnorableHashUpdate { get; set; }
        void SaveUpdateSetting();
    }
}
