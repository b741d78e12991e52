/*
 * Declares a Bluetooth connection contract. It covers listing paired devices, discovering and
 * pairing others, connecting by address and sending strings. Events report received bytes and
 * connection changes.
 */
using System.Threading.Tasks;

namespace MelneLin.Services.Bluetooth;

public interface IBluetoothManager
{
    event EventHandler<byte[]> DataReceived;
    event Action<bool> ConnectionStatusChanged;

    Task<bool> SendAsync(string data);
    Task<bool> ConnectToDeviceAsync(string address);
    Task<List<BluetoothDeviceInfo>> GetPairedDevicesAsync();

    Task DisconnectAsync();
    Task<bool> EnsureBluetoothPermissionsAsync();

    bool IsConnected { get; }
    void StopListening();
    void StartListening();

    Task DiscardInitialReadAsync(CancellationToken token);
    Task<List<BluetoothDeviceInfo>> DiscoverUnpairedDevicesAsync();
    Task<bool> PairDeviceAsync(string address);
}
