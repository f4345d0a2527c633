/*
 * Adds Unity UI components to a GameObject and fills their properties from an XML theme node, and
 * builds two pieces of chrome from them. AddComponent with a node adds the component, then
 * ApplyTheme picks a routine by the component's runtime type; each routine reads child paths of
 * the node and writes them to the component. MakeEarlyAccessText uses that path with subnodes of
 * the caller's theme, while MakeVerticalScrollBar sets fixed colours and geometry with no theme.
 */
using System;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.Extensions {
	public static partial class GameObjectExtensions {
		#region Themed components

		/// <summary>
		/// Adds a component of type T and applies the theme node to it (rect_transform, raw_image_rounded,
		/// raw_image, text_field_base, horizontal/vertical_layout_group, layout_element, outline; an IThemed component
		/// such as Window gets the node as its local theme and the node's document as its full theme).
		/// A null node adds the plain component.
		/// </summary>
		public static T AddComponent<T>(this GameObject instance, XmlNode xml) where T : Component {
			// This calls Unity's own generic AddComponent, the overload with no node. With a null
			// node the component stays as Unity creates it and ApplyTheme is skipped.
			T component = instance.AddComponent<T>();
			if(xml != null){
				ApplyTheme(component, xml);
			}
			return component;
		}

		/// <summary>
		/// Makes the early access notice of the main frame (theme: early_access/rect_transform, early_access/text_field_base).
		/// </summary>
		public static TextFieldBase MakeEarlyAccessText(this GameObject instance, XmlNode localThemeXml){
			GameObject earlyAccess = new GameObject("Early Access");
			earlyAccess.transform.SetParent(instance.transform, false);
			// SelectSingleNode returns null for a missing path, so a missing theme part still gets
			// its component, only unthemed; worldPositionStays false keeps the child's local
			// values for the theme to set.
			earlyAccess.AddComponent<RectTransform>(localThemeXml.SelectSingleNode("early_access/rect_transform"));
			return earlyAccess.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("early_access/text_field_base"));
		}

		/// <summary>
		/// Makes the GameObject a vertical scrollbar along the right edge of its parent: a rounded track and handle.
		/// </summary>
		public static Scrollbar MakeVerticalScrollBar(this GameObject instance, float width, float value){
			// Anchors at x = 1 from bottom to top, with the pivot on the right edge, keep the bar
			// against the parent's right side. sizeDelta.y 0 makes it exactly as tall as the
			// parent, and sizeDelta.x gives it the width.
			RectTransform rectTransform = instance.AddOrGetComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(1f, 0f);
			rectTransform.anchorMax = new Vector2(1f, 1f);
			rectTransform.pivot = new Vector2(1f, 0.5f);
			rectTransform.sizeDelta = new Vector2(width, 0f);
			RawImageRounded track = instance.AddComponent<RawImageRounded>();
			track.color = new Color(0.9f, 0.9f, 0.9f, 1f);
			// Track and handle both take half the width as radius, e.g. 6 for width 12, so their
			// corners match.
			track.radius = width * 0.5f;

			GameObject handle = new GameObject("Handle");
			handle.transform.SetParent(instance.transform, false);
			RectTransform handleRectTransform = handle.AddComponent<RectTransform>();
			// Zero sizeDelta lets the handle's size follow its anchors, which the Scrollbar sets
			// from its value and size once handleRect is assigned.
			handleRectTransform.sizeDelta = new Vector2(0f, 0f);
			RawImageRounded handleImage = handle.AddComponent<RawImageRounded>();
			handleImage.color = new Color(0.6f, 0.6f, 0.6f, 1f);
			handleImage.radius = width * 0.5f;

			// The Scrollbar is added after the handle exists so handleRect and targetGraphic can
			// point at it. With BottomToTop, a value of 0 puts the handle at the bottom and 1 at
			// the top.
			Scrollbar scrollbar = instance.AddComponent<Scrollbar>();
			scrollbar.handleRect = handleRectTransform;
			scrollbar.targetGraphic = handleImage;
			scrollbar.direction = Scrollbar.Direction.BottomToTop;
			scrollbar.value = value;
			return scrollbar;
		}

		#endregion

		#region Theme

		private static void ApplyTheme(Component component, XmlNode xml){
			// A type switch takes the first case that matches, so a component matching several
			// cases gets only that one routine. A type matching none throws, and by then
			// AddComponent has already added the component.
			switch(component){
				case RectTransform rectTransform: ApplyRectTransform(rectTransform, xml); break;
				case RawImageRounded rawImageRounded: ApplyRawImageRounded(rawImageRounded, xml); break;
				case RawImage rawImage: ApplyRawImage(rawImage, xml); break;
				case TextFieldBase textFieldBase: ApplyTextFieldBase(textFieldBase, xml); break;
				case HorizontalOrVerticalLayoutGroup layoutGroup: ApplyLayoutGroup(layoutGroup, xml); break;
				case LayoutElement layoutElement: ApplyLayoutElement(layoutElement, xml); break;
				case Outline outline: ApplyOutline(outline, xml); break;
				// IThemed components are not configured here; they only receive the node as local
				// theme and its document root as full theme.
				case IThemed themed: themed.fullThemeXml = xml.DocumentRoot(); themed.localThemeXml = xml; break;
				default: throw new ArgumentException("No theme for components of type " + component.GetType().Name);
			}
		}

		private static void ApplyRawImage(RawImage rawImage, XmlNode xml){
			rawImage.color = xml.GetColor("color", rawImage.color);
		}

		private static void ApplyRawImageRounded(RawImageRounded rawImageRounded, XmlNode xml){
			rawImageRounded.color = xml.GetColor("fill/color", rawImageRounded.color);
			if(xml.NodeExists("stroke")){
				// Once a stroke node exists, the stroke colour falls back to opaque black.
				// strokeWeight and strokeWeights are each set only when present, the per-side
				// weights after the single one.
				rawImageRounded.strokeColor = xml.GetColor("stroke/color", new Color(0f, 0f, 0f, 1f));
				if(xml.NodeHasValue("stroke/weight")){
					rawImageRounded.strokeWeight = xml.GetFloat("stroke/weight");
				}
				if(xml.NodeExists("stroke/weights")){
					rawImageRounded.strokeWeights = new RawImageRounded.StrokeWeights(
						xml.GetFloat("stroke/weights/left"), xml.GetFloat("stroke/weights/right"),
						xml.GetFloat("stroke/weights/top"), xml.GetFloat("stroke/weights/bottom"));
				}
				// An unmatched or empty stroke type leaves strokeType unchanged; the same holds
				// for align, halign and valign below.
				switch(xml.GetString("stroke/type")){
					case ThemeRawImageRoundedStrokeTypeValue.CENTER: rawImageRounded.strokeType = RawImageRounded.StrokeType.Center; break;
					case ThemeRawImageRoundedStrokeTypeValue.INNER: rawImageRounded.strokeType = RawImageRounded.StrokeType.Inner; break;
					case ThemeRawImageRoundedStrokeTypeValue.OUTER: rawImageRounded.strokeType = RawImageRounded.StrokeType.Outer; break;
					case ThemeRawImageRoundedStrokeTypeValue.NONE: rawImageRounded.strokeType = RawImageRounded.StrokeType.None; break;
				}
			}
			if(xml.NodeHasValue("corners/radius")){
				rawImageRounded.radius = xml.GetFloat("corners/radius");
			}
		}

		private static void ApplyTextFieldBase(TextFieldBase textFieldBase, XmlNode xml){
			if(xml.NodeExists("rect_transform")){
				// A text field fills its parent unless its theme places it (the main chrome's titles and page counter).
				ApplyRectTransform(textFieldBase.rectTransform, xml.SelectSingleNode("rect_transform"));
			}
			textFieldBase.fontSize = xml.GetFloat("font_size", textFieldBase.fontSize);
			textFieldBase.color = xml.GetColor("color", textFieldBase.color);
			switch(xml.GetString("align")){
				case ThemeTextFieldBaseAlignValue.LEFT: textFieldBase.align = TextFieldAlign.Left; break;
				case ThemeTextFieldBaseAlignValue.RIGHT: textFieldBase.align = TextFieldAlign.Right; break;
				case ThemeTextFieldBaseAlignValue.CENTER: textFieldBase.align = TextFieldAlign.Center; break;
				case ThemeTextFieldBaseAlignValue.JUSTIFIED: textFieldBase.align = TextFieldAlign.Justified; break;
			}
			switch(xml.GetString("halign")){
				case ThemeTextFieldBaseHalignValue.LEFT: textFieldBase.halign = TextFieldHorizontalAlign.Left; break;
				case ThemeTextFieldBaseHalignValue.RIGHT: textFieldBase.halign = TextFieldHorizontalAlign.Right; break;
				case ThemeTextFieldBaseHalignValue.CENTER: textFieldBase.halign = TextFieldHorizontalAlign.Center; break;
			}
			switch(xml.GetString("valign")){
				case ThemeTextFieldBaseValignValue.TOP: textFieldBase.valign = TextFieldVerticalAlign.Top; break;
				case ThemeTextFieldBaseValignValue.MIDDLE: textFieldBase.valign = TextFieldVerticalAlign.Middle; break;
				case ThemeTextFieldBaseValignValue.BOTTOM: textFieldBase.valign = TextFieldVerticalAlign.Bottom; break;
			}
			if(xml.NodeHasValue("font_style")){
				// Bold, Italic and Underline are joined in that fixed order whatever the theme's
				// wording, so a value naming italic and bold gives BoldItalic; none of the three
				// gives Normal.
				string fontStyle = xml.GetString("font_style").ToLower();
				string name = (fontStyle.Contains(ThemeTextFieldBaseFontStyleValue.BOLD) ? "Bold" : "")
					+ (fontStyle.Contains(ThemeTextFieldBaseFontStyleValue.ITALIC) ? "Italic" : "")
					+ (fontStyle.Contains(ThemeTextFieldBaseFontStyleValue.UNDERLINE) ? "Underline" : "");
				// The joined name must be a TextFieldFontStyle member, or Enum.Parse throws.
				textFieldBase.fontStyle = (TextFieldFontStyle)Enum.Parse(typeof(TextFieldFontStyle), name == "" ? "Normal" : name);
			}
			if(xml.NodeExists("padding")){
				// The padding node is tested, but the offsets come from its rect_offset child.
				textFieldBase.padding = xml.GetRectOffset("padding/rect_offset");
			}
			textFieldBase.fontAutosize = xml.GetBool("font_autosize", textFieldBase.fontAutosize);
			textFieldBase.multiline = xml.GetBool("multiline", textFieldBase.multiline);
			textFieldBase.richText = xml.GetBool("rich_text", textFieldBase.richText);
			// Giving a background or border colour is what switches that feature on;
			// border_thickness is read with 1 as its default.
			if(xml.NodeHasValue("background_color")){
				textFieldBase.background = true;
				textFieldBase.backgroundColor = xml.GetColor("background_color");
			}
			if(xml.NodeHasValue("border_color")){
				textFieldBase.border = true;
				textFieldBase.borderColor = xml.GetColor("border_color");
				textFieldBase.borderThickness = xml.GetFloat("border_thickness", 1f);
			}
			if(xml.NodeHasValue("text")){
				textFieldBase.text = xml.GetString("text").CleanUp();
			}
		}

		private static void ApplyLayoutGroup(HorizontalOrVerticalLayoutGroup layoutGroup, XmlNode xml){
			if(xml.NodeExists("padding")){
				layoutGroup.padding = xml.GetRectOffset("padding/rect_offset");
			}
			layoutGroup.spacing = xml.GetFloat("spacing", layoutGroup.spacing);
			if(xml.NodeHasValue("child_alignment")){
				// Underscores are removed and case is ignored, so upper_left parses as
				// TextAnchor.UpperLeft; a value that names no TextAnchor makes Enum.Parse throw.
				layoutGroup.childAlignment = (TextAnchor)Enum.Parse(typeof(TextAnchor), xml.GetString("child_alignment").Replace("_", ""), true);
			}
			layoutGroup.childControlWidth = xml.GetBool("child_control_width", layoutGroup.childControlWidth);
			layoutGroup.childControlHeight = xml.GetBool("child_control_height", layoutGroup.childControlHeight);
			layoutGroup.childForceExpandWidth = xml.GetBool("child_force_expand_width", layoutGroup.childForceExpandWidth);
			layoutGroup.childForceExpandHeight = xml.GetBool("child_force_expand_height", layoutGroup.childForceExpandHeight);
		}

		private static void ApplyLayoutElement(LayoutElement layoutElement, XmlNode xml){
			layoutElement.ignoreLayout = xml.GetBool("ignore_layout", layoutElement.ignoreLayout);
			layoutElement.minWidth = xml.GetFloat("min_width", layoutElement.minWidth);
			layoutElement.minHeight = xml.GetFloat("min_height", layoutElement.minHeight);
			layoutElement.preferredWidth = xml.GetFloat("preferred_width", layoutElement.preferredWidth);
			layoutElement.preferredHeight = xml.GetFloat("preferred_height", layoutElement.preferredHeight);
			layoutElement.flexibleWidth = xml.GetFloat("flexible_width", layoutElement.flexibleWidth);
			layoutElement.flexibleHeight = xml.GetFloat("flexible_height", layoutElement.flexibleHeight);
		}

		private static void ApplyOutline(Outline outline, XmlNode xml){
			outline.effectColor = xml.GetColor("effect_color", outline.effectColor);
			outline.effectDistance = xml.GetVector2("effect_distance", outline.effectDistance);
		}

		#endregion
	}
}
