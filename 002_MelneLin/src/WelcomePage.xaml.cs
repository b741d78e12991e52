/*
 * Startup page that confirms Bluetooth, location and media permissions, plus all-files access on
 * Android 11 and later. It then reconnects to the last remembered Bluetooth device and pushes
 * BasePage. If any check fails, the page shows a disclosure and a button that requests the
 * permissions. When Bluetooth and location are granted, the button caches them in Preferences and
 * follows the same reconnect-then-navigate path.
 */
using Microsoft.Extensions.DependencyInjection;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.Bluetooth;
using Application = Microsoft.Maui.Controls.Application;

namespace MelneLin
{
    public partial class WelcomePage : ContentPage
    {
        /// <summary>
        /// Resolved from the app's service provider; its IsConnected state decides whether a
        /// reconnect is attempted.
        /// </summary>
        public readonly BluetoothUIController _bluetoothUI;
        /// <summary>
        /// Counts failed grant attempts from the disclosure button.
        /// </summary>
        private int _permissionDeniedCount = 0;

        public WelcomePage()
        {
            InitializeComponent();
            _bluetoothUI = App.Services.GetService<BluetoothUIController>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Task.Delay(TimeSpan.FromSeconds(1));
            RequestPermissionAndNavigate();
        }

        private async void RequestPermissionAndNavigate()
        {
            // The task is started here and its Result is read below, which blocks the calling
            // thread until every permission check completes.
            var permissionsGranted = CheckAndRequestPermissions();

            // First check if the user have the All Files Access Permission
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.R)
            {
                // On SDK R and later, all-files storage access must also be granted, besides the
                // runtime permissions.
                if (permissionsGranted.Result && Android.OS.Environment.IsExternalStorageManager)
                {
                    // The reconnect is awaited before Navigate, so BasePage opens only after the
                    // attempt has finished, whether or not it connected.
                    await ConnectToLastDevice();
                    Navigate();
                }
                else
                    SetProminentDisclosure();

                return;
            }
            else
            {
                if (permissionsGranted.Result)
                {
                    await ConnectToLastDevice();
                    Navigate();
                }
                else
                    SetProminentDisclosure();
                return;
            }
        }

        async Task<bool> CheckAndRequestPermissions()
        {
            var permissions = await GetPermissionsStatusAsync();
            // Any cached or live status other than Granted, such as Denied or Unknown, fails the
            // whole check.
            if (permissions.Any(status => status != PermissionStatus.Granted))
            {
                return false;
            }

            // Location is read live here even when a cached value was used above, so a revoked
            // location permission is still caught.
            var permissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (permissionStatus != PermissionStatus.Granted)
            {
                return false;
            }

            return permissionStatus == PermissionStatus.Granted;
        }

        private async Task ConnectToLastDevice()
        {
            // Nothing happens when a device is already connected or when no address has been
            // remembered.
            if (!_bluetoothUI.IsConnected)
            {
                string lastAddress = BluetoothMemory.GetLastDeviceAddress();
                string lastName = BluetoothMemory.GetLastDeviceName();
                if (!string.IsNullOrWhiteSpace(lastAddress))
                {
                    var lastDevice = new BluetoothDeviceInfo { Address = lastAddress, Name = lastName };
                    await _bluetoothUI.ConnectToDeviceAsync(lastDevice);
                    if (_bluetoothUI.IsConnected)
                    {
                        // Reel info is loaded only after a connection has actually succeeded.
                        await BluetoothReelInfo.InitializeAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Waits two seconds without holding the calling thread, then queues the push to the main
        /// thread.
        /// </summary>
        private async void Navigate()
        {
            await Task.Delay(2000);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushAsync(new BasePage());
            });
        }

        public async Task<List<PermissionStatus>> GetPermissionsStatusAsync()
        {
            // Stored values are parsed as PermissionStatus names, and an empty value triggers a
            // live check instead. IsPermissionsGranted writes only the Bluetooth and location
            // keys.
            string blePermission = Preferences.Get("BluetoothPermission", string.Empty);
            string locPermission = Preferences.Get("LocationPermission", string.Empty);
            string mdiaPermission = Preferences.Get("MediaPermission", string.Empty);
            // Enum.Parse throws if a stored string is not a PermissionStatus name.
            var bluetoothPermission = string.IsNullOrEmpty(blePermission) ? await Permissions.CheckStatusAsync<Permissions.Bluetooth>() : Enum.Parse<PermissionStatus>(blePermission);
            var locationPermission = string.IsNullOrEmpty(locPermission) ? await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() : Enum.Parse<PermissionStatus>(locPermission);
            var mediaPermission = string.IsNullOrEmpty(mdiaPermission) ? await Permissions.CheckStatusAsync<Permissions.Media>() : Enum.Parse<PermissionStatus>(mdiaPermission);
            // Order is media, Bluetooth, location; the caller only tests whether any entry is not
            // Granted.
            return new List<PermissionStatus> { mediaPermission, bluetoothPermission, locationPermission };
        }

        void SetProminentDisclosure()
        {
            // Clears whatever the welcome layout held before adding the disclosure text and the
            // grant button.
            stlWelcome.Children.Clear();

            // Crear y configurar el Label
            var label = new Label
            {
                Text = AppResources.app_permissions,
                Margin = new Thickness(20),
                TextColor = Colors.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };

            // Crear y configurar el Button
            var button = new Button
            {
                BackgroundColor = Colors.Black,
                Text = AppResources.grant_permission,
                TextColor = Colors.White,
                Margin = new Thickness(20),
                HorizontalOptions = LayoutOptions.Center
            };
            button.Clicked += GrantPermissionsButton_Clicked;

            // Agregar controles al layout
            stlWelcome.Children.Add(label);
            stlWelcome.Children.Add(button);
        }


        public static async Task<bool> IsPermissionsGranted()
        {
            try
            {
                // Every request runs in turn, but only the Bluetooth and location results decide
                // the return value. The storage and media outcomes do not affect it.
                var statusBluetooth = await Permissions.RequestAsync<Permissions.Bluetooth>();
                var statusLocation = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                PermissionStatus statusStorageRead = await Permissions.RequestAsync<Permissions.StorageRead>();
                PermissionStatus statusStorageWrite = await Permissions.RequestAsync<Permissions.StorageWrite>();
                PermissionStatus statusMedia = await Permissions.RequestAsync<Permissions.Media>();

                if (statusBluetooth == PermissionStatus.Granted && statusLocation == PermissionStatus.Granted)
                {
                    // Caching Granted lets GetPermissionsStatusAsync skip live checks for these
                    // two on later launches.
                    Preferences.Set("BluetoothPermission", statusBluetooth.ToString());
                    Preferences.Set("LocationPermission", statusLocation.ToString());
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async void GrantPermissionsButton_Clicked(object sender,EventArgs e)
        {
            // Nos aseguramos de que 'sender' sea el botón
            Button btn = (Button)sender;
            // The button is disabled and greyed while the permission dialogs are open, so repeated
            // taps cannot start overlapping requests.
            btn.IsEnabled = false;
            btn.BackgroundColor = Colors.Gray;

            if (await IsPermissionsGranted())
            {
                await ConnectToLastDevice();
                Navigate();
            }
            else
            {
                // Restores the theme's main color and re-enables the button for another try.
                btn.BackgroundColor = (Color)Application.Current.Resources[Helper.ConstantsHelpers.MainColor];
                btn.IsEnabled = true;
                if (_permissionDeniedCount >= 2)
                {
                    Helper.ConstantsHelpers.ShowToastMessage(AppResources.permission_error);
                }
                else
                {
                    Helper.ConstantsHelpers.ShowToastMessage(AppResources.permission_error);
                }

                // Incremented after the toast, so the first two denials see counts 0 and 1 and the
                // third sees 2.
                _permissionDeniedCount++;
            }
        }
    }
}
