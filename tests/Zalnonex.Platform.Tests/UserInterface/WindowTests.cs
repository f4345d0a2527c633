// Windows opened by the GameObject openers with the fallback theme: they show their texts and buttons, Enter,
// Escape and clicks dismiss them with the right callback, they take the keys before the page behind them, and
// keyboard navigation moves the focus between their buttons. A themed AddComponent applies rect_transform.
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Tests.UserInterface
{
	/// <summary>
	/// Each test builds a fresh scene: a main camera, an EventSystem and an overlay canvas named
	/// Main that the windows open under.
	/// </summary>
	public class WindowTests
	{
		readonly GameObject _main;
		readonly XmlNode _theme;
		/// <summary>
		/// Each callback appends its name and a space, so one string comparison checks both which
		/// callbacks ran and their order.
		/// </summary>
		string _calls = "";

		public WindowTests()
		{
			Host.Reset();
			var cameraObject = new GameObject("Main Camera");
			cameraObject.tag = "MainCamera";
			Camera camera = cameraObject.AddComponent<Camera>();
			camera.orthographic = true;
			// An orthographic size of half the screen height, with the camera centred on the
			// screen, gives one world unit per pixel and puts the origin at the bottom-left
			// corner.
			camera.orthographicSize = Screen.height / 2f;
			cameraObject.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -1f);
			var eventSystem = new GameObject("EventSystem");
			eventSystem.AddComponent<EventSystem>();
			eventSystem.AddComponent<StandaloneInputModule>();
			_main = new GameObject("Main");
			_main.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
			_main.AddComponent<GraphicRaycaster>();
			// Loads the modern_v2 theme text from Resources and parses it into the theme node the
			// openers are given.
			_theme = XmlNodeExtensions.Create(Resources.Load<TextAsset>("modern_v2").text, false);
		}

		void OpenOkCancelWindow()
		{
			_main.ShowOkCancelWindow(_theme, "Leave", "Leave the course?", target => _calls += "ok ", target => _calls += "cancel ");
			// Five frames let the window build its texts and buttons before anything looks for
			// them.
			Host.RunFrames(5);
		}

		GameObject Button(string caption) =>
			_main.GetComponentsInChildren<ButtonBase>().First(b => b.GetComponentInChildren<TextFieldBase>().text == caption).gameObject;

		[Fact]
		public void OkCancelWindowShowsItsTextsAndButtonsAndCallsBackOnEnterEscapeAndClick()
		{
			OpenOkCancelWindow();
			string screen = Host.DescribeScreen();
			Assert.Contains("Leave the course?", screen);
			Assert.Contains("Cancel", screen);
			// An opened window takes the focus. Once it is dismissed, GetFocusedWindow returns
			// null again.
			Assert.NotNull(Window.GetFocusedWindow());

			Host.Key(KeyCode.Return);
			Host.RunFrames(3);
			Assert.Equal("ok ", _calls);
			Assert.Null(Window.GetFocusedWindow());
			Assert.DoesNotContain("Leave the course?", Host.DescribeScreen());

			OpenOkCancelWindow();
			// Escape on the second window and a click on Cancel on the third each add "cancel",
			// after the "ok" from Return.
			Host.Key(KeyCode.Escape);
			Host.RunFrames(3);
			OpenOkCancelWindow();
			Host.Click(Button("Cancel"));
			Host.RunFrames(3);
			Assert.Equal("ok cancel cancel ", _calls);
			Assert.Null(Window.GetFocusedWindow());
		}

		[Fact]
		public void TrapAndRemediationWindowsShowTheirTextsAndCallBack()
		{
			_main.ShowInteractionTrapWindow(_theme, target => _calls += "continue ", target => _calls += "return ");
			Host.RunFrames(5);
			Assert.Contains("This interaction is not finished yet.", Host.DescribeScreen());
			// The caution icon must keep the 400 × 400 size it was created at when the window lays
			// itself out.
			Assert.Equal(new Vector2(400f, 400f), _main.GetComponentInChildren<RawImageCautionIcon>().rectTransform.rect.size); // the size it was made at
			// Return on this window calls the continue callback, and Escape on the next one calls
			// return.
			Host.Key(KeyCode.Return);
			Host.RunFrames(3);
			_main.ShowInteractionTrapWindow(_theme, target => _calls += "continue ", target => _calls += "return ");
			Host.RunFrames(5);
			Host.Key(KeyCode.Escape);
			Host.RunFrames(3);

			// Opened with a null first argument and false. Its Close button calls the single
			// dismissed callback.
			_main.ShowRemediationWindow(_theme, null, "Not quite.", false, target => _calls += "dismissed ");
			Host.RunFrames(5);
			Assert.Contains("Not quite.", Host.DescribeScreen());
			Host.Click(Button("Close"));
			Host.RunFrames(3);
			Assert.Equal("continue return dismissed ", _calls);
			Assert.Null(Window.GetFocusedWindow());
		}

		[Fact]
		public void AnOpenWindowTakesTheKeysAndClicksBeforeThePageBehindIt()
		{
			int pageEnters = 0, pageClicks = 0;
			var page = new GameObject("Page");
			page.transform.SetParent(_main.transform, false);
			// The page fills the whole canvas, so (20, 20) lands on the page, with its Keyable and
			// Clickable, behind the window.
			var pageRectTransform = page.AddComponent<RectTransform>();
			pageRectTransform.anchorMin = Vector2.zero;
			pageRectTransform.anchorMax = Vector2.one;
			pageRectTransform.sizeDelta = Vector2.zero;
			page.AddComponent<RawImage>();
			page.AddComponent<Keyable>().OnEnterKeyDown += target => pageEnters++;
			page.AddComponent<Clickable>().OnLeftClick += target => pageClicks++;
			OpenOkCancelWindow();

			// While the window is open, the click and Return go to the window: Return answers ok,
			// and the page counts neither.
			Host.Click(new Vector2(20f, 20f));
			Host.Key(KeyCode.Return);
			Host.RunFrames(3);
			Assert.Equal("ok ", _calls);
			Assert.Equal((0, 0), (pageEnters, pageClicks));

			// With the window gone, the same click and key reach the page, which counts one of
			// each.
			Host.Click(new Vector2(20f, 20f));
			Host.Key(KeyCode.Return);
			Host.RunFrames(3);
			Assert.Equal((1, 1), (pageEnters, pageClicks));
		}

		[Fact]
		public void KeyboardNavigationMovesTheFocusBetweenTheButtonsAndEnterClicksTheFocusedOne()
		{
			// Keyboard navigation is added to Main before the window opens. The unthemed window
			// gives its buttons the names looked up below.
			_main.AddComponent<KeyboardNavigation>();
			_main.ShowUnthemedOkCancelWindow("Leave", "Leave the course?", target => _calls += "ok ", target => _calls += "cancel ");
			Host.RunFrames(5);
			Clickable[] buttons = _main.GetComponentsInChildren<Clickable>();
			GameObject cancel = buttons.First(b => b.name == "Button (Cancel)").gameObject, ok = buttons.First(b => b.name == "Button (Ok)").gameObject;

			// The first Tab selects Cancel and the second selects Ok. LeftArrow then moves the
			// selection back to Cancel.
			Host.Key(KeyCode.Tab);
			Host.RunFrames(2);
			Assert.Equal(cancel, EventSystem.current.currentSelectedGameObject);
			Host.Key(KeyCode.Tab);
			Host.RunFrames(2);
			Assert.Equal(ok, EventSystem.current.currentSelectedGameObject);
			Host.Key(KeyCode.LeftArrow);
			Host.RunFrames(2);
			Assert.Equal(cancel, EventSystem.current.currentSelectedGameObject);

			// Enter clicks the selected button, Cancel, so only "cancel " is recorded, and the
			// window closes.
			Host.Key(KeyCode.Return);
			Host.RunFrames(3);
			Assert.Equal("cancel ", _calls);
			Assert.Null(Window.GetFocusedWindow());
		}

		[Fact]
		public void EarlyAccessWindowShowsItsNoticeAndOkCallsBack()
		{
			_main.ShowEarlyAccessWindow(_theme, target => _calls += "ok ");
			Host.RunFrames(5);
			Assert.Contains("This content is an early access version", Host.DescribeScreen());
			// The only callback is ok, called by the window's Ok button.
			Host.Click(Button("Ok"));
			Host.RunFrames(3);
			Assert.Equal("ok ", _calls);
			Assert.Null(Window.GetFocusedWindow());
		}

		[Fact]
		public void AccessibilitySettingsWindowAppliesTheSliderValuesOnOkOnly()
		{
			// Builds the settings window under Main, wires both callbacks, and clicks 370 units
			// right of the first slider's centre. The test expects this to set that slider to its
			// maximum.
			AccessibilitySettingsWindow Open()
			{
				var window = new GameObject("Settings").AddComponent<AccessibilitySettingsWindow>();
				window.transform.SetParent(_main.transform, false);
				window.fullThemeXml = _theme;
				window.localThemeXml = _theme.SelectSingleNode("accessibility/settings_window");
				window.OnOk += target => _calls += "ok ";
				window.OnCancel += target => _calls += "cancel ";
				Host.RunFrames(5);
				Host.Click(((RectTransform)window.GetComponentInChildren<SliderControl>().transform).GetWorldRect().center + new Vector2(370f, 0f));
				Host.RunFrames(3);
				return window;
			}
			// The finally resets the static scale setting, so a failed assert does not carry an
			// enlarged text size into other tests.
			try
			{
				Open();
				Host.Click(Button("Cancel"));
				Host.RunFrames(3);
				// Cancel leaves the scale at 0 even though the slider was moved. Only Ok applies
				// it, to the maximum value.
				Assert.Equal(0, TextFieldBase.scaleSetting);
				AccessibilitySettingsWindow window = Open();
				Host.Click(Button("Ok"));
				Host.RunFrames(3);
				Assert.Equal(TextFieldBase.maximumScaleSettingValue, TextFieldBase.scaleSetting);
				Assert.True(window.settingsChanged);
				Assert.Equal("cancel ok ", _calls);
			}
			finally { TextFieldBase.scaleSetting = 0; }
		}

		[Fact]
		public void AccessibilitySettingsWindowAppliesItsSlidersOnEnterWhileATextPanelIsInactive()
		{
			var inactivePanel = new GameObject("Text panel");
			// An inactive LayoutPanelText exists in the scene while Enter applies the
			// paragraph-spacing slider.
			inactivePanel.SetActive(false); // as a page's second text panel when the layout does not use it
			inactivePanel.AddComponent<LayoutPanelText>();
			var window = new GameObject("Settings").AddComponent<AccessibilitySettingsWindow>();
			window.transform.SetParent(_main.transform, false);
			window.fullThemeXml = _theme;
			window.localThemeXml = _theme.SelectSingleNode("accessibility/settings_window");
			window.OnOk += target => _calls += "ok ";
			Host.RunFrames(5);
			try
			{
				// Moves the first two sliders to their maximum, then confirms with Enter instead
				// of a click on Ok.
				for (int i = 0; i < 2; i++) // text size, paragraph spacing
				{
					Host.Click(((RectTransform)window.GetComponentsInChildren<SliderControl>()[i].transform).GetWorldRect().center + new Vector2(370f, 0f));
					Host.RunFrames(3);
				}
				Host.Key(KeyCode.Return);
				Host.RunFrames(3);
				Assert.Equal("ok ", _calls);
				Assert.Equal(TextFieldBase.maximumScaleSettingValue, TextFieldBase.scaleSetting);
				Assert.Equal(LayoutPanelText.maximumParagraphSpacingSettingValue, LayoutPanelText.paragraphSpacingSetting);
				Assert.True(window.settingsChanged);
			}
			finally { TextFieldBase.scaleSetting = 0; LayoutPanelText.paragraphSpacingSetting = 0; }
		}

		[Fact]
		public void CounterWindowShowsItsHeaderAndCount()
		{
			var counter = new GameObject("Counter").AddComponent<CounterWindow>();
			counter.transform.SetParent(_main.transform, false);
			counter.fullThemeXml = _theme;
			counter.localThemeXml = _theme.SelectSingleNode("template_component/content/classification_page/question_counter");
			Host.RunFrames(3);
			// The count is set after the window is built, and its text fields read header first,
			// then the number.
			counter.count = 4;
			Assert.Equal(new[] { "Items left", "4" }, counter.GetComponentsInChildren<TextFieldBase>().Select(field => field.text));
		}

		[Fact]
		public void MediaWindowShowsItsMediaAndCloses()
		{
			var media = new GameObject("Media").AddComponent<Zalnonex.Platform.PageContentObjects.LoadedMedia>();
			media.fullThemeXml = _theme;
			media.localThemeXml = _theme.SelectSingleNode("template_component/content/graphic");
			// A blank 100 × 50 media, displayed as soon as it reports that it is ready.
			media.xml = XmlNodeExtensions.Create("<media type=\"blank\" color=\"0xFFFFFF\" width=\"100\" height=\"50\"/>");
			media.graphicsPath = media.xmlsPath = "";
			media.startVisible = true;
			media.OnReadyToDisplay += target => target.Display();
			var window = new GameObject("Media Window").AddComponent<MediaWindow>();
			window.transform.SetParent(_main.transform, false);
			window.fullThemeXml = _theme;
			window.localThemeXml = _theme.SelectSingleNode("template_component/media_window");
			window.loadedMedia = media;
			window.OnDismissed += target => _calls += "closed ";
			Host.RunFrames(10);
			Assert.Same(window, media.GetComponentInParent<MediaWindow>());
			// Inside the window the media is shown wider than the 100 it was made at.
			Assert.True(((RectTransform)media.transform).GetWorldRect().width > 100f);

			// Close calls OnDismissed and leaves no focused window.
			Host.Click(Button("Close"));
			Host.RunFrames(3);
			Assert.Equal("closed ", _calls);
			Assert.Null(Window.GetFocusedWindow());
		}

		[Fact]
		public void ThemedAddComponentAppliesRectTransform()
		{
			var item = new GameObject("Item");
			item.transform.SetParent(_main.transform, false);
			// The themed AddComponent reads anchors, pivot, anchored position and size from the
			// rect_transform node.
			RectTransform rectTransform = item.AddComponent<RectTransform>(XmlNodeExtensions.Create(
				"<rect_transform><anchor_min><x>0.5</x><y>0.5</y></anchor_min><anchor_max><x>0.5</x><y>0.5</y></anchor_max>" +
				"<pivot><x>0</x><y>1</y></pivot><anchored_position><x>100</x><y>-50</y></anchored_position>" +
				"<width>300</width><height>40</height></rect_transform>", false));

			Assert.Equal(new Vector2(0f, 1f), rectTransform.pivot);
			// With the pivot at (0, 1), the rect runs from 0 to 300 across and from −40 to 0 down
			// from the pivot.
			Assert.Equal(new Rect(0f, -40f, 300f, 40f), rectTransform.rect);
			// The anchors sit at the centre of a canvas that fills the screen, so the pivot lands
			// at (w/2 + 100, h/2 − 50).
			Assert.Equal(new Vector3(Screen.width / 2f + 100f, Screen.height / 2f - 50f, 0f), rectTransform.position);
		}
	}
}
