using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

using DXMXML;

using DX80_MH;
using System.Net.Sockets;
using System.Net;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace DXMTool.CustomControlViewModels
{
    /// <summary>
    /// Provides interaction between the View (ListenerSetupWindow) and the reference DXM.
    /// </summary>
    public class ListenerSetupWindowVM : INotifyPropertyChanged
    {
        // Backing variable for the selected serial port
        private string _selectedSerialPort;

        // Backing variable for toggling between the two display modes (IP vs Serial)
        private bool _isIPConnection;
        // Backing varaibles for the mutual exclusivity relationship.
        private bool _isSerialConnection;

        // Backing variable for status text.
        private string _statusText;

        // Backing variable for the listener IP string as last entered.
        private string _listenerIPString;

        /// <summary>
        /// The connection function is provided by the listener setup window so that the caller
        /// can pass its selected port and have it connected.
        /// </summary>
        public Func<string, bool>? ConnectFunction { get; set; }
        /// <summary>
        /// Used only when ConnectFunction is null. It receives the address or port name, plus
        /// PortToConnect.
        /// </summary>
        public Func<string, int, Task<bool>>? AsyncConnectFunction { get; set; }

        /// <summary>
        /// Backing variable for the selected serial port
        /// </summary>
        public string SelectedSerialPort
        {
            get { return _selectedSerialPort; }
            set { _selectedSerialPort = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Property for the serial port collection.
        /// </summary>
        public ObservableCollection<string> SerialPortCollection { get; private set; }

        /// <summary>
        /// Backing variable for toggling between the two display modes (IP vs Serial)
        /// </summary>
        public bool IsIPConnection
        {
            get { return _isIPConnection; }
            set { _isIPConnection = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Backing variables for the mutual exclusivity relationship.
        /// </summary>
        public bool IsSerialConnection
        {
            get { return _isSerialConnection; }
            set { _isSerialConnection = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Backing variable for status text.
        /// </summary>
        public string StatusText
        {
            get { return _statusText; }
            set { _statusText = value; ; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Gets/sets the serial port name, by checking the internal list of serial ports first.
        /// </summary>
        public string CommPort
        {
            get
            {
                string temp = string.Empty;
                // Returns an empty string, never null, when no port is selected.
                if (string.IsNullOrEmpty(SelectedSerialPort) == false)
                {
                    temp = SelectedSerialPort;
                }

                return temp;
            }
            set
            {
                // An unknown name falls back to the first listed port, or to null when no ports
                // are listed.
                if (SerialPortCollection.Contains(value) == true)
                {
                    SelectedSerialPort = value;
                }
                else
                {
                    SelectedSerialPort = SerialPortCollection.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Binded to the Connect command button.
        /// </summary>
        public ICommand ConnectCommand { get; private set; }

        /// <summary>
        /// Binded to the Refresh comm ports command button.
        /// </summary>
        public ICommand RefreshConsoleCommPortsCommand { get; private set; }

        /// <summary>
        /// Proprety that allows the window to be aware of whether the connection closed successfully.
        /// This can be used to then start a device scan based on what connection setup was chosen.
        /// </summary>
        public bool Connected { get; set; }

        #region control output

        /// <summary>
        /// The listener IP when connected, or the listener IP that the operator would like to connect to..
        /// </summary>
        public string ListenerIPString
        {
            get
            {
                // 8847 is the default port and is left out of the text. Any other port is appended
                // as ":port".
                string strIP = Convert.ToString(AddressToConnect);
                if(PortToConnect != 8847)
                    strIP += ":" + Convert.ToString(PortToConnect);

                return strIP;
            }
            set
            {
                IPAddress addr;
                if (value != null)
                {
                    // Get IP address and port strings
                    string addrString = value.Contains(":") ? value.Split(':')[0] : value;
                    // Only the text between the first and second colon is used as the port.
                    string portString = value.Contains(":") ? value.Split(':')[1] : "";
                    // Check for non-numeric characters. Assumes that ':' will only be used for port specification since it is not allowed in IPv4 addresses
                    if (DXMConfigUtilities.LegalCharacters(addrString, DXMConfigUtilities.CharactersToCheck.IPAddress) == true)
                    {
                        string prevAddrString = Convert.ToString(AddressToConnect);
                        if (!string.IsNullOrEmpty(portString))
                        {
                            // parse the port, dropping trailing digits until it fits in 16 bits
                            UInt32 u32Port = Convert.ToUInt32(portString);
                            while (u32Port > UInt16.MaxValue)
                                u32Port /= 10;
                            PortToConnect = Convert.ToUInt16(u32Port);
                        }
                        else
                            PortToConnect = 8847;
                        // If a single character was inserted into the address, find it.
                        if ((addrString.Length == (prevAddrString.Length + 1)))
                        {
                            for (int index = 0; index < prevAddrString.Length; index++)
                            {
                                if (prevAddrString[index] != addrString[index])
                                {
                                    // Only when the character at index is the inserted one and is not a dot,
                                    // the rest of that octet after it is dropped, so that the new character replaces the octet.
                                    if ((prevAddrString != (addrString.Substring(0, index) + addrString.Substring(index + 1))) || (addrString[index] == '.'))
                                        break;
                                    else
                                    {
                                        // remove the rest of the octet after the inserted character
                                        addrString = addrString.Remove(index + 1, addrString.Substring(index + 1).Split('.')[0].Length);
                                    }
                                    break;
                                }
                            }
                        }
                        // remove duplicate dots
                        addrString = addrString.Replace("..", ".");
                        string[] dotDelimitedStrings = addrString.Split('.');
                        // Parse string into array
                        string ipString = "";
                        // At most four parts are used, and extra parts are dropped. Empty or
                        // non-numeric parts become 0, and negative values become 0. Parts over 255
                        // lose trailing digits, so 300 becomes 30.
                        for (int index = 0; index < Math.Min(dotDelimitedStrings.Length, 4); index++)
                        {
                            int term = 0;
                            // Defense in depth: construct IP in octet terms, even if the bytes were validated before.
                            addr = new IPAddress(0);
                            if (Int32.TryParse(dotDelimitedStrings[index], out term))
                            {
                                while (term > 255)
                                    term /= 10;
                                term = Math.Max(0, Math.Min(255, term));
                            }
                            ipString += (index > 0 ? "." : "") + term.ToString();
                        }
                        // Always parses, because there are one to four parts and each is a number
                        // from 0 to 255. Fewer than four parts use the short form, so 10.1 is read
                        // as 10.0.0.1.
                        IPAddress.TryParse(ipString, out addr);
                    }
                    else
                        addr = new IPAddress(0);
                }
                else
                    addr = new IPAddress(0);
                AddressToConnect = addr;
                _listenerIPString = addr.ToString() + ((value != null && value.Contains(":")) ? ":" + ((PortToConnect > 0) ? Convert.ToString(PortToConnect) : "") : "");
                NotifyPropertyChanged();
            }
        }

        // Backing variable for IP address connected to (if there is a connection).
        private IPAddress _addressToConnect;
        /// <summary>
        /// Backing variable for IP address connected to (if there is a connection).
        /// </summary>
        public IPAddress AddressToConnect
        {
            get { return _addressToConnect; }
            set { _addressToConnect = value; NotifyPropertyChanged(); NotifyPropertyChanged("ListenerIPString"); }
        }

        // Backing variable for port connected to (if there is a connection).
        private UInt16 _portToConnect;
        /// <summary>
        /// Backing variable for port connected to (if there is a connection).
        /// </summary>
        public UInt16 PortToConnect
        {
            get { return _portToConnect; }
            set { _portToConnect = value; NotifyPropertyChanged(); NotifyPropertyChanged("ListenerIPString"); }
        }

        #endregion

        /// <summary>
        /// Default constructor, intializes the Connect and Refresh command binding.
        /// </summary>
        public ListenerSetupWindowVM()
        {
            // Initialize the properties.
            SelectedSerialPort = "";
            IsIPConnection = false;
            IsSerialConnection = true;
            StatusText = "";

            // Also sets PortToConnect to 8847 through the setter.
            ListenerIPString = "0.0.0.0";

            // Register the command.
            // Executing it again while a connection is in progress, or closing the window, cancels the wait.
            ConnectCommand = new TestListenerConnection(Connect, CancelConnect);
            RefreshConsoleCommPortsCommand = new ActionCommand(RefreshConsoleCommPorts);

            // Add serial ports
            SerialPortCollection = new ObservableCollection<string>();
            // The collection must exist before this call and before any use of CommPort. The
            // refresh also selects the first port found.
            RefreshConsoleCommPorts();

            ConnectFunction = null;
            AsyncConnectFunction = null;

            WindowClosedCommand = new ActionCommand(WindowClosed);
        }

        /// <summary>
        /// Connects to the reference Dxm and closes the window.
        /// </summary>
        /// <param name="listenerSetupWindow">The parent listener setup window.</param>
        private async Task Connect(object listenerSetupWindow)
        {
            // The window closes after the attempt finishes, whether or not it succeeded. Callers
            // read the result from Connected.
            await ConnectionWrapper();

            if (listenerSetupWindow != null && listenerSetupWindow is System.Windows.Window && (listenerSetupWindow as System.Windows.Window).IsVisible)
            {
                // Close the window that generated the callback (a cancelled attempt finds it closed already).
                (listenerSetupWindow as System.Windows.Window).Close();
            }
        }
        /// <summary>
        /// Wraps the connection function in a task so that it does not return until the task is complete.
        /// </summary>
        /// <returns></returns>
        private async Task ConnectionWrapper()
        {
            string prm = string.Empty;
            if (IsIPConnection == true)
            {
                // In IP mode only the address is passed. The port reaches only
                // AsyncConnectFunction.
                prm = AddressToConnect.ToString();
            }
            else if (IsSerialConnection == true)
            {
                prm = CommPort;
            }
            // Connecting is true only while an attempt is running, and WindowClosed reads it.
            Connecting = false;
            _connectCancel = new CancellationTokenSource();
            try
            {
                if (ConnectFunction is not null)
                {
                    Connecting = true;
                    // Runs the blocking connect off the UI thread so the window keeps responding.
                    Connected = await Task.Run(() =>
                    {
                        return ConnectFunction(prm);
                    }).WaitAsync(_connectCancel.Token);
                    Connecting = false;
                }
                else
                {
                    Connecting = true;
                    // When ConnectFunction is null, AsyncConnectFunction must be set, or this throws
                    // NullReferenceException.
                    Connected = await AsyncConnectFunction(prm, PortToConnect).WaitAsync(_connectCancel.Token);
                    Connecting = false;
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled attempt counts as not connected.
                Connected = false;
                Connecting = false;
            }
        }

        // Cancels the wait for the connection in progress.
        private CancellationTokenSource _connectCancel;
        private void CancelConnect()
        {
            _connectCancel?.Cancel();
        }

        /// <summary>
        /// Binded to the window close button command.
        /// </summary>
        public ICommand WindowClosedCommand { get; private set; }
        /// <summary>
        /// Window close handler, to cancel a connection in progress (since there is a potentially blocking timeout)
        /// </summary>
        private void WindowClosed()
        {
            if (Connected == false)
            {
                Connected = false;
            }
            if(Connecting == true)
            {
                // Cancel the socket connection
                (ConnectCommand as TestListenerConnection).CancellationAction?.Invoke();
            }
        }

        /// <summary>
        /// Property that gets if connection is in progress.
        /// </summary>
        private bool Connecting { get; set; }

        /// <summary>
        /// Helper method that clears and re-populates the serial port collection.
        /// </summary>
        private void RefreshConsoleCommPorts()
        {
            SerialPortCollection.Clear();
            // Distinct drops port names that are reported more than once.
            foreach (var portName in SerialPort.GetPortNames().Distinct())
            {
                SerialPortCollection.Add(portName);
            }

            // With no ports found, the previous selection is kept even though it is no longer
            // listed.
            if (SerialPortCollection.Count > 0)
            {
                SelectedSerialPort = SerialPortCollection.First();
            }
        }

        #region PropertyChanged

        /// <summary>
        /// Mark property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary />
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
