/*
 * A theme-choice popup that hands itself to its view model, passes each tapped button's text to
 * that model's command, and raises a static event whenever it closes.
 */
using CommunityToolkit.Maui.Views;
using MelneLin.MVVM.ViewModels;
using MelneLin.Resources.String;
using System;

namespace MelneLin.MVVM.Views;

public partial class ChangeThemePopupPage : Popup
{
    /// <summary>
    /// Static, so one subscription hears closes from every instance of this popup.
    /// </summary>
    public static event EventHandler PopupClosed;

    public ChangeThemePopupPage()
    {
        InitializeComponent();

        BindingContext = new ChangeThemePopupViewModel(this);

        Closed += ChangeThemePopupPage_Closed;
    }

    private void ChangeThemePopupPage_Closed(object sender, CommunityToolkit.Maui.Core.PopupClosedEventArgs e)
    {
        OnPopupClosed();
    }

    protected virtual void OnPopupClosed()
    {
        if (PopupClosed != null)
        {
            PopupClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        // The cast throws if the handler is wired to anything but a Button.
        Button button = (Button)sender;

        if (BindingContext is ChangeThemePopupViewModel viewModel)
        {
            // The button's label is the command argument.
            viewModel.onButtonClickCommand.Execute(button.Text);
        }
    }
}
