// TextFieldBase hands its alignment, font style and markdown to the TextMesh Pro text it shows, and reports a
// preferred size (as a layout element) that follows the text.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.Tests.Drawing
{
	public class TextFieldTests
	{
		public TextFieldTests() => Host.Reset();

		/// <summary>
		/// Builds canvas › holder (width × 100) › text field, so the field has a parent rect of the
		/// given width.
		/// </summary>
		static TextFieldBase Make(float width)
		{
			var canvas = new GameObject("canvas");
			canvas.AddComponent<RectTransform>();
			canvas.AddComponent<Canvas>();
			var holder = new GameObject("holder");
			holder.transform.SetParent(canvas.transform, false);
			holder.AddComponent<RectTransform>().sizeDelta = new Vector2(width, 100f);
			var go = new GameObject("text field");
			go.transform.SetParent(holder.transform, false);
			return go.AddComponent<TextFieldBase>();
		}

		[Fact]
		public void TextFieldShowsItsAlignmentStyleAndMarkdown()
		{
			TextFieldBase textField = Make(400f);
			textField.align = TextFieldAlign.Right;
			textField.valign = TextFieldVerticalAlign.Middle;
			textField.fontStyle = TextFieldFontStyle.BoldUnderline;
			textField.text = "Read [b]this[/b] in [the guide](https://example.org/guide)";
			Host.Frame();

			TextMeshProUGUI shown = textField.textMeshProUGuiComponent;
			// TextMesh Pro alignment flags: 0x04 is horizontal Right and 0x200 is vertical Middle.
			Assert.Equal(0x04 | 0x200, (int)shown.alignment); // right, middle
			Assert.Equal(FontStyles.Bold | FontStyles.Underline, shown.fontStyle);
			// [b] becomes <b>, and a markdown link becomes a TMP <link> whose id is the target and
			// whose label is underlined.
			Assert.Equal("Read <b>this</b> in <link=\"https://example.org/guide\"><u>the guide</u></link>", shown.text);
			Assert.True(shown.richText);
			// The parsed text drops every tag and keeps only what is shown.
			Assert.Equal("Read this in the guide", shown.GetParsedText());
			Assert.Equal(1, textField.linkCount);
		}

		[Fact]
		public void PreferredWidthGrowsWithTheTextAndWrappedTextGrowsInHeight()
		{
			TextFieldBase textField = Make(300f);
			textField.text = "Short";
			Host.Frame();
			// Preferred width of the short text on one line.
			float width = LayoutUtility.GetPreferredWidth(textField.rectTransform);
			textField.text = "Short, and then a good deal longer";
			Host.Frame();
			// The longer text is 34 characters against 5, so its preferred width must be more than
			// three times as large.
			Assert.True(LayoutUtility.GetPreferredWidth(textField.rectTransform) > width * 3f);

			textField.multiline = true;
			Host.Frame();
			float height = LayoutUtility.GetPreferredHeight(textField.rectTransform);
			// The appended text cannot fit on one line of a 300-wide field, so with multiline set
			// it wraps.
			textField.text += ", so long that it has to wrap onto more lines in a field this narrow";
			Host.Frame();
			// Wrapping onto more lines must raise the preferred height by more than half.
			Assert.True(LayoutUtility.GetPreferredHeight(textField.rectTransform) > height * 1.5f);
		}

		[Fact]
		public void LinkIsFoundAtItsPlaceOnTheScreenAndNowhereElse()
		{
			TextFieldBase textField = Make(600f);
			textField.text = "See [the glossary](term1) for more";
			Host.Frame();

			// Screen rect of link 0, the only link in the text.
			Rect linkRect = textField.GetFocusRects(0, out int sortingOrder)[0];
			Rect fieldRect = textField.rectTransform.GetWorldRect();
			// The link must have a real width yet cover less than half of the 600-wide field.
			Assert.True(linkRect.width > 0f && linkRect.width < fieldRect.width / 2f, linkRect + " in " + fieldRect);
			// The centre of the link's rect maps back to the link's text.
			Assert.Equal("the glossary", textField.GetLinkText(linkRect.center));
			// Forty units to the right of the link's end lies in the plain text after it, which
			// has no link.
			Assert.Null(textField.GetLinkText(new Vector2(linkRect.xMax + 40f, linkRect.center.y)));
		}
	}
}
