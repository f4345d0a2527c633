// NOT part of Unity's API: the Unity stand-in's host and test entry point. It plays the engine: runs frames
// (Frame, RunFrames, RunUntil), tears the scene down (Reset), and holds what the player's host decides
// (platform, paths, URL, screen size, version) plus what the program asks of it (quitRequested, openedUrls).
// Later parts of the stand-in hook into the frame through the internal events below.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Host
	{
		//------------------------- Settings of the host (Reset restores the defaults)

		public static RuntimePlatform platform;
		public static string dataPath;
		public static string persistentDataPath;
		public static string absoluteURL;
		public static string version;
		public static int screenWidth, screenHeight;

		// Set by Application.Quit; the host stops running frames.
		public static bool quitRequested;
		// Every URL passed to Application.OpenURL (nothing is opened).
		public static readonly List<string> openedUrls = new List<string>();

		static Host() => SetDefaults();

		static void SetDefaults()
		{
			platform = RuntimePlatform.LinuxPlayer;
			dataPath = AppContext.BaseDirectory.TrimEnd('/', '\\');
			persistentDataPath = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Zalnonex", "Zalnonex Platform")).FullName; // exists, as Unity's
			absoluteURL = "";
			version = "1.0.0";
			screenWidth = 1600;
			screenHeight = 1200;
			quitRequested = false;
			openedUrls.Clear();
		}

		//------------------------- Hooks for later parts of the stand-in (run inside Host.Frame, in this order)

		// Start of the frame, after Time has advanced and before Start/Update (input state, event system).
		internal static event Action beforeUpdate;
		// After LateUpdate (layout rebuild, canvases).
		internal static event Action afterLateUpdate;
		// The OnGUI phase: a handler sets Event.current for each queued event and calls DispatchOnGUI().
		internal static event Action onGUI;
		// After the WaitForEndOfFrame coroutines, before deferred destroys.
		internal static event Action endOfFrame;
		// Inside Reset, after every object is destroyed: clear state kept for the scene.
		internal static event Action onReset;

		//------------------------- Frames

		static bool s_inFrame;
		internal static int s_frame;

		public static void Frame(float deltaTime = 1f / 60f)
		{
			if (s_inFrame) throw new InvalidOperationException("Host.Frame was called from inside a frame.");
			s_inFrame = true;
			try
			{
				if (Time.captureFramerate > 0) deltaTime = 1f / Time.captureFramerate;
				s_frame++;
				Time.Advance(deltaTime);
				foreach (AsyncOperation operation in s_operations.ToArray()) Call(operation.Poll);
				Raise(beforeUpdate);
				RunStarts();
				CallEach(l => l.Update);
				RunCoroutines(false);
				RunInvokes();
				CallEach(l => l.LateUpdate);
				RunDestroys(); // as Unity: objects destroyed in the frame are gone before the canvases are laid out and drawn
				Raise(afterLateUpdate);
				Raise(onGUI);
				RunCoroutines(true);
				Raise(endOfFrame);
				RunDestroys();
				s_components.RemoveAll(c => c._destroyed);
			}
			finally { s_inFrame = false; }
		}

		public static void RunFrames(int n, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < n; i++) Frame(deltaTime);
		}

		// Runs frames at about 60 a second of real time, each advancing Time by the real time it took,
		// until done() is true (returns true) or the timeout passes (returns false).
		public static bool RunUntil(Func<bool> done, float timeoutSeconds = 10f)
		{
			var clock = Stopwatch.StartNew();
			double last = 0;
			float deltaTime = 1f / 60f;
			while (!done())
			{
				if (clock.Elapsed.TotalSeconds >= timeoutSeconds) return false;
				Frame(deltaTime);
				double spare = 1.0 / 60.0 - (clock.Elapsed.TotalSeconds - last);
				if (spare > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(spare));
				double now = clock.Elapsed.TotalSeconds;
				deltaTime = (float)Math.Min(now - last, 1.0 / 3.0);
				last = now;
			}
			return true;
		}

		// Destroys every object at once (OnDisable/OnDestroy run), forgets pending starts, coroutines, invokes,
		// destroys and operations, restarts Time and the host settings. Statics of the program survive.
		public static void Reset()
		{
			if (s_inFrame) throw new InvalidOperationException("Host.Reset was called from inside a frame.");
			DestroyAllObjects();
			s_pendingStarts.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroys.Clear();
			s_operations.Clear();
			s_components.Clear();
			Raise(onReset);
			s_frame = 0;
			Time.Restart();
			SetDefaults();
			Debug.unityLogger.logHandler = Logger.s_default;
			Application.ClearLogCallbacks();
			PlayerPrefs.Forget();
		}

		// Tears the whole scene down now (Reset and scene loading).
		internal static void DestroyAllObjects()
		{
			for (int pass = 0; pass < 10 && s_roots.Count > 0; pass++)
				foreach (Transform root in s_roots.ToArray()) root.gameObject.DestroyNow();
			s_roots.Clear();
		}

		//------------------------- Scene registry

		internal static readonly List<Transform> s_roots = new List<Transform>();
		static readonly List<Component> s_components = new List<Component>();
		static readonly List<Component> s_pendingStarts = new List<Component>();
		internal static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();

		internal static void RegisterComponent(Component c) => s_components.Add(c);

		// Every GameObject of the scene, roots in order, each followed by its children in sibling order.
		internal static List<GameObject> AllGameObjects()
		{
			var list = new List<GameObject>();
			foreach (Transform root in s_roots) root.gameObject.Collect(list);
			return list;
		}

		internal static void QueueStart(Component c)
		{
			if (c._startQueued) return;
			c._startQueued = true;
			s_pendingStarts.Add(c);
		}

		static void RunStarts()
		{
			for (int i = 0; i < s_pendingStarts.Count; i++)
			{
				Component c = s_pendingStarts[i];
				c._startQueued = false;
				if (c._destroyed || c._started || !c._enabledState) continue;
				c._started = true;
				MethodInfo start = c.Life.Start;
				if (start == null) continue;
				if (Call(c, start) is System.Collections.IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
			}
			s_pendingStarts.Clear();
		}

		static void CallEach(Func<LifeCycle, MethodInfo> pick)
		{
			foreach (Component c in s_components.ToArray())
				if (c._started && c._enabledState && !c._destroyed)
				{
					MethodInfo m = pick(c.Life);
					if (m != null) Call(c, m);
				}
		}

		// Calls OnGUI on every started, enabled, active behaviour (for the OnGUI hook, once per event).
		internal static void DispatchOnGUI() => CallEach(l => l.OnGUI);

		//------------------------- Calls into the program: an exception is logged and the frame goes on

		internal static object Call(Object target, MethodInfo method, object[] args = null)
		{
			if (method == null) return null;
			try { return method.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
			catch (Exception e) { Debug.LogException(e, target); }
			return null;
		}

		internal static void Call(Action action)
		{
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		static void Raise(Action hook)
		{
			if (hook == null) return;
			foreach (Action handler in hook.GetInvocationList()) Call(handler);
		}
	}
}
