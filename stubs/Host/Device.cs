// Stand-in for the phone's device services: preferences and secure storage kept in one small file
// (so they survive a restart), launcher and share that print what would open, device and display
// info of an Android phone, its named font sizes, and the scheduled reminders it keeps across app
// starts.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Host;

sealed class DeviceStore
{
    public Dictionary<string, string> Preferences { get; set; } = new();
    public Dictionary<string, string> Secure { get; set; } = new();
    public List<Reminder> Reminders { get; set; } = new();

    public record Reminder(int Id, string Title, string Description, DateTime? NotifyTime);

    string file;

    public static DeviceStore Load(string dir)
    {
        Directory.CreateDirectory(dir);
        var file = Path.Combine(dir, "device.json");
        var store = File.Exists(file) ? JsonSerializer.Deserialize<DeviceStore>(File.ReadAllText(file)) : new DeviceStore();
        store.file = file;
        return store;
    }

    public void Save()
    {
        lock (this) File.WriteAllText(file, JsonSerializer.Serialize(this));
    }
}

sealed class Device(DeviceStore store, PhoneHost phone) : IPreferences, ISecureStorage, ILauncher, IShare, IDeviceInfo, IDeviceDisplay, IFontNamedSizeService
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public void Install()
    {
        void Plug(Type t, string name, object value) =>
            t.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, [value]);
        Plug(typeof(Microsoft.Maui.Storage.Preferences), "SetDefault", this);
        Plug(typeof(SecureStorage), "SetDefault", this);
        Plug(typeof(Launcher), "SetDefault", this);
        Plug(typeof(Share), "SetDefault", this);
        Plug(typeof(DeviceInfo), "SetCurrent", this);
        Plug(typeof(DeviceDisplay), "SetCurrent", this);
        DependencyService.RegisterSingleton<IFontNamedSizeService>(this);
    }

    static string Key(string key, string sharedName) => sharedName == null ? key : sharedName + "/" + key;

    T Change<T>(Func<T> f)
    {
        try { return f(); }
        finally { store.Save(); }
    }

    // IPreferences
    public bool ContainsKey(string key, string sharedName = null) => store.Preferences.ContainsKey(Key(key, sharedName));
    void IPreferences.Remove(string key, string sharedName) => Change(() => store.Preferences.Remove(Key(key, sharedName)));
    public void Clear(string sharedName = null) =>
        Change(() => store.Preferences.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList().Count(store.Preferences.Remove));

    /// <summary>
    /// MAUI's Preferences throws NotSupportedException for types outside its fixed list; this stub
    /// stores any T as invariant text and reads it back through Convert.ChangeType.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null) => Change(() => store.Preferences[Key(key, sharedName)] = value switch
    {
        DateTime d => d.ToBinary().ToString(Inv),
        DateTimeOffset o => o.ToString("O", Inv),
        _ => Convert.ToString(value, Inv),
    });

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        if (!store.Preferences.TryGetValue(Key(key, sharedName), out var s) || s == null) return defaultValue;
        var t = typeof(T);
        if (t == typeof(DateTime)) return (T)(object)DateTime.FromBinary(long.Parse(s, Inv));
        if (t == typeof(DateTimeOffset)) return (T)(object)DateTimeOffset.Parse(s, Inv);
        return (T)Convert.ChangeType(s, t, Inv);
    }

    // ISecureStorage
    public Task<string> GetAsync(string key) => Task.FromResult(store.Secure.GetValueOrDefault(key));
    /// <summary>
    /// Values sit unencrypted in the same JSON file as preferences, where MAUI hands them to the
    /// platform keystore or keychain.
    /// </summary>
    public Task SetAsync(string key, string value) => Change(() => { store.Secure[key] = value; return Task.CompletedTask; });
    public bool Remove(string key) => Change(() => store.Secure.Remove(key));
    public void RemoveAll() => Change(() => { store.Secure.Clear(); return 0; });

    // ILauncher
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    /// <summary>
    /// Each open only records and logs the target and reports true, as CanOpenAsync and
    /// TryOpenAsync do, where MAUI's launcher asks the platform and can give false.
    /// </summary>
    public Task<bool> OpenAsync(Uri uri) => Open(uri.OriginalString);
    public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File.FullPath);
    public Task<bool> TryOpenAsync(Uri uri) => Open(uri.OriginalString);

    Task<bool> Open(string what)
    {
        phone.Opened.Add(what);
        phone.Log($"[launcher] opens: {what}");
        return Task.FromResult(true);
    }

    // IShare
    public Task RequestAsync(ShareTextRequest request) => Shared($"{request.Title}: {request.Text}{request.Uri}");
    public Task RequestAsync(ShareFileRequest request) => Shared($"{request.Title}: {request.File.FullPath}");
    public Task RequestAsync(ShareMultipleFilesRequest request) => Shared($"{request.Title}: {string.Join(", ", request.Files.Select(f => f.FullPath))}");

    Task Shared(string what)
    {
        phone.Shared.Add(what);
        phone.Log($"[share] {what}");
        return Task.CompletedTask;
    }

    // IDeviceInfo
    public string Model => "stand-in phone";
    public string Manufacturer => "host";
    public string Name => "phone";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;

    // IDeviceDisplay
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
    /// <summary>
    /// The event takes no handlers and never fires, unlike MAUI's, which raises it when the display
    /// changes, as on rotation.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }

    // IFontNamedSizeService (Android's sizes in sp)
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small or NamedSize.Header => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Caption => 12,
        NamedSize.Title => 24,
        _ => 16,
    };
}
