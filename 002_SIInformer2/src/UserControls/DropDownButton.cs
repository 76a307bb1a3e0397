/*
 * Toggle button that opens its DropDown context menu directly below itself on click. The
 * constructor binds IsChecked to the menu's IsOpen, so the button looks pressed while the menu is
 * open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SIInformer2.UserControls
{
    public class DropDownButton : ToggleButton
    {
        #region Dependency Properties
        public ContextMenu DropDown
        {
            get { return (ContextMenu) GetValue(DropDownProperty); }
            set { SetValue(DropDownProperty, value); }
        }
        public static readonly DependencyProperty DropDownProperty =
            DependencyProperty.Register("DropDown", typeof (ContextMenu), typeof (DropDownButton), new UIPropertyMetadata(null));
        #endregion

        #region Constructors

        public DropDownButton()
        {
            var binding = new System.Windows.Data.Binding("DropDown.IsOpen") { Source = this };
            SetBinding(IsCheckedProperty, binding);
            // Uses the implicit ToggleButton style; FindResource throws if no such resource is
            // found.
            Style = (Style)FindResource(typeof(ToggleButton));
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Base OnClick is not called, so the button never toggles itself and its checked state
        /// follows only the binding.
        /// </summary>
        protected override void OnClick()
        {
            ShowMenu();
        }

        #endregion
        #region Public methods
        public void ShowMenu()
        {
            if (DropDown != null)
            {
                DropDown.PlacementTarget = this;
                DropDown.Placement = PlacementMode.Bottom;

                DropDown.IsOpen = true;
            }
        }
        #endregion
    }
}
