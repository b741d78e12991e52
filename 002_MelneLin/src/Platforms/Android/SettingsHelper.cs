/*
 * Opens the system settings screen where the user can grant this app access to all files.
 */
using Android.App;
using Android.Content;
using MelneLin;

namespace MelneLin.Platforms.Android
{
            public static class SettingsHelper
            {
                public static void GotoAllFileAccess()
                {
                    var intent = new Intent("android.settings.MANAGE_ALL_FILES_ACCESS_PERMISSION");
                    // NewTask is needed because the activity is started from the application
                    // context, not from an activity.
                    intent.AddFlags(ActivityFlags.NewTask);
                    global::Android.App.Application.Context.StartActivity(intent);
                }

            }
}
