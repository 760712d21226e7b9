/*
 * Reads a gateway configuration XML file with the Liquid XmlObjects serializer and returns the
 * notes text from its first file-info entry.
 */
using LiquidTechnologies.XmlObjects;
using System.Reflection;
using Ns = LiquidXmlObjects.NGGatewayConfigSchema.Ns;

namespace DXMXML
{
    public static class StaticUtilities
    {
        public static string ReadConfigFileNotes(string pathAndFileName)
        {
            try
            {
                LxSerializer<Ns.ConfigurationElm> serializer = new LxSerializer<Ns.ConfigurationElm>(new Assembly[] { typeof(LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm).Assembly });
                Ns.ConfigurationElm new_gateway_config_xml_document = serializer.Deserialize(pathAndFileName, null);
                // A null notes value becomes "", and any exception, such as an unreadable or
                // malformed file, is caught below and also yields "", so callers never see a
                // failure.
                return new_gateway_config_xml_document.File_Infos[0].Notes ?? "";
            }
            catch 
            {
                return ""; 
            }
        }
    }
}
