/*
 * Popup that loads its layout and, when constructed, shows a long toast with the
 * establish_connection resource string.
 */
using CommunityToolkit.Maui.Views;
using MelneLin.Helper;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.Views;

public partial class SpinnerPopupPage : Popup
{
    public SpinnerPopupPage()
    {
        InitializeComponent();
        ConstantsHelpers.ShowToastLongMessage(AppResources.establish_connection);
    }
}
