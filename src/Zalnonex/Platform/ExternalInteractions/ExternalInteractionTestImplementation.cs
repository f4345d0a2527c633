/*
 * Acts as a sample IExternalInteraction that a viewer can be exercised against. Hosts push
 * settings through write-only properties and then call Initialize. Initialize builds a disabled
 * child camera and two sphere markers, and raises OnReadyToDisplay two seconds later. Display
 * turns the camera on, requests a CheckAnswers button and raises OnDisplayStarted. The button's
 * click callback then drives the remediation and OK/Cancel events and finally OnDisplayComplete.
 * Every outgoing event goes through a private helper that skips it when nobody is subscribed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using TMPro;
using UnityEngine;

namespace Zalnonex.Platform.ExternalInteractions
{
	/// <summary>
	/// Demonstrates the external interaction interface. This implementation can be used to unit test a viewer.
	/// </summary>
	public class ExternalInteractionTestImplementation : MonoBehaviour, IExternalInteraction
	{
		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;
		private XmlNode _xml;
		private TMP_FontAsset _fontAsset;
		private float _depth;
		private bool _soundOn;
		private Camera _cameraComponent;
		private GameObject _spot1;
		private GameObject _spot2;

		/// <summary>
		/// Backing delegates for the public events. Each Dispatch or Show helper below invokes one
		/// only when it has subscribers.
		/// </summary>
		private event Action<IExternalInteraction> _onReadyToDisplay;
		private event Action<IExternalInteraction> _onDisplayStarted;
		private event Action<IExternalInteraction> _onDisplayComplete;

		private event Action<string, string, bool, Action> _onShowRemediation;
		private event Action<string, string, Action, Action> _onShowOkCancel;

		private event Action<IExternalInteraction> _onInstructionsRequested;
		private event Action<ExternalInteractionButtonMessage> _onButtonMessage;
		private event Action<int> _onJumpToStep;

		/// <summary>
		/// Public add and remove forward to the private events, so only this class can raise them.
		/// </summary>
		public event Action<IExternalInteraction> OnReadyToDisplay
		{
			add => _onReadyToDisplay += value;
			remove => _onReadyToDisplay -= value;
		}

		public event Action<IExternalInteraction> OnDisplayStarted
		{
			add => _onDisplayStarted += value;
			remove => _onDisplayStarted -= value;
		}

		public event Action<IExternalInteraction> OnDisplayComplete
		{
			add => _onDisplayComplete += value;
			remove => _onDisplayComplete -= value;
		}

		public event Action<string, string, bool, Action> OnShowRemediation
		{
			add => _onShowRemediation += value;
			remove => _onShowRemediation -= value;
		}

		public event Action<string, string, Action, Action> OnShowOkCancel
		{
			add => _onShowOkCancel += value;
			remove => _onShowOkCancel -= value;
		}

		public event Action<IExternalInteraction> OnInstructionsRequested
		{
			add => _onInstructionsRequested += value;
			remove => _onInstructionsRequested -= value;
		}

		public event Action<ExternalInteractionButtonMessage> OnButtonMessage
		{
			add => _onButtonMessage += value;
			remove => _onButtonMessage -= value;
		}

		public event Action<int> OnJumpToStep
		{
			add => _onJumpToStep += value;
			remove => _onJumpToStep -= value;
		}

		public string path { private get; set; }

		public XmlNode fullThemeXml
		{
			set { _fullThemeXml = value; }
		}

		public XmlNode localThemeXml
		{
			set { _localThemeXml = value; }
		}

		public XmlNode xml
		{
			set { _xml = value; }
		}

		public TMP_FontAsset fontAsset
		{
			set { _fontAsset = value; }
		}

		/// <summary>
		/// Stored so Initialize can apply it when the camera is created. If the camera already
		/// exists, it is updated at once.
		/// </summary>
		public float depth
		{
			set
			{
				_depth = value;
				if (_cameraComponent != null) _cameraComponent.depth = _depth;
			}
		}

		/// <summary>
		/// Defaults to the full viewport until viewportRect is set.
		/// </summary>
		private Rect _rect = new Rect(0, 0, 1, 1);
		public Rect viewportRect
		{
			set
			{
				_rect = value;
				if (_cameraComponent != null) _cameraComponent.rect = _rect;
			}
		}

		public bool paused
		{
			//This demonstration does not interact with this property.
			set { }
		}

		public bool soundOn
		{
			set { _soundOn = value; }
		}

		public bool requiresInteractionIcon => true;

		/// <summary>
		/// Must run before Display or GetInteractionInstructions, because both use the camera and
		/// spheres created here.
		/// </summary>
		public void Initialize()
		{
			GameObject cameraGameObject = new GameObject("Interaction Camera");
			cameraGameObject.transform.SetParent(gameObject.transform, false);
			cameraGameObject.layer = 10;
			cameraGameObject.transform.localPosition = new Vector3(-50, 0, -500);
			_cameraComponent = cameraGameObject.AddComponent<Camera>();
			_cameraComponent.depth = _depth;
			_cameraComponent.rect = _rect;
			// The camera stays off until Display, so nothing is rendered while the host waits for
			// OnReadyToDisplay.
			_cameraComponent.enabled = false;
			_cameraComponent.cullingMask = 2147482624;

			_spot1 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			_spot1.name = "Spot1";
			_spot1.transform.SetParent(gameObject.transform, false);
			_spot1.layer = 10;
			_spot1.transform.localPosition = new Vector3(100, 0, 50);
			_spot1.transform.localScale = new Vector3(20, 20, 20);

			_spot2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			_spot2.name = "Spot2";
			_spot2.transform.SetParent(gameObject.transform, false);
			_spot2.layer = 10;
			_spot2.transform.localPosition = new Vector3(200, 100, 50);
			_spot2.transform.localScale = new Vector3(20, 20, 20);

			// OnReadyToDisplay fires two seconds later from a coroutine, not during this call.
			StartCoroutine(ReadyToDisplay());

			IEnumerator ReadyToDisplay()
			{
				yield return new WaitForSeconds(2);
				DispatchReadyToDisplay();
			}
		}

		public void Destroy()
		{
		}

		public void Display()
		{
			_cameraComponent.enabled = true;

			// The viewer gets a request to show CheckAnswers. Only its click starts the chain: a
			// remediation window marked correct, then an OK/Cancel window, then display
			// completion.
			DispatchButtonMessage(ExternalInteractionButtonMessage.Types.CheckAnswers, ExternalInteractionButtonMessage.Actions.Show, () =>
			{
				ShowRemediationWindow(null, null, true, () =>
				{
					ShowOkCancelWindow(null, "All done.", () =>
					{
						DispatchDisplayComplete();
					},
					() =>
					{
						// Cancel asks the host to jump to step 1 before reporting completion. OK
						// only reports completion.
						DispatchOnJumpToStep(1);
						DispatchDisplayComplete();
					});
				});
			});

			// Started is dispatched right after the button request, before the user has clicked
			// anything.
			DispatchDisplayStarted();

			//The viewer should continue to display.
			StartCoroutine(StayDisplayed());

			IEnumerator StayDisplayed()
			{
				yield return null;
			}
		}

		/// <summary>
		/// Projects each sphere's world position through the interaction camera, so the instruction
		/// origins follow the current viewport rect and camera placement.
		/// </summary>
		public List<ExternalInteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			return new List<ExternalInteractionInstruction>()
			{
				new ExternalInteractionInstruction("Instructions for Spot 1", ExternalInteractionInstruction.Direction.Northeast, _cameraComponent.WorldToScreenPoint(_spot1.transform.position)),
				new ExternalInteractionInstruction("Instructions for Spot 2", ExternalInteractionInstruction.Direction.Southeast, _cameraComponent.WorldToScreenPoint(_spot2.transform.position))
			};
		}

		public void HighlightBranch(int branchNumber, bool respondingToControl)
		{
			//Not used in this example. This method is intended for use in critical thinking simulations.
		}

		public void UnhighlightAllBranches()
		{
			//Not used in this example. This method is intended for use in critical thinking simulations.
		}

		private void DispatchReadyToDisplay()
		{
			if (_onReadyToDisplay != null) _onReadyToDisplay(this);
		}

		private void DispatchDisplayStarted()
		{
			if (_onDisplayStarted != null) _onDisplayStarted(this);
		}

		private void DispatchDisplayComplete()
		{
			if (_onDisplayComplete != null) _onDisplayComplete(this);
		}

		/// <summary>
		/// Passes the dismissal callback through unchanged, so the chain in Display continues only
		/// when the host calls it.
		/// </summary>
		private void ShowRemediationWindow(string title, string message, bool correct, Action onDismissedCallback)
		{
			if (_onShowRemediation != null) _onShowRemediation(title, message, correct, onDismissedCallback);
		}

		private void ShowOkCancelWindow(string title, string message, Action onOkCallback, Action onCancelCallback)
		{
			if (_onShowOkCancel != null) _onShowOkCancel(title, message, onOkCallback, onCancelCallback);
		}

		private void DispatchInstructionsRequested()
		{
			if (_onInstructionsRequested != null) _onInstructionsRequested(this);
		}

		/// <summary>
		/// Builds a new message on each call, and every subscriber receives that same instance.
		/// </summary>
		private void DispatchButtonMessage(ExternalInteractionButtonMessage.Types type, ExternalInteractionButtonMessage.Actions action, Action onClickCallback)
		{
			if (_onButtonMessage != null) _onButtonMessage(new ExternalInteractionButtonMessage(type, action, onClickCallback));
		}

		private void DispatchOnJumpToStep(int stepNumber)
		{
			if (_onJumpToStep != null) _onJumpToStep(stepNumber);
		}
	}
}
