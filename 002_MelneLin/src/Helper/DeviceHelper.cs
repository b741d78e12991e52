using Microsoft.Maui.Devices;
using MelneLin.Services.DataBase;

namespace MelneLin.Helper;

public class DeviceHelper
{
    private const int tabletThresholdWidth = 600;

    /// <summary>
    /// The threshold is in density-independent units, so the width is compared in them too.
    /// </summary>
    public static DeviceDisplayType GetDeviceType()
    {
        var screenWidth = GetDisplayWidth();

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
