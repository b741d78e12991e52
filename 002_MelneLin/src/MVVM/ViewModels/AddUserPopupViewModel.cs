/*
 * Backs a popup that collects a username. Pressing the OK button validates the name against a
 * shared pattern, saves it through the user database and shows an alert with the outcome. Whatever
 * button is pressed, it then opens a new user page built with the hosting page's file name and
 * closes the popup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Views;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.DataBase;
using System;
using System.Text.RegularExpressions;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class AddUserPopupViewModel : ObservableObject
{
    private UserDetails _userDetails = new();
    private readonly Popup _handle;
    private readonly INavigation _navigation;
    private readonly string _fileName;
    public static string OK_BUTTON = AppResources.ok;
    public static string CANCEL_BUTTON = AppResources.cancel;
    private readonly UserDB _userDB = new();

    public AddUserPopupViewModel(Popup handle, ContentPage contentPage)
    {
        _handle = handle;
        _navigation = contentPage.Navigation;
        // FileName stays null when the hosting page is not a UserPage.
        _fileName = (contentPage as UserPage)?.FileName;
    }

    [ObservableProperty]
    private string _username;

    [RelayCommand]
    public async Task ButtonClicked(string buttonName)
    {
        if (buttonName == OK_BUTTON)
        {
            await SaveUserDetails();
        }

        // Runs even when validation or saving failed, so the popup always closes after any button.
        ConstantsHelpers.NavigateToAnotherPage(new UserPage(_fileName), _navigation);
        _handle.Close(null);
    }

    public async Task SaveUserDetails()
    {
        try
        {
            // The name is copied before validation, so the details object holds it even when the
            // name is rejected.
            _userDetails.UserName = Username;

            if (!IsValidUsername(Username))
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.invalid_name, AppResources.ok, AppResources.error);
                return;
            }

            var result = await _userDB.SaveItemAsync(_userDetails);
            // A result of -1 counts as a failed save; any other value counts as success.
            if (result != -1)
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.saved, null, null);
            }
            else
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.save_error, null, null);
            }
        }
        catch (Exception)
        {
        }
    }

    internal static bool IsValidUsername(string name)
    {
        // Null, empty or whitespace-only names are rejected before the regex is built.
        if (string.IsNullOrWhiteSpace(name)) return false;

        var regex = new Regex(ConstantsHelpers.UserPattern);
        return regex.IsMatch(name);
    }
}
