/*
 * Holds a request whose XML root carries two strings, a CardJssJoho card-id list and seven
 * C-numbered sections. ToXML writes it out as one line of ASCII XML with no declaration. The first
 * three elements match CardRecordRequest, which carries C000000003 in place of these seven.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class UserRecordRequest
    {
        [XmlElement(ElementName = "DataNyuryokuBi")]
        public string DataNyuryokuBi { get; set; }
        [XmlElement(ElementName = "XNitime")]
        public string XNitime { get; set; }
        [XmlElement(ElementName = "CardJssJoho")]
        public CardJssJoho CardJssJoho { get; set; }
        /// <summary>
        /// Any section left null is left out of the XML, so a request can carry only the sections
        /// that were set.
        /// </summary>
        [XmlElement(ElementName = "C000000001")]
        public C000000001 C000000001 { get; set; }
        [XmlElement(ElementName = "C000000002")]
        public C000000002 C000000002 { get; set; }
        [XmlElement(ElementName = "C000000004")]
        public C000000004 C000000004 { get; set; }
        [XmlElement(ElementName = "C000000005")]
        public C000000005 C000000005 { get; set; }
        [XmlElement(ElementName = "C000000006")]
        public C000000006 C000000006 { get; set; }
        [XmlElement(ElementName = "C000000007")]
        public C000000007 C000000007 { get; set; }
        [XmlElement(ElementName = "C000000008")]
        public C000000008 C000000008 { get; set; }

        public string ToXML()
        {
            // The empty-prefix namespace set suppresses the default xsi and xsd declarations on
            // root.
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
                // The stream is rewound so ReadToEnd returns the full text.
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
