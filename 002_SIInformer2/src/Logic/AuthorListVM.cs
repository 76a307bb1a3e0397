/*
 * Keeps the single author-list view model: it loads the list and builds OutputCollection, the
 * filtered, sorted and optionally tag-grouped view the UI binds to. Three one-shot System.Timers
 * timers drive automatic update, sync and a delayed save; their Elapsed handlers hop onto the main
 * window's dispatcher before acting. Update outcomes arrive in UpdaterProgress, which re-arms the
 * update timer and, on completion, shows a tray balloon, starts a sync, writes RSS and schedules a
 * save. Any change to the list restarts the 30-second save timer and refreshes the view, except
 * while Merge holds _lockRefresh so the view is rebuilt once at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Timers;
using H.NotifyIcon;
using Logic;
using NLog;
using SIInformer2.NotifyIcon;
using SIInformer2.Utils;
using SIInformer2.Window;
using Application = System.Windows.Application;
using PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation;
using Timer = System.Timers.Timer;

namespace SIInformer2.Logic
{
    public class AuthorListVM : BindableObject
    {
        /// <summary>
        /// Created lazily under LockObj by GetInstance.
        /// </summary>
        private static AuthorListVM _authorListVM;
        private static readonly object LockObj = new object();
        private readonly AuthorList _authorList;
        private readonly AuthorListSync _authorListSync;
        private readonly AuthorListUpdater _authorListUpdater;
        private readonly Logger _log;
        private readonly Timer _syncTimer;
        /// <summary>
        /// Captured by the constructor and used to raise AuthorListIsUpdated from the worker
        /// thread, so the first GetInstance call needs to come from the UI thread.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;
        private readonly Timer _updateTimer;
        /// <summary>
        /// True only between BeginUpdateAuthorList and EndUpdateAuthorList, so a batch of list
        /// changes does not trigger one Refresh per change.
        /// </summary>
        private bool _lockRefresh;
        private object _selectedValue;

        /// <summary>
        /// On first creation, an automatic update starts at once when an update interval is set,
        /// and a sync starts at once when sync is on; neither waits for its timer.
        /// </summary>
        public static AuthorListVM GetInstance()
        {
            lock (LockObj)
            {
                if (_authorListVM != null)
                {
                    return _authorListVM;
                }
                _authorListVM = new AuthorListVM();
                if (Setting.GetInstance().IntervalOfUpdate != 0)
                {
                    _authorListVM.StartUpdateAsAutomat();
                }
                if (Setting.GetInstance().UseSync)
                {
                    _authorListVM.StartSync();
                }
                return _authorListVM;
            }
        }

        /// <summary>
        /// SelectedValue is restored before OutputCollection exists; Refresh runs only after the
        /// collection is created.
        /// </summary>
        private AuthorListVM()
        {
            _synchronizationContext = SynchronizationContext.Current;
            _log = LogManager.GetCurrentClassLogger();
            Setting = Setting.GetInstance();
            Setting.PropertyChanged += SettingPropertyChanged;
            MainFilteredLogger = MainFilteredLogger.GetInstance();

            _authorListUpdater = new AuthorListUpdater();
            _authorListUpdater.UpdateProgress += UpdaterProgress;
            _authorList = AuthorList.Load();
            // Any list change pushes the delayed save back; the view refreshes unless a merge is
            // in progress.
            _authorList.ListChanged +=
                (o, e) =>
                    {
                        RestartDelayedSaveTimer();
                        if (!_lockRefresh)
                        {
                            Refresh();
                        }
                    };

            // Null when the saved URL no longer matches an author.
            SelectedValue = _authorList.FindAuthor(Setting.SelectedAuthorUrl);
            OutputCollection = new ObservableCollection<object>();
            Refresh();

            // One-shot: UpdateIntervalAndStartTimer re-arms it after each update run.
            _updateTimer = new Timer {AutoReset = false};
            _updateTimer.Elapsed +=
                (o, e) => MainWindow.GetInstance().Dispatcher.Invoke(new Action(StartUpdateAsAutomat));

            _authorListSync = new AuthorListSync();
            _authorListSync.SyncProgress += SyncProgressMethod;
            _syncTimer = new Timer {AutoReset = false};
            // StartSync copies the list, so it runs on the UI thread, which changes the list.
            _syncTimer.Elapsed += (o, e) => MainWindow.GetInstance().Dispatcher.Invoke(new Action(StartSync));

            // The save timer must exist before any list change reaches RestartDelayedSaveTimer.
            InitDelayedSaveTimer();

            _log.Trace("AuthorListVM Create");
        }

        /// <summary>
        /// Reacts only to the named settings; any other property change is ignored.
        /// </summary>
        private void SettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "UseGroup":
                // Also reached when SelectedValue picks a tag, since that setter writes
                // ExpandedTagName.
                case "ExpandedTagName":
                    Refresh();
                    break;
                case "IntervalOfUpdate":
                    UpdateIntervalAndStartTimer();
                    _log.Info("Периодичность обновления: " + IntervalOfUpdateConverter.Parse(Setting.IntervalOfUpdate));
                    break;
                case "IntervalOfSync":
                case "UseSync":
                case "CurrentSyncPluginName":
                    UpdateSyncIntervalAndStartTimer();
                    _log.Info("Периодичность синхронизации: " + IntervalOfSyncConverter.Parse(Setting.IntervalOfSync));
                    break;
            }
        }

        /// <summary>
        /// Sync outcomes decide when the next sync runs and, on success, which authors get merged.
        /// </summary>
        private void SyncProgressMethod(AuthorListSync sender, SyncProgressEventHandlerArgs args)
        {
            switch (args.Type)
            {
                case SyncProgressType.Error:
                    UpdateSyncIntervalAndStartTimer();
                    break;
                case SyncProgressType.Complete:
                    // A next-attempt time means the sync is to be retried later; nothing is merged
                    // and the timer targets that moment.
                    if (args.NextAttemptDateTime != null)
                    {
                        UpdateSyncIntervalAndStartTimer(args.NextAttemptDateTime);
                        break;
                    }
                    if (args.UpdatedList.Count > 0)
                    {
                        // Merge changes the list, so it runs on the UI thread through the
                        // dispatcher.
                        MainWindow.GetInstance().Dispatcher.Invoke(new Action<List<Author>>(Merge), args.UpdatedList);
                    }
                    UpdateSyncIntervalAndStartTimer();
                    break;
                case SyncProgressType.Start:
                    break;
                default:
                    // Any other progress type is rejected.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// IntervalOfSync is in minutes. A future nextStart overrides it: at 10:00 with a nextStart
        /// of 10:05 the timer fires in 5 minutes, while a past nextStart leaves the normal
        /// interval. With sync off, the timer is not re-armed.
        /// </summary>
        private void UpdateSyncIntervalAndStartTimer(DateTime? nextStart = null)
        {
            if (Setting.UseSync)
            {
                var interval = new TimeSpan(0, 0, Setting.IntervalOfSync, 0);
                if (nextStart != null)
                {
                    DateTime dateTimeNow = DateTime.Now;
                    if (nextStart.Value > dateTimeNow)
                    {
                        interval = nextStart.Value - dateTimeNow;
                    }
                }
                _log.Trace("Следующий запуск синхронизации запланирован через {0}", interval);
                // The timer is stopped so the new interval takes effect from now.
                _syncTimer.Stop();
                _syncTimer.Interval = interval.TotalMilliseconds;
                _syncTimer.Start();
            }
        }

        /// <summary>
        /// Does nothing while sync is off.
        /// </summary>
        private void StartSync()
        {
            if (!Setting.UseSync)
            {
                return;
            }
            // The plugin name and its parameters are both read from the current settings at each
            // start.
            _authorListSync.Start(AuthorList, Setting.CurrentSyncPluginName, Setting.GetSyncParams(Setting.CurrentSyncPluginName));
        }

        public AuthorList AuthorList
        {
            get { return _authorList; }
        }

        public Setting Setting { get; private set; }
        public MainFilteredLogger MainFilteredLogger { get; private set; }

        public bool AuthorListIsUpdated
        {
            // True while an update worker is running; UpdaterProgress raises the change
            // notification at the start and end of a run.
            get { return _authorListUpdater.IsBusy; }
        }

        public object SelectedValue
        {
            get { return _selectedValue; }
            // Null always notifies. An Author is remembered by URL in the settings and a
            // TagVisualization by name as the expanded tag; assigning the object already selected
            // does nothing, and any other type throws.
            set
            {
                if (value == null)
                {
                    _selectedValue = null;
                    RaisePropertyChanged("SelectedValue");
                    return;
                }
                if (value is Author)
                {
                    if (value != _selectedValue)
                    {
                        _selectedValue = value;
                        Setting.SelectedAuthorUrl = _selectedValue.Like<Author>().URL;
                        RaisePropertyChanged("SelectedValue");
                    }
                }
                else if (value is TagVisualization)
                {
                    if (value != _selectedValue)
                    {
                        _selectedValue = value;
                        Setting.ExpandedTagName = value.Like<TagVisualization>().Name;
                        RaisePropertyChanged("SelectedValue");
                    }
                }
                else
                {
                    throw new NotImplementedException("SelectedValue not Author and not TagVisualization");
                }
            }
        }

        private string _filter = "";

        public string Filter
        {
            get { return _filter; }
            set
            {
                // The view is rebuilt only when the text actually changes.
                if (_filter != value)
                {
                    _filter = value;
                    Refresh();
                }
            }
        }

        public ObservableCollection<Object> OutputCollection { get; private set; }

        /// <summary>
        /// An existing author with the same URL that is only marked as removed is dropped and
        /// replaced; one still in use is kept, and the new one is discarded with a warning.
        /// </summary>
        public void AddAuthor(Author author)
        {
            _log.Info("Добавление автора...");
            Author findAuthor = _authorList.FindAuthor(author.URL);
            if (findAuthor != null && findAuthor.IsRemove)
            {
                _authorList.Remove(findAuthor);
                findAuthor = null;
            }
            if (findAuthor == null)
            {
                _authorList.Add(author);
                _log.Info("[l1]Автор '{0}' добавлен", author.Name);
            }
            else
            {
                _log.Warn("[l1]Автор '{0}' уже есть в списке", findAuthor.Name);
            }
        }

        public List<TagInfo> GetTags()
        {
            return _authorList.GetTags();
        }

        /// <summary>
        /// Authors already in the list are swapped in place at the same index, and unknown ones are
        /// added. The finally block always clears the refresh lock and refreshes once, even if a
        /// step throws.
        /// </summary>
        private void Merge(IEnumerable<Author> list)
        {
            try
            {
                BeginUpdateAuthorList();

                foreach (Author updatedAuthor in list)
                {
                    Author originalAuthor = _authorList.FindAuthor(updatedAuthor.URL);
                    if (originalAuthor != null)
                    {
                        int index = _authorList.IndexOf(originalAuthor);
                        _authorList[index] = updatedAuthor;
                    }
                    else
                    {
                        AddAuthor(updatedAuthor);
                    }
                }
            }
            finally
            {
                EndUpdateAuthorList();
            }
        }

        private void InitDelayedSaveTimer()
        {
            // 30 seconds, one-shot, and idle until the first list change.
            _savedTimer = new Timer(30000) {Enabled = false, AutoReset = false};
            _savedTimer.Elapsed += (o, e) => MainWindow.GetInstance().Dispatcher.Invoke(new Action(ActionDelayedSave));
        }

        private void RestartDelayedSaveTimer()
        {
            // Setting Interval and starting again pushes the save 30 seconds past the latest
            // change, so a burst of changes leads to a single save.
            _savedTimer.Interval = 30000;
            _savedTimer.Start();
        }

        /// <summary>
        /// Saves a deep copy on a separate thread so the UI keeps working. The RequiredSave flags
        /// are cleared right after the copy is taken, and a sync is started every time sync is on,
        /// even when nothing was saved.
        /// </summary>
        private void ActionDelayedSave()
        {
            _log.Trace("ActionDelayedSave");
            bool needSave = false;
            // A save is needed as soon as any author has RequiredSave set.
            foreach (Author author in _authorList)
            {
                if (author.RequiredSave)
                {
                    needSave = true;
                    break;
                }
            }
            if (needSave)
            {
                var authorList = new AuthorList();
                // The copy is what the background thread writes, so later edits on the UI thread
                // do not change what is saved.
                authorList.DeepCopy(_authorList);
                new Thread(o => o.Like<AuthorList>().Save()).Start(authorList);
            }
            // The flags are cleared without waiting for the background save to finish.
            foreach (Author author in _authorList)
            {
                if (author.RequiredSave)
                {
                    author.RequiredSave = false;
                }
            }
            StartSync();
        }

        private Timer _savedTimer;

        /// <summary>
        /// Cancellation is only requested; the list is then saved synchronously on the calling
        /// thread.
        /// </summary>
        public void CloseAndSave()
        {
            CancelUpdate();
            _authorList.Save();
        }

        /// <summary>
        /// Toggles between starting a manual update and cancelling the one that is running.
        /// </summary>
        public void StartStopUpdateAsManual()
        {
            if (_authorListUpdater.IsBusy)
            {
                CancelUpdate();
            }
            else
            {
                StartUpdate(true);
            }
        }

        private void StartUpdateAsAutomat()
        {
            StartUpdate(false);
        }

        /// <summary>
        /// A request is dropped while a run is busy. Otherwise ignored and removed authors are left
        /// out, and the worker gets its own list rather than the live one.
        /// </summary>
        private void StartUpdate(bool isManual)
        {
            if (!_authorListUpdater.IsBusy)
            {
                var tempList = new List<Author>();
                foreach (Author author in _authorList)
                {
                    if (!(author.Properties.IsIgnored || author.IsRemove))
                    {
                        tempList.Add(author);
                    }
                }
                _authorListUpdater.StartAsync(tempList, isManual);
            }
        }

        private void CancelUpdate()
        {
            _log.Info("[l1]Проверка обновлений прерывается...");
            _authorListUpdater.CancelAsync();
        }

        /// <summary>
        /// Start is raised from inside the worker, so its property change is sent through the
        /// captured context; every finished state re-arms the automatic update timer.
        /// </summary>
        private void UpdaterProgress(AuthorListUpdater updater, UpdateProgressMessage message, AuthorList updatedAuthors)
        {
            switch (message)
            {
                case UpdateProgressMessage.Start:
                    _synchronizationContext.Send(o => RaisePropertyChanged("AuthorListIsUpdated"), null);
                    _log.Info("[l1]Обновление списка авторов начато");
                    break;
                case UpdateProgressMessage.Cancelled:
                    UpdateIntervalAndStartTimer();
                    _synchronizationContext.Send(o => RaisePropertyChanged("AuthorListIsUpdated"), null);
                    _log.Info("[l1]Обновление списка авторов прервано");
                    break;
                case UpdateProgressMessage.Error:
                    UpdateIntervalAndStartTimer();
                    _synchronizationContext.Send(o => RaisePropertyChanged("AuthorListIsUpdated"), null);
                    _log.Info("[l1,ex]Обновление списка авторов завершено с ошибкой");
                    break;
                case UpdateProgressMessage.Complete:
                    UpdateIntervalAndStartTimer();
                    _log.Info("[l1]Обновление списка авторов выполнено (обновилось {0} авторов)", updatedAuthors.Count);
                    if (updatedAuthors.Count > 0)
                    {
                        TaskbarIcon ntfyIcon = MainWindow.GetInstance().NotifyIcon;
                        // A tray icon change and a balloon listing the updated authors appear only
                        // when at least one author changed.
                        ntfyIcon.IconSource =
                            new System.Windows.Media.Imaging.BitmapImage(
                                new Uri("pack://application:,,,/Icons/tray_new.ico"));
                        var balloon = new TrayBalloon(updatedAuthors);
                        ntfyIcon.ShowCustomBalloon(balloon, PopupAnimation.Scroll, 15000);
                    }
                    StartSync();

                    if (Setting.GetInstance().UseRSS)
                    {
                        // An existing RSS file is read back in code page 1251 so the channel keeps
                        // its earlier entries; otherwise a new channel starts. Every author is
                        // added and the result is written in the same code page, with RSSCount
                        // passed to the generator.
                        var channel = File.Exists(Setting.GetInstance().RSSFileName.Trim())
                                          ? new RssChannel(
                                                File.ReadAllText(Setting.GetInstance().RSSFileName.Trim(), System.Text.Encoding.GetEncoding(1251)))
                                          : new RssChannel();
                        foreach (Author author in AuthorList)
                        {
                            channel.Add(author);
                        }
                        File.WriteAllText(Setting.GetInstance().RSSFileName.Trim(),
                                          channel.GenerateRss(Setting.GetInstance().RSSCount),
                             System.Text.Encoding.GetEncoding(1251));
                    }

                    RestartDelayedSaveTimer();

                    RaisePropertyChanged("AuthorListIsUpdated");

                    // An "autoclose" argument, in any letter case and anywhere after the program
                    // path, closes the program after one completed pass, as the tray's Exit does;
                    // this allows unattended runs.
                    string[] args = Environment.GetCommandLineArgs();
                    // Index 0 is the program path, so the scan starts at 1.
                    for (int i = 1; i < args.Length; i++)
                    {
                        if (args[i].ToLowerInvariant() == "autoclose")
                        {
                            MainWindow.GetInstance().CloseClick(null, null);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("message");
            }
        }

        private void UpdateIntervalAndStartTimer()
        {
            if (Setting.IntervalOfUpdate == 0)
            {
                _updateTimer.Stop();
            }
            else
            {
                // Hours to milliseconds: 6 gives 21,600,000 ms. The timer is one-shot, so it fires
                // once per completed run.
                _updateTimer.Interval = Setting.IntervalOfUpdate*3600000;
                _updateTimer.Start();
            }
        }

        /// <summary>
        /// A "~" prefix matches authors whose name starts with the rest of the filter ("~ab"
        /// matches "Abc" but not "Cab"). A "+" prefix also searches text names and descriptions,
        /// and if none of them match it falls through to the name-or-comment check. A blank filter,
        /// even after a prefix, matches every author.
        /// </summary>
        private bool CheckIncludeAuthorInCollection(Author author)
        {
            string filter = Filter.ToLowerInvariant();
            bool isNameSearch = false;
            bool isSearchAll = false;
            if (filter.StartsWith("~"))
            {
                isNameSearch = true;
                filter = Filter.Substring(1).ToLowerInvariant();
            }
            else if (filter.StartsWith("+"))
            {
                isSearchAll = true;
                filter = Filter.Substring(1).ToLowerInvariant();
            }
            if (filter.Trim() == "")
            {
                return true;
            }
            if (isNameSearch)
            {
                return author.Name.ToLowerInvariant().StartsWith(filter);
            }
            if (isSearchAll)
            {
                foreach (AuthorText text in author.Texts)
                {
                    if (text.Name.ToLowerInvariant().Contains(filter) || text.Description.ToLowerInvariant().Contains(filter))
                    {
                        return true;
                    }
                }
            }
            if (!author.Name.ToLowerInvariant().Contains(filter))
            {
                return author.Properties.Comment.ToLowerInvariant().Contains(filter);
            }
            return true;
        }

        public void Refresh()
        {
            // Removed authors are hidden whatever the filter.
            var visibleAuthors = new List<Author>(_authorList.Count);
            foreach (Author author in _authorList)
            {
                if (CheckIncludeAuthorInCollection(author) && !author.IsRemove)
                {
                    visibleAuthors.Add(author);
                }
            }
            switch (Setting.SortProperty)
            {
                case "UpdateDateTime":
                    visibleAuthors.Sort(ComparisonByUpdateDateTime);
                    break;
                case "Properties.CreatedDateTime":
                    visibleAuthors.Sort(ComparisonByCreatedDateTime);
                    break;
                case "Name":
                    visibleAuthors.Sort(ComparisonByName);
                    break;
                default:
                    // A sort key other than these three throws, so the saved setting has to hold
                    // one of them.
                    throw new ArgumentException("Setting.SortProperty") ;
            }
            var newObjects = new List<object>();

            if (Setting.UseGroup)
            {
                // Tags are rebuilt from the visible authors, and groups no longer backed by a tag
                // are dropped.
                _authorList.TagVisualizationList.MarkAllAsRemovable();

                foreach (TagInfo tagInfo in _authorList.GetTags())
                {
                    _authorList.TagVisualizationList.ComposeVisualName(tagInfo.Tagname, visibleAuthors);
                }
                _authorList.TagVisualizationList.RemoveRedundantAndServiceCalculation();

                foreach (TagVisualization tagVisualization in _authorList.TagVisualizationList)
                {
                    newObjects.Add(tagVisualization);
                    // Only the expanded tag shows its authors, listed right after it; an author
                    // with several tags can show up under whichever of them is expanded.
                    if (tagVisualization.Name == Setting.ExpandedTagName)
                    {
                        tagVisualization.Expanded = true;

                        foreach (Author visibleAuthor in visibleAuthors)
                        {
                            if (visibleAuthor.Properties.ContainsTag(tagVisualization.Name))
                            {
                                newObjects.Add(visibleAuthor);
                            }
                        }
                    }
                }
            }
            else
            {
                newObjects = new List<object>(visibleAuthors);
            }

            // Walking backwards keeps RemoveAt from shifting items not yet visited.
            for (int i = OutputCollection.Count - 1; i >= 0; i--)
            {
                if (!newObjects.Contains(OutputCollection[i]))
                {
                    OutputCollection.RemoveAt(i);
                }
            }
            // Updated in place so bound controls keep their items. For example, output [A,B,C] and
            // new order [C,A]: B is removed, giving [A,C]; at i=0, C sits at 1 and moves to 0,
            // giving [C,A]; at i=1, A is already in place.
            for (int i = 0; i < newObjects.Count; i++)
            {
                object outputObject = newObjects[i];
                int indexOf = OutputCollection.IndexOf(outputObject);
                if (indexOf != i)
                {
                    if (indexOf >= 0)
                    {
                        OutputCollection.Move(indexOf, i);
                    }
                    else
                    {
                        OutputCollection.Insert(i, outputObject);
                    }
                }
            }
            RaisePropertyChanged("OutputCollection");
        }

        /// <summary>
        /// Ignored authors sort last in either direction; SortDirection flips only the name order.
        /// </summary>
        private int ComparisonByName(Author x, Author y)
        {
            if (x.Properties.IsIgnored != y.Properties.IsIgnored)
            {
                return x.Properties.IsIgnored ? 1 : -1;
            }
            int result = String.Compare(x.Name, y.Name);
            if (Setting.SortDirection != ListSortDirection.Ascending)
            {
                return -result;
            }
            return result;
        }

        /// <summary>
        /// New authors come first in either direction, then creation time, then name as a
        /// tie-breaker.
        /// </summary>
        private int ComparisonByCreatedDateTime(Author x, Author y)
        {
            if (x.IsNew != y.IsNew)
            {
                return y.IsNew ? 1 : -1;
            }
            // Math.Sign turns the long tick difference into -1, 0 or 1 without casting it down to
            // int.
            int result = Math.Sign(x.Properties.CreatedDateTime.Ticks - y.Properties.CreatedDateTime.Ticks);
            if (result != 0)
            {
                if (Setting.SortDirection != ListSortDirection.Ascending)
                {
                    return -result;
                }
                return result;
            }
            result = String.Compare(x.Name, y.Name);
            if (Setting.SortDirection != ListSortDirection.Ascending)
            {
                return -result;
            }
            return result;
        }

        /// <summary>
        /// New authors first, then authors that are not ignored, then update time, then name; only
        /// the last two follow SortDirection.
        /// </summary>
        private int ComparisonByUpdateDateTime(Author x, Author y)
        {
            if (x.IsNew != y.IsNew)
            {
                return y.IsNew ? 1 : -1;
            }
            if (x.Properties.IsIgnored != y.Properties.IsIgnored)
            {
                return (x.Properties.IsIgnored ? 1 : -1);
            }
            int result = Math.Sign(x.UpdateDateTime.Ticks - y.UpdateDateTime.Ticks);
            if (result != 0)
            {
                if (Setting.SortDirection != ListSortDirection.Ascending)
                {
                    return -result;
                }
                return result;
            }
            result = String.Compare(x.Name, y.Name);
            if (Setting.SortDirection != ListSortDirection.Ascending)
            {
                return -result;
            }
            return result;
        }

        private void EndUpdateAuthorList()
        {
            _lockRefresh = false;
            // The selection is looked up again by URL, since a merge may have replaced the
            // selected Author instance.
            SelectedValue = _authorList.FindAuthor(Setting.SelectedAuthorUrl);
            Refresh();
        }

        private void BeginUpdateAuthorList()
        {
            _lockRefresh = true;
        }
    }
}
