// The external interaction of the sample course (its test implementation) behind the licence: the page shows its
// instructions and its "Check answers" button, which leads through the remediation and the closing question to the
// end of the interaction, releasing the page's trap.
using UnityEngine;
using Xunit;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Tests.Media
{
	public class ExternalInteractionTests
	{
		[Fact]
		public void CheckAnswersLeadsThroughTheRemediationToTheEndOfTheInteraction()
		{
			using var run = new MainRun();
			run.StartTheCourseBehindTheLicence();
			Page page = run.Get<Page>("_pageComponent");
			// Main's private Load brings up the page of the sample course that holds the external
			// interaction.
			run.Call("Load", 2, 8, false, false, false);
			Assert.True(Host.RunUntil(() => MainRun.Shows("Instructions for Spot 1") && MainRun.Shows("Check answers"), 20));
			// The trap holds the page until the interaction ends.
			Assert.False(page.trapReleased);

			MainRun.Click("Check answers");
			Assert.True(Host.RunUntil(() => run.main.GetComponentInChildren<RemediationWindow>() != null));
			Host.RunFrames(5);
			// Return confirms the remediation window; the second Return answers the closing
			// question.
			Host.Key(KeyCode.Return);
			Assert.True(Host.RunUntil(() => MainRun.Shows("All done.")));
			Host.Key(KeyCode.Return);
			Assert.True(Host.RunUntil(() => page.trapReleased));
		}
	}
}
