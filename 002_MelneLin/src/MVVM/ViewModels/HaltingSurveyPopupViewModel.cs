/*
 * Backs the popup shown when a survey is halted. On OK it acts on whichever of three flags is set:
 * it bookmarks the readings, saves them as inclinometer data, or deletes the bookmark, and then
 * navigates onward. The caller must fill the survey properties before OK is pressed, because those
 * values go straight to the DataHandling save calls. Cancel or any other button only resets the
 * choice to abandon, and the popup is closed in every case.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.ViewModels
{
    [Preserve(AllMembers = true)]
    public partial class HaltingSurveyPopupViewModel : ObservableObject
    {
        #region Members

        private readonly Popup _handle;
        private readonly INavigation _navigation;
        private Dictionary<double, SurveyData>? _surveyData;
        private int _noOfRecords;
        private string _filename;
        private string _username;
        private string _serialNumber;
        private int _passCount;
        private DataHandling _dataHandling;

        [ObservableProperty]
        private bool _isBookmarkClicked;

        [ObservableProperty]
        private bool _isDoneClicked;

        /// <summary>
        /// Starts true, so pressing OK without choosing bookmark or done deletes the bookmark.
        /// </summary>
        [ObservableProperty]
        private bool _isAbandonClicked = true;

        #endregion Members

        #region Properties

        public Dictionary<double, SurveyData>? SurveyData
        {
            get => _surveyData;
            set => _surveyData = value;
        }

        public int NoOfRecords
        {
            get => _noOfRecords;
            set => _noOfRecords = value;
        }

        public string Filename
        {
            get => _filename;
            set => _filename = value;
        }

        public string Username
        {
            get => _username;
            set => _username = value;
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set => _serialNumber = value;
        }

        public int PassCount
        {
            get => _passCount;
            set => _passCount = value;
        }

        #endregion Properties

        #region Constructor

        public HaltingSurveyPopupViewModel(Popup handle, INavigation navigation)
        {
            _handle = handle;
            _dataHandling = new DataHandling();
            _navigation = navigation;
        }

        #endregion Constructor

        #region Command

        [RelayCommand]
        public void ButtonClicked(string buttonName)
        {
            // The flags are checked in the order bookmark, done, abandon. If more than one is set,
            // only the first true one acts. With all three false, OK does nothing but close the
            // popup.
            if (buttonName == AppResources.ok)
            {
                if (IsBookmarkClicked)
                {
                    BookmarkData();
                    ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _navigation);
                }
                else if (IsDoneClicked)
                {
                    SaveData();
                    ConstantsHelpers.NavigateToAnotherPage(new PlotDataPage(_filename, false), _navigation);
                }
                else if (IsAbandonClicked)
                {
                    DeleteBookmark();
                    ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _navigation);
                }
            }
            else if (buttonName == AppResources.cancel)
            {
                IsAbandonClicked = true;
            }
            else
            {
                IsAbandonClicked = true;
            }

            // Reached on every path, so the popup closes whether or not anything was saved.
            _handle.Close(null);
        }

        #endregion Command

        #region Private Function

        /// <summary>
        /// Saves under the name with .dux appended, while DeleteBookmark passes the bare name.
        /// </summary>
        private async void BookmarkData() => await _dataHandling.SaveBookmarkDataAsync(_surveyData, _filename + ".dux", _passCount, _noOfRecords, _serialNumber, _username);

        private async void DeleteBookmark() => await _dataHandling.DeleteBookmarkAsync(_filename);

        private async void SaveData()
        {
            await _dataHandling.SaveInclinometerDataAsync(_surveyData, _filename + ".dux", _passCount, _noOfRecords, _serialNumber, _username);
            await _dataHandling.DeleteBookmarkAsync(_filename);
        }

        #endregion Private Function
    }
}
