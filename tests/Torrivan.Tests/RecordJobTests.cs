/*
 * Covers the record tab for demo01: the day overview with its check marks, stepping by day, and
 * the calendar popup. It also covers the entry screens for weight and steps, 100kcal cards and
 * events. Results are read from the rendered text, the alerts, and the User held by AppShell.
 * Helpers address screen lines by 1-based number (Line, Type, Pick, Set), so the tests depend on
 * each screen's line layout. RecordDays lists the 1-based diet days that carry seeded records,
 * counted from Start.
 */
using System.Text.RegularExpressions;
using Host;
using Microsoft.Extensions.DependencyInjection;
using Torrivan.Models.Ui;
using Torrivan.ViewModels;

namespace Torrivan.Tests;

// The 記録 tab jobs of demo01 (diet started 34 days ago) on the phone stand-in.
public class RecordJobTests
{
    /// <summary>
    /// Day 1 is Start itself, so Day23 = Start + 22 is diet day 23.
    /// </summary>
    static readonly DateTime Today = DateTime.Today, Start = Today.AddDays(-34), Day23 = Start.AddDays(22);
    /// <summary>
    /// Each entry n maps to Start.AddDays(n - 1). Day 34 (yesterday) is in the list; day 35 (today)
    /// is not.
    /// </summary>
    static readonly int[] RecordDays = [1, 2, 3, 5, 7, 8, 10, 13, 15, 17, 20, 23, 27, 30, 33, 34];

    /// <summary>
    /// This signs in and opens the record tab; the caller disposes the phone.
    /// </summary>
    static PhoneHost Record()
    {
        var phone = TestPhone.SignIn();
        phone.Tap("記録");
        return phone;
    }

    // The rows of the overview that show a check mark.
    static string Checks(string s) => string.Join(",", Regex.Matches(s, @"(\S+)  \(tap\)\n +\d+\. ✔").Select(m => m.Groups[1].Value));

    /// <summary>
    /// n is 1-based: Line(s, 1) is the first line.
    /// </summary>
    static string Line(string s, int n) => s.Split('\n')[n - 1];

    /// <summary>
    /// Reads the app's own User on the UI thread. Find returns null when the day has no record.
    /// </summary>
    static Models.Ui.Record RecordOf(PhoneHost phone, DateTime day) => phone.OnUi(() => ((AppShell)phone.Shell).User.Records.Find(r => r.Date == day));

    // In the open calendar popup: moves to the month of date and taps its day.
    static string PickDay(PhoneHost phone, DateTime date)
    {
        var s = phone.Show();
        // The month gap is measured as year * 12 + month against the popup header. The loop taps
        // previous or next month until the gap is 0, then taps the day row.
        for (int diff; (diff = date.Year * 12 + date.Month - Month(s)) != 0;) s = phone.Tap(diff < 0 ? "前月" : "翌月");
        return phone.Tap($"- {date.Day}");
    }

    /// <summary>
    /// Parses the first "年…月" header into year * 12 + month; for example, 2024年3月 gives 24291.
    /// </summary>
    static int Month(string s)
    {
        var m = Regex.Match(s, @"(\d+)年(\d+)月");
        return int.Parse(m.Groups[1].Value) * 12 + int.Parse(m.Groups[2].Value);
    }

    [Fact]
    public void Overview_StepsDaysAndCalendarMovesDateAndCharts()
    {
        using var phone = Record();
        var s = phone.Show();
        Assert.Contains("今日  (tap)", s);
        Assert.Contains("減量開始から 35 日目", s);
        // On today the next-day button is disabled, and no step is checked yet.
        Assert.Contains("[翌日]  (disabled)", s);
        Assert.Equal("", Checks(s));
        // Yesterday, diet day 34, has weight and cards entered.
        Assert.Equal("体重・歩数,100kcalカード", Checks(phone.Tap("前日")));
        phone.Tap("翌日");

        s = phone.Tap("今日");
        // The calendar marks with ● exactly those record days that fall in the month on display.
        var marked = RecordDays.Select(n => Start.AddDays(n - 1)).Where(d => d.Year * 12 + d.Month == Month(s)).Select(d => d.Day.ToString());
        Assert.Equal(marked, Regex.Matches(s, @"- (\d+) / ●").Select(m => m.Groups[1].Value));
        // A day after today or before Start is refused, and the popup stays open.
        Assert.Contains("== popup ==", PickDay(phone, Today.AddDays(1)));
        Assert.Contains("== popup ==", PickDay(phone, Start.AddDays(-1)));
        // Picking Start shows diet day 1, and the previous-day button is disabled.
        s = PickDay(phone, Start);
        Assert.Contains("減量開始から 1 日目", s);
        Assert.Contains("[前日]  (disabled)", s);

        // The date button shows the day as MM/dd; tapping it reopens the popup.
        phone.Tap(Start.ToString("MM/dd"));
        s = PickDay(phone, Day23);
        Assert.Contains($"{Day23:MM/dd}  (tap)", s);
        Assert.Contains("減量開始から 23 日目", s);
        Assert.Equal("体重・歩数,100kcalカード,イベント,コメント", Checks(s));
        phone.Tap("目標");
        // The goal screen's weight axis ends at the day picked on the record tab.
        Assert.Equal($"{Day23:MM/dd}", phone.OnUi(() => phone.App.Services.GetRequiredService<TargetViewModel>().XAxesWeight[0].Labels.Last()));
        Assert.Empty(phone.Errors);
    }

    [Fact]
    public void WeightStep_OpensDayValuesAndSaves()
    {
        using var phone = Record();
        phone.Tap("前日");
        var s = phone.Tap("体重・歩数");
        Assert.Equal(["体重(kg): 69.3", "時: 7 v", "分: 5 v", "歩数: 7100"], new[] { 4, 5, 6, 12 }.Select(n => Line(s, n)[(Line(s, n).IndexOf(']') + 2)..]));
        phone.Back();
        phone.Tap("翌日");
        phone.Tap("体重・歩数");
        phone.Type(4, "70.1");
        phone.Pick(5, "7");
        phone.Pick(6, "5");
        phone.Pick(9, "23");
        phone.Pick(10, "30");
        phone.Type(12, "8000");
        phone.Tap("登録する");
        Assert.Equal(["完了: 更新しました。"], phone.Alerts);
        // Times are stored as zero-padded HHmm strings, so 7:05 becomes 0705.
        Assert.Equal(("0705", "2330", 8000), (RecordOf(phone, Today).Fit.MorningTime, RecordOf(phone, Today).Fit.NightTime, RecordOf(phone, Today).Fit.StepCount));
        Assert.Equal("体重・歩数", Checks(phone.Back()));
        s = phone.Tap("体重・歩数");
        Assert.Contains("体重(kg): 70.1", Line(s, 4));
        Assert.Contains("時: 23 v", Line(s, 9));
    }

    /// <summary>
    /// The day still opens and saves when the device culture writes dates with dashes.
    /// </summary>
    [Fact]
    public void WeightStep_OpensAndSavesTheDayOnADeviceWritingDatesWithDashes() => TestPhone.WithDashDates(() =>
    {
        using var phone = Record();
        phone.Tap("前日");
        Assert.Contains("体重(kg): 69.3", phone.Tap("体重・歩数"));
        phone.Type(12, "8000");
        phone.Tap("登録する");
        Assert.Equal(["完了: 更新しました。"], phone.Alerts);
        Assert.Equal(8000, RecordOf(phone, Today.AddDays(-1)).Fit.StepCount);
    });

    // Morning and night weight, steps, waist, highest and lowest blood pressure, in their screen lines.
    static readonly (int Line, string Range)[] Fields = [(4, "20〜250"), (8, "20〜250"), (12, "0〜99999"), (13, "40〜250"), (14, "60〜300"), (15, "30〜150")];

    /// <summary>
    /// Rows 1 and 2 sit just outside each bound; rows 3 and 4 sit exactly on them. Only non-empty
    /// out-of-range fields get a line error. The "enter a value" alert appears only when every
    /// field is empty.
    /// </summary>
    [Theory]
    [InlineData(false, "19.9", "250.1", "-1", "39.9", "301", "29")]
    [InlineData(false, "250.1", "19.9", "100000", "250.1", "59", "151")]
    [InlineData(true, "20", "250", "0", "40", "60", "30")]
    [InlineData(true, "250", "20", "99999", "250", "300", "150")]
    [InlineData(false, "", "", "", "", "", "")]
    public void WeightStep_ChecksRangesAndAllEmpty(bool valid, params string[] values)
    {
        using var phone = Record();
        phone.Tap("体重・歩数");
        var user = phone.OnUi(() => ((AppShell)phone.Shell).User);
        for (var i = 0; i < Fields.Length; i++) phone.Type(Fields[i].Line, values[i]);
        var s = phone.Tap("登録する");
        for (var i = 0; i < Fields.Length; i++)
            Assert.Equal(!valid && values[i] != "", Line(s, Fields[i].Line).EndsWith($"! {Fields[i].Range} の範囲で入力して下さい"));
        var empty = values.All(v => v == "");
        Assert.Equal(valid ? ["完了: 更新しました。"] : empty ? ["エラー: 値を入力してください"] : [], phone.Alerts);
        // Refused input reaches no server: the user is not fetched again.
        Assert.Equal(valid, !ReferenceEquals(user, phone.OnUi(() => ((AppShell)phone.Shell).User)));
    }

    [Fact]
    public void CalorieCards_ListsRegisteredCardsAndSavesCountsWithRate()
    {
        using var phone = Record();
        // Each stepper shows a count and a 0..max range, and the maximum matches the count
        // registered for the card.
        var s = phone.Tap("100kcalカード");
        Assert.Equal(["ご飯を茶碗半分にする 0 (0..1)", "お菓子をやめる 0 (0..1)", "早歩きをする 0 (0..2)"],
            Regex.Matches(s, @"\[stepper\] ([^ /]+).* (\d+ \(.*\))").Select(m => $"{m.Groups[1].Value} {m.Groups[2].Value}"));
        phone.Set(4, 1);
        phone.Set(8, 2);
        phone.Tap("登録する");
        Assert.Equal(["完了: 更新しました。"], phone.Alerts);
        // demo01: (72 - 67) × 7000 ÷ 90 days gives 3 cards a day, so 3 cards are 100%.
        Assert.Equal("100", RecordOf(phone, Today).CardAchievementRate);
        Assert.Equal("100kcalカード", Checks(phone.Back()));
        s = phone.Tap("100kcalカード");
        Assert.Contains("早歩きをする / 2枚 2 (0..2)", s);
        Assert.Contains("ご飯を茶碗半分にする / 茶碗半分(75g) / 1枚 1", s);
    }

    /// <summary>
    /// With the 30-day rows: (70 - 65) × 7000 ÷ 30 ≈ 1167 kcal gives 11 cards, and 8 / 11 shows as
    /// 73. A 0.1 kg gap gives 23 kcal, which floors to 0 and is raised to 1, so 2 cards show as
    /// 200. An empty goal gives 0.
    /// </summary>
    [Theory]
    [InlineData("70", "65", "30", 8, "73")]
    [InlineData("70", "69.9", "30", 2, "200")]
    [InlineData("70", "", "30", 8, "0")]
    public void CalorieCards_AchievementRate(string start, string goal, string days, int cards, string rate)
    {
        using var phone = Record();
        phone.Tap("100kcalカード");
        phone.OnUi(() =>
        {
            var info = ((AppShell)phone.Shell).User.MeasurementInfo;
            (info.WeightStart, info.WeightGoal, info.DurationDiet) = (start, goal, days);
            // Cards[2] is the third listed card. Its bound is raised before the count is set above
            // the registered 2.
            var card = ((InputCalorieViewModel)phone.Shell.CurrentPage.BindingContext).Cards[2];
            card.MaxQuantity = cards;
            card.Quantity = cards;
            // OnUi takes a function with a result; the 0 is not used.
            return 0;
        });
        phone.Tap("登録する");
        Assert.Equal(rate, RecordOf(phone, Today).CardAchievementRate);
    }

    [Fact]
    public void Events_ListsDayTicksAndSavesTickedOrNone()
    {
        using var phone = Record();
        phone.Tap("今日");
        PickDay(phone, Day23);
        var s = phone.Tap("イベント");
        // Day 23 is seeded with only the fourth event ticked.
        Assert.Equal(["[ ] 飲み会", "[ ] 外食", "[ ] 旅行", "[x] 体調不良"], Regex.Matches(s, @"\[.\] \S+").Select(m => m.Value));
        phone.Tap("外食");
        phone.Tap("登録する");
        // Ticking the second event stores id 02 next to the seeded 04, in list order.
        Assert.Equal(["02", "04"], RecordOf(phone, Day23).EventIds);
        phone.Back();
        s = phone.Tap("イベント");
        Assert.Contains("[x] 外食", s);
        phone.Tap("外食");
        phone.Tap("体調不良");
        phone.Tap("登録する");
        Assert.Equal(["完了: 更新しました。", "完了: 更新しました。"], phone.Alerts);
        // Unticking both events saves an empty list, and the overview loses the event check.
        Assert.Empty(RecordOf(phone, Day23).EventIds);
        Assert.Equal("体重・歩数,100kcalカード,コメント", Checks(phone.Back()));
        Assert.DoesNotContain("[x]", phone.Tap("イベント"));
    }
}
