/*
 * Drives the app's options menu through the touch screen to test user management, survey mode,
 * sound, survey control limits, the theme and exit, and each test starts the app with StartAsync.
 * Option and AddUser hold the shared steps: tap the overflow or new icon, await the popup of the
 * expected type, then type or tap. Every wait is an awaited Until on a condition read from Phone,
 * Popups or Screen. Settings changed through the UI are checked on screen and read back through
 * UserDB or SoundPopupModelDB, with short polling loops where the stored value follows the tap.
 */
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.ViewModels;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.Bluetooth;
using MelneLin.Services.DataBase;
using StandIn;
using static MelneLin.Tests.PhoneApp;

namespace MelneLin.Tests;

public class SettingsTests
{
    /// <summary>The page's overflow icon, then the option with that text.</summary>
    internal static async Task Option(string text)
    {
        Tap("ic_action_overflow_dark");
        // The popup must be first in Popups and must be shown before the option text is tapped, so
        // the wait comes between the two taps.
        await Until(() => Popups.FirstOrDefault() is OptionPopupPage, "the options popup");
        Tap(text);
    }

    /// <summary>New, the name, OK; then the user page shown again, listing that many users.</summary>
    static async Task AddUser(string name, int usersAfter)
    {
        // The page is captured before tapping so the last wait can tell that the user page was
        // shown anew, not only that the count already matched on the old page.
        var page = Phone.CurrentPage;
        Tap("new_dark");
        await Until(() => Popups.FirstOrDefault() is AddUserPopupPage, "the add-user popup");
        Type(Find<Entry>(), name);
        Tap(AppResources.ok);
        // Both parts are needed, because a refused name leaves the count unchanged:
        // AddUser("Bob,Ray", 1) waits for a new page that still lists 1 user.
        await Until(() => Phone.CurrentPage != page && Radios().Length == usersAfter, usersAfter + " users listed");
    }

    /// <summary>
    /// ToArray runs inside the Ui call, so callers get a fixed array of the radio buttons rather
    /// than a lazy query over the screen.
    /// </summary>
    static RadioButton[] Radios() => Ui(() => Screen().OfType<RadioButton>().ToArray());

    /// <summary>
    /// Content is cast to string, and First throws when no radio button has that text.
    /// </summary>
    static RadioButton Radio(string content) => Radios().First(r => (string)r.Content == content);

    /// <summary>What the survey reads as the active user.</summary>
    static Task<string> SelectedUser() => new UserDB().GetSelectedUser();

    [Fact]
    public async Task Users_are_added_refused_past_the_pattern_and_the_limit_picked_and_renamed()
    {
        await StartAsync();
        await Option(AppResources.user);
        await Phone.WaitForPage<UserPage>();

        // The first valid name, with a space, is saved and confirmed by the saved alert.
        await AddUser("Ann Lee", 1);
        await PhoneLog.WaitFor("alert", AppResources.saved);

        // A name with a comma is refused with the invalid-name alert, so the list stays at 1 user.
        await AddUser("Bob,Ray", 1);
        await PhoneLog.WaitFor("alert", AppResources.invalid_name);

        foreach (var name in new[] { "Cy", "Di", "Ed", "Flo", "Gus" })
            await AddUser(name, Radios().Length + 1);
        // With six users listed, tapping new gives only the limit toast, and the empty Popups
        // proves that no add-user popup opened.
        Tap("new_dark");
        await PhoneLog.WaitFor("toast", AppResources.user_limit);
        Assert.Empty(Popups);

        Check("Di");
        // The active user is polled up to 100 times at 50 ms, about 5 s, before the final
        // assertion.
        for (int i = 0; i < 100 && await SelectedUser() != "Di"; i++)
            await Task.Delay(50);
        Assert.Equal("Di", await SelectedUser());

        Tap(AppResources.edit);
        await Until(() => Popups.FirstOrDefault() is EditUserPopupPage, "the edit-user popup");
        // The edit popup opens filled with the checked user's name.
        Assert.Equal("Di", Find<Entry>().Text);
        Type(Find<Entry>(), "Dina");
        Tap(AppResources.ok);
        // Dina must be listed and still checked, so the rename kept the selection, and the stored
        // active user must follow.
        await Until(() => Radios().Any(r => (string)r.Content == "Dina" && r.IsChecked), "Dina renamed and still active");
        Assert.Equal("Dina", await SelectedUser());

        // Cancel closes the user page and returns to BasePage, where the test began.
        Tap("navigation_cancel_dark");
        await Phone.WaitForPage<BasePage>();
    }

    /// <summary>
    /// The survey counts as ready once a button reads start_0_pass.
    /// </summary>
    static Task SurveyReady() =>
        Until(() => Screen().OfType<Button>().Any(b => b.Text == AppResources.start_0_pass), "the survey ready");

    [Fact]
    public async Task Options_opened_from_a_survey_return_to_it_even_after_adding_a_user()
    {
        // The bonded device is stored as the last one before start, so the app has a device to
        // reconnect to.
        await StartAsync(() =>
        {
            BluetoothMemory.SaveLastDeviceAddress(Phone.BondedAddress);
            BluetoothMemory.SaveLastDeviceName(Phone.BondedName);
        });
        // One inclinometer from 1 to 2 m every 1 m is saved directly, and its list entry reads
        // S-I1, which is tapped next.
        var model = new InclinometerModel { Site = "S", Inclinometer = "I1", TopDepth = 1, BottomDepth = 2, Interval = 1, DepthUnit = AppResources.meters, DisplayUnit = AppResources.mm };
        Assert.True(await new DataHandling().SaveInclinometerAsync(model, false, "", ""));
        Tap(AppResources.survey);
        await Phone.WaitForPage<InclinometerListPage>();
        Tap("S-I1");
        await Phone.WaitForPage<SurveyPage>();
        await SurveyReady();

        await Option(AppResources.user);
        await Phone.WaitForPage<UserPage>();
        // Adding a user replaces the user page, yet cancel must still lead back to the survey page
        // and not to the home page.
        await AddUser("Ann", 1);
        Tap("navigation_cancel_dark");
        await Phone.WaitForPage<SurveyPage>();
        await SurveyReady();
    }

    [Fact]
    public async Task The_survey_mode_and_the_sound_are_saved_and_shown_again()
    {
        await StartAsync();
        await Option(AppResources.survey_mode);
        // The defaults are checked first so the later checks prove stored values rather than
        // defaults.
        await Until(() => Radio(AppResources.tap).IsChecked, "tap mode, the default");
        Check(AppResources.hands_free);
        Tap(AppResources.ok);
        await Until(() => !Popups.Any(), "the popup closed");

        await Option(AppResources.sound);
        await Until(() => Radio(AppResources.chime_default).IsChecked, "chime, the default");
        Check(AppResources.foghorn);
        // The 300 ms pause after choosing foghorn lets the choice take effect before the crash log
        // is checked.
        await Task.Delay(300);
        Assert.Empty(PhoneLog.OfKind("crash"));
        Tap(AppResources.ok);
        await Until(() => !Popups.Any(), "the popup closed");

        await Option(AppResources.survey_mode);
        await Until(() => Radio(AppResources.hands_free).IsChecked, "hands-free shown again");
        // Cancel leaves the stored mode as it is before the sound popup is opened.
        Tap(AppResources.cancel);
        await Option(AppResources.sound);
        await Until(() => Radio(AppResources.foghorn).IsChecked, "foghorn shown again");
        // Checking sound_on turns the sound off here, and after that every radio button on screen
        // must be disabled.
        Check(AppResources.sound_on);
        Assert.All(Radios(), r => Assert.False(r.IsEnabled));
        Tap(AppResources.ok);
        // Record 1 of SoundPopupModelDB is polled for about 5 s until IsSoundOn is false.
        for (int i = 0; i < 100 && (await new SoundPopupModelDB().GetItemAsync(1)).IsSoundOn; i++)
            await Task.Delay(50);
        Assert.False((await new SoundPopupModelDB().GetItemAsync(1)).IsSoundOn);
    }

    [Fact]
    public async Task Survey_control_values_out_of_range_turn_red_with_their_toast_and_good_ones_are_saved()
    {
        await StartAsync();
        await Option(AppResources.survey_control);
        await Phone.WaitForPage<SurveyControlPage>();
        // Waiting for the default stability, 0.01, makes sure the entries are loaded before they
        // are captured.
        await Until(() => Entries()[0].Text == "0.01", "the default stability");
        var entries = Entries();
        // The entries are taken by position; a fourth entry exists, as the list of four defaults
        // shows.
        var (stability, motion, tapLockout) = (entries[0], entries[1], entries[2]);

        // Stability 6 is out of range, so done gives the toast, turns the entry red and stays on
        // SurveyControlPage.
        Type(stability, "6");
        Tap("ic_action_done_dark");
        await PhoneLog.WaitFor("toast", AppResources.stability_limit);
        Assert.Equal(Colors.Red, stability.TextColor);
        Assert.IsType<SurveyControlPage>(Phone.CurrentPage);

        // Tap lockout is checked while typing, with no done: 1000 gives the toast at once, and the
        // text is cut to 999 and stays red.
        Type(tapLockout, "1000");
        await PhoneLog.WaitFor("toast", AppResources.tap_lockout_limit);
        Assert.Equal("999", tapLockout.Text);
        Assert.Equal(Colors.Red, tapLockout.TextColor);
        Type(tapLockout, "5");
        // A value in range turns the text black again, and the colour is read inside Ui.
        Assert.Equal(Colors.Black, Ui(() => tapLockout.TextColor));

        // Restore defaults resets all four entries to 0.01, 0.25, 2 and 3.
        Tap(AppResources.restore_defaults);
        Assert.Equal(new[] { "0.01", "0.25", "2", "3" }, Entries().Select(e => e.Text));
        // Only motion is changed, to 0.5; done then shows the saved alert and returns to BasePage.
        Type(motion, "0.5");
        Tap("ic_action_done_dark");
        await PhoneLog.WaitFor("alert", AppResources.saved);
        await Phone.WaitForPage<BasePage>();

        await Option(AppResources.survey_control);
        await Phone.WaitForPage<SurveyControlPage>();
        await Until(() => Entries()[1].Text == "0.5", "the saved motion");
        // After reopening, motion reads 0.5 and the other three are still at their defaults.
        Assert.Equal(new[] { "0.01", "0.5", "2", "3" }, Entries().Select(e => e.Text));
    }

    [Fact]
    public async Task The_theme_is_applied_and_kept_across_a_restart()
    {
        await StartAsync();
        await Option(AppResources.themes);
        await Until(() => Radio(AppResources.light_theme).IsChecked, "light, the default");
        Check(AppResources.dark_theme);
        Tap(AppResources.ok);
        // The theme is checked on Application.Current.UserAppTheme, which shows it was applied and
        // not only chosen.
        await Until(() => Application.Current!.UserAppTheme == AppTheme.Dark, "the dark theme applied");

        // After RestartAsync the dark theme must be applied at start and shown checked in the
        // popup.
        await RestartAsync();
        await Until(() => Application.Current!.UserAppTheme == AppTheme.Dark, "the dark theme applied at start");
        await Option(AppResources.themes);
        await Until(() => Radio(AppResources.dark_theme).IsChecked, "dark shown again");
        Tap(AppResources.cancel);
    }

    [Fact]
    public async Task Exit_quits_the_app()
    {
        await StartAsync();
        await Option(AppResources.exit);
        // Phone.Ended must complete within 5 s, or WaitAsync throws TimeoutException and the test
        // fails.
        await Phone.Ended.WaitAsync(TimeSpan.FromSeconds(5));
    }
}
