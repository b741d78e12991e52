/*
 * Runs whole inclinometer surveys of Quarry-IN1 on the survey page and checks the rows written to
 * its .dux file or its bookmark. StartSurveyAsync prepares each test: it stores the last device,
 * saves survey control values, adds an optional user, saves the inclinometer, lowers the Probe to
 * 1.5 and opens the survey from the list. PressAsync taps a button only once WaitButton sees it on
 * a SurveyPage with no popup. TapAtAsync alternates a tap with pulling the Probe to the next
 * depth. Row builds the expected lines from the same Probe profile that the app reads.
 */
using System.Globalization;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.Bluetooth;
using MelneLin.Services.DataBase;
using StandIn;
using static MelneLin.Tests.PhoneApp;

namespace MelneLin.Tests;

/// <summary>Surveys of Quarry-IN1 (0.5 to 1.5 m every 0.5 m, mm) with the simulated probe.</summary>
public class SurveyTests
{
    /// <summary>
    /// Site and inclinometer joined by a hyphen; used as the list entry, the .dux file name and the
    /// bookmark key.
    /// </summary>
    internal const string Name = "Quarry-IN1";

    [Fact]
    public async Task A_tap_survey_saves_both_faces_under_the_active_user_then_opens_the_plots()
    {
        await StartSurveyAsync("Ann");
        await SurveyBothFacesAsync();

        var survey = (await new DataHandling().GetInclinometerFileDataAsync(Name)).Split('\n');
        // The thirteenth comma-separated field of the header line holds the active user, Ann here.
        Assert.Equal("Ann", survey[0].Split(',')[12]);
        // Skip(1) drops the header, and each depth 0.5, 1.0 and 1.5 must have both faces read.
        Assert.Equal(new[] { 0.5, 1.0, 1.5 }.Select(d => Row(d, true, true)), survey.Skip(1));
        // The file must pass DuxValidator with no errors, and finishing with done leaves no
        // bookmark.
        Assert.Empty(DuxValidator.Validate(DuxPath));
        Assert.False(new DataHandling().IsFileBookmarked(Name));
    }

    [Fact]
    public async Task Hands_free_stores_the_stable_reading_when_the_probe_is_pulled_then_waits_at_the_next_depth()
    {
        await StartSurveyAsync();
        // The tap-mode page is captured because switching the mode must show a new SurveyPage.
        var tapSurvey = Phone.CurrentPage;
        Tap("ic_action_overflow_dark");
        await Until(() => Popups.FirstOrDefault() is OptionPopupPage, "the options");
        Tap(AppResources.survey_mode);
        await Until(() => Popups.FirstOrDefault() is SurveyModePopupPage && Screen().OfType<RadioButton>().Any(r => r.IsChecked), "the survey modes");
        Check(AppResources.hands_free);
        Tap(AppResources.ok);
        await Until(() => Phone.CurrentPage is SurveyPage page && page != tapSurvey, "the survey page again");
        await PressAsync(AppResources.start_0_pass);
        await WaitButton(AppResources.pull);
        // Pulling from 1.5 to 1.0 over 800 ms stores the stable reading at 1.5, moves the depth to
        // 1 and waits there for the next pull.
        await Probe.Pull(1.0, TimeSpan.FromMilliseconds(800));
        await Until(() => Depth() == "1", "the next depth");
        await WaitButton(AppResources.pull);
        // Only 1.5 has its 0 face read; the other fields stay empty, as Row writes them by
        // default.
        Assert.Equal([Row(0.5, false, false), Row(1.0, false, false), Row(1.5, true, false)], await BookmarkRowsAsync());
    }

    [Fact]
    public async Task The_stepper_moves_the_depth_and_the_unit_changes_only_the_display()
    {
        await StartSurveyAsync();
        await PressAsync(AppResources.start_0_pass);
        await WaitButton(AppResources.tap);
        // 1080 px at density 2.625 is 411 units wide: a phone, not a tablet, so the smaller reading font.
        Assert.Equal(30, Find<Button>(b => b.StyleId == "surveyDepthButton").FontSize);
        // Tapping mm switches the display to digi metric, so the label shows the A value of the
        // profile at 1.5 with a plus sign, for example +12 when a is 12.
        Tap(AppResources.mm);
        var (a, _) = Probe.Profile(1.5);
        await Until(() => Screen().OfType<Label>().Any(l => l.Text == "+" + a), "the reading in digi metric");
        Assert.Contains(Screen().OfType<Label>(), l => l.Text == AppResources.digi_metric);

        // Holding the depth button brings up an OK button within 3 s; Step(1.0) picks 1.0, and the
        // Probe is lowered to match before OK.
        await HoldAsync(Depth());
        await WaitButton(AppResources.ok, 3);
        Step(1.0);
        Probe.LowerTo(1.0);
        Tap(AppResources.ok);
        await TapAtAsync(0.5);

        // Only 1.0 has its 0 face read, so the stepper skipped 1.5 without a reading.
        Assert.Equal([Row(0.5, false, false), Row(1.0, true, false), Row(1.5, false, false)], await BookmarkRowsAsync());
    }

    [Fact]
    public async Task A_bookmark_resumes_at_the_next_depth_with_the_earlier_readings_and_new_starts_again()
    {
        await StartSurveyAsync();
        await PressAsync(AppResources.start_0_pass);
        // Reading at 1.5 and pulling to 1.0, then bookmarking, leaves the survey stopped at 1.0.
        await TapAtAsync(1.0);
        await PauseAsync(AppResources.bookmark);
        await Phone.WaitForPage<BasePage>();

        await OpenFromListAsync();
        await Until(() => Popups.FirstOrDefault() is StartSurveyPopupPage, "the start survey popup");
        Tap(AppResources.ok);
        // OK in the start popup resumes at depth 1, the depth after the last stored reading.
        await WaitButton(AppResources.tap);
        Assert.Equal("1", Ui(Depth));
        await TapAtAsync(0.5);
        // The bookmark holds 1.5 from before and 1.0 from now, with 0.5 still empty.
        Assert.Equal([Row(0.5, false, false), Row(1.0, true, false), Row(1.5, true, false)], await BookmarkRowsAsync());

        await PauseAsync(AppResources.bookmark);
        await Phone.WaitForPage<BasePage>();
        await OpenFromListAsync();
        await Until(() => Popups.FirstOrDefault() is StartSurveyPopupPage, "the start survey popup");
        // Choosing new starts again from start_0_pass and removes the bookmark.
        Check(AppResources.new_label);
        Tap(AppResources.ok);
        await WaitButton(AppResources.start_0_pass);
        Assert.False(new DataHandling().IsFileBookmarked(Name));
    }

    [Fact]
    public async Task Abandon_deletes_the_bookmark_and_done_saves_what_was_read()
    {
        await StartSurveyAsync();
        await PressAsync(AppResources.start_0_pass);
        await TapAtAsync(1.0);
        // Abandon returns home and removes the bookmark.
        await PauseAsync(AppResources.abandon);
        await Phone.WaitForPage<BasePage>();
        Assert.False(new DataHandling().IsFileBookmarked(Name));

        // The Probe is put back at the bottom because the first run left it at 1.0.
        Probe.LowerTo(1.5);
        await OpenFromListAsync();
        await PressAsync(AppResources.start_0_pass);
        await TapAtAsync(1.0);
        await PauseAsync(AppResources.done);
        await Phone.WaitForPage<PlotDataPage>();
        // The bookmark is polled rather than asserted at once, as it may be removed after the plot
        // page appears.
        await Until(() => !new DataHandling().IsFileBookmarked(Name), "the bookmark deleted");
        var survey = (await new DataHandling().GetInclinometerFileDataAsync(Name)).Split('\n');
        // Done with only 1.5 read saves the file with "0" in every unread field, unlike the empty
        // fields of a bookmark.
        Assert.Equal([Row(0.5, false, false, "0"), Row(1.0, false, false, "0"), Row(1.5, true, false, "0")], survey.Skip(1));
    }

    [Fact]
    public async Task Without_the_probe_or_the_inclinometer_record_the_survey_stops_with_the_error()
    {
        await StartSurveyAsync();
        Tap("ic_action_overflow_dark");
        await Until(() => Popups.FirstOrDefault() is OptionPopupPage, "the options");
        // After disconnecting from the options, starting the pass gives the not-connected alert
        // and leads back to BasePage.
        Tap(AppResources.bluetooth_disconnect);
        await Until(() => !App.Services.GetService<BluetoothUIController>()!.IsConnected, "the disconnect");
        await PressAsync(AppResources.start_0_pass);
        await PhoneLog.WaitFor("alert", AppResources.Device_Not_Connected);
        await Phone.WaitForPage<BasePage>();
        // Opening the survey while disconnected gives the communication error toast and stays on
        // the list.
        await OpenFromListAsync();
        await PhoneLog.WaitFor("toast", AppResources.communication_error);
        Assert.IsType<InclinometerListPage>(Phone.CurrentPage);

        // RestartAsync reconnects to the stored device, as the wait confirms.
        await RestartAsync();
        await Until(() => App.Services.GetService<BluetoothUIController>()!.IsConnected, "the reconnect");
        // The file is renamed (in Downloads, by a file manager) while survey control is open over the survey.
        await OpenFromListAsync();
        await WaitButton(AppResources.start_0_pass);
        Tap("ic_action_overflow_dark");
        await Until(() => Popups.FirstOrDefault() is OptionPopupPage, "the options");
        Tap(AppResources.survey_control);
        await Phone.WaitForPage<SurveyControlPage>();
        // With the .dux file moved away while survey control is open, returning to the survey ends
        // in the error alert and the list page.
        File.Move(DuxPath, DuxPath + ".old");
        Tap("navigation_cancel_dark");
        await PhoneLog.WaitFor("alert", AppResources.error);
        await Phone.WaitForPage<InclinometerListPage>();
    }

    // A .dux row: depth, A0, A180, B0, B180 in native digits from the probe's profile; unread faces as given.
    internal static string Row(double depth, bool face0, bool face180, string unread = "")
    {
        // Each 180 value is the matching Offset180 minus the 0 value; for example, a = 40 with oa
        // = 100 gives A180 = 60.
        var ((a, b), (oa, ob)) = (Probe.Profile(depth), Probe.Offset180);
        // Invariant culture keeps the written numbers independent of the culture the tests run
        // under, so 0.5 is written as 0.5.
        string R(bool read, int v) => read ? v.ToString(CultureInfo.InvariantCulture) : unread;
        return string.Join(",", depth.ToString(CultureInfo.InvariantCulture), R(face0, a), R(face180, oa - a), R(face0, b), R(face180, ob - b));
    }

    /// <summary>
    /// The .dux file sits in the app's inclinometer data folder, named after Name.
    /// </summary>
    internal static string DuxPath => Path.Combine(new DataHandling().GetInclinometerDataFolder(), Name + ".dux");

    /// <summary>
    /// [2..] drops the first two bookmark lines, so only the depth rows are compared with Row.
    /// </summary>
    static async Task<string[]> BookmarkRowsAsync() => (await new DataHandling().GetBookmarkDataAsync(Name))[2..];

    /// <summary>Reconnected, short lockouts (and the active user, the phone's locale) set, Quarry-IN1 saved, the probe at the bottom, the survey page open.</summary>
    internal static async Task StartSurveyAsync(string? user = null, string? locale = null)
    {
        await StartAsync(() =>
        {
            PhoneSettings.Locale = locale;
            BluetoothMemory.SaveLastDeviceAddress(Phone.BondedAddress);
            BluetoothMemory.SaveLastDeviceName(Phone.BondedName);
        });
        await Until(() => App.Services.GetService<BluetoothUIController>()!.IsConnected, "the reconnect");
        // Survey control is saved as record 1 after the reconnect and before the survey page
        // opens.
        await new SurveyControlDB().SaveItemAsync(new SurveyControlModel { ID = 1, Stability = 0.01, Motion = 0.3, TapLockout = 0.2, PullLockout = 0.5 });
        if (user != null)
            await new UserDB().SaveItemAsync(new UserDetails { UserName = user, IsEnabled = true });
        Assert.True(await new DataHandling().SaveInclinometerAsync(new InclinometerModel
        {
            Site = "Quarry", Inclinometer = "IN1", Description = "pit", TopDepth = 0.5, BottomDepth = 1.5, Interval = 0.5,
            DepthUnit = AppResources.meters, DisplayUnit = AppResources.mm
        }, false, "", ""));
        // The probe starts at the bottom depth, 1.5 m, where each pass begins.
        Probe.LowerTo(1.5);
        await OpenFromListAsync();
        await WaitButton(AppResources.start_0_pass);
    }

    /// <summary>Both passes in tap mode, the probe pulled up from 1.5 to 0.5 m on each face, then done and the plots.</summary>
    internal static async Task SurveyBothFacesAsync()
    {
        await PressAsync(AppResources.start_0_pass);
        // Taps at 1.5, pulls to 1.0, taps, pulls to 0.5, taps, then stops at the 0.
        await TapAtAsync(1.0, 0.5, 0);
        await PressAsync(AppResources.end_0_pass);
        // Turn, then LowerTo(1.5), puts the Probe back at the bottom on the other face for the 180
        // pass.
        Probe.Turn();
        Probe.LowerTo(1.5);
        await PressAsync(AppResources.start_180_pass);
        await TapAtAsync(1.0, 0.5, 0);
        await PressAsync(AppResources.end_180_pass);
        await PressAsync(AppResources.done);
        await Phone.WaitForPage<PlotDataPage>();
    }

    /// <summary>Taps Quarry-IN1 in the survey list.</summary>
    static async Task OpenFromListAsync()
    {
        Tap(AppResources.survey);
        await Phone.WaitForPage<InclinometerListPage>();
        // No wait follows the tap, because callers expect different results: the survey page, a
        // popup or an error.
        Tap(Name);
    }

    internal static async Task PressAsync(string text)
    {
        // Waiting first keeps the tap from landing before the button exists or while a popup
        // covers the page.
        await WaitButton(text);
        Tap(text);
    }

    /// <summary>
    /// The wait lasts 15 s by default and needs a SurveyPage, no popup and a button with exactly
    /// that text.
    /// </summary>
    internal static Task WaitButton(string text, int seconds = 15) => Until(() => Phone.CurrentPage is SurveyPage && !Popups.Any() &&
        Screen().OfType<Button>().Any(b => b.Text == text), "the button " + text, seconds);

    /// <summary>
    /// The depth is the depth button's text, for example "1" at 1.0 m.
    /// </summary>
    static string Depth() => Find<Button>(b => b.StyleId == "surveyDepthButton").Text;

    /// <summary>Taps each stable reading, then pulls the probe up to the next depth (0: none).</summary>
    internal static async Task TapAtAsync(params double[] nextDepths)
    {
        foreach (var next in nextDepths)
        {
            await PressAsync(AppResources.tap);
            // A 0 ends the list after its tap, with no pull.
            if (next == 0) return;
            // Waiting for the depth button to show the next depth confirms the tap was taken
            // before the probe moves; 1.0 is compared as "1".
            await Until(() => Depth() == next.ToString(), "the next depth");
            await Probe.Pull(next, TimeSpan.FromMilliseconds(300));
        }
    }

    static async Task PauseAsync(string choice)
    {
        Tap("pause_dark");
        // Pause must bring up HaltingSurveyPopupPage before the choice (bookmark, abandon or done)
        // is checked and confirmed with OK.
        await Until(() => Popups.FirstOrDefault() is HaltingSurveyPopupPage, "the pause popup");
        Check(choice);
        Tap(AppResources.ok);
    }
}
