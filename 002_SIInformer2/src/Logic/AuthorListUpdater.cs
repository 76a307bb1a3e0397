/*
 * Checks a list of authors for updates on a background worker. For each author that is due, the
 * worker downloads the page and turns it into an Author with a parser plugin, chosen by
 * GetFromAuthorUrl. Changes are merged into the existing Author, and new texts that should be
 * cached are then downloaded one at a time, each with a size-based timeout. Results reach
 * listeners through the UpdateProgress event: Start is raised from inside the worker, and
 * Cancelled, Error or Complete from RunWorkerCompleted. Warnings are attached to authors through
 * the main window's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using Logic;
using NLog;
using PluginInterface;
using SIInformer2.Readers;
using SIInformer2.Utils;
using SIInformer2.Window;

namespace SIInformer2.Logic
{
    public class AuthorListUpdater : BindableObject
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by StartAsync and read by the worker; when true, every author passed in is checked,
        /// whatever its last attempt time.
        /// </summary>
        private bool _isManual;
        private BackgroundWorker _worker;

        public bool IsBusy
        {
            get { return _worker != null && _worker.IsBusy; }
        }

        public void StartAsync(List<Author> list, bool isManual)
        {
            _isManual = isManual;
            // Each call builds a new worker, so IsBusy and CancelAsync always refer to the latest
            // run.
            _worker = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};
            _worker.DoWork += UpdateWorker;
            _worker.RunWorkerCompleted += UpdateCompleted;
            _worker.RunWorkerAsync(list);
        }

        /// <summary>
        /// The caller learns the outcome from the returned instance: a newly parsed Author on
        /// success, or the same author that was passed in when the download fails, no single parser
        /// fits, or the parser returns null.
        /// </summary>
        public static Author GetFromAuthorUrl(Author author)
        {
            WEB web = WEB.GetInstance();
            Dispatcher dispatcher = MainWindow.GetInstance().Dispatcher;

            byte[] pageData = web.DownloadData(author.URL);
            if (pageData == null)
            {
                dispatcher.Invoke(new Action<Author, AuthorWarning>(AuthorAddWarning), author,
                                  new AuthorWarning {Type = AuthorWarningType.UnknownStatus});
                return author;
            }
            string pageString = pageData.ConvertToString();
            PluginManager pluginManager = PluginManager.GetInstance();

            // An empty or blank Parser, or one holding several comma-separated names, means no
            // single plugin is fixed yet, so the plugin manager detects one from the URL and page
            // text.
            if (author.Properties.Parser == null || author.Properties.Parser.Trim() == "" ||
                author.Properties.Parser.IndexOf(',') >= 0)
            {
                var result = pluginManager.Parse(author.URL, pageString);
                // Stored before the checks below, so a comma-separated list of candidates is kept
                // and forces detection again on the next check.
                author.Properties.Parser = result.Item1;
                if (result.Item2 == null)
                {
                    dispatcher.Invoke(new Action<Author, AuthorWarning>(AuthorAddWarning), author,
                                      new AuthorWarning {Type = AuthorWarningType.NotParserType});
                    return author;
                }
                // More than one plugin claims the page; the candidate names go into the warning
                // and nothing is merged.
                if (result.Item1.IndexOf(',') >= 0)
                {
                    dispatcher.Invoke(new Action<Author, AuthorWarning>(AuthorAddWarning), author,
                                      new AuthorWarning {Type = AuthorWarningType.MultipleParserType, Warning = result.Item1});
                    return author;
                }
                author.Properties.Parser = result.Item1;
                return result.Item2;
            }
            else
            {
                IParserPlugin parserPlugin = pluginManager.GetParsePlugin(author.Properties.Parser);
                if (parserPlugin != null)
                {
                    Author parsedAuthor = parserPlugin.Parse(author.URL, pageString);
                    if (parsedAuthor != null)
                    {
                        return parsedAuthor;
                    }
                    dispatcher.Invoke(new Action<Author, AuthorWarning>(AuthorAddWarning), author,
                                      new AuthorWarning
                                          {Type = AuthorWarningType.ParserNotWork, Warning = author.Properties.Parser.Trim()});
                    // Clearing the name makes the next check fall back to detection instead of
                    // retrying the failing plugin.
                    author.Properties.Parser = null;
                    return author;
                }
                else
                {
                    // Here the Parser name is kept, so this warning is added again on every check
                    // until the plugin appears.
                    dispatcher.Invoke(new Action<Author, AuthorWarning>(AuthorAddWarning), author,
                                      new AuthorWarning
                                          {Type = AuthorWarningType.PluginNotFound, Warning = author.Properties.Parser.Trim()});
                    return author;
                }
            }
        }

        /// <summary>
        /// Reached only through the dispatcher, so the warning list is changed on the UI thread.
        /// </summary>
        private static void AuthorAddWarning(Author author, AuthorWarning warning)
        {
            author.Properties.AddWarning(warning);
        }

        public void CancelAsync()
        {
            if (_worker != null)
            {
                _worker.CancelAsync();
            }
        }

        public event UpdateProgressEventHandler UpdateProgress;

        /// <summary>
        /// Runs on the worker thread; e.Argument is the list handed to StartAsync.
        /// </summary>
        private void UpdateWorker(object o, DoWorkEventArgs e)
        {
            InvokeUpdateProgress(UpdateProgressMessage.Start, null);

            Setting setting = Setting.GetInstance();
            var list = e.Argument.Like<List<Author>>();
            var updatedList = new AuthorList();
            foreach (Author author in list)
            {
                // Cancellation is checked only between authors, so a download already under way
                // finishes first; a cancelled run sets no result and caches nothing.
                if (_worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                // The interval is in hours. With IntervalOfUpdate 6 and a last attempt 7 hours
                // ago, the difference exceeds 6 hours and the author is due; with 0, every author
                // is due.
                bool isTimeForUpdate = DateTime.Now.Ticks - author.Properties.LastAttemptUpdateDateTime.Ticks > new TimeSpan(0, (int) setting.IntervalOfUpdate, 0, 0).Ticks;
                if (_isManual || isTimeForUpdate)
                {
                    _log.Info("[l1]Автор '{0}' проверяется", author.Name);

                    Author updatedAuthor = GetFromAuthorUrl(author);
                    // The same instance back means the check failed, so there is nothing to merge.
                    if (!ReferenceEquals(author, updatedAuthor))
                    {
                        // UniteInfo folds the fresh data into the existing author and reports
                        // whether anything changed; only changed authors end up in the result.
                        bool isUpdated = author.UniteInfo(updatedAuthor, MainWindow.GetInstance().Dispatcher, setting.CommentControl);
                        if (isUpdated)
                        {
                            updatedList.Add(author);
                            _log.Info("[l1]Автор '{0}' обновился", author.Name);
                        }
                        else
                        {
                            _log.Info("[l1]Автор '{0}' не обновился", author.Name);
                        }
                    }
                }
            }

            // Caching runs before the worker returns, so Complete is raised only after these
            // downloads end or time out.
            CachedBooks(updatedList);

            e.Result = updatedList;
        }

        /// <summary>
        /// A text is queued only when it is new and has no cached file. The text's own Cached flag
        /// wins; if that is unset, the author's flag decides; if both are unset, the global
        /// Setting.Cached decides.
        /// </summary>
        private void CachedBooks(IEnumerable<Author> list)
        {
            Setting setting = Setting.GetInstance();
            var authors = new List<Author>();
            var texts = new List<AuthorText>();
            foreach (Author author in list)
            {
                foreach (AuthorText authorText in author.Texts)
                {
                    string fileName = Paths.GetCachedFileName(author, authorText);
                    bool isCached = System.IO.File.Exists(fileName);
                    if (authorText.IsNew && !isCached && (
                                                             (authorText.Properties.Cached.HasValue &&
                                                              authorText.Properties.Cached.Value) ||
                                                             (!authorText.Properties.Cached.HasValue &&
                                                              author.Properties.Cached.HasValue &&
                                                              author.Properties.Cached.Value) ||
                                                             (!authorText.Properties.Cached.HasValue &&
                                                              !author.Properties.Cached.HasValue && setting.Cached)))
                    {
                        authors.Add(author);
                        texts.Add(authorText);
                    }
                }
            }

            if (authors.Count > 0)
            {
                _log.Info("[l1]Кешируется {0} книг".Fmt(authors.Count));
                for (var i = 0; i < authors.Count; i++)
                {
                    _log.Trace("{1}/{2}: Кешируется '{0}'".Fmt(texts[i].Name, i + 1, authors.Count));
                    // When the returned item already holds its text, no download or wait happens.
                    DownloadTextItem item = DownloadTextHelper.Add(authors[i], texts[i]);
                    if (item.Text == null)
                    {
                        item.DownloadTextComplete += ItemDownloadTextComplete;
                        // A fresh event for each download, shared through the field with
                        // ItemDownloadTextComplete.
                        _manualEvent = new ManualResetEvent(false);
                        // One minute at least, otherwise Size*60000/210 ms. For example, Size 420
                        // gives 420*60*1000/210 = 120000 ms, which is two minutes.
                        int timeout = Math.Max(60000, texts[i].Size*60*1000/210);
                        item.Start();

                        bool isReady = _manualEvent.WaitOne(timeout);

                        // Unhooked before the next item, so a late completion of this item no
                        // longer reaches the handler.
                        item.DownloadTextComplete -= ItemDownloadTextComplete;

                        if (!isReady)
                        {
                            _log.Warn("{1}/{2}: Закачка книги '{0}' прервана по таймауту".Fmt(texts[i].Name, i + 1, authors.Count));
                            item.Stop();
                        }
                        else
                        {
                            // Only a set event is closed: after a timeout a late completion may
                            // still set it.
                            _manualEvent.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaced for each cached text; the completion handler sets whichever event is current.
        /// </summary>
        private ManualResetEvent _manualEvent;

        private void ItemDownloadTextComplete(DownloadTextItem sender, System.Net.DownloadDataCompletedEventArgs args)
        {
            _manualEvent.Set();
        }

        /// <summary>
        /// Error is checked before Result, because RunWorkerCompletedEventArgs.Result throws when
        /// the worker failed or was cancelled.
        /// </summary>
        private void UpdateCompleted(object o, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                InvokeUpdateProgress(UpdateProgressMessage.Cancelled, null);
                return;
            }
            if (e.Error != null)
            {
                _log.ErrorException("BackgroundWorker update exception", e.Error);
                InvokeUpdateProgress(UpdateProgressMessage.Error, null);
                return;
            }
            if (e.Result == null)
            {
                _log.Warn("BackgroundWorker result is null");
                InvokeUpdateProgress(UpdateProgressMessage.Error, null);
                return;
            }
            InvokeUpdateProgress(UpdateProgressMessage.Complete, (AuthorList) e.Result);
        }

        private void InvokeUpdateProgress(UpdateProgressMessage message, AuthorList list)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null to invoke.
            UpdateProgressEventHandler handler = UpdateProgress;
            if (handler != null)
            {
                handler(this, message, list);
            }
        }
    }
}
