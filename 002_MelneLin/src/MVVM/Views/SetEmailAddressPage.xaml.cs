/*
 * Builds a page-specific view model from the navigation stack, the page and a file name, then
 * binds it. The file name also steers the back button: without one, back is swallowed; with one,
 * it leads to a survey page.
 */
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.ViewModels;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.Views
{
    public partial class SetEmailAddressPage : ContentPage
    {
        /// <summary>
        /// Read only by the back-button handler; null means there is no survey to go to.
        /// </summary>
        private string _fileName;

        public SetEmailAddressPage(string fileName)
        {
            InitializeComponent();


            App.RemoveEntryBorders();

            _fileName = fileName;

            SetEmailAddressViewModel context = new SetEmailAddressViewModel(Navigation, this, fileName);

            this.BindingContext = context;
          
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            //Remove the image so that it does not show up on other pages
            NavigationPage.SetTitleIconImageSource(this, null);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true in both branches keeps the system back action from ever running.
            if (_fileName == null)
                return true;
            else
            {
                // Opens a survey page for the same file rather than popping this page.
                ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_fileName, true, false, false, 0), Navigation);
                return true;
            }
        }
    }
}
