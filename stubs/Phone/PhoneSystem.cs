// Stand-in for the Android system services behind Context: the broadcast registry (dynamic
// receivers, delivery on the UI thread), the sticky battery broadcast, activities started by intent
// (Bluetooth enable request, all-files-access settings), and the Bluetooth devices in range.
using Android.Bluetooth;
using Android.Content;
using Android.OS;

namespace StandIn
{
    internal static class PhoneSystem
    {
        static readonly object s_lock = new();
        static readonly List<(Context context, BroadcastReceiver receiver, string action)> s_receivers = new();
        static BluetoothAdapter? s_adapter;
        static BluetoothManager? s_manager;

        public static BluetoothAdapter Adapter { get { lock (s_lock) return s_adapter ??= NewAdapter(); } }
        public static BluetoothManager BluetoothManager { get { lock (s_lock) return s_manager ??= new BluetoothManager(s_adapter ??= NewAdapter()); } }

        static BluetoothAdapter NewAdapter() => new(!PhoneSettings.BluetoothOff,
        [
            new BluetoothDevice(Phone.BondedAddress, Phone.BondedName, Bond.Bonded, reachable: true),
            new BluetoothDevice(Phone.UnbondedAddress, Phone.UnbondedName, Bond.None, reachable: true),
        ]);

        /// <summary>Back to the state the phone was switched on in: devices as first found, no receivers.</summary>
        public static void Reset()
        {
            lock (s_lock) { s_adapter = null; s_manager = null; s_receivers.Clear(); }
        }

        public static void Register(Context context, BroadcastReceiver receiver, string action)
        {
            lock (s_lock) s_receivers.Add((context, receiver, action));
        }

        public static void Unregister(BroadcastReceiver receiver)
        {
            lock (s_lock)
                if (s_receivers.RemoveAll(r => r.receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
        }

        public static void UnregisterAll() { lock (s_lock) s_receivers.Clear(); }

        /// <summary>Sends a broadcast: each receiver registered for its action gets it on the UI thread.</summary>
        public static void Broadcast(Intent intent)
        {
            List<(Context context, BroadcastReceiver receiver, string action)> targets;
            lock (s_lock) targets = s_receivers.Where(r => r.action == intent.Action).ToList();
            foreach (var (context, receiver, action) in targets)
                UiThread.Post(() =>
                {
                    bool stillRegistered;
                    lock (s_lock) stillRegistered = s_receivers.Contains((context, receiver, action));
                    if (stillRegistered) receiver.OnReceive(context, intent);
                });
        }

        /// <summary>The last sticky broadcast of that action: the battery state.</summary>
        public static Intent? StickyIntent(string action)
        {
            if (action != Intent.ActionBatteryChanged) return null;
            var battery = new Intent(Intent.ActionBatteryChanged);
            battery.PutExtra(BatteryManager.ExtraLevel, PhoneSettings.BatteryLevel);
            battery.PutExtra(BatteryManager.ExtraScale, 100);
            return battery;
        }

        /// <summary>Starts the activity an intent names, as the phone's user goes through it; true when the user agreed.</summary>
        public static bool StartActivity(Intent intent)
        {
            switch (intent.Action)
            {
                case BluetoothAdapter.ActionRequestEnable:
                    bool allow = Phone.AnswerAlert("Bluetooth", "An app wants to turn on Bluetooth", "Allow", "Deny");
                    PhoneLog.Add("dialog", $"Bluetooth | An app wants to turn on Bluetooth | [Allow] [Deny] -> {(allow ? "Allow" : "Deny")}");
                    return allow && Adapter.Enable();
                case Android.Provider.Settings.ActionManageAllFilesAccessPermission:
                    PhoneLog.Add("activity", "settings: all files access (already allowed)");
                    return true;
                default:
                    PhoneLog.Add("activity", "no activity handles " + intent.Action);
                    return false;
            }
        }
    }
}
