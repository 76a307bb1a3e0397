/*
 * Lets the user edit the settings in a dialog bound to a Copy of them, so changes reach the shared
 * settings only when OK is clicked. OK first stores the sync parameters typed for the current sync
 * plug-in. Assign then pushes the copy into the shared settings, and SaveToXML writes the file.
 * Closing the dialog any other way discards the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PluginInterface;
using SIInformer2.Utils;

namespace SIInformer2.Window
{
    /// <summary>
    /// Edits a copy of the settings; OK writes it into the settings and saves them.
    /// </summary>
    public partial class SettingWindow
    {
        private readonly Setting _setting;
        private readonly Setting _edited;

        public SettingWindow(Setting setting)
        {
            InitializeComponent();
            _setting = setting;
            _edited = setting.Copy();
            cbIntervalOfUpdate.ItemsSource = new IntervalOfUpdateConverter().GetValues();
            cbIntervalOfSync.ItemsSource = new IntervalOfSyncConverter().GetValues();
            cbDefaultReader.ItemsSource = new DefaultReaderConverter().GetValues();
            cbAuthorListLayout.ItemsSource = Enum.GetValues(typeof (AuthorListLayout));
            cbSyncPlugin.ItemsSource = PluginManager.GetInstance().GetSyncPlugins().Select(p => p.GetName()).ToArray();
            DataContext = _edited;
        }

        /// <summary>
        /// The settings MainWindow keeps, changed only by OK.
        /// </summary>
        public new Setting ShowDialog()
        {
            base.ShowDialog();
            // Returns the same object that was passed in, whether or not OK was clicked.
            return _setting;
        }

        private void SyncPluginSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var name = (string) cbSyncPlugin.SelectedItem;
            ISyncPlugin plugin = PluginManager.GetInstance().GetSyncPlugin(name);
            tbSyncDescription.Text = plugin == null ? "" : plugin.GetDescription();
            // Shows the parameters stored in the copy for the plug-in just picked, or "" when it
            // has none.
            tbSyncParams.Text = _edited.GetSyncParams(name);
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            string name = _edited.CurrentSyncPluginName;
            if (!string.IsNullOrEmpty(name))
            {
                // A new list is built and then set as a whole, replacing this plug-in's old entry
                // with the text box's value.
                var syncPluginParams = new List<PluginParams>(_edited.SyncPluginParams);
                syncPluginParams.RemoveAll(p => p.Name == name);
                syncPluginParams.Add(new PluginParams {Name = name, Parameters = tbSyncParams.Text});
                _edited.SyncPluginParams = syncPluginParams;
            }
            _setting.Assign(_edited);
            _setting.SaveToXML();
            DialogResult = true;
        }
    }
}
