/*
 * Shows a popup whose view model, built from the popup and its host page, handles button clicks.
 */
using CommunityToolkit.Maui.Views;
using MelneLin.MVVM.ViewModels;

namespace MelneLin.MVVM.Views;

public partial class AddUserPopupPage : Popup
{
	public AddUserPopupPage(ContentPage handle)
	{
		InitializeComponent();
		App.RemoveEntryBorders();
		var viewModel = new AddUserPopupViewModel(this, handle);
		BindingContext = viewModel;
	}

	private void Button_Clicked(object sender, EventArgs e)
	{
		var viewModel = BindingContext as AddUserPopupViewModel;
		if (viewModel != null)
		{
			var button = (Button)sender;
			// The button's text is the command parameter, so the view model tells buttons apart by
			// label.
			viewModel.ButtonClickedCommand.Execute(button.Text);
		}
	}
}
