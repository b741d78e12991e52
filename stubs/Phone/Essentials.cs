// Stand-in for MAUI Essentials' Android implementations, which the net10.0 build of MAUI lacks (they
// throw NotImplementedInReferenceAssemblyException). Installed through MAUI's internal setters
// (Preferences.SetDefault, FileSystem.SetCurrent, DeviceDisplay.SetCurrent, AppInfo.SetCurrent,
// Share.SetDefault, MainThread.SetCustomImplementation) and, where MAUI has no hook, Lib.Harmony
// patches: Permissions.BasePlatformPermission.CheckStatusAsync/RequestAsync (the phone's user
// grants, or refuses with PHONE_REFUSE_PERMISSIONS) and MauiAppBuilder.Build (adds the phone's
// DisplayAlert answer to the app's services, as the platform layer registers its own services).
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace StandIn
{
    internal static class PhoneEssentials
    {
        const BindingFlags Internal = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        static readonly PhoneDisplay s_display = new();

        /// <summary>The app's assembly (its name and version are the app's).</summary>
        public static Assembly? AppAssembly { get; set; }

        public static void Install()
        {
            Set(typeof(Preferences), "SetDefault", new PhonePreferences());
            Set(typeof(FileSystem), "SetCurrent", new PhoneFileSystem());
            Set(typeof(DeviceDisplay), "SetCurrent", s_display);
            Set(typeof(AppInfo), "SetCurrent", new PhoneAppInfo());
            Set(typeof(Share), "SetDefault", new PhoneShare());
            typeof(MainThread).GetMethod("SetCustomImplementation", Internal)!
                .Invoke(null, [(Func<bool>)(() => UiThread.IsCurrent), (Action<Action>)UiThread.Post]);

            var harmony = new Harmony("StandIn.Phone");
            var permission = typeof(Permissions.BasePlatformPermission);
            harmony.Patch(AccessTools.Method(permission, nameof(Permissions.BasePlatformPermission.CheckStatusAsync)),
                prefix: new HarmonyMethod(typeof(PhoneEssentials), nameof(CheckStatus)));
            harmony.Patch(AccessTools.Method(permission, nameof(Permissions.BasePlatformPermission.RequestAsync)),
                prefix: new HarmonyMethod(typeof(PhoneEssentials), nameof(Request)));
            harmony.Patch(AccessTools.Method(typeof(MauiAppBuilder), nameof(MauiAppBuilder.Build)),
                prefix: new HarmonyMethod(typeof(PhoneEssentials), nameof(AddAlertAnswer)));
        }

        public static void ResetDisplay() => s_display.KeepScreenOn = false;

        static void Set(Type type, string setter, object implementation) =>
            type.GetMethod(setter, Internal)!.Invoke(null, [implementation]);

        /// <summary>
        /// Every permission gets the same answer, taken from PhoneSettings.RefusePermissions, and
        /// no request dialog appears. MAUI on Android checks each permission separately and asks
        /// the user.
        /// </summary>
        static PermissionStatus Status => PhoneSettings.RefusePermissions ? PermissionStatus.Denied : PermissionStatus.Granted;

        // Completed tasks: the app blocks the UI thread on a task that awaits these.
        static bool CheckStatus(ref Task<PermissionStatus> __result)
        {
            __result = Task.FromResult(Status);
            return false;
        }

        static bool Request(object __instance, ref Task<PermissionStatus> __result)
        {
            var status = Status;
            if (status != PermissionStatus.Granted)
                PhoneLog.Add("permission", $"{__instance.GetType().Name} asked -> {status}");
            __result = Task.FromResult(status);
            return false;
        }

        static void AddAlertAnswer(MauiAppBuilder __instance) =>
            __instance.Services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", ShowAlert);

        /// <summary>An alert on screen: printed, and answered by the phone's user (accept by default).</summary>
        static Task<bool> ShowAlert(Page page, AlertArguments args)
        {
            bool accept = args.Accept is not null && Phone.AnswerAlert(args.Title ?? "", args.Message ?? "", args.Accept, args.Cancel);
            var buttons = (args.Accept is null ? "" : $"[{args.Accept}] ") + $"[{args.Cancel}]";
            PhoneLog.Add("alert", $"{args.Title} | {args.Message} | {buttons} -> {(accept ? args.Accept : args.Cancel)}");
            return Task.FromResult(accept);
        }
    }

    /// <summary>Preferences kept in a JSON file in the app's data folder (Android keeps them in shared_prefs).</summary>
    internal sealed class PhonePreferences : IPreferences
    {
        static readonly object s_lock = new();
        static string FilePath => Path.Combine(PhoneSettings.AppDataFolder, "preferences.json");

        static Dictionary<string, Dictionary<string, string>> Load() =>
            File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(FilePath)) ?? new()
                : new();

        static void Update(string? sharedName, Action<Dictionary<string, string>> change)
        {
            lock (s_lock)
            {
                var all = Load();
                var set = all.TryGetValue(sharedName ?? "", out var s) ? s : all[sharedName ?? ""] = new();
                change(set);
                Directory.CreateDirectory(PhoneSettings.AppDataFolder);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }

        static string? Read(string key, string? sharedName)
        {
            lock (s_lock) return Load().TryGetValue(sharedName ?? "", out var set) && set.TryGetValue(key, out var v) ? v : null;
        }

        public bool ContainsKey(string key, string? sharedName = null) => Read(key, sharedName) is not null;
        public void Remove(string key, string? sharedName = null) => Update(sharedName, s => s.Remove(key));
        public void Clear(string? sharedName = null) => Update(sharedName, s => s.Clear());

        /// <summary>
        /// Any type is stored through its invariant string form. MAUI's Preferences accept only a
        /// fixed set of types and throw NotSupportedException for the others.
        /// </summary>
        public void Set<T>(string key, T value, string? sharedName = null)
        {
            if (value is null) { Remove(key, sharedName); return; }
            string text = value switch
            {
                DateTime d => d.ToString("O", CultureInfo.InvariantCulture),
                DateTimeOffset d => d.ToString("O", CultureInfo.InvariantCulture),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)!,
            };
            Update(sharedName, s => s[key] = text);
        }

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            var text = Read(key, sharedName);
            if (text is null) return defaultValue;
            object value = typeof(T) == typeof(string) ? text
                : typeof(T) == typeof(DateTime) ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : typeof(T) == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return (T)value;
        }
    }

    /// <summary>The app's folders, and its packaged files (Resources/Raw, copied to the output's Raw folder).</summary>
    internal sealed class PhoneFileSystem : IFileSystem
    {
        public string AppDataDirectory => Directory.CreateDirectory(PhoneSettings.AppDataFolder).FullName;
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(PhoneSettings.AppDataFolder, "cache")).FullName;

        static string PackagePath(string filename) => Path.Combine(AppContext.BaseDirectory, "Raw", filename);

        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            File.Exists(PackagePath(filename))
                ? Task.FromResult<Stream>(File.OpenRead(PackagePath(filename)))
                : throw new FileNotFoundException("not in the app package: " + filename, filename);

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackagePath(filename)));
    }

    /// <summary>A phone-sized portrait screen.</summary>
    internal sealed class PhoneDisplay : IDeviceDisplay
    {
        /// <summary>
        /// The display info is fixed and never changes, and MainDisplayInfoChanged drops its
        /// handlers, so it never fires. KeepScreenOn only stores the flag and does not keep an
        /// Android screen awake.
        /// </summary>
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
    }

    internal sealed class PhoneAppInfo : IAppInfo
    {
        static Assembly App => PhoneEssentials.AppAssembly ?? Assembly.GetEntryAssembly()!;

        /// <summary>
        /// The package name, version and build all come from the app's assembly. MAUI on Android
        /// reads the package name, version name and version code from the package info instead.
        /// </summary>
        public string PackageName => Name.ToLowerInvariant();
        public string Name => App.GetName().Name ?? "";
        public Version Version => App.GetName().Version ?? new Version(1, 0);
        public string VersionString =>
            App.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? Version.ToString(3);
        public string BuildString => Version.Build.ToString(CultureInfo.InvariantCulture);
        public void ShowSettingsUI() => PhoneLog.Add("activity", "settings: app info");
        /// <summary>
        /// The theme and layout direction are fixed here, unlike MAUI, which reads them from the
        /// device configuration.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>The share sheet: records and prints what it is given.</summary>
    internal sealed class PhoneShare : IShare
    {
        /// <summary>
        /// No share sheet appears: each request is logged and completes at once.
        /// </summary>
        public Task RequestAsync(ShareTextRequest request)
        {
            PhoneLog.Add("share", $"{request.Title}: {request.Text} {request.Uri}".TrimEnd());
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareFileRequest request)
        {
            PhoneLog.Add("share", $"{request.Title}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareMultipleFilesRequest request)
        {
            PhoneLog.Add("share", $"{request.Title}: {string.Join(", ", request.Files?.Select(f => f.FullPath) ?? [])}");
            return Task.CompletedTask;
        }
    }
}
