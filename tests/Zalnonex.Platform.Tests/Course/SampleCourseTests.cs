// The sample course (stubs/Lms/course) walked page by page behind the licence check (MainRun: the check refuses, Main then
// goes on as after a valid check and shows the table of contents). Main loads every page of the tutorial and of every SOA
// of the LAP table of contents as its navigation does (the title page from the header, a self review as one page, its
// splash screen taken away as the forward button does); each must become ready and display without an error logged. Only
// the stand-in's honest errors may be logged: it cannot decode an MP4 video or load a 3D asset bundle. Two pages reached from
// the table of contents are then played as a user plays them, to the end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Tests.Course
{
	public class SampleCourseTests
	{
		[Fact]
		public void EveryPageOfEverySoaBecomesReadyWithoutErrors()
		{
			using var run = new MainRun();
			run.StartTheCourseBehindTheLicence();
			var errors = new List<string>();
			// Only errors after the course has started are counted. Logs and warnings pass, and so
			// do the two known messages for MP4 video and asset bundles; anything else fails the
			// page it appears on.
			Application.logMessageReceived += (message, stack, type) =>
			{
				if (type != LogType.Log && type != LogType.Warning && !message.Contains("VideoPlayer stand-in: cannot decode") && !message.Contains("AssetBundle stand-in: cannot load"))
				{
					errors.Add(type + ": " + message + "\n" + stack);
				}
			};
			Page page = run.Get<Page>("_pageComponent");
			bool ready = false;
			page.OnReadyToDisplay += target => ready = true;
			// SOA numbers run from TUTORIAL_SOA_NUMBER up to and including the count of loaded SOA
			// files.
			int soaCount = run.main.GetComponentInChildren<TableOfContents>().loadedSoaFiles.Count, walked = 0;
			for (int soa = Main.TUTORIAL_SOA_NUMBER; soa <= soaCount; soa++)
			{
				// With an SOA number of 0 the inner loop does not run at all. Otherwise it ends
				// only at the break below.
				for (int pageNumber = 1; soa != 0; pageNumber++)
				{
					ready = false;
					run.Call("Load", soa, pageNumber, false, false, false);
					// The self review's splash screen is taken away while waiting, as the forward
					// button does; without that the page would never become ready.
					bool becameReady = Host.RunUntil(() =>
					{
						if (page.selfReviewSplashScreenVisible)
						{
							page.RemoveSelfReviewSplashScreen();
						}
						return ready;
					}, 20);
					// The file name is read from a private static field only to label the failure
					// messages.
					string name = typeof(Main).GetField("_currentSoaFileName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) + " page " + pageNumber;
					Assert.True(becameReady, name + " did not become ready. " + string.Join("\n", errors));
					Host.RunUntil(() => page.displayComplete, 5);
					Host.RunFrames(30);
					// Checking after 30 more frames blames late errors on the page that caused
					// them, not on the next one.
					Assert.True(errors.Count == 0, name + ": " + string.Join("\n", errors));
					walked++;
					XmlNode soaXml = run.Get<XmlNode>("_soaXml");
					// A self review is one page. Other SOAs load one page past their page nodes:
					// with 6 nodes, pages 1 to 7 are loaded, matching the title page taken from
					// the header.
					if (soaXml.IsDocumentTypeSelfReview() || pageNumber > soaXml.SelectNodes("page").Count)
					{
						break;
					}
				}
			}
			// 34 is the total for the sample course; it moves whenever pages are added or removed
			// there.
			Assert.Equal(34, walked);
		}

		// The course behind the licence, the SOA chosen in the table of contents, then the page chosen by its title on the SOA's title page.
		static Page Open(MainRun run, string soa, string title)
		{
			run.StartTheCourseBehindTheLicence();
			MainRun.Click(soa);
			Assert.True(Host.RunUntil(() => MainRun.Shows(title)));
			MainRun.Click(title);
			return run.Get<Page>("_pageComponent");
		}

		// Objective 1 page 2 (from the title page's list): a click on each control of the pump's picture hits it (the polygons
		// lie in their boxes), the magnifier zooms on its click, and once the branches' parts are seen the page completes.
		[Fact]
		public void ObjectiveOnePageTwoCompletesOnceEachControlOfThePictureIsClicked()
		{
			using var run = new MainRun();
			Page page = Open(run, "Objective 1: Hazardous Energy", "Sources of energy");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Page 2 of 7") && page.displayComplete));
			var corners = new Vector3[4];
			page.GetComponentInChildren<PageContentObjects.LoadedMedia>().GetComponent<RectTransform>().GetWorldCorners(corners);
			// The picture's origin is its top-left corner, corners[1], with y running down.
			// Picture units scale by the media's world width over 320. Each branch popup is played
			// to its trap release, then forwarded from part 1 of 2 or closed, until none is left.
			void Select(float x, float y) // a point of the 320x240 picture
			{
				Host.Click(corners[1] + new Vector3(x, -y) * (corners[2].x - corners[1].x) / 320);
				Host.RunFrames(30);
				for (PageBranchPopup popup; (popup = run.main.GetComponentInChildren<PageBranchPopup>()) != null; Host.RunFrames(30))
				{
					Assert.True(Host.RunUntil(() => popup.GetComponentInChildren<Page>().trapReleased));
					MainRun.Press(popup, MainRun.Shows("Branch part 1 of 2") ? "forward" : "close");
				}
			}

			Select(120, 130); // casing: branch 1
			Select(245, 120); // discharge
			Select(120, 40); // suction
			Select(60, 220); // distort, at the left of the base
			Select(200, 220); // highlight of the base: branch 2
			// The branches alone do not release the trap; the magnifier is still needed.
			Assert.False(page.trapReleased);
			Select(260, 200); // magnifier
			Assert.True(page.GetComponentInChildren<ControlMagnifier>().zoomedIn);
			Assert.True(Host.RunUntil(() => page.trapReleased));
			MainRun.Press(run.Get<FrameMain>("_frameMainComponent"), "forward");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Page 3 of 7")));
			Assert.Null(run.main.GetComponentInChildren<TrapWindow>());
		}

		// The self review's splash screen, passed with the keyboard's forward key (page down) as Main's keyboard navigation does.
		[Fact]
		public void KeyboardForwardPassesTheSelfReviewSplashScreenWithoutAnException()
		{
			using var run = new MainRun();
			run.StartTheCourseBehindTheLicence();
			MainRun.Click("Review: Words");
			Page page = run.Get<Page>("_pageComponent");
			Assert.True(Host.RunUntil(() => page.selfReviewSplashScreenVisible && MainRun.Shows("Click to begin.")));
			var exceptions = new List<string>();
			// The handler is attached only after the splash screen shows, so only exceptions
			// raised by the key press count.
			Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
			Host.Key(KeyCode.PageDown);
			Host.RunFrames(5);
			Assert.False(page.selfReviewSplashScreenVisible);
			Assert.Empty(exceptions);
		}

		// Skill 1's calculation sequence (from the title page's list): step 2 is given the force that step 1 worked out and asks
		// for its own unknown, the pressure q in Pa.
		[Fact]
		public void CalculationSequenceCarriesTheForceIntoStepTwoWhichAsksForThePressure()
		{
			using var run = new MainRun();
			Page page = Open(run, "Skill 1: Applying Locks and Tags", "Two pistons");
			// The last active input field is the answer box of the row shown most recently.
			TMPro.TMP_InputField Box() => Array.FindLast(page.GetComponentsInChildren<TMPro.TMP_InputField>(), field => field.gameObject.activeInHierarchy);
			Assert.True(Host.RunUntil(() => MainRun.Shows("200 Pa") && Box() != null));
			bool Answer(string text, string remediation)
			{
				Assert.True(Host.RunUntil(() => Box().GetComponentInParent<PageContentObjects.PageContentObject>().visible)); // the answer's row has faded in
				Host.Click(Box().gameObject);
				Host.RunFrames(2);
				Host.Type(text);
				MainRun.Click("Check answers");
				// The remediation is matched between ") " and a line end, so it cannot be found
				// inside a longer line.
				return Host.RunUntil(() => MainRun.Shows(") " + remediation + "\n"));
			}

			Assert.True(Answer("100.0", "Correct"));
			MainRun.Click("Next question");
			Assert.True(Host.RunUntil(() => MainRun.Shows("100 N") && MainRun.Shows(") q\n") && MainRun.Shows(") Pa\n"))); // given F, the answer's row q = [ ] Pa
			// Step 1's own value of 200 Pa is not carried over as 100 Pa; only the force is.
			Assert.False(MainRun.Shows("100 Pa"));
			// A wrong answer shows its remediation but leaves the trap held.
			Assert.True(Answer("7", "Incorrect"));
			Assert.False(page.trapReleased);
			Assert.True(Answer("50.0", "Correct"));
			Assert.True(Host.RunUntil(() => page.trapReleased));
		}

		// As above, but step 2 lists the force under its own ID: the force is then carried by its name.
		[Fact]
		public void CalculationSequenceCarriesTheForceByNameWhenStepTwoGivesItAnotherId()
		{
			using var run = new MainRun();
			string file = run.course + "xmls/demoaalap1skill1.xml";
			// The force becomes variable ID 4 with value 1. Step 2 showing 100 N then proves the
			// value came from step 1 by the name F, not from step 2's own value.
			File.WriteAllText(file, File.ReadAllText(file).Replace("<variable ID=\"1\"><name>F</name><value>100</value>", "<variable ID=\"4\"><name>F</name><value>1</value>"));
			Page page = Open(run, "Skill 1: Applying Locks and Tags", "Two pistons");
			TMPro.TMP_InputField Box() => Array.FindLast(page.GetComponentsInChildren<TMPro.TMP_InputField>(), field => field.gameObject.activeInHierarchy);
			Assert.True(Host.RunUntil(() => MainRun.Shows("200 Pa") && Box() != null && Box().GetComponentInParent<PageContentObjects.PageContentObject>().visible));
			Host.Click(Box().gameObject);
			Host.RunFrames(2);
			Host.Type("100.0");
			MainRun.Click("Check answers");
			Assert.True(Host.RunUntil(() => MainRun.Shows(") Correct\n")));
			MainRun.Click("Next question");
			Assert.True(Host.RunUntil(() => MainRun.Shows(") q\n") && MainRun.Shows("100 N")));
		}
	}
}
