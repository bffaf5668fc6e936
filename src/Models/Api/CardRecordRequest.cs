/*
 * Holds a request whose XML root carries two strings, a CardJssJoho list of card ids and a
 * C000000003 element. ToXML renders it as compact XML text without a declaration.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class CardRecordRequest
    {
        [XmlElement(ElementName = "DataNyuryokuBi")]
        public string DataNyuryokuBi { get; set; }
        [XmlElement(ElementName = "XNitime")]
        public string XNitime { get; set; }
        [XmlElement(ElementName = "CardJssJoho")]
        public CardJssJoho CardJssJoho { get; set; }
        [XmlElement(ElementName = "C000000003")]
        public C000000003 C000000003 { get; set; }

        public string ToXML()
        {
            // Registering only the empty prefix keeps XmlSerializer from adding its default xsi
            // and xsd namespace declarations to root.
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
                // Rewinding is needed because the writer leaves the stream positioned at its end.
                // The ASCII bytes decode unchanged under the reader's default UTF-8.
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
