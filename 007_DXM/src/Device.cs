/*
 * Wraps one connected comms object and turns each device operation into a list of DXMMessage
 * requests passed to SynchronousTXRX. It then reads the RX status and payload strings back from
 * the same message objects to build typed results: IP addresses, versions, tuples, register lists
 * or FileSystemResult codes. Progress goes through the static DXMMessage.ProgressReporter, which
 * is shared by all Device instances; most methods set it just before their exchange and clear it
 * after. File operations first go through InitializeFileSystemOperation or UnlockIfNecessary,
 * which unlock a locked device with the stored FileSystemPassword, and they force PersistentComms
 * on for the duration. Uploads cut a local file or serialized configuration into 512-character
 * blocks, and downloads reassemble them. Failures come back as defaults, false or a result code,
 * usually with a text line added to CommsBuffer, rather than as exceptions.
 */
using CommsLibNetX;
using static CommsLibNetX.Comms;
using Protocols;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Utilities = DXMXML.DXMConfigUtilities;
using System.IO;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using static DXM.Device;
using System.Runtime.CompilerServices;
using LiquidXmlObjects.NGGatewayConfigSchema.Ns;
using LiquidTechnologies.XmlObjects;
using System.Runtime.Intrinsics.X86;

namespace DXM
{
    /// <summary>
    /// The only device state kept between calls is the stored file-system password, so every getter
    /// goes to the device on each call and two calls in a row can return different values. The
    /// comms object stays the caller's to dispose unless disposeOfComms was true at construction.
    /// </summary>
    public class Device : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Private comms object used to talk to device
        /// </summary>
        private IBaseComms _commsInterface;

        /// <summary>
        /// True if comms interface disposed when device object disposed
        /// </summary>
        readonly bool DisposeOfComms;

        /// <summary>
        /// Property containing LCD password
        /// </summary>
        public static int MAX_LENGTH_LCD_PASS { get { return 9; } }

        /// <summary>
        /// Property containing password for admin or device
        /// </summary>
        public static int MAX_PasswordLength { get { return 59; } }

        public static int MAX_NAME_LENGTH { get { return 30; } }

        /// <summary>
        /// property to backup FS password since FS always locks on reset
        /// </summary>
        public string FileSystemPassword { get { return _FileSystemPassword; } set { if (value.Length <= MAX_PasswordLength) { _FileSystemPassword = value; } OnPropertyChanged("FileSystemPassword"); } }
        /// <summary>
        /// Backing store read directly by InitializeFileSystemOperation and UnlockIfNecessary. The
        /// setter above keeps the old value when the new one is longer than 59 characters, but
        /// raises PropertyChanged either way, and a null value throws on value.Length.
        /// </summary>
        private string _FileSystemPassword;

        /// <summary>
        /// Device constructor
        /// </summary>
        /// <param name="comms">Initialized and connected communications interface</param>
        public Device(IBaseComms comms, int maxFSTransactionLength = 256, bool disposeOfComms = false)
        {
            // When true, Dispose(bool) also disposes the comms object; the default false leaves
            // that to the caller.
            DisposeOfComms = disposeOfComms;
            // This length cap is checked by several methods: DeleteFile, DoesFileExistOnDevice,
            // both downloads, the legacy verbose listing and both FileUpload overloads, where the
            // destination path and name are counted together.
            MaxLengthOfFSTransaction = maxFSTransactionLength;
            _commsInterface = comms;
            // Starts empty. InitializeFileSystemOperation treats a locked device as not unlockable
            // while no password is stored, while UnlockIfNecessary still sends the empty string to
            // the device.
            FileSystemPassword = string.Empty;
            // These two settings are written onto the passed comms object itself, so they stay in
            // force for any other code that shares the same object.
            _commsInterface.LineSilence = 15;
            _commsInterface.HandleTimeouts = TimeoutPolicy.DoubleTimeoutPolicy;
        }

        /// <summary>
        /// Communications buffer read/write directly from the device
        /// </summary>
        public AsyncObservableCollection<string> CommsBuffer { get { return _commsInterface.CommsBuffer; } }

        #region Network Settings

        /// <summary>
        /// Reads the static IP address, subnet, gateway IP, and MAC address from the device.
        /// </summary>
        /// <returns>A tuple containing the IP address, subnet, gateway IP, and MAC address as strings. If the read operation fails, returns the IP info tuple with empty strings and false.</returns>
        public Tuple<IPAddress, IPAddress, IPAddress, string, bool> GetAllNetworkSettingsAndMAC(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // Placeholder MAC text, also left in the result when the MAC reply is unusable.
            string tmpMAC = "00:00:00:00:00:00";
            Tuple<IPAddress,
                  IPAddress,
                  IPAddress,
                  string,
                  bool> returnValue = new Tuple<IPAddress,
                                                IPAddress,
                                                IPAddress,
                                                string,
                                                bool>(new IPAddress(0),
                                                                 new IPAddress(0),
                                                                 new IPAddress(0),
                                                                 tmpMAC,
                                                                 false);

            // All four requests go out in one exchange. The parsing below relies on this order:
            // index 0 is the IP, 1 the subnet, 2 the gateway and 3 the MAC.
            List<DXMMessage> txMessages = new List<DXMMessage>();
            txMessages.AddRange(new List<DXMMessage>
            {
                new DXMMessage()
                {
                    TXCommandEnum = DXMMessage.APICommand.Comms_Get_Device_IP,
                },
                new DXMMessage()
                {
                    TXCommandEnum = DXMMessage.APICommand.Comms_Get_Device_Subnet,
                },
                new DXMMessage()
                {
                    TXCommandEnum = DXMMessage.APICommand.Comms_Get_Device_Gateway,
                },
                new DXMMessage()
                {
                    TXCommandEnum = DXMMessage.APICommand.Comms_Get_MAC,
                },
            });


            CommsBuffer.Add("Reading: Device IP, subnet mask, device IP gateway, device MAC");
            // The total step count, four here, is reported before the exchange. The static
            // reporter is then handed to the message code and cleared straight after, so later
            // calls without progress do not report into it.
            if (progress != null) { progress.Report(txMessages.Count); }
            DXMMessage.ProgressReporter = progress;
            // SynchronousTXRX fills RXStatus and RXPayload on the same message objects, which is
            // why the list is read back afterwards instead of using a return value.
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            if (txMessages != null && txMessages.Count >= 4)
            {
                // On cancellation the replies are ignored and the all-default tuple with false is
                // returned, even if some replies had arrived.
                if (!(ct.HasValue && ct.Value.IsCancellationRequested))
                {
                    // Starts true and is cleared by any one failed field. The other fields are
                    // still decoded, so a caller can use the good parts of a partial read.
                    bool goodValues = true;

                    IPAddress tmpIP = new IPAddress(0);
                    if (!((txMessages[0].RXStatus == Errors.Success) &&
                         (txMessages[0].RXPayload != null) &&
                         (txMessages[0].RXPayload.Count >= 1) &&
                         (IPAddress.TryParse(txMessages[0].RXPayload[0], out tmpIP))))
                    {
                        tmpIP = new IPAddress(0);
                        goodValues = false;
                        CommsBuffer.Add("Failed to read device IP");
                    }
                    else
                    {
                        CommsBuffer.Add("Good read device IP");
                    }

                    // Same rule as the IP field, applied to the second reply.
                    IPAddress tmpSubnet = new IPAddress(0);
                    if (!((txMessages[1].RXStatus == Errors.Success) &&
                         (txMessages[1].RXPayload != null) &&
                         (txMessages[1].RXPayload.Count >= 1) &&
                         (IPAddress.TryParse(txMessages[1].RXPayload[0], out tmpSubnet))))
                    {
                        tmpSubnet = new IPAddress(0);
                        goodValues = false;
                        CommsBuffer.Add("Failed to read device subnet");
                    }
                    else
                    {
                        CommsBuffer.Add("Good read device subnet");
                    }

                    // Same rule again for the third reply, the gateway.
                    IPAddress tmpGateway = new IPAddress(0);
                    if (!((txMessages[2].RXStatus == Errors.Success) &&
                         (txMessages[2].RXPayload != null) &&
                         (txMessages[2].RXPayload.Count >= 1) &&
                         (IPAddress.TryParse(txMessages[2].RXPayload[0], out tmpGateway))))
                    {
                        tmpGateway = new IPAddress(0);
                        goodValues = false;
                        CommsBuffer.Add("Failed to read device gateway  IP");
                    }
                    else
                    {
                        CommsBuffer.Add("Good read device gateway  IP");
                    }

                    // The MAC is taken as the raw first payload string with no format check,
                    // unlike the three addresses above.
                    if ((txMessages[3].RXStatus == Errors.Success) &&
                         (txMessages[3].RXPayload != null) &&
                         (txMessages[3].RXPayload.Count >= 1))
                    {
                        tmpMAC = txMessages[3].RXPayload[0];
                        CommsBuffer.Add("Read device gateway  MAC");
                    }
                    else
                    {
                        goodValues = false;
                        CommsBuffer.Add("Failed to read device MAC");
                    }

                    returnValue = new Tuple<IPAddress,
                                            IPAddress,
                                            IPAddress,
                                            string,
                                            bool>(tmpIP,
                                                          tmpSubnet,
                                                          tmpGateway,
                                                          tmpMAC,
                                                          goodValues);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Reads the static IP address from the device.
        /// </summary>
        /// <returns>The IP address as a string or null if unsuccessful.</returns>
        public IPAddress GetDeviceIP(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            IPAddress ipResult = null;

            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Comms_Get_Device_IP,
            };
            txMessages.Add(txDev);

            // One request, so one step is reported before the reporter is handed to the message
            // code.
            if (progress != null) { progress.Report(1); }
            DXMMessage.ProgressReporter = progress;
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // Requires Success status and a first payload string before parsing. A failed parse
            // leaves ipResult null through TryParse's out value.
            if (txMessages != null &&
                txMessages.Count >= 1 &&
                txMessages[0].RXStatus == Errors.Success &&
                txMessages[0].RXPayload != null &&
                txMessages[0].RXPayload.Count >= 1)
            {
                if (!IPAddress.TryParse(txMessages[0].RXPayload[0], out ipResult))
                {
                    CommsBuffer.Add("Comms: Failed to read device IP");
                }
                else
                {
                    CommsBuffer.Add("Comms: Read device IP");
                }
            }
            else
            {
                CommsBuffer.Add("Comms: Failed to read device IP");
            }

            return ipResult;

        }

        /// <summary>
        /// Reads the static subnet mask from the device.
        /// </summary>
        /// <returns>The subnet mask as a string or null if unsuccessful.</returns>
        public IPAddress GetDeviceSubnet(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            IPAddress ipResult = new IPAddress(0);

            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Comms_Get_Device_Subnet,
            };
            txMessages.Add(txDev);

            if (progress != null) { progress.Report(1); }
            DXMMessage.ProgressReporter = progress;
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // Same reply checks as GetDeviceIP: Success status plus at least one payload string
            // before any parse.
            if (txMessages != null &&
                txMessages.Count >= 1 &&
                txMessages[0].RXStatus == Errors.Success &&
                txMessages[0].RXPayload != null &&
                txMessages[0].RXPayload.Count >= 1)
            {
                if (!IPAddress.TryParse(txMessages[0].RXPayload[0], out ipResult))
                {
                    CommsBuffer.Add("Comms: Failed to read device subnet");
                    ipResult = new IPAddress(0);
                }
                else
                {
                    CommsBuffer.Add("Comms: Read device subnet");
                }
            }
            else
            {
                CommsBuffer.Add("Comms: Failed to read device subnet");
            }
            return ipResult;
        }

        /// <summary>
        /// Reads the static gatway IP address from the device.
        /// </summary>
        /// <returns>The gateway IP address as a string or null if unsuccessful.</returns>
        public IPAddress GetDeviceGateway(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            IPAddress ipResult = new IPAddress(0);

            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Comms_Get_Device_Gateway,
            };
            txMessages.Add(txDev);

            if (progress != null) { progress.Report(1); }
            DXMMessage.ProgressReporter = progress;
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            if (txMessages != null &&
                txMessages.Count >= 1 &&
                txMessages[0].RXStatus == Errors.Success &&
                txMessages[0].RXPayload != null &&
                txMessages[0].RXPayload.Count >= 1)
            {
                if (!IPAddress.TryParse(txMessages[0].RXPayload[0], out ipResult))
                {
                    CommsBuffer.Add("Comms: Failed to read device gateway");
                    // Same reset as in GetDeviceSubnet: a failed TryParse leaves null, which is
                    // replaced by 0.0.0.0.
                    ipResult = new IPAddress(0);
                }
                else
                {
                    CommsBuffer.Add("Comms: Read device gateway");
                }
            }
            else
            {
                CommsBuffer.Add("Comms: Failed to read device gateway");
            }
            return ipResult;
        }

        /// <summary>
        /// Reads the MAC address for the device.
        /// </summary>
        /// <param name="ct">CancellationToken to allow user abort.</param>
        /// <returns></returns>
        public string GetMAC(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            // Placeholder text returned on every failure path, so callers compare against it to
            // detect a failed read.
            string tempMAC = "00:00:00:00:00:00";

            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Comms_Get_MAC,
            };
            txMessages.Add(txDev);

            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // Any first payload string is accepted as the MAC without checking its format; the
            // status must still be Success.
            if (txMessages != null &&
                txMessages.Count >= 1 &&
                txMessages[0].RXStatus == Errors.Success &&
                txMessages[0].RXPayload != null &&
                txMessages[0].RXPayload.Count >= 1)
            {
                CommsBuffer.Add("Comms: Read MAC");
                tempMAC = txMessages[0].RXPayload[0];
            }
            else
            {
                CommsBuffer.Add("Comms: Failed MAC read");
                tempMAC = "00:00:00:00:00:00";
            }

            return tempMAC;
        }

        #endregion

        #region RealTime Clock (RTC)

        /// <summary>
        /// Sets the device RTC to the specified date and time.
        /// </summary>
        /// <param name="newDate">New date and time for RTC</param>
        /// <returns>True on success, False otherwise</returns>

        public bool SetRTC(DateTime newDate, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnValue = false;
            // One request whose payload holds the date fields; the reply status alone decides the
            // result.
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Local_Set_RTC,
            };

            // The date goes out as six separate payload strings: year, month, day, hour, minute
            // and second, each formatted with the application output culture and without zero
            // padding. For example, month 3 is sent as 3 and minute 7 as 7. The Kind of newDate is
            // not looked at, so the clock fields are sent exactly as they are.
            txDev.TXPayload.Add(newDate.Year.ToString(Utilities.ApplicationOutputCulture));
            txDev.TXPayload.Add(newDate.Month.ToString(Utilities.ApplicationOutputCulture));
            txDev.TXPayload.Add(newDate.Day.ToString(Utilities.ApplicationOutputCulture));
            txDev.TXPayload.Add(newDate.Hour.ToString(Utilities.ApplicationOutputCulture));
            txDev.TXPayload.Add(newDate.Minute.ToString(Utilities.ApplicationOutputCulture));
            txDev.TXPayload.Add(newDate.Second.ToString(Utilities.ApplicationOutputCulture));

            txMessages.Add(txDev);
            DXMMessage.ProgressReporter = progress;

            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            if ((txMessages != null) &&
                (txMessages.Count >= 0) &&
                (txMessages[0].RXStatus == Errors.Success))
            {
                CommsBuffer.Add("Comms: Set RTC");
                returnValue = true;
            }
            else
            {
                CommsBuffer.Add("Comms: Failed to set RTC");
            }
            return returnValue;
        }

        /// <summary>
        /// Sets the device RTC to the a UTC time
        /// </summary>
        /// <returns></returns>

        public bool SetRTCtoUTC(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnValue = false;
            // Uses the same six-field layout as SetRTC, but with the current UTC clock and its own
            // command, Local_Set_RTC_UTC.
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Local_Set_RTC_UTC,
            };

            txDev.TXPayload.Add(DateTime.UtcNow.Year.ToString(Utilities.ApplicationOutputCulture));
            txDev.TXPayload.Add(DateTime.UtcNow.Month.ToString(Utilities.ApplicationOutputCulture));
            txDev.TXPayload.Add(DateTime.UtcNow.Day.ToString(Utilities.ApplicationOutputCulture));
            txDev.TXPayload.Add(DateTime.UtcNow.Hour.ToString(Utilities.ApplicationOutputCulture));
            txDev.TXPayload.Add(DateTime.UtcNow.Minute.ToString(Utilities.ApplicationOutputCulture));
            txDev.TXPayload.Add(DateTime.UtcNow.Second.ToString(Utilities.ApplicationOutputCulture));

            txMessages.Add(txDev);
            DXMMessage.ProgressReporter = progress;

            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // Only the reply status is checked; the payload of the reply is not read.
            if ((txMessages != null) &&
                (txMessages.Count >= 1) &&
                (txMessages[0].RXStatus == Errors.Success))
            {
                CommsBuffer.Add("Comms: Set RTC to UTC");
                returnValue = true;
            }
            else
            {
                CommsBuffer.Add("Comms: Failed to set RTC");
            }
            return returnValue;
        }

        /// <summary>
        /// Returns current stored device date and time 
        /// </summary>
        /// <returns>Date and time stored at the device</returns>
        public DateTime GetRTC(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            // new DateTime() equals DateTime.MinValue. A failed or unparseable read therefore
            // returns the same value as the first uncalibrated case below; only the empty-payload
            // uncalibrated case is distinguishable, as DateTime.MaxValue.
            DateTime returnValue = new DateTime();
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Local_Get_RTC,
            };

            txMessages.Add(txDev);
            DXMMessage.ProgressReporter = progress;

            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // The payload must exist and the status must be Success before either the date parse
            // or the uncalibrated checks run.
            if ((txMessages != null) &&
                (txMessages.Count >= 1) &&
                (txMessages[0].RXPayload != null) &&
                (txMessages[0].RXStatus == Errors.Success))
            {
                if (txMessages[0].RXPayload.Count >= 1)
                {
                    // The first payload string is parsed with the output culture's date format, so
                    // the device's text has to match that culture's date pattern.
                    if (!DateTime.TryParse(txMessages[0].RXPayload[0], Utilities.ApplicationOutputCulture.DateTimeFormat, System.Globalization.DateTimeStyles.AdjustToUniversal, out returnValue))
                    {
                        CommsBuffer.Add("Comms: Read RTC failure.");
                        returnValue = new DateTime();
                    }
                    /*Checks if RTC is uncalibrated, and if so, returns DateTime.MinValue*/
                    else if (txMessages[0].RXPayload[0].Contains("RSP102"))
                    {
                        returnValue = DateTime.MinValue;
                        CommsBuffer.Add("Comms: Read RTC, RTC uncalibrated.");
                    } else
                    {
                        CommsBuffer.Add("Comms: Read RTC success.");
                    }
                }
                /*Checks if RTC is uncalibrated, and if so, returns DateTime.MaxValue*/
                else if (txMessages[0].RXMessage.Contains("RSP0102"))
                {
                    returnValue = DateTime.MaxValue;
                    CommsBuffer.Add("Comms: Read RTC, RTC uncalibrated.");
                }
            }
            else
            {
                CommsBuffer.Add("Comms: Failed read RTC");
            }
            return returnValue;
        }
        #endregion

        #region Firmware Version

        /// <summary>
        /// Returns the current firmware version of a device
        /// </summary>
        /// <returns>Firmware version</returns>
        public System.Version GetFirmwareVersion(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            // The fallback 0.0.0 is returned whenever the reply is missing, blank or unparseable.
            string returnValue1 = "0.0.0";
            System.Version returnValue = new System.Version(returnValue1);
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Comms_Get_FW_Version,
            };

            txMessages.Add(txDev);
            DXMMessage.ProgressReporter = progress;

            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // Needs a payload entry and Success status; otherwise the 0.0.0 default is returned
            // with a failure line.
            if ((txMessages != null) &&
                (txMessages.Count >= 1) &&
                (txMessages[0].RXPayload != null) &&
                (txMessages[0].RXPayload.Count >= 1) &&
                (txMessages[0].RXStatus == Errors.Success))
            {
                CommsBuffer.Add("Comms: Read firmware version.");
                returnValue1 = txMessages[0].RXPayload[0];
                var test = false;
                if (!string.IsNullOrWhiteSpace(txMessages[0].RXPayload[0]))
                {
                    // A leading letter is dropped before parsing, so a reply such as v2.1.3
                    // becomes 2.1.3. System.Version needs at least two numeric parts, so a bare 5
                    // fails and falls back to 0.0.0.
                    if (char.IsLetter(returnValue1.First()))
                    {
                        test = System.Version.TryParse(returnValue1.Substring(1), out returnValue);
                    }
                    else if (System.Version.TryParse(returnValue1, out returnValue))
                    {
                        test = true;
                    }
                }
                if (!test)
                {
                    returnValue = new System.Version("0.0.0");
                }
            }
            else
            {
                CommsBuffer.Add("Comms: Failed read firmware version.");
            }
            return returnValue;
        }

        /// <summary>
        /// Returns current devices serial number, model number and firmware
        /// version
        /// </summary>
        /// <returns></returns>
        public Tuple<string, string, System.Version, string, bool> GetSerialModelFirmwareVersionAndPN(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // The serial, model and part number default to the text 000000, and the version to
            // 0.0.0. returnValue5 holds the raw firmware text while it is parsed.
            string returnValue1 = "000000";
            string returnValue2 = "000000";
            System.Version returnValue3 = new System.Version("0.0.0");
            string returnValue4 = "000000";
            List<DXMMessage> txMessages = new List<DXMMessage>();
            string returnValue5 = "0.0.0";
            bool goodDecodes = true;

            // Three requests go out in one exchange and are read back by index below: 0 is the
            // serial, 1 the model and 2 the firmware.
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Comms_Get_SN,
            };
            txMessages.Add(txDev);
            txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Comms_Get_MODEL,
            };
            txMessages.Add(txDev);
            txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Comms_Get_FW_Version,
            };
            txMessages.Add(txDev);
            DXMMessage.ProgressReporter = progress;

            // The step count equals the number of requests, three, reported before the exchange.
            if (progress != null) { progress.Report(txMessages.Count); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            if (txMessages != null && txMessages.Count >= 1)
            {
                if (!(ct.HasValue && ct.Value.IsCancellationRequested))
                {
                    // A field counts as decoded whenever its reply has a payload entry; RXStatus
                    // is not consulted here. A missing field clears goodDecodes, but the remaining
                    // fields are still read.
                    if (txMessages[0] != null && txMessages[0].RXPayload != null && txMessages[0].RXPayload.Count > 0)
                    {
                        returnValue1 = txMessages[0].RXPayload[0];
                    }
                    else
                    {
                        goodDecodes = false;
                    }

                    if (txMessages[1] != null && txMessages[1].RXPayload != null && txMessages[1].RXPayload.Count > 0)
                    {
                        returnValue2 = txMessages[1].RXPayload.First();
                    }
                    else
                    {
                        goodDecodes = false;
                    }

                    if (txMessages[2] != null && txMessages[2].RXPayload != null && txMessages[2].RXPayload.Count > 0)
                    {
                        returnValue5 = txMessages[2].RXPayload[0];
                        var test = false;
                        // Same version rule as GetFirmwareVersion: a leading letter is stripped,
                        // and unparseable text falls back to 0.0.0.
                        if (char.IsLetter(returnValue5.First()))
                        {
                            test = System.Version.TryParse(returnValue5.Substring(1), out returnValue3);
                        }
                        else if (System.Version.TryParse(returnValue5, out returnValue3))
                        {
                            test = true;
                        }
                        if (!test)
                        {
                            returnValue3 = new System.Version("0.0.0");
                        }
                        // The part number is the second string of the firmware reply. It is kept
                        // only when the version itself parsed; otherwise the 000000 default stays.
                        if (test && txMessages[2].RXPayload.Count >= 2)
                        {
                            returnValue4 = txMessages[2].RXPayload[1];
                        }
                    }
                    else
                    {
                        goodDecodes = false;
                    }
                }
            }
            return new Tuple<string, string, System.Version, string, bool>(returnValue1,
                                                                       returnValue2,
                                                                       returnValue3,
                                                                       returnValue4,
                                                                       goodDecodes);
        }

        #endregion

        #region J1939

        /// <summary>
        /// Retrieves the J1939 address and name from the device.
        /// </summary>
        /// <param name="ct">Cancellation token to allow for user aborts.</param>
        /// <returns>Tuple containing the J1939 address and mame</returns>
        public Tuple<int, ulong> GetDeviceJ1939AddressAndName(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // -1 marks an address that was never parsed. When int.TryParse runs and fails it
            // writes 0 into address. So a reply that arrives but is not a number gives 0, while a
            // missing or non-Success reply leaves -1 because the checks before TryParse
            // short-circuit.
            int address = -1;
            ulong name = 0;

            List<DXMMessage> txMessages = new List<DXMMessage>();

            // Address and name go out together; the two message objects are kept in local
            // variables and read directly afterwards.
            DXMMessage txAddress = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.PRT_Get_Address,
            };
            txMessages.Add(txAddress);

            DXMMessage txName = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.PRT_Get_Name,
            };
            txMessages.Add(txName);

            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(2); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            if (txMessages != null && txMessages.Count >= 2)
            {
                if (txAddress.RXPayload != null &&
                    txAddress.RXPayload.Count >= 1 &&
                    txAddress.RXStatus == Errors.Success &&
                    int.TryParse(txAddress.RXPayload[0], out address))
                {
                    CommsBuffer.Add("Parsed J1939 address");
                }
                else
                {
                    CommsBuffer.Add("Failed to parse J1939 address");
                }

                // The name is read as hexadecimal without a 0x prefix, so FF gives 255. Up to 16
                // hex digits fit the ulong; a longer or non-hex string leaves 0.
                if (txName.RXPayload != null &&
                    txName.RXPayload.Count >= 1 &&
                    txName.RXStatus == Errors.Success &&
                    ulong.TryParse(txName.RXPayload[0], System.Globalization.NumberStyles.HexNumber, null, out name))
                {
                    CommsBuffer.Add("Parsed J1939 name");
                }
                else
                {
                    CommsBuffer.Add("Failed to parse J1939 name");
                }
            }

            return new Tuple<int, ulong>(address, name);
        }

        /// <summary>
        /// Retrieves the J1939 traffic and filtering details from the device.
        /// </summary>
        /// <param name="ct">Cancellation token to allow for user aborts.</param>
        /// <returns>Tuple containing the J1939 TX count, read rule count, message count, and CAN count</returns>
        public Tuple<int, int, int, int> GetDeviceJ1939TrafficAndFiltering(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // All four counts start at -1 so a caller can tell an unread value from a real zero.
            int tx = -1;
            int read = -1;
            int mess = -1;
            int can = -1;

            List<DXMMessage> txMessages = new List<DXMMessage>();

            DXMMessage txDetails = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.PRT_Get_Traffic,
            };

            txMessages.Add(txDetails);

            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            if (txMessages != null && txMessages.Count >= 1)
            {
                // All four counts come from one reply that must have at least four payload
                // strings. With fewer, none are parsed and all four stay -1.
                if (txDetails.RXPayload != null &&
                    txDetails.RXPayload.Count >= 4 &&
                    txDetails.RXStatus == Errors.Success)
                {
                    CommsBuffer.Add("Parsing J1939 traffic data.");

                    if (!int.TryParse(txDetails.RXPayload[0], out tx))
                    {
                        CommsBuffer.Add("Failed parsing TX count");
                        // Needed because a failed int.TryParse sets tx to 0; without this reset a
                        // bad field would look like a real count of zero. The three resets below
                        // work the same way.
                        tx = -1;
                    }

                    if (!int.TryParse(txDetails.RXPayload[1], out read))
                    {
                        CommsBuffer.Add("Failed parsing read rule count");
                        read = -1;
                    }

                    if (!int.TryParse(txDetails.RXPayload[2], out mess))
                    {
                        CommsBuffer.Add("Failed parsing message count");
                        mess = -1;
                    }

                    if (!int.TryParse(txDetails.RXPayload[3], out can))
                    {
                        CommsBuffer.Add("Failed parsing CAN count");
                        can = -1;
                    }
                }
                else
                {
                    CommsBuffer.Add("Failed to retrieve J1939 traffic data.");
                }
            }

            return new Tuple<int, int, int, int>(tx, read, mess, can);
        }

        /// <summary>
        /// Clears the J1939 traffic and filtering details from the device.
        /// </summary>
        /// <param name="ct">Cancellation token to allow for user aborts.</param>
        /// <returns>True on success</returns>
        public bool ClearDeviceJ1939TrafficAndFilteringData(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();

            DXMMessage txClear = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.PRT_Clear,
            };

            txMessages.Add(txClear);
            DXMMessage.ProgressReporter = progress;

            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // Success needs TX and RX Success plus a first payload string of exactly 0. Any other
            // reply text returns false, even when the status is Success.
            return txMessages != null &&
                   txMessages.Count >= 1 &&
                   txMessages[0].TXStatus == Errors.Success &&
                   txMessages[0].RXStatus == Errors.Success &&
                   txMessages[0].RXPayload != null &&
                   txMessages[0].RXPayload.Count >= 1 &&
                   txMessages[0].RXPayload[0] == "0";
        }

        /// <summary>
        /// Retrieves the J1939 name success, address filtered, and overrides.
        /// </summary>
        /// <param name="ct">Cancellation token to allow for user aborts.</param>
        /// <returns>Tuple containing the J1939 name count, address count, address fail count, override count</returns>
        public Tuple<int, int, int, int> GetDeviceJ1939Statistics(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // All four statistics start at -1, which marks an unread value, as in the traffic
            // method.
            int name = -1;
            int addresses = -1;
            int addressFails = -1;
            int overrides = -1;

            List<DXMMessage> txMessages = new List<DXMMessage>();

            DXMMessage txStats = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.PRT_Get_Stats,
            };

            txMessages.Add(txStats);

            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            if (txMessages != null && txMessages.Count >= 1)
            {
                // The payload order is name count, address count, address-fail count and override
                // count, matching the order of the returned tuple.
                if (txStats.RXPayload != null &&
                    txStats.RXPayload.Count >= 4 &&
                    txStats.RXStatus == Errors.Success)
                {
                    CommsBuffer.Add("Parsing J1939 name statistics.");

                    if (!int.TryParse(txStats.RXPayload[0], out name))
                    {
                        CommsBuffer.Add("Failed parsing name count");
                        // Restores -1 because a failed TryParse leaves 0; the other three fields
                        // are handled the same way.
                        name = -1;
                    }

                    if (!int.TryParse(txStats.RXPayload[1], out addresses))
                    {
                        CommsBuffer.Add("Failed parsing address count");
                        addresses = -1;
                    }

                    if (!int.TryParse(txStats.RXPayload[2], out addressFails))
                    {
                        CommsBuffer.Add("Failed parsing address fail count");
                        addressFails = -1;
                    }

                    if (!int.TryParse(txStats.RXPayload[3], out overrides))
                    {
                        CommsBuffer.Add("Failed parsing override count");
                        overrides = -1;
                    }
                }
                else
                {
                    CommsBuffer.Add("Failed to retrieve J1939 name statistics.");
                }
            }

            return new Tuple<int, int, int, int>(name, addresses, addressFails, overrides);
        }

        #endregion

        #region Credentials

        /// <summary>
        /// Login and password are sent together as one Base64 string of login:pass; for login user
        /// and password pw the payload is 55dXNlcjpwdw==. Encoding.ASCII turns any non-ASCII
        /// character into ?, so such characters are not sent as typed. No length limit is checked
        /// here, unlike SetSMTPPassword.
        /// </summary>
        public bool SetPushAuth(string login,
                                string pass,
                                CancellationToken? ct = null,
                                IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnValue = false;

            //First, encode credentials in proper Base64 format
            string credentialString = Convert.ToBase64String(Encoding.ASCII.GetBytes(login + ":" + pass));

            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Local_Set_Push_Auth,
                //Need to add the sting "55" to the base64 encoded password
                TXPayload = new List<string>().Append("55" + credentialString).ToList(),
            };

            txMessages.Add(txDev);
            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // Only the reply status decides the result; the reply payload is ignored.
            if ((txMessages != null) &&
                (txMessages.Count >= 1) &&
                (txMessages[0].RXStatus == Errors.Success))
            {
                returnValue = true;
                CommsBuffer.Add("Comms: Push authentication set.");
            }
            else
            {
                CommsBuffer.Add("Comms: Failed to set push authenication.");
            }
            return returnValue;
        }

        /// <summary>
        /// Unlike the push and SMTP setters, the MQTT password is sent as plain text after the
        /// prefix, with no Base64 step and no length check.
        /// </summary>
        public bool SetMQTTPassword(string pass,
                                    CancellationToken? ct = null,
                                    IProgress<int>? progress = null)
        {

            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnValue = false;
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Local_Set_Alarm_MQTTPass,
                //Need to add the sting "55" to the password
                TXPayload = new List<string>().Append("55" + pass).ToList(),
            };

            txMessages.Add(txDev);
            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            if ((txMessages != null) &&
                (txMessages.Count >= 1) &&
                (txMessages[0].RXStatus == Errors.Success))
            {
                returnValue = true;
                CommsBuffer.Add("Comms: MQTT authentication password set.");
            }
            else
            {
                CommsBuffer.Add("Comms: Failed to set MQTT authenication password.");
            }
            return returnValue;
        }

        public bool SetSMTPPassword(string pass,
                                    CancellationToken? ct = null,
                                    IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnValue = false;
            // Passwords longer than 59 characters are refused locally and no message is sent. The
            // limit counts characters before Base64, which turns 59 bytes into 80 characters.
            if (pass.Length <= MAX_PasswordLength)
            {
                string credentialString = Convert.ToBase64String(Encoding.ASCII.GetBytes(pass));
                DXMMessage txDev = new DXMMessage()
                {
                    TXCommandEnum = DXMMessage.APICommand.Local_Set_Alarm_SMTPPass,
                    //Need to add the sting "55" to the base64 encoded password
                    TXPayload = new List<string>().Append("55" + credentialString).ToList(),
                };

                txMessages.Add(txDev);
                DXMMessage.ProgressReporter = progress;
                if (progress != null) { progress.Report(1); }
                _commsInterface.SynchronousTXRX(txMessages, ct);
                DXMMessage.ProgressReporter = null;

                if ((txMessages != null) &&
                    (txMessages.Count >= 1) &&
                    (txMessages[0].RXStatus == Errors.Success))
                {
                    returnValue = true;
                    CommsBuffer.Add("Comms: SMTP password set.");
                }
                else
                {
                    CommsBuffer.Add("Comms: Failed to set SMTP password.");
                }
            }
            else
            {
                CommsBuffer.Add("Comms: Failed to set SMTP password. Pass too long.");
            }
            return returnValue;
        }

        #endregion

        #region Management Commands

        /// <summary>
        /// Sends the reboot command to the device
        /// </summary>
        /// <returns></returns>
        public bool RebootDevice(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnValue = false;
            // The payload is a fixed string. BootFileUpload and FirmwareUpload call this without a
            // token or progress reporter after a successful upload.
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Local_Send_Boot_Command,
                TXPayload = new List<string>().Append("55S").ToList(),
            };

            txMessages.Add(txDev);
            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            if ((txMessages != null) &&
                (txMessages.Count >= 1) &&
                (txMessages[0].RXStatus == Errors.Success))
            {
                returnValue = true;
                CommsBuffer.Add("Comms: Device rebooted.");
            }
            else
            {
                CommsBuffer.Add("Comms: Failed to reboot device.");
            }
            return returnValue;
        }

        /// <summary>
        /// Takes no token and sets no progress reporter. Besides Success, the FlashSaveFail and
        /// WirelessConfigError statuses also count as acceptance.
        /// </summary>
        public bool SendConfigurationBypass()
        {
            bool returnvalue = true;
            List<DXMMessage> txMessages = new List<DXMMessage>();
            DXMMessage txMessage = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Send_Cfg_File_Bypass,
            };
            txMessages.Add(txMessage);
            try
            {
                _commsInterface.SynchronousTXRX(txMessages);
                // Any exception, from the exchange or from indexing the reply, gives false instead
                // of propagating.
                returnvalue = (new[] { Errors.Success, Errors.FlashSaveFail, Errors.WirelessConfigError }).Contains(txMessages[0].RXStatus);
            }
            catch
            {
                returnvalue = false;
            }
            return returnvalue;
        }

        /// <summary>
        /// This sets the baudrate on the device and only the device
        /// The serial setup on the PC side is not changed
        /// Device will reboot upon success
        /// </summary>
        /// <param name="newBaudRate">uint containing the new baudrate</param>
        /// <returns></returns>
        public bool SetBaudRate(uint newBaudRate, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnValue = false;
            // The rate is formatted with the current culture's ToString rather than the output
            // culture. For a uint both give plain digits, such as 115200.
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Device_Set_Baudrate,
                TXPayload = new List<string>().Append(newBaudRate.ToString()).ToList(),
            };

            txMessages.Add(txDev);
            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // The check is for Errors.Timeout, not Success. The call returns true only when the
            // exchange times out; a Success reply returns false.
            if ((txMessages != null) &&
                (txMessages.Count >= 0) &&
                (txMessages[0].RXStatus == Errors.Timeout))
            {
                CommsBuffer.Add("Comms: Set Baud Rate");
                returnValue = true;
            }
            else
            {
                CommsBuffer.Add("Comms: Failed to set Baud Rate");
            }
            return returnValue;
        }

        #endregion

        #region Credential Commands

        /// <summary>
        /// This sets the LCD authentication password
        /// </summary>
        /// <param name="newpass">uint containing the new password</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetLCDPassword(uint newpass, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool returnvalue = false;
            // The limit counts decimal digits. 999999999 passes, while 1000000000 up to uint's
            // 4294967295 is refused without contacting the device.
            if (newpass.ToString().Length > MAX_LENGTH_LCD_PASS)
            {
                CommsBuffer.Add("Failed set LCD pass.  Too many digits in password.");
            }
            else if (UnlockIfNecessary() == FileSystemResult.Success)
            {
                // Reached only after UnlockIfNecessary reports the file system unlocked using the
                // stored FileSystemPassword. A locked device with a wrong stored password returns
                // false, and this method logs nothing beyond what UnlockDevice logs.
                List<DXMMessage> txMessages = new List<DXMMessage>();
                /* Add message*/
                txMessages.Add(new DXMMessage()
                {
                    TXCommandEnum = DXMMessage.APICommand.Local_Set_LCD_Pass,
                    /*  The LCD-pass is sent as a string ( instead of integer)
                     *  We use the prepend character "+" to specify that the string
                     *  represents an integer.
                     */
                    TXPayload = new List<string> { "55+" + newpass.ToString(), }
                });

                DXMMessage.ProgressReporter = progress;
                if (progress != null) { progress.Report(1); }
                _commsInterface.SynchronousTXRX(txMessages, ct);
                DXMMessage.ProgressReporter = null;
                // true only for a Success status; no CommsBuffer line is added either way on this
                // path.
                returnvalue = ((txMessages != null) &&
                               (txMessages.Count >= 1) &&
                               (txMessages[0].RXStatus == Errors.Success));
            }
            return returnvalue;
        }

        /// <summary>
        /// This resets the LCD authentication password
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public bool BlankLCDPassword(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool returnvalue = false;

            // Writes 0 through the same command and prefix as SetLCDPassword, so it sends exactly
            // what SetLCDPassword(0) would.
            if (UnlockIfNecessary() == FileSystemResult.Success)
            {
                List<DXMMessage> txMessages = new List<DXMMessage>();

                // Add message
                txMessages.Add(new DXMMessage
                {
                    TXCommandEnum = DXMMessage.APICommand.Local_Set_LCD_Pass,

                    // The LCD-pass is sent as a single numeral string, starts with "+"
                    TXPayload = new List<string> { "55+" + "0", }
                });

                DXMMessage.ProgressReporter = progress;
                if (progress != null) { progress.Report(1); }
                _commsInterface.SynchronousTXRX(txMessages, ct);
                DXMMessage.ProgressReporter = null;
                returnvalue = ((txMessages != null) &&
                               (txMessages.Count >= 1) &&
                               (txMessages[0].RXStatus == Errors.Success));
            }
            return returnvalue;
        }

        /// <summary>
        /// This sets the admin/device authentication password
        /// </summary>
        /// <param name="newpass">string containing the new password</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetAdminPassword(string newpass, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnvalue = false;
            bool goodToGo = true;

            // Longer passwords are refused before any exchange and the stored FileSystemPassword
            // is left unchanged.
            if (newpass.Length > MAX_PasswordLength)
            {
                CommsBuffer.Add(string.Format("\tPassword too long.  Only {0} characters allowed for device password", MAX_PasswordLength));
                goodToGo = false;
            }

            if (goodToGo)
            {
                DXMMessage txDev = new DXMMessage()
                {
                    TXCommandEnum = DXMMessage.APICommand.Local_Set_Device_Pass,
                    TXPayload = new List<string>() { "55" + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(newpass)) },
                };
                txMessages.Add(txDev);

                DXMMessage.ProgressReporter = progress;
                if (progress != null) { progress.Report(1); }
                _commsInterface.SynchronousTXRX(txMessages, ct);
                DXMMessage.ProgressReporter = null;

                if ((txMessages != null) &&
                    (txMessages.Count >= 1) &&
                    (txMessages[0].RXStatus == Errors.Success))
                {
                    CommsBuffer.Add("Comms: Wrote admin password");
                    // On success the new password also becomes the stored FileSystemPassword, so
                    // later file operations unlock with it without the caller setting it again.
                    FileSystemPassword = newpass;
                    returnvalue = true;
                }
                else
                {
                    CommsBuffer.Add("Comms: Failed admin password write.");
                    returnvalue = false;
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// This unlocks the device filesystem and file transfer so
        /// scripts/config files or other files can be up/downloaded
        /// </summary>
        /// <param name="pass">string containing the new password</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool UnlockDevice(string pass, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnValue = false;
            bool goodToGo = true;

            if (pass.Length > MAX_PasswordLength)
            {
                CommsBuffer.Add(string.Format("\tPassword too long.  Only {0} characters allowed for device password", MAX_PasswordLength));
                goodToGo = false;
            }

            if (goodToGo)
            {
                DXMMessage txDev = new DXMMessage()
                {
                    TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Device_Unlock,
                    TXPayload = new List<string>().Append(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(pass))).ToList(),
                };
                txMessages.Add(txDev);

                DXMMessage.ProgressReporter = progress;
                if (progress != null) { progress.Report(1); }
                _commsInterface.SynchronousTXRX(txMessages, ct);
                DXMMessage.ProgressReporter = null;

                if ((txMessages != null) &&
                    (txMessages.Count >= 1) &&
                    (txMessages[0].RXStatus == Errors.Success))
                {
                    CommsBuffer.Add("Comms: Unlocked filesystem");
                    returnValue = true;
                }
                else
                {
                    CommsBuffer.Add("Comms: Failed unlock.");
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// This determines if an admin password is active
        /// </summary>
        /// <returns>true if set, false otherwise</returns>
        public bool IsDeviceLocked(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // Called by InitializeFileSystemOperation and UnlockIfNecessary, so every operation
            // built on those pays at least one extra exchange for this check.
            bool returnvalue = false;
            bool unknownError = false;
            List<DXMMessage> txMessages = new List<DXMMessage>();
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Is_Authentication_Set,
                TXPayload = new List<string>().ToList(),
            };

            txMessages.Add(txDev);

            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // Only a good reply of exactly 1 means locked. A 0, any other text, a bad status or a
            // missing payload all return false. unknownError marks the error cases so the unknown-error
            // line is logged.
            if ((txMessages != null) &&
                (txMessages.Count >= 1) &&
                (txMessages[0].RXPayload != null) &&
                (txMessages[0].RXPayload.Count >= 1))
            {
                if (txMessages[0].RXStatus == Errors.Success)
                {
                    if (txMessages[0].RXPayload[0] == "1")
                    {
                        CommsBuffer.Add("Comms: Admin password is set.");
                        returnvalue = true;
                    }
                    else if (txMessages[0].RXPayload[0] == "0")
                    {
                        CommsBuffer.Add("Comms: Admin password is not set. ");
                        returnvalue = false;
                    }
                    else
                    {
                        unknownError = true;
                    }
                }
                else
                {
                    unknownError = true;
                }
            }
            else
            {
                unknownError = true;
            }

            if (unknownError)
            {
                CommsBuffer.Add("Comms: Unknown error when detecting admin password. Command not supported?");
                returnvalue = false;
            }

            return returnvalue;
        }

        /// <summary>
        /// This removes the set admin pass
        /// </summary>
        /// <returns>true if removed, fale otherwise</returns>
        public bool RemoveAdminPass(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool returnvalue = false;
            bool unknownError = false;
            // The stored FileSystemPassword is not touched here, even when the removal succeeds.
            List<DXMMessage> txMessages = new List<DXMMessage>();
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Clear_Device_Pass,
                TXPayload = new List<string>().ToList(),
            };

            txMessages.Add(txDev);

            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            if ((txMessages != null) &&
                (txMessages.Count >= 1))
            {
                // A non-Success status also sets unknownError, so a refused removal logs both the
                // failure line and the unknown-error line.
                if (txMessages[0].RXStatus == Errors.Success)
                {
                    CommsBuffer.Add("Comms: Removed admin password.");
                    returnvalue = true;
                }
                else
                {
                    CommsBuffer.Add("Comms: Failed to remove admin password. ");
                    returnvalue = false;
                    unknownError = true;
                }
            }
            else
            {
                unknownError = true;
            }

            if (unknownError)
            {
                CommsBuffer.Add("Comms: Unknown error when removing admin password. Command not supported?");
                returnvalue = false;
            }

            return returnvalue;
        }

        #endregion

        #region Device Commands

        /// <summary>
        /// This tells the DXM to do factory reset
        /// </summary>
        /// <returns>true if reset, false otherwise</returns>
        public bool FactoryResetDXM(AsyncObservableCollection<string>? udpBuffer = null, CancellationToken? token = null)
        {
            // Messages go to the optional udpBuffer instead of CommsBuffer. With no buffer passed,
            // the outcome shows only in the return value.
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnvalue = false;
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = DXMMessage.APICommand.Comms_Factory_Reset,
            };

            txMessages.Add(txDev);

            //To reboot for changes to take effect
            _commsInterface.SynchronousTXRX(txMessages, token);

            if ((txMessages != null) &&
                (txMessages.Count >= 1))
            {
                if (txMessages[0].RXStatus == Errors.Success)
                {
                    udpBuffer?.Add("Comms: Performed factory reset.");
                    returnvalue = true;
                }
                else
                {
                    udpBuffer?.Add("Comms: Failed to perform factory reset.");
                    returnvalue = false;
                }
            }
            else
            {
                udpBuffer?.Add("Comms: Unknown error when performing factory reset.");
                returnvalue = false;
            }
            return returnvalue;
        }

        /// <summary>
        /// Set the device in server or client mode for
        /// wireless ethernet backbone. Device will
        /// accept attaching clients or will search for
        /// servers depending on configuration.
        /// Must reboot for changes to take effect.
        /// Set server mode to blank or 0 to disable back bone.
        /// </summary>
        /// <param name="setAsClient"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool SetWirelessEthernetBackboneMode(bool setAsClient, CancellationToken? token = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnvalue = false;

            //Create message based on client or server
            DXMMessage txDev = setAsClient ?
                new DXMMessage()
                {
                    TXCommandEnum = Protocols.DXMMessage.APICommand.Comms_WEB_Enable,
                    //49 -> Network Client mode; 0 -> Network Server mode
                    TXPayload = new List<string>() {"49"}
                } :
                new DXMMessage()
                {
                    TXCommandEnum = Protocols.DXMMessage.APICommand.Comms_WEB_Enable,
                    TXPayload = new List<string>() { "0" }
                };

            txMessages.Add(txDev);

            //To reboot for changes to take effect
            _commsInterface.SynchronousTXRX(txMessages, token);

            // Only the command's status is checked. The mode takes effect after a reboot, which
            // this method does not send.
            if ((txMessages != null) &&
                (txMessages.Count >= 1))
            {
                if (txMessages[0].RXStatus == Errors.Success)
                {
                    CommsBuffer.Add("Comms: Activated " + (setAsClient ? "client" : "server") +
                        " mode for Wireless Ethernet Backbone.");
                    returnvalue = true;
                }
                else
                {
                    CommsBuffer.Add("Comms: Failed to activate " + (setAsClient ? "client" : "server") +
                        " mode for Wireless Ethernet Backbone.");
                    returnvalue = false;
                }
            }
            else
            {
                CommsBuffer.Add("Comms: Unknown error when activating " + (setAsClient ? "client" : "server") +
                    " mode for Wireless Ethernet Backbone.");
                returnvalue = false;
            }
            return returnvalue;
        }

        /// <summary>
        /// 1) try to read the internal server ID register
        /// 2) if an exception happens, or the reported ID is over the max allowed id, return 1 
        ///    ( assume no instance has been set explicitly)
        /// 3) if the value is not parseable, return -1, else return the ID.
        /// </summary>
        /// <returns></returns>
        public int GetInternalSlaveID(CancellationToken? token = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            // -1 is returned for a missing reply, a non-Success status, or a value
            // Convert.ToUInt32 rejects, such as text or a negative number, which throws into the
            // catch below.
            int returnvalue = -1;
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Modbus_Server_InternalID_Read,
            };

            txMessages.Add(txDev);

            _commsInterface.SynchronousTXRX(txMessages, token);

            if ((txMessages != null) &&
               (txMessages.Count >= 1) &&
               (txMessages[0].RXPayload != null) &&
               (txMessages[0].RXPayload.Count >= 1))
            {
                if (txMessages[0].RXStatus == Errors.Success)
                {
                    try
                    {
                        uint reportedID = Convert.ToUInt32(txMessages[0].RXPayload[0]);
                        // Values up to 65535 are returned as read, so 247 gives 247; anything
                        // larger, such as 70000, gives 1.
                        returnvalue = (reportedID <= (uint)UInt16.MaxValue) ? Convert.ToUInt16(reportedID) : 1;
                        CommsBuffer.Add("Comms: Read Internal Server ID.");
                    }
                    catch
                    {
                        CommsBuffer.Add("Comms: Bad data received reading Internal Server ID.");
                    }
                }
                else
                {
                    CommsBuffer.Add("Comms: Failed to read Internal Server ID.");
                }
            }
            else
            {
                CommsBuffer.Add("Comms: Unknown error when reading Internal Server ID.");
            }

            return returnvalue;
        }

        /// <summary>
        /// Set internal server instance.  A reboot is required to change.
        /// </summary>
        /// <param name="slaveID"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool SetInternalSlaveID(ushort slaveID, CancellationToken? token = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool returnvalue = false;
            // Any ushort is sent without a range check, and only the reply status is read.
            DXMMessage txDev = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Modbus_Server_Configure,
                TXPayload = new List<string>() { slaveID.ToString(), }
            };

            txMessages.Add(txDev);

            _commsInterface.SynchronousTXRX(txMessages, token);

            if ((txMessages != null) &&
                (txMessages.Count >= 1))
            {
                if (txMessages[0].RXStatus == Errors.Success)
                {
                    CommsBuffer.Add("Comms: Wrote Internal Server ID.");
                    returnvalue = true;
                }
                else
                {
                    CommsBuffer.Add("Comms: Failed to write Internal Server ID.");
                    returnvalue = false;
                }
            }
            else
            {
                CommsBuffer.Add("Comms: Unknown error when writing Internal Server ID.");
                returnvalue = false;
            }
            return returnvalue;
        }

        #endregion

        #region PropertyChangedEvent

        /// <summary>
        /// Event for IPropertyChangedNotification
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Function for firing property changed event
        /// </summary>
        /// <param name="name">Name of property that changed</param>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            // FileSystemPassword's setter is the only caller of this within the class.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the device object, and the comms object if requested at construction
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes the memory structure for the object
        /// </summary>
        /// <param name="disposing">Boolean returned for the dispose request</param>
        protected virtual void Dispose(bool disposing)
        {
            // The comms object is disposed only when disposing is true, disposeOfComms was true at
            // construction, and the object implements IDisposable.
            if (disposing && DisposeOfComms && _commsInterface is IDisposable)
            {
                (_commsInterface as IDisposable).Dispose();
            }
        }
        #endregion

        #region File Handling

        /// <summary>
        /// This deletes a file from the device.
        /// </summary>
        /// <param name="filename">The destination file name and path to be saved on the device</param>
        /// <returns>
        /// Success: File delete without an error
        /// FailSerialSetup: Unable to set up serial port
        /// FailNoPathSpecified: No destination pathname was specified
        /// FailNoFileSpecified: No destination filename was specified
        /// FailDeviceLocked: Unable to unlock device for filetransfer
        /// FailPathTooLong: destination path and filename combind are too long
        /// FailDelete: File delete failed
        /// </returns>
        public FileSystemResult DeleteFile(string filename, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool goodToGo = true;
            // FailPathTooLong is the starting value and is what comes back when the length check
            // fails, because the block below then never runs.
            FileSystemResult returnvalue = FileSystemResult.FailPathTooLong;

            /* check path and filename length */
            if (filename.Length > MaxLengthOfFSTransaction)
            {
                CommsBuffer.Add(string.Format("\tPath too long.  Only {0} characters allowed in filesystem transactions.", MaxLengthOfFSTransaction));
                goodToGo = false;
            }

            if (goodToGo)
            {
                // The unlock, close and delete exchanges run with persistence forced on. The
                // caller's setting is restored on every path through the block.
                bool oldPersistance_Flag = _commsInterface.PersistentComms;
                _commsInterface.PersistentComms = true;

                // InitializeFileSystemOperation unlocks if needed and sends a file close;
                // UnlockIfNecessary then checks the lock state again before the delete.
                returnvalue = InitializeFileSystemOperation();
                if (returnvalue == FileSystemResult.Success)
                {
                    returnvalue = UnlockIfNecessary();
                    if (returnvalue == FileSystemResult.Success)
                    {
                        List<DXMMessage> txMessages = new List<DXMMessage>();
                        // The boot configuration file can never be deleted through here. The check
                        // ignores case, so wlconfig.xml is refused too, but a name with a path in
                        // front of it, such as /WLConfig.xml, is not matched.
                        if (filename.ToUpper() != BootFile.ToUpper())
                        {
                            DXMMessage txdel = new DXMMessage()
                            {
                                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_File_Delete,
                            };
                            txdel.TXPayload.Add(filename);
                            if (progress != null) { progress.Report(1); }
                            txMessages.Add(txdel);
                            DXMMessage.ProgressReporter = progress;
                            _commsInterface.SynchronousTXRX(txMessages, ct);
                            DXMMessage.ProgressReporter = null;

                            // Success also needs an empty payload. A Success status with any
                            // payload string counts as a failed delete.
                            if ((txMessages != null) &&
                                (txMessages.Count >= 1) &&
                                (txMessages[0].RXPayload != null) &&
                                (txMessages[0].RXStatus == Errors.Success) &&
                                (txMessages[0].RXPayload.Count == 0))
                            {
                                CommsBuffer.Add("Comms: File delete executed.");
                                returnvalue = FileSystemResult.Success;
                            }
                            else if (ct.HasValue && ct.Value.IsCancellationRequested)
                            {
                                returnvalue = FileSystemResult.Cancelled;
                                CommsBuffer.Add("Comms: file delete cancelled.");
                            }
                            else
                            {
                                CommsBuffer.Add("Comms: File delete failed.");
                                returnvalue = FileSystemResult.FailDelete;
                            }
                        }
                        else
                        {
                            CommsBuffer.Add("Comms: File delete failed.  Not possible to delete boot config file.");
                            returnvalue = FileSystemResult.FailDelete;
                        }
                    }
                }
                _commsInterface.PersistentComms = oldPersistance_Flag;
            }
            return returnvalue;
        }

        /// <summary>
        /// This gets the directory listing for the filesystem.  If the device is locked, it will
        /// attempt to use the specified password in the settings to attempt to unlock.  If that fails,
        /// or if the password doesn't correctly unlock the filesystem, failure will return.
        /// </summary>
        /// <param name="result">List<string> containing a list of filesystem entries on success</param>
        /// <returns>
        /// Success: Directory listing acquired
        /// FailSerialSetup: Unable to set up serial
        /// FailDeviceLocked: Device locked and failed to unlock/match password
        /// </returns>
        public FileSystemResult DirectoryListing(out List<string> result, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool oldPersistance_Flag = _commsInterface.PersistentComms;
            _commsInterface.PersistentComms = true;

            // The block-based listing is tried first. Only a FailUnsupported result, which it
            // returns when its setup reply is unusable, triggers the single-message legacy
            // listing. A Cancelled or FailDirectoryListing from the block method is returned as
            // is.
            FileSystemResult returnFSResult = NonLegacyDirectoryListing(out result, ct, progress);

            if(returnFSResult == FileSystemResult.FailUnsupported)
            {
                returnFSResult = LegacyDirectoryListing(out result, ct, progress);
            }
            
            _commsInterface.PersistentComms = oldPersistance_Flag;
            return returnFSResult;
        }

        private FileSystemResult NonLegacyDirectoryListing(out List<string> result, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // FailUnsupported is kept when the setup exchange fails, and DirectoryListing reads
            // that as the signal to fall back.
            FileSystemResult returnvalue = FileSystemResult.FailUnsupported;
            result = new List<string>();
            string path = "";

            List<DXMMessage> txMessages = new List<DXMMessage>();

            DXMMessage txdm = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_File_Listing_Block,
            };

            if (!String.IsNullOrWhiteSpace(path))
            {
                txdm.TXPayload.Add(path);
            }
            txMessages.Add(txdm);

            _commsInterface.SynchronousTXRX(txMessages, ct);

            // The setup reply carries two numbers. Here only the second, totalItems, sets how many
            // block requests follow; the verbose variant loops over both added together.
            int itemsToRead = 0;
            int totalItems = 0;
            //Do Setup
            if (txMessages != null &&
                txMessages.Count > 0 &&
                txMessages[0].TXStatus == Errors.Success &&
                txMessages[0].RXStatus == Errors.Success &&
                txMessages[0].RXPayload.Count >= 2 &&
                int.TryParse(txMessages[0].RXPayload[0], out itemsToRead) &&
                int.TryParse(txMessages[0].RXPayload[1], out totalItems))
            {
                if (progress != null) { progress.Report(totalItems); }
                DXMMessage.ProgressReporter = progress;
                returnvalue = FileSystemResult.Success;

                // Blocks are requested by one-based index, 1 through totalItems. The first failed
                // or cancelled request stops the loop; entries already gathered stay in result
                // while the method returns the failure code.
                for (int i = 0; i < totalItems; i++)
                {
                    txMessages.Clear();

                    txMessages.Add(new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Local_File_Listing_Block_Request,
                        TXPayload = new List<string>().Append((i + 1).ToString()).ToList(),
                    });

                    if (!String.IsNullOrWhiteSpace(path))
                    {
                        txMessages.First().TXPayload.Add(path);
                    }

                    _commsInterface.SynchronousTXRX(txMessages, ct);

                    var parseResult = false;
                    parseResult = txMessages != null &&
                        txMessages.Count > 0 &&
                        txMessages[0].TXStatus == Errors.Success &&
                        txMessages[0].RXStatus == Errors.Success &&
                        txMessages[0].RXPayload != null &&
                        txMessages[0].RXPayload.Count > 0;

                    if (!(ct.HasValue && ct.Value.IsCancellationRequested) &&
                        parseResult)
                    {
                        // Each block is cleaned of the EOL marker and line breaks and added as one
                        // entry, so one block gives one list item. The legacy reply, by contrast,
                        // is split on commas.
                        string resultValue = txMessages[0].RXPayload[0].Replace("EOL", "").Trim().Replace(Environment.NewLine, "");
                        result.Add(resultValue.Trim());
                    }
                    else
                    {
                        if (ct.HasValue && ct.Value.IsCancellationRequested)
                        {
                            returnvalue = FileSystemResult.Cancelled;
                            break;
                        }
                        else
                        {
                            returnvalue = FileSystemResult.FailDirectoryListing;
                            break;
                        }
                    }
                }
                DXMMessage.ProgressReporter = null;
            }

            return returnvalue;
        }

        private FileSystemResult LegacyDirectoryListing(out List<string> result, CancellationToken? ct, IProgress<int>? progress)
        {
            FileSystemResult returnvalue = FileSystemResult.FailDirectoryListing;
            result = new List<string>();

            List<DXMMessage> txMessages = new List<DXMMessage>();

            DXMMessage txdm = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Directory_List,
            };
            txMessages.Add(txdm);
            DXMMessage.ProgressReporter = progress;
            if (progress != null) { progress.Report(1); }
            _commsInterface.SynchronousTXRX(txMessages, ct);
            DXMMessage.ProgressReporter = null;

            // The whole listing arrives in one reply that must end in EOL; a reply cut short
            // without the marker counts as a failure.
            if (txMessages != null &&
                txMessages.Count >= 1 &&
                txMessages[0].RXPayload != null &&
                txMessages[0].RXStatus == Errors.Success &&
                txMessages[0].RXPayload.Count >= 1 &&
                txMessages[0].RXPayload[0].EndsWith("EOL"))
            {
                // After EOL is removed, line breaks become commas and the text is split on commas,
                // so A.TXT, a line break and B.TXT give [A.TXT, B.TXT]. Environment.NewLine is
                // CRLF on Windows and LF elsewhere, so the replaced sequence depends on the host.
                string resultValue = txMessages[0].RXPayload[0].Replace("EOL", "").Trim().Replace(Environment.NewLine, ",");
                result.AddRange(resultValue.Split(','));
                returnvalue = FileSystemResult.Success;
                CommsBuffer.Add("Comms: Successful directory listing.");
            }
            else
            {
                CommsBuffer.Add("Comms: Failed directory listing.");
            }


            return returnvalue;
        }

        /// <summary>
        /// This gets the directory listing for the filesystem.  If the device is locked, it will
        /// attempt to use the specified password in the settings to attempt to unlock.  If that fails,
        /// or if the password doesn't correctly unlock the filesystem, failure will return. Provides
        /// verbose output.
        /// </summary>
        /// <param name="result">List<FormattedFileSystemEntry> containing a list of filesystem entries on success</param>
        /// <returns>
        /// Success: Directory listing acquired
        /// FailSerialSetup: Unable to set up serial
        /// FailDeviceLocked: Device locked and failed to unlock/match password
        /// </returns>
        public FileSystemResult DirectoryListingVerbose(out List<FileSystemEntry> result, string path = "", CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool oldPersistance_Flag = _commsInterface.PersistentComms;
            _commsInterface.PersistentComms = true;

            // Same fallback rule as DirectoryListing, with path passed to both variants.
            FileSystemResult returnFSResult = NonLegacyDirectoryListingVerbose(out result, path, ct, progress);

            if(returnFSResult == FileSystemResult.FailUnsupported)
            {
                returnFSResult = LegacyDirectoyrListingVerbose(out result, path, ct, progress);
            }
            
            _commsInterface.PersistentComms = oldPersistance_Flag;
            return returnFSResult;
        }

        private FileSystemResult NonLegacyDirectoryListingVerbose(out List<FileSystemEntry> result, string path = "", CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            FileSystemResult returnvalue = FileSystemResult.FailUnsupported;
            result = new List<FileSystemEntry>();

            List<DXMMessage> txMessages = new List<DXMMessage>();
            DXMMessage txlv2 = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_File_Listing_Block,
            };
            // An empty or blank path asks for the root listing. Otherwise the path is added as a
            // second payload string in the setup request and in every entry request.
            if (!string.IsNullOrWhiteSpace(path))
            {
                txlv2.TXPayload.Add(path);
            }
            txMessages.Add(txlv2);
            _commsInterface.SynchronousTXRX(txMessages, ct);

            int itemsToRead = 0;
            int totalItems = 0;
            //Do Setup
            if (txMessages != null &&
                txMessages.Count > 0 &&
                txMessages[0].TXStatus == Errors.Success &&
                txMessages[0].RXStatus == Errors.Success &&
                txMessages[0].RXPayload.Count >= 2 &&
                int.TryParse(txMessages[0].RXPayload[0], out itemsToRead) &&
                int.TryParse(txMessages[0].RXPayload[1], out totalItems))
            {
                // The step count is the same sum that bounds the loop below.
                if (progress != null) { progress.Report(totalItems + itemsToRead); }
                DXMMessage.ProgressReporter = progress;
                int failcounter = 0;
                // Entries are requested by one-based index up to the sum of the two setup numbers;
                // for a setup reply of 3 and 10 the loop asks for entries 1 to 13.
                for (int i = 0; i < totalItems + itemsToRead; i++)
                {
                    txMessages.Clear();
                    txMessages.Add(new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Local_File_Listing_Entry,
                        TXPayload = new List<string>().Append((i + 1).ToString(Utilities.ApplicationOutputCulture.NumberFormat)).ToList(),
                    });
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        txMessages.First().TXPayload.Add(path);
                    }

                    _commsInterface.SynchronousTXRX(txMessages, ct);

                    bool parseResult;
                    parseResult = txMessages != null &&
                                  txMessages.Count > 0 &&
                                  txMessages[0].TXStatus == Errors.Success &&
                                  txMessages[0].RXStatus == Errors.Success &&
                                  txMessages[0].RXPayload != null &&
                                  txMessages[0].RXPayload.Count > 0;

                    //Especially since vfs has now been rewritten, it is possible for the file system to be locked, unmounted, or otherwise naughty
                    //so simply continuing until the end of the banked data isn't guaranteed to catch the full listing, in this case, continue
                    //until the prior reported count of all file types is reached.
                    if (ct.HasValue && ct.Value.IsCancellationRequested || !parseResult)
                    {
                        if (ct.HasValue && ct.Value.IsCancellationRequested)
                        {
                            returnvalue = FileSystemResult.Cancelled;
                            break;
                        }
                        else
                        {
                            returnvalue = FileSystemResult.FailDirectoryListing;
                            break;
                        }
                    }
                    else
                    {
                        returnvalue = FileSystemResult.Success;
                        // Every entry from this call gets the same parent: / for the root, or the
                        // path plus a trailing slash, so docs becomes docs/.
                        string currentAbsolutePath = (String.IsNullOrEmpty(path) ? "/" : path + "/");

                        // An entry is expected as four comma-separated fields: hex attributes,
                        // date, time and name.
                        string[] entryItems = txMessages[0].RXPayload[0].Split(',');

                        if (entryItems.Count() == 4)
                        {
                            failcounter = 0;

                            Protocols.DXMMessage.FileSystemAttributes attributes = new Protocols.DXMMessage.FileSystemAttributes();
                            List<string> listItems = entryItems.ToList();

                            int attrDecode;
                            bool canRead = int.TryParse(listItems[0], System.Globalization.NumberStyles.HexNumber, Utilities.ApplicationOutputCulture.NumberFormat, out attrDecode);
                            // Enum.TryParse accepts any numeric string, so the real filters are
                            // the hex parse and the three flag tests. Hidden, system and
                            // volume-label entries are dropped without counting as failures.
                            if (canRead && Enum.TryParse<Protocols.DXMMessage.FileSystemAttributes>(attrDecode.ToString(), out attributes) &&
                                        !(attributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.Hidden)) &&
                                        !(attributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.System)) &&
                                        !(attributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.VolumeLabel)))
                            {
                                String replacePlaceholder = listItems[3];
                                // An EOL marker on the name is turned into a space and then
                                // trimmed away.
                                if (replacePlaceholder.EndsWith("EOL"))
                                    replacePlaceholder = replacePlaceholder.Replace("EOL", " ");
                                replacePlaceholder = replacePlaceholder.Trim();
                                result.Add(new FileSystemEntry(attributes, listItems[1], listItems[2], replacePlaceholder, currentAbsolutePath));
                            }
                        }
                        else
                        {
                            // A reply without exactly four fields is retried at the same index:
                            // i-- undoes the loop increment up to three times, so one index can be
                            // asked for four times in all. After the fourth bad reply the counter
                            // resets and the loop moves on without adding an entry. Any good
                            // four-field reply also resets the counter.
                            if(failcounter < 3)
                            {
                                failcounter++;
                                i--;
                            } else {
                                failcounter = 0;
                            } 
                        }
                    }
                }
                DXMMessage.ProgressReporter = null;
            }
            return returnvalue;
        }

        private FileSystemResult LegacyDirectoyrListingVerbose(out List<FileSystemEntry> result, string path, CancellationToken? ct, IProgress<int>? progress)
        {
            // Starts at None; every path below replaces it with FailPathTooLong, Success or
            // FailDirectoryListing.
            FileSystemResult returnvalue = FileSystemResult.None;
            bool goodToGo = true;
            result = new List<FileSystemEntry>();
            /* Check lengths combined */
            if (path.Length > MaxLengthOfFSTransaction)
            {
                CommsBuffer.Add(string.Format("\tPath too long.  Only {0} characters allowed in filesystem transactions.", MaxLengthOfFSTransaction));
                returnvalue = FileSystemResult.FailPathTooLong;
                goodToGo = false;
            }

            List<DXMMessage> txMessages = new List<DXMMessage>();

            if (goodToGo)
            {
                DXMMessage txlv = path != "" ?
                    new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Listing,
                        TXPayload = new List<string>().Append(path).ToList(),
                    }
                    :
                    new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Listing,
                    };
                txMessages.Add(txlv);
                if (progress != null) { progress.Report(1); }
                DXMMessage.ProgressReporter = progress;
                _commsInterface.SynchronousTXRX(txMessages, ct);
                DXMMessage.ProgressReporter = null;

                if (txMessages != null && txMessages.Count >= 1 &&
                    txMessages[0].RXPayload != null && txMessages[0].RXStatus == Errors.Success &&
                    txMessages[0].RXPayload.Count >= 1 && txMessages[0].RXPayload[0].EndsWith("EOL"))
                {
                    // Lines are split on CRLF exactly, with empty lines dropped. Each line with
                    // four comma fields is decoded as in the block-based variant; other lines are
                    // skipped without affecting the result.
                    string[] dirlist = txMessages[0].RXPayload[0].Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    string currentAbsolutePath = (String.IsNullOrEmpty(path) ? "/" : path + "/");
                    foreach (string listItem in dirlist)
                    {
                        string[] list = listItem.Split(',');
                        if (list.Count() == 4)
                        {
                            Protocols.DXMMessage.FileSystemAttributes attributes = new Protocols.DXMMessage.FileSystemAttributes();
                            List<string> listItems = list.ToList();
                            int attrDecode;
                            bool canRead = int.TryParse(listItems[0],
                                                        System.Globalization.NumberStyles.HexNumber,
                                                        Utilities.ApplicationOutputCulture.NumberFormat,
                                                        out attrDecode);
                            if (canRead && Enum.TryParse<Protocols.DXMMessage.FileSystemAttributes>(attrDecode.ToString(),
                                                                               out attributes) &&
                                           !(attributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.Hidden)) &&
                                           !(attributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.System)) &&
                                           !(attributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.VolumeLabel)))
                            {
                                result.Add(new FileSystemEntry(attributes, listItems[1], listItems[2], listItems[3], currentAbsolutePath));
                            }
                        }
                    }
                    returnvalue = FileSystemResult.Success;
                    CommsBuffer.Add("Comms: Successful directory listing.");
                }
                else
                {
                    returnvalue = FileSystemResult.FailDirectoryListing;
                    CommsBuffer.Add("Comms: Failed directory listing.");
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// This method checks for the existance of a file on the device
        /// </summary>
        /// <param name="filename">File and pathname</param>
        /// <returns></returns>
        public FileSystemResult DoesFileExistOnDevice(string filename, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool goodToGo = true;
            List<DXMMessage> txMessages = new List<DXMMessage>();

            if (filename.Length > MaxLengthOfFSTransaction)
            {
                CommsBuffer.Add(string.Format("\tPath too long.  Only {0} characters allowed in filesystem transactions.", MaxLengthOfFSTransaction));
                goodToGo = false;
            }

            // Starts as FailPathTooLong. It keeps that value not only for a long name but also
            // when the check exchange fails, since the failure branch below does not reassign it.
            FileSystemResult returnvalue = FileSystemResult.FailPathTooLong;
            if (goodToGo)
            {
                // The boot file name, compared in upper case and without a path, is reported as
                // existing without asking the device.
                if (filename.ToUpper() != "WLCONFIG.XML")
                {
                    DXMMessage txlf = new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Local_File_Check,
                    };
                    txlf.TXPayload.Add(filename);
                    txMessages.Add(txlf);

                    DXMMessage.ProgressReporter = progress;
                    if (progress != null) { progress.Report(1); }
                    _commsInterface.SynchronousTXRX(txMessages, ct);
                    DXMMessage.ProgressReporter = null;

                    if (txMessages != null && txMessages.Count >= 1 &&
                        txMessages[0].RXStatus == Errors.Success && txMessages[0].RXPayload != null &&
                        txMessages[0].RXPayload.Count >= 1)
                    {
                        CommsBuffer.Add("Comms: File command executed.");
                        // Exactly the text 1 means the file exists; any other first payload
                        // string, including an empty one, means it does not.
                        if (txMessages[0].RXPayload[0] == "1")
                        {
                            returnvalue = FileSystemResult.FileExists;
                        }
                        else
                        {
                            returnvalue = FileSystemResult.FileDoesntExist;
                        }
                    }
                    else
                    {
                        CommsBuffer.Add("Comms: File command failed.");
                    }
                }
                else
                {
                    returnvalue = FileSystemResult.FileExists;
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// This downloads the boot file from the DXM and saves it locally.
        /// </summary>
        /// <param name="savefile">Filename to be saved locally</param>
        public FileSystemResult BootFileDownload(string savefile, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // Fixed to WLConfig.xml. The local save takes the text path of FileDownload, because
            // .xml is not a binary extension.
            return FileDownload(BootFile, savefile, ct, progress);
        }

        /// <summary>
        /// This downloads the scheduler update file from the DXM and saves it locally.
        /// </summary>
        /// <param name="savefile">Filename to be saved locally</param>
        public FileSystemResult DynamicScheduleFileDownload(string savefile, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // Fixed to SchedConfig.xml and saved as text, like the boot file.
            return FileDownload(SchedulerUpdateFile, savefile, ct, progress);
        }

        /// <summary>
        /// This downloads the  file from the DXM and saves it locally.
        /// </summary>
        /// <param name="downfile">Filename to be downloaded</param>
        /// <param name="saveFile">Filename to be saved locally</param>
        public FileSystemResult GenericFileDownload(string downfile, string saveFile, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            return FileDownload(downfile, saveFile, ct, progress);
        }

        /// <summary>
        /// This downloads the a file from the DXM and saves it locally.  It downloads the
        /// contents of a file into a Stringcollection.
        /// </summary>
        /// <param name="filename">The path and filename of the file to be transfered from the DXM</param>
        /// <param name="saveFile">String containing file name to save file locally
        /// <returns>
        /// Success: File Downloaded and saved successfully
        /// FailSerialSetup: Unable to set up serial port
        /// FailNoPathSpecified: No source path name was specified
        /// FailNoFileSpecified: No save file was specified
        /// FailDeviceLocked: Unable to unlock device for file transfer
        /// FailPathTooLong: Source path and filename combined are too long
        /// FailFileTransfer: Failed to transfer file from the device
        /// FailLocalFileSave: Failed to save the file on the local file system</returns>
        private FileSystemResult FileDownload(string downfile, string saveFile, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool oldPersistance_Flag = _commsInterface.PersistentComms;
            _commsInterface.PersistentComms = true;

            FileSystemResult returnvalue = FileSystemResult.None;
            if (!_commsInterface.PersistentComms)
            {
                returnvalue = FileSystemResult.FailSerialSetup;
                CommsBuffer.Add("\tUnable to set up serial port for file download.");
            }
            else
            {
                /* check path and filename length */
                if (downfile.Length > MaxLengthOfFSTransaction)
                {
                    returnvalue = FileSystemResult.FailPathTooLong;
                    CommsBuffer.Add(string.Format("\tPath too long. Only {0} characters allowed in filesystem transactions.", MaxLengthOfFSTransaction));
                }
                else
                {
                    returnvalue = InitializeFileSystemOperation();
                }
            }

            if (returnvalue == FileSystemResult.Success)
            {
                // Only extensions listed in BinaryFileExtensions switch on binary mode; the
                // comparison is in upper case, so .esb and .ESB both count.
                bool isBinary = Array.IndexOf(BinaryFileExtensions, Path.GetExtension(downfile).ToUpper()) >= 0;

                List<DXMMessage> txMessages = new List<DXMMessage>();
                // The open request carries the file name, two zero fields and the flags number.
                // Verbose alone is sent as 1; Verbose with Binary is sent as 3.
                List<string> fileSendArgs = new List<string>
                {
                    downfile,
                    "0",
                    "0"
                };

                FileTransferFlags flags = FileTransferFlags.Verbose;
                if (isBinary)
                {
                    flags |= FileTransferFlags.Binary;
                }

                fileSendArgs.Add(((uint)flags).ToString(Utilities.ApplicationOutputCulture.NumberFormat));

                DXMMessage txOpen = new DXMMessage()
                {
                    TXCommandEnum = Protocols.DXMMessage.APICommand.Local_File_Open_Read,
                    TXPayload = fileSendArgs
                };

                txMessages.Add(txOpen);
                _commsInterface.SynchronousTXRX(txMessages, ct);

                // The reply's first string must be a nonzero length. Convert.ToInt32 throws on
                // non-numeric text, and that exception is not caught here.
                if (txMessages != null && txMessages.Count >= 1 &&
                    txMessages[0].RXStatus == Errors.Success &&
                    txMessages[0].RXPayload != null && txMessages[0].RXPayload.Count >= 1 &&
                    Convert.ToInt32(txMessages[0].RXPayload[0]) != 0)
                {
                    int fileLength = Convert.ToInt32(txMessages[0].RXPayload[0]);
                    // Binary files travel as two hex characters per byte, so the received
                    // character count is compared against twice the reported length. This matches
                    // how FileToStringCollection expands uploads.
                    if (isBinary) { fileLength *= 2; }
                    // Block count for 512-character blocks. For 1000 characters: 1000/512 = 1,
                    // plus 1, plus 1 for the remainder gives 3 requests. For 1024: 2 plus 1, minus
                    // 1 for no remainder, gives 2. The loop also stops early on an EOF block.
                    int itemstoget = (fileLength / 512) + 1;
                    if (fileLength % 512 != 0) { itemstoget++; }
                    if (fileLength % 512 == 0) { itemstoget--; }
                    txMessages.Clear();

                    System.Collections.Specialized.StringCollection resultValue = new System.Collections.Specialized.StringCollection();
                    if (progress != null) { progress.Report(itemstoget); }
                    DXMMessage.ProgressReporter = progress;
                    int totalcount = 0;
                    // Blocks are requested by one-based index. A failure, cancellation, wrong
                    // reply command, fewer than three fields or a third field of EOF ends the
                    // loop. The data sits in the third payload field.
                    for (int i = 1; i < (itemstoget + 1); i++)
                    {
                        txMessages.Clear();
                        fileSendArgs.Clear();
                        fileSendArgs.Add(i.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                        DXMMessage txGL = new DXMMessage()
                        {
                            TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Get_Line,
                            TXPayload = fileSendArgs,
                            IsBinaryDownload = isBinary,
                        };
                        txMessages.Add(txGL);
                        _commsInterface.SynchronousTXRX(txMessages, ct);
                        if (ct.HasValue && ct.Value.IsCancellationRequested ||
                            txGL == null ||
                            txGL.TXStatus != Errors.Success ||
                            txGL.RXStatus != Errors.Success ||
                            txGL.RXCommandEnum != DXMMessage.APICommand.Local_Get_Line ||
                            txGL.RXPayload == null || txGL.RXPayload.Count < 3 ||
                            (txGL.RXPayload[2] == "EOF"))
                        {
                            break;
                        }
                        else
                        {
                            resultValue.Add(txGL.RXPayload[2]);
                            totalcount += txGL.RXPayload[2].Length;
                        }
                    }
                    // The close is sent without the token, so the device file is closed even after
                    // a cancellation.
                    txMessages.Clear();
                    DXMMessage txCF = new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Close_File,
                    };
                    txMessages.Add(txCF);
                    DXMMessage.ProgressReporter = null;
                    _commsInterface.SynchronousTXRX(txMessages);
                    if (ct.HasValue && ct.Value.IsCancellationRequested)
                    {
                        CommsBuffer.Add("Comms: File download cancelled");
                        returnvalue = FileSystemResult.Cancelled;
                    }
                    else if (fileLength == totalcount)
                    {
                        // Reached only with the exact character count, which for binary files is
                        // twice the byte length. A short total gives FailFileTransfer and nothing
                        // is written locally.
                        CommsBuffer.Add("Comms: File successfully downloaded.  Attempting to save.");
                        returnvalue = StringCollectionToFile(saveFile, ref resultValue, isBinary);
                    }
                    else
                    {
                        returnvalue = FileSystemResult.FailFileTransfer;
                        CommsBuffer.Add("Comms: Failed file download.");
                    }

                    // If the first close was not acknowledged, one more close is sent through
                    // FileClose without checking its status, and the result decided above stands.
                    if (txCF != null && txCF.RXStatus != Errors.Success)
                    {
                        CommsBuffer.Add("Comms: Attempting to clean up file operation");
                        FileClose();
                    }
                }
                else
                {
                    returnvalue = FileSystemResult.FailFileTransfer;
                    CommsBuffer.Add("Comms: Failed file download.  Unable to initiate file transfer.");
                }
            }
            _commsInterface.PersistentComms = oldPersistance_Flag;
            return returnvalue;
        }

        /// <summary>
        /// Downloads the current configuration from the DXM as xml.
        /// </summary>
        /// <param name="configString"></param>
        /// <returns></returns>
        public FileSystemResult GetConfigurationFromDXM(out string configString, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            FileSystemResult returnvalue = FileSystemResult.None;
            // configString stays null on every failure or cancellation; it is set only after a
            // download with the exact length.
            configString = null;

            bool oldPersistance_Flag = _commsInterface.PersistentComms;
            _commsInterface.PersistentComms = true;

            if (!_commsInterface.PersistentComms)
            {
                returnvalue = FileSystemResult.FailSerialSetup;
                CommsBuffer.Add("\tUnable to set up serial port for file download.");
            }
            else
            {
                /* check path and filename length */
                if (BootFile.Length > MaxLengthOfFSTransaction)
                {
                    returnvalue = FileSystemResult.FailPathTooLong;
                    CommsBuffer.Add(string.Format("\tPath too long. Only {0} characters allowed in filesystem transactions.", MaxLengthOfFSTransaction));
                }
                else
                {
                    returnvalue = InitializeFileSystemOperation();
                }
            }

            // BootFile ends in .xml, which is not in BinaryFileExtensions, so isBinary is false
            // here and the FailUnsupported line does not fire.
            bool isBinary = Array.IndexOf(BinaryFileExtensions, Path.GetExtension(BootFile).ToUpper()) >= 0;
            if (isBinary) { returnvalue = FileSystemResult.FailUnsupported; }
            if (returnvalue == FileSystemResult.Success)
            {

                List<DXMMessage> txMessages = new List<DXMMessage>();
                List<string> fileSendArgs = new List<string>
                {
                    BootFile,
                    "0",
                    "0"
                };

                FileTransferFlags flags = FileTransferFlags.Verbose;
                if (isBinary)
                {
                    flags |= FileTransferFlags.Binary;
                }

                fileSendArgs.Add(((uint)flags).ToString(Utilities.ApplicationOutputCulture.NumberFormat));

                DXMMessage txOpen = new DXMMessage()
                {
                    TXCommandEnum = Protocols.DXMMessage.APICommand.Local_File_Open_Read,
                    TXPayload = fileSendArgs
                };

                txMessages.Add(txOpen);
                _commsInterface.SynchronousTXRX(txMessages, ct);

                if (txMessages != null && txMessages.Count >= 1 &&
                    txMessages[0].RXStatus == Errors.Success &&
                    txMessages[0].RXPayload != null && txMessages[0].RXPayload.Count >= 1 &&
                    Convert.ToInt32(txMessages[0].RXPayload[0]) != 0)
                {
                    // The length, block arithmetic and block loop below work as in FileDownload;
                    // only the handling of the finished text differs.
                    int fileLength = Convert.ToInt32(txMessages[0].RXPayload[0]);
                    if (isBinary) { fileLength *= 2; }
                    int itemstoget = (fileLength / 512) + 1;
                    if (fileLength % 512 != 0) { itemstoget++; }
                    if (fileLength % 512 == 0) { itemstoget--; }
                    txMessages.Clear();

                    System.Collections.Specialized.StringCollection resultValue = new System.Collections.Specialized.StringCollection();
                    if (progress != null) { progress.Report(itemstoget); }
                    DXMMessage.ProgressReporter = progress;
                    int totalcount = 0;
                    for (int i = 1; i < (itemstoget + 1); i++)
                    {
                        txMessages.Clear();
                        fileSendArgs.Clear();
                        fileSendArgs.Add(i.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                        DXMMessage txGL = new DXMMessage()
                        {
                            TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Get_Line,
                            TXPayload = fileSendArgs,
                            IsBinaryDownload = isBinary,
                        };
                        txMessages.Add(txGL);
                        _commsInterface.SynchronousTXRX(txMessages, ct);
                        if (ct.HasValue && ct.Value.IsCancellationRequested ||
                            txGL == null ||
                            txGL.TXStatus != Errors.Success ||
                            txGL.RXStatus != Errors.Success ||
                            txGL.RXCommandEnum != DXMMessage.APICommand.Local_Get_Line ||
                            txGL.RXPayload == null || txGL.RXPayload.Count < 3 ||
                            (txGL.RXPayload[2] == "EOF"))
                        {
                            break;
                        }
                        else
                        {
                            resultValue.Add(txGL.RXPayload[2]);
                            totalcount += txGL.RXPayload[2].Length;
                        }
                    }
                    txMessages.Clear();
                    DXMMessage txCF = new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Close_File,
                    };
                    txMessages.Add(txCF);
                    DXMMessage.ProgressReporter = null;
                    // The close is sent without the token, as in FileDownload, so it runs after a
                    // cancellation too.
                    _commsInterface.SynchronousTXRX(txMessages);
                    if (ct.HasValue && ct.Value.IsCancellationRequested)
                    {
                        CommsBuffer.Add("Comms: File download cancelled");
                        returnvalue = FileSystemResult.Cancelled;
                    }
                    else if (fileLength == totalcount)
                    {
                        CommsBuffer.Add("Comms: File successfully downloaded.  Attempting to save.");
                        string fileString = "";
                        foreach (string val in resultValue) {
                            /*
                             * Replace the data's ASCII substituted carriage returns \r and line feeds \n with the Unit Separator and Record Separator control characters,
                             * so that all nextline data values are preserved in certain DXMs where nextline or CR-LF EOF stripping occurs ( after v1.1.15)
                             * \r -> 0x1E
                             * \n -> 0x1F
                            */
                            string returnString = val.Replace((char)0x1E, '\r');
                            returnString = returnString.Replace((char)0x1F, '\n');
                            // The control-character swap is done on the line above and again
                            // inside ReverseASCIISubstitute. After the first swap no 0x1E or 0x1F
                            // is left, so the second pass returns the text unchanged.
                            fileString += ReverseASCIISubstitute(returnString);
                        }
                        // The text is returned in memory instead of being saved, and returnvalue
                        // keeps the Success from InitializeFileSystemOperation.
                        configString = fileString;
                    }
                    else
                    {
                        returnvalue = FileSystemResult.FailFileTransfer;
                        CommsBuffer.Add("Comms: Failed file download.");
                    }

                    if (txCF != null && txCF.RXStatus != Errors.Success)
                    {
                        CommsBuffer.Add("Comms: Attempting to clean up file operation");
                        FileClose();
                    }
                }
                else
                {
                    returnvalue = FileSystemResult.FailFileTransfer;
                    CommsBuffer.Add("Comms: Failed file download.  Unable to initiate file transfer.");
                }
            }
            _commsInterface.PersistentComms = oldPersistance_Flag;
            return returnvalue;
        }

        /// <summary>
        /// Maximum length of a path in a filesystem transaction
        /// </summary>
        private int MaxLengthOfFSTransaction { get; }

        /// <summary>
        /// This procedure modifies an existing timeout based on the DXM's file size.
        /// </summary>
        /// <param name="fileSize">File length of the DXM's xml file</param>
        private void AdjustTimeOut(int fileSize = 0)
        {
            // Files of at least 65535 bytes get 25000 per full 65535-byte unit plus 10000; 200000
            // bytes gives 3 units and 85000. That figure is added to the current timeout, not
            // assigned, and only when it exceeds it: a current 10000 becomes 95000, while a
            // current 90000 is left alone.
            if (fileSize != 0 && (fileSize / 65535) >= 1)
            {
                int newtimeout = ((fileSize / 65535) * 25000) + 10000;
                if (newtimeout > _commsInterface.Timeout)
                {
                    // FileUpload calls this before SendFile saves the timeout, so SendFile's
                    // restore puts back this raised value and it stays on the comms object
                    // afterwards.
                    _commsInterface.Timeout += newtimeout;
                }
            }
            else
            {
                // Smaller files, or a size of 0, only raise the timeout to a floor of 10000 and
                // never lower it.
                if (_commsInterface.Timeout < 10000)
                {
                    _commsInterface.Timeout = 10000;
                }
            }
        }

        /// <summary>
        /// This unlocks and resets  the filesystem file descriptors so file transactions can take place.
        /// </summary>
        /// <returns>
        /// Success: Unlocked filesystem successfully
        /// FailDeviceLocked: The device was locked and we coudln't provide the right password to unlock
        /// </returns>
        private FileSystemResult InitializeFileSystemOperation()
        {
            FileSystemResult returnvalue = FileSystemResult.FailDeviceLocked;
            bool origLockedState = false;
            // The lock state is read from the device; an unlocked device skips the password and
            // goes straight to the file close.
            if (IsDeviceLocked())
            {
                origLockedState = true;
                // A locked device with no stored password fails without an unlock attempt.
                if (!string.IsNullOrWhiteSpace(_FileSystemPassword) && UnlockDevice(_FileSystemPassword))
                {
                    returnvalue = FileSystemResult.Success;
                }
                else
                {
                    returnvalue = FileSystemResult.FailDeviceLocked;
                }
            }
            else
            {
                returnvalue = FileSystemResult.Success;
            }

            if (returnvalue == FileSystemResult.Success)
            {
                // A file close is sent to reset any file operation left open, and its status is
                // not checked.
                FileClose();
            }

            // A device that was locked at the start gets a second UnlockDevice after the close,
            // and the result comes from that second attempt. A first success followed by a failed
            // second unlock gives FailDeviceLocked.
            if (origLockedState)
            {
                if (!string.IsNullOrWhiteSpace(_FileSystemPassword) && UnlockDevice(_FileSystemPassword))
                {
                    returnvalue = FileSystemResult.Success;
                }
                else
                {
                    returnvalue = FileSystemResult.FailDeviceLocked;
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// Helper function to unlock file system if it is locked.
        /// </summary>
        /// <returns>FileSystemResult.Success if already unlocked, or if 'UnlockDevice' succeeds, FileSystemResult.FailDeviceLocked otherwise.</returns>
        private FileSystemResult UnlockIfNecessary()
        {
            FileSystemResult returnvalue = FileSystemResult.FailDeviceLocked;
            bool isLocked = IsDeviceLocked();
            // Unlike InitializeFileSystemOperation, the stored password is sent even when empty,
            // and no file close is issued.
            if (isLocked &&
                UnlockDevice(_FileSystemPassword))
            {
                returnvalue = FileSystemResult.Success;
            }
            else if (!isLocked)
            {
                returnvalue = FileSystemResult.Success;
            }
            return returnvalue;
        }

        /// <summary>
        /// Function to reformat SD card preserving file existing content
        /// </summary>
        /// <returns></returns>
        public FileSystemResult ReformatSDCard(CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            bool oldPersistance_Flag = _commsInterface.PersistentComms;
            _commsInterface.PersistentComms = true;

            // FailUnsupported is overwritten at once by InitializeFileSystemOperation, so a failed
            // unlock returns FailDeviceLocked.
            FileSystemResult returnvalue = FileSystemResult.FailUnsupported;
            returnvalue = InitializeFileSystemOperation();

            if (returnvalue == FileSystemResult.Success)
            {
                if (progress != null) { progress.Report(1); }
                DXMMessage.ProgressReporter = progress;
                List<DXMMessage> txMessages = new List<DXMMessage>()
                {
                    new DXMMessage()
                    {
                        TXCommandEnum = DXMMessage.APICommand.Local_File_Reformat_Save,
                    }
                };

                _commsInterface.SynchronousTXRX(txMessages, ct);
                DXMMessage.ProgressReporter = null;

                // A sent but non-Success reply and a failed send both give None rather than a Fail
                // code. Cancellation, checked first, gives Cancelled.
                if (txMessages != null && txMessages.Count>0)
                 {
                    if(ct.HasValue && ct.Value.IsCancellationRequested)
                        returnvalue = FileSystemResult.Cancelled;
                    else if(txMessages[0].TXStatus == Errors.Success)
                    {
                        if (txMessages[0].RXStatus == Errors.Success)
                            returnvalue = FileSystemResult.Success;
                        else returnvalue = FileSystemResult.None;
                    } else returnvalue = FileSystemResult.None;
                 } else returnvalue = FileSystemResult.None;
            }

            _commsInterface.PersistentComms = oldPersistance_Flag;
            return returnvalue;
        }

        /// <summary>
        /// Gets the upload directory name on a DXM
        /// </summary>
        public static string BootloadDirectory { get { return "BOOT\\"; } }

        /// <summary>
        /// Gets the boot file name on a DXM
        /// </summary>
        public static string BootFile { get { return "WLConfig.xml"; } }

        /// <summary>
        /// Gets the SchedulerUpdate file name on a DXM
        /// </summary>
        public static string SchedulerUpdateFile { get { return "SchedConfig.xml"; } }

        /// <summary>
        /// Gets the binary extensions we'll accept, upper case due to ToUpper
        /// </summary>
        public static string[] BinaryFileExtensions { get { return new[] { ".ESB" }; } }
        /// <summary>
        /// This converts a number from a hex representation to a ascii representation.
        /// </summary>
        /// <param name="x">Byte containing the number in hex</param>
        /// <param name="bHighNibble">True implies that the high nibble of the hex number is converted to ascii, false is short for the low nibble</param>
        /// <returns>Byte containing the hex number as acsii</returns>
        private byte AsciiExpand(byte x, bool bHighNibble)
        {
            // Turns one nibble into its upper-case hex digit code: 0 to 9 become 48 to 57, and 10
            // to 15 get 7 more so they land on 65 to 70, A to F. For 0xAB the high nibble gives A
            // and the low nibble gives B.
            byte returnvalue = 0;

            if (bHighNibble)
            {
                returnvalue = (byte)(x & 0xF0);
                returnvalue >>= 4;
            }
            else
            {
                returnvalue = (byte)(x & 0x0F);
            }

            if (returnvalue > 9)
            {
                returnvalue += 7;
            }
            returnvalue += 48;

            return returnvalue;
        }

        /// <summary>
        /// Converts the ascii encoding to a hex representation of that number
        /// </summary>
        /// <param name="x">Byte containing the encoded ascii</param>
        /// <param name="bHighNibble">Determines if it is decoding or represents the low byte or high byte for the hex value</param>
        /// <returns>Byte containing hex value of the ascii number</returns>
        private byte AsciiContract(byte x, bool bHighNibble)
        {
            // Inverse of AsciiExpand for one hex digit: a to f minus 0x57 and A to F minus 0x37
            // both give 10 to 15, and any other character keeps its low four bits, which gives 0
            // to 9 for the digits. With bHighNibble the value moves to the top four bits, so A
            // then B builds 0xA0 | 0x0B = 0xAB.
            byte returnvalue = x;

            if (x >= 0x61 && x <= 0x66)
            {
                returnvalue -= 0x57;
            }
            else if (x >= 0x41 && x <= 0x46)
            {
                returnvalue -= 0x037;
            }
            else
            {
                returnvalue &= 0x0F;
            }

            if (bHighNibble)
            {
                returnvalue = (byte)((returnvalue << 4) & 0xF0);
            }
            return returnvalue;
        }

        /// <summary>
        /// This function restores
        /// Record Separator ( <RS>,     0x1E) -> CR
        /// Unit Separator   ( <US>,     0x1F) -> LF
        /// This works around issues with busybox stripping lines from files on read or write.  Since filenames aren't often transferred this way, the
        /// transactions that support these substitutions will use them and restore them when complete.  This way in other transactions, we can still delete
        /// files with carriage returns and such in their names.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string ReverseASCIISubstitute(string input)
        {
            // Inverse of ASCIISubstitute: every 0x1E becomes CR and every 0x1F becomes LF, so a
            // real 0x1E or 0x1F in the content also turns into a line break.
            string returnvalue = input.Replace((char)0x1E, '\r');
            returnvalue = returnvalue.Replace((char)0x1F, '\n');
            return returnvalue;
        }

        /// <summary>
        /// This function escapes
        /// CR -> Record Separator ( <RS>,     0x1E)
        /// LF -> Unit Separator   ( <US>,     0x1F)
        /// This works around issues with busybox stripping lines from files on read or write.  Since filenames aren't often transferred this way, the
        /// transactions that support these substitutions will use them and restore them when complete.  This way in other transactions, we can still delete
        /// files with carriage returns and such in their names.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string ASCIISubstitute(string input)
        {
            // A character-for-character swap, so the string length never changes;
            // FileToStringCollection and LiquidXmlToStringCollection count lengths after it.
            string returnvalue = input.Replace('\r', (char)0x1E);
            returnvalue = returnvalue.Replace('\n', (char)0x1F);
            return returnvalue;
        }

        /// <summary>
        /// This method writes the contents of a string collection to a file
        /// </summary>
        /// <param name="filename">Path and name of file to save the string collection to</param>
        /// <param name="stringCollection">String collection containing the file contents</param>
        /// <returns></returns>
        private FileSystemResult StringCollectionToFile(string filename, ref StringCollection stringCollection, bool IsBinary = false)
        {
            FileSystemResult returnvalue = FileSystemResult.FailLocalFileSave;

            try
            {
                // Text blocks are joined with no separators, after the CR/LF substitution is
                // undone, and written in Utilities.StringEncoding; an existing file is
                // overwritten.
                if (!IsBinary)
                {
                    using (StreamWriter sw = new StreamWriter(filename, false, Utilities.StringEncoding))
                    {
                        foreach (string line in stringCollection)
                        {
                            sw.Write(ReverseASCIISubstitute(line));
                        }
                        sw.Flush();
                        sw.Close();
                        returnvalue = FileSystemResult.Success;
                    }
                }
                else
                {
                    // File.Open with FileMode.Create truncates any existing file at that path.
                    using (BinaryWriter bw = new BinaryWriter(File.Open(filename, FileMode.Create)))
                    {
                        foreach (string line in stringCollection)
                        {
                            byte highVal = 0;
                            byte lowValStore = 0;
                            byte lowVal = 0;
                            int lowByte = 0;
                            // Characters are paired within each block: the even-position character
                            // sets the high nibble and the odd-position one completes the byte, so
                            // the block text 4F4B writes bytes 0x4F and 0x4B. A final unpaired
                            // character in a block writes nothing.
                            foreach (char sigChar in line.ToCharArray())
                            {
                                // Convert.ToByte on a char throws for codes above 255, and the
                                // catch below turns that into FailLocalFileSave.
                                highVal = Convert.ToByte(sigChar);
                                if (lowByte % 2 != 0)
                                {
                                    lowVal = AsciiContract(highVal, false);
                                    highVal = (byte)(lowValStore | lowVal);
                                    bw.Write(highVal);
                                    highVal = 0;
                                }
                                else
                                {
                                    lowValStore = AsciiContract(highVal, true);
                                }
                                lowByte++;
                            }
                        }
                        bw.Flush();
                        bw.Close();
                        returnvalue = FileSystemResult.Success;
                    }
                }
            }
            catch
            {
                // Any exception, such as a missing folder or denied access, maps to
                // FailLocalFileSave; bytes already written before the exception stay in the file.
                returnvalue = FileSystemResult.FailLocalFileSave;
            }

            return returnvalue;
        }

        /// <summary>
        /// This method reads the contents of a file and loads them into a string collection
        /// </summary>
        /// <param name="filename">Path and name of file to read</param>
        /// <param name="stringCollection">String collection to contain the file contents</param>
        /// <returns></returns>
        private FileSystemResult FileToStringCollection(string filename, out StringCollection stringCollection, out int fileLength, int BlockSize = 512, bool IsBinary = false)
        {
            FileSystemResult returnvalue = FileSystemResult.FailLocalFileOpen;
            fileLength = 0;
            stringCollection = new StringCollection();
            try
            {
                if (!IsBinary)
                {
                    using (StreamReader sr = new StreamReader(filename, Utilities.StringEncoding))
                    {
                        int position = 0;
                        // The whole file is read into memory and cut into BlockSize-character
                        // pieces, the last one shorter; 1300 characters with 512 give 512, 512 and
                        // 276.
                        string value = sr.ReadToEnd();

                        // An empty file leaves the collection empty with fileLength 0 and still
                        // returns Success; SendFile then refuses it as FailInvalidFileLength.
                        while (position != value.Length)
                        {
                            int length = BlockSize;
                            if ((position + length) >= value.Length)
                            {
                                length = value.Length - position;
                            }
                            string result = value.Substring(position, length);
                            // The substitution is one-for-one, so position still moves by the
                            // original block length and fileLength ends equal to the file's
                            // character count.
                            result = ASCIISubstitute(result);
                            position += result.Length;
                            fileLength += result.Length;
                            stringCollection.Add(result);
                        }
                        returnvalue = FileSystemResult.Success;
                    }
                }
                else
                {
                    StringBuilder fullFile = new StringBuilder();
                    using (BinaryReader sr = new BinaryReader(File.Open(filename, FileMode.Open)))
                    {
                        // Each byte becomes two upper-case hex characters through AsciiExpand, so
                        // a 3-byte file becomes 6 characters and fileLength is twice the byte
                        // count.
                        byte[] fileBinary = sr.ReadBytes((int)sr.BaseStream.Length);

                        foreach (byte filebyte in fileBinary)
                        {
                            byte highVal = AsciiExpand(filebyte, true);
                            fullFile.Append((char)highVal);
                            byte lowVal = AsciiExpand(filebyte, false);
                            fullFile.Append((char)lowVal);
                        }
                    }
                    for (int pos = 0; pos < fullFile.Length; pos += BlockSize)
                    {
                        if ((pos + BlockSize) > fullFile.Length)
                        {
                            // BlockSize is shrunk for the final piece only; this is the last
                            // iteration, so earlier blocks are unaffected.
                            BlockSize = fullFile.Length - pos;
                        }
                        stringCollection.Add(fullFile.ToString().Substring(pos, BlockSize));
                    }
                    fileLength = fullFile.Length;
                    returnvalue = FileSystemResult.Success;
                }
            }
            catch (Exception)
            {
                returnvalue = FileSystemResult.FailLocalFileOpen;
            }
            return returnvalue;
        }

        /// <summary>
        /// This method writes the contents of the Xml file to a string collection
        /// </summary>
        /// <param name="xmlSchema">Configuration to serialize into the string collection</param>
        /// <param name="stringCollection">String collection containing the file contents</param>
        /// <returns></returns>
        private FileSystemResult LiquidXmlToStringCollection(ConfigurationElm xmlSchema, out StringCollection stringCollection, out int fileLength, int BlockSize = 512)
        {
            // A BlockSize of 0 would divide by zero in the block count below. Values under 1 are
            // refused with FailInvalidFileLength and empty outputs.
            if (BlockSize < 1)
            {
                stringCollection = new StringCollection();
                fileLength = 0;
                return FileSystemResult.FailInvalidFileLength;
            }

            fileLength = 0;
            stringCollection = new StringCollection();

            Stream ms = new MemoryStream();
            // The configuration is serialized into memory and then copied out as a byte array.
            new LxSerializer<ConfigurationElm>().Serialize(ms, xmlSchema);

            byte[] data = new byte[ms.Length];

            ms.Seek(0, SeekOrigin.Begin);
            ms.Read(data, 0, Convert.ToInt32(ms.Length));

            // Ceiling division: 1300 bytes with 512 gives (1300 + 511) / 512 = 3 blocks of 512,
            // 512 and 276.
            int totalBlocks = (data.Length + BlockSize - 1) / BlockSize;
            for (int i = 0; i < totalBlocks; i++)
            {
                // Each block is decoded with Encoding.ASCII, which turns bytes above 127 into ?,
                // so non-ASCII text in the serialized XML is not sent as written. Each byte gives
                // one character, so fileLength equals the serialized byte count.
                var returnResult = System.Text.Encoding.ASCII.GetString(data.Skip(BlockSize * i).Take(BlockSize).ToArray());
                returnResult = ASCIISubstitute(returnResult);
                fileLength += returnResult.Length;
                stringCollection.Add(returnResult);
            }
            return FileSystemResult.Success;
        }
        #endregion

        #region API Generic Access
        public bool DeleteHTTPLog(CancellationToken? token = null)
        {
            // Uses the interface list type ISynchronousComms instead of DXMMessage. Success needs
            // both statuses and no cancellation on the token.
            var msgs = new List<ISynchronousComms>();
            msgs.Add(new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Delete_Web_Log,
            });
            _commsInterface.SynchronousTXRX(msgs, token);
            return ((msgs != null) &&
                    (!token.HasValue || !token.Value.IsCancellationRequested) &&
                    (msgs[0].TXStatus == Errors.Success) &&
                    (msgs[0].RXStatus == Errors.Success));
        }

        /// <summary>
        /// This is an API accessible method for closing out a file transfer.  Possible reasons for using
        /// this are to fix corruption of transactions.  The function doesn't timeout, so it will wait until
        /// the DXM acknowledges the close request.  There is also no error checking on the return status.
        /// </summary>
        public void FileClose()
        {
            // Sends one close with no token and reads nothing back. InitializeFileSystemOperation
            // and the download methods use it to reset a file operation.
            List<DXMMessage> txMessages = new List<DXMMessage>();
            DXMMessage txCF = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Close_File,
            };

            txMessages.Add(txCF);
            _commsInterface.SynchronousTXRX(txMessages);
        }

        private FileSystemResult FileCloseWithStatus()
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            DXMMessage txCF = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Close_File,
            };

            txMessages.Add(txCF);
            _commsInterface.SynchronousTXRX(txMessages);

            // The same close as FileClose, but it reports Success only for a Success reply status
            // and FailFileTransfer otherwise; SendFile uses it for its second close attempt.
            FileSystemResult fsr = FileSystemResult.FailFileTransfer;
            if (txCF != null && (txCF.RXStatus == Errors.Success))
            {
                fsr = FileSystemResult.Success;
            }
            return fsr;
        }
        #endregion
        #region Xml Config Parsing
        /// <summary>
        /// This uploads the boot file to the DXM
        /// </summary>
        /// <param name="filename">Filename to be uploaded</param>
        /// <returns>
        /// Success: File Uploaded successfully
        /// FailSerialSetup: Unable to set up serial port
        /// FailDeviceLocked: Unable to unlock the device for file transfer
        /// FailPathTooLong: Source path and filename combined are too long
        /// FailFileTransfer: Failed file transfer
        /// FailConfigLoad: Configuration file load failed</returns>
        public Tuple<FileSystemResult, bool> BootFileUpload(ConfigurationElm xmlSchema, int maxConfigBytes, CancellationToken? ct = null, IProgress<int>? progress = null, Action<string> addToAppWatcher = null)
        {
            // Serializes the configuration and uploads it as WLConfig.xml with the boot-file
            // timeout adjustment and the maxConfigBytes cap; a cap of -1 or below turns the size
            // check off.
            FileSystemResult fsRes = FileUpload(xmlSchema, BootFile, "", true, maxConfigBytes , ct, progress, addToAppWatcher);
            bool configLoad = false;
            if (fsRes == FileSystemResult.Success)
            {
                if (!ct.HasValue || !ct.Value.IsCancellationRequested)
                {
                    // The reboot is sent only after a successful, uncancelled upload. configLoad
                    // reports whether the device acknowledged the reboot, while the first tuple
                    // item reports the upload itself.
                    configLoad = RebootDevice();
                }
            }
            return new Tuple<FileSystemResult, bool>(fsRes, configLoad);
        }

        public Tuple<FileSystemResult, bool> FirmwareUpload(string srcfile, CancellationToken? ct = null, IProgress<int>? progress = null, bool ignorePartnumber = false)
        {
            FileSystemResult upFileOK = FileSystemResult.None;
            bool bootLoad = false;

            // Serial, model, version and part number are read first, without the token or progress
            // reporter.
            Tuple<string,
                  string,
                  System.Version,
                  string,
                  bool> versionInfo = GetSerialModelFirmwareVersionAndPN();

            DoesFileExistOnDevice(Device.BootloadDirectory);
            var minimumVersion2 = new System.Version("1.0.0");
            var minimumVersion4 = new System.Version("0.4.5");

            // The version must beat 1.0.0 or 0.4.5; joined with or, any version above 0.4.5
            // passes. A failed identity read, where Item5 is false, never passes.
            if (!(ct.HasValue && ct.Value.IsCancellationRequested) && versionInfo.Item5 &&
               (versionInfo.Item3 > minimumVersion2 || versionInfo.Item3 > minimumVersion4))
            {
                //Check partnumber
                int devPNNum = 0;
                int filePNNum = 0;
                bool validFile = false;
                string fn = Path.GetFileNameWithoutExtension(srcfile);
                // The file name without its extension must be exactly 8 characters. Its first 5
                // are read as hex and compared with characters 2 to 7 of the device part number
                // read as decimal. A part number AB123456 gives 123456, and a file 1E24013A gives
                // 0x1E240, also 123456, so they match.
                if (!(ct.HasValue && ct.Value.IsCancellationRequested) &&
                        fn.Length == 8 && versionInfo.Item4.Length >= 8 &&
                        int.TryParse(versionInfo.Item4.Substring(2, 6), out devPNNum) &&
                        int.TryParse(fn.Substring(0, 5), System.Globalization.NumberStyles.HexNumber, null, out filePNNum))
                {
                    // ignorePartnumber skips only the number comparison; the length and character
                    // rules still apply.
                    if (ignorePartnumber || (devPNNum == filePNNum))
                    {
                        //PartNum match required, check values from filename
                        if (Char.IsDigit(fn[5]) &&
                            Char.IsLetterOrDigit(fn[6]) &&
                            Char.IsLetterOrDigit(fn[7]))
                        {
                            //Valid naming scheme observed
                            validFile = true;
                            CommsBuffer.Add("Upload boot file");
                            // The file goes to the BOOT\ folder under its own name in upper case,
                            // and a successful, uncancelled upload is followed by a reboot.
                            upFileOK = GenericFileUpload(srcfile, Path.GetFileName(srcfile).ToUpper(), Device.BootloadDirectory.ToUpper(), ct, progress);
                            if (!(ct.HasValue && ct.Value.IsCancellationRequested) && upFileOK == FileSystemResult.Success)
                            {
                                CommsBuffer.Add("Attempting device reboot");
                                bootLoad = RebootDevice();
                            }
                        }
                    }
                }

                // The mismatch line is also logged when a name rule fails or a number did not
                // parse; in that case the printed numbers can be 0.
                if (!validFile)
                {
                    CommsBuffer.Add(String.Format("Firmware from device {0} doesn't match firmware from file {1}", devPNNum, filePNNum));
                }
            }
            else if (versionInfo.Item3 <= minimumVersion2)
            {
                CommsBuffer.Add("Device firmware too old to support bootloading");
            }
            else
            {
                CommsBuffer.Add("Failed to read firmware information");
            }

            return new Tuple<FileSystemResult, bool>(upFileOK, bootLoad);
        }

        public Tuple<FileSystemResult, bool> DyanmicScheduleFileUpload(string srcfile, CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // Uploads the local file to SchedConfig.xml in the root. Then, when not cancelled and
            // the device is unlocked, the load command with argument 1 goes out in a separate
            // exchange; the second tuple item reports that command.
            FileSystemResult fsRes = FileUpload(srcfile, SchedulerUpdateFile, "", ct, progress);
            bool uploadSchedule = false;
            if (fsRes == FileSystemResult.Success && UnlockIfNecessary() == FileSystemResult.Success)
            {
                if (!ct.HasValue || !ct.Value.IsCancellationRequested)
                {
                    List<DXMMessage> txMessages = new List<DXMMessage>();

                    DXMMessage rulesLoad = new DXMMessage()
                    {
                        TXCommandEnum = DXMMessage.APICommand.Local_Load_Dynamic_Schedule,
                        TXPayload = new List<string> { "1", },
                    };

                    txMessages.Add(rulesLoad);

                    _commsInterface.SynchronousTXRX(txMessages, ct);

                    uploadSchedule = txMessages != null &&
                                     txMessages.Count > 0 &&
                                     txMessages.First().TXStatus == Errors.Success &&
                                     txMessages.First().RXStatus == Errors.Success &&
                                     !(ct.HasValue && ct.Value.IsCancellationRequested);
                    if(!uploadSchedule) CommsBuffer.Add("Failed to intiate schedule load.");
                }
            }
            return new Tuple<FileSystemResult, bool>(fsRes, uploadSchedule);
        }

        public FileSystemResult GenericFileUpload(string srcfile, string destfile, string destpath = "", CancellationToken? ct = null, IProgress<int>? progress = null)
        {
            // destpath is joined to destfile with no separator, so a folder must end with its own
            // separator, as BOOT\ does.
            return FileUpload(srcfile, destfile, destpath, ct, progress);
        }

        /// <summary>
        /// This procedure uploads a generic given file to a DXM.
        /// </summary>
        /// <param name="srcfile">File to be loaded onto a DXM</param>
        /// <param name="destfile">Destination filename on the DXM</param>
        /// <param name="destpath">Destination path on the DXM</param>
        /// <param name="progress">Progress reporter</param>
        /// <param name="isBootFile">True if the boot config file is to be transferred</param>
        /// <returns>Success, FailLocalFileOpen, FailDeviceLocked, FailPathTooLong
        /// FailFileTransfer, FailConfigLoad, FailSerialSetup</returns>
        private FileSystemResult FileUpload(string srcfile, string destfile, string destpath = "", CancellationToken? ct = null, IProgress<int>? progress = null, bool isBootFile = false)
        {
            FileSystemResult returnvalue = FileSystemResult.FailLocalFileOpen;

            // The destination name must be non-blank and pass Utilities.LegalCharacters; otherwise
            // FailInvalidCharactersInName is kept and nothing is sent.
            bool destFileChecked = !string.IsNullOrWhiteSpace(destfile) && Utilities.LegalCharacters(destfile, Utilities.CharactersToCheck.FileName);
            if (!destFileChecked)
            {
                CommsBuffer.Add("Invalid characters in destinaion filename.");
                returnvalue = FileSystemResult.FailInvalidCharactersInName;
            }


            /* check path and filename length */
            bool destPathTooLong = ((destfile.Length + destpath.Length) > MaxLengthOfFSTransaction);
            // Path and name are limited together; with the default limit of 256, a 250-character
            // name in a 10-character folder fails.
            if (destFileChecked && destPathTooLong)
            {
                CommsBuffer.Add(string.Format("\tPath too long.  Only {0} characters allowed in filesystem transactions.", MaxLengthOfFSTransaction));
                returnvalue = FileSystemResult.FailPathTooLong;
            }

            // Only a valid destination that is short enough reaches the unlock and the file close;
            // otherwise returnvalue keeps the earlier failure code.
            if (destFileChecked && !destPathTooLong)
            {
                returnvalue = InitializeFileSystemOperation();
            }

            if (!string.IsNullOrWhiteSpace(destpath))
            {
                destfile = destpath + destfile;
            }

            if (returnvalue == FileSystemResult.Success)
            {
                // Binary mode follows the local source file's extension, not the destination name.
                bool isBinary = Array.IndexOf(BinaryFileExtensions, Path.GetExtension(srcfile).ToUpper()) >= 0;

                FileTransferFlags flags = FileTransferFlags.None;
                if (isBinary) { flags |= FileTransferFlags.Binary; }

                // Blocks are 512 characters; for a binary file that is 256 source bytes per block
                // after hex expansion.
                int length = 512;
                int fileLength = 0;
                StringCollection totalFile = new StringCollection();
                FileSystemResult fileOpRes = FileSystemResult.FileDoesntExist;
                if (srcfile != "")
                {
                    fileOpRes = FileToStringCollection(srcfile, out totalFile, out fileLength, length, flags.HasFlag(FileTransferFlags.Binary));
                }

                if (fileOpRes == FileSystemResult.Success)
                {
                    if (isBootFile)
                    {
                        // The timeout is widened by file size only for boot-file uploads.
                        AdjustTimeOut(fileLength);
                    }

                    returnvalue = SendFile(destfile, ct, progress, flags, fileLength, totalFile);
                }
            }
            return returnvalue;
        }

        private FileSystemResult FileUpload(ConfigurationElm xmlSchema, string destfile, string destpath = "", bool isBootFile = false, int maxFileBytes = -1, CancellationToken? ct = null, IProgress<int>? progress = null, Action<string> addToAppWatcher = null)
        {
            FileSystemResult returnvalue = FileSystemResult.FailLocalFileOpen;

            bool destFileChecked = !string.IsNullOrWhiteSpace(destfile) && Utilities.LegalCharacters(destfile, Utilities.CharactersToCheck.FileName);
            if (!destFileChecked)
            {
                CommsBuffer.Add("Invalid characters in destinaion filename.");
                returnvalue = FileSystemResult.FailInvalidCharactersInName;
            }

            /* check path and filename length */
            bool destPathTooLong = ((destfile.Length + destpath.Length) > MaxLengthOfFSTransaction);
            if (destFileChecked && destPathTooLong)
            {
                CommsBuffer.Add(string.Format("\tPath too long.  Only {0} characters allowed in filesystem transactions.", MaxLengthOfFSTransaction));
                returnvalue = FileSystemResult.FailPathTooLong;
            }

            if (destFileChecked && !destPathTooLong)
            {
                returnvalue = InitializeFileSystemOperation();
            }

            if (!string.IsNullOrWhiteSpace(destpath))
            {
                destfile = destpath + destfile;
            }

            if (returnvalue == FileSystemResult.Success)
            {
                FileTransferFlags flags = FileTransferFlags.None;
                int length = 512;
                int fileLength = 0;
                StringCollection totalFile = new StringCollection();
                FileSystemResult fileOpRes = FileSystemResult.FileDoesntExist;

                // The configuration is serialized and cut into 512-character blocks with CR/LF
                // substituted; uploads through this overload always go as text, with flags None.
                fileOpRes = LiquidXmlToStringCollection(xmlSchema, out totalFile, out fileLength, length);

                if (fileOpRes == FileSystemResult.Success)
                {
                    // The size cap is checked against the substituted character count, which
                    // equals the serialized byte count.
                    if (maxFileBytes > -1 && fileLength > maxFileBytes)
                    {
                        returnvalue = FileSystemResult.FailInvalidFileLength;
                    }
                    else
                    {
                        if (isBootFile)
                        {
                            AdjustTimeOut(fileLength);
                        }
                        // The optional callback gets a line naming the destination before the
                        // transfer starts.
                        addToAppWatcher?.Invoke("Uploading file: " + destfile);
                        returnvalue = SendFile(destfile, ct, progress, flags, fileLength, totalFile);
                    }
                }
            }
            return returnvalue;
        }

        private FileSystemResult SendFile(string destfile, CancellationToken? ct, IProgress<int>? progress, FileTransferFlags flags, int fileLength, StringCollection stringCollection)
        {
            // An empty source is refused before any exchange, and persistence and timeout are left
            // untouched.
            if (fileLength == 0)
            {
                CommsBuffer.Add("Failure: Selected script file is empty.");
                return FileSystemResult.FailInvalidFileLength;
            }

            CommsBuffer.Add("Starting to SendFile.");
            FileSystemResult returnvalue = FileSystemResult.None;

            bool isBinary = flags.HasFlag(FileTransferFlags.Binary);

            bool oldPersistance_Flag = _commsInterface.PersistentComms;
            _commsInterface.PersistentComms = true;
            // The timeout at entry is saved and restored at the end, along with persistence and
            // the progress reporter.
            int preserveOldTimeout = _commsInterface.Timeout;
            // The step count is the number of blocks plus two, for the open and the close.
            if (progress != null) { progress.Report(stringCollection.Count + 2); }
            DXMMessage.ProgressReporter = progress;

            List<DXMMessage> txMessages = new List<DXMMessage>();

            // The same open command as FileDownload is used, but with 1 in the second field and
            // the character count in the third, where FileDownload sends 0 and 0.
            DXMMessage txOpen = new DXMMessage()
            {
                TXCommandEnum = Protocols.DXMMessage.APICommand.Local_File_Open_Read,
            };
            txOpen.TXPayload.Add(destfile);
            txOpen.TXPayload.Add("1");
            txOpen.TXPayload.Add(fileLength.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
            txOpen.TXPayload.Add(((uint)flags).ToString(Utilities.ApplicationOutputCulture.NumberFormat));
            txMessages.Add(txOpen);

            _commsInterface.SynchronousTXRX(txMessages, ct);

            bool sendLines = false;
            if (txMessages != null &&
                txMessages.Count >= 1 &&
                txMessages[0].RXStatus == Errors.Success &&
                txMessages[0].RXPayload != null && txMessages[0].RXPayload.Count >= 1)
            {
                // OK lets the blocks go out, and the three listed error texts become their own
                // result codes. Any other reply, or a failed exchange, skips the transfer and
                // returns None without a close.
                switch (txMessages[0].RXPayload[0])
                {
                    case "OK":
                        sendLines = true;
                        break;
                    case "API_NO_MEMORY":
                        CommsBuffer.Add("File is too large.");
                        returnvalue = FileSystemResult.FailInsufficientMemory;
                        break;
                    case "API_INVALID_FILESIZE":
                        CommsBuffer.Add("File is empty.");
                        returnvalue = FileSystemResult.FailInvalidFileLength;
                        break;
                    case "API_SCRIPT_LIMIT":
                        CommsBuffer.Add("Script limit reached.");
                        returnvalue = FileSystemResult.FailScriptLimit;
                        break;
                    default:
                        break;
                }
            }

            if (sendLines)
            {
                int count = 1;
                foreach (string line in stringCollection)
                {
                    txMessages.Clear();

                    // Blocks go out with the Local_Get_Line command, as in downloads, but with
                    // four fields: the length, ModbusCRC of the block text, a one-based sequence
                    // number and the block itself.
                    DXMMessage txwl = new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Get_Line,
                        IsBinaryDownload = isBinary,
                    };

                    txwl.TXPayload.Add(line.Length.ToString(Utilities.ApplicationOutputCulture.NumberFormat));

                    txwl.TXPayload.Add(DXMMessage.ModbusCRC(line, isBinary));
                    txwl.TXPayload.Add(count.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    txwl.TXPayload.Add(line);

                    txMessages.Add(txwl);
                    _commsInterface.SynchronousTXRX(txMessages, ct);
                    if (ct.HasValue && ct.Value.IsCancellationRequested)
                    {
                        break;
                    }

                    // The first unacknowledged block ends the loop, leaving count on that block's
                    // number.
                    if (txwl != null && txwl.RXStatus != Errors.Success)
                    {
                        break;
                    }

                    count++;
                }
                txMessages.Clear();

                DXMMessage txCF = new DXMMessage()
                {
                    TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Close_File,
                };

                // The close is sent without the token, so it runs even after a cancellation.
                txMessages.Add(txCF);
                _commsInterface.SynchronousTXRX(txMessages);

                if (ct.HasValue && ct.Value.IsCancellationRequested)
                {
                    CommsBuffer.Add("Cancellation requested.");
                    returnvalue = FileSystemResult.Cancelled;
                }
                else if ((count - 1) != stringCollection.Count)
                {
                    CommsBuffer.Add("Failed file upload");
                    returnvalue = FileSystemResult.FailFileTransfer;
                }
                else
                {
                    CommsBuffer.Add("File uploaded");
                    returnvalue = FileSystemResult.Success;
                }

                // When the close is not acknowledged, wait one full comms timeout and close again.
                // The wait can be interrupted through the token if one was given and not yet
                // cancelled. The status of this second close replaces only a Success decided above;
                // a failed or cancelled upload keeps its result.
                if (txCF == null || txCF.RXStatus != Errors.Success)
                {
                    CommsBuffer.Add("Waiting for file close ACK, sleep for " + (_commsInterface.Timeout / 1000.0).ToString(Utilities.ApplicationOutputCulture.NumberFormat) + " seconds");

                    if (ct.HasValue && !ct.Value.IsCancellationRequested)
                    {
                        ct.Value.WaitHandle.WaitOne(_commsInterface.Timeout);
                    }
                    else
                    {
                        Thread.Sleep(_commsInterface.Timeout);
                    }

                    FileSystemResult closeResult = FileCloseWithStatus();
                    if (returnvalue == FileSystemResult.Success) { returnvalue = closeResult; }
                }
            }

            DXMMessage.ProgressReporter = null;
            _commsInterface.Timeout = preserveOldTimeout;
            _commsInterface.PersistentComms = oldPersistance_Flag;

            return returnvalue;
        }

        #endregion
        #region Slave Register Access Functions

        /// <summary>
        /// Maximum amount of registers to read from Slave & Remote Device in one request and response.
        /// </summary>
        public static int MAX_REGISTER_READ { get { return 40; } }

        /// <summary>
        /// This method reads the integer register on the local device
        /// </summary>
        /// <param name="start">starting register</param>
        /// <param name="qty">number of uint32 to read</param>
        /// <returns>List containing up to the max read amount of uint32 integers, or an empty list if unsuccessful.</returns>
        public List<uint> ReadLocalIntegerRegister(int start, int qty, CancellationToken? ct = null, int timeout = 16000, IProgress<int>? progress = null)
        {
            // Integer registers use the default step of 1 between chunk start addresses.
            return LocalRegisterRead(start, qty, ct, timeout, progress);
        }

        /// <summary>
        /// This method reads the floating point register on a DXM
        /// </summary>
        /// <param name="start">starting register</param>
        /// <param name="qty">number of float registers to read</param>
        /// <returns>List containing up to the max read amount of floats, or en empty list if unsuccessful.</returns>
        public List<float> ReadLocalFloatingPointRegister(int start, int qty, CancellationToken? ct = null, int timeout = 16000, IProgress<int>? progress = null)
        {
            List<float> retList = new List<float>();
            // Step 2 moves each next chunk 2 addresses per value further on, so 45 floats from 1
            // go out as 40 from 1 and 5 from 81.
            List<uint> rawValues = LocalRegisterRead(start, qty, ct, timeout, progress, 2);
            // The whole result is discarded unless exactly qty values came back; a short read
            // returns an empty list.
            if (!(ct.HasValue && ct.Value.IsCancellationRequested) && rawValues != null && rawValues.Count == qty)
            {
                foreach (uint setting in rawValues)
                {
                    // The 32-bit pattern is reinterpreted, not converted by value: 1065353216
                    // (0x3F800000) becomes 1.0.
                    retList.Add(BitConverter.ToSingle(BitConverter.GetBytes(setting), 0));
                }
            }
            else
            {
                CommsBuffer.Add("Failed float read, zero out buffer. ");
            }

            return retList;
        }

        /// <summary>
        /// This method reads the virtual register on a DXM
        /// </summary>
        /// <param name="start">Starting register</param>
        /// <param name="qty">number of uint32 to read</param>
        /// <returns>List containing up to the max read amount of uint32 integers, or en empty list if unsuccessful.</returns>
        public List<uint> ReadLocalVirtualRegister(int start, int qty, CancellationToken? ct = null, int timeout = 16000, IProgress<int>? progress = null)
        {
            // Virtual registers use the same read with step 1.
            return LocalRegisterRead(start, qty, ct, timeout, progress, 1);
        }

        /// <summary>
        /// This method handles the calls to the remote register access mechanism on a DXM
        /// </summary>
        /// <param name="start">Starting Register</param>
        /// <param name="qty">number of registers to read</param>
        /// <param name="registerStep">Register address step per value</param>
        /// <returns>A list of unsigned long integers containing the local register values or virtual register values</returns>
        private List<uint> LocalRegisterRead(int start, int qty, CancellationToken? ct, int timeout, IProgress<int>? progress, int registerStep = 1)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();

            int tempstart = start;

            // Splits qty into messages of at most 40 registers: qty 90 from 1 with step 2 gives 40
            // from 1, 40 from 81 and 10 from 161. qty 0 still sends one message asking for 0
            // registers.
            do
            {
                int sendCount = qty > MAX_REGISTER_READ ? MAX_REGISTER_READ : qty;
                qty -= sendCount;
                DXMMessage local = new DXMMessage()
                {
                    TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Register_Read,

                    TXPayload = new List<string>()
                    {
                        tempstart.ToString(),
                        sendCount.ToString(),
                        "0",
                        "0",
                        timeout.ToString(Utilities.ApplicationOutputCulture.NumberFormat),

                    },
                };
                txMessages.Add(local);

                tempstart = tempstart + (sendCount * registerStep);
            } while (qty != 0);

            // All chunk messages go out in one exchange, so one step is reported per chunk before
            // it.
            if (progress != null) { progress.Report(txMessages.Count); }

            List<uint> registerValues = new List<uint>();
            bool txSuccess = false;
            try
            {
                DXMMessage.ProgressReporter = progress;
                _commsInterface.SynchronousTXRX(txMessages, ct);
                DXMMessage.ProgressReporter = null;
                // Every message must have TX and RX Success and a payload. One bad chunk, a
                // cancellation, or an exception from the exchange makes the whole read fail.
                txSuccess = (!txMessages.Where(x => x.TXStatus != Errors.Success ||
                    x.RXStatus != Errors.Success ||
                    x.RXPayload == null).ToList().Any()) && !(ct.HasValue && ct.Value.IsCancellationRequested);
            }
            catch
            {
                txSuccess = false;
            }

            if (txSuccess)
            {
                foreach (DXMMessage txm in txMessages)
                {
                    bool abortTX = false;
                    // Each reply's first payload string must parse as an unsigned integer but is
                    // not added; the remaining strings are the register values, appended in
                    // message order.
                    if (uint.TryParse(txm.RXPayload[0], System.Globalization.NumberStyles.Integer, Utilities.ApplicationOutputCulture.NumberFormat, out _))
                    {
                        foreach (string registerValue in txm.RXPayload.Skip(1).ToList())
                        {
                            if (uint.TryParse(registerValue, System.Globalization.NumberStyles.Integer, Utilities.ApplicationOutputCulture.NumberFormat, out uint retval))
                            {
                                registerValues.Add(retval);
                            }
                            else
                            {
                                CommsBuffer.Add("Device: Error parsing register value" + txm);
                                // Any value that fails to parse clears everything gathered so far,
                                // so the read returns either all values or none.
                                registerValues.Clear();
                                abortTX = true;
                            }
                            if (abortTX)
                                break;
                        }
                    }
                    else
                    {
                        registerValues.Clear();
                        CommsBuffer.Add("Device: error parsing register read response");
                        abortTX = true;
                    }
                    if (abortTX)
                        break;
                }
            }
            else
            {
                registerValues.Clear();
                CommsBuffer.Add("Failed integer register read, clear buffer");
            }

            return registerValues;
        }

        /// <summary>
        /// Reads registers off an attached remote device connected via RS232/RS485.
        /// This method handles multiple requests should #qty be over the maximum 125 from the remote device.
        /// </summary>
        /// <param name="start">Starting register</param>
        /// <param name="qty">Number of registers to read</param>
        /// <param name="slaveID">Slave address</param>
        /// <returns>A list of unsigned shorts containing the remote register values</returns>
        public List<ushort> ReadRemoteRegister(ushort start, ushort qty, ushort slaveID, ushort extendedID = 0, CancellationToken? ct = null, ushort timeout = 16000, IProgress<int>? progress = null)
        {
            List<ushort> returnValue = new List<ushort>();
            List<Tuple<int, int>> readChunks = new List<Tuple<int, int>>();

            bool outOfRange = false;
            // Chunks hold at most 40 registers. A chunk that would pass address 65535 is cut to
            // end there and no more chunks are made: start 65520 with qty 40 gives one chunk of
            // 15, so fewer values than asked come back.
            do
            {
                int sendCount = MAX_REGISTER_READ < qty ? MAX_REGISTER_READ : qty;
                if ((sendCount + start) > 65535)
                {
                    sendCount = 65535 - start;
                    outOfRange = true;
                }

                readChunks.Add(new Tuple<int, int>(start, sendCount));

                start += (ushort)sendCount;
                qty -= (ushort)sendCount;
            } while (qty != 0 && !outOfRange);

            if (progress != null) { progress.Report(readChunks.Count); }

            // Persistence stays forced on across all chunk reads and is restored before returning.
            bool oldPersistance_Flag = _commsInterface.PersistentComms;
            _commsInterface.PersistentComms = true;

            bool abortTx = false;
            foreach (Tuple<int, int> strtQtyCombo in readChunks)
            {
                if (abortTx)
                    break;
                Tuple<bool, List<ushort>> current = SingleReadRemoteRegister((ushort)strtQtyCombo.Item1,
                                           (ushort)strtQtyCombo.Item2,
                                           slaveID,
                                           extendedID,
                                           ct,
                                           timeout,
                                           progress);
                if (current.Item1)
                {
                    // Each reply carries one leading value beyond the registers, which is skipped
                    // here.
                    returnValue.AddRange(current.Item2.Skip(1).ToList());
                }
                else
                {
                    abortTx = true;
                }
                if (ct.HasValue && ct.Value.IsCancellationRequested)
                    abortTx = true;
            }

            _commsInterface.PersistentComms = oldPersistance_Flag;

            // Any failed or cancelled chunk empties the whole result.
            if (abortTx)
            {
                returnValue.Clear();
            }
            return returnValue;
        }

        /// <summary>
        /// Handles single transfer requests less than 125 total registers
        /// </summary>
        /// <param name="start"></param>
        /// <param name="qty"></param>
        /// <param name="slaveID"></param>
        /// <param name="extendID"></param>
        /// <returns></returns>
        private Tuple<bool, List<ushort>> SingleReadRemoteRegister(ushort start, ushort qty, ushort slaveID, ushort extendID = 0, CancellationToken? ct = null, ushort timeout = 16000, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            List<ushort> returnValue = new List<ushort>();
            bool goodrsp = false;
            bool goodProc = true;

            try
            {
                // With ushort arguments only the slaveID <= 255 test can fail; the others always
                // hold.
                if (start <= 65535 && start >= 0 && slaveID >= 0 && slaveID <= 255)
                {
                    ushort sendCount = 0;
                    if (qty > Convert.ToUInt16(MAX_REGISTER_READ))
                    {
                        sendCount = Convert.ToUInt16(MAX_REGISTER_READ);
                    }
                    else
                    {
                        sendCount = qty;
                    }

                    List<string> readRegisterArgs = new List<string>();
                    readRegisterArgs.Add(start.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    readRegisterArgs.Add(sendCount.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    readRegisterArgs.Add(slaveID.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    readRegisterArgs.Add(extendID.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    // A timeout of 0 sends the comms object's own timeout instead.
                    if (timeout == 0)
                    {
                        readRegisterArgs.Add(_commsInterface.Timeout.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    }
                    else
                    {
                        readRegisterArgs.Add(timeout.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    }

                    DXMMessage readRegister = new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Remote_Register_Read,
                        TXPayload = readRegisterArgs
                    };

                    txMessages.Add(readRegister);

                    if (progress != null) { progress.Report(1); }
                    DXMMessage.ProgressReporter = progress;
                    _commsInterface.SynchronousTXRX(txMessages, ct);
                    DXMMessage.ProgressReporter = null;

                    if (txMessages != null &&
                        txMessages.Count >= 1 &&
                        txMessages[0].RXStatus == Errors.Success &&
                        txMessages[0].RXPayload != null &&
                        txMessages[0].RXPayload.Count >= 1)
                    {
                        goodrsp = true;
                        CommsBuffer.Add("Comms: Read remote registers success.");

                        // Every payload string, including the leading one, must parse as ushort;
                        // the first that does not stops parsing and marks the read bad.
                        foreach (string s in txMessages[0].RXPayload)
                        {
                            ushort tempVal = 0;
                            if (ushort.TryParse(s, out tempVal))
                            {
                                returnValue.Add(tempVal);
                            }
                            else
                            {
                                goodProc = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        goodProc = false;
                        CommsBuffer.Add("Comms: Read remote registers failed.");
                    }
                }
                else
                {
                    CommsBuffer.Add("Comms: Read remote registers failed. Invalid read params.");
                }
            }
            catch (Exception)
            {
                CommsBuffer.Add("Comms: Read remote registers failure. Unknown exception occured.");
            }

            // Success needs one more value than qty, for the leading value, plus a good reply and
            // a clean parse; qty 10 needs 11 values. The list is returned even on failure, and
            // ReadRemoteRegister discards it then.
            return new Tuple<bool, List<ushort>>((((returnValue.Count - 1) == qty) && goodrsp && goodProc) ? true : false, returnValue);
        }

        /// <summary>
        /// This function writes the integer registers on a DXM device
        /// </summary>
        /// <param name="start">Starting register</param>
        /// <param name="values">List<uint> containing the integer values to write</param>
        /// <returns>True on success</returns>
        public bool WriteLocalIntRegister(int start, List<uint> values, CancellationToken? ct = null, int timeout = 16000, IProgress<int>? progress = null)
        {
            // Integers use step 1 between chunk start addresses.
            return LocalRegisterWrite(start, values, 1, ct, timeout, progress);
        }


        /// <summary>
        /// This function writes the floating point registers on a DXM device
        /// </summary>
        /// <param name="start">Starting register</param>
        /// <param name="values">List<double> containing the floating point values to write</param>
        /// <returns>True on success</returns>
        public bool WriteLocalFloatRegister(int start, List<double> values, CancellationToken? ct = null, int timeout = 16000, IProgress<int>? progress = null)
        {
            List<uint> floatBits = new List<uint>();
            foreach (double currentnum in values)
            {
                float fltval = 0;
                // Each double is formatted as text and parsed back as a float, which rounds it to
                // float precision; a value that fails to parse is written as 0.
                float.TryParse(currentnum.ToString(Utilities.ApplicationOutputCulture.NumberFormat), System.Globalization.NumberStyles.Float, Utilities.ApplicationOutputCulture.NumberFormat, out fltval);
                // The float's 32-bit pattern is sent as an unsigned integer, so 1.0 goes out as
                // 1065353216.
                floatBits.Add(BitConverter.ToUInt32(BitConverter.GetBytes(fltval), 0));
            }
            return LocalRegisterWrite(start, floatBits, 2, ct, timeout, progress);
        }

        /// <summary>
        /// This method handles the calls to the local register write mechanism on a DXM
        /// </summary>
        /// <param name="start">Starting Register</param>
        /// <param name="values">Array of unsigned ints containing the values to write to the registers</param>
        /// <param name="regstep">Register address step per value</param>
        private bool LocalRegisterWrite(int start, List<uint> values, int regstep, CancellationToken? ct = null, int timeout = 16000, IProgress<int>? progress = null)
        {
            // Null or empty values return false without any exchange.
            if (values != null && values.Count() > 0)
            {
                List<DXMMessage> txMessages = new List<DXMMessage>();

                int totalsent = 0;
                do
                {
                    int valuesLeft = values.Skip(totalsent).Count();

                    int sendCount = valuesLeft > MAX_REGISTER_READ ? MAX_REGISTER_READ : valuesLeft;
                    // Each message carries the chunk start address, the count, two 0 fields, the
                    // timeout and then the values. The start moves by 40 × regstep per full chunk,
                    // so 100 floats from 1 start at 1, 81 and 161.
                    List<string> txvals = new List<string> { ((start + ((totalsent) * regstep))).ToString(Utilities.ApplicationOutputCulture.NumberFormat), sendCount.ToString(Utilities.ApplicationOutputCulture.NumberFormat), "0", "0", timeout.ToString(Utilities.ApplicationOutputCulture.NumberFormat) };
                    foreach (uint test in values.Skip(totalsent).Take(sendCount))
                    {
                        txvals.Add(test.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    }
                    DXMMessage local = new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Local_Register_Write,

                        TXPayload = txvals,
                    };
                    txMessages.Add(local);

                    totalsent += sendCount;
                } while (totalsent != values.Count());
                if (progress != null) { progress.Report(txMessages.Count); }
                DXMMessage.ProgressReporter = progress;
                _commsInterface.SynchronousTXRX(txMessages, ct);
                DXMMessage.ProgressReporter = null;
                // All chunks go in one exchange, and every one must be acknowledged with both
                // statuses for true.
                return (txMessages.Where(x => x.TXStatus != Errors.Success ||
                    x.RXStatus != Errors.Success).ToList().Count() == 0);
            }
            return false;
        }

        /// <summary>
        /// Writes registers to an attached remote device connected via RS232/RS485.
        /// This method handles multiple requests should #qty be over the maximum 125 from the remote device.
        /// </summary>
        /// <param name="start">Starting register</param>
        /// <param name="values">Values to write</param>
        /// <param name="slaveID">Slave address</param>
        /// <returns>boolean value indicating success</returns>
        public bool WriteRemoteRegister(ushort start, List<ushort> values, ushort slaveID, ushort extendID = 0, CancellationToken? ct = null, ushort timeout = 16000, IProgress<int>? progress = null)
        {
            bool returnValue = false;
            if (values != null && values.Count > 0)
            {
                try
                {
                    ushort tempstart = start;
                    // Ceiling split into 40-value chunks: 95 values give two full chunks plus one
                    // of 15, written at start, start + 40 and start + 80.
                    int chunkCount = values.Count / MAX_REGISTER_READ;

                    if (values.Count % MAX_REGISTER_READ != 0)
                    {
                        chunkCount++;
                    }

                    if (progress != null) { progress.Report(chunkCount); }

                    int i = 0;
                    while (chunkCount != i)
                    {
                        if (tempstart <= 65535 && tempstart >= 0 && slaveID >= 0 && slaveID <= 255)
                        {
                            List<ushort> toSend = new List<ushort>();
                            toSend.AddRange(values.Skip(i * MAX_REGISTER_READ).Take(MAX_REGISTER_READ).ToList());
                            // Chunks go one exchange at a time, and the first failure stops the
                            // rest. The method returns the last chunk's result, so earlier chunks
                            // may already be written when it returns false.
                            returnValue = SingleWriteRemoteRegister(tempstart, toSend, slaveID, extendID, ct, timeout, progress);

                            if (!returnValue)
                                break;

                            i++;
                            tempstart = (ushort)(tempstart + toSend.Count);
                        }
                        else
                        {
                            CommsBuffer.Add("Comms: Write remote registers failed. Invalid write params.");
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    CommsBuffer.Add("Comms: Write remote registers failure. Unknown exception occured.");
                }
            }
            else
            {
                CommsBuffer.Add("Remote write, no values to write.");
            }

            return returnValue;
        }

        private bool SingleWriteRemoteRegister(ushort start, List<ushort> values, ushort slaveID, ushort extendID = 0, CancellationToken? ct = null, ushort timeout = 16000, IProgress<int>? progress = null)
        {
            List<DXMMessage> txMessages = new List<DXMMessage>();
            bool goodrsp = false;

            try
            {
                if (start <= 65535 && start >= 0 && slaveID >= 0 && slaveID <= 255)
                {
                    ushort sendCount = 0;
                    if (values.Count > Convert.ToUInt16(MAX_REGISTER_READ))
                    {
                        sendCount = Convert.ToUInt16(MAX_REGISTER_READ);
                    }
                    else
                    {
                        sendCount = Convert.ToUInt16(values.Count);
                    }

                    List<string> writeRegisterArgs = new List<string>();
                    writeRegisterArgs.Add(start.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    writeRegisterArgs.Add(sendCount.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    writeRegisterArgs.Add(slaveID.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    writeRegisterArgs.Add(extendID.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    if (timeout == 0)
                    {
                        writeRegisterArgs.Add(_commsInterface.Timeout.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    }
                    else
                    {
                        writeRegisterArgs.Add(timeout.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    }

                    foreach (ushort val in values.Take(sendCount))
                    {
                        writeRegisterArgs.Add(val.ToString(Utilities.ApplicationOutputCulture.NumberFormat));
                    }

                    DXMMessage writeRegister = new DXMMessage()
                    {
                        TXCommandEnum = Protocols.DXMMessage.APICommand.Remote_Register_Write,
                        TXPayload = writeRegisterArgs
                    };

                    txMessages.Add(writeRegister);

                    // Unlike the read, no ProgressReporter is set for this exchange; one step is
                    // reported once it completes.
                    _commsInterface.SynchronousTXRX(txMessages, ct);

                    if (progress != null) { progress.Report(1); }
                    // Only the reply status is checked; the reply payload is not read.
                    if (txMessages != null &&
                        txMessages.Count >= 1 &&
                        txMessages[0].RXStatus == Errors.Success)
                    {
                        CommsBuffer.Add("Comms: Write remote registers success.");
                        goodrsp = true;
                    }
                    else
                    {
                        CommsBuffer.Add("Comms: Write remote registers failed.");
                    }
                }
                else
                {
                    CommsBuffer.Add("Comms: Write remote registers failed. Invalid write params.");
                }
            }
            catch (Exception)
            {
                CommsBuffer.Add("Comms: Write remote registers failure. Unknown exception occured.");
            }

            return goodrsp;
        }

        #endregion

        /// <summary>
        /// Describes one listing entry. The listing methods build entries only when the hidden,
        /// system and volume-label flags are all clear, so those properties are false on entries
        /// they return.
        /// </summary>
        public class FileSystemEntry
        {
            public FileSystemEntry(Protocols.DXMMessage.FileSystemAttributes attrib, string dateModified, string timeModfied, string filename, string parent)
            {
                AbsolutePath = parent;
                Name = filename;
                RawAttributes = attrib;
                int outDecode = 0;
                DateModified = "0";
                //culture info for output formatting
                System.Globalization.CultureInfo cintest = System.Globalization.CultureInfo.GetCultureInfo("en-us");
                // Date and time arrive as hex and are stored as decimal text: 5A21 becomes 23073,
                // and an unparseable value becomes 0.
                if (int.TryParse(dateModified, System.Globalization.NumberStyles.HexNumber, Utilities.ApplicationOutputCulture.NumberFormat, out outDecode))
                {
                    DateModified = outDecode.ToString(cintest);
                }

                outDecode = 0;
                TimeModified = "0";
                if (int.TryParse(timeModfied, System.Globalization.NumberStyles.HexNumber, Utilities.ApplicationOutputCulture.NumberFormat, out outDecode))
                {
                    TimeModified = outDecode.ToString(cintest);
                }
            }

            /// <summary>
            /// Gets the access path containing this FileSystemEntry
            /// </summary>
            public string AbsolutePath { get; }

            /// <summary>
            /// Gets a value indicating the raw attributes of a specified file, see FileSystemAttributes
            /// </summary>
            public Protocols.DXMMessage.FileSystemAttributes RawAttributes { get; }

            /// <summary>
            /// Gets a value indicating whether an item is readonly
            /// </summary>
            public bool IsReadOnly { get { return RawAttributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.ReadOnly); } }

            /// <summary>
            /// Gets a value indicating whether an item is a directory
            /// </summary>
            public bool IsDirectory { get { return RawAttributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.Directory); } }

            /// <summary>
            /// Gets a value indicating whether an item is hidden
            /// </summary>
            public bool IsHidden { get { return RawAttributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.Hidden); } }

            /// <summary>
            /// Gets a value indicating whether an item is a system attribute entry
            /// </summary>
            public bool IsSystem { get { return RawAttributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.System); } }

            /// <summary>
            /// Gets a value indicating whether an item is the volume label
            /// </summary>
            public bool IsVolumeLabel { get { return RawAttributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.VolumeLabel); } }

            /// <summary>
            /// Gets a value indicating whether an item is a long file name entry
            /// </summary>
            public bool IsLongFileNameEntry { get { return RawAttributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.LongFileName); } }

            /// <summary>
            /// Gets a value indicating whether an item is a file
            /// </summary>
            public bool IsFile { get { return RawAttributes.HasFlag(Protocols.DXMMessage.FileSystemAttributes.File); } }

            /// <summary>
            /// Gets the string name of the file system object
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the date modified information
            /// </summary>
            public string DateModified { get; private set; }

            /// <summary>
            /// Gets the time modified information
            /// </summary>
            public string TimeModified { get; private set; }
        }

        /// <summary>
        /// Base 36 encoding and decoding helpers
        /// </summary>
        /// <example> 
        /// This sample shows how to call the <see cref="Device.Base36.Encode"/> method.
        /// <code>
        /// _file_version_maj = Device.Base36.Encode(Convert.ToInt16(srcfile.Substring(5, 1)));
        /// _file_version_min = Device.Base36.Encode(Convert.ToInt16(srcfile.Substring(6, 1)));
        /// _file_version_patch = Device.Base36.Encode(Convert.ToInt16(srcfile.Substring(7, 1)));
        /// </code>
        /// </example>

        public static class Base36
        {
            /// <summary>
            /// Digits, then lower-case letters, so each character's index equals its digit value
            /// from 0 to 35.
            /// </summary>
            private const string CharList = "0123456789abcdefghijklmnopqrstuvwxyz";
            public static string Encode(long input)
            {
                // Negative input throws; zero skips the loop below and returns an empty string.
                if (input < 0) throw new ArgumentOutOfRangeException("input", input, "input cannot be negative");

                char[] clistarr = CharList.ToCharArray();
                var result = new Stack<char>();
                // Repeated division pushes the least significant digit first, and the stack
                // returns them in reverse: 36 gives remainders 0 then 1, producing 10.
                for (; input != 0; input /= 36)
                    result.Push(clistarr[input % 36]);
                return new string(result.ToArray());
            }

            public static long Decode(string input)
            {
                // Reads from the last character with rising powers of 36 and ignores case, so 10
                // and 1Z decode to 36 and 71. A character outside the list adds -1 times its place
                // value.
                var reversed = input.ToLower().Reverse();
                long result = 0;
                int pos = 0;
                foreach (char c in reversed)
                {
                    result += CharList.IndexOf(c) * (long)Math.Pow(36, pos);
                    pos++;
                }
                return result;
            }
        }

        #region Result Type

        /// <summary>
        /// This define an enum to help with errors for file transactions
        /// </summary>
        public enum FileSystemResult
        {
            /// <summary>
            /// Value defines nothing done
            /// </summary>
            None,

            /// <summary>
            /// Value defines success for the operation
            /// </summary>
            Success,

            /// <summary>
            /// Value defines a failure to setup the serial port for file transfer
            /// </summary>
            FailSerialSetup,

            /// <summary>
            /// Value defines a failure to unlock the device for filetransfer (bad password?)
            /// </summary>
            FailDeviceLocked,

            /// <summary>
            /// Value defines a failure occured during the file transfer
            /// </summary>
            FailFileTransfer,

            /// <summary>
            /// Value defines a failure to save the file locally
            /// </summary>
            FailLocalFileSave,

            /// <summary>
            /// Value defines a failure to open the local file for reading
            /// </summary>
            FailLocalFileOpen,

            /// <summary>
            /// Value defines the lengthy combination of the destination path and filename
            /// </summary>
            FailPathTooLong,

            /// <summary>
            /// Value defines a failure while attempting to delete a file from the DXM
            /// </summary>
            FailDelete,

            /// <summary>
            /// Value defines a failure while attempting to get the directory listing
            /// </summary>
            FailDirectoryListing,

            /// <summary>
            /// Value defines the file exists on the DXM
            /// </summary>
            FileExists,

            /// <summary>
            /// Value defines the file doesn't exist on the DXM
            /// </summary>
            FileDoesntExist,

            /// <summary>
            /// Value defines an error becasue unsupported characters are in the filename
            /// </summary>
            FailInvalidCharactersInName,

            /// <summary>
            /// Returned for an empty upload source, for the device reply API_INVALID_FILESIZE, for
            /// a configuration over the byte cap, and for a block size below 1.
            /// </summary>
            FailInvalidFileLength,

            /// <summary>
            /// Returned when the open reply for an upload is API_NO_MEMORY.
            /// </summary>
            FailInsufficientMemory,

            /// <summary>
            /// Returned when the open reply for an upload is API_SCRIPT_LIMIT.
            /// </summary>
            FailScriptLimit,

            /// <summary>
            /// Returned by the file, listing and reformat methods when the token was cancelled.
            /// </summary>
            Cancelled,

            /// <summary>
            /// Returned by the block-based listings when their setup reply is unusable, which makes
            /// the caller fall back to the legacy listing; GetConfigurationFromDXM also returns it
            /// for a binary boot file.
            /// </summary>
            FailUnsupported,
        }

        #endregion

        #region Flags

        /// <summary>
        /// Sent to the device as the decimal text of the combined value, so Verbose | Binary goes
        /// out as 3. Downloads always include Verbose, while uploads send None or Binary.
        /// </summary>
        [Flags]
        private enum FileTransferFlags : uint
        {
            /// <summary>
            /// No settings for this file transfer
            /// </summary>
            None = 0,

            /// <summary>
            /// Makes a command verbose, passing data sizes, etc.
            /// </summary>
            Verbose = 1,

            /// <summary>
            /// Defines the file as a binary type transfer
            /// </summary>
            Binary = 2,
        }

        #endregion

        #region DXMHelperValues

        private enum NVSettings
        {
            /// <summary>
            /// internal DXM value defines static IP addressing
            /// </summary>
            StaticIP = 48,

            /// <summary>
            /// internal DXM value defines DHCP style IP addressing
            /// </summary>
            DHCP = 49
        }

        #endregion

    }
}
