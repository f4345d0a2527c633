/*
 * Gathers the StepSequenceItem children of its GameObject, stacks them vertically and highlights
 * one step at a time by dimming the rest. Awake adds the RectTransform and CanvasGroup. Start
 * checks that both theme XML nodes were assigned, adds the StaticVerticalLayoutGroup and collects
 * the items. The theme must therefore be set before Start, and the sizing and fitting members
 * depend on the layout group and item list that Start creates. Interactivity is switched through
 * the CanvasGroup, and the instruction support builds one InteractionInstruction aimed at the
 * bounds of the children.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System;
using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.InteractionTrapping;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects {
    public class StepSequenceItemContainer : MonoBehaviour, IThemed, IInstructable, IDisablable, IEnablable
    {
		/// <summary>
		/// Filled once in Start from direct children, in child order; items added later are not
		/// tracked.
		/// </summary>
		private List<StepSequenceItem> _stepSequenceItems = new List<StepSequenceItem>();
		
		// IThemed Implementation

		private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;
        
        public XmlNode fullThemeXml
        {
            protected get
            {
                return _fullThemeXml;
            }
            set
            {
                _fullThemeXml = value;
            }
        }

        public XmlNode localThemeXml
        {
            protected get
            {
                return _localThemeXml;
            }
            set
            {
                _localThemeXml = value;
            }
        }

        /// <summary>
        /// Runs from Start, so both nodes must be assigned between Awake and the first frame.
        /// </summary>
        private void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

		// IDisablable Implementation
		// IEnablable Implementation

		private RectTransform _rectTransformComponent;
		private CanvasGroup _canvasGroupComponent;

		private void Awake()
		{
			_rectTransformComponent = gameObject.AddComponent<RectTransform>();
			// Stretches to the parent on both axes, with a top-left pivot.
			_rectTransformComponent.anchorMin = new Vector2(0f, 0f);
			_rectTransformComponent.anchorMax = new Vector2(1f, 1f);
			_rectTransformComponent.pivot = new Vector2(0f, 1f);

			_canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
		}

		private void Start()
		{
			VerifyDependencies();

			// Set up the component so that it just wraps around StepSequenceItems:

			StaticVerticalLayoutGroup verticalLayoutGroup = gameObject.AddComponent<StaticVerticalLayoutGroup>();
			verticalLayoutGroup.childForceExpandHeight = false;
			verticalLayoutGroup.spacing = 10f;
			// Left padding of MARK_SIZE leaves room for each item's step mark.
			verticalLayoutGroup.padding = new RectOffset(StepSequenceItem.MARK_SIZE, 0, 0, 0);

			foreach (Transform transform in gameObject.transform)
			{
				if (transform.gameObject.GetComponent<StepSequenceItem>() != null)
				{
					_stepSequenceItems.Add(transform.gameObject.GetComponent<StepSequenceItem>());
				}
			}
		}

		/// <summary>
		/// The CanvasGroup settings also apply to every descendant, so all items stop receiving
		/// clicks.
		/// </summary>
		public void DisableInteractivity()
		{
			_canvasGroupComponent.blocksRaycasts = false;
			_canvasGroupComponent.interactable = false;
		}
		
		public void ShowAllSteps()
		{
			foreach(StepSequenceItem sequenceItem in _stepSequenceItems)
			{
				sequenceItem.alpha = 1.0f;
			}
		}

		/// <summary>
		/// stepNumber is 1-based. For step 3, the first item with sequenceOrder 2 is found. Then,
		/// among the items GetIdenticalItems reports for it, the one at sibling index 2 is
		/// preferred. If nothing matches, every item is dimmed to 0.25 and null is returned.
		/// </summary>
		public StepSequenceItem ShowStep(int stepNumber)
		{
			void Show(StepSequenceItem item)
			{
				item.alpha = 1.0f;
			}

			void Hide(StepSequenceItem item)
			{
				item.alpha = 0.25f;
			}

			StepSequenceItem currentItem = null;

			foreach (StepSequenceItem item in _stepSequenceItems)
			{
				if (item.sequenceOrder == stepNumber - 1)
				{
					currentItem = item;
					break;
				}
			}

			if (currentItem != null)
			{
				List<StepSequenceItem> identicalItems = StepSequenceItem.GetIdenticalItems(currentItem, _stepSequenceItems);
				foreach (StepSequenceItem item in identicalItems)
				{
					if (item.gameObject.transform.GetSiblingIndex() == stepNumber - 1)
					{
						currentItem = item;
						break;
					}
				}
			}

			// Only the chosen item is shown at full alpha; all the others are dimmed.
			foreach (StepSequenceItem item in _stepSequenceItems)
            {
                if (currentItem == null)
                {
                    Hide(item);
                }
				else if (item == currentItem)
                {
                    Show(item);
                }
                else
                {
                    Hide(item);
                }
            }

			return currentItem;
		}

		public float preferredWidth
		{
			get
			{
				float preferredWidth = float.MinValue;
				foreach (StepSequenceItem item in _stepSequenceItems)
				{
					RectTransform rectTransform = item.gameObject.GetComponent<RectTransform>();
					if (rectTransform != null)
					{
						preferredWidth = Mathf.Max(preferredWidth, LayoutUtility.GetPreferredWidth(rectTransform));
					}
				}

				// Adds the left padding reserved for the marks to the widest item's preferred
				// width.
				preferredWidth += StepSequenceItem.MARK_SIZE;

				return preferredWidth;
			}
		}

		public float contentHeight
		{
			get
			{
				// Adds the gaps between items to their heights. Three items of 40 with spacing 10
				// give 120 + 20 = 140.
				return totalStepSequenceItemHeight +
					(_stepSequenceItems.Count - 1) * gameObject.GetComponent<StaticVerticalLayoutGroup>().spacing;
			}
		}

		public void FitToHeight(float height)
		{
			float stepSequenceItemHeights = totalStepSequenceItemHeight;
			int itemCount = _stepSequenceItems.Count;

			// Example: height 300 with three items totalling 240 gives (300 - 240) / 2 = 30, which
			// the clamp then cuts to 10.
			float spacing = (height - (stepSequenceItemHeights)) / (itemCount - 1.0f);

			spacing = Mathf.Clamp(spacing, 2.0f, 10.0f);
			gameObject.GetComponent<StaticVerticalLayoutGroup>().spacing = spacing;

			stepSequenceItemHeights += (spacing * (itemCount - 1));
			// Removes the items' current vertical padding, taken from the first item's
			// OverlapLayoutGroup for every item, so only content height remains. Continuing the
			// example with padding.vertical 8: 240 + 20 - 24 = 236.
			stepSequenceItemHeights -= _stepSequenceItems[0].gameObject.GetComponent<OverlapLayoutGroup>().padding.vertical * itemCount;

			// Continuing, (300 - 236) / 3 * 0.5 ≈ 10.67, which stays within the clamp and is
			// truncated to 10.
			float margins = (height - stepSequenceItemHeights) / itemCount * 0.5f; //this is half internalMargins, so simulates a cap of 12
			margins = Mathf.Clamp(margins, 0, 12);
			
			SetInternalMarginY((int) (margins));
		}

		private float totalStepSequenceItemHeight
		{
			get
			{
				// Items without a RectTransform add nothing to the total.
				float totalStepSequenceItemHeight = 0;
				foreach (StepSequenceItem item in _stepSequenceItems)
				{
					RectTransform rectTransform = item.gameObject.GetComponent<RectTransform>();
					if (rectTransform != null)
					{
						totalStepSequenceItemHeight += rectTransform.rect.height;
					}
				}
				return totalStepSequenceItemHeight;
			}
		}

		/// <summary>
		/// Sets equal top and bottom padding on each item. The immediate rebuild then lets sizes
		/// read in the same frame reflect the new margins.
		/// </summary>
		private void SetInternalMarginY(int margin)
		{
			foreach (StepSequenceItem item in _stepSequenceItems)
			{
				OverlapLayoutGroup layoutGroup = item.gameObject.GetComponent<OverlapLayoutGroup>();
				if(layoutGroup != null)
				{
					layoutGroup.padding.bottom = margin;
					layoutGroup.padding.top = margin;
				}
            }
			LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformComponent);
		}

		public void EnableInteractivity()
		{
			_canvasGroupComponent.blocksRaycasts = true;
			_canvasGroupComponent.interactable = true;
		}

#region IInstructable Implementation

		/// <summary>
		/// Always true for this container.
		/// </summary>
		public bool requiresInteractionIcon
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns an empty list when the text is empty. Otherwise it returns one instruction,
        /// parented under this object, pointing at the world rect of the children in the direction
        /// computed from that rect.
        /// </summary>
        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
			var instructions = new List<InteractionInstruction>();
            if (mainInstructionText != "")
            {
				Rect rect = _rectTransformComponent.GetChildrenWorldRect();
				int direction = InteractionInstruction.GetDirection(rect, null, true, false);
				Vector2 worldPointTo = InteractionInstruction.GetWorldPointTo(rect, direction);
				GameObject instructionObject = new GameObject();
				instructionObject.transform.SetParent(gameObject.transform, false);
				var instruction = instructionObject.AddComponent<InteractionInstruction>();
				instruction.fullThemeXml = fullThemeXml;
				// The local theme comes from a fixed path inside the full theme, not from this
				// container's own local theme.
				instruction.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
				instruction.caption = mainInstructionText;
				instruction.pointTo = worldPointTo;
				instruction.direction = direction;
				instruction.flags = InteractionInstruction.Flags.Normal;
				instructions.Add(instruction);
            }
            return instructions;
        }
#endregion
	}
}
