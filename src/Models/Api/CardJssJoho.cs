/*
 * Collects every CardId child of a CardJssJoho element, in document order, into a list of strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "CardJssJoho")]
    public class CardJssJoho
    {
        [XmlElement(ElementName = "CardId")]
        public List<string> CardId { get; set; }
    }
}
