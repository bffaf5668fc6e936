/*
 * Maps a root element with repeated data children into a list of CardData, one per data element.
 * Every field is held as the raw string of a same-named child element, so any conversion is left
 * to the code that reads these objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class CardRootData
    {
        /// <summary>
        /// No wrapper element surrounds the data entries, so this list takes each data element
        /// found directly under root.
        /// </summary>
        [XmlElement(ElementName = "data")]
        public List<CardData> Cards { get; set; }
    }

    [XmlRoot(ElementName = "data")]
    public class CardData
    {
        [XmlElement(ElementName = "CardId")]
        public string CardId { get; set; }
        [XmlElement(ElementName = "CardActionKbn")]
        public string CardActionKbn { get; set; }
        [XmlElement(ElementName = "CardCategoryKbn")]
        public string CardCategoryKbn { get; set; }
        [XmlElement(ElementName = "CardYusenjun")]
        public string CardYusenjun { get; set; }
        [XmlElement(ElementName = "CardMei")]
        public string CardMei { get; set; }
        [XmlElement(ElementName = "CardIconfile")]
        public string CardIconfile { get; set; }
        [XmlElement(ElementName = "CardZogenSyoki")]
        public string CardZogenSyoki { get; set; }
        [XmlElement(ElementName = "CardSoryo")]
        public string CardSoryo { get; set; }
        [XmlElement(ElementName = "CardBunryo")]
        public string CardBunryo { get; set; }
        /// <summary>
        /// These four elements are mapped independently; if one is absent from the XML, only its
        /// own property stays null.
        /// </summary>
        [XmlElement(ElementName = "CardBaseTaijuOtoko")]
        public string CardBaseTaijuOtoko { get; set; }
        [XmlElement(ElementName = "Card100KcalJikanOtoko")]
        public string Card100KcalJikanOtoko { get; set; }
        [XmlElement(ElementName = "CardBaseTaijuOnna")]
        public string CardBaseTaijuOnna { get; set; }
        [XmlElement(ElementName = "Card100KcalJikanOnna")]
        public string Card100KcalJikanOnna { get; set; }
        [XmlElement(ElementName = "CardSakuseiKbn")]
        public string CardSakuseiKbn { get; set; }
        /// <summary>
        /// TnsikbtRyo and AmaSu also appear, under the same element names, in MyCardData.
        /// </summary>
        [XmlElement(ElementName = "TnsikbtRyo")]
        public string TnsikbtRyo { get; set; }
        [XmlElement(ElementName = "AmaSu")]
        public string AmaSu { get; set; }
    }
}
