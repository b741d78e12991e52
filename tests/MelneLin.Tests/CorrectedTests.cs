/*
 * Records a full survey, then re-records single depths of its last survey from the data table in
 * corrected mode and checks the .dux file line by line. Each test keeps an expected copy of the
 * file and edits only the fields that a corrected reading should change. UntilRowsAsync compares
 * every line except the Survey header, whose fields are checked on their own. CorrectAsync chains
 * the helpers in order: open the table, tap a row by its depth, pick a face, take one reading,
 * then end corrected mode.
 */
using MelneLin.Helper;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using StandIn;
using static MelneLin.Tests.PhoneApp;
using static MelneLin.Tests.SurveyTests;

namespace MelneLin.Tests;

/// <summary>Issue 9: re-recording one depth of the last survey from its data table, in corrected mode.</summary>
public class CorrectedTests
{
    [Fact]
    public async Task A_corrected_reading_replaces_only_that_depth_on_that_face_and_cancel_changes_nothing()
    {
        await StartSurveyAsync();
        await SurveyBothFacesAsync();
        var rows = File.ReadAllLines(DuxPath);
        // The last Survey line heads the survey just taken and its depth rows follow it, so survey
        // + 2 is the 1 m row and survey + 3 is the 1.5 m row.
        var survey = Array.FindLastIndex(rows, l => l.StartsWith("Survey,"));
        var surveyLine = rows[survey].Split(',');

        await OpenTableAsync();
        await TapRowAsync("1");
        Tap("Cancel");
        await Until(() => !Popups.Any(), "the popup closed");
        // The pause lets any late write reach the file before the file is compared with the copy
        // read before the popup opened.
        await Task.Delay(300);
        Assert.IsType<PlotViewDataPage>(Phone.CurrentPage);
        Assert.Equal(rows, File.ReadAllLines(DuxPath));

        // The probe now reads other tilts at 1 and 1.5 m: face 0 is corrected at 1 m, then face 180 at 1.5 m.
        Probe.Profile = d => d == 1.0 ? (1500, -700) : d == 1.5 ? (1600, -800) : Probe.DefaultProfile(d);
        Probe.Turn();
        Probe.LowerTo(1.0);
        await CorrectAsync("1", AppResources.corrected_0);
        // The face 0 correction rewrites only fields 1 and 3 of the 1 m row, the A0 and B0
        // readings, with the profile's 1500 and -700.
        rows[survey + 2] = Replace(rows[survey + 2], 1, "1500", 3, "-700");
        await UntilRowsAsync(rows, survey);

        await PressAsync(AppResources.done);
        await Phone.WaitForPage<PlotDataPage>();
        Probe.Turn();
        Probe.LowerTo(1.5);
        await OpenTableAsync();
        await CorrectAsync("1.5", AppResources.corrected_180);
        // The face 180 correction rewrites only fields 2 and 4 of the 1.5 m row, the A180 and B180
        // readings, and the 1 m correction stays in the copy.
        rows[survey + 3] = Replace(rows[survey + 3], 2, "-1586", 4, "791");
        var corrected = await UntilRowsAsync(rows, survey);

        // Survey,Label,Pass,Records,Serial,A0,Top,Bottom,Interval,DepthUnit,DisplayUnit,Rows,User,SavedAt,Corrected
        int[] kept = [0, 1, 2, 4, 5, 6, 7, 8, 9, 10, 11, 12];
        // In the Survey header, Records (3) and SavedAt (13) are not checked, every other field
        // must match the original, and Corrected (14) must now read 1.
        Assert.Equal(kept.Select(i => surveyLine[i]), kept.Select(i => corrected[survey].Split(',')[i]));
        Assert.Equal("1", corrected[survey].Split(',')[14]);
        await Until(() => !new DataHandling().IsFileBookmarked(Name), "no bookmark left");
    }

    [Fact]
    public async Task On_an_Arabic_phone_a_survey_steps_through_its_half_metre_depths_and_a_corrected_reading_reads_it_back()
    {
        // ar-SA writes 0.5 as "0٫5" and signs with a direction mark: depths and readings go through its own format.
        await StartSurveyAsync(locale: "ar-SA");
        await SurveyBothFacesAsync();
        var rows = File.ReadAllLines(DuxPath);
        var survey = Array.FindLastIndex(rows, l => l.StartsWith("Survey,"));
        // The ar-SA survey must still store exactly three rows at 0.5, 1 and 1.5 m, with the same
        // text that Row builds.
        Assert.Equal(new[] { 0.5, 1.0, 1.5 }.Select(d => Row(d, true, true)), rows.Skip(survey + 1));

        Probe.Profile = d => d == 1.0 ? (1500, -700) : Probe.DefaultProfile(d);
        Probe.Turn();
        Probe.LowerTo(1.0);
        await OpenTableAsync();
        await CorrectAsync("1", AppResources.corrected_0);
        rows[survey + 2] = Replace(rows[survey + 2], 1, "1500", 3, "-700");
        await UntilRowsAsync(rows, survey);
    }

    static async Task OpenTableAsync()
    {
        Tap(AppResources.view_data);
        await Phone.WaitForPage<PlotViewDataPage>();
        // Row labels carry their depth as ClassId, so the first such label means the table has
        // been filled.
        await Until(() => Screen().OfType<Label>().Any(l => l.ClassId != null), "the table");
    }

    static async Task TapRowAsync(string depth)
    {
        // depth must match the ClassId text exactly, such as "1" or "1.5".
        TapView(Find<Label>(l => l.ClassId == depth));
        await Until(() => Popups.FirstOrDefault() is CorrectedPopupPage, "the corrected popup");
    }

    /// <summary>Taps the row, chooses the face, takes the one reading and ends corrected mode.</summary>
    static async Task CorrectAsync(string depth, string face)
    {
        await TapRowAsync(depth);
        Tap(face);
        await Phone.WaitForPage<SurveyPage>();
        await PressAsync(AppResources.tap);
        await PressAsync(AppResources.end_corrected_mode);
        await WaitButton(AppResources.done);
    }

    static string Replace(string row, int i, string value, int j, string value2)
    {
        // For example, Replace("1,10,-10,20,-20", 1, "1500", 3, "-700") returns
        // "1,1500,-10,-700,-20".
        var fields = row.Split(',');
        (fields[i], fields[j]) = (value, value2);
        return string.Join(",", fields);
    }

    /// <summary>The file, once it holds these lines but its last Survey line: the app writes it after showing done.</summary>
    static async Task<string[]> UntilRowsAsync(string[] expected, int survey)
    {
        string[] lines = [];
        IEnumerable<string> Rows(string[] file) => file.Where((_, i) => i != survey);
        // A timeout is swallowed so that the assertion below reports the differing lines rather
        // than a bare timeout. The lines last read are returned with their Survey header so the
        // caller can check it.
        try { await Until(() => Rows(lines = File.ReadAllLines(DuxPath)).SequenceEqual(Rows(expected)), "the rewritten file", 5); }
        catch (TimeoutException) { }
        Assert.Equal(Rows(expected), Rows(lines));
        return lines;
    }
}
