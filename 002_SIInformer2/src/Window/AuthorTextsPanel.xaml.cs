/*
 * Handles the text list of one author. The Author setter makes the author the DataContext, and
 * keyboard or mouse input picks a reader and calls Read for the selected text. Read opens the web
 * page at once or gets the text through DownloadTextHelper. Open then shows the text on the
 * built-in page or hands the cached file to a program, and MarkIsRead updates the new flags.
 * KeyEvent is public, so it can be fed key events from elsewhere as well.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Logic;
using NLog;
using PluginInterface;
using SIInformer2.Readers;
using SIInformer2.Utils;

namespace SIInformer2.Window
{
    /// <summary>
    /// The texts of the selected author, read with the reader that Setting chooses (double click,
    /// Enter) or with one of the three readers (Ctrl+F1 web page, Ctrl+F2 built-in, Ctrl+F3 other).
    /// </summary>
    public partial class AuthorTextsPanel : UserControl
    {
        private Author _author;

        public AuthorTextsPanel()
        {
            InitializeComponent();
        }

        public Author Author
        {
            get { return _author; }
            set
            {
                _author = value;
                DataContext = value;
            }
        }

        public void SetFocus()
        {
            Keyboard.Focus(textsListBox);
            // With nothing selected, the first text is taken, so Enter and the Ctrl keys have a
            // target.
            if (textsListBox.SelectedIndex < 0 && textsListBox.Items.Count > 0)
            {
                textsListBox.SelectedIndex = 0;
            }
            // The item's container is null when it hasn't been generated yet; focus then stays on
            // the list itself.
            var item = textsListBox.ItemContainerGenerator.ContainerFromItem(textsListBox.SelectedItem) as IInputElement;
            if (item != null)
            {
                Keyboard.Focus(item);
            }
        }

        public void KeyEvent(KeyEventArgs e)
        {
            // Control must be the only modifier held, so Ctrl+Shift+F1 opens nothing and is left
            // unhandled.
            if (Keyboard.Modifiers != ModifierKeys.Control || textsListBox.SelectedItem == null)
            {
                return;
            }
            int reader = e.Key == Key.F1 ? 0 : e.Key == Key.F2 ? 1 : e.Key == Key.F3 ? 2 : -1;
            if (reader >= 0)
            {
                Read(reader);
                e.Handled = true;
            }
        }

        private void TextsListBoxKeyUp(object sender, KeyEventArgs e)
        {
            // Enter uses the reader chosen in Setting; any other key goes on to the Ctrl
            // shortcuts.
            if (e.Key == Key.Return && textsListBox.SelectedItem != null)
            {
                Read(Setting.GetInstance().DefaultReader);
                e.Handled = true;
                return;
            }
            KeyEvent(e);
        }

        private void TextsListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (textsListBox.SelectedItem != null)
            {
                Read(Setting.GetInstance().DefaultReader);
            }
        }

        /// <summary>
        /// The author stays new while he has new texts.
        /// </summary>
        private void MarkIsRead(AuthorText text)
        {
            text.IsNew = false;
            foreach (AuthorText authorText in _author.Texts)
            {
                if (authorText.IsNew)
                {
                    _author.RequiredSave = true;
                    return;
                }
            }
            _author.IsNew = false;
        }

        /// <summary>
        /// 0 the text's web page, 1 the built-in reader, 2 the other reader's program; the last two
        /// read the cached file, downloading it first when needed.
        /// </summary>
        private void Read(int reader)
        {
            var text = (AuthorText) textsListBox.SelectedItem;
            Author author = _author;
            IParserPlugin parser = PluginManager.GetInstance().GetParsePlugin(author.Properties.Parser);
            // Without a parser nothing opens and the text stays new, since MarkIsRead is reached
            // only below.
            if (parser == null)
            {
                LogManager.GetCurrentClassLogger().Warn("[l1]Для автора '{0}' не найден парсер", author.Name);
                return;
            }
            if (reader == 0)
            {
                WEB.OpenURL(parser.CombineTextUrl(author.URL, text.RelativeURL));
            }
            else
            {
                // Any reader value other than 0 needs the text's content first.
                DownloadTextItem item = DownloadTextHelper.Add(author, text);
                if (item.Text != null)
                {
                    Open(item, reader);
                }
                else
                {
                    // Opening is posted to the panel's Dispatcher so that the page switch or
                    // process start runs on the UI thread; a download that ends without text opens
                    // nothing.
                    item.DownloadTextComplete += (s, a) => Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (s.Text != null)
                        {
                            Open(s, reader);
                        }
                    }));
                    item.Start();
                }
            }
            // The text counts as read as soon as opening starts, even while a download is still
            // running or if it later fails.
            MarkIsRead(text);
        }

        private static void Open(DownloadTextItem item, int reader)
        {
            if (reader == 1)
            {
                MainWindow.GetInstance().SwitchToPage(PageType.ViewTextPage, item);
                return;
            }
            // Any reader other than 1 lands here and opens the text's cached file.
            string fileName = Paths.GetCachedFileName(item.Author, item.AuthorText);
            string program = Setting.GetInstance().AlternativeReader.Trim();
            if (program == "")
            {
                Process.Start(fileName);
            }
            else
            {
                // The quotes keep a path with spaces as one argument, e.g. "C:\My Books\a.txt".
                Process.Start(program, "\"" + fileName + "\"");
            }
        }
    }
}
