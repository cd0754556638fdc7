// Stand-in for the Unity engine (UnityEngine): objects, components, the hierarchy, Instantiate and
// Destroy, written from the scripts' calls. Nothing renders; the frame loop is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// Objects, components and transforms keep their state in plain fields and lists, and hand
	/// lifecycle events such as destruction, activation and enabling to Engine.
	/// </summary>
	public class Object {
		internal bool destroyed;
		string object_name = "";
		public virtual string name { get { return object_name; } set { object_name = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		/// <summary>
		/// Only the name is returned, unlike Unity, which appends the type in parentheses.
		/// </summary>
		public override string ToString() { return name; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (obj) Engine.ScheduleDestroy(obj, Time.time + t);
		}
		public static void DontDestroyOnLoad(Object obj) {
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go) go.keep = true;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject go = original as GameObject ?? (original as Component).gameObject;
			return Engine.Clone(go, position, rotation);
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool active_self = true;
		internal bool keep;
		internal bool is_asset;

		public GameObject(string name, params Type[] types) {
			this.name = name;
			AddComponent(Array.IndexOf(types, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
			Engine.objects.Add(this);
			foreach (Type t in types) if (t != typeof(RectTransform)) AddComponent(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active_self; } }
		public bool activeInHierarchy {
			get {
				for (Transform t = transform; t != null; t = t.parent_t) if (!t.gameObject.active_self) return false;
				return !destroyed;
			}
		}

		public void SetActive(bool value) {
			if (value == active_self) return;
			bool was = activeInHierarchy;
			active_self = value;
			Engine.ActiveChanged(this, was);
		}

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (c is Behaviour) Engine.ComponentAdded((Behaviour)c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public T GetComponent<T>() {
			foreach (Component c in components) if (c is T && !c.destroyed) return (T)(object)c;
			return default(T);
		}
		// Active objects only, by name.
		public static GameObject Find(string name) {
			// A name containing '/' is compared whole here, unlike Unity, which follows it as a
			// path down the hierarchy.
			foreach (GameObject go in Engine.objects) {
				if (go.name == name && go.activeInHierarchy) return go;
			}
			return null;
		}
	}

	public class Component : Object {
		GameObject owner;
		public GameObject gameObject { get { return owner; } internal set { owner = value; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
	}

	public class Transform : Component, IEnumerable {
		internal Transform parent_t;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return parent_t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }

		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			if (parent_t != null) parent_t.children.Remove(this);
			parent_t = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
			if (was != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, was);
		}

		public Vector3 lossyScale { get { return parent_t == null ? localScale : Vector3.Scale(parent_t.lossyScale, localScale); } }

		public Vector3 position {
			get { return parent_t == null ? localPosition : parent_t.TransformPoint(localPosition); }
			set { localPosition = parent_t == null ? value : parent_t.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parent_t == null ? localRotation : parent_t.rotation * localRotation; }
			set { localRotation = parent_t == null ? value : Quaternion.Inverse(parent_t.rotation) * value; }
		}
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 v = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}

		public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
		public void LookAt(Vector3 target) {
			Vector3 d = target - position;
			if (d.magnitude > 1e-5f) rotation = Quaternion.LookRotation(d, Vector3.up);
		}

		// A child by name, active or not; "a/b" walks down.
		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children) if (c.name == part && !c.gameObject.destroyed) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta;
		/// <summary>
		/// The anchored position is taken straight from localPosition, with no anchors or pivot
		/// involved, unlike Unity, where it is measured from the anchor reference point.
		/// </summary>
		public Vector2 anchoredPosition {
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
	}

	public class Behaviour : Component {
		bool is_enabled = true;
		internal bool awoken, started, enable_sent;
		public bool enabled {
			get { return is_enabled; }
			set { if (value != is_enabled) { is_enabled = value; Engine.EnabledChanged(this); } }
		}
		public bool isActiveAndEnabled { get { return is_enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }
		public void Invoke(string method, float time) { Engine.AddInvoke(this, method, time, -1f); }
		public void InvokeRepeating(string method, float time, float rate) { Engine.AddInvoke(this, method, time, rate); }
		public void CancelInvoke(string method) { Engine.CancelInvoke(this, method); }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal float resume_at;
		internal bool end_of_frame;
		internal Coroutine waiting_for;
		internal bool done, stopped;
	}
}

namespace UnityEngine {
	/// <summary>
	/// The min and max given to the constructor are dropped, unlike Unity's RangeAttribute, which
	/// keeps them in public min and max fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}
