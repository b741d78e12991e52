/*
 * Shows plotted data for one file. The constructor builds the view model from the filename and
 * corrected-mode flag and binds it, button presses reach its command, and the back button leads to
 * BasePage.
 */
using MelneLin.MVVM.ViewModels;
using MelneLin.MVVM.Views;
using MelneLin.Helper;

namespace MelneLin.MVVM.Views;

public partial class PlotDataPage : ContentPage
{
    #region DECLARATION
    private PlotDataViewModel _plotDataViewModel;
    #endregion

    #region INITIALIZATION
    public PlotDataPage(string filename,bool correctedMode = false)
    {
        InitializeComponent();
        _plotDataViewModel = new PlotDataViewModel(this, filename, correctedMode);
        BindingContext = _plotDataViewModel;
    }
    #endregion

    #region EVENT CLICK
    private void Button_Clicked(object sender, EventArgs e)
    {
        var viewModel = BindingContext as PlotDataViewModel;
        if (viewModel != null)
        {
            var button = (Button)sender;
            // The button's caption is the command parameter, so renaming a button changes which
            // action the view model runs.
            viewModel.ButtonClickCommand.Execute(button.Text);
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        NavigationPage.SetTitleIconImageSource(this, null);
    }
    #endregion
    protected override bool OnBackButtonPressed()
    {
        ConstantsHelpers.NavigateToAnotherPage(new BasePage(), this.Navigation);
        // Returning true marks the press as handled, so the default pop does not also run.
        return true;
    }

}
