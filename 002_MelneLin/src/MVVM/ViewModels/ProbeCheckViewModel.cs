/*
 * Turns the probe's Bluetooth stream of framed A/B readings into formatted display values and a
 * rolling stability figure for a page. OnProbePageAppearing subscribes GetReadings to the
 * manager's DataReceived event and starts a background loop. That loop sends "t", then waits on a
 * shared TaskCompletionSource until GetReadings signals a parsed frame or a short timeout passes.
 * GetReadings reassembles frames in a shared StringBuilder, converts each reading to the selected
 * unit and throttles UI updates, which it marshals to the main thread. OnProbePageDisappearing
 * cancels the loop, unsubscribes and stops frame parsing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input; 
using MelneLin.Helper;
using MelneLin.Resources.String;
using System.Text.RegularExpressions;
using System.Linq;
using MelneLin.Services.Bluetooth;
using System.Text; 
using System.Globalization;
using Microcharts;
using System.Threading.Channels;
using MelneLin.MVVM.Views;

namespace MelneLin.MVVM.ViewModels
{
    [Preserve(AllMembers = true)]
    public partial class ProbeCheckViewModel : ObservableObject
    {
        /// <summary>
        /// Sliding window of the last BufferSize (x, y) pairs, parsed back from the formatted
        /// display strings, so they are in the display unit rather than raw probe counts.
        /// </summary>
        private List<(double x, double y)> buffer = new();
        private CancellationTokenSource? _cts;
        private Task? readLoop;
        private Task? _streamingTask;
        /// <summary>
        /// Holds received text across DataReceived calls, because one frame can arrive split over
        /// several chunks, or several frames can arrive in one chunk.
        /// </summary>
        private StringBuilder _receiveBuffer = new();
        private CancellationTokenSource? _readLoopCts;
        /// <summary>
        /// Handshake between GetReadings and the streaming loop: the loop creates a fresh one
        /// before each request, and GetReadings completes it when a nonzero frame is parsed.
        /// </summary>
        private TaskCompletionSource<bool>? _dataReceivedTcs; 
        /// <summary>
        /// Static, so every instance shares the manager, and each constructor overwrites it with
        /// the one resolved from App.Services.
        /// </summary>
        private static IBluetoothManager? _bluetoothManager; 
        private ContentPage _contentPage;
        /// <summary>
        /// Set by the unit cycle to 2.0 for inch and digi English and 0.5 for the others;
        /// ConvertAndFormatFromDigiNative passes its own literal factors.
        /// </summary>
        private double _stepperInterval = 0.5;
        private ConstantsHelpers.Unit _convertedUnit = ConstantsHelpers.Unit.Millimeter;
        private string? _filename; 
        private IDispatcherTimer? _timer; 

        [ObservableProperty]
        private string? _aValue;

        [ObservableProperty]
        private string? _bValue;

        [ObservableProperty]
        private string? _aStabilityValue;

        [ObservableProperty]
        private string? _aStabilityLabel;

        [ObservableProperty]
        private string? _bStabilityLabel;

        [ObservableProperty]
        private string? _bStabilityValue;

        [ObservableProperty]        
        public Style _labelStyle;

        [ObservableProperty]
        private string _unitValue = AppResources.mm;

        /// <summary>
        /// Window length; stability figures appear only once this many samples have been collected.
        /// </summary>
        public int BufferSize = 20;
        private double stddeviationX;
        private double stddeviationY;
        private int _sendIntervalMs = 10;
        /// <summary>
        /// Serves two roles: the minimum gap between UI value updates in GetReadings, and how long
        /// the streaming loop waits for a reply before sending "t" again.
        /// </summary>
        private int _uiIntervalMs = 10;
        /// <summary>
        /// MinValue makes the first parsed frame update the UI at once.
        /// </summary>
        private DateTime _lastUiUpdate = DateTime.MinValue;

        public event Action? HideDeviceDropdownRequested;

        [ObservableProperty]
        private BluetoothDeviceInfo? _selectedDevice;

        /// <summary>
        /// If no Bluetooth manager is registered or it is not connected, the constructor shows an
        /// alert and navigates to BasePage, but the object is still built with page and filename
        /// set.
        /// </summary>
        public ProbeCheckViewModel(ContentPage page, string fileName)
        {
            NavigationPage.SetTitleIconImageSource(page, "icon.png");

            LabelStyle = App.DetermineLabelStyle();
            ApplyStyle();

            _contentPage = page;
            _filename = fileName;
            _bluetoothManager = App.Services.GetService<IBluetoothManager>();

            if ((_bluetoothManager == null) || (!_bluetoothManager.IsConnected))
            {
                ConstantsHelpers.ShowMessageAlert("Probe disconnected:", AppResources.ok, "failed to communicate.");
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), Application.Current.MainPage.Navigation);
                return;
            }
        }

        [RelayCommand]
        private async Task SelectBluetoothDeviceAsync(BluetoothDeviceInfo device)
        {
            try
            {
                // The return still runs the finally block, so the dropdown is hidden even for a
                // null device; connection errors are swallowed, and the dropdown is hidden then
                // too.
                if (device == null)
                    return;

                var bluetoothUIController = App.Services.GetService<BluetoothUIController>();
                if (bluetoothUIController != null)
                    await bluetoothUIController.ConnectToDeviceAsync(device);
            }
            catch (Exception)
            {
            }
            finally
            {
                HideDeviceDropdownRequested?.Invoke();
            }           
        }

        [RelayCommand]
        private async Task DeviceSelectedAsync()
        {
            // Unlike SelectBluetoothDeviceAsync, a null selection returns without hiding the
            // dropdown, and an exception from connecting propagates and skips the hide.
            if (SelectedDevice == null) return;

            var bluetoothUIController = App.Services.GetService<BluetoothUIController>();
            if (bluetoothUIController != null)
                await bluetoothUIController.ConnectToDeviceAsync(SelectedDevice);

            HideDeviceDropdownRequested?.Invoke();
        }

        [RelayCommand]
        private async Task OnTapGestureRecognizer_Tapped(string imageName)
        {
            switch (imageName)
            {
                // Cancel returns to the survey page for the stored file when one was given,
                // otherwise to BasePage; any unknown image name also goes to BasePage.
                case "navigation_cancel_dark":
                    if (_contentPage?.Navigation is INavigation navigation)
                    {
                        if (_filename != null)
                        {
                            ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_filename, true, false, false, 0), _contentPage.Navigation);
                        }
                        else
                        {
                            ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                        }
                    }
                    break;
                case "ic_action_overflow_dark":
                    await ConstantsHelpers.NavigateToAnotherPageAsync(new OptionPopupPage(_contentPage), _contentPage);
                    break;
                default:
                    ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                    break;
            }
        }

        /// <summary>
        /// Cycles mm → inch → digi English → digi metric → digi native → mm, and an unrecognised
        /// value resets to mm; GetDisplayUnit then keeps _convertedUnit matching the new label.
        /// </summary>
        [RelayCommand]
        private void OnTapGestureRecognizer_UnitTapped()
        {
            if (UnitValue == AppResources.mm)
            {
                UnitValue = AppResources.inch;
                _stepperInterval = 2.0;
                GetDisplayUnit();
            }
            else if (UnitValue == AppResources.inch)
            {
                UnitValue = AppResources.digi_english;
                _stepperInterval = 2.0;
                GetDisplayUnit();
            }
            else if (UnitValue == AppResources.digi_english)
            {
                UnitValue = AppResources.digi_metric;
                _stepperInterval = 0.5;
                GetDisplayUnit();
            }
            else if (UnitValue == AppResources.digi_metric)
            {
                UnitValue = AppResources.digi_native;
                _stepperInterval = 0.5;
                GetDisplayUnit();
            }
            else if (UnitValue == AppResources.digi_native)
            {
                UnitValue = AppResources.mm;
                _stepperInterval = 0.5;
                GetDisplayUnit();
            }
            else
            {
                UnitValue = AppResources.mm;
                _stepperInterval = 0.5;
                GetDisplayUnit();
            }
        }

        [RelayCommand]
        public void OnProbePageDisappearing()
        {
            // Each step has its own try, so a failure while stopping the stream still lets the
            // handler be removed and parsing be stopped.
            try { StopStreaming(); } catch (Exception) { }
            try { if (_bluetoothManager != null) _bluetoothManager.DataReceived -= GetReadings; } catch (Exception) { }
            // Clearing this ends the frame loop of any GetReadings call still running.
            _isPageActive = false;
        }

        [RelayCommand]
        public async Task OnProbePageAppearing()
        {
            // Subscribes only when connected; without a connection the streaming loop still
            // starts, but GetReadings is not attached.
            if (_bluetoothManager != null && _bluetoothManager.IsConnected)
            {
                _bluetoothManager.DataReceived += GetReadings;
            }

            // StopStreaming cancels _readLoopCts without replacing it, so a page that reappears
            // sees IsCancellationRequested and starts a new streaming loop.
            if (_readLoopCts == null || _readLoopCts.IsCancellationRequested)
            {
                _readLoopCts = new CancellationTokenSource();
                await StartStreamingAsync();
            }
            _isPageActive = true;
            await Task.Delay(500);
        }

        /// <summary>
        /// Normalises a raw reading to a number: "+1,234 " loses the plus sign, the comma and the
        /// space and parses as 1234. Empty input, or leftovers such as "1-2" that do not parse,
        /// give 0, which GetReadings treats as no reading.
        /// </summary>
        private double ConvertToDouble(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return 0;

            // Remove all non-numeric characters except "." and "-"
            value = value.Replace("\u200E", "").Replace("+", "").Trim();
            value = Regex.Replace(value, @"[^0-9\.\-]", "");

            if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double result))
                return result;

            return 0;
        }

        /// <summary>
        /// Population standard deviation (it divides by the count). For mm samples 1.00 and 1.02
        /// the mean is 1.01 and each deviation is 0.01, so the result is 0.01. Any unit other than
        /// mm is scaled by 25.4, so inch samples 0.001 and 0.003 give 0.001 × 25.4 = 0.0254.
        /// </summary>
        private double StdDev(IEnumerable<double> values)
        {
            double factor = (UnitValue == AppResources.mm ? 1.0 : 25.4);
            double mean = values.Average();
            return (Math.Sqrt(values.Average(v => Math.Pow(v - mean, 2)))) * factor;
        }

        private bool _isPageActive = true;

        /// <summary>
        /// Runs on whatever thread raises DataReceived; view model properties are set only through
        /// MainThread.BeginInvokeOnMainThread.
        /// </summary>
        private void GetReadings(object? sender, byte[] data)
        {
            try
            {
                // Bytes outside ASCII decode as '?', which CleanResponse strips later.
                string chunk = Encoding.ASCII.GetString(data);
                _receiveBuffer.Append(chunk);

                while (_isPageActive)
                {
                    if (_cts?.IsCancellationRequested == true)
                        break;

                    // A frame runs from STX to the next EOT; when either is missing the loop
                    // exits, and the partial text waits in _receiveBuffer for the next chunk.
                    string pending = _receiveBuffer.ToString();

                    int startIndex = pending.IndexOf('\x02'); // STX: 0x02
                    if (startIndex < 0)
                        break;

                    int endIndex = pending.IndexOf('\x04', startIndex + 1); // EOT: 0x04
                    if (endIndex < 0)
                        break;

                    int dataLength = endIndex - startIndex - 1;
                    // An empty frame, STX directly followed by EOT, is dropped together with
                    // everything before it.
                    if (dataLength <= 0)
                    {
                        _receiveBuffer.Remove(0, endIndex + 1);
                        continue;
                    }

                    string message = pending.Substring(startIndex + 1, dataLength);
                    // Removing through endIndex also discards any stray text before the STX.
                    _receiveBuffer.Remove(0, endIndex + 1);

                    string cleanBuffer = CleanResponse(message);
                    // Fields are separated by the record separator 0x1E; a frame with fewer than
                    // two fields is consumed without effect.
                    string[] parts = cleanBuffer.Split(new[] { '\x1E' }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length >= 2)
                    {
                        string inputA = parts[0];
                        string inputB = parts[1];
                        double valueA = ConvertToDouble(inputA);
                        double valueB = ConvertToDouble(inputB);

                        // A zero in either field counts as no reading: nothing is buffered and the
                        // streaming loop is not signalled, so it waits out its timeout.
                        if (valueA != 0 && valueB != 0)
                        {
                            string formattedA = ConvertAndFormatFromDigiNative(inputA);
                            string formattedB = ConvertAndFormatFromDigiNative(inputB);

                            // Arabic puts the '+' after the number, where parsing does not
                            // take it. Only mm and inch values, the ones the stability uses,
                            // read back in every culture.
                            double.TryParse(formattedA.TrimEnd('+'), out double x);
                            // Both values parse with the current culture; a value that fails to
                            // parse becomes 0 and still enters the window.
                            double.TryParse(formattedB.TrimEnd('+'), out double y);

                            // Adding and then trimming keeps at most BufferSize entries, oldest
                            // first.
                            buffer.Add((x, y));
                            if (buffer.Count > BufferSize)
                                buffer.RemoveAt(0);
                              
                            // Frames that arrive within _uiIntervalMs of the last update still
                            // feed the window but change no labels.
                            if ((DateTime.UtcNow - _lastUiUpdate).TotalMilliseconds >= _uiIntervalMs)
                            {
                                _lastUiUpdate = DateTime.UtcNow;

                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    AValue = formattedA;
                                    BValue = formattedB;
                                });

                                // While the window is still filling, continue moves to the next
                                // frame and also skips the TrySetResult below for this frame.
                                if (buffer.Count < BufferSize)
                                    continue;

                                // Stability is shown only for mm and inch, whose values parse back
                                // as lengths; the digit units clear the labels instead.
                                if (UnitValue == AppResources.inch || UnitValue == AppResources.mm)
                                {
                                    // Takes a copy so that both deviations are computed from the
                                    // same snapshot.
                                    var localBuffer = buffer.ToList();
                                    stddeviationX = StdDev(localBuffer.Select(b => b.x));
                                    stddeviationY = StdDev(localBuffer.Select(b => b.y));

                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        AStabilityLabel = "A " + AppResources.stability;
                                        BStabilityLabel = "B " + AppResources.stability;
                                        AStabilityValue = stddeviationX.ToString("F3");
                                        BStabilityValue = stddeviationY.ToString("F3");
                                    });
                                }
                                else
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        AStabilityLabel = string.Empty;
                                        BStabilityLabel = string.Empty;
                                        AStabilityValue = string.Empty;
                                        BStabilityValue = string.Empty;
                                    });
                                }
                            }

                            // Wakes the streaming loop, which then pauses _sendIntervalMs before
                            // requesting the next reading.
                            _dataReceivedTcs?.TrySetResult(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or UI error ends this batch; text still in _receiveBuffer stays there
                // for the next call.
                _timer?.Stop();
                ConstantsHelpers.ShowMessageAlert($"{AppResources.retrieve_error}{Environment.NewLine}{ex.Message}");
            }
        }

        /// <summary>
        /// Starts the polling loop on the thread pool and returns without waiting for it; the loop
        /// runs until _cts is cancelled.
        /// </summary>
        private async Task StartStreamingAsync()
        {

            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            _streamingTask = Task.Run(async () =>
            {
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        // A new source for each request, with continuations run asynchronously so
                        // that GetReadings' TrySetResult does not run the loop's next step on the
                        // Bluetooth callback thread.
                        _dataReceivedTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                        if (_bluetoothManager != null)
                        {
                            await _bluetoothManager.SendAsync("t");
                        }

                        // On timeout the loop sends "t" again right away; after a reply it pauses
                        // _sendIntervalMs first. With both intervals at 10 ms, a request goes out
                        // about every 10 to 20 ms plus the send time.
                        var delayTask = Task.Delay(_uiIntervalMs, token);
                        var completed = await Task.WhenAny(_dataReceivedTcs.Task, delayTask);

                        // キャンセル要求が来ていたら即時脱出
                        if (token.IsCancellationRequested)
                            break;

                        if (completed != delayTask)
                        {
                            await Task.Delay(_sendIntervalMs, token);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // 正常終了扱い
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Cleared on exit, so GetReadings has nothing left to complete after the loop
                    // stops.
                    _dataReceivedTcs = null;
                }
            });
        }

        /// <summary>
        /// Only requests cancellation; the loop notices at its next token check, or when a
        /// token-aware delay throws.
        /// </summary>
        public void StopStreaming()
        {
            if (_cts != null)
            {
                _cts?.Cancel();
                // With _cts null, a later GetReadings call sees no token and relies on
                // _isPageActive to stop.
                _cts = null;
            }
            // キャンセルを要求するだけで await しない
            if (_readLoopCts != null)
            {
                _readLoopCts?.Cancel(); // Dispose はしない → 再キャンセル例外を防ぐ
            }
            // タスクを安全に破棄
            if (_streamingTask != null)
            {
                _streamingTask = null;
            }
        }

        private void ApplyStyle()
        {
            OnPropertyChanged(nameof(LabelStyle));
        }

        /// <summary>
        /// Maps the display label to the unit enum used by the helper; an unrecognised label leaves
        /// the previous unit in place.
        /// </summary>
        private void GetDisplayUnit()
        {
            if (UnitValue == AppResources.mm)
            {
                _convertedUnit = ConstantsHelpers.Unit.Millimeter;
            }
            else if (UnitValue == AppResources.inch)
            {
                _convertedUnit = ConstantsHelpers.Unit.Inch;
            }
            else if (UnitValue == AppResources.digi_english)
            {
                _convertedUnit = ConstantsHelpers.Unit.DigiEnglish;
            }
            else if (UnitValue == AppResources.digi_metric)
            {
                _convertedUnit = ConstantsHelpers.Unit.DigiMetric;
            }
            else if (UnitValue == AppResources.digi_native)
            {
                _convertedUnit = ConstantsHelpers.Unit.DigiNative;
            }
        }

        /// <summary>
        /// Converts a raw reading through ConstantsHelpers with a factor of 0.5 for mm and digi
        /// metric and 2.0 for the others. Precision is 2 decimals for mm, 3 for inch and 0 for the
        /// digit units. Positive results get a '+' in front, or behind under Arabic; zero and
        /// negatives get no added sign, and an unrecognised unit returns an empty string.
        /// </summary>
        private string ConvertAndFormatFromDigiNative(string data)
        {
            double convertedValue = 0.0;
            string ret = string.Empty;
            // Checks the language code only, so every Arabic regional culture gets the trailing
            // sign.
            bool isRtl = CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ar";

            if (UnitValue == AppResources.mm)
            {
                convertedValue = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, 0.5, _convertedUnit, 2);

                if (isRtl)
                {
                    // ToString without a culture uses the current one, so the decimal separator
                    // follows the user's locale, matching the current-culture parse in
                    // GetReadings.
                    ret = convertedValue > 0 ? convertedValue.ToString("0.00") + "+" : convertedValue.ToString("0.00");
                }
                else
                {
                    ret = convertedValue > 0 ? "+" + convertedValue.ToString("0.00") : convertedValue.ToString("0.00");
                }

            }
            else if (UnitValue == AppResources.digi_metric)
            {
                // The digit units are grouped by AddCommasToNumber.
                convertedValue = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, 0.5, _convertedUnit, 0);

                ret = AddCommasToNumber(convertedValue);
                if (isRtl)
                {
                    ret = convertedValue > 0 ? ret + "+" : ret;
                }
                else
                {
                    ret = convertedValue > 0 ? "+" + ret : ret;
                }
            }
            else if (UnitValue == AppResources.digi_english)
            {
                convertedValue = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, 2.0, _convertedUnit, 0);

                ret = AddCommasToNumber(convertedValue);

                if (isRtl)
                {
                    ret = convertedValue > 0 ? ret + "+" : ret;
                }
                else
                {
                    ret = convertedValue > 0 ? "+" + ret : ret;
                }
            }
            else if (UnitValue == AppResources.digi_native)
            {
                convertedValue = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, 2.0, _convertedUnit, 0);

                ret = AddCommasToNumber(convertedValue);
                if (isRtl)
                {
                    ret = convertedValue > 0 ? ret + "+" : ret;
                }
                else
                {
                    ret = convertedValue > 0 ? "+" + ret : ret;
                }
            }
            else if (UnitValue == AppResources.inch)
            {
                convertedValue = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, 2.0, _convertedUnit, 3);

                if (isRtl)
                {
                    ret = convertedValue > 0 ? convertedValue.ToString("0.000") + "+" : convertedValue.ToString("0.000");
                }
                else
                {
                    ret = convertedValue > 0 ? "+" + convertedValue.ToString("0.000") : convertedValue.ToString("0.000");
                }
            }

            return ret;
        }

        /// <summary>
        /// Groups the integer part in threes from the right: 1234567 becomes "1,234,567" and -1234
        /// becomes "-1,234". Under fr-FR the culture's default string is returned unchanged.
        /// </summary>
        private static string AddCommasToNumber(double number)
        {
            string numberString = number.ToString();

            //fr-FR
            if (CultureInfo.CurrentCulture.IetfLanguageTag == "fr-FR")
            {
                return numberString;
            }

            string[] parts = numberString.Split('.');
            string integerPart = parts[0];

            // Short integer parts such as "999" or "-12" are returned alone, which drops any
            // decimal part.
            if (integerPart.Length <= 3)
            {
                return integerPart;
            }

            // "-123" has four characters but only three digits, so it needs no separator either.
            if (number < 0 && integerPart.Length <= 4)
            {
                return integerPart; // Return the original integerPart without commas if less than 1000
            }

            // The decimal part is reattached only on this longer path.
            string decimalPart = parts.Length > 1 ? "." + parts[1] : "";

            string result = "";
            int count = 0;
            for (int i = integerPart.Length - 1; i >= 0; i--)
            {
                // No separator goes before the minus sign.
                if (count > 0 && count % 3 == 0 && char.IsDigit(integerPart[i]))
                {
                    result = "," + result;
                }

                result = integerPart[i] + result;
                count++;
            }

            return result + decimalPart;
        }

        /// <summary>
        /// Removes spaces, '?', ETX (0x03) and EOT (0x04) from a frame body before it is split into
        /// fields.
        /// </summary>
        private string CleanResponse(string response)
        {
            return Regex.Replace(response, @"[ ?\x03\x04]", "");                
        }
    }
}
