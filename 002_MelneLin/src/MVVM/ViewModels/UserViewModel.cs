/*
 * Backs the user list page. It loads stored users into an observable collection, routes image taps
 * to add, cancel or options navigation, and saves which user is enabled. GetUserItems must run to
 * fill the list, and OnRadioClicked writes the whole list back after changing the flags.
 */
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using MelneLin.Services.DataBase;
using MelneLin.MVVM.Models;
using System.Linq;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Helper;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class UserViewModel : ObservableObject
{
    private ContentPage _handle;
    private string _filename;
    /// <summary>
    /// Positions inside the array that EditUser receives; index 0 is not read there.
    /// </summary>
    private const int PARAM_INDEX_SELECTED_NAME = 2;
    private const int PARAM_INDEX_SELECTED_ID = 1;
    private const int PARAM_INDEX_BUTTON_NAME = 0;

    #region Member data

    public string SelectedUserID { set; get; }
    public ObservableCollection<UserDetails> UserDetails { set; get; }
    UserDB _userDB = new UserDB();

    #endregion

    #region Constructor

    public UserViewModel(ContentPage handle, string filename)
    {
        NavigationPage.SetTitleIconImageSource(handle, "icon.png");
        _handle = handle;
        _filename = filename;
        UserDetails = new ObservableCollection<UserDetails>();
    }

    #endregion

    #region Command methods

    [RelayCommand]
    public void OnTapGestureRecognizer_Tapped(string imageName)
    {
        switch (imageName)
        {
            case "new_dark":
                {
                    // Adding is allowed only while there are fewer than six users, so with six
                    // already loaded a toast is shown instead.
                    if (UserDetails != null && UserDetails.Count < 6)
                    {
                        //Navigate to Add User page
                        ConstantsHelpers.NavigateToAnotherPage(new AddUserPopupPage(_handle), _handle);
                    }
                    else
                    {
                        ConstantsHelpers.ShowToastMessage(AppResources.user_limit);
                    }
                    break;
                }
            case "navigation_cancel_dark":
                {
                    // With a file name, cancel opens a SurveyPage for that file; without one, it
                    // opens BasePage. Both go through the page's Navigation, while the popups are
                    // given the page itself.
                    if (_filename != null)
                    {
                        //Navigate to file selection page
                        ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_filename, true, false, false, 0), _handle.Navigation); 
                    }
                    else
                    {
                        //Navigate to base page
                        ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _handle.Navigation);
                    }
                    break;
                }
            case "ic_action_overflow_dark":
                {
                    //Open popup for options
                    ConstantsHelpers.NavigateToAnotherPage(new OptionPopupPage(_handle, null), _handle);
                    break;
                }
        }
    }

    /// <summary>
    /// Needs at least three elements, with non-null values at indexes 1 and 2, which are passed on
    /// as the user id and the user name; a shorter array throws an index exception.
    /// </summary>
    public void EditUser(params object[] parameters)
    {
        //Navigate to edit user page
        ConstantsHelpers.NavigateToAnotherPage(new EditUserPopupPage(_handle, parameters[PARAM_INDEX_SELECTED_ID].ToString(), parameters[PARAM_INDEX_SELECTED_NAME].ToString()), _handle);
    }

    [RelayCommand]
    public void OnRadioClicked(string username)
    {
        foreach (var user in UserDetails)
        {
            // Every user whose name matches becomes enabled and every other user is disabled, so a
            // name that matches no one disables all users.
            user.IsEnabled = user.UserName == username ? true : false;
        }
        UpdateUserDetails();
    }

    #endregion

    public async Task<bool> GetUserItems()
    {
        var result = await _userDB.GetItemAsync();
        // Rows are appended to whatever the collection already holds, and the method returns true
        // only when at least one row was read.
        if (result.Count > 0)
        {
            foreach (var item in result)
            {
                UserDetails.Add(item);
            }
            return true;
        }
        return false;
    }

    async void UpdateUserDetails()
    {
        // Because this is async void, callers such as OnRadioClicked return before the save
        // finishes and cannot observe its exceptions.
        await _userDB.UpdateItemAsync(UserDetails.ToList());
    }
}
