/*
 * Start reads the try limit and then calls ProcessXml, which calls PreProcessRootNode to build one
 * StepSequenceItem per branch inside a container and to show a disabled Check Answers button.
 * AllItemsDisplayed enables that button. Each click marks the items and uses up a try. When all
 * are right or the tries run out, the layout group's EnterReviewMode calls back into the PlayBack
 * coroutine. PlayBack walks the steps through the container and then dispatches completion.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface.Buttons;

namespace Zalnonex.Platform.PagePresenters
{
	/// <summary>
	/// The learner puts the page's steps (its branches, in their correct order) in order: they are shown shuffled beside the
	/// page's text and media, and dragged up and down. Check Answers marks each step right or wrong. Once all are right (or after
	/// @numberOfTries checks, when they are put in order) the text gives way to the media and the steps are played back one after
	/// another (each lit with its voice); then the interaction is complete.
	/// </summary>
	public class StepSequencePage : PagePresenterBase
	{
		/// <summary>
		/// Each step stays lit for at least this long even when its voice ends sooner, because
		/// PlayBack waits for both.
		/// </summary>
		private const float PLAYBACK_STEP_SECONDS = 1f;

		private StepSequenceItemContainer _stepSequenceItemContainerComponent;
		private List<StepSequenceItem> _items = new List<StepSequenceItem>();
		private int _numberOfTriesRemaining;

		protected override void Start()
		{
			base.Start();

			// With no @numberOfTries this is int.MaxValue, so the tries never run out. With 2, the
			// first wrong check leaves 1 and the second wrong check leaves 0, which puts the steps
			// in order.
			_numberOfTriesRemaining = xml.GetInt("@numberOfTries", int.MaxValue);

			ProcessXml(xml, true);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_stepSequenceItemContainerComponent != null)
			{
				Destroy(_stepSequenceItemContainerComponent.gameObject);
			}
		}

		//-------------------------
		#region Xml processing
		protected override bool PreProcessRootNode(XmlNode node)
		{
			GameObject container = new GameObject("Step Sequence Item Container");
			container.transform.SetParent(gameObject.transform, false);
			_stepSequenceItemContainerComponent = container.AddComponent<StepSequenceItemContainer>();
			_stepSequenceItemContainerComponent.fullThemeXml = fullThemeXml;
			_stepSequenceItemContainerComponent.localThemeXml = localThemeXml.SelectSingleNode("step_sequence_page");

			XmlNodeList branchNodes = node.SelectNodes("branch");
			for (int i = 0; i < branchNodes.Count; i++)
			{
				GameObject itemObject = new GameObject("Step Sequence Item");
				itemObject.transform.SetParent(container.transform, false);
				StepSequenceItem item = itemObject.AddComponent<StepSequenceItem>();
				// Each item joins the page's content displayer, so it is shown along with the
				// page's other content.
				pageContentObjectDisplayer.Add(item);
				item.fullThemeXml = fullThemeXml;
				item.localThemeXml = localThemeXml.SelectSingleNode("step_sequence_page/item");
				item.xml = branchNodes[i];
				item.startVisible = startVisible;
				item.useTransition = useTransition;
				// The branch's position in the XML is its correct place, and PutInOrder moves each
				// item back to it.
				item.sequenceOrder = i;
				item.OnMoved += OnItemMoved;
				_items.Add(item);
			}

			// In debug mode the XML order is kept, so the steps start out already correct.
			if (!PlatformSettings.knowledgeCheckDebugMode)
			{
				container.RandomizeChildOrder();
			}

			// The button is visible but disabled until AllItemsDisplayed enables it.
			ShowButton(InteractionButtonMessage.Types.CheckAnswers);
			DisableButton(InteractionButtonMessage.Types.CheckAnswers);

			return false;
		}

		protected override bool PreProcessNode(XmlNode child)
		{
			return child.LocalName == "branch";
		}

		protected override void AllItemsDisplayed()
		{
			EnableButton(InteractionButtonMessage.Types.CheckAnswers);

			base.AllItemsDisplayed();
		}
		#endregion

		//-------------------------
		#region Checking
		private void OnItemMoved(StepSequenceItem target)
		{
			// Any move clears every mark, so right and wrong marks from the last check never show
			// against a new order.
			foreach (StepSequenceItem item in _items)
			{
				item.ClearMark();
			}
		}

		protected override void OnClickCheckAnswers(ButtonBase target)
		{
			// The try is used up before the test, so the check that spends the last try is the one
			// that forces the correct order.
			_numberOfTriesRemaining--;

			// allCorrect is taken before PutInOrder, so the incorrect sound still plays when the
			// order was forced.
			bool allCorrect = _items.TrueForAll(item => item.isInCorrectPlace);
			if (!allCorrect && _numberOfTriesRemaining <= 0)
			{
				PutInOrder();
			}

			foreach (StepSequenceItem item in _items)
			{
				item.Mark();
			}

			Sound.PlaySoundEffect(this, allCorrect ? Sound.SoundEffectType.CorrectAnswer : Sound.SoundEffectType.IncorrectAnswer, fullThemeXml);

			// This branch runs once per page, on the first all-correct check or on the check that
			// spends the last try.
			if (allCorrect || _numberOfTriesRemaining <= 0)
			{
				DisableButton(InteractionButtonMessage.Types.CheckAnswers);
				_stepSequenceItemContainerComponent.DisableInteractivity();
				DispatchShowInteractionInstructions(false);
				// Playback starts only when review mode calls back, after the text has given way
				// to the media.
				GetComponent<PageStepSequenceInteractionLayoutGroup>().EnterReviewMode(() => StartCoroutine(PlayBack()));
			}
		}

		private void PutInOrder()
		{
			foreach (StepSequenceItem item in _items)
			{
				item.MoveTo(item.sequenceOrder);
			}
		}
		#endregion

		//-------------------------
		#region Playback
		private IEnumerator PlayBack()
		{
			// Step numbers run from 1 to the item count, and ShowStep returns the item shown at
			// that position.
			for (int stepNumber = 1; stepNumber <= _items.Count; stepNumber++)
			{
				StepSequenceItem item = _stepSequenceItemContainerComponent.ShowStep(stepNumber);
				bool played = false;
				float startTime = Time.time;
				item.Play(target => played = true);
				// The loop polls each frame until the voice has ended and at least
				// PLAYBACK_STEP_SECONDS have passed. For example, a 0.4 s voice waits until 1 s,
				// and a 3 s voice waits until it ends.
				while (!played || Time.time - startTime < PLAYBACK_STEP_SECONDS)
				{
					yield return null;
				}
			}

			_stepSequenceItemContainerComponent.ShowAllSteps();
			DispatchInteractionComplete();
		}
		#endregion

		//-------------------------
		public override bool requiresInteractionIcon
		{
			get { return true; }
		}

		public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();

			// A completed page offers no instructions at all, not even the base ones.
			if (!completed)
			{
				interactionInstructions.AddRange(base.GetInteractionInstructions(mainInstructionText));
				interactionInstructions.AddRange(_stepSequenceItemContainerComponent.GetInteractionInstructions(mainInstructionText));
			}

			return interactionInstructions;
		}
	}
}
