/*
 * Drives demo01's settings screens through the phone host: card selection with its daily minimum,
 * basic info, measurement info, goal and reward, password change, and the info screens in the
 * menu. Fields are filled by label text, and results are read from the rendered text, the alerts
 * and the User on AppShell. The card minimum follows the measured weights, so card tests change
 * 測定情報 first and then reopen the card tab. The last three tests build view models directly with a
 * null first argument and check each field rule on its own.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Torrivan.ViewModels;

namespace Torrivan.Tests;

// The settings screens as demo01 uses them, and the rules they rest on.
public class SettingsJobTests
{
    /// <summary>
    /// Every successful save here raises this alert, except the password change, which has its own
    /// text.
    /// </summary>
    const string Saved = "完了: 更新しました。";

    [Fact]
    public void CardSettings_ListsHeldAndCategoryCards_RefusesUnderMinimum_SavesAndReloads()
    {
        using var phone = TestPhone.SignIn();
        var held = phone.Tap("カード");
        // demo01 holds three cards and a minimum of three a day.
        Assert.Contains("1 日 3枚を目安", held);
        Assert.Equal(3, held.Split('\n').Count(l => l.Contains("[stepper]")));
        Assert.Contains("早歩きをする / 100kcal / 25分 / 2枚", held);
        // A category tab lists only that category's cards, so the held brisk-walk card is absent.
        var staple = phone.Tap("主食");
        Assert.Contains("パンを1枚減らす", staple);
        Assert.DoesNotContain("早歩きをする", staple);

        phone.Tap("選択済");
        phone.Set("早歩きをする", 0);
        // Zeroing a held card drops the total below the minimum, and tapping the disabled button
        // throws Refused.
        Assert.Throws<Host.PhoneHost.Refused>(() => phone.Tap("設定する"));
        phone.Tap("主食");
        // One card from the staple tab brings the total back up to the minimum, so saving is
        // allowed.
        phone.Set("パンを1枚減らす", 1);
        var reloaded = phone.Tap("設定する");

        Assert.Equal([Saved], phone.Alerts);
        Assert.Contains("パンを1枚減らす / 100kcal / 6枚切り2/3枚 / 1枚", reloaded);
        // A card saved with count 0 leaves the held list.
        Assert.DoesNotContain("早歩きをする", reloaded);
        Assert.Empty(phone.Errors);
    }

    [Fact]
    public void CardSettings_ButtonFollowsTheMinimumEachTimeTheTabLoads()
    {
        using var phone = TestPhone.SignIn();
        phone.Tap("カード");
        Assert.Contains("[toolbar] 設定する  (disabled)", phone.Set("早歩きをする", 0));
        phone.Tap("目標");
        // Reopening the tab reloads the saved selection, and the button state is worked out again
        // from it.
        Assert.DoesNotContain("(disabled)", phone.Tap("カード"));
        phone.Menu("測定情報");
        phone.Type("開始体重", "71.0");
        // 8.5 kg × 7000 ÷ 90 days ≈ 661 kcal a day, which is 6 cards. The three held cards now
        // fall short, so the button is disabled.
        phone.Type("目標体重", "62.5");
        phone.Tap("設定する");
        phone.Menu("マイページ");
        var held = phone.Tap("カード");
        Assert.Contains("1 日 6枚を目安", held);
        Assert.Contains("[toolbar] 設定する  (disabled)", held);
    }

    [Theory]
    [InlineData("80", "66", 10)] // 14 kg * 7000 kcal / 90 days = 1088 kcal a day: 10 cards, floored
    [InlineData("72", "71", 1)] // 77 kcal a day floors to 0: never below 1
    public void CardMinimum_FollowsWeightsAndDietLength(string start, string goal, int count)
    {
        using var phone = TestPhone.SignIn();
        phone.Menu("測定情報");
        phone.Type("開始体重", start);
        phone.Type("目標体重", goal);
        phone.Tap("設定する");
        phone.Menu("マイページ");
        Assert.Contains($"1 日 {count}枚を目安", phone.Tap("カード"));
    }

    [Fact]
    public void BasicInfo_OpensSaved_ShowsErrors_SavesAndReloads()
    {
        using var phone = TestPhone.SignIn();
        // Type and Menu match fields and pages by leading label text.
        Assert.Contains("氏名 *: 山田 花子", phone.Menu("基本情報"));
        phone.Type("氏名", "");
        phone.Type("電話番号", "12-34");
        phone.Type("自宅メール", "abc");
        var errors = phone.Tap("設定する");
        // An empty name fails with the same message as one that is too long.
        Assert.Contains("氏名 *:   ! 20文字以内で入力して下さい", errors);
        Assert.Contains("電話番号: 12-34  ! 入力形式が不正です", errors);
        Assert.Contains("自宅メールアドレス: abc  ! 入力形式が不正です", errors);

        phone.Type("氏名", "山田 太郎");
        phone.Type("電話番号", "090-1111-2222");
        phone.Type("自宅メール", "");
        phone.Tap("設定する");
        // Clearing the home address leaves no address that can receive mail, so the save is
        // refused with an alert.
        Assert.Equal(["エラー: 1 つ以上の受信可能なメールアドレスを指定してください"], phone.Alerts);

        phone.Type("職場メール", "taro@work.example");
        // Ticking the work address's send box satisfies the rule.
        phone.Tap("職場メールアドレスにメールを送信");
        phone.Tap("設定する");
        phone.Menu("マイページ");
        var reopened = phone.Menu("基本情報");

        Assert.Equal(Saved, phone.Alerts.Last());
        Assert.Contains("氏名 *: 山田 太郎", reopened);
        Assert.Contains("電話番号: 090-1111-2222", reopened);
        Assert.Contains("[x] 職場メールアドレスにメールを送信", reopened);
        // The home send box is unticked and disabled while its address is empty.
        Assert.Contains("[ ] 自宅メールアドレスにメールを送信  (disabled)", reopened);
    }

    [Fact]
    public void BasicInfo_SendsTheBirthDateWithSlashesOnADeviceWritingDatesWithDashes() => TestPhone.WithDashDates(() =>
    {
        using var phone = TestPhone.SignIn();
        phone.Menu("基本情報");
        phone.Tap("設定する");
        Assert.Equal([Saved], phone.Alerts);
        // The birth date reaches the server as yyyy/MM/dd even where the device writes dashes.
        Assert.Equal("1985/04/12", phone.OnUi(() => ((AppShell)phone.Shell).User.SettingsResponse.KihonJouhou.UserSeinengappi));
    });

    [Fact]
    public void MeasurementInfo_OpensSaved_ChecksRanges_SavesFormattedAndReloads()
    {
        using var phone = TestPhone.SignIn();
        var opened = phone.Menu("測定情報");
        Assert.Contains("身長(cm) *: 158.0", opened);
        Assert.Contains("目標体重(kg) *: 67.0", opened);
        string[] fields = ["身長", "開始体重", "目標体重", "腹囲", "最高血圧", "最低血圧"];
        foreach (var (f, v) in fields.Zip(new[] { "99", "72", "72", "39", "301", "29" })) phone.Type(f, v);
        var errors = phone.Tap("設定する");
        // A goal equal to the start weight fails, because the goal must be smaller.
        foreach (var e in new[] { "99  ! 100〜250 の範囲", "72  ! 20〜250 の範囲で開始体重より小さい値", "39  ! 40〜250 の範囲", "301  ! 60〜300 の範囲", "29  ! 30〜150 の範囲" })
            Assert.Contains(e, errors);

        foreach (var (f, v) in fields.Zip(new[] { "165.25", "71.56", "66", "80", "120.7", "80" })) phone.Type(f, v);
        phone.Tap("設定する");
        phone.Menu("マイページ");
        var reopened = phone.Menu("測定情報");

        Assert.Equal([Saved], phone.Alerts);
        // Values are cut without rounding: 165.25 becomes 165.2, 71.56 becomes 71.5, 66 becomes
        // 66.0, and 120.7 is kept as 120.
        foreach (var v in new[] { "身長(cm) *: 165.2\n", "開始体重(kg) *: 71.5\n", "目標体重(kg) *: 66.0\n", "腹囲(cm): 80.0\n", "最高血圧(mmHg): 120\n" })
            Assert.Contains(v, reopened);
    }

    [Fact]
    public void GoalAndReward_OpensSaved_ChecksLength_SavesToTheUser()
    {
        using var phone = TestPhone.SignIn();
        Assert.Contains("ご褒美 *: 目標を達成したら新しいワンピースを買う", phone.Menu("目標・ご褒美"));
        phone.Type("目標", "");
        phone.Type("ご褒美", new string('あ', 101));
        // The empty goal and the 101-character reward each show the message once; splitting on it
        // gives three parts, so minus one is two.
        Assert.Equal(2, phone.Tap("設定する").Split("! 100文字以内で入力して下さい").Length - 1);

        phone.Type("目標", "毎日一駅歩く");
        phone.Type("ご褒美", "温泉に行く");
        phone.Tap("設定する");

        Assert.Equal([Saved], phone.Alerts);
        var reward = phone.OnUi(() => ((AppShell)phone.Shell).User.RewardInfo);
        Assert.Equal(("毎日一駅歩く", "温泉に行く"), (reward.Goal, reward.Reward));
    }

    [Fact]
    public void PasswordChange_RefusesWrongOrWeak_StoresNewForNextStart()
    {
        var dir = Directory.CreateTempSubdirectory("torrivan-").FullName;
        // Start without SignIn opens on the login screen.
        using (var phone = TestPhone.Start(dir))
        {
            phone.Type("ユーザーID", "demo01");
            phone.Type("パスワード", "abc123");
            phone.Tap("ログイン");
            phone.Menu("パスワード変更");
            phone.Type("現在", "wrong1");
            phone.Type("新しい", "xyz789");
            phone.Tap("パスワードの変更");
            // A wrong current password comes back from the server as an alert, with no field
            // error.
            Assert.Equal(["エラー: 現在のパスワードが正しくありません。"], phone.Alerts);
            phone.Type("現在", "abc123");
            phone.Type("新しい", "abcdef");
            // Letters alone fail the two-kinds rule.
            Assert.Contains("! 新しいパスワードは、6〜20 文字で", phone.Tap("パスワードの変更"));
            phone.Type("新しい", "xyz789");
            phone.Tap("パスワードの変更");
            Assert.Equal("完了: パスワード更新しました。", phone.Alerts.Last());
        }

        using var next = TestPhone.Start(dir, freshServer: false);
        // The next start on the same directory opens straight on the goal page with no alerts, so
        // the sign-in and new password were stored.
        Assert.Contains("== //MyPage/Target | 目標 ==", next.Show());
        Assert.Empty(next.Alerts);
    }

    static readonly string[] Info = ["オープンソースライセンス", "Google Fit連携", "Apple Health連携", "カロミル連携"];

    [Fact]
    public void InfoScreens_OpenForListedUser_HiddenForUnlistedOne()
    {
        using var phone = TestPhone.SignIn();
        foreach (var title in Info)
            Assert.Contains($"| {title} ==\n  2. {title}", phone.Menu(title));

        phone.Menu("ログアウト");
        // new01 goes through the first-run pages in order: initial password, mail address,
        // measurement, cards and goal. Each Run string is one host command.
        foreach (var c in new[] { "type ユーザーID new01", "type パスワード init01", "tap ログイン", "type 現在 init01", "type 新しい new123",
            "tap 5", "tap 8", "tap パスワードの変更", "type スマホメール taro@phone.example", "tap スマホメールアドレスにメールを送信",
            "tap 測定情報へ", "type 身長 170", "type 開始体重 80", "tap カード設定へ", "set 10 3", "tap 目標設定へ",
            "type 目標 毎日歩く", "type ご褒美 旅行", "tap 設定する" })
            phone.Run(c);

        var menu = phone.Menu();
        Assert.Contains("マイページ  (current)", menu);
        // After that setup the menu for new01 lists none of the info screens.
        Assert.All(Info, t => Assert.DoesNotContain(t, menu));
    }

    [Theory]
    [InlineData("abc12", false)]
    [InlineData("abc123", true)]
    [InlineData("abcdefghij0123456789", true)]
    [InlineData("abcdefghij0123456789k", false)]
    [InlineData("abcdef", false)]
    [InlineData("123456", false)]
    [InlineData("#.+_?!", false)]
    [InlineData("abc#.+", true)]
    [InlineData("123_?!", true)]
    [InlineData("abc 123", false)]
    [InlineData("abc１２３", false)]
    public void PasswordRule_SixToTwentyOfTwoKinds_OnBothPasswordPages(string password, bool ok)
    {
        var change = new PasswordSettingViewModel(null, NullLoggerFactory.Instance);
        // Both consent boxes are ticked so that only the password rule decides.
        var init = new InitPasswordSettingViewModel(null, NullLoggerFactory.Instance) { PolicyChecked = true, AgreementChecked = true };
        // A first tap with nothing typed is refused before any call, and turns on checking as the user types.
        change.ChangePasswordCommand.Execute(null);
        init.ChangePasswordCommand.Execute(null);
        // The error is recomputed on assignment because the first refused command turned checking
        // on. Five and twenty-one characters fail; one kind alone fails; spaces and full-width
        // digits fail.
        change.NewPassword = init.NewPassword = password;
        Assert.Equal(ok, change.NewPasswordError == null);
        Assert.Equal(ok, init.NewPasswordError == null);
    }

    [Theory]
    [InlineData("Name", "", 1, "20文字以内で入力して下さい")]
    [InlineData("Name", "あ", 20, null)]
    [InlineData("Name", "あ", 21, "20文字以内で入力して下さい")]
    [InlineData("Kana", "", 1, "20文字以内で入力して下さい")]
    [InlineData("Kana", "ア", 21, "20文字以内で入力して下さい")]
    [InlineData("Organization", "", 1, null)]
    [InlineData("Organization", "あ", 50, null)]
    [InlineData("Organization", "あ", 51, "50文字以内で入力して下さい")]
    [InlineData("Tel", "", 1, null)]
    [InlineData("Tel", "090-1234-5678", 1, null)]
    [InlineData("Tel", "12-34", 1, "入力形式が不正です")]
    [InlineData("Email1", "taro@mail.example", 1, null)]
    [InlineData("Email1", "taro.mail.example", 1, "入力形式が不正です")]
    [InlineData("Email2", "taro@", 1, "入力形式が不正です")]
    [InlineData("Email3", "@mail.example", 1, "入力形式が不正です")]
    public async Task BasicInfoRules_EachFieldItsMessage(string field, string text, int times, string error)
    {
        var vm = new BasicSettingViewModel(null, NullLoggerFactory.Instance);
        await vm.Update(); // no name: refused before any call, and from now on each edit is checked
        vm.Name = vm.Kana = "ヤマダ";
        // Reflection sets the named property to text repeated times times, and the matching Error
        // property is then read. "あ" × 20 passes and × 21 fails; an empty organization or phone
        // passes.
        typeof(BasicSettingViewModel).GetProperty(field).SetValue(vm, string.Concat(Enumerable.Repeat(text, times)));
        Assert.Equal(error, typeof(BasicSettingViewModel).GetProperty(field + "Error").GetValue(vm));
    }
}
