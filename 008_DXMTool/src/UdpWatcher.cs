/*
 * A listener command that runs the same setup-dialog flow as its base class, but opens the
 * listener window with message filtering shown and turned on, using the Filter predicate. Filter
 * is copied into the listener view model when the window is created, so a later change does not
 * reach a window already open.
 */
using CommsLibNetX;
using DXMTool.CustomControlViews;
using DXMTool.CustomControlViewModels;
using DXMTool.ViewModels;
using System;
using System.Windows.Input;

namespace DXMTool
{
    public class UdpWatcher : LaunchListenerSetupWindow
    {
        public UdpWatcher(CommsLibNetX.Comms commsIn) : base(commsIn) { }

        /// <summary>
        /// This repeats the base Execute step for step rather than calling it, so a change to the
        /// base flow has to be made here too.
        /// </summary>
        public override void Execute(object parameter)
        {
            _cleaningup = true;
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();

            if (null != listenerSetupWindow)
                listenerSetupWindow.Close();

            CloseExistingListener();
            _cleaningup = false;

            listenerSetupWindow = new ListenerSetupWindow() { Title = "Configure Comms Listener", Owner = LaunchListenerSetupWindow.ClassOwner };

            // As in the base class, the setup view model persists across runs and only its address
            // is refreshed.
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

            listenerSetupWindowVM.Connected = false;
            this.listenerSetupWindow.DataContext = this.listenerSetupWindowVM;
            if (ConfigureConnectFunction != null)
                listenerSetupWindowVM.ConnectFunction = ConfigureConnectFunction;
            else
                listenerSetupWindowVM.AsyncConnectFunction = AsyncConfigureConnectionFunction;

            listenerSetupWindow.ShowDialog();
            if (listenerSetupWindowVM.Connected)
            {
                listenerWindow = new ListenerWindow() { Title = string.Format("Listening on {0} ", ((listenerSetupWindowVM.IsIPConnection == true) ?
                    listenerSetupWindowVM.ListenerIPString.ToString() : listenerSetupWindowVM.SelectedSerialPort)), Owner = LaunchListenerSetupWindow.ClassOwner };
                // Unlike the base class, the listener view model gets the filter controls shown,
                // filtering on, and Filter as its predicate.
                listenerWindowVM = new ListenerWindowVM(Unsubscribe, PassThruCommand, Comms, AsyncUnsubscribe)
                {
                    TransactionLog = CommsBuffer,
                    FilterVisible = true,
                    FilterPredicate = this.Filter,
                    FilterMessages = true
                };
                this.listenerWindow.DataContext = this.listenerWindowVM;

                this.listenerWindow.Show();
            }

            //CanExecute may change after dialog is closed.  
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// This predicate is handed to the listener view model each time a listener window opens.
        /// </summary>
        public System.Predicate<object> Filter { get; set; }
    }
}
