/*
 * Six values naming the pages: main, add authors, its restore, log, preview, text view.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace SIInformer2.Window
{    
    public enum PageType { MainWindowPage, AddAuthorsPage, AddAuthorsPageRestore, LogViewPage, PreviewPage, ViewTextPage }   
}
