/*
 * Builds a centering scroll list of the current vehicle's paints and previews the centered paint
 * on the vehicle through the input manager. When scrolling settles, the centered paint is
 * highlighted, its owned, buy and lock state is shown, and an owned paint becomes the active
 * paint. OnFadeInStarted reads _vehicle, so ActivateSheet must run first; grid layout and
 * centering are put off to the next Update through _init. The red, green and blue sliders edit the
 * custom paint's colour, and a changed colour counts as unowned until a /buyitem/ request succeeds
 * and the callback stores it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class PaintsSheet : SSMenuSheet
{
    public GameObject MenuItemPrefab;
    public GameObject CustomPaintUI;
    public UISlider RedSlider;
    public UISlider GreenSlider;
    public UISlider BlueSlider;
    public UIGrid Grid;
    public UICenterOnChild CoC;
    public UILabel ItemPrice;
    public UIButton BuySellBtn;
    public Color CenteredColor;
    public Color DefaultColor;
    public GarageSheet Garage;

    /// <summary>
    /// Set at the end of OnFadeInStarted and cleared by the next Update, so layout and centering
    /// run one frame after the list items are created.
    /// </summary>
    private bool _init = false;
    private Transform _initialCenterOn;
    /// <summary>
    /// The paint centered in the list. While null, OnFadeInStarted falls back to the vehicle's own
    /// paint.
    /// </summary>
    private PaintProperties _current;
    private VehicleProperties _vehicle;
    private VehicleInputManager _vim;
    /// <summary>
    /// _customPrevColor is the custom colour stored on the vehicle, and _customNewColor is the
    /// colour set by the sliders. While they differ, the custom paint is treated as not owned and
    /// the buy button is enabled.
    /// </summary>
    private Color _customPrevColor;
    private Color _customNewColor;

    public VehicleInputManager VIM
    {
        set
        {
            // A different input manager means a different vehicle preview, so clearing _current
            // makes the next fade-in centre on that vehicle's paint.
            if(_vim != value)
            {
                _current = null;
            }

            _vim = value;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // OnCenterFinished runs each time the list settles on an item, including the first
        // centering started from Update.
        CoC.onFinished += OnCenterFinished;
    }

    protected override void Update()
    {
        base.Update();

        if (_init)
        {
            _init = false;
            // Anchors are refreshed and the grid repositioned before CenterOn, so centering uses
            // the final positions of the new children.
            UIPanel panel = NGUITools.FindInParents<UIPanel>(Grid.gameObject);
            panel.UpdateAnchors();
            Grid.Reposition();
            CoC.CenterOn(_initialCenterOn);
        }
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();
        List<Transform> childs = Grid.GetChildList();
        foreach (Transform go in childs)
        {
            // DestroyImmediate removes old items at once, so they are not counted alongside the
            // new children when Reposition runs on the next frame.
            DestroyImmediate(go.gameObject);
        }
        if (_current == null)
        {
            _current = _vehicle.GetPaint();
        }
        List<PaintProperties> items = new List<PaintProperties>(_vehicle.Paints);
        // The custom paint sorts first, then lower UnlockValue, then lower Price, then Name.
        // Example: A(unlock 0, price 500), B(unlock 0, price 200) and C(unlock 3, price 0) order
        // as custom, B, A, C.
        items.Sort((x, y) =>
            {
                if(x == y)
                {
                    return 0;
                }
                else if(x == _vehicle.CustomPaint)
                {
                    return -1;
                }
                else if(y == _vehicle.CustomPaint)
                {
                    return 1;
                }
                else
                {
                    if(x.UnlockValue != y.UnlockValue)
                    {
                        return x.UnlockValue - y.UnlockValue;
                    }
                    else if(x.Price != y.Price)
                    {
                        return x.Price - y.Price;
                    }
                    else
                    {
                        return x.Name.CompareTo(y.Name);
                    }
                }
            });
        foreach (PaintProperties p in items)
        {
            GameObject item = NGUITools.AddChild(Grid.gameObject, MenuItemPrefab);
            UILabel label = item.GetComponentInChildren<UILabel>();
            label.text = p.Name;
            Tag tag = item.GetComponent<Tag>();
            tag.ObjectValue = p;
            // Paints are matched by ID. If none matches, _initialCenterOn keeps the value it
            // already had.
            if (_current.ID == p.ID)
            {
                _initialCenterOn = item.transform;
            }
        }
        _init = true;
    }

    public override void ActivateSheet()
    {
        base.ActivateSheet();
        _vehicle = _data.GetVehicle(_local.VehicleID);
        // Both colours start equal, so the custom paint shows as unchanged until a slider moves.
        _customPrevColor = _vehicle.CustomColor;
        _customNewColor = _customPrevColor;
        // Hidden until OnCenterFinished lands on the custom paint.
        CustomPaintUI.SetActive(false);
    }

    public override void DeactivateSheet()
    {
        base.DeactivateSheet();
        if (_data)
        {
            // Saving on exit keeps any ActivePaint change made by centering owned paints.
            _local.Save(_data);
        }
    }

    private void OnCenterFinished()
    {
        // Every label is reset to DefaultColor before the centered one gets CenteredColor, so only
        // one entry stays highlighted.
        GameObject go = CoC.centeredObject;
        if (go == null)
        {
            return;
        }
        Tag tag = go.GetComponent<Tag>();
        if (tag == null)
        {
            return;
        }
        for (int i = 0; i < Grid.transform.childCount; i++)
        {
            Transform ti = Grid.transform.GetChild(i);
            ti.GetComponentInChildren<UILabel>().color = DefaultColor;
        }
        UILabel label = go.GetComponentInChildren<UILabel>();
        label.color = CenteredColor;

        // UpdateBuySellInfo works only from its argument, so calling it before _current is
        // assigned is fine.
        PaintProperties p = tag.ObjectValue as PaintProperties;
        UpdateBuySellInfo(p);
        _current = p;
        if (p == _vehicle.CustomPaint)
        {
            // The custom paint's material shows the pending slider colour, and the sliders are
            // synced to that colour.
            p.Mat.color = _customNewColor;
            RedSlider.value = _customNewColor.r;
            GreenSlider.value = _customNewColor.g;
            BlueSlider.value = _customNewColor.b;
        }
        CustomPaintUI.SetActive(p == _vehicle.CustomPaint);
    }

    private void UpdateBuySellInfo(PaintProperties p)
    {
        // Locked when the unlock value exceeds the vehicle's fires, the price exceeds funds, or
        // the price is negative (sold only through an in-app purchase).
        bool isLocked = p.UnlockValue > _vehicle.Fires || p.Price > _local.Funds
            || p.Price < 0;

        UILabel label = BuySellBtn.GetComponentInChildren<UILabel>();

        // An owned paint counts as owned here unless it is the custom paint with an edited colour.
        // Reaching this branch also makes the paint the vehicle's active paint.
        if (p.Owned && (p != _vehicle.CustomPaint || (p == _vehicle.CustomPaint && _customPrevColor == _customNewColor)))
        {
            label.text = "已拥有";
            label.color = DefaultColor;
            ItemPrice.text = string.Empty;
            _vehicle.ActivePaint = p.ID;
        }
        else
        {
            label.text = "购买";
            label.color = Color.green;
            // A price of zero or below shows no price text.
            if (p.Price > 0)
            {
                ItemPrice.text = "金钱" + p.Price.ToString();
            }
            else
            {
                ItemPrice.text = string.Empty;
            }
            WidgetHelper wh = Locked.GetComponent<WidgetHelper>();

            // Lock reasons are checked in order: missing fires first, then missing funds, then the
            // in-app product text. Example: UnlockValue 5 with 3 fires shows 2 fires plus the
            // price; price 800 with funds 500 shows 300.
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
        // The button is enabled for an unowned paint that is not locked. It is also enabled for
        // the custom paint whenever its colour has been edited, whether or not that paint is
        // locked.
        bool isValid = (!p.Owned && !isLocked) || (p == _vehicle.CustomPaint && _customPrevColor != _customNewColor);
        BuySellBtn.isEnabled = isValid;
		BuySellBtn.UpdateColor(isValid);
        // The centered paint is previewed on the vehicle each time the panel is refreshed.
        _vim.SetPaint(p);
    }

    public void OnBuySellButton()
    {
        // Disabled until the callback refreshes the panel, so repeated taps cannot send a second
        // request while one is pending.
        BuySellBtn.isEnabled = false;
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("itemid", _current.ID);
        dict.Add("id", _local.ActiveProfile.ID);
        _api.SendRequest("/buyitem/", dict, BuyItemCallback);
    }

    /// <summary>
    /// The bought paint is looked up by the item id the server returns, not by _current, because
    /// the list may have moved while the request was pending.
    /// </summary>
    private void BuyItemCallback(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            int itemid = SSTools.GetDictInt("itemid", r.Dict);
            PaintProperties p = _vehicle.GetPaint(itemid);
            p.Owned = true;
            if (p == _vehicle.CustomPaint)
            {
                _vehicle.CustomColor = _customNewColor;
                // Making the previous colour equal to the new one lets UpdateBuySellInfo treat the
                // custom paint as owned again.
                _customPrevColor = _customNewColor;
                AchievementManager.Instance.SetProgress("color", true);
            }
            // The panel is refreshed and saved only if the bought paint is still centered.
            if (_current == p)
            {
                UpdateBuySellInfo(p);
                _vehicle.ActivePaint = _current.ID;
                _local.Save(_data);
            }
            _manager.Notification.Add("已支付 '" + p.Name + "'",
                    true);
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
        // A failed purchase gives the buy button back for the paint now shown.
        if (!r.IsResponseSuccess()) UpdateBuySellInfo(_current);
    }

    /// <summary>
    /// On success, ownership is cleared, and ActivePaint is reset to 0 if the sold paint is the
    /// centered one.
    /// </summary>
    private void SellItemCallback(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            int itemid = SSTools.GetDictInt("itemid", r.Dict);
            PaintProperties p = _vehicle.GetPaint(itemid);
            p.Owned = false;
            if (_current == p)
            {
                _vehicle.ActivePaint = 0;
            }
            _local.Save(_data);
            _manager.Notification.Add("你卖掉你的 '" + p.Name + "'",
                    true);
            Funds.text = "金钱 " + _local.Funds.ToString();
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

    /// <summary>
    /// Does nothing unless the centered paint is the custom paint. While the sheet is visible, the
    /// slider's Glow sprite is tinted pure red at the slider value, the red channel is written to
    /// the material, and the panel is refreshed. Example: value 0.4 gives a glow of (0.4, 0, 0).
    /// </summary>
    public void OnCustomPaint_Red()
    {
        if (_current.ID != Globals.CustomPaintId)
        {
            return;
        }
        if (_sheetVisible)
        {
            Transform trans = SSTools.FindChildTransform("Glow",
                UIProgressBar.current.transform, true);
            UISprite spriteGlow = trans.GetComponent<UISprite>();
            spriteGlow.color = new Color(UIProgressBar.current.value, 0f, 0f);
            Color color = _current.Mat.color;
            color.r = UIProgressBar.current.value;
            _current.Mat.color = color;
            _customNewColor = color;
            UpdateBuySellInfo(_current);
        }
    }

    /// <summary>
    /// Works like the red handler, on the green channel.
    /// </summary>
    public void OnCustomPaint_Green()
    {
        if (_current.ID != Globals.CustomPaintId)
        {
            return;
        }
        if (_sheetVisible)
        {
            Transform trans = SSTools.FindChildTransform("Glow",
                UIProgressBar.current.transform, true);
            UISprite spriteGlow = trans.GetComponent<UISprite>();
            spriteGlow.color = new Color(0f, UIProgressBar.current.value, 0f);
            Color color = _current.Mat.color;
            color.g = UIProgressBar.current.value;
            _current.Mat.color = color;
            _customNewColor = color;
            UpdateBuySellInfo(_current);
        }
    }

    /// <summary>
    /// Works like the red handler, on the blue channel.
    /// </summary>
    public void OnCustomPaint_Blue()
    {
        if (_current.ID != Globals.CustomPaintId)
        {
            return;
        }
        if (_sheetVisible)
        {
            Transform trans = SSTools.FindChildTransform("Glow",
                UIProgressBar.current.transform, true);
            UISprite spriteGlow = trans.GetComponent<UISprite>();
            spriteGlow.color = new Color(0f, 0f, UIProgressBar.current.value);
            Color color = _current.Mat.color;
            color.b = UIProgressBar.current.value;
            _current.Mat.color = color;
            _customNewColor = color;
            UpdateBuySellInfo(_current);
        }
    }

    public void OnBuyIAP()
    {
        DoBuyIAP(_current.IAPId);
    }

    public override void OnBuyIAPCompleted(APIResponse r)
    {
        base.OnBuyIAPCompleted(r);
        // The panel is refreshed only after a successful purchase.
        if (r.IsResponseSuccess())
        {
            UpdateBuySellInfo(_current);
        }
    }

    protected override string GetActiveIAPItem()
    {
        // Returns the centered paint's in-app product id when it has one, otherwise falls back to
        // the base sheet's item.
        if(_current != null && !string.IsNullOrEmpty(_current.IAPId))
        {
            return _current.IAPId;
        }
        return base.GetActiveIAPItem();
    }
}
