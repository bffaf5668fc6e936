/*
 * Reads five elements of a root element: four as strings and NkrYukonssu as an integer.
 */
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class LoginResponse
    {
        [XmlElement(ElementName = "KikanId")]
        public string KikanId { get; set; }
        [XmlElement(ElementName = "UserId")]
        public string UserId { get; set; }
        [XmlElement(ElementName = "PswdHnkoYoh")]
        public string PswdHnkoYoh { get; set; }
        /// <summary>
        /// Because this is an int, a missing element leaves 0 and non-numeric text makes
        /// deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "NkrYukonssu")]
        public int NkrYukonssu { get; set; }
        [XmlElement(ElementName = "PswdKgn")]
        public string PswdKgn { get; set; }
    }
}
