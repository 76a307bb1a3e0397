/*
 * Routes NLog events into bindable lists for the GUI. The NLog target registered as "Reverse"
 * forwards each event to Add on a Dispatcher's thread, once Init has given it a MainFilteredLogger
 * and that Dispatcher, so the BindingLists are only changed there. Add keeps only messages whose
 * text begins with a bracketed, comma-separated parameter list. The first parameter picks the L1
 * or L2 list, and a second parameter "ex" on an L1 message also files the entry as an exception
 * and raises the counter. New entries are inserted at index 0, so each list is newest first, and
 * ResetL1Exceptions empties the exception list and the counter.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Logic;
using NLog;
using NLog.Targets;

namespace SIInformer2.Utils
{
    [Target("Reverse")]
    public sealed class ReverseLoggingTarget : TargetWithLayout
    {
        private MainFilteredLogger _mainFilteredLogger;
        private Dispatcher _dispatcher;

        /// <summary>
        /// Events written before Init are dropped, because Write forwards only when a logger has
        /// been set.
        /// </summary>
        protected override void Write(LogEventInfo logEvent)
        {
            if (_mainFilteredLogger!=null)
            {
                // BeginInvoke queues Add asynchronously at Normal priority, so the logging thread
                // does not wait for the GUI and the event is added later on the dispatcher's
                // thread.
                _dispatcher.BeginInvoke(new Action<LogEventInfo>(_mainFilteredLogger.Add), DispatcherPriority.Normal, logEvent);
            }
        }

        internal void Init(MainFilteredLogger mainFilteredLogger, Dispatcher dispatcher)
        {
            // The dispatcher is assigned before the logger, because Write uses the logger field as
            // its readiness check and then reads the dispatcher.
            _dispatcher = dispatcher;
            _mainFilteredLogger = mainFilteredLogger;
        }
    }

    /// <summary>
    /// Отфильтрованные сообщения лога (для отображения в GUI)
    /// </summary>
    public class MainFilteredLogger : BindableObject
    {
        /// <summary>
        /// Shared instance created on the first GetInstance call and reused afterwards; the public
        /// constructor still allows separate instances.
        /// </summary>
        private static MainFilteredLogger _mainFilteredLogger;
        private int _l1ExceptionsCount;
        private string _l1LastMessage = "";

        public static MainFilteredLogger GetInstance()
        {
            return _mainFilteredLogger ?? (_mainFilteredLogger = new MainFilteredLogger());
        }

        public MainFilteredLogger()
        {
            L1Messages = new BindingList<ShortLogEvent>();
            L1Exceptions = new BindingList<ShortLogEvent>();
            L2Messages = new BindingList<ShortLogEvent>();
        }

        public BindingList<ShortLogEvent> L1Messages { get; private set; }

        public BindingList<ShortLogEvent> L1Exceptions { get; private set; }

        public BindingList<ShortLogEvent> L2Messages { get; private set; }

        public string L1LastMessage
        {
            get { return _l1LastMessage; }
            private set
            {
                if (value != _l1LastMessage)
                {
                    _l1LastMessage = value;
                    RaisePropertyChanged("L1LastMessage");
                }
            }
        }

        public int L1ExceptionsCount
        {
            get { return _l1ExceptionsCount; }
            set
            {
                if (value != _l1ExceptionsCount)
                {
                    _l1ExceptionsCount = value;
                    RaisePropertyChanged("L1ExceptionsCount");
                }
            }
        }

        /// <summary>
        /// Example: "[L1,ex] Fetch failed" gives the parameters "l1" and "ex" and the message "
        /// Fetch failed", keeping the leading space; text without a leading '[' or without any ']'
        /// is ignored.
        /// </summary>
        public void Add(LogEventInfo logEvent)
        {
            if (logEvent.FormattedMessage.StartsWith("["))
            {
                var end = logEvent.FormattedMessage.IndexOf(']');
                // Index 0 is the '[' itself, so the test only excludes a missing ']'; for "[]" the
                // end index is 1, the parameter string is empty and no entry is added.
                if (end > 0)
                {
                    var logParams = logEvent.FormattedMessage.Substring(1, end - 1);
                    var message = logEvent.FormattedMessage.Substring(end + 1);

                    // Parameters are lower-cased, so "L1" and "l1" both match, and empty entries
                    // such as those from ",," are removed.
                    var arrParams = logParams.ToLowerInvariant().Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

                    // Message replaces the full formatted text, which the constructor stored, with
                    // only the part after the bracket.
                    var sev = new ShortLogEvent(logEvent) {Message = message};
                    if (arrParams.Length > 0)
                    {
                        switch (arrParams[0])
                        {
                            case "l1":
                                L1Messages.Insert(0, sev);
                                L1LastMessage = message;
                                RaisePropertyChanged("L1Messages");
                                // The same ShortLogEvent object goes into both lists, so setting
                                // IsError also marks it inside L1Messages.
                                if (arrParams.Length > 1 && arrParams[1] == "ex")
                                {
                                    L1ExceptionsCount += 1;
                                    sev.IsError = true;
                                    L1Exceptions.Insert(0, sev);
                                    RaisePropertyChanged("L1Exceptions");
                                }                                
                                break;
                            case "l2":
                                L2Messages.Insert(0, sev);
                                RaisePropertyChanged("L2Messages");
                                break;
                            // Any other first parameter drops the event.
                            default:
                                break;
                        }
                    }
                }
            }
        }

        public void ResetL1Exceptions()
        {
            // Entries stay in L1Messages with IsError still set; only the exception list and the
            // counter are cleared.
            L1ExceptionsCount = 0;
            L1Exceptions.Clear();
            RaisePropertyChanged("L1Exceptions");
        }
    }

    public class ShortLogEvent
    {
        /// <summary>
        /// Copies the event's fields at creation; Add later overwrites Message.
        /// </summary>
        public ShortLogEvent(LogEventInfo logEvent)
        {
            Exception = logEvent.Exception;
            Message = logEvent.FormattedMessage;
            LogLevel = logEvent.Level;
            DateTime = logEvent.TimeStamp;
        }

        public DateTime DateTime { get; private set; }

        public LogLevel LogLevel { get; private set; }

        public string Message { get; set; }

        public Exception Exception { get; private set; }

        public bool IsError { get; set; }
    }
}
