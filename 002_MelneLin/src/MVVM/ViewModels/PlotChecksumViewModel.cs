/*
 * Loads one inclinometer survey file, turns each reading row into A and B checksums against depth,
 * and shows them as two OxyPlot charts with shared zoom commands. InitializeAsync must run first,
 * because it fetches the survey metadata that sets the display unit, depth unit and interval read
 * by the parser and the chart builders; PlotData can then re-read the file and redraw. Both paths
 * parse the file through ProcessCsv into _viewDatas and the header text. They then build both
 * models on the thread pool and assign PlotModelA and PlotModelB on the main thread, so bound
 * views update.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Legends;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using static MelneLin.Helper.ConstantsHelpers;
using System.Globalization;
using System.Threading;

namespace MelneLin.MVVM.ViewModels
{
    [Preserve(AllMembers = true)]
    public partial class PlotChecksumViewModel : ObservableObject
    {
        // Cancel previous plot/update triggers
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Survey name without extension; every file access appends ".dux".
        /// </summary>
        private string _fileName;
        private string _currHeaderText;
        private ContentPage _contentPage;
        /// <summary>
        /// Set only by InitializeAsync from the display unit; if that unit matches none of the four
        /// known strings, it keeps its previous value, which is the enum default at first.
        /// </summary>
        private Unit _convertedUnit;
        public PlotController PlotController
        {
            get
            {
                return _plotController;
            }
        }
        private DataHandling _dataHandling = new ();
        private InclinometerModel _inclinometerModel = new ();
        /// <summary>
        /// Parsed rows in reversed file order, replaced on each parse and read by both chart
        /// builders while they run on thread-pool threads.
        /// </summary>
        private List<ViewData> _viewDatas = new ();

       
        [ObservableProperty]
        private double _canvasHeight;

        [ObservableProperty]
        private double _canvasWidth;

        [ObservableProperty]
        private PlotModel _plotModelA;

        [ObservableProperty]
        private PlotModel _plotModelB;

        private readonly PlotController _plotController;

        public PlotChecksumViewModel(string filename, ContentPage contentPage)
        {
            NavigationPage.SetTitleIconImageSource(contentPage, "icon.png");
            _fileName = filename;
            _contentPage = contentPage;
            // The bound canvas sizes are taken once from the display size minus fixed margins;
            // nothing is loaded until InitializeAsync or PlotData runs.
            _canvasHeight = DisplayHeight() - 200;
            _canvasWidth = DisplayWidth() - 220;
        }
        [RelayCommand]
        private void OnTapGestureRecognizer_Tapped(string imageName)
        {
            // Routes by the tapped image name: the cancel icon returns to this file's data page,
            // the overflow icon opens the options popup over this page, and any other name goes to
            // the base page.
            switch (imageName)
            {
                case "navigation_cancel_dark":
                    NavigateToAnotherPage(new PlotDataPage(_fileName, false), _contentPage.Navigation);
                    break;
                case "ic_action_overflow_dark":
                    NavigateToAnotherPage(new OptionPopupPage(_contentPage, null), _contentPage);
                    break;
                default:
                    NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                    break;
            }
        }
        [RelayCommand]
        public async Task PlotData()
        {
            // The builders never check the token, so cancelling the previous source stops only a
            // Task.Run that has not started yet.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            try
            {
                // Reads with the same argument as the last read in InitializeAsync but does not
                // refresh the metadata, so the unit and interval from that call are reused.
                var rawCsv = await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux", 0);
                ProcessCsv(rawCsv, out _viewDatas, out _currHeaderText);

                // An empty list covers an empty file, a header-only file, or a file whose rows all
                // fail to parse.
                if (_viewDatas.Count == 0)
                {
                    ShowMessageAlert(AppResources.complete_a_survey, AppResources.ok, AppResources.not_enough_readings);
                    NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                    return;
                }

                // ConfigureAwait(false) lets the rest run off the UI thread, which is why the
                // property assignments below are marshalled back to the main thread.
                var aModel = await Task.Run(() => BuildPlotModelA(), token).ConfigureAwait(false);
                var bModel = await Task.Run(() => BuildPlotModelB(), token).ConfigureAwait(false);

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    PlotModelA = aModel;
                    PlotModelB = bModel;
                });
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Any other failure in reading, parsing or building is shown with its own message,
                // and the user is sent back to the base page.
                ShowMessageAlert(ex.Message, AppResources.ok, AppResources.not_enough_readings);
                NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
            }
        }

        [RelayCommand]
        private void ZoomIn()
        {
            // Each chart's visible span shrinks to 80% around its centre; ZoomOut uses 1.25, the
            // reciprocal, so one zoom in followed by one zoom out restores the span.
            foreach (var model in new[] { PlotModelA, PlotModelB })
            {
                if (model == null) continue;
                // First throws if a chart lacks a bottom or left linear axis; both builders add
                // one of each.
                var xAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Bottom);
                var yAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Left);
                ZoomAxis(xAxis, 0.8);
                ZoomAxis(yAxis, 0.8);
                // Passing false redraws with the new axis ranges without refreshing the series
                // data.
                model.InvalidatePlot(false);
            }
        }

        [RelayCommand]
        private void ZoomOut()
        {
            foreach (var model in new[] { PlotModelA, PlotModelB })
            {
                if (model == null) continue;
                var xAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Bottom);
                var yAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Left);
                ZoomAxis(xAxis, 1.25);
                ZoomAxis(yAxis, 1.25);
                model.InvalidatePlot(false);
            }
        }

        [RelayCommand]
        private void ResetZoom()
        {
            foreach (var model in new[] { PlotModelA, PlotModelB })
                {
                    // Returns each axis to its configured range, so the depth axis goes back to 0
                    // through verticalAxisMax.
                    model?.ResetAllAxes();
                    model?.InvalidatePlot(false);
                }
        }

        /// <summary>
        /// Zooms about the centre of the current visible range. For example, min 0 and max 10 give
        /// centre 5; with factor 0.8 the half-span is 10 * 0.5 * 0.8 = 4, so the new range is 1 to
        /// 9.
        /// </summary>
        private void ZoomAxis(LinearAxis axis, double factor)
        {
            var min = axis.ActualMinimum;
            var max = axis.ActualMaximum;
            var center = (min + max) / 2;
            var half = (max - min) * 0.5 * factor;
            axis.Zoom(center - half, center + half);
        }
        /// <summary>
        /// The caller's token is checked between steps and passed to Task.Run; unlike PlotData,
        /// there is no empty check and no catch, so errors reach the caller.
        /// </summary>
        public async Task InitializeAsync(CancellationToken token)
        {
            _inclinometerModel = await _dataHandling.GetInclinometerItemAsync(_fileName + ".dux").ConfigureAwait(false);
            // The result of this call is discarded; only the later read with argument 0 is parsed.
            await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux", 2);
            var contents = await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux", 0);
            // Both metric strings map to millimetres and both English strings map to inches.
            if (_inclinometerModel.DisplayUnit == AppResources.mm)
            {
                _convertedUnit = Unit.Millimeter;
            }
            else if (_inclinometerModel.DisplayUnit == AppResources.inch)
            {
                _convertedUnit = Unit.Inch;
            }
            else if (_inclinometerModel.DisplayUnit == AppResources.digi_metric)
            {
                _convertedUnit = Unit.Millimeter;
            }
            else if (_inclinometerModel.DisplayUnit == AppResources.digi_english)
            {
                _convertedUnit = Unit.Inch;
            }
            token.ThrowIfCancellationRequested();

            ProcessCsv(contents, out _viewDatas, out _currHeaderText);
            token.ThrowIfCancellationRequested();

            // Both builders read _inclinometerModel and _convertedUnit, so they must come after
            // the metadata assignments above.
            var aModel = await Task.Run(() => BuildPlotModelA(), token).ConfigureAwait(false);
            var bModel = await Task.Run(() => BuildPlotModelB(), token).ConfigureAwait(false);

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                PlotModelA = aModel;
                PlotModelB = bModel;
            });
        }


        /// <summary>
        /// Plots ACheckSum on the horizontal axis against depth on the vertical axis;
        /// BuildPlotModelB differs only in using BCheckSum and its title.
        /// </summary>
        private PlotModel BuildPlotModelA()
        {
            double verticalAxisMax = 0;

            var plotModel = new PlotModel { Title = "A", TitleFontSize = 40 };
            var aSeries = new LineSeries
            {
                Title = _currHeaderText,
                Font = GetFontByRegion(),
                MarkerType = MarkerType.Circle,
                MarkerSize = 2,
                MarkerStroke = OxyColors.Black,
                MarkerFill = OxyColors.Red,
                FontSize = 12,
                Color = OxyColors.Blue
            };

            foreach (var sheet in _viewDatas)
            {
                aSeries.Points.Add(new DataPoint(sheet.ACheckSum, sheet.Depth));
                verticalAxisMax = Math.Max(sheet.Depth, verticalAxisMax);
            }
            // Pads the depth range. For example, a deepest reading of 30 gives 30 + 30 % 4 + 1 =
            // 33, and the major step below is Math.Round(33 / 4) = Math.Round(8.25) = 8.
            verticalAxisMax = verticalAxisMax + verticalAxisMax % 4 + 1;

            // No minimum or maximum is set on this axis, so OxyPlot fits it to the checksums;
            // Angle rotates the tick labels by 90 degrees.
            var horizontalAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = ConvertUnitStringLanguage(),
                Font = GetFontByRegion(),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                Angle = 90,
                IsPanEnabled = true,
                IsZoomEnabled = true,
                 StringFormat = "0.00"
            };
            plotModel.Axes.Add(horizontalAxis);

            // StartPosition 1 and EndPosition 0 reverse the axis, so depth 0 sits at the top and
            // larger depths are drawn lower down.
            var verticalAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = _inclinometerModel.DepthUnit,
                Font = GetFontByRegion(),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                Minimum = 0,
                Maximum = verticalAxisMax,
                MajorStep = Math.Round(verticalAxisMax / 4, 0),
                StartPosition = 1,
                EndPosition = 0,
                IsPanEnabled = true,
                IsZoomEnabled = true,
                 StringFormat = "0.00"
            };
            plotModel.Axes.Add(verticalAxis);

            plotModel.Series.Add(aSeries);
            // The only series title is the formatted header text, so the legend shows that text
            // outside the plot area at the bottom left.
            plotModel.Legends.Add(new Legend
            {
                LegendMargin = 0,
                AllowUseFullExtent = true,
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomLeft
            });

            // Clears any zoom state so the first render starts from the configured and auto-fitted
            // ranges.
            plotModel.ResetAllAxes();
            return plotModel;
        }

        /// <summary>
        /// Same layout and depth padding as BuildPlotModelA, plotting BCheckSum against depth under
        /// the title "B".
        /// </summary>
        private PlotModel BuildPlotModelB()
        {
            double verticalAxisMax = 0;
            var plotModel = new PlotModel { Title = "B", TitleFontSize = 40};
            var bSeries = new LineSeries
            {
                Title = _currHeaderText,
                Font = GetFontByRegion(),
                MarkerType = MarkerType.Circle,
                MarkerSize = 2,
                MarkerStroke = OxyColors.Black,
                MarkerFill = OxyColors.Red,
                FontSize = 12,
                Color = OxyColors.Blue
            };

            foreach (var sheet in _viewDatas)
            {
                bSeries.Points.Add(new DataPoint(sheet.BCheckSum, sheet.Depth));
                verticalAxisMax = Math.Max(sheet.Depth, verticalAxisMax);
            }
             verticalAxisMax = verticalAxisMax + (verticalAxisMax % 4) + 1;

            var horizontalAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = ConvertUnitStringLanguage(),
                Font = GetFontByRegion(),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                Angle = 90,
                IsPanEnabled = true,
                IsZoomEnabled = true,
                 StringFormat = "0.00"
            };
            plotModel.Axes.Add(horizontalAxis);

            var verticalAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = _inclinometerModel.DepthUnit,
                Font = GetFontByRegion(),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                Minimum = 0,
                Maximum = verticalAxisMax,
                MajorStep = Math.Round(verticalAxisMax / 4, 0),
                StartPosition = 1,
                EndPosition = 0,
                IsPanEnabled = true,
                IsZoomEnabled = true,
                StringFormat = "0.00"
            };
            plotModel.Axes.Add(verticalAxis);

            plotModel.Series.Add(bSeries);
            plotModel.Legends.Add(new Legend
            {
                LegendMargin = 0,
                AllowUseFullExtent = true,
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomLeft
            });
            plotModel.ResetAllAxes();
            return plotModel;
        }
        private void ProcessCsv(string rawCsv, out List<ViewData> resultList, out string headerText)
        {
            resultList = new List<ViewData>();
            headerText = string.Empty;
            if (string.IsNullOrEmpty(rawCsv))
            {
                return;
            }
            // A trailing \r from CRLF lines stays on each line here, but the TrimEntries comma
            // splits below remove it.
            var reversedCsv = rawCsv.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var headerParts = reversedCsv[0].Split(',', StringSplitOptions.TrimEntries);
            if (headerParts.Length > 1)
            {
                // The header's second field, when present, fills the AppResources.last format and
                // becomes both series titles.
                headerText = string.Format(AppResources.last, headerParts[1]);
            }
            for (int i = 1; i < reversedCsv.Length; i++)
            {
                var parts = reversedCsv[i].Split(',', StringSplitOptions.TrimEntries);
                // Rows with fewer than five fields or any unparsable number are dropped silently.
                // The depth and the four readings are parsed with the invariant culture the file
                // is written in.
                if (parts.Length >= 5 &&
                    double.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double depth) &&
                    double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double a0) &&
                    double.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double a180) &&
                    double.TryParse(parts[3], NumberStyles.Any, CultureInfo.InvariantCulture, out double b0) &&
                    double.TryParse(parts[4], NumberStyles.Any, CultureInfo.InvariantCulture, out double b180))
                {
                    // For example, the row "12.5, 100, -98, 40, -37" gives depth 12.5, an A sum of
                    // 2 and a B sum of 3, before unit conversion.
                    resultList.Add(new ViewData
                    {
                        Depth = depth,
                        A0Value = a0,
                        A180Value = a180,
                        B0Value = b0,
                        B180Value = b180,
                        ACheckSum = ConvertFromDigiNativeToDouble((a0 + a180).ToString()),
                        BCheckSum = ConvertFromDigiNativeToDouble((b0 + b180).ToString())
                    });
                }
            }
            // Reverses the rows, so the last valid row in the file comes first and the line series
            // connects points in that order.
            resultList.Reverse();
        }

        private string? ConvertUnitStringLanguage()
        {
            // Only the mm unit is replaced by the localized word for millimetres; any other
            // display unit string is shown as it is.
            return _inclinometerModel.DisplayUnit == AppResources.mm ? AppResources.millimeters : _inclinometerModel.DisplayUnit;
        }

        private double ConvertFromDigiNativeToDouble(string value)
        {
            // The sum arrives as text made with the current culture's ToString and is converted
            // with the survey interval, the unit chosen in InitializeAsync, and 6 as the final
            // argument.
            return ConvertAndFormatFromDigiNative(value, _inclinometerModel.Interval, _convertedUnit, 6);
        }
    }
}
