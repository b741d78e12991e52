using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;

namespace MelneLin.MVVM.Views;

public partial class PlotViewDataPage : ContentPage
{
    #region Member Variables 
    private string? _fileName;
    private bool _showMsgPopup = true;
    private PlotViewDataViewModel? _plotViewDataViewModel;
    #endregion

    #region Constructor  
    /// <summary>
    /// Builds the view model before InitializeComponent so BindingContext can be set straight after
    /// the XAML loads; correctedmode is passed through to it unchanged.
    /// </summary>
    public PlotViewDataPage(string filename, bool correctedmode = false)
    {
        _fileName = filename;
        _plotViewDataViewModel = new PlotViewDataViewModel(this, filename, correctedmode);
        InitializeComponent();
        BindingContext = _plotViewDataViewModel;
    }
    #endregion
    #region Private Events
    /// <summary>
    /// Reloads the plotted view data after the theme popup has been closed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ChangeThemePopupPage_PopupClosed(object sender, EventArgs e)
    {
        // Clears first so the redrawn plot replaces the old one instead of stacking below it.
        stlViewdata.Children.Clear();
        stlViewdata.Children.Add(await _plotViewDataViewModel.PlotData());
    }
    #endregion

    #region Overrided Methods  

    protected override async void OnAppearing()
    {
        // The static theme event is followed only while the page shows, so a closed page is not
        // kept alive or redrawn.
        ChangeThemePopupPage.PopupClosed += ChangeThemePopupPage_PopupClosed;
        // Clears first, so each appearance shows one plot.
        stlViewdata.Children.Clear();
        stlViewdata.Children.Add(await _plotViewDataViewModel.PlotData());
        base.OnAppearing();
    }


    protected override bool OnBackButtonPressed()
    {
        ConstantsHelpers.NavigateToAnotherPage(new PlotDataPage(_fileName), Navigation);
        // Returning true suppresses the default back navigation; the custom page push is the only
        // route back.
        return true;
    }

    protected override void OnDisappearing()
    {
        ChangeThemePopupPage.PopupClosed -= ChangeThemePopupPage_PopupClosed;
        base.OnDisappearing();
        NavigationPage.SetTitleIconImageSource(this, null);
    }


    #endregion
}
