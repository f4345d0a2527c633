/*
 * Places an optional button at the top and a scroll panel filling the space below it, as a Unity
 * UI layout group. The setters go through SetProperty, which marks the layout dirty when a value
 * changes. For each axis, Unity's layout system calls the input method to get preferred sizes,
 * then the SetLayout method to place the children.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Layout
{
	/// <summary>
	/// Lays out an accordion: the expand/collapse-all button (when shown) at the top, placed by the child
	/// alignment, and the accordion's scroll panel below it over the rest of the accordion. The accordion's
	/// preferred size is that of the button and the panel set together.
	/// </summary>
	public class AccordionLayoutGroup : LayoutGroup
	{
		private RectTransform _accordionRectTransformComponent;
		private RectTransform _accordionPanelSetRectTransformComponent;
		private RectTransform _accordionExpandCollapseButtonRectTransformComponent;
		private ScrollPanel _accordionScrollPanelComponent;

		public RectTransform accordionRectTransformComponent { set { SetProperty(ref _accordionRectTransformComponent, value); } }
		public RectTransform accordionPanelSetRectTransformComponent { set { SetProperty(ref _accordionPanelSetRectTransformComponent, value); } }
		public RectTransform accordionExpandCollapseButtonRectTransformComponent { set { SetProperty(ref _accordionExpandCollapseButtonRectTransformComponent, value); } }
		public ScrollPanel accordionScrollPanelComponent { set { SetProperty(ref _accordionScrollPanelComponent, value); } }

		protected AccordionLayoutGroup()
		{ }

		/// <summary>
		/// Falls back to this group's own RectTransform. Its size bounds the panel.
		/// </summary>
		private RectTransform accordionRect => _accordionRectTransformComponent != null ? _accordionRectTransformComponent : rectTransform;
		/// <summary>
		/// Inactive or layout-ignoring children are not in rectChildren, so they get no space.
		/// </summary>
		private RectTransform scrollPanelRect => _accordionScrollPanelComponent != null && rectChildren.Contains(_accordionScrollPanelComponent.transform as RectTransform) ? _accordionScrollPanelComponent.transform as RectTransform : null;
		private RectTransform buttonRect => _accordionExpandCollapseButtonRectTransformComponent != null && rectChildren.Contains(_accordionExpandCollapseButtonRectTransformComponent) ? _accordionExpandCollapseButtonRectTransformComponent : null;

		public override void CalculateLayoutInputHorizontal()
		{
			// The base call rebuilds rectChildren, which every later layout step reads.
			base.CalculateLayoutInputHorizontal();
			// The width is the wider part; e.g. a 120 button, a 300 panel set and 10+10 padding
			// give 320.
			float width = Mathf.Max(buttonRect != null ? buttonRect.rect.width : 0f,
				_accordionPanelSetRectTransformComponent != null ? LayoutUtility.GetPreferredSize(_accordionPanelSetRectTransformComponent, 0) : 0f);
			SetLayoutInputForAxis(padding.horizontal, width + padding.horizontal, -1, 0);
		}

		public override void CalculateLayoutInputVertical()
		{
			// The button stacks over the panel set; e.g. 40 + 500 + 20 padding gives 560.
			float height = (buttonRect != null ? buttonRect.rect.height : 0f)
				+ (_accordionPanelSetRectTransformComponent != null ? LayoutUtility.GetPreferredSize(_accordionPanelSetRectTransformComponent, 1) : 0f);
			SetLayoutInputForAxis(padding.vertical, height + padding.vertical, -1, 1);
		}

		public override void SetLayoutHorizontal()
		{
			if (buttonRect != null)
			{
				SetChildAlongAxis(buttonRect, 0, GetStartOffset(0, buttonRect.rect.width));
			}
			if (scrollPanelRect != null)
			{
				SetChildAlongAxis(scrollPanelRect, 0, padding.left, Mathf.Max(0f, accordionRect.rect.width - padding.horizontal));
			}
		}

		public override void SetLayoutVertical()
		{
			float buttonHeight = 0f;
			if (buttonRect != null)
			{
				buttonHeight = buttonRect.rect.height;
				SetChildAlongAxis(buttonRect, 1, padding.top);
			}
			if (scrollPanelRect != null)
			{
				// The panel takes the height left under the button; e.g. 600 - 20 padding - 40
				// leaves 540, never below zero.
				SetChildAlongAxis(scrollPanelRect, 1, padding.top + buttonHeight, Mathf.Max(0f, accordionRect.rect.height - padding.vertical - buttonHeight));
			}
		}
	}
}
