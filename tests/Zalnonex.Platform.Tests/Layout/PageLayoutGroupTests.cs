// Page layout groups place the page's text and media panels inside the theme's content rectangle; the media
// panel's own groups fit the media into the panel, keep their aspect ratio and report the width they take.
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.PageContentObjects;

namespace Zalnonex.Platform.Tests.Layout
{
	/// <summary>
	/// Each test builds its own layout objects and checks where Unity's layout puts them once host
	/// frames have run.
	/// </summary>
	public class PageLayoutGroupTests
	{
		/// <summary>
		/// A test component that caps a child's size through ISizeLimited; its aspect ratio follows
		/// maxSize, so a 100 by 100 cap gives 1.
		/// </summary>
		class SizeLimited : MonoBehaviour, ISizeLimited
		{
			public Vector2 maxSize { get; set; }
			public float aspectRatio => maxSize.x / maxSize.y;
		}

		/// <summary>
		/// The whole theme parsed from the modern_v2 resource; xUnit builds the class anew for each
		/// test, so each test gets its own copy.
		/// </summary>
		readonly XmlNode _theme;

		public PageLayoutGroupTests()
		{
			Host.Reset();
			_theme = XmlNodeExtensions.Create(Resources.Load<TextAsset>("modern_v2").text, false);
		}

		/// <summary>
		/// A bare UI child whose size, as the layout groups see it, is the preferred width and
		/// height on its LayoutElement.
		/// </summary>
		static GameObject Item(float width, float height)
		{
			var item = new GameObject("item");
			item.AddComponent<RectTransform>();
			LayoutElement layoutElement = item.AddComponent<LayoutElement>();
			layoutElement.preferredWidth = width;
			layoutElement.preferredHeight = height;
			return item;
		}

		/// <summary>
		/// World corners 0 and 2 are the bottom left and the top right, so the rectangle includes
		/// any scaling of the parents.
		/// </summary>
		static Rect WorldRect(Component component)
		{
			var corners = new Vector3[4];
			((RectTransform)component.transform).GetWorldCorners(corners);
			return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
		}

		/// <summary>
		/// Each edge may be half a unit outside for rounding, so an edge at -760.3 still counts as
		/// inside -760.
		/// </summary>
		static bool Inside(Rect inner, Rect outer)
			=> inner.xMin >= outer.xMin - 0.5f && inner.xMax <= outer.xMax + 0.5f && inner.yMin >= outer.yMin - 0.5f && inner.yMax <= outer.yMax + 0.5f;

		[Fact]
		public void VerticalPageGroupStacksTextOverMediaInsideTheContentRectangle()
		{
			XmlNode content = _theme.SelectSingleNode("template_component/content");
			var page = new GameObject("page");
			page.AddComponent<RectTransform>().sizeDelta = new Vector2(1600f, 1200f);
			var textPanel = new GameObject("text");
			textPanel.transform.SetParent(page.transform, false);
			LayoutPanelText text = textPanel.AddComponent<LayoutPanelText>();
			text.fullThemeXml = _theme;
			text.localThemeXml = content;
			var mediaPanel = new GameObject("media");
			mediaPanel.transform.SetParent(page.transform, false);
			LayoutPanelMedia media = mediaPanel.AddComponent<LayoutPanelMedia>();
			// One frame runs with both panels still empty, before they receive their items.
			Host.Frame();
			text.AddItem(Item(600f, 200f));
			media.AddItem(Item(800f, 600f));

			// The group is added only once both panels hold their items, and its spacing and
			// content rectangle come from the theme's content node.
			PageVerticalLayoutGroup group = page.AddComponent<PageVerticalLayoutGroup>();
			group.spacing = content.GetFloat("center_margin");
			group.childAlignment = TextAnchor.MiddleCenter;
			group.contentRectangle = content.GetRect("content_rectangle");
			group.layoutPanelMedia = mediaPanel;
			group.layoutPanelText = textPanel;
			group.layout = PageVerticalLayoutGroup.Layout.TextAtTop;
			media.layoutGroupType = LayoutPanelMedia.LayoutGroupType.Horizontal;
			Assert.True(Host.RunUntil(() => group.layoutComplete, 5f));

			// The page is 1600 by 1200 and centred on the origin, so its top left is (-800, 600).
			// Going 40 across and 130 down gives xMin -760 and yMax 470, and a size of 1520 by 900
			// gives xMax 760 and yMin -430.
			Rect contentRectangle = new Rect(-760f, -430f, 1520f, 900f); // (40, 130) from the page's top left
			Rect textRect = WorldRect(text), mediaRect = WorldRect(media);
			Assert.True(Inside(textRect, contentRectangle), textRect.ToString());
			Assert.True(Inside(mediaRect, contentRectangle), mediaRect.ToString());
			// With the text at the top, the text's bottom edge lies at least 19 units above the
			// media's top edge: the center_margin spacing, less rounding.
			Assert.True(textRect.yMin >= mediaRect.yMax + 19f, textRect + " over " + mediaRect);
			Assert.True(mediaRect.height > 400f);
		}

		[Fact]
		public void MediaRowShrinksAsAWholeToFitThePanelAndKeepsMaximumSizes()
		{
			var panel = new GameObject("panel");
			panel.AddComponent<RectTransform>().sizeDelta = new Vector2(1000f, 400f);
			LayoutPanelMediaHorizontalLayoutGroup row = panel.AddComponent<LayoutPanelMediaHorizontalLayoutGroup>();
			row.spacing = 20f;
			for (int i = 0; i < 2; i++) Item(400f, 300f).transform.SetParent(panel.transform, false);
			Host.Frame();
			// Two 400-wide items with one 20 gap take 400 + 20 + 400 = 820, which fits in 1000
			// without shrinking.
			Assert.Equal(820f, row.widthAtWidestPoint, 2);

			GameObject third = Item(400f, 300f);
			third.transform.SetParent(panel.transform, false);
			Host.Frame();
			// Three items would need 3 × 400 + 2 × 20 = 1240. The whole row shrinks by 0.8 so that
			// 3 × 320 + 40 = 1000, which makes each item 320 by 240.
			Assert.Equal(1000f, row.widthAtWidestPoint, 2);
			Assert.Equal(new Vector2(320f, 240f), ((RectTransform)third.transform).rect.size);

			third.AddComponent<SizeLimited>().maxSize = new Vector2(100f, 100f);
			// Adding the component alone does not mark the layout dirty, so the panel is marked
			// for rebuild before the next frame.
			LayoutRebuilder.MarkLayoutForRebuild((RectTransform)panel.transform);
			Host.Frame();
			// The 100 by 100 cap keeps the item's 4:3 shape: width 100 and height 100 × 300 / 400
			// = 75.
			Assert.Equal(new Vector2(100f, 75f), ((RectTransform)third.transform).rect.size);
		}

		[Fact]
		public void MediaGridPicksTheColumnsThatShowTheMediaLargest()
		{
			var panel = new GameObject("panel");
			panel.AddComponent<RectTransform>().sizeDelta = new Vector2(1000f, 800f);
			LayoutPanelMediaGridLayoutGroup grid = panel.AddComponent<LayoutPanelMediaGridLayoutGroup>();
			grid.spacing = new Vector2(20f, 20f);
			grid.childAlignment = TextAnchor.MiddleCenter;
			var items = new GameObject[4];
			for (int i = 0; i < 4; i++)
			{
				items[i] = Item(400f, 300f);
				items[i].transform.SetParent(panel.transform, false);
			}
			Host.Frame();

			Rect first = WorldRect(items[0].transform), second = WorldRect(items[1].transform), third = WorldRect(items[2].transform);
			// Two columns fit at full size: 820 wide and 300 + 20 + 300 = 620 high. One column
			// would need 1260 in height and three columns 1240 in width, and both must shrink, so
			// two columns show the items largest.
			Assert.Equal(new Vector2(400f, 300f), first.size);
			Assert.Equal(first.y, second.y, 2);          // two columns
			Assert.True(third.yMax < first.yMin);        // a second row below
			// The widest row holds two items and one gap: 820.
			Assert.Equal(820f + 0f, grid.widthAtWidestPoint, 2);
		}
	}
}
