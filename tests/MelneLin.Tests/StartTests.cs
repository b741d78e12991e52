/*
 * Starts the app and checks its first screens. With a bonded device stored as the last one, the
 * page log must begin with WelcomePage then BasePage, and the Bluetooth controller must be
 * connected with the device name on a label. With permissions refused, the welcome page stays
 * open, and its grant button ends in the permission error toast.
 */
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.Bluetooth;
using StandIn;
using static MelneLin.Tests.PhoneApp;

namespace MelneLin.Tests;

public class StartTests
{
    [Fact]
    public async Task The_app_shows_the_welcome_page_then_the_home_page_and_reconnects_to_the_last_device()
    {
        await StartAsync(() =>
        {
            BluetoothMemory.SaveLastDeviceAddress(Phone.BondedAddress);
            BluetoothMemory.SaveLastDeviceName(Phone.BondedName);
        });

        var pages = PhoneLog.OfKind("page").Select(e => e.Text).ToList();
        Assert.Equal(new[] { "WelcomePage", "BasePage" }, pages.Take(2));
        var controller = App.Services.GetService<BluetoothUIController>()!;
        Assert.True(controller.IsConnected);
        Assert.Contains(Phone.BondedName, Ui(() => Find<Label>(l => l.Text?.Contains(Phone.BondedName) == true).Text));
    }

    [Fact]
    public async Task With_permissions_refused_the_welcome_page_asks_for_them_and_a_refused_grant_shows_the_error()
    {
        // waitForBasePage is false because, with permissions refused, the app stays on the welcome
        // page.
        await StartAsync(() => PhoneSettings.RefusePermissions = true, waitForBasePage: false);

        await Until(() => Screen().OfType<Button>().Any(b => b.Text == AppResources.grant_permission), "the grant button");
        Assert.IsType<WelcomePage>(Phone.CurrentPage);
        Assert.Contains(Screen().OfType<Label>(), l => l.Text == AppResources.app_permissions);

        Tap(AppResources.grant_permission);
        await PhoneLog.WaitFor("toast", AppResources.permission_error);
        Assert.IsType<WelcomePage>(Phone.CurrentPage);
    }
}
