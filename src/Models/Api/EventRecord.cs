/*
 * Holds the eventid text of one event element; User.ExtractRecords copies these into EventIds.
 */
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "event")]
    public class EventRecord
    {
        [XmlElement(ElementName = "eventid")]
        public string Eventid { get; set; }
    }
}
