/*
 * Reports the device battery charge as a whole-number percentage on Android, using the last
 * battery-status broadcast the system kept.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;

namespace MelneLin.Platforms.Android
{
    public class BatteryHelper : MelneLin.Helper.IBatteryHelper
    {
        public double GetBatteryLevel()
        {
            // Registering with a null receiver listens for nothing and just returns that kept
            // battery-changed intent.
            using (Intent intent = global::Android.App.Application.Context.RegisterReceiver(null, new IntentFilter(Intent.ActionBatteryChanged)))
            {
                int level = intent.GetIntExtra(BatteryManager.ExtraLevel, -1);
                int scale = intent.GetIntExtra(BatteryManager.ExtraScale, -1);
                 
                // The float cast avoids integer division; for example, level 45 and scale 50 give
                // 90.
                return Math.Round((level / (float)scale) * 100,0);
            }
        }
    }
}
