// Stand-in for the serializer of the XML data-binding runtime (LiquidTechnologies.XmlObjects), which is not
// served here. It keeps the called forms only and hands the work to System.Xml.Serialization.XmlSerializer:
// the generated classes carry the XmlSerializer attributes that map them to their element and attribute names.
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace LiquidTechnologies.XmlObjects
{
    public class LxSerializer<T>
    {
        private static XmlSerializer serializer;

        public LxSerializer()
        {
        }

        // The generated classes are found from T itself; the assemblies are accepted for the callers' form.
        public LxSerializer(Assembly assembly) : this()
        {
        }

        public LxSerializer(Assembly[] assemblies) : this()
        {
        }

        private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(T));

        public T Deserialize(string path)
        {
            return Deserialize(path, null);
        }

        public T Deserialize(string path, XmlReaderSettings settings)
        {
            using var reader = XmlReader.Create(path, settings ?? new XmlReaderSettings());
            return (T)Serializer.Deserialize(reader);
        }

        public T Deserialize(TextReader textReader)
        {
            using var reader = XmlReader.Create(textReader, new XmlReaderSettings());
            return (T)Serializer.Deserialize(reader);
        }

        public void Serialize(string path, T value)
        {
            using var stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            Serialize(stream, value);
        }

        public void Serialize(Stream stream, T value)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using var writer = XmlWriter.Create(stream, settings);
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            Serializer.Serialize(writer, value, ns);
        }
    }
}
