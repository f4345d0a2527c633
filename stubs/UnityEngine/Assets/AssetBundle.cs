// Stand-in for Unity: AssetBundle. The stand-in cannot read Unity's bundle format, so no bundle is ever
// loaded (DownloadHandlerAssetBundle reports it) and the program's paths for a failed load run. The members
// below exist for the code that would use a loaded bundle: a bundle holds no assets.
using System;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		AssetBundle() { }

		public T[] LoadAllAssets<T>() where T : Object => Array.Empty<T>();

		public T LoadAsset<T>(string name) where T : Object => null;

		public void Unload(bool unloadAllLoadedObjects) => DestroyNow();

		// No bundle is ever loaded: nothing to unload.
		public static void UnloadAllAssetBundles(bool unloadAllObjects) { }
	}
}
