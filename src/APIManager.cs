using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Client of the game's server. Requests are posted as JSON to the server named by the environment
/// variable FES_SERVER_URL (this machine by default); each reply reaches its callback on the main
/// thread in a later frame.
/// </summary>
public class APIManager : MonoBehaviour
{
	public delegate void ResponseCallback(APIResponse response);

	const string DefaultServer = "http://127.0.0.1:8750";

	class Pending
	{
		public UnityWebRequest Web;
		public APIResponse Response;
		public float Sent;
	}

	static APIManager _instance;
	List<Pending> _pending = new List<Pending>();
	string _server;
	int _offset;

	public static APIManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("_APIManager_");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<APIManager>();
				_instance._server = Environment.GetEnvironmentVariable("FES_SERVER_URL") ?? DefaultServer;
			}
			return _instance;
		}
	}

	/// <summary>Seconds between the server's clock and SSTools.Seconds(), from its last reply.</summary>
	public int Offset
	{
		get { return _offset; }
	}

	/// <summary>How long the oldest request still waiting has waited, 0 when none waits.</summary>
	public float WaitTime
	{
		get { return _pending.Count == 0 ? 0f : Time.realtimeSinceStartup - _pending[0].Sent; }
	}

	public void SendRequest(string url, Dictionary<string, object> args, ResponseCallback callback, object context = null)
	{
		UnityWebRequest web = new UnityWebRequest(_server.TrimEnd('/') + url, "POST");
		web.body = System.Text.Encoding.UTF8.GetBytes(MiniJSONSS.Json.Serialize(args));
		web.SendWebRequest();

		APIResponse r = new APIResponse();
		r.Request = new APIRequest(url, args);
		r.Callback = callback;
		r.Context = context;
		_pending.Add(new Pending { Web = web, Response = r, Sent = Time.realtimeSinceStartup });
	}

	void Update()
	{
		for (int i = 0; i < _pending.Count; i++)
		{
			Pending p = _pending[i];
			if (!p.Web.isDone) continue;
			_pending.RemoveAt(i--);

			APIResponse r = p.Response;
			r.Dict = MiniJSONSS.Json.Deserialize(p.Web.text ?? string.Empty) as IDictionary;
			LocalPlayer.Instance().Online = r.Dict != null;
			if (r.Dict == null)
			{
				r.Error = "HTTP Error";
				r.Dict = new Dictionary<string, object>();
			}
			else
			{
				r.Error = SSTools.GetDictString("error", r.Dict);
				_offset = SSTools.GetDictInt("time", r.Dict) - SSTools.Seconds();
			}
			if (r.Callback != null) r.Callback(r);
		}
	}
}
