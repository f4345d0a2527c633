// The rules the mobile app rests on: how the LMS client reads answers and errors, what the start screen does with
// content the device cannot run, a logout, an account without courses, a restart, and the module time log.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Platform.Mobile;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.Utilities;
using static Zalnonex.Platform.Tests.Mobile.MobileRun;

namespace Zalnonex.Platform.Tests.Mobile
{
	public class MobileRulesTests
	{
		/// <summary>
		/// A response that starts with a PHP fatal-error text is read as an error of type "Fatal".
		/// Its message is what follows the "PHP Fatal error:" prefix and its spaces.
		/// </summary>
		[Fact]
		public void AnswersAreReadIntoDataAndErrors()
		{
			Host.Reset();
			var fatal = new ZalnonexLmsResponse("<br />\nPHP Fatal error:  Call to undefined function f() in x.php");
			Assert.Equal(("Fatal", "Call to undefined function f() in x.php"), (fatal.error.type, fatal.error.message));
			// Form-encoded errorType and errorMsg become the error. The message is URL-decoded and
			// loses its surrounding quotes, so %22Your%20session%20has%20ended.%22 becomes the
			// plain sentence, and hasError is set.
			var refused = new ZalnonexLmsResponse("errorType=Session&errorMsg=%22Your%20session%20has%20ended.%22");
			Assert.True(refused.hasError);
			Assert.Equal(("Session", "Your session has ended."), (refused.error.type, refused.error.message));

			// A JSON value inside the form is parsed into typed fields. The course title's %2D is
			// decoded, so "PN%2D110" reads as "PN-110". The empty navMsg does not count as an
			// error.
			var courses = new ZalnonexLmsResponse("courses={\"courses\":[{\"id\":103,\"list_title\":\"PN%2D110 Pneumatics\",\"group_by_unit\":true}]}&navMsg=");
			Assert.False(courses.hasError);
			Assert.Equal((103, "PN-110 Pneumatics", true), (courses.courses[0].id, courses.courses[0].list_title, courses.courses[0].group_by_unit));
			// Review question text stays URL-encoded after parsing and is only decoded once
			// Unescape is called on the question, as the next three lines show.
			var review = new ZalnonexLmsResponse("reviewQuestions=[{\"question_number\":1,\"question_text\":\"Lock%20out\",\"user_answer\":2,\"answers\":[]}]");
			Assert.Equal(("Lock%20out", 2), (review.reviewQuestions[0].question_text, review.reviewQuestions[0].user_answer));
			review.reviewQuestions[0].Unescape();
			Assert.Equal("Lock out", review.reviewQuestions[0].question_text);

			// None of the nav, libraryCategoryContent or contentInfo values is read into the
			// expected shape (contentInfo is cut off mid-array). Each field is left null instead
			// of throwing, and none of this becomes an error.
			var malformed = new ZalnonexLmsResponse("nav={\"nav\":[{\"id\":7}]}&libraryCategoryContent=[{\"id\":\"x\"}]&contentInfo={\"contentInfo\":[");
			Assert.Equal((null, null, null), (malformed.nav, malformed.libraryCategoryContent, malformed.contentInfo));
			Assert.False(malformed.hasError);
		}

		[Fact]
		public void CallsFailWithoutASessionAServerOrAPath()
		{
			// Only the LMS replacement from MobileRun is used here; Main is never started, so the
			// LMS component is driven directly.
			using (var run = new MobileRun())
			{
				ZalnonexLms lms = new GameObject("LMS").AddComponent<ZalnonexLms>();
				ZalnonexLmsError error = null;
				// Clears the last error, asks for courses with a success callback that fails the
				// test, and runs frames until the error callback fires. Each call below therefore
				// checks a fresh error.
				void Courses() { error = null; lms.GetCourses(courses => Assert.Fail("no session"), e => error = e); Assert.True(Host.RunUntil(() => error != null)); }

				// Logging out ends the session, and 30 frames let that finish. The next courses
				// call is then answered with a Session error.
				lms.Logout(() => { }, e => { });
				Host.RunFrames(30);
				Courses();
				Assert.Equal(("Session", "Your session has ended. Please log in again."), (error.type, error.message));
				// Pointing the URL variable at a path the server does not serve yields a Protocol
				// error. The change takes effect on the next call without a new component.
				System.Environment.SetEnvironmentVariable("ZALNONEX_LMS_URL", run.lms.url + "missing/");
				Courses();
				Assert.Equal("Protocol", error.type);
				// With the server stopped and the right URL restored, the call cannot reach
				// anything and fails with a Connection error.
				run.lms.Stop();
				System.Environment.SetEnvironmentVariable("ZALNONEX_LMS_URL", run.lms.url);
				Courses();
				Assert.Equal("Connection", error.type);
			}
		}

		[Fact]
		public void ContentTheDeviceCannotRunReportsItAndTheScreenComesBack()
		{
			using (var run = new MobileRun())
			{
				// Walks down from Libraries through a library, a category, a course and a unit to
				// one lesson. Each click waits for the LMS answer that brings up the next entry.
				run.Start();
				LogIn("learner@example.com", "learnpass");
				ClickAndWaitFor("Libraries", "Electrical Library");
				ClickAndWaitFor("Electrical Library", "Motor Control");
				ClickAndWaitFor("Motor Control", "MC-201 Motor Control Circuits");
				ClickAndWaitFor("MC-201 Motor Control Circuits", "1 Relay Logic");
				ClickAndWaitFor("1 Relay Logic", "Seal-in circuits");
				// Launching this lesson shows a "Not available" window instead of opening it.
				ClickAndWaitFor("Launch", "This content is not available on this device.");
				Assert.Contains("Not available", Host.DescribeScreen());
				// Cancelling the window brings back the lesson screen with its Launch button. No
				// URL was opened at any point.
				CloseWindow();
				WaitFor("Launch");
				Assert.Empty(Host.openedUrls);
			}
		}

		[Fact]
		public void LoggingOutReturnsToTheLoginAndAnAccountWithoutCoursesSeesTheMessage()
		{
			using (var run = new MobileRun())
			{
				run.Start();
				LogIn("learner@example.com", "learnpass");
				// Logging out shows the login form, recognised by its "Remember me" text, and the
				// first account's course no longer shows.
				ClickAndWaitFor("Log out", "Remember me");
				Assert.False(Shows("EL-101"));
				// The second account has no courses, so only the message shows and the Libraries
				// entry is absent.
				LogIn("new.hire@example.com", "newhire1");
				WaitFor("No courses have been assigned to your account yet.");
				Assert.False(Shows("Libraries"));
			}
		}

		[Fact]
		public void ARestartLogsInAgainAndReopensTheContentOrGoesToItsQuiz()
		{
			using (var run = new MobileRun())
			{
				run.Start();
				LogIn("learner@example.com", "learnpass");
				WaitFor("EL-101 Electrical Safety Basics");

				// With restarting set and a relaunch bookmark as the jump location, the next Start
				// logs in again and goes to the bookmarked content. Run.Start resets Host first
				// because Main already exists.
				MobilePlatformStartScreen.restarting = true;
				MobilePlatformStartScreen.jumpLocation = BookmarkUtilities.MakeRelaunchBookmark("101", "1001", "Lockout and Tagout");
				run.Start("Testing for absence of voltage");
				// Given a title in the bookmark, the relaunch lands on the content screen, which
				// offers its quiz.
				Assert.Contains("Quiz", Host.DescribeScreen());

				MobilePlatformStartScreen.restarting = true;
				// With null in place of the title, the same relaunch goes straight to the quiz.
				// Return leads back to the content.
				MobilePlatformStartScreen.jumpLocation = BookmarkUtilities.MakeRelaunchBookmark("101", "1001", null);
				run.Start("This quiz has 3 questions");
				ClickAndWaitFor("Return", "Testing for absence of voltage");

				// A third start, with no flags set again, shows the course list and not the
				// content, so the earlier relaunch settings do not carry over.
				run.Start("Recent Courses");
				Assert.False(Shows("Testing for absence of voltage"));
			}
		}

		[Fact]
		public void ModuleTimeIsLoggedEveryIntervalWhileTheUserIsNotIdle()
		{
			using (var run = new MobileRun())
			{
				// An EventSystem with an input module plus a screen-space canvas with a raycaster
				// and an image give the simulated mouse and keys something to act on.
				var eventSystem = new GameObject("EventSystem");
				eventSystem.AddComponent<EventSystem>();
				eventSystem.AddComponent<StandaloneInputModule>();
				var module = new GameObject("Module");
				module.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
				module.AddComponent<GraphicRaycaster>();
				module.AddComponent<RawImage>();
				ZalnonexLms lms = module.AddComponent<ZalnonexLms>();
				bool loggedIn = false;
				// The module's own LMS component logs in first, and the test waits for its success
				// callback before starting the time log.
				lms.Login("learner@example.com", "learnpass", false, () => loggedIn = true, e => Assert.Fail(e.ToString()));
				Assert.True(Host.RunUntil(() => loggedIn));

				// Counts the logTimeInModule requests the LMS replacement has recorded.
				int Logged() => run.lms.logs.Count(l => l.func == "logTimeInModule");
				// Uses a 30 s interval. The first log is sent at once, with increment "0".
				Platform.Mobile.Lms.Logging.BeginPeriodicModuleTime(lms, lms, "learner@example.com", "demoaae1l1", 30f);
				Assert.True(Host.RunUntil(() => Logged() == 1));
				// 31 frames of 1 s pass the 30 s mark, so the second log follows with increment
				// "30".
				Host.RunFrames(31, 1f);
				Assert.True(Host.RunUntil(() => Logged() == 2));
				Assert.Equal(new[] { "0", "30" }, run.lms.logs.Select(l => l.fields["increment"]));
				Assert.All(run.lms.logs, l => Assert.Equal(("learner@example.com", "demoaae1l1"), (l.user, l.fields["moduleName"])));

				// Idle after 300 s without input: the 30 s ticks go on but log nothing; a pointer move ends the idling.
				Host.RunFrames(400, 1f);
				// Lets time pass in 1 s frames until Host stops trying. The result is ignored
				// because the condition is never true.
				Host.RunUntil(() => false, 1f);
				int whileIdle = Logged();
				// With no input since the start, ticks at 0, 30, …, 270 s give 10 logs. The tick
				// at 300 s may fall either side of the idle mark, which makes 11.
				Assert.InRange(whileIdle, 10, 11);
				Host.RunFrames(100, 1f);
				Host.RunUntil(() => false, 1f);
				// A further 100 s of idling adds no log even though the ticks continue.
				Assert.Equal(whileIdle, Logged());
				// A pointer move ends idling, so the next 30 s tick within the 35 s run logs
				// exactly once more.
				Host.MoveMouse(new Vector2(800f, 600f));
				Host.RunFrames(35, 1f);
				Assert.True(Host.RunUntil(() => Logged() == whileIdle + 1));

				// Idle again; a key press ends the idling as a pointer move does.
				Host.RunFrames(400, 1f);
				Host.RunUntil(() => false, 1f);
				whileIdle = Logged();
				// A space key press ends the second idle period the same way the pointer move
				// ended the first.
				Host.Key(KeyCode.Space);
				Host.RunFrames(35, 1f);
				Assert.True(Host.RunUntil(() => Logged() == whileIdle + 1));
			}
		}
	}
}
