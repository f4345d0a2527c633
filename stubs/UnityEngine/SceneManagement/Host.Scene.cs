// NOT part of Unity's API: the Unity stand-in's scene loading (part of Host, see Host.cs and SceneManager).
using System;

namespace UnityEngine
{
	public static partial class Host
	{
		// NOT Unity's: set by the host. Builds the scene: creates the GameObject with Main. SceneManager.LoadScene
		// calls it after tearing the scene down. Host.Reset sets it back to null.
		public static Action sceneBuilder;

		static bool s_sceneLoadPending;
		static readonly bool s_sceneHooks = HookSceneLoading();

		static bool HookSceneLoading()
		{
			endOfFrame += LoadPendingScene;
			onReset += () => { s_sceneLoadPending = false; sceneBuilder = null; };
			return true;
		}

		internal static void RequestSceneLoad() => s_sceneLoadPending = true;

		static void LoadPendingScene()
		{
			if (!s_sceneLoadPending) return;
			s_sceneLoadPending = false;
			DestroyAllObjects();
			if (sceneBuilder != null) Call(sceneBuilder);
		}
	}
}
