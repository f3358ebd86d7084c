// Stand-in for the UI kit's tweens: they run over Time from 'from' to 'to' and then call onFinished.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Steps by the scaled Time.deltaTime here, with no start delay, while an NGUI tween ignores the
/// time scale by default and steps on real time.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }
	public Style style = Style.Once;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float _factor;
	int _direction = 1;

	public float tweenFactor
	{
		get { return _factor; }
		set { _factor = Mathf.Clamp01(value); Sample(_factor, false); }
	}

	public void PlayForward() { Play(1); }
	public void PlayReverse() { Play(-1); }
	void Play(int direction)
	{
		_direction = direction;
		enabled = true;
	}

	public void ResetToBeginning()
	{
		_factor = _direction > 0 ? 0f : 1f;
		Sample(_factor, false);
	}

	public void SetOnFinished(EventDelegate.Callback call) { SetOnFinished(new EventDelegate(call)); }
	public void SetOnFinished(EventDelegate del)
	{
		onFinished.Clear();
		onFinished.Add(del);
	}
	public void RemoveOnFinished(EventDelegate del) { onFinished.Remove(del); }

	void Update()
	{
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		_factor += step * _direction;
		bool done = false;
		if (style == Style.Once)
		{
			if (_factor >= 1f || _factor <= 0f) { _factor = Mathf.Clamp01(_factor); done = true; }
		}
		else if (style == Style.Loop)
			_factor = Mathf.Repeat(_factor, 1f);
		else if (_factor >= 1f || _factor <= 0f)
		{
			_factor = Mathf.Clamp01(_factor);
			_direction = -_direction;
		}
		Sample(_factor, done);
		if (done)
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	/// <summary>
	/// Samples linearly in this stub; NGUI first passes the factor through the tween's easing
	/// method and animation curve.
	/// </summary>
	public void Sample(float factor, bool isFinished) { OnUpdate(Mathf.Clamp01(factor), isFinished); }
	protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;
	public float value
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.color.a : 1f; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) { Color c = w.color; c.a = value; w.color = c; } }
	}
	protected override void OnUpdate(float f, bool finished) { value = Mathf.Lerp(from, to, f); }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;
	public void SetStartToCurrentValue() { from = transform.localScale; }
	protected override void OnUpdate(float f, bool finished) { transform.localScale = Vector3.Lerp(from, to, f); }
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;
	protected override void OnUpdate(float f, bool finished)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = Color.Lerp(from, to, f);
	}
}

public class TweenVolume : UITweener
{
	public float from = 1f, to = 1f;
	public AudioSource audioSource { get { return GetComponent<AudioSource>(); } }
	protected override void OnUpdate(float f, bool finished)
	{
		if (audioSource != null) audioSource.volume = Mathf.Lerp(from, to, f);
	}
}

public class TweenTransform : UITweener
{
	public Transform from, to;
	protected override void OnUpdate(float f, bool finished)
	{
		if (from == null || to == null) return;
		transform.position = Vector3.Lerp(from.position, to.position, f);
		transform.localScale = Vector3.Lerp(from.localScale, to.localScale, f);
	}
}
