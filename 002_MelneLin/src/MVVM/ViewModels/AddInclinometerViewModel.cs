using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using System.Globalization;
using System.Text.RegularExpressions;

namespace MelneLin.MVVM.ViewModels;

/// <summary>
/// The add/edit inclinometer form. Done validates every field, then saves the inclinometer's .dux
/// file through DataHandling and returns to the list.
/// </summary>
[Preserve(AllMembers = true)]
public partial class AddInclinometerViewModel : ObservableObject
{
    #region Members

    /// <summary>
    /// Site and inclinometer make up the file name "Site-Inclinometer", and the list takes the text
    /// before a '.' as that name, so they allow letters, digits, spaces, '_' and '-' only.
    /// </summary>
    private const string NamePattern = @"^[\p{L}\p{N} _-]+$";

    private readonly INavigation _navigation;
    private readonly ContentPage _handle;
    private readonly DataHandling _dataHandling = new DataHandling();
    private readonly bool _edit;
    /// <summary>
    /// File name of the inclinometer being edited; a changed site or inclinometer renames it.
    /// </summary>
    private readonly string _name;

    [ObservableProperty]
    private string _title;
    [ObservableProperty]
    private string _site;
    [ObservableProperty]
    private string _inclinometer;
    [ObservableProperty]
    private string _description;
    [ObservableProperty]
    private string _a0Direction;
    [ObservableProperty]
    private string _unit;
    [ObservableProperty]
    private string _displayUnit;
    [ObservableProperty]
    private string _depthUnit;
    [ObservableProperty]
    private string _interval;
    [ObservableProperty]
    private string _topDepth;
    [ObservableProperty]
    private string _bottomDepth;

    [ObservableProperty]
    private Color _siteLabelColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _inclinometerLabelColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _descriptionLabelColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _a0LabelColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _intervalLabelColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _topDepthLabelColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _bottomDepthLabelColor = ConstantsHelpers.blackColor;

    [ObservableProperty]
    private Color _siteTextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _inclinometerTextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _a0TextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _intervalTextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _topDepthTextColor = ConstantsHelpers.blackColor;
    [ObservableProperty]
    private Color _bottomDepthTextColor = ConstantsHelpers.blackColor;

    #endregion Members

    #region Properties

    /// <summary>
    /// The unit choices; the page sets the same list on the picker itself.
    /// </summary>
    public List<string> Items { get; } = new() { AppResources.metric, AppResources.english };

    #endregion Properties

    #region Constructor

    public AddInclinometerViewModel(INavigation navigation, ContentPage handle, bool edit, string name)
    {
        NavigationPage.SetTitleIconImageSource(handle, "icon.png");
        _navigation = navigation;
        _handle = handle;
        _edit = edit;
        _name = name;

        if (edit)
        {
            Title = AppResources.edit_inclinometer;
            // Not awaited: the fields fill in once the file has been read.
            GetInclinometer();
        }
        else
            Title = AppResources.add_inclinometer;
    }

    #endregion Constructor

    #region Command

    [RelayCommand]
    private void OnTapGestureRecognizer_Tapped(string imageName)
    {
        switch (imageName)
        {
            case "navigation_cancel_dark":
                ConstantsHelpers.NavigateToAnotherPage(new InclinometerListPage(false), _navigation);
                break;

            case "ic_action_done_dark":
                SaveInclinometer();
                break;

            case "ic_action_overflow_dark":
                ConstantsHelpers.NavigateToAnotherPage(new OptionPopupPage(_handle), _handle);
                break;
        }
    }

    /// <summary>
    /// Metric selects mm and metres, English inches and feet.
    /// </summary>
    [RelayCommand]
    private void PickerSelectedIndexChange(object selectedItem)
    {
        if (selectedItem as string == AppResources.metric)
        {
            Unit = AppResources.metric;
            DisplayUnit = AppResources.mm;
            DepthUnit = AppResources.meters;
        }
        else if (selectedItem as string == AppResources.english)
        {
            Unit = AppResources.english;
            DisplayUnit = AppResources.inch;
            DepthUnit = AppResources.feet;
        }
    }

    /// <summary>
    /// Toggles the display unit between mm and digi metric, or inch and digi English.
    /// </summary>
    [RelayCommand]
    private void DisplayUnitClickEvent()
    {
        if (DisplayUnit == AppResources.mm)
            DisplayUnit = AppResources.digi_metric;
        else if (DisplayUnit == AppResources.digi_metric)
            DisplayUnit = AppResources.mm;
        else if (DisplayUnit == AppResources.inch)
            DisplayUnit = AppResources.digi_english;
        else if (DisplayUnit == AppResources.digi_english)
            DisplayUnit = AppResources.inch;
    }

    #endregion Command

    #region Private Function

    private async void GetInclinometer()
    {
        InclinometerModel model = await _dataHandling.GetInclinometerAsync(_name);
        if (model == null)
            return;

        Site = model.Site;
        Inclinometer = model.Inclinometer;
        Description = model.Description;
        A0Direction = model.A0Direction.ToString();
        // The unit goes first: selecting it on the picker resets the display and depth units.
        Unit = model.Unit;
        DisplayUnit = model.DisplayUnit;
        DepthUnit = model.DepthUnit;
        Interval = model.Interval.ToString();
        TopDepth = model.TopDepth.ToString();
        BottomDepth = model.BottomDepth.ToString();
    }

    /// <summary>
    /// Validates, then writes the file; a new name that is already taken is refused. The method is
    /// async void, so it returns to the caller at its first await.
    /// </summary>
    private async void SaveInclinometer()
    {
        if (!ValidateControls(out double a0, out double interval, out double topDepth, out double bottomDepth))
            return;

        string newName = Site.Trim() + "-" + Inclinometer.Trim();
        if ((!_edit || newName != _name) && await _dataHandling.GetInclinometerAsync(newName) != null)
        {
            SiteLabelColor = SiteTextColor = ConstantsHelpers.redColor;
            InclinometerLabelColor = InclinometerTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.inclinometer_already_exists);
            return;
        }

        var model = new InclinometerModel
        {
            Site = Site.Trim(),
            Inclinometer = Inclinometer.Trim(),
            Description = Description?.Trim() ?? string.Empty,
            A0Direction = a0,
            Unit = Unit,
            // The file keeps mm or inch, the units DuxValidator accepts; the digi units are only
            // a choice of display.
            DisplayUnit = DisplayUnit == AppResources.digi_metric ? AppResources.mm
                : DisplayUnit == AppResources.digi_english ? AppResources.inch
                : DisplayUnit,
            DepthUnit = DepthUnit,
            Interval = interval,
            TopDepth = topDepth,
            BottomDepth = bottomDepth
        };

        if (await _dataHandling.SaveInclinometerAsync(model, _edit, _name, newName))
            ConstantsHelpers.NavigateToAnotherPage(new InclinometerListPage(false), _navigation);
        else
            ConstantsHelpers.ShowMessageAlert(AppResources.save_error, null);
    }

    /// <summary>
    /// Every colour is reset first. Checks stop at the first failure, which turns its label and
    /// text red and shows its message. A survey has a row per interval from top to bottom, and
    /// DuxValidator expects bottom / top rows, so the top depth must equal the interval.
    /// </summary>
    private bool ValidateControls(out double a0, out double interval, out double topDepth, out double bottomDepth)
    {
        SiteLabelColor = SiteTextColor = ConstantsHelpers.blackColor;
        InclinometerLabelColor = InclinometerTextColor = ConstantsHelpers.blackColor;
        DescriptionLabelColor = ConstantsHelpers.blackColor;
        A0LabelColor = A0TextColor = ConstantsHelpers.blackColor;
        IntervalLabelColor = IntervalTextColor = ConstantsHelpers.blackColor;
        TopDepthLabelColor = TopDepthTextColor = ConstantsHelpers.blackColor;
        BottomDepthLabelColor = BottomDepthTextColor = ConstantsHelpers.blackColor;

        a0 = interval = topDepth = bottomDepth = 0;
        bool english = Unit == AppResources.english;

        if (string.IsNullOrWhiteSpace(Site) || !Regex.IsMatch(Site.Trim(), NamePattern))
        {
            SiteLabelColor = SiteTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.site_name_validation);
            return false;
        }

        if (string.IsNullOrWhiteSpace(Inclinometer) || !Regex.IsMatch(Inclinometer.Trim(), NamePattern))
        {
            InclinometerLabelColor = InclinometerTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.invalid_inclinometer);
            return false;
        }

        // The description is a field of the comma-separated Installation line.
        if (Description != null && Description.Contains(','))
        {
            DescriptionLabelColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.name_validation);
            return false;
        }

        if (!TryParseNumber(A0Direction, out a0) || a0 < 0 || a0 > 356)
        {
            A0LabelColor = A0TextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.a0_direction_validation);
            return false;
        }

        if (Unit != AppResources.metric && !english)
        {
            ConstantsHelpers.ShowToastMessage(AppResources.choose_unit);
            return false;
        }

        if (!TryParseNumber(Interval, out interval) || interval <= 0)
        {
            IntervalLabelColor = IntervalTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.IntervalValidation);
            return false;
        }

        if (english && interval != Math.Round(interval))
        {
            IntervalLabelColor = IntervalTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.interval_validation_whole_number);
            return false;
        }

        // Steps of 0.5 m or 2 ft add up without rounding, so the survey's depths reach the bottom.
        if (!IsMultipleOf(interval, english ? 2 : 0.5))
        {
            IntervalLabelColor = IntervalTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(english ? AppResources.interval_validation_eng : AppResources.Interval_validation);
            return false;
        }

        if (!TryParseNumber(TopDepth, out topDepth))
        {
            TopDepthLabelColor = TopDepthTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.top_depth_invalid);
            return false;
        }

        if (topDepth != interval)
        {
            TopDepthLabelColor = TopDepthTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(english ? AppResources.top_depth_validation_feet : AppResources.top_depth_validation_meter);
            return false;
        }

        if (!TryParseNumber(BottomDepth, out bottomDepth) || bottomDepth <= topDepth || !IsMultipleOf(bottomDepth - topDepth, interval))
        {
            BottomDepthLabelColor = BottomDepthTextColor = ConstantsHelpers.redColor;
            ConstantsHelpers.ShowToastMessage(AppResources.bottom_depth_invalid);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Entries are typed in the phone's language, so the current culture parses them.
    /// </summary>
    private static bool TryParseNumber(string text, out double value)
    {
        return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
    }

    private static bool IsMultipleOf(double value, double interval)
    {
        double steps = value / interval;
        return Math.Abs(steps - Math.Round(steps)) < 1e-6;
    }

    #endregion Private Function
}
