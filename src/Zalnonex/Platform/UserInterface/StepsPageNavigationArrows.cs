/*
 * Provides step navigation as a pair of back and next buttons, centered on the bottom edge of the
 * parent. MakeNavigation builds a themed container, creates both buttons inside it, sets whether
 * each can be clicked and then calls Display. A click calls NavigateBack or NavigateForward, and
 * SetNavigationToCurrent re-applies the enabled state.
 */
using Zalnonex.Platform.Core;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface
{
	public class StepsPageNavigationArrows : StepsPageNavigationBase
	{
		private GameObject _interactionBackButton;
		private GameObject _interactionNextButton;

		protected override void MakeNavigation()
		{
			// Anchor and pivot sit at bottom center, so the navigation rests centered on the
			// parent's lower edge.
			rectTransformComponent.anchorMin = new Vector2(0.5f, 0f);
			rectTransformComponent.anchorMax = new Vector2(0.5f, 0f);
			rectTransformComponent.pivot = new Vector2(0.5f, 0f);

			MakeInteractionButtonsContainer();
			MakeButtons();

			// This must follow MakeButtons, because it reads both button fields.
			SetNavigationState();

			Display();
		}

		protected override void SetNavigationState()
		{
			// Back is disabled on the first step and next is disabled on the last step.
			_interactionBackButton.GetComponent<ButtonBase>().interactable = !isAtFirstStep;
			_interactionNextButton.GetComponent<ButtonBase>().interactable = !isAtLastStep;
		}

		protected override void SetNavigationToCurrent()
		{
			SetNavigationState();
		}

		private void MakeInteractionButtonsContainer()
		{
			interactionButtonsContainer = new GameObject("Interaction Buttons Container");
			interactionButtonsContainer.transform.SetParent(gameObject.transform, false);

			// Each component is added and configured from its own node under buttons/container in
			// the local theme.
			interactionButtonsContainer.AddComponent<RectTransform>(localThemeXml.SelectSingleNode("buttons/container/rect_transform"));
			interactionButtonsContainer.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("buttons/container/raw_image_rounded"));
			interactionButtonsContainer.AddComponent<HorizontalLayoutGroup>(localThemeXml.SelectSingleNode("buttons/container/horizontal_layout_group"));

			// Preferred size on both axes makes the container resize to fit the two buttons.
			ContentSizeFitter contentSizeFitterComponent = interactionButtonsContainer.AddComponent<ContentSizeFitter>();
			contentSizeFitterComponent.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			contentSizeFitterComponent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		}

		private void MakeButtons()
		{
			_interactionBackButton = MakeButton(localThemeXml.SelectSingleNode("buttons/back"), OnClickBack, interactionButtonsContainer);
			_interactionNextButton = MakeButton(localThemeXml.SelectSingleNode("buttons/next"), OnClickNext, interactionButtonsContainer);
		}

		private void OnClickBack(ButtonBase target)
		{
			NavigateBack();
		}

		private void OnClickNext(ButtonBase target)
		{
			NavigateForward();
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
