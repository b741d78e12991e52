/*
 * Screen-size categories; DeviceHelper returns Small below its width threshold.
 */
namespace MelneLin.Services.DataBase;

public enum DeviceDisplayType
{
    Large,
    Small
}
