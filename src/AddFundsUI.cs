/*
 * Runs a fade-in dialog that offers funds packs, a rewarded video and a cancel button. Show stores
 * the three callbacks, labels the video button, labels each pack button from store product data,
 * and fades in. The first button pressed calls its callback and starts the fade-out. After that,
 * _done blocks further presses until the next Show.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class AddFundsUI : MonoBehaviour
{
    public GameObject[] BuyFundsBtn;
    public UILabel      AdsLbl;

    private int      _adValue;
	private bool     _done;
	private SSTools.CallbackArg _onBuyCallback;
	private SSTools.Callback    _onAdsCallback;
	private SSTools.Callback    _onCancelCallback;

	private void Hide() {
		TweenAlpha ta = GetComponent<TweenAlpha>();
		// The object is deactivated only when the fade-out ends, so the reverse tween gets to
		// play.
		ta.SetOnFinished(delegate { 
			gameObject.SetActive(false);
		});
		ta.PlayReverse();
		_done = true;
	}

	public void OnBuyCancel() {
		if (_done) return;
		Hide();
		if (_onCancelCallback != null) _onCancelCallback();
	}

    public void BuyFunds() {
		if (_done) return;
        // The pressed button's GameObject name goes to the callback; Show also looks products up
        // by these names.
        if (_onBuyCallback != null) _onBuyCallback(UIButton.current.name);
		Hide();
    }

    public void BuyAds() {
		if (_done) return;
        if (_onAdsCallback != null) _onAdsCallback();
		Hide();
    }

    public void Show(int adValue, bool ads, SSTools.CallbackArg buyFundsCallback, SSTools.Callback buyAdsCallback, SSTools.Callback cancelCallback = null) {
		_done = false;
        _adValue = adValue;
		_onBuyCallback = buyFundsCallback;
		_onAdsCallback = buyAdsCallback;
		_onCancelCallback = cancelCallback;
        gameObject.SetActive(true);
        if (ads && adValue > 0) AdsLbl.text = "观看视频 $" + adValue.ToString() + "!";
        else AdsLbl.text = "对不起，没有免费的资金!";
        UIButton but = AdsLbl.GetComponentInParent<UIButton>();
        but.isEnabled = ads;
        foreach (var IAP in BuyFundsBtn) {
            var nameText = IAP.GetComponentInChildren<UILabel>();

            var item = IAPManager.Instance.GetProduct(IAP.name);
            // Buttons with no matching product keep their current text, and prices show as ???
            // until the biller is ready.
            if (item == null) continue;
            if (Globals.BillerReady)
            {
                var priceString = item.metadata.localizedPriceString;
                nameText.text = "Buy " + item.metadata.localizedTitle + " (" + priceString + ")";
            }
            else nameText.text = "Buy " + item.metadata.localizedTitle + " (???)";
        }
		TweenAlpha ta = GetComponent<TweenAlpha>();
		// Clearing onFinished removes the handler left by the last Hide, so the fade-in does not
		// deactivate the dialog.
		ta.onFinished.Clear();
		ta.value = 0;
		ta.PlayForward();
    }
}
