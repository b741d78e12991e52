/*
 * Shows reel and reader battery text, wrapped for large label size, and after the popup closes
 * opens a survey page for the given file on the caller's navigation stack.
 */
using MelneLin.Helper;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.Views;

public partial class ShowBatteryPopup : Popup
{
    private string _fileName;
    private ContentPage _contentPage;

    public ShowBatteryPopup(string reelBattery, string readerBattery, string fileName, ContentPage contentPage)
    {
        InitializeComponent();
        labelReaderBattery.Text = ConstantsHelpers.HandleLineLength(readerBattery, Device.GetNamedSize(NamedSize.Large, typeof(Label)));
        labelReelBattery.Text = ConstantsHelpers.HandleLineLength(reelBattery, Device.GetNamedSize(NamedSize.Large, typeof(Label)));
        _fileName = fileName;
        _contentPage = contentPage;

        // Navigation hangs off Closed, so the button handler only has to close the popup.
        Closed += ShowBatteryPopupPage_Closed;
    }

    private void ShowBatteryPopupPage_Closed(object sender, PopupClosedEventArgs e)
    {
        // A null file name makes the popup informational: closing leaves the caller's page where
        // it is.
        if (_fileName == null)
        {
            return;
        }
        ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_fileName, showBookmark: true, showCorrectedMode: false, is0Corrected: false, correctionDepth: 0), _contentPage.Navigation);
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        Close();
    }
}
