// Stand-in for the phone: starts the app as the Android MainApplication does, supplies the device
// services, the window's MauiContext and a renderer (Screen), and acts on the screen's controls as
// a finger would. Tests drive it in-process; Program.cs reads the same actions from stdin.
using System.Reflection;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Plugin.LocalNotification;
using Torrivan;

namespace Host;

public sealed class PhoneHost : IDisposable
{
    public List<string> Alerts { get; } = new();
    /// <summary>What the launcher was asked to open (mail, web links).</summary>
    public List<string> Opened { get; } = new();
    public List<string> Shared { get; } = new();
    /// <summary>Exceptions the app let escape to the UI thread (a phone would crash).</summary>
    public List<string> Errors { get; } = new();
    public MauiApp App { get; private set; }
    public Shell Shell => window?.Page as Shell;
    public IReadOnlyList<Line> Lines { get; private set; } = [];

    readonly Action<string> log;
    readonly UiLoop loop = new();
    readonly DeviceStore store;
    readonly List<Popup> popups = new();
    Window window;
    ShellContent shown;
    NotificationService notifications;
    List<Element> menu = new();
    IDispatcherProvider dispatchers;

    PhoneHost(string dataDir, Action<string> log)
    {
        this.log = log ?? (_ => { });
        store = DeviceStore.Load(dataDir);
        loop.Error = e =>
        {
            Errors.Add(e.ToString());
            Log($"[app exception] {e}");
        };
    }

    /// <summary>Switches the phone on and starts the app; dataDir keeps the device's storage.</summary>
    public static PhoneHost Start(string dataDir = null, Action<string> log = null)
    {
        dataDir ??= Environment.GetEnvironmentVariable("TORRIVAN_HOST_DATA") is { Length: > 0 } d ? d
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".torrivan-host");
        var phone = new PhoneHost(dataDir, log);
        phone.loop.Invoke(phone.Boot);
        phone.Settle();
        return phone;
    }

    internal void Log(string text) => log(text);

    /// <summary>Runs f on the phone's UI thread (to read app state in a test).</summary>
    public T OnUi<T>(Func<T> f) => loop.Invoke(f);

    int Boot()
    {
        new Device(store, this).Install();
        dispatchers = DispatcherProvider.Current;
        DispatcherProvider.SetCurrent(loop);
        App = MauiProgram.CreateMauiApp();
        notifications = App.Services.GetService<INotificationService>() as NotificationService;
        foreach (var r in store.Reminders)
            notifications?.Show(new NotificationRequest { NotificationId = r.Id, Title = r.Title, Description = r.Description, Schedule = { NotifyTime = r.NotifyTime } });
        var application = App.Services.GetRequiredService<IApplication>();
        Application.Current = (Application)application;
        var context = new MauiContext(new Services(App.Services, Alert));
        window = (Window)application.CreateWindow(new ActivationState(context));
        var handler = new WindowHandler();
        handler.SetMauiContext(context);
        window.Handler = handler;
        var appHandler = new AppHandler();
        appHandler.SetMauiContext(context);
        Application.Current.Handler = appHandler;
        // The shell got its platform view: the window subscribes its alert manager (to the alert key above).
        typeof(Window).GetMethod("OnPageHandlerChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, [window.Page, EventArgs.Empty]);
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        Popup.Opened += OnPopup;
        loop.After = () =>
        {
            if (window == null) return;
            // A page on the screen has its platform view: alerts it asked for are shown now.
            window.Page.IsPlatformEnabled = true;
            if (Shell.CurrentPage is { IsPlatformEnabled: false } page) page.IsPlatformEnabled = true;
            if (Shell?.CurrentItem?.CurrentItem?.CurrentItem is { } content && content != shown)
            {
                shown = content;
                loop.Post(_ => ((IShellContentController)content).GetOrCreateContent(), null);
            }
        };
        return 0;
    }

    void OnPopup(Popup popup)
    {
        popups.Add(popup);
        popup.Closed += (_, _) => popups.Remove(popup);
    }

    /// <summary>
    /// The alert is answered at once: with Accept when there is one, giving true, else with Cancel,
    /// giving false; on a phone the task waits for the user's choice.
    /// </summary>
    Task<bool> Alert(Page page, AlertArguments a)
    {
        Alerts.Add($"{a.Title}: {a.Message}");
        Log($"[alert] {a.Title}: {a.Message}  [{a.Accept ?? a.Cancel}]{(a.Accept != null && a.Cancel != null ? $" [{a.Cancel}]" : "")} -> {a.Accept ?? a.Cancel}");
        return Task.FromResult(a.Accept != null);
    }

    /// <summary>Waits until the app is idle (no queued work, no HTTP in flight) and keeps the reminders.</summary>
    public void Settle()
    {
        loop.WaitIdle();
        var reminders = loop.Invoke(() => notifications?.PendingNotifications.Select(r => new DeviceStore.Reminder(r.NotificationId, r.Title, r.Description, r.Schedule.NotifyTime)).ToList() ?? []);
        if (!reminders.SequenceEqual(store.Reminders))
        {
            store.Reminders = reminders;
            store.Save();
        }
    }

    /// <summary>The current screen (the open popup, else the shell's current page) as numbered lines.</summary>
    public string Show() => loop.Invoke(() =>
    {
        Lines = Screen.Read(Shell, popups.LastOrDefault());
        return string.Join("\n", Lines);
    });

    public bool WaitFor(string text, int timeoutMs = 10000)
    {
        var end = Environment.TickCount64 + timeoutMs;
        do
        {
            if (Show().Contains(text)) return true;
            Thread.Sleep(100);
        } while (Environment.TickCount64 < end);
        return false;
    }

    public IReadOnlyList<NotificationRequest> Reminders => loop.Invoke(() => notifications?.PendingNotifications ?? []);

    // Actions: by line number (as last shown) or by the first line whose name or text holds the text.
    public string Tap(int n) => Act(() => At(n), TapLine);
    public string Tap(string text) => Act(() => Find(text, l => l.Element != null && l.Kind is not ("entry" or "stepper" or "label")), TapLine);
    public string Type(int n, string text) => Act(() => At(n), l => TypeLine(l, text));
    public string Type(string field, string text) => Act(() => Find(field, l => l.Kind == "entry"), l => TypeLine(l, text));
    public string Pick(int n, string item) => Act(() => At(n), l => PickLine(l, item));
    public string Pick(string field, string item) => Act(() => Find(field, l => l.Kind == "picker"), l => PickLine(l, item));
    public string SetDate(int n, DateTime date) => Act(() => At(n), l => DateLine(l, date));
    public string SetDate(string field, DateTime date) => Act(() => Find(field, l => l.Kind == "date"), l => DateLine(l, date));
    public string Set(int n, double value) => Act(() => At(n), l => SetLine(l, value));
    public string Set(string field, double value) => Act(() => Find(field, l => l.Kind == "stepper"), l => SetLine(l, value));

    /// <summary>Opens the flyout: its visible items and menu items, numbered.</summary>
    public string Menu() => loop.Invoke(() =>
    {
        if (((IFlyoutView)Shell).FlyoutBehavior != FlyoutBehavior.Flyout) throw new Refused("this screen has no menu");
        menu = ((IShellController)Shell).GenerateFlyoutGrouping().SelectMany(g => g).ToList();
        return string.Join("\n", menu.Select((e, i) => $"{i + 1,3}. {Title(e)}{(e == Shell.CurrentItem ? "  (current)" : "")}"));
    });

    public string Menu(int n) => Choose(() => n >= 1 && n <= menu.Count ? menu[n - 1] : throw new Refused($"no menu item {n}"));
    public string Menu(string title) => Choose(() => menu.FirstOrDefault(e => Title(e)?.Contains(title) == true) ?? throw new Refused($"no menu item '{title}'"));

    string Choose(Func<Element> pick)
    {
        Menu();
        loop.Invoke(() =>
        {
            var item = pick();
            ((IShellController)Shell).OnFlyoutItemSelected(item);
            return 0;
        });
        Settle();
        return Show();
    }

    static string Title(Element e) => e is BaseShellItem s ? s.Title : (e as MenuItem)?.Text;

    /// <summary>The back button: closes an open popup, runs the page's back behaviour, or pops the stack.</summary>
    public string Back()
    {
        loop.Invoke(() =>
        {
            if (popups.LastOrDefault() is { } popup) popup.Close(popup.ResultWhenUserTapsOutsideOfPopup);
            else if (Shell.GetBackButtonBehavior(Shell.CurrentPage) is { Command: { } command, IsEnabled: true } b) command.Execute(b.CommandParameter);
            else if (!((IWindow)window).BackButtonClicked()) Log("(nothing to go back to: the app would close)");
            return 0;
        });
        Settle();
        return Show();
    }

    /// <summary>Runs one console command and returns what the screen shows after it.</summary>
    public string Run(string command)
    {
        var words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var rest = words.Length > 1 ? words[1].Trim() : "";
        var pair = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var (target, arg) = (pair.ElementAtOrDefault(0) ?? "", pair.ElementAtOrDefault(1)?.Trim() ?? "");
        var n = int.TryParse(target, out var number) ? number : 0;
        try
        {
            return words.ElementAtOrDefault(0) switch
            {
                null => "",
                "show" => Show(),
                "tap" => int.TryParse(rest, out var t) ? Tap(t) : Tap(rest),
                "type" => n > 0 ? Type(n, arg) : Type(target, arg),
                "pick" => n > 0 ? Pick(n, arg) : Pick(target, arg),
                "date" => n > 0 ? SetDate(n, Date(arg)) : SetDate(target, Date(arg)),
                "set" => n > 0 ? Set(n, double.Parse(arg)) : Set(target, double.Parse(arg)),
                "menu" => rest == "" ? Menu() : int.TryParse(rest, out var m) ? Menu(m) : Menu(rest),
                "back" => Back(),
                "reminders" => string.Join("\n", Reminders.Select(r => $"{r.Schedule.NotifyTime:yyyy/MM/dd HH:mm} {r.Title}: {r.Description}").DefaultIfEmpty("(no reminders)")),
                _ => "commands: show | type N text | tap N | pick N item | date N yyyy/MM/dd | set N value | menu [N] | back | reminders | quit"
                    + "\n(N is a line number, or a text the line shows)",
            };
        }
        catch (Exception e) when (e is Refused or FormatException)
        {
            return "! " + e.Message;
        }
    }

    static DateTime Date(string s) => DateTime.ParseExact(s, "yyyy/MM/dd", null);

    string Act(Func<Line> pick, Action<Line> act)
    {
        loop.Invoke(() =>
        {
            act(pick());
            return 0;
        });
        Settle();
        return Show();
    }

    Line At(int n) => n >= 1 && n <= Lines.Count ? Lines[n - 1] : throw new Refused($"no line {n}");

    Line Find(string text, Func<Line, bool> fits)
    {
        Lines = Screen.Read(Shell, popups.LastOrDefault());
        return Lines.Where(fits).FirstOrDefault(l => l.Name?.Contains(text) == true)
            ?? Lines.Where(fits).FirstOrDefault(l => l.Text.Contains(text))
            ?? throw new Refused($"nothing on the screen for '{text}'");
    }

    internal static bool Enabled(Element e)
    {
        for (; e != null; e = e.Parent)
            if (e is VisualElement { IsEnabled: false } || e is MenuItem { IsEnabled: false }) return false;
        return true;
    }

    static T Control<T>(Line l, string what) where T : Element
    {
        if (l.Element is not T control) throw new Refused($"line {l.N} is not {what}");
        if (!Enabled(control)) throw new Refused($"line {l.N} is disabled");
        return control;
    }

    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);

    void TapLine(Line l)
    {
        switch (l.Element)
        {
            case ToolbarItem or MenuItem:
                ((IMenuItemController)Control<MenuItem>(l, "a menu item")).Activate();
                break;
            case ShellSection section:
                ((IShellItemController)Shell.CurrentItem).ProposeSection(section, true);
                break;
            case SelectableItemsView list when l.Item != null:
                Control<SelectableItemsView>(l, "a list");
                if (list.SelectionMode == SelectionMode.Multiple)
                {
                    if (!list.SelectedItems.Remove(l.Item)) list.SelectedItems.Add(l.Item);
                }
                else list.SelectedItem = l.Item;
                break;
            case Button b:
                // Only Clicked and the button's command run; a finger on a phone also raises
                // Pressed and Released.
                Control<Button>(l, "a button").SendClicked();
                break;
            case CheckBox c:
                Control<CheckBox>(l, "a check box").IsChecked = !c.IsChecked;
                break;
            case RadioButton:
                Control<RadioButton>(l, "a radio button").IsChecked = true;
                break;
            case Switch s:
                Control<Switch>(l, "a switch").IsToggled = !s.IsToggled;
                break;
            default:
                var owner = l.Element == null ? null : Screen.TapOwner(l.Element) ?? throw new Refused($"line {l.N} does not react to a tap");
                if (owner == null) throw new Refused($"line {l.N} does not react to a tap");
                Control<View>(new Line { N = l.N, Element = owner }, "tappable");
                foreach (var r in owner.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    SendTapped.Invoke(r, [owner, (Func<IElement, Point?>)(_ => null)]);
                break;
        }
    }

    static void TypeLine(Line l, string text)
    {
        var input = Control<InputView>(l, "a field");
        if (input.IsReadOnly) throw new Refused($"line {l.N} is read-only");
        // The text arrives in one assignment, so TextChanged fires once with the whole value
        // rather than per key, and anything past MaxLength is cut off first.
        input.Text = text.Length > input.MaxLength ? text[..input.MaxLength] : text;
    }

    static void PickLine(Line l, string item)
    {
        var picker = Control<Picker>(l, "a picker");
        var i = picker.Items.IndexOf(item);
        if (i < 0) i = picker.Items.ToList().FindIndex(x => x.Contains(item));
        if (i < 0) throw new Refused($"'{item}' is not among: {string.Join(", ", picker.Items)}");
        picker.SelectedIndex = i;
    }

    static void DateLine(Line l, DateTime date)
    {
        var picker = Control<DatePicker>(l, "a date picker");
        if (date < picker.MinimumDate || date > picker.MaximumDate) throw new Refused($"{date:yyyy/MM/dd} is outside {picker.MinimumDate:yyyy/MM/dd}..{picker.MaximumDate:yyyy/MM/dd}");
        picker.Date = date;
    }

    static void SetLine(Line l, double value)
    {
        var control = l.Element is Stepper or Slider ? Control<View>(l, "") : throw new Refused($"line {l.N} is not a stepper");
        if (control is Stepper s && value >= s.Minimum && value <= s.Maximum) s.Value = value;
        else if (control is Slider sl && value >= sl.Minimum && value <= sl.Maximum) sl.Value = value;
        else throw new Refused($"line {l.N} takes no {value}");
    }

    public void Quit() => Dispose();

    public void Dispose()
    {
        if (window == null) return;
        loop.Invoke(() =>
        {
            Popup.Opened -= OnPopup;
            ((IWindow)window).Deactivated();
            ((IWindow)window).Destroying();
            App.Dispose();
            DispatcherProvider.SetCurrent(dispatchers);
            window = null;
            return 0;
        });
        loop.Stop();
    }

    /// <summary>A refused input: no such control, or it is disabled.</summary>
    public sealed class Refused(string message) : InvalidOperationException(message);

    /// <summary>The window's handler: its platform view is a plain object, it only carries the MauiContext.</summary>
    sealed class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>())
    {
        protected override object CreatePlatformElement() => new();
    }

    /// <summary>The application's handler, as the platform gives it: it carries the MauiContext (animations find theirs there).</summary>
    sealed class AppHandler() : ElementHandler<IApplication, object>(new PropertyMapper<IApplication, AppHandler>())
    {
        protected override object CreatePlatformElement() => new();
    }

    /// <summary>The app's services, plus the phone's alert dialog under the key MAUI asks for.</summary>
    sealed class Services(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert) : IKeyedServiceProvider
    {
        const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";
        public object GetService(Type type) => app.GetService(type);
        public object GetKeyedService(Type type, object key) =>
            AlertKey.Equals(key) && type.IsInstanceOfType(alert) ? alert : (app as IKeyedServiceProvider)?.GetKeyedService(type, key);
        public object GetRequiredKeyedService(Type type, object key) =>
            GetKeyedService(type, key) ?? throw new InvalidOperationException($"no service {type} for key {key}");
    }
}
