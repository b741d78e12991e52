/*
 * Listens for Android bond-state broadcasts and completes a task once one device's pairing ends.
 * The result is true when the device becomes bonded and false when it returns to not bonded.
 * Broadcasts for other devices and intermediate states such as bonding are ignored.
 */
using Android.Bluetooth;
using Android.Content;
using Java.Lang;
using System.Threading.Tasks;

namespace MelneLin.Services.Bluetooth
{
    internal class BondingReceiver : BroadcastReceiver
    {
        private readonly BluetoothDevice _target;
        private readonly TaskCompletionSource<bool> _tcs;

        public BondingReceiver(BluetoothDevice target, TaskCompletionSource<bool> tcs)
        {
            _target = target;
            _tcs = tcs;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent?.Action != BluetoothDevice.ActionBondStateChanged)
                return;

            BluetoothDevice dev = null;

            // Android 13 and later use the typed extra overload. Older versions need the untyped
            // one, whose deprecation warning is suppressed.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu)
            {
                dev = intent.GetParcelableExtra(
                    BluetoothDevice.ExtraDevice,
                    Class.FromType(typeof(BluetoothDevice))
                ) as BluetoothDevice;
            }
            else
            {
#pragma warning disable CA1422
                dev = intent.GetParcelableExtra(BluetoothDevice.ExtraDevice)
                      as BluetoothDevice;
#pragma warning restore CA1422
            }

            if (dev == null || dev.Address != _target.Address)
                return;

            // A missing extra yields -1, which matches neither branch. TrySetResult makes any
            // broadcasts after completion harmless.
            int bondState = intent.GetIntExtra(BluetoothDevice.ExtraBondState, -1);
            if (bondState == (int)Bond.Bonded)
            {
                _tcs.TrySetResult(true);
            }
            else if (bondState == (int)Bond.None)
            {
                _tcs.TrySetResult(false);
            }
        }
    }
}
