/*
 * Edits advanced settings on the local player: steering sensitivity, day/night, rain, shadow and
 * mirror modes, and deletion of the cloud save. Each button cycles its integer mode with a modulo,
 * updates its icon, posts a notification and sets _changed. Leaving through the back button
 * applies shadows to the main light and saves, but only when something changed. Deleting opens the
 * cloud saved game, deletes it, clears the local save key and switches to the exit sheet.
 */
using UnityEngine;

public class AdvOptionsSheet : MenuSheet
{
	public UISlider SteeringSensitivity;
	public UILabel SensitivityLbl;
	public UIButton DayNightBtn;
    public UIButton RainBtn;
    public Light MainLight;
    public UIButton ShadowsBtn;
    public UIButton MirrorsBtn;
    public UIButton DeleteCloudSave;
    public MenuSheet ExitGame;

    private bool _changed;

	public override void OnFadeInStarted ()
	{
		base.OnFadeInStarted ();
		// Sensitivity is stored in the range 0 to 2 and the slider runs from 0 to 1. Example: a
		// stored 1.0 puts the slider at 0.5 and the label at 100.00%.
		SteeringSensitivity.value = _local.SSensitivity / 2.0f;
		SensitivityLbl.text = (_local.SSensitivity * 100.0f).ToString ("N") + "%";
        SetDayNightIcon(_local.DayNightType);
        SetRainIcon(_local.RainMode);
        SetShadowIcon (_local.ShadowMode);
        SetMirrorIcon(_local.MirrorMode);
        DeleteCloudSave.isEnabled = _local.Services;
        // The delete button's enabled state follows cloud services, but the button is hidden on
        // every fade-in.
        DeleteCloudSave.gameObject.SetActive(false);
        // Cleared so that opening and leaving without edits does not save.
        _changed = false;
	}

	public void OnSensitivityChanged() {
		var pb = UIProgressBar.current;
		var v  = pb.value;
		// Slider value v maps to a sensitivity of 2v, shown as 200v percent. Example: v = 0.75
		// stores 1.5 and shows 150.00%.
		SensitivityLbl.text = (v * 200.0f).ToString ("N") + "%";
        _local.SSensitivity = v * 2.0f;
        _changed = true;
	}

	public override void OnPrevButton ()
	{
        if (_changed)
        {
            // The light's shadows are set only here, so toggling ShadowMode takes effect on the
            // main light when the sheet is left.
            MainLight.shadows = _local.IsShadows() ? LightShadows.Soft : LightShadows.None;
            _local.Save(_data);
        }
		base.OnPrevButton ();
	}

	public void OnDayNightButton ()
	{
		_changed = true;
		_local.DayNightType++;
		// Cycles 0, 1, 2, 0, matching the Time_Auto, Time_Day and Time_Night icons.
		_local.DayNightType = _local.DayNightType % 3;

        SetDayNightIcon(_local.DayNightType);

		if (_local.DayNightType == 0) _manager.Notification.Add ("动态昼夜循环", true);
		else if (_local.DayNightType == 1) _manager.Notification.Add ("总是白天", true);
		else if (_local.DayNightType == 2) _manager.Notification.Add ("总是晚上", true);
	}

    public void OnRainButton() {
        _changed = true;
        _local.RainMode++;
        // Alternates between 0 and 1, matching the Rain_Button and Clouds_Button icons.
        _local.RainMode %= 2;

        SetRainIcon(_local.RainMode);

        if (_local.RainMode == 0)
            _manager.Notification.Add("动态雨雪", true);
        else if (_local.RainMode == 1) 
            _manager.Notification.Add("不下雨不下雪", true);
    }

    private void SetDayNightIcon(int type) {
        // A value outside 0 to 2 leaves the sprite unchanged.
        if (type == 0) DayNightBtn.normalSprite = "Time_Auto";
        else if (type == 1) DayNightBtn.normalSprite = "Time_Day";
        else if (type == 2) DayNightBtn.normalSprite = "Time_Night";
    }

    private void SetRainIcon(int type) {
        if (type == 0) RainBtn.normalSprite = "Rain_Button";
        else if (type == 1) RainBtn.normalSprite = "Clouds_Button";
    }

    private void SetShadowIcon(int type) {
        if (type == 0) ShadowsBtn.normalSprite = "Default_Shadows";
        else if (type == 1) ShadowsBtn.normalSprite = "Shadows_On";
        else if (type == 2) ShadowsBtn.normalSprite = "Shadows_Off";
    }

    private void SetMirrorIcon(int type) {
        if (type == 0) MirrorsBtn.normalSprite = "Default_Mirrors";
        else if (type == 1) MirrorsBtn.normalSprite = "Mirrors_On";
        else if (type == 2) MirrorsBtn.normalSprite = "Mirrors_Off";
    }

    public void OnShadowButton() {
        _changed = true;
        _local.ShadowMode++;
        // Cycles 0, 1, 2: default, forced on and forced off, as the icon names show.
        _local.ShadowMode %= 3;

        SetShadowIcon(_local.ShadowMode);

        if (_local.ShadowMode == 0) 
            _manager.Notification.Add("默认阴影", false);
        else if (_local.ShadowMode == 1) 
            _manager.Notification.Add("强制打开阴影", false);
        else if (_local.ShadowMode == 2) 
            _manager.Notification.Add("强制关闭阴影", false);
    }

    public void OnMirrorsButton()
    {
        _changed = true;
        _local.MirrorMode++;
        // Cycles the same three states as shadows: default, forced on and forced off.
        _local.MirrorMode %= 3;

        SetMirrorIcon(_local.MirrorMode);

        if (_local.MirrorMode == 0) 
            _manager.Notification.Add("默认镜像", false);
        else if (_local.MirrorMode == 1) 
            _manager.Notification.Add("强制打开镜像", false);
        else if (_local.MirrorMode == 2) 
            _manager.Notification.Add("强制关闭镜像", false);
    }

    public void OnPrivacyPolicyButton() {
        Application.OpenURL(Globals.PRIVACY_URL);
    }

    public void OnDeleteCloudButton() {
        MessageManager.Instance.AddMessage("Delete your local and cloud save game?", "Warning", delegate {
            // The confirm callback deletes only when cloud services are on; otherwise confirming
            // does nothing.
            if (_local.Services) DeleteGameData(Globals.CloudSaveName);
        }, "Delete & Exit game");
    }

    private void DeleteGameData(string filename)
    {
        GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
        // Delete needs the saved game's metadata, so the file is opened first, with conflicts
        // resolved by longest playtime, and DeleteSavedGame receives the result.
        savedGameClient.OpenWithAutomaticConflictResolution(filename,
            GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
            GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseLongestPlaytime,
            DeleteSavedGame);
    }

    public void DeleteSavedGame(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game)
    {
        if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success) {
            GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
            savedGameClient.Delete(game);
            // The local PlayerPrefs "save" key is removed along with the cloud copy. _changed is
            // cleared so nothing is saved back, and then the exit sheet opens with no transition.
            PlayerPrefs.DeleteKey("save");
            _manager.Notification.Add("云保存删除成功!", true);
            _changed = false;
            _manager.ActivateSheet(ExitGame, false, 0);
        }
        else {
            _manager.Notification.Add("无法删除云存储!", true);
        }
    }
}
