/*
 * Shows a probe-check screen backed by a view model built from this page and a file name. While
 * the page is visible it sets the shared BluetoothReelInfo.BluetoothInUse flag, and it forwards
 * its lifecycle events to the view model.
 */
using Microsoft.Maui.Controls;
using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;
using MelneLin.Services.Bluetooth;
using System;
using System.Threading;

namespace MelneLin.MVVM.Views;

public partial class ProbeCheckPage : ContentPage
{
    private readonly ProbeCheckViewModel probeCheckViewModel;
    public ProbeCheckPage(string fileName)
    {
        InitializeComponent();
        _fileName = fileName;
        probeCheckViewModel = new ProbeCheckViewModel(this, fileName);
        BindingContext = probeCheckViewModel;
    }

    private string _fileName;

    /// <summary>
    /// Because of the await, base.OnAppearing runs only after the view model's appearing work
    /// completes.
    /// </summary>
    protected override async void OnAppearing()
    {
        BluetoothReelInfo.BluetoothInUse = true;
        if (BindingContext is ProbeCheckViewModel vm)
            await vm.OnProbePageAppearing();

        base.OnAppearing();
    }

    private CancellationTokenSource _pulseCts;

    protected override void OnDisappearing()
    {
        BluetoothReelInfo.BluetoothInUse = false;
        if (BindingContext is ProbeCheckViewModel vm)
            vm.OnProbePageDisappearing();

        base.OnDisappearing();

        NavigationPage.SetTitleIconImageSource(this, null);
    }

    /// <summary>
    /// OnDisappearing also calls OnProbePageDisappearing, so one navigation away can invoke that
    /// handler twice.
    /// </summary>
    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        if (BindingContext is ProbeCheckViewModel vm)
            vm.OnProbePageDisappearing();

        base.OnNavigatedFrom(args);
    }
    /// <summary>
    /// Returning true consumes the back press in both branches: with no file name it is ignored,
    /// otherwise SurveyPage opens for the same file.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (_fileName == null)
            return true;
        ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_fileName, true, false, false, 0.0), this.Navigation);
        return true;
    }
}
