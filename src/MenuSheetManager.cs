/*
 * Switches between menu sheets by fading an overlay tween. A switch plays the overlay in reverse;
 * when that ends, the old sheet is hidden, the new one is shown and the overlay plays forward.
 * While a finished callback is registered, new requests are refused, so only one transition runs
 * at a time. AutoActivateSheet queues a refused sheet, which is retried after the current fade-in
 * completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class MenuSheetManager : MonoBehaviour {

	public TweenAlpha Overlay;
	public TweenAlpha BlackOverlay;
	public float DefaultTransitionTime = 2.0f;

	public SSNotification Notification;

	/// <summary>
	/// _prev is the sheet being faded out; _autoactivate holds a sheet to open once the current
	/// fade-in finishes.
	/// </summary>
	MenuSheet _active;
	MenuSheet _prev;
	MenuSheet _autoactivate;
	TweenAlpha _activeOverlay;

	EventDelegate _fadeInEventDelegate;
	EventDelegate _fadeOutEventDelegate;

	void Start()
	{
		Overlay.gameObject.SetActive (true);
		BlackOverlay.gameObject.SetActive (true);

		BlackOverlay.value = 1.0f;
		_activeOverlay = BlackOverlay;

		_fadeInEventDelegate = new EventDelegate (OnFadeInCompleted);
		_fadeOutEventDelegate = new EventDelegate (OnFadeOutCompleted);
	}

	void Update () {
	}

	public MenuSheet ActiveSheet { get { return _active; } }

	void OnFadeOutCompleted()
	{
		if (_prev)
			_prev.DeactivateSheet ();

		if (_active)
		{
			_active.ActivateSheet();
			_active.OnFadeInStarted ();
		}

		_activeOverlay.RemoveOnFinished (_fadeOutEventDelegate);
		_activeOverlay.SetOnFinished (_fadeInEventDelegate);
		StartCoroutine(StartFadeIn());
	}

	IEnumerator StartFadeIn()
	{
		// The fade-in starts at the end of the frame in which the new sheet was activated.
		yield return new WaitForEndOfFrame ();

		_activeOverlay.PlayForward ();
	}

	void OnFadeInCompleted()
	{
		if (_activeOverlay == BlackOverlay)
			BlackOverlay.gameObject.SetActive(false);

		_activeOverlay.RemoveOnFinished (_fadeInEventDelegate);
		if (_active)
		{
			_active.OnFadeInCompleted ();

			if (_autoactivate != null)
			{
				if (ActivateSheet (_autoactivate))
					_autoactivate = null;
			}
		}
	}

	public bool ActivateSheet(MenuSheet sheet, bool blackTransition=false, float transitionTime=0.0f)
	{
		if (_active == sheet)
			return true;

		// A registered finished callback means a transition is still running, so the request is
		// refused and the caller gets false.
		if (_activeOverlay.onFinished.Count > 0)
			return false;

		if (blackTransition)
		{
			BlackOverlay.gameObject.SetActive(true);
			_activeOverlay = BlackOverlay;
		}
		else
		{
			_activeOverlay = Overlay;
		}

		// The overlay plays twice, out then in, so each run gets half the time; the default 2.0
		// gives 1.0 each way.
		if (transitionTime <= 0.0f)
			_activeOverlay.duration = DefaultTransitionTime / 2.0f;
		else
			_activeOverlay.duration = transitionTime / 2.0f;

		_prev = _active;
		_active = sheet;

		if (_prev)
		{
			_activeOverlay.SetOnFinished (_fadeOutEventDelegate);
			_prev.OnFadeOutStarted ();

			_activeOverlay.tweenFactor=1.0f;
			_activeOverlay.PlayReverse ();
		}
		else
		{
			// With no previous sheet there is nothing to fade out, so the new sheet is shown at
			// once and only the fade-in plays.
			sheet.ActivateSheet ();
			sheet.OnFadeInStarted ();
			_activeOverlay.SetOnFinished (_fadeInEventDelegate);

			_activeOverlay.value = 1.0f;
			_activeOverlay.PlayForward ();
		}

		return true;
	}

	public void AutoActivateSheet(MenuSheet sheet)
	{
		if (!ActivateSheet (sheet))
			_autoactivate = sheet;
	}
}
