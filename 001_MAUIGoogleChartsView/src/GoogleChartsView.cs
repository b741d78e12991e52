/*
 * Hosts a Google Charts chart inside a MAUI WebView by generating a complete HTML page from
 * bindable properties. Changing the chart type, data, options, animation settings or title
 * rebuilds the page through RenderChart. RenderChart serializes Data and Options with
 * System.Text.Json and assigns the result as an HtmlWebViewSource. An optional
 * System.Timers.Timer, created by StartAutoRefresh, re-renders periodically by dispatching
 * RefreshChart back to the UI thread. ZoomEnabled changes run a script against the currently
 * loaded page instead of re-rendering.
 */
using System;
using System.Text.Json;
using System.Timers;
using Microsoft.Maui.Controls;

namespace MAUI.GoogleChartsView
{
    public class GoogleChartsView : WebView
    {
        /// <summary>
        /// Created lazily by StartAutoRefresh and kept after StopAutoRefresh, so a later start
        /// reuses the same instance and its single Elapsed handler; null means auto-refresh was
        /// never started.
        /// </summary>
        private System.Timers.Timer _timer;

        public static readonly BindableProperty ChartTypeProperty =
            BindableProperty.Create(nameof(ChartType), typeof(string), typeof(GoogleChartsView), null,
                propertyChanged: OnChartPropertyChanged);

        public static readonly BindableProperty DataProperty =
            BindableProperty.Create(nameof(Data), typeof(object), typeof(GoogleChartsView), null,
                propertyChanged: OnChartPropertyChanged);

        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(object), typeof(GoogleChartsView), null,
                propertyChanged: OnChartPropertyChanged);

        public static readonly BindableProperty EnableAnimationProperty =
            BindableProperty.Create(nameof(EnableAnimation), typeof(bool), typeof(GoogleChartsView), true,
                propertyChanged: OnChartPropertyChanged);

        public static readonly BindableProperty AnimationDurationProperty =
            BindableProperty.Create(nameof(AnimationDuration), typeof(int), typeof(GoogleChartsView), 1000,
                propertyChanged: OnChartPropertyChanged);

        public static readonly BindableProperty ChartTitleProperty =
            BindableProperty.Create(nameof(ChartTitle), typeof(string), typeof(GoogleChartsView), "Chart Title",
                propertyChanged: OnChartPropertyChanged);

        /// <summary>
        /// Interval in minutes, converted to milliseconds wherever the timer interval is set; the
        /// default 10 becomes 600000 ms, and a result of zero or below makes the timer throw.
        /// </summary>
        public static readonly BindableProperty RefreshIntervalMinutesProperty =
            BindableProperty.Create(nameof(RefreshIntervalMinutes), typeof(int), typeof(GoogleChartsView), 10,
                propertyChanged: OnRefreshIntervalChanged);
        
        public static readonly BindableProperty ZoomEnabledProperty =
            BindableProperty.Create(nameof(ZoomEnabled), typeof(bool), typeof(GoogleChartsView), true,
                propertyChanged: OnZoomEnabledChanged);

        public bool ZoomEnabled 
        { 
            get => (bool)GetValue(ZoomEnabledProperty);
            set => SetValue(ZoomEnabledProperty, value);
        }

        public string ChartType
        {
            get => (string)GetValue(ChartTypeProperty);
            set => SetValue(ChartTypeProperty, value);
        }

        public bool EnableAnimation
        {
            get => (bool)GetValue(EnableAnimationProperty);
            set => SetValue(EnableAnimationProperty, value);
        }

        public int AnimationDuration
        {
            get => (int)GetValue(AnimationDurationProperty);
            set => SetValue(AnimationDurationProperty, value);
        }

        public string ChartTitle
        {
            get => (string)GetValue(ChartTitleProperty);
            set => SetValue(ChartTitleProperty, value);
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public object Options
        {
            get => GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public int RefreshIntervalMinutes
        {
            get => (int)GetValue(RefreshIntervalMinutesProperty);
            set => SetValue(RefreshIntervalMinutesProperty, value);
        }

        /// <summary>
        /// Shared by the six rendering properties, so each change rebuilds the whole page;
        /// RenderChart skips until both Data and ChartType are non-null, so they may be set in any
        /// order.
        /// </summary>
        private static void OnChartPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is GoogleChartsView chartView)
            {
                chartView.RenderChart();
            }
        }

        /// <summary>
        /// Acts on the page currently loaded, so a page later loaded by RenderChart does not carry
        /// this setting over.
        /// </summary>
        private void EnableZoom(bool enable)
        {
            var script = enable
                ? "document.body.style.zoom = 1;"
                : "document.body.style.zoom = 'normal';";

            Eval(script);
        }

        private static void OnZoomEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is GoogleChartsView chartView)
            {
                chartView.EnableZoom((bool)newValue);
            }
        }
        
        private static void OnRefreshIntervalChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Only adjusts an existing timer; before StartAutoRefresh is first called, the new
            // value is just stored and read when the timer is created.
            if (bindable is GoogleChartsView chartView && chartView._timer != null)
            {
                chartView._timer.Interval = chartView.RefreshIntervalMinutes * 60 * 1000;
                // Also starts the timer, so changing the interval resumes refreshing even after
                // StopAutoRefresh.
                chartView.StartAutoRefresh();
            }
        }

        public void StartAutoRefresh()
        {
            if (_timer == null)
            {
                _timer = new System.Timers.Timer(RefreshIntervalMinutes * 60 * 1000);
                _timer.Elapsed += OnTimerElapsed;
                // AutoReset keeps the timer firing every interval rather than once.
                _timer.AutoReset = true;
            }

            _timer.Start();
        }

        public void StopAutoRefresh()
        {
            _timer?.Stop();
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The timer ticks on a pool thread; the web view's page is set on the UI thread.
            Dispatcher.Dispatch(RefreshChart);
        }

        public void RefreshChart()
        {
            try
            {
                RenderChart();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error refreshing chart: " + ex.Message);
            }
        }


        public void RenderChart()
        {
            if (Data == null || ChartType == null)
            {
                Console.WriteLine("Data or ChartType is null, skipping rendering.");
                return;
            }

            try
            {
                // Data must serialize to a JSON shape the DataTable constructor in the generated
                // script accepts.
                string dataJson = JsonSerializer.Serialize(Data);
                string animationJson = EnableAnimation
                    ? $"{{ duration: {AnimationDuration}, easing: 'out', startup: true }}"
                    : "null";

                string optionsJson = JsonSerializer.Serialize(Options ?? new object());
                // Animation is spliced in before the closing brace, giving a JavaScript object
                // literal: Options new { title = "Sales" } gives {"title":"Sales", animation: {
                // duration: 1000, easing: 'out', startup: true }}, while null Options serializes
                // to {} (length 2), so no comma is added and the result is {animation: ...}.
                string separator = optionsJson.Length > 2 ? ", " : "";
                optionsJson = optionsJson.Insert(optionsJson.Length - 1, $"{separator}animation: {animationJson}");

                // ChartType becomes the constructor name under google.visualization, for example
                // PieChart; drawing waits for DOMContentLoaded and then for the corechart package
                // to load.
                var html = $@"<!DOCTYPE html>
<html>
<head>
    <script type='text/javascript' src='https://www.gstatic.com/charts/loader.js'></script>
   <script type='text/javascript'>
    document.addEventListener('DOMContentLoaded', function () {{
        google.charts.load('current', {{'packages':['corechart']}});
        google.charts.setOnLoadCallback(drawChart);

        function drawChart() {{
            var data = new google.visualization.DataTable({dataJson});
            var options = {optionsJson};
            var chart = new google.visualization.{ChartType}(document.getElementById('chart_div'));
            chart.draw(data, options);
        }}
    }});
</script>

</head>
<body>
    <div id='chart_div' style='width: 100%; height: 100%;'></div>
</body>
</html>";

                // Assigning a new source reloads the web view with the regenerated page.
                Source = new HtmlWebViewSource { Html = html };
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error rendering chart: " + ex.Message);
            }
        }
    }
}
