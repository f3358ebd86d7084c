using UnityEngine;

/// <summary>
/// The full-screen overlay of the world: black while loading (with a text), fading in and out, and
/// a cycle that fades out, runs something on the dark screen, fades in and runs the rest.
/// </summary>
public class OverlayManager : MonoBehaviour
{
	public TweenAlpha Overlay;
	public UILabel Text;

	static OverlayManager _instance;
	SSTools.Callback _done;

	public static OverlayManager Instance { get { return _instance; } }

	void Awake()
	{
		_instance = this;
	}

	public void SetBlack()
	{
		Overlay.gameObject.SetActive(true);
		Overlay.enabled = false;
		Overlay.value = 1f;
	}

	public void SetText(string text)
	{
		Text.text = text;
	}

	public bool IsPlaying()
	{
		return Overlay.enabled;
	}

	public void DoFadeIn(SSTools.Callback done)
	{
		Play(false, done);
	}

	public void DoFadeOut(SSTools.Callback done)
	{
		Play(true, done);
	}

	/// <summary>Fades out, runs onDark, fades in, then runs onDone.</summary>
	public void DoCycle(SSTools.Callback onDark, SSTools.Callback onDone = null)
	{
		DoFadeOut(() =>
		{
			if (onDark != null) onDark();
			DoFadeIn(onDone);
		});
	}

	void Play(bool toBlack, SSTools.Callback done)
	{
		_done = done;
		Overlay.gameObject.SetActive(true);
		Overlay.from = 0f;
		Overlay.to = 1f;
		Overlay.SetOnFinished(OnFinished);
		if (toBlack) Overlay.PlayForward();
		else Overlay.PlayReverse();
	}

	void OnFinished()
	{
		if (Overlay.value < 0.5f) Overlay.gameObject.SetActive(false);
		SSTools.Callback done = _done;
		_done = null;
		if (done != null) done();
	}
}
