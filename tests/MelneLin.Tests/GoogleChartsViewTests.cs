/*
 * Checks the HTML that GoogleChartsView builds for its WebView, and that rendering without data or
 * a chart type keeps the page it already had. Also checks the zoom scripts it evaluates, and that
 * its auto-refresh timer reloads the page on the UI thread.
 */
using System.Reflection;
using MAUI.GoogleChartsView;
using StandIn;

namespace MelneLin.Tests;

public class GoogleChartsViewTests
{
    static string Html(GoogleChartsView chart) => ((HtmlWebViewSource)chart.Source).Html;

    [Fact]
    public void RenderChart_builds_a_page_with_the_data_the_options_and_the_chart_type()
    {
        var chart = new GoogleChartsView { ChartType = "PieChart", Options = new { title = "Readings" }, Data = new { cols = new[] { new { label = "Face", type = "string" } } } };

        string html = Html(chart);
        // Data and Options are serialized as JSON into the script, and the animation settings are
        // appended to the options while EnableAnimation is on.
        Assert.Contains("new google.visualization.DataTable({\"cols\":[{\"label\":\"Face\",\"type\":\"string\"}]})", html);
        Assert.Contains("var options = {\"title\":\"Readings\", animation: { duration: 1000, easing: 'out', startup: true }};", html);
        Assert.Contains("new google.visualization.PieChart(", html);

        chart.EnableAnimation = false;
        // Turning animation off re-renders at once, so the page read again holds animation: null.
        Assert.Contains("var options = {\"title\":\"Readings\", animation: null};", Html(chart));
    }

    [Fact]
    public void RenderChart_without_data_or_chart_type_leaves_the_page_as_it_was()
    {
        var chart = new GoogleChartsView { ChartType = "LineChart" };
        // A chart type alone renders nothing, so Source stays null until Data is set.
        Assert.Null(chart.Source);

        chart.Data = new { cols = Array.Empty<object>() };
        var page = chart.Source;
        chart.ChartType = null!;
        chart.RenderChart();
        Assert.Same(page, chart.Source);
    }

    [Fact]
    public void ZoomEnabled_runs_the_zoom_script_in_the_page()
    {
        var chart = new GoogleChartsView();
        var scripts = new List<string>();
        ((IWebViewController)chart).EvalRequested += (_, e) => scripts.Add(e.Script);

        chart.ZoomEnabled = false;
        chart.ZoomEnabled = true;
        // Each change of ZoomEnabled evaluates one script, in order: normal zoom when off, zoom 1
        // when on.
        Assert.Equal(new[] { "document.body.style.zoom = 'normal';", "document.body.style.zoom = 1;" }, scripts);
    }

    [Fact]
    public async Task Auto_refresh_reloads_the_page_on_the_UI_thread()
    {
        Phone.Boot();
        var chart = UiThread.Run(() => new GoogleChartsView { ChartType = "PieChart", Data = new { cols = Array.Empty<object>() } });
        var reloaded = new TaskCompletionSource<bool>();
        // The handler records whether the Source change ran on the UI thread; only the first
        // change counts.
        chart.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(WebView.Source)) reloaded.TrySetResult(UiThread.IsCurrent); };

        chart.StartAutoRefresh();
        // The interval is whole minutes: the test has its timer tick now.
        ((System.Timers.Timer)typeof(GoogleChartsView).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(chart)!).Interval = 10;
        try { Assert.True(await reloaded.Task.WaitAsync(TimeSpan.FromSeconds(10))); }
        finally { chart.StopAutoRefresh(); }
    }
}
