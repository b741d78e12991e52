/*
 * Turns a scanned inclinometer QR code, given as a comma-separated string, into a move to a survey
 * page. GetInclinometer splits the text, builds a lookup name from the second and third fields,
 * and asks GetItem whether that record is already stored. If it is, the survey opens right away
 * with the file's bookmark state; otherwise SaveItems builds and stores a new record from the
 * fields before opening it. Every route, including an invalid code, ends in a page change through
 * the INavigation given to the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelneLin.Helper;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;
using ZXing;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class ScanQRCodeViewModel : ObservableObject
{
    private INavigation _navigation;

    /// <summary>
    /// Only the cancel image does anything; any other image name is ignored.
    /// </summary>
    [RelayCommand]
    private void OnTapGestureRecognizer_Tapped(string imageName)
    {
        if (imageName == "navigation_cancel_dark")
        {
            //Navigate back to base page page.
            ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _navigation);
        }
    }

    private readonly DataHandling _dataHandling = new DataHandling();

    public ScanQRCodeViewModel(INavigation navigation)
    {
        _navigation = navigation;
    }

    public async void GetInclinometer(string inclinoDetails)
    {
        var splitDetails = inclinoDetails.Split(',');
        // At least 16 fields are needed because SaveItems reads indexes up to 15, so shorter codes
        // are rejected and the user is sent back to the base page.
        if (splitDetails.Length < 16)
        {
            ConstantsHelpers.ShowMessageAlert(AppResources.invalid_qr_code, AppResources.ok, AppResources.invalid_qr_code);
            ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _navigation);
            return;
        }

        // For example, "x,North,INC7,..." gives "North-INC7"; field 0 is not used here.
        string itemName = splitDetails[1] + "-" + splitDetails[2];
        if (await GetItem(itemName))
        {
            if (_dataHandling.IsFileBookmarked(itemName))
            {
                ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(itemName, true, false, false, 0), _navigation);
            }
            else
                ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(itemName, false, false, false, 0), _navigation);

            return;
        }
        // Reached only when no usable record exists, including when the lookup threw.
        await SaveItems(splitDetails);
    }

    /// <summary>
    /// Treats a missing record, a record whose Inclinometer is empty, or any lookup exception as
    /// not found.
    /// </summary>
    private async Task<bool> GetItem(string itemName)
    {
        try
        {
            var inclinometerModel = await _dataHandling.GetInclinometerAsync(itemName);
            if (inclinometerModel == null)
            {
                return false;
            }
            if (inclinometerModel.Inclinometer == string.Empty)
            {
                return false;
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    //SaveItems
    private async Task SaveItems(string[] inclinoDetails)
    {
        try
        {
            var inclinometerModel = new Models.InclinometerModel();
            inclinometerModel.ID = 0;
            inclinometerModel.Site = inclinoDetails[1];
            inclinometerModel.Inclinometer = inclinoDetails[2];
            inclinometerModel.Description = inclinoDetails[3];
            // double.Parse throws on a non-numeric field; the catch below turns that into a
            // save-error alert, and nothing is saved.
            inclinometerModel.A0Direction = double.Parse(inclinoDetails[4]);

            inclinometerModel.DisplayUnit = inclinoDetails[15];
            inclinometerModel.DepthUnit = inclinoDetails[14];
            // Any display unit other than the feet resource string, including an empty field, is
            // stored as metric.
            if (inclinometerModel.DisplayUnit == AppResources.feet)
            {
                inclinometerModel.Unit = AppResources.english;
            }
            else
            {
                inclinometerModel.Unit = AppResources.metric;
            }
            inclinometerModel.Interval = double.Parse(inclinoDetails[7]);
            inclinometerModel.TopDepth = double.Parse(inclinoDetails[5]);
            inclinometerModel.BottomDepth = double.Parse(inclinoDetails[6]);           

            var result = await _dataHandling.SaveInclinometerAsync(inclinometerModel, false, inclinometerModel.Inclinometer, inclinometerModel.Inclinometer);
            if (result)
            {
                // The survey name is rebuilt as Site-Inclinometer, the same name GetInclinometer
                // looks up on the next scan of this code.
                ConstantsHelpers.NavigateToAnotherPage(new SurveyPage(inclinometerModel.Site + "-" + inclinometerModel.Inclinometer, false, false, false, 0), _navigation);
            }
            else
                ConstantsHelpers.ShowMessageAlert(AppResources.save_error, null);

        }
        catch (Exception ex)
        {
            ConstantsHelpers.ShowMessageAlert(AppResources.save_error + Environment.NewLine + ex.Message, null);
        }
    }   
}
