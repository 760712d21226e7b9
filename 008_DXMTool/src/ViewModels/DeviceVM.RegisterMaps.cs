/*
 * Edits the register parts of the loaded configuration on behalf of the device view model. The LCD
 * display list is a fixed set of slots, and a LocalRegister of 0 marks an empty slot. Adding,
 * removing and moving display entries rewrite those LocalRegister values in place; the slot
 * objects themselves are never reordered. The RTU read/write rule lists and the J1939 lists are
 * driven by commands that SetupRegisterMapping creates, and those command properties stay null
 * until it runs. Each rule command can act on a filtered view, and then the selected index is
 * mapped back to the full list by object identity.
 */
using DXMXML;
using static DXMXML.RegisterFile;
using IntelHex;
using Microsoft.Win32;
using Sentry;
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using static System.Net.Mime.MediaTypeNames;

namespace DXMTool.ViewModels
{
	public partial class DeviceVM : BaseVM
	{
        #region Lookup Register Protocol Conversion

        /// <summary>
        /// Moves the selected LCD entry one place down by swapping LocalRegister values with the
        /// slot whose DisplayOrder is one higher. DisplayOrder counts from 1, while
        /// DisplayOrder_SelectedIndex counts from 0. For example, selecting index 2 (DisplayOrder
        /// 3) swaps with DisplayOrder 4, and the selection then becomes 4 - 1 = 3, so it follows
        /// the moved register.
        /// </summary>
        private void MoveDownDisplayRegister()
        {
            // The last row in the view has nothing below it to swap with.
            if (DisplayOrder_SelectedIndex < DisplayRegistersOnLCD.Count - 1)
            {
                DisplayRegister selectedDisplayRegister = DisplayRegistersOnLCD[DisplayOrder_SelectedIndex];
                // Empty slots are not moved. The slot at MaxNumberOfLCDRegisters is the final
                // position, so it has no DisplayOrder + 1 neighbour for First() to find.
                if (selectedDisplayRegister.LocalRegister != 0 && selectedDisplayRegister.DisplayOrder != ConfigFile.RegisterFile.MaxNumberOfLCDRegisters)
                {
                    var idToMove = selectedDisplayRegister.DisplayOrder;
                    var disp = ConfigFile.RegisterFile.DisplayRegisterCollection.Where(x => x.DisplayOrder == idToMove + 1).ToList().First();
                    //localreg = 0 is NOT part of the display
                    int storeid = disp.LocalRegister;
                    // Only the register numbers change places; both slot objects keep their
                    // DisplayOrder, so the display order stays a fixed 1..N sequence.
                    disp.LocalRegister = selectedDisplayRegister.LocalRegister;
                    selectedDisplayRegister.LocalRegister = storeid;
                    DisplayOrder_SelectedIndex = (disp.DisplayOrder) - 1;
                }
            }
        }
        /// <summary>
        /// Enables the remove command only for occupied slots.
        /// </summary>
        private bool RemoveFromDisplayCanExecute(object obj)
        {
            return obj is DisplayRegister && (obj as DisplayRegister).LocalRegister != 0;
            //localreg = 0 is NOT part of the display - do not allow it to be removed using this
        }

        /// <summary>
        /// Removes a register from the LCD list by shifting every later occupied register up one
        /// slot and clearing the last one. For example, slots A, B, C, 0 with DisplayOrder 1 to 4:
        /// removing B gives afterRemove = [C] and startID = 1. The loop copies C into slot 1, then
        /// C's old slot 2 is set to 0, which leaves A, C, 0, 0.
        /// </summary>
        public void RemoveFromDisplayRegisterDelegate(object obj)
        {
            if(obj is DisplayRegister && (obj as DisplayRegister).LocalRegister != 0)
            {
                int removeDispIndex = (obj as DisplayRegister).DisplayOrder;
                // The shift relies on the occupied slots after the removed one sitting next to
                // each other in collection order, in the same order as their DisplayOrder.
                var afterRemove = ConfigFile.RegisterFile.DisplayRegisterCollection.Where(x => x.DisplayOrder > removeDispIndex && x.LocalRegister != 0).ToList();
                int startID = ConfigFile.RegisterFile.DisplayRegisterCollection.IndexOf(obj as DisplayRegister);
                int addCount = afterRemove.Count;
                if(afterRemove.Count > 0)
                {
                    // Index of the slot that held the last occupied register. After the shift its
                    // value has already been copied one slot earlier, so it becomes the freed
                    // slot.
                    int lastid = ConfigFile.RegisterFile.DisplayRegisterCollection.IndexOf(afterRemove.Last());
                    for (int i = startID; i < startID + addCount; i++)
                    {
                        ConfigFile.RegisterFile.DisplayRegisterCollection[i].LocalRegister = afterRemove[i - startID].LocalRegister;
                    }
                    ConfigFile.RegisterFile.DisplayRegisterCollection[lastid].LocalRegister = 0;
                }
                else if (afterRemove.Count == 0) //we are at the very end of the list
                {
                    // Nothing follows the removed register, so clearing its own slot is enough.
                    ConfigFile.RegisterFile.DisplayRegisterCollection[startID].LocalRegister = 0;
                }
                // The slots are changed in place, so the bound list is told to refresh explicitly.
                NotifyPropertyChanged("DisplayRegistersOnLCD");
            }
        }

        /// <summary>
        /// Enables the add command only for a non-zero register number that is not already on the
        /// LCD list, so one register is never shown twice.
        /// </summary>
        private bool AddToLCDDisplayCanExecute(object obj)
        {
            bool retVal = obj is int && (int)obj != 0; //objectValue.LocalRegister in business layer equals 0 when there is no LocalRegister so include check for 0
            if (retVal) 
            {
                retVal = DisplayRegistersOnLCD.Where(x => x.LocalRegister == (int)obj).ToList().Count == 0;
            }
            return retVal;
        }
        private void AddToLCDDisplayCollection(object obj)
        {
            // Registers in no group are never added to the display (InRange gives no protocol
            // conversion group of its own).
            if (obj is int && ConfigFile.RegisterFile.InRange((int)obj) != RegisterGroup.None)
            {
                int regid = (int)obj;
                // Looks for the register already on the display and for the free slots. Both
                // queries run lazily, only when they are enumerated.
                var reg = ConfigFile.RegisterFile.DisplayRegisterCollection.Where(x => x.LocalRegister == regid);
                var unused = ConfigFile.RegisterFile.DisplayRegisterCollection.Where(x => x.LocalRegister == 0);
                if (reg.ToList().Count == 0)
                {
                    // Takes the first free slot in collection order. After a removal, the shifting
                    // above keeps the free slots at the end, so this appends to the visible list.
                    unused.First().LocalRegister = regid;
                    NotifyPropertyChanged("DisplayRegistersOnLCD");
                }
            }
        }

        private void RegsInUseSorting(object sender, DataGridSortingEventArgs e)
        {
            int count = 0;
            for(int i = 0; i < 10; i++)
            {
                count++; //put a breakpoint here
            }
        }

        /// <summary>
        /// Asks for a CSV target and remembers the path only when the export succeeds, so the next
        /// dialog opens with the last file that was written.
        /// </summary>
        private void LRPCOExport()
        {
            SaveFileDialog save = new SaveFileDialog();
            // Pre-fills the dialog with the file name alone; the folder part of the remembered
            // path is not passed in.
            save.FileName = System.IO.Path.GetFileName(_protocolCSV);
            save.DefaultExt = ".csv";
            save.Filter = "CSV (*.csv)|*.csv";
            save.Title = "Export protocol conversion information to CSV";
            save.ValidateNames = true;
            save.CheckPathExists = true;
            var result = save.ShowDialog();
            if (result == true)
            {
                string fileName = save.FileName;
                if (SerializeEIPInformation(fileName))
                {
                    _protocolCSV = fileName;
                }
            }
        }
        /// <summary>
        /// Writes one CSV row per position, from 0 up to the larger of the EIP input and output
        /// counts. Each row holds the position, then "ID Name" for the input and for the output. A
        /// side with no entry at that position gives an empty field. For example, with 3 inputs and
        /// 1 output, rows 1 and 2 end with an empty output field. Returns true only when every row
        /// was written.
        /// </summary>
        private bool SerializeEIPInformation(string filename)
        {
            bool ok = false;
            try
            {
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(filename))
                {
                    //first get header
                    StringBuilder header = new StringBuilder();
                    header.Append("PLC Address,");
                    header.Append("EIP Inputs,");
                    header.Append("EIP Outputs");

                    StringBuilder info = new StringBuilder();

                    // Lines end in a bare "\n", not the platform newline.
                    file.Write(header.ToString() + "\n");
                    int inputSize = ConfigFile.RegisterFile.EIPInputs.Count;
                    int outputSize = ConfigFile.RegisterFile.EIPOutputs.Count;
                    // The counts are read once before the loop. If the lists shrink during the
                    // write, indexing past their new end ends up in the IndexOutOfRangeException
                    // handler.
                    for (int i = 0; i < Math.Max(inputSize, outputSize); i++)
                    {
                        info.Append(i);
                        info.Append((i < inputSize) ? $",{ConfigFile.RegisterFile.EIPInputs[i].ID} {ConfigFile.RegisterFile.EIPInputs[i].Name}" : ",");
                        info.Append((i < outputSize) ? $",{ConfigFile.RegisterFile.EIPOutputs[i].ID} {ConfigFile.RegisterFile.EIPOutputs[i].Name}" : ",");
                        file.Write(info.ToString() + "\n");
                        // One builder is reused for every row, so it has to be cleared before the
                        // next row is built.
                        info.Clear();
                    }
                    ok = true;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Reported only to the app watcher and not to Sentry, because this is treated as a
                // register edit made during the export.
                AddToAppWatcher("Failed EIP file write: Registers were changed during write.", DisplayStatus.Error, AppwatcherDisplay.Inform);
                return ok;
            }
            catch (Exception ex)
            {
                // Any other failure is sent to Sentry with a context note and also shown to the
                // user. The method then returns false, because ok is set to true only after the
                // last row.
                SendSentryException(ex, new Dictionary<string, string> { { "ExcDetails", "Failed to export EIP configuration to file." } });
                if (ex.GetType() == typeof(ArgumentException) || ex.GetType() == typeof(ArgumentNullException))
                {
                    ok = false;
                }
                AddToAppWatcher("Failed EIP file write: " + ex.ToString(), DisplayStatus.Error, AppwatcherDisplay.Inform);
            }
            return ok;
        }
        #endregion

        #region Register Read/Write Mapping
        /// <summary>
        /// Builds all of the register-mapping commands and resets their selections. This has to run
        /// before the bound views use the commands, because they are null until then.
        /// </summary>
        private void SetupRegisterMapping()
        {
            SetupRegisterReadMaps();
            SetupRegisterWriteMaps();
            SetupJ1939();
            SetupModbusTCP();
        }

        protected void SetupRegisterReadMaps()
        {
            // -1 means no read rule is selected, so the remove, clone and move commands do nothing
            // until the grid sets a row.
            RTUReadSelectedIndex = -1;
            AddNewReadRuleCommand = new ActionCommand(AddNewReadRule);
            RemoveSelectedReadRuleCommand = new ActionCommand(RemoveSelectedReadRule);
            CloneSelectedReadRuleCommand = new ActionCommand(CloneSelectedReadRule);
            MoveUpSelectedReadCommand = new ActionCommand(MoveUpSelectedRead);
            MoveDownSelectedReadCommand = new ActionCommand(MoveDownSelectedRead);
        }

        protected void SetupRegisterWriteMaps()
        {
            // Same reset for the write rule grid.
            RTUWriteSelectedIndex = -1;
            AddNewWriteRuleCommand = new ActionCommand(AddNewWriteRule);
            RemoveSelectedWriteRuleCommand = new ActionCommand(RemoveSelectedWriteRule);
            CloneSelectedWriteRuleCommand = new ActionCommand(CloneSelectedWriteRule);
            MoveUpSelectedWriteCommand = new ActionCommand(MoveUpSelectedWrite);
            MoveDownSelectedWriteCommand = new ActionCommand(MoveDownSelectedWrite);
        }

        public ICommand AddNewReadRuleCommand { get; private set; }
        public ICommand RemoveSelectedReadRuleCommand { get; private set; }
        public ICommand CloneSelectedReadRuleCommand { get; private set; }
        public ICommand MoveUpSelectedReadCommand { get; private set; }
        public ICommand MoveDownSelectedReadCommand { get; private set; }

        /// <summary>
        /// Selected row in the RTU read grid. It is an index into either ReadMaps or
        /// FilteredRTUReadRules, depending on the command parameter passed with each action.
        /// </summary>
        public int RTUReadSelectedIndex
        {
            get { return _rtuReadSelectedIndex; }
            set
            {
                _rtuReadSelectedIndex = value;
                NotifyPropertyChanged("RTUReadSelectedIndex");
            }
        }

        /// <summary>
        /// Appends a new read rule, bounded by MaxReadMapCount. When the current device type has
        /// known RTU bus ports, the rule's Port is set to the first port key.
        /// </summary>
        private void AddNewReadRule()
        {
            DXMConfigUtilities.ConstrainedAddNewElement<RTURead>(ConfigFile.RTUMapFile.ReadMaps, ConfigFile.RTUMapFile.MaxReadMapCount, null);
            if (CompatibilityCheck.RTUBusPortsByDevice.ContainsKey(_configFile.CurrentDeviceType) && CompatibilityCheck.RTUBusPortsByDevice[_configFile.CurrentDeviceType].Count > 0)
            {
                ConfigFile.RTUMapFile.ReadMaps[ConfigFile.RTUMapFile.ReadMaps.Count - 1].Port = CompatibilityCheck.RTUBusPortsByDevice[_configFile.CurrentDeviceType].Keys.ToList<ushort>()[0];
            }
        }
        /// <summary>
        /// The parameter goes through Convert.ToBoolean, so null (the default) means the index
        /// refers to ReadMaps, while true or "True" means it refers to the filtered list. The rule
        /// is then removed as an object, not by position.
        /// </summary>
        private void RemoveSelectedReadRule(object indexIsFromFilteredList = null)
        {
            if (RTUReadSelectedIndex > -1 && RTUReadSelectedIndex < ConfigFile.RTUMapFile.ReadMaps.Count)
            {
                DXMConfigUtilities.DeleteBusinessObject<RTURead>(ConfigFile.RTUMapFile.ReadMaps, Convert.ToBoolean(indexIsFromFilteredList) ? ConfigFile.RTUMapFile.FilteredRTUReadRules[RTUReadSelectedIndex] : ConfigFile.RTUMapFile.ReadMaps[RTUReadSelectedIndex]);
            }
        }
        /// <summary>
        /// Clones the selected rule by appending a fresh rule and copying the source's settings
        /// onto it. The copy's name gets a "Copy of " prefix. The clone always lands at the end of
        /// ReadMaps.
        /// </summary>
        private void CloneSelectedReadRule(object indexIsFromFilteredList = null)
        {
            if (RTUReadSelectedIndex < 0)
            {
                return;
            }
            var countBeforeAdd = ConfigFile.RTUMapFile.ReadMaps.Count;
            AddNewReadRule();
            // An unchanged count means the add was refused because the list is at its maximum, so
            // nothing is copied.
            if (ConfigFile.RTUMapFile.ReadMaps.Count == countBeforeAdd)
            {
                return;
            }
            // The source is resolved after the add. The new rule goes at the end, so the selected
            // index into ReadMaps still points at the same rule.
            RTURead sourceRule = Convert.ToBoolean(indexIsFromFilteredList) ? ConfigFile.RTUMapFile.FilteredRTUReadRules[RTUReadSelectedIndex] : ConfigFile.RTUMapFile.ReadMaps[RTUReadSelectedIndex];
            RTURead newCloneRule = ConfigFile.RTUMapFile.ReadMaps.Last();

            newCloneRule.Name = "Copy of " + sourceRule.Name;
            newCloneRule.Port = sourceRule.Port;
            newCloneRule.Default = sourceRule.Default;
            newCloneRule.Mask = sourceRule.Mask;
            newCloneRule.MaxFail = sourceRule.MaxFail;
            newCloneRule.Offset = sourceRule.Offset;
            newCloneRule.PollTimeSpan = sourceRule.PollTimeSpan;
            newCloneRule.RemoteFormat = sourceRule.RemoteFormat;
            newCloneRule.RemoteTypeEnum = sourceRule.RemoteTypeEnum;
            newCloneRule.Scale = sourceRule.Scale;
            newCloneRule.Swapped = sourceRule.Swapped;
            newCloneRule.Unit = sourceRule.Unit;
            newCloneRule.LocalReg = sourceRule.LocalReg;
            newCloneRule.RemoteRegister = sourceRule.RemoteRegister;
            newCloneRule.Count = sourceRule.Count;
            newCloneRule.EventReg = sourceRule.EventReg;
        }
        /// <summary>
        /// Swaps the selected rule with the one before it and moves the selection up with it. In
        /// filtered mode the neighbour is the previous visible rule, and both are located in
        /// ReadMaps by IndexOf. For example, with ReadMaps [A, B, C], a filter showing [A, C] and
        /// idx 1, C and A swap, which gives [C, B, A]. Hidden B stays where it is.
        /// </summary>
        private void MoveUpSelectedRead(object indexIsFromFilteredList = null)
        {
            int idx = RTUReadSelectedIndex;
            // idx > 0 excludes the top row, which has nothing above it.
            if (idx > 0 && idx < ConfigFile.RTUMapFile.ReadMaps.Count)
            {
                int moveIdx, fromIdx;
                RTURead moveAfter, fromBefore;

                if (Convert.ToBoolean(indexIsFromFilteredList))
                {
                    moveAfter = ConfigFile.RTUMapFile.FilteredRTUReadRules[idx];
                    moveIdx = ConfigFile.RTUMapFile.ReadMaps.IndexOf(moveAfter);

                    fromBefore = ConfigFile.RTUMapFile.FilteredRTUReadRules[idx - 1];
                    fromIdx = ConfigFile.RTUMapFile.ReadMaps.IndexOf(fromBefore);
                }
                else
                {
                    moveAfter = ConfigFile.RTUMapFile.ReadMaps[idx];
                    moveIdx = idx;

                    fromIdx = moveIdx - 1;
                    fromBefore = ConfigFile.RTUMapFile.ReadMaps[fromIdx];
                }

                // The swap goes through the indexer, so both rules keep their identity and only
                // their positions change.
                ConfigFile.RTUMapFile.ReadMaps[fromIdx] = moveAfter;
                ConfigFile.RTUMapFile.ReadMaps[moveIdx] = fromBefore;

                // The selection is set after the swap so it stays on the rule that moved.
                RTUReadSelectedIndex = idx - 1;
            }
        }

        /// <summary>
        /// Mirror of MoveUpSelectedRead. The selected rule swaps with the next rule in the list
        /// being shown, and the selection follows it down.
        /// </summary>
        private void MoveDownSelectedRead(object indexIsFromFilteredList = null)
        {
            int idx = RTUReadSelectedIndex;
            // The upper bound comes from whichever list the index refers to, so the last visible
            // row cannot move down.
            if (idx > -1 && idx < (Convert.ToBoolean(indexIsFromFilteredList) ? ConfigFile.RTUMapFile.FilteredRTUReadRules.Count : ConfigFile.RTUMapFile.ReadMaps.Count) - 1)
            {
                int moveIdx, fromIdx;
                RTURead moveBefore, fromAfter;

                if (Convert.ToBoolean(indexIsFromFilteredList))
                {
                    moveBefore = ConfigFile.RTUMapFile.FilteredRTUReadRules[idx];
                    moveIdx = ConfigFile.RTUMapFile.ReadMaps.IndexOf(moveBefore);

                    fromAfter = ConfigFile.RTUMapFile.FilteredRTUReadRules[idx + 1];
                    fromIdx = ConfigFile.RTUMapFile.ReadMaps.IndexOf(fromAfter);
                }
                else
                {
                    moveBefore = ConfigFile.RTUMapFile.ReadMaps[idx];
                    moveIdx = idx;

                    fromIdx = moveIdx + 1;
                    fromAfter = ConfigFile.RTUMapFile.ReadMaps[fromIdx];
                }

                ConfigFile.RTUMapFile.ReadMaps[fromIdx] = moveBefore;
                ConfigFile.RTUMapFile.ReadMaps[moveIdx] = fromAfter;

                RTUReadSelectedIndex = idx + 1;
            }
        }

        public ICommand AddNewWriteRuleCommand { get; private set; }
        public ICommand RemoveSelectedWriteRuleCommand { get; private set; }
        public ICommand CloneSelectedWriteRuleCommand { get; private set; }
        public ICommand MoveUpSelectedWriteCommand { get; private set; }
        public ICommand MoveDownSelectedWriteCommand { get; private set; }

        public int RTUWriteSelectedIndex
        {
            get { return _rtuWriteSelectedIndex; }
            set
            {
                _rtuWriteSelectedIndex = value;
                NotifyPropertyChanged("RTUWriteSelectedIndex");
            }
        }

        /// <summary>
        /// Write-rule version of AddNewReadRule. It is bounded by MaxWriteMapCount and defaults
        /// Port to the device's first RTU bus port key.
        /// </summary>
        private void AddNewWriteRule()
        {
            DXMConfigUtilities.ConstrainedAddNewElement<RTUWrite>(ConfigFile.RTUMapFile.WriteMaps, ConfigFile.RTUMapFile.MaxWriteMapCount, null);
            if (CompatibilityCheck.RTUBusPortsByDevice.ContainsKey(_configFile.CurrentDeviceType) && CompatibilityCheck.RTUBusPortsByDevice[_configFile.CurrentDeviceType].Count > 0)
            {
                ConfigFile.RTUMapFile.WriteMaps[ConfigFile.RTUMapFile.WriteMaps.Count - 1].Port = CompatibilityCheck.RTUBusPortsByDevice[_configFile.CurrentDeviceType].Keys.ToList<ushort>()[0];
            }
        }
        /// <summary>
        /// Removes the selected write rule as an object. The index is read from
        /// FilteredRTUWriteRules when the parameter converts to true, and from WriteMaps otherwise.
        /// </summary>
        private void RemoveSelectedWriteRule(object indexIsFromFilteredList = null)
        {
            if (RTUWriteSelectedIndex > -1 && RTUWriteSelectedIndex < ConfigFile.RTUMapFile.WriteMaps.Count)
            {
                DXMConfigUtilities.DeleteBusinessObject<RTUWrite>(ConfigFile.RTUMapFile.WriteMaps, Convert.ToBoolean(indexIsFromFilteredList) ? ConfigFile.RTUMapFile.FilteredRTUWriteRules[RTUWriteSelectedIndex] : ConfigFile.RTUMapFile.WriteMaps[RTUWriteSelectedIndex]);
            }
        }
        /// <summary>
        /// Clones the selected write rule onto a newly appended one. It stops early when nothing is
        /// selected or when the add was refused at MaxWriteMapCount.
        /// </summary>
        private void CloneSelectedWriteRule(object indexIsFromFilteredList = null)
        {
            if (RTUWriteSelectedIndex < 0)
            {
                return;
            }
            var countBeforeAdd = ConfigFile.RTUMapFile.WriteMaps.Count;
            AddNewWriteRule();
            if (ConfigFile.RTUMapFile.WriteMaps.Count == countBeforeAdd)
            {
                return;
            }
            // Resolved after the add, for the same reason as in the read clone: the new rule is
            // appended last.
            RTUWrite sourceRule = Convert.ToBoolean(indexIsFromFilteredList) ? ConfigFile.RTUMapFile.FilteredRTUWriteRules[RTUWriteSelectedIndex] : ConfigFile.RTUMapFile.WriteMaps[RTUWriteSelectedIndex];
            RTUWrite newCloneRule = ConfigFile.RTUMapFile.WriteMaps.Last();

            newCloneRule.Name = "Copy of " + sourceRule.Name;
            newCloneRule.Port = sourceRule.Port;
            newCloneRule.Fill = sourceRule.Fill;
            newCloneRule.Mask = sourceRule.Mask;
            newCloneRule.RemoteFormat = sourceRule.RemoteFormat;
            newCloneRule.RemoteType = sourceRule.RemoteType;
            newCloneRule.Scale = sourceRule.Scale;
            newCloneRule.Swapped = sourceRule.Swapped;
            newCloneRule.Unit = sourceRule.Unit;
            newCloneRule.Offset = sourceRule.Offset;
            newCloneRule.RuleType = sourceRule.RuleType;
            newCloneRule.PollTimeSpan = sourceRule.PollTimeSpan;
            newCloneRule.Delta = sourceRule.Delta;
            newCloneRule.MaxQuiet = sourceRule.MaxQuiet;
            newCloneRule.MinQuiet = sourceRule.MinQuiet;
            newCloneRule.Count = sourceRule.Count;
            newCloneRule.LocalReg = sourceRule.LocalReg;
            newCloneRule.RemoteRegister = sourceRule.RemoteRegister;

        }
        /// <summary>
        /// Same swap as MoveUpSelectedRead, applied to WriteMaps. In filtered mode the two visible
        /// neighbours are found in WriteMaps by identity, so the swap can jump over hidden rules.
        /// </summary>
        private void MoveUpSelectedWrite(object indexIsFromFilteredList = null)
        {
            int idx = RTUWriteSelectedIndex;
            if (idx > 0 && idx < ConfigFile.RTUMapFile.WriteMaps.Count)
            {
                int moveIdx, fromIdx;
                RTUWrite moveAfter, fromBefore;

                if (Convert.ToBoolean(indexIsFromFilteredList))
                {
                    moveAfter = ConfigFile.RTUMapFile.FilteredRTUWriteRules[idx];
                    moveIdx = ConfigFile.RTUMapFile.WriteMaps.IndexOf(moveAfter);

                    fromBefore = ConfigFile.RTUMapFile.FilteredRTUWriteRules[idx - 1];
                    fromIdx = ConfigFile.RTUMapFile.WriteMaps.IndexOf(fromBefore);
                }
                else
                {
                    moveAfter = ConfigFile.RTUMapFile.WriteMaps[idx];
                    moveIdx = idx;

                    fromIdx = moveIdx - 1;
                    fromBefore = ConfigFile.RTUMapFile.WriteMaps[fromIdx];
                }

                ConfigFile.RTUMapFile.WriteMaps[fromIdx] = moveAfter;
                ConfigFile.RTUMapFile.WriteMaps[moveIdx] = fromBefore;

                RTUWriteSelectedIndex = idx - 1;
            }
        }

        /// <summary>
        /// Moves the selected write rule below its next visible neighbour, with the bound taken
        /// from the list the index refers to.
        /// </summary>
        private void MoveDownSelectedWrite(object indexIsFromFilteredList = null)
        {
            int idx = RTUWriteSelectedIndex;
            if (idx > -1 && idx < (Convert.ToBoolean(indexIsFromFilteredList) ? ConfigFile.RTUMapFile.FilteredRTUWriteRules.Count : ConfigFile.RTUMapFile.WriteMaps.Count) - 1)
            {
                int moveIdx, fromIdx;
                RTUWrite moveBefore, fromAfter;

                if (Convert.ToBoolean(indexIsFromFilteredList))
                {
                    moveBefore = ConfigFile.RTUMapFile.FilteredRTUWriteRules[idx];
                    moveIdx = ConfigFile.RTUMapFile.WriteMaps.IndexOf(moveBefore);

                    fromAfter = ConfigFile.RTUMapFile.FilteredRTUWriteRules[idx + 1];
                    fromIdx = ConfigFile.RTUMapFile.WriteMaps.IndexOf(fromAfter);
                }
                else
                {
                    moveBefore = ConfigFile.RTUMapFile.WriteMaps[idx];
                    moveIdx = idx;

                    fromIdx = moveIdx + 1;
                    fromAfter = ConfigFile.RTUMapFile.WriteMaps[fromIdx];
                }

                ConfigFile.RTUMapFile.WriteMaps[fromIdx] = moveBefore;
                ConfigFile.RTUMapFile.WriteMaps[moveIdx] = fromAfter;

                RTUWriteSelectedIndex = idx + 1;
            }
        }

        #endregion

        #region J1939 Rules Grid

        /// <summary>
        /// Resets the J1939 status values and creates the commands. The counters start at 0 until a
        /// device query fills them. The four device queries are asynchronous commands, while the
        /// grid edits are plain action commands.
        /// </summary>
        private void SetupJ1939()
        {
            // -1 lies outside every 8-bit J1939 address, so it shows that no address has been read
            // from the device yet.
            CurrentJ1939Address = -1;
            CurrentJ1939Name = 0;
            CANTXCount = 0;
            J1939ReadRuleCount = 0;
            CANTotalMessageCount = 0;
            CANMicroCount = 0;
            J1939NameClaimCount = 0;
            J1939AddressClaimCount = 0;
            J1939AddressFailCount = 0;
            J1939AddressOverrideCount = 0;

            RetrieveJ1939Address = new AsyncDeviceCommand(AcquireDeviceJ1939AddressAndName);
            RetrieveJ1939TrafficAndFiltering = new AsyncDeviceCommand(AcquireDeviceJ1939TrafficCounts);
            ClearJ1939TrafficAndFiltering = new AsyncDeviceCommand(ClearJ1939TrafficCounts);
            RetrieveJ1939TrafficStats = new AsyncDeviceCommand(AcquireDeviceJ1939Stats);


            // No J1939 read or write rule is selected at first.
            J1939ReadSelectedIndex = -1;
            AddJ1939ReadCommand = new ActionCommand(AddNewJ1939Read);
            RemoveSelectedJ1939ReadCommand = new ActionCommand(RemoveSelectedJ1939Read);
            CloneSelectedJ1939ReadCommand = new ActionCommand(CloneSelectedJ1939Read);
            MoveUpSelectedJ1939ReadCommand = new ActionCommand(MoveUpSelectedJ1939Read);
            MoveDownSelectedJ1939ReadCommand = new ActionCommand(MoveDownSelectedJ1939Read);

            J1939WriteSelectedIndex = -1;
            AddJ1939WriteCommand = new ActionCommand(AddNewJ1939Write);
            RemoveSelectedJ1939WriteCommand = new ActionCommand(RemoveSelectedJ1939Write);
            CloneSelectedJ1939WriteCommand = new ActionCommand(CloneSelectedJ1939Write);
            MoveUpSelectedJ1939WriteCommand = new ActionCommand(MoveUpSelectedJ1939Write);
            MoveDownSelectedJ1939WriteCommand = new ActionCommand(MoveDownSelectedJ1939Write);
        }

        public ICommand AddJ1939ReadCommand { get; private set; }
        public ICommand RemoveSelectedJ1939ReadCommand { get; private set; }
        public ICommand CloneSelectedJ1939ReadCommand { get; private set; }
        public ICommand MoveUpSelectedJ1939ReadCommand { get; private set; }
        public ICommand MoveDownSelectedJ1939ReadCommand { get; private set; }

        public ICommand AddJ1939WriteCommand { get; private set; }
        public ICommand RemoveSelectedJ1939WriteCommand { get; private set; }
        public ICommand CloneSelectedJ1939WriteCommand { get; private set; }
        public ICommand MoveUpSelectedJ1939WriteCommand { get; private set; }
        public ICommand MoveDownSelectedJ1939WriteCommand { get; private set; }

        public ICommand RetrieveJ1939Address { get; private set; }
        public ICommand RetrieveJ1939TrafficAndFiltering { get; private set; }
        public ICommand ClearJ1939TrafficAndFiltering { get; private set; }
        public ICommand RetrieveJ1939TrafficStats { get; private set; }



        /// <summary>
        /// Source address last reported by the device, or -1 before any read. The setter always
        /// raises the change notification, even when the value is the same.
        /// </summary>
        public int CurrentJ1939Address
        {
            get { return _currentJ1939Address; }
            set
            {
                _currentJ1939Address = value;
                NotifyPropertyChanged("CurrentJ1939Address");
            }
        }

        /// <summary>
        /// The J1939 NAME is a 64-bit field, which is why it is held as a ulong.
        /// </summary>
        public ulong CurrentJ1939Name
        {
            get { return _currentJ1939Name; }
            set
            {
                _currentJ1939Name = value;
                NotifyPropertyChanged("CurrentJ1939Name");
            }
        }

        /// <summary>
        /// These counters are set only by the J1939 query commands and by SetupJ1939. Each setter
        /// notifies the view, so a refreshed query updates the display without any further call.
        /// </summary>
        public int CANTXCount
        {
            get { return _canTXCount; }
            set
            {
                _canTXCount = value;
                NotifyPropertyChanged("CANTXCount");
            }
        }


        public int J1939ReadRuleCount
        {
            get { return _j1939ReadRuleCount; }
            set
            {
                _j1939ReadRuleCount = value;
                NotifyPropertyChanged("J1939ReadRuleCount");
            }
        }

        public int CANTotalMessageCount
        {
            get { return _canTotalMessageCount; }
            set
            {
                _canTotalMessageCount = value;
                NotifyPropertyChanged("CANTotalMessageCount");
            }
        }

        public int CANMicroCount
        {
            get { return _canMicroCount; }
            set
            {
                _canMicroCount = value;
                NotifyPropertyChanged("CANMicroCount");
            }
        }

        public int J1939NameClaimCount
        {
            get { return _j1939NameClaimCount; }
            set
            {
                _j1939NameClaimCount = value;
                NotifyPropertyChanged("J1939NameClaimCount");
            }
        }

        public int J1939AddressClaimCount
        {
            get { return _j1939AddressClaimCount; }
            set
            {
                _j1939AddressClaimCount = value;
                NotifyPropertyChanged("J1939AddressClaimCount");
            }
        }

        public int J1939AddressFailCount
        {
            get { return _j1939AddressFailCount; }
            set
            {
                _j1939AddressFailCount = value;
                NotifyPropertyChanged("J1939AddressFailCount");
            }
        }

        public int J1939AddressOverrideCount
        {
            get { return _j1939AddressOverrideCount; }
            set
            {
                _j1939AddressOverrideCount = value;
                NotifyPropertyChanged("J1939AddressOverrideCount");
            }
        }

        /// <summary>
        /// Selected row in the J1939 read grid. -1 means none, and the move and remove commands act
        /// on this index.
        /// </summary>
        public int J1939ReadSelectedIndex
        {
            get { return _j1939ReadSelectedIndex; }
            set
            {
                _j1939ReadSelectedIndex = value;
                NotifyPropertyChanged("J1939ReadSelectedIndex");
            }
        }

        #endregion
    }
}
