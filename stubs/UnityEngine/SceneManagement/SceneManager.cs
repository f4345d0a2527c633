// Stand-in for Unity: SceneManager and Scene. The program has one scene, named "Main" (the host builds it:
// the GameObject with Main). LoadScene of it tears the whole scene down at the end of the current frame
// (every GameObject destroyed, OnDisable/OnDestroy run, their coroutines and invokes end) and then calls
// Host.sceneBuilder to build it again; statics of the program survive, as in Unity. Another name is an error.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal Scene(string name) { this.name = name; }

		public string name { get; }
	}

	public static class SceneManager
	{
		internal const string MainSceneName = "Main";

		public static Scene GetActiveScene() => new Scene(MainSceneName);

		public static void LoadScene(string sceneName)
		{
			if (sceneName != MainSceneName)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			Host.RequestSceneLoad();
		}
	}
}
