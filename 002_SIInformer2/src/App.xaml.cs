using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using NLog;
using SIInformer2.Window;

namespace SIInformer2
{
    /// <summary>
    /// Creates and shows MainWindow, unless it is shutting down to update the program. A second start of the program signals the running one, which brings its
    /// window forward, and exits. No logger is requested before MainWindow's constructor registers
    /// the "Reverse" target type.
    /// </summary>
    public partial class App
    {
        private const string SecondCopySignalName = "SIInformer2.SecondCopy";
        private EventWaitHandle _secondCopySignal;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool isFirstCopy;
            _secondCopySignal = new EventWaitHandle(false, EventResetMode.AutoReset, SecondCopySignalName, out isFirstCopy);
            if (!isFirstCopy)
            {
                _secondCopySignal.Set();
                Shutdown();
                return;
            }
            new Thread(WaitSecondCopy) {IsBackground = true}.Start();
            base.OnStartup(e);
            var window = new Window.MainWindow();
            if (ShutdownMode != ShutdownMode.OnExplicitShutdown)
                window.Show();
        }

        private void WaitSecondCopy()
        {
            while (_secondCopySignal.WaitOne())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The window App created, which may still be loading.
                    var window = Current.MainWindow as Window.MainWindow;
                    if (window != null)
                        window.StartSecondCopy();
                }));
            }
        }

        private void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogManager.GetCurrentClassLogger().ErrorException("[l1,ex]Необработанная ошибка", e.Exception);
            new ErrorWindow(e.Exception.ToString()).ShowDialog();
            e.Handled = true;
        }
    }
}
