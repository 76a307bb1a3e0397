/*
 * Displays a text given as a XAML string in a flow-document reader and keeps the reader's zoom and
 * viewing mode in the application settings. The constructor taking XAML parses it, shows it if it
 * is a FlowDocument and then applies the stored zoom and mode. MyFlowDocumentReader writes any
 * later change to those two properties back to Setting. CloseCommand returns to the main window
 * page.
 */
using System.IO;
using System.Windows.Annotations;
using System.Windows.Controls;
using Logic;

namespace SIInformer2.Window
{
    using System.Windows.Annotations.Storage;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Xml;

    using SIInformer2.Utils;

    /// <summary>
    /// Логика взаимодействия для PageViewTextUserControl.xaml
    /// </summary>
    public partial class PageViewTextUserControl
    {
        public PageViewTextUserControl()
        {
            InitializeComponent();
            CloseCommand = new SimpleCommand
                               {
                                   ExecuteDelegate = (o) => MainWindow.GetInstance().SwitchToPage(Window.PageType.MainWindowPage, null)
                               };
            DataContext = this;
        }

        public PageViewTextUserControl(string xaml) : this()
        {
            var reader = new StringReader(xaml);
            var xmlTextReader = new XmlTextReader(reader);
            // With no resolver, the reader fetches no external DTDs or entities that the string
            // refers to.
            xmlTextReader.XmlResolver = null;
            var document = XamlReader.Load(xmlTextReader) as FlowDocument;

            // If the XAML root is not a FlowDocument, the reader keeps the document it already
            // had, but the zoom and mode are still applied.
            if (document!=null)
            {
                xamlReader.Document = document;
                // Column width is in device-independent pixels.
                xamlReader.Document.ColumnWidth = 800;
            }            
            xamlReader.Zoom = Setting.GetInstance().FlowDocumentZoom;
            xamlReader.ViewingMode = Setting.GetInstance().FlowDocumentReaderViewingMode;
            xmlTextReader.Close();
        }

        public SimpleCommand CloseCommand { get; private set; }
    }
    
    public class MyFlowDocumentReader : FlowDocumentReader
    {
        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            
            // Only Zoom and ViewingMode are persisted; the casts match those properties' types,
            // double and FlowDocumentReaderViewingMode.
            switch (e.Property.Name)
            {
                case "Zoom":
                    Setting.GetInstance().FlowDocumentZoom = (double) e.NewValue;
                    break;
                case "ViewingMode":
                    Setting.GetInstance().FlowDocumentReaderViewingMode = (FlowDocumentReaderViewingMode) e.NewValue;
                    break;
                default:
                    break;
            }
        }
    }
}
