/*
 * View model for the DXMR904K device that sets its capability flags and drives its boot hex file
 * upload. The upload command picks a file and shows the bootload window modally, with this object
 * as its data context. The window's loaded command runs the checked upload on a pool task and, on
 * success, starts a one-second countdown timer and reboots the device. In the last minute of the
 * countdown the timer asks the device for its firmware version every five seconds, and the first
 * reply that succeeds both ways closes the window. The closed command then stops the timer and
 * clears the window field that these steps share.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using DX80_MH;
using static DXM.Device;
using DXMTool.TabControlViews;
using DXMXML;
using System.IO;
using System.Windows.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using Sentry;
using System.Globalization;
using CommsLibNetX;
using System.Threading;
using static EnumsNET.Enums;

namespace DXMTool.ViewModels
{
    /// <summary>
    /// Fixed model capabilities are set in the constructor, and SetAsSelectedDeviceModel applies
    /// the connection settings when this model is chosen.
    /// </summary>
    internal class DXMR904KVM : DeviceVM
    {
        public System.Windows.Input.ICommand DXM90xHexFileUploadCommand { get; private set; }
        public System.Windows.Input.ICommand DXMR904KBLWindowClosedCMD { get; set; }
        public System.Windows.Input.ICommand DXMR904KBLWindowLoadedCMD { get; set; }
        public System.Windows.Input.ICommand ButtonClickCMD { get; set; }
        public System.Windows.Input.ICommand DXMR904KSendDXMCmd { get; private set; }

        /// <summary>
        /// Set by the loaded command and cleared by the closed command, so the timer and
        /// CloseWindow check it for null because either may run after the window is gone.
        /// </summary>
        private Window _curBootloadWindow;
        /// <summary>
        /// The path chosen in the file dialog, which the loaded command reads once the window has
        /// opened.
        /// </summary>
        private string _currentBootloadFileName;
        /// <summary>
        /// Seconds left in the reboot countdown. It starts at 540, shown as 9:00, and only the
        /// timer callback counts it down.
        /// </summary>
        int _countDownTime = 0;
        private string _dxmR904kTimerText;
        /// <summary>
        /// Ticks once a second on a thread-pool thread, not on the UI thread.
        /// </summary>
        private System.Threading.Timer _currentBLTimer;
        private bool _allFinished;
        /// <summary>
        /// 1 while a timer callback is running and 0 otherwise, swapped with Interlocked so that an
        /// overlapping tick exits at once.
        /// </summary>
        private int _timerBusy;

        /// <summary>
        /// These three are rebuilt by each poll in TimerHandler.
        /// </summary>
        private Comms dirComms;
        private DXMProtocol dXMProto;
        List<ISynchronousComms> sendList;

        public System.Windows.Input.ICommand DXMR904KBootloaderUploadCommand { get; private set; }

        /// <summary>
        /// Countdown shown as minutes and two-digit seconds, so for example 125 gives "2:05".
        /// </summary>
        public string DXMR904kTimerText
        {
            get => _dxmR904kTimerText;
            set
            {
                _dxmR904kTimerText = value;
                NotifyPropertyChanged("DXMR904kTimerText");
            }
        }

        public bool AllFinished
        {
            get => this._allFinished;
            set
            {
                this._allFinished = value;
                NotifyPropertyChanged("AllFinished");
            }
        }

        public DXMR904KVM()
        {
            DeviceModelName = "DXMR904K";
            SubTabsUsingRegPanel = new List<String> { "Local Registers In Use", "Protocol Conversion" };
            SerialConnectionBaudRate = 115200;
            HasDisplay = false;
            SupportsCloudSettings = true;
            SupportsMQTT = false;
            SupportsRebootWithBypass = true;
            HasRTC = false;
            SupportsSDCard = false;
            DXMR904KBootloaderUploadCommand = new ActionCommand(DXMR904KBootloaderUploadCMDImpl);
            // The boot hex file upload is the same job as the bootloader upload: it opens the bootload window.
            DXM90xHexFileUploadCommand = DXMR904KBootloaderUploadCommand;
            DXMR904KBLWindowClosedCMD = new ActionCommand(DXMR904KBLWindowClosedCMDImpl);
            DXMR904KBLWindowLoadedCMD = new ActionCommand(DXMR904KBLWindowLoadedCMDImpl);
            DXMR904KSendDXMCmd = new ActionCommand(DXMR904KSendDXMCmdImpl);
        }

        /// <summary>
        /// Runs when the bootload window reports that it has loaded, with the window passed in. An
        /// empty upload result means the upload was refused, failed or was cancelled, so the window
        /// closes without a reboot.
        /// </summary>
        private async void DXMR904KBLWindowLoadedCMDImpl(object window)
        {
            AllFinished = false;
            this._countDownTime = 540;
            _curBootloadWindow = (Window)window;
            List<string> debugStrs = new List<string>();
            debugStrs.Add("Starting DXMR90x Upload");
            DXMR904kTimerText = String.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);

            UploadingFW = true;
            DeviceRebooting = false;
            // Task.Run unwraps the async upload, so this line waits for the whole upload,
            // including its message boxes and progress bar.
            string uploadResult = await Task.Run(() => DoDXMR904kUpload(_currentBootloadFileName));
            if (string.IsNullOrEmpty(uploadResult))
            {
                UploadingFW = false;
                CloseWindow();
                return;
            }

            Object state = 1;
            // The timer starts only if the window is still open. Its first tick comes after 100 ms
            // and then every 1000 ms, and it starts before the reboot so the countdown runs while
            // the device restarts.
            if (_curBootloadWindow != null)
            {
                _currentBLTimer = new System.Threading.Timer(TimerHandler, state, 100, 1000);
            }
            UploadingFW = false;
            DeviceRebooting = true;
            debugStrs.Add("DXMR90x Reboot after Upload");
            await Task.Run(() => RebootDevice());
            debugStrs.Add("DXMR90x After Reboot after Upload");

            // The collected steps are sent as one Sentry info event, keyed Msg_0, Msg_1 and Msg_2
            // in the order they were added.
            Dictionary<string, string> context = new Dictionary<string, string>();
            for (Int32 i = 0; i < debugStrs.Count; ++i)
            {
                var key = string.Format("Msg_{0}", i);
                context.Add(key, debugStrs[i]);
            }

            BaseVM.SendSentryEvent("DXMR90xUploadInfo", context, SentryLevel.Info);
        }

        /// <summary>
        /// Each tick counts down one second. When the count is below 60 and a multiple of 5 (55,
        /// 50, ... 0), the tick asks the device for its firmware version. Starting at 540, the
        /// first poll comes at 55, after at least 485 ticks.
        /// </summary>
        private void TimerHandler(Object timerstate)
        {
            // A tick that finds another one still running returns without counting down, because a
            // poll blocks until the reply arrives or times out.
            if (Interlocked.Exchange(ref _timerBusy, 1) == 1)
            {
                return;
            }
            _countDownTime--;
            DXMR904kTimerText = String.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);
            if (_countDownTime < 60 && (_countDownTime % 5) == 0)
            {
                Stopwatch sw = Stopwatch.StartNew();

                CancellationTokenSource _AppwideTokenSource = new CancellationTokenSource();
                CancellationToken token = _AppwideTokenSource.Token;

                // Each poll opens a new TCP connection to the address and port held by
                // BaseVM.dxmComms and sends one GetFWVers request in ASCII. Send returns after the
                // exchange, and both TXStatus and RXStatus must be Success.
                dirComms = new Comms();
                dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20, "COM2",
                Comms.ConnectionType.TCP, 0, 19200, new List<int> { 500 }, System.IO.Ports.Parity.None, token, BaseVM.dxmComms.IPAddress, BaseVM.dxmComms.IPPort);

                dXMProto = new DXMProtocol(dirComms);
                sendList = new List<ISynchronousComms>();

                dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
                dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;

                sendList.Add(dXMProto);
                dXMProto.Send(sendList);

                string txrslt = (dXMProto.TXStatus == Comms.Errors.Success) ? "TXSuccess" : "TXFail";
                string rxrslt = (dXMProto.RXStatus == Comms.Errors.Success) ? "RXSuccess" : "RXFail";

                if (txrslt.Contains("Success") && rxrslt.Contains("Success"))
                {
                    DeviceRebooting = false;
                    AllFinished = true;
                    BaseVM.AddToAppWatcher("Upload DXMR90x boot file", BaseVM.DisplayStatus.Success, BaseVM.AppwatcherDisplay.ShowOnMain);
                    string message = $"Elapsed time: {sw.ElapsedMilliseconds}, Result: {txrslt + ";" + rxrslt}, CountdownVal: {_countDownTime}";
                    // Close must run on the window's UI thread, so it goes through the window's
                    // Dispatcher. The timer keeps running until the closed command stops it.
                    _curBootloadWindow?.Dispatcher.Invoke(CloseWindow);
                }
                else
                {
                    // If the count reaches 0 with no answer it restarts at 30. Polling then goes
                    // on at 25, 20 and so on until the device answers or the window is closed.
                    if (_countDownTime <= 0)
                    {
                        _countDownTime = 30;
                    }
                }

                string message2 = $"Elapsed time: {sw.ElapsedMilliseconds}, Result: {txrslt + ";" + rxrslt}, CountdownVal: {_countDownTime}";
            }
            // The guard is released only after any poll has ended, so the next tick can run.
            Interlocked.Exchange(ref _timerBusy, 0);
        }

        private void CloseWindow()
        {
            _curBootloadWindow?.Close();
        }

        /// <summary>
        /// Change(-1, -1) disables further callbacks before Dispose. Clearing the window field
        /// makes a tick that is still running skip its CloseWindow call.
        /// </summary>
        private void DXMR904KBLWindowClosedCMDImpl()
        {
            if (_currentBLTimer != null)
            {
                _currentBLTimer.Change(-1, -1);
                _currentBLTimer.Dispose();
                _currentBLTimer = null;
            }
            _curBootloadWindow = null;
        }

        /// <summary>
        /// Selecting this model sets the config file's device type and rebuilds the register
        /// collections. It also opens the Config tab only on the first selection, lists no
        /// supported IO boards, and switches to TCP with VPN off.
        /// </summary>
        public override void SetAsSelectedDeviceModel(bool firstSelection = false)
        {
            BaseVM.ConfigFile.CurrentDeviceType = DXMXML.FirmwareNotification.DXMPrefix.DXMR904K;
            SetUpRegisterCollections();

            if (firstSelection)
            {
                MainTabIndex = (Int32)MainTabPages.Config;
            }

            SupportedIOBoards = new List<Radio.MHRadioType> {
            };

            BaseVM.CurrentConnectionType = Comms.ConnectionType.TCP;
            BaseVM.VPNChecked = false;
            // An unset all-zero address is replaced with the model's default address.
            if (BaseVM.IPConnectionString == "0.0.0.0")
            {
                BaseVM.IPConnectionString = "192.168.0.1";
            }
        }

        /// <summary>
        /// Sends one GetFWVers request over TCP to the connected device and times the round trip.
        /// Exceptions from building the connection or sending are caught here.
        /// </summary>
        private void DXMR904KSendDXMCmdImpl(object mainWindow)
        {
            try
            {
                Stopwatch sw = Stopwatch.StartNew();

                CancellationTokenSource _AppwideTokenSource = new CancellationTokenSource();
                CancellationToken token = _AppwideTokenSource.Token;

                Comms dirComms = new Comms();
                dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20, "COM2",
                Comms.ConnectionType.TCP, 0, 19200, new List<int> { 500 }, System.IO.Ports.Parity.None, token, BaseVM.dxmComms.IPAddress, BaseVM.dxmComms.IPPort);

                DXMProtocol dXMProto = new DXMProtocol(dirComms);
                List<ISynchronousComms> sendList = new List<ISynchronousComms>();

                dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
                dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;

                sendList.Add(dXMProto);
                dXMProto.Send(sendList);

                long ticks = sw.ElapsedMilliseconds;
                sw.Stop();

                string txrslt = (dXMProto.TXStatus == Comms.Errors.Success) ? "TXSuccess" : "TXFail";
                string rxrslt = (dXMProto.RXStatus == Comms.Errors.Success) ? "RXSuccess" : "RXFail";

                string message = $"Elapsed time: {ticks}, Result: {txrslt + ";" + rxrslt}";

                if (dXMProto.TXStatus == Comms.Errors.Success && dXMProto.RXStatus == Comms.Errors.Success)
                {
                    string data = dXMProto.RXMessage;
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }
        }

        /// <summary>
        /// The chosen path is kept in a field rather than passed on, because the upload starts from
        /// the loaded command, which reads _currentBootloadFileName.
        /// </summary>
        void DXMR904KBootloaderUploadCMDImpl(Object mainWindow)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                DefaultExt = "*.hex",
                Filter = "Hex file (*.hex)|*.hex",
                Title = "Upload boot hex file"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    string fileName = openFileDialog.FileName;
                    _currentBootloadFileName = fileName;

                    DXMR904K_Bootload B = new DXMR904K_Bootload
                    {
                        DataContext = this
                    };

                    // ShowDialog blocks until the window closes. CloseWindow does that after a
                    // refused upload or once the device answers after its reboot.
                    B.ShowDialog();
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                   
                }
            }
        }

        /// <summary>
        /// Returns an empty string unless the upload succeeded. Each early exit resets UploadingHexFile and the button
        /// text so the upload can be started again.
        /// </summary>
        private async Task<string> DoDXMR904kUpload(string fileName)
        {
            string retval = "";
            // A second call while an upload runs acts as cancel: it signals the shared token and
            // returns an empty result.
            if (UploadingHexFile)
            {
                if (BaseVM._AppwideTokenSource != null) { BaseVM._AppwideTokenSource.Cancel(); }
                // The running upload resets the flag and the button when it ends.
                return retval;
            }
            else
            {
                UploadingHexFile = true;
                // The button now reads as cancel, which matches the branch above.
                BootloaderUploadButtonText = BaseVM.CancelVerbiage;

                FirmwareFileName = Path.GetFileName(fileName);
                // The limit counts the extension, so "0ABCD1AB.hex" (12 characters) passes and any
                // name of 30 or more characters fails.
                if (Path.GetFileName(fileName).Length >= 30)
                {
                    MessageBox.Show("File name must be less than 30 characters including the extention.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    UploadingHexFile = false;
                    BootloaderUploadButtonText = "Upload bootloader file";
                    return retval;
                }

                //verify legal characters
                if (!DXMConfigUtilities.LegalCharacters(Path.GetFileName(fileName), DXMConfigUtilities.CharactersToCheck.FirmwareTransfer))
                {
                    MessageBox.Show("Selected file name contains illegal characters.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    UploadingHexFile = false;
                    BootloaderUploadButtonText = "Upload bootloader file";
                    return retval;
                }

                //first get the current model number and firmware version, so it can be compared with the file name

                BaseVM._AppwideTokenSource = new CancellationTokenSource();
                // The device's firmware version and part number are read first, and the version is
                // stored before success is checked.
                CancellationToken token = BaseVM._AppwideTokenSource.Token;

                (_, _, Version v, string pn, bool success) = await Task.Run(() => BaseVM._mainDevice.GetSerialModelFirmwareVersionAndPN(token));
                DeviceFirmwareFileVersion = v.ToString();
                DeviceFirmwarePN = pn;

                int deviceFirmwarePartNum = 0;
                int loadedFirmwarePartNum = 0;
                string fileNameSansExtension = Path.GetFileNameWithoutExtension(fileName);
                // The length check comes first so the indexes 5 to 7 below cannot fail. The first
                // five characters are read as hex, for example "0ABCD" gives 43981. The sixth must
                // be a digit, and the seventh and eighth a letter or digit. A pn shorter than 8
                // characters is refused before Substring(2, 6).
                bool legalLoadedPNAndVersion = ((fileNameSansExtension.Length == 8) && (pn.Length >= 8) &&
                                                (int.TryParse(pn.Substring(2, 6), out deviceFirmwarePartNum)) &&
                                                (int.TryParse(fileNameSansExtension.Substring(0, 5), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out loadedFirmwarePartNum)) &&
                                                (Char.IsDigit(fileNameSansExtension[5])) &&
                                                (Char.IsLetterOrDigit(fileNameSansExtension[6])) &&
                                                (Char.IsLetterOrDigit(fileNameSansExtension[7])));
                // Both numbers stay 0 when they are not parsed, but the format check below returns
                // before this match is used.
                bool partNumbersMatch = (loadedFirmwarePartNum == deviceFirmwarePartNum);

                // Set even when the name is not valid, in which case it shows 0.
                FirmwareFilePN = loadedFirmwarePartNum.ToString();
                if (legalLoadedPNAndVersion)
                {
                    // The sixth character is the first version part as written, and the seventh
                    // and eighth each go through Base36.Decode for the second and third parts.
                    FirmwareFileVersion = $"{fileNameSansExtension[5]}.{Base36.Decode(fileNameSansExtension[6].ToString())}.{Base36.Decode(fileNameSansExtension[7].ToString())}";
                }

                //check if the file name is in the correct format and if the part numbers match
                if (!legalLoadedPNAndVersion)
                {
                    MessageBox.Show("Invalid file name. The selected file should have an eight-character name consisting of six hexadecimal values followed by two alphanumeric characters.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    UploadingHexFile = false;
                    BootloaderUploadButtonText = "Upload bootloader file";
                    return retval;
                }
                // With EnableVersionCheck off, a file for another part number is still uploaded.
                if (BaseVM.EnableVersionCheck && !partNumbersMatch)
                {
                    MessageBox.Show($"Firmware part number mismatch. The selected file has FW part number {loadedFirmwarePartNum}, while the DXM has FW part number {deviceFirmwarePartNum}.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    UploadingHexFile = false;
                    BootloaderUploadButtonText = "Upload bootloader file";
                    return retval;
                }

                if (!success)
                {
                    MessageBox.Show("Failed to read current firmware info from DXM before uploading.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    UploadingHexFile = false;
                    BootloaderUploadButtonText = "Upload bootloader file";
                    return retval;
                }

                // A cancel that arrives during the firmware read is caught here, before any file
                // data is sent.
                if (token.IsCancellationRequested)
                {
                    BaseVM.AddToAppWatcher("Bootfile upload cancelled", BaseVM.DisplayStatus.Error, BaseVM.AppwatcherDisplay.ShowOnMain);
                    UploadingHexFile = false;
                    BootloaderUploadButtonText = "Upload bootloader file";
                    return retval;
                }

                string hr = string.Empty;
                BaseVM.DisplayStatus finalstatus = BaseVM.DisplayStatus.Error;

                FileSystemResult uploadResult = FileSystemResult.FailDeviceLocked;
                try
                {
                    // PersistentComms is on only for the transfer and is set back to false after
                    // it, whether the transfer succeeded, failed or threw.
                    BaseVM.dxmComms.PersistentComms = true;
                    _lastBootloaderFile = fileName;
                    BaseVM.SetupDeterminateProgBar();
                    // The name sent to the device is the bare file name, and progress goes to the
                    // app's determinate progress bar.
                    uploadResult = await Task.Run(() => BaseVM._mainDevice.GenericFileUpload(fileName, Path.GetFileName(fileName), "", token, BaseVM.IntProgBarUpdater));
                    BaseVM.CleanupDeterminateProgBar();
                    // Only Success sets a non-empty return value. Any other result or an exception
                    // leaves retval empty, so the loaded command closes the window without a
                    // reboot.
                    if (uploadResult == FileSystemResult.Success)
                    {
                        hr = $"Upload bootloader file success.";
                        finalstatus = BaseVM.DisplayStatus.Success;
                        retval = hr;
                    }
                    else if (uploadResult == FileSystemResult.FailInvalidFileLength)
                    {
                        hr = $"Failure: Selected bootloader file is empty.";
                    }
                    else if (uploadResult == FileSystemResult.FailDeviceLocked)
                    {
                        hr = $"Device locked.";
                    }
                    else
                    {
                        // Results other than the three named ones are also reported to Sentry as
                        // info.
                        hr = $"Upload bootloader file failure.";
                        BaseVM.SendSentryEvent("Failed to upload bootloader file", new Dictionary<string, string> { { "ExcDetails", $"Minor error uploading bootloader file to device." } }, SentryLevel.Info);
                    }
                }
                catch (Exception e)
                {
                    BaseVM.SendSentryException(e, new Dictionary<string, string> { { "ExcDetails", $"Major error uploading bootloader file to device." } });
                    hr = $"Settings - Upload bootloader file. Exception occured: {e.Message}";
                }
                // The token source is disposed once the transfer has ended, whether by a result or
                // by an exception.
                BaseVM._AppwideTokenSource.Dispose();
                BaseVM.AddToAppWatcher(hr, finalstatus, BaseVM.AppwatcherDisplay.ShowOnMain);
                BaseVM.dxmComms.PersistentComms = false;
            }

            // The completed path resets the same state as the early exits before it returns the
            // success text or an empty string.
            UploadingHexFile = false;
            BootloaderUploadButtonText = "Upload bootloader file";

            return retval;
        }
    }
}
