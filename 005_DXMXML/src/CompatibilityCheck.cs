/*
 * Decides whether a configuration built for one device model can move to another, and holds
 * per-model tables for RTU ports, IO-Link bus counts and feature flags. IsCompatible first loads
 * the target's register ranges and the first UART bus rate into static fields. It then dispatches
 * on the source model to a CompatibleFrom method, which switches on the target and returns false
 * at the first blocking setting. ValidRegID and ValidPollTimeRTU read those static fields, so they
 * answer for the latest IsCompatible call. RemoveDeprecatedFeatures edits a configuration in place
 * and reports what it cleared.
 */
using System.Linq;
using System;
using System.Collections.Generic;

namespace DXMXML
{
    public static class CompatibilityCheck
    {
        /// <summary>
        /// Inclusive register ID ranges for the target device. Each cross-device IsCompatible call
        /// overwrites them and ValidRegID reads them; being static, they are shared by every
        /// caller.
        /// </summary>
        static int firstInt;
        static int lastInt;
        static int firstFloat;
        static int lastFloat;
        static int firstVirt;
        static int lastVirt;
        /// <summary>
        /// Optional second integer range; ValidRegID uses it only when both ends are set.
        /// </summary>
        static int? firstInt2;
        static int? lastInt2;
        /// <summary>
        /// Rate of the configuration's first UART bus, used by ValidPollTimeRTU as the lower bound
        /// for non-zero times.
        /// </summary>
        static double uartLineSilence;

        /// <summary>
        /// Unpacks the six sections of a MainFile and forwards them to the overload below.
        /// </summary>
        public static bool IsCompatible(MainFile configFile, FirmwareNotification.DXMPrefix fromDevice, FirmwareNotification.DXMPrefix toDevice)
        {
            return IsCompatible(
                configFile.RegisterFile,
                configFile.ActionRuleFile,
                configFile.RTUMapFile,
                configFile.ConfigurationManager,
                configFile.ScheduleFile,
                configFile.ExternalCommsFile,
                fromDevice,
                toDevice);
        }

        /// <summary>
        /// Returns true for the same model or an Unknown source. Otherwise it loads the target's
        /// limits and hands the decision to the source model's rule method, and a source value
        /// without a case returns false.
        /// </summary>
        public static bool IsCompatible(
            RegisterFile registerFile,
            ActionRuleFile actionRuleFile,
            RTUMapFile rtuMapFile,
            ConfigurationManager configurationManager,
            ScheduleFile scheduleFile,
            ExternalCommsFile externalCommsFile,
            FirmwareNotification.DXMPrefix fromDevice,
            FirmwareNotification.DXMPrefix toDevice)
        {
            if (fromDevice == toDevice) //no change, compatible
            {
                return true;
            }

            // Keys are the enum name; for example, DXMPrefix.DXM150 gives "DXM150". These lookups
            // run before the switch for every cross-device pair, including Unknown sources and
            // pairs whose rule method never calls ValidRegID.
            firstInt = registerFile.FirstIntRegisterOptions[toDevice.ToString()];
            lastInt = registerFile.LastIntRegisterOptions[toDevice.ToString()];

            firstFloat = registerFile.FirstFloatRegisterOptions[toDevice.ToString()];
            lastFloat = registerFile.LastFloatRegisterOptions[toDevice.ToString()];

            firstVirt = registerFile.FirstVirtualRegisterOptions[toDevice.ToString()];
            lastVirt = registerFile.LastVirtualRegisterOptions[toDevice.ToString()];

            // These two may come back null; ValidRegID then ignores the second integer range.
            firstInt2 = registerFile.SecondIntRegSetFirstOptions[toDevice.ToString()];
            lastInt2 = registerFile.SecondIntRegSetLastOptions[toDevice.ToString()];

            // Index 0 is read for every cross-device pair, so the configuration is assumed to hold
            // at least one UART bus. The same bus's Port is the single port many rule branches
            // below require.
            uartLineSilence = configurationManager.AllUARTBuses[0].RateDouble;

            // Each source model has its own rule method, which handles the target inside its own
            // switch.
            switch (fromDevice)
            {
                case FirmwareNotification.DXMPrefix.DXM100:
                    return CompatibleFromDXM100(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXM100A1:
                    return CompatibleFromDXM100A1(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXM150:
                    return CompatibleFromDXM150(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXM700:
                    return CompatibleFromDXM700(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXM1000:
                    return CompatibleFromDXM1000( registerFile,actionRuleFile,rtuMapFile,configurationManager,scheduleFile,externalCommsFile,  toDevice);
                case FirmwareNotification.DXMPrefix.DXM1200:
                    return CompatibleFromDXM1200(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                    return CompatibleFromDXM1200B2(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    return CompatibleFromDXM1200X2(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXM1500:
                    return CompatibleFromDXM1500(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.R70ER:
                    return CompatibleFromR70ER(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXMR50:
                    return CompatibleFromDXMR50(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXMR50_1M:
                    return CompatibleFromDXMR50_1M(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXMR50_2M:
                    return CompatibleFromDXMR50_2M(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXMR904K:
                    return CompatibleFromDXMR904K(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    return CompatibleFromDXMR904M(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXMR90x:
                    return CompatibleFromDXMR90x(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.DXMR1108K:
                    return CompatibleFromDXMR1108K(registerFile, actionRuleFile, rtuMapFile, configurationManager, scheduleFile, externalCommsFile, toDevice);
                case FirmwareNotification.DXMPrefix.Unknown:
                    return true; //unknown means effectively defaulting to compatible
                default:
                    // Reached only for a source value that has no case above.
                    return false;

            }
        }

        /// <summary>
        /// True when the ID falls in any inclusive range for the target. Example with an integer
        /// range 1 to 100 and a float range 1001 to 1100: IDs 100 and 1001 pass, and 101 fails
        /// unless the virtual or second integer range covers it. Results reflect the latest
        /// IsCompatible call.
        /// </summary>
        public static bool ValidRegID(int regID)
        {
            if ((regID >= firstInt && regID <= lastInt) ||
                (regID >= firstFloat && regID <= lastFloat) ||
                (regID >= firstVirt && regID <= lastVirt) ||
                (firstInt2 != null && lastInt2 != null && regID >= firstInt2 && regID <= lastInt2))
            {
                return true;
            }

            return false;
        }

        public static bool ValidPollTimeRTU(double pollTime)
        {
            // Times under 0.0001 count as unset and pass; any other time must be at least the
            // first bus rate. Example with uartLineSilence 0.05: 0 passes, 0.02 fails and 0.05
            // passes.
            return pollTime < 0.0001 || pollTime >= uartLineSilence;
        }

        /// <summary>
        /// Clears deprecated email settings directly on configFile and adds one label per group
        /// found, in a fixed order: mail server, email recipients, threshold recipients, verbose
        /// emails. Returns true when the list is not empty. After one call the same file yields
        /// false and an empty list, because every tested value has been cleared.
        /// </summary>
        public static bool RemoveDeprecatedFeatures(MainFile configFile, out List<string> deprecatedFeaturesFound)
        {
            deprecatedFeaturesFound = new List<string>();

            // Only a non-empty SMTP string counts, and it is cleared to an empty string.
            if (!string.IsNullOrEmpty(configFile.ExternalCommsFile.MainEmailServer.SMTPString))
            {
                configFile.ExternalCommsFile.MainEmailServer.SMTPString = "";
                deprecatedFeaturesFound.Add("Notifications - Mail Server Settings");
            }

            // If any recipient has a name, subject or message, every recipient is blanked, not
            // only the filled ones, and the label is added once.
            if (configFile.ExternalCommsFile.EmailRecipients.Any(email => !string.IsNullOrEmpty(email.Name) || !string.IsNullOrEmpty(email.Subject) || !string.IsNullOrEmpty(email.Message)))
            {
                foreach (EMailRecipient email in configFile.ExternalCommsFile.EmailRecipients)
                {
                    email.Name = "";
                    email.Subject = "";
                    email.Message = "";
                }

                deprecatedFeaturesFound.Add("Notifications - Email Recipients");
            }


            // The flags let the loop clear every rule first and then add each label at most once,
            // however many rules had the setting.
            bool thresholdEmailRecipientFound = false;
            bool thresholdVerboseEmailFound = false;
            foreach (var rule in configFile.ActionRuleFile.ThresholdRules)
            {
                // Every recipient on every threshold rule is switched off. This is the same SendTo
                // flag that many CompatibleFrom branches refuse, so running this first lets those
                // checks pass.
                foreach (var email in rule.EMailRecipientCollection)
                {
                    if (email.SendTo)
                    {
                        email.SendTo = false;
                        thresholdEmailRecipientFound = true;
                    }
                }

                if (rule.VerboseEmailMessage)
                {
                    rule.VerboseEmailMessage = false;
                    thresholdVerboseEmailFound = true;
                }
            }

            if (thresholdEmailRecipientFound)
            {
                deprecatedFeaturesFound.Add("Thresholds - Email Recipients");
            }

            if (thresholdVerboseEmailFound)
            {
                deprecatedFeaturesFound.Add("Thresholds - Verbose Emails");
            }

            return (deprecatedFeaturesFound.Count > 0);
        }

        #region Ports & RTU Bus Counts

        /// <summary>
        /// Built anew on every get, so SupportsRTUPort and RTUBusCount, which read it twice, build
        /// two copies per call. Keys are RTU port numbers and values are display names. Models
        /// without a key, such as DXM100, have no listed ports. DXMR904M starts at port 1, so port
        /// 0 is not supported there.
        /// </summary>
        public static Dictionary<FirmwareNotification.DXMPrefix, Dictionary<ushort, string>> RTUBusPortsByDevice
        {
            get
            {
                return new Dictionary<FirmwareNotification.DXMPrefix, Dictionary<ushort, string>>
                {
                    {FirmwareNotification.DXMPrefix.DXM700, new Dictionary<ushort, string> {{0, "Port 0"}}},
                    {FirmwareNotification.DXMPrefix.DXM1200, new Dictionary<ushort, string> {{0, "Port 0"}}},
                    {FirmwareNotification.DXMPrefix.DXM1200B2, new Dictionary<ushort, string> {{0, "Port 0"}, {5, "Radio (Port 5)"}}},
                    {FirmwareNotification.DXMPrefix.DXM1200X2, new Dictionary<ushort, string> {{0, "Port 0"}, {1, "Port 1"}, {2, "Port 2"}, {3, "Port 3"}, {4, "Port 4"}, {5, "Radio (Port 5)"}}},
                    {FirmwareNotification.DXMPrefix.R70ER, new Dictionary<ushort, string> {{0, "Port 0"}}},
                    {FirmwareNotification.DXMPrefix.DXMR50_1M, new Dictionary<ushort, string> {{0, "Input Port 1"}}},
                    {FirmwareNotification.DXMPrefix.DXMR50_2M, new Dictionary<ushort, string> {{0, "Input Port 1"}, {1, "Input Port 2"}}},
                    {FirmwareNotification.DXMPrefix.DXMR904M, new Dictionary<ushort, string> { {1, "Port 1"}, {2, "Port 2"}, {3, "Port 3"}, {4, "Port 4"}}},
                    {FirmwareNotification.DXMPrefix.DXMR90x, new Dictionary<ushort, string> {{0, "Port 0"}, {1, "Port 1"}, {2, "Port 2"}, {3, "Port 3"}, {4, "Port 4"}}}
                };
            }
        }

        /// <summary>
        /// DXM1200B2 and DXM1200X2 return "485" from their own table. Other models return "4" when
        /// UsesRTUDev is true and "485" otherwise; for example, DXM700 gives "4", while R70ER and
        /// Unknown give "485".
        /// </summary>
        public static string GetRTUBusCommTypeByDevice(FirmwareNotification.DXMPrefix deviceModel)
        {

            Dictionary<FirmwareNotification.DXMPrefix, string> rs485 = new Dictionary<FirmwareNotification.DXMPrefix, string>
            {
                {FirmwareNotification.DXMPrefix.DXM1200B2, "485"},
                {FirmwareNotification.DXMPrefix.DXM1200X2, "485"}
            };

            if (rs485.ContainsKey(deviceModel))
            {
                return rs485[deviceModel];
            }
            else if (UsesRTUDev(deviceModel))
            {
                return "4";
            }
            else
            {
                return "485";
            }
                
        }

        /// <summary>
        /// True only when the model has an entry and that entry has the port. For example,
        /// DXM1200B2 supports ports 0 and 5 but not 1.
        /// </summary>
        public static bool SupportsRTUPort(FirmwareNotification.DXMPrefix deviceModel, ushort port)
        {
            return RTUBusPortsByDevice.ContainsKey(deviceModel) && RTUBusPortsByDevice[deviceModel].ContainsKey(port);
        }

        /// <summary>
        /// Number of listed ports: for example, 6 for DXM1200X2, 2 for DXMR50_2M and 0 for any
        /// model without an entry.
        /// </summary>
        public static int RTUBusCount(FirmwareNotification.DXMPrefix deviceModel)
        {
            if (RTUBusPortsByDevice.ContainsKey(deviceModel))
            {
                return RTUBusPortsByDevice[deviceModel].Count;
            }

            return 0;
        }

        public static bool UsesRTUBus(FirmwareNotification.DXMPrefix deviceModel)
        {
            // Any model with at least one listed port counts as using the RTU bus, so DXMR50, with
            // no entry, gives false.
            return RTUBusCount(deviceModel) > 0;
        }

        #endregion

        #region IO-Link Bus Counts

        /// <summary>
        /// IO-Link bus counts per model; models absent here have none.
        /// </summary>
        static Dictionary<FirmwareNotification.DXMPrefix, ushort> IOLinkBusCounts = new Dictionary<FirmwareNotification.DXMPrefix, ushort>
        {
            {FirmwareNotification.DXMPrefix.DXMR904K, 4 },
            {FirmwareNotification.DXMPrefix.DXMR1108K, 8 }
        };

        /// <summary>
        /// Largest listed count, 8 from DXMR1108K. Enumerable.Max throws InvalidOperationException
        /// if the dictionary is ever emptied.
        /// </summary>
        public static ushort MaxIOBusCount { get { return IOLinkBusCounts.Values.Max(); } }

        /// <summary>
        /// Returns 4 for DXMR904K, 8 for DXMR1108K and 0 otherwise. UsesIOLink is true exactly when
        /// this is above zero.
        /// </summary>
        public static ushort IOLinkBusCount(FirmwareNotification.DXMPrefix deviceModel)
        {
            if (IOLinkBusCounts.ContainsKey(deviceModel))
            {
                return IOLinkBusCounts[deviceModel];
            }

            return 0;
        }

        public static bool UsesIOLink(FirmwareNotification.DXMPrefix deviceModel)
        {
            return IOLinkBusCount(deviceModel) > 0;
        }

        #endregion

        #region Uses RTUDev?

        /// <summary>
        /// False only for R70ER, DXMR904M, DXMR90x and Unknown. Any other value counts as using
        /// RTUDev, including models not named anywhere in this file.
        /// </summary>
        public static bool UsesRTUDev(FirmwareNotification.DXMPrefix deviceModel)
        {
            return !new List<FirmwareNotification.DXMPrefix> { FirmwareNotification.DXMPrefix.R70ER, FirmwareNotification.DXMPrefix.DXMR904M, FirmwareNotification.DXMPrefix.DXMR90x, FirmwareNotification.DXMPrefix.Unknown }.Contains(deviceModel);
        }

        #endregion

        #region Uses Register Abstraction

        /// <summary>
        /// Public and changeable: adding or removing a model here changes UsesRegisterAbstraction
        /// for every caller.
        /// </summary>
        public static List<FirmwareNotification.DXMPrefix> DevicesWithRegisterAbstraction = new List<FirmwareNotification.DXMPrefix>
        {
            FirmwareNotification.DXMPrefix.DXMR50,
            FirmwareNotification.DXMPrefix.DXMR50_1M,
            FirmwareNotification.DXMPrefix.DXMR50_2M
        };

        /// <summary>
        /// True for the three DXMR50 variants listed above and for nothing else unless the list is
        /// changed.
        /// </summary>
        public static bool UsesRegisterAbstraction(FirmwareNotification.DXMPrefix deviceModel)
        {
            return DevicesWithRegisterAbstraction.Contains(deviceModel);
        }

        #endregion

        #region Compatible From List

        /// <summary>
        /// Rules for moving a DXM100 configuration. DXM100A1, DXM150, the DXM1500/700/1200 family,
        /// DXM1000, R70ER, DXMR904M and DXMR90x each have their own blocking checks, and any other
        /// target returns false. Each check returns at the first setting in use, so the order of
        /// checks changes only how soon the answer comes.
        /// </summary>
        static bool CompatibleFromDXM100(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            // Its Baud and Parity are the values that the DXMR904M and DXMR90x branches below
            // require the Modbus slave to keep.
            RTUServer defaultRTUServer = new RTUServer(); //create default server config for quick compare
            
            switch (toDevice)
            {
                // DXM100A1 refuses J1939 rules, Modbus TCP rules, script sockets, non-Cell push,
                // short push intervals, HE and MasterMode buffers. Register IDs are not checked
                // for this target.
                case FirmwareNotification.DXMPrefix.DXM100A1:
                    // A single J1939 read or write rule is enough to refuse the target.
                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.ModbusTCPManager.ModbusTCPReadRules.Count > 0 || rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count > 0)
                    {
                        return false;
                    }

                    // The script's TCP server, TCP client and UDP must all be off.
                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // HTTP push must be set to Cell, and HTTPPush.IntervalTimeSpan, a static
                    // member of HTTPPush rather than a value from externalCommsFile, must be zero
                    // or at least 15 minutes. Example: 5 minutes fails, while 0 or 20 minutes
                    // pass.
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Cell || (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks && HTTPPush.IntervalTimeSpan.Ticks < new TimeSpan(0, 15, 0).Ticks))
                    {
                        return false;
                    }

                    // Any HE value above 0, or a MasterMode selection other than Buffer43None,
                    // blocks the move.
                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // Reaching break leads to the final return true, so the checks above are the
                    // only ones for DXM100A1.
                    break;

                // For DXM150 only J1939 rules block; every other setting carries over.
                case FirmwareNotification.DXMPrefix.DXM150:
                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    break;
                
                // Five targets share one branch: SMS recipients, threshold email recipients and
                // J1939 rules block them.
                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    // A recipient counts as in use when its XMLName, phone or message is
                    // non-empty; one such recipient among many is enough to fail.
                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    // Any threshold rule with a recipient set to SendTo fails the move.
                    // RemoveDeprecatedFeatures clears these flags, and it also clears the SMTP
                    // string and email recipients, which no branch tests.
                    foreach (var rule in actionRuleFile.ThresholdRules)
                    {
                        if (rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo))
                        {
                            return false;
                        }
                    }

                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    break;

                // DXM1000 shares the SMS and threshold email checks but has no J1939 test, so
                // J1939 rules pass for this target.
                case FirmwareNotification.DXMPrefix.DXM1000:
                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    foreach (var rule in actionRuleFile.ThresholdRules)
                    {
                        if (rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo))
                        {
                            return false;
                        }
                    }

                    break;
                // R70ER has the longest list: Ethernet push, no J1939, HE and MasterMode limits,
                // every map on the first UART bus port, no UTC-zero cloud pushes, empty schedules,
                // Profinet off, a full HTTP log, no enabled logs, a zero time zone without DST, no
                // ordered display registers and no SMS.
                case FirmwareNotification.DXMPrefix.R70ER:
                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    foreach (var rule in actionRuleFile.ThresholdRules)
                    {
                        if (rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo))
                        {
                            return false;
                        }
                    }

                    // Only Ethernet push is accepted, so Cell or any other type fails.
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE == 1 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // Every read map must sit on the port of AllUARTBuses[0]; a single map on
                    // another port fails.
                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    // Write maps follow the same one-port rule. With the first bus on port 0, a
                    // write map on port 1 fails.
                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    // Only in-use local registers are checked, and either UTC-zero push setting
                    // blocks the move.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero
                            || local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero_Write)
                        {
                            return false;
                        }
                    }

                    // Any weekly, one-time or holiday event, or an enabled dynamic scheduler,
                    // blocks the move.
                    if (scheduleFile.WeeklyEvents.Count > 0 || scheduleFile.OneTimeEvents.Count > 0 || scheduleFile.Holidays.Count > 0 || scheduleFile.SchedulerControl.DynamicSchedulerEnabled)
                    {
                        return false;
                    }

                    // RemoveDeprecatedFeatures leaves Profinet alone, so clearing email settings
                    // does not help this test.
                    if (externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    // HTTPLog.Full must be exactly 1; 0 or any other value fails.
                    if (externalCommsFile.HTTPLog.Full != 1)
                    {
                        return false;
                    }

                    // One enabled data or event log of any kind is enough to fail.
                    if (externalCommsFile.DataAndEventLogs.Any(log => log.EnabledBool))
                    {
                        return false;
                    }

                    // The zone is compared through its integer value, so only the member equal to
                    // 0 passes, and DST must be off as well.
                    if ((int)configurationManager.AstroClock.ZoneEnum != 0 || configurationManager.AstroClock.DSTBool)
                    {
                        return false;
                    }

                    // A display register entry blocks only when it has a non-zero LocalRegister
                    // and a DisplayOrder above 0. Entries with register 0 or order 0 are ignored.
                    if (registerFile.DisplayRegisterCollection.Where(x => (x.LocalRegister != 0 && x.DisplayOrder > 0)).Count() > 0)
                    {
                        return false;
                    }

                    // This is the last R70ER check; reaching the break means the move is allowed.
                    if (externalCommsFile.MainServerParams.SMS > 0)
                    {
                        return false;
                    }

                    break;

                // DXMR904M needs default or empty settings almost everywhere, and it is the only
                // branch of this method that checks register IDs against the target ranges.
                // Required: no SMS or threshold email, no J1939, default slave baud and parity, no
                // HE or buffer, no enabled logs, no RTU maps, valid IDs with zero cloud and LCD
                // settings, a zero push interval, UDP console, Profinet and script sockets off,
                // and DHCP equal to 1.
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    foreach (var rule in actionRuleFile.ThresholdRules)
                    {
                        if (rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo))
                        {
                            return false;
                        }
                    }

                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    // Comparing against a fresh RTUServer means any change from the default baud
                    // or parity fails, whatever the new value.
                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // Same rule as the R70ER branch, written as a loop: any enabled log refuses
                    // the target.
                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }

                    // Unlike the R70ER branch, which only requires maps to share one port, this
                    // target accepts no RTU read or write maps at all.
                    if (rtuMapFile.ReadMaps.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.WriteMaps.Count > 0)
                    {
                        return false;
                    }

                    // Register IDs are checked against the ranges IsCompatible loaded for
                    // DXMR904M.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        // The casts mean any non-zero member fails, for example a register with an
                        // LCD permission or any cloud push setting.
                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    // Any positive push interval fails, so only a zero interval passes for this
                    // target.
                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    // Both the UDP console and Profinet must be off; either one enabled returns
                    // false.
                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled || externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // DHCP must be exactly 1; 0 or 2 fails.
                    if (externalCommsFile.MainServerParams.DHCP != 1)
                    {
                        return false;
                    }

                    break;

                // DXMR90x uses a shorter list than DXMR904M. RTU maps, register settings, push
                // interval and DHCP are not checked, but push must be Ethernet.
                case FirmwareNotification.DXMPrefix.DXMR90x:
                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    // The same threshold email test as the loops above, written as one nested Any.
                    if (actionRuleFile.ThresholdRules.Any(rule => rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo)))
                    {
                        return false;
                    }

                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    // The fresh RTUServer above supplies the default baud and parity that the
                    // slave must still have.
                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }
                    break;

                // Targets without a case here, for example DXMR50 or DXMR904K, are refused.
                default:
                    return false;
            }

            // Reached only after the target's branch found nothing blocking.
            return true;
        }

        /// <summary>
        /// Rules for a DXM1000 source. DXM100A1, DXM100 and DXM150 get register ID and RTU timing
        /// checks against the target ranges. The DXM1500/700/1200 family only refuses J1939 rules.
        /// R70ER, DXMR904M and DXMR90x repeat the feature checks used for a DXM100 source, with
        /// MQTT tests in place of the SMS and email ones for the two R90 targets; other targets
        /// fail.
        /// </summary>
        static bool CompatibleFromDXM1000(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            RTUServer defaultRTUServer = new RTUServer(); //create default server config for quick compare

            switch (toDevice) 
            {
                // Besides the feature checks the DXM100 source applies to DXM100A1, every register
                // reference must fit the target ranges and every RTU time must pass
                // ValidPollTimeRTU.
                case FirmwareNotification.DXMPrefix.DXM100A1:
                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.ModbusTCPManager.ModbusTCPReadRules.Count > 0 || rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // The push interval rule: zero passes, 1 to 14 minutes and 59 seconds fails,
                    // and 15 minutes or more passes, provided push is set to Cell.
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Cell || (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks && HTTPPush.IntervalTimeSpan.Ticks < new TimeSpan(0, 15, 0).Ticks))
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // In-use local register IDs must lie in a range that IsCompatible loaded for
                    // the target.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    // Each copy rule's LastReg must be a valid target ID.
                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    // Each math rule's SecondRegister and ResultRegister must both be valid target
                    // IDs.
                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    // Read maps are tested on UpperLocalRegister and on their Poll time; with a
                    // first bus rate of 0.05, a Poll of 0.02 fails.
                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    // Write maps also put MinQuiet and MaxQuiet through the poll-time rule, so
                    // each must be near zero or at least the first bus rate.
                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    break;

                // No J1939 or feature checks apply to DXM100; the move depends only on register
                // IDs, RTU timing and Modbus TCP register references.
                case FirmwareNotification.DXMPrefix.DXM100:
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    // Modbus TCP read and write rules are tested on UpperLocalReg against the same
                    // target ranges.
                    foreach (var mtcpRead in rtuMapFile.ModbusTCPManager.ModbusTCPReadRules)
                    {
                        if (!ValidRegID(mtcpRead.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpWrite in rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules)
                    {
                        if (!ValidRegID(mtcpWrite.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    break;
                    
                // DXM150 runs the same register and timing checks as DXM100, then refuses J1939
                // rules.
                case FirmwareNotification.DXMPrefix.DXM150:
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpRead in rtuMapFile.ModbusTCPManager.ModbusTCPReadRules)
                    {
                        if (!ValidRegID(mtcpRead.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpWrite in rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules)
                    {
                        if (!ValidRegID(mtcpWrite.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    break;

                // From a DXM1000, the DXM1500, DXM700 and DXM1200 family refuses only J1939 rules.
                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }
                    
                    break;

                // The R70ER checks here match the DXM100 source's R70ER branch, without the SMS
                // and threshold email tests.
                case FirmwareNotification.DXMPrefix.R70ER:
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE == 1 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // All RTU maps must share the port of the first UART bus; for example, maps on
                    // ports 0 and 2 fail when that bus is on port 0.
                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero
                            || local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero_Write)
                        {
                            return false;
                        }
                    }

                    // Schedules must be completely empty and the dynamic scheduler off.
                    if (scheduleFile.WeeklyEvents.Count > 0 || scheduleFile.OneTimeEvents.Count > 0 || scheduleFile.Holidays.Count > 0 || scheduleFile.SchedulerControl.DynamicSchedulerEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.HTTPLog.Full != 1)
                    {
                        return false;
                    }

                    if (externalCommsFile.DataAndEventLogs.Any(log => log.EnabledBool))
                    {
                        return false;
                    }

                    if ((int)configurationManager.AstroClock.ZoneEnum != 0 || configurationManager.AstroClock.DSTBool)
                    {
                        return false;
                    }

                    // Count() > 0 walks the whole collection; the test is true as soon as one
                    // ordered entry with a non-zero register exists.
                    if (registerFile.DisplayRegisterCollection.Where(x => (x.LocalRegister != 0 && x.DisplayOrder > 0)).Count() > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.SMS > 0)
                    {
                        return false;
                    }

                    break;

                // MQTT blocks when enabled, or when any publish, the API publish or any
                // subscription is configured, even with MQTT itself disabled.
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    // The default slave settings come from the fresh RTUServer built at the top of
                    // this method.
                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }

                    // Any read map refuses DXMR904M from this source; the same holds for write
                    // maps below.
                    if (rtuMapFile.ReadMaps.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.WriteMaps.Count > 0)
                    {
                        return false;
                    }

                    // Each in-use register must pass two tests: a valid target ID, and zero cloud
                    // and LCD settings.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    // Unlike the DXM100A1 rule, any positive interval fails here, even 15 minutes
                    // or more.
                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled || externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // DHCP must be exactly 1 for the DXMR904M target.
                    if (externalCommsFile.MainServerParams.DHCP != 1)
                    {
                        return false;
                    }

                    break;

                // DXMR90x from a DXM1000 checks MQTT, Ethernet push, J1939, slave settings, HE,
                // MasterMode and logs, but not RTU maps or registers.
                case FirmwareNotification.DXMPrefix.DXMR90x:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (rtuMapFile.J1939ReadRules.Count > 0 || rtuMapFile.J1939WriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }
                    break;

                default:
                    // Any target not listed, such as DXMR50 or DXMR904K, is refused.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// DXM100 and DXM150 targets pass without checks. The DXM1500/1000/700/1200 family refuses
        /// SMS and threshold email. DXMR904M adds slave, HE, log, map, register, push interval, UDP
        /// console and Profinet tests. Every other target, including R70ER and DXMR90x, fails.
        /// </summary>
        static bool CompatibleFromDXM100A1(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            switch (toDevice)
            {
                // Moves to DXM100 and DXM150 carry no checks and no register range tests.
                case FirmwareNotification.DXMPrefix.DXM100:
                case FirmwareNotification.DXMPrefix.DXM150:
                    break;

                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM1000:
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                case FirmwareNotification.DXMPrefix.DXM1200X2:

                    // One recipient with any of the three fields set is enough to refuse the
                    // target.
                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    // These flags can be cleared with RemoveDeprecatedFeatures before checking
                    // again.
                    foreach (var rule in actionRuleFile.ThresholdRules)
                    {
                        if (rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo))
                        {
                            return false;
                        }
                    }

                    break;

                // The DXMR904M branch from DXM100A1 has no script socket or DHCP test.
                case FirmwareNotification.DXMPrefix.DXMR904M:

                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    foreach (var rule in actionRuleFile.ThresholdRules)
                    {
                        if (rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo))
                        {
                            return false;
                        }
                    }

                    // Created only in this branch, the only one here that compares the Modbus
                    // slave with defaults.
                    RTUServer defaultRTUServer = new RTUServer(); //create default server config for quick compare
                    
                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }

                    // No RTU read or write maps may exist at all for this target.
                    if (rtuMapFile.ReadMaps.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.WriteMaps.Count > 0)
                    {
                        return false;
                    }

                    // Register IDs are tested against the DXMR904M ranges loaded by IsCompatible.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    // Any positive HTTP push interval blocks the move.
                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled || externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    break;

                default:
                    // R70ER, DXMR90x and the remaining models have no case here and are refused.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rules for a DXM1200 source. DXM100A1 refuses Modbus TCP, script sockets, non-Cell push
        /// or short intervals, HE and MasterMode buffers, then checks register IDs and RTU times.
        /// DXM100 and DXM150 check IDs and times, including Modbus TCP rules. DXM700, DXM1200B2 and
        /// DXM1200X2 pass; DXM1500 and DXM1000 check only RTU times. R70ER, DXMR904M and DXMR90x
        /// run feature checks, and other targets fail.
        /// </summary>
        static bool CompatibleFromDXM1200(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            RTUServer defaultRTUServer = new RTUServer(); //create default server config for quick compare

            switch (toDevice)
            {
                // The DXM100A1 branch from this source starts with Modbus TCP.
                case FirmwareNotification.DXMPrefix.DXM100A1:
                    if (rtuMapFile.ModbusTCPManager.ModbusTCPReadRules.Count > 0 || rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // Push must be Cell, and the interval must be zero or at least 15 minutes; 10
                    // minutes fails.
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Cell || (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks && HTTPPush.IntervalTimeSpan.Ticks < new TimeSpan(0, 15, 0).Ticks))
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // After the feature checks, every in-use register ID must fit the DXM100A1
                    // ranges.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    // Reads need a valid upper register and a Poll time that passes
                    // ValidPollTimeRTU.
                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    break;

                // DXM100 and DXM150 take only the range and timing checks, with Modbus TCP rules
                // included.
                case FirmwareNotification.DXMPrefix.DXM100:
                case FirmwareNotification.DXMPrefix.DXM150:
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    // UpperLocalReg of each Modbus TCP read rule must be a valid target ID; the
                    // write rules below follow the same test.
                    foreach (var mtcpRead in rtuMapFile.ModbusTCPManager.ModbusTCPReadRules)
                    {
                        if (!ValidRegID(mtcpRead.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpWrite in rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules)
                    {
                        if (!ValidRegID(mtcpWrite.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    break;

                // These targets need no checks.
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    break;

                // DXM1500 and DXM1000 accept any register IDs from this source, but every RTU time
                // must still pass ValidPollTimeRTU against the configuration's first bus rate.
                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM1000:
                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        // All three write times are tested; for example, a MinQuiet of 0.01 fails
                        // when the bus rate is 0.05.
                        if (!ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    break;

                // The same R70ER checks as for a DXM1000 source.
                case FirmwareNotification.DXMPrefix.R70ER:
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE == 1 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // Ports are compared with the first UART bus's port, so a map on any other
                    // port is refused.
                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero
                            || local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero_Write)
                        {
                            return false;
                        }
                    }

                    // A single holiday entry is enough to refuse R70ER.
                    if (scheduleFile.WeeklyEvents.Count > 0 || scheduleFile.OneTimeEvents.Count > 0 || scheduleFile.Holidays.Count > 0 || scheduleFile.SchedulerControl.DynamicSchedulerEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.HTTPLog.Full != 1)
                    {
                        return false;
                    }

                    if (externalCommsFile.DataAndEventLogs.Any(log => log.EnabledBool))
                    {
                        return false;
                    }

                    if ((int)configurationManager.AstroClock.ZoneEnum != 0 || configurationManager.AstroClock.DSTBool)
                    {
                        return false;
                    }

                    if (registerFile.DisplayRegisterCollection.Where(x => (x.LocalRegister != 0 && x.DisplayOrder > 0)).Count() > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.SMS > 0)
                    {
                        return false;
                    }

                    break;

                // The DXMR904M branch matches the DXM1000 source's one: MQTT, slave defaults, HE,
                // MasterMode, logs, no maps, registers, interval, UDP console, Profinet, script
                // sockets and DHCP.
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }

                    // Any RTU read map is refused, and so is any write map below.
                    if (rtuMapFile.ReadMaps.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.WriteMaps.Count > 0)
                    {
                        return false;
                    }

                    // Each in-use register needs a valid target ID and zero cloud and LCD
                    // settings.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    // Only a zero interval passes for DXMR904M.
                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled || externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.DHCP != 1)
                    {
                        return false;
                    }

                    break;

                // DXMR90x from a DXM1200 checks MQTT, Ethernet push, slave defaults, HE,
                // MasterMode and logs.
                case FirmwareNotification.DXMPrefix.DXMR90x:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }
                    break;
                default:
                    // Any other target, including DXMR50 and DXMR904K, is refused.
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Rules for a DXM1200B2 source. They match the DXM1200 source, except that DXM1200 joins
        /// DXM700 and DXM1200X2 in the group that passes without checks.
        /// </summary>
        static bool CompatibleFromDXM1200B2(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            RTUServer defaultRTUServer = new RTUServer(); //create default server config for quick compare

            switch (toDevice)
            {
                // Same DXM100A1 checks as from a DXM1200: Modbus TCP, script sockets, Cell push
                // and interval, HE and MasterMode, then ranges and times.
                case FirmwareNotification.DXMPrefix.DXM100A1:
                    if (rtuMapFile.ModbusTCPManager.ModbusTCPReadRules.Count > 0 || rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // With push set to Cell and an interval of 0, this test passes; an interval of
                    // 1 minute fails.
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Cell || (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks && HTTPPush.IntervalTimeSpan.Ticks < new TimeSpan(0, 15, 0).Ticks))
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // Register IDs use the ranges IsCompatible loaded for DXM100A1.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    // An RTU read with a Poll of 0 passes the timing rule, since times under
                    // 0.0001 count as unset.
                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    break;

                // DXM100 and DXM150 run range and timing checks, including Modbus TCP register
                // references.
                case FirmwareNotification.DXMPrefix.DXM100:
                case FirmwareNotification.DXMPrefix.DXM150:
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    // Modbus TCP rules are checked only on UpperLocalReg.
                    foreach (var mtcpRead in rtuMapFile.ModbusTCPManager.ModbusTCPReadRules)
                    {
                        if (!ValidRegID(mtcpRead.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpWrite in rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules)
                    {
                        if (!ValidRegID(mtcpWrite.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    break;

                // DXM700, DXM1200 and DXM1200X2 take the configuration without checks.
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    break;

                // DXM1500 and DXM1000 need every read and write time to pass the poll-time rule;
                // register IDs are not checked.
                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM1000:
                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    break;

                // R70ER from a DXM1200B2 runs the same checks as from a DXM1200.
                case FirmwareNotification.DXMPrefix.R70ER:
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE == 1 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // Every map must share the first UART bus port.
                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    // Cloud push at UTC zero, with or without write, blocks R70ER.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero
                            || local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero_Write)
                        {
                            return false;
                        }
                    }

                    if (scheduleFile.WeeklyEvents.Count > 0 || scheduleFile.OneTimeEvents.Count > 0 || scheduleFile.Holidays.Count > 0 || scheduleFile.SchedulerControl.DynamicSchedulerEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    // The HTTP log must be set to full, that is, exactly 1.
                    if (externalCommsFile.HTTPLog.Full != 1)
                    {
                        return false;
                    }

                    if (externalCommsFile.DataAndEventLogs.Any(log => log.EnabledBool))
                    {
                        return false;
                    }

                    if ((int)configurationManager.AstroClock.ZoneEnum != 0 || configurationManager.AstroClock.DSTBool)
                    {
                        return false;
                    }

                    // Only entries with a non-zero register and a positive display order block the
                    // move.
                    if (registerFile.DisplayRegisterCollection.Where(x => (x.LocalRegister != 0 && x.DisplayOrder > 0)).Count() > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.SMS > 0)
                    {
                        return false;
                    }

                    break;

                // DXMR904M needs MQTT off, default slave settings, no HE or buffer, no logs, no
                // RTU maps, valid registers with zero settings, a zero interval, UDP console,
                // Profinet and sockets off, and DHCP equal to 1.
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }

                    if (rtuMapFile.ReadMaps.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.WriteMaps.Count > 0)
                    {
                        return false;
                    }

                    // The ID test and the settings test run in one pass, so the first failing
                    // register ends the check.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled || externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.DHCP != 1)
                    {
                        return false;
                    }

                    break;

                // DXMR90x runs the short R90 checks: MQTT, Ethernet push, slave defaults, HE,
                // MasterMode and logs.
                case FirmwareNotification.DXMPrefix.DXMR90x:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }
                    break;
                default:
                    // Targets without a case, such as DXMR50 or DXMR904K, are refused.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rules for a DXM1200X2 source. They are like the DXM1200 source, but most targets also
        /// require every RTU read and write map to use the first UART bus's port.
        /// RTUBusPortsByDevice lists six ports for DXM1200X2 against one for DXM700 and DXM1200.
        /// DXMR904M instead accepts maps on any port of UARTBuses.
        /// </summary>
        static bool CompatibleFromDXM1200X2(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            RTUServer defaultRTUServer = new RTUServer(); //create default server config for quick compare

            switch (toDevice)
            {
                // For DXM100A1, the port rule is folded into the same conditions as the register
                // and timing checks.
                case FirmwareNotification.DXMPrefix.DXM100A1:
                    if (rtuMapFile.ModbusTCPManager.ModbusTCPReadRules.Count > 0 || rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Cell || (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks && HTTPPush.IntervalTimeSpan.Ticks < new TimeSpan(0, 15, 0).Ticks))
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        // Port is part of the same condition, so a map on port 3 fails even when
                        // its ID and time are valid, if the first bus is on port 0.
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll) || read.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        // A write map fails on a bad ID, any of its three times, or a port other
                        // than the first bus's.
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet) || write.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    break;

                // DXM100 and DXM150 apply range, timing and port checks to RTU maps, and range
                // checks to Modbus TCP rules.
                case FirmwareNotification.DXMPrefix.DXM100:
                case FirmwareNotification.DXMPrefix.DXM150:
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll) || read.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet) || write.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpRead in rtuMapFile.ModbusTCPManager.ModbusTCPReadRules)
                    {
                        if (!ValidRegID(mtcpRead.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpWrite in rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules)
                    {
                        if (!ValidRegID(mtcpWrite.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    break;

                // DXM1500 and DXM1000 check times and the single port, but not register IDs.
                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM1000:
                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidPollTimeRTU(read.Poll) || read.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet) || write.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    break;

                // DXM700, DXM1200 and DXM1200B2 need only the single-port rule;
                // RTUBusPortsByDevice lists ports 0 and 5 for DXM1200B2.
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    break;

                // R70ER runs the same feature checks as from other DXM1200 models, including the
                // single-port rule.
                case FirmwareNotification.DXMPrefix.R70ER:
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE == 1 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero
                            || local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero_Write)
                        {
                            return false;
                        }
                    }

                    if (scheduleFile.WeeklyEvents.Count > 0 || scheduleFile.OneTimeEvents.Count > 0 || scheduleFile.Holidays.Count > 0 || scheduleFile.SchedulerControl.DynamicSchedulerEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.HTTPLog.Full != 1)
                    {
                        return false;
                    }

                    if (externalCommsFile.DataAndEventLogs.Any(log => log.EnabledBool))
                    {
                        return false;
                    }

                    if ((int)configurationManager.AstroClock.ZoneEnum != 0 || configurationManager.AstroClock.DSTBool)
                    {
                        return false;
                    }

                    if (registerFile.DisplayRegisterCollection.Where(x => (x.LocalRegister != 0 && x.DisplayOrder > 0)).Count() > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.SMS > 0)
                    {
                        return false;
                    }

                    break;

                // RTU maps are allowed for DXMR904M from this source as long as each map's port
                // belongs to one of configurationManager.UARTBuses.
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    // The port list comes from UARTBuses, not AllUARTBuses. For example, buses on
                    // ports 1 and 2 let a map on port 2 pass and one on port 0 fail.
                    List<ushort> uartPorts = new List<ushort>();
                    configurationManager.UARTBuses.ForEach(uartBus => uartPorts.Add(uartBus.Port));

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!uartPorts.Contains(read.Port))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!uartPorts.Contains(write.Port))
                        {
                            return false;
                        }
                    }

                    // The slave must still have the default baud and parity from a fresh
                    // RTUServer.
                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }

                    // Register IDs must fit the DXMR904M ranges, with cloud and LCD settings at
                    // zero.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled || externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // DHCP must be exactly 1.
                    if (externalCommsFile.MainServerParams.DHCP != 1)
                    {
                        return false;
                    }

                    break;

                // DXMR90x keeps the short R90 check list, and the port rule does not apply to it.
                case FirmwareNotification.DXMPrefix.DXMR90x:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }
                    break;
                default:
                    // Any other target is refused.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rules for a DXM150 source. DXM100 passes unchecked. DXM100A1 refuses Modbus TCP, script
        /// sockets, non-Cell push or short intervals, HE and MasterMode buffers. The
        /// DXM1500/1000/700/1200 family refuses SMS and threshold email. R70ER, DXMR904M and
        /// DXMR90x run the checks used for a DXM100 source, without J1939; other targets fail.
        /// </summary>
        static bool CompatibleFromDXM150(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            RTUServer defaultRTUServer = new RTUServer(); //create default server config for quick compare


            switch (toDevice)
            {
                // The DXM100A1 branch from a DXM150 checks features only, with no register or
                // timing tests.
                case FirmwareNotification.DXMPrefix.DXM100A1:
                    if (rtuMapFile.ModbusTCPManager.ModbusTCPReadRules.Count > 0 || rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // Cell push is required; an interval of 14 minutes fails and one of 15 minutes
                    // passes.
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Cell || (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks && HTTPPush.IntervalTimeSpan.Ticks < new TimeSpan(0, 15, 0).Ticks))
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    break;

                // No checks apply from DXM150 to DXM100.
                case FirmwareNotification.DXMPrefix.DXM100:
                    break;

                // Six DXM targets share the SMS and threshold email checks.
                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM1000:
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    // A recipient with only a phone number still counts as in use.
                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    // RemoveDeprecatedFeatures clears these SendTo flags.
                    foreach (var rule in actionRuleFile.ThresholdRules)
                    {
                        if (rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo))
                        {
                            return false;
                        }
                    }

                    break;

                // R70ER starts with the SMS and email checks, then runs the full R70ER list.
                case FirmwareNotification.DXMPrefix.R70ER:
                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    foreach (var rule in actionRuleFile.ThresholdRules)
                    {
                        if (rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo))
                        {
                            return false;
                        }
                    }

                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE == 1 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // Read and write maps must all share the first UART bus port.
                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero
                            || local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero_Write)
                        {
                            return false;
                        }
                    }

                    // Any schedule entry or the dynamic scheduler refuses R70ER.
                    if (scheduleFile.WeeklyEvents.Count > 0 || scheduleFile.OneTimeEvents.Count > 0 || scheduleFile.Holidays.Count > 0 || scheduleFile.SchedulerControl.DynamicSchedulerEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.HTTPLog.Full != 1)
                    {
                        return false;
                    }

                    if (externalCommsFile.DataAndEventLogs.Any(log => log.EnabledBool))
                    {
                        return false;
                    }

                    if ((int)configurationManager.AstroClock.ZoneEnum != 0 || configurationManager.AstroClock.DSTBool)
                    {
                        return false;
                    }

                    if (registerFile.DisplayRegisterCollection.Where(x => (x.LocalRegister != 0 && x.DisplayOrder > 0)).Count() > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.SMS > 0)
                    {
                        return false;
                    }
                    break;

                // DXMR904M combines the SMS and email checks with the full DXMR904M list.
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    foreach (var rule in actionRuleFile.ThresholdRules)
                    {
                        if (rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo))
                        {
                            return false;
                        }
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }

                    // No RTU maps may exist for this target.
                    if (rtuMapFile.ReadMaps.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.WriteMaps.Count > 0)
                    {
                        return false;
                    }

                    // Register IDs use the DXMR904M ranges loaded by IsCompatible.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled || externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.DHCP != 1)
                    {
                        return false;
                    }

                    break;

                // DXMR90x from a DXM150 adds SMS and threshold email checks to the short R90 list.
                case FirmwareNotification.DXMPrefix.DXMR90x:
                    if (externalCommsFile.SMSRecipients.Any(sms => !string.IsNullOrEmpty(sms.XMLName) || !string.IsNullOrEmpty(sms.SMSPhone) || !string.IsNullOrEmpty(sms.SMSMessage)))
                    {
                        return false;
                    }

                    if (actionRuleFile.ThresholdRules.Any(rule => rule.EMailRecipientCollection.Any(emailRecipient => emailRecipient.SendTo)))
                    {
                        return false;
                    }

                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }
                    break;
                default:
                    // Any target not listed is refused.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rules for a DXM1500 source. DXM100A1, DXM100 and DXM150 get the same register and timing
        /// checks as from a DXM1000, without any J1939 test. DXM1000 and the DXM700/1200 family
        /// pass unchecked. R70ER, DXMR904M and DXMR90x run the feature checks, and other targets
        /// fail.
        /// </summary>
        static bool CompatibleFromDXM1500(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            RTUServer defaultRTUServer = new RTUServer(); //create default server config for quick compare

            switch (toDevice)
            {
                // DXM100A1 runs feature checks first, then register ranges and RTU times.
                case FirmwareNotification.DXMPrefix.DXM100A1:
                    if (rtuMapFile.ModbusTCPManager.ModbusTCPReadRules.Count > 0 || rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // The push type must be Cell, and the interval must be zero or at least 15
                    // minutes.
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Cell || (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks && HTTPPush.IntervalTimeSpan.Ticks < new TimeSpan(0, 15, 0).Ticks))
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // Register checks use the DXM100A1 ranges from IsCompatible.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    break;

                // DXM100 and DXM150 take range and timing checks, including Modbus TCP rules.
                case FirmwareNotification.DXMPrefix.DXM100:
                case FirmwareNotification.DXMPrefix.DXM150:
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    // Each read map needs a valid upper register and a valid poll time.
                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpRead in rtuMapFile.ModbusTCPManager.ModbusTCPReadRules)
                    {
                        if (!ValidRegID(mtcpRead.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpWrite in rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules)
                    {
                        if (!ValidRegID(mtcpWrite.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    break;

                // These targets take the configuration without checks.
                case FirmwareNotification.DXMPrefix.DXM1000:
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    break;

                // R70ER runs the full feature list, without SMS and email tests.
                case FirmwareNotification.DXMPrefix.R70ER:
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE == 1 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // Maps must share the first UART bus port.
                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero
                            || local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero_Write)
                        {
                            return false;
                        }
                    }

                    if (scheduleFile.WeeklyEvents.Count > 0 || scheduleFile.OneTimeEvents.Count > 0 || scheduleFile.Holidays.Count > 0 || scheduleFile.SchedulerControl.DynamicSchedulerEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    // HTTPLog.Full must be exactly 1.
                    if (externalCommsFile.HTTPLog.Full != 1)
                    {
                        return false;
                    }

                    if (externalCommsFile.DataAndEventLogs.Any(log => log.EnabledBool))
                    {
                        return false;
                    }

                    if ((int)configurationManager.AstroClock.ZoneEnum != 0 || configurationManager.AstroClock.DSTBool)
                    {
                        return false;
                    }

                    if (registerFile.DisplayRegisterCollection.Where(x => (x.LocalRegister != 0 && x.DisplayOrder > 0)).Count() > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.SMS > 0)
                    {
                        return false;
                    }

                    break;

                // DXMR904M runs the full list, starting with MQTT.
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }

                    // Any read map refuses the target, and so does any write map below.
                    if (rtuMapFile.ReadMaps.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.WriteMaps.Count > 0)
                    {
                        return false;
                    }

                    // Each in-use register needs a valid ID and zero cloud and LCD settings.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled || externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.DHCP != 1)
                    {
                        return false;
                    }

                    break;

                // DXMR90x runs the short R90 list.
                case FirmwareNotification.DXMPrefix.DXMR90x:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }
                    break;

                default:
                    // Unlisted targets are refused.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rules for a DXM700 source. They match the DXM1200 source, with DXM1200, DXM1200B2 and
        /// DXM1200X2 passing unchecked and DXM1500 and DXM1000 checked only on RTU times.
        /// </summary>
        static bool CompatibleFromDXM700(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            RTUServer defaultRTUServer = new RTUServer(); //create default server config for quick compare

            switch (toDevice)
            {
                // DXM100A1 runs feature checks, then register ranges and RTU times.
                case FirmwareNotification.DXMPrefix.DXM100A1:                    
                    if (rtuMapFile.ModbusTCPManager.ModbusTCPReadRules.Count > 0 || rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // Push must be Cell; an interval of 0 or 15 minutes and up passes.
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Cell || (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks && HTTPPush.IntervalTimeSpan.Ticks < new TimeSpan(0, 15, 0).Ticks))
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // In-use register IDs must fit the DXM100A1 ranges.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    break;

                // DXM100 and DXM150 take range and timing checks, including Modbus TCP rules.
                case FirmwareNotification.DXMPrefix.DXM100:
                case FirmwareNotification.DXMPrefix.DXM150:
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpRead in rtuMapFile.ModbusTCPManager.ModbusTCPReadRules)
                    {
                        if (!ValidRegID(mtcpRead.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    foreach (var mtcpWrite in rtuMapFile.ModbusTCPManager.ModbusTCPWriteRules)
                    {
                        if (!ValidRegID(mtcpWrite.UpperLocalReg))
                        {
                            return false;
                        }
                    }

                    break;

                // DXM1500 and DXM1000 check only poll, MinQuiet and MaxQuiet times.
                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM1000:
                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    break;

                // These targets take the configuration without checks.
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    break;

                // R70ER runs the same full list as from a DXM1200.
                case FirmwareNotification.DXMPrefix.R70ER:
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE == 1 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    // Every map must use the first UART bus port.
                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero
                            || local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero_Write)
                        {
                            return false;
                        }
                    }

                    if (scheduleFile.WeeklyEvents.Count > 0 || scheduleFile.OneTimeEvents.Count > 0 || scheduleFile.Holidays.Count > 0 || scheduleFile.SchedulerControl.DynamicSchedulerEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.HTTPLog.Full != 1)
                    {
                        return false;
                    }

                    if (externalCommsFile.DataAndEventLogs.Any(log => log.EnabledBool))
                    {
                        return false;
                    }

                    if ((int)configurationManager.AstroClock.ZoneEnum != 0 || configurationManager.AstroClock.DSTBool)
                    {
                        return false;
                    }

                    // Ordered display entries with a non-zero register refuse R70ER.
                    if (registerFile.DisplayRegisterCollection.Where(x => (x.LocalRegister != 0 && x.DisplayOrder > 0)).Count() > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.SMS > 0)
                    {
                        return false;
                    }
                    break;

                // DXMR904M runs the full list, starting with MQTT.
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }

                    // Any RTU read or write map refuses this target.
                    if (rtuMapFile.ReadMaps.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.WriteMaps.Count > 0)
                    {
                        return false;
                    }

                    // Register IDs use the DXMR904M ranges.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled || externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.DHCP != 1)
                    {
                        return false;
                    }

                    break;

                // DXMR90x runs the short R90 list.
                case FirmwareNotification.DXMPrefix.DXMR90x:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }
                    break;
                default:
                    // Any other target is refused.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only DXMR904K is accepted, and only when MQTT is unused and no IO-Link bus beyond port 4
        /// has a vendor set.
        /// </summary>
        static bool CompatibleFromDXMR1108K(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            if (toDevice == FirmwareNotification.DXMPrefix.DXMR904K)
            {
                // MQTT blocks when enabled, or when any publish, the API publish or any
                // subscription is configured.
                if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                {
                    return false;
                }

                foreach (var ioLinkBus in configurationManager.IOLinkBuses)
                {
                    // Buses on ports above 4 must have VendorID 0. For example, port 6 with
                    // VendorID 0 passes, while port 6 with VendorID 12 fails and port 3 with any
                    // vendor passes. IOLinkBusCounts lists 8 buses for DXMR1108K and 4 for
                    // DXMR904K.
                    if (ioLinkBus.Port > 4 && ioLinkBus.VendorID > 0)
                    {
                        return false;
                    }
                }

                return true;
            }

            // Every other target is refused without looking at the configuration.
            return false;
        }

        /// <summary>
        /// Rules for a DXMR50 source: only the other two DXMR50 variants accept it, with no
        /// configuration checks.
        /// </summary>
        static bool CompatibleFromDXMR50(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            if (toDevice == FirmwareNotification.DXMPrefix.DXMR50_1M || toDevice == FirmwareNotification.DXMPrefix.DXMR50_2M)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rules for a DXMR50_1M source: DXMR50 and DXMR50_2M accept it without checks.
        /// </summary>
        static bool CompatibleFromDXMR50_1M(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            if (toDevice == FirmwareNotification.DXMPrefix.DXMR50 || toDevice == FirmwareNotification.DXMPrefix.DXMR50_2M)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rules for a DXMR50_2M source: it can move to DXMR50 or DXMR50_1M only if every map uses
        /// port 0, the one port RTUBusPortsByDevice lists for DXMR50_1M.
        /// </summary>
        static bool CompatibleFromDXMR50_2M(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            if (toDevice == FirmwareNotification.DXMPrefix.DXMR50 || toDevice == FirmwareNotification.DXMPrefix.DXMR50_1M)
            {
                foreach (var readMap in rtuMapFile.ReadMaps)
                {
                    // Ports are compared with the literal 0, not with the first UART bus, so a map
                    // on port 1 fails regardless of bus setup.
                    if (readMap.Port != 0)
                    {
                        return false;
                    }
                }

                foreach (var writeMap in rtuMapFile.WriteMaps)
                {
                    if (writeMap.Port != 0)
                    {
                        return false;
                    }
                }

                return true;
            }
            
            // Any target other than the two DXMR50 variants is refused.
            return false;
        }

        /// <summary>
        /// Rules for an R70ER source. DXM100 and DXM150 check register IDs and RTU times, and the
        /// DXM1500/1000/700/1200 family passes. DXMR904M refuses MQTT, a non-default slave, HE,
        /// buffers, enabled logs, any RTU map, bad registers, a push interval, UDP console, script
        /// sockets and DHCP other than 1. DXMR90x checks only MQTT, slave settings, HE and
        /// MasterMode, and other targets fail.
        /// </summary>
        static bool CompatibleFromR70ER(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            RTUServer defaultRTUServer = new RTUServer(); //create default server config for quick compare

            switch(toDevice)
            {
                // DXM100 and DXM150 apply the register range and timing checks to RTU maps; Modbus
                // TCP rules are not tested here.
                case FirmwareNotification.DXMPrefix.DXM100:
                case FirmwareNotification.DXMPrefix.DXM150:
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    // Each read map needs a valid upper register and a poll time that passes
                    // ValidPollTimeRTU.
                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet))
                        {
                            return false;
                        }
                    }

                    break;
                // These targets take the configuration without checks.
                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM1000:
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    break;

                // DXMR904M runs the full list, starting with MQTT.
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var log in externalCommsFile.DataAndEventLogs)
                    {
                        if (log.EnabledBool)
                        {
                            return false;
                        }
                    }

                    // Any RTU read or write map refuses this target.
                    if (rtuMapFile.ReadMaps.Count > 0)
                    {
                        return false;
                    }

                    if (rtuMapFile.WriteMaps.Count > 0)
                    {
                        return false;
                    }

                    // Register IDs use the DXMR904M ranges, with cloud and LCD settings at zero.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled)
                    {
                        return false;
                    }

                    // The script's TCP server, TCP client and UDP must all be off.
                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.DHCP != 1)
                    {
                        return false;
                    }

                    break;

                // DXMR90x checks MQTT, slave defaults, HE and MasterMode only.
                case FirmwareNotification.DXMPrefix.DXMR90x:
                    if (externalCommsFile.MainMQTT.Mqtt.Enabled > 0 || externalCommsFile.MainMQTT.Pubs.Count > 0 || externalCommsFile.MainMQTT.IncludeApiPub || externalCommsFile.MainMQTT.Subs.Count > 0)
                    {
                        return false;
                    }

                    if (configurationManager.ModbusSlave.Baud != defaultRTUServer.Baud || configurationManager.ModbusSlave.Parity != defaultRTUServer.Parity || externalCommsFile.MainServerParams.HE > 0)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainServerParams.HE > 0 || configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    break;
                default:
                    // Targets without a case are refused.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rules for a DXMR904K source: only DXMR1108K accepts it, and only with no RTU read or
        /// write maps.
        /// </summary>
        static bool CompatibleFromDXMR904K(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            if (toDevice == FirmwareNotification.DXMPrefix.DXMR1108K)
            {
                if (rtuMapFile.ReadMaps.Count > 0 || rtuMapFile.WriteMaps.Count > 0)
                {
                    return false;
                }

                return true;
            }

            // Every other target is refused without checks.
            return false;
        }

        /// <summary>
        /// Rules for a DXMR904M source. DXM100, DXM100A1 and DXM150 check register IDs, RTU times
        /// and the first-bus port. The DXM1500/1000/700/1200/1200B2 models check only the port, and
        /// DXM1200X2 passes. R70ER checks MasterMode, ports, schedules, HTTP log, logs and clock.
        /// The DXMR50 variants, DXMR904K and DXMR1108K pass; others, including DXMR90x, fail.
        /// </summary>
        static bool CompatibleFromDXMR904M(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            switch (toDevice)
            {
                // These three targets apply range, timing and port checks to RTU maps.
                case FirmwareNotification.DXMPrefix.DXM100:
                case FirmwareNotification.DXMPrefix.DXM100A1:
                case FirmwareNotification.DXMPrefix.DXM150:
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        // One condition covers ID, timing and port, so any one failing refuses the
                        // target.
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll) || read.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet) || write.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    break;

                // These five targets need every map on the first UART bus port.
                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM1000:
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    break;

                // DXM1200X2 needs no port check; RTUBusPortsByDevice lists six ports for it.
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    break;

                // R70ER from a DXMR904M checks MasterMode, ports, schedules, HTTP log, logs and
                // clock.
                case FirmwareNotification.DXMPrefix.R70ER:
                    if (configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    // Any schedule entry or the dynamic scheduler refuses R70ER.
                    if (scheduleFile.WeeklyEvents.Count > 0 || scheduleFile.OneTimeEvents.Count > 0 || scheduleFile.Holidays.Count > 0 || scheduleFile.SchedulerControl.DynamicSchedulerEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.HTTPLog.Full != 1)
                    {
                        return false;
                    }

                    if (externalCommsFile.DataAndEventLogs.Any(log => log.EnabledBool))
                    {
                        return false;
                    }

                    // Only the zone member equal to 0 passes, and DST must be off.
                    if ((int)configurationManager.AstroClock.ZoneEnum != 0 || configurationManager.AstroClock.DSTBool)
                    {
                        return false;
                    }
                    break;

                // Moves to the DXMR50 variants, DXMR904K and DXMR1108K carry no checks.
                case FirmwareNotification.DXMPrefix.DXMR50:
                case FirmwareNotification.DXMPrefix.DXMR50_1M:
                case FirmwareNotification.DXMPrefix.DXMR50_2M:
                case FirmwareNotification.DXMPrefix.DXMR904K:
                case FirmwareNotification.DXMPrefix.DXMR1108K:
                    break;
                default:
                    // Any other value, DXMR90x included, is refused.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rules for a DXMR90x source. It mirrors the DXMR904M source for DXM targets and adds
        /// Ethernet push, cloud setting and Profinet tests for R70ER. For DXMR904M it requires maps
        /// on UARTBuses ports plus register, interval, socket and DHCP tests. DXMR1108K and any
        /// unlisted target fail.
        /// </summary>
        static bool CompatibleFromDXMR90x(RegisterFile registerFile, ActionRuleFile actionRuleFile, RTUMapFile rtuMapFile, ConfigurationManager configurationManager, ScheduleFile scheduleFile, ExternalCommsFile externalCommsFile, FirmwareNotification.DXMPrefix toDevice)
        {
            switch (toDevice)
            {
                // DXM100 and DXM150 apply range, timing and first-bus port checks.
                case FirmwareNotification.DXMPrefix.DXM100:
                case FirmwareNotification.DXMPrefix.DXM150:
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }
                    }

                    foreach (var cascade in actionRuleFile.CopyRules)
                    {
                        if (!ValidRegID(cascade.LastReg))
                        {
                            return false;
                        }
                    }

                    foreach (var calc in actionRuleFile.MathLogicRules)
                    {
                        if (!ValidRegID(calc.SecondRegister) || !ValidRegID(calc.ResultRegister))
                        {
                            return false;
                        }
                    }

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!ValidRegID(read.UpperLocalRegister) || !ValidPollTimeRTU(read.Poll) || read.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!ValidRegID(write.UpperLocalRegister) || !ValidPollTimeRTU(write.Poll) || !ValidPollTimeRTU(write.MinQuiet) || !ValidPollTimeRTU(write.MaxQuiet) || write.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    break;

                // These five targets need every map on the first UART bus port.
                case FirmwareNotification.DXMPrefix.DXM1500:
                case FirmwareNotification.DXMPrefix.DXM1000:
                case FirmwareNotification.DXMPrefix.DXM700:
                case FirmwareNotification.DXMPrefix.DXM1200:
                case FirmwareNotification.DXMPrefix.DXM1200B2:
                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    break;

                // DXM1200X2 takes the configuration without checks.
                case FirmwareNotification.DXMPrefix.DXM1200X2:
                    break;

                // R70ER adds Ethernet push, cloud settings and Profinet to the checks used for a
                // DXMR904M source.
                case FirmwareNotification.DXMPrefix.R70ER:
                    if (externalCommsFile.MainHTTPPush.EnabledPT != HTTPPush.PushType.Ethernet)
                    {
                        return false;
                    }

                    if (configurationManager.MasterMode.Selected43 != MasterMode.Buffer43None)
                    {
                        return false;
                    }

                    foreach (var readMap in rtuMapFile.ReadMaps)
                    {
                        if (readMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    foreach (var writeMap in rtuMapFile.WriteMaps)
                    {
                        if (writeMap.Port != configurationManager.AllUARTBuses[0].Port)
                        {
                            return false;
                        }
                    }

                    // Either UTC-zero cloud push setting on an in-use register refuses R70ER.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero
                            || local.CloudSettings == LocalRegister.CyclicPushAndPerms.PushAtUTCZero_Write)
                        {
                            return false;
                        }
                    }

                    if (scheduleFile.WeeklyEvents.Count > 0 || scheduleFile.OneTimeEvents.Count > 0 || scheduleFile.Holidays.Count > 0 || scheduleFile.SchedulerControl.DynamicSchedulerEnabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (externalCommsFile.HTTPLog.Full != 1)
                    {
                        return false;
                    }

                    if (externalCommsFile.DataAndEventLogs.Any(log => log.EnabledBool))
                    {
                        return false;
                    }

                    if ((int)configurationManager.AstroClock.ZoneEnum != 0 || configurationManager.AstroClock.DSTBool)
                    {
                        return false;
                    }
                    break;

                // DXMR904M accepts RTU maps as long as their ports are on configured UART buses.
                case FirmwareNotification.DXMPrefix.DXMR904M:
                    List<ushort> uartPorts = new List<ushort>();
                    // The ports come from UARTBuses; for example, buses on ports 1 and 3 let maps
                    // on those ports pass and refuse one on port 2.
                    configurationManager.UARTBuses.ForEach(uartBus => uartPorts.Add(uartBus.Port));

                    foreach (var read in rtuMapFile.ReadMaps)
                    {
                        if (!uartPorts.Contains(read.Port))
                        {
                            return false;
                        }
                    }

                    foreach (var write in rtuMapFile.WriteMaps)
                    {
                        if (!uartPorts.Contains(write.Port))
                        {
                            return false;
                        }
                    }

                    // Each in-use register needs a valid DXMR904M ID and zero cloud and LCD
                    // settings.
                    foreach (var local in registerFile.LocalRegisters.Values.Where(x => x.InUse))
                    {
                        if (!ValidRegID(local.ID))
                        {
                            return false;
                        }

                        if ((int)local.CloudSettings != 0 || (int)local.LCDPermsEnum != 0)
                        {
                            return false;
                        }
                    }

                    // Only a zero push interval passes.
                    if (HTTPPush.IntervalTimeSpan.Ticks > new TimeSpan(0, 0, 0).Ticks)
                    {
                        return false;
                    }

                    if (externalCommsFile.MainUDPConsole.UDPConsoleEnabled || externalCommsFile.MainProfinet.Enabled)
                    {
                        return false;
                    }

                    if (configurationManager.ScriptFile.TCPServerEnabled || configurationManager.ScriptFile.TCPClientEnabled || configurationManager.ScriptFile.UDPEnabled)
                    {
                        return false;
                    }

                    // DHCP must be exactly 1; this is the last DXMR904M check.
                    if (externalCommsFile.MainServerParams.DHCP != 1)
                    {
                        return false;
                    }

                    break;

                // DXMR1108K shares the default case and is refused.
                case FirmwareNotification.DXMPrefix.DXMR1108K:
                default:
                    return false;
            }

            // Reached only when the target's branch found nothing blocking.
            return true;
        }
        #endregion
    }
}
