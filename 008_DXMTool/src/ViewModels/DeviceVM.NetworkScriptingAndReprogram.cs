/*
 * Runs the network, scripting and firmware pages of the device settings view model. Each Setup
 * method sets starting display values and binds its commands to the handlers below. Device work
 * (file listing, network read, firmware and bootloader upload) goes through _mainDevice on the
 * thread pool. During that work a progress bar is shown between SetupDeterminateProgBar and
 * CleanupDeterminateProgBar, and each operation puts a fresh CancellationTokenSource in the shared
 * _AppwideTokenSource, which the bootloader button cancels while an upload runs. Local edits to
 * MQTT subscription order, firewall lists and Profinet/DHCP change ConfigFile.ExternalCommsFile
 * directly, and outcomes are reported through AddToAppWatcher, message boxes and Sentry.
 */
using CommsLibNetX;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Win32;

using DXMXML;

namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {


        #region Scripting
        public System.Windows.Input.ICommand ScriptFileUploadCommand { get; private set; }

        public string FirmwareFileName { get { return _firmwareFileName; } set { _firmwareFileName = value; NotifyPropertyChanged("FirmwareFileName"); } }

        public string FirmwareFilePN { get { return _firmwareFilePN; } set { _firmwareFilePN = value; NotifyPropertyChanged("FirmwareFilePN"); } }

        public string FirmwareFileVersion { get { return _firmwareFileVersion; } set { _firmwareFileVersion = value; NotifyPropertyChanged("FirmwareFileVersion"); } }

        public string DeviceFirmwarePN { get { return _deviceFirmwarePN; } set { _deviceFirmwarePN = value; NotifyPropertyChanged("DeviceFirmwarePN"); } }

        public string DeviceFirmwareFileVersion { get { return _deviceFirmwareFileVersion; } set { _deviceFirmwareFileVersion = value; NotifyPropertyChanged("DeviceFirmwareFileVersion"); } }

        /// <summary>
        /// Holds the reason text for the last failed hex upload. DoHexUpload clears it at the
        /// start, and each of its failure branches sets it.
        /// </summary>
        public string HexUpgradeError { get { return _hexUpgradeError; } set { _hexUpgradeError = value; NotifyPropertyChanged("HexUpgradeError"); } }

        public System.Windows.Input.ICommand BootloaderUploadCommand { get; private set; }

        /// <summary>
        /// Shows "Upload bootloader file" while idle and CancelVerbiage while BootloaderUpload is
        /// running, so the same button starts and cancels the upload.
        /// </summary>
        public string BootloaderUploadButtonText { get { return _bootloaderUploadButtonText; } set { _bootloaderUploadButtonText = value; NotifyPropertyChanged("BootloaderUploadButtonText"); } }


        /// <summary>
        /// Swaps the selected MQTT subscription with the one below it and moves the selection along
        /// with it. This changes only the local config list.
        /// </summary>
        private void MoveDownSelectedSub()
        {
            // The last item cannot move down, so the index must be below Count - 1. With 3 subs,
            // index 1 swaps items 1 and 2 and the selection becomes 2. Index 2, or -1 for no
            // selection, leaves the list unchanged.
            if (SubSelectedIndex > -1 && SubSelectedIndex < ConfigFile.ExternalCommsFile.MainMQTT.Subs.Count - 1)
            {
                var newvalue = SubSelectedIndex + 1;
                var item = ConfigFile.ExternalCommsFile.MainMQTT.Subs[SubSelectedIndex + 1];
                ConfigFile.ExternalCommsFile.MainMQTT.Subs[SubSelectedIndex + 1] = ConfigFile.ExternalCommsFile.MainMQTT.Subs[SubSelectedIndex];
                ConfigFile.ExternalCommsFile.MainMQTT.Subs[SubSelectedIndex] = item;
                // The selection is updated after the swap so that it still points at the item that
                // moved.
                SubSelectedIndex = newvalue;
            }
        }
        #endregion
        #region NetworkSettings
        public System.Windows.Input.ICommand RetrieveNetworkInformationCommand { get; private set; }
        public System.Windows.Input.ICommand NetworkAddPhoneCommand { get; private set; }
        public System.Windows.Input.ICommand NetworkAddIPCommand { get; private set; }
        public System.Windows.Input.ICommand NetworkAddEmailCommand { get; private set; }
        public System.Windows.Input.ICommand NetworkRemovePhoneCommand { get; private set; }
        public System.Windows.Input.ICommand NetworkRemoveIPCommand { get; private set; }
        public System.Windows.Input.ICommand NetworkRemoveEmailCommand { get; private set; }


        /// <summary>
        /// Shows all-zero addresses and MAC until RetrieveDeviceNetworkInformation fills in what
        /// the device reports, and binds the read, add and remove commands for the firewall lists.
        /// </summary>
        private void SetupSettingsNetwork()
        {
            DeviceCurrentIP = "0.0.0.0";
            DeviceSubnet = "0.0.0.0";
            DeviceGatewayIP = "0.0.0.0";
            DeviceMAC = "00:00:00:00:00:00";
            RetrieveNetworkInformationCommand = new AsyncDeviceCommand(RetrieveDeviceNetworkInformation);

            NetworkAddPhoneCommand = new ActionCommand(NetworkAddPhone);
            NetworkAddIPCommand = new ActionCommand(NetworkAddIP);
            NetworkAddEmailCommand = new ActionCommand(NetworkAddEmail);

            NetworkRemovePhoneCommand = new ActionCommand(NetworkRemovePhone);
            NetworkRemoveIPCommand = new ActionCommand(NetworkRemoveIP);
            NetworkRemoveEmailCommand = new ActionCommand(NetworkRemoveEmail);
        }


        /// <summary>
        /// Reads false when no config is loaded. The setter does nothing and sends no change notice
        /// in that case.
        /// </summary>
        public bool ProfinetEnabled
        {
            get => ConfigFile != null && ConfigFile.ExternalCommsFile.MainProfinet.Enabled;
            set
            {
                if (ConfigFile != null)
                {
                    if (value == true)
                    {
                        // Turning Profinet on saves the current DHCP value in previousDHCP and
                        // then forces DHCP to 0. Each call with true saves again, so a second true
                        // in a row saves the 0 that the first call wrote.
                        previousDHCP = ConfigFile.ExternalCommsFile.MainServerParams.DHCP;
                        ConfigFile.ExternalCommsFile.MainServerParams.DHCP = 0;
                    }
                    else
                    {
                        // Turning Profinet off ORs the saved value back in. For example, DHCP 1
                        // becomes 0 when Profinet is enabled, and 0 | 1 gives 1 again when it is
                        // disabled. This never clears a bit that is already set.
                        ConfigFile.ExternalCommsFile.MainServerParams.DHCP |= previousDHCP;
                    }
                    ConfigFile.ExternalCommsFile.MainProfinet.Enabled = value;
                    NotifyPropertyChanged("ProfinetEnabled");
                }
            }
        }




        /// <summary>
        /// Each add handler passes one firewall list with the NUM_FIREWALL_ENTRIES limit to
        /// ConstrainedAddNewElement, which does the adding.
        /// </summary>
        private void NetworkAddPhone()
        {
            DXMConfigUtilities.ConstrainedAddNewElement(ConfigFile.ExternalCommsFile.DeviceFirewall.PhoneNumbers, ConfigFile.ExternalCommsFile.NUM_FIREWALL_ENTRIES);
        }
        private void NetworkAddIP()
        {
            DXMConfigUtilities.ConstrainedAddNewElement(ConfigFile.ExternalCommsFile.DeviceFirewall.IPAddresses, ConfigFile.ExternalCommsFile.NUM_FIREWALL_ENTRIES);
        }
        private void NetworkAddEmail()
        {
            DXMConfigUtilities.ConstrainedAddNewElement(ConfigFile.ExternalCommsFile.DeviceFirewall.Emails, ConfigFile.ExternalCommsFile.NUM_FIREWALL_ENTRIES);
        }
        /// <summary>
        /// Each remove handler drops the list's last entry. An empty list is left as it is.
        /// </summary>
        private void NetworkRemovePhone()
        {
            if (ConfigFile.ExternalCommsFile.DeviceFirewall.PhoneNumbers.Count > 0)
            {
                ConfigFile.ExternalCommsFile.DeviceFirewall.PhoneNumbers.Remove(ConfigFile.ExternalCommsFile.DeviceFirewall.PhoneNumbers.Last());
            }
        }
        private void NetworkRemoveIP()
        {
            if (ConfigFile.ExternalCommsFile.DeviceFirewall.IPAddresses.Count > 0)
            {
                ConfigFile.ExternalCommsFile.DeviceFirewall.IPAddresses.Remove(ConfigFile.ExternalCommsFile.DeviceFirewall.IPAddresses.Last());
            }
        }
        private void NetworkRemoveEmail()
        {
            if (ConfigFile.ExternalCommsFile.DeviceFirewall.Emails.Count > 0)
            {
                ConfigFile.ExternalCommsFile.DeviceFirewall.Emails.Remove(ConfigFile.ExternalCommsFile.DeviceFirewall.Emails.Last());
            }
        }
        #endregion

        #region Scripting
        public bool ScriptFileSelectEnabled { get { return _scriptFileSelectEnabled; } set { _scriptFileSelectEnabled = value; NotifyPropertyChanged("ScriptFileSelectEnabled"); } }

        public string ScriptUploadButtonText { get { return _scriptUploadButtonText; } set { _scriptUploadButtonText = value; NotifyPropertyChanged("ScriptUploadButtonText"); } }

        public bool DeviceScriptFileEnabled { get { return _deviceScriptFileEnabled; } set { _deviceScriptFileEnabled = value; NotifyPropertyChanged("DeviceScriptFileEnabled"); } }

        /// <summary>
        /// Holds only the script file names that passed the extension filter in ScriptFileRefresh,
        /// in sorted order.
        /// </summary>
        public AsyncObservableCollection<string> ScriptFileListing { get; private set; }
        public System.Windows.Input.ICommand ScriptRefreshCommand { get; private set; }
        public System.Windows.Input.ICommand SaveScriptCommand { get; private set; }
        public System.Windows.Input.ICommand DeleteScriptCommand { get; private set; }
        public System.Windows.Input.ICommand SetStartupScriptCommand { get; private set; }
        public System.Windows.Input.ICommand ClearStartupScriptCommand { get; private set; }

        /// <summary>
        /// Sets the scripting page to its idle state (upload button labelled "Upload file", file
        /// selection enabled, the device script option off, reboot prompt on) and binds its
        /// commands. Refresh, save and delete run as async device commands. Upload and
        /// startup-script changes run as plain actions.
        /// </summary>
        private void SetupSettingsScripting()
        {
            ScriptUploadButtonText = "Upload file";
            ScriptFileSelectEnabled = true;
            DeviceScriptFileEnabled = false;
            promptScriptReboot = true;
            ScriptFileSelect_ChangedCommand = new ActionCommand(ScriptFileSelect_Changed);

            ScriptRefreshCommand = new AsyncDeviceCommand(ScriptFileRefresh);
            ScriptFileListing = new AsyncObservableCollection<string>();

            SaveScriptCommand = new AsyncDeviceCommand(SaveScriptFile);
            DeleteScriptCommand = new AsyncDeviceCommand(DeleteScriptFile);

            ScriptFileUploadCommand = new ActionCommand(ScriptUpload);

            SetStartupScriptCommand = new ActionCommand(SetStartupScript);
            ClearStartupScriptCommand = new ActionCommand(ClearStartupScript);
        }
        /// <summary>
        /// Reads the device directory, keeps script files and fills ScriptFileListing. A progress
        /// bar is shown while it runs.
        /// </summary>
        private async Task ScriptFileRefresh()
        {
            // Replaces the shared token source, so a cancel request from elsewhere reaches this
            // listing.
            _AppwideTokenSource = new CancellationTokenSource();
            CancellationToken token = _AppwideTokenSource.Token;

            SetupDeterminateProgBar();
            try
            {
                List<string> directoryList = new List<string>();
                // The lambda writes into directoryList through the out parameter, and the list is
                // read after the await. The method's return value is not used.
                await Task.Run(() => { return _mainDevice.DirectoryListing(out directoryList, token, IntProgBarUpdater); });
                // The listing is cleared only after the read returns. If DirectoryListing throws,
                // the old entries stay on screen.
                ScriptFileListing.Clear();
                if (directoryList != null && directoryList.Count > 0)
                {
                    // Sorting happens before filtering, so the filtered names stay in alphabetical
                    // order.
                    directoryList.Sort();
                    foreach (var item in directoryList)
                    {
                        // Extensions are compared in upper case, so "Main.sb" and "MAIN.SB" both
                        // match. ".SB" and ".ESB" are always kept and ".PY" only when
                        // SupportsPythonScripts is set. For example, "run.py" is dropped without
                        // Python support, and "log.txt" is always dropped.
                        if (Path.GetExtension(item).ToUpper() == ".SB" || Path.GetExtension(item).ToUpper() == ".ESB" || (SupportsPythonScripts && Path.GetExtension(item).ToUpper() == ".PY"))
                        {
                            ScriptFileListing.Add(item);
                        }
                    }
                }
                // This is reached whenever the listing call returns without throwing.
                AddToAppWatcher("Read script basic files success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
            }
            catch (Exception exc)
            {
                SendSentryException(exc, new Dictionary<string, string> { { "ExcDetails", "Failed to read ScriptBasic file list from device." } });
                AddToAppWatcher("Read script basic files falure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
            }
            // Progress cleanup and disposal run on both the success and the exception path.
            CleanupDeterminateProgBar();
            _AppwideTokenSource.Dispose();
        }


        #endregion

        #region Device Network Settings        
        /// <summary>
        /// Reads IP, subnet, gateway and MAC from the device on the thread pool and copies them
        /// into the bound display properties.
        /// </summary>
        public static async Task RetrieveDeviceNetworkInformation()
        {
            _AppwideTokenSource = new CancellationTokenSource();
            CancellationToken token = _AppwideTokenSource.Token;

            SetupDeterminateProgBar();
            var IPSettingsRead = await Task.Run(() =>
            {
                return _mainDevice.GetAllNetworkSettingsAndMAC(token, IntProgBarUpdater);
            });
            // The token source is disposed before the results are used, because the device call
            // has already finished.
            _AppwideTokenSource.Dispose();
            CleanupDeterminateProgBar();

            // Items 1 to 4 are copied even when Item5, the read's success flag, is false. Item5
            // only chooses which message is posted.
            DeviceCurrentIP = IPSettingsRead.Item1.ToString();
            DeviceSubnet = IPSettingsRead.Item2.ToString();
            DeviceGatewayIP = IPSettingsRead.Item3.ToString();
            DeviceMAC = IPSettingsRead.Item4;
            if (IPSettingsRead.Item5 == true)
            {
                AddToAppWatcher("Read IP settings success", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
            }
            else
                AddToAppWatcher("Read IP settings fail", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
        }
        #endregion
        #region Device Firmware Reprogram
        /// <summary>
        /// Clears every firmware display string so the page starts blank, and binds the hex and
        /// bootloader upload commands.
        /// </summary>
        private void SetupSettingsReprogram()
        {
            FirmwareFileName = "";
            FirmwareFilePN = "";
            FirmwareFileVersion = "";
            DeviceFirmwarePN = "";
            DeviceFirmwareFileVersion = "";
            HexUpgradeError = "";

            HexFileUploadCommand = new AsyncDeviceCommand(HexFileUploadDelegate);
            BootloaderUploadButtonText = "Upload bootloader file";
            BootloaderUploadCommand = new ActionCommand(BootloaderUpload);
        }

        /// <summary>
        /// UploadingHexFile is the flag that BootloaderUpload tests to decide between starting an
        /// upload and cancelling it.
        /// </summary>
        public bool UploadingHexFile { get { return _uploadingHexFile; } set { _uploadingHexFile = value; NotifyPropertyChanged("UploadingHexFile"); } }
        public bool UploadingFW { get { return _uploadingFW; } set { _uploadingFW = value; NotifyPropertyChanged("UploadingFW"); } }
        public bool DeviceRebooting { get { return _deviceRebooting; } set { _deviceRebooting = value; NotifyPropertyChanged("DeviceRebooting"); } }

        public System.Windows.Input.ICommand HexFileUploadCommand { get; private set; }
        /// <summary>
        /// Asks for a .hex file and passes it to DoHexUpload. If the dialog is cancelled, nothing
        /// happens.
        /// </summary>
        protected async Task HexFileUploadDelegate()
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.DefaultExt = "*.hex";
            dlg.Filter = "Hex file (*.hex)|*.hex";
            dlg.Title = "Upload boot hex file";

            if (dlg.ShowDialog() == true)
            {
                await DoHexUpload(dlg.FileName);
            }
        }

        /// <summary>
        /// Checks a hex firmware file against the device and uploads it. The device's version and
        /// part number are read first. The file name is parsed into a part number and version and
        /// compared with the device unless EnableVersionCheck is off. The upload then runs at a
        /// possibly changed baud rate, and the result is reported. Each failure branch sets
        /// HexUpgradeError, and a summary message is always posted at the end.
        /// </summary>
        public async Task DoHexUpload(string filename)
        {
            uint tempBaudRate;
            uint originalBaudRate;
            bool ignore;
            _AppwideTokenSource = new CancellationTokenSource();
            CancellationToken token = _AppwideTokenSource.Token;
            string tpath = filename;
            List<string> debugStrs = new List<string>();
            debugStrs.Add("Starting Hex Upload");

            FirmwareFileName = Path.GetFileName(tpath);
            DeviceFirmwarePN = string.Empty;
            DeviceFirmwareFileVersion = string.Empty;
            FirmwareFilePN = string.Empty;
            FirmwareFileVersion = string.Empty;
            HexUpgradeError = string.Empty;

            // This read runs on the calling thread and gets no token. Item3 is the device firmware
            // Version, Item4 its part number string, Item5 the read success flag and Item2 the
            // device ID.
            var DeviceVersionInfo = _mainDevice.GetSerialModelFirmwareVersionAndPN();
            DeviceFirmwareFileVersion = DeviceVersionInfo.Item3.ToString();
            DeviceFirmwarePN = DeviceVersionInfo.Item4;

            var bldnamecheck = _mainDevice.DoesFileExistOnDevice(DXM.Device.BootloadDirectory, token);

            SetupDeterminateProgBar();
            Version minDeviceFW_1 = new Version("1.0.0");
            Version minDeviceFW_0 = new Version("0.4.5");
            // result starts as (Cancelled, false). When no upload runs, the summary below reports
            // "Operation cancelled" and calls FileClose.
            Tuple<DXM.Device.FileSystemResult, bool> result = new Tuple<DXM.Device.FileSystemResult, bool>(DXM.Device.FileSystemResult.Cancelled, false);
            // A version passes when it is greater than either minimum. For example, 0.9.0 passes
            // because it is above 0.4.5, and 0.4.5 does not.
            if (!token.IsCancellationRequested && DeviceVersionInfo.Item5 == true && (DeviceVersionInfo.Item3 > minDeviceFW_1 || DeviceVersionInfo.Item3 > minDeviceFW_0))
            {
                debugStrs.Add("Hex Upload Step 2");
                int deviceHexInt = 0;
                int fileHexInt = 0;
                string hexFileVersion = Path.GetFileNameWithoutExtension(tpath);
                // The file name must be exactly eight characters: five hex digits that form the
                // part number, a digit, then two letters or digits. The device part number is read
                // as decimal from characters 2 to 7 of Item4, and a shorter Item4 is refused
                // first. Because && short-circuits, a name of the wrong length leaves both
                // numbers at 0. For example, "3039D" parses as 197533 and
                // matches a part number whose characters 2 to 7 are "197533".
                bool hexFileNameVerify = hexFileVersion.Length == 8 && DeviceVersionInfo.Item4.Length >= 8 && int.TryParse(DeviceVersionInfo.Item4.Substring(2, 6), out deviceHexInt) && int.TryParse(hexFileVersion.Substring(0, 5), System.Globalization.NumberStyles.HexNumber, null, out fileHexInt) && Char.IsDigit(hexFileVersion[5]) && Char.IsLetterOrDigit(hexFileVersion[6]) && Char.IsLetterOrDigit(hexFileVersion[7]);
                bool FWNumbersMatch = deviceHexInt == fileHexInt;
                // With EnableVersionCheck off, a name that follows the rule is uploaded even when
                // its part number differs from the device's.
                if (!token.IsCancellationRequested && hexFileNameVerify && (FWNumbersMatch || !EnableVersionCheck))
                {
                    FirmwareFilePN = fileHexInt.ToString();
                    // Character 5 is used as the major version as written. Characters 6 and 7 are
                    // each decoded with Base36 to give the minor and patch numbers, so a name
                    // ending "1A2" yields "1.", then the decoded "A", ".", then the decoded "2".
                    FirmwareFileVersion = $"{hexFileVersion[5]}.{DXM.Device.Base36.Decode(hexFileVersion[6].ToString())}.{DXM.Device.Base36.Decode(hexFileVersion[7].ToString())}";

                    AddToAppWatcher("Upload boot file", DisplayStatus.Success, AppwatcherDisplay.Inform);
                    debugStrs.Add("Hex Upload Step 3");

                    // The current link rate is saved so that the device and the local port can be
                    // restored after the upload.
                    originalBaudRate = (uint)dxmComms.BaudRate;
                    tempBaudRate = originalBaudRate;
                    debugStrs.Add($"OrigBaudRate: {originalBaudRate}; TmpBaudRate: {tempBaudRate}");
                    debugStrs.Add($"DevID: {DeviceVersionInfo.Item2}");

                    // For this one device ID the upload runs at 115200. Every other ID keeps the
                    // current rate, and then the switch below is skipped.
                    if (DeviceVersionInfo.Item2 == "814807")
                    {
                        tempBaudRate = 115200;
                    }



                    // The local port changes rate only if the device accepts the new rate, so both
                    // ends stay at the same speed.
                    if (tempBaudRate != originalBaudRate)
                    {
                        debugStrs.Add("Hex Upload Set TempBaudRate");
                        if (await Task.Run(() => { return _mainDevice.SetBaudRate(tempBaudRate); }))
                        {
                            dxmComms.BaudRate = (int)tempBaudRate;
                        }
                    }
                    debugStrs.Add("Hex Upload Step 4");
                    // The same override flag that relaxed the part number check above is passed to
                    // the device upload.
                    ignore = !EnableVersionCheck;
                    result = await Task.Run(() => {
                        return _mainDevice.FirmwareUpload(tpath, token, IntProgBarUpdater, ignore);
                    });
                    debugStrs.Add("Hex Upload Step 5");

                    // The device and the local port are both set back to the original rate
                    // whatever the upload returned. The local rate is set even if the device call
                    // fails.
                    await Task.Run(() =>
                    {
                        return _mainDevice.SetBaudRate(originalBaudRate);
                    });
                    dxmComms.BaudRate = (int)originalBaudRate;
                    debugStrs.Add("Done with Hex Upload");

                    // The step trail is sent with keys Msg_0, Msg_1 and so on in the order the
                    // steps were recorded. This happens only when an upload was attempted.
                    Dictionary<string, string> debugInfo = new Dictionary<string, string>();
                    for (int i = 0; i < debugStrs.Count; i++)
                    {
                        debugInfo.Add($"Msg_{i}", debugStrs[i]);
                    }
                    SendSentryEvent("DebugHexUploadInfo1", debugInfo, Sentry.SentryLevel.Info);
                }
                else if (!hexFileNameVerify)
                {
                    // When the name fails the rule, the file part number shows as "0".
                    FirmwareFilePN = 0.ToString();
                    HexUpgradeError = $"Error parsing filename on disk";
                    AddToAppWatcher(HexUpgradeError, DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                }
                else
                {
                    // This branch is reached when the name is valid, the numbers differ, the
                    // version check is on and no cancel was requested.
                    FirmwareFilePN = fileHexInt.ToString();
                    HexUpgradeError = $"Firmware from device {deviceHexInt} doesn't match firmware from file {fileHexInt}";
                    AddToAppWatcher(HexUpgradeError, DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);

                }
            }
            else if (DeviceVersionInfo.Item3 <= minDeviceFW_1 || DeviceVersionInfo.Item3 <= minDeviceFW_0)
            {
                HexUpgradeError = $"Device firmware too old to support bootloading";
                AddToAppWatcher(HexUpgradeError, DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
            }
            else if (token.IsCancellationRequested)
            {
                HexUpgradeError = $"Operation cancelled";
                AddToAppWatcher(HexUpgradeError, DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
            }
            else
            {
                HexUpgradeError = $"Failed to read firmware information";
                AddToAppWatcher(HexUpgradeError, DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
            }

            // The progress bar is cleared on every path, before the summary message.
            CleanupDeterminateProgBar();

            var outstring = "Device updated";
            var dispStatus = DisplayStatus.Success;
            // When Item2 of the result is true, the message stays "Device updated" with Success,
            // whatever Item1 holds. Only a false Item2 reaches the switch.
            if (result.Item2 == false)
            {
                switch (result.Item1)
                {
                    case DXM.Device.FileSystemResult.Success:
                        outstring = "Device updated.";
                        dispStatus = DisplayStatus.Success;
                        break;
                    case DXM.Device.FileSystemResult.FailDeviceLocked:
                        outstring = "Device is Locked.";
                        dispStatus = DisplayStatus.Error;
                        break;
                    case DXM.Device.FileSystemResult.FailFileTransfer:
                        outstring = "Hex file upload failure.";
                        dispStatus = DisplayStatus.Error;
                        break;
                    case DXM.Device.FileSystemResult.FailLocalFileSave:
                        outstring = "Hex file upload failure. Unable to access local save space.";
                        dispStatus = DisplayStatus.Error;
                        break;
                    case DXM.Device.FileSystemResult.Cancelled:
                        // A cancelled transfer closes the device file before reporting.
                        _mainDevice.FileClose();
                        outstring = "Operation cancelled";
                        dispStatus = DisplayStatus.Error;
                        break;
                    default:
                        outstring = "Hex file upload failure.";
                        dispStatus = DisplayStatus.Error;
                        break;
                }
            }
            AddToAppWatcher(outstring, dispStatus, AppwatcherDisplay.ShowOnMain);
        }

        /// <summary>
        /// Starts a bootloader file upload, or cancels the running one when pressed again. The file
        /// name is checked for length, characters and the part number rule. Then the device's part
        /// number is read, and the file is sent with GenericFileUpload while comms are kept
        /// persistent. On every path except the cancel press, the flag and the button text are
        /// restored at the end.
        /// </summary>
        private async void BootloaderUpload(object mainWindow)
        {
            // A second press while an upload is in progress cancels the shared token, which the
            // device read and the upload observe.
            if (UploadingHexFile)
            {
                if (_AppwideTokenSource != null)
                {
                    _AppwideTokenSource.Cancel();
                }
                // The running upload resets the flag and the button when it ends.
                return;
            } else
            {
                // The flag and the cancel label are set before the dialog opens, so a press while
                // the dialog is open goes down the cancel path.
                UploadingHexFile = true;
                BootloaderUploadButtonText = CancelVerbiage;
                OpenFileDialog dlg = new OpenFileDialog();

                dlg.DefaultExt = "*.hex";
                dlg.Filter = "Hex file (*.hex)|*.hex";
                dlg.Title = "Upload boot hex file";

                // Only the file name is preset from the last upload, not its folder.
                if (String.IsNullOrEmpty(_lastBootloaderFile) == false)
                {
                    dlg.FileName = Path.GetFileName(_lastBootloaderFile);
                }

                if (dlg.ShowDialog() == true)
                {
                    // The limit counts the extension. For example, a 26-character base name plus
                    // ".hex" is 30 characters and is refused.
                    if (Path.GetFileName(dlg.FileName).Length >= 30)
                    {
                        MessageBox.Show("File name must be less than 30 characters including the extention.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (DXMConfigUtilities.LegalCharacters(Path.GetFileName(dlg.FileName), DXMConfigUtilities.CharactersToCheck.DXMScript) == false)
                    {
                        MessageBox.Show("Selected file name contains illegal characters.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        _AppwideTokenSource = new CancellationTokenSource();
                        CancellationToken token = _AppwideTokenSource.Token;
                        // Unlike DoHexUpload, this read runs on the thread pool with the token, so
                        // it can be cancelled.
                        var DeviceVersionInfo = await Task.Run(() => {
                            return _mainDevice.GetSerialModelFirmwareVersionAndPN(token);
                        });

                        int deviceHexInt = 0;
                        int fileHexInt = 0;
                        string hexFileVersion = Path.GetFileNameWithoutExtension(dlg.FileName);
                        // This is the same name rule as in DoHexUpload. The part number is parsed
                        // before Item5 is checked, so a failed read's short Item4 is refused
                        // before Substring.
                        bool hexFileNameVerify = hexFileVersion.Length == 8 && DeviceVersionInfo.Item4.Length >= 8 && int.TryParse(DeviceVersionInfo.Item4.Substring(2, 6), out deviceHexInt) && int.TryParse(hexFileVersion.Substring(0, 5), System.Globalization.NumberStyles.HexNumber, null, out fileHexInt) && Char.IsDigit(hexFileVersion[5]) && Char.IsLetterOrDigit(hexFileVersion[6]) && Char.IsLetterOrDigit(hexFileVersion[7]);
                        bool FWNumbersMatch = deviceHexInt == fileHexInt;
                        // The checks run in this order and only the first failure is shown: file
                        // name rule, part number match (only when EnableVersionCheck is on), read
                        // success, then cancellation.
                        if (!hexFileNameVerify)
                        {
                            MessageBox.Show($"Invalid file name. The selected file should have an eight-character name consisting of six hexadecimal values followed by two alphanumeric characters.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);

                        }
                        else if (EnableVersionCheck && !FWNumbersMatch)
                        {
                            MessageBox.Show($"Firmware part number mismatch. The selected file has FW part number {fileHexInt}, while the DXM has FW part number {deviceHexInt}.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);

                        }
                        else if (DeviceVersionInfo.Item5 == false)
                        {
                            MessageBox.Show($"Failed to read current firmware info from DXM before uploading.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);

                        }
                        else if (token.IsCancellationRequested)
                        {
                            AddToAppWatcher("Bootfile upload cancelled", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        }
                        else
                        {
                            string outmessage = string.Empty;
                            DisplayStatus finalstatus = DisplayStatus.Error;
                            var result = DXM.Device.FileSystemResult.FailDeviceLocked;
                            try
                            {
                                // Comms are kept persistent for the whole transfer and set back to
                                // non-persistent after the result or exception is handled.
                                dxmComms.PersistentComms = true;
                                // The file is remembered before the upload, so the next dialog
                                // presets its name even if the upload fails.
                                _lastBootloaderFile = dlg.FileName;
                                SetupDeterminateProgBar();

                                // The file is stored on the device under its bare file name. Any
                                // result other than Success leaves finalstatus at Error.
                                result = await Task.Run(() => {
                                    return _mainDevice.GenericFileUpload(dlg.FileName, Path.GetFileName(dlg.FileName), String.Empty, token, IntProgBarUpdater);
                                });

                                CleanupDeterminateProgBar();
                                // Empty files and locked devices get their own messages. Any other
                                // failure also sends an info-level Sentry event.
                                if (result == DXM.Device.FileSystemResult.Success)
                                {
                                    outmessage = "Upload bootloader file success.";
                                    finalstatus = DisplayStatus.Success;

                                }
                                else if (result == DXM.Device.FileSystemResult.FailInvalidFileLength)
                                {
                                    outmessage = "Failure: Selected bootloader file is empty.";
                                }
                                else if (result == DXM.Device.FileSystemResult.FailDeviceLocked)
                                {
                                    outmessage = "Device locked.";
                                }
                                else
                                {
                                    outmessage = "Upload bootloader file failure.";
                                    SendSentryEvent("Failed to upload bootloader file", new Dictionary<string, string> { { "ExcDetails", "Minor error uploading bootloader file to device." } }, Sentry.SentryLevel.Info);
                                }
                            }
                            catch (Exception exc)
                            {
                                SendSentryException(exc, new Dictionary<string, string> { { "ExcDetails", "Major error uploading bootloader file to device." } });
                                outmessage = "Settings - Upload bootloader file. Exception occured: " + exc.Message;
                            }

                            // The token source is disposed only on this branch. The validation
                            // branches above leave it undisposed.
                            _AppwideTokenSource.Dispose();
                            AddToAppWatcher(outmessage, finalstatus, AppwatcherDisplay.ShowOnMain);
                            dxmComms.PersistentComms = false;
                        }

                    }
                }

                
            }
            // Every path that did not return early ends here, including a cancelled dialog and
            // failed validation, so the button is ready for a new upload.
            UploadingHexFile = false;
            BootloaderUploadButtonText = "Upload bootloader file";
        }

        #endregion        
    }
}
