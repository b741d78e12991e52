/*
 * A view model for an options popup whose command takes the tapped item's text, compares it with
 * localized resource strings, and then opens a page or popup, toggles Bluetooth, shows battery
 * levels or quits before closing the popup. For the battery item it sends a charge request through
 * the shared Bluetooth manager. It gathers ASCII chunks from the manager's DataReceived event
 * until a newline or 0x04 arrives or the wait times out, then formats the reply as a reel voltage.
 * The manager is resolved from App.Services in each constructor and kept in a static field, so all
 * instances use the one resolved last.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using MelneLin.Helper;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.Bluetooth;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace MelneLin.MVVM.ViewModels
{
    [Preserve(AllMembers = true)]
    public partial class OptionPopupViewModel : ObservableObject
    {
        /// <summary>
        /// Child pages use this page's Navigation stack, and some popups take the page itself as
        /// their host.
        /// </summary>
        private readonly ContentPage _contentPage;
        private readonly Popup _popupPage;
        /// <summary>
        /// Passed on to most child pages, and null when the constructor got none.
        /// </summary>
        private string _duxFile;
        private static IBluetoothManager _bluetoothManager;

        /// <summary>
        /// Set only in the constructor, so the label shows the connection state from when the popup
        /// opened.
        /// </summary>
        [ObservableProperty]
        private string _connectText;

        public OptionPopupViewModel(ContentPage handle, Popup popup, string duxFile = null)
        {
            _bluetoothManager = App.Services.GetService<IBluetoothManager>();
            // After the alert and navigation, construction still continues with a null manager.
            if (_bluetoothManager is null)
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.Bluetooth_not_initialised);
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), handle.Navigation);
            }

            // With a null manager the ?. yields null, which is not true, so the label falls back
            // to the connect text.
            ConnectText = _bluetoothManager?.IsConnected == true
                ? AppResources.bluetooth_disconnect
                : AppResources.bluetooth_connection;

            _contentPage = handle;
            _popupPage = popup;
            _duxFile = duxFile;
        }

        /// <summary>
        /// Matching uses exact equality with current-culture resource text, and unmatched text just
        /// closes the popup. Both connection labels lead to ConnectBluetooth, which chooses connect
        /// or disconnect from the live state, not from the label.
        /// </summary>
        [RelayCommand]
        private async Task ButtonClicked(string imageName)
        {
            if (imageName == "") { _popupPage.Close(); }
            else if (imageName == AppResources.user)
                ConstantsHelpers.NavigateToAnotherPage(new UserPage(_duxFile), _contentPage.Navigation);
            else if (imageName == AppResources.scan)
                ConstantsHelpers.NavigateToAnotherPage(new ScanQRCodePage(), _contentPage.Navigation);
            else if (imageName == AppResources.bluetooth_connection ||
                imageName == AppResources.bluetooth_disconnect)
                ConnectBluetooth();
            else if (imageName == AppResources.survey_mode)
                ConstantsHelpers.NavigateToAnotherPage(new SurveyModePopupPage(_duxFile, _contentPage), _contentPage);
            else if (imageName == AppResources.sound)
                ConstantsHelpers.NavigateToAnotherPage(new SoundPopupPage(_duxFile, _contentPage), _contentPage);
            else if (imageName == AppResources.battery)
            {
                // While BluetoothReelInfo.BluetoothInUse is set the reel is not queried and a busy
                // message replaces its value, but the reader level is shown in both branches.
                if (!BluetoothReelInfo.BluetoothInUse)
                {
                    string battery = await GetBatteryDataAsync();
                    // A reader level of 85 gives the reader text followed by "85%".
                    string reader = AppResources.reader + App._batteryHelper.GetBatteryLevel().ToString() + "%";
                    ConstantsHelpers.NavigateToAnotherPage(new ShowBatteryPopup(battery, reader, _duxFile, _contentPage), _contentPage);
                }
                else
                {
                    string battery = AppResources.Reel_Bluetooth_busy;
                    string reader = AppResources.reader + App._batteryHelper.GetBatteryLevel().ToString() + "%";
                    ConstantsHelpers.NavigateToAnotherPage(new ShowBatteryPopup(battery, reader, _duxFile, _contentPage), _contentPage);
                }
            }
            else if (imageName == AppResources.probe)
                ConstantsHelpers.NavigateToAnotherPage(new ProbeCheckPage(_duxFile), _contentPage.Navigation);
            else if (imageName == AppResources.share)
                ConstantsHelpers.NavigateToAnotherPage(new SetEmailAddressPage(_duxFile), _contentPage.Navigation);
            else if (imageName == AppResources.about)
                ConstantsHelpers.NavigateToAnotherPage(new AboutPage(_duxFile), _contentPage.Navigation);
            else if (imageName == AppResources.themes)
                ConstantsHelpers.NavigateToAnotherPage(new ChangeThemePopupPage(), _contentPage);
            else if (imageName == AppResources.survey_control)
                ConstantsHelpers.NavigateToAnotherPage(new SurveyControlPage(_duxFile), _contentPage.Navigation);
            else if (imageName == AppResources.exit)
                Application.Current?.Quit();

            // Runs after every branch, and because ConnectBluetooth is async void and not awaited,
            // the popup closes while connecting is still in progress.
            _popupPage.Close();
        }

        private async Task<string> SendAndReceiveAsync(string command, TimeSpan timeout)
        {
            // RunContinuationsAsynchronously keeps the awaiting code from resuming inline on the
            // thread that raises DataReceived.
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var sb = new StringBuilder();

            // Chunks build up in arrival order, and only the chunk holding a newline or 0x04
            // completes the task, with a result of all chunks so far including the terminator.
            void Handler(object sender, byte[] data)
            {
                string chunk = Encoding.ASCII.GetString(data);
                sb.Append(chunk);

                if (chunk.Contains("\n") || chunk.Contains("\x04"))
                    tcs.TrySetResult(sb.ToString());
            }

            // Subscribing before sending means a reply that arrives at once is not missed.
            _bluetoothManager.DataReceived += Handler;

            try
            {
                await _bluetoothManager.SendAsync(command);

                // On timeout an alert is shown, navigation starts and the wait ends with a
                // TimeoutException for the caller.
                var finished = await Task.WhenAny(tcs.Task, Task.Delay(timeout));
                if (finished != tcs.Task)
                {
                    ConstantsHelpers.ShowMessageAlert(AppResources.Bluetooth_comms_timed_out);
                    ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
                    throw new TimeoutException($"No complete response within {timeout.TotalSeconds}s");
                }
                return await tcs.Task;
            }
            finally
            {
                // Unsubscribes after success, timeout or a failed send, so handlers do not pile up
                // across calls.
                _bluetoothManager.DataReceived -= Handler;
            }
        }

        private async Task<string> GetBatteryDataAsync()
        {
            try
            {
                // Timeouts and any other exception land in the catch below and return the reel
                // "not connected" text.
                string reply = await SendAndReceiveAsync(ConstantsHelpers.CommandGetBatteryCharge.Trim(), TimeSpan.FromMilliseconds(500));
                // This strips the newline and 0x04 terminators along with any other control
                // characters before parsing.
                reply = CleanInput(reply);

                // For French UI cultures the first number in the reply is used as it stands, with
                // no parsing or rounding, so "BAT 12.6V" gives "12.6".
                bool isFrench = CultureInfo.CurrentUICulture.Name.StartsWith("fr", StringComparison.OrdinalIgnoreCase);
                if (isFrench)
                {
                    if (reply.Any(char.IsDigit))
                    {
                        string info = ExtractNumber(reply);
                        info = info.Trim();

                        return string.Format(AppResources.reel_v, info);
                    }
                    else
                        return string.Format(AppResources.reel, AppResources.not_connected);
                }


                // The reply may echo text before a '?'. The last non-empty piece is the value, with
                // or without text before the '?', as in "?12.6".
                if (reply.Contains('?'))
                {
                    reply = reply.Split('?', StringSplitOptions.RemoveEmptyEntries).Last();
                }


                // Parses with the invariant culture, so "?12.63" becomes "12.63" after the split
                // and shows as "12.6".
                if (double.TryParse(reply, NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
                {
                    return string.Format(AppResources.reel_v, value.ToString("0.0",CultureInfo.InvariantCulture));
                }
                else
                    return string.Format(AppResources.probe_disconnected + ": {0}", AppResources.Failed_to_communicate);
            }
            catch
            {
                return string.Format(AppResources.reel, AppResources.not_connected);
            }
        }

        private static string RemoveNonVisibleCharacters(string input)
        {
            string pattern = @"[\p{C}&&[^\p{Z}]]";
            return Regex.Replace(input, pattern, "");
        }

        private static string CleanInput(string input)
        {
            var cleaned = new string(input.Where(c => !char.IsControl(c) && c != '\uFEFF').ToArray());
            return cleaned.Trim();
        }

        public static string ExtractNumber(string input)
        {
            // Finds the first optional sign, digits and optional dot fraction, so "Batt: +12.5V"
            // gives "+12.5". The only caller uses it once the reply is known to contain a digit.
            Match match = Regex.Match(input, @"[-+]?\d+(\.\d+)?");
            try
            {
                if (match.Success)
                    return match.Value;
                else
                    throw new Exception();
            }
            catch (Exception)
            {
                return match.Value;
            }
        }

        /// <summary>
        /// Chooses between disconnecting and connecting from the manager's live state.
        /// </summary>
        private async void ConnectBluetooth()
        {
            if (_bluetoothManager != null && _bluetoothManager.IsConnected)
            {
                await _bluetoothManager.DisconnectAsync();
            } // Disconnect from bluetooth device.
            else if (_bluetoothManager != null)
            {
                var spinner = new SpinnerPopupPage();
                // A spinner is shown while connecting and initializing, and it closes once both
                // awaits have completed.
                ConstantsHelpers.NavigateToAnotherPage(spinner, _contentPage);

                // Connects to the stored last device address, and reel info is initialized only
                // after the connection call returns.
                await _bluetoothManager.ConnectToDeviceAsync(BluetoothMemory.GetLastDeviceAddress());
                await BluetoothReelInfo.InitializeAsync();

                spinner.Close();
            }
            else
            {
                // The same alert and navigation as in the constructor, used when no manager was
                // resolved.
                ConstantsHelpers.ShowMessageAlert(AppResources.Bluetooth_not_initialised);
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _contentPage.Navigation);
            }
        } // Connect to Bluetooth device.
    }
}
