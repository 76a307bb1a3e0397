using System.Windows;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Net;
using NLog;
using System.Runtime.Serialization.Json;
using SIInformer2.Utils;
using System.Web;

namespace SIInformer2.Readers
{
    /// <summary>
    /// Handlers get the finished item together with the standard download result arguments.
    /// </summary>
    public delegate void DownloadTextCompleteEventHandler(DownloadTextItem sender, DownloadDataCompletedEventArgs args);
}
