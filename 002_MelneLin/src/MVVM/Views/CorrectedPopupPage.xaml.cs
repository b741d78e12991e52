/*
 * Popup that records the user's choice and closes: tapping an entry sets Is0Selected, and the
 * button sets IsCancelled. Both flags are set before Close, so a caller can read them once it
 * closes.
 */
using CommunityToolkit.Maui.Views;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.Views;

public partial class CorrectedPopupPage : Popup
{
	private bool _is0Selected;
    private bool _isCancelled;

    public CorrectedPopupPage()
	{
		InitializeComponent();
		App.RemoveEntryBorders();
	}

    public bool Is0Selected
    {
        get { return _is0Selected; }
        set { _is0Selected = value; }
    }

    public bool IsCancelled
    {
        get { return _isCancelled; }
        set { _isCancelled = value; }
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        IsCancelled = false;
        // Matches on displayed text, so editing the corrected_0 resource changes which tap counts
        // as selected.
        if (((Entry)sender).Text == AppResources.corrected_0)
        {
            Is0Selected = true;
        }
        else
        {
            Is0Selected = false;
        }
        Close();
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        // Is0Selected keeps its previous value on cancel.
        IsCancelled = true;
        Close();
    }
}
