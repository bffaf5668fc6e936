/*
 * Declares the Android launcher activity, which starts under the splash theme and stays in
 * portrait.
 */
using Android.App;
using Android.Content.PM;

namespace Torrivan
{
    /// <summary>
    /// Android handles these configuration changes by notifying the activity instead of restarting
    /// it.
    /// </summary>
    [Activity(
        Theme = "@style/Maui.SplashTheme",
        MainLauncher = true,
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges =
            ConfigChanges.SmallestScreenSize
            | ConfigChanges.Orientation
            | ConfigChanges.UiMode
            | ConfigChanges.ScreenLayout
            | ConfigChanges.ScreenSize
            | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
    }
}
