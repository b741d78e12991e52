/*
 * Shows the users as a single radio-button group and lets the checked user be edited. The page
 * creates its UserViewModel from the file name and uses it as the binding context. Each time the
 * page appears, it loads the users and rebuilds the buttons. Checking a button records it, enables
 * the edit button and runs the view model's radio command. The edit button passes the recorded
 * button's ID and name to EditUser.
 */
namespace MelneLin.MVVM.Views;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.ViewModels;
using MelneLin.Resources.String;
using System;
using System.Linq;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class UserPage : ContentPage
{
    UserViewModel _userViewModel;
    /// <summary>
    /// The button that the edit button acts on: the last user with IsEnabled when the page appears,
    /// then whichever button raised the latest check change; while it is null, edit does nothing.
    /// </summary>
    RadioButton _selectedItem;
    string _fileName;
    public string FileName => _fileName;

    public UserPage(string fileName)
    {
        InitializeComponent();
        _fileName = fileName;
        _userViewModel = new UserViewModel(this, fileName);

        BindingContext = _userViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _userViewModel.GetUserItems();

        // With no user enabled, or an empty list, the edit button starts disabled.
        if (_userViewModel.UserDetails.FirstOrDefault(p => p.IsEnabled == true) != null)
        {
            btnEdit.IsEnabled = true;
        }
        else
        {
            btnEdit.IsEnabled = false;
        }

        // A page shown again lists the users afresh, not after the buttons already there.
        stklRadioButtons.Children.Clear();
        foreach (var user in _userViewModel.UserDetails)
        {
            var radioButton = new RadioButton
            {
                Content = user.UserName,
                IsChecked = user.IsEnabled,
                Value = user.ID,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 40,
                GroupName = "Options"
            };
            radioButton.CheckedChanged += OnRadioButtonCheckedChanged;

            // If several users are enabled, the last one in the list becomes the selected button.
            if (user.IsEnabled)
            {
                _selectedItem = radioButton;
            }
            stklRadioButtons.Children.Add(radioButton);
        }
        base.OnAppearing();
    }

    private void OnRadioButtonCheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // The sender is recorded whether it was checked or unchecked, but only a check enables
        // edit and runs the command with the user name.
        if (sender is RadioButton selected)
        {
            _selectedItem = selected;
            UserViewModel viewModel = (BindingContext as UserViewModel);

            if (viewModel != null)
            {
                if (e.Value == true)
                {
                    btnEdit.IsEnabled = true;
                    viewModel.RadioClickedCommand.Execute((selected.Content.ToString()));
                }
            }
        }
    }
    private void editButtonClick(object sender, EventArgs e)
    {
        if (_selectedItem == null)
            return;

        UserViewModel viewModel = (BindingContext as UserViewModel);
        if (viewModel != null)
        {
            viewModel.EditUser("edit_dark", _selectedItem.Value, _selectedItem.Content);
            // The stored ID is the string form of the button's Value, which holds the user's ID.
            viewModel.SelectedUserID = _selectedItem.Value.ToString();
        }
    }

    /// <summary>
    /// Returning true marks the press as handled, so the default back navigation never runs; with
    /// no file name the press is simply ignored.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (_fileName == null)
        {
            return true;
        }
        else
        {
            ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_fileName, true, false, false, 0), Navigation);

            return true;
        }
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        Microsoft.Maui.Controls.NavigationPage.SetTitleIconImageSource(this, null);
    }
}
