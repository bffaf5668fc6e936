/*
 * Code-behind for a page bound to itself, whose commands open a passed URL or navigate back.
 */
using System.Windows.Input;

namespace Torrivan.Views;

public partial class ForgetUserIdPasswordPage : ContentPage
{
    public ForgetUserIdPasswordPage()
    {
        InitializeComponent();
        BindingContext = this;
    }
    public ICommand OpenLinkCommand => new Command<string>(async (url) => await Launcher.Default.TryOpenAsync(url));
    
    /// <summary>
    /// The ".." route pops one Shell navigation level, and false skips the transition animation.
    /// </summary>
    public ICommand BackCommand => new Command(async () => await Shell.Current.GoToAsync("..", false));

}
