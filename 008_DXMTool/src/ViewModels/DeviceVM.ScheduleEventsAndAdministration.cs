/*
 * Edits the loaded schedule lists and runs device administration for the device view model. For
 * holidays, one-time events and weekly events, it adds, deletes and clones entries by the index
 * selected in the view, and each add is capped at the list's maximum. The administration part
 * checks the bound password fields, then runs device calls for the lock status, the admin
 * password, the LCD pass code, the SD reformat and the factory reset on background tasks. Most of
 * these calls are wrapped in a progress bar, a new cancellation source and one status message. The
 * RS-485 and single-wire links and their consoles are static, so every instance shares them and a
 * port change reaches all of them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using DXMXML;

namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {
        /// <summary>
        /// Clones the selected holiday by appending a new one and copying the source's fields into
        /// it. With no selection (-1), or when the add is refused at the list's limit, nothing
        /// changes. The selected index still points at the source after the add, because the copy
        /// is read back with Last().
        /// </summary>
        void SchedHolidayCloneSelected()
        {
            // The && short-circuits, so a -1 selection never creates an empty entry.
            if( HolidaySelectedIndex > -1 && SchedHolidayAddNew() )
            {
                DXMXML.Holiday cp = ConfigFile.ScheduleFile.Holidays[HolidaySelectedIndex];
                DXMXML.Holiday nw = ConfigFile.ScheduleFile.Holidays.Last(); //We just added it, so it is the last one.
                // Only the name changes, e.g. "Office" becomes "Copy of Office"; the fields listed
                // below keep the source's values.
                nw.Name = "Copy of " + cp.Name;
                nw.StartDateTime = cp.StartDateTime;
                nw.EndDateTime = cp.EndDateTime;
                nw.OnType = cp.OnType;
                nw.OffType = cp.OffType;
                nw.HasEndEvent = cp.HasEndEvent;
            }
        }

        /// <summary>
        /// Bound index of the selected one-time event. A value of -1 means no selection, and the
        /// delete and clone methods test for it before touching the list.
        /// </summary>
        public Int32 OneTimeSelectedIndex 
        { 
            get { return _oneTimeEventSelectedIndex; } 
            set
            {
                _oneTimeEventSelectedIndex = value;
                NotifyPropertyChanged("OneTimeSelectedIndex");
            }
        }
        /// <summary>
        /// Returns false without adding when the list already holds MAX_NUM_ONETIME entries; the
        /// clone depends on this result.
        /// </summary>
        private Boolean SchedOneTimeAddNew()
        {
            return ConfigFile.ScheduleFile.OneTimeEvents.ConstrainedAddNewElement(ConfigFile.ScheduleFile.MAX_NUM_ONETIME);
        }

        /// <summary>
        /// Both bounds are checked, so an index that is out of date after a removal does nothing
        /// instead of reading past the end. The element is looked up first and passed as an object,
        /// so the list removes that item.
        /// </summary>
        private void SchedOneTimeDeleteSelected()
        {
            if (OneTimeSelectedIndex > -1 && OneTimeSelectedIndex < ConfigFile.ScheduleFile.OneTimeEvents.Count)
            {
                ConfigFile.ScheduleFile.OneTimeEvents.DeleteBusinessObject(ConfigFile.ScheduleFile.OneTimeEvents[OneTimeSelectedIndex]);
            }
        }

        /// <summary>
        /// Follows the holiday clone pattern. The source is read by the selected index after the
        /// add, and the new entry by Last().
        /// </summary>
        private void SchedOneTimeCloneSelected()
        {
            if (OneTimeSelectedIndex > -1 && SchedOneTimeAddNew())
            {
                DXMXML.OneTimeEventPresenter cp = ConfigFile.ScheduleFile.OneTimeEvents[OneTimeSelectedIndex];
                DXMXML.OneTimeEventPresenter nw = ConfigFile.ScheduleFile.OneTimeEvents.Last(); //We just added it, so it is the last one.
                nw.Name = "Copy of " + cp.Name;
                nw.Reg = cp.Reg;
                nw.Start = cp.Start;
                nw.End = cp.End;
                nw.On = cp.On;
                nw.Off = cp.Off;
            }
        }

        /// <summary>
        /// Bound index of the selected weekly event; -1 means no selection.
        /// </summary>
        public Int32 WeeklySelectedIndex 
        { 
            get { return _weeklySelectedIndex; } 
            set
            {
                _weeklySelectedIndex = value;
                NotifyPropertyChanged("WeeklySelectedIndex");
            }
        }
        /// <summary>
        /// Adding a weekly event also gives the new last entry its holiday commands, so its add and
        /// remove holiday actions work like the others. The method returns true only when both
        /// steps succeed, and the assignment is skipped when the add is refused.
        /// </summary>
        private Boolean SchedWeeklyAddNew()
        {
            return ConfigFile.ScheduleFile.WeeklyEvents.ConstrainedAddNewElement(ConfigFile.ScheduleFile.MAX_NUM_WEEKLY) && AssignWeeklyEventHolidayCommands(ConfigFile.ScheduleFile.WeeklyEvents.Count - 1);
        }

        private void SchedWeeklyDeleteSelected()
        {
            if (WeeklySelectedIndex > -1 && WeeklySelectedIndex < ConfigFile.ScheduleFile.WeeklyEvents.Count)
            {
                ConfigFile.ScheduleFile.WeeklyEvents.DeleteBusinessObject(ConfigFile.ScheduleFile.WeeklyEvents[WeeklySelectedIndex]);
            }
        }

        /// <summary>
        /// If the add at the limit is refused, the selected event is left uncopied and no entry is
        /// added.
        /// </summary>
        private void SchedWeeklyCloneSelected()
        {
            if (WeeklySelectedIndex > -1 && SchedWeeklyAddNew())
            {
                DXMXML.WeeklyEventPresenter cp = ConfigFile.ScheduleFile.WeeklyEvents[WeeklySelectedIndex];
                DXMXML.WeeklyEventPresenter nw = ConfigFile.ScheduleFile.WeeklyEvents.Last(); //We just added it, so it is the last one.
                nw.Name = "Copy of " + cp.Name;
                nw.Reg = cp.Reg;
                nw.Days = cp.Days;
                nw.Exclude = cp.Exclude;
                nw.Start = cp.Start;
                nw.End = cp.End;
                nw.On = cp.On;
                nw.Off = cp.Off;
            }
        }

        /// <summary>
        /// Gives weekly events their add-holiday and remove-holiday commands. The default index of
        /// -1 covers every event, and a valid index covers just that one. Any other index, or no
        /// loaded config, returns false. Each command can run only with a non-null parameter, which
        /// it hands to the event's own handler.
        /// </summary>
        public Boolean AssignWeeklyEventHolidayCommands(Int32 index = -1)
        {
            if (ConfigFile == null) { return false; }

            if (index == -1)
            {
                foreach (var weeklyEvent in ConfigFile.ScheduleFile.WeeklyEvents)
                {
                    // Since C# 5, each foreach pass has its own loop variable, so each lambda
                    // stays tied to the event from its own pass rather than the last one.
                    weeklyEvent.AddHoliday = new ActionCommand(x => weeklyEvent._AddHoliday(x),x => x != null);
                    weeklyEvent.RemoveHoliday = new ActionCommand(x => weeklyEvent._RemoveHoliday(x), x => x != null);                    
                }
                return true;
            }
            else if (index > -1 && index < ConfigFile.ScheduleFile.WeeklyEvents.Count)
            {
                // The event is taken when the commands are assigned, so they stay bound to it when
                // other events are removed and it moves to another position.
                var weeklyEvent = ConfigFile.ScheduleFile.WeeklyEvents[index];
                weeklyEvent.AddHoliday = new ActionCommand(x => weeklyEvent._AddHoliday(x), x => x != null);
                weeklyEvent.RemoveHoliday = new ActionCommand(x => weeklyEvent._RemoveHoliday(x), x => x != null);
                return true;
            }
            else { return false; }
        }

        // ***********************************************************************
        #region Cust Credentials Methods (Device Passwords)


        public DevicePassword PasswordAction
        {
            get { return _PasswordAction; }
            set
            {
                _PasswordAction = value;
                // Both actions validate the password fields (VerifyPasswords), so they are
                // editable for either. The action is also pushed to the change command so both agree.
                PasswordFieldsEnabled = true;
                if (DevicePasswordChangeCommand != null)
                {
                    DevicePasswordChangeCommand.PassAction = value;
                }
                NotifyPropertyChanged("PasswordAction");
            }
        }

        public String DeviceStatus
        {
            get { return _deviceStatus; }
            set
            {
                _deviceStatus = value;
                NotifyPropertyChanged("DeviceStatus");
            }
        }

        public Boolean DeviceIsLocked 
        { 
            get { return _deviceIsLocked; } 
            set
            {
                _deviceIsLocked = value;
                NotifyPropertyChanged("DeviceIsLocked");
            }
        }

        /// <summary>
        /// The password is stored on the device object, not in a field of this view model, so it
        /// lasts as long as that object does.
        /// </summary>
        public String AdminPass 
        { 
            get { return _mainDevice.FileSystemPassword; } 
            set
            {
                // A value longer than MAX_PasswordLength is dropped and the stored password stays
                // as it was, but the change notice still fires so the bound box reloads the stored
                // value. The value must not be null, since its Length is read.
                if (value.Length <= DXM.Device.MAX_PasswordLength) { _mainDevice.FileSystemPassword = value; }
                NotifyPropertyChanged("AdminPass");
            }
        }
        public String VerifyPass 
        { 
            get { return _VerifyPass; } 
            set
            {
                // Unlike AdminPass, an over-long entry here is cut to its first MAX_PasswordLength
                // characters instead of being rejected.
                _VerifyPass = new String(value.Take(DXM.Device.MAX_PasswordLength).ToArray());
                NotifyPropertyChanged("VerifyPass");
            }
        }

        public String VerifyPassNew
        {
            get { return _VerifyPassNew; }
            set
            {
                _VerifyPassNew = new String(value.Take(DXM.Device.MAX_PasswordLength).ToArray());
                NotifyPropertyChanged("VerifyPassNew");
            }
        }

        public Boolean LogHasRate { get; set; }

        public Boolean PasswordControlsEnabled 
        {
            get { return _passwordControlsEnabled; }
            set
            {
                _passwordControlsEnabled = value;
                NotifyPropertyChanged("PasswordControlsEnabled");
            }
        }

        public Boolean PasswordFieldsEnabled 
        { 
            get { return _passwordFieldsEnabled; } 
            set
            {
                _passwordFieldsEnabled = value;
                NotifyPropertyChanged("PasswordFieldsEnabled");
            }
        }

        public Boolean LCDPasswordEnabled 
        { 
            get { return _lcdPasswordEnabled; } 
            set
            {
                _lcdPasswordEnabled = value;
                NotifyPropertyChanged("LCDPasswordEnabled");
            }
        }

        public Int32 Reg { get; set; }

        /// <summary>
        /// The LCD pass code is held as Int64. SendLCDPasswordDelegate narrows it to UInt32 and
        /// checks its digit count before sending it.
        /// </summary>
        public Int64 LCDPassword
        {
            get { return _lcdPassword; }
            set
            {
                _lcdPassword = value;
                NotifyPropertyChanged("LCDPassword");
            }
        }

        public Boolean RebootingWithBypass
        {
            get { return _rebootingWithBypass; }
            set
            {
                _rebootingWithBypass = value;
                NotifyPropertyChanged("RebootingWithBypass");
            }
        }

        public Boolean GettingIP
        {
            get { return _gettingIP; }
            set
            {
                _gettingIP = value;
                NotifyPropertyChanged("GettingIP");
            }
        }
        public String DeviceIPText
        {
            get { return _ipText; }
            set
            {
                _ipText = value;
                NotifyPropertyChanged("DeviceIPText");
            }
        }


        // USB commands
        public ICommand SendLCDPasswordCommand { get; private set; }
        public ICommand BlankLCDPasswordCommand { get; private set; }
        public ICommand GetDeviceFilesystemLockCommand { get; private set; }
        public AsyncDeviceChangeAdminPassCommands DevicePasswordChangeCommand { get; private set; }
        public ICommand SendFactoryResetCommand { get; private set; }
        public ICommand ReformatSDCardCommand { get; private set; }

        // RS-485 commands
        public static SerialWatcherCommand LaunchRS485ConsoleCommand { get; private set; }
        public ICommand RebootWithBypassUsingRS485Command { get; private set; }
        public ICommand GetIPUsingRS485Command { get; private set; }

        // single wire commands
        public static SerialWatcherCommand LaunchSingleWireConsoleCommand { get; private set; }
        public ICommand RebootWithBypassUsingSingleWireCommand { get; private set; }
        public ICommand GetIPUsingSingleWireCommand { get; private set; }


        /// <summary>
        /// Sets up the Settings - Administration commands, and the RS-485 and single-wire links
        /// with their consoles. The two links are static and shared by every DeviceVM, so they are
        /// made once. The password command disables the password view while it runs.
        /// </summary>
        private void SetupSettingsAdministration()
        {
            SendLCDPasswordCommand = new AsyncDeviceCommand(SendLCDPasswordDelegate);
            BlankLCDPasswordCommand = new AsyncDeviceCommand(BlankLCDPasswordDelegate);
            GetDeviceFilesystemLockCommand = new AsyncDeviceCommand(GetDeviceLockStatusDelegate);
            DevicePasswordChangeCommand = new AsyncDeviceChangeAdminPassCommands(BlankAdminPass, ChangeAdminPass, SetAdminPass,
                GetDeviceLockStatusDelegate, SetupIOBoardCommon, InitiateNormalSetup);
            SendFactoryResetCommand = new ActionCommand(SendFactoryReset);
            ReformatSDCardCommand = new AsyncDeviceCommand(ReformatSDCardDelegate);

            // The link is built only on the first call. Later instances reuse the static link and
            // console command, so a port already set through SetRS485CommPort is kept.
            if (rs485Comms == null)
            {
                rs485Comms = new CommsLibNetX.Comms() { Connection = CommsLibNetX.Comms.ConnectionType.Serial };
                // The console command is wired to the link's listener open, close and traffic
                // methods, and it shows the link's comms buffer.
                LaunchRS485ConsoleCommand = new SerialWatcherCommand(rs485Comms.SendListenerTraffic, rs485Comms.OpenSerialListener,
                    rs485Comms.CloseSerialListener, rs485Comms) { TheSource = rs485Comms.CommsBuffer };
            }
            if (singleWireComms == null)
            {
                singleWireComms = new CommsLibNetX.Comms() { Connection = CommsLibNetX.Comms.ConnectionType.Serial };
                LaunchSingleWireConsoleCommand = new SerialWatcherCommand(singleWireComms.SendListenerTraffic, singleWireComms.OpenSerialListener,
                    singleWireComms.CloseSerialListener, singleWireComms) { TheSource = singleWireComms.CommsBuffer };
            }
            RebootWithBypassUsingRS485Command = new ActionCommand(RebootWithBypassUsingRS485);
            GetIPUsingRS485Command = new ActionCommand(GetIPUsingRS485);
            RebootWithBypassUsingSingleWireCommand = new ActionCommand(RebootWithBypassUsingSingleWire);
            GetIPUsingSingleWireCommand = new ActionCommand(GetIPUsingSingleWire);

            // Runs last so the setters it calls, including PasswordAction pushing to
            // DevicePasswordChangeCommand, run after that command exists.
            ResetAdminForm();
        }

        /// <summary>
        /// Clears the three password fields and their errors, and returns the form to its starting
        /// state: status "Unknown", action Set and LCD code 0. It runs after setup and after each
        /// successful password write.
        /// </summary>
        private void ResetAdminForm()
        {
            AdminPass = "";
            VerifyPass = "";
            VerifyPassNew = "";
            DeviceStatus = "Unknown";
            RemoveAdminPasswordErrors();
            PasswordAction = DevicePassword.Set;
            LCDPassword = 0;
        }

        /// <summary>
        /// Asks the device whether its filesystem is locked. The answer is stored on the password
        /// command and copied to DeviceIsLocked, which VerifyPasswords and the password methods
        /// read. The status message reports success whenever the call returns, whether the device
        /// is locked or not.
        /// </summary>
        private async Task GetDeviceLockStatusDelegate()
        {
            // The token is copied to a local before Task.Run, so the background call keeps this
            // run's token even if the shared source field is replaced later.
            _AppwideTokenSource = new CancellationTokenSource();
            CancellationToken token = _AppwideTokenSource.Token;
            SetupDeterminateProgBar();
            DevicePasswordChangeCommand.DeviceIsLocked = await Task.Run(() => _mainDevice.IsDeviceLocked(token));
            DeviceIsLocked = DevicePasswordChangeCommand.DeviceIsLocked;
            
            if (DevicePasswordChangeCommand.DeviceIsLocked) { DeviceStatus = "Device is locked."; }
            else { DeviceStatus = "Device is unlocked."; }

            DisplayStatus finalstatus = DisplayStatus.Success;
            String final = "Read device lock status";

            CleanupDeterminateProgBar();
            _AppwideTokenSource.Dispose();
            AddToAppWatcher(final, finalstatus, AppwatcherDisplay.ShowOnMain);
        }

        /// <summary>
        /// Clears the mismatch and empty errors on the password fields so that each validation
        /// starts with no errors.
        /// </summary>
        private void RemoveAdminPasswordErrors()
        {
            RemoveError("VerifyPass", PassNoMatch);
            RemoveError("VerifyPassNew", PassNoMatch);
            RemoveError("VerifyPass", EmptyPass);
            RemoveError("VerifyPassNew", EmptyPass);
            RemoveError("AdminPass", EmptyPass);
            RemoveError("AdminPass", EmptyPass);
        }

        /// <summary>
        /// For Set, only AdminPass must be non-blank. For any other action, AdminPass is required
        /// only while the device is locked, and both verify fields must be non-blank and equal by
        /// ordinal comparison. Each failing field gets its own error, and the method returns true
        /// only when every rule holds.
        /// </summary>
        private Boolean VerifyPasswords(PassValidation action)
        {
            RemoveAdminPasswordErrors();
            Boolean goodstatus = false;

            switch (action)
            {
                case PassValidation.Set:
                    {
                        if (String.IsNullOrWhiteSpace(AdminPass))
                        {
                            AddError("AdminPass", EmptyPass, false);
                            break;
                        }
                        RemoveError("AdminPass", EmptyPass);
                        goodstatus = true;
                        break;
                    }
                default:
                    {
                        Boolean clearToWrite = true;

                        // An unlocked device has no current password to give, so an empty
                        // AdminPass is accepted there.
                        if (DeviceIsLocked && String.IsNullOrWhiteSpace(AdminPass)) 
                        { 
                            AddError("AdminPass", EmptyPass, false);
                            clearToWrite = false;
                        }
                        else { RemoveError("AdminPass", EmptyPass); }

                        if (String.IsNullOrWhiteSpace(VerifyPass))
                        {
                            AddError("VerifyPass", EmptyPass, false);
                            clearToWrite = false;
                        }
                        else { RemoveError("VerifyPass", EmptyPass); }

                        if (String.IsNullOrWhiteSpace(VerifyPassNew))
                        {
                            AddError("VerifyPassNew", EmptyPass, false);
                            clearToWrite = false;
                        }
                        else { RemoveError("VerifyPassNew", EmptyPass); }

                        // The mismatch errors are added whenever this test fails, which includes a
                        // blank field. For example, on a locked device with AdminPass "" and both
                        // verify fields "abc", clearToWrite is false, so the method returns false.
                        // AdminPass then shows the empty error, and both verify fields show the
                        // mismatch error.
                        if (clearToWrite && VerifyPassNew == VerifyPass)
                        {
                            RemoveError("AdminPass", PassNoMatch);
                            RemoveError("VerifyPass", PassNoMatch);
                            RemoveError("VerifyPassNew", PassNoMatch);
                            goodstatus = true;
                            break;
                        }
                        else
                        {
                            AddError("VerifyPass", PassNoMatch, false);
                            AddError("VerifyPassNew", PassNoMatch, false);
                        }
                        break;
                    }
            }
            return goodstatus;
        }

        /// <summary>
        /// Removes the admin password only when validation passes and the device is locked;
        /// otherwise the method just reports failure. It unlocks with the current password typed in
        /// AdminPass, then removes it. A failed unlock, or a cancellation seen after the unlock,
        /// skips the removal.
        /// </summary>
        private async Task BlankAdminPass()
        {
            if (VerifyPasswords(PassValidation.Blank) && DeviceIsLocked)
            {
                // PersistentComms stays true across the unlock and the removal, and is set back to
                // false afterward whatever the outcome.
                dxmComms.PersistentComms = true;

                SetupDeterminateProgBar();

                String currentpass = AdminPass;
                _AppwideTokenSource = new CancellationTokenSource();
                CancellationToken token = _AppwideTokenSource.Token;
                Boolean success = await Task.Run(() => _mainDevice.UnlockDevice(currentpass, token)) && !token.IsCancellationRequested;
                if (success) { success = await Task.Run(() => _mainDevice.RemoveAdminPass(token)); }

                if (success)
                {
                    // After success the user is offered a reboot, and the form is reset whether
                    // they accept or not.
                    AdminPassChangeRebootWarning();
                    ResetAdminForm();
                    AddToAppWatcher("Clear admin password success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                }
                else { AddToAppWatcher("Clear admin password failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain); }

                dxmComms.PersistentComms = false;

                CleanupDeterminateProgBar();
            }
            else
            {
                AddToAppWatcher("Clear admin password failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
            }
        }

        /// <summary>
        /// Takes one of two paths by lock state. On a locked device, it checks the fields as a
        /// Change, unlocks with AdminPass as the current password, and then writes VerifyPass as
        /// the new one. On an unlocked device, it checks the fields as a Set and writes AdminPass
        /// directly, with no unlock. Failure details go to the device comms buffer, and one summary
        /// message reports the result.
        /// </summary>
        private async Task ChangeAdminPass()
        {
            Boolean success = false;
            _AppwideTokenSource = new CancellationTokenSource();
            CancellationToken token = _AppwideTokenSource.Token;
            SetupDeterminateProgBar();
            if (DeviceIsLocked)
            {
                if (VerifyPasswords(PassValidation.Change))
                {
                    dxmComms.PersistentComms = true;
                    // The password is read into a local on the calling thread before Task.Run, so
                    // the background work uses the value that was just checked.
                    String currentpass = AdminPass;

                    if (await Task.Run(() => _mainDevice.UnlockDevice(currentpass,token)))
                    {
                        String newpass = VerifyPass;
                        if (await Task.Run(() => _mainDevice.SetAdminPassword(newpass,token))) { success = true; }
                        else { _mainDevice.CommsBuffer.Add("Failed to set new admin pass."); }
                    }
                    else
                    {
                        _mainDevice.CommsBuffer.Add("Incorrect admin pass.");
                    }

                    dxmComms.PersistentComms = false;
                }
            }
            else
            {
                // Here AdminPass holds the new password, because an unlocked device needs no
                // current one.
                String pass = AdminPass;
                if (VerifyPasswords(PassValidation.Set))
                {
                    if (await Task.Run(() => _mainDevice.SetAdminPassword(pass,token)))
                    {
                        success = true;
                    }
                    else { _mainDevice.CommsBuffer.Add("Failed to set new admin pass."); }
                }
                else { _mainDevice.CommsBuffer.Add("Failed to set new admin pass."); }
            }

            if (success)
            {
                AdminPassChangeRebootWarning();
                ResetAdminForm();
                AddToAppWatcher("Update admin password success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
            }
            else { AddToAppWatcher("Update admin password failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain); }
            CleanupDeterminateProgBar();
            _AppwideTokenSource.Dispose();
        }

        /// <summary>
        /// Writes a first admin password only to an unlocked device. A locked device is refused
        /// with an error and is never contacted.
        /// </summary>
        private async Task SetAdminPass()
        {
            _AppwideTokenSource = new CancellationTokenSource();
            CancellationToken token = _AppwideTokenSource.Token;
            SetupDeterminateProgBar();
            Boolean success = false;
            if (DeviceIsLocked)
            {
                RemoveAdminPasswordErrors();
                AddToAppWatcher("Set admin password failure. Device is locked.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
            }
            else if (VerifyPasswords(PassValidation.Set))
            {
                String pass = AdminPass;
                if (await Task.Run(() => _mainDevice.SetAdminPassword(pass, token))) { success = true; }
                else { _mainDevice.CommsBuffer.Add("Failed to set new admin pass."); }
            }

            if (success)
            {
                AdminPassChangeRebootWarning();
                ResetAdminForm();
                AddToAppWatcher("Set admin password success.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
            }
            else { AddToAppWatcher("Set admin password failure.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain); }
            CleanupDeterminateProgBar();
            _AppwideTokenSource.Dispose();
        }

        /// <summary>
        /// Asks the user to reboot. It returns true only when they agree and RebootDevice reports
        /// success, so answering No returns false.
        /// </summary>
        private Boolean AdminPassChangeRebootWarning()
        {
            Boolean sucess = false;
            if(MessageBox.Show("Authentication data successfully transmitted.  The device must reboot before the changes go into effect. Reboot device?", "Reboot device?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                sucess = _mainDevice.RebootDevice();
            }

            return sucess;
        }

        /// <summary>
        /// Writes the LCD pass code. LCDPasswordEnabled is false during the run and true again at
        /// the end, on every path.
        /// </summary>
        private async Task SendLCDPasswordDelegate()
        {
            _AppwideTokenSource = new CancellationTokenSource();
            CancellationToken token = _AppwideTokenSource.Token;
            dxmComms.PersistentComms = true;

            SetupDeterminateProgBar();

            LCDPasswordEnabled = false;
            DisplayStatus finalstatus = DisplayStatus.Error;
            String final = "Failed LCD pass code write";

            // The Int64 is cast to UInt32, which in the default unchecked context keeps the low 32
            // bits; for example, 4294967297 becomes 1. The digit count of that value is compared
            // with MAX_LENGTH_LCD_PASS, so 1234 counts as 4 digits. A code that is too long skips
            // the device call and reports failure.
            if(((UInt32)LCDPassword).ToString().Length <= DXM.Device.MAX_LENGTH_LCD_PASS)
            {
                UInt32 tpass = (UInt32)LCDPassword;
                Boolean success = await Task.Run(() => _mainDevice.SetLCDPassword(tpass, token));
                // Success is reported only when the write succeeds and the reboot is accepted and
                // succeeds, so a declined reboot shows the failure text even though the code was
                // written.
                if (success && AdminPassChangeRebootWarning())
                {
                    final = "Wrote LCD pass code";
                    finalstatus = DisplayStatus.Success;
                }
            }

            dxmComms.PersistentComms = false;
            CleanupDeterminateProgBar();
            _AppwideTokenSource.Dispose();
            LCDPasswordEnabled = true;
            AddToAppWatcher(final, finalstatus, AppwatcherDisplay.ShowOnMain);
        }
        /// <summary>
        /// Blanks the LCD pass code with the same reboot rule as the write, but with no length
        /// check. A cancellation seen after the call counts as failure.
        /// </summary>
        private async Task BlankLCDPasswordDelegate()
        {
            _AppwideTokenSource = new CancellationTokenSource();
            CancellationToken token = _AppwideTokenSource.Token;

            SetupDeterminateProgBar();
            dxmComms.PersistentComms = true;

            DisplayStatus finalstatus = DisplayStatus.Error;
            String final = "Failed LCD pass code write";

            Boolean success = await Task.Run(() => _mainDevice.BlankLCDPassword(token)) && !token.IsCancellationRequested;
            if (success && AdminPassChangeRebootWarning())
            {
                final = "Blanked LCD pass code";
                finalstatus = DisplayStatus.Success;
            }

            CleanupDeterminateProgBar();
            dxmComms.PersistentComms = false;
            _AppwideTokenSource.Dispose();
            AddToAppWatcher(final, finalstatus, AppwatcherDisplay.ShowOnMain);
        }

        /// <summary>
        /// Erases the filesystem only after the user confirms; declining returns without any device
        /// call or message.
        /// </summary>
        private async Task ReformatSDCardDelegate()
        {
            if (MessageBox.Show("This will delete the contents of the filesystem, proceed?", "Delete Entire Filesystem?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                _AppwideTokenSource = new CancellationTokenSource();
                CancellationToken token = _AppwideTokenSource.Token;
                SetupDeterminateProgBar();
                dxmComms.PersistentComms = true;

                DisplayStatus finalstatus = DisplayStatus.Error;
                String final = "Failed SD card reformat";

                Boolean goodtoreboot = false;
                // IntProgBarUpdater is passed in so the device call can move the determinate bar
                // during the reformat.
                DXM.Device.FileSystemResult res = await Task.Run(() => _mainDevice.ReformatSDCard(token, IntProgBarUpdater));
                // Each result gets its own message, and only Success allows the reboot. Any result
                // not listed, including ones added to the enum later, falls to the unknown-error
                // text.
                switch (res)
                {
                    case DXM.Device.FileSystemResult.Cancelled:
                        final = "Operation cancelled";
                        break;
                    case DXM.Device.FileSystemResult.Success:
                        final = "Reformat success";
                        finalstatus = DisplayStatus.Success;
                        goodtoreboot = true;
                        break;
                    case DXM.Device.FileSystemResult.FailUnsupported:
                        final = "Reformat command unsupported";
                        break;
                     case DXM.Device.FileSystemResult.FailDeviceLocked:
                        final = "Fail, filesystem locked";
                        break;
                    default:
                        final = "Fail, unknown error";
                        break;
                }
                CleanupDeterminateProgBar();

                // A reboot is offered only after success. The progress bar is cleaned up before
                // this prompt, and the result of the reboot does not change the final message.
                if(goodtoreboot && MessageBox.Show("Reboot the device to complete the procedure?", "Reboot?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    await Task.Run(() => _mainDevice.RebootDevice(token));
                }

                dxmComms.PersistentComms = false;
                _AppwideTokenSource.Dispose();
                AddToAppWatcher(final, finalstatus, AppwatcherDisplay.ShowOnMain);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it, and its result is reported only through
        /// the closing message. Only the listed model names are supported; any other model gets
        /// "not supported" without a prompt. A declined prompt gives an Info message instead of an
        /// error.
        /// </summary>
        private async void SendFactoryReset()
        {

            String finalText = "Factory reset failure";
            DisplayStatus finalStatus = DisplayStatus.Error;

            if (DeviceModelName == "R70ER" || DeviceModelName == "DXMR904K" || DeviceModelName == "DXMR904M" || DeviceModelName == "DXMR90x" || DeviceModelName == "DXMR1108K")
            {
                if (MessageBox.Show("This will clear the DXM's flash and reset it to its factory settings. Proceed?", "Perform Factory Reset?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    _AppwideTokenSource = new CancellationTokenSource();
                    CancellationToken token = _AppwideTokenSource.Token;
                    dxmComms.PersistentComms = true;

                    // The cancellation check runs on the worker just before the reset, and the UDP
                    // buffer is passed to the device call for the reset.
                    if (await Task.Run(() => !token.IsCancellationRequested && _mainDevice.FactoryResetDXM(dxmComms.UDPBuffer, token)))
                    {
                        finalText = "Factory reset success";
                        finalStatus = DisplayStatus.Success;
                    }

                    dxmComms.PersistentComms = false;
                    _AppwideTokenSource.Dispose();
                }
                else
                {
                    finalText = "Factory reset cancelled";
                    finalStatus = DisplayStatus.Info;
                }
            }
            else
            {
                finalText = "Factory reset not supported";
            }

            AddToAppWatcher(finalText, finalStatus, AppwatcherDisplay.ShowOnMain);
        }

        #endregion


        /// <summary>
        /// Points the shared RS-485 link at the given port, setting the same value for both the
        /// comms port and the listener port. It also titles the console, so "COM3" gives "RS-485
        /// traffic on COM3". Because both objects are static, the change applies to every DeviceVM.
        /// Before the first setup they are null and the call does nothing.
        /// </summary>
        public void SetRS485CommPort(String commPort)
        {
            if(LaunchRS485ConsoleCommand != null)
            {
                LaunchRS485ConsoleCommand.WatcherTitle = String.Format("RS-485 traffic on {0}", commPort);
                // Marks the console as having a usable serial connection once a port has been
                // assigned.
                LaunchRS485ConsoleCommand.ValidSerialConnection = true;
            }
            if (rs485Comms != null)
            {
                rs485Comms.CommPort = commPort;
                rs485Comms.SerialListenerPort = commPort;
            }
        }
    }
}
