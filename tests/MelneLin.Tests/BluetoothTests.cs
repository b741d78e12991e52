/*
 * Checks connecting to the reel and probe through the device list, the status icon and the options
 * menu, including pairing, the legacy manager and failures. Each test starts the app through
 * StartAsync, acts through taps, and waits on BasePage's status label and icon or on the phone
 * log. The helpers Status, Connected, StartConnected and Options are internal so that
 * BatteryProbeTests can use them through a static import.
 */
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.Bluetooth;
using StandIn;
using static MelneLin.Tests.PhoneApp;

namespace MelneLin.Tests;

/// <summary>Issue 5: connecting to the reel and probe, and reading what they are.</summary>
public class BluetoothTests
{
    /// <summary>BasePage's connection status line and icon.</summary>
    static string BaseLabel(string name) => Ui(() => (Phone.CurrentPage as BasePage)?.FindByName<Label>(name).Text ?? "");
    /// <summary>
    /// The status text is an empty string while another page is on top, so conditions built on it
    /// simply wait.
    /// </summary>
    internal static string Status => BaseLabel("StatusLabel");

    /// <summary>
    /// Both the status text and the green icon must agree before a test goes on.
    /// </summary>
    internal static Task Connected(string name = Phone.BondedName) => Until(
        () => Status.Contains(AppResources.Connected_to + " " + name) && BaseLabel("ConnectionIcon") == "🟢", "connected to " + name, 20);

    /// <summary>
    /// The bonded reel is stored as the last device, so the app can connect to it with no tap from
    /// the list, and Connected then waits for that. The caller's setup runs after this, so it can
    /// change devices or phone settings on top of it.
    /// </summary>
    internal static Task StartConnected(Action? setup = null) => StartAsync(() =>
    {
        BluetoothMemory.SaveLastDeviceAddress(Phone.BondedAddress);
        BluetoothMemory.SaveLastDeviceName(Phone.BondedName);
        setup?.Invoke();
    });

    /// <summary>The user opens the overflow menu and taps an entry.</summary>
    internal static async Task Options(string entry)
    {
        // The overflow icon is found by its image name, since it has no text.
        Tap("ic_action_overflow_dark");
        await Until(() => Popups.FirstOrDefault() is OptionPopupPage, "the options popup");
        Tap(entry);
    }

    static async Task TapInList(string name)
    {
        Tap("🔍");
        // Waits for the scan to list the device before tapping it, since tapping earlier would
        // find no such label.
        await Until(() => Screen().OfType<Label>().Any(l => l.Text == name), name + " in the device list");
        Tap(name);
    }

    static async Task<List<string>> AboutValues()
    {
        await Options(AppResources.about);
        await Phone.WaitForPage<AboutPage>();
        return Ui(() => Screen().OfType<Label>().Select(l => l.Text).ToList());
    }

    [Fact]
    public async Task Connecting_from_the_list_keeps_the_device_and_About_shows_what_the_reel_and_probe_sent()
    {
        // Each value is unusual, so finding it on the About page shows it was read from the device
        // and not filled in by the app.
        await StartAsync(() => { Probe.Serial = "SN-5501-X"; Reel.Firmware = "REEL 9.41"; Probe.CalibrationDate = "2031-02-27"; });

        await TapInList(Phone.BondedName);
        await Until(() => Status.StartsWith(AppResources.Connecting_to), "connecting");
        await Connected();
        // A successful connection from the list saves the device's address.
        Assert.Equal(Phone.BondedAddress, BluetoothMemory.GetLastDeviceAddress());

        var about = await AboutValues();
        Assert.Contains(AppInfo.Current.VersionString, about);
        Assert.Contains(Phone.BondedName, about);
        Assert.Contains("REEL 9.41", about);
        Assert.Contains("SN-5501-X", about);
        Assert.Contains("2031-02-27", about);
        Assert.Contains(Probe.System, about);
        Assert.Contains(Probe.GaugeLength, about);
    }

    [Fact]
    public async Task Tapping_an_unbonded_device_pairs_it_then_connects()
    {
        await StartAsync();

        await TapInList(Phone.UnbondedName);
        // An unbonded device first shows the pairing status, then the normal connecting steps.
        await Until(() => Status.StartsWith(AppResources.Pairing_with), "pairing");
        await Connected(Phone.UnbondedName);
        await PhoneLog.WaitFor("bluetooth", Phone.UnbondedName + " bond state Bonded");
        Assert.Equal(Phone.UnbondedAddress, BluetoothMemory.GetLastDeviceAddress());
    }

    [Fact]
    public async Task The_legacy_manager_reconnects_by_the_icon_and_reads_the_probe_again()
    {
        // SDK level 30 makes the app resolve the legacy Bluetooth manager, as the next line
        // checks.
        await StartConnected(() => PhoneSettings.SdkLevel = 30);
        Assert.IsType<BluetoothManagerLegacy>(App.Services.GetService<IBluetoothManager>());
        await Connected();

        Tap("🟢");
        await Until(() => Status == AppResources.disconnected, "disconnected");
        // The serial is changed while disconnected, so the About page can only show it if the
        // reconnect read the probe again.
        Probe.Serial = "SN-AFTER-RECONNECT";
        Tap("🔴");
        await Connected();
        await Until(() => BluetoothReelInfo.SerialNumber == Probe.Serial, "the probe read again");
        Assert.Contains("SN-AFTER-RECONNECT", await AboutValues());

        // Location refused: Android 11 will not start discovery, and the list shows the bonded reel.
        Tap("navigation_cancel_dark");
        await Phone.WaitForPage<BasePage>();
        PhoneSettings.RefusePermissions = true;
        Tap("🔍");
        // With permissions refused, the legacy path must still list the bonded reel.
        await Until(() => Screen().OfType<Label>().Any(l => l.Text == Phone.BondedName), Phone.BondedName + " in the device list");
    }

    [Fact]
    public async Task The_options_entry_disconnects_and_reconnects_behind_its_spinner()
    {
        await StartConnected();
        await Connected();

        await Options(AppResources.bluetooth_disconnect);
        await Until(() => Status == AppResources.disconnected && !Popups.Any(), "disconnected");

        await Options(AppResources.bluetooth_connection);
        // Reconnecting from the options menu shows a spinner and a toast, and the spinner closes
        // only after the connection is up.
        await PhoneLog.WaitFor("popup", nameof(SpinnerPopupPage));
        await PhoneLog.WaitFor("toast", AppResources.establish_connection);
        await Connected();
        await PhoneLog.WaitFor("popup", nameof(SpinnerPopupPage) + " closed");
    }

    [Fact]
    public async Task A_failed_connection_nothing_found_and_About_without_a_connection_alert()
    {
        await StartAsync(() => PhoneSettings.ConnectionFails = true);

        await TapInList(Phone.BondedName);
        await PhoneLog.WaitFor("alert", AppResources.Connection_attempt_failed + " " + Phone.BondedName);
        await Until(() => Status == AppResources.disconnected, "the status back to disconnected");
        // A failed connection leaves no last-device address saved.
        Assert.Equal("", BluetoothMemory.GetLastDeviceAddress());

        PhoneSettings.RefusePermissions = true;
        Tap("🔍");
        // On this default setup, refusing permissions leads to an alert instead of a list.
        await PhoneLog.WaitFor("alert", AppResources.No_paired_devices);

        await Options(AppResources.about);
        await PhoneLog.WaitFor("alert", AppResources.Failed_to_communicate);
        await Until(() => Phone.CurrentPage is BasePage && PhoneLog.OfKind("page").Last().Text == nameof(BasePage), "back to BasePage");
        // About without a connection alerts and returns to BasePage, so AboutPage never shows.
        Assert.DoesNotContain(PhoneLog.OfKind("page"), e => e.Text == nameof(AboutPage));
    }
}
