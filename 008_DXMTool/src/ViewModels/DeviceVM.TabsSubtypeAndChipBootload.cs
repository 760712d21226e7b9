/*
 * View-model logic for one device: main-tab stepping, model subtype selection, loading stock
 * configuration files, reprogramming a chip through its bootloader, and the local-register and LCD
 * display lists. Choosing a subtype scans that subtype's stock-configuration folder, preselects
 * the first entry, and committing an entry loads its XML into the shared ConfigFile. Reprogramming
 * goes in order: load the bootloader definitions, read the chip ID to pick
 * CurrentBootloaderDefinition, then parse, split, write and read back the hex image. Every write
 * and read helper takes its block size, address range and firmware size from that static
 * definition. The register lists are rebuilt from BaseVM.ConfigFile each time they are read.
 */
using CommsLibNetX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Bootloader;
using static CommsLibNetX.Comms;
using DXMXML;
using static DXMXML.FirmwareNotification;
using EnumsNET;
using IntelHex;
using Protocols;

namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {
        #region Main Window Tabs Management

        /// <summary>
        /// Can be invoked w/o expectedCurrentTab parameter to just incriment the tab.
        /// If expectedCurrentTab is passed, it will only increment if the current tab matches the expectation.
        /// This is somewhat convoluted, but all of the proper places are calling this with no parameter.
        /// </summary>
        public void NextTab(Object? expectedCurrentTab = null)
        {
            try
            {
                // With a parameter, the tab moves only when the current index equals it after
                // Convert.ToInt32. A boxed int or a numeric string both work: on tab 0, NextTab(0)
                // moves to 1 and NextTab(2) does nothing.
                if (expectedCurrentTab != null)
                {
                    if (MainTabIndex == System.Convert.ToInt32(expectedCurrentTab))
                    {
                        MainTabIndex++;
                    }
                }
                else
                {
                    MainTabIndex++;
                }
            }
            catch
            {
                // Any conversion failure, such as a non-numeric string, is swallowed and the index
                // stays unchanged.
                ;
            }
        }

        public ICommand? PreviousTabCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Mirrors NextTab but steps back. The parameter has no default, yet a null argument still
        /// decrements unconditionally.
        /// </summary>
        protected void PreviousTab(Object expectedCurrentTab)
        {
            try
            {
                if (expectedCurrentTab != null)
                {
                    if (MainTabIndex == System.Convert.ToInt32(expectedCurrentTab))
                    {
                        MainTabIndex--;
                    }
                }
                else
                {
                    MainTabIndex--;
                }
            }
            catch
            {
                ;
            }
        }

        #endregion

        #region DXM Selection Page

        private void SetupDXMSubtype()
        {
            SetActiveStockConfigurationCmd = new ActionCommand(SetActiveStockConfiguration);
            // The default-subtype folder scan runs only while stockFileSetupComplete is false, so
            // later setup calls skip it.
            if (!stockFileSetupComplete)
            {
                StockConfigurationOptionsBySubtype(DXMSubtypeOption.DXMR50_LB_2M_2P);
                stockFileSetupComplete = true;
            }
        }

        /// <summary>
        /// The setter persists the choice, rebuilds the option list from disk (which preselects its
        /// first entry), clears the committed configuration, and retags the loaded file's device
        /// type, in that order.
        /// </summary>
        public DXMSubtypeOption DXMSubtype
        {
            get => _dxmSubtype!;
            set
            {
                _dxmSubtype = value;
                Properties.Settings.Default.LastDXMSubtype = System.Convert.ToInt32(value);
                // Settings are written on every assignment, not only at shutdown.
                Properties.Settings.Default.Save();

                // The ?? guard keeps a list flowing into the StockConfigurationOptions setter,
                // which reads value.Count.
                StockConfigurationOptions = StockConfigurationOptionsBySubtype(_dxmSubtype) ?? new();
                // Assigning null goes through the ActiveStockConfiguration setter, which loads
                // nothing for null and only raises a notification.
                ActiveStockConfiguration = null;

                if (ConfigFile != null)
                {
                    // The current type is passed as the fallback, so None or an unmapped subtype
                    // leaves the file's device type as it was.
                    ConfigFile.CurrentDeviceType = CurrentDeviceTypeFromSubtype(value, ConfigFile.CurrentDeviceType);
                }

                NotifyPropertyChanged();
                // The header text is derived from DXMSubtype, so it must be re-read whenever the
                // subtype changes.
                NotifyPropertyChanged("ApplicationStateHeaderText");
                return;
            }
        }

        /// <summary>
        /// Maps each subtype group to its prefix: three groups map to three prefixes, with several
        /// subtypes sharing each one.
        /// </summary>
        public DXMPrefix CurrentDeviceTypeFromSubtype(DXMSubtypeOption subtype, DXMPrefix? currentType = null)
        {
            if (subtype != DXMSubtypeOption.None)
            {
                switch (subtype)
                {
                    case DXMSubtypeOption.DXMR50_LB_2PA_PU:
                    case DXMSubtypeOption.DXMR50_LB_2PA_PI:
                    case DXMSubtypeOption.DXMR50_LB_2PA_2P:
                    case DXMSubtypeOption.DXMR50_LORRIRIA:
                        return DXMPrefix.DXMR50;
                    case DXMSubtypeOption.DXMR50_LB_MPA_PU:
                    case DXMSubtypeOption.DXMR50_LB_MPA_PI:
                    case DXMSubtypeOption.DXMR50_LB_MPA_2P:
                        return DXMPrefix.DXMR50_1M;
                    case DXMSubtypeOption.DXMR50_LB_2M_PU:
                    case DXMSubtypeOption.DXMR50_LB_2M_PI:
                    case DXMSubtypeOption.DXMR50_LB_2M_2P:
                        return DXMPrefix.DXMR50_2M;
                }

            }

            // Unmapped subtypes and None return currentType, or DXMPrefix.Unknown when none is given.
            return currentType ?? DXMPrefix.Unknown;
        }

        public string ApplicationStateHeaderText
        {
            get
            {
                string msg = "";
                // With no model chosen the header is an empty string; otherwise it uses the enum's
                // Description text through EnumsNET.
                if (DXMSubtype != DXMSubtypeOption.None)
                {
                    msg += "Selected Model:  " + DXMSubtype.AsString(EnumsNET.EnumFormat.Description);
                }

                return msg;
            }
        }

        /// <summary>
        /// Each subtype has its own folder, named from the enum's ToString() under the resources
        /// root. A missing folder yields an empty list, so the result is never null here despite
        /// the nullable return type.
        /// </summary>
        public static List<StockConfiguration>? StockConfigurationOptionsBySubtype(DXMSubtypeOption _dxmSubtype)
        {
            List<StockConfiguration> options = new();
            var searchPath = ApplicationResourcesRootPath + "StockConfigurationFiles\\" + _dxmSubtype.ToString() + "\\";

            var files = Directory.Exists(searchPath) ? Directory.GetFiles(searchPath) : Array.Empty<string>();

            foreach (var path in files)
            {
                try
                {
                    // The notes are split at the first line break only, into at most two parts.
                    // Listing "\r\n" before "\n" makes a CRLF break be consumed whole, so no
                    // carriage return is left on the first line.
                    var splits = StaticUtilities.ReadConfigFileNotes(path).Split(new[] { "\r\n", "\n" }, 2 /*max splits*/, StringSplitOptions.None);
                    // Notes "Pump\nTwo tanks" give name "Pump" and description "Two tanks". Notes
                    // "Basic" give name "No name found" and description "Basic". Empty notes give
                    // both fallback texts.
                    string firstLine = splits.Length == 2 && !string.IsNullOrEmpty(splits[0]) ? splits[0] : "No name found";
                    string secondLine = splits.Length == 2 && !string.IsNullOrWhiteSpace(splits[1]) ? splits[1] : (splits.Length == 1 && !string.IsNullOrWhiteSpace(splits[0]) ? splits[0] : "No description found");

                    options.Add(new StockConfiguration(_dxmSubtype, firstLine, secondLine, path));
                }
                catch { }
            }

            return options;
        }


        public List<StockConfiguration> StockConfigurationOptions
        {
            get => _stockConfigurationOptions!;
            set
            {
                _stockConfigurationOptions = value;
                // The first option is preselected, or null when the folder was empty, before the
                // list change is announced.
                SelectedStockConfiguration = value.Count > 0 ? value[0] : null;
                NotifyPropertyChanged(); // triggers update
            }
        }

        public StockConfiguration? SelectedStockConfiguration
        {
            get => _selectedStockConfiguration!;
            set
            {
                _selectedStockConfiguration = value;
                NotifyPropertyChanged();
                // The dotted path is raised too, so bindings on the nested description refresh
                // along with the selection.
                NotifyPropertyChanged("SelectedStockConfiguration.ConfigDescription");
                NotifyPropertyChanged("ApplicationStateHeaderText");
            }
        }

        public ICommand? SetActiveStockConfigurationCmd
        {
            get;
            private set;
        }

        /// <summary>
        /// Only this command commits the highlighted entry. Changing the selection alone loads
        /// nothing.
        /// </summary>
        private void SetActiveStockConfiguration()
        {
            ActiveStockConfiguration = SelectedStockConfiguration;
        }

        public StockConfiguration? ActiveStockConfiguration
        {
            get => _activeStockConfiguration;
            set
            {
                // The field is stored before loading, so it holds the value even when the load is
                // skipped.
                _activeStockConfiguration = value;
                if (BaseVM.CurrentDeviceVM != null)
                {
                    if (ConfigFile != null && value != null)
                    {
                        // The XML load and register refresh run only when a current device VM, a
                        // config file and a non-null value all exist. Progress messages are
                        // appended to the application log.
                        LoadXMLHandleDeprecation(value.ConfigFilePath, out string XmlFilename, new Progress<string>(x => ApplicationLog.Add(x)));
                        ConfigFile.UpdateDataStoresBasedOnRegisters();
                        // This advances only when the user is still on tab 0, so loading while on
                        // another tab leaves that tab showing.
                        NextTab(0);
                    }
                }
                NotifyPropertyChanged();
            }
        }

        #endregion

        #region Reprogramming

        /// <summary>
        /// The definition is shared by every DeviceVM. The signature read sets it, and the hex
        /// parse, block split and read/write helpers all read their sizes and addresses from it.
        /// </summary>
        public static BootLoaderInformation? CurrentBootloaderDefinition
        {
            get => _currentBootloaderDefinition;
            set
            {
                _currentBootloaderDefinition = value;
                BaseVM.NotifyStaticPropertyChanged("CurrentBootloaderDefinition"); // this property is static, unlike others this must be written differently
            }
        }

        private void SetupNonDXMComms()
        {
            if (_bootLoaderFile == null)
            {
                // The definitions file is parsed once and reused. This must run before the
                // signature read, which indexes _bootLoaderFile.BootLoaders.
                _bootLoaderFile = new XMLToBootLoaders(ApplicationResourcesRootPath + "Bootloader\\Bootloader_Definitions.xml");
            }
        }

        public void UpdateBootloaderCommsSettings()
        {
            return;
        }

        /*
* Footnote for stuff i wrote under here:
* According to the protocol the device should stay in boot mode after a reset.
* Unfortunately hardware is not (and software did not at the time) specified to do that
* So to get around this, during the single-shot programming we will attempt to put it
* into boot mode ourselves, so there is no need to wait for anything by the user before hitting
* apply to turn a device on, even one with a non-resetting bootloader.
* Having the hardware / software naturally conform to this should just provide a slightly better
* user experience. In which case all this should likely be what is used.
*/

        /// <summary>
        /// Placeholder function, must be implemented per protocol
        /// Currently only reads what we know the DXM 900Mhz bootloader will return
        /// </summary>
        /// <returns></returns>
        public int /*Bootloader Type*/ BannerBus_ReadSignatureWithRestart(bool autoBoot = true)
        {
            // Returns the chip ID, or 0 when the reset reply fails, the read fails, or the ID has
            // no definition.
            int status = 0;
            var txSlaveMessages = new List<ISynchronousComms>();
            bool success = false;

            // When autoBoot is false, the device is assumed to be in boot mode already.
            if (autoBoot)
            {
                success = GregBus_ResetDevice();
                Thread.Sleep(sleepTimeAfterReboot); //and give it time to actually reboot so we don't immediately clobber it
            }
            else
            {
                success = true;
            }

            

            //NOW, we can try to actually read some stuff, because the bootloader hardware should be enabled.  let's read a part number.
            txSlaveMessages.Clear();
            status = 0;

            // If the reset got no successful reply, nothing is read and
            // CurrentBootloaderDefinition keeps its previous value.
            if (success)
            {
                var txMessage = new ExtendedBannerBus
                {
                    TXAddress = ExtendedBannerBus.BootAddress,  //All boot commands are addressed by bootloader address
                    TXCommandEnum = (byte)ExtendedBannerBus.Commands.ReadChipID, //most 'universal' signature read command.
                };
                txSlaveMessages.Add(txMessage);

                // SynchronousTXRX fills status and reply data into the same message objects, which
                // is why the list is inspected afterwards.
                dxmComms.SynchronousTXRX(txSlaveMessages);

                //Parse the data returned to be sure it all matches what we expected.
                if ((txSlaveMessages != null) && (txSlaveMessages.Count >= 1))
                {
                    if ((txSlaveMessages[0].TXStatus == Errors.Success) && (txSlaveMessages[0].RXStatus == Errors.Success))
                    {
                        // The first four reply bytes are converted in the machine's byte order. On
                        // little-endian hardware, 34 12 00 00 gives 0x1234, which is 4660.
                        status = BitConverter.ToInt32((txSlaveMessages[0] as ExtendedBannerBus).RXData.GetRange(0, 4).ToArray(), 0);
                        if (_bootLoaderFile.BootLoaders.ContainsKey(status))
                        {
                            CurrentBootloaderDefinition = _bootLoaderFile.BootLoaders[status];
                        }
                        else
                        {
                            // An unknown ID falls back to the definition stored under key 0. That
                            // entry must exist in the XML, or this indexer throws
                            // KeyNotFoundException.
                            CurrentBootloaderDefinition = _bootLoaderFile.BootLoaders[0];
                            status = 0;
                        }
                    }
                }
            }
            
            return status;
        }

        public bool GregBus_ResetDevice()
        {
            var txSlaveMessages = new List<ISynchronousComms>();
            var success = false;

            txSlaveMessages.Clear();

            // One write-config message with the reset data code and Data1 = 1 requests a restart
            // into bootloader mode.
            var txMessage = new GregBusProto(dxmComms)
            {
                CommandCode = (byte)GregBusProto.Commands.WriteConfig,  //change modes: the reset data code is a config item
                DataCode = GregBusProto.GregBusResetDataCode,  //Data code: 'reset'.
                Data1 = 0x01,         //Change mode to Bootloader Mode.
                Data0 = 0x00,          //Low data byte should be zero.
            };

            txSlaveMessages.Add(txMessage);
            dxmComms.SynchronousTXRX(txSlaveMessages);


            if ((txSlaveMessages != null) && (txSlaveMessages.Count >= 1))
            {
                // Success depends only on the reply status.
                if (txSlaveMessages[0].RXStatus == Errors.Success)
                {
                    success = true;
                }
            }

            return success;
        }

        public async Task<bool> WriteHexFile(string filePath, bool autoBoot)
        {
            bool status = false;            

            try
            {
                IntelHex16 manager = new IntelHex16();

                // The parse uses the current definition's block size and firmware address window,
                // so a signature read must have set the definition first. filePath is passed by
                // ref.
                if (manager.ParseIntelHexStream(ref filePath, CurrentBootloaderDefinition.Blocksize,
                                                              Convert.ToUInt32(CurrentBootloaderDefinition.MinFWAddress),
                                                              Convert.ToUInt32(CurrentBootloaderDefinition.MaxFWAddress)))
                {
                    List<Byte> _localBuffer = new(manager.ByteArray);
                    long numToWrite = GetNumPacketsWriteHexFileSize(_localBuffer.Count) / CurrentBootloaderDefinition.Blocksize;

                    try
                    {
                        string HexFileData = ByteArrayToString(manager.ByteArray);

                        status = await BannerBus_WriteHex(_localBuffer, autoBoot);
                    }
                    catch (Exception e)
                    {
                        // Exceptions from the write stage are logged to the device comms buffer
                        // and the progress bar is torn down. The method then returns false.
                        _mainDevice.CommsBuffer.Add("Reprogram - Write Hex file to device exception: " + e.Message);
                        BaseVM.CleanupDeterminateProgBar();
                    }
                }
            }
            catch (Exception e)
            {
                _mainDevice.CommsBuffer.Add("Reprogram - Write Hex file to device exception: " + e.Message);
                BaseVM.CleanupDeterminateProgBar();
            }

            return status;
        }

        /// <summary>
        /// Returns a byte count, not a packet count. With Blocksize 64 and FirmwareSize 1024, a
        /// 900-byte buffer gives 900, because 964 ≤ 1024. A 1000-byte buffer gives 1024, because
        /// 1064 &gt; 1024.
        /// </summary>
        public int GetNumPacketsWriteHexFileSize(int bufferCount)
        {
            int numToWrite = 0;

            if ((bufferCount + CurrentBootloaderDefinition.Blocksize) > CurrentBootloaderDefinition.FirmwareSize)
            {
                numToWrite = CurrentBootloaderDefinition.FirmwareSize;
            }
            else
            {
                numToWrite = bufferCount;
            }

            return numToWrite;
        }

        public static string ByteArrayToString(byte[] ba)
        {
            // Each byte becomes two lowercase hex digits with no separator: {0xAB, 0x01} gives
            // "ab01".
            StringBuilder hex = new(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }

            return hex.ToString();
        }

        /// <summary>
        /// Placeholder function, must be implemented per protocol
        /// Currently only reads what we know the DXM 900Mhz bootloader will return
        /// </summary>
        /// <returns></returns>
        public async Task<bool> BannerBus_WriteHex(List<Byte> buffer, bool autoBoot = true)
        {
            bool success = false;

            //as always check the chip we've got is really the one we think, and then check the buffer against the firmware size we expect.
            if ((CurrentBootloaderDefinition.PartNumber != 0) && (buffer.Count <= CurrentBootloaderDefinition.FirmwareSize))
            {
                bool status = false;
                var eeprom = new List<List<Byte>>(); 
               
                // determine how much we need to write and create the buffer accordingly
                int fileSize = GetNumPacketsWriteHexFileSize(buffer.Count);

                BannerBus_BreakupBinaryFile(buffer, fileSize, ref eeprom);

                
                if (autoBoot)
                {
                    // The chip is reset into boot mode again right before writing, as in the
                    // signature read.
                    status = GregBus_ResetDevice();
                    Thread.Sleep(sleepTimeAfterReboot); //and give it time to actually reboot so we don't immediately clobber it
                }
                else
                {
                    status = true;
                }

                if (status)
                {
                    // The timeout policy is switched to None for the write and the read-back, and
                    // stays set after this method returns.
                    dxmComms.HandleTimeouts = TimeoutPolicy.None;
                    // Addresses are block numbers starting at MinFWAddress: each block takes the
                    // next address, not the next byte address.
                    success = BannerBus_UniversalWrite(eeprom, ExtendedBannerBus.Commands.WriteAppMem, Convert.ToUInt16(CurrentBootloaderDefinition.MinFWAddress));  

                    //bonus double-check that we wrote what we think we just did.
                    if (success)
                    {
                        // The read covers MinFWAddress up to, but not including, MinFWAddress +
                        // fileSize / Blocksize. That is the same count of blocks that was written,
                        // e.g. 16.
                        var remoteEeprom = BannerBus_UniversalRead((ushort)CurrentBootloaderDefinition.MinFWAddress, 
                                                                   (ushort)(CurrentBootloaderDefinition.MinFWAddress + fileSize / CurrentBootloaderDefinition.Blocksize),
                                                                   ExtendedBannerBus.Commands.ReadAppMem);

                        for (int i = 0; i < eeprom.Count; i++)
                        {
                            for (int j = 0; j < eeprom[i].Count; j++)
                            {
                                // The first differing byte marks the write as failed. The break
                                // here and the one below end both loops.
                                if (eeprom[i][j] != remoteEeprom[i][j])
                                {
                                    success = false;
                                    break;
                                }
                            }
                            if (!success)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return success;
        }

        private void BannerBus_BreakupBinaryFile(List<Byte> buffer, int fileSize, ref List<List<Byte>> eeprom)
        {
            // The block count is fileSize / Blocksize using integer division. Blocks are taken
            // from the buffer in order.
            for (int i = 0; i < (fileSize / CurrentBootloaderDefinition.Blocksize); i++)
            {
                var data = new List<Byte>();
                int startindex = i * CurrentBootloaderDefinition.Blocksize;
                data = buffer.Skip(startindex).Take(CurrentBootloaderDefinition.Blocksize).ToList();
                if (data.Count != CurrentBootloaderDefinition.Blocksize)
                {
                    // A short final block is padded with zeros to a full block, so every block
                    // sent has the same length.
                    data.AddRange(Enumerable.Repeat((byte)0x00,  CurrentBootloaderDefinition.Blocksize - data.Count));
                }
            
                // Blocks are appended to the caller's list, which BannerBus_WriteHex passes in
                // empty.
                eeprom.Add(data);
            }
        }

        private bool BannerBus_UniversalWrite(List<List<Byte>> buffer, ExtendedBannerBus.Commands theCommand, UInt16 StartAddress)
        {
            var txSlaveMessages = new List<ISynchronousComms>();
            bool success = false;
            UInt16 currentAddress = StartAddress;

            foreach (var chunk in buffer)
            {
                // Each message carries two address bytes, low then high, followed by one block.
                // Address 0x0102 is sent as 0x02, 0x01.
                var TXData = new List<Byte>(2 + CurrentBootloaderDefinition.Blocksize);
                TXData.Add(Convert.ToByte(currentAddress & 0xFF)); //Address LO
                TXData.Add(Convert.ToByte((currentAddress & 0xFF00) >> 8)); //Address HI
                TXData.AddRange(chunk);


                var txMessage = new ExtendedBannerBus
                {
                    TXAddress = ExtendedBannerBus.BootAddress,  //All boot commands are addressed by bootloader address
                    TXCommandEnum = (byte)theCommand, //EEPROM Write
                    TXData = TXData,
                };
                // Every message is built before any is sent, so a block landing on address 0xFFFF
                // throws here and nothing is transmitted.
                if (currentAddress != 0xFFFF)
                {
                    currentAddress++;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Writing to an invalid boot address.");
                }

                txSlaveMessages.Add(txMessage);
            }

            //doing this inside this function is definitely not how i'd normally do it, but we need to have the sequential boot commands executing on the terminal server and unfortunately i don't know of a way to force subcommands to execute together and in order to avoid people cancelling progress in the middle of a write by accident, so it's stuck within this function.
            SetupDeterminateProgBar();
            // The progress bar range is the block count plus 2: 16 blocks give 18. The static
            // ProgressReporter hook is set only for the duration of this batch.
            IntProgressBarUpdater(buffer.Count + 2);

            ExtendedBannerBus.ProgressReporter = IntProgBarUpdater;
            // All blocks go out in one synchronous batch, so the sequence runs in order without
            // interleaved commands.
            dxmComms.SynchronousTXRX(txSlaveMessages);

            if ((txSlaveMessages != null) && (txSlaveMessages.Count >= 1))
            {
                //if there's errors it probably doesn't hose the write.

                var lowSpeedErrors = from message in txSlaveMessages where ((message.TXStatus != Errors.Success) || (message.RXStatus != Errors.Success) || ((message as ExtendedBannerBus).RXDataLength != Convert.ToUInt16(1)))
                                     select message;
                if (lowSpeedErrors.ToArray().Length == 0)
                {
                    success = true;
                }
            }

            // The hook is cleared and the bar removed on both the success and the failure path.
            ExtendedBannerBus.ProgressReporter = null;
            CleanupDeterminateProgBar();

            return success;
        }

        private List<List<Byte>> BannerBus_UniversalRead(ushort startblock, ushort endblock, ExtendedBannerBus.Commands theCommand)
        {
            var txSlaveMessages = new List<ISynchronousComms>();
            var eeprom = new List<List<Byte>>();

            ushort currentaddress = startblock;

            // The do-while always queues at least one request, even when startblock is not below
            // endblock. It stops after queuing 0xFFFF so the ushort cannot wrap.
            do
            {
                var TXData = new List<Byte>(2);
                TXData.Add(Convert.ToByte(currentaddress & 0xFF)); //Address LO
                TXData.Add(Convert.ToByte((currentaddress & 0xFF00) >> 8)); //Address HI

                var txMessage = new ExtendedBannerBus
                {
                    TXAddress = ExtendedBannerBus.BootAddress,  //All boot commands are addressed by bootloader address
                    TXCommandEnum = (byte)theCommand, //EEPROM read commands
                    TXData = TXData,
                };

                txSlaveMessages.Add(txMessage);

                if (currentaddress == 0xFFFF)
                {
                    break;
                }
                else
                {
                    currentaddress++;
                }
            }
            while (currentaddress < endblock);

            //see previous comments on why this is here
            SetupDeterminateProgBar();
            IntProgressBarUpdater(txSlaveMessages.Count + 2);

            ExtendedBannerBus.ProgressReporter = IntProgBarUpdater;

            dxmComms.SynchronousTXRX(txSlaveMessages);

            if ((txSlaveMessages != null) && (txSlaveMessages.Count >= 1))
            {
                // Each reply must be Blocksize + 2 bytes long. If any message fails, the method
                // returns an empty list.
                var lowSpeedErrors = from message in txSlaveMessages where ((message.TXStatus != Errors.Success) || (message.RXStatus != Errors.Success) || ((message as ExtendedBannerBus).RXDataLength != Convert.ToUInt16(CurrentBootloaderDefinition.Blocksize + 2)))
                                     select message;
                if (lowSpeedErrors.ToArray().Length == 0)
                {
                    foreach (ISynchronousComms message in txSlaveMessages)
                    {
                        // The first two reply bytes are skipped, and the next Blocksize bytes
                        // become one block.
                        eeprom.Add(new List<Byte>((message as ExtendedBannerBus).RXData.GetRange(2, CurrentBootloaderDefinition.Blocksize)));
                    }

                }
            }

            ExtendedBannerBus.ProgressReporter = null;
            CleanupDeterminateProgBar();

            return eeprom;
        }


        #endregion

        #region Windows Command Bindings

        public ICommand LRPCOExportCommand { get; private set; }
        #endregion

        #region Local Registers Tab

        protected void RegisterSetup()
        {
            this.SetupLocalRegisterTab();
        }

        protected void SetupLocalRegisterTab()
        {
            _protocolCSV = "EIP.csv";
            SetUpRegisterCollections();
            LRPCOExportCommand = new ActionCommand(LRPCOExport);
            RefreshAllRegisterViewsCommand = new ActionCommand(RefreshAllRegisterViews);
        }

        public void SetUpRegisterCollections()
        {
            AddToDisplayRegisters = new ActionCommand(AddToLCDDisplayCollection, AddToLCDDisplayCanExecute);
            RemoveFromDisplayRegistersCommand = new ActionCommand(RemoveFromDisplayRegisterDelegate, RemoveFromDisplayCanExecute);
            MoveUpDisplayRegisterCommand = new ActionCommand(MoveUpDisplayRegister);
            MoveDownDisplayRegisterCommand = new ActionCommand(MoveDownDisplayRegister);
            
            // The in-use snapshot is reset to empty, so the next LocalRegistersInUseChanged check
            // reports a change whenever any register is in use.
            regsInUseChanged = new();
        }

        /// <summary>
        ///  A conversion from a dictionary (kvpList.Value) to a List
        /// </summary>
        public List<LocalRegisterPresenter> LocalRegistersInUse
        {
            get
            {
                // The list is rebuilt on each read from the loaded register file, which must
                // already exist given the null-forgiving dereferences.
                var registerList = BaseVM.ConfigFile!.RegisterFile!.LocalRegisters!.Values.ToList();
                
                if (ShowAbstractedRegistersOnly)
                {
                    // Abstracted-only mode also drops registers whose abstraction type is zero.
                    // Both branches sort by ID.
                    registerList = (from x in registerList.Cast<LocalRegisterPresenter>() where x.InUse && ((byte)x.AbstractionType != 0) orderby x.ID select x).ToList();
                }
                else
                {
                    registerList = (from x in registerList.Cast<LocalRegisterPresenter>() where x.InUse orderby x.ID select x).ToList();
                }

                return registerList;
            }
        }

        public void FileLoadedRegistersHandler()
        {
            // Commands and the snapshot are rebuilt before the refresh, so the in-use list is
            // re-announced for the newly loaded file.
            SetUpRegisterCollections();
            RefreshAllRegisterViews();

            if (BaseVM.ConfigFile!.RegisterFile!.LocalRegisters.ContainsKey(((LocalRegister)BaseVM.EditRegister_ActivePresenter!).ID))
            {
                // The edit panel is repointed to the new file's register object with the same ID,
                // because the old object belonged to the previous file.
                BaseVM.EditRegister_ActivePresenter = BaseVM.ConfigFile.RegisterFile.LocalRegisters[((LocalRegister)BaseVM.EditRegister_ActivePresenter!).ID];
            }
            else
            {
                // If that ID is gone, the first register is chosen and the spinner is synced to
                // it. A file with no local registers makes First() throw
                // InvalidOperationException.
                BaseVM.EditRegister_ActivePresenter = BaseVM.ConfigFile.RegisterFile.LocalRegisters.First().Value;
                BaseVM.EditRegister_SpinnerRegID = ((LocalRegister)BaseVM.EditRegister_ActivePresenter).ID;
            }
        }

        public ICommand? RefreshAllRegisterViewsCommand
        {
            get;
            private set;
        }

        public void RefreshAllRegisterViews(object? updateFromDataStores = null)
        {
            // The command parameter goes through Convert.ToBoolean: null becomes false and the
            // string "True" becomes true. Thresholds are always updated on this path.
            var updateStores = System.Convert.ToBoolean(updateFromDataStores ?? false);
            RefreshAllRegisterViews(true, updateStores);        
        }

        public void RefreshAllRegisterViews(bool updateThresholds, bool updateFromDataStores = false)
        {
            if (updateThresholds)
            {
                // Each threshold rule rebuilds its register-usage lists before the views refresh,
                // so the register lists and the rules agree.
                foreach (ThresholdPresenter rule in BaseVM.ConfigFile!.ActionRuleFile!.ThresholdRules)
                {
                    rule.PopulateRegisterUsageLists();
                }
            }

            // The in-use list is re-announced only when its membership changed. The two LCD lists
            // are always re-announced.
            if (LocalRegistersInUseChanged)
            {
                NotifyPropertyChanged("LocalRegistersInUse");
            }
            NotifyPropertyChanged("LocalRegistersLCDPerms");
            NotifyPropertyChanged("DisplayRegistersOnLCD");
        }

        protected bool LocalRegistersInUseChanged
        {
            get
            {
                // The getter has a side effect: a differing list replaces the snapshot, so an
                // immediate second read returns false.
                var newList = BaseVM.ConfigFile!.RegisterFile!.LocalRegisters!.Values.ToList().Where(x => x.InUse).ToList();
                // The lists are compared in dictionary order using the elements' default equality.
                bool same = regsInUseChanged.SequenceEqual(newList);

                if (!same)
                {
                    regsInUseChanged.Clear();
                    regsInUseChanged.AddRange(newList);
                }
                return !same;
            }
        }

        public List<LocalRegisterPresenter> LocalRegistersLCDPerms
        {
            get
            {
                // Keeps the in-use filter and ID order, dropping registers whose LCD permission
                // value is zero.
                return LocalRegistersInUse.Cast<LocalRegisterPresenter>().Where(x => (byte)x.LCDPermsEnum != 0).ToList();
            }
        }

        public List<DXMXML.RegisterFile.DisplayRegister> DisplayRegistersOnLCD
        {
            get
            {
                // Only slots with an assigned register and a positive display order are kept, in
                // collection order. DisplayOrder_SelectedIndex indexes this list.
                return BaseVM.ConfigFile!.RegisterFile!.DisplayRegisterCollection!.Cast<DXMXML.RegisterFile.DisplayRegister>().Where(x => x.LocalRegister != 0 && x.DisplayOrder > 0).ToList();
            }
        }

        public ICommand? AddToDisplayRegisters
        {
            get; 
            private set;
        }

        public ICommand? RemoveFromDisplayRegistersCommand
        {
            get;
            private set;
        }

        public ICommand? MoveUpDisplayRegisterCommand
        {
            get;
            private set;
        }

        public ICommand? MoveDownDisplayRegisterCommand
        {
            get;
            private set;
        }

        private void MoveUpDisplayRegister()
        {
            // Index 0 is already at the top, so nothing moves.
            if (BaseVM.DisplayOrder_SelectedIndex > 0)
            {
                var current = DisplayRegistersOnLCD[BaseVM.DisplayOrder_SelectedIndex];
                if (current.LocalRegister != 0 && current.DisplayOrder != 1)
                {
                    int idToMove = current.DisplayOrder;
                    // First() throws if no slot has the order just above, so the orders are
                    // expected to be contiguous.
                    var previous = BaseVM.ConfigFile!.RegisterFile!.DisplayRegisterCollection.ToList().Where(x => ((DXMXML.RegisterFile.DisplayRegister)x).DisplayOrder == idToMove - 1).First()!;

                    // The registers are swapped between slots, while each slot keeps its
                    // DisplayOrder. If slot 3 holds register 40 and slot 2 holds 25, slot 2 ends
                    // with 40 and slot 3 with 25.
                    int tempID = previous.LocalRegister;
                    previous.LocalRegister = current.LocalRegister;
                    current.LocalRegister = tempID;

                    // DisplayOrder is 1-based and list indexes are 0-based, so the selection moves
                    // to previous.DisplayOrder - 1: index 1 in the example above.
                    BaseVM.DisplayOrder_SelectedIndex = previous.DisplayOrder - 1;
                }
            }
        }

        #endregion
    }
}
