#if ANDROID
using Android.Provider;
#endif
namespace MelneLin.Helper;

public interface IToastMessage
{
    void Show(string message);
    void ShowLong(string message);
}
