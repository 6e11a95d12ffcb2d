// Stand-in for the Unity player loop (UnityEngine): the host calls Engine.Frame() to run one frame in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static float frameTime = 0.02f;
		internal static double clock;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static bool creatingAsset;
		internal static int frame;
		internal static string sceneName = "";

		class Invocation { public MonoBehaviour target; public string method; public float due, repeat; }

		/// <summary>Runs one frame: Start, FixedUpdate, physics, Update, Invokes and coroutines, LateUpdate, OnGUI, destroys.</summary>
		public static void Frame()
		{
			WWW.Step();
			foreach (MonoBehaviour b in Live()) Begin(b);
			// FixedUpdate and the physics step run exactly once per frame here, whatever the frame
			// time; Unity runs them once for each fixed timestep that fits into the elapsed time,
			// which can be several times or not at all in one frame.
			foreach (MonoBehaviour b in Live()) if (Begin(b)) Call(b, "FixedUpdate", null, false);
			Physics.Step();
			foreach (MonoBehaviour b in Live()) if (Begin(b)) Call(b, "Update", null, false);
			RunInvokes();
			RunCoroutines();
			foreach (MonoBehaviour b in Live()) if (Alive(b)) Call(b, "LateUpdate", null, false);
			// OnGUI runs once per frame here; Unity calls it several times per frame, once for
			// each GUI event such as Layout and Repaint.
			foreach (MonoBehaviour b in Live()) if (Alive(b)) Call(b, "OnGUI", null, false);
			GUI.EndFrame();
			Input.EndFrame();
			RunDestroys();
			frame++;
			clock += frameTime;
		}

		/// <summary>How many seconds each frame takes from now on (0.02 by default): a slow device takes longer.</summary>
		public static void SetFrameTime(float seconds) { frameTime = seconds; }

		/// <summary>Runs frames until the condition holds or the cap is reached; returns whether it held.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Frame(); }
			return condition();
		}

		/// <summary>Set when a script called Application.Quit.</summary>
		public static bool QuitRequested { get; set; }

		internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed && !g.isAsset).ToList(); }
		static List<MonoBehaviour> Live()
		{
			return SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
				.Where(b => b.enabled && b.awoken && !b.destroyed).ToList();
		}
		// A behaviour switched off earlier in the same phase gets no more messages.
		static bool Alive(MonoBehaviour b) { return b.enabled && !b.destroyed && b.gameObject.activeInHierarchy; }
		// Start comes before a behaviour's first update, also when it was switched on in this frame.
		static bool Begin(MonoBehaviour b)
		{
			if (!Alive(b)) return false;
			if (!b.started) { b.started = true; Call(b, "Start", null, false); }
			return Alive(b);
		}
		internal static void Register(GameObject go) { objects.Add(go); }

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && !c.gameObject.isAsset && c.gameObject.activeInHierarchy) Awaken(b);
		}
		static void Awaken(MonoBehaviour b)
		{
			if (b.awoken) return;
			b.awoken = true;
			Call(b, "Awake", null, false);
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable", null, false);
		}
		internal static Dictionary<GameObject, bool> ActiveStates(GameObject go)
		{
			return go.transform.AllInHierarchy().ToDictionary(t => t.gameObject, t => t.gameObject.activeInHierarchy);
		}
		internal static void ActivationChanged(GameObject go, Dictionary<GameObject, bool> before)
		{
			if (go.isAsset) return;
			foreach (var pair in before)
			{
				bool now = pair.Key.activeInHierarchy;
				if (now == pair.Value) continue;
				foreach (MonoBehaviour b in pair.Key.components.OfType<MonoBehaviour>().ToList())
				{
					if (now && !b.awoken) Awaken(b);
					else if (b.awoken && b.enabled) Call(b, now ? "OnEnable" : "OnDisable", null, false);
					if (!now) StopCoroutines(b, null);
				}
			}
		}

		internal static MethodInfo FindMethod(Type t, string name, int args)
		{
			string key = t.FullName + "." + name + "/" + args;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type s = t; s != null && m == null; s = s.BaseType)
				m = s.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
			methods[key] = m;
			return m;
		}
		/// <summary>Calls a message by name (Unity's reflection-style messages); a coroutine-returning one is started.</summary>
		internal static bool Call(Component target, string name, object arg, bool withArg)
		{
			MethodInfo m = withArg && arg != null ? FindMethod(target.GetType(), name, 1) : null;
			if (m == null) m = FindMethod(target.GetType(), name, 0);
			if (m == null && withArg) m = FindMethod(target.GetType(), name, 1);
			if (m == null) return false;
			try
			{
				object[] args = m.GetParameters().Length == 1 ? new[] { arg } : null;
				object r = m.Invoke(target, args);
				if (r is IEnumerator && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, (IEnumerator)r);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
		{
			invokes.Add(new Invocation { target = target, method = method, due = Time.time + delay, repeat = repeat });
		}
		internal static void CancelInvokes(MonoBehaviour target, string method) { invokes.RemoveAll(i => i.target == target && (method == null || i.method == method)); }
		internal static bool IsInvoking(MonoBehaviour target, string method) { return invokes.Any(i => i.target == target && (method == null || i.method == method)); }
		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToList())
			{
				if (!invokes.Contains(i)) continue;
				if (i.target == null) { invokes.Remove(i); continue; }
				if (i.due > Time.time + 1e-4f) continue;
				if (i.repeat > 0) i.due += i.repeat; else invokes.Remove(i);
				if (!Call(i.target, i.method, null, false)) Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
			}
		}

		/// <summary>
		/// This stub starts a coroutine even on an inactive GameObject and runs it to its first
		/// yield; Unity logs an error and does not start it.
		/// </summary>
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine, frame = frame, method = MethodName(routine) };
			Advance(c);
			if (!c.done) coroutines.Add(c);
			return c;
		}
		static string MethodName(IEnumerator routine)
		{
			string n = routine.GetType().Name;
			return n.StartsWith("<") ? n.Substring(1, n.IndexOf('>') - 1) : n;
		}
		internal static void StopCoroutines(MonoBehaviour owner, string method)
		{
			foreach (Coroutine c in coroutines) if (c.owner == owner && (method == null || c.method == method)) c.done = true;
		}
		internal static void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines) if (c.routine == routine) c.done = true; }
		static void Advance(Coroutine c)
		{
			try
			{
				if (!c.routine.MoveNext()) { c.done = true; return; }
			}
			catch (Exception e) { c.done = true; Debug.LogException(e); return; }
			object w = c.routine.Current;
			if (w is IEnumerator && !(w is CustomYieldInstruction)) w = StartCoroutine(c.owner, (IEnumerator)w);
			if (w is WaitForSeconds) w = Time.time + ((WaitForSeconds)w).seconds;
			c.waitingFor = w;
			c.frame = frame;
		}
		static bool Ready(Coroutine c)
		{
			object w = c.waitingFor;
			if (w is float) return Time.time + 1e-4f >= (float)w;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			if (w is Coroutine) return ((Coroutine)w).done;
			// Any other yielded value resumes one frame later here; Unity resumes
			// WaitForEndOfFrame at the end of the same frame and WaitForFixedUpdate after the next
			// physics step.
			return c.frame < frame;
		}
		static void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.done) continue;
				if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (Ready(c)) Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void ScheduleDestroy(Object o, float delay) { destroys.Add(new KeyValuePair<Object, float>(o, Time.time + delay)); }
		static void RunDestroys()
		{
			foreach (var d in destroys.ToList())
				if (d.Value <= Time.time + 1e-4f) { destroys.Remove(d); DestroyNow(d.Key); }
		}
		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				if (go.destroyed) return;
				foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToList()) if (!(c is Transform)) DestroyNow(c);
				go.destroyed = go.transform.destroyed = true;
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				objects.Remove(go);
				return;
			}
			// Destroying a Transform takes its whole GameObject with it here; Unity refuses to
			// destroy a Transform component, logs an error and destroys nothing.
			if (o is Transform) { DestroyNow(((Transform)o).gameObject); return; }
			MonoBehaviour b = o as MonoBehaviour;
			if (b != null && b.awoken)
			{
				if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable", null, false);
				Call(b, "OnDestroy", null, false);
			}
			if (b != null) { CancelInvokes(b, null); StopCoroutines(b, null); }
			Component comp = o as Component;
			if (comp != null && comp.gameObject != null && !(o is Transform)) comp.gameObject.components.Remove(comp);
			o.destroyed = true;
		}

		/// <summary>Loads a scene: what is not kept by DontDestroyOnLoad goes, and the scene name is recorded.</summary>
		internal static AsyncOperation LoadScene(string name)
		{
			// The old scene goes at once and the returned operation is already done; in Unity,
			// LoadScene completes in the next frame, and an asynchronous load reports isDone only
			// when it has finished.
			foreach (GameObject go in SceneObjects().Where(g => g.transform.parent == null && !g.keptOnLoad)) DestroyNow(go);
			sceneName = name;
			Debug.Log("Loaded scene " + name);
			return new AsyncOperation { isDone = true };
		}

		/// <summary>Instantiate: clones a GameObject tree, copying components field by field and remapping references inside it.</summary>
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(source, map);
			foreach (var pair in map.ToList()) if (pair.Key is Component && !(pair.Key is Transform)) Remap((Component)pair.Value, map);
			if (parent != null) copy.transform.SetParent(parent, false);
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			copy.name = source.name + "(Clone)";
			foreach (Transform t in copy.transform.AllInHierarchy().ToList())
				if (t.gameObject.activeInHierarchy)
					foreach (MonoBehaviour b in t.gameObject.components.OfType<MonoBehaviour>().ToList()) Awaken(b);
			return map[original];
		}
		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
			go.activeSelfFlag = source.activeSelfFlag;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component k = (Component)c.CloneShallow();
				MonoBehaviour b = k as MonoBehaviour;
				if (b != null) { b.awoken = false; b.started = false; }
				go.Attach(k);
				map[c] = k;
			}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
			return go;
		}
		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(c);
					Object o = v as Object; Object m;
					if ((object)o != null && map.TryGetValue(o, out m)) f.SetValue(c, m);
					else if (v is Array)
					{
						Array a = (Array)((Array)v).Clone();
						for (int i = 0; i < a.Length; i++) { Object e = a.GetValue(i) as Object; if ((object)e != null && map.TryGetValue(e, out m)) a.SetValue(m, i); }
						f.SetValue(c, a);
					}
					else if (v is IList && v.GetType().IsGenericType)
					{
						// A serialized list is the copy's own, as Unity makes it.
						IList list = (IList)Activator.CreateInstance(v.GetType());
						foreach (object e in (IList)v) list.Add(e is Object && map.TryGetValue((Object)e, out m) ? m : e);
						f.SetValue(c, list);
					}
				}
		}

		/// <summary>Makes an asset (a prefab or a placeholder) that lives outside the scene until instantiated.</summary>
		internal static GameObject CreateAsset(string name)
		{
			creatingAsset = true;
			try { return new GameObject(name); } finally { creatingAsset = false; }
		}
	}
}
