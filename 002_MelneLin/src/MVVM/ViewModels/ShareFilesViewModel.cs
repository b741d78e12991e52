/*
 * Lets the user share every file in the outbox through the platform share sheet, or delete them
 * all. ButtonClick picks the action by comparing the tapped button's text with the localized share
 * and empty-outbox strings. Both actions first read the outbox file list, so an empty outbox gets
 * its own message. The page handle given to the constructor is used for navigation and to open the
 * options popup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelneLin.Helper;
using MelneLin.MVVM.Views;
using MelneLin.Resources.String;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
internal partial class ShareFilesViewModel : ObservableObject
{
    private ContentPage _handle;

    [RelayCommand]
    private void ButtonClick(string btnText)
    {
        // Matching is by displayed text, so the button labels must be exactly these resource
        // strings; any other text does nothing.
        if (btnText == AppResources.share)
        {
            ShareFile();
        }
        else if (btnText == AppResources.empty_outbox)
        {
            DeleteFiles();
        }
    }

    [RelayCommand]
    private void OnTapGestureRecognizer_Tapped(string imageName)
    {
        switch (imageName)
        {
            case "navigation_cancel_dark":
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _handle.Navigation);
                break;

            case "ic_action_overflow_dark":
                ConstantsHelpers.NavigateToAnotherPage(new OptionPopupPage(_handle), _handle);
                break;
            // Any unrecognized image name also returns to the base page.
            default:
                ConstantsHelpers.NavigateToAnotherPage(new BasePage(), _handle.Navigation);
                break;
        }
    }

    private DataHandling _dataHandling = new DataHandling();

    public ShareFilesViewModel(ContentPage handle)
    {
        NavigationPage.SetTitleIconImageSource(handle, "icon.png");
        _handle = handle;
    }

    public async void ShareFile()
    {
        try
        {
            var shareFiles = new List<ShareFile>();

            var files = await _dataHandling.GetOutboxFilesAsync();
            if (files.Length == 0)
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.share_no_file, null);
                return;
            }
            foreach (var file in files)
            {
                // Each outbox entry becomes one attachment, so all files go out in a single share
                // request.
                shareFiles.Add(new ShareFile(file));
            }
            var shareFileRequest = new ShareMultipleFilesRequest();
            shareFileRequest.Title = AppResources.share;
            shareFileRequest.Files = shareFiles;
            // A failed share is shown to the user with its error.
            await Share.RequestAsync(shareFileRequest);
        }
        catch (Exception ex)
        {
            ConstantsHelpers.ShowMessageAlert(ex.Message, null, AppResources.error);
        }
    }

    public async void DeleteFiles()
    {
        try
        {
            var filesList = await _dataHandling.GetOutboxFilesAsync();
            if (filesList.Length == 0)
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.delete_no_file, null);
                return;
            }

            // Reached only when the outbox was not empty; a false result and an exception both
            // show the same delete-failed alert.
            var result = await _dataHandling.DeleteAllOutBoxFilesAsync();
            if (result)
            {
                ConstantsHelpers.ShowMessageAlert(AppResources.output_files_deleted, null);
                return;
            }

            ConstantsHelpers.ShowMessageAlert(AppResources.output_file_delete_failed, null);
        }
        catch (Exception)
        {
            ConstantsHelpers.ShowMessageAlert(AppResources.output_file_delete_failed, null);
        }
    }
}
