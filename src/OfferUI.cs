/*
 * Popup for rewarded-ad offers. Show sets the text by offer type, stores the callbacks and fades
 * in; OK or Cancel calls the matching callback, passing the type to OK, then fades out and
 * deactivates the object when the fade ends.
 */
using UnityEngine;

public class OfferUI : MonoBehaviour {

	SSTools.CallbackArg _okCallback;
	SSTools.Callback _cancelCallback;

	EventDelegate _onFinishedDelegate;

	public UILabel Description;

	int _type;

	void Hide()
	{
		TweenAlpha a = GetComponent<TweenAlpha> ();
		// The delegate is created once and reused, so RemoveOnFinished removes the same instance
		// that was added.
		if (_onFinishedDelegate == null)
			_onFinishedDelegate = new EventDelegate (OnFinished);
		a.SetOnFinished (_onFinishedDelegate);
		a.PlayReverse ();
	}

	void OnFinished()
	{
		TweenAlpha a = GetComponent<TweenAlpha> ();
		a.RemoveOnFinished (_onFinishedDelegate);
		gameObject.SetActive (false);
	}

	public void OnOk()
	{
		if (_okCallback != null)
			_okCallback(_type);
		Hide ();
	}

	public void OnCancel()
	{
		if (_cancelCallback != null)
			_cancelCallback();
		Hide ();
	}

	public void Show(int type, int adValue, SSTools.CallbackArg okCallback, SSTools.Callback cancelCallback)
	{
		_type = type;

		// Types other than 1 to 3 leave the previous text unchanged.
		if (type == 1)
			Description.text = "观看视频获得 [FFFF00]$" + adValue.ToString () + "[-] 游戏内基金!";
		else if (type == 2)
			Description.text = "查看广告\n立即打开 [FF0000]1000KG[-] 垃圾!";
		else if (type == 3)
			Description.text = "观看视频清洗车辆!";

		_okCallback = okCallback;
		_cancelCallback = cancelCallback;

		gameObject.SetActive (true);
		TweenAlpha a = GetComponent<TweenAlpha> ();
		// Clearing finish callbacks stops a fade-out still running from an earlier Hide from
		// deactivating the popup right after it is shown again.
		a.onFinished.Clear ();
		a.value = 0.0f;
		a.PlayForward ();
	}
}
