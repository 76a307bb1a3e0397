/*
 * Holds the program's settings as one shared instance, which GetInstance loads lazily under a
 * lock. XmlSerializer reads that instance from the settings file and writes it back. Each property
 * setter goes through Set, which raises PropertyChanged only when the value really changes, so
 * bindings hear of edits. Editing works on a detached Copy: a dialog binds to the copy, and Assign
 * later pushes its values back through the setters of the shared instance. SaveToXML then stores
 * the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Controls;
using System.Xml.Serialization;
using Logic;
using NLog;

namespace SIInformer2.Utils
{
    /// <summary>
    /// The program's settings, kept in Paths.SettingFileName. Each property raises PropertyChanged
    /// under its own name when its value changes.
    /// </summary>
    [Serializable]
    public class Setting : BindableObject, IWebSetting, IUpdateSetting
    {
        /// <summary>
        /// The single loaded instance; it is null until the first GetInstance and guarded by
        /// LockObj.
        /// </summary>
        private static Setting _setting;
        private static readonly object LockObj = new object();

        /// <summary>
        /// Field initializers are the defaults. XmlSerializer creates the object first and then
        /// sets only the elements present in the file, so a setting missing from an older file
        /// keeps the value given here.
        /// </summary>
        private double _top = 100;
        private double _left = 100;
        private double _height = 600;
        private double _width = 800;
        private double _authorsListColumnWidth = 250;
        private AuthorListLayout _authorListLayout = AuthorListLayout.Left;
        private string _themeName = "";
        private string _sortProperty = "UpdateDateTime";
        private ListSortDirection _sortDirection = ListSortDirection.Descending;
        private bool _useGroup;
        private bool _extendedMode;
        private string _expandedTagName = "";
        private string _selectedAuthorUrl = "";
        private long _intervalOfUpdate = 2;
        private int _intervalOfSync = 30;
        private bool _useSync;
        private string _currentSyncPluginName = "";
        private List<PluginParams> _syncPluginParams = new List<PluginParams>();
        private bool _useUpdate;
        private string _updateBaseUrl = "";
        private int _ignorableHashUpdate;
        private ProxySetting _proxySetting = new ProxySetting();
        private bool _closeHowToMinimize = true;
        private bool _stickyWindows = true;
        private bool _cached;
        private bool _commentControl;
        private bool _markAuthorIsReadPostOpenPage = true;
        private bool _openAuthorPageSortingDate = true;
        private bool _useRSS;
        /// <summary>
        /// Computed from Paths.DataPath each time an instance is built, copies included, and then
        /// overwritten by the file's value when one is stored.
        /// </summary>
        private string _rssFileName = Path.Combine(Paths.DataPath, "rss.xml");
        private int _rssCount = 50;
        private double _flowDocumentZoom = 100;
        private FlowDocumentReaderViewingMode _flowDocumentReaderViewingMode = FlowDocumentReaderViewingMode.Page;
        private int _defaultReader = 1;
        private string _alternativeReader = "";

        /// <summary>
        /// Loads the settings on the first call; a missing or broken file gives the defaults.
        /// </summary>
        public static Setting GetInstance()
        {
            lock (LockObj)
            {
                // The lock keeps two first calls on different threads from loading two instances;
                // later calls return the same object.
                return _setting ?? (_setting = Load());
            }
        }

        private static Setting Load()
        {
            // Any failure, such as a missing file or XML the serializer rejects, is logged as a
            // warning and gives a fresh instance with the field defaults; nothing is thrown.
            try
            {
                Setting setting = FromXml(File.ReadAllText(Paths.SettingFileName));
                LogManager.GetCurrentClassLogger().Trace("Setting Load From Xml");
                return setting;
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Warn("Default Setting", e);
                return new Setting();
            }
        }

        private static Setting FromXml(string xml)
        {
            return (Setting) new XmlSerializer(typeof (Setting)).Deserialize(new StringReader(xml));
        }

        private string ToXml()
        {
            var sb = new StringBuilder();
            new XmlSerializer(typeof (Setting)).Serialize(new StringWriter(sb, CultureInfo.InvariantCulture), this);
            return sb.ToString();
        }

        /// <summary>
        /// Writes a temporary file first, so a failed write leaves the previous file intact.
        /// </summary>
        public void SaveToXML()
        {
            try
            {
                // If the write or the copy fails, the exception is logged and swallowed, and the
                // .tmp file may stay behind until a later save overwrites it.
                string tempfile = Paths.SettingFileName + ".tmp";
                File.WriteAllText(tempfile, ToXml());
                // The old file is replaced only after the new content is fully written to the temp
                // file.
                File.Copy(tempfile, Paths.SettingFileName, true);
                File.Delete(tempfile);
                LogManager.GetCurrentClassLogger().Trace("Setting Write To Xml");
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().ErrorException("Setting Write To Xml is ERROR", e);
            }
        }

        public void SaveUpdateSetting()
        {
            // Saves the whole settings file, not only the update settings.
            SaveToXML();
        }

        /// <summary>
        /// A detached copy to edit.
        /// </summary>
        public Setting Copy()
        {
            // The XML round trip builds new objects for ProxySetting and the plug-in list too. The
            // copy carries none of this instance's PropertyChanged listeners, so edits on it reach
            // no binding of the shared settings.
            return FromXml(ToXml());
        }

        /// <summary>
        /// Takes every value of an edited copy, so the listeners of each changed property hear of it.
        /// The proxy object stays the one WEB holds.
        /// </summary>
        public void Assign(Setting edited)
        {
            // Copying the proxy's values into the object already held keeps that reference valid.
            // The next line swaps the edited copy's proxy object in, and the last line puts the
            // held one back, now holding the edited values.
            ProxySetting proxySetting = ProxySetting;
            CopyProperties(edited.ProxySetting, proxySetting);
            CopyProperties(edited, this);
            ProxySetting = proxySetting;
        }

        private static void CopyProperties(object source, object target)
        {
            foreach (PropertyInfo property in source.GetType().GetProperties())
            {
                if (property.CanRead && property.CanWrite)
                {
                    // Goes through each setter, so Set raises PropertyChanged only for values that
                    // differ; for the list, a different list object counts as a change even with
                    // the same contents.
                    property.SetValue(target, property.GetValue(source, null), null);
                }
            }
        }

        /// <summary>
        /// The parameter string stored for that sync plug-in, "" when none is.
        /// </summary>
        public string GetSyncParams(string pluginName)
        {
            // The first entry with that name wins if several are stored.
            PluginParams pluginParams = SyncPluginParams.Find(p => p.Name == pluginName);
            return pluginParams == null ? "" : pluginParams.Parameters;
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // EqualityComparer<T>.Default compares strings and numbers by value, and classes
            // without their own Equals by reference.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyName);
            }
        }

        public double Top { get { return _top; } set { Set(ref _top, value, "Top"); } }
        public double Left { get { return _left; } set { Set(ref _left, value, "Left"); } }
        public double Height { get { return _height; } set { Set(ref _height, value, "Height"); } }
        public double Width { get { return _width; } set { Set(ref _width, value, "Width"); } }
        public double AuthorsListColumnWidth { get { return _authorsListColumnWidth; } set { Set(ref _authorsListColumnWidth, value, "AuthorsListColumnWidth"); } }
        public AuthorListLayout AuthorListLayout { get { return _authorListLayout; } set { Set(ref _authorListLayout, value, "AuthorListLayout"); } }

        /// <summary> "" is the standard theme </summary>
        public string ThemeName { get { return _themeName; } set { Set(ref _themeName, value, "ThemeName"); } }

        /// <summary> "UpdateDateTime", "Name" or "Properties.CreatedDateTime" </summary>
        public string SortProperty { get { return _sortProperty; } set { Set(ref _sortProperty, value, "SortProperty"); } }
        public ListSortDirection SortDirection { get { return _sortDirection; } set { Set(ref _sortDirection, value, "SortDirection"); } }
        public bool UseGroup { get { return _useGroup; } set { Set(ref _useGroup, value, "UseGroup"); } }
        public bool ExtendedMode { get { return _extendedMode; } set { Set(ref _extendedMode, value, "ExtendedMode"); } }
        public string ExpandedTagName { get { return _expandedTagName; } set { Set(ref _expandedTagName, value, "ExpandedTagName"); } }
        public string SelectedAuthorUrl { get { return _selectedAuthorUrl; } set { Set(ref _selectedAuthorUrl, value, "SelectedAuthorUrl"); } }

        /// <summary> hours, 0 = never </summary>
        public long IntervalOfUpdate { get { return _intervalOfUpdate; } set { Set(ref _intervalOfUpdate, value, "IntervalOfUpdate"); } }

        /// <summary> minutes </summary>
        public int IntervalOfSync { get { return _intervalOfSync; } set { Set(ref _intervalOfSync, value, "IntervalOfSync"); } }
        public bool UseSync { get { return _useSync; } set { Set(ref _useSync, value, "UseSync"); } }
        public string CurrentSyncPluginName { get { return _currentSyncPluginName; } set { Set(ref _currentSyncPluginName, value, "CurrentSyncPluginName"); } }
        /// <summary>
        /// Serialized as a list of PluginParams entries; GetSyncParams and SettingWindow look
        /// entries up by Name.
        /// </summary>
        public List<PluginParams> SyncPluginParams { get { return _syncPluginParams; } set { Set(ref _syncPluginParams, value, "SyncPluginParams"); } }
        public bool UseUpdate { get { return _useUpdate; } set { Set(ref _useUpdate, value, "UseUpdate"); } }

        /// <summary> empty until the user sets it </summary>
        public string UpdateBaseUrl { get { return _updateBaseUrl; } set { Set(ref _updateBaseUrl, value, "UpdateBaseUrl"); } }
        public int IgnorableHashUpdate { get { return _ignorableHashUpdate; } set { Set(ref _ignorableHashUpdate, value, "IgnorableHashUpdate"); } }
        public ProxySetting ProxySetting { get { return _proxySetting; } set { Set(ref _proxySetting, value, "ProxySetting"); } }
        public bool CloseHowToMinimize { get { return _closeHowToMinimize; } set { Set(ref _closeHowToMinimize, value, "CloseHowToMinimize"); } }
        public bool StickyWindows { get { return _stickyWindows; } set { Set(ref _stickyWindows, value, "StickyWindows"); } }
        public bool Cached { get { return _cached; } set { Set(ref _cached, value, "Cached"); } }
        public bool CommentControl { get { return _commentControl; } set { Set(ref _commentControl, value, "CommentControl"); } }
        public bool MarkAuthorIsReadPostOpenPage { get { return _markAuthorIsReadPostOpenPage; } set { Set(ref _markAuthorIsReadPostOpenPage, value, "MarkAuthorIsReadPostOpenPage"); } }
        public bool OpenAuthorPageSortingDate { get { return _openAuthorPageSortingDate; } set { Set(ref _openAuthorPageSortingDate, value, "OpenAuthorPageSortingDate"); } }
        public bool UseRSS { get { return _useRSS; } set { Set(ref _useRSS, value, "UseRSS"); } }
        public string RSSFileName { get { return _rssFileName; } set { Set(ref _rssFileName, value, "RSSFileName"); } }
        public int RSSCount { get { return _rssCount; } set { Set(ref _rssCount, value, "RSSCount"); } }
        public double FlowDocumentZoom { get { return _flowDocumentZoom; } set { Set(ref _flowDocumentZoom, value, "FlowDocumentZoom"); } }
        public FlowDocumentReaderViewingMode FlowDocumentReaderViewingMode { get { return _flowDocumentReaderViewingMode; } set { Set(ref _flowDocumentReaderViewingMode, value, "FlowDocumentReaderViewingMode"); } }

        /// <summary> 0 the web page, 1 the built-in reader, 2 the other reader (DefaultReaderConverter) </summary>
        public int DefaultReader { get { return _defaultReader; } set { Set(ref _defaultReader, value, "DefaultReader"); } }

        /// <summary> the other reader's program; empty opens the file with its own program </summary>
        public string AlternativeReader { get { return _alternativeReader; } set { Set(ref _alternativeReader, value, "AlternativeReader"); } }
    }
}
