/*
 * Builds scene objects in code. Obj makes a named object under an optional parent, and Add
 * attaches a component and runs its setup at once. The widget helpers combine these into buttons,
 * toggles, sliders, tweens and tags, wiring their events to a handler named by string on a target
 * behaviour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Helpers that put scene objects together, as the engine's editor would.</summary>
public static class B
{
	public static GameObject Obj(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		// Passing false keeps the new object's local position, rotation and scale rather than its
		// world ones, so children start at the parent's origin.
		if (parent != null) go.transform.SetParent(parent, false);
		go.SetActive(active);
		return go;
	}

	public static T Add<T>(GameObject go, Action<T> init = null) where T : Component
	{
		T c = go.AddComponent<T>();
		// The setup runs before the component is returned, so a caller's lambda reads loop
		// variables as they stand at that moment.
		if (init != null) init(c);
		return c;
	}

	public static T Child<T>(Transform parent, string name, Action<T> init = null) where T : Component
	{
		return Add(Obj(name, parent), init);
	}

	public static UILabel Label(Transform parent, string name, string text = "")
	{
		return Child<UILabel>(parent, name, l => l.text = text);
	}

	public static EventDelegate Call(MonoBehaviour target, string method)
	{
		return new EventDelegate(target, method);
	}

	/// <summary>A button with a sprite, a label, and its click wired to target.method.</summary>
	public static UIButton Button(Transform parent, string name, MonoBehaviour target, string method, string text = "")
	{
		GameObject go = Obj(name, parent);
		Add<UISprite>(go);
		UIButton b = Add<UIButton>(go);
		// A null target leaves the click unwired, as for the garage's Burner button.
		if (target != null) b.onClick.Add(Call(target, method));
		Label(go.transform, "Label", text);
		return b;
	}

	public static UIToggle Toggle(Transform parent, string name, MonoBehaviour target, string method, int group = 0)
	{
		GameObject go = Obj(name, parent);
		Add<UISprite>(go);
		UIToggle t = Add<UIToggle>(go, x => x.group = group);
		if (target != null) t.onChange.Add(Call(target, method));
		return t;
	}

	public static UISlider Slider(Transform parent, string name, MonoBehaviour target, string method)
	{
		UISlider s = Child<UISlider>(parent, name);
		if (target != null) s.onChange.Add(Call(target, method));
		return s;
	}

	/// <summary>A tween that waits to be played, as dialogs have.</summary>
	public static T Tween<T>(GameObject go, float duration = 0.3f) where T : UITweener
	{
		T t = Add<T>(go, x => x.duration = duration);
		t.enabled = false;
		return t;
	}

	public static Tag Tag(GameObject go, int intValue, string stringValue = null)
	{
		return Add<Tag>(go, t => { t.IntValue = intValue; t.StringValue = stringValue; });
	}
}
