/*
 * Collects the hyakukcalcard children of a hyakukcalcardlist element. An id may repeat, and
 * User.ExtractCards counts each repeat.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "hyakukcalcardlist")]
    public class Hyakukcalcardlist
    {
        [XmlElement(ElementName = "hyakukcalcard")]
        public List<Hyakukcalcard> Hyakukcalcard { get; set; }
    }
}
