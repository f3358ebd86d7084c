/*
 * Base for menu sheets that show the player's funds and link to the shop. Funds are topped up
 * either by a rewarded ad, whose reward is confirmed through the /ad/ request, or by an in-app
 * purchase started through IAPManager. OnOpenShop and OnPrevButton hand the camera between sheets:
 * the opener saves the camera or relies on its PrevAnim, then marks the target with SnapCamera and
 * ReturnSheet, and the target's next ActivateSheet consumes that flag.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;

public class SSMenuSheet : MenuSheet
{
	public ShopSheet Shop;
	public UILabel Funds;
	public AddFundsUI AddFunds;
    public GameObject BuyIAP;
    public GameObject Locked;

    private SSMenuSheet _returnSheet;
	public SSMenuSheet ReturnSheet {
		get {
			return _returnSheet;	}
		set {
			_returnSheet = value;	}
	}

    public float TransitionTime = 2.0f;

	/// <summary>
	/// One-shot flag that ActivateSheet reads and clears; it is set by the sheet that hands control
	/// to this one.
	/// </summary>
	private bool _snapcamera;
	public bool SnapCamera {
		get {
			return _snapcamera;	}
		set {
			_snapcamera = value;
		}
	}
	public override void ActivateSheet ()
	{
		base.ActivateSheet ();
		if (!WelcomeSheet.gbFirstTime)
			UpdateFunds ();
		
		if (_snapcamera) {
			_snapcamera = false;
			// With a transition animation, seeking to its current time re-applies it; without one,
			// the pose that SaveCamera stored in OnOpenShop is put back.
			if (PrevAnim != null) {
				PrevAnim.Seek (PrevAnim.animationTime);
			} else {
				RestoreCamera ();
			}
		}
        // Both panels start hidden, and subclasses such as UpgradeSheet turn them on again when
        // they refresh their buy panel.
        if(Locked)
            Locked.SetActive(false);
        if(BuyIAP)
            BuyIAP.SetActive(false);
    }

	public virtual void UpdateFunds ()
	{
		if (Funds == null)
			return;
		Funds.text = "金钱" + _local.Funds;
		var ts = Funds.GetComponent<TweenScale> ();
		if (ts) {
			ts.ResetToBeginning ();
			ts.PlayForward ();
		}
	}

	public void OnAddFundsBtn ()
	{
		// The offered reward is AdValue scaled by Bonus and rounded, e.g. 100 × (1 + 0.25) = 125.
		AddFunds.Show (Mathf.RoundToInt (_local.AdValue * (1.0f + _local.Bonus)),  _local.Ads.IsRewardedVideoReady (), new SSTools.CallbackArg (OnFundsIapCallback), new SSTools.Callback (OnFundsAdCallback));
	}

	private void OnFundsIapCallback (object args)
	{
		var id = args as string;
		if (!string.IsNullOrEmpty (id))
	    {
            DoBuyIAP(id);
        }
	}

	private void OnFundsAdCallback ()
	{
		_local.Ads.ShowRewardedVideo (() => {
			DoBuyAd ();
		});

	}

	private void DoBuyAd ()
	{
		var args = new Dictionary<string, object>();
		args.Add("id", _local.ActiveProfile.ID);
		args.Add("token", _local.Token);
		_api.SendRequest("/ad/", args , OnBuyAdCompleted);

	}

	private void OnBuyAdCompleted (APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			// The gain shown is the server total minus the local total, read before the local
			// value is overwritten; e.g. 1250 − 1125 = 125.
			int funds = SSTools.GetDictInt("funds", r.Dict);
			_manager.Notification.Add((funds - _local.Funds) + " added!", true);
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			// The token from this reply replaces the stored one and is what the next /ad/ request
			// sends.
			_local.Token = SSTools.GetDictString("token", r.Dict);
			UpdateFunds();
		}
		else if (r.Error == "errToken")
		{
			_manager.Notification.Add("Transaction failed! Please restart the game!", false);
		}
		else
		{
			_manager.Notification.Add(r.Error, false);
		}
	}

	protected void DoBuyIAP (string id)
	{
        if (string.IsNullOrEmpty(id))
            return;
		IAPManager.Instance.InitiatePurchase(id);
	}
	private Vector3 _campos;
	private Quaternion _camrot;
	private void SaveCamera ()
	{
		_campos = Camera.main.transform.position;
		_camrot = Camera.main.transform.rotation;
	}
	private void RestoreCamera ()
	{
		Camera.main.transform.position  = _campos;
		Camera.main.transform.rotation = _camrot;
	}
	public void OnOpenShop ()
	{
		if (PrevAnim == null)
			SaveCamera ();
		Shop.SnapCamera = true;
		Shop.ReturnSheet = this;
        Shop.DefaultItem = GetActiveIAPItem();
        _manager.ActivateSheet (Shop);
    }

	public override void OnPrevButton ()
	{
		if (ReturnSheet != null)
		{
			ReturnSheet.SnapCamera = true;
			_manager.ActivateSheet (ReturnSheet);
			ReturnSheet = null;
			return;
		}

		// The animation plays only if the manager accepts the switch, and its duration is passed
		// as the transition time.
		if (PrevAnim != null) {
			if (_manager.ActivateSheet(PrevSheet, false, PrevAnim.animationDuration))
			{
				if (ReversePrevAnim)
					PrevAnim.PlayReverse ();
				else
					PrevAnim.PlayForward ();
			}
		}
		else
		{
			_manager.ActivateSheet(PrevSheet, false, TransitionTime);
		}
	}

	public override void OnNextButton ()
	{
		if (NextAnim != null) {
			if (_manager.ActivateSheet(NextSheet, false, NextAnim.animationDuration))
			{
				if (ReverseNextAnim)
					NextAnim.PlayReverse ();
				else
					NextAnim.PlayForward ();
			}
		}
		else
		{
			_manager.ActivateSheet(NextSheet, false, TransitionTime);
		}
	}

    protected virtual string GetActiveIAPItem()
    {
        return "com.jallerel.fes.12k";

    }
    public virtual void OnBuyIAPCompleted (APIResponse r)
	{
		
	}
}
