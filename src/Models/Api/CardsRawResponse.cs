/*
 * Reads three string elements from an XML root; any element that is absent leaves its property
 * null.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class CardsRawResponse
    {
        [XmlElement(ElementName = "O0000000001")]
        public string O0000000001 { get; set; }
        [XmlElement(ElementName = "O0000000002")]
        public string O0000000002 { get; set; }
        [XmlElement(ElementName = "O0000000003")]
        public string O0000000003 { get; set; }
    }
}
