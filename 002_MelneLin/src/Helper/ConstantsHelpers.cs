using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using MelneLin.Resources.String;
using System.Globalization;
using System.Text;

namespace MelneLin.Helper;

/// <summary>
/// App-wide constants and helpers: navigation, alerts and toasts, unit conversion, fonts, display
/// size and the reel commands. Every member is static.
/// </summary>
public static class ConstantsHelpers
{
    #region Constants

    /// <summary>
    /// Reel command for its firmware line. SendAsync sends the trimmed text, so only "V" reaches
    /// the reel.
    /// </summary>
    public const string CommandGetReelInfo = "V\r\n";

    /// <summary>
    /// Probe information: the reply is STX System RS Firmware RS Serial RS CalDate RS Gauge ETX EOT.
    /// </summary>
    public const string CommandGetProbe = "I\r\n";

    /// <summary>
    /// Reel battery voltage, answered as a bare number such as "12.64\r\n".
    /// </summary>
    public const string CommandGetBatteryCharge = "B\r\n";

    /// <summary>
    /// Key of the main colour in App.xaml's resources.
    /// </summary>
    public const string MainColor = "MainColor";

    /// <summary>
    /// A user name is letters, digits, spaces, '.', '_' or '-'. It is written into the survey
    /// header, so a comma is not allowed.
    /// </summary>
    public const string UserPattern = @"^[\p{L}\p{N} ._-]+$";

    public static readonly Color blackColor = Colors.Black;
    public static readonly Color redColor = Colors.Red;

    /// <summary>
    /// Display units. The first member is 1, so an unset field (0) matches none of them and
    /// converts to 0.
    /// </summary>
    public enum Unit
    {
        Millimeter = 1,
        Inch,
        DigiEnglish,
        DigiMetric,
        DigiNative
    }

    #endregion

    #region Navigation

    /// <summary>
    /// Shows the page in place of the current one: the page is pushed, then every page below it is
    /// removed, so the stack stays one page deep. It may be called from any thread.
    /// </summary>
    public static void NavigateToAnotherPage(Page page, INavigation navigation)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await navigation.PushAsync(page);

            foreach (var oldPage in navigation.NavigationStack.Where(p => p != page).ToList())
                navigation.RemovePage(oldPage);
        });
    }

    /// <summary>
    /// Shows the popup over the host page and returns at once.
    /// </summary>
    public static void NavigateToAnotherPage(Popup popup, ContentPage host)
    {
        host.ShowPopup(popup);
    }

    /// <summary>
    /// Shows the popup over the host page; the task ends when the popup closes.
    /// </summary>
    public static async Task NavigateToAnotherPageAsync(Popup popup, ContentPage host)
    {
        await host.ShowPopupAsync(popup);
    }

    #endregion

    #region Messages

    /// <summary>
    /// Fire-and-forget alert on the page being shown. A null button shows OK.
    /// </summary>
    public static void ShowMessageAlert(string message, string button = null, string title = null)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _ = CurrentPage().DisplayAlert(title, message, button ?? AppResources.ok);
        });
    }

    /// <summary>
    /// Yes/no alert on the page being shown; true when the accept button is pressed.
    /// </summary>
    public static Task<bool> ShowResponsiveMessageAlert(string message, string accept, string cancel, string title)
    {
        return MainThread.InvokeOnMainThreadAsync(() => CurrentPage().DisplayAlert(title, message, accept, cancel));
    }

    public static void ShowToastMessage(string message)
    {
        App.Services.GetService<IToastMessage>().Show(message);
    }

    public static void ShowToastLongMessage(string message)
    {
        App.Services.GetService<IToastMessage>().ShowLong(message);
    }

    /// <summary>
    /// The top page of the navigation page, which is the page the user sees.
    /// </summary>
    private static Page CurrentPage()
    {
        Page page = Application.Current.MainPage;
        return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
    }

    #endregion

    #region Unit conversion

    // Native digits N = 25,000 x sin(tilt), the probe's own reading. The deviation over one
    // interval L is L x sin(tilt), so, with L the interval argument:
    //   mm          = N x L x 1000 / 25,000 = N x L x 0.04      (L in metres; 0.5 m: N x 0.02)
    //   inch        = N x L x 12 / 25,000   = N x L x 0.00048   (L in feet;   2 ft:  N x 0.00096)
    //   digi metric = 25,000 x sin(tilt)    = N x 1
    //   digi English = 20,000 x sin(tilt)   = N x 0.8
    //   digi native = N x 1
    // Any other unit has factor 0, so it converts to 0.

    /// <summary>
    /// Converts a native reading, given as text in the current culture or, as the probe and the
    /// .dux files write it, in the invariant culture, to the unit, rounded to the given decimals.
    /// </summary>
    public static double ConvertAndFormatFromDigiNative(string value, double interval, Unit unit, int decimals)
    {
        // Arabic cultures sign numbers with a direction mark, so "-120" only parses invariant.
        double number = double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out double parsed)
            ? parsed : double.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);
        return ConvertAndFormatFromDigiNative(number, interval, unit, decimals);
    }

    public static double ConvertAndFormatFromDigiNative(double value, double interval, Unit unit, int decimals)
    {
        return Math.Round(value * UnitFactor(interval, unit), decimals);
    }

    /// <summary>
    /// The inverse: a value in the unit back to native digits, rounded to the given decimals.
    /// </summary>
    public static double ConvertAndFormatToDigiNative(double value, double interval, Unit unit, int decimals)
    {
        double factor = UnitFactor(interval, unit);
        if (factor == 0)
            return 0;

        return Math.Round(value / factor, decimals);
    }

    /// <summary>
    /// Units per native digit, as listed above.
    /// </summary>
    private static double UnitFactor(double interval, Unit unit)
    {
        switch (unit)
        {
            case Unit.Millimeter:
                return interval * 1000 / 25000;
            case Unit.Inch:
                return interval * 12 / 25000;
            case Unit.DigiMetric:
                return 1;
            case Unit.DigiEnglish:
                return 20000d / 25000;
            case Unit.DigiNative:
                return 1;
            default:
                return 0;
        }
    }

    #endregion

    #region Display

    /// <summary>
    /// Plot font for the current language: Arabic and Korean need their own glyphs.
    /// </summary>
    public static string GetFontByRegion()
    {
        switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
        {
            case "ar":
                return "Arial Unicode MS";
            case "ko":
                return "NotoSerifKRVariableFontwght";
            default:
                return "OpenSansRegular";
        }
    }

    /// <summary>
    /// Screen height in device-independent units.
    /// </summary>
    public static double DisplayHeight()
    {
        var displayInfo = DeviceDisplay.MainDisplayInfo;
        return displayInfo.Height / displayInfo.Density;
    }

    /// <summary>
    /// Screen width in device-independent units.
    /// </summary>
    public static double DisplayWidth()
    {
        return DeviceHelper.GetDisplayWidth();
    }

    /// <summary>
    /// Breaks the text between words so each line fits the screen width, less the popup margins,
    /// at the font size. A glyph is taken as 0.6 of the font size wide.
    /// </summary>
    public static string HandleLineLength(string text, double fontSize)
    {
        int maxChars = Math.Max(1, (int)((DisplayWidth() - 40) / (fontSize * 0.6)));
        var result = new StringBuilder();
        int lineLength = 0;

        foreach (string word in text.Split(' '))
        {
            if (lineLength > 0 && lineLength + 1 + word.Length > maxChars)
            {
                result.Append('\n');
                lineLength = 0;
            }
            else if (lineLength > 0)
            {
                result.Append(' ');
                lineLength++;
            }

            result.Append(word);
            lineLength += word.Length;
        }

        return result.ToString();
    }

    #endregion
}
