/*
 * Holds the description of a bootloading target: part number, chip name, firmware and EEPROM
 * address ranges and sizes, block size, where version data sits, a timeout and a framework flag.
 * Every property has a public getter and an internal setter, so code outside this assembly can
 * read the values but not change them. Only FirmwareSize and MinFWAddress reject negative input by
 * clamping it to zero; all other setters store the value unchanged. No relation between the
 * values, such as minimum not exceeding maximum, is enforced.
 */
namespace Bootloader
{
/// <summary>
/// Picks between the bin and ascii forms for HexVersionFormat and EEPROMVersionFormat.
/// </summary>
public enum VersionFormat
{
    bin,
    ascii
}

public class BootLoaderInformation
{
    private int _EEVerBlock;
    private int _EEVerIndex;
    /// <summary>
    /// Set to bin explicitly; _HexVerFormat also starts as bin because bin is the first enum
    /// member, value 0.
    /// </summary>
    private VersionFormat _EEVerFormat = VersionFormat.bin;
    private int _EEPartNumBytes;
    private VersionFormat _HexVerFormat;
    private int _HexVerIndex;
    private int _HexVerBlock;
    private int _Blocksize;
    private int _MaxEEPAddr;
    private int _MinEEPAddr;
    private int _EEPSize;
    private int _MaxFWAddress;
    private int _MinFWAddress;
    private int _FirmWareSize;
    private string _ChipName;
    private int _PartNumber;
    private int _BootloadingTimeout;
    /// <summary>
    /// False is also the default; the other numeric fields start at 0 and _ChipName starts null.
    /// </summary>
    private bool _IsFrameworkSoftware = false;
    
    public int PartNumber
    {
        get
        {
            return (_PartNumber);
        }

        // The internal setter lets only code in the same assembly fill in this object.
        internal set
        {
            _PartNumber = value;
        }
    }

    public string ChipName
    {
        get
        {
            return (_ChipName);
        }

        internal set
        {
            _ChipName = value;
        }
    }

    public int FirmwareSize
    {
        get
        {
            return (_FirmWareSize);
        }

        internal set
        {
            // Negative sizes are clamped, so -16 is stored as 0; there is no upper bound and no
            // check against the address range.
            if (value >= 0)
            {
                _FirmWareSize = value;
            }
            else
            {
                _FirmWareSize = 0;
            }
        }
    }

    public int MinFWAddress
    {
        get
        {
            return (_MinFWAddress);
        }

        internal set
        {
            // Same clamping as FirmwareSize; a negative start address becomes 0.
            if (value >= 0)
            {
                _MinFWAddress = value;
            }
            else
            {
                _MinFWAddress = 0;
            }
        }
    }

    public int MaxFWAddress
    {
        get
        {
            return (_MaxFWAddress);
        }

        internal set
        {
            // Stored unchecked, unlike MinFWAddress, so it may be negative or below the minimum.
            _MaxFWAddress = value;
        }
    }

    public int EEPSize
    {
        get
        {
            return (_EEPSize);
        }

        internal set
        {
            _EEPSize = value;
        }
    }

    public int MinEEPAddress
    {
        get
        {
            return (_MinEEPAddr);
        }

        internal set
        {
            // EEPROM bounds and size are stored as given, with no clamping and no consistency
            // check.
            _MinEEPAddr = value;
        }
    }

    public int MaxEEPAddress
    {
        get
        {
            return (_MaxEEPAddr);
        }

        internal set
        {
            _MaxEEPAddr = value;
        }
    }

    public int Blocksize
    {
        get
        {
            return (_Blocksize);
        }

        internal set
        {
            // Stored as given; zero or negative values are accepted.
            _Blocksize = value;
        }
    }

    public int HexVersionBlock
    {
        get
        {
            return (_HexVerBlock);
        }

        internal set
        {
            _HexVerBlock = value;
        }
    }

    public int HexVersionIndex
    {
        get
        {
            return (_HexVerIndex);
        }

        internal set
        {
            _HexVerIndex = value;
        }
    }

    public VersionFormat HexVersionFormat
    {
        get
        {
            return (_HexVerFormat);
        }

        internal set
        {
            _HexVerFormat = value;
        }
    }

    public int EEPROMVersionBlock
    {
        get
        {
            return (_EEVerBlock);
        }

        internal set
        {
            _EEVerBlock = value;
        }
    }

    public int EEPROMVersionIndex
    {
        get
        {
            return (_EEVerIndex);
        }

        internal set
        {
            _EEVerIndex = value;
        }
    }

    public VersionFormat EEPROMVersionFormat
    {
        get
        {
            return (_EEVerFormat);
        }

        internal set
        {
            _EEVerFormat = value;
        }
    }

    public int EEPROMPartNumberBytes
    {
        get
        {
            return (_EEPartNumBytes);
        }

        internal set
        {
            _EEPartNumBytes = value;
        }
    }

    public int BootloadingTimeout
    {
        get
        {
            return (_BootloadingTimeout);
        }

        internal set
        {
            // Stored without validation; any int is kept as is.
            _BootloadingTimeout = value;
        }
    }

    public bool IsFrameworkSoftware
    {
        get
        {
            return (_IsFrameworkSoftware);
        }

        internal set
        {
            _IsFrameworkSoftware = value;
        }
    }

}
}
