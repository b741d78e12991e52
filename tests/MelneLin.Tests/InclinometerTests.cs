/*
 * Drives the inclinometer list, the add/edit form and QR scanning by taps, then checks the .dux
 * files under Downloads/MelneLin/Inclinometers. The files are checked with DuxValidator, and the
 * alerts and toasts are checked through PhoneLog. Any files a test needs are written before launch
 * through StartAsync's callback and Write. The form helpers depend on the order of the entries on
 * screen: Fill types into them by index, and Refused checks that Done colours one field red and
 * stays on the form. Scan reaches the scanner through the options popup and shows the camera view
 * a QR picture of the text.
 */
using MelneLin.Helper;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using StandIn;
using ZXing.Net.Maui.Controls;
using static MelneLin.Tests.PhoneApp;

namespace MelneLin.Tests;

/// <summary>Issue 7: the inclinometer list, the add/edit form and adding by QR code.</summary>
public class InclinometerTests
{
    /// <summary>
    /// After site, inclinometer and description come A0 45, top 0.5, bottom 1.5, interval 0.5,
    /// depth unit Metres and display unit mm.
    /// </summary>
    const string Installation = "Installation,North,I1,Borehole,45,0.5,1.5,0.5,,,,,,,Metres,mm";
    /// <summary>
    /// One survey of this installation: three records and three rows at 0.5, 1 and 1.5 m, each with
    /// four readings.
    /// </summary>
    const string Survey = "Survey,2026-01-01 10:00:00,2,3,,45,0.5,1.5,0.5,Metres,mm,3,,2026-01-01 10:05:00,0\n0.5,10,-10,20,-20\n1,11,-11,21,-21\n1.5,12,-12,22,-22";

    [Fact]
    public async Task Adding_through_the_form_saves_a_file_the_validator_accepts_and_lists_it()
    {
        await StartAsync();
        Tap(AppResources.survey);
        await Phone.WaitForPage<InclinometerListPage>();
        Tap("new_dark");
        await Phone.WaitForPage<AddInclinometerPage>();

        // Interval 0.5, top 0.5 and bottom 3 in metric, giving rows at 0.5 m steps.
        Fill("North", "I1", "45", "0.5", "0.5", "3");
        Assert.Equal([AppResources.mm, AppResources.meters], [Entries()[4].Text, Entries()[5].Text]);
        TapView(Entries()[4]);
        // One tap on the display-unit entry changes it from mm to the digi metric unit before
        // saving.
        Assert.Equal(AppResources.digi_metric, Ui(() => Entries()[4].Text));
        Tap("ic_action_done_dark");

        await Phone.WaitForPage<InclinometerListPage>();
        await Until(() => ListButtons().Any(b => b.Text == "North-I1"), "North-I1 in the list");
        // An empty message list means the saved file passes every DuxValidator check.
        Assert.Empty(DuxValidator.Validate(DataFile("North-I1")));
    }

    [Fact]
    public async Task Done_refuses_each_bad_field_in_red_with_its_message_and_back_asks_first()
    {
        await StartAsync(() => Write("North-I1", Installation));
        Tap(AppResources.survey);
        await Phone.WaitForPage<InclinometerListPage>();
        Tap("new_dark");
        await Phone.WaitForPage<AddInclinometerPage>();

        // A metric interval off the 0.5 m steps, a top depth other than the interval (a survey's
        // rows would not be the bottom / top rows DuxValidator counts), then a name already taken.
        Fill("North", "I1", "45", "0.7", "0.5", "3");
        // Entry 6 is the interval.
        await Refused(AppResources.Interval_validation, AppResources.interval, 6);
        Fill("North", "I1", "45", "0.5", "1", "3");
        await Refused(AppResources.top_depth_validation_meter, AppResources.top_depth, 7);
        // The interval entry refused before is black again now that it holds 0.5.
        Assert.Equal(Colors.Black, Ui(() => Entries()[6].TextColor));
        Type(Entries()[7], "0.5");
        // With top 0.5 every field is valid except the name, which the North-I1 file written
        // before launch already takes; entry 1 is the inclinometer.
        await Refused(AppResources.inclinometer_already_exists, AppResources.inclinometer, 1);

        Back();
        await PhoneLog.WaitFor("alert", AppResources.backing_out);
        await Phone.WaitForPage<InclinometerListPage>();
        // Neither the refused Done taps nor backing out wrote over the existing file.
        Assert.Equal(Installation, File.ReadAllText(DataFile("North-I1")).Trim());
    }

    [Fact]
    public async Task Tapping_a_rejected_file_shows_its_messages_in_one_alert()
    {
        await StartAsync(() =>
        {
            Write("Bad-I1", Installation);
            // Bad-I10 gets more than one validator message, while Bad-I1 holds the valid
            // installation line under another file name.
            Write("Bad-I10", "Installation,Bad,I10,,400,0.5,3,0.5,,,,,,,Yards,cm");
            // From the top at 0 m: four rows, 0 to 1.5 m.
            Write("Top-I0", Installation.Replace("North,I1", "Top,I0").Replace(",0.5,1.5,", ",0,1.5,") + "\n"
                + Survey.Replace(",0.5,1.5,", ",0,1.5,").Replace(",3,,", ",4,,").Replace("\n0.5,", "\n0,9,-9,19,-19\n0.5,"));
        });
        Tap(AppResources.survey);
        await Phone.WaitForPage<InclinometerListPage>();

        Tap("Bad-I10");
        var messages = DuxValidator.Validate(DataFile("Bad-I10"));
        Assert.True(messages.Count > 1);
        // All of the validator's messages, joined by newlines, appear in a single alert.
        await PhoneLog.WaitFor("alert", string.Join(Environment.NewLine, messages));

        // Bad-I10 also contains "Bad-I1": the valid one is checked itself and goes on to the survey.
        Tap("Bad-I1");
        // With nothing connected, going on to the survey ends in the communication error toast.
        await PhoneLog.WaitFor("toast", AppResources.communication_error);
        Tap("Top-I0");
        await Until(() => PhoneLog.OfKind("toast").Count == 2, "Top-I0 accepted too");
        // Only Bad-I10 raised an alert; the other two files were accepted.
        Assert.Single(PhoneLog.OfKind("alert"));
    }

    [Fact]
    public async Task A_long_press_edits_and_renames_an_inclinometer_but_refuses_a_bookmarked_one()
    {
        await StartAsync(() =>
        {
            Write("North-I1", Installation + "\n" + Survey);
            Write("South-I2", Installation.Replace("North,I1", "South,I2"));
            // An empty file of the same name in Bookmarks is what marks South-I2 as bookmarked.
            File.WriteAllText(Path.Combine(PhoneSettings.DownloadsFolder, "MelneLin", "Bookmarks", "South-I2.dux"), "");
        });
        Tap(AppResources.survey);
        await Phone.WaitForPage<InclinometerListPage>();

        await HoldAsync("South-I2");
        await PhoneLog.WaitFor("alert", string.Format(AppResources.survey_bookmark_clear, "South-I2"));
        Assert.IsType<InclinometerListPage>(Phone.CurrentPage);
        // The release's click does not open the file as a tap would (no connection: a toast).
        Assert.Empty(PhoneLog.OfKind("toast"));

        await HoldAsync("North-I1");
        await Phone.WaitForPage<AddInclinometerPage>();
        await Until(() => Entries()[0].Text == "North", "the form filled in");
        // The form shows the file's values in its own order: site, inclinometer, description, A0,
        // display unit, depth unit, interval, top, bottom.
        Assert.Equal(["North", "I1", "Borehole", "45", AppResources.mm, AppResources.meters, "0.5", "0.5", "1.5"], Ui(() => Entries().Select(e => e.Text)));
        Assert.Equal(AppResources.metric, Ui(() => Find<Picker>().SelectedItem));
        Type(Entries()[1], "I3");
        Tap("ic_action_done_dark");

        await Phone.WaitForPage<InclinometerListPage>();
        // The list must hold exactly the renamed file and South-I2, in that order.
        await Until(() => ListButtons().Select(b => b.Text).SequenceEqual(["North-I3", "South-I2"]), "North-I3 in place of North-I1");
        Assert.False(File.Exists(DataFile("North-I1")));
        // Only the inclinometer field changes and the survey is carried over. Line endings are
        // normalized before comparing.
        Assert.Equal(Installation.Replace("I1", "I3") + "\n" + Survey, File.ReadAllText(DataFile("North-I3")).ReplaceLineEndings("\n").Trim());
        Assert.Empty(DuxValidator.Validate(DataFile("North-I3")));
    }

    [Fact]
    public async Task A_scanned_code_creates_the_inclinometer_or_opens_the_existing_one_and_goes_to_its_survey_and_a_short_code_is_refused()
    {
        await StartAsync();

        // Three fields are too few for an installation, and two frames of this code still give
        // only one alert and a return to BasePage.
        await Scan("Installation,Quarry,Q7", frames: 2);
        await PhoneLog.WaitFor("alert", AppResources.invalid_qr_code);
        await Phone.WaitForPage<BasePage>();
        await Task.Delay(300);
        // The pause gives a second alert time to appear before the test requires exactly one.
        Assert.Single(PhoneLog.OfKind("alert"));

        const string code = "Installation,Quarry,Q7,East wall,90,0.5,5,0.5,,,,,,,Metres,mm";
        await Scan(code);
        await Phone.WaitForPage<SurveyPage>();
        await Until(() => Screen().OfType<Button>().Any(b => b.Text == AppResources.start_0_pass), "the survey of Quarry-Q7");
        Assert.Equal(code, File.ReadAllText(DataFile("Quarry-Q7")).Trim());
        // The new file holds the scanned text as its installation line and passes the validator.
        Assert.Empty(DuxValidator.Validate(DataFile("Quarry-Q7")));

        // The same inclinometer scanned again opens its survey and leaves its file as it was.
        await Scan(code.Replace("East wall", "West wall"));
        await Phone.WaitForPage<SurveyPage>();
        await Until(() => Screen().OfType<Button>().Any(b => b.Text == AppResources.start_0_pass), "the survey of Quarry-Q7");
        // The changed description is ignored, so the file still holds the first scan.
        Assert.Equal(code, File.ReadAllText(DataFile("Quarry-Q7")).Trim());
    }

    /// <summary>The form's entries: site, inclinometer, description, A0, display unit, depth unit, interval, top, bottom.</summary>
    static void Fill(string site, string inclinometer, string a0, string interval, string top, string bottom)
    {
        var form = Entries();
        Type(form[0], site);
        Type(form[1], inclinometer);
        Type(form[3], a0);
        // Entries 2, 4 and 5 (description and units) are not typed; metric is tapped before the
        // interval, top and bottom are typed.
        Tap(AppResources.metric);
        Type(form[6], interval);
        Type(form[7], top);
        Type(form[8], bottom);
    }

    /// <summary>Done shows the message, turns the field's label and entry red, and saves nothing.</summary>
    static async Task Refused(string message, string label, int entry)
    {
        // Clearing the log first leaves only what this Done tap logs to match the toast.
        PhoneLog.Clear();
        Tap("ic_action_done_dark");
        await PhoneLog.WaitFor("toast", message);
        Assert.Equal(Colors.Red, Ui(() => Find<Label>(l => l.Text == label).TextColor));
        Assert.Equal(Colors.Red, Ui(() => Entries()[entry].TextColor));
        Assert.IsType<AddInclinometerPage>(Phone.CurrentPage);
    }

    /// <summary>Options, scan, and the camera sees the code as a QR picture (in that many frames, all while the UI thread is still busy).</summary>
    static async Task Scan(string text, int frames = 1)
    {
        Tap("ic_action_overflow_dark");
        await Until(() => Popups.Any(), "the options");
        Tap(AppResources.scan);
        await Phone.WaitForPage<ScanQRCodePage>();
        // A single frame goes through ScanAsync, which must report the code as read.
        if (frames == 1)
        {
            Assert.True(await ScanAsync(text));
            return;
        }
        var camera = Ui(() => Find<CameraBarcodeReaderView>());
        var picture = QrCode(text);
        var busy = new TaskCompletionSource();
        // The UI thread stays blocked until every frame has been handed to the camera, so all of
        // the frames arrive before the UI thread can act on the first.
        UiThread.Post(() => busy.Task.Wait());
        var seen = await Task.WhenAll(Enumerable.Range(0, frames).Select(_ => camera.SeeAsync(picture.Pixels, picture.Width, picture.Height)));
        busy.SetResult();
        Assert.All(seen, Assert.True);
    }

    static string DataFile(string name) => Path.Combine(PhoneSettings.DownloadsFolder, "MelneLin", "Inclinometers", name + ".dux");

    static void Write(string name, string text)
    {
        // Both the Inclinometers and Bookmarks folders are created, so a caller can add a bookmark
        // file straight away. The text gets a trailing newline.
        Directory.CreateDirectory(Path.GetDirectoryName(DataFile(name))!);
        Directory.CreateDirectory(Path.Combine(PhoneSettings.DownloadsFolder, "MelneLin", "Bookmarks"));
        File.WriteAllText(DataFile(name), text + "\n");
    }
}
