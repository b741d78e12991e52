using MAUI.GoogleChartsView;

namespace MelneLin.Tests;

public class GoogleChartsViewTests
{
    static string Html(GoogleChartsView chart) => ((HtmlWebViewSource)chart.Source).Html;

    [Fact]
    public void RenderChart_builds_a_page_with_the_data_the_options_and_the_chart_type()
    {
        var chart = new GoogleChartsView { ChartType = "PieChart", Options = new { title = "Readings" }, Data = new { cols = new[] { new { label = "Face", type = "string" } } } };

        string html = Html(chart);
        Assert.Contains("new google.visualization.DataTable({\"cols\":[{\"label\":\"Face\",\"type\":\"string\"}]})", html);
        Assert.Contains("var options = {\"title\":\"Readings\", animation: { duration: 1000, easing: 'out', startup: true }};", html);
        Assert.Contains("new google.visualization.PieChart(", html);

        chart.EnableAnimation = false;
        Assert.Contains("var options = {\"title\":\"Readings\", animation: null};", Html(chart));
    }

    [Fact]
    public void RenderChart_without_data_or_chart_type_leaves_the_page_as_it_was()
    {
        var chart = new GoogleChartsView { ChartType = "LineChart" };
        Assert.Null(chart.Source);

        chart.Data = new { cols = Array.Empty<object>() };
        var page = chart.Source;
        chart.ChartType = null!;
        chart.RenderChart();
        Assert.Same(page, chart.Source);
    }
}
