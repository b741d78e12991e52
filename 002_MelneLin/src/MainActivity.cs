/*
 * Runs the Android startup checks for a MAUI app in a fixed order: Bluetooth permission (or
 * location on older Android), then the Bluetooth adapter, then all-files storage access. OnCreate
 * starts EnsurePermissionsAsync without awaiting it, so the checks run as a chain of alerts after
 * the activity is up. Any refusal or missing adapter shows an alert and ends the chain early,
 * which also skips the storage step. Alerts go through Application.Current.MainPage, and the
 * storage prompt is a native AlertDialog. OnActivityResult handles request code 1001 separately by
 * showing a localized Bluetooth alert when the result is not Ok.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using AndroidX.CardView.Widget;
using Google.Android.Material.FloatingActionButton;
using Microsoft.Extensions.DependencyInjection;
using MelneLin.Platforms.Android;
using MelneLin.Services.Bluetooth;
using Application = Microsoft.Maui.Controls.Application;
using Color = Android.Graphics.Color;
using Environment = Android.OS.Environment;
using Permission = Android.Content.PM.Permission;
using Permissions = Microsoft.Maui.ApplicationModel.Permissions;
using PermissionStatus = Microsoft.Maui.ApplicationModel.PermissionStatus;


namespace MelneLin;

/// <summary>
/// Locked to portrait, and the listed configuration changes are delivered to the running activity
/// instead of recreating it.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, ScreenOrientation = ScreenOrientation.Portrait)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        Microsoft.Maui.ApplicationModel.Platform.Init(this, savedInstanceState);// 🔹 Required for Platform.CurrentActivity
        
        // The task is not awaited, so OnCreate returns at once; an exception from the storage step
        // after the try block would surface only through this task.
        EnsurePermissionsAsync();
    }
    /// <summary>
    /// Each return inside the try block also skips the storage check below, so storage access is
    /// requested only after Bluetooth permission and the adapter checks pass or an exception is
    /// caught.
    /// </summary>
    private async Task EnsurePermissionsAsync()
    {
        try
        {
            // --- 1. Bluetooth permissions based on Android version ---
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S) // Android 12+
            {
                // New Bluetooth runtime permissions
                var bluetoothStatus = await Permissions.CheckStatusAsync<BluetoothPermissions>();
                // The permission is requested only when it is not already granted, and the
                // request's result replaces the checked status.
                if (bluetoothStatus != PermissionStatus.Granted)
                    bluetoothStatus = await Permissions.RequestAsync<BluetoothPermissions>();

                // A denial ends the whole chain here, so neither the adapter check nor the storage
                // check runs.
                if (bluetoothStatus != PermissionStatus.Granted)
                {
                    await ShowAlert("Permission Required", "Bluetooth permissions are required to continue.");
                    return;
                }
            }
            else // Older Android (5.1 - 11)
            {
                // Below API 31 the code asks for location-when-in-use instead of the Bluetooth
                // runtime permissions.
                var locationStatus = await Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>();
                if (locationStatus != PermissionStatus.Granted)
                    locationStatus = await Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>();

                if (locationStatus != PermissionStatus.Granted)
                {
                    await ShowAlert("Permission Required", "Location permission is required for Bluetooth.");
                    return;
                }
            }

            // --- 2. Check Bluetooth adapter and enable ---
            var adapter = BluetoothAdapter.DefaultAdapter;
            // A null default adapter is treated as a device without Bluetooth, and the chain
            // stops.
            if (adapter == null)
            {
                await ShowAlert("Error", "Bluetooth not supported on this device.");
                return;
            }

            if (!adapter.IsEnabled)
            {
                // The Yes/No overload returns false when there is no MainPage, so the enable
                // request is then skipped without a prompt.
                var turnOn = await ShowAlert("Bluetooth Off", "Bluetooth is off. Turn it on?", true);
                if (turnOn)
                {
                    // --- Start activity on main thread ---
                    var enableIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                    enableIntent.SetFlags(ActivityFlags.NewTask);

                    // CurrentActivity depends on the Platform.Init call in OnCreate; if it is
                    // null, the prompt is skipped but the polling below still runs.
                    var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                    if (activity != null)
                        activity.StartActivity(enableIntent);
                    else
                        Console.WriteLine("⚠️ Cannot show Bluetooth prompt: CurrentActivity is null");

                    // --- Poll until Bluetooth is enabled ---
                    int waitTime = 0;
                    const int interval = 500;
                    const int maxWait = 10000;
                    // Polling checks every 500 ms for at most 10000 ms, which is 20 checks, and
                    // then continues whether or not Bluetooth came on.
                    while (!adapter.IsEnabled && waitTime < maxWait)
                    {
                        await Task.Delay(interval);
                        waitTime += interval;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged, and execution continues to the storage check.
            Console.WriteLine("❌ EnsurePermissionsAsync exception: " + ex.Message);
        }
        // On API 30 and higher, the all-files dialog is shown only when the app is not yet the
        // external storage manager.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.R) // Android 11 (API 30)
        {
            if (!Environment.IsExternalStorageManager)
            {
                GetAndroidAllFileAccessSettings();

            }

        }
    

    }
    




    /// <summary>
    /// Only request code 1001 is handled here; a non-Ok result posts a localized alert to the main
    /// thread, and every other code goes to the base class.
    /// </summary>
    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        const int REQUEST_ENABLE_BT = 1001;

        if (requestCode == REQUEST_ENABLE_BT)
        {
            if (resultCode != Result.Ok)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var app = Application.Current;
                    if (app?.MainPage != null)
                    {
                        await app.MainPage.DisplayAlert(MelneLin.Resources.String.AppResources.Bluetooth, MelneLin.Resources.String.AppResources.BluetoothPrompt, MelneLin.Resources.String.AppResources.ok);
                    }
                });
             
            }

          
            // Returning skips base.OnActivityResult for code 1001.
            return;
        }
        base.OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>
    /// With no current app or MainPage, a completed task is returned, so awaiting callers continue
    /// without showing anything.
    /// </summary>
    private static Task ShowAlert(string title, string message)
    {
        var app = Application.Current;
        return app?.MainPage?.DisplayAlert(title, message, "OK") ?? Task.CompletedTask;
    }

    /// <summary>
    /// The bool parameter only selects this overload and its value is never read; the result is
    /// true for Yes and false for No or when there is no MainPage.
    /// </summary>
    private Task<bool> ShowAlert(string title, string message, bool askYesNo)
    {
        var app = Application.Current;
        return app?.MainPage?.DisplayAlert(title, message, "Yes", "No") ?? Task.FromResult(false);
    }


    /// <summary>
    /// The dialog does not block, so this method returns right after showing it; OK opens the
    /// all-files-access settings through SettingsHelper, and Cancel finishes this activity.
    /// </summary>
    public void GetAndroidAllFileAccessSettings()
    {

        AlertDialog.Builder builder = new AlertDialog.Builder(this);
        builder.SetTitle(MelneLin.Resources.String.AppResources.app_title);
        builder.SetMessage(MelneLin.Resources.String.AppResources.external_storage_permission);
        builder.SetPositiveButton(MelneLin.Resources.String.AppResources.ok, (senderAlert, args) =>
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
             
                SettingsHelper.GotoAllFileAccess();
             
            }

        });
        builder.SetNegativeButton(MelneLin.Resources.String.AppResources.cancel, (senderAlert, args) =>
        {
            Finish();
        });
        AlertDialog dialog = builder.Create();
        dialog.Show();

        // Buttons are looked up after Show because the dialog creates its buttons when it is
        // shown; the null checks guard against a missing button.
        var positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
        if (positiveButton != null)
        {
            positiveButton.SetTextColor(Android.Graphics.Color.SkyBlue);
        }
        var negativeButton = dialog.GetButton((int)DialogButtonType.Negative);
        if (negativeButton != null)
        { 
            negativeButton.SetTextColor(Android.Graphics.Color.SkyBlue);
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

}
