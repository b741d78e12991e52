using Android.Bluetooth;
using Android.Content;
using Java.Util;
using Microsoft.Maui.ApplicationModel;
using System.Buffers;
using System.Text;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace MelneLin.Services.Bluetooth;
public class BluetoothManagerModern : IBluetoothManager
{
    private BluetoothSocket? _socket;
    private Stream? _inputStream;
    private Stream? _outputStream;
    private CancellationTokenSource? _cts;
    private Task? _listeningTask;
    private const int DiscoveryTimeoutMs = 15_000;   // 15 s
    public event Action<bool>? ConnectionStatusChanged;
    public event EventHandler<byte[]>? DataReceived;

    public bool IsConnected => _socket?.IsConnected ?? false;

    public async Task<List<BluetoothDeviceInfo>> DiscoverUnpairedDevicesAsync()
    {
        // 0) permission
        if (!await EnsureBluetoothPermissionsAsync())
            return new();

        // 1) adapter sanity
        var adapter = BluetoothAdapter.DefaultAdapter
                      ?? throw new InvalidOperationException("Bluetooth not supported on this device.");
        if (!adapter.IsEnabled)
            throw new InvalidOperationException("Bluetooth is turned off.");

        // 2) If we’re already mid-discovery, stop the old one first
        if (adapter.IsDiscovering)
        {
            Android.Util.Log.Debug("BT", "Cancelling existing discovery…");
            adapter.CancelDiscovery();
        }

        // 3) shared state
        var found = new List<BluetoothDeviceInfo>();
        var tcs = new TaskCompletionSource<List<BluetoothDeviceInfo>>();

        // 4) safety timer
        var cts = new CancellationTokenSource(DiscoveryTimeoutMs);
        // The timeout resolves with whatever was found so far, and TrySetResult lets it race the
        // DISCOVERY_FINISHED broadcast without throwing when the receiver has already completed
        // the task.
        cts.Token.Register(() =>
        {
            Android.Util.Log.Debug("BT", "Discovery timed out.");
            tcs.TrySetResult(found);
        });

        // 5) receiver
        var receiver = new DiscoveryReceiver(found, tcs, adapter.BondedDevices);

        var ctx = Android.App.Application.Context;
        // One receiver instance is registered for both actions and is unregistered once, after the
        // task completes or after StartDiscovery fails.
        ctx.RegisterReceiver(receiver, new IntentFilter(BluetoothDevice.ActionFound));
        ctx.RegisterReceiver(receiver, new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished));

        // 6) kick off fresh discovery
        bool ok = adapter.StartDiscovery();
        Android.Util.Log.Debug("BT", $"StartDiscovery returned {ok}");

        // If StartDiscovery fails, no broadcast will ever arrive, so the receiver is removed right
        // away and the empty list is returned without waiting for the timer.
        if (!ok)
        {
            ctx.UnregisterReceiver(receiver);
            return found;
        }

        // 7) await either timeout + push or DISCOVERY_FINISHED
        var result = await tcs.Task;

        try { ctx.UnregisterReceiver(receiver); }
        catch (Exception ex) { Android.Util.Log.Warn("BT", "UnregisterReceiver failed: " + ex.Message); }

        return result;
    }

    public async Task<bool> PairDeviceAsync(string address)
    {
        // Runtime perm (BLUETOOTH_CONNECT on SDK 31+, LOCATION before)
        if (!await EnsureBluetoothPermissionsAsync())
            return false;

        // Grab adapter
        var adapter = ((BluetoothManager)(Android.App.Application.Context.GetSystemService(Context.BluetoothService)))?.Adapter;
        if (adapter is null) return false;

        // Remote handle
        var device = adapter.GetRemoteDevice(address);
        if (device is null) return false;

        // Already bonded?
        if (device.BondState == Bond.Bonded)
            return true;                        // shortcut

        // Prepare the awaiter
        var tcs = new TaskCompletionSource<bool>();

        // Broadcast receiver for bond-state changes
        var bondReceiver = new BondingReceiver(device, tcs);

        var ctx = Android.App.Application.Context;
        ctx.RegisterReceiver(
            bondReceiver,
            new IntentFilter(BluetoothDevice.ActionBondStateChanged));

        // Ask Android (sends the system UI)
        if (!device.CreateBond())
        {
            ctx.UnregisterReceiver(bondReceiver);
            return false;
        }

        // Wait for the bonding result
        var result = await tcs.Task;

        ctx.UnregisterReceiver(bondReceiver);
        return result;
    }

    public async Task<List<BluetoothDeviceInfo>> GetPairedDevicesAsync()
    {
        // 0. Runtime permission (BLUETOOTH_CONNECT on Android 12+)
        var granted = await EnsureBluetoothPermissionsAsync();
        if (!granted) 
        {
            Console.WriteLine("Bluetooth permission denied.");
            return new(); 
        }

        var manager = (BluetoothManager)
                      (Android.App.Application.Context
                       .GetSystemService(Context.BluetoothService));
        var adapter = manager?.Adapter;

        var list = new List<BluetoothDeviceInfo>();

        if (adapter?.BondedDevices is not null)
        {
            foreach (var device in adapter.BondedDevices)
            {
                list.Add(new BluetoothDeviceInfo
                {
                    Name = device.Name ?? "Unnamed",
                    Address = device.Address ?? string.Empty
                });
            }
        }

        return list;
    }

    public async Task<bool> ConnectToDeviceAsync(string address)
    {

        //  Runtime permission (Android 12+) 
        if (!await EnsureBluetoothPermissionsAsync())
        {
            Console.WriteLine("Bluetooth permission denied.");
            return false;
        }


        //  Get the device
        var adapter = ((BluetoothManager)(Android.App.Application.Context.GetSystemService(Context.BluetoothService)))?.Adapter;
        if (adapter is null)
            return false;

        // Discovery is cancelled before connecting because an active scan slows down or disrupts
        // RFCOMM connects.
        if (adapter.IsDiscovering)
            adapter.CancelDiscovery();

        // Only bonded devices can be connected, so an address that is not paired returns false
        // even when it is in range.
        var device = adapter.BondedDevices?
                    .FirstOrDefault(d => d.Address == address);
        if (device is null)
            return false;
                     

        //  Connect on SPP 
        try
        {
            // 00001101-0000-1000-8000-00805F9B34FB is the standard Serial Port Profile service
            // UUID on the Bluetooth base UUID; the remote device must advertise this record or
            // ConnectAsync throws and the method returns false.
            var sppUuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB")!;

            //  ─── Bluetooth Classic ────────────────────────────────
            _socket = device.CreateInsecureRfcommSocketToServiceRecord(sppUuid);
            await _socket.ConnectAsync();

            _inputStream = _socket.InputStream;
            _outputStream = _socket.OutputStream;

            ConnectionStatusChanged?.Invoke(true);
            StartListening();
            StartMonitoringConnectionStatus();
                

            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Modern] Connection failed: " + ex.Message);
            return false;
        }
    }

    private void StartMonitoringConnectionStatus()
    {

        // This polls every 5 s; wasConnected starts true, so the first change it reports is a
        // drop, and the loop ends after any disconnect or once the socket is cleared.
        Task.Run(async () =>
        {
            bool wasConnected = true;

            try
            {
                while (true)
                {
                    await Task.Delay(5000);

                    // A null socket means DisconnectAsync ran, so false is raised again here and
                    // polling stops.
                    if (_socket == null)
                    {
                        ConnectionStatusChanged?.Invoke(false);
                        break;
                    }

                    bool isConnected = _socket.IsConnected;

                    if (wasConnected != isConnected)
                    {
                        wasConnected = isConnected;
                        ConnectionStatusChanged?.Invoke(isConnected);
                    }

                    if (!isConnected)
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[BluetoothMonitor]  Exception: {ex}");
                ConnectionStatusChanged?.Invoke(false);
            }
        });
    }

    public async Task<bool> SendAsync(string data)
    {
        if (_outputStream == null || !IsConnected)
            return false;

        try
        {
            // Text is encoded as ASCII, so any non-ASCII character is sent as '?'.
            var bytes = Encoding.ASCII.GetBytes(data);
            await _outputStream.WriteAsync(bytes, 0, bytes.Length);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Modern] Send failed: " + ex.Message);
            return false;
        }
    }

    public async Task DisconnectAsync()
    {
        try
        {
            // The listen loop is cancelled before the streams close, so it leaves through
            // cancellation rather than reporting an I/O error on a closed stream.
            _cts?.Cancel();
            _cts = null;

            _inputStream?.Close();
            _outputStream?.Flush();
            _outputStream?.Close();

            _socket?.Close();

            _inputStream?.Dispose();
            _outputStream?.Dispose();

            _socket = null;
            _inputStream = null;
            _outputStream = null;

            // The status is raised twice on purpose, once now and once after 200 ms, so a
            // subscriber still gets false after any late true from the monitor or listener tasks.
            ConnectionStatusChanged?.Invoke(false);
            await Task.Delay(200);
            ConnectionStatusChanged?.Invoke(false);
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Disconnect] Error: " + ex.Message);
        }
    }

    public async Task DiscardInitialReadAsync(CancellationToken token)
    {
        if (_inputStream == null)
            return;

        var buffer = new byte[1024];

        try
        {
            // The wait lets pending bytes arrive; then at most one read of up to 1024 bytes is
            // thrown away, and a read that takes longer than 250 ms is cancelled.
            await Task.Delay(200, token);  // small buffer wait

            if (_inputStream.CanRead)
            {
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
                cts.CancelAfter(250);  // only try to read for 250ms max
                int bytesRead = await _inputStream.ReadAsync(buffer, 0, buffer.Length, cts.Token);
                Console.WriteLine($"[Bluetooth] Discarded {bytesRead} bytes.");
            }
        }
        catch (OperationCanceledException)
        {
            // read timed out, safe to ignore
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Bluetooth] Error discarding: " + ex.Message);
        }
    }

    public void StopListening()
    {
        if (_cts != null && !_cts.IsCancellationRequested)
        {
            _cts.Cancel();
            _cts = null; // Clean up
        }

        Console.WriteLine("[Bluetooth] Listening stopped.");
    }

    /// <summary>
    /// Starts continuous listening for incoming Bluetooth data.
    /// </summary>
    public void StartListening()
    {
        // This returns early only while a listen task is still running under a live token;
        // otherwise any old source is cancelled and disposed before a new one replaces it, so at
        // most one loop reads the stream.
        if (_listeningTask != null && !_listeningTask.IsCompleted && _cts?.IsCancellationRequested == false)
            return; // already listening

        // Cancel old task if somehow stuck
        _cts?.Cancel();
        _cts?.Dispose();

        _cts = new CancellationTokenSource();
        _listeningTask = ListenLoopAsync(_cts.Token);
    }

    private async Task ListenLoopAsync(CancellationToken token)
    {
        var buffer = ArrayPool<byte>.Shared.Rent(1024);

        try
        {
            // The loop ends on cancellation, on a dropped socket or on a null stream, and the
            // finally block then always raises ConnectionStatusChanged(false), so a normal
            // StopListening also reports a disconnect.
            while (!token.IsCancellationRequested && (_socket?.IsConnected ?? false))
            {
                if (_inputStream == null)
                    break;

                // The buffer comes from ArrayPool and may be longer than 1024, so only the first
                // bytesRead bytes are copied out; subscribers get a fresh array they can keep
                // after the buffer is returned.
                int bytesRead = await _inputStream.ReadAsync(buffer, 0, buffer.Length, token);
                if (bytesRead > 0)
                {
                    var received = new byte[bytesRead];
                    Array.Copy(buffer, received, bytesRead);
                    DataReceived?.Invoke(this, received);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // graceful cancel
        }
        catch (IOException)
        {
            Console.WriteLine("[Bluetooth] Disconnected.");
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Bluetooth] Listening error: " + ex.Message);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
            ConnectionStatusChanged?.Invoke(false);
        }
    }

    public async Task StopListeningAsync()
    {
        // A local copy is kept so that Cancel and Dispose act on the same source even if
        // StartListening swaps _cts during the await.
        var cts = _cts;          // local snapshot
        if (cts is null)
            return;

        cts.Cancel();
        // The await lets the loop's finally block return the pooled buffer before the token source
        // is disposed.
        await (_listeningTask ?? Task.CompletedTask);
        cts.Dispose();

        _cts = null;
        _listeningTask = null;

        Console.WriteLine("[Bluetooth] Listening stopped.");
    }

    public async Task<bool> EnsureBluetoothPermissionsAsync()
    {
        // On API 31 and later the runtime Bluetooth permissions are needed; older versions require
        // location for discovery results instead.
        if (OperatingSystem.IsAndroidVersionAtLeast(31))
        {
            PermissionStatus status = await CheckStatusAsync<BluetoothPermissions>();

            if (status != PermissionStatus.Granted)
                status = await RequestAsync<BluetoothPermissions>();

            return status == PermissionStatus.Granted;
        }
        else // older Android versions need location
        {
            PermissionStatus status = await CheckStatusAsync<LocationWhenInUse>();

            if (status != PermissionStatus.Granted)
                status = await RequestAsync<LocationWhenInUse>();

            return status == PermissionStatus.Granted;
        }
    }
}
public class BluetoothPermissions : Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission
{
#if ANDROID
    /// <summary>
    /// Scan and fine location are asked for together with connect so that a single prompt covers
    /// both discovery and connecting.
    /// </summary>
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
        new[]
        {
            ("android.permission.BLUETOOTH_CONNECT",  true),   // API 31+
            ("android.permission.BLUETOOTH_SCAN",     true),
            ("android.permission.ACCESS_FINE_LOCATION", true)
        };
#endif
}
