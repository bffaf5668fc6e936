/*
 * Defines the application object, which loads its XAML and opens one window hosting the app shell.
 */
namespace Torrivan
{
    public partial class App : Application
    {
        public new static App Current => (App)Application.Current;

        public App() => InitializeComponent();

        protected override Window CreateWindow(IActivationState? activationState) => new Window(new AppShell());
    }
}
