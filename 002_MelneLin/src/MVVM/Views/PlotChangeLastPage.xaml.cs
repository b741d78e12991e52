/*
 * Hosts a view model that loads and plots a data file, starting that work each time the page
 * appears and cancelling it when the page disappears; the back button goes to a new data page for
 * the same file.
 */
using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;

namespace MelneLin.MVVM.Views;

public partial class PlotChangeLastPage : ContentPage
{
    private string _fileName;
    private CancellationTokenSource? _cts;

    private PlotChangeLastViewModel _plotChangeLastViewModel;

    public PlotChangeLastPage(string filename)
    {
        InitializeComponent();
        _fileName = filename; 
        // The view model receives this page as well as the file name.
        _plotChangeLastViewModel = new PlotChangeLastViewModel(filename, this);
        BindingContext = _plotChangeLastViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // A fresh source on every appearance, because OnDisappearing cancels the previous one.
        _cts = new CancellationTokenSource();
        try
        {
            await _plotChangeLastViewModel.InitializeAsync(_cts.Token);
            // The PlotData command sends the user back when there are too few readings.
            await _plotChangeLastViewModel.PlotDataCommand.ExecuteAsync(null);
        }
        catch (OperationCanceledException)
        {
            // swallow cancellation
        }
        catch (Exception ex)
        {
            // show error
            await DisplayAlert("Error", ex.Message, "OK");
            // Any other failure is shown to the user and then closes this page.
            await Navigation.PopAsync();
        }
    }

    protected override void OnDisappearing()
    {
        // Cancelling stops an unfinished load, which OnAppearing then swallows as
        // OperationCanceledException.
        _cts?.Cancel();
        base.OnDisappearing();
        NavigationPage.SetTitleIconImageSource(this, null);
    }

    protected override bool OnBackButtonPressed()
    {
        ConstantsHelpers.NavigateToAnotherPage(new PlotDataPage(_fileName, false), Navigation);
        // Returning true suppresses the default back navigation, since the page navigated to above
        // replaces it.
        return true;
    }
}
