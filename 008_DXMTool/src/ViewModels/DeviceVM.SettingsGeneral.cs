/*
 * Implements the general system-settings actions of the device view model and declares the IO
 * board tab's bindable state. The settings actions are reading device and IO board information,
 * reading and writing the device clock, reading and writing the internal server ID, setting the
 * wireless Ethernet backbone mode and sending an MQTT password. Most actions follow one pattern:
 * replace the shared _AppwideTokenSource, show the determinate progress bar, run the blocking
 * _mainDevice call on Task.Run, and report the outcome through AddToAppWatcher. They then tear
 * down the progress bar and dispose the token source. SetupSettings runs each tab's setup, and
 * SetupSettingsGeneral binds these actions to the ICommand properties the view uses.
 */
using DX80_MH;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DXMTool.ViewModels
{
	public partial class DeviceVM : BaseVM
	{
		/// <summary>
		/// Does nothing when MQTTPass is null, empty or whitespace. The password and token are
		/// captured into locals before Task.Run, so the background call sends the value present
		/// when the command started.
		/// </summary>
		private async Task SendMQTTPass()
		{
			if (!string.IsNullOrWhiteSpace(MQTTPass))
			{
				//this will be cleaned up in CleanupDeterminateProgBar later
				_AppwideTokenSource = new CancellationTokenSource();
				string pass = MQTTPass;
				CancellationToken token = _AppwideTokenSource.Token;
				SetupDeterminateProgBar();
				AddToAppWatcher("Settings - Write MQTT password.", DisplayStatus.Info, AppwatcherDisplay.ShowOnMain);
				// Success needs both a true result from the device and no cancellation on the
				// shared token source, so a cancel that arrives after a good write is reported as
				// a transmit failure.
				if (await Task.Run(() => _mainDevice.SetMQTTPassword(pass, token)) && !_AppwideTokenSource.IsCancellationRequested)
				{
					//succeeded remotely
					//device needs a reboot to respond with updated data
					if (MessageBox.Show("Authentication data successfully transmitted.  The device must reboot before the changes go into effect. Reboot device?", "Reboot device?", MessageBoxButton.YesNo) == MessageBoxResult.Yes && !token.IsCancellationRequested)
					{
						// The reboot runs only if the user answers Yes and nothing has cancelled
						// the token; its boolean result alone decides the success or failure
						// message.
						if (await Task.Run(() => _mainDevice.RebootDevice(token)))
						{
							AddToAppWatcher("Write MQTT password success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
						}
						else //reboot failure
						{
							AddToAppWatcher("Write MQTT password failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
						}
					}
					else//no reboot, succeeded
					{
						// This branch is taken both when the user declines the reboot and when the
						// token was cancelled while the dialog was open.
						AddToAppWatcher("Write MQTT password success, no reboot.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
					}
					// Shown after every accepted write, whatever the reboot choice, because the
					// password alone does not switch authentication on.
					MessageBox.Show($"You must save a configuration file with an MQTT username set and upload it to the device to fully enable MQTT authentication.", "Upload configuration file", MessageBoxButton.OK);
				}
				else
				{
					//failed write
					AddToAppWatcher("Transmit MQTT password failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
				}
				// Progress-bar cleanup and disposal of the token source happen only inside the
				// non-empty-password branch.
				CleanupDeterminateProgBar();
				_AppwideTokenSource.Dispose();
			}
		}

		// Version and related lets
		public string SetSerialNumber { get; private set; }
		/// <summary>
		/// These and SetSerialNumber are written by GetDeviceInformationAction, which raises their
		/// change notifications itself because the private setters do not.
		/// </summary>
		public string SetModelNumber { get; private set; }
		public string SetVersion { get; private set; }
		public string SetFirmwareNumber { get; private set; }

		/// <summary>
		/// The IO board values are reset to zero-style placeholders at the start of each
		/// information read, before any board results are applied.
		/// </summary>
		public string SetIOBoardSerialNumber { get; private set; }
		public string SetIOBoardModelNumber { get; private set; }
		public string SetIOBoardVersion { get; private set; }
		public string SetIOBoardFirmwareNumber { get; private set; }
		public string SetIOBoardEEPROMNumber { get; private set; }
		public string SetIOBoardEEPROMVersion { get; private set; }

		//settings read version
		public ICommand GetDeviceInformation { get; private set; }

		//device time
		public ICommand GetDeviceTime { get; private set; }
		/// <summary>
		/// Bound to SetDeviceUTCTimeAction, which asks the device to set its clock to UTC rather
		/// than sending a time from this side.
		/// </summary>
		public ICommand SetDeviceTime { get; private set; }

		//internal server id
		public ICommand GetInternalSlaveIDCommand { get; private set; }
		/// <summary>
		/// Two routes to the same InternalSlaveID value: the dedicated device calls, and reading or
		/// writing local register 603 through the register wrappers.
		/// </summary>
		public ICommand SetInternalSlaveIDCommand { get; private set; }
		public ICommand GetInternalServerIDViaRegCommand { get; private set; }
		public ICommand SetInternalServerIDViaRegCommand { get; private set; }
		/// <summary>
		/// The command parameter is converted with Convert.ToBoolean; true selects client mode and
		/// false selects server mode.
		/// </summary>
		public ICommand SetEthernetBackboneModeCommand { get; private set; }

		/// <summary>
		/// Runs every settings tab's setup in sequence, so each tab's commands and initial display
		/// values exist before the view uses them.
		/// </summary>
		private void SetupSettings()
		{
			SetupSettingsGeneral();
			SetupSettingsCloud();
			SetupSettingsLogging();
			#region Settings - Scripting
			SetupSettingsScripting();
			#endregion

			SetupSettingsNetwork();
			SetupSettingsMQTT();
			SetupSettingsMail();
			SetupSettingsAdministration();
			SetupSettingsNotes();
			SetupSettingsIOBoard();
			SetupSettingsReprogram();
		}

		#region Settings - General

		/// <summary>
		/// Reads serial, model, version and firmware part number in one device call; Item5 of the
		/// returned tuple is the success flag. Only when that flag is set and at least one IO board
		/// type is supported does it also read IO board manufacturing and firmware information.
		/// </summary>
		private async Task GetDeviceInformationAction()
		{
			//this will be cleaned up in CleanupDeterminateProgBar later
			_AppwideTokenSource = new CancellationTokenSource();
			CancellationToken token = _AppwideTokenSource.Token;
			SetupDeterminateProgBar();
			// Set for the span of the reads and cleared once they finish, before any results are
			// processed.
			dxmComms.PersistentComms = true;
			// The bar is advanced by 3, then by either 1+1+1 on the IO board path or a single 2 on
			// the other path.
			IntProgressBarUpdater(3);
			var returned = await Task.Run(() => _mainDevice.GetSerialModelFirmwareVersionAndPN(token));

			//shared manufacturing information read
			ManufacturingInformation? fromioboardresult = new ManufacturingInformation();
			//also attempt to read manufacturing information and firmware version from io boards
			FirmwareInformation? ioboardfirmware = new FirmwareInformation();
			// Both holders start as new, non-null objects, so when this branch is skipped the null
			// checks below pass and the IO fields are taken from those freshly constructed
			// objects.
			if (returned.Item5 && SupportedIOBoards.Count > 0)
			{
				IntProgressBarUpdater(1);
				// Both IO board reads pass 200 and null; a null return from either marks that part
				// as failed further down.
				fromioboardresult = await Task.Run(() => DX80_MHDevice.GetManufacturingInformation(200, null, token));
				IntProgressBarUpdater(1);
				ioboardfirmware = await Task.Run(() => DX80_MHDevice.GetFirmwareInformation(200, null, token));
				IntProgressBarUpdater(1);
			}
			else
			{
				IntProgressBarUpdater(2);
			}
			dxmComms.PersistentComms = false;
			CleanupDeterminateProgBar();

			//process full results for dx80dtrm200xg
			string appwatcher = "Failed device information read";
			// The message and status start as failure and become success only when Item5 is true.
			DisplayStatus success = DisplayStatus.Error;
			SetSerialNumber = returned.Item1;
			SetModelNumber = returned.Item2;
			// Item3 is converted with ToString, while the other three tuple items are assigned
			// directly.
			SetVersion = returned.Item3.ToString();
			SetFirmwareNumber = returned.Item4;
			if (returned.Item5)
			{
				appwatcher = "Good device info read";
				success = DisplayStatus.Success;
			}
			NotifyPropertyChanged("SetSerialNumber");
			NotifyPropertyChanged("SetModelNumber");
			NotifyPropertyChanged("SetVersion");
			NotifyPropertyChanged("SetFirmwareNumber");
			// Only the main-device result is reported here, before the IO board results are
			// processed.
			AddToAppWatcher(appwatcher, success, AppwatcherDisplay.ShowOnMain);

			//process IO Board results
			SetIOBoardSerialNumber = "000000";
			// The placeholders stay whenever a read returned null; for example, a null firmware
			// result leaves SetIOBoardVersion at "0.0.0".
			SetIOBoardModelNumber = "000000";
			SetIOBoardVersion = "0.0.0";
			SetIOBoardFirmwareNumber = "000000";
			SetIOBoardEEPROMNumber = "000000";
			SetIOBoardEEPROMVersion = "0.0.0";
			if (fromioboardresult is null)
			{
				appwatcher = "Failed IO board information read";
				success = DisplayStatus.Error;
			}
			else
			{
				SetIOBoardSerialNumber = fromioboardresult.SerialNumber;
				SetIOBoardModelNumber = fromioboardresult.ModelNumber;
			}
			// The two checks are independent, so serial and model can be filled while the firmware
			// fields keep their placeholders. If both fail, the firmware message overwrites the
			// earlier one.
			if (ioboardfirmware is null)
			{
				appwatcher = "Failed IO board firmware read";
				success = DisplayStatus.Error;
			}
			else
			{
				SetIOBoardFirmwareNumber = ioboardfirmware.RF_Firmware_PN;
				SetIOBoardVersion = ioboardfirmware.RF_Firmware_Version;
				SetIOBoardEEPROMVersion = ioboardfirmware.RF_EEPROM_Version;
				SetIOBoardEEPROMNumber = ioboardfirmware.RF_EEPROM_PN;
			}
			// Notifications are raised only after every field has been assigned, so bindings never
			// see a mix of old and new IO board values.
			NotifyPropertyChanged("SetIOBoardSerialNumber");
			NotifyPropertyChanged("SetIOBoardModelNumber");
			NotifyPropertyChanged("SetIOBoardVersion");
			NotifyPropertyChanged("SetIOBoardFirmwareNumber");
			NotifyPropertyChanged("SetIOBoardEEPROMVersion");
			NotifyPropertyChanged("SetIOBoardEEPROMNumber");
		}

		/// <summary>
		/// Attempts to read DXM's UTC RTC and stores the time in CurrentDeviceTime as a string
		/// </summary>
		public static async Task GetDeviceTimeAction()
		{
			// The token is checked after the read returns; if it was cancelled, the time returned
			// by the device is discarded and the placeholder display is restored.
			_AppwideTokenSource = new CancellationTokenSource();
			CancellationToken token = _AppwideTokenSource.Token;
			SetupDeterminateProgBar();
			try
			{
				DateTime RTCret = await Task.Run(() => _mainDevice.GetRTC(token));
				if (!token.IsCancellationRequested)
				{
					CurrentDeviceDateTime = RTCret;
					// Formats as four-digit year, month, day and 24-hour time and appends " UTC";
					// the value is not converted, only labelled.
					CurrentDeviceTime = RTCret.ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
					AddToAppWatcher("Read device time success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
				}
				else
				{
					CurrentDeviceDateTime = default(DateTime);
					CurrentDeviceTime = "--:--:--";
					AddToAppWatcher("Read device time cancelled.", DisplayStatus.Info, AppwatcherDisplay.ShowOnMain);
				}
			}
			catch (Exception ex)
			{
				// Any exception from the read is sent to Sentry, clears the time display and is
				// also written to the device's CommsBuffer.
				SendSentryException(ex, new Dictionary<string, string>()
				{
					{ "ExcDetails", "Failed to read device time."},
				});
				CurrentDeviceDateTime = default(DateTime);
				CurrentDeviceTime = "--:--:--";
				_mainDevice.CommsBuffer.Add("Settings - Read device time failure. Exception occured: " + ex.Message.ToString());
				AddToAppWatcher("Read device time failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
			}
			_AppwideTokenSource.Dispose();
			CleanupDeterminateProgBar();
		}

		/// <summary>
		/// The outcome depends only on the boolean from SetRTCtoUTC; the token is passed to the
		/// device call but not checked afterwards.
		/// </summary>
		public static async Task SetDeviceUTCTimeAction()
		{
			_AppwideTokenSource = new CancellationTokenSource();
			SetupDeterminateProgBar();
			try
			{
				CancellationToken token = _AppwideTokenSource.Token;
				bool success = await Task.Run(() => _mainDevice.SetRTCtoUTC(token));
				if (success)
				{
					AddToAppWatcher("Write device time success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
				}
				else
				{
					AddToAppWatcher("Write device time failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
				}
			}
			catch (Exception e)
			{
				SendSentryException(e, new Dictionary<string, string>()
				{
					{ "ExcDetails", "Failed to write device time."},
				});
				_mainDevice.CommsBuffer.Add("Settings - Write device time failure. Exception occured: " + e.Message.ToString());
				AddToAppWatcher("Write device time failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
			}

			CleanupDeterminateProgBar();
			_AppwideTokenSource.Dispose();
		}

		#region Internal server id
		/// <summary>
		/// Declared async void, so the command that calls it cannot await it or observe its
		/// completion. Any exception is handled inside by the outer catch.
		/// </summary>
		private async void GetInternalSlaveID()
		{
			int result;
			_AppwideTokenSource = new CancellationTokenSource();
			SetupDeterminateProgBar();
			try
			{
				CancellationToken token = _AppwideTokenSource.Token;

				// Convert.ToUInt16 throws OverflowException for values below 0 or above 65535. For
				// example, a result of -1 lands in the inner catch and shows the read-failure
				// status instead of changing InternalSlaveID.
				result = await Task.Run(() => _mainDevice.GetInternalSlaveID(token));
				try
				{
					InternalSlaveID = System.Convert.ToUInt16(result);
					InternalSlaveIDStatus = "Read Internal Server ID.";
					AddToAppWatcher("Read Internal Server ID success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
				}
				catch
				{
					InternalSlaveIDStatus = "Failed to read Server ID.";
					AddToAppWatcher("Read Internal Server ID failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
				}
			}
			catch (Exception e)
			{
				SendSentryException(e, new Dictionary<string, string>()
				{
					{ "ExcDetails", "Failed to read Internal Server ID."},
				});
				_mainDevice.CommsBuffer.Add("Settings - Read Internal Server ID failure. Exception occured: " + e.Message.ToString());
				AddToAppWatcher("Read Internal Server ID failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
			}
			CleanupDeterminateProgBar();
			_AppwideTokenSource.Dispose();
		}

		private async void SetInternalSlaveID()
		{
			_AppwideTokenSource = new CancellationTokenSource();
			SetupDeterminateProgBar();
			try
			{
				CancellationToken token = _AppwideTokenSource.Token;
				// Writes the InternalSlaveID value currently held in the view model.
				if (await Task.Run(() => _mainDevice.SetInternalSlaveID(InternalSlaveID, token)))
				{
					//servers response was good, now confirm with a reboot then we are good
					if (MessageBox.Show("Successfully set Internal Server ID to " + InternalSlaveID.ToString() + ". DXM must be rebooted to begin using this ID. Reboot DXM now?", "Reboot device?", MessageBoxButton.YesNo) == MessageBoxResult.Yes && !token.IsCancellationRequested)
					{
						InternalSlaveIDStatus = "Wrote Internal Server ID. Rebooting DXM.";
						AddToAppWatcher("Write Internal Server ID success. Rebooting DXM.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
						// Awaited inside the try, so an exception during the reboot is reported
						// through the outer catch as a write failure.
						await RebootDevice();
					}
					else
					{
						InternalSlaveIDStatus = "Wrote Internal Server ID.";
						AddToAppWatcher("Write Internal Server ID success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
					}
				}
				else
				{
					//failed
					InternalSlaveIDStatus = "Failed to write Internal Server ID.";
					AddToAppWatcher("Write Internal Server ID failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
				}
			}
			catch (Exception e)
			{
				SendSentryException(e, new Dictionary<string, string>()
				{
					{ "ExcDetails", "Failed to write Internal Server ID."},
				});
				_mainDevice.CommsBuffer.Add("Settings - Write Internal Server ID failure. Exception occured: " + e.Message.ToString());
				AddToAppWatcher("Write Internal Server ID failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
			}
			CleanupDeterminateProgBar();
			_AppwideTokenSource.Dispose();
		}

		private async void GetInternalServerIDViaReg()
		{
			_AppwideTokenSource = new CancellationTokenSource();
			SetupDeterminateProgBar();
			try
			{
				CancellationToken token = _AppwideTokenSource.Token;
				// Reads one value from register 603, passing 1 as the count and 16000 as the third
				// argument.
				List<double> result = await Task.Run(() => ReadLocalRegisterSingleListWrapper(603, 1, 16000));
				// An empty result becomes -1, which Convert.ToUInt16(double) rejects with
				// OverflowException, giving the failure status. Fractional values are rounded to
				// the nearest even integer, so 2.5 becomes 2.
				double output = (result).Count > 0 ? (result)[0] : -1;
				try
				{
					InternalSlaveID = System.Convert.ToUInt16(output);
					InternalSlaveIDStatus = "Read Internal Server ID.";
					AddToAppWatcher("Read Internal Server ID success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
				}
				catch
				{
					InternalSlaveIDStatus = "Failed to read Server ID.";
					AddToAppWatcher("Read Internal Server ID failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
				}
			}
			catch (Exception e)
			{
				SendSentryException(e, new Dictionary<string, string>()
				{
					{ "ExcDetails", "Failed to read Internal Server ID."},
				});
				_mainDevice.CommsBuffer.Add("Settings - Read Internal Server ID failure. Exception occured: " + e.Message.ToString());
				AddToAppWatcher("Read Internal Server ID failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
			}
			CleanupDeterminateProgBar();
			_AppwideTokenSource.Dispose();
		}

		private async void SetInternalServerIDViaReg()
		{
			_AppwideTokenSource = new CancellationTokenSource();
			SetupDeterminateProgBar();
			try
			{
				CancellationToken token = _AppwideTokenSource.Token;
				// Writes InternalSlaveID to register 603 as a one-element list of doubles; the
				// reboot prompt after a good write matches the dedicated-call path.
				if (await Task.Run(() => WriteLocalRegisterWrapper(603, new List<double> { (double)InternalSlaveID}, 16000)))
				{
					//servers response was good, now confirm with a reboot then we are good
					if (MessageBox.Show("Successfully set Internal Server ID to " + InternalSlaveID.ToString() + ". DXM must be rebooted to begin using this ID. Reboot DXM now?", "Reboot device?", MessageBoxButton.YesNo) == MessageBoxResult.Yes && !token.IsCancellationRequested)
					{
						InternalSlaveIDStatus = "Wrote Internal Server ID. Rebooting DXM.";
						AddToAppWatcher("Write Internal Server ID success. Rebooting DXM.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
						await RebootDevice();
					}
					else
					{
						InternalSlaveIDStatus = "Wrote Internal Server ID.";
						AddToAppWatcher("Write Internal Server ID success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
					}
				}
				else
				{
					//failed
					InternalSlaveIDStatus = "Failed to write Internal Server ID.";
					AddToAppWatcher("Write Internal Server ID failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
				}
			}
			catch (Exception e)
			{
				SendSentryException(e, new Dictionary<string, string>()
				{
					{ "ExcDetails", "Failed to write Internal Server ID."},
				});
				_mainDevice.CommsBuffer.Add("Settings - Write Internal Server ID failure. Exception occured: " + e.Message.ToString());
				AddToAppWatcher("Write Internal Server ID failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
			}
			CleanupDeterminateProgBar();
			_AppwideTokenSource.Dispose();
		}
		#endregion
		/// <summary>
		/// The parameter comes from the bound command. Convert.ToBoolean gives false for null,
		/// accepts bool and "True"/"False" strings, and throws FormatException for other strings,
		/// which the catch reports as a failure.
		/// </summary>
		private async void SetEthernetBackboneMode(object setAsClient)
		{
			_AppwideTokenSource = new CancellationTokenSource();
			SetupDeterminateProgBar();
			try
			{
				CancellationToken token = _AppwideTokenSource.Token;
				if (await Task.Run(() => _mainDevice.SetWirelessEthernetBackboneMode(Convert.ToBoolean(setAsClient), token)))
				{
					AddToAppWatcher("Set Wireless Ethernet Backbone mode success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
					// The status text repeats the conversion, so it names client or server to
					// match the mode just sent.
					EthernetBackboneStatus = $"Connected DXM is configured as a wireless ethernet {(Convert.ToBoolean(setAsClient) ? "client" : "server")}.";
				}
				else
				{
					AddToAppWatcher("Set Wireless Ethernet Backbone mode failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
					EthernetBackboneStatus = "Failed to set Wireless Ethernet Backbone mode.";
				}
			}
			catch (Exception e)
			{
				SendSentryException(e, new Dictionary<string, string>()
				{
					{ "ExcDetails", "Failed to set Wireless Ethernet Backbone mode."},
				});
				_mainDevice.CommsBuffer.Add("Settings - Set Wireless Ethernet Backbone mode failure. Exception occured: " + e.Message.ToString());
				AddToAppWatcher("Set Wireless Ethernet Backbone mode failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
			}
			CleanupDeterminateProgBar();
			_AppwideTokenSource.Dispose();
		}

		/// <summary>
		/// Sets up System Settings - General tab
		/// </summary>
		private void SetupSettingsGeneral()
		{
			//in memory only things
			CurrentDeviceTime = "--:--:--";
			// Display values start as placeholders until a device read replaces them.
			CurrentDeviceDateTime = default(DateTime);
			EthernetBackboneStatus = "";
			//setup commands
			GetDeviceTime = new AsyncDeviceCommand(GetDeviceTimeAction);
			SetDeviceTime = new AsyncDeviceCommand(SetDeviceUTCTimeAction);
			GetDeviceInformation = new AsyncDeviceCommand(GetDeviceInformationAction);
			GetInternalSlaveIDCommand = new ActionCommand(GetInternalSlaveID);
			SetInternalSlaveIDCommand = new ActionCommand(SetInternalSlaveID);
			GetInternalServerIDViaRegCommand = new ActionCommand(GetInternalServerIDViaReg);
			SetInternalServerIDViaRegCommand = new ActionCommand(SetInternalServerIDViaReg);
			SetEthernetBackboneModeCommand = new ActionCommand(SetEthernetBackboneMode);
		}
		#endregion

		#region Settings - Notes
		/// <summary>
		/// Sets up the Settings - Notes GUI elements
		/// </summary>
		private void SetupSettingsNotes()
		{

		}
		#endregion

		#region IO board tab

		/// <summary>
		/// Which IO boards are supported in this instance of IO Point Config. 
		/// </summary>
		public List<DX80_MH.Radio.MHRadioType> SupportedIOBoards
		{
			// Setting the list also selects its first entry as the IO board radio type; an empty
			// list leaves the radio type unchanged, and a null list throws at the Count check.
			set
			{
				_supportedIOBoards = value;
				NotifyPropertyChanged("SupportedIOBoards");
				if (_supportedIOBoards.Count > 0)
				{
					IOBoard.RadioTypeEnum = _supportedIOBoards[0];
				}
			}
			get { return _supportedIOBoards; }
		}

		/// <summary>
		/// This and the other panel flags read bits from _CurrentlyEnabled; HasFlag is true only
		/// when every bit of the named flag is set.
		/// </summary>
		public bool DeviceIDPanelEnabled { get { return _CurrentlyEnabled.HasFlag(IOBoardEnabled.DeviceIDPanelEnabled); } }
		public bool ManualRadioSelection
		{
			get { return _ManualRadioSelection; }
			set
			{
				_ManualRadioSelection = value;
				NotifyPropertyChanged("ManualRadioSelection");
			}
		}

		//Load, Save to device, settings backup, settings restore
		public bool DeviceRestoreEnabled { get { return _CurrentlyEnabled.HasFlag(IOBoardEnabled.DeviceRestoreEnabled); } }

		public bool AllInputsEnabled { get { return _CurrentlyEnabled.HasFlag(IOBoardEnabled.AllInputsEnabled); } }
		public bool AllOutputsEnabled { get { return _CurrentlyEnabled.HasFlag(IOBoardEnabled.AllOutputsEnabled); } }

		//Device parameters
		public bool ParametersPanelEnabled { get { return _CurrentlyEnabled.HasFlag(IOBoardEnabled.ParametersPanelEnabled); } }

		//Default loading temporary boolean states
		public bool DefaultIO { get { return _DefaultIO; } set { _DefaultIO = value; NotifyPropertyChanged("DefaultIO"); } }
		/// <summary>
		/// These flags store the value and raise their own change notification on each set.
		/// </summary>
		public bool DefaultSystem { get { return _DefaultSystem; } set { _DefaultSystem = value; NotifyPropertyChanged("DefaultSystem"); } }
		public bool Reinitialize { get { return _Reinitialize; } set { _Reinitialize = value; NotifyPropertyChanged("Reinitialize"); } }
		public int NumberOfRemapRegisters { get { return Radio.NumberOfRemapRegisters; } }

		public DX80_MH.Radio IOBoard { get; private set; }
		//remap register values for 3.0.8 boards
		public List<DX80_MH.Radio.RemapRegister> RemapRegisterValues { get; private set; }
		/// <summary>
		/// Like the other panel flags, these have no setter, so their values change only through
		/// _CurrentlyEnabled.
		/// </summary>
		public bool MHContextMenuEnabled { get { return _CurrentlyEnabled.HasFlag(IOBoardEnabled.MHContextMenuEnabled); } }
		public bool AliasContentsEnabled { get { return _CurrentlyEnabled.HasFlag(IOBoardEnabled.AliasContentsEnabled); } }
		public bool RemapRegisterGrid { get { return _CurrentlyEnabled.HasFlag(IOBoardEnabled.RemapRegisterGrid); } }

		public static int LastPartNumber { get; private set; }
		//Get currently configured alias contents array and store it locally in AliasContents
		public ICommand GetIOBoardAliasContentsCommand { get; private set; }
		//Sends current alias contents to IO board
		public ICommand SendIOBoardAliasContentsCommand { get; private set; }
		public ICommand SendIOBoardAliasRegistersCommand { get; private set; }
		public ICommand GetIOBoardAliasRegistersCommand { get; private set; }

		//Restores IO board to code defaults and reinitializes it
		public ICommand RestoreIOBoardCommand { get; private set; }

		public ICommand GetIOBoardParametersCommand { get; private set; }
		public ICommand SendIOBoardParametersCommand { get; private set; }

		public ICommand GetAllIOBoardIOPointsCommand { get; private set; }
		public ICommand SendAllIOBoardIOPointsCommand { get; private set; }

		public ICommand GetAllIOBoardPropertiesCommand { get; private set; }
		public ICommand SendAllIOBoardPropertiesCommand { get; private set; }

		//Loads a json formatted alias contents array file
		public ICommand LoadIOBoardConfigCommand { get; private set; }
		//Saves a json formatted alias contents array file
		public ICommand SaveIOBoardConfigCommand { get; private set; }
		//Clears IO board settings to code defaults. 
		public ICommand ClearIOBoardConfigCommand { get; private set; }
		/// <summary>
		/// Stores the path and raises MHConfigFile's change notification on every assignment.
		/// </summary>
		public string MHConfigFile { get { return _mhConfigFile; } 
			set
			{
				_mhConfigFile = value;
				NotifyPropertyChanged("MHConfigFile");
			}
		}
		#endregion
	}
}
