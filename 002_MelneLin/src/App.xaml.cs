using Microsoft.Extensions.DependencyInjection;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.Services.Bluetooth;
using MelneLin.Services.DataBase;

namespace MelneLin;

public partial class App : Application
{
    /// <summary>
    /// The app's services, set before any page is built; pages and view models resolve the
    /// Bluetooth manager and controller from here.
    /// </summary>
    public static IServiceProvider Services { get; private set; }

    /// <summary>
    /// Reads the phone's own battery level for the battery popup.
    /// </summary>
    public static IBatteryHelper _batteryHelper;

    /// <summary>
    /// Set once, so repeated calls to RemoveEntryBorders add no further mapping.
    /// </summary>
    private static bool _entryBordersRemoved;

    public App(IServiceProvider serviceProvider)
    {
        InitializeComponent();

        Services = serviceProvider;
        _batteryHelper = serviceProvider.GetService<IBatteryHelper>();
        Globals.ConnectedBluetoothManager = serviceProvider.GetService<IBluetoothManager>();

        ApplySavedTheme();
    }

    /// <summary>
    /// The app starts on the welcome page inside a navigation page, which MainPage then returns.
    /// </summary>
    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new NavigationPage(new WelcomePage()));
    }

    /// <summary>
    /// Large font for the live readings; tablets get a bigger one. TargetType suits both the
    /// labels and the buttons that bind it.
    /// </summary>
    public static Style DetermineLabelStyle()
    {
        double fontSize = DeviceHelper.GetDeviceType() == DeviceDisplayType.Small ? 30 : 40;

        var style = new Style(typeof(VisualElement));
        style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
        style.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
        return style;
    }

    /// <summary>
    /// Entries sit inside bordered frames, so the native underline is cleared. Safe to call from
    /// every page.
    /// </summary>
    public static void RemoveEntryBorders()
    {
        if (_entryBordersRemoved)
            return;
        _entryBordersRemoved = true;

        Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("NoBorder", (handler, view) =>
        {
#if ANDROID
            handler.PlatformView.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
#endif
        });
    }

    /// <summary>
    /// Applies the theme saved in ThemeDB row 1; with no saved row the system theme stays.
    /// </summary>
    private async void ApplySavedTheme()
    {
        ThemeModel theme = await new ThemeDB().GetItemAsync(1);
        if (theme != null)
            UserAppTheme = theme.IsLightTheme ? AppTheme.Light : AppTheme.Dark;
    }
}
