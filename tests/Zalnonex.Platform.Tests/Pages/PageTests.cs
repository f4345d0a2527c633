// Pages behind the licence check (MainRun: the check refuses, the chrome is loaded as Main loads it after the check);
// each test makes a Page as Main.CreatePageObject makes it and loads a page's XML: the title page, a normal content
// page, inline questions, multiple choice from its file, and the page's trap and navigation rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Tests.Pages
{
	/// <summary>
	/// xUnit makes a new instance for each test and disposes it afterwards. Dispose uses _run
	/// without a check, so every test must first call Boot or SamplePage.
	/// </summary>
	public class PageTests : IDisposable
	{
		/// <summary>
		/// Two answers, b correct, two tries, and no shuffling, so the answers keep their written
		/// order. The question element is left open so each test can add a remediation or just the
		/// closing tag.
		/// </summary>
		const string QUESTION = "<question><TB><text>Which valve isolates a line?</text></TB><answers maxTries=\"2\" randomized=\"false\">"
			+ "<answer ID=\"a\"><TB><text>Check valve</text></TB></answer><answer ID=\"b\" correct=\"true\"><TB><text>Gate valve</text></TB></answer></answers>";

		MainRun _run;

		public void Dispose() => _run.Dispose();

		// Main behind the licence: the main chrome only, or the sample course up to its table of contents.
		void Boot(bool sampleCourse = false)
		{
			_run = new MainRun(sampleCourse);
			_run.BootToTheRefusedLicence();
			if (sampleCourse)
			{
				_run.GoBehindTheLicence();
				// Main's stage must reach 20 before the sample course's table of contents is up.
				Assert.True(Host.RunUntil(() => _run.stage == 20, 30));
			}
			else
			{
				_run.LoadChrome();
			}
			// Completions left over from booting are cleared, so only the completions a test marks
			// itself count as earlier visits.
			Location.ClearCompletedLocations();
		}

		// As Main.CreatePageObject makes its page, then loaded as Main.Load loads one.
		Page LoadPage(string xml)
		{
			var document = new XmlDocument();
			document.LoadXml(xml);
			Page page = new GameObject().AddComponent<Page>();
			page.transform.SetParent(_run.main.transform, false);
			page.fullThemeXml = MainRun.theme;
			// The page's local theme is the content node of the template component, taken from the
			// full theme.
			page.localThemeXml = MainRun.theme.SelectSingleNode("template_component/content");
			page.showMediaPanelBackground = false;
			// Display begins as soon as the page is ready, with no transition held back.
			page.OnReadyToDisplay += target => target.BeginDisplay();
			page.transform.SetAsLastSibling(); // over the table of contents
			// A soa document loads its header, which is the title page. Any other root loads as
			// itself.
			page.Load(document.DocumentElement.LocalName == "soa" ? document.DocumentElement.SelectSingleNode("header") : document.DocumentElement, false, true);
			return page;
		}

		// The sample course's page, loaded by Main as its navigation loads it (behind the licence, the learner logged in to the LMS).
		Page SamplePage(int soa, int page)
		{
			_run = new MainRun();
			_run.StartTheCourseBehindTheLicence();
			// Main's Load is called by name with soa 1-based numbers and page, and the resulting
			// page is read from Main's _pageComponent field.
			_run.Call("Load", soa, page, false, false, false);
			return _run.Get<Page>("_pageComponent");
		}

		// Clicks the answer and closes the remediation window it opens.
		void Answer(string text)
		{
			MainRun.Click(text);
			// Every answer opens a RemediationWindow. Waiting for it to close after Return makes
			// the next click land on the page, not on the window.
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<RemediationWindow>() != null));
			Host.RunFrames(5);
			Host.Key(KeyCode.Return);
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<RemediationWindow>() == null));
		}

		[Fact]
		public void TitlePageListsThePageTitlesAndAClickOnOneAsksToNavigateThere()
		{
			Boot(true); // the title page plays the narrator's voice of the table of contents
			Page page = LoadPage("<soa><header><title>Valve Basics</title></header><page><title>Gate valves</title></page><page><title>Globe valves</title></page></soa>");
			NavigationTarget target = null;
			page.OnNavigate += t => target = t;
			Assert.True(Host.RunUntil(() => page.displayComplete));
			Assert.True(MainRun.Shows("Valve Basics") && MainRun.Shows("Gate valves") && MainRun.Shows("Globe valves"));

			MainRun.Click("Globe valves");
			// Gate valves is page 2 and Globe valves, listed second, is page 3.
			Assert.Equal(3, target.pageNumber); // page 1 is the title page
		}

		[Fact]
		public void NormalContentPageBecomesReadyThenDisplaysItsItemsOneAfterAnother()
		{
			Boot();
			Page page = LoadPage("<page><title>Gate valves</title><H2><text>Parts</text></H2><TB><text>A gate valve opens fully.</text></TB>"
				+ "<bulletedtextbox><bullet><text>Wedge</text></bullet><bullet><text>Stem</text></bullet></bulletedtextbox></page>");
			Assert.True(Host.RunUntil(() => page.visible));
			string[] texts = { "Parts", "A gate valve opens fully.", "Wedge", "Stem" };
			var appeared = new List<string>();
			var frames = new List<int>();
			// For up to 600 frames, or until display completes, the loop records the frame on
			// which each text first shows.
			for (int frame = 0; frame < 600 && !page.displayComplete; frame++)
			{
				foreach (string text in texts)
				{
					if (!appeared.Contains(text) && MainRun.Shows(text))
					{
						appeared.Add(text);
						frames.Add(frame);
					}
				}
				Host.Frame();
			}
			Assert.True(page.displayComplete);
			Assert.Equal(texts, appeared);
			// The order matches the XML, and the frames rise strictly, so each item appeared on a
			// later frame than the one before it, not all at once.
			Assert.True(frames[0] < frames[1] && frames[1] < frames[2] && frames[2] < frames[3]);
			Assert.True(page.trapReleased); // nothing to answer
		}

		[Fact]
		public void PageWhoseLayoutIsNoneOfTheKnownOnesStillDisplays()
		{
			Boot();
			Page page = LoadPage("<page layout=\"center\"><title>Gate valves</title><TB><text>A gate valve opens fully.</text></TB></page>");
			Assert.True(Host.RunUntil(() => page.displayComplete));
			Assert.True(MainRun.Shows("A gate valve opens fully."));
		}

		[Fact]
		public void BranchLinkUnderTheChromeOpensItsPopupAndVisitingEveryPartReleasesThePageTrap()
		{
			Boot();
			Page page = LoadPage("<page><title>Energy</title><TB><text>Open each branch.</text></TB><branch><title>Electrical</title>"
				+ "<content><TB><text>Open the switch.</text></TB></content><content><TB><text>Test the circuit.</text></TB></content></branch>"
				+ "<branch><title>Stored</title><content><TB><text>Bleed the lines.</text></TB></content></branch></page>");
			page.transform.SetAsFirstSibling(); // under the main chrome and its full-screen frame, as Main's page is
			// The visible full-screen frame covers the page, so the branch link click has to reach
			// the page through the chrome.
			_run.main.GetComponentInChildren<FrameMain>().visible = true;
			Assert.True(Host.RunUntil(() => page.displayComplete));

			// A part counts as seen only once its text shows and the popup's inner page has
			// released its trap.
			bool PartShown(string text) => Host.RunUntil(() => MainRun.Shows(text) && _run.main.GetComponentInChildren<PageBranchPopup>().GetComponentInChildren<Page>().trapReleased);
			MainRun.Click("Electrical");
			Assert.True(PartShown("Open the switch."));
			MainRun.Press(_run.main.GetComponentInChildren<PageBranchPopup>(), "close"); // part 2 not seen: the trap window
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<TrapWindow>() != null));
			// Dismissing the trap window leaves the popup open on part 1.
			_run.main.GetComponentInChildren<TrapWindow>().DoSimulatedOnReturn();
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<TrapWindow>() == null));
			MainRun.Press(_run.main.GetComponentInChildren<PageBranchPopup>(), "forward");
			Assert.True(PartShown("Test the circuit."));
			MainRun.Press(_run.main.GetComponentInChildren<PageBranchPopup>(), "close");
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<PageBranchPopup>() == null));
			// Both parts of Electrical have been seen, yet the page stays trapped while Stored is
			// unopened.
			Assert.False(page.trapReleased);

			MainRun.Click("Stored");
			Assert.True(PartShown("Bleed the lines."));
			Host.Key(KeyCode.Return);
			// After Return, every part of both branches has been seen, and the page's trap
			// releases.
			Assert.True(Host.RunUntil(() => page.trapReleased));
		}

		[Fact]
		public void HoveringABranchLinkHighlightsTheMediaControlOfItsBranch()
		{
			Page page = SamplePage(1, 2); // the sample course's page with branch links and controls
			Assert.True(Host.RunUntil(() => page.displayComplete));
			Assert.False(MainRun.Shows("Casing")); // the caption of branch 1's control

			PageContentObjects.BranchLink link = Array.Find(page.GetComponentsInChildren<PageContentObjects.BranchLink>(), item => item.branchNumber == 1);
			// The link is hovered at the centre of its text rectangle. Moving the mouse to the
			// origin takes it off the link again.
			Host.MoveMouse(link.rectText.center);
			Assert.True(Host.RunUntil(() => MainRun.Shows("Casing")));
			Host.MoveMouse(Vector2.zero);
			Assert.True(Host.RunUntil(() => !MainRun.Shows("Casing")));
		}

		[Fact]
		public void ZoompopLinkHoveredZoomsInThenShowsItsBranchInABubbleThatGoesAsItZoomsOut()
		{
			Page page = SamplePage(1, 7); // the sample course's zoompop page
			Assert.True(Host.RunUntil(() => page.displayComplete));

			Host.MoveMouse(Array.Find(page.GetComponentsInChildren<PageContentObjects.BranchLink>(), link => link.branchNumber == 1).rectText.center);
			// The bubble is the zonepop popup, and it must exist and show branch 1's text
			// together.
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<PageBranchZonepopPopup>() != null && MainRun.Shows("The casing is cast iron.")));
			Host.MoveMouse(Vector2.zero);
			Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<PageBranchZonepopPopup>() == null));
		}

		// A picflip page: the valve's picture, and one picture for each of its branches, Shut and Flowing.
		string PicflipXml()
		{
			// An 8×8 PNG is written into the course's graphics folder so the media file exists to
			// load. The page and both branches reuse the same media element.
			Directory.CreateDirectory(_run.course + "graphics");
			File.WriteAllBytes(_run.course + "graphics/valve.png", new Texture2D(8, 8).EncodeToPNG());
			string media = "<media width=\"240\" height=\"160\"><file>valve.png</file></media>";
			return "<page interaction_type=\"picflip\" list_type=\"post_list\"><title>Valve</title><TB><text>Select each state.</text></TB>" + media
				+ "<branch><title>Shut</title>" + media + "</branch><branch><title>Flowing</title>" + media + "</branch></page>";
		}

		void HoverBranch(Page page, int branchNumber) => Host.MoveMouse(Array.Find(page.GetComponentsInChildren<PageContentObjects.BranchLink>(), link => link.branchNumber == branchNumber).rectText.center);

		[Fact]
		public void PicflipLinkHoveredShowsItsBranchPictureAndChoosingEachReleasesThePageTrap()
		{
			Boot();
			Page page = LoadPage(PicflipXml());
			Assert.True(Host.RunUntil(() => page.displayComplete));
			// A branch picture counts as flipped when a visible LoadedMedia's parent has that
			// branch's title. The page's own picture has the title Valve, so it never counts.
			bool Flipped(string title) => Array.Exists(page.GetComponentsInChildren<PageContentObjects.LoadedMedia>(), image => image.visible && image.xml.ParentNode.SelectSingleNode("title")?.InnerText == title);
			Assert.False(Flipped("Shut"));

			HoverBranch(page, 1);
			Assert.True(Host.RunUntil(() => Flipped("Shut")));
			MainRun.Click("Shut");
			// Clicking Shut alone does not release the trap; Flowing must be chosen as well.
			Assert.False(page.trapReleased);
			MainRun.Click("Flowing");
			Assert.True(Host.RunUntil(() => page.trapReleased));
		}

		[Fact]
		public void PicflipBranchCompletedOnAnEarlierVisitCountsAsSeenAndTheMediaWaitsOnlyForTheOthers()
		{
			Boot();
			string xml = PicflipXml();
			var earlierVisit = new XmlDocument();
			earlierVisit.LoadXml(xml);
			// Branch 1 is marked completed on a separately parsed copy of the same XML. The page
			// then loads its own copy and must still find the mark.
			Location.MarkAsCompleted(earlierVisit.SelectSingleNode("page/branch[1]"));
			Page page = LoadPage(xml);
			Assert.True(Host.RunUntil(() => page.GetComponentInChildren<PageContentObjects.LoadedMediaDriverPicflip>() != null));
			bool mediaReleased = false;
			// The handler is added as soon as the driver exists, before display completes, so no
			// release is missed.
			page.GetComponentInChildren<PageContentObjects.LoadedMediaDriverPicflip>().OnTrapReleased += target => mediaReleased = true;
			Assert.True(Host.RunUntil(() => page.displayComplete));

			HoverBranch(page, 1);
			// Thirty frames on branch 1 release nothing, because that branch was already counted
			// and the media still waits for branch 2.
			Host.RunFrames(30);
			Assert.False(mediaReleased);
			HoverBranch(page, 2);
			Assert.True(Host.RunUntil(() => mediaReleased));
		}

		[Fact]
		public void InlineQuestionAnsweredWrongThenRightReleasesThePageTrap()
		{
			Boot();
			Page page = LoadPage("<page><title>Check</title><TB><text>Answer the question.</text></TB><questions randomized=\"false\">" + QUESTION + "</question></questions></page>");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Gate valve")));
			Assert.False(page.trapReleased);
			// With a question in it, the page's display stays incomplete until the question is
			// answered.
			Assert.False(page.displayComplete); // the page waits for the answer

			Answer("Check valve");
			// The wrong first answer uses one of the two tries, and the trap holds.
			Assert.False(page.trapReleased);
			Answer("Gate valve");
			Assert.True(Host.RunUntil(() => page.trapReleased));
		}

		[Fact]
		public void MultipleChoiceFromItsFileEndsWithTheQuestionsRemediation()
		{
			Boot();
			// The question file goes into the course's xmls folder, and the page names it in its
			// media parameters value.
			File.WriteAllText(_run.course + "xmls/mc1.xml", "<multiple_choice><questions randomized=\"false\">" + QUESTION
				+ "<remediation><TB><text>Gate valves isolate lines.</text></TB></remediation></question></questions></multiple_choice>");
			Page page = LoadPage("<page interaction_type=\"multiple_choice\"><title>MC</title><media><parameters><value>mc1.xml</value></parameters></media></page>");
			Assert.True(Host.RunUntil(() => page.displayComplete && MainRun.Shows("Which valve isolates a line?")));

			Answer("Check valve");
			Assert.False(page.trapReleased);
			Answer("Gate valve");
			// The right answer shows the question's remediation and releases the page's trap.
			Assert.True(Host.RunUntil(() => MainRun.Shows("Gate valves isolate lines.") && page.trapReleased));
		}

		[Fact]
		public void TrappedPageShowsItsInstructionsWhichTheIconHidesAndAsksBeforeLeaving()
		{
			Page page = SamplePage(1, 4); // the sample course's inline question
			Assert.True(Host.RunUntil(() => MainRun.Shows("Choose an answer.")));

			InteractionTrapping.InteractionIcon icon = page.GetComponentInChildren<InteractionTrapping.InteractionIcon>();
			// The chrome's forward button is found by its xml element name, and its world
			// rectangle is used for the overlap check.
			Rect forward = Array.Find(_run.Get<FrameMain>("_frameMainComponent").GetComponentsInChildren<Platform.UserInterface.Buttons.ButtonBase>(), button => button.xml.LocalName == "forward").GetComponentInChildren<RectTransform>().GetWorldRect();
			Host.RunFrames(60); // the icon comes in
			Assert.False(((RectTransform)icon.transform.Find("Icon and Message Container")).GetWorldRect().Overlaps(forward)); // above the chrome's buttons
			// Clicking the icon's Icon child hides the instructions.
			Host.Click(Array.Find(icon.GetComponentsInChildren<RectTransform>(), item => item.name == "Icon").gameObject);
			Assert.True(Host.RunUntil(() => !MainRun.Shows("Choose an answer.")));

			bool Instructed() => page.GetComponentInChildren<InteractionTrapping.InteractionInstruction>() != null;
			// Forward on a trapped page opens the TrapWindow and hides the instructions. The
			// simulated Return closes the window again.
			void ForwardAndReturn()
			{
				MainRun.Press(_run.Get<FrameMain>("_frameMainComponent"), "forward");
				Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<TrapWindow>() != null && !Instructed())); // the press hides the instructions
				_run.main.GetComponentInChildren<TrapWindow>().DoSimulatedOnReturn();
				Assert.True(Host.RunUntil(() => _run.main.GetComponentInChildren<TrapWindow>() == null));
			}
			ForwardAndReturn();
			Assert.True(MainRun.Shows("Which device keeps a switch from being turned on?")); // still on the page

			_run.Call("Load", 1, 2, false, false, false); // branch links and media controls, displayed in full: its instructions show again after Return
			page = _run.Get<Page>("_pageComponent");
			Assert.True(Host.RunUntil(() => page.displayComplete && Instructed()));
			ForwardAndReturn();
			// On this page the instructions come back once the trap window is gone.
			Assert.True(Host.RunUntil(Instructed));
		}

		[Fact]
		public void PageWithoutTrapIsReleasedAtOnceAndLeavesNavigationToItsOwner()
		{
			Boot();
			Page page = LoadPage("<page interaction_trap=\"false\"><title>Check</title><questions randomized=\"false\">" + QUESTION + "</question></questions></page>");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Gate valve")));
			// With interaction_trap set to false, the page is released even though the question is
			// unanswered.
			Assert.True(page.trapReleased); // unanswered
			// Both navigation calls return false, so the page does not navigate itself and leaves
			// that to its owner.
			Assert.False(page.NavigateForward());
			Assert.False(page.NavigateBack());
		}
	}
}
