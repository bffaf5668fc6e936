using System.Globalization;
using Host;

namespace Torrivan.Tests;

// The app on the phone stand-in against a freshly seeded server stand-in.
public static class TestPhone
{
    // A new storage folder is a first start; passing an earlier one is a restart.
    public static PhoneHost Start(string dataDir = null, bool freshServer = true)
    {
        if (freshServer) TestServer.Restart();
        return PhoneHost.Start(dataDir ?? Directory.CreateTempSubdirectory("torrivan-").FullName);
    }

    public static PhoneHost SignIn(string userId = "demo01", string password = "abc123", string dataDir = null)
    {
        var phone = Start(dataDir);
        phone.Type("ユーザーID", userId);
        phone.Type("パスワード", password);
        phone.Tap("ログイン");
        return phone;
    }

    // Runs a test on a device whose culture writes dates with dashes ("yyyy/MM/dd" gives 2026-12-14).
    public static void WithDashDates(Action test)
    {
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.DateTimeFormat.DateSeparator = "-";
        CultureInfo.DefaultThreadCurrentCulture = culture;
        try { test(); }
        finally { CultureInfo.DefaultThreadCurrentCulture = null; }
    }
}
