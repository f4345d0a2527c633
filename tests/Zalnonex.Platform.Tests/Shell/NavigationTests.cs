// The main chrome and page navigation behind the licence check (MainRun.StartTheCourseBehindTheLicence, the learner
// logged in to the LMS replacement): titles, page counter and buttons; next and back across the SOAs, the page and menu
// jumpers, the bookmark and the resume at a jump location; the end splash after the last page.
using System;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.SplashScreens;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.Tests.Shell
{
	public class NavigationTests : IDisposable
	{
		readonly MainRun _run = ShellCourse.Make();

		public void Dispose() => _run.Dispose();

		FrameMain chrome => _run.Get<FrameMain>("_frameMainComponent");

		/// <summary>
		/// Starts the course with the learner logged in and clicks a table-of-contents entry. It
		/// then waits until the chrome's SOA title starts with that entry, e.g. "Skill 1" for
		/// "Skill 1: Applying Locks and Tags".
		/// </summary>
		void StartSoa(string entry)
		{
			_run.StartTheCourseBehindTheLicence();
			MainRun.Click(entry);
			Assert.True(Host.RunUntil(() => chrome.soaTitle.StartsWith(entry)));
		}

		// Once the page shown is finished (its trap released), presses the chrome's button.
		void Press(string button, string shownAfter)
		{
			Assert.True(Host.RunUntil(() => _run.Get<Page>("_pageComponent").trapReleased));
			MainRun.Press(chrome, button);
			// On failure, the message includes the whole screen description.
			Assert.True(Host.RunUntil(() => MainRun.Shows(shownAfter)), shownAfter + " not shown\n" + Host.DescribeScreen());
		}

		[Fact]
		public void ChromeShowsTitlesAndPageCounterAndInteractionButtonsOnRequest()
		{
			StartSoa("Objective 1");
			// The module title is the unit title followed by the unit code. The first SOA has two
			// pages.
			Assert.Equal("Lockout and Tagout - DEMO-AA-E1-L01", chrome.moduleTitle);
			Assert.True(MainRun.Shows("Page 1 of 2"));

			Press("forward", "Page 2 of 2");
			Assert.True(Host.RunUntil(() => chrome.currentPageTitle == "Sources of energy"));
			// The theme places the titles and the page counter apart, above the page (a text field fills its parent otherwise).
			Rect[] places = Array.ConvertAll(Array.FindAll(chrome.GetComponentsInChildren<TextField.TextFieldBase>(), field => field.transform.parent == chrome.transform), field => field.rectTransform.GetWorldRect());
			// Each pair of text fields is compared once, since j starts past i.
			for (int i = 0; i < places.Length; i++)
				for (int j = i + 1; j < places.Length; j++)
					Assert.False(places[i].Overlaps(places[j]), places[i] + " overlaps " + places[j]);
			// The page sends an interaction-button message up to Main, which shows and then hides
			// the Check answers button.
			_run.Get<Page>("_pageComponent").SendMessageUpwards(Main.MESSAGE_TARGET_INTERACTION_BUTTON, new InteractionButtonMessage(InteractionButtonMessage.Types.CheckAnswers, InteractionButtonMessage.Actions.Show, null));
			Assert.True(Host.RunUntil(() => MainRun.Shows("Check answers")));
			_run.Get<Page>("_pageComponent").SendMessageUpwards(Main.MESSAGE_TARGET_INTERACTION_BUTTON, new InteractionButtonMessage(InteractionButtonMessage.Types.CheckAnswers, InteractionButtonMessage.Actions.Hide, null));
			Assert.True(Host.RunUntil(() => !MainRun.Shows("Check answers")));
		}

		[Fact]
		public void NextAndBackCrossTheSoasAndBackFromTheFirstPageReturnsToTheTableOfContents()
		{
			StartSoa("Objective 1");
			// Forward from SOA 1's page 2 crosses to page 1 of the next SOA.
			Press("forward", "Machines store energy.");
			Press("forward", "Skill 1: Applying Locks and Tags");
			Assert.True(MainRun.Shows("Page 1 of 2"));
			// Back from the first page of the next SOA returns to page 2, the last page of SOA 1.
			Press("back", "Machines store energy."); // the last page of the SOA before
			Assert.Equal(2, _run.Get<int>("_currentPageNumber"));

			// Back from the first page of the first SOA leaves the pages for the table of
			// contents. Its interface has not been destroyed.
			Press("back", "Hazardous Energy");
			Press("back", "Segment 1");
			Assert.False(_run.main.GetComponentInChildren<TableOfContents>().interfaceDestroyed);
		}

		[Fact]
		public void ReloadShowsThePageAgainAndSoundTurnsOffAndOn()
		{
			StartSoa("Objective 1");
			Press("forward", "Machines store energy.");
			MainRun.Press(chrome, "reload");
			// Checked with no frame in between, so the reload clears the page at once and reloads
			// it over the following frames.
			Assert.False(MainRun.Shows("Machines store energy.")); // cleared, then loaded again
			Assert.True(Host.RunUntil(() => MainRun.Shows("Machines store energy.")));

			// Each button is named for the current state: pressing sound_on turns sound off, and
			// sound_off turns it back on.
			MainRun.Press(chrome, "sound_on");
			Assert.False(PlatformSettings.soundOn);
			MainRun.Press(chrome, "sound_off");
			Assert.True(PlatformSettings.soundOn);
		}

		[Fact]
		public void PageCounterOpensThePageJumperAndTheMenuJumpsAcrossSoas()
		{
			StartSoa("Objective 1");
			// Clicking the page counter opens a list of the SOA's pages, and clicking an entry
			// jumps to that page.
			MainRun.Click("Page 1 of 2");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Page 2: Sources of energy")));
			_run.ClickLink("Page 2: Sources of energy");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Machines store energy.") && MainRun.Shows("Page 2 of 2")));

			// The menu lists pages across SOAs. Jumping to page 2 of the Skill 1 SOA changes the
			// chrome's SOA title.
			MainRun.Press(chrome, "menu");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Magnifier") && MainRun.Shows("Page 2: Your own lock")));
			_run.ClickLink("Page 2: Your own lock");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Each worker puts a personal lock")));
			Assert.Equal("Skill 1: Applying Locks and Tags", chrome.soaTitle);
		}

		[Fact]
		public void EachPageIsBookmarkedHereAndInTheLms()
		{
			// The bookmark is cleared first, so the one loaded below comes only from this run.
			BookmarkUtilities.ClearBookmark();
			StartSoa("Skill 1");
			Press("forward", "Each worker puts a personal lock");

			BookmarkUtilities.Bookmark bookmark = BookmarkUtilities.LoadBookmark();
			// Unit demo, version aa, edition 1 and LAP 1, with SOA 2 and page 2, the page just
			// reached.
			Assert.Equal(new[] { "demo", "aa", "1", "1", "2", "2" }, new[] { bookmark.selectedUnitName, bookmark.selectedLetterVersion,
				bookmark.selectedEditionNumber, bookmark.selectedLapNumber, bookmark.jumpSoaNumber, bookmark.jumpPageNumber });
			Assert.True(bookmark.isValidForNonMobile);
			Platform.Mobile.Lms.ZalnonexLmsResponse launch = null; // the LMS hands the bookmark back with the content's launch data
			// The launch data returned by the LMS replacement carries the same SOA and page as the
			// local bookmark.
			_run.main.zalnonexLms.GetFlashPlatformCode("101", "1001", response => launch = response, error => { });
			Assert.True(Host.RunUntil(() => launch != null));
			Assert.Equal(("2", "2"), (launch.soa, launch.page));
		}

		[Theory]
		[InlineData(true, "Each worker puts a personal lock")]
		[InlineData(false, "Segment 1")]
		public void JumpLocationAsksToContinueThereOrStaysOnTheTableOfContents(bool ok, string shown)
		{
			// The soa and page parameters make a jump location, so the start asks whether to
			// continue there.
			_run.StartTheCourseBehindTheLicence(MainRun.DEMO + "&soa=2&page=2");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Continue where you left off?") && _run.main.GetComponentInChildren<Window>() != null));
			OkCancelWindow window = _run.main.GetComponentInChildren<OkCancelWindow>();
			// OK goes to SOA 2, page 2. Cancel stays on the table of contents.
			if (ok) window.DoSimulatedOnOk(); else window.DoSimulatedOnCancel();
			Assert.True(Host.RunUntil(() => MainRun.Shows(shown)));
		}

		[Fact]
		public void AfterTheLastPageTheEndSplashShowsItsMessageThenTheTableOfContentsReturns()
		{
			// The Skill 1 SOA is the last one, and its page 2 is its last page.
			StartSoa("Skill 1");
			Press("forward", "Each worker puts a personal lock");
			Assert.True(Host.RunUntil(() => _run.Get<Page>("_pageComponent").trapReleased));
			MainRun.Press(chrome, "forward"); // the click's own mouse-up does not dismiss the splash it opens
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<SplashScreenEnd>() != null && MainRun.Shows("2024")));
			// The expected message is read from the theme's end_message display_text, not written
			// out in the test.
			string message = MainRun.theme.SelectSingleNode("template_component/splash_screen_end/end_message/display_text").InnerText;
			Assert.True(MainRun.Shows(message));

			// The splash is still up after 60 frames, so it does not close by itself in that time.
			// Clicking its message closes it.
			Host.RunFrames(60);
			Assert.True(MainRun.Shows(message));
			MainRun.Click(message);
			// Afterwards either the table of contents or the quiz prompt shows; either one passes.
			Assert.True(Host.RunUntil(() => MainRun.Shows("Segment 1") || MainRun.Shows("Take the quiz")), Host.DescribeScreen());
		}
	}
}
