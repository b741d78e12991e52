/*
 * Loads four survey control settings from database row 1 and exposes them as bindable properties,
 * falling back to fixed defaults when no row is stored. The constructor starts that load without
 * awaiting it, so the values arrive later through property change notifications. Saving first
 * validates each value's range, marking the failing field red, then writes row 1 back. The page
 * then navigates to SurveyPage when a file name was supplied, or to BasePage otherwise; cancelling
 * follows the same choice.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Graphics;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.DataBase;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class SurveyControlViewModel : ObservableObject
{
    /// <summary>
    /// Replaced by the loaded row in GetSurveyControlSelection, and becomes null when no row 1 is
    /// stored.
    /// </summary>
    private SurveyControlModel _surveyControlModel = new SurveyControlModel();
    private SurveyControlDB _surveyControlDB = new SurveyControlDB();
    private ContentPage _handle;
    /// <summary>
    /// When null, cancel and a successful save return to BasePage instead of reopening SurveyPage
    /// for this file.
    /// </summary>
    private string _filename;

    [ObservableProperty]
    private double _stability;
    [ObservableProperty]
    private double _motion;
    [ObservableProperty]
    private double _tapLockout;
    [ObservableProperty]
    private double _pullLockout;

    /// <summary>
    /// Each validation run resets these colours to black and then turns at most one of them red.
    /// </summary>
    [ObservableProperty]
    private Color _stabilityTextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _motionTextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _tapLockoutTextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _pullLockoutTextColor = ConstantsHelpers.blackColor;

    [RelayCommand]
    private void OnTapGestureRecognizer_Tapped(string imageName)
    {
        // The argument picks the action, and any unrecognised name falls back to navigating to
        // BasePage.
        switch (imageName)
        {
            case "navigation_cancel_dark":
                if (_filename != null)
                {
                    ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_filename,true,false,false,0), _handle.Navigation);
                }
                else
                {
                    ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _handle.Navigation);
                }

                break;

            case "ic_action_done_dark":
                SaveItems();
                break;

            case "ic_action_overflow_dark":
                // Unlike the other branches, this passes the page itself rather than its
                // Navigation.
                ConstantsHelpers.NavigateToAnotherPage(new OptionPopupPage(_handle), _handle);
                break;

            default:
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _handle.Navigation);
                break;
        }
    }

    /// <summary>
    /// These defaults must match the ones used when no saved row exists in GetSurveyControlSelection.
    /// </summary>
    [RelayCommand]
    public void OnRestoreButtonClick(string text)
    {
        Stability = 0.01;
        Motion = 0.25;
        TapLockout = 2;
        PullLockout = 3;
    }

    public SurveyControlViewModel(ContentPage handle, string fileName)
    {
        NavigationPage.SetTitleIconImageSource(handle, "icon.png");
        _handle = handle;
        _filename = fileName;
        // This is async void and is not awaited, so the constructor returns before the stored
        // values are applied.
        GetSurveyControlSelection();
    }

    private async void SaveItems()
    {
        if (!ValidateControls())
            return;

        // ID is always 1, so every save overwrites the single settings row. Only a result of
        // exactly 1 counts as success; anything else shows the error alert and stays on the page.
        if (await _surveyControlDB.SaveItemAsync(new SurveyControlModel { ID = 1, Motion = Motion, TapLockout=TapLockout, Stability=Stability, PullLockout = PullLockout }) == 1)
        {
            ConstantsHelpers.ShowMessageAlert(AppResources.saved);
            if (_filename != null)
            {
                ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_filename,true, false, false, 0), _handle.Navigation);
            }
            else
            {
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _handle.Navigation);
            }
        }
        else
        {
            ConstantsHelpers.ShowMessageAlert(AppResources.save_error);
        }
    }

    /// <summary>
    /// The checks run in the order Stability, Motion, PullLockout, TapLockout and stop at the first
    /// failure. For example, with Stability 6 and Motion -1, only Stability turns red and only its
    /// toast is shown.
    /// </summary>
    private bool ValidateControls()
    {
        StabilityTextColor = ConstantsHelpers.blackColor;
        MotionTextColor = ConstantsHelpers.blackColor;
        PullLockoutTextColor = ConstantsHelpers.blackColor;
        TapLockoutTextColor = ConstantsHelpers.blackColor;

        // Both bounds are inclusive, so 0 and 5 pass.
        if (Stability < 0 || Stability > 5)
        {
            StabilityTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.stability_limit);
            return false;
        }

        else if (Motion < 0 || Motion > 5)
        {
            MotionTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.motion_limit);
            return false;
        }

        else if (PullLockout < 0 || PullLockout > 999)
        {
            PullLockoutTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.pull_lockout_limit);
            return false;
        }

        else if (TapLockout < 0 || TapLockout > 999)
        {
            TapLockoutTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.tap_lockout_limit);
            return false;
        }

        return true;
    }

    private async void GetSurveyControlSelection()
    {
        _surveyControlModel = await _surveyControlDB.GetItemAsync(1);
        // With no stored row, the defaults match OnRestoreButtonClick: 0.01, 0.25, 2 and 3.
        if (_surveyControlModel == null)
        {
            Stability = 0.01;
            Motion = 0.25;
            TapLockout = 2;
            PullLockout = 3;
        }
        else
        {
            Stability = _surveyControlModel.Stability;
            Motion = _surveyControlModel.Motion;
            TapLockout = _surveyControlModel.TapLockout;
            PullLockout = _surveyControlModel.PullLockout;
        }
    }
}
