/*
 * Code-behind for the survey page. It builds a SurveyViewModel as the binding context and forwards
 * stepper changes and button clicks to that view model's commands. A one-second dispatcher timer
 * enables the stepper once a depth button has been held down for that long. Appearing marks
 * Bluetooth as in use and wires the stepper, and disappearing undoes that and stops the view
 * model's streaming.
 */
using System.Threading;
using Microsoft.Maui.Storage;
using MelneLin.MVVM.ViewModels;
using MelneLin.Services.Bluetooth;

namespace MelneLin.MVVM.Views;

public partial class SurveyPage : ContentPage
{
    string _buttonName;
    private IDispatcherTimer _timer;
    private CancellationTokenSource _pulseCts;
    private readonly SurveyViewModel surveyViewModel;

    public SurveyPage(string inclinometerName, bool showBookmark, bool showCorrectedMode = false, bool is0Corrected = false, double correctionDepth = 0.0)
    {
        App.RemoveEntryBorders();

        InitializeComponent();

        // The timer runs only once per start, because its tick handler stops it.
        _timer = this.Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(1000);
        _timer.Tick += _timer_Tick;

        surveyViewModel = new SurveyViewModel(inclinometerName, Navigation, this, showBookmark, showCorrectedMode, is0Corrected, correctionDepth);

        BindingContext = surveyViewModel;
    }

    private void _timer_Tick(object sender, EventArgs e)
    {
        if (BindingContext is SurveyViewModel viewModel)
        {
            // The timer fires only if no release or click has stopped it within the one-second
            // interval.
            viewModel.EnableStepperCommand.Execute(true);
        }

        _timer.Stop();
    }

    private void Stepper_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (BindingContext is SurveyViewModel viewModel)
        {
            viewModel.StepperValueChangedCommand.Execute(e);
        }
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        if (BindingContext is SurveyViewModel viewModel)
        {
            // The cast assumes this handler is attached only to Buttons, and the button's text
            // becomes the command argument.
            Button button = (Button)sender;
            viewModel.ButtonClickEventCommand.Execute(button.Text);
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        BluetoothReelInfo.BluetoothInUse = true;

        if (BindingContext is SurveyViewModel viewModel)
        {
            await viewModel.OnSurveyPageAppearing();
        }
        // The stepper handler is attached only after the view model's appearing work has finished,
        // so value changes made during that await are not forwarded.
        MyStepper.ValueChanged += Stepper_ValueChanged;
        ForceLayout();
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        if (BindingContext is SurveyViewModel viewModel)
        {
            viewModel.OnSurveyPageDisappearing();

        }
        base.OnNavigatedFrom(args);
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the hardware back press, so the page cannot be left this way.
        return true;
    }

    protected override void OnDisappearing()
    {
        BluetoothReelInfo.BluetoothInUse = false;
        surveyViewModel?.StopStreaming();
        surveyViewModel?._timer?.Stop();
        // OnNavigatedFrom also calls this, so it can run twice when the page is left.
        surveyViewModel?.OnSurveyPageDisappearing();
        Preferences.Set("SurveyPageActiveStaus", true);
        base.OnDisappearing();
        NavigationPage.SetTitleIconImageSource(this, null);
        // This pairs with the attach in OnAppearing, so repeated appearances do not stack
        // handlers.
        MyStepper.ValueChanged -= Stepper_ValueChanged;
    }

    private void surveyDepthButton_Clicked(object sender, EventArgs e)
    {
        _timer.Stop();
    }

    private void surveyDepthButton_Pressed(object sender, EventArgs e)
    {
        Button button = (Button)sender;
        _buttonName = button.Text;
        _timer.Start();
    }

    private void surveyDepthButton_Released(object sender, EventArgs e)
    {
        _timer.Stop();
    }
}
