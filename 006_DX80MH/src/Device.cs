using CommsLibNetX;
using Protocols;
using static CommsLibNetX.Comms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace DX80_MH
{
    /// <summary>
    /// A device of type DX80 Multihop
    /// </summary>
    public class Device: INotifyPropertyChanged, IDisposable
    {
        #region Private fields

        private IBaseComms _commsInterface;
        private bool fullMACWhen;
        private bool isInATMode;

        #endregion

        #region Public methods (exposed by the API)
        /// <summary>
        /// Enter AT mode (only works for serial DX80MH devices). Ensures the comms interface is set to silent for at least the mandatory silence 
        /// before an AT mode entry then sends an entry sequence then directly queries the AT mode status.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns>True if the device has has an AT serial message to query against</returns>
        public bool EnterATMode(System.Threading.CancellationToken? ct = null)
        {
            // Returns true at once when already in AT mode and sends nothing. Only serial media on
            // a serial connection are tried; anything else returns false.
            bool ret = IsInATMode;
            if (!ret)
            {
                if (_commsInterface is ISerialMedia)
                { 
                    if (_commsInterface.Connection == ConnectionType.Serial)
                    {
                        int tempLineSilence = _commsInterface.LineSilence;
                        // The longer silence applies only to the entry exchange. The previous
                        // value is restored below.
                        _commsInterface.LineSilence = ATModeTransitionLineSilence;

                        List<ISynchronousComms> sc = new List<ISynchronousComms>();
                        sc.Add(new DX80MH_ATCommand(true));

                        bool canDoIt = false;

                        if (ct != null)
                        {
                            // WaitOne returns true when the token is signalled during the wait, so
                            // a cancel skips sending the entry command.
                            canDoIt = !((CancellationToken)ct).WaitHandle.WaitOne(ATModeTransitionLineSilence);
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(ATModeTransitionLineSilence);
                            canDoIt = true;
                        }

                        if (canDoIt)
                        { 
                            _commsInterface.SynchronousTXRX(sc, ct);

                            if (sc != null)
                            {
                                if (sc.Count >= 1)
                                {
                                    ret = sc.First().RXStatus == Errors.Success;

                                    IsInATMode = ret;
                                }
                            }
                        }
                        // IsInATMode ends false when the wait was cancelled or the entry reply was
                        // not Success.
                        IsInATMode = ret;

                        // Restored whether entry succeeded or not.
                        _commsInterface.LineSilence = tempLineSilence;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Exit AT mode (only works for serial DX80MH devices).
        /// Direct exit is performed.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns>True if the device gave a response to the exit command, false otherwise</returns>
        public bool ExitATMode(System.Threading.CancellationToken? ct = null)
        { 
            // Returns false without sending anything when not in AT mode.
            bool ret = IsInATMode; 
            if (ret) //Don't empty our buffer here... may want to view it!
            {
                if (_commsInterface is ISerialMedia)
                {
                    if (_commsInterface.Connection == ConnectionType.Serial)
                    {
                        DX80MH_ATCommand atc = new DX80MH_ATCommand(false);
                        atc.TXCommand = "CN";

                        List<ISynchronousComms> sc = new List<ISynchronousComms>();
                        sc.Add(atc);

                        _commsInterface.SynchronousTXRX(sc, ct);

                        if (sc != null)
                        {
                            if (sc.Count >= 1)
                            {
                                ret = sc.First().RXStatus == Errors.Success;
                            }
                        }
                        // The flag is only cleared when the exit command got a Success reply.
                        // Otherwise the device is still treated as in AT mode.
                        IsInATMode = !ret;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Send ATCommand.  Ensure EnterATMode()/ExitATMode()/QueryDeviceATStatus()/IsInATMode is useful for commands
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="payload"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public string SendATCommand(string predicate, string payload = "", CancellationToken? ct = null)
        {
            string ret = "";
            // Predicates must be one or two characters. Anything else, or not being in AT mode,
            // returns an empty string without sending.
            if (IsInATMode && predicate.Length >= 1 && predicate.Length <= 2)
            {
                if (_commsInterface is ISerialMedia)
                {
                    if (_commsInterface.Connection == ConnectionType.Serial)
                    {
                        DX80MH_ATCommand atc = new DX80MH_ATCommand(false);
                        atc.TXCommand = predicate;                     
                        atc.TXPayload = payload;

                        List<ISynchronousComms> sc = new List<ISynchronousComms>();
                        sc.Add(atc);

                        _commsInterface.SynchronousTXRX(sc, ct);

                        // The reply text is returned whatever its RXStatus.
                        if (sc != null)
                            ret = sc.First().RXMessage;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Designed for Service port use during manufacturing and initial configuration, so the AT command system is circumvented
        /// to specify the register CR1 directly in master mode as 16 for 900MHz or 17 for 2.4GHz.
        /// OTA presets still reside in the configuration registers so a switch from master to slave or from single-hop to multi-hop will re-apply
        /// OTA settings
        /// 
        /// Sets the boot setttings in register CR1 and CR2 so that the bit rate is either 19.2kbps (CR1 = 16 or 17) or 125kbps (CR1 = 80 or 81)
        /// 
        /// The device must be rebooted after receiving power and when CR1 and CR2 are set.
        /// </summary>
        /// <returns>True if the autoboot was successful, false otherwise.</returns>
        public bool AutoBoot()
        {
            bool ret = false;
            // Runs only when not already in AT mode, and only if entering AT mode succeeds.
            if (!IsInATMode)
                if (EnterATMode())
                {
                    if (_commsInterface is ISerialMedia)
                    {
                        if (_commsInterface.Connection == ConnectionType.Serial)
                        {
                            List<ISynchronousComms> sc = new List<ISynchronousComms>();
                            DX80MH_ATCommand atc = new DX80MH_ATCommand(false);
                            atc.ExpectsResponse = false; //What is the response to RM command?  It only happens on power up!
                            atc.TXCommand = "RM";
                            sc.Add(atc);

                            // No response is expected and no cancellation token is passed. The
                            // exchange is sent once and not checked.
                            _commsInterface.SynchronousTXRX(sc);

                            // Reported as success once sent, and the AT mode flag is cleared.
                            ret = true;
                            IsInATMode = !ret;
                        }
                    }
                }
            return ret; 
        }

        /// <summary>
        /// Read a range of configuration registers
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="registers"></param>
        /// <param name="MHDeviceAddress"></param>
        /// <param name="ct"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public Dictionary<ushort, ushort?> GetConfiguration(ushort slid, List<ushort> registers, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // Every requested register gets a key, and its value stays null unless a block read
            // returns it. Callers can tell unread registers from registers read as zero.
            Dictionary<ushort, ushort?> ret = new Dictionary<ushort, ushort?>();

            if (registers.Count >= 1)
            {
                Dictionary<int, int> indexFirstToCount = new Dictionary<int, int>(); //Use a dictionary to fragment messages

                // The caller's list is sorted in place and emptied by the RemoveRange below, so it
                // is empty when this returns.
                registers.Sort();
                // Duplicate register numbers throw here, because Dictionary.Add rejects a repeated
                // key.
                foreach (ushort reg in registers)
                    ret.Add(reg, null);

                //Build a Dictionary:
                //First element: Start index for block
                //Second element, number of registers to read
                while (registers.Count != 0)
                {
                    ushort first = registers.FirstOrDefault();
                    // Counts the consecutive registers from first, up to MaxRegsPerOp. For
                    // example, {1, 2, 3, 7, 8} gives blocks 1→3 and 7→2. Registers 100 to 144 with
                    // a limit of 40 give 100→40 and 140→5.
                    int count = registers.TakeWhile((reg, index) => (reg == first + index && index < MaxRegsPerOp)).ToArray().Count();

                    indexFirstToCount.Add(first, count);

                    registers.RemoveRange(0, count); //remove those from the list

                }

                //Set persistence storage to true.
                bool persistentTemp = _commsInterface.PersistentComms;
                // Persistent comms keeps the link open across all block reads. The caller's
                // setting is restored once the loop ends, including after a cancel break.
                if (_commsInterface.PersistentComms == false)
                {
                    _commsInterface.PersistentComms = true; //Do it.  Comms port will still return to original state afterwards
                }


                // The first Report gives the total number of steps and each later Report(1) marks
                // one step done. No progress is passed to Modbus_ReadRegisters here, so blocks are
                // not counted twice.
                if (progress != null)
                    progress.Report(indexFirstToCount.Keys.Count);
                foreach (int indexFirst in indexFirstToCount.Keys)
                {
                    ushort actualFirst = (ushort)(indexFirst);
                    List<ushort>? regsRet = Modbus_ReadRegisters(slid, actualFirst, indexFirstToCount[indexFirst], MHDeviceAddress, ct);
                    if (progress != null)
                        progress.Report(1);

                    if (regsRet != null)
                    {
                        if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
                        { 
                            //This means something was returned at similar indices!
                            int inr = 0; //index is observed reserved
                            foreach (ushort reg in regsRet.ToArray())
                            {
                                // Values are placed by position from the block start, so a short
                                // reply fills only the first registers of the block.
                                ret[(ushort)(actualFirst + inr)] = reg;

                                inr += 1;
                            }
                        }
                    }

                    if (ct != null)
                    {
                        if (((CancellationToken)ct).IsCancellationRequested)
                            break;
                    }

                }

                _commsInterface.PersistentComms = persistentTemp;
            }

            return ret;
        }


        /// <summary>
        /// Send a range of configuration registers
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="registers"></param> - Registers key indexed normally, ushort payload value
        /// <param name="MHDeviceAddress"></param>
        /// <param name="ct"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public bool SendConfiguration(ushort slid, Dictionary<ushort, ushort> registers, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // Stays false when registers is empty, because no block is written.
            bool ret = false;

            Dictionary<ushort, List<ushort>> indexFirstToData = new Dictionary<ushort, List<ushort>>();

            //Build a Dictionary:
            //First element: Start index for block
            //Second List<ushort>() register values for indices
            List<ushort> regsSorted = new List<ushort>(registers.Keys);
            // Sorts a copy of the keys, so the caller's dictionary is left unchanged. Keys are
            // unique, so no block can repeat a register.
            regsSorted.Sort();

            while (regsSorted.Count != 0)
            {
                ushort first = regsSorted.FirstOrDefault();
                //Throw in the payload with the int for TakeWhile
                IEnumerable<ushort> indDataSetW = regsSorted.TakeWhile((reg, index) => (reg == first + index && index < MaxRegsPerOp));

                // Groups values the same way as GetConfiguration. For example, keys {10, 11, 20}
                // give blocks 10→[v10, v11] and 20→[v20].
                indexFirstToData.Add(first, new List<ushort>());
                foreach (ushort reg in indDataSetW.ToArray())
                    indexFirstToData[first].Add(registers[reg]);

                regsSorted.RemoveRange(0, indDataSetW.ToArray().Length); //remove those from the list
            }

            // A cancel seen here returns before anything is written.
            if (ct != null)
            {
                if (((CancellationToken)ct).IsCancellationRequested)
                    return ret;
            }

            if (indexFirstToData != null)
            {
                if (indexFirstToData.Keys.Count() > 0)
                {
                    //Set persistence storage to true.
                    bool persistentTemp = _commsInterface.PersistentComms;
                    if (_commsInterface.PersistentComms == false)
                    {
                        _commsInterface.PersistentComms = true; //Do it.  Comms port will still return to original state afterwards
                    }

                    //Now we can do operations
                    if (progress != null)
                        progress.Report(indexFirstToData.Keys.Count);
                    foreach (ushort indexFirst in indexFirstToData.Keys)
                    {
                        ret = Modbus_WriteRegisters(slid, (ushort)indexFirst, indexFirstToData[indexFirst], MHDeviceAddress, true, ct);
                        if (progress != null)
                            progress.Report(1);

                        // Writing stops at the first failed block. Blocks already written stay
                        // written on the device.
                        if (!ret) 
                            break; //if any writes fail, this will not return true!
                    }

                    _commsInterface.PersistentComms = persistentTemp;
                }
            }

            return ret;
        }

        /// <summary>
        /// Standard method to write preset counter values
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="presetStart"></param>
        /// <param name="presetHigh"></param>
        /// <param name="presetLow"></param>
        /// <param name="MHDeviceAddress"></param>
        /// <param name="isUniversal"></param>
        /// <param name="ct"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public bool SendPresetCounterValue(ushort slid, ushort presetStart, ushort presetHigh, ushort presetLow, ushort? MHDeviceAddress = null, bool isUniversal = false, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool ret = false;

            //Set persistence storage to true.
            bool persistentTemp = _commsInterface.PersistentComms;
            if (_commsInterface.PersistentComms == false)
            {
                _commsInterface.PersistentComms = true; //Do it.  Comms port will still return to original state afterwards
            }

            //Preset Data             
            if (!isUniversal)
            {
                CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Write preset counter value to " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

                // The two-register value is written at presetStart + 1 first. Then presetStart is
                // set to 1 and back to 0, so the value is in place before the control register
                // changes. Each step runs only if the previous write succeeded.
                if (Modbus_WriteRegisters(slid, (ushort)((ushort)(presetStart) + 1), new List<ushort>() { presetHigh, presetLow }, MHDeviceAddress))
                {
                    if (Modbus_WriteRegisters(slid, presetStart, new List<ushort>() { 1 }, MHDeviceAddress))
                    {
                        if (Modbus_WriteRegisters(slid, presetStart, new List<ushort>() { 0 }, MHDeviceAddress))
                        {
                            ret = true;
                        }
                    }
                }
            }
            else //Universal Counter
            {
                CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Write universal counter value to " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

                // Universal counters take high and low directly from presetStart, with no
                // control-register pulse.
                ret = Modbus_WriteRegisters(slid, presetStart, new List<ushort>() { presetHigh, presetLow }, MHDeviceAddress, true, ct, progress);
            }

            // Restored on every path, including when a write fails.
            _commsInterface.PersistentComms = persistentTemp;

            return ret;
        }

        /// <summary>
        /// Read number of frequencies into the routing table and network timing. Evaluates to the TimeSlice.
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="MHDeviceAddress"></param>
        /// <param name="ct"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public Radio.TimeSlice? GetTimeSlice(ushort slid, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {

            Radio.TimeSlice? ret = null;

            // Two steps, one per register read.
            if (progress != null)
                progress.Report(2);

            List<ushort>? registers = null;

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read number of frequencies from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

            registers = Modbus_ReadRegisters(slid, 6201, 1, MHDeviceAddress, ct);

            if (progress != null)
                progress.Report(1);

            List<ushort>? othreg = null;

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read network timing from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

            othreg = Modbus_ReadRegisters(slid, 6328, 1, MHDeviceAddress, ct);
            if (progress != null)
                progress.Report(1);

            if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
            { 
                if (registers != null && registers.Count == 1)
                {
                    if (othreg != null && othreg.Count == 1)
                    {
                        // When the frequency register reads 1, the timing value is doubled before
                        // matching. For example, a raw 20 becomes 40 and maps to Tenms.
                        if (registers[0] == 1)
                        {
                            //Legacy devices (only on very old firmware) have each count = 2* actual value
                            othreg[0] *= 2;
                        }

                        // Only 40, 245 and 88 map to their own slice. Every other value, including
                        // 159, maps to Fortyms.
                        switch (othreg.First())
                        {
                            case ((ushort)40):
                                ret = Radio.TimeSlice.Tenms;
                                break;
                            case ((ushort)245):
                                ret = Radio.TimeSlice.Sixtyms;
                                break;
                            case ((ushort)88):
                                ret = Radio.TimeSlice.Twentyms;
                                break;
                            default: //works for 159
                                ret = Radio.TimeSlice.Fortyms;
                                break;                            
                        }
                    }

                }
            }

            return ret;
        }

        /// <summary>
        /// Read the saved radio name of a device. Only works for a slave.
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="MHDeviceAddress"></param>
        /// <param name="ct"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public string GetName(ushort slid, ushort? MHDeviceAddress, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            string ret = "";

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read name from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

            // The name is nine registers starting at 4201. A short or empty reply leaves ret
            // empty.
            List<ushort>? registers = Modbus_ReadRegisters(slid, 4201, 9, MHDeviceAddress, ct, progress);
            if (registers != null)
            {
                if (registers.Count == 9)
                {
                    if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
                    { 
                        ret = MultihopUtilities.RegistersToString(registers);                        
                    }
                }
            }

            // Returns an empty string on failure or cancellation.
            return ret.Trim();
        }

        #endregion

        #region Public constructors

        /// <summary>
        /// The comms object belongs to the caller unless disposeOfComms is true, in which case
        /// Dispose also disposes it.
        /// </summary>
        public Device(IBaseComms comms, int maxRegActivity = 40, int atModeLineSilence = 2000, bool disposeOfComms = false) 
        {
            _commsInterface = comms;

            MaxRegsPerOp = maxRegActivity;

            // This sets the line silence on the shared comms object, so other users of the same
            // interface see 55 from now on.
            _commsInterface.LineSilence = 55;

            FullMACWhen = false;
            IsInATMode = false;
            DisposeOfComms = disposeOfComms;

            // AT mode line silence is never below 2000; smaller values are raised to 2000.
            if (atModeLineSilence < 2000)
                atModeLineSilence = 2000;
            ATModeTransitionLineSilence = atModeLineSilence;
        }
        #endregion
        #region Public fields


        private AsyncObservableCollection<string> CommsBuffer
        {
            get
            {
                return _commsInterface.CommsBuffer;
            }
        }

        /// <summary>
        /// Is in AT Mode
        /// </summary>
        public bool IsInATMode
        {
            get
            {
                return isInATMode;
            }
            private set
            {
                // PropertyChanged is raised on every set, even when the value does not change.
                isInATMode = value;
                OnPropertyChanged(nameof(IsInATMode));
            }
        }

        public bool FullMACWhen
        {
            get
            {
                return fullMACWhen;
            }
            private set
            {
                fullMACWhen = value;
                OnPropertyChanged(nameof(FullMACWhen));
            }
        }

        /// <summary>
        /// The maximum number of holding registers a device may affect in a modbus fetch (simple buffer size limitation)
        /// </summary>
        public int MaxRegsPerOp { get; }

        public int ATModeTransitionLineSilence { get; }

        #endregion
        /// <summary>
        /// Read holding registers from a modbus address on a radio. Returns an empty list for a failed request after timeout or other failure.
        /// </summary>
        /// <param name="slid">Modbus address of device</param>
        /// <param name="start">starting register</param>
        /// <param name="qty">count</param>
        /// <param name="MHDeviceAddress">Multihop device address of the device in ModbusID (null) or MHID mode</param>
        /// <param name="ct">Cancellation token for long operations</param>
        /// <returns>The modbus payload</returns>
        public List<ushort>? Modbus_ReadRegisters(ushort slid = 1, ushort start = 1, int qty = 1, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // ret starts empty and is only ever added to. A rejected address, a range past 0xFFFF,
            // a qty of 0, a failed exchange or a cancellation all give an empty list, never null.
            List<ushort>? ret = new List<ushort>();

            // Callers pass 1-based register numbers and the wire uses 0-based, so 4201 goes out as
            // 4200. A start of 0 is left at 0, which means 0 and 1 address the same register.
            if (start > 0)
                start--; //For some reason, register counting starts from 0 on these radios, but the pulled registers are normally quoted as starting with 1.

            //Check for broadcast messages
            if ((slid >= 1 && slid <= 247) || (slid == DX80MH_ModbusMessage.MasterPing || slid == DX80MH_ModbusMessage.MHAddress))
            {
                if (start >= 0 && start <= 0xFFFF)
                {
                    if (start + qty <= 0xFFFF)
                    {
                        List<ISynchronousComms> msgs = new List<ISynchronousComms>();
                        int registersFetched = 0;

                        // Reads are split into requests of at most MaxRegsPerOp registers. For
                        // example, qty 45 with a limit of 40 gives one request for 40 at start and
                        // one for 5 at start + 40.
                        while (qty != 0)
                        {
                            int fetchNow;
                            //Take Out a fragment
                            if (qty > MaxRegsPerOp)
                            {
                                fetchNow = MaxRegsPerOp;
                            }
                            else
                                fetchNow = qty;

                            DX80MH_ModbusMessage msg = new DX80MH_ModbusMessage();

                            msg.Address = slid;  //Assume that the user can provide a valid address that is in the bounds of device's routing table
                            msg.DeviceAddress = MHDeviceAddress;
                            msg.TXRegisterCount = fetchNow;
                            msg.TXStartRegister = start + registersFetched;                        
                            msg.ExpectsResponse = true;
                            msg.TXCommandEnum = DX80MH_ModbusMessage.Command.ReadHoldingRegisters;
                            msg.TXPayload16Bit = new List<ushort>() { Convert.ToUInt16(start + registersFetched), Convert.ToUInt16(fetchNow) };


                            qty -= fetchNow;
                            registersFetched += fetchNow;

                            msg.MessageFormat = PacketFormat.Binary;

                            msgs.Add(msg);
                        }

                        if (msgs.Count > 0)
                        {
                            if (progress != null)
                                progress.Report(msgs.Count);

                            // Progress is static on the message type, so it is shared by every
                            // exchange. It is set only for this exchange and cleared straight
                            // after.
                            DX80MH_ModbusMessage.Progress = progress;

                            //Bugfix for fast serial port latency - Sometimes I see FF FF on responses... It might just be the first response but 
                            //the second attempt at a temperature read gets it OK.  If we don't do the slow serial mod.  Modbus addess 250/251 only differs
                            //by 1 bit in the header.  A special latency transition was needed but we can't change the PScout's line latency and the application
                            //does not call any delay functions
                            if (_commsInterface.Connection == ConnectionType.Serial)
                            {
                                //Serial port comms interface must have this delay to operate normally
                                _commsInterface.LineSilence = 55;
                            }

                            _commsInterface.SynchronousTXRX(msgs, ct);

                            DX80MH_ModbusMessage.Progress = null; //Make sure!

                            if (msgs != null)
                            {
                                // When cancellation is requested, any replies that did arrive are
                                // discarded and the list stays empty.
                                if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
                                {
                                    if (msgs.Cast<ISynchronousComms>().Where(x => (x as ISynchronousComms).RXStatus != Errors.Success || (x as ISynchronousComms).TXStatus != Errors.Success).Count() == 0) //Any erred TXes or RXes shoudld trip this flag
                                    {
                                        //Fetch the payload back from each one
                                        int startPos = 3; //By default the original 3: address,FC code and count https://www.modbusdriver.com/modbus-protocol.html
                                        // Every fragment carries the same slid, so the first
                                        // message decides the header length for all replies. Plain
                                        // addresses use 3 header bytes (address, function code,
                                        // byte count). Master ping replies carry one extra header
                                        // byte and multihop-address replies carry two.
                                        if ((msgs.First() as DX80MH_ModbusMessage)!.Address == DX80MH_ModbusMessage.MasterPing)
                                        {
                                            startPos = 4;
                                        }
                                        if ((msgs.First() as DX80MH_ModbusMessage)!.Address == DX80MH_ModbusMessage.MHAddress)
                                        {
                                            startPos = 5;
                                        }

                                        //Basically join all the registers together into a list!
                                        foreach (ISynchronousComms msg in msgs)
                                        {
                                            // Each register is two bytes, high byte first. The
                                            // loop stops two bytes short of the end so the
                                            // trailing CRC is never read as data. For example,
                                            // reply bytes 0x12 0x34 at startPos become 0x1234.
                                            for (int reg = startPos; reg < (msg.RXMessageBin.Count - 2); reg += 2)
                                            {
                                                ret.Add((ushort)((msg.RXMessageBin[reg] << 8) | msg.RXMessageBin[reg+1]));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Write holding registers to modbus device
        /// </summary>
        /// <param name="slid">Network address</param>
        /// <param name="start">Register to begin reading from</param>
        /// <param name="values">Values to write</param>
        /// <param name="MHDeviceAddress">Either the ModbusID or MHID of the device</param>
        /// <param name="expectsResponse">True if response expected, false for acknowledge only.</param>
        /// <returns></returns>
        public bool Modbus_WriteRegisters(ushort slid, ushort start, List<ushort> values, ushort? MHDeviceAddress = null, bool expectsResponse = true, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // Stays false when values is empty (no messages are built), when the address is
            // rejected, or when cancellation is requested.
            bool ret = false;

            // Same 1-based to 0-based shift as in Modbus_ReadRegisters.
            if (start > 0)
                start--; //For some reason, register counting starts from 0 on these radios, but the pulled registers are normally quoted as starting with 1.

            //Check for broadcast messages
            if ((slid >= 1 && slid <= 247) || (slid == DX80MH_ModbusMessage.MasterPing || slid == DX80MH_ModbusMessage.MHAddress))
            {
                if (start >= 0 && start <= 0xFFFF)
                {
                    if (start + values.Count <= 0xFFFF)
                    {
                        List<ISynchronousComms> msgs = new List<ISynchronousComms>();
                        int registersFetched = 0;


                        // writeNow is capped at MaxRegsPerOp, and Take only returns what is left.
                        // With 45 values and a limit of 40, the first message carries 40 values
                        // and the second carries 5.
                        while (values.Count != registersFetched)
                        {
                            int writeNow = values.Count;
                            //Take Out a fragment
                            if (values.Count > MaxRegsPerOp)
                            {
                                writeNow = MaxRegsPerOp;
                            }


                            DX80MH_ModbusMessage msg = new DX80MH_ModbusMessage();

                            msg.Address = slid;  //Assume that the user can provide a valid address that is in the bounds of device's routing table
                            msg.DeviceAddress = MHDeviceAddress;
                            msg.TXRegisterCount = writeNow;
                            msg.TXStartRegister = start + registersFetched;
                            msg.ExpectsResponse = expectsResponse;
                            msg.TXCommandEnum = DX80MH_ModbusMessage.Command.WriteHoldingRegisters;

                            List<ushort> wr = values.Skip(registersFetched).Take(writeNow).ToList();
                            // The payload is start, count, byte count, then the values. For
                            // example, values {5, 6} at register 100 give {99, 2, 4, 5, 6}.
                            List<ushort> sendThis = new List<ushort>() { Convert.ToUInt16(start + registersFetched), Convert.ToUInt16(wr.Count), Convert.ToByte(wr.Count * 2) };
                            sendThis.AddRange(wr);
                            registersFetched += wr.Count();
                            msg.TXPayload16Bit = sendThis;

                            msg.TXPayload.RemoveAt(4); //Oh my gosh.... This byte has to go.  It is not in the actual user manual but firmware seems to return false 
                                                       //CRCs until this unverified byte is removed.  Replicated this issue on the prelim FW

                            msgs.Add(msg);

                        }
                        if (msgs.Count > 0)
                        {

                            if (progress != null)
                                progress.Report(msgs.Count);

                            //Bugfix for fast serial port latency - Sometimes I see FF FF on responses... It might just be the first response but 
                            //the second attempt at a temperature read gets it OK.  If we don't do the slow serial mod.  Modbus addess 250/251 only differs
                            //by 1 bit in the header.  A special latency transition was needed but we can't change the PScout's line latency and the application
                            //does not call any delay functions
                            if (_commsInterface.Connection == ConnectionType.Serial)
                            {
                                //Serial port comms interface must have this delay to operate normally
                                _commsInterface.LineSilence = 55;
                            }

                            DX80MH_ModbusMessage.Progress = progress;

                            _commsInterface.SynchronousTXRX(msgs, ct);

                            DX80MH_ModbusMessage.Progress = null; //Make sure!

                            if (msgs != null)
                            {
                
                                if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
                                {
                                    // 8 bytes is the length of a standard Modbus
                                    // write-multiple-registers reply: address, function code,
                                    // 2-byte start, 2-byte count and 2-byte CRC.
                                    ret = msgs.Cast<ISynchronousComms>().Where(x => (x as ISynchronousComms).RXStatus != Errors.Success || (x as ISynchronousComms).TXStatus != Errors.Success || (x as ISynchronousComms).RXMessageBin.Count != 8).Count() == 0; //Any erred TXes or RXes shoudld trip this flag
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Start full MAC frame delay. This call assumes that the radio was booted while in full MAC when AT+WM=1. By default it is in + mode where there is a smaller pause before MAC messages
        /// RF data frames are separated by
        /// </summary>
        /// <param name="slid">Modbus address of device</param>
        /// <param name="MHDeviceAddress">Multihop device address of the device in ModbusID (null) or MHID mode</param>
        /// <param name="ct"></param>
        /// <returns>Whether or not the message could be sent to the device. </returns>
        public bool StartFullMACWhen(ushort slid, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // FullMACWhen reflects only whether the write of 1 to 6329 succeeded.
            FullMACWhen = Modbus_WriteRegisters(slid, 6329, new List<ushort>() { 1 }, MHDeviceAddress, true, ct, progress);
            if (FullMACWhen)
            {
                CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Entered full MAC");
            }
            else
            {
                CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Failed full MAC");
            }
            return FullMACWhen;
        }

        /// <summary>
        /// Stop Full MAC frame delay. This call assumes that the radio was booted while in full MAC when AT+WM=1. By default it is in + mode where there is a smaller pause before MAC messages
        /// RF data frames are separated by.
        /// </summary>
        /// <param name="slid">Modbus address of device</param>
        /// <param name="MHDeviceAddress">Multihop device address of the device in ModbusID (null) or MHID mode</param>
        /// <returns></returns>
        public bool EndFullMACWhen(ushort slid, ushort? MHDeviceAddress = null)
        {
            // FullMACWhen stays true when the write of 0 fails, so the return value is the write
            // result.
            FullMACWhen = !Modbus_WriteRegisters(slid, 6329, new List<ushort>() { 0 }, MHDeviceAddress);
            if (!FullMACWhen)
            {
                CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " End full MAC on " + (MHDeviceAddress == null ? slid : MHDeviceAddress));
            }
            else
            {
                CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Failed end full MAC on " + (MHDeviceAddress == null ? slid : MHDeviceAddress));
            }
            return !FullMACWhen;
        }

        /// <summary>
        /// Read manufacturing information from the device
        /// </summary>
        /// <param name="slid">Modbus address of device</param>
        /// <param name="MHDeviceAddress">Multihop device address of the device in ModbusID (null) or MHID mode</param>
        /// <returns></returns>
        public ManufacturingInformation? GetManufacturingInformation(ushort slid, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            ManufacturingInformation ret = new ManufacturingInformation();

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read manufacturing information from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

            List<ushort>? registers = Modbus_ReadRegisters(slid, 4101, 23, MHDeviceAddress, ct, progress);
            if (registers != null)
            {
                if (registers.Count == 23)
                {
                    if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
                    { 
                        // Serial number comes from registers 0 to 3, with its first two characters
                        // dropped.
                        int offset = 4;

                        ret.SerialNumber = (MultihopUtilities.RegistersToString((registers.Take(offset).ToList())));
                        ret.SerialNumber = ret.SerialNumber.Remove(0, 2);

                        int gap = 6;
                        // Model number is read from registers 10 to 12, skipping 4 + 6.
                        int countsWithGap = offset + gap;
                        int nextCount = 3;
                        ret.ModelNumber = (MultihopUtilities.RegistersToString((registers.Skip(countsWithGap).Take(nextCount).ToList())));

                        // Production date is read from registers 20 to 22 (10 + 3 + 7 skipped),
                        // which ends exactly at the 23 registers read.
                        countsWithGap += nextCount + 7;
                        nextCount = 3;
                        ret.Productiondate = (MultihopUtilities.RegistersToString((registers.Skip(countsWithGap).Take(nextCount).ToList())));

                        return ret;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Read firmware information for MCU 1 (RF) and MCU 2 (LCD)
        /// </summary>
        /// <param name="slid">Modbus address slot 1-240 for normal device access, 241-247 Reserved, 250 for a master ping, 251 for a MH Address (1-65535) modbus access</param>
        /// <param name="MHDeviceAddress">Either the ModbusID or MHID of the device. Must only contain the EFDevice header in MHID mode or be 0 in Modbus mode</param>
        /// <param name="ct">Cancellation token for sending cancellation signals to a long transaction (typically serial)</param>
        /// <returns>Firmware information for MCU1 (RF) and MCU2 (LCD)</returns>
        public FirmwareInformation? GetFirmwareInformation(ushort slid, ushort? MHDeviceAddress = null, System.Threading.CancellationToken? ct = null, System.IProgress<int>? progress = null)
        {
            FirmwareInformation ret = new FirmwareInformation();

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read firmware information from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

            List<ushort>? registers = Modbus_ReadRegisters(slid, 4301, 20, MHDeviceAddress, ct, progress);

            if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
            {
                if (registers != null)
                {
                    if (registers.Count == 20)
                    {
                        char[] firmwareTrim = new char[1] { 'V' };
                        // Layout of the 20 registers. RF firmware PN is 0 to 2 and version 3 to 4.
                        // RF EEPROM PN is 5 to 7 and version 8 to 9. LCD firmware PN is 10 to 12
                        // and version 13 to 14. LCD EEPROM PN is 15 to 17 and version 18 to 19.
                        int offset = 3;
                        ret.RF_Firmware_PN = (MultihopUtilities.RegistersToString((registers.Take(offset).ToList())));

                        offset += 2;
                        ret.RF_Firmware_Version = MultihopUtilities.RegistersToString((registers.Skip(3).Take(2).ToList()));

                        if (ret.RF_Firmware_Version.Length > 0)
                        {
                            // A dot goes after the first character, so "123" becomes "1.23". Any
                            // trailing 'V' characters are then trimmed.
                            ret.RF_Firmware_Version = ret.RF_Firmware_Version.Insert(1, ".");
                        }
                        else
                            ret.RF_Firmware_Version = "";
                        ret.RF_Firmware_Version = ret.RF_Firmware_Version.TrimEnd(firmwareTrim);

                        ret.RF_EEPROM_PN = (MultihopUtilities.RegistersToString((registers.Skip(offset).Take(3).ToList())));

                        offset += 3;
                        ret.RF_EEPROM_Version = MultihopUtilities.RegistersToString((registers.Skip(offset).Take(2).ToList()));
                        if (ret.RF_EEPROM_Version.Length > 0)
                        {
                            ret.RF_EEPROM_Version = ret.RF_EEPROM_Version.Insert(1, ".");
                        }
                        else
                            ret.RF_EEPROM_Version = "";

                        ret.RF_EEPROM_Version = ret.RF_EEPROM_Version.TrimEnd(firmwareTrim);

                        // offset is 10 here, the start of the LCD firmware part number.
                        offset += 2;

                        ret.LCD_Firmware_PN = (MultihopUtilities.RegistersToString((registers.Skip(offset).Take(3).ToList())));
                        offset += 3;
                        ret.LCD_Firmware_Version = MultihopUtilities.RegistersToString((registers.Skip(offset).Take(2).ToList()));
                        if (ret.LCD_Firmware_Version.Length > 0)
                        {
                            ret.LCD_Firmware_Version = ret.LCD_Firmware_Version.Insert(1, ".");
                        }
                        else
                            ret.LCD_Firmware_Version = "";

                        ret.LCD_Firmware_Version = ret.LCD_Firmware_Version.TrimEnd(firmwareTrim);

                        offset += 2;
                        ret.LCD_EEPROM_PN = (MultihopUtilities.RegistersToString((registers.Skip(offset).Take(3).ToList())));
                        offset += 3;
                        ret.LCD_EEPROM_Version = MultihopUtilities.RegistersToString((registers.Skip(offset).Take(2).ToList()));
                        if (ret.LCD_EEPROM_Version.Length > 0)
                        {
                            ret.LCD_EEPROM_Version = ret.LCD_EEPROM_Version.Insert(1, ".");
                        }
                        else
                            ret.LCD_EEPROM_Version = "";
                        ret.LCD_EEPROM_Version = ret.LCD_EEPROM_Version.TrimEnd(firmwareTrim);

                        return ret;
                    }
                }
            }
            return null;


        }

        /// <summary>
        /// Initialize device to defaults.
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="reset"></param>
        public bool InitializeDevice(ushort slid, Radio.ResetParameters reset, ushort? MHDeviceAddress = null, System.Threading.CancellationToken? ct = null)
        {
            bool ret = false;
            // ResetParameters.None sends nothing and returns false.
            if (reset != Radio.ResetParameters.None)
            {
                CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Default the following " + reset.ToString() + " device " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

                // The first register always requests initialization and the other three follow the
                // flags. For example, DefaultIOConfig | InitFromSerial writes {1, 1, 0, 1} at
                // 4151.
                List<ushort> reg = new List<ushort>() { 1, 0, 0, 0 }; //Controls whether to request initialization, whether or not to apply factory defaults, whether or not to initialize from serial port

                //Auto load config
                reg[1] = reset.HasFlag(Radio.ResetParameters.DefaultIOConfig) ? (ushort)1 : (ushort)0; //Reset IO config
                reg[2] = reset.HasFlag(Radio.ResetParameters.DefaultSystemParams) ? (ushort)1 : (ushort)0; // Reset System params
                reg[3] = reset.HasFlag(Radio.ResetParameters.InitFromSerial) ? (ushort)1 : (ushort)0; //Reset options from serial port HW pins 

                ret = Modbus_WriteRegisters(slid, 4151, reg, MHDeviceAddress, true, ct);
            }

            return ret;
        }

        #region IDisposable members and methods
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool DisposeOfComms { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The comms object is only disposed when ownership was handed over at construction.
            // Any exception from its Dispose is swallowed.
            if (disposing && DisposeOfComms)
            {
                if (_commsInterface is IDisposable)
                {
                    //DO;  True means we provide the instance to the device and we can get it out at the end and we are expected to dispose of it.
                    //DONT: False means it it maintained by the application once we're done
                    try
                    {
                        (_commsInterface as IDisposable)!.Dispose();
                    }
                    catch
                    {
                        ; //Yeah just move on
                    }
                }
            }
        }
        #endregion

        #region Multihop Read  and Write methods

        /// <summary>
        /// Get DXM version in data frames to determine presence of a multihop radio
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        private Version DXM_GetVersion(CancellationToken? ct = null)
        {
            // Stays 0.0.0 when no valid reply arrives, which is below any firmware threshold.
            Version ret = new Version("0.0.0");

            List<ISynchronousComms> sc = new List<ISynchronousComms>();
            DXMMessage msg = new DXMMessage();

            msg.TXCommandEnum = DXMMessage.APICommand.Comms_Get_FW_Version;
            sc.Add(msg);

            _commsInterface.SynchronousTXRX(sc, ct);

            //Get any response from anything as proof of presence
            if (sc != null)
            {
                if (sc.Count >= 1)
                {
                    if (sc[0].TXStatus == Errors.Success && sc[0].RXStatus == Errors.Success)
                    {
                        if (msg.RXPayload != null)
                        {
                            if (msg.RXPayload.Count >= 1)
                            { 
                                if (!String.IsNullOrEmpty(msg.RXPayload[0]))
                                {
                                    string verstr = msg.RXPayload[0]; //Trim off the v

                                    // A leading 'v' or 'V' is dropped so "v1.2.3" parses as 1.2.3.
                                    if (verstr.First() == 'v' || verstr.First() == 'V')
                                    {
                                        verstr = new string(verstr.Skip(1).ToArray());
                                    }

                                    if (!Version.TryParse(verstr, out ret))
                                        ret = new Version("0.0.0");
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Get the DXMs radio type.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        private DXMMessage.RFType DXM_GetInternalRadioType(CancellationToken? ct = null)
        {
            DXMMessage.RFType ret = DXMMessage.RFType.None;

            List<ISynchronousComms> sc = new List<ISynchronousComms>();
            DXMMessage msg = new DXMMessage();

            msg.TXCommandEnum = DXMMessage.APICommand.ModuleType;
            sc.Add(msg);

            uint radioType = 0;

            _commsInterface.SynchronousTXRX(sc, ct);

            if (sc != null)
            {
                if (sc.Count >= 1)
                {
                    if (sc[0].TXStatus == Errors.Success && sc[0].RXStatus == Errors.Success)
                    {
                        if (msg.RXPayload != null)
                        {
                            if (msg.RXPayload.Count >= 1)
                            {
                                if (UInt32.TryParse(msg.RXPayload[0], out radioType))
                                {
                                    // Values above 2 are masked to their low two bits and then
                                    // clamped to 2, so the cast only ever sees 0, 1 or 2. For
                                    // example, 0x80000001 becomes 1 and 3 becomes 2. A failed
                                    // parse leaves 0.
                                    if (radioType > 2) //Removes the 0x80000 flags - The below cast is dangerous otherwise
                                    {
                                        const uint bitMask = 0x03;
                                        radioType &= bitMask;

                                        if (radioType > 2)
                                            radioType = 2;
                                    }
                                }
                                ret = (DXMMessage.RFType)radioType; //Dangerous
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Reboot device maintenance mode needs to be sent complete commands to exit (rw always has at least one).  Use this if the device is returning cached values from an OTA link ride through
        /// or the device itself needs to exit maintenance mode in order to return an accurate response to a request to enter/exit maintenance mode.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        private bool DXM_RebootDevice(CancellationToken? ct = null)
        {
         
            List<ISynchronousComms> sc = new List<ISynchronousComms>();

            DXMMessage msg = new DXMMessage();
            msg.TXCommandEnum = DXMMessage.APICommand.Local_Send_Boot_Command;
            // No reply is expected, so success is judged on the transmit status alone.
            msg.ExpectsResponse = false; //Don't wait, we just need this message to send it won't be received.
            sc.Add(msg);

            _commsInterface.SynchronousTXRX(sc, ct);

            bool ret = (sc != null && sc.Count >= 1 ? sc[0].TXStatus == Errors.Success : false);

            if (ret)
            {
                CommsBuffer.Add("Device rebooted");
                return ret;
            }

            CommsBuffer.Add("Device failed reboot");

            return ret;
        }



        /// <summary>
        /// Fetch Internal DXM ISM SLID.  Must only be used in a service menu with heavy warning - Modifies maintenance state of DXM API.
        /// 
        /// Value returned is normally required to replace the MH destination of a external Multihop devices.  It is NOT the DXMs Modbus ID!
        /// </summary>
        /// <param name="ct"></param>
        public int DXM_GetRFSlid(CancellationToken? ct = null, System.IProgress<int>? progress = null)
        {
            int ret = -1;

            // Three steps: firmware version, radio type and the SLID read.
            if (progress != null)
                progress.Report(3);

            //Un-Set persistence storage if not set.
            bool persistentTemp = _commsInterface.PersistentComms;
            // DXMHasInternalMHRadio forces persistent comms on. The setting saved just above is
            // restored before returning.
            if (DXMHasInternalMHRadio(ct, progress))
            {
                List<ISynchronousComms> sc = new List<ISynchronousComms>();
                DXMMessage msg = new DXMMessage();
                msg.TXCommandEnum = DXMMessage.APICommand.GetSLID;
                sc.Add(msg);

                _commsInterface.SynchronousTXRX(sc, ct);

                if (sc != null)
                {
                    if (sc.Count >= 1)
                    {
                        if (sc[0].TXStatus == Errors.Success && sc[0].RXStatus == Errors.Success)
                        {
                            if (msg.RXPayload != null)
                            {
                                if (msg.RXPayload.Count >= 1)
                                {
                                    if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
                                    {
                                        // Anything outside 0 to 65535, or anything that does not
                                        // parse, gives -1.
                                        if (!int.TryParse(msg.RXPayload[0], out ret) || ret < 0 || ret > 65535)
                                        {
                                            ret = -1; 
                                            CommsBuffer.Add("Failed to ISM SLID");
                                        }
                                        else
                                        {
                                            // A reply of 65535 is reported as 1.
                                            if (ret == 65535) { ret = 1; }
                                            CommsBuffer.Add("Read DXM ISM SLID " + ret.ToString()); 
                                        }                                                                   
                                    }
                                }
                            }
                        }
                    }
                }
                if (progress != null)
                    progress.Report(1);
            }
            else
            {
                if (progress != null)
                    progress.Report(3);
            }
            _commsInterface.PersistentComms = persistentTemp;

            return ret;
        }

        /// <summary>
        /// Change and save the DXM __internal__ ISM SLID to the provided value.
        /// </summary>
        /// <param name="slid"></param>
        public bool DXM_SetRFSlid(ushort slid, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool ret = false;

            // Four steps: firmware version, radio type, the set command and the reboot.
            if (progress != null)
                progress.Report(4);

            //Un-Set persistence storage if not set.
            bool persistentTemp = _commsInterface.PersistentComms;

            if (DXMHasInternalMHRadio(ct, progress))
            {
                List<ISynchronousComms> sc = new List<ISynchronousComms>();

                //Change SLID to value
                DXMMessage msg = new DXMMessage();
                msg.TXCommandEnum = DXMMessage.APICommand.SetSLID;
                msg.TXPayload.Add(slid.ToString());
                sc.Add(msg);

                _commsInterface.SynchronousTXRX(sc, ct);

                ret = sc != null && sc.Count >= 1 ? sc[0].TXStatus == Errors.Success && sc[0].RXStatus == Errors.Success && (ct != null ? !((CancellationToken)ct).IsCancellationRequested : true) : false; //Explicitly false if null

                if (progress != null)
                    progress.Report(1);

                // Reboots only after a set confirmed in both directions. The reboot result does
                // not change the return value.
                if (ret)
                {
                    DXM_RebootDevice(ct);
                }

                if (progress != null)
                    progress.Report(1);
            }
            else
            {
                if (progress != null)
                    progress.Report(4);
            }

            _commsInterface.PersistentComms = persistentTemp;

            return ret;
        }

        /// <summary>
        /// Determine whether the DXM has an internal radio.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="progress"></param>
        /// <returns>True if the DXM has a known good multihop radio attached, false otherwise.</returns>
        private bool DXMHasInternalMHRadio(CancellationToken? ct = null, System.IProgress<int>? progress = null )
        {
            bool ret = false;

            // Left on after this call; callers restore the saved value themselves.
            if (_commsInterface.PersistentComms == false)
            {
                _commsInterface.PersistentComms = true; //Do it.  Comms port will still return to original state afterwards
            }
            // Version parses each part as an integer, so "0.03.65" equals 0.3.65. Any firmware
            // below that is rejected.
            Version fwcheck = new Version("0.03.65");

            Version got = DXM_GetVersion(ct);
            if (progress != null)
                progress.Report(1);

            if (got < fwcheck && !(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
            {
                if (ct != null ? !((CancellationToken)ct).IsCancellationRequested : false)
                    CommsBuffer.Add("DXM firmware version " + fwcheck.ToString() + " or greater required. Read version " + got.ToString());
                else
                    CommsBuffer.Add("Cancelled"); 

                if (progress != null)
                    progress.Report(2);
            }
            else
            {
                CommsBuffer.Add("DXM firmware version " + got.ToString());
                DXMMessage.RFType rftype = DXM_GetInternalRadioType(ct);

                if (progress != null)
                    progress.Report(1);


                if (rftype != DXMMessage.RFType.Multihop && !(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
                {
                    if (ct != null ? !((CancellationToken)ct).IsCancellationRequested : false)
                        CommsBuffer.Add("DXM ISM radio must be Multihop. DXM reports " + rftype.ToString("g"));
                    else
                        CommsBuffer.Add("Cancelled"); 

                    if (progress != null)
                        progress.Report(1);
                }
                else
                    ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Master addresses are always predicated by a 0x90 and then the ISM SLID (0x71 = 65409)
        /// If the ISM SLID behind the 0x90 is 1, then the radio has not been configured yet.
        /// </summary>
        /// <param name="masterPingAddress">Modbus address of ping device</param>
        /// <param name="ct"></param>
        /// <param name="progress"></param>
        /// <returns>A tuple with the following values:
        /// First: Multihop ID of a systems master radio, assuming it was just powered on and did not hear any Parent pings with ISM SLIDs (failure and commissioning case (First is Zero))
        /// Second: ISM SLID of a systems master radio, assuming it was just powered on and did not hear any Parent pings with ISM SLIDs (failure and commissioning case (Second is Zero))</returns>
        public Tuple<ushort?, ushort?> GetMasterAddress(ushort masterPingAddress = 0, System.Threading.CancellationToken? ct = null, System.IProgress<int>? progress = null)
        {
            ushort? returnOverrideDevice = null;
            ushort? returnSLID = null;

            // Out-of-range ping addresses fall back to 0.
            if (masterPingAddress < DX80MH_ModbusMessage.Min_MasterPingAddress || masterPingAddress > DX80MH_ModbusMessage.Max_MasterPingAddress)
            {
                masterPingAddress = 0;
            }


            if (progress != null)
                progress.Report(2);

            CommsBuffer.Add("Reading MHID and SLID override from masterping " + masterPingAddress);

            // The SLID comes from 6401 and the override from 6804, both through the master ping
            // address.
            List<ushort>? registers = Modbus_ReadRegisters(slid: DX80MH_ModbusMessage.MasterPing, 6401, 1, masterPingAddress, ct);

            if (progress != null)
                progress.Report(1);

            List<ushort>? overrides = Modbus_ReadRegisters(slid: DX80MH_ModbusMessage.MasterPing, 6804, 5, masterPingAddress, ct);

            if (progress != null)
                progress.Report(1);

            if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
            {
                if (registers != null && registers.Count == 1 && overrides != null && overrides.Count == 5)
                {
                    returnSLID = registers.First();

                    // The first override register wins if it is non-zero; otherwise the fifth is
                    // used. Both results stay null on failure or cancellation.
                    if (overrides.First() != 0)
                        returnOverrideDevice = overrides.First();
                    else
                        returnOverrideDevice = overrides.Last();
                }
            }
            return new Tuple<ushort?, ushort?>(returnOverrideDevice, returnSLID);
        }

        /// <summary>
        /// Get the ModbusID on the other end of a multihop connection
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="MHDeviceAddress"></param>
        /// <returns></returns>
        public ushort GetModbusID(ushort slid, ushort? MHDeviceAddress, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            ushort ret = 0;

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read SLID override from MHID " + MHDeviceAddress.GetValueOrDefault());

            List<ushort>? registers = Modbus_ReadRegisters(slid, 6804, 5, MHDeviceAddress, ct, progress);

            if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
            {
                if (registers != null)
                {
                    if (registers.Count == 5)
                    {
                        ret = registers.First();

                        // Same override rule as GetMasterAddress. Returns 0 when both registers
                        // are 0 or the read fails.
                        if (ret == 0)
                            ret = registers.Last();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Get the MHID of a device.  
        /// Each radio always adds it's MHID when it hears a master address request on it's own modbus slid (Master Modbus is FF)
        /// When a device is the repeater (mobile radio), repeater down request will force a Master Modbus address request.  Do that first!
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="ct"></param>
        /// <returns>MHID</returns>
        public ushort? GetDeviceAddress(ushort slid, CancellationToken? ct = null)
        { 
            ushort? ret = null;

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read MHID from SLID " + slid);

            // Read with no multihop address. A failed read gives an empty list, so the result is
            // null.
            List<ushort>? registers = Modbus_ReadRegisters(slid, 6401, 1, null, ct);

            if (registers != null)
            {
                if (registers.Count >= 1)
                {
                    ret = registers.First();
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the Modbus ID offset and target for an accessed device's routing table.
        /// You can also use this to view all of the routers behind the radio you are accessing this on.
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="MHDeviceAddress"></param>
        /// <param name="progress"></param>
        /// <returns>A dictionary of MHID (first) and List of Modbus IDs (second)</returns>
        public Dictionary<ushort, List<ushort>> GetAllMHIDToModbusID(ushort slid, ushort? MHDeviceAddress, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            Dictionary<ushort, List<ushort>> ret = new Dictionary<ushort, List<ushort>>();

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read modbus offset and number of devices in system from " + MHDeviceAddress.GetValueOrDefault());

            List<ushort>? registers = Modbus_ReadRegisters(slid, 6502, 2, MHDeviceAddress, ct);

            if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
            {
                if (registers != null)
                {

                    if (registers.Count == 2)
                    {
                        // A start index or count of 0 means there is no table, and the result
                        // stays empty.
                        if (registers[0] != 0 && registers[1] != 0)
                        {
                            int startInd = registers[0];
                            int count = registers[1];

                            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read server destinations from " + MHDeviceAddress.GetValueOrDefault());

                            List<ushort>? mhids = Modbus_ReadRegisters(slid, 6504, count, MHDeviceAddress, ct, progress);
                            if(mhids != null)
                            {
                                if (mhids.Count == count)
                                {
                                    // Each table position maps to Modbus ID start + position, and
                                    // 0xFFFF entries are skipped. For example, start 10 with {5,
                                    // 0xFFFF, 5, 7} gives 5→[10, 12] and 7→[13].
                                    foreach (ushort mhid in mhids.Where(x => x != 0xFFFF).Distinct())
                                    {
                                        List<ushort> modbuses = new List<ushort>();
                                        for (int roa = 0; roa < mhids.Count; roa++)
                                        {
                                            if (mhids[roa] == mhid)
                                                modbuses.Add((ushort)(startInd + roa));
                                        }

                                        ret.Add(mhid, modbuses);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Get the radio role from a device
        /// Overflow behavior on the radio returns other repeaters and masters?  Repeaters are the first entry though!
        /// </summary>
        /// <param name="slid"></param>
        public Radio.RadioRole GetRole(ushort slid, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            Radio.RadioRole ret = Radio.RadioRole.None;

            if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
            {
                CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read radio role from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

                ret = Radio.RadioRole.Slave;
                List<ushort>? registers = Modbus_ReadRegisters(slid, 6001, 4, MHDeviceAddress, ct, progress);
                if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
                { 
                    if (registers != null && registers.Count == 4)
                    {
                        // Master is checked before repeater, so a 1 in the first register wins.
                        // Anything else read successfully is Slave; failure or cancel is None.
                        if (registers.First() == 1)
                        {
                            ret = Radio.RadioRole.Master;
                        }
                        else if (registers.Last() == 1)
                        {
                            ret = Radio.RadioRole.Repeater;
                        }
                    }
                    else
                        ret = Radio.RadioRole.None;
                }
                else
                    ret = Radio.RadioRole.None;
            }

            return ret;
        }


        /// <summary>
        /// Read parent address from radio
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="MHDeviceAddress"></param>
        /// <param name="ct"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public ushort? GetParentMultihopAddress(ushort slid, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            ushort? parent = null;

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read parent multihop address from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

            List<ushort>? registers = Modbus_ReadRegisters(slid, 6402, 1, MHDeviceAddress, ct, progress);
            if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
            {
                if (registers != null && registers.Count == 1)
                {
                    parent = registers.First();
                }
            }


            return parent;
        }

        /// <summary>
        /// Get routing table.  All of the routing tables between the two radios to directly communicate in the network are listed.
        /// I believe that just the master and repeater or a self-connected repeater are the only valid end points.
        /// </summary>
        /// <param name="slid"></param>
        /// <param name="MHDeviceAddress"></param>
        /// <param name="ct"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public List<ushort> GetRoutingTable(ushort slid, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<ushort> entries = new List<ushort>();

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read number of devices from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

            List<ushort>? registers = Modbus_ReadRegisters(slid, 7001, 1, MHDeviceAddress, ct);

            if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
            {
                if (registers != null)
                {
                    if (registers.Count == 1)
                    {
                        // A count of 0 skips the second read and returns an empty list.
                        if (registers.First() != 0)
                        {
                            ushort numberFetch = registers.First();

                            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read routing table from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

                            registers = Modbus_ReadRegisters(slid, 7002, numberFetch, MHDeviceAddress, ct, progress);

                            if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
                            { 
                                if (registers != null)
                                {
                                    if (registers.Count == numberFetch)
                                    {
                                        entries.AddRange(registers);
                                        // Zero entries are dropped, so the list can be shorter
                                        // than the count read.
                                        entries.RemoveAll(x => (x == 0));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return entries;
        }

        /// <summary>
        /// ACTION: Stop site survey device
        /// </summary>
        /// <param name="slid"></param>
        public bool StopSiteSurvey(ushort slid, ushort? MHDeviceAddress = null, IProgress<int>? progress = null)
        {
            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Stop site survey device " + (MHDeviceAddress == null ? slid : MHDeviceAddress));
            // Same control register that StartSiteSurvey writes 1 to.
            return Modbus_WriteRegisters(slid, 6451, new List<ushort>() { 0 }, MHDeviceAddress);
        }

        /// <summary>
        /// ACTION: Start a site survey device
        /// </summary>
        /// <param name="slid"></param>
        /// <returns>Whether or not the request succeeded</returns>
        public bool StartSiteSurvey(ushort slid, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool ok = false;

            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Start site survey device " + (MHDeviceAddress == null ? slid : MHDeviceAddress));
            ok = Modbus_WriteRegisters(slid, 6451, new List<ushort>() { 1 }, MHDeviceAddress, true, ct, progress);


            return ok;
        }

        /// <summary>
        /// ACTION: Clear site survey data
        /// </summary>
        /// <param name="slid"></param>
        /// <returns>Whether or not request succeeded</returns>
        public bool ClearSiteSurveyResults(ushort slid, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Clear site survey data from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));
            // The first of the five zeros lands on the start/stop register, so clearing also
            // writes the stop value.
            return Modbus_WriteRegisters(slid, 6451, new List<ushort>() { 0, 0, 0, 0, 0 }, MHDeviceAddress, true, ct, progress);
        }

        /// <summary>
        /// READ and CACHE: Site survey results
        /// </summary>
        /// <param name="slid"></param>
        public SiteSurveyData GetSiteSurveyData(ushort slid, ushort? MHDeviceAddress = null, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            SiteSurveyData ssred = new SiteSurveyData();

            List<ushort>? registers = Modbus_ReadRegisters(slid, 6451, 5, MHDeviceAddress, ct, progress);
            if (!(ct != null ? ((CancellationToken)ct).IsCancellationRequested : false)) //Explicitly false if null
            { 
                if (registers != null && registers.Count == 5)
                {
                    CommsBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " Read site survey data from " + (MHDeviceAddress == null ? slid : MHDeviceAddress));

                    // registers[0] is the start/stop register, so the counts start at index 1.
                    ssred.Green = registers[1];
                    ssred.Yellow = registers[2];
                    ssred.Red = registers[3];
                    ssred.Misses = registers[4];

                    // All-zero counts are treated as no data read, even when the read succeeded.
                    ssred.ReadFromRadio = registers[1] != 0 || registers[2] != 0 || registers[3] != 0 || registers[4] != 0;
                }
            }

            return ssred;
        }

        #endregion
    }
}
