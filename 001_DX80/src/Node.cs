/*
 * Holds a node radio's settings in one dictionary of nullable 16-bit values keyed by
 * NodeSystemParameters, with a parallel dictionary of write flags. The typed properties cast the
 * stored values, and their setters store the new value, set its write flag and raise
 * PropertyChanged. Five default output conditions share the DefaultParameters value as bit flags,
 * which SetDefaultOutParams sets and clears. Clear, ShallowCopy and NotifyAll extend the Radio
 * versions with these parameters. A separate struct groups manufacturing version and part strings.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace DX80;

public class Node : Radio
{
    /// <summary>
    /// Equals the "NONE" that Radio's Name setter stores when given "None", which is the name
    /// Radio.InUse treats as unconfigured.
    /// </summary>
    public static string DefaultName => "NONE";

    /// <summary>
    /// The constructor creates one entry per NodeSystemParameters value, set to null. Null means no
    /// value has been loaded or set.
    /// </summary>
    public Dictionary<NodeSystemParameters, ushort?> DeviceParameters { get; private set; }

    public Dictionary<NodeSystemParameters, bool> DeviceParametersToWrite { get; private set; }

    public NodeHealth CurrentNodeHealth 
    {
        // The whole 16-bit value is cast to NodeHealth, and null reads as the member with value 0.
        get => (NodeHealth)DeviceParameters[NodeSystemParameters.DatalinkStrength].GetValueOrDefault();
        set 
        {
            DeviceParameters[NodeSystemParameters.DatalinkStrength] = (ushort)value;
            DeviceParametersToWrite[NodeSystemParameters.DatalinkStrength] = true;

            OnPropertyChanged(nameof(CurrentNodeHealth));
        }
    }

    public RXInterval RXTime
    {
        // The whole 16-bit value is cast to RXInterval, and null reads as the member with value 0.
        get => (RXInterval)DeviceParameters[NodeSystemParameters.RXModeToggleTimer].GetValueOrDefault();
        set
        {
            DeviceParameters[NodeSystemParameters.RXModeToggleTimer] = (ushort)value;
            DeviceParametersToWrite[NodeSystemParameters.RXModeToggleTimer] = true;

            OnPropertyChanged(nameof(RXTime));
        }
    }

    public bool HostLinkFailure
    {
        // Each failure, power-up and sync property reads one flag of DefaultParameters through
        // HasFlag. A null parameter reads as no flags set.
        get => ((DefaultOutputConditions)DeviceParameters[NodeSystemParameters.DefaultParameters].GetValueOrDefault()).HasFlag(DefaultOutputConditions.HostLinkFail);
        set
        {
            SetDefaultOutParams(DefaultOutputConditions.HostLinkFail, value);

            OnPropertyChanged(nameof(HostLinkFailure));
        }
    }

    public bool NodeLinkFailure
    {
        get => ((DefaultOutputConditions)DeviceParameters[NodeSystemParameters.DefaultParameters].GetValueOrDefault()).HasFlag(DefaultOutputConditions.NodeLinkFail);
        set
        {
            SetDefaultOutParams(DefaultOutputConditions.NodeLinkFail, value);

            OnPropertyChanged(nameof(NodeLinkFailure));
        }
    }

    public bool GatewayLinkFailure
    {
        get => ((DefaultOutputConditions)DeviceParameters[NodeSystemParameters.DefaultParameters].GetValueOrDefault()).HasFlag(DefaultOutputConditions.GatewayLinkFail);
        set
        {
            SetDefaultOutParams(DefaultOutputConditions.GatewayLinkFail, value);

            OnPropertyChanged(nameof(GatewayLinkFailure));
        }
    }

    public bool PowerUp
    {
        get => ((DefaultOutputConditions)DeviceParameters[NodeSystemParameters.DefaultParameters].GetValueOrDefault()).HasFlag(DefaultOutputConditions.PowerUp);
        set
        {
            SetDefaultOutParams(DefaultOutputConditions.PowerUp, value);

            OnPropertyChanged(nameof(PowerUp));
        }
    }

    public bool OutOfSync
    {
        get => ((DefaultOutputConditions)DeviceParameters[NodeSystemParameters.DefaultParameters].GetValueOrDefault()).HasFlag(DefaultOutputConditions.OutOfSync);
        set
        {
            SetDefaultOutParams(DefaultOutputConditions.OutOfSync, value);

            OnPropertyChanged(nameof(OutOfSync));
        }
    }

    /// <summary>
    /// Base InUse checks the name and the IO points. If neither shows use, any non-null parameter
    /// value marks the node as in use.
    /// </summary>
    public override bool InUse
    {
        get
        {
            var retVal = base.InUse;

            if (!retVal)
            {
                foreach (var value in DeviceParameters.Values)
                    if (value is not null)
                    {
                        retVal = true;
                        break;
                    }
            }

            return retVal;
        }
    }

    /// <summary>
    /// The id is passed to the base constructor, which gives it to every input and output point
    /// before ConstructorActions runs.
    /// </summary>
    public Node(int id)
        : base(id)
    {
        ConstructorActions();
    }

    private void ConstructorActions()
    {
        DeviceParameters = [];
        DeviceParametersToWrite = [];

        foreach (NodeSystemParameters value in Enum.GetValues(typeof(NodeSystemParameters)))
        {
            DeviceParameters.Add(value, null);
            DeviceParametersToWrite.Add(value, false);
        }
    }

    /// <summary>
    /// Sets or clears the given condition bits in DefaultParameters and leaves the other bits
    /// unchanged. A null value is treated as 0.
    /// </summary>
    private void SetDefaultOutParams(DefaultOutputConditions theCond, bool theVal)
    {
        if (theVal)
            DeviceParameters[NodeSystemParameters.DefaultParameters] = (ushort)(DeviceParameters[NodeSystemParameters.DefaultParameters].GetValueOrDefault() | (ushort)theCond);
        else
            DeviceParameters[NodeSystemParameters.DefaultParameters] = (ushort)(DeviceParameters[NodeSystemParameters.DefaultParameters].GetValueOrDefault() & ~(ushort)theCond);

        DeviceParametersToWrite[NodeSystemParameters.DefaultParameters] = true;
    }

    /// <summary>
    /// base.Clear resets the name, clears the IO points and notifies listeners. The parameters are
    /// nulled and unflagged afterwards, so NotifyAll runs again to publish the cleared values.
    /// </summary>
    public override void Clear()
    {
        base.Clear();

        foreach (NodeSystemParameters value in Enum.GetValues(typeof(NodeSystemParameters)))
        {
            DeviceParameters[value] = null;
            DeviceParametersToWrite[value] = false;
        }

        NotifyAll();
    }

    /// <summary>
    /// Unlike Gateway.ShallowCopy, this leaves DeviceParametersToWrite unchanged, so copied values
    /// are not flagged for writing. Assigning Name still sets WriteName to true.
    /// </summary>
    public void ShallowCopy(Node copyFrom)
    {
        Name = copyFrom.Name;

        foreach (NodeSystemParameters value in Enum.GetValues(typeof(NodeSystemParameters)))
        {
            if (DeviceParameters.ContainsKey(value))
            {
                if (copyFrom.DeviceParameters.ContainsKey(value))
                    DeviceParameters[value] = copyFrom.DeviceParameters[value];
                else
                    DeviceParameters[value] = null;
            }
        }

        // The points are paired by index, and only the first six of each list are copied.
        for (int x = 0; x < 6; x++)
        {
            InputPoints[x].ShallowCopy(copyFrom.InputPoints[x]);
            OutputPoints[x].ShallowCopy(copyFrom.OutputPoints[x]);
        }

        NotifyAll();
    }

    public override void NotifyAll()
    {
        OnPropertyChanged(nameof(CurrentNodeHealth));
        OnPropertyChanged(nameof(RXTime));
        OnPropertyChanged(nameof(PowerUp));
        OnPropertyChanged(nameof(OutOfSync));
        OnPropertyChanged(nameof(HostLinkFailure));
        OnPropertyChanged(nameof(NodeLinkFailure));
        OnPropertyChanged(nameof(GatewayLinkFailure));

        base.NotifyAll();
    }
}

/// <summary>
/// A value type that only groups strings. A default instance has all eleven strings set to null.
/// </summary>
public struct ManufacturingInformation
{
    public string RFHexVersion { get; set; }
    public string RFHexPartNumber { get; set; }
    public string LCDHexVersion { get; set; }
    public string LCDHexPartNumber { get; set; }

    public string RFEEPVersion { get; set; }
    public string RFEEPPartNumber { get; set; }
    public string LCDEEPVersion { get; set; }
    public string LCDEEPPartNumber { get; set; }

    public string ModelNumber { get; set; }
    public string ProductionDate { get; set; }
    public string SerialNumber { get; set; }
}
