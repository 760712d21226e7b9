/*
 * Drives firmware upload and reboot for a DXMR50 device and holds its model settings. When the
 * bootload window loads, it awaits the hex upload on a background task, starts a one-second
 * countdown timer, then awaits a device reboot and logs the steps to Sentry. During the last
 * minute of the countdown the timer handler sends a Reboot command over TCP every five seconds;
 * when one gets replies it closes the window. The window-closed command clears the shared window
 * reference and stops the timer. DoDXMR50Upload checks the file name and the device part number,
 * switches the shared comms settings for the upload and restores them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommsLibNetX;
using DXMXML;
using Microsoft.Win32;
using Sentry;

namespace DXMTool.ViewModels
{
	/// <summary>
	/// ViewModel for the DXMR50xx
	/// </summary>
	internal class DXMR50VM:DeviceVM
	{
		public ICommand DXMR50BootloaderUploadCommand { get; private set; }
		public ICommand DXMR50BLWindowClosedCMD { get; set; }
		public ICommand DXMR50BLWindowLoadedCMD { get; set; }
		public ICommand ButtonClickCMD { get; set; }
		/// <summary>
		/// Send the reboot command to the DXM.
		/// </summary>
		public ICommand DXMR50SendDXMCmd { get; private set; }		
	
		/// <summary>
		/// Set by the window-loaded command and cleared by the window-closed command. The loaded
		/// command compares against it to see whether its window is still open, and the timer
		/// closes whatever window it holds.
		/// </summary>
		private Window _curBootloadWindow;
		private string _currentBootloadFileName;
		/// <summary>
		/// Seconds left on the bootload countdown. It is decremented on the timer thread and shown
		/// as minutes:seconds in DXMR50TimerText.
		/// </summary>
		private int _countDownTime;
		
		private string _dxmR50TimerText;
		public string DXMR50TimerText
		{
			get { return _dxmR50TimerText; }
			set
			{
				_dxmR50TimerText = value;
				NotifyPropertyChanged("DXMR50TimerText");
			}
		}

		/// <summary>
		/// Its first tick is 100 ms after creation, then one tick each second. Only the
		/// window-closed command stops and disposes it.
		/// </summary>
		private System.Threading.Timer _currentBLTimer = null;
		
		
		private bool _allFinished;
		public bool AllFinished
		{
			get { return _allFinished; }
			set
			{
				_allFinished = value;
				NotifyPropertyChanged("AllFinished");
			}
		}

		/// <summary>
		/// These three fields are replaced with new objects on each reboot attempt made by
		/// TimerHandler.
		/// </summary>
		private CommsLibNetX.Comms dirComms;
		private DXMProtocol dXMProto;
		private List<ISynchronousComms> sendList;

		/// <summary>
		/// Constructor
		/// </summary>
		public DXMR50VM()
			:base()
		{
			// ManualBootMode starts false, so AutoBootMode is true, which makes uploads read the
			// device version first.
			DeviceModelName = "DXMR50";
			SubTabsUsingRegPanel = new List<string> { "Local Registers In Use", "Protocol Conversion" };

			SerialConnectionBaudRate = 19200;
			HasDisplay = false;
			SupportsCloudSettings = false;
			SupportsMQTT = false;
            SupportsRebootWithBypass = true;
			HasRTC = false;
			SupportsSDCard = false;	
			ShowAbstractedRegistersOnly = true;
			HasVariableCommsBaudRate = true;
			ManualBootMode = false;


            DXMR50BootloaderUploadCommand = new ActionCommand(DXMR50BootloaderUploadCMDImpl); //Used in Bootloader Tools.

			DXMR50BLWindowClosedCMD = new ActionCommand(DXMR50BLWindowClosedCMDImpl);
            DXMR50BLWindowLoadedCMD = new ActionCommand(DXMR50BLWindowLoadedCMDImpl);

            DXMR50SendDXMCmd = new ActionCommand(DXMR50SendDXMCmdImpl);




        }

        
        private bool _showAdvancedDataStoreTable;
        public bool ShowAdvancedDataStoreTable
        {
	        get { return _showAdvancedDataStoreTable; }
	        set
	        {
		        _showAdvancedDataStoreTable = value;
		        NotifyPropertyChanged(nameof(ShowAdvancedDataStoreTable));
	        }
        }

        /// <summary>
        /// The setter raises change notices for both ManualBootMode and AutoBootMode, because
        /// AutoBootMode has no field of its own.
        /// </summary>
        private bool _manualBootMode;
        /// <summary>
        /// Indicates whether the bootloader was started manually.
        /// </summary>
        public bool ManualBootMode
        {
	        get { return _manualBootMode; }
	        set
	        {
		        _manualBootMode = value;
		        NotifyPropertyChanged(nameof(ManualBootMode));
		        NotifyPropertyChanged(nameof(AutoBootMode));
	        }
        }
        
        /// <summary>
        /// Inverse of ManualBootMode.
        /// </summary>
        public bool AutoBootMode
        {
	        get { return !_manualBootMode; }
        }
        

		private async void DXMR50BLWindowLoadedCMDImpl(object window)
		{
			AllFinished = false;
			// 540 seconds is a nine-minute countdown. The first text is 540/60 = 9 and 540%60 = 0,
			// padded to "9:00".
			_countDownTime = 540;
			_curBootloadWindow = (Window)window;
			List<string> debugStrs = new List<string>();
			debugStrs.Add("Starting DXM50 Upload");
			DXMR50TimerText = $"{_countDownTime/60}:{_countDownTime%60:D2}";
			UploadingFW = true;
			DeviceRebooting = false;

			// The upload is awaited before the countdown starts, so the timer only measures the
			// reboot phase.
			await Task.Run(() => DoDXMR50Upload(_currentBootloadFileName));
			int counter = 1;
			// If the window was closed during the upload, the closed command has set the field to
			// null, so no timer is started for a window that is gone.
			if (ReferenceEquals(_curBootloadWindow, window))
			{
				// The state argument is passed, but TimerHandler does not read it.
				_currentBLTimer = new Timer(TimerHandler, counter, 100, 1000);
			}
			UploadingFW = false;
			DeviceRebooting = true;
			debugStrs.Add("DXMR50 Reboot after Upload");
			// The reboot is awaited while the timer is already ticking, so reboot attempts from
			// TimerHandler can overlap this call.
			await Task.Run(() => RebootDevice());
			debugStrs.Add("DXMR50 After Reboot after Upload");

			Dictionary<string, string> extra = new Dictionary<string, string>();
			// Each message gets a numbered key. Three messages become Msg_0, Msg_1 and Msg_2.
			for (int i = 0; i < debugStrs.Count; i++)
			{
				string keyindex = $"Msg_{i}";
				extra.Add(keyindex, debugStrs[i]);
			}

			SendSentryEvent("DXMR50UploadInfo", extra, SentryLevel.Info);
		}

		/// <summary>
		/// This runs on a thread-pool timer thread, not on the UI thread.
		/// </summary>
		private void TimerHandler(object timerstate)
		{
			_countDownTime--;
			DXMR50TimerText = $"{_countDownTime/60}:{_countDownTime%60:D2}";
			// Attempts happen at 55, 50 … 5 and 0 seconds. Starting from 540, the first attempt
			// comes 485 ticks in, roughly eight minutes after the upload ends.
			if (_countDownTime < 60 && _countDownTime % 5 == 0)
			{
				Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
				CancellationTokenSource _tokenSource = new CancellationTokenSource();
				var _myToken = _tokenSource.Token;
				dirComms = new CommsLibNetX.Comms();
				// A fresh TCP connection to the address and port of the shared dxmComms is made
				// for each attempt. It uses ASCII DXM protocol framing, set on the lines below.
				dirComms.ConfigureCommsWEth(CommsLibNetX.Comms.TimeoutPolicy.TimeoutPerMessage, 20, "COM2", CommsLibNetX.Comms.ConnectionType.TCP, 0, 19200, new List<int> { 500 }, Parity.None, _myToken, DeviceVM.dxmComms.IPAddress, DeviceVM.dxmComms.IPPort);
				dXMProto = new DXMProtocol(dirComms);
				sendList = new List<ISynchronousComms>();

				dXMProto.MessageFormat = CommsLibNetX.Comms.PacketFormat.ASCII;
				dXMProto.TXCommand = (ushort)CommsLibNetX.DXMProtocol.Commands.Reboot;
				sendList.Add(dXMProto);
				// Send is followed at once by reading TXStatus and RXStatus, so the call is
				// treated as finished when it returns.
				dXMProto.Send(sendList);
				string txstring = (dXMProto.TXStatus == CommsLibNetX.Comms.Errors.Success) ? "TXSuccess" : "TXFail";
				string rxstring = (dXMProto.RXStatus == CommsLibNetX.Comms.Errors.Success) ? "RXSuccess" : "RXFail";

				// This holds only when both the transmit status and the receive status are
				// Success.
				if (txstring.Contains("Success") && rxstring.Contains("Success"))
				{
					DeviceRebooting = false;
					AllFinished = true;
					AddToAppWatcher("Upload DXMR50 boot file", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
					// The timer thread cannot touch the window directly, so Close is marshalled to
					// the window's dispatcher. The ?. skips the call if the window reference was
					// already cleared.
					_curBootloadWindow?.Dispatcher.Invoke(CloseWindow);
				}
				else
				{		//Restart counter if it has fallen to zero but we are not successful.
					// The count reaches 0 on a multiple of five, so an attempt that fails at 0
					// resets the count to 30. Attempts then continue at 25, 20 and so on,
					// repeating until one succeeds or the window closes.
					if (_countDownTime <= 0)
					{
						_countDownTime = 30;
					}
				}
			}

		}

		private void CloseWindow()
		{
			_curBootloadWindow?.Close();
		}

		/// <summary>
		/// The field is cleared first, so a window-loaded call still awaiting its upload will see
		/// the change and skip starting the timer. Change to Infinite stops further ticks before
		/// Dispose.
		/// </summary>
		private void DXMR50BLWindowClosedCMDImpl()
		{
			_curBootloadWindow = null;
			if (_currentBLTimer != null)
			{
				_currentBLTimer.Change(Timeout.Infinite, Timeout.Infinite);
				_currentBLTimer.Dispose();
			}
		}

        /// <summary>
        /// Sends one ASCII Reboot command over the serial port named in dxmComms. The reply is only
        /// read into a local, and any exception is caught into a local, so nothing is reported to
        /// the caller.
        /// </summary>
        private void DXMR50SendDXMCmdImpl(object mainWindow)
        {
            try
            {
                Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                System.Threading.CancellationTokenSource _tokenSource = new CancellationTokenSource();
                var _myToken = _tokenSource.Token;
                var comms = new CommsLibNetX.Comms();
                comms.ConfigureCommsWEth(CommsLibNetX.Comms.TimeoutPolicy.TimeoutPerMessage, 20, DeviceVM.dxmComms.CommPort, CommsLibNetX.Comms.ConnectionType.Serial, 0, 19200, new List<int> { 500 }, Parity.None, _myToken, DeviceVM.dxmComms.IPAddress, DeviceVM.dxmComms.IPPort);
                var proto = new DXMProtocol(comms);
                var SendList = new List<ISynchronousComms>();

                proto.MessageFormat = CommsLibNetX.Comms.PacketFormat.ASCII;
                proto.TXCommand = (ushort)CommsLibNetX.DXMProtocol.Commands.Reboot;
                SendList.Add(proto);
                proto.Send(SendList);
                long totaltime = sw.ElapsedMilliseconds;
                sw.Stop();
                if (proto.TXStatus == CommsLibNetX.Comms.Errors.Success && proto.RXStatus == CommsLibNetX.Comms.Errors.Success)
                {
                    var result = proto.RXMessage;
                }
            }
            catch(Exception ex)
            {
	            string message = ex.Message; //place to set a break point on exception.
            }
        }

        /// <summary>
        /// Lets the user pick a .hex file and runs the full upload on it. If the dialog is
        /// cancelled, nothing happens.
        /// </summary>
        private async void DXMR50BootloaderUploadCMDImpl(object mainWindow)
        {
            OpenFileDialog oFD = new OpenFileDialog();
            oFD.DefaultExt = "*.hex"; // Required file extension 
            oFD.Filter = "Hex file (*.hex)|*.hex"; // Optional file extensions
            oFD.Title = "Upload boot hex file";

            if (oFD.ShowDialog() == true)
            {
                await DoDXMR50Upload(oFD.FileName);
            }
        }

        /// <summary>
        /// A second call while an upload is running acts as a cancel. It cancels the app-wide token
        /// and returns, and the running call later resets the flag and the button. The returned
        /// string is empty on every path.
        /// </summary>
        private async Task<string> DoDXMR50Upload(string fileName)
        {
	        const string sTitle = "Upload Failed";	
            string retval = "";
            if (UploadingHexFile)
            {
                if (BaseVM._AppwideTokenSource != null)
                {
	                BaseVM._AppwideTokenSource.Cancel();
                }
                // The running upload resets the flag and the button when it ends.
                return retval;
            }
            else
            {
                UploadingHexFile = true;
                BootloaderUploadButtonText = BaseVM.CancelVerbiage;
                FirmwareFileName = Path.GetFileName(fileName);

                // The limit counts the extension, so "123456789012345678901234567.hex" (31
                // characters) is rejected, while "123456.hex" passes.
                if (Path.GetFileName(fileName).Length >= 30)
                {
	                const string sMessage = "File name must be less than 30 characters including the extention.";	
                    MessageBox.Show(sMessage, sTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (!DXMConfigUtilities.LegalCharacters(Path.GetFileName(fileName), DXMConfigUtilities.CharactersToCheck.ExtendedANSI))
                {
	                const string sMessage = "Selected file name contains illegal characters.";	
	                MessageBox.Show(sMessage, sTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // The new token source is stored app-wide, which is what lets a second call to
                    // this method cancel the steps that take this token.
                    _AppwideTokenSource = new CancellationTokenSource();
                    var token = _AppwideTokenSource.Token;

                    // Manual mode keeps these defaults: an empty Item4 and a false Item5. Every
                    // check on them is guarded by AutoBootMode.
                    var versions = new Tuple<string, string, Version, string, bool>("", "", new Version(), "", false);

                    if (AutoBootMode)
                    {
                        versions = await Task.Run(() => _mainDevice.GetSerialModelFirmwareVersionAndPN(token));
                        DeviceFirmwareFileVersion = versions.Item3.ToString();
                        DeviceFirmwarePN = versions.Item4;
                    }

                    int dxmFirmwarePN = 0;
                    int filePN = 0;
                    string fileBasename = Path.GetFileNameWithoutExtension(fileName);
                    // The base name must be exactly six ASCII digits. "187084.hex" gives filePN
                    // 187084, while "18708A.hex" is invalid and leaves filePN at 0.
                    bool validName = fileBasename.Length == 6 && fileBasename.All(char.IsAsciiDigit);
                    if (validName)
                    {
                        filePN = Convert.ToInt32(fileBasename);
                    }

                    if (AutoBootMode && versions.Item4.Length >= 8)
                    {
                        // This takes characters 2–7 of the device part number, so "AB123456" gives
                        // 123456. A shorter Item4, such as the 000000 of a failed read, or a
                        // failed parse leaves dxmFirmwarePN at 0.
                        Int32.TryParse(versions.Item4.Substring(2, 6), out dxmFirmwarePN);
                    }

                    bool versionMatch = (dxmFirmwarePN == filePN);
                    FirmwareFilePN = filePN.ToString();

                    // The checks run in order: the file name, then the part-number match (only
                    // when EnableVersionCheck is on), then whether the firmware read succeeded,
                    // then cancellation. Only the first failing check is reported.
                    if (!validName)
                    {
	                    const string sMessage = "Invalid file name. The selected file should have a six-character name denoting the firmware file part number.";	
                        MessageBox.Show(sMessage, sTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (AutoBootMode && EnableVersionCheck && !versionMatch)
                    {
	                    string sMessage = $"Firmware part number mismatch. The selected file has FW part number {filePN}, while the DXM has FW part number {dxmFirmwarePN}.";
                        MessageBox.Show(sMessage, sTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (AutoBootMode && !versions.Item5)
                    {
	                    const string sMessage = "Failed to read current firmware info from DXM before uploading.";	
                        MessageBox.Show(sMessage, sTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (token.IsCancellationRequested)
                    {
                        const string sMessage = "Bootfile upload cancelled";
	                    AddToAppWatcher(sMessage, DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                    }
                    else
                    {
                        // The shared comms settings are saved here and restored after the
                        // try/catch. The restore runs whether the upload succeeds, fails or throws
                        // a caught exception.
                        var previousPersistentComms = dxmComms.PersistentComms;
                        var previousRetries = dxmComms.Retries;
                        var previousTimeout = dxmComms.Timeout;
                        var previousTimeoutPolicy = dxmComms.HandleTimeouts;
                        dxmComms.PersistentComms = true;
                        dxmComms.Retries = 20;
                        dxmComms.Timeout = 500;
                        string statusmessage = string.Empty;

                        if (AutoBootMode)
                        {
                            // Auto mode applies the timeout to the whole exchange, and manual mode
                            // applies it to each message.
                            dxmComms.HandleTimeouts = Comms.TimeoutPolicy.TimeoutPerCommunication;
                        }
                        else
                        {
                            dxmComms.HandleTimeouts = Comms.TimeoutPolicy.TimeoutPerMessage;
                        }

                        var finalstatus = DisplayStatus.Error;
                        try
                        {
                            _lastBootloaderFile = fileName;
                            UpdateBootloaderCommsSettings();
                            int response = 0;
                            if (AutoBootMode)
                            {
                                response = await Task.Run(() => BannerBus_ReadSignatureWithRestart(AutoBootMode));
                            }

                            // In manual mode response stays 0, so the definition for key 187084 is
                            // always chosen when the file has it. In auto mode it is chosen only
                            // when the signature read returns 0. Otherwise the existing
                            // CurrentBootloaderDefinition is kept.
                            if (response == 0)
                            {
                                if (_bootLoaderFile.BootLoaders.ContainsKey(187084))
                                {
                                    DeviceVM.CurrentBootloaderDefinition = _bootLoaderFile.BootLoaders[187084];
                                }
                            }

                            bool success = false;

                            // Without a bootloader definition, the hex file is not written and
                            // success stays false.
                            if (DeviceVM.CurrentBootloaderDefinition != null)
                            {
                                success = await Task.Run(() => WriteHexFile(fileName, AutoBootMode));
                            }
                            const string sMessage1 = "Firmware update failure: Failed to load bootloader settings for DXM.";
                            if (success)
                            {
                                statusmessage = "Firmware update success.";
                                finalstatus = DisplayStatus.Success;
                            }
                            else
                            {
                                // A definition that is present means the write itself failed. A
                                // missing definition means no bootloader settings were found, and
                                // each case gets its own message and Sentry event.
                                if (DeviceVM.CurrentBootloaderDefinition != null)
                                {
                                    statusmessage = "Firmware update failure.";
                                    SendSentryEvent("Failed to update firmware", new Dictionary<string, string> { { "ExcDetails", "Error updating firmware via BannerBus." } }, SentryLevel.Info);
                                }
                                else
                                {
                                    statusmessage = sMessage1;
                                    SendSentryEvent("Failed to update firmware: Bootloader settings not found.", new Dictionary<string, string> { { "ExcDetails", "Error updating firmware via BannerBus: Bootloader settings not found." } }, SentryLevel.Info);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
	                        // finalstatus stays Error here. The exception text goes into the
	                        // status message, and the progress bar is cleared because the write
	                        // may have stopped partway.
	                        SendSentryException(ex, new Dictionary<string, string> { { "ExcDetails", $"Exception updating firmware via BannerBus." } });
	                        statusmessage = $"An exception occurred while updating firmware: {ex.Message}";
	                        CleanupDeterminateProgBar();
                        }

                        // The token source is disposed, but the field still refers to it. Because
                        // UploadingHexFile is reset just after, a later call creates a new source
                        // before using it.
                        _AppwideTokenSource.Dispose();
                        AddToAppWatcher(statusmessage, finalstatus, AppwatcherDisplay.ShowOnMain);

                        dxmComms.PersistentComms = previousPersistentComms; //Put this back as it originally was!!!
                        dxmComms.Retries = previousRetries;
                        dxmComms.Timeout = previousTimeout;
                        dxmComms.HandleTimeouts = previousTimeoutPolicy;
                    }
                }
            }

            // This is reached on every path of the upload, including validation failures and
            // cancellation, so the upload button always returns to its idle state.
            UploadingHexFile = false;

            BootloaderUploadButtonText = "Upload bootloader file";
            return retval;
        }

        /// <summary>
        /// Set up this VM for the DXMR50xx
        /// </summary>
        public override void SetAsSelectedDeviceModel(bool firstSelection = false)
        {
	        BaseVM.ConfigFile.CurrentDeviceType = FirmwareNotification.DXMPrefix.DXMR50;

            //Add SubTab register viewmodels based on current MainTab and the device's SubTabsWithRegisters list.
            SetUpRegisterCollections();
            if (firstSelection)
            {
                MainTabIndex = 1; //Communication tab first.
            }

            SupportedIOBoards = new List<DX80_MH.Radio.MHRadioType>();
            BaseVM.CurrentConnectionType = Comms.ConnectionType.Serial;
            BaseVM.VPNChecked = false;
            if (BaseVM.IPConnectionString == "0.0.0.0")
            {
                BaseVM.IPConnectionString = "192.168.0.1";
            }
        }

    }
}
