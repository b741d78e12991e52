/*
 * Shows a popup whose input events go to a SoundPopupViewModel that receives the popup itself.
 * When the popup closes, it opens a SurveyPage for the stored file name on the given page's
 * navigation stack. Each event handler gets the view model from BindingContext and does nothing if
 * it is missing.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.Views;

public partial class SoundPopupPage : Popup
{
    string _fileName;
    ContentPage _contentPage;
    public SoundPopupPage(string fileName, ContentPage contentPage)
    {
        InitializeComponent();
        _fileName = fileName;
        _contentPage = contentPage;

        BindingContext = new SoundPopupViewModel(this);
        
        this.Closed += SoundPopupPage_Closed; ;
    }

    private void SoundPopupPage_Closed(object sender, PopupClosedEventArgs e)
    {
        // With a null file name, closing the popup navigates nowhere.
        if (_fileName != null)
        {
            // Navigation goes through the page passed in at construction, not the popup.
            ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_fileName, true, false, false, 0d), _contentPage.Navigation);
        }
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        SoundPopupViewModel bindingContextInstance = this.BindingContext as SoundPopupViewModel;

        if (bindingContextInstance != null)
        {
            Button button = (Button)sender;
            // The button's caption is the command argument, so the view model tells buttons apart
            // by their text.
            bindingContextInstance.ButtonClickedCommand.Execute(button.Text);
        }
    }

    private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        SoundPopupViewModel bindingContextInstance = this.BindingContext as SoundPopupViewModel;

        if (bindingContextInstance != null)
        {
            CheckBox checkbox = (CheckBox)sender;
            // The command gets an empty string, so it cannot tell which box changed.
            bindingContextInstance.onCheckboxCheckedCommand.Execute("");
           
        }
    }

    private async void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        SoundPopupViewModel bindingContextInstance = this.BindingContext as SoundPopupViewModel;

        if (bindingContextInstance != null)
        {
            RadioButton radioButton = (RadioButton)sender;
            // The radio button's Content is the argument to the awaited async command.
            await bindingContextInstance.onRadioboxCheckedCommand.ExecuteAsync(radioButton.Content);

        }
    }
  
}
