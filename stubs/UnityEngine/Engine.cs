// Stand-in for the Unity engine: the frame loop that host/ and the tests drive (Engine.Step), the
// scenes that host/ registers, messages found by name, coroutines and Invoke. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// Runs the scene's behaviours frame by frame. Step calls Start, FixedUpdate, mouse messages,
	/// Update, Invoke, coroutines, LateUpdate and end-of-frame coroutines in that order, then
	/// carries out due destroys and any requested scene load. Behaviours added inside Build wait in
	/// pending until the outermost Build ends, and only then get Awake and OnEnable. Messages are
	/// looked up by reflection from name and argument count, and Instantiate goes through Clone.
	/// </summary>
	public static class Engine {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static readonly List<Behaviour> pending = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static int building;
		static int pending_level = -1;
		static float fixed_accumulator;
		static GameObject mouse_target;

		class InvokeEntry {
			public MonoBehaviour owner; public string method; public float at; public float rate;
		}

		// host/ registers each scene by name, in build order, with the code that builds it.
		public static void RegisterScene(string name, Action build) {
			scenes.RemoveAll(s => s.Key == name);
			scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		// Forgets every object, timer, input and setting, for a test that starts from nothing.
		public static void Reset() {
			foreach (GameObject go in objects) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
			objects.Clear(); pending.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
			building = 0; pending_level = -1; fixed_accumulator = 0; mouse_target = null;
			Time.Reset(); Input.Reset(); PlayerPrefs.DeleteAll(); Application.Reset(); Network.Reset();
			Debug.lines.Clear();
		}

		// Builds the objects that the action creates as one scene piece: Awake and OnEnable come
		// once all of them and their inspector values are set, as when Unity loads them.
		public static void Build(Action action) {
			building++;
			try { action(); }
			finally { building--; if (building == 0) FlushPending(); }
		}

		// host/ registers the prefab assets that the scripts load from Resources, by their path.
		public static void RegisterAsset(string path, GameObject prefab) {
			Resources.registered[path] = MakeAsset(prefab);
		}

		// Keeps a built object out of the scene, as a prefab asset that Instantiate copies.
		public static GameObject MakeAsset(GameObject go) {
			foreach (Transform t in Subtree(go.transform)) { objects.Remove(t.gameObject); t.gameObject.is_asset = true; }
			pending.RemoveAll(b => b.gameObject.is_asset);
			return go;
		}

		public static void LoadScene(string name) { DoLoad(IndexOf(name)); }
		internal static void RequestLoad(string name) { pending_level = IndexOf(name); }
		static int IndexOf(string name) {
			int i = scenes.FindIndex(s => s.Key == name);
			if (i < 0) throw new ArgumentException("Scene '" + name + "' is not registered");
			return i;
		}

		static void DoLoad(int index) {
			pending_level = -1;
			foreach (GameObject go in objects.ToArray()) {
				if (go.transform.parent_t == null && !go.keep && !go.destroyed) DestroyNow(go);
			}
			Application.loadedLevelName = scenes[index].Key;
			Build(scenes[index].Value);
			SendToAll("OnLevelWasLoaded", index);
		}

		// Sends a message to every behaviour of every active object, as the engine does with
		// OnLevelWasLoaded and the network messages.
		public static void SendToAll(string message, params object[] args) {
			foreach (GameObject go in objects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray()) {
					if (c is MonoBehaviour && !c.destroyed) Call((Behaviour)c, message, args);
				}
			}
		}

		// Steps one frame of dt seconds (scaled by Time.timeScale).
		public static void Step(float dt = 1f / 30f) {
			FlushPending();
			Time.frameCount++;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += dt;
			Input.BeginFrame();
			Network.Pump();

			ForEachBehaviour(b => {
				if (b.awoken && b.enabled && !b.started) { b.started = true; Call(b, "Start"); }
			});
			float frame_dt = Time.deltaTime;
			fixed_accumulator += frame_dt;
			Time.deltaTime = Time.fixedDeltaTime;  // FixedUpdate sees the fixed step, as in Unity
			// There is no cap like Unity's Time.maximumDeltaTime, so a long frame runs as many
			// fixed steps as fit into it.
			while (Time.fixedDeltaTime > 0 && fixed_accumulator >= Time.fixedDeltaTime) {
				fixed_accumulator -= Time.fixedDeltaTime;
				ForEachBehaviour(b => { if (b.started && b.enabled) Call(b, "FixedUpdate"); });
			}
			Time.deltaTime = frame_dt;
			MouseEvents();
			ForEachBehaviour(b => { if (b.started && b.enabled) Call(b, "Update"); });
			RunInvokes();
			RunCoroutines(false);
			ForEachBehaviour(b => { if (b.started && b.enabled) Call(b, "LateUpdate"); });
			RunCoroutines(true);
			RunDestroys();
			if (pending_level >= 0) DoLoad(pending_level);
		}

		public static void Run(float seconds, float dt = 1f / 30f) {
			for (float t = 0; t < seconds - 1e-4f; t += dt) Step(dt);
		}

		static void ForEachBehaviour(Action<Behaviour> action) {
			foreach (GameObject go in objects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray()) {
					if (c is Behaviour && !c.destroyed && go.activeInHierarchy) action((Behaviour)c);
				}
			}
		}

		/// <summary>
		/// Only the left button is used, and only OnMouseDown, OnMouseDrag and OnMouseUp are sent,
		/// to objects with a BoxCollider; Unity also sends OnMouseEnter, OnMouseOver, OnMouseExit
		/// and OnMouseUpAsButton.
		/// </summary>
		static void MouseEvents() {
			if (Input.GetMouseButtonDown(0) && Camera.main) {
				RaycastHit hit;
				mouse_target = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity) ? hit.collider.gameObject : null;
				if (mouse_target) Send(mouse_target, "OnMouseDown");
			} else if (Input.GetMouseButton(0) && mouse_target) {
				Send(mouse_target, "OnMouseDrag");
			} else if (Input.GetMouseButtonUp(0) && mouse_target) {
				Send(mouse_target, "OnMouseUp");
				mouse_target = null;
			}
		}

		static void Send(GameObject go, string message) {
			foreach (Component c in go.components.ToArray()) {
				if (c is MonoBehaviour && ((Behaviour)c).enabled && go.activeInHierarchy) Call((Behaviour)c, message);
			}
		}

		// Calls a message method by name, private ones too; false when the type has none.
		internal static bool Call(Behaviour b, string message, params object[] args) {
			MethodInfo m = Find(b.GetType(), message, args.Length);
			if (m == null) return false;
			object result = m.Invoke(b, args);
			if (result is IEnumerator && b is MonoBehaviour) StartCoroutine((MonoBehaviour)b, (IEnumerator)result);
			return true;
		}

		static readonly Dictionary<string, MethodInfo> method_cache = new Dictionary<string, MethodInfo>();
		internal static MethodInfo Find(Type type, string name, int argc) {
			string key = type.FullName + ":" + name + ":" + argc;
			MethodInfo found;
			if (method_cache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && m.GetParameters().Length == argc) { found = m; break; }
				}
			}
			method_cache[key] = found;
			return found;
		}

		// Life cycle
		internal static void ComponentAdded(Behaviour b) {
			if (building > 0) { pending.Add(b); return; }
			if (b.gameObject.activeInHierarchy) Wake(b);
		}

		static void FlushPending() {
			while (pending.Count > 0) {
				Behaviour b = pending[0];
				pending.RemoveAt(0);
				if (!b.destroyed && !b.gameObject.is_asset && b.gameObject.activeInHierarchy) Wake(b);
			}
		}

		static void Wake(Behaviour b) {
			if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
			if (b.enabled && !b.enable_sent && b.gameObject.activeInHierarchy && !b.destroyed) { b.enable_sent = true; Call(b, "OnEnable"); }
		}

		static void Sleep(Behaviour b) {
			if (b.enable_sent) { b.enable_sent = false; Call(b, "OnDisable"); }
		}

		internal static void EnabledChanged(Behaviour b) {
			if (!b.gameObject.activeInHierarchy || b.gameObject.is_asset) return;
			if (b.enabled) { if (building > 0) pending.Add(b); else Wake(b); }
			else Sleep(b);
		}

		internal static void ActiveChanged(GameObject go, bool was) {
			bool now = go.activeInHierarchy;
			if (was == now || go.is_asset) return;
			foreach (Transform t in Subtree(go.transform)) {
				if (!t.gameObject.activeInHierarchy && now) continue;
				foreach (Component c in t.gameObject.components.ToArray()) {
					if (!(c is Behaviour) || c.destroyed) continue;
					if (now) { if (building > 0) pending.Add((Behaviour)c); else Wake((Behaviour)c); }
					else { Sleep((Behaviour)c); StopCoroutines(c as MonoBehaviour); }
				}
			}
		}

		static List<Transform> Subtree(Transform root) {
			List<Transform> all = new List<Transform> { root };
			for (int i = 0; i < all.Count; i++) all.AddRange(all[i].children);
			return all;
		}

		// Destroy
		internal static void ScheduleDestroy(Object obj, float at) {
			destroys.Add(new KeyValuePair<Object, float>(obj, at));
		}

		static void RunDestroys() {
			foreach (var d in destroys.ToArray()) {
				if (d.Value > Time.time + 1e-5f) continue;
				destroys.Remove(d);
				if (d.Key is GameObject) DestroyNow((GameObject)d.Key);
				else if (d.Key is Component && !d.Key.destroyed) {
					Component c = (Component)d.Key;
					if (c is Behaviour) { Sleep((Behaviour)c); if (((Behaviour)c).awoken) Call((Behaviour)c, "OnDestroy"); }
					c.destroyed = true;
					c.gameObject.components.Remove(c);
				}
			}
		}

		static void DestroyNow(GameObject go) {
			if (go.destroyed) return;
			List<Transform> all = Subtree(go.transform);
			foreach (Transform t in all) {
				foreach (Component c in t.gameObject.components.ToArray()) {
					if (c is Behaviour && !c.destroyed) { Sleep((Behaviour)c); if (((Behaviour)c).awoken) Call((Behaviour)c, "OnDestroy"); }
				}
			}
			foreach (Transform t in all) {
				t.gameObject.destroyed = true;
				foreach (Component c in t.gameObject.components) c.destroyed = true;
				objects.Remove(t.gameObject);
			}
			if (go.transform.parent_t != null) go.transform.parent_t.children.Remove(go.transform);
			coroutines.RemoveAll(c => !c.owner || c.owner.gameObject.destroyed);
			invokes.RemoveAll(i => !i.owner || i.owner.gameObject.destroyed);
		}

		// Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if (!owner.gameObject.activeInHierarchy) {
				Debug.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner) {
			if (owner == null) return;
			foreach (Coroutine c in coroutines) if (ReferenceEquals(c.owner, owner)) c.stopped = true;
		}

		static void RunCoroutines(bool end_of_frame) {
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done || co.stopped || co.end_of_frame != end_of_frame) continue;
				if (co.waiting_for != null && !co.waiting_for.done && !co.waiting_for.stopped) continue;
				if (co.resume_at > Time.time + 1e-5f) continue;
				Advance(co);
			}
			coroutines.RemoveAll(c => c.done || c.stopped);
		}

		static void Advance(Coroutine co) {
			co.waiting_for = null; co.end_of_frame = false; co.resume_at = 0;
			while (co.stack.Count > 0 && !co.stopped) {
				IEnumerator top = co.stack.Peek();
				if (!top.MoveNext()) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
				if (y is WaitForSeconds) { co.resume_at = Time.time + ((WaitForSeconds)y).seconds; return; }
				if (y is WaitForEndOfFrame) { co.end_of_frame = true; return; }
				if (y is Coroutine) {
					Coroutine inner = (Coroutine)y;
					if (inner.done || inner.stopped) continue;
					co.waiting_for = inner; return;
				}
				// Any other yielded value, null included, resumes in the coroutine pass after the
				// next Update.
				return;
			}
			co.done = true;
		}

		// Invoke
		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate) {
			invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time, rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method) {
			invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && i.method == method);
		}
		static void RunInvokes() {
			foreach (InvokeEntry i in invokes.ToArray()) {
				if (!invokes.Contains(i) || i.at > Time.time + 1e-5f) continue;
				if (!i.owner) { invokes.Remove(i); continue; }
				if (i.rate > 0) i.at += i.rate; else invokes.Remove(i);
				// A method name that the owner lacks is skipped silently here, while Unity logs an
				// error.
				Call(i.owner, i.method);
			}
		}

		// Instantiate: a deep copy of the tree, references inside it pointing into the copy.
		internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = null;
			Build(() => {
				copy = CopyTree(original, map);
				foreach (var pair in map) {
					if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
				}
				copy.transform.localPosition = position;
				copy.transform.localRotation = rotation;
				copy.name = original.name + "(Clone)";
			});
			return copy;
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map) {
			GameObject dst = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
			dst.active_self = src.active_self;
			map[src] = dst;
			map[src.transform] = dst.transform;
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = dst;
				dst.components.Add(n);
				map[c] = n;
				if (n is Behaviour) ComponentAdded((Behaviour)n);
			}
			foreach (Transform child in src.transform.children) {
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.parent_t = dst.transform;
				dst.transform.children.Add(cc.transform);
			}
			return dst;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map) {
			bool builtin = src.GetType().Assembly == typeof(Engine).Assembly;
			for (Type t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (t == typeof(Transform) && (f.Name == "parent_t" || f.Name == "children")) continue;
					if (t == typeof(Behaviour) && f.Name != "is_enabled") continue;
					// Script components copy only public fields plus the enabled flag, so private
					// fields marked SerializeField keep their initial values in the copy, unlike
					// Unity.
					if (!builtin && t != typeof(Behaviour) && !f.IsPublic) continue;
					if (f.IsInitOnly || f.IsLiteral) continue;
					f.SetValue(dst, MapValue(f.GetValue(src), map));
				}
			}
		}

		static object MapValue(object v, Dictionary<Object, Object> map) {
			// The copy gets an empty event, while Unity's Instantiate keeps the listeners set in
			// the inspector.
			if (v is UnityEngine.Events.UnityEvent) return new UnityEngine.Events.UnityEvent();
			if (v is Material) return new Material { mainTextureOffset = ((Material)v).mainTextureOffset, color = ((Material)v).color };
			if (v is Object) { Object o; return map.TryGetValue((Object)v, out o) ? o : v; }
			if (v is Array) {
				Array a = (Array)((Array)v).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(MapValue(a.GetValue(i), map), i);
				return a;
			}
			if (v is IList && v.GetType().IsGenericType) {
				IList l = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in (IList)v) l.Add(MapValue(e, map));
				return l;
			}
			return v;
		}
	}
}
