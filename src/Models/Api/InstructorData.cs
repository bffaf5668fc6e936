/*
 * Maps a root element with repeated data children into a list of entries, each holding an id and
 * two further strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class InstructorsResponse
    {
        [XmlElement(ElementName = "data")]
        public List<InstructorData> Data { get; set; }
    }

    [XmlRoot(ElementName = "data")]
    public class InstructorData
    {
        [XmlElement(ElementName = "SidosyaId")]
        public string SidosyaId { get; set; }
        [XmlElement(ElementName = "SidoJissisya")]
        public string SidoJissisya { get; set; }
        /// <summary>
        /// DefaultFlg stays raw text; nothing here turns it into a boolean.
        /// </summary>
        [XmlElement(ElementName = "DefaultFlg")]
        public string DefaultFlg { get; set; }
    }
}
