/*
 * Maps XML with XmlSerializer attributes. RecordData models one data element whose children map to
 * the C000000001 to C000000008 classes. UserSettingsResponse and UserSettingsRequest both use the
 * root element name and share four sections. CopySettings moves those four sections from a
 * response into a request, and ToXML writes the request as one compact string. The response's
 * DkzSokuteiJouhou and its two flag strings have no counterpart in the request, so they never
 * reach that output.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Torrivan.Models.Api;

/// <summary>
/// XmlRoot applies only when RecordData is the document root. When it appears as a list item, the
/// XmlElement name on the owning property is used, and in both cases that name is data.
/// </summary>
[XmlRoot(ElementName="data")]
public class RecordData{
		/// <summary>
		/// String properties take the element text unparsed. A missing element leaves the property
		/// null.
		/// </summary>
		[XmlElement(ElementName="DataNyuryokuBi")]
		public string DataNyuryokuBi { get; set; }
		/// <summary>
		/// Because this property is typed object, its content is not converted to a fixed .NET type
		/// such as string or int.
		/// </summary>
		[XmlElement(ElementName="Jssd")]
		public object Jssd { get; set; }
		/// <summary>
		/// The text must parse as an int or deserialization fails. An empty element counts as
		/// unparsable, while a missing element leaves the value at 0.
		/// </summary>
		[XmlElement(ElementName="XNitime")]
		public int XNitime { get; set; }
		/// <summary>
		/// On serialization, elements are written in declaration order, so C000000008 comes before
		/// C000000001.
		/// </summary>
		[XmlElement(ElementName="C000000008")]
		public C000000008 C000000008 { get; set; }
		[XmlElement(ElementName="C000000001")]
		public C000000001 C000000001 { get; set; }
		[XmlElement(ElementName="C000000002")]
		public C000000002 C000000002 { get; set; }
		[XmlElement(ElementName="C000000003")]
		public C000000003 C000000003 { get; set; }
		[XmlElement(ElementName="C000000004")]
		public C000000004 C000000004 { get; set; }
		[XmlElement(ElementName="C000000005")]
		public C000000005 C000000005 { get; set; }
		[XmlElement(ElementName="C000000006")]
		public C000000006 C000000006 { get; set; }
		[XmlElement(ElementName="C000000007")]
		public C000000007 C000000007 { get; set; }
	}

[XmlRoot(ElementName="C000000008")]
public class C000000008 {
		[XmlElement(ElementName="mokuhyoutaijuu")]
		public string Mokuhyoutaijuu { get; set; }
	}

/// <summary>
/// Asa and Yoru each carry their own pair of child elements. A child that is absent stays null.
/// </summary>
[XmlRoot(ElementName="asa")]
public class Asa {
		[XmlElement(ElementName="asataijuu")]
		public string Asataijuu { get; set; }
		[XmlElement(ElementName="asazikoku")]
		public string Asazikoku { get; set; }
	}

[XmlRoot(ElementName="yoru")]
public class Yoru {
		[XmlElement(ElementName="yorutaijuu")]
		public string Yorutaijuu { get; set; }
		[XmlElement(ElementName="yoruzikoku")]
		public string Yoruzikoku { get; set; }
	}

/// <summary>
/// Either nested element may be missing, so readers should check Asa and Yoru for null.
/// </summary>
[XmlRoot(ElementName="C000000001")]
public class C000000001 {
		[XmlElement(ElementName="asa")]
		public Asa Asa { get; set; }
		[XmlElement(ElementName="yoru")]
		public Yoru Yoru { get; set; }
	}

[XmlRoot(ElementName="C000000002")]
public class C000000002 {
		[XmlElement(ElementName="hosuu")]
		public string Hosuu { get; set; }
	}

[XmlRoot(ElementName="C000000003")]
public class C000000003 {
		[XmlElement(ElementName="jissido")]
		public string Jissido { get; set; }
		[XmlElement(ElementName="hyakukcalcardlist")]
		public Hyakukcalcardlist Hyakukcalcardlist { get; set; }
	}

[XmlRoot(ElementName="C000000004")]
public class C000000004 {
		[XmlElement(ElementName="eventlist")]
		public EventList Eventlist { get; set; }
	}

[XmlRoot(ElementName="C000000005")]
public class C000000005 {
		[XmlElement(ElementName="comment")]
		public string Comment { get; set; }
	}

[XmlRoot(ElementName="C000000006")]
public class C000000006 {
		[XmlElement(ElementName="hukui")]
		public string Hukui { get; set; }
	}

[XmlRoot(ElementName="C000000007")]
public class C000000007 {
		[XmlElement(ElementName="saikouketuatu")]
		public string Saikouketuatu { get; set; }
		[XmlElement(ElementName="saiteiketuatu")]
		public string Saiteiketuatu { get; set; }
	}

/// <summary>
/// Uses the same root name as UserSettingsResponse but has only the four shared sections.
/// </summary>
[XmlRoot(ElementName = "root")]
public class UserSettingsRequest
{
    [XmlElement(ElementName = "KihonJouhou")]
    public KihonJouhou KihonJouhou { get; set; }

    [XmlElement(ElementName = "SokuteiJouhou")]
    public SokuteiJouhou SokuteiJouhou { get; set; }

    [XmlElement(ElementName = "ActionCheckListJouhou")]
    public ActionCheckListJouhou ActionCheckListJouhou { get; set; }

    [XmlElement(ElementName = "KojinbetuProgramJouhou")]
    public KojinbetuProgramJouhou KojinbetuProgramJouhou { get; set; }
    
    /// <summary>
    /// Assigns references rather than copies, so the request and the response afterwards share the
    /// same section objects, and a change made through one is seen through the other. A null
    /// argument throws.
    /// </summary>
    public void CopySettings(UserSettingsResponse settings)
    {
        KihonJouhou = settings.KihonJouhou;
        SokuteiJouhou = settings.SokuteiJouhou;
        ActionCheckListJouhou = settings.ActionCheckListJouhou;
        KojinbetuProgramJouhou = settings.KojinbetuProgramJouhou;
    }

    public string ToXML()
    {
        // A namespace list holding only the empty name stops the serializer from adding its
        // default xmlns:xsi and xmlns:xsd attributes to root.
        var namespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
        var serializer = new XmlSerializer(GetType());
        // These settings produce a single line with no XML declaration. Because the encoding is
        // ASCII, non-ASCII characters in text are written as numeric character references, for
        // example in UserKanjiSimei.
        var writerSettings = new XmlWriterSettings
        {
            Indent = false,
            NewLineHandling = NewLineHandling.None,
            OmitXmlDeclaration = true,
            Encoding = Encoding.ASCII
        };
        using var stream = new MemoryStream();
        using var writer = XmlWriter.Create(stream, writerSettings);
        serializer.Serialize(writer, this, namespaces);
        // Rewinds the stream to the start, because the writer leaves it at the end and ReadToEnd
        // would otherwise return nothing. The reader's default UTF-8 decoding reads the ASCII
        // bytes unchanged.
        stream.Position = 0;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}

/// <summary>
/// Holds the four shared sections plus DkzSokuteiJouhou and two flag strings that
/// UserSettingsRequest cannot carry.
/// </summary>
[XmlRoot(ElementName = "root")]
public class UserSettingsResponse
{
    [XmlElement(ElementName = "KihonJouhou")]
    public KihonJouhou KihonJouhou { get; set; }
    
    [XmlElement(ElementName = "SokuteiJouhou")]
    public SokuteiJouhou SokuteiJouhou { get; set; }
    
    [XmlElement(ElementName = "ActionCheckListJouhou")]
    public ActionCheckListJouhou ActionCheckListJouhou { get; set; }

    [XmlElement(ElementName = "KojinbetuProgramJouhou")]
    public KojinbetuProgramJouhou KojinbetuProgramJouhou { get; set; }

    /// <summary>
    /// Every member of this section is typed object, unlike the string members of SokuteiJouhou.
    /// </summary>
    [XmlElement(ElementName = "DkzSokuteiJouhou")]
    public DkzSokuteiJouhou DkzSokuteiJouhou { get; set; }

    /// <summary>
    /// Both flags stay raw strings and are not interpreted here.
    /// </summary>
    [XmlElement(ElementName = "DkzMkhyoSyoFlg")]
    public string DkzMkhyoSyoFlg { get; set; }
    
    [XmlElement(ElementName = "MenuHnkoTyuFlg")]
    public string MenuHnkoTyuFlg { get; set; }
}

[XmlRoot(ElementName = "KihonJouhou")]
public class KihonJouhou
{
    [XmlElement(ElementName = "UserId")]
    public string UserId { get; set; }
    
    [XmlElement(ElementName = "SidosyaId")]
    public string SidosyaId { get; set; }
    
    [XmlElement(ElementName = "MenuId")]
    public string MenuId { get; set; }
    
    [XmlElement(ElementName = "UserKanjiSimei")]
    public string UserKanjiSimei { get; set; }
    
    [XmlElement(ElementName = "UserKanaSimei")]
    public string UserKanaSimei { get; set; }
    
    [XmlElement(ElementName = "UserSeibetu")]
    public string UserSeibetu { get; set; }
    
    [XmlElement(ElementName = "UserSeinengappi")]
    public string UserSeinengappi { get; set; }
    
    [XmlElement(ElementName = "SankasyaKinmusaki")]
    public string SankasyaKinmusaki { get; set; }
    
    [XmlElement(ElementName = "Denwabangou")]
    public string Denwabangou { get; set; }
    
    /// <summary>
    /// On serialization, the mail elements are written in declaration order: MailaddrJusinflg1,
    /// then Mailaddr1 to Mailaddr3, then MailaddrJusinflg2 and MailaddrJusinflg3.
    /// </summary>
    [XmlElement(ElementName = "MailaddrJusinflg1")]
    public string MailaddrJusinflg1 { get; set; } 
    
    [XmlElement(ElementName = "Mailaddr1")]
    public string Mailaddr1 { get; set; }
    
    [XmlElement(ElementName = "Mailaddr2")]
    public string Mailaddr2 { get; set; }
    
    [XmlElement(ElementName = "Mailaddr3")]
    public string Mailaddr3 { get; set; }
    
    [XmlElement(ElementName = "MailaddrJusinflg2")]
    public string MailaddrJusinflg2 { get; set; }
    
    [XmlElement(ElementName = "MailaddrJusinflg3")]
    public string MailaddrJusinflg3 { get; set; }
}

[XmlRoot(ElementName = "SokuteiJouhou")]
public class SokuteiJouhou
{
    [XmlElement(ElementName = "GenryoKaisiHiduke")]
    public string GenryoKaisiHiduke { get; set; }
    
    [XmlElement(ElementName = "GenryoJissiKikan")]
    public string GenryoJissiKikan { get; set; }

    [XmlElement(ElementName = "GenryoIjiKikan")]
    public string GenryoIjiKikan { get; set; }
    
    [XmlElement(ElementName = "KaisiTaiju")]
    public string KaisiTaiju { get; set; }

    [XmlElement(ElementName = "Sintyo")]
    public string Sintyo { get; set; }
    
    [XmlElement(ElementName = "Fukui")]
    public string Fukui { get; set; }
    
    [XmlElement(ElementName = "SaikouKetuatu")]
    public string SaikouKetuatu { get; set; }
    
    [XmlElement(ElementName = "SaiteiKetuatu")]
    public string SaiteiKetuatu { get; set; }
    
    [XmlElement(ElementName = "MokuhyoTaiju")]
    public string MokuhyoTaiju { get; set; }
}

[XmlRoot(ElementName = "ActionCheckListJouhou")]
public class ActionCheckListJouhou
{
    /// <summary>
    /// XmlElement on a list writes each item as a repeated data element directly inside
    /// ActionCheckListJouhou, with no wrapper. For example, two items give two sibling data
    /// elements.
    /// </summary>
    [XmlElement(ElementName = "data")]
    public List<ActionCheckListJouhouData> ActionCheckListJouhouDataList { get; set; }
}

[XmlRoot(ElementName = "data")]
public class ActionCheckListJouhouData
{
    [XmlElement(ElementName = "MonsinId")]
    public string MonsinId { get; set; }
    
    [XmlElement(ElementName = "MonsinGenjoKaitoKbn")]
    public string MonsinGenjoKaitoKbn { get; set; }

    [XmlElement(ElementName = "MonsinKaizenKaitoKbn")]
    public string MonsinKaizenKaitoKbn { get; set; }

    [XmlElement(ElementName = "KiznJsMkhyStiflg")]
    public string KiznJsMkhyStiflg { get; set; }
}

[XmlRoot(ElementName = "CardTourokuJouhou")]
public class CardTourokuJouhou
{
    /// <summary>
    /// Uses the same unwrapped repeated data element layout as ActionCheckListJouhou.
    /// </summary>
    [XmlElement(ElementName = "data")]
    public List<CardTourokuJouhouData> CardTourokuJouhouDataList { get; set; }
}

[XmlRoot(ElementName = "data")]
public class CardTourokuJouhouData
{
    [XmlElement(ElementName = "CdId")]
    public string CdId { get; set; }
    
    [XmlElement(ElementName = "Kaizenryo")]
    public string Kaizenryo { get; set; }
    
    [XmlElement(ElementName = "ZogenKbn")]
    public string ZogenKbn { get; set; }
}

[XmlRoot(ElementName = "MokuhyouJouhou")]
public class MokuhyouJouhou
{
    [XmlElement(ElementName = "Mokuhyo")]
    public string Mokuhyo { get; set; }
    
    [XmlElement(ElementName = "Vision")]
    public string Vision { get; set; }
}

/// <summary>
/// Nests CardTourokuJouhou and MokuhyouJouhou, and is carried by both the request and the response.
/// </summary>
[XmlRoot(ElementName = "KojinbetuProgramJouhou")]
public class KojinbetuProgramJouhou
{
    [XmlElement(ElementName = "CardTourokuJouhou")]
    public CardTourokuJouhou CardTourokuJouhou { get; set; }
    
    [XmlElement(ElementName = "MokuhyouJouhou")]
    public MokuhyouJouhou MokuhyouJouhou { get; set; }
}

[XmlRoot(ElementName = "DkzSokuteiJouhou")]
public class DkzSokuteiJouhou
{
    [XmlElement(ElementName = "DkzGenryoKaisiHiduke")]
    public object DkzGenryoKaisiHiduke { get; set; }

    [XmlElement(ElementName = "DkzGenryoJissiKikan")]
    public object DkzGenryoJissiKikan { get; set; }

    [XmlElement(ElementName = "DkzGenryoIjiKikan")]
    public object DkzGenryoIjiKikan { get; set; }

    [XmlElement(ElementName = "DkzKaisiTaiju")]
    public object DkzKaisiTaiju { get; set; }

    [XmlElement(ElementName = "DkzSktSintyo")]
    public object DkzSktSintyo { get; set; }

    [XmlElement(ElementName = "DkzSktFukui")]
    public object DkzSktFukui { get; set; }

    [XmlElement(ElementName = "DkzSktHighBldPrs")]
    public object DkzSktHighBldPrs { get; set; }

    [XmlElement(ElementName = "DkzSktLowBldPrs")]
    public object DkzSktLowBldPrs { get; set; }

    [XmlElement(ElementName = "DkzMokuhyoTaiju")]
    public object DkzMokuhyoTaiju { get; set; }
}
