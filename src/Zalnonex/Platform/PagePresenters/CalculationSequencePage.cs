/*
 * Runs a multi-step calculation as a sequence of child calculation pages, one for each
 * "subcalculation" node. The pages are shown one at a time in a shared overlapping container, and
 * numbered buttons let the learner return to steps already created. Start processes the XML,
 * builds the container and the buttons, then presents the first step. Each next-question click or
 * bare Enter press presents the following step. Before a step is built, saved variables from the
 * previous step's first formula are written into the next step's XML, so results flow forward.
 * _currentCalculationIndex counts the steps created so far and decides which XPath node is read,
 * which buttons unlock and when the whole interaction completes.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Data;
using Zalnonex.DataObjects;
using Zalnonex.MessageHandling;
using Zalnonex.Platform.Branching;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Decorators.Office;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.PagePresenters;
using Zalnonex.Platform.Resizing;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.EventMessageProcessors;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.EventMessages;
using Zalnonex.Platform.UserInterface.InputEventProcessors;

namespace Zalnonex.Platform.PagePresenters {
	public class CalculationSequencePage : PagePresenterBase {
		#region Variables
		/// <summary>
		/// Child pages in creation order. Entry i belongs to subcalculation i+1 and to navigation
		/// button i, and both the step-number click handler and GetInteractionInstructions index it
		/// that way.
		/// </summary>
		private List<Page> _subcalculationPageComponents = new List<Page>();
		private GameObject _subcalculationPageContainer;
		/// <summary>
		/// Cloned variable nodes gathered from earlier steps. They stay for the whole sequence, so
		/// a variable saved in step 1 is still carried into step 3 unless a later save replaces it.
		/// </summary>
		private List<XmlNode> _savedVariables = new List<XmlNode>();

		private List<StepsPageNavigationStepNumberButton> _navigationButtons = new List<StepsPageNavigationStepNumberButton>();
		/// <summary>
		/// Number of subcalculation pages created so far, not the one currently visible. After step
		/// 1 is shown it is 1, so the newest page is always at index _currentCalculationIndex - 1.
		/// </summary>
		private int _currentCalculationIndex;

		private Keyable _keyableComponent;

		/// <summary>
		/// Backing flag for the next-question button's enabled state, which the Enter handler
		/// reads. Set it through the property so the matching enable or disable message is also
		/// sent.
		/// </summary>
		private bool _nextQuestionButtonInteractable;
		#endregion

		#region Monobehavior API
		protected override void Awake() {
			base.Awake();

			// Enter acts as a keyboard shortcut for the next-question button; OnDestroy removes
			// this component again.
			this._keyableComponent = this.gameObject.AddComponent<Keyable>();
			this._keyableComponent.priority = InputEventPriority.NORMAL;
			this._keyableComponent.OnEnterKeyDown += this.OnKeyableEnterKeyDown;
		}

		protected override void Start() {
			base.Start();

			ProcessXml(this.xml, true);

			// Order matters: PresentCalculation parents the new page into the container and
			// selects a navigation button, so both must exist before it runs.
			AddSubcalculationPageContainer();
			AddNavigationButtons();
			PresentCalculation();
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			Destroy(_keyableComponent);
		}
		#endregion

		#region Xml Processing
		protected override bool PreProcessNode(XmlNode child) {
			return true;
		}

		protected override void AllItemsDisplayed() {
		}
		#endregion

		#region Button Callbacks
		protected override void OnClickCheckAnswers(ButtonBase target) {
		}

		protected override void OnClickNextQuestion(ButtonBase target) {
			// The button stays disabled until the newly presented step's trap is released, which
			// keeps the learner on the step.
			this.nextQuestionButtonInteractable = false;

			PresentCalculation();
		}
		#endregion

		#region Input System Callbacks
		private void OnKeyableEnterKeyDown(Keyable target) {
			// Only a bare Enter counts, and only while the button could be clicked; stopping
			// propagation keeps the same key press from being handled again elsewhere.
			if (!target.anyModifierPressed && this.nextQuestionButtonInteractable) {
				this.OnClickNextQuestion(null);
				target.StopPropagation();
			}
		}
		#endregion

		#region Component Management
		private void AddSubcalculationPageContainer() {
			this._subcalculationPageContainer = new GameObject("Subcalculation Page Container");
			this._subcalculationPageContainer.transform.SetParent(gameObject.transform, false);

			RectTransform rectTransform = this._subcalculationPageContainer.AddComponent<RectTransform>();
			// Stretches to fill the page, with anchors 0..1 and zero size delta, while
			// ignoreLayout keeps the parent's layout from placing it. The overlap group stacks
			// every step's page in the same area, and each page's visibility decides which one
			// shows.
			rectTransform.anchorMin = new Vector2(0, 0);
			rectTransform.anchorMax = new Vector2(1, 1);
			rectTransform.pivot = new Vector2(0.5f, 0.5f);
			rectTransform.sizeDelta = new Vector2(0, 0);

			var layoutElement = this._subcalculationPageContainer.AddComponent<LayoutElement>();
			layoutElement.ignoreLayout = true;

			this._subcalculationPageContainer.AddComponent<OverlapLayoutGroup>();
		}

		private void AddNavigationButtons() {
			GameObject navigationButtonsContainer = new GameObject("Navigation Buttons Container");
			navigationButtonsContainer.transform.SetParent(this.gameObject.transform, false);
			RectTransform rectTransform = navigationButtonsContainer.AddComponent<RectTransform>();
			// Pinned to the top-right corner with zero size. The vertical group stacks buttons
			// downward from there, and the padding keeps them inside the window content area's
			// right and top offsets.
			rectTransform.anchorMin = new Vector2(1, 1);
			rectTransform.anchorMax = new Vector2(1, 1);
			rectTransform.pivot = new Vector2(1, 1);
			rectTransform.sizeDelta = new Vector2(0, 0);

			var layoutElement = navigationButtonsContainer.AddComponent<LayoutElement>();
			layoutElement.ignoreLayout = true;

			VerticalLayoutGroup verticalLayoutGroup = navigationButtonsContainer.AddComponent<VerticalLayoutGroup>();
			verticalLayoutGroup.spacing = 10;
			verticalLayoutGroup.padding = new RectOffset(0, this.gameObject.transform.GetWindowContentRectangleOffset().right, this.gameObject.transform.GetWindowContentRectangleOffset().top, 0);
			verticalLayoutGroup.childForceExpandWidth = false;
			verticalLayoutGroup.childForceExpandHeight = false;
			verticalLayoutGroup.childAlignment = TextAnchor.UpperRight;

			// One button per subcalculation node, in document order. Step numbers are 1-based, so
			// OnNumberButtonClick subtracts 1 to find the matching page.
			var subcalculationNodes = this.xml.SelectNodes("subcalculation");
			for (int i = 0; i < subcalculationNodes.Count; i++) {
				var subcalculationNode = subcalculationNodes[i];

				GameObject button = new GameObject("Button");
				button.transform.SetParent(navigationButtonsContainer.transform, false);
				var stepNumberButton = button.AddComponent<CalculationSequenceNumberButton>();
				stepNumberButton.fullThemeXml = this.fullThemeXml;
				stepNumberButton.localThemeXml = this.fullThemeXml.SelectSingleNode("template_component/content/calculation_page/buttons/step_number");

				stepNumberButton.stepTitle = subcalculationNode.GetString("title").CleanUp(false);
				stepNumberButton.stepHeader = (i + 1).ToString();
				stepNumberButton.stepHeaderNumber = (i + 1).ToString();
				stepNumberButton.stepNumber = i + 1;
				stepNumberButton.substepNumber = 0;

				stepNumberButton.media = null;

				stepNumberButton.showFullHeader = false;
				// Buttons start disabled; EnableNavigationButtons unlocks each one once its step
				// page has been created.
				stepNumberButton.interactable = false;

				this._navigationButtons.Add(stepNumberButton);
				stepNumberButton.OnClick += this.OnNumberButtonClick;
			}
		}
		#endregion

		#region Calculation Management
		private void PresentCalculation() {
			// All existing pages are hidden first, so only the new step is visible. When every
			// step already exists, nothing new is built, but the button state below is still
			// refreshed.
			this.HideCalculations();

			if (_currentCalculationIndex < this.xml.SelectNodes("subcalculation").Count) {
				// Saving reads the previous step's page and carrying forward writes into the next
				// step's XML, so both must run before that XML is cloned below.
				this.SaveVariables();
				this.CarryVariablesForward();

				var subcalculationPageContainer = new GameObject();
				subcalculationPageContainer.transform.SetParent(this._subcalculationPageContainer.transform, false);

				Page subcalculationPage = subcalculationPageContainer.AddComponent<Page>();
				subcalculationPage.fullThemeXml = this.fullThemeXml;
				subcalculationPage.localThemeXml = this.fullThemeXml.SelectSingleNode("template_component/content");
				subcalculationPage.showMediaPanelBackground = false;
				subcalculationPage.OnNavigate += this.OnNavigateSubcalculation;
				subcalculationPage.OnReadyToDisplay += this.OnReadyToDisplaySubcalculation;
				subcalculationPage.OnDisplayComplete += this.OnDisplayCompleteSubcalculation;

				// XPath positions are 1-based, so index 0 selects subcalculation[1]. The clone is
				// reshaped into a page node limited to one calculation question, and its title
				// becomes an H4 heading placed first.
				XmlNode pageNode = xml.SelectSingleNode("subcalculation[" + (_currentCalculationIndex + 1) + "]").Clone();
				pageNode = pageNode.SetLocalName("page");
				pageNode = pageNode.SetAttribute("interaction_type", "calculation");
				pageNode = pageNode.SetAttribute("questionsMaxToAsk", "1");
				pageNode.PrependChild("<H4><text>" + pageNode.GetString("title").CleanUp(true) + "</text></H4>");
				pageNode.DeleteNodes("title", false);

				// A step without its own instructions inherits the sequence's
				// interaction_instructions attribute.
				if (pageNode.GetString("@interaction_instructions").CleanUp(true) == "") {
					pageNode.SetAttribute("interaction_instructions", this.xml.GetString("@interaction_instructions").CleanUp(true));
				}

				subcalculationPage.Load(pageNode, this.startVisible, this.useTransition);
				this._subcalculationPageComponents.Add(subcalculationPage);

				subcalculationPageContainer.GetComponent<CalculationPage>().OnTrapReleased += this.OnTrapReleasedSubcalculation;

				// Incremented only after the page is stored, so index - 1 points at the page just
				// created.
				this._currentCalculationIndex++;
			}

			// Next stays visible but disabled until this step's trap release enables it.
			this.ShowButton(InteractionButtonMessage.Types.NextQuestion);
			this.nextQuestionButtonInteractable = false;

			this.EnableNavigationButtons();
			// Example with three steps: the first call builds step 1, raises the index to 1,
			// unlocks button 1 and selects it through currentPart = 0.
			this.currentPart = this._currentCalculationIndex - 1;
		}

		private void OnNavigateSubcalculation(NavigationTarget target) {
		}

		private void OnReadyToDisplaySubcalculation(Page target) {
			target.BeginDisplay();
		}

		private void OnDisplayCompleteSubcalculation(Page target) {
			// Only the first step's display completion sends the instructions message, because the
			// index is 1 only while step 1 is the newest page.
			if (this._currentCalculationIndex == 1) {
				this.DispatchShowInteractionInstructions(false);
			}
		}

		private void OnTrapReleasedSubcalculation(ITrappable target) {
			// Example with three steps: when step 3's trap is released the index is 3, equal to
			// the count, so the whole interaction completes. For steps 1 and 2, only the next
			// button is enabled.
			if (this._currentCalculationIndex == this.xml.SelectNodes("subcalculation").Count) {
				this.DispatchInteractionComplete();
			} else {
				this.nextQuestionButtonInteractable = true;
			}
		}
		#endregion

		#region Variable Management
		private void SaveVariables() {
			// Nothing is saved before the first step. After that, only the page just before the
			// one about to be built is read, and only variables of its first formula whose save
			// attribute is true.
			if (this._currentCalculationIndex > 0) {
				CalculationPage caculationPageComponent = this._subcalculationPageComponents[this._currentCalculationIndex - 1].GetComponent<CalculationPage>();
				var formulaVariableNodes = caculationPageComponent.preparedXml.SelectNodes("formulaDisplay/formulas/formula[1]/variable");
				foreach (XmlNode formulaVariableNode in formulaVariableNodes) {
					if (formulaVariableNode.GetBool("@save", false)) {
						// A saved variable with no value, range or increment is treated as the
						// step's result. Its value becomes the previous page's unrounded correct
						// answer in round-trip "R" format, so no digits are lost.
						if (	formulaVariableNode.GetString("value") == ""
							&&	formulaVariableNode.GetString("valueMinimum") == ""
							&&	formulaVariableNode.GetString("valueMaximum") == ""
							&&	formulaVariableNode.GetString("valueIncrement") == ""
							) {

							var tempFormulaVariableNode = formulaVariableNode.Clone();
							tempFormulaVariableNode.SetInnerText("value", caculationPageComponent.correctAnswerUnrounded.ToString("R"));
							this.AddVariable(tempFormulaVariableNode);
						} else {
							this.AddVariable(formulaVariableNode.Clone());
						}
					}
				}
			}
		}

		private void AddVariable(XmlNode v) {
			for (int i = 0; i < this._savedVariables.Count; i++) {
				// A saved entry whose ID attribute equals the new node's name element is replaced
				// in place; otherwise a clone is appended.
				if (this._savedVariables[i].GetString("@ID") == v.GetString("name")) {
					this._savedVariables[i] = v.Clone();
					return;
				}
			}

			this._savedVariables.Add(v.Clone());
		}

		private void CarryVariablesForward() {
			bool variableFound;

			for (int i = 0; i < this._savedVariables.Count; i++) {
				variableFound = false;
				// Each saved variable is matched by ID against the variables of the next step's
				// first formula. A match receives the saved value, and any empty name, description
				// or unit is filled from the saved copy. These edits change this.xml in place.
				var formulaVariableNodes = this.xml.SelectNodes("subcalculation[" + (this._currentCalculationIndex + 1) + "]/calculation/formulaDisplay/formulas/formula[1]/variable");
				foreach (XmlNode formulaVariableNode in formulaVariableNodes) {
					if (formulaVariableNode.GetString("@ID") == this._savedVariables[i].GetString("@ID")) {
						variableFound = true;

						formulaVariableNode.SetInnerText("value", this._savedVariables[i].GetString("value"));

						if (formulaVariableNode.GetString("name") == "") {
							formulaVariableNode.SetInnerText("name", this._savedVariables[i].GetString("name"));
						}

						if (formulaVariableNode.GetString("description") == "") {
							formulaVariableNode.SetInnerText("description", this._savedVariables[i].GetString("description"));
						}

						if (formulaVariableNode.GetString("unit") == "") {
							formulaVariableNode.SetInnerText("unit", this._savedVariables[i].GetString("unit"));
						}
					}
				}

				// try again by name
				if (!variableFound) {
					// With no ID match, variables with the same name receive only the value. When
					// neither ID nor name matches, a clone of the saved variable is appended to
					// that formula so the step can still use it.
					variableFound = false;
					formulaVariableNodes = this.xml.SelectNodes("subcalculation[" + (this._currentCalculationIndex + 1) + "]/calculation/formulaDisplay/formulas/formula[1]/variable");
					foreach (XmlNode formulaVariableNode in formulaVariableNodes) {
						if (formulaVariableNode.GetString("name") == this._savedVariables[i].GetString("name")) {
							variableFound = true;

							formulaVariableNode.SetInnerText("value", this._savedVariables[i].GetString("value"));
						}
					}

					if (!variableFound) {
						this.xml.SelectSingleNode("subcalculation[" + (this._currentCalculationIndex + 1) + "]/calculation/formulaDisplay/formulas/formula[1]").AppendChild(this._savedVariables[i].Clone());
					}
				}
			}
		}
		#endregion

		#region Navigation Button Management
		private void OnNumberButtonClick(StepsPageNavigationBaseButton target) {
			this.HideCalculations();
			// stepNumber is 1-based while the page list is 0-based.
			this.SetSubcalculationPageVisibility(this._subcalculationPageComponents[target.stepNumber - 1], true);
			this.currentPart = target.stepNumber - 1;
		}
		#endregion

		#region Visibility Management
		private void HideCalculations() {
			for (int i = 0; i < this._subcalculationPageComponents.Count; i++) {
				this.SetSubcalculationPageVisibility(this._subcalculationPageComponents[i], false);
			}
		}

		private void SetSubcalculationPageVisibility(Page subcalculationPageComponent, bool visible) {
			subcalculationPageComponent.visible = visible;
		}

		private void EnableNavigationButtons() {
			// Enables the first _currentCalculationIndex buttons, one for each step created so
			// far, and marks them visited; earlier ones are simply set again.
			for (int i = 0; i < this._currentCalculationIndex; i++) {
				this._navigationButtons[i].interactable = true;
				this._navigationButtons[i].visited = true;
			}
		}
		#endregion

		#region Public Properties
		public override bool requiresInteractionIcon {
			get {
				return true;
			}
		}
		#endregion

		#region Private Properties
		private int currentPart {
			set {
				// All buttons are deselected, then the zero-based value is selected, so exactly
				// one button shows as selected.
				for (int i = 0; i < this._navigationButtons.Count; i++) {
					this._navigationButtons[i].selected = false;
				}

				this._navigationButtons[value].selected = true;
			}
		}

		private bool nextQuestionButtonInteractable {
			get {
				return _nextQuestionButtonInteractable;
			}
			set {
				// Keeps the stored flag and the real button in step by sending the enable or
				// disable message on every set.
				this._nextQuestionButtonInteractable = value;
				if (this._nextQuestionButtonInteractable) {
					EnableButton(InteractionButtonMessage.Types.NextQuestion);
				} else {
					DisableButton(InteractionButtonMessage.Types.NextQuestion);
				}
			}
		}
		#endregion

		#region Interaction Instructions
		public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText) {
			List<InteractionInstruction> result = new List<InteractionInstruction>();
			// Starts from the newest step's own instructions.
			result.AddRange(this._subcalculationPageComponents[this._currentCalculationIndex - 1].GetComponent<CalculationPage>().GetInteractionInstructions(mainInstructionText));

			string instructionText = this.localThemeXml.GetString("calculation_page/strings/remediation/review_buttons/display_text").CleanUp(false).Trim();
			if (instructionText != "") {
				int direction = 1; // upper left
				// The extremes start inverted so the first button sets all four edges. The loop
				// yields the world-space box around all navigation buttons; for example, buttons
				// spanning x 900..960 and y 400..700 give that box.
				float left = float.MaxValue;
				float right = float.MinValue;
				float bottom = float.MaxValue;
				float top = float.MinValue;
				for (int i = 0; i < this._navigationButtons.Count; i++) {
					left = Mathf.Min(left, ((RectTransform)this._navigationButtons[i].transform).GetWorldRect().min.x);
					right = Mathf.Max(right, ((RectTransform)this._navigationButtons[i].transform).GetWorldRect().max.x);
					bottom = Mathf.Min(bottom, ((RectTransform)this._navigationButtons[i].transform).GetWorldRect().min.y);
					top = Mathf.Max(top, ((RectTransform)this._navigationButtons[i].transform).GetWorldRect().max.y);
				}

				// The extra instruction points at that box from the given direction and is
				// parented to this page.
				Vector2 pointTo = InteractionInstruction.GetWorldPointTo(left, bottom, right, top, direction);

				GameObject reviewButtonsInteractionInstructions = new GameObject();
				reviewButtonsInteractionInstructions.transform.SetParent(this.gameObject.transform, false);
				InteractionInstruction interactionInstructionComponent = reviewButtonsInteractionInstructions.AddComponent<InteractionInstruction>();
				interactionInstructionComponent.fullThemeXml = this.fullThemeXml;
				interactionInstructionComponent.localThemeXml = this.fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
				interactionInstructionComponent.caption = instructionText;
				interactionInstructionComponent.pointTo = pointTo;
				interactionInstructionComponent.direction = direction;
				interactionInstructionComponent.flags = InteractionInstruction.Flags.Normal;

				result.Add(interactionInstructionComponent);
			}

			return result;
		}
		#endregion
	}
}
