/*
 * Lists the stored .dux files and acts on the user's choice of one. A tap validates the file and
 * then either opens its plot, in plot mode, or, unless the Bluetooth manager reports a disconnect,
 * resumes a bookmarked survey or starts a new one. A long press opens the edit page unless the
 * file is bookmarked, and image taps lead to the options popup, the add page or the base page. The
 * constructor fills the file list once. The tap handler reads _hasData right after awaiting
 * GetCurrData, which sets it.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MelneLin.Helper;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using MelneLin.Services.Bluetooth;
using System.Collections.ObjectModel;
using static MelneLin.Helper.ConstantsHelpers;

namespace MelneLin.MVVM.ViewModels
{
    [Preserve(AllMembers = true)]
    public partial class InclinometerListViewModel : ObservableObject
    {
        #region Members

        private readonly DataHandling _dataHandling = new DataHandling();
        /// <summary>
        /// Static, so every instance shares it, and each construction replaces it with the
        /// registered service, which may be null.
        /// </summary>
        private static IBluetoothManager? _bluetoothManager;
        private readonly INavigation _navigation;
        private readonly ContentPage _handle;
        private bool _plotData;
        private bool _hasData;

        [ObservableProperty]
        private ObservableCollection<BluetoothDeviceInfo> bluetoothDevices = [];

        [ObservableProperty]
        private string _addImageSource = string.Empty;

        [ObservableProperty]
        private string _connectionstatus;

        [ObservableProperty]
        private BluetoothDeviceInfo selectedDevice;

        #endregion Members

        #region Events

        public event Action HideDeviceDropdownRequested;

        #endregion Events

        #region Properties

        /// <summary>
        /// Filled in place by GetInclinometerItems rather than replaced, so a binding to this
        /// collection sees the Clear and Add changes.
        /// </summary>
        public ObservableCollection<DuxFileList> duxFileLists { get; set; } = [];

        #endregion Properties

        #region Constructor

        public InclinometerListViewModel(INavigation navigation, ContentPage handle, bool plotData)
        {
            NavigationPage.SetTitleIconImageSource(handle, "icon.png");

            _plotData = plotData;
            // In plot mode the add image becomes blank.png instead of new_dark.png, whose name the
            // tap handler treats as the add action.
            if (plotData)
                AddImageSource = "blank.png";
            else
                AddImageSource = "new_dark.png";

            _navigation = navigation;
            _handle = handle;
            GetInclinometerItems();

            _bluetoothManager = App.Services.GetService<IBluetoothManager>();
        }

        #endregion Constructor

        #region Command

        [RelayCommand]
        private async Task OnButtonClicked(string duxFilename)
        {
            DataHandling dataHandling = new DataHandling();
            // Takes the file in the data folder named after the entry. First throws
            // InvalidOperationException if there is none.
            var currentFilePath = Directory.GetFiles(dataHandling.GetInclinometerDataFolder()).Where(x => Path.GetFileName(x) == duxFilename + ".dux").First();

            // Any validation message blocks both plotting and surveying. All messages are shown
            // together, one per line.
            var validationErrors = DuxValidator.Validate(currentFilePath);

            if (validationErrors.Any())
            {
                ShowMessageAlert(string.Join(Environment.NewLine, validationErrors));
            }
            else
            {
                if (_plotData)
                {
                    // GetCurrData sets _hasData and is awaited, so the flag is set before it is read.
                    await Task.Run(() => GetCurrData(duxFilename));
                    await Task.Delay(200);

                    if (!_hasData)
                        ShowMessageAlert(AppResources.record_some_data, AppResources.ok, AppResources.no_readings);
                    else
                        NavigateToAnotherPage(new PlotDataPage(duxFilename, false), _navigation);
                }
                else
                {
                    // Comparing with false means a null manager, for which IsConnected yields
                    // null, does not stop the survey. Only a manager that reports disconnected
                    // does.
                    if (_bluetoothManager?.IsConnected == false)
                    {
                        ShowToastMessage(AppResources.communication_error);
                        return;
                    }

                    // A bookmarked file goes to StartSurveyPopupPage over this page. Any other
                    // file starts SurveyPage with its three flags false and a last argument of 0.
                    if (_dataHandling.IsFileBookmarked(duxFilename))
                        NavigateToAnotherPage(new StartSurveyPopupPage(_handle, duxFilename), _handle);
                    else
                        NavigateToAnotherPage(new SurveyPage(duxFilename, false, false, false, 0), _navigation);
                }
            }
        }

        [RelayCommand]
        private void OnLongPressed(string duxFilename)
        {
            // Keeps the text before the first dot, so "INC7.dux" gives "INC7", and a name without
            // a dot is used whole. The bookmark check still gets the unsplit name.
            string serial = duxFilename.Split(['.'])[0];

            if (_dataHandling.IsFileBookmarked(duxFilename))
                ShowMessageAlert(string.Format(AppResources.survey_bookmark_clear, serial), AppResources.ok, AppResources.no_readings);
            else
                NavigateToAnotherPage(new AddInclinometerPage(true, serial), _navigation);
        }

        [RelayCommand]
        private void OnTapGestureRecognizer_Tapped(string imageName)
        {
            // Any other image name falls through and does nothing.
            switch (imageName)
            {
                case "ic_action_overflow_dark":
                    NavigateToAnotherPage(new OptionPopupPage(_handle), _handle);
                    break;

                case "new_dark":
                    NavigateToAnotherPage(new AddInclinometerPage(), _navigation);
                    break;

                case "navigation_cancel_dark":
                    NavigateToAnotherPage(new BasePage(), _navigation);
                    break;
            }
        }

        #endregion Command

        #region Private Function

        private void GetInclinometerItems()
        {
            string[] duxList = _dataHandling.GetDuxFiles();
            // With no files the method returns before Clear, so the collection is left as it was.
            if (duxList.Length == 0)
                return;

            // Sorts with the default string comparer, which is culture-sensitive, so the list
            // order follows the current culture.
            Array.Sort(duxList);

            duxFileLists.Clear();

            foreach (string file in duxList)
            {
                DuxFileList item = new DuxFileList
                {
                    DuxFilename = file,
                };
                duxFileLists.Add(item);
            }
        }

        public async Task GetCurrData(string filename)
        {
            try
            {
                await Task.Run(async () =>
                {
                    string plotData = await _dataHandling.GetInclinometerFileDataAsync(filename);

                    // Null or empty file content counts as no data.
                    if (string.IsNullOrEmpty(plotData))
                        _hasData = false;
                    else
                        _hasData = true;
                });
            }
            catch (Exception)
            {
                // Any read failure also counts as no data, so the tap handler shows the
                // no-readings alert instead of the plot.
                _hasData = false;
            }
        }

        #endregion Private Function
    }
}
