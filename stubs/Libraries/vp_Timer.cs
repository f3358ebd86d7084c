// Stand-in for the vp_Timer library: timers that run on the player loop and call back after a delay.
using System.Collections.Generic;
using UnityEngine;

public class vp_Timer : Object
{
	public delegate void Callback();
	static readonly List<vp_Timer> active = new List<vp_Timer>();
	Callback callback;
	float due, interval;
	int left;

	static vp_Timer() { Runtime.BeforeUpdate += Tick; }

	/// <summary>Calls back after delay, then again every interval until the iterations are done (0: forever).</summary>
	public static vp_Timer In(float delay, Callback callback, int iterations, float interval)
	{
		vp_Timer t = new vp_Timer { callback = callback, due = Time.time + delay, interval = interval, left = iterations };
		active.Add(t);
		return t;
	}

	/// <summary>For the host: drops every timer, as when the program ends.</summary>
	public static void CancelAll()
	{
		active.Clear();
	}

	public void Cancel()
	{
		active.Remove(this);
		Object.DestroyImmediate(this);
	}

	static void Tick()
	{
		foreach (vp_Timer t in active.ToArray())
		{
			if (t.destroyed || Time.time < t.due) continue;
			if (t.left == 1) t.Cancel();
			else
			{
				if (t.left > 1) t.left--;
				t.due = Time.time + t.interval;
			}
			t.callback();
		}
	}
}
