// LoadedMedia as a page makes it: it picks the driver from the media XML, shows the driver's texture, and lays the
// media's controls and callouts over it. Media files are tiny images written by the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QRCoder;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Platform.Callouts;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Utilities.MotionJpeg;

namespace Zalnonex.Platform.Tests.Media
{
	/// <summary>
	/// Each test makes media under a canvas with an event system, in a course folder of its own
	/// that Dispose deletes.
	/// </summary>
	public class LoadedMediaTests : IDisposable
	{
		/// <summary>
		/// Pure colours, so PNG pixels can be compared exactly and JPEG pixels within a small
		/// tolerance.
		/// </summary>
		static readonly Color32 RED = new Color32(255, 0, 0, 255);
		static readonly Color32 BLUE = new Color32(0, 0, 255, 255);

		/// <summary>
		/// A new folder for each test instance, so no test sees another test's files.
		/// </summary>
		readonly string _folder = Path.Combine(Path.GetTempPath(), "media-tests-" + Guid.NewGuid().ToString("N"));
		readonly Transform _canvas;
		/// <summary>
		/// Media whose OnReadyToDisplay has fired; Ready polls this set.
		/// </summary>
		readonly HashSet<PageContentObject> _ready = new HashSet<PageContentObject>();

		public LoadedMediaTests()
		{
			Host.Reset();
			// A course in a temporary folder: graphics/ and xmls/ beside each other.
			Location.Initialize("modern_v2", "unit", "a", "1", "1", "", "x", _folder);
			Directory.CreateDirectory(Location.graphicsPath);
			Directory.CreateDirectory(Location.xmlsPath);
			// A canvas with a GraphicRaycaster and an EventSystem with a StandaloneInputModule let
			// the host's clicks, drags and mouse moves reach the media's UI.
			var canvas = new GameObject("Canvas");
			canvas.AddComponent<RectTransform>();
			canvas.AddComponent<Canvas>();
			canvas.AddComponent<GraphicRaycaster>();
			_canvas = canvas.transform;
			var eventSystem = new GameObject("EventSystem");
			eventSystem.AddComponent<EventSystem>();
			eventSystem.AddComponent<StandaloneInputModule>();
		}

		public void Dispose() => Directory.Delete(_folder, true);

		// As PagePresenterBase makes a media item of a page.
		LoadedMedia Media(string mediaXml) => Media(XmlNodeExtensions.Create(mediaXml));

		/// <summary>
		/// The media is themed by the template's content/graphic node, and its alt-text, print and
		/// zoom options are switched on so its buttons can appear. Transitions are off so the media
		/// shows at once, and the ready handler records the media and calls Display itself.
		/// </summary>
		LoadedMedia Media(System.Xml.XmlNode mediaXml)
		{
			var gameObject = new GameObject("LoadedMedia");
			gameObject.transform.SetParent(_canvas, false);
			LoadedMedia media = gameObject.AddComponent<LoadedMedia>();
			media.fullThemeXml = Theme.Instance.xml;
			media.localThemeXml = Theme.Instance.xml.SelectSingleNode("template_component/content/graphic");
			media.xml = mediaXml;
			media.graphicsPath = Location.graphicsPath;
			media.xmlsPath = Location.xmlsPath;
			media.allowShowAltText = true;
			media.allowPrint = true;
			media.allowZoom = true;
			media.startVisible = true;
			media.useTransition = false;
			media.OnReadyToDisplay += target =>
			{
				_ready.Add(target);
				target.Display();
			};
			return media;
		}

		/// <summary>
		/// Waits up to 5 seconds of host time for the media's ready event.
		/// </summary>
		bool Ready(LoadedMedia media) => Host.RunUntil(() => _ready.Contains(media), 5f);

		/// <summary>
		/// The pixels are filled row by row with y = 0 first, and Texture2D's row 0 is the bottom
		/// one, so pixel(x, y) counts y from the bottom. The image is written as PNG into
		/// graphicsPath.
		/// </summary>
		void WriteImage(string name, int width, int height, Func<int, int, Color32> pixel)
		{
			var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			var pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					pixels[y * width + x] = pixel(x, y);
			texture.SetPixels32(pixels);
			File.WriteAllBytes(Location.graphicsPath + name, texture.EncodeToPNG());
		}

		/// <summary>
		/// Only red, green and blue are compared, alpha is not. The tolerance applies to each
		/// channel, for lossy JPEG frames.
		/// </summary>
		static void AssertColor(Color32 expected, Color actual, int tolerance = 0)
		{
			Color32 c = actual;
			Assert.True(Math.Abs(c.r - expected.r) <= tolerance && Math.Abs(c.g - expected.g) <= tolerance && Math.Abs(c.b - expected.b) <= tolerance,
				$"expected {expected}, got {c}");
		}

		[Fact]
		public void RasterMediaShowsTheDecodedImageAtItsSizeAndReleasesItsTrap()
		{
			// 4 by 2 pixels: red in columns 0 and 1, blue in columns 2 and 3.
			WriteImage("picture.png", 4, 2, (x, y) => x < 2 ? RED : BLUE);
			LoadedMedia media = Media("<media><file>picture.png</file></media>");
			bool trapReleased = false;
			media.OnTrapReleased += target => trapReleased = true;

			Assert.True(Ready(media));

			Assert.IsType<LoadedMediaDriverRaster>(media.GetComponent<LoadedMediaDriver>());
			var texture = (Texture2D)media.texture;
			Assert.Equal(new Vector2(4, 2), new Vector2(texture.width, texture.height));
			// (0, 1) is in the red left half on the top row, and (3, 0) is in the blue right half
			// on the bottom row.
			AssertColor(RED, texture.GetPixel(0, 1));
			AssertColor(BLUE, texture.GetPixel(3, 0));
			Assert.Equal(new Vector2(4, 2), media.textureSize);
			// The maximum size is twice the texture size: 4 by 2 gives 8 by 4.
			Assert.Equal(new Vector2(8, 4), media.maxSize);
			Assert.Same(media.texture, media.GetComponentInChildren<RawImage>().texture);
			Assert.True(trapReleased);
		}

		[Fact]
		public void XmlSizeGivesTheMediaItsUnitsAndTheImageIsFittedIntoItsRectangle()
		{
			WriteImage("picture.png", 8, 4, (x, y) => RED);
			// The XML's width and height, 100 by 50, replace the image's 8 by 4 pixels as the
			// media's units.
			LoadedMedia media = Media("<media width=\"100\" height=\"50\"><file>picture.png</file></media>");
			Assert.True(Ready(media));
			((RectTransform)media.transform).sizeDelta = new Vector2(300, 300);
			Host.Frame();

			Assert.Equal(new Vector2(100, 50), media.textureSize);
			Assert.Equal(new Vector2(200, 100), media.maxSize);
			Rect shown = ((RectTransform)media.GetComponentInChildren<RawImage>().transform).rect;
			Assert.Equal(300f, shown.width, 1);
			Assert.Equal(150f, shown.height, 1);
		}

		[Fact]
		public void MissingFileGivesTheErrorDriverAndUnknownTypeTheNotImplementedOne()
		{
			// The first names a file that is never written; the second has a type the media does
			// not know.
			LoadedMedia missing = Media("<media><file>nowhere.png</file></media>");
			LoadedMedia unknown = Media("<media type=\"hologram\" width=\"40\" height=\"30\"><file>x.holo</file></media>");
			Assert.True(Ready(missing));
			Assert.True(Ready(unknown));

			var error = Assert.IsType<LoadedMediaDriverError>(missing.GetComponent<LoadedMediaDriver>());
			Assert.Contains("nowhere.png", error.errorMessage);
			Assert.Contains("File not found", error.errorMessage);
			// The error driver still gives the media a texture.
			Assert.NotNull(missing.texture);

			Assert.IsType<LoadedMediaDriverNotImplemented>(unknown.GetComponent<LoadedMediaDriver>());
			Assert.Contains(unknown.GetComponentsInChildren<TextFieldBase>(), text => text.text == "Media type \"hologram\" not implemented");
			AssertColor(RED, ((Texture2D)unknown.texture).GetPixel(0, 0));
		}

		[Fact]
		public void SvgIsDrawnByLineWorksInTheContainer()
		{
			// An SVG of 120 by 60 units whose size becomes the media's textureSize.
			File.WriteAllText(Location.graphicsPath + "shape.svg",
				"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"120\" height=\"60\" viewBox=\"0 0 120 60\"><rect x=\"10\" y=\"10\" width=\"100\" height=\"40\" fill=\"#ff0000\"/></svg>");
			LoadedMedia media = Media("<media><file>shape.svg</file></media>");
			Assert.True(Ready(media));

			Assert.IsType<LoadedMediaDriverSvg>(media.GetComponent<LoadedMediaDriver>());
			LineWorks.LW_Canvas canvas = media.GetComponentInChildren<LineWorks.LW_Canvas>();
			Assert.NotNull(canvas);
			// The LineWorks canvas is named after the file without its extension.
			Assert.Equal("shape", canvas.gameObject.name);
			Assert.Equal(new Vector2(120, 60), media.textureSize);

			// A second medium of the same file draws its own copy; the first keeps its drawing.
			LoadedMedia second = Media("<media><file>shape.svg</file></media>");
			Assert.True(Ready(second));
			Assert.NotNull(second.GetComponentInChildren<LineWorks.LW_Canvas>());
			// The first media still holds the very same canvas after the second one loads.
			Assert.Same(canvas, media.GetComponentInChildren<LineWorks.LW_Canvas>());
		}

		[Fact]
		public void QrCodeEncodesItsTextModuleForModule()
		{
			const string text = "https://courses.example/unit/42";
			// For a qr media the text to encode comes from the file element.
			LoadedMedia media = Media($"<media type=\"qr\"><file>{text}</file></media>");
			Assert.True(Ready(media));

			var texture = (Texture2D)media.texture;
			using var generator = new QRCodeGenerator();
			using QRCodeData expected = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M, true);
			int modules = expected.ModuleMatrix.Count;
			// Each module is drawn 6 pixels wide.
			Assert.Equal(modules * 6, texture.width);
			// The outermost ring of modules is not checked. Each inner module is sampled at its
			// centre, 3 pixels into its 6-pixel cell, and module row r maps to texture row modules
			// - 1 - r.
			for (int row = 1; row < modules - 1; row++)
				for (int column = 1; column < modules - 1; column++)
				{
					// The texture's row 0 is the bottom one.
					Color pixel = texture.GetPixel(column * 6 + 3, (modules - 1 - row) * 6 + 3);
					AssertColor(expected.ModuleMatrix[row][column] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255), pixel);
				}
		}

		[Fact]
		public void BlankIsClearOrWhiteAndPlaceholderShowsItsText()
		{
			// Without a color the blank is transparent; 0xFFFFFF makes it white. The #PLACEHOLDER#
			// prefix turns the rest of the file text into the placeholder's caption.
			LoadedMedia clear = Media("<media type=\"blank\" width=\"50\" height=\"20\"/>");
			LoadedMedia white = Media("<media type=\"blank\" color=\"0xFFFFFF\" width=\"50\" height=\"20\"/>");
			LoadedMedia placeholder = Media("<media><file>#PLACEHOLDER#Photo to come</file></media>");
			Assert.True(Ready(clear));
			Assert.True(Ready(white));
			Assert.True(Ready(placeholder));

			// A width of 50 gives a texture 100 pixels wide, twice the XML size.
			Assert.Equal(100, clear.texture.width);
			Assert.Equal(0f, ((Texture2D)clear.texture).GetPixel(5, 5).a);
			AssertColor(new Color32(255, 255, 255, 255), ((Texture2D)white.texture).GetPixel(5, 5));
			Assert.IsType<LoadedMediaDriverPlaceholder>(placeholder.GetComponent<LoadedMediaDriver>());
			// The placeholder takes a size of 400 by 300 whatever its text.
			Assert.Equal(new Vector2(400, 300), placeholder.textureSize);
			Assert.Contains(placeholder.GetComponentsInChildren<TextFieldBase>(), field => field.text == "Photo to come");
		}

		[Fact]
		public void TabsShowOneMediaAtATimeAndSwitchOnATabClick()
		{
			WriteImage("red.png", 4, 4, (x, y) => RED);
			WriteImage("blue.png", 4, 4, (x, y) => BLUE);
			// The tabs media is 400 by 300 in its XML and placed in an 800 by 600 rectangle; its
			// tabs are added in code once it is ready.
			LoadedMedia tabsMedia = Media("<media type=\"tabs\" width=\"400\" height=\"300\"><file>platform_calculation_page_tabs.xml</file></media>");
			((RectTransform)tabsMedia.transform).sizeDelta = new Vector2(800, 600);
			Assert.True(Ready(tabsMedia));
			var tabs = tabsMedia.GetComponent<LoadedMediaDriverTabs>();

			LoadedMedia first = Media("<media><file>red.png</file></media>");
			LoadedMedia second = Media("<media><file>blue.png</file></media>");
			// Tab numbers start at 1: each new tab gets TabCount + 1.
			tabs.AddTab("Red", tabs.TabCount + 1, first);
			tabs.AddTab("Blue", tabs.TabCount + 1, second);
			Assert.True(Host.RunUntil(() => first.texture != null && second.texture != null, 5f));
			Assert.Equal(2, tabs.TabCount);
			// The centre of each caption lies within its own tab.
			foreach (LoadedMediaDriverTabsTab tab in tabsMedia.GetComponentsInChildren<LoadedMediaDriverTabsTab>()) // each caption on its tab
				Assert.True(((RectTransform)tab.transform).GetWorldRect().Contains(tab.GetComponentInChildren<TextFieldBase>().rectTransform.GetWorldRect().center));

			// Moving to tab 2 shows the second media and hides the first.
			tabs.MoveToImage(2);
			Host.Frame();
			Assert.False(first.visible);
			Assert.True(second.visible);

			LoadedMediaDriverTabsTab redTab = tabsMedia.GetComponentsInChildren<LoadedMediaDriverTabsTab>().Single(tab => tab.tabNumber == 1);
			// A click on tab 1 shows its media again and marks that tab selected.
			Host.Click(redTab.gameObject);
			Host.RunFrames(3);
			Assert.True(first.visible);
			Assert.False(second.visible);
			Assert.True(redTab.selected);

			// A click on a disabled tab changes nothing: the first media stays shown.
			tabs.DisableTab(2);
			Host.Click(tabsMedia.GetComponentsInChildren<LoadedMediaDriverTabsTab>().Single(tab => tab.tabNumber == 2).gameObject);
			Host.RunFrames(3);
			Assert.True(first.visible);
		}

		[Fact]
		public void SlideshowMovesForwardAndBackWithItsButtons()
		{
			WriteImage("red.png", 4, 4, (x, y) => RED);
			WriteImage("blue.png", 4, 4, (x, y) => BLUE);
			WriteImage("green.png", 4, 4, (x, y) => new Color32(0, 255, 0, 255));
			// Three slides in XML order; the slideshow has no animation, so each move shows at
			// once.
			File.WriteAllText(Location.xmlsPath + "show.xml", "<tabsDisplay><tabs>" +
				"<tab><title>Red</title><media><file>red.png</file></media></tab>" +
				"<tab><title>Blue</title><media><file>blue.png</file></media></tab>" +
				"<tab><title>Green</title><media><file>green.png</file></media></tab></tabs></tabsDisplay>");
			LoadedMedia media = Media("<media type=\"slideshow\" slideshow_animation_type=\"none\" width=\"400\" height=\"300\"><file>show.xml</file></media>");
			((RectTransform)media.transform).sizeDelta = new Vector2(800, 600);
			// At the start only the first slide, red, is shown.
			Assert.True(Ready(media));
			LoadedMedia red = media.GetComponentsInChildren<LoadedMedia>().Single(slide => slide.xml.GetString("file") == "red.png");
			LoadedMedia blue = media.GetComponentsInChildren<LoadedMedia>().Single(slide => slide.xml.GetString("file") == "blue.png");
			Assert.True(red.visible);
			Assert.False(blue.visible);

			// Each button clicked where it shows: the two button areas lie apart, neither covers the other.
			foreach (string area in new[] { "Right Button Container", "Left Button Container" })
			{
				Transform container = media.GetComponentsInChildren<Transform>().Single(t => t.name == area);
				Host.Click(container.GetComponentInChildren<Zalnonex.Platform.UserInterface.Buttons.ButtonBase>().gameObject);
				Host.RunFrames(3);
				Assert.Equal(area == "Left Button Container", red.visible);
				Assert.Equal(area == "Right Button Container", blue.visible);
			}
		}

		[Fact]
		public void ZoompanZoomsToTheTargetOfTheHighlightedBranchAndBack()
		{
			WriteImage("machine.png", 200, 100, (x, y) => BLUE);
			// The media node comes from a page whose branch gives a zoom_scale of 3; the
			// zoom_target control points at branch 1.
			LoadedMedia media = Media(XmlNodeExtensions.Create("<page interaction_type=\"zoompan\"><media width=\"200\" height=\"100\"><file>machine.png</file>" +
				"<control type=\"zoom_target\" branch=\"1\" x=\"20\" y=\"10\" width=\"50\" height=\"40\"/></media>" +
				"<branch zoom_scale=\"3\"><title>Pump</title></branch></page>").SelectSingleNode("media"));
			Assert.True(Ready(media));
			Transform container = media.GetComponentsInChildren<Transform>().First(t => t.name == "Container");

			// Highlighting branch 1 scales the Container to 3 within 30 frames, and unhighlighting
			// brings it back to 1.
			media.HighlightBranch(1, false);
			Host.RunFrames(30);
			Assert.Equal(3f, container.localScale.x, 2);
			media.UnhighlightAllBranches();
			Host.RunFrames(30);
			Assert.Equal(1f, container.localScale.x, 2);
		}

		[Fact]
		public void FocusZoomsIntoItsControlAndFadesTheRest()
		{
			WriteImage("machine.png", 200, 100, (x, y) => BLUE);
			// A focus control gives the media a focus-zoom driver, which scales the Container past
			// 1.5 and sets a rectangle mask on the material for the fade.
			LoadedMedia media = Media("<media width=\"200\" height=\"100\"><file>machine.png</file><control type=\"focus\" ID=\"1\" x=\"50\" y=\"25\" width=\"50\" height=\"25\"/></media>");
			Assert.True(Ready(media));
			Host.RunFrames(10);

			Assert.NotNull(media.GetComponent<LoadedMediaDriverFocusZoom>());
			Assert.True(media.GetComponentsInChildren<Transform>().First(t => t.name == "Container").localScale.x > 1.5f);
			Assert.True(media.material.GetFloat("_rectMaskWidth") > 0f);
		}

		// engine.xml: the two views of an x-ray or reveal media, the outside (red) and the inside (blue).
		void WriteOutsideAndInsideViews()
		{
			// Both views are 200 by 100, the same size as the media that shows them.
			WriteImage("outside.png", 200, 100, (x, y) => RED);
			WriteImage("inside.png", 200, 100, (x, y) => BLUE);
			File.WriteAllText(Location.xmlsPath + "engine.xml", "<tabsDisplay><tabs>" +
				"<tab><title>Outside</title><media><file>outside.png</file></media></tab>" +
				"<tab><title>Inside</title><media><file>inside.png</file></media></tab></tabs></tabsDisplay>");
		}

		[Fact]
		public void XrayLaysTheInsideViewUnderAWindowOverTheOutsideView()
		{
			WriteOutsideAndInsideViews();
			// The x-ray window is 40 by 30 and cannot be moved.
			LoadedMedia media = Media("<media type=\"xray\" width=\"200\" height=\"100\" xray_width=\"40\" xray_height=\"30\" xray_movable=\"false\"><file>engine.xml</file></media>");
			Assert.True(Ready(media));
			Host.RunFrames(2);

			RawImage Mask(string name) => media.GetComponentsInChildren<RawImage>().Single(image => image.name == name);
			var inside = (Texture2D)Mask("Interior View Mask").texture;
			var outside = (Texture2D)Mask("Exterior View Mask").texture;
			// At the centre (100, 50) the inside view shows and the outside one is clear; at (5,
			// 5), outside the window, it is the other way round.
			Assert.True(inside.GetPixel(100, 50).a > 0.5f && outside.GetPixel(100, 50).a < 0.5f);
			Assert.True(inside.GetPixel(5, 5).a < 0.5f && outside.GetPixel(5, 5).a > 0.5f);
			// The window is captioned with the inside view's tab title.
			Assert.Contains(media.GetComponentsInChildren<TextFieldBase>(), field => field.text == "Inside");
		}

		[Fact]
		public void RevealDividerDraggedShiftsTheMasksBetweenTheViews()
		{
			WriteOutsideAndInsideViews();
			// The divider starts at x 100 of the 200-wide media and may be dragged.
			LoadedMedia media = Media("<media type=\"reveal\" width=\"200\" height=\"100\" reveal_x=\"100\" reveal_movable=\"true\"><file>engine.xml</file></media>");
			Assert.True(Ready(media));
			Host.RunFrames(2);
			RawImage inside = media.GetComponentsInChildren<RawImage>().Single(image => image.name == "Interior View Mask");
			Transform divider = media.GetComponentInChildren<LoadedMediaDriverRevealSlider>().transform;
			float dividerX = divider.position.x, maskX = inside.uvRect.x;

			// The drag runs 100 to the left at y 600, the height of the centre of a 200 by 100
			// media shown as in the hotspot test.
			Host.Drag(new Vector2(dividerX, 600f), new Vector2(dividerX - 100f, 600f));
			Host.RunFrames(5);
			// The divider follows the drag, ending between 50 and 100 to the left of where it
			// began, and the interior mask's uv offset grows.
			Assert.InRange(divider.position.x, dividerX - 100f, dividerX - 50f);
			Assert.True(inside.uvRect.x > maskX);
		}

		[Fact]
		public void CollageShowsEachImageWithItsCaption()
		{
			WriteImage("red.png", 4, 4, (x, y) => RED);
			WriteImage("blue.png", 4, 4, (x, y) => BLUE);
			File.WriteAllText(Location.xmlsPath + "parts.xml", "<tabsDisplay><tabs>" +
				"<tab><title>Casing</title><media><file>red.png</file></media></tab>" +
				"<tab><title>Impeller</title><media><file>blue.png</file></media></tab></tabs></tabsDisplay>");
			LoadedMedia media = Media("<media type=\"collage\" width=\"400\" height=\"200\"><file>parts.xml</file></media>");
			Assert.True(Ready(media));

			// Each cell holds its tab's image in XML order; the parent media itself and empty
			// texts are left out.
			Assert.Equal(new[] { "red.png", "blue.png" }, media.GetComponentsInChildren<LoadedMedia>().Where(cell => cell != media).Select(cell => cell.xml.GetString("file")));
			Assert.Equal(new[] { "Casing", "Impeller" }, media.GetComponentsInChildren<TextFieldBase>().Select(field => field.text).Where(text => text != ""));
		}

		[Fact]
		public void ThreeDModelTheStandInCannotLoadShowsYellow()
		{
			// A model file of three bytes in the win folder cannot be loaded, so the media shows
			// yellow, within 1 on each channel.
			Directory.CreateDirectory(Location.graphicsPath + "pump3d/win");
			File.WriteAllBytes(Location.graphicsPath + "pump3d/win/pump3d", new byte[] { 1, 2, 3 });
			LoadedMedia media = Media("<media type=\"3d\" width=\"100\" height=\"125\"><file>pump3d</file></media>");
			Assert.True(Ready(media));

			AssertColor(new Color32(255, 235, 4, 255), ((Texture2D)media.texture).GetPixel(10, 10), 1);
		}

		[Fact]
		public void TableLaysOutItsCellsInRowsAndColumnsWithSpans()
		{
			// Columns of 100 and 50 make the table 150 wide. A header that spans both columns is
			// followed by two rows of two cells.
			File.WriteAllText(Location.xmlsPath + "prices.xml",
				"<table><col width=\"100\"/><col width=\"50\"/>" +
				"<tr><th colspan=\"2\"><text>Prices</text></th></tr>" +
				"<tr><td><text>Pump</text></td><td class=\"highlight\"><text>12</text></td></tr>" +
				"<tr><td><text>Valve</text></td><td><text>3</text></td></tr></table>");
			LoadedMedia media = Media("<media type=\"table\"><file>prices.xml</file></media>");
			Assert.True(Ready(media));

			LoadedMediaDriverTableCell[] cells = media.GetComponentsInChildren<LoadedMediaDriverTableCell>();
			// Six cells: the header, a placeholder for the column it spans, and four body cells.
			Assert.Equal(6, cells.Length);
			Assert.True(cells[1].isSpanPlaceholder);
			Rect header = ((RectTransform)cells[0].transform).rect;
			RectTransform pump = (RectTransform)cells[2].transform, price = (RectTransform)cells[3].transform, valve = (RectTransform)cells[4].transform;
			// The header spans both columns, so it is at least as wide as the two, less 1 for
			// rounding.
			Assert.True(header.width > pump.rect.width + price.rect.width - 1f);
			Assert.True(price.localPosition.x > pump.localPosition.x);
			Assert.True(valve.localPosition.y < pump.localPosition.y);
			Assert.True(price.rect.width < pump.rect.width);
			Assert.Equal(150f, media.textureSize.x, 0);
		}

		[Fact]
		public void MotionJpegReaderReadsTheFramesOfAnAviAndTheyDecode()
		{
			// Three solid 8 by 4 JPEG frames at 40000 µs each, which gives 1000000 / 40000 = 25
			// frames per second.
			byte[][] frames = { Jpeg(RED), Jpeg(BLUE), Jpeg(new Color32(0, 255, 0, 255)) };
			MotionJpegVideo video = MotionJpegVideoReader.Parse(Avi(frames, 8, 4, 40000));

			Assert.Equal(3, video.frameCount);
			Assert.Equal(25f, video.frameRate);
			Assert.Equal(8, video.width);
			Assert.Equal(4, video.height);
			var texture = new Texture2D(2, 2);
			Assert.True(texture.LoadImage(video.frames[1]));
			// Frame 1 decodes to blue within 8 on each channel, since JPEG is lossy.
			AssertColor(BLUE, texture.GetPixel(4, 2), 8);
		}

		[Fact]
		public void MotionJpegVideoPlaysItsFramesInTheMedia()
		{
			// The clip is three JPEGs one after another with no container around them: red, then
			// blue twice.
			File.WriteAllBytes(Location.graphicsPath + "clip.mjpg", Jpeg(RED).Concat(Jpeg(BLUE)).Concat(Jpeg(BLUE)).ToArray());
			// auto_start is false, so the first frame, red, stays until Play is called.
			LoadedMedia media = Media("<media auto_start=\"false\"><file>clip.mjpg</file></media>");
			Assert.True(Ready(media));
			var video = Assert.IsType<LoadedMediaDriverVideo>(media.GetComponent<LoadedMediaDriver>());
			Host.Frame();
			AssertColor(RED, ((Texture2D)media.texture).GetPixel(4, 2), 8);

			video.Play();
			// Ten frames of 0.05 s are 0.5 s; frames 2 and 3 are both blue, so whichever of them
			// shows passes.
			Host.RunFrames(10, 0.05f);
			AssertColor(BLUE, ((Texture2D)media.texture).GetPixel(4, 2), 8);
		}

		[Fact]
		public void VideoThePlayerCannotDecodeShowsTheError()
		{
			// Four bytes that are no video the player can decode; the driver reports this in its
			// error message.
			File.WriteAllBytes(Location.graphicsPath + "clip.mp4", new byte[] { 0, 0, 0, 24 });
			LoadedMedia media = Media("<media><file>clip.mp4</file></media>");
			Assert.True(Ready(media));

			Assert.Contains("cannot decode", media.GetComponent<LoadedMediaDriver>().errorMessage);
		}

		[Fact]
		public void HotspotClickRaisesTheHotspotEvent()
		{
			WriteImage("machine.png", 200, 100, (x, y) => BLUE);
			LoadedMedia media = Media("<media width=\"200\" height=\"100\"><file>machine.png</file>" +
				"<control ID=\"3\" x=\"20\" y=\"10\" width=\"60\" height=\"40\" shape=\"rectangle\"/></media>");
			Control clicked = null;
			media.OnControlClickHotspot += target => clicked = target;
			Assert.True(Ready(media));
			Host.Frame();

			// The media is shown at twice its XML size, centred on the screen; the control lies over its part of the image.
			Control control = media.GetComponentInChildren<Control>();
			// The media is 400 by 200 on screen with its top left at (600, 700). The control at
			// (20, 10), 60 by 40, doubles to x 600 + 40 = 640, 120 by 80, with its top at 700 - 20
			// = 680 and its bottom at 600.
			Assert.Equal(new Rect(600 + 40, 700 - 20 - 80, 120, 80), ((RectTransform)control.transform).GetWorldRect());
			Host.Click(control.gameObject);
			Host.RunFrames(3);

			Assert.Same(control, clicked);
			// The idNumber comes from the control's ID attribute, 3.
			Assert.Equal(3, clicked.idNumber);
		}

		[Fact]
		public void MagnifierZoomsInOnAClickAndOutOnTheNext()
		{
			WriteImage("machine.png", 200, 100, (x, y) => BLUE);
			// The magnifier zooms on a click and out on the next, with no delay and 0.1 s times,
			// so 30 frames are enough for each change.
			LoadedMedia media = Media("<media width=\"200\" height=\"100\"><file>machine.png</file><control type=\"magnifier\" shape=\"circle\" x=\"20\" y=\"10\" " +
				"width=\"40\" height=\"40\" zoom_scale=\"2\" zoom_in_trigger=\"clicked\" zoom_out_trigger=\"clicked\" zoom_delay_time=\"0\" zoom_border_time=\"0.1\" zoom_time=\"0.1\" visibility=\"always\"/></media>");
			Assert.True(Ready(media));
			Host.Frame();
			// The search includes inactive objects, since the zoom container may not be active
			// before the first click.
			Transform zoom = media.GetComponentsInChildren<Transform>(true).Single(t => t.name == "Zoom Container");
			Assert.Equal(0f, zoom.GetComponent<CanvasGroup>().alpha);

			Host.Click(media.GetComponentInChildren<Control>().gameObject);
			Host.RunFrames(30);
			Assert.Equal(1f, zoom.GetComponent<CanvasGroup>().alpha);
			Assert.True(zoom.localScale.x > 0f);
			Host.Click(media.GetComponentInChildren<Control>().gameObject);
			Host.RunFrames(30);
			Assert.Equal(0f, zoom.GetComponent<CanvasGroup>().alpha);
		}

		[Fact]
		public void CalloutsOfTheMediaAppearWithTheirText()
		{
			WriteImage("machine.png", 200, 100, (x, y) => BLUE);
			LoadedMedia media = Media("<media width=\"200\" height=\"100\"><file>machine.png</file>" +
				"<labels textX=\"50\" textY=\"20\"><variable>pump</variable><value>Pump</value></labels></media>");
			Assert.True(Ready(media));
			Host.RunFrames(2);

			Callout callout = Assert.Single(media.GetComponentsInChildren<Callout>());
			Assert.Equal("pump", callout.name);
			Assert.Equal("Pump", callout.text);
			media.ModifyCallout("pump", "Pump 2");
			Assert.Equal("Pump 2", callout.text);
		}

		[Fact]
		public void HoverShowsTheAltTextAndZoomButtonsThatOpenTheirWindows()
		{
			WriteImage("machine.png", 200, 100, (x, y) => BLUE);
			// The control of 60 by 30 sits at x 140, y 0, in the top right corner of the 200-wide
			// media.
			LoadedMedia media = Media("<media width=\"200\" height=\"100\"><file>machine.png</file>" +
				"<control ID=\"3\" x=\"140\" y=\"0\" width=\"60\" height=\"30\" shape=\"rectangle\"/>" +
				"<accessibility><label><text>A blue machine</text></label></accessibility></media>");
			Control clicked = null;
			media.OnControlClickHotspot += target => clicked = target;
			Assert.True(Ready(media));
			// The buttons are hidden until the mouse is over the media.
			CanvasGroup buttons = media.GetComponentsInChildren<CanvasGroup>().Single(group => group.name == "Buttons");
			Assert.Equal(0f, buttons.alpha);

			// (800, 600) is the centre of the media, which is 400 by 200 on screen with its top
			// left at (600, 700).
			Host.MoveMouse(new Vector2(800, 600));
			Host.RunFrames(2);
			Assert.Equal(1f, buttons.alpha);
			// The media's own control in its top right corner takes its click while the buttons show.
			Host.Click(media.GetComponentInChildren<Control>().gameObject);
			Host.RunFrames(3);
			Assert.NotNull(clicked);
			Host.MoveMouse(new Vector2(995f, 705f)); // on the way up to the buttons, between them and the media
			Host.RunFrames(2);
			Assert.Equal(1f, buttons.alpha);

			// The last button opens the alt-text window, which shows the accessibility label.
			Host.Click(buttons.transform.GetChild(buttons.transform.childCount - 1).gameObject);
			Host.RunFrames(3);
			var altTextWindow = UnityEngine.Object.FindObjectsByType<Zalnonex.Platform.UserInterface.Windows.AltTextWindow>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Single();
			Assert.Contains(altTextWindow.GetComponentsInChildren<TextFieldBase>(), field => field.text == "A blue machine");
			// The window is removed and the mouse moved back over the media so the buttons show
			// for the next click.
			UnityEngine.Object.Destroy(altTextWindow.gameObject);
			Host.MoveMouse(new Vector2(700, 600));
			Host.RunFrames(2);

			// The first button opens the zoom window, which takes the media into itself and leaves
			// a LoadedMediaDummy under the canvas.
			Host.Click(buttons.transform.GetChild(0).gameObject);
			Host.RunFrames(3);
			var zoomWindow = UnityEngine.Object.FindObjectsByType<Zalnonex.Platform.UserInterface.Windows.ZoomWindow>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Single();
			Assert.Same(zoomWindow, media.GetComponentInParent<Zalnonex.Platform.UserInterface.Windows.ZoomWindow>());
			Assert.NotNull(_canvas.GetComponentInChildren<LoadedMediaDummy>());
			// The window keeps its themed size, so the media shows at its full size; zoomed in, a drag moves it.
			Host.RunFrames(3); // the window starts zoomed to fit
			// At full size the 200-wide media is 400 wide; zooming in doubles that to 800, and a
			// drag of 50 to the left moves it left.
			Assert.Equal(400f, ((RectTransform)media.transform).GetWorldRect().width, 0);
			MainRun.Click("Zoom in");
			Rect zoomed = ((RectTransform)media.transform).GetWorldRect();
			Assert.Equal(800f, zoomed.width, 0);
			Host.Drag(zoomed.center, zoomed.center - new Vector2(50f, 0f));
			Host.RunFrames(3);
			Assert.True(((RectTransform)media.transform).GetWorldRect().x < zoomed.x);
		}

		/// <summary>
		/// An 8 by 4 picture, 32 pixels of one colour, encoded as JPEG at quality 100.
		/// </summary>
		static byte[] Jpeg(Color32 color)
		{
			var texture = new Texture2D(8, 4, TextureFormat.RGBA32, false);
			texture.SetPixels32(Enumerable.Repeat(color, 32).ToArray());
			return texture.EncodeToJPG(100);
		}

		// An AVI with a main header and one movi chunk per frame.
		static byte[] Avi(byte[][] frames, int width, int height, int microSecondsPerFrame)
		{
			// A chunk is the four-byte ASCII id, the body's length as four bytes from
			// BitConverter, the body, and one pad byte when the length is odd. A 5-byte body gives
			// 4 + 4 + 5 + 1 = 14 bytes.
			static byte[] Chunk(string id, byte[] body) =>
				Encoding.ASCII.GetBytes(id).Concat(BitConverter.GetBytes(body.Length)).Concat(body).Concat(new byte[body.Length & 1]).ToArray();
			// A LIST chunk whose body begins with its four-letter type.
			static byte[] List(string type, byte[] body) => Chunk("LIST", Encoding.ASCII.GetBytes(type).Concat(body).ToArray());
			// The 56-byte main header is left zero apart from microseconds per frame at offset 0,
			// total frames at 16, width at 32 and height at 36.
			var avih = new byte[56];
			BitConverter.GetBytes(microSecondsPerFrame).CopyTo(avih, 0);
			BitConverter.GetBytes(frames.Length).CopyTo(avih, 16);
			BitConverter.GetBytes(width).CopyTo(avih, 32);
			BitConverter.GetBytes(height).CopyTo(avih, 36);
			// Each frame becomes a 00dc chunk, the video data of stream 0.
			byte[] movi = frames.SelectMany(frame => Chunk("00dc", frame)).ToArray();
			byte[] body = Encoding.ASCII.GetBytes("AVI ").Concat(List("hdrl", Chunk("avih", avih))).Concat(List("movi", movi)).ToArray();
			// The RIFF chunk with the form type "AVI " holds the header list and then the movi
			// list.
			return Chunk("RIFF", body);
		}
	}
}
