// The sample course (stubs/Lms/course) walked page by page behind the licence check (MainRun: the check refuses, Main then
// goes on as after a valid check and shows the table of contents). Main loads every page of the tutorial and of every SOA
// of the LAP table of contents as its navigation does (the title page from the header, a self review as one page, its
// splash screen taken away as the forward button does); each must become ready and display without an error logged. Only
// the stand-in's honest errors may be logged: it cannot decode an MP4 video or load a 3D asset bundle.
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;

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
			int soaCount = run.main.GetComponentInChildren<TableOfContents>().loadedSoaFiles.Count, walked = 0;
			for (int soa = Main.TUTORIAL_SOA_NUMBER; soa <= soaCount; soa++)
			{
				for (int pageNumber = 1; soa != 0; pageNumber++)
				{
					ready = false;
					run.Call("Load", soa, pageNumber, false, false, false);
					bool becameReady = Host.RunUntil(() =>
					{
						if (page.selfReviewSplashScreenVisible)
						{
							page.RemoveSelfReviewSplashScreen();
						}
						return ready;
					}, 20);
					string name = typeof(Main).GetField("_currentSoaFileName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) + " page " + pageNumber;
					Assert.True(becameReady, name + " did not become ready. " + string.Join("\n", errors));
					Host.RunUntil(() => page.displayComplete, 5);
					Host.RunFrames(30);
					Assert.True(errors.Count == 0, name + ": " + string.Join("\n", errors));
					walked++;
					XmlNode soaXml = run.Get<XmlNode>("_soaXml");
					if (soaXml.IsDocumentTypeSelfReview() || pageNumber > soaXml.SelectNodes("page").Count)
					{
						break;
					}
				}
			}
			Assert.Equal(34, walked);
		}
	}
}
