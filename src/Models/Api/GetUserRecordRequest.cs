/*
 * Builds the XML text of a request with a user id, two integer day counts and three more strings
 * under one root element. ToXML serializes it as one ASCII line with no declaration and no
 * namespace attributes.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class GetUserRecordRequest
    {
        [XmlElement(ElementName = "UserId")]
        public string UserId { get; set; }
        /// <summary>
        /// Both day counts are ints, so they are always written, 0 included, whereas a null string
        /// field drops its element.
        /// </summary>
        [XmlElement(ElementName = "KaisiNissuu")]
        public int KaisiNissuu { get; set; }
        [XmlElement(ElementName = "ShuryouNissuu")]
        public int ShuryouNissuu { get; set; }
        [XmlElement(ElementName = "OutptFrmt")]
        public string OutptFrmt { get; set; }
        [XmlElement(ElementName = "ZeroFlg")]
        public string ZeroFlg { get; set; }
        [XmlElement(ElementName = "TodayFlg")]
        public string TodayFlg { get; set; }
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
                // Rewinding to position 0 lets the reader return the whole serialized text.
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
