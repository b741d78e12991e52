/*
 * Hosts a Bluetooth status header and a device-picker dropdown on top of a BaseViewModel. The page
 * resolves one BluetoothUIController from the service container and listens to its status and icon
 * events, posting each change to the UI thread. OnAppearing makes sure Bluetooth is on, swaps in
 * fresh stored handlers and pushes the current connection state. The Bluetooth menu scans paired
 * and unpaired devices at the same time, keeps those whose names match known prefixes and builds
 * tappable rows. Tapping a row pairs and connects, then initialises reel info; the dropdown is
 * closed by a device tap, an overlay tap or a view-model request.
 */
using MelneLin.Services.Bluetooth;
using Microsoft.Maui.Controls.Internals;
using String = MelneLin.Resources.String;

namespace MelneLin.MVVM.Views;

[Preserve(AllMembers = true)]
public partial class BasePage : ContentPage
{
    /// <summary>
    /// Resolved once in the constructor and shared by every handler below, so all of them talk to
    /// the same controller instance.
    /// </summary>
    private readonly BluetoothUIController _bluetoothUI;
    private CancellationTokenSource? _pulseCts;

    /// <summary>
    /// The lambdas are kept in fields so OnAppearing can remove the previous pair before adding new
    /// ones; an inline lambda could not be unsubscribed later.
    /// </summary>
    private Action<string>? _statusHandler;
    private Action<string>? _iconHandler;



    public BasePage()
	{
		InitializeComponent();

        // The view model receives the page's Navigation and the page itself.
        var viewModel = new MVVM.ViewModels.BaseViewModel(Navigation, this);
        viewModel.HideDeviceDropdownRequested += () => DeviceDropdown.IsVisible = false;

        BindingContext = viewModel;
        // Set to true here and never reset by this page.
        DeviceDisplay.Current.KeepScreenOn = true;
        
        // Ottieni l'istanza del controller UI
        _bluetoothUI = App.Services.GetRequiredService<BluetoothUIController>();

        if (_bluetoothUI != null)
        {
            _bluetoothUI.StatusLabelChanged += text =>
            {
                // The controller may raise the event on any thread, so the label change is posted
                // to the page's dispatcher.
                Dispatcher.Dispatch(() =>
                {
                    StatusLabel.Text = text;
                });
            };

            _bluetoothUI.ConnectionIconChanged += icon =>
            {
                Dispatcher.Dispatch(() =>
                {
                    ConnectionIcon.Text = icon;
                });
            };
        }
	}

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // If Bluetooth is off, it asks for it to be turned on and carries on without checking the
        // result.
        if (!BluetoothHelper.IsBluetoothOn())
        {
            BluetoothHelper.TurnOnBluetooth();
        }
        // 1. Rimuovi eventuali vecchi listener (anche se Page viene distrutta)
        if (_statusHandler != null)
            _bluetoothUI.StatusLabelChanged -= _statusHandler;

        if (_iconHandler != null)
            _bluetoothUI.ConnectionIconChanged -= _iconHandler;

        // 2. Definisci i listener
        _statusHandler = text =>
        {
            Dispatcher.Dispatch(() =>
            {
                StatusLabel.Text = text;
            });
        };

        _iconHandler = icon =>
        {
            Dispatcher.Dispatch(() =>
            {
                ConnectionIcon.Text = icon;
            });
        };

        // 3. Registra i nuovi listener
        _bluetoothUI.StatusLabelChanged += _statusHandler;
        _bluetoothUI.ConnectionIconChanged += _iconHandler;

        // 4. Aggiorna lo stato iniziale
        _bluetoothUI.UpdateConnectionUI(
            Services.Bluetooth.Globals.ConnectedBluetoothManager?.IsConnected ?? false,
            BluetoothMemory.GetLastDeviceName() ?? String.AppResources.Unknown
        );

        VersionLabel.Text = AppInfo.Current.VersionString;

    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Clears the navigation title icon when leaving the page.
        NavigationPage.SetTitleIconImageSource(this, null);
    }

    /// <summary>
    /// Returning true consumes the hardware back press, so the page cannot be popped with the back
    /// button.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    /// <summary>
    /// After the toggle, reel info is initialised only if the controller now reports a connection;
    /// a toggle that disconnects does nothing more.
    /// </summary>
    private async void OnConnectionIconTapped(object sender, EventArgs e)
    {
        await _bluetoothUI.ToggleConnectionAsync();
        if (_bluetoothUI.IsConnected)
        {
            await BluetoothReelInfo.InitializeAsync();
        }
    }

    private async void OnBluetoothMenuTapped(object sender, EventArgs e)
    {
        if (!BluetoothHelper.IsBluetoothOn())
        {
            // The dropdown is not opened while Bluetooth is off.
            BluetoothHelper.PromptEnableBluetooth();
            return;
        }
        // Reset layout
        DeviceListLayout.Children.Clear();
        // The overlay opens together with the dropdown so that a tap outside it reaches
        // OnOverlayTapped, and TranslationY 0 puts the dropdown back at its layout position.
        tapOverlay.IsVisible = true;
        DeviceDropdown.IsVisible = true;
        DeviceDropdown.TranslationY = 0;

        // Mostra placeholder caricamento
        var loadingLabel = new Label
        {
            Text = String.AppResources.Scanning,
            FontAttributes = FontAttributes.Italic,
            HorizontalOptions = LayoutOptions.Center,
            TextColor = Colors.Black
        };
        var activityIndicator = new ActivityIndicator
        {
            IsRunning = true,
            HorizontalOptions = LayoutOptions.Center
        };

        // This placeholder stays until a scan finishes; the later Clear removes it.
        DeviceListLayout.Children.Add(loadingLabel);
        DeviceListLayout.Children.Add(activityIndicator);

        // Avvia scan dispositivi
        List<BluetoothDeviceInfo> paired, unpaired;
        try
        {
            // Both scans start before either is awaited, so they run at the same time and the wait
            // is about as long as the slower one.
            var pairedTask = _bluetoothUI.GetPairedDevicesAsync();
            var unpairedTask = _bluetoothUI.DiscoverUnpairedDevicesAsync();

            await Task.WhenAll(pairedTask, unpairedTask);

            // Result does not block here because WhenAll has already finished both tasks.
            paired = pairedTask.Result;
            unpaired = unpairedTask.Result;
        }
        catch
        {            
            // An exception from either scan closes the overlay and dropdown and shows the aborted
            // alert instead of a list.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                tapOverlay.IsVisible = false;
                DeviceDropdown.IsVisible = false;                                                    

                await DisplayAlert(String.AppResources.Bluetooth, String.AppResources.BluetoothAborted, String.AppResources.ok);
            });
            return;
        }

        // Aggiorna dropdown
        DeviceListLayout.Children.Clear();
        // 🔍 Filtra per i dispositivi i cui nomi iniziano con i prefissi configurati
        string[] prefixes = { "FireFly", "Digitilt AT", "RNBT" };

        // A case-insensitive prefix match: "firefly 12" is kept because it starts with "FireFly",
        // while "My FireFly" is dropped.
        var filteredPaired = paired.Where(d =>
            prefixes.Any(p => d.Name.StartsWith(p, StringComparison.OrdinalIgnoreCase))
        ).ToList();

        var filteredUnpaired = unpaired.Where(d =>
            prefixes.Any(p => d.Name.StartsWith(p, StringComparison.OrdinalIgnoreCase))
        ).ToList();


        // ❌ Se non ci sono dispositivi appaiati e non ci sono disponibili, mostra alert e chiudi
        if (!filteredPaired.Any() && !filteredUnpaired.Any())
        {
            // When both filtered lists are empty, the picker closes and a single alert takes its
            // place.
            tapOverlay.IsVisible = false;
            DeviceDropdown.IsVisible = false;
            await DisplayAlert(String.AppResources.Bluetooth, String.AppResources.No_paired_devices, String.AppResources.ok);
            return;
        }

        // ✅ Sezione: Dispositivi appaiati (filtrati)
        if (filteredPaired.Any())
        {
            // A section header is added only when its list has entries, and paired devices are
            // always listed before available ones.
            DeviceListLayout.Children.Add(new Label
            {
                Text = String.AppResources.Paired_Devices,
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Black
            });

            foreach (var device in filteredPaired)
                AddDeviceRow(device);
        }

        // ✅ Sezione: Dispositivi disponibili (filtrati)
        if (filteredUnpaired.Any())
        {
            DeviceListLayout.Children.Add(new Label
            {
                Text = String.AppResources.Available_Devices,
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Black
            });

            foreach (var device in filteredUnpaired)
                AddDeviceRow(device);
        }
    }

    /// <summary>
    /// Each row is a frame around a label; the device travels in the tap recognizer's
    /// CommandParameter so OnDeviceTapped can read it back.
    /// </summary>
    private void AddDeviceRow(BluetoothDeviceInfo device)
    {
        var frame = new Frame
        {
            BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#EFEFEF"),
            CornerRadius = 6,
            Padding = 5,
            Margin = new Thickness(0, 4),
            HasShadow = false,
            HorizontalOptions = LayoutOptions.Fill
        };

        var label = new Label
        {
            Text = device.Name,
            FontSize = 14,
            VerticalOptions = LayoutOptions.Center,
            TextColor = Colors.Black
        };

        var tap = new TapGestureRecognizer
        {
            CommandParameter = device
        };
        // The recognizer is added to the label, so the label, not the frame, is the sender that
        // OnDeviceTapped checks for.
        tap.Tapped += OnDeviceTapped;

        label.GestureRecognizers.Add(tap);
        frame.Content = label;

        DeviceListLayout.Children.Add(frame);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        if (BindingContext is MVVM.ViewModels.BaseViewModel vm)
        {
            // Prevent double subscription
            vm.HideDeviceDropdownRequested -= OnHideDeviceDropdownRequested;
            // Removing first keeps the handler attached once per view model even if the binding
            // context is set again; removing a handler that was never added does nothing.
            vm.HideDeviceDropdownRequested += OnHideDeviceDropdownRequested;
        }
    }

    private void OnHideDeviceDropdownRequested()
    {
        // The request may come from a background thread, so hiding is posted to the main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            DeviceDropdown.IsVisible = false;

        });
    }

    private async void OnDeviceTapped(object sender, EventArgs e)
    {
        DeviceDropdown.IsVisible = false;

        if (sender is Label label)
        {
            // The first recognizer is the one AddDeviceRow added, since each label gets just one.
            var tapGesture = label.GestureRecognizers.FirstOrDefault() as TapGestureRecognizer;

            if (tapGesture?.CommandParameter is object parameter &&
                parameter is BluetoothDeviceInfo device)
            {
                // On success reel info is initialised; on failure an alert names the device it
                // could not reach.
                bool success = await _bluetoothUI.PairAndConnectAsync(device);
                if (success)
                {
                    await BluetoothReelInfo.InitializeAsync();
                }
                else
                {
                    await DisplayAlert(String.AppResources.Bluetooth, String.AppResources.Connection_attempt_failed + " " + device.Name + ".", String.AppResources.ok);

                }


            }

        }

    }

    private async void OnOverlayTapped(object sender, EventArgs e)
    {
        await HideMenuAsync();
    }


    /// <summary>
    /// Hides the dropdown first, then the overlay, and only then resets TranslationY while both are
    /// hidden; nothing is awaited, so the task completes at once.
    /// </summary>
    private async Task HideMenuAsync()
    {

        DeviceDropdown.IsVisible = false;

        // 2. Poi nasconde overlay
        tapOverlay.IsVisible = false;

        // 3. Solo dopo applica solo un reset silenzioso se serve
        DeviceDropdown.TranslationY = 0;

    }

}
