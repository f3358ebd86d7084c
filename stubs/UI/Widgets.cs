// Stand-in for the UI kit: widgets, labels, sprites, textures, buttons, toggles, sliders, grids,
// panels, the event listener, event delegates and its helpers. Nothing is drawn; the host reads
// the values and clicks by sending OnClick / OnPress as the kit's camera does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
	public string spriteName = "";
	public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : UIWidget
{
	/// <summary>
	/// Only checks that the widget is active in the hierarchy, while NGUI's panel also tests the
	/// widget against its clipping area.
	/// </summary>
	public bool IsVisible(UIWidget w) { return w != null && w.gameObject.activeInHierarchy; }
	/// <summary>
	/// Does nothing in this stub; in NGUI it recomputes the anchored positions.
	/// </summary>
	public void UpdateAnchors() { }
}

public class UIButton : MonoBehaviour
{
	public static UIButton current;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public Color defaultColor = Color.white;
	public string normalSprite = "";
	bool _enabled = true;

	public bool isEnabled
	{
		get { return _enabled && enabled; }
		set { _enabled = value; }
	}

	public void UpdateColor(bool instant)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = isEnabled ? defaultColor : Color.grey;
		UISprite s = w as UISprite;
		if (s != null && !string.IsNullOrEmpty(normalSprite)) s.spriteName = normalSprite;
	}

	void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}
}

public class UIToggle : MonoBehaviour
{
	public static UIToggle current;
	public int group;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool _value;

	public bool value
	{
		get { return _value; }
		set { Set(value); }
	}

	void Set(bool state)
	{
		if (state == _value) return;
		if (state && group != 0)
			foreach (UIToggle t in UnityEngine.Object.FindObjectsOfType<UIToggle>())
				if (t != this && t.group == group && t._value) t.Set(false);
		_value = state;
		UIToggle prev = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = prev;
	}

	void OnClick()
	{
		if (enabled) value = group == 0 ? !_value : true;
	}
}

public class UIProgressBar : UIWidget
{
	public static UIProgressBar current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	float _value = 1f;

	public float value
	{
		get { return _value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == _value) return;
			_value = v;
			UIProgressBar prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}
}

public class UISlider : UIProgressBar { }

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;

	public List<Transform> GetChildList()
	{
		var list = new List<Transform>();
		foreach (Transform t in transform)
			if (t.gameObject.activeSelf) list.Add(t);
		return list;
	}

	public void Reposition()
	{
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; i++) list[i].localPosition = new Vector3(i * cellWidth, 0, 0);
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback();
	public OnCenterCallback onFinished;
	public GameObject centeredObject;

	/// <summary>
	/// Calls onFinished at once in this stub, while NGUI springs the scroll view towards the target
	/// and calls onFinished only when that spring ends.
	/// </summary>
	public void CenterOn(Transform target)
	{
		centeredObject = target != null ? target.gameObject : null;
		if (onFinished != null) onFinished();
	}
}

/// <summary>Centres the grid item that is clicked.</summary>
public class UICenterOnClick : MonoBehaviour
{
	void OnClick()
	{
		UICenterOnChild center = NGUITools.FindInParents<UICenterOnChild>(gameObject);
		if (center != null) center.CenterOn(transform);
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void BoolDelegate(GameObject go, bool state);
	public BoolDelegate onPress;

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener l = go.GetComponent<UIEventListener>();
		return l != null ? l : go.AddComponent<UIEventListener>();
	}

	void OnPress(bool pressed)
	{
		if (onPress != null) onPress(gameObject, pressed);
	}
}

/// <summary>A callback, or a target script and the name of its method.</summary>
[Serializable]
public class EventDelegate
{
	public delegate void Callback();
	public MonoBehaviour target;
	public string methodName;
	[NonSerialized] Callback _callback;

	public EventDelegate() { }
	public EventDelegate(Callback call) { _callback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	public void Execute()
	{
		if (_callback != null) { _callback(); return; }
		if (target != null && !string.IsNullOrEmpty(methodName))
			Runtime.Send(target, methodName);
	}


	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray()) d.Execute();
	}
}

public static class NGUITools
{
	public static float soundVolume = 1f;

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab, parent.transform);
		go.name = prefab.name;
		go.layer = parent.layer;
		return go;
	}

	public static T AddMissingComponent<T>(GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		return c != null ? c : go.AddComponent<T>();
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}

	/// <summary>
	/// Plays nothing and returns null in this stub, unlike NGUI, which plays the clip through an
	/// AudioSource at the given volume and returns that source.
	/// </summary>
	public static AudioSource PlaySound(AudioClip clip, float volume) { return null; }
}

/// <summary>A growable list, as the UI kit's.</summary>
public class BetterList<T> : IEnumerable<T>
{
	readonly List<T> items = new List<T>();
	public int Count { get { return items.Count; } }
	public T this[int i] { get { return items[i]; } set { items[i] = value; } }
	public void Add(T item) { items.Add(item); }
	public bool Remove(T item) { return items.Remove(item); }
	public void RemoveAt(int i) { items.RemoveAt(i); }
	public void Clear() { items.Clear(); }
	public void Release() { items.Clear(); }
	public bool Contains(T item) { return items.Contains(item); }
	public T Pop()
	{
		T last = items[items.Count - 1];
		items.RemoveAt(items.Count - 1);
		return last;
	}
	public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
	IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
}
