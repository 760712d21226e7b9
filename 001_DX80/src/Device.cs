/*
 * Drives a gateway and its wireless nodes over an IBaseComms link, turning Modbus register traffic
 * and command frames into reads and writes of settings, EEPROM bytes, I/O links and I/O point
 * parameters. Nearly everything rests on three primitives: chunked holding-register reads and
 * writes, system-control EEPROM byte access whose data is fetched by a following status query, and
 * an extended-control handshake that writes a command word to a radio's control register and polls
 * its status register. Higher methods change the link's PersistentComms, Retries or Timeout and
 * put them back before returning. Every system-control call restarts a stopwatch, and
 * register-based operations first wait until ten seconds have passed since then.
 */
using CommsLibNetX;
using static CommsLibNetX.Comms;
using Protocols;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace DX80
{
	public class Device : IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// The single link every operation goes through. The constructor overwrites its Timeout,
		/// Retries and LineSilence, and many methods change and restore its settings, so any other
		/// holder of the same object sees those values change while a call runs.
		/// </summary>
		private IBaseComms _commsInterface;

		/// <summary>
		/// Maps the code stored in the gateway EEPROM to a bit rate. WriteBaudRate accepts only
		/// these keys, so codes 1, 2, 4 and 5 can be written and a code such as 3 is rejected
		/// before any traffic.
		/// </summary>
		public static Dictionary<int, uint> DX80EEPROMtoBaudRate { get; } = new Dictionary<int, uint>()
		{
			{ 5, 1200},
			{ 1, 9600},
			{ 2, 19200},
			{ 4, 38400},
		};

		/// <summary>
		/// Inverse of the table above, from bit rate to EEPROM code; an entry added to one table
		/// needs its mirror in the other so conversions in both directions agree.
		/// </summary>
		public static Dictionary<uint, int> DX80BaudRateToEEPROM { get; } = new Dictionary<uint, int>()
		{
			{1200, 5 },
			{9600, 1 },
			{19200, 2 },
			{38400, 4 },
		};

		/// <summary>
		/// Takes ownership of the link only when disposeOfComms is true, and sets the link's timing
		/// defaults. maxRegActivity caps how many registers one Modbus message may carry; values
		/// outside 1..60 fall back to 40, so 75 or 0 both give 40 while 60 stays 60.
		/// </summary>
		public Device(IBaseComms commsCore, int maxRegActivity = 40, bool disposeOfComms = true)
		{
			_commsInterface = commsCore;
			// Baseline link settings. Methods that lower Retries or override Timeout save the
			// current value first and put it back afterwards, so these remain the baseline unless
			// a caller changes them on the link.
			_commsInterface.Timeout = 500;
			_commsInterface.Retries = 10;
			// LineSilence also sets the polling back-off in ExtendedIORead, which sleeps (j + 1) ×
			// LineSilence milliseconds between status polls, so 55 gives waits of 55, 110 and so
			// on up to 550 ms.
			_commsInterface.LineSilence = 55;
			DisposeOfCommsCore = disposeOfComms;
			MaxRegsPerOp = (maxRegActivity >= 1 && maxRegActivity <= 60) ? maxRegActivity : 40;
			_timeSinceSystemControl = new Stopwatch();
            // Ten-second hold that register-based operations observe after any system-control
            // EEPROM call; Handle4142Delay enforces it.
            _DelayAfter4142 = new TimeSpan(0, 0, 10);
        }

        /// <summary>
        /// Set by StartSiteSurvey and cleared by EndSiteSurvey, or by GetSiteSurveyData when the
        /// gateway flags a survey with no node; each change raises PropertyChanged.
        /// </summary>
        public bool InSiteSurvey { get; private set; }
        /// <summary>
        /// The node ID given to a successful StartSiteSurvey, or 0 when the start failed or the
        /// survey has ended.
        /// </summary>
        public int NodeUnderSiteSurvey { get; private set; }

        /// <summary>
        /// Started or restarted at the end of every system-control EEPROM method; its elapsed time
        /// measures how long ago the last such call ran.
        /// </summary>
        private Stopwatch _timeSinceSystemControl;
        private TimeSpan _DelayAfter4142;
        /// <summary>
        /// Gate for register-based traffic. Reading returns true when the stopwatch is idle, or
        /// when more than _DelayAfter4142 has elapsed, in which case it also stops the stopwatch so
        /// later reads are true at once. Assigning any value, true or false, starts or restarts the
        /// stopwatch; the system-control methods assign false to mark that a command was just sent.
        /// </summary>
        private bool ProceedWithIOOperation
		{
			get
			{
				bool value = false;
				if (_timeSinceSystemControl.IsRunning)
				{
					value = _timeSinceSystemControl.Elapsed > _DelayAfter4142;
					if (value)
						_timeSinceSystemControl.Stop();
				}
				else
				{
					value = true;
				}
				return value;
			}
			set
			{
				if (_timeSinceSystemControl.IsRunning)
					_timeSinceSystemControl.Restart();
				else
					_timeSinceSystemControl.Start();
			}
		}

		public AsyncObservableCollection<string> CommsBuffer => _commsInterface.CommsBuffer;
		public int MaxRegsPerOp { get; }

		/// <summary>
		/// Reads the three bit-packed status registers starting at BitPackedStatusBegin and returns
		/// the ID of every set bit, where bit j of the k-th register stands for ID j + 16k. For
		/// example, registers 0x0003, 0x0004 and 0x0000 give IDs 0, 1 and 18.
		/// </summary>
		public List<int> DevicesInSystem(byte GatewayID = 1, CancellationToken? ct = null)
		{
			List<int> examinedIDs = new List<int>();

			// See how many nodes we talked to since we last reset the device
			List<ushort> reg319to321 = Modbus_ReadRegisters(ct, GatewayID, Convert.ToInt32(GatewaySpecialRegisters.BitPackedStatusBegin), Convert.ToInt32(3));
			// A failed read, fewer than three registers, or a zero first register returns an empty
			// list; the second and third registers are not decoded in that case even if they hold
			// set bits.
			if (reg319to321.Count == 3 && reg319to321[0] != 0)
			{
				ushort value = 0;
				int startingID = 0;
				foreach (ushort reg in reg319to321)
				{
					for (int j = 0; j < 16; j++)
					{
						// Masks a single bit; the shifted value fits a ushort because j never
						// exceeds 15.
						value = (ushort)(reg & Convert.ToUInt16(1 << j));
						if (value != 0)
							examinedIDs.Add(j + (startingID * 16));
					}
					startingID++;
				}
			}
			return examinedIDs;
		}

		/// <summary>
		/// Writes 512 to the target radio's control register (ID × 16 + 15) and, for a node, waits
		/// for the status register (ID × 16 + 7) to answer in extended-control mode, then re-reads
		/// it and succeeds only if it holds 512. Example: node 3 uses control register 63 and
		/// status register 55. ID 100 is handled as 0, the gateway, whose success rests on the
		/// write alone. IDs other than 0–47 and 100 return false without traffic.
		/// </summary>
		public bool ResetSystemParameters(int deviceID, CancellationToken? ct = null, byte GatewayID = 1)
		{
			bool value = false;
			if (0 <= deviceID && deviceID <= 47 || deviceID == 100)
			{
				if (deviceID == 100)
					deviceID = 0;
				int controlRegister = (deviceID * 16) + 15;
				int statusRegister = (deviceID * 16) + 7;
				List<ushort> regs = new List<ushort>();
				regs.Add(Convert.ToUInt16(512));

				// Waits out any pending system-control hold before touching registers; the wait
				// returns early when the token is cancelled, and the check that follows then skips
				// the write.
				Handle4142Delay(ct);

				if (!(ct?.IsCancellationRequested ?? false) && Modbus_WriteRegisters(GatewayID, controlRegister, regs, ct))
				{
					if (deviceID != 0 && !(ct?.IsCancellationRequested ?? false))
					{
						// Ten status registers are read in extended-control mode with the written
						// value as acknowledgement; a non-empty result lets the plain one-register
						// read below check the stored value.
						List<ushort> readBack = Modbus_ReadRegisters(ct, GatewayID, statusRegister, 10, true, regs[0]);
						if (readBack != null && readBack.Count >= 1 && !(ct?.IsCancellationRequested ?? false))
						{
							readBack = Modbus_ReadRegisters(ct, GatewayID, statusRegister, 1);
							value = (readBack != null && readBack.Count == 1 && readBack[0] == 512);
						}
					}
					else
					{
						value = true;
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Same sequence as ResetSystemParameters with 256 as the command value: write it to the
		/// control register, then for a node confirm that the status register holds 256. The
		/// gateway, 0 or 100, succeeds once the write succeeds.
		/// </summary>
		public bool RebootRadio(int deviceID, CancellationToken? ct = null, byte GatewayID = 1)
		{
			bool value = false;
			if (0 <= deviceID && deviceID <= 47 || deviceID == 100)
			{
				if (deviceID == 100)
					deviceID = 0;
				int controlRegister = (deviceID * 16) + 15;
				int statusRegister = (deviceID * 16) + 7;
				List<ushort> regs = new List<ushort>();
				regs.Add(Convert.ToUInt16(256));

				Handle4142Delay(ct);

				if (!(ct?.IsCancellationRequested ?? false) && Modbus_WriteRegisters(GatewayID, controlRegister, regs, ct))
				{
					if (!(ct?.IsCancellationRequested ?? false) && deviceID != 0)
					{
						List<ushort> readBack = Modbus_ReadRegisters(ct, GatewayID, statusRegister, 10, true, regs[0]);
						if (!(ct?.IsCancellationRequested ?? false) && readBack != null && readBack.Count >= 1)
						{
							readBack = Modbus_ReadRegisters(ct, GatewayID, statusRegister, 1);
							value = (readBack != null && readBack.Count == 1 && readBack[0] == 256);
						}
					}
					else
					{
						value = true;
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Writes 768 to the control register, then for a node checks the status register for 768
		/// in the same way as the reset and reboot methods. Unlike them, it pauses six seconds
		/// after a successful write before reading, and the gateway succeeds once the write and the
		/// pause are done.
		/// </summary>
		public bool ResetIOPointsToDefault(int deviceID, CancellationToken? ct = null, byte GatewayID = 1)
		{
			bool value = false;
			if (0 <= deviceID && deviceID <= 47 || deviceID == 100)
			{
				if (deviceID == 100)
					deviceID = 0;
				int controlRegister = (deviceID * 16) + 15;
				int statusRegister = (deviceID * 16) + 7;
				List<ushort> regs = new List<ushort>();

				Handle4142Delay(ct);

				regs.Add(Convert.ToUInt16(768));

				if (!(ct?.IsCancellationRequested ?? false) && Modbus_WriteRegisters(GatewayID, controlRegister, regs, ct))
				{
					// The pause uses the token's wait handle when a token is given, so
					// cancellation cuts it short; without a token the thread sleeps the full six
					// seconds.
					int ms = 6000;
					if (ct != null)
					{
						// WaitOne returns true when the token is cancelled before the time runs
						// out, and that case is logged.
						if (ct?.WaitHandle.WaitOne(ms, false) ?? false)
							CommsBuffer.Add("Action cancelled, sleep terminated");
					}
					else
					{
						Thread.Sleep(ms);
					}
					if (!(ct?.IsCancellationRequested ?? false) && deviceID != 0)
					{
						List<ushort> readBack = Modbus_ReadRegisters(ct, GatewayID, statusRegister, 10, true, regs[0]);
						if (!(ct?.IsCancellationRequested ?? false) && readBack != null && readBack.Count >= 1)
						{
							readBack = Modbus_ReadRegisters(ct, GatewayID, statusRegister, 1);
							value = (readBack != null && readBack.Count == 1 && readBack[0] == 768);
						}
					}
					else
					{
						value = true;
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Reads a fixed set of ASCII fields byte by byte from the radio's EEPROM into a
		/// ManufacturingInformation. Each field is read on its own, so a failed field leaves its
		/// property unset and the method moves on to the next. The gateway, ID 0 or 100, is
		/// addressed as 100, and its RF fields sit one column later than a node's: the RF part
		/// number is at columns 21–26 instead of 20–25. LCD EEPROM fields are read only for the
		/// gateway, and nodes get 000000 and 0.0 for them. PersistentComms is forced on for the
		/// whole call.
		/// </summary>
		public ManufacturingInformation ReadManufacturingInformation(int deviceID, byte GatewayID = 1, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			ManufacturingInformation value = new ManufacturingInformation();
			if (0 <= deviceID && deviceID <= 47 || deviceID == 100)
			{
				byte deviceIDeeprom = Convert.ToByte(deviceID);
				if (deviceID == 0)
					deviceIDeeprom = 100;

				List<byte> readData = new List<byte>();
				// Total progress units for this call, reported up front;
				// SystemControlReadEEPROMRange then reports 1 for each byte it reads.
				int numberOfOperations = CalculateNumberOfManufacturingInfoOperations(deviceID);
				progress?.Report(numberOfOperations);
				byte columnStart = 21;
				byte columnEnd = 26;

				if (deviceIDeeprom != 100)
				{
					columnStart = 20;
					columnEnd = 25;
				}

				StringBuilder stringbuilder = new StringBuilder();
				CommsBuffer.Add($"Read RF EEP PN, device {deviceIDeeprom}");
				// Columns are inclusive, so 21–26 reads six bytes. The text must parse as an
				// integer, and the round trip drops leading zeros, so "001234" is stored as
				// "1234".
				if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.RF, 0, columnStart, columnEnd, out readData, ct, progress))
				{
					int convertedValueRF;
					if (Int32.TryParse(Encoding.ASCII.GetString(readData.ToArray()), out convertedValueRF))
					{
						value.RFEEPPartNumber = convertedValueRF.ToString();
					}
					else
					{
						CommsBuffer.Add("Failed read RF EEP PN");
					}
				}
				else
				{
					CommsBuffer.Add("Failed read RF EEP PN");
				}

				// Logs whatever bytes came back, including a partial or empty list from a failed
				// read, because the range read always replaces the out list.
				stringbuilder.Append(readData.Select(x => (char)x).ToArray());
				CommsBuffer.Add($"Read {stringbuilder.ToString()}");

				columnStart = 27;
				columnEnd = 29;

				if (deviceIDeeprom != 100)
				{
					columnStart = 26;
					columnEnd = 28;
				}

				CommsBuffer.Add($"Read RF EEP version, device {deviceIDeeprom}");
				if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.RF, 0, columnStart, columnEnd, out readData, ct, progress))
				{
					value.RFEEPVersion = Encoding.ASCII.GetString(readData.ToArray());
					// A version without a dot gets one after its first character and is then
					// trimmed, so "12 " becomes "1.2 " and then "1.2".
					if (value.RFEEPVersion.Length >= 2 && !value.RFEEPVersion.Contains('.'))
					{
						value.RFEEPVersion = value.RFEEPVersion.Insert(1, ".");
					}
					value.RFEEPVersion = value.RFEEPVersion.Trim();
				}
				else
				{
					CommsBuffer.Add("Failed read RF EEP version");
				}

				stringbuilder.Clear();
				stringbuilder.Append(readData.Select(x => (char)x).ToArray());
				CommsBuffer.Add($"Read {stringbuilder.ToString()}");

				columnStart = 0;
				columnEnd = 4;

				CommsBuffer.Add($"Read RF hex version, device {deviceIDeeprom}");
				// Block 252 (0xFC) holds the hex fields; columns 0–4 give five characters.
				if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.RF, 252, columnStart, columnEnd, out readData, ct, progress))
				{
					value.RFHexVersion = Encoding.ASCII.GetString(readData.ToArray());
					char[] temparray = value.RFHexVersion.ToArray();
					// Keeps only letters and digits, then adds a dot after the second character
					// when there are at least three, so " 1234" becomes "1234" and then "12.34".
					value.RFHexVersion = new string(Array.FindAll<char>(temparray, char.IsLetterOrDigit));
					if (value.RFHexVersion.Length >= 3 && !value.RFHexVersion.Contains("."))
					{
						value.RFHexVersion = value.RFHexVersion.Insert(2, ".");
					}
					value.RFHexVersion = value.RFHexVersion.Trim();
				}
				else
				{
					CommsBuffer.Add("Failed read RF hex version");
				}

				stringbuilder.Clear();
				stringbuilder.Append(readData.Select(x => (char)x).ToArray());
				CommsBuffer.Add($"Read {stringbuilder.ToString()}");

				CommsBuffer.Add($"Read RF hex PN, device {deviceIDeeprom}");
				// The hex part number spans columns 8–16, nine bytes, and is parsed as an integer
				// like the other part numbers.
				if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.RF, 252, 8, 16, out readData, ct, progress))
				{
					int convertedValueRF;
					if (Int32.TryParse(Encoding.ASCII.GetString(readData.ToArray()), out convertedValueRF))
					{
						value.RFHexPartNumber = convertedValueRF.ToString();
					}
					else
					{
						CommsBuffer.Add("Failed read RF hex PN");
					}
				}
				else
				{
					CommsBuffer.Add("Failed read RF hex PN");
				}

				stringbuilder.Clear();
				stringbuilder.Append(readData.Select(x => (char)x).ToArray());
				CommsBuffer.Add($"Read {stringbuilder.ToString()}");

				columnStart = 0;
				columnEnd = 5;

				CommsBuffer.Add($"Read serial number, device {deviceIDeeprom}");
				if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.RF, 0, columnStart, columnEnd, out readData, ct, progress))
				{
					int convertedValueRF;
					if (Int32.TryParse(Encoding.ASCII.GetString(readData.ToArray()), out convertedValueRF))
					{
						value.SerialNumber = convertedValueRF.ToString();
					}
					else
					{
						CommsBuffer.Add("Failed read serial number");
					}
				}
				else
				{
					CommsBuffer.Add("Failed read serial number");
				}

				stringbuilder.Clear();
				stringbuilder.Append(readData.Select(x => (char)x).ToArray());
				CommsBuffer.Add($"Read {stringbuilder.ToString()}");

				columnStart = 6;
				columnEnd = 11;

				CommsBuffer.Add($"Read model number, device {deviceIDeeprom}");
				if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.RF, 0, columnStart, columnEnd, out readData, ct, progress))
				{
					int convertedValueRF;
					if (Int32.TryParse(Encoding.ASCII.GetString(readData.ToArray()), out convertedValueRF))
					{
						value.ModelNumber = convertedValueRF.ToString();
					}
					else
					{
						CommsBuffer.Add("Failed read model number");
					}
				}
				else
				{
					CommsBuffer.Add("Failed read model number");
				}

				stringbuilder.Clear();
				stringbuilder.Append(readData.Select(x => (char)x).ToArray());
				CommsBuffer.Add($"Read {stringbuilder.ToString()}");

				columnStart = 12;
				columnEnd = 17;

				CommsBuffer.Add($"Read production date, device {deviceIDeeprom}");
				if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.RF, 0, columnStart, columnEnd, out readData, ct, progress))
				{
					int convertedValueRF;
					if (Int32.TryParse(Encoding.ASCII.GetString(readData.ToArray()), out convertedValueRF))
					{
						value.ProductionDate = convertedValueRF.ToString();
					}
					else
					{
						CommsBuffer.Add("Failed read production date");
					}
				}
				else
				{
					CommsBuffer.Add("Failed read production date");
				}

				stringbuilder.Clear();
				stringbuilder.Append(readData.Select(x => (char)x).ToArray());
				CommsBuffer.Add($"Read {stringbuilder.ToString()}");

				// deviceIDeeprom is 100 only for the gateway, so node calls skip both LCD EEPROM
				// reads in block 2 and send nothing for them.
				if (deviceIDeeprom == 100)
				{

					columnStart = 23;
					columnEnd = 28;

					CommsBuffer.Add($"Read LCD EEP PN, device {deviceIDeeprom}");
					if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.LCD, 2, columnStart, columnEnd, out readData, ct, progress))
					{
						int convertedValueRF;
						if (Int32.TryParse(Encoding.ASCII.GetString(readData.ToArray()), out convertedValueRF))
						{
							value.LCDEEPPartNumber = convertedValueRF.ToString();
						}
						else
						{
							CommsBuffer.Add("Failed read LCD EEP PN");
						}
					}
					else
					{
						CommsBuffer.Add("Failed read LCD EEP PN");
					}

					stringbuilder.Clear();
					stringbuilder.Append(readData.Select(x => (char)x).ToArray());
					CommsBuffer.Add($"Read {stringbuilder.ToString()}");

					columnStart = 29;
					columnEnd = 31;

					CommsBuffer.Add($"Read LCD EEP version, device {deviceIDeeprom}");
					if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.LCD, 2, columnStart, columnEnd, out readData, ct, progress))
					{
						value.LCDEEPVersion = Encoding.ASCII.GetString(readData.ToArray());
						if (value.LCDEEPVersion.Length >= 2 && !value.LCDEEPVersion.Contains('.'))
						{
							value.LCDEEPVersion = value.LCDEEPVersion.Insert(1, ".");
						}
						value.LCDEEPVersion = value.LCDEEPVersion.Trim();
					}
					else
					{
						CommsBuffer.Add("Failed read LCD EEP version");
					}

					stringbuilder.Clear();
					stringbuilder.Append(readData.Select(x => (char)x).ToArray());
					CommsBuffer.Add($"Read {stringbuilder.ToString()}");
				}
				else
				{
					CommsBuffer.Add($"Unable to read node LCD EEP PN and version, skipping");
					value.LCDEEPPartNumber = "000000";
					value.LCDEEPVersion = "0.0";

				}
				// The LCD hex fields in block 252 are read for nodes as well as for the gateway,
				// with the LCD micro selected.
				columnStart = 8;
				columnEnd = 15;

				CommsBuffer.Add($"Read LCD hex PN, device {deviceIDeeprom}");
				if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.LCD, 252, columnStart, columnEnd, out readData, ct, progress))
				{
					int convertedValueRF;
					if (Int32.TryParse(Encoding.ASCII.GetString(readData.ToArray()), out convertedValueRF))
					{
						value.LCDHexPartNumber = convertedValueRF.ToString();
					}
					else
					{
						CommsBuffer.Add("Failed read LCD hex PN");
					}
				}
				else
				{
					CommsBuffer.Add("Failed read LCD hex PN");
				}

				stringbuilder.Clear();
				stringbuilder.Append(readData.Select(x => (char)x).ToArray());
				CommsBuffer.Add($"Read {stringbuilder.ToString()}");

				columnStart = 0;
				columnEnd = 4;

				CommsBuffer.Add($"Read LCD hex version, device {deviceIDeeprom}");
				if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.LCD, 252, columnStart, columnEnd, out readData, ct, progress))
				{
					value.LCDHexVersion = Encoding.ASCII.GetString(readData.ToArray());
					char[] temparray = value.LCDHexVersion.ToArray();
					value.LCDHexVersion = new string(Array.FindAll<char>(temparray, char.IsLetterOrDigit));
					if (value.LCDHexVersion.Length >= 3 && !value.LCDHexVersion.Contains("."))
					{
						value.LCDHexVersion = value.LCDHexVersion.Insert(2, ".");
					}
					value.LCDHexVersion = value.LCDHexVersion.Trim();
				}
				else
				{
					CommsBuffer.Add("Failed read LCD hex version");
				}

				stringbuilder.Clear();
				stringbuilder.Append(readData.Select(x => (char)x).ToArray());
				CommsBuffer.Add($"Read {stringbuilder.ToString()}");
			}

			// Restores the caller's PersistentComms setting, also when the ID was out of range and
			// nothing was sent.
			_commsInterface.PersistentComms = persistentCommsPreviousValue;
			return value;
		}

		/// <summary>
		/// Reads only the model number, RF block 0, columns 6–12, and returns it as an integer.
		/// Returns -1 when the ID is invalid, the read fails or the text does not parse. ID 0 and
		/// 100 both address the gateway as 100.
		/// </summary>
		public int ReadModelNumber(int deviceID, byte GatewayID = 1, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			int value = -1;
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			if (0 <= deviceID && deviceID <= 47 || deviceID == 100)
			{
				byte deviceIDeeprom = Convert.ToByte(deviceID);
				if (deviceID == 0)
					deviceIDeeprom = 100;

				progress?.Report(6);

				List<byte> readData = new List<byte>();
				byte columnStart = 6;
				byte columnEnd = 12;
				CommsBuffer.Add($"Read model number, device {deviceIDeeprom}");

				// Retries is lowered to 2 for this read; SystemControlReadEEPROMRange reads
				// Retries once as its attempt count per byte, so each byte gets at most two tries.
				// The saved value is put back after the read.
				int tempRetries = _commsInterface.Retries;
				_commsInterface.Retries = 2;

				if (!(ct?.IsCancellationRequested ?? false) && SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, DX80Micro.RF, 0, columnStart, columnEnd, out readData, ct, progress))
				{
					int convertedValueRF;
					// Seven bytes are read but at most the first six are parsed, so the seventh
					// byte never affects the number; a shorter list is parsed as it is.
					if (Int32.TryParse(Encoding.ASCII.GetString(readData.Take(Math.Min(6, readData.Count)).ToArray()), out convertedValueRF))
					{
						value = convertedValueRF;
					}
					else
					{
						CommsBuffer.Add("Failed read model number");
					}
				}
				else
				{
					CommsBuffer.Add("Failed read model number");
				}

				_commsInterface.Retries = tempRetries;

			}

			_commsInterface.PersistentComms = persistentCommsPreviousValue;
			return value;
		}

		/// <summary>
		/// Whether Dispose also disposes the link; set once by the constructor.
		/// </summary>
		private bool DisposeOfCommsCore { get; set; }

		/// <summary>
		/// Standard dispose pattern. This class has no finalizer, so SuppressFinalize only matters
		/// to a derived type that adds one.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the link only when this instance was told to own it and the link implements
		/// IDisposable; any exception from that call is swallowed, so Dispose does not throw from
		/// it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (_commsInterface is IDisposable && DisposeOfCommsCore)
						(_commsInterface as IDisposable).Dispose();
				}
				catch (Exception)
				{
					; //ignored
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged with the calling member's name unless a name is given; the
		/// site-survey methods pass names explicitly with nameof.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string name = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Sends one firmware-version request through SynchronousTXRX and parses the first payload
		/// string as a Version after dropping a leading 'v' or 'V', so "v1.2.3" gives 1.2.3. Any
		/// transport failure, empty payload or unparsable text gives 0.0.0, which fails the 0.03.65
		/// check in the SLID methods.
		/// </summary>
		public Version DXM_GetVersion(CancellationToken? ct = null)
		{
			Version ver = new Version("0.0.0");
			List<ISynchronousComms> commsList = new List<ISynchronousComms>();
			DXMMessage msg = new DXMMessage() { TXCommandEnum = DXMMessage.APICommand.Comms_Get_FW_Version };
			commsList.Add(msg);
			_commsInterface.SynchronousTXRX(commsList, ct);
			// Transmit, receive and a non-empty payload are all required; otherwise the 0.0.0
			// default is returned.
			if (commsList != null && commsList.Count >= 1 && commsList[0].TXStatus == Errors.Success && commsList[0].RXStatus == Errors.Success && msg.RXPayload != null && msg.RXPayload.Count >= 1)
			{
				//Remove leading v if there is a v
				string temp = msg.RXPayload[0];
				if (temp.First() == 'v' || temp.First() == 'V')
					temp = new string(temp.Skip(1).ToArray());

				// Version.TryParse sets ver to null when it fails, so it is reset to 0.0.0 to keep
				// the return value non-null for the callers' comparisons.
				if (!Version.TryParse(temp, out ver))
					ver = new Version("0.0.0");
			}
			return ver;
		}

		/// <summary>
		/// Queries the module type and casts the parsed number to RFType. Values above 2 are cut to
		/// their low two bits and a remaining 3 becomes 2, so 7 gives 3 and then 2, and 5 gives 1.
		/// A failed query or a non-numeric payload gives None.
		/// </summary>
		public DXMMessage.RFType DXM_GetInternalRadioType(CancellationToken? ct = null)
		{
			DXMMessage.RFType type = DXMMessage.RFType.None;
			List<ISynchronousComms> commsList = new List<ISynchronousComms>();
			DXMMessage msg = new DXMMessage() { TXCommandEnum = DXMMessage.APICommand.ModuleType };
			commsList.Add(msg);
			UInt32 value = 0;
			_commsInterface.SynchronousTXRX(commsList, ct);
			if (commsList != null && commsList.Count >= 1 && commsList[0].TXStatus == Errors.Success && commsList[0].RXStatus == Errors.Success && msg.RXPayload != null && msg.RXPayload.Count >= 1 && UInt32.TryParse(msg.RXPayload[0], out value))
			{
				if (value > 0b0000000000000010)
				{
					UInt32 mask = 0x0000003;
					value &= mask;
					if (value > 0b0000000000000010)
					{
						value = (ushort)0b0000000000000010;
					}
				}
				type = (DXMMessage.RFType)value;
			}
			return type;
		}

		/// <summary>
		/// Sends the boot command without waiting for a reply, so success means only that
		/// transmission succeeded; the outcome is also logged.
		/// </summary>
		public bool DXM_RebootDevice(CancellationToken? ct = null)
		{
			List<ISynchronousComms> commsList = new List<ISynchronousComms>();
			DXMMessage msg = new DXMMessage() { TXCommandEnum = DXMMessage.APICommand.Local_Send_Boot_Command, ExpectsResponse = false };
			commsList.Add(msg);
			_commsInterface.SynchronousTXRX(commsList, ct);
			bool pass = commsList != null && commsList.Count >= 1 && commsList[0].TXStatus == Errors.Success;
			if (pass)
			{
				CommsBuffer.Add("Device rebooted");
			}
			else
			{
				CommsBuffer.Add("Device failed reboot");
			}
			return pass;
		}

		/// <summary>
		/// Returns the radio's SLID, or -1 when the firmware is older than 0.03.65, the internal
		/// radio is not DX80, the query fails or the answer is out of range. Version parses
		/// "0.03.65" as 0.3.65. PersistentComms is held on so the version, radio-type and SLID
		/// queries share one connection.
		/// </summary>
		public int DXM_GetRFSlid(CancellationToken? ct = null)
		{
			int SLID = -1;
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			Version MinVer = new Version("0.03.65");
			Version CurrentVersion = DXM_GetVersion(ct);
			if (CurrentVersion >= MinVer)
			{
				CommsBuffer.Add(string.Format("DXM firmware version {0}", CurrentVersion.ToString()));
				DXMMessage.RFType type = DXM_GetInternalRadioType(ct);
				if (type != DXMMessage.RFType.DX80)
				{
					CommsBuffer.Add(string.Format("DXM ISM radio must be DX80. DXM reports {0}", type.ToString("g")));
				}
				else
				{
					CommsBuffer.Add(string.Format("DXM ISM radio is {0}", type.ToString("g")));
					List<ISynchronousComms> commsList = new List<ISynchronousComms>();
					DXMMessage getMsg = new DXMMessage() { TXCommandEnum = DXMMessage.APICommand.GetSLID };
					commsList.Add(getMsg);
					_commsInterface.SynchronousTXRX(commsList, ct);
					if (commsList != null && commsList.Count >= 1 && commsList[0].TXStatus == Errors.Success && commsList[0].RXStatus == Errors.Success && getMsg.RXPayload != null && getMsg.RXPayload.Count >= 1)
					{
						// TryParse gives 0 for text it cannot read, so only a literal "-1" reaches
						// the unset branch; unparsable text or any value outside 0–65535 is logged
						// as a failure and returned as -1.
						if (!Int32.TryParse(getMsg.RXPayload[0], out SLID) || SLID < 0 || SLID > 65535)
						{
							if (SLID == -1)
							{
								CommsBuffer.Add("DXM ISM SLID is unset");
							}
							else
							{
								CommsBuffer.Add("Failed read ISM SLID");
								SLID = -1;
							}
						}
						else
						{
							// A reported 65535 is returned as 1, so the payload "65535" gives 1
							// while "12" gives 12.
							if (SLID == 65535)
								SLID = 1;
							CommsBuffer.Add(string.Format("Read DXM ISM SLID {0}", SLID.ToString()));
						}
					}
				}
			}
			else
			{
				CommsBuffer.Add(string.Format("DXM firmware version {0} or greater required. Read version {1}", MinVer.ToString(), CurrentVersion.ToString()));
			}

			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return SLID;
		}

		/// <summary>
		/// Accepts SLIDs 1–255 only; others return false without traffic. After the same firmware
		/// and radio-type checks as DXM_GetRFSlid it sends SetSLID and then reboots the device, and
		/// it reports success only if the set was answered and the reboot command was sent.
		/// </summary>
		public bool DXM_SetRFSlid(ushort slid, CancellationToken? ct = null)
		{
			bool retVal = false;
			if (1 <= slid && slid <= 255)
			{
				Version MinVer = new Version("0.03.65");
				Version CurrentVersion = DXM_GetVersion(ct);
				if (CurrentVersion >= MinVer)
				{
					CommsBuffer.Add(string.Format("DXM firmware version {0}", CurrentVersion.ToString()));
					DXMMessage.RFType type = DXM_GetInternalRadioType(ct);
					if (type != DXMMessage.RFType.DX80)
					{
						CommsBuffer.Add(string.Format("DXM ISM radio must be DX80. DXM reports {0}", type.ToString("g")));
					}
					else
					{
						CommsBuffer.Add(string.Format("DXM ISM radio is {0}", type.ToString("g")));
						List<ISynchronousComms> commsList = new List<ISynchronousComms>();
						DXMMessage setMsg = new DXMMessage() { TXCommandEnum = DXMMessage.APICommand.SetSLID };
						setMsg.TXPayload.Add(slid.ToString());
						commsList.Add(setMsg);
						_commsInterface.SynchronousTXRX(commsList, ct);
						retVal = (commsList != null && commsList.Count >= 1 && commsList[0].TXStatus == Errors.Success && commsList[0].RXStatus == Errors.Success && DXM_RebootDevice(ct));
					}
				}
				else
				{
					CommsBuffer.Add(string.Format("DXM firmware version {0} or greater required. Read version {1}", MinVer.ToString(), CurrentVersion.ToString()));
				}
			}

			return retVal;
		}

		/// <summary>
		/// Reads gateway LCD parameter 32 through the extended-control handshake on radio 0 and
		/// returns it as an int, or 0 when the read fails.
		/// </summary>
		public int ReadSlaveID(CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null)
		{
			int value = 0;
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			CommsBuffer.Add("Read gateway server id");
			progress?.Report(1);
			ushort? SlaveID = ExtendedIORead(0, ExtendedControlCodes.ReadGatewayLCDParameter, 32, GatewayID, false, ct, progress);
			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			if (SlaveID != null)
			{
				value = Convert.ToInt32(SlaveID);
				CommsBuffer.Add("Read " + value.ToString());
			}
			else
			{
				CommsBuffer.Add($"Failed");
			}

			return value;
		}

		/// <summary>
		/// Writes NewID into the gateway's LCD EEPROM with one system-control write and waits for a
		/// reply; success means the reply arrived, not that the value was read back.
		/// </summary>
		public bool WriteSlaveID(byte NewID, CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null)
		{
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			CommsBuffer.Add("Changing gateway server ID to " + NewID.ToString());
			// Payload after radio, subcommand and micro: block 1, column 0, then the byte to
			// store.
			List<byte> values = new List<byte> {
				1,
				0,
				NewID
			};
			progress?.Report(1);
			bool written = SystemControlWriteEEPROM(GatewayID, 100, DX80Micro.LCD, values, ct, true);
			progress?.Report(1);
			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			if (written)
			{
				CommsBuffer.Add("Changed gateway server ID to " + NewID.ToString());
			}
			else
			{
				CommsBuffer.Add("Failed change gateway server ID");
			}
			return written;
		}

		/// <summary>
		/// Returns gateway LCD parameter 33 as read through the extended-control handshake, or -1
		/// if the read fails.
		/// </summary>
		public int ReadBaudRate(CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null)
		{
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			CommsBuffer.Add("Read gateway baude rate");
			progress?.Report(1);
			ushort? x = ExtendedIORead(0, ExtendedControlCodes.ReadGatewayLCDParameter, 33, GatewayID, false, ct, progress);
			_commsInterface.PersistentComms = persistentCommsPreviousValue;
			return (x != null) ? x ?? -1 : -1;
		}

		/// <summary>
		/// newBaud is an EEPROM code, a key of DX80EEPROMtoBaudRate, not a bit rate. The code is
		/// written to LCD block 1, column 1, the local serial port is switched to the new rate, and
		/// the stored byte is read back over the new rate. Success needs byte 7 of the status reply
		/// to equal the code; otherwise the port goes back to its old rate. Example: newBaud 2 sets
		/// the port to 19200 and expects 2 in byte 7.
		/// </summary>
		public bool WriteBaudRate(byte newBaud, CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null)
		{
			bool writtenAndVerified = false;
			if (DX80EEPROMtoBaudRate.ContainsKey(newBaud))
			{
				CommsBuffer.Add("Changing gateway baud rate to " + DX80EEPROMtoBaudRate[newBaud].ToString() + "bps");
				List<byte> values = new List<byte> {
					1,
					1,
					newBaud
				};
				progress?.Report(2);
				// No reply is expected for this write, so it succeeds on transmission alone; the
				// check that counts is the read-back further down.
				writtenAndVerified = SystemControlWriteEEPROM(GatewayID, 100, DX80Micro.LCD, values, ct, false);

				if (writtenAndVerified)
				{
					uint oldBaud = 0;
					// Only a serial link has a rate to change; other links skip both the switch
					// and the restore but still run the read-back.
					bool resetInterface = _commsInterface is ISerialMedia && _commsInterface.Connection == ConnectionType.Serial;
					if (resetInterface) //reset our serialport baudrate
					{
						oldBaud = (_commsInterface as ISerialMedia).BaudRate;
						(_commsInterface as ISerialMedia).BaudRate = DX80EEPROMtoBaudRate[newBaud];
					}
					progress?.Report(1);
					//confirm new communications at the new baud rate
					if (SystemControlReadEEPROM(GatewayID, 100, DX80Micro.LCD, new List<byte> { 1, 1 }, ct))
					{
						// SystemStatusQuery returns the raw reply bytes; as in
						// SystemControlReadEEPROMRange, byte 7 holds the EEPROM byte fetched by
						// the read request just sent.
						List<byte> response = SystemStatusQuery(ct, GatewayID);
						if (response.Count >= 8 && response[7] == newBaud)
						{
							//we have confirmed the comms works and the baud rate is changed
							writtenAndVerified = true;
						}
						else
						{
							//we failed to read 
							writtenAndVerified = false;
							if (resetInterface) //changing interface baud back to original
							{
								(_commsInterface as ISerialMedia).BaudRate = oldBaud;
							}
						}
					}
					else
					{
						//no answer at the new baud rate
						writtenAndVerified = false;
						if (resetInterface)
						{
							(_commsInterface as ISerialMedia).BaudRate = oldBaud;
						}
					}
					progress?.Report(1);
				}
				else
				{
					progress?.Report(1);
				}

				if (writtenAndVerified)
				{
					CommsBuffer.Add("Changed gateway baud rate to " + DX80EEPROMtoBaudRate[newBaud].ToString() + "bps");
				}
				else
				{
					CommsBuffer.Add("Failed change gateway baud rate");
				}
			}
			else
			{
				CommsBuffer.Add("Failed change gateway baud rate, invalid baud rate");
			}
			return writtenAndVerified;
		}

		/// <summary>
		/// Reads gateway LCD parameter 36 and decodes bits 4–5 of its low byte: 00 is None, 10 even
		/// parity, 11 multidrop, and 01 stays Unknown. Example: 0x25 &amp; 0x30 = 0x20 gives
		/// EvenParity. A failed read also gives Unknown.
		/// </summary>
		public ParityWrapper ReadParity(CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null)
		{
			ParityWrapper value = ParityWrapper.Unknown;
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			progress?.Report(1);
			CommsBuffer.Add("Read gateway parity");
			ushort? tempvalue = ExtendedIORead(0, ExtendedControlCodes.ReadGatewayLCDParameter, 36, GatewayID, false, ct, progress);
			_commsInterface.PersistentComms = persistentCommsPreviousValue;
			if (tempvalue != null)
			{
				// BitConverter follows the machine's byte order; on little-endian hardware element
				// 0 is the low byte.
				byte temp = BitConverter.GetBytes((ushort)tempvalue)[0];

				switch (temp & 0b00110000)
				{
					case 0:
						value = ParityWrapper.None;
						break;
					case 0b00100000:
						value = ParityWrapper.EvenParity;
						break;
					case 0b00110000:
						value = ParityWrapper.MultiDrop;
						break;
					default:
						break;
				}

			}
			return value;
		}

		/// <summary>
		/// Read-modify-write of LCD parameter 36: the current byte is read, bits 4–5 are replaced
		/// while the other bits are kept, and the result is written to LCD block 1, column 5
		/// without waiting for a reply. The local serial port then switches to the new parity and
		/// the byte is read back; if it does not match, the port's old parity is restored.
		/// Unsupported ParityWrapper values are logged and return false.
		/// </summary>
		public bool WriteParity(ParityWrapper newParity, CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null)
		{
			bool writtenAndVerified = false;
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			switch (newParity)
			{
				case ParityWrapper.None:
				case ParityWrapper.EvenParity:
				case ParityWrapper.MultiDrop:
					CommsBuffer.Add("Changing gateway parity " + newParity.ToString("g"));

					if (!_commsInterface.PersistentComms)
						_commsInterface.PersistentComms = true;

					progress?.Report(3);
					ushort? x = ExtendedIORead(0, ExtendedControlCodes.ReadGatewayLCDParameter, 36, GatewayID, false, ct, progress);
					_commsInterface.PersistentComms = persistentCommsPreviousValue;
					if (x != null)
					{
						byte parity = 0;
						switch (newParity)
						{
							case ParityWrapper.None:
								parity = 0;
								break;
							case ParityWrapper.EvenParity:
								parity = 32;
								break;
							case ParityWrapper.MultiDrop:
								parity = 48;
								break;
							default:
								break;
						}

						byte b = BitConverter.GetBytes((ushort)x)[0];
						// Example: a current byte of 0x15 with even parity gives 0x15 & 0xCF =
						// 0x05, then 0x05 | 0x20 = 0x25.
						byte mask = 0b11001111;
						b &= mask;
						b |= (byte)parity;

						writtenAndVerified = SystemControlWriteEEPROM(GatewayID, 100, DX80Micro.LCD, new List<byte> {
							1,
							5,
							(byte)b
						}, ct, false);
						if (writtenAndVerified)
						{
							progress?.Report(1);
							bool resetInterface = _commsInterface is ISerialMedia && _commsInterface.Connection == ConnectionType.Serial;
							// oldParity starts as newParity, so a non-serial link has nothing
							// different to restore.
							ParityWrapper oldParity = newParity;
							if (resetInterface) //reset our serialport parity
							{
								oldParity = (_commsInterface as ISerialMedia).Parity;
								(_commsInterface as ISerialMedia).Parity = newParity;
							}
							if (SystemControlReadEEPROM(GatewayID, 100, DX80Micro.LCD, new List<byte> { 1, 5 }, ct))
							{
								List<byte> response = SystemStatusQuery(ct, GatewayID);
								if (response.Count >= 8 && response[7] == (byte)b) //confirm new communications at the new parity
								{
									//we have confirmed the comms works and the parity is changed
									writtenAndVerified = true;
								}
								else
								{
									writtenAndVerified = false;
									if (resetInterface)
									{
										(_commsInterface as ISerialMedia).Parity = oldParity;
									}
								}
							}
							else
							{
								//no answer at the new parity
								writtenAndVerified = false;
								if (resetInterface)
								{
									(_commsInterface as ISerialMedia).Parity = oldParity;
								}
							}
							progress?.Report(1);
						}
						else { progress?.Report(2); }
					}
					break;
				default:
					CommsBuffer.Add("Unsupported parity " + newParity.ToString("g"));
					break;

			}


			if (writtenAndVerified)
			{
				CommsBuffer.Add("Changed gateway parity to " + newParity.ToString("g"));
			}
			else
			{
				CommsBuffer.Add("Failed change gateway parity");
			}


			return writtenAndVerified;
		}

		/// <summary>
		/// Reads binding-code parameters 48, 47 and 46 in that order, stopping at the first
		/// failure, and joins their bytes as ASCII: 46's low then high byte, then 47, then 48.
		/// Example: 0x3231, 0x3433 and 0x3635 for 46, 47 and 48 give "123456" and so 123456.
		/// Returns null unless all three reads succeed and the text parses to a number from 0 to
		/// 999999.
		/// </summary>
		public int? ReadBindingCode(CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null)
		{
			int? value = null;
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			CommsBuffer.Add("Read extended network ID");

			ushort? tempX = null;
			ushort? tempY = null;

			progress?.Report(3);
			ushort? x = ExtendedIORead(0, ExtendedControlCodes.ReadBindingCode, 48, GatewayID, false, ct, progress);
			if (x != null)
			{
				tempY = ExtendedIORead(0, ExtendedControlCodes.ReadBindingCode, 47, GatewayID, false, ct, progress);
				if (tempY != null)
				{
					tempX = ExtendedIORead(0, ExtendedControlCodes.ReadBindingCode, 46, GatewayID, false, ct, progress);
				}
			}
			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			if (x != null && tempY != null && tempX != null)
			{
				byte[] bytesA = BitConverter.GetBytes((ushort)tempX);
				byte[] bytesB = BitConverter.GetBytes((ushort)tempY);
				byte[] bytesC = BitConverter.GetBytes((ushort)x);
				// Zero bytes are dropped before parsing, so a register holding a single character
				// plus a zero byte still contributes that character.
				string temp = new string(new byte[6] { bytesA[0], bytesA[1], bytesB[0], bytesB[1], bytesC[0], bytesC[1] }.Where(b => b != 0).Select(b => (char)b).ToArray());

				int tempInt = -1;
				// The 0–999999 range matches the codes WriteBindingCode accepts.
				if (Int32.TryParse(temp.Trim(), out tempInt) && tempInt >= 0 && tempInt <= 999999)
				{
					value = tempInt;
				}
			}

			return value;
		}

		/// <summary>
		/// Splits the zero-padded six-digit code into digit pairs: digits 1–2 go to parameter 46,
		/// 3–4 to 47 and 5–6 to 48, each pair packed as two ASCII bytes in a ushort, so 123456
		/// writes 0x3231, 0x3433 and 0x3635, the layout ReadBindingCode decodes. Codes outside
		/// 0–999999 are rejected without traffic.
		/// </summary>
		public bool WriteBindingCode(int newCode, CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null)
		{
			bool writtenValue = false;
			if (newCode >= 0 && newCode <= 999999)
			{
				bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
				if (!_commsInterface.PersistentComms)
					_commsInterface.PersistentComms = true;

				// D6 pads with zeros, so 42 becomes "000042" and all three pairs exist.
				string code = newCode.ToString("D6");
				char[] network1 = code.Take(2).ToArray();
				char[] network2 = code.Skip(2).Take(2).ToArray();
				char[] groupID = code.Skip(4).Take(2).ToArray();

				ushort nullCode = 12593; //0x3131 "11"
				ushort unknownCode = 14649; //0x3939 "99"

				CommsBuffer.Add("Write extended network ID");

				UInt16 networkID1 = BitConverter.ToUInt16(new byte[2] { (byte)network1[0], (byte)network1[1] }, 0);
				UInt16 networkID2 = BitConverter.ToUInt16(new byte[2] { (byte)network2[0], (byte)network2[1] }, 0);
				UInt16 networkIDGroup = BitConverter.ToUInt16(new byte[2] { (byte)groupID[0], (byte)groupID[1] }, 0);

				progress?.Report(9);
				// All three parameters are written first with "11", then with "99", then with the
				// real values, always in the order 48, 47, 46. Each stage runs only if the
				// previous one fully succeeded, and each && chain stops at its first failed write.
				bool nullWritten = ExtendedIOWrite(0, nullCode, ExtendedControlCodes.WriteBindingCode, 48, GatewayID, false, false, ct, progress) &&
										ExtendedIOWrite(0, nullCode, ExtendedControlCodes.WriteBindingCode, 47, GatewayID, false, false, ct, progress) &&
										ExtendedIOWrite(0, nullCode, ExtendedControlCodes.WriteBindingCode, 46, GatewayID, false, false, ct, progress);

				bool unknownWritten = nullWritten &&
				(ExtendedIOWrite(0, unknownCode, ExtendedControlCodes.WriteBindingCode, 48, GatewayID, false, false, ct, progress) &&
						ExtendedIOWrite(0, unknownCode, ExtendedControlCodes.WriteBindingCode, 47, GatewayID, false, false, ct, progress) &&
						ExtendedIOWrite(0, unknownCode, ExtendedControlCodes.WriteBindingCode, 46, GatewayID, false, false, ct, progress));

				writtenValue = nullWritten && unknownWritten &&
						(ExtendedIOWrite(0, networkIDGroup, ExtendedControlCodes.WriteBindingCode, 48, GatewayID, false, false, ct, progress) &&
						ExtendedIOWrite(0, networkID2, ExtendedControlCodes.WriteBindingCode, 47, GatewayID, false, false, ct, progress) &&
						ExtendedIOWrite(0, networkID1, ExtendedControlCodes.WriteBindingCode, 46, GatewayID, false, false, ct, progress));

				_commsInterface.PersistentComms = persistentCommsPreviousValue;
			}
			else
			{
				CommsBuffer.Add("Fail binding code out of range");
			}

			return writtenValue;
		}

		/// <summary>
		/// Writes 0x0700, 7 in the high byte and 0 in the low byte, to register 15, which is the
		/// gateway's control register in the extended-control handshake, after waiting out the
		/// system-control hold. Returns false if cancelled before the write.
		/// </summary>
		public bool ClearIOLinks(CancellationToken? ct = null, byte GatewayID = 1)
		{
			int controlReg = 15;
			List<ushort> values = new List<ushort>();
			Handle4142Delay(ct);

			values.Add(Convert.ToUInt16(0b00000111 << 8));

			if (!(ct?.IsCancellationRequested ?? false))
				return Modbus_WriteRegisters(GatewayID, controlReg, values, ct);

			return false;
		}

		/// <summary>
		/// Selects the progress total in CalculateNumberOfIOLinkLOperations: 8 for one radio, 384
		/// for all 48.
		/// </summary>
		private enum IOLinkOperationsToCalculate
		{
			SingleDevice,
			All
		}

		/// <summary>
		/// Reads link slots 1–8 of one radio, or of radios 0–47 when deviceID is -1, and returns an
		/// IOLink for each slot that answered. Radio 0 is sent as 100 and recorded as the gateway.
		/// Within one radio, the first slot without a valid reply ends that radio's slots and the
		/// loop moves on to the next radio.
		/// </summary>
		public List<IOLink> ReadIOLinkData(CancellationToken? ct = null, int deviceID = -1, byte GatewayID = 1, IProgress<int> progress = null)
		{
			List<IOLink> readLinks = new List<IOLink>();
			List<ISynchronousComms> commsList = new List<ISynchronousComms>();
			List<byte> payload = new List<byte>(2);
			payload.Add(0x00);
			payload.Add(0x00);
			bool commsResult = false;
			int ioPoint = 0;
			int radioID = 0;

			// The loop runs i from radioID up to but not including ioPoint: -1 gives 0–47, 0 or
			// 100 gives only 100, and node 5 gives only 5.
			if (deviceID == -1)
			{
				ioPoint = 48;
				radioID = 0;
				if (progress != null)
					progress.Report(CalculateNumberOfIOLinkLOperations(IOLinkOperationsToCalculate.All));
			}
			else if (deviceID == 0 || deviceID == 100)
			{
				radioID = 100;
				ioPoint = 101;
				if (progress != null)
					progress.Report(CalculateNumberOfIOLinkLOperations(IOLinkOperationsToCalculate.SingleDevice));
			}
			else
			{
				radioID = deviceID;
				ioPoint = radioID + 1;
				if (progress != null)
					progress.Report(CalculateNumberOfIOLinkLOperations(IOLinkOperationsToCalculate.SingleDevice));
			}

			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			for (int i = radioID; i < ioPoint; i++)
			{
				if (ct?.IsCancellationRequested ?? false)
					break;
				CommsBuffer.Add($"Reading link data from radio {i}");
				for (int j = 1; j < 9; j++)
				{
					if (ct?.IsCancellationRequested ?? false)
						break;
					// A new message is built for each slot, but the same payload list object is
					// reused; commsList is cleared after each exchange so commsList[0] is always
					// this slot's reply.
					DX80ModbusMessage commsMessage = new DX80ModbusMessage(false);
					commsMessage.Address = GatewayID;
					commsMessage.TXCommandEnum = DX80ModbusMessage.Command.ReadLinkData;
					if (i != 0)
						payload[0] = Convert.ToByte(i);
					else
						payload[0] = (byte)100;
					payload[1] = Convert.ToByte(j);
					commsMessage.TXPayload = payload;
					commsList.Add(commsMessage);
					_commsInterface.SynchronousTXRX(commsList, ct);
					// A reply shorter than 8 bytes counts as no answer. Byte 4 becomes the
					// destination device and byte 5 the destination point, and a zero in byte 5
					// records no destination.
					if (commsList[0].RXStatus == Errors.Success && commsList[0].RXMessage != null && commsList[0].RXMessage.Length >= 8)
					{
						if (progress != null)
							progress.Report(1);
						commsResult = true;
						IOLink temp = new IOLink();
						if (i != 0)
							temp.SourceDevice = (LinkedRadio)i;
						else
							temp.SourceDevice = LinkedRadio.gateway;
						temp.SourceIOPoint = j;
						if (commsList[0].RXMessageBin[5] != 0)
						{
							temp.DestinationIOPoint = Convert.ToInt32(commsList[0].RXMessageBin[5]);
							temp.DestinationDeviceInt = commsList[0].RXMessageBin[4];
						}
						else
							temp.DestinationDevice = LinkedRadio.None;
						// Links just read are not marked for writing.
						temp.WriteIOLink = false;
						readLinks.Add(temp);
					}
					commsList.Clear();
					// commsResult is reset after each good slot, so the next slot has to succeed
					// on its own.
					if (!commsResult)
						break;
					commsResult = false;
				}
			}

			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return readLinks;
		}

		/// <summary>
		/// Sends one WriteLinkData message per selected link, in list order, with source radio,
		/// source point, destination radio and destination point as the four payload bytes. A
		/// successful write clears the link's flag; the first failure or cancellation stops the
		/// loop and returns false, and a list with nothing to write returns true. The list must not
		/// be empty, because its first element is read before the loop.
		/// </summary>
		public bool WriteIOLinkData(List<IOLink> linksToWrite, CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null, bool MinimizeTraffic = true)
		{
			bool commsResult = true;
			List<ISynchronousComms> commsList = new List<ISynchronousComms>();
			List<byte> payload = new List<byte>(4);
			payload.Add(0x00);
			payload.Add(0x00);
			payload.Add(0x00);
			payload.Add(0x00);
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			int startRadio = (int)linksToWrite.First().SourceDevice;
			if (progress != null)
				progress.Report(linksToWrite.Count);
			foreach (IOLink link in linksToWrite)
			{
				if (ct?.IsCancellationRequested ?? false)
				{
					commsResult = false;
					break;
				}
				// With MinimizeTraffic false this is true ^ false, so every link is written; with
				// it true it is false ^ flag, so only flagged links are written.
				if ((!MinimizeTraffic) ^ (MinimizeTraffic && link.WriteIOLink))
				{
					if (startRadio != (int)link.SourceDevice)
						startRadio = (int)link.SourceDevice;
					CommsBuffer.Add($"Writing link data for radio {startRadio}");
					DX80ModbusMessage commsMessage = new DX80ModbusMessage(false);
					commsMessage.Address = GatewayID;
					commsMessage.TXCommandEnum = DX80ModbusMessage.Command.WriteLinkData;
					payload[0] = Convert.ToByte(link.SourceDevice);
					payload[1] = Convert.ToByte(link.SourceIOPoint);
					payload[2] = Convert.ToByte(link.DestinationDeviceInt);
					payload[3] = Convert.ToByte(link.DestinationIOPointInt);
					commsMessage.TXPayload = payload;
					commsList.Add(commsMessage);
					commsResult = false;
					_commsInterface.SynchronousTXRX(commsList, ct);
					if (commsList[0].RXStatus == Errors.Success)
					{
						if (progress != null)
							progress.Report(1);
						// The flag is cleared only after an acknowledged write, so a link whose
						// write failed stays marked for the next call.
						link.WriteIOLink = false;
						commsResult = true;
						commsList.Clear();
					}
					if (!commsResult)
						break;
				}
				else
				{
					if (progress != null)
						progress.Report(1);
				}
			}

			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return commsResult;
		}

		/// <summary>
		/// Reads qty holding registers starting at register number start from slave slid, split
		/// into messages of at most MaxRegsPerOp registers that all go out in one SynchronousTXRX
		/// call. Example: qty 100 with MaxRegsPerOp 40 gives messages at offsets 0, 40 and 80 for
		/// 40, 40 and 20 registers. If any message fails, or the range is invalid, the result is
		/// empty.
		/// </summary>
		public List<ushort> Modbus_ReadRegisters(CancellationToken? ct = null, int slid = 1, int start = 1, int qty = 1, bool extendedcontrol = false, ushort ack = 0, int? timeout = null)
		{
			List<ISynchronousComms> commsList = new List<ISynchronousComms>();
			List<ushort> regs = new List<ushort>();
			// Callers pass 1-based register numbers; subtracting 1 gives the address put on the
			// wire, so status register 7 is address 6.
			start -= 1;


			// Slave must be 1–255, the address 0–65535 and start plus qty within 65535; register
			// number 0 becomes address -1 and is rejected.
			if (1 <= slid && slid <= 255 && 0 <= start && start <= ushort.MaxValue && ((start + qty) <= ushort.MaxValue))
			{
				int regStart = 0;

				// Each pass takes the smaller of the remaining qty and MaxRegsPerOp, so the loop
				// ends when qty reaches zero.
				while (qty != 0)
				{
					int count = 0;
					if (qty > MaxRegsPerOp)
						count = MaxRegsPerOp;
					else
						count = qty;

					DX80ModbusMessage msg = new DX80ModbusMessage(extendedcontrol);
					msg.Address = slid;
					msg.TXRegisterCount = count;
					msg.TXStartRegister = start + regStart;
					msg.ExpectsResponse = true;
					msg.TXCommandEnum = DX80ModbusMessage.Command.ReadHoldingRegisters;
					msg.TXPayload16Bit = new List<ushort>() { Convert.ToUInt16(start + regStart), Convert.ToUInt16(count) };
					qty -= count;
					regStart += count;
					msg.MessageFormat = PacketFormat.Binary;
					// In extended-control mode the message carries the caller's acknowledgement
					// value, which callers set to the command word they wrote to the control
					// register.
					if (extendedcontrol)
						msg.ExtendedControlAck = ack;
					commsList.Add(msg);
				}

				// A caller-supplied timeout is multiplied by 1000 and applied to the link for this
				// exchange only; the saved value is put back after the exchange.
				int curTO = _commsInterface.Timeout;
				if (timeout != null)
					_commsInterface.Timeout = timeout.GetValueOrDefault() * 1000;
				_commsInterface.SynchronousTXRX(commsList, ct);
				if (commsList != null && commsList.Cast<ISynchronousComms>().Where(x => x.RXStatus != Errors.Success || x.TXStatus != Errors.Success).Count() == 0)
				{
					// The parse follows the Modbus RTU reply layout: address, function and
					// byte-count bytes, then big-endian register pairs, then a two-byte CRC, so
					// data starts at index 3 and stops before the last two bytes. Example: bytes
					// 01 03 04 00 0A 01 02 plus CRC give 0x000A and 0x0102.
					int skip = 3;
					foreach (ISynchronousComms comms in commsList)
					{
						for (int i = skip; i < comms.RXMessageBin.Count - 2; i += 2)
						{
							// Extended-control messages contribute their parsed
							// ExtendedControlReadData value instead of raw byte pairs; callers in
							// this class use only the count or the first element.
							if (!(comms as DX80ModbusMessage).IsDX80ExtendedControlMessage)
								regs.Add((ushort)(comms.RXMessageBin[i] << 8 | comms.RXMessageBin[i + 1]));
							else if ((comms as DX80ModbusMessage).ExtendedControlReadData != null)
								regs.Add((comms as DX80ModbusMessage).ExtendedControlReadData ?? 0);
						}
					}
				}
				_commsInterface.Timeout = curTO;
			}
			return regs;
		}

		/// <summary>
		/// Writes values to consecutive registers from register number start on slave slid, in
		/// WriteMultipleRegisters messages of at most MaxRegsPerOp values each, all sent in one
		/// exchange. Each payload holds the 0-based start, the register count, the byte count and
		/// the values. Success requires the first message to be sent and answered with an 8-byte
		/// reply, the length of a Modbus RTU write-multiple response.
		/// </summary>
		public bool Modbus_WriteRegisters(int slid, int start, List<ushort> values, CancellationToken? ct = null, int? timeout = null)
		{
			List<ISynchronousComms> commsList = new List<ISynchronousComms>();
			bool valueReturned = false;
			start -= 1;

			if (1 <= slid && slid <= 255 && 0 <= start && start <= ushort.MaxValue && ((start + values.Count) <= ushort.MaxValue))
			{
				int regStart = 0;

				// regStart advances by the chunk actually taken, so 90 values with MaxRegsPerOp 40
				// go out as 40, 40 and 10 values at offsets 0, 40 and 80. An empty list sends
				// nothing and returns false.
				while (values.Count != regStart)
				{
					int count = values.Count;
					if (values.Count > MaxRegsPerOp)
						count = MaxRegsPerOp;

					DX80ModbusMessage msg = new DX80ModbusMessage(false);
					msg.Address = slid;
					msg.TXRegisterCount = count;
					msg.TXStartRegister = start + regStart;
					msg.ExpectsResponse = true;
					msg.TXCommandEnum = DX80ModbusMessage.Command.WriteMultipleRegisters;
					List<ushort> chunk = values.Skip(regStart).Take(count).ToList();
					List<ushort> payload = new List<ushort>() { Convert.ToUInt16(start + regStart), Convert.ToUInt16(chunk.Count), Convert.ToByte(chunk.Count * 2) };
					payload.AddRange(chunk);
					regStart += chunk.Count();
					msg.TXPayload16Bit = payload;
					msg.TXPayload.RemoveAt(4);
					commsList.Add(msg);
				}

				int curTO = _commsInterface.Timeout;
				if (timeout != null)
					_commsInterface.Timeout = timeout.GetValueOrDefault() * 1000;
				_commsInterface.SynchronousTXRX(commsList, ct);
				if (commsList != null && commsList.Count >= 1 && commsList[0].TXStatus == Errors.Success && commsList[0].RXStatus == Errors.Success && commsList[0].RXMessageBin.Count == 8)
				{
					valueReturned = true;
				}

				_commsInterface.Timeout = curTO;
			}
			return valueReturned;
		}

		/// <summary>
		/// Asks one radio, 1–47 or 100 (0 is not accepted here), to read one EEPROM byte; the
		/// payload must be exactly {block, column}. The reply only confirms the command, and the
		/// byte itself is fetched afterwards with SystemStatusQuery, as
		/// SystemControlReadEEPROMRange does.
		/// </summary>
		public bool SystemControlReadEEPROM(byte GatewayID, byte deviceID, DX80Micro micro, List<byte> payload, CancellationToken? ct = null)
		{
			SystemControlReadSubcommand command = SystemControlReadSubcommand.ReadEEPROM;
			bool successfulComm = false;
			List<ISynchronousComms> commsList = new List<ISynchronousComms>();
			DX80ModbusMessage commsMessage = new DX80ModbusMessage(false);
			commsMessage.Address = GatewayID;


			if (commsMessage.Address == GatewayID && (deviceID == 100 || (1 <= deviceID && deviceID <= 47)))
			{
				if (payload.Count == 2)
				{
					commsMessage.TXCommandEnum = DX80ModbusMessage.Command.DX80SystemConfiguration;

					// Frame data: target radio, ReadEEPROM subcommand, micro, then the block and
					// column from the payload.
					List<byte> data = new List<byte>()
					{
						deviceID,
						Convert.ToByte(command),
						Convert.ToByte(micro),
					};

					data.AddRange(payload);

					commsMessage.TXPayload = data;
					commsList.Add(commsMessage);
					_commsInterface.SynchronousTXRX(commsList, ct);
					if (commsList[0].RXStatus == Errors.Success && commsList[0].RXMessage != null)
					{
						successfulComm = true;
					}
				}
			}

			// Runs even when the arguments were rejected, so every call restarts the ten-second
			// hold.
			ProceedWithIOOperation = false;
			return successfulComm;
		}

		/// <summary>
		/// Reads columns columnStart through columnEnd, inclusive, of one EEPROM block, one byte
		/// per request, into ReadBack. For each column it makes up to Retries attempts: a read
		/// request, then a status query whose reply must be at least 10 bytes with byte 3 non-zero
		/// and bytes 5 and 6 echoing block and column, byte 7 being the data. A column that never
		/// matches ends the read with false, leaving the bytes gathered so far in ReadBack.
		/// </summary>
		private bool SystemControlReadEEPROMRange(byte GatewayID, byte deviceID, DX80Micro micro, byte block, byte columnStart, byte columnEnd, out List<byte> ReadBack, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			bool retVal = false;

			bool paramsValid = false;
			switch (micro)
			{
				case DX80Micro.RF:
					{
						// RF blocks are 0–0x3D or 0xFC, LCD blocks 0–0x3F or 0xFC; columns lie in
						// 0–0x1F with start strictly below end, so a single-byte read is not
						// accepted.
						paramsValid =
							(0 <= block && block <= 0x3D || block == 0xFC) &&
							columnStart < columnEnd &&
							0 <= columnStart && columnStart <= 0x1E &&
							1 <= columnEnd && columnEnd <= 0x1F;
					}
					break;
				case DX80Micro.LCD:
					{
						paramsValid =
							((0 <= block && block <= 0x3F) || block == 0xFC) &&
							columnStart < columnEnd &&
							0 <= columnStart && columnStart <= 0x1E &&
							1 <= columnEnd && columnEnd <= 0x1F;
					}
					break;
				default:
					paramsValid = false;
					break;
			}
			// ID 0 is mapped to 100 here, so callers may pass either for the gateway.
			byte deviceIDeeprom = deviceID;
			if (deviceID == 0)
				deviceIDeeprom = 100;

			ReadBack = new List<byte>();
			if (paramsValid && ((1 <= deviceIDeeprom && deviceIDeeprom <= 47) || deviceIDeeprom == 100))
			{
				List<byte> rawCode = new List<byte>(2) { block, 0x00 };
				retVal = true;
				List<byte> deviceData;
				// Retries is read once here, so a caller that lowers it beforehand, such as
				// ReadModelNumber, caps the attempts per byte.
				int retryCount = _commsInterface.Retries;
				bool success = false;
				// A byte loop variable cannot overflow here because columnEnd is at most 0x1F.
				for (byte i = columnStart; i < columnEnd + 1; i++)
				{
					rawCode[1] = i;
					success = false;
					for (int j = 0; j < retryCount; j++)
					{
						// Cancellation returns false at once; the hold stopwatch was already
						// restarted by any read request sent before.
						if (ct?.IsCancellationRequested ?? false)
							return false;
						if (SystemControlReadEEPROM(GatewayID, deviceIDeeprom, micro, rawCode, ct))
						{
							deviceData = SystemStatusQuery(ct, GatewayID);
							if (deviceData != null && deviceData.Count >= 10 && (deviceData[3] != 0 && deviceData[5] == rawCode[0] && deviceData[6] == rawCode[1]))
							{
								ReadBack.Add(deviceData[7]);
								if (progress != null)
									progress.Report(1);
								deviceData = null;
								success = true;
								break;
							}
						}
					}
					if (!success)
					{
						retVal = false;
						break;
					}
				}
			}

			ProceedWithIOOperation = false;
			return retVal;
		}

		/// <summary>
		/// Sends one WriteEEPROM system-control command to radio 1–47 or 100; the payload follows
		/// radio, subcommand and micro and is {block, column, byte} for the single-byte writes in
		/// this class. With expectsresponse the reply must arrive; without it, transmission alone
		/// counts, which WriteBaudRate and WriteParity use. The hold stopwatch restarts on every
		/// call.
		/// </summary>
		public bool SystemControlWriteEEPROM(byte GatewayID, byte deviceID, DX80Micro micro, List<byte> payload, CancellationToken? ct = null, bool expectsresponse = true)
		{
			bool successfulComm = false;
			List<ISynchronousComms> commsList = new List<ISynchronousComms>();
			DX80ModbusMessage commsMessage = new DX80ModbusMessage(false);
			commsMessage.Address = GatewayID;
			commsMessage.ExpectsResponse = expectsresponse;

			if (commsMessage.Address == GatewayID && (deviceID == 100 || (1 <= deviceID && deviceID <= 47)))
			{
				commsMessage.TXCommandEnum = DX80ModbusMessage.Command.DX80SystemControl;

				List<byte> data = new List<byte>()
				{
					deviceID,
					Convert.ToByte(SystemControlWriteSubcommand.WriteEEPROM),
					Convert.ToByte(micro),
				};

				data.AddRange(payload);

				commsMessage.TXPayload = data;
				commsList.Add(commsMessage);
				_commsInterface.SynchronousTXRX(commsList, ct);
				if (expectsresponse && commsList[0].RXStatus == Errors.Success && commsList[0].RXMessage != null)
				{
					successfulComm = true;
				}
				else if (!expectsresponse && commsList[0].TXStatus == Errors.Success)
				{
					successfulComm = true;
				}
			}

			ProceedWithIOOperation = false;
			return successfulComm;
		}

		/// <summary>
		/// Writes bytesToWrite into consecutive columns of one block from columnStart on, skipping
		/// null entries so those columns keep their current contents. Each byte is written and,
		/// with readBackVerify, read back and compared; a failed write, read or mismatch retries
		/// the same byte, and after Retries failures in a row the method stops with false. ID 0 and
		/// 100 both address the gateway as 100.
		/// </summary>
		private bool SystemControlWriteEEPROMRange(byte GatewayID, byte deviceID, DX80Micro micro, byte block, byte columnStart, List<byte?> bytesToWrite, bool readBackVerify = true, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			bool retVal = false;

			// Example: 18 bytes from column 0 end at column 17, and 31 bytes end at 0x1E. A single
			// entry makes start equal end, which the checks below reject.
			byte columnEnd = Convert.ToByte(columnStart + bytesToWrite.Count() - 1);
			bool paramsValid = false;
			switch (micro)
			{
				case DX80Micro.RF:
					{
						paramsValid =
							(0 <= block && block <= 0x3D || block == 0xFC) &&
							columnStart < columnEnd &&
							0 <= columnStart && columnStart <= 0x1E &&
							1 <= columnEnd && columnEnd <= 0x1F;
					}
					break;
				case DX80Micro.LCD:
					{
						paramsValid =
							((0 <= block && block <= 0x3F) || block == 0xFC) &&
							columnStart < columnEnd &&
							0 <= columnStart && columnStart <= 0x1E &&
							1 <= columnEnd && columnEnd <= 0x1F;
					}
					break;
				default:
					paramsValid = false;
					break;
			}

			byte deviceIDeeprom = 0;
			// 0 and 100 become 100 and 1–47 stay as they are; any other ID leaves 0, which fails
			// the check below.
			if (deviceID == 0 || deviceID == 100)
			{
				deviceIDeeprom = 100;
			}
			else if (1 <= deviceID && deviceID <= 47)
			{
				deviceIDeeprom = deviceID;
			}

			if (1 <= GatewayID && GatewayID <= 255 && deviceIDeeprom != 0 && paramsValid)
			{
				int retryCount = 0;
				retVal = true;
				// A failure raises retryCount, and the next pass undoes the i++ with i--, so the
				// same index is tried again; the || retryCount != 0 term keeps the loop alive to
				// retry the last byte. Example: byte 3 fails once, i becomes 4, then goes back to
				// 3.
				for (int i = 0; i < bytesToWrite.Count() || retryCount != 0; i++)
				{
					if (retryCount != 0)
						i--;
					// Null entries send nothing and reset retryCount.
					if (bytesToWrite[i] != null)
					{
						List<byte> rawCode = new List<byte>() { block, Convert.ToByte(columnStart + i), (byte)bytesToWrite[i] };
						if (ct?.IsCancellationRequested ?? false)
						{
							retVal = false;
							break;
						}
						if (SystemControlWriteEEPROM(GatewayID, deviceIDeeprom, micro, rawCode, ct))
						{
							if (readBackVerify)
							{
								if (ct?.IsCancellationRequested ?? false)
								{
									retVal = false;
									break;
								}
								// The read-back uses the same block and column, the first two
								// bytes of the write payload.
								if (SystemControlReadEEPROM(GatewayID, deviceIDeeprom, micro, rawCode.Take(2).ToList<byte>(), ct))
								{
									List<byte> deviceData = SystemStatusQuery(ct, GatewayID);
									// A match needs the echoed block and column and a data byte
									// equal to the value written.
									if (deviceData != null && deviceData.Count >= 10 && (deviceData[5] == rawCode[0] && deviceData[6] == rawCode[1]) && bytesToWrite[i] == deviceData[7])
									{
										deviceData = null;
										if (progress != null)
											progress.Report(1);
										retryCount = 0;
									}
									else
										retryCount++;
								}
								else
									retryCount++;
							}
							else
							{
								if (progress != null)
									progress.Report(1);
								retryCount = 0;
							}
						}
						else
							retryCount++;
					}
					else
						retryCount = 0;
					// Compared with the link's current Retries, so the default of 10 allows ten
					// failures in a row on one byte before giving up.
					if (retryCount == _commsInterface.Retries)
					{
						retVal = false;
						break;
					}
				}
			}

			ProceedWithIOOperation = false;
			return retVal;
		}

		/// <summary>
		/// Sends the system-status command with payload byte 100 to GatewayID and returns the whole
		/// raw reply, or an empty list on failure. The EEPROM paths read it as the answer to the
		/// read request sent just before: bytes 5 and 6 echo block and column and byte 7 holds the
		/// data.
		/// </summary>
		public List<byte> SystemStatusQuery(CancellationToken? ct = null, byte GatewayID = 1)
		{
			List<byte> regs = new List<byte>();
			List<ISynchronousComms> commsList = new List<ISynchronousComms>();
			DX80ModbusMessage commsMessage = new DX80ModbusMessage(false);
			commsMessage.Address = GatewayID;

			if (commsMessage.Address == GatewayID)
			{
				commsMessage.TXCommandEnum = DX80ModbusMessage.Command.DX80SystemStatus;
				commsMessage.TXPayload.Add((byte)100);
				commsList.Add(commsMessage);
				_commsInterface.SynchronousTXRX(commsList, ct);
				if (commsList[0].RXStatus == Errors.Success && commsList[0].RXMessageBin != null)
				{
					regs.AddRange(commsList[0].RXMessageBin);
				}
			}
			return regs;
		}

		/// <summary>
		/// Maps a radio to its register pair: radio N uses control register N × 16 + 15 and status
		/// register N × 16 + 7, and 100 uses 15 and 7, the same as 0. Example: radio 5 gives 95 and
		/// 87. IDs outside 0–47 and 100 return null without traffic.
		/// </summary>
		public ushort? ExtendedIORead(int radioID, ExtendedControlCodes code, byte param, byte GatewayID = 1, bool ignore4142delay = false, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			ushort? value = null;
			if (radioID == 100 || (0 <= radioID && radioID <= 47))
			{
				int controlReg = 0;
				int statusReg = 0;
				if (radioID == 100)
				{
					controlReg = 15;
					statusReg = 7;
				}
				else
				{
					controlReg = (radioID * 16) + 15;
					statusReg = (radioID * 16) + 7;
				}
				value = ExtendedIORead(controlReg, statusReg, code, param, GatewayID, ignore4142delay, ct, progress);
			}
			return value;
		}

		/// <summary>
		/// Extended-control read: writes the command word, code in the high byte and param in the
		/// low byte, to controlreg, then polls statusreg in extended-control mode with that word as
		/// acknowledgement and returns the first value received. There are up to three write
		/// attempts, each followed by up to ten polls. Unless ignore4142delay is set it first waits
		/// out the system-control hold. Null means no answer or cancellation.
		/// </summary>
		public ushort? ExtendedIORead(int controlreg, int statusreg, ExtendedControlCodes code, byte param, byte GatewayID = 1, bool ignore4142delay = false, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			ushort? value = null;
			List<ushort> reg = null;
			List<ushort> data = new List<ushort>() { 0 };

			if (!ignore4142delay)
			{
				Handle4142Delay(ct);
			}

			// Retries is 2 for the writes and 1 for the polls, and goes back to the caller's value
			// before returning.
			int defaultCommsRetry = _commsInterface.Retries;
			_commsInterface.Retries = 2;
			for (int i = 0; i < 3; i++)
			{
				// Example: code 0xA3 with param 2 gives the command word 0xA302.
				data[0] = Convert.ToUInt16(((byte)code << 8) | param);

				if (ct?.IsCancellationRequested ?? false)
					break;
				if (Modbus_WriteRegisters(GatewayID, controlreg, data, ct))
				{
					_commsInterface.Retries = 1;
					for (int j = 0; j < 10; j++)
					{
						if (ct?.IsCancellationRequested ?? false)
							break;
						// Each poll carries the command word just written as its acknowledgement
						// value.
						reg = Modbus_ReadRegisters(ct, GatewayID, statusreg, 10, true, data[0]);
						if (reg != null && reg.Count >= 1)
						{
							value = reg[0];
							progress?.Report(1);
							break;
						}
						else
						{
							// The back-off grows linearly: with LineSilence 55 the waits are 55,
							// 110 up to 550 ms, at most 3025 ms per write attempt.
							int ms = (j + 1) * _commsInterface.LineSilence;
							if (ct != null)
							{
								if (ct?.WaitHandle.WaitOne(ms, false) ?? false)
									CommsBuffer.Add("Action cancelled, sleep terminated");
							}
							else
							{
								Thread.Sleep(ms);
							}
						}
					}
					// Back to 2 before a possible next write attempt.
					_commsInterface.Retries = 2;
					if (value != null)
						break;
				}
				if (ct?.IsCancellationRequested ?? false)
					break;
			}
			_commsInterface.Retries = defaultCommsRetry;
			return value;
		}

		/// <summary>
		/// Maps a radio to status, control and data registers N × 16 + 7, N × 16 + 15 and N × 16 +
		/// 16, with 100 using 7, 15 and 16 like 0, and passes them in that order to the register
		/// overload. Example: radio 2 gives 39, 47 and 48.
		/// </summary>
		public bool ExtendedIOWrite(int radioID, ushort value, ExtendedControlCodes code, byte param, byte GatewayID = 1, bool verifywrite = false, bool ignore4142delay = false, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			bool written = false;
			if (radioID == 100 || (0 <= radioID && radioID <= 47))
			{
				int controlReg = 0;
				int statusReg = 0;
				int dataReg = 0;

				if (radioID == 100)
				{
					controlReg = 15;
					dataReg = 16;
					statusReg = 7;
				}
				else
				{
					dataReg = (radioID * 16) + 16;
					controlReg = (radioID * 16) + 15;
					statusReg = (radioID * 16) + 7;
				}
				written = ExtendedIOWrite(statusReg, controlReg, dataReg, value, code, param, GatewayID, verifywrite, ignore4142delay, ct, progress);
			}
			return written;
		}

		/// <summary>
		/// Extended-control write: value goes to datareg first, and only after that write succeeds
		/// is the command word, code high byte and param low byte, written to controlreg. With
		/// verifywrite the status register is then polled with the command word as acknowledgement
		/// and its first value must equal value. Up to three attempts, with Retries held at 2 and
		/// restored at the end; unless ignore4142delay is set it first waits out the system-control
		/// hold.
		/// </summary>
		public bool ExtendedIOWrite(int statusreg, int controlreg, int datareg, ushort value, ExtendedControlCodes code, byte param, byte GatewayID = 1, bool verifywrite = false, bool ignore4142delay = false, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			bool value2 = false;
			List<ushort> data = new List<ushort>() { 0 };
			List<ushort> regs;
			if (!ignore4142delay)
			{
				Handle4142Delay(ct);
			}
			int retries = _commsInterface.Retries;
			_commsInterface.Retries = 2;
			for (int i = 0; i < 3; i++)
			{
				data[0] = value;
				if (ct?.IsCancellationRequested ?? false)
				{
					value2 = false;
					break;
				}
				if (Modbus_WriteRegisters(GatewayID, datareg, data, ct))
				{
					// Example: code 0x85 with param 4 gives the command word 0x8504.
					data[0] = Convert.ToUInt16(((byte)code << 8) | param);
					if (ct?.IsCancellationRequested ?? false)
					{
						value2 = false;
						break;
					}
					if (Modbus_WriteRegisters(GatewayID, controlreg, data, ct))
					{
						if (verifywrite)
						{
							if (ct?.IsCancellationRequested ?? false)
							{
								value2 = false;
								break;
							}
							// Verification compares the first status value with the value written
							// to the data register.
							regs = Modbus_ReadRegisters(ct, GatewayID, statusreg, 10, true, data[0]);
							value2 = (regs != null && regs.Count >= 1 && regs[0] == value);
							progress?.Report(1);
						}
						else
						{
							progress?.Report(1);
							value2 = true;
						}
					}
				}
				if (value2)
					break;
				if (ct?.IsCancellationRequested ?? false)
				{
					value2 = false;
					break;
				}
			}
			_commsInterface.Retries = retries;
			return value2;
		}

		/// <summary>
		/// Blocks until ProceedWithIOOperation allows register traffic or the token is cancelled.
		/// Each pass waits the remaining hold plus 15 ms, plus 1 ms more: with 4.2 s elapsed the
		/// span is 5.8 s + 15 ms = 5815 ms and the wait is 5816 ms. A cancelled wait ends early,
		/// and the loop then exits on its next check.
		/// </summary>
		private void Handle4142Delay(CancellationToken? ct = null)
		{
			while (!ProceedWithIOOperation)
			{
				if (ct?.IsCancellationRequested ?? false)
					break;

				TimeSpan span = _DelayAfter4142 - _timeSinceSystemControl.Elapsed;
				if (Math.Truncate(span.TotalMilliseconds) > 0)
				{
					span = span.Add(new TimeSpan(0, 0, 0, 0, 15));
					CommsBuffer.Add(string.Format("Waiting for gateway to clear 41/42 command. Sleeping {0}ms", span.TotalMilliseconds.ToString("F2")));
					int ms = (int)Math.Truncate(span.TotalMilliseconds) + 1;
					if (ct != null)
					{
						if (ct?.WaitHandle.WaitOne(ms, false) ?? true)
							CommsBuffer.Add("Action cancelled, sleep terminated");
					}
					else
					{
						Thread.Sleep(ms);
					}
				}
			}
		}

		/// <summary>
		/// Flags so one call can ask for parameter and I/O point counts together.
		/// </summary>
		[Flags]
		private enum DeviceOperationsToCalculate
		{
			None = 0,
			DeviceParams = (1 << 0),
			IOPoint = (1 << 1),
		}

		private enum OperationMode
		{
			Read,
			Write
		}

		/// <summary>
		/// Estimates progress units for a read or write so the first progress report can carry a
		/// total. Reads add 36 for device parameters plus the number of parameter keys, doubled
		/// with legacy commands, and for I/O points the supported field counts of the first input
		/// and output. Writes count only non-null parameters, only flagged ones under
		/// MinimizeTraffic, plus 36 when the name is written.
		/// </summary>
		private int CalculateNumberOfDeviceOperations(Radio theRadio, DeviceOperationsToCalculate opToDo, OperationMode direction, int ioPoint = 0, bool UseLegacyCommands = false, bool MinimizeTraffic = true)
		{
			int result = 0;
			if (direction == OperationMode.Read)
			{
				if (opToDo.HasFlag(DeviceOperationsToCalculate.DeviceParams))
				{
					result += 3 * 2 * 6; //3 commands, 2 registers, 6 parameters
					if (theRadio is Gateway)
					{
						int holder = 0;
						Gateway temp = theRadio as Gateway;
						holder += temp.DeviceParameters.Keys.Count();
						holder += temp.SystemParameters.Keys.Count();
						if (UseLegacyCommands)
							holder *= 2;
						result += holder;
					}
					else
					{
						if (!UseLegacyCommands)
							result += (theRadio as Node).DeviceParameters.Keys.Count();
						else
							result += 2 * (theRadio as Node).DeviceParameters.Keys.Count();
					}
				}
				if (opToDo.HasFlag(DeviceOperationsToCalculate.IOPoint))
				{
					if (ioPoint == 0)
					{
						// Point 0 counts six points of each kind shaped like the first input and
						// first output: 4 input fields and 3 output fields give (4 + 3) × 6 = 42.
						result += (theRadio.InputPoints[0].SupportedFields.Count() + theRadio.OutputPoints[0].SupportedFields.Count()) * 6; //add number of parameters for each IO point at end

					}
					else if (1 <= ioPoint && ioPoint <= 6)
					{
						// Points 1–6 are counted as inputs and 9–14 as outputs; any other number
						// adds nothing.
						result += theRadio.InputPoints[0].SupportedFields.Count(); //add number of parameters for each IO point at end
					}
					else if (9 <= ioPoint && ioPoint <= 14)
					{
						result += theRadio.OutputPoints[0].SupportedFields.Count(); //add number of parameters for each IO point at end
					}
				}
			}
			if (direction == OperationMode.Write)
			{
				if (opToDo.HasFlag(DeviceOperationsToCalculate.DeviceParams))
				{
					int holder = 0;
					if (theRadio is Gateway)
					{
						Gateway temp = theRadio as Gateway;
						foreach (GatewaySystemParameters param in temp.DeviceParameters.Keys)
						{
							if (temp.DeviceParameters[param] != null)
							{
								if (MinimizeTraffic)
								{
									if (temp.DeviceParametersToWrite[param])
										holder++;
								}
								else
								{
									holder++;
								}
							}
							
						}
						foreach (GatewayLCDParameters param in temp.SystemParameters.Keys)
						{
							if (temp.SystemParameters[param] != null)
							{
								if (MinimizeTraffic)
								{
									if (temp.SystemParametersToWrite[param])
										holder++;
								}
								else
								{
									holder++;
								}
							}
						}
						if (UseLegacyCommands)
							holder *= 2;
					}
					else
					{
						Node temp = theRadio as Node;
						foreach (NodeSystemParameters param in temp.DeviceParameters.Keys)
						{
							if (temp.DeviceParameters[param] != null)
							{
								if (MinimizeTraffic)
								{
									if (temp.DeviceParametersToWrite[param])
										holder++;
								}
								else
								{
									holder++;
								}
							}
						}
						if (UseLegacyCommands)
							holder *= 2;
					}

					result += holder;
					if (!MinimizeTraffic || theRadio.WriteName)
					{
						result += 3 * 2 * 6; //3 commands, 2 registers, 6 parameters
					}
				}
				if (opToDo.HasFlag(DeviceOperationsToCalculate.IOPoint))
				{
					int temp = 0;
					List<int> tempList = new List<int>();
					IEnumerable<int> tempInput = theRadio.InputPoints.Select(x => x.ID);
					IEnumerable<int> tempOuput = theRadio.OutputPoints.Select(x => x.ID);
					tempList.AddRange(tempInput.ToList());
					tempList.AddRange(tempOuput.ToList());
					// A given ioPoint that belongs to the radio narrows the count to that point; a
					// number not on the radio leaves every point counted.
					if (ioPoint != 0 && tempList.Contains(ioPoint))
					{
						tempList.Clear();
						tempList.Add(ioPoint);
					}

					foreach (int id in tempList)
					{
						IOPoint pt = theRadio.IOPointByNumber(id);
						if (pt is Input)
						{
							foreach (IOExtendedControlParameters param in (pt as Input).SupportedFields)
							{
								if (MinimizeTraffic)
								{
									if ((pt as Input).EEPROMDataToWrite[param])
										temp++;
								}
								else
								{
									temp++;
								}
							}
						}
						else if (pt is Output)
						{
							foreach (IOExtendedControlParameters param in (pt as Output).SupportedFields)
							{
								if (MinimizeTraffic)
								{
									if ((pt as Output).EEPROMDataToWrite[param])
										temp++;
								}
								else
								{
									temp++;
								}
							}
						}
					}

					result += temp;
				}
			}
			return result;
		}

		/// <summary>
		/// 48 radios × 8 links = 384 for all radios, 8 for one.
		/// </summary>
		private int CalculateNumberOfIOLinkLOperations(IOLinkOperationsToCalculate operation)
		{
			int result = 0;
			if (operation == IOLinkOperationsToCalculate.All)
			{
				result += 48 * 8; //8 links on each of the 48 radios
			}
			else if (operation == IOLinkOperationsToCalculate.SingleDevice)
			{
				result += (1 * 8);
			}
			return result;
		}

		/// <summary>
		/// 50 units for the gateway, ID 0 or 100, and 50 − 9 = 41 for a node.
		/// </summary>
		private int CalculateNumberOfManufacturingInfoOperations(int radioID = 0)
		{
			int result = 5 * 10; //5 bytes by 10
			switch (radioID)
			{
				case 0:
				case 100:
					break;
				default:
					result -= 9; //5+1+5 - 2
					break;
			}
			
			return result;
		}

		/// <summary>
		/// Reads the I/O points first, then the device parameters and name, skipping the second
		/// stage if the first fails or the token is cancelled. Progress gets one total for both
		/// stages up front.
		/// </summary>
		public bool ReadAllIOPointsAndParameters(Radio theRadio, CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null, bool UseLegacyCommands = false, bool MinimizeTraffic = true)
		{
			bool result = false;
			int numberOfOperations = CalculateNumberOfDeviceOperations(theRadio, DeviceOperationsToCalculate.DeviceParams | DeviceOperationsToCalculate.IOPoint, OperationMode.Read, 0, UseLegacyCommands, MinimizeTraffic);

			if (progress != null)
				progress.Report(numberOfOperations);

			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			result = IOPointWorker(theRadio, ct, 0, GatewayID, progress, MinimizeTraffic);
			if (result)
			{
				if (!(ct?.IsCancellationRequested ?? false))
					result = ReadParameterWorker(theRadio, ct, GatewayID, progress, UseLegacyCommands);
			}

			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return result;
		}

		/// <summary>
		/// Reads one point when pointnum names a point of the radio whose IsPlaceholder is false,
		/// every such point when pointnum is 0, and nothing for any other number, returning false
		/// then.
		/// </summary>
		public bool ReadAllIOPoints(Radio theRadio, CancellationToken? ct, int pointnum = 0, byte GatewayID = 1, IProgress<int> progress = null, bool MinimizeTraffic = true)
		{
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			int numberOfOperations = CalculateNumberOfDeviceOperations(theRadio, DeviceOperationsToCalculate.IOPoint, OperationMode.Read, pointnum, false, MinimizeTraffic);

			if (progress != null)
				progress.Report(numberOfOperations);

			bool result = IOPointWorker(theRadio, ct, pointnum, GatewayID, progress, MinimizeTraffic);

			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return result;
		}

		/// <summary>
		/// Builds the list of point IDs whose IsPlaceholder is false, inputs before outputs,
		/// narrows it to pointnum when present, and reads the points in order until one fails or
		/// the token is cancelled.
		/// </summary>
		private bool IOPointWorker(Radio theRadio, CancellationToken? ct, int pointnum, byte GatewayID, IProgress<int> progress, bool MinimizeTraffic)
		{
			bool result = false;
			List<int> pointsToRead = new List<int>();
			IEnumerable<int> a = theRadio.InputPoints.Where(x => x.IsPlaceholder == false).Select(x => x.ID);
			IEnumerable<int> b = theRadio.OutputPoints.Where(x => x.IsPlaceholder == false).Select(x => x.ID);
			pointsToRead.AddRange(a.ToList());
			pointsToRead.AddRange(b.ToList());
			if (pointsToRead.Contains(pointnum))
			{
				pointsToRead.Clear();
				pointsToRead.Add(pointnum);
			}
			else if (pointnum != 0)
			{
				pointsToRead.Clear();
			}

			if (pointsToRead.Count != 0)
			{
				foreach (int id in pointsToRead)
				{
					result = !(ct?.IsCancellationRequested ?? false) && ReadIOPoint(theRadio, id, ct, progress, GatewayID, MinimizeTraffic);
					// NotifyAll runs before the failure check, so a point whose read stopped
					// part-way is notified with the values it did get.
					theRadio.IOPointByNumber(id).NotifyAll();
					if (!result)
						break;
					if (ct?.IsCancellationRequested ?? false)
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Reads every IOExtendedControlParameters value the point holds, using extended-control
		/// code 0xA0 + point number (point 3 gives 0xA3) with the parameter as the low byte. Each
		/// value read is stored and its write flag cleared; the first failed read stops with false.
		/// A point that holds none of the parameters also returns false.
		/// </summary>
		private bool ReadIOPoint(Radio theRadio, int pointnum, CancellationToken? ct = null, IProgress<int> progress = null, byte GatewayID = 1, bool MinimizeTraffic = true)
		{
			bool value = false;
			if (0 <= theRadio.ID && theRadio.ID <= 47 || theRadio.ID == 100)
			{
				ExtendedControlCodes ioPointBase = (ExtendedControlCodes)(0xA0 + Convert.ToByte(pointnum));
				IOPoint point = theRadio.IOPointByNumber(pointnum);

				CommsBuffer.Add($"Read radio {theRadio.ID} input {pointnum.ToString("g")} ");

				List<IOExtendedControlParameters> ioParameters = ((IOExtendedControlParameters[])Enum.GetValues(typeof(IOExtendedControlParameters))).ToList();

				foreach (IOExtendedControlParameters param in ioParameters)
				{
					// A point that is both an Input and an Output matches neither side and is
					// skipped.
					if ((point is Input && (point as Input).ContainsKey(param) && !(point is Output)) || (point is Output && !(point is Input) && (point as Output).ContainsKey(param)))
					{
						if (ct?.IsCancellationRequested ?? false)
							break;
						ushort? result = ExtendedIORead(theRadio.ID, ioPointBase, Convert.ToByte(param), GatewayID, false, ct, progress);
						if (result != null)
						{
							value = true;
							if (point is Input)
							{
								(point as Input)[param] = result;
								(point as Input).EEPROMDataToWrite[param] = false;
							}
							else if (point is Output)
							{
								(point as Output)[param] = result;
								(point as Output).EEPROMDataToWrite[param] = false;
							}
							CommsBuffer.Add($"Read {param.ToString("g")}");
						}
						else
						{
							value = false;
							CommsBuffer.Add($"Failed read {param.ToString("g")}");
							break;
						}
					}
					if (ct?.IsCancellationRequested ?? false)
					{
						value = false;
						CommsBuffer.Add($"Cancelled");
						break;
					}
				}
			}

			return value;
		}

		/// <summary>
		/// Reads RF block 0xFC, columns 1–3, from the gateway and builds major.minor.0 from the
		/// first two bytes taken as characters, so '3' and '1' give 3.1.0. On failure the default
		/// Version(), 0.0, is returned.
		/// </summary>
		public Version ReadGatewayRadioFirmwareVersion(byte GatewayID = 1, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;
			//			0	1	2	3	4	5	6	7	8	9
			//00 FC 18 30 30 30 56 2D 30 33 2E 30 30 00 00 1E
			//					  V  -  0  3  .  0  0
			Version value = new Version();
			List<byte> data = new List<byte>();

			progress?.Report(4);
			if (SystemControlReadEEPROMRange(GatewayID, 100, DX80Micro.RF, 0xFC, 1, 3, out data, ct, progress))
			{
				if (data.Count >= 3)
				{
					value = new Version(string.Format("{0}.{1}.0", (char)data[0], (char)data[1]));
				}
			}
			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return value;
		}

		/// <summary>
		/// Reads the 18-byte name, columns 0–17: from the LCD micro's block 2 for radio 0,
		/// otherwise from the RF micro's block 0x3C at the radio's ID. On success it sets Name and
		/// clears WriteName.
		/// </summary>
		private bool ReadDeviceName(Radio theRadio, CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null)
		{
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			//0123456789ABCDEF0123456789ABCDEF
			//\0\0\0\0\0\0\0GATEWAY RADIO\0\0\0\0\0
			//gateway
			//0x02	0x00-0x11	GATEWAY RADIO\0\0\0\0\0
			//node
			//0x3C	0x00-0x11

			byte deviceIDeeprom = 1;
			DX80Micro micro = DX80Micro.RF;
			byte block = 0;
			List<byte> data = new List<byte>();
			if (theRadio.ID == 0)
			{
				CommsBuffer.Add("Read gateway name");
				deviceIDeeprom = 100;
				micro = DX80Micro.LCD;
				block = 2;
			}
			else
			{
				CommsBuffer.Add($"Read node {theRadio.ID} name");
				deviceIDeeprom = Convert.ToByte(theRadio.ID);
				micro = DX80Micro.RF;
				block = 0x3C;
			}

			bool retval = SystemControlReadEEPROMRange(GatewayID, deviceIDeeprom, micro, block, 0, 17, out data, ct, progress);

			if (retval)
			{
				ASCIIEncoding encoding = new ASCIIEncoding();
				// The name keeps any trailing spaces or zero bytes read from the EEPROM.
				theRadio.Name = encoding.GetString(data.ToArray());
				theRadio.WriteName = false;
			}

			_commsInterface.PersistentComms = persistentCommsPreviousValue;
			return retval;
		}

		/// <summary>
		/// Reports the read total, then reads parameters and name with PersistentComms held on.
		/// </summary>
		public bool ReadSystemParameters(Radio theRadio, CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null, bool UseLegacyCommands = false, bool MinimizeTraffic = true)
		{
			if (progress != null)
				progress.Report(CalculateNumberOfDeviceOperations(theRadio, DeviceOperationsToCalculate.DeviceParams, OperationMode.Read, 0, UseLegacyCommands, MinimizeTraffic));

			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			bool result = ReadParameterWorker(theRadio, ct, GatewayID, progress, UseLegacyCommands);

			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return result;
		}

		/// <summary>
		/// Nodes use the legacy block read only when asked; the gateway always uses extended
		/// control codes. The name is read only after the parameters succeed, and NotifyAll runs
		/// only when both succeed.
		/// </summary>
		private bool ReadParameterWorker(Radio theRadio, CancellationToken? ct, byte GatewayID, IProgress<int> progress, bool UseLegacyCommands)
		{
			bool result = false;

			if (UseLegacyCommands && !(theRadio is Gateway))
				result = ReadSystemParameters_LegacyCommands(theRadio, GatewayID, ct, progress);
			else
				result = ReadSystemParameters_ExtendedControlCodes(theRadio, GatewayID, ct, progress);

			if (result)
			{
				if (!(ct?.IsCancellationRequested ?? false))
					result = ReadDeviceName(theRadio, ct, GatewayID, progress);
			}

			if (result)
			{
				theRadio.NotifyAll();
			}

			return result;
		}

		/// <summary>
		/// Reads node block 0x11, columns 0–30, from the RF micro in one range read and maps byte
		/// offsets to parameters. Two-byte values are taken low byte first on little-endian
		/// hardware, so bytes 3 = 0x10 and 4 = 0x02 give RangeTestTimeout 0x0210 = 528. Only
		/// parameters the node already has keys for are updated and unflagged. The gateway is not
		/// handled here and returns false.
		/// </summary>
		private bool ReadSystemParameters_LegacyCommands(Radio theRadio, byte GatewayID = 1, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			bool value = false;
			if (0 <= theRadio.ID && theRadio.ID <= 47 || theRadio.ID == 100)
			{
				if (theRadio is Node)
				{
					CommsBuffer.Add($"Read node {theRadio.ID} device parameters - legacy");
					List<byte> data = new List<byte>();
					// The range read must return exactly 31 bytes, otherwise nothing is applied.
					if (SystemControlReadEEPROMRange(GatewayID, Convert.ToByte(theRadio.ID), DX80Micro.RF, 0x11, 0, 30, out data, ct, progress) && data != null && data.Count() == 31)
					{
						Dictionary<NodeSystemParameters, ushort> temp = new Dictionary<NodeSystemParameters, ushort>()
					{
						{NodeSystemParameters.ExtendedDisconnectTimeout, (ushort)data[9] },
						{NodeSystemParameters.FastDisconnectTimeout, (ushort)data[10] },
						{NodeSystemParameters.NetworkID, (ushort)data[15] },
						{NodeSystemParameters.pADSturn, BitConverter.ToUInt16(new byte[2] { data[23], data[24] }, 0) },
						{NodeSystemParameters.NetworkIDGroup, (ushort)data[16] },
						{NodeSystemParameters.BlinkRate, (ushort)data[14] },
						{NodeSystemParameters.NumberOfParameters, (ushort)data[30] },
						{NodeSystemParameters.LoopDownHold, (ushort)data[22] },
						{NodeSystemParameters.Compatibility_P1P2, BitConverter.ToUInt16(new byte[2] { data[11], data[12] }, 0) },
						{NodeSystemParameters.P3Direction, (ushort)data[13] },
						{NodeSystemParameters.LinkCode, (ushort)data[1] },
						{NodeSystemParameters.LinkCodeLSB, (ushort)data[0] },
						{NodeSystemParameters.SoftwareSwitchRDL, (ushort)data[17] },
						{NodeSystemParameters.LedControl, (ushort)data[2] },
						{NodeSystemParameters.MaxPowerLevel, (ushort)data[6] },
						{NodeSystemParameters.MinPowerLevel, (ushort)data[5] },
						{NodeSystemParameters.InvalidParamterNumber, (ushort)data[29] },
						{NodeSystemParameters.RangeTestTimeout, BitConverter.ToUInt16(new byte[2] { data[3], data[4] }, 0) },
						{NodeSystemParameters.DefaultPowerLevel, (ushort)data[7] },
						{NodeSystemParameters.pADSThreshold, (ushort)data[18] },
						{NodeSystemParameters.PowerLevelAtStartup, BitConverter.ToUInt16(new byte[2] { data[27], data[28] }, 0) },
						{NodeSystemParameters.rADSturn, BitConverter.ToUInt16(new byte[2] { data[25], data[26] }, 0) },
						{NodeSystemParameters.ReStorTimeout, (ushort)data[19] },
						{NodeSystemParameters.rADSThreshold, BitConverter.ToUInt16(new byte[2] { data[20], data[21] }, 0) },
						{NodeSystemParameters.RtestTimeout, (ushort)data[8] }
					};
						Node node = theRadio as Node;
						foreach (NodeSystemParameters name in temp.Keys.ToArray())
						{
							if (node.DeviceParameters.ContainsKey(name))
							{
								node.DeviceParameters[name] = temp[name];
								node.DeviceParametersToWrite[name] = false;
								CommsBuffer.Add($"Read {name.ToString("g")}");
							}
						}
						value = true;

					}

				}
				else
				{
					CommsBuffer.Add($"Read gateway device parameters - legacy unsupported");
				}
			}

			return value;
		}

		/// <summary>
		/// For a node, reads each NodeSystemParameters value the node has a key for with
		/// ReadNodeParameter and the enum value as the parameter byte. For the gateway, reads
		/// GatewaySystemParameters and then GatewayLCDParameters. Each success stores the value and
		/// clears its write flag; the first failure or cancellation stops with false.
		/// </summary>
		private bool ReadSystemParameters_ExtendedControlCodes(Radio theRadio, byte GatewayID = 1, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			bool value = false;
			if (0 <= theRadio.ID && theRadio.ID <= 47 || theRadio.ID == 100)
			{
				if (theRadio is Node)
				{
					CommsBuffer.Add($"Read node {theRadio.ID} device parameters");
					NodeSystemParameters[] tempSysParams = (NodeSystemParameters[])Enum.GetValues(typeof(NodeSystemParameters));
					foreach (NodeSystemParameters sysParam in tempSysParams)
					{
						if (ct?.IsCancellationRequested ?? false)
						{
							value = false;
							CommsBuffer.Add($"Cancelled");
							break;
						}
						if ((theRadio as Node).DeviceParameters.ContainsKey(sysParam))
						{
							ushort? result = ExtendedIORead(theRadio.ID, ExtendedControlCodes.ReadNodeParameter, Convert.ToByte(sysParam), GatewayID, false, ct, progress);
							if (result != null)
							{
								value = true;
								(theRadio as Node).DeviceParameters[sysParam] = result;
								(theRadio as Node).DeviceParametersToWrite[sysParam] = false;
								CommsBuffer.Add($"Read {sysParam.ToString("g")}");
							}
							else
							{
								value = false;
								CommsBuffer.Add($"Failed read {sysParam.ToString("g")}");
								break;
							}
						}
					}
				}
				else
				{
					CommsBuffer.Add($"Read gateway device parameters");
					GatewaySystemParameters[] tempGatewaySysParams = (GatewaySystemParameters[])Enum.GetValues(typeof(GatewaySystemParameters));
					foreach (GatewaySystemParameters sysParam in tempGatewaySysParams)
					{
						if (ct?.IsCancellationRequested ?? false)
						{
							value = false;
							CommsBuffer.Add($"Cancelled");
							break;
						}
						if ((theRadio as Gateway).DeviceParameters.ContainsKey(sysParam))
						{
							ushort? result = ExtendedIORead(theRadio.ID, ExtendedControlCodes.ReadGatewayParameter, Convert.ToByte(sysParam), GatewayID, false, ct, progress);
							if (result != null)
							{
								value = true;
								(theRadio as Gateway).DeviceParameters[sysParam] = result;
								(theRadio as Gateway).DeviceParametersToWrite[sysParam] = false;
								CommsBuffer.Add($"Read {sysParam.ToString("g")}");
							}
							else
							{
								value = false;
								CommsBuffer.Add($"Failed read {sysParam.ToString("g")}");
								break;
							}
						}
					}
					// LCD parameters are read only when the device-parameter stage ended true, so
					// a failure there skips them.
					if (value)
					{
						CommsBuffer.Add($"Read gateway LCD parameters");
						GatewayLCDParameters[] tempGatewayLCDSysParams = (GatewayLCDParameters[])Enum.GetValues(typeof(GatewayLCDParameters));
						foreach (GatewayLCDParameters sysParam in tempGatewayLCDSysParams)
						{
							if (ct?.IsCancellationRequested ?? false)
							{
								value = false;
								CommsBuffer.Add($"Cancelled");
								break;
							}
							if ((theRadio as Gateway).SystemParameters.ContainsKey(sysParam))
							{
								ushort? result = ExtendedIORead(theRadio.ID, ExtendedControlCodes.ReadGatewayLCDParameter, Convert.ToByte(sysParam), GatewayID, false, ct, progress);
								if (result != null)
								{
									value = true;
									(theRadio as Gateway).SystemParameters[sysParam] = result;
									(theRadio as Gateway).SystemParametersToWrite[sysParam] = false;
									CommsBuffer.Add($"Read {sysParam.ToString("g")}");
								}
								else
								{
									value = false;
									CommsBuffer.Add($"Failed read {sysParam.ToString("g")}");
									break;
								}
							}
						}
					}
				}
			}

			return value;
		}

		/// <summary>
		/// Starts a survey for node 1–47 by sending the SiteSurvey code with the node ID as
		/// parameter through the gateway's registers, skipping the system-control hold.
		/// InSiteSurvey and NodeUnderSiteSurvey are set to match the outcome and PropertyChanged is
		/// raised for both. IDs outside 1–47 return false with no change.
		/// </summary>
		public bool StartSiteSurvey(int nodeID, byte GatewayID = 1, CancellationToken? ct = null, IProgress<int> progress = null)
		{
			bool retVal = false;

            if (nodeID >= 1 && nodeID <= 47)
            {
                progress?.Report(1);
                // Arguments: radio 0, value 0 to the data register, SiteSurvey code, node ID as
                // parameter, no verification, hold skipped.
                InSiteSurvey = ExtendedIOWrite(0, 0, ExtendedControlCodes.SiteSurvey, Convert.ToByte(nodeID), GatewayID, false, true, ct, progress);
                retVal = InSiteSurvey;
                OnPropertyChanged(nameof(InSiteSurvey));

                if (retVal)
                    NodeUnderSiteSurvey = nodeID;
                else
                    NodeUnderSiteSurvey = 0;
                OnPropertyChanged(nameof(NodeUnderSiteSurvey));
            }

            return retVal;
		}

		/// <summary>
		/// Reads registers 7–15. Register 15 must have bit 0x2000 set; its low byte is the surveyed
		/// node, and registers 7 and 8 hold red/missed and green/yellow counts as high/low bytes.
		/// Example: 15 = 0x2005, 7 = 0x0A01, 8 = 0x3204 give node 5, red 10, missed 1, green 50,
		/// yellow 4. The bit set with node 0 clears InSiteSurvey.
		/// </summary>
		public Tuple<bool, SiteSurveyData> GetSiteSurveyData(CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null)
		{
			bool retVal = false;
			SiteSurveyData data = new SiteSurveyData();

			progress?.Report(1);
			List<ushort> siteSurveyData = Modbus_ReadRegisters(ct, GatewayID, 7, 9);
			if (siteSurveyData != null && siteSurveyData.Count == 9 && (siteSurveyData[8] & 0x2000) == 0x2000)
			{
				if ((siteSurveyData[8] & 0xFF) != 0)
				{
					retVal = true;
					data.NodeID = (siteSurveyData[8] & 0xFF);
					data.Red = (siteSurveyData[0] & 0xFF00) >> 8;
					data.Missed = (siteSurveyData[0] & 0xFF);
					data.Green = (siteSurveyData[1] & 0xFF00) >> 8;
					data.Yellow = (siteSurveyData[1] & 0xFF);
				}
				else
				{
					InSiteSurvey = false;
					OnPropertyChanged(nameof(InSiteSurvey));
				}
			}
			progress?.Report(1);

			return new Tuple<bool, SiteSurveyData>(retVal, data);
		}

		/// <summary>
		/// Sends SiteSurvey with parameter 0 and no cancellation token, and clears the survey state
		/// only when the write succeeded and a survey was marked as running.
		/// </summary>
		public bool EndSiteSurvey(byte GatewayID = 1, IProgress<int> progress = null)
		{
			bool retVal = false;
			progress?.Report(1);
			retVal = ExtendedIOWrite(0, 0, ExtendedControlCodes.SiteSurvey, 0, GatewayID, false, true, null, progress);

			if (InSiteSurvey && retVal)
            {
                InSiteSurvey = false;
                NodeUnderSiteSurvey = 0;
                OnPropertyChanged(nameof(InSiteSurvey));
                OnPropertyChanged(nameof(NodeUnderSiteSurvey));
            }

            return retVal;
		}

		/// <summary>
		/// Writes the I/O points first, then parameters and name, skipping the second stage if the
		/// first fails or the token is cancelled. VerifyWrite applies to the parameter and name
		/// writes.
		/// </summary>
		public bool WriteAllIOPointsAndParameters(Radio theRadio, CancellationToken? ct = null, byte GatewayID = 1, IProgress<int> progress = null, bool UseLegacyCommands = false, bool MinimizeTraffic = true, bool VerifyWrite = false)
		{
			bool result = false;
			int numberOfOperations = CalculateNumberOfDeviceOperations(theRadio, DeviceOperationsToCalculate.DeviceParams | DeviceOperationsToCalculate.IOPoint, OperationMode.Write, 0, UseLegacyCommands, MinimizeTraffic);

			if (progress != null)
				progress.Report(numberOfOperations);

			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			result = IOPointWriteWorker(theRadio, ct, 0, GatewayID, progress, MinimizeTraffic);
			if (result)
			{
				if (!(ct?.IsCancellationRequested ?? false))
					result = WriteParameterWorker(theRadio, ct, GatewayID, VerifyWrite, progress, UseLegacyCommands, MinimizeTraffic);
			}

			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return result;
		}

		/// <summary>
		/// Writes one point, every point whose IsPlaceholder is false when pointnum is 0, or
		/// nothing for a number not on the radio.
		/// </summary>
		public bool WriteAllIOPoints(Radio theRadio, CancellationToken? ct, int pointnum = 0, byte GatewayID = 1, IProgress<int> progress = null, bool MinimizeTraffic = true)
		{
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			int numberOfOperations = CalculateNumberOfDeviceOperations(theRadio, DeviceOperationsToCalculate.IOPoint, OperationMode.Write, pointnum, false, MinimizeTraffic);

			if (progress != null)
				progress.Report(numberOfOperations);

			bool result = IOPointWriteWorker(theRadio, ct, pointnum, GatewayID, progress, MinimizeTraffic);

			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return result;
		}

		/// <summary>
		/// Selects points the same way as IOPointWorker and writes them in order until one fails or
		/// the token is cancelled; no NotifyAll is raised here.
		/// </summary>
		private bool IOPointWriteWorker(Radio theRadio, CancellationToken? ct, int pointnum, byte GatewayID, IProgress<int> progress, bool MinimizeTraffic)
		{
			bool result = false;
			List<int> pointsToWrite = new List<int>();
			IEnumerable<int> a = theRadio.InputPoints.Where(x => x.IsPlaceholder == false).Select(x => x.ID);
			IEnumerable<int> b = theRadio.OutputPoints.Where(x => x.IsPlaceholder == false).Select(x => x.ID);
			pointsToWrite.AddRange(a.ToList());
			pointsToWrite.AddRange(b.ToList());

			if (pointsToWrite.Contains(pointnum))
			{
				pointsToWrite.Clear();
				pointsToWrite.Add(pointnum);
			}
			else if (pointnum != 0)
			{
				pointsToWrite.Clear();
			}

			if (pointsToWrite.Count != 0)
			{
				foreach (int id in pointsToWrite)
				{
					result = !(ct?.IsCancellationRequested ?? false) && WriteIOPoint(theRadio, id, ct, progress, GatewayID, MinimizeTraffic);
					if (!result)
						break;
					if (ct?.IsCancellationRequested ?? false)
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Writes the point's parameter values with extended-control code 0x80 + point number
		/// (point 3 gives 0x83) and the parameter as the low byte. Afterwards each sent parameter's
		/// flag is set to the inverse of the outcome. Returns true when nothing needed writing; the
		/// first failed write or cancellation ends with false.
		/// </summary>
		private bool WriteIOPoint(Radio theRadio, int pointnum, CancellationToken? ct, IProgress<int> progress = null, byte GatewayID = 1, bool MinimizeTraffic = true, bool verifyWrite = false)
		{
			bool result = true;
			if (0 <= theRadio.ID && theRadio.ID <= 47 || theRadio.ID == 100)
			{
				ExtendedControlCodes ioPointBase = (ExtendedControlCodes)(0x80 + Convert.ToByte(pointnum));
				CommsBuffer.Add($"Write radio {theRadio.ID} point {pointnum.ToString("g")}");
				IOPoint point = theRadio.IOPointByNumber(pointnum);
				List<IOExtendedControlParameters> ioParameters = ((IOExtendedControlParameters[])Enum.GetValues(typeof(IOExtendedControlParameters))).ToList();

				foreach (IOExtendedControlParameters param in ioParameters)
				{

					// The first half keeps Input-only or Output-only points that hold param; the
					// second half needs a non-null value and, under MinimizeTraffic, a set flag.
					if (((point is Input && (point as Input).ContainsKey(param) && !(point is Output)) || (point is Output && !(point is Input) && (point as Output).ContainsKey(param))) &&
						((point is Input && (point as Input).ContainsKey(param) && (point as Input)[param] != null && (!MinimizeTraffic || (MinimizeTraffic && (point as Input).EEPROMDataToWrite[param]))) ||
						(point is Output && (point as Output).ContainsKey(param) && (point as Output)[param] != null && (!MinimizeTraffic || (MinimizeTraffic && (point as Output).EEPROMDataToWrite[param])))))
					{
						ushort data = 0;
						if (point is Input && (point as Input).ContainsKey(param))
						{
							if ((point as Input)[param] != null)
								data = (ushort)(point as Input)[param];
						}
						else if (point is Output && (point as Output).ContainsKey(param))
						{
							if ((point as Output)[param] != null)
								data = (ushort)(point as Output)[param];
						}

						result = ExtendedIOWrite(theRadio.ID, data, ioPointBase, Convert.ToByte(param), GatewayID, verifyWrite, false, ct, progress);

						// Both checks run, so the flag is updated on each type the point matches.
						if (point as Input != null)
							(point as Input).EEPROMDataToWrite[param] = !result;
						if (point as Output != null)
							(point as Output).EEPROMDataToWrite[param] = !result;

						if (result)
						{
							CommsBuffer.Add($"Wrote {param.ToString("g")}");
						}
						else
						{
							CommsBuffer.Add($"Failed write {param.ToString("g")}");
							break;
						}
					}
					if (ct?.IsCancellationRequested ?? false)
					{
						result = false;
						CommsBuffer.Add($"Cancelled");
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the name as exactly 18 bytes, cut after 18 characters and padded with spaces, to
		/// LCD block 2 for radio 0 or RF block 0x3C for a node, columns 0–17. Under MinimizeTraffic
		/// it does nothing and returns true while WriteName is false. WriteName stays set after a
		/// failed write, so a later minimized call tries again.
		/// </summary>
		private bool WriteDeviceName(Radio theRadio, CancellationToken? ct = null, byte GatewayID = 1, bool readBackVerify = true, bool MinimizeTraffic = true, IProgress<int> progress = null)
		{
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			//0123456789ABCDEF0123456789ABCDEF
			//\0\0\0\0\0\0\0GATEWAY RADIO\0\0\0\0\0
			//gateway
			//0x02	0x00-0x11	GATEWAY RADIO\0\0\0\0\0
			//node
			//0x3C	0x00-0x11

			bool result = true;
			if (!MinimizeTraffic || (MinimizeTraffic && theRadio.WriteName))
			{
				List<byte?> dataToWrite = new List<byte?>();
				for (int i = 0; i < 18; i++)
				{
					// Convert.ToByte on a char throws for any character above 255.
					if (i < theRadio.Name.Length)
						dataToWrite.Add(Convert.ToByte(theRadio.Name[i]));
					else
						dataToWrite.Add(Convert.ToByte(' '));
				}
				if (theRadio.ID == 0)
				{
					CommsBuffer.Add("Write gateway name");
					result = SystemControlWriteEEPROMRange(GatewayID, Convert.ToByte(theRadio.ID), DX80Micro.LCD, 0x02, 0x00, dataToWrite, readBackVerify, ct, progress);
				}
				else
				{
					CommsBuffer.Add($"Write node {theRadio.ID} name");
					result = SystemControlWriteEEPROMRange(GatewayID, Convert.ToByte(theRadio.ID), DX80Micro.RF, 0x3C, 0x00, dataToWrite, readBackVerify, ct, progress);
				}
				theRadio.WriteName = !result;
			}

			_commsInterface.PersistentComms = persistentCommsPreviousValue;
			return result;
		}

		/// <summary>
		/// Reports the write total and delegates; PersistentComms is handled by the lower methods.
		/// </summary>
		public bool WriteSystemParameters(Radio theRadio, CancellationToken? ct = null, byte GatewayID = 1, bool verifyWrite = false, IProgress<int> progress = null,
			bool UseLegacyCommands = false, bool MinimizeTraffic = true)
		{
			if (progress != null)
				progress.Report(CalculateNumberOfDeviceOperations(theRadio, DeviceOperationsToCalculate.DeviceParams, OperationMode.Write, 0, UseLegacyCommands,MinimizeTraffic));

			return WriteParameterWorker(theRadio, ct, GatewayID, verifyWrite, progress, UseLegacyCommands, MinimizeTraffic);
		}

		/// <summary>
		/// Nodes use the legacy block write only when asked, the gateway always uses extended
		/// control codes, and the name is written only if the parameters succeed.
		/// </summary>
		private bool WriteParameterWorker(Radio theRadio, CancellationToken? ct, byte GatewayID, bool verifyWrite, IProgress<int> progress, bool UseLegacyCommands, bool MinimizeTraffic)
		{
			bool result = false;

			if (UseLegacyCommands && !(theRadio is Gateway))
				result = WriteSystemParameters_LegacyCommands(theRadio, GatewayID, verifyWrite, ct, progress, MinimizeTraffic);
			else
				result = WriteSystemParameters_ExtendedControlCodes(theRadio, GatewayID, verifyWrite, ct, progress, MinimizeTraffic);
			if (result)
			{
				if (!(ct?.IsCancellationRequested ?? false))
					result = WriteDeviceName(theRadio, ct, GatewayID, verifyWrite, MinimizeTraffic);
			}

			return result;
		}

		/// <summary>
		/// Builds the 31 bytes of block 0x11 in column order, the same layout
		/// ReadSystemParameters_LegacyCommands decodes. A parameter the node lacks, or under
		/// MinimizeTraffic has not flagged, becomes null, so the range write leaves its column
		/// untouched. On success every write flag of the node is cleared.
		/// </summary>
		private bool WriteSystemParameters_LegacyCommands(Radio theRadio, byte GatewayID, bool verifyWrite, CancellationToken? ct, IProgress<int> progress = null, bool MinimizeTraffic = true)
		{
			bool result = false;
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			if (0 <= theRadio.ID && theRadio.ID <= 47 || theRadio.ID == 100)
			{
				if (theRadio is Node)
				{
					CommsBuffer.Add($"Write node {theRadio.ID} device parameters - legacy");
					Node temp = theRadio as Node;

					byte? rDms = null;
					byte? rDls = null;
					if (temp.DeviceParameters.ContainsKey(NodeSystemParameters.RangeTestTimeout) && (!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.RangeTestTimeout])))
					{
						// The low byte goes to the lower column: RangeTestTimeout 528 (0x0210)
						// writes 0x10 to column 3 and 0x02 to column 4 on little-endian hardware.
						rDls = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.RangeTestTimeout].GetValueOrDefault())[0];
						rDms = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.RangeTestTimeout].GetValueOrDefault())[1];
					}

					byte? cp1Ms = null;
					byte? cp1Ls = null;
					if (temp.DeviceParameters.ContainsKey(NodeSystemParameters.Compatibility_P1P2) && (!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.Compatibility_P1P2])))
					{
						cp1Ls = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.Compatibility_P1P2].GetValueOrDefault())[0];
						cp1Ms = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.Compatibility_P1P2].GetValueOrDefault())[1];
					}

					byte? rTms = null;
					byte? rTls = null;
					if (temp.DeviceParameters.ContainsKey(NodeSystemParameters.rADSThreshold) && (!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.rADSThreshold])))
					{
						rTls = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.rADSThreshold].GetValueOrDefault())[0];
						rTms = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.rADSThreshold].GetValueOrDefault())[1];
					}

					byte? pTms = null;
					byte? pTls = null;
					if (temp.DeviceParameters.ContainsKey(NodeSystemParameters.pADSturn) && (!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.pADSturn])))
					{
						pTls = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.pADSturn].GetValueOrDefault())[0];
						pTms = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.pADSturn].GetValueOrDefault())[1];
					}

					byte? rMms = null;
					byte? rMls = null;
					if (temp.DeviceParameters.ContainsKey(NodeSystemParameters.rADSturn) && (!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.rADSturn])))
					{
						rMls = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.rADSturn].GetValueOrDefault())[0];
						rMms = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.rADSturn].GetValueOrDefault())[1];
					}

					byte? pLms = null;
					byte? pLls = null;
					if (temp.DeviceParameters.ContainsKey(NodeSystemParameters.PowerLevelAtStartup) && (!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.PowerLevelAtStartup])))
					{
						pLls = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.PowerLevelAtStartup].GetValueOrDefault())[0];
						pLms = BitConverter.GetBytes(temp.DeviceParameters[NodeSystemParameters.PowerLevelAtStartup].GetValueOrDefault())[1];
					}

					List<byte?> write =
					new List<byte?>() {
					//0x11	0x00	link code LSB
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.LinkCodeLSB) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.LinkCodeLSB])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.LinkCodeLSB] : null,
					//0x11	0x01	link code
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.LinkCode) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.LinkCode])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.LinkCode] : null,
					//0x11	0x02	led control
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.LedControl) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.LedControl])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.LedControl] : null,
					//0x11	0x03-0x04	range test timeout
					rDls,
					rDms,
					//0x11	0x05	minimum power level
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.MinPowerLevel) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.MinPowerLevel])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.MinPowerLevel] : null,
					//0x11	0x06	maximum power level
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.MaxPowerLevel) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.MaxPowerLevel])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.MaxPowerLevel] : null,
					//0x11	0x07	default power level
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.DefaultPowerLevel) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.DefaultPowerLevel])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.DefaultPowerLevel] : null,
					//0x11	0x08	rtest timeout
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.RtestTimeout) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.RtestTimeout])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.RtestTimeout] : null,
					//0x11	0x09	extended disconnect timeout
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.ExtendedDisconnectTimeout) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.ExtendedDisconnectTimeout])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.ExtendedDisconnectTimeout] : null,
					//0x11	0x0A	fast disconnect timeout
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.FastDisconnectTimeout) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.FastDisconnectTimeout])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.FastDisconnectTimeout] : null,
					//0x11	0x0B-0x0C	compatibility P1 P2
					cp1Ls,
					cp1Ms,
					//0x11	0x0D	P3 direction
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.P3Direction) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.P3Direction])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.P3Direction] : null,
					//0x11	0x0E	blink rate
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.BlinkRate) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.BlinkRate])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.BlinkRate] : null,
					//0x11	0x0F	NetID
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.NetworkID) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.NetworkID])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.NetworkID] : null,
					//0x11	0x10	NetGroup ID
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.NetworkIDGroup) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.NetworkIDGroup])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.NetworkIDGroup] : null,
					//0x11	0x11	software switch RDL
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.SoftwareSwitchRDL) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.SoftwareSwitchRDL])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.SoftwareSwitchRDL] : null,
					//0x11	0x12	pADS threshold
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.pADSThreshold) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.pADSThreshold])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.pADSThreshold] : null,
					//0x11	0x13	re-stor timeout
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.ReStorTimeout) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.ReStorTimeout])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.ReStorTimeout] : null,
					//0x11	0x14-0x15	rADS threshold
					rTls,
					rTms,
					//0x11	0x16	loop down hold
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.LoopDownHold) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.LoopDownHold])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.LoopDownHold] : null,
					//0x11	0x17-0x18	pADS turn
					pTls,
					pTms,
					//0x11	0x19-0x1A	rADS turn
					rMls,
					rMms,
					//0x11	0x1B-0x1C	power level at start up
					pLls,
					pLms,
					//0x11	0x1D	invalid parameter number
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.InvalidParamterNumber) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.InvalidParamterNumber])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.InvalidParamterNumber] : null,
					//0x11	0x1E	number of parameters
					temp.DeviceParameters.ContainsKey(NodeSystemParameters.NumberOfParameters) &&
					(!MinimizeTraffic || (MinimizeTraffic && temp.DeviceParametersToWrite[NodeSystemParameters.NumberOfParameters])) ?
					(byte?)temp.DeviceParameters[NodeSystemParameters.NumberOfParameters] : null,
					};
					// verifyWrite turns on per-byte read-back in the range write.
					result = SystemControlWriteEEPROMRange(GatewayID, Convert.ToByte(temp.ID), DX80Micro.RF, 0x11, 0x00, write, verifyWrite, ct, progress);

					if (result)
					{
						foreach (NodeSystemParameters param in temp.DeviceParametersToWrite.Keys.ToArray())
						{
							temp.DeviceParametersToWrite[param] = false;
						}
					}
				}
				else
				{
					CommsBuffer.Add($"Write gateway device parameters - legacy unsupported");
				}
			}

			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return result;
		}

		/// <summary>
		/// Writes node parameters with WriteNodeParameter, or gateway device parameters and then
		/// LCD parameters, each through ExtendedIOWrite with the enum value as the parameter byte.
		/// Only non-null values are sent, and under MinimizeTraffic only flagged ones; each flag
		/// becomes the inverse of its write result. The first failure stops that list.
		/// </summary>
		private bool WriteSystemParameters_ExtendedControlCodes(Radio theRadio, byte GatewayID, bool verifyWrite, CancellationToken? ct, IProgress<int> progress = null, bool MinimizeTraffic = true)
		{
			bool persistentCommsPreviousValue = _commsInterface.PersistentComms;
			if (!_commsInterface.PersistentComms)
				_commsInterface.PersistentComms = true;

			bool result = true;
			bool result2 = true;
			bool result3 = true;

			if (0 <= theRadio.ID && theRadio.ID <= 47 || theRadio.ID == 100)
			{
				if (theRadio is Node)
				{
					CommsBuffer.Add($"Writing node {theRadio.ID} device parameters");
					NodeSystemParameters[] tempSystemParameters = (NodeSystemParameters[])Enum.GetValues(typeof(NodeSystemParameters));
					foreach (NodeSystemParameters param in tempSystemParameters)
					{
						if (ct?.IsCancellationRequested ?? false)
						{
							result = false;
							CommsBuffer.Add($"Cancelled");
							break;
						}
						if ((theRadio as Node).DeviceParameters.ContainsKey(param))
						{
							ushort? temp = (theRadio as Node).DeviceParameters[param];
							if (temp != null)
							{
								if ((!MinimizeTraffic || (MinimizeTraffic && (theRadio as Node).DeviceParametersToWrite[param])))
								{
									result = ExtendedIOWrite(theRadio.ID, (ushort)(theRadio as Node).DeviceParameters[param], ExtendedControlCodes.WriteNodeParameter, Convert.ToByte(param), GatewayID, verifyWrite, false, ct, progress);
									(theRadio as Node).DeviceParametersToWrite[param] = !result;
									if (result)
									{
										CommsBuffer.Add($"Wrote {param.ToString("g")}");
									}
									else
									{
										CommsBuffer.Add($"Failed write {param.ToString("g")}");
										break;
									}
								}
							}
						}
					}
				}
				else
				{
					CommsBuffer.Add($"Writing gateway device parameters");
					GatewaySystemParameters[] tempGatewaySystemParameters = (GatewaySystemParameters[])Enum.GetValues(typeof(GatewaySystemParameters));
					foreach (GatewaySystemParameters param in tempGatewaySystemParameters)
					{
						if (ct?.IsCancellationRequested ?? false)
						{
							result = false;
							CommsBuffer.Add($"Cancelled");
							break;
						}
						if ((theRadio as Gateway).DeviceParameters.ContainsKey(param))
						{
							ushort? temp = (theRadio as Gateway).DeviceParameters[param];
							if (temp != null)
							{
								if ((!MinimizeTraffic || (MinimizeTraffic && (theRadio as Gateway).DeviceParametersToWrite[param])))
								{
									result2 = ExtendedIOWrite(theRadio.ID, (ushort)(theRadio as Gateway).DeviceParameters[param], ExtendedControlCodes.WriteGatewayParameter, Convert.ToByte(param), GatewayID, verifyWrite, false, ct, progress);
									(theRadio as Gateway).DeviceParametersToWrite[param] = !result2;
									if (!result2)
									{
										CommsBuffer.Add($"Failed write {param.ToString("g")}");
										break;
									}
									else
									{
										CommsBuffer.Add($"Wrote {param.ToString("g")}");
									}
								}
							}
						}
					}
					// LCD parameters are written only if the device-parameter stage did not fail.
					if (result2)
					{
						CommsBuffer.Add($"Writing gateway LCD parameters");
						GatewayLCDParameters[] tempGatewayLCDSystemParameters = (GatewayLCDParameters[])Enum.GetValues(typeof(GatewayLCDParameters));
						foreach (GatewayLCDParameters param in tempGatewayLCDSystemParameters)
						{
							if (ct?.IsCancellationRequested ?? false)
							{
								result = false;
								CommsBuffer.Add($"Cancelled");
								break;
							}
							if ((theRadio as Gateway).SystemParameters.ContainsKey(param))
							{
								ushort? temp = (theRadio as Gateway).SystemParameters[param];
								if (temp != null)
								{
									if ((!MinimizeTraffic || (MinimizeTraffic && (theRadio as Gateway).SystemParametersToWrite[param])))
									{
										result3 = ExtendedIOWrite(theRadio.ID, (ushort)(theRadio as Gateway).SystemParameters[param], ExtendedControlCodes.WriteGatewayLCDParameter, Convert.ToByte(param), GatewayID, verifyWrite, false, ct, progress);
										(theRadio as Gateway).SystemParametersToWrite[param] = !result3;
										if (!result3)
										{
											CommsBuffer.Add($"Failed write {param.ToString("g")}");
											break;
										}
										else
										{
											CommsBuffer.Add($"Wrote {param.ToString("g")}");
										}
									}
								}
							}
						}
					}
					// Gateway outcome: both stages must have succeeded and the token must not be
					// cancelled; a stage with nothing to write leaves its flag true.
					result = result2 && result3 && (!(ct?.IsCancellationRequested ?? false));
				}
			}
			_commsInterface.PersistentComms = persistentCommsPreviousValue;

			return result;
		}

	}
}
