/*
 * Serves a page that charts one survey file. The constructor sets the file name, the
 * corrected-mode flag and the host page, and every command reuses them. Button commands open a
 * matching plot page for that file. GetCurrData reports whether the file yields any text.
 */
using MelneLin.MVVM.Models;
using MelneLin.MVVM.Views;
using MelneLin.Helper;
using MelneLin.Resources.String;
using System;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using static MelneLin.Helper.ConstantsHelpers;
using System.Threading.Tasks;

namespace MelneLin.MVVM.ViewModels
{
	[Preserve(AllMembers = true)]
	public partial class PlotDataViewModel : ObservableObject
	{
		#region Constructor

		/// <summary>
		/// Also sets the title icon on the host page's navigation bar.
		/// </summary>
		public PlotDataViewModel(ContentPage handle, string fileName, bool correctedmode)
		{
			NavigationPage.SetTitleIconImageSource(handle, "icon.png");
			_handle = handle;
			_fileName = fileName;
			_correctedmode = correctedmode;
		}

		#endregion

		#region Data Members

		private ContentPage _handle;
		private string _fileName;
		private bool _correctedmode;

		#endregion

		#region Commands

		[RelayCommand]
		private void OnTapGestureRecognizer_Tapped(String imageName)
		{
			// Any other image name does nothing.
			if (imageName == "ic_action_overflow_dark")
			{
				// Unlike the button pages, this navigates from the page itself rather than from
				// its Navigation.
				NavigateToAnotherPage(new OptionPopupPage(_handle, null), _handle);
			}
		}

		#endregion

		#region ButtonClickCommand

		[RelayCommand]
		private void ButtonClick(String btnText)
		{
			try
			{
				// Matching is against the localized resource strings, so the button text must
				// equal the current culture's value exactly; unmatched text does nothing.
				if (btnText == AppResources.done)
				{
					NavigateToAnotherPage(new BasePage(), _handle.Navigation);
				}
				else if (btnText == AppResources.checksum)
				{
					NavigateToAnotherPage(new PlotChecksumPage(_fileName), _handle.Navigation);
				}
				else if (btnText == AppResources.change_from_initial)
				{
					NavigateToAnotherPage(new PlotChangeIntialPage(_fileName), _handle.Navigation);
				}
				else if (btnText == AppResources.change_from_last)
				{
					NavigateToAnotherPage(new PlotChangeLastPage(_fileName), _handle.Navigation);
				}
				else if (btnText == AppResources.profile_data)
				{
					NavigateToAnotherPage(new PlotProfileDataPage(_fileName), _handle.Navigation);
				}
				else if (btnText == AppResources.view_data)
				{
					// Only the view-data page receives the corrected-mode flag.
					NavigateToAnotherPage(new PlotViewDataPage(_fileName, _correctedmode), _handle.Navigation);
				}
			}
			catch (Exception ex)
			{
				// Any navigation failure shows the no-readings alert.
				ShowMessageAlert(AppResources.complete_a_survey, AppResources.ok, AppResources.no_readings);
			}
		}

		#endregion

		#region Data Handle

		private DataHandling _dataHandling = new DataHandling();

		public async Task<bool> GetCurrData()
		{
			try
			{
				// The read runs on a thread-pool thread, away from the UI thread.
				return await Task.Run(async () =>
				{
					String surveyText = await _dataHandling.GetInclinometerFileDataAsync(_fileName, 0);

					//Mark inst. if something went totally wrong!
					if (string.IsNullOrEmpty(surveyText))
					{
						return false;
					}
					return true;
				});
			}
			catch (Exception ex)
			{
				// A failed read counts the same as an empty file.
				return false;
			}
		}

		#endregion
	}
}
