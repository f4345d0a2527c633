// The start splash and the table of contents behind the licence check (MainRun.StartTheCourseBehindTheLicence): the
// SOAs by segment, select, tutorial, sound on/off, the SOA jumper and exit.
using System;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.SplashScreens;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Tests.Shell
{
	/// <summary>
	/// Every test runs the two-segment ShellCourse. Most reach the table of contents through
	/// StartTheCourseBehindTheLicence.
	/// </summary>
	public class TableOfContentsTests : IDisposable
	{
		readonly MainRun _run = ShellCourse.Make();

		/// <summary>
		/// After disposing the run, resets the static restart flags and jump location that an exit
		/// leaves set, so the next test starts from a first launch.
		/// </summary>
		public void Dispose()
		{
			_run.Dispose();
			// What Main's exit leaves for the restarted scene (program statics survive, as in Unity).
			Platform.Mobile.MobilePlatformStartScreen.restarting = false;
			Platform.Mobile.MobilePlatformStartScreen.jumpLocation = null;
			StartScreen.restarting = false;
		}

		/// <summary>
		/// Looks the table of contents up on each use, so after it is destroyed and built again the
		/// property returns the current one, or null.
		/// </summary>
		TableOfContents toc => _run.main.GetComponentInChildren<TableOfContents>();

		/// <summary>
		/// Main's private _frameMainComponent, read by field name. Its soaTitle shows which SOA has
		/// been loaded.
		/// </summary>
		FrameMain chrome => _run.Get<FrameMain>("_frameMainComponent");

		[Fact]
		public void StartSplashShowsTheCourseAndGoesAtFullProgress()
		{
			_run.BootToTheRefusedLicence();
			_run.GoBehindTheLicence();
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<SplashScreenStart>() != null && MainRun.Shows("DEMO-AA-E1-L01")));
			SplashScreenStart splash = _run.main.GetComponentInChildren<SplashScreenStart>();
			float progressWhenRemoved = -1;
			// Records percentComplete at the moment the removal event fires. A value of -1 would
			// mean the event never fired.
			splash.OnSplashScreenRemoved += target => progressWhenRemoved = splash.percentComplete;

			Assert.True(MainRun.Shows("Lockout and Tagout (Controlling hazardous energy)") && MainRun.Shows("2024"));
			// Its two groups lay out the titles, "Loading", the part number and the copyright apart, each overlapping only itself.
			Rect[] places = Array.ConvertAll(Array.FindAll(splash.GetComponentsInChildren<TextField.TextFieldBase>(), field => field.transform.parent.parent == splash.transform), field => field.rectTransform.GetWorldRect());
			// A rectangle always overlaps itself, so Single passes only when each one overlaps no
			// other. Any two texts laid out on top of each other fail here.
			Assert.All(places, place => Assert.Single(places, other => other.Overlaps(place)));
			// Unity's == reports a destroyed component as null, so this waits until the splash has
			// been removed.
			Assert.True(Host.RunUntil(() => splash == null));
			Assert.Equal(1f, progressWhenRemoved);
		}

		[Fact]
		public void ListsTheSoasBySegmentAndAClickLoadsOne()
		{
			_run.StartTheCourseBehindTheLicence();
			Assert.True(MainRun.Shows("Lockout and Tagout - DEMO-AA-E1-L01"));
			Assert.True(MainRun.Shows("Segment 1") && MainRun.Shows("Objective 1: Hazardous Energy"));
			Assert.True(MainRun.Shows("Segment 2") && MainRun.Shows("Skill 1: Applying Locks and Tags"));

			MainRun.Click("Skill 1: Applying Locks and Tags");
			Assert.True(Host.RunUntil(() => chrome.soaTitle == "Skill 1: Applying Locks and Tags" && MainRun.Shows("Your own lock")));
			// The click both loads the skill SOA and destroys the table of contents interface; the
			// segment headings disappear from the screen.
			Assert.True(toc.interfaceDestroyed);
			Assert.False(MainRun.Shows("Segment 1"));
		}

		[Fact]
		public void TutorialButtonStartsTheTutorialAndSelectTheFirstSoa()
		{
			_run.StartTheCourseBehindTheLicence();
			MainRun.Press(toc, "tutorial");
			Assert.True(Host.RunUntil(() => chrome.soaTitle == "Using the Course"));
			// Main's private _currentSoaNumber must hold the tutorial's reserved number, not the
			// number of a course SOA.
			Assert.Equal(Main.TUTORIAL_SOA_NUMBER, _run.Get<int>("_currentSoaNumber"));

			MainRun.Press(chrome, "back"); // from the tutorial's first page back to the table of contents
			// The table of contents is built again after back, so the wait needs a live,
			// undestroyed instance that shows Start before pressing select on it.
			Assert.True(Host.RunUntil(() => toc != null && !toc.interfaceDestroyed && MainRun.Shows("Start")));
			MainRun.Press(toc, "select");
			Assert.True(Host.RunUntil(() => chrome.soaTitle == "Objective 1: Hazardous Energy"));
		}

		[Fact]
		public void SoundButtonsTurnTheSoundOffAndOn()
		{
			_run.StartTheCourseBehindTheLicence();
			// The buttons are named for the current state. Pressing sound_on turns the sound off
			// and changes the label to "Sound off", and sound_off reverses both.
			MainRun.Press(toc, "sound_on");
			Assert.False(PlatformSettings.soundOn);
			Assert.True(MainRun.Shows("Sound off"));

			MainRun.Press(toc, "sound_off");
			Assert.True(PlatformSettings.soundOn);
			Assert.True(MainRun.Shows("Sound on"));
		}

		[Fact]
		public void SoaJumperListsTheSoasAndJumpsToTheOneChosen()
		{
			_run.StartTheCourseBehindTheLicence();
			MainRun.Press(toc, "soa_jumper");
			// The jumper opens as a Window. Its SOA titles are links, so the choice is made with
			// ClickLink rather than Click.
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<Window>() != null));

			_run.ClickLink("Skill 1: Applying Locks and Tags");
			Assert.True(Host.RunUntil(() => chrome.soaTitle == "Skill 1: Applying Locks and Tags"));
		}

		[Fact]
		public void ExitAsksThenRestartsTheScene()
		{
			_run.StartTheCourseBehindTheLicence();
			Main first = _run.main;
			// Set before exit so that the restarted scene is built as a new Main GameObject.
			Host.sceneBuilder = () => new GameObject("Main").AddComponent<Main>();
			MainRun.Press(toc, "exit");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Exit this course?")));
			// Cancel has to leave the first Main alive with its table of contents still showing.
			_run.main.GetComponentInChildren<OkCancelWindow>().DoSimulatedOnCancel();
			Host.RunFrames(30);
			Assert.True(first != null && MainRun.Shows("Segment 1"));

			MainRun.Press(toc, "exit");
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<Window>() != null));
			_run.main.GetComponentInChildren<OkCancelWindow>().DoSimulatedOnOk();
			// After OK, the first Main is destroyed and a new Main.Instance exists. With no
			// passcode the restarted course stops again at the licence error.
			Assert.True(Host.RunUntil(() => first == null && Main.Instance != null && MainRun.Shows("Licence error")));
		}
	}
}
