/*
 * Page that binds an AboutViewModel holding the page and file name, clears its title icon on
 * leaving, and replaces back navigation with opening a SurveyPage for that file.
 */
using Android.Provider;
using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.Views;

public partial class AboutPage : ContentPage
{
    string _fileName;
    public AboutPage(string fileName)
    {
        InitializeComponent();
        _fileName = fileName;
        BindingContext = new AboutViewModel(this, _fileName);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        NavigationPage.SetTitleIconImageSource(this, null);
    }

    protected override bool OnBackButtonPressed()
    {
        // Both branches return true, so default back navigation never runs; with a null file name,
        // back does nothing.
        if(_fileName == null)
        {
            return true;
        }
        else
        {
            ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_fileName, true, false, false, 0), Navigation);
            return true;
        }      
    }
}
