/*
 * Edits a list of up to five e-mail addresses kept as one stored record with ID 1. The constructor
 * starts GetEmailsModel, which fills the five bound fields once the database read finishes. The
 * done image runs SaveItems, which validates every non-empty field, writes all five back under the
 * same ID and then leaves the page. Leaving, by saving or by cancelling, returns to the survey
 * page when a file name was supplied and to the base page otherwise.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.DataBase;
using System.Text.RegularExpressions;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
internal partial class SetEmailAddressViewModel : ObservableObject
{
    readonly INavigation _navigation;
    readonly ContentPage _handle;
    /// <summary>
    /// When set, both saving and cancelling return to the survey page for this file instead of the
    /// base page.
    /// </summary>
    private string? _filename;
    EmailAddressModel? _emailAddressModel;

    [ObservableProperty]
    string? _emailAddress1;
    [ObservableProperty]
    string? _emailAddress2;
    [ObservableProperty]
    string? _emailAddress3;
    [ObservableProperty]
    string? _emailAddress4;
    [ObservableProperty]
    string? _emailAddress5;

    readonly EmailAddressModelDB _emailAddressModelDB = new EmailAddressModelDB();

    /// <summary>
    /// Each color is bound to one address field; ValidateEmailAddress sets it to red for the first
    /// address that fails the pattern.
    /// </summary>
    [ObservableProperty]
    Color _email1TextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    Color _email2TextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    Color _email3TextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    Color _email4TextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    Color _email5TextColor = ConstantsHelpers.blackColor;

    public SetEmailAddressViewModel(INavigation navigation, ContentPage handle, string fileName)
    {
        try
        {
            NavigationPage.SetTitleIconImageSource(handle, "icon.png");
            _navigation = navigation;
            _filename = fileName;
            _handle = handle;
            // GetEmailsModel is async void, so the constructor returns before the stored addresses
            // arrive; the fields start empty and update later through property notifications.
            GetEmailsModel();
        }
        catch (Exception ex)
        {
            ConstantsHelpers.ShowMessageAlert(ex.Message, null);
        }
    }

    [RelayCommand]
    void OnTapGestureRecognizer_Tapped(string imageName)
    {
        switch (imageName)
        {
            case "ic_action_done_dark":
                //Validate
                SaveItems();
                break;
            case "navigation_cancel_dark":
                if (_filename != null)
                {
                    //Navigate to survey page.
                    ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_filename, true, false, false, 0), _navigation);
                }
                else
                    ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _navigation);
                break;

            case "ic_action_overflow_dark":
                // The options popup is opened with the page handle rather than with _navigation.
                ConstantsHelpers.NavigateToAnotherPage(new OptionPopupPage(_handle), _handle);
                break;
        }
    }

    private async void SaveItems()
    {
        try
        {
            if (!ValidateEmailAddress())
            {
                ConstantsHelpers.ShowToastMessage(AppResources.email_validation);
                return;
            }
            _emailAddressModel = new EmailAddressModel();
            // ID is fixed at 1, the same ID GetEmailsModel reads, so the whole list lives in one
            // record.
            _emailAddressModel.ID = 1;
            _emailAddressModel.Email1 = EmailAddress1;
            _emailAddressModel.Email2 = EmailAddress2;
            _emailAddressModel.Email3 = EmailAddress3;
            _emailAddressModel.Email4 = EmailAddress4;
            _emailAddressModel.Email5 = EmailAddress5;

            //Save

            var result = await _emailAddressModelDB.SaveItemAsync(_emailAddressModel);
            // A result of -1 is treated as failure and keeps the user on the page; any other value
            // counts as saved.
            if (result != -1)
            {
                ConstantsHelpers.ShowToastMessage(AppResources.saved);
                if (_filename != null)
                {
                    //Navigate to survey page.
                    ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_filename, true, false, false, 0), _navigation);
                }
                else
                    ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _navigation);
            }
            else
                ConstantsHelpers.ShowToastMessage(AppResources.email_save_failed);
        }
        catch (Exception ex)
        {
            ConstantsHelpers.ShowMessageAlert(AppResources.save_error + Environment.NewLine + ex.Message);
        }
    }

    private async void GetEmailsModel()
    {
        _emailAddressModel = await _emailAddressModelDB.GetItemAsync(1);
        // With no stored record, the fields keep their null defaults.
        if (_emailAddressModel == null)
        {
            return;
        }
        EmailAddress1 = _emailAddressModel.Email1;
        EmailAddress2 = _emailAddressModel.Email2;
        EmailAddress3 = _emailAddressModel.Email3;
        EmailAddress4 = _emailAddressModel.Email4;
        EmailAddress5 = _emailAddressModel.Email5;
    }

    /// <summary>
    /// Empty or null fields are skipped, so any of the five may be left blank. Checking stops at
    /// the first invalid address, so only that field turns red and the fields after it are not
    /// checked.
    /// </summary>
    private bool ValidateEmailAddress()
    {

        if (!String.IsNullOrEmpty(EmailAddress1))
        {
            if (!Regex.IsMatch(EmailAddress1, @"^[\p{L}\p{N}._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$"))
            {
                Email1TextColor = ConstantsHelpers.redColor;
                return false;
            }
        }

        if (!String.IsNullOrEmpty(EmailAddress2))
        {
            if (!Regex.IsMatch(EmailAddress2, @"^[\p{L}\p{N}._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$"))
            {
                Email2TextColor = ConstantsHelpers.redColor;
                return false;
            }
        }

        if (!String.IsNullOrEmpty(EmailAddress3))
        {
            if (!Regex.IsMatch(EmailAddress3, @"^[\p{L}\p{N}._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$"))
            {
                Email3TextColor = ConstantsHelpers.redColor;
                return false;
            }
        }

        if (!String.IsNullOrEmpty(EmailAddress4))
        {
            if (!Regex.IsMatch(EmailAddress4, @"^[\p{L}\p{N}._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$"))
            {
                Email4TextColor = ConstantsHelpers.redColor;
                return false;
            }
        }

        if (!String.IsNullOrEmpty(EmailAddress5))
        {
            if (!Regex.IsMatch(EmailAddress5, @"^[\p{L}\p{N}._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$"))
            {
                Email5TextColor = ConstantsHelpers.redColor;
                return false;
            }
        }

        return true;
    }

}
