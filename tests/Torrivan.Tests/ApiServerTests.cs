/*
 * Drives ApiService against the test server and checks four things: login answers, error mapping,
 * the user fetch and partial record updates. xUnit builds a new instance for every test, so
 * TestServer.Start runs and a fresh ApiService is made before each one. Tests that fetch or update
 * sign in as demo01 first, because GetUser takes no user id and reads whatever session LoginAsync
 * left in the service.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Plugin.LocalNotification;
using Torrivan.Models.Api;
using Torrivan.Services;

namespace Torrivan.Tests;

public class ApiServerTests
{
    readonly ApiService api;

    public ApiServerTests()
    {
        TestServer.Start();
        api = new ApiService(new LocalNotificationService(new NotificationService(), NullLoggerFactory.Instance), NullLoggerFactory.Instance);
    }

    [Theory]
    [InlineData("abc123", null)]
    [InlineData("wrong1", "ユーザーIDまたはパスワードが正しくありません。")]
    public async Task Login_AnswersByPassword(string password, string error)
    {
        // The right password yields no error and Data.UserId demo01. The wrong one yields the
        // server's message and null Data.
        var result = await api.LoginAsync("demo01", password);
        Assert.Equal(error, result.Error?.ErrMsg);
        Assert.Equal(error == null ? "demo01" : null, result.Data?.UserId);
    }

    [Fact]
    public async Task UnlistedServerCode_BecomesGenericMessage()
    {
        await api.LoginAsync("demo01", "abc123");
        // The date 2024/02/30 does not exist. Assert.Same requires the very defaultError object,
        // not a copy with equal text.
        var result = await api.UpdateRecord("demo01", new UserRecordRequest { DataNyuryokuBi = "2024/02/30" });
        Assert.Same(ApiService.defaultError, result.Error);
    }

    [Fact]
    public async Task GetUser_ReturnsSettingsAndOneRecordPerDayFromDietStart()
    {
        await api.LoginAsync("demo01", "abc123");
        var user = (await api.GetUser()).Data;
        Assert.Equal(("山田 花子", 90), (user.PersonalInfo.Name, user.Duration.Diet));
        // There is one record per day from the diet start, and never fewer than 180 even when
        // fewer days have passed.
        Assert.Equal(Math.Max(user.Duration.Elapsed, 180), user.Records.Count);
        // Record i falls on Start plus i days, so the list has no gaps and is in date order.
        Assert.All(user.Records, (r, i) => Assert.Equal(user.Duration.Start.AddDays(i), r.Date));
        // The current weight comes from the latest day that has any weight: its night weight, or
        // its morning weight when night is empty.
        var latest = user.Records.Select(r => string.IsNullOrEmpty(r.Fit.NightWeight) ? r.Fit.MorningWeight : r.Fit.NightWeight).Last(w => !string.IsNullOrEmpty(w));
        Assert.Equal(double.Parse(latest), user.CurrentWeight);
    }

    [Fact]
    public async Task UpdateRecord_ChangesOnlyTheSectionsItCarries()
    {
        await api.LoginAsync("demo01", "abc123");
        // The chosen day has a comment, events and cards, so the test can see that those survive
        // an update that does not carry them.
        var before = (await api.GetUser()).Data.Records.First(r => r.Comment != null && r.EventIds.Any() && r.Cards.Any());
        // The request is keyed by the record's date in yyyy/MM/dd and carries only the steps
        // section.
        var request = new UserRecordRequest { DataNyuryokuBi = before.Date.Value.ToString("yyyy/MM/dd"), C000000002 = new C000000002 { Hosuu = "12345" } };
        Assert.Null((await api.UpdateRecord("demo01", request)).Error);
        var after = (await api.GetUser()).Data.Records.Single(r => r.Date == before.Date);
        Assert.Equal(12345, after.Fit.StepCount);
        // The morning weight, comment, card rate, events and card counts must come back unchanged.
        Assert.Equal((before.Comment, before.Fit.MorningWeight, before.CardAchievementRate), (after.Comment, after.Fit.MorningWeight, after.CardAchievementRate));
        Assert.Equal(before.EventIds, after.EventIds);
        Assert.Equal(before.Cards.Select(c => (c.Id, c.Quantity)), after.Cards.Select(c => (c.Id, c.Quantity)));
    }
}
