/*
 * Moves register values and schedule data between the tool and the connected device for the
 * DeviceVM view model. The local register wrappers split a contiguous address range into integer
 * and floating-point segments by the register file's groups, make one device call per segment and
 * join the values back in address order. The remote wrappers go either to the main device or, for
 * MH addresses, through DX80_MHDevice with slave ID 250. Each operation replaces the shared
 * _AppwideTokenSource before its device calls, disposes it afterwards and reports the outcome to
 * the app watcher. SetupSchedule builds the schedule commands and clears the holiday, one-time and
 * weekly selections; until it runs, those command properties are null.
 */
using static DXM.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Windows.Input;
using DXMXML;
using System.IO.Ports;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Win32;
using DXM;
using CommsLibNetX;
using System.Reflection;
using System.IO;


namespace DXMTool.ViewModels
{
    public partial class DeviceVM:BaseVM
    {
        /// <summary>
        /// Reads a block of local registers, using the starting address and register quantity as arguments. Based on the register type at each
        /// address, the block is read as integer registers, floating point registers, or a mix of both, and combined into one list. The app watcher
        /// is notified whether the full block was reported. The register response list is returned.
        /// </summary>
        protected List<double> ReadLocalRegisterSingleListWrapper(int start, int qty, int timeout, bool useNewToken)
        {

            // When useNewToken is false, t stays null, so the device reads run with no
            // cancellation token and the shared token source is neither replaced nor disposed.
            CancellationToken? t = null;
            if (useNewToken)
            {
                // Overwrites the shared _AppwideTokenSource field, so a cancel raised elsewhere
                // through that field reaches this read while it runs.
                _AppwideTokenSource = new CancellationTokenSource();
                t = _AppwideTokenSource.Token;
            }

            int? anchorIndex = null; //Defines boundary between int and float register in request
            int? secondaryanchorIndex = null; //Defines position where float register block ends and ints pick up again in register request

            //Check starting address, loop register selection until a group changes
            for (int i = 0; i < qty; i++)
            {
                // Each offset is mapped to its nearest valid register before its group is checked.
                // The first offset whose register is in the Float group becomes anchorIndex.
                if ((anchorIndex == null) && (ConfigFile.RegisterFile.InRange(((LocalRegister)GetNearestValidRegister(start + i, true, false)).ID, false, false) == RegisterFile.RegisterGroup.Float))
                {
                    anchorIndex = i;
                }
                else if ((anchorIndex != null) && (ConfigFile.RegisterFile.InRange(((LocalRegister)GetNearestValidRegister(start + i, true, false)).ID, false, false) != RegisterFile.RegisterGroup.Float))
                {
                    // The scan stops at the first non-float register after the float run. Only one
                    // float run is found, so the range splits into at most three segments:
                    // integers, floats, then integers.
                    secondaryanchorIndex = i;
                    break;
                }
            }

            // fine whole holding registers first anchor index, read them
            List<double> results = new List<double>();
            List<uint> allints = new List<uint>();
            List<float> allfloats = new List<float>();

            //Staring address is all integer, read qty, combine to doubles and return
            if (anchorIndex == null)
            {
                // No float register was found in the range, so the whole range is read in one
                // integer call. For example, start 100 and qty 4 with four integer registers give
                // anchorIndex null and one read of 4 values.
                allints = _mainDevice.ReadLocalIntegerRegister(((LocalRegister)GetNearestValidRegister(start, true, true)).ID, qty, t,timeout);
                results = allints.Select(x => (double)x).ToList();
                
            }
            else
            {
                // Starting address is floating point. Read registers depending on a number of nuances.
                // First, figure out if anchor index is at 0. If so, don't read any integer registers.
                if (anchorIndex == 0)
                {
                    // After this, check if there is a second anchoring index, to determine if it starts as a float sequence and then switches to integer, or if it is float on this length
                    // i.e 3 values starting on 9010, anchor index is 0. However, next floating point register is 9013. Therefore, read 3 values as floating point
                    if (secondaryanchorIndex == null)
                    {
                        // The range opens with floats and never leaves the Float group, so every
                        // value is read in a single float call.
                        allfloats = _mainDevice.ReadLocalFloatingPointRegister(((LocalRegister)GetNearestValidRegister(start, true, false)).ID, qty, t,timeout);
                        results = allfloats.Select(x => (double)x).ToList();
                    }
                    else
                    {
                        // Starting float registers, hits integer. I.e 3 float starting on 900, third index on integer. Read 2 float registers starting on 900 and then 1 integer
                        // register starting on 902
                        allfloats = _mainDevice.ReadLocalFloatingPointRegister(((LocalRegister)GetNearestValidRegister(start, true, false)).ID, secondaryanchorIndex.GetValueOrDefault(), t, timeout);
                        // The trailing integer segment starts at start + secondaryanchorIndex and
                        // covers the remaining qty - secondaryanchorIndex registers. Floats are
                        // added to results first so the values stay in address order.
                        allints = _mainDevice.ReadLocalIntegerRegister(((LocalRegister)GetNearestValidRegister(start + (secondaryanchorIndex.GetValueOrDefault()), true, true)).ID, qty - secondaryanchorIndex.GetValueOrDefault(), t, timeout);
                        results = allfloats.Select(x => (double)x).ToList();
                        results.AddRange(allints.Select(x => (double)x).ToList());
                    }
                }
                else
                {
                    // The range opens with integers. Example: qty 7 where offsets 2 to 4 are float
                    // and offset 5 is integer gives anchorIndex 2 and secondaryanchorIndex 5. That
                    // splits into 2 ints, 3 floats and 2 ints.
                    if (secondaryanchorIndex == null)
                    {
                        // if anchor index is not 0, read int registers first
                        allints = _mainDevice.ReadLocalIntegerRegister(((LocalRegister)GetNearestValidRegister(start, true, false)).ID, anchorIndex.GetValueOrDefault(), t, timeout);
                        // Without a second anchor, the float segment runs from anchorIndex to the
                        // end of the range, that is qty - anchorIndex registers.
                        allfloats = _mainDevice.ReadLocalFloatingPointRegister(((LocalRegister)GetNearestValidRegister(start + (anchorIndex.GetValueOrDefault()), true, false)).ID, qty - anchorIndex.GetValueOrDefault(), t , timeout);
                        // Means address that is float goes to end, read int first then floats to end of address
                        results = allints.Select(x => (double)x).ToList();
                        // Integer values come first, then floats, matching the order of the
                        // addresses.
                        results.AddRange(allfloats.Select(x => (double)x).ToList());
                    }
                    else
                    {
                        // Three reads follow: anchorIndex integers from start, then
                        // secondaryanchorIndex - anchorIndex floats, then the remaining integers.
                        allints = _mainDevice.ReadLocalIntegerRegister(((LocalRegister)GetNearestValidRegister(start, true, false)).ID, anchorIndex.GetValueOrDefault(), t, timeout);
                        allfloats = _mainDevice.ReadLocalFloatingPointRegister(((LocalRegister)GetNearestValidRegister(start + (anchorIndex.GetValueOrDefault()), true, false)).ID, secondaryanchorIndex.GetValueOrDefault() - anchorIndex.GetValueOrDefault(), t, timeout);
                        results = allints.Select(x => (double)x).ToList();
                        results.AddRange(allfloats.Select(x => (double)x).ToList());
                        // allints is reused for the trailing integer segment. The leading integers
                        // were already copied into results, so overwriting it loses nothing.
                        allints = _mainDevice.ReadLocalIntegerRegister(((LocalRegister)GetNearestValidRegister(start + (secondaryanchorIndex.GetValueOrDefault()), true, true)).ID, qty - secondaryanchorIndex.GetValueOrDefault(), t, timeout);
                        results.AddRange(allints.Select(x => (double)x).ToList());
                        // Means read int, read float, then read int again. Work through these starting on lowest and combining

                    }

                }
            }
            if (useNewToken)
            {
                // Disposes only the source this call created.
                _AppwideTokenSource.Dispose();
            }
            // A device call that returns fewer values than requested fails this count check and
            // the error message is shown. The partial list is still returned to the caller.
            if (results.Count == qty)
            {
                // The watcher update is marshalled to the UI thread, so this method can run off
                // the UI thread.
                Application.Current.Dispatcher.Invoke(() => { AddToAppWatcher("Local register data reported.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain); });
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => { AddToAppWatcher("No data report, check hardware message center", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain); });
            }
            return results;
        }
        /// <summary>
        /// Writes values to consecutive local registers from start, splitting them into integer and
        /// float segments by the same group scan used for reads. Integer segments are cast to uint
        /// before sending; float segments are passed as doubles. Returns true only when every
        /// segment write that ran succeeded.
        /// </summary>
        private bool WriteLocalRegisterWrapper(int start, List<double> values, int timeout = 16000)
        {
            // Unlike the read wrapper, a write always creates a fresh shared token source.
            _AppwideTokenSource = new CancellationTokenSource();
            var t = _AppwideTokenSource.Token;

            int? anchorIndex = null;
            int? secondaryanchorIndex = null;

            // The scan runs over values.Count, so the number of values decides how many registers
            // are classified. An empty list leaves anchorIndex null and takes the integer-only
            // path with an empty list.
            for (int i = 0; i < values.Count; i++)
            {
                if ((anchorIndex == null) && (ConfigFile.RegisterFile.InRange(((LocalRegister)GetNearestValidRegister(start + i, true, false)).ID, false, false) == RegisterFile.RegisterGroup.Float))
                {
                    anchorIndex = i;
                }
                else if ((anchorIndex != null) && (ConfigFile.RegisterFile.InRange(((LocalRegister)GetNearestValidRegister(start + i, true, false)).ID, false, false) != RegisterFile.RegisterGroup.Float))
                {
                    secondaryanchorIndex = i;
                    break;
                }
            }

            // Both stage flags start true, so a stage that never runs does not fail the overall
            // result.
            bool stageAint = true;
            bool stageBfloat = true;

            //Starting address is all integer, write all values as integers
            if (anchorIndex == null)
            {
                // Every value is cast to uint, so fractional parts are dropped for integer
                // registers.
                stageAint = _mainDevice.WriteLocalIntRegister(((LocalRegister)GetNearestValidRegister(start, true, false)).ID, values.Select(x => (uint)x).ToList(), t, timeout);
            }
            else
            {
                // Starting address is floating point. Write registers depending on a number of nuances.
                // First, figure out if anchor index is at 0.
                if (anchorIndex == 0)
                {                   
                    if (secondaryanchorIndex == null)
                    {
                        stageBfloat = _mainDevice.WriteLocalFloatRegister(((LocalRegister)GetNearestValidRegister(start, true, false)).ID, values, t, timeout);
                    }
                    else
                    {
                        // The float segment takes values 0 to secondaryanchorIndex - 1. The rest
                        // go to the integer registers starting at start + secondaryanchorIndex.
                        stageBfloat = _mainDevice.WriteLocalFloatRegister(((LocalRegister)GetNearestValidRegister(start, true, false)).ID, values.GetRange(0, secondaryanchorIndex.GetValueOrDefault()), t, timeout);
                        stageAint = _mainDevice.WriteLocalIntRegister(((LocalRegister)GetNearestValidRegister(start + (secondaryanchorIndex.GetValueOrDefault()), true, false)).ID, values.GetRange(secondaryanchorIndex.GetValueOrDefault(), values.Count - secondaryanchorIndex.GetValueOrDefault()).Select(x => (uint)x).ToList(), t, timeout);
                    }
                }
                else
                {
                    if (secondaryanchorIndex == null)
                    {
                        // Values before anchorIndex go to the integer registers and the remainder,
                        // from anchorIndex on, to the float registers.
                        stageAint = _mainDevice.WriteLocalIntRegister(((LocalRegister)GetNearestValidRegister(start, true, false)).ID, values.GetRange(0, anchorIndex.GetValueOrDefault()).Select(x => (uint)x).ToList(), t, timeout);
                        stageBfloat = _mainDevice.WriteLocalFloatRegister(((LocalRegister)GetNearestValidRegister(start + (anchorIndex.GetValueOrDefault()), true, false)).ID, values.GetRange(anchorIndex.GetValueOrDefault(), values.Count - anchorIndex.GetValueOrDefault()), t, timeout);
                    }
                    else
                    {
                        // Example: five values with floats at offsets 1 and 2 give anchorIndex 1
                        // and secondaryanchorIndex 3. The writes are then 1 int, 2 floats and 2
                        // ints.
                        stageAint = _mainDevice.WriteLocalIntRegister(((LocalRegister)GetNearestValidRegister(start, true, false)).ID, values.GetRange(0, anchorIndex.GetValueOrDefault()).Select(x => (uint)x).ToList(), t, timeout);
                        stageBfloat = _mainDevice.WriteLocalFloatRegister(((LocalRegister)GetNearestValidRegister(start + (anchorIndex.GetValueOrDefault()), true, false)).ID, values.GetRange(anchorIndex.GetValueOrDefault(), secondaryanchorIndex.GetValueOrDefault() - anchorIndex.GetValueOrDefault()), t, timeout);
                        // Because of short-circuit evaluation, the trailing integer write is
                        // skipped when the leading integer write already failed.
                        stageAint = stageAint && _mainDevice.WriteLocalIntRegister(((LocalRegister)GetNearestValidRegister(start + (secondaryanchorIndex.GetValueOrDefault()), true, false)).ID, values.GetRange(secondaryanchorIndex.GetValueOrDefault(), values.Count - secondaryanchorIndex.GetValueOrDefault()).Select(x => (uint)x).ToList(), t, timeout);
                    }

                }
            }
            // The overall result needs both the integer and the float stages to succeed.
            bool result = (stageAint && stageBfloat);
            _AppwideTokenSource.Dispose();
            // A write reported as successful is still shown as a failure if cancellation was
            // requested on the shared source.
            if (result && (!_AppwideTokenSource.IsCancellationRequested))
            {
                Application.Current.Dispatcher.Invoke(() => { AddToAppWatcher("Write local register success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain); });
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => { AddToAppWatcher("Write local register failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain); });
            }
            return result;
        }
        /// <summary>
        /// Convenience overload that always shows app watcher feedback. It is chosen when extendID
        /// and timeout are omitted, because the protected overload requires them.
        /// </summary>
        private List<ushort> ReadRemoteRegisterWrapper(ushort start, ushort qty, ushort slaveID, ushort extendID = 0, ushort timeout = 1000, bool isMHAddress = false)
        {
            return ReadRemoteRegisterWrapper(start, qty, slaveID, extendID, timeout, true, isMHAddress);
        }
        /// <summary>
        /// Reads qty holding registers from a remote device. Returns null or a short list when the
        /// read fails. Feedback is shown only when showFeedback is true.
        /// </summary>
        protected List<ushort> ReadRemoteRegisterWrapper(ushort start, ushort qty, ushort slaveID, ushort extendID, ushort timeout, bool showFeedback = true, bool isMHAddress = false)
        {
            // Records whether pass-through was running before the read, so the serial watcher can
            // be subscribed again afterwards.
            bool pttrestart = dxmComms.PassThruRunning;
            _AppwideTokenSource = new CancellationTokenSource();
            var t = _AppwideTokenSource.Token;

            List<ushort>? results = null;
            if (isMHAddress)
            {
                var buffer = slaveID;
                // For MH addresses, slave ID 250 goes in the packet and the real slave ID is
                // passed separately through buffer. extendID and timeout are not used on this
                // path.
                slaveID = 250; //Broadcast packet, need to modify slave ID
                results = DX80_MHDevice.Modbus_ReadRegisters(slaveID, start, qty, buffer, t, null);
            }
            else
            {
                results = _mainDevice.ReadRemoteRegister(start, qty, slaveID, extendID, t, timeout);
            }
            _AppwideTokenSource.Dispose();
            if (pttrestart)
            {
                // Only happens when pass-through was running before this read.
                ConfigureSerialWatcherCommand.Subscribe();
            }
            if (showFeedback)
            {
                // A null result and a short result both count as failure.
                if ((results != null) && (results.Count == qty))
                {
                    Application.Current.Dispatcher.Invoke(() => { AddToAppWatcher("Read remote register success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain); });
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() => { AddToAppWatcher("Read remote register failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain); });
                }
            }
            return results;
        }
        /// <summary>
        /// Writes values to a remote device, using the same MH routing as the remote read. Unlike
        /// the read, this does not re-subscribe the serial watcher.
        /// </summary>
        private bool WriteRemoteRegisterWrapper(ushort start, List<ushort> values, ushort slaveID, ushort extendID = 0, ushort timeout = 1000, bool isMHAddress = false)
        {
            _AppwideTokenSource = new CancellationTokenSource();
            var t = _AppwideTokenSource.Token;

            bool result;
            if (isMHAddress)
            {
                var buffer = slaveID;
                slaveID = 250;
                // The original slave ID travels in buffer while the packet carries slave ID 250,
                // as in the read path.
                result = DX80_MHDevice.Modbus_WriteRegisters(slaveID, start, values, buffer, true, t, null);
            }
            else
            {
                result = _mainDevice.WriteRemoteRegister(start, values, slaveID, extendID, t, timeout);
            }
            _AppwideTokenSource.Dispose();

            // Success also requires that no cancellation was requested on the shared source.
            if (result && (!_AppwideTokenSource.IsCancellationRequested))
            {
                Application.Current.Dispatcher.Invoke(() => { AddToAppWatcher("Write remote register success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain); });
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => { AddToAppWatcher("Write remote register failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain); });
            }
            return result;

        }
        /// <summary>
        /// Creates the dynamic scheduler and schedule editing commands. Holiday, one-time and
        /// weekly selection indexes are set to -1, meaning no row is selected, so the delete
        /// handlers do nothing until a row is picked.
        /// </summary>
        private void SetupSchedule()
        {

            SetupDynamicScheduler();

            SchedDynamicLoadCommand = new ActionCommand(SchedDynamicLoad);
            SchedDynamicSaveCommand = new ActionCommand(SchedDynamicSave);

            HolidaySelectedIndex = -1;
            // The add-new methods take no parameter, so each is wrapped in a lambda that ignores
            // the command parameter.
            SchedHolidayAddNewCommand = new ActionCommand(x => SchedHolidayAddNew());
            SchedHolidayDeleteSelectedCommand = new ActionCommand(SchedHolidayDeleteSelected);
            SchedHolidayCloneSelectedCommand = new ActionCommand(SchedHolidayCloneSelected);

            OneTimeSelectedIndex = -1;
            SchedOneTimeAddNewCommand = new ActionCommand(x => SchedOneTimeAddNew());
            SchedOneTimeDeleteSelectedCommand = new ActionCommand(SchedOneTimeDeleteSelected);
            SchedOneTimeCloneSelectedCommand = new ActionCommand(SchedOneTimeCloneSelected);

            WeeklySelectedIndex = -1;
            SchedWeeklyAddNewCommand = new ActionCommand(x => SchedWeeklyAddNew());
            SchedWeeklyDeleteSelectedCommand = new ActionCommand(SchedWeeklyDeleteSelected);
            SchedWeeklyCloneSelectedCommand = new ActionCommand(SchedWeeklyCloneSelected);

        }

        /// <summary>
        /// Device file transfers use AsyncDeviceCommand because they are awaited, while load and
        /// save use ActionCommand.
        /// </summary>
        private void SetupDynamicScheduler()
        {
            DynamicSchedulerUploadCommand = new AsyncDeviceCommand(UploadDynamicSchedulerAction);
            DynamicSchedulerDownloadCommand = new AsyncDeviceCommand(DownloadDynamicSchedulerAction);
        }

        public ICommand DynamicSchedulerUploadCommand { get; private set; }
        public ICommand DynamicSchedulerDownloadCommand { get; private set; }
        public ICommand SchedDynamicLoadCommand { get; private set; }
        public ICommand SchedDynamicSaveCommand { get; private set; }

        /// <summary>
        /// Asks for a local target path, then downloads the device's dynamic schedule file to it on
        /// a worker thread with determinate progress. The outcome is mapped to an app watcher
        /// message.
        /// </summary>
        private async Task DownloadDynamicSchedulerAction()
        {
            var savefiledialog = new SaveFileDialog();
            savefiledialog.DefaultExt = "*.xml";
            savefiledialog.Filter = "XML (*.xml)|*.xml| All (*.*)|*.*";
            savefiledialog.Title = "Save script file";
            savefiledialog.CheckPathExists = true;

            var r = savefiledialog.ShowDialog();
            // A cancelled or closed dialog yields null or false, which ends the action with no
            // message.
            if (r.GetValueOrDefault())
            {
                var finalsavefile = savefiledialog.FileName;

                _AppwideTokenSource = new CancellationTokenSource();
                var t = _AppwideTokenSource.Token;

                SetupDeterminateProgBar();
                // The transfer runs off the UI thread and reports progress through
                // IntProgBarUpdater, using the shared token for cancellation.
                var saveresult = await Task.Run(() => _mainDevice.DynamicScheduleFileDownload(finalsavefile, t, IntProgBarUpdater));
                // The progress bar is cleaned up once the awaited download returns, whatever the
                // result.
                CleanupDeterminateProgBar();

                _AppwideTokenSource.Dispose();
                string watchermessage = string.Empty;
                DisplayStatus watchstatus = DisplayStatus.Error;

                switch (saveresult)
                {
                    case FileSystemResult.Success:
                        watchermessage = "Save schedule update file success.";
                        watchstatus = DisplayStatus.Success;
                        break;
                    case FileSystemResult.FailDeviceLocked:
                        watchermessage = "Save schedule update file failure. Device is Locked.";
                        watchstatus = DisplayStatus.Error;
                        break;
                    case FileSystemResult.FailLocalFileSave:
                        watchermessage = "Save schedule update file failure. Unable to access local save space.";
                        watchstatus = DisplayStatus.Error;
                        break;
                    case FileSystemResult.Cancelled:
                        // After a cancelled transfer the device file is closed explicitly before
                        // the message is reported.
                        _mainDevice.FileClose();
                        watchermessage = "Operation cancelled";
                        watchstatus = DisplayStatus.Error;
                        break;
                    default:
                        watchermessage = "Save schedule update file failure.";
                        watchstatus = DisplayStatus.Error;
                        break;
                }
                AddToAppWatcher(watchermessage, watchstatus, AppwatcherDisplay.ShowOnMain);

            }
        }
        /// <summary>
        /// Validates a chosen XML schedule file by loading it into the configuration, then uploads
        /// that file to the device. A file that fails to load is never uploaded.
        /// </summary>
        private async Task UploadDynamicSchedulerAction()
        {

            var openfiledialog = new OpenFileDialog();
            openfiledialog.DefaultExt = "*.xml";
            openfiledialog.Filter = "XML (*.xml)|*.xml| All (*.*)|*.*";
            openfiledialog.Title = "Upload new scheduler data";
            openfiledialog.CheckPathExists = true;
            bool loadsuccess = false;
            var r = openfiledialog.ShowDialog();

            // Cancelling the dialog leaves loadsuccess false, so it also ends in the "Failed file
            // load" message.
            if (r.GetValueOrDefault())
            {
                ApplicationLog.Add(string.Format("Opening scheduler file: {0}, {1}", openfiledialog.FileName, DateTime.Now.ToString("MM/dd  HH:mm:ss")));
                // Loading also replaces the in-memory configuration, even though only the file
                // path is sent to the device.
                loadsuccess = LoadXMLHandleDeprecation(openfiledialog.FileName) == XMLSaveLoadResult.Success;
            }

            if (loadsuccess)
            {
                var finalsavefile = openfiledialog.FileName;

                // This placeholder is replaced by the awaited upload result.
                var uploadresult = new Tuple<FileSystemResult, bool>(default(FileSystemResult), false);

                _AppwideTokenSource = new CancellationTokenSource();
                var t = _AppwideTokenSource.Token;

                SetupDeterminateProgBar();
                uploadresult = await Task.Run(() => _mainDevice.DyanmicScheduleFileUpload(finalsavefile, t, IntProgBarUpdater));
                CleanupDeterminateProgBar();

                _AppwideTokenSource.Dispose();
                string watchermessage = string.Empty;
                DisplayStatus watchstatus = DisplayStatus.Error;
                // Item1 is the transfer result and Item2 says whether the device accepted the
                // file. A transfer can therefore succeed and still be reported as an error when
                // the device fails to load the file.
                switch (uploadresult.Item1)
                {
                    case FileSystemResult.Success:

                        var success = "Upload schedule update success.";
                        if (uploadresult.Item2)
                        {
                            watchermessage = success + " Device loaded file.";
                            watchstatus = DisplayStatus.Success;
                        }
                        else
                        {
                            watchermessage = success + " Device failed file load.";
                            watchstatus = DisplayStatus.Error;
                        }

                        break;
                    case FileSystemResult.FailDeviceLocked:
                        watchermessage = "Upload schedule update failure. Device is Locked.";
                        watchstatus = DisplayStatus.Error;
                        break;
                    case FileSystemResult.FailLocalFileOpen:
                        watchermessage = "Upload schedule update failure. Unable to access local save space.";
                        watchstatus = DisplayStatus.Error;
                        break;
                    case FileSystemResult.Cancelled:
                        _mainDevice.FileClose();
                        watchermessage = "Operation cancelled";
                        watchstatus = DisplayStatus.Error;
                        break;
                    default:
                        watchermessage = "Upload schedule update failure.";
                        watchstatus = DisplayStatus.Error;
                        break;
                }
                AddToAppWatcher(watchermessage, watchstatus, AppwatcherDisplay.ShowOnMain);
            }
            else
            {
                AddToAppWatcher("Failed file load", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
            }
        }

        /// <summary>
        /// Loads an XML schedule file into the configuration without any device traffic. The load
        /// result is ignored, so no success or failure message is shown.
        /// </summary>
        private void SchedDynamicLoad()
        {
            var openfiledialog = new OpenFileDialog();
            openfiledialog.DefaultExt = "*.xml";
            openfiledialog.Filter = "XML (*.xml)|*.xml| All (*.*)|*.*";
            openfiledialog.Title = "Upload new scheduler data";
            openfiledialog.CheckPathExists = true;

            var r = openfiledialog.ShowDialog();

            if (r.GetValueOrDefault())
            {
                ApplicationLog.Add(string.Format("Opening scheduler file: {0}, {1}", openfiledialog.FileName, DateTime.Now.ToString("MM/dd  HH:mm:ss")));
                LoadXMLHandleDeprecation(openfiledialog.FileName);
            }
        }
        /// <summary>
        /// Saves the current configuration to an XML file chosen by the user, tagged with the
        /// executing assembly's name and version.
        /// </summary>
        private void SchedDynamicSave()
        {
            var savefiledialog = new SaveFileDialog();
            savefiledialog.DefaultExt = "*.xml";
            savefiledialog.Filter = "XML (*.xml)|*.xml| All (*.*)|*.*";
            savefiledialog.Title = "Upload new scheduler data";
            savefiledialog.CheckPathExists = true;
            // The dialog opens with the device's scheduler update file name already filled in.
            savefiledialog.FileName = DXM.Device.SchedulerUpdateFile;
            var r = savefiledialog.ShowDialog();

            if (r.GetValueOrDefault())
            {
                var cfgappver = new Version(MainApplicationVersion);
                var executingassembly = System.Reflection.Assembly.GetExecutingAssembly();
                // The assembly name and version are passed to SaveXML together with the target
                // path.
                var assemblyInfo = new Tuple<string, System.Version>(executingassembly.GetName().Name, executingassembly.GetName().Version);

                // On a failed save, an error is shown and the success message is skipped.
                if (ConfigFile.SaveXML(savefiledialog.FileName,assemblyInfo) != XMLSaveLoadResult.Success)
                {
                    AddToAppWatcher("File save issue. ", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                    return;
                }
                AddToAppWatcher("File Saved: " + Path.GetFileName(savefiledialog.FileName), DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
            }

        }

        public ICommand SchedHolidayAddNewCommand { get; private set; }
        public ICommand SchedHolidayDeleteSelectedCommand { get; private set; }
        public ICommand SchedHolidayCloneSelectedCommand { get; private set; }

        public ICommand SchedOneTimeAddNewCommand { get; private set; }
        public ICommand SchedOneTimeDeleteSelectedCommand { get; private set; }
        public ICommand SchedOneTimeCloneSelectedCommand { get; private set; }
        public ICommand SchedWeeklyAddNewCommand { get; private set; }
        public ICommand SchedWeeklyDeleteSelectedCommand { get; private set; }
        public ICommand SchedWeeklyCloneSelectedCommand { get; private set; }

        /// <summary>
        /// Raises a property change on every set, even when the value is unchanged.
        /// </summary>
        public int HolidaySelectedIndex
        {
            get { return _holidaySelectedIndex; }
            set { _holidaySelectedIndex = value; NotifyPropertyChanged(nameof(HolidaySelectedIndex)); }
        }
        /// <summary>
        /// Adds a holiday entry to the schedule configuration and returns its bool result. The
        /// command wrapper discards that result.
        /// </summary>
        private bool SchedHolidayAddNew()
        {
            return ConfigFile.ScheduleFile.AddHoliday();
        }
        private void SchedHolidayDeleteSelected()
        {

            // Nothing is deleted while no holiday row is selected.
            if (HolidaySelectedIndex < 0)
            {
                // Guards against -1, the value SetupSchedule assigns when nothing is selected.
                return;
            }
            // Deletes the holiday object found at the selected index, not the index itself.
            ConfigFile.ScheduleFile.DeleteHoliday(ConfigFile.ScheduleFile.Holidays[HolidaySelectedIndex]);
        }

    }
}
