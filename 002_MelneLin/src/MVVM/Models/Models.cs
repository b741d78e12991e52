/*
 * Holds survey state and readings: two sqlite-net row types, a static value on SurveyModel, and
 * two static classes whose state is shared process-wide by every caller. SurveyStatus tracks the
 * current and previous survey mode, and moves the current mode into previous only when the mode
 * actually changes. Readings keeps the latest and prior stable A and B values, plus the last saved
 * processed pair and the last saved raw pair. SurveyData and ViewData are plain carriers of
 * per-pass and per-depth values.
 */
using SQLite;

namespace MelneLin.MVVM.Models;

internal class SurveyControlModel
{
    #region Member data

    [PrimaryKey]
    [AutoIncrement]
    public int ID { get; set; }
    public double Stability { get; set; }
    public double Motion { get; set; }
    public double TapLockout { get; set; }
    public double PullLockout{ get; set; }

    #endregion
}

public class SurveyModel
{
    #region Constructor

    public SurveyModel()
    {
        
    }

    #endregion

    #region Member data

    /// <summary>
    /// Static, so every SurveyModel instance and every caller reads and writes one shared value,
    /// which stays -0.51 until something assigns ReadingA.
    /// </summary>
    static double readingA = -0.51;
    public static double ReadingA
    {
        get { return readingA; }
        set { readingA = value; }
    }

    #endregion
}

public static class SurveyStatus
{
    // Define your allowed set of status modes
    public enum SurveyStatusMode
    {
        Testing0Pass,
        Tap0Pass,
        Save0Pass,
        End0Pass,
        Testing180Pass,
        Tap180Pass,
        Wait0,
        Wait180,
        Save180Pass,
        StepperEnabled,
        End180Pass,
        Pull0,
        Pull180,
        Done,
        Processing,
        CorrectedMode
    }

    // State variables
    private static SurveyStatusMode _currentMode = SurveyStatusMode.Testing0Pass;
    /// <summary>
    /// Starts as Done so that GetPreviousMode returns a value before any transition has happened.
    /// </summary>
    private static SurveyStatusMode _previousMode = SurveyStatusMode.Done;

    // Method to set the current status
    public static void SetCurrentMode(SurveyStatusMode surveyStatusMode)
    {
        // Setting the mode that is already current is ignored, so the history is kept. For
        // example, from Testing0Pass, setting Tap0Pass makes the previous mode Testing0Pass, and
        // setting Tap0Pass again leaves it there.
        if (_currentMode != surveyStatusMode)
        {
            _previousMode = _currentMode;
            _currentMode = surveyStatusMode;
        }
    }

    // Method to get the current status
    public static SurveyStatusMode GetCurrentMode()
    {
        return _currentMode;
    }

    // Method to get the previous status
    public static SurveyStatusMode GetPreviousMode()
    {
        return _previousMode;
    }
}

public class SurveyData
{
    public double _a0Data;
    public double _b0Data;
    public double _a180Data;
    public double _b180Data;
    public int _a0NativeData;
    public int _b0NativeData;
    public int _a180NativeData;
    public int _b180NativeData;

    // Default constructor sets all values to 0
    public SurveyData()
    {
        // Numeric fields would already default to zero; these assignments only make the starting
        // state explicit.
        _a0Data = 0;
        _b0Data = 0;
        _a180Data = 0;
        _b180Data = 0;
        _a0NativeData = 0;
        _b0NativeData = 0;
        _a180NativeData = 0;
        _b180NativeData = 0;
    }
}

public static class Readings
{
    // Member data
    private static double _currentStableAReading;
    private static double _previousStableAReading;
    private static double _currentStableBReading;
    private static double _previousStableBReading;
    private static double _previousSavedAReading;
    private static double _previousSavedBReading;
    private static double _previousRawASavedReading;
    private static double _previousRawBSavedReading;

    #region Set methods
    public static void SetCurrentStableData(double aValue, double bValue)
    {
        // Shifts the current value into previous before storing the new one. After stable calls
        // with (1, 2) and then (3, 4), the current pair is 3 and 4 and the previous pair is 1 and
        // 2; both pairs start at zero.
        _previousStableAReading = _currentStableAReading;
        _currentStableAReading = aValue;

        _previousStableBReading = _currentStableBReading;
        _currentStableBReading = bValue;
    }

    public static void SetCurrentSavedData(double aValue, double bValue)
    {
        // Unlike the stable pair, nothing is shifted here: the arguments themselves become the
        // values returned by the previous-saved getters.
        _previousSavedAReading = aValue;
        _previousSavedBReading = bValue;
    }

    public static void SetCurrentSavedRawData(double aValue, double bValue)
    {
        _previousRawASavedReading = aValue;
        _previousRawBSavedReading = bValue;
    }

    #endregion

    #region Get methods
    public static double GetCurrentAStableData()
    {
        return _currentStableAReading;
    }

    public static double GetCurrentBStableData()
    {
        return _currentStableBReading;
    }

    public static double GetPreviousAStableData()
    {
        return _previousStableAReading;
    }

    public static double GetPreviousBStableData()
    {
        return _previousStableBReading;
    }

    public static double GetPreviousASavedData()
    {
        return _previousSavedAReading;
    }

    public static double GetPreviousBSavedData()
    {
        return _previousSavedBReading;
    }

    public static double GetPreviousASavedRawData()
    {
        return _previousRawASavedReading;
    }

    public static double GetPreviousBSavedRawData()
    {
        return _previousRawBSavedReading;
    }
    #endregion
}

public class ViewData
{
    public double Depth { get; set; }
    public double A0Value { get; set; }
    public double A180Value { get; set; }
    public double ACheckSum { get; set; }
    public double B0Value { get; set; }
    public double B180Value { get; set; }
    public double BCheckSum { get; set; }
}
