/*
 * Popup offering to pay, watch an ad or cancel. Show stores three callbacks, activates the object
 * and fades it in. Each button runs its callback at most once per Show because of the _done flag,
 * and Hide fades the popup out and deactivates it when the tween finishes.
 */
using UnityEngine;

public class HelpUI : MonoBehaviour {
	public UILabel PayLbl;
	public UILabel AdLbl;

	SSTools.Callback _onBuyCallback;
	SSTools.Callback _onAdsCallback;
	SSTools.Callback _onCancelCallback;

    bool _done;

    public void OnBuyMoney() {
        Debug.LogError("====OnBuyMoney=====");

        // The two static calls on the Java class run on every press, before the _done check.
        AndroidJavaClass jc = new AndroidJavaClass("com.example.ucad.ADManager");
        jc.CallStatic("ShowInsert");
        jc.CallStatic("ShowBanner");
        jc.Dispose();

        if (_done){
            return;
        }
        if (_onBuyCallback != null) {
            _onBuyCallback();
        }
        Hide();
    }

    public void OnBuyAds() {
        if (_done){
            return;
        }
        if (_onAdsCallback != null) {
            _onAdsCallback();
        }
        Hide();
    }

    void Hide() {
        TweenAlpha talpha = GetComponent<TweenAlpha>();
		// SetOnFinished replaces earlier handlers, so deactivation happens only when this fade-out
		// ends.
		talpha.SetOnFinished(new EventDelegate.Callback( ()=> {
			gameObject.SetActive(false);
		}));
		talpha.PlayReverse();
        _done = true;
    }

    public void OnBuyCancel() {
        if (_done){
            return;
        }
        // Unlike the other buttons, cancel hides the popup before running its callback.
        Hide();
        if (_onCancelCallback != null) {
            _onCancelCallback();
        }
    }

    //
    // BuyMoneyCallback - callback when user pressed Buy Money button
    // ShowAdsCallback - callback when user pressed Watch Ad button
    // CancelCallback - callback when user pressed Cancel
    //

    public void Show(int adValue, bool ads, SSTools.Callback buyMoneyCallback, SSTools.Callback buyAdsCallback, SSTools.Callback cancelCallback) {
        _done = false;

        _onBuyCallback = buyMoneyCallback;
        _onAdsCallback = buyAdsCallback;
        _onCancelCallback = cancelCallback;

        gameObject.SetActive(true);
        PayLbl.text = "支付 金钱" + adValue.ToString();

        TweenAlpha talpha = GetComponent<TweenAlpha>();
        // Removes the deactivation handler left by Hide, which would otherwise switch the object
        // off when the fade-in finishes.
        talpha.onFinished.Clear();
        talpha.value = 0;
        talpha.PlayForward();
    }
}
