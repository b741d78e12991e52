/*
 * Shows a plot for one file: the page builds its view model from the file name and itself, and
 * each time it appears it loads the data, then runs the plot command. Loading is tied to a token
 * that disappearing cancels. The back button opens a fresh data page instead of popping.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using OxyPlot;
using OxyPlot.Maui.Skia;
using OxyPlot.Series;
using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;

namespace MelneLin.MVVM.Views;

public partial class PlotChangeIntialPage : ContentPage
{
    private string _fileName;
    /// <summary>
    /// Stays null until the first OnAppearing, so OnDisappearing uses a null-conditional cancel.
    /// </summary>
    private CancellationTokenSource? _cts;

    private PlotChangeIntialViewModel _plotChangeIntialViewModel;
    public PlotChangeIntialPage(string filename)

    {
        InitializeComponent();

        _fileName = filename;
            _plotChangeIntialViewModel = new PlotChangeIntialViewModel(filename, this);
        BindingContext = _plotChangeIntialViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _cts = new CancellationTokenSource();
        try
        {
            await _plotChangeIntialViewModel.InitializeAsync(_cts.Token);
            // The PlotData command sends the user back when there are too few readings.
            await _plotChangeIntialViewModel.PlotDataCommand.ExecuteAsync(null);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Cancellation is swallowed above, so only real failures show this alert and leave the
            // page.
            await DisplayAlert("Error", ex.Message, "OK");
            await Navigation.PopAsync();
        }
    }

    protected override bool OnBackButtonPressed()
    {
        ConstantsHelpers.NavigateToAnotherPage(new PlotDataPage(_fileName, false), Navigation);
        // Returning true stops the platform's default back navigation.
        return true;
    }

    protected override void OnDisappearing()
    {
        // A load still running stops once the page leaves; OnAppearing starts a new one.
        _cts?.Cancel();
        base.OnDisappearing();
        NavigationPage.SetTitleIconImageSource(this, null);
    }

}
