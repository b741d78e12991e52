/*
 * Backs an about screen that shows the app version, the last Bluetooth device name and the reel
 * and probe details. The constructor first checks the Bluetooth connection; if the manager reports
 * disconnected, it shows an alert, navigates to the base page and returns before any details are
 * loaded or the filename is stored. Otherwise SystemDetails blanks every displayed field and then
 * copies values from the static BluetoothReelInfo. The tap command picks a navigation target from
 * the tapped image name.
 */
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MelneLin.Helper;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.Bluetooth;
using System.Diagnostics.CodeAnalysis;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class AboutViewModel : ObservableObject
{
    #region VARIABLES
    /// <summary>
    /// Static, so it is shared by all instances and reassigned by each constructor call.
    /// </summary>
    private static IBluetoothManager _bluetoothManager;
    private ContentPage _contentPage;
    private string _filename;

    [ObservableProperty]
    private string _version;

    [ObservableProperty]
    private string _bluetoothID;

    [ObservableProperty]
    private string _system;

    [ObservableProperty]
    private string _probeFirmware;

    [ObservableProperty]
    private string _reelFirmware;

    [ObservableProperty]
    private string _serialNumber;

    [ObservableProperty]
    private string _calibrationDate;

    [ObservableProperty]
    private string _gaugeLength;
    #endregion

    #region CONSTRUCTOR
    public AboutViewModel(ContentPage contentPage, string filename)
	{
        NavigationPage.SetTitleIconImageSource(contentPage, "icon.png");

        _contentPage = contentPage;
        // May be null when no manager is registered; the check below then skips the alert, and
        // SystemDetails treats null as not connected, leaving all fields empty.
        _bluetoothManager = App.Services.GetService<IBluetoothManager>();
        if (_bluetoothManager != null && !_bluetoothManager.IsConnected)
        {
            ConstantsHelpers.ShowMessageAlert(AppResources.probe + " " + AppResources.disconnected, AppResources.ok, AppResources.Failed_to_communicate);
            ConstantsHelpers.NavigateToAnotherPage(new BasePage(), Application.Current.MainPage.Navigation);
            return;
        }            

        SystemDetails();
        _filename = filename;
    }
    #endregion

    #region COMMANDS

    [RelayCommand]
    private void OnTapGestureRecognizer_Tapped(string imageName)
    {
        // The command parameter is the tapped image name, so adding an icon needs a matching case
        // here.
        switch (imageName)
        {
            case "navigation_cancel_dark":
                // When the page was opened from a survey file, cancel returns to that survey page;
                // otherwise it goes to the base page.
                if (_filename != null)
                {
                    ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_filename, true, false, false, 0), _contentPage.Navigation);
                    break;
                }
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                break;
                    
            case "ic_action_overflow_dark":
                // Passes the page itself rather than its Navigation, unlike the other cases.
                ConstantsHelpers.NavigateToAnotherPage(new OptionPopupPage(_contentPage, null), _contentPage);
                break;

            default:
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                break;
        }
    }
    #endregion

    #region METHODS   
    private void SystemDetails()
    {
        // Setting every field to empty first means a disconnected manager or a null reel value
        // shows a blank instead of null.
        ClearInfo();
        if (_bluetoothManager?.IsConnected ?? false)
        {
            // When a reel value is null the field keeps its current value, which after ClearInfo
            // is the empty string.
            ReelFirmware = BluetoothReelInfo.ReelFirmware != null ? BluetoothReelInfo.ReelFirmware : ReelFirmware;
            System = BluetoothReelInfo.System != null ? BluetoothReelInfo.System : System;
            ProbeFirmware = BluetoothReelInfo.ProbeFirmware != null? BluetoothReelInfo.ProbeFirmware : ProbeFirmware;
            SerialNumber = BluetoothReelInfo.SerialNumber != null ? BluetoothReelInfo.SerialNumber : SerialNumber;
            CalibrationDate = BluetoothReelInfo.CalibrationDate != null ? BluetoothReelInfo.CalibrationDate : CalibrationDate;
            GaugeLength = BluetoothReelInfo.GaugeLength != null ? BluetoothReelInfo.GaugeLength : GaugeLength;
            BluetoothID = BluetoothMemory.GetLastDeviceName();
            Version = AppInfo.Current.VersionString;
        }
    }

    private void ClearInfo()
    {
        System = string.Empty;
        ProbeFirmware = string.Empty;
        SerialNumber = string.Empty;
        CalibrationDate = string.Empty;
        GaugeLength = string.Empty;
        ReelFirmware = string.Empty;
        BluetoothID = string.Empty;
        Version = string.Empty;
    }
    #endregion
}
