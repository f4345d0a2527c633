// The controls the interaction pages and windows rest on, driven by host input: a combo box opens on a click,
// lists its options and selects the one clicked; an input box takes typed text within its restriction; a slider
// keeps its value in range on whole numbers; a progress bar keeps its fraction in 0..1; the glossary popup window
// shows a term's definitions.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.Tests.Controls
{
	public class ControlsTests
	{
		/// <summary>
		/// Every control made by Add is parented under this canvas; its GraphicRaycaster is also
		/// the one handed to the glossary.
		/// </summary>
		readonly GameObject _canvas;
		/// <summary>
		/// Root element of the modern_v2 theme. The slider, the progress bar and the glossary
		/// window take it as their full theme, and a node under template_component as their local
		/// theme.
		/// </summary>
		readonly XmlNode _theme;

		public ControlsTests()
		{
			// Runs before anything is built, because the tests share one global scene and frame
			// loop.
			Host.Reset();
			// In Unity, pointer and key events reach UI controls through an EventSystem and its
			// input module, so the clicks and typing below depend on both.
			var eventSystem = new GameObject("EventSystem");
			eventSystem.AddComponent<EventSystem>();
			eventSystem.AddComponent<StandaloneInputModule>();
			_canvas = new GameObject("Canvas");
			// On an overlay canvas, world positions are screen pixels. That is why a bare point
			// such as (10, 10) can be clicked, and why world rects can be compared with each
			// other.
			_canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
			_canvas.AddComponent<GraphicRaycaster>();
			var document = new XmlDocument();
			document.LoadXml(Resources.Load<TextAsset>("modern_v2").text);
			_theme = document.DocumentElement;
		}

		/// <summary>
		/// Creates a GameObject named after the component type. SetParent with false keeps its
		/// local layout values rather than its world position.
		/// </summary>
		T Add<T>() where T : Component
		{
			var gameObject = new GameObject(typeof(T).Name);
			gameObject.transform.SetParent(_canvas.transform, false);
			return gameObject.AddComponent<T>();
		}

		/// <summary>
		/// Returns the first label under root whose text matches exactly, or null. A missing option
		/// makes the caller throw instead of failing an assertion.
		/// </summary>
		static GameObject TextObject(Component root, string text)
		{
			foreach (TMP_Text label in root.GetComponentsInChildren<TMP_Text>())
				if (label.text == text) return label.gameObject;
			return null;
		}

		[Fact]
		public void ComboBoxOpenedByAClickListsItsOptionsAndAClickOnOneSelectsIt()
		{
			ComboBox comboBox = Add<ComboBox>();
			comboBox.options = new List<string> { "Valve", "Pump", "Gauge" };
			comboBox.prompt = "Choose a part";
			var chosen = new List<string>();
			comboBox.OnValueChanged += target => chosen.Add(target.selectedItem);
			// One frame lets the combo box build its children, so its prompt is on screen before
			// the first click.
			Host.Frame();
			Assert.Contains("Choose a part", Host.DescribeScreen());

			// The click goes to the "Box" child, not to the combo box root.
			Host.Click(comboBox.transform.Find("Box").gameObject);
			Host.RunFrames(4);
			Assert.True(comboBox.isExpanded);
			string screen = Host.DescribeScreen();
			Assert.Contains("Valve", screen);
			Assert.Contains("Gauge", screen);
			Rect box = comboBox.transform.Find("Box").GetComponent<RectTransform>().GetWorldRect();
			Rect first = TextObject(comboBox, "Valve").GetComponent<RectTransform>().GetWorldRect();
			// World y grows upward, so the first option's top must sit at or below the box's
			// bottom, with half a unit of slack.
			Assert.True(first.yMax <= box.yMin + 0.5f, "the list opens under the box");

			// The click goes to the label's parent, the option's row, because a click on the bare
			// text may not select it.
			Host.Click(TextObject(comboBox, "Pump").transform.parent.gameObject);
			Host.RunFrames(3);
			Assert.False(comboBox.isExpanded);
			// Index 1 follows the order of options: Valve 0, Pump 1, Gauge 2.
			Assert.Equal(1, comboBox.selectedIndex);
			Assert.Equal(new[] { "Pump" }, chosen);
			Assert.DoesNotContain("Valve", Host.DescribeScreen());

			// A click outside the open list closes it and leaves the choice.
			Host.Click(comboBox.transform.Find("Box").gameObject);
			Host.RunFrames(4);
			// The point (10, 10) lies near the bottom-left of the screen, away from both the box
			// and its list.
			Host.Click(new Vector2(10f, 10f));
			Host.RunFrames(3);
			Assert.False(comboBox.isExpanded);
			Assert.Equal("Pump", comboBox.selectedItem);
			// Still one entry, so closing the list without choosing raised no change event.
			Assert.Single(chosen);
		}

		[Fact]
		public void InputBoxTakesTypedTextWithinItsRestriction()
		{
			// A calculation answer: digits, minus and one decimal point.
			InputBox answer = Add<InputBox>();
			answer.width = 300f;
			answer.height = 50f;
			// Only these characters are accepted. limitDecimalInput also allows a single decimal
			// point.
			answer.restrict = "-0123456789.";
			answer.limitDecimalInput = true;
			string changed = null;
			answer.OnValueChanged += target => changed = target.text;
			Host.Frame();

			Host.Click(answer.gameObject);
			Host.RunFrames(2);
			// Typing "-1a2.5.6": 'a' is dropped because it is outside restrict, and the second '.'
			// is dropped because of the decimal limit, which leaves "-12.56".
			Host.Type("-1a2.5.6");
			Host.RunFrames(2);
			Assert.Equal("-12.56", answer.text);
			Assert.Equal("-12.56", changed);
		}

		[Fact]
		public void SliderKeepsItsValueInRangeOnWholeNumbers()
		{
			SliderControl slider = Add<SliderControl>();
			slider.fullThemeXml = _theme;
			slider.localThemeXml = _theme.SelectSingleNode("template_component/slider");
			var rectTransform = (RectTransform)slider.transform;
			rectTransform.sizeDelta = new Vector2(424f, 40f);
			slider.minValue = 0;
			slider.maxValue = 4;
			slider.wholeNumbers = true;
			var values = new List<float>();
			slider.OnValueChanged += target => values.Add(target.value);
			Host.Frame();

			// The values are set without a frame in between. 9 clamps to 4, 2.4 rounds to 2 and -3
			// clamps to 0, and each change raises one event.
			slider.value = 9f;
			slider.value = 2.4f;
			slider.value = -3f;
			Assert.Equal(new[] { 4f, 2f, 0f }, values);

			// Dragging along the track to 70% of it moves the value to the nearest whole step.
			var track = (RectTransform)slider.transform.Find("Track");
			// Local point (xMin, 0) is the left end of the track on its pivot line, converted to
			// world space.
			Vector2 start = track.TransformPoint(new Vector2(track.rect.xMin, 0f));
			// Dragging 70% of the track's width on the range 0..4 gives 2.8, which snaps to the
			// whole number 3.
			Host.Drag(start, start + new Vector2(0.7f * track.rect.width, 0f));
			Host.RunFrames(10);
			Assert.Equal(3f, slider.value);
		}

		[Fact]
		public void ProgressBarKeepsItsFractionBetweenZeroAndOne()
		{
			ProgressBar progressBar = Add<ProgressBar>();
			progressBar.fullThemeXml = _theme;
			progressBar.localThemeXml = _theme.SelectSingleNode("template_component/splash_screen_start/group2/progress");
			((RectTransform)progressBar.transform).sizeDelta = new Vector2(500f, 20f);
			progressBar.caption = "Loading";
			Host.Frame();

			// 9/17 is about 0.529, inside the range, so it is kept as set.
			progressBar.percent = 9f / 17f;
			Host.Frame();
			Assert.Equal(9f / 17f, progressBar.percent);
			// The fill's width follows the fraction: 500 × 9/17 ≈ 264.71, checked to 2 decimal
			// places.
			Assert.Equal(500f * 9f / 17f, ((RectTransform)progressBar.transform.Find("Bar/Fill")).rect.width, 2);

			// 19/17 is above 1. It clamps to 1, so the fill covers the whole 500.
			progressBar.percent = 19f / 17f;  // Main goes on past the 17 stages it counts
			Host.Frame();
			Assert.Equal(1f, progressBar.percent);
			Assert.Equal(500f, ((RectTransform)progressBar.transform.Find("Bar/Fill")).rect.width, 2);

			progressBar.percent = -1f;
			// Read back without a frame, so the clamp happens when the value is set.
			Assert.Equal(0f, progressBar.percent);
		}

		[Fact]
		public void GlossaryPopupWindowShowsATermsDefinitions()
		{
			// A unique temp folder, ending in "/" because file names are appended to it directly.
			string folder = Path.Combine(Path.GetTempPath(), "controls-glossary-" + System.Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(folder);
			// One term carrying two definitions, so the window must list both.
			File.WriteAllText(folder + "glossary.xml", "<glossary><entry><term>valve</term>" +
				"<definition><classid>GEN</classid><text>A device that controls a flow.</text></definition>" +
				"<definition><classid>GEN</classid><text>The part of a pump that closes.</text></definition></entry></glossary>");
			bool loaded = false;
			// Subscribed before Initialize so the completion event cannot be missed.
			Glossary.Instance.OnGlossaryLoadComplete += target => loaded = true;
			Glossary.Instance.Initialize(_canvas.GetComponent<GraphicRaycaster>(), _theme, _theme.SelectSingleNode("template_component/glossary"), folder, folder, "");
			Host.RunUntil(() => loaded);

			GlossaryPopupDefinitionWindow window = Add<GlossaryPopupDefinitionWindow>();
			window.fullThemeXml = _theme;
			window.localThemeXml = _theme.SelectSingleNode("template_component/glossary/popup_definition_window");
			window.linkText = "valve";
			window.graphicsPath = folder;
			window.xmlsPath = folder;
			// Ten frames give the window time to look up the term and lay out its definitions.
			Host.RunFrames(10);

			string screen = Host.DescribeScreen();
			Assert.Contains("Definition", screen);
			Assert.Contains("A device that controls a flow.", screen);
			Assert.Contains("The part of a pump that closes.", screen);
			// Reached only if every assertion passes.
			Directory.Delete(folder, true);
		}
	}
}
