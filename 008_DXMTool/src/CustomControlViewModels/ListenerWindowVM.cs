/*
 * A view model for a listener window that logs traffic strings in TransactionLog and copies each
 * added string into SterilizedTraffic, split on CR and LF, trimmed, with blank pieces dropped.
 * FilteredCollection is the default view over one of those two collections: ExtraNewLines picks
 * which one, and FilterMessages installs FilterPredicate or an accept-all filter on it. When a
 * passthru delegate is given, typed commands go out through it and are kept in a history that the
 * arrow commands step through. A one-second DispatcherTimer, started by the auto-scroll checked
 * command with the ListBox as its parameter, scrolls that list to the bottom when its item count
 * changes. Closing the window calls the synchronous unsubscribe delegate or, if there is none, the
 * asynchronous one.
 */
using Sentry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommsLibNetX;

namespace DXMTool.CustomControlViewModels
{
    public class ListenerWindowVM : INotifyPropertyChanged
    {
        public ICommand WindowClosedCommand { get; private set; }

        /// <summary>
        /// Position in commandHistory shown by the arrow commands; a value equal to
        /// commandHistory.Count means past the newest entry, with an empty text box. After three
        /// sends it is 3, and one ArrowUp gives index 2, the third command.
        /// </summary>
        private int commandHistoryIndex = 0;
        /// <summary>
        /// Item count of the list at the last scroll; ScrollTimerTick scrolls only when the count
        /// differs from this, and ClearTrafficLog resets it to 0.
        /// </summary>
        private int lastItemCount;
        private DispatcherTimer _scrollTimer = null;
        /// <summary>
        /// Backing field for ExtraNewLines; set it through the property so that FilteredCollection
        /// is switched as well.
        /// </summary>
        private bool extraNewLines = false;

        #region Auto Scroll
        /// <summary>
        /// Null until AutoScrollChecked receives a ListBox, which happens before the timer is
        /// started.
        /// </summary>
        private ListBox outputListBox = null;

        private bool _outputEnabled = false;
        public bool OutputEnabled
        {
            get { return _outputEnabled; }
            set
            {
                _outputEnabled = value;
                NotifyPropertyChanged("OutputEnabled");
            }
        }

        string _outputSelectedItem = null;
        public string OutputSelectedItem
        {
            get { return _outputSelectedItem; }
            set
            {
                _outputSelectedItem = value;
                NotifyPropertyChanged("OutputSelectedItem");
            }
        }
        #endregion
        #region OutputFilter
        /// <summary>
        /// Filter the Output
        /// </summary>
        private bool _filterOutput;
        public bool FilterOutput
        {
            get
            {
                return _filterOutput;
            }
            set
            {
                _filterOutput = value;
                NotifyPropertyChanged(nameof(FilterOutput));
            }
        }
        #endregion

        #region FILTER
        ListCollectionView filteredCollection;
        public AsyncObservableCollection<string> SterilizedTraffic { get; }
        public ListCollectionView FilteredCollection
        {
            get { return filteredCollection; }
            private set
            {
                filteredCollection = value;
                NotifyPropertyChanged("FilteredCollection");
            }
        }
        Predicate<object> _filterPredicate;
        public Predicate<object> FilterPredicate
        {
            get
            {
                return _filterPredicate;
            }
            set
            {
                _filterPredicate = value;
                NotifyPropertyChanged("FilterPredicate");
            }
        }
        bool _filterVisible = false;
        public bool FilterVisible
        {
            get
            {
                return _filterVisible;
            }
            set
            {
                _filterVisible = value;
                NotifyPropertyChanged("FilterVisible");
            }
        }

        bool _filterMessages;
        public bool FilterMessages
        {
            get
            {
                return _filterMessages;
            }
            set
            {
                _filterMessages = value;
                // The filter takes effect at once: true installs whatever FilterPredicate holds
                // now, false installs an accept-all predicate. Setting FilterPredicate alone does
                // not change the view until this setter or InstallFilterCommand runs again.
                if (value)
                {
                    //Install filter active
                    InstallFilter();
                }
                else
                {
                    // Install 'no filter' filter
                    UninstallFilter();
                }
                NotifyPropertyChanged("FilterMessages");
            }
        }
        #endregion

        private CommsLibNetX.Comms Comms { get; set; }
        /// <summary>
        /// The order of steps matters: SterilizedTraffic must exist before the TransactionLog
        /// setter or SterilizeInput runs, and FilterMessages goes last so that its filter lands on
        /// the view that ExtraNewLines chose. With no passthru, SendPassThruCommand stays null and
        /// ShowSendCommand is false.
        /// </summary>
        public ListenerWindowVM(Action unsubscribe = null, Action<string> passthru = null, CommsLibNetX.Comms comms = null, Func<Task> asyncUnsubScribe = null)
        {
            Comms = comms;
            SendButtonText = "SEND";

            FilterPredicate = null;
            FilterVisible = false;

            SendPassThruCommand = null;
            CommandText = "";
            AutoScroll = true;

            OutputEnabled = true;

            AutoScrollCheckedCommand = new ActionCommand(AutoScrollChecked);
            AutoScrollUncheckedCommand = new ActionCommand(AutoScrollUnchecked);
            InstallFilterCommand = new ActionCommand(InstallFilter);
            UninstallFilterCommand = new ActionCommand(UninstallFilter);

            // The timer is created stopped; only AutoScrollChecked starts it.
            _scrollTimer = new DispatcherTimer();
            _scrollTimer.Interval = new TimeSpan(0, 0, 0, 1);
            _scrollTimer.Tick += new EventHandler(ScrollTimerTick);

            this.Unsubscribe = unsubscribe;
            this.AsyncUnsubscribe = asyncUnsubScribe;

            ShowSendCommand = passthru != null;
            NotifyPropertyChanged("ShowSendCommand");
            if (ShowSendCommand)
            {
                this.SendListenerTraffic = passthru;
                this.SendPassThruCommand = new ActionCommand(SendPassThru);
            }

            //everything else
            _transactionLog = new AsyncObservableCollection<string>();
            // This first view over TransactionLog is replaced a few steps later when ExtraNewLines
            // is set to true.
            FilteredCollection = CollectionViewSource.GetDefaultView(TransactionLog) as ListCollectionView;
            FilteredCollection.Filter = x => true;
            SterilizedTraffic = new AsyncObservableCollection<string>();
            // Every string added to the log is mirrored into SterilizedTraffic from here on.
            TransactionLog.CollectionChanged += SterilizeInput;

            // True switches FilteredCollection to the default view of SterilizedTraffic, so the
            // window starts with one trimmed line per item.
            ExtraNewLines = true;

            NotifyPropertyChanged("FilteredCollection");
            ClearTrafficLogCommand = new ActionCommand(ClearTrafficLog);
            OpenInTextEditorCommand = new ActionCommand(OpenInTextEditor);
            ArrowUpCommand = new ActionCommand(ArrowUp);
            ArrowDownCommand = new ActionCommand(ArrowDown);
            WindowClosedCommand = new ActionCommand(WindowClosed);

            FilterMessages = false;
        }

        /// <summary>
        /// Each sent command in the order it was sent, duplicates included.
        /// </summary>
        List<string> commandHistory = new List<string>();
        /// <summary>
        /// Only additions are mirrored: removals and Clear carry no NewItems, so ClearTrafficLog
        /// has to empty SterilizedTraffic itself. Refresh then applies the current filter to the
        /// new items.
        /// </summary>
        private void SterilizeInput(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (null != e && null != e.NewItems && 0 < e.NewItems.Count)
            {
                foreach (string newItem in e.NewItems)
                {
                    FilterStrings(newItem);

                }
                FilteredCollection.Refresh();

            }

        }

        /// <summary>
        /// Each CRLF pair produces an empty piece between CR and LF, and the check drops it. For
        /// example, "OK\r\n  \r\nDONE " splits into "OK", "", "  ", "", "DONE " and adds only "OK"
        /// and "DONE".
        /// </summary>
        private void FilterStrings(string incoming)
        {
            // Match any newline or return
            char[] delimiter = { '\n', '\r' };

            // Split the incoming string into its components
            string[] pieces = incoming.Split(delimiter);

            foreach (string s in pieces)
            {
                if (!string.IsNullOrWhiteSpace(s.Trim()))
                {
                    SterilizedTraffic.Add(s.Trim());
                }
            }
        }

        /// <summary>
        /// The text is sent only if it is non-empty, Comms is set and open for arbitrary comms, and
        /// either pass-through is running or the connection is neither TCP nor TCP over VPN.
        /// Otherwise nothing happens and the text stays in the box. After a send the index moves
        /// past the end, so the next ArrowUp recalls the command just sent.
        /// </summary>
        private void SendPassThru()
        {
            if (CommandText != "")
            {
                if (Comms != null && Comms.ListenerOpenForArbitraryComms)
                {
                    if (Comms.PassThruRunning || (Comms.Connection != CommsLibNetX.Comms.ConnectionType.TCP && Comms.Connection != CommsLibNetX.Comms.ConnectionType.TCPOverVPN))
                    {
                        SendButtonText = "Executing";
                        commandHistory.Add(CommandText);
                        SendListenerTraffic(CommandText);
                        commandHistoryIndex = commandHistory.Count;
                        CommandText = "";
                        SendButtonText = "SEND";
                    }
                }
            }
        }


        public ICommand ArrowUpCommand { get; private set; }
        /// <summary>
        /// Inserts the previous entry in the history into the textbox.
        /// </summary>
        private void ArrowUp(object textBox)
        {
            if (textBox != null && textBox is TextBox && commandHistory != null && commandHistory.Count > 0)
            {
                if (commandHistoryIndex > 0)
                {
                    commandHistoryIndex--;
                    CommandText = commandHistory[commandHistoryIndex];
                    (textBox as TextBox).CaretIndex = CommandText.Length;
                }
            }
        }

        public ICommand ArrowDownCommand { get; private set; }
        /// <summary>
        /// Inserts the next entry in the history into the textbox. Or an empty string if there's nothing else.
        /// </summary>
        private void ArrowDown(object textBox)
        {
            if (textBox != null && textBox is TextBox && commandHistory != null)
            {
                if (commandHistory.Count > 0 && (commandHistory.Count - 1) > commandHistoryIndex)
                {
                    commandHistoryIndex++;
                    CommandText = commandHistory[commandHistoryIndex];
                    (textBox as TextBox).CaretIndex = CommandText.Length;
                }
                else
                {
                    commandHistoryIndex = commandHistory.Count;
                    CommandText = "";
                }
            }
        }

        /// <summary>
        /// This unsubscribes the event handler in the window when it's closing
        /// </summary>
        private Action Unsubscribe { get; }
        /// <summary>
        /// Used by WindowClosed only when Unsubscribe is null.
        /// </summary>
        private Func<Task> AsyncUnsubscribe { get; }
        /// <summary>
        /// This will send traffic out through the listener
        /// </summary>
        private Action<string> SendListenerTraffic { get; }
        public ICommand SendPassThruCommand { get; private set; }

        public bool ShowSendCommand { get; }

        private AsyncObservableCollection<string> _transactionLog { get; set; }
        public AsyncObservableCollection<string> TransactionLog
        {
            get { return _transactionLog; }
            // SterilizedTraffic is rebuilt from the new log. FilteredCollection is rebound to the
            // new log only when ExtraNewLines is false; when it is true the view over
            // SterilizedTraffic stays and only its contents change. The new collection is then
            // hooked to SterilizeInput so that later additions are mirrored.
            set
            {
                _transactionLog = value;
                //Clear the Sterilized Traffic
                SterilizedTraffic.Clear();
                //Rebuild the Sterilized Traffic
                foreach (string s in _transactionLog)
                {
                    FilterStrings(s);
                }
                if (!ExtraNewLines)
                {
                    FilteredCollection = CollectionViewSource.GetDefaultView(_transactionLog) as ListCollectionView;
                }
                _transactionLog.CollectionChanged += SterilizeInput;
                NotifyPropertyChanged("TransactionLog");
            }
        }
        /// <summary>
        /// Are we putting two CRLFs after each item in the log?
        /// </summary>
        public bool ExtraNewLines
        {
            get
            {
                return extraNewLines;
            }
            // The source of FilteredCollection is switched before the field changes, and the
            // filter on the newly chosen default view is not touched here. OpenInTextEditor reads
            // the field to decide whether each item gets its own line.
            set
            {
                if (value)
                {
                    FilteredCollection = CollectionViewSource.GetDefaultView(SterilizedTraffic) as ListCollectionView;
                }
                else
                {
                    FilteredCollection = CollectionViewSource.GetDefaultView(TransactionLog) as ListCollectionView;
                }
                extraNewLines = value;
                NotifyPropertyChanged("ExtraNewLines");
            }
        }
        private string _commandText;
        public string CommandText
        {
            get { return _commandText; }
            set
            {
                _commandText = value;
                NotifyPropertyChanged("CommandText");
            }
        }

        private int _commandCursorIndex = 0;
        public int CommandCursorIndex
        {
            get { return _commandCursorIndex; }
            set
            {
                _commandCursorIndex = value;
                NotifyPropertyChanged("CommandCursorIndex");
            }
        }

        private bool _autoScroll = false;
        public bool AutoScroll
        {
            get { return _autoScroll; }
            set
            {
                _autoScroll = value;
                NotifyPropertyChanged("AutoScroll");
            }
        }

        string _sendButtonText = null;
        public string SendButtonText
        {
            get { return _sendButtonText; }
            set
            {
                _sendButtonText = value;
                NotifyPropertyChanged("SendButtonText");
            }
        }

        #region KeyPress stuff
        /// <summary>
        /// Keyboard.Modifiers must equal Control exactly, so Ctrl+Shift+C does not match. The
        /// selected item and a newline are copied to the clipboard, with OutputEnabled off while
        /// the text is built.
        /// </summary>
        private void CopyKeyHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && this.OutputSelectedItem != null)
            {

                this.OutputEnabled = false;
                StringBuilder data = new StringBuilder();
                if (this.OutputSelectedItem != null)
                {
                    data.Append(this.OutputSelectedItem);
                    data.Append(System.Environment.NewLine);

                }
                this.OutputEnabled = true;

                Clipboard.SetText(data.ToString());
            }
        }
        #endregion
        #region Auto Scroll
        /// <summary>
        /// outputListBox is set by AutoScrollChecked before the timer starts. The ScrollViewer is
        /// searched for only when the first visual child is a FrameworkElement.
        /// </summary>
        private void ScrollTimerTick(object sender, EventArgs e)
        {
            Visual descendent = null;
            if (VisualTreeHelper.GetChildrenCount(outputListBox) > 0)
            {
                DependencyObject child = VisualTreeHelper.GetChild(outputListBox, 0);
                if (child is FrameworkElement)
                {
                    descendent = GetDescendantByType(outputListBox, typeof(ScrollViewer));
                    if (descendent == null)
                    {
                        SentrySdk.CaptureMessage("Did not find ScrollViewer on ListBox", SentryLevel.Info);
                    }
                }

                //place any additional code here to be processed every second while scroll is active
                if (child != null && descendent != null)
                {
                    // The scroll happens only when the count has changed since the last scroll, so
                    // a user who scrolls up is left there until new items arrive.
                    if (lastItemCount != this.outputListBox.Items.Count)
                    {
                        lastItemCount = this.outputListBox.Items.Count;
                        (descendent as ScrollViewer).ScrollToBottom();
                    }
                }
            }
        }
        /// <summary>
        /// Depth-first search that returns the first visual whose runtime type equals type exactly,
        /// so subclasses do not match. It returns null if nothing is found or element is null.
        /// ApplyTemplate is called on each FrameworkElement before its children are read, so
        /// templated parts such as a ListBox's ScrollViewer exist.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }

            if (element.GetType() == type)
            {
                return element;
            }

            Visual foundElement = null;

            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild((DependencyObject)element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                {
                    break;
                }
            }

            return foundElement;
        }
        #endregion
        #region Events
        public ICommand ClearTrafficLogCommand { get; private set; }
        /// <summary>
        /// Clearing the log raises a reset with no new items, so SterilizeInput adds nothing and
        /// SterilizedTraffic is cleared explicitly. A lastItemCount of 0 makes the next non-empty
        /// count trigger a scroll.
        /// </summary>
        private void ClearTrafficLog()
        {
            this.TransactionLog.Clear();
            this.SterilizedTraffic.Clear();
            lastItemCount = 0;
        }

        public ICommand OpenInTextEditorCommand { get; private set; }
        /// <summary>
        /// Only items that pass the current filter of FilteredCollection are written. With
        /// ExtraNewLines each trimmed line gets its own line; otherwise the raw log strings are
        /// joined as received, keeping their own line breaks. The GUID gives each export its own
        /// file in the temp folder, which is then opened in Notepad; any failure is reported to
        /// Sentry and shown in a message box.
        /// </summary>
        private void OpenInTextEditor()
        {
            try
            {
                StringBuilder sb = new();
                foreach (string line in this.FilteredCollection)
                {
                    if (this.ExtraNewLines)
                    {
                        sb.AppendLine(line);
                    }
                    else
                    {
                        sb.Append(line);
                    }
                }
                string tempPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".txt";
                StreamWriter sw = File.AppendText(tempPath);
                sw.WriteLine(sb.ToString());
                sw.Flush();
                sw.Close();
                Process.Start("notepad.exe", tempPath);

            }
            catch (Exception e)
            {
                DXMTool.ViewModels.BaseVM.SendSentryException(e, new Dictionary<string, string> { { "ExcDetails", $"Failed to open text editor." } });
                MessageBox.Show($"Failed to open text editor {e.Message}");
            }
        }

        /// <summary>
        /// At most one delegate runs, and Unsubscribe takes precedence.
        /// </summary>
        private async void WindowClosed()
        {
            if (Unsubscribe != null)
            {
                Unsubscribe();
            }
            else if (AsyncUnsubscribe != null)
            {
                await AsyncUnsubscribe();
            }
        }

        #region Auto Scroll
        public ICommand AutoScrollCheckedCommand { get; private set; }
        /// <summary>
        /// The command parameter must be the output ListBox; any other parameter leaves the timer
        /// as it is.
        /// </summary>
        private void AutoScrollChecked(object listBox)
        {
            if (listBox != null && listBox is ListBox)
            {
                outputListBox = listBox as ListBox;
                _scrollTimer.Start();
            }
        }

        public ICommand AutoScrollUncheckedCommand { get; private set; }
        private void AutoScrollUnchecked()
        {
            if (_scrollTimer.IsEnabled)
            {
                _scrollTimer.Stop();
            }
        }
        #endregion
        #region Message Filter Commands
        public ICommand InstallFilterCommand { get; private set; }
        /// <summary>
        /// A null FilterPredicate, the constructor's value, makes the view show every item.
        /// </summary>
        private void InstallFilter()
        {
            FilteredCollection.Filter = FilterPredicate;
        }

        public ICommand UninstallFilterCommand { get; private set; }
        private void UninstallFilter()
        {
            FilteredCollection.Filter = x => true;
        }
        #endregion
        #endregion
        #region PROPERTY CHANGED
        /// <summary>
        /// Occurs when the value of a property of viewmodel is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property is changed.
        /// </summary>
        /// <param name="name">Name of the property that changed. Should be null when not passed in.</param>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            // Most setters pass the name explicitly; CallerMemberName supplies it when the
            // argument is left out.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
