/*
 * Reads one hyakukcalcard element into id and edaban strings; User.ExtractCards counts these by id
 * and ignores the edaban.
 */
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "hyakukcalcard")]
    public class Hyakukcalcard
    {
        [XmlElement(ElementName = "hyakukcalcardid")]
        public string Hyakukcalcardid { get; set; }
        [XmlElement(ElementName = "hyakukcalcardedaban")]
        public string Hyakukcalcardedaban { get; set; }
    }
}
