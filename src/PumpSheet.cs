/*
 * Shows the vehicle's pump upgrades as a row of toggles, each bound by index to an entry of
 * _vehicle.Pumps, and previews the selected pump on the LCD pump. Selecting a toggle sets
 * _current, refreshes the price, lock and owned panel, and makes an owned pump the active one.
 * Icons show a padlock while a pump's prerequisite is not owned. A purchase posts to /buyitem/,
 * and the callback updates funds, achievements, icons and the saved data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class PumpSheet : SSMenuSheet
{
    public GameObject[] PumpMods;
    public UILabel ItemPrice;
    public UIButton BuySellBtn;
    public Color OwnedColor;
    public Color DefaultColor;
    public LCDPump Pump;
    public GarageSheet Garage;

    /// <summary>
    /// The pump whose toggle is on. It is read by the buy and in-app purchase handlers.
    /// </summary>
    private PumpProperties _current;
    private VehicleProperties _vehicle;

    public override void ActivateSheet()
    {
        base.ActivateSheet();
        _vehicle = _data.GetVehicle(_local.VehicleID);
        // PumpMods[i] is paired with Pumps[i], so Pumps needs at least as many entries as there
        // are toggles.
        for (int i = 0; i < PumpMods.Length; i++)
        {
            GameObject go = PumpMods[i];
            Tag tag = go.GetComponent<Tag>();
            PumpProperties p = _vehicle.Pumps[i];
            tag.ObjectValue = p;
            UpdateButtonSprite(go, p);
        }
        // Turning on the first toggle fires OnPumpModSelected, which sets _current and fills in
        // the price panel; a toggle still on from the last visit fires nothing, so it is done here.
        PumpMods[0].GetComponent<UIToggle>().value = true;
        _current = _vehicle.Pumps[0];
        UpdateBuySellInfo(_current);
    }

    /// <summary>
    /// An owned pump shows its icon in OwnedColor. An unowned pump whose DependsOn is not owned
    /// shows a padlock. Any other pump shows its icon in white.
    /// </summary>
    private void UpdateButtonSprite(GameObject go, PumpProperties p)
    {
        WidgetHelper wh = go.GetComponent<WidgetHelper>();
        UISprite sprite = (wh.Widgets[0] as UISprite);
        if (p.Owned)
        {
            sprite.spriteName = p.SpriteName;
            sprite.color = OwnedColor;
        }
        else if(p.DependsOn != null)
        {
            if (p.DependsOn.Owned)
            {
                sprite.spriteName = p.SpriteName;
                sprite.color = Color.white;
            }
            else
            {
                sprite.spriteName = "Padlock";
                sprite.color = Color.white;
            }
        }
        else
        {
            sprite.spriteName = p.SpriteName;
            sprite.color = Color.white;
        }
    }

    /// <summary>
    /// Rerun after a purchase, since owning one pump can lift the padlock on the pumps that depend
    /// on it.
    /// </summary>
    private void UpdateUpgradeButtons()
    {
        foreach (GameObject go in PumpMods)
        {
            Tag tag = go.GetComponent<Tag>();
            UpdateButtonSprite(go, tag.ObjectValue as PumpProperties);
        }
    }

    public void OnPumpModSelected()
    {
        // The toggle event fires both when a toggle turns on and when it turns off, and only the
        // toggle turning on acts.
        UIToggle toggle = UIToggle.current;
        if (toggle.value)
        {
            Tag tag = toggle.GetComponent<Tag>();
            _current = tag.ObjectValue as PumpProperties;
            UpdateBuySellInfo(_current);
            Pump.SetPump(_current);
        }
    }

    public override void DeactivateSheet()
    {
        base.DeactivateSheet();
        if (_data)
        {
            _local.Save(_data);
        }
    }

    private void UpdateBuySellInfo(PumpProperties p)
    {
        // Locked when the unlock value exceeds the vehicle's fires, the price exceeds funds, or
        // the price is negative.
        bool isLocked = p.UnlockValue > _vehicle.Fires || p.Price > _local.Funds
            || p.Price < 0;

        UILabel label = BuySellBtn.GetComponentInChildren<UILabel>();

        if (p.Owned )
        {
            // Showing an owned pump makes it the vehicle's active pump.
            _vehicle.ActivePump = p.ID;
            label.text = "已拥有";
            label.color = DefaultColor;
            ItemPrice.text = string.Empty;
        }
        else
        {
            label.text = "购买";
            label.color = Color.green;
            if (p.Price > 0)
            {
                ItemPrice.text = "金钱" + p.Price.ToString();
            }
            else
            {
                ItemPrice.text = string.Empty;
            }
            WidgetHelper wh = Locked.GetComponent<WidgetHelper>();

            // Lock reasons are checked in order: missing fires, then the funds shortfall (price
            // 800 with funds 500 shows 300), then the in-app product text.
            if (p.UnlockValue > _vehicle.Fires)
            {
                (wh.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Fires).ToString() +
                " 火灾, 金钱" + p.Price;
            }
            else if (p.Price > _local.Funds)
            {
                (wh.Widgets[0] as UILabel).text = "金钱"+
                    (p.Price - _local.Funds).ToString() + "";
            }
            else if (p.Price < 0)
            {
                if (!string.IsNullOrEmpty(p.IAPId))
                {
                    Product prod = IAPManager.Instance.GetProduct(p.IAPId);
                    (wh.Widgets[0] as UILabel).text = prod.metadata.localizedDescription;
                }
                else
                {
                    (wh.Widgets[0] as UILabel).text = string.Empty;
                }
            }
            else
            {
                (wh.Widgets[0] as UILabel).text = string.Empty;
            }
        }
        BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
        Locked.SetActive(isLocked && !p.Owned);
        // The buy button is enabled only for an unowned pump that is not locked.
        BuySellBtn.isEnabled = !p.Owned  && !isLocked;
		BuySellBtn.UpdateColor(true);
        Pump.SetPump(p);
    }

    public void OnBuySellButton()
    {
        BuySellBtn.isEnabled = false;
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("itemid", _current.ID);
        dict.Add("id", _local.ActiveProfile.ID);
        _api.SendRequest("/buyitem/", dict, BuyItemCallback);
    }

    /// <summary>
    /// The bought pump is looked up by the id the server returns. Pumps 0, 1 and 2 each set their
    /// own achievement.
    /// </summary>
    private void BuyItemCallback(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            int itemid = SSTools.GetDictInt("itemid", r.Dict);
            PumpProperties p = _vehicle.GetPump(itemid);
            p.Owned = true;
            // track achievements
            if (p == _vehicle.Pumps[0])
            {
                AchievementManager.Instance.SetProgress("hoses", true);
            }
            if (p == _vehicle.Pumps[1])
            {
                AchievementManager.Instance.SetProgress("turbine", true);
            }
            if (p == _vehicle.Pumps[2])
            {
                AchievementManager.Instance.SetProgress("pressure", true);
            }

            // Saved and refreshed only if the bought pump is still selected, but funds and every
            // icon update either way.
            if (_current == p)
            {
                _local.Save(_data);
                UpdateBuySellInfo(_current);
            }
            _manager.Notification.Add("已支付 '" + p.Name + "'",
                    true);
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
        // A failed purchase gives the buy button back for the pump now shown.
        if (!r.IsResponseSuccess()) UpdateBuySellInfo(_current);
    }

    /// <summary>
    /// On success, ownership is cleared, and if the sold pump is selected, ActivePump becomes 0 and
    /// the panel is refreshed.
    /// </summary>
    private void SellItemCallback(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            int itemid = SSTools.GetDictInt("itemid", r.Dict);
            PumpProperties p = _vehicle.GetPump(itemid);
            p.Owned = false;
            if (_current == p)
            {
                _vehicle.ActivePump = 0;
                UpdateBuySellInfo(_current);
            }
            _local.Save(_data);
            _manager.Notification.Add("你卖掉你的 '" + p.Name + "'",
                    true);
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

    public void OnBuyIAP()
    {
        DoBuyIAP(_current.IAPId);
    }

    public override void OnBuyIAPCompleted(APIResponse r)
    {
        base.OnBuyIAPCompleted(r);
        // The panel is refreshed whether or not the purchase succeeded.
        UpdateBuySellInfo(_current);
    }

    protected override string GetActiveIAPItem()
    {
        // Returns the selected pump's in-app product id when it has one, otherwise falls back to
        // the base sheet's item.
        if(_current != null && !string.IsNullOrEmpty(_current.IAPId))
        {
            return _current.IAPId;
        }
        return base.GetActiveIAPItem();
    }
}
