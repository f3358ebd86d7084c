using UnityEngine;

public class StaticInterop 
{
	public delegate void CallbackArg0();

	public static void CallOpenFacebookProfile()
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");

		AndroidJavaObject appList = packageManager.Call<AndroidJavaObject> ("getInstalledPackages", 0);
		int size = appList.Call<int> ("size");
		for (int i = 0; i < size; i++) 
		{
			AndroidJavaObject appInfo = appList.Call<AndroidJavaObject> ("get", i);
			string packageName = appInfo.Get<string> ("packageName");
			
			// Opens the in-app link when the matching package is installed; if no package matches,
			// it falls back to the web address.
			if (packageName.CompareTo ("com.facebook.katana") == 0) 
			{
				Application.OpenURL("fb://page/000000000000000");
				return;
			}
		}
		Application.OpenURL("http://fb.me/example-page");
	}

	public static void CallShowDetailStorePage()
	{	
		if (Globals.GooglePlay)
		{
			Application.OpenURL("market://details?id=com.example.fes");
		}
		else
		{
			Application.OpenURL("amzn://apps/android?p=com.example.fes");
		}
	}

	/// <summary>
	/// Cached package list; passing cleanAppCache to ShowAppStorePage makes the next AppsInstalled
	/// call query the system again instead of reusing it.
	/// </summary>
	private static AndroidJavaObject gAppList;
	public static void ShowAppStorePage(string id, bool cleanAppCache = false)
	{
		if (cleanAppCache)
		{
			gAppList = null;
		}

		if (Globals.GooglePlay)
		{
			Application.OpenURL("market://details?id=" + id);
		}
		else
		{
			Application.OpenURL("amzn://apps/android?p=" + id);
		}
	}

	public static int AppsInstalled(string[] appids)
	{
		int apps = 0;
		if (gAppList == null)
		{
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
			
			gAppList = packageManager.Call<AndroidJavaObject> ("getInstalledPackages", 0);
		}
		int size = gAppList.Call<int> ("size");
		for (int i = 0; i < size; i++) 
		{
			AndroidJavaObject appInfo = gAppList.Call<AndroidJavaObject> ("get", i);
			string packageName = appInfo.Get<string> ("packageName");
			appInfo.Dispose();
			
			// Each id is compared on its own, so an id listed twice counts twice.
			for (int j = 0; j < appids.Length; j++)
			{
				if (packageName.CompareTo (appids[j]) == 0) 
				{
					apps++;
				}
			}
		}
		return apps;
	}
}
