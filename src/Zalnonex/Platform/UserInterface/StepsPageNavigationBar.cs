/*
 * Provides step navigation as a row of segment buttons, centered on the bottom edge of the parent.
 * AddStepsButtons creates the segments from the buttons/bar_segment theme node. Clicking a segment
 * moves straight to that segment's step and substep, and both SetNavigationState and
 * SetNavigationToCurrent pass the button states to SetStepButtonStates on the container.
 */
using Zalnonex.Platform.Core;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface
{
	public class StepsPageNavigationBar : StepsPageNavigationBase
	{
		protected override void MakeNavigation()
		{
			rectTransformComponent.anchorMin = new Vector2(0.5f, 0f);
			rectTransformComponent.anchorMax = new Vector2(0.5f, 0f);
			rectTransformComponent.pivot = new Vector2(0.5f, 0f);

			MakeInteractionButtonsContainer();
			MakeButtons();

			// This runs after MakeButtons so the segments already exist in the container when
			// their states are set.
			SetNavigationState();

			Display();
		}

		protected override void SetNavigationState()
		{
			SetStepButtonStates(interactionButtonsContainer);
		}

		protected override void SetNavigationToCurrent()
		{
			SetNavigationState();
		}

		private void MakeInteractionButtonsContainer()
		{
			interactionButtonsContainer = new GameObject("Interaction Buttons Container");
			interactionButtonsContainer.transform.SetParent(gameObject.transform, false);

			// Unlike the arrow variant, this container gets no rounded background and no content
			// size fitter, so its size comes from its rect_transform theme node.
			interactionButtonsContainer.AddComponent<RectTransform>(localThemeXml.SelectSingleNode("buttons/container/rect_transform"));
			interactionButtonsContainer.AddComponent<HorizontalLayoutGroup>(localThemeXml.SelectSingleNode("buttons/container/horizontal_layout_group"));
		}

		private void MakeButtons()
		{
			AddStepsButtons<StepsPageNavigationBarSegmentButton>(interactionButtonsContainer, localThemeXml.SelectSingleNode("buttons/bar_segment"), true, OnClickStepButton);
		}

		private void OnClickStepButton(StepsPageNavigationBaseButton target)
		{
			MoveTo(target.stepNumber, target.substepNumber);
		}

		public override bool requiresInteractionIcon
		{
			get
			{
				return true;
			}
		}
	}
}
