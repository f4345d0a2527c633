// A course folder on disk (xmls/ and themes/) made for one test, and the MonoBehaviour that runs the loaders.
using System;
using System.IO;
using UnityEngine;

namespace Zalnonex.Platform.Tests.ThemingTests
{
	sealed class ThemingTestCourse : IDisposable
	{
		/// <summary>
		/// A GUID in "N" format gives each course its own folder under the temp path.
		/// </summary>
		public readonly string path = Path.Combine(Path.GetTempPath(), "zalnonex-theming-" + Guid.NewGuid().ToString("N"));
		public readonly MonoBehaviour coroutineTarget;

		public ThemingTestCourse(string themeName = "")
		{
			Host.Reset();
			Directory.CreateDirectory(path);
			// Location is static, so each course points it at its own folder and theme name.
			Location.Initialize(themeName, "demo", "aa", "1", "1", "", "", path);
			// Loader has no code of its own. It only gives the loaders a MonoBehaviour to run
			// coroutines on.
			coroutineTarget = new GameObject("Loader").AddComponent<Loader>();
		}

		public string Write(string relativePath, string text)
		{
			string file = Path.Combine(path, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
			return file;
		}

		public void Dispose()
		{
			// Recursive, so the themes/ and xmls/ subfolders go too.
			Directory.Delete(path, true);
		}

		sealed class Loader : MonoBehaviour { }
	}
}
