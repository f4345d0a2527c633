/*
 * Builds the bubble once in Start from xml assigned beforehand: all three xml properties must be
 * set before Start, or VerifyDependencies fails its contract. Start places the object on top of
 * its parent and gives it its own sorted canvas. It then draws the bubble shape and adds a text
 * child, which the layout group and size fitter wrap.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.UserInterface
{
	/// <summary>
	/// A speech bubble with the text of its xml (text) over the top of its parent, its tail pointing down at the parent.
	/// It is drawn above its surroundings, keeps its size whatever the parent's scale, and takes no pointer events.
	/// Local theme: color, tail_length, vertical_layout_group (padding), text_field_base.
	/// </summary>
	public class CaptionBubble : MonoBehaviour, IThemed, IXmlDriven
	{
		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;
		private XmlNode _xml;

		public XmlNode fullThemeXml
		{
			protected get { return _fullThemeXml; }
			set { _fullThemeXml = value; }
		}

		public XmlNode localThemeXml
		{
			protected get { return _localThemeXml; }
			set { _localThemeXml = value; }
		}

		public XmlNode xml
		{
			get { return _xml; }
			set { _xml = value; }
		}

		private void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_xml != null, "_xml is not null");
		}

		private void Start()
		{
			VerifyDependencies();

			// Read once, because the same length sets both the drawn tail and the gap above the
			// parent, keeping the two in step.
			float tailLength = _localThemeXml.GetFloat("tail_length", 20f);

			RectTransform rectTransform = gameObject.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(0.5f, 1f);
			rectTransform.anchorMax = new Vector2(0.5f, 1f);
			rectTransform.pivot = new Vector2(0.5f, 0f);
			// The bubble is scaled by this factor while its tail is drawn tailLength long in the
			// bubble's own units. Lifting it tailLength times the factor in parent units makes the
			// gap match that drawn length. E.g. an UnscaleFactor of 4 gives a factor of 2, a scale
			// of 2 and a lift of 40 for a tail of 20.
			float unscaleFactor = transform.parent.UnscaleFactor() / 2f;
			rectTransform.anchoredPosition = new Vector2(0f, tailLength * unscaleFactor);
			rectTransform.localScale = new Vector3(unscaleFactor, unscaleFactor, 1f);

			Canvas canvas = gameObject.AddComponent<Canvas>();
			canvas.overrideSorting = true;
			// One above the value GetMaxSortingOrder gives for this transform, so the bubble draws
			// over it.
			canvas.sortingOrder = transform.GetMaxSortingOrder() + 1;
			CanvasGroup canvasGroup = gameObject.AddComponent<CanvasGroup>();
			canvasGroup.blocksRaycasts = false;
			canvasGroup.interactable = false;

			RawImageCaptionBubble bubble = gameObject.AddComponent<RawImageCaptionBubble>();
			bubble.color = _localThemeXml.GetColor("color", Color.white);
			bubble.tailLength = tailLength;
			gameObject.AddComponent<VerticalLayoutGroup>(_localThemeXml.SelectSingleNode("vertical_layout_group"));
			// Preferred-size fitting makes the bubble grow to fit the text plus the layout group's
			// padding from the theme.
			ContentSizeFitter contentSizeFitterComponent = gameObject.AddComponent<ContentSizeFitter>();
			contentSizeFitterComponent.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			contentSizeFitterComponent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			GameObject textObject = new GameObject("Text");
			textObject.transform.SetParent(transform, false);
			textObject.AddComponent<TextFieldBase>(_localThemeXml.SelectSingleNode("text_field_base")).text = _xml.GetString("text").CleanUp();
		}
	}
}
