/*
 * Lets the user collect candidate author addresses from the clipboard or a file, check them in the
 * background, and move recognized ones into the main author list. Imported text is scanned for
 * http addresses, which go into a DetectableAuthorListVM. Analyze then hands the waiting entries
 * and a copy of the main list to a BackgroundWorker. WorkerDoWork resolves each address and
 * reports a status per entry, WorkerProgressChanged applies that status to the entry, and
 * WorkerRunWorkerCompleted re-enables the list and sorts it. Most commands bound from the markup
 * are enabled only while the single _worker field is not busy.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.XPath;
using Logic;
using Microsoft.Win32;
using NLog;
using SIInformer2.Logic;
using SIInformer2.Utils;

#endregion

namespace SIInformer2.Window
{
    /// <summary>
    /// Логика взаимодействия для pageaddauthorsusercontrol.xaml
    /// </summary>
    public partial class PageAddAuthorsUserControl
    {
        /// <summary>
        /// Registered as a dependency property so that bindings are told when the view model
        /// instance is replaced; the constructor sets it once.
        /// </summary>
        private static readonly DependencyProperty DetectableAuthorListVMProperty = DependencyProperty.Register("DetectableAuthorListVM", typeof (DetectableAuthorListVM),typeof (PageAddAuthorsUserControl));
        private readonly Logger _log;

        private readonly Regex _regex = new Regex(@"http://([\w+?\.\w+])+([a-zA-Z0-9\~\!\@\#\$\%\^\&amp;\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*)?", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

        /// <summary>
        /// Holds the most recent analysis worker. Each Analyze call replaces it, and WorkerIsBusy
        /// and the cancel paths look only at this instance.
        /// </summary>
        private BackgroundWorker _worker;

        public PageAddAuthorsUserControl()
        {
            InitializeComponent();

            _log = LogManager.GetCurrentClassLogger();
            lbLog.ItemsSource = MainFilteredLogger.GetInstance().L2Messages;

            CloseCommand = new SimpleCommand
            {
                ExecuteDelegate = o =>
                {
                    // Clears the candidates and asks any running analysis to stop before leaving
                    // the page. Cancellation is only a request: the worker stops at its next
                    // per-author check.
                    DetectableAuthorListVM.Clear();
                    if (_worker != null)
                        _worker.CancelAsync();
                    MainWindow.GetInstance().SwitchToPage(PageType.MainWindowPage, null);
                }
            };

            InsertFromClipboardCommand = new SimpleCommand
            {
                ExecuteDelegate = o => InsertFromClipboard(),
                CanExecuteDelegate = o => !WorkerIsBusy && System.Windows.Clipboard.ContainsText()
            };

            InsertFromFileCommand = new SimpleCommand
            {
                ExecuteDelegate = o => InsertFromFile(),
                CanExecuteDelegate = o => !WorkerIsBusy,
            };

            ClearListCommand = new SimpleCommand
            {
                ExecuteDelegate = o =>
                {
                    DetectableAuthorListVM.Clear();
                    _log.Info("[l2]Список очищен");
                    // Makes WPF re-evaluate the CanExecute delegates, since an empty list now
                    // disables Clear, Start and Add All.
                    CommandManager.InvalidateRequerySuggested();
                },
                CanExecuteDelegate = o => !WorkerIsBusy && DetectableAuthorListVM.GetCount() != 0
            };
            StopAnalizeCommand = new SimpleCommand
            {
                ExecuteDelegate = o =>
                {
                    if (_worker != null)
                        _worker.CancelAsync();
                    _log.Info("[l2]Анализ авторов останавливается");
                },
                CanExecuteDelegate = o => WorkerIsBusy
            };
            StartAnalizeCommand = new SimpleCommand
            {
                ExecuteDelegate = o => Analyze(),
                CanExecuteDelegate = o => !WorkerIsBusy && DetectableAuthorListVM.GetList(DetectableAuthorType.AnalyzeWait).Count != 0
            };

            AddAllCommand = new SimpleCommand
            {
                ExecuteDelegate = o => AddAllDetectabledAuthorsToList(),
                CanExecuteDelegate = o => !WorkerIsBusy && DetectableAuthorListVM.GetList(DetectableAuthorType.OneParser).Count != 0
            };
            // Assigned after the commands exist, because their CanExecute delegates read this
            // property.
            DetectableAuthorListVM = new DetectableAuthorListVM();
            CommandManager.InvalidateRequerySuggested();

            // The control is its own binding source, so the markup reaches the commands and
            // DetectableAuthorListVM directly.
            DataContext = this;
        }

        public DetectableAuthorListVM DetectableAuthorListVM
        {
            get { return (DetectableAuthorListVM)GetValue(DetectableAuthorListVMProperty); }
            set { SetValue(DetectableAuthorListVMProperty, value); }
        }

        public SimpleCommand CloseCommand { get; set; }
        public SimpleCommand ClearListCommand { get; set; }
        public SimpleCommand InsertFromClipboardCommand { get; set; }
        public SimpleCommand InsertFromFileCommand { get; set; }
        public SimpleCommand StopAnalizeCommand { get; set; }
        public SimpleCommand StartAnalizeCommand { get; set; }
        public SimpleCommand AddAllCommand { get; set; }

        public RoutedCommand PreviewCommand { get; set; }

        private bool WorkerIsBusy
        {
            get { return _worker != null && _worker.IsBusy; }
        }

        private void AddAllDetectabledAuthorsToList()
        {
            // GetList returns a copy, so removing entries inside the loop does not disturb the
            // iteration. An entry is removed only after AddAuthor succeeds; if AddAuthor throws,
            // the entry stays and only a message is logged.
            foreach (var detectableAuthor in DetectableAuthorListVM.GetList(DetectableAuthorType.OneParser))
            {
                try
                {
                    AuthorListVM.GetInstance().AddAuthor(detectableAuthor.InnerAuthor);
                    DetectableAuthorListVM.Remove(detectableAuthor);
                    _log.Info("[l2]" + "Автор '{0}' добавлен в список".Fmt(detectableAuthor.Name));
                }
                catch (Exception)
                {
                    _log.Info("[l2]" + "Автора '{0}' добавить не удалось".Fmt(detectableAuthor.Name));
                }
            }
        }

        private void InsertFromFile()
        {
            var fileDialog = new OpenFileDialog
            {
                Filter = "Все файлы (*.*)|*.*"
            };
            if (fileDialog.ShowDialog() == true && File.Exists(fileDialog.FileName))
            {
                _log.Info("[l2]" + "Открывается файл '{0}'".Fmt(fileDialog.FileName));
                // The bytes are read once and reused for every decoding attempt below.
                var bytes = File.ReadAllBytes(fileDialog.FileName);
                _log.Info("[l2]Кодировка UTF8");
                var text = Encoding.UTF8.GetString(bytes);
                XPathNodeIterator iterator;
                // Any parse failure, such as text that is not XML, leaves iterator null, and the
                // file is then treated as plain text.
                try
                {
                    var sr = new System.IO.StringReader(text);
                    var xPathDocument = new System.Xml.XPath.XPathDocument(sr);
                    var navigator = xPathDocument.CreateNavigator();
                    iterator = navigator.Select(@"/ArrayOfAuthor/Author");
                    
                }
                catch (Exception)
                {
                    iterator = null;
                }
                if (iterator != null && iterator.Count > 0)
                {
                    var result = MessageBox.Show(@"Формат файла соответствует формату SIinformer'а.{0}Интерпретировать файл в этом формате?{0}{0}При этом возможно сохранение дополнительной информации об авторе:{0}имени, комментарии, категории.".Fmt(Environment.NewLine), @"Вопрос", MessageBoxButton.YesNo);
                    switch (result)
                    {
                        case MessageBoxResult.No:
                            break;
                        
                        case MessageBoxResult.Yes:
                            // Imports the entries with their name, comment and category, then
                            // returns. The multi-encoding scan and the Analyze call below are
                            // skipped for this file.
                            AddAsOldSiinformer(iterator);
                            return;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                // The same bytes are decoded with six encodings in turn, because the file's
                // encoding is unknown. DetectableAuthorListVM.Add drops addresses already found,
                // so each logged count shows only what that decoding added. For example, if UTF8
                // yields 5 addresses and 1251 yields the same 5, the 1251 step logs 0.
                int countOld = DetectableAuthorListVM.GetCount();
                AddAsText(text);
                _log.Info("[l2]" + "В список добавлено {0} авторов".Fmt(DetectableAuthorListVM.GetCount() - countOld));
                _log.Info("[l2]Кодировка UTF7");
                countOld = DetectableAuthorListVM.GetCount();
                AddAsText(Encoding.UTF7.GetString(bytes));
                _log.Info("[l2]" + "В список добавлено {0} авторов".Fmt(DetectableAuthorListVM.GetCount() - countOld));
                _log.Info("[l2]Кодировка UTF32");
                countOld = DetectableAuthorListVM.GetCount();
                AddAsText(Encoding.UTF32.GetString(bytes));
                _log.Info("[l2]" + "В список добавлено {0} авторов".Fmt(DetectableAuthorListVM.GetCount() - countOld));
                _log.Info("[l2]Кодировка Unicode");
                countOld = DetectableAuthorListVM.GetCount();
                AddAsText(Encoding.Unicode.GetString(bytes));
                _log.Info("[l2]" + "В список добавлено {0} авторов".Fmt(DetectableAuthorListVM.GetCount() - countOld));
                _log.Info("[l2]Кодировка 1251");
                countOld = DetectableAuthorListVM.GetCount();
                AddAsText(Encoding.GetEncoding(1251).GetString(bytes));
                _log.Info("[l2]" + "В список добавлено {0} авторов".Fmt(DetectableAuthorListVM.GetCount() - countOld));
                _log.Info("[l2]Кодировка 866");
                countOld = DetectableAuthorListVM.GetCount();
                AddAsText(Encoding.GetEncoding(866).GetString(bytes));
                _log.Info("[l2]" + "В список добавлено {0} авторов".Fmt(DetectableAuthorListVM.GetCount() - countOld));
                // Checks every entry that is still waiting, not only those from this file.
                Analyze();
            }
        }

        private void AddAsOldSiinformer(XPathNodeIterator iterator)
        {
            while (iterator.MoveNext())
            {
                try
                {

                    // Clones the current node so that the relative selects below start from this
                    // Author element. A missing child makes SelectSingleNode return null; the
                    // exception that follows is swallowed, and only that entry is skipped.
                    var navi = iterator.Current.Clone();
                    var name = navi.SelectSingleNode("Name").TypedValue.ToString();
                    var url = navi.SelectSingleNode("URL").TypedValue.ToString();
                    var comment = navi.SelectSingleNode("Comment").TypedValue.ToString();
                    var category = navi.SelectSingleNode("Category").TypedValue.ToString();
                    // The argument order is url, name, category, comment, which differs from the
                    // order in which the values are read.
                    DetectableAuthorListVM.Add(url, name, category, comment);
                }
                catch
                {
                }
            }
        }

        public void InsertFromClipboard()
        {
            if (!System.Windows.Clipboard.ContainsText())
            {
                _log.Warn("[l2]Буфер обмена не содержит текст");
                return;
            }
            _log.Info("[l2]Буфер обмена содержит текст");
            var countOld = DetectableAuthorListVM.GetCount();
            // First tries to find addresses in multi-line text. If nothing new is added, because
            // the text is a single line or every address is already listed, the whole clipboard is
            // treated as one address.
            AddAsText(System.Windows.Clipboard.GetText());
            if (DetectableAuthorListVM.GetCount() - countOld == 0)
            {
                AddAsString(System.Windows.Clipboard.GetText());
            }
            // AddAsString adds its entry later, from a download callback, so this call covers only
            // entries added synchronously. The callback starts its own analysis for the entry it
            // adds.
            Analyze();
        }

        private void AddAsString(string text)
        {
            string possiblyUrl = text.Trim();
            try
            {
                // The address is accepted only when the download callback reports no error. The
                // entry is then added and analyzed on its own.
                WEB.GetInstance().DownloadData(possiblyUrl, null, (o, e) =>
                {
                    if (e.Error != null)
                    {
                        _log.Warn("[l2]" + "Ошибка при обработке адреса '{0}'. {1}".Fmt(possiblyUrl, e.Error.Message), e.Error);
                        return;
                    }
                    var addedAuthor = DetectableAuthorListVM.Add(possiblyUrl);
                    if (addedAuthor != null)
                    {
                        Analyze(addedAuthor);
                    }
                });
            }
            catch
            {
                // Handles exceptions thrown by the DownloadData call itself. At most 50 characters
                // are logged; for example, a 120-character string is logged as its first 50.
                _log.Warn("[l2]" + "Строка '{0}' не является адресом или недоступна".Fmt(possiblyUrl.Substring(0, Math.Min(possiblyUrl.Length, 50))));
            }
        }

        private void AddAsText(string text)
        {
            if (text.Trim().IndexOf('\n') >= 0)
            {
                var matches = _regex.Matches(text);
                _log.Trace("Парсинг текста выполнен. Всего адресов {0}", matches.Count);
                foreach (Match match in matches)
                {
                    DetectableAuthorListVM.Add(match.Value);
                }
            }
        }

        private void BtPreviewClick(object sender, RoutedEventArgs e)
        {
            DetectableAuthor detectableAuthor;
            try
            {

                // Walks up the visual tree from the clicked button to its ListBoxItem, whose
                // DataContext is the row's DetectableAuthor. If no ListBoxItem is found, GetParent
                // eventually receives null and throws, which lands in the catch below.
                var parent = VisualTreeHelper.GetParent((DependencyObject)e.Source);
                while (!(parent is ListBoxItem))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }

                detectableAuthor = (DetectableAuthor)((ListBoxItem)parent).DataContext;
            }
            catch (Exception ex)
            {
                _log.Info("[l2]Не удалось определить автора по кнопке. Все вопросы к разработчику");
                return;
            }
            try
            {

                // Passes InnerAuthor, which is still null for an entry that has not been resolved
                // yet.
                MainWindow.GetInstance().SwitchToPage(PageType.PreviewPage, detectableAuthor.InnerAuthor);
                _log.Info("[l2]" + "Открыт список произведений автора '{0}'".Fmt(detectableAuthor.Name));
            }
            catch (Exception ex)                
            {
                _log.Info("[l2]" + "Cписок произведений автора '{0}' открыть не удалось".Fmt(detectableAuthor.Name));
            }
        }

        private void BtAddClick(object sender, RoutedEventArgs e)
        {
            DetectableAuthor detectableAuthor;
            try
            {

                // Same upward walk as in BtPreviewClick, to find the row's DetectableAuthor.
                var parent = VisualTreeHelper.GetParent((DependencyObject)e.Source);
                while (!(parent is ListBoxItem))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                detectableAuthor = (DetectableAuthor)((ListBoxItem)parent).DataContext;
            }
            catch (Exception ex)
            {
                _log.Info("[l2]Не удалось определить автора по кнопке. Все вопросы к разработчику");
                return;
            }
            try
            {

                // The entry is removed from the candidates only after AddAuthor succeeds.
                AuthorListVM.GetInstance().AddAuthor(detectableAuthor.InnerAuthor);
                DetectableAuthorListVM.Remove(detectableAuthor);
                _log.Info("[l2]" + "Автор '{0}' добавлен в список".Fmt(detectableAuthor.Name));
            }
            catch (Exception ex)
            {
                _log.Info("[l2]" + "Автора '{0}' добавить не удалось".Fmt(detectableAuthor.Name));
            }
        }


        private void Analyze(DetectableAuthor detectableAuthor = null)
        {
            // With no argument, every AnalyzeWait entry is checked; with an argument, only that
            // entry. An empty set returns early, and no worker is created.
            var listToLoop = detectableAuthor == null ? DetectableAuthorListVM.GetList(DetectableAuthorType.AnalyzeWait) : new List<DetectableAuthor> { detectableAuthor };
            if (listToLoop.Count == 0)
                return;
            // Duplicate checks in WorkerDoWork run against this copy taken now, not against the
            // live main list.
            AuthorList authorList = AuthorListVM.GetInstance().AuthorList.GetCopyList();
            _worker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true
            };
            _worker.ProgressChanged += WorkerProgressChanged;
            _worker.DoWork += WorkerDoWork;
            _worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
            // The argument array order, list first and then the author list, must match how
            // WorkerDoWork unpacks it.
            _worker.RunWorkerAsync(new object[] {listToLoop, authorList});
        }

        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lbAddedItems.IsEnabled = true;
            CommandManager.InvalidateRequerySuggested();
            // Sorting happens before the cancel and error checks, so the list is reordered however
            // the run ended.
            DetectableAuthorListVM.Sort();
            if (e.Cancelled)
            {
                _log.Info("[l2]Процесс анализа остановлен");
                return;
            }
            if (e.Error != null)
            {
                _log.ErrorException("[l2]Процесс анализа прерван с ошибкой", e.Error);
                return;
            }
            _log.Info("[l2]Процесс анализа завершен");
        }

        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress 0 is the start signal sent by WorkerDoWork. It locks the list box and
            // refreshes command states, since the worker is now busy.
            if (e.ProgressPercentage == 0)
            {
                lbAddedItems.IsEnabled = false;
                CommandManager.InvalidateRequerySuggested();
                return;
            }
            // UserState is {entry, status}, plus an Author as a third item for OneParser and
            // Exists. This is the layout WorkerDoWork builds.
            var authorInDetectableAuthorListVM = ((object[])e.UserState)[0] as DetectableAuthor;
            var detectableAuthorType = (DetectableAuthorType) ((object[])e.UserState)[1];
            switch (detectableAuthorType)
            {
                case DetectableAuthorType.Analyze:
                    authorInDetectableAuthorListVM.DetectableAuthorType = DetectableAuthorType.Analyze;
                    lbAddedItems.SelectedItem = authorInDetectableAuthorListVM;
                    lbAddedItems.ScrollIntoView(authorInDetectableAuthorListVM);
                    break;
                case DetectableAuthorType.OneParser:
                    authorInDetectableAuthorListVM.DetectableAuthorType = DetectableAuthorType.OneParser;
                    var authorWithLastUpdate = ((object[])e.UserState)[2] as Author;
                    // Stamps the resolved author with the current time before it is attached.
                    authorWithLastUpdate.UpdateDateTime = DateTime.Now;
                    Author oldInnerAuthor = null;
                    if (authorInDetectableAuthorListVM.InnerAuthor != null)
                    {
                        oldInnerAuthor = authorInDetectableAuthorListVM.InnerAuthor;
                    }
                    authorInDetectableAuthorListVM.InnerAuthor = authorWithLastUpdate;
                    // Carries the name, comment and tags from an imported old-format entry over to
                    // the freshly resolved author, so that metadata survives analysis.
                    if (oldInnerAuthor != null)
                    {
                        authorInDetectableAuthorListVM.InnerAuthor.Name = oldInnerAuthor.Name;
                        authorInDetectableAuthorListVM.InnerAuthor.Properties.Comment = oldInnerAuthor.Properties.Comment;
                        authorInDetectableAuthorListVM.InnerAuthor.Properties.Tags = oldInnerAuthor.Properties.Tags;
                    }
                    break;
                case DetectableAuthorType.NoParser:
                    authorInDetectableAuthorListVM.DetectableAuthorType = DetectableAuthorType.NoParser;
                    break;
                case DetectableAuthorType.MultiParser:
                    authorInDetectableAuthorListVM.DetectableAuthorType = DetectableAuthorType.MultiParser;
                    break;
                case DetectableAuthorType.NoPage:
                    authorInDetectableAuthorListVM.DetectableAuthorType = DetectableAuthorType.NoPage;
                    break;
                case DetectableAuthorType.Exists:
                    authorInDetectableAuthorListVM.DetectableAuthorType = DetectableAuthorType.Exists;
                    var authorFromAuthorlist = ((object[])e.UserState)[2] as Author;
                    // Points the entry at the author already in the main list, so Name shows that
                    // author's name.
                    authorInDetectableAuthorListVM.InnerAuthor = authorFromAuthorlist;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var detectableAuthors = ((object[])e.Argument)[0] as List<DetectableAuthor>;
            var authorList = ((object[])e.Argument)[1] as AuthorList;

            // Sent before the loop so the UI can lock the list before any entry changes.
            worker.ReportProgress(0);
            _log.Info("[l2]Запущено распознавание {0} авторов", detectableAuthors.Count);

            for (int i = 0; i < detectableAuthors.Count; i++)
            {
                // Cancellation is checked once per author, so a stop request waits for the current
                // author's network lookup to finish.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                var detectableAuthor = detectableAuthors[i];
                worker.ReportProgress(1, new object[] {detectableAuthor, DetectableAuthorType.Analyze});
                var authorFull = Author.GetFromUrl(detectableAuthor.CreatedUrl);
                Author authorWithLastUpdate = AuthorListUpdater.GetFromAuthorUrl(authorFull);
                // Getting the same reference back is taken to mean the address did not resolve.
                // The warnings on authorFull then decide the status, with an unreachable page
                // checked first, then several matching parsers, then no parser. If none of these
                // warnings is set, no further report is sent and the entry stays marked Analyze.
                if (ReferenceEquals(authorWithLastUpdate,authorFull))
                {
                    if (authorFull.Properties.ExistsWarningType(AuthorWarningType.UnknownStatus))
                    {
                        worker.ReportProgress(1, new object[] { detectableAuthor, DetectableAuthorType.NoPage });
                        _log.Warn("[l2]" + "{0}/{1}: страница {2} недоступна".Fmt(i + 1, detectableAuthors.Count, detectableAuthor.CreatedUrl));    
                    }
                    else if (authorFull.Properties.ExistsWarningType(AuthorWarningType.MultipleParserType))
                    {
                        worker.ReportProgress(1, new object[] { detectableAuthor, DetectableAuthorType.MultiParser });
                        _log.Info("[l2]" + "{0}/{1}: для страницы {2} подходит несколько парсеров '{3}'".Fmt(i + 1, detectableAuthors.Count, detectableAuthor.CreatedUrl, authorFull.Properties.Parser));
                    }
                    else if (authorFull.Properties.ExistsWarningType(AuthorWarningType.NotParserType))
                    {
                        worker.ReportProgress(1, new object[] { detectableAuthor, DetectableAuthorType.NoParser });
                        _log.Info("[l2]" + "{0}/{1}: для страницы {2} не найден подходящий парсер".Fmt(i + 1, detectableAuthors.Count, detectableAuthor.CreatedUrl));    
                    }
                }
                else
                {
                    // An author found in the copied list but flagged IsRemove counts as new and is
                    // offered as OneParser. The log counter is 1-based; for example, the third of
                    // ten entries logs 3/10.
                    var existAuthor = authorList.FindAuthor(authorWithLastUpdate.URL);
                    if (existAuthor!=null && !existAuthor.IsRemove)
                    {
                        worker.ReportProgress(1, new object[] { detectableAuthor, DetectableAuthorType.Exists, existAuthor });    
                        _log.Info("[l2]" + "{0}/{1}: автор {2} уже есть в списке".Fmt(i + 1, detectableAuthors.Count, existAuthor.Name));
                    }
                    else
                    {
                        worker.ReportProgress(1, new object[] { detectableAuthor, DetectableAuthorType.OneParser, authorWithLastUpdate });
                        _log.Info("[l2]" + "{0}/{1}: добавлен автор {2}".Fmt(i + 1, detectableAuthors.Count, detectableAuthor.Name));    
                    }
                }
            }
        }
    }
}
