/*
 * Seeds a new view model with the selected user's id and name, then passes the caption of any
 * button wired to Button_Clicked to that view model's command.
 */
using CommunityToolkit.Maui.Views;
using MelneLin.MVVM.ViewModels;

namespace MelneLin.MVVM.Views;
public partial class EditUserPopupPage : Popup
{
    public EditUserPopupPage(ContentPage handle, string selectedUserId, string selectedUserName)
    {

        InitializeComponent();
        App.RemoveEntryBorders();

        EditUserPopupViewModel viewModel = new EditUserPopupViewModel(this, handle);
        viewModel.selectedUserID = selectedUserId;
        viewModel.Username = selectedUserName;
        BindingContext = viewModel;
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        if (BindingContext is EditUserPopupViewModel viewModel)
        {
            Button button = (Button)sender;
            // The button's Text is the command parameter, so renaming a caption changes what the
            // command receives.
            viewModel.ButtonClickedCommand.Execute(button.Text);
        }
    }
}
