/*
 * Maps a root element with repeated data children into a list of events, each holding an id, a
 * name and two icon file strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class EventsResponse
    {
        [XmlElement(ElementName = "data")]
        public List<EventData> Events { get; set; }
    }

    /// <summary>
    /// This type has no XmlRoot of its own, so it takes its element name, data, from the Events
    /// property that holds it.
    /// </summary>
    public class EventData
    {
        [XmlElement(ElementName = "SeikatuKirokuId")]
        public string SeikatuKirokuId { get; set; }
        [XmlElement(ElementName = "SeikatuKirokuMei")]
        public string SeikatuKirokuMei { get; set; }
        [XmlElement(ElementName = "SeikatuKirokuIconfile")]
        public string SeikatuKirokuIconfile { get; set; }
        [XmlElement(ElementName = "SeikatuKirokuIconfileSml")]
        public string SeikatuKirokuIconfileSml { get; set; }
    }
}
