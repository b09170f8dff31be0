// The stand-in's frame loop (what Unity's player loop does): object registry, lifecycle messages by name,
// coroutines, Invoke, end-of-frame destruction. The host and the tests drive it with Engine.Step / Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeItem> invokes = new List<InvokeItem>();
		static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
		static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
		static readonly HashSet<MonoBehaviour> pendingSet = new HashSet<MonoBehaviour>(ReferenceEqualityComparer.Instance);
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static int buildDepth;
		static bool startupDone;

		/// <summary>Exceptions thrown by game code inside messages, coroutines and Invoke (logged, then the frame goes on, as in Unity).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		class InvokeItem
		{
			public MonoBehaviour target;
			public string method;
			public float time;
		}

		// ---- frame loop ----

		public static void Step(float dt)
		{
			Time.Advance(dt);
			Transform.Changed();
			SceneManager.BeginFrame();
			StartPhase();
			InvokePhase();
			// The loop here has no FixedUpdate or physics step; Unity's player loop also runs
			// FixedUpdate and physics at a fixed timestep before Update.
			UpdatePhase("Update");
			CoroutinePhase(false);
			UpdatePhase("LateUpdate");
			CoroutinePhase(true);
			DestroyPhase();
			Time.EndFrame();
			SceneManager.EndFrame();
			Compact();
			Input.EndFrame();
		}

		public static void Run(float seconds, float dt = 1f / 30f)
		{
			int n = (int)Math.Ceiling(seconds / dt - 1e-4);
			for (int i = 0; i < n && !Application.QuitRequested; i++)
				Step(dt);
		}

		/// <summary>Drops every object at once (no messages), clears scenes, time, input, PlayerPrefs cache, the persistent-data setting and test-paid products.</summary>
		public static void Reset()
		{
			foreach (var go in gameObjects)
			{
				go.destroyed = true;
				foreach (var c in go.components)
					c.destroyed = true;
			}
			gameObjects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			pending.Clear();
			pendingSet.Clear();
			Exceptions.Clear();
			buildDepth = 0;
			startupDone = false;
			Object.nextId = 0;
			SceneManager.ResetAll();
			Time.ResetAll();
			Input.ResetAll();
			Screen.ResetAll();
			Application.ResetAll();
			PlayerPrefs.ResetAll();
			Purchasing.UnityPurchasing.paid.Clear();
			Random.InitFromClock();
			Transform.Changed();
		}

		public static void SendPause(bool paused)
		{
			Broadcast("OnApplicationPause", paused);
		}

		public static void SendQuit()
		{
			Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		static void Broadcast(string message, object arg)
		{
			foreach (var b in behaviours.ToArray())
				if (!b.destroyed && b.awoken && b.go.activeInHierarchy)
					Send(b, message, arg, arg != null);
		}

		/// <summary>Live GameObjects and components of type T (inactive ones too unless told otherwise), in creation order.</summary>
		public static List<T> AllObjects<T>(bool includeInactive = true)
		{
			var list = new List<T>();
			foreach (var o in AllObjects(typeof(T), includeInactive))
				list.Add((T)o);
			return list;
		}

		public static List<object> AllObjects(Type type, bool includeInactive = true)
		{
			var list = new List<object>();
			foreach (var go in gameObjects.ToArray())
			{
				if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
					continue;
				if (type.IsInstanceOfType(go))
					list.Add(go);
				foreach (var c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed)
						list.Add(c);
			}
			return list;
		}

		static void StartPhase()
		{
			for (int i = 0; i < behaviours.Count; i++)
			{
				var b = behaviours[i];
				if (b.started || b.destroyed || !b.enabledActive)
					continue;
				b.started = true;
				Send(b, "Start", null, false);
			}
		}

		static void UpdatePhase(string message)
		{
			int n = behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				var b = behaviours[i];
				if (b.started && !b.destroyed && b.enabledActive)
					Send(b, message, null, false);
			}
		}

		static void InvokePhase()
		{
			foreach (var item in invokes.ToArray())
			{
				if (item.time > Time.time || !invokes.Remove(item))
					continue;
				if (item.target.destroyed)
					continue;
				MethodInfo m = FindMethod(item.target.GetType(), item.method, 0);
				if (m == null)
					Debug.LogError("Trying to Invoke method: " + item.target.GetType().Name + "." + item.method + " couldn't be called.");
				else
					Call(m, item.target, null);
			}
		}

		static void DestroyPhase()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				var due = destroyQueue.FindAll(d => d.time <= Time.time);
				if (due.Count == 0)
					return;
				destroyQueue.RemoveAll(d => d.time <= Time.time);
				foreach (var d in due)
					if (!Object.IsNull(d.obj))
						DestroyNow(d.obj);
			}
		}

		static void Compact()
		{
			gameObjects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			coroutines.RemoveAll(c => c.done);
		}

		// ---- registry and lifecycle ----

		internal static void Register(GameObject go)
		{
			gameObjects.Add(go);
			go.sceneData = SceneManager.SceneForNewObject();
		}

		internal static void RegisterBehaviour(MonoBehaviour b)
		{
			behaviours.Add(b);
		}

		internal static void BeginBuild()
		{
			buildDepth++;
		}

		internal static void EndBuild()
		{
			if (--buildDepth > 0)
				return;
			Transform.Changed();
			var list = pending.ToArray();
			pending.Clear();
			pendingSet.Clear();
			foreach (var b in list)
				Refresh(b);
		}

		/// <summary>Brings a behaviour's Awake / OnEnable / OnDisable up to date with its object's state.</summary>
		internal static void Refresh(MonoBehaviour b)
		{
			if (b.destroyed || b.dying)
				return;
			if (!b.go.activeInHierarchy)
			{
				if (b.enabledActive)
				{
					b.enabledActive = false;
					Send(b, "OnDisable", null, false);
				}
				StopCoroutines(b, null);
				return;
			}
			if (!b.enabled && b.enabledActive)
			{
				b.enabledActive = false;
				Send(b, "OnDisable", null, false);
				return;
			}
			if (buildDepth > 0)
			{
				if (pendingSet.Add(b))
					pending.Add(b);
				return;
			}
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake", null, false);
				if (b.destroyed || b.dying)
					return;
			}
			if (b.enabled && !b.enabledActive && b.go.activeInHierarchy)
			{
				b.enabledActive = true;
				Send(b, "OnEnable", null, false);
			}
		}

		internal static void RefreshTree(GameObject go)
		{
			if (go.destroyed)
				return;
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour b)
					Refresh(b);
			foreach (var ch in go.tr.children.ToArray())
				RefreshTree(ch.go);
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			destroyQueue.Add((obj, Time.time + Math.Max(0f, t)));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed || obj.dying)
				return;
			if (obj is GameObject go)
				DestroyGameObject(go);
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
			else if (obj is Component c)
				DestroyComponent(c);
			else
				obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			c.dying = true;
			if (c is MonoBehaviour b)
			{
				if (b.enabledActive)
				{
					b.enabledActive = false;
					Send(b, "OnDisable", null, false);
				}
				StopCoroutines(b, null);
				if (b.awoken)
					Send(b, "OnDestroy", null, false);
			}
			c.destroyed = true;
			c.go.components.Remove(c);
		}

		static void DestroyGameObject(GameObject root)
		{
			var all = new List<GameObject>();
			Collect(root, all);
			foreach (var g in all)
			{
				g.dying = true;
				foreach (var c in g.components)
					c.dying = true;
			}
			foreach (var g in all)
				foreach (var c in g.components.ToArray())
					if (c is MonoBehaviour b)
					{
						if (b.enabledActive)
						{
							b.enabledActive = false;
							Send(b, "OnDisable", null, false);
						}
						StopCoroutines(b, null);
					}
			foreach (var g in all)
				foreach (var c in g.components.ToArray())
					if (c is MonoBehaviour b && b.awoken)
						Send(b, "OnDestroy", null, false);
			foreach (var g in all)
			{
				g.destroyed = true;
				foreach (var c in g.components)
					c.destroyed = true;
			}
			if (root.tr.parentTr != null)
			{
				root.tr.parentTr.children.Remove(root.tr);
				Transform.Changed();
			}
		}

		static void Collect(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (var ch in go.tr.children)
				Collect(ch.go, all);
		}

		// Scene loading: everything except objects kept with DontDestroyOnLoad.
		internal static void DestroyAllExcept(SceneData keep)
		{
			foreach (var go in gameObjects.ToArray())
				if (!go.destroyed && go.tr.parentTr == null && go.sceneData != keep)
					DestroyNow(go);
			destroyQueue.RemoveAll(d => Object.IsNull(d.obj));
			Compact();
		}

		internal static void DestroyScene(SceneData scene)
		{
			foreach (var go in gameObjects.ToArray())
				if (!go.destroyed && go.tr.parentTr == null && go.sceneData == scene)
					Object.Destroy(go);
		}

		/// <summary>Calls every [RuntimeInitializeOnLoadMethod] once per session, before the first scene is built.</summary>
		internal static void RunStartupMethods()
		{
			if (startupDone)
				return;
			startupDone = true;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				string n = asm.GetName().Name;
				if (asm.IsDynamic || n.StartsWith("System") || n.StartsWith("Microsoft") || n.StartsWith("xunit") || n == "mscorlib" || n == "netstandard")
					continue;
				Type[] types;
				try
				{
					types = asm.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = Array.FindAll(e.Types, t => t != null);
				}
				// Every such method runs here before the first scene is built, whatever load type
				// its attribute names; in Unity the default, AfterSceneLoad, runs only after the
				// first scene has loaded and its objects have awoken.
				foreach (var t in types)
					foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0)
							Call(m, null, null);
			}
		}

		// ---- messages ----

		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (methods.TryGetValue(key, out var found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argCount && !m.ContainsGenericParameters)
					{
						found = m;
						break;
					}
				if (found != null)
					break;
			}
			methods[key] = found;
			return found;
		}

		static bool Send(MonoBehaviour b, string message, object arg, bool hasArg)
		{
			MethodInfo m = hasArg ? FindMethod(b.GetType(), message, 1) : null;
			if (m != null)
				return Call(m, b, new[] { arg });
			m = FindMethod(b.GetType(), message, 0);
			if (m == null)
				return false;
			return Call(m, b, null);
		}

		static bool Call(MethodInfo m, object target, object[] args)
		{
			try
			{
				m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Report(e);
			}
			return true;
		}

		static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		internal static void SendMessage(GameObject go, string name, object value, bool hasArg)
		{
			bool received = false;
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed)
				{
					MethodInfo m = hasArg ? FindMethod(b.GetType(), name, 1) : null;
					if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
					{
						received = Call(m, b, new[] { value });
						continue;
					}
					m = FindMethod(b.GetType(), name, 0);
					if (m != null)
						received = Call(m, b, null);
				}
			if (!received)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour target, string method, float delay)
		{
			invokes.Add(new InvokeItem { target = target, method = method, time = Time.time + delay });
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutine(Coroutine co)
		{
			co.done = true;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
		{
			for (int i = 0; i < coroutines.Count; i++)
			{
				var co = coroutines[i];
				if (!co.done && co.owner == (object)owner && (routine == null || co.routine == routine))
					co.done = true;
			}
		}

		static void Advance(Coroutine co)
		{
			if (co.done)
				return;
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				Report(e);
				more = false;
			}
			if (co.done)
				return;
			if (!more)
			{
				Finish(co);
				return;
			}
			object y = co.routine.Current;
			co.wait = y;
			co.waitFrame = Time.frameCount;
			co.seq++;
			if (y is WaitForSeconds s)
				co.until = Time.time + s.seconds;
			else if (y is IEnumerator nested)
			{
				var child = StartCoroutine(co.owner, nested);
				co.wait = child;
				if (child.done)
					co.wait = null;
				else
					child.waiters.Add(co);
			}
			else if (y is Coroutine c)
			{
				if (c.done)
					co.wait = null;
				else
					c.waiters.Add(co);
			}
		}

		// A coroutine ran to its end: those waiting on it go on at once. A stopped one just ends.
		static void Finish(Coroutine co)
		{
			if (co.done)
				return;
			co.done = true;
			var waiters = co.waiters.ToArray();
			co.waiters.Clear();
			foreach (var w in waiters)
				if (!w.done && w.wait == co)
					Advance(w);
		}

		static bool Ready(Coroutine co)
		{
			switch (co.wait)
			{
				// Nothing is rendered, so a WaitForEndOfFrame resumes in the coroutine phase after
				// LateUpdate; Unity resumes it once the frame has been rendered.
				case WaitForEndOfFrame _:
				case Coroutine _:
					return false;
				case AsyncOperation op:
					return op.isDone;
				case WaitForSeconds _:
					return Time.time >= co.until && Time.frameCount > co.waitFrame;
				default:
					return Time.frameCount > co.waitFrame;
			}
		}

		static void CoroutinePhase(bool endOfFrame)
		{
			var snapshot = new List<(Coroutine, int)>();
			foreach (var co in coroutines)
				if (!co.done && (co.wait is WaitForEndOfFrame) == endOfFrame)
					snapshot.Add((co, co.seq));
			foreach (var (co, seq) in snapshot)
			{
				if (co.done || co.seq != seq)
					continue;
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy)
				{
					co.done = true;
					continue;
				}
				if (endOfFrame || Ready(co))
					Advance(co);
			}
		}
	}

	public static class Time
	{
		static float levelLoadTime;
		static bool levelJustLoaded = true;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		/// <summary>
		/// Grows by each step's dt here, so it follows the simulated frames; Unity's reads the real
		/// clock since startup.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1f;

		public static float timeSinceLevelLoad
		{
			get { return levelJustLoaded ? 0f : time - levelLoadTime; }
		}

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			// Not capped here; after a long frame Unity limits deltaTime to Time.maximumDeltaTime.
			deltaTime = dt * timeScale;
			// No smoothing here: it equals deltaTime, where Unity's is averaged over recent
			// frames.
			smoothDeltaTime = deltaTime;
			time += deltaTime;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			if (levelJustLoaded)
				levelLoadTime = time;
		}

		// A single-mode load: timeSinceLevelLoad reads 0 until the end of the first frame after it.
		internal static void LevelLoaded()
		{
			levelJustLoaded = true;
		}

		internal static void EndFrame()
		{
			levelJustLoaded = false;
		}

		internal static void ResetAll()
		{
			time = deltaTime = unscaledDeltaTime = unscaledTime = smoothDeltaTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
			levelLoadTime = 0f;
			levelJustLoaded = true;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal object wait;
		internal int waitFrame;
		internal int seq;
		internal float until;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal int doneFrame = int.MaxValue;

		public bool isDone
		{
			get { return Time.frameCount >= doneFrame; }
		}

		public float progress
		{
			// Unity's progress climbs as the load proceeds; here it reads 0.9 until the operation
			// is done, then 1.
			get { return isDone ? 1f : 0.9f; }
		}
	}
}
