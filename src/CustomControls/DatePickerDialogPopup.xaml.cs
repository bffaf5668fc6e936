using CommunityToolkit.Maui.Views;

namespace Torrivan.CustomControls;

public partial class DatePickerDialogPopup : Popup
{
    public DatePickerDialogPopup(DateTime dietStart, DateTime selected, List<DateTime> marked)
    {
        InitializeComponent();
    }
}
