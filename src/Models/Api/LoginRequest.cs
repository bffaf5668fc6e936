/*
 * Serializes a user id, a password and a LoginKbn string into a root element as single-line ASCII
 * XML, without a declaration or namespace attributes.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class LoginRequest
    {
        [XmlElement(ElementName = "UserId")]
        public string UserId { get; set; }
        [XmlElement(ElementName = "Password")]
        public string Password { get; set; }
        [XmlElement(ElementName = "LoginKbn")]
        public string LoginKbn { get; set; }

        public string ToXML()
        {
            var ns = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
            // The serializer is built from the runtime type on each call, so a subclass would also
            // serialize its own members.
            var serializer = new XmlSerializer(GetType());
            var settings = new XmlWriterSettings()
            {
                Indent = false,
                NewLineHandling = NewLineHandling.None,
                OmitXmlDeclaration = true,
                Encoding = System.Text.Encoding.ASCII
            };
            using (var stream = new MemoryStream())
            using (var writer = XmlWriter.Create(stream, settings))
            {
                serializer.Serialize(writer, this, ns);
                // The stream must be rewound before reading; otherwise the returned string would
                // be empty.
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
