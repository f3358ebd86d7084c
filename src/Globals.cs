/// <summary>
/// Settings shared by every scene: build flags, store keys and the scene LevelLoader loads next.
/// </summary>
public static class Globals
{
	public static bool Beta = false;
	public static bool ShowFPS = false;
	public static bool GooglePlay = true;
	public static bool BillerReady;
	public static string GooglePlayKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	public static string CloudSaveName = "fes_save";
	public static string PRIVACY_URL = "http://gamestudio.example/privacy";
	public static int CustomPaintId = 100;
	public static string NextLevelName;

	/// <summary>Devices with less than 1.5 GB start on low quality without traffic.</summary>
	public static bool IsLowMemory()
	{
		return UnityEngine.SystemInfo.systemMemorySize < 1500;
	}
}
