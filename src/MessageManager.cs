using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Message boxes, one at a time: a title, a text and a button that runs the message's callback; a
/// message with a callback also gets a close button that does not run it.
/// </summary>
public class MessageManager : MonoBehaviour
{
	public GameObject Box;
	public UILabel Title;
	public UILabel Text;
	public UILabel ButtonText;
	public GameObject CloseBtn;

	class Message
	{
		public string Text, Title, Button;
		public SSTools.Callback Callback;
	}

	static MessageManager __instance;
	public static MessageManager Instance { get { return __instance; } }

	List<Message> _queue = new List<Message>();
	Message _active;

	void Awake()
	{
		__instance = this;
		Box.SetActive(false);
	}

	public void AddMessage(string text, string title, SSTools.Callback callback = null, string buttonText = null)
	{
		_queue.Add(new Message { Text = text, Title = title, Callback = callback, Button = buttonText });
		if (_active == null) ShowNext();
	}

	void ShowNext()
	{
		_active = _queue.Count > 0 ? _queue[0] : null;
		Box.SetActive(_active != null);
		if (_active == null) return;
		_queue.RemoveAt(0);
		Title.text = _active.Title;
		Text.text = _active.Text;
		ButtonText.text = string.IsNullOrEmpty(_active.Button) ? "OK" : _active.Button;
		CloseBtn.SetActive(_active.Callback != null);
	}

	public void OnOk()
	{
		SSTools.Callback callback = _active != null ? _active.Callback : null;
		ShowNext();
		if (callback != null) callback();
	}

	public void OnClose()
	{
		ShowNext();
	}
}
