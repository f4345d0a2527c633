// The mobile app against the LMS replacement, as a user drives it: Main on Android shows MobilePlatformStartScreen,
// which checks the LMS, logs in, lists, searches, opens and launches content and runs the quiz.
using System.Linq;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Mobile;
using Zalnonex.Platform.Mobile.ListingScreens;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Windows;
using static Zalnonex.Platform.Tests.Mobile.MobileRun;

namespace Zalnonex.Platform.Tests.Mobile
{
	/// <summary>
	/// Each test owns one MobileRun inside a using block, so the run is disposed when the test
	/// ends, even when an assertion throws. The bare Click, LogIn, WaitFor, Shows and CloseWindow
	/// calls are MobileRun's static members, brought in by the using static directive.
	/// </summary>
	public class MobileAppTests
	{
		/// <summary>
		/// The failed login below uses this same email, so the name remembered afterwards can be
		/// compared with EMAIL.
		/// </summary>
		const string EMAIL = "learner@example.com", PASSWORD = "learnpass";

		/// <summary>
		/// The common start of most tests: start, log in, then wait for a course title that appears
		/// only in the listing shown after login, so the next click finds that listing on screen.
		/// </summary>
		static void LogInAsLearner(MobileRun run)
		{
			run.Start();
			LogIn(EMAIL, PASSWORD);
			WaitFor("EL-101 Electrical Safety Basics");
		}

		[Fact]
		public void LogInRefusesAWrongPasswordAndRemembersTheUser()
		{
			using (var run = new MobileRun())
			{
				run.Start();
				// The theme's sounds folder is built from the LMS url before anyone logs in: the
				// LMS url, then course/themes/modern_v2/sounds/.
				Assert.Equal(run.lms.url + "course/themes/modern_v2/sounds/", Location.themeSoundsPath);
				// Remember me is ticked before the refused attempt. After the error window closes,
				// the email is already stored under userName in PlayerPrefs, even though the
				// password was wrong.
				Click("Remember me");
				LogIn(EMAIL, "wrong");
				WaitFor("Invalid Email/Password");
				Assert.Contains("Login Error", Host.DescribeScreen());
				CloseWindow();
				Assert.Equal(EMAIL, PlayerPrefs.GetString("userName"));

				// A second Start on the same run reopens the app. The first non-empty InputBox
				// text must be the remembered email, so only the password is typed.
				run.Start();
				Assert.Equal(EMAIL, Object.FindObjectsByType<InputBox>(FindObjectsSortMode.None).Select(b => b.text).First(t => t != ""));
				Click("Password");
				Host.Type(PASSWORD);
				// Return submits the form, with no login button clicked.
				Host.Key(KeyCode.Return);
				WaitFor("EL-101 Electrical Safety Basics");
				Assert.Equal(EMAIL, run.startScreen.userName);
				Assert.True(Shows("Libraries") && Shows("Plant Maintenance Collection"));
			}
		}

		[Fact]
		public void MaintenanceAndAnOutdatedAppStopAtTheirErrors()
		{
			// string.Replace matches only this exact text, so the settings switch to maintenance
			// only where they contain it in exactly this form.
			using (var run = new MobileRun(settings => settings.Replace("\"site_maintenance\": false", "\"site_maintenance\": true")))
			{
				// Start is told which error window to expect. The missing Remember me shows that
				// the login form never opened.
				run.Start("Connection Error");
				Assert.Contains("scheduled maintenance", Host.DescribeScreen());
				Assert.False(Shows("Remember me"));
			}
			// The compatibility version is raised to 2.1.0, so Start stops at the Version Error
			// window.
			using (var run = new MobileRun(settings => settings.Replace("\"compatibility_version\": \"1.0.0\"", "\"compatibility_version\": \"2.1.0\"")))
			{
				run.Start("Version Error");
				Assert.Contains("must be updated", Host.DescribeScreen());
			}
		}

		[Fact]
		public void BrowsingLeadsFromALibraryThroughACategoryToACourseAndByUnit()
		{
			using (var run = new MobileRun())
			{
				LogInAsLearner(run);
				ClickAndWaitFor("Libraries", "Mechanical Library");
				ClickAndWaitFor("Electrical Library", "Motor Control");
				Assert.Contains("Courses on electrical safety and motor control.", Host.DescribeScreen());
				ClickAndWaitFor("Motor Control", "MC-201 Motor Control Circuits");
				ClickAndWaitFor("MC-201 Motor Control Circuits", "1 Relay Logic");
				Assert.True(Shows("2 Instructor Notes") && Shows("Reading ladder diagrams"));
				// Two Backs go past the course's units and the category's course list to the
				// library, where Motor Control shows and no MC-201 entry does.
				Click("Back");
				Click("Back");
				Assert.True(Shows("Motor Control") && !Shows("MC-201"));

				ClickAndWaitFor("Courses", "PN-110 Pneumatics Fundamentals");
				ClickAndWaitFor("PN-110 Pneumatics Fundamentals", "Unit 2 Actuators");
				ClickAndWaitFor("Unit 2 Actuators", "1 Actuator Sizing");
				// A unit lists only its own items, so Compressed Air Basics, which is not in Unit
				// 2, must be absent.
				Assert.True(Shows("2 Cylinder Lab") && !Shows("Compressed Air Basics"));
			}
		}

		[Fact]
		public void SearchFindsCoursesByTitleAndOpensThem()
		{
			using (var run = new MobileRun())
			{
				LogInAsLearner(run);
				Click("Search");
				// The field is taken from the SearchScreen and clicked through Host so that it has
				// focus before the text is typed.
				InputBox box = run.main.GetComponentInChildren<SearchScreen>().GetComponentInChildren<InputBox>();
				Host.Click(box.gameObject);
				Host.Type("hydraulic");
				Host.Key(KeyCode.Return);
				WaitFor("Troubleshooting");
				// EL-101 is missing from the results, which shows they are filtered by the query
				// and are not the full list.
				Assert.False(Shows("EL-101"));
				ClickAndWaitFor("Troubleshooting", "1 Hydraulic Schematics");
				Assert.Contains("pumps, valves and", Host.DescribeScreen());
			}
		}

		[Fact]
		public void ContentOpensItsDetailsAndLaunchesByItsPlatform()
		{
			using (var run = new MobileRun(withCourse: true))
			{
				LogInAsLearner(run);
				ClickAndWaitFor("EL-101 Electrical Safety Basics", "3 Arc Flash Awareness");
				ClickAndWaitFor("2 Electrical Safety Handbook", "The handbook to read alongside the module.");
				// Launching the handbook goes through Application.OpenURL, which only adds the url
				// to Host.openedUrls and logs it. The test waits for the count to rise and then
				// compares the url.
				Click("Launch");
				Assert.True(Host.RunUntil(() => Host.openedUrls.Count == 1));
				Assert.Equal(run.lms.url + "content/ebooks/electrical-safety.html", Host.openedUrls[0]);
				Click("Back");
				// SCORM content also opens by url, and it becomes the second recorded entry.
				ClickAndWaitFor("3 Arc Flash Awareness", "Protective equipment");
				Click("Launch");
				Assert.True(Host.RunUntil(() => Host.openedUrls.Count == 2));
				Assert.Equal(run.lms.url + "content/scorm/arc-flash/index.html", Host.openedUrls[1]);

				Click("Back");
				ClickAndWaitFor("1 Lockout and Tagout", "Testing for absence of voltage");
				// The screen sits under the top bar; its buttons stand side by side, laid out again once they have their size.
				Host.RunFrames(5);
				// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that
				// order, so [0] is bottom-left, [1] top-left and [2] top-right.
				Vector3[] screen = new Vector3[4], launch = new Vector3[4], quiz = new Vector3[4];
				((RectTransform)run.main.GetComponentInChildren<ContentLaunchScreen>().transform).GetWorldCorners(screen);
				// The buttons come back in hierarchy order, Launch first, then Quiz.
				TextButton[] buttons = run.main.GetComponentInChildren<ContentLaunchScreen>().GetComponentsInChildren<TextButton>();
				((RectTransform)buttons[0].transform).GetWorldCorners(launch);
				((RectTransform)buttons[1].transform).GetWorldCorners(quiz);
				// The launch screen spans y 0 at its bottom-left corner to y 1140 at its top-left
				// corner.
				Assert.Equal((1140f, 0f), (screen[1].y, screen[0].y));
				// Launch's right edge is at or left of Quiz's left edge, and both bottoms are
				// equal, so the two buttons share one row. On failure the message prints both
				// bottom-left corners.
				Assert.True(launch[2].x <= quiz[0].x && launch[0].y == quiz[0].y, launch[0] + " " + quiz[0]);
				string launched = null;
				// All the launch target's fields are joined with | so that one string compare
				// checks them all. An unset jumpSoaNumber reads as none.
				run.startScreen.OnLapSelected += target => launched = string.Join("|", target.courseId, target.contentId, target.userName,
					target.selectedUnitName, target.selectedLetterVersion, target.selectedEditionNumber, target.selectedLapNumber, target.selectedXtype,
					target.passcode, target.selectedThemeName, target.contentUrl, target.jumpSoaNumber ?? "none");
				Click("Launch");
				Assert.True(Host.RunUntil(() => launched != null));
				// The empty field between the lap number 1 and the passcode is selectedXtype.
				Assert.Equal("101|1001|" + EMAIL + "|demo|aa|1|1||ZX7Q-DEMO-41KM-0923|modern_v2|" + run.lms.url + "course/|none", launched);
				// Launching also sets Location's path to the course folder under the LMS url, and
				// its unit name to demo.
				Assert.Equal((run.lms.url + "course/", "demo"), (Location.path, Location.unitName));

				// Main goes on to the licence check, which refuses.
				Assert.True(Host.RunUntil(() => run.main.GetComponentInChildren<OkCancelWindow>() != null, 20));
				// A null start screen means Main has moved past it.
				Assert.Null(run.startScreen);
			}
		}

		[Fact]
		public void AQuizIsAnsweredFlaggedResetSubmittedReviewedAndRetaken()
		{
			using (var run = new MobileRun())
			{
				LogInAsLearner(run);
				ClickAndWaitFor("EL-101 Electrical Safety Basics", "1 Lockout and Tagout");
				ClickAndWaitFor("1 Lockout and Tagout", "Quiz");
				ClickAndWaitFor("Quiz", "This quiz has 3 questions");
				ClickAndWaitFor("Begin", "Who may remove a personal lock");
				Assert.True(Shows("Question 3 of 3"));
				Click("Only the person who applied it");
				Click("Flag");
				Assert.True(run.main.GetComponentInChildren<QuestionScreen>().flagged);
				// Flagging changes the flag button's label, which now contains "Flag (".
				Assert.Contains("Flag (", Host.DescribeScreen());

				ClickAndWaitFor("Question 2 of 3", "What do you do before starting work?");
				Click("Wait five minutes");
				// Reset clears the chosen answer, and the other choice is then picked for question
				// 2.
				Click("Reset");
				Click("Try to start the equipment");
				ClickAndWaitFor("Question 3 of 3", "Which check comes before and after");
				Click("A continuity check of the fuse");
				Host.RunFrames(30);

				ClickAndWaitFor("Submit", "Your Grade:");
				// Two of three answers score: 2/3 is 0.667, shown rounded as 67%. The grade line
				// is found among the review's text fields by its label.
				Assert.Contains("(2/3) = <b>67%</b>", run.main.GetComponentInChildren<AssessmentReviewScreen>().GetComponentsInChildren<TextField.TextFieldBase>().Select(t => t.text).First(t => t.Contains("Your Grade:")));
				Host.RunFrames(5);
				// A large scroll at a point on the review moves it toward its end, where Retake
				// Quiz is clicked next.
				Host.Scroll(new Vector2(1000f, 600f), -5000f);
				ClickAndWaitFor("Retake Quiz", "Return");
				ClickAndWaitFor("Retake", "Who may remove a personal lock");
				Assert.True(Host.RunUntil(() => run.main.GetComponentInChildren<QuestionScreen>() != null)); // the review lists the same question until the retake is fetched
				// The retaken question starts with no answer selected.
				Assert.False(run.main.GetComponentInChildren<QuestionScreen>().answerSelected);

				// Back to the content: it shows its details again (fetched once it shows, not while the quiz hid it).
				Click("Back");
				ClickAndWaitFor("Back", "Testing for absence of voltage");
				// The eAssessments entry shows only a not-supported message on mobile.
				ClickAndWaitFor("eAssessments", "eAssessments are not supported on mobile devices");
			}
		}
	}
}
