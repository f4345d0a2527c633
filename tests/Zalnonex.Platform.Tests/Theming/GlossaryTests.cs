// The glossary loads the file the theme names from the course's xmls folder and marks the first use of each of its
// terms in a text as a link in the theme's hot-text style; later uses and disabled terms stay plain.
using System;
using System.Xml;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.Tests.ThemingTests
{
	public class GlossaryTests
	{
		[Fact]
		public void MarksTheFirstUseOfEachTermInTheThemesStyle()
		{
			// The folder is deleted when the test ends, and the next test makes a fresh one.
			using var course = new ThemingTestCourse();
			course.Write("xmls/glossary.xml", "<glossary>"
				+ "<entry><term>valve</term><definition><classid>GEN</classid><text>A device that controls a flow.</text></definition></entry>"
				+ "<entry><term>flow rate</term><definition><classid>GEN</classid><text>The volume that passes per second.</text></definition></entry>"
				+ "<entry><term>pump</term><definition><classid>GEN</classid><text>A device that moves a fluid.</text></definition></entry>"
				+ "</glossary>");
			// An empty category list leaves only GEN enabled, which is enough here because all
			// three entries are GEN.
			Load(course, "");

			// Only the first "valve" is linked, so its second use stays plain. "flow rate" matches
			// as one two-word term. "pump" is in the glossary, but disableTermAttribute leaves it
			// plain.
			string text = Glossary.Instance.HighlightGlossaryTerms("Open the valve, check the flow rate and the valve again; start the pump.", disableTermAttribute: "pump");

			// The bold tag wraps the colour tag, which wraps the link. The link id is the term as
			// written in the glossary.
			Assert.Equal("Open the <b><color=#2266AA><link=\"valve\">valve</link></color></b>, check the "
				+ "<b><color=#2266AA><link=\"flow rate\">flow rate</link></color></b> and the valve again; start the pump.", text);
		}

		[Fact]
		public void TermStaysWhenOnlyItsDuplicateEntryIsInADisabledCategory()
		{
			using var course = new ThemingTestCourse();
			course.Write("xmls/glossary.xml", "<glossary>"
				+ "<entry><term>valve</term><definition><classid>MECH</classid><text>A device that controls a flow.</text></definition></entry>"
				+ "<entry><term>valve</term><definition><classid>ELEC</classid><text>An electron tube.</text></definition></entry>"
				+ "</glossary>");
			// ELEC is not enabled, so the ELEC entry for "valve" is dropped. The MECH entry still
			// makes the term link.
			Load(course, "MECH");

			Assert.Equal("Open the <b><color=#2266AA><link=\"valve\">valve</link></color></b>.", Glossary.Instance.HighlightGlossaryTerms("Open the valve."));
		}

		// Loads the course's glossary through the theme's glossary node, with the categories given enabled (GEN always is).
		static void Load(ThemingTestCourse course, string enabledCategories)
		{
			// The colour 0x2266AA is written as #2266AA in the tag, and the style "bold" becomes
			// <b>.
			XmlNode theme = XmlNodeExtensions.Create("<theme><template_component><glossary><file>glossary.xml</file>"
				+ "<hot_text><color>0x2266AA</color><style>bold</style></hot_text></glossary></template_component></theme>");
			bool loaded = false;
			// The handler is kept in a variable so it can be removed after loading.
			// Glossary.Instance is shared, so a handler left attached would run in later tests.
			Action<Glossary> onLoaded = target => loaded = true;
			Glossary.Instance.OnGlossaryLoadComplete += onLoaded;
			Glossary.Instance.Initialize(course.coroutineTarget, theme, theme.SelectSingleNode("template_component/glossary"), Location.xmlsPath, Location.graphicsPath, enabledCategories);
			// Waits, with a limit of 5, until the load has completed.
			Host.RunUntil(() => loaded, 5);
			Glossary.Instance.OnGlossaryLoadComplete -= onLoaded;
			// Used terms carry over on the shared instance, so each test's text starts with every
			// term unused.
			Glossary.Instance.ClearUsedTerms();
		}
	}
}
