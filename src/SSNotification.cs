using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Short messages shown one at a time in a label for ShowTime seconds; an important one goes before
/// the others waiting.
/// </summary>
public class SSNotification : MonoBehaviour
{
	public UILabel Text;
	public float ShowTime = 2.0f;

	List<string> _queue = new List<string>();
	float _hideTime = -1f;

	public void Add(string text, bool important)
	{
		if (important) _queue.Insert(0, text);
		else _queue.Add(text);
	}

	public void CancelActiveMessage(bool clearQueue)
	{
		if (clearQueue) _queue.Clear();
		_hideTime = -1f;
		Text.gameObject.SetActive(false);
	}

	void Update()
	{
		if (_hideTime >= 0f && Time.time >= _hideTime) CancelActiveMessage(false);
		if (_hideTime < 0f && _queue.Count > 0)
		{
			Text.text = _queue[0];
			_queue.RemoveAt(0);
			Text.gameObject.SetActive(true);
			_hideTime = Time.time + ShowTime;
		}
	}
}
