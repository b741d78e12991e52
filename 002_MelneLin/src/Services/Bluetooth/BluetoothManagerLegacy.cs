/*
 * Wraps Android classic Bluetooth for the app: permission checks, scanning for unpaired devices,
 * pairing, listing bonded devices, and an RFCOMM socket used for ASCII sends and background
 * receives. Scanning and pairing turn Android broadcast receivers into awaitable tasks through a
 * TaskCompletionSource: the receiver is registered before the operation starts and unregistered
 * after it ends. ConnectToDeviceAsync fills the shared socket and stream fields, then starts a
 * read loop and a 5-second monitor that both read those fields; DisconnectAsync cancels the loop
 * and clears them. One disconnect may raise ConnectionStatusChanged(false) from several of these
 * paths.
 */
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Java.Util;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelneLin.Services.Bluetooth;

public class BluetoothManagerLegacy : IBluetoothManager
{

    private BluetoothAdapter _adapter;
    private BluetoothSocket _socket;
    private Stream _inputStream, _outputStream;
    private CancellationTokenSource _cts;
    public event Action<bool> ConnectionStatusChanged;
    public event EventHandler<byte[]> DataReceived;
    /// <summary>
    /// False when no socket exists yet, or after DisconnectAsync has set the socket to null.
    /// </summary>
    public bool IsConnected => _socket?.IsConnected ?? false;
    public BluetoothManagerLegacy()
    {
        // Throws in the constructor on devices with no adapter, so the other methods can use
        // _adapter without a null check.
        _adapter = BluetoothAdapter.DefaultAdapter
                   ?? throw new Exception("Bluetooth not supported");
    }
    public async Task<List<BluetoothDeviceInfo>> DiscoverUnpairedDevicesAsync()
    {
        if (!await EnsureBluetoothPermissionsAsync())
        {
            return new List<BluetoothDeviceInfo>();
        }

        // Scanning takes its adapter from the system BluetoothManager service, not from the
        // _adapter field.
        BluetoothManager manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Context.BluetoothService);
        BluetoothAdapter adapter = manager.Adapter;

        // Cancels a scan that is still running so that this call starts a new one.
        if (adapter?.IsDiscovering == true)
        {
            adapter.CancelDiscovery();
        }

        List<BluetoothDeviceInfo> list = new List<BluetoothDeviceInfo>();
        var tcs = new TaskCompletionSource<List<BluetoothDeviceInfo>>();

        // The receiver holds the result list, the completion source and the current bonded set.
        // Only the receiver can complete tcs, so the await below waits on it.
        var receiver = new DiscoveryReceiver(list, tcs, adapter.BondedDevices);
        Android.Content.Context context = Android.App.Application.Context;

        // The same receiver instance is registered for both filters, so a single
        // UnregisterReceiver call removes both registrations.
        context.RegisterReceiver(receiver, new IntentFilter(BluetoothDevice.ActionFound));
        context.RegisterReceiver(receiver, new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished));

        // If StartDiscovery fails, no broadcast will ever arrive, so the receiver is removed right
        // away and the empty list is returned.
        if (!adapter.StartDiscovery())
        {
            context.UnregisterReceiver(receiver);
            return list;
        }

        // Resumes only after the receiver completes tcs. No timeout is applied here.
        var result = await tcs.Task;

        context.UnregisterReceiver(receiver); //  Clean up

        return result;
    }



    public async Task<bool> PairDeviceAsync(string address)
    {
        if (!await EnsureBluetoothPermissionsAsync()) return false;

        var adapter = (Android.App.Application.Context.GetSystemService(Android.Content.Context.BluetoothService) as Android.Bluetooth.BluetoothManager)?.Adapter;
        var device = adapter?.GetRemoteDevice(address);
        if (device == null) return false;

        // A device that is already bonded returns true at once, without registering a receiver.
        if (device.BondState == Bond.Bonded) return true;

        var tcs = new TaskCompletionSource<bool>();
        var receiver = new BondingReceiver(device, tcs);
        var context = Android.App.Application.Context;

        // The receiver is registered before CreateBond so that an early bond-state broadcast is
        // not missed.
        context.RegisterReceiver(receiver, new IntentFilter(BluetoothDevice.ActionBondStateChanged));

        // When CreateBond returns false, bonding never started and no broadcast will come, so the
        // receiver is removed straight away.
        if (!device.CreateBond())
        {
            context.UnregisterReceiver(receiver);
            return false;
        }

        var result = await tcs.Task;
        context.UnregisterReceiver(receiver);

        return result;
    }

    public async Task<List<BluetoothDeviceInfo>> GetPairedDevicesAsync()
    {

        bool ok = await EnsureBluetoothPermissionsAsync();

        if (!ok)
        {
            Console.WriteLine("Bluetooth permission denied.");
            return new List<BluetoothDeviceInfo>();
        }

        // Lists the bonded devices of the adapter taken in the constructor. A null device name
        // becomes "Unknown".
        return _adapter.BondedDevices
            .Select(device => new BluetoothDeviceInfo
            {
                Name = device.Name ?? "Unknown",
                Address = device.Address
            })
            .ToList();
    }
    public void StopListening()
    {
        // Cancels only a source that is still live. A second call finds _cts null and only logs.
        if (_cts != null && !_cts.IsCancellationRequested)
        {
            _cts.Cancel();
            _cts = null;
        }

        Console.WriteLine("[Bluetooth] Listening stopped.");
    }

    public async Task<bool> ConnectToDeviceAsync(string address)
    {
        try
        {
            bool ok = await EnsureBluetoothPermissionsAsync();

            if (!ok)
            {
                Console.WriteLine("Bluetooth permission denied.");
                return false;
            }

            var device = _adapter.GetRemoteDevice(address);
            if (device == null) return false;

            var uuids = device.GetUuids();
            // Uses the first UUID the device reports. If the device reports none, a random UUID is
            // used instead.
            var uuid = uuids?.FirstOrDefault()?.Uuid ?? UUID.RandomUUID(); // Fallback to dummy UUID

            // The socket goes into the shared field before it connects, so IsConnected reads it as
            // false while ConnectAsync runs.
            _socket = device.CreateInsecureRfcommSocketToServiceRecord(uuid);
            if (_socket == null)
            {
                Console.WriteLine("[Legacy] Failed to create socket.");
                return false;
            }

            // A failed connect throws and is handled by the catch below, which returns false.
            // _socket stays set to the unconnected socket.
            await _socket.ConnectAsync();

            _inputStream = _socket.InputStream;
            _outputStream = _socket.OutputStream;

            ConnectionStatusChanged?.Invoke(true);

            // The read loop starts before the monitor. Both background tasks depend on the fields
            // assigned above.
            StartListening();

            StartMonitoringConnectionStatus();

            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Legacy] Connection failed: " + ex.Message);
            return false;
        }
    }

    public async Task<bool> SendAsync(string data)
    {
        // Refuses to send when there is no stream or the socket is not connected. For example,
        // after DisconnectAsync sets _outputStream to null, this returns false without writing
        // anything.
        if (_outputStream == null || !IsConnected) return false;

        try
        {
            // ASCII encoding replaces any character outside 0–127 with '?', so the bytes sent
            // match the input only for ASCII text.
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
            await _outputStream.WriteAsync(buffer, 0, buffer.Length);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Legacy] Send failed: " + ex.Message);
            return false;
        }
    }

    public async Task DisconnectAsync()
    {
        try
        {
            // 1. Cancel listening
            _cts?.Cancel();
            _cts = null;

            // 2. Explicitly close streams and socket
            _inputStream?.Close();
            // Flushes before closing so that bytes still in the buffer are written first.
            _outputStream?.Flush();
            _outputStream?.Close();
            _socket?.Close();

            // 3. Dispose resources
            _inputStream?.Dispose();
            _outputStream?.Dispose();

            // With these fields null, IsConnected is false and SendAsync refuses to send. On its
            // next tick the monitor sees the null socket, raises false and stops.
            _socket = null;
            _inputStream = null;
            _outputStream = null;

            // 4. Allow OS to gracefully recognize closed socket
            await Task.Delay(200); // <-- small delay before notifying

            // 5. Notify app of disconnection
            ConnectionStatusChanged?.Invoke(false);
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Disconnect] Error: " + ex.Message);
        }
    }


    public async Task DiscardInitialReadAsync(CancellationToken token)
    {
        // Does nothing when no connection stream exists.
        if (_inputStream == null) return;

        var buffer = new byte[1024];
        try
        {
            // Waits 200 ms, then makes a single read capped at 250 ms by a linked token. At most
            // 1024 bytes are discarded; any bytes beyond that stay in the stream. A cancel from
            // either token is ignored.
            await Task.Delay(200, token);
            if (_inputStream.CanRead)
            {
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
                cts.CancelAfter(250);
                var bytesRead = await _inputStream.ReadAsync(buffer, 0, buffer.Length, cts.Token);
                Console.WriteLine($"[Bluetooth] Discarded {bytesRead} bytes.");
            }
        }
        catch (OperationCanceledException)
        {
            // Ignore
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Bluetooth] Error discarding: " + ex.Message);
        }
    }


    public void StartListening()
    {
        // Creates a new source on every call. The loop below reads its token from this field.
        _cts = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            byte[] buffer = new byte[1024];
            try
            {
                // The loop ends when listening is cancelled, the socket drops or becomes null, or
                // the input stream becomes null. Every exit path, including both catches, raises
                // ConnectionStatusChanged(false).
                while (!_cts.IsCancellationRequested && (_socket?.IsConnected ?? false))
                {
                    if (_inputStream == null)
                    {
                        break;
                    }

                    int bytesRead = await _inputStream.ReadAsync(buffer, 0, buffer.Length, _cts.Token);
                    if (bytesRead > 0)
                    {
                        // Copies only the bytes that were read, because the next read reuses the
                        // 1024-byte buffer. For example, a 12-byte read produces a 12-byte array.
                        var cleanData = new byte[bytesRead];
                        System.Array.Copy(buffer, cleanData, bytesRead);
                        DataReceived?.Invoke(this, cleanData);
                    }
                }

                ConnectionStatusChanged?.Invoke(false);
            }
            catch (IOException)
            {
                Console.WriteLine("[Bluetooth] Disconnected.");
                ConnectionStatusChanged?.Invoke(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[Bluetooth] Listening error: " + ex.Message);
                ConnectionStatusChanged?.Invoke(false);
            }
        });
    }
    private void StartMonitoringConnectionStatus()
    {
        _ = Task.Run(async () =>
        {
            // Starts as true because the monitor runs right after a successful connect. A check
            // that finds the socket still connected raises nothing. A drop raises false once and
            // ends the loop.
            bool wasConnected = true; // optimistic initial state
            try
            {
                while (true)
                {
                    await Task.Delay(5000); // check every 5 seconds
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
                    {
                        break; // no point continuing
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[BluetoothMonitor] ❌ Exception: {ex}");
                ConnectionStatusChanged?.Invoke(false);
            }
        });
    }



    public async Task<bool> EnsureBluetoothPermissionsAsync()
    {
        // The runtime permission is checked, and requested only if it is not already granted, on
        // Android 12 (API level S) and later. Earlier versions return true without any check.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
        {
            var status = await Permissions.CheckStatusAsync<BluetoothPermissions>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<BluetoothPermissions>();

            return status == PermissionStatus.Granted;
        }

        return true;
    }



}
