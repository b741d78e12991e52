/*
 * Turns IBluetoothManager activity into a status text and a colored icon for the UI, raising
 * StatusLabelChanged and ConnectionIconChanged on each change. The connect, toggle and pair flows
 * share one shape: show an in-progress status, start a dotted pulse animation, await the manager,
 * then stop the pulse. On success they save the device through BluetoothMemory and show it as
 * connected. On failure they show an error for a moment, then fall back to the manager's real
 * state. Connection changes raised by the manager also go through UpdateConnectionUI.
 */
using MelneLin.Resources.String;

namespace MelneLin.Services.Bluetooth;

public class BluetoothUIController
{
    private readonly IBluetoothManager _bluetoothManager;
    /// <summary>
    /// At most one pulse loop runs, because starting a new one cancels the previous source first.
    /// </summary>
    private CancellationTokenSource _pulseCts;
    private const int MaxPairingAttempts = 3;
    private const int RetryDelayMs = 1000;
    // Properties accessible by UI
    public string StatusLabelText { get; private set; } = AppResources.disconnected;
    public string ConnectionIcon { get; private set; } = "🔴";

    // Events for UI binding
    public event Action<string> StatusLabelChanged;
    public event Action<string> ConnectionIconChanged;

    public BluetoothUIController(IBluetoothManager bluetoothManager)
    {
        _bluetoothManager = bluetoothManager;

        // Listen for connection changes and update UI
        _bluetoothManager.ConnectionStatusChanged += isConnected => UpdateConnectionUI(isConnected);

        // Initial UI state
        UpdateConnectionUI(_bluetoothManager.IsConnected, BluetoothMemory.GetLastDeviceName());
    }

    // Get paired devices from manager
    public async Task<List<BluetoothDeviceInfo>> GetPairedDevicesAsync()
    {
        return await _bluetoothManager.GetPairedDevicesAsync();
    }

    // Called if user clicks on a paired device in a list
    public async Task ConnectToDeviceAsync(BluetoothDeviceInfo device)
    {
        // A null device is ignored with no status change.
        if (device == null)
            return;

        SetStatus(AppResources.Connecting_to + "  " + device.Name + "...", "🟠");
        StartPulseAnimation();

        // Any current link is dropped before connecting to the chosen device.
        if (_bluetoothManager.IsConnected)
            await _bluetoothManager.DisconnectAsync();

        bool connected = await _bluetoothManager.ConnectToDeviceAsync(device.Address);

        StopPulseAnimation();

        if (connected)
        {
            BluetoothMemory.SaveLastDeviceAddress(device.Address);
            BluetoothMemory.SaveLastDeviceName(device.Name);
            UpdateConnectionUI(true, device.Name);
        }
        else
        {
            SetStatus("❌" + AppResources.Connection_failed, "🔴");
            await Task.Delay(2000);
            // After two seconds the label falls back to the manager's actual state and the last
            // saved device name.
            UpdateConnectionUI(_bluetoothManager.IsConnected, BluetoothMemory.GetLastDeviceName());
        }
    }

    // Called when user presses connect/disconnect button
    public async Task ToggleConnectionAsync()
    {
        if (_bluetoothManager.IsConnected)
        {
            SetStatus(AppResources.Disconecting + "...", "🟠");
            StartPulseAnimation();

            await _bluetoothManager.DisconnectAsync();

            StopPulseAnimation();
            UpdateConnectionUI(false);
        }
        else
        {
            // Reconnecting uses only the stored address. A blank address skips straight to the
            // failure message.
            var lastAddress = BluetoothMemory.GetLastDeviceAddress();
            var lastName = BluetoothMemory.GetLastDeviceName();

            if (!string.IsNullOrWhiteSpace(lastAddress))
            {
                SetStatus(AppResources.Reconnecting + "...", "🟠");
                StartPulseAnimation();

                // Attempt connection
                bool connected = await _bluetoothManager.ConnectToDeviceAsync(lastAddress);

                StopPulseAnimation();

                if (connected)
                {
                    BluetoothMemory.SaveLastDeviceAddress(lastAddress);
                    BluetoothMemory.SaveLastDeviceName(lastName);
                    UpdateConnectionUI(true, lastName);
                    // Starts the manager listening for incoming data after a successful reconnect.
                    _bluetoothManager.StartListening();
                    return;
                }
            }

            SetStatus("❌"+ AppResources.Reconnect_failed, "🔴");
            await Task.Delay(2000);
            UpdateConnectionUI(_bluetoothManager.IsConnected, BluetoothMemory.GetLastDeviceName());
        }
    }

    public void UpdateConnectionUI(bool isConnected, string deviceName = null)
    {
        // A null deviceName falls back to the last saved name, then to the Unknown text.
        string name = deviceName ?? BluetoothMemory.GetLastDeviceName() ?? AppResources.Unknown;

        StatusLabelText = isConnected
            ? "✅ "+AppResources.Connected_to+" " + name
            :  AppResources.disconnected;

        ConnectionIcon = isConnected ? "🟢" : "🔴";

        StatusLabelChanged?.Invoke(StatusLabelText);
        ConnectionIconChanged?.Invoke(ConnectionIcon);
    }

    /// <summary>
    /// Unlike UpdateConnectionUI, this shows any in-progress or error text without looking at the
    /// connection state.
    /// </summary>
    private void SetStatus(string status, string icon)
    {
        StatusLabelText = status;
        ConnectionIcon = icon;
        StatusLabelChanged?.Invoke(StatusLabelText);
        ConnectionIconChanged?.Invoke(ConnectionIcon);
    }

    private void StartPulseAnimation()
    {
        _pulseCts?.Cancel();
        _pulseCts = new CancellationTokenSource();
        var token = _pulseCts.Token;

        // The loop runs on a thread-pool thread, so StatusLabelChanged is raised off the caller's
        // thread while it pulses. It reads StatusLabelText on every tick, so a SetStatus during
        // pairing shows up with dots.
        Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    for (int i = 1; i <= 3; i++)
                    {
                        // Adds one more dot every 300 ms, up to three, then shows the plain text
                        // for another 300 ms. A full cycle takes 1.2 s.
                        StatusLabelChanged?.Invoke(StatusLabelText + " " + new string('•', i));
                        await Task.Delay(300, token);
                    }

                    // Reset to static
                    StatusLabelChanged?.Invoke(StatusLabelText);
                    await Task.Delay(300, token);
                }
            }
            catch (TaskCanceledException)
            {
                // Expected when cancel is called
            }
        });

    }

    private void StopPulseAnimation()
    {
        // Only cancels the token. The pending Task.Delay then throws TaskCanceledException, which
        // ends the loop.
        _pulseCts?.Cancel();
    }
    
    public bool IsConnected => _bluetoothManager.IsConnected;
    
    public async Task<List<BluetoothDeviceInfo>> DiscoverUnpairedDevicesAsync()
    {
        return await _bluetoothManager.DiscoverUnpairedDevicesAsync();
    }
    public async Task<bool> PairAndConnectAsync(BluetoothDeviceInfo device)
    {
        // Pairing is judged by matching the address against the bonded list, so an already bonded
        // device goes straight to connecting.
        var paired = (await _bluetoothManager.GetPairedDevicesAsync())
            .Any(d => d.Address == device.Address);

        if (!paired)
        {
            SetStatus(AppResources.Pairing_with + " " + device.Name, "🟠");
            StartPulseAnimation();

            // Try up to 3 times, update status after each attempt
            bool success = false;
            // If every attempt fails, there are three pairing calls and three 1 s waits, including
            // one after the last attempt. A failure message is then held for 1.5 s, the real state
            // is shown, and false is returned.
            for (int attempt = 1; attempt <= MaxPairingAttempts; attempt++)
            {
                success = await _bluetoothManager.PairDeviceAsync(device.Address);
                if (success)
                    break;

                // Update status for current failure
                if (attempt == 1)
                    SetStatus(AppResources.Pairing_failed1, "🟠"); // First failure
                else if (attempt == 2)
                    SetStatus(AppResources.Pairing_failed2+".", "🟠"); // Second failure
                else
                    SetStatus(AppResources.Pairing_failed3+"..", "🟠"); // Third failure

                await Task.Delay(RetryDelayMs);
            }

            StopPulseAnimation();

            if (!success)
            {
                SetStatus($"❌ {AppResources.Pair_failure} {MaxPairingAttempts} {AppResources.tries}", "🔴");
                await Task.Delay(1500);
                UpdateConnectionUI(_bluetoothManager.IsConnected);
                return false;
            }
        }

        // Now connect as before
        SetStatus(AppResources.Connecting_to + " " + device.Name + "…", "🟠");
        StartPulseAnimation();

        if (_bluetoothManager.IsConnected)
            await _bluetoothManager.DisconnectAsync();

        // Same connect sequence as ConnectToDeviceAsync, but with a 1.5 s error pause, and the
        // result is returned to the caller.
        var connected = await _bluetoothManager.ConnectToDeviceAsync(device.Address);
        StopPulseAnimation();

        if (connected)
        {
            BluetoothMemory.SaveLastDeviceAddress(device.Address);
            BluetoothMemory.SaveLastDeviceName(device.Name);
            UpdateConnectionUI(true, device.Name);
        }
        else
        {
            SetStatus("❌ " + AppResources.Connection_failed, "🔴");
            await Task.Delay(1500);
            UpdateConnectionUI(_bluetoothManager.IsConnected,BluetoothMemory.GetLastDeviceName());
        }

        return connected;
    }


}
