// Stand-in for the CommunityToolkit.Maui package, which the registry does not serve.
// Only the members the app calls: the builder hook, Popup with ShowPopupAsync, StatusBarBehavior
// and the colour channel helpers.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle { Default, LightContent, DarkContent }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ColorConversionExtensions
    {
        public static Color WithRed(this Color color, double red) => new((float)red, color.Green, color.Blue, color.Alpha);
        public static Color WithGreen(this Color color, double green) => new(color.Red, (float)green, color.Blue, color.Alpha);
        public static Color WithBlue(this Color color, double blue) => new(color.Red, color.Green, (float)blue, color.Alpha);
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>The phone's status bar colour; there is no status bar here, so it only holds the values.</summary>
    public class StatusBarBehavior : Behavior<Page>
    {
        public static readonly BindableProperty StatusBarColorProperty =
            BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Transparent);
        public static readonly BindableProperty StatusBarStyleProperty =
            BindableProperty.Create(nameof(StatusBarStyle), typeof(Core.StatusBarStyle), typeof(StatusBarBehavior), Core.StatusBarStyle.Default);

        public Color StatusBarColor
        {
            get => (Color)GetValue(StatusBarColorProperty);
            set => SetValue(StatusBarColorProperty, value);
        }

        public Core.StatusBarStyle StatusBarStyle
        {
            get => (Core.StatusBarStyle)GetValue(StatusBarStyleProperty);
            set => SetValue(StatusBarStyleProperty, value);
        }
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>
    /// A popup shown over a page. The screen that renders it learns of it through <see cref="Opened"/>
    /// and shows it until <see cref="Closed"/>.
    /// </summary>
    public class Popup : ContentView
    {
        readonly TaskCompletionSource<object?> result = new();

        /// <summary>Raised when any popup is shown, for whatever renders the screen.</summary>
        public static event Action<Popup>? Opened;

        public event EventHandler? Closed;

        public bool IsOpen { get; private set; }

        /// <summary>What the popup gives back when it is dismissed without a choice (the back button).</summary>
        public object? ResultWhenUserTapsOutsideOfPopup { get; set; }

        internal Task<object?> Show(Page page)
        {
            Parent = page;
            IsOpen = true;
            Opened?.Invoke(this);
            return result.Task;
        }

        public void Close(object? result = null)
        {
            if (!IsOpen)
            {
                return;
            }
            IsOpen = false;
            Closed?.Invoke(this, EventArgs.Empty);
            this.result.TrySetResult(result);
        }
    }

    public static class PopupExtensions
    {
        public static Task<object?> ShowPopupAsync(this Page page, Popup popup) => popup.Show(page);
    }
}
