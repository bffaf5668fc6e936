/*
 * Pins the plain rules beneath the screens. These are ParseUtil's number formatting, e-mail and
 * phone checks, and how User maps the server's XML settings and records into its model. XML inputs
 * are deserialized with XmlSerializer straight into the response types, so element names in the
 * strings must match those types' XML mapping. Settings builds a minimal settings document in
 * which only the start date, the diet and keep periods and the card list vary.
 */
using System.Globalization;
using System.Xml.Serialization;
using Torrivan.Models.Api;
using Torrivan.Models.Ui;
using Torrivan.Utils;

namespace Torrivan.Tests;

public class RuleTests
{
    /// <summary>
    /// Digits are padded with zeros or cut without rounding, so 3.99 at 1 digit becomes 3.9. At 0
    /// digits the point is dropped. Non-numbers and negative digit counts return the input
    /// unchanged.
    /// </summary>
    [Theory]
    [InlineData("3", 2, "3.00")]
    [InlineData("3.1", 3, "3.100")]
    [InlineData("3.14", 2, "3.14")]
    [InlineData("3.99", 1, "3.9")]
    [InlineData("3.9", 0, "3")]
    [InlineData("75", 0, "75")]
    [InlineData("abc", 1, "abc")]
    [InlineData("3.14159", -1, "3.14159")]
    public void FormatNumericString_PadsOrCutsWithoutRounding(string input, int digit, string expected)
    {
        Assert.Equal(expected, ParseUtil.FormatNumericString(input, digit));
    }

    /// <summary>
    /// An underscore in the domain is refused. The two long addresses differ by one character,
    /// which marks the length limit.
    /// </summary>
    [Theory]
    [InlineData("taro.yamada@example.co.jp", true)]
    [InlineData("taro.example.com", false)]
    [InlineData("taro@exa_mple.com", false)]
    [InlineData(null, false)]
    [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa@example.com", true)]
    [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa@example.com", false)]
    public void ValidEmail_ChecksPatternAndLength(string email, bool expected)
    {
        Assert.Equal(expected, ParseUtil.ValidEmail(email));
    }

    /// <summary>
    /// Ten digits pass and nine fail. The 16-character number is too long, hyphens are accepted,
    /// and parentheses are refused.
    /// </summary>
    [Theory]
    [InlineData("090-1234-5678", true)]
    [InlineData("0312345678", true)]
    [InlineData("031234567", false)]
    [InlineData("0901234567890123", false)]
    [InlineData("090(1234)5678", false)]
    [InlineData(null, false)]
    public void ValidTel_AcceptsTenToFifteenDigitsOrHyphens(string tel, bool expected)
    {
        Assert.Equal(expected, ParseUtil.ValidTel(tel));
    }

    static T Parse<T>(string xml) => (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));

    /// <summary>
    /// Flag 1 set and flag 2 at 0 map to ReceiveEmail1 true and ReceiveEmail2 false. The third flag
    /// is absent, so ReceiveEmail3 stays false.
    /// </summary>
    static UserSettingsResponse Settings(string start, string diet, string keep, string cards = "") =>
        Parse<UserSettingsResponse>("<root><KihonJouhou><UserId>demo01</UserId><MailaddrJusinflg1>1</MailaddrJusinflg1>"
            + "<MailaddrJusinflg2>0</MailaddrJusinflg2></KihonJouhou><SokuteiJouhou>"
            + $"<GenryoKaisiHiduke>{start}</GenryoKaisiHiduke><GenryoJissiKikan>{diet}</GenryoJissiKikan>"
            + $"<GenryoIjiKikan>{keep}</GenryoIjiKikan></SokuteiJouhou><KojinbetuProgramJouhou>"
            + $"<CardTourokuJouhou>{cards}</CardTourokuJouhou><MokuhyouJouhou/></KojinbetuProgramJouhou></root>");

    /// <summary>
    /// The start day counts as day 1: starting today gives 1 and starting 29 days ago gives 30. The
    /// user is on the diet while elapsed is within the 30-day period, so 31 is off.
    /// </summary>
    [Theory]
    [InlineData(0, 1, true)]
    [InlineData(29, 30, true)]
    [InlineData(30, 31, false)]
    public void ExtractSetting_CountsDaysFromStartInclusive(int daysAgo, int elapsed, bool onDiet)
    {
        var start = DateTime.Today.AddDays(-daysAgo);
        var user = new User();
        // The invariant culture keeps the slashes whatever the device culture writes.
        user.ExtractSetting(Settings(start.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), "30", "60"));

        Assert.Equal(start, user.Duration.Start);
        Assert.Equal(elapsed, user.Duration.Elapsed);
        Assert.Equal(30, user.Duration.Diet);
        Assert.Equal(onDiet, user.Duration.IsOnDiet);
        Assert.Equal("30", user.MeasurementInfo.DurationDiet);
        Assert.Equal("60", user.MeasurementInfo.DurationKeep);
    }

    [Fact]
    public void ExtractSetting_EmptyStartAndPeriodsFallBack()
    {
        var user = new User();
        // An empty start leaves DurationStart null and both day counts at 0. Empty periods fall
        // back to the strings 90 and 95, but Duration.Diet stays 0. An empty card list gives no
        // cards.
        user.ExtractSetting(Settings("", "", ""));

        Assert.Null(user.MeasurementInfo.DurationStart);
        Assert.Equal("90", user.MeasurementInfo.DurationDiet);
        Assert.Equal("95", user.MeasurementInfo.DurationKeep);
        Assert.Equal(0, user.Duration.Diet);
        Assert.Equal(0, user.Duration.Elapsed);
        Assert.True(user.Duration.IsOnDiet);
        Assert.Empty(user.Cards);
    }

    [Fact]
    public void ExtractSetting_MapsCardsAndReceiveFlags()
    {
        var user = new User();
        // The non-numeric Kaizenryo of C2 becomes quantity 0. Its missing ZogenKbn gives a null
        // Division.
        user.ExtractSetting(Settings("2024/04/01", "90", "90",
            "<data><CdId>C1</CdId><Kaizenryo>2</Kaizenryo><ZogenKbn>1</ZogenKbn></data><data><CdId>C2</CdId><Kaizenryo>x</Kaizenryo></data>"));

        Assert.Equal("demo01", user.Id);
        Assert.True(user.PersonalInfo.ReceiveEmail1);
        Assert.False(user.PersonalInfo.ReceiveEmail2);
        Assert.False(user.PersonalInfo.ReceiveEmail3);
        Assert.Equal(new[] { ("C1", 2, "1"), ("C2", 0, (string)null) }, user.Cards.Select(c => (c.Id, c.Quantity, c.Division)));
    }

    [Fact]
    public void ExtractRecords_CollapsesRepeatedCardsPerDay()
    {
        // The placeholders are {0} steps, {1} achievement, {2} card list and {3} event list. The
        // XML itself has no braces, so string.Format only fills them.
        const string sections = "<C000000001><asa><asataijuu>70.5</asataijuu></asa><yoru><yorutaijuu>71.0</yorutaijuu></yoru></C000000001>"
            + "<C000000002><hosuu>{0}</hosuu></C000000002><C000000003><jissido>{1}</jissido><hyakukcalcardlist>{2}</hyakukcalcardlist></C000000003>"
            + "<C000000004>{3}</C000000004><C000000005/><C000000006/><C000000007><saikouketuatu>130</saikouketuatu><saiteiketuatu>85</saiteiketuatu></C000000007>";
        const string card = "<hyakukcalcard><hyakukcalcardid>{0}</hyakukcalcardid><hyakukcalcardedaban>{1}</hyakukcalcardedaban></hyakukcalcard>";
        // A appears twice with different edaban. Collapsing gives each id a quantity equal to its
        // entry count, in order of first appearance: A 2, B 1.
        var cards = string.Format(card, "A", 1) + string.Format(card, "B", 1) + string.Format(card, "A", 2);
        var user = new User();
        user.ExtractRecords(Parse<UserRecordsResponse>("<root><GenzaiTaiju>70.5</GenzaiTaiju>"
            + "<data><DataNyuryokuBi>2024/04/01</DataNyuryokuBi>" + string.Format(sections, "8000", "3", cards,
                "<eventlist><event><eventid>E1</eventid></event></eventlist>") + "</data>"
            + "<data><DataNyuryokuBi>2024/04/02</DataNyuryokuBi>" + string.Format(sections, "", "", "", "") + "</data></root>"));

        Assert.Equal(70.5, user.CurrentWeight);
        var first = user.Records[0];
        Assert.Equal(new DateTime(2024, 4, 1), first.Date);
        Assert.Equal(new[] { ("A", 2), ("B", 1) }, first.Cards.Select(c => (c.Id, c.Quantity)));
        Assert.Equal(new[] { "E1" }, first.EventIds);
        // saikouketuatu maps to the maximum pressure and saiteiketuatu to the minimum.
        Assert.Equal<(string, string, int?, int?, int?)>(("70.5", "71.0", 8000, 85, 130), (first.Fit.MorningWeight, first.Fit.NightWeight, first.Fit.StepCount,
            first.Fit.MinBloodPressure, first.Fit.MaxBloodPressure));
        var second = user.Records[1];
        Assert.Empty(second.Cards);
        Assert.Empty(second.EventIds);
        // An empty hosuu gives null steps, not 0.
        Assert.Null(second.Fit.StepCount);
    }
}
