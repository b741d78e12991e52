using Microsoft.Maui.Devices;
using MelneLin.Services.DataBase;

namespace MelneLin.Helper;

public class DeviceHelper
{
    private const int tabletThresholdWidth = 600;

    /// <summary>
    /// Width is the raw pixel count, not density-independent units, so high-density phones can come
    /// out as Large.
    /// </summary>
    public static DeviceDisplayType GetDeviceType()
    {
        var screenWidth = DeviceDisplay.MainDisplayInfo.Width;

        // Determine the device type (e.g., based on width)
        if (screenWidth < tabletThresholdWidth)
            return DeviceDisplayType.Small;
        else 
            return DeviceDisplayType.Large;
    }

    /// <summary>
    /// Dividing by Density gives device-independent units; for example 1080 px at density 2.625
    /// gives about 411.
    /// </summary>
    public static double GetDisplayWidth()
    {
        var displayInfo = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo;
        return displayInfo.Width / displayInfo.Density;
    }
}
