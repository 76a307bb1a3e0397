using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using HTMLConverter;
using Logic;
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

    /// <summary>
    /// One text for reading: its content from the cache, or downloaded into the cache by Start.
    /// </summary>
    public class DownloadTextItem : BindableObject
    {
        private bool _isStopped;
        private WebClient _client;

        public DownloadTextItem(Author author, AuthorText authorText)
        {
            Author = author;
            AuthorText = authorText;
            string fileName = Paths.GetCachedFileName(author, authorText);
            if (fileName != "" && File.Exists(fileName))
            {
                Text = File.ReadAllBytes(fileName).ConvertToString();
            }
        }

        public Author Author { get; private set; }

        public AuthorText AuthorText { get; private set; }

        /// <summary>
        /// The text's page, null until it is cached.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// The text as a FlowDocument for the built-in reader.
        /// </summary>
        public string Xaml
        {
            get { return HtmlToXamlConverter.ConvertHtmlToXaml(Text, true); }
        }

        public event DownloadTextCompleteEventHandler DownloadTextComplete;

        /// <summary>
        /// Downloads the text in the background and shows it in the download list meanwhile.
        /// </summary>
        public void Start()
        {
            string url = PluginManager.GetInstance().GetParsePlugin(Author.Properties.Parser).CombineTextUrl(Author.URL, AuthorText.RelativeURL);
            DownloadTextHelper.Invoke(() => DownloadTextHelper.Items.Add(this));
            WEB.GetInstance().DownloadData(url, (o, e) => _client = (WebClient) o, DownloadComplete);
        }

        /// <summary>
        /// Ends the download and takes the item off the list; DownloadTextComplete is not raised.
        /// </summary>
        public void Stop()
        {
            _isStopped = true;
            if (_client != null)
            {
                _client.CancelAsync();
            }
            DownloadTextHelper.Invoke(() => DownloadTextHelper.Items.Remove(this));
        }

        private void DownloadComplete(object sender, DownloadDataCompletedEventArgs e)
        {
            if (_isStopped)
            {
                return;
            }
            if (e.Error == null && !e.Cancelled)
            {
                string fileName = Paths.GetCachedFileName(Author, AuthorText);
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                File.WriteAllBytes(fileName, e.Result);
                Text = e.Result.ConvertToString();
                RaisePropertyChanged("Text");
            }
            else
            {
                LogManager.GetCurrentClassLogger().Warn("[l1]Текст '{0}' не загружен: {1}", AuthorText.Name, e.Error == null ? "отменено" : e.Error.Message);
            }
            DownloadTextHelper.Invoke(() => DownloadTextHelper.Items.Remove(this));
            DownloadTextCompleteEventHandler handler = DownloadTextComplete;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    /// <summary>
    /// The texts being downloaded, shown in the main window's download list.
    /// </summary>
    public static class DownloadTextHelper
    {
        internal static readonly ObservableCollection<DownloadTextItem> Items = new ObservableCollection<DownloadTextItem>();
        private static Dispatcher _dispatcher;

        public static void Init(ListBox listBox)
        {
            _dispatcher = listBox.Dispatcher;
            listBox.ItemsSource = Items;
        }

        /// <summary>
        /// The item of that text, with Text filled when the text is cached.
        /// </summary>
        public static DownloadTextItem Add(Author author, AuthorText authorText)
        {
            return new DownloadTextItem(author, authorText);
        }

        /// <summary>
        /// Runs on the list's thread: the list is bound to the view.
        /// </summary>
        internal static void Invoke(Action action)
        {
            if (_dispatcher == null || _dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke((Delegate) action);
            }
        }
    }
}
