/*
 * Contract for downloading a URL and returning its content as bytes.
 */
namespace SIInformer2.Utils
{
    public interface ISyncDownload
    {
        byte[] DownloadData(string url);
    }
}
