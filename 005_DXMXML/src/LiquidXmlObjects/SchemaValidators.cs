// Validators of the two configuration file schemas: each checks a file against its .xsd (embedded in this assembly)
// and reports every error and warning to the handler it is given.
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

namespace LiquidXmlObjects
{
    public abstract class ConfigSchemaValidatorBase
    {
        private readonly string resourceName;
        /// <summary>
        /// Built on first use and then reused by every later Validate call on this instance.
        /// </summary>
        private XmlSchemaSet schemas;

        protected ConfigSchemaValidatorBase(string resourceName)
        {
            this.resourceName = resourceName;
        }

        private XmlSchemaSet Schemas
        {
            get
            {
                if (schemas == null)
                {
                    using Stream xsd = typeof(ConfigSchemaValidatorBase).Assembly.GetManifestResourceStream(resourceName);
                    var set = new XmlSchemaSet();
                    // With no handler passed to XmlSchema.Read, an error in the schema itself
                    // throws instead of reaching the caller's handler.
                    set.Add(XmlSchema.Read(xsd, null));
                    set.Compile();
                    schemas = set;
                }
                return schemas;
            }
        }

        public void Validate(string path, ValidationEventHandler handler)
        {
            using XmlReader reader = XmlReader.Create(path, Settings(handler));
            // Reading to the end drives the validation: each node passes through the validating
            // reader, and its errors and warnings go to the handler.
            while (reader.Read()) { }
        }

        public void Validate(TextReader textReader, ValidationEventHandler handler)
        {
            using XmlReader reader = XmlReader.Create(textReader, Settings(handler));
            while (reader.Read()) { }
        }

        private XmlReaderSettings Settings(ValidationEventHandler handler)
        {
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema, Schemas = Schemas };
            // Without this flag, warnings are dropped and only errors are reported.
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            // With no handler, a validation error throws an XmlSchemaValidationException on the
            // first invalid node.
            if (handler != null)
            {
                settings.ValidationEventHandler += handler;
            }
            return settings;
        }
    }
}

namespace LiquidXmlObjects.NGGatewayConfigSchema
{
    public class NGGatewayConfigSchemaValidator : ConfigSchemaValidatorBase
    {
        /// <summary>
        /// Picks the embedded schema by its resource name; the base class loads and compiles it.
        /// </summary>
        public NGGatewayConfigSchemaValidator() : base("DXMXML.NGGatewayConfigSchema.xsd") { }
    }
}

namespace LiquidXmlObjects.NGGatewayConfigSchemaR2
{
    public class NGGatewayConfigSchemaR2Validator : ConfigSchemaValidatorBase
    {
        public NGGatewayConfigSchemaR2Validator() : base("DXMXML.NGGatewayConfigSchemaR2.xsd") { }
    }
}
