#if ANDROID
using Android.Content;
using Android.OS;
using Platform = Microsoft.Maui.ApplicationModel.Platform;
#endif

namespace MelneLin.Helper;

public interface IBatteryHelper
{
    double GetBatteryLevel();
}
