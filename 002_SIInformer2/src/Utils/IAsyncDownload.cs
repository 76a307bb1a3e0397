/*
 * Contract for downloading a URL, reporting progress and completion through the handlers passed.
 */
namespace SIInformer2.Utils
{
    using System.Net;

    public interface IAsyncDownload
    {
        byte[] DownloadData(string url, DownloadProgressChangedEventHandler progress, DownloadDataCompletedEventHandler complete);
    }
}
