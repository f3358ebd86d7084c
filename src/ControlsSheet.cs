/*
 * Lets the player pick steering input and gearbox type from toggle groups before starting the
 * game. Activation checks the toggles for the saved modes. Each toggle change recolors its widget,
 * and the newly selected toggle stores its Tag value. The next button saves if needed, plays the
 * engine sound and loads IW_World through the loading sheet.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ControlsSheet : MenuSheet
{
	public UIToggle[] PlayerInput;
	public UIToggle[] Gearbox;
	public Color SelectedColor;
	public Color DeSelectedColor;
	public UILabel SteeringLbl, GearboxLbl;
	public AudioClip StartEngine;
	public MenuSheet Loadlevel;

	private bool _changed;

	public override void ActivateSheet ()
	{
		base.ActivateSheet ();
		// Both toggle arrays are indexed by enum value, so their order must match InputMode and
		// GearboxType.
		this.PlayerInput [(int)_local.InputMode].value = true;
		var tag = this.PlayerInput [(int)_local.InputMode].GetComponent<Tag> ();
		SteeringLbl.text = tag.StringValue;

        // A gearbox of eNone becomes automatic before it is used as an index; that default is
        // saved only if a later change sets _changed.
        if (_local.Gearbox == GearboxType.eNone) _local.Gearbox = GearboxType.eAutomatic;

		Gearbox [(int)_local.Gearbox].value = true;
		tag = Gearbox [(int)_local.Gearbox].GetComponent<Tag> ();
		GearboxLbl.text = tag.StringValue;
	}

	public override void OnNextButton ()
	{
		if (_changed) _local.Save (_data);
		NGUITools.PlaySound (StartEngine, 0.5f);
        Globals.NextLevelName = "IW_World";
		_manager.ActivateSheet (Loadlevel, true, 0.0f);
	}

	public void OnPlayerInputChanged ()
	{
		// Events that arrive while the sheet is hidden are ignored; a toggle that turns off is
		// only recolored.
		if (!_sheetVisible) return;
		UIToggle.current.gameObject.GetComponent<WidgetHelper> ().Widgets [0].color = UIToggle.current.value ? SelectedColor : DeSelectedColor;
		if (!UIToggle.current.value) return;
		Tag tag = UIToggle.current.GetComponent<Tag> ();
		_local.InputMode = (InputMode)tag.IntValue;
		SteeringLbl.text = tag.StringValue;
		_changed = true;
	}

	public void OnGearboxChanged ()
	{
		if (!_sheetVisible) return;
		UIToggle.current.gameObject.GetComponent<WidgetHelper> ().Widgets [0].color = UIToggle.current.value ? SelectedColor : DeSelectedColor;
		if (!UIToggle.current.value) return;
		Tag tag = UIToggle.current.GetComponent<Tag> ();
		_local.Gearbox = (GearboxType)tag.IntValue;
		GearboxLbl.text = tag.StringValue;
		_changed = true;
	}
}
