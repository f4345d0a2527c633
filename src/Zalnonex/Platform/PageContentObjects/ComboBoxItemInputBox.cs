/*
 * Turns a combo box item into a free-text entry: it builds a child input box sized and pre-filled
 * from the item's xml, and reports every edit upward. Each edit also rebuilds the text read out
 * for accessibility from the xml's value and hint, the typed text, the prompt and the
 * correct/incorrect mark. Start relies on the input box already having been created by
 * MakeInputControl. ShowAnswer and ShowMyAnswer swap the box's text between the correct value and
 * the learner's own text.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;

namespace Zalnonex.Platform.PageContentObjects
{
	public class ComboBoxItemInputBox : ComboBoxItem
	{
		InputBox _inputBoxComponent;
		/// <summary>
		/// Learner's text saved by ShowAnswer so that ShowMyAnswer can put it back.
		/// </summary>
		string _submittedAnswer;

		protected override void Awake() {
			base.Awake();
		}

		protected override void Start() {
			base.Start();

			_inputBoxComponent.gameObject.AddAccessible(IAccessible.ObjectType.ComboBoxItemInputBox, xml);
			_inputBoxComponent.gameObject.AddInteractableStatusIgnorer();
			SetAccessibleValue();
		}

		protected override void MakeInputControl() {
			var inputBoxGameObject = new UnityEngine.GameObject();
			// Passing false keeps the child's local position relative to this item instead of
			// preserving its world position.
			inputBoxGameObject.transform.SetParent(gameObject.transform, false);

			_inputBoxComponent = inputBoxGameObject.AddComponent<InputBox>();
			_inputBoxComponent.x = 0;
			_inputBoxComponent.y = 0;
			_inputBoxComponent.width = xml.GetFloat("@width");
			_inputBoxComponent.height = xml.GetFloat("@height");
			_inputBoxComponent.prompt = "";
			_inputBoxComponent.text = xml.GetString("@default");
			_inputBoxComponent.contentType = TMPro.TMP_InputField.ContentType.Standard;
			_inputBoxComponent.restrict = "";
			_inputBoxComponent.limitDecimalInput = true;
			_inputBoxComponent.interactable = true;
			_inputBoxComponent.unscalingFactor = unscalingFactor;
			_inputBoxComponent.fadeWhenNotInteractable = false;
			// The accessible text is refreshed before listeners hear of the change.
			_inputBoxComponent.OnValueChanged += (target) =>
			{
				SetAccessibleValue();
				DispatchValueChanged();
			};
		}

		/// <summary>
		/// False until the input box exists, and false while it is not interactable.
		/// </summary>
		protected override bool allowInteractionInstructions => _inputBoxComponent != null && _inputBoxComponent.interactable;
		protected override string selectedAnswer => _inputBoxComponent.text;

		protected override void SetInputControlColors(UnityEngine.Color borderColor, UnityEngine.Color fillColor) {
			_inputBoxComponent.borderColor = borderColor;
			_inputBoxComponent.fillColor = fillColor;
		}

		protected override void SetInputInteractable(bool interactable) {
			_inputBoxComponent.interactable = interactable;
		}

		protected override void SetAccessibleValue() {
			var separatorText = fullThemeXml.GetString("accessibility/announcements/separator/display_text");
			string valueText = xml.GetAccessibilityValueText();
			string hintText = xml.GetAccessibilityHintText();

			// An empty text or prompt adds nothing. If both marks are set, only the correct mark
			// is announced.
			if(_inputBoxComponent.text != "") {
				valueText = valueText.Join(_inputBoxComponent.text, separatorText);
			}
			if(_inputBoxComponent.prompt != "") {
				hintText = hintText.Join(_inputBoxComponent.prompt, separatorText);
			}

			if(_markedAsCorrect) {
				valueText = valueText.Join(fullThemeXml.GetString("accessibility/announcements/marked_correct/display_text"), separatorText);
			}
			else if(_markedAsIncorrect) {
				valueText = valueText.Join(fullThemeXml.GetString("accessibility/announcements/marked_incorrect/display_text"), separatorText);
			}

			_inputBoxComponent.gameObject.UpdateAccessible(null, valueText, hintText);
		}

		public override void ShowAnswer() {
			showMark = false;
			// The typed text must be saved before the correct value overwrites it.
			_submittedAnswer = _inputBoxComponent.text;
			_inputBoxComponent.text = xml.GetString("correctValue").CleanUp();
		}

		public override void ShowMyAnswer() {
			showMark = true;
			_inputBoxComponent.text = _submittedAnswer;
		}
	}
}
