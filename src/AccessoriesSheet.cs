/*
 * Opens the per-type accessory sheet from a category button. The button's Tag integer picks an
 * accessory type, and the vehicle's accessories of that type are handed to the Accessory sheet. If
 * that type has a camera path, it plays while the sheet transition runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class AccessoriesSheet : SSMenuSheet
{
    public AccessorySheet Accessory;
    public CameraPathAnimator ToMisc;
    public CameraPathAnimator ToBeacons;
    public CameraPathAnimator ToExhaust;
    public CameraPathAnimator ToBullbar;
    public CameraPathAnimator ToSunshade;

    #region Public Properties
    private VehicleInputManager _vim;
    public VehicleInputManager VIM { get { return _vim; } set { _vim = value; } }
    #endregion

    public void OnAccessory()
    {
        // The pressed button's Tag.IntValue is cast to AccessoryType, so each category button's
        // tag must hold the matching enum value.
        var tag = UIButton.current.GetComponent<Tag>();

        List<AccessoryProperties> accessories = new List<AccessoryProperties>();
        foreach (AccessoryProperties a in _vim.Accessories)
        {
            if (a.Type == (AccessoryType)tag.IntValue) accessories.Add(a);
        }

        // Types with no case below leave anim null, so the sheet opens with the default
        // TransitionTime and no camera move.
        CameraPathAnimator anim = null;
        switch ((AccessoryType)tag.IntValue)
        {
            case AccessoryType.eBeacons: anim = ToBeacons; break;
            case AccessoryType.eBullbar: anim = ToBullbar; break;
            case AccessoryType.eExhaust: anim = ToExhaust; break;
            case AccessoryType.eMisc: anim = ToMisc; break;
            case AccessoryType.eSunshade: anim = ToSunshade; break;
        }

        Accessory.Accessories = accessories;
        Accessory.AccessoryType = (AccessoryType)tag.IntValue;
        Accessory.PrevAnim = anim;

        // The camera path starts only when ActivateSheet reports that the switch happened, and its
        // duration is passed as the transition time.
        if (_manager.ActivateSheet(Accessory, false, anim != null ? anim.animationDuration : TransitionTime)) {
            if (anim != null) {
                anim.PlayForward();
            }
        }
    }
}
