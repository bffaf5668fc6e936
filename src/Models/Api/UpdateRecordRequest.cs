/*
 * Serializes a single UserId into a root element as one line of ASCII XML, with no declaration and
 * no namespace attributes.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class UpdateRecordRequest
    {
        /// <summary>
        /// This is the only mapped field, so a null UserId yields an empty root element.
        /// </summary>
        [XmlElement(ElementName = "UserId")]
        public string UserId { get; set; }
        public string ToXML()
        {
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
                // Rewinding lets the reader see the bytes just written instead of the stream's
                // end.
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
