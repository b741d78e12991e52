/*
 * Displays a page built around one file name: the constructor creates a view model from that name
 * and binds it, and each appearance loads data and then runs its plot command under a fresh
 * cancellation token. Leaving the page cancels that token, so a load still running stops, while
 * cancellation itself is swallowed silently. Any other failure shows its message and pops the
 * page.
 */
using Microsoft.Maui.Controls;
using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;
using System;
using System.Threading;
using static MelneLin.Helper.ConstantsHelpers;

namespace MelneLin.MVVM.Views
{
    public partial class PlotChecksumPage : ContentPage
    {
        private PlotChecksumViewModel _plotChecksumViewModel;
        private string _fileName;
        /// <summary>
        /// Stays null until the first appearance.
        /// </summary>
        private CancellationTokenSource? _cts;
        public PlotChecksumPage(string filename)
        {
            InitializeComponent();
            _fileName = filename;
            _plotChecksumViewModel = new PlotChecksumViewModel(filename, this);
            BindingContext = _plotChecksumViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A new source each time, because a cancelled one cannot be reused.
            _cts = new CancellationTokenSource();

            try
            {
                await _plotChecksumViewModel.InitializeAsync(_cts.Token);
                // The PlotData command sends the user back when there are too few readings.
                await _plotChecksumViewModel.PlotDataCommand.ExecuteAsync(null);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
                await Navigation.PopAsync();
            }
        }

        protected override void OnDisappearing()
        {
            // A load still running stops once the page leaves; OnAppearing starts a new one.
            _cts?.Cancel();
            base.OnDisappearing();

            // Clears any title icon set while the page was shown.
            NavigationPage.SetTitleIconImageSource(this, null);
        }

        protected override bool OnBackButtonPressed()
        {
            ConstantsHelpers.NavigateToAnotherPage(new PlotDataPage(_fileName, false), Navigation);
            // Returning true suppresses the default back navigation, so only the PlotDataPage
            // navigation above happens.
            return true;
        }
    }
}
