/*
 * Builds buttons, modal windows, a question popup and a loading spinner as components or new
 * children of a GameObject. Each window helper makes a named child through MakeWindow. It then
 * sets the full theme and a local theme found at a fixed path under it, the window's content and
 * its callbacks, and returns the window. The spinner is a child found by name, so
 * ShowLoadingSpinner and HideLoadingSpinner pair through LOADING_SPINNER_NAME.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Managers;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Extensions {
	public static partial class GameObjectExtensions {
		private const string OK_CANCEL_WINDOW_XPATH = "template_component/ok_cancel_window";
		private const string REMEDIATION_WINDOW_XPATH = "template_component/content/remediation_window";
		private const string INTERACTION_TRAP_WINDOW_XPATH = "template_component/content/interaction_trap_window";
		private const string EARLY_ACCESS_WINDOW_XPATH = "template_component/early_access_window";
		private const string LOADING_SPINNER_XPATH = "template_component/loading_spinner";
		private const string LOADING_SPINNER_NAME = "Loading Spinner";

		#region Buttons

		/// <summary>
		/// Makes the button class named by the node's type (text, arrow, gear, speech_bubble, graphical; anything
		/// else is an UnknownButton) on the GameObject, themed by the node.
		/// </summary>
		public static ButtonBase MakeButton(this GameObject instance, XmlNode xml, Action<ButtonBase> onInitialized){
			ButtonBase button;
			// Any other type value falls to UnknownButton, so a button is always made.
			switch(xml.GetString("type")){
				case "text": button = instance.AddComponent<TextButton>(); break;
				case "arrow": button = instance.AddComponent<ArrowButton>(); break;
				case "gear": button = instance.AddComponent<GearButton>(); break;
				case "speech_bubble": button = instance.AddComponent<SpeechBubbleButton>(); break;
				case "graphical":
					GraphicalButton graphicalButton = instance.AddComponent<GraphicalButton>();
					graphicalButton.graphicsPath = Theme.Instance.graphicsPath ?? "";
					button = graphicalButton;
					break;
				default: button = instance.AddComponent<UnknownButton>(); break;
			}
			// The global theme is preferred over the node's own document as full theme. The node
			// itself is both the local theme and the button's data.
			button.fullThemeXml = Theme.Instance.xml ?? xml.DocumentRoot();
			button.localThemeXml = xml;
			button.xml = xml;
			if(onInitialized != null){
				button.OnInitialized += onInitialized;
			}
			return button;
		}

		#endregion

		#region Windows

		/// <summary>
		/// Unity runs Awake inside AddComponent but Start later, so callers can still set the
		/// returned window's theme and texts before it starts. worldPositionStays false keeps the
		/// child in local coordinates.
		/// </summary>
		private static T MakeWindow<T>(GameObject parent, string name) where T : Component {
			GameObject windowObject = new GameObject(name);
			windowObject.transform.SetParent(parent.transform, false);
			return windowObject.AddComponent<T>();
		}

		public static OkCancelWindow ShowOkCancelWindow(this GameObject instance, XmlNode theme, string title, string message,
			Action<OkCancelWindow> onOk = null, Action<OkCancelWindow> onCancel = null){
			OkCancelWindow window = MakeWindow<OkCancelWindow>(instance, "Ok Cancel Window");
			window.fullThemeXml = theme;
			// theme must be non-null; a missing node at the path leaves localThemeXml null. Adding
			// a null callback with += leaves the event unchanged, so omitted onOk or onCancel add
			// nothing.
			window.localThemeXml = theme.SelectSingleNode(OK_CANCEL_WINDOW_XPATH);
			window.title = title ?? "";
			window.message = message;
			window.OnOk += onOk;
			window.OnCancel += onCancel;
			return window;
		}

		public static UnthemedOkCancelWindow ShowUnthemedOkCancelWindow(this GameObject instance, string title, string message,
			Action<OkCancelWindow> onOk = null, Action<OkCancelWindow> onCancel = null){
			// This variant sets no theme and passes the title through as given, null included.
			UnthemedOkCancelWindow window = MakeWindow<UnthemedOkCancelWindow>(instance, "Unthemed Ok Cancel Window");
			window.title = title;
			window.message = message;
			window.OnOk += onOk;
			window.OnCancel += onCancel;
			return window;
		}

		public static RemediationWindow ShowRemediationWindow(this GameObject instance, XmlNode theme, string title, string message, bool correct,
			Action<RemediationWindow> onDismissed){
			RemediationWindow window = MakeWindow<RemediationWindow>(instance, "Remediation Window");
			window.fullThemeXml = theme;
			// Plain and answer remediation windows share REMEDIATION_WINDOW_XPATH as local theme.
			window.localThemeXml = theme.SelectSingleNode(REMEDIATION_WINDOW_XPATH);
			window.title = title ?? "";
			window.message = message ?? "";
			window.correct = correct;
			window.OnDismissed += onDismissed;
			return window;
		}

		public static AnswersRemediationWindow ShowAnswersRemediationWindow(this GameObject instance, XmlNode theme, XmlNode question,
			IQuestionManager questionManager, Action<AnswersRemediationWindow> onDismissed, Action<AnswersRemediationWindow> onDismissedShowFinalRemediation){
			AnswersRemediationWindow window = MakeWindow<AnswersRemediationWindow>(instance, "Answers Remediation Window");
			window.fullThemeXml = theme;
			window.localThemeXml = theme.SelectSingleNode(REMEDIATION_WINDOW_XPATH);
			window.answers = question.SelectSingleNode("answers");
			// The submitted answer and the remaining tries are read once, when the window is made.
			window.submittedAnswerId = questionManager.submittedAnswer;
			window.numberOfTriesRemaining = questionManager.numberOfTriesRemaining;
			window.OnDismissed += onDismissed;
			window.OnDismissedShowFinalRemediation += onDismissedShowFinalRemediation;
			return window;
		}

		public static TrapWindow ShowInteractionTrapWindow(this GameObject instance, XmlNode theme, Action<TrapWindow> onContinue, Action<TrapWindow> onReturn){
			TrapWindow window = MakeWindow<TrapWindow>(instance, "Interaction Trap Window");
			window.fullThemeXml = theme;
			window.localThemeXml = theme.SelectSingleNode(INTERACTION_TRAP_WINDOW_XPATH);
			window.OnContinue += onContinue;
			window.OnReturn += onReturn;
			return window;
		}

		public static EarlyAccessWindow ShowEarlyAccessWindow(this GameObject instance, XmlNode theme, Action<EarlyAccessWindow> onOk){
			EarlyAccessWindow window = MakeWindow<EarlyAccessWindow>(instance, "Early Access Window");
			window.fullThemeXml = theme;
			window.localThemeXml = theme.SelectSingleNode(EARLY_ACCESS_WINDOW_XPATH);
			window.OnOk += onOk;
			return window;
		}

		/// <summary>
		/// Shows the follow-up questions in a popup on top of the GameObject; onComplete is called when they are
		/// answered, then the popup goes.
		/// </summary>
		public static InlineQuestions ShowPopupInlineQuestions(this GameObject instance, XmlNode theme, XmlNode questions, Action<InlineQuestions> onComplete){
			GameObject popup = new GameObject("Popup Inline Questions");
			popup.transform.SetParent(instance.transform, false);
			RectTransform rectTransform = popup.AddComponent<RectTransform>();
			// Anchored at the parent's centre with a top-centre pivot, the 600-wide popup hangs
			// down from the centre. The ContentSizeFitter sets its height to its content's
			// preferred height.
			rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			rectTransform.pivot = new Vector2(0.5f, 1f);
			rectTransform.sizeDelta = new Vector2(600f, 0f);
			popup.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			InlineQuestions inlineQuestions = popup.AddComponent<InlineQuestions>();
			inlineQuestions.fullThemeXml = theme;
			inlineQuestions.localThemeXml = theme.SelectSingleNode("template_component/content");
			inlineQuestions.themeGraphicsPath = Theme.Instance.graphicsPath ?? "";
			inlineQuestions.xml = questions;
			inlineQuestions.alwaysOnTop = true;
			inlineQuestions.autoAdvanceQuestions = true;
			inlineQuestions.waitForAnswer = true;
			inlineQuestions.announceAll = true;
			// When the questions release their trap, onComplete runs first, while the popup still
			// exists, and then the popup is destroyed; Unity's Destroy takes effect at the end of
			// the frame.
			inlineQuestions.OnTrapReleased += target => {
				if(onComplete != null){
					onComplete(inlineQuestions);
				}
				UnityEngine.Object.Destroy(popup);
			};

			// The ready handler is attached before Add and FinishedAdding, so it is already in
			// place for any readiness signalled while adding; it begins the display of the target
			// it receives.
			PageContentObjectDisplayer displayer = new PageContentObjectDisplayer();
			displayer.OnAllItemsReadyToDisplay += target => target.BeginDisplay();
			displayer.Add(inlineQuestions);
			displayer.FinishedAdding();
			return inlineQuestions;
		}

		#endregion

		#region Loading spinner

		/// <summary>
		/// Shows a turning arc (theme: loading_spinner/rect_transform and color) until HideLoadingSpinner.
		/// </summary>
		public static GameObject ShowLoadingSpinner(this GameObject instance, XmlNode theme){
			XmlNode xml = theme.SelectSingleNode(LOADING_SPINNER_XPATH);
			GameObject spinner = new GameObject(LOADING_SPINNER_NAME);
			spinner.transform.SetParent(instance.transform, false);
			RectTransform rectTransform = spinner.AddComponent<RectTransform>();
			// The spinner is 100 by 100 unless the theme gives loading_spinner/rect_transform.
			// With no loading_spinner node at all, the arc is also mid grey.
			rectTransform.sizeDelta = new Vector2(100f, 100f);
			if(xml != null && xml.SelectSingleNode("rect_transform") != null){
				ApplyRectTransform(rectTransform, xml.SelectSingleNode("rect_transform"));
			}
			RawImageDonut arc = spinner.AddComponent<RawImageDonut>();
			arc.color = xml != null ? xml.GetColor("color", new Color(0.5f, 0.5f, 0.5f, 1f)) : new Color(0.5f, 0.5f, 0.5f, 1f);
			// The arc spans 0 to 270 degrees and ignores raycasts, so pointer events reach
			// whatever lies under it.
			arc.beginAngle = 0f;
			arc.endAngle = 270f;
			arc.holePercent = 0.7f;
			arc.raycastTarget = false;
			// The coroutine runs on the arc component, so destroying the spinner GameObject stops
			// it.
			arc.StartCoroutine(TurnLoadingSpinner(rectTransform));
			return spinner;
		}

		public static void HideLoadingSpinner(this GameObject instance){
			// Transform.Find with a plain name searches only direct children and returns the first
			// match, so each call removes at most one spinner.
			Transform spinner = instance.transform.Find(LOADING_SPINNER_NAME);
			if(spinner != null){
				UnityEngine.Object.Destroy(spinner.gameObject);
			}
		}

		private static IEnumerator TurnLoadingSpinner(RectTransform rectTransform){
			while(true){
				// The angle comes from Time.time, not from per-frame steps, giving one clockwise
				// turn per second; e.g. at Time.time 2.25 the fraction is 0.25 and the angle is
				// -90 degrees.
				rectTransform.localRotation = Quaternion.Euler(0f, 0f, -360f * (Time.time % 1f));
				yield return null;
			}
		}

		#endregion
	}
}
