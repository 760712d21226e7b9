/*
 * A WPF command that opens a modal dialog for setting up a serial port or IP listener. When the
 * dialog reports a connection, it opens a modeless ListenerWindow showing CommsBuffer. Each
 * Execute first closes the dialog and listener window from the last run, then reuses one setup
 * view model across runs. The delegates and buffer on the public properties are handed to the view
 * models when Execute runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommsLibNetX;
using DXMTool.CustomControlViews;
using DXMTool.CustomControlViewModels;
using DXMTool.ViewModels;

namespace DXMTool
{
    public class LaunchListenerSetupWindow : ICommand
    {
        /// <summary>
        /// Static, so one owner serves every instance; CanExecute stays false until it is set.
        /// </summary>
        public static Window ClassOwner { get; set; }

        public enum Medium
        {
            SerialPort,
            IP
        }
        /// <summary>
        /// True while earlier windows close, which makes CanExecute false so the command cannot
        /// start again during cleanup.
        /// </summary>
        protected bool _cleaningup { get; set; }
        public Medium ConnectOver { get; set; }
        protected ListenerSetupWindow listenerSetupWindow;
        protected ListenerSetupWindowVM listenerSetupWindowVM;
        public Func<string, bool> ConfigureConnectFunction { get; set; }
        public Func<string, int, Task<bool>> AsyncConfigureConnectionFunction { get; set; }

        protected ListenerWindow listenerWindow { get; set; }
        protected ListenerWindowVM listenerWindowVM { get; set; }

        public AsyncObservableCollection<string> CommsBuffer { get; set; }
        public Action Unsubscribe { get; set; }
        public Func<Task> AsyncUnsubscribe { get; set; }
        public Action<string> PassThruCommand { get; set; }
        public Func<bool> TrafficWatcherCanExecute { get; set; }

        protected CommsLibNetX.Comms Comms { get; set; }

        public LaunchListenerSetupWindow(CommsLibNetX.Comms commsIn)
        {
            this.Comms = commsIn;
            PassThruCommand = commsIn.SendListenerTraffic;
        }

        public virtual bool CanExecute(object parameter) { return !_cleaningup && (null != ClassOwner); }

        public virtual void Execute(object parameter)
        {
            _cleaningup = true;
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();

            if (null != listenerSetupWindow)
                listenerSetupWindow.Close();

            CloseExistingListener();
            _cleaningup = false;

            listenerSetupWindow = new ListenerSetupWindow() { Title = "Configure Comms Listener", Owner = LaunchListenerSetupWindow.ClassOwner };

            // The view model is created once and kept, so its connection type comes from
            // ConnectOver only on the first run. The address is refreshed each time: the device IP
            // when TCP is checked, otherwise 0.0.0.0.
            if (null == listenerSetupWindowVM)
            {
                listenerSetupWindowVM = new ListenerSetupWindowVM()
                {
                    IsSerialConnection = (ConnectOver == LaunchListenerSetupWindow.Medium.SerialPort),
                    IsIPConnection = (ConnectOver == LaunchListenerSetupWindow.Medium.IP),
                    ConnectFunction = ConfigureConnectFunction,
                    AddressToConnect = BaseVM.TCPChecked ? BaseVM.DeviceIP : new System.Net.IPAddress(0)
                };
            }
            else
            {
                listenerSetupWindowVM.AddressToConnect = BaseVM.TCPChecked ? BaseVM.DeviceIP : new System.Net.IPAddress(0);
            }

            // Cleared so that a connection from an earlier run does not open a listener window
            // when this dialog is cancelled.
            listenerSetupWindowVM.Connected = false;
            this.listenerSetupWindow.DataContext = this.listenerSetupWindowVM;
            // The synchronous function takes precedence; the async one is assigned only when no
            // synchronous one is set.
            if (ConfigureConnectFunction != null)
                listenerSetupWindowVM.ConnectFunction = ConfigureConnectFunction;
            else
                listenerSetupWindowVM.AsyncConnectFunction = AsyncConfigureConnectionFunction;

            // Blocks until the dialog closes, and Connected is read afterwards.
            listenerSetupWindow.ShowDialog();
            if (listenerSetupWindowVM.Connected)
            {
                // The title names the listener IP for IP connections and the selected serial port
                // otherwise.
                listenerWindow = new ListenerWindow() { Title = string.Format("Listening on {0} ", ((listenerSetupWindowVM.IsIPConnection == true) ?
                    listenerSetupWindowVM.ListenerIPString.ToString() : listenerSetupWindowVM.SelectedSerialPort)), Owner = LaunchListenerSetupWindow.ClassOwner };
                listenerWindowVM = new ListenerWindowVM(Unsubscribe, PassThruCommand, Comms, AsyncUnsubscribe)
                {
                    TransactionLog = CommsBuffer
                };
                this.listenerWindow.DataContext = this.listenerWindowVM;

                listenerWindow.Show();
            }

            //CanExecute may change after dialog is closed.  
            CommandManager.InvalidateRequerySuggested();
        }

        public void CloseExistingListener()
        {
            if (null != this.listenerWindow)
                listenerWindow.Close();
        }

        public event EventHandler CanExecuteChanged
        {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }
    }
}
