using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Plugin.Maui.Audio;
using MelneLin.MVVM.Models;
using MelneLin.Resources.String;
using MelneLin.Services.DataBase;

namespace MelneLin.MVVM.ViewModels;

[Preserve(AllMembers = true)]
public partial class SoundPopupViewModel : ObservableObject
{
    /// <summary>
    /// Popup that hosts this view model; ButtonClicked closes it on both OK and Cancel.
    /// </summary>
    private readonly Popup _handle;
    SoundPopupModelDB _soundPopupModelDB = new SoundPopupModelDB();
	private SoundPopupModel _soundPopupModel = new SoundPopupModel();
	[ObservableProperty]
    private bool _chime;
    [ObservableProperty]
    private bool _dings;
    [ObservableProperty]
    private bool _foghorn;
    [ObservableProperty]
    private bool _soundOn;
    [ObservableProperty]
    private bool _isSoundEnabled;

    IAudioPlayer? _player; // for controlling the player to play or stop playing the file
	/// <summary>
	/// True until the first radio-button event after construction, so the change made while loading
	/// the saved choice plays no sample.
	/// </summary>
	private bool _isFirstTime;

	#region Constructor

	/// <summary>
	///     public constructor for Sound Popup Model View Popup
	/// </summary>
	/// <param name="popup"></param>
	public SoundPopupViewModel(Popup popup)
    {
        _handle = popup;
		_isFirstTime = true;
		// Not awaited: the properties fill in after the constructor returns, once the row with ID
		// 1 has been read.
		GetSoundSelection();
    }

    #endregion

    #region Methods to handle UI Events

    /// <summary>
    /// Method to link to Ok and Cancel button - Send result back to Survey page
    /// </summary>
    /// <param name="buttonName"></param>
    [RelayCommand]
    public void ButtonClicked(string buttonName)
    {
        // Only OK saves; any other button closes the popup and discards the changes.
        if (buttonName == AppResources.ok)
        {
            SaveItem();
        }
        _handle.Close();
	}

    /// <summary>
    /// Method to handle event when user click check box
    /// </summary>
    [RelayCommand]
    public async Task onCheckboxChecked(string buttonName) {
        if (this.SoundOn) {
            IsSoundEnabled = true;
				// Reloads row 1 so switching sound back on restores the saved sound instead of a
				// default.
				_soundPopupModel = await _soundPopupModelDB.GetItemAsync(1);
                // No saved row yet: chime is the default choice.
                if (_soundPopupModel == null) {
					this.Chime = true;
					this.Dings = false;
					this.Foghorn = false;
				}
				else {
					// A saved row with sound off leaves the radio buttons as they are.
					if (_soundPopupModel.IsSoundOn)
					{
						switch (_soundPopupModel.SelectedSound)
						{
							case "chime":
								this.Chime = true;
								this.Foghorn = false;
								this.Dings = false;
								break;

							case "foghorn":
								this.Chime = false;
								this.Foghorn = true;
								this.Dings = false;
								break;

							case "dings":
								this.Chime = false;
								this.Foghorn = false;
								this.Dings = true;
								break;
						}
					}
				}
			}
		else {
			IsSoundEnabled = false;
			this.Chime = false;
			this.Dings = false;
			this.Foghorn = false;
		}
	}
    

    /// <summary>
    /// Event to handle when user click Radio Button
    /// </summary>
    /// <param name="buttonText"></param>
    [RelayCommand]
    public async Task onRadioboxChecked(string buttonText)
    {
        // With sound off, a radio event only clears the first-time flag and plays nothing.
        if (!IsSoundEnabled)
        {
			_isFirstTime = false;
			return;
        }
        else if (_isFirstTime) {
            _isFirstTime = false;
            return;
        }
		
		Stream audioStream;

        // Anything other than Chime or Dings, including no selection, plays the foghorn sample.
        if (this.Chime)
        {
			var audioManager = AudioManager.Current;
			audioStream = await FileSystem.OpenAppPackageFileAsync("chime.wav");
			_player = audioManager.CreatePlayer(audioStream);
		}
        else if (this.Dings)
        {
			var audioManager = AudioManager.Current;
			audioStream = await FileSystem.OpenAppPackageFileAsync("dings.wav");
			_player = audioManager.CreatePlayer(audioStream);
		}
        else {
			var audioManager = AudioManager.Current;
			audioStream = await FileSystem.OpenAppPackageFileAsync("foghorn.wav");
			_player = audioManager.CreatePlayer(audioStream);
		}

		_player.Play();

		// Plays only the first 200 ms of the file, then stops it.
		await Task.Delay(200); // wait 200 milliseconds on UI thread

		_player.Stop();
		_player.Dispose();
		audioStream.Dispose();
	}

	#endregion

	#region Database

	/// <summary>
	/// Method to save data to sqLite table. It only call once and data will be loaded automatically 
	/// from database next time. 
	/// </summary>
	private async void SaveItem() {
        //Save data to sqlite table:
        if (this.SoundOn)
		{
			if (this.Chime)
			{
				// Every save uses ID 1, so the table keeps a single settings row.
				await _soundPopupModelDB.SaveItemAsync(
					new SoundPopupModel
					{
						ID = 1,
						SelectedSound = "chime",
						IsSoundOn = this.SoundOn,
						Done = true
					});
			}
            else if (this.Dings)
			{
				await _soundPopupModelDB.SaveItemAsync(
					new SoundPopupModel
					{
						ID = 1,
						SelectedSound = "dings",
						IsSoundOn = this.SoundOn,
						Done = true
					});
			}
			else
			{
				await _soundPopupModelDB.SaveItemAsync(
					new SoundPopupModel
					{
						ID = 1,
						SelectedSound = "foghorn",
						IsSoundOn = this.SoundOn,
						Done = true
					});
			}
		}
        else { // if sound off
			// With sound off the sound name is saved as an empty string; loading ignores it
			// because IsSoundOn is false.
			await _soundPopupModelDB.SaveItemAsync(
				new SoundPopupModel
				{
					ID = 1,
					SelectedSound = "",
					IsSoundOn = this.SoundOn,
					Done = true
				});
		}
    }

	/// <summary>
	/// Method to load data from database and display it on screen
	/// </summary>
	private async void GetSoundSelection()
	{
		//Load data from sqlite table:
		_soundPopupModel = await _soundPopupModelDB.GetItemAsync(1);
		if (_soundPopupModel == null) //first time use sound - offer default.
		{
			this.SoundOn = true;
			this.Chime = true;
			this.Dings = false;
			this.Foghorn = false;
		}
		else
		{
			if (_soundPopupModel.IsSoundOn)
			{
				// A name other than the three known sounds sets no property, leaving SoundOn and
				// the radio buttons at their defaults.
				switch (_soundPopupModel.SelectedSound)
				{
					case "chime":
						this.SoundOn = true;
						this.Chime = true;
						this.Foghorn = false;
						this.Dings = false;
						break;

					case "foghorn":
						this.SoundOn = true;
						this.Chime = false;
						this.Foghorn = true;
						this.Dings = false;
						break;

					case "dings":
						this.SoundOn = true;
						this.Chime = false;
						this.Foghorn = false;
						this.Dings = true;
						break;
				}
			}
            else
            { //sound = off
				// Sound is off, so no radio event needs to be swallowed as the first one.
				this._isFirstTime = false;
				this.SoundOn = false;
			}
		}
	}

	#endregion
}
