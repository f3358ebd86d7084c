/*
 * Lists depot mods as toggle buttons and lets the player buy the selected one through a server
 * request. ActivateSheet looks up each button's DepotProperties by the Tag's IntValue and caches
 * it in Tag.ObjectValue, where the selection and refresh code read it back. _current holds the mod
 * on show and is shared by the toggle handler, the buy request and its callback. A successful
 * purchase takes funds and ownership from the server reply, reconfigures the depot, saves, and
 * redraws every button sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using Ralrevia;

public class DepotSheet : SSMenuSheet {
  public DepotConfigurator DepConf;
  public GameObject[] DepotMods;

  public UIButton BuySellBtn;
  public UILabel ItemPrice;
  public Color DefaultColor;
  public Color OwnedColor;
  public LCDFurnace FurnaceInfo;

  public UIButton BurnerBtn;

  /// <summary>The depot shows the owned mods from the start of the menu.</summary>
  public override void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd) {
    base.Initialize(mgr, api, local, gd);
    // Configures the depot with the full mod list before the sheet is first shown; BuyItemCallback
    // repeats this after each purchase.
    DepConf.SetProperties(gd.DepotMods);
  }
    
  public override void ActivateSheet() {
    base.ActivateSheet(); // Always call when overriding!

    foreach (var m in DepotMods) {
      Tag t = m.GetComponent<Tag>();
      DepotProperties p = _data.GetDepotMod(t.IntValue);
      t.ObjectValue = p;

      UpdateButtonSprite(m, p);

    }
    // Selecting the first mod raises OnDepotModSelected, which fills the buy panel and furnace
    // screen for it; a toggle still on from the last visit raises nothing, so they are filled here.
    DepotMods[0].GetComponent<UIToggle>().value = true;
    _current = DepotMods[0].GetComponent<Tag>().ObjectValue as DepotProperties;
    UpdateBuySellInfo(_current);
    FurnaceInfo.SetDepotMod(_current);
    DepConf.SetSoundVolume(_local.SoundFxVolume);
  }

  /// <summary>
  /// Picks the icon for one button: an owned mod shows its sprite tinted OwnedColor, a mod whose
  /// prerequisite is not owned shows the padlock, and any other mod shows its sprite in white.
  /// </summary>
  void UpdateButtonSprite(GameObject go, DepotProperties p) {
    WidgetHelper wh = go.GetComponent<WidgetHelper>();
    UISprite sprite = wh.Widgets[0] as UISprite;

    if (p.Owned) {
      sprite.spriteName = p.SpriteName;
      sprite.color = OwnedColor;
    } else if (p.DependsOn) {
      if (p.DependsOn.Owned) {
        sprite.spriteName = p.SpriteName;
        sprite.color = Color.white;
      } else {
        sprite.spriteName = "Padlock"; 
        sprite.color = Color.white;
      }
    } else {
      sprite.spriteName = p.SpriteName;
      sprite.color = Color.white;
    }
  }

  /// <summary>
  /// Reads the DepotProperties cached on each Tag, so it relies on ActivateSheet having filled the
  /// tags first.
  /// </summary>
  void UpdateUpgradeButtons() {
    foreach (var m in DepotMods) {
      Tag t = m.GetComponent<Tag>();
      UpdateButtonSprite(m, t.ObjectValue as DepotProperties);
    }
  }

  DepotProperties _current;

  public void OnDepotModSelected() {
    UIToggle t = UIToggle.current;
    if (t.value) {
      Tag tag = t.GetComponent<Tag>();
      _current = tag.ObjectValue as DepotProperties;

      UpdateBuySellInfo(_current);
      FurnaceInfo.SetDepotMod(_current);
    }
  }

  void UpdateBuySellInfo(DepotProperties p) {
    // A mod is locked when the player lacks the fires or funds it needs, when its price is
    // negative, or when its prerequisite is unowned; lockedDeep covers only the last case.
    bool lockedDeep = p.DependsOn && !p.DependsOn.Owned;
    bool locked = p.UnlockValue > _local.Fires || p.Price > _local.Funds || p.Price < 0 || lockedDeep;

    UILabel btn = BuySellBtn.GetComponentInChildren<UILabel>();

    if (p.Owned) {
      btn.text = "已拥有";
      btn.color = DefaultColor;
      ItemPrice.text = string.Empty;
    } else {
      btn.text = "购买";
      btn.color = Color.green;
      if (p.Price > 0) {
        ItemPrice.text =  "金钱" + p.Price.ToString();
      } else {
        ItemPrice.text = string.Empty;
      }

      // The Locked label explains the first failing check, in the order fires, funds, negative
      // price. For example UnlockValue 5 with 3 fires shows 2 plus the price, and price 300 with
      // 120 funds shows 180.
      WidgetHelper wh = Locked.GetComponent<WidgetHelper>();
      if (p.UnlockValue > _local.Fires) {
        (wh.Widgets[0] as UILabel).text = (p.UnlockValue - _local.Fires).ToString() + " 火灾, 金钱" +  p.Price;
      } else if (p.Price > _local.Funds) {
        (wh.Widgets[0] as UILabel).text = "金钱" +  (p.Price - _local.Funds).ToString() + "";
      } else if (p.Price < 0) {
        
        // With a negative price, an IAP id makes the label show the store's localized product
        // description.
        if (!string.IsNullOrEmpty(p.IAPId)) {
          UnityEngine.Purchasing.Product product = IAPManager.Instance.GetProduct(p.IAPId);
          (wh.Widgets[0] as UILabel).text = product.metadata.localizedDescription;
        }
        else {
          (wh.Widgets[0] as UILabel).text = string.Empty;
        }
      }    
      else {
        (wh.Widgets[0] as UILabel).text = string.Empty;
      }
    }

    // BuyIAP appears for any unowned mod with an IAP id, while the in-game buy button is enabled
    // only for an unowned, unlocked mod.
    BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
    Locked.SetActive(locked && !p.Owned);
    BuySellBtn.isEnabled = !p.Owned && !locked;
    BuySellBtn.UpdateColor(true);
  }

  public void OnBuySellButton() {
    // The button stays disabled while the request is pending, until the callback re-evaluates it
    // through UpdateBuySellInfo.
    BuySellBtn.isEnabled = false;
    Dictionary<string, object> postValues = new Dictionary<string, object>();
    postValues.Add("itemid", _current.ID);
    postValues.Add("id", _local.ActiveProfile.ID);    
    _api.SendRequest("/buyitem/", postValues, BuyItemCallback);
  }

  void BuyItemCallback(APIResponse r) {
    if (r.IsResponseSuccess()) {
      // Funds come from the server reply instead of being reduced locally, and the bought item is
      // found by the returned item id, not by _current.
      _local.Funds = SSTools.GetDictInt("funds", r.Dict);
      int itemId = SSTools.GetDictInt("itemid", r.Dict);
      DepotProperties item = _data.GetDepotMod(itemId);
      if (item)
        item.Owned = true;
      DepConf.SetProperties(_data.DepotMods);
      _local.Save(_data);
      UpdateUpgradeButtons();
      // Only refresh the buy panel if the player has not moved to another mod while the request
      // was pending.
      if (_current == item) {
        UpdateBuySellInfo(item);
      }
      
      _manager.Notification.Add("已支付 '" + item.Name + "'", true);
      UpdateFunds();
      return;
    }

    // The buy button comes back for the mod now shown. A server error code of "errNoFunds" gets
    // its own message; every other failure shows the generic retry text.
    UpdateBuySellInfo(_current);
    if (r.Error == "errNoFunds") {
      _manager.Notification.Add("资金不足!",false);
      return;
    }

    _manager.Notification.Add("交易失败，请稍后再试!",false);
  }

  void SellItemCallback(APIResponse r) {
  }
}
