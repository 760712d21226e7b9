/*
 * Holds the device view model's shared state and its flow between model choice and tab changes.
 * The constructor fills in default capabilities, builds the per-tab dictionaries and commands, and
 * runs the setup routines for registers, mapping, action rules, schedule, settings, subtype and
 * non-DXM comms. DeviceModelChanged compares the pending choice (PrelimDeviceModel) with the
 * committed one (DeviceModel). It either commits the choice and swaps CurrentDeviceVM for that
 * model's view model, or it reverts. TabChanged uses the current main and sub tab to show or hide
 * the register panel and to refresh the register viewer and data store selectors. The private
 * action rule helpers add, delete, clone or show rules in ConfigFile.ActionRuleFile.
 */
using DXMTool.CustomControlViewModels;
using DXMTool.Properties;
using DXMXML;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static DXMXML.DXMConfigUtilities;


namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {
        #region Setters

        /// <summary>
        /// Starts as "Device" and can only be set from this class or a subclass. DeviceModelChanged
        /// compares this name between CurrentDeviceVM and the registered view model to spot that a
        /// different view model is active for the same model.
        /// </summary>
        public string DeviceModelName
        {
            get { return _deviceModelName; }
            protected set { _deviceModelName = value; NotifyPropertyChanged("DeviceModelName"); }
        }

        public TabItem MainTabItem
        {
            get { return _mainTabItem; }
            set { _mainTabItem = value; NotifyPropertyChanged("MainTabItem"); }
        }

        public int MainTabIndex
        {
            get { return _mainTabIndex; }
            // The old index is copied into priorMainTabIndex before it is overwritten. TabChanged
            // compares the two to tell a real tab switch from the repeated call it gets on
            // deselection.
            set { priorMainTabIndex = _mainTabIndex; _mainTabIndex = value; NotifyPropertyChanged("MainTabIndex"); }
        }
        public string MainTabName
        {
            get
            {
                // Returns "" when no tab or header is set, so SubTabName and
                // UpdateDataStoreSelectors get a string that matches no tab name.
                return MainTabItem != null && MainTabItem.Header != null ? Convert.ToString(MainTabItem.Header) : "";
            }
        }

        public Dictionary<string, TabItem> SubTabItems
        {
            get { return _subTabItems; }
            set { _subTabItems = value; NotifyPropertyChanged("SubTabItems"); }
        }

        public Dictionary<string, int> SubTabIndices
        {
            get { return _subTabIndices; }
            set { _subTabIndices = value; NotifyPropertyChanged("SubTabIndices"); }
        }

        /// <summary>
        /// Finds the sub tab for the current main tab by its header text. For example, main tab
        /// "Tools" with SubTabItems["Tools"] headed "DXM Display" gives "DXM Display".
        /// </summary>
        public string SubTabName
        {
            get
            {
                string mainTabName = MainTabName;
                // Each link in the chain is checked, so a missing main tab, a missing key or a
                // null sub tab or header all yield "" instead of throwing.
                if (!String.IsNullOrWhiteSpace(mainTabName) && SubTabItems != null && SubTabItems.ContainsKey(mainTabName) && SubTabItems[mainTabName] != null && SubTabItems[mainTabName].Header != null)
                {
                    return Convert.ToString(SubTabItems[mainTabName].Header);
                }
                return "";
            }
        }

        /// <summary>
        /// Sub tab headers for which TabChanged shows the register panel at height 280 rather than
        /// hiding it at height 0.
        /// </summary>
        public List<string> SubTabsUsingRegPanel
        {
            get { return _subTabsUsingRegPanel; }
            set { _subTabsUsingRegPanel = value; NotifyPropertyChanged("SubTabsUsingRegPanel"); }
        }

        /// <summary>
        /// Highest Holding Register # in use for operations - value based on selected firmware
        /// </summary>
        public int MaxRegistersInUse
        {
            get { return _maxRegistersInUse; }
            set { _maxRegistersInUse = value; NotifyPropertyChanged("MaxRegistersInUse"); }
        }

        public bool HasDisplay
        {
            get { return _hasDisplay; }
            set { _hasDisplay = value; NotifyPropertyChanged("HasDisplay"); }
        }

        public bool SupportsCloudSettings
        {
            get { return _supportsCloudSettings; }
            set { _supportsCloudSettings = value; NotifyPropertyChanged("SupportsCloudSettings"); }
        }
        public bool SupportsMQTT
        {
            get { return _supportsMQTT; }
            protected set { _supportsMQTT = value; NotifyPropertyChanged("SupportsMQTT"); }
        }

        public bool HasVariableCommsBaudRate
        {
            get { return _hasVariableCommsBaudRate; }
            set { _hasVariableCommsBaudRate = value; NotifyPropertyChanged("HasVariableCommsBaudRate"); }
        }

        public string SelectedScriptFile
        {
            get { return _selectedScriptFile; }
            set { _selectedScriptFile = value; NotifyPropertyChanged("SelectedScriptFile"); }
        }

        #endregion Setters

        #region Addl Properties

        public string ConfigureButtonText 
        {
            get { return _configureButtonText; }
            set { _configureButtonText = value; NotifyPropertyChanged("ConfigureButtonText"); }
        }

        public string ConfigureStatusText 
        {
            get { return _configureStatusText; }
            set { _configureStatusText = value; NotifyPropertyChanged("ConfigureStatusText"); }
        }

        public bool GettingConfiguration
        {
            get { return _gettingConfiguration; }
            // Besides its own notification, this raises a static change for CommsAvailable so that
            // bindings on it are re-evaluated. SearchingForSensors and ReadingSensorData do the
            // same.
            set { _gettingConfiguration = value; NotifyPropertyChanged("GettingConfiguration"); NotifyStaticPropertyChanged("CommsAvailable"); }
        }

        public bool SearchingForSensors
        {
            get { return _searchingForSensors; }
            set { _searchingForSensors = value; NotifyPropertyChanged("SearchingForSensors"); NotifyStaticPropertyChanged("CommsAvailable"); }
        }

        public bool ConfiguringDevice
        {
            get { return _configuringDevice; }
            set
            {
                _configuringDevice = value;
                NotifyPropertyChanged("ConfiguringDevice");
                // The flag is mirrored into AttemptingToConfigure, so setting either true or false
                // here changes both.
                AttemptingToConfigure = value;
            }
        }

        public bool ReadingSensorData
        {
            get { return _readingSensorData; }
            set { _readingSensorData = value; NotifyPropertyChanged("ReadingSensorData"); NotifyStaticPropertyChanged("CommsAvailable"); }
        }

        public IOPulsePatternVM CurrentIOPulsePatternVM
        {
            get { return _currentIOPulsePatternVM; }
            set { _currentIOPulsePatternVM = value; NotifyPropertyChanged("CurrentIOPulsePatternVM"); }
        }

        public string CurrentIOPulsePatternName
        {
            get { return _currentIOPulsePatternName; }
            // The name is looked up with the dictionary indexer, so it must already be a key in
            // IOPulsePatternVMs. An unknown name throws KeyNotFoundException before the name
            // notification is raised.
            set { _currentIOPulsePatternName = value; CurrentIOPulsePatternVM = IOPulsePatternVMs[value]; NotifyPropertyChanged("CurrentIOPulsePatternName"); }
        }

        public Dictionary<string, IOPulsePatternVM> IOPulsePatternVMs
        {
            get { return _ioPulsePatternVMs; }
            set { _ioPulsePatternVMs = value; NotifyPropertyChanged("IOPulsePatternVMs"); }
        }

        public bool SupportsRebootWithBypass
        {
            get { return _supportsRebootWithBypass; }
            protected set { _supportsRebootWithBypass = value; NotifyPropertyChanged("SupportsRebootWithBypass"); }
        }

        public uint SerialConnectionBaudRate
        {
            get { return _serialConnectionBaudRate; }
            set { _serialConnectionBaudRate = value; NotifyPropertyChanged("SerialConnectionBaudRate"); }
        }

        public bool ReadDeviceModelInformation
        {
            get { return _readDeviceModelInformation; }
            protected set { _readDeviceModelInformation = value; NotifyPropertyChanged("ReadDeviceModelInformation"); }
        }

        /// <summary>
        /// Set to -1 by the constructor, and the setter is protected, so only this class or a
        /// subclass can give it another value.
        /// </summary>
        public int MaxConfigUploadBytes
        {
            get { return _maxConfigUploadBytes; }
            protected set { _maxConfigUploadBytes = value; NotifyPropertyChanged("MaxConfigUploadBytes"); }
        }

        public bool SupportsPythonScripts
        {
            get { return _supportsPythonScripts; }
            set { _supportsPythonScripts = value; NotifyPropertyChanged("SupportsPythonScripts"); }
        }

        public bool HasRTC
        {
            get { return _hasRTC; }
            set { _hasRTC = value; NotifyPropertyChanged("HasRTC"); }
        }

        public bool SupportsSDCard
        {
            get { return _supportsSDCard; }
            set { _supportsSDCard = value; NotifyPropertyChanged("SupportsSDCard"); }
        }

        public bool ShowAbstractedRegistersOnly
        {
            get { return _showAbstractedRegistersOnly; }
            set { _showAbstractedRegistersOnly = value; NotifyPropertyChanged("ShowAbstractedRegistersOnly"); }
        }

        public bool FormEnabled
        {
            get { return _formEnabled; }
            set { _formEnabled = value; NotifyPropertyChanged("FormEnabled"); }
        }
        #endregion Addl Properties

        #region Commands

        public ICommand DeviceModelChangedCmd { get; private set; }

        #endregion Commands


        //String used in TabChanged to keep track of last tab clicked, ensure that view is refreshed for certain tabs
        private string lastMainTabHeader = "";

        #region LogFile information
        /// <summary>
        /// Starts as an empty dictionary keyed by string.
        /// </summary>
        private Dictionary<string, LogFileFix> _logFileFixDict = new Dictionary<string, LogFileFix>();

        protected bool selectedLogFileChangeEnabled = true;

        #endregion

        /// <summary>
        /// Sets the defaults that each device view model starts from. Derived model view models can
        /// then change the capability flags through their own setters.
        /// </summary>
        public DeviceVM()
        {
            DeviceModelName = "Device";
            FormEnabled = true;

            // Both dictionaries use the same six main tab headers. Every sub tab index starts at
            // 0, and every TabItem stays null until the view assigns it, so SubTabName returns ""
            // until then.
            SubTabIndices = new Dictionary<string, int>() { { "Connect to DXM", 0 }, { "Local Registers", 0 }, { "Register Mapping", 0 }, { "IO-Link", 0 }, { "Settings", 0 }, { "Tools", 0 } };
            SubTabItems = new Dictionary<string, TabItem>() { { "Connect to DXM", null }, { "Local Registers", null }, { "Register Mapping", null }, { "IO-Link", null }, { "Settings", null }, { "Tools", null } };
            SubTabsUsingRegPanel = new List<string>() { "Local Registers In Use", "DXM Display", "Protocol Conversion" };
            MaxRegistersInUse = -1;

            HasDisplay = true;
            SupportsCloudSettings = true;
            SupportsMQTT = false;
            HasVariableCommsBaudRate = false;

            // The parameterless DeviceModelChanged overload is bound here, so a model change from
            // the command passes no subtype number.
            DeviceModelChangedCmd = new ActionCommand(DeviceModelChanged);

            TabChangedCommand = new ActionCommand(TabChanged);

            NextTabCommand = new ActionCommand(NextTab);
            PreviousTabCommand = new ActionCommand(PreviousTab);
            #region RegisterAccess
            // The setup calls run in this order before the pulse pattern view models are built,
            // and those are handed IOBoard below.
            RegisterSetup();
            #endregion RegisterAccess

            #region RegisterMapping
            SetupRegisterMapping();
            #endregion RegisterMapping

            #region LogicCopyMath
            SetupActionRules();
            SetupActionRulesUnifiedView();

            SetupSchedule();
            #endregion

            #region Settings
            SetupSettings();
            #endregion Settings

            SetupDXMSubtype();

            SetupNonDXMComms();

            // Four patterns share IOBoard, each with its own index from 0 to 3.
            IOPulsePatternVMs = new Dictionary<string, IOPulsePatternVM>() { { "Pattern 1", new IOPulsePatternVM(IOBoard, 0) }, { "Pattern 2", new IOPulsePatternVM(IOBoard, 1) }, { "Pattern 3", new IOPulsePatternVM(IOBoard, 2) }, { "Pattern 4", new IOPulsePatternVM(IOBoard, 3) } };
            // This dictionary was just filled with four entries, so the check passes. The first
            // key is selected, which also sets CurrentIOPulsePatternVM through the name setter.
            if (IOPulsePatternVMs.Keys.Count > 0)
            {
                CurrentIOPulsePatternName = IOPulsePatternVMs.Keys.ToList()[0];
            }
            SupportsRebootWithBypass = false;

            // UpdateRegisterView and UpdateDataStoreSelectors both work through this viewer. Only
            // the "Advanced" case in UpdateDataStoreSelectors checks it for null.
            CurrentRegisterViewerVM = new RegisterViewerVM(true);

            SerialConnectionBaudRate = 115200;

            SupportsPythonScripts = true;
            HasRTC = true;
            SupportsSDCard = true;
            ShowAbstractedRegistersOnly = false;
            ReadDeviceModelInformation = true;

            MaxConfigUploadBytes = -1;
            // Stays None unless DeviceModelChanged is called with a subtype number.
            DXMSubtype = DXMSubtypeOption.None;
        }

        #region Interactions with MainWindow

        public virtual void DeviceModelChanged()
        {
            // Forwards null, so a model change made through the command leaves the current view
            // model's DXMSubtype as it is.
            DeviceModelChanged(null);
        }

        /// <summary>
        /// If DeviceModel contains "Disconnect", the selection is reset and nothing else changes.
        /// Otherwise there are three cases when a model is pending: the first selection
        /// (DeviceModel is still "Please Select"), a switch to a different model (which may ask for
        /// confirmation), and a reselection of the same model (which only swaps the view model back
        /// and applies the subtype).
        /// </summary>
        public virtual void DeviceModelChanged(int? newModelNumber)
        {
            //if device is being disconnected reset the selection and do nothing else
            if (!DeviceModel.Contains("Disconnect"))
            {
                //Device is being connected
                if (PrelimDeviceModel != "Please Select")
                {
                    // First selection: the model is committed without a confirmation prompt.
                    if (DeviceModel == "Please Select")
                    {
                        DeviceModel = PrelimDeviceModel;
                        // A null entry marks a model with no view model of its own, so the default
                        // view model is used and the not-supported message is shown.
                        if (TabControlDeviceVMs[PrelimDeviceModel] == null)
                        {
                            NotSupportedMsg = TabControlNotSupportedMsg;
                            CurrentDeviceVM = TabControlDefaultVM;
                        }
                        else
                        {
                            NotSupportedMsg = "";
                            CurrentDeviceVM = TabControlDeviceVMs[PrelimDeviceModel];
                        }
                        // The argument is true when the chosen model differs from the LastDXMModel
                        // setting. The base SetAsSelectedDeviceModel ignores it. The setup calls
                        // then run in a fixed order: select, base board, register view, subtype,
                        // and then the edit register and packet format refreshes.
                        CurrentDeviceVM.SetAsSelectedDeviceModel(Settings.Default.LastDXMModel != PrelimDeviceModel);
                        CurrentDeviceVM.BaseBoardTypeChanged();
                        CurrentDeviceVM.SetupRegisterView();
                        if (newModelNumber.HasValue)
                            CurrentDeviceVM.DXMSubtype = (DXMSubtypeOption)(Enum.IsDefined(typeof(DXMSubtypeOption), newModelNumber) ? newModelNumber : -1);
                        EditRegisterSelectionChanged();
                        ModifyMultipleRangeChanged();
                        MainWindowVM.ResetModifyMultipleAction();
                        CurrentDeviceVM.PacketFormatChanged();
                    }
                    else if (PrelimDeviceModel != DeviceModel)
                    {
                        // The old device type is read before DeviceModel changes, so the
                        // compatibility check compares the configuration's current type with the
                        // new one.
                        FirmwareNotification.DXMPrefix oldModelType = ConfigFile.CurrentDeviceType;
                        // The answer defaults to No. A model name that does not parse as a
                        // DXMPrefix therefore leaves it No, and the selection reverts in the else
                        // branch. A compatible pair becomes Yes with no prompt.
                        MessageBoxResult ans = MessageBoxResult.No;
                        if (Enum.TryParse(PrelimDeviceModel, out FirmwareNotification.DXMPrefix newModelTypeEnum))
                        {
                            ans = MessageBoxResult.Yes;
                            if (!CompatibilityCheck.IsCompatible(ConfigFile, oldModelType, newModelTypeEnum))
                            {
                                ans = MessageBox.Show(string.Format("Warning: Cannot automatically convert configuration to the selected DXM model. All unsaved configuration changes will be lost.{0}{0}Proceed?",
                                    Environment.NewLine), "Configuration Reset Warning", MessageBoxButton.YesNo);
                                if (ans == MessageBoxResult.Yes)
                                {
                                    // Once the user accepts losing the configuration, SaveFileName
                                    // is cleared.
                                    SaveFileName = string.Empty;
                                }
                            }
                        }

                        if (ans == MessageBoxResult.Yes)
                        {
                            if (CurrentDeviceVM.SupportsMQTT)
                            {
                                if (!TabControlDeviceVMs.ContainsKey(PrelimDeviceModel) || TabControlDeviceVMs[PrelimDeviceModel] == null || !TabControlDeviceVMs[PrelimDeviceModel].SupportsMQTT)
                                {
                                    //Select the Register File tab if the newly selected model does not support MQTT
                                    RegPanelTabIndex = 0;
                                }
                            }
                            DeviceModel = PrelimDeviceModel;
                            if (TabControlDeviceVMs[PrelimDeviceModel] == null)
                            {
                                NotSupportedMsg = TabControlNotSupportedMsg;
                                CurrentDeviceVM = TabControlDefaultVM;
                            }
                            else
                            {
                                NotSupportedMsg = "";
                                CurrentDeviceVM = TabControlDeviceVMs[PrelimDeviceModel];
                            }
                            // Called with no argument here, so firstSelection is false when
                            // switching between models.
                            CurrentDeviceVM.SetAsSelectedDeviceModel();
                            CurrentDeviceVM.BaseBoardTypeChanged();
                            CurrentDeviceVM.SetupRegisterView();
                            if (newModelNumber.HasValue)
                                CurrentDeviceVM.DXMSubtype = (DXMSubtypeOption)(Enum.IsDefined(typeof(DXMSubtypeOption), newModelNumber) ? newModelNumber : -1);
                            EditRegisterSelectionChanged();
                            ModifyMultipleRangeChanged();
                            MainWindowVM.ResetModifyMultipleAction();
                            CurrentDeviceVM.PacketFormatChanged();
                            // Only this model-switch branch sets ShowMenuBar.
                            ShowMenuBar = true;
                        }
                        else
                        {
                            PrelimDeviceModel = DeviceModel; //Reset back to last selected device model
                        }
                    }
                    else
                    {
                        // No setup methods run in this branch. Only the view model is swapped
                        // back, when its DeviceModelName differs from the registered one.
                        if (TabControlDeviceVMs[PrelimDeviceModel] != null && CurrentDeviceVM.DeviceModelName != TabControlDeviceVMs[PrelimDeviceModel].DeviceModelName)
                        {
                            //Last device was a Connection-error device...
                            NotSupportedMsg = "";
                            CurrentDeviceVM = TabControlDeviceVMs[PrelimDeviceModel];
                        }
                        if (newModelNumber.HasValue)
                            CurrentDeviceVM.DXMSubtype = (DXMSubtypeOption)(Enum.IsDefined(typeof(DXMSubtypeOption), newModelNumber) ? newModelNumber : -1);
                    }
                }

                //Indicate whether the device model has been selected or not...
                if (DeviceModel != "Please Select")
                {
                    // This runs for every call that is not a disconnect. It keeps the "selected"
                    // option list and flag in place whenever a model is committed, even if the
                    // switch above was declined.
                    DeviceModelOptions = _deviceModelOptionsSelected;
                    IsDeviceModelSelected = true;
                }
            }
            else
            {
                //Model Disconnect
                DeviceModel = "Please Select";
                // Disconnect hides the register panel but leaves CurrentDeviceVM and
                // IsDeviceModelSelected as they are.
                RegPanelEnabled = false;
                RegPanelHeight = 0;
            }
        }


        public virtual void SetAsSelectedDeviceModel(bool firstSelection = false)
        {
            // The base version only marks the configuration's device type as Unknown. It is
            // virtual, so a derived view model can set its own type instead.
            ConfigFile.CurrentDeviceType = FirmwareNotification.DXMPrefix.Unknown;
        }

        #endregion Interactions with MainWindow

        #region Tab Controls

        public ICommand TabChangedCommand { get; protected set; }
        public void TabChanged()
        {
            // The "Tools" tab is handled on every call, including the repeated one. It sets the
            // panel from the sub tab, refreshes the viewer, records the header and returns early,
            // which skips both the priorMainTabIndex update and UpdateDataStoreSelectors.
            if (MainTabItem != null)
            {
                if (MainTabName == "Tools")
                {
                    if (SubTabsUsingRegPanel.Contains(SubTabName))
                    {
                        RegPanelEnabled = true;
                        RegPanelHeight = 280;
                    }
                    else
                    {
                        RegPanelEnabled = false;
                        RegPanelHeight = 0;
                    }

                    UpdateRegisterView();

                    lastMainTabHeader = MainTabName;
                    return;
                }
                else if (MainTabIndex != 1 && priorMainTabIndex == MainTabIndex)
                {
                    //TabChanged runs twice each time...when you select a new tab, then when you deselect the ORIGINAL tab.
                    //This immediate return when the tab gets deselected prevents us from switching back and forth inadvertantly
                    return;
                }
                // The panel is hidden before the per-tab checks, so only a Local Registers sub tab
                // listed in SubTabsUsingRegPanel turns it back on.
                RegPanelEnabled = false;
                RegPanelHeight = 0;

                if (MainTabName == "Local Registers")
                {
                    if (SubTabsUsingRegPanel.Contains(SubTabName))
                    {
                        RegPanelEnabled = true;
                        RegPanelHeight = 280;

                        // Selects the register whose ID matches the edit spinner. If no register
                        // matches, the active presenter stays as it was.
                        List<LocalRegisterPresenter> selectLocalRegister = LocalRegistersInUse.Cast<LocalRegisterPresenter>().Where(reg => reg.ID == EditRegister_SpinnerRegID).ToList();
                        if (selectLocalRegister.Count > 0)
                            EditRegister_ActivePresenter = selectLocalRegister[0];
                        RefreshAllRegisterViews();
                    }
                    else
                    {
                        RegPanelEnabled = false;
                        RegPanelHeight = 0;
                        // DeselectBlankNotifications is not called while ConfigFile reports that
                        // XML is loading.
                        if (ConfigFile == null || !ConfigFile.LoadingXML)
                        {
                            DeselectBlankNotifications();
                        }
                    }
                }

                // lastMainTabHeader still holds the previous tab's header here, so leaving "Tools"
                // also refreshes the viewer.
                if (MainTabName == "Tools" || lastMainTabHeader == "Tools")
                {
                    UpdateRegisterView();
                }

                lastMainTabHeader = MainTabName;
            }
            // Example: switching from tab 2 to tab 3 sets prior to 2 and index to 3, and the first
            // call runs. This line then sets prior to 3, so the deselection call sees 3 == 3 and
            // returns early.
            priorMainTabIndex = MainTabIndex;
            UpdateDataStoreSelectors(MainTabName);
        }


        /// <summary>
        /// Called from the reg file TabChanged function
        /// Refreshes the DataStoreSelections sent to the Reg File control depending on what Tab is selected
        /// </summary>
        /// <param name="tabName"></param>
        public void UpdateDataStoreSelectors(string tabName)
        {
            //The notifications setter will invoke a notification of change, but only when it changes...
            //so let's set it to the opposite first just in case
            switch (tabName)
            {
                // For example, true is set to false and back to true. The value ends unchanged,
                // but the setter raises two notifications, so bound lists reload.
                case "Action Rules":
                    bool ruleState = ConfigFile.ActionRuleFile.ShowThresholdRules;
                    ConfigFile.ActionRuleFile.ShowThresholdRules = !ruleState;
                    ConfigFile.ActionRuleFile.ShowThresholdRules = ruleState;
                    break;
                case "I/O Configuration":

                    bool selectState = ConfigFile.RTUMapFile.ShowInternalRTURules;
                    ConfigFile.RTUMapFile.ShowInternalRTURules = !selectState;
                    ConfigFile.RTUMapFile.ShowInternalRTURules = selectState;
                    break;
                case "Advanced":
                    // With no viewer yet, CurrentDeviceVM builds the register view and the refresh
                    // below is skipped for this call.
                    if (CurrentRegisterViewerVM == null)
                    {
                        CurrentDeviceVM.SetupRegisterView();
                        break;
                    }
                    // The viewer is pointed at the current configuration's local registers each
                    // time, so a newly loaded file shows up in the viewer.
                    CurrentRegisterViewerVM.LocalRegisterFile = ConfigFile.RegisterFile.LocalRegisters;
                    if (CurrentRegisterViewerVM.ShowLocalRegisterNames)
                    {
                        //Same logic as above - need to trigger register name refresh for the Current RegisterViewer
                        CurrentRegisterViewerVM.ShowLocalRegisterNames = false;
                        CurrentRegisterViewerVM.ShowLocalRegisterNames = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Updates the view for a StackPanel on the bottom corner of the main window
        /// </summary>
        public void UpdateRegisterView()
        {
            // Polling stops unless the main tab is "Tools" and its sub tab index is 0. For
            // example, "Tools" with index 2 stops polling, and "Local Registers" always stops it.
            // This needs MainTabItem and its Header to be set, since Header.ToString() is called
            // directly.
            if (((!MainTabItem.Header.ToString().Equals("Tools")) || (SubTabIndices.ContainsKey(MainTabItem.Header.ToString()) && SubTabIndices[MainTabItem.Header.ToString()] != 0)))
                CurrentRegisterViewerVM.MinimizedControlStopPolling();

            // Names and scaling values are refreshed in every case, whether or not polling was
            // stopped.
            CurrentRegisterViewerVM.RefreshRegNamesAndScalingValues();
        }


        public ICommand NextTabCommand { get; private set; }

        #region RegisterAccess
        #endregion RegisterAccess

        #region RegisterMapping
        #endregion RegisterMapping

        #region LogicCopyMath
        #region ActionRules
        #region Private ActionRule Funcions

        /// <summary>
        /// Adds one rule of the type in ActionRuleTypeToCreate to its own collection, with that
        /// type's MAX constant passed as the limit. Type values without a case add nothing.
        /// </summary>
        private void AddNewActionRule()
        {
            bool added = false;
            switch (ActionRuleTypeToCreate)
            {
                case ActionRuleType.Threshold:
                    added = DXMConfigUtilities.ConstrainedAddNewElement<ThresholdPresenter>(ConfigFile.ActionRuleFile.ThresholdRules, ConfigFile.ActionRuleFile.MAX_NUM_THRESH_OPS);
                    // The rule type's visibility flag is turned on only after an add, so the new
                    // rule appears in the list.
                    if (added) ConfigFile.ActionRuleFile.ShowThresholdRules = true;
                    break;
                case ActionRuleType.Copy:
                    added = DXMConfigUtilities.ConstrainedAddNewElement<CascadePresenter>(ConfigFile.ActionRuleFile.CopyRules, ConfigFile.ActionRuleFile.MAX_NUM_COPY_OPS);
                    if (added) ConfigFile.ActionRuleFile.ShowCopyRules = true;
                    break;
                case ActionRuleType.MathLogic:
                    added = DXMConfigUtilities.ConstrainedAddNewElement<CalculatePresenter>(ConfigFile.ActionRuleFile.MathLogicRules, ConfigFile.ActionRuleFile.MAX_NUM_MATHLOGIC_OPS);
                    if (added) ConfigFile.ActionRuleFile.ShowMathLogicRules = true;
                    break;
                case ActionRuleType.Control:
                    added = DXMConfigUtilities.ConstrainedAddNewElement<ControlGate>(ConfigFile.ActionRuleFile.ControlRules, ConfigFile.ActionRuleFile.MAX_NUM_CONTROL_RULES);
                    if (added) ConfigFile.ActionRuleFile.ShowControlRules = true;
                    break;
                case ActionRuleType.Trend:
                    added = DXMConfigUtilities.ConstrainedAddNewElement<TrendRulePresenter>(ConfigFile.ActionRuleFile.TrendRules, ConfigFile.ActionRuleFile.MAX_NUM_TRENDRULES);
                    if (added) ConfigFile.ActionRuleFile.ShowTrendRules = true;
                    break;
                case ActionRuleType.Tracker:
                    added = DXMConfigUtilities.ConstrainedAddNewElement<Tracker>(ConfigFile.ActionRuleFile.TrackerRules, ConfigFile.ActionRuleFile.MAX_NUM_TRACKERS);
                    if (added) ConfigFile.ActionRuleFile.ShowTrackerRules = true;
                    break;
                case ActionRuleType.Decoder:
                    added = DXMConfigUtilities.ConstrainedAddNewElement<DecoderPresenter>(ConfigFile.ActionRuleFile.DecoderRules, ConfigFile.ActionRuleFile.MAX_NUM_DECODER_RULES);
                    if (added) ConfigFile.ActionRuleFile.ShowDecoderRules = true;
                    break;
                case ActionRuleType.Delay:
                    added = DXMConfigUtilities.ConstrainedAddNewElement<DelayRule>(ConfigFile.ActionRuleFile.DelayRules, ConfigFile.ActionRuleFile.MAX_NUM_DELAY_RULES);
                    if (added) ConfigFile.ActionRuleFile.ShowDelayRules = true;
                    break;
                case ActionRuleType.Scaler:
                    added = DXMConfigUtilities.ConstrainedAddNewElement<ScalerRule>(ConfigFile.ActionRuleFile.ScalerRules, ConfigFile.ActionRuleFile.MAX_NUM_SCALER_RULES);
                    if (added) ConfigFile.ActionRuleFile.ShowScalerRules = true;
                    break;
            }
            // One change event is raised per successful add. When nothing was added, the file is
            // left unmarked.
            if (added) ConfigFile.ActionRuleFile.OnFileChanged(null);
        }

        private void DeleteSelectedActionRule()
        {
            // The index must fall inside the combined AllActionRules sequence, so -1 (no
            // selection) or an index that is too large does nothing.
            if (ActionRuleSelectedIndex > -1 && ActionRuleSelectedIndex < ConfigFile.ActionRuleFile.AllActionRules.Count())
            {
                // The rule is taken by position from the combined sequence. The type checks below
                // then route it to the per-type collection it must be removed from.
                UsesDataStoreBase selectedRule = ConfigFile.ActionRuleFile.AllActionRules.ElementAt(ActionRuleSelectedIndex);
                bool deleteOK = false;
                if (selectedRule is ThresholdPresenter)
                {
                    deleteOK = DXMConfigUtilities.DeleteBusinessObject<ThresholdPresenter>(ConfigFile.ActionRuleFile.ThresholdRules, (ThresholdPresenter)selectedRule);
                }
                else if (selectedRule is CascadePresenter)
                {
                    deleteOK = DXMConfigUtilities.DeleteBusinessObject<CascadePresenter>(ConfigFile.ActionRuleFile.CopyRules, (CascadePresenter)selectedRule);
                }
                else if (selectedRule is CalculatePresenter)
                {
                    deleteOK = DXMConfigUtilities.DeleteBusinessObject<CalculatePresenter>(ConfigFile.ActionRuleFile.MathLogicRules, (CalculatePresenter)selectedRule);
                }
                else if (selectedRule is ControlGate)
                {
                    deleteOK = DXMConfigUtilities.DeleteBusinessObject<ControlGate>(ConfigFile.ActionRuleFile.ControlRules, (ControlGate)selectedRule);
                }
                else if (selectedRule is TrendRulePresenter)
                {
                    deleteOK = DXMConfigUtilities.DeleteBusinessObject<TrendRulePresenter>(ConfigFile.ActionRuleFile.TrendRules, (TrendRulePresenter)selectedRule);
                }
                else if (selectedRule is Tracker)
                {
                    deleteOK = DXMConfigUtilities.DeleteBusinessObject<Tracker>(ConfigFile.ActionRuleFile.TrackerRules, (Tracker)selectedRule);
                }
                else if (selectedRule is DecoderPresenter)
                {
                    deleteOK = DXMConfigUtilities.DeleteBusinessObject<DecoderPresenter>(ConfigFile.ActionRuleFile.DecoderRules, (DecoderPresenter)selectedRule);
                }
                else if (selectedRule is DelayRule)
                {
                    deleteOK = DXMConfigUtilities.DeleteBusinessObject<DelayRule>(ConfigFile.ActionRuleFile.DelayRules, (DelayRule)selectedRule);
                }
                else if (selectedRule is ScalerRule)
                {
                    deleteOK = DXMConfigUtilities.DeleteBusinessObject<ScalerRule>(ConfigFile.ActionRuleFile.ScalerRules, (ScalerRule)selectedRule);
                }
                // The change event is raised only when the delete helper reports success. A rule
                // type that matches no branch leaves deleteOK false.
                if (deleteOK) ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }

        private void CloneSelectedActionRule()
        {
            // -1 means no selection; ShowAllActionRules, HideAllActionRules and
            // ClearActionRuleSelectedIndex all set it. A negative index returns here before
            // ElementAt is called.
            if (ActionRuleSelectedIndex < 0)
            {
                return;
            }
            UsesDataStoreBase selectedRule = ConfigFile.ActionRuleFile.AllActionRules.ElementAt(ActionRuleSelectedIndex);
            // Each rule type goes to its own clone helper. This method raises no OnFileChanged
            // itself, and a type with no branch is not cloned.
            if (selectedRule is ThresholdPresenter)
            {
                CloneThresholdRule((ThresholdPresenter)selectedRule);
            }
            else if (selectedRule is CascadePresenter)
            {
                CloneCopyRule((CascadePresenter)selectedRule);
            }
            else if (selectedRule is CalculatePresenter)
            {
                CloneMathRule((CalculatePresenter)selectedRule);
            }
            else if (selectedRule is ControlGate)
            {
                CloneControlRule((ControlGate)selectedRule);
            }
            else if (selectedRule is TrendRulePresenter)
            {
                CloneTrendRule((TrendRulePresenter)selectedRule);
            }
            else if (selectedRule is Tracker)
            {
                CloneTrackerRule((Tracker)selectedRule);
            }
            else if (selectedRule is DecoderPresenter)
            {
                CloneDecoderRule((DecoderPresenter)selectedRule);
            }
            else if (selectedRule is DelayRule)
            {
                CloneSelectedDelayRule((DelayRule)selectedRule);
            }
            else if (selectedRule is ScalerRule)
            {
                CloneSelectedScalerRule((ScalerRule)selectedRule);
            }
        }

        private void ShowAllActionRules()
        {
            // The selection is cleared before visibility changes, so no index is left pointing at
            // a rule that may be hidden.
            ActionRuleSelectedIndex = -1;
            ConfigFile.ActionRuleFile.SetAllActionRulesVisibility(true);
        }

        private void HideAllActionRules()
        {
            ActionRuleSelectedIndex = -1;
            ConfigFile.ActionRuleFile.SetAllActionRulesVisibility(false);
        }

        private void ClearActionRuleSelectedIndex()
        {
            // Sets the same no-selection value that DeleteSelectedActionRule and
            // CloneSelectedActionRule treat as having nothing to act on.
            ActionRuleSelectedIndex = -1;
        }

        #endregion Private ActionRule Funcions
        #endregion ActionRules


        #endregion

        #endregion
    }
}
