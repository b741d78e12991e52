/*
 * Builds two depth profiles, one for the A readings and one for the B readings, comparing the
 * current survey in a .dux file with the last survey stored in it, and exposes them as bindable
 * OxyPlot models. InitializeAsync loads the survey metadata, picks the display unit, parses both
 * data sets through ProcessCsv and builds both models off the UI thread. PlotData repeats the
 * loading and building for the same file and reuses the metadata and unit that InitializeAsync
 * set. The parsed lists and header texts are kept in fields, so ProcessCsv must fill them before
 * either Build method reads them. The zoom commands rescale the bottom and left axes of whichever
 * models exist, and the tap command navigates away according to the icon name.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class PlotChangeLastViewModel : ObservableObject
{
    /// <summary>
    /// Used only by PlotData, which cancels the previous source and replaces it on each call.
    /// Cancelling only stops a Task.Run that has not begun, so an earlier run that is already
    /// building still finishes and assigns its models.
    /// </summary>
    private CancellationTokenSource _cts;
    private DataHandling _dataHandling = new();
    private string _fileName;
    /// <summary>
    /// Starts as an empty model and is replaced only in InitializeAsync. Its Interval, DisplayUnit
    /// and DepthUnit feed the conversion and the axis titles, so a PlotData run before
    /// InitializeAsync works from the empty model's values.
    /// </summary>
    private InclinometerModel _inclinometerModel = new();
    /// <summary>
    /// Rows of the current survey (data set 0) and the last survey (data set 2), both in reversed
    /// file order. ProcessCsv replaces each list whole through its out parameter, and both Build
    /// methods read them.
    /// </summary>
    private List<ViewData> _viewCurrDatas = [];
    private List<ViewData> _viewLastDatas = [];
    /// <summary>
    /// Legend titles for the two series. They are formatted from the second header field, or left
    /// empty when the header has only one field.
    /// </summary>
    private string _currHeaderText;
    private string _lastHeaderText;
    private ContentPage _contentPage;
    /// <summary>
    /// Set only when DisplayUnit matches one of four resource strings; otherwise it keeps its prior
    /// value.
    /// </summary>
    private ConstantsHelpers.Unit _convertedUnit;

    [ObservableProperty]
    private double _canvasHeight;

    [ObservableProperty]
    private double _canvasWidth;

    [ObservableProperty]
    private PlotModel _plotModelA;

    [ObservableProperty]
    private PlotModel _plotModelB;

    private readonly PlotController _plotController;

    public PlotController PlotController => _plotController;

    public PlotChangeLastViewModel(string filename, ContentPage contentPage)
    {
        NavigationPage.SetTitleIconImageSource(contentPage, "icon.png");
        _fileName = filename;
        _contentPage = contentPage;
        // The canvas is the display size less fixed margins of 200 vertically and 220
        // horizontally.
        CanvasHeight = ConstantsHelpers.DisplayHeight() - 200;
        CanvasWidth = ConstantsHelpers.DisplayWidth() - 220;
    }

    [RelayCommand]
    private void OnTapGestureRecognizer_Tapped(string imageName)
    {
        // The parameter is the tapped image's name. The cancel icon returns to the data page for
        // the same file, the overflow icon opens the options popup, and any other name goes to the
        // base page.
        switch (imageName)
        {
            case "navigation_cancel_dark":
                ConstantsHelpers.NavigateToAnotherPage(new PlotDataPage(_fileName, false), _contentPage.Navigation);
                break;

            case "ic_action_overflow_dark":
                // Unlike the other cases, the popup is given the page itself rather than its
                // Navigation.
                ConstantsHelpers.NavigateToAnotherPage(new OptionPopupPage(_contentPage, null), _contentPage);
                break;

            default:
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                break;
        }
    }

    [RelayCommand]
    public async Task PlotData()
    {
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;

        try
        {
            // The data set read with 2 fills the last-survey list and header, and the one read
            // with 0 fills the current-survey ones. Both are re-read on every call.
            string rawCsvBefore = await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux", 2);
            ProcessCsv(rawCsvBefore, out _viewLastDatas, out _lastHeaderText);

            string rawCsvAfter = await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux", 0);
            ProcessCsv(rawCsvAfter, out _viewCurrDatas, out _currHeaderText);

            // Both checks run before any building. With no current rows there is nothing to plot,
            // and with no last rows there is nothing to compare against, so each case shows its
            // own alert and leaves for the base page.
            if (_viewCurrDatas.Count == 0)
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.complete_a_survey, AppResources.ok, AppResources.not_enough_readings);
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                return;
            }
            if (_viewLastDatas.Count == 0)
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.complete_another_survey, AppResources.ok, AppResources.not_enough_readings);
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                return;
            }

            // Heavy lifting off the UI thread
            var aModel = await Task.Run(() => BuildPlotModelA(), token).ConfigureAwait(false);
            // The models are built one after the other. After ConfigureAwait(false) this method
            // may continue on a pool thread, which is why the assignments below are marshalled to
            // the main thread.
            var bModel = await Task.Run(() => BuildPlotModelB(), token).ConfigureAwait(false);

            // Marshal assignments to UI thread
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                PlotModelA = aModel;
                PlotModelB = bModel;
            });
        }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            // Any other failure, such as a failed read, shows the exception message and leaves for
            // the base page; a cancellation alone is silent.
            ConstantsHelpers.ShowMessageAlert(e.Message, AppResources.ok, AppResources.not_enough_readings);
            ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
        }
    }

    [RelayCommand]
    private void ZoomIn()
    {
        // Both plots zoom together, and a plot not yet built is skipped. First throws if a model
        // lacks a bottom or left LinearAxis; both Build methods add one of each.
        foreach (var plot in new[] { PlotModelA, PlotModelB })
        {
            if (plot is null)
                continue;

            var xAxis = plot.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Bottom);
            var yAxis = plot.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Left);

            ZoomAxis(xAxis, 0.8);
            ZoomAxis(yAxis, 0.8);

            // Passing false redraws with the new axis ranges without reprocessing the series
            // points.
            plot.InvalidatePlot(updateData: false);
        }
    }

    [RelayCommand]
    private void ZoomOut()
    {
        foreach (var plot in new[] { PlotModelA, PlotModelB })
        {
            if (plot is null)
                continue;

            var xAxis = plot.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Bottom);
            var yAxis = plot.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Left);

            // 1.25 is the inverse of 0.8, so one ZoomOut undoes one ZoomIn.
            ZoomAxis(xAxis, 1.25);
            ZoomAxis(yAxis, 1.25);

            plot.InvalidatePlot(updateData: false);
        }
    }

    [RelayCommand]
    private void ResetZoom()
    {
        foreach (var plot in new[] { PlotModelA, PlotModelB })
        {
            // ResetAllAxes returns each axis to its configured range, for example 0 to the padded
            // maxDepth on the left axis, and returns the bottom axis to its automatic data range.
            plot?.ResetAllAxes();
            plot?.InvalidatePlot(false);
        }
    }

    /// <summary>
    /// Keeps the centre of the visible range fixed and scales its span by the factor. For example,
    /// min 0, max 100 and factor 0.8 give centre 50, half range 40 and a new range of 10 to 90.
    /// </summary>
    private void ZoomAxis(LinearAxis axis, double factor)
    {
        var min = axis.ActualMinimum;
        var max = axis.ActualMaximum;
        var center = (min + max) / 2.0;
        var halfRange = (max - min) * 0.5 * factor;
        axis.Zoom(center - halfRange, center + halfRange);
    }

    /// <summary>
    /// This is the only place that loads the survey metadata and chooses the unit. Unlike PlotData
    /// it catches nothing, so cancellations and read failures reach the caller.
    /// </summary>
    public async Task InitializeAsync(CancellationToken token)
    {
        // load metadata & raw data off the UI thread
        _inclinometerModel = await _dataHandling.GetInclinometerItemAsync(_fileName + ".dux").ConfigureAwait(false);
        // The data set read with 2 becomes the last survey and the one read with 0 the current
        // survey. After the ConfigureAwait(false) above, the remaining steps may run on a pool
        // thread.
        string lastCsv = await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux", 2);
        string rawCsv = await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux", 0);

        // convert unit settings
        if (_inclinometerModel.DisplayUnit == AppResources.mm)
            _convertedUnit = ConstantsHelpers.Unit.Millimeter;
        else if (_inclinometerModel.DisplayUnit == AppResources.inch)
            _convertedUnit = ConstantsHelpers.Unit.Inch;
        else if (_inclinometerModel.DisplayUnit == AppResources.digi_metric)
            _convertedUnit = ConstantsHelpers.Unit.Millimeter;
        else if (_inclinometerModel.DisplayUnit == AppResources.digi_english)
            _convertedUnit = ConstantsHelpers.Unit.Inch;

        // parse CSV into ViewData lists off the UI thread
        token.ThrowIfCancellationRequested();
        // In the unit mapping above, both metric names map to millimetres and both English names
        // map to inches.
        ProcessCsv(lastCsv, out _viewLastDatas,out _lastHeaderText);
        token.ThrowIfCancellationRequested();
        ProcessCsv(rawCsv, out _viewCurrDatas, out _currHeaderText);

        // build the PlotModels off the UI thread
        token.ThrowIfCancellationRequested();
        // Cancellation is checked before each parse and before building. The token given to
        // Task.Run only prevents a build that has not yet started.
        var aModel = await Task.Run(() => BuildPlotModelA(), token).ConfigureAwait(false);
        var bModel = await Task.Run(() => BuildPlotModelB(), token).ConfigureAwait(false);

        // assign them to the ObservableProperties on the main thread
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Setting the generated properties raises change notifications to the bound plot
            // views, which is why this runs on the main thread.
            PlotModelA = aModel;
            PlotModelB = bModel;
        });
    }

    #region Private Methods

    /// <summary>
    /// Reads the parsed lists, the headers and the metadata from fields, so it must run after
    /// ProcessCsv has filled them. It works from the B0 and B180 readings.
    /// </summary>
    private PlotModel BuildPlotModelB()
    {
        var xMin = double.MaxValue;
        var xMax = double.MinValue;
        var maxDepth = 0.0;
        // Running totals of the half-differences, accumulated from the first row of each reversed
        // list.
        var currentCheckSum = 0.0;
        var lastCheckSum = 0.0;

        var model = new PlotModel
        {
            Title = "B",
            TitleFontSize = 40
        };

        var seriesB1 = new LineSeries
        {
            Title = _currHeaderText,
            Font = ConstantsHelpers.GetFontByRegion(),
            MarkerType = MarkerType.Circle,
            MarkerSize = 2,
            MarkerStroke = OxyColors.Black,
            MarkerFill = OxyColors.Red,
            FontSize = 12,
            Color = OxyColors.Blue
        };
        var antiSeriesB = new LineSeries
        {
            Title = _lastHeaderText,
            Font = ConstantsHelpers.GetFontByRegion(),
            MarkerType = MarkerType.Square,
            MarkerSize = 2,
            MarkerStroke = OxyColors.Black,
            MarkerFill = OxyColors.Blue,
            FontSize = 12,
            Color = OxyColors.Red
        };

        // calculate B bias (anti-series)
        for (int i = 0; i < _viewLastDatas.Count; i++)
        {
            var item = _viewLastDatas[i];
            // Each row contributes half the difference between its 0 and 180 readings. The
            // converted running total is subtracted from itself, so every last-survey point lies
            // at x = 0 at that row's depth.
            var sum = (item.B0Value - item.B180Value) / 2;
            lastCheckSum += sum;
            var convertSum = ConvertFromDigiNativeToDouble(lastCheckSum.ToString());
            var antiBias = convertSum - convertSum;
            antiSeriesB.Points.Add(new DataPoint(antiBias, item.Depth));
            // The last survey's depths also widen the depth axis, even where the current survey is
            // shallower.
            maxDepth = Math.Max(item.Depth, maxDepth);
        }

        // Accumulates the last survey's half-differences only for rows whose index and depth match
        // the current row. Rows that do not line up add nothing to this total.
        var matchedLastCheckSum = 0.0;
        for (int i = 0; i < _viewCurrDatas.Count; i++)
        {
            var item = _viewCurrDatas[i];
            var sum = (item.B0Value - item.B180Value) / 2;
            currentCheckSum += sum;
            var convertSum = ConvertFromDigiNativeToDouble(currentCheckSum.ToString());

            // if indices line up, subtract the B bias
            if (i < _viewLastDatas.Count && item.Depth == _viewLastDatas[i].Depth)
            {
                // Example in native units: current rows at depths 10 and 9.5 with B0 − B180 of 40
                // and 20 give running totals of 20 and 30. Last rows at the same depths with 30
                // and 10 give 15 and 20. The plotted values are therefore converted 20 minus
                // converted 15, then converted 30 minus converted 20.
                var lastItem = _viewLastDatas[i];
                var lastSum = (lastItem.B0Value - lastItem.B180Value) / 2;
                matchedLastCheckSum += lastSum;
                var convertLast = ConvertFromDigiNativeToDouble(matchedLastCheckSum.ToString());
                convertSum -= convertLast;
            }

            // A current row with no matching last row is plotted with its converted total
            // unadjusted.
            seriesB1.Points.Add(new DataPoint(convertSum, item.Depth));
            xMax = Math.Max(convertSum, xMax);
            xMin = Math.Min(convertSum, xMin);
            maxDepth = Math.Max(item.Depth, maxDepth);
        }

        // pad & compute axis ranges
        maxDepth += maxDepth % 4 + 1;
        var range = Math.Max(Math.Abs(xMax), Math.Abs(xMin));
        var xRange = Math.Round(range, 2);
        if (xRange < 1)
        {
            xRange += 0.01;
        }
        else
        {
            xRange = xRange > 100 ? xRange + 50 : xRange + 5;
            xRange += 4 - xRange % 4;
        }

        // configure axes
        var bottomAxis = new LinearAxis
        {
            Position = AxisPosition.Bottom,
            Title = ConvertUnitStringLanguage(),
            Font = ConstantsHelpers.GetFontByRegion(),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot,
            Angle = 90,
            IsPanEnabled = true,
            IsZoomEnabled = true,
            StringFormat = "0.00"
        };
        // The bottom axis has no fixed limits, so its range comes from the data when the axes are
        // reset. Angle 90 turns its tick labels, and its title comes from
        // ConvertUnitStringLanguage.
        model.Axes.Add(bottomAxis);

        // Before this point maxDepth was padded by its remainder modulo 4 plus 1: a deepest
        // reading of 30 gives 30 + 2 + 1 = 33, and MajorStep rounds 33 / 4 to 8. StartPosition 1
        // with EndPosition 0 reverses the axis, so depth 0 is at the top and depth grows downward.
        var leftAxis = new LinearAxis
        {
            Position = AxisPosition.Left,
            Title = _inclinometerModel.DepthUnit,
            Font = ConstantsHelpers.GetFontByRegion(),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot,
            Minimum = 0,
            Maximum = maxDepth,
            MajorStep = Math.Round(maxDepth / 4, 0),
            StartPosition = 1,
            EndPosition = 0,
            IsPanEnabled = true,
            IsZoomEnabled = true,
            StringFormat = "0.00"
        };
        model.Axes.Add(leftAxis);

        // add series & recalc
        model.Series.Add(seriesB1);
        // The current series is added first, so it is drawn beneath the last-survey series and
        // listed first in the legend.
        model.Series.Add(antiSeriesB);
        model.Legends.Add(new Legend
        {
            LegendMargin = 0,
            AllowUseFullExtent = true,
            LegendPlacement = LegendPlacement.Outside,
            LegendPosition = LegendPosition.BottomLeft
        });
        // Discards any zoom or pan state so the axes start from their configured and data ranges.
        model.ResetAllAxes();

        return model;
    }

    /// <summary>
    /// Builds the A chart from the A0 and A180 readings by the same steps as BuildPlotModelB. It
    /// draws a zero line for the last survey and, for the current survey, its running total less
    /// the matched last-survey total, on a reversed depth axis.
    /// </summary>
    private PlotModel BuildPlotModelA()
    {
        var xMin = double.MaxValue;
        var xMax = double.MinValue;
        var maxDepth = 0.0;
        var currentCheckSum = 0.0;
        var lastCheckSum = 0.0;

        var model = new PlotModel
        {
            Title = "A",
            TitleFontSize = 40
        };

        var seriesA1 = new LineSeries
        {
            Title = _currHeaderText,
            Font = ConstantsHelpers.GetFontByRegion(),
            MarkerType = MarkerType.Circle,
            MarkerSize = 2,
            MarkerStroke = OxyColors.Black,
            MarkerFill = OxyColors.Red,
            FontSize = 12,
            Color = OxyColors.Blue
        };
        var antiSeriesA = new LineSeries
        {
            Title = _lastHeaderText,
            Font = ConstantsHelpers.GetFontByRegion(),
            MarkerType = MarkerType.Square,
            MarkerSize = 2,
            MarkerStroke = OxyColors.Black,
            MarkerFill = OxyColors.Blue,
            FontSize = 12,
            Color = OxyColors.Red
        };

        // calculate A bias (anti-series)
        for (int i = 0; i < _viewLastDatas.Count; i++)
        {
            var item = _viewLastDatas[i];
            var sum = (item.A0Value - item.A180Value) / 2;
            lastCheckSum += sum;
            var convertSum = ConvertFromDigiNativeToDouble(lastCheckSum.ToString());
            var antiBias = convertSum - convertSum;
            antiSeriesA.Points.Add(new DataPoint(antiBias, item.Depth));
            maxDepth = Math.Max(item.Depth, maxDepth);
        }

        // calculate A and subtract the bias
        var matchedLastCheckSum = 0.0;
        for (int i = 0; i < _viewCurrDatas.Count; i++)
        {
            var item = _viewCurrDatas[i];
            var sum = (item.A0Value - item.A180Value) / 2;
            currentCheckSum += sum;
            var convertSum = ConvertFromDigiNativeToDouble(currentCheckSum.ToString());

            // Depth must match exactly as a double at the same index for the last total to be
            // subtracted. A difference in depth or in row count leaves later rows unadjusted.
            if (i < _viewLastDatas.Count && item.Depth == _viewLastDatas[i].Depth)
            {
                var lastItem = _viewLastDatas[i];
                var lastSum = (lastItem.A0Value - lastItem.A180Value) / 2;
                matchedLastCheckSum += lastSum;
                var convertLast = ConvertFromDigiNativeToDouble(matchedLastCheckSum.ToString());
                convertSum -= convertLast;
            }

            seriesA1.Points.Add(new DataPoint(convertSum, item.Depth));
            xMax = Math.Max(convertSum, xMax);
            xMin = Math.Min(convertSum, xMin);
            maxDepth = Math.Max(item.Depth, maxDepth);
        }

        // pad & compute axis ranges
        maxDepth += maxDepth % 4 + 1;
        var range = Math.Max(Math.Abs(xMax), Math.Abs(xMin));
        var xRange = Math.Round(range, 2);
        if (xRange < 1)
        {
            xRange += 0.01;
        }
        else
        {
            xRange = xRange > 100 ? xRange + 50 : xRange + 5;
            xRange += 4 - xRange % 4;
        }

        // configure axes
        var bottomAxis = new LinearAxis
        {
            Position = AxisPosition.Bottom,
            Title = ConvertUnitStringLanguage(),
            Font = ConstantsHelpers.GetFontByRegion(),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot,
            Angle = 90,
            IsPanEnabled = true,
            IsZoomEnabled = true,
            StringFormat = "0.00"
        };
        model.Axes.Add(bottomAxis);

        var leftAxis = new LinearAxis
        {
            Position = AxisPosition.Left,
            Title = _inclinometerModel.DepthUnit,
            Font = ConstantsHelpers.GetFontByRegion(),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot,
            Minimum = 0,
            Maximum = maxDepth,
            MajorStep = Math.Round(maxDepth / 4, 0),
            StartPosition = 1,
            EndPosition = 0,
            IsPanEnabled = true,
            IsZoomEnabled = true,
            StringFormat = "0.00"
        };
        model.Axes.Add(leftAxis);

        // add series & recalc
        model.Series.Add(seriesA1);
        model.Series.Add(antiSeriesA);
        model.Legends.Add(new Legend
        {
            LegendMargin = 0,
            AllowUseFullExtent = true,
            LegendPlacement = LegendPlacement.Outside,
            LegendPosition = LegendPosition.BottomLeft
        });
        model.ResetAllAxes();

        return model;
    }

    /// <summary>
    /// Fills resultList with one ViewData per parsable row and sets headerText from the header
    /// line. On null or empty input both stay empty, which PlotData treats as not enough readings.
    /// The list is reversed at the end so the file's final row comes first, which is where both
    /// Build methods start their running totals.
    /// </summary>
    private void ProcessCsv(string rawCsv, out List<ViewData> resultList, out string headerText)
    {
        resultList = new();
        headerText = string.Empty;

        if (string.IsNullOrEmpty(rawCsv))
            return;

        // Split into lines
        string[] lines = rawCsv.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        // Extract the header for the first CSV series
        string[] headers = lines[0].Split(',', StringSplitOptions.TrimEntries);
        // Fields are trimmed, so a carriage return left by CRLF line ends is removed along with
        // spaces. The second field is formatted into the AppResources.last pattern for both
        // surveys.
        if (headers.Length > 1)
            headerText = string.Format(AppResources.last, headers[1]);

        // Parse each line into ViewData & compute the two checksums:
        for (int i = 1; i < lines.Length; i++)
        {
            string[] parts = lines[i].Split(',', StringSplitOptions.TrimEntries);
            // Rows with fewer than five fields are skipped, and any fields after the fifth are
            // ignored.
            if (parts.Length < 5) continue;

            // The depth and the four readings are parsed with the invariant culture the file is
            // written in, so a row whose numbers do not parse is skipped.
            if (double.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var depth) &&
                double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var a0) &&
                double.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out var a180) &&
                double.TryParse(parts[3], NumberStyles.Any, CultureInfo.InvariantCulture, out var b0) &&
                double.TryParse(parts[4], NumberStyles.Any, CultureInfo.InvariantCulture, out var b180))
            {
                // Each checksum is the 0 and 180 readings summed and rounded to two decimals; for
                // example, 12.5 and -12.25 give 0.25.
                resultList.Add(new ViewData
                {
                    Depth = depth,
                    A0Value = a0,
                    A180Value = a180,
                    B0Value = b0,
                    B180Value = b180,
                    ACheckSum = Math.Round(a0 + a180, 2),
                    BCheckSum = Math.Round(b0 + b180, 2)
                });
            }
        }

        // reverse the order
        resultList.Reverse();
    }

    /// <summary>
    /// Only the millimetre unit is swapped for its longer localized name. Every other DisplayUnit
    /// string is used as the axis title unchanged.
    /// </summary>
    private string ConvertUnitStringLanguage()
    {
        if (_inclinometerModel.DisplayUnit == AppResources.mm)
            return AppResources.millimeters;

        return _inclinometerModel.DisplayUnit;
    }

    /// <summary>
    /// Formats the running total as a string and converts it using the survey interval and the unit
    /// chosen in InitializeAsync. Before that method runs, the empty model's interval and the unit
    /// field's default value are used.
    /// </summary>
    private double ConvertFromDigiNativeToDouble(string value)
    {
        return ConstantsHelpers.ConvertAndFormatFromDigiNative(value, _inclinometerModel.Interval, _convertedUnit, 6);
    }
    #endregion
}
