/*
 * Saves an inclinometer and one survey through DataHandling directly, then drives the send page's
 * share and empty-outbox buttons and the settings form for e-mail addresses. The outbox contents
 * are checked through DataHandling, and the share sheet and alerts are checked through PhoneLog.
 */
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using StandIn;
using static MelneLin.Tests.PhoneApp;

namespace MelneLin.Tests;

public class SendTests
{
    [Fact]
    public async Task Share_hands_the_saved_survey_to_the_share_sheet_and_empty_outbox_deletes_it()
    {
        await StartAsync();
        var data = new DataHandling();
        // Top 1, bottom 2 and interval 1 give rows at 1 and 2, which are the keys of the readings
        // below.
        var model = new InclinometerModel { Site = "S", Inclinometer = "I1", TopDepth = 1, BottomDepth = 2, Interval = 1, DepthUnit = AppResources.meters, DisplayUnit = AppResources.mm };
        Assert.True(await data.SaveInclinometerAsync(model, false, "", ""));
        var readings = new Dictionary<double, SurveyData>
        {
            [1] = new() { _a0NativeData = 120, _a180NativeData = -110, _b0NativeData = 30, _b180NativeData = -25 },
            [2] = new() { _a0NativeData = 140, _a180NativeData = -130, _b0NativeData = 35, _b180NativeData = -30 },
        };
        await data.SaveInclinometerDataAsync(readings, "S-I1.dux", 2, 2, "", "Ann");
        // Saving one survey leaves exactly one outbox file, which is the file the share sheet must
        // receive.
        string outboxFile = Assert.Single(await data.GetOutboxFilesAsync());

        Tap(AppResources.send);
        await Phone.WaitForPage<ShareFilesPage>();
        Tap(AppResources.share);
        var shared = await PhoneLog.WaitFor("share");
        Assert.Equal(AppResources.share + ": " + outboxFile, shared.Text);

        Tap(AppResources.empty_outbox);
        await PhoneLog.WaitFor("alert", AppResources.output_files_deleted);
        Assert.Empty(await data.GetOutboxFilesAsync());
        // Emptying the outbox deletes only outbox files; the inclinometer's .dux stays.
        Assert.True(File.Exists(Path.Combine(data.GetInclinometerDataFolder(), "S-I1.dux")));

        Tap(AppResources.share);
        await PhoneLog.WaitFor("alert", AppResources.share_no_file);
        Tap(AppResources.empty_outbox);
        await PhoneLog.WaitFor("alert", AppResources.delete_no_file);
        // With the outbox empty both buttons alert instead, and no second share happens.
        Assert.Single(PhoneLog.OfKind("share"));

        Tap("navigation_cancel_dark");
        await Phone.WaitForPage<BasePage>();
    }

    [Fact]
    public async Task A_bad_email_address_is_refused_in_red_and_good_ones_are_kept()
    {
        await StartAsync();
        await SettingsTests.Option(AppResources.share);
        await Phone.WaitForPage<SetEmailAddressPage>();
        var entries = Ui(() => Screen().OfType<Entry>().ToArray());
        Assert.Equal(5, entries.Length);

        Type(entries[0], "ann@site.com");
        Type(entries[1], "bob@site");
        Tap("ic_action_done_dark");
        await PhoneLog.WaitFor("toast", AppResources.email_validation);
        // The second address is refused: its entry turns red and the page stays.
        Assert.Equal(Colors.Red, entries[1].TextColor);
        Assert.IsType<SetEmailAddressPage>(Phone.CurrentPage);

        Type(entries[1], "bob@site.org");
        // Blank entries between addresses are allowed, and the fifth entry is filled.
        Type(entries[4], "eve@office.net");
        Tap("ic_action_done_dark");
        await PhoneLog.WaitFor("toast", AppResources.saved);
        await Phone.WaitForPage<BasePage>();

        await SettingsTests.Option(AppResources.share);
        await Phone.WaitForPage<SetEmailAddressPage>();
        // The saved addresses can show after the page does, so the test waits for the last entry
        // before reading all five in their saved places.
        await Until(() => Screen().OfType<Entry>().Last().Text == "eve@office.net", "the saved addresses");
        Assert.Equal(new[] { "ann@site.com", "bob@site.org", "", "", "eve@office.net" },
            Ui(() => Screen().OfType<Entry>().Select(e => e.Text ?? "").ToArray()));
    }
}
