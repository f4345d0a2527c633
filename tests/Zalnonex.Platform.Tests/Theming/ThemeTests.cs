// The theme: the fallback modern_v2 comes from the program's Resources when Theme is first used (Main falls back on it
// when the course's theme fails at stage 4); Initialize loads <path>themes/<name>/<name>.xml and the fonts path it
// names; a theme that fails to load reports the error and keeps the theme it had.
using System;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.Tests.ThemingTests
{
	public class ThemeTests : IDisposable
	{
		// Theme is a static singleton: the next test starts again from the fallback theme.
		public void Dispose() => typeof(Theme).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

		[Fact]
		public void TheFallbackThemeComesFromTheProgramsResources()
		{
			// fallbackXml is non-public and static, so it is read through reflection.
			var fallback = (XmlNode)typeof(Theme).GetProperty("fallbackXml", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// Nodes from both the template_component branch and the errors branch must be present
			// in the fallback.
			Assert.NotNull(fallback.SelectSingleNode("template_component/main_chrome/buttons/forward"));
			Assert.NotNull(fallback.SelectSingleNode("errors/security/error_msg"));
		}

		[Fact]
		public void LoadsTheNamedThemeFromTheCoursesThemesFolder()
		{
			using var course = new ThemingTestCourse("plain");
			course.Write("themes/plain/plain.xml", "<theme><font_embedding_file>plain.bundle</font_embedding_file></theme>");
			Theme loaded = null;
			Action<Theme> onComplete = target => loaded = target;
			Theme.Instance.OnThemeLoadComplete += onComplete;
			// The name "plain" resolves to themes/plain/plain.xml under the course folder.
			Theme.Instance.Initialize(course.coroutineTarget, "plain");
			Host.RunUntil(() => loaded != null, 5);
			Theme.Instance.OnThemeLoadComplete -= onComplete;
			Assert.Equal("plain.bundle", loaded.xml.SelectSingleNode("font_embedding_file").InnerText);
			// The fonts path is themes/<name>/fonts/win/ followed by the font_embedding_file
			// value. Backslashes are turned into slashes first, so the suffix check holds with
			// Windows separators.
			Assert.EndsWith("themes/plain/fonts/win/plain.bundle", loaded.fontsPath.Replace('\\', '/'));
		}

		[Fact]
		public void AThemeThatFailsToLoadReportsTheErrorAndKeepsTheThemeItHad()
		{
			// Nothing is written for "absent", so its theme file is missing.
			using var course = new ThemingTestCourse("absent");
			// Kept so Assert.Same can show the very same document object survives the failed load.
			XmlNode before = Theme.Instance.xml;
			bool failed = false;
			Action<Theme> onError = target => failed = true;
			Theme.Instance.OnThemeLoadError += onError;
			Theme.Instance.Initialize(course.coroutineTarget, "absent");
			Host.RunUntil(() => failed, 5);
			Theme.Instance.OnThemeLoadError -= onError;
			Assert.True(Theme.Instance.loadError);
			Assert.Same(before, Theme.Instance.xml);
		}
	}
}
