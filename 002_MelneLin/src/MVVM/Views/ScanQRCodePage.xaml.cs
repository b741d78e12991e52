using MelneLin.MVVM.ViewModels;
using ZXing.Net.Maui;

namespace MelneLin.MVVM.Views;

public partial class ScanQRCodePage : ContentPage
{
    private ScanQRCodeViewModel _scanQRCodeViewModel;
    private bool _scanned=false;

    public ScanQRCodePage()
    {
        _scanQRCodeViewModel = new ScanQRCodeViewModel(Navigation);

        NavigationPage.SetTitleIconImageSource(this, "icon.png");
        InitializeComponent();
        BindingContext = _scanQRCodeViewModel;
    }

    private void CameraBarcodeReaderView_BarcodesDetected(object sender, BarcodeDetectionEventArgs e)
    {
        // The flag is set before the main-thread action is queued, so detection events that
        // follow the first one do not call GetInclinometer again.
        if (_scanned) return;
        _scanned=true;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _scanQRCodeViewModel.GetInclinometer(e.Results[0].Value);
            return;
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Clears the title icon set in the constructor when the page goes away.
        NavigationPage.SetTitleIconImageSource(this, null);
    }

    /// <summary>
    /// Returning true consumes the hardware back press, so the page is left only through the
    /// title-bar cancel button.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }
}
