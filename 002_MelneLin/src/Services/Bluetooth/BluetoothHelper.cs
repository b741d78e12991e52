/*
 * Reports on and turns on the device's default Bluetooth adapter. Up to SDK level S it enables the
 * adapter directly. On newer levels it shows the system enable dialog from the current activity
 * instead.
 */
using Android.Bluetooth;
using Android.Content;
using Android.OS;

namespace MelneLin.Services.Bluetooth
{
    [System.Runtime.Versioning.SupportedOSPlatform("android")]
    public static class BluetoothHelper
    {
        /// <summary>
        /// Request code sent with the enable dialog, so the activity result can be matched to this
        /// request.
        /// </summary>
        public const int RequestEnableBluetooth = 1001;
        public static bool IsBluetoothOn()
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            return adapter != null && adapter.IsEnabled;
        }

        public static bool TurnOnBluetooth()
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null) return false;

            if (adapter.IsEnabled) return true;

            if (Build.VERSION.SdkInt <= BuildVersionCodes.S)
            {
                return adapter.Enable();
            }

            PromptEnableBluetooth();
            // False here means the adapter is not on yet. The dialog may have been shown, and the
            // user's answer arrives later through the activity result.
            return false;
        }

        public static void PromptEnableBluetooth()
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter != null && !adapter.IsEnabled)
            {
                var intent = new Intent(BluetoothAdapter.ActionRequestEnable);
                Platform.CurrentActivity?.StartActivityForResult(intent, RequestEnableBluetooth);
            }
        }
    }
}
