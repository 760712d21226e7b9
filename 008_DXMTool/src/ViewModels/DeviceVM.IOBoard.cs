/*
 * Manages the I/O board part of the device view model: building the board model and its commands,
 * loading and saving its configuration as XML, and reading or writing single points, preset
 * counters or all board properties over the device link. Setup creates the board, the remap
 * register list and the commands, then builds the per-point commands and input wrappers through
 * BaseBoardTypeChanged. Each device operation follows the same shape: it replaces the app-wide
 * cancellation token source, narrows the enabled panels, turns on persistent comms and the
 * progress bar, and can auto-detect the board type. It then transfers on a worker thread, undoes
 * those steps and posts a final status line. The static read, write and preset delegates send
 * every point command to the currently shown device view model. LastPartNumber carries the
 * detected part number from one operation to the next, so a write can abort when the board seen
 * now differs from the one seen before.
 */
using Microsoft.Win32;
using Sentry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {
        #region IOBoard
        /// <summary>
        /// Builds the I/O board state, points the static read, write and preset delegates at the
        /// selected model, then calls BaseBoardTypeChanged. IOBoard must exist before that call, because
        /// it walks IOBoard.Inputs to build the wrappers and per-point commands.
        /// </summary>
        private void SetupSettingsIOBoard()
        {
            // The wrapper collection is replaced here and then cleared and refilled by
            // BaseBoardTypeChanged at the end of setup.
            IOBoardInputWrappers = new ObservableCollection<IOBoardInputWrapper>();
            // Save suggests Path.GetFileName of this path as the default file name, so an empty
            // value means no name is suggested.
            MHConfigFile = "";
            // A fresh board model discards any type, part number and register values held by a
            // previous instance.
            IOBoard = new DX80_MH.Radio();
            // SupportedIOBoards starts empty, and LoadIOBoardConfigFile rejects every file while
            // the list has no entries.
            SupportedIOBoards = new List<DX80_MH.Radio.MHRadioType>();
            RemapRegisterValues = new List<DX80_MH.Radio.RemapRegister>();
            // Remap registers are numbered from 101; with NumberOfRemapRegisters = 3 the list
            // holds 101, 102 and 103, each created with true and the SettingsOnMainboard location.
            for (int i = 0; i < NumberOfRemapRegisters; i++)
            {
                RemapRegisterValues.Add(new DX80_MH.Radio.RemapRegister(i + 101, true, DX80_MH.Radio.RemapRegisterLocations.SettingsOnMainboard));
            }
            // These delegates are set through the command types rather than an instance, so every
            // read or write command routes to the selected model's DeviceVM (the one on screen).
            AsyncReadWriteMHIOPointCommand.MHReadDelegate = point => CurrentDeviceVM.ReadIOBoardIOPoint(point);
            AsyncReadWriteMHIOPointCommand.MHWriteDelegate = point => CurrentDeviceVM.WriteIOBoardIOPoint(point);
            // The preset delegate passes the start register, the high and low words and the
            // universal flag straight through to WritePresetValue.
            AsyncWriteCounterPresetCommand.PresetWriteDelegate = (start, high, low, isuniversal) => CurrentDeviceVM.WritePresetValue(start, high, low, isuniversal);
            // Device operations are wrapped in AsyncMHCommand; the three file commands below use
            // ActionCommand and show their dialogs synchronously on the calling thread.
            RestoreIOBoardCommand = new AsyncMHCommand(RestoreIOBoardToDefaults);
            SendIOBoardAliasRegistersCommand = new AsyncMHCommand(SendIOBoardAliasRegisters);
            GetIOBoardAliasRegistersCommand = new AsyncMHCommand(GetIOBoardAliasRegisters);
            SendIOBoardAliasContentsCommand = new AsyncMHCommand(SendIOBoardAliasRegisterContents);
            GetIOBoardAliasContentsCommand = new AsyncMHCommand(ReadIOBoardAliasRegisterContents);
            GetIOBoardParametersCommand = new AsyncMHCommand(GetIOBoardParameters);
            SendIOBoardParametersCommand = new AsyncMHCommand(SendIOBoardParameters);
            GetAllIOBoardIOPointsCommand = new AsyncMHCommand(GetAllIOBoardIOPoints);
            SendAllIOBoardIOPointsCommand = new AsyncMHCommand(SendAllIOboardIOPoints);
            GetAllIOBoardPropertiesCommand = new AsyncMHCommand(GetAllIOBoardProperties);
            SendAllIOBoardPropertiesCommand = new AsyncMHCommand(SendAllIOBoardProperties);

            LoadIOBoardConfigCommand = new ActionCommand(LoadIOBoardConfigFile);
            SaveIOBoardConfigCommand = new ActionCommand(SaveIOBoardConfig);
            ClearIOBoardConfigCommand = new ActionCommand(ClearIOBoardConfig);

            // Get the I/O Panel ready. 
            IOBoard.RadioTypeEnum = DX80_MH.Radio.MHRadioType.DX80MHR;
            // BaseBoardTypeChanged sets the same time slice again, so this value also holds after
            // every later type change.
            IOBoard.RadioTimeSlice = DX80_MH.Radio.TimeSlice.NoMoreDelay;
            // Starting with every panel enabled raises a change notification for each
            // IOBoardEnabled member name.
            AnnounceIOBoardPanelsEnabledOrDisabled(IOBoardEnabled.All);

            // The command lets the view rerun the rebuild when the board type changes; the direct
            // call builds the commands for the initial board.
            BaseBoardTypeChangedCommand = new ActionCommand(BaseBoardTypeChanged);
            BaseBoardTypeChanged();
        }

        /// <summary>
        /// Set with Is(IOboard here), helps decide if individual menu items get enabled.
        /// </summary>
        public static bool IOBoardConfigAvailable { get; set; }

        /// <summary>
        /// Writes the board's register map to a user-chosen XML file. Nothing is written when
        /// GetConfigurationData returns null or an empty map; in that case the user is told and an
        /// Info event is sent. A false return from the serializer is reported as a minor error,
        /// while an exception is reported together with the exception itself.
        /// </summary>
        private void SaveIOBoardConfig(object obj)
        {
            Dictionary<ushort, ushort> configdata = IOBoard.GetConfigurationData();
            // The one-time warning and the dialog appear only when there is data to save.
            if (configdata != null && configdata.Count > 0)
            {
                // Warn the user once that XDCR files are different from DXM files
                if (!_WarnedOnce)
                {
                    MessageBox.Show("I/O board configuration is stored separately from device configuration.",
                                     "I/O board config files are different from DXM files", MessageBoxButton.OK);
                    // After the first save attempt that has data, the flag keeps the warning from
                    // showing again.
                    _WarnedOnce = true;
                }

                SaveFileDialog file = new SaveFileDialog()
                {
                    FileName = Path.GetFileName(MHConfigFile),
                    DefaultExt = "*.xml",
                    Filter = "XML (*.xml)|*.xml| All (*.*)|*.*",
                    Title = "Save I/O board configuration file",
                    CheckPathExists = true,
                };
                if (file.ShowDialog() == true)
                {
                    // The path is stored before serializing, so it keeps the chosen name even if
                    // the write fails, and the next save suggests it.
                    MHConfigFile = file.FileName;
                    try
                    {
                        // A false return is treated as a handled failure, separate from an
                        // exception thrown during serialization.
                        if (!DX80_MH.DX80MHRadioSerializer.RadioToXML(IOBoard, MHConfigFile))
                        {
                            SendSentryEvent("Failed to save I/O Board config file", new Dictionary<string, string>() { { "ExcDetails", "Minor error saving I/O Board config file." } }, SentryLevel.Info);
                            MessageBox.Show($"Failed to save I/O board config file");
                        }
                    }
                    catch (Exception exc)
                    {
                        SendSentryException(exc, new Dictionary<string, string>() { { "ExcDetails", "Major error saving I/O Board config file." } });
                        // The message shows the full exception text, including its stack trace.
                        MessageBox.Show($"Error saving I/O board configuration file: {exc}");
                    }
                }
            }
            else
            {
                SendSentryEvent("Failed to save I/O Board config file", new Dictionary<string, string>() { { "ExcDetails", "No I/O Board data to save." } }, SentryLevel.Info);
                MessageBox.Show($"Error saving file.  No data to save.");
            }
        }

        /// <summary>
        /// Reads a board config XML chosen by the user and accepts it only when the file's radio
        /// type string parses as MHRadioType and that type is in SupportedIOBoards. On success the
        /// board is cleared, given the file's type and filled from the register dictionary, and the
        /// pulse pattern views and input wrappers are rebuilt. On failure the message tells
        /// unreadable content apart from a readable type that the current model does not support.
        /// </summary>
        private void LoadIOBoardConfigFile(object obj)
        {
            OpenFileDialog file = new OpenFileDialog()
            {
                DefaultExt = "*.xml",
                Filter = "XML (*.xml)|*.xml| All (*.*)|*.*",
                Title = "Load I/O board configuration",
                CheckPathExists = true,
            };
            if (file.ShowDialog() == true)
            {
                // The path is kept even when parsing fails below.
                MHConfigFile = file.FileName;
                try
                {
                    Dictionary<ushort, ushort?> tempdictionary = new Dictionary<ushort, ushort?>();
                    // The serializer fills the register dictionary through the ref argument and
                    // returns the radio type name as a string.
                    string radiotype = DX80_MH.DX80MHRadioSerializer.XMLToRadio(MHConfigFile, ref tempdictionary);

                    // The initial value is overwritten by TryParse, which sets the default enum
                    // value on failure; that value is shown to the user only when parsing
                    // succeeded.
                    DX80_MH.Radio.MHRadioType selectedMHtype = DX80_MH.Radio.MHRadioType.DX80MHP;
                    // Enum.TryParse also accepts numeric strings, even ones that match no member;
                    // the Contains check then rejects any value that is not a supported board.
                    bool parsesuccess = Enum.TryParse(radiotype, out selectedMHtype);
                    if (parsesuccess
                        && SupportedIOBoards.Count > 0
                        && radiotype != null
                        && SupportedIOBoards.Contains(selectedMHtype))
                    {
                        // load the things
                        IOBoard.Clear();
                        // The board is given the file's type after Clear and before the registers
                        // are applied.
                        IOBoard.RadioTypeEnum = selectedMHtype;
                        IOBoard.SetConfigurationData(tempdictionary);
                        // Each pulse pattern view rebuilds its pulses from the bits that were just
                        // loaded into the board.
                        foreach (CustomControlViewModels.IOPulsePatternVM vpvm in IOPulsePatternVMs.Values)
                        {
                            vpvm.GenerateIOPulsesFromBits();
                        }
                        // The wrappers are rebuilt from the loaded inputs and numbered from 1, so
                        // Inputs[0] is shown as input 1.
                        IOBoardInputWrappers.Clear();
                        for (int i = 0; i < IOBoard.Inputs.Count; i++)
                        {
                            IOBoardInputWrappers.Add(new IOBoardInputWrapper(IOBoard.Inputs[i], i + 1));
                        }
                    }
                    else
                    {
                        string msg = "Error opening I/O board configuration file: Failed to parse file contents. The selected file may have been modified outside of the DXM Configuration Software, and cannot be read.";
                        string sentrymsg = "Unable to parse I/O board configuration file contents.";
                        // A successful parse that still fails the check means the type is not in
                        // SupportedIOBoards, which includes the case where that list is empty.
                        if (parsesuccess)
                        {
                            msg = $"Error opening I/O board configuration file: The selected file is not compatible with {DeviceModel} devices. To open it, select a device that uses the \"{selectedMHtype}\" I/O board on the Connect to DXM tab.";
                            sentrymsg = $"Selected {selectedMHtype} I/O board configuration file is not compatible with {DeviceModel} devices.";
                        }
                        SendSentryEvent("Failed to save I/O Board config file", new Dictionary<string, string>() { { "ExcDetails", sentrymsg } }, SentryLevel.Info);
                        MessageBox.Show(msg);
                    }
                }
                catch (Exception exc)
                {
                    // Catches exceptions from reading the file and from applying its data to the
                    // board.
                    SendSentryException(exc, new Dictionary<string, string>() { { "ExcDetails", "Major error loading I/O Board config file." } });
                    MessageBox.Show($"Error opening I/O board configuration file: {exc}");
                }
            }
        }

        /// <summary>
        /// The setter raises a notification only when the whole collection is replaced; Clear and
        /// Add notify through the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<IOBoardInputWrapper> IOBoardInputWrappers
        {
            get { return _ioBoardInputWrappers; }
            set
            {
                _ioBoardInputWrappers = value;
                NotifyPropertyChanged(nameof(IOBoardInputWrappers));
            }
        }

        public System.Windows.Input.ICommand BaseBoardTypeChangedCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// Call used to change type formatting and various other things so they'll show up correctly
        /// when setting up an I/O panel
        /// </summary>
        private void BaseBoardTypeChanged()
        {
            // Invoke runs the rebuild synchronously on the UI thread, so the bound wrapper
            // collection is changed only there, whatever thread calls this method.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // reset in case a pre dxm 217 firmware device was connected before
                IOBoard.RadioTimeSlice = DX80_MH.Radio.TimeSlice.NoMoreDelay;

                IOBoardInputWrappers.Clear();
                // Each input gets a read command (true), a write command (false), a counter preset
                // command (false) and a universal preset command (true), all bound to that point.
                for (int i = 0; i < IOBoard.Inputs.Count; i++)
                {
                    IOBoard.Inputs[i].GetConfigurationDataCommand = new BaseVM.AsyncReadWriteMHIOPointCommand(IOBoard.Inputs[i], true);
                    IOBoard.Inputs[i].SendConfigurationDataCommand = new BaseVM.AsyncReadWriteMHIOPointCommand(IOBoard.Inputs[i], false);
                    IOBoard.Inputs[i].WriteCounterPresetCommand = new BaseVM.AsyncWriteCounterPresetCommand(IOBoard.Inputs[i], false);
                    IOBoard.Inputs[i].WriteUniversalPresetCommand = new BaseVM.AsyncWriteCounterPresetCommand(IOBoard.Inputs[i], true);
                    // Wrappers are numbered from 1, matching the 1-based numbers used in status
                    // messages.
                    IOBoardInputWrappers.Add(new IOBoardInputWrapper(IOBoard.Inputs[i], i + 1));
                }
                // Outputs get only read and write commands and have no wrappers.
                foreach (DX80_MH.Output op in IOBoard.Outputs)
                {
                    op.GetConfigurationDataCommand = new BaseVM.AsyncReadWriteMHIOPointCommand(op, true);
                    op.SendConfigurationDataCommand = new BaseVM.AsyncReadWriteMHIOPointCommand(op, false);
                }
            });
        }

        /// <summary>
        /// Enables or disables IOBoard panels based on which command set is executing.
        /// </summary>
        /// <param name="tpanel">The panels left enabled by the current I/O board command.</param>
        private void AnnounceIOBoardPanelsEnabledOrDisabled(IOBoardEnabled tpanel = IOBoardEnabled.All)
        {
            // The new flags are stored before the notifications are raised, so any getter that
            // reads _CurrentlyEnabled sees the new value.
            _CurrentlyEnabled = tpanel;
            // A change is raised for the property named after each IOBoardEnabled member, combined
            // members such as All included.
            foreach (IOBoardEnabled enumeratedpanel in Enum.GetValues(typeof(IOBoardEnabled)))
            {
                NotifyPropertyChanged(enumeratedpanel.ToString());
            }
        }

        /// <summary>
        /// Checks that the main device reports a model that carries a board, then reads
        /// manufacturing information from the board at address tslid (default 200) and compares its
        /// model number with IOBoard.PartNumber. It returns true when the numbers match, or when
        /// the number is a known part number, in which case IOBoard.PartNumber is updated. A parsed
        /// number that is neither leaves the result true and the part number unchanged.
        /// </summary>
        private async Task<bool> AutoDetectIOBoardType(int tslid = 200)
        {
            bool retval = false;
            // The token comes from whichever source the caller has just installed, so cancelling
            // that operation also stops these reads.
            var token = BaseVM._AppwideTokenSource.Token;
            var first = await Task.Run(() => { return BaseVM._mainDevice.GetSerialModelFirmwareVersionAndPN(token); });
            retval = first.Item5 && first.Item2 != "203738" && first.Item2 != "212632";//random subset of the family of model numbers that don't have radios to read
            if (retval)
            {
                // The address is cast to ushort for the device call; a null token-free argument is
                // passed in the second position as shown.
                var second = await Task.Run(() => { return BaseVM.DX80_MHDevice.GetManufacturingInformation((ushort)tslid, null, token); });
                // A null result or a model number that does not parse as an integer both give
                // false, with an error status.
                if (second is not null && int.TryParse(second.ModelNumber, out int pn))
                {
                    //We already read from the I/O board manually
                    if (pn == IOBoard.PartNumber)
                    {
                        AddToAppWatcher("I/O board ID success, I/O board type unchanged", DisplayStatus.Info, AppwatcherDisplay.Inform);
                        retval = true;
                    }
                    //We're reading the I/O board automatically, but the part number has changed
                    else if (DX80_MH.Radio.KnownRadioPartNumbers.Contains(pn))
                    {
                        AddToAppWatcher("I/O board ID success, I/O board type changed", DisplayStatus.Info, AppwatcherDisplay.Inform);
                        retval = true;
                        // Callers compare LastPartNumber with this value after the call to detect
                        // that the board type changed.
                        IOBoard.PartNumber = pn;
                    }
                }
                else
                {
                    AddToAppWatcher("I/O board ID fail", DisplayStatus.Error, AppwatcherDisplay.Inform);
                    retval = false;
                }
            }
            return retval;
        }

        /// <summary>
        /// Write the I/O board's properties (part, firmware versions, etc)
        /// </summary>
        /// <returns></returns>
        private async Task SendAllIOBoardProperties()
        {
            // Each operation installs a new shared token source and disposes it at the end.
            BaseVM._AppwideTokenSource = new CancellationTokenSource();
            var token = BaseVM._AppwideTokenSource.Token;
            // Only the AllOutputsEnabled bits are cleared from the current flags; every other
            // panel stays as it was.
            IOBoardEnabled initialpanel = _CurrentlyEnabled & ~IOBoardEnabled.AllOutputsEnabled;
            AnnounceIOBoardPanelsEnabledOrDisabled(initialpanel);
            BaseVM.dxmComms.PersistentComms = true;
            bool successfulprocedure = true;
            bool typechanged = false;
            BaseVM.SetupDeterminateProgBar();

            // With manual selection, detection and the type-change check are skipped, and the
            // write uses the board as currently configured.
            if (!ManualRadioSelection)
            {
                successfulprocedure = await AutoDetectIOBoardType();
                // Example: if LastPartNumber is A and detection sets PartNumber to B, typechanged
                // is true and the write is aborted; LastPartNumber becomes B, so a retry that
                // detects B again goes ahead.
                typechanged = !(LastPartNumber == IOBoard.PartNumber);
                LastPartNumber = IOBoard.PartNumber;
            }

            // The failure message is the default and is replaced only when the write succeeds.
            string finalupdate = "Failed writing I/O board properties";
            DisplayStatus finalstatus = DisplayStatus.Error;
            if (successfulprocedure && !typechanged)
            {
                Dictionary<ushort, ushort> parameterstowrite = IOBoard.GetConfigurationData();
                // The whole board register map is sent at address 200 on a worker thread, and the
                // progress bar is updated as it goes.
                bool writeSucceeded = await Task.Run(() => { return BaseVM.DX80_MHDevice.SendConfiguration(200, parameterstowrite, progress: BaseVM.IntProgBarUpdater, ct: token); });
                // Success needs both a true return and no cancellation of the token source.
                if (!BaseVM._AppwideTokenSource.IsCancellationRequested && writeSucceeded)
                {
                    finalupdate = "Wrote all I/O board properties";
                    finalstatus = DisplayStatus.Success;
                }
            }
            else if (typechanged)
            {
                finalupdate = "I/O board type changed. Aborting write.";
            }
            else
            {
                finalupdate = "Failed to identify I/O board";
            }
            // Cleanup turns off persistent comms, removes the progress bar and re-enables all
            // panels before the token source is disposed.
            BaseVM.dxmComms.PersistentComms = false;
            BaseVM.CleanupDeterminateProgBar();
            AnnounceIOBoardPanelsEnabledOrDisabled();
            BaseVM._AppwideTokenSource.Dispose();
            BaseVM.AddToAppWatcher(finalupdate, finalstatus);
        }

        /// <summary>
        /// I/O read function for reading from the I/O board
        /// </summary>
        /// <param name="pointtoread">I/O being read</param>
        /// <returns></returns>
        private async Task ReadIOBoardIOPoint(DX80_MH.IMultihopParameters pointtoread)
        {
            // Reads one input or output from the board into the point object. The point's controls
            // are disabled while it runs and re-enabled afterward. Unlike the write paths, there
            // is no type-change abort.
            int thepoint = -1;
            string finalupdate = "Reading ";
            // Inputs also lock their preset and universal preset controls, so no preset can be
            // sent while the read is in progress.
            if (pointtoread is DX80_MH.Input)
            {
                thepoint = (pointtoread as DX80_MH.Input).IONumber;
                (pointtoread as DX80_MH.Input).IsEnabled = false;
                (pointtoread as DX80_MH.Input).PresetControlEnabled = false;
                (pointtoread as DX80_MH.Input).SendUniversalPresetControlEnabled = false;
                finalupdate += " input ";
            }
            else if (pointtoread is DX80_MH.Output)
            {
                thepoint = (pointtoread as DX80_MH.Output).IONumber;
                (pointtoread as DX80_MH.Output).IsEnabled = false;
                finalupdate += " output ";
            }
            else
            {
                finalupdate = "Unable to read point";
            }
            // IONumber is shown 1-based; an input with IONumber 0 appears as input 1.
            finalupdate += (thepoint + 1).ToString();
            BaseVM.AddToAppWatcher(finalupdate, DisplayStatus.Info);
            BaseVM._AppwideTokenSource = new CancellationTokenSource();
            var token = BaseVM._AppwideTokenSource.Token;
            // Locks only the I/O board context menu (board type and point commands).
            IOBoardEnabled initialpanel = _CurrentlyEnabled & ~IOBoardEnabled.MHContextMenuEnabled;
            AnnounceIOBoardPanelsEnabledOrDisabled(initialpanel);
            BaseVM.dxmComms.PersistentComms = true;
            bool successfulprocedure = true;
            BaseVM.SetupDeterminateProgBar();
            if (!ManualRadioSelection)
            {
                // LastPartNumber is still updated here, so a later write compares against the
                // board that this read detected.
                successfulprocedure = await AutoDetectIOBoardType();
                LastPartNumber = IOBoard.PartNumber;
                if (successfulprocedure && pointtoread is DX80_MH.Input)
                {
                    // The point must exist exactly once on the detected board; for example, an
                    // input numbered 5 on a board with inputs 0 to 3 fails.
                    successfulprocedure = IOBoard.Inputs.Where(x => x.IONumber == thepoint).ToArray().Count() == 1;
                }
                else if (successfulprocedure && pointtoread is DX80_MH.Output)
                {
                    successfulprocedure = IOBoard.Outputs.Where(x => x.IONumber == thepoint).ToArray().Count() == 1;
                }
                else
                {
                    // This branch is also taken when detection itself failed.
                    successfulprocedure = false;
                }
                if (!successfulprocedure)
                {
                    finalupdate = "Unable to read I/O point";
                }
            }
            DisplayStatus finalstatus = DisplayStatus.Error;
            if (successfulprocedure)
            {
                // The point lists its own registers, so only those registers are fetched.
                List<ushort> parameterstoread = new List<ushort>(pointtoread.RegistersToRead());
                // The fetched values are applied to the point before the cancellation check, so a
                // cancelled read may still update it.
                pointtoread.SetConfigurationData(await Task.Run(() => { return BaseVM.DX80_MHDevice.GetConfiguration(200, parameterstoread, progress: IntProgBarUpdater, ct: token); }));
                if (!BaseVM._AppwideTokenSource.IsCancellationRequested)
                {
                    // The read counts as good when it was not cancelled; the return value of
                    // GetConfiguration is not checked beyond being applied.
                    finalupdate = "Good read";
                    finalstatus = DisplayStatus.Success;
                }
                else
                {
                    finalupdate = "Failed to read I/O point";
                }
            }
            else
            {
                finalupdate = "Failed to identify I/O board";
            }

            // Controls are re-enabled on every path that reaches this point, whether the read
            // succeeded or failed.
            if (pointtoread is DX80_MH.Input)
            {
                (pointtoread as DX80_MH.Input).IsEnabled = true;
                (pointtoread as DX80_MH.Input).PresetControlEnabled = true;
                (pointtoread as DX80_MH.Input).SendUniversalPresetControlEnabled = true;
            }
            else if (pointtoread is DX80_MH.Output)
            {
                (pointtoread as DX80_MH.Output).IsEnabled = true;
            }
            // Teardown mirrors the setup steps made before the read.
            BaseVM.dxmComms.PersistentComms = false;
            BaseVM.CleanupDeterminateProgBar();
            AnnounceIOBoardPanelsEnabledOrDisabled();
            BaseVM._AppwideTokenSource.Dispose();
            BaseVM.AddToAppWatcher(finalupdate, finalstatus);
        }

        /// <summary>
        /// I/O write function for writing to the I/O board preset counter
        /// </summary>
        /// <returns></returns>
        private async Task WritePresetValue(ushort start, ushort presetHigh, ushort presetLow, bool isuniversal)
        {
            // Sends a preset counter value starting at register start, using the universal preset
            // when isuniversal is true. It applies the same detection and type-change abort as the
            // other writes.
            BaseVM._AppwideTokenSource = new CancellationTokenSource();
            var token = BaseVM._AppwideTokenSource.Token;
            // Locks only the I/O board context menu (board type and point commands).
            IOBoardEnabled initialpanel = _CurrentlyEnabled & ~IOBoardEnabled.MHContextMenuEnabled;
            AnnounceIOBoardPanelsEnabledOrDisabled(initialpanel);
            BaseVM.dxmComms.PersistentComms = true;
            bool successfulprocedure = true;
            bool typechanged = false;
            BaseVM.SetupDeterminateProgBar();
            // As in the other writes, a change of detected part number since the last operation
            // aborts the preset.
            if (!ManualRadioSelection)
            {
                successfulprocedure = await AutoDetectIOBoardType();
                typechanged = !(LastPartNumber == IOBoard.PartNumber);
                LastPartNumber = IOBoard.PartNumber;
            }
            string finalupdate = "Failed writing preset counter";
            DisplayStatus finalstatus = DisplayStatus.Error;
            if (successfulprocedure && !typechanged)
            {
                // reading the I/O board if you've got counter I/O enabled has a good chance to modify universal counters and/or counter increment values on inputs
                IOBoard.GetAllIOPointsConfiguration();
                // The start register and the high and low words are passed unchanged, and
                // isuniversal selects the universal preset; the call runs on a worker thread at
                // address 200.
                bool writeSucceeded = await Task.Run(() => { return BaseVM.DX80_MHDevice.SendPresetCounterValue(200, start, presetHigh, presetLow, isUniversal: isuniversal, ct: token); });
                // A write counts as done only when the device reports success and the token was
                // not cancelled.
                if (!BaseVM._AppwideTokenSource.IsCancellationRequested && writeSucceeded)
                {
                    finalupdate = "Wrote preset counter";
                    finalstatus = DisplayStatus.Success;
                }
            }
            else if (typechanged)
            {
                finalupdate = "I/O board type changed. Aborting write.";
            }
            else
            {
                finalupdate = "Failed to identify I/O board";
            }
            // Teardown releases comms, the progress bar and the panel lock before disposing the
            // token source.
            BaseVM.dxmComms.PersistentComms = false;
            BaseVM.CleanupDeterminateProgBar();
            AnnounceIOBoardPanelsEnabledOrDisabled();
            BaseVM._AppwideTokenSource.Dispose();
            BaseVM.AddToAppWatcher(finalupdate, finalstatus);
        }

        /// <summary>
        /// I/O write function for writing to the I/O board
        /// </summary>
        /// <param name="pointtowrite">I/O being written</param>
        /// <returns></returns>
        private async Task WriteIOBoardIOPoint(DX80_MH.IMultihopParameters pointtowrite)
        {
            // Writes one input's or output's registers to the board. The point's controls are
            // locked while it runs, and the write is aborted when the detected board type changed
            // since the last operation.
            int thepoint = -1;
            string finalupdate = "Writing ";
            // Inputs lock their preset controls too, so no preset write can overlap this point
            // write.
            if (pointtowrite is DX80_MH.Input)
            {
                thepoint = (pointtowrite as DX80_MH.Input).IONumber;
                (pointtowrite as DX80_MH.Input).IsEnabled = false;
                (pointtowrite as DX80_MH.Input).PresetControlEnabled = false;
                (pointtowrite as DX80_MH.Input).SendUniversalPresetControlEnabled = false;
                finalupdate += " input ";
            }
            else if (pointtowrite is DX80_MH.Output)
            {
                thepoint = (pointtowrite as DX80_MH.Output).IONumber;
                (pointtowrite as DX80_MH.Output).IsEnabled = false;
                finalupdate += " output ";
            }
            else
            {
                finalupdate = "Unable to read point";
            }
            // The 1-based point number is appended for the status line shown before any device
            // traffic.
            finalupdate += (thepoint + 1).ToString();
            BaseVM.AddToAppWatcher(finalupdate, DisplayStatus.Info);

            BaseVM._AppwideTokenSource = new CancellationTokenSource();
            var token = BaseVM._AppwideTokenSource.Token;
            // Locks only the I/O board context menu (board type and point commands).
            IOBoardEnabled initialpanel = _CurrentlyEnabled & ~IOBoardEnabled.MHContextMenuEnabled;
            // Only the context menu bit is cleared, leaving other panels usable during the write.
            AnnounceIOBoardPanelsEnabledOrDisabled(initialpanel);
            BaseVM.dxmComms.PersistentComms = true;
            bool successfulprocedure = true;
            bool typechanged = false;
            BaseVM.SetupDeterminateProgBar();

            if (!ManualRadioSelection)
            {
                // Detection both updates LastPartNumber and decides typechanged before the
                // existence check of the point runs.
                successfulprocedure = await AutoDetectIOBoardType();
                typechanged = !(LastPartNumber == IOBoard.PartNumber);
                LastPartNumber = IOBoard.PartNumber;
                if (successfulprocedure && pointtowrite is DX80_MH.Input)
                {
                    // As in the read, exactly one matching IONumber must exist on the detected
                    // board.
                    successfulprocedure = IOBoard.Inputs.Where(x => x.IONumber == thepoint).ToArray().Count() == 1;
                }
                else if (successfulprocedure && pointtowrite is DX80_MH.Output)
                {
                    successfulprocedure = IOBoard.Outputs.Where(x => x.IONumber == thepoint).ToArray().Count() == 1;
                }
                else
                {
                    successfulprocedure = false;
                }
                if (!successfulprocedure)
                {
                    finalupdate = "Unable to read I/O point";
                }
            }

            finalupdate = "Failed writing IO board I/O point";
            DisplayStatus finalstatus = DisplayStatus.Error;
            if (successfulprocedure && !typechanged)
            {
                // Only this point's own register map is sent, not the whole board.
                Dictionary<ushort, ushort> parameterstowrite = pointtowrite.GetConfigurationData();
                // The send runs at address 200 on a worker thread and updates the shared progress
                // bar.
                bool writeSucceeded = await Task.Run(() => { return BaseVM.DX80_MHDevice.SendConfiguration(200, parameterstowrite, progress: BaseVM.IntProgBarUpdater, ct: token); });
                if (!BaseVM._AppwideTokenSource.IsCancellationRequested && writeSucceeded)
                {
                    finalupdate = "Wrote I/O board I/O point";
                    finalstatus = DisplayStatus.Success;
                }
            }
            else if (typechanged)
            {
                finalupdate = "I/O board type changed. Aborting write.";
            }
            else
            {
                finalupdate = "Failed to identify I/O board";
            }

            // Controls are restored whatever the outcome of the write.
            if (pointtowrite is DX80_MH.Input)
            {
                (pointtowrite as DX80_MH.Input).IsEnabled = true;
                (pointtowrite as DX80_MH.Input).PresetControlEnabled = true;
                (pointtowrite as DX80_MH.Input).SendUniversalPresetControlEnabled = true;
            }
            else if (pointtowrite is DX80_MH.Output)
            {
                thepoint = (pointtowrite as DX80_MH.Output).IONumber;
                (pointtowrite as DX80_MH.Output).IsEnabled = true;
            }
            // Teardown mirrors setup, ending with the final status line.
            BaseVM.dxmComms.PersistentComms = false;
            BaseVM.CleanupDeterminateProgBar();
            AnnounceIOBoardPanelsEnabledOrDisabled();
            BaseVM._AppwideTokenSource.Dispose();
            BaseVM.AddToAppWatcher(finalupdate, finalstatus);
        }
        #endregion IOBoard
    }
}
