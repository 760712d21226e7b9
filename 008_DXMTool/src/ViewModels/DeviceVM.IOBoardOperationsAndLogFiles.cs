/*
 * Reads and writes an I/O board's configuration, restores its defaults, and manages the device log
 * file list for the device view model. Most device operations follow the same sequence. Each makes
 * a new _AppwideTokenSource and locks the panels that the call could overwrite by clearing bits of
 * _CurrentlyEnabled. It then detects the board type unless ManualRadioSelection is set and runs
 * the DX80_MHDevice or register call through Task.Run. Finally it re-enables the panels, disposes
 * the token source and posts one status message. Writes compare the detected part number with
 * LastPartNumber, and the log file members are properties with change notification and commands
 * built by SetupSettingsLogging.
 */
using CommsLibNetX;
using DX80_MH;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {
        #region I/O Configuration

        /// <summary>
        /// Reads every register that IOBoard.RegistersToRead lists and loads the values into
        /// IOBoard. The values are applied before the cancellation check, so cancellation only
        /// changes the reported status.
        /// </summary>
        private async Task GetAllIOBoardProperties()
        {
            // The field is replaced on each run, so the captured token and the later
            // IsCancellationRequested check both refer to this operation's source, which is
            // disposed at the end.
            _AppwideTokenSource = new CancellationTokenSource();
            var token = _AppwideTokenSource.Token;

            // Reading properties locks every panel whose values it may overwrite; the alias contents
            // and restore panels keep their current state.
            var tcurrentlyenabled = _CurrentlyEnabled & ~(IOBoardEnabled.RemapRegisterGrid | IOBoardEnabled.MHContextMenuEnabled | IOBoardEnabled.ParametersPanelEnabled
                | IOBoardEnabled.AllInputsEnabled | IOBoardEnabled.AllOutputsEnabled | IOBoardEnabled.DeviceIDPanelEnabled);
            AnnounceIOBoardPanelsEnabledOrDisabled(tcurrentlyenabled);

            // Stays true across detection and the configuration read, and is reset to false before
            // the result is reported.
            dxmComms.PersistentComms = true;
            SetupDeterminateProgBar();

            var IsConnected = true;
            // With a manual selection, IsConnected stays true and the board type already in
            // IOBoard is used as is.
            if (!ManualRadioSelection)
            {
                IsConnected = await AutoDetectIOBoardType(200);
                // Recorded even when detection fails, so a later write compares against whatever
                // part number detection left in IOBoard.
                LastPartNumber = IOBoard.PartNumber;
            }

            // Defaults to failure, and only the successful, uncancelled branch overwrites it.
            string finalupdate = "Failed reading I/O board properties";
            var finalstatus = DisplayStatus.Error;
            if (IsConnected)
            {
                // A fresh list, built before the call, is what the Task.Run lambda captures.
                var parameterstoread = new List<ushort>(IOBoard.RegistersToRead());
                // Runs on the thread pool so the UI thread stays free while IntProgBarUpdater
                // drives the determinate progress bar.
                var parametervalues = await Task.Run(() => DX80_MHDevice.GetConfiguration(200, parameterstoread, null, token, IntProgBarUpdater));
                IOBoard.SetConfigurationData(parametervalues);

                if (!_AppwideTokenSource.IsCancellationRequested)
                {
                    finalupdate = "Read I/O board properties";
                    finalstatus = DisplayStatus.Success;
                }
            }
            else
            {
                finalupdate = "Failed to identify I/O board";
            }

            // Cleanup order: comms off, progress bar removed, every panel flag outside None
            // re-enabled, token source disposed, then the message is posted.
            dxmComms.PersistentComms = false;
            CleanupDeterminateProgBar();
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);
            _AppwideTokenSource.Dispose();

            AddToAppWatcher(finalupdate, finalstatus, AppwatcherDisplay.ShowOnMain);
        }

        /// <summary>
        /// Writes the whole I/O point configuration. The parameters panel and remap register grid
        /// stay enabled because this write does not touch them.
        /// </summary>
        private async Task SendAllIOboardIOPoints()
        {
            _AppwideTokenSource = new CancellationTokenSource();
            var token = _AppwideTokenSource.Token;

            var tcurrentlyenabled = _CurrentlyEnabled & ~(IOBoardEnabled.MHContextMenuEnabled | IOBoardEnabled.AllInputsEnabled | IOBoardEnabled.AllOutputsEnabled | IOBoardEnabled.DeviceIDPanelEnabled);
            AnnounceIOBoardPanelsEnabledOrDisabled(tcurrentlyenabled);

            dxmComms.PersistentComms = true;
            var IsConnected = true;
            var boardchanged = false;
            SetupDeterminateProgBar();
            if (!ManualRadioSelection)
            {
                IsConnected = await AutoDetectIOBoardType(200);
                // Example: if the last read saw part A and detection now reports B, the write is
                // skipped. LastPartNumber becomes B, so an immediate retry compares B with B and
                // goes ahead.
                boardchanged = LastPartNumber != IOBoard.PartNumber;
                LastPartNumber = IOBoard.PartNumber;
            }

            string finalupdate = "Failed writing I/O board I/O points";
            var finalstatus = DisplayStatus.Error;
            // In manual mode, IsConnected is true and boardchanged is false, so the write is
            // always attempted.
            if (IsConnected && !boardchanged)
            {
                var parameterstowrite = IOBoard.GetAllIOPointsConfiguration();
                var issuccess = await Task.Run(() => DX80_MHDevice.SendConfiguration(200, parameterstowrite, null, token, IntProgBarUpdater));

                // Success needs both a true result from SendConfiguration and no cancellation.
                if (!_AppwideTokenSource.IsCancellationRequested && issuccess)
                {
                    finalupdate = "Wrote I/O board I/O points";
                    finalstatus = DisplayStatus.Success;
                }
            }
            else if (boardchanged)
            {
                finalupdate = "I/O board type changed. Aborting write.";
            }
            else
            {
                finalupdate = "Failed to identify I/O board";
            }

            dxmComms.PersistentComms = false;
            CleanupDeterminateProgBar();
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);
            _AppwideTokenSource.Dispose();

            AddToAppWatcher(finalupdate, finalstatus, AppwatcherDisplay.ShowOnMain);
        }

        /// <summary>
        /// Reads all I/O points together with the remap register parameters in one GetConfiguration
        /// request, and loads the results into IOBoard.
        /// </summary>
        private async Task GetAllIOBoardIOPoints()
        {
            _AppwideTokenSource = new CancellationTokenSource();
            var token = _AppwideTokenSource.Token;

            var tcurrentlyenabled = _CurrentlyEnabled & ~(IOBoardEnabled.MHContextMenuEnabled | IOBoardEnabled.AllInputsEnabled | IOBoardEnabled.AllOutputsEnabled | IOBoardEnabled.DeviceIDPanelEnabled);
            AnnounceIOBoardPanelsEnabledOrDisabled(tcurrentlyenabled);

            dxmComms.PersistentComms = true;
            var IsConnected = true;
            SetupDeterminateProgBar();
            if (!ManualRadioSelection)
            {
                IsConnected = await AutoDetectIOBoardType(200);
                LastPartNumber = IOBoard.PartNumber;
            }

            string finalupdate = "Failed reading I/O board I/O points";
            var finalstatus = DisplayStatus.Error;
            if (IsConnected)
            {
                var parameterstoread = new List<ushort>(IOBoard.AllIOPoints());
                // Appended to the I/O points so that one request and one progress run cover both
                // sets.
                parameterstoread.AddRange(IOBoard.RemapRegistersParameters());
                var parametervalues = await Task.Run(() => DX80_MHDevice.GetConfiguration(200, parameterstoread, null, token, IntProgBarUpdater));
                IOBoard.SetConfigurationData(parametervalues);

                if (!_AppwideTokenSource.IsCancellationRequested)
                {
                    finalupdate = "Read I/O board I/O points";
                    finalstatus = DisplayStatus.Success;
                }
            }
            else
            {
                finalupdate = "Failed to identify I/O board";
            }

            dxmComms.PersistentComms = false;
            CleanupDeterminateProgBar();
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);
            _AppwideTokenSource.Dispose();

            AddToAppWatcher(finalupdate, finalstatus, AppwatcherDisplay.ShowOnMain);
        }

        /// <summary>
        /// Writes the system parameters and the remap register configuration together. The I/O
        /// point panels stay enabled because only parameters are sent.
        /// </summary>
        private async Task SendIOBoardParameters()
        {
            _AppwideTokenSource = new CancellationTokenSource();
            var token = _AppwideTokenSource.Token;

            var tcurrentlyenabled = _CurrentlyEnabled & ~(IOBoardEnabled.RemapRegisterGrid | IOBoardEnabled.MHContextMenuEnabled | IOBoardEnabled.ParametersPanelEnabled | IOBoardEnabled.DeviceIDPanelEnabled);
            AnnounceIOBoardPanelsEnabledOrDisabled(tcurrentlyenabled);

            dxmComms.PersistentComms = true;
            var IsConnected = true;
            var boardchanged = false;
            if (!ManualRadioSelection)
            {
                IsConnected = await AutoDetectIOBoardType(200);
                boardchanged = LastPartNumber != IOBoard.PartNumber;
                LastPartNumber = IOBoard.PartNumber;
            }

            string finalupdate = "Failed writing I/O board parameters";
            var finalstatus = DisplayStatus.Error;
            if (IsConnected && !boardchanged)
            {
                var parameterstowrite = IOBoard.GetAllParametersConfiguration();
                var remapregisters = IOBoard.GetRemapRegistersConfiguration();
                // Each remap register entry is added by key into the parameter set, so a single
                // SendConfiguration call writes both groups.
                foreach (var register in remapregisters.Keys)
                {
                    parameterstowrite.Add(register, remapregisters[register]);
                }
                var issuccess = await Task.Run(() => DX80_MHDevice.SendConfiguration(200, parameterstowrite, null, token, IntProgBarUpdater));

                if (!_AppwideTokenSource.IsCancellationRequested && issuccess)
                {
                    finalupdate = "Wrote I/O board parameters";
                    finalstatus = DisplayStatus.Success;
                }
            }
            else if (boardchanged)
            {
                finalupdate = "I/O board type changed. Aborting write.";
            }
            else
            {
                finalupdate = "Failed to identify I/O board";
            }

            dxmComms.PersistentComms = false;
            CleanupDeterminateProgBar();
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);
            _AppwideTokenSource.Dispose();

            AddToAppWatcher(finalupdate, finalstatus, AppwatcherDisplay.ShowOnMain);
        }

        /// <summary>
        /// Reads the parameters plus the remap register parameters and loads them into IOBoard. It
        /// locks the same panels as SendIOBoardParameters.
        /// </summary>
        private async Task GetIOBoardParameters()
        {
            _AppwideTokenSource = new CancellationTokenSource();
            var token = _AppwideTokenSource.Token;

            var tcurrentlyenabled = _CurrentlyEnabled & ~(IOBoardEnabled.RemapRegisterGrid | IOBoardEnabled.MHContextMenuEnabled | IOBoardEnabled.ParametersPanelEnabled | IOBoardEnabled.DeviceIDPanelEnabled);
            AnnounceIOBoardPanelsEnabledOrDisabled(tcurrentlyenabled);

            dxmComms.PersistentComms = true;
            SetupDeterminateProgBar();

            var IsConnected = true;
            if (!ManualRadioSelection)
            {
                IsConnected = await AutoDetectIOBoardType(200);
                LastPartNumber = IOBoard.PartNumber;
            }

            string finalupdate = "Failed reading I/O board parameters";
            var finalstatus = DisplayStatus.Error;
            if (IsConnected)
            {
                var parameterstoread = new List<ushort>(IOBoard.AllParameters());
                parameterstoread.AddRange(IOBoard.RemapRegistersParameters());
                var parametervalues = await Task.Run(() => DX80_MHDevice.GetConfiguration(200, parameterstoread, null, token, IntProgBarUpdater));
                IOBoard.SetConfigurationData(parametervalues);

                if (!_AppwideTokenSource.IsCancellationRequested)
                {
                    finalupdate = "Read I/O board parameters";
                    finalstatus = DisplayStatus.Success;
                }
            }
            else
            {
                finalupdate = "Failed to identify I/O board";
            }

            dxmComms.PersistentComms = false;
            CleanupDeterminateProgBar();
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);
            _AppwideTokenSource.Dispose();

            AddToAppWatcher(finalupdate, finalstatus, AppwatcherDisplay.ShowOnMain);
        }

        /// <summary>
        /// Resets only the local model and performs no device communication. It empties every pulse
        /// pattern's pulses, clears IOBoard and reselects the first supported board type. It then
        /// re-runs the board type change handling and zeroes every remap register value shown in
        /// the alias contents.
        /// </summary>
        private void ClearIOBoardConfig()
        {
            foreach (var pulsepattern in IOPulsePatternVMs.Values)
            {
                pulsepattern.IOPulses.Clear();
            }
            IOBoard.Clear();
            // With no supported boards, RadioTypeEnum keeps whatever IOBoard.Clear left.
            if (SupportedIOBoards.Count > 0)
            {
                IOBoard.RadioTypeEnum = SupportedIOBoards[0];
            }
            // Runs after the board type is set so that it works from the reselected type.
            BaseBoardTypeChanged();
            foreach (var remapreg in RemapRegisterValues)
            {
                remapreg.Register = 0;
                remapreg.FireAllProps();
            }
            // Raised last so bindings see the cleared data and the new board type together.
            IOBoard.FireAllProps();
        }

        /// <summary>
        /// Builds the reset request from the DefaultIO, DefaultSystem and Reinitialize selections.
        /// Each selected option also locks the panels whose values it replaces.
        /// </summary>
        private async Task RestoreIOBoardToDefaults()
        {
            _AppwideTokenSource = new CancellationTokenSource();
            var token = _AppwideTokenSource.Token;

            var tcurrentlyenabled = _CurrentlyEnabled & ~(IOBoardEnabled.MHContextMenuEnabled | IOBoardEnabled.DeviceRestoreEnabled);
            var resetoptions = Radio.ResetParameters.None;

            SetupDeterminateProgBar();

            // Example: with DefaultIO and Reinitialize selected, the flags are DefaultIOConfig
            // plus InitFromSerial. The input and output panels are locked while the parameters
            // panel stays enabled.
            if (DefaultIO)
            {
                resetoptions |= Radio.ResetParameters.DefaultIOConfig;
                tcurrentlyenabled &= ~(IOBoardEnabled.AllInputsEnabled | IOBoardEnabled.AllOutputsEnabled);
            }

            if (DefaultSystem)
            {
                resetoptions |= Radio.ResetParameters.DefaultSystemParams;
                tcurrentlyenabled &= ~(IOBoardEnabled.ParametersPanelEnabled | IOBoardEnabled.RemapRegisterGrid);
            }

            if (Reinitialize)
            {
                resetoptions |= Radio.ResetParameters.InitFromSerial;
            }

            AnnounceIOBoardPanelsEnabledOrDisabled(tcurrentlyenabled);

            var issuccess = false;
            // With nothing selected, no device call is made, issuccess stays false and the message
            // reads "failed to restore".
            if (resetoptions != 0)
            {
                issuccess = await Task.Run(() => DX80_MHDevice.InitializeDevice(200, resetoptions, null, token));

                // Each selection that was sent is cleared on success and left set on failure, so a
                // retry sends the same options.
                if (resetoptions.HasFlag(Radio.ResetParameters.DefaultIOConfig)) DefaultIO = !issuccess;
                if (resetoptions.HasFlag(Radio.ResetParameters.DefaultSystemParams)) DefaultSystem = !issuccess;
                if (resetoptions.HasFlag(Radio.ResetParameters.InitFromSerial)) Reinitialize = !issuccess;
            }

            // Panels are re-enabled here and again after cleanup. This method neither sets
            // PersistentComms nor runs board detection.
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);

            var message = "I/O board ";
            var msgstatus = DisplayStatus.Error;
            // Success needs both a true result from InitializeDevice and no cancellation.
            if (issuccess && !_AppwideTokenSource.IsCancellationRequested)
            {
                message += "restored";
                msgstatus = DisplayStatus.Success;
            }
            else
            {
                message += "failed to restore";
            }

            _AppwideTokenSource.Dispose();
            CleanupDeterminateProgBar();
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);
            AddToAppWatcher(message, msgstatus, AppwatcherDisplay.ShowOnMain);
        }

        /// <summary>
        /// Writes the remap register numbers as consecutive registers starting at
        /// Radio.RemapRegisterStart. There is no board detection, token source, progress bar or
        /// status message.
        /// </summary>
        private async Task SendIOBoardAliasRegisters()
        {
            var tcurrentlyenabled = _CurrentlyEnabled & ~(IOBoardEnabled.RemapRegisterGrid | IOBoardEnabled.MHContextMenuEnabled);
            AnnounceIOBoardPanelsEnabledOrDisabled(tcurrentlyenabled);

            ushort start_register = Radio.RemapRegisterStart;
            // Projection is deferred; ToList below materialises it before the list is handed to
            // the background call.
            var regstowrite = IOBoard.RemapRegisters.Select(x => (ushort)x.Register);
            await Task.Run(() => WriteRemoteRegisterWrapper((start_register), regstowrite.ToList(), 200));
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);
        }

        /// <summary>
        /// Reads NumberOfRemapRegisters consecutive registers from Radio.RemapRegisterStart back
        /// into IOBoard.RemapRegisters, the same range that SendIOBoardAliasRegisters writes.
        /// </summary>
        private async Task GetIOBoardAliasRegisters()
        {
            var tcurrentlyenabled = _CurrentlyEnabled & ~(IOBoardEnabled.RemapRegisterGrid | IOBoardEnabled.MHContextMenuEnabled);
            AnnounceIOBoardPanelsEnabledOrDisabled(tcurrentlyenabled);
            // The count is converted to ushort because the register read takes a 16-bit count.
            ushort number_of_register = (ushort)NumberOfRemapRegisters;
            ushort start_register = Radio.RemapRegisterStart;
            var rvals = await Task.Run(() => ReadRemoteRegisterWrapper((start_register), number_of_register, 200));
            // The read returns the registers asked for, in order. Any other count, or null, leaves
            // the registers unchanged and reports nothing.
            if (rvals != null && rvals.Count == NumberOfRemapRegisters)
            {
                for (int i = 0; i < NumberOfRemapRegisters; i++)
                {
                    // Each entry raises its own property notifications after being set so that its
                    // row in the grid refreshes.
                    IOBoard.RemapRegisters[i].Register = rvals[i];
                    IOBoard.RemapRegisters[i].FireAllProps();
                }
            }
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);
        }

        /// <summary>
        /// Writes the alias contents held in RemapRegisterValues as consecutive registers from 101,
        /// the same start that ReadIOBoardAliasRegisterContents reads from.
        /// </summary>
        private async Task SendIOBoardAliasRegisterContents()
        {
            var tcurrentlyenabled = _CurrentlyEnabled & ~(IOBoardEnabled.AliasContentsEnabled | IOBoardEnabled.MHContextMenuEnabled);
            AnnounceIOBoardPanelsEnabledOrDisabled(tcurrentlyenabled);

            ushort start_register = 101;
            var regstowrite = RemapRegisterValues.Select(x => (ushort)x.Register);
            await Task.Run(() => WriteRemoteRegisterWrapper(start_register, regstowrite.ToList(), 200));
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);
        }

        /// <summary>
        /// Reads NumberOfRemapRegisters registers from 101 into RemapRegisterValues, the list that
        /// ClearIOBoardConfig zeroes.
        /// </summary>
        private async Task ReadIOBoardAliasRegisterContents()
        {
            var tcurrentlyenabled = _CurrentlyEnabled & ~(IOBoardEnabled.AliasContentsEnabled | IOBoardEnabled.MHContextMenuEnabled);
            AnnounceIOBoardPanelsEnabledOrDisabled(tcurrentlyenabled);
            ushort number_of_register = (ushort)NumberOfRemapRegisters;
            var rvals = await Task.Run(() => ReadRemoteRegisterWrapper(101, number_of_register, 200));
            // Same layout as the alias register read: a count other than NumberOfRemapRegisters
            // updates nothing.
            if (rvals != null && rvals.Count == NumberOfRemapRegisters)
            {
                for (int i = 0; i < NumberOfRemapRegisters; i++)
                {
                    RemapRegisterValues[i].Register = rvals[i];
                    RemapRegisterValues[i].FireAllProps();
                }
            }
            AnnounceIOBoardPanelsEnabledOrDisabled(~IOBoardEnabled.None);
        }

        #endregion

        #region Settings Configuration - Log Files

        #region Top-level Members

        /// <summary>
        /// Set false for the duration of LogfilesRefresh and true again afterwards, so the file
        /// tree cannot be used while it is being rebuilt.
        /// </summary>
        public bool LogFileSelectorActive
        {
            get => _logFileSelectorActive;
            set
            {
                _logFileSelectorActive = value;
                NotifyPropertyChanged(nameof(LogFileSelectorActive));
            }
        }

        /// <summary>
        /// Prevents deleting certain file paths, now only logic controlled.
        /// </summary>
        public List<string> RestrictedFiles { get; private set; }

        /// <summary>
        /// Stores the complete log file system
        /// </summary>
        public AsyncObservableCollection<VerboseFilesystemPresenter> LoggingFileSystem { get; private set; }

        /// <summary>
        /// Replacing the dictionary raises a notification, but SetupSettingsLogging clears and
        /// refills the existing instance in place, which raises none.
        /// </summary>
        public Dictionary<string, LogFileFix> LogFileFixDict
        {
            get => _logFileFixDict;
            set
            {
                _logFileFixDict = value;
                NotifyPropertyChanged(nameof(LogFileFixDict));
            }
        }

        /// <summary>
        /// The name must be a key of LogFileFixDict, because the dictionary indexer throws for a
        /// missing key and for null. The backing field is set before the lookup, and
        /// SelectedLogFileFix is updated before this property's own notification.
        /// </summary>
        public string SelectedLogFileFixName
        {
            get => _selectedLogFileFixName;
            set
            {
                _selectedLogFileFixName = value;
                SelectedLogFileFix = LogFileFixDict[_selectedLogFileFixName]; // Setter does notification already
                NotifyPropertyChanged(nameof(SelectedLogFileFixName));
            }
        }

        public LogFileFix SelectedLogFileFix
        {
            get => _selectedLogFileFix;
            set
            {
                _selectedLogFileFix = value;
                NotifyPropertyChanged(nameof(SelectedLogFileFix));
            }
        }

        /// <summary>
        /// Selected file (or directory) in the file tree
        /// </summary>
        public VerboseFilesystemPresenter SelectedLogFile
        {
            get => _selectedLogFile;
            set
            {
                _selectedLogFile = value;
                NotifyPropertyChanged(nameof(SelectedLogFile));
            }
        }

        /// <summary>
        /// True: Selected node is a file
        /// False: Something else (empty, directory, null)
        /// </summary>
        public bool LogFileSelected
        {
            get => _LogFileSelected;
            private set
            {
                _LogFileSelected = value;
                NotifyPropertyChanged(nameof(LogFileSelected));
            }
        }

        /// <summary>
        /// True: Selected node is a directory
        /// False: Something else (empty, file, null)
        /// </summary>
        public bool LogDirectorySelected
        {
            get => _LogDirectorySelected;
            private set
            {
                _LogDirectorySelected = value;
                NotifyPropertyChanged(nameof(LogDirectorySelected));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// These command properties stay null until SetupSettingsLogging assigns them.
        /// </summary>
        public ICommand RefreshLogfilesCommand { get; private set; }
        public ICommand SingleLogFileDownloadCommand { get; private set; }
        public ICommand SingleLogFileDeleteCommand { get; private set; }
        public ICommand BatchLogfileDownloadCommand { get; private set; }
        public ICommand BatchLogfileDeleteCommand { get; private set; }
        public ICommand ClearHTTPLogCommand { get; private set; }

        /// <summary>
        /// Must run before the log file view binds to its commands. LogFileFixDict must already
        /// hold a dictionary, since it is cleared here rather than created.
        /// </summary>
        private void SetupSettingsLogging()
        {
            LogFileSelectorActive = true;

            LoggingFileSystem = new AsyncObservableCollection<VerboseFilesystemPresenter>();
            SetLogging_SelectedItemChangedCommand = new ActionCommand(SetLogging_SelectedItemChanged);

            // Setup commands
            RefreshLogfilesCommand = new AsyncDeviceCommand(LogfilesRefresh);
            SingleLogFileDownloadCommand = new AsyncDeviceCommand(SaveIndividualLogFile);
            SingleLogFileDeleteCommand = new AsyncDeviceCommand(DeleteSingleLogFile);
            BatchLogfileDownloadCommand = new AsyncDeviceCommand(SaveEntireDirectory);
            BatchLogfileDeleteCommand = new AsyncDeviceCommand(BatchFileDelete);
            ClearHTTPLogCommand = new AsyncDeviceCommand(ClearHTTPLog);

            LogDirectorySelected = false;
            LogFileSelected = false;

            // Holds a single path.
            RestrictedFiles = new List<string>()
            {
                "/httplog.txt",
            };

            // Import log fixes from the master configuration file
            // Add them to LogFileFixDict with the logfile names as keys
            LogFileFixDict.Clear();
            // Dictionary.Add throws if two entries share a LogFileName, so names in
            // DataAndEventLogs must be unique.
            foreach (var LogFile in ConfigFile.ExternalCommsFile.DataAndEventLogs)
            {
                LogFileFixDict.Add(LogFile.LogFileName, new LogFileFix(LogFile));
            }

            // The first key in enumeration order is selected, which through the name setter also
            // sets SelectedLogFileFix.
            if (LogFileFixDict.Count > 0)
                SelectedLogFileFixName = LogFileFixDict.Keys.ToList()[0];
        }

        public ICommand SetLogging_SelectedItemChangedCommand { get; private set; }

        #endregion
        #region Methods

        /// <summary>
        /// Read the entire file system from the DXM and update the observable collection
        /// </summary>
        private async Task LogfilesRefresh()
        {
            // The token source and progress bar are set up before the try block so that the
            // cleanup after the catch can always use them.
            _AppwideTokenSource = new CancellationTokenSource();
            SetupDeterminateProgBar();
            LogFileSelectorActive = false;
            try
            {
                var ctoken = _AppwideTokenSource.Token;
                List<DXM.Device.FileSystemEntry> directoryList = new List<DXM.Device.FileSystemEntry>();

                // Lists the device file system from an empty path and fills directoryList on the
                // background thread. The list is read only after the await, once the call has
                // finished.
                DXM.Device.FileSystemResult success = await Task.Run(() =>
                    _mainDevice.DirectoryListingVerbose(out directoryList, "", ctoken, IntProgBarUpdater));

                // The tree and selection are reset whatever the result, so a failed read leaves an
                // empty tree and no selected file.
                LoggingFileSystem.Clear();
                SelectedLogFile = null;
                if (success == DXM.Device.FileSystemResult.Success)
                {
                    // Convert file read directory list to VerboseFilesystem, which contains more information
                    // on the file/directory itself (mostly used for displaying things on the device)
                    foreach (var file in directoryList)
                    {
                        LoggingFileSystem.Add(new VerboseFilesystemPresenter(file));
                    }
                }

                if (success == DXM.Device.FileSystemResult.Success)
                {
                    AddToAppWatcher("Read log files success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                }
                else
                {
                    AddToAppWatcher("Read log files failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                }
            }
            catch (Exception ex)
            {
                var dict = new Dictionary<string, string>() { { "ExcDetails", "Failed to read log file list from device." } };
                SendSentryException(ex, dict);

                AddToAppWatcher("Read log files failure. " + ex.ToString(), DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
            }
            // Placed after the try/catch rather than in a finally, so this cleanup runs on the
            // normal path and after a caught exception.
            CleanupDeterminateProgBar();
            _AppwideTokenSource.Dispose();
            LogFileSelectorActive = true;
        }
        #endregion

        #endregion
    }
}
