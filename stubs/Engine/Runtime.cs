// Stand-in for the game engine (UnityEngine): the player loop with a fixed frame step, coroutines,
// Time and Debug. The host calls Runtime.Frame() once per frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Each Frame call runs Start for newly awoken scripts, then Update, coroutines, LateUpdate,
	/// trigger checks, end-of-frame coroutines and due destroys, and then advances time by a fixed
	/// step; unlike Unity, it sends no FixedUpdate and renders nothing.
	/// </summary>
	public static class Runtime
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<KeyValuePair<float, Object>> pendingDestroy = new List<KeyValuePair<float, Object>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static int loading;
		static readonly List<GameObject> loaded = new List<GameObject>();
		internal static int currentScene;

		/// <summary>Called by the engine parts that run on every frame (timers, physics).</summary>
		public static event Action BeforeUpdate, AfterUpdate;

		public static IEnumerable<GameObject> AllObjects()
		{
			return objects.FindAll(o => !o.destroyed);
		}

		public static bool Matches(GameObject go, string path)
		{
			string[] parts = path.TrimStart('/').Split('/');
			Transform t = go.transform;
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (t == null || t.name != parts[i]) return false;
				t = t.parent;
			}
			return !path.StartsWith("/") || t == null;
		}

		internal static void Register(GameObject go)
		{
			go.scene = currentScene;
			objects.Add(go);
		}

		internal static MethodInfo FindMethod(Type t, string name)
		{
			string key = t.FullName + "." + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type b = t; b != null && m == null; b = b.BaseType)
				foreach (MethodInfo mi in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name) { m = mi; break; }
			methods[key] = m;
			return m;
		}

		/// <summary>Exceptions thrown by scripts: logged and kept, and the loop goes on, as the engine does.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		public static object Send(Component c, string name, params object[] args)
		{
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null) return null;
			object[] a = m.GetParameters().Length == args.Length ? args : null;
			object r;
			try
			{
				r = m.Invoke(c, a);
			}
			catch (TargetInvocationException x)
			{
				Exceptions.Add(x.InnerException);
				Debug.LogError(x.InnerException.ToString());
				return null;
			}
			if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
			return r;
		}

		/// <summary>Objects built inside BeginLoad/EndLoad are awoken at EndLoad, after their fields are set, as a loaded scene is.</summary>
		public static void BeginLoad() { loading++; }
		public static void EndLoad()
		{
			if (--loading > 0) return;
			var list = new List<GameObject>(loaded);
			loaded.Clear();
			foreach (GameObject go in list)
				if (!go.destroyed) Awaken(go.transform.root.gameObject);
		}

		/// <summary>
		/// Takes a hierarchy out of the scenes: a prefab, never awoken, updated or found, only copied
		/// by Instantiate. Build it between BeginLoad and EndLoad.
		/// </summary>
		public static GameObject MakePrefab(GameObject root)
		{
			loaded.Remove(root);
			foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
			{
				objects.Remove(t.gameObject);
				loaded.Remove(t.gameObject);
			}
			return root;
		}

		internal static void Created(GameObject root)
		{
			void reg(Transform t)
			{
				Register(t.gameObject);
				foreach (Transform c in t.children) reg(c);
			}
			reg(root.transform);
			if (loading > 0) loaded.Add(root);
			else Awaken(root);
		}

		internal static void Added(Component c)
		{
			if (loading > 0) { if (!loaded.Contains(c.gameObject)) loaded.Add(c.gameObject); return; }
			if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Wake(mb);
		}

		static void Awaken(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.awoken) Wake(mb);
			foreach (Transform t in go.transform.children.ToArray())
				Awaken(t.gameObject);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				Send(mb, "Awake");
			}
			if (mb.enabled && !mb.destroyed) Send(mb, "OnEnable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (loading > 0 && nowActive) { loaded.Add(go); return; }
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && (nowActive ? true : mb.enabled && mb.awoken))
				{
					if (nowActive) Wake(mb);
					else Send(mb, "OnDisable");
					if (!nowActive) StopCoroutines(mb);
				}
			foreach (Transform t in go.transform.children.ToArray())
				if (t.gameObject.activeSelf) ActiveChanged(t.gameObject, nowActive);
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			if (!(b is MonoBehaviour mb)) return;
			if (enabled) Wake(mb);
			else if (mb.awoken) Send(mb, "OnDisable");
		}

		internal static void DestroyLater(Object o, float t) { pendingDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, o)); }

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				foreach (Transform t in go.transform.children.ToArray()) DestroyNow(t.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c);
				go.destroyed = true;
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (o is Component c)
				DestroyComponent(c);
			else
				o.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb && mb.awoken)
			{
				if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnDisable");
				Send(mb, "OnDestroy");
				StopCoroutines(mb);
			}
			c.destroyed = true;
		}

		/// <summary>Destroys every object of the loaded scenes but those kept with DontDestroyOnLoad.</summary>
		public static void UnloadScenes()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
		}

		/// <summary>Sends a message to every script of the live objects, as the engine does for application events.</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour mb && mb.enabled) Send(mb, message, args);
		}

		/// <summary>Forgets every object, coroutine and pending destroy at once, as when the program ends.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects) go.destroyed = true;
			objects.Clear();
			routines.Clear();
			pendingDestroy.Clear();
			loaded.Clear();
			loading = 0;
			Exceptions.Clear();
			Input.KeysDown.Clear();
			Physics.Reset();
			Time.timeScale = 1f;
		}

		/// <summary>Waits up to the given time for the web requests in flight to be answered.</summary>
		public static void WaitForNetwork(int milliseconds)
		{
			var sw = System.Diagnostics.Stopwatch.StartNew();
			while (Networking.UnityWebRequest.inFlight > 0 && sw.ElapsedMilliseconds < milliseconds)
				System.Threading.Thread.Sleep(1);
		}

		/// <summary>Runs Start for the behaviours awoken since, as the engine does before their first update or physics step.</summary>
		static List<MonoBehaviour> StartPending()
		{
			var behaviours = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				foreach (Component c in go.components)
					if (c is MonoBehaviour mb && mb.awoken) behaviours.Add(mb);
			foreach (MonoBehaviour mb in behaviours)
				if (mb.isActiveAndEnabled && !mb.destroyed && !mb.started)
				{
					mb.started = true;
					Send(mb, "Start");
				}
			return behaviours;
		}

		public static void Frame()
		{
			List<MonoBehaviour> behaviours = StartPending();
			BeforeUpdate?.Invoke();
			foreach (MonoBehaviour mb in behaviours)
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Send(mb, "Update");
			StepRoutines(false);
			foreach (MonoBehaviour mb in behaviours)
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Send(mb, "LateUpdate");
			StartPending();
			// Trigger messages are sent here once per frame, after LateUpdate, whereas Unity sends
			// them from its physics step, before Update.
			AfterUpdate?.Invoke();
			StepRoutines(true);
			foreach (var p in pendingDestroy.ToArray())
				if (p.Key <= Time.time)
				{
					pendingDestroy.Remove(p);
					DestroyNow(p.Value);
				}
			Time.Advance();
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, stack = new Stack<IEnumerator>() };
			c.stack.Push(routine);
			routines.Add(c);
			Step(c, false);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in routines.ToArray())
				if (c.owner == (object)owner) { c.done = true; routines.Remove(c); }
		}

		static void StepRoutines(bool endOfFrame)
		{
			foreach (Coroutine c in routines.ToArray())
				if (!c.done && (c.wait is WaitForEndOfFrame) == endOfFrame && (endOfFrame || c.frame != Time.frameCount)) Step(c, true);
		}

		static void Step(Coroutine c, bool resumed)
		{
			object w = c.wait;
			if (resumed)
			{
				if (w is WaitForSeconds ws && Time.time < ws.until) return;
				if (w is Coroutine inner && !inner.done) return;
				if (w is AsyncOperation op && !op.isDone) return;
			}
			c.frame = Time.frameCount;
			while (c.stack.Count > 0)
			{
				IEnumerator e = c.stack.Peek();
				if (!e.MoveNext())
				{
					c.stack.Pop();
					continue;
				}
				object y = e.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				if (y is WaitForSeconds ws) ws.until = Time.time + ws.seconds;
				c.wait = y;
				return;
			}
			c.done = true;
			routines.Remove(c);
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack;
		internal object wait;
		internal bool done;
		internal int frame;
	}

	public class WaitForEndOfFrame { }

	public class WaitForSeconds
	{
		internal float seconds, until;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Time
	{
		/// <summary>The fixed frame step of the stand-in, in seconds; the host may change it.</summary>
		public static float Step = 1f / 30f;
		public static float time;
		public static float unscaledTime;
		public static float timeScale = 1f;
		public static int frameCount;
		/// <summary>
		/// Gives the fixed step times timeScale, not the measured length of the frame as in Unity.
		/// </summary>
		public static float deltaTime { get { return Step * timeScale; } }
		/// <summary>
		/// Advances by Step each frame rather than with the wall clock, unlike Unity.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }

		internal static void Advance()
		{
			time += deltaTime;
			unscaledTime += Step;
			frameCount++;
		}
	}

	public static class Debug
	{
		public static event Action<string> Logged;
		public static void Log(object message)
		{
			string s = message == null ? "Null" : message.ToString();
			Console.WriteLine(s);
			Logged?.Invoke(s);
		}
		/// <summary>
		/// Writes the same way as Log, with no error marking, whereas Unity records the message as
		/// an error.
		/// </summary>
		public static void LogError(object message) { Log(message); }
		/// <summary>
		/// Draws nothing, unlike Unity, which draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}
}
