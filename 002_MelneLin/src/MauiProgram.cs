using Android.Bluetooth;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using Java.Lang.Reflect;
using Microcharts.Maui;
using Microsoft.Extensions.DependencyInjection;
using OxyPlot.Maui.Skia;
using MelneLin.Helper;
using MelneLin.Platforms.Android;
using MelneLin.Services.Bluetooth;
using SkiaSharp.Views.Maui.Controls.Hosting;
using ZXing.Net.Maui.Controls;
using ButtonHandler = Microsoft.Maui.Handlers.ButtonHandler;

namespace MelneLin;

/// <summary>
/// Builds the app container once per process. It also installs process-wide crash logging and a
/// mapping for all buttons.
/// </summary>
public static class MauiProgram
{
    const string LogFileName = "errors.log";
    /// <summary>
    /// Resolved on every write to AppDataDirectory/errors.log. Entries are appended and never
    /// trimmed here.
    /// </summary>
    static string LogFilePath =>
        Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, LogFileName);



    public static MauiApp CreateMauiApp()
    {

        var builder = MauiApp.CreateBuilder();
        // App is built through a factory so it gets the service provider.
        builder
            .UseSkiaSharp()
            .UseOxyPlotSkia()
            .UseMicrocharts()
            .UseMauiCommunityToolkit()
            .UseBarcodeReader()
            .UseMauiApp<App>(sp => new App(sp))
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("NotoSerifKR-VariableFont_wght.ttf", "NotoSerifKRVariableFontwght");
                fonts.AddFont("NotoSansArabic-VariableFont_wdth_wght.ttf", "NotoSansArabicVariableFontwdthwght");
                fonts.AddFont("arial-unicode-ms.ttf", "Arial Unicode MS");
                fonts.AddFont("Tahoma.ttf", "Tahoma");


            });


      





        // All services are singletons, shared by every page for the app's lifetime.
        builder.Services.AddSingleton<IToastMessage, MessageHelpers>();
        builder.Services.AddSingleton<IDataManagement, DataManagement>();

        builder.Services.AddSingleton<IBatteryHelper, BatteryHelper>();

        // Choose the right Bluetooth manager based on Android version
        if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S) // Android 12+
        {
            builder.Services.AddSingleton<IBluetoothManager, BluetoothManagerModern>();
        }
        else // Legacy Android (5.1 - 11)
        {
            builder.Services.AddSingleton<IBluetoothManager, BluetoothManagerLegacy>();
        }

        // Register BluetoothUIController
        builder.Services.AddSingleton<BluetoothUIController>();

        // Handle global exceptions
        AppDomain.CurrentDomain.UnhandledException += (s, e) =>
        {
            // ExceptionObject need not be an Exception, so the else branch logs its string form
            // instead.
            if (e.ExceptionObject is Exception ex)
            {
                Console.WriteLine($"[UNHANDLED] {ex.GetType()}: {ex.Message}");
                Console.WriteLine(ex.StackTrace);


                LogToFile($"[UNHANDLED] {ex}");
            }
            else
            {
                Console.WriteLine($"[UNHANDLED] Non-Exception object: {e.ExceptionObject}");
                LogToFile($"[UNHANDLED\u200A—\u200Anon-Exception] {e.ExceptionObject}");
            }
        };
        TaskScheduler.UnobservedTaskException += (s, e) =>
        {
            Console.WriteLine($"[UNOBSERVED TASK] {e.Exception.GetType()}: {e.Exception.Message}");
            Console.WriteLine(e.Exception.StackTrace);
            LogToFile($"[UNOBSERVED TASK] {e.Exception}");
            // Marked observed after logging so the runtime treats the task fault as handled.
            e.SetObserved();
        };

        // This applies to every Button handler and clears the native foreground drawable.
        ButtonHandler.Mapper.AppendToMapping("NoRipple", (handler, view) =>
        {
#if ANDROID
            handler.PlatformView.Foreground = null;
#endif
        });
        return builder.Build();


    }
    

    /// <summary>
    /// Prefixes local time to the millisecond and adds a newline. Failures are ignored so a logging
    /// error cannot throw from inside the crash handlers.
    /// </summary>
    static void LogToFile(string text)
    {
        try
        {
            var timestamped = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}{Environment.NewLine}";
            File.AppendAllText(LogFilePath, timestamped);
        }
        catch
        {
            // swallow logging errors
        }
    }
}
