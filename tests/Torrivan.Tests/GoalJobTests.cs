/*
 * Signs in as demo01 and drives three jobs through the phone host: the comment entry, the goal
 * screen and the effort-share screen. Each test taps, types and picks, then reads the rendered
 * text and the alerts, errors and shared text the host collects. Tests of persistence create a
 * temp data directory and finish one phone. They then start another on the same directory with
 * freshServer: false, so saved values and the chart choice must come back from storage and the
 * kept server state. Goal and Days read the goal screen's TargetViewModel on the UI thread.
 */
using Host;
using Torrivan.ViewModels;

namespace Torrivan.Tests;

// The comment, goal screen and effort share jobs against demo01's seed, and the goal screen's
// rules.
public class GoalJobTests
{
    /// <summary>
    /// The cast throws unless the current page is bound to TargetViewModel, so call this only while
    /// the goal screen is showing.
    /// </summary>
    static TargetViewModel Goal(PhoneHost phone) => phone.OnUi(() => (TargetViewModel)phone.Shell.CurrentPage.BindingContext);

    /// <summary>
    /// This counts the labels on the first step-chart axis, which follows the day range chosen in
    /// the picker.
    /// </summary>
    static int Days(PhoneHost phone) => phone.OnUi(() => Goal(phone).XAxesStep[0].Labels.Count);

    [Fact]
    public void Comment_RefusesEmptyOrOver500AndSavesValid()
    {
        // The same directory is handed to the second phone below.
        var dir = Directory.CreateTempSubdirectory("torrivan-").FullName;
        using (var phone = TestPhone.SignIn(dataDir: dir))
        {
            phone.Tap("記録");
            phone.Tap("前日");
            phone.Tap("コメント");
            Assert.Contains("! 500文字以内で入力して下さい", phone.Tap("登録する"));
            phone.Type(3, new string('あ', 501));
            Assert.Contains("! 500文字以内で入力して下さい", phone.Tap("登録する"));
            // Refused input raises no alert, so nothing was sent.
            Assert.Empty(phone.Alerts);
            phone.Type(3, "体重が減った");
            Assert.DoesNotContain("500文字", phone.Tap("登録する"));
            Assert.Equal(["完了: 更新しました。"], phone.Alerts);
        }
        // Restarting against the kept server state shows that the saved comment reloads.
        using (var phone = TestPhone.Start(dir, freshServer: false))
        {
            phone.Tap("記録");
            phone.Tap("前日");
            Assert.Contains("[entry] 体重が減った", phone.Tap("コメント"));
            Assert.Empty(phone.Errors);
        }
    }

    [Fact]
    public void GoalScreen_ShowsProgressAndKeepsChartChoice()
    {
        var dir = Directory.CreateTempSubdirectory("torrivan-").FullName;
        using (var phone = TestPhone.SignIn(dataDir: dir))
        {
            // Start 72.0, goal 67.0, now 69.3 on day 35 of 90: 2.7 / 5 achieved; the plan for day 40
            // is 72 - 5 * 40 / 90 = 69.8, already passed.
            var screen = phone.Show();
            foreach (var text in new[] { "現在の体重 69.3 kg", "35日目", "次の目標(40日)まであと 0 kg", "目標体重まであと 2.3 kg", "[chart line]" })
                Assert.Contains(text, screen);
            Assert.Equal(0.54, Goal(phone).AchievedRate, 6);
            // The picker starts at 10 days.
            Assert.Equal(10, Days(phone));
            phone.Tap("歩数");
            screen = phone.Pick("10日", "30日");
            Assert.Contains("[chart column]", screen);
            Assert.DoesNotContain("[chart line]", screen);
            Assert.Equal(30, Days(phone));
        }
        // A new start on the same directory must restore both the 30-day range and the column
        // chart.
        using (var phone = TestPhone.Start(dir, freshServer: false))
        {
            var screen = phone.Show();
            Assert.Contains("[picker] 30日", screen);
            Assert.Contains("[chart column]", screen);
            Assert.Equal(30, Days(phone));
            Assert.Empty(phone.Errors);
        }
    }

    // Diet of 100 days: the next checkpoint is the elapsed days rounded up to a ten (at least 10),
    // the plan there is start - (start - goal) * checkpoint / 100.
    [Theory]
    [InlineData("80", "70", 78, 23, 0.2, "30", "1.0")]
    [InlineData("80", "70", 82, 30, 0, "30", "5.0")]
    [InlineData("80", "70", 65, 0, 1, "10", "0")]
    [InlineData("70", "70", 69, 41, 0, "50", "0")]
    public void GoalScreen_AchievedRateAndNextCheckpoint(string start, string goal, double current, int elapsed, double rate, string next, string remain)
    {
        // Worked rows from the data: 80 to 70 at 78 achieves 2/10 = 0.2; day 23 gives checkpoint
        // 30 with plan 77, so 1.0 remains. At 82 the rate stays 0 and 5.0 remains. At 65 the rate
        // stops at 1; day 0 gives checkpoint 10 with plan 79, and nothing remains. With start
        // equal to goal the rate is 0.
        using var phone = TestPhone.SignIn();
        var vm = phone.OnUi(() =>
        {
            var user = ((AppShell)phone.Shell).User;
            (user.MeasurementInfo.WeightStart, user.MeasurementInfo.WeightGoal, user.CurrentWeight) = (start, goal, current);
            (user.Duration.Elapsed, user.Duration.Diet) = (elapsed, 100);
            var vm = Goal(phone);
            // Load reruns the calculations on the edited user; its task is not awaited.
            _ = vm.Load();
            return vm;
        });
        Assert.Equal(rate, vm.AchievedRate, 6);
        Assert.Contains($"次の目標({next}日)まであと {remain} kg", phone.Show());
    }

    [Fact]
    public void GoalScreen_UserWithoutWeightSeesZeroNotTheLastNumbers()
    {
        using var phone = TestPhone.SignIn();
        // This sets weights and the current weight, reloads the goal view model, and returns the
        // screen text.
        string Load(double? current)
        {
            phone.OnUi(() =>
            {
                var user = ((AppShell)phone.Shell).User;
                (user.MeasurementInfo.WeightStart, user.MeasurementInfo.WeightGoal, user.CurrentWeight) = ("80", "70", current);
                return Goal(phone).Load();
            });
            return phone.Show();
        }
        // demo01's 90-day diet puts the checkpoint at 40: plan 80 - 10 * 40 / 90 ≈ 75.6, and 82 -
        // 75.6 leaves 6.4.
        Assert.Contains("次の目標(40日)まであと 6.4 kg", Load(82));
        // With no current weight every figure reads 0, rather than keeping the numbers from the
        // previous load.
        var screen = Load(null);
        foreach (var text in new[] { "現在の体重 0 kg", "次の目標(40日)まであと 0 kg", "目標体重まであと 0 kg" })
            Assert.Contains(text, screen);
    }

    [Fact]
    public void EffortShare_DateWithoutRecordEntryShowsNoRecord()
    {
        using var phone = TestPhone.SignIn();
        phone.Menu("取り組み情報共有");
        // 35 days back is the day before demo01's diet start, so no record exists and the share
        // button stays disabled.
        var screen = phone.SetDate("記録日選択", DateTime.Today.AddDays(-35));
        Assert.Equal(["エラー: 指定日には記録がありません"], phone.Alerts);
        Assert.Contains("[取り組み情報共有]  (disabled)", screen);
        Assert.Empty(phone.Errors);
    }

    [Fact]
    public void EffortShare_ShowsTheDayAndSharesIt()
    {
        using var phone = TestPhone.SignIn();
        phone.Menu("取り組み情報共有");
        // The first two screen lines are skipped, and the remaining lines are joined with |.
        string Values() => string.Join("|", phone.Lines.Skip(2).Select(l => l.Text));
        phone.SetDate("記録日選択", DateTime.Today.AddDays(-34));
        Assert.StartsWith("起床時 体重(kg)|71.8|就寝時 体重(kg)|72.3|歩数(歩)|6500|腹囲(cm)|88.0|最高血圧(mmHg)|128|最低血圧(mmHg)|82|目標体重まで(kg)|5.3", Values());
        // A day without a record raises the alert and blanks every value to "-", instead of
        // keeping the previous day's numbers.
        phone.SetDate("記録日選択", DateTime.Today.AddDays(-3));
        Assert.Equal(["エラー: 指定日には記録がありません"], phone.Alerts);
        Assert.StartsWith("起床時 体重(kg)|-|就寝時 体重(kg)|-|歩数(歩)|-|腹囲(cm)|-|最高血圧(mmHg)|-|最低血圧(mmHg)|-|目標体重まで(kg)|-", Values());
        var day = DateTime.Today.AddDays(-1);
        phone.SetDate("記録日選択", day);
        phone.Tap("取り組み情報共有");
        // The shared text uses \r\n line breaks and "-" for missing values. Its last line is 69.3
        // - 67.0 = 2.3 kg.
        Assert.Equal([$"はらすまダイエット: はらすまでダイエット取組中！\r\n【{day:yyyy/MM/dd}】\r\n・起床時 体重: 69.3 kg\r\n・就寝時 体重: - kg\r\n"
            + "・歩数: 7100 歩\r\n・腹囲: - cm\r\n・最高血圧: - mmHg\r\n・最低血圧: - mmHg\r\n最終目標体重まであと 2.3 kg"], phone.Shared);
        Assert.Empty(phone.Errors);
    }
}
