// Stand-in for the health server behind ApiService.commonUrl, the app's only server. It answers
// the form posts of ApiService (parameter[0..3], XML inside) on any path of
// http://127.0.0.1:<port>/ with the XML the app's models read. Users, settings, daily records,
// the card master and the events live in memory, seeded at start from HealthData.xml (the diet
// start counted back from today). Sessions are a cookie set by the login.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace ApiServer;

public class HealthServer
{
    // A day's record sections in the app's RecordData order, with the parts it reads on every day.
    static readonly (string Name, string[] Parts)[] Sections =
    [
        ("C000000008", []), ("C000000001", ["asa", "yoru"]), ("C000000002", []),
        ("C000000003", ["hyakukcalcardlist"]), ("C000000004", []), ("C000000005", []),
        ("C000000006", []), ("C000000007", []),
    ];
    static readonly XElement Ok = new("root", new XElement("errLevel", "0"));

    readonly HttpListener listener = new();
    readonly XElement data;
    readonly Dictionary<string, XElement> sessions = new();

    public string Url { get; }

    public HealthServer(int port)
    {
        Url = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Url);
        data = XElement.Load(Path.Combine(AppContext.BaseDirectory, "HealthData.xml"));
        foreach (var user in data.Elements("user"))
        {
            var start = user.Descendants("GenryoKaisiHiduke").Single();
            var first = DateTime.Today.AddDays(-(int)start.Attribute("daysAgo"));
            start.RemoveAttributes();
            start.Value = Day(first);
            foreach (var day in user.Element("records").Elements())
                day.ReplaceAttributes(new XAttribute("date", Day(first.AddDays((int)day.Attribute("day") - 1))));
        }
    }

    public void Start()
    {
        listener.Start();
        _ = Task.Run(Serve);
    }

    public void Stop() => listener.Close();

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // One request at a time, so the state needs no locks.
    async Task Serve()
    {
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            try { Handle(ctx); }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                ctx.Response.StatusCode = 500;
                ctx.Response.Close();
            }
        }
    }

    void Handle(HttpListenerContext ctx)
    {
        var form = HttpUtility.ParseQueryString(new StreamReader(ctx.Request.InputStream).ReadToEnd());
        XElement P(int i) => XElement.Parse(form[$"parameter[{i}]"]);
        var op = form["parameter[0]"] + "/" + form["parameter[1]"];
        XElement body;
        if (op == "S005000000/0000000002")
            body = Login(P(2), ctx.Response);
        else if (!sessions.TryGetValue(ctx.Request.Cookies["JSESSIONID"]?.Value ?? "", out var user))
            body = Error("004", "セッションの有効期限が切れました。");
        else
            body = op switch
            {
                "0000000020/0000000002" => new XElement("root", user.Element("settings").Elements()),
                "0000000004/0000000005" => Records(user, P(2)),
                "0000000004/0000000009" => UpdateRecord(user, P(3)),
                "0000000009/0000000002" => UpdateSettings(user, P(3)),
                "0000000002/0000000003" => ChangePassword(user, P(3)),
                "0000000205/0000000001" => Set(user, "KykDoiFlg", (string)P(3).Element("KykDoiFlg")),
                "0000000004/0000000007" => new XElement("root", data.Element("events").Elements()),
                "0000000009/0000000004" => new XElement("root",
                    new XElement("O0000000002", Text(data.Element("categories"))),
                    new XElement("O0000000003", Text(data.Element("cards")))),
                "0000000004/0000000008" => MyCards(user),
                _ => Error("001", "この処理は利用できません。"),
            };
        ctx.Response.ContentType = "text/xml; charset=UTF-8";
        ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body.ToString(SaveOptions.DisableFormatting)));
        ctx.Response.Close();
    }

    XElement Login(XElement req, HttpListenerResponse response)
    {
        var user = data.Elements("user").FirstOrDefault(u => (string)u.Element("login").Element("UserId") == (string)req.Element("UserId"));
        if (user == null || (string)user.Attribute("password") != (string)req.Element("Password"))
            return Error("006", "ユーザーIDまたはパスワードが正しくありません。");
        var session = Guid.NewGuid().ToString("N");
        sessions[session] = user;
        response.AppendHeader("Set-Cookie", $"JSESSIONID={session}; Path=/");
        return new XElement("root", Ok.Elements(), user.Element("login").Elements());
    }

    XElement UpdateSettings(XElement user, XElement req)
    {
        foreach (var section in req.Elements())
            user.Element("settings").Element(section.Name).ReplaceWith(new XElement(section));
        return Ok;
    }

    XElement ChangePassword(XElement user, XElement req)
    {
        if ((string)req.Element("Password") != (string)user.Attribute("password"))
            return Error("006", "現在のパスワードが正しくありません。");
        user.Element("login").SetElementValue("PswdHnkoYoh", "0");
        return Set(user, "password", (string)req.Element("Password2"));
    }

    // Days KaisiNissuu..ShuryouNissuu counted from the diet start (day 1), every section present.
    XElement Records(XElement user, XElement req)
    {
        var settings = user.Element("settings");
        var start = DateTime.Parse((string)settings.Element("SokuteiJouhou").Element("GenryoKaisiHiduke"), CultureInfo.InvariantCulture);
        var weight = user.Element("records").Elements().OrderByDescending(d => (string)d.Attribute("date"), StringComparer.Ordinal)
            .Select(d => d.Element("C000000001"))
            .SelectMany(w => new[] { (string)w?.Element("yoru")?.Element("yorutaijuu"), (string)w?.Element("asa")?.Element("asataijuu") })
            .FirstOrDefault(w => !string.IsNullOrEmpty(w));
        var root = new XElement("root",
            new XElement("GenzaiTaiju", weight),
            new XElement("GenryoJissiKikan", (string)settings.Element("SokuteiJouhou").Element("GenryoJissiKikan")),
            new XElement("UserSeinengappi", (string)settings.Element("KihonJouhou").Element("UserSeinengappi")));
        for (var n = (int)req.Element("KaisiNissuu"); n <= (int)req.Element("ShuryouNissuu"); n++)
        {
            var date = Day(start.AddDays(n - 1));
            var day = FindDay(user, date);
            root.Add(new XElement("data", new XElement("DataNyuryokuBi", date), new XElement("XNitime", n),
                Sections.Select(s =>
                {
                    var section = new XElement(day?.Element(s.Name) ?? new XElement(s.Name));
                    foreach (var part in s.Parts.Where(p => section.Element(p) == null))
                        section.Add(new XElement(part));
                    return section;
                })));
        }
        return root;
    }

    // Only the sections the request carries change; the day's others stay as they were.
    XElement UpdateRecord(XElement user, XElement req)
    {
        var date = (string)req.Element("DataNyuryokuBi");
        if (!DateTime.TryParseExact(date, "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            return Error("002", "入力内容に誤りがあります。");
        var day = FindDay(user, date);
        if (day == null)
            user.Element("records").Add(day = new XElement("data", new XAttribute("date", date)));
        foreach (var section in req.Elements().Where(e => Sections.Any(s => s.Name == e.Name.LocalName)))
        {
            day.Element(section.Name)?.Remove();
            day.Add(new XElement(section));
        }
        return Ok;
    }

    // The registered cards as the card master describes them, one row per card that may be picked.
    XElement MyCards(XElement user) => new("root",
        from reg in user.Element("settings").Element("KojinbetuProgramJouhou").Element("CardTourokuJouhou").Elements("data")
        join card in data.Element("cards").Elements() on (string)reg.Element("CdId") equals (string)card.Element("CardId")
        from eda in Enumerable.Range(1, (int)reg.Element("Kaizenryo"))
        select new XElement("data",
            new XElement("CardId", (string)card.Element("CardId")),
            new XElement("CardMei", (string)card.Element("CardMei")),
            new XElement("CardIcon", (string)card.Element("CardIconfile")),
            new XElement("CardBunryo", (string)card.Element("CardBunryo")),
            new XElement("CardCategory", (string)card.Element("CardCategoryKbn")),
            new XElement("CardEda", eda),
            new XElement("TnsikbtRyo", (string)card.Element("TnsikbtRyo")),
            new XElement("AmaSu", (string)card.Element("AmaSu")),
            new XElement("CardSoryo", (string)card.Element("CardSoryo"))));

    static XElement FindDay(XElement user, string date) =>
        user.Element("records").Elements().FirstOrDefault(d => (string)d.Attribute("date") == date);

    static XElement Set(XElement user, string name, string value)
    {
        user.SetAttributeValue(name, value);
        return Ok;
    }

    static string Text(XElement list) => new XElement("root", list.Elements()).ToString(SaveOptions.DisableFormatting);

    static string Day(DateTime date) => date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

    static XElement Error(string code, string message) =>
        new("root", new XElement("errLevel", "1"), new XElement("errCode", code), new XElement("errMsg", message));
}
