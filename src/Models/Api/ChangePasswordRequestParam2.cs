/*
 * Serializes a user id and a KinoId string into one root element of single-line XML, with no
 * declaration and no namespace attributes.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class ChangePasswordRequestParam2
    {
        [XmlElement(ElementName = "UserId")]
        public string UserId { get; set; }
        [XmlElement(ElementName = "KinoId")]
        public string KinoId { get; set; }
        public string ToXML()
        {
            // The empty-prefix namespace set stops XmlSerializer from writing xmlns:xsi and
            // xmlns:xsd onto root.
            var ns = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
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
                // The stream is rewound before reading; otherwise ReadToEnd would start at the end
                // and return an empty string.
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
