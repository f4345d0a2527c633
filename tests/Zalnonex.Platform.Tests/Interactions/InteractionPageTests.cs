// Interaction pages behind the licence check (set up as Pages/PageTests does: Main runs to the refused check, the chrome is
// loaded as Main loads it after the check, and a Page made as Main makes it loads the page's XML): drag and drop, step
// sequence, steps page navigation, find and fix.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Tests.Interactions
{
	/// <summary>
	/// The constructor boots Main through MainRun to the refused licence and loads the chrome.
	/// xUnit calls Dispose after each test, which passes teardown to that MainRun.
	/// </summary>
	public class InteractionPageTests : IDisposable
	{
		readonly MainRun _run = new MainRun(false);
		readonly Main _main;
		readonly XmlNode _theme;

		public InteractionPageTests()
		{
			_run.BootToTheRefusedLicence();
			_run.LoadChrome();
			_main = _run.main;
			_main.GetComponentInChildren<FrameMain>().visible = true; // its interaction buttons

			_theme = MainRun.theme;
			Location.ClearCompletedLocations();
		}

		public void Dispose() => _run.Dispose();

		// As Main.CreatePageObject makes its page; displayed once laid out.
		Page LoadPage(string xml)
		{
			// The root element is passed on, so its name (page, self_review, sr2) and its
			// attributes set which interaction the page builds.
			var document = new XmlDocument();
			document.LoadXml(xml);
			GameObject gameObject = new GameObject();
			gameObject.transform.SetParent(_main.transform, false);
			gameObject.transform.SetAsFirstSibling(); // under the main chrome, as Main's page is
			Page page = gameObject.AddComponent<Page>();
			page.fullThemeXml = _theme;
			page.localThemeXml = _theme.SelectSingleNode("template_component/content");
			page.showMediaPanelBackground = false;
			// The page starts displaying as soon as it reports ready, with nothing else in
			// between.
			page.OnReadyToDisplay += target => target.BeginDisplay();
			page.Load(document.DocumentElement, false, true);
			// The splash check runs inside the wait condition, so it is polled every frame until
			// the page finishes displaying; the assertion fails if that never happens within
			// RunUntil's limit.
			Assert.True(Host.RunUntil(() =>
			{
				if (page.selfReviewSplashScreenVisible && Shows("Click to begin."))
				{
					page.RemoveSelfReviewSplashScreen(); // as the forward button does, once the splash shows its message
				}
				return page.displayComplete;
			}));
			return page;
		}

		/// <summary>
		/// A plain substring test on the screen description. Other tests rely on its form, where
		/// newlines appear as backslash-n and a text follows its rounded height and ")".
		/// </summary>
		static bool Shows(string text) => Host.DescribeScreen().Contains(text);

		/// <summary>
		/// The world-space centre of the item's rect, used as the start and end point of drags.
		/// </summary>
		static Vector2 Centre(Component item) => ((RectTransform)item.transform).GetWorldRect().center;
		/// <summary>
		/// A step counts as checked when either its check or its cross child object is active.
		/// </summary>
		static bool Marked(StepSequenceItem item) => item.transform.Find("Check Mark").gameObject.activeSelf || item.transform.Find("X Mark").gameObject.activeSelf;

		//------------------------- Drag and drop

		const string DND = "<page interaction_type=\"dnd\"><title>Parts</title><TB><text>Drag each part to its place.</text></TB>"
			+ "<dnd checkAnswersWhenDropped=\"true\" useRemediationDialog=\"false\" draggersLayout=\"horizontal\" dropTargetsLayout=\"horizontal\">"
			+ "<dropTargets textSafeAreaX=\"100\" textSafeAreaY=\"80\" textSafeAreaWidth=\"600\" textSafeAreaHeight=\"100\">"
			+ "<dropTarget id=\"1\" width=\"100\" height=\"40\"><caption><text>Suction</text></caption></dropTarget>"
			+ "<dropTarget id=\"2\" width=\"100\" height=\"40\"><caption><text>Discharge</text></caption></dropTarget></dropTargets>"
			+ "<draggers textSafeAreaX=\"100\" textSafeAreaY=\"400\" textSafeAreaWidth=\"600\" textSafeAreaHeight=\"100\">"
			+ "<dragger><caption><text>Strainer</text></caption><dropLocations><dropLocation dropTargetId=\"1\" correct=\"true\"/></dropLocations></dragger>"
			+ "<dragger><caption><text>Check valve</text></caption><dropLocations><dropLocation dropTargetId=\"2\" correct=\"true\"/></dropLocations></dragger>"
			+ "</draggers></dnd></page>";

		[Fact]
		public void DraggerDroppedOnItsTargetIsMarkedCorrectAndOnAnotherIncorrectUntilAllArePlaced()
		{
			Page page = LoadPage(DND);
			// Draggers are keyed by caption and targets by id, so the drops below read as the
			// names in the XML.
			var draggers = new Dictionary<string, DragAndDropItemDragger>();
			foreach (DragAndDropItemDragger dragger in page.GetComponentsInChildren<DragAndDropItemDragger>())
			{
				draggers[dragger.xml.GetString("caption/text")] = dragger;
			}
			var targets = new List<DragAndDropItemDropTarget>(page.GetComponentsInChildren<DragAndDropItemDropTarget>());
			DragAndDropItemDropTarget suction = targets.Find(t => t.id == 1), discharge = targets.Find(t => t.id == 2);

			// Each drop drags between centres, then runs 60 frames so the glide into place and the
			// answer check finish before the asserts.
			void Drop(string dragger, DragAndDropItemDropTarget target)
			{
				Host.Drag(Centre(draggers[dragger]), Centre(target), 10);
				Host.RunFrames(60);
			}

			// A wrong target first: with checkAnswersWhenDropped set, the strainer is marked
			// incorrect at once, yet it stays where dropped and the trap holds.
			Drop("Strainer", discharge);
			Assert.Same(discharge, draggers["Strainer"].currentDropTarget);
			Assert.True(draggers["Strainer"].marked && !draggers["Strainer"].isInCorrectDropTarget);
			Assert.True(Vector2.Distance(Centre(draggers["Strainer"]), Centre(discharge)) < 1f); // it glided into place
			Assert.False(page.trapReleased);

			// Moving it to its own target empties the first (numberOfDraggers back to 0) and turns
			// its mark to correct.
			Drop("Strainer", suction);
			Assert.Same(suction, draggers["Strainer"].currentDropTarget);
			Assert.Equal(0, discharge.numberOfDraggers);
			Assert.True(draggers["Strainer"].marked && draggers["Strainer"].isInCorrectDropTarget);
			Assert.False(page.trapReleased);

			Drop("Check valve", suction); // full: it goes back where it came from
			Assert.Null(draggers["Check valve"].currentDropTarget);
			Drop("Check valve", discharge);
			Assert.True(draggers["Check valve"].isInCorrectDropTarget);
			// The trap is released only once both draggers sit in their correct targets.
			Assert.True(page.trapReleased);
		}

		//------------------------- Combo box and calculation

		void Picture()
		{
			// Writes a blank 320×240 PNG as graphics/pump.png under the course, so pages naming
			// pump.png have a file to load.
			Directory.CreateDirectory(_run.course + "graphics");
			File.WriteAllBytes(_run.course + "graphics/pump.png", new Texture2D(320, 240).EncodeToPNG());
		}

		[Fact]
		public void ComboAnswerTypedIntoThePictureAndOneChosenFromTheListAreCheckedAndCompleteThePage()
		{
			Picture();
			// Two fields over the picture: d1 is a combo box offering the list items, and d2 is a
			// free-text input; two tries are allowed.
			Page page = LoadPage("<page interaction_type=\"combo\"><title>Parts</title><media width=\"320\" height=\"240\"><file>pump.png</file></media>"
				+ "<combo numberOfTries=\"2\"><dropdowns><dropdown type=\"combo\" x=\"180\" y=\"30\" width=\"120\" height=\"24\"><name>d1</name><correctValue>Casing</correctValue></dropdown>"
				+ "<dropdown type=\"input\" x=\"60\" y=\"200\" width=\"120\" height=\"24\"><name>d2</name><correctValue>Base</correctValue></dropdown></dropdowns>"
				+ "<list><item>Casing</item><item>Motor</item></list></combo></page>");
			Host.Click(page.GetComponentInChildren<InputBox>().gameObject); // inside the picture: the box, not the picture, takes the typing
			Host.RunFrames(2);
			Host.Type("Base");
			// Choosing from the combo box's list afterwards must leave the typed text in the input
			// box.
			Host.Click(page.GetComponentInChildren<ComboBox>().gameObject);
			Host.RunFrames(5);
			MainRun.Click("Casing");
			Assert.Equal("Base", page.GetComponentInChildren<InputBox>().text);

			// Checking answers opens the remediation window; Return is pressed once it has had a
			// few frames, after which the trap must be released.
			MainRun.Click("Check answers");
			Assert.True(Host.RunUntil(() => _main.GetComponentInChildren<RemediationWindow>() != null));
			Host.RunFrames(5);
			Host.Key(KeyCode.Return);
			Assert.True(Host.RunUntil(() => page.trapReleased));
		}

		[Fact]
		public void CalculationLoadedAfterAnotherPageShowsOnlyItsOwnItems()
		{
			Picture();
			Page page = LoadPage("<page><title>Intro</title><TB><text>Pistons turn pressure into force.</text></TB></page>");
			var document = new XmlDocument();
			document.LoadXml("<page interaction_type=\"calculation\"><title>Force</title><TB><text>Compute the force.</text></TB><media mediaID=\"1\" width=\"320\" height=\"240\"><file>pump.png</file></media><calculation decimalPlaces=\"1\" maxTries=\"2\">"
				+ "<formulaDisplay><steps><step><command>showGivens(1)</command></step><step><command>showFormula(1)</command></step><step><command>showSubstitution(1)</command></step></steps><formulas><formula ID=\"1\"><rpnEquation>F p A * =</rpnEquation>"
				+ "<variable ID=\"1\"><name>F</name><value></value><unit>N</unit></variable><variable ID=\"2\"><name>p</name><value>200</value><unit>Pa</unit></variable>"
				+ "<variable ID=\"3\"><name>A</name><value>0.5</value><unit>m²</unit></variable></formula></formulas></formulaDisplay></calculation></page>");
			// The same Page object loads a second page, and only the calculation's text may show,
			// none from the intro it replaced.
			page.Load(document.DocumentElement, false, true);
			Assert.True(Host.RunUntil(() => page.displayComplete && Shows("Compute the force.")));
			Assert.False(Shows("Pistons turn pressure into force."));
		}

		//------------------------- Classification

		[Fact]
		public void ClassificationItemsDroppedOnTheirBinsEmptyThePoolAndCompleteThePage()
		{
			Picture();
			var errors = new List<string>();
			// Every message that isn't a plain log, warnings included, is collected and must be
			// absent at the end.
			Application.logMessageReceived += (message, stack, type) => { if (type != LogType.Log) errors.Add(message); };
			Page page = LoadPage("<page interaction_type=\"classification\"><title>Sort</title><TB><text>Sort the parts.</text></TB>"
				+ "<branch><title>Rotating</title><TB><text>Parts that turn</text></TB><content><TB><text>Impeller</text></TB><TB><text>Right.</text></TB><TB><text>It turns.</text></TB>"
				+ "<media width=\"320\" height=\"240\"><file>pump.png</file></media></content></branch>"
				+ "<branch><title>Fixed</title><TB><text>Parts that stay</text></TB><content><TB><text>Casing</text></TB><TB><text>Right.</text></TB><TB><text>It stays.</text></TB></content></branch></page>");

			// Casing belongs to Fixed, so dropping it on Rotating is wrong; it returns, and both
			// items remain in the pool.
			Drop(page, "Casing", "Rotating");
			Assert.Equal(2, page.GetComponentsInChildren<ClassificationItem>().Length); // back in the pool
			Assert.True(Shows(") Incorrect\\n\\nIt stays.")); // the theme's heading, then the item's remediation
			Drop(page, "Impeller", "Rotating"); // the item with a picture
			Assert.True(Shows(") Correct\\n\\nRight."));
			Assert.False(page.trapReleased);
			TextField.TextFieldBase tab = Array.Find(page.GetComponentsInChildren<TextField.TextFieldBase>(), field => field.text == "Rotating");
			Assert.True(Shows(Mathf.RoundToInt(tab.rectTransform.GetWorldRect().height) + ") Rotating")); // the opened bin's tab is not cut off
			// Placing the last item in its bin empties the pool, which releases the trap.
			Drop(page, "Casing", "Fixed");
			Assert.True(Host.RunUntil(() => page.trapReleased));
			Assert.Empty(errors);
		}

		/// <summary>
		/// Finds the item by its text block and the bin by its title, drags between their centres,
		/// then lets 60 frames run.
		/// </summary>
		static void Drop(Page page, string item, string bin)
		{
			Host.Drag(Centre(Array.Find(page.GetComponentsInChildren<ClassificationItem>(), i => i.xml.GetString("TB/text") == item)),
				Centre(Array.Find(page.GetComponentsInChildren<ClassificationBin>(), b => b.xml.GetString("title") == bin)), 10);
			Host.RunFrames(60);
		}

		[Fact]
		public void ClassificationTypeTwoTakesOnlyTheItemOnShowAndShowsTheNextAfterEachRightDrop()
		{
			Page page = LoadPage("<page interaction_type=\"classification_type_2\"><title>Sort</title>"
				+ "<branch><title>Locks</title><content><TB><text>Padlock</text></TB><TB><text>Right.</text></TB><TB><text>It holds.</text></TB></content></branch>"
				+ "<branch><title>Warnings</title><content><TB><text>Danger tag</text></TB><TB><text>Right.</text></TB><TB><text>It warns.</text></TB></content></branch></page>");
			ClassificationItem Shown() => Array.Find(page.GetComponentsInChildren<ClassificationItem>(), item => item.visible); // the others lie hidden under it
			string BinOf(ClassificationItem item) => item.xml.ParentNode.SelectSingleNode("title").InnerText;

			// The shown item is dropped on the bin it doesn't belong to, whichever item the page
			// put on top, so the test needn't know their order.
			Drop(page, Shown().xml.GetString("TB/text"), BinOf(Shown()) == "Locks" ? "Warnings" : "Locks");
			Assert.Equal(2, page.GetComponentsInChildren<ClassificationItem>().Length); // back in the pool
			// Each right drop removes one item, so the count goes 1 then 0, and the trap holds
			// until the last drop.
			for (int left = 1; left >= 0; left--)
			{
				Assert.False(page.trapReleased);
				Drop(page, Shown().xml.GetString("TB/text"), BinOf(Shown()));
				Assert.Equal(left, page.GetComponentsInChildren<ClassificationItem>().Length);
			}
			Assert.True(Host.RunUntil(() => page.trapReleased));
		}

		//------------------------- Self review

		[Fact]
		public void SelfReviewAnswerDraggedIntoItsBlankIsCountedWhenChecked()
		{
			// Two questions with blanks [1] and [2], and three answers, one of which (50) fits
			// neither.
			Page page = LoadPage("<self_review><header><title>Words</title></header><question>Water boils at [1] degrees.</question>"
				+ "<question>Ice melts at [2] degrees.</question><answer>100</answer><answer>0</answer><answer>50</answer></self_review>");
			TextField.TextFieldBase Field(string text) => Array.Find(page.GetComponentsInChildren<TextField.TextFieldBase>(), field => field.text.Contains(text));
			// Dragging the answer onto the question text fills its blank, so the sentence then
			// reads with 100 in place.
			Host.Drag(Centre(Field("100")), Centre(Field("Water boils")), 10);
			Host.RunFrames(30);
			Assert.True(Shows("Water boils at 100 degrees."));

			MainRun.Click("Check answers");
			Assert.True(Host.RunUntil(() => _main.GetComponentInChildren<RemediationWindow>() != null));
			Assert.True(Shows("1 of 2")); // one of two right
			// One right of two leaves the page trapped.
			Assert.False(page.trapReleased);
		}

		[Fact]
		public void SelfReviewTwoCountsTheAnswersAndItsQuestionIndicatorsTakeTheUserBackToEachQuestion()
		{
			// Randomising is off for questions and answers, so the order is as written: the first
			// answer is right in question 1 and the second in question 2.
			Page page = LoadPage("<sr2><header><title>Words</title></header><questions randomized=\"false\">"
				+ "<question><TB><text>Who removes a lock?</text></TB><answers randomized=\"false\"><answer ID=\"a\" correct=\"true\"><TB><text>The worker</text></TB></answer><answer ID=\"b\"><TB><text>A supervisor</text></TB></answer></answers></question>"
				+ "<question><TB><text>What comes next?</text></TB><answers randomized=\"false\"><answer ID=\"a\"><TB><text>The job</text></TB></answer><answer ID=\"b\" correct=\"true\"><TB><text>Locks and tags</text></TB></answer></answers></question>"
				+ "</questions></sr2>");
			Assert.True(Host.RunUntil(() => Shows("The worker")));
			// Choosing an answer moves on to the next question without a check button.
			MainRun.Click("The worker");
			Assert.True(Host.RunUntil(() => Shows("What comes next?")));
			// A wrong answer to the last question brings up the count, one of two.
			MainRun.Click("The job");
			Assert.True(Host.RunUntil(() => _main.GetComponentInChildren<RemediationWindow>() != null));
			Assert.True(Shows("1 of 2"));
			Host.RunFrames(5);
			Host.Key(KeyCode.Return);
			// After Return the trap is released despite the wrong answer, and the first question
			// shows again.
			Assert.True(Host.RunUntil(() => page.trapReleased && Shows("Who removes a lock?")));

			var exceptions = new List<string>();
			// The exception listener is added only now, so only errors from going back to question
			// 2 through its indicator count.
			Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + stack); };
			MainRun.Click("Question 2");
			Assert.True(Host.RunUntil(() => Shows("What comes next?")));
			Host.RunFrames(30); // the panels rebuilt, then all items displayed again
			Assert.Empty(exceptions);
		}

		//------------------------- Step sequence

		[Fact]
		public void StepsPutInOrderAndCheckedArePlayedBackAndCompleteThePage()
		{
			// Four branches whose sequenceOrder values 0 to 3 give the right order.
			Page page = LoadPage("<page interaction_type=\"step_sequence\"><title>Start-up</title><TB><text>Put the steps in order.</text></TB>"
				+ "<branch><title>Open the suction valve</title></branch><branch><title>Prime the pump</title></branch>"
				+ "<branch><title>Start the motor</title></branch><branch><title>Open the discharge valve</title></branch></page>");
			var items = new List<StepSequenceItem>(page.GetComponentsInChildren<StepSequenceItem>());
			items.Sort((a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));

			// Each step in turn is dragged to just above the step now in its place.
			for (int place = 0; place < items.Count; place++)
			{
				// Re-sorted by sibling index on each pass, since every drag reorders the children;
				// items[place] is then the step now in that slot.
				items.Sort((a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));
				StepSequenceItem step = items.Find(item => item.sequenceOrder == place);
				// A step already in its slot isn't dragged, so no drop ever targets the step's own
				// position.
				if (items[place] != step)
				{
					Host.Drag(Centre(step), Centre(items[place]) + new Vector2(0f, 2f), 10);
					Host.RunFrames(15); // the drag's frames and a layout pass
				}
			}
			items.Sort((a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));
			// The sibling order now matches sequenceOrder, yet the trap holds until the answers
			// are checked.
			Assert.Equal(new[] { 0, 1, 2, 3 }, items.ConvertAll(item => item.sequenceOrder));
			Assert.False(page.trapReleased);

			MainRun.Click("Check answers");
			// Checking marks every step and finds each in its correct place.
			Assert.True(items.TrueForAll(item => Marked(item) && item.isInCorrectPlace));
			Host.RunFrames(35, 0.1f); // the text gives way to the media (3 s), then the steps are played back one after another
			// Playback reveals the steps one after another, so at this point only the first has
			// full alpha.
			Assert.Equal(new List<int> { 0 }, items.FindAll(item => item.alpha == 1f).ConvertAll(item => item.sequenceOrder));
			Assert.False(page.trapReleased);
			Host.RunFrames(60, 0.1f);
			// After further frames all steps are fully shown, and the trap is released.
			Assert.True(page.trapReleased && items.TrueForAll(item => item.alpha == 1f));
		}

		[Fact]
		public void StepSequenceCheckedOutOfOrderMarksTheMisplacedStepsAndStaysTrapped()
		{
			Page page = LoadPage("<page interaction_type=\"step_sequence\"><title>Start-up</title>"
				+ "<branch><title>Prime the pump</title></branch><branch><title>Start the motor</title></branch><branch><title>Open the discharge valve</title></branch></page>");
			var items = new List<StepSequenceItem>(page.GetComponentsInChildren<StepSequenceItem>());
			// Drags the step with the given sequenceOrder to just above whichever item is first
			// among siblings; a step already on top is left alone.
			void MoveToTop(int sequenceOrder)
			{
				StepSequenceItem step = items.Find(item => item.sequenceOrder == sequenceOrder);
				StepSequenceItem top = items.Find(item => item.transform.GetSiblingIndex() == 0);
				if (step != top)
				{
					Host.Drag(Centre(step), Centre(top) + new Vector2(0f, 2f), 10);
					Host.RunFrames(15); // the drag's frames and a layout pass
				}
			}
			MoveToTop(2);
			MoveToTop(1); // 1, 2, 0: every step out of place

			MainRun.Click("Check answers");
			// All three are marked and none is in place, and 120 frames later the trap still
			// holds.
			Assert.True(items.TrueForAll(item => Marked(item) && !item.isInCorrectPlace));
			Host.RunFrames(120);
			Assert.False(page.trapReleased);

			// Moving step 0 to the top restores the order 0, 1, 2.
			MoveToTop(0);
			Assert.True(items.TrueForAll(item => !Marked(item) && item.isInCorrectPlace)); // moving a step clears the marks
		}

		//------------------------- Steps page

		[Fact]
		public void StepsPageGoesThroughItsStepsAndPartsBeforeLeavingThePage()
		{
			// An intro, then two branches: Fill has two content parts and Vent one, giving three
			// step screens headed Step 1, Step 1a and Step 2.
			Page page = LoadPage("<page interaction_type=\"steps\"><title>Priming</title><TB><text>Prime the pump before starting it.</text></TB>"
				+ "<branch><title>Fill</title><content><TB><text>Open the fill plug.</text></TB></content><content><TB><text>Fill the casing.</text></TB></content></branch>"
				+ "<branch><title>Vent</title><content><TB><text>Open the vent until water flows.</text></TB></content></branch></page>");
			int displays = 0;
			// Counting display completions lets the waits below tell when a newly navigated screen
			// has finished showing.
			page.OnDisplayComplete += target => displays++;
			Assert.True(Shows("Prime the pump before starting it.") && Shows("Start"));
			Assert.False(page.NavigateBack()); // before the first step: the owner goes back a page

			string[] steps = { "Open the fill plug.", "Fill the casing.", "Open the vent until water flows." };
			string[] headers = { "Step 1", "Step 1a", "Step 2" };
			// Forward returns true while a step remains; each step hides the intro text, and the
			// trap holds until the last step shows.
			for (int i = 0; i < steps.Length; i++)
			{
				Assert.False(page.trapReleased);
				Assert.True(page.NavigateForward());
				Assert.True(Host.RunUntil(() => displays == i + 1));
				Assert.True(Shows(steps[i]) && Shows(headers[i]));
				Assert.False(Shows("Prime the pump before starting it."));
			}
			Assert.True(page.trapReleased); // every step shown

			Assert.False(page.NavigateForward()); // after the last step: the owner goes on a page
			// Going back from Step 2 reaches Step 1a, which is the fourth display.
			Assert.True(page.NavigateBack());
			Assert.True(Host.RunUntil(() => displays == 4));
			Assert.True(Shows("Fill the casing."));

			StepsPageNavigationBaseButton[] bar = page.GetComponentsInChildren<StepsPageNavigationBaseButton>();
			// Each navigation button lies on screen, with its bottom at or above 0; the first
			// takes the page back to its intro, a fifth display.
			Assert.All(bar, step => Assert.True(((RectTransform)step.transform).GetWorldRect().yMin >= 0f)); // on the screen
			Host.Click(bar[0].gameObject);
			Assert.True(Host.RunUntil(() => displays == 5 && Shows("Prime the pump before starting it.")));
		}

		//------------------------- Find and fix

		[Fact]
		public void EachFaultFoundIsFixedAndFindingAllCompletesThePage()
		{
			// Two find_and_fix_target controls on a blank media, and only ID 1 has a caption.
			Page page = LoadPage("<page interaction_type=\"find_and_fix\"><title>Faults</title><TB><text>Find the two faults.</text></TB>"
				+ "<media type=\"blank\" width=\"400\" height=\"300\">"
				+ "<control type=\"find_and_fix_target\" ID=\"1\" x=\"20\" y=\"20\" width=\"80\" height=\"60\"><caption><text>Worn belt</text></caption></control>"
				+ "<control type=\"find_and_fix_target\" ID=\"2\" x=\"250\" y=\"180\" width=\"80\" height=\"60\"/></media></page>");
			var faults = new List<Control>(page.GetComponentsInChildren<Control>());
			// Sorted by idNumber so that faults[0] is the captioned target at 20, 20.
			faults.Sort((a, b) => a.idNumber.CompareTo(b.idNumber));

			Host.Click(faults[0].gameObject);
			Host.RunFrames(5);
			// Clicking a target marks only that one as visited.
			Assert.True(faults[0].visited && !faults[1].visited);
			Assert.Equal(1f, faults[0].GetComponentInChildren<CaptionBubble>().transform.lossyScale.x, 3); // its caption at the theme's size, whatever the media's scale
			Host.Click(faults[0].gameObject); // found already
			Host.RunFrames(5);
			Assert.False(page.trapReleased);

			// Finding the second and last fault releases the trap.
			Host.Click(faults[1].gameObject);
			Assert.True(Host.RunUntil(() => page.trapReleased));
			Assert.True(faults[1].visited);
		}
	}
}
