/*
 * Backs a popup for choosing between tap and hands-free survey mode. The current choice is read
 * from database row 1 and defaults to tap when that row is missing. OK saves the choice and then
 * closes the popup; any other button closes it without saving.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.DataBase;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class SurveyModePopupViewModel : ObservableObject
{
    private SurveyModePopupModelDB _surveyModePopupModelDB = new SurveyModePopupModelDB();
    private SurveyModePopupModel _surveyPopupModel = new SurveyModePopupModel();
    private Popup _handle;
    private bool _saveInProgress=false;

    [ObservableProperty]
    private bool _isTapOptionClicked;
    [ObservableProperty]
    private bool _isHandsFreeOptionClicked;

    [RelayCommand]
    public async Task ButtonClicked(string buttonName)
    {
        // The button name is compared with the localized OK string, so any other text counts as
        // cancel.
        if (buttonName==AppResources.ok)
        {
            // The stored IsTap value comes only from IsHandsFreeOptionClicked, so clearing this
            // flag does not change what is saved.
            IsTapOptionClicked = false;
            await SaveItemAsync();
            _handle.Close();
        }
        else
        {
            _handle.Close();
        }

    }

    public SurveyModePopupViewModel(Popup popup)
    {
        _handle = popup;
        GetSurveyModeSelection();
    }

    private async Task SaveItemAsync()
    {
        // A second OK pressed while a save is awaiting returns at once; the finally block clears
        // the flag even if the save throws.
        if (_saveInProgress == true)
            return;

        try
        {
            _saveInProgress = true;
            // Done is always stored as true.
            SurveyModePopupModel item = new SurveyModePopupModel { ID = 1, IsTap = !IsHandsFreeOptionClicked, Done = true };
            await _surveyModePopupModelDB.SaveItemAsync(item);
        }
        finally
        {
            _saveInProgress = false;
        }
    }

    private async void GetSurveyModeSelection()
    {
        // The constructor calls this async void method without awaiting it, so the option flags
        // are set after construction.
        _surveyPopupModel = await _surveyModePopupModelDB.GetItemAsync(1);
        if (_surveyPopupModel == null)
        {
            IsTapOptionClicked = true;
            IsHandsFreeOptionClicked = false;
            return;
        }

        if (_surveyPopupModel.IsTap == true)
        {
            IsTapOptionClicked = true;
            IsHandsFreeOptionClicked = false;
        }
        else
        {
            IsHandsFreeOptionClicked = true;
            IsTapOptionClicked = false;
        }
    }
}
