/*
 * Declares an async Bluetooth permission check-and-request returning the resulting permission
 * status.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace MelneLin.Helper;

public interface IPlatformHelpers
{
    Task<PermissionStatus> CheckAndRequestBluetoothPermissions();
}
