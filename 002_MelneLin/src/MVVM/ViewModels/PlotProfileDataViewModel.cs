/*
 * Loads one inclinometer survey file, parses its CSV readings and turns them into two OxyPlot
 * depth profiles, one for the A readings and one for the B readings, with commands to zoom, reset
 * and navigate away. InitializeAsync reads the inclinometer item first, because its display unit,
 * depth unit and interval feed the unit conversion and axis titles. It then parses the CSV into
 * _viewDatas and _currHeaderText. Both plot builders read those shared fields on background
 * threads, so parsing must finish before they run. PlotData repeats the parse-and-build path but
 * reuses the item and unit already set by InitializeAsync.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using Microsoft.Maui.Controls;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class PlotProfileDataViewModel : ObservableObject
{
    /// <summary>
    /// Belongs to PlotData only: each call cancels the previous call's source before creating its
    /// own.
    /// </summary>
    private CancellationTokenSource? _cts;

    private string _fileName;

    private string? _currHeaderText;

    /// <summary>
    /// The page used for navigation and for the title icon.
    /// </summary>
    private ContentPage _contentPage;

    private DataHandling _dataHandling = new();

    private InclinometerModel _inclinometerModel = new();

    private List<ViewData> _viewDatas = new();

    /// <summary>
    /// Set from the display unit in InitializeAsync and passed to every conversion, so conversions
    /// made before that method runs use the enum's default value.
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
    public PlotController PlotController { get { return _plotController; } }

    public PlotProfileDataViewModel(string filename, ContentPage contentPage)
    {
        // Set the title icon for the content page
        NavigationPage.SetTitleIconImageSource(contentPage, "icon.png");

        _fileName = filename;

        _contentPage = contentPage;

        // Backing fields are set directly because no binding observes the object yet; the margins
        // 200 and 220 are taken off the display size.
        _canvasHeight = ConstantsHelpers.DisplayHeight() - 200;
        _canvasWidth = ConstantsHelpers.DisplayWidth() - 220;
    }

    [RelayCommand]
    private void OnTapGestureRecognizer_Tapped(string imageName)
    {
        // Picks the destination by the tapped image name; any other name returns to BasePage.
        switch (imageName)
        {
            case "navigation_cancel_dark":
                ConstantsHelpers.NavigateToAnotherPage(new PlotDataPage(_fileName!, false), _contentPage.Navigation);
                break;
            case "ic_action_overflow_dark":
                ConstantsHelpers.NavigateToAnotherPage(new OptionPopupPage(_contentPage, null!), _contentPage);
                break;

            default:
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                break;
        }
    }

    [RelayCommand]
    public async Task PlotData()
    {
        // Cancelling the earlier source only stops its Task.Run steps that have not started yet,
        // because the builders never check the token themselves.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;

        try
        {
            var rawCsv = await _dataHandling.GetInclinometerFileDataAsync($"{_fileName}.dux", 0);

            // Overwrites the shared row list and header, which the builders below read.
            ProcessCsv(rawCsv, out _viewDatas, out _currHeaderText);

            // A file with no valid data rows ends in an alert and a return to BasePage instead of
            // an empty plot.
            if (_viewDatas.Count == 0)
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.complete_a_survey, AppResources.ok,
                    AppResources.not_enough_readings);
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                return;
            }

            // The models are built one after the other on the thread pool; ConfigureAwait(false)
            // means the code after this may not be on the UI thread.
            var aModel = await Task.Run(() => BuildPlotModelA(), token).ConfigureAwait(false);
            var bModel = await Task.Run(() => BuildPlotModelB(), token).ConfigureAwait(false);

            // Invoke UI updates on main thread
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Setting the generated properties raises change notifications for the bound plot
                // views, so this runs on the main thread.
                PlotModelA = aModel;
                PlotModelB = bModel;
            });
        }
        catch (OperationCanceledException)
        {
            // Ignore
        }
        catch (Exception ex)
        {
            // Any other failure, such as a read or conversion error, shows its message and returns
            // to BasePage.
            ConstantsHelpers.ShowMessageAlert(ex.Message, AppResources.ok, AppResources.not_enough_readings);
            ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
        }
    }

    [RelayCommand]
    private void ZoomIn()
    {
        foreach (var model in new[] { PlotModelA, PlotModelB })
        {
            if (model is null) continue;

            // First throws if a model lacks a bottom or left LinearAxis; both builders add one of
            // each.
            var xAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Bottom);
            var yAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Left);

            // A factor of 0.8 shrinks the visible span to 80 percent around its centre.
            ZoomAxis(xAxis, 0.8);
            ZoomAxis(yAxis, 0.8);
            model.InvalidatePlot(false);
        }
    }

    [RelayCommand]
    private void ZoomOut()
    {
        foreach (var model in new[] { PlotModelA, PlotModelB })
        {
            if (model is null) continue;

            var xAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Bottom);
            var yAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Left);

            // 1.25 is the reciprocal of 0.8, so one ZoomOut undoes one ZoomIn: a span of 8 grows
            // back to 10.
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
            // Returns each axis to the range set when the model was built, such as 0 to maxDepth
            // on the depth axis.
            model?.ResetAllAxes();
            model?.InvalidatePlot(false);
        }
    }


    /// <summary>
    /// Zooms around the middle of the current visible range. Example: min 0, max 10, factor 0.8
    /// gives mid 5 and half-span 10 * 0.5 * 0.8 = 4, so the axis shows 1 to 9.
    /// </summary>
    private void ZoomAxis(LinearAxis axis, double factor)
    {
        var min = axis.ActualMinimum;
        var max = axis.ActualMaximum;
        var mid = (min + max) / 2;
        var range = (max - min) * 0.5 * factor;
        axis.Zoom(mid - range, mid + range);
    }

    public async Task InitializeAsync(CancellationToken token)
    {
        // Load inclinometer item
        _inclinometerModel = await _dataHandling.GetInclinometerItemAsync($"{_fileName}.dux")
            .ConfigureAwait(false);

        await _dataHandling.GetInclinometerFileDataAsync($"{_fileName}.dux", 2);

        var rawCsv = await _dataHandling.GetInclinometerFileDataAsync($"{_fileName}.dux", 0);

        // Metric display units both map to Millimeter and English ones to Inch; any other unit
        // leaves _convertedUnit unchanged.
        if (_inclinometerModel.DisplayUnit == AppResources.mm)
        {
            _convertedUnit = ConstantsHelpers.Unit.Millimeter;
        }
        else if (_inclinometerModel.DisplayUnit == AppResources.inch)
        {
            _convertedUnit = ConstantsHelpers.Unit.Inch;
        }
        else if (_inclinometerModel.DisplayUnit == AppResources.digi_metric)
        {
            _convertedUnit = ConstantsHelpers.Unit.Millimeter;
        }
        else if (_inclinometerModel.DisplayUnit == AppResources.digi_english)
        {
            _convertedUnit = ConstantsHelpers.Unit.Inch;
        }

        // The token is checked only between steps, so a cancel during a file read takes effect
        // after that read finishes.
        token.ThrowIfCancellationRequested();

        ProcessCsv(rawCsv, out _viewDatas, out _currHeaderText);

        token.ThrowIfCancellationRequested();

        var aModel = await Task.Run(() => BuildPlotModelA(), token).ConfigureAwait(false);
        var bModel = await Task.Run(() => BuildPlotModelB(), token).ConfigureAwait(false);

        // Invoke UI updates on main thread
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            PlotModelA = aModel;
            PlotModelB = bModel;
        });
    }

    private PlotModel BuildPlotModelA()
    {
        double maxDepth = default;
        double aCumulative = 0.0;

        var plotModelA = new PlotModel
        {
            Title = "A",
            TitleFontSize = 40
        };

        var aSeries = new LineSeries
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

        // Rows arrive reversed by ProcessCsv, so the running sum starts at the last row of the
        // file.
        foreach (var item in _viewDatas)
        {
            // Each step is half the difference of the opposite readings; A0 = 10 and A180 = -6
            // give (10 - (-6)) / 2 = 8, added to the running total.
            var aValue = (item.A0Value - item.A180Value) / 2;
            aCumulative += aValue;

            // The cumulative value is converted as a string, using the survey interval and the
            // chosen unit.
            var aDouble = ConvertFromDigiNativeToDouble(aCumulative.ToString());

            aSeries.Points.Add(new DataPoint(aDouble, item.Depth));

            maxDepth = Math.Max(item.Depth, maxDepth);
        }

        // Pads the depth axis past the deepest row. Example: 30 gives 30 % 4 = 2, so 30 + 2 + 1 =
        // 33, and MajorStep = Math.Round(33 / 4) = 8.
        maxDepth += maxDepth % 4 + 1;

        var xAxis = new LinearAxis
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
        plotModelA.Axes.Add(xAxis);

        // StartPosition 1 and EndPosition 0 flip the axis so depth 0 is at the top and depth grows
        // downward.
        var yAxis = new LinearAxis
        {
            Position = AxisPosition.Left,
            Title = _inclinometerModel.DepthUnit,
            Font = ConstantsHelpers.GetFontByRegion(),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot,
            Minimum = 0,
            Maximum = maxDepth,
            MajorStep = Math.Round(maxDepth / 4, 0),
            StartPosition = 1.0,
            EndPosition = 0.0,
            IsPanEnabled = true,
            IsZoomEnabled = true,
            StringFormat = "0.00"
        };
        plotModelA.Axes.Add(yAxis);

        plotModelA.Series.Add(aSeries);

        plotModelA.Legends.Add(new Legend
        {
            LegendMargin = 0,
            AllowUseFullExtent = true,
            LegendPlacement = LegendPlacement.Outside,
            LegendPosition = LegendPosition.TopRight,
        });

        // Makes the new axes use their configured ranges when the plot first renders.
        plotModelA.ResetAllAxes();

        return plotModelA;
    }

    /// <summary>
    /// Mirrors BuildPlotModelA with the B0 and B180 readings; a change to one builder usually
    /// belongs in both.
    /// </summary>
    private PlotModel BuildPlotModelB()
    {
        double maxDepth = default;
        double bCumulative = 0.0;

        var plotModelB = new PlotModel
        {
            Title = "B",
            TitleFontSize = 40
        };

        var bSeries = new LineSeries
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

        foreach (var item in _viewDatas)
        {
            // Same half-difference step as the A profile: B0 = 4 and B180 = 2 add (4 - 2) / 2 = 1.
            var bValue = (item.B0Value - item.B180Value) / 2;
            bCumulative += bValue;

            var bDouble = ConvertFromDigiNativeToDouble(bCumulative.ToString());

            bSeries.Points.Add(new DataPoint(bDouble, item.Depth));

            maxDepth = Math.Max(item.Depth, maxDepth);
        }

        // Same padding rule as the A plot, so both depth axes get the same range for the same
        // rows.
        maxDepth += maxDepth % 4 + 1;

        var xAxis = new LinearAxis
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
        plotModelB.Axes.Add(xAxis);

        var yAxis = new LinearAxis
        {
            Position = AxisPosition.Left,
            Title = _inclinometerModel.DepthUnit,
            Font = ConstantsHelpers.GetFontByRegion(),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot,
            Minimum = 0,
            Maximum = maxDepth,
            MajorStep = Math.Round(maxDepth / 4, 0),
            StartPosition = 1.0,
            EndPosition = 0.0,
            IsPanEnabled = true,
            IsZoomEnabled = true,
            StringFormat = "0.00"
        };
        plotModelB.Axes.Add(yAxis);

        plotModelB.Series.Add(bSeries);

        plotModelB.Legends.Add(new Legend
        {
            LegendMargin = 0,
            AllowUseFullExtent = true,
            LegendPlacement = LegendPlacement.Outside,
            LegendPosition = LegendPosition.TopRight,
        });

        plotModelB.ResetAllAxes();

        return plotModelB;
    }

    /// <summary>
    /// Expects a header line and then rows of depth, A0, A180, B0, B180; it always sets both out
    /// values, and empty input leaves an empty list and header.
    /// </summary>
    private void ProcessCsv(string rawCsv, out List<ViewData> resultList, out string headerText)
    {
        resultList = [];

        headerText = string.Empty;
        if (string.IsNullOrEmpty(rawCsv))
            return;

        // Blank lines are dropped; a trailing carriage return is removed by the column trim below.
        var lines = rawCsv.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        // Only the header's second column is used, inserted into the localized "last" format
        // string.
        var headerLine = lines[0].Split(',', StringSplitOptions.TrimEntries);
        if (headerLine.Length > 1)
        {
            headerText = string.Format(AppResources.last, headerLine[1]);
        }

        // Rows with fewer than five columns, or any value that does not parse, are skipped without
        // error.
        for (var line = 1; line < lines.Length; line++)
        {
            var cols = lines[line].Split(',', StringSplitOptions.TrimEntries);

            // The depth and the four readings are parsed with the invariant culture the file is
            // written in, whatever the device culture.
            if (cols.Length >= 5 &&
                double.TryParse(cols[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var depth) &&
                double.TryParse(cols[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var a0) &&
                double.TryParse(cols[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var a180) &&
                double.TryParse(cols[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var b0) &&
                double.TryParse(cols[4], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var b180))
            {
                // The checksums are the sums of the opposite readings, converted the same way as
                // the plotted values.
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
        // Reversing puts the rows in the order the builders accumulate them.
        resultList.Reverse();
    }

    private string ConvertUnitStringLanguage()
    {
        // Only the millimetre unit is swapped for its localized long name; other units are used as
        // stored.
        if (_inclinometerModel.DisplayUnit == AppResources.mm)
        {
            return AppResources.millimeters;
        }
        return _inclinometerModel.DisplayUnit;
    }

    private double ConvertFromDigiNativeToDouble(string value)
    {
        // Uses the item's interval and the unit chosen in InitializeAsync, so the item must be
        // loaded before results match the file's units.
        return ConstantsHelpers.ConvertAndFormatFromDigiNative(value, _inclinometerModel.Interval, _convertedUnit, 6);
    }
}
