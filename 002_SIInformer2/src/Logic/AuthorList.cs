using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

using SIInformer2.Readers;
using SIInformer2.Utils;
using System.Xml.Serialization;
using NLog;
using System.Windows.Threading;
using System.Windows.Resources;
using System.Windows.Interop;
using HTMLConverter;

namespace SIInformer2.Logic
{
    /// <summary>
    /// An update can end as Cancelled, Error or Complete, each reported after Start.
    /// </summary>
    public enum UpdateProgressMessage { Start, Cancelled, Error, Complete }

    /// <summary>
    /// Handlers receive both the updater and the list it works on.
    /// </summary>
    public delegate void UpdateProgressEventHandler(AuthorListUpdater authorListUpdater, UpdateProgressMessage message, AuthorList list);
}
