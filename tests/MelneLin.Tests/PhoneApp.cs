using System.Reflection;
using StandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelneLin.Tests;

/// <summary>
/// Test helpers: the app started on the phone stand-in as Android starts it, in a fresh process
/// of its own (new data folders, the phone's defaults, the app's static state as a new process has
/// it). The user's touches go through the phone's TouchScreen.
/// </summary>
public static class PhoneApp
{
    /// <summary>
    /// Starts the app through MainApplication and MainActivity. <paramref name="beforeLaunch"/> sets up
    /// the phone (settings, Preferences) first; by default this waits for BasePage.
    /// </summary>
    public static async Task StartAsync(Action? beforeLaunch = null, bool waitForBasePage = true)
    {
        Phone.Stop();
        Phone.Reset();
        PhoneLog.Clear();
        var root = Directory.CreateTempSubdirectory("melnelin-test-").FullName;
        PhoneSettings.DownloadsFolder = Path.Combine(root, "Download");
        PhoneSettings.AppDataFolder = Path.Combine(root, "data");
        Phone.Boot();
        beforeLaunch?.Invoke();
        await RestartAsync(waitForBasePage);
    }

    /// <summary>Starts the app again in a new process, on the same phone and its files.</summary>
    public static async Task RestartAsync(bool waitForBasePage = true)
    {
        Phone.Stop();
        var initialized = ClearStatics();
        Phone.Launch<MainApplication, MainActivity>();
        foreach (var type in initialized)
            RunInitializer(type);
        if (waitForBasePage)
            await Phone.WaitForPage<MVVM.Views.BasePage>(TimeSpan.FromSeconds(20));
    }

    static bool s_launched;

    /// <summary>
    /// A new process starts with the app's statics unset: after the first launch each is cleared
    /// here (App's last: touching a type may run its initializer, and some read App.Services), and
    /// the static initializers run again once the new app exists.
    /// </summary>
    static List<Type> ClearStatics()
    {
        var initialized = new List<Type>();
        if (!s_launched)
        {
            s_launched = true;
            return initialized;
        }
        foreach (var type in typeof(MainApplication).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters).OrderBy(t => t == typeof(App)))
        {
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            if (type.TypeInitializer != null)
                initialized.Add(type);
        }
        return initialized;
    }

    public static T Ui<T>(Func<T> func) => UiThread.Run(func);
    public static void Ui(Action action) => UiThread.Run(action);

    /// <summary>Waits until the condition holds, checking on the UI thread.</summary>
    public static async Task Until(Func<bool> condition, string what, int seconds = 15)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!Ui(condition))
        {
            if (DateTime.UtcNow > end)
                throw new TimeoutException("Still waiting for " + what + "; log:\n" + string.Join("\n", PhoneLog.Entries.TakeLast(15)));
            await Task.Delay(50);
        }
    }

    /// <summary>Runs a type's static initializer again: reflection's Invoke does nothing once the type is initialized.</summary>
    static void RunInitializer(Type type)
    {
        var method = new System.Reflection.Emit.DynamicMethod("cctor", null, null, type.Module, skipVisibility: true);
        var il = method.GetILGenerator();
        il.Emit(System.Reflection.Emit.OpCodes.Call, type.TypeInitializer!);
        il.Emit(System.Reflection.Emit.OpCodes.Ret);
        method.Invoke(null, null);
    }
}
