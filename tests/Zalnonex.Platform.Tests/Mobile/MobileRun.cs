// Shared by the mobile tests: the LMS replacement (stubs/Lms) on a free loopback port, with its own data or a changed
// copy, ZALNONEX_LMS_URL pointing at it, and Main started as the app (Android) starts it, up to its start screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Lms;
using Zalnonex.Platform.Mobile;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Tests.Mobile
{
	/// <summary>
	/// One per test. Dispose stops the server, clears ZALNONEX_LMS_URL and deletes the temp folder.
	/// </summary>
	public sealed class MobileRun : IDisposable
	{
		public static readonly string data = LmsFolder("data");
		public static readonly string content = LmsFolder("course");

		/// <summary>
		/// A separate folder for each run holds its persistent data and any copied data or course.
		/// </summary>
		readonly string _temp = Path.Combine(Path.GetTempPath(), "mobile-" + Guid.NewGuid().ToString("N"));
		public readonly LmsServer lms;
		public Main main { get; private set; }

		// changeSettings edits a copy of data/settings.json (its text) for this server; withCourse serves a copy of the
		// sample course with the fallback theme as its theme (for a launch that goes on to load it).
		public MobileRun(Func<string, string> changeSettings = null, bool withCourse = false)
		{
			Host.Reset();
			Directory.CreateDirectory(_temp);
			Host.persistentDataPath = _temp;
			// The login and start screens keep static state across tests; it is cleared here so no
			// test inherits a login or a jump.
			MobilePlatformLoginScreen.ClearSavedLogin();
			MobilePlatformStartScreen.restarting = false;
			MobilePlatformStartScreen.jumpLocation = null;
			string dataDirectory = data;
			if (changeSettings != null)
			{
				dataDirectory = Path.Combine(_temp, "data");
				Directory.CreateDirectory(dataDirectory);
				// Only *.json files are copied; settings.json is then written again with the
				// changed text.
				foreach (string file in Directory.GetFiles(data, "*.json")) File.Copy(file, Path.Combine(dataDirectory, Path.GetFileName(file)));
				File.WriteAllText(Path.Combine(dataDirectory, "settings.json"), changeSettings(File.ReadAllText(Path.Combine(data, "settings.json"))));
			}
			string contentDirectory = content;
			if (withCourse)
			{
				contentDirectory = Path.Combine(_temp, "course");
				foreach (string file in Directory.GetFiles(content, "*", SearchOption.AllDirectories))
				{
					string copy = Path.Combine(contentDirectory, Path.GetRelativePath(content, file));
					Directory.CreateDirectory(Path.GetDirectoryName(copy));
					File.Copy(file, copy);
				}
				Directory.CreateDirectory(Path.Combine(contentDirectory, "themes/modern_v2"));
				// The theme file comes from the modern_v2 resource, so the launched course finds
				// its theme.
				File.WriteAllText(Path.Combine(contentDirectory, "themes/modern_v2/modern_v2.xml"), Resources.Load<TextAsset>("modern_v2").text);
			}
			lms = new LmsServer(dataDirectory, contentDirectory);
			// Port 0 picks a free port; lms.url then carries it.
			lms.Start(0);
			Environment.SetEnvironmentVariable("ZALNONEX_LMS_URL", lms.url);
		}

		// stubs/Lms/<name> of the source tree this file is in.
		static string LmsFolder(string name, [CallerFilePath] string thisFile = "")
			=> Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "../../../stubs/Lms", name));

		public void Dispose()
		{
			Host.Reset();
			lms.Stop();
			Environment.SetEnvironmentVariable("ZALNONEX_LMS_URL", null);
			// A file still in use leaves the folder behind, and the IOException is ignored.
			try { Directory.Delete(_temp, true); } catch (IOException) { }
		}

		// Main as Unity creates it in the app; runs until the start screen shows the text.
		public void Start(string until = "Remember me")
		{
			// A second Start resets the host but keeps the data path, so a saved login survives as
			// it does on a device.
			if (main != null)
			{
				Host.Reset();
				Host.persistentDataPath = _temp;
			}
			Host.platform = RuntimePlatform.Android;
			main = new GameObject("Main").AddComponent<Main>();
			WaitFor(until);
		}

		public MobilePlatformStartScreen startScreen => main.GetComponentInChildren<MobilePlatformStartScreen>();

		public static bool Shows(string text) => Host.DescribeScreen().Contains(text);

		public static void WaitFor(string text) => Assert.True(Host.RunUntil(() => Shows(text)), "not shown: " + text + "\n" + Host.DescribeScreen());

		// Waits for the text (and its layout), then clicks the last live button whose caption is the text (else contains it), or else the middle of the topmost
		// visible graphic showing the text; then runs a few frames.
		public static void Click(string text)
		{
			WaitFor(text);
			Host.RunFrames(5);
			ButtonBase[] buttons = UnityEngine.Object.FindObjectsByType<ButtonBase>(FindObjectsSortMode.None);
			// An exact caption wins over one that only contains the text; among equals, the last
			// one found is used.
			ButtonBase button = buttons.LastOrDefault(b => Caption(b) == text) ?? buttons.LastOrDefault(b => Caption(b).Contains(text));
			if (button != null)
			{
				// A button sets its size in its Start, after the layout around it was done: have that layout done again.
				LayoutRebuilder.MarkLayoutForRebuild((RectTransform)button.transform.parent);
				Host.RunFrames(2);
				// Clicks the button's first graphic, which receives the pointer.
				RectTransform state = button.GetComponentInChildren<Graphic>().rectTransform;
				Host.Click(state.gameObject);
			}
			else
			{
				Vector2? point = null;
				foreach (string line in Host.DescribeScreen().Split('\n'))
				{
					// A screen line gives its rect as "(x, y, w, h)", where x and y may be
					// negative. The centre is clicked: (100, 40, 200, 60) gives (200, 70). The
					// last matching line wins.
					Match match = Regex.Match(line, @"\(([-\d]+), ([-\d]+), (\d+), (\d+)\)");
					if (match.Success && (line.Substring(0, match.Index).Contains(text) || line.Substring(match.Index + match.Length).Contains(text)))
					{
						float F(int i) => float.Parse(match.Groups[i].Value, CultureInfo.InvariantCulture);
						point = new Vector2(F(1) + F(3) / 2, F(2) + F(4) / 2);
					}
				}
				Assert.True(point.HasValue, "not shown: " + text + "\n" + Host.DescribeScreen());
				Host.Click(point.Value);
			}
			Host.RunFrames(3);
		}

		/// <summary>
		/// A button without text gets an empty caption, so the comparisons never meet null.
		/// </summary>
		static string Caption(ButtonBase button) => button.GetComponentInChildren<TextFieldBase>()?.text ?? "";

		// Clicks the text and runs until the next text shows (an answer from the LMS).
		public static void ClickAndWaitFor(string text, string next)
		{
			Click(text);
			WaitFor(next);
		}

		// Types into the login form as a user does and submits it with Enter.
		public static void LogIn(string email, string password)
		{
			Click("User name");
			Host.Type(email);
			Click("Password");
			Host.Type(password);
			Host.Key(KeyCode.Return);
			Host.RunFrames(3);
		}

		public static void CloseWindow()
		{
			// Cancels the first window found, which closes it.
			UnityEngine.Object.FindObjectsByType<OkCancelWindow>(FindObjectsSortMode.None).First().DoSimulatedOnCancel();
			Host.RunFrames(3);
		}
	}
}
