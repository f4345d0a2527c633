// Stand-in for Unity: Resources, the assets shipped inside the program. They are the files under the
// Resources folder beside the program (AppContext.BaseDirectory/Resources). A path has no extension and uses
// "/": the file is found by its path without extension (case-insensitive, as Unity's lookup). The extension
// decides the asset's type: .png/.jpg/.jpeg -> Texture2D (decoded),
// anything else -> TextAsset (UTF-8, or as its byte order mark says). Load<T> returns the first file whose asset is a T, or null. A loaded asset is
// the same object on every load while the program holds on to it; UnloadUnusedAssets forgets the others.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, WeakReference<Object>> s_loaded = new Dictionary<string, WeakReference<Object>>(StringComparer.OrdinalIgnoreCase);

		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string path) where T : Object
		{
			string root = Root;
			if (path == null || !Directory.Exists(root)) return null;
			path = path.Replace('\\', '/').Trim('/');
			foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
			{
				string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
				string extension = Path.GetExtension(relative);
				if (!string.Equals(relative.Substring(0, relative.Length - extension.Length), path, StringComparison.OrdinalIgnoreCase)) continue;
				if (!typeof(T).IsAssignableFrom(AssetType(extension))) continue;
				if (s_loaded.TryGetValue(relative, out WeakReference<Object> weak) && weak.TryGetTarget(out Object cached) && cached) return (T)cached;
				Object asset = LoadFile(file, extension);
				if (asset == null) continue;
				s_loaded[relative] = new WeakReference<Object>(asset);
				return (T)asset;
			}
			return null;
		}

		static Type AssetType(string extension)
		{
			switch (extension.ToLowerInvariant())
			{
				case ".png": case ".jpg": case ".jpeg": return typeof(Texture2D);
				default: return typeof(TextAsset);
			}
		}

		static Object LoadFile(string file, string extension)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			byte[] bytes = File.ReadAllBytes(file);
			if (AssetType(extension) == typeof(Texture2D))
			{
				var texture = new Texture2D(2, 2);
				if (!texture.LoadImage(bytes)) return null;
				texture.name = name;
				return texture;
			}
			using var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true);
			return new TextAsset(name, reader.ReadToEnd());
		}

		// Forgets every loaded asset that the program no longer holds (or has destroyed); done at once.
		public static AsyncOperation UnloadUnusedAssets()
		{
			GC.Collect();
			var unused = new List<string>();
			foreach (var pair in s_loaded)
				if (!pair.Value.TryGetTarget(out Object asset) || !asset) unused.Add(pair.Key);
			foreach (string key in unused) s_loaded.Remove(key);
			var operation = new AsyncOperation();
			operation.Complete();
			return operation;
		}
	}
}
