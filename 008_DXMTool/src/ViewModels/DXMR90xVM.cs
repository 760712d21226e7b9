/*
 * Uploads a boot hex file to a DXMR90x device and then waits for the device to answer again after
 * it reboots. The upload command shows a file dialog, stores the chosen path and opens a modal
 * bootload window bound to this view model. That window's loaded command runs DoDXM90xUpload off
 * the UI thread and, on success, starts a one-second timer and calls RebootDevice. The timer
 * counts down the displayed time and, in the last minute, sends a firmware-version request every
 * five seconds; a reply marks the job finished and closes the window. The window-closed command
 * stops and disposes the timer; _currentBootloadFileName, _curBootloadWindow, _countDownTime and
 * _timerBusy carry state between these steps.
 */
using CommsLibNetX;
using static DX80_MH.Radio;
using static DXM.Device;
using DXMTool.TabControlViews;
using DXMTool.ViewModels;
using DXMXML;
using Microsoft.Win32;
using Sentry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Schema;

namespace DXMTool.ViewModels
{
    class DXMR90xVM : DeviceVM
    {
        /// <summary>
        /// Set by the loaded command; the timer closes it through its dispatcher once the device
        /// replies.
        /// </summary>
        System.Windows.Window _curBootloadWindow;
        private string _currentBootloadFileName;
        /// <summary>
        /// Seconds left on the displayed countdown: it starts at 540 and loses one per timer tick,
        /// and it is reset to 30 if the count reaches 0 without a reply.
        /// </summary>
        private int _countDownTime;
        private string _dxm90xTimerText;
        /// <summary>
        /// Created only after a successful upload while the window is still open; the closed
        /// command stops and disposes it.
        /// </summary>
        private System.Threading.Timer _currentBLTimer;
        private bool _allFinished;
        /// <summary>
        /// Set by the closed command so that the loaded handler does not start a timer for a window
        /// that is already gone.
        /// </summary>
        private bool _blWindowClosed;
        /// <summary>
        /// Holds 0 or 1 and is swapped with Interlocked, so a tick that fires while the previous
        /// tick is still sending is skipped instead of running alongside it.
        /// </summary>
        private int _timerBusy;

        /// <summary>
        /// These three are rebuilt on each poll in TimerHandler; the field values are replaced
        /// every time.
        /// </summary>
        private Comms dirComms;                           // directional Comms
        private DXMProtocol dXMProto;
        private List<ISynchronousComms> sendList;

        public ICommand DXM90xHexFileUploadCommand
        {
            get;
            private set;
        }

        public ICommand DXM90xBLWindowClosedCMD
        {
            get;
            set;
        }

        public ICommand DXM90xBLWindowLoadedCMD
        {
            get;
            set;
        }

        public ICommand ButtonClickCMD
        {
            get;
            set;
        }

        public ICommand DXM90xSendDXMCmd
        {
            get;
            private set;
        }
        public ICommand DXM90xBootloaderUploadCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Bound to the bootload window and set in minutes:seconds form, e.g. 540 seconds shows
        /// "9:00".
        /// </summary>
        public string DXM90xTimerText
        {
            get
            {
                return _dxm90xTimerText;
            }

            set
            {
                _dxm90xTimerText = value;
                NotifyPropertyChanged("DXM90xTimerText");
            }
        }

        public bool AllFinished
        {
            get
            {
                return _allFinished;
            }

            set
            {
                _allFinished = value;
                NotifyPropertyChanged("AllFinished");
            }
        }

        /// <summary>
        /// Sets the DXMR90x capability flags and the serial baud rate, and wires each command to
        /// its handler.
        /// </summary>
        public DXMR90xVM()
        {
            DeviceModelName = "DXMR90x";

            SubTabsUsingRegPanel = new List<string> { "Local Registers In Use",
                    "Protocol Conversion"
            };

            SerialConnectionBaudRate = 115200;   
            HasDisplay = false;
            SupportsCloudSettings = true;
            SupportsMQTT = false;
            SupportsRebootWithBypass = true;
            SupportsSDCard = false;

            DXM90xBootloaderUploadCommand = new ActionCommand(DXM90xBootloaderUploadCMDImpl);
            // The boot hex file upload is the same job as the bootloader upload: it opens the bootload window.
            DXM90xHexFileUploadCommand = DXM90xBootloaderUploadCommand;
            DXM90xBLWindowClosedCMD = new ActionCommand(DXM90xBLWindowClosedCMDImpl);
            DXM90xBLWindowLoadedCMD = new ActionCommand(DXM90xBLWindowLoadedCMDImpl);
            DXM90xSendDXMCmd = new ActionCommand(DXM90xSendDXMCmdImpl);
        }


        /// <summary>
        /// Runs when the bootload window loads, with that window as the argument: it uploads the
        /// stored file, starts the countdown poller and waits for the reboot, then sends the
        /// collected debug messages to Sentry.
        /// </summary>
        private async void DXM90xBLWindowLoadedCMDImpl(object window)
        {
            AllFinished = false;
            _blWindowClosed = false;
            _countDownTime = 540;
            _curBootloadWindow = (Window)window;
            List<string> debugStrs = new List<string>();

            debugStrs.Add("Starting DXMR90x Upload");

            // 540 / 60 = 9 and 540 % 60 = 0, which D2 pads to "00", so the text starts as "9:00".
            DXM90xTimerText = string.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);
            UploadingFW = true;
            DeviceRebooting = false;
            // DoDXM90xUpload returns the name of the FileSystemResult, or an empty string when the
            // file was rejected or the call cancelled, so any value but "Success" ends the handler
            // here.
            string result = await Task.Run(() => DoDXM90xUpload(_currentBootloadFileName));

            if (result != FileSystemResult.Success.ToString())
            {
                UploadingFW = false;
                AllFinished = true;
                return;
            }

            object timerState = 1;
            // If the user closed the window during the upload, no timer is started and nothing
            // will close the window later.
            if (!_blWindowClosed)
            {
                // First tick after 100 ms, then one tick every 1000 ms.
                _currentBLTimer = new System.Threading.Timer(TimerHandler, timerState, 100, 1000);
            }

            //Update flags and	start reboot poller
            UploadingFW = false;
            // Stays true until a timer poll gets a reply from the device.
            DeviceRebooting = true;

            debugStrs.Add("DXMR90x Reboot after Upload");

            //Poll for the comeback of the DUT. We need to know when it gets back so we can re-enable buttons, update status.
            bool rebootResult = await Task.Run(() => RebootDevice());

            debugStrs.Add("DXMR90x After Reboot after Upload");

            // Turns the debug list into Sentry extras keyed by position, e.g. three messages
            // become Msg_0, Msg_1 and Msg_2.
            Dictionary<string, string> extras = new Dictionary<string, string>();
            for (int i = 0; i < debugStrs.Count; i++)
            {
                string key = string.Format("Msg_{0}", i);
                extras.Add(key, debugStrs[i]);
            }

            SendSentryEvent("DXMR90xUploadInfo", extras, SentryLevel.Info);
        }


        /// <summary>
        /// Timer callback on a thread-pool thread; it ignores its state argument and works only on
        /// the fields.
        /// </summary>
        private void TimerHandler(Object timerstate)
        {
            // Exchange returns the old value, so a result of 1 means another tick is still running
            // and this tick does nothing.
            if (Interlocked.Exchange(ref _timerBusy, 1) == 1)
            {
                return;
            }
            _countDownTime--;
            DXM90xTimerText = string.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);

            // Polls only in the last minute and every fifth second: at 55, 50, and so on down to
            // 0.
            if (_countDownTime < 60 && _countDownTime % 5 == 0)
            {
                var sw2 = Stopwatch.StartNew();

                CancellationTokenSource _AppwideTokenSource = new CancellationTokenSource();
                CancellationToken ct = _AppwideTokenSource.Token;

                dirComms = new Comms();                           // Directional Comms            
                // Each poll opens a new TCP connection to the address and port that dxmComms
                // currently holds and sends one ASCII firmware-version request.
                dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20, "COM2", Comms.ConnectionType.TCP, 0, 19200, new List<int> { 500 }, Parity.None, ct, dxmComms.IPAddress, dxmComms.IPPort);
                dXMProto = new DXMProtocol(dirComms);
                sendList = new List<ISynchronousComms>();
                //Common info
                dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
                dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;
                sendList.Add(dXMProto);
                dXMProto.Send(sendList);
                string statsMsg = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
                string statsMsg2 = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";

                // The device counts as back only when both the send and the receive succeed.
                if (statsMsg.Contains("Success") && statsMsg2.Contains("Success"))
                {
                    DeviceRebooting = false;
                    AllFinished = true;
                    AddToAppWatcher("Upload DXMR90x boot file", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                    var dummy2 = string.Format("Elapsed time: {0}, Result: {1}, CountdownVal: {2}", sw2.ElapsedMilliseconds, statsMsg + ";" + statsMsg2, _countDownTime);
                    // The callback is not on the UI thread, so the close is marshalled through the
                    // window's dispatcher.
                    _curBootloadWindow?.Dispatcher.Invoke(CloseWindow);
                }
                else if(_countDownTime <= 0)
                {
                    // With no reply at 0, the count goes back to 30, which shows "0:30" and polls
                    // again at 25, 20 and on down to 0, repeating until a reply arrives or the
                    // window closes.
                    _countDownTime = 30;
                }

                var dummy = string.Format("Elapsed time: {0}, Result: {1}, CountdownVal: {2}", sw2.ElapsedMilliseconds, statsMsg + ";" + statsMsg2, _countDownTime);
            }
            // Releases the busy flag so the next tick can run.
            Interlocked.Exchange(ref _timerBusy, 0);
        }

        private void CloseWindow()
        {
            _curBootloadWindow?.Close();
        }
        /// <summary>
        /// Change(-1, -1) stops further callbacks before the timer is disposed; clearing the field
        /// makes a second close do nothing.
        /// </summary>
        private void DXM90xBLWindowClosedCMDImpl()
        {
            _blWindowClosed = true;
            if (_currentBLTimer != null)
            {
                _currentBLTimer.Change(-1, -1);
                _currentBLTimer.Dispose();
                _currentBLTimer = null;
            }
        }

        /// <summary>
        /// Marks DXMR90x as the current device type, rebuilds the register collections and sets the
        /// connection to TCP over VPN with VPN unchecked.
        /// </summary>
        public override void SetAsSelectedDeviceModel(bool firstSelection = false)
        {
            BaseVM.ConfigFile.CurrentDeviceType = FirmwareNotification.DXMPrefix.DXMR90x;
            SetUpRegisterCollections();

            //Set the main tab to the page with the selected tab in it.
            if (firstSelection == true)
            {
                MainTabIndex = (int)MainTabPages.Config;
            }

            SupportedIOBoards = new List<MHRadioType>();
            BaseVM.CurrentConnectionType = Comms.ConnectionType.TCPOverVPN;
            BaseVM.VPNChecked = false;
            // An address of all zeros is treated as unset and is replaced by a default address.
            if (BaseVM.IPConnectionString == "0.0.0.0")
            {
                BaseVM.IPConnectionString = "192.168.0.1";
            }
        }

        /// <summary>
        /// Sends one ASCII firmware-version request over a new TCP connection, as the timer poll
        /// does, and times it; any exception is caught here, so the command never throws back into
        /// the UI.
        /// </summary>
        private void DXM90xSendDXMCmdImpl(object mainWindow)
        {
            try
            {
                var sw2 = Stopwatch.StartNew();

                CancellationTokenSource _AppwideTokenSource = new CancellationTokenSource();
                CancellationToken ct = _AppwideTokenSource.Token;

                Comms dirComms = new Comms();                           // Directional Comms            
                dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20, "COM2", Comms.ConnectionType.TCP, 0, 19200, new List<int> { 500 }, Parity.None, ct, dxmComms.IPAddress, dxmComms.IPPort);
                DXMProtocol dXMProto = new DXMProtocol(dirComms);
                List<ISynchronousComms> sendList = new List<ISynchronousComms>();
                //Common info
                dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
                dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;
                sendList.Add(dXMProto);
                dXMProto.Send(sendList);
                long a2 = sw2.ElapsedMilliseconds;
                sw2.Stop();
                string statsMsg = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
                string statsMsg2 = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";
                var dummy = string.Format("Elapsed time: {0}, Result: {1}", a2, statsMsg + ";" + statsMsg2);

                if (dXMProto.TXStatus == Comms.Errors.Success && dXMProto.RXStatus == Comms.Errors.Success)
                {
                    // The response bytes are copied out only when both directions succeeded.
                    byte[] respData = dXMProto.RXMessageBin.ToArray();
                }
            }
            catch (Exception ex)
            {
                var dummy = ex.Message;
            }
        }
        /// <summary>
        /// The file path must be stored before the window opens, because the window's loaded
        /// command reads _currentBootloadFileName; ShowDialog blocks until the window closes.
        /// </summary>
        private void DXM90xBootloaderUploadCMDImpl(object mainWindow)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = "*.hex";
            openFileDialog.Filter = "Hex file (*.hex)|*.hex";
            openFileDialog.Title = "Upload boot hex file";
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    _currentBootloadFileName = openFileDialog.FileName;

                    DXMR90x_Bootload Bootload_window = new DXMR90x_Bootload();
                    // With this view model as its DataContext, the window's loaded and closed
                    // commands and its timer text bind to this instance.
                    Bootload_window.DataContext = this;
                    Bootload_window.ShowDialog();
                }
                catch (Exception ex)
                {
                    var dummy = ex.Message;
                }
            }
        }


        /// <summary>
        /// Acts as a toggle: while UploadingHexFile is set, a call only cancels the running upload.
        /// Otherwise it checks the file name and the device's part number, uploads the file, and
        /// returns the result name, or an empty string for any rejection or cancellation.
        /// </summary>
        private async Task<string> DoDXM90xUpload(string fileName) // For DXMR90x
        {
            string retval = "";

            if (UploadingHexFile == true)
            {
                //Trigger cancellation handling.
                if (_AppwideTokenSource != null) //If the tokensource was never initialized, don't try to cancel anything.
                {
                    // The token source exists only once an earlier call got past the name checks,
                    // hence the null test.
                    _AppwideTokenSource.Cancel();
                }
            }
            else
            {
                UploadingHexFile = true;
                BootloaderUploadButtonText = CancelVerbiage;

                FirmwareFileName = Path.GetFileName(fileName);
                // The limit counts the extension, so a 29-character name such as
                // "abcdefghijklmnopqrstuvwxy.hex" passes and a 30-character name fails.
                if (Path.GetFileName(fileName).Length >= 30)
                {
                    MessageBox.Show("File name must be less than 30 characters including the extention.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    if (DXMConfigUtilities.LegalCharacters(Path.GetFileName(fileName), DXMConfigUtilities.CharactersToCheck.FirmwareTransfer) == false)
                    {
                        MessageBox.Show("Selected file name contains illegal characters.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        // A fresh token source for each upload; a second call to this method
                        // cancels it.
                        _AppwideTokenSource = new CancellationTokenSource();
                        CancellationToken token = _AppwideTokenSource.Token;

                        //We can't do anything with the device if we can't get this info.
                        Tuple<string, string, Version, string, bool> DataFromDevice = await Task.Run(() => _mainDevice.GetSerialModelFirmwareVersionAndPN(token, null));

                        // Item3 holds the device's firmware version, Item4 its part-number string,
                        // and Item5 whether the read succeeded.
                        DeviceFirmwareFileVersion = DataFromDevice.Item3.ToString();
                        DeviceFirmwarePN = DataFromDevice.Item4;

                        //Verify device FW PN
                        int DevicePN = 0;
                        int PNSelectedFile = 0;
                        string FileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
                        // The name must be exactly eight characters: five hex characters that must
                        // equal the six decimal digits starting at index 2 of the device part
                        // number, then a digit and two letters or digits. For example, "1234561B"
                        // gives 0x12345 = 74565, which matches a device string whose characters 2
                        // to 7 are "074565".
                        bool isValidFileName = FileNameWithoutExtension.Length == 8 && DataFromDevice.Item4.Length >= 8 && int.TryParse(DataFromDevice.Item4.Substring(2, 6), out DevicePN) &&
                            int.TryParse(FileNameWithoutExtension.Substring(0, 5), NumberStyles.HexNumber, null, out PNSelectedFile) &&
                            Char.IsDigit(FileNameWithoutExtension[5]) && char.IsLetterOrDigit(FileNameWithoutExtension[6]) && char.IsLetterOrDigit(FileNameWithoutExtension[7]);
                        bool PNsMatch = DevicePN == PNSelectedFile;

                        // Set whether or not the name is valid; after a failed parse it is "0".
                        FirmwareFilePN = PNSelectedFile.ToString();
                        if (isValidFileName)
                        {
                            // The version is the sixth character followed by the Base36 decodes of
                            // the seventh and eighth characters.
                            FirmwareFileVersion = string.Format("{0}.{1}.{2}", FileNameWithoutExtension[5], Base36.Decode(FileNameWithoutExtension[6].ToString()), Base36.Decode(FileNameWithoutExtension[7].ToString()));
                        }
                        // The checks run in a fixed order: file name format, then part number
                        // (only when EnableVersionCheck is on), then the success flag of the
                        // device read.
                        if (isValidFileName == false)
                        {
                            MessageBox.Show("Invalid file name. The selected file should have an eight-character name consisting of six hexadecimal values followed by two alphanumeric characters.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else if (EnableVersionCheck == true && PNsMatch == false)
                        {
                            MessageBox.Show(string.Format("Firmware part number mismatch. The selected file has FW part number {0}, while the DXM has FW part number {1}.", PNSelectedFile, DevicePN), "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else if (DataFromDevice.Item5 == false) // Read Success
                        {
                            MessageBox.Show("Failed to read current firmware info from DXM before uploading.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            // A cancel that arrived while the device info was being read stops the
                            // job before any file is sent.
                            if (token.IsCancellationRequested == true)
                            {
                                AddToAppWatcher("Bootfile upload cancelled", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                            }
                            else
                            {
                                string message = string.Empty;
                                DisplayStatus finalstatus = DisplayStatus.Error;

                                FileSystemResult result = FileSystemResult.FailDeviceLocked;

                                try
                                {
                                    // Keeps the connection open for the whole transfer; it is set
                                    // back to false after the result is reported.
                                    dxmComms.PersistentComms = true;
                                    _lastBootloaderFile = fileName;

                                    SetupDeterminateProgBar();
                                    // The upload reports its progress through IntProgBarUpdater,
                                    // which drives the determinate progress bar set up just
                                    // before.
                                    result = await Task.Run(() => _mainDevice.GenericFileUpload(fileName, Path.GetFileName(fileName), "", token, IntProgBarUpdater));
                                    retval = result.ToString();
                                    CleanupDeterminateProgBar();

                                    // Each known result gets its own message; any other failure is
                                    // also sent to Sentry as an info event.
                                    if (result == FileSystemResult.Success)   //upload OK
                                    {
                                        message = "Upload bootloader file success.";
                                        finalstatus = DisplayStatus.Success;
                                    }
                                    else if (result == FileSystemResult.FailInvalidFileLength)
                                    {
                                        message = "Failure: Selected bootloader file is empty.";
                                    }
                                    else if (result == FileSystemResult.FailDeviceLocked)
                                    {
                                        message = "Device locked.";
                                    }
                                    else //upload BAD
                                    {
                                        message = "Upload bootloader file failure.";
                                        Dictionary<string, string> extras = new Dictionary<string, string>()
                                        {
                                            { "ExcDetails", "Minor error uploading bootloader file to device." }
                                        };
                                        SendSentryEvent("Failed to upload bootloader file", extras, SentryLevel.Info);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Dictionary<string, string> extras = new Dictionary<string, string>()
                                        {
                                            { "ExcDetails", "Major error uploading bootloader file to device." }
                                        };
                                    SendSentryException(ex, extras);
                                    message = "Settings - Upload bootloader file. Exception occured: " + ex.Message;
                                }

                                //cleanup
                                _AppwideTokenSource.Dispose();

                                // Reports the final message with an error status unless the upload
                                // succeeded.
                                AddToAppWatcher(message, finalstatus, AppwatcherDisplay.ShowOnMain);
                                dxmComms.PersistentComms = false;
                            }
                        }
                    }
                }

            }

            // Runs on every path, including rejection and cancellation, so the next call starts a
            // new upload instead of cancelling.
            UploadingHexFile = false;
            BootloaderUploadButtonText = "Upload bootloader file";

            return retval;
        }
    }
}
