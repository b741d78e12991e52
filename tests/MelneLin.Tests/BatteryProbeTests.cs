using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using StandIn;
using static MelneLin.Tests.BluetoothTests;
using static MelneLin.Tests.PhoneApp;

namespace MelneLin.Tests;

/// <summary>Issue 6: the battery levels and the live probe check, from the options popup.</summary>
public class BatteryProbeTests
{
    /// <summary>
    /// Opens the battery popup from the options menu, takes every label's text, then closes the
    /// popup so the next step starts with no popups.
    /// </summary>
    static async Task<List<string>> BatteryTexts()
    {
        await Options(AppResources.battery);
        await Until(() => Popups.FirstOrDefault() is ShowBatteryPopup, "the battery popup");
        // The popup breaks its texts into lines that fit the screen.
        var texts = Ui(() => Screen().OfType<Label>().Select(l => l.Text.Replace('\n', ' ')).ToList());
        Tap(AppResources.ok);
        await Until(() => !Popups.Any(), "the popups closed");
        return texts;
    }

    /// <summary>
    /// Counts how many times a BasePage was shown (the launch is the first), not whether one is
    /// showing now.
    /// </summary>
    static int BasePagesShown() => PhoneLog.OfKind("page").Count(e => e.Text == nameof(BasePage));

    static List<string> ProbeTexts() => Ui(() => Screen().OfType<Label>().Select(l => l.Text).ToList());

    [Fact]
    public async Task The_battery_popup_shows_the_reel_voltage_and_the_phone_level_or_that_the_reply_did_not_parse()
    {
        // 11.86 V is expected as "11.9", so the voltage is shown to one decimal.
        await StartConnected(() => { Reel.BatteryVoltage = 11.86; PhoneSettings.BatteryLevel = 63; });
        await Connected();

        var texts = await BatteryTexts();
        Assert.Contains(string.Format(AppResources.reel_v, "11.9"), texts);
        Assert.Contains(AppResources.reader + "63%", texts);

        // The reply is changed mid-session, so the second popup shows the failure text while the
        // connection itself stays up.
        Reel.BatteryReply = "ERR\r\n";
        Assert.Contains(AppResources.probe_disconnected + ": " + AppResources.Failed_to_communicate, await BatteryTexts());
    }

    [Fact]
    public async Task The_probe_check_shows_A_and_B_in_each_unit_with_their_stability_and_keeps_the_reel_busy()
    {
        int reads = 0;
        // Reads alternate between A = 1250 and 1350, and B stays at -500, so B's stability is
        // expected as "0.000".
        await StartConnected(() => Probe.Profile = _ => (reads++ % 2 == 0 ? 1250 : 1350, -500));
        await Connected();

        await Options(AppResources.probe);
        await Phone.WaitForPage<ProbeCheckPage>();
        // Alternating 25.00 / 27.00 mm over 20 samples: 1 mm from their mean.
        await Until(() => ProbeTexts().Contains("1.000"), "the A stability");
        var mm = ProbeTexts();
        Assert.Contains("0.000", mm);
        Assert.True(mm.Contains("+25.00") || mm.Contains("+27.00"));
        Assert.Contains("-10.00", mm);

        Probe.Profile = _ => (1250, -500);
        // Each entry is the unit expected after tapping the current unit label, with A and B in
        // it. The cycle runs mm, inch, English, metric, native, then back to mm.
        var expected = new[] { (AppResources.inch, "+1.200", "-0.480"), (AppResources.digi_english, "+1,000", "-400"),
            (AppResources.digi_metric, "+1,250", "-500"), (AppResources.digi_native, "+1,250", "-500"), (AppResources.mm, "+25.00", "-10.00") };
        var unit = AppResources.mm;
        foreach (var (next, a, b) in expected)
        {
            Tap(unit);
            unit = next;
            await Until(() => ProbeTexts() is var t && t.Contains(next) && t.Contains(a) && t.Contains(b), $"A {a} and B {b} in {next}");
        }

        // The battery popup is opened while the probe check still runs, so the reel is expected to
        // report itself busy instead of giving a voltage.
        var texts = await BatteryTexts();
        Assert.Contains(AppResources.Reel_Bluetooth_busy, texts);
    }

    [Fact]
    public async Task On_an_Arabic_phone_the_probe_check_shows_the_sign_after_each_reading_and_their_stability()
    {
        await StartConnected(() => { PhoneSettings.Locale = "ar-SA"; Probe.Profile = _ => (1250, -500); });
        await Connected();

        await Options(AppResources.probe);
        await Phone.WaitForPage<ProbeCheckPage>();
        // The expected strings come from ToString in the current culture, so they match the
        // phone's Arabic formatting; the plus sign is expected after the number.
        await Until(() => ProbeTexts().Contains(0.0.ToString("F3")), "the A stability, over 20 readings");
        Assert.Contains(25.0.ToString("0.00") + "+", ProbeTexts());
        Assert.Contains((-10.0).ToString("0.00"), ProbeTexts());
        Assert.Empty(PhoneLog.OfKind("alert"));
    }

    [Fact]
    public async Task A_silent_reel_times_out_to_BasePage_and_the_probe_check_without_a_connection_alerts()
    {
        // The reel sends no battery reply, so the battery request has to end by timing out.
        await StartConnected(() => PhoneSettings.ReelSilentToBattery = true);
        await Connected();

        await Options(AppResources.battery);
        await PhoneLog.WaitFor("alert", AppResources.Bluetooth_comms_timed_out);
        // A count of 2 means a second BasePage was shown after the launch one.
        await Until(() => BasePagesShown() == 2 && Phone.CurrentPage is BasePage, "a new BasePage");
        // The wait has ended: the options popup is closed and the battery popup says the reel did not answer.
        await Until(() => Popups.SingleOrDefault() is ShowBatteryPopup, "only the battery popup");
        Assert.Contains(string.Format(AppResources.reel, AppResources.not_connected), Ui(() => Screen().OfType<Label>().Select(l => l.Text.Replace('\n', ' ')).ToList()));
        Tap(AppResources.ok);
        await Until(() => !Popups.Any(), "the popups closed");

        // Tapping the green icon disconnects, so the probe check is then opened without a
        // connection.
        Tap("🟢");
        await Until(() => Status == AppResources.disconnected, "disconnected");
        await Options(AppResources.probe);
        await PhoneLog.WaitFor("alert");
        await Until(() => BasePagesShown() == 3, "back to BasePage");
        Assert.IsType<BasePage>(Phone.CurrentPage);
        // The alert must come before any navigation, since ProbeCheckPage never appears in the
        // page log.
        Assert.DoesNotContain(PhoneLog.OfKind("page"), e => e.Text == nameof(ProbeCheckPage));
    }
}
