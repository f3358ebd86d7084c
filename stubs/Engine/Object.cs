// Stand-in for the game engine (UnityEngine): objects, game objects, components, behaviours and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// ToString here gives the short type name, as "Door (GameObject)", where Unity gives the full
	/// name, as "Door (UnityEngine.GameObject)".
	/// </summary>
	public class Object
	{
		string _name = "";
		internal bool destroyed;
		public virtual string name { get { return _name; } set { _name = value; } }

		public static implicit operator bool(Object o) { return !IsNull(o); }
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
				return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T copy = (T)Cloner.Clone(original, null, true, position, rotation);
			return copy;
		}

		public static void Destroy(Object o) { Destroy(o, 0f); }
		public static void Destroy(Object o, float t) { if (!IsNull(o)) Runtime.DestroyLater(o, t); }
		public static void DestroyImmediate(Object o) { if (!IsNull(o)) Runtime.DestroyNow(o); }
		public static void DestroyObject(Object o) { Destroy(o); }
		/// <summary>
		/// Unity accepts only root objects or components on them and warns otherwise; this stub
		/// instead keeps the whole root hierarchy of any object or component passed in.
		/// </summary>
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o as GameObject ?? (o as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}
		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (GameObject go in Runtime.AllObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is T && !c.destroyed) list.Add((T)(Object)c);
			return list.ToArray();
		}
	}

	/// <summary>
	/// Only two of Unity's HideFlags values exist in this stub; HideAndDontSave keeps Unity's
	/// value.
	/// </summary>
	public enum HideFlags { None, HideAndDontSave = 61 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool keepOnLoad;
		internal int scene;
		public int layer;
		public string tag = "Untagged";
		public HideFlags hideFlags;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			AddInternal(new Transform());
			Runtime.Register(this);
		}
		internal GameObject(string name, bool bare) { this.name = name; }

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed) return false;
				Transform p = transform.parent;
				return activeSelfFlag && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		internal void AddInternal(Component c)
		{
			c.go = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t, true);
			AddInternal(c);
			foreach (RequireComponentAttribute r in t.GetCustomAttributes(typeof(RequireComponentAttribute), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			Runtime.Added(c);
			return c;
		}

		public Component GetComponent(Type t)
		{
			foreach (Component c in components)
				if (t.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { return components.FindAll(c => c is T && !c.destroyed).ConvertAll(c => (T)(object)c).ToArray(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return transform.GetComponentInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return transform.GetComponentInParent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transform.GetComponentsInChildren<T>(includeInactive); }

		public void SetActive(bool value)
		{
			if (value == activeSelfFlag) return;
			bool before = activeInHierarchy;
			activeSelfFlag = value;
			if (before != activeInHierarchy)
				Runtime.ActiveChanged(this, !before);
		}

		public static GameObject Find(string path)
		{
			foreach (GameObject go in Runtime.AllObjects())
				if (go.activeInHierarchy && Runtime.Matches(go, path)) return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return transform.GetComponentInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return transform.GetComponentInParent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transform.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (value == _enabled) return;
				_enabled = value;
				if (go != null && go.activeInHierarchy) Runtime.EnabledChanged(this, value);
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && go != null && go.activeInHierarchy; } }
	}

	/// <summary>
	/// Only StartCoroutine(IEnumerator) exists here; Unity's string overload, StopCoroutine and
	/// Invoke are absent.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine); }
	}

	/// <summary>Copies a hierarchy for Instantiate and re-points references inside it to the copies.</summary>
	static class Cloner
	{
		public static Object Clone(Object original, Transform parent, bool place = false, Vector3 pos = default(Vector3), Quaternion rot = default(Quaternion))
		{
			GameObject root = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(root, map);
			foreach (var pair in new List<KeyValuePair<object, object>>(map))
				if (pair.Value is Component)
					Repoint(pair.Value, pair.Value.GetType(), map);
			copy.name = root.name + "(Clone)";
			copy.transform.SetParent(parent, false);
			if (place)
			{
				copy.transform.position = pos;
				copy.transform.rotation = rot;
			}
			Runtime.Created(copy);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name, true);
			go.activeSelfFlag = src.activeSelfFlag;
			go.layer = src.layer;
			go.tag = src.tag;
			map[src] = go;
			foreach (Component c in src.components)
			{
				if (c.destroyed) continue;
				// The memberwise copy takes every field, private and non-serialized ones too,
				// whereas Unity's Instantiate copies only serialized fields and leaves the others
				// at their initial values.
				Component cc = (Component)c.ShallowCopy();
				if (cc is MonoBehaviour mb) { mb.awoken = false; mb.started = false; }
				if (cc is Transform t) t.children = new List<Transform>();
				go.AddInternal(cc);
				map[c] = cc;
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject cg = CopyTree(child.gameObject, map);
				cg.transform.parentTf = go.transform;
				go.transform.children.Add(cg.transform);
			}
			return go;
		}

		static void Repoint(object obj, Type type, Dictionary<object, object> map)
		{
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.FieldType.IsPrimitive || f.FieldType == typeof(string)) continue;
					object v = f.GetValue(obj);
					object nv = CloneValue(v, map);
					if (!ReferenceEquals(v, nv)) f.SetValue(obj, nv);
				}
		}

		static object CloneValue(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string || v is Delegate) return v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum) return v;
			object mapped;
			if (map.TryGetValue(v, out mapped)) return mapped;
			if (v is Object) return v;
			if (v is Array a)
			{
				Array na = (Array)a.Clone();
				map[v] = na;
				for (int i = 0; i < na.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				map[v] = list;
				foreach (object o in (IList)v) list.Add(CloneValue(o, map));
				return list;
			}
			if (t.IsClass && t.IsSerializable)
			{
				object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
				map[v] = copy;
				Repoint(copy, t, map);
				return copy;
			}
			return v;
		}
	}
}
