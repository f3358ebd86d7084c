using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: starts the server stand-in, builds the scenes by name when the game loads them,
/// runs the player loop and carries out the typed commands.
/// </summary>
public static class Host
{
	static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
	{
		{ "Intro", IntroScene.Build },
		{ "LevelLoader", LevelLoaderScene.Build },
		{ "Menu", MenuScene.Build },
		{ "IW_World", WorldScene.Build },
		{ "Traffic", TrafficScene.Build },
	};

	/// <summary>Every static of the game as it starts, read before any of its code has run.</summary>
	static readonly List<KeyValuePair<System.Reflection.FieldInfo, object>> initialStatics = new List<KeyValuePair<System.Reflection.FieldInfo, object>>();

	static Host()
	{
		foreach (Type t in typeof(LocalPlayer).Assembly.GetTypes())
			if (!t.IsGenericTypeDefinition)
				foreach (var f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
					if (!f.IsLiteral && !f.IsInitOnly) initialStatics.Add(new KeyValuePair<System.Reflection.FieldInfo, object>(f, f.GetValue(null)));
	}

	public static FesServer.GameServer Server;
	public static bool Quit;

	/// <summary>
	/// Starts the game; the saved game, the files and the server's ledger are kept in the folder given,
	/// else in the one the environment variable FES_DATA_FOLDER names, else in "fes-game" under the
	/// system's temporary folder.
	/// </summary>
	public static void Start(string dataFolder = null)
	{
		dataFolder = dataFolder ?? Environment.GetEnvironmentVariable("FES_DATA_FOLDER") ?? Path.Combine(Path.GetTempPath(), "fes-game");
		Directory.CreateDirectory(dataFolder);
		PlayerPrefs.FilePath = Path.Combine(dataFolder, "playerprefs.json");
		PlayerPrefs.Reload();
		UnifiedIO.Directory.Root = Path.Combine(dataFolder, "files");
		if (Server == null)
		{
			GameDataProperties data = Prefabs.GameData.GetComponent<GameDataProperties>();
			data.Initialize();
			Server = new FesServer.GameServer(new FesServer.Catalogue
			{
				ItemPrice = id => data.GetItem(id) == null ? -1 : data.GetItemPrice(id),
				VehiclePrice = id => data.Vehicles.FirstOrDefault(v => v.ID == id)?.Price ?? -1,
				Fire = nr => { FireObjectData f = data.GetFireObjectDataNum(nr); return (f.Category, f.MaxLod); },
				StartVehicle = LocalPlayer.Instance().VehicleID,
				AdValue = LocalPlayer.Instance().AdValue,
				FuelPrice = LocalPlayer.Instance().FuelPrice,
			});
			Environment.SetEnvironmentVariable("FES_SERVER_URL", Server.Start(0));
		}
		Server.Open(Path.Combine(dataFolder, "ledger.json"));
		SceneManager.Builder = name =>
		{
			Action build;
			if (!scenes.TryGetValue(name, out build)) return false;
			build();
			return true;
		};
		Application.QuitHandler = () => { Quit = true; Console.WriteLine("Application.Quit"); };
		SceneManager.LoadScene("Intro");
	}

	/// <summary>
	/// Ends the game as the program ending would, and starts it again on the same saved data: the
	/// engine's world, the timers, the ad services and every static of the game are renewed.
	/// </summary>
	public static void Restart(string dataFolder)
	{
		Runtime.Reset();
		vp_Timer.CancelAll();
		IronSourceEvents.onRewardedVideoAdRewardedEvent = null;
		IronSourceEvents.onRewardedVideoAdClosedEvent = null;
		UnityEngine.Advertisements.Advertisement.isShowing = false;
		foreach (var s in initialStatics) s.Key.SetValue(null, s.Value);
		Quit = false;
		Start(dataFolder);
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n && !Quit; i++)
		{
			Runtime.WaitForNetwork(2000);
			Runtime.Frame();
		}
	}

	/// <summary>
	/// The active object at a path of names joined by '/', from a root or from anywhere below one;
	/// "Name[i]" is the i-th of same-named siblings, as tree prints them.
	/// </summary>
	public static GameObject Find(string path)
	{
		string[] parts = path.Trim('/').Split('/');
		foreach (GameObject start in Runtime.AllObjects().Where(o => o.activeInHierarchy && Label(o.transform) == parts[0]).ToList())
		{
			Transform t = start.transform;
			for (int i = 1; i < parts.Length && t != null; i++)
				t = t.Cast<Transform>().FirstOrDefault(c => c.gameObject.activeInHierarchy && Label(c) == parts[i]);
			if (t != null) return t.gameObject;
		}
		throw new ArgumentException("no active object at " + path);
	}

	/// <summary>The name, with the index among active same-named siblings when there are several.</summary>
	static string Label(Transform t)
	{
		if (t.parent == null) return t.name;
		var same = t.parent.Cast<Transform>().Where(c => c.name == t.name && c.gameObject.activeInHierarchy).ToList();
		return same.Count > 1 ? t.name + "[" + same.IndexOf(t) + "]" : t.name;
	}

	/// <summary>Carries out one typed command and returns what it printed.</summary>
	public static string Run(string line)
	{
		string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0) return "";
		// A path may hold spaces ("Cell 2_1"): it is all between the command and its trailing values.
		int values = a[0] == "place" ? 3 : a[0] == "slide" || a[0] == "hold" ? 1 : 0;
		if (a.Length > 2 + values) a = new[] { a[0], string.Join(" ", a.Skip(1).Take(a.Length - 1 - values)) }.Concat(a.Skip(a.Length - values)).ToArray();
		string output = "";
		try
		{
			switch (a[0])
			{
				case "frames": Frames(int.Parse(a[1])); break;
				case "tree": output = Tree(a.Length > 1 ? Find(a[1]).transform : null); break;
				case "show": output = State(Find(a[1])); break;
				case "press": Send(Find(a[1]), "OnClick"); break;
				case "toggle": Find(a[1]).GetComponent<UIToggle>().value = true; break;
				case "slide": Find(a[1]).GetComponent<UIProgressBar>().value = float.Parse(a[2], System.Globalization.CultureInfo.InvariantCulture); break;
				case "hold": Send(Find(a[1]), "OnPress", a[2] == "on"); break;
				case "key":
					Input.KeysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), a[1]));
					Frames(1);
					break;
				case "place":
					float[] p = a.Skip(2).Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
					Find(a[1]).transform.position = new Vector3(p[0], p[1], p[2]);
					break;
				default: output = "unknown command " + a[0]; break;
			}
		}
		catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is NullReferenceException)
		{
			output = "error: " + e.Message;
		}
		if (output.Length > 0) Console.WriteLine(output);
		return output;
	}

	static void Send(GameObject go, string message, params object[] args)
	{
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			if (mb.isActiveAndEnabled) Runtime.Send(mb, message, args);
	}

	static string State(GameObject go)
	{
		UILabel l = go.GetComponent<UILabel>();
		if (l != null) return l.text;
		UIToggle t = go.GetComponent<UIToggle>();
		if (t != null) return t.value ? "on" : "off";
		UIProgressBar b = go.GetComponent<UIProgressBar>();
		if (b != null) return b.value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
		UIButton u = go.GetComponent<UIButton>();
		if (u != null) return u.isEnabled ? "enabled" : "disabled";
		return go.activeInHierarchy ? "active" : "inactive";
	}

	static string Tree(Transform root)
	{
		var sb = new StringBuilder();
		IEnumerable<Transform> tops = root != null ? new[] { root } :
			Runtime.AllObjects().Where(o => o.transform.parent == null && o.activeInHierarchy).Select(o => o.transform);
		foreach (Transform t in tops) Tree(t, 0, sb);
		return sb.ToString().TrimEnd();
	}

	static void Tree(Transform t, int depth, StringBuilder sb)
	{
		if (!t.gameObject.activeInHierarchy) return;
		sb.Append(' ', depth * 2).Append(Label(t));
		bool widget = t.GetComponent<UILabel>() != null || t.GetComponent<UIToggle>() != null || t.GetComponent<UIProgressBar>() != null;
		if (widget) sb.Append(": ").Append(State(t.gameObject));
		sb.AppendLine();
		foreach (Transform c in t) Tree(c, depth + 1, sb);
	}
}
