/*
 * Code-behind for an inclinometer page: fills the unit picker with the metric and english strings,
 * forwards picker changes to the view model's command, and sends the back button through a
 * confirmation prompt.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.Messaging;
using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.Views;

public partial class AddInclinometerPage : ContentPage
{
    public AddInclinometerPage(bool edit = false, string name = "")
    {
        InitializeComponent();
        App.RemoveEntryBorders();
        List<string> items = new() { AppResources.metric, AppResources.english };
        unitTypePicker.ItemsSource = items;
        // The edit flag and name go only to the view model; the page does not use them itself.
        BindingContext = new AddInclinometerViewModel(Navigation, this, edit, name);
    }

    private void unitTypePicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        AddInclinometerViewModel viewModel = BindingContext as AddInclinometerViewModel;
        if (viewModel != null)
        {
            Picker picker = (Picker)sender;
            // Passes the selected string, not its index, then moves focus to the interval entry.
            viewModel.PickerSelectedIndexChangeCommand.Execute(picker.SelectedItem);
            intervalEntry.Focus();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        NavigationPage.SetTitleIconImageSource(this, null);
    }

    protected override bool OnBackButtonPressed()
    {
        AbandonEdits();
        // Returning true stops the default back navigation, so the page is left only if
        // AbandonEdits gets a confirmation.
        return true;
    }

    public async void AbandonEdits()
    {
        if (
            await ConstantsHelpers.ShowResponsiveMessageAlert(
                AppResources.backing_out,
                AppResources.ok,
                AppResources.cancel,
                AppResources.are_you_sure
            )
        )
        {
            // Opens a new list page instead of popping this one; on cancel nothing happens.
            ConstantsHelpers.NavigateToAnotherPage(new InclinometerListPage(false), Navigation);

        }
    }
}
