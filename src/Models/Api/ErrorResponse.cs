/*
 * Reads the errLevel, errCode and errMsg elements of an error root element into three strings; the
 * element names are case-sensitive.
 */
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class ErrorResponse
    {
        [XmlElement("errLevel")]
        public string ErrLevel { get; set; }
        [XmlElement("errCode")]
        public string ErrCode { get; set; }
        [XmlElement("errMsg")]
        public string ErrMsg { get; set; }
    }
}
