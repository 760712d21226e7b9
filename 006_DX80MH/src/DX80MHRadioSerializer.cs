/*
 * Saves a radio's register configuration to an XML file and reads one back. RadioToXML builds an
 * mct_config root and has RadioToXElement add one mct_radio element holding the radio type and a
 * registers element of reg children, then writes the document indented with an XML declaration.
 * XMLToRadio loads a file, and BeginParsingXML reads the first mct_radio element, fills the
 * caller's dictionary and returns the type text. Register IDs are written in decimal and values in
 * four-digit hex, and the reader parses them the same way, so the writer and reader formats must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace DX80_MH
{
    /// <summary>
    /// Radio Serializer for the DX-80
    /// </summary>
    public static class DX80MHRadioSerializer
    {
        private static readonly string RootTag = "mct_config";
        private static readonly string ElementTag = "mct_radio";
        private static readonly string RadioTypeElement = "type";
        private static readonly string ConfigElement = "registers";
        private static readonly string RegisterElement = "reg";
        private static readonly string RegisterIDAttribute = "id";

        /// <summary>
        /// Produces uppercase hex padded to four digits, so 10 is written as 000A; the largest
        /// ushort, 65535, is FFFF, so every value fits.
        /// </summary>
        private static readonly string RegValueFormatSpecifier = "X4";
        /// <summary>
        /// Accepts bare hex digits with no 0x prefix, matching the X4 output, so "000A" parses back
        /// to 10.
        /// </summary>
        private static readonly System.Globalization.NumberStyles RegValueFormatStyle = System.Globalization.NumberStyles.HexNumber;

        /// <summary>
        /// Serializes the current config to the specified XML file.
        /// </summary>
        /// <param name="theRadio">The radio.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>TRUE - Serialization Succeeded | FALSE - Serialization Failed</returns>
        public static bool RadioToXML(Radio theRadio, string filename)
        {
            // Set to true only after Save returns; if creating or writing the file throws, the
            // exception propagates to the caller instead of producing false.
            bool success = false;

            XElement serializedConfigElement = new XElement(RootTag);

            //Serialize
            RadioToXElement(theRadio, serializedConfigElement);

            //Save
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = false;
            settings.Indent = true;
            settings.CloseOutput = true;
            settings.WriteEndDocumentOnClose = true;

            using (XmlWriter w = XmlWriter.Create(filename, settings))
            {
                XDocument root = new XDocument(serializedConfigElement);
                root.Save(w);

                w.Close();

                success = true;
            }

            return success;
        }

        /// <summary>
        /// Serializes the radio configuration to a specified XElement.
        /// </summary>
        /// <param name="theRadio">The radio.</param>
        /// <param name="documentRoot">The document root.</param>
        private static void RadioToXElement(Radio theRadio, XElement documentRoot)
        {
            XElement root = new XElement(ElementTag);

            //Add the Radio type...
            XElement radioType = new XElement(RadioTypeElement);
            radioType.Value = theRadio.RadioType;
            root.Add(radioType);

            //Add the Config Element
            XElement regElement = new XElement(ConfigElement);

            Dictionary<ushort, ushort> regValues = theRadio.GetConfigurationData();
            // Sorting the keys makes the file list registers in ascending ID order whatever order
            // the dictionary enumerates them, e.g. keys 12 and 3 are written as 3 then 12.
            List<ushort> regIDs = regValues.Keys.ToList();
            regIDs.Sort();

            foreach (ushort regId in regIDs)
            {
                XElement rElement = new XElement(RegisterElement);
                // The ID uses the default decimal ToString, which the reader parses with a plain
                // decimal TryParse.
                rElement.Add(new XAttribute(RegisterIDAttribute, regId.ToString()));
                rElement.Value = regValues[regId].ToString(RegValueFormatSpecifier);
                regElement.Add(rElement);
            }

            root.Add(regElement);

            //Add this to the document...
            documentRoot.Add(root);
        }

        /// <summary>
        /// Converts from the specifie XML document to a radio...
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="regValues">The reg values.</param>
        /// <returns>The radio type</returns>
        public static string XMLToRadio(string filename, ref Dictionary<ushort, ushort?> regValues)
        {
            // Stays empty when the file lacks the expected structure.
            string radioName = "";

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CheckCharacters = true;
            settings.IgnoreWhitespace = true;

            using (XmlReader reader = XmlReader.Create(filename, settings))
            {
                XDocument doc = XDocument.Load(reader);

                // Only the first mct_radio under the root is read; any further ones are ignored.
                radioName = BeginParsingXML(doc.Root, ref regValues);

                reader.Close();
            }

            return radioName;
        }

        /// <summary>
        /// Begins the parsing XML.
        /// </summary>
        /// <param name="rootElement">The root element.</param>
        /// <param name="regValues">The reg values.</param>
        /// <returns>The Radio Type</returns>
        private static string BeginParsingXML(XElement rootElement, ref Dictionary<ushort, ushort?> regValues)
        {
            string radioType = "";

            // If any required element is missing or the registers element is empty, the method
            // returns an empty type and leaves regValues untouched.
            if (rootElement.HasElements)
            {
                if (rootElement.Element(ElementTag) != null)
                {
                    XElement firstElement = rootElement.Element(ElementTag);

                    if ((firstElement.HasElements) &&
                        (firstElement.Element(RadioTypeElement) != null) &&
                        (firstElement.Element(ConfigElement) != null) &&
                        (firstElement.Element(ConfigElement).HasElements))
                    {
                        radioType = firstElement.Element(RadioTypeElement).Value.ToString();
                        // Clearing happens only after the structure has been checked, so a
                        // malformed file keeps the dictionary's earlier contents.
                        regValues.Clear();

                        XElement childElement = firstElement.Element(ConfigElement);

                        ushort regId = 0;
                        ushort regValue = 0;

                        //Iterate through all elements...
                        foreach (XElement elem in childElement.Elements())
                        {
                            if (elem.HasAttributes)
                            {
                                if ((elem.Attribute(RegisterIDAttribute) != null) && (elem.Value != null))
                                {
                                    // The ID must be a decimal number from 0 to 65535 and the
                                    // value hex text; if either parse fails, the entry is skipped
                                    // silently.
                                    if ((UInt16.TryParse(elem.Attribute(RegisterIDAttribute).Value.ToString(), out regId)) &&
                                        (UInt16.TryParse(elem.Value.ToString(), RegValueFormatStyle, System.Globalization.CultureInfo.InvariantCulture, out regValue)))
                                    {
                                        // Dictionary.Add throws ArgumentException if the same ID
                                        // appears twice in the file.
                                        regValues.Add(regId, regValue);
                                    }

                                    regId = 0;
                                    regValue = 0;
                                }
                            }
                        }
                    }

                }
            }

            // A type can be returned even when no register entry parsed successfully.
            return radioType;
        }
    }
}
