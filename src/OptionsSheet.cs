/*
 * Options page that copies the local player's settings into sliders and toggles when shown and
 * writes user changes back. Handlers act only after the fade-in, so the values set in
 * ActivateSheet do not count as changes. Volume changes apply at once; the quality level is
 * applied and everything is saved only on leaving through the back button, and only if something
 * changed. A development panel, shown in beta builds, requests a fires and funds grant from the
 * server.
 */
using UnityEngine;
using System.Collections.Generic;

public class OptionsSheet : MenuSheet {

	public UISlider Music;
	public UISlider SoundFx;
	public UIToggle[] PlayerInput;
	public UIToggle[] Quality;
	public UIToggle[] Gearbox;
	public UIToggle Traffic;
	public GameObject Development;
	public Color SelectedColor;
	public Color DeSelectedColor;

	public DepotConfigurator DepConf;

	bool _changed;
	AudioSource _menuAudio;
	/// <summary>
	/// Quality when the sheet was opened, compared on exit to decide whether Unity's quality level
	/// must be set again.
	/// </summary>
	Quality _quality;

	protected override void Start()
	{
		base.Start();

		Development.SetActive(Globals.Beta);
    }

	protected override void Update()
	{
		base.Update ();
	}

	public override void ActivateSheet()
	{
		base.ActivateSheet();

		Music.value = _local.MusicVolume;
		SoundFx.value = _local.SoundFxVolume;
		PlayerInput[(int)_local.InputMode].value = true;
		Quality[(int)_local.GameQuality].value = true;

		// eNone selects the first gearbox toggle instead of indexing by its value.
		if (_local.Gearbox == GearboxType.eNone)
			Gearbox[0].value = true;
		else
			Gearbox[(int)_local.Gearbox].value = true;

		_quality = _local.GameQuality;
		// The traffic toggle is inverted: checked means traffic off.
		Traffic.value = !_local.Traffic;
	}

	public override void OnPrevButton()
	{
		// The base switch runs first, and settings are saved afterward whether or not the manager
		// accepted the switch.
		base.OnPrevButton();

		if (_changed)
		{
			if (_quality != _local.GameQuality)
			{
				int q;
				// Low maps to Unity quality level 0 and every other setting to level 1, the same
				// levels chosen at first start.
				if (_local.GameQuality == global::Quality.eLow)
					q = 0;
				else
					q = 1;
				QualitySettings.SetQualityLevel(q, true);
            }

            TweenVolume tv = GetMenuAudio().GetComponent<TweenVolume>();
            if (tv)
            {
                // The menu music fade now starts from the new music level.
                tv.from = _local.MusicVolume;
            }

            _local.Save(_data);
		}
	}

	public void OnMusicVolumeChanged()
	{
		if (_sheetVisible)
		{
            _changed = true;

            _local.MusicVolume = UIProgressBar.current.value;

            GetMenuAudio().volume = _local.MusicVolume;
		}
	}

	public void OnSoundFXVolumeChanged()
	{
		if( _sheetVisible)
		{
			_changed = true;

			_local.SoundFxVolume = UIProgressBar.current.value;

			DepConf.SetSoundVolume(_local.SoundFxVolume);
		}
	}

	public void OnPlayerInputChanged()
	{
		if (!_sheetVisible)
			return;

		// The toggle's first widget is tinted on both check and uncheck, but only the toggle that
		// becomes checked updates the setting.
		UIToggle.current.GetComponent<WidgetHelper> ().Widgets [0].color = (UIToggle.current.value) ? SelectedColor : DeSelectedColor;
		
		if (!UIToggle.current.value)
			return;

		// The tag supplies both the enum value and the notification text.
		Tag tag = UIToggle.current.GetComponent<Tag> ();

		_local.InputMode = (InputMode)tag.IntValue;
		_manager.Notification.Add(tag.StringValue, false);

		_changed = true;
	}

	public void OnGameQualityChanged()
	{
		if (!_sheetVisible)
			return;

		UIToggle.current.GetComponent<WidgetHelper> ().Widgets [0].color = (UIToggle.current.value) ? SelectedColor : DeSelectedColor;
		
		if (!UIToggle.current.value)
			return;

		Tag tag = UIToggle.current.GetComponent<Tag> ();

		_local.GameQuality = (Quality)tag.IntValue;
		_manager.Notification.Add (tag.StringValue, false);

		_changed = true;
	}

	public void OnGearboxChanged()
	{
		if (!_sheetVisible)
			return;

		UIToggle.current.GetComponent<WidgetHelper> ().Widgets [0].color = (UIToggle.current.value) ? SelectedColor : DeSelectedColor;

		if (!UIToggle.current.value)
			return;

		Tag tag = UIToggle.current.GetComponent<Tag> ();

		_local.Gearbox = (GearboxType)tag.IntValue;
		_manager.Notification.Add (tag.StringValue, false);

		_changed = true;
	}

    /// <summary>
    /// Finds the menu music source once through the _GameManager_ object name and caches it.
    /// </summary>
    AudioSource GetMenuAudio()
    {
        if (_menuAudio == null)
        {
            _menuAudio = GameObject.Find("_GameManager_").GetComponent<AudioSource>();
        }

        return _menuAudio;
    }

	public void OnTrafficChanged()
	{
		if (!_sheetVisible)
			return;

		UIToggle.current.GetComponent<WidgetHelper> ().Widgets [0].color = (UIToggle.current.value) ? SelectedColor : DeSelectedColor;

		_changed = true;

		_local.Traffic = !UIToggle.current.value;

		if (_local.Traffic)
			_manager.Notification.Add("交通'开'", false);
		else
			_manager.Notification.Add("交通'关'", false);
	}

	/// <summary>
	/// Development request sending the profile, the current vehicle, fires 0 and funds 5000.
	/// </summary>
	public void AddFires()
	{
        Dictionary<string, object> args = new Dictionary<string, object>();
        args.Add("id", _local.ActiveProfile.ID);
        args.Add("vid", _local.VehicleID);
        args.Add("fires", 0);
        args.Add("funds", 5000);
        _api.SendRequest("/devadd/", args, DevFireCallback);
	}

    void DevFireCallback(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            int fires = SSTools.GetDictInt("fires", r.Dict);
            int tfires = SSTools.GetDictInt("total_fires", r.Dict);

            VehicleProperties vehicle = _data.GetVehicle(_local.VehicleID);

            // The notification shows the difference from the locally known count before it is
            // overwritten: a server count of 12 against a local 10 shows +2.
            _manager.Notification.Add("+" + (fires - vehicle.Fires).ToString() + " fires added!", true);

            vehicle.Fires = fires;
            _local.Fires = tfires;

            _local.Funds = SSTools.GetDictInt("funds", r.Dict);

            // Marking the sheet changed makes the new totals save when leaving through the back
            // button.
            _changed = true;
        }
    }
}
