/*
 * Converts between objects and XML strings with XmlSerializer, and strips the characters that XML
 * 1.0 forbids.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Utilities
{
    public static class XmlUtils
    {
        public static T LoadFromXMLString<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Indented XML whose declaration says UTF-8, the encoding FileUtils writes.
        /// </summary>
        public static string ToXml(object obj)
        {
            // The runtime type is used, so a derived object's own fields are written too.
            var serializer = new XmlSerializer(obj.GetType());
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var stream = new MemoryStream())
            {
                // The writer must be disposed before the stream is read, or buffered output would
                // be missing from the result.
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    serializer.Serialize(writer, obj);
                }
                // The writer's encoding emits no BOM, so the decoded string has no leading U+FEFF.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Drops the characters XML 1.0 does not allow (control characters, lone surrogates,
        /// U+FFFE and U+FFFF). A null text stays null.
        /// </summary>
        public static string CleanInvalidXmlChars(string text)
        {
            if (text == null)
            {
                return null;
            }
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (XmlConvert.IsXmlChar(c))
                {
                    sb.Append(c);
                }
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], c))
                {
                    sb.Append(c).Append(text[i + 1]);
                    // Skips the low surrogate that was just appended.
                    i++;
                }
            }
            return sb.ToString();
        }
    }
}
