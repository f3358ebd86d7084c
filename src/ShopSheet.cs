/*
 * Lists every store product from IAPManager in a centering scroll grid, cutting each title at its
 * first '(' (for example, "Gold Pack (Extra)" becomes "Gold Pack "). The centered product's
 * description and price, or its owned state, are shown, and a child of IAPParent named after the
 * product id is shown for it. Awake maps those children by name, and DeactivateSheet hides the one
 * still shown. Purchases go through IAPManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class ShopSheet : SSMenuSheet
{
    public Transform IAPParent;
    public UILabel IAPDescription;
    public UILabel IAPPrice;
    public GameObject MenuItemPrefab;
    public UIGrid Grid;
    public UICenterOnChild CoC;
    public Color CenteredColor;
    public Color DefaultColor;
    public string DefaultItem;

    /// <summary>
    /// Keyed by child name, which must equal a product id for the child to be shown. Duplicate
    /// child names make Dictionary.Add throw in Awake.
    /// </summary>
    private Dictionary<string, GameObject> _iapObjects =
        new Dictionary<string, GameObject>();
    private bool _init = false;
    private Transform _initialCenterOn;
    private Product _current;

    protected override void Awake()
    {
        base.Awake();
        CoC.onFinished += OnCenterFinished;
        for (int i = 0; i < IAPParent.childCount; i++)
        {
            Transform child = IAPParent.GetChild(i);
            _iapObjects.Add(child.name, child.gameObject);
        }
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();
        List<Transform> childs = Grid.GetChildList();
        foreach (Transform go in childs)
        {
            DestroyImmediate(go.gameObject);
        }

        Product[] items = IAPManager.Instance.AllProducts;

        foreach (Product p in items)
        {
            GameObject item = NGUITools.AddChild(Grid.gameObject, MenuItemPrefab);
            UILabel label = item.GetComponentInChildren<UILabel>();
            string title = p.metadata.localizedTitle;
            int paren = title.IndexOf('(');
            // Requiring paren > 0 leaves a title that begins with '(' whole.
            if (paren > 0)
            {
                title = title.Substring(0, paren);
            }
            label.text = title;
            item.GetComponent<Tag>().ObjectValue = p;
            // If no product id equals DefaultItem, _initialCenterOn keeps its previous value.
            if (p.definition.id == DefaultItem)
            {
                _initialCenterOn = item.transform;
            }
        }
        BuyIAP.SetActive(true);
        _init = true;
    }

    protected override void Update()
    {
        base.Update();

        if (_init)
        {
            // Layout and centering run one frame after the items are created, with anchors
            // refreshed before Reposition.
            _init = false;
            UIPanel panel = NGUITools.FindInParents<UIPanel>(Grid.gameObject);
            panel.UpdateAnchors();
            Grid.Reposition();
            CoC.CenterOn(_initialCenterOn);
        }
    }

    private void OnCenterFinished()
    {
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
        // Every label is reset before the centered one is highlighted.
        for (int i = 0; i < Grid.transform.childCount; i++)
        {
            Transform ti = Grid.transform.GetChild(i);
            ti.GetComponentInChildren<UILabel>().color = DefaultColor;
        }
        UILabel label = go.GetComponentInChildren<UILabel>();
        label.color = CenteredColor;

        Product p = tag.ObjectValue as Product;
        // Called before _current is reassigned, so inside UpdatePurchasableItem _current still
        // names the previously centered product, whose object is hidden.
        UpdatePurchasableItem(p);
        _current = p;
    }

    private void UpdatePurchasableItem(Product p)
    {
        if (_current != null && _iapObjects.ContainsKey(_current.definition.id))
        {
            _iapObjects[_current.definition.id].SetActive(false);
        }
        if (_iapObjects.ContainsKey(p.definition.id))
        {
            _iapObjects[p.definition.id].SetActive(true);
        }
        // Consumables are always offered for sale. Any other product counts as owned if local data
        // records it as bought, or if IsOwned finds content it grants already owned.
        if (p.definition.type != ProductType.Consumable &&
            (_local.IsIap(p.definition.id) || IsOwned(p.definition.id)))
        {
            IAPDescription.text = "Thanks! You own this item!";
            BuyIAP.GetComponent<UIButton>().isEnabled = false;
            IAPPrice.text = string.Empty;
        }
        else
        {
            BuyIAP.GetComponent<UIButton>().isEnabled = true;
            IAPDescription.text = p.metadata.localizedDescription;
            // A product marked free locally shows a free label instead of the store price.
            if (_local.IsFreeIap(p.definition.id))
            {
                IAPPrice.text = "Free!";
            }
            else
            {
                IAPPrice.text = p.metadata.localizedPriceString;
            }
        }
    }

    /// <summary>
    /// Checks the IAPData on the product's named object: any listed vehicle that is owned, or any
    /// listed item held locally, counts as owned. With no matching object or component, it returns
    /// false.
    /// </summary>
    private bool IsOwned(string iapid)
    {
        if (_iapObjects.ContainsKey(iapid))
        {
            IAPData data = _iapObjects[iapid].GetComponent<IAPData>();
            if (data != null)
            {
                if (data.Vehicles != null)
                {
                    foreach (int v in data.Vehicles)
                    {
                        VehicleProperties vp = _data.GetVehicle(v);
                        if (vp.Owned)
                        {
                            return true;
                        }
                    }
                }
                if (data.Items != null)
                {
                    foreach (int i in data.Items)
                    {
                        if (_local.IsItem(i))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    public override void OnBuyIAPCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            // Refreshes the owned state of the centered product after a successful purchase.
            UpdatePurchasableItem(_current);
        }
    }

    public void OnRestorePurchases()
    {
        IAPManager.Instance.Restore();
    }

    public void OnPurchase()
    {
        if (_current != null)
        {
            // With nothing centered, no purchase is started.
            _manager.Notification.Add("Please wait...", true);
            IAPManager.Instance.InitiatePurchase(_current);
        }
    }

    public override void DeactivateSheet()
    {
        base.DeactivateSheet();

        // Hides the product object still shown, so it does not stay visible after the sheet
        // closes.
        if (_current != null && _iapObjects.ContainsKey(_current.definition.id))
        {
            _iapObjects[_current.definition.id].SetActive(false);
        }
    }
}
