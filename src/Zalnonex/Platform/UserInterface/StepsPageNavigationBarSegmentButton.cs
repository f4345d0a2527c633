/*
 * Draws one segment of the step navigation bar as a rounded fill whose color comes from the states
 * section of the local theme. Start lets the base class initialize first, then adds a centered
 * rect, the fill image and a tooltip, and applies the first color. SetStates picks the fill color
 * from the current button flags.
 */
using Zalnonex.Platform.Core;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface
{
	public class StepsPageNavigationBarSegmentButton : StepsPageNavigationBaseButton
	{
		private RawImageRounded _rawImageRoundedComponentFill;

		protected override void Start()
		{
			base.Start();

			RectTransform rectTransformComponent = gameObject.AddComponent<RectTransform>();
			rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
			rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
			rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			// Equal anchors with a zero size delta give the segment no size of its own until a
			// parent layout sizes it.
			rectTransformComponent.sizeDelta = new Vector2(0f, 0f);

			// SetStates does nothing until this field is set, so any earlier call leaves the color
			// unchanged.
			_rawImageRoundedComponentFill = gameObject.AddComponent<RawImageRounded>();

			// This falls back to the step title only when tooltip is null; an empty tooltip is
			// kept as it is.
			AddTootip(tooltip != null ? tooltip : stepTitle);

			SetStates();
		}

		protected override void SetStates()
		{
			if (_rawImageRoundedComponentFill != null)
			{
				// The first matching state wins, in this order: disabled, pressed while hovered,
				// hovered, selected, visited, then default. A segment that is pressed and then
				// left shows its selected, visited or default color.
				if (!interactable)
				{
					_rawImageRoundedComponentFill.color = localThemeXml.GetColor("states/disabled/fill_color");
				}
				else if (pressed && hovered)
				{
					_rawImageRoundedComponentFill.color = localThemeXml.GetColor("states/pressed/fill_color");
				}
				else if (hovered)
				{
					_rawImageRoundedComponentFill.color = localThemeXml.GetColor("states/hovered/fill_color");
				}
				else if (selected)
				{
					_rawImageRoundedComponentFill.color = localThemeXml.GetColor("states/selected/fill_color");
				}
				else if (visited)
				{
					_rawImageRoundedComponentFill.color = localThemeXml.GetColor("states/visited/fill_color");
				}
				else
				{
					_rawImageRoundedComponentFill.color = localThemeXml.GetColor("states/default/fill_color");
				}
			}
		}
	}
}
