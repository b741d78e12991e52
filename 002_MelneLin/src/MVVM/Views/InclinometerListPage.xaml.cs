/*
 * Lists inclinometers and tells a tap on a button from a press held one second: Button_Pressed
 * records the button text and starts a timer, and if the timer ticks first the view model's
 * long-press command runs; otherwise Clicked runs the click command.
 */
using CommunityToolkit.Maui.Core.Primitives;
using MelneLin.MVVM.ViewModels;
using MelneLin.Services.Bluetooth;

namespace MelneLin.MVVM.Views;

public partial class InclinometerListPage : ContentPage
{
    private string _buttonName;
    /// <summary>
    /// Set when the long press fired so the Clicked event that follows skips the click command;
    /// each press resets it.
    /// </summary>
    private bool _longPressed;
    private bool _plotData;
    private IDispatcherTimer _timer;
    private readonly BluetoothUIController _bluetoothUI;

    private CancellationTokenSource _pulseCts;
    private Action<string> _statusHandler;
    private Action<string> _iconHandler;

    public InclinometerListPage(bool plotData = false)
    {
        InitializeComponent();
        _plotData = plotData;
        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(1000);
        _timer.Tick += Timer_Tick;

        var vm = new InclinometerListViewModel(Navigation, this, plotData);

        BindingContext = vm;
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
        // In plot mode a held button never counts as a long press, so release still runs the click
        // command.
        if (_plotData)
            return;

        if (BindingContext is InclinometerListViewModel vm)
        {
            vm.LongPressedCommand.Execute(_buttonName);
            _longPressed = true;
        }
        // Stopping here makes each press fire the long press at most once.
        _timer.Stop();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        // A tap shorter than one second stops the timer before it ticks, so only the click action
        // runs. The click that ends a long press does nothing more.
        _timer.Stop();
        if (_longPressed)
            return;

        if (BindingContext is InclinometerListViewModel vm)
        {
            var button = (Button)sender;
            vm.ButtonClickedCommand.Execute(button.Text);
        }
    }

    private void Button_Pressed(object sender, EventArgs e)
    {
        var button = (Button)sender;

        _buttonName = button.Text;
        _longPressed = false;
        _timer.Start();
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true swallows the hardware back button.
        return true;
    }

    protected override void OnDisappearing()
    {
        // Keeps a pending long press from firing after the page is gone.
        _timer.Stop();
        base.OnDisappearing();

        // Clear the icon so it doesn't stick on other pages (e.g., test screen)
        NavigationPage.SetTitleIconImageSource(this, null);
    }

    private void Button_Released(object sender, EventArgs e)
    {
        _timer.Stop();
    }
}
