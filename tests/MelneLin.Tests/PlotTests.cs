/*
 * Writes .dux files of known native readings before launch, opens each plot from PlotDataPage, and
 * compares the OxyPlot series with values computed here. The expected values come from the same
 * readings through ConvertAndFormatFromDigiNative. The same theory checks the data table's text
 * for each depth and locale, and separate tests cover the zoom buttons and the alerts for too few
 * surveys. OpenPlotAsync waits for the plot page's PlotDataCommand to finish before it reads the
 * models, model 0 for axis A and model 1 for axis B.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using OxyPlot;
using OxyPlot.Maui.Skia;
using OxyPlot.Series;
using StandIn;
using static MelneLin.Helper.ConstantsHelpers;
using static MelneLin.Tests.PhoneApp;

namespace MelneLin.Tests;

/// <summary>
/// Issue 10: PlotDataPage's plots and data table for a .dux holding three surveys of known
/// readings, and the messages when there are too few surveys.
/// </summary>
public class PlotTests
{
    // Native readings A0, A180, B0, B180 of each survey at its two depths, shallowest first.
    static readonly int[][][] Surveys =
    [
        [[100, -100, 40, -30], [190, -180, 60, -50]],
        [[110, -100, 44, -30], [195, -180, 62, -50]],
        [[120, -100, 50, -30], [200, -180, 66, -50]],
    ];

    /// <summary>
    /// Each survey index gets its own label, written as both the survey's label and its saved time,
    /// and used in the expected titles.
    /// </summary>
    static string Label(int survey) => $"2024-0{survey + 1}-01 10:00:00";

    /// <summary>The file as DataHandling writes it: the Installation line, then each survey.</summary>
    static void WriteDux(string name, string depthUnit, string displayUnit, double interval, int surveys)
    {
        // A0 0, top one interval, bottom two intervals, then the interval itself; with 0.5 the
        // rows lie at 0.5 and 1.
        string setup = $"0,{interval},{2 * interval},{interval}";
        var lines = new List<string> { $"Installation,Site,{name},Desc,{setup},,,,,,,{depthUnit},{displayUnit}" };
        for (int s = 0; s < surveys; s++)
        {
            // Pass 0, two records, no serial, two rows, no user, and Corrected 0.
            lines.Add($"Survey,{Label(s)},0,2,,{setup},{depthUnit},{displayUnit},2,,{Label(s)},0");
            for (int row = 0; row < 2; row++)
                lines.Add($"{((row + 1) * interval).ToString(CultureInfo.InvariantCulture)},{string.Join(",", Surveys[s][row].Select(v => v.ToString(CultureInfo.InvariantCulture)))}");
        }
        var folder = Path.Combine(PhoneSettings.DownloadsFolder, "MelneLin", "Inclinometers");
        Directory.CreateDirectory(folder);
        // Site-{name} is the text that the list button shows.
        File.WriteAllLines(Path.Combine(folder, $"Site-{name}.dux"), lines);
    }

    static async Task OpenPlotsAsync(string file)
    {
        Tap(AppResources.plot);
        await Phone.WaitForPage<InclinometerListPage>();
        Tap(file);
        await Phone.WaitForPage<PlotDataPage>();
    }

    /// <summary>Taps the plot's button and waits until its PlotData command has drawn models A and B.</summary>
    static async Task<PlotModel[]> OpenPlotAsync(string button)
    {
        Tap(button);
        // The plot page has replaced PlotDataPage once the current page is anything else.
        await Until(() => Phone.CurrentPage is not PlotDataPage, button);
        var viewModel = Ui(() => Phone.CurrentPage!.BindingContext);
        var command = (IAsyncRelayCommand)viewModel.GetType().GetProperty("PlotDataCommand")!.GetValue(viewModel)!;
        // The command is read by reflection from the page's binding context. ExecutionTask is null
        // until the command starts, so the wait needs it both started and completed.
        await Until(() => command.ExecutionTask is { IsCompleted: true }, button + " plotted");
        return Ui(() => Screen().OfType<PlotView>().Select(v => v.Model!).ToArray());
    }

    static async Task BackToPlotsAsync()
    {
        Tap("navigation_cancel_dark");
        await Phone.WaitForPage<PlotDataPage>();
    }

    static void AssertPoints(IEnumerable<(double X, double Depth)> expected, LineSeries series)
    {
        // Depths must match exactly, and X values must match to 9 decimal places.
        Assert.Equal(expected.Select(p => p.Depth), series.Points.Select(p => p.Y));
        foreach (var (e, actual) in expected.Zip(series.Points))
            Assert.Equal(e.X, actual.X, 9);
    }

    [Theory]
    [InlineData("Metres", "mm", 0.5, Unit.Millimeter, 2, null)]
    [InlineData("Feet", "in", 2.0, Unit.Inch, 3, null)]
    // Arabic signs numbers with a direction mark, so the file's "-100" reads only in its own (invariant) culture.
    [InlineData("Metres", "mm", 0.5, Unit.Millimeter, 2, "ar-SA")]
    public async Task Each_plot_and_the_table_show_the_surveys_in_the_inclinometers_unit(
        string depthUnit, string displayUnit, double interval, Unit unit, int decimals, string? locale)
    {
        await StartAsync(() => { PhoneSettings.Locale = locale; WriteDux("Incl", depthUnit, displayUnit, interval, 3); });
        await OpenPlotsAsync("Site-Incl");

        double F(double native) => ConvertAndFormatFromDigiNative(native, interval, unit, 6);
        // Rows deepest first: (depth, A0, A180, B0, B180) of a survey.
        double[][] Rows(int s) => [.. Surveys[s].Select((r, i) => new[] { (i + 1) * interval, r[0], r[1], r[2], r[3] }).Reverse()];
        // The cumulative (0 - 180)/2 from the bottom, axis A (column 1) or B (column 3).
        double[] Profile(int s, int axis)
        {
            double sum = 0;
            // For survey 2, axis A: (200 + 180) / 2 = 190 at 1 m, then 190 + (120 + 100) / 2 = 300
            // at 0.5 m.
            return [.. Rows(s).Select(r => sum += (r[axis] - r[axis + 1]) / 2)];
        }
        var depths = Rows(2).Select(r => r[0]).ToArray();

        var checksum = await OpenPlotAsync(AppResources.checksum);
        for (int axis = 0; axis < 2; axis++)
            AssertPoints(Rows(2).Select(r => (F(r[1 + 2 * axis] + r[2 + 2 * axis]), r[0])), (LineSeries)checksum[axis].Series.Single());
        Assert.Equal(string.Format(AppResources.last, Label(2)), checksum[0].Series[0].Title);
        await BackToPlotsAsync();

        var profile = await OpenPlotAsync(AppResources.profile_data);
        for (int axis = 0; axis < 2; axis++)
            AssertPoints(Profile(2, 1 + 2 * axis).Select((x, i) => (F(x), depths[i])), (LineSeries)profile[axis].Series.Single());
        await BackToPlotsAsync();

        // Change from initial compares with survey 0, and change from last compares with survey 1,
        // the one before the latest.
        foreach (var (button, reference) in new[] { (AppResources.change_from_initial, 0), (AppResources.change_from_last, 1) })
        {
            var change = await OpenPlotAsync(button);
            for (int axis = 0; axis < 2; axis++)
            {
                var (current, older) = (Profile(2, 1 + 2 * axis), Profile(reference, 1 + 2 * axis));
                // For axis A, survey 0 gives 185 and 285 against the latest 190 and 300, so the
                // native differences are 5 and 15 before each side is converted.
                AssertPoints(current.Select((x, i) => (F(x) - F(older[i]), depths[i])), (LineSeries)change[axis].Series[0]);
                // The second series is the reference line, x = 0 at every depth, and on model A it
                // is titled with the reference survey's label.
                AssertPoints(depths.Select(d => (0.0, d)), (LineSeries)change[axis].Series[1]);
            }
            Assert.Equal(string.Format(AppResources.last, Label(reference)), change[0].Series[1].Title);
            await BackToPlotsAsync();
        }

        Tap(AppResources.view_data);
        await Phone.WaitForPage<PlotViewDataPage>();
        await Until(() => Screen().OfType<Label>().Any(l => l.ClassId != null), "the table");
        var format = "0." + new string('0', decimals);
        // ar-SA shows en-US digits with the sign after them.
        var en = CultureInfo.GetCultureInfo("en-US");
        // Outside ar-SA, a positive value gets a leading plus and a negative value keeps its
        // minus.
        string Shown(double v) => locale == "ar-SA" ? v.ToString(format, en).TrimStart('-') + (v > 0 ? "+" : "-")
            : v > 0 ? "+" + v.ToString(format) : v.ToString(format);
        // The heading names the file and the latest survey.
        Assert.Contains(string.Format(AppResources.survey_data, "Site-Incl", Label(2)), Ui(() => Screen().OfType<Label>().Select(l => l.Text).ToList()));
        foreach (var row in Enumerable.Reverse(Rows(2)))
        {
            var v = row.Skip(1).Select(n => ConvertAndFormatFromDigiNative(n, interval, unit, decimals)).ToArray();
            // For each depth: A0, A180, their sum, B0, B180, their sum, with the sums taken from
            // the already rounded values.
            var expected = new[] { row[0].ToString(), Shown(v[0]), Shown(v[1]), Shown(Math.Round(v[0] + v[1], decimals)),
                Shown(v[2]), Shown(v[3]), Shown(Math.Round(v[2] + v[3], decimals)) };
            // Each row's labels are found by the depth they carry as ClassId.
            Assert.Equal(expected, Ui(() => Screen().OfType<Label>().Where(l => l.ClassId == row[0].ToString()).Select(l => l.Text)));
        }
    }

    [Fact]
    public async Task Zoom_in_out_and_reset_change_the_axes_of_both_plots()
    {
        await StartAsync(() => WriteDux("Incl", "Metres", "mm", 0.5, 3));
        await OpenPlotsAsync("Site-Incl");
        var models = await OpenPlotAsync(AppResources.profile_data);
        (double, double)[] Ranges() => Ui(() => models.SelectMany(m => m.Axes).Select(a => (a.ActualMinimum, a.ActualMaximum)).ToArray());
        var start = Ranges();
        // Depth axis: 0 to the deepest 1 m plus 1 % 4 plus 1.
        Assert.Equal((0.0, 3.0), start[1]);

        void AssertScaled(double factor, (double Min, double Max)[] ranges)
        {
            foreach (var (before, after) in start.Zip(ranges))
            {
                // Zooming keeps each axis's centre and multiplies its width by factor.
                Assert.Equal((before.Item1 + before.Item2) / 2, (after.Min + after.Max) / 2, 9);
                Assert.Equal((before.Item2 - before.Item1) * factor, after.Max - after.Min, 9);
            }
        }
        Tap("➕");
        AssertScaled(0.8, Ranges());
        Tap("➖");
        Tap("➖");
        // Zoom in scales widths by 0.8 and each zoom out by 1.25, so 0.8 × 1.25 × 1.25 = 1.25
        // times the starting width.
        AssertScaled(1.25, Ranges());
        Tap("🔄");
        // Reset restores exactly the starting ranges.
        Assert.Equal(start, Ranges());
    }

    [Fact]
    public async Task Too_few_surveys_give_record_some_data_or_complete_another_survey()
    {
        await StartAsync(() =>
        {
            WriteDux("None", "Metres", "mm", 0.5, 0);
            WriteDux("One", "Metres", "mm", 0.5, 1);
        });

        Tap(AppResources.plot);
        await Phone.WaitForPage<InclinometerListPage>();
        Tap("Site-None");
        // With no survey the file does not open: the alert shows and the list stays.
        await PhoneLog.WaitFor("alert", AppResources.record_some_data);
        Assert.IsType<InclinometerListPage>(Phone.CurrentPage);
        Tap("navigation_cancel_dark");
        await Phone.WaitForPage<BasePage>();

        foreach (var button in new[] { AppResources.change_from_initial, AppResources.change_from_last })
        {
            PhoneLog.Clear();
            // One survey opens the plots but neither change plot. Each change plot needs a second
            // survey to compare with, so it alerts and returns to BasePage.
            await OpenPlotsAsync("Site-One");
            Tap(button);
            await PhoneLog.WaitFor("alert", AppResources.complete_another_survey);
            await Phone.WaitForPage<BasePage>();
        }
    }
}
