/*
 * Shows a popup that hands survey results and their metadata to a view model built from the caller
 * page's navigation. Each button press is forwarded to that view model's command, with the
 * button's text as the parameter.
 */
using System.Collections.Generic;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using MelneLin.MVVM.Models;
using MelneLin.MVVM.ViewModels;

namespace MelneLin.MVVM.Views;

public partial class HaltingSurveyPopupPage : Popup
{
	public HaltingSurveyPopupPage(ContentPage handle, Dictionary<double, SurveyData> data, int records, string filename, string username, string serialNumber, int passCount)
	{
		var viewModel = new HaltingSurveyPopupViewModel(this, handle.Navigation);
		viewModel.SurveyData = data;
		viewModel.NoOfRecords = records;
		viewModel.Filename = filename;
		viewModel.SerialNumber = serialNumber;
		viewModel.Username = username;
		viewModel.PassCount = passCount;

		InitializeComponent();

		BindingContext = viewModel;
	}

	void Button_Clicked(System.Object sender, System.EventArgs e)
	{
		// Clicks are ignored if the binding context is no longer this view model.
		if (BindingContext is HaltingSurveyPopupViewModel viewModel)
		{
			// The handler must only be attached to Button controls, or this cast throws.
			var button = (Button)sender;
			viewModel.ButtonClickedCommand.Execute(button.Text);
		}
	}
}
