using UnityEngine;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.UserInterface
{
	/// <summary>
	/// Steps navigation as a wheel of pie wedges, one a step, centred on the left or right edge of the page
	/// (@navigation_location); the wheel turns so the current step's wedge faces the page.
	/// Local theme: wheel/size, buttons/wheel_wedge (the wedge's theme).
	/// </summary>
	public class StepsPageNavigationWheel : StepsPageNavigationBase
	{
		protected override void MakeNavigation()
		{
			bool left = navigationLocation == PageNavigationLocationValue.LEFT;
			rectTransformComponent.anchorMin = new Vector2(left ? 0f : 1f, 0.5f);
			rectTransformComponent.anchorMax = new Vector2(left ? 0f : 1f, 0.5f);
			rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);

			MakeInteractionButtonsContainer();
			MakeButtons();

			SetNavigationState();
			SetWheelToCurrent();

			Display();
		}

		protected override void SetNavigationState()
		{
			SetStepButtonStates(interactionButtonsContainer);
		}

		protected override void SetNavigationToCurrent()
		{
			SetNavigationState();
			SetWheelToCurrent();
		}

		/// <summary>Turns the wheel so the current step's wedge points at the page.</summary>
		public void SetWheelToCurrent()
		{
			float arc = 360f / totalNumberOfSteps;
			float angle;
			if (navigationLocation == PageNavigationLocationValue.LEFT) {
				angle = -(90f + currentStepNumber * arc);  // the wedge at 90 + n * arc degrees turns to 0 (right)
			} else {
				angle = 90f + currentStepNumber * arc;  // the wedge at 90 - n * arc degrees turns to 180 (left)
			}
			interactionButtonsContainer.transform.localEulerAngles = new Vector3(0f, 0f, angle);
		}

		private float wheelSize
		{
			get { return localThemeXml.GetFloat("wheel/size", 400f); }
		}

		private void MakeInteractionButtonsContainer()
		{
			interactionButtonsContainer = new GameObject("Interaction Buttons Container");
			interactionButtonsContainer.transform.SetParent(gameObject.transform, false);

			RectTransform containerRectTransform = interactionButtonsContainer.AddComponent<RectTransform>();
			containerRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			containerRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			containerRectTransform.pivot = new Vector2(0.5f, 0.5f);
			containerRectTransform.sizeDelta = new Vector2(wheelSize, wheelSize);
		}

		private void MakeButtons()
		{
			AddStepsButtons<StepsPageNavigationWheelWedgeButton>(interactionButtonsContainer, localThemeXml.SelectSingleNode("buttons/wheel_wedge"), false, OnClickStepButton, wheelSize);
		}

		private void OnClickStepButton(StepsPageNavigationBaseButton target)
		{
			MoveTo(target.stepNumber, target.substepNumber);
			SetWheelToCurrent();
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
