/*
 * Shows a popup whose buttons pass their text to a view model command, and on closing navigates
 * the owning page to a survey page for the given file name. The file name and page captured here
 * are read again when the popup closes.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;

namespace MelneLin.MVVM.Views;

/// <summary>
/// A popup page for selecting survey mode options.
/// </summary>
    public partial class SurveyModePopupPage : Popup
    {
        private string? _fileName;
        private ContentPage? _contentPage;
        public SurveyModePopupPage(string fileName, ContentPage contentPage)
        {
            InitializeComponent();
            _fileName = fileName;
            _contentPage = contentPage;

        
            BindingContext = new SurveyModePopupViewModel(this);
           
            // The handler runs on every close, so navigation happens however the popup is
            // dismissed.
            Closed += SurveyModePopupPage_Closed;
        }
        private void SurveyModePopupPage_Closed(object? sender, PopupClosedEventArgs e)
        {
            OnPopupClosed();
        }
        protected virtual void OnPopupClosed()
        {
            // A null file name skips navigation.
            if (_fileName == null)
                return;
            // Handle the popup closed event here
            ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_fileName, true), _contentPage!.Navigation);
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is not SurveyModePopupViewModel viewModel)
                return;

            var button = (Button)sender; // This is the instance of the Button was clicked

            // The button's Text is the command parameter, so the view model tells buttons apart by
            // their label.
            viewModel.ButtonClickedCommand.Execute(button.Text);


        }
    }
