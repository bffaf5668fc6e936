/*
 * Serializes three password strings into a root element as one line of ASCII XML, omitting the XML
 * declaration and namespace attributes.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torrivan.Models.Api
{
    [XmlRoot(ElementName = "root")]
    public class ChangePasswordRequestParam3
    {
        /// <summary>
        /// A null password omits its element entirely, because XmlSerializer skips null strings
        /// that are not marked nullable.
        /// </summary>
        [XmlElement(ElementName = "Password")]
        public string Password { get; set; }
        [XmlElement(ElementName = "Password2")]
        public string Password2 { get; set; }
        [XmlElement(ElementName = "Password3")]
        public string Password3 { get; set; }
        public string ToXML()
        {
            var ns = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
            var serializer = new XmlSerializer(GetType());
            // Indent off and NewLineHandling None keep the output free of line breaks and of
            // whitespace between elements.
            var settings = new XmlWriterSettings()
            {
                Indent = false,
                NewLineHandling = NewLineHandling.None,
                OmitXmlDeclaration = true,
                Encoding = System.Text.Encoding.ASCII
            };
            using (var stream = new MemoryStream())
            using (var writer = XmlWriter.Create(stream, settings))
            {
                serializer.Serialize(writer, this, ns);
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
