using DevExpress.Xpf.Core;
using DXM;
using DXMXML;
using Microsoft.Win32;
using Sentry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FileSystemEntry = DXM.Device.FileSystemEntry;
using FileSystemResult = DXM.Device.FileSystemResult;
using PubElement = DXMXML.MQTT.PubElement;
using SubElement = DXMXML.MQTT.SubElement;

namespace DXMTool.ViewModels;

public partial class DeviceVM : BaseVM
{
    #region LoggingProperties
    /// <summary>
    /// SetLogging_SelectedItemChanged is fired when the log directory selection changes. It will handle displaying
    /// directories and files in the right pane while adjusting the UI appropriately.
    /// </summary>
    /// <param name="treeViewRef">binds the TreeView in the XAML file so we can dereference the selected item</param>
    public async void SetLogging_SelectedItemChanged(Object treeViewRef)
    {
        // Removing entries from the tree during a delete can move the selection and fire this
        // handler; while the flag is false those changes are ignored, so no directory read starts
        // in the middle of a delete.
        if (!selectedLogFileChangeEnabled) return;

        // this uses the DataContext of the binding to dereference the actually selected item. Doing it this
        // way because the API doesn't seem to reveal the actual selected item avilable in the Datacontext.
        if (treeViewRef != null && treeViewRef is TreeView)
        {
            // This is a hard cast: a selected item of any other type throws here, while a null
            // selection passes through and falls to the final else.
            SelectedLogFile = (VerboseFilesystemPresenter)(treeViewRef as TreeView).SelectedItem;
        }

        // handle directory selected - fires off log reads for viewing
        if (SelectedLogFile != null && SelectedLogFile.IsDirectory)
        {
            // we use this as the actual token to share with the tasks and 
            // the cancel button routine and call it appwide comms to make it 
            // easier to figure out whats related and see if its alive and well
            _AppwideTokenSource = new CancellationTokenSource();

            SetupDeterminateProgBar();

            // force hidden until back ready
            LogFileSelectorActive = false;

            try
            {
                List<FileSystemEntry> directoryList = new List<FileSystemEntry>();
                LogFileSelected = false;
                LogDirectorySelected = true;
                // Cleared before the read so that reselecting a directory replaces its listing
                // instead of appending a second copy; after a failed read the directory is left
                // empty.
                SelectedLogFile.SubDirectory.Clear();

                directoryList = new List<FileSystemEntry>();
                // The device path is built by plain concatenation with no separator inserted, so
                // any separator must already be at the end of AbsolutePath. Every device path in
                // this file is built the same way.
                string tpath = SelectedLogFile.AbsolutePath; tpath += SelectedLogFile.Name;
                var token = _AppwideTokenSource.Token;

                // The device read runs off the UI thread. The await resumes on the captured
                // context, which is where SubDirectory is filled below.
                FileSystemResult fsrDir = await Task.Run(() =>
                    _mainDevice.DirectoryListingVerbose(
                        out directoryList, tpath, token, IntProgBarUpdater));

                LogFileSelected = false;
                LogDirectorySelected = true;


                if (fsrDir == FileSystemResult.Success)
                {
                    foreach (VerboseFilesystemPresenter vf in directoryList.Select(x => new VerboseFilesystemPresenter(x)).ToList())
                    {
                        // Parent is what DeleteListOffiles uses to remove the entry from the right
                        // collection after a delete.
                        vf.Parent = SelectedLogFile;
                        SelectedLogFile.SubDirectory.Add(vf);
                    }
                }

                if (fsrDir == FileSystemResult.Success)
                    AddToAppWatcher("Read log files success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                else
                {
                    SendSentryEvent("Change log selection error", new Dictionary<string, string>{
                                { "ExcDetails", "Log selection error - Failed to read log file list." }
                            }, SentryLevel.Error);
                    AddToAppWatcher("Read log files failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                }
            }
            catch (Exception Exc)
            {
                // This handler is async void, so an exception escaping it could not be observed by
                // any caller; everything is caught and reported here so the cleanup below always
                // runs.
                SendSentryException(Exc, new Dictionary<string, string>{
                                { "ExcDetails", "Log selection error - Failed to read log file list." }
                            });

                _mainDevice.CommsBuffer.Add("Settings - Read log file list. Exception occured: " + Exc.Message);
                AddToAppWatcher("Read log files failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
            }

            _AppwideTokenSource.Dispose();

            CleanupDeterminateProgBar();

            // Restored on every path, because the catch above swallows failures.
            LogFileSelectorActive = true;
        }
        else if (SelectedLogFile != null && !SelectedLogFile.IsDirectory)
        {
            LogFileSelected = true;
            LogDirectorySelected = false;
        }
        else
        {
            LogFileSelected = false;
            LogDirectorySelected = false;
        }
    }

    /// <summary>
    /// SaveEntireDirectory promps for a local path, when the user confirms it downloads all (.gz) files in
    /// the directory on the device and saves them locally - appended with the original save
    /// directory name. Example:
    /// Selected device directory "Testing" - files user wants to save to "MyFolder" local directory, which
    /// is selected at the prompt
    /// Result: MyFolder/Testing/Testing1.gz - MyFolder/Testing/Testing2.gz - ...
    /// </summary>
    private async Task SaveEntireDirectory()
    {
        if (SelectedLogFile == null) return;

        if (LogDirectorySelected)
        {
            // force selector to UI hidden so people don't change it until we are done.
            LogFileSelectorActive = false;

            OpenFolderDialog open = new OpenFolderDialog();

            if (open.ShowDialog() == true)
            {
                // Only direct file entries are copied and subdirectories are skipped, so the save
                // goes one level deep. With FolderName C:\Logs and directory Testing, files land
                // in C:\Logs\Testing\Testing1.gz and so on. No progress bar is set up here because
                // Directory mode sets one up around each file.
                List<VerboseFilesystemPresenter> fileListCollection = new List<VerboseFilesystemPresenter>(
                        SelectedLogFile.SubDirectory.Where(x => x.IsFile).ToArray()
                    );

                // we use this as the actual token to share with the tasks and 
                // the cancel button routine and call it appwide comms to make it 
                // easier to figure out whats related and see if its alive and well
                _AppwideTokenSource = new CancellationTokenSource();

                // generate our save location path
                // e.g. save to X:Y the directory MyData would end up in X:Y\MyData\...
                var result = await DownloadAndSaveListOfFiles(
                    fileListCollection,
                    Path.Combine(open.FolderName, SelectedLogFile.Name),
                    FileDownloadType.Directory
                    );

                _AppwideTokenSource.Dispose();
                AddToAppWatcher(result.Item1, result.Item2, AppwatcherDisplay.ShowOnMain);
            }

            LogFileSelectorActive = true;
        }
    }

    /// <summary>
    /// SaveIndividualLogFile basically calls DownloadAndSaveListOfFiles(List<string>{ SeletectedLogFile }) and 
    /// structures the SaveDialog picker more appropriately. Could condense these if someone was bored but it also 
    /// wouldn't be terribly effecient either.
    /// </summary>
    private async Task SaveIndividualLogFile()
    {
        if (SelectedLogFile == null) return;

        if (LogFileSelected)
        {
            // Disable changing the file selection so people don't messup the UI
            LogFileSelectorActive = false;

            // handle setup for SaveFileDialog - prompt for local save location
            SaveFileDialog save = new SaveFileDialog()
            {
                AddExtension = true,
                FileName = SelectedLogFile.Name,
                Filter = "All (*.*)|*.*|Text (*.txt)|*.txt",
                Title = "Save file",
                CheckPathExists = true
            };

            // ShowDialog returns bool?, so comparing with true treats a cancelled or closed dialog
            // as no.
            if (save.ShowDialog() == true)
            {
                // capture resultant filename from the dialog
                string localFilename = save.FileName;
                string deviceFilename = SelectedLogFile.AbsolutePath + SelectedLogFile.Name;
                var result = new Tuple<string, DisplayStatus>("File download aborted", DisplayStatus.Error);

                // create a temporary file list so we don't screw up how this worked before
                List<VerboseFilesystemPresenter> filelist = new List<VerboseFilesystemPresenter>
                    {
                        SelectedLogFile
                    };

                // we use this as the actual token to share with the tasks and 
                // the cancel button routine and call it appwide comms to make it 
                // easier to figure out whats related and see if its alive and well
                _AppwideTokenSource = new CancellationTokenSource();

                // Single-file mode does not touch the progress bar inside
                // DownloadAndSaveListOfFiles, so it is set up and cleaned up around the call here.
                SetupDeterminateProgBar();

                result = await DownloadAndSaveListOfFiles(
                        filelist,
                        localFilename,
                        FileDownloadType.SingleFile
                        );

                CleanupDeterminateProgBar();

                _AppwideTokenSource.Dispose();
                AddToAppWatcher(result.Item1, result.Item2, AppwatcherDisplay.ShowOnMain);
            }

            LogFileSelectorActive = true;

        }
    }

    /// <summary>
    /// DownloadAndSaveListOfFiles downloads a list of log files from the device and saves them
    /// in the local path of your choice - appended if the file list size is greater than 1.
    /// Concept was to facilitate atomic downloads of single/batch file operation.
    /// </summary>
    /// <param name="fileListCollection">FileSystemEntries of device files to save</param>
    /// <param name="filePath">Either the path to save the file nad if fileListCollection.Count() > 1
    /// it generates this struture
    /// e.g. save to X:Y the directory MyData would end up in X:Y\MyData\...
    /// </param>
    /// <returns></returns>
    private async Task<Tuple<string, DisplayStatus>> DownloadAndSaveListOfFiles(IEnumerable<VerboseFilesystemPresenter> fileListCollection, string filePath, FileDownloadType fdt = FileDownloadType.Directory)
    {
        FileSystemResult fsr = FileSystemResult.None;
        string resultString = "Aborted file download";
        DisplayStatus resultStatus = DisplayStatus.Error;
        // The token is read from _AppwideTokenSource, so callers must create a fresh source before
        // calling and dispose it only after the returned task completes.
        var token = _AppwideTokenSource.Token;


        // Keeps the device connection open across the per-file transfers. On return it is always
        // set to false, whatever it was before the call.
        dxmComms.PersistentComms = true;

        // With an empty list the loop never runs: no local folder is created, and the result is
        // "Aborted file download" with Error, plus " Saved 0/0 files" in Directory mode.
        int count = 0;
        foreach (VerboseFilesystemPresenter vf in fileListCollection)
        {
            string deviceFilename = vf.AbsolutePath + vf.Name;
            // Used only in Directory mode, where filePath is a folder. In SingleFile mode filePath
            // is already the full local file name from the save dialog and is passed as is.
            string finalsavefile = Path.Combine(filePath, vf.Name);
            // we should break if it's a failure or there is a lock
            bool terminate = false;

            // handle file download type
            if (fdt == FileDownloadType.Directory && !Directory.Exists(filePath))
                Directory.CreateDirectory(filePath);

            // handle user cancel scenario, if we are only downloading a single file we
            // know its is not cancelled yet, otherwise we need to check. If it does get here
            // the loop terminates.
            if (!token.IsCancellationRequested)
            {
                // when downloading multiple files the progress bar is set up and cleaned up
                // around each threaded single file download
                if (fdt == FileDownloadType.Directory)
                {
                    // Dispatcher.Invoke runs the progress bar setup on the UI thread, whichever
                    // thread continues here after the previous await.
                    Application.Current.Dispatcher.Invoke(new Action(() => SetupDeterminateProgBar()));

                    fsr = await Task.Run(() => { return _mainDevice.GenericFileDownload(deviceFilename, finalsavefile, token, IntProgBarUpdater); });

                    Application.Current.Dispatcher.Invoke(new Action(() => CleanupDeterminateProgBar()));

                    // update appwide status helper per successfully downloaded file
                    if (fsr == FileSystemResult.Success)
                    {
                        count++;
                        // Count() is the full list size, not the number of files remaining; after
                        // two of five succeed this shows "Saved 2/5 files". Only successes are
                        // counted.
                        AddToAppWatcher($"Saved {count}/{fileListCollection.Count()} files", DisplayStatus.Success, AppwatcherDisplay.Persist);
                    }
                }
                else
                {
                    // commit to downloading data locally
                    fsr = await Task.Run(() => { return _mainDevice.GenericFileDownload(deviceFilename, filePath, token, IntProgBarUpdater); });
                }
            }
            else terminate = true;

            // handle return scenarios
            switch (fsr)
            {
                // When cancellation is seen before a file, fsr still holds the previous file's
                // result, so the final message reflects the last finished file and the count shows
                // how far the batch got. Cancellation before the first file leaves UnknownError,
                // which is reported as a plain failure.
                case FileSystemResult.Success:
                    resultString = "Save log file success.";
                    resultStatus = DisplayStatus.Success;
                    break;
                case FileSystemResult.FailDeviceLocked:
                    resultString = "Save log file failure. Device is Locked.";
                    resultStatus = DisplayStatus.Error;
                    terminate = true;
                    break;
                case FileSystemResult.FailLocalFileSave:
                    resultString = "Save log file failure. Unable to access local save space.";
                    resultStatus = DisplayStatus.Error;
                    terminate = true;
                    break;
                case FileSystemResult.Cancelled:
                    resultString = "Operation cancelled";
                    resultStatus = DisplayStatus.Error;
                    terminate = true;
                    break;
                default:
                    resultString = "Save log file failure.";
                    resultStatus = DisplayStatus.Error;
                    terminate = true;
                    break;
            }


            // break only if files list is empty or if we encounter a device lock / error
            if (terminate || fdt == FileDownloadType.SingleFile)
            {
                // SingleFile mode stops after the first entry even if more were passed; Directory
                // mode stops at the first result that is not Success.
                break;
            }
        }


        // restore persistency before we navigate
        dxmComms.PersistentComms = false;

        // were we investigating more than one file?
        if (fdt == FileDownloadType.Directory)
            resultString += $" Saved {count}/{fileListCollection.Count()} files";


        return new Tuple<string, DisplayStatus>(resultString, resultStatus);
    }

    /// <summary>
    /// DeleteListOffiles takes a list of device files and deletes them one by one. Abstracts
    /// the multi-file transfer from the UI so it can do auto-refreshes and other neat
    /// functions. If all the files get removed it will update the parent directory
    /// </summary>
    /// <param name="fileListCollection">IEnumerable list of VerboseFilesystemPresenter - this
    /// bundles the parent directory and abstracts it from the UI TreeView.</param>
    /// <returns></returns>
    private async Task<Tuple<string, DisplayStatus>> DeleteListOffiles(IEnumerable<VerboseFilesystemPresenter> fileListCollection)
    {
        FileSystemResult fsr = FileSystemResult.None;
        string resultString = "Aborted file delete";
        DisplayStatus resultStatus = DisplayStatus.Error;
        var token = _AppwideTokenSource.Token;

        // report how many files we are going to report on to keep the numbers concurrent
        IntProgBarUpdater?.Report(fileListCollection.Count());

        // The previous setting is saved and restored rather than forced to false, so a caller that
        // already turned persistence on, as BatchFileDelete does, keeps it on between its two
        // delete passes and the directory re-read.
        bool prevpersist = dxmComms.PersistentComms;
        dxmComms.PersistentComms = true;

        // Entries are removed from their parent collection inside this loop, so the argument must
        // not be a live view over that collection; callers pass a copied list. Any result other
        // than Success ends the loop and leaves later entries untouched.
        foreach (VerboseFilesystemPresenter vf in fileListCollection)
        {
            string deviceFilename = vf.AbsolutePath + vf.Name;


            // we should break if it's a failure or there is a lock
            bool terminate = false;

            // handle user cancel scenario, if we are only downloading a single file we
            // know its is not cancelled yet, otherwise we need to check. If it does get here
            // " fsr = FileSystemResult.Cancelled" stops overallfunction.
            if (!token.IsCancellationRequested)
            {
                // No progress step is reported for entries skipped by cancellation.
                fsr = await Task.Run(() => { return _mainDevice.DeleteFile(deviceFilename, token); });

                // just update the main progress bar to inform status
                IntProgBarUpdater?.Report(1);
            }
            else fsr = FileSystemResult.Cancelled;

            // handle return scenarios
            switch (fsr)
            {
                // A null Parent marks a top-level entry held directly in LoggingFileSystem; this
                // is how the directory itself leaves the tree in BatchFileDelete.
                case FileSystemResult.Success:
                    resultString = "Delete log file success.";
                    resultStatus = DisplayStatus.Success;

                    // need to add something for successful removal of file in list
                    if (vf.Parent != null)
                        vf.Parent.SubDirectory.Remove(vf);
                    else
                        LoggingFileSystem.Remove(vf);
                    break;
                case FileSystemResult.FailDeviceLocked:
                    resultString = "Delete file failure. Device is Locked.";
                    resultStatus = DisplayStatus.Error;
                    terminate = true;
                    break;
                case FileSystemResult.Cancelled:
                    resultString = "Operation cancelled";
                    resultStatus = DisplayStatus.Error;
                    terminate = true;
                    break;
                default:
                    resultString = "Delete log file failure.";
                    resultStatus = DisplayStatus.Error;
                    terminate = true;
                    break;
            }

            // break only if files list is empty or if we encounter a device lock / error
            if (terminate)
            {
                break;
            }
        }

        Tuple<string, DisplayStatus> result = new Tuple<string, DisplayStatus>(
            resultString, resultStatus);

        // restore persistency
        dxmComms.PersistentComms = prevpersist;

        return result;
    }


    /// <summary>
    /// DeleteSingleLogFile handles a delete call against a single file. It first checks to
    /// make sure the file is not a restricted file, and then executes the call. Based off
    /// DeleteListOffiles - might be able to consolidate these...
    /// </summary>
    /// <returns></returns>
    private async Task DeleteSingleLogFile()
    {
        if (SelectedLogFile == null) return;

        if (LogFileSelected)
        {
            // selectedLogFileChangeEnabled determines if the UI will modify the currently 
            // selected items. It is only set to false while deletions are happening.
            selectedLogFileChangeEnabled = false;
            LogFileSelectorActive = false;

            // create our cancellation token and display the progressbar
            _AppwideTokenSource = new CancellationTokenSource();
            SetupDeterminateProgBar();

            // set default true override for deletion check
            bool result = true;

            List<VerboseFilesystemPresenter> filetodelete
                = new List<VerboseFilesystemPresenter>
                    {
                        SelectedLogFile
                    };


            // check if the file is restricted
            string filename = SelectedLogFile.AbsolutePath + SelectedLogFile.Name;
            // RestrictedFiles is matched against the lowercased full device path, so its entries
            // have to be stored as lowercase full paths to match.
            if (RestrictedFiles.Contains(filename.ToLower()))
            {
                // Only restricted files get a confirmation; any other file is deleted without
                // asking.
                result = (MessageBox.Show($"Deleting {SelectedLogFile.Name} can have serious effects.", "Proceed?",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes) ? true : false;
            }

            // set default delete file result as aborted
            Tuple<string, DisplayStatus> res = new Tuple<string, DisplayStatus>("File delete aborted", DisplayStatus.Error);


            // Answering No leaves res at "File delete aborted" with Error, and that result is
            // still shown below.
            if (result)
            {
                // report to the progressbar
                IntProgBarUpdater.Report(1);

                // The progress updater receives 1 here, then the list count, then 1 per attempted
                // file inside DeleteListOffiles.
                res = await DeleteListOffiles(filetodelete);
            }

            // cleanup interface changes
            CleanupDeterminateProgBar();
            _AppwideTokenSource.Dispose();
            LogFileSelectorActive = true;

            AddToAppWatcher(res.Item1, res.Item2, AppwatcherDisplay.ShowOnMain);

            // Re-enabled only after the result is shown, so selection changes caused by removing
            // the entry are ignored.
            selectedLogFileChangeEnabled = true;
        }
    }

    /// <summary>
    /// BatchFileDelete handles a delete call against all of the files in a device
    /// directory. It first checks to make sure no restricted files are within the
    /// batch operation, and then executes the call. Based off DeleteListOffiles.
    /// </summary>
    /// <returns></returns>
    private async Task BatchFileDelete()
    {
        if (SelectedLogFile == null) return;

        if (LogDirectorySelected)
        {
            selectedLogFileChangeEnabled = false;
            LogFileSelectorActive = false;


            // confirm delete command
            bool result = (MessageBox.Show($"Delete all files in {SelectedLogFile.AbsolutePath + SelectedLogFile.Name}.", "Proceed?",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes) ? true : false;



            // Answering No to the directory prompt skips everything below, but the flags are still
            // restored and "File delete aborted" is shown.
            Tuple<string, DisplayStatus> res = new Tuple<string, DisplayStatus>("File delete aborted", DisplayStatus.Error);

            if (result)
            {
                // setup the filename string and filetodelete list
                string filename = SelectedLogFile.AbsolutePath + SelectedLogFile.Name;
                IEnumerable<VerboseFilesystemPresenter> fileListCollection;
                    
                // Where is lazy over SubDirectory; it is copied into filetodelete before any entry
                // is removed, so the delete list is fixed from here on.
                fileListCollection = SelectedLogFile.SubDirectory.Where(x => x.IsFile);    

                List<VerboseFilesystemPresenter> filetodelete 
                    = new List<VerboseFilesystemPresenter>(fileListCollection.ToArray());
              
                // compare any found directories with the restricted file list
                foreach (VerboseFilesystemPresenter vf in fileListCollection.ToArray())
                {
                    string restrictedFilename = vf.AbsolutePath + vf.Name;

                    // compare to the device restricted file list
                    if (RestrictedFiles.Contains(restrictedFilename.ToLower()))
                    {

                        // Each restricted file is asked about separately: Yes keeps it in the
                        // delete list, No drops only that file.
                        MessageBoxResult msgResult = MessageBox.Show($"Deleting {vf.Name} can have serious effects.", $"Delete {vf.Name}?",
                            MessageBoxButton.YesNo);

                        // Handle Yes to Proceed, No to Skip is handled by default (not true)
                        // If this is a sub-directory it CANNOT be empty until it gets removed from the list
                        if (msgResult == MessageBoxResult.No && filetodelete.Contains(vf))
                            filetodelete.Remove(vf);
                    }
                }


                // start the progbar
                _AppwideTokenSource = new CancellationTokenSource();
                SetupDeterminateProgBar();

                // Persistence stays on across both delete passes and the re-read in between.
                // DeleteListOffiles restores it to true each time, and it is turned off at the
                // end.
                dxmComms.PersistentComms = true;

                // pull the real response
                res = await DeleteListOffiles(filetodelete);
                // res is Success only when the last attempted delete succeeded, since the first
                // failure stops DeleteListOffiles. If every file was skipped, the list is empty,
                // res stays "Aborted file delete" with Error, and the directory is left alone.
                CleanupDeterminateProgBar();

                // are the two to start lists equal?
                if (res.Item2 == DisplayStatus.Success)
                {
                    // we know if this is successful then file list counts match, now
                    // if we have any remaining subdir they are the ones we need to delete
                    foreach (VerboseFilesystemPresenter vf in filetodelete)
                    {
                        SelectedLogFile.SubDirectory.Remove(vf);
                    }

                    // Checked between phases, so a cancel during the file deletes also skips the
                    // directory check and the directory removal.
                    if (!_AppwideTokenSource.IsCancellationRequested)
                    {

                        SetupDeterminateProgBar();

                        // collect files we missed
                        List<FileSystemEntry> directoryList = new List<FileSystemEntry>();
                        var token = _AppwideTokenSource.Token;

                        // attempt to read the fileslist to determine if we have any stray files
                        FileSystemResult fsrDir = await Task.Run(() =>
                            _mainDevice.DirectoryListingVerbose(
                                out directoryList, filename, token, IntProgBarUpdater));

                        // handle the outcome, we should have a file list size of 0 if the directory
                        // is empty. This can add the last remaining file so this method removes the
                        // actual directory as well as contents.
                        if (fsrDir == FileSystemResult.Success && directoryList.Count() == 0)
                        {
                            // The directory itself is deleted only when the device lists it as
                            // empty; a skipped restricted file or any entry not shown in the tree
                            // keeps it. The delete goes through the directory's own path, and on
                            // success DeleteListOffiles removes it from its parent or from
                            // LoggingFileSystem.
                            filetodelete.Clear();
                            filetodelete.Add(SelectedLogFile);
                            // res is replaced here, so the message shown is the outcome of
                            // removing the directory rather than of the file deletes.
                            res = await DeleteListOffiles(filetodelete);
                        }

                        CleanupDeterminateProgBar();
                    }
                }

                _AppwideTokenSource.Dispose();

                dxmComms.PersistentComms = false;

                // Cleared whether or not the directory was removed, so directory actions stay off
                // until a directory is selected again.
                LogDirectorySelected = false;

                
            }

            // Restored on every path, including a No at the first prompt.
            selectedLogFileChangeEnabled = true;
            LogFileSelectorActive = true;
            AddToAppWatcher(res.Item1, res.Item2, AppwatcherDisplay.ShowOnMain);

        }
    }

    /// <summary>
    /// ClearHTTPLog just calls the appropriate BaseVM.Device. call
    /// allows cancel token to terminate call if not completed
    /// </summary>
    /// <returns></returns>
    private async Task ClearHTTPLog()
    {
        // set default error state
        string finalresult = "Aborted file delete";
        DisplayStatus finalstatus = DisplayStatus.Error;

        // attach to cancelation token
        _AppwideTokenSource = new CancellationTokenSource();
        CancellationToken token = _AppwideTokenSource.Token;
        SetupDeterminateProgBar();

        // commit to deleting the selected file
        bool result = await Task.Run(() => { return _mainDevice.DeleteHTTPLog(token); });

        // A false result without cancellation keeps the "Aborted file delete" error text.
        if (result == true)
        {
            finalresult = "Deleted HTTP log";
            finalstatus = DisplayStatus.Success;
        }
        else if (_AppwideTokenSource.IsCancellationRequested)
        {
            // The cancellation state is read before the source is disposed below.
            finalresult = "Cancelled";
        }

        // cleanup progress bar
        _AppwideTokenSource.Dispose();
        CleanupDeterminateProgBar();


        // display result of auth settings in main display window
        AddToAppWatcher(finalresult, finalstatus, AppwatcherDisplay.ShowOnMain);
    }
    #endregion

    #region Mail
    private void SetupSettingsMail()
    {
        //Build SMTP commands
        SendSMTPAuthCommand = new AsyncDeviceCommand(SetSMTPPass);
        SetMailSMTPAuth_CheckedCommand = new ActionCommand(SetMailSMTPAuth_Checked);
    }
    public string SMTPPassword { get; set; }
    public ICommand SendSMTPAuthCommand { get; private set; }
    public ICommand SetMailSMTPAuth_CheckedCommand { get; private set; }

    private void SetMailSMTPAuth_Checked()
    {
        if (_bWarnSMTP == false)
        {
            //Only display MessageBox when entering settings normally, not when loading a file
            if (!Environment.StackTrace.Contains("ProcessConfigFile"))
            {
                MessageBox.Show("SMTP Password is not stored in the XML file.  After entering the password, send the data to the device by pressing the \"Send SMTP Password\" button.", "Authentication information is separate from XML data", MessageBoxButton.OK);
                // The flag is set only when the box is actually shown, so a load from file leaves
                // the warning pending for the next manual check.
                _bWarnSMTP = true;
            }
        }
    }

    protected async Task SetSMTPPass()
    {

        // we use this as the actual token to share with the tasks and 
        // the cancel button routine and call it appwide comms to make it 
        // easier to figure out whats related and see if its alive and well
        _AppwideTokenSource = new CancellationTokenSource();
        CancellationToken token = _AppwideTokenSource.Token;

        SetupDeterminateProgBar();

        // Copied into a local so the background call sends the value as it was when the command
        // ran, even if the bound property changes meanwhile.
        string pass = SMTPPassword;

        // commit to running device write 
        bool result = await Task.Run(() => { return _mainDevice.SetSMTPPassword(pass, token, null); });

        // A cancel after the device write still counts as failure here, even if the write reported
        // true.
        if (result && !_AppwideTokenSource.IsCancellationRequested)
        {
            if (MessageBox.Show("Authentication data successfully transmitted.  The device must reboot before the "
                + "changes go into effect. Reboot device?", "Reboot device?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // RebootDevice is called directly on the UI thread, so the window does not respond
                // until it returns.
                if (_mainDevice.RebootDevice())
                    AddToAppWatcher("Write SMTP password, reboot success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                else
                    AddToAppWatcher("Write SMTP password, reboot failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
            }
            else
            {
                AddToAppWatcher("Write SMTP password authentication success, no reboot.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
            }

            // Shown after either reboot choice.
            MessageBox.Show("You must save a configuration file and upload it to the device to fully enable SMTP authentication.", "Upload configuration file", MessageBoxButton.OK);
        }
        else
        {
            // display result of auth settings in main display window
            AddToAppWatcher("Transmit authentication data failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
        }

        // Cleaned up only after the dialogs close, so the progress bar stays up while they are
        // open.
        CleanupDeterminateProgBar();
        _AppwideTokenSource.Dispose();

    }

    /// <summary>
    /// Recipient i in SMSRecipients maps to SMSRecipientCollection[i] in every threshold rule, and
    /// the same holds for e-mail, so each rule's collections must be at least as long as the
    /// recipient lists. A blank entry unchecks that recipient in every rule; filled recipients are
    /// left as they are.
    /// </summary>
    public void DeselectBlankNotifications()
    {
        //SMS
        for (int i = 0; i < ConfigFile.ExternalCommsFile.SMSRecipients.Count; i++)
        {
            if (ConfigFile.ExternalCommsFile.SMSRecipients[i].SMSPhone.Length == 0)
            {
                foreach (ThresholdPresenter tr in ConfigFile.ActionRuleFile.ThresholdRules)
                {
                    tr.SMSRecipientCollection[i].SendTo = false;
                }
            }
        }

        //EMail
        for (int j = 0; j < ConfigFile.ExternalCommsFile.EmailRecipients.Count; j++)
        {
            // The e-mail test is on Name, not on an address field.
            if (ConfigFile.ExternalCommsFile.EmailRecipients[j].Name.Length == 0)
            {
                foreach (ThresholdPresenter tr in ConfigFile.ActionRuleFile.ThresholdRules)
                {
                    tr.EMailRecipientCollection[j].SendTo = false;
                }
            }
        }
    }
    #endregion

    #region MQTT
    /// <summary>
    /// -1 means no selection; every move and delete checks the range before touching the list.
    /// </summary>
    public int PubSelectedIndex
    {
        get { return _pubSelectedIndex; }
        set { _pubSelectedIndex = value; NotifyPropertyChanged("PubSelectedIndex"); }
    }

    public int SubSelectedIndex
    {
        get { return _subSelectedIndex; }
        set { _subSelectedIndex = value; NotifyPropertyChanged("SubSelectedIndex"); }
    }

    private void SetupSettingsMQTT()
    {
        PubSelectedIndex = -1;
        SubSelectedIndex = -1;
        AddNewPubCommand = new ActionCommand(AddNewPub);
        DeleteSelectedPubCommand = new ActionCommand(DeleteSelectedPub);
        MoveUpSelectedPubCommand = new ActionCommand(MoveUpSelectedPub);
        MoveDownSelectedPubCommand = new ActionCommand(MoveDownSelectedPub);

        AddNewSubCommand = new ActionCommand(AddNewSub);
        DeleteSelectedSubCommand = new ActionCommand(DeleteSelectedSub);
        MoveUpSelectedSubCommand = new ActionCommand(MoveUpSelectedSub);
        MoveDownSelectedSubCommand = new ActionCommand(MoveDownSelectedSub);
    }

    public ICommand AddNewPubCommand { get; private set; }
    private void AddNewPub()
    {
        // At MAX_PUBS the add is silently ignored.
        if (ConfigFile.ExternalCommsFile.MainMQTT.Pubs.Count < ConfigFile.ExternalCommsFile.MainMQTT.MAX_PUBS)
        {
            var pub = new PubElement();
            ConfigFile.ExternalCommsFile.MainMQTT.Pubs.Add(pub);
        }
    }

    public ICommand DeleteSelectedPubCommand { get; private set; }
    private void DeleteSelectedPub()
    {
        // The selected index is left unchanged here.
        if (PubSelectedIndex > -1 && PubSelectedIndex < ConfigFile.ExternalCommsFile.MainMQTT.Pubs.Count)
        {
            ConfigFile.ExternalCommsFile.MainMQTT.Pubs.RemoveAt(PubSelectedIndex);
        }
    }

    public ICommand MoveUpSelectedPubCommand { get; private set; }
    private void MoveUpSelectedPub()
    {
        //This function moves the selected list item with it
        if (PubSelectedIndex > 0 && PubSelectedIndex < ConfigFile.ExternalCommsFile.MainMQTT.Pubs.Count)
        {
            // Swaps the item with the one before it and moves the selection along, so the same
            // item stays selected. With index 2, items 1 and 2 are swapped and the selection
            // becomes 1. Index 0 cannot move up.
            int newIndex = PubSelectedIndex - 1;
            PubElement pub = ConfigFile.ExternalCommsFile.MainMQTT.Pubs[PubSelectedIndex - 1];
            ConfigFile.ExternalCommsFile.MainMQTT.Pubs[PubSelectedIndex - 1] = ConfigFile.ExternalCommsFile.MainMQTT.Pubs[PubSelectedIndex];
            ConfigFile.ExternalCommsFile.MainMQTT.Pubs[PubSelectedIndex] = pub;
            PubSelectedIndex = newIndex;
        }
    }

    public ICommand MoveDownSelectedPubCommand { get; private set; }
    private void MoveDownSelectedPub()
    {
        //This function moves the selected list item with it
        if (PubSelectedIndex > -1 && PubSelectedIndex < ConfigFile.ExternalCommsFile.MainMQTT.Pubs.Count - 1)
        {
            // The upper bound is Count - 1, so the last item cannot move down. With 4 items, index
            // 3 is rejected and index 2 swaps with 3.
            int newIndex = PubSelectedIndex + 1;
            PubElement pub = ConfigFile.ExternalCommsFile.MainMQTT.Pubs[PubSelectedIndex + 1];
            ConfigFile.ExternalCommsFile.MainMQTT.Pubs[PubSelectedIndex + 1] = ConfigFile.ExternalCommsFile.MainMQTT.Pubs[PubSelectedIndex];
            ConfigFile.ExternalCommsFile.MainMQTT.Pubs[PubSelectedIndex] = pub;
            PubSelectedIndex = newIndex;
        }
    }

    public ICommand AddNewSubCommand { get; private set; }
    private void AddNewSub()
    {
        // At MAX_SUBS the add is silently ignored.
        if (ConfigFile.ExternalCommsFile.MainMQTT.Subs.Count < ConfigFile.ExternalCommsFile.MainMQTT.MAX_SUBS)
        {
            var sub = new SubElement();
            ConfigFile.ExternalCommsFile.MainMQTT.Subs.Add(sub);
        }
    }

    public ICommand DeleteSelectedSubCommand { get; private set; }
    private void DeleteSelectedSub()
    {
        if (SubSelectedIndex > -1 && SubSelectedIndex < ConfigFile.ExternalCommsFile.MainMQTT.Subs.Count)
        {
            ConfigFile.ExternalCommsFile.MainMQTT.Subs.RemoveAt(SubSelectedIndex);
        }
    }

    public ICommand MoveUpSelectedSubCommand { get; private set; }
    private void MoveUpSelectedSub()
    {
        //This function moves the selected list item with it
        if (SubSelectedIndex > 0 && SubSelectedIndex < ConfigFile.ExternalCommsFile.MainMQTT.Subs.Count)
        {
            // Same swap as for publish entries: the selection follows the moved item, and index 0
            // cannot move up.
            int newIndex = SubSelectedIndex - 1;
            SubElement sub = ConfigFile.ExternalCommsFile.MainMQTT.Subs[SubSelectedIndex - 1];
            ConfigFile.ExternalCommsFile.MainMQTT.Subs[SubSelectedIndex - 1] = ConfigFile.ExternalCommsFile.MainMQTT.Subs[SubSelectedIndex];
            ConfigFile.ExternalCommsFile.MainMQTT.Subs[SubSelectedIndex] = sub;
            SubSelectedIndex = newIndex;
        }
    }

    public ICommand MoveDownSelectedSubCommand { get; private set; }
    #endregion
}
