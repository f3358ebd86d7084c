/*
 * Lets the player buy upgrades for the selected vehicle and switch owned ones on or off.
 * ActivateSheet binds each UpgradeMods button to the upgrade at the same index through its Tag. A
 * toggle selection sets _current, which UpdateBuySellInfo uses to drive the price label, lock
 * panel, IAP button and buy/sell button. Buying is a /buyitem/ request, and its callback copies
 * the server's funds, marks the upgrade owned and redraws. Enabling or disabling is local and
 * saved on deactivation.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;

public class UpgradeSheet : SSMenuSheet
{
	/// <summary>
	/// Must not have more entries than the vehicle has upgrades, since index i reads
	/// _vehicle.Upgrades[i].
	/// </summary>
	public GameObject[] UpgradeMods;
	public UILabel ItemPrice;
    public UIButton BuySellBtn;

	public Color OwnedPwrColor;
	public Color OwnedEcoColor;
	public Color OwnedEcuColor;

	public Color DefaultColor;

	public LCDUpgrade Upgrade;
	public GarageSheet Garage;

	private UpgradeProperties _current;

	private VehicleProperties _vehicle;

	public override void ActivateSheet ()
	{
		base.ActivateSheet ();
		_vehicle = _data.GetVehicle (_local.VehicleID);
		for (int i = 0; i < UpgradeMods.Length; i++) {
			var go = UpgradeMods [i];
			var t = go.GetComponent<Tag> ();
			var up = _vehicle.Upgrades [i];
			t.ObjectValue = up;
			t.IntValue = i;
			UpdateButtonSprite (go, up);
		}
		//# select first upgrade
		UpgradeMods [0].GetComponent<UIToggle> ().value = true;
		// A toggle still on from the last visit fires no change, so the first upgrade is shown here.
		_current = _vehicle.Upgrades [0];
		UpdateBuySellInfo (_current);
	}

	private void UpdateButtonSprite (GameObject go, UpgradeProperties p)
	{
		//# Widget button = 0th widget in WidgetHelper
		// - if owned, sprite of item name or locked icon depending on if item is unlocked and price met
		var wh = go.GetComponent<WidgetHelper> ();
		var s = wh.Widgets [0] as UISprite;
		// Owned upgrades show their sprite tinted by slot; unowned ones show a padlock only while
		// the upgrade they depend on is not owned.
		if (p.Owned) {
			s.spriteName = p.SpriteName;
			s.color = GetOwnedColor (go.GetComponent<Tag> ());
		} else if (p.DependsOn != null) {		
			if (p.DependsOn.Owned)
			{			
				s.spriteName = p.SpriteName;
				s.color = Color.white;	
			}
			else
			{
				s.spriteName = "Padlock";
				s.color = Color.white;
			}
		} else {		
			s.spriteName = p.SpriteName;
			s.color = Color.white;
		}
	}


	private Color GetOwnedColor (Tag t)
	{
		// Slot 0 gets the Ecu colour, slots 1 to 3 the Pwr colour and slot 4 onward the Eco
		// colour; e.g. slot 2 gives OwnedPwrColor.
		if (t.IntValue == 0)
			return OwnedEcuColor;
		if (t.IntValue < 4)
			return OwnedPwrColor;
		return OwnedEcoColor;
	}

	private void UpdateUpgradeButtons()
	{
		foreach (var o in UpgradeMods) {
			var t = o.GetComponent<Tag> ();
			UpdateButtonSprite (o, t.ObjectValue as UpgradeProperties);
		}
	}

	public void OnUpgradeModSelected ()
	{
		var t = UIToggle.current;
		//# be sure we handle firs OnChange event
		if (t.value) {
			var at = t.GetComponent<Tag> ();
			_current = at.ObjectValue as UpgradeProperties;
			UpdateBuySellInfo (_current);
			Upgrade.Set (_current, _vehicle);
		}
	}

	public override void DeactivateSheet ()
	{
		base.DeactivateSheet ();
		//# save local data
		if (_data)
			_local.Save (_data);
	}

	private void UpdateBuySellInfo (UpgradeProperties p)
	{
		// Locked when the vehicle's fire count is below UnlockValue, the price exceeds funds, or
		// the price is negative, which the code treats as a real-money item whose text comes from
		// the IAP product.
		bool bLocked = p.UnlockValue > _vehicle.Fires || p.Price > _local.Funds || p.Price < 0;// real$ item

		var btnLabel = BuySellBtn.GetComponentInChildren<UILabel>();
		if (p.Owned)
		{
			//# enable/disable vehicle upgrade
			btnLabel.text = _vehicle.IsUpgradeEnabled(p) ? "禁用" : "启用";
			BuySellBtn.defaultColor = Color.green;
			ItemPrice.text = "已拥有";
		}
		else
		{
			// buy
			btnLabel.text = "购买";
			btnLabel.color = Color.green;
			// display items cost
			if (p.Price > 0)
				ItemPrice.text = "金钱" + p.Price;
			else
				ItemPrice.text = string.Empty;
			var wh = Locked.GetComponent<WidgetHelper>();
			// Lock reasons are checked in order and only the first one applies; e.g. UnlockValue
			// 10 with 7 fires shows "3 火灾, 金钱" plus the price, and a price of 500 with 300 funds
			// shows "金钱200".
			if (p.UnlockValue > _vehicle.Fires)
			{
				(wh.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Fires) + " 火灾, 金钱" + p.Price + "";
			}
			else if (p.Price > _local.Funds)
			{
				(wh.Widgets[0] as UILabel).text = "金钱" + (p.Price - _local.Funds) + "";
			}
			else if (p.Price < 0)
			{
				if (!string.IsNullOrEmpty(p.IAPId))
				{
					Product prod = IAPManager.Instance.GetProduct(p.IAPId);
					(wh.Widgets[0] as UILabel).text = prod.metadata.localizedDescription;
				}
				else
					(wh.Widgets[0] as UILabel).text = string.Empty;				
			}
			else
				(wh.Widgets[0] as UILabel).text = string.Empty;

    	}
		BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
		Locked.SetActive(bLocked && !p.Owned);
		// An owned upgrade keeps the button enabled whatever bLocked says, so it can always be
		// toggled.
		BuySellBtn.isEnabled = !bLocked || p.Owned;
		BuySellBtn.UpdateColor (true);
		Upgrade.Set (p, _vehicle);
	}

	public void OnBuySellButton ()
	{
		//# client-server model,  ask Server to buy an item on behalf of client,
		// server will perform all checks as to make sure client has enough funds to make this request
		if (_current.Owned) {
			//# enable/disable currently owned item
			if (_vehicle.IsUpgradeEnabled(_current))
				_vehicle.DisableUpgrade(_current);
			else
				_vehicle.EnableUpgrade(_current);
			UpdateBuySellInfo(_current);
			UpdateUpgradeButtons();
		} else {
            // The button stays disabled until the reply arrives; the failure path below enables it
            // again through UpdateBuySellInfo.
            BuySellBtn.isEnabled = false;

            var args = new Dictionary<string, object>();
			args.Add("itemid", _current.ID);
			args.Add("id", _local.ActiveProfile.ID);
			_api.SendRequest("/buyitem/", args , BuyItemCallback);
		}
	}

	private void BuyItemCallback (APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			int itemid = SSTools.GetDictInt("itemid", r.Dict);
			// The upgrade is looked up by the id the server echoes rather than taken from
			// _current, because the selection may have moved while the request was pending.
			var up = _vehicle.GetUpgrade(itemid);
			up.Owned = true;
			if (_current == up)
			{
				_local.Save(_data);
				UpdateBuySellInfo(_current);
			}
			_manager.Notification.Add("已支付 '" + up.Name + "'", true);
			UpdateFunds();
			UpdateUpgradeButtons();
		}
		else if (r.Error == "errNoFunds")
		{
			_manager.Notification.Add("资金不足!", false);
		}
		else
		{
			_manager.Notification.Add("交易失败，请稍后再试!", false);

		}

		// A failed purchase gives the buy button back for the upgrade now shown.
		if (!r.IsResponseSuccess()) UpdateBuySellInfo(_current);
	}
	private void  SellItemCallback (APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			int itemid = SSTools.GetDictInt("itemid", r.Dict);
			var up = _vehicle.GetUpgrade(itemid);
			up.Owned = false;
			if (_current == up)
			{
				UpdateBuySellInfo(_current);
			}
			_local.Save(_data);
			_manager.Notification.Add("你卖掉你的 '" + up.Name + "'", true);
			UpdateFunds();
		}
		else if (r.Error == "errNoItem")
		{
			_manager.Notification.Add("你不是这辆车的主人!", false);
		}
		else
		{
			_manager.Notification.Add("交易失败，请稍后再试!", false);
		}

	}

	public void OnBuyIAP ()
	{
		DoBuyIAP (_current.IAPId);
	}

	public override void OnBuyIAPCompleted (APIResponse r)
	{
		base.OnBuyIAPCompleted (r);
		UpdateBuySellInfo(_current);
	}

	protected override string GetActiveIAPItem ()
	{
		// The shop opens on the selected upgrade's product when it has one, and otherwise on the
		// base default.
		if (_current != null && !string.IsNullOrEmpty(_current.IAPId))
			return _current.IAPId;
		return base.GetActiveIAPItem ();
	}

}
