// Stand-in for the game engine's web requests (UnityEngine.Networking): the request runs on a worker
// thread and isDone turns true when the answer is in. The host can wait for requests in flight
// (Runtime.WaitForNetwork), so that a reply is handed on in the frame after the one that sent it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		internal static int inFlight;

		public string url;
		public string method;
		public byte[] body;
		public string text;
		volatile bool _done;
		public bool isDone { get { return _done; } }

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public void SendWebRequest()
		{
			Interlocked.Increment(ref inFlight);
			Task.Run(async () =>
			{
				try
				{
					var msg = new HttpRequestMessage(new HttpMethod(method), url);
					if (body != null) msg.Content = new ByteArrayContent(body);
					HttpResponseMessage r = await client.SendAsync(msg);
					if (r.IsSuccessStatusCode) text = await r.Content.ReadAsStringAsync();
				}
				catch (Exception)
				{
					// An unreachable server leaves text null, which the caller takes as an HTTP error.
				}
				_done = true;
				Interlocked.Decrement(ref inFlight);
			});
		}
	}
}
