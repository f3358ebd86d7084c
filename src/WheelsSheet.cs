/*
 * ActivateSheet tags each toggle with its wheel and sets up the buy button for the fitted one;
 * every later selection goes through UpdateBuySellInfo, which also previews the wheel on VIM.
 * OnBuySellButton posts the chosen ID to /buyitem/, and BuyItemCallback takes the new funds and
 * item ID from the reply, marks that wheel owned and refreshes the sprites. Leaving the sheet
 * saves the profile and puts ActiveWheel back on the model, so a preview of an unbought wheel does
 * not stay.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Garage screen for the wheels of the vehicle in the garage. Each toggle in WheelMods maps by index
/// to _vehicle.Wheels. The vehicle shows the selected wheel; an owned one is fitted when selected.
/// </summary>
public class WheelsSheet : SSMenuSheet
{
	public GameObject[] WheelMods;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;
	public Color OwnedColor;
	public Color DefaultColor;
	public VehicleInputManager VIM;

	private WheelProperties _current;
	private VehicleProperties _vehicle;

	public override void ActivateSheet()
	{
		base.ActivateSheet();
		_vehicle = _data.GetVehicle(_local.VehicleID);
		// WheelMods must not have more entries than _vehicle.Wheels, or this indexing throws.
		for (int i = 0; i < WheelMods.Length; i++)
		{
			WheelMods[i].GetComponent<Tag>().ObjectValue = _vehicle.Wheels[i];
			UpdateButtonSprite(WheelMods[i], _vehicle.Wheels[i]);
		}
		// The sheet opens on the fitted wheel.
		_current = _vehicle.GetWheel(_vehicle.ActiveWheel);
		// ActiveWheel must match a wheel in Wheels; otherwise _current is null and IndexOf gives
		// -1 here.
		WheelMods[System.Array.IndexOf(_vehicle.Wheels, _current)].GetComponent<UIToggle>().value = true;
		UpdateBuySellInfo(_current);
	}

	public override void DeactivateSheet()
	{
		base.DeactivateSheet();
		if (_data)
		{
			_local.Save(_data);
			VIM.SetWheel(_vehicle, _vehicle.ActiveWheel);
		}
	}

	private void UpdateButtonSprite(GameObject go, WheelProperties p)
	{
		UISprite sprite = go.GetComponent<WidgetHelper>().Widgets[0] as UISprite;
		sprite.spriteName = p.SpriteName;
		sprite.color = p.Owned ? OwnedColor : Color.white;
	}

	public void OnWheelSelected()
	{
		UIToggle toggle = UIToggle.current;
		// The callback also runs for the toggle being switched off; only the one turned on changes
		// the selection.
		if (toggle.value)
		{
			_current = toggle.GetComponent<Tag>().ObjectValue as WheelProperties;
			UpdateBuySellInfo(_current);
		}
	}

	private void UpdateBuySellInfo(WheelProperties p)
	{
		// Example: UnlockValue 5 on a vehicle with 3 fires locks the wheel and the reason shows 2
		// fires and the price; a negative price locks it too.
		bool isLocked = p.UnlockValue > _vehicle.Fires || p.Price > _local.Funds || p.Price < 0;
		UILabel label = BuySellBtn.GetComponentInChildren<UILabel>();

		if (p.Owned)
		{
			// Selecting an owned wheel fits it at once; DeactivateSheet saves that choice.
			_vehicle.ActiveWheel = p.ID;
			label.text = "已拥有";
			label.color = DefaultColor;
			ItemPrice.text = string.Empty;
		}
		else
		{
			label.text = "购买";
			label.color = Color.green;
			ItemPrice.text = p.Price > 0 ? "金钱" + p.Price : string.Empty;
			UILabel reason = Locked.GetComponent<WidgetHelper>().Widgets[0] as UILabel;
			if (p.UnlockValue > _vehicle.Fires)
				reason.text = (p.UnlockValue - _vehicle.Fires) + " 火灾, 金钱" + p.Price;
			else if (p.Price > _local.Funds)
				reason.text = "金钱" + (p.Price - _local.Funds);
			else
				reason.text = string.Empty;
		}
		Locked.SetActive(isLocked && !p.Owned);
		// Owned or locked wheels leave the button disabled.
		BuySellBtn.isEnabled = !p.Owned && !isLocked;
		BuySellBtn.UpdateColor(true);
		VIM.SetWheel(_vehicle, p.ID);
	}

	public void OnBuySellButton()
	{
		// Stays disabled until UpdateBuySellInfo runs again: after a success only if the bought
		// wheel is still selected, after a failure on the next selection.
		BuySellBtn.isEnabled = false;
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("itemid", _current.ID);
		dict.Add("id", _local.ActiveProfile.ID);
		_api.SendRequest("/buyitem/", dict, BuyItemCallback);
	}

	private void BuyItemCallback(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			// The wheel comes from the reply's itemid rather than _current, which may have changed
			// while the request was out.
			WheelProperties p = _vehicle.GetWheel(SSTools.GetDictInt("itemid", r.Dict));
			p.Owned = true;
			if (_current == p)
			{
				UpdateBuySellInfo(_current);
				_local.Save(_data);
			}
			_manager.Notification.Add("已支付 '" + p.Name + "'", true);
			UpdateFunds();
			for (int i = 0; i < WheelMods.Length; i++)
				UpdateButtonSprite(WheelMods[i], _vehicle.Wheels[i]);
		}
		else if (r.Error == "errNoFunds")
		{
			_manager.Notification.Add("资金不足!", false);
		}
		else
		{
			_manager.Notification.Add("交易失败，请稍后再试!", false);
		}
	}
}
