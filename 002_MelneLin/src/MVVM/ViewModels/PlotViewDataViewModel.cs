/*
 * Builds a scrollable, theme-aware table of inclinometer survey readings for one survey file and
 * handles taps on it. PlotData first loads the inclinometer model and display unit, then reads the
 * survey text, which converts each row's four readings into the display unit. Once loaded,
 * PlotData lays out a title, a header row and one row per depth. Unit, model, header text and row
 * list are instance fields shared by these steps, so GetInclinometerDetails must run before
 * GetData. When the Bluetooth manager reports a connection and corrected mode is on, data cells
 * open a popup that can lead to a survey page for that depth.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.Bluetooth;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using static MelneLin.Helper.ConstantsHelpers;
using Color = Microsoft.Maui.Graphics.Color;

namespace MelneLin.MVVM.ViewModels
{
    [Preserve(AllMembers = true)]
    public partial class PlotViewDataViewModel : ObservableObject
    {
        /// <summary>
        /// Rows parsed by GetData, cleared and refilled on each successful read; PlotData builds
        /// one table row per entry.
        /// </summary>
        private List<ViewData> _viewDatas = new();
        /// <summary>
        /// Static, so every instance shares it and each constructor call overwrites it with the
        /// service from the app container.
        /// </summary>
        private static IBluetoothManager _bluetoothManager;
        private bool _correctedmode;
        private string _fileName;
        private string _headerText;
        /// <summary>
        /// Page that hosts this view model; used as the navigation source and as the owner of
        /// popups.
        /// </summary>
        private readonly ContentPage _contentPage;
        /// <summary>
        /// Stays at its default value when the model's display unit matches none of the four known
        /// unit strings.
        /// </summary>
        private Unit _convertedUnit;
        private DataHandling _dataHandling = new DataHandling();
        /// <summary>
        /// Starts as an empty model and is replaced by the loaded one; if loading throws, the empty
        /// model remains.
        /// </summary>
        private InclinometerModel _inclinometerModel = new InclinometerModel();
        [ObservableProperty]
        private string _surveyDataDetails;

        /// <summary>
        /// Picks the navigation target from the tapped image name: the cancel icon returns to the
        /// plot page for the same file, the overflow icon opens the options popup over the page,
        /// and any other name goes to the base page.
        /// </summary>
        [RelayCommand]
        private void OnTapGestureRecognizer_Tapped(string imageName)
        {
            switch (imageName)
            {
                case "navigation_cancel_dark":
                    NavigateToAnotherPage(new PlotDataPage(_fileName), _contentPage.Navigation);
                    break;
                case "ic_action_overflow_dark":
                    NavigateToAnotherPage(new OptionPopupPage(_contentPage), _contentPage);
                    break;
                default:
                    NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                    break;
            }
        }

        /// <summary>
        /// Stores the hosting page, file name and corrected-mode flag and resolves the Bluetooth
        /// manager; no data is read until PlotData is called.
        /// </summary>
        public PlotViewDataViewModel(ContentPage contentPage, string filename, bool correctedmode)
        {
            NavigationPage.SetTitleIconImageSource(contentPage, "icon.png");
            _contentPage = contentPage;
            _fileName = filename;
            _bluetoothManager = App.Services.GetService<IBluetoothManager>();
            _correctedmode = correctedmode;
        }


        /// <summary>
        /// Returns the finished table, or null after showing an alert and navigating away when
        /// there are no rows or any step throws.
        /// </summary>
        public async Task<ScrollView> PlotData()
        {
            try
            {
                await Task.Run(async () =>
                {
                    await GetInclinometerDetails();
                });

                await Task.Run(() =>
                {
                    return GetData();
                });
                // The unit is loaded before GetData converts the readings, and GetData is awaited,
                // so _viewDatas is full when it is read below; a read error lands in the catch.
                await Task.Delay(500);
                // In dark theme the two colors swap, so colorWhite always holds the background and
                // colorBlack the text color.
                Color colorWhite = Colors.White;
                Color colorBlack = Colors.Black;
                if (Application.Current.RequestedTheme == AppTheme.Dark)
                {
                    colorBlack = Colors.White;
                    colorWhite = Colors.Black;
                }

                var scrollView = new ScrollView();
                var stackLayout = new StackLayout { BackgroundColor = colorWhite, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill };
                // An empty list means the file was missing or no line had five columns; the user
                // is sent to the base page instead.
                if (_viewDatas.Count <= 0)
                {
                    ShowMessageAlert(AppResources.complete_a_survey, AppResources.ok, AppResources.complete_a_survey);
                    NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                    return null;
                }
                var stackHeaderLayout = new StackLayout
                {
                    Children =
                {
                    new Label {Text = _headerText, FontSize =40,TextColor = colorBlack}
                },
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = colorWhite,
                    Padding = new Thickness(10, 50, 10, 50)
                };
                stackLayout.Children.Add(stackHeaderLayout);

                // Column widths here must match the widths passed to CreateDataCell below, or
                // headers and data drift out of line.
                var headerStackLayout = new StackLayout
                {
                    Children = {
                CreateHeaderCell(AppResources.depth,75),
                CreateHeaderCell("A0",75),
                CreateHeaderCell("A180",75),
                CreateHeaderCell(AppResources.a_checksum,100),
                CreateHeaderCell("B0",75),
                CreateHeaderCell("B180",75),
                CreateHeaderCell(AppResources.b_checksum,100)
            },
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = colorWhite,
                    Padding = new Thickness(5, 0, 0, 0)
                };
                stackLayout.Children.Add(headerStackLayout);

                foreach (var data in _viewDatas)
                {
                    string tagId = data.Depth.ToString(); // Use a unique ID for the row

                    var dataStackLayout = new StackLayout
                    {
                        Children = {
                    CreateDataCell(data.Depth.ToString(),75,tagId),
                    CreateDataCell(FormatString(data.A0Value),75,tagId),
                    CreateDataCell(FormatString(data.A180Value),75,tagId),
                    CreateDataCell(FormatString(data.ACheckSum),100,tagId),
                    CreateDataCell(FormatString(data.B0Value),75,tagId),
                    CreateDataCell(FormatString(data.B180Value),75,tagId),
                    CreateDataCell(FormatString(data.BCheckSum),100,tagId)
                },
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = colorWhite,
                        Padding = new Thickness(5, 0, 0, 0),
                    };

                    stackLayout.Children.Add(dataStackLayout);
                }

                scrollView.Content = stackLayout;
                scrollView.BackgroundColor = colorWhite;
                scrollView.VerticalOptions = LayoutOptions.FillAndExpand;
                scrollView.HorizontalOptions = LayoutOptions.FillAndExpand;
                scrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
                scrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Always;
                scrollView.Orientation = ScrollOrientation.Both;
                scrollView.IsEnabled = true;
                return scrollView;
            }
            catch (Exception ex)
            {
                // Errors from GetData arrive here with only their message and send the user back
                // to the plot page for this file.
                ShowMessageAlert(ex.Message, AppResources.ok, AppResources.not_enough_readings);
                NavigateToAnotherPage(new PlotDataPage(_fileName), _contentPage.Navigation);
                return null;
            }
        }

        /// <summary>
        /// Wraps a bold, centered label in a square-cornered frame whose border takes the text
        /// color, inside a one-child vertical stack.
        /// </summary>
        private View CreateHeaderCell(string text, double width)
        {
            Color colorWhite = Colors.White;
            Color colorBlack = Colors.Black;
            Color h3bg = Colors.White;
            Color h3Text = Colors.Black;
            if (Application.Current.RequestedTheme == AppTheme.Dark)
            {
                colorBlack = Colors.White;
                colorWhite = Colors.Black;
                h3bg = Colors.Black;
                h3Text = Colors.White;
            }
            // The label is 5 units narrower than its frame, so the border stays visible around it.
            var header = new Label
            {
                Text = text,
                WidthRequest = width- 5,
                HeightRequest = 95,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = colorBlack,
                BackgroundColor = colorWhite,
            };
            var border = new Frame
            {
                HeightRequest = 100,
                WidthRequest = width,
                BorderColor = h3Text,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                CornerRadius = 0,
                Content = header
            };
            return new StackLayout
            {
                Children =
                {
                   border
                },
                Orientation = StackOrientation.Vertical,
                BackgroundColor = h3bg,
            };
        }

        /// <summary>
        /// Builds a bordered data cell like CreateHeaderCell, but shorter (70 inside 75), and tags
        /// the label with the row's depth in ClassId.
        /// </summary>
        private View CreateDataCell(string text, double width, string cellName)
        {
            Color colorWhite = Colors.White;
            Color colorBlack = Colors.Black;
            Color data = Colors.White;
            Color dataText = Colors.Black;
            if (Application.Current.RequestedTheme == AppTheme.Dark)
            {
                colorBlack = Colors.White;
                colorWhite = Colors.Black;
                data = Colors.Black;
                dataText = Colors.White;
            }
            var cell = new Label
            {
                ClassId = cellName,
                Text = text,
                WidthRequest = width - 5,
                HeightRequest = 70,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = colorBlack,
                BackgroundColor = data,
                
            };
           

            // Checked once per cell while the table is built; a connection made later adds no tap
            // handler to existing cells.
            if (IsSocketConnected() && _correctedmode)
            {
                cell.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        CorrectedPopupPage correctedPopupPage = new CorrectedPopupPage();
                        await NavigateToAnotherPageAsync(correctedPopupPage, _contentPage);
                        // Only a confirmed choice opens the survey page, passing the chosen face
                        // and the depth parsed back from ClassId.
                        if (!correctedPopupPage.IsCancelled)
                        {
                            NavigateToAnotherPage(
                            new SurveyPage(_fileName,
                            showBookmark: false,
                            showCorrectedMode: true,
                            is0Corrected: correctedPopupPage.Is0Selected,
                            Convert.ToDouble(cell.ClassId)),
                            _contentPage.Navigation);
                        }
                        return;
                    })
                });
            }

            var border = new Frame
            {
                HeightRequest = 75,
                WidthRequest = width,
                BorderColor = dataText,
                Content = cell,
                HorizontalOptions = LayoutOptions.Fill,
                CornerRadius = 0,
            };

            
            return new StackLayout
            {
                Children =
                {
                    border
                },
                Orientation = StackOrientation.Vertical,
                BackgroundColor = colorWhite
            };
        }

        /// <summary>
        /// Loads the model from the file name with a ".dux" suffix and maps its display unit text
        /// to a Unit value. Any exception is swallowed, leaving the previous model and unit in
        /// place.
        /// </summary>
        private async Task GetInclinometerDetails()
        {
            try
            {
                await Task.Run(async () =>
                {
                    _inclinometerModel = await _dataHandling.GetInclinometerItemAsync($"{_fileName}.dux");
                    // The comparison is against localized resource strings, so the stored unit
                    // text must match the current language's resources.
                    if (_inclinometerModel.DisplayUnit == AppResources.mm)
                    {
                        _convertedUnit = Unit.Millimeter;
                    }
                    else if (_inclinometerModel.DisplayUnit == AppResources.inch)
                    {
                        _convertedUnit = Unit.Inch;
                    }
                    else if (_inclinometerModel.DisplayUnit == AppResources.digi_english)
                    {
                        _convertedUnit = Unit.DigiEnglish;
                    }
                    else if (_inclinometerModel.DisplayUnit == AppResources.digi_metric)
                    {
                        _convertedUnit = Unit.DigiMetric;
                    }
                });
            }
            catch (Exception)
            {
             
            }
        }

        /// <summary>
        /// Converts a raw reading into the display unit with 2 decimals for mm, 0 for the digi
        /// units and 3 for inches, using the survey interval. An unrecognized unit returns 0.
        /// </summary>
        private double ConvertFromDigiNativeToDouble(string value)
        {
            double doubleValue = 0;
            if (_inclinometerModel.DisplayUnit == AppResources.mm)
            {
                doubleValue = ConstantsHelpers.ConvertAndFormatFromDigiNative(value, _inclinometerModel.Interval, _convertedUnit, 2);
            }
            else if (_inclinometerModel.DisplayUnit == AppResources.digi_metric ||
                _inclinometerModel.DisplayUnit == AppResources.digi_english)
            {
                doubleValue = ConstantsHelpers.ConvertAndFormatFromDigiNative(value, _inclinometerModel.Interval, _convertedUnit, 0);
            }
            else if (_inclinometerModel.DisplayUnit == AppResources.inch)
            {
                doubleValue = ConstantsHelpers.ConvertAndFormatFromDigiNative(value, _inclinometerModel.Interval, _convertedUnit, 3);
            }
            return doubleValue;
        }

        /// <summary>
        /// Builds the shown text with the same decimals per unit as the conversion. In the two
        /// Arabic cultures the sign goes after the number and en-US formatting is forced; elsewhere
        /// a plus is prefixed to positive values and the current culture's format is used.
        /// </summary>
        private string FormatString(double value)
        {
            double doubleValue = value;
            string formattedValue = string.Empty;
            bool isLanguageArAE = (System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag == "ar-AE");
            bool isLanguageArSA = (CultureInfo.CurrentCulture.IetfLanguageTag == "ar-SA");
            CultureInfo provider = new CultureInfo("en-US");
            if (_inclinometerModel.DisplayUnit == AppResources.mm)
            {
                if (isLanguageArSA)
                {
                    // For negatives the text gets a trailing minus and the leading one is trimmed:
                    // -1.5 gives "-1.50-", then "1.50-"; 1.5 gives "1.50+".
                    formattedValue = doubleValue > 0 ?$"{doubleValue.ToString("0.00", provider)}+":$"{doubleValue.ToString("0.00", provider) + "-"}".TrimStart('-');
                }
                else if (isLanguageArAE)
                {
                    formattedValue = doubleValue > 0 ? $"{doubleValue.ToString("0.00", provider)}+" : $"{doubleValue.ToString("0.00", provider) + "-"}".TrimStart('-');
                }
                else
                {
                    formattedValue = doubleValue > 0 ? "+" + $"{doubleValue.ToString("0.00")}" : $"{doubleValue.ToString("0.00")}";
                }
            }
            else if (_inclinometerModel.DisplayUnit == AppResources.digi_metric ||
            _inclinometerModel.DisplayUnit == AppResources.digi_english)
            {
                // Digi values are already whole numbers, so only digit grouping and the sign are
                // added here.
                formattedValue = AddCommasToNumber(doubleValue);
                if (isLanguageArSA)
                {
                    formattedValue = (doubleValue > 0 ? formattedValue + "+" : $"{formattedValue + "-"}".TrimStart('-'));
                }
                else if (isLanguageArAE)
                {
                    formattedValue = (doubleValue > 0 ? formattedValue + "+" : $"{formattedValue + "-"}".TrimStart('-'));
                }
                else
                {
                    formattedValue = doubleValue > 0 ? "+" + formattedValue : formattedValue;
                }
            }
            else if (_inclinometerModel.DisplayUnit == AppResources.inch)
            {
                if (isLanguageArSA)
                {
                    formattedValue = doubleValue > 0 ? $"{doubleValue.ToString("0.000", provider)}+" : $"{doubleValue.ToString("0.000", provider) + "-"}".TrimStart('-');
                }
                else if (isLanguageArAE)
                {
                    formattedValue = doubleValue > 0 ? $"{doubleValue.ToString("0.000", provider)}+" : $"{doubleValue.ToString("0.000", provider) + "-"}".TrimStart('-');
                }
                else
                {
                    formattedValue = doubleValue > 0 ? "+" + $"{doubleValue.ToString("0.000")}" : $"{doubleValue.ToString("0.000")}";
                }
            }
            return formattedValue;
        }

        /// <summary>
        /// Rounds a checksum to the same decimals as its unit, so A0 plus A180 keeps the precision
        /// of the individual readings.
        /// </summary>
        private double RoundCheckSum(double value)
        {
            if (_inclinometerModel.DisplayUnit == AppResources.mm)
            {
                value = Math.Round(value, 2);
            }
            else if (_inclinometerModel.DisplayUnit == AppResources.digi_metric ||
            _inclinometerModel.DisplayUnit == AppResources.digi_english)
            {
                value = Math.Round(value, 0);
            }
            else if (_inclinometerModel.DisplayUnit == AppResources.inch)
            {
                value = Math.Round(value, 3);
            }
            return value;
        }

        // Function to remove a specific character from a string
        public static string RemoveCharacter(string text, char charToRemove)
        {
            StringBuilder result = new StringBuilder();

            foreach (char c in text)
            {
                if (c != charToRemove)
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Groups the integer part of a number in threes with commas, leaving the fr-FR culture
        /// untouched. The number's text comes from the current culture and is split on '.' only.
        /// </summary>
        private static string AddCommasToNumber(double number)
        {
            string doubleStr = number.ToString();
            // fr-FR output is returned as produced by ToString, with no commas inserted.
            if (System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag == "fr-FR" )
            {
                return doubleStr;
            }
            // A left-to-right mark in the culture's number text is stripped so it does not count
            // as a character when grouping.
            char leftToRightMark = '\u200E';
            string[] parts = doubleStr.Split('.'); ;
            string integerPart = parts[0];
            integerPart = integerPart.Trim();
            if (integerPart.Contains(leftToRightMark))
            {
                integerPart = RemoveCharacter(integerPart.TrimStart(), leftToRightMark);
            }
            // This early return keeps only the integer part: 12.5 yields "12".
            if (integerPart.Length <= 3)
            {
                // Three digits or fewer, no need to add commas
                return integerPart;
            }

            // A minus sign plus up to three digits, such as "-999", needs no comma.
            if(number < 0 && integerPart.Length <= 4)
            {
                return integerPart;
            }
            // Only the longer numbers keep a fraction; it is appended unchanged after grouping.
            string decimalPart = parts.Length > 1 ? "." + parts[1] : "";

            string result = "";

            // The loop walks from the rightmost digit and inserts a comma before every third one,
            // never before the minus sign. For example, "-1234" gives "-1,234" and "-123456"
            // gives "-123,456".
            for (int i = integerPart.Length - 1, j = 0; i >= 0; i--, j++)
            {
                if (j > 0 && j % 3 == 0 && char.IsDigit(integerPart[i]))
                {
                    result = "," + result;
                }
                result = integerPart[i] + result;
            }

            return result + decimalPart;
        }
      
        /// <summary>
        /// Reads the survey text for the file and fills _viewDatas. A null text returns with the
        /// list untouched; any exception is rethrown as a new Exception carrying only the message,
        /// which PlotData catches.
        /// </summary>
        private async Task GetData()
        {
           
            try
            {
                await Task.Run(async () =>
                {
                    string surveyText = await _dataHandling.GetInclinometerFileDataAsync(_fileName, 0);
                    if (surveyText == null)
                    {                       
                        return;
                    }
                    var lines = surveyText.Split('\n');
                    _headerText = lines[0].Split(',')[1];
                    _headerText = string.Format(Resources.String.AppResources.survey_data, _fileName, _headerText);
                    _viewDatas.Clear();

                    for (int i = 1; i < lines.Length; i++)
                    {
                        var data = new ViewData();
                        string[] columns = lines[i].Split(',');
                        // Lines with fewer than five fields, such as an empty final line after a
                        // trailing newline, are skipped.
                        if (columns.Length >= 5)
                        {
                            // Depth is parsed with the invariant culture, while readings go
                            // through the unit conversion.
                            data.Depth = double.Parse(columns[0], CultureInfo.InvariantCulture);
                            data.A0Value = ConvertFromDigiNativeToDouble(columns[1]);
                            data.A180Value = ConvertFromDigiNativeToDouble(columns[2]);
                            data.B0Value = ConvertFromDigiNativeToDouble(columns[3]);
                            data.B180Value = ConvertFromDigiNativeToDouble(columns[4]);
                            // Example in mm: A0 12.34 and A180 -12.30 give an A checksum of 0.04.
                            data.ACheckSum = RoundCheckSum((data.A0Value + data.A180Value));
                            data.BCheckSum = RoundCheckSum((data.B0Value + data.B180Value));
                            _viewDatas.Add(data);
                        }                       
                    }
                });              
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Reports false when no Bluetooth manager was resolved or reading its connection state
        /// throws.
        /// </summary>
        private bool IsSocketConnected()
        {
            try
            {
                return _bluetoothManager?.IsConnected ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
