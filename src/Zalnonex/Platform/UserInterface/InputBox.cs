/*
 * Builds a text field from code in Awake: a rounded background, a masked text area with a
 * placeholder and a text object, and a TMP_InputField wired to them. TMP_InputField does the
 * editing, and its value changes are forwarded as OnValueChanged. ValidateInput filters each typed
 * character when restrict or limitDecimalInput calls for it. Size setters store their values and
 * reapply them through UpdateSize. The ILayoutElement members report the same values to parent
 * layouts, where a negative width or height counts as no preference.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.UserInterface
{
    /// <summary>
    /// A one-line text entry box: a rounded box holding a TMP_InputField, with a prompt shown while it is empty.
    /// restrict limits the characters that can be typed to the ones it lists; limitDecimalInput lets only one
    /// decimal separator in. A width or height below zero leaves that size to the layout.
    /// </summary>
    public class InputBox : MonoBehaviour, IInteractable, IKeyboardNavigationDynamicAccepter, ILayoutElement
    {
        /// <summary>
        /// Used as the font size, and doubled as the preferred height, when no height is set.
        /// </summary>
        private const float DEFAULT_FONT_SIZE = 24f;
        private const float TEXT_PADDING = 10f;

        private static TMP_FontAsset _fontAsset;

        /// <summary>
        /// Empty means any character may be typed.
        /// </summary>
        private string _restrict = "";
        private bool _limitDecimalInput;
        private bool _interactable = true;
        private bool _fadeWhenNotInteractable = true;
        /// <summary>
        /// -1 means no size set: sizeDelta gets zero and the layout decides.
        /// </summary>
        private float _width = -1f;
        private float _height = -1f;
        private float _unscalingFactor = 1f;
        private Color _borderColor = "0x282828".ToColor();

        private RectTransform _rectTransformComponent;
        private CanvasGroup _canvasGroupComponent;
        private RawImageRounded _rawImageRoundedComponent;
        private TMP_InputField _inputFieldComponent;
        private TextMeshProUGUI _textComponent;
        private TextMeshProUGUI _promptComponent;

        public event Action<InputBox> OnValueChanged;

        //-------------------------------------------------------------------------

        public static TMP_FontAsset fontAsset
        {
            get { return _fontAsset; }
            set { _fontAsset = value; }
        }

        public string text
        {
            get { return _inputFieldComponent.text; }
            set { _inputFieldComponent.text = value; }
        }

        public string prompt
        {
            get { return _promptComponent.text; }
            set { _promptComponent.text = value ?? ""; }
        }

        public TMP_InputField.ContentType contentType
        {
            set { _inputFieldComponent.contentType = value; }
        }

        /// <summary>The characters that can be typed; empty for any.</summary>
        public string restrict
        {
            set { _restrict = value ?? ""; UpdateValidation(); }
        }

        public bool limitDecimalInput
        {
            set { _limitDecimalInput = value; UpdateValidation(); }
        }

        public bool readOnly
        {
            set { _inputFieldComponent.readOnly = value; }
        }

        public bool onFocusSelectAll
        {
            set { _inputFieldComponent.onFocusSelectAll = value; }
        }

        public bool allowTabKey { get; set; }
        public bool allowEnterKey { get; set; }
        public bool allowEscapeKey { get; set; }

        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; UpdateInteractableState(); }
        }

        public bool fadeWhenNotInteractable
        {
            set { _fadeWhenNotInteractable = value; UpdateInteractableState(); }
        }

        public float x
        {
            set { _rectTransformComponent.anchoredPosition = new Vector2(value, _rectTransformComponent.anchoredPosition.y); }
        }

        public float y
        {
            set { _rectTransformComponent.anchoredPosition = new Vector2(_rectTransformComponent.anchoredPosition.x, value); }
        }

        public float width
        {
            set { _width = value; UpdateSize(); }
        }

        public float height
        {
            set { _height = value; UpdateSize(); }
        }

        /// <summary>Undoes the scaling of the parents for the stroke, so it keeps its weight on the screen.</summary>
        public float unscalingFactor
        {
            set { _unscalingFactor = value; UpdateSize(); }
        }

        /// <summary>The colour of the border (the box's highlight).</summary>
        public Color color
        {
            // Alias of borderColor.
            set { borderColor = value; }
        }

        public Color borderColor
        {
            // Stored as well as applied; Awake reads the field for the first stroke.
            set { _borderColor = value; _rawImageRoundedComponent.strokeColor = value; }
        }

        public Color fillColor
        {
            set { _rawImageRoundedComponent.color = value; }
        }

        //-------------------------------------------------------------------------

        private void Awake()
        {
            _rectTransformComponent = gameObject.AddOrGetComponent<RectTransform>();
            // Centre anchors and pivot make x and y offsets from the parent's centre.
            _rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
            _rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
            _rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);

            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            _rawImageRoundedComponent = gameObject.AddComponent<RawImageRounded>();
            _rawImageRoundedComponent.color = Color.white;
            _rawImageRoundedComponent.strokeColor = _borderColor;

            GameObject textArea = MakeChild("Text Area", gameObject);
            // RectMask2D clips text longer than the box, which the input field scrolls within this
            // viewport.
            textArea.AddComponent<RectMask2D>();
            // Made before the text, so the text, a later sibling, draws above the placeholder.
            _promptComponent = MakeText("Placeholder", textArea);
            _promptComponent.color = "0x808080".ToColor();
            _promptComponent.fontStyle = FontStyles.Italic;
            _textComponent = MakeText("Text", textArea);

            // Added after its parts exist, so the viewport, text and placeholder can be wired to
            // it straight away.
            _inputFieldComponent = gameObject.AddComponent<TMP_InputField>();
            _inputFieldComponent.textViewport = textArea.GetComponent<RectTransform>();
            _inputFieldComponent.textComponent = _textComponent;
            _inputFieldComponent.placeholder = _promptComponent;
            _inputFieldComponent.onFocusSelectAll = false;
            _inputFieldComponent.onValueChanged.AddListener(OnInputFieldValueChanged);

            gameObject.AddComponent<Keyable>();

            // With width and height still -1, this gives a zero size, a font size of 24 and a
            // preferred height of 48.
            UpdateSize();
        }

        private void OnDestroy()
        {
            OnValueChanged = null;
        }

        //-------------------------------------------------------------------------

        /// <summary>Makes this the selected object, which starts editing.</summary>
        public void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            // ActivateInputField starts editing once the object is selected.
            _inputFieldComponent.ActivateInputField();
        }

        public void ActivateInputField()
        {
            _inputFieldComponent.ActivateInputField();
        }

        public void DeactivateInputField()
        {
            _inputFieldComponent.DeactivateInputField();
        }

        //-------------------------------------------------------------------------

        private void OnInputFieldValueChanged(string value)
        {
            if (OnValueChanged != null)
            {
                OnValueChanged(this);
            }
        }

        private void UpdateValidation()
        {
            // The callback is installed only while a rule applies and removed when both are
            // cleared, so plain boxes accept every character.
            if (_restrict != "" || _limitDecimalInput)
            {
                _inputFieldComponent.onValidateInput = ValidateInput;
            }
            else
            {
                _inputFieldComponent.onValidateInput = null;
            }
        }

        // The character to insert into text at index, or '\0' to refuse it.
        private char ValidateInput(string text, int index, char addedChar)
        {
            // E.g. restrict "0123456789." refuses 'a' and ','.
            if (_restrict != "" && _restrict.IndexOf(addedChar) < 0)
            {
                return '\0';
            }
            // Any separator already in the text blocks a second one of either kind, e.g. "3.1"
            // refuses both '.' and ','.
            if (_limitDecimalInput && (addedChar == '.' || addedChar == ',') && (text.IndexOf('.') >= 0 || text.IndexOf(',') >= 0))
            {
                return '\0';
            }
            return addedChar;
        }

        private void UpdateInteractableState()
        {
            // Only the input field is switched off here; the box fades to half alpha when fading
            // is on.
            _inputFieldComponent.interactable = _interactable;
            _canvasGroupComponent.alpha = (_interactable || !_fadeWhenNotInteractable) ? 1f : 0.5f;
        }

        private void UpdateSize()
        {
            // Negative sizes become zero here; layout groups can then size the box from the
            // preferred values below.
            _rectTransformComponent.sizeDelta = new Vector2(Mathf.Max(_width, 0f), Mathf.Max(_height, 0f));
            // E.g. a height of 60 gives a font size of 30; no height gives 24.
            float fontSize = _height > 0f ? _height * 0.5f : DEFAULT_FONT_SIZE;
            _textComponent.fontSize = fontSize;
            _promptComponent.fontSize = fontSize;
            // Stroke 2 and corner radius 4, times the unscaling factor so parent scaling does not
            // thin them.
            _rawImageRoundedComponent.strokeWeight = 2f * _unscalingFactor;
            _rawImageRoundedComponent.radius = 4f * _unscalingFactor;
            // Parent layout groups re-read the preferred sizes on the next layout pass.
            LayoutRebuilder.MarkLayoutForRebuild(_rectTransformComponent);
        }

        private TextMeshProUGUI MakeText(string name, GameObject parent)
        {
            TextMeshProUGUI text = MakeChild(name, parent).AddComponent<TextMeshProUGUI>();
            text.font = _fontAsset;
            text.color = Color.black;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.margin = new Vector4(TEXT_PADDING, 0f, TEXT_PADDING, 0f);
            text.raycastTarget = false;
            return text;
        }

        private static GameObject MakeChild(string name, GameObject parent)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            RectTransform rectTransform = child.AddComponent<RectTransform>();
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.anchoredPosition = Vector2.zero;
            rectTransform.sizeDelta = Vector2.zero;
            return child;
        }

        //------------------------------------------------------------------------- ILayoutElement

        public void CalculateLayoutInputHorizontal() { }
        /// <summary>
        /// Nothing to calculate: every value below is read straight from the fields.
        /// </summary>
        public void CalculateLayoutInputVertical() { }
        /// <summary>
        /// -1 for min and flexible sizes makes Unity's layout ignore these values for this element.
        /// </summary>
        public float minWidth { get { return -1f; } }
        /// <summary>
        /// -1 when no width is set, so the layout ignores it.
        /// </summary>
        public float preferredWidth { get { return _width; } }
        public float flexibleWidth { get { return -1f; } }
        public float minHeight { get { return -1f; } }
        /// <summary>
        /// Without a height, twice the default font size, i.e. 48.
        /// </summary>
        public float preferredHeight { get { return _height >= 0f ? _height : DEFAULT_FONT_SIZE * 2f; } }
        public float flexibleHeight { get { return -1f; } }
        public int layoutPriority { get { return 0; } }

        //------------------------------------------------------------------------- IKeyboardNavigationDynamicAccepter

        public bool acceptKeyboardNavigation
        {
            // Keyboard navigation skips the box while it is disabled.
            get { return _interactable; }
        }

        GameObject IKeyboardNavigationDynamicAccepter.gameObject
        {
            get { return gameObject; }
        }
    }
}
