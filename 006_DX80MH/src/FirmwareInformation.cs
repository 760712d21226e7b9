/*
 * Holds part-number and version strings for an RF section and an LCD section, each with a firmware
 * entry and an EEPROM entry, as an object that UI bindings can watch. The properties are plain
 * auto-properties and raise no change events when set. Code that assigns them must call
 * FireAllProps afterwards for listeners to see the new values. The copy constructor builds a
 * separate object that holds the same text.
 */
namespace DX80_MH;

using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using static System.Net.Mime.MediaTypeNames;
using static System.Net.WebRequestMethods;
public class FirmwareInformation : INotifyPropertyChanged
{
    public string RF_Firmware_PN { get; set; }
    public string RF_Firmware_Version { get; set; }
    public string RF_EEPROM_PN { get; set; }
    public string RF_EEPROM_Version { get; set; }


    public string LCD_Firmware_PN { get; set; }
    public string LCD_Firmware_Version { get; set; }
    public string LCD_EEPROM_PN { get; set; }
    public string LCD_EEPROM_Version { get; set; }

    /// <summary>
    /// Every field starts at a placeholder, "0" for part numbers and "0.0" for versions, so no
    /// property is null and the copy constructor can read a default instance.
    /// </summary>
    public FirmwareInformation()
    {
        RF_EEPROM_Version = "0.0";
        RF_EEPROM_PN = "0";
        RF_Firmware_PN = "0";
        RF_Firmware_Version = "0.0";

        LCD_EEPROM_PN = "0";
        LCD_EEPROM_Version = "0.0";
        LCD_Firmware_PN = "0";
        LCD_Firmware_Version = "0.0";
    }

    /// <summary>
    /// Throws NullReferenceException if from, or any of its eight strings, is null, because
    /// ToCharArray is called on each one.
    /// </summary>
    public FirmwareInformation(FirmwareInformation from)
    {
        RF_EEPROM_PN = new string(from.RF_EEPROM_PN.ToCharArray());
        RF_EEPROM_Version = new string(from.RF_EEPROM_Version.ToCharArray());
        RF_Firmware_PN = new string(from.RF_Firmware_PN.ToCharArray());
        RF_Firmware_Version = new string(from.RF_Firmware_Version.ToCharArray());

        LCD_EEPROM_PN = new string(from.LCD_EEPROM_PN.ToCharArray());
        LCD_EEPROM_Version = new string(from.LCD_EEPROM_Version.ToCharArray());
        LCD_Firmware_PN = new string(from.LCD_Firmware_PN.ToCharArray());
        LCD_Firmware_Version = new string(from.LCD_Firmware_Version.ToCharArray());
        FireAllProps();
    }

    /// <summary>
    /// Raises one event per property so a listener can refresh all eight values after a batch of
    /// assignments.
    /// </summary>
    public void FireAllProps()
    {
        OnPropertyChanged("RF_Firmware_PN");
        OnPropertyChanged("RF_Firmware_Version");
        OnPropertyChanged("RF_EEPROM_PN");
        OnPropertyChanged("RF_EEPROM_Version");

        OnPropertyChanged("LCD_Firmware_PN");
        OnPropertyChanged("LCD_Firmware_Version");
        OnPropertyChanged("LCD_EEPROM_PN");
        OnPropertyChanged("LCD_EEPROM_Version");
    }
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Copying the event to a local keeps a handler that unsubscribes between the check and the
    /// call from causing a null invocation. Every caller here passes the name explicitly.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string name = "")
    {
        PropertyChangedEventHandler? handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
