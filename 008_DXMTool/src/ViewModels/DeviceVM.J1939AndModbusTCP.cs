/*
 * Edits four rule lists in the loaded configuration (J1939 read and write rules, Modbus TCP read
 * and write rules) through add, remove, clone and move operations, each driven by a selected-index
 * property that the view binds to. Clone builds on add: it adds a blank rule, checks that the list
 * grew, then copies fields from the selected rule into the last element. The async J1939 methods
 * each replace the shared _AppwideTokenSource, run a device query on a worker task between
 * progress-bar setup and cleanup, then update bound counters and log the outcome. Register-viewer
 * setup hands a child view model this class's register files and delegates.
 */
using static DXMXML.ModbusTCP;
using DXMXML;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using EnumsNET;

namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {

        #region J1939Read

        /// <summary>
        /// Adds a blank J1939 read rule, subject to MaxJ1939ReadCount. The clone method detects a
        /// refused add by comparing Count before and after, so it works whether or not this call
        /// adds anything.
        /// </summary>
        private void AddNewJ1939Read()
        {
            DXMConfigUtilities.ConstrainedAddNewElement<J1939Read>(ConfigFile.RTUMapFile.J1939ReadRules, ConfigFile.RTUMapFile.MaxJ1939ReadCount);
        }

        /// <summary>
        /// Both bounds are checked, so -1 (no selection) and an index past the end of the list do
        /// nothing. The selected index itself is left unchanged here.
        /// </summary>
        private void RemoveSelectedJ1939Read()
        {
            if (J1939ReadSelectedIndex > -1 && J1939ReadSelectedIndex < ConfigFile.RTUMapFile.J1939ReadRules.Count)
                DXMConfigUtilities.DeleteBusinessObject(ConfigFile.RTUMapFile.J1939ReadRules, ConfigFile.RTUMapFile.J1939ReadRules[J1939ReadSelectedIndex]);

        }

        private void CloneSelectedJ1939Read()
        {
            // With no selection there is nothing to copy, so the method returns before adding a
            // blank rule.
            if (J1939ReadSelectedIndex < 0)
                return;
            // The snapshot shows whether the add below actually grew the list.
            var countBeforeAdd = ConfigFile.RTUMapFile.J1939ReadRules.Count;
            AddNewJ1939Read();
            // If the cap refused the add, Last() would be an existing rule, and copying into it
            // would overwrite that rule's settings, so the method stops here.
            if (ConfigFile.RTUMapFile.J1939ReadRules.Count == countBeforeAdd)
                return;
            // The selected index still points at the source rule, because the new rule is taken to
            // be the last element rather than one inserted before it.
            var copyJ1939Read = ConfigFile.RTUMapFile.J1939ReadRules[J1939ReadSelectedIndex];
            var cloneJ1939Read = ConfigFile.RTUMapFile.J1939ReadRules.Last();
            // Marks the copy for the user, e.g. a rule named "Engine" becomes "Copy of Engine".
            // Fields not assigned below keep the defaults of the new rule.
            cloneJ1939Read.Name = "Copy of " + copyJ1939Read.Name;
            cloneJ1939Read.Address = copyJ1939Read.Address;
            cloneJ1939Read.Flags = copyJ1939Read.Flags;
            cloneJ1939Read.Length = copyJ1939Read.Length;
            cloneJ1939Read.LocalRegisterWidthEnum = copyJ1939Read.LocalRegisterWidthEnum;
            cloneJ1939Read.PGN = copyJ1939Read.PGN;
            cloneJ1939Read.Register = copyJ1939Read.Register;
        }
        /// <summary>
        /// Requires index &gt; 0 so the top rule cannot move up. A three-step swap through tempItem
        /// exchanges it with its upper neighbour, e.g. with 4 rules and index 2, rules 1 and 2
        /// trade places and the selection becomes 1.
        /// </summary>
        private void MoveUpSelectedJ1939Read()
        {
            if (J1939ReadSelectedIndex > 0 && J1939ReadSelectedIndex < ConfigFile.RTUMapFile.J1939ReadRules.Count)
            {
                var newIndex = J1939ReadSelectedIndex - 1;
                var tempItem = ConfigFile.RTUMapFile.J1939ReadRules[J1939ReadSelectedIndex - 1];
                ConfigFile.RTUMapFile.J1939ReadRules[J1939ReadSelectedIndex - 1] = ConfigFile.RTUMapFile.J1939ReadRules[J1939ReadSelectedIndex];
                ConfigFile.RTUMapFile.J1939ReadRules[J1939ReadSelectedIndex] = tempItem;
                // Moving the selection with the rule keeps the same rule selected, so repeated
                // Move Up presses keep moving that rule.
                J1939ReadSelectedIndex = newIndex;
            }
        }

        /// <summary>
        /// The upper bound is Count - 1 because the last rule has no lower neighbour. With 3 rules,
        /// index 1 swaps with 2 and the selection becomes 2, while index 2 does nothing.
        /// </summary>
        private void MoveDownSelectedJ1939Read()
        {
            if (J1939ReadSelectedIndex > -1 && J1939ReadSelectedIndex < ConfigFile.RTUMapFile.J1939ReadRules.Count - 1)
            {
                var newIndex = J1939ReadSelectedIndex + 1;
                var tempItem = ConfigFile.RTUMapFile.J1939ReadRules[J1939ReadSelectedIndex + 1];
                ConfigFile.RTUMapFile.J1939ReadRules[J1939ReadSelectedIndex + 1] = ConfigFile.RTUMapFile.J1939ReadRules[J1939ReadSelectedIndex];
                ConfigFile.RTUMapFile.J1939ReadRules[J1939ReadSelectedIndex] = tempItem;
                J1939ReadSelectedIndex = newIndex;
            }
        }
        #endregion


        #region J1939Write

        /// <summary>
        /// Notifies the view when the selected index changes
        /// </summary>
        public int J1939WriteSelectedIndex { get { return _j1939WriteSelectedIndex; } set { _j1939WriteSelectedIndex = value; NotifyPropertyChanged("J1939WriteSelectedIndex"); } }

        /// <summary>
        /// Same pattern as the read list, capped by MaxJ1939WriteCount. Clone relies on the count
        /// comparison to notice a refused add.
        /// </summary>
        private void AddNewJ1939Write()
        {
            DXMConfigUtilities.ConstrainedAddNewElement<J1939Write>(ConfigFile.RTUMapFile.J1939WriteRules, ConfigFile.RTUMapFile.MaxJ1939WriteCount);
        }

        /// <summary>
        /// Guards both ends of the range, so no selection (-1) or a stale index past the end leaves
        /// the list unchanged.
        /// </summary>
        private void RemoveSelectedJ1939Write()
        {
            if (J1939WriteSelectedIndex > -1 && J1939WriteSelectedIndex < ConfigFile.RTUMapFile.J1939WriteRules.Count)
                DXMConfigUtilities.DeleteBusinessObject(ConfigFile.RTUMapFile.J1939WriteRules, ConfigFile.RTUMapFile.J1939WriteRules[J1939WriteSelectedIndex]);

        }

        /// <summary>
        /// Same flow as the J1939 read clone: return with no selection, add, stop if the list did
        /// not grow, then copy into the last element.
        /// </summary>
        private void CloneSelectedJ1939Write()
        {
            if (J1939WriteSelectedIndex < 0)
                return;
            var countBeforeAdd = ConfigFile.RTUMapFile.J1939WriteRules.Count;
            AddNewJ1939Write();
            // Without this check, a refused add at the cap would make Last() an existing write
            // rule, and it would be overwritten with the copied values.
            if (ConfigFile.RTUMapFile.J1939WriteRules.Count == countBeforeAdd)
                return;
            var copyJ1939Write = ConfigFile.RTUMapFile.J1939WriteRules[J1939WriteSelectedIndex];
            var cloneJ1939Write = ConfigFile.RTUMapFile.J1939WriteRules.Last();
            cloneJ1939Write.Name = "Copy of " + copyJ1939Write.Name;
            cloneJ1939Write.Address = copyJ1939Write.Address;
            cloneJ1939Write.Flags = copyJ1939Write.Flags;
            cloneJ1939Write.Length = copyJ1939Write.Length;
            cloneJ1939Write.LocalRegisterWidthEnum = copyJ1939Write.LocalRegisterWidthEnum;
            cloneJ1939Write.PGN = copyJ1939Write.PGN;
            cloneJ1939Write.Register = copyJ1939Write.Register;
            // Write rules also carry Rate, which the read clone has no counterpart for, so the
            // copy includes it here.
            cloneJ1939Write.Rate = copyJ1939Write.Rate;
        }
        /// <summary>
        /// Lower bound 0 keeps the first rule in place. Otherwise it swaps with the rule above and
        /// the selection follows it.
        /// </summary>
        private void MoveUpSelectedJ1939Write()
        {
            if (J1939WriteSelectedIndex > 0 && J1939WriteSelectedIndex < ConfigFile.RTUMapFile.J1939WriteRules.Count)
            {
                var newIndex = J1939WriteSelectedIndex - 1;
                var tempItem = ConfigFile.RTUMapFile.J1939WriteRules[J1939WriteSelectedIndex - 1];
                ConfigFile.RTUMapFile.J1939WriteRules[J1939WriteSelectedIndex - 1] = ConfigFile.RTUMapFile.J1939WriteRules[J1939WriteSelectedIndex];
                ConfigFile.RTUMapFile.J1939WriteRules[J1939WriteSelectedIndex] = tempItem;
                // This setter raises a change notification, so the bound view re-selects the moved
                // row.
                J1939WriteSelectedIndex = newIndex;
            }
        }

        /// <summary>
        /// Index Count - 1 or beyond is rejected, so the last rule cannot move down and an empty
        /// list does nothing.
        /// </summary>
        private void MoveDownSelectedJ1939Write()
        {
            if (J1939WriteSelectedIndex > -1 && J1939WriteSelectedIndex < ConfigFile.RTUMapFile.J1939WriteRules.Count - 1)
            {
                var newIndex = J1939WriteSelectedIndex + 1;
                var tempItem = ConfigFile.RTUMapFile.J1939WriteRules[J1939WriteSelectedIndex + 1];
                ConfigFile.RTUMapFile.J1939WriteRules[J1939WriteSelectedIndex + 1] = ConfigFile.RTUMapFile.J1939WriteRules[J1939WriteSelectedIndex];
                ConfigFile.RTUMapFile.J1939WriteRules[J1939WriteSelectedIndex] = tempItem;
                J1939WriteSelectedIndex = newIndex;
            }
        }


        #endregion







        #region J1939 Misc
        /// <summary>
        /// A fresh token source per operation means a cancel issued through _AppwideTokenSource
        /// reaches this query rather than a finished one.
        /// </summary>
        private async Task AcquireDeviceJ1939TrafficCounts()
        {
            // Reset CancellationToken
            _AppwideTokenSource = new CancellationTokenSource();

            // copy internally
            var ct = _AppwideTokenSource.Token;

            // The progress bar is set up before the worker starts because IntProgBarUpdater
            // reports into it during the query. It is cleaned up right after the await, whatever
            // the result.
            SetupDeterminateProgBar();
            // Task.Run keeps the device I/O off the calling thread. The await resumes on the
            // captured context, so the bound properties below are set from there.
            var controllerStats = await Task.Run(() => _mainDevice.GetDeviceJ1939TrafficAndFiltering(ct, IntProgBarUpdater));
            CleanupDeterminateProgBar();


            // Message and status start as failure and change only when the query was not cancelled
            // and returned a tuple. A null result or a cancel is logged as an error.
            string msg = "Failed Read J1939 traffic stats";
            DisplayStatus stat = DisplayStatus.Error;
            if (!ct.IsCancellationRequested && controllerStats != null)
            {
                // Tuple positions map in order: Item1 to CANTXCount, Item2 to J1939ReadRuleCount,
                // Item3 to CANTotalMessageCount, Item4 to CANMicroCount.
                CANTXCount = controllerStats.Item1;
                J1939ReadRuleCount = controllerStats.Item2;
                CANTotalMessageCount = controllerStats.Item3;
                CANMicroCount = controllerStats.Item4;

                msg = "Read J1939 traffic stats";
                stat = DisplayStatus.Success;
            }

            // Disposal comes after the token's last use in the check above, and a new source is
            // created at the start of the next operation.
            _AppwideTokenSource.Dispose();
            AddToAppWatcher(msg, stat);
        }

        /// <summary>
        /// Asks the device to clear its J1939 traffic and filtering data, with the same token,
        /// progress and logging flow as the read above.
        /// </summary>
        private async Task ClearJ1939TrafficCounts()
        {
            // Reset CancellationToken
            _AppwideTokenSource = new CancellationTokenSource();

            // copy internally
            var ct = _AppwideTokenSource.Token;

            SetupDeterminateProgBar();
            var result = await Task.Run(() => _mainDevice.ClearDeviceJ1939TrafficAndFilteringData(ct, IntProgBarUpdater));
            CleanupDeterminateProgBar();


            DisplayStatus stat = DisplayStatus.Error;
            string msg = "Failed Clear J1939 traffic stats";
            // Success needs both a true result from the device and no cancel. Only then are the
            // four counters zeroed locally instead of being read back from the device.
            if (!ct.IsCancellationRequested & result)
            {
                CANTXCount = 0;
                J1939ReadRuleCount = 0;
                CANTotalMessageCount = 0;
                CANMicroCount = 0;

                msg = "Clear J1939 traffic stats";
                stat = DisplayStatus.Success;
            }

            _AppwideTokenSource.Dispose();
            AddToAppWatcher(msg, stat);
        }

        /// <summary>
        /// Reads the J1939 name and address-claim counters with the same token, progress-bar and
        /// logging sequence as the traffic read.
        /// </summary>
        private async Task AcquireDeviceJ1939Stats()
        {
            // Reset CancellationToken
            _AppwideTokenSource = new CancellationTokenSource();

            // copy internally
            var ct = _AppwideTokenSource.Token;
            SetupDeterminateProgBar();
            var controllerStats = await Task.Run(() => _mainDevice.GetDeviceJ1939Statistics(ct, IntProgBarUpdater));
            CleanupDeterminateProgBar();


            string msg = "Failed Read J1939 name stats";
            DisplayStatus stat = DisplayStatus.Error;
            if (!ct.IsCancellationRequested && controllerStats != null)
            {
                // Item1 to Item4 fill the name-claim, address-claim, address-fail and
                // address-override counts in that order.
                J1939NameClaimCount = controllerStats.Item1;
                J1939AddressClaimCount = controllerStats.Item2;
                J1939AddressFailCount = controllerStats.Item3;
                J1939AddressOverrideCount = controllerStats.Item4;

                stat = DisplayStatus.Success;
                msg = "Read J1939 name stats";
            }

            _AppwideTokenSource.Dispose();
            AddToAppWatcher(msg, stat);
        }

        /// <summary>
        /// Reads the device's current J1939 address and name. On a cancel or a null result, the two
        /// properties keep their previous values.
        /// </summary>
        private async Task AcquireDeviceJ1939AddressAndName()
        {
            // Reset CancellationToken
            _AppwideTokenSource = new CancellationTokenSource();

            // copy internally
            var ct = _AppwideTokenSource.Token;
            SetupDeterminateProgBar();
            var controllerStats = await Task.Run(() => _mainDevice.GetDeviceJ1939AddressAndName(ct, IntProgBarUpdater));
            CleanupDeterminateProgBar();


            string msg = " Failed Read J1939 address and name";
            DisplayStatus stat = DisplayStatus.Error;
            if (!ct.IsCancellationRequested && controllerStats != null)
            {
                // Item1 is the address and Item2 the name.
                CurrentJ1939Address = controllerStats.Item1;
                CurrentJ1939Name = controllerStats.Item2;

                msg = "Read J1939 address and name";
                stat = DisplayStatus.Success;
            }

            _AppwideTokenSource.Dispose();
            AddToAppWatcher(msg, stat);
        }


        #endregion





        #region ModbusTCP

        /// <summary>
        /// Starting both selected indices at -1 means remove, clone and move do nothing until the
        /// user selects a row. Each command wraps the matching private method.
        /// </summary>
        private void SetupModbusTCP()
        {
            ModbusTCPReadSelectedIndex = -1;
            AddNewModbusTCPReadCommand = new ActionCommand(AddNewModbusTCPRead);
            RemoveSelectedModbusTCPReadCommand = new ActionCommand(RemoveSelectedModbusTCPRead);
            CloneSelectedModbusTCPReadCommand = new ActionCommand(CloneSelectedModbusTCPRead);
            MoveUpSelectedModbusTCPReadCommand = new ActionCommand(MoveUpSelectedModbusTCPRead);
            MoveDownSelectedModbusTCPReadCommand = new ActionCommand(MoveDownSelectedModbusTCPRead);

            ModbusTCPWriteSelectedIndex = -1;
            AddNewModbusTCPWriteCommand = new ActionCommand(AddNewModbusTCPWrite);
            RemoveSelectedModbusTCPWriteCommand = new ActionCommand(RemoveSelectedModbusTCPWrite);
            CloneSelectedModbusTCPWriteCommand = new ActionCommand(CloneSelectedModbusTCPWrite);
            MoveUpSelectedModbusTCPWriteCommand = new ActionCommand(MoveUpSelectedModbusTCPWrite);
            MoveDownSelectedModbusTCPWriteCommand = new ActionCommand(MoveDownSelectedModbusTCPWrite);
        }

        /// <summary>
        /// These auto-properties raise no change notification, so the commands have to be assigned
        /// before the view reads them.
        /// </summary>
        public ICommand AddNewModbusTCPReadCommand { get; private set; }
        public ICommand RemoveSelectedModbusTCPReadCommand { get; private set; }
        public ICommand CloneSelectedModbusTCPReadCommand { get; private set; }
        public ICommand MoveUpSelectedModbusTCPReadCommand { get; private set; }
        public ICommand MoveDownSelectedModbusTCPReadCommand { get; private set; }

        public ICommand AddNewModbusTCPWriteCommand { get; private set; }
        public ICommand RemoveSelectedModbusTCPWriteCommand { get; private set; }
        public ICommand CloneSelectedModbusTCPWriteCommand { get; private set; }
        public ICommand MoveUpSelectedModbusTCPWriteCommand { get; private set; }
        public ICommand MoveDownSelectedModbusTCPWriteCommand { get; private set; }


        /// <summary>
        /// Notifies the view when the selected index changes
        /// </summary>
        public int ModbusTCPReadSelectedIndex { get { return _modbusTCPReadSelectedIndex; } set { _modbusTCPReadSelectedIndex = value; NotifyPropertyChanged("ModbusTCPReadSelectedIndex"); } }


        /// <summary>
        /// The clone method compares counts around this call to detect when the cap refused the
        /// add.
        /// </summary>
        private void AddNewModbusTCPRead()
        {
            // Read rules are capped at MAX_NUMBER_TCPREADS, as write rules are at MAX_NUMBER_TCPWRITES.
            DXMConfigUtilities.ConstrainedAddNewElement<ModbusTCPReadRule>(ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules, MAX_NUMBER_TCPREADS);
        }

        /// <summary>
        /// Only the lower bound is checked here. With no selection (-1) nothing is removed.
        /// </summary>
        private void RemoveSelectedModbusTCPRead()
        {
            // Remove from Complete Objects
            if (ModbusTCPReadSelectedIndex > -1)
                DXMConfigUtilities.DeleteBusinessObject(ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules, ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ModbusTCPReadSelectedIndex]);
        }

        /// <summary>
        /// Same add-then-copy flow as the J1939 clones: with no selection, or when the add is
        /// refused at the cap, no rule is changed.
        /// </summary>
        private void CloneSelectedModbusTCPRead()
        {
            if (ModbusTCPReadSelectedIndex < 0)
                return;
            var countBeforeAdd = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules.Count;
            AddNewModbusTCPRead();
            // If the list did not grow, the element at Count - 1 is an existing rule, so copying
            // is skipped to avoid overwriting it.
            if (ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules.Count == countBeforeAdd)
                return;

            // The variable named clone holds the source rule, and newPage holds the just-added
            // last element that receives the copied values.
            var clone = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ModbusTCPReadSelectedIndex];
            var newPage = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules.Count - 1];
            // Copies name (prefixed "Copy of "), register count, local and remote registers,
            // Modbus ID, socket and flags. Anything else keeps the new rule's defaults.
            newPage.Name = "Copy of " + clone.Name;
            newPage.Count = clone.Count;
            newPage.LocalReg = clone.LocalReg;
            newPage.RemoteReg = clone.RemoteReg;
            newPage.ModbusID = clone.ModbusID;
            newPage.SocketInUse = clone.SocketInUse;
            newPage.Flags = clone.Flags;
        }

        /// <summary>
        /// Rejects index 0 and indexes at or past Count, then swaps the rule with the one above and
        /// moves the selection with it.
        /// </summary>
        private void MoveUpSelectedModbusTCPRead()
        {
            if (ModbusTCPReadSelectedIndex > 0 && ModbusTCPReadSelectedIndex < ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules.Count)
            {
                var newIndex = ModbusTCPReadSelectedIndex - 1;
                var tempItem = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ModbusTCPReadSelectedIndex - 1];
                ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ModbusTCPReadSelectedIndex - 1] = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ModbusTCPReadSelectedIndex];
                ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ModbusTCPReadSelectedIndex] = tempItem;
                ModbusTCPReadSelectedIndex = newIndex;
            }
        }

        /// <summary>
        /// With 5 rules and index 3, rules 3 and 4 swap and the selection becomes 4. Index 4 is the
        /// last row and is rejected.
        /// </summary>
        private void MoveDownSelectedModbusTCPRead()
        {
            if (ModbusTCPReadSelectedIndex > -1 && ModbusTCPReadSelectedIndex < ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules.Count - 1)
            {
                var newIndex = ModbusTCPReadSelectedIndex + 1;
                var tempItem = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ModbusTCPReadSelectedIndex + 1];
                ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ModbusTCPReadSelectedIndex + 1] = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ModbusTCPReadSelectedIndex];
                ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules[ModbusTCPReadSelectedIndex] = tempItem;
                ModbusTCPReadSelectedIndex = newIndex;
            }
        }


        /// <summary>
        /// Notifies the view when the selected index changes
        /// </summary>
        public int ModbusTCPWriteSelectedIndex { get { return _modbusTCPWriteSelectedIndex; } set { _modbusTCPWriteSelectedIndex = value; NotifyPropertyChanged("ModbusTCPWriteSelectedIndex"); } }


        /// <summary>
        /// Clone relies on the count comparison around this call to notice when nothing was added.
        /// </summary>
        private void AddNewModbusTCPWrite()
        {
            DXMConfigUtilities.ConstrainedAddNewElement<ModbusTCPWriteRule>(ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules, MAX_NUMBER_TCPWRITES);
        }

        /// <summary>
        /// The -1 check makes the command a no-op when no write rule is selected.
        /// </summary>
        private void RemoveSelectedModbusTCPWrite()
        {
            // Remove from Complete Objects
            if (ModbusTCPWriteSelectedIndex > -1)
                DXMConfigUtilities.DeleteBusinessObject(ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules, ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ModbusTCPWriteSelectedIndex]);
        }

        private void CloneSelectedModbusTCPWrite()
        {
            // Adds first, then fills the row at Count - 1 from the selected row. Nothing is
            // added when no row is selected.
            if (ModbusTCPWriteSelectedIndex < 0)
                return;
            var countBeforeAdd = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count;
            AddNewModbusTCPWrite();
            if (ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count == countBeforeAdd)
                return;

            // Read after the add, so the selected index still names the source rule and Count - 1
            // names the new one.
            var clone = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ModbusTCPWriteSelectedIndex];
            var newPage = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count - 1];
            // Copies the same seven fields as the read-rule clone, with the name prefixed "Copy of
            // ".
            newPage.Name = "Copy of " + clone.Name;
            newPage.Count = clone.Count;
            newPage.LocalReg = clone.LocalReg;
            newPage.RemoteReg = clone.RemoteReg;
            newPage.ModbusID = clone.ModbusID;
            newPage.SocketInUse = clone.SocketInUse;
            newPage.Flags = clone.Flags;
        }

        /// <summary>
        /// Rejects index 0 and indexes at or past Count, then swaps the rule with the one above and
        /// moves the selection with it.
        /// </summary>
        private void MoveUpSelectedModbusTCPWrite()
        {
            if (ModbusTCPWriteSelectedIndex > 0 && ModbusTCPWriteSelectedIndex < ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count)
            {
                var newIndex = ModbusTCPWriteSelectedIndex - 1;
                var tempItem = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ModbusTCPWriteSelectedIndex - 1];
                ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ModbusTCPWriteSelectedIndex - 1] = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ModbusTCPWriteSelectedIndex];
                ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ModbusTCPWriteSelectedIndex] = tempItem;
                ModbusTCPWriteSelectedIndex = newIndex;
            }
        }

        /// <summary>
        /// The Count - 1 bound keeps the last write rule in place. Otherwise the rule swaps with
        /// the one below and the selection follows it.
        /// </summary>
        private void MoveDownSelectedModbusTCPWrite()
        {
            if (ModbusTCPWriteSelectedIndex > -1 && ModbusTCPWriteSelectedIndex < ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count - 1)
            {
                var newIndex = ModbusTCPWriteSelectedIndex + 1;
                var tempItem = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ModbusTCPWriteSelectedIndex + 1];
                ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ModbusTCPWriteSelectedIndex + 1] = ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ModbusTCPWriteSelectedIndex];
                ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules[ModbusTCPWriteSelectedIndex] = tempItem;
                ModbusTCPWriteSelectedIndex = newIndex;
            }
        }

        #endregion


        #region RegisterViewer

        /// <summary>
        /// Each call creates a new RegisterViewerVM. It passes the local and virtual register
        /// collections from the config, plus delegates for cancel, local and remote reads and
        /// writes, and progress-bar setup and cleanup.
        /// </summary>
        public void SetupRegisterView()
        {
            CurrentRegisterViewerVM = new CustomControlViewModels.RegisterViewerVM(false);
            CurrentRegisterViewerVM.LocalRegisterFile = ConfigFile.RegisterFile.LocalRegisters;
            CurrentRegisterViewerVM.VirtualRegisterFile = ConfigFile.RegisterFile.VirtualRegisters;
            CurrentRegisterViewerVM.CancellationAction = CancelCurrentCommsOperation;
            CurrentRegisterViewerVM.LocalReadFunction = ReadLocalRegisterSingleListWrapper;
            CurrentRegisterViewerVM.LocalWriteFunction = WriteLocalRegisterWrapper;
            CurrentRegisterViewerVM.RemoteReadFunction = ReadRemoteRegisterWrapper;
            CurrentRegisterViewerVM.RemoteWriteFunction = WriteRemoteRegisterWrapper;
            CurrentRegisterViewerVM.SetupProgBar = SetupDeterminateProgBar;
            CurrentRegisterViewerVM.CleanupProgBar = CleanupDeterminateProgBar;
        }

        /// <summary>
        /// The new modifier hides an inherited member with this signature. The four-argument call
        /// binds to the overload with the extra bool parameter, so it does not recurse. It always
        /// passes true and keeps the 16000 default timeout unless the caller supplies one.
        /// </summary>
        protected new List<double> ReadLocalRegisterSingleListWrapper(int start, int qty, int timeout = 16000)
        {
            return ReadLocalRegisterSingleListWrapper(start, qty, timeout, true);
        }

        #endregion

    }

}
