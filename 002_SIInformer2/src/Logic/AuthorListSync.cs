using SIInformer2.Utils;
using SIInformer2.Readers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NLog;

namespace SIInformer2.Logic
{
    /// <summary>
    /// A sync reports Start first, then ends with either Error or Complete.
    /// </summary>
    public enum SyncProgressType { Start, Error, Complete }
   
    /// <summary>
    /// Handlers receive the sync instance itself, so one handler can serve several syncs.
    /// </summary>
    public delegate void SyncProgressEventHandler(AuthorListSync sender, SyncProgressEventHandlerArgs args);
}
