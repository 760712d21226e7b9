/*
 * Reboots a DXM into configuration bypass and reads its IP address over RS-485 or single-wire
 * serial, and handles the cloud and certificate settings for HTTP and MQTT push. The reboot
 * methods try the main device first, then a fresh Device on the serial comms object. They then
 * poll GetDeviceIP repeatedly and log how many of those attempts got an answer. The serial methods
 * save the comms object's PersistentComms and Timeout, change them for the operation and write the
 * saved values back at the end. Each device operation in the settings region replaces
 * _AppwideTokenSource with a new source, wraps the work in SetupDeterminateProgBar and
 * CleanupDeterminateProgBar, and disposes the source afterwards. SetupSettingsCloud creates every
 * settings command, so it must run before the UI invokes any of them.
 */
using static CommsLibNetX.Comms;
using DXM;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Net.NetworkInformation;
using static DXM.Device;
using static DXMXML.ExternalCommsFile;
using static DXMXML.HTTPPush;
using System.Net.Http;

using Microsoft.Win32;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Windows;


namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {
        #region General Controls

        #region Reboot with Bypass Button

        /// <summary>
        /// After the user confirms, reboots the DXM and then polls it over RS-485 so the log can
        /// report how many Configuration Bypass commands were answered. If no reboot command
        /// succeeds, the user is asked to cycle power by hand while polling continues in the
        /// background. When the model does not support bypass, or CurrentDeviceVM is null, only the
        /// unsupported-model message is shown.
        /// </summary>
        private async void RebootWithBypassUsingRS485()
        {
            if (CurrentDeviceVM != null && CurrentDeviceVM.SupportsRebootWithBypass)
            {
                if (MessageBox.Show("This will reboot the connected DXM; " +
                "It will then ignore its configuration file until it is rebooted or power cycled again.",
                "Reboot DXM with Configuration Bypass?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Stays true for the whole sequence and is cleared only after the comms
                    // settings have been written back.
                    RebootingWithBypass = true;
                    // Saves the caller's settings so they can be restored after polling. The 200
                    // ms timeout keeps each poll short. If every unanswered request ends at that
                    // timeout, about 75 attempts fit into the 15-second window.
                    var prevPersistentComms = rs485Comms.PersistentComms;
                    var prevTimeout = rs485Comms.Timeout;
                    rs485Comms.PersistentComms = true;
                    rs485Comms.Timeout = 200;
                    // A separate Device on the same RS-485 comms object is used both as the reboot
                    // fallback and for all polling, independent of whether _mainDevice is
                    // connected.
                    var rs485Device = new DXM.Device(rs485Comms);
                    var stopwatch = new Stopwatch();
                    var totalMessages = 0;
                    var failedMessages = 0;

                    // The main device is tried only when the app is already connected over RS-485.
                    // A firmware version of "0.0.0" counts as no answer, so the reboot is not
                    // sent.
                    var success = IsConnected && CurrentConnectionType == ConnectionType.RS485;
                    if (success)
                        success = await Task.Run(() => { return _mainDevice.GetFirmwareVersion().ToString() != "0.0.0"; });
                    if (success)
                        success = await Task.Run(() => { return _mainDevice.RebootDevice(); });
                    // Reached when the main device was not connected, did not answer, or failed to
                    // reboot. The same check-then-reboot sequence is repeated through the serial
                    // Device.
                    if (!success)
                    {
                        success = await Task.Run(() => { return rs485Device.GetFirmwareVersion().ToString() != "0.0.0"; });
                        if (success)
                            success = await Task.Run(() => { return rs485Device.RebootDevice(); });
                    }

                    if (success)
                    {
                        // Drops the RS-485 console subscription, waits 2 s, then subscribes again.
                        // This runs in parallel with the polling loop below.
                        var consoleResubscribeTask = Task.Run(() =>
                        {
                            LaunchRS485ConsoleCommand.Unsubscribe();
                            Thread.Sleep(2000);
                            LaunchRS485ConsoleCommand.Subscribe();
                        });

                        // The stopwatch runs only while each request is in flight, so the
                        // 15-second limit counts time spent in requests.
                        while (stopwatch.Elapsed.TotalSeconds < 15)
                        {
                            stopwatch.Start();
                            totalMessages++;
                            // Each GetDeviceIP call counts as one attempt. A null address counts
                            // as a failure, and the log later reports attempts minus failures.
                            if (!await Task.Run(() => { return rs485Device.GetDeviceIP() != null; }))
                                failedMessages++;
                            stopwatch.Stop();
                        }

                        // Awaited before logging so the console is resubscribed before the method
                        // goes on to restore the comms settings.
                        await consoleResubscribeTask;
                        ApplicationLog.Add("Automatic Reboot: Successfully sent "
                        + (totalMessages - failedMessages).ToString() + " out of " + totalMessages
                        + " total attempted Configuration Bypass commands.");
                    }
                    else
                    {
                        // maxSecondsElapsed is captured by the background loop, so changing it
                        // after the message box closes changes when the loop stops. The loop polls
                        // for at most 120 measured seconds while the box is open.
                        double maxSecondsElapsed = 120;
                        var manualAttemptsTask = Task.Run(async () =>
                        {
                            // Go until MessageBox is closed
                            while (stopwatch.Elapsed.TotalSeconds < maxSecondsElapsed)
                            {
                                stopwatch.Start();
                                totalMessages++;
                                if (!await Task.Run(() => { return rs485Device.GetDeviceIP() != null; }))
                                    failedMessages++;
                                stopwatch.Stop();
                            }
                        });
                        // This call blocks until the user responds, and the background task keeps
                        // polling during that time.
                        var result = MessageBox.Show("Failed to reboot DXM. Please cycle power on DXM to manually reboot it, " +
                        "then click OK to proceed with XML Bypass.", "Perform Manual DXM Reboot", MessageBoxButton.OK);
                        // On OK the loop gets 15 more measured seconds. For example, if the box
                        // closes at 40 s, the limit becomes 55 s. Any other result sets the limit
                        // to the current elapsed time, with a floor of 1 s, which ends the loop.
                        // If the loop already hit 120 s, it has finished and the new limit has no
                        // effect.
                        maxSecondsElapsed = result == MessageBoxResult.OK ? stopwatch.Elapsed.TotalSeconds + 15 : Math.Max(1, stopwatch.Elapsed.TotalSeconds);
                        // Waits for the extra polling before the counts are logged.
                        await manualAttemptsTask;
                        ApplicationLog.Add("Manual Reboot: Successfully sent "
                        + (totalMessages - failedMessages).ToString() + " out of " + totalMessages
                        + " total attempted Configuration Bypass commands.");
                    }
                    // Restores the values saved at the start, on both the automatic and the manual
                    // path.
                    rs485Comms.PersistentComms = prevPersistentComms;
                    rs485Comms.Timeout = prevTimeout;
                    RebootingWithBypass = false;
                }
            }
            else
            {
                // Also reached when no device model is selected, because the check above requires
                // CurrentDeviceVM to be non-null.
                MessageBox.Show("The selected device model does not support reboot with configuration bypass.",
                "Device Model Unsupported");
            }
        }

        #endregion

        #region Get DXM IP Button

        private async void GetIPUsingRS485()
        {
            GettingIP = true;
            DeviceIPText = "";

            var prevPersistentComms = rs485Comms.PersistentComms;
            var prevTimeout = rs485Comms.Timeout;
            rs485Comms.Timeout = 200;
            var rs485Device = new DXM.Device(rs485Comms);

            var address = await Task.Run(() => { return rs485Device.GetDeviceIP(); });
            if (address != null)
            {
                DeviceIPText = "DXM IP Address is " + address.ToString() + ".";
                if (address.ToString() == "0.0.0.0")
                    DeviceIPText += " DXM may be in DHCP mode.";
            }
            else
                DeviceIPText = "Failed to fetch DXM IP Address.";

            rs485Comms.PersistentComms = prevPersistentComms;
            rs485Comms.Timeout = prevTimeout;
            GettingIP = false;
        }

        #endregion

        #endregion

        #region Single-Wire Console

        /// <summary>
        /// Points both the single-wire console watcher and the single-wire comms at the given
        /// serial port. CommPort and SerialListenerPort always get the same value. The null checks
        /// let this run before the console command or the comms object has been created.
        /// </summary>
        public void SetSingleWireCommPort(string commPort)
        {
            if (LaunchSingleWireConsoleCommand != null)
            {
                LaunchSingleWireConsoleCommand.WatcherTitle = String.Format("Single-Wire traffic on {0}", commPort);
                LaunchSingleWireConsoleCommand.ValidSerialConnection = true;
            }
            if (singleWireComms != null)
            {
                singleWireComms.CommPort = commPort;
                singleWireComms.SerialListenerPort = commPort;
            }
        }

        #endregion

        #region Single-Wire/RS-485 Reboot with Bypass and Get DXM IP

        /// <summary>
        /// Single-wire counterpart of the RS-485 bypass reboot. It uses singleWireComms and the
        /// single-wire console, with the same timeout, 15-second polling and manual-reboot
        /// fallback. The main device is still tried only when the current connection type is
        /// RS-485. Otherwise the reboot goes straight through the single-wire Device.
        /// </summary>
        private async void RebootWithBypassUsingSingleWire()
        {
            if (CurrentDeviceVM != null && CurrentDeviceVM.SupportsRebootWithBypass)
            {
                if (MessageBox.Show("This will reboot the connected DXM; " +
                "It will then ignore its configuration file until it is rebooted or power cycled again.",
                "Reboot DXM with Configuration Bypass?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    RebootingWithBypass = true;
                    // Saved here and restored after polling, after both the automatic and the
                    // manual reboot path.
                    var prevPersistentComms = singleWireComms.PersistentComms;
                    var prevTimeout = singleWireComms.Timeout;
                    singleWireComms.PersistentComms = true;
                    singleWireComms.Timeout = 200;
                    var singleWireDevice = new DXM.Device(singleWireComms);
                    var stopwatch = new Stopwatch();
                    var totalMessages = 0;
                    var failedMessages = 0;

                    // The main-device attempt depends on an RS-485 connection; in every other case
                    // the reboot is sent through singleWireDevice.
                    var success = IsConnected && CurrentConnectionType == ConnectionType.RS485;
                    if (success)
                        success = await Task.Run(() => { return _mainDevice.GetFirmwareVersion().ToString() != "0.0.0"; });
                    if (success)
                        success = await Task.Run(() => { return _mainDevice.RebootDevice(); });
                    if (!success)
                    {
                        success = await Task.Run(() => { return singleWireDevice.GetFirmwareVersion().ToString() != "0.0.0"; });
                        if (success)
                            success = await Task.Run(() => { return singleWireDevice.RebootDevice(); });
                    }

                    if (success)
                    {
                        // Resubscribes the single-wire console with a 2 s gap while the polling
                        // loop runs.
                        var consoleResubscribeTask = Task.Run(() =>
                        {
                            LaunchSingleWireConsoleCommand.Unsubscribe();
                            Thread.Sleep(2000);
                            LaunchSingleWireConsoleCommand.Subscribe();
                        });

                        // The stopwatch measures only time spent in requests. Polling stops once
                        // that total reaches 15 seconds.
                        while (stopwatch.Elapsed.TotalSeconds < 15)
                        {
                            stopwatch.Start();
                            totalMessages++;
                            if (!await Task.Run(() => { return singleWireDevice.GetDeviceIP() != null; }))
                                failedMessages++;
                            stopwatch.Stop();
                        }

                        await consoleResubscribeTask;
                        ApplicationLog.Add("Automatic Reboot: Successfully sent "
                        + (totalMessages - failedMessages).ToString() + " out of " + totalMessages
                        + " total attempted Configuration Bypass commands.");
                    }
                    else
                    {
                        // The background loop reads this captured limit. It starts at 120 s and is
                        // reset after the manual-reboot message box closes.
                        double maxSecondsElapsed = 120;
                        var manualAttemptsTask = Task.Run(async () =>
                        {
                            // Go until MessageBox is closed
                            while (stopwatch.Elapsed.TotalSeconds < maxSecondsElapsed)
                            {
                                stopwatch.Start();
                                totalMessages++;
                                if (!await Task.Run(() => { return singleWireDevice.GetDeviceIP() != null; }))
                                    failedMessages++;
                                stopwatch.Stop();
                            }
                        });
                        var result = MessageBox.Show("Failed to reboot DXM. Please cycle power on DXM to manually reboot it, " +
                        "then click OK to proceed with XML Bypass.", "Perform Manual DXM Reboot", MessageBoxButton.OK);
                        // OK extends polling by 15 measured seconds from now. Any other result
                        // sets the limit to the elapsed time, with a floor of 1 s, so the loop
                        // ends.
                        maxSecondsElapsed = result == MessageBoxResult.OK ? stopwatch.Elapsed.TotalSeconds + 15 : Math.Max(1, stopwatch.Elapsed.TotalSeconds);
                        await manualAttemptsTask;
                        ApplicationLog.Add("Manual Reboot: Successfully sent "
                        + (totalMessages - failedMessages).ToString() + " out of " + totalMessages
                        + " total attempted Configuration Bypass commands.");
                    }
                    singleWireComms.PersistentComms = prevPersistentComms;
                    singleWireComms.Timeout = prevTimeout;
                    RebootingWithBypass = false;
                }
            }
            else
            {
                MessageBox.Show("The selected device model does not support reboot with configuration bypass.",
                "Device Model Unsupported");
            }
        }

        private async void GetIPUsingSingleWire()
        {
            GettingIP = true;
            DeviceIPText = "";

            var prevPersistentComms = singleWireComms.PersistentComms;
            var prevTimeout = singleWireComms.Timeout;
            singleWireComms.Timeout = 200;
            var singleWireDevice = new DXM.Device(singleWireComms);

            var address = await Task.Run(() => { return singleWireDevice.GetDeviceIP(); });
            if (address != null)
            {
                DeviceIPText = "DXM IP Address is " + address.ToString() + ".";
                if (address.ToString() == "0.0.0.0")
                    DeviceIPText += " DXM may be in DHCP mode.";
            }
            else
                DeviceIPText = "Failed to fetch DXM IP Address.";

            singleWireComms.PersistentComms = prevPersistentComms;
            singleWireComms.Timeout = prevTimeout;
            GettingIP = false;
        }

        #endregion

        #region Settings Tab

        #region Cloud

        /// <summary>
        /// Resets the three one-time info flags, so each info box appears at most once after every
        /// setup. It also clears the cloud credentials and builds all cloud and certificate
        /// commands. The two device-sending commands are AsyncDeviceCommand; the rest are
        /// ActionCommand.
        /// </summary>
        private void SetupSettingsCloud()
        {
            cloudRegAuthMessageShown = false;
            reqAuthMQTTMessageShown = false;
            useCertificatesMQTTMessageShown = false;

            CloudUsername = string.Empty;
            CloudPass = string.Empty;

            SendCloudAuthCommand = new AsyncDeviceCommand(SendCloudAuth);
            SetPushMethodCommand = new ActionCommand(SetPushMethod);
            UpdateConfigSMSSupportCommand = new ActionCommand(UpdateConfigSMSSupport);
            ResetAPNCommand = new ActionCommand(ResetAPN);
            SettingsSiteIdClearGuidCommand = new ActionCommand(SettingsSiteIdClearGuid);
            SetCloudReqAuth_CheckedCommand = new ActionCommand(SetCloudReqAuth_Checked);
            SetPrintDebugMQTT_Command = new ActionCommand(SetPrintDebugMQTT);
            SetReqAuthMQTT_CheckedCommand = new ActionCommand(SetReqAuthMQTT_Checked);
            SetUseCertificatesMQTT_CheckedCommand = new ActionCommand(SetUseCertificatesMQTT_Checked);

            PacketFormatChangedCommand = new ActionCommand(PacketFormatChanged);
            SendCertificateFileCommand = new ActionCommand(SendCertificateFile);
            CheckForCertificatesCommand = new ActionCommand(CheckForCertificates);
            SendMQTTPassCommand = new AsyncDeviceCommand(SendMQTTPass);

            CertificateFileButtonsEnabled = true;
            CheckForCertificatesResult = "";
        }

        /// <summary>
        /// Silently keeps only the first 30 characters; a 35-character entry is stored as its first
        /// 30. A null value is not accepted, because reading its Length throws.
        /// </summary>
        public string CloudUsername
        {
            get { return _CloudUsername; }
            set
            {
                if (value.Length > 30)
                    _CloudUsername = value.Substring(0, 30);
                else
                    _CloudUsername = value;
                NotifyPropertyChanged("CloudUsername");
            }
        }

        /// <summary>
        /// Truncated to 30 characters like CloudUsername. Sent to the device by SendCloudAuth.
        /// </summary>
        public string CloudPass
        {
            get { return _CloudPass; }
            set
            {
                if (value.Length > 30)
                    _CloudPass = value.Substring(0, 30);
                else
                    _CloudPass = value;
                NotifyPropertyChanged("CloudPass");
            }
        }

        /// <summary>
        /// This and the other command properties below are assigned only in SetupSettingsCloud.
        /// </summary>
        public ICommand SendCloudAuthCommand { get; private set; }
        public ICommand SettingsSiteIdClearGuidCommand { get; private set; }
        public ICommand SetPushMethodCommand { get; private set; }
        /// <summary>
        /// Reads the item's Content through reflection and matches it against the three labels.
        /// Convert.ToString turns a null argument or missing Content into an empty string, so those
        /// cases, and any unmatched text, fall to HTTP. Choosing either MQTT option also resets
        /// MainMQTT to that option's defaults, which replaces earlier MQTT settings.
        /// </summary>
        public void SetPushMethod(object pushMethodDropdown)
        {
            switch (Convert.ToString(pushMethodDropdown?.GetType().GetProperty("Content")?.GetValue(pushMethodDropdown, null)))
            {
                case "MQTT - Sparkplug B":
                    ConfigFile.ExternalCommsFile.PushMethod = CloudPushMethod.MQTT_SparkplugB;
                    ConfigFile.ExternalCommsFile.MainMQTT.SetToSparkplugBDefaults();
                    break;

                case "MQTT - AWS IoT Core":
                    ConfigFile.ExternalCommsFile.PushMethod = CloudPushMethod.MQTT_AWS;
                    ConfigFile.ExternalCommsFile.MainMQTT.SetToAWSDefaults();
                    break;

                case "HTTP Cloud Push":
                default:
                    ConfigFile.ExternalCommsFile.PushMethod = CloudPushMethod.HTTP;
                    break;
            }

            // Raised under the name "SetPushMethod" rather than a property name, for bindings that
            // listen for that name.
            NotifyPropertyChanged("SetPushMethod");
        }
        public ICommand UpdateConfigSMSSupportCommand { get; private set; }
        /// <summary>
        /// The newCellModule argument is ignored; SMS support is recomputed from
        /// ConfigFile.CurrentDeviceType.
        /// </summary>
        private void UpdateConfigSMSSupport(object newCellModule)
        {
            ConfigFile.UpdateSMSSupport(ConfigFile.CurrentDeviceType);
        }
        public ICommand ResetAPNCommand { get; private set; }
        /// <summary>
        /// Sets APNPass to the second item of the tuple stored for the currently selected cell
        /// module in CellModuleOptions.
        /// </summary>
        private void ResetAPN()
        {
            ConfigFile.ExternalCommsFile.MainServerParams.APNPass = ConfigFile.ExternalCommsFile.MainServerParams.CellModuleOptions[ConfigFile.ExternalCommsFile.MainServerParams.CellModuleName].Item2;
        }

        public ICommand SetCloudReqAuth_CheckedCommand { get; private set; }
        /// <summary>
        /// Shows the note only the first time after SetupSettingsCloud, since the flag is set right
        /// after the box closes.
        /// </summary>
        private void SetCloudReqAuth_Checked()
        {
            if (!cloudRegAuthMessageShown)
            {
                MessageBox.Show("Username and password are NOT stored in the XML file.  After entering username and password, send the data to the connected device by pressing the \"Send Authentication\" button.",
                    "Authentication information is separate from XML data");
                cloudRegAuthMessageShown = true;
            }
        }

        public ICommand SetPrintDebugMQTT_Command { get; private set; }
        /// <summary>
        /// Convert.ToBoolean maps a null argument to false and accepts a bool or the text
        /// "True"/"False". Other strings throw FormatException.
        /// </summary>
        private void SetPrintDebugMQTT(object enablePrintDebug)
        {
            if (Convert.ToBoolean(enablePrintDebug))
                ConfigFile.ExternalCommsFile.MainHTTPPush.Debug = true;
            else
                ConfigFile.ExternalCommsFile.MainHTTPPush.Debug = false;
        }

        public ICommand SetReqAuthMQTT_CheckedCommand { get; private set; }
        /// <summary>
        /// One-time reminder that the MQTT password is sent separately; reset by
        /// SetupSettingsCloud.
        /// </summary>
        private void SetReqAuthMQTT_Checked()
        {
            if (!reqAuthMQTTMessageShown)
            {
                MessageBox.Show("Password is NOT stored in the XML file.  After entering username and password, send the password to the connected device by pressing the \"Send Password\" button.",
                    "Authentication password is separate from XML data");
                reqAuthMQTTMessageShown = true;
            }
        }

        public ICommand SetUseCertificatesMQTT_CheckedCommand { get; private set; }
        /// <summary>
        /// One-time warning shown the first time certificates are enabled after SetupSettingsCloud.
        /// </summary>
        private void SetUseCertificatesMQTT_Checked()
        {
            if (!useCertificatesMQTTMessageShown)
            {
                MessageBox.Show("MQTT certificates are now enabled. After sending this configuration to the connected DXM, use the buttons below to send your certificate files.  Please note that the DXM will not be able to publish data if this checkbox is checked and the DXM lacks certificate files.",
                    "Sending certificate files for MQTT");
                useCertificatesMQTTMessageShown = true;
            }
        }

        /// <summary>
        /// Does nothing unless both the username and password contain non-whitespace text. The
        /// values are copied into locals before Task.Run, so the background call sees what was
        /// entered at the time of the click. A reboot is offered only if the device accepted the
        /// data and the operation was not cancelled. The reminder to upload a configuration file
        /// follows every successful send, whether or not the user rebooted.
        /// </summary>
        private async Task SendCloudAuth()
        {
            if (!string.IsNullOrWhiteSpace(CloudUsername) && !string.IsNullOrWhiteSpace(CloudPass))
            {
                // Replaces the app-wide source so other code can cancel this operation. It is
                // disposed at the end of this method.
                _AppwideTokenSource = new CancellationTokenSource();
                string user = CloudUsername;
                string pass = CloudPass;
                var token = _AppwideTokenSource.Token;
                SetupDeterminateProgBar();
                AddToAppWatcher("Settings - Write cloud authentication setting.", DisplayStatus.Info, AppwatcherDisplay.ShowOnMain);
                if (await Task.Run(() => { return _mainDevice.SetPushAuth(user, pass, token); }) && !_AppwideTokenSource.IsCancellationRequested)
                {
                    // The reboot is skipped when the user answers No or cancellation was requested
                    // while the dialog was open.
                    if (MessageBox.Show("Authentication data successfully transmitted.  The device must reboot before the changes go into effect. Reboot device?",
                        "Reboot device?", MessageBoxButton.YesNo) == MessageBoxResult.Yes && !token.IsCancellationRequested)
                    {
                        if (await Task.Run(() => { return _mainDevice.RebootDevice(token); }))
                            AddToAppWatcher("Write cloud authentication success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                        else
                            AddToAppWatcher("Write cloud authentication failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                    }
                    else
                    {
                        AddToAppWatcher("Write cloud authentication success, no reboot.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                    }
                    MessageBox.Show("You must save a configuration file and upload it to the device to fully enable cloud authentication.",
                    "Upload configuration file");
                }
                else
                {
                    AddToAppWatcher("Transmit authentication data failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                }
                CleanupDeterminateProgBar();
                _AppwideTokenSource.Dispose();
            }
        }

        private void SettingsSiteIdClearGuid()
        {
            // new Guid() produces Guid.Empty rather than a freshly generated identifier.
            ConfigFile.ExternalCommsFile.MainHTTPPush.IDGuid = new Guid();
        }

        #endregion

        #region Certificates (HTTPS)
        public ICommand PacketFormatChangedCommand { get; private set; }

        public void PacketFormatChanged()
        {
            // Only the JSON format enables the certificate controls. Every other format
            // disables them.
            switch (ConfigFile.ExternalCommsFile.MainHTTPPush.VendorAsEnum)
            {
                case PushFormat.JSON:  
                    PacketFormatSupportsCertificates = true;
                    break;
                 default:
                    PacketFormatSupportsCertificates = false;
                    break;
            }
        }

        /// <summary>
        /// Holds only the local file name without its path. It is set by SendCertificateFile only
        /// after the device reports a successful upload. The private-key and root CA names below
        /// follow the same rule.
        /// </summary>
        public string CertificateFileName
        {
            get { return _certificateFileName; }
            set
            {
                _certificateFileName = value;
                NotifyPropertyChanged("CertificateFileName");
            }
        }

        public string PrivateKeyFileName
        {
            get { return _privateKeyFileName; }
            set
            {
                _privateKeyFileName = value;
                NotifyPropertyChanged("PrivateKeyFileName");
            }
        }

        public string RootCAFileName
        {
            get { return _rootCAFileName; }
            set
            {
                _rootCAFileName = value;
                NotifyPropertyChanged("RootCAFileName");
            }
        }

        /// <summary>
        /// Set to true in SetupSettingsCloud.
        /// </summary>
        public bool CertificateFileButtonsEnabled
        {
            get { return _certificateFileButtonsEnabled; }
            set
            {
                _certificateFileButtonsEnabled = value;
                NotifyPropertyChanged("CertificateFileButtonsEnabled");
            }
        }

        /// <summary>
        /// Set to "Checking for certificates..." while CheckForCertificates runs, then replaced
        /// with its final summary.
        /// </summary>
        public string CheckForCertificatesResult
        {
            get { return _checkForCertificatesResult; }
            set
            {
                _checkForCertificatesResult = value;
                NotifyPropertyChanged("CheckForCertificatesResult");
            }
        }

        /// <summary>
        /// Updated only by PacketFormatChanged; true just for the JSON format.
        /// </summary>
        public bool PacketFormatSupportsCertificates
        {
            get { return _packetFormatSupportsCertificates; }
            set
            {
                _packetFormatSupportsCertificates = value;
                NotifyPropertyChanged("PacketFormatSupportsCertificates");
            }
        }

        public ICommand SendCertificateFileCommand { get; private set; }

        /// <summary>
        /// The parameter must be one of the strings "Certificate", "Private Key" or "Root CA". Any
        /// other value or type leaves the filter empty, and nothing happens. All three filters
        /// accept every extension. Each type is uploaded under a fixed device name in iot/certs,
        /// and its display name is updated only when the upload succeeds.
        /// </summary>
        private async void SendCertificateFile(object fileType)
        {
            if (fileType != null && fileType is string)
            {
                var fileFilter = "";
                switch ((string)fileType)
                {
                    case "Certificate":
                        fileFilter = "Certificate (*.*)|*.*";
                        break;
                    case "Private Key":
                        fileFilter = "Private Key (*.*)|*.*";
                        break;
                    case "Root CA":
                        fileFilter = "Root CA (*.*)|*.*";
                        break;
                    default:
                        break;
                }

                if (fileFilter != "")
                {
                    OpenFileDialog dlg = new OpenFileDialog
                    {
                        Filter = fileFilter,
                        Title = "Upload " + (string)fileType + " file"
                    };

                    if (dlg.ShowDialog() == true)
                    {                      
                        // This initial value is always overwritten, because only the three named
                        // types reach this point and each one sets the result.
                        FileSystemResult fileUploadResult = DXM.Device.FileSystemResult.Success;

                        switch ((string)fileType)
                        {
                            case "Certificate":
                                fileUploadResult = await GenericFileUpload(dlg.FileName, (string)fileType, "iot/certs/cert.pem");
                                if (fileUploadResult == DXM.Device.FileSystemResult.Success)
                                    CertificateFileName = Path.GetFileName(dlg.FileName);
                                break;
                            case "Private Key":
                                fileUploadResult = await GenericFileUpload(dlg.FileName, (string)fileType, "iot/certs/privkey.pem");
                                if (fileUploadResult == DXM.Device.FileSystemResult.Success)
                                    PrivateKeyFileName = Path.GetFileName(dlg.FileName);
                                break;
                            case "Root CA":
                                fileUploadResult = await GenericFileUpload(dlg.FileName, (string)fileType, "iot/certs/rootCA.pem");
                                if (fileUploadResult == DXM.Device.FileSystemResult.Success)
                                    RootCAFileName = Path.GetFileName(dlg.FileName);
                                break;
                            default:
                                break;
                        }

                        // Only the unsupported result gets an extra message here;
                        // GenericFileUpload already reports other failures itself.
                        if (fileUploadResult == DXM.Device.FileSystemResult.FailUnsupported)
                            MessageBox.Show("Failed to send " + (string)fileType + " file. The " + 
                                "connected DXM's firmware may not support HTTPS certificates.");
                    }
                }
            }
        }

        public ICommand CheckForCertificatesCommand { get; private set; }

        /// <summary>
        /// Directory on the device that holds the certificate files (cert.pem, privkey.pem, rootCA.pem).
        /// </summary>
        private const string CONNECT_CERT_DIRECTORY_NAME = "iot/certs";

        /// <summary>
        /// Runs only when the device supports MQTT. It lists the certificate directory on the DXM
        /// and reports which of cert.pem, privkey.pem and rootCA.pem are absent. If only cert.pem
        /// exists, the result lists "Private Key File" and "Root CA File" on separate lines. The
        /// log file selector is disabled for the duration.
        /// </summary>
        private async void CheckForCertificates()
        {
            if (SupportsMQTT)
            {
                _AppwideTokenSource = new CancellationTokenSource();
                SetupDeterminateProgBar();
                LogFileSelectorActive = false;
                CheckForCertificatesResult = "Checking for certificates...";
                // Stays as the shown result whenever the listing does not succeed or an exception
                // is thrown.
                var resultText = "Failed to check certificates on connected DXM.";
                try
                {
                    {
                        var token = _AppwideTokenSource.Token;
                        var directoryList = new List<FileSystemEntry>();
                        // directoryList is captured by the lambda and filled through the out
                        // parameter, so the UI thread reads the listing after the await.
                        var result = await Task.Run(() => { return _mainDevice.DirectoryListingVerbose(out directoryList, CONNECT_CERT_DIRECTORY_NAME, token); });

                        if (result == DXM.Device.FileSystemResult.Success)
                        {
                            // Names are compared exactly as returned by the listing, so a
                            // differently cased name counts as missing.
                            var existingCertificateNames = directoryList.Select(f => f.Name).ToList();
                            var missingCertificates = new List<string>();
                            if (!existingCertificateNames.Contains("cert.pem"))
                                missingCertificates.Add("Certificate File");
                            if (!existingCertificateNames.Contains("privkey.pem"))
                                missingCertificates.Add("Private Key File");
                            if (!existingCertificateNames.Contains("rootCA.pem"))
                                missingCertificates.Add("Root CA File");

                            if (missingCertificates.Count > 0)
                            {
                                resultText = "DXM is missing the following certificates:\r\n";
                                resultText += string.Join("\r\n", missingCertificates);
                            }
                            else
                                resultText = "All three certificate files are present on the DXM.";
                        }

                        if (result == DXM.Device.FileSystemResult.Success)
                            AddToAppWatcher("Check for certificates success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                        else
                        {
                            // A non-success listing is reported to Sentry as an event, and a
                            // thrown exception is reported in the catch below.
                            SendSentryEvent("Check for certificates error",
                                new Dictionary<string, string> { { "ExcDetails", "Check for certificates error - Failed to read certificate file list." } },
                                Sentry.SentryLevel.Error);
                            AddToAppWatcher("Check for certificates failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        }

                    }
                }
                catch (Exception x)
                {
                    SendSentryException(x, new Dictionary<string, string> { { "ExcDetails", "Log selection error - Failed to read log file list." } });
                    _mainDevice.CommsBuffer.Add("Settings - Check for certificates. Exception occured: " + x.Message);
                    AddToAppWatcher("Check for certificates failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                }
                // Runs after both the normal and the exception path, because the catch does not
                // rethrow.
                CheckForCertificatesResult = resultText;
                _AppwideTokenSource.Dispose();
                CleanupDeterminateProgBar();
                LogFileSelectorActive = true;
            }
        }

        /// <summary>
        /// Returns FailLocalFileOpen, after a message, when the local file is missing. In that case
        /// no progress bar or token source is created. Otherwise the file is uploaded into
        /// CONNECT_CERT_DIRECTORY_NAME and the device's result is returned, and any exception
        /// returns FailFileTransfer. Only the file-name part of destinationFileName is used:
        /// "iot/certs/privkey.pem" becomes the name "privkey.pem" in directory "iot/certs/".
        /// </summary>
        private async Task<DXM.Device.FileSystemResult> GenericFileUpload(string fileName, string fileType, string destinationFileName)
        {
            if (!File.Exists(fileName))
            {
                MessageBox.Show("File not found.  File unchanged.",
                    "File not found");
                return DXM.Device.FileSystemResult.FailLocalFileOpen;
            }
            else
            {
                try
                {
                    _AppwideTokenSource = new CancellationTokenSource();
                    var token = _AppwideTokenSource.Token;
                    SetupDeterminateProgBar();
                    AddToAppWatcher("Settings - Send MQTT certificate file.", DisplayStatus.Info, AppwatcherDisplay.ShowOnMain);

                    // destinationFileName is a file in CONNECT_CERT_DIRECTORY_NAME.
                    var result = await Task.Run(() => { return _mainDevice.GenericFileUpload(fileName, Path.GetFileName(destinationFileName), CONNECT_CERT_DIRECTORY_NAME + "/", token, IntProgBarUpdater); });

                    // A cancelled upload follows the failure branch, but the returned value is
                    // still the device result.
                    if (result == DXM.Device.FileSystemResult.Success && !_AppwideTokenSource.IsCancellationRequested)
                    {
                        if (MessageBox.Show("Cloud certificate file successfully transmitted.  The device must reboot before the changes go into effect. Reboot device?",
                            "Upload complete", MessageBoxButton.YesNo) == MessageBoxResult.Yes && !token.IsCancellationRequested)
                        {
                            if (await Task.Run(() => { return _mainDevice.RebootDevice(token); }))
                                AddToAppWatcher("Write cloud certificate file success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                            else
                                AddToAppWatcher("Write cloud certificate file failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        }
                        else
                        {
                            AddToAppWatcher("Write cloud certificate success, no reboot.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                        }
                        
                    }
                    else
                    {
                        AddToAppWatcher("Transmit cloud certificate file failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        MessageBox.Show("Content was not sent.  Please try again.", "Failed to Send Content");
                    }
                    CleanupDeterminateProgBar();
                    _AppwideTokenSource.Dispose();

                    return result;
                }
                catch (FileFormatException ex)
                {
                    SendSentryException(ex, new Dictionary<string, string> { { "ExcDetails", "Generic file upload error - " + (string)fileType } });
                    _mainDevice.CommsBuffer.Add("Settings - " + fileType + ". Exception occured: " + ex.Message);
                    AddToAppWatcher("Transmit cloud certificate file failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                    MessageBox.Show("Content was not sent.  Please try again.", "Failed to Send Content");
                }
                catch (Exception ex)
                {
                    SendSentryException(ex, new Dictionary<string, string> { { "ExcDetails", "Generic file upload error - " + (string)fileType } });
                    AddToAppWatcher("Transmit cloud certificate file failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                    MessageBox.Show("Content was not sent.  Please try again.", "Failed to Send Content");
                }

                // Reached only after one of the catch blocks has handled an exception.
                return DXM.Device.FileSystemResult.FailFileTransfer;
            }
        }
        #endregion

        #region MQTT Connection Status

        /// <summary>
        /// Truncated to 30 characters like the cloud credentials. The note shown by
        /// SetReqAuthMQTT_Checked says this password is not stored in the XML file.
        /// </summary>
        public string MQTTPass
        {
            get { return _mqttPass; }
            set
            {
                if (value.Length > 30)
                    _mqttPass = value.Substring(0, 30);
                else
                    _mqttPass = value;
                NotifyPropertyChanged("MQTTPass");
            }
        }

        /// <summary>
        /// Bound in SetupSettingsCloud to SendMQTTPass as an AsyncDeviceCommand.
        /// </summary>
        public ICommand SendMQTTPassCommand { get; private set; }

        #endregion

        #endregion
    }
}
