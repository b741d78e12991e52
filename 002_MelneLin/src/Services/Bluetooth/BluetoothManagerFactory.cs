/*
 * Picks the legacy Bluetooth manager below SDK level S and the modern one from S upward.
 */
using Android.OS;

namespace MelneLin.Services.Bluetooth
{
    public static class BluetoothManagerFactory
    {
        public static IBluetoothManager Create()
        {
            return Build.VERSION.SdkInt < BuildVersionCodes.S
                ? new BluetoothManagerLegacy()
                : new BluetoothManagerModern();
        }
    }
}
