// Stand-in for the game engine (UnityEngine): simple physics on box colliders (raycasts, trigger
// enter and exit sent to the scripts) and the rigid body as a holder.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Raycasts and trigger checks use the axis-aligned box around each collider, which is larger
	/// than the box itself when the box is turned; Unity tests the exact shape.
	/// </summary>
	public class Collider : Component
	{
		bool _enabled = true;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public bool isTrigger;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		internal bool Live { get { return !destroyed && go != null && !go.destroyed && _enabled && go.activeInHierarchy; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		/// <summary>The box turned with the object, as the axis-aligned box around it.</summary>
		public override Bounds bounds
		{
			get
			{
				Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
				Vector3 h = size * 0.5f;
				for (int i = 0; i < 8; i++)
					b.Encapsulate(new Bounds(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)), Vector3.zero));
				return b;
			}
		}
	}

	public class Rigidbody : Component
	{
		public float mass = 1f;
		public bool isKinematic;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		static Physics() { Runtime.AfterUpdate += UpdateTriggers; }

		static List<Collider> All()
		{
			var list = new List<Collider>();
			foreach (GameObject go in Runtime.AllObjects())
				foreach (Component c in go.components)
					if (c is Collider col && col.Live) list.Add(col);
			return list;
		}

		internal static void Reset() { touching.Clear(); }

		public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
		{
			// Neither Raycast nor UpdateTriggers reads the stored pairs, whereas Unity then
			// ignores contacts between the two colliders.
			if (ignore) ignored.Add((a, b)); else ignored.Remove((a, b));
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask);
		}

		/// <summary>The nearest solid box along the ray, on the layers of the mask.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 d = direction.normalized;
			float best = float.MaxValue;
			foreach (Collider c in All())
			{
				// Triggers are skipped here, whereas Unity's raycasts hit them by default.
				if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float t;
				if (Slab(origin, d, c.bounds, out t) && t <= maxDistance && t < best)
				{
					best = t;
					hitInfo = new RaycastHit { collider = c, distance = t, point = origin + d * t };
				}
			}
			return hitInfo.collider != null;
		}

		static bool Slab(Vector3 o, Vector3 d, Bounds b, out float t)
		{
			// With tmin starting at 0, a ray that starts inside a box hits it at distance 0; Unity
			// does not report colliders that contain the origin.
			float tmin = 0f, tmax = float.MaxValue;
			float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
			t = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dd[i]) < 1e-8f)
				{
					if (oo[i] < lo[i] || oo[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - oo[i]) / dd[i], t2 = (hi[i] - oo[i]) / dd[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				tmin = Math.Max(tmin, t1);
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			t = tmin;
			return true;
		}

		/// <summary>Sends OnTriggerEnter / OnTriggerExit when a body's collider starts or stops overlapping a trigger.</summary>
		static void UpdateTriggers()
		{
			List<Collider> all = All();
			var now = new HashSet<(Collider, Collider)>();
			foreach (Collider trigger in all)
			{
				if (!trigger.isTrigger) continue;
				// Unity also reports a trigger when only the trigger's side has a rigidbody; here
				// the other collider must have one.
				foreach (Collider other in all)
					if (other != trigger && !other.isTrigger && other.attachedRigidbody != null
						&& other.attachedRigidbody != trigger.attachedRigidbody && trigger.bounds.Intersects(other.bounds))
						now.Add((trigger, other));
			}
			foreach (var pair in now)
				if (!touching.Contains(pair)) Notify(pair, "OnTriggerEnter");
			foreach (var pair in touching)
				if (!now.Contains(pair) && pair.Item1.Live && pair.Item2.Live) Notify(pair, "OnTriggerExit");
			touching.Clear();
			touching.UnionWith(now);
		}

		static void Notify((Collider trigger, Collider other) pair, string message)
		{
			if (pair.trigger.gameObject != null && !pair.trigger.destroyed)
				foreach (Component c in pair.trigger.gameObject.components.ToArray())
					if (c is MonoBehaviour mb && mb.isActiveAndEnabled) Runtime.Send(mb, message, pair.other);
			Rigidbody body = pair.other.attachedRigidbody;
			if (body != null && !pair.other.destroyed)
				foreach (Component c in body.gameObject.components.ToArray())
					if (c is MonoBehaviour mb && mb.isActiveAndEnabled) Runtime.Send(mb, message, pair.trigger);
		}
	}
}
