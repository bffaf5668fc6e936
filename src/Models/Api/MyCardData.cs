/*
 * Maps a root element with repeated data children into a list of MyCardData, each keeping nine
 * card fields as raw strings. Six element names match CardData. The icon and category come from
 * CardIcon and CardCategory rather than CardIconfile and CardCategoryKbn, and CardEda has no
 * CardData counterpart.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class MyCardsResponse
    {
        [XmlElement(ElementName = "data")]
        public List<MyCardData> MyCardDatas { get; set; }
    }

    [XmlRoot(ElementName = "data")]
    public class MyCardData
    {
        [XmlElement(ElementName = "CardId")]
        public string CardId { get; set; }
        [XmlElement(ElementName = "CardMei")]
        public string CardMei { get; set; }
        [XmlElement(ElementName = "CardIcon")]
        public string CardIcon { get; set; }
        [XmlElement(ElementName = "CardBunryo")]
        public string CardBunryo { get; set; }
        [XmlElement(ElementName = "CardCategory")]
        public string CardCategory { get; set; }
        [XmlElement(ElementName = "CardEda")]
        public string CardEda { get; set; }
        [XmlElement(ElementName = "TnsikbtRyo")]
        public string TnsikbtRyo { get; set; }
        [XmlElement(ElementName = "AmaSu")]
        public string AmaSu { get; set; }
        [XmlElement(ElementName = "CardSoryo")]
        public string CardSoryo { get; set; }
    }
}
