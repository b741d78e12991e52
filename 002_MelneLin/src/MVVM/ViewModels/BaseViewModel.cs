using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelneLin.Helper;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.ViewModels;

/// <summary>
/// The home page: the survey, plot and send tiles and the overflow menu.
/// </summary>
[Preserve(AllMembers = true)]
public partial class BaseViewModel : ObservableObject
{
    private readonly INavigation _navigation;
    private readonly ContentPage _handle;

    [ObservableProperty]
    private string _connectionstatus;

    /// <summary>
    /// Asks the page to close its Bluetooth device dropdown.
    /// </summary>
    public event Action HideDeviceDropdownRequested;

    public BaseViewModel(INavigation navigation, ContentPage handle)
    {
        _navigation = navigation;
        _handle = handle;
    }

    /// <summary>
    /// The tiles pass their localized captions, so they are matched against the same resources
    /// the XAML uses.
    /// </summary>
    [RelayCommand]
    private void OnTapGestureRecognizer_Tapped(string imageName)
    {
        if (imageName == "ic_action_overflow_dark")
            ConstantsHelpers.NavigateToAnotherPage(new OptionPopupPage(_handle), _handle);
        else if (imageName == AppResources.survey)
            ConstantsHelpers.NavigateToAnotherPage(new InclinometerListPage(false), _navigation);
        else if (imageName == AppResources.plot)
            ConstantsHelpers.NavigateToAnotherPage(new InclinometerListPage(true), _navigation);
        else if (imageName == AppResources.send)
            ConstantsHelpers.NavigateToAnotherPage(new ShareFilesPage(), _navigation);
    }
}
