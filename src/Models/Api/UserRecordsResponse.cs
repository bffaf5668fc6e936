/*
 * Maps a root element with three string fields and any number of sibling data elements. Each data
 * element is mapped to a RecordData in RecordDatas, in document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torrivan.Models.Api;

[XmlRoot(ElementName = "root")]
public class UserRecordsResponse
{
    [XmlElement(ElementName = "GenzaiTaiju")]
    public string GenzaiTaiju { get; set; }
    
    [XmlElement(ElementName = "GenryoJissiKikan")]
    public string GenryoJissiKikan { get; set; }
    
    [XmlElement(ElementName = "UserSeinengappi")]
    public string UserSeinengappi { get; set; }

    [XmlElement(ElementName = "data")]
    public List<RecordData> RecordDatas { get; set; }
}
