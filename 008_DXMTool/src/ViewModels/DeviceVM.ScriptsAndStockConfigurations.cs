/*
 * Handles script files on the connected device: saving a selected device script to a local file,
 * deleting it, uploading a local script, and setting or clearing the configured startup script.
 * Each transfer disables the script controls and puts a new cancellation source in the shared
 * _AppwideTokenSource. It then runs the device call on a worker thread behind a determinate
 * progress bar, disposes the source, posts the outcome to the app watcher and re-enables file
 * selection. Delete and upload keep comms persistent while they run and refresh the device file
 * list afterwards unless cancelled; upload refreshes only after success. Enums for I/O board
 * flags, action rule types, DXM subtypes and file download kinds, and a StockConfiguration record,
 * sit alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DXM;
using static DXM.Device;
using static DX80_MH.Radio;
using Microsoft.Win32;
using Protocols;
using Sentry;
using DXMXML;
using LiquidXmlObjects.NGGatewayConfigSchema;
using DXMTool.CustomControlViews;
using DXMTool.CustomControlViewModels;

namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {
        #region Script Vars
        /// <summary>
        /// Static, so the flag is shared by every DeviceVM instance rather than held per view
        /// model.
        /// </summary>
        private static bool stockFileSetupComplete = false;
        #endregion Script Vars

        #region Script Methods
        /// <summary>
        /// Copies the selected device script to a local path chosen in a save dialog. The filter
        /// list is reordered so the selected file's own extension comes first; for "run.esb" the
        /// encrypted entry leads and becomes the default.
        /// </summary>
        private async System.Threading.Tasks.Task SaveScriptFile()
        {
            // Both controls are disabled here, but only file selection is turned back on at the
            // end; the device-file actions stay off until a selection change enables them again.
            ScriptFileSelectEnabled = false;
            DeviceScriptFileEnabled = false;
            if (!string.IsNullOrWhiteSpace(SelectedScriptFile))
            {
                string tempFileName = SelectedScriptFile;
                SaveFileDialog saveFileDialog = new() { AddExtension = false, FileName = tempFileName, DefaultExt = "*.sb", Filter = "ScriptBasic (*.sb)|*.sb|Encrypted ScriptBasic (*.esb)|*.esb" + (SupportsPythonScripts ? "|MicroPython (*.py)|*.py" : "") + "|All (*.*)|*.*", Title = "Save script file", CheckPathExists = true };
                // The extension is upper-cased before comparing, so ".esb", ".Esb" and ".ESB" all
                // pick the encrypted filter.
                if (Path.GetExtension(tempFileName).ToUpper() == ".ESB")
                {
                    saveFileDialog.DefaultExt = "*.esb";
                    saveFileDialog.Filter = "Encrypted ScriptBasic (*.esb)|*.esb|ScriptBasic (*.sb)|*.sb" + (SupportsPythonScripts ? "|MicroPython (*.py)|*.py" : "") + "|All (*.*)|*.*";
                }
                else if (Path.GetExtension(tempFileName).ToUpper() == ".PY")
                {
                    saveFileDialog.DefaultExt = "*.py";
                    // For a .py selection the MicroPython entry is listed even when
                    // SupportsPythonScripts is false, unlike the default and .esb filters.
                    saveFileDialog.Filter = "MicroPython (*.py)|*.py|ScriptBasic (*.sb)|*.sb|Encrypted ScriptBasic (*.esb)|*.esb|All (*.*)|*.*";
                }

                // ShowDialog returns a nullable bool; Cancel or closing the dialog gives false or
                // null, so nothing is downloaded and only selection is re-enabled.
                if (saveFileDialog.ShowDialog() == true)
                {
                    string originalsavefile = saveFileDialog.FileName;
                    string finalsavefile = saveFileDialog.FileName;

                    // The source goes into the shared field rather than a local, so anything
                    // cancelling through _AppwideTokenSource reaches this download.
                    _AppwideTokenSource = new CancellationTokenSource();
                    CancellationToken token = _AppwideTokenSource.Token;

                    SetupDeterminateProgBar();

                    // If the token is already cancelled the download is skipped and x keeps its
                    // default value, which the switch below then reports.
                    FileSystemResult x = default;
                    if (!token.IsCancellationRequested)
                        x = await Task.Run(() => _mainDevice.GenericFileDownload(tempFileName, finalsavefile, token, IntProgBarUpdater));

                    CleanupDeterminateProgBar();
                    _AppwideTokenSource.Dispose();

                    string message = string.Empty;
                    var stat = DisplayStatus.Error;
                    // Maps the transfer result to a message and status. Only Success records the
                    // path in _lastSbFile, which the upload dialog later uses to suggest a file
                    // name.
                    switch (x)
                    {
                        case (FileSystemResult.Success):
                            message = "Save script file success.";
                            _lastSbFile = finalsavefile;
                            stat = DisplayStatus.Success;
                            break;
                        case (FileSystemResult.FailDeviceLocked):
                            message = "Save script file failure. Device is Locked.";
                            stat = DisplayStatus.Error;
                            break;
                        case (FileSystemResult.FailLocalFileSave):
                            message = "Save script file failure. Unable to access local save space.";
                            stat = DisplayStatus.Error;
                            break;
                        case (FileSystemResult.Cancelled):
                            // The cancelled case also calls FileClose on the device before
                            // reporting.
                            _mainDevice.FileClose();
                            message = "Operation cancelled";
                            stat = DisplayStatus.Error;
                            break;
                        default:
                            message = "Save script file failure.";
                            stat = DisplayStatus.Error;
                            break;
                    }

                    AddToAppWatcher(message, stat, AppwatcherDisplay.ShowOnMain);
                }
            }
            ScriptFileSelectEnabled = true;
        }

        /// <summary>
        /// Deletes the selected script from the device and then refreshes the file list unless the
        /// operation was cancelled.
        /// </summary>
        private async System.Threading.Tasks.Task DeleteScriptFile()
        {
            ScriptFileSelectEnabled = false;
            DeviceScriptFileEnabled = false;
            if (!string.IsNullOrWhiteSpace(SelectedScriptFile))
            {
                string tempFileName = SelectedScriptFile;
                _AppwideTokenSource = new CancellationTokenSource();
                CancellationToken token = _AppwideTokenSource.Token;

                // Persistent comms stays on across both the delete and the following refresh, and
                // is switched off only after both finish.
                dxmComms.PersistentComms = true;

                SetupDeterminateProgBar();
                FileSystemResult x = await Task.Run(() => _mainDevice.DeleteFile(tempFileName, token));
                CleanupDeterminateProgBar();

                if (x == FileSystemResult.Success)
                {
                    AddToAppWatcher("Delete script basic file success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                }
                else if (x == FileSystemResult.FailDeviceLocked)
                {
                    AddToAppWatcher("Fail. Device is locked.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                }
                else
                {
                    AddToAppWatcher("Delete script basic file failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                }

                // The source is disposed in both branches before the refresh, so ScriptFileRefresh
                // does not run under this operation's token.
                if (!token.IsCancellationRequested)
                {
                    _AppwideTokenSource.Dispose();
                    await ScriptFileRefresh();
                }
                else
                {
                    _AppwideTokenSource.Dispose();
                }

                dxmComms.PersistentComms = false;
            }
            ScriptFileSelectEnabled = true;
        }

        /// <summary>
        /// Button handler: asks for a local script, checks its name, then hands off to the overload
        /// below. It is async void, so callers cannot await it or catch its exceptions.
        /// </summary>
        private async void ScriptUpload(object mainWindow)
        {
            ScriptFileSelectEnabled = false;
            DeviceScriptFileEnabled = false;

            ScriptUploadButtonText = CancelVerbiage;

            // The "All Script Files" entry lists .sb and .esb, plus .py when SupportsPythonScripts
            // is true; the same flag adds a separate MicroPython entry.
            OpenFileDialog openFileDialog = new() { DefaultExt = "*.sb;*.esb" + (SupportsPythonScripts ? ";*.py" : ""), Filter = "All Script Files (*.sb, *.esb" + (SupportsPythonScripts ? ", *.py" : "") + ")|*.sb;*.esb" + (SupportsPythonScripts ? ";*.py" : "") + "|ScriptBasic (*.sb)|*.sb|Encrypted ScriptBasic (*.esb)|*.esb" + (SupportsPythonScripts ? "|MicroPython (*.py)|*.py" : "") + "|All (*.*)|*.*", Title = "Upload script file" };
            // Only the file-name part of the last saved or uploaded path is suggested, not its
            // folder.
            if (!String.IsNullOrEmpty(_lastSbFile))
            {
                openFileDialog.FileName = Path.GetFileName(_lastSbFile);
            }

            if (openFileDialog.ShowDialog() == true)
            {
                // Names of 20 or more characters, extension included, are rejected:
                // "script_long_0001.sb" (19) passes, "script_long_00001.sb" (20) does not.
                if (Path.GetFileName(openFileDialog.FileName).Length >= 20)
                {
                    MessageBox.Show("File name cannot exceed 20 characters including the extension.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (!DXMConfigUtilities.LegalCharacters(Path.GetFileName(openFileDialog.FileName), DXMConfigUtilities.CharactersToCheck.DeviceFilesOnly))
                {
                    MessageBox.Show("Selected file name contains illegal characters.", "Upload Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    await ScriptUpload(openFileDialog.FileName, mainWindow);
                }
            }

            // Resets the button and controls even when the dialog was cancelled or a name check
            // failed and the overload never ran.
            ScriptUploadButtonText = "Upload file";
            ScriptFileSelectEnabled = true;
            DeviceScriptFileEnabled = false;
        }
        /// <summary>
        /// Uploads a local script to the device under its bare file name and reports the result.
        /// mainWindow is used only to own the reboot prompt, and when null the prompt has no owner.
        /// </summary>
        protected async System.Threading.Tasks.Task ScriptUpload(string filename, object mainWindow = null)
        {
            ScriptFileSelectEnabled = false;
            DeviceScriptFileEnabled = false;

            ScriptUploadButtonText = CancelVerbiage;

            bool refreshneeded = false;
            string message = string.Empty;
            var stat = DisplayStatus.Error;

            /* Upload script-file to controller device */
            FileSystemResult x = FileSystemResult.FailDeviceLocked;

            try
            {
                dxmComms.PersistentComms = true;
                // _lastSbFile is updated before the upload, so it holds this path whether or not
                // the upload succeeds.
                _lastSbFile = filename;

                _AppwideTokenSource = new CancellationTokenSource();
                CancellationToken token = _AppwideTokenSource.Token;

                SetupDeterminateProgBar();

                // The device-side name is the file-name part of the local path, for example
                // "C:\\scripts\\run.sb" is stored as "run.sb".
                x = await Task.Run(() => _mainDevice.GenericFileUpload(filename, Path.GetFileName(_lastSbFile), "", token, IntProgBarUpdater));

                CleanupDeterminateProgBar();

                if (x == FileSystemResult.Success)
                {
                    message = "Upload script file success.";
                    stat = DisplayStatus.Success;
                    refreshneeded = true;
                }
                else if (x == FileSystemResult.FailInvalidFileLength)
                {
                    // The device reports an invalid file length for this upload, which is shown to
                    // the user as an empty script file.
                    message = "Failure: Selected script file is empty.";
                }
                else if (x == FileSystemResult.FailDeviceLocked)
                {
                    message = "Failure: Device is locked.";
                }
                else if (x == FileSystemResult.FailScriptLimit)
                {
                    message = "Failure: Script limit reached.";
                    // Besides the watcher message, a modal box explains that a script must be
                    // deleted before another can be uploaded.
                    MessageBox.Show("The connected DXM currently contains the maximum number of script files it can store.  Please delete a script file on the device before uploading.", "Script Limit Reached");
                }
                else
                {
                    message = "Upload script file failure.";
                    // Unrecognised failures go to Sentry as an Info event, while thrown exceptions
                    // below are sent as exceptions.
                    SendSentryEvent("Failed to upload script file", new Dictionary<string, string>() { { "ExcDetails", "Minor error uploading script file to device." } }, SentryLevel.Info);
                }
            }
            catch (Exception exc)
            {
                SendSentryException(exc, new Dictionary<string, string>() { { "ExcDetails", "Major error uploading script file to device." } });
                message = "Settings - Upload script file. Exception occured: " + exc.Message;
            }


            // A cancelled operation never triggers a refresh, even if the upload itself returned
            // Success.
            if (_AppwideTokenSource.IsCancellationRequested)
                refreshneeded = false;

            _AppwideTokenSource.Dispose();

            AddToAppWatcher(message, stat, AppwatcherDisplay.ShowOnMain);
            if (refreshneeded)
                await ScriptFileRefresh();
            // Persistent comms is cleared only after the refresh, so the refresh reuses the link
            // held open for the upload.
            dxmComms.PersistentComms = false;

            // The reboot prompt appears only after a successful upload, while promptScriptReboot
            // is still set, and when no other check-box message box is already open.
            if (x == FileSystemResult.Success && promptScriptReboot && !MessageBoxCheckVM.MessageBoxCheckActive)
            {
                MessageBoxCheck mbox = new MessageBoxCheck();

                // The owner is set only when a Window was passed, so the dialog can be centred on
                // and kept above it.
                if (mainWindow is not null && mainWindow is Window)
                    mbox.Owner = mainWindow as Window;

                var mboxvm = new MessageBoxCheckVM(mbox, "Reboot DXM?", $"Script file successfully uploaded. DXM must be rebooted to begin running startup script. Reboot DXM now?");
                mbox.DataContext = mboxvm;
                mbox.ShowDialog();
                // Ticking the "do not show" box clears promptScriptReboot, which suppresses the
                // prompt on later uploads through this view model.
                promptScriptReboot = !mboxvm.DoNotShowChecked;
                if (mboxvm.LastResult)
                    await RebootDevice();
            }
            
            ScriptUploadButtonText = "Upload file";
            ScriptFileSelectEnabled = true;
            // The device-file actions stay disabled after an upload until the user selects a file
            // again.
            DeviceScriptFileEnabled = false;
        }

        /// <summary>
        /// Writes the selected name into the configuration's startup script setting; a blank
        /// selection leaves the current setting unchanged.
        /// </summary>
        private void SetStartupScript()
        {
            if (!string.IsNullOrWhiteSpace(SelectedScriptFile))
                ConfigFile.ConfigurationManager.ScriptFile.RunAtStartupScript = SelectedScriptFile;
        }

        private void ClearStartupScript()
        {
            // An empty string means no startup script is configured.
            ConfigFile.ConfigurationManager.ScriptFile.RunAtStartupScript = string.Empty;
        }

        public ICommand ScriptFileSelect_ChangedCommand { get; private set; }

        /// <summary>
        /// The device-file actions are enabled only while a non-blank script name is selected.
        /// </summary>
        private void ScriptFileSelect_Changed()
        { 
            DeviceScriptFileEnabled = !string.IsNullOrWhiteSpace(SelectedScriptFile);
        }
        #endregion Script Methods

        #region Misc
        /// <summary>
        /// Shared user-facing messages for password validation.
        /// </summary>
        private static string PassNoMatch = "Passwords don't match.";
        private static string EmptyPass = "Please enter non-blank passwords.";

        private enum PassValidation
        {
            Blank,
            Set,
            Change
        }
        #endregion Misc

        #region Abstract
        /// <summary>
        /// Turns off all password controls and fields, which InitiateNormalSetup turns back on.
        /// </summary>
        private void SetupIOBoardCommon()
        {
            PasswordControlsEnabled = false;
            PasswordFieldsEnabled = false;
        }

        private void InitiateNormalSetup()
        {
            PasswordControlsEnabled = true;
            // Password fields are editable for either password action, as both validate them.
            PasswordFieldsEnabled = true;
        }
        #endregion Abstract

        #region Virtual Machine
        /// <summary>
        /// Each member is a single bit, so values combine with bitwise OR. All is (1 &lt;&lt; 8) -
        /// 1 = 0xFF, every bit from 0 to 7, which covers all eight named flags.
        /// </summary>
        [Flags]
        private enum IOBoardEnabled : uint
        { 
            None                    = (0),
            AliasContentsEnabled    = (1 << 0),
            RemapRegisterGrid       = (1 << 1),
            MHContextMenuEnabled    = (1 << 2),
            ParametersPanelEnabled  = (1 << 3),
            AllOutputsEnabled       = (1 << 4),
            AllInputsEnabled        = (1 << 5),
            DeviceIDPanelEnabled    = (1 << 6),
            DeviceRestoreEnabled    = (1 << 7),
            All                     = (1 << 8) - 1
        }

        /// <summary>
        /// Backed by ushort, with consecutive values 0 to 8, one per rule kind.
        /// </summary>
        public enum ActionRuleType : ushort
        {
            Threshold =             0x0000,
            Copy =                  0x0001,
            MathLogic =             0x0002,
            Control =               0x0003,
            Trend =                 0x0004,
            Tracker =               0x0005,
            Decoder =               0x0006,
            Delay =                 0x0007,
            Scaler =                0x0008,
        }

        /// <summary>
        /// The Description attribute supplies the display text for each subtype, and None uses -1
        /// so it cannot collide with any listed subtype value.
        /// </summary>
        public enum DXMSubtypeOption
        {
            [System.ComponentModel.Description("None")]
            None = -1,
            [System.ComponentModel.Description("DXMR50-LB-2PA-2P (I/O)")]
            DXMR50_LB_2PA_2P = 817958,
            [System.ComponentModel.Description("DXMR50-LORRIRIA")]
            DXMR50_LORRIRIA = 818697,
            [System.ComponentModel.Description("DXMR50-LB-2PA-PU (I/O)")]
            DXMR50_LB_2PA_PU = 817956,
            [System.ComponentModel.Description("DXMR50-LB-2PA-PI (I/O)")]
            DXMR50_LB_2PA_PI = 817957,

            [System.ComponentModel.Description("DXMR50-LB-2M-2P (Modbus RTU)")]
            DXMR50_LB_2M_2P = 817961,
            [System.ComponentModel.Description("DXMR50-LB-2M-PU (Modbus RTU)")]
            DXMR50_LB_2M_PU = 817959,
            [System.ComponentModel.Description("DXMR50-LB-2M-PI (Modbus RTU)")]
            DXMR50_LB_2M_PI = 817960,

            [System.ComponentModel.Description("DXMR50-LB-MPA-2P (Modbus RTU + I/O)")]
            DXMR50_LB_MPA_2P = 817964,
            [System.ComponentModel.Description("DXMR50-LB-MPA-PU (Modbus RTU + I/O)")]
            DXMR50_LB_MPA_PU = 817962,
            [System.ComponentModel.Description("DXMR50-LB-MPA-PI (Modbus RTU + I/O)")]
            DXMR50_LB_MPA_PI = 817963,
        }

        /// <summary>
        /// Distinguishes downloading one file from downloading a whole directory.
        /// </summary>
        private enum FileDownloadType
        {
            SingleFile,
            Directory
        }
        #endregion Virtual Machine

        #region Stock Config Stuff

        /// <summary>
        /// Describes one stock configuration: the DXM subtype it targets, a name, a description and
        /// the path of its file. The setters are private, so values are fixed once the constructor
        /// runs.
        /// </summary>
        public class StockConfiguration
        {
            public StockConfiguration(DXMSubtypeOption dxmSubtype, string configName, string configDescription, string configFilePath)
            {
                this.DXMSubtype = dxmSubtype;
                this.ConfigName = configName;
                this.ConfigDescription = configDescription;
                this.ConfigFilePath = configFilePath;
            }
            public DXMSubtypeOption DXMSubtype { get; private set; }
            public string ConfigName { get; private set; }
            public string ConfigDescription { get; private set; }
            public string ConfigFilePath { get; private set; }
        }
        #endregion Stock Config Stuff
    }
}
