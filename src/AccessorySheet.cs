/*
 * Lists the accessories of one type in a centered scroll grid, previews the centered item on the
 * vehicle, and buys or sells items through server requests. The opening sheet fills Accessories
 * and AccessoryType before activation. ActivateSheet looks up the vehicle, OnFadeInStarted
 * rebuilds the grid and sets _init, and the next Update lays the grid out and centers it on the
 * starting item. Each finished centering makes the centered item _current, shows it and sets the
 * buy button state. Deactivation saves and puts the equipped accessory of this type back on the
 * vehicle.
 */
using System.Collections.Generic;
using UnityEngine;

public class AccessorySheet : SSMenuSheet
{
	public GameObject MenuItemPrefab;
	public UIGrid Grid;
	public UICenterOnChild CoC;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;
	public Color CenteredColor;
	public Color DefaultColor;

    public GarageSheet Garage;
	#region Private Data
	/// <summary>
	/// Set when the grid has been rebuilt and consumed once by Update, which does the layout after
	/// the children exist.
	/// </summary>
	private bool _init;
    private Transform _initialCenterOn;
    /// <summary>
    /// The accessory now centered and previewed; it is kept between openings only while it matches
    /// the sheet's type.
    /// </summary>
    private AccessoryProperties _current;
    private VehicleProperties _vehicle;
    #endregion

	#region Public Properties
	private VehicleInputManager _vim;
	private AccessoryType _type;
	private List<AccessoryProperties> _accessories;
    public VehicleInputManager VIM { set { _vim = value;  } }
	public AccessoryType AccessoryType { get { return _type; } set { _type = value; } }
	public List<AccessoryProperties> Accessories { get { return _accessories; } set { _accessories = value; } }
	#endregion

    protected override void Awake()
    {
        base.Awake();
        // Subscribed for the sheet's lifetime, so every finished centering runs OnCenterFinished.
        CoC.onFinished += OnCenterFinished;
    }

	protected override void Update()
	{
		base.Update ();
		if (_init) {
			_init = false;
			// Anchors are updated before Grid.Reposition so the grid lays out against the panel's
			// current bounds; then the view snaps to the item chosen in OnFadeInStarted.
			UIPanel panel = NGUITools.FindInParents<UIPanel> (Grid.gameObject);
			panel.UpdateAnchors();
			Grid.Reposition();
            CoC.CenterOn(_initialCenterOn);
		}
	}

	public override void OnFadeInStarted ()
	{
		base.OnFadeInStarted ();
		List<Transform> children = Grid.GetChildList ();
		// DestroyImmediate removes the old items before the new ones are added, so the grid's
		// children hold only the current type.
		foreach (Transform t in children) DestroyImmediate (t.gameObject);

        // A preview left over from another accessory type is dropped, so centering falls back to
        // the equipped item.
        if (_current != null && _current.Type != _type) _current = null;

        UILabel text;
        var id = _vehicle.GetAccessory(_type);
        // Centering starts on the previewed item if there is one, otherwise on the item equipped
        // for this type.
        var cenIniID = _current != null ? _current.ID : id;

        // Sort accessories by (ascending order) UnlockValue -> Price -> Name
        _accessories.Sort((AccessoryProperties x, AccessoryProperties y) => {
            // Example: two items with UnlockValue 0 and prices 500 and 200 sort with the 200 one
            // first; when unlock value and price are equal, the names decide.
            return (x.UnlockValue != y.UnlockValue ? x.UnlockValue - y.UnlockValue : 
                        (x.Price != y.Price ? x.Price - y.Price : x.Name.CompareTo(y.Name)));
        });

		foreach (var ap in _accessories) {
			GameObject go = NGUITools.AddChild (Grid.gameObject, MenuItemPrefab);
			text = go.GetComponentInChildren<UILabel> ();
            // An accessory with no Name takes its GameObject's name, and the name is written back
            // so later labels and notifications use it too.
            if (string.IsNullOrEmpty(ap.Name)) ap.Name = ap.gameObject.name;
			text.text = ap.Name;
			// The Tag carries the AccessoryProperties back to OnCenterFinished when this item is
			// centered.
			go.GetComponent<Tag>().ObjectValue = ap;
            
            if (cenIniID == ap.ID) _initialCenterOn = go.transform;
            // When centering starts on a preview other than the equipped item, the equipped one is
            // hidden so only the preview shows on the vehicle.
            if (cenIniID != id && ap.ID == id) ap.Show(false);
		}
		_init = true;
	}

    public override void ActivateSheet()
    {
        base.ActivateSheet();
        // OnFadeInStarted, UpdateBuySellInfo and the purchase callbacks all read _vehicle, which
        // is looked up here by the profile's VehicleID.
        _vehicle = _data.GetVehicle(_local.VehicleID);
    }

    public override void DeactivateSheet()
    {
        base.DeactivateSheet();
        // Saves the local player, then shows only the accessory equipped for this type, so an
        // unbought preview is taken off the vehicle.
        if (_data) _local.Save(_data);
        if (_vehicle) {
            var id = _vehicle.GetAccessory(_type);
            foreach (var acs in _accessories) {
                acs.Show(acs.ID == id);
            }
        }
    }

    private void OnCenterFinished()
    {
        var centered = CoC.centeredObject;

        // If centering ends on nothing, or on a child without a Tag, the current preview stays as
        // it is.
        if (centered == null) return;
        var tag = centered.GetComponent<Tag>();

        if (tag == null) return;

        // Set all accessory button color to default
        for (int i = 0; i < Grid.transform.childCount; i++)
        {
            var c = Grid.transform.GetChild(i);
            c.GetComponentInChildren<UILabel>().color = DefaultColor;
        }

        UILabel text = centered.GetComponentInChildren<UILabel>();
        text.color = CenteredColor;

        // OnFadeInStarted set each grid item's Tag.ObjectValue to its AccessoryProperties, which
        // becomes the new preview.
        var ap = tag.ObjectValue as AccessoryProperties;
        UpdateBuySellInfo(ap);

        // Hide the old accessory
        if (_current) _current.Show(false);
        _current = ap;
        _current.Show(true);
    }

    private void UpdateBuySellInfo(AccessoryProperties p)
    {
        // An item is locked when the vehicle's Fires count is below its UnlockValue, when Funds
        // are below its Price, or when its Price is negative. Example: with UnlockValue 10 and 7
        // fires, the Locked label shows 3 missing fires plus the price.
        bool locked = p.UnlockValue > _vehicle.Fires || p.Price > _local.Funds || p.Price < 0;
        UILabel text = BuySellBtn.GetComponentInChildren<UILabel>();

        if (p.Owned) {
            text.text = "已拥有";
            text.color = DefaultColor;
            ItemPrice.text = string.Empty;

            // Centering an owned item equips it for this type at once; the change is saved when
            // the sheet deactivates.
            _vehicle.SetAccessory(_type, p.ID);
        }
        else {
            text.text = "购买";
            text.color = Color.green;
            // A price of zero or less shows no price text.
            if (p.Price > 0) {
                ItemPrice.text = "金钱"+p.Price.ToString();
            }
            else ItemPrice.text = string.Empty;
            WidgetHelper WH = Locked.GetComponent<WidgetHelper>();
            if (p.UnlockValue > _vehicle.Fires) (WH.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Fires).ToString() + " 火灾, 金钱" + p.Price;
            else if (p.Price > _local.Funds) (WH.Widgets[0] as UILabel).text = "金钱" + (p.Price - _local.Funds) + "";
            else if (p.Price < 0) {
                if (!string.IsNullOrEmpty(p.IAPId)) {
                    // With a negative price and an IAPId set, the Locked label shows the store
                    // product's localized description.
                    var product = IAPManager.Instance.GetProduct(p.IAPId);
                    (WH.Widgets[0] as UILabel).text = product.metadata.localizedDescription;
                }
                else (WH.Widgets[0] as UILabel).text = string.Empty;
            }
            else (WH.Widgets[0] as UILabel).text = string.Empty;
        }

        // The in-app buy button shows for unowned items that have an IAPId. The regular button is
        // enabled only for unowned, unlocked items, and UpdateColor(true) applies that state
        // immediately.
        BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
        Locked.SetActive(locked && !p.Owned);
        BuySellBtn.isEnabled = !p.Owned && !locked;
        BuySellBtn.UpdateColor(true);
    }

    public void OnBuySellButton() {
        // The button stays disabled while the request is pending; on failure, BuyItemCallback
        // restores its state through UpdateBuySellInfo.
        BuySellBtn.isEnabled = false;
        var dict = new Dictionary<string, object>();
        // The request carries the centered item's ID and the active profile ID; the reply returns
        // the new funds and the item ID.
        dict.Add("itemid", _current.ID);
        dict.Add("id", _local.ActiveProfile.ID);
        _api.SendRequest("/buyitem/", dict, BuyItemCallback, null);
    }

    private void BuyItemCallback(APIResponse r) {
        if (r.IsResponseSuccess()) {
            // The server's funds value replaces the local one.
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            var aID = SSTools.GetDictInt("itemid", r.Dict);
            var ap = FindAccessory(aID);
            // A reply that comes after the player turned to another accessory type is found among
            // all the items.
            if (!ap) ap = _data.GetItem(aID) as AccessoryProperties;
            if (ap) ap.Owned = true;
            if (ap.Type == AccessoryType.eBeacons) AchievementManager.Instance.SetProgress("beacons", true);
            // The bought item is equipped and the profile saved only if the player is still
            // centered on that item.
            if (_current == ap) {
                _vehicle.SetAccessory(_type, _current.ID);
                _local.Save(_data);
                UpdateBuySellInfo(ap);
            }
            _manager.Notification.Add("你买的 '" + ap.Name + "'", true);
            UpdateFunds();
        }
        else if (r.Error == "errNoFunds") _manager.Notification.Add("资金不足!", false);
        else _manager.Notification.Add("交易失败，请稍后再试!", false);
        // A failed purchase gives the buy button back for the item now shown.
        if (!r.IsResponseSuccess() && _current) UpdateBuySellInfo(_current);
    }

    private void SellItemCallback(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            // The server's funds replace the local value; if the sold item is the one shown, this
            // type's slot on the vehicle is set to ID 0.
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            var aID = SSTools.GetDictInt("itemid", r.Dict);
            var ap = FindAccessory(aID);
            ap.Owned = false;
            if (_current == ap)
            {
                _vehicle.SetAccessory(_type, 0);
            }
            _local.Save(_data);
            _manager.Notification.Add("你卖掉你的 '" + ap.Name + "'", true);
            Funds.text = "金钱" + _local.Funds.ToString();
        }
        else if (r.Error == "errNoItem")
            _manager.Notification.Add("你不是这辆车的主人!", false);
        else _manager.Notification.Add("交易失败，请稍后再试!", false);
    }

    private AccessoryProperties FindAccessory(int id)
    {
        // Searches only the current type's list and returns null for an ID that is not in it.
        foreach (AccessoryProperties p in _accessories) if (p.ID == id) return p;
        return null;
    }

    public void OnBuyIAP() {
        // Starts the in-app purchase for the centered item; on success, OnBuyIAPCompleted
        // refreshes its button state.
        DoBuyIAP(_current.IAPId);
    }

    public override void OnBuyIAPCompleted(APIResponse r)
    {
        base.OnBuyIAPCompleted(r);
        if (r.IsResponseSuccess()) {
            UpdateBuySellInfo(_current);
        }
    }
}
