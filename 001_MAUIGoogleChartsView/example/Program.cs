// Example: sets the chart type, the data (Google DataTable JSON) and the options on a
// GoogleChartsView and prints the HTML page it builds for its web view.
using MAUI.GoogleChartsView;

var chart = new GoogleChartsView
{
    ChartType = "LineChart",
    Options = new { title = "Displacement", legend = "bottom" },
    Data = new
    {
        cols = new object[] { new { label = "Depth (m)", type = "number" }, new { label = "A (mm)", type = "number" } },
        rows = new object[]
        {
            new { c = new object[] { new { v = 0.5 }, new { v = 1.2 } } },
            new { c = new object[] { new { v = 1.0 }, new { v = 0.8 } } },
        },
    },
};

Console.WriteLine(((HtmlWebViewSource)chart.Source).Html);
