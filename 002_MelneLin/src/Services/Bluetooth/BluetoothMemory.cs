/*
 * Persists a device address and name in MAUI Preferences under two fixed keys, so they survive app
 * restarts. Each getter returns an empty string when nothing has been saved.
 */
using Microsoft.Maui.Storage;

namespace MelneLin.Services.Bluetooth;

public static class BluetoothMemory
{
    private const string LastDeviceAddressKey = "LastDeviceAddress";
    private const string LastDeviceNameKey = "LastDeviceName";

    public static void SaveLastDeviceAddress(string address)
    {
        Preferences.Set(LastDeviceAddressKey, address);
    }

    public static string GetLastDeviceAddress()
    {
        return Preferences.Get(LastDeviceAddressKey, string.Empty);
    }

    public static void SaveLastDeviceName(string name)
    {
        Preferences.Set(LastDeviceNameKey, name);
    }

    public static string GetLastDeviceName()
    {
        return Preferences.Get(LastDeviceNameKey, string.Empty);
    }
}
