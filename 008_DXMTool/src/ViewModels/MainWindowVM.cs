/*
 * Main-window view model: it builds one device view model per supported model, swaps the start
 * page in and out of the shared BaseVM slots on disconnect or return to model selection, and
 * drives reboot, file, exit, help and update-check actions from bound commands. The Modify
 * Multiple tabs keep their form state in ModifyMultiple* properties; the Change commands turn each
 * chosen field into string parameters and pass them to RangedPropertyChange. That method parses
 * the parameters, applies them to every local register whose ID lies in the selected range, and
 * then lets the caller refresh the register views. The constructor must run first: it creates
 * ConfigFile, which RangedPropertyChange reads, and it wires every command.
 */
using DX80;
using DXMTool.CustomControlViews;
using DXMTool.CustomControlViewModels;
using DXMXML;
using Microsoft.Win32;
using Sentry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.Http;
using protocols = Protocols;
using System.Xml;

namespace DXMTool.ViewModels
{
    /// <summary>
    /// View model behind the main window; it derives from BaseVM, whose static slots
    /// (CurrentDeviceVM, TabControlDefaultVM, DeviceModel) it replaces whenever the active device
    /// model changes.
    /// </summary>
    public class MainWindowVM : BaseVM
    {
        #region Page Types

        #region Enums

        /// <summary>
        /// Backing field for UpdateAvailable; it stays false until the update check started in
        /// Window_Loaded finishes and finds a newer release.
        /// </summary>
        private bool _updateAvailable;

        /// <summary>
        /// A member of an enumeration of registers values that are editable by the Modify Multiple registers tab.
        /// </summary>
        public enum RegisterProps
        {
            /// <summary>
            /// The variable name of the registers to be changes.
            /// </summary>
            Name,
            /// <summary>
            /// The setting of the SD card logging field of the registers to be changed.
            /// </summary>
            [Description("SD Card Logging")]
            SD_Card_Logging = 1,
            /// <summary>
            /// The setting of the protocol IO field of the registers to be changed.
            /// </summary>
            [Description("Protocol IO")]
            ProtocolIO = 2,
            /// <summary>
            /// The setting of the constant value fileld of the registers to be changed.
            /// </summary>
            [Description("Constant Value")]
            Constant_Value = 3,
            /// <summary>
            /// The setting of the host timeout field of the registers to be changed.
            /// </summary>
            [Description("Host Timeout")]
            Host_Timeout = 4,
            /// <summary>
            /// The setting of the units field of the registers to be changed.
            /// </summary>
            Units = 5,
            /// <summary>
            /// The setting of the sign type field of the registers to be changed.
            /// </summary>
            [Description("Sign Type")]
            Sign_Type = 6,
            /// <summary>
            /// The setting of the scaling field of the registers to be changed.
            /// </summary>
            Scaling = 7,
            /// <summary>
            /// The setting of the cloud settings field of the registers to be changed.
            /// </summary>
            [Description("Cloud Settings")]
            Cloud_Settings = 8,
            /// <summary>
            /// The setting of the LCD permissions field of the registers to be changed.
            /// </summary>
            [Description("LCD Permissions")]
            LCD_Permissions = 9,
            /// <summary>
            /// The setting of the counter field of the registers to be changed.
            /// </summary>
            [Description("Timer")]
            Counter = 10,
            /// <summary>
            /// The setting of the tag field of the registers to be changed.
            /// </summary>
            [Description("Group")]
            Tag = 11,

            /// <summary>
            /// Values 12 to 15 are the MQTT fields; only ModifyMultipleMQTTAction requests them,
            /// and their Description text is what RangedPropertyChange puts into its status
            /// messages.
            /// </summary>
            [Description("Push MQTT")]
            Push_MQTT = 12,

            /// <summary>
            /// MQTT push group number of the registers, carried as an unsigned integer in text
            /// form.
            /// </summary>
            [Description("Push Group MQTT")]
            PushGroup_MQTT = 13,

            /// <summary>
            /// MQTT scale/offset flag of the registers, carried as "True" or "False".
            /// </summary>
            [Description("Scale/Offset MQTT")]
            ScaleOffset_MQTT = 14,

            /// <summary>
            /// MQTT publish-on-change flag of the registers, carried as "True" or "False".
            /// </summary>
            [Description("Publish on Change MQTT")]
            PublishOnChange_MQTT = 15
        }

        #endregion

        #endregion

        #region Commands

        /// <summary>
        /// A command bound to the UploadBootFile command.
        /// </summary>
        public ICommand UploadBootFileCommand { get; private set; }

        /// <summary>
        /// A command bound to the ConfigureUDPWatcher command.
        /// </summary>
        public ICommand ConfigureUDPWatcherCommand { get; private set; }

        /// <summary>
        /// A command bound to the TrafficWatcherCommand.
        /// </summary>
        public ICommand TrafficWatcherCommand { get; private set; }

        /// <summary>
        /// A command bound to the AppWatcherCommand.
        /// </summary>
        public ICommand AppWatcherCommand { get; private set; }

        /// <summary>
        /// A command bound to the RebootCommand.
        /// </summary>
        public ICommand RebootCommand { get; private set; }

        /// <summary>
        /// A private task called in the RebootCommand encapsulating the logic for asking the user to confirm and rebooting
        /// the device.
        /// </summary>
        /// <returns>An empty task. </returns>
        private async Task RebootFunc()
        {
            // The dialog is modal, so nothing is sent to the device unless the user answers Yes;
            // any other answer simply ends the task.
            if (MessageBox.Show("This will reboot the connected DXM.", "Reboot DXM?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Awaited so that the AsyncDeviceCommand that wraps RebootFunc sees the reboot as
                // still running until RebootDevice finishes.
                await RebootDevice();
            }
        }

        /// <summary>
        /// A command bound to the DisconnectCommand.
        /// </summary>
        public ICommand DisconnectCMD { get; private set; }

        /// <summary>
        /// A command bound to the ReturnToDeviceModelSelectionCommand.
        /// </summary>
        public ICommand ReturnToModelSelectionCMD { get; private set; }

        /// <summary>
        /// A private method called in the DisconnectCommand encapsulating the logic for returning to the Device Model Select
        /// screen from the main configuration application after prompting the user to verify.
        /// </summary>
        private void DisconnectCMDImpl()
        {
            if (MessageBox.Show("Disconnecting will clear any unsaved configuration changes and return to the device model selection screen. Proceed?",
                "Device Disconnect Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // The new view model becomes both the tab default and the current device view
                // model, so both refer to one instance. Unlike ReturnToModelSelection, this path
                // keeps the stock configuration and the current file, and it sets DeviceModel to
                // Disconnect. The link is closed and the status says so first; DeviceModelChanged
                // then resets DeviceModel to Please Select, so the next pick is applied in full.
                dxmComms.DisposeConnection();
                dxmComms.Connection = CommsLibNetX.Comms.ConnectionType.None;
                // AsyncDeviceCommand.Connected is a static flag shared by every device command, so
                // it is cleared here together with this view model's own IsConnected.
                AsyncDeviceCommand.Connected = false;
                IsConnected = false;
                ConnectedString = "Not Connected";
                BaseVM.TabControlDefaultVM = new DXMR50OnOrOfflineVM();
                BaseVM.CurrentDeviceVM = BaseVM.TabControlDefaultVM;
                BaseVM.DeviceModel = "Disconnect";
                BaseVM.CurrentDeviceVM.DeviceModelChanged();
            }
        }
        /// <summary>
        /// A private method called in the ReturnToModelSelectionCommand encapsulating the logic for returning to the Device Model Select
        /// screen from the main configuration application after prompting the user to verify.
        /// </summary>
        private void ReturnToModelSelection()
        {
            // Unlike DisconnectCMDImpl, this path leaves the link open and does not change
            // DeviceModel; it only drops the configuration work in progress.
            if (MessageBox.Show("Returning to the model selection screen will clear any unsaved configuration changes. Proceed?",
                "Return to Model Selection", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // The stock configuration is cleared and a new file is started while the old
                // device view model is still current; only after that is a fresh start page made
                // both default and current.
                BaseVM.CurrentDeviceVM.ActiveStockConfiguration = null;
                NewFileAction(false);
                BaseVM.TabControlDefaultVM = new DXMR50OnOrOfflineVM();
                BaseVM.CurrentDeviceVM = BaseVM.TabControlDefaultVM;
            }
        }

        /// <summary>
        /// A command for a user selecting "New" from the File menu
        /// </summary>
        public ICommand NewFileCommand { get; private set; }

        /// <summary>
        /// A command for a user selecting "Save" from the File menu
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// A command for a user selecting "Save As" from the File menu
        /// </summary>
        public ICommand SaveAsCommand { get; private set; }

        /// <summary>
        /// A command for a user selecting "Exit" from the File menu
        /// </summary>
        public ICommand ExitCommand { get; private set; }       


        /// <summary>
        /// A command for a user selecting the edit register type button.
        /// </summary>
        public ICommand EditRegisterSelectionChangedCommand { get; private set; }

        /// <summary>
        /// A command for when the selected item changes for the Modify Multiple Registers tab.
        /// </summary>
        public ICommand ModifyMultipleRangeChangedCommand { get; private set; }

        /// <summary>
        /// Command bound to LaunchHelpFile, which asks before opening the help window.
        /// </summary>
        public ICommand LaunchHelpFileCommand { get; private set; }
        public string HelpFilePath { get; set; }

        /// <summary>
        /// Filters the data sent to the WatcherControl.
        /// </summary>
        /// <param name="obj">The data to be evaluated.</param>
        /// <returns>True or false depending on whether or not a given object should be output to the traffic watcher.</returns>
        private bool FilterUDPControlMessages(object obj)
        {
            // Anything that is not a string passes the filter unchanged.
            bool retval = true;
            if (obj is string)
            {
                string temp = (obj as string);
                // Matching ignores case because both sides are compared in upper case; for example
                // "rx -gs 12" becomes "RX -GS 12", contains "-GS", and is hidden from the UDP
                // watcher.
                retval = !(temp.ToUpperInvariant().Contains("-UDPC") || temp.ToUpperInvariant().Contains("-GS"));
            }
            return retval;
        }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Builds the configuration file, one device view model per model (keyed by its model name,
        /// which PrelimDeviceModel selects), the start page as default and current view model, and
        /// the window's commands.
        /// </summary>
        public MainWindowVM()
        {
            // ConfigFile is created before anything else because RangedPropertyChange and the file
            // actions read ConfigFile.RegisterFile.
            ConfigFile = new MainFile();
            // Fills BaseVM.MainApplicationVersion from the assembly version.
            GUISetup();
            // Static hook that AsyncDeviceCommand calls when the user cancels a running device
            // operation.
            AsyncDeviceCommand.CancellationAction = CancelCurrentCommsOperation;

            // Fifteen model view models are created once and kept for the life of the window, so
            // switching models reuses the same instance each time.
            foreach (DeviceVM vm in new DeviceVM[] { new DXM100VM(), new DXM1000VM(), new DXM100A1VM(), new DXM1200VM(), new DXM1200B2VM(),
                new DXM1200X2VM(), new DXM150VM(), new DXM1500VM(), new DXM700VM(), new DXMR1108KVM(), new DXMR50VM(), new DXMR904KVM(),
                new DXMR904MVM(), new DXMR90xVM(), new R70ERVM() })
            {
                // Keyed by each view model's own DeviceModelName; the indexer assignment means a
                // later entry with the same name would replace an earlier one.
                TabControlDeviceVMs[vm.DeviceModelName] = vm;
            }
            // The start page becomes both the default and the current view model; both slots refer
            // to one instance until a model is chosen.
            TabControlDefaultVM = new DXMR50OnOrOfflineVM();
            CurrentDeviceVM = TabControlDefaultVM;
            DeviceModel = "Please Select";
            // PrelimDeviceModel starts at the same placeholder as DeviceModel, so no model is
            // preselected.
            PrelimDeviceModel = "Please Select";
            ShowMenuBar = true;
            // Creates the edit-register and Modify Multiple commands and resets that form before
            // the window binds to it.
            SetupRegPanel();

            UploadBootFileCommand = new AsyncDeviceCommand(UploadBootFileFunc);
            // The UDP watcher connects over IP, reads from the comms object's UDP buffer, hides
            // control traffic through FilterUDPControlMessages, and opens and closes the listener
            // through dxmComms.
            ConfigureUDPWatcherCommand = new UdpWatcher(dxmComms)
            {
                ConnectOver = LaunchListenerSetupWindow.Medium.IP,
                CommsBuffer = dxmComms.UDPBuffer,
                Filter = FilterUDPControlMessages,
                AsyncConfigureConnectionFunction = dxmComms.OpenUDPListener,
                Unsubscribe = dxmComms.CloseUDPListener
            };
            // Both watchers share one command type and differ only in title and source buffer:
            // device traffic for one, the application log for the other.
            TrafficWatcherCommand = new WatcherCommand() { WatcherTitle = "Traffic", TheSource = dxmComms.CommsBuffer };
            AppWatcherCommand = new WatcherCommand() { WatcherTitle = "Application log", TheSource = ApplicationLog };
            // Reboot runs as an AsyncDeviceCommand, like the boot-file upload, so it goes through
            // the shared device-command handling, including its cancellation hook.
            RebootCommand = new AsyncDeviceCommand(RebootFunc);
            DisconnectCMD = new ActionCommand(DisconnectCMDImpl);
            ReturnToModelSelectionCMD = new ActionCommand(ReturnToModelSelection);
            NewFileCommand = new ActionCommand(NewFileAction);
            OpenFileCommand = new ActionCommand(OpenFileAction);
            SaveCommand = new ActionCommand(SaveAction);
            SaveAsCommand = new ActionCommand(SaveAndAddFileNameAction);
            ExitCommand = new ActionCommand(ExitAction);
            EditRegisterSelectionChangedCommand = new ActionCommand(EditRegisterSelectionChanged);
            ModifyMultipleRangeChangedCommand = new ActionCommand(ModifyMultipleRangeChanged);
            LaunchHelpFileCommand = new ActionCommand(LaunchHelpFile);
            // The update window command takes the main window as its parameter so the dialog can
            // be owned by it.
            OpenUpdateWindowCommand = new ActionCommand(OpenUpdateWindow);
            // The two window commands are bound to the window's Loaded and Closing events.
            Window_LoadedCommand = new ActionCommand(Window_Loaded);
            Window_ClosingCommand = new ActionCommand(Window_Closing);
        }

        /// <summary>
        /// Disposes of this object.
        /// </summary>
        public void Dispose()
        {
            // Standard dispose pattern: release managed resources, then tell the garbage collector
            // that no finalizer needs to run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of this object.
        /// </summary>
        /// <param name="disposing">True if this object should be disposed of, false otherwise.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the managed device object is released, and only when called through
                // Dispose(), not from a finalizer.
                _mainDevice.Dispose();
            }
        }

        #endregion

        #region GUI Methods

        /// <summary>
        /// A command for a user checking for application updates from the help menu
        /// </summary>
        public ICommand OpenUpdateWindowCommand { get; private set; }

        /// <summary>
        /// Download location of a newer release; CheckForUpdates sets it only when the published
        /// version is newer than this assembly.
        /// </summary>
        private string AppUpdatePath { get; set; }
        /// <summary>
        /// Version text read from the update feed; CheckForUpdates sets it whenever the matching
        /// product entry is found, newer or not.
        /// </summary>
        private string AppUpdateVer { get; set; }
        private void GUISetup()
        {
            // The displayed version comes from the executing assembly's version attribute.
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            StringBuilder temp = new StringBuilder();
            temp.AppendFormat("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
            if (ver.Revision != 0)
            {
                temp.AppendFormat(".{0}", ver.Revision);
            }
            BaseVM.MainApplicationVersion = temp.ToString();
        }

        /// <summary>
        /// Exits the application WITHOUT a check on unsaved changes - proceed with caution if another exit method
        /// is ever implemented (e.g. key binding or win32 API menus)
        /// </summary>
        /// <param name="obj">The command parameter.</param>
        private void ExitAction(object obj)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Raises a change notification on every set, so the bound update alert follows the result
        /// of the check started in Window_Loaded.
        /// </summary>
        public bool UpdateAvailable
        {
            get
            {  
                return _updateAvailable; 
            }
            set 
            {
                _updateAvailable = value;
                NotifyPropertyChanged("UpdateAvailable");
            }
        }

        #endregion

        #region Event Handling

        #region Window Event Handling

        /// <summary>
        /// Whenever the Window closes, end the listen threads.
        /// </summary>
        public ICommand Window_ClosingCommand { get; private set; }

        /// <summary>
        /// Whenever the main window closes if the configuration has not been saved, prompt to Save.
        /// </summary>
        private async void Window_Closing()
        {
            // Prompting happens only while the UnSaved flag is set; the Named flag then decides
            // between saving to the known file and asking for a file name.
            if (ConfigFileStatus.HasFlag(ConfigFileState.UnSaved))
            {
                if (ConfigFileStatus.HasFlag(ConfigFileState.Named))
                {
                    // Save with the saved name as parameter.
                    SaveAction(true);
                }
                else
                {
                    // Save and add a name if it isn't currently set.
                    SaveAndAddFileNameAction(true);
                }
            }
            // The token source is disposed only if one exists and cancellation has not been
            // requested; an exception from Dispose is ignored so that closing continues.
            if(_AppwideTokenSource != null && !_AppwideTokenSource.IsCancellationRequested)
            {
                try
                {
                    _AppwideTokenSource.Dispose();
                }
                catch
                {

                }
                // The site-survey stop is sent only inside that token-source check and only while
                // a device is connected.
                if (IsConnected)
                {
                    // A separate comms object is built from the current port, IP address, baud
                    // rate and connection type instead of reusing dxmComms; PersistentComms is
                    // turned on for it.
                    CommsLibNetX.Comms ci = new CommsLibNetX.Comms();
                    ci.CommPort = dxmComms.CommPort;
                    ci.IPAddress = DeviceIP.ToString();
                    ci.IPPort = dxmComms.IPPort;
                    ci.BaudRate = dxmComms.BaudRate;
                    ci.Connection = CurrentConnectionType;
                    ci.PersistentComms = true;
                    DX80.Device dx80Device = new DX80.Device(ci, 40);

                    // Runs on the thread pool so the device call does not block the UI thread.
                    // Because this handler is async void, its caller regains control at this
                    // await, so the save above runs first.
                    await Task.Run(() =>
                        {
                            // The value EndSiteSurvey returns is passed out of the task and the
                            // awaiting code does not use it.
                            return dx80Device.EndSiteSurvey();
                        });
                }
            }
        }

        /// <summary>
        /// A command to be used when loading the main window.
        /// </summary>
        public ICommand Window_LoadedCommand { get; private set; }

        /// <summary>
        /// Whenever the main window loads, set the owner of the watcher windows and check for application updates.
        /// </summary>
        private async void Window_Loaded()
        {
            // The watcher and listener-setup windows get the main window as their class-wide owner
            // before any of them can be opened.
            WatcherCommand.ClassOwner = Application.Current.MainWindow;
            LaunchListenerSetupWindow.ClassOwner = Application.Current.MainWindow;
            // The check runs on the thread pool; CheckForUpdates catches its own exceptions and
            // returns false, so a failed check only leaves UpdateAvailable false.
            UpdateAvailable = await Task.Run(async () => await CheckForUpdates());
        }

        #endregion

        #region Timer Event Handling

        /// <summary>
        /// The event handler for the main status text timer.
        /// </summary>
        /// <param name="sender">The parent object.</param>
        /// <param name="e">The event's parameters.</param>
        void _statusTextUpdateTimer_Tick(object sender, EventArgs e)
        {
            // One-shot timer: each tick clears the fade-out indicator and stops the timer, so it
            // fires once per start.
            StatusTextFadeOutIndicator = false;
            _statusTextUpdateTimer.Stop();
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks to see if the Application has an update available.
        /// </summary>
        /// <returns>True or False depending on whether or not an update is available.</returns>
        private async Task<bool> CheckForUpdates()
        {
            // Stays false unless a product entry with a strictly newer version is found; every
            // failure path also yields false.
            bool retval = false;
            try
            {
                // The update feed address is fixed here and is always fetched with an HTTP GET.
                string updateURL = @"https://updates.contoso.example/cs/idcplg?IdcService=GET_FILE&dDocName=b_4206832&RevisionSelectionMethod=Latest&Rendition=web";
                string responseString = "";
                using (HttpClient client = new HttpClient())
                {
                    // Each check uses its own HttpClient, disposed when the request ends, with a
                    // fixed User-Agent header.
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (compatible; DXMTool55/5.5)");
                    using (HttpResponseMessage response = await client.GetAsync(updateURL))
                    {
                        // A non-success status throws here and is handled by the catch block
                        // below, which reports the error and returns false.
                        response.EnsureSuccessStatusCode();
                        responseString = await response.Content.ReadAsStringAsync();
                    }
                }
                // The feed must be XML with an "updates" element holding "product" elements; a
                // missing element or attribute raises an exception that lands in the catch block.
                XmlDocument results_doc = new XmlDocument();
                results_doc.LoadXml(responseString);
                foreach (XmlNode prod in results_doc.SelectSingleNode("updates").SelectNodes("product"))
                {
                    // Only the first product whose id attribute equals "R50ConfigurationSoftware"
                    // is looked at; the loop breaks after it whatever the outcome.
                    if (prod != null && prod.Attributes["id"].InnerText == "R50ConfigurationSoftware")
                    {
                        AppUpdateVer = prod.Attributes["ver"].InnerText;
                        Version update_version = new Version(AppUpdateVer);
                        Version current_version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                        if (update_version.CompareTo(current_version) <= 0)
                        {
                            break;
                        }
                        else
                        {
                            // The download location is recorded only for a newer release;
                            // OpenUpdateWindow later turns it into a Uri.
                            AppUpdatePath = prod.Attributes["loc"].InnerText;
                            retval = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported to Sentry and written to the application log shown on the
                // main window, and no update is offered.
                SendSentryException(ex, new Dictionary<string, string>() { { "ExcDetails", "Error checking for updates." } });
                AddToAppWatcher(string.Format("Failed to check for application update {0}", ex.Message),
                    DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// The dialog is owned by the passed window only when the command parameter really is a
        /// Window; otherwise it opens without an owner.
        /// </summary>
        private void OpenUpdateWindow(object mainWindow)
        {
            AppUpdateWindow updateWindow;
            if (mainWindow != null && mainWindow is Window)
            {
                updateWindow = new AppUpdateWindow()
                {
                    Owner = mainWindow as Window
                };
            }
            else
            {
                updateWindow = new AppUpdateWindow();
            }
            // The version and download location come from the last CheckForUpdates run that found
            // a newer release.
            updateWindow.DataContext = new AppUpdateWindowVM(AppUpdateVer, new Uri(AppUpdatePath));

            // Modal: the call returns only after the update window is closed.
            updateWindow.ShowDialog();
        }

        private void LaunchHelpFile()
        {
            MessageBoxResult result = MessageBox.Show("The help file will be opened in a separate window. The window will need to be closed separately. Would you like to proceed?",
                "",
                MessageBoxButton.YesNo);
            // The user's answer is sent as a Sentry event before acting on it, so a No is recorded
            // as well as a Yes.
            SendSentryEvent("Clicked Help menu", new Dictionary<string, string>() { { "Opened_HelpFile",  Convert.ToString(result)} }, SentryLevel.Info);
            if (result == MessageBoxResult.Yes)
            {
                // Any exception while creating or showing the help window gives the user a message
                // and is captured in Sentry; an exception from the capture itself is ignored.
                try
                {
                    HelpFile help = new HelpFile();
                    help.Show();
                }
                catch (Exception err)
                {
                    MessageBox.Show("Error: Unable to locate help file. Please update this application if an update alert is visible in the bottom-right of the main window, otherwise contact Contoso support.");
                    try
                    {
                        SentrySdk.CaptureException(err);
                    }
                    catch (Exception)
                    { }
                }
            }
        }
        #endregion

        #region Register Parsing Methods and Members

        /// <summary>
        /// Sets up the edit-register tab and then the Modify Multiple tab; each creates its own
        /// commands and units-field view model.
        /// </summary>
        protected void SetupRegPanel()
        {
            SetupEditRegisterTab();
            SetupModifyMultipleTab();
        }

        #region RegType Functions
        /// <summary>
        /// A command for when someone clicks the "clear register" button.
        /// </summary>
        public ICommand ClearSelectedRegisterCommand { get; private set; }

        private void SetupEditRegisterTab()
        {
            ClearSelectedRegisterCommand = new ActionCommand(ClearSelectedRegister);
            // When the units picker changes, the new units go straight into the register being
            // edited and every register view is refreshed so the change shows at once.
            EditRegisterUnitsFieldVM = new UnitsFieldVM(value =>
            {
                EditRegister_ActivePresenter.Units = value;
                CurrentDeviceVM.RefreshAllRegisterViews();
            });

        }

        /// <summary>
        /// Clears the register being edited, resets the units picker to "None" so it matches, and
        /// refreshes every register view.
        /// </summary>
        public void ClearSelectedRegister()
        {
            EditRegister_ActivePresenter.Clear(false);
            // The null check lets this run even when the units-field view model has not been
            // created yet.
            if (EditRegisterUnitsFieldVM != null)
            {
                EditRegisterUnitsFieldVM.UnitsField = "None";
            }
            CurrentDeviceVM.RefreshAllRegisterViews();
        }
        #endregion

        #region Modify Multiple Functions
        /// <summary>
        /// A command for when someone clicks the "Change" button for the ModifyMultiple page.
        /// </summary>
        public ICommand ModifyMultipleChangeCommand { get; private set; }

        /// <summary>
        /// A command for when someone clicks the "Reset" button for the ModifyMultiple page.
        /// </summary>
        public ICommand ModifyMultipleResetCommand { get; private set; }

        /// <summary>
        /// A command for when someone clicks the "Change" button for the ModifyMultiple MQTT page
        /// </summary>
        public ICommand ModifyMultipleMQTTChangeCommand { get; private set; }

        /// <summary>
        /// A command for when someone clicks the "Reset" button for the MQTT ModifyMultiple page.
        /// </summary>
        public ICommand ModifyMultipleMQTTResetCommand { get; private set; }

        /// <summary>
        /// ResetModifyMultipleAction runs before ModifyMultipleUnitsFieldVM is created, so on this
        /// first call its null check skips the picker, which starts in its own initial state.
        /// </summary>
        private void SetupModifyMultipleTab()
        {
            ResetModifyMultipleAction();
            ModifyMultipleStatusString = string.Empty;
            ModifyMultipleChangeCommand = new ActionCommand(ModifyMultipleAction);
            ModifyMultipleResetCommand = new ActionCommand(ResetModifyMultipleAction);
            ModifyMultipleMQTTChangeCommand = new ActionCommand(ModifyMultipleMQTTAction);
            ModifyMultipleMQTTResetCommand = new ActionCommand(ResetModifyMultipleMQTTAction);
            // The picker's callback only stores the chosen units; they are applied to registers
            // when the Change command runs.
            ModifyMultipleUnitsFieldVM = new UnitsFieldVM(value =>
            {
                ModifyMultipleUnits = value;
            });
        }

        /// <summary>
        /// Each field is handled in a fixed order: Set sends its form values as strings, Default
        /// sends an empty list so that RangedPropertyChange takes values from the first register,
        /// and Unchanged does nothing; the list is cleared after each Set so the next field starts
        /// from index 0.
        /// </summary>
        protected void ModifyMultipleAction(object obj)
        {
            LastAppResultString = string.Empty;
            List<string> parms = new List<string>();
            string retval = "Registers successfully modified.";

            // Modify the names of the registers.
            switch (ModifyMultipleNameChange)
            {
                // A name error blocks only the name change; the fields after it are still applied
                // and the status reports the error.
                case ChangeState.Set:
                    if (!ModifyMultipleNameError)
                    {
                        // Parameter order must match what RangedPropertyChange reads for Name:
                        // base name at 0, increment flag as "True" or "False" at 1, and start
                        // number at 2.
                        parms.Add(ModifyMultipleName);
                        parms.Add(ModifyMultipleIncrementName.ToString());
                        parms.Add(ModifyMultipleNameIncrementStart.ToString());
                        // The status string RangedPropertyChange returns is not used; the tab's
                        // status only reflects the name, group and units validation errors set in
                        // this method.
                        RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Name, ChangeState.Set, parms);
                        parms.Clear();
                    }
                    else
                    {
                        retval = "Failed to modify registers: Invalid name.";
                    }
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Name, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the Register Groups/Tags of the registers.
            switch (ModifyMultipleRegisterGroupChange)
            {
                case ChangeState.Set:
                    if (!ModifyMultipleTagError)
                    {
                        // The register group is passed as given; RangedPropertyChange accepts any
                        // non-null text, including an empty string.
                        parms.Add(ModifyMultipleTag);
                        RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Tag, ChangeState.Set, parms);
                        parms.Clear();
                    }
                    else
                    {
                        retval = "Failed to modify registers: Invalid register group.";
                    }
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Tag, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the Constant/Counter value.
            switch (ModifyMultipleConstantOrTimerChange)
            {
                case ChangeState.Set:
                    // The counter choice travels as its enum member name and is turned back into
                    // the enum with Enum.Parse in RangedPropertyChange.
                    parms.Add(ModifyMultipleSelectedCounterValue.ToString());
                    // The Constant/Timer section of this form is sent as RegisterProps.Counter: a
                    // Set switches the registers to the chosen counter, and a Default returns
                    // counter registers to Constant.
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Counter, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Counter, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the units.
            switch (ModifyMultipleUnitsChange)
            {
                case ChangeState.Set:
                    if (!ModifyMultipleUnitsError)
                    {
                        // Units must be non-blank to be applied; RangedPropertyChange rejects
                        // blank or whitespace text even when the form reports no error.
                        parms.Add(ModifyMultipleUnits);
                        RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Units, ChangeState.Set, parms);
                        parms.Clear();
                        // Assigning the property to itself runs its setter again with the same
                        // presenter, after the units of the registers in the range have changed.
                        EditRegister_ActivePresenter = EditRegister_ActivePresenter;
                    }
                    else
                    {
                        retval = "Failed to modify registers: Invalid units.";
                    }
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Units, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the Sign Type of the registers.
            switch (ModifyMultipleSignChange)
            {
                case ChangeState.Set:
                    // The sign type goes as its list index, for example "0" for Unsigned, and is
                    // parsed back with int.TryParse.
                    parms.Add(ModifyMultipleSignTypeIndex.ToString());
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Sign_Type, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Sign_Type, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the Scale Type of the registers.
            switch (ModifyMultipleScalingChange)
            {
                case ChangeState.Set:
                    // Three values in a fixed order: the operation's enum name, then the scale
                    // value and the offset, which RangedPropertyChange parses with the application
                    // output culture.
                    parms.Add(ModifyMultipleScaleOperation.ToString());
                    parms.Add(ModifyMultipleScaleValue.ToString());
                    parms.Add(ModifyMultipleScaleOffset.ToString());
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Scaling, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Scaling, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the LCD permissions of the registers. 
            switch (ModifyMultipleLCDChange)
            {
                case ChangeState.Set:
                    // LCD permissions go as the enum's text; RangedPropertyChange parses it
                    // ignoring case, and a result of None also removes each register from the
                    // display registers.
                    parms.Add(ModifyMultipleLCDPerms.ToString());
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.LCD_Permissions, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.LCD_Permissions, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the cloud settings of the registers. 
            switch (ModifyMultipleCloudSettingsChange)
            {
                case ChangeState.Set:
                    parms.Add(ModifyMultipleCloudSettings.ToString());
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Cloud_Settings, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Cloud_Settings, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the SD Logging of the registers.
            switch (ModifyMultipleSDLoggingChange)
            {
                case ChangeState.Set:
                    parms.Add(ModifyMultipleLogValues.ToString());
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.SD_Card_Logging, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.SD_Card_Logging, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the ProtocolIO of the registers. 
            switch (ModifyMultipleProtocolIOChange)
            {
                case ChangeState.Set:
                    parms.Add(ModifyMultipleProtocolIO.ToString());
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.ProtocolIO, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.ProtocolIO, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Views are refreshed once, after every field has been applied, rather than once per
            // field.
            CurrentDeviceVM.RefreshAllRegisterViews();
            // If more than one validation error occurred, the status shows the last one; otherwise
            // it reports success.
            ModifyMultipleStatusString = retval;
        }

        /// <summary>
        /// Returns the Modify Multiple tab to the default state.
        /// </summary>
        public static void ResetModifyMultipleAction()
        {
            // Static, so it can only touch static state; the form properties it resets are static,
            // and the MQTT page has its own reset method.
            LastAppResultString = string.Empty;
            // Modify the names of the registers.
            ModifyMultipleNameChange = ChangeState.Unchanged;
            ModifyMultipleName = string.Empty;
            ModifyMultipleIncrementName = false;
            // Automatic numbering restarts at 1.
            ModifyMultipleNameIncrementStart = 1;

            // Modify the Register Groups/Tags of the registers.
            ModifyMultipleRegisterGroupChange = ChangeState.Unchanged;
            ModifyMultipleTag = string.Empty;

            // Modify the Constant/Counter value.
            ModifyMultipleConstantOrTimerChange = ChangeState.Unchanged;
            // The constant/timer choice goes back to Counter at the 100 ms setting, while the
            // section stays Unchanged.
            ModifyMultipleConstantOrCounterSelection = LocalRegister.ConstantOrCounter.Counter;
            ModifyMultipleSelectedCounterValue = LocalRegister.CounterValues.onehundredms;

            // Modify the units.
            ModifyMultipleUnitsChange = ChangeState.Unchanged;
            // Units go back to "None", and so does the picker once it exists.
            ModifyMultipleUnits = "None";
            if (ModifyMultipleUnitsFieldVM != null)
            {
                ModifyMultipleUnitsFieldVM.UnitsField = "None";
            }

            // Modify the Sign Type of the registers.
            ModifyMultipleSignChange = ChangeState.Unchanged;
            ModifyMultipleSignTypeIndex = 0; // 0 corresponds to Unsigned.

            // Modify the Scale Type of the registers.
            ModifyMultipleScalingChange = ChangeState.Unchanged;
            ModifyMultipleScaleOperation = LocalRegister.ScaleOperation.None;
            // Scale value and offset go back to 0 with no scale operation.
            ModifyMultipleScaleValue = 0;
            ModifyMultipleScaleOffset = 0;

            // Modify the LCD permissions of the registers. 
            ModifyMultipleLCDChange = ChangeState.Unchanged;
            ModifyMultipleLCDPerms = LocalRegister.Perms.None;

            // Modify the cloud settings of the registers. 
            ModifyMultipleCloudSettingsChange = ChangeState.Unchanged;
            ModifyMultipleCloudSettings = LocalRegister.CyclicPushAndPerms.None;

            // Modify the SD Logging of the registers.
            ModifyMultipleSDLoggingChange = ChangeState.Unchanged;
            ModifyMultipleLogValues = LocalRegister.LogValue.None;

            // Modify the ProtocolIO of the registers. 
            ModifyMultipleProtocolIOChange = ChangeState.Unchanged;
            ModifyMultipleProtocolIO = LocalRegister.ProtocolIO.None;

            // This message replaces any earlier success or error text in the tab's status.
            ModifyMultipleStatusString = "Form has been reset.";
        }

        /// <summary>
        /// Same pattern as ModifyMultipleAction for the four MQTT fields; none of them has a
        /// validation error check, so the status always reports success.
        /// </summary>
        protected void ModifyMultipleMQTTAction(object obj)
        {
            LastAppResultString = string.Empty;
            List<string> parms = new List<string>();
            string retval = "Registers successfully modified.";

            // Modify the Push MQTT field of the registers. 
            switch (ModifyMultiplePushMQTTChange)
            {
                case ChangeState.Set:
                    // bool.ToString gives "True" or "False", which bool.TryParse in
                    // RangedPropertyChange reads back.
                    parms.Add(ModifyMultiplePushMQTT.ToString());
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Push_MQTT, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.Push_MQTT, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the Push Group MQTT field of the registers.
            switch (ModifyMultiplePushGroupMQTTChange)
            {
                case ChangeState.Set:
                    // The group number goes as decimal text and is parsed back with uint.TryParse.
                    parms.Add(ModifyMultiplePushGroupMQTT.ToString());
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.PushGroup_MQTT, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.PushGroup_MQTT, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the Scale/Offset MQTT field of the registers.
            switch (ModifyMultipleScaleOffsetMQTTChange)
            {
                case ChangeState.Set:
                    parms.Add(ModifyMultipleScaleOffsetMQTT.ToString());
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.ScaleOffset_MQTT, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.ScaleOffset_MQTT, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            // Modify the Publish on Change MQTT field of the registers.
            switch (ModifyMultiplePublishOnChangeMQTTChange)
            {
                case ChangeState.Set:
                    parms.Add(ModifyMultiplePublishOnChangeMQTT.ToString());
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.PublishOnChange_MQTT, ChangeState.Set, parms);
                    parms.Clear();
                    break;
                case ChangeState.Default:
                    RangedPropertyChange(ModifyMultiple_LowerActiveID, ModifyMultiple_UpperActiveID, RegisterProps.PublishOnChange_MQTT, ChangeState.Default, parms);
                    break;
                case ChangeState.Unchanged:
                default:
                    break;

            }

            CurrentDeviceVM.RefreshAllRegisterViews();
            ModifyMultipleStatusString = retval;
        }

        /// <summary>
        /// Only the MQTT page is reset here; the rest of the Modify Multiple form is left as it is.
        /// </summary>
        protected void ResetModifyMultipleMQTTAction()
        {
            LastAppResultString = string.Empty;
            ModifyMultiplePushMQTTChange = ChangeState.Unchanged;
            ModifyMultiplePushMQTT = false;

            ModifyMultiplePushGroupMQTTChange = ChangeState.Unchanged;
            // Push group goes back to 0 and the three flags to false, the same values their
            // backing fields start with.
            ModifyMultiplePushGroupMQTT = 0;

            ModifyMultipleScaleOffsetMQTTChange = ChangeState.Unchanged;
            ModifyMultipleScaleOffsetMQTT = false;

            ModifyMultiplePublishOnChangeMQTTChange = ChangeState.Unchanged;
            ModifyMultiplePublishOnChangeMQTT = false;

            ModifyMultipleStatusString = "Form has been reset.";
        }

        #endregion

        /// <summary>
        /// Static field, so its value is shared by every MainWindowVM instance.
        /// </summary>
        private static bool _modifyMultiplePushMQTT;

        /// <summary>
        /// The setter raises a change notification every time, even when the value does not change.
        /// </summary>
        public bool ModifyMultiplePushMQTT
        {
            get { return _modifyMultiplePushMQTT; }
            set
            {
                _modifyMultiplePushMQTT = value;
                NotifyPropertyChanged("ModifyMultiplePushMQTT");
            }
        }

        /// <summary>
        /// Static field, so its value is shared by every MainWindowVM instance.
        /// </summary>
        private static UInt32 _modifyMultiplePushGroupMQTT;

        public UInt32 ModifyMultiplePushGroupMQTT
        {
            get { return _modifyMultiplePushGroupMQTT; }
            set
            {
                _modifyMultiplePushGroupMQTT = value;
                NotifyPropertyChanged("ModifyMultiplePushGroupMQTT");
            }
        }
        /// <summary>
        /// Instance field, unlike the push fields above.
        /// </summary>
        private bool _modifyMultipleScaleOffsetMQTT;

        public bool ModifyMultipleScaleOffsetMQTT
        {
            get { return _modifyMultipleScaleOffsetMQTT; }
            set
            {
                _modifyMultipleScaleOffsetMQTT = value;
                NotifyPropertyChanged("ModifyMultipleScaleOffsetMQTT");
            }
        }
        /// <summary>
        /// Instance field, unlike the push fields above.
        /// </summary>
        private bool _modifyMultiplePublishOnChangeMQTT;

        public bool ModifyMultiplePublishOnChangeMQTT
        {
            get { return _modifyMultiplePublishOnChangeMQTT; }
            set
            {
                _modifyMultiplePublishOnChangeMQTT = value;
                NotifyPropertyChanged("ModifyMultiplePublishOnChangeMQTT");
            }
        }

        /// <summary>
        /// Modify the given property of registers that are displayed between the given registers.
        /// </summary>
        /// <param name="startReg">Index of the first register that is being modified</param>
        /// <param name="lastReg">Index of the last register that is being modified</param>
        /// <param name="prop">Register property being modified</param>
        /// <param name="howToChange">Indicates if the registers should be set to default or be set to the new value if they have already diverged from the default.</param>
        /// <param name="parms">List of parameters for the register property to be modified.</param>
        /// <returns>A message containing the register property that was changed.</returns>
        public string RangedPropertyChange(int startReg,
                                           int lastReg,
                                           RegisterProps prop,
                                           ChangeState howToChange,
                                           List<string> parms)
        {
            // Collects the single status message this call produces: not changed, invalid values,
            // or success.
            StringBuilder retval = new StringBuilder();
            bool changed = false;
            // Unchanged skips all work and the result reads "<description> not changed.".
            if (howToChange != ChangeState.Unchanged)
            {
                changed = true;
                // Inclusive ID range, sorted by ID; for start 5 and last 8 the registers with IDs
                // 5 to 8 that exist are chosen, and if start is greater than last none are, so the
                // result reads as invalid. The query is lazy and is run again on each ToList call.
                IOrderedEnumerable<LocalRegisterPresenter> registersToChange = ConfigFile.RegisterFile.LocalRegSet.Values
                    .Where(x => x.ID >= startReg && x.ID <= lastReg)
                    .OrderBy(x => x.ID);
                // Default values are taken from a presenter built around the register file's first
                // internal register.
                LocalRegisterPresenter defaultReg = new LocalRegisterPresenter(ConfigFile.RegisterFile.FirstIntRegister);
                // Shared scratch slots filled by the first switch and read by the second; what
                // each slot means depends on the property being changed.
                LocalRegister.Perms defaultLCD = LocalRegister.Perms.None;
                bool boolOne = false;
                double doubleOne = 0.0;
                double doubleTwo = 0.0;
                int intOne = 0;
                uint uintOne = 0;
                LocalRegister.LogValue logValOne = LocalRegister.LogValue.None;
                LocalRegister.CyclicPushAndPerms cloudOne = LocalRegister.CyclicPushAndPerms.None;
                LocalRegister.ProtocolIO pioOne = LocalRegister.ProtocolIO.None;
                LocalRegister.ScaleOperation scaleOne = LocalRegister.ScaleOperation.None;
                string str1 = "";
                LocalRegister.ConstantOrCounter constOrCounterOne = LocalRegister.ConstantOrCounter.Constant;
                LocalRegister.CounterValues counterOne = LocalRegister.CounterValues.onehundredms;
                bool parse = false;
                // First pass: choose or parse the target value; parse becomes true only if the
                // request is usable, and a failed parse leaves every register untouched.
                switch (prop)
                {

                    // Set parses a number with the application output culture and marks it for
                    // writing; Default chooses Constant mode and does not mark it.
                    case RegisterProps.Constant_Value:
                        if (howToChange == ChangeState.Default)
                        {
                            constOrCounterOne = LocalRegister.ConstantOrCounter.Constant;
                            doubleOne = defaultReg.ConstantValue;
                            parse = true;
                            boolOne = false;

                        }
                        else if (   (howToChange == ChangeState.Set)
                            && (parms.Count >= 1) 
                            && double.TryParse(parms[0], NumberStyles.Float, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out doubleOne))
                        {
                            constOrCounterOne = LocalRegister.ConstantOrCounter.Constant;
                            parse = true;
                            boolOne = true;
                        }
                        break;
                    // Set chooses Counter mode with the named counter value; Default chooses
                    // Constant mode and later applies it only to registers that are counters.
                    case RegisterProps.Counter:
                        if (howToChange == ChangeState.Default)
                        {
                            boolOne = false;
                            constOrCounterOne = LocalRegister.ConstantOrCounter.Constant;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set) && (parms.Count >= 1))
                        {
                            boolOne = true;
                            constOrCounterOne = LocalRegister.ConstantOrCounter.Counter;
                            // Unlike the other cases this uses Enum.Parse, so an unknown name
                            // throws instead of leaving parse false.
                            counterOne = (LocalRegister.CounterValues)Enum.Parse(typeof(LocalRegister.CounterValues), parms[0]);
                            parse = true;
                        }
                        break;
                    // Set needs two numbers, a timeout from 0 to 65535 inclusive and a default
                    // value; for example "70000" fails the range check and the result reads
                    // "Invalid values for Host Timeout".
                    case RegisterProps.Host_Timeout:
                        if (howToChange == ChangeState.Default)
                        {
                            doubleOne = defaultReg.ServerTimeOut;
                            doubleTwo = defaultReg.DefaultValue;
                            parse = true;
                        }
                        else if (   (howToChange == ChangeState.Set)
                                 && (parms.Count >= 2)
                                && double.TryParse(parms[0], NumberStyles.Float, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out doubleOne)
                                && (doubleOne >= 0 && doubleOne <= 65535)
                                && double.TryParse(parms[1], NumberStyles.Float, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out doubleTwo))
                        {
                            parse = true;
                        }
                        break;
                    // Permission text is matched ignoring case, so "none" and "None" both parse.
                    case RegisterProps.LCD_Permissions:
                        if (howToChange == ChangeState.Default)
                        {
                            defaultLCD = defaultReg.LCDPermsEnum;
                            parse = true;
                        }
                        else if (   (howToChange == ChangeState.Set) 
                                 && (parms.Count >= 1)
                                 && Enum.TryParse<LocalRegister.Perms>(parms[0], true, out defaultLCD))
                        {
                            parse = true;
                        }
                        break;
                    // Default copies the first register's name with no numbering; Set needs at
                    // least three parameters, a "True" or "False" flag at index 1, and a start
                    // number at index 2.
                    case RegisterProps.Name:
                        if (howToChange == ChangeState.Default)
                        {
                            str1 = defaultReg.Name;
                            boolOne = false;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set) 
                                 && (parms.Count >= 3)
                                 && (parms != null) 
                                 && Boolean.TryParse(parms[1], out boolOne))
                        {
                            str1 = parms[0];
                            parse = true;
                            // int.Parse throws on a start number that is not an integer instead of
                            // leaving parse false.
                            intOne = int.Parse(parms[2],NumberStyles.Integer,DXMConfigUtilities.ApplicationOutputCulture.NumberFormat);
                        }
                        break;
                    // Default empties the group text; Set accepts any non-null string, including
                    // an empty one.
                    case RegisterProps.Tag:
                        if (howToChange == ChangeState.Default)
                        {
                            str1 = string.Empty;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set)
                            && (parms.Count >= 1)
                            && (parms[0] != null))
                        {
                            str1 = parms[0];
                            parse = true;
                        }
                        break;
                    case RegisterProps.ProtocolIO:
                        if (howToChange == ChangeState.Default)
                        {
                            pioOne = defaultReg.ProtocolConvEnum;
                            parse = true;
                        }
                        else if (   (howToChange == ChangeState.Set)
                                 && (parms.Count >= 1)
                                 && Enum.TryParse<LocalRegister.ProtocolIO>(parms[0], out pioOne))
                        {
                            parse = true;
                        }
                        break;
                    // Set needs three parts: the operation's enum name, then the scale value and
                    // the offset as numbers.
                    case RegisterProps.Scaling:
                        if (howToChange == ChangeState.Default)
                        {
                            scaleOne = defaultReg.ScaleTypeEnum;
                            doubleOne = defaultReg.ScaleValue;
                            doubleTwo = defaultReg.ScaleOffset;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set)
                                 && (parms.Count >= 3)
                                 && Enum.TryParse<LocalRegister.ScaleOperation>(parms[0], out scaleOne)
                                 && double.TryParse(parms[1], NumberStyles.Float, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out doubleOne)
                                 && double.TryParse(parms[2], NumberStyles.Float, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out doubleTwo))
                        {
                            parse = true;
                        }
                        break;
                    case RegisterProps.SD_Card_Logging:
                        if (howToChange == ChangeState.Default)
                        {
                            logValOne = defaultReg.SDLogFile;
                            parse = true;
                        }
                        else if (   (howToChange == ChangeState.Set) 
                                 && (parms.Count >= 1)
                                 && Enum.TryParse<LocalRegister.LogValue>(parms[0], out logValOne))
                        {
                            parse = true;
                        }
                        break;
                    // The sign type is a list index; Set parses it with int.TryParse.
                    case RegisterProps.Sign_Type:
                        if (howToChange == ChangeState.Default)
                        {
                            intOne = defaultReg.SignTypeIndex;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set)
                                 && (parms.Count >= 1)
                                 && int.TryParse(parms[0], out intOne))
                        {
                            parse = true;
                        }
                        break;
                    // Set rejects blank or whitespace units; Default copies the first register's
                    // units.
                    case RegisterProps.Units:
                        if (howToChange == ChangeState.Default)
                        {
                            str1 = defaultReg.Units;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set)
                            && (parms.Count >= 1)
                            && !string.IsNullOrWhiteSpace(parms[0]))
                        {
                            str1 = parms[0];
                            parse = true;
                        }
                        break;
                    case RegisterProps.Cloud_Settings:
                        if (howToChange == ChangeState.Default)
                        {
                            cloudOne = defaultReg.CloudSettings;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set)
                                 && (parms.Count >= 1)
                                 && Enum.TryParse<LocalRegister.CyclicPushAndPerms>(parms[0], out cloudOne))
                        {
                            parse = true;
                        }
                        break;

                    // The four MQTT cases follow one pattern: Default copies the first register's
                    // value and Set parses one text value.
                    case RegisterProps.Push_MQTT:
                        if (howToChange == ChangeState.Default)
                        {
                            boolOne = defaultReg.PushMQTT;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set)
                                 && (parms.Count >= 1)
                                 && bool.TryParse(parms[0], out boolOne))
                        {
                            parse = true;
                        }
                        break;

                    case RegisterProps.PushGroup_MQTT:
                        if (howToChange == ChangeState.Default)
                        {
                            uintOne = defaultReg.IoTGroupDecimal;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set)
                                 && (parms.Count >= 1)
                                 && uint.TryParse(parms[0], out uintOne))
                        {
                            parse = true;
                        }
                        break;

                    case RegisterProps.ScaleOffset_MQTT:
                        if (howToChange == ChangeState.Default)
                        {
                            boolOne = defaultReg.ScaleOffsetMQTT;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set)
                                 && (parms.Count >= 1)
                                 && bool.TryParse(parms[0], out boolOne))
                        {
                            parse = true;
                        }
                        break;

                    case RegisterProps.PublishOnChange_MQTT:
                        if (howToChange == ChangeState.Default)
                        {
                            boolOne = defaultReg.PublishOnChangeMQTT;
                            parse = true;
                        }
                        else if ((howToChange == ChangeState.Set)
                                 && (parms.Count >= 1)
                                 && bool.TryParse(parms[0], out boolOne))
                        {
                            parse = true;
                        }
                        break;
                    // Properties without a case here leave parse false, so the result reads as
                    // invalid.
                    default:
                        break;

                }

                // Becomes true when a register is changed; the Scaling branch can set it back to
                // false, so for that property the last register decides the result.
                bool edited = false;
                if (parse)
                {
                    // Iterates a snapshot of the sorted range; the index and count used for
                    // numbering come from fresh copies of the same query.
                    foreach (LocalRegisterPresenter reg in registersToChange.ToList())
                    {
                        // Get the number of digits of the largest appended index.
                        int offset = Convert.ToString(intOne + registersToChange.ToList().Count).Length;
                        switch (prop)
                        {
                            case RegisterProps.Constant_Value:
                                // Set forces Constant mode and then writes the parsed value.
                                if (boolOne == true)
                                {
                                    reg.ConstOrCounter = LocalRegister.ConstantOrCounter.Constant;
                                    if (reg.ConstOrCounter == LocalRegister.ConstantOrCounter.Constant)
                                    {
                                        reg.ConstantValue = doubleOne;
                                    }
                                }
                                else
                                {
                                    // Default only touches registers that are already in Constant
                                    // mode.
                                    if (reg.ConstOrCounter == LocalRegister.ConstantOrCounter.Constant)
                                    {
                                        reg.ConstOrCounter = constOrCounterOne;
                                    }

                                }
                                edited = true;
                                break;
                            case RegisterProps.Counter:
                                // Set switches each register to Counter mode and then writes the
                                // counter value if the mode took effect.
                                if (boolOne == true)
                                {
                                    reg.ConstOrCounter = constOrCounterOne;
                                    if (reg.ConstOrCounter == constOrCounterOne)
                                    {
                                        reg.CounterEnum = counterOne;
                                    }
                                }
                                else
                                {
                                    // Default returns only counter registers to Constant mode;
                                    // registers already in Constant mode are left alone.
                                    if (reg.ConstOrCounter == LocalRegister.ConstantOrCounter.Counter)
                                    {
                                        reg.ConstOrCounter = constOrCounterOne;
                                    }
                                }
                                edited = true;
                                break;
                            // Timeout and default value are always written together, for both Set
                            // and Default.
                            case RegisterProps.Host_Timeout:
                                reg.ServerTimeOut = doubleOne;
                                reg.DefaultValue = doubleTwo;
                                edited = true;
                                break;
                            case RegisterProps.LCD_Permissions:
                                reg.LCDPermsEnum = defaultLCD;
                                // With no LCD permissions the register is taken off the display:
                                // if any display register refers to this register's ID, the
                                // register itself is passed once to the current device view
                                // model's removal delegate.
                                if (defaultLCD == LocalRegister.Perms.None)
                                {
                                    IEnumerable<DXMXML.LocalRegisterPresenter> dispRegs = ConfigFile.RegisterFile.DisplayRegisterCollection
                                        .Where(register => register.LocalRegister == reg.ID)
                                        .Select(register => reg);

                                    if (dispRegs.Count() > 0)
                                    {
                                        CurrentDeviceVM.RemoveFromDisplayRegisterDelegate(dispRegs.First());
                                    }
                                }                                
                                edited = true;
                                break;
                            case RegisterProps.Name:
                                // Add the name with the correct id.
                                if (boolOne == true)
                                {
                                    string zeroes = "";
                                    // The number is the start plus the register's position in the
                                    // ID order: with start 10, the third register gets 12.
                                    string currId = Convert.ToString(intOne + registersToChange.ToList().IndexOf(reg));

                                    // Left-pads with zeros up to the width computed above, so all
                                    // numbered names have the same length.
                                    for (int i = 0; i < offset - currId.Length; i++)
                                    {
                                        zeroes += "0";
                                    }

                                    reg.Name = str1 + zeroes + currId;
                                }
                                else
                                {
                                    // Without numbering every register in the range gets the same
                                    // name.
                                    reg.Name = str1;
                                }

                                edited = true;
                                break;
                            case RegisterProps.Tag:
                                reg.Tag = str1;
                                edited = true;
                                break;
                            case RegisterProps.ProtocolIO:
                                reg.ProtocolConvEnum = pioOne;
                                edited = true;
                                break;
                            // The scale value and offset are written only if the register kept the
                            // requested operation; otherwise the operation is set to None and this
                            // register counts as not edited.
                            case RegisterProps.Scaling:
                                reg.ScaleTypeEnum = scaleOne;
                                if (reg.ScaleTypeEnum == scaleOne)
                                {
                                    reg.ScaleValue = doubleOne;
                                    reg.ScaleOffset = doubleTwo;
                                    edited = true;
                                }
                                else
                                {
                                    reg.ScaleTypeEnum = LocalRegister.ScaleOperation.None;
                                    edited = false;
                                }
                                break;
                            case RegisterProps.SD_Card_Logging:
                                reg.SDLogFile = logValOne;
                                edited = true;
                                break;
                            case RegisterProps.Sign_Type:
                                // The index is written as given; no range check happens here.
                                reg.SignTypeIndex = intOne;
                                edited = true;
                                break;
                            case RegisterProps.Units:
                                reg.Units = str1;
                                edited = true;
                                break;
                            case RegisterProps.Cloud_Settings:
                                reg.CloudSettings = cloudOne;
                                edited = true;
                                break;

                            case RegisterProps.Push_MQTT:
                                reg.PushMQTT = boolOne;
                                edited = true;
                                break;

                            case RegisterProps.PushGroup_MQTT:
                                reg.IoTGroupDecimal = uintOne;
                                edited = true;
                                break;

                            case RegisterProps.ScaleOffset_MQTT:
                                reg.ScaleOffsetMQTT = boolOne;
                                edited = true;
                                break;

                            case RegisterProps.PublishOnChange_MQTT:
                                reg.PublishOnChangeMQTT = boolOne;
                                edited = true;
                                break;
                        }
                    }
                }

                // If the modification failed, show an error.
                if ((!parse) || (!edited))
                {
                    retval.AppendFormat("Invalid values for {0}", DXMConfigUtilities.GetEnumDescription(prop));
                }

                // If the modification was successful, show a success.
                if (edited)
                {
                    retval.AppendFormat("{0} successfully changed.", DXMConfigUtilities.GetEnumDescription(prop));
                }
            }

            if (!changed)
            {
                retval.AppendFormat("{0} not changed.", DXMConfigUtilities.GetEnumDescription(prop));
            }

            // Returns one sentence, such as "Units successfully changed." or "Invalid values for
            // Scaling".
            return retval.ToString();
        }

        #endregion
    }


}
