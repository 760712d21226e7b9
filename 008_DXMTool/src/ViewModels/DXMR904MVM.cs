/*
 * View model for one DXM device model: it sets the model's capability flags and runs a bootloader
 * upload followed by a reboot watch. The upload command picks a .hex file, stores its path and
 * shows a modal bootload window that uses this object as its DataContext. The window's loaded
 * command runs DoDXMR904mUpload on a worker task. On success it starts a one-second countdown
 * timer and reboots the device. The timer probes the device over TCP during the last minute and
 * closes the window when the device answers. The window's closed command stops the timer. These
 * steps share _currentBootloadFileName, _countDownTime, _blWindowClosed and the UploadingHexFile
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommsLibNetX;
using DXM;
using static DXM.Device;
using DXMTool.TabControlViews;
using DXMXML;
using EnumsNET;
using Microsoft.Win32;
using static DX80_MH.Radio;
using Sentry;
using static CommsLibNetX.Comms;

namespace DXMTool.ViewModels
{
    class DXMR904MVM : DeviceVM
    {
        #region Commands
        public ICommand DXMR904MBootloaderUploadCommand { get; private set; }
        public ICommand DXMR904MBLWindowClosedCMD { get; set; }
        public ICommand DXMR904MBLWindowLoadedCMD { get; set; }
        public ICommand ButtonClickCMD { get; set; }
        public ICommand DXMR904MSendDXMCmd { get; private set; }
        #endregion



        public DXMR904MVM()
        {
            DeviceModelName = "DXMR904M";
            SubTabsUsingRegPanel = new List<string>() { "Local Registers In Use", "Protocol Conversion" };
            // Same baud rate that the direct probe connections below pass to ConfigureCommsWEth.
            SerialConnectionBaudRate = 19200;
            HasDisplay = false;
            SupportsCloudSettings = false;
            SupportsMQTT = false;
            SupportsRebootWithBypass = true;
            HasRTC = false;
            SupportsSDCard = false;

            DXMR904MBootloaderUploadCommand = new ActionCommand(DXMR904MBootloaderUploadCMDImpl);
            DXMR904MBLWindowClosedCMD = new ActionCommand(DXMR904MBLWindowClosedCMDImpl);
            DXMR904MBLWindowLoadedCMD = new ActionCommand(DXMR904MBLWindowLoadedCMDImpl);
            DXMR904MSendDXMCmd = new ActionCommand(DXMR904MSendDXMCmdImpl);
        }

        #region Bootloader BLWindow
        private Window _curBootloadWindow;
        private string _currentBootloadFileName;
        /// <summary>
        /// Seconds left on the countdown shown in the bootload window; it starts at 540 (9:00) and
        /// can be reset to 30 by TimerHandler.
        /// </summary>
        private int _countDownTime;
        private string _dxmR904kTimerText;
        private Timer _currentBLTimer;
        private bool _blWindowClosed;
        /// <summary>
        /// Re-entry guard for TimerHandler: 0 means idle and 1 means a callback is running; it is
        /// only changed through Interlocked.
        /// </summary>
        private int _blTimerBusy;
        private bool _allFinished = false;
        /// <summary>
        /// These three fields are replaced with new instances on every probe in TimerHandler.
        /// </summary>
        private Comms dirComms;
        private DXMProtocol dXMProto;
        private List<ISynchronousComms> sendList;


        public string DXMR904MTimerText
        {
            get { return _dxmR904kTimerText; }
            set { _dxmR904kTimerText = value; NotifyPropertyChanged("DXMR904MTimerText"); }
        }

        public bool AllFinished
        {
            get { return _allFinished; }
            set { _allFinished = value; NotifyPropertyChanged("AllFinished"); }
        }

        /// <summary>
        /// Runs when the bootload window loads: upload, then start the countdown, then reboot.
        /// Being async void, it returns to the window at the first await while the upload continues
        /// on a worker thread.
        /// </summary>
        private async void DXMR904MBLWindowLoadedCMDImpl(object window)
        {
            AllFinished = false;
            _blWindowClosed = false;
            _countDownTime = 540;
            _curBootloadWindow = (Window)window;

            List<string> debugStrs = new List<string>();
            debugStrs.Add("Starting DXMR90-4M Upload");
            // Minutes and zero-padded seconds, e.g. 540 gives "9:00" and 125 gives "2:05".
            DXMR904MTimerText = string.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);
            UploadingFW = true;
            DeviceRebooting = false;

            // DoDXMR904mUpload returns text only on success. An empty string covers validation
            // failure, cancellation, upload failure, or a second call that only cancelled a
            // running upload. In all of those cases the window closes and no reboot or Sentry
            // event follows.
            string uploadResult = await Task.Run(() => DoDXMR904mUpload(_currentBootloadFileName));
            if (string.IsNullOrEmpty(uploadResult))
            {
                UploadingFW = false;
                CloseWindow();
                return;
            }

            // The timer is skipped if the user closed the window during the upload. Otherwise it
            // starts before the reboot so the countdown runs while the device restarts: first tick
            // after 100 ms, then one every 1000 ms.
            if (!_blWindowClosed)
            {
                _currentBLTimer = new Timer(TimerHandler, 1, 100, 1000);
            }

            UploadingFW = false;
            DeviceRebooting = true;

            debugStrs.Add("DXMR90-4M Reboot after Upload");
            await Task.Run(() => RebootDevice());
            debugStrs.Add("DXMR90-4M After Reboot after Upload");

            // Each debug line becomes one Sentry extra keyed by its index. The three lines added
            // on this path give Msg_0, Msg_1 and Msg_2.
            Dictionary<string, string> extras = new Dictionary<string, string>();
            for (int i = 0; i < debugStrs.Count; i++)
            {
                string key = string.Format("Msg_{0}", i);
                extras.Add(key, debugStrs[i]);
            }
            SendSentryEvent("DXMR90xUploadInfo", extras);
        }

        /// <summary>
        /// Runs on a thread-pool thread once per second until DXMR904MBLWindowClosedCMDImpl
        /// disposes the timer, which is the only place the timer is stopped.
        /// </summary>
        private void TimerHandler(Object timerState)
        {
            // Sets the guard from 0 to 1 atomically. A probe with 20 retries can outlast a
            // one-second tick; if the previous callback is still running, this tick returns
            // without decrementing, so the countdown can fall behind real time.
            if (Interlocked.CompareExchange(ref _blTimerBusy, 1, 0) != 0)
            {
                return;
            }
            _countDownTime--;
            DXMR904MTimerText = string.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);

            // Probes only in the last minute, on multiples of five: 55, 50, … 5, 0. For example,
            // 60 decrements to 59 with no probe, and the first probe happens at 55.
            if (_countDownTime < 60)
            {
                if (_countDownTime % 5 == 0)
                {
                    Stopwatch stopWatch = Stopwatch.StartNew();

                    CancellationTokenSource MessageTimeout = new CancellationTokenSource();
                    CancellationToken cancelToken = MessageTimeout.Token;

                    // Each probe opens a fresh TCP connection to the IP address and port held by
                    // the shared DeviceVM.dxmComms, with a per-message timeout and 20 retries.
                    dirComms = new Comms();
                    dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20 /* numRetries */
                        , "COM2"
                        , ConnectionType.TCP, 0, baud: 19200, new List<Int32> { 500 /* delayBetwPorts */ }, Parity.None, cancelToken
                        , ipAddr: DeviceVM.dxmComms.IPAddress, ipPort: DeviceVM.dxmComms.IPPort);

                    dXMProto = new DXMProtocol(dirComms);
                    sendList = new List<ISynchronousComms>();

                    dXMProto.MessageFormat = PacketFormat.ASCII;
                    // A firmware-version request serves as the liveness check. A device that both
                    // accepts the request and answers it is taken as rebooted.
                    dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;
                    sendList.Add(dXMProto);
                    dXMProto.Send(sendList);

                    string TXMsg = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
                    string RXMsg = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";
                    // True only when both TXStatus and RXStatus are Success.
                    if (TXMsg.Contains("Success") && RXMsg.Contains("Success"))
                    {
                        DeviceRebooting = false;
                        AllFinished = true;
                        AddToAppWatcher("Upload DXMR90x boot file", DisplayStatus.Success);
                        string debug = String.Format("Elapsed time: {0}, Result: {1}, CountdownVal: {2}", stopWatch.ElapsedMilliseconds, TXMsg + ";" + RXMsg, _countDownTime);
                        // The timer thread may not touch the window directly, so Close is
                        // marshalled onto the window's dispatcher thread.
                        _curBootloadWindow?.Dispatcher.Invoke(CloseWindow);
                    }
                    else if (_countDownTime <= 0)
                    {
                        // No reply by zero restarts the last 30 seconds, so probes continue every
                        // five seconds (30, 25 … 0) until the device answers or the window closes.
                        // The value therefore never drops below zero.
                        _countDownTime = 30;
                    }
                    string debug1 = String.Format("Elapsed time: {0}, Result: {1}, CountdownVal: {2}", stopWatch.ElapsedMilliseconds, TXMsg + ";" + RXMsg, _countDownTime);
                }
            }
            // Releases the guard so the next tick can run.
            Interlocked.Exchange(ref _blTimerBusy, 0);
        }

        void CloseWindow()
        {
            _curBootloadWindow?.Close();
        }

        /// <summary>
        /// Handles the bootload window closing. The flag stops DXMR904MBLWindowLoadedCMDImpl from
        /// creating a timer if the window closes during the upload.
        /// </summary>
        void DXMR904MBLWindowClosedCMDImpl()
        {
            _blWindowClosed = true;
            if (_currentBLTimer != null)
            {
                // Change(-1, -1) means infinite due time and period, which halts further callbacks
                // before Dispose. Setting the field to null makes a repeat close call skip this
                // block.
                _currentBLTimer.Change(-1, -1);
                _currentBLTimer.Dispose();
                _currentBLTimer = null;
            }
        }

        /// <summary>
        /// Sends the same firmware-version request as TimerHandler, but over a serial connection on
        /// the shared CommPort. It times the exchange and reads RXMessage only when both send and
        /// receive succeed. Exceptions are caught here and do not propagate to the command caller.
        /// </summary>
        private void DXMR904MSendDXMCmdImpl(object mainWindow)
        {
            try
            {
                Stopwatch stopWatch = Stopwatch.StartNew();
                CancellationTokenSource MessageTimeout = new CancellationTokenSource();
                CancellationToken cancelToken = MessageTimeout.Token;

                Comms dirComms = new Comms();
                dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20 /* numRetries */
                    , DeviceVM.dxmComms.CommPort
                    , ConnectionType.Serial, 0, baud: 19200, new List<Int32> { 500 /* delayBetwPorts */ }, Parity.None, cancelToken
                    , ipAddr: DeviceVM.dxmComms.IPAddress, ipPort: DeviceVM.dxmComms.IPPort);

                DXMProtocol dXMProto = new DXMProtocol(dirComms);
                List<ISynchronousComms> sendList = new List<ISynchronousComms>();

                dXMProto.MessageFormat = PacketFormat.ASCII;
                dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;
                sendList.Add(dXMProto);
                dXMProto.Send(sendList);

                stopWatch.Stop();
                long elapsedTime = stopWatch.ElapsedMilliseconds;

                string TXMsg = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
                string RXMsg = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";



                string debug = String.Format("Elapsed time: {0}, Result: {1}", elapsedTime, TXMsg + ";" + RXMsg);

                if (dXMProto.TXStatus == Comms.Errors.Success)
                {
                    if (dXMProto.RXStatus == Comms.Errors.Success)
                    {
                        var str = dXMProto.RXMessage;
                    }
                }
            }
            catch (System.Exception ex)
            {
                string exceptionMsg = ex.Message;
            }
        }

        #endregion


        /// <summary>
        /// Starts a bootloader upload. If the file dialog is cancelled nothing happens. Otherwise
        /// the chosen path is stored for the window's loaded handler to read, and the modal window
        /// is shown. ShowDialog blocks here until that window closes.
        /// </summary>
        private void DXMR904MBootloaderUploadCMDImpl(object mainWindow)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                DefaultExt = "*.hex",
                Filter = "Hex file (*.hex)|*.hex",
                Title = "Upload boot hex file"
            };
            bool? result = openFileDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    _currentBootloadFileName = openFileDialog.FileName;
                    DXMR904M_Bootload frmDXMR904MBootLoader = new DXMR904M_Bootload();
                    frmDXMR904MBootLoader.DataContext = this;
                    frmDXMR904MBootLoader.ShowDialog();
                }
                catch (System.Exception excSetting)
                {
                    string dummy = excSetting.Message;
                }
            }
        }

        /// <summary>
        /// Validates the file name against the device's firmware part number and uploads the file.
        /// It returns the success message only when the upload succeeds and an empty string on
        /// every other path. Calling it while an upload is running cancels that upload instead of
        /// starting another one.
        /// </summary>
        private async Task<string> DoDXMR904mUpload(string fileName)
        {
            string returnString = "";
            if (UploadingHexFile)
            {
                if (_AppwideTokenSource != null)
                {
                    _AppwideTokenSource.Cancel();
                }
                // The running upload resets the flag and the button when it ends.
                return returnString;
            }
            else
            {
                UploadingHexFile = true;
                BootloaderUploadButtonText = CancelVerbiage;
                FirmwareFileName = Path.GetFileName(fileName);
                // The limit applies to the name with its extension, e.g. "1E2405AB.hex" is 12
                // characters; names of 30 or more are rejected.
                if (Path.GetFileName(fileName).Length >= 30)
                {
                    MessageBox.Show("File name must be less than 30 characters including the extention.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (!Path.GetFileName(fileName).LegalCharacters(DXMConfigUtilities.CharactersToCheck.FileNameAndExtension))
                {
                    MessageBox.Show("Selected file name contains illegal characters.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    _AppwideTokenSource = new CancellationTokenSource();
                    CancellationToken cancelToken = _AppwideTokenSource.Token;

                    // From the returned tuple, Item3 is used as the firmware version, Item4 as the
                    // part-number string and Item5 as whether the read succeeded.
                    var firmwareInfo = await Task.Run(() => _mainDevice.GetSerialModelFirmwareVersionAndPN(cancelToken));

                    DeviceFirmwareFileVersion = firmwareInfo.Item3.ToString();
                    DeviceFirmwarePN = firmwareInfo.Item4;

                    int currentDevicePN = 0;
                    int newFilePN = 0;
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
                    // Example: "1E2405AB" passes. Its first five characters parse as hex 1E240 =
                    // 123456, character 5 is the digit '5', and 'A' and 'B' are alphanumeric. It
                    // matches a device whose part-number characters 2–7 read 123456 in decimal.
                    // Because && short-circuits, a failed earlier test leaves the part numbers at
                    // 0.
                    bool validFileNameFormat = (fileNameWithoutExtension.Length == 8)
                                                    && firmwareInfo.Item4.Length >= 8
                                                    && Int32.TryParse(firmwareInfo.Item4.Substring(2, 6), out currentDevicePN)
                                                    && Int32.TryParse(fileNameWithoutExtension.Substring(0, 5), NumberStyles.HexNumber, null, out newFilePN)
                                                    && Char.IsDigit(fileNameWithoutExtension[5])
                                                    && Char.IsLetterOrDigit(fileNameWithoutExtension[6])
                                                    && Char.IsLetterOrDigit(fileNameWithoutExtension[7]);
                    bool correctPN = currentDevicePN == newFilePN;
                    FirmwareFilePN = newFilePN.ToString();
                    if (validFileNameFormat)
                    {
                        // Major version is the digit at position 5, and the last two characters
                        // are each base-36 decoded. If Base36.Decode uses the usual
                        // digits-then-letters order, "1E2405AB" gives "5.10.11".
                        FirmwareFileVersion = $"{fileNameWithoutExtension[5]}.{Base36.Decode(fileNameWithoutExtension[6].ToString())}.{Base36.Decode(fileNameWithoutExtension[7].ToString())}";
                    }

                    // Checks run in this order: name format, part-number match (only when
                    // EnableVersionCheck is set), firmware read success, then cancellation. Only
                    // the first failing check is reported.
                    if (!validFileNameFormat)
                    {
                        MessageBox.Show("Invalid file name. The selected file should have an eight-character name consisting of six hexadecimal values followed by two alphanumeric characters.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else if (EnableVersionCheck && !correctPN)
                    {
                        MessageBox.Show(string.Format("Firmware part number mismatch. The selected file has FW part number {0}, while the DXM has FW part number {1}.", newFilePN, currentDevicePN), "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else if (!firmwareInfo.Item5)
                    {
                        MessageBox.Show("Failed to read current firmware info from DXM before uploading.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else if (cancelToken.IsCancellationRequested)
                    {
                        AddToAppWatcher("Bootfile upload cancelled", DisplayStatus.Error);
                    }
                    else
                    {
                        string result = string.Empty;
                        DisplayStatus finalstatus = DisplayStatus.Error;
                        FileSystemResult uploadResult;

                        try
                        {
                            // Keeps the device connection open for the whole upload. It is set
                            // back to false after the result is reported, including after an
                            // exception.
                            dxmComms.PersistentComms = true;
                            _lastBootloaderFile = fileName;
                            SetupDeterminateProgBar();
                            // The upload runs on a worker task with the shared cancel token, so a
                            // second call to this method can cancel it. Progress goes to the
                            // determinate progress bar set up just before.
                            uploadResult = await Task.Run(() => _mainDevice.GenericFileUpload(fileName, Path.GetFileName(fileName), "", cancelToken, IntProgBarUpdater));

                            CleanupDeterminateProgBar();
                            if (uploadResult == FileSystemResult.Success)
                            {
                                result = @"Upload bootloader file success.";
                                finalstatus = DisplayStatus.Success;
                                returnString = result;
                            }
                            else if (uploadResult == FileSystemResult.FailInvalidFileLength)
                            { result = "Failure: Selected bootloader file is empty."; }
                            else if (uploadResult == FileSystemResult.FailDeviceLocked)
                            { result = "Device locked."; }
                            else
                            {
                                result = "Upload bootloader file failure.";
                                SendSentryEvent("Failed to upload bootloader file", new Dictionary<string, string> { { "ExcDetails", "Minor error uploading bootloader file to device." } });
                            }
                        }
                        catch (Exception ex)
                        {
                            SendSentryException(ex,
                                new Dictionary<string, string> { { "ExcDetails", "Major error uploading bootloader file to device." } });
                            result = "Settings - Upload bootloader file. Exception occured: " + ex.Message;
                        }
                        _AppwideTokenSource.Dispose();
                        AddToAppWatcher(result, finalstatus);
                        dxmComms.PersistentComms = false;
                    }
                }
            }
            // Reached on every path of the upload, including validation failures and cancel, so
            // the button text and the busy flag always reset.
            UploadingHexFile = false;
            BootloaderUploadButtonText = "Upload bootloader file";
            return returnString;
        }

        /// <summary>
        /// Prepares the shared view model state when this model is selected. It sets the device
        /// type and register collections, opens the Config tab only on first selection, clears the
        /// IO-board list, forces a TCP connection without VPN, and replaces an all-zero IP string
        /// with a default address.
        /// </summary>
        public override void SetAsSelectedDeviceModel(bool firstSelection = false)
        {
            BaseVM.ConfigFile.CurrentDeviceType = FirmwareNotification.DXMPrefix.DXMR904M;
            SetUpRegisterCollections();
            if (firstSelection)
            {
                MainTabIndex = (int)MainTabPages.Config;
            }
            SupportedIOBoards = [];
            CurrentConnectionType = ConnectionType.TCP;
            VPNChecked = false;
            if (IPConnectionString == "0.0.0.0")
            {
                IPConnectionString = "192.168.0.1";
            }
        }

    }
}
