using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class StartSurveyPopupViewModel: ObservableObject
{
    readonly Popup _handle;
    private string _duxFile;
    DataHandling _dataHandling;
    INavigation _navigation;
    /// <summary>
    /// True only when OK is pressed with Use Bookmark selected; passed to SurveyPage.
    /// </summary>
    bool showBookmark = false;

    [ObservableProperty]
    private bool _isNewClicked;
    [ObservableProperty]
    private bool _isUseBookmarkClicked = true;


    #region Constructor
    public StartSurveyPopupViewModel(Popup handle, INavigation navigation, string duxFile) {
        _navigation = navigation;
        _dataHandling = new DataHandling();
        _duxFile = duxFile;
        _handle = handle;
    }
    #endregion

    #region Methodsto Handle UI Events

    /// <summary>
    /// Method to link to Ok and Cancel button - Send result back to Survey page
    /// </summary>
    /// <param name="buttonName"></param>
    [RelayCommand]
    public void OnButtonClicked(string buttonName)
    {
        if (buttonName == AppResources.ok)
        {
            showBookmark = false;
            if (IsUseBookmarkClicked)
            { //Users go to bookmarked entry
                showBookmark = true;
            }
            else
            { //Users delete bookmarked entries
                showBookmark = false;
                // Not awaited: the survey page may open before the bookmark for this file is
                // removed.
                DeleteBookmark();
            }
            // The survey page opens only from OK; it receives the file name and whether to jump to
            // the bookmark.
            ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(_duxFile, showBookmark), _navigation);
            this._handle.Close();
        }
        else if (buttonName == AppResources.cancel) { //Users cancel the popup
            // Cancel and any other button just close the popup and flag IsNewClicked without
            // navigating or deleting.
            IsNewClicked = true;
            showBookmark = false;
            _handle.Close();
        }
        else
        {
            IsNewClicked = true;
            showBookmark = false;
            _handle.Close();
        }
    }

	#endregion

    #region Methods to Handle Events from  Database

	/// <summary>
	/// Method to call DataHandling public method to delete Bookmark in the database.
	/// </summary>
	private async void DeleteBookmark() {
        await _dataHandling.DeleteBookmarkAsync(_duxFile);
    }

    #endregion
}
