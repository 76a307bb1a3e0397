/*
 * Edits an author's tags as a cloud of hyperlinks. RefreshTagsPanel fetches all tags from
 * AuthorListVM, scales each size into a font size, sorts them largest first and rebuilds the wrap
 * panel, drawing the author's own tags bold with the selected brush. Clicking a link or running
 * AddTagCommand passes the tag name to the author's ReverseTag and then rebuilds the panel. The
 * panel is built only by the constructor taking an Author, which also sets the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Logic;

namespace SIInformer2.Window
{
    using SIInformer2.Logic;
    using SIInformer2.Utils;

    /// <summary>
    /// Логика взаимодействия для PageTagsUserControl.xaml
    /// </summary>
    public partial class PageTagsUserControl
    {
        public PageTagsUserControl()
        {
            InitializeComponent();
            // The lambdas read _author only when they run, so it does not matter that the chained
            // constructor assigns the field after this one finishes.
            AddTagCommand = new SimpleCommand
                                {
                                    ExecuteDelegate = (o) =>
                                                            {
                                                                _author.Properties.ReverseTag(tbAddTag.Text.Trim());
                                                                tbAddTag.Text = "";
                                                                RefreshTagsPanel();
                                                            },
                                    CanExecuteDelegate = (o) =>
                                                             {
                                                                 // The command is enabled only for non-blank text
                                                                 // that is not already the name of an existing tag;
                                                                 // the comparison uses the trimmed text and is
                                                                 // case-sensitive.
                                                                 return tbAddTag.Text.Trim() != ""
                                                                        && AuthorListVM.GetInstance().GetTags().Find(
                                                                            (obj) => obj.Tagname == tbAddTag.Text.Trim())
                                                                           == null;
                                                             }
                                };
        }
        
        public PageTagsUserControl(Author author):this()
        {
            _author = author;
            DataContext = this;
            RefreshTagsPanel();
        }

        public SimpleCommand AddTagCommand { get; private set; }
        
        /// <summary>
        /// Bounds of the font-size range that RefreshTagsPanel maps tag sizes into.
        /// </summary>
        private const int MaxSize = 30;
        private const int MinSize = 10;
        /// <summary>
        /// Looked up in the application resources when the control is created; "as" yields null if
        /// the resource is not a Brush.
        /// </summary>
        private readonly Brush _selectedTagTextBrush = Application.Current.FindResource("SelectedTagTextBrush") as Brush;
        private readonly Brush _unSelectedTagTextBrush = Application.Current.FindResource("UnSelectedTagTextBrush") as Brush;
        private readonly Author _author;

        private void RefreshTagsPanel()
        {
            var list = AuthorListVM.GetInstance().GetTags();
            
            foreach (var t in list)
            {
                // Example: a Tagsize of 0.5 becomes 10 + 0.5 × 20 = 20, and the result is used
                // directly as the link's font size below.
                t.Tagsize = MinSize + (t.Tagsize * (MaxSize - MinSize));
            }
            
            // Comparing y with x sorts in descending order, so the largest tags come first;
            // Math.Sign turns the difference into the -1, 0 or 1 the comparison expects.
            list.Sort((x, y) => Math.Sign(y.Tagsize - x.Tagsize));

            wrapPanel.Children.Clear();
            foreach (var t in list)
            {
                // The NoTagsName placeholder is never shown.
                if (t.Tagname != AuthorProperties.NoTagsName)
                {
                    var w = System.Windows.FontWeights.Regular;
                    var color = _unSelectedTagTextBrush;

                    // A linear search; the first matching name marks the tag as one of the
                    // author's.
                    foreach (var s in _author.Properties.Tags)
                    {
                        if (t.Tagname == s)
                        {
                            w = System.Windows.FontWeights.Bold;
                            color = _selectedTagTextBrush;
                            break;
                        }
                    }
                    
                    var tagLink = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(t.Tagname))
                                      {
                                          FontSize = t.Tagsize,
                                          Tag = t.Tagname,
                                          FontWeight = w,
                                          Foreground = color
                                      };

                    // The handler reads the name back from the clicked link's Tag, so it does not
                    // depend on the loop variable.
                    tagLink.Click += (o, e) =>
                                        {
                                          _author.Properties.ReverseTag(o.Like<System.Windows.Documents.Hyperlink>().Tag.Like<string>());
                                          RefreshTagsPanel();
                                        };

                    var tagTextBlock = new System.Windows.Controls.TextBlock(tagLink)
                                    {
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Margin = new Thickness(5)
                                    };
                    
                    wrapPanel.Children.Add(tagTextBlock);

                }
            }
        }
    }
}
