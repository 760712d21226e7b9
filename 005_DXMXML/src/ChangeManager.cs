/*
 * Builds a list of ChangeNotification entries from a LogList's recorded changes: one per affected
 * configuration file, plus one for each firmware version change that follows device prefix
 * changes. The constructor flattens the changes of StartingLogs and then AfterInitLogs into
 * ChangesList, and FillChangeNotifications walks them in that order. Each change name is mapped to
 * file names through FilesByOption; a repeat is merged into the notification for that file name,
 * and a new one is inserted at a sorted position. Device prefix values gathered before a firmware
 * change are reduced to one model by GetDXMPrefix. Without a log, only an "Out of Box" entry
 * tagged DXM100 is made.
 */
using static DXMXML.FirmwareNotification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DXMXML
{
    public class ChangeManager
    {
        /// <summary>
        /// Kept after construction because FilesByOption and GetOptionPrefix search its Files and
        /// R90xFiles; it is null when the manager was built without a log.
        /// </summary>
        LogList log;

        /// <summary>
        /// The result list, kept in ChangeNotification's own order: getNotificationIndex places new
        /// file entries, and FillChangeNotifications sorts the whole list again at the end.
        /// </summary>
        List<ChangeNotification> ChangeNotifications;
        /// <summary>
        /// Every Change from StartingLogs followed by every Change from AfterInitLogs, in log
        /// order. The order matters because device prefix changes are collected until the next
        /// firmware version change. It stays null when no log is given.
        /// </summary>
        List<Change> ChangesList;

        /// <summary>
        /// Builds the notification list at once, so the object is complete when the constructor
        /// returns; a null log is accepted and yields only the placeholder entry.
        /// </summary>
        public ChangeManager(LogList _log)
        {
            log = _log;
            ChangeNotifications = new List<ChangeNotification>();

            if (log != null)
            {
                // Flattens two levels: each entry m of a log list contributes all of its
                // ChangesMade. Concat keeps starting-log changes ahead of after-init ones; for
                // example, starting [a, b] and after-init [c] give [a, b, c].
                ChangesList = (from m in log.StartingLogs
                               from c in m.ChangesMade
                               select c)
                                .Concat(from m in log.AfterInitLogs
                                        from c in m.ChangesMade
                                        select c).ToList();

                // Passes the same log just stored in the field, so the null test in
                // FillChangeNotifications and the file searches it triggers agree on one source.
                FillChangeNotifications(log);
            }
            else
            {
                // With no changes to walk, a single placeholder notification is the only entry.
                // FillChangeNotifications is not called here and ChangesList stays null.
                ChangeNotification notification1 = new ChangeNotification("Out of Box", DXMPrefix.DXM100);
                ChangeNotifications.Insert(0, notification1);
            }
        }

        /// <summary>
        /// Turns the de-duplicated changes into notifications. The log argument is tested only for
        /// null: the changes come from ChangesList and the file lookups use the log field, both
        /// fixed by the constructor. A second call adds to the same list, so known file names get
        /// their counts raised rather than new entries. The Sort at the end runs even when log is
        /// null.
        /// </summary>
        public void FillChangeNotifications(LogList log)
        {
            if (log != null)
            {
                // Comma-separated device prefixes seen since the last firmware version change; it
                // is cleared after each such change.
                string versions = "";

                // Unique drops repeated references but keeps first-seen order, which the pairing
                // of prefix changes with the firmware change after them depends on.
                foreach (var change in Unique())
                {
                    // Both spellings of the prefix option feed the list. "Unknown" values are
                    // skipped, so they never reach GetDXMPrefix.
                    if ((change.Name == "_Device prefix" || change.Name == "DXM Prefix") && change.NewValue != "Unknown")
                    {
                        // Example: when "DXM100" and then "DXM150" arrive, versions becomes
                        // "DXM100" and then "DXM100, DXM150".
                        if (string.IsNullOrEmpty(versions) || versions.EndsWith(", "))
                        {
                            versions += change.NewValue;
                        }
                        else
                        {
                            versions += $", {change.NewValue}";
                        }
                    }
                    else if (change.Name == "_Firmware version")
                    {
                        // Drops a trailing ", " so the list handed to GetDXMPrefix ends on a model
                        // name.
                        if (versions.EndsWith(", "))
                        {
                            versions = versions.Substring(0, versions.Length - 2);
                        }

                        // A firmware change with no prefix collected before it makes no
                        // notification. Example: versions "DXM100, DXM150" resolves to DXM100,
                        // because GetDXMPrefix tests DXM100 before DXM150. The firmware NewValue
                        // is the first constructor argument.
                        if (!string.IsNullOrWhiteSpace(versions))
                        {
                            ChangeNotification notification1 = new ChangeNotification(change.NewValue, GetDXMPrefix(versions));
                            // Firmware entries go to the front here and get their final place from
                            // the Sort after the loop, not from getNotificationIndex.
                            ChangeNotifications.Insert(0, notification1);
                        }

                        // Clearing here ties each group of prefixes to exactly one firmware
                        // change. The continue keeps firmware changes out of the file mapping
                        // below.
                        versions = "";
                        continue;
                    }

                    // One change can count against several files. For example, a "Firmware
                    // version:" name yields two entries, and an option containing "_Comms_" yields
                    // the main config file and the hex file.
                    foreach (string fileName in FilesByOption(change.Name, change.DXMPrefixString))
                    {
                        // Matching is by exact file name, so the first change for a file creates
                        // its notification and later ones only add to it.
                        ChangeNotification existingNotification = ExistingNotificationsByOptions(fileName);

                        if (existingNotification != null)
                        {
                            existingNotification.IncreaseChanges(change.Type);
                            continue;
                        }

                        // Prefers the prefix recorded on the matching option in the log's files.
                        // Only when that is Unknown does the change's own DXMPrefixString decide;
                        // for example, "DXM1200" gives DXM1200 and an unlisted string stays
                        // Unknown.
                        DXMPrefix existingPrefix = GetOptionPrefix(change.Name);
                        if (existingPrefix == DXMPrefix.Unknown)
                        {
                            existingPrefix = GetDXMPrefix(change.DXMPrefixString);
                        }

                        ChangeNotification notification2 = new ChangeNotification(fileName, existingPrefix);
                        notification2.IncreaseChanges(change.Type);

                        // Inserting at the computed index keeps the list ordered as it grows. The
                        // new entry has already had its first change counted.
                        ChangeNotifications.Insert(getNotificationIndex(notification2), notification2);
                    }
                }
            }

            // List.Sort uses ChangeNotification's comparison and is not stable, so entries that
            // compare equal may change places relative to each other.
            ChangeNotifications.Sort();
        }

        /// <summary>
        /// Returns the position before the first existing entry that the new one compares less than
        /// or equal to, or the count when there is none. Example: for [A, C] and a new B with A
        /// &lt; B &lt;= C, it returns 1 and B lands between them. An empty list gives 0, and an
        /// entry equal to an existing one goes in front of it.
        /// </summary>
        private int getNotificationIndex(ChangeNotification notification2)
        {
            int indexCounter = 0;
            foreach (ChangeNotification existingNotification in ChangeNotifications)
            {
                indexCounter += 1;

                // indexCounter has already been advanced, so subtracting one gives the current
                // entry's position.
                if (notification2.CompareTo(existingNotification) <= 0) { return indexCounter - 1; }
            }

            return indexCounter;
        }

        /// <summary>
        /// Splits on commas, trims each item, then tests whole items against a fixed order of model
        /// names and returns the first hit. Matching is exact and case-sensitive per item, so
        /// "DXM1200X2" never satisfies the DXM1200 test. Order decides only when several models are
        /// listed: "DXM100, R904M" gives DXMR904M because R904M is tested first. No match gives
        /// Unknown.
        /// </summary>
        public DXMPrefix GetDXMPrefix(string models)
        {
            // String.Split keeps empty items, so "DXM100,,DXM150" yields an empty middle item that
            // matches nothing and does not disturb the other two.
            List<string> deviceList = models.Split(',').Select(p => p.Trim()).ToList();

            DXMPrefix diff = DXMPrefix.Unknown;
            // The list item tested here is "R904M", without the leading DXM, while the enum value
            // returned is DXMR904M.
            if (deviceList.Contains("R904M"))
            {
                diff = DXMPrefix.DXMR904M;
            }
            else if (deviceList.Contains("DXM1200X2"))
            {
                diff = DXMPrefix.DXM1200X2;
            }
            else if (deviceList.Contains("DXM1200B2"))
            {
                diff = DXMPrefix.DXM1200B2;
            }
            else if (deviceList.Contains("DXM1200"))
            {
                diff = DXMPrefix.DXM1200;
            }
            else if (deviceList.Contains("DXM700"))
            {
                diff = DXMPrefix.DXM700;
            }
            else if (deviceList.Contains("DXMR70ER"))
            {
                diff = DXMPrefix.R70ER;
            }
            else if (deviceList.Contains("DXMR50_2M"))
            {
                diff = DXMPrefix.DXMR50_2M;
            }
            else if (deviceList.Contains("DXMR50_1M"))
            {
                diff = DXMPrefix.DXMR50_1M;
            }
            else if (deviceList.Contains("DXMR50"))
            {
                diff = DXMPrefix.DXMR50;
            }
            else if (deviceList.Contains("DXMR904K"))
            {
                diff = DXMPrefix.DXMR904K;
            }
            else if (deviceList.Contains("DXMR1108K"))
            {
                diff = DXMPrefix.DXMR1108K;
            }
            else if (deviceList.Contains("DXM100A1"))
            {
                diff = DXMPrefix.DXM100A1;
            }
            else if (deviceList.Contains("DXM100"))
            {
                diff = DXMPrefix.DXM100;
            }
            else if (deviceList.Contains("DXM150"))
            {
                diff = DXMPrefix.DXM150;
            }
            else if (deviceList.Contains("DXM1500"))
            {
                diff = DXMPrefix.DXM1500;
            }
            else if (deviceList.Contains("DXM1000"))
            {
                diff = DXMPrefix.DXM1000;
            }

            // Still Unknown when no listed name was present, including for an empty string.
            return diff;
        }

        /// <summary>
        /// Linear search for the first notification whose ChangedOption equals the file name
        /// exactly. A null result tells FillChangeNotifications to create a new entry.
        /// </summary>
        ChangeNotification ExistingNotificationsByOptions(string fileName)
        {
            foreach (ChangeNotification existingNotification in ChangeNotifications)
            {
                if (existingNotification.ChangedOption == fileName)
                {
                    return existingNotification;
                }
            }

            return null;
        }

        /// <summary>
        /// Four-character codes that FilesByOption sends to the main config file even when the name
        /// has no ":" or "=". Only the first four characters of a name are compared, so "3018abc"
        /// matches "3018".
        /// </summary>
        List<string> OptionsWithUnknownPrefix = new List<string> {"8831","Visual","3018","3034","3072","3065","3095", "3056",
                                                                  "3066","3067","3057","3026","8827","3127","3155","3102","8823","3039", 
                                                                  "3149","8812","3055","3043","3044","8829","3022","3062","3019","3093",
                                                                  "8828","3110","3092","8809","3106","3060","3103","3085","8825","3156",
                                                                  "3063","3150","3010","8837","3011","3012","8807","3053","8835","8816",
                                                                  "8813","3045","3046","3027","8826","3129","8839","8819","8845","8823", "3150"};

        /// <summary>
        /// Maps one change name to the file names it belongs to. Rules are tested in a fixed order
        /// and the first match wins: firmware, hardware and ladder prefixes; Codesys keywords;
        /// exact Codesys port names; key-value style names; then a search of the log's files. Every
        /// path returns at least one name, with "Unknown file for option" as the fallback, and the
        /// prefix argument matters only for the file search.
        /// </summary>
        List<string> FilesByOption(string name, string prefix)
        {
            // Firmware status and firmware upgrade status both fold into the same "Firmware
            // upgrade" entry, so their counts add up on one notification.
            if (name.StartsWith("Firmware status:")) return new List<string> { "Firmware upgrade" };
            // A firmware version change counts against two files at once.
            if (name.StartsWith("Firmware version:")) { return new List<string> { "Upgrade Firmware from:", "Installed Firmware:" }; }
            if (name.StartsWith("Firmware upgrade status:")) return new List<string> { "Firmware upgrade" };
            if (name.StartsWith("Hardware version:")) return new List<string> { "Hardware version" };
            if (name.StartsWith("Ladder File")) return new List<string> { "Ladder File" };
            
            // Lower-casing makes the keyword tests case-insensitive, so "CODESYS", "Codesys" and
            // "codesys" all match.
            string lowerString = name.ToLower();
            bool isCodesysOption = lowerString.Contains("codesys") 
                || lowerString.Contains("slot") 
                || lowerString.Contains("merge mode") 
                || name.ToLower().Contains(".gpx") 
                || name == "Restarting Codesys";

            // Any name with these keywords, for example "Slot3/Uart1" or a ".GPX" file name, is
            // counted under the single "Codesys" entry before the finer lookup below can run.
            if (isCodesysOption) return new List<string> { "Codesys" };

            // Exact-match lookup in CodesysOptions. A hit such as "3/Uart1" returns one of
            // "Codesys definitions0" to "Codesys definitions3"; null falls through to the rules
            // below.
            var codesysFile = CodesysOptions.GetCodesysFileName(name);
            if (codesysFile != null) return new List<string> { codesysFile };

            // Names holding ":", "=" or the asterisks marker, or starting with a listed
            // four-character code, are treated as main configuration entries. The length guard
            // keeps Substring from throwing on names shorter than four characters.
            if (name.Contains(":") || name.Contains("=") || name.Contains("_asterisks_equals_") || (name.Length >= 4 && OptionsWithUnknownPrefix.Contains(name.Substring(0, 4))))
            {
                // A section marker anywhere in the name adds the hex file as a second target.
                // Matching is case-sensitive, so "api" does not match "API".
                bool isDXMXMLSection = name.Contains("_Comms_")
                                            || name.Contains("_Server_")
                                            || name.Contains("_Cellular_")
                                            || name.Contains("_NG_")
                                            || name.Contains("_Ethernet_")
                                            || name.Contains("TCPClient")
                                            || name.Contains("TCPServer")
                                            || name.Contains("_UDP_")
                                            || name.Contains("SubUUID")
                                            || name.Contains("Profinet")
                                            || name.Contains("API")
                                            || name.Contains("SMS")
                                            || name.Contains("Serial_COM")
                                            || name.Contains("J1939_Slave");

                if (isDXMXMLSection)
                {
                    return new List<string> { "Main config file", "Hex file to verify" };
                }
                else
                {
                    return new List<string> { "Main config file" };
                }
            }

            // Names of four characters or fewer that get this far skip the file search and receive
            // the fallback.
            if (name.Length > 4)
            {
                // Any prefix string that contains DXMR904M is normalised to exactly that text, so
                // the R90x file set is searched for it.
                prefix = prefix.Contains("DXMR904M") ? "DXMR904M" : prefix;
                
                List<string> fileNames = new List<string>();

                if (prefix == "DXMR904M")
                {
                    // Searches R90xFiles for an option with exactly this name. The break stops at
                    // the first file that holds it, so at most one name comes back from either
                    // search.
                    foreach (LogFile file in log.R90xFiles) 
                    {
                        if (file.Options.Exists(p => p.Name == name)) 
                        { 
                            fileNames.Add(file.Name);
                            break;
                        }
                    }
                }
                else
                {
                    // The same search over the general Files list, for every prefix other than
                    // DXMR904M.
                    foreach (LogFile file in log.Files)
                    {
                        if (file.Options.Exists(p => p.Name == name))
                        {
                            fileNames.Add(file.Name);
                            break;
                        }
                    }
                }

                // No file holds the option, so the caller still gets one entry to count the change
                // under.
                if (fileNames.Count == 0) { return new List<string> { "Unknown file for option" }; }
                return fileNames;
            }
            return new List<string> { "Unknown file for option" };
        }

        /// <summary>
        /// Returns the DXMPrefix of the first option, in file order, whose Name equals the argument
        /// and whose prefix is not Unknown; otherwise returns Unknown. FillChangeNotifications
        /// passes the change name here.
        /// </summary>
        DXMPrefix GetOptionPrefix(string fileName)
        {
            if (log == null)
            {
                // With no log, the options come from a configuration parsed from an embedded
                // resource string and passed through Inputs.Init. The parse is repeated on every
                // such call.
                MainFile configFile1 = MainFile.CreateFromStreamReader(new System.IO.StringReader(DXMXML.Properties.Resources.RS_210_XC_Clicker), AuxSchema.AuxOpts);
                Inputs inputs1 = new Inputs().Init(configFile1, null, new CellularStatus());

                foreach (FileProperties file in inputs1.Files)
                {
                    foreach (Option option in file.Options)
                    {
                        if (option.Name == fileName && option.DXMPrefix != DXMPrefix.Unknown)
                        {
                            return option.DXMPrefix;
                        }
                    }
                }

                return DXMPrefix.Unknown;
            }

            // Only log.Files is searched here, not R90xFiles.
            foreach (LogFile logFile in log.Files)
            {
                foreach (Option option in logFile.Options)
                {
                    if (option.Name == fileName && option.DXMPrefix != DXMPrefix.Unknown)
                    {
                        return option.DXMPrefix;
                    }
                }
            }
            return DXMPrefix.Unknown;
        }

        /// <summary>
        /// Copies ChangesList, dropping repeats while keeping first-seen order. Change does not
        /// override Equals, so Contains compares references: two separate Change objects with equal
        /// values both stay. Each Contains scans the result built so far, so n changes cost up to
        /// about n*n/2 comparisons.
        /// </summary>
        List<Change> Unique()
        {
            List<Change> changes = new List<Change>();

            foreach (Change change in ChangesList)
            {
                if (!changes.Contains(change)) { changes.Add(change); }
            }
            return changes;
        }     
        
        /// <summary>
        /// Builds a new list of known file names on each call, so callers may change the result.
        /// Not every name here is a key of Prefixes; "Main config file", for example, is not, so
        /// lookups into Prefixes should use ContainsKey or TryGetValue.
        /// </summary>
        public  List<String> FileNames()
        {
            
            return new List<string> {  "Additional registers", "Additional registers list", "Additional registers navigation", "Codesys", "Configure RTU", "Configure RTU bus", "Constant Registers", "Control Registers", "Copy Register", 
                                       "Copy Register list", "Copy Register navigation", "DXM Configuration Utility", "Digital Registers", "Event log", "Firmware Hex", "Floating Point Registers", "Floating Point Registers", "Hardware", "Hardware version", 
                                       "Hex file to verify", "License", "License version", "Main config file", "Mathlogic", "Maths options", "Pulse counters", "Python Scripting", "Screen Layout", "Screen arrangement", "Scripting engine", "Timers", "Timers list", 
                                       "Upgrade Firmware from:", "User change log", "Virtual Registers", "Write RTU", "Write RTU bus", "Open security", "Open security global format", "Open security list", "Open security table", "Analog inputs definitions", "Digital outputs definitions", 
                                       "Brand", "Box screen", "Language translation", "R36 definitions", "Rockwell definitions", "R90x definitions", "Ethernet Notifications", "Modem Notifications", "RTU Notifications", "PLC Notifications", "Build Number", 
                                       "BuiltIn File Transfer", "CCRegisterOptions Enable", "CMS1 Start", "CMS1 End", "CMS2 Start", "CMS2 End", "FloatRegisterOptions Enable", "IntRegisterOptions Enable", "VirtualRegisterOptions Enable", "Configuration code version", "BACnet", 
                                       "Analog inputs", "Analog outputs", "Digital inputs", "Digital outputs", "Fans", "Door switch", "Fire", "Flood", "Ignition", "Low battery", "Main power", "Photoeye", "Smoke", "Temperature", "Valves", "Waterside" };
        }

        /// <summary>
        /// Maps file names to the device models that carry them, built anew on each call. Keys must
        /// stay unique: a repeated key makes the collection initializer throw ArgumentException
        /// when the method runs. The default comparer is case-sensitive, so "timers list" would not
        /// find "Timers list".
        /// </summary>
        public static Dictionary<string, List<DXMPrefix>> Prefixes()
        {
            Dictionary<string, List<DXMPrefix>> dict = new Dictionary<string, List<DXMPrefix>>()
            {
                { "Additional registers", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Additional registers list", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Additional registers navigation", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "CCRegisterOptions Enable", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Codesys", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM1500, DXMPrefix.R70ER, DXMPrefix.DXMR50,
                                                                                 DXMPrefix.DXMR50_1M, DXMPrefix.DXMR50_2M, DXMPrefix.DXMR904K, DXMPrefix.DXMR904M, DXMPrefix.DXMR1108K, DXMPrefix.DXMR90x } },
                { "Configure RTU", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM100A1 }  },
                { "Configure RTU bus", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM100A1 }  },
                { "Constant Registers", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Control Registers", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Copy Register", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Copy Register list", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Copy Register navigation", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "DXM Configuration Utility", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Digital Registers", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Event log", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Floating Point Registers", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "FloatRegisterOptions Enable", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "IntRegisterOptions Enable", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Mathlogic", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Maths options", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Open security", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "Open security global format", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "Open security list", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "Open security table", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "Pulse counters", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Python Scripting", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "R36 definitions", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "Rockwell definitions", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "R90x definitions", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "Timers", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Timers list", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Virtual Registers", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "VirtualRegisterOptions Enable", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150 }  },
                { "Write RTU", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM100A1 }  },
                { "Write RTU bus", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM100A1 }  },
                { "Build Number", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "BuiltIn File Transfer", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "CMS1 Start", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "CMS1 End", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "CMS2 Start", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "CMS2 End", new List<DXMPrefix>{ DXMPrefix.DXM100, DXMPrefix.DXM150, DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2 }  },
                { "Hardware version", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM150, DXMPrefix.DXM100, DXMPrefix.DXM100A1 }  },
                { "License", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM150, DXMPrefix.DXM100, DXMPrefix.DXM100A1 }  },
                { "Configuration code version", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM150, DXMPrefix.DXM100, DXMPrefix.DXM100A1 }  },
                { "BACnet", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM150, DXMPrefix.DXM100, DXMPrefix.DXM100A1, DXMPrefix.R70ER }  },
                { "Ethernet Notifications", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM150, DXMPrefix.DXM100, DXMPrefix.DXM100A1 }  },
                { "Modem Notifications", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM150, DXMPrefix.DXM100, DXMPrefix.DXM100A1 }  },
                { "RTU Notifications", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM150, DXMPrefix.DXM100, DXMPrefix.DXM100A1 }  },
                { "PLC Notifications", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM150, DXMPrefix.DXM100, DXMPrefix.DXM100A1 }  },
                { "SMTP Notifications", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM150, DXMPrefix.DXM100, DXMPrefix.DXM100A1 }  },
                { "SMS Notifications", new List<DXMPrefix>{ DXMPrefix.DXM1500, DXMPrefix.DXM1000, DXMPrefix.DXM700, DXMPrefix.DXM1200, DXMPrefix.DXM1200B2, DXMPrefix.DXM1200X2, DXMPrefix.DXM150, DXMPrefix.DXM100, DXMPrefix.DXM100A1, DXMPrefix.R70ER }  },
                { "Analog inputs", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Analog inputs definitions", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M, DXMPrefix.DXMR1108K, DXMPrefix.DXMR904K }  },
                { "Analog outputs", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Digital inputs", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Digital outputs", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Digital outputs definitions", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M, DXMPrefix.DXMR1108K, DXMPrefix.DXMR904K }  },
                { "Brand", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M, DXMPrefix.DXMR1108K, DXMPrefix.DXMR904K }  },
                { "Box screen", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M, DXMPrefix.DXMR1108K, DXMPrefix.DXMR904K }  },
                { "Fans", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Door switch", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Fire", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Flood", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Ignition", new List<DXMPrefix>{ DXMPrefix.DXMR904M, DXMPrefix.DXMR90x}  },
                { "Language translation", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M, DXMPrefix.DXMR1108K, DXMPrefix.DXMR904K }  },
                { "Low battery", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Main power", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Photoeye", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Screen Layout", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M, DXMPrefix.DXMR904K }  },
                { "Screen arrangement", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M, DXMPrefix.DXMR1108K, DXMPrefix.DXMR904K }  },
                { "Smoke", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Temperature", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Valves", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Waterside", new List<DXMPrefix>{ DXMPrefix.DXMR90x, DXMPrefix.DXMR904M }  },
                { "Firmware version", new List<DXMPrefix>{ DXMPrefix.DXM100 }  }
       
            };

            return dict;
        }
    }
}
