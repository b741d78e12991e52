/*
 * Holds one app-wide, settable Bluetooth manager reference in a static property.
 */
namespace MelneLin.Services.Bluetooth;

public static class Globals
{
    public static IBluetoothManager? ConnectedBluetoothManager { get; set; }
}
