// The start: boot (Main's stages 1-8), the launch from parameters on the WebGLPlayer and the licence check, which
// refuses with the theme's security error and stops start-up at stage 9.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Zalnonex.Platform.Licensing;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Tests.Shell
{
	/// <summary>
	/// xUnit makes a new instance for each test, so every test gets its own course from
	/// ShellCourse.Make and its own log, and Dispose tears that course down afterwards.
	/// </summary>
	public class StartUpTests : IDisposable
	{
		readonly MainRun _run = ShellCourse.Make();
		/// <summary>
		/// Holds the text of each message Unity logs during the test, so the stage lines and
		/// exception messages that Main writes can be looked for afterwards.
		/// </summary>
		readonly List<string> _log = new List<string>();

		/// <summary>
		/// The handler is added in the constructor, before any test calls Start, so the log also
		/// holds the messages of the first boot stages.
		/// </summary>
		public StartUpTests() => Application.logMessageReceived += (condition, stackTrace, type) => _log.Add(condition);

		public void Dispose() => _run.Dispose();

		[Fact]
		public void BootMakesCamerasCanvasEventSystemLocationThemeSpinnerCursorsAndPage()
		{
			Main main = _run.Start();
			// RunUntil returns whether the condition came true. Stage 9, the licence check, is
			// where start-up stops for this course.
			Assert.True(Host.RunUntil(() => _run.stage == 9));

			// The trailing colon matters: without it, the check for stage 1 would also be met by a
			// line beginning "LOADING STAGE 10".
			for (int stage = 1; stage <= 9; stage++) Assert.Contains(_log, line => line.StartsWith("LOADING STAGE " + stage + ":"));
			Assert.NotNull(GameObject.Find("Full Background Fill Camera").GetComponent<Camera>());
			Assert.NotNull(GameObject.Find("Safe Background Fill Camera").GetComponent<Camera>());
			Assert.True(Camera.main.orthographic);
			Assert.Equal(new Vector3(800, 600, -100), Camera.main.transform.position);
			Assert.Equal(RenderMode.ScreenSpaceCamera, main.GetComponent<Canvas>().renderMode);
			Assert.NotNull(EventSystem.current);
			Assert.Equal(_run.course + "xmls/", Location.xmlsPath);
			Assert.Equal("modern_v2", MainRun.theme.SelectSingleNode("theme_name").InnerText);
			Assert.NotNull(main.transform.Find("Loading Spinner"));
			Assert.NotNull(main.GetComponentInChildren<Page>());
			Assert.Same(main, Main.Instance);
		}

		[Fact]
		public void LaunchFromParametersGoesStraightToTheCourseThenTheLicenceCheck()
		{
			// Adds soa=2 and page=3 to the DEMO parameters. Only the soa number is checked as the
			// jump location, together with the absence of the update-check and login lines.
			_run.Start(MainRun.DEMO + "&soa=2&page=3");
			Assert.True(Host.RunUntil(() => _run.stage == 9));

			Assert.True(Location.initializedFromParameters);
			Assert.Equal("DEMO-AA-E1-L01", Location.moduleName);
			Assert.True(Location.hasJumpLocation);
			Assert.Equal(2, Location.jumpLocationSoaNumber);
			Assert.DoesNotContain(_log, line => line.Contains("Checking for updates") || line.Contains("Login Screen"));
			Assert.Contains(_log, line => line == "LOADING STAGE 9: Checking license code.");
		}

		[Theory]
		[InlineData("", "No passcode was given for this course.")]
		[InlineData("&code=ZX7Q-DEMO-41KM-0923", "The passcode for this course is not valid.")]
		public void LicenceCheckRefusesWithTheThemesSecurityErrorAndStartUpStops(string code, string message)
		{
			Main main = _run.Start(MainRun.DEMO + code);
			// Waits until the refusal window exists, then runs 120 more frames before checking its
			// texts and the stage.
			Assert.True(Host.RunUntil(() => main.GetComponentInChildren<OkCancelWindow>() != null));
			Host.RunFrames(120);

			Assert.True(MainRun.Shows("Licence error"));
			Assert.True(MainRun.Shows(message));
			Assert.Contains(_log, line => line == "ApplicationException: " + message);
			// The stage stays at 9 and Main's private _contentUnit stays null, so start-up never
			// got past the check to load the unit.
			Assert.Equal(9, _run.stage);
			Assert.Null(_run.Get<ContentUnit>("_contentUnit"));
		}

		[Fact]
		public void LicenceRefusesEveryPasscodeAndExemptsNoOne()
		{
			// Null and empty cover the two ways of giving no code; the other two are given codes.
			// Every one must be refused and none exempt.
			foreach (string passcode in new[] { null, "", "ZX7Q-DEMO-41KM-0923", "master" })
			{
				Assert.NotEqual(LicenseReturnCode.VALID, License.CheckCode(DateTime.UtcNow, Application.dataPath + "/", "demo", passcode));
				Assert.False(License.IsExempt(Application.dataPath + "/", passcode));
			}
			Assert.False(Location.isRunningInHouse);
		}
	}
}
