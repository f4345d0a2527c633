/*
 * Builds a square category badge at runtime. Start adds a 220 by 220 frame anchored at the top
 * left, with a white image and an overlap layout, and then attaches one block made by
 * MakeSrgBlock. MakeSrgBlock finds the category by id among the category nodes of localThemeXml
 * and paints a vertical gradient from that category's color. On top of the gradient it stacks the
 * id's first two letters, a thin white rule and the category's display text. fullThemeXml,
 * localThemeXml and categoryId have public setters and private getters, so the creator must assign
 * them before Start runs.
 */
using System.Xml;
using Zalnonex.Platform.Core;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface
{
	public class SrgCategoryIcon : MonoBehaviour, IThemed
	{
		private XmlNode _fullThemeXml;

		public XmlNode fullThemeXml
		{
			private get {
				return _fullThemeXml;
			}
			set {
				_fullThemeXml = value;
			}
		}

		private XmlNode _localThemeXml;

		public XmlNode localThemeXml
		{
			private get {
				return _localThemeXml;
			}
			set {
				_localThemeXml = value;
			}
		}

		private string _categoryId;

		public string categoryId
		{
			private get {
				return _categoryId;
			}
			set {
				_categoryId = value;
			}
		}

		/// <summary>
		/// Badge size in units, used for the outer frame, the inner block and the rule's width.
		/// </summary>
		private const float WIDTH = 220f;
		private const float HEIGHT = 220f;

		/// <summary>
		/// Start calls this first, so the theme nodes are checked before any component is built;
		/// categoryId is not checked here.
		/// </summary>
		private void VerifyDependencies() {
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
		}

		private void Awake() {
		}

		// Use this for initialization
		private void Start() {
			VerifyDependencies();

			RectTransform rectTransformComponent = gameObject.AddComponent<RectTransform>();
			// Anchors and pivot sit at the top-left corner, so the badge is placed from its
			// parent's top-left corner.
			rectTransformComponent.anchorMin = new Vector2(0, 1);
			rectTransformComponent.anchorMax = new Vector2(0, 1);
			rectTransformComponent.pivot = new Vector2(0, 1);
			rectTransformComponent.sizeDelta = new Vector2(WIDTH, HEIGHT);

			RawImage rawImageComponent = gameObject.AddComponent<RawImage>();
			rawImageComponent.color = new Color(1.0f, 1.0f, 1.0f);

			OverlapLayoutGroup overlapLayoutGroupComponent = gameObject.AddComponent<OverlapLayoutGroup>();
			overlapLayoutGroupComponent.padding = new RectOffset(2, 2, 2, 2);

			GameObject srgIcon = MakeSrgBlock(categoryId);
			// Passing false keeps the block's local size and position instead of preserving its
			// world placement.
			srgIcon.transform.SetParent(gameObject.transform, false);
		}

		private GameObject MakeSrgBlock(string categoryId) {
			GameObject block = new GameObject("SRG Info Icon");

			RectTransform rectTransformComponent = block.AddComponent<RectTransform>();
			rectTransformComponent.sizeDelta = new Vector2(WIDTH, HEIGHT);

			VerticalLayoutGroup verticalLayoutGroupComponent = block.AddComponent<VerticalLayoutGroup>();
			verticalLayoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
			verticalLayoutGroupComponent.childControlWidth = true;
			verticalLayoutGroupComponent.childControlHeight = true;
			verticalLayoutGroupComponent.childForceExpandWidth = true;
			verticalLayoutGroupComponent.childForceExpandHeight = false;
			verticalLayoutGroupComponent.spacing = 4;
			verticalLayoutGroupComponent.padding = new RectOffset(10, 10, 10, 10);

			// The fill stays black if no category node matches the id.
			Color color = new Color(0f, 0f, 0f);

			// An empty id becomes "??" so that both Substring calls below find two characters, and
			// the theme lookups then search for a category with id "??".
			if (categoryId == "") {
				categoryId = "??";
			}

			// Only the first node with a matching id is used, so later duplicates are ignored.
			foreach (XmlNode node in localThemeXml.SelectNodes("category")) {
				if (node.GetString("id") == categoryId) {
					color = node.GetColor("color");
					break;
				}
			}

			// The second gradient color is the category color passed through Blend with white at
			// 0.5.
			Color color2 = color.Blend(new Color(1f, 1f, 1f), 0.5f);

			// The texture is 2 pixels wide and 220 high, matching HEIGHT, and holds a vertical
			// gradient from color to color2.
			Texture2D texture2D = new Texture2D(2, 220);
			texture2D.MakeVerticalGradient(color, color2);

			RawImage rawImageComponent = block.AddComponent<RawImage>();
			rawImageComponent.texture = texture2D;

			// The vertical layout stacks children in the order they are parented: letters first,
			// then the rule, then the description.
			GameObject section0 = new GameObject();
			section0.transform.SetParent(block.gameObject.transform, false);
			TextFieldBase textFieldBase0 = section0.AddComponent<TextFieldBase>();
			textFieldBase0.align = TextFieldAlign.Center;
			textFieldBase0.halign = TextFieldHorizontalAlign.Center;
			textFieldBase0.valign = TextFieldVerticalAlign.Middle;
			textFieldBase0.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			textFieldBase0.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			textFieldBase0.rectTransform.pivot = new Vector2(0.5f, 0.5f);
			textFieldBase0.rectTransform.anchoredPosition = new Vector2(0, 0f);
			textFieldBase0.color = new Color(1f, 1f, 1f);
			textFieldBase0.fontSize = 55;
			textFieldBase0.fontStyle = TextFieldFontStyle.Bold;

			// The id must have at least two characters, and only the first two are shown. For
			// example, "AB" gives "A<size=66%>B</size>", with the second letter wrapped in a size
			// tag at 66%.
			string categoryLetters = categoryId.Substring(0, 1) + "<size=66%>" + categoryId.Substring(1, 1) + "</size>";

			textFieldBase0.text = categoryLetters;

			GameObject hr = new GameObject("HR");
			hr.transform.SetParent(block.gameObject.transform, false);
			RectTransform rectTransformComponent1 = hr.AddComponent<RectTransform>();
			rectTransformComponent1.sizeDelta = new Vector2(WIDTH, 2);

			// The layout group controls child height, so this 2-unit minimum and preferred height
			// is what makes the rule a thin line; its width stretches across the block inside the
			// 10-unit padding.
			LayoutElement layoutElement = hr.AddComponent<LayoutElement>();
			layoutElement.minHeight = 2;
			layoutElement.preferredHeight = 2;

			RawImage rawImageComponent1 = hr.AddComponent<RawImage>();
			rawImageComponent1.color = new Color(1f, 1f, 1f);

			// This stays empty when no category matches, which leaves the lower text blank.
			string displayText = "";

			// This repeats the same id match as the color lookup, taking display_text from the
			// first matching node.
			foreach (XmlNode node in localThemeXml.SelectNodes("category")) {
				if (node.GetString("id") == categoryId) {
					displayText = node.GetString("display_text");
					break;
				}
			}
			GameObject section1 = new GameObject();
			section1.transform.SetParent(block.gameObject.transform, false);
			TextFieldBase textFieldBase1 = section1.AddComponent<TextFieldBase>();
			textFieldBase1.align = TextFieldAlign.Left;
			textFieldBase1.halign = TextFieldHorizontalAlign.Left;
			textFieldBase1.valign = TextFieldVerticalAlign.Middle;
			textFieldBase1.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			textFieldBase1.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			textFieldBase1.rectTransform.pivot = new Vector2(0.5f, 0.5f);
			textFieldBase1.rectTransform.anchoredPosition = new Vector2(0, 0f);
			textFieldBase1.color = new Color(1f, 1f, 1f);
			textFieldBase1.fontSize = 12;
			textFieldBase1.text = displayText;
			textFieldBase1.multiline = true;

			return block;
		}
	}
}
