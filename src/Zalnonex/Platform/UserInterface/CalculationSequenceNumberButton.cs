/*
 * Declares a subclass of StepsPageNavigationStepNumberButton that adds no members, so all its
 * behaviour is inherited from that base.
 */
using UnityEngine;
using UnityEngine.Events;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;

using TMPro;

namespace Zalnonex.Platform.UserInterface
{
	public class CalculationSequenceNumberButton : StepsPageNavigationStepNumberButton
	{
	}
}
