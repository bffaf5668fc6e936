/*
 * Drives the app's sign-in flows end to end through PhoneHost against the local HealthServer,
 * asserting on the screen text that Tap, Type, Show and Menu return and on the recorded alerts,
 * errors, opened links and scheduled reminders. Each test instance gets its own temporary data
 * folder, so a later TestPhone.Start with that folder and freshServer: false acts as a restart of
 * the same install with the server's data kept.
 */
using Host;
using Plugin.LocalNotification;
using Torrivan.Utils;

namespace Torrivan.Tests;

// The sign-in jobs on the phone stand-in against the server stand-in.
public class SignInJobTests
{
    /// <summary>
    /// One folder per test instance; reusing it is what lets a second start find the saved
    /// credentials and reminders.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("torrivan-").FullName;

    PhoneHost SignIn(string userId = "demo01", string password = "abc123") => TestPhone.SignIn(userId, password, dir);

    /// <summary>
    /// Runs on the UI thread and blocks on both preference reads, joining them as "id/password", so
    /// two empty values come out as "/".
    /// </summary>
    static string Saved(PhoneHost phone) => phone.OnUi(() => PreferencesUtil.GetUserId().Result + "/" + PreferencesUtil.GetPassword().Result);

    [Fact]
    public void SignIn_EmptyFieldsAsk_WrongPasswordAlerts_Demo01LandsOnGoalTab()
    {
        using var phone = TestPhone.Start(dir);
        // With both fields empty, each missing field gets its own message on screen and no alert
        // is raised.
        var screen = phone.Tap("ログイン");
        Assert.Contains("ユーザーID を入力してください", screen);
        Assert.Contains("パスワードを入力してください", screen);
        Assert.Empty(phone.Alerts);

        phone.Type("ユーザーID", "demo01");
        phone.Type("パスワード", "wrong1");
        // A wrong password leaves the login form in place and raises exactly one alert.
        Assert.Contains("[ログイン]", phone.Tap("ログイン"));
        Assert.Equal(["エラー: ユーザーIDまたはパスワードが正しくありません。"], phone.Alerts);

        phone.Type("パスワード", "abc123");
        Assert.Contains("== //MyPage/Target | 目標 ==", phone.Tap("ログイン"));
        Assert.Equal("demo01/abc123", Saved(phone));
        var menu = phone.Menu();
        foreach (var item in new[] { "オープンソースライセンス", "Google Fit連携", "Apple Health連携", "取り組み情報共有", "カロミル連携" })
            Assert.Contains(item, menu);
        Assert.Empty(phone.Errors);
    }

    [Fact]
    public void SecondStart_SignsInBySavedCredentials()
    {
        // Disposing after the sign-in keeps the credentials in dir; the server is not restarted,
        // so the same account data is still there.
        SignIn().Dispose();
        using var phone = TestPhone.Start(dir, freshServer: false);
        Assert.Contains("== //MyPage/Target | 目標 ==", phone.Show());
        Assert.Contains("現在の体重 69.3 kg", phone.Show());
    }

    [Fact]
    public void SessionEndedOnServer_NextScreenLogsInAgainAndGetsItsData()
    {
        using var phone = SignIn();
        // Restarting drops every server session while the phone still holds its old one, so the
        // next screen has to log in again on its own.
        TestServer.Restart();
        phone.Tap("記録");
        Assert.Contains("早歩きをする", phone.Tap("100kcalカード"));
        Assert.Empty(phone.Alerts);
    }

    [Fact]
    public void FirstSignIn_SetsPasswordThenGoesThroughSetupToMyPage()
    {
        // Not in a using block because it is disposed by hand before the restart on the same
        // folder.
        var phone = SignIn("new01", "init01");
        phone.Type("現在のパスワード", "init01");
        phone.Type("新しいパスワード", "abcdef");
        // The password button stays disabled until both consents are tapped.
        Assert.Contains("[パスワードの変更]  (disabled)", phone.Tap("利用規約 に同意"));
        Assert.DoesNotContain("(disabled)", phone.Tap("個人情報の取扱 に同意"));
        // "abcdef" uses a single kind of character and is refused; "new123" mixes letters and
        // digits and passes to step 1/4.
        Assert.Contains("2種類以上使用してください", phone.Tap("パスワードの変更"));
        phone.Type("新しいパスワード", "new123");
        Assert.Contains("1/4", phone.Tap("パスワードの変更"));
        Assert.Equal("new01/new123", Saved(phone));
        Assert.Contains("== //LoginPage | ログイン ==", phone.Tap("戻る"));
        // Setup is unfinished, so signing in again resumes at step 1/4 rather than MyPage.
        Assert.Contains("1/4", phone.Tap("ログイン"));

        phone.Type("スマホメールアドレス", "taro@example.com");
        phone.Tap("スマホメールアドレスにメールを送信");
        phone.Tap("測定情報へ");
        phone.Type("身長", "170");
        // With a starting weight of 80 the target is pre-filled as 76.0.
        Assert.Contains("目標体重(kg) *: 76.0", phone.Type("開始体重", "80"));
        phone.Type("目標体重", "80");
        // A target equal to the starting weight is refused.
        Assert.Contains("開始体重より小さい値を入力して下さい", phone.Tap("カード設定へ"));
        phone.Type("目標体重", "76");
        Assert.Contains("1 日 3枚を目安に", phone.Tap("カード設定へ"));
        // Two cards keep the button disabled; one more, three in total, enables it.
        Assert.Contains("[目標設定へ]  (disabled)", phone.Set("ご飯を茶碗半分にする", 2));
        Assert.DoesNotContain("(disabled)", phone.Set("パンを1枚減らす", 1));
        phone.Tap("目標設定へ");
        phone.Type("目標", "毎朝歩く");
        phone.Type("ご褒美", "温泉旅行");
        Assert.Contains("== //MyPage/Target", phone.Tap("設定する"));
        Assert.Empty(phone.Errors);
        phone.Dispose();

        // The server kept the new password, the goal and the reward: the next start signs in to MyPage.
        using var again = TestPhone.Start(dir, freshServer: false);
        Assert.Contains("== //MyPage/Target", again.Show());
        Assert.Contains("毎朝歩く", again.Menu("目標・ご褒美"));
    }

    [Fact]
    public void ForgottenIdOrPassword_LinksOpenTheirPagesAndBackReturns()
    {
        using var phone = TestPhone.Start(dir);
        phone.Tap("ユーザーID・パスワードを忘れた方");
        phone.Tap("ユーザIDを忘れた方は");
        phone.Tap("パスワードを忘れた方は");
        // Opened keeps links in the order they were opened.
        Assert.Equal(["https://portal.example/hal/HL000.aspx", "https://portal.example/hal/HL010.aspx"], phone.Opened);
        Assert.Contains("== //LoginPage | ログイン ==", phone.Back());
    }

    [Fact]
    public void Inquiry_FromLoginPageAndFromFlyoutWithUserIdAndName()
    {
        using var phone = TestPhone.Start(dir);
        phone.Tap("お問い合わせ");
        Assert.Equal(["mailto:app-support@contact.example?subject=お問合せ(Androidアプリ)"], phone.Opened);
        phone.Type("ユーザーID", "demo01");
        phone.Type("パスワード", "abc123");
        phone.Tap("ログイン");
        phone.Menu("お問い合わせ");
        // Opened[0] is the login-page inquiry; the flyout one comes second and carries the user ID
        // and name in its body.
        Assert.StartsWith("mailto:support@inquiry.example?subject=お問合せ(Androidアプリ)&body=", phone.Opened[1]);
        Assert.EndsWith("ユーザーID: demo01\nお名前: 山田 花子", phone.Opened[1]);
    }

    [Fact]
    public void Logout_RemovesCredentialsAndNextStartShowsTheForm()
    {
        using (var phone = SignIn())
        {
            Assert.Contains("[ログイン]", phone.Menu("ログアウト"));
            Assert.Equal("/", Saved(phone));
        }
        using var next = TestPhone.Start(dir, freshServer: false);
        // After logout the next start shows the empty form instead of signing in.
        Assert.Contains("[entry] ユーザーID: \n", next.Show());
    }

    [Fact]
    public void Reminders_FirstStartSchedulesSeven_LaterStartNone_RecordSaveSchedulesAfresh()
    {
        var phone = SignIn();
        var reminders = phone.Reminders;
        // Range(5, 7) yields days 5 through 11, so seven reminders at 07:00 from five days ahead.
        Assert.Equal(Enumerable.Range(5, 7).Select(d => DateTime.Today.AddDays(d).AddHours(7)), reminders.Select(r => r.Schedule.NotifyTime.Value));
        Assert.Equal(Enumerable.Range(5, 7).Select(d => $"アプリを{d}日間ご利用されていないようです。日々の入力をお願いいたします。"), reminders.Select(r => r.Description));

        // Only a stale reminder left on the phone: a later start adds none, a record save replaces it.
        phone.OnUi(() =>
        {
            // Leaves a single reminder, id 1, due today, so later assertions can tell a new
            // schedule from the old one.
            var device = (INotificationService)phone.App.Services.GetService(typeof(INotificationService));
            device.CancelAll();
            return device.Show(new NotificationRequest { NotificationId = 1, Schedule = { NotifyTime = DateTime.Today } });
        });
        phone.Settle();
        phone.Dispose();
        using var next = TestPhone.Start(dir, freshServer: false);
        Assert.Equal([1], next.Reminders.Select(r => r.NotificationId));
        next.Tap("記録");
        next.Tap("体重・歩数");
        next.Type("体重(kg)", "69.0");
        next.Tap("登録する");
        // The same seven times come back and id 1 is gone, so saving a record replaces all
        // reminders.
        Assert.Equal(reminders.Select(r => r.Schedule.NotifyTime), next.Reminders.Select(r => r.Schedule.NotifyTime));
    }
}
