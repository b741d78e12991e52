/*
 * Code-behind that builds its own view model, passes button clicks to it by caption, clears the
 * title icon when hidden, and swallows back presses.
 */
using MelneLin.MVVM.ViewModels;

namespace MelneLin.MVVM.Views
{
    public partial class ShareFilesPage : ContentPage
    {
        public ShareFilesPage()
		{
			InitializeComponent();
            ShareFilesViewModel viewModel = new ShareFilesViewModel(this);
			this.BindingContext = viewModel;
		}

        private void Button_Clicked(object sender, EventArgs e)
        {
			ShareFilesViewModel viewModel = BindingContext as ShareFilesViewModel;
			if (viewModel != null)
			{
				var btn = (Button)sender;
				// The button's Text is the command parameter, so the view model tells buttons
				// apart by caption.
				viewModel.ButtonClickCommand.Execute(btn.Text);
			}
		}

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            NavigationPage.SetTitleIconImageSource(this, null);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so back does not pop this page.
            return true;
        }
    }
}
