using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelneLin.MVVM.Models;
using MelneLin.Resources.String;
using MelneLin.Services.DataBase;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class ChangeThemePopupViewModel : ObservableObject
{
    private readonly Popup _handle;
    private readonly ThemeDB _themeDB = new ThemeDB();

    [ObservableProperty]
    private bool _isDarkTheme;
    [ObservableProperty]
    private bool _isLightTheme;

    public ChangeThemePopupViewModel(Popup popup)
    {
        _handle = popup;
        // Not awaited: the radios are set once row 1 has been read.
        GetThemeSelection();
    }

    /// <summary>
    /// OK saves the choice in row 1 and applies it; any other button only closes.
    /// </summary>
    [RelayCommand]
    public async Task onButtonClick(string buttonName)
    {
        if (buttonName == AppResources.ok)
        {
            await _themeDB.SaveItemAsync(new ThemeModel { ID = 1, IsLightTheme = IsLightTheme });
            Application.Current.UserAppTheme = IsLightTheme ? AppTheme.Light : AppTheme.Dark;
        }

        _handle.Close();
    }

    /// <summary>
    /// With no saved row the light theme is preselected.
    /// </summary>
    private async void GetThemeSelection()
    {
        ThemeModel theme = await _themeDB.GetItemAsync(1);
        IsLightTheme = theme?.IsLightTheme ?? true;
        IsDarkTheme = !IsLightTheme;
    }
}
