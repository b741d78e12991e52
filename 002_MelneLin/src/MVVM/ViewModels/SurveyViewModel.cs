using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Runtime;
using MelneLin.Services.Bluetooth;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Microsoft.Maui.Dispatching;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Maui.Audio;
using MelneLin.Services.DataBase;
using MelneLin.Resources.String;
using Colors = Microsoft.Maui.Graphics.Colors;
using MelneLin.Helper;
using System.Text;

namespace MelneLin.MVVM.ViewModels;

/// <summary>
/// Per-page view-model for handsfree and tap survey.
/// </summary>
[Preserve(AllMembers = true)]
public partial class SurveyViewModel : ObservableObject
{
    private const int MaxDepth = 15;
    /// <summary>
    /// Upper limit, in characters, on the text kept in _receiveBuffer between DataReceived events.
    /// When the limit is passed the oldest text is dropped, so an unfinished frame at the front can
    /// be cut.
    /// </summary>
    private const int MaxReceiveBufferSize = 4096;
    /// <summary>
    /// Size of the rolling reading window used by IsStable, IsMotion and Average. A Wait state
    /// takes a stable average only once the window holds all 20 readings.
    /// </summary>
    private const int BufferSize=20;
    private readonly INavigation _navigation;
    /// <summary>
    /// Page that owns this view-model. Its Navigation is used for every page change, and it is
    /// passed to the popup pages.
    /// </summary>
    private readonly ContentPage _handle;
    private string _username;
    private bool _isRunningTap;
    /// <summary>
    /// Unit enum that matches Unit, set by GetDisplayUnit. Every ConstantsHelpers conversion
    /// receives this value, so it has to be refreshed whenever Unit changes.
    /// </summary>
    private MelneLin.Helper.ConstantsHelpers.Unit _convertedUnit;
    /// <summary>
    /// Player for the save sound. GetSound replaces it on each button press, and it stays null when
    /// sound is off or loading fails, which PlaySound treats as silence.
    /// </summary>
    private IAudioPlayer _player;
    
    [ObservableProperty]
    private string _connectionstatus;

    [ObservableProperty]
    private ObservableCollection<BluetoothDeviceInfo> bluetoothDevices = new();

    /// <summary>
    /// Device picked in the device list; DeviceSelectedAsync connects to it.
    /// </summary>
    [ObservableProperty]
    private BluetoothDeviceInfo _selectedDevice;

    [ObservableProperty]
    private string _inclinometerName = string.Empty;

    /// <summary>
    /// Pass label: "0" during the 0 pass and "180" once the 180 pass starts or is resumed.
    /// </summary>
    [ObservableProperty]
    private string _passCount = "0";

    /// <summary>
    /// Current depth as text in the current culture. DecrementDepth and IncrementDepth parse this
    /// text back into _depth, so _depth matches what the label shows.
    /// </summary>
    [ObservableProperty]
    private string _activeDepth;

    /// <summary>
    /// Depth of the previous step. It is cleared at the end of a pass and in corrected mode.
    /// </summary>
    [ObservableProperty]
    private string _lastRecordedDepth;

    /// <summary>
    /// Display unit text, compared against the AppResources unit strings. It decides the rounding
    /// and sign format of every reading and, through GetDisplayUnit, the conversion unit. The unit
    /// tap swaps it between mm and digi_metric, or between inch and digi_english.
    /// </summary>
    [ObservableProperty]
    private string _unit;

    [ObservableProperty]
    private string _readingA;

    /// <summary>
    /// During the 180 pass, this is the stored 0 pass reading at the current depth plus the live
    /// reading, formatted by FormatChecksum. It is not updated during the 0 pass.
    /// </summary>
    [ObservableProperty]
    private string _checksumA;

    [ObservableProperty]
    private string _readingB;

    [ObservableProperty]
    private string _checksumB;

    /// <summary>
    /// Text of the main button, set through SetButtonDetails. ButtonClickEvent decides what a press
    /// does by comparing its argument with the wait, tap and ok texts.
    /// </summary>
    [ObservableProperty]
    private string _buttonText;
    
    [ObservableProperty]
    private Color _buttonColor;

    /// <summary>
    /// Share of the 0 pass done, worked out as 1 - depth / StepperMaxValue. For example, depth 15
    /// in a hole whose bottom is 30 gives 0.5.
    /// </summary>
    [ObservableProperty]
    private double _progressA;

    /// <summary>
    /// Share of the 180 pass done, worked out the same way as ProgressA. ProgressA is held at 1
    /// once the 180 pass runs.
    /// </summary>
    [ObservableProperty]
    private double _progressB;

    /// <summary>
    /// Bottom depth of the hole. It is the greatest stepper value and the divisor of both progress
    /// values.
    /// </summary>
    [ObservableProperty]
    private double _stepperMaxValue;

    /// <summary>
    /// Top depth of the hole and the smallest stepper value. In handsfree mode, a full stable
    /// window at this depth prompts tap instead of pull.
    /// </summary>
    [ObservableProperty]
    private double _stepperMinValue;

    [ObservableProperty]
    private double _stepperValue;

    /// <summary>
    /// Lets the depth stepper be edited. EnableStepper turns it on and pressing the ok button turns
    /// it off.
    /// </summary>
    [ObservableProperty]
    private bool _stepperEnabled;

    /// <summary>
    /// Depth step between readings and the grid that QuantizeDepth rounds depths to. It is also
    /// passed to each ConstantsHelpers conversion.
    /// </summary>
    [ObservableProperty]
    private double _stepperInterval;

    /// <summary>
    /// Label style picked by App.DetermineLabelStyle in the constructor.
    /// </summary>
    [ObservableProperty]
    public Style _labelStyle;

    /// <summary>
    /// Whether the main button accepts presses. Saves and the Testing states turn it off.
    /// </summary>
    [ObservableProperty]
    private bool _buttonEnabled = true;
    /// <summary>
    /// Handsfree only. It is set when the button is pressed while it reads wait, so the next save
    /// stores the live reading of that frame instead of the stable average. It is cleared after
    /// such a save.
    /// </summary>
    private bool _buttonTapped = false;
    /// <summary>
    /// Tap mode: a press while the button read tap. The save then stores lastStableReading.
    /// </summary>
    private bool _wasTappedWhileStable = false;
    /// <summary>
    /// Tap mode: a press while the button read wait. The save then stores the live reading and its
    /// native values.
    /// </summary>
    private bool _wasTappedWhileUnstable = false;
    /// <summary>
    /// Set by pressing ok after editing the depth. The StepperEnabled case consumes it once and
    /// picks the next mode from the new depth.
    /// </summary>
    private bool DepthChangedCompleted;

    /// <summary>
    /// Average of the last full stable window, used as the reading when a save takes the stable
    /// value. It is null until the first full stable window and is never set back to null here.
    /// </summary>
    private (double A, double B)? lastStableReading;
    private bool _wasStable;
    /// <summary>
    /// While true, the polling loop sends nothing and both handlers drop incoming bytes. Each save
    /// sets it, and a background task clears it after _pullLockout milliseconds (handsfree) or
    /// _tapLockout milliseconds (tap).
    /// </summary>
    private bool lockout;
    /// <summary>
    /// Text gathered across DataReceived events, because a frame can arrive split over several
    /// events. Complete frames are cut from its front.
    /// </summary>
    private StringBuilder _receiveBuffer = new StringBuilder();
    /// <summary>
    /// Cancels the polling loop started by StartStreamingAsync. StopStreaming cancels it and then
    /// sets it to null.
    /// </summary>
    private  CancellationTokenSource _cts;
    private Task readLoop;
    /// <summary>
    /// The running polling task. StopStreaming drops this reference.
    /// </summary>
    private Task _streamingTask;
    private bool isStreaming;
    /// <summary>
    /// Gate for starting polling. ButtonClickEvent starts a loop only when this is null or
    /// cancelled, and StopStreaming cancels it, so the first press after a stop starts a new loop.
    /// </summary>
    private CancellationTokenSource _readLoopCts;
    /// <summary>
    /// Signal for one poll. The loop creates it before each request, and a handler completes it
    /// after a frame, which lets the loop send the next request before its timeout.
    /// </summary>
    private TaskCompletionSource<bool> _dataReceivedTcs;
    /// <summary>
    /// Rolling window of the last BufferSize A and B readings in display units. Both handlers add
    /// to it and the stability checks read it. It is cleared only when a survey or a corrected
    /// reading ends.
    /// </summary>
    private readonly List<(double A, double B)> buffer = new();
    private bool _ignoreFirst = true;
    private bool exitloop = false;
    private const int MinUiIntervalMs = 33;
    /// <summary>
    /// Time of the last reading label update. Label updates are throttled to one per _uiIntervalMs.
    /// </summary>
    private DateTime _lastUiUpdate = DateTime.MinValue;
    /// <summary>
    /// Pause, in milliseconds, after a reply before the next request is sent.
    /// </summary>
    private int _sendIntervalMs = 10;
    /// <summary>
    /// Milliseconds the loop waits for a reply before sending again. It is also the idle step
    /// during a lockout and the minimum gap between reading label updates.
    /// </summary>
    private int _uiIntervalMs = 10;
    /// <summary>
    /// Static, so every SurveyViewModel shares the manager resolved by the most recent constructor.
    /// It is null when no IBluetoothManager is registered, and the survey commands report that and
    /// leave the page.
    /// </summary>
    private static IBluetoothManager _bluetoothManager;
    public IDispatcherTimer _timer;
    /// <summary>
    /// Set when a full stable window in Wait0 gives the pull prompt. While it is set, a motion
    /// window seen in Wait0 saves at once. It is cleared on save and when Pull0 times out.
    /// </summary>
    private bool _awaitingMotionAfterPull0 = false;
    /// <summary>
    /// Time the pull prompt was given, restarted on each stable window in Pull0. After 3 seconds
    /// with neither a stable nor a motion window, Pull0 goes back to Wait0.
    /// </summary>
    private DateTime _pullPromptTime0;
    /// <summary>
    /// 180 pass counterpart of _awaitingMotionAfterPull0.
    /// </summary>
    private bool _awaitingMotionAfterPull180 = false;
    /// <summary>
    /// 180 pass counterpart of _pullPromptTime0, with a 2 second limit in Pull180.
    /// </summary>
    private DateTime _pullPromptTime180;
    private readonly TimeSpan _motionGraceWindow0 = TimeSpan.FromSeconds(2);
    private readonly TimeSpan _motionGraceWindow180 = TimeSpan.FromSeconds(2);
    /// <summary>
    /// Standard deviation above which the window counts as motion. When the unit is not mm it is
    /// divided by 25.4 after loading.
    /// </summary>
    private double _motionThreshold = 0.3;
    /// <summary>
    /// A window counts as stable when the standard deviation on both axes is below this value. It
    /// is loaded from settings row 1 and scaled the same way as _motionThreshold.
    /// </summary>
    private double _stabilityThreshold;
    /// <summary>
    /// Marks the first frame of a pass in the Testing states, so their one-time setup runs once.
    /// End0Pass sets it again for the 180 pass.
    /// </summary>
    private bool _isFirstTime = true;
    private double _progressCount = 0;
    private SurveyModePopupModelDB _surveyModePopupModelDB = new SurveyModePopupModelDB();
    private SurveyModePopupModel _surveyPopupModel= new SurveyModePopupModel();
    private UserDB _userDB = new UserDB();
    private SoundPopupModelDB _soundPopupModelDB = new SoundPopupModelDB();
    private SoundPopupModel _soundPopupModel = new SoundPopupModel();
    private readonly DataHandling _dataHandling = new DataHandling();
    private InclinometerModel _inclinometerModel = new InclinometerModel();
    private SurveyControlDB _surveyControlDB = new SurveyControlDB();
    /// <summary>
    /// Set while a save writes into _dataSet. A Save state seen again in the meantime returns at
    /// once, and the unit tap and button press are ignored.
    /// </summary>
    private bool _isSaving;
    private bool _isWaiting;
    /// <summary>
    /// One SurveyData per depth, from the top to the bottom of the hole in StepperInterval steps,
    /// built by InitialiseStepper. Lookups go through QuantizeDepth, so a depth reached by repeated
    /// stepping still finds its key.
    /// </summary>
    private Dictionary<double, SurveyData> _dataSet = new();
    private readonly SemaphoreSlim _semaphore = new(1);
    /// <summary>
    /// False in the 0 pass and true in the 180 pass. It decides which SurveyData fields a save
    /// writes and which progress value a depth step moves.
    /// </summary>
    private bool _is180Pass = false;
    /// <summary>
    /// 1 during the 0 pass, 2 during the 180 pass and 0 after the final save. It is stored with
    /// each bookmark and read back from the bookmark header to resume a survey.
    /// </summary>
    private int _passedCount = 0;
    /// <summary>
    /// Set after the final save or a corrected mode update. The next button press then opens the
    /// plot page instead of continuing the survey.
    /// </summary>
    private bool _isSurveyCompleted = false;
    /// <summary>
    /// Current depth. Depth steps parse it from ActiveDepth, so it can carry small floating-point
    /// error, and QuantizeDepth snaps it to the grid before lookups.
    /// </summary>
    private double _depth;
    /// <summary>
    /// Number of readings saved in the current pass. It is used to find the resume depth from a
    /// bookmark, and each armed stepper step adds or removes one.
    /// </summary>
    private int _recordCount = 0;
    private bool _startSurveyLoaded = false;
    /// <summary>
    /// Lockout after a tap mode save, in milliseconds. GetSurveyParamatersAsync converts it from
    /// the stored seconds.
    /// </summary>
    private int _tapLockout;
    private bool _isPulled;
    /// <summary>
    /// Lockout after a handsfree save, in milliseconds, converted the same way.
    /// </summary>
    private int _pullLockout;
    /// <summary>
    /// Motion windows seen in a Pull state since the last stable window. The second one triggers
    /// the save.
    /// </summary>
    private int _motionStableCount = 0;
    private int _stablecount;
    private bool _optionsClicked;
    /// <summary>
    /// Lines of the bookmark file. The line at index 1 is the header, and each later line holds a
    /// depth and four native readings.
    /// </summary>
    private string[] _bookmarkedData;
    private bool _isBookmark;
    /// <summary>
    /// Top depth of the hole. A save at a depth not greater than this ends the pass instead of
    /// stepping up.
    /// </summary>
    double _topDepth;
    /// <summary>
    /// Corrected mode re-reads one depth of an existing survey. A single save ends the session, and
    /// UpdateData writes the result.
    /// </summary>
    private bool _showCorrectedMode;
    /// <summary>
    /// In corrected mode, true re-reads the 0 pass and false re-reads the 180 pass.
    /// </summary>
    private bool _is0Corrected;
    /// <summary>
    /// Depth that corrected mode starts at.
    /// </summary>
    private double _correctionDepth;
    /// <summary>
    /// The A field of the last frame as an integer before unit conversion, or 0 when it does not
    /// parse. A save of the live reading stores it unchanged; _readingBNative does the same for B.
    /// </summary>
    private int _readingANative;
    private int _readingBNative;
    /// <summary>
    /// While true, StepperValueChanged only copies the new value into _depth. EnableStepper clears
    /// it, so each later stepper step also moves the depth labels and the record count, and the ok
    /// press sets it again.
    /// </summary>
    private bool isFirstTimeValueChangedTriggered = true;
    
    #region initialiser

    /// <summary>
    /// Only stores the page context and settings; loading waits for OnSurveyPageAppearing. Each
    /// construction replaces the shared _bluetoothManager.
    /// </summary>
    public SurveyViewModel(string inclinometerName,INavigation navigation,ContentPage handle,bool showBookmark,bool showCorrectedMode,bool is0Corrected,double correctionDepth)
    {
        NavigationPage.SetTitleIconImageSource(handle, "icon.png");
        LabelStyle = App.DetermineLabelStyle();
        ApplyStyle();
        InclinometerName = inclinometerName;
        _navigation = navigation;
        _startSurveyLoaded = true;
        _handle = handle;
        _isSurveyCompleted = false;
        _isBookmark = showBookmark;
        _showCorrectedMode = showCorrectedMode;
        _is0Corrected = is0Corrected;
        _correctionDepth = correctionDepth;
        _bluetoothManager = App.Services!.GetService<IBluetoothManager>();
    }
    
    #endregion
    
    /// <summary>
    /// Raises PropertyChanged for LabelStyle once more after the constructor has set it.
    /// </summary>
    private void ApplyStyle()
    {
        this.OnPropertyChanged(nameof(LabelStyle));
    }

    /// <summary>
    /// Raised when a device choice has been handled, so the view can close its device list.
    /// </summary>
    public event Action? HideDeviceDropdownRequested;

    /// <summary>
    /// Connects to the device chosen in the list through BluetoothUIController. Connection errors
    /// are swallowed, and the finally block raises HideDeviceDropdownRequested whether the connect
    /// worked, failed or was skipped because the device was null.
    /// </summary>
    [RelayCommand]
    private async Task SelectBluetoothDeviceAsync(BluetoothDeviceInfo device)
    {
        try
        {
            if (device != null)
            {
                var controller = App.Services!.GetService<BluetoothUIController>();
                if (controller != null)
                    await controller.ConnectToDeviceAsync(device);
            }
        }
        catch (Exception ex)
        {

        }
        finally
        {
            HideDeviceDropdownRequested?.Invoke();
        }
    }

    /// <summary>
    /// Connects to SelectedDevice. With no selection it returns without raising
    /// HideDeviceDropdownRequested, and an exception from the connect also skips that event because
    /// nothing is caught here.
    /// </summary>
    [RelayCommand]
    private async Task DeviceSelectedAsync()
    {
        if (SelectedDevice == null)
            return;

        var controller = App.Services!.GetService<BluetoothUIController>();
        if (controller != null)
            await controller.ConnectToDeviceAsync(SelectedDevice);
        
        HideDeviceDropdownRequested?.Invoke();
    }
    
    #region stepper event   

    /// <summary>
    /// Keeps _depth in step with the stepper. Once EnableStepper has armed it, a step down the hole
    /// (a larger value) takes one from _recordCount and a step up adds one, and outside corrected
    /// mode the matching depth step also updates the labels and progress. _depth still holds the
    /// old value while those steps run, so they move from it: at 10 with interval 0.5, a step to
    /// 10.5 makes IncrementDepth give 10.5, and _depth is then set from args.NewValue in every
    /// case.
    /// </summary>
    [RelayCommand]
    public void StepperValueChanged(ValueChangedEventArgs args)
    {
        if(!isFirstTimeValueChangedTriggered)
        {
            if (args.NewValue > args.OldValue)
            {
                _recordCount=_recordCount - 1;
                if(!_showCorrectedMode)
                    IncrementDepth();
            }
            else
            {
                _recordCount=_recordCount + 1;
                if(!_showCorrectedMode)
                    DecrementDepth();
            }
        }
        _depth = args.NewValue;
        ActiveDepth = _depth.ToString();
    }
    
    #endregion
    
    #region unit enable events

    [RelayCommand]
    private async Task OnTapGestureRecognizer_UnitTapped()
    {
        // A unit switch is refused while a save is in progress.
        if (_isSaving)
            return;
        
        try
        {
            // Publishes the latest native readings to Readings before the display unit changes.
            Readings.SetCurrentSavedRawData(_readingANative,_readingBNative);
            // mm and digi_metric swap with each other. Any other unit goes to the second branch,
            // where inch and digi_english swap and any other value stays as it is. GetDisplayUnit
            // then brings the conversion unit in line with the new text.
            if (Unit == AppResources.mm || Unit == AppResources.digi_metric)
            {
                if (Unit == AppResources.mm)
                {
                    Unit = AppResources.digi_metric;
                }
                else if (Unit == AppResources.digi_metric)
                {
                    Unit = AppResources.mm;
                }
                GetDisplayUnit();
            }

            else
            {
                if (Unit == AppResources.inch)
                {
                    Unit = AppResources.digi_english;
                }
                else if (Unit == AppResources.digi_english)
                {
                    Unit = AppResources.inch;
                }
                GetDisplayUnit();
            }

            // Settings are reloaded after the switch, with short pauses around the reload. Errors
            // anywhere in the switch are swallowed.
            await Task.Delay(200);
            await GetSurveyParamatersAsync();
            await Task.Delay(300);
        }
        catch (Exception ex)
        {

        }
    }
    
    #endregion
    #region stepper index changed (cw/ccw)
    /// <summary>
    /// Opens depth editing, except in Testing0Pass, Testing180Pass, End0Pass and Done, where it
    /// does nothing. It sets mode StepperEnabled, in which the state machine waits until ok is
    /// pressed, and it arms StepperValueChanged.
    /// </summary>
    [RelayCommand]
    public void EnableStepper(bool enabled)
    {
        switch (SurveyStatus.GetCurrentMode())
        {
            case SurveyStatus.SurveyStatusMode.Testing0Pass:
            case SurveyStatus.SurveyStatusMode.Testing180Pass:
            case SurveyStatus.SurveyStatusMode.End0Pass:
            case SurveyStatus.SurveyStatusMode.Done:
                break;
            default:
                StepperEnabled = enabled;
                SetButtonDetails(AppResources.ok, Colors.Orange.ToHex(), true);
                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.StepperEnabled);
                isFirstTimeValueChangedTriggered = false;
                break;
        }
    }
    #endregion
    #region Button Click event
    
    /// <summary>
    /// All the status and best stable reading logic are handled here.
    /// </summary>
    [RelayCommand]
    public async Task ButtonClickEvent(string buttonText)
    {
        // The steps run in a set order. The sound is loaded first, a finished survey goes to the
        // plot page, a press during a save is ignored, and a missing or disconnected device leaves
        // the survey before any handler is attached. Exceptions are swallowed.
        try
        {
            await GetSound();
            if (_isSurveyCompleted)
            {
                // Resets the shared mode for the next survey and detaches the handler, so no more
                // frames reach this page.
                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Testing0Pass);
                if (_surveyPopupModel.IsTap)
                {
                    if (_bluetoothManager != null)
                        _bluetoothManager.DataReceived -= StartTapSurvey;
                }
                else
                {
                    if (_bluetoothManager != null)
                        _bluetoothManager.DataReceived -= StartHandsfreeSurvey;
                }
                ConstantsHelpers.NavigateToAnotherPage(new PlotDataPage(InclinometerName,true),_handle.Navigation);
                return;
            }

            if (_isSaving)
            {
                return;
            }
            if(_bluetoothManager != null)
            {
                if(!_bluetoothManager.IsConnected)
                {
                    ConstantsHelpers.ShowMessageAlert(AppResources.Device_Not_Connected);
                    ConstantsHelpers.NavigateToAnotherPage(new BasePage(),_handle.Navigation);
                    return;
                }
            }
            else
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.Bluetooth_not_initialised);
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(),_handle.Navigation);
                return;
            }
            // The handler is removed before it is added, so repeated presses leave only one
            // subscription from this instance. A press on wait or tap switches to the Save mode of
            // the current pass and records how the button was pressed. Any other text, such as the
            // empty text from ButtonClicked, leaves the mode unchanged.
            if (_surveyPopupModel.IsTap)
            {
                if (_bluetoothManager != null)
                    _bluetoothManager.DataReceived -= StartTapSurvey;
                if (_bluetoothManager != null)
                    _bluetoothManager.DataReceived += StartTapSurvey;
                // Tap mode: wait means the window was not stable, so the save takes the live
                // reading. Tap means it was stable, so the save takes lastStableReading.
                if (buttonText == AppResources.wait)
                {
                    _wasTappedWhileUnstable = true;
                    if (_is180Pass)
                    {
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save180Pass);
                    }
                    else
                    {
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save0Pass);
                    }
                }
                else if (buttonText == AppResources.tap)
                {
                    _wasTappedWhileStable = true;
                    if (_is180Pass)
                    {
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save180Pass);
                    }
                    else
                    {
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save0Pass);
                    }
                }
            }
            else
            {
                if (_bluetoothManager != null)
                    _bluetoothManager.DataReceived -= StartHandsfreeSurvey;
                if (_bluetoothManager != null)
                    _bluetoothManager.DataReceived += StartHandsfreeSurvey;
                // Handsfree: wait sets _buttonTapped, so the save takes the live reading. Tap
                // clears it, so the save takes the stable average, the same result as a detected
                // pull.
                if (buttonText == AppResources.wait)
                {
                    _buttonTapped = true;
                    if (_is180Pass)
                    {
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save180Pass);
                    }
                    else
                    {
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save0Pass);
                    }
                }
                else if (buttonText == AppResources.tap)
                {
                    _buttonTapped = false;
                    if (_is180Pass)
                    {
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save180Pass);
                    }
                    else
                    {
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save0Pass);
                    }
                }
            }

            // ok ends depth editing. The StepperEnabled case picks the next mode on the next
            // frame, and StepperValueChanged goes back to only copying values.
            if (buttonText == AppResources.ok)
            {
                DepthChangedCompleted = true;
                isFirstTimeValueChangedTriggered = true;
                StepperEnabled = false;
            }
            
            // A new polling loop starts only when none is running, which is the case at first and
            // after any StopStreaming.
            if (_readLoopCts == null || _readLoopCts.IsCancellationRequested)
            {
                _readLoopCts = new CancellationTokenSource();
                await StartStreamingAsync();
            }
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Formats a value already in display units with the rounding of the current unit: 2 decimals
    /// for mm, whole numbers with thousands commas for digi units, and 3 decimals for inch. Any
    /// other unit gives an empty string. Positive values get an explicit plus. In ar-AE and ar-SA
    /// the digits are en-US and the sign follows the number, so -1.234 in mm becomes "1.23-" once
    /// the leading minus is trimmed, and 1.234 becomes "1.23+". In en-US the same values show as
    /// "-1.23" and "+1.23".
    /// </summary>
    private string FormatChecksum (double data)
    {
        double finalReading = 0;
        string formattedString = string.Empty;
        bool isArabic = CultureInfo.CurrentCulture.IetfLanguageTag == "ar-AE";
        bool isArabicSaudi = CultureInfo.CurrentCulture.IetfLanguageTag == "ar-SA";
        var englishCulture = new CultureInfo("en-US");
        if (Unit == AppResources.mm)
        {
            finalReading = Math.Round(data, 2);
            if (isArabicSaudi)
            {
                formattedString = (finalReading > 0) ? finalReading.ToString("0.00", englishCulture) + "+" : (finalReading.ToString("0.00", englishCulture) + "-").TrimStart('-');
            }
            else if (isArabic)
            {
                formattedString = (finalReading > 0) ? finalReading.ToString("0.00", englishCulture) + "+" : (finalReading.ToString("0.00", englishCulture) + "-").TrimStart('-');
            }
            else
            {
                formattedString = finalReading > 0 ? "+" + finalReading.ToString("0.00") : finalReading.ToString("0.00");
            }
        }
        else if (Unit == AppResources.digi_metric || Unit == AppResources.digi_english)
        {
            finalReading = Math.Round(data, 0);
            formattedString = AddCommasToNumber(finalReading);
            if (isArabicSaudi)
            {
                formattedString = (finalReading > 0) ? formattedString + "+" : (formattedString + "-").TrimStart('-');
            }
            else if (isArabic)
            {
                formattedString = (finalReading > 0) ? formattedString + "+" : (formattedString + "-").TrimStart('-');
            }
            else
            {
                formattedString = finalReading > 0 ? "+" + formattedString : formattedString;
            }
        }

        else if (Unit == AppResources.inch)
        {
            finalReading = Math.Round(data, 3);
            if (isArabicSaudi)
            {
                formattedString = (finalReading > 0) ? finalReading.ToString("0.000", englishCulture) + "+" : (finalReading.ToString("0.000", englishCulture) + "-").TrimStart('-');
            }
            else if(isArabic)
            {
                formattedString = (finalReading > 0) ? finalReading.ToString("0.000", englishCulture) + "+" : (finalReading.ToString("0.000", englishCulture) + "-").TrimStart('-');
            }
            else
            {
                formattedString = finalReading > 0 ? "+" + finalReading.ToString("0.000") : finalReading.ToString("0.000");
            }
        }

        return formattedString;
    }

    /// <summary>
    /// Snaps a depth to the nearest multiple of StepperInterval, so drift from repeated stepping
    /// still hits a dataset key. With interval 0.5, a depth of 9.4999999 gives round(18.9999998) =
    /// 19, which is 9.5.
    /// </summary>
    private double QuantizeDepth(double depth)
    {
        return Math.Round(depth / StepperInterval) * StepperInterval;
    }

    /// <summary>
    /// DataReceived handler for handsfree surveys. For each frame it adds the reading to the
    /// window, updates the labels, and runs one step of the state machine. The steps are: wait for
    /// a full stable window, prompt the pull, treat two motion windows as the pull and save, then
    /// step up one interval. At the top the pass ends; after the 0 pass, the 180 pass runs from the
    /// bottom again, and its end saves the survey.
    /// </summary>
    private void StartHandsfreeSurvey(object? sender, byte[] data)
    {
        // Bytes that arrive during a lockout are dropped rather than gathered.
        if (_surveyPopupModel == null) return;
        if (lockout) return;
        var incoming = Encoding.ASCII.GetString(data);
        _receiveBuffer.Append(incoming);
        if (_receiveBuffer.Length > MaxReceiveBufferSize)
        {
            // Keep only the most recent bytes up to the max size
            _receiveBuffer.Remove(0, _receiveBuffer.Length - MaxReceiveBufferSize);
        }
        // Each turn of the loop takes the first complete frame off the front of _receiveBuffer,
        // together with any text before its start mark. The loop stops when no complete frame is
        // left, and a partial frame stays for the next event.
        while (true)
        {
            string bufferText = _receiveBuffer.ToString();

            // Look for a message starting with '\x02' and ending with '\x04'
            var startIndex = bufferText.IndexOf('\x02');
            if (startIndex < 0) break;

            var endIndex = bufferText.IndexOf('\x04', startIndex + 1);
            if (endIndex < 0) break;

            int messageLength = endIndex - startIndex - 1;
            if (messageLength <= 0)
            {
                // Malformed message; skip past this delimiter
                _receiveBuffer.Remove(0, endIndex + 1);
                continue;
            }

            var message = bufferText.Substring(startIndex + 1, messageLength);

            // Remove the full message (0x02 ... 0x04) from the buffer
            _receiveBuffer.Remove(0, endIndex + 1);

            // Split message on '\x1e'
            var cleanResponse = CleanResponse(message);
            // CleanResponse first strips spaces, '?', 0x03 and 0x04. Empty fields are dropped, the
            // first two fields are A and B, and any further fields are ignored.
            var parts = cleanResponse.Split(new[] { '\x1e' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) 
                continue;
            
            var aData = parts[0];
            var bData = parts[1];
            // The native values are stored before the zero check, so a frame that is then skipped
            // still updates them.
            _readingANative = ConvertToInteger(aData);
            _readingBNative = ConvertToInteger(bData);
            // ConvertToDouble gives 0 for empty or non-numeric text, and a field that reads
            // exactly 0 is treated the same way by the check below: the frame is skipped.
            double aValue = ConvertToDouble(aData);
            double bValue = ConvertToDouble(bData);
            // Guard against non-numeric or empty data
            if (aValue == 0 || bValue == 0)
                continue;

            // Convert raw data into final reading values
            string formattedA = ConvertAndFormatFromDigiNative(aData);
            string formattedB = ConvertAndFormatFromDigiNative(bData);

            // Convert back to double if needed
            double finalReadingA = ParseFormattedReading(formattedA);
            // Parsing the display text back means the window holds values with the same rounding
            // the label shows. In mm, a value shown as +1.23 enters the window as 1.23.
            double finalReadingB = ParseFormattedReading(formattedB);

            // Add to buffer for processing
            buffer.Add((finalReadingA, finalReadingB));
            // Dropping the oldest entry keeps the window at 20 readings, so once it is full the
            // stability checks always see the latest 20 frames.
            if (buffer.Count > BufferSize)
            {
                buffer.RemoveAt(0);
            }

            // Only update UI occasionally
            if (SurveyStatus.GetCurrentMode() != SurveyStatus.SurveyStatusMode.Testing180Pass &&
                SurveyStatus.GetCurrentMode() != SurveyStatus.SurveyStatusMode.End180Pass &&
                SurveyStatus.GetCurrentMode() != SurveyStatus.SurveyStatusMode.End0Pass &&
                SurveyStatus.GetCurrentMode() != SurveyStatus.SurveyStatusMode.Done)
            {
                // Label updates are skipped in Testing180Pass, End0Pass, End180Pass and Done, and
                // throttled to one per _uiIntervalMs. They are posted to the main thread because
                // the handler may run on another thread.
                if ((DateTime.UtcNow - _lastUiUpdate).TotalMilliseconds >= _uiIntervalMs)
                {
                    _lastUiUpdate = DateTime.UtcNow;

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ReadingA = formattedA;
                        ReadingB = formattedB;
                        if (_is180Pass)
                        {
                            // The checksum pairs the stored 0 pass native value at this depth,
                            // converted to the current unit, with the live 180 reading. For
                            // example, a stored 1.20 and a live -1.15 in mm give +0.05.
                            var key = QuantizeDepth(_depth);
                            if (_dataSet.TryGetValue(key, out var savedData))
                            {
                                double finalValueA = ConvertAndFormatFromDigiNative(savedData._a0NativeData) + finalReadingA;
                                ChecksumA = FormatChecksum(finalValueA);
                                double finalValueB = ConvertAndFormatFromDigiNative(savedData._b0NativeData) + finalReadingB;
                                ChecksumB = FormatChecksum(finalValueB);
                            }
                        }
                    });
                }
            }

            // A save earlier in this loop sets lockout. Returning here leaves any further frames
            // in _receiveBuffer and keeps this event from running the state machine again.
            if (lockout)
            {
                return;
            }
            switch (SurveyStatus.GetCurrentMode())
            {
                // First frame of the 0 pass: the button shows start_0_pass disabled and the mode
                // moves to Wait0. On a fresh survey, DecrementDepth followed by IncrementDepth is
                // posted, which leaves _depth where it was but refreshes the depth labels and
                // ProgressA.
                case SurveyStatus.SurveyStatusMode.Testing0Pass:
                    _is180Pass = false;
                    SetButtonDetails(AppResources.start_0_pass, Colors.DarkOrange.ToRgbaHex(), false);
                    if (_recordCount == 0 && _isFirstTime)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            DecrementDepth();
                            Task.Delay(30);
                            IncrementDepth();
                        });
                        Task.Delay(3000);
                        _isFirstTime = false;
                    }

                    // _passedCount 1 marks the 0 pass in bookmarks.
                    _passedCount = 1;
                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                    break;
                case SurveyStatus.SurveyStatusMode.Wait0:
                    // If values are stable (low variation), show ready message
                    if (IsStable(buffer))
                    {
                        // A stable window shorter than BufferSize keeps waiting. A full one stores
                        // its average in lastStableReading, starts the pull timer and moves to
                        // Pull0, with the button reading tap at StepperMinValue and pull
                        // everywhere else.
                        if (buffer.Count < BufferSize)
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                            });
                        }
                        else
                        {
                            lastStableReading = Average(buffer);
                            _wasStable = true;
                            _pullPromptTime0 = DateTime.UtcNow;
                            _awaitingMotionAfterPull0 = true;
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Pull0);
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                if (_depth == StepperMinValue)
                                {
                                    SetButtonDetails(AppResources.tap, Colors.GreenYellow.ToRgbaHex(), true);
                                }
                                else
                                {
                                    SetButtonDetails(AppResources.pull, Colors.GreenYellow.ToRgbaHex(), true);
                                }
                            });
                        }
                        
                    }
                    else if (IsMotion(buffer))
                    {
                        // Motion while the pull prompt is still pending counts as the pull and
                        // saves at once. Otherwise the button keeps reading wait.
                        if (_awaitingMotionAfterPull0)
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save0Pass);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                            });
                        }
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                        });
                    }
                    break;

                // Two motion windows since the last stable one move to Save0Pass. A stable window
                // resets the count and restarts the timer, and more than 3 seconds with neither
                // state returns to Wait0 without saving. For example, motion, stable, motion,
                // motion saves on the last frame, because the stable window set the count back to
                // 0.
                case SurveyStatus.SurveyStatusMode.Pull0:
                    if (IsMotion(buffer))
                    {
                        _motionStableCount++;
                        if (_motionStableCount>1)
                        {
                            _motionStableCount= 0;
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save0Pass);
                        }
                    }
                    else if(IsStable(buffer))
                    {   
                        _motionStableCount = 0;
                        _pullPromptTime0 = DateTime.UtcNow;  
                    }
                    else if (DateTime.UtcNow - _pullPromptTime0 > TimeSpan.FromSeconds(3))
                    {
                        _awaitingMotionAfterPull0 = false;
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                        });
                        _motionStableCount = 0;
                    }
                    break;
                // Stores the 0 pass reading for the current depth. After a wait press it stores
                // this frame's reading and native values; otherwise it stores lastStableReading.
                // Each stored reading is counted, published to Readings and bookmarked.
                case SurveyStatus.SurveyStatusMode.Save0Pass:
                    _awaitingMotionAfterPull0 = false;
                    if (_isSaving)
                    {
                        return;
                    }
                    _wasStable = false;
                    var key0 = QuantizeDepth(_depth);
                    if (_dataSet.TryGetValue(key0, out var surveyData0))
                    {
                        _isSaving = true;
                        _isPulled = false;
                        if (_buttonTapped)
                        {
                            PlaySound();
                            surveyData0._a0Data = finalReadingA;
                            surveyData0._b0Data = finalReadingB;
                            surveyData0._a0NativeData = _readingANative;
                            surveyData0._b0NativeData = _readingBNative;
                            _buttonTapped=false;
                            Readings.SetCurrentSavedData(surveyData0._a0Data,surveyData0._b0Data);
                            Readings.SetCurrentSavedRawData(surveyData0._a0NativeData,surveyData0._b0NativeData);
                            _recordCount++;
                            BookmarkData();
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.saved, Colors.DarkGreen.ToRgbaHex(), false);
                                ReadingA = finalReadingA.ToString("F2");
                                ReadingB = finalReadingB.ToString("F2");
                            });
                        }
                        else if (lastStableReading != null)
                        {
                            PlaySound();
                            surveyData0._a0Data = lastStableReading.Value.A;
                            surveyData0._b0Data = lastStableReading.Value.B;
                            // The stable average has no native counterpart, so its native values
                            // are worked back from the display values at 2 decimals.
                            surveyData0._a0NativeData = (int)ConvertAndFormatToDigiNative(surveyData0._a0Data, 2);
                            surveyData0._b0NativeData = (int)ConvertAndFormatToDigiNative(surveyData0._b0Data, 2);
                            Readings.SetCurrentSavedData(surveyData0._a0Data,surveyData0._b0Data);
                            Readings.SetCurrentSavedRawData(surveyData0._a0NativeData,surveyData0._b0NativeData);
                            _recordCount++;
                            BookmarkData();
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.saved, Colors.DarkGreen.ToRgbaHex(), false);
                                ReadingA = lastStableReading.Value.A.ToString("F2");
                                ReadingB = lastStableReading.Value.B.ToString("F2");
                            });
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.error, Colors.Red.ToRgbaHex(), false);
                                ReadingA = AppResources.Unstable_Sensor;
                                ReadingB = AppResources.Unstable_Sensor;
                            });
                            // With no stable average, nothing is stored and the pass returns to
                            // waiting at the same depth: the lockout and the depth step are
                            // skipped.
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                            _isSaving = false;
                            continue;
                        }

                        
                        // Pauses polling and frame handling for _pullLockout milliseconds. A
                        // background task clears the flag afterwards, while the depth choice below
                        // still runs for this frame.
                        lockout = true;
                        Task.Run(async () =>
                        {
                            await Task.Delay(_pullLockout);
                            lockout = false;
                        });
                        _isSaving = false;
                        // Corrected mode stops after this one reading: the mode becomes
                        // CorrectedMode and polling stops. The update is written by the
                        // CorrectedMode case on the first frame after the next button press
                        // restarts polling.
                        if (_showCorrectedMode)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ReadingA = ReadingB = string.Empty;
                                ChecksumA = ChecksumB = string.Empty;
                                LastRecordedDepth = string.Empty;
                                ActiveDepth = _depth.ToString();
                                SetButtonDetails(AppResources.end_corrected_mode, Colors.Orange.ToRgbaHex(), true);
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.CorrectedMode);
                            });
                            _receiveBuffer.Clear();
                            StopStreaming();
                            buffer.Clear();	
                            return;
                        }
                        else{
                        // Below the top, the depth moves up one interval on the main thread and
                        // waiting starts again. At the top, the pass ends and polling stops, and
                        // End0Pass waits for the next button press, whose first frame sets up the
                        // 180 pass.
                        if (_depth > _topDepth)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DecrementDepth();
                            });
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ReadingA = ReadingB = string.Empty;
                                ChecksumA = ChecksumB = string.Empty;
                                LastRecordedDepth = string.Empty;
                                ActiveDepth = _inclinometerModel.TopDepth.ToString();
                                SetButtonDetails(AppResources.end_0_pass, Colors.Orange.ToRgbaHex(), true);
                                DecrementDepth();
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.End0Pass);
                            });
                            _receiveBuffer.Clear();
                            StopStreaming();
                            return;
                        }
                        }
                        break;

                    }
                    else
                    {
                        // A depth that QuantizeDepth cannot match in _dataSet is reported, nothing
                        // is saved, and waiting resumes at the same depth.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SetButtonDetails(AppResources.error, Colors.Red.ToRgbaHex(), false);
                            ReadingA = AppResources.Invalid_depth;
                            ReadingB = AppResources.Invalid_depth;
                        });
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                        continue;
                    }
                // Sets up the 180 pass. The counts reset, the depth, stepper and labels go back to
                // the bottom, and the mode becomes Testing180Pass. Polling is stopped again, so
                // pressing start_180_pass restarts it.
                case SurveyStatus.SurveyStatusMode.End0Pass:
                    StopStreaming();
                    _receiveBuffer.Clear();
                    PassCount = "180";
                    _is180Pass = true;
                    _passedCount = 2;
                    _recordCount = 0;
                    _isFirstTime = true;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _depth = StepperValue= StepperMaxValue=_inclinometerModel.BottomDepth;
                        ReadingA = ReadingB = string.Empty;
                        ChecksumA = ChecksumB = string.Empty;
                        LastRecordedDepth = string.Empty;
                        LastRecordedDepth=ActiveDepth = _inclinometerModel.BottomDepth.ToString();
                        StepperInterval = _inclinometerModel.Interval;
                        SetButtonDetails(AppResources.start_180_pass, Colors.Orange.ToRgbaHex(), true);
                    });
                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Testing180Pass);

                    return;
                // On the first frame, a background task switches to Wait180 after 3 seconds.
                // Frames before then do nothing, and the reading labels are not updated in this
                // mode.
                case SurveyStatus.SurveyStatusMode.Testing180Pass:
                    if (_recordCount == 0 && _isFirstTime)
                    {
                        Task.Run(async () =>
                        {
                            await Task.Delay(3000);
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                        });
                        _isFirstTime = false;
                    }

                    break;
                // Works like Wait0 for the 180 pass and leads to Pull180.
                case SurveyStatus.SurveyStatusMode.Wait180:
                    if (IsStable(buffer))
                    {
                        if (buffer.Count < BufferSize)
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                            });
                        }
                        else
                        {
                            lastStableReading = Average(buffer);
                            _wasStable = true;
                            _pullPromptTime180 = DateTime.UtcNow;
                            _awaitingMotionAfterPull180 = true;
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Pull180);
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                if (_depth == StepperMinValue)
                                {
                                    SetButtonDetails(AppResources.tap, Colors.GreenYellow.ToRgbaHex(), true);
                                }
                                else
                                {
                                    SetButtonDetails(AppResources.pull, Colors.GreenYellow.ToRgbaHex(), true);
                                }
                            });
                        }
                        
                    }
                    else if (IsMotion(buffer))
                    {
                        if (_awaitingMotionAfterPull180)
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save180Pass);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                            });
                        }
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                        });
                    }
                    break;

                // Works like Pull0, but the no-motion limit is 2 seconds and the wait button turns
                // orange-red on timeout.
                case SurveyStatus.SurveyStatusMode.Pull180:
                    if (IsMotion(buffer))
                    {
                        _motionStableCount++;
                        if (_motionStableCount>1)
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Save180Pass);
                            _motionStableCount = 0;
                        }
                    }
                    else if (IsStable(buffer))
                    {
                        _motionStableCount = 0;
                        _pullPromptTime180 = DateTime.UtcNow;
                    }
                    else if (DateTime.UtcNow - _pullPromptTime180 > TimeSpan.FromSeconds(2))
                    {
                        _awaitingMotionAfterPull180 = false;
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SetButtonDetails(AppResources.wait, Colors.OrangeRed.ToRgbaHex(), true);
                        });
                        _motionStableCount = 0;
                    }
                    break;

                // Stores the 180 pass reading into the 180 fields, as Save0Pass does for the 0
                // fields. The sound plays before the branch, and a live reading is shown with 3
                // decimals while the stable average is shown with 2.
                case SurveyStatus.SurveyStatusMode.Save180Pass:
                    _awaitingMotionAfterPull180 = false;
                    if (_isSaving)
                    {
                        return;
                    }
                    _wasStable = false;
                    var key = QuantizeDepth(_depth);
                    if (_dataSet.TryGetValue(key, out var surveyData))
                    {
                        _isSaving = true;
                        PlaySound();
                        _isPulled = false;
                        if (_buttonTapped)
                        {
                            surveyData._a180Data = finalReadingA;
                            surveyData._b180Data = finalReadingB;
                            surveyData._a180NativeData = _readingANative;
                            surveyData._b180NativeData = _readingBNative;
                            _buttonTapped=false;
                            Readings.SetCurrentSavedData(surveyData._a180Data,surveyData._b180Data);
                            Readings.SetCurrentSavedRawData(surveyData._a180NativeData,surveyData._b180NativeData);
                            _recordCount++;
                            BookmarkData();
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.saved, Colors.DarkGreen.ToRgbaHex(), false);
                                ReadingA = finalReadingA.ToString("F3");
                                ReadingB = finalReadingB.ToString("F3");
                            });
                        }
                        else if (lastStableReading != null)
                        {
                            surveyData._a180Data = lastStableReading.Value.A;
                            surveyData._b180Data = lastStableReading.Value.B;
                            surveyData._a180NativeData = (int)ConvertAndFormatToDigiNative(surveyData._a180Data, 2);
                            surveyData._b180NativeData = (int)ConvertAndFormatToDigiNative(surveyData._b180Data, 2);
                            Readings.SetCurrentSavedData(surveyData._a180Data,surveyData._b180Data);
                            Readings.SetCurrentSavedRawData(surveyData._a180NativeData,surveyData._b180NativeData);
                            _recordCount++;
                            BookmarkData();
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.saved, Colors.DarkGreen.ToRgbaHex(), false);
                                ReadingA = lastStableReading.Value.A.ToString("F2");
                                ReadingB = lastStableReading.Value.B.ToString("F2");
                            });
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.error, Colors.Red.ToRgbaHex(), false);
                                ReadingA = AppResources.Unstable_Sensor;
                                ReadingB = AppResources.Unstable_Sensor;
                            });
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                            // Nothing is stored: the lockout and the depth step are skipped and
                            // the next frame is read at the same depth.
                            _isSaving = false;
                            continue;
                        }
                        
                        // Same lockout as in the 0 pass. After it, corrected mode stops, a depth
                        // below the top steps up, and the top ends the pass through End180Pass.
                        lockout = true;
                        Task.Run(async () =>
                        {
                            await Task.Delay(_pullLockout);
                            lockout = false;
                        });
                        _isSaving = false;
                        if (_showCorrectedMode)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ReadingA = ReadingB = string.Empty;
                                ChecksumA = ChecksumB = string.Empty;
                                LastRecordedDepth = string.Empty;
                                ActiveDepth = _depth.ToString();
                                SetButtonDetails(AppResources.end_corrected_mode, Colors.Orange.ToRgbaHex(), true);
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.CorrectedMode);
                            });
                            _receiveBuffer.Clear();
                            StopStreaming();
                            return;
                        }
                        else if (_depth > _topDepth)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DecrementDepth();
                            });
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ReadingA = ReadingB = string.Empty;
                                ChecksumA = ChecksumB = string.Empty;
                                LastRecordedDepth = string.Empty;
                                ActiveDepth = _inclinometerModel.TopDepth.ToString();
                                SetButtonDetails(AppResources.end_180_pass, Colors.Orange.ToRgbaHex(), true);
                                DecrementDepth();
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.End180Pass);
                            });
                            _receiveBuffer.Clear();
                            StopStreaming();
                            return;
                        }
                        break;
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SetButtonDetails(AppResources.error, Colors.Red.ToRgbaHex(), false);
                            ReadingA = AppResources.Invalid_depth;
                            ReadingB = AppResources.Invalid_depth;
                        });
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                    }
                    break;
                // Final step. SaveData writes the survey file and removes its bookmark, the survey
                // is marked complete, the mode becomes Done, and polling stops.
                case SurveyStatus.SurveyStatusMode.End180Pass:
                    SaveData();
                    _isSurveyCompleted = true;
                    _recordCount = 0;
                    _passedCount = 0;
                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Done);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SetButtonDetails(AppResources.done, Colors.Orange.ToRgbaHex(), true);
                    });
                    StopStreaming();
                    buffer.Clear();	
                    break;
                // While depth editing is open, the state machine waits. After ok, a depth above
                // the top ends the current pass; otherwise waiting resumes at the chosen depth in
                // the current pass.
                case SurveyStatus.SurveyStatusMode.StepperEnabled:
                    if (DepthChangedCompleted)
                    {
                        DepthChangedCompleted = false;
                        if (_depth < _topDepth)
                        {
                            if (_is180Pass)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    ReadingA = ReadingB = string.Empty;
                                    ChecksumA = ChecksumB = string.Empty;
                                    LastRecordedDepth = string.Empty;
                                    ActiveDepth = _inclinometerModel.TopDepth.ToString();
                                    SetButtonDetails(AppResources.end_180_pass, Colors.Orange.ToRgbaHex(), true);
                                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.End180Pass);
                                });
                            }
                            else
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    ReadingA = ReadingB = string.Empty;
                                    ChecksumA = ChecksumB = string.Empty;
                                    LastRecordedDepth = string.Empty;
                                    ActiveDepth = _inclinometerModel.TopDepth.ToString();
                                    SetButtonDetails(AppResources.end_0_pass, Colors.Orange.ToRgbaHex(), true);
                                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.End0Pass);
                                });
                            }
                        }
                        else if (_is180Pass)
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                        }
                        else
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                        }
                    }
                    break;
                    // Writes the corrected dataset through UpdateData, marks the survey complete
                    // and stops polling. The next press opens the plot page.
                    case SurveyStatus.SurveyStatusMode.CorrectedMode:
                    UpdateData();
                    Task.Run(async () =>
                    {
                        await Task.Delay(3000);
                        lockout = false;
                    });
                    _isSurveyCompleted = true;
                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Done);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ReadingA = ReadingB = string.Empty;
                        ChecksumA = ChecksumB = string.Empty;
                        LastRecordedDepth = string.Empty;
                        SetButtonDetails(AppResources.done, Colors.Orange.ToRgbaHex(), true);
                    });
                    StopStreaming();
                    buffer.Clear();	
                    break;
            }
            // Completing the poll signal lets the loop send the next request after
            // _sendIntervalMs. Frames skipped with continue, or left through return, do not
            // complete it, and the loop then waits out its own timeout.
            _dataReceivedTcs?.TrySetResult(true);
        }
    }

    /// <summary>
    /// A window counts as motion when either axis has a standard deviation above _motionThreshold.
    /// Both values are also kept in stddeviationX and stddeviationY. A window between the two
    /// thresholds is neither stable nor moving, and the Wait and Pull cases treat it that way.
    /// </summary>
    private bool IsMotion(List<(double A, double B)> buffer)
    {
        stddeviationX = StdDev(buffer.Select(b => b.A));
        stddeviationY = StdDev(buffer.Select(b => b.B));
        return StdDev(buffer.Select(b => b.A)) > _motionThreshold || StdDev(buffer.Select(b => b.B)) > _motionThreshold;
    }
    
    /// <summary>
    /// Last standard deviations of the A and B axes, written by IsMotion and IsStable.
    /// </summary>
    double stddeviationX;
    double stddeviationY;
    /// <summary>
    /// Stable means both axes are below _stabilityThreshold. A window of one reading has deviation
    /// 0 and so counts as stable, which is why the Wait cases also check that the window is full.
    /// The handlers add the current frame first, so the window is never empty here.
    /// </summary>
    private bool IsStable(List<(double A, double B)> buffer)
    {
        stddeviationX = StdDev(buffer.Select(b => b.A));
        stddeviationY = StdDev(buffer.Select(b => b.B));
        return (StdDev(buffer.Select(b=>b.A)) < _stabilityThreshold && StdDev(buffer.Select(b=>b.B)) < _stabilityThreshold);
    }
    
    /// <summary>
    /// Population standard deviation, dividing by the count. For 1, 2 and 3 the mean is 2, the
    /// squared deviations 1, 0 and 1 average 0.667, and the result is about 0.816. An empty
    /// sequence throws from Average.
    /// </summary>
    private double StdDev(IEnumerable<double> values)
    {
        var mean = values.Average();
        return Math.Sqrt(values.Average(v => Math.Pow(v - mean, 2)));
    }
    /// <summary>
    /// Mean of each axis over the window. This is the value a stable save stores.
    /// </summary>
    private (double A, double B) Average(List<(double A, double B)> buffer)
    {
        double avgA = buffer.Average(b => b.A);
        double avgB = buffer.Average(b => b.B);
        return (avgA, avgB);
    }
    
    /// <summary>
    /// Ends polling. Cancelling _cts stops the loop at its next check or delay, and cancelling
    /// _readLoopCts lets the next ButtonClickEvent start a new loop. The DataReceived handler stays
    /// attached.
    /// </summary>
    public void StopStreaming()
    {
        if(_cts !=null)
        {
            _cts?.Cancel();
                _cts = null;
        }
        if(_readLoopCts !=null)
            _readLoopCts?.Cancel();
        
        _streamingTask = null;
    }

    #endregion
    #region streaming logic
    
    /// <summary>
    /// Starts the polling loop on a background task and returns at once; nothing starts once the
    /// mode is Done. Each round sends "t", then waits for a handler to complete _dataReceivedTcs or
    /// for _uiIntervalMs to pass, and after a reply it pauses _sendIntervalMs. With both at 10 ms,
    /// a prompt reply is followed by a new request about 10 ms later, and a missing reply leads to
    /// a resend after 10 ms.
    /// </summary>
    private async Task StartStreamingAsync()
    {
        if(SurveyStatus.GetCurrentMode() == SurveyStatus.SurveyStatusMode.Done)
            return;
        _cts = new CancellationTokenSource();
        var token = _cts.Token;

        _streamingTask = Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    // During a lockout nothing is sent, and the loop checks again every
                    // _uiIntervalMs.
                    if (lockout)
                    {
                        await Task.Delay(_uiIntervalMs, token);
                        continue;
                    }

                    // A fresh signal is made for each request. RunContinuationsAsynchronously
                    // keeps the handler's TrySetResult from running the loop's continuation on the
                    // handler's thread.
                    _dataReceivedTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                    if (_bluetoothManager != null)
                        await _bluetoothManager.SendAsync("t");

                    // Wait for either data or fallback delay
                    var delayTask = Task.Delay(_uiIntervalMs, token);
                    var completedTask = await Task.WhenAny(_dataReceivedTcs.Task, delayTask);

                    if (completedTask != delayTask)
                    {
                        // Data received, pace the next request
                        await Task.Delay(_sendIntervalMs, token);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
            }
            finally
            {
                // When the loop ends, by cancellation or by any other exception, the signal is
                // cleared so handlers no longer complete it.
                _dataReceivedTcs = null;
                
            }
        });
    }
    
    #endregion

    #region button navigation event
     /// <summary>
     /// After a 300 ms pause, opens the options popup for the overflow icon or the halting popup
     /// for the pause icon. The halting popup gets the live _dataSet and the counts, and any other
     /// name does nothing.
     /// </summary>
     [RelayCommand]
        public async Task TapGestureRecognizerTapped(string imageName)
        {
            await Task.Delay(300);
            switch (imageName)
            {
                case "ic_action_overflow_dark":
                    await ConstantsHelpers.NavigateToAnotherPageAsync(new OptionPopupPage(_handle,InclinometerName),_handle);
                    break;
                case "pause_dark":
                    await ConstantsHelpers.NavigateToAnotherPageAsync(new HaltingSurveyPopupPage(_handle,_dataSet,_recordCount,InclinometerName,"","",_passedCount),_handle);
                    break;
            }
        }
        #endregion

        #region page appearing event
        /// <summary>
        /// Loads the survey when the page shows. FillInclinometerDetails is async void, so outside
        /// corrected mode this returns before loading finishes, and that method starts polling
        /// itself when it resumes a bookmark.
        /// </summary>
        [RelayCommand]
        public async Task OnSurveyPageAppearing()
        {
            // Corrected mode skips normal loading and starts polling right away. A survey file that
            // does not read back ends it with the error before any polling starts.
            if (_showCorrectedMode)
                {
                    try
                    {
                        await StartCorrectedMode();
                    }
                    catch (Exception ex)
                    {
                        ConstantsHelpers.ShowMessageAlert(ex.Message, AppResources.ok, AppResources.error);
                        ConstantsHelpers.NavigateToAnotherPage(new BasePage(),_handle.Navigation);
                        return;
                    }
                    // Starts polling through ButtonClickEvent with empty text. This attaches the
                    // handler without changing the Wait mode that StartCorrectedMode set.
                    ButtonClicked();
                }
                else
                    FillInclinometerDetails(_isBookmark);
        }

        /// <summary>
        /// Detaches whichever handler matches the current IsTap setting.
        /// </summary>
        [RelayCommand]
        public void OnSurveyPageDisappearing()
        {
            if (_surveyPopupModel.IsTap)
            {
                if (_bluetoothManager != null)
                    _bluetoothManager.DataReceived -= StartTapSurvey;
            }
            else
            {
                if (_bluetoothManager != null)
                    _bluetoothManager.DataReceived -= StartHandsfreeSurvey;
            }
        }

        #endregion
    
    /// <summary>
    /// Loads the settings, lays out the stepper from the top to the bottom depth, builds _dataSet
    /// and loads the thresholds, then either starts a new survey or resumes from a bookmark. A
    /// resumed survey attaches its handler, sets the mode and labels for its pass, and starts
    /// polling. A new survey only shows start_0_pass and waits for the press. Any exception is
    /// reported and the survey is left.
    /// </summary>
    private async void FillInclinometerDetails(bool showBookmark)
        {
            try
            {
                await GetSurveyParamatersAsync();
                await Task.Delay(500);
                // GetSurveyParamatersAsync swallows its errors, so a missing inclinometer record
                // shows up here as null.
                if (_inclinometerModel == null)
                {
                    ConstantsHelpers.ShowMessageAlert(AppResources.error);
                    ConstantsHelpers.NavigateToAnotherPage(new InclinometerListPage(false),_handle.Navigation);
                    return;
                }
                // A new survey starts at the bottom depth and steps up toward the top.
                StepperMinValue=_topDepth = _inclinometerModel.TopDepth;
                _depth = StepperMaxValue = StepperValue = _inclinometerModel.BottomDepth;
                LastRecordedDepth=ActiveDepth = _inclinometerModel.BottomDepth.ToString();
                Unit = _inclinometerModel.DisplayUnit;
                StepperInterval = _inclinometerModel.Interval;
                InitialiseStepper();
                GetDisplayUnit();
                _motionThreshold = await _surveyControlDB.GetMotion(1);
                _stabilityThreshold = await _surveyControlDB.GetStability(1);
                // Thresholds are stored in mm, so other units are divided by 25.4 mm per inch. For
                // example, a 0.3 threshold becomes about 0.0118.
                if (Unit != AppResources.mm)
                {
                    _motionThreshold /= 25.4;
                    _stabilityThreshold /= 25.4;
                }
                await Task.Delay(200);
                // GetBookmarkDetails is async void and is not awaited, and the fixed pause comes
                // before _bookmarkedData is checked. A null result, or a file of at most one line,
                // starts a new survey.
                if (showBookmark)
                {
                    GetBookmarkDetails();
                    await Task.Delay(500);

                    if (_bookmarkedData == null)
                    {
                        InitialiseSurveyMode();
                        return;
                    }
                    if (_bookmarkedData.Length <= 1)
                    {
                        InitialiseSurveyMode();
                        return;
                    }
                    // The header fields at index 2 and 3 hold the pass count and the record count.
                    // A pass count above 1 means the 0 pass was finished.
                    var headerLine = _bookmarkedData[1];
                    var headerParts = headerLine.Split(',');
                    _passedCount = int.Parse(headerParts[2]);
                    _recordCount = int.Parse(headerParts[3]);
                    _is180Pass = _passedCount > 1;
                    // Each row holds a depth and the A0, A180, B0 and B180 native readings, and an
                    // empty field counts as 0. The display values come from converting the native
                    // values to the current unit, and the native values are stored as integers.
                    for (int i = 2; i < _bookmarkedData.Length; i++)
                    {
                        var parts = _bookmarkedData[i].Split(',');
                        if (parts.Length >= 5)
                        {
                            var depth = ConvertToDouble(parts[0]);
                            // The indexer throws if a bookmarked depth is missing from the dataset
                            // built by InitialiseStepper. The outer catch then reports it and
                            // leaves the survey.
                            _dataSet[depth]._a0Data = ConvertToDouble(ConvertAndFormatFromDigiNative(parts[1]= parts[1]==string.Empty?"0":parts[1]));
                            _dataSet[depth]._a180Data = ConvertToDouble(ConvertAndFormatFromDigiNative(parts[2] = parts[2]==string.Empty?"0":parts[2]));
                            _dataSet[depth]._b0Data = ConvertToDouble(ConvertAndFormatFromDigiNative(parts[3] = parts[3]==string.Empty?"0":parts[3]));
                            _dataSet[depth]._b180Data = ConvertToDouble(ConvertAndFormatFromDigiNative(parts[4] = parts[4]==string.Empty?"0":parts[4]));
                            _dataSet[depth]._a0NativeData = Convert.ToInt32(parts[1]= parts[1]==string.Empty?"0":parts[1], CultureInfo.InvariantCulture);
                            _dataSet[depth]._a180NativeData = Convert.ToInt32(parts[2] = parts[2]==string.Empty?"0":parts[2], CultureInfo.InvariantCulture);
                            _dataSet[depth]._b0NativeData = Convert.ToInt32(parts[3] = parts[3]==string.Empty?"0":parts[3], CultureInfo.InvariantCulture);
                            _dataSet[depth]._b180NativeData = Convert.ToInt32(parts[4] = parts[4]==string.Empty?"0":parts[4], CultureInfo.InvariantCulture);
                        }
                    }

                    // Finds the next depth from the record count, counting from the top in the
                    // order InitialiseStepper added the keys. The pass runs from the bottom, so
                    // with keys 1 to 5 and 2 records saved the index is 5 - 2 - 1 = 2, which is
                    // depth 3. A count at or above the number of depths gives the top.
                    var index = 0;
                    if (_recordCount < _dataSet.Count)
                    {
                        index = _dataSet.Count - _recordCount- 1;
                    }
                    else
                    {
                        index = 0;
                    }

                    index = index < 0 ? 0 : index;
                    var depthToShow = _dataSet.ElementAt(index).Key;
                    _depth = depthToShow;
                    StepperValue = depthToShow;
                    ActiveDepth = _depth.ToString();
                    LastRecordedDepth = string.Empty;
                    // The handler is attached only when the device is connected; otherwise the
                    // survey is left. Tap mode shows wait enabled and handsfree shows pull
                    // disabled. Both resume in the Wait mode of their pass, with progress worked
                    // out from the depth.
                    if (_surveyPopupModel.IsTap)
                    {
                        if(_bluetoothManager != null)
                        {
                            if(_bluetoothManager.IsConnected)
                            { 
                                _bluetoothManager.DataReceived -= StartTapSurvey;
                                _bluetoothManager.DataReceived += StartTapSurvey;
                            }
                            else
                            {
                                ConstantsHelpers.ShowMessageAlert(AppResources.Device_Not_Connected);
                                ConstantsHelpers.NavigateToAnotherPage(new BasePage(),_handle.Navigation);
                                return;
                            }
                        }
                        else
                        {
                            ConstantsHelpers.ShowMessageAlert(AppResources.Bluetooth_not_initialised);
                            ConstantsHelpers.NavigateToAnotherPage(new BasePage(),_handle.Navigation);
                            return;
                        }
                        SetButtonDetails(AppResources.wait, Colors.GreenYellow.ToRgbaHex(), true);
                        if(_passedCount>1)
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                            PassCount = "180";
                            ProgressA = 1d;
                            ProgressB = (1d - _depth / (StepperMaxValue));
                            _is180Pass = true;
                        }
                        else
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                            PassCount = "0";
                            ProgressA = (1d - _depth / (StepperMaxValue));
                            ProgressB = 0d;
                            _is180Pass = false;
                        } 
                    }
                    else
                    {
                        if(_bluetoothManager != null)
                        {
                            if(_bluetoothManager.IsConnected)
                            { 
                                _bluetoothManager.DataReceived -= StartHandsfreeSurvey;
                                _bluetoothManager.DataReceived += StartHandsfreeSurvey;
                            }
                            else
                            {
                                ConstantsHelpers.ShowMessageAlert(AppResources.Device_Not_Connected);
                                ConstantsHelpers.NavigateToAnotherPage(new BasePage(),_handle.Navigation);
                                return;
                            }
                        }
                        else
                        {
                            ConstantsHelpers.ShowMessageAlert(AppResources.Bluetooth_not_initialised);
                            ConstantsHelpers.NavigateToAnotherPage(new BasePage(),_handle.Navigation);
                            return;
                        }
                        SetButtonDetails(AppResources.pull, Colors.GreenYellow.ToRgbaHex(), false);
                        if(_passedCount>1)
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                            PassCount = "180";
                            ProgressA = 1d;
                            ProgressB = (1d - _depth / (StepperMaxValue));
                            _is180Pass = true;
                        }
                        else
                        {
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                            PassCount = "0";
                            ProgressA = (1d - _depth / (StepperMaxValue));
                            ProgressB = 0d;
                            _is180Pass = false;
                        }
                    }
                    
                    if (_isSurveyCompleted)
                    {
                        InitialiseSurveyMode();
                        return;
                    }

                    // Starts polling for the resumed pass.
                    ButtonClicked();
                }
                else
                    InitialiseSurveyMode();
            }
            catch (Exception ex)
            {
                // A bookmark that does not load (a bad line, a depth the survey lacks) is reported
                // and the survey left, as a missing inclinometer record is.
                ConstantsHelpers.ShowMessageAlert(AppResources.error);
                ConstantsHelpers.NavigateToAnotherPage(new InclinometerListPage(false),_handle.Navigation);
            }

        }

        /// <summary>
        /// DataReceived handler for tap surveys. Framing, the window and the labels work as in
        /// StartHandsfreeSurvey. The state machine differs: a full stable window only enables the
        /// tap button, and a reading is saved only when ButtonClickEvent sets a Save mode. Tap0Pass
        /// and Tap180Pass fall back to waiting when the window stops being stable, and the lockout
        /// after a save lasts _tapLockout milliseconds.
        /// </summary>
        private void StartTapSurvey(object? sender, byte[] data)
        {
           
            if(_surveyPopupModel ==null)
                return;
            if (lockout)
            {
                return;
            }
            var incoming = Encoding.ASCII.GetString(data);
            // Here the limit is applied before the new text is appended, so the buffer can exceed
            // MaxReceiveBufferSize by one chunk until the next event.
            if (_receiveBuffer.Length > MaxReceiveBufferSize)
            {
                // Keep only the most recent bytes up to the max size
                _receiveBuffer.Remove(0, _receiveBuffer.Length - MaxReceiveBufferSize);
            }
            _receiveBuffer.Append(incoming);
            while (true)
            {
                string bufferText = _receiveBuffer.ToString();

                // Look for a message starting with '\x02' and ending with '\x04'
                var startIndex = bufferText.IndexOf('\x02');
                if (startIndex < 0) break;

                var endIndex = bufferText.IndexOf('\x04', startIndex + 1);
                if (endIndex < 0) break;

                int messageLength = endIndex - startIndex - 1;
                if (messageLength <= 0)
                {
                    // Malformed message; skip past this delimiter
                    _receiveBuffer.Remove(0, endIndex + 1);
                    continue;
                }

                var message = bufferText.Substring(startIndex + 1, messageLength);

                // Remove the full message (0x02 ... 0x04) from the buffer
                _receiveBuffer.Remove(0, endIndex + 1);

                // Split message on '\x1e'
                var cleanResponse = CleanResponse(message);
                var parts = cleanResponse.Split(new[] { '\x1e' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2) 
                    continue;

                var aData = parts[0];
                var bData = parts[1];
                _readingANative = ConvertToInteger(aData);
                _readingBNative = ConvertToInteger(bData);
                double aValue = ConvertToDouble(aData);
                double bValue = ConvertToDouble(bData);
                // Guard against non-numeric or empty data
                if (aValue == 0 || bValue == 0)
                    continue;

                // Convert raw data into final reading values
                string formattedA = ConvertAndFormatFromDigiNative(aData);
                string formattedB = ConvertAndFormatFromDigiNative(bData);

                // Convert back to double if needed
                double finalReadingA = ParseFormattedReading(formattedA);
                double finalReadingB = ParseFormattedReading(formattedB);

                // Add to buffer for processing
                buffer.Add((finalReadingA, finalReadingB));
                if (buffer.Count > BufferSize)
                {
                    buffer.RemoveAt(0);
                }

                // Only update UI occasionally
                if (SurveyStatus.GetCurrentMode() != SurveyStatus.SurveyStatusMode.Testing180Pass &&
                    SurveyStatus.GetCurrentMode() != SurveyStatus.SurveyStatusMode.End180Pass &&
                    SurveyStatus.GetCurrentMode() != SurveyStatus.SurveyStatusMode.End0Pass &&
                    SurveyStatus.GetCurrentMode() != SurveyStatus.SurveyStatusMode.Done)
                {
                    // Throttled label updates and the 180 pass checksum work as in the handsfree
                    // handler.
                    if ((DateTime.UtcNow - _lastUiUpdate).TotalMilliseconds >= _uiIntervalMs)
                    {
                        _lastUiUpdate = DateTime.UtcNow;

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            ReadingA = formattedA;
                            ReadingB = formattedB;
                            if (_is180Pass)
                            {
                                var key = QuantizeDepth(_depth);
                                if (_dataSet.TryGetValue(key, out var savedData))
                                {
                                    double finalValueA = ConvertAndFormatFromDigiNative(savedData._a0NativeData) + finalReadingA;
                                    ChecksumA = FormatChecksum(finalValueA);
                                    double finalValueB = ConvertAndFormatFromDigiNative(savedData._b0NativeData) + finalReadingB;
                                    ChecksumB = FormatChecksum(finalValueB);
                                }
                            }
                        });
                    }
                }

                if (lockout)
                {
                    return;
                }
                switch (SurveyStatus.GetCurrentMode())
                {
                    // First frame of the 0 pass, handled as in the handsfree handler.
                    case SurveyStatus.SurveyStatusMode.Testing0Pass:
                        _is180Pass = false;
                        SetButtonDetails(AppResources.start_0_pass, Colors.DarkOrange.ToRgbaHex(), false);
                        if (_recordCount == 0 && _isFirstTime)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DecrementDepth();
                                Task.Delay(30);
                                IncrementDepth();
                                
                            });
                            Task.Delay(3000);
                            _isFirstTime = false;
                        }

                        _passedCount = 1;
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                        break;
                    // A full stable window stores its average, enables tap and moves to Tap0Pass;
                    // anything else keeps the wait button. Motion plays no part in tap mode.
                    case SurveyStatus.SurveyStatusMode.Wait0:
                        // If values are stable (low variation), show ready message
                        if (IsStable(buffer))
                        {
                            if (buffer.Count < BufferSize)
                            {
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                                });
                            }
                            else
                            {
                                lastStableReading = Average(buffer);
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    SetButtonDetails(AppResources.tap, Colors.GreenYellow.ToRgbaHex(), true);
                                });
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Tap0Pass);
                            }
                            
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                            });
                        }
                        break;
                    // If the window stops being stable before the press, the tap prompt is
                    // withdrawn and waiting starts again.
                    case SurveyStatus.SurveyStatusMode.Tap0Pass:
                        if (!IsStable(buffer))
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                            });
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                        }
                        break;
                    // After a tap press it stores lastStableReading, with native values worked
                    // back at 2 decimals. After a wait press it stores this frame's reading and
                    // native values. Both paths count the record, publish it to Readings and
                    // bookmark it.
                    case SurveyStatus.SurveyStatusMode.Save0Pass:
                        if (_isSaving)
                        {
                            return;
                        }
                        _wasStable = false;
                        var key0 = QuantizeDepth(_depth);
                        if (_dataSet.TryGetValue(key0, out var surveyData0))
                        {
                            _isSaving = true;
                            PlaySound();
                            if (_wasTappedWhileStable)
                            {
                                _wasTappedWhileStable = false;
                                if (lastStableReading != null)
                                {
                                    surveyData0._a0Data = lastStableReading.Value.A;
                                    surveyData0._b0Data = lastStableReading.Value.B;
                                    surveyData0._a0NativeData = (int)ConvertAndFormatToDigiNative(surveyData0._a0Data, 2);
                                    surveyData0._b0NativeData = (int)ConvertAndFormatToDigiNative(surveyData0._b0Data, 2);
                                    
                                    Readings.SetCurrentSavedData(surveyData0._a0Data,surveyData0._b0Data);
                                    Readings.SetCurrentSavedRawData(surveyData0._a0NativeData,surveyData0._b0NativeData);
                                    _recordCount++;
                                    BookmarkData();
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        SetButtonDetails(AppResources.saved, Colors.DarkGreen.ToRgbaHex(), false);
                                        ReadingA = lastStableReading.Value.A.ToString("F2");
                                        ReadingB = lastStableReading.Value.B.ToString("F2");
                                    });
                                }
                                else
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        SetButtonDetails(AppResources.error, Colors.Red.ToRgbaHex(), false);
                                        ReadingA = AppResources.Unstable_Sensor;
                                        ReadingB = AppResources.Unstable_Sensor;
                                    });
                                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                                }
                            }
                            else if(_wasTappedWhileUnstable)
                            {
                                _wasTappedWhileUnstable = false;
                                surveyData0._a0Data = finalReadingA;
                                surveyData0._b0Data = finalReadingB;
                                surveyData0._a0NativeData = _readingANative;
                                surveyData0._b0NativeData = _readingBNative;
                                _buttonTapped=false;
                                Readings.SetCurrentSavedData(surveyData0._a0Data,surveyData0._b0Data);
                                Readings.SetCurrentSavedRawData(surveyData0._a0NativeData,surveyData0._b0NativeData);
                                _recordCount++;
                                BookmarkData();
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    SetButtonDetails(AppResources.saved, Colors.DarkGreen.ToRgbaHex(), false);
                                    ReadingA = finalReadingA.ToString("F2");
                                    ReadingB = finalReadingB.ToString("F2");
                                });
                            }

                            // Tap mode uses _tapLockout. After that comes the same choice as in
                            // handsfree: corrected mode stops, a depth below the top steps up, or
                            // the top ends the pass.
                            lockout = true;
                            Task.Run(async () =>
                            {
                                await Task.Delay(_tapLockout);
                                lockout = false;
                            });
                            _isSaving = false;
                            if (_showCorrectedMode)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    ReadingA = ReadingB = string.Empty;
                                    ChecksumA = ChecksumB = string.Empty;
                                    LastRecordedDepth = string.Empty;
                                    ActiveDepth = _depth.ToString();
                                    SetButtonDetails(AppResources.end_corrected_mode, Colors.Orange.ToRgbaHex(), true);
                                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.CorrectedMode);
                                });
                                _receiveBuffer.Clear();
                                StopStreaming();
                                return;
                            }
                            else if (_depth > _topDepth)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    DecrementDepth();
                                });
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                            }
                            else
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    _isFirstTime = true;
                                    ReadingA = ReadingB = string.Empty;
                                    ChecksumA = ChecksumB = string.Empty;
                                    LastRecordedDepth = string.Empty;
                                    ActiveDepth = _inclinometerModel.TopDepth.ToString();
                                    SetButtonDetails(AppResources.end_0_pass, Colors.Orange.ToRgbaHex(), true);
                                    DecrementDepth();
                                });
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.End0Pass);
                                _receiveBuffer.Clear();
                                StopStreaming();

                                return;
                            }

                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.error, Colors.Red.ToRgbaHex(), false);
                                ReadingA = AppResources.Invalid_depth;
                                ReadingB = AppResources.Invalid_depth;
                            });
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                        }
                        break;
                    // Sets up the 180 pass as in handsfree and also resets ProgressB. It clears
                    // _receiveBuffer and stays in the loop, which then ends because no frame is
                    // left.
                    case SurveyStatus.SurveyStatusMode.End0Pass:
                        StopStreaming();
                        PassCount = "180";
                        _is180Pass = true;
                        _passedCount = 2;
                        _recordCount = 0;
                        _isFirstTime = true;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                           _depth = StepperValue=StepperMaxValue=_inclinometerModel.BottomDepth;
                            ReadingA = ReadingB = string.Empty;
                            ChecksumA = ChecksumB = string.Empty;
                            LastRecordedDepth = string.Empty;
                            LastRecordedDepth= ActiveDepth = _inclinometerModel.BottomDepth.ToString();
                            StepperInterval = _inclinometerModel.Interval;
                            ProgressB = 0d;
                            SetButtonDetails(AppResources.start_180_pass, Colors.Orange.ToRgbaHex(), true);
                        });
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Testing180Pass);
                        _receiveBuffer.Clear();
                        break;
                    // Same 3 second switch to Wait180 as in the handsfree handler.
                    case SurveyStatus.SurveyStatusMode.Testing180Pass:
                        if (_recordCount == 0 && _isFirstTime)
                        {
                            Task.Run(async () =>
                            {
                                await Task.Delay(3000);
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                            });
                            _isFirstTime = false;
                        }

                        break;
                    // Works like Wait0 for the 180 pass and leads to Tap180Pass.
                    case SurveyStatus.SurveyStatusMode.Wait180:
                        if (IsStable(buffer))
                        {
                            if (buffer.Count < BufferSize)
                            {
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                                });
                            }
                            else
                            {
                                lastStableReading = Average(buffer);
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    SetButtonDetails(AppResources.tap, Colors.GreenYellow.ToRgbaHex(), true);
                                });
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Tap180Pass);
                            }
                            
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                            });
                        }
                        break;
                    // Same fallback to waiting as Tap0Pass, for the 180 pass.
                    case SurveyStatus.SurveyStatusMode.Tap180Pass:
                        if (!IsStable(buffer))
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.wait, Colors.Yellow.ToRgbaHex(), true);
                            });
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                        }
                        break;
                    // Stores the 180 reading into the 180 fields, in the same way Save0Pass stores
                    // the 0 reading.
                    case SurveyStatus.SurveyStatusMode.Save180Pass:
                        if (_isSaving)
                        {
                            return;
                        }
                        var key = QuantizeDepth(_depth);
                        if (_dataSet.TryGetValue(key, out var surveyData))
                        {
                            _isSaving = true;
                            PlaySound();
                            if (_wasTappedWhileStable)
                            {
                                _wasTappedWhileStable = false;
                                if (lastStableReading != null)
                                {
                                    surveyData._a180Data = lastStableReading.Value.A;
                                    surveyData._b180Data = lastStableReading.Value.B;
                                    surveyData._a180NativeData = (int)ConvertAndFormatToDigiNative(surveyData._a180Data, 2);
                                    surveyData._b180NativeData = (int)ConvertAndFormatToDigiNative(surveyData._b180Data, 2);
                                    _recordCount++;
                                    
                                    Readings.SetCurrentSavedData(surveyData._a180Data,surveyData._b180Data);
                                    Readings.SetCurrentSavedRawData(surveyData._a180NativeData,surveyData._b180NativeData);
                                    BookmarkData();
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        SetButtonDetails(AppResources.saved, Colors.DarkGreen.ToRgbaHex(), false);
                                        ReadingA = lastStableReading.Value.A.ToString("F2");
                                        ReadingB = lastStableReading.Value.B.ToString("F2");
                                    });
                                }
                                else
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        SetButtonDetails(AppResources.error, Colors.Red.ToRgbaHex(), false);
                                        ReadingA = AppResources.Unstable_Sensor;
                                        ReadingB = AppResources.Unstable_Sensor;
                                    });
                                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                                }
                            }
                            else if(_wasTappedWhileUnstable)
                            {
                                _wasTappedWhileUnstable = false;
                                surveyData._a180Data = finalReadingA;
                                surveyData._b180Data = finalReadingB;
                                surveyData._a180NativeData = _readingANative;
                                surveyData._b180NativeData = _readingBNative;
                                _buttonTapped=false;
                                _recordCount++;
                                
                                Readings.SetCurrentSavedData(surveyData._a180Data,surveyData._b180Data);
                                Readings.SetCurrentSavedRawData(surveyData._a180NativeData,surveyData._b180NativeData);
                                BookmarkData();
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    SetButtonDetails(AppResources.saved, Colors.DarkGreen.ToRgbaHex(), false);
                                    ReadingA = finalReadingA.ToString("F2");
                                    ReadingB = finalReadingB.ToString("F2");
                                });
                            }
                            
                            lockout = true;
                            Task.Run(async () =>
                            {
                                await Task.Delay(_tapLockout);
                                lockout = false;
                            });
                            _isSaving = false;
                            if (_showCorrectedMode)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    ReadingA = ReadingB = string.Empty;
                                    ChecksumA = ChecksumB = string.Empty;
                                    LastRecordedDepth = string.Empty;
                                    ActiveDepth = _depth.ToString();
                                    SetButtonDetails(AppResources.end_corrected_mode, Colors.Orange.ToRgbaHex(), true);
                                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.CorrectedMode);
                                });
                                _receiveBuffer.Clear();
                                StopStreaming();
                                return;
                            }
                            else if (_depth > _topDepth)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    DecrementDepth();
                                });
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                            }
                            else
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    ReadingA = ReadingB = string.Empty;
                                    ChecksumA = ChecksumB = string.Empty;
                                    LastRecordedDepth = string.Empty;
                                    ActiveDepth = _inclinometerModel.TopDepth.ToString();
                                    SetButtonDetails(AppResources.end_180_pass, Colors.Orange.ToRgbaHex(), true);
                                    DecrementDepth();
                                    SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.End180Pass);
                                });
                                _receiveBuffer.Clear();
                                StopStreaming();
                                return;
                            }
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetButtonDetails(AppResources.error, Colors.Red.ToRgbaHex(), false);
                                ReadingA = AppResources.Invalid_depth;
                                ReadingB = AppResources.Invalid_depth;
                            });
                            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                        }

                        break;
                    // Saves the survey and finishes, as in the handsfree handler.
                    case SurveyStatus.SurveyStatusMode.End180Pass:
                        SaveData();
                        _isSurveyCompleted = true;
                        _recordCount = 0;
                        _passedCount = 0;
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Done);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SetButtonDetails(AppResources.done, Colors.Orange.ToRgbaHex(), true);
                        });
                        StopStreaming();
                        buffer.Clear();	
                        break;
                    // Same handling of a finished depth edit as in the handsfree handler.
                    case SurveyStatus.SurveyStatusMode.StepperEnabled:
                        if (DepthChangedCompleted)
                        {
                            DepthChangedCompleted = false;
                            if (_depth < _topDepth)
                            {
                                if (_is180Pass)
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        ReadingA = ReadingB = string.Empty;
                                        ChecksumA = ChecksumB = string.Empty;
                                        LastRecordedDepth = string.Empty;
                                        ActiveDepth = _inclinometerModel.TopDepth.ToString();
                                        SetButtonDetails(AppResources.end_180_pass, Colors.Orange.ToRgbaHex(), true);
                                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.End180Pass);
                                    });
                                }
                                else
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        ReadingA = ReadingB = string.Empty;
                                        ChecksumA = ChecksumB = string.Empty;
                                        LastRecordedDepth = string.Empty;
                                        ActiveDepth = _inclinometerModel.TopDepth.ToString();
                                        SetButtonDetails(AppResources.end_0_pass, Colors.Orange.ToRgbaHex(), true);
                                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.End0Pass);
                                    });
                                }
                            }
                            else if (_is180Pass)
                            {
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
                            }
                            else
                            {
                                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
                            }
                        }
                        break;
                    // Same corrected mode write and finish as in the handsfree handler.
                    case SurveyStatus.SurveyStatusMode.CorrectedMode:
                        UpdateData();
                        Task.Run(async () =>
                        {
                            await Task.Delay(3000);
                            lockout = false;
                        });
                        _isSurveyCompleted = true;
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Done);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            ReadingA = ReadingB = string.Empty;
                            ChecksumA = ChecksumB = string.Empty;
                            LastRecordedDepth = string.Empty;
                            SetButtonDetails(AppResources.done, Colors.Orange.ToRgbaHex(), true);
                        });
                        StopStreaming();
                        buffer.Clear();	
                        break;
                    
                }
                // Lets the polling loop send the next request early.
                _dataReceivedTcs?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Moves one interval up the hole. The value goes through a string round trip in the
        /// current culture; parsing that text keeps _depth and StepperValue matching the label
        /// shown.
        /// </summary>
        private void DecrementDepth()
        {
            // The previous depth becomes the last recorded depth before the step. For example,
            // from 10 with interval 0.5 and StepperMaxValue 30, ActiveDepth becomes 9.5 and
            // progress becomes 1 - 9.5 / 30, about 0.683.
            LastRecordedDepth = ActiveDepth;
            ActiveDepth = (_depth - StepperInterval).ToString();
            _depth=double.Parse(ActiveDepth);
            decimal.TryParse(ActiveDepth,out var depth);
            StepperValue=(double)depth;

            _progressCount = (1d - _depth / (StepperMaxValue));
            if (_is180Pass)
            {
                ProgressB = _progressCount;
            }
            else
            {
                ProgressA = _progressCount;
            }
        }

        /// <summary>
        /// Moves one interval down the hole with the same string round trip as DecrementDepth.
        /// LastRecordedDepth changes only when the bottom is reached, where it shows the bottom
        /// depth.
        /// </summary>
        private void IncrementDepth()
        {
            ActiveDepth = (_depth + StepperInterval).ToString();
            _depth=double.Parse(ActiveDepth);
            if (_depth == StepperMaxValue)
            {
                LastRecordedDepth = ActiveDepth;
            }
            decimal.TryParse(ActiveDepth,out var depth);
            StepperValue=(double)depth;
            
            _progressCount = (1d - _depth / (StepperMaxValue));
            if (_is180Pass)
            {
                ProgressB = _progressCount;
            }
            else
            {
                ProgressA = _progressCount;
            }
        }

        /// <summary>
        /// Writes the whole dataset, with the current pass and record counts, as this
        /// inclinometer's bookmark after each save. It is async void, so the handler carries on
        /// without waiting for the write.
        /// </summary>
        private async void BookmarkData()
        {
            await _dataHandling.SaveBookmarkDataAsync(_dataSet, InclinometerName + ".dux",_passedCount,_recordCount,"",_username);
        }

        /// <summary>
        /// Writes the finished survey to its file and, once that write returns, deletes the
        /// bookmark. If the write throws, the bookmark stays in place.
        /// </summary>
        private async void SaveData()
        {
            await _dataHandling.SaveInclinometerDataAsync(_dataSet, InclinometerName + ".dux",_passedCount,_recordCount,"",_username);
            await _dataHandling.DeleteBookmarkAsync(string.Format("{0}.dux",InclinometerName));
        }
        
        /// <summary>
        /// Converts a display value back to a native value using the current interval and unit,
        /// rounded to the given number of decimals. Saves of a stable average get their native
        /// values this way.
        /// </summary>
        private double ConvertAndFormatToDigiNative(double data,int decimalPoints)
        {
            return ConstantsHelpers.ConvertAndFormatToDigiNative(data, StepperInterval, _convertedUnit,decimalPoints);
        }
        #region helpers
        
        private void SetStableStatus(double aValue,double bValue)
        {
            if (_recordCount == 0 || _recordCount == _dataSet.Count)
            {
                if (SurveyStatus.GetCurrentMode() != SurveyStatus.SurveyStatusMode.Pull180 && SurveyStatus.GetCurrentMode() != SurveyStatus.SurveyStatusMode.Pull0)
                {
                    Readings.SetCurrentSavedData(aValue,bValue);
                    Readings.SetCurrentSavedRawData(_readingANative,_readingBNative);
                    if (_is180Pass)
                    {
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Testing180Pass);
                        SetButtonDetails(AppResources.start_180_pass, Colors.Orange.ToRgbaHex(), true);
                    }
                    else
                    {
                        SetButtonDetails(AppResources.start_0_pass, Colors.Orange.ToRgbaHex(), true);
                        SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Testing0Pass);
                    }
                    return;
                }
            }
            SetButtonDetails(AppResources.pull, Colors.GreenYellow.ToRgbaHex(), true);
            if (_is180Pass)
            {
                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Pull180);
            }
            else
            {
                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Pull0);
            }
            ButtonClicked();
        }

        /// <summary>
        /// Removes spaces, question marks and the 0x03 and 0x04 control characters; inside the
        /// brackets, '?' is a literal character. The 0x1e field separator is kept for the split
        /// that follows.
        /// </summary>
        private string CleanResponse(string response)
        {
            return Regex.Replace(response, @"[ ?\x03\x04]", ""); 
        }
        
        /// <summary>
        /// Reads a native field as an integer, returning 0 on any failure. In Arabic cultures the
        /// sign may follow the number: '+' and '-' become spaces, which Convert.ToInt32 accepts at
        /// either end, a '-' marks the value as negative, and left-to-right marks are removed, so
        /// "123-" gives -123. Other cultures parse the text directly.
        /// </summary>
        private int ConvertToInteger(string value)
        {
            try
            {
                bool isNegative = false;
                if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ar")
                {
                    value = value.Replace('+',' ');
                    if (value.Contains("-"))
                    {
                     value = value.Replace('-',' ');
                     isNegative = true;
                    }
                    else
                    {
                        // The result is discarded. The call only sends text that is not an integer
                        // to the catch, which returns 0.
                        Convert.ToInt32(value);
                    }
                }

                if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ar")
                {
                    if (isNegative)
                    {
                        char c = '\u200E';
                        if (value.Contains(c))
                        {
                            value = RemoveCharacter(value, c);
                        }
                        return Convert.ToInt32(value, CultureInfo.InvariantCulture) * -1;
                    }
                }
                return Convert.ToInt32(value);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Converts every stored reading to native units in place on the same dictionary.
        /// </summary>
        private Dictionary<double, SurveyData> ConvertToDigiNative(Dictionary<double, SurveyData> data)
        {
            try
            {
                foreach (var d in data)
                {
                    d.Value._a180Data = ConvertAndFormatToDigiNative(d.Value._a180Data,2);
                    d.Value._b180Data = ConvertAndFormatToDigiNative(d.Value._b180Data,2);
                    d.Value._a0Data = ConvertAndFormatToDigiNative(d.Value._a0Data,2);
                    d.Value._b0Data = ConvertAndFormatToDigiNative(d.Value._b0Data,2);
                }
                return data;
            }
            catch (Exception e)
            {
                return data;
            }
        }

        /// <summary>
        /// Prepares a one-depth re-reading. Settings are loaded, the stepper spans the hole with
        /// the depth at _correctionDepth, the record count is estimated from the depth's position,
        /// and the dataset is built and filled from the survey file. The mode is then set to Wait0
        /// or Wait180 according to _is0Corrected.
        /// </summary>
        private async Task StartCorrectedMode()
        {
            await GetSurveyParamatersAsync();
            StepperMinValue=_topDepth = _inclinometerModel.TopDepth;
            _depth = StepperValue = _correctionDepth;
            StepperMaxValue = _inclinometerModel.BottomDepth;
            LastRecordedDepth=ActiveDepth = _correctionDepth.ToString();
            Unit = _inclinometerModel.DisplayUnit;
            StepperInterval = _inclinometerModel.Interval;
            // The count uses decimals. With top 1, bottom 10 and interval 1 there are (10 - 1) / 1
            // + 1 = 10 depths, and depth 4 gives quotient 4 and a record count of 6. GetData later
            // replaces this with the count from the file header when the file is read.
            var depthValue = Convert.ToDecimal(_depth);
            var intervalValue = Convert.ToDecimal(StepperInterval);
            var quotient = depthValue / intervalValue;
            var minValue = Convert.ToDecimal(StepperMinValue) ;
            var maxValue = Convert.ToDecimal(StepperMaxValue) ;
            var totalCount =  (int)((maxValue - minValue) / intervalValue) + 1;
            _recordCount = totalCount - (int)quotient;
            InitialiseStepper();
            GetDisplayUnit();
            // GetData is awaited, so _dataSet is filled from the file before the session goes on;
            // a read error ends StartCorrectedMode.
            await Task.Run(() =>
            {
                return GetData();
            });
            await Task.Delay(500);
            if (!_is0Corrected)
            {
                PassCount = "180";
                ProgressA = 1d;
                ProgressB = (1d - _depth / (StepperMaxValue));
                _is180Pass = true;
                SetButtonDetails(AppResources.wait, Colors.Orange.ToRgbaHex(), true);
                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait180);
            }
            else
            {
                PassCount = "0";
                ProgressA = (1d - _depth / (StepperMaxValue));
                ProgressB = 0d;
                _is180Pass = false;
                SetButtonDetails(AppResources.wait, Colors.Orange.ToRgbaHex(), true);
                SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Wait0);
            }
        }
        
        /// <summary>
        /// Fills _dataSet from the survey file. The first line is the header, whose fields at index
        /// 2 and 3 give the pass and record counts, and each later line holds a depth and the A0,
        /// A180, B0 and B180 native values. A null file text leaves everything unchanged. Any
        /// error, such as a depth missing from _dataSet, is thrown again as a plain Exception with
        /// the same message, which StartCorrectedMode passes on.
        /// </summary>
        private async Task GetData()
        {
            try
            {
                await Task.Run(async () =>
                {
                    string surveyText = await _dataHandling.GetInclinometerFileDataAsync(InclinometerName,0);
                    if (surveyText == null) return;
                    string[] records = surveyText.Split('\n');
                    var record = records[0].Split(',');
                    _passedCount = int.Parse(record[2]);
                    _recordCount = int.Parse(record[3]);
                    for (int i = 1; i < records.Length; i++)
                    {
                        var parts = records[i].Split(',');
                        var depth = ConvertToDouble(parts[0]);
                        if (parts.Length >= 5)
                        {
                            _dataSet[depth]._a0Data = ConvertToDouble(ConvertAndFormatFromDigiNative(parts[1]= parts[1]==string.Empty?"0":parts[1]));
                            _dataSet[depth]._a180Data = ConvertToDouble(ConvertAndFormatFromDigiNative(parts[2] = parts[2]==string.Empty?"0":parts[2]));
                            _dataSet[depth]._b0Data = ConvertToDouble(ConvertAndFormatFromDigiNative(parts[3] = parts[3]==string.Empty?"0":parts[3]));
                            _dataSet[depth]._b180Data = ConvertToDouble(ConvertAndFormatFromDigiNative(parts[4] = parts[4]==string.Empty?"0":parts[4]));
                            _dataSet[depth]._a0NativeData = Convert.ToInt32(parts[1]= parts[1]==string.Empty?"0":parts[1], CultureInfo.InvariantCulture);
                            _dataSet[depth]._a180NativeData = Convert.ToInt32(parts[2] = parts[2]==string.Empty?"0":parts[2], CultureInfo.InvariantCulture);
                            _dataSet[depth]._b0NativeData = Convert.ToInt32(parts[3] = parts[3]==string.Empty?"0":parts[3], CultureInfo.InvariantCulture);
                            _dataSet[depth]._b180NativeData = Convert.ToInt32(parts[4] = parts[4]==string.Empty?"0":parts[4], CultureInfo.InvariantCulture);
                        }
                    }
                });
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }
               
        }

        /// <summary>
        /// Loads the sound for the next save. A settings row with sound on and a name plays
        /// "&lt;name&gt;.wav" from the app package, and a null settings row falls back to
        /// "chime.wav". A row with sound off or no name leaves _player null, and so does any
        /// loading error.
        /// </summary>
        private async Task GetSound()
        {
            try
            {
                _player = null;
                _soundPopupModel = await _soundPopupModelDB.GetItemAsync(1);
                if (_soundPopupModel != null && !string.IsNullOrEmpty(_soundPopupModel.SelectedSound) && _soundPopupModel.IsSoundOn)
                {
                    var selectedSound = string.Format("{0}.wav",_soundPopupModel.SelectedSound);
                    var audioManager = AudioManager.Current;
                    var stream = await FileSystem.OpenAppPackageFileAsync(selectedSound);
                    _player = audioManager.CreatePlayer(stream);
                }
                else if(_soundPopupModel ==null)
                {
                    var audioManager = AudioManager.Current;
                    var stream = await FileSystem.OpenAppPackageFileAsync("chime.wav");
                    _player = audioManager.CreatePlayer(stream);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Plays the loaded sound, or does nothing when GetSound left no player.
        /// </summary>
        private void PlaySound()
        {
            if (_player == null)
                return;
            _player.Play();
        }
        private void StopSound()
        {
            if (_player == null)
                return;
            _player.Stop();
            _player.Dispose();
        }

        /// <summary>
        /// Corrected mode's write: UpdateLastItemAsync receives the whole dataset and the counts,
        /// and then the bookmark is deleted.
        /// </summary>
        private async void UpdateData()
        {
            await _dataHandling.UpdateLastItemAsync(_dataSet, InclinometerName + ".dux", _passedCount, _recordCount, "", _username);
            await _dataHandling.DeleteBookmarkAsync(string.Format("{0}.dux", InclinometerName));
        }

        /// <summary>
        /// Fire-and-forget bridge to ButtonClickEvent with empty text. The mode stays as it is, and
        /// the call only attaches the handler and starts polling when needed.
        /// </summary>
        private async void ButtonClicked()
        {
            await ButtonClickEvent(string.Empty);
        }
        
        /// <summary>
        /// A null text keeps the current button text and an empty color keeps the current color.
        /// The color string is read with Color.FromRgba.
        /// </summary>
        private void SetButtonDetails(string Text, string color,bool isEnabled)
        {
            if (Text != null)
                ButtonText = Text;
            ButtonEnabled = isEnabled;
            if (color != string.Empty)
                ButtonColor = Color.FromRgba(color);
        }

        /// <summary>
        /// Converts a native value to the display unit, rounded to 2 decimals for mm, 0 for digi
        /// units and 3 for inch. An unknown unit gives 0.
        /// </summary>
        private double ConvertAndFormatFromDigiNative(double data)
        {
            double result = 0;
            if (Unit == AppResources.mm)
            {
                result = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, StepperInterval, _convertedUnit, 2);
            }
            else if (Unit == AppResources.digi_metric || Unit == AppResources.digi_english)
            {
                result = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, StepperInterval, _convertedUnit, 0);
            }
            else if (Unit == AppResources.inch)
            {
                result = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, StepperInterval, _convertedUnit, 3);
            }

            return result;
        }

        /// <summary>
        /// Groups the integer part in threes with commas, except in fr-FR, where the plain text is
        /// returned. Left-to-right marks are removed, and numbers of up to three digits, with or
        /// without a minus sign, are left ungrouped. The IsDigit check keeps a comma from going
        /// before the minus, so -123456 becomes "-123,456" and 1234567 becomes "1,234,567".
        /// </summary>
        private static string AddCommasToNumber(double number)
        {
            char c = '\u200E';
            var inputString = number.ToString();
            if (CultureInfo.CurrentCulture.IetfLanguageTag == "fr-FR")
            {
                return inputString;
            }

            // Split into integer and decimal parts
            string[] parts = inputString.Split('.');
            string integerPart = parts[0];

            
            // Trim the integer part and remove directional marks
            integerPart = integerPart.Trim();
            if (integerPart.Contains(c))
            {
                integerPart = RemoveCharacter(integerPart.TrimStart(), c);
            }
            // if the input number does not contain more than 3 digits it has no decimal formatting
            if (integerPart.Length <= 3)
            {
                return integerPart;
            }
            
            // if the input number is negative and does not contain more than 4 digits it has no decimal formatting
            
            if (number < 0 )
            {
                if (integerPart.Length <= 4)
                {
                    return integerPart;
                }
            }
            
            
            
            string decimalPart = parts.Length > 1 ? "." + parts[1] : "";
            string result = "";

            // Insert commas every 3 digits from the right, none before the minus sign
            for (int i = integerPart.Length - 1, count = 0; i >= 0; i--, count++)
            {
                if (count > 0 && count % 3 == 0 && char.IsDigit(integerPart[i]))
                {
                    result = "," + result;
                }
                result = integerPart[i] + result;
            }

            return result + decimalPart;
        }

        /// <summary>
        /// Converts a native field to the display unit and formats it as FormatChecksum does:
        /// rounding by unit, an explicit plus, and in ar-AE and ar-SA en-US digits with the sign
        /// after the number. An unknown unit gives an empty string.
        /// </summary>
        private string ConvertAndFormatFromDigiNative(string data)
        {
            double finalReading = 0;
            string formattedString = string.Empty;
            bool isArabic = CultureInfo.CurrentCulture.IetfLanguageTag == "ar-AE";
            bool isArabicSaudi = CultureInfo.CurrentCulture.IetfLanguageTag == "ar-SA";
            var englishCulture = new CultureInfo("en-US");
            if (Unit == AppResources.mm)
            {
                finalReading = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, StepperInterval, _convertedUnit, 2);
                if (isArabicSaudi)
                {
                    formattedString = (finalReading > 0) ? finalReading.ToString("0.00", englishCulture) + "+" : (finalReading.ToString("0.00", englishCulture) + "-").TrimStart('-');
                }
                else if (isArabic)
                {
                    formattedString = (finalReading > 0) ? finalReading.ToString("0.00", englishCulture) + "+" : (finalReading.ToString("0.00", englishCulture) + "-").TrimStart('-');
                }
                else
                {
                    formattedString = finalReading > 0 ? "+" + finalReading.ToString("0.00") : finalReading.ToString("0.00");
                }
            }
            else if (Unit == AppResources.digi_metric || Unit == AppResources.digi_english)
            {
                finalReading = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, StepperInterval, _convertedUnit, 0);
                formattedString = AddCommasToNumber(finalReading);
                if (isArabicSaudi)
                {
                    formattedString = (finalReading > 0) ? formattedString + "+" : (formattedString + "-").TrimStart('-');
                }
                else if (isArabic)
                {
                    formattedString = (finalReading > 0) ? formattedString + "+" : (formattedString + "-").TrimStart('-');
                }
                else
                {
                    formattedString = finalReading > 0 ? "+" + formattedString : formattedString;
                }
            }

            else if (Unit == AppResources.inch)
            {
                finalReading = ConstantsHelpers.ConvertAndFormatFromDigiNative(data, StepperInterval, _convertedUnit, 3);
                if (isArabicSaudi)
                {
                    formattedString = (finalReading > 0) ? finalReading.ToString("0.000", englishCulture) + "+" : (finalReading.ToString("0.000", englishCulture) + "-").TrimStart('-');
                }
                else if(isArabic)
                {
                    formattedString = (finalReading > 0) ? finalReading.ToString("0.000", englishCulture) + "+" : (finalReading.ToString("0.000", englishCulture) + "-").TrimStart('-');
                }
                else
                {
                    formattedString = finalReading > 0 ? "+" + finalReading.ToString("0.000") : finalReading.ToString("0.000");
                }
            }

            return formattedString;
        }

        /// <summary>
        /// Reads back a value that ConvertAndFormatFromDigiNative formatted: en-US with the sign
        /// after the number in ar-AE and ar-SA, the current culture elsewhere.
        /// </summary>
        private static double ParseFormattedReading(string value)
        {
            bool signAfter = CultureInfo.CurrentCulture.IetfLanguageTag is "ar-AE" or "ar-SA";
            // NumberStyles.Any accepts a trailing sign and group separators, so in en-US "1.23-"
            // reads as -1.23 and "+1,234" reads as 1234.
            return double.Parse(value, NumberStyles.Any, signAfter ? CultureInfo.GetCultureInfo("en-US") : CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Lenient parse that returns 0 on failure. Left-to-right marks, plus signs and every
        /// character other than digits, '.' and '-' are removed before an invariant-culture parse.
        /// For example, "+1,234" becomes 1234 and " 12.5?" becomes 12.5. NumberStyles.Float allows
        /// only a leading sign.
        /// </summary>
        private double ConvertToDouble(string value)
        {
            // Check for null or empty input
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            // Remove invisible or unwanted Unicode characters
            // Replace '\u200E' (LTR mark) or other invisible characters
            value = value.Replace("\u200E", "").Replace("+", "").Trim();

            // Optional: Trim whitespace or non-numeric characters globally
            value = Regex.Replace(value, @"[^0-9\.\-]", ""); // Keep only numeric, '.', and '-'

            // Attempt to parse as double
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Sets up a new survey: the mode becomes Testing0Pass and the start button is shown.
        /// Nothing is polled until the button is pressed.
        /// </summary>
        private void InitialiseSurveyMode()
        {
            SurveyStatus.SetCurrentMode(SurveyStatus.SurveyStatusMode.Testing0Pass);
            SetButtonDetails(AppResources.start_0_pass, Colors.Orange.ToRgbaHex(), true);
        }

        /// <summary>
        /// Returns the text with every occurrence of the character removed.
        /// </summary>
        public static string RemoveCharacter(string text,char charToRemove)
        {
            var sb = new StringBuilder();

            foreach (var c in text)
            {
                if (c != charToRemove)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
        
        #endregion

        /// <summary>
        /// Reads the bookmark lines for this inclinometer into _bookmarkedData. It is async void,
        /// and any error leaves the field as it was.
        /// </summary>
        private async void GetBookmarkDetails()
        {
            try
            {
                var incId =  InclinometerName + ".dux";
                _bookmarkedData =await _dataHandling.GetBookmarkDataAsync(incId);
            }
            catch (Exception e)
            {
            }

                
        }
        /// <summary>
        /// Maps the Unit text to the conversion unit. Text matching none of the four units keeps
        /// the previous value.
        /// </summary>
        private void GetDisplayUnit()
        {
            try
            {
                if (Unit == AppResources.mm)
                {
                    _convertedUnit = ConstantsHelpers.Unit.Millimeter;
                }
                else if (Unit == AppResources.inch)
                {
                    _convertedUnit = ConstantsHelpers.Unit.Inch;
                }
                else if (Unit == AppResources.digi_english)
                {
                    _convertedUnit = ConstantsHelpers.Unit.DigiEnglish;
                }
                else if (Unit == AppResources.digi_metric)
                {
                    _convertedUnit = ConstantsHelpers.Unit.DigiMetric;
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Adds an empty SurveyData for each depth from _topDepth to StepperMaxValue by repeatedly
        /// adding the interval, so the keys carry the rounding of that sum. TryAdd keeps existing
        /// entries, so a second call keeps readings already stored. For example, top 1, bottom 3
        /// and interval 0.5 give keys 1, 1.5, 2, 2.5 and 3.
        /// </summary>
        private void InitialiseStepper()
        {
            for (var d = _topDepth; d <= StepperMaxValue; d += StepperInterval)
            {
                var survey = new SurveyData();
                _dataSet.TryAdd(d,survey);
            }
        }
        /// <summary>
        /// Loads the inclinometer record, the survey mode, the selected user and the lockout times
        /// on a background task, and in corrected mode also the unit and thresholds. Any error is
        /// swallowed and skips the rest of the loading, so callers must check what was set.
        /// </summary>
        private async Task GetSurveyParamatersAsync()
        {
            try
            {
                await Task.Run(async () =>
                {
                    var incId = InclinometerName + ".dux";
                    _inclinometerModel = await _dataHandling.GetInclinometerItemAsync(incId);
                    // If the survey mode row is missing it is read again after 500 ms, and tap
                    // mode is assumed if it is still missing.
                    _surveyPopupModel=await _surveyModePopupModelDB.GetItemAsync(1);
                    if (_surveyPopupModel == null)
                    {
                        await Task.Delay(500);
                        _surveyPopupModel=await _surveyModePopupModelDB.GetItemAsync(1);
                    }
                    if (_surveyPopupModel == null)
                    {
                        _surveyPopupModel = new SurveyModePopupModel { ID = 1, IsTap = true, Done = true };
                    }
                    _username = await _userDB.GetSelectedUser();
                    // Corrected mode skips FillInclinometerDetails, so its unit and thresholds are
                    // loaded here with the same 25.4 scaling.
                    if (_showCorrectedMode)
                    {
                        Unit = _inclinometerModel.DisplayUnit;
                        _stabilityThreshold = await _surveyControlDB.GetStability(1);
                        _motionThreshold = await _surveyControlDB.GetMotion(1);
                        if (Unit != AppResources.mm)
                        {
                            _motionThreshold /= 25.4;
                            _stabilityThreshold /= 25.4;
                        }
                        await Task.Delay(200);
                    }
                    // Lockouts are stored in seconds and turned into milliseconds through text, so
                    // 1.5 gives "1500" and 1500 ms. A product with a fraction, such as 0.0015
                    // giving "1.5", makes int.Parse throw and ends loading here.
                    var tapDelay= await _surveyControlDB.GetTapLockout(1);
                    _tapLockout=int.Parse((tapDelay*1000).ToString());
                    var pullDelay = await _surveyControlDB.GetPullLockout(1);
                    _pullLockout=int.Parse((pullDelay*1000).ToString());
                    await Task.Delay(200);
                });
            }
            catch(Exception ex)
            {
                
            }
        }
        
        private double ConvertFromDigiNativeToDouble(string value)
        {
            return ConstantsHelpers.ConvertAndFormatFromDigiNative(value,_inclinometerModel.Interval,_convertedUnit,2);
        }
    }
