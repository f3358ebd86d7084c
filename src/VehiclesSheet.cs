using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;

/// <summary>
/// Scrollable list of all vehicles; the centred entry is spawned in the garage and can be bought or
/// sold through the server.
/// </summary>
public class VehiclesSheet : SSMenuSheet
{

	public GameObject VehicleMenuItemPrefab;
	public UIGrid Grid;
	public UICenterOnChild CoC;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;


	public Color CenteredColor;
	public Color DefaultColor;

	public GarageSheet Garage;

	private bool _init;
	private Transform _initialCenterOn;

	private VehicleProperties _current;

	/// <summary>
	/// Subscribes once to the centring callback that drives selection.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();
		CoC.onFinished += OnCenterFinished;
	}

	protected override void Update ()
	{
		base.Update ();
		//# first frame, otherwise collider breaks during Awake
		if (_init) {
			_init = false;
			var panel  = NGUITools.FindInParents<UIPanel>(Grid.gameObject);
			panel.UpdateAnchors();
			Grid.Reposition();
			
			//# scroll to our vehicle
			CoC.CenterOn(_initialCenterOn);
		}
	}

	public void OnChangeVehicle ()
	{
	}

	public override void OnFadeInStarted ()
	{
        base.OnFadeInStarted ();
		if (_current == null)
			_current = _data.GetVehicle (_local.VehicleID);
        //# remove all children if any exist already (vehicles added after start (e.g. Iap) )

        List<Transform> tList = Grid.GetChildList();
        // DestroyImmediate removes old rows at once, so the grid never holds stale entries while
        // the list is rebuilt.
        foreach (var t in tList)
        {
            GameObject.DestroyImmediate(t.gameObject);
        }
		foreach (var vp in _data.Vehicles) {
			var go = NGUITools.AddChild (Grid.gameObject , VehicleMenuItemPrefab);
			var name = go.GetComponentInChildren<UILabel> ();
			name.text = vp.Name;
			go.GetComponent<Tag> ().ObjectValue = vp;
			// The row for the current vehicle becomes the scroll target used on the next Update.
			if (_current.ID == vp.ID) {
				// set table view to current vehicle
				_initialCenterOn = go.transform;
			}
		}
  
        _init = true;
	}

	public override void DeactivateSheet ()
	{
		base.DeactivateSheet ();
		//# save local data
		if (_data)
			_local.Save (_data);
	}

	private void OnCenterFinished ()
	{
		GameObject go = CoC.centeredObject;
		if (go == null)
			return;
		var t = go.GetComponent<Tag> ();
		if (t == null)
			return;
		
		// reset any displayed graphic states for any that did not change, like texts, 
		for (int i = 0; i < Grid.transform.childCount; i++) {
			var child = Grid.transform.GetChild (i);
			child.GetComponentInChildren<UILabel> ().color = DefaultColor;
		}
		// current vehicle, apply graphic state for selected
		var name = go.GetComponentInChildren<UILabel> ();
		name.color = CenteredColor;
		VehicleProperties vp = t.ObjectValue as VehicleProperties;
		//# spawn highlighted vehicle
		Garage.SpawnVehicle (vp.ID);
		UpdateBuySellInfo (vp);
		_current = vp;
	}

	private void UpdateBuySellInfo (VehicleProperties vp)
	{
        //# can only afford it if all conditions are met
        bool bLocked = vp.UnlockValue > _local.Fires || vp.Price > _local.Funds || vp.Price < 0;// real$ item
		var btnLabel = BuySellBtn.GetComponentInChildren<UILabel>();
		if (vp.Owned)
		{
			//# set current active vehicle -- saved later when the sheet deactivates
			_local.VehicleID = vp.ID;	
			btnLabel.text = "拥有";
			ItemPrice.text = string.Empty;
            btnLabel.color = DefaultColor;
        }
		else
		{
			btnLabel.text = "购买";//"Buy"
			btnLabel.color = Color.green;
			// display items cost
			if (vp.Price > 0)
				ItemPrice.text = "金钱 " + vp.Price;				
			else
				ItemPrice.text = string.Empty;
			var wh = Locked.GetComponent<WidgetHelper>();
			if (vp.UnlockValue > _local.Fires)
			{
				(wh.Widgets[0] as UILabel).text = (vp.UnlockValue - _local.Fires) + " 火灾, 金钱" + vp.Price + "";
			}
			else if (vp.Price > _local.Funds)
			{
				(wh.Widgets[0] as UILabel).text = "金钱 "+ (vp.Price - _local.Funds) + "";
			}
			else if (vp.Price < 0)
			{
				if (!string.IsNullOrEmpty(vp.IAPId))
				{
					Product prod = IAPManager.Instance.GetProduct(vp.IAPId);
					(wh.Widgets[0] as UILabel).text = prod.metadata.localizedDescription;					
				}
				else
					(wh.Widgets[0] as UILabel).text = string.Empty;
			}
			else
				(wh.Widgets[0] as UILabel).text = string.Empty;
			
		}
		BuyIAP.SetActive(!string.IsNullOrEmpty(vp.IAPId) && !vp.Owned);
		Locked.SetActive(bLocked && !vp.Owned);
		// Unlike upgrades, owned vehicles disable the button, so no request is sent from here for
		// them.
		BuySellBtn.isEnabled = !vp.Owned && !bLocked;
		BuySellBtn.UpdateColor(true);
	}

	public void OnBuySellButton ()
	{
		//# client-server model,  ask Server to buy a vehcile on behalf of client,
		// server will perform all checks as to make sure client has enough funds to make this request
		if (_current.Owned)
		{

			var args = new Dictionary<string, object>();
			args.Add("itemid", _current.ID);
			args.Add("id", _local.ActiveProfile.ID);
			_api.SendRequest("/sellvehicle/", args, SellVehicleCallback);
		}
		else
		{	    
			BuySellBtn.isEnabled = false;
	        var args = new Dictionary<string, object>();
			args.Add("itemid", _current.ID);
			args.Add("id", _local.ActiveProfile.ID);
			_api.SendRequest("/buyvehicle/", args , BuyVehicleCallback);
			
		}
	}
	private void BuyVehicleCallback (APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			int itemid = SSTools.GetDictInt("itemid", r.Dict);
			var vp = _data.GetVehicle(itemid);
			vp.Owned = true;
			// A newly bought vehicle starts with a full tank.
			vp.Fuel = vp.Tank;
			AchievementManager.Instance.SetProgress("vehicles", System.Array.FindAll(_data.Vehicles, v => v.Owned).Length);
			//# check if this vehicle has been selected
			if (_current == vp)
			{
				//# We can Select a new vehicle for the player to use
				_local.VehicleID = _current.ID;
				_local.Save(_data);
				UpdateBuySellInfo(_current);
			}
			_manager.Notification.Add("已支付 '" + vp.Name + "'", true);
			UpdateFunds();
		}
		else if (r.Error == "errNoFunds")
		{
			_manager.Notification.Add("资金不足!", false);
		}
		else
		{
			_manager.Notification.Add("交易失败，请稍后再试!", false);
		}

		// A failed purchase gives the buy button back for the vehicle now shown.
		if (!r.IsResponseSuccess()) UpdateBuySellInfo(_current);
	}

	private void SellVehicleCallback(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			int itemid = SSTools.GetDictInt("itemid", r.Dict);
			var vp = _data.GetVehicle(itemid);
			vp.Owned = false;
			//# check if this vehicles has been selected, if so, find a new one
			if (_current == vp)
			{
				//# We can Select a new vehicle for the player to use
				_local.VehicleID = -1;
				foreach (var p in _data.Vehicles)
				{
					if (p.Owned)
					{
						_local.VehicleID = p.ID;
						break;
					}
				}
				UpdateBuySellInfo(_current);
			}
			_local.Save(_data);
			_manager.Notification.Add("你卖掉你的 '" + vp.Name + "'", true);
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
		if (r.IsResponseSuccess())
		{
			UpdateBuySellInfo(_current);
		}
	}

	public override void OnPrevButton ()
	{
		// _current is cleared so the next fade-in starts from the saved active vehicle again.
		_current = null;
		base.OnPrevButton ();
	}

	protected override string GetActiveIAPItem ()
	{
        if (_current != null && !string.IsNullOrEmpty(_current.IAPId))
            return _current.IAPId;
		return base.GetActiveIAPItem ();
	}
}
