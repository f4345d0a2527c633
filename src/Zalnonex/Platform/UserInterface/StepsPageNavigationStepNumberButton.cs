using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface
{
	/// <summary>
	/// A bar segment drawn as a round step button showing the step's number (with showFullHeader, its whole header,
	/// in a pill as wide as the text); the step title is its tooltip. Local theme: as the bar segment's, plus size
	/// and text_field_base.
	/// </summary>
	public class StepsPageNavigationStepNumberButton : StepsPageNavigationBarSegmentButton
	{
		private bool _showFullHeader;

		public bool showFullHeader
		{
			set { _showFullHeader = value; }
		}

		protected override void Start()
		{
			base.Start();

			float size = localThemeXml.GetFloat("size", 40f);

			gameObject.GetComponent<RawImageRounded>().radius = size * 0.5f;

			GameObject textObject = new GameObject("Number");
			textObject.transform.SetParent(gameObject.transform, false);
			TextFieldBase textFieldBaseComponent = textObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("text_field_base"));
			textFieldBaseComponent.align = TextFieldAlign.Center;
			textFieldBaseComponent.halign = TextFieldHorizontalAlign.Center;
			textFieldBaseComponent.valign = TextFieldVerticalAlign.Middle;
			textFieldBaseComponent.text = _showFullHeader ? stepHeaderCombined : stepHeaderNumber;

			LayoutElement layoutElementComponent = gameObject.AddComponent<LayoutElement>();
			layoutElementComponent.minWidth = _showFullHeader ? Mathf.Max(size, textFieldBaseComponent.widthOnOneLine + size * 0.5f) : size;
			layoutElementComponent.minHeight = size;
		}
	}
}
