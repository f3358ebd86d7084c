// Stand-in for the game engine (UnityEngine, UnityEngine.SceneManagement): application, scenes,
// saved preferences, resources, input and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Imitates the engine's application, screen, device, preference, resource, input and scene
	/// services as static state set by the host. Scene loads are handed to the host's Builder, and
	/// the keys and buttons pressed in a frame are cleared by a handler on Runtime.AfterUpdate.
	/// </summary>
	public static class Application
	{
		public static string identifier = "com.example.fes";
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		public static ThreadPriority backgroundLoadingPriority;
		/// <summary>Set by the host: what Quit does (the example ends the program).</summary>
		public static Action QuitHandler;
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void Quit()
		{
			Runtime.Broadcast("OnApplicationQuit");
			QuitHandler?.Invoke();
		}
	}

	public enum ThreadPriority { Low, BelowNormal, Normal, High }

	public static class Screen
	{
		public static int width = 1280, height = 720;
		public static int sleepTimeout;
		/// <summary>
		/// The fullscreen flag is ignored, unlike Unity, which also switches the fullscreen mode.
		/// </summary>
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class SystemInfo
	{
		public static string deviceModel = "Host";
		public static string graphicsDeviceName = "None";
		public static int systemMemorySize = 4096;
		public static string deviceUniqueIdentifier = System.Environment.MachineName;
	}

	/// <summary>Preferences kept in a JSON file (PlayerPrefs.FilePath, set by the host).</summary>
	public static class PlayerPrefs
	{
		public static string FilePath = Path.Combine(AppContext.BaseDirectory, "playerprefs.json");
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(FilePath)
						? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				return values;
			}
		}
		/// <summary>Forgets what is in memory, so the next read comes from the file.</summary>
		public static void Reload() { values = null; }
		public static void Save() { File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values)); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static string GetString(string key, string def = "") { string v; return Values.TryGetValue(key, out v) ? v : def; }
		/// <summary>
		/// SetString and DeleteKey each write the whole file straight away, unlike Unity, which
		/// writes preferences to disk only on Save or on quit.
		/// </summary>
		public static void SetString(string key, string value) { Values[key] = value; Save(); }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	/// <summary>Reads src/Resources, copied beside the program.</summary>
	public static class Resources
	{
		public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static Object Load(string path)
		{
			foreach (string f in new[] { Path.Combine(Folder, path), Path.Combine(Folder, path + ".json"), Path.Combine(Folder, path + ".txt"), Path.Combine(Folder, path + ".bytes") })
				if (File.Exists(f)) return new TextAsset { name = Path.GetFileNameWithoutExtension(f), text = File.ReadAllText(f) };
			return null;
		}
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
	}

	public enum KeyCode { None, Escape, L, N, Return, Space }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	/// <summary>Input fed by the host: keys down for one frame, axes, buttons, touches and the tilt.</summary>
	public static class Input
	{
		public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
		public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
		public static readonly HashSet<string> ButtonsDown = new HashSet<string>();
		public static readonly HashSet<string> ButtonsUp = new HashSet<string>();
		public static string[] JoystickNames = new string[0];
		public static Vector3 acceleration;
		public static Touch[] touches = new Touch[0];
		public static int touchCount { get { return touches.Length; } }

		static Input() { Runtime.AfterUpdate += () => { KeysDown.Clear(); ButtonsDown.Clear(); ButtonsUp.Clear(); }; }

		public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }
		/// <summary>
		/// GetKey is true only in the frame the key went down, as GetKeyDown is. In Unity it stays
		/// true for as long as the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return KeysDown.Contains(key); }
		public static float GetAxis(string name) { float v; return Axes.TryGetValue(name, out v) ? v : 0f; }
		/// <summary>
		/// This gives the same value as GetAxis, unlike Unity, whose raw axis has no smoothing.
		/// </summary>
		public static float GetAxisRaw(string name) { return GetAxis(name); }
		public static bool GetButtonDown(string name) { return ButtonsDown.Contains(name); }
		public static bool GetButtonUp(string name) { return ButtonsUp.Contains(name); }
		public static string[] GetJoystickNames() { return JoystickNames; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponentAttribute : Attribute
	{
		public Type type;
		public RequireComponentAttribute(Type type) { this.type = type; }
	}
	public class ExecuteInEditModeAttribute : Attribute { }
	public class AddComponentMenuAttribute : Attribute { public AddComponentMenuAttribute(string menu) { } }
	public class SerializeField : Attribute { }
	public class HideInInspector : Attribute { }
	public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	public class CreateAssetMenuAttribute : Attribute { }

	public class ScriptableObject : Object { }

	public class AsyncOperation
	{
		public float progress;
		public bool isDone;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name;
	}

	/// <summary>Loads a scene by asking the host to build it by name (SceneManager.Builder).</summary>
	public static class SceneManager
	{
		/// <summary>Set by the host: builds the named scene, and returns false when it has no such scene.</summary>
		public static Func<string, bool> Builder;
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
		/// <summary>
		/// The scene is built at once, inside this call, unlike Unity, which loads it in the next
		/// frame.
		/// </summary>
		public static void LoadScene(string name, LoadSceneMode mode)
		{
			Load(name, mode, null);
		}

		public static AsyncOperation LoadSceneAsync(string name) { return LoadSceneAsync(name, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			GameObject go = new GameObject("SceneLoad " + name);
			Object.DontDestroyOnLoad(go);
			go.AddComponent<AsyncLoader>().Begin(name, mode, op);
			return op;
		}

		internal static void Load(string name, LoadSceneMode mode, AsyncOperation op)
		{
			if (mode == LoadSceneMode.Single) Runtime.UnloadScenes();
			Runtime.currentScene++;
			Runtime.BeginLoad();
			bool ok = Builder != null && Builder(name);
			Runtime.EndLoad();
			if (op != null) { op.progress = 1f; op.isDone = true; }
			if (!ok)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded: the host has no such scene");
				return;
			}
			sceneLoaded?.Invoke(new Scene { name = name }, mode);
		}
	}

	/// <summary>Loads over a few frames, as an asynchronous load does.</summary>
	class AsyncLoader : MonoBehaviour
	{
		string sceneName;
		LoadSceneMode mode;
		AsyncOperation op;

		public void Begin(string name, LoadSceneMode mode, AsyncOperation op)
		{
			sceneName = name;
			this.mode = mode;
			this.op = op;
		}

		void Update()
		{
			if (op.progress < 0.9f)
				op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
			else
			{
				Destroy(gameObject);
				SceneManager.Load(sceneName, mode, op);
			}
		}
	}
}
