// Stand-in for what Android does at launch, plus the controls whoever plays the phone's user needs:
// Phone.Launch starts the app as Android does (UI thread, MainApplication, CreateMauiApp,
// MainActivity.OnCreate) and no more; PhoneSettings are the phone's settings (environment
// variables, overridable in-process); PhoneLog records what the phone showed and prints each line.
using System.Globalization;
using System.Reflection;
using Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace StandIn
{
    /// <summary>An alert or dialog the phone shows, as its user sees it.</summary>
    public sealed record PhoneAlert(string Title, string Message, string? Accept, string? Cancel);

    public static class Phone
    {
        public const string BondedName = "RNBT-7A21";
        public const string BondedAddress = "00:06:66:4E:7A:21";
        public const string UnbondedName = "FireFly-3C05";
        public const string UnbondedAddress = "00:06:66:4E:3C:05";

        static readonly object s_lock = new();
        static bool s_booted;
        static MauiAppCompatActivity? s_activity;
        static TaskCompletionSource s_ended = new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>How the user answers alerts and dialogs: true taps the accept/positive button. Unset: always accept.</summary>
        public static Func<PhoneAlert, bool>? Answer { get; set; }

        /// <summary>The activity on screen (null before launch and after the app ended).</summary>
        public static MauiAppCompatActivity? Activity => s_activity;
        public static Window? Window => s_activity?.Window;

        /// <summary>Completes when the app quits or its activity finishes.</summary>
        public static Task Ended => s_ended.Task;

        /// <summary>Switches the phone on: UI thread, MAUI's dispatcher, Essentials, permission answers. Launch does it too.</summary>
        public static void Boot()
        {
            lock (s_lock)
            {
                if (s_booted) return;
                s_booted = true;
                UiThread.WaitIdle();
                DispatcherProvider.SetCurrent(new UiDispatcherProvider());
                PhoneEssentials.Install();
                WindowScreen.WatchPopups();
                DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, FontNamedSizeService>();
            }
        }

        /// <summary>
        /// Starts the app as Android does: creates TApplication through its (IntPtr, JniHandleOwnership)
        /// constructor and its OnCreate (which builds the app through CreateMauiApp), then TActivity and its
        /// OnCreate, on the UI thread. An app still running is stopped first.
        /// </summary>
        public static TActivity Launch<TApplication, TActivity>()
            where TApplication : MauiApplication
            where TActivity : MauiAppCompatActivity, new()
        {
            Boot();
            Stop();
            s_ended = new(TaskCreationOptions.RunContinuationsAsynchronously);
            PhoneEssentials.AppAssembly = typeof(TApplication).Assembly;
            ApplyLocale();
            return UiThread.Run(() =>
            {
                PhoneLog.Add("app", "launching " + typeof(TApplication).Assembly.GetName().Name);
                var app = (TApplication)Activator.CreateInstance(typeof(TApplication), IntPtr.Zero, JniHandleOwnership.DoNotTransfer)!;
                app.OnCreate();
                var activity = new TActivity();
                s_activity = activity;
                ((Android.App.Activity)activity).OnCreate(null);
                return activity;
            });
        }

        /// <summary>Ends the running app as if its process were killed: activity destroyed, sockets and receivers gone.</summary>
        public static void Stop()
        {
            var activity = s_activity;
            if (activity is null) return;
            UiThread.Run(() => { if (!activity.IsFinishing) activity.OnDestroy(); });
            AppEnded();
        }

        /// <summary>Back to the phone as first switched on: settings from the environment, devices, reel, probe, answers.</summary>
        public static void Reset()
        {
            PhoneSettings.Reset();
            PhoneSystem.Reset();
            Reel.Reset();
            Probe.Reset();
            Answer = null;
            PhoneEssentials.ResetDisplay();
            ApplyLocale();
        }

        /// <summary>The phone's language and region: every thread that sets no culture of its own follows it.</summary>
        static void ApplyLocale() => CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture =
            PhoneSettings.Locale is { } locale ? new CultureInfo(locale) : null;

        /// <summary>The popups on screen over the page, oldest first.</summary>
        public static IReadOnlyList<CommunityToolkit.Maui.Views.Popup> Popups { get { lock (WindowScreen.Popups) return WindowScreen.Popups.ToArray(); } }

        /// <summary>The page the user sees: the top modal page, or the current page of the navigation stack.</summary>
        public static Page? CurrentPage => UiThread.Run(() => Window is { } w ? WindowScreen.VisiblePage(w) : null);

        /// <summary>Waits until the page the user sees is a TPage.</summary>
        public static async Task<TPage> WaitForPage<TPage>(TimeSpan? timeout = null) where TPage : Page
        {
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(15));
            while (true)
            {
                if (CurrentPage is TPage page) return page;
                if (DateTime.UtcNow > end) throw new TimeoutException($"{typeof(TPage).Name} not shown; on screen: {CurrentPage?.GetType().Name ?? "nothing"}");
                await Task.Delay(50);
            }
        }

        internal static bool AnswerAlert(string title, string message, string? accept, string? cancel) =>
            Answer?.Invoke(new PhoneAlert(title, message, accept, cancel)) ?? true;

        /// <summary>Application.Quit: the activity finishes and the app is gone.</summary>
        internal static void Quit()
        {
            PhoneLog.Add("app", "quit");
            s_activity?.Finish();
        }

        internal static void AppEnded()
        {
            if (s_activity is null) return;
            s_activity = null;
            ReelLink.CloseAll();
            PhoneSystem.UnregisterAll();
            lock (WindowScreen.Popups) WindowScreen.Popups.Clear();
            Microsoft.Maui.ApplicationModel.AndroidPlatformExtensions.Clear();
            PhoneLog.Add("app", "ended");
            s_ended.TrySetResult();
        }
    }

    /// <summary>The phone's settings, read from environment variables; tests may set them in-process.</summary>
    public static class PhoneSettings
    {
        static PhoneSettings() => Reset();

        /// <summary>Android API level (PHONE_SDK, default 34; below 31 the app uses its legacy Bluetooth manager).</summary>
        public static int SdkLevel { get; set; }
        /// <summary>The folder Android's public Downloads maps to (PHONE_DOWNLOADS).</summary>
        public static string DownloadsFolder { get; set; } = "";
        /// <summary>The app's private data folder, FileSystem.AppDataDirectory (PHONE_APPDATA).</summary>
        public static string AppDataFolder { get; set; } = "";
        /// <summary>The user refuses every permission (PHONE_REFUSE_PERMISSIONS=1).</summary>
        public static bool RefusePermissions { get; set; }
        /// <summary>Bluetooth connections fail (PHONE_CONNECTION_FAILS=1).</summary>
        public static bool ConnectionFails { get; set; }
        /// <summary>The reel does not answer the battery command (PHONE_REEL_SILENT_BATTERY=1).</summary>
        public static bool ReelSilentToBattery { get; set; }
        /// <summary>The phone's own battery level in percent (PHONE_BATTERY_LEVEL, default 80).</summary>
        public static int BatteryLevel { get; set; }
        /// <summary>Bluetooth is off when the phone is switched on (PHONE_BLUETOOTH_OFF=1).</summary>
        public static bool BluetoothOff { get; set; }
        /// <summary>The phone's language and region, such as ar-SA (PHONE_LOCALE; unset: this machine's).</summary>
        public static string? Locale { get; set; }

        public static void Reset()
        {
            var root = Path.Combine(Path.GetTempPath(), "melnelin-phone");
            SdkLevel = int.TryParse(Env("PHONE_SDK"), out var sdk) ? sdk : 34;
            DownloadsFolder = Env("PHONE_DOWNLOADS") ?? Path.Combine(root, "Download");
            AppDataFolder = Env("PHONE_APPDATA") ?? Path.Combine(root, "data");
            RefusePermissions = Flag("PHONE_REFUSE_PERMISSIONS");
            ConnectionFails = Flag("PHONE_CONNECTION_FAILS");
            ReelSilentToBattery = Flag("PHONE_REEL_SILENT_BATTERY");
            BatteryLevel = int.TryParse(Env("PHONE_BATTERY_LEVEL"), out var level) ? level : 80;
            BluetoothOff = Flag("PHONE_BLUETOOTH_OFF");
            Locale = Env("PHONE_LOCALE");
        }

        static string? Env(string name) => System.Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : null;
        static bool Flag(string name) => Env(name) is "1" or "true" or "True" or "yes";
    }

    /// <summary>What the phone showed, in order; each line is also printed as it happens.</summary>
    public static class PhoneLog
    {
        public sealed record Entry(DateTime Time, string Kind, string Text)
        {
            public override string ToString() => $"[{Kind}] {Text}";
        }

        static readonly List<Entry> s_entries = new();

        /// <summary>Print each entry to the console (default true).</summary>
        public static bool Echo { get; set; } = true;
        public static event Action<Entry>? Added;

        public static IReadOnlyList<Entry> Entries { get { lock (s_entries) return s_entries.ToArray(); } }
        public static IReadOnlyList<Entry> OfKind(string kind) => Entries.Where(e => e.Kind == kind).ToArray();

        /// <summary>Kinds: page, popup, alert, dialog, toast, share, activity, permission, bluetooth, probe, log, app, crash.</summary>
        public static void Add(string kind, string text)
        {
            var entry = new Entry(DateTime.Now, kind, text);
            lock (s_entries) s_entries.Add(entry);
            if (Echo) Console.WriteLine(entry);
            Added?.Invoke(entry);
        }

        public static void Clear() { lock (s_entries) s_entries.Clear(); }

        /// <summary>Waits for an entry of that kind whose text contains the given text (entries already there count).</summary>
        public static async Task<Entry> WaitFor(string kind, string? contains = null, TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(15));
            while (true)
            {
                var hit = OfKind(kind).FirstOrDefault(e => contains is null || e.Text.Contains(contains));
                if (hit is not null) return hit;
                if (DateTime.UtcNow > end) throw new TimeoutException($"no [{kind}] {contains}");
                await Task.Delay(50);
            }
        }
    }
}
