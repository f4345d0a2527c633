// Behind the licence check (MainRun.StartTheCourseBehindTheLicence): keyboard navigation with its focus indicator, the
// theme's finger cursor over buttons, and sound: the button click, a text box's voice at the chosen playback speed, and
// with sound off a voiced text box followed by the rest of its page.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Zalnonex.Platform.Tests.Shell
{
	public class KeyboardCursorAndSoundTests : IDisposable
	{
		readonly MainRun _run = ShellCourse.Make();

		/// <summary>
		/// Voice speed and sound are statics that outlive the run, so they are put back to what the
		/// other tests expect: speed 1 and sound on.
		/// </summary>
		public void Dispose()
		{
			Sound.voicePlaybackSpeed = 1f;
			PlatformSettings.soundOn = true; // a static setting, as the other tests expect it
			_run.Dispose();
		}

		FrameMain chrome => _run.Get<FrameMain>("_frameMainComponent");

		/// <summary>
		/// Reads the cursor texture from Cursor's non-public static field; null there means no
		/// custom cursor is set.
		/// </summary>
		static Texture2D cursor => (Texture2D)typeof(Cursor).GetField("s_texture", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		[Fact]
		public void TabMovesTheFocusIndicatorEnterOpensTheSoaAndButtonsShowTheFingerCursor()
		{
			_run.StartTheCourseBehindTheLicence();
			for (int i = 0; i < 6; i++) Host.Key(KeyCode.Tab); // Exit, sound, sections, tutorial, start, then the first SOA
			Host.RunFrames(8);
			string entry = Host.DescribeScreen().Split('\n').First(line => line.Contains("Objective 1: Hazardous Energy"));
			// The focus indicator is a rectangle with the entry's own bounds, so the bounds text
			// in parentheses is cut from the entry's line and looked for beside "Rectangle".
			Assert.Contains("Rectangle " + entry.Substring(entry.IndexOf('('), entry.IndexOf(')') - entry.IndexOf('(') + 1), Host.DescribeScreen()); // the focus indicator
			Host.Key(KeyCode.Return);
			Assert.True(Host.RunUntil(() => chrome.soaTitle == "Objective 1: Hazardous Energy"));

			Host.MoveMouse(new Vector2(1540, 40)); // over the forward button
			Host.RunFrames(2);
			Assert.NotNull(cursor);
			// A point away from every button, where the cursor goes back to none.
			Host.MoveMouse(new Vector2(800, 1100));
			Host.RunFrames(2);
			Assert.Null(cursor);
		}

		[Fact]
		public void ClicksSoundAndATextBoxsVoicePlaysAtTheChosenSpeedOrWithSoundOffIsPassed()
		{
			// The course gets a voice file and a skill SOA whose first text box has a voice and
			// whose second has none.
			Directory.CreateDirectory(_run.course + "sounds/ogg");
			File.Copy(Path.Combine(AppContext.BaseDirectory, "course/sounds/ogg/intro.mp3.ogg"), _run.course + "sounds/ogg/intro.mp3.ogg");
			File.WriteAllText(_run.course + "xmls/demoaalap1skill1.xml", "<soa><header><type>skill</type><title>Applying Locks and Tags</title></header>"
				+ "<page><title>Your own lock</title><TB><text>Each worker puts a personal lock on.</text><voice>intro.mp3</voice></TB><TB><text>Then a tag.</text></TB></page></soa>");
			// Set before the course starts, so the voice plays at twice its speed.
			Sound.voicePlaybackSpeed = 2f;
			_run.StartTheCourseBehindTheLicence();
			MainRun.Click("Skill 1");
			// The click sound plays from one of Main's own AudioSources.
			Assert.True(Host.RunUntil(() => _run.main.GetComponents<AudioSource>().Any(source => source.isPlaying && source.clip.name == "click.mp3")));

			AudioSource voice = null;
			// The voice is any playing source not on Main's object.
			Assert.True(Host.RunUntil(() => (voice = UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).FirstOrDefault(s => s.isPlaying && s.gameObject != _run.main.gameObject)) != null));
			Assert.InRange(voice.clip.length, 0.09f, 0.11f); // the 0.2 s voice at twice its speed

			MainRun.Press(chrome, "sound_on"); // sound off: the next page's voice is passed, what follows it shows
			Assert.True(Host.RunUntil(() => _run.Get<Page>("_pageComponent").trapReleased));
			MainRun.Press(chrome, "forward");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Then a tag.")));
		}
	}
}
