/*
 * Popup that aligns its options panel to the start for Arabic UI cultures and to the end for all
 * others, then hands each button click to a view model built from the host page, this popup and an
 * optional file argument.
 */
using MelneLin.MVVM.ViewModels;
using System.Globalization;

namespace MelneLin.MVVM.Views
{
    public partial class OptionPopupPage : CommunityToolkit.Maui.Views.Popup
    {
        public OptionPopupPage(ContentPage handle, string? duxFile = null)
        {
            InitializeComponent();

            if (CultureInfo.CurrentUICulture.Name.StartsWith("ar", StringComparison.OrdinalIgnoreCase))
            {
                optionPopup.HorizontalOptions = Microsoft.Maui.Primitives.LayoutAlignment.Start;
            }
            else
            {
                optionPopup.HorizontalOptions = Microsoft.Maui.Primitives.LayoutAlignment.End;
            }
            BindingContext = new OptionPopupViewModel(handle, this, duxFile);
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is OptionPopupViewModel model)
            {
                var button = (Button)sender;
                // The button's displayed text is the command parameter, so changing a label
                // changes what the command receives.
                model.ButtonClickedCommand.Execute(button.Text);
            }
        }
    }
}
