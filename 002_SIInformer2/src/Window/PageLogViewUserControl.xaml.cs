/*
 * WPF control that lists the filtered logger's level-one messages in lbLog, or its level-one
 * exceptions whenever any exist. The constructor subscribes to the logger's PropertyChanged and
 * then calls the handler once to fill the list. The close command unsubscribes before returning to
 * the main page.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Logic;
using NLog;

namespace SIInformer2.Window
{    
    public partial class PageLogViewUserControl : UserControl
    {
        public PageLogViewUserControl()
        {
            InitializeComponent();
            this.MainFilteredLogger = Utils.MainFilteredLogger.GetInstance();
            this.MainFilteredLogger.PropertyChanged += MainFilteredLoggerPropertyChanged;
            // The empty property name passes the handler's first test, so the list is filled
            // before any change is raised.
            this.MainFilteredLoggerPropertyChanged(null, new PropertyChangedEventArgs(""));

            CloseCommand = new SimpleCommand { 
                ExecuteDelegate = o => { 
                    // solves memory leak:
                    this.MainFilteredLogger.PropertyChanged -= MainFilteredLoggerPropertyChanged;

                    MainWindow.GetInstance().SwitchToPage(PageType.MainWindowPage, null);
                }
            };

            ResetExceptionCommand = new SimpleCommand { ExecuteDelegate = o => this.MainFilteredLogger.ResetL1Exceptions() };

            // Bindings declared for this control resolve against its own properties, such as
            // CloseCommand.
            this.DataContext = this;
        }

        public Utils.MainFilteredLogger MainFilteredLogger { get; private set; }
        public SimpleCommand CloseCommand { get; private set; }
        public SimpleCommand ResetExceptionCommand { get; private set; }

        
        private void MainFilteredLoggerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "" ||
                e.PropertyName == "L1Messages" || 
                e.PropertyName == "L1Exceptions")
            {
                // Exceptions take precedence: with two exceptions the list shows L1Exceptions, and
                // with zero it shows L1Messages.
                var items = this.MainFilteredLogger.L1ExceptionsCount == 0 ? 
                    this.MainFilteredLogger.L1Messages : this.MainFilteredLogger.L1Exceptions;

                // refreshes binding:
                if (items != lbLog.ItemsSource)
                {
                    lbLog.ItemsSource = null;
                    lbLog.ItemsSource = items;
                }
            }
        }

    }
}
