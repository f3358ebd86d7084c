// Stand-in for the phone (AndroidJavaClass / AndroidJavaObject) and the engine's Social API: no other
// apps are installed, calls to the phone's own classes do nothing, and nobody is signed in.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		readonly Dictionary<string, object> fields = new Dictionary<string, object>();
		readonly List<AndroidJavaObject> items;

		public AndroidJavaObject(string className) { }
		AndroidJavaObject(List<AndroidJavaObject> items) { this.items = items; }

		/// <summary>The package manager answers with the installed packages: an empty list here.</summary>
		public T Call<T>(string method, params object[] args)
		{
			object r = null;
			if (method == "getPackageManager") r = this;
			else if (method == "getInstalledPackages") r = new AndroidJavaObject(new List<AndroidJavaObject>());
			else if (method == "size") r = items.Count;
			else if (method == "get") r = items[(int)args[0]];
			return (T)r;
		}

		public T Get<T>(string field) { return (T)fields[field]; }

		/// <summary>Releases the phone's reference; there is none to release here.</summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
		public T GetStatic<T>(string field) { return (T)(object)new AndroidJavaObject("currentActivity"); }
		public void CallStatic(string method, params object[] args) { }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum UserState { Online, Offline }

	public class LocalUser
	{
		public bool authenticated;
		public string id = "";
		public string userName = "";
		public UserState state = UserState.Offline;
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static readonly SocialPlatforms.LocalUser localUser = new SocialPlatforms.LocalUser();
	}
}
