/*
 * Shows a bin holding one equation row: a caller-supplied left-hand term, a numeric entry box and
 * a unit label, centred with padding. Callers set lhs, unit and languageCode before Start. Start
 * keeps the whole theme in subclassTheme and narrows localThemeXml to its "bin" node for the base
 * class. Each edit closes the bin and raises OnSubmittedAnswerChange. submittedAnswer returns the
 * typed text with the locale decimal mark turned into ".". The highlight overrides recolour the
 * entry box, and inputEnabled switches between editable with focus and read-only.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zalnonex;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.Utilities;
using static Zalnonex.Platform.Sound;

namespace Zalnonex.Platform.PageContentObjects
{
	public class CalculationPageAnswerBox : Bin, IInstructable
	{
		/// <summary>
		/// Applied to all four sides of the row.
		/// </summary>
		private const int PADDING = 30;

		//
		// Constructors
		//

		protected override void VerifyDependencies()
		{
			base.VerifyDependencies();

			Contract.Requires(_lhs != null, "_lhs is not null");
			Contract.Requires(_unit != null, "_unit is not null");
			// The language code gives both the allowed decimal character and the conversion in
			// submittedAnswer.
			Contract.Requires(_languageCode != null, "_languageCode is not null");
		}

		protected override void Awake()
		{
			base.Awake();
		}
		
		protected override void Start()
		{
			// The clone must be taken before localThemeXml is narrowed, because the unit and
			// entry_box nodes lie outside "bin".
			subclassTheme = localThemeXml.Clone();
			localThemeXml = localThemeXml.SelectSingleNode("bin");
			
			base.Start();

			// container - contains the rest of the things so that they can be horizontally aligned
			GameObject container = new GameObject("Container");
			AddContent(container);
			container.AddComponent<RectTransform>();

			ContentSizeFitter containerContentSizeFitterComponent = container.AddComponent<ContentSizeFitter>();
			containerContentSizeFitterComponent.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
			// Height follows content, and width is left to the parent.
			containerContentSizeFitterComponent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			
			HorizontalLayoutGroup containerHorizontalLayoutGroupComponent = container.AddComponent<HorizontalLayoutGroup>();
			containerHorizontalLayoutGroupComponent.childForceExpandHeight = false;
			containerHorizontalLayoutGroupComponent.childForceExpandWidth = false;
			containerHorizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
			containerHorizontalLayoutGroupComponent.spacing = 20;
			containerHorizontalLayoutGroupComponent.padding = new RectOffset(PADDING, PADDING, PADDING, PADDING);
			// Layout uses scaled widths because the term and unit may be shrunk by
			// scaleToFitWidth.
			containerHorizontalLayoutGroupComponent.childScaleWidth = true;
			
			// LHS - equation term
			_lhs.transform.SetParent(container.transform, false);
			ContentSizeFitterMax componentContentSizeFitterMax = _lhs.AddComponent<ContentSizeFitterMax>();
			componentContentSizeFitterMax.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			// A provisional limit that is replaced once the unit's width is known.
			componentContentSizeFitterMax.maxWidth = Convert.ToSingle(197.5);
			componentContentSizeFitterMax.scaleToFitWidth = true;
			
			// Submitted - entry box
			GameObject entryBox = new GameObject();
			entryBox.transform.SetParent(container.transform, false);
			_inputBoxComponent = entryBox.AddComponent<InputBox>();
			_inputBoxComponent.x = 0;
			_inputBoxComponent.y = 0;
			_inputBoxComponent.width = -1f;
			_inputBoxComponent.height = 50;
			_inputBoxComponent.prompt = "";
			_inputBoxComponent.text = "";
			_inputBoxComponent.contentType = TMP_InputField.ContentType.Standard;
			// Only digits, minus and the locale's decimal character can be typed.
			_inputBoxComponent.restrict = "-0123456789" + _languageCode.GetDecimalCharacter();
			_inputBoxComponent.limitDecimalInput = true;
			_inputBoxComponent.interactable = true;
			_inputBoxComponent.OnValueChanged += new Action<InputBox>(OnSubmittedAnswerInputFieldChanged);
			LayoutElement inputBoxLayoutElementComponent = entryBox.AddComponent<LayoutElement>();
			inputBoxLayoutElementComponent.minWidth = 100;
			inputBoxLayoutElementComponent.preferredHeight = 50;
			inputBoxLayoutElementComponent.minHeight = 50;
			// The entry box takes the leftover width, but never less than 100.
			inputBoxLayoutElementComponent.flexibleWidth = 1;
			entryBox.AddAccessible(IAccessible.ObjectType.InputBox, localThemeXml);
			
			// set the accessible value from the pieces
			SetAccessibleValue(_inputBoxComponent);
			
			// ensure input field's text matches the member variable
			SetSubmittedAnswerFromField();
			
			// enable/disable typing as needed
			SetInputStatus();
			
			// RHS - unit
			GameObject unit = new GameObject();
			unit.transform.SetParent(container.transform, false);
			TextFieldBase unitTextFieldBaseComponent = unit.AddComponent<TextFieldBase>(subclassTheme.SelectSingleNode("unit/text_field_base"));
			unitTextFieldBaseComponent.text = _unit.Replace("_", " ");

			ContentSizeFitterMax lhsContentSizeFitterMaxComponent = _lhs.GetComponent<ContentSizeFitterMax>();
			// The term gets what the unit leaves of 530 after 200 for box and spacing, with a
			// floor of 132.5. For example, unit 100 gives 230, and unit 250 gives 80, which is
			// raised to 132.5.
			lhsContentSizeFitterMaxComponent.maxWidth = Mathf.Max(132.5f, 530 - (unitTextFieldBaseComponent.widthOnOneLine + 200)); // min(530) - unit width - (entryBox + containerSpacing + lhsSpacing)
			
			ContentSizeFitterMax containerContentSizeFitterMaxComponent = unit.AddComponent<ContentSizeFitterMax>();
			containerContentSizeFitterMaxComponent.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			// The unit gets the remainder after the term. Unit 100 leaves 100. Unit 250 leaves
			// 197.5, so the label is scaled down to fit.
			containerContentSizeFitterMaxComponent.maxWidth = 530 - (lhsContentSizeFitterMaxComponent.maxWidth + 200); // max(530) - USED - (entryBox + containerSpacing + lhsSpacing)
			containerContentSizeFitterMaxComponent.scaleToFitWidth = true;
			
			unit.AddAccessible(IAccessible.ObjectType.StaticText, subclassTheme.SelectSingleNode("unit"),
				null, unitTextFieldBaseComponent.text);

			// hide popup tab because it doesn't have any content in it
			popupTabText = "";
			// The popup tab has no content for this bin, so all its text is cleared and it is
			// hidden.
			popupBodyText = "";
			binDescription = "";
			showPopupTab = false;
			
			// set the color of the bin and the tab to match
			SetAppearanceFromContents();
			
			// Readiness is dispatched only after the whole row and its accessibility are built.
			DispatchReadyToDisplay();

			// combines the theme's value and hint with the entry box's text and prompt
			void SetAccessibleValue(InputBox inputBoxComponent)
			{
				// Theme text comes first, and the box text or prompt is appended with the
				// separator only when non-empty.
				string separator = fullThemeXml.GetString("accessibility/announcements/separator/display_text");
				string accessibleValue = subclassTheme.SelectSingleNode("entry_box").GetAccessibilityValueText();
				string accessibleHint = subclassTheme.SelectSingleNode("entry_box").GetAccessibilityHintText();
				
				if(inputBoxComponent.text != "")
				{
					accessibleValue = accessibleValue.Join(inputBoxComponent.text, separator);
				}
				
				if(inputBoxComponent.prompt != "")
				{
					accessibleHint = accessibleHint.Join(inputBoxComponent.prompt, separator);
				}
				
				// Only the value and hint change; the first argument is passed as null.
				inputBoxComponent.gameObject.UpdateAccessible(null, accessibleValue, accessibleHint);
			}
		}
		
		protected override void FadeInComplete()
		{
			base.FadeInComplete();
			
			// Input state is applied again once the fade-in has finished, so an enabled box gets
			// focus after it is visible.
			SetInputStatus();
		}
		
		public override void CloseBin()
		{
			base.CloseBin();
			
			// Closing also removes any correct or incorrect colouring.
			HighlightBinNone();
		}
		
		protected override void HighlightBinCorrect()
		{
			base.HighlightBinCorrect();
			
			// Guards against calls made before Start has created the box.
			if(_inputBoxComponent != null)
			{
				_inputBoxComponent.color = correctColor;
			}
		}
		
		protected override void HighlightBinIncorrect()
		{
			base.HighlightBinIncorrect();
			
			if(_inputBoxComponent != null)
			{
				_inputBoxComponent.color = incorrectColor;
			}
		}
		
		protected override void HighlightBinNeutral()
		{
			base.HighlightBinNeutral();
			
			if(_inputBoxComponent != null)
			{
				// Neutral and none both restore the theme's entry colour.
				_inputBoxComponent.color = subclassTheme.GetColor("entry_box/input_field/color");
			}
		}

		protected override void HighlightBinNone()
		{
			base.HighlightBinNone();

			if(_inputBoxComponent != null)
			{
				_inputBoxComponent.color = subclassTheme.GetColor("entry_box/input_field/color");
			}
		}
		
		//
		// Events
		//
		
		private event Action<CalculationPageAnswerBox> _onSubmittedAnswerChange;
		/// <summary>
		/// Explicit accessors expose the private event for subscription only.
		/// </summary>
		public event Action<CalculationPageAnswerBox> OnSubmittedAnswerChange
		{
			add
			{
				_onSubmittedAnswerChange += value;
			}
			remove
			{
				_onSubmittedAnswerChange -= value;
			}
		}
		
		private void OnSubmittedAnswerInputFieldChanged(InputBox target)
		{
			// note: Will call CloseBin because it assumes the answer was typed in
			CloseBin();
			
			// Subscribers are notified after the bin has closed.
			if(_onSubmittedAnswerChange != null)
			{
				_onSubmittedAnswerChange(this);
			}
		}
		
		//
		// Public interface
		// 

		public UnityEngine.GameObject lhs
		{
			set
			{
				_lhs = value;
			}
		}
		
		public string unit
		{
			set
			{
				_unit = value;
			}
		}
		
		public string languageCode
		{
			set
			{
				_languageCode = value;
			}
		}
		
		public bool inputEnabled
		{
			get
			{
				return _inputEnabled;
			}
			set
			{
				// Before Start the box does not exist, so SetInputStatus does nothing and Start
				// applies the stored value.
				_inputEnabled = value;

				// type-in enabled
				SetInputStatus();
				
				// set color
				SetAppearanceFromContents();
			}
		}
		
		private void SetInputStatus()
		{
			if(_inputBoxComponent != null)
			{
				if(_inputEnabled)
				{
					// When enabled, the existing text is selected on focus and the field is
					// activated. When disabled, it is read-only and deactivated.
					_inputBoxComponent.onFocusSelectAll = true;
					_inputBoxComponent.readOnly = false;
					_inputBoxComponent.ActivateInputField();
				}
				else
				{
					_inputBoxComponent.onFocusSelectAll = false;
					_inputBoxComponent.readOnly = true;
					_inputBoxComponent.DeactivateInputField();
				}
			}
		}

		public string correctAnswer
		{
			get
			{
				return _correctAnswer;
			}
			set
			{
				_correctAnswer = value;
			}
		}
		
		public string submittedAnswer
		{
			get
			{
				if(_inputBoxComponent != null)
				{
					// For example, with "," as the decimal character, "3,5" is returned as "3.5".
					// Before Start, the stored value is returned unchanged.
					return _inputBoxComponent.text.Replace(_languageCode.GetDecimalCharacter(), ".");
				}

				return _submittedAnswer;
			}
			set
			{
				// Stored first so that Start can push it into the box if the box does not exist
				// yet.
				_submittedAnswer = value;
				
				SetSubmittedAnswerFromField();
			}
		}
		
		private void SetSubmittedAnswerFromField()
		{
			if(_inputBoxComponent != null)
			{
				_inputBoxComponent.text = _submittedAnswer;
			}
		}
		
		//
		// IInstructable
		//
		
		public bool requiresInteractionIcon
		{
			get
			{
				return true;
			}
		}
		
		public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<InteractionInstruction> result = new List<InteractionInstruction>();
			
			// An empty or whitespace-only instruction produces an empty list.
			string instruction = mainInstructionText.Trim();
			if(instruction != "")
			{
				int direction = 6;
				Vector2 pointTo = rect.center;
				// The callout is aimed at the bin's centre and then adjusted for the chosen
				// direction.
				pointTo = InteractionInstruction.AdjustForDirection(pointTo, rectTransformComponent, direction, false);
			
				GameObject gameObject = new GameObject();
				// base.gameObject is needed because the local variable hides the inherited
				// property.
				gameObject.transform.SetParent(base.gameObject.transform, false);
				InteractionInstruction interactionInstructionComponent = gameObject.AddComponent<InteractionInstruction>();
				interactionInstructionComponent.fullThemeXml = fullThemeXml;
				// The callout theme is read from a fixed path in the full theme.
				interactionInstructionComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
				interactionInstructionComponent.caption = instruction;
				interactionInstructionComponent.pointTo = pointTo;
				interactionInstructionComponent.direction = direction;
				interactionInstructionComponent.flags = InteractionInstruction.Flags.Normal;
				
				result.Add(interactionInstructionComponent);
			}
			
			return result;
		}
		
		//
		// Properties
		//
		
		private GameObject _lhs;
		private string _unit;
		private string _languageCode;
		private XmlNode subclassTheme;
		private InputBox _inputBoxComponent;
		private string _correctAnswer;
		private bool _inputEnabled;
		/// <summary>
		/// Starts empty so the box shows no text until an answer is set.
		/// </summary>
		private String _submittedAnswer = "";
	}
}
