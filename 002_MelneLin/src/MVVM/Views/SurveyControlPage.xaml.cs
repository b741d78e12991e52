/*
 * Code-behind for a survey settings page, bound to a SurveyControlViewModel built from the page
 * and a file name. Button taps pass the button's text to the view model's restore command. Numeric
 * entries are checked as the user types: values are clamped to 0–999, and bad input turns red with
 * a toast naming that field's limit. Back presses are always consumed and return to a SurveyPage
 * for the same file when one is set.
 */
using System;
using Microsoft.Maui.Devices;
using Plugin.Maui.Audio;
using MelneLin.Helper;
using MelneLin.MVVM.ViewModels;
using MelneLin.Resources.String;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace MelneLin.MVVM.Views
{
    public partial class SurveyControlPage : ContentPage
    {
        private String _fileName;
        public SurveyControlPage(String fileName)
        {
            InitializeComponent();
            App.RemoveEntryBorders();
            _fileName = fileName;
            // The same file name is kept in _fileName for back navigation.
            BindingContext = new SurveyControlViewModel(this, fileName);
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is SurveyControlViewModel viewModel)
            {
                var button = (Button)sender;
                // The button's caption is the command parameter, so the view model acts on
                // whatever text the button shows.
                viewModel.RestoreButtonClickCommand.Execute(button.Text);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true suppresses default back handling, so with no file name the press does
            // nothing.
            if (_fileName == null) return true;
            ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_fileName, true, false, false, 0d), Navigation);
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            NavigationPage.SetTitleIconImageSource(this, null);
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            double maxValue = 999;
            double minValue = 0;
            var entry = (Entry)sender;
            if(entry != null)
            {
                var dataContext = entry.BindingContext;
                // Empty text is left alone, so clearing the field neither colours it nor shows a
                // toast.
                if (!String.IsNullOrEmpty(entry.Text))
                {
                    if(Double.TryParse(entry.Text, out var value))
                    {
                        if (value > maxValue)
                        {
                            // Assigning Text raises TextChanged again; the clamped value 999 is in
                            // range, so the second pass leaves the red and the recursion stops.
                            entry.Text = maxValue.ToString();
                            entry.TextColor = Colors.Red;
                            ShowToast(GetLimitValidation(entry));
                        }
                        else if (value < minValue)
                        {
                            // Example: typing -5 becomes 0, turns red and shows a toast; the next
                            // pass sees 0 in range but the old value -5 out of range, so the red
                            // stays.
                            entry.Text = minValue.ToString();
                            entry.TextColor = Colors.Red;
                            ShowToast(GetLimitValidation(entry));
                        }
                        else if (!(Double.TryParse(e.OldTextValue, out var oldValue) && (oldValue > maxValue || oldValue < minValue)))
                        {
                            // A value in range drops the red set here, so the view model's bound
                            // colour shows again; the clamped value that follows keeps it red.
                            entry.ClearValue(Entry.TextColorProperty);
                        }
                    }
                    else
                    {
                        // Unparsable text such as a lone minus sign is kept as typed but turns
                        // red; the next in-range value clears the red because the old text fails
                        // to parse.
                        entry.TextColor = Colors.Red;
                        ShowToast(GetLimitValidation(entry));
                    }
                }
            }
        }

        private string GetLimitValidation(Entry entry)
        {
            if(entry == this.Stability)
            {
                return AppResources.stability_limit;
            }
            else if(entry == this.Motion)
            {
                return AppResources.motion_limit;
            }
            else if (entry == this.TapLockout)
            {
                return AppResources.tap_lockout_limit;
            }
            else if (entry == this.PullLockout)
            {
                return AppResources.pull_lockout_limit;
            }
            // Any other entry gets an empty message, which is still passed to the toast.
            return String.Empty;
        }
        private static void ShowToast(string message)
        {
            ConstantsHelpers.ShowToastMessage(message);
        }
    }
}
