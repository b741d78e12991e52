/*
 * Collects devices reported during an Android Bluetooth discovery scan into the list passed in,
 * and completes a task with that same list when discovery finishes. A found device is skipped if
 * it is missing, already bonded or already listed, matched by address. The result therefore holds
 * only unpaired devices, each once.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Util;
using Java.Lang;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelneLin.Services.Bluetooth
{
    internal class DiscoveryReceiver : BroadcastReceiver
    {
        private readonly List<BluetoothDeviceInfo> _list;
        private readonly TaskCompletionSource<List<BluetoothDeviceInfo>> _tcs;
        private readonly ICollection<BluetoothDevice> _bonded;

        public DiscoveryReceiver(
            List<BluetoothDeviceInfo> list,
            TaskCompletionSource<List<BluetoothDeviceInfo>> tcs,
            ICollection<BluetoothDevice> bonded)
        {
            _list = list;
            _tcs = tcs;
            _bonded = bonded;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            switch (intent?.Action)
            {
                case BluetoothDevice.ActionFound:
                    Log.Debug("BT", "Receiver got: " + intent.Action);

                    var dev = intent.GetParcelableExtra(BluetoothDevice.ExtraDevice)
                              as BluetoothDevice;

                    Log.Debug("BT", $"  Found: {dev?.Name} [{dev?.Address}], bonded={dev?.BondState}");

                    // Example: a device seen twice during one scan is added the first time and
                    // dropped the second time, because its address is already listed.
                    if (dev == null ||
                        _bonded.Any(b => b.Address == dev.Address) ||
                        _list.Any(f => f.Address == dev.Address))
                        return;

                    _list.Add(new BluetoothDeviceInfo
                    {
                        Name = dev.Name ?? "Unnamed",
                        Address = dev.Address ?? string.Empty
                    });
                    break;

                case BluetoothAdapter.ActionDiscoveryFinished:
                    Log.Debug("BT", "  Discovery Finished");
                    _tcs.TrySetResult(_list);
                    break;
            }
        }
    }
}
