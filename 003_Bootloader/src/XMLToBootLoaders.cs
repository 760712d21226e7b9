using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Bootloader
{
    /// <summary>
    /// This class is used to conver the old xml format to the new one. 
    /// </summary>
    public class XMLToBootLoaders
    {
        /// <summary>
        /// These fields are used to determine the index of the specified data element within the bootloader information xml file.
        /// </summary>
        readonly string partnumber = "part_number";
        /// <summary>
        /// These names are shared by the loader and the converter's output, so renaming one changes
        /// both what is read and what is written.
        /// </summary>
        readonly string chipname = "name";
        readonly string firmwaresz = "firmware_size";
        readonly string minfwaddress = "min_firmware_address";
        /// <summary>
        /// This name is matched exactly when reading and is also written by the converter, so files
        /// it produces read back under the same spelling. Changing it here breaks existing data
        /// files.
        /// </summary>
        readonly string maxfwaddress = "max_firmware_adress";
        readonly string eepsze = "eeprom_size";
        readonly string min_eeaddr = "min_ee_address";
        readonly string max_eeaddr = "max_ee_address";
        readonly string blocksize = "blocksize";
        readonly string hex_ver_block = "hex_ver_block";
        readonly string hex_ver_index = "hex_ver_index";
        readonly string hex_ver_format = "hex_ver_format";

        readonly string ee_ver_block = "ee_ver_block";
        readonly string ee_ver_index = "ee_ver_index";
        readonly string ee_ver_format = "ee_ver_format";
        readonly string ee_part_num_bytes = "ee_part_num_bytes";
        readonly string bootloading_timeout = "bootloading_timeout";
        readonly string is_framework_software = "is_framework_software";

        /// <summary>
        /// This stays null when no file name is given or the file cannot be opened. After a later
        /// failure it keeps the chips added before the exception.
        /// </summary>
        Dictionary<int, BootLoaderInformation> _BootLoaders;
        /// <summary>
        /// This contains all of the bootloaders that are in the data file, and inforation contained therein
        /// </summary>
        public Dictionary<int, BootLoaderInformation> BootLoaders
        {
            // Callers should check ExceptionsCaughtOnLoad before relying on this, because a failed
            // load leaves it null or only partly filled.
            get { return _BootLoaders; }
        }

        Exception _Exception;
        /// <summary>
        /// This contains an exception if one was caught when opening & parsing the xml file
        /// </summary>
        public Exception ExceptionsCaughtOnLoad
        {
            get { return _Exception; }
        }

        /// <summary>
        /// Opens the specified file if a filename is supplied, and parses the data contained therein.
        /// This file is in bits of code similar to the code that usually resides in the "SetBootLoaders" function
        /// </summary>
        public XMLToBootLoaders(string filename = "")
        {
            //don't open a file if the filename is empty
            if (filename != "")
            {
                // A missing element makes ToList()[0] throw, and a repeated part number makes Add
                // throw. Either one ends the loop, so chips after the faulty one are never loaded.
                try
                {
                    //Load the XML Document
                    XDocument xDoc = XDocument.Load(filename);
                    //create a new dictionary of Bootloaders
                    _BootLoaders = new Dictionary<int, BootLoaderInformation>();
                    // HexNumber takes bare hex digits with optional surrounding white space, and a
                    // "0x" prefix throws. For example "1F000" parses to 126976. Values above
                    // 7FFFFFFF come back negative rather than failing.
                    var style = System.Globalization.NumberStyles.HexNumber;
                    //for each chip element below the root of the XML file
                    foreach (var element in xDoc.Elements().Elements())
                    {
                        //create a local bootloaderinformation device
                        BootLoaderInformation bli = new BootLoaderInformation();
                        //find the element defining the chip name, convert it to a string and assign it to the 'chipname' property.
                        bli.ChipName = Convert.ToString(element.Descendants().Where(attr => attr.Name == chipname)
                            .Select(attr => attr.Value).ToList()[0]);
                        //find and assign the value of the blocksize to the blocksize variable
                        bli.Blocksize = Convert.ToInt32(element.Descendants().Where(attr => attr.Name == blocksize)
                            .Select(attr => attr.Value).ToList()[0]);
                        //find and assign the value of the EEPROM Version Index variable
                        bli.EEPROMVersionIndex = Convert.ToInt32(element.Descendants().Where(attr => attr.Name == ee_ver_index)
                            .Select(attr => attr.Value).ToList()[0]);
                        //find and assign the value of the EEPROM Version Block variable
                        bli.EEPROMVersionBlock = Convert.ToInt32(element.Descendants().Where(attr => attr.Name == ee_ver_block)
                            .Select(attr => attr.Value).ToList()[0]);
                        //find and assign the value of the EEPROM Part Number bytes
                        bli.EEPROMPartNumberBytes = Convert.ToInt32(element.Descendants().Where(attr => attr.Name == ee_part_num_bytes)
                            .Select(attr => attr.Value).ToList()[0]);
                        //find and assign the value of the Hex file Version Index
                        bli.HexVersionIndex = Convert.ToInt32(element.Descendants().Where(attr => attr.Name == hex_ver_index)
                            .Select(attr => attr.Value).ToList()[0]);
                        //find and assign the value of the Hex File Version Block
                        bli.HexVersionBlock = Convert.ToInt32(element.Descendants().Where(attr => attr.Name == hex_ver_block)
                            .Select(attr => attr.Value).ToList()[0]);
                        //find and assign the value of the bootload part number
                        bli.PartNumber = Convert.ToInt32(element.Descendants().Where(attr => attr.Name == partnumber)
                            .Select(attr => attr.Value).ToList()[0]);
                        //find and assign the value of the bootloading timeout
                        bli.BootloadingTimeout = Convert.ToInt32(element.Descendants().Where(attr => attr.Name == bootloading_timeout)
                            .Select(attr => attr.Value).ToList()[0]);
                        //find and assign the value of the is_framework_software variable, and convert it to a Boolean
                        bli.IsFrameworkSoftware = Convert.ToBoolean(element.Descendants().Where(attr => attr.Name == is_framework_software)
                            .Select(attr => attr.Value).ToList()[0]);
                        //find and assign the value of the hex version format & the ee version format
                        bli.HexVersionFormat = (VersionFormat)Enum.Parse(typeof(VersionFormat), Convert.ToString(element.Descendants().Where(attr => attr.Name == hex_ver_format)
                            .Select(attr => attr.Value).ToList()[0]), true);

                        // The format names are matched ignoring case, so "ASCII" and "ascii" both
                        // work. A name that is not in VersionFormat throws ArgumentException.
                        bli.EEPROMVersionFormat = (VersionFormat)Enum.Parse(typeof(VersionFormat), Convert.ToString(element.Descendants().Where(attr => attr.Name == ee_ver_format)
                            .Select(attr => attr.Value).ToList()[0]), true);
                        //find and assign the value of the eepover size, convert it to an int using the number style hex.
                        bli.EEPSize = int.Parse((element.Descendants().Where(attr => attr.Name == eepsze).Select(attr => attr.Value).ToList()[0]).ToString(), style);

                        //find and set the max eeprom address as an int using the number style hex.
                        bli.MaxEEPAddress = int.Parse((element.Descendants().Where(attr => attr.Name == max_eeaddr).Select(attr => attr.Value).ToList()[0]).ToString(), style);
                        //find and set the max firmware address converting it to an int using the number style hex.
                        bli.MaxFWAddress = int.Parse((element.Descendants().Where(attr => attr.Name == maxfwaddress).Select(attr => attr.Value).ToList()[0]).ToString(), style);
                        //find and set the min eeprom address converting it to an int using the number style hex.
                        bli.MinEEPAddress = int.Parse((element.Descendants().Where(attr => attr.Name == min_eeaddr).Select(attr => attr.Value).ToList()[0]).ToString(), style);
                        //find and set the min firmware address converting it to an int using the number style hex.
                        bli.MinFWAddress = int.Parse((element.Descendants().Where(attr => attr.Name == minfwaddress).Select(attr => attr.Value).ToList()[0]).ToString(), style);

                        //finally, set the firmware size using the number style hex.
                        bli.FirmwareSize = int.Parse((element.Descendants().Where(attr => attr.Name == firmwaresz).Select(attr => attr.Value).ToList()[0]).ToString(), style);

                        //add this to the dictionary of bootloader information recovered from the file, with the part number as the "key".
                        _BootLoaders.Add(bli.PartNumber, bli);
                    }
                }
                catch (Exception ex) //truly catch everything
                {
                    // Only one exception is kept, because the first failure stops all further
                    // parsing. It is null after a clean load.
                    _Exception = ex;
                }

            }
        }
        /// <summary>
        /// This is a utility function that will take an "old format" XML file and produce an example of the new XML Format.  This function is designed to be
        /// used in a console application to 'fix' any data files created using the old xml file format so programs can handle it correctly.  The command line should look
        /// like: programname.exe &lt;newfile&gt; &lt;oldfile&gt; - so the build order of the application "converterapp&lt;newfile&gt;&lt;oldfile&gt;" will produce the new
        /// file, and place it in the same directory as the application.
        /// </summary>
        /// <param name="oldfile">the old file, with path / filename designation.</param>
        /// <param name="newfile">the new file, with path/ filename designation</param>
        public void OldFormatToNewFormat(string oldfile, string newfile)
        {
            //load the xml file
            XDocument xDoc = XDocument.Load(oldfile);
            //make a new chips element
            XElement chips = new XElement(XName.Get("chips"));
            //create the comment that helps describe the fields and file format.
            XComment comment = new XComment("    part_number Decimal PN of chip \r\n                    name  String maker & name of chip\r\n                    firmware_size Hexadecimal representation of the TOTAL SIZE of addressable firmware space\r\n                    min_firmware_address Hexadecimal representation of the MINIMUM FIRMWARE address \r\n                    max_firmware_adress Hexadecimal representation of the MAXIMUM FIRMWARE address\r\n                    eeprom_size  Hexadecimal representation of the TOTAL SIZE of addressable eeprom space\r\n                    min_ee_address  Hexadecimal representation of the MINIMUM EEPROM address\r\n                    max_ee_address  Hexadecimal representation of the MAXIMUM EEPROM address\r\n                    blocksize Decimal Block Size used to read & write (not total MSG length, total PAYLOAD length\r\n                    hex_ver_num Which page of memory the Main Flash Version Number is in\r\n                    hex_ver_index Which index in the page the Main Flash Version Number is in\r\n                    hex_ver_format Whether the version information is stored as ascii bytes or straight binary values. \r\n                    ee_ver_num Which page of memory the EE Version Number is in\r\n                    ee_ver_index Which index in the page the EE Version Number is in\r\n                    ee_ver_format  Whether the version information is stored as ascii bytes or straight binary values.            \r\n         ");

            //for every chip element below the root, add the old format values to the new "chip" element.
            foreach (var element in xDoc.Elements().Elements())
            {
                // Every child of the root is treated as a chip, whatever its name. Because
                // Descendants() also searches nested elements, a tag repeated deeper inside a chip
                // is picked up as well.
                XElement chip = new XElement(XName.Get("chip"));
                XElement xpartnumber = new XElement(partnumber);
                // Adding the query adds each match as text, so several matches are joined into one
                // value. If nothing matches, the element is written empty, and the loader then
                // fails on it.
                xpartnumber.Add(element.Descendants().Where(attr => attr.Name == "part_number").Select(attr => attr.Value));
                chip.Add(xpartnumber);

                XElement xchipname = new XElement(chipname);
                xchipname.Add(element.Descendants().Where(attr => attr.Name == "name").Select(attr => attr.Value));
                chip.Add(xchipname);

                XElement xfirmwaresz = new XElement(firmwaresz);
                xfirmwaresz.Add(element.Descendants().Where(attr => attr.Name == "firmware_size").Select(attr => attr.Value));
                chip.Add(xfirmwaresz);

                XElement xminfirmadd = new XElement(minfwaddress);
                // The old layout names this "min_firmware", not the new "min_firmware_address".
                // The same renaming applies to the max and EEPROM address fields below.
                xminfirmadd.Add(element.Descendants().Where(attr => attr.Name == "min_firmware").Select(attr => attr.Value));
                chip.Add(xminfirmadd);

                XElement xmaxfirmadd = new XElement(maxfwaddress);
                xmaxfirmadd.Add(element.Descendants().Where(attr => attr.Name == "max_firmware").Select(attr => attr.Value));
                chip.Add(xmaxfirmadd);

                XElement xeepsize = new XElement(eepsze);
                xeepsize.Add(element.Descendants().Where(attr => attr.Name == "eeprom_size").Select(attr => attr.Value));
                chip.Add(xeepsize);

                XElement xmineeadd = new XElement(min_eeaddr);
                xmineeadd.Add(element.Descendants().Where(attr => attr.Name == "min_ee").Select(attr => attr.Value));
                chip.Add(xmineeadd);

                XElement xmaxeeadd = new XElement(max_eeaddr);
                xmaxeeadd.Add(element.Descendants().Where(attr => attr.Name == "max_ee").Select(attr => attr.Value));
                chip.Add(xmaxeeadd);

                XElement xhex_ver_block = new XElement(hex_ver_block);
                // The old "rf_block_num" and "rf_block_index" become the hex version block and
                // index in the new layout.
                xhex_ver_block.Add(element.Descendants().Where(attr => attr.Name == "rf_block_num").Select(attr => attr.Value));
                chip.Add(xhex_ver_block);

                XElement xhv = new XElement(hex_ver_index);
                xhv.Add(element.Descendants().Where(attr => attr.Name == "rf_block_index").Select(attr => attr.Value));
                chip.Add(xhv);

                XElement xee_ver_block = new XElement(ee_ver_block);
                xee_ver_block.Add(element.Descendants().Where(attr => attr.Name == "ee_block_num").Select(attr => attr.Value));
                chip.Add(xee_ver_block);

                XElement xee_ver_ind = new XElement(ee_ver_index);
                xee_ver_ind.Add(element.Descendants().Where(attr => attr.Name == "ee_block_index").Select(attr => attr.Value));
                chip.Add(xee_ver_ind);

                XElement xbl = new XElement(blocksize);
                // The old "blck_size" spelling is read here and written back under the new
                // "blocksize" name.
                xbl.Add(element.Descendants().Where(attr => attr.Name == "blck_size").Select(attr => attr.Value));
                chip.Add(xbl);

                // Nothing is read from the old file for either format, so both are written as
                // ascii. The enum's name is written as text, which the loader parses back ignoring
                // case.
                chip.Add(new XElement(hex_ver_format, VersionFormat.ascii));
                chip.Add(new XElement(ee_ver_format, VersionFormat.ascii));
                // The old layout holds none of these, and the loader requires them, so the
                // defaults of BootLoaderInformation are written.
                chip.Add(new XElement(ee_part_num_bytes, 0));
                chip.Add(new XElement(bootloading_timeout, 0));
                chip.Add(new XElement(is_framework_software, false));
                //add the chip to the chips element.
                chips.Add(chip);
            }
            //make a new document
            XDocument xnewDoc = new XDocument();
            //add the comment to the new xml file
            xnewDoc.Add(comment);
            //add the chips element to the new xml file
            xnewDoc.Add(chips);
            //save the new xml file to the specified new filename & path
            xnewDoc.Save(newfile);
        }


    }
}
