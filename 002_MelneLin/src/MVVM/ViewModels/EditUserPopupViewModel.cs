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
public partial class EditUserPopupViewModel : ObservableObject
{
    private readonly Popup _handle;
    private readonly INavigation _navigation;
    private readonly string _fileName;
    private readonly UserDB _userDB = new();

    /// <summary>
    /// ID of the user being edited, as text; set by the popup before binding.
    /// </summary>
    public string selectedUserID;

    public EditUserPopupViewModel(Popup handle, ContentPage contentPage)
    {
        _handle = handle;
        _navigation = contentPage.Navigation;
        _fileName = (contentPage as UserPage)?.FileName;
    }

    [ObservableProperty]
    private string _username;

    /// <summary>
    /// OK renames the user; every button then returns to the user page and closes the popup.
    /// </summary>
    [RelayCommand]
    public async Task ButtonClicked(string buttonName)
    {
        if (buttonName == AppResources.ok)
        {
            await UpdateUserDetails();
        }

        ConstantsHelpers.NavigateToAnotherPage(new UserPage(_fileName), _navigation);
        _handle.Close(null);
    }

    private async Task UpdateUserDetails()
    {
        // As in AddUserPopupViewModel, any exception ends the save silently.
        try
        {
            if (!AddUserPopupViewModel.IsValidUsername(Username))
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.invalid_name, AppResources.ok, AppResources.error);
                return;
            }

            // Only the name changes; the stored row keeps whether it is the active user.
            int id = int.Parse(selectedUserID);
            UserDetails user = (await _userDB.GetItemAsync()).First(u => u.ID == id);
            user.UserName = Username;

            var result = await _userDB.UpdateUserAsync(user);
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
}
