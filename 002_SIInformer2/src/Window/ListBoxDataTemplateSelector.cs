/*
 * Picks each list row's template: tag entries get the tag template, every other item gets the
 * author template, and both are looked up as resources from the container.
 */
using System.Windows;
using System.Windows.Controls;
using SIInformer2.Logic;

namespace SIInformer2.Window {
  public class ListBoxDataTemplateSelector : DataTemplateSelector {
    public override DataTemplate SelectTemplate(object item, DependencyObject container) {
      var presenter = (ContentPresenter) container;

      if (item is TagVisualization) {
        return presenter.FindResource("ListItemsTemplate_Tag") as DataTemplate;
      }

      return presenter.FindResource("ListItemsTemplate_Author") as DataTemplate;
    }
  }
}
