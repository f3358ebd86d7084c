/*
 * Toll prompt that fades in on Show with a price of adValue times the gate's PriceInAdValue,
 * rounded, and a ferry or highway message. The chosen button is reported through the callbacks
 * given to Show. The _done flag lets only the first choice act until the next Show.
 */
using UnityEngine;

public class TollUI : MonoBehaviour 
{
	public UILabel PayLbl;
	public UILabel AdLbl;
	public UILabel DescLbl;
	
	private bool _done;
	private IWTollGate _tg;
	private SSTools.Callback _onBuyCallback;
	private SSTools.Callback _onAdsCallback;
	private SSTools.Callback _onCancelCallback;
	
	public void OnBuyMoney()
	{
		if (_done)
			return;
		if (_onBuyCallback != null)
			_onBuyCallback();
		Hide();
	}
	
	public void OnBuyAds()
	{
		if (_done)
			return;
		if (_onAdsCallback != null)
			_onAdsCallback();
		Hide();
	}

	private void Hide()
	{
		TweenAlpha tween = GetComponent<TweenAlpha>();
		tween.SetOnFinished (delegate() {
			gameObject.SetActive(false);
		});
		tween.PlayReverse();
		_done = true;
	}
	
	public void OnBuyCancel()
	{
		if (_done)
			return;

		// Cancel fades out before its callback, while the buy handlers call back first.
		Hide ();

		if (_onCancelCallback != null)
			_onCancelCallback();
	}
	
	public void Show(int adValue, IWTollGate tg, bool ads, SSTools.Callback buyMoneyCallback,
	                 SSTools.Callback buyAdsCallback, SSTools.Callback cancelCallback)
	{
		_done = false;
		_tg = tg;
		_onBuyCallback = buyMoneyCallback;
		_onAdsCallback = buyAdsCallback;
		_onCancelCallback = cancelCallback;
		
		gameObject.SetActive(true);
		PayLbl.text = "支付 金钱" + Mathf.RoundToInt(adValue * tg.PriceInAdValue).ToString();

		if (tg.Ferry)
			DescLbl.text = "要继续乘渡船，你得付船票费!";
		else
			DescLbl.text = "要继续走高速公路，你得付通行费!";

		TweenAlpha t = GetComponent<TweenAlpha>();
		// Clearing stale handlers keeps an earlier Hide's deactivation from firing when this
		// fade-in ends.
		t.onFinished.Clear ();
		t.value = 0f;
		t.PlayForward ();
	}
}
