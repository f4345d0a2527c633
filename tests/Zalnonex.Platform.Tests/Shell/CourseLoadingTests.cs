// Course loading behind the licence check (MainRun.GoBehindTheLicence: Main goes on from stage 10 as after a valid
// check): the unit and its version, edition, type and LAP checks, the LAP table of contents, the glossary.
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.Tests.Shell
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own MainRun from
	/// ShellCourse.Make and disposes it afterwards.
	/// </summary>
	public class CourseLoadingTests : IDisposable
	{
		readonly MainRun _run = ShellCourse.Make();

		public void Dispose() => _run.Dispose();

		[Fact]
		public void UnitLapTableOfContentsSoaFilesAndGlossaryLoad()
		{
			// Boots to the refused licence, then carries on as after a valid check. Stage 20 is
			// reached only once the unit, LAP and SOA files have loaded.
			_run.BootToTheRefusedLicence();
			_run.GoBehindTheLicence();
			Assert.True(Host.RunUntil(() => _run.stage == 20));

			ContentUnit unit = _run.Get<ContentUnit>("_contentUnit");
			Assert.Equal("Lockout and Tagout", unit.GetUnitTitle());
			Assert.Equal("Controlling hazardous energy", unit.GetVersionSubtitle());
			Assert.Equal("demoaalap1toc.xml", unit.lapTocXmlFileName);
			Assert.Equal(2, _run.Get<ContentModule>("_contentModule").GetSoaCount());
			TableOfContents toc = _run.main.GetComponentInChildren<TableOfContents>();
			Assert.Equal(new[] { "Hazardous Energy", "Applying Locks and Tags" }, toc.loadedSoaFiles.Select(file => file.xml.GetString("header/title")));
			// SOA 2 lies in segment 2 and is the first SOA within that segment.
			Assert.Equal(2, toc.GetSegmentNumberFromSoaNumber(2));
			Assert.Equal(1, toc.GetSoaNumberWithinSegment(2));
			// The SOA file name is turned into its description with a counter, here "Skill 1".
			Assert.Equal("Skill 1", TableOfContents.GetSoaDescriptionAndCounter(toc.loadedSoaFiles, "demoaalap1skill1.xml"));
			Assert.StartsWith("Putting a lock on", Glossary.Instance.GetDefinitionsList("lockout")[0].GetString("text"));
		}

		[Theory]
		[InlineData("unit=demo&version=zz&edition=1&lap=1", "The course has no such version. \"zz\"")]
		[InlineData("unit=demo&version=aa&edition=7&lap=1", "The course has no such edition. \"7\"")]
		[InlineData("unit=demo&version=aa&edition=1&lap=1&xtype=q", "The course has no such type. \"q\"")]
		[InlineData("unit=demo&version=aa&edition=1&lap=4", "The course has no such learning activity packet. \"4\"")]
		public void WrongUnitParametersStopWithTheThemesCourseError(string parameters, string error)
		{
			// The log handler is added after the boot, so it collects only messages from the
			// course loading that follows.
			var log = new System.Collections.Generic.List<string>();
			_run.BootToTheRefusedLicence(parameters);
			Application.logMessageReceived += (condition, stackTrace, type) => log.Add(condition);
			_run.GoBehindTheLicence();
			Assert.True(Host.RunUntil(() => MainRun.Shows("Course error")));
			// 30 more frames let the error window finish showing its texts before they are
			// checked.
			Host.RunFrames(30);

			Assert.True(MainRun.Shows("The course's table of contents could not be loaded."));
			Assert.True(MainRun.Shows(error));
			Assert.Contains(log, line => line.StartsWith("ApplicationException: "));
			// The stage stays at 10, so loading stops at the failed check and does not go on.
			Assert.Equal(10, _run.stage);
		}

		[Fact]
		public void MissingUnitFileStopsWithTheLoadError()
		{
			// A unit name with no file behind it fails at the XML load, before any of the
			// parameter checks, and the stage stays at 10.
			_run.BootToTheRefusedLicence("unit=nothere&version=aa&edition=1&lap=1");
			_run.GoBehindTheLicence();
			Assert.True(Host.RunUntil(() => MainRun.Shows("Error Loading XML")));

			Assert.True(MainRun.Shows(XmlFile.XML_ERROR_MESSAGE_HEADER));
			Assert.Equal(10, _run.stage);
		}
	}
}
