/*
 * Gathers the event children of an eventlist element into a list of EventRecord, in document
 * order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "eventlist")]
    public class EventList
    {
        [XmlElement(ElementName = "event")]
        public List<EventRecord> Event { get; set; }
    }
}
