/*
 * Shows short- or long-duration toast messages centred on screen, built from the application
 * context rather than an activity.
 */
namespace MelneLin.Platforms.Android
{
    public class MessageHelpers : MelneLin.Helper.IToastMessage
    {
        public void Show(string message)
        {
            global::Android.Widget.Toast toast = global::Android.Widget.Toast.MakeText(global::Android.App.Application.Context, message, global::Android.Widget.ToastLength.Short);
            // Center gravity with zero x and y offsets moves the toast from its usual bottom
            // position to the middle of the screen.
            toast.SetGravity(global::Android.Views.GravityFlags.Center, 0, 0);
            toast.Show();
        }

        public void ShowLong(string message)
        {
            global::Android.Widget.Toast toast = global::Android.Widget.Toast.MakeText(global::Android.App.Application.Context, message, global::Android.Widget.ToastLength.Long);
            // The centring is the same as in Show; only the duration differs.
            toast.SetGravity(global::Android.Views.GravityFlags.Center, 0, 0);
            toast.Show();
        }
    }
}
