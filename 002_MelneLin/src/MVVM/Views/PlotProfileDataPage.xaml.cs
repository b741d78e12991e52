/*
 * Shows plotted profile data for one file through a view model that gets the file name and this
 * page. Each time the page appears it loads the data and then runs the plot command, both under a
 * token that the page cancels when it disappears. The hardware back button opens a new
 * PlotDataPage for the same file.
 */
using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.Views;

public partial class PlotProfileDataPage : ContentPage
    {
        private string _fileName;
        private CancellationTokenSource _cts;
        private PlotProfileDataViewModel _plotProfileDataViewModel;

        public PlotProfileDataPage(string filename)
        {
            InitializeComponent();
            _fileName = filename;
            _plotProfileDataViewModel = new PlotProfileDataViewModel(filename, this);
            BindingContext = _plotProfileDataViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A fresh source is made on every appearance because a cancelled one cannot be reset.
            _cts = new CancellationTokenSource();

            try
            {
                await _plotProfileDataViewModel.InitializeAsync(_cts.Token);
                // The PlotData command sends the user back when there are too few readings.
                await _plotProfileDataViewModel.PlotDataCommand.ExecuteAsync(null);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Cancellation is ignored in the catch above, but any other failure shows its
                // message and then closes this page.
                await DisplayAlert("Error", ex.Message, "OK");
                await Navigation.PopAsync();
            }
        }

    protected override void OnDisappearing()
    {
        // A load still running stops once the page leaves; OnAppearing starts a new one.
        _cts?.Cancel();
        base.OnDisappearing();
        Microsoft.Maui.Controls.NavigationPage.SetTitleIconImageSource(this, null);

    }


    protected override bool OnBackButtonPressed()
    {
        ConstantsHelpers.NavigateToAnotherPage(new PlotDataPage(_fileName, false), Navigation);
        // Returning true marks the back press as handled, so only the helper's navigation runs.
        return true;

    }
}
