/*
 * Hosts the program's main WPF window and its tray behaviour. The constructor connects the reverse
 * log target, loads settings and may run an update and restart; otherwise it builds the UI and
 * restores the saved bounds. The Loaded handler obtains the author list view model and binds to
 * it, then applies the column layout and theme by calling SettingPropertyChanged with a null
 * sender. After that, change notifications from Setting and AuthorListVM drive the title, columns,
 * theme and update icon, and SwitchToPage swaps Content between mainGrid and page controls.
 * Minimizing hides the window to the tray, and closing is turned into minimizing unless CloseClick
 * ran first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using H.NotifyIcon;
using Logic;
using Microsoft.Win32;
using NLog;
using NLog.Config;
using NLog.Targets;
using SIInformer2.Readers;
using SIInformer2.UserControls;
using SIInformer2.Utils;
using StickyWindows;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using Timer = System.Timers.Timer;
using TextBox = System.Windows.Controls.TextBox;

namespace SIInformer2.Window
{
    public partial class MainWindow : INativeBehavioral
    {
        /// <summary>
        /// Set only in MainWindowLoaded, so GetInstance throws ApplicationException for any call
        /// made before the window has finished loading.
        /// </summary>
        private static MainWindow _instance;
        private readonly Logger _log;
        private readonly DateTime _startDateTime;
        /// <summary>
        /// Holds the page created by SwitchToPage(AddAuthorsPage) so that AddAuthorsPageRestore can
        /// show the same instance again with whatever was entered; switching to the main page sets
        /// it back to null.
        /// </summary>
        private PageAddAuthorsUserControl _addPageUC;
        private Logic.AuthorListVM _authorListVM;
        private Setting _setting;
        /// <summary>
        /// Stays true until CloseClick clears it; while it is true and Setting.CloseHowToMinimize
        /// is on, MainWindowClosing cancels the close and minimizes instead.
        /// </summary>
        private bool _closeHowToMinimize = true;
        /// <summary>
        /// Window state just before the last minimize, recorded in OnPropertyChanged and put back
        /// by ShowWindow, so a window minimized while Maximized comes back Maximized rather than
        /// Normal.
        /// </summary>
        private System.Windows.WindowState _prevWindowState;

        /// <summary>
        /// возвращает текущий экземпляр вкна
        /// </summary>
        /// <returns></returns>
        public static MainWindow GetInstance()
        {
            if (_instance == null)
                throw new ApplicationException("MainWaindows is null");
            return _instance;
        }

        /// <summary> конструктор </summary>
        public MainWindow()
        {
            // The custom target type is registered before the logger is obtained, so that the NLog
            // configuration can resolve a target declared with the type Reverse.
            ConfigurationItemFactory.Default.Targets.RegisterDefinition("Reverse", typeof(ReverseLoggingTarget));
            _log = NLog.LogManager.GetCurrentClassLogger();

            // Each configured target whose name equals reverse, ignoring case, is bound to the
            // filtered log model and to this window's Dispatcher; with no such target the loop
            // does nothing.
            foreach (var target in _log.Factory.Configuration.AllTargets)
                if (string.Compare(target.Name, "reverse", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    var rt = (ReverseLoggingTarget)target;
                    rt.Init(MainFilteredLogger.GetInstance(), Dispatcher);
                }

            // Start time for the Trace timing lines below: each divides the elapsed ticks by
            // TicksPerMillisecond, e.g. 15,000,000 ticks since start gives 1500 ms.
            _startDateTime = DateTime.Now;
            _log.Info("[L1]Программа запускается");

            // загрузка настроик
            _setting = Setting.GetInstance();
            _log.Trace("Setting load {0} мс".Fmt((DateTime.Now.Ticks - _startDateTime.Ticks) / TimeSpan.TicksPerMillisecond));
            
            // обновление программы с сайта
            if (_setting.UseUpdate)
            {
                // When Update.Execute returns true, ShutdownMode is switched to OnExplicitShutdown
                // before Shutdown; MainWindowClosing checks that mode and returns at once, and the
                // return here skips InitializeComponent and all further setup.
                if (Update.Execute())
                {
                    // перезапуск программы для обновлния
                    _log.Info("[L1]Программа перезапускается для обновления");
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    Application.Current.Shutdown();
                    return;
                }
                _log.Trace("Update.Execute {0} мс".Fmt((DateTime.Now.Ticks - _startDateTime.Ticks) / TimeSpan.TicksPerMillisecond));
            }

            InitializeComponent();
            filterTextBox.ToolTip =
                "Если фильтр начать с '~', то ищутся авторы, которые начинаются с указанного текста." +
                Environment.NewLine +
                "Если фильтр начать с '+', поиск будет вестись также по наименованиям и описаниям произведений";
            // The test button is hidden; its TestClick handler only saves the author list.
            btTest.Visibility = Visibility.Hidden;
            _log.Trace("InitializeComponent {0} мс".Fmt((DateTime.Now.Ticks - _startDateTime.Ticks) / TimeSpan.TicksPerMillisecond));

            // грани окна - липкие
            if (_setting.StickyWindows)
            {
                // Registers with the sticky-window manager and installs a snap-to behaviour
                // through the NativeBehaviors property required by INativeBehavioral;
                // MainWindowClosing unregisters under the same setting.
                StickyWindows.WindowManager.RegisterWindow(this);
                var behaviors = new NativeBehaviors(this);
                behaviors.Add(new SnapToBehavior
                { OriginalForm = this });
                NativeBehaviors = behaviors;
                _log.Trace("StickyWindowsInit {0} мс".Fmt((DateTime.Now.Ticks - _startDateTime.Ticks) / TimeSpan.TicksPerMillisecond));
            }

            // подписаться на завершение сеанса окна
            SystemEvents.SessionEnding +=
                (o, e) =>
                    {
                        // CloseClick clears the minimize-on-close flag, so ending the Windows
                        // session runs the full save path in MainWindowClosing instead of a
                        // cancelled close.
                        _log.Trace("Завершение сеанса Windows");
                        CloseClick(null, null);
                    };

            // обработчик перемещения окна
            // Any left-button press that no child handles starts dragging the window.
            MouseLeftButtonDown += (o, e) => DragMove();

            // инициализация данных
            Loaded += MainWindowLoaded;
            // Data setup waits for Loaded; only the saved window bounds below are applied in the
            // constructor.
            Closing += MainWindowClosing;

            // восстановить позицию и размер основного окна
            Top = _setting.Top;
            Left = _setting.Left;
            Height = _setting.Height;
            Width = _setting.Width;
        }

        /// <summary> Проверка на завершение загрузки окна </summary>
        public bool LoadedCompleted { get; set; }

        /// <summary> загрузка страницы </summary>
        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // создание основных объектов
            _instance = this;
            // The handler is called once by hand with a SelectedValue event, so the books list and
            // title match the initial selection before any real change arrives.
            _authorListVM = Logic.AuthorListVM.GetInstance();
            _authorListVM.PropertyChanged += AuthorListVMPropertyChanged;
            AuthorListVMPropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs("SelectedValue"));
            _log.Trace("Create AuthorListVM {0} мс"
                .Fmt((DateTime.Now.Ticks - _startDateTime.Ticks) / TimeSpan.TicksPerMillisecond));

            // привязка данных
            DataContext = _authorListVM;
            // The setting handler is subscribed first, then called twice by hand with a null
            // sender, which it treats as the initial load rather than a live change.
            _log.Trace("Binding AuthorListVM {0} мс"
                .Fmt((DateTime.Now.Ticks - _startDateTime.Ticks) / TimeSpan.TicksPerMillisecond));

            // подписаться на измпенение нстроек
            _setting.PropertyChanged += SettingPropertyChanged;

            // определение положения списка авторов
            SettingPropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs("AuthorListLayout"));
            // For AuthorListLayout the null sender makes SettingPropertyChanged apply the stored
            // column width even when the list is already in the requested column.
            _log.Trace("AuthorsList Left or Right {0} мс"
                .Fmt((DateTime.Now.Ticks - _startDateTime.Ticks) / TimeSpan.TicksPerMillisecond));

            // применить тему
            SettingPropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs("ThemeName"));
            _log.Trace("ThemeApply {0} мс"
                .Fmt((DateTime.Now.Ticks - _startDateTime.Ticks) / TimeSpan.TicksPerMillisecond));

            // вспомогатлеьный класс для работы чтением текстов
            DownloadTextHelper.Init(downloadHelper);

            // окончание загрузки
            _log.Info("[L1]Запуск программы завершен ({0} мс)"
                .Fmt((DateTime.Now.Ticks - _startDateTime.Ticks) / TimeSpan.TicksPerMillisecond));
            // Becomes true only after binding, layout and theme setup above have finished.
            LoadedCompleted = true;

            // установка курсора в окне списка авторов
            var timer = new Timer(1000) { AutoReset = false, Enabled = true };
            // System.Timers.Timer raises Elapsed on a pool thread, so the focus call is sent to
            // the UI thread; with AutoReset false it fires once, one second after load.
            timer.Elapsed += (x, y) => Dispatcher.BeginInvoke((Action)authorsPanel.SetFocus);
        }

        /// <summary> закрытии окна </summary>
        private void MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // OnExplicitShutdown is set in this file only by the constructor's update branch; in
            // that case nothing is saved or hidden here.
            if (Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
                // был запрос на обновление программы
                return;

            // Any close not preceded by CloseClick is cancelled and becomes a minimize when the
            // setting is on, which OnPropertyChanged then turns into hiding to the tray.
            if (_setting.CloseHowToMinimize && _closeHowToMinimize)
            {
                e.Cancel = true;
                WindowState = WindowState.Minimized;
                return;
            }

            long ticks = Environment.TickCount;
            _log.Info("[L1]Программа завершается");

            // Author data is closed and saved first, then the window bounds and settings are
            // stored.
            _authorListVM.CloseAndSave();

            // RestoreBounds gives the normal-state rectangle, so a window closed while maximized
            // or minimized still stores its restored position and size.
            _setting.Top = RestoreBounds.Top;
            _setting.Left = RestoreBounds.Left;
            _setting.Height = RestoreBounds.Height;
            _setting.Width = RestoreBounds.Width;
            // The authors list width is read from whichever grid column holds the list:
            // firstColumn when it is on the left, twoColumn otherwise.
            _setting.AuthorsListColumnWidth = _setting.AuthorListLayout == AuthorListLayout.Left
                                                  ? firstColumn.ActualWidth
                                                  : twoColumn.ActualWidth;
            _setting.SaveToXML();

            // The window and the tray icon are both hidden before shutdown continues.
            HideWindow();
            NotifyIcon.Visibility = Visibility.Hidden;
            if (_setting.StickyWindows)
                StickyWindows.WindowManager.UnregisterWindow(this);

            _log.Trace("[L1]Программа завершена ({0} мс)"
                .Fmt(Environment.TickCount - ticks));
        }

        /// <summary> обработчик события - список авторов изменился </summary>
        private void AuthorListVMPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedValue":
                    // A selection that is not an Author gives the books list a null author and the
                    // plain title.
                    authorBooksList.Author = _authorListVM.SelectedValue as Author;
                    Title = _authorListVM.SelectedValue is Author
                                ? "Информатор СИ - " + ((Author)_authorListVM.SelectedValue).Name
                                : "Информатор СИ";
                    break;
                case "OutputCollection":
                    authorsPanel.SetFocusToSelectedItem();
                    break;

                case "AuthorListIsUpdated":
                    // While the list is updating the button shows the stop icon, otherwise the
                    // start icon; a new Image is built on every change of this property.
                    var source = _authorListVM.AuthorListIsUpdated
                                     ? "/SIInformer2;component/Icons/update_stop.png"
                                     : "/SIInformer2;component/Icons/update_start.png";
                    var manualControlImage = new Image();
                    var imageManualControlImageSource = new BitmapImage();
                    imageManualControlImageSource.BeginInit();
                    imageManualControlImageSource.UriSource = new Uri(source, UriKind.Relative);
                    imageManualControlImageSource.EndInit();
                    manualControlImage.Stretch = Stretch.Fill;
                    manualControlImage.Source = imageManualControlImageSource;
                    btStartStopUpdate.Content = manualControlImage;
                    break;
            }
        }

        /// <summary> обработчик события - настройки изменились </summary>
        private void SettingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SortProperty":
                case "SortDirection":
                // These strings match the property names raised by Setting.
                case "CommentControl":
                    // Changes to sorting or comment display only need the view model to refresh
                    // its view.
                    _authorListVM.Refresh();
                    break;
                case "ThemeName":
                    bool isFind = false;
                    // Theme names are compared ignoring case; on a match the stored name is
                    // applied, otherwise ApplyTheme receives null and the standard theme is used.
                    foreach (var s in ThemesManager.GetThemes())
                    {
                        if (String.Compare(s, _setting.ThemeName, true) == 0)
                        {
                            ThemesManager.ApplyTheme(Application.Current, _setting.ThemeName);
                            _log.Info("[l1]Применена тема '{0}'".Fmt(_setting.ThemeName));
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind)
                    {
                        ThemesManager.ApplyTheme(Application.Current, null);
                        _log.Info("[l1]Тема '{0}' не найдена. Применена стандартная тема".Fmt(_setting.ThemeName));
                    }
                    break;
                case "AuthorListLayout":
                    // Column 0 means the authors list now sits on the left. The branches below
                    // combine the requested layout, this column, and whether sender is null (the
                    // call from MainWindowLoaded) or the Setting object (a live change).
                    var column = Grid.GetColumn(authorsListGrid);
                    if (_setting.AuthorListLayout == AuthorListLayout.Right &&
                        column != 0 &&
                        sender != null)
                        // положение не поменялось
                        break;

                    // Already on the right at load: only the widths are set, the books column
                    // taking the remaining star space and the list column the stored width with a
                    // minimum of 200.
                    if (_setting.AuthorListLayout == AuthorListLayout.Right &&
                        column != 0 &&
                        sender == null)
                    {
                        // положение авторов не поменялось, но загружаются настройки
                        firstColumn.Width = new GridLength(1, GridUnitType.Star);
                        firstColumn.MinWidth = 1;
                        twoColumn.Width = new GridLength(_setting.AuthorsListColumnWidth);
                        twoColumn.MinWidth = 200;
                        break;
                    }

                    // Live move from left to right: the current left width is saved first, e.g.
                    // 250, then the books list goes to column 0 as star and the authors list to
                    // column 2 at 250 with a 200 minimum.
                    if (_setting.AuthorListLayout == AuthorListLayout.Right &&
                        column == 0 &&
                        sender != null)
                    {
                        // положение авторов поменялось
                        _setting.AuthorsListColumnWidth = firstColumn.ActualWidth;

                        Grid.SetColumn(authorBooksList, 0);
                        firstColumn.Width = new GridLength(1, GridUnitType.Star);
                        firstColumn.MinWidth = 1;

                        Grid.SetColumn(authorsListGrid, 2);
                        twoColumn.Width = new GridLength(_setting.AuthorsListColumnWidth);
                        twoColumn.MinWidth = 200;
                        break;
                    }

                    // The same move at load time uses the stored width as it is, without reading
                    // the current column width.
                    if (_setting.AuthorListLayout == AuthorListLayout.Right &&
                        column == 0 &&
                        sender == null)
                    {
                        // положение авторов поменялось, но загрузились первоначальные настройки
                        Grid.SetColumn(authorBooksList, 0);
                        firstColumn.Width = new GridLength(1, GridUnitType.Star);
                        firstColumn.MinWidth = 1;

                        Grid.SetColumn(authorsListGrid, 2);
                        twoColumn.Width = new GridLength(_setting.AuthorsListColumnWidth);
                        twoColumn.MinWidth = 200;
                        break;
                    }
                    // Live move from right to left mirrors the move to the right: twoColumn's
                    // actual width is saved and given to firstColumn, and the books list takes the
                    // star column.
                    if (_setting.AuthorListLayout == AuthorListLayout.Left &&
                        column != 0 &&
                        sender != null)
                    {
                        // положение авторов поменялось
                        _setting.AuthorsListColumnWidth = twoColumn.ActualWidth;

                        Grid.SetColumn(authorsListGrid, 0);
                        firstColumn.Width = new GridLength(_setting.AuthorsListColumnWidth);
                        firstColumn.MinWidth = 200;

                        Grid.SetColumn(authorBooksList, 2);
                        twoColumn.Width = new GridLength(1, GridUnitType.Star);
                        twoColumn.MinWidth = 1;
                        break;
                    }
                    // Right column at load but Left requested: the grids are placed and sized from
                    // the stored width without saving the current one.
                    if (_setting.AuthorListLayout == AuthorListLayout.Left &&
                        column != 0 &&
                        sender == null)
                    {
                        // положение авторов не поменялось, но загружаются настройки
                        Grid.SetColumn(authorsListGrid, 0);
                        firstColumn.Width = new GridLength(_setting.AuthorsListColumnWidth);
                        firstColumn.MinWidth = 200;

                        Grid.SetColumn(authorBooksList, 2);
                        twoColumn.Width = new GridLength(1, GridUnitType.Star);
                        twoColumn.MinWidth = 1;
                        break;
                    }
                    // Already on the left after a live change: nothing to rearrange.
                    if (_setting.AuthorListLayout == AuthorListLayout.Left &&
                        column == 0 &&
                        sender != null)
                        // положение авторов не поменялось
                        break;

                    // Left at load: only the column widths are set, the list column from the
                    // stored width.
                    if (_setting.AuthorListLayout == AuthorListLayout.Left &&
                        column == 0 &&
                        sender == null)
                    {
                        // положение авторов не поменялось и загружаются настройки
                        firstColumn.Width = new GridLength(_setting.AuthorsListColumnWidth);
                        firstColumn.MinWidth = 200;

                        twoColumn.Width = new GridLength(1, GridUnitType.Star);
                        twoColumn.MinWidth = 1;
                        break;
                    }
                    break;
            }
        }

        /// <summary> перключиться на заданную страницу </summary>
        public void SwitchToPage(PageType page, object parameter = null)
        {
            // Content is replaced as a whole; OnKeyUp treats a Grid Content as the main page and
            // only there enables its letter shortcuts.
            switch (page)
            {
                case PageType.MainWindowPage:
                    Title = "Информатор СИ";
                    _addPageUC = null;
                    Content = mainGrid;
                    break;
                case PageType.AddAuthorsPage:
                    Title = "Добавление авторов";
                    _addPageUC = new PageAddAuthorsUserControl();
                    // A new add-authors page is created on each opening and filled from the
                    // clipboard.
                    _addPageUC.InsertFromClipboard();
                    Content = _addPageUC;
                    break;
                case PageType.AddAuthorsPageRestore:
                    Title = "Добавление авторов";
                    Content = _addPageUC;
                    break;
                case PageType.LogViewPage:
                    Title = "Лог";
                    Content = new PageLogViewUserControl();
                    break;
                case PageType.PreviewPage:
                    // Preview requires an Author: a null parameter throws, and a parameter of
                    // another type fails in the cast.
                    if (parameter != null)
                    {
                        Author author = (Author)parameter;
                        Title = author.Name;
                        Content = new PagePreviewUserControl(author);
                    }
                    else
                        throw new ArgumentOutOfRangeException("parameter");
                    break;
                case PageType.ViewTextPage:
                    if (parameter != null)
                    {
                        // A DownloadTextItem brings ready XAML; a string names a file in the Help
                        // folder under the application path. A missing file, a null parameter or
                        // any other type leaves the current page and title unchanged.
                        if (parameter is DownloadTextItem)
                        {
                            var param = (DownloadTextItem)parameter;
                            Title = "Читаем {0} - {1}".Fmt(param.Author.Name, param.AuthorText.Name);
                            Content = new PageViewTextUserControl(param.Xaml);
                        }
                        else
                            if (parameter is string)
                            {
                                var param = (string)parameter;
                                var path = System.IO.Path.Combine(Paths.AppPath, "Help", param);
                                if (System.IO.File.Exists(path))
                                {
                                    Title = "Читаем {0}".Fmt(param);
                                    // Plain text is turned into simple HTML before conversion:
                                    // line breaks become <br>, the dash separator opens bold and
                                    // the equals-sign separator closes it.
                                    var text = System.IO.File.ReadAllText(path)
                                        .Replace(Environment.NewLine, "<br>")
                                        .Replace("--------------------", "<b>")
                                        .Replace("==================", "</b>");
                                    // Removing the explicit black foreground leaves the runs
                                    // without their own Foreground, so they take their colour from
                                    // the surrounding element.
                                    var xaml = HTMLConverter.HtmlToXamlConverter.ConvertHtmlToXaml(text, true)
                                        .Replace("<Run Foreground=\"Black\">", "<Run>");
                                    Content = new PageViewTextUserControl(xaml);
                                }
                            }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("page");
            }
        }

        /// <summary> запустилась вторая копия программы </summary>
        public void StartSecondCopy()
        {
            // Brings an existing window back from minimized or hidden state and activates it.
            LogManager.GetCurrentClassLogger().Info("Повторный запуск программы");

            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            if (Visibility != Visibility.Visible)
                Visibility = Visibility.Visible;
            if (!IsActive)
                Activate();
        }

        /// <summary> обработка событий на форме </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // при переименовании автора или заполнении информации об авторе навигация в главном окне запрещается
            if (authorsPanel.IsRenamedAuthor() ||
                Keyboard.FocusedElement is TextBox)
            {
                // While an author is being renamed or a TextBox has focus, keys go straight to the
                // base handler, so typing letters such as F or E does not fire shortcuts.
                base.OnKeyUp(e);
                return;
            }

            // кнопка F1 - спозиционироваться в списке авторов
            if (e.Key == Key.F1 && Keyboard.Modifiers == ModifierKeys.None)
            {
                // F1 and F2 work on every page; F2 only when an author is selected.
                authorsPanel.SetFocus();
                e.Handled = true;
            }

            // кнопка F2 - спозициониться на список текстов
            if (e.Key == Key.F2 && Keyboard.Modifiers == ModifierKeys.None && authorBooksList.Author != null)
            {
                authorBooksList.SetFocus();
                e.Handled = true;
            }

            // код для главного окна
            if (Content is Grid)
            {
                // кнопка Add - открыть страницу добавления авторов
                if (e.Key == Key.Add && Keyboard.Modifiers == ModifierKeys.None)
                {
                    // Main-page shortcuts work only without modifiers; each one sets Handled,
                    // which also keeps the key from reaching the panels below.
                    SwitchToPage(PageType.AddAuthorsPage);
                    e.Handled = true;
                }
                // кнопка U - включение рычная обновления
                if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.None)
                {
                    _authorListVM.StartStopUpdateAsManual();
                    e.Handled = true;
                }
                // кнопка M - отрыть меню сортировки
                if (e.Key == Key.M && Keyboard.Modifiers == ModifierKeys.None)
                {
                    sortedMenuButton.ShowMenu();
                    e.Handled = true;
                }
                // кнопка E - включить расширенный режим
                if (e.Key == Key.E && Keyboard.Modifiers == ModifierKeys.None)
                {
                    _setting.ExtendedMode = !_setting.ExtendedMode;
                    e.Handled = true;
                }
                // кнопка P - отркрыть окно с настройками
                if (e.Key == Key.P && Keyboard.Modifiers == ModifierKeys.None)
                {
                    SettingMenuClick(null, null);
                    e.Handled = true;
                }
                // кнопка F - фокус на текстовом фильтре
                if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.None)
                {
                    Keyboard.Focus(filterTextBox);
                    e.Handled = true;
                }
            }

            // если ещё не обработано - посылаем команды в управляемые элементы
            if (!e.Handled)
                authorsPanel.KeyEvent(e);
            // Keys still unhandled go first to the authors panel and, if it leaves them unhandled,
            // to the books list.
            if (!e.Handled)
                authorBooksList.KeyEvent(e);
            base.OnKeyUp(e);
        }

        /// <summary>
        /// описание липкой границы
        /// </summary>
        public NativeBehaviors NativeBehaviors { get; set; }

        /// <summary>событие - смена положения окна</summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // A minimize from any source, including the title bar button, records the previous
            // state and hides the window to the tray.
            base.OnPropertyChanged(e);
            switch (e.Property.Name)
            {
                case "WindowState":
                    if ((WindowState)e.NewValue == WindowState.Minimized)
                    {
                        _prevWindowState = (WindowState)e.OldValue;
                       HideWindow();
                    }
                    break;
            }
        }

        /// <summary> свернуть / развернуть окно </summary>
        public void ShowHideSwitch()
        {
            // ShowInTaskbar serves as the visible flag: HideWindow clears it and ShowWindow sets
            // it again after its short delay.
            if (ShowInTaskbar)
                WindowState = WindowState.Minimized;
            else
                ShowWindow();
        }

        /// <summary> отобразить окно</summary>
        public void ShowWindow()
        {
            // The tray icon is reset to the no-news icon when the window is shown.
            NotifyIcon.IconSource = new BitmapImage(new Uri(@"pack://application:,,,/Icons/tray_not_new.ico"));
            Visibility = Visibility.Visible;

            // таймер, чтобы передать в основной поток функции (активизация, восстановление, перемещение)
            var timer = new Timer(100) { AutoReset = false };
            // After a 100 ms one-shot delay the restore runs on the UI thread through
            // Dispatcher.Invoke, since Elapsed is raised on a pool thread.
            timer.Elapsed += (o, e) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ShowInTaskbar = true;
                    if (WindowState == WindowState.Minimized)
                        WindowState = _prevWindowState;
                    if (!IsActive)
                        Activate();
                    trayMenuShowHide.Header = "Спрятать информатор СИ";
                }), null);
            };
            timer.Start();
        }

        /// <summary> спрятать окно</summary>
        private void HideWindow()
        {
            // The window stays alive but hidden, reachable only through the tray icon and its
            // menu.
            NotifyIcon.IconSource = new BitmapImage(new Uri(@"pack://application:,,,/Icons/tray_not_new.ico"));

            // спрятать из трея
            ShowInTaskbar = false;
            trayMenuShowHide.Header = "Показать информатор СИ";

            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// обработчик события = контекстного меню сортировки
        /// </summary>
        private void SortedMenuClick(object sender, RoutedEventArgs e)
        {
            var mItem = (MenuItem)e.Source;
            // Tags 1 to 3 pick the sort property, 4 and 5 the direction, 6 toggles grouping and 7
            // extended mode; e.g. tag 2 sets Name and keeps the direction. Both values are written
            // back even when unchanged; other tags throw, and a non-numeric tag fails in
            // int.Parse.
            int item = int.Parse(mItem.Tag.ToString());

            var prop = _setting.SortProperty;
            var dir = _setting.SortDirection;
            switch (item)
            {
                case 1:
                    prop = "UpdateDateTime";
                    break;
                case 2:
                    prop = "Name";
                    break;
                case 3:
                    prop = "Properties.CreatedDateTime";
                    break;
                case 4:
                    dir = System.ComponentModel.ListSortDirection.Ascending;
                    break;
                case 5:
                    dir = System.ComponentModel.ListSortDirection.Descending;
                    break;
                case 6:
                    _setting.UseGroup = !_setting.UseGroup;
                    break;
                case 7:
                    _setting.ExtendedMode = !_setting.ExtendedMode;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            _setting.SortProperty = prop;
            _setting.SortDirection = dir;
        }

        /// <summary>
        /// обработчик события - открытие контекстного меню сортировки
        /// </summary>
        private void SortedMenuOpened(object sender, RoutedEventArgs e)
        {
            // Maps the current sort settings back to the same tags; a sort property other than the
            // three known names throws.
            var menu = (ContextMenu)e.Source; // меню
            string sortPropertyTag; // тэг активного сордтирвочного признака
            switch (_setting.SortProperty)
            {
                case "UpdateDateTime":
                    sortPropertyTag = "1";
                    break;
                case "Name":
                    sortPropertyTag = "2";
                    break;
                case "Properties.CreatedDateTime":
                    sortPropertyTag = "3";
                    break;
                default:
                    throw new ArgumentException("_authorListVM.SortProperty");
            }
            // тэг активного направления сортировки
            string sortDirectionTag;
            switch (_setting.SortDirection)
            {
                case System.ComponentModel.ListSortDirection.Ascending:
                    sortDirectionTag = "4";
                    break;
                case System.ComponentModel.ListSortDirection.Descending:
                    sortDirectionTag = "5";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // обработка нажатия - проверка активных кнопок
            foreach (var item in menu.Items)
            {
                // A tagged item is checked when its tag matches the active property or direction,
                // or is 6 or 7 while grouping or extended mode is on; items without a tag keep
                // their state.
                if (item is MenuItem)
                {
                    var itm = (MenuItem)item;
                    if (itm.Tag != null)
                        itm.IsChecked = itm.Tag.ToString() == sortPropertyTag ||
                            itm.Tag.ToString() == sortDirectionTag ||
                            (itm.Tag.ToString() == "6" && _setting.UseGroup) ||
                            (itm.Tag.ToString() == "7" && _setting.ExtendedMode);
                }
            }

            // создать подменю по темам
            if (ThemesMenuItem.Items.Count != 0)
            {
                // The themes submenu is rebuilt on every opening, and the old items' Click
                // handlers are detached before the list is cleared.
                foreach (var item in ThemesMenuItem.Items)
                    ((MenuItem)item).Click -= ThemeSelectedClick;
                ThemesMenuItem.Items.Clear();
            }
            // The default entry carries an empty tag and is checked when ThemeName is empty;
            // choosing it stores an empty ThemeName.
            var itemTheme = new MenuItem
            {
                Header = "По умолчанию",
                IsCheckable = true,
                Tag = ""
            };
            if (_setting.ThemeName == "")
                itemTheme.IsChecked = true;
            itemTheme.Click += ThemeSelectedClick;
            ThemesMenuItem.Items.Add(itemTheme);

            foreach (var s in ThemesManager.GetThemes())
            {
                itemTheme = new MenuItem
                {
                    Header = s,
                    IsCheckable = true,
                    Tag = s
                };
                // Each theme entry is checked on an exact, case-sensitive match with the stored
                // name.
                if (s == _setting.ThemeName)
                    itemTheme.IsChecked = true;
                itemTheme.Click += ThemeSelectedClick;
                ThemesMenuItem.Items.Add(itemTheme);
            }
        }

        /// <summary>
        /// обработчик события - выбрана тема
        /// </summary>
        private void ThemeSelectedClick(object sender, RoutedEventArgs e)
        {
            // Assigning ThemeName raises the change that SettingPropertyChanged applies.
            _setting.ThemeName = ((MenuItem)sender).Tag.ToString();
        }

        /// <summary>
        /// обработчик события - импорт списка авторов в файл
        /// </summary>
        private void ImportAuthorList(object sender, RoutedEventArgs e)
        {
            // сформировать список авторов
            var authorText = new System.Text.StringBuilder();
            // Collects the URL of each author not marked IsRemove, one per line.
            foreach (var author in _authorListVM.AuthorList)
                if (!author.IsRemove)
                    authorText.AppendLine(author.URL);

            // выбрать файл
            SaveFileDialog openDlg = new SaveFileDialog
            {
                Filter = "Teкстовые файлы(*.txt)|*.txt|Все файлы(*.*)|*.*",
                Title = "Импорт в текстовый файл"
            };
            if (openDlg.ShowDialog() == true)
            {
                // The trailing newline is trimmed and the file is written in Windows code page
                // 1251.
                System.IO.File.WriteAllText(
                    openDlg.FileName,
                    authorText.ToString().Trim(),
                    System.Text.Encoding.GetEncoding(1251));
            }
        }

        /// <summary>
        /// обработчик события - пометить всех авторов как прочитанных
        /// </summary>
        private void MarkAsReadAllAuthors(object sender, RoutedEventArgs e)
        {
            // The default button is No, so pressing Enter alone changes nothing.
            var result =
                MessageBox.Show("Точно, точно?", "Пометить прочитанными?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (result == MessageBoxResult.Yes)
            {
                foreach (var author in _authorListVM.AuthorList)
                    author.IsNew = false;
            }
        }

        /// <summary>
        /// обработчик события - очистить все предупреждения
        /// </summary>
        private void ClearAllWarnings(object sender, RoutedEventArgs e)
        {
            var result =
                MessageBox.Show(
                    "Точно, точно?", 
                    "Очистить предупреждения?", 
                    MessageBoxButton.YesNo, 
                    MessageBoxImage.Question, 
                    MessageBoxResult.No);

            if (result == MessageBoxResult.Yes)
            {
                foreach (var author in _authorListVM.AuthorList)
                {
                    // Only authors that have warnings are cleared.
                    if (author.Properties.Warnings.Count > 0)
                        author.Properties.ClearWarning();
                }
            }
        }

        /// <summary> обработчик события - настройка программы </summary>
        private void SettingMenuClick(object sender, RoutedEventArgs e)
        {
            var dlg = new SettingWindow(_setting) { Owner = this };
            // The value returned by the dialog replaces the _setting reference held by this
            // window.
            _setting = dlg.ShowDialog();
        }

        /// <summary> обработчик события - закрыть программу </summary>
        public void CloseClick(object sender, RoutedEventArgs e)
        {
            // Clearing the flag first makes MainWindowClosing save and exit instead of minimizing.
            _closeHowToMinimize = false;
            Close();
        }

        /// <summary>
        /// обработчик события - клилк по строке статуса. Открыть лог
        /// </summary>
        private void TbLogMouseDown(object sender, MouseButtonEventArgs e)
        {
            SwitchToPage(PageType.LogViewPage);
            e.Handled = true;
        }

        /// <summary>
        /// обработчик события - клилк по меню. Свернуть/развернуть информатор
        /// </summary>
        private void ShowHideSwitchClick(object sender, RoutedEventArgs e)
        {
            ShowHideSwitch();
        }

        /// <summary> обработчик события - кнопка. открыть страницу добавления авторов </summary>
        private void AddAuthorsClick(object sender, RoutedEventArgs e)
        {
            SwitchToPage(PageType.AddAuthorsPage);
        }

        /// <summary> обработчик события - кнопка. включить/выключить обновление вручную </summary>
        private void StartStopManualClick(object sender, RoutedEventArgs e)
        {
            _authorListVM.StartStopUpdateAsManual();
        }

        /// <summary> обработчик события - дважды кликнули на иконке в системном трее </summary>
        private void NotifyIconTrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            ShowHideSwitch();
        }

        /// <summary> обработчик события - прекратить загрузку одного текста </summary>
        private void CancelDownloadButtonClick(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the download entry of its row; any other value is
            // ignored.
            var item = ((System.Windows.Controls.Button)sender).DataContext as DownloadTextItem;
            if (item == null)
                return;
            item.Stop();
        }

        /// <summary> обработчик события - тестирование </summary>
        private void TestClick(object sender, RoutedEventArgs e)
        {
            // Only the hidden test button reaches this handler.
            _authorListVM.AuthorList.Save();
        }

        /// <summary> обработчик события - показать информацию о программе </summary>
        private void AboutClick(object sender, RoutedEventArgs e)
        {
            // The file name is resolved in the Help folder by the string branch of SwitchToPage;
            // if the file is missing, nothing is shown.
            SwitchToPage(PageType.ViewTextPage, "readme.txt");
        }

        /// <summary> обработчик события - показать часто задаваемые вопросы </summary>
        private void FaqClick(object sender, RoutedEventArgs e)
        {
            SwitchToPage(PageType.ViewTextPage, "faq.txt");
        }

        /// <summary> обработчик события - показать информацию что нового </summary>
        private void WhatsnewClick(object sender, RoutedEventArgs e)
        {
            SwitchToPage(PageType.ViewTextPage, "whatsnew.txt");
        }

        /// <summary> обработчик события - написать автору </summary>
        private void AnswerClick(object sender, RoutedEventArgs e)
        {
            // Opens a fixed comment page in the browser through WEB.OpenURL.
            WEB.OpenURL("http://samlib.ru/comment/p/petrov_a_a/sii");
        }
    }
}
