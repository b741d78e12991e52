// Stand-in for Android's own API (Mono.Android) as MelneLin calls it: Android.App, Android.Content,
// Android.Content.PM, Android.OS, Android.Util, Android.Widget, Android.Views, Android.Graphics,
// Android.Runtime, Android.Provider, plus the AndroidX and Material namespaces MainActivity imports.
// Members do what the phone does, against the simulated phone in PhoneSystem.cs. Bluetooth is in
// Bluetooth.cs, Java.* in Java.cs.
using StandIn;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    /// <summary>The application object; Application.Context is the app's context once it was created.</summary>
    public class Application : Context
    {
        static Context? s_fallback;
        internal static Application? Instance { get; set; }

        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) { }

        public static Context Context => Instance ?? (s_fallback ??= new Context());
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle? savedInstanceState) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent? data) { }
        protected internal virtual void OnDestroy() { }

        /// <summary>Closes the activity; for this one-activity app the app is gone from the screen.</summary>
        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            PhoneLog.Add("activity", GetType().Name + " finished");
            UiThread.Post(() => { OnDestroy(); Phone.AppEnded(); });
        }

        /// <summary>Starts the activity the intent names; its result comes back through OnActivityResult.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // Unlike Android, where an intent nothing can handle throws ActivityNotFoundException
            // and the result code comes from the started activity, this stub never throws and
            // reports Ok when the simulated phone starts the activity, Canceled otherwise.
            var result = PhoneSystem.StartActivity(intent) ? Result.Ok : Result.Canceled;
            UiThread.Post(() => OnActivityResult(requestCode, result, null));
        }
    }

    /// <summary>A dialog: shown as a line; the phone's user answers it (positive button unless told otherwise).</summary>
    public class AlertDialog : Java.Lang.Object
    {
        readonly Builder _b;
        readonly Dictionary<int, Android.Widget.Button> _buttons = new();

        AlertDialog(Builder b) => _b = b;

        public void Show()
        {
            if (_b.Positive is not null) _buttons[(int)DialogButtonType.Positive] = new Android.Widget.Button(_b.Positive.Value.text);
            if (_b.Negative is not null) _buttons[(int)DialogButtonType.Negative] = new Android.Widget.Button(_b.Negative.Value.text);
            // Android shows a dialog without blocking and waits for a tap, but here
            // Phone.AnswerAlert settles the answer before Show returns; only the click handler is
            // posted to run later.
            bool accept = Phone.AnswerAlert(_b.Title ?? "", _b.Message ?? "", _b.Positive?.text, _b.Negative?.text);
            var chosen = accept ? _b.Positive : _b.Negative;
            PhoneLog.Add("dialog", $"{_b.Title} | {_b.Message} | [{_b.Positive?.text}] [{_b.Negative?.text}] -> {chosen?.text ?? "(dismissed)"}");
            if (chosen is { } c)
            {
                int which = (int)(accept ? DialogButtonType.Positive : DialogButtonType.Negative);
                UiThread.Post(() => c.handler?.Invoke(this, new DialogClickEventArgs(which)));
            }
        }

        public Android.Widget.Button? GetButton(int whichButton) => _buttons.GetValueOrDefault(whichButton);

        public class Builder : Java.Lang.Object
        {
            internal string? Title, Message;
            internal (string text, EventHandler<DialogClickEventArgs>? handler)? Positive, Negative;

            public Builder(Context context) { }
            public Builder SetTitle(string? title) { Title = title; return this; }
            public Builder SetMessage(string? message) { Message = message; return this; }
            public Builder SetPositiveButton(string? text, EventHandler<DialogClickEventArgs>? handler) { Positive = (text ?? "", handler); return this; }
            public Builder SetNegativeButton(string? text, EventHandler<DialogClickEventArgs>? handler) { Negative = (text ?? "", handler); return this; }
            public AlertDialog Create() => new(this);
        }
    }
}

namespace Android.Content
{
    using Android.OS;

    /// <summary>The phone's system as seen from the app: system services, broadcasts, activities.</summary>
    public class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";

        /// <summary>
        /// Android returns a service object for many names, but this stub returns one only for the
        /// Bluetooth name and null for every other name.
        /// </summary>
        public Java.Lang.Object? GetSystemService(string name) =>
            name == BluetoothService ? PhoneSystem.BluetoothManager : null;

        /// <summary>Registers the receiver for the filter's action; returns the sticky intent for that action, if any.</summary>
        public Intent? RegisterReceiver(BroadcastReceiver? receiver, IntentFilter filter)
        {
            if (receiver is not null) PhoneSystem.Register(this, receiver, filter.Action);
            return PhoneSystem.StickyIntent(filter.Action);
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => PhoneSystem.Unregister(receiver);

        /// <summary>
        /// Here the return value of PhoneSystem.StartActivity is dropped and nothing is thrown,
        /// whereas Android throws ActivityNotFoundException when no activity matches the intent.
        /// </summary>
        public void StartActivity(Intent intent) => PhoneSystem.StartActivity(intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";

        readonly Dictionary<string, object> _extras = new();

        public Intent(string? action) => Action = action;

        public string? Action { get; set; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, int value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, Java.Lang.Object? value) { if (value is null) _extras.Remove(name); else _extras[name] = value; return this; }

        public Java.Lang.Object? GetParcelableExtra(string name) => _extras.GetValueOrDefault(name) as Java.Lang.Object;

        public Java.Lang.Object? GetParcelableExtra(string name, Java.Lang.Class clazz)
        {
            var value = GetParcelableExtra(name);
            return value is not null && clazz.Type.IsInstanceOfType(value) ? value : null;
        }

        public int GetIntExtra(string name, int defaultValue) => _extras.GetValueOrDefault(name) is int i ? i : defaultValue;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) => Action = action;
        internal string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context? context, Intent? intent);
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;
        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400,
        SmallestScreenSize = 0x800, Density = 0x1000,
    }

    public enum ScreenOrientation { Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.OS
{
    public enum BuildVersionCodes { R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone's API level (setting PHONE_SDK, default 34).</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)PhoneSettings.SdkLevel;
        }
    }

    public class Bundle : Java.Lang.Object { }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>The app holds all-files access.</summary>
        public static bool IsExternalStorageManager => true;

        /// <summary>The shared public folder of that type; Downloads is the folder setting PHONE_DOWNLOADS names.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var root = type == DirectoryDownloads ? PhoneSettings.DownloadsFolder
                : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(PhoneSettings.DownloadsFolder.TrimEnd('/'))!, type);
            // Android does not create this public folder and may return a path that does not exist
            // yet, but this stub always creates it before returning.
            Directory.CreateDirectory(root);
            return new Java.IO.File(root);
        }
    }

    public static class BatteryManager
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
    }

    public class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid) => Uuid = uuid;
        public Java.Util.UUID Uuid { get; }
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Android's Log methods return the number of bytes written, but these always return 0.
        /// </summary>
        public static int Debug(string tag, string msg) { PhoneLog.Add("log", $"D/{tag}: {msg}"); return 0; }
        public static int Warn(string tag, string msg) { PhoneLog.Add("log", $"W/{tag}: {msg}"); return 0; }
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(uint Argb)
    {
        public static Color SkyBlue => new(0xFF87CEEB);
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags { Center = 17 }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;
        readonly ToastLength _length;
        Toast(string text, ToastLength length) { _text = text; _length = length; }

        public static Toast MakeText(Android.Content.Context? context, string? text, ToastLength duration) => new(text ?? "", duration);
        public void SetGravity(Android.Views.GravityFlags gravity, int xOffset, int yOffset) { }
        public void Show() => PhoneLog.Add("toast", _length == ToastLength.Long ? _text + " (long)" : _text);
    }

    public class Button : Java.Lang.Object
    {
        internal Button(string text) => Text = text;
        public string Text { get; }
        public Android.Graphics.Color TextColor { get; private set; }
        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageAllFilesAccessPermission = "android.settings.MANAGE_ALL_FILES_ACCESS_PERMISSION";
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : Java.Lang.Object { }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : Java.Lang.Object { }
}
