/*
 * Handles the code-behind of a list panel that shows both authors and tag groups, turning clicks,
 * menu commands and keyboard shortcuts into actions on the selected item. Most handlers read the
 * selection through SelectedValue and branch on whether it is an Author or a TagVisualization. The
 * container of the selected row is kept in _selectionListBoxItem; when that row has not been built
 * yet, the code waits for the item container generator to build it. Renaming and the tag popup
 * both depend on that container. A rename sets the author's IsRenamed flag and attaches key and
 * focus handlers to the row's NameTextBox, which are detached when editing ends; KeyEvent ignores
 * every shortcut while a rename is under way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Logic;
using NLog;
using SIInformer2.Logic;
using SIInformer2.Utils;

namespace SIInformer2.Window {
  /// <summary>
  ///   AuthorsPanel.xaml
  /// </summary>
  public partial class AuthorsPanel : UserControl {
    private readonly Logger _log;
    /// <summary>
    /// Popup created by ChangeTagsClick, kept so that KeyEvent can close it on Escape.
    /// </summary>
    private System.Windows.Controls.Primitives.Popup _changeTagsPopup;
    /// <summary>
    /// Container of the selected row, set by the selection handlers; while it is null, renaming
    /// does nothing.
    /// </summary>
    private ListBoxItem _selectionListBoxItem;
    /// <summary>
    /// Name text at the moment renaming started, put back when Escape cancels the edit.
    /// </summary>
    private string _renamedAuthorName;
    /// <summary>
    /// Row being renamed, kept apart from the selection so that ending the edit finds the same text
    /// box.
    /// </summary>
    private ListBoxItem _renamedListBoxItem;

    public AuthorsPanel() {
      InitializeComponent();
      _log = LogManager.GetCurrentClassLogger();
    }

    public void SetFocus() {
      // The list box must hold focus first, or the IsFocused check in SetFocusToSelectedItem would
      // return early.
      Keyboard.Focus(AuthorsListBox);
      SetFocusToSelectedItem();
    }

    public void SetFocusToSelectedItem() {
      // Returns without acting unless the list box itself is focused, so focus is not taken from
      // another control.
      if (!AuthorsListBox.IsFocused) return;

      // The handler is attached before the lookup. If the container already exists it is detached
      // at once; otherwise it stays attached until the generator reports that containers are
      // built.
      AuthorsListBox.ItemContainerGenerator.StatusChanged += SetFocusToSelectedItemItemContainerGeneratorStatusChanged;
      var fe = AuthorsListBox.ItemContainerGenerator.ContainerFromItem(AuthorsListBox.SelectedItem) as IInputElement;
      if (fe != null) {
        Keyboard.Focus(fe);
        AuthorsListBox.ItemContainerGenerator.StatusChanged -= SetFocusToSelectedItemItemContainerGeneratorStatusChanged;
      }
    }

    private void SetFocusToSelectedItemItemContainerGeneratorStatusChanged(object sender, EventArgs e) {
      var icg = (ItemContainerGenerator) sender;
      // Earlier generator statuses leave the handler attached. Only ContainersGenerated retries
      // the lookup and detaches it.
      if (icg.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
        var fe = AuthorsListBox.ItemContainerGenerator.ContainerFromItem(AuthorsListBox.SelectedItem) as IInputElement;
        if (fe != null) {
          Keyboard.Focus(fe);
        }

        AuthorsListBox.ItemContainerGenerator.StatusChanged -= SetFocusToSelectedItemItemContainerGeneratorStatusChanged;
      }
    }

    private void AuthorsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
      // Uses the same attach-then-look-up pattern as SetFocusToSelectedItem, but records the
      // selected row's container instead of focusing it.
      AuthorsListBox.ItemContainerGenerator.StatusChanged += GetSelectionListBoxItemItemContainerGeneratorStatusChanged;
      var fe = AuthorsListBox.ItemContainerGenerator.ContainerFromItem(AuthorsListBox.SelectedItem) as IInputElement;
      if (fe != null) {
        _selectionListBoxItem = fe.Like<ListBoxItem>();
        AuthorsListBox.ItemContainerGenerator.StatusChanged -= GetSelectionListBoxItemItemContainerGeneratorStatusChanged;
      }
    }

    private void GetSelectionListBoxItemItemContainerGeneratorStatusChanged(object sender, EventArgs e) {
      var icg = (ItemContainerGenerator) sender;
      // Deferred half of selection tracking: once containers exist, it records the selected row
      // and detaches itself.
      if (icg.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
        var fe = AuthorsListBox.ItemContainerGenerator.ContainerFromItem(AuthorsListBox.SelectedItem) as IInputElement;
        if (fe != null) {
          _selectionListBoxItem = fe.Like<ListBoxItem>();
        }

        AuthorsListBox.ItemContainerGenerator.StatusChanged -= GetSelectionListBoxItemItemContainerGeneratorStatusChanged;
      }
    }

    /// <summary>
    /// A button in a row acts on the selected row, so pressing anywhere in a row selects it first.
    /// </summary>
    private void AuthorsListBoxItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      sender.Like<ListBoxItem>().IsSelected = true;
    }

    private object SelectedValue {
      // The value is an Author, a TagVisualization or null; the handlers branch on its type.
      get { return AuthorsListBox.SelectedItem; }
    }

    /// <summary>
    /// Searches the visual tree below item depth first for an element whose Name matches, and
    /// returns null when none matches. A match from a subtree is passed straight up; a null result
    /// lets the loop go on to the next sibling.
    /// </summary>
    private static DependencyObject GetFrameworkElementWithName(DependencyObject item, string name) {
      for (var i = 0; i < VisualTreeHelper.GetChildrenCount(item); i++) {
        var child = VisualTreeHelper.GetChild(item, i);
        if (child is FrameworkElement) {
          if (child.Like<FrameworkElement>().Name == name) return child;
        }

        var result = GetFrameworkElementWithName(child, name);

        if (result is FrameworkElement) {
          if (result.Like<FrameworkElement>().Name == name) return result;
        }
      }

      return null;
    }

    private void TagUpClick(object sender, RoutedEventArgs e) {
      if (SelectedValue is TagVisualization) {
        var tag = SelectedValue.Like<TagVisualization>();
        // Moves the tag one place up, then refreshes the view model so the list shows the new
        // order.
        AuthorListVM.GetInstance().AuthorList.TagVisualizationList.Up(tag);
        AuthorListVM.GetInstance().Refresh();
      }
    }

    public bool IsRenamedAuthor() {
      // True while the selected author is being renamed, so that typing in the name box does not
      // fire shortcuts.
      return SelectedValue is Author && SelectedValue.Like<Author>().Properties.IsRenamed;
    }

    public void KeyEvent(KeyEventArgs e) {
      if (IsRenamedAuthor()) return;

      // Each matched key marks the event handled. Ctrl shortcuts need Control as the only
      // modifier, so Ctrl+Shift+D does not delete.
      if (e.Key == Key.Escape && _changeTagsPopup != null && _changeTagsPopup.IsOpen) {
        _changeTagsPopup.IsOpen = false;
        e.Handled = true;
      }

      if (e.Key == Key.Return) {
        // Return acts like a double-click: it opens an author's page or toggles a tag group.
        AuthorsListBoxMouseDoubleClick(null, null);
        e.Handled = true;
      }

      // Left and Right both toggle the tag group; the direction makes no difference.
      if (e.Key == Key.Left || e.Key == Key.Right) {
        if (SelectedValue is TagVisualization) {
          TagExpandedButtonClick(SelectedValue, null);
          e.Handled = true;
        }
      }

      if (e.Key == Key.Up && Keyboard.Modifiers == ModifierKeys.Control && SelectedValue is TagVisualization) {
        TagUpClick(null, null);
        e.Handled = true;
      }

      if (e.Key == Key.Down && Keyboard.Modifiers == ModifierKeys.Control && SelectedValue is TagVisualization) {
        TagDownClick(null, null);
        e.Handled = true;
      }

      if (e.Key == Key.M && Keyboard.Modifiers == ModifierKeys.Control && SelectedValue is Author) {
        MarkIsReadClick(SelectedValue, null);
        e.Handled = true;
      }

      if (e.Key == Key.T && Keyboard.Modifiers == ModifierKeys.Control && SelectedValue is Author) {
        ChangeTagsClick(null, null);
        e.Handled = true;
      }

      if (e.Key == Key.I && Keyboard.Modifiers == ModifierKeys.Control && SelectedValue is Author) {
        IgnoreAuthorClick(null, null);
        e.Handled = true;
      }

      if (e.Key == Key.D && Keyboard.Modifiers == ModifierKeys.Control && SelectedValue is Author) {
        DeleteAuthorClick(null, null);
        e.Handled = true;
      }

      if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && SelectedValue is Author) {
        CopyAuthorClick(null, null);
        e.Handled = true;
      }

      if (e.Key == Key.R && Keyboard.Modifiers == ModifierKeys.Control && SelectedValue is Author && !SelectedValue.Like<Author>().Properties.IsRenamed) {
        TbtnRenameAuthorStart(null, null);
        e.Handled = true;
      }

      if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control && SelectedValue is Author) {
        UpdateAuthorClick(null, null);
        e.Handled = true;
      }
    }

    private void WarningsImageMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
      // Clears the warning on the author bound to the clicked icon's row.
      var author = sender.Like<Image>().DataContext.Like<Author>();
      author.Properties.ClearWarning();
    }

    private void UpdateAuthorClick(object sender, RoutedEventArgs e) {
      if (SelectedValue is Author) {
        var selectedValue = SelectedValue.Like<Author>();
        if (selectedValue == null) return;
          var updater = new AuthorListUpdater();
          // Updates only the selected author, passed as a one-item list.
          updater.StartAsync(new List<Author> {selectedValue}, true);
        
      }
    }

    /// <summary>
    /// Ends a rename by detaching the handlers added in TbtnRenameAuthorStart and clearing
    /// IsRenamed. Return and Escape detach LostFocus first, so a single edit does not end twice.
    /// </summary>
    private void TbtnRenameAuthorEnd(object sender, RoutedEventArgs e) {
      var tb = GetFrameworkElementWithName(_renamedListBoxItem, "NameTextBox").Like<TextBox>();
      tb.PreviewKeyUp -= RenameAuthorKeyUp;
      tb.LostFocus -= TbtnRenameAuthorEnd;
      _renamedListBoxItem.DataContext.Like<Author>().Properties.IsRenamed = false;
    }

    private void RenameAuthorKeyUp(object sender, KeyEventArgs e) {
      // Escape puts back the saved name before ending. Return keeps the typed text.
      if (e.Key == Key.Escape) {
        sender.Like<TextBox>().Text = _renamedAuthorName;
        TbtnRenameAuthorEnd(null, null);
        e.Handled = true;
        return;
      }

      if (e.Key == Key.Return) {
        TbtnRenameAuthorEnd(null, null);
        e.Handled = true;
      }
    }

    private void TbtnRenameAuthorStart(object sender, RoutedEventArgs e) {
      // Nothing happens until selection tracking has found the selected row's container.
      if (_selectionListBoxItem == null) return;

      if (!(SelectedValue is Author)) return;
      SelectedValue.Like<Author>().Properties.IsRenamed = true;
      var tb = GetFrameworkElementWithName(_selectionListBoxItem, "NameTextBox").Like<TextBox>();
      tb.PreviewKeyUp += RenameAuthorKeyUp;
      tb.LostFocus += TbtnRenameAuthorEnd;
      // The current text is saved for Escape and then selected, so typing replaces it.
      _renamedAuthorName = tb.Text;
      _renamedListBoxItem = _selectionListBoxItem;
      tb.SelectAll();
      tb.Focus();
    }

    private void AuthorsListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e) {
      if (SelectedValue is Author) {
        OpenAuthorPageClick(null, null);
      }

      if (SelectedValue is TagVisualization) {
        TagExpandedButtonClick(SelectedValue, null);
      }
    }

    private void OpenAuthorPageClick(object sender, RoutedEventArgs e) {
      if (SelectedValue is Author) {
        var author = SelectedValue.Like<Author>();

        try {
          var url = author.URL;
          // Unless date-sorted author pages are enabled, the trailing 'indexdate.shtml' is
          // removed, so '.../name/indexdate.shtml' opens as '.../name/'.
          if (!Setting.GetInstance().OpenAuthorPageSortingDate && url.EndsWith("indexdate.shtml")) {
            url = url.Replace("indexdate.shtml", "");
          }

          WEB.OpenURL(url);
          // Runs only if opening the page did not throw, so a failure leaves the read flag
          // unchanged.
          if (Setting.GetInstance().MarkAuthorIsReadPostOpenPage) {
            author.IsNew = false;
          }
        }
        catch (Exception ex) {
          MessageBox.Show("Не удалось открыть страничку автора\n\n" + ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }

    private void CopyAuthorClick(object sender, RoutedEventArgs e) {
      if (SelectedValue is Author) {
        var author = SelectedValue.Like<Author>();
        // Placeholder 0 is the line break, so the text starts with the name line followed by the
        // URL line.
        var str = string.Format("{1}{0}{2}{0}", Environment.NewLine, author.Name, author.URL);
        var i = 1;
        foreach (var text in author.Texts) {
          if (text.IsNew) {
            // Each new text adds a blank line, its number, genres-section, name with size, and its
            // description. Its URL is built by replacing 'indexdate.shtml' in the author URL with
            // the text's relative URL. Only new texts are numbered, so the first new text is 1
            // even when older texts come before it.
            str += string.Format("{0}{1}.{0}{2}-{3}{0}{4} ({5}){0}{6}{0}{7}{0}", Environment.NewLine, i, text.Genres, text.SectionName, text.Name, text.Size, author.URL.Replace("indexdate.shtml", text.RelativeURL), text.Description);
            i++;
          }
        }

        try {
          // Trim removes the trailing line break. A clipboard failure is logged, not shown to the
          // user.
          Clipboard.SetText(str.Trim());
          _log.Info("[l1]Информация об авторе {0} скопирована в буфер обмена".Fmt(author.Name));
        }
        catch (Exception ex) {
          _log.ErrorException("[l1]Информация об авторе {0} скопировать не удалось".Fmt(author.Name), ex);
        }
      }
    }

    private void DeleteAuthorClick(object sender, RoutedEventArgs e) {
      if (SelectedValue is Author) {
        var selectedIndex = AuthorsListBox.SelectedIndex;
        var selectedValue = SelectedValue.Like<Author>();
        selectedValue.Remove();
        _log.Info("[l1]Автор '{0}' удален", selectedValue.Name);
        // Keeps the selection at the same index, or moves it to the last item when that index is
        // now past the end. For example, with 4 items left and index 4 selected, index 3 becomes
        // selected.
        if (selectedIndex < AuthorsListBox.Items.Count) {
          AuthorsListBox.SelectedIndex = selectedIndex;
        } else {
          AuthorsListBox.SelectedIndex = AuthorsListBox.Items.Count - 1;
        }
      }
    }

    private void ChangeTagsClick(object sender, RoutedEventArgs e) {
      if (SelectedValue is Author) {
        // The row is scrolled into view first because it serves as the popup's placement target.
        // StaysOpen false closes the popup on an outside click.
        AuthorsListBox.ScrollIntoView(SelectedValue);
        _changeTagsPopup = new System.Windows.Controls.Primitives.Popup {
          Child = new PageTagsUserControl(SelectedValue.Like<Author>()),
          PlacementTarget = _selectionListBoxItem,
          Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
          StaysOpen = false,
          IsOpen = true
        };
      }
    }

    private void IgnoreAuthorClick(object sender, RoutedEventArgs e) {
      if (SelectedValue is Author) {
        var author = SelectedValue.Like<Author>();
        // Toggles the ignore flag and keeps the row in view.
        author.Properties.IsIgnored = !author.Properties.IsIgnored;
        AuthorsListBox.ScrollIntoView(author);
      }
    }

    private void MarkIsReadClick(object sender, RoutedEventArgs e) {
      Author author;
      // Accepts a Button or MenuItem bound to an Author, or the Author itself as KeyEvent passes;
      // any other sender throws.
      if (sender is Button) {
        author = sender.Like<Button>().DataContext.Like<Author>();
      } else if (sender is MenuItem) {
        author = sender.Like<MenuItem>().DataContext.Like<Author>();
      } else if (sender is Author) {
        author = sender.Like<Author>();
      } else {
        throw new ArgumentException("sender");
      }

      author.IsNew = false;
      AuthorsListBox.ScrollIntoView(author);
    }

    private void TagExpandedButtonClick(object sender, RoutedEventArgs e) {
      TagVisualization tagVisualization;
      // Uses the same sender convention as MarkIsReadClick, but for tags.
      if (sender is Button) {
        tagVisualization = sender.Like<Button>().DataContext.Like<TagVisualization>();
      } else if (sender is TagVisualization) {
        tagVisualization = sender.Like<TagVisualization>();
      } else {
        throw new ArgumentException("sender");
      }

      var expandedTagName = Setting.GetInstance().ExpandedTagName;
      // Only one tag name is stored as expanded. The result is this tag's name, unless this tag is
      // already stored and expanded, in which case the name is cleared to collapse it. Example:
      // with 'A' stored, clicking expanded 'A' gives '', and clicking 'B' gives 'B'.
      Setting.GetInstance().ExpandedTagName = expandedTagName == "" ? tagVisualization.Name : expandedTagName == tagVisualization.Name ? tagVisualization.Expanded ? "" : tagVisualization.Name : tagVisualization.Name;
    }

    private void MiCachedClick(object sender, RoutedEventArgs e) {
      if (SelectedValue is Author) {
        var author = SelectedValue.Like<Author>();
        // Cycles the three-state flag: null becomes false, false becomes true, true becomes null.
        var cached = author.Properties.Cached;
        if (cached == null) {
          author.Properties.Cached = false;
        } else if (cached == false) {
          author.Properties.Cached = true;
        } else {
          author.Properties.Cached = null;
        }
      }
    }

    private void TagDownClick(object sender, RoutedEventArgs e) {
      if (SelectedValue is TagVisualization) {
        var tag = SelectedValue.Like<TagVisualization>();
        // Mirror of TagUpClick: moves the tag one place down and refreshes the view model.
        AuthorListVM.GetInstance().AuthorList.TagVisualizationList.Down(tag);
        AuthorListVM.GetInstance().Refresh();
      }
    }
  }
}
