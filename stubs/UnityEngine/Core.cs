/*
 * Stands in for the Unity engine: objects, components, the scene graph, the frame loop with its
 * lifecycle messages, coroutines and scene loading. State only, no rendering. The host program plays
 * the editor's part through Engine (scene builders, frames, input).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed, pendingDestroy;
		string _name = "";
		public virtual string name { get { return _name; } set { _name = value; } }
		/// <summary>
		/// Identity hash codes are not guaranteed unique, so two objects may share an ID here;
		/// Unity's instance IDs are unique.
		/// </summary>
		public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		static bool alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static implicit operator bool(Object o) { return alive(o); }
		public static bool operator ==(Object a, Object b) {
			if (!alive(a)) return !alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && !alive(this)); }
		public override int GetHashCode() { return GetInstanceID(); }

		public static void Destroy(Object o) {
			if (!alive(o)) return;
			Engine.destroyQueue.Add(o);
			o.pendingDestroy = true;
		}
		public static void DontDestroyOnLoad(Object o) {
			GameObject go = o is Component c ? c.gameObject : o as GameObject;
			// The root of the whole hierarchy is kept even when a child object is passed; Unity's
			// DontDestroyOnLoad works only on root objects.
			if (go != null) go.transform.root.gameObject.keep = true;
		}
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type) {
			var list = new List<Object>();
			foreach (var go in Engine.allObjects())
				if (go.activeInHierarchy && !go.dying) {
					if (type.IsInstanceOfType(go)) list.Add(go);
					foreach (var c in go.components) if (type.IsInstanceOfType(c) && !c.pendingDestroy) list.Add(c);
				}
			return list.ToArray();
		}

		public static Object Instantiate(Object original) {
			GameObject src = original is Component c ? c.gameObject : (GameObject)original;
			var map = new Dictionary<object, object>();
			GameObject clone = Engine.cloneTree(src, null, map);
			clone.name = src.name + "(Clone)";
			Engine.copyFields(map);
			Engine.activateTree(clone);
			return original is Component ? (Object)map[original] : clone;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			Object o = Instantiate(original);
			Transform t = o is Component c ? c.transform : ((GameObject)o).transform;
			// The pose is set after the clone's Awake and OnEnable have run; Unity's Instantiate
			// places the clone first, so Awake already sees the given position and rotation.
			t.position = position; t.rotation = rotation;
			return o;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true, keep, wasActive;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") {}
		public GameObject(string name) : this(name, new Type[0]) {}
		public GameObject(string name, params Type[] types) {
			this.name = name;
			Engine.roots.Add(this);
			Engine.addComponent(this, types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
			foreach (var t in types) if (t != typeof(RectTransform)) AddComponent(t);
		}
		internal GameObject(string name, bool rect) {
			this.name = name;
			Engine.roots.Add(this);
			Engine.addComponent(this, rect ? typeof(RectTransform) : typeof(Transform));
		}
		public Transform transform { get { return (Transform)components[0]; } }
		internal bool dying { get { return pendingDestroy || transform.parent != null && transform.parent.gameObject.dying; } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy { get { return activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value) {
			if (activeSelfFlag == value) return;
			activeSelfFlag = value;
			if (value) Engine.activateTree(this); else Engine.deactivateTree(this);
		}
		public Component AddComponent(Type t) { return Engine.addComponent(this, t); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component GetComponent(Type t) { return components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transform.GetComponentsInChildren<T>(includeInactive); }
		/// <summary>
		/// The options are ignored, so nothing is reported when no component receives the message;
		/// Unity reports an error under RequireReceiver.
		/// </summary>
		public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Engine.send(this, method, value); }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
	}

	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, started, enabledFlag = true;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		internal virtual bool isEnabled { get { return true; } }
	}

	public class Behaviour : Component
	{
		public bool enabled {
			get { return enabledFlag; }
			set {
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (go != null && go.activeInHierarchy && awoken) Engine.send(this, value ? "OnEnable" : "OnDisable", null);
			}
		}
		internal override bool isEnabled { get { return enabledFlag; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal List<Engine.Routine> routines = new List<Engine.Routine>();
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.start(this, routine); }
		public Coroutine StartCoroutine(string method, object value = null) {
			var m = Engine.method(GetType(), method);
			var e = (IEnumerator)Engine.call(this, m, value);
			return Engine.start(this, e, method);
		}
		public void StopCoroutine(IEnumerator routine) { foreach (var r in routines.ToArray()) if (r.root == routine) r.stop(); }
		/// <summary>Stops the coroutines started by this method name (StartCoroutine(string)).</summary>
		public void StopCoroutine(string methodName) { foreach (var r in routines.ToArray()) if (r.method == methodName) r.stop(); }
	}

	public class YieldInstruction {}
	public class Coroutine : YieldInstruction
	{
		internal bool done;
	}
	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum Space { World, Self }

	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute {}
	[AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() {} }
	[AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { public MultilineAttribute() {} }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) {} }

	/// <summary>The host's side of the engine: scenes, frames, time and the pending work of a frame.</summary>
	public static class Engine
	{
		internal static List<GameObject> roots = new List<GameObject>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<Component> startQueue = new List<Component>();
		static List<Routine> routines = new List<Routine>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static string pendingScene;
		static bool building;
		/// <summary>Keeps an object across scene loads (a prefab holder of the host, say).</summary>
		public static void keep(GameObject go) { go.keep = true; }
		public static float frameTime = 1f / 30f;

		public static void registerScene(string name, Action build) { scenes[name] = build; }
		/// <summary>Drops every object and pending work: a fresh engine, as at a new start of the program.</summary>
		public static void reset() {
			foreach (var go in allObjects().ToList()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
			roots.Clear(); destroyQueue.Clear(); startQueue.Clear(); routines.Clear(); pendingScene = null;
			Time.time = 0; Time.timeScale = 1; Time.deltaTime = 0;
			Input.reset();
			PlayerPrefs.cache = null;
		}
		internal static void requestScene(string name) {
			if (!scenes.ContainsKey(name)) throw new ArgumentException("No scene named " + name);
			pendingScene = name;
		}
		/// <summary>Loads a scene at once (used by the host for the first scene, which gets no OnLevelWasLoaded; LoadLevel waits for the frame's end).</summary>
		public static void loadScene(string name, bool levelWasLoaded = false) {
			foreach (var go in roots.ToArray()) if (!go.keep) Object.Destroy(go);
			flushDestroys();
			var before = new HashSet<GameObject>(roots);
			building = true;
			try { scenes[name](); } finally { building = false; }
			foreach (var go in roots.ToArray()) if (!before.Contains(go)) activateTree(go);
			// OnLevelWasLoaded always gets 0 here; Unity passes the index of the loaded level.
			foreach (var go in roots.ToArray()) foreach (var t in go.transform.selfAndDescendants().ToArray())
				if (levelWasLoaded && t.gameObject.activeInHierarchy && !t.gameObject.dying) send(t.gameObject, "OnLevelWasLoaded", 0);
			flushDestroys(); // objects destroyed while loading (a duplicate in its Awake) go before any Start
		}
		public static IEnumerable<GameObject> allObjects() {
			foreach (var r in roots.ToArray()) foreach (var t in r.transform.selfAndDescendants().ToArray()) if (!t.gameObject.destroyed) yield return t.gameObject;
		}

		/// <summary>Runs one frame: mouse messages, Start, Update, coroutines, LateUpdate, destroys, scene load.</summary>
		public static void frame() {
			// Each frame advances by the fixed frameTime scaled by timeScale, not by real elapsed
			// time as in Unity, and this loop sends no FixedUpdate.
			Time.deltaTime = frameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Input.beginFrame();
			runStarts();
			Input.sendMouseEvents();
			runStarts();
			foreach (var b in behaviours()) if (isLive(b)) send(b, "Update", null);
			foreach (var r in routines.ToArray()) if (r.owner.go != null && isLive(r.owner, false) && !r.stopped) r.step();
			routines.RemoveAll(r => r.stopped);
			foreach (var b in behaviours()) if (isLive(b)) send(b, "LateUpdate", null);
			flushDestroys();
			if (pendingScene != null) { string s = pendingScene; pendingScene = null; loadScene(s, true); }
			Input.endFrame();
		}
		public static void run(float seconds) { int n = Math.Max(1, (int)Math.Round(seconds / frameTime)); for (int i = 0; i < n; i++) frame(); }

		static bool isLive(Component c, bool needEnabled = true) { return !c.destroyed && c.awoken && c.go.activeInHierarchy && (!needEnabled || c.isEnabled); }
		static List<MonoBehaviour> behaviours() {
			var list = new List<MonoBehaviour>();
			foreach (var go in allObjects()) if (go.activeInHierarchy) list.AddRange(go.components.OfType<MonoBehaviour>());
			return list;
		}
		static void runStarts() {
			while (startQueue.Count > 0) {
				var list = startQueue.ToArray(); startQueue.Clear();
				foreach (var c in list) {
					if (c.destroyed || c.started) continue;
					// A behaviour that is disabled when its turn comes is dropped from the queue,
					// and enabling it later sends only OnEnable; it gets Start only when its
					// object is deactivated and activated again. Unity calls Start before the
					// first Update after it is enabled.
					if (!isLive(c)) { continue; }
					c.started = true;
					send(c, "Start", null);
				}
			}
		}

		internal static Component addComponent(GameObject go, Type t) {
			var c = (Component)Activator.CreateInstance(t, true);
			c.go = go;
			go.components.Add(c);
			if (go.activeInHierarchy && !building) wake(c);
			return c;
		}
		static void wake(Component c) {
			if (!c.awoken) { c.awoken = true; send(c, "Awake", null); }
			if (c.destroyed || !c.go.activeInHierarchy) return;
			if (c.isEnabled) send(c, "OnEnable", null);
			if (!c.started && c is MonoBehaviour) startQueue.Add(c);
		}
		internal static void activateTree(GameObject go) {
			if (!go.activeInHierarchy || building) return;
			foreach (var t in go.transform.selfAndDescendants().ToArray()) {
				var g = t.gameObject;
				if (!g.activeInHierarchy || g.wasActive) continue;
				g.wasActive = true;
				foreach (var c in g.components.ToArray()) if (!c.destroyed && g.activeInHierarchy) wake(c);
			}
		}
		internal static void deactivateTree(GameObject go) {
			if (building) return;
			foreach (var t in go.transform.selfAndDescendants().ToArray()) {
				var g = t.gameObject;
				if (!g.wasActive || g.activeInHierarchy) continue;
				g.wasActive = false;
				foreach (var c in g.components.ToArray()) {
					if (c is MonoBehaviour m) foreach (var r in m.routines.ToArray()) r.stop();
					if (c.awoken && c.isEnabled && !c.destroyed) send(c, "OnDisable", null);
				}
			}
		}
		internal static void flushDestroys() {
			while (destroyQueue.Count > 0) {
				var list = destroyQueue.ToArray(); destroyQueue.Clear();
				foreach (var o in list) destroyNow(o);
			}
		}
		internal static void destroyNow(Object o) {
			if (ReferenceEquals(o, null) || o.destroyed) return;
			if (o is GameObject go) {
				foreach (var child in go.transform.children.ToArray()) destroyNow(child.gameObject);
				bool wasOn = go.activeInHierarchy && go.wasActive;
				foreach (var c in go.components.ToArray()) {
					if (c is MonoBehaviour m) foreach (var r in m.routines.ToArray()) r.stop();
					if (wasOn && c.awoken && c.isEnabled) send(c, "OnDisable", null);
				}
				foreach (var c in go.components.ToArray()) { if (c.awoken) send(c, "OnDestroy", null); c.destroyed = true; }
				go.wasActive = false;
				go.transform.detach();
				roots.Remove(go);
				go.destroyed = true;
			} else if (o is Component c) {
				if (c is Transform) return;
				if (c is MonoBehaviour m) foreach (var r in m.routines.ToArray()) r.stop();
				if (c.awoken && c.isEnabled && c.go.activeInHierarchy) send(c, "OnDisable", null);
				if (c.awoken) send(c, "OnDestroy", null);
				c.go.components.Remove(c);
				c.destroyed = true;
			} else o.destroyed = true;
		}

		// Messages
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo method(Type t, string name) {
			if (methods.TryGetValue((t, name), out var m)) return m;
			for (var k = t; k != null && m == null; k = k.BaseType)
				m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
			return methods[(t, name)] = m;
		}
		internal static void send(Component c, string name, object value) {
			var m = method(c.GetType(), name);
			if (m == null || c.destroyed) return;
			if (call(c, m, value) is IEnumerator e && c is MonoBehaviour mb) start(mb, e);
		}
		/// <summary>Calls m on target, with value when m takes a parameter; its exceptions come out unwrapped.</summary>
		internal static object call(object target, MethodInfo m, object value) {
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value }); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
		}
		internal static void send(GameObject go, string name, object value) {
			foreach (var c in go.components.ToArray()) if (c is MonoBehaviour) send(c, name, value);
		}
		/// <summary>Sends a message to every live object, as the engine does for application events.</summary>
		public static void broadcast(string name, object value = null) {
			foreach (var go in allObjects().ToArray()) if (go.activeInHierarchy) send(go, name, value);
		}

		// Coroutines
		internal class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator root;
			public string method;
			public Stack<IEnumerator> stack = new Stack<IEnumerator>();
			public object wait;
			public float waitUntil;
			public bool stopped;
			public Coroutine handle;
			public void stop() { stopped = true; handle.done = true; owner.routines.Remove(this); }
			public void step() {
				if (wait is WaitForSeconds) { if (Time.time < waitUntil) return; }
				else if (wait is Coroutine co) { if (!co.done) return; }
				else if (wait is WWW w) w.waitDone();
				wait = null;
				while (!stopped) {
					var top = stack.Peek();
					bool more = top.MoveNext();
					if (stopped) return;
					if (!more) {
						stack.Pop();
						if (stack.Count == 0) { stop(); return; }
						continue;
					}
					object y = top.Current;
					if (y is IEnumerator nested) { stack.Push(nested); continue; }
					wait = y;
					if (y is WaitForSeconds ws) waitUntil = Time.time + ws.seconds;
					return;
				}
			}
		}
		internal static Coroutine start(MonoBehaviour owner, IEnumerator e, string method = null) {
			var r = new Routine { owner = owner, root = e, method = method };
			r.handle = new Coroutine();
			r.stack.Push(e);
			owner.routines.Add(r);
			routines.Add(r);
			r.step();
			return r.handle;
		}

		// Instantiate
		internal static GameObject cloneTree(GameObject src, Transform parent, Dictionary<object, object> map) {
			var go = new GameObject(src.name, src.transform is RectTransform);
			go.activeSelfFlag = src.activeSelfFlag; go.tag = src.tag;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.copyPose(src.transform);
			if (parent != null) go.transform.setParentLocal(parent);
			foreach (var c in src.components.Skip(1)) {
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = go; n.enabledFlag = c.enabledFlag;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (var child in src.transform.children.ToArray()) cloneTree(child.gameObject, go.transform, map);
			return go;
		}
		internal static void copyFields(Dictionary<object, object> map) {
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c) copyObject(c, pair.Value, map);
		}
		static readonly Type[] bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(object) };
		static void copyObject(object src, object dst, Dictionary<object, object> map) {
			bool engine = src.GetType().Assembly == typeof(Object).Assembly;
			for (var k = src.GetType(); !bases.Contains(k); k = k.BaseType)
				foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					// Non-public fields of script types are not copied, so a clone keeps their
					// initial values; Unity also copies private fields marked SerializeField.
					// Engine types keep all their fields.
					if (!engine && !f.IsPublic) continue;
					f.SetValue(dst, cloneValue(f.GetValue(src), map));
				}
		}
		internal static object cloneValue(object v, Dictionary<object, object> map) {
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
			if (v is Array a) {
				var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(cloneValue(a.GetValue(i), map), i);
				return n;
			}
			if (v is IList l && v.GetType().IsGenericType) {
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (var x in l) n.Add(cloneValue(x, map));
				return n;
			}
			if (v.GetType().IsSerializable && !(v is Delegate) && v.GetType().IsClass) {
				var n = Activator.CreateInstance(v.GetType(), true);
				copyObject(v, n, map);
				return n;
			}
			return v;
		}
	}

	public static class Time
	{
		public static float time, deltaTime, timeScale = 1;
	}

	public static class Debug
	{
		/// <summary>
		/// Follows Application.isEditor only; in Unity, development builds outside the editor count
		/// as well.
		/// </summary>
		public static bool isDebugBuild { get { return Application.isEditor; } }
		public static bool quiet;
		public static void Log(object message) { if (!quiet) Console.WriteLine(message); }
		public static void DrawLine(Vector3 a, Vector3 b, Color c, float d = 0, bool depth = true) {}
		public static void DrawRay(Vector3 a, Vector3 dir, Color c, float d = 0, bool depth = true) {}
	}
}
