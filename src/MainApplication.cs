/*
 * Android application entry point that hands app construction to MauiProgram.
 */
using Android.App;
using Android.Runtime;

namespace Torrivan
{
    [Application]
    public class MainApplication : MauiApplication
    {
        /// <summary>
        /// The Android runtime supplies a native handle, which is passed straight to the base
        /// class.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
