// Stand-in for Android's Android.Bluetooth API as MelneLin calls it: the phone's adapter (on/off,
// discovery broadcasting ActionFound then ActionDiscoveryFinished, bonded devices, bonding through
// the bond-state broadcast), devices, and insecure RFCOMM sockets whose streams reach the simulated
// reel and probe (Reel.cs). The devices in range are set up in PhoneSystem.cs.
using Android.Content;
using Android.OS;
using StandIn;

namespace Android.Bluetooth
{
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }

    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager(BluetoothAdapter adapter) => Adapter = adapter;
        public BluetoothAdapter? Adapter { get; }
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";

        static readonly TimeSpan DiscoveryStep = TimeSpan.FromMilliseconds(400);
        readonly List<BluetoothDevice> _inRange;
        readonly object _lock = new();
        CancellationTokenSource? _discovery;

        internal BluetoothAdapter(bool enabled, IEnumerable<BluetoothDevice> inRange)
        {
            IsEnabled = enabled;
            _inRange = inRange.ToList();
        }

        public static BluetoothAdapter? DefaultAdapter => PhoneSystem.Adapter;

        public bool IsEnabled { get; private set; }
        public bool IsDiscovering { get { lock (_lock) return _discovery is not null; } }

        public ICollection<BluetoothDevice> BondedDevices =>
            IsEnabled ? _inRange.Where(d => d.BondState == Bond.Bonded).ToList() : new List<BluetoothDevice>();

        /// <summary>
        /// Turns the adapter on at once and broadcasts no state change. On Android, enable() works
        /// asynchronously and reports through ACTION_STATE_CHANGED, and from Android 13 it returns
        /// false for ordinary apps. This stub ignores PhoneSettings.SdkLevel here.
        /// </summary>
        public bool Enable()
        {
            if (!IsEnabled) PhoneLog.Add("bluetooth", "adapter turned on");
            IsEnabled = true;
            return true;
        }

        /// <summary>A remote device by address: one in range, or one that is nowhere (it never answers).</summary>
        public BluetoothDevice? GetRemoteDevice(string? address)
        {
            // Only the length is checked, so any 17-character string passes, lowercase included.
            // Android's address check requires six uppercase hex pairs separated by colons and
            // throws on anything else.
            if (address is null || address.Length != 17) throw new ArgumentException($"{address} is not a valid Bluetooth address");
            return _inRange.FirstOrDefault(d => string.Equals(d.Address, address, StringComparison.OrdinalIgnoreCase))
                   ?? new BluetoothDevice(address.ToUpperInvariant(), null, Bond.None, reachable: false);
        }

        /// <summary>
        /// Scans: each device in range is broadcast with ActionFound, then ActionDiscoveryFinished.
        /// False when Bluetooth is off or, before Android 12, the app lacks the location permission.
        /// </summary>
        public bool StartDiscovery()
        {
            // Android broadcasts ACTION_DISCOVERY_STARTED when a scan begins, but this stub does
            // not. Here the scan lasts 400 ms per device in range plus a final 400 ms, rather than
            // Android's inquiry of about twelve seconds.
            if (!IsEnabled || (PhoneSettings.SdkLevel < 31 && PhoneSettings.RefusePermissions)) return false;
            var cts = new CancellationTokenSource();
            lock (_lock) { _discovery?.Cancel(); _discovery = cts; }
            _ = Task.Run(async () =>
            {
                try
                {
                    foreach (var device in _inRange)
                    {
                        await Task.Delay(DiscoveryStep, cts.Token);
                        var found = new Intent(BluetoothDevice.ActionFound);
                        found.PutExtra(BluetoothDevice.ExtraDevice, device);
                        PhoneSystem.Broadcast(found);
                    }
                    await Task.Delay(DiscoveryStep, cts.Token);
                }
                catch (OperationCanceledException) { }
                lock (_lock) if (_discovery == cts) _discovery = null;
                PhoneSystem.Broadcast(new Intent(ActionDiscoveryFinished));
            });
            return true;
        }

        public bool CancelDiscovery()
        {
            if (!IsEnabled) return false;
            lock (_lock) { _discovery?.Cancel(); _discovery = null; }
            return true;
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
        public const string ExtraPreviousBondState = "android.bluetooth.device.extra.PREVIOUS_BOND_STATE";

        /// <summary>The Serial Port Profile service the reel offers.</summary>
        internal static readonly Java.Util.UUID Spp = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB")!;

        internal BluetoothDevice(string address, string? name, Bond bond, bool reachable)
        {
            Address = address;
            Name = name;
            BondState = bond;
            Reachable = reachable;
        }

        internal bool Reachable { get; }
        public string? Name { get; }
        public string? Address { get; }
        public Bond BondState { get; private set; }

        /// <summary>The services found on the device; known once it is bonded.</summary>
        public ParcelUuid[]? GetUuids() => BondState == Bond.Bonded && Reachable ? [new ParcelUuid(Spp)] : null;

        /// <summary>Starts bonding; the result arrives as bond-state broadcasts (Bonding, then Bonded or None).</summary>
        public bool CreateBond()
        {
            if (PhoneSystem.Adapter?.IsEnabled != true || BondState != Bond.None) return false;
            SetBond(Bond.Bonding);
            _ = Task.Run(async () =>
            {
                await Task.Delay(500);
                SetBond(Reachable ? Bond.Bonded : Bond.None);
            });
            return true;
        }

        void SetBond(Bond state)
        {
            var previous = BondState;
            BondState = state;
            PhoneLog.Add("bluetooth", $"{Name ?? Address} bond state {state}");
            var intent = new Intent(ActionBondStateChanged);
            intent.PutExtra(ExtraDevice, this);
            intent.PutExtra(ExtraBondState, (int)state);
            intent.PutExtra(ExtraPreviousBondState, (int)previous);
            PhoneSystem.Broadcast(intent);
        }

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new(this, uuid);

        public override string ToString() => Address ?? "";
    }

    /// <summary>An RFCOMM socket; connected, its streams carry bytes to and from the reel.</summary>
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice _device;
        readonly Java.Util.UUID _uuid;
        readonly ReelLink _link = new();
        bool _closed;

        internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID uuid)
        {
            _device = device;
            _uuid = uuid;
        }

        public bool IsConnected => _link.IsOpen;
        public Stream InputStream => _link.Input;
        public Stream OutputStream => _link.Output;

        public async Task ConnectAsync()
        {
            await Task.Delay(300);
            if (_closed) throw new IOException("socket closed");
            if (PhoneSystem.Adapter?.IsEnabled != true || PhoneSettings.ConnectionFails || !_device.Reachable || !_uuid.Equals(BluetoothDevice.Spp))
            {
                PhoneLog.Add("bluetooth", $"connection to {_device.Name ?? _device.Address} failed");
                throw new IOException("read failed, socket might closed or timeout, read ret: -1");
            }
            _link.Open(_device.Name ?? _device.Address ?? "");
            PhoneLog.Add("bluetooth", $"connected to {_device.Name} ({_device.Address})");
        }

        public void Close()
        {
            if (_closed) return;
            _closed = true;
            _link.Close();
        }

        protected override void Dispose(bool disposing) => Close();
    }
}
