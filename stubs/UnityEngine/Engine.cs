// Part of the Unity engine's plain stand-in: the frame loop. Not a Unity API; the host (start/) and tests drive it:
// RunFrame/RunFrames/RunUntil run frames (paced: real-time frames), Reset clears everything for test isolation,
// NewPrefab makes an asset object (no messages until instantiated; Resources.Add(path, prefab) serves it to Resources.Load),
// SceneLoading(name) lets the host build a scene's root objects when LoadLevelAsync(name) activates (also how the first
// scene starts), Logged taps the log, PressButton/SetMousePosition/MouseButton/TypeText inject input for the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		public static float frameStep = 1f / 30f;
		public static bool paced;
		public static bool quitRequested;
		public static event Action<string> SceneLoading;
		public static event Action<string, string> Logged;
		internal static Action<string> SceneLoadingHandler { get { return SceneLoading; } }

		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }
		public static bool RunUntil(Func<bool> cond, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++) { if (cond()) return true; RunFrame(); }
			return cond();
		}

		public static void RunFrame()
		{
			float start = Time.realtimeSinceStartup;
			Time.Advance();
			Input.BeginFrame();
			// A scene is swapped in whole at the start of the next frame rather than loaded over
			// several frames as in Unity, and a load held back by allowSceneActivation waits at
			// progress 0.9.
			foreach (AsyncOperation op in loads.ToArray())
			{
				if (!op.allowSceneActivation) { op.progress = 0.9f; continue; }
				loads.Remove(op);
				Application.LoadNow(op.sceneName);
				op.progress = 1f;
				op.isDone = true;
			}
			// Up to ten Start passes run per frame, so behaviours created during a Start get their
			// own Start before this frame's Update.
			for (int pass = 0; pass < 10 && StartPass(); pass++) { }
			Each("Update");
			StepCoroutines(false);
			Each("LateUpdate");
			// OnGUI runs once per frame here, while Unity calls it several times per frame, once
			// for each GUI event.
			Each("OnGUI");
			GUILayout.pressed.Clear();
			StepCoroutines(true);
			Object[] doomed = pendingDestroy.ToArray();
			pendingDestroy.Clear();
			foreach (Object o in doomed) if (o != null) DestroyNow(o);
			coroutines.RemoveAll(c => c.done);
			// In paced mode the frame sleeps for whatever is left of frameStep, so frames run near
			// real time; otherwise they run back to back.
			if (paced) { int ms = (int)((frameStep - (Time.realtimeSinceStartup - start)) * 1000f); if (ms > 0) Thread.Sleep(ms); }
		}

		public static void Reset()
		{
			foreach (GameObject go in gameObjects.ToArray()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
			gameObjects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear(); loads.Clear();
			Time.Reset();
			Input.Reset();
			GUILayout.pressed.Clear();
			Application.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
			quitRequested = false;
			frameStep = 1f / 30f;
			SceneLoading = null;
			Logged = null;
		}

		public static GameObject NewPrefab(string name) { return new GameObject(name, true); }

		public static void PressButton(string label) { GUILayout.pressed.Add(label); }
		public static void SetMousePosition(Vector3 position) { Input.mousePosition = position; }
		public static void MouseButton(int button, bool down) { Input.Queue(1000 + button, down); }
		public static void TypeText(string typed) { Input.queuedString += typed; }

		internal static void Log(string level, string message)
		{
			Console.WriteLine(level == "Log" ? message : level + ": " + message);
			if (Logged != null) Logged(level, message);
		}

		/// <summary>
		/// Update, LateUpdate and OnGUI reach only behaviours that have started, are enabled, are
		/// active in the hierarchy and are not part of a prefab asset.
		/// </summary>
		static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb._enabled && mb.gameObject.activeInHierarchy && !mb.gameObject.isAsset; }

		static bool StartPass()
		{
			bool any = false;
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.started || !Live(mb)) continue;
				mb.started = any = true;
				Message(mb, "Start", null, false, true);
			}
			return any;
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.started && Live(mb)) Message(mb, message, null, false, true);
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray()) if (!c.done && c.Ready(endOfFrame)) c.Step();
		}

		// Awake/OnEnable/OnDisable for the behaviours under root whose activity changed (Unity's activation rules).
		internal static void Refresh(Transform root)
		{
			GameObject go = root.gameObject;
			if (go.isAsset || go.destroyed) return;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				bool active = go.activeInHierarchy;
				if (active && !mb.awoken) { mb.awoken = true; Message(mb, "Awake", null, false, true); }
				bool on = go.activeInHierarchy && mb._enabled && !mb.destroyed;
				if (on && !mb.enabledCalled) { mb.enabledCalled = true; Message(mb, "OnEnable", null, false, true); }
				else if (!on && mb.enabledCalled) { mb.enabledCalled = false; Message(mb, "OnDisable", null, false, true); }
				if (!go.activeInHierarchy) mb.StopAllCoroutines();
			}
			foreach (Transform t in root.children.ToArray()) Refresh(t);
		}

		internal static void Spawn(Transform root)
		{
			foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
			{
				t.gameObject.isAsset = false;
				gameObjects.Add(t.gameObject);
				foreach (Component c in t.gameObject.components) if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			}
			Refresh(root);
		}

		static void Farewell(MonoBehaviour mb)
		{
			if (mb.enabledCalled) { mb.enabledCalled = false; Message(mb, "OnDisable", null, false, true); }
			if (mb.awoken) { mb.awoken = false; Message(mb, "OnDestroy", null, false, true); }
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				foreach (Transform t in go.transform.children.ToArray()) DestroyNow(t.gameObject);
				// every OnDestroy runs while the sibling components are still there, as in Unity
				foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour) Farewell((MonoBehaviour)c);
				foreach (Component c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				go.transform.SetParentRaw(null);
				gameObjects.Remove(go);
				go.destroyed = go.transform.destroyed = true;
			}
			else if (comp is Transform)
				Debug.LogError("Destroying the transform component is not allowed.");
			else if (comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					Farewell(mb);
					mb.StopAllCoroutines();
					behaviours.Remove(mb);
				}
				comp.gameObject.components.Remove(comp);
				comp.destroyed = true;
			}
			else obj.destroyed = true;
		}

		// Like Unity's serializer: public string, array, List<> and [Serializable] class fields are never null.
		internal static void FillSerialized(object o, int depth)
		{
			// Objects nested past depth 7 are not filled any further, which is a shallower cap
			// than the 10 levels Unity's serializer allows.
			if (depth > 7) return;
			for (Type t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f) || f.GetValue(o) != null) continue;
					Type ft = f.FieldType;
					object v = null;
					if (ft == typeof(string)) v = "";
					else if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
					else if (IsSerializableClass(ft))
					{
						v = Activator.CreateInstance(ft, true);
						FillSerialized(v, depth + 1);
					}
					if (v != null) f.SetValue(o, v);
				}
			}
		}

		internal static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t)
				&& !typeof(Delegate).IsAssignableFrom(t) && !t.Assembly.FullName.StartsWith("System") && t.Assembly != typeof(object).Assembly
				&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			return f.IsPublic && !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false);
		}

		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			Dictionary<string, MethodInfo> byName;
			if (!methods.TryGetValue(type, out byName)) methods[type] = byName = new Dictionary<string, MethodInfo>();
			string key = withArg ? name + "/1" : name;
			MethodInfo found;
			if (byName.TryGetValue(key, out found)) return found;
			MethodInfo other = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == (withArg ? 1 : 0)) { found = m; break; }
					if (n <= 1 && other == null) other = m;
				}
			// Misses are cached too, and when no method has the requested number of parameters,
			// one that takes at most one parameter is used instead.
			byName[key] = found = found ?? other;
			return found;
		}

		internal static bool Message(MonoBehaviour mb, string name, object value, bool withArg, bool lifecycle = false)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, withArg);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			if (lifecycle && ps.Length != 0) return false;
			try
			{
				object r = m.Invoke(mb, ps.Length == 1 ? new object[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) } : null);
				if (r is IEnumerator && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine((IEnumerator)r);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}

		internal static bool Send(GameObject go, string name, object value, bool withArg)
		{
			if (go.destroyed || !go.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) any |= Message((MonoBehaviour)c, name, value, withArg);
			return any;
		}
	}
}
