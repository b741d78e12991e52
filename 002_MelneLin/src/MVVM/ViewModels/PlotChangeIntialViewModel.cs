/*
 * Loads two inclinometer surveys from the same .dux file, the one read with argument 1 as the
 * initial profile and the one read with argument 0 as the current profile, and draws them as two
 * OxyPlot charts: A from the A0/A180 readings and B from the B0/B180 readings. InitializeAsync, or
 * the PlotData command, parses both CSV texts through ProcessCsv into the ViewData lists and
 * header fields. It then builds both models on the thread pool and assigns PlotModelA and
 * PlotModelB on the main thread so the bound views update. Each chart puts depth on an inverted
 * left axis and, on the bottom axis, the current survey's running half-difference sum minus the
 * initial survey's sum at the same row, with the initial survey drawn along zero. The zoom
 * commands rescale the bottom and left linear axes of both models around their centres, and the
 * tap command navigates to other pages.
 */
using System.Globalization;
using System.Numerics;
using System.Threading;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Views;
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
public partial class PlotChangeIntialViewModel : ObservableObject
{
    /// <summary>
    /// Token source for the latest PlotData run; each run cancels the token handed to the previous
    /// run before creating a new source, so only the newest run's token is live.
    /// </summary>
    CancellationTokenSource _cts;

    DataHandling _dataHandling = new DataHandling();
    /// <summary>
    /// Replaced by InitializeAsync with the file's stored item; until then the builders read
    /// DepthUnit, DisplayUnit and Interval from this default instance.
    /// </summary>
    InclinometerModel _inclinometerModel = new();
    string _fileName;
    /// <summary>
    /// Current survey rows (argument 0), reversed from file order by ProcessCsv; both builders pair
    /// them with _viewInitialDatas by list index.
    /// </summary>
    List<ViewData> _viewCurrDatas = [];
    /// <summary>
    /// Initial survey rows (argument 1), kept in the same reversed order as the current rows so
    /// that index pairing lines up.
    /// </summary>
    List<ViewData> _viewInitialDatas = [];
    string _currHeaderText;
    /// <summary>
    /// Legend title for the initial survey series, formatted from its CSV header; _currHeaderText
    /// plays the same role for the current survey.
    /// </summary>
    string _lastHeaderText;
    string _initialHeaderText;
    ContentPage _contentPage;
    
    [ObservableProperty]
    double _canvasHeight;

    [ObservableProperty]
    double _canvasWidth;

    [ObservableProperty]
    private PlotModel _plotModelA;

    [ObservableProperty]
    private PlotModel _plotModelB;
    
    private readonly PlotController _plotController;
    
    /// <summary>
    /// Unit passed to the digi-native conversion. Only InitializeAsync sets it, and it keeps its
    /// previous value, the enum default at first, when DisplayUnit matches none of the four known
    /// strings.
    /// </summary>
    private ConstantsHelpers.Unit _convertedUnit;
    
    public PlotController PlotController => _plotController;
    
    public PlotChangeIntialViewModel(string filename, ContentPage contentPage)
    {
        NavigationPage.SetTitleIconImageSource(contentPage, "icon.png");
           
        _fileName = filename;
        _contentPage = contentPage;
        // Canvas size follows the display, e.g. a display height of 1000 gives 800 and a width of
        // 600 gives 380.
        CanvasHeight = ConstantsHelpers.DisplayHeight() - 200;
        CanvasWidth = ConstantsHelpers.DisplayWidth() - 220;
    }
    
    [RelayCommand]
    void OnTapGestureRecognizer_Tapped(string imageName)
    {
        // Image names select the navigation target; any name other than the two listed falls back
        // to BasePage.
        switch (imageName)
        {
            case "navigation_cancel_dark":
                ConstantsHelpers.NavigateToAnotherPage(new PlotDataPage(_fileName, false), _contentPage.Navigation);
                break;
            case "ic_action_overflow_dark":
                // The overflow popup is shown against the page itself rather than its Navigation
                // stack.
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
        // Cancelling the old source stops an earlier run's builders only if they have not started
        // yet; the new token belongs to this run alone.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        
        try
        {
            // PlotData does not reload _inclinometerModel or _convertedUnit, so axis titles and
            // conversion use whatever InitializeAsync last set. Both surveys are read before
            // either emptiness check.
            string initialCsv = await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux",1);
            ProcessCsv(initialCsv, out _viewInitialDatas, out _lastHeaderText);
            string currCsv = await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux", 0);
            ProcessCsv(currCsv, out _viewCurrDatas, out _currHeaderText);
            
            // The current survey is checked first, so when both are empty only the
            // complete_a_survey message appears; the method then leaves the page without touching
            // the plot models.
            if(_viewCurrDatas.Count == 0)
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.complete_a_survey, AppResources.ok, AppResources.not_enough_readings);
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                return;
            }
            
             if(_viewInitialDatas.Count == 0)
             {
                 ConstantsHelpers.ShowMessageAlert(AppResources.complete_another_survey, AppResources.ok, AppResources.not_enough_readings); 
                 ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                 return;
             }
             
            // The token only keeps a builder from starting once cancelled and does not interrupt a
            // running build. ConfigureAwait(false) lets the continuation run off the UI thread,
            // hence the main-thread dispatch below.
            var aModel = await Task.Run(() => BuildPlotModelA(), token).ConfigureAwait(false);
            var bModel = await Task.Run(() => BuildPlotModelB(), token).ConfigureAwait(false);
            
            // Both generated properties are set on the main thread, so PropertyChanged for each is
            // raised there and the bound plot views receive the new models.
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                PlotModelA = aModel;
                PlotModelB = bModel;
            });
        }
        catch(OperationCanceledException)
        {
        
        }
        catch(Exception ex)
        {
            // Any exception other than cancellation shows its message and sends the user to
            // BasePage; cancellation itself is swallowed silently.
            ConstantsHelpers.ShowMessageAlert(ex.Message, AppResources.ok, AppResources.not_enough_readings);
             ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
            
        }
    }
    
    [RelayCommand]
    void ZoomIn()
    {
        // Both models zoom together, and a model that has not been built yet is skipped. First
        // throws if a model lacks a LinearAxis at that position; each builder adds exactly one
        // bottom and one left LinearAxis.
        foreach (var model in new[] { PlotModelA, PlotModelB })
        {
            if (model == null) continue;

            // Get the first horizontal and vertical axes
            var bottomAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Bottom);
            var leftAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Left);

            // 0.8 shrinks the visible span to 80% around its centre. ZoomOut's 1.25 is its
            // inverse, so one ZoomIn followed by one ZoomOut restores the span.
            ZoomAxis(bottomAxis, 0.8);
            ZoomAxis(leftAxis, 0.8);

            // Passing false redraws with the new axis ranges without re-reading series data.
            model.InvalidatePlot(false);
        }
    }

    [RelayCommand]
    void ZoomOut()
    {
        foreach (var model in new[] { PlotModelA, PlotModelB })
        {
            if (model == null) continue;

            var bottomAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Bottom);
            var leftAxis = model.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Left);

            ZoomAxis(bottomAxis, 1.25);
            ZoomAxis(leftAxis, 1.25);

            model.InvalidatePlot(false);
        }
    }

    [RelayCommand]
    void ResetZoom()
    {
        foreach (var model in new[] { PlotModelA, PlotModelB })
        {
            // ResetAllAxes drops the zoom so each axis returns to its configured Minimum/Maximum
            // or automatic range, which is the same state each builder leaves its model in.
            model?.ResetAllAxes();
            model?.InvalidatePlot(false);
        }
    }

    private void ZoomAxis(LinearAxis axis, double factor)
    {
        double currentMin = axis.ActualMinimum;
        double currentMax = axis.ActualMaximum;

        // Works from the actual visible range, so repeated zooms compound. For example, min 0, max
        // 10 and factor 0.8 give centre 5 and half-span 10 * 0.5 * 0.8 = 4, so the new range is 1
        // to 9. Factor 1.25 gives -1.25 to 11.25.
        double center = (currentMax + currentMin) / 2;
        double range = (currentMax - currentMin) * 0.5 * factor;

        double newMin = center - range;
        double newMax = center + range;

        axis.Zoom(newMin, newMax);
    }

    public async Task InitializeAsync(CancellationToken token)
    {
        // The stored item is loaded first so that the unit mapping below, and the builders' axis
        // titles and Interval, come from it.
        _inclinometerModel = await _dataHandling.GetInclinometerItemAsync(_fileName + ".dux").ConfigureAwait(false);
        string initialCsv = await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux",1);
        string currCsv = await _dataHandling.GetInclinometerFileDataAsync(_fileName + ".dux", 0);
        
        // mm and digi_metric map to Millimeter, and inch and digi_english map to Inch. The
        // comparison is exact equality against the localized resource strings.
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
        
        // Cancellation is checked only between steps; a parse or build already under way runs to
        // its end.
        token.ThrowIfCancellationRequested();
        ProcessCsv(initialCsv, out _viewInitialDatas,out _lastHeaderText);

        token.ThrowIfCancellationRequested();
        ProcessCsv(currCsv, out _viewCurrDatas,out _currHeaderText);


        token.ThrowIfCancellationRequested();
        // Models are built one after the other, A then B, each on the thread pool, reading the
        // lists and header fields filled just above.
        var aModel = await Task.Run(() => BuildPlotModelA(), token).ConfigureAwait(false);
        var bModel = await Task.Run(() => BuildPlotModelB(), token).ConfigureAwait(false);

        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            PlotModelA = aModel;
            PlotModelB = bModel;
        });
    }

    private PlotModel BuildPlotModelB()
    {
        // The extremes start at opposite limits so that the first value sets both xMax and xMin.
        double xMax = double.MinValue;
        double xMin = double.MaxValue;
        double maxDepth = 0;
        double aChecksumValue = 0;
        double bChecksumValue = 0;
        double pastChecksumValue = 0;
        
        PlotModel plotModel = new PlotModel
        {
            Title = "B",
            TitleFontSize = 40,
        };
        
        // aHeaderSeries carries the current survey, titled from the argument-0 header;
        // bHeaderSeries carries the initial survey.
        var aHeaderSeries = new LineSeries
        {
            Title = _currHeaderText,
            Font = ConstantsHelpers.GetFontByRegion(),
            MarkerType = MarkerType.Circle,
            MarkerSize = 2, // Size of the circle marker
            MarkerStroke = OxyColors.Black, // Border color of the marker
            MarkerFill = OxyColors.Red,
            FontSize = 12, // Font size for the series title
            Color = OxyColors.Blue // Color for the lines
        };
        
        var bHeaderSeries = new LineSeries
        {
            Title = _lastHeaderText,
            Font = ConstantsHelpers.GetFontByRegion(),
            MarkerType = MarkerType.Square, // Shape of the marker
            MarkerSize = 2, // Size of the square marker
            MarkerStroke = OxyColors.Black, // Border color of the marker
            MarkerFill = OxyColors.Blue,
            FontSize = 12, // Font size for the series title
            Color = OxyColors.Red // Color for the lines
        };

        // Unlike BuildPlotModelA, this loop feeds the initial survey's converted running sum into
        // xMax/xMin before zeroing the point, so those extremes cover both surveys.
        for (int i = 0; i < _viewInitialDatas.Count; i++)
        {
            var data = _viewInitialDatas[i];
            // Half the difference of the opposing readings, summed down the list; for example,
            // rows 10/-10 and then 6/-4 give running sums 10 and 15.
            var bCheckSum = (data.B0Value - data.B180Value) / 2;
            pastChecksumValue += bCheckSum;
            var depth = data.Depth;

            var aNativeValue = ConvertFromDigiNativeToDouble(pastChecksumValue.ToString());

            xMax = Math.Max(aNativeValue, xMax);
            xMin = Math.Min(aNativeValue, xMin);
            maxDepth = Math.Max(depth, maxDepth);

            aNativeValue = aNativeValue - aNativeValue; // to start plot with (0,0) coordinate
            bHeaderSeries.Points.Add(new DataPoint(aNativeValue, depth));
        }

        for (int i = 0; i < _viewCurrDatas.Count; i++)
        {
            var data = _viewCurrDatas[i];
            var aCheckSum = (data.B0Value - data.B180Value) / 2;
            aChecksumValue += aCheckSum;
            var depth = data.Depth;

            var aNativeValue = ConvertFromDigiNativeToDouble(aChecksumValue.ToString());

            // A row is offset only when the initial row at the same index has exactly the same
            // depth. Only then does its reading join bChecksumValue, so the initial running sum
            // skips rows whose depths differ. For example, current sums 10 and 20 against initial
            // sums 8 and 16 plot converted(10) - converted(8), then converted(20) - converted(16).
            // Unmatched rows plot the plain current sum.
            if (i < _viewInitialDatas.Count && depth == _viewInitialDatas[i].Depth)
            {
                bChecksumValue += (_viewInitialDatas[i].B0Value - _viewInitialDatas[i].B180Value) / 2;
                var bNativeValue = ConvertFromDigiNativeToDouble(bChecksumValue.ToString());
                aNativeValue -= bNativeValue;
            }
            xMax = Math.Max(aNativeValue, xMax);
            xMin = Math.Min(aNativeValue, xMin);
            maxDepth = Math.Max(depth, maxDepth);

            aHeaderSeries.Points.Add(new DataPoint(aNativeValue, depth));
        }
        //% 4 to align the Major grid lines with bottom of X axis
        maxDepth += maxDepth % 4 + 1;
        // For example, maxDepth 22 gives 22 % 4 = 2, then 22 + 2 + 1 = 25 as the depth axis maximum.
        var maxYValue = Math.Round(Math.Max(Math.Abs(xMax), Math.Abs(xMin)), 2);
        //Increase the size of graph for little top padding, 4 is for align bottom major gridlines
        var maxValue = maxYValue < 1 ? maxYValue + 0.01 : maxYValue > 100 ? maxYValue + 50 : maxYValue + 5;
        // Rounds up to the next multiple of 4 and adds a full 4 when the value is already a
        // multiple: 27 becomes 28 and 28 becomes 32. For example, maxYValue 23 plus 5 gives 28,
        // then 32.
        maxValue += 4 - (maxValue % 4);
        // This axis sets no Minimum or Maximum, so OxyPlot sizes it from the series data; Angle 90
        // turns its tick labels.
        plotModel.Axes.Add(new LinearAxis
        {
            Position = AxisPosition.Bottom,  // Change to Bottom for horizontal axis
            Title = ConvertUnitStringLanguage(),
            Font = ConstantsHelpers.GetFontByRegion(),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot,
            Angle = 90,
            IsPanEnabled = true, // Enable panning
            IsZoomEnabled = true, //
            StringFormat = "0.00"
        });

        // StartPosition 1 and EndPosition 0 invert the axis so that depth 0 sits at the top.
        // MajorStep splits 0..maxDepth into about four steps, e.g. maxDepth 25 gives 25 / 4 =
        // 6.25, rounded to 6.
        plotModel.Axes.Add(new LinearAxis
        {
            Position = AxisPosition.Left,  // Left for vertical axis (y-axis)
            Title = _inclinometerModel.DepthUnit,
            Font = ConstantsHelpers.GetFontByRegion(),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot,
            Minimum = 0,
            Maximum = maxDepth,
            MajorStep = Math.Round(maxDepth / 4, 0),
            StartPosition = 1,
            EndPosition = 0,
            IsPanEnabled = true, // Enable panning
            IsZoomEnabled = true,
            StringFormat = "0.00"
        });
        
        //series
        plotModel.Series.Add(aHeaderSeries);
        // The current series is added before the initial one, and the legend lists them in that
        // order.
        plotModel.Series.Add(bHeaderSeries);

        //legend
        plotModel.Legends.Add(new Legend
        {
            LegendMargin = 0,
            AllowUseFullExtent = true,
            LegendPlacement = LegendPlacement.Outside,
            LegendPosition = LegendPosition.BottomLeft
        });
        
        // Clears any view range so the new model starts at its configured and automatic axis
        // ranges.
        plotModel.ResetAllAxes();
        return plotModel;
    }

    private PlotModel BuildPlotModelA()
    {
        // Same layout as BuildPlotModelB, built from the A0/A180 pair instead.
        double xMax = double.MinValue;
        double xMin = double.MaxValue;
        double maxDepth = 0;
        double aChecksumValue = 0;
        double pastChecksumValue = 0;

        PlotModel plotModel = new PlotModel
        {
            Title = "A",
            TitleFontSize = 40,
        };
        
        var aHeaderSeries = new LineSeries
        {
            Title =_currHeaderText,
            Font = ConstantsHelpers.GetFontByRegion(),
            MarkerType = MarkerType.Circle, // Shape of the marker
            MarkerSize = 2, // Size of the circle marker
            MarkerStroke = OxyColors.Black, // Border color of the marker
            MarkerFill = OxyColors.Red,
            FontSize = 12, // Font size for the series title
            Color = OxyColors.Blue // Color for the lines
        };
        
        var bHeaderSeries = new LineSeries
        {
            Title = _lastHeaderText,
            Font = ConstantsHelpers.GetFontByRegion(),
            MarkerType = MarkerType.Square, // Shape of the marker
            MarkerSize = 2, // Size of the square marker
            MarkerStroke = OxyColors.Black, // Border color of the marker
            MarkerFill = OxyColors.Blue,
            FontSize = 12, // Font size for the series title
            Color = OxyColors.Red // Color for the lines
        };

        // Here the initial loop only widens maxDepth; xMax and xMin come from the current survey
        // alone.
        for (int i = 0; i < _viewInitialDatas.Count; i++)
        {
            var data = _viewInitialDatas[i];
            var checksum = (data.A0Value - data.A180Value) / 2;
            pastChecksumValue += checksum;
            var aNativeValue = ConvertFromDigiNativeToDouble(pastChecksumValue.ToString());
            aNativeValue = aNativeValue - aNativeValue; // to start plot with (0,0) coordinate
            bHeaderSeries.Points.Add(new DataPoint(aNativeValue, data.Depth));

            maxDepth = Math.Max(data.Depth, maxDepth);
        }
        var pastPointValue = 0.0;
        for (int i = 0; i < _viewCurrDatas.Count; i++)
        {
            var data = _viewCurrDatas[i];
            var checksum = (data.A0Value - data.A180Value) / 2;
            aChecksumValue += checksum;
            var aNativeValue = ConvertFromDigiNativeToDouble(aChecksumValue.ToString());
            
            // Same pairing rule as in BuildPlotModelB: the index must fall inside the initial list
            // and the depths must be exactly equal, and pastPointValue accumulates matched rows
            // only.
            if (i < _viewInitialDatas.Count)
            {
                if (data.Depth == _viewInitialDatas[i].Depth)
                {
                    var pastData = _viewInitialDatas[i];
                    pastPointValue += (pastData.A0Value - pastData.A180Value) / 2;
                    var nativePointValue = ConvertFromDigiNativeToDouble(pastPointValue.ToString());
                    aNativeValue -= nativePointValue;
                }
                
            }
            aHeaderSeries.Points.Add(new DataPoint(aNativeValue,  data.Depth));
            
            xMax = Math.Max(aNativeValue, xMax);

            xMin = Math.Min(aNativeValue, xMin);
            
            maxDepth = Math.Max(data.Depth, maxDepth);
        }
        
        // For example, maxDepth 30 becomes 30 + 2 + 1 = 33. With no rows at all, maxDepth stays 0
        // and becomes 1.
        maxDepth += maxDepth % 4 + 1; //4 is for align Major gridlines with bottom of x axis
        var maxValue = Math.Round(Math.Max(Math.Abs(xMax), Math.Abs(xMin)), 2);
        // Below 1 only 0.01 is added, with no rounding to 4, so 0.5 becomes 0.51. Above that, 3.2
        // becomes 8.2 and then 12, and 120 becomes 170 and then 172.
        if (maxValue < 1)
        {
            maxValue += 0.01;
        }
        else
        {
            maxValue = maxValue > 100 ? maxValue + 50 : maxValue + 5;
            maxValue += 4 - (maxValue % 4);
        }

        // Add the linear axis for displaying the checksum values
        plotModel.Axes.Add(new LinearAxis
        {
            Position = AxisPosition.Bottom,
            Title = ConvertUnitStringLanguage(),
            Font = ConstantsHelpers.GetFontByRegion(),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot,
            Angle = 90,
            IsPanEnabled = true, // Enable panning
            IsZoomEnabled = true,
            StringFormat = "0.00"
        });

        //Add the linear axis for displaying the depth values
        plotModel.Axes.Add(new LinearAxis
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
            IsPanEnabled = true, // Enable panning
            IsZoomEnabled = true,
            StringFormat = "0.00"
        });
        
        //series
        plotModel.Series.Add(aHeaderSeries);
        plotModel.Series.Add(bHeaderSeries);

        //legend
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
        // Both outputs are set before any return, so null or empty input yields an empty list and
        // an empty header.
        resultList = new List<ViewData>();
        headerText = string.Empty;
        if(string.IsNullOrEmpty(rawCsv)) return;
        // Splitting on '\n' leaves a trailing '\r' on CRLF lines; TrimEntries in the comma splits
        // below strips it from each field.
        var lines = rawCsv.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        // The first line is the header, and its second field is formatted into the localized last
        // text; a header with a single field leaves headerText empty.
        var data = lines[0].Split(',', StringSplitOptions.TrimEntries);
            
        if (data.Length> 1)
            headerText = string.Format(AppResources.last,  data[1]);
        
        for (int i = 1; i < lines.Length; i++)
        {
            var values = lines[i].Split(',', StringSplitOptions.TrimEntries);
            // A row is dropped when it has fewer than five fields or when any of the five numbers
            // fails to parse; fields after the fifth are ignored.
            if (values.Length < 5) continue;
            // The depth and the four readings are parsed with the invariant culture the file is
            // written in, whatever the device culture.
            if (!double.TryParse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var depth)) continue;
            if (!double.TryParse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var a0)) continue;
            if (!double.TryParse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture, out var a180)) continue;
            if (!double.TryParse(values[3], NumberStyles.Any, CultureInfo.InvariantCulture, out var b0)) continue;
            if (!double.TryParse(values[4], NumberStyles.Any, CultureInfo.InvariantCulture, out var b180)) continue;


            // ACheckSum and BCheckSum hold the sums of the paired readings rounded to two places,
            // e.g. 12.34 and -12.30 give 0.04. The builders compute their own half-differences
            // from the raw readings.
            var resultPoint = new ViewData
            {
                Depth = depth,
                A0Value = a0,
                A180Value = a180,
                B0Value = b0,
                B180Value = b180,
                ACheckSum = Math.Round(a0 + a180, 2),
                BCheckSum = Math.Round(b0 + b180, 2)
            };

            resultList.Add(resultPoint);
        }

        // After the reversal the first element is the file's last data row, so the builders start
        // their running sums from it and pair the two surveys by this reversed index.
        resultList.Reverse(); // Lets show top to bottom
    }
    
    /// <summary>
    /// Only the mm display unit is swapped for the localized millimeters word; every other unit
    /// string is shown as stored.
    /// </summary>
    private string ConvertUnitStringLanguage()
    {
        if (_inclinometerModel.DisplayUnit == AppResources.mm)
        {
            return AppResources.millimeters;
        }
        else return _inclinometerModel.DisplayUnit;
    }
    
    /// <summary>
    /// The value arrives as the double.ToString text produced in the builders and is converted
    /// using the item's Interval and _convertedUnit.
    /// </summary>
    private double ConvertFromDigiNativeToDouble(string value)
    {
        return ConstantsHelpers.ConvertAndFormatFromDigiNative(value, _inclinometerModel.Interval, _convertedUnit, 6);
    }
}
