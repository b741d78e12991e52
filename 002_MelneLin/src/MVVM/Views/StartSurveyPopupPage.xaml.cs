/*
 * Popup whose view model is given the popup itself, the host page's navigation and a file name;
 * button clicks forward the button's text to that model's command.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using MelneLin.MVVM.ViewModels;

namespace MelneLin.MVVM.Views;

public partial class StartSurveyPopupPage : Popup
{
    public StartSurveyPopupPage(ContentPage contentPage, string duxFilename)
    {
        InitializeComponent();

        BindingContext = new StartSurveyPopupViewModel(this, contentPage.Navigation, duxFilename);

        Closed += StartSurveyPopup_Closed;
    }

    private void StartSurveyPopup_Closed(object sender, PopupClosedEventArgs e)
    {

    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        if (BindingContext is StartSurveyPopupViewModel model)
        {
            // Wire this handler only to Buttons: any other sender makes the cast throw.
            Button button = (Button)sender;
            model.ButtonClickedCommand.Execute(button.Text);
        }
    }
}
