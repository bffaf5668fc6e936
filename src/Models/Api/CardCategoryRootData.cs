/*
 * Maps a root element with repeated data children into a list of card categories, each reading
 * three strings from child elements named like its properties.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class CardCategoryRootData
    {
        /// <summary>
        /// The data elements sit directly under root with no wrapping list element.
        /// </summary>
        [XmlElement(ElementName = "data")]
        public List<CardCategoryData> CardCategories { get; set; }
    }

    [XmlRoot(ElementName = "data")]
    public class CardCategoryData
    {
        [XmlElement(ElementName = "CardActionKbn")]
        public string CardActionKbn { get; set; }
        [XmlElement(ElementName = "CardCategoryKbn")]
        public string CardCategoryKbn { get; set; }
        [XmlElement(ElementName = "CardCategoryMei")]
        public string CardCategoryMei { get; set; }
    }
}
