// XML (de)serialization helpers over XmlSerializer.
using System.IO;
using System.Xml.Serialization;

namespace netExtensionLib.Xml
{
    public static class SerializationExtension
    {
        public static string StringSerializeAs<T>(this T value)
        {
            using (var writer = new StringWriter())
            {
                // XmlSerializer is built for the static type T rather than value's runtime type,
                // so a derived instance serializes only if T declares it as an included type.
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                // StringWriter reports UTF-16, so the XML declaration in the returned text names
                // utf-16.
                return writer.ToString();
            }
        }

        public static T StringDeserializeAs<T>(this string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static void FileSerializeAs<T>(this T value, string path)
        {
            // File.Create truncates an existing file, so a shorter document leaves none of the old
            // bytes behind.
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }

        /// <summary>
        /// Unlike the other three, this is not an extension method, so call it with the type given,
        /// as FileDeserializeAs&lt;T&gt;(path).
        /// </summary>
        public static T FileDeserializeAs<T>(string path)
        {
            using (var stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
