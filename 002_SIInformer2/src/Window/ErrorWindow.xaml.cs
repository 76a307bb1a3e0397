/*
 * Shows error text in a window whose buttons either close it or copy the whole text to the
 * clipboard and then close.
 */
using System.Windows;
using System.Windows.Controls;

namespace SIInformer2.Window
{
    public partial class ErrorWindow
    {
        public ErrorWindow(string text)
        {
            InitializeComponent();
            infoTextBox.Text = text;
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CopyAndCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(infoTextBox.Text);
            Close();
        }
    }
}
