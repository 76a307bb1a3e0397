/*
 * Shows the texts of one author in a list and opens a text in the browser on double-click. The URL
 * is built by the parse plugin named in the author's properties, which joins the author's URL with
 * the text's relative URL. When no plugin is found, a warning is logged instead. BackCommand
 * switches to the AddAuthorsPageRestore page.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Logic;
using NLog;

using PluginInterface;

using SIInformer2.Logic;
using SIInformer2.Utils;

namespace SIInformer2.Window
{
    /// <summary>
    /// Логика взаимодействия для PagePreviewUserControl.xaml
    /// </summary>
    public partial class PagePreviewUserControl
    {
        private readonly Author _author;

        public PagePreviewUserControl()
        {
            InitializeComponent();

            BackCommand = new SimpleCommand()
            {
                ExecuteDelegate = (o) =>
                                      {
                                          MainWindow.GetInstance().SwitchToPage(PageType.AddAuthorsPageRestore, null);
                                      }
            };

            DataContext = this;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the command and DataContext are set up before
        /// the list is bound to the author's texts.
        /// </summary>
        public PagePreviewUserControl(Author author):this()
        {
            _author = author;
            authorBooksList.ItemsSource = author.Texts;
        }

        public SimpleCommand BackCommand { get; private set; }

        private void PreviewAuthorBooksListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var log = LogManager.GetCurrentClassLogger();
            var parser = PluginManager.GetInstance().GetParsePlugin(_author.Properties.Parser);
            if (parser!=null)
            {
                // A double-click with no selected item does nothing.
                if (sender.Like<ListBox>().SelectedItem != null)
                {
                    var textUrl = parser.CombineTextUrl(_author.URL, sender.Like<ListBox>().SelectedItem.Like<AuthorText>().RelativeURL);
                    WEB.OpenURL(textUrl);                   
                }
            }
            else
            {
                log.Warn("Для автора '{0}' не найден парсер".Fmt(_author.Name));
            }
        }
    }
}
