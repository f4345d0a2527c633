// The glossary of the sample course behind the licence: a term linked in a page's text opens its definition in the
// popup window, and the menu's glossary button opens the main window, whose term list shows the definition clicked.
using System.Linq;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Tests.UserInterface
{
	public class GlossaryWindowTests
	{
		[Fact]
		public void ALinkInTheTextOpensTheDefinitionAndTheMainWindowShowsTheTermClicked()
		{
			using var run = new MainRun();
			run.StartTheCourseBehindTheLicence();
			Page page = run.Get<Page>("_pageComponent");
			bool ready = false;
			page.OnReadyToDisplay += target => ready = true;
			run.Call("Load", 1, 2, false, false, false);
			// Loading a course page gets a limit of 20, longer than the 5 used for single files.
			Assert.True(Host.RunUntil(() => ready && page.displayComplete, 20));

			run.ClickLink("lockout");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Putting a lock on an energy-isolating device")));
			// Return closes the definition popup.
			Host.Key(KeyCode.Return);
			Assert.True(Host.RunUntil(() => !MainRun.Shows("Putting a lock on")));

			MainRun.Click("Menu");
			Assert.True(Host.RunUntil(() => MainRun.Shows("Glossary")));
			MainRun.Click("Glossary");
			TextFieldBase terms = null;
			// The term list is the text field with 4 links inside GlossaryMainWindow. Other text
			// fields may carry links too.
			Assert.True(Host.RunUntil(() => (terms = run.main.GetComponentsInChildren<TextFieldBase>().FirstOrDefault(field => field.linkCount == 4 && field.GetComponentInParent<GlossaryMainWindow>())) != null));
			Host.RunFrames(30);
			// Link index 3 is the fourth term. Its definition is the one about tagging.
			Host.Click(terms.GetFocusRects(3, out int sortingOrder)[0].center);
			Assert.True(Host.RunUntil(() => MainRun.Shows("Putting a tag on an energy-isolating device")));
		}
	}
}
