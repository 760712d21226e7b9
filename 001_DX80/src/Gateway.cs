/*
 * Holds a gateway radio's settings as two dictionaries of nullable 16-bit values:
 * DeviceParameters, keyed by GatewaySystemParameters, and SystemParameters, keyed by
 * GatewayLCDParameters. Each has a parallel dictionary of write flags. The typed properties cast
 * stored values to enums, bits or times. Their setters store the new value, set its write flag and
 * raise PropertyChanged for the property and for any display strings derived from it. The gateway
 * heartbeat is computed from the node heartbeat, the miss count and TDMA by SetHeartBeat.
 * NotifyAll reverses that calculation through GetHeartBeatMisses before it raises notifications,
 * and Clear and ShallowCopy both end by calling NotifyAll.
 */
using System.ComponentModel;

namespace DX80;

public class Gateway : Radio
{
    /// <summary>
    /// Gateway's ConstructorActions and Clear restore this name. InUse treats any other name as a
    /// configured gateway.
    /// </summary>
    public static string DefaultName => "DX80 GATEWAY";

    /// <summary>
    /// Null until it is set or recomputed, and the getter reports null as 0. It is not held in
    /// either dictionary, so it is never flagged for writing itself; it only feeds the
    /// GatewayHeartbeat calculation.
    /// </summary>
    private int? _Misses = null;

    /// <summary>
    /// The constructor creates one entry per GatewaySystemParameters value, set to null. Null means
    /// no value has been loaded or set, and getters read it as 0 through GetValueOrDefault.
    /// </summary>
    public Dictionary<GatewaySystemParameters, ushort?> DeviceParameters { get; private set; }

    /// <summary>
    /// Set to true by setters when the matching value changes, and reset to false by Clear.
    /// </summary>
    public Dictionary<GatewaySystemParameters, bool> DeviceParametersToWrite { get; private set; }

    /// <summary>
    /// Holds every GatewayLCDParameters value except APSetting, NetIDSetting and PollingInterval,
    /// which the constructor removes. Reading one of those through the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<GatewayLCDParameters, ushort?> SystemParameters { get; private set; }

    public Dictionary<GatewayLCDParameters, bool> SystemParametersToWrite { get; private set; }

    public HostTimeout HostTimeoutValue
    {
        // Only the low byte of the stored value is used, and null reads as HostTimeout.Disabled.
        get => (HostTimeout)(byte)SystemParameters[GatewayLCDParameters.HostTimeout].GetValueOrDefault();
        set
        {
            // A value that is not a declared member, such as (HostTimeout)0x0D, is stored as 0,
            // which is Disabled.
            if (Array.IndexOf(Enum.GetValues(typeof(HostTimeout)), value) != -1)
                SystemParameters[GatewayLCDParameters.HostTimeout] = (ushort)(byte)value;
            else
                SystemParameters[GatewayLCDParameters.HostTimeout] = 0;

            SystemParametersToWrite[GatewayLCDParameters.HostTimeout] = true;

            OnPropertyChanged(nameof(HostTimeoutValue));
        }
    }

    public bool AutoRecovery
    {
        // Reads bit 0 only. A null value makes the lifted & and == give false.
        get => (SystemParameters[GatewayLCDParameters.AutoRecovery] & (ushort)1) == 1;
        set
        {
            // Sets or clears bit 0 while keeping the other 15 bits. 0xFFFE is every bit except bit
            // 0.
            if (value)
                SystemParameters[GatewayLCDParameters.AutoRecovery] = (ushort)(SystemParameters[GatewayLCDParameters.AutoRecovery].GetValueOrDefault() | 1);
            else
                SystemParameters[GatewayLCDParameters.AutoRecovery] = (ushort)(SystemParameters[GatewayLCDParameters.AutoRecovery].GetValueOrDefault() & 0xFFFE);

            SystemParametersToWrite[GatewayLCDParameters.AutoRecovery] = true;

            OnPropertyChanged(nameof(AutoRecovery));
        }
    }

    public ushort NodeHeartbeat
    {
        get => DeviceParameters[GatewaySystemParameters.NodeHeartbeat].GetValueOrDefault();
        // After the value is stored, SetHeartBeat recomputes GatewayHeartbeat from it and the
        // current miss count and TDMA.
        set
        {
            DeviceParameters[GatewaySystemParameters.NodeHeartbeat] = value;
            DeviceParametersToWrite[GatewaySystemParameters.NodeHeartbeat] = true;

            SetHeartBeat();

            OnPropertyChanged(nameof(NodeHeartbeat));
        }
    }

    /// <summary>
    /// It is set only through SetHeartBeat. It raises HeartbeatTimeout because that string is
    /// computed from this value.
    /// </summary>
    private ushort GatewayHeartbeat
    {
        get => DeviceParameters[GatewaySystemParameters.GatewayHeartbeat].GetValueOrDefault();
        set
        {
            DeviceParameters[GatewaySystemParameters.GatewayHeartbeat] = value;
            DeviceParametersToWrite[GatewaySystemParameters.GatewayHeartbeat] = true;

            OnPropertyChanged(nameof(HeartbeatTimeout));
        }
    }

    public TimeSpan NodeHeartBeatTimeSpan
    {
        // One count is 62.5 ms, that is 625,000 ticks. A value of 16 gives 10,000,000 ticks, which
        // is 1 s.
        get { return new TimeSpan((long)(NodeHeartbeat * 62.5 * 10_000)); }
        set
        {
            // If the helper returns null, 0 is stored. The assignment goes through NodeHeartbeat,
            // so the write flag and heartbeat recalculation happen there.
            NodeHeartbeat = (IOPoint.UshortToTimeSpanWithDirection(NodeHeartbeat, value) ?? 0);
            OnPropertyChanged(nameof(NodeHeartBeatTimeSpan));
        }
    }

    public string HeartbeatTimeout
    {
        get
        {
            // One count is 0.0625 × 2 = 0.125 s. A GatewayHeartbeat of 52 gives 6.5 s, shown as
            // "00:00:06.500".
            var timespanVal = new TimeSpan(Convert.ToInt64(0.0625 * GatewayHeartbeat * 2 * TimeSpan.TicksPerSecond));

            return timespanVal.ToString(@"hh\:mm\:ss\.fff");
        }
    }

    public int NodeHeartbeatMisses
    {
        get => _Misses ?? 0;
        // The value is clamped to the ushort range before it is stored. For example, -5 becomes 0
        // and 70000 becomes 65535. SetHeartBeat then derives the new GatewayHeartbeat from it.
        set
        {
            if (value < 0)
                value = 0;

            if (value > 65535)
                value = 65535;

            _Misses = value;

            SetHeartBeat();

            OnPropertyChanged(nameof(NodeHeartbeatMisses));
        }
    }

    public PollingIntervals PollingInterval
    {
        get => (PollingIntervals)(byte)DeviceParameters[GatewaySystemParameters.PollingInterval].GetValueOrDefault();
        set
        {
            // The value is stored as a single byte. RelinkTime and TimeoutTime also change,
            // because NiceTimeRepresentation multiplies by this interval.
            DeviceParameters[GatewaySystemParameters.PollingInterval] = (byte)value;
            DeviceParametersToWrite[GatewaySystemParameters.PollingInterval] = true;

            OnPropertyChanged(nameof(PollingInterval));
            OnPropertyChanged(nameof(RelinkTime));
            OnPropertyChanged(nameof(TimeoutTime));
        }
    }

    public TDMASettings TDMA
    {
        get => (TDMASettings)(byte)DeviceParameters[GatewaySystemParameters.TDMASettings].GetValueOrDefault();
        // The low four bits are the power of two that SetHeartBeat uses, so the heartbeat is
        // recomputed after the value is stored.
        set
        {
            DeviceParameters[GatewaySystemParameters.TDMASettings] = Convert.ToUInt16(value);
            DeviceParametersToWrite[GatewaySystemParameters.TDMASettings] = true;

            OnPropertyChanged(nameof(TDMA));

            SetHeartBeat();
        }
    }

    public TDMAType TDMABehavior
    {
        get => (TDMAType)(byte)DeviceParameters[GatewaySystemParameters.TDMABehavior].GetValueOrDefault();
        set
        {
            DeviceParameters[GatewaySystemParameters.TDMABehavior] = Convert.ToUInt16(value);
            DeviceParametersToWrite[GatewaySystemParameters.TDMABehavior] = true;

            OnPropertyChanged(nameof(TDMABehavior));
        }
    }

    /// <summary>
    /// RelinkCount polls shown as a duration, for example "00:00:20.000".
    /// </summary>
    public string RelinkTime => NiceTimeRepresentation(RelinkCount);

    public ushort RelinkCount
    {
        get => DeviceParameters[GatewaySystemParameters.RelinkTimer].GetValueOrDefault();
        set
        {
            if (value >= 0 && value <= 65535)
            {
                DeviceParameters[GatewaySystemParameters.RelinkTimer] = value;
                DeviceParametersToWrite[GatewaySystemParameters.RelinkTimer] = true;

                OnPropertyChanged(nameof(RelinkCount));
                OnPropertyChanged(nameof(RelinkTime));
            }
        }
    }

    /// <summary>
    /// MaxBadCount polls shown as a duration through NiceTimeRepresentation.
    /// </summary>
    public string TimeoutTime => NiceTimeRepresentation(Convert.ToUInt16(MaxBadCount));

    public byte MaxBadCount
    {
        // Convert.ToByte throws OverflowException if the stored value is above 255.
        get => Convert.ToByte(DeviceParameters[GatewaySystemParameters.MaxBadNodeCount].GetValueOrDefault());
        set
        {
            DeviceParameters[GatewaySystemParameters.MaxBadNodeCount] = Convert.ToUInt16(value);
            DeviceParametersToWrite[GatewaySystemParameters.MaxBadNodeCount] = true;

            OnPropertyChanged(nameof(MaxBadCount));
            OnPropertyChanged(nameof(TimeoutTime));
        }
    }

    /// <summary>
    /// True when the name differs from DefaultName, when any input or output point reports InUse,
    /// or when any value in either parameter dictionary is non-null. Base InUse is not called.
    /// </summary>
    public override bool InUse
    {
        get
        {
            var retVal = Name != DefaultName;

            if (!retVal)
            {
                var list = new List<IOPoint>();

                list.AddRange(InputPoints);
                list.AddRange(OutputPoints);

                var workingIOPoints = list.Where(x => x.InUse);

                var devicePoints = new List<ushort?>();

                devicePoints.AddRange(DeviceParameters.Values);
                devicePoints.AddRange(SystemParameters.Values);

                var workingPoints = devicePoints.Where(x => x is not null);

                retVal = (workingIOPoints is not null && workingIOPoints.ToList().Count != 0) || (workingPoints is not null && workingPoints.ToList().Count != 0);
            }

            return retVal;
        }
    }

    public bool HostLinkFailure
    {
        // Null reads as no flags, so each of these failure properties is false until
        // DefaultParameters holds a value.
        get => ((DefaultOutputConditions)DeviceParameters[GatewaySystemParameters.DefaultParameters].GetValueOrDefault()).HasFlag(DefaultOutputConditions.HostLinkFail);
        set
        {
            SetDefaultOutParams(DefaultOutputConditions.HostLinkFail, value);

            OnPropertyChanged(nameof(HostLinkFailure));
        }
    }

    public bool NodeLinkFailure
    {
        get => ((DefaultOutputConditions)DeviceParameters[GatewaySystemParameters.DefaultParameters].GetValueOrDefault()).HasFlag(DefaultOutputConditions.NodeLinkFail);
        set
        {
            SetDefaultOutParams(DefaultOutputConditions.NodeLinkFail, value);

            OnPropertyChanged(nameof(NodeLinkFailure));
        }
    }

    public bool GatewayLinkFailure
    {
        get => ((DefaultOutputConditions)DeviceParameters[GatewaySystemParameters.DefaultParameters].GetValueOrDefault()).HasFlag(DefaultOutputConditions.GatewayLinkFail);
        set
        {
            SetDefaultOutParams(DefaultOutputConditions.GatewayLinkFail, value);

            OnPropertyChanged(nameof(GatewayLinkFailure));
        }
    }

    public bool PowerUp
    {
        // Tests the value 1 directly and not through HasFlag. A null parameter gives false.
        get => (DeviceParameters[GatewaySystemParameters.DefaultParameters] & (ushort)1) == 1;
        set
        {
            SetDefaultOutParams(DefaultOutputConditions.PowerUp, value);

            OnPropertyChanged(nameof(PowerUp));
        }
    }

    public bool OutOfSync
    {
        // Tests the value 2 directly. A null parameter gives false.
        get => (DeviceParameters[GatewaySystemParameters.DefaultParameters] & 2) == 2;
        set
        {
            SetDefaultOutParams(DefaultOutputConditions.OutOfSync, value);

            OnPropertyChanged(nameof(OutOfSync));
        }
    }

    /// <summary>
    /// A gateway always has ID 0. The base constructor creates its 16 IO points with that ID before
    /// ConstructorActions runs.
    /// </summary>
    public Gateway()
        : base(0)
    {
        ConstructorActions();
    }

    private void ConstructorActions()
    {
        // Replaces the "NONE" name set by the base constructor.
        Name = DefaultName;

        // Assigning Name sets WriteName to true, so it is reset here to keep the default name from
        // being marked for writing.
        WriteName = false;

        DeviceParameters = [];

        DeviceParametersToWrite = [];

        SystemParameters = [];

        SystemParametersToWrite= [];

        foreach (GatewaySystemParameters value in Enum.GetValues(typeof(GatewaySystemParameters)))
        {
            DeviceParameters.Add(value, null);
            DeviceParametersToWrite.Add(value, false);
        }

        foreach (GatewayLCDParameters value in Enum.GetValues(typeof(GatewayLCDParameters)))
        {
            SystemParameters.Add(value, null);
            SystemParametersToWrite.Add(value, false);
        }

        // These keys are removed from both dictionaries. Clear iterates only the keys that remain,
        // and ShallowCopy checks ContainsKey, so neither puts them back.
        SystemParameters.Remove(GatewayLCDParameters.APSetting);
        SystemParameters.Remove(GatewayLCDParameters.NetIDSetting);
        SystemParameters.Remove(GatewayLCDParameters.PollingInterval);

        SystemParametersToWrite.Remove(GatewayLCDParameters.APSetting);
        SystemParametersToWrite.Remove(GatewayLCDParameters.NetIDSetting);
        SystemParametersToWrite.Remove(GatewayLCDParameters.PollingInterval);

        _Misses = null;
    }

    public override void NotifyAll()
    {
        // Recomputes the miss count from the stored heartbeats first. NodeHeartbeatMisses then
        // reflects values that were written straight into DeviceParameters, for example by
        // ShallowCopy.
        GetHeartBeatMisses();

        OnPropertyChanged(nameof(AutoRecovery));
        OnPropertyChanged(nameof(NodeHeartbeat));
        OnPropertyChanged(nameof(GatewayHeartbeat));
        OnPropertyChanged(nameof(NodeHeartBeatTimeSpan));
        OnPropertyChanged(nameof(HeartbeatTimeout));
        OnPropertyChanged(nameof(NodeHeartbeatMisses));

        OnPropertyChanged(nameof(PollingInterval));
        OnPropertyChanged(nameof(TDMA));
        OnPropertyChanged(nameof(TDMABehavior));

        OnPropertyChanged(nameof(RelinkTime));
        OnPropertyChanged(nameof(RelinkCount));
        OnPropertyChanged(nameof(TimeoutTime));
        OnPropertyChanged(nameof(MaxBadCount));
        OnPropertyChanged(nameof(HostTimeoutValue));

        OnPropertyChanged(nameof(OutOfSync));
        OnPropertyChanged(nameof(PowerUp));
        OnPropertyChanged(nameof(GatewayLinkFailure));
        OnPropertyChanged(nameof(NodeLinkFailure));
        OnPropertyChanged(nameof(HostLinkFailure));

        base.NotifyAll();
    }

    public override void Clear()
    {
        // base.Clear resets the name, clears the IO points and calls this class's NotifyAll. That
        // NotifyAll runs before the dictionaries below are cleared.
        base.Clear();

        foreach (GatewaySystemParameters value in Enum.GetValues(typeof(GatewaySystemParameters)))
        {
            DeviceParameters[value] = null;
            DeviceParametersToWrite[value] = false;
        }

        // Copying the current keys avoids writing to the removed LCD keys. Assigning one of them
        // through the indexer would add it back.
        foreach (GatewayLCDParameters value in SystemParameters.Keys.ToList())
        {
            SystemParameters[value] = null;
            SystemParametersToWrite[value] = false;
        }

        // This runs SetHeartBeat, which stores GatewayHeartbeat as 0 and flags it for writing, so
        // both are cleared again after it.
        NodeHeartbeatMisses = 0;
        DeviceParameters[GatewaySystemParameters.GatewayHeartbeat] = null;
        DeviceParametersToWrite[GatewaySystemParameters.GatewayHeartbeat] = false;

        // base.Clear set the name to "NONE", so the gateway default is restored here. WriteName is
        // reset because the Name setter turned it on.
        Name = DefaultName;
        WriteName = false;

        _Misses = null;

        NotifyAll();
    }

    /// <summary>
    /// Sets or clears the given condition bits in DefaultParameters and leaves the other bits
    /// unchanged. A null value is treated as 0, so the first set stores only that condition's bits.
    /// </summary>
    private void SetDefaultOutParams(DefaultOutputConditions theCond, bool theVal)
    {
        if (theVal)
            DeviceParameters[GatewaySystemParameters.DefaultParameters] = (ushort)(DeviceParameters[GatewaySystemParameters.DefaultParameters].GetValueOrDefault() | (ushort)theCond);
        else
            DeviceParameters[GatewaySystemParameters.DefaultParameters] = (ushort)(DeviceParameters[GatewaySystemParameters.DefaultParameters].GetValueOrDefault() & ~(ushort)theCond);

        DeviceParametersToWrite[GatewaySystemParameters.DefaultParameters] = true;
    }

    /// <summary>
    /// Parses the Description text of PollingInterval as a number of seconds in invariant culture
    /// and multiplies it by the count. A description of "0.5" with a count of 40 would give 20 s,
    /// shown as "00:00:20.000". double.Parse throws FormatException if the text is not numeric. The
    /// "hh" format drops whole days.
    /// </summary>
    private string NiceTimeRepresentation(ushort missCount)
    {
        var pollingSeconds = double.Parse(Protocols.Utilities.GetDescriptionFromEnumValue(PollingInterval), System.Globalization.CultureInfo.InvariantCulture);

        var timespanVal = new TimeSpan(Convert.ToInt64((pollingSeconds * missCount) * TimeSpan.TicksPerSecond));
        
        return timespanVal.ToString(@"hh\:mm\:ss\.fff");
    }

    /// <summary>
    /// Reverses SetHeartBeat. With GatewayHeartbeat 52, NodeHeartbeat 40 and a TDMA low nibble of
    /// 2, the result is (52 − 40 − 0) / 4 = 3. The cast to byte drops any fraction, so 13 / 4 =
    /// 3.25 gives 3.
    /// </summary>
    private void GetHeartBeatMisses()
    {
        var powerOf2 = (int)TDMA & 0xF;

        ushort factor = 0;

        // This threshold and factor must match the ones in SetHeartBeat, or the round trip will
        // not return the same miss count.
        if (NodeHeartbeat >= 80)
            factor = 16;
        else
            factor = 0;

        _Misses = (int)(byte)((GatewayHeartbeat - NodeHeartbeat - factor) / Math.Pow(2, powerOf2));
    }

    /// <summary>
    /// Sets GatewayHeartbeat to 2^(low four bits of TDMA) × NodeHeartbeatMisses, plus 16 when
    /// NodeHeartbeat is at least 80, plus NodeHeartbeat. The GatewayHeartbeat setter flags the
    /// value for writing. Example: NodeHeartbeat 40 gives a factor of 0, misses are 3, and a TDMA
    /// low nibble of 2 gives a multiplier of 4.
    /// </summary>
    private void SetHeartBeat()
    {
        ushort factor = 0;

        if (NodeHeartbeat >= 80)
            factor = 16;
        else
            factor = 0;

        var powerOf2 = (int)TDMA & 0xF;

        // In the same example, 4 × 3 + 0 + 40 = 52. Convert.ToUInt16 rounds, and a result above
        // 65535 is stored as 65535.
        double timecalc = Math.Pow(2, powerOf2) * NodeHeartbeatMisses + factor + NodeHeartbeat;

        GatewayHeartbeat = Convert.ToUInt16(Math.Min(timecalc, ushort.MaxValue));
    }

    /// <summary>
    /// Copies the name, every parameter key that both gateways hold, and the IO points. The copied
    /// parameters are flagged for writing, even when the copied value is null. A key missing from
    /// the source is set to null and left unflagged. Assigning Name here sets WriteName to true.
    /// </summary>
    public void ShallowCopy(Gateway copyFrom)
    {
        Name = copyFrom.Name;

        foreach (GatewaySystemParameters value in Enum.GetValues(typeof(GatewaySystemParameters)))
        {
            if (DeviceParameters.ContainsKey(value))
            {
                if (copyFrom.DeviceParameters.ContainsKey(value))
                {
                    DeviceParameters[value] = copyFrom.DeviceParameters[value];
                    DeviceParametersToWrite[value] = true;
                }
                else
                {
                    DeviceParameters[value] = null;
                    DeviceParametersToWrite[value] = false;
                }
            }
        }

        foreach (GatewayLCDParameters value in Enum.GetValues(typeof(GatewayLCDParameters)))
        {
            if(SystemParameters.ContainsKey(value))
            {
                if (copyFrom.SystemParameters.ContainsKey(value))
                {
                    SystemParameters[value] = copyFrom.SystemParameters[value];
                    SystemParametersToWrite[value] = true;
                }
                else
                {
                    SystemParameters[value] = null;
                    SystemParametersToWrite[value] = false;
                }
            }
        }

        // The points are paired by index, and only the first six inputs and the first six outputs
        // are copied.
        for (int x = 0; x < 6; x++)
        {
            InputPoints[x].ShallowCopy(copyFrom.InputPoints[x]);
            OutputPoints[x].ShallowCopy(copyFrom.OutputPoints[x]);
        }

        // NotifyAll recomputes the miss count from the copied heartbeats before it raises
        // notifications.
        NotifyAll();
    }

    /// <summary>
    /// A one-byte code that HostTimeoutValue stores in the low byte of its LCD parameter. For codes
    /// 1 and above, the member name gives 2^(code − 1) seconds, and the description shows it as
    /// mm:ss. For example, 0x07 is 64 s, shown as "01:04".
    /// </summary>
    public enum HostTimeout : byte
    {
        [Description("Disabled")]
        Disabled = 0x00,
        [Description("00:01")]
        oneSecond = 0x01,
        [Description("00:02")]
        twoSecond = 0x02,
        [Description("00:04")]
        fourSecond = 0x03,
        [Description("00:08")]
        eightSecond = 0x04,
        [Description("00:16")]
        sixteenSecond = 0x05,
        [Description("00:32")]
        thirtytwoSecond = 0x06,
        [Description("01:04")]
        sixtyFourSecond = 0x07,
        [Description("02:08")]
        onetwentyeightSecond = 0x08,
        [Description("04:16")]
        twofiftysixSecond = 0x09,
        [Description("05:32")]
        fivetwelveSecond = 0x0A,
        [Description("17:04")]
        tentwentyfourSecond = 0x0B,
        [Description("34:08")]
        twentyfortyeightSecond = 0x0C,
    }
}
