/*
 * Draws an optional rounded background fill and inner border behind a text field. Start renames
 * the object and adds a RectTransform and a RawImageRounded with an inner, non-constant stroke,
 * then applies the current settings. Each Update copies the text field's RectTransform onto this
 * one, so the shape follows the text. The style properties store a new value only when it differs
 * and reapply it through SetBackgroundAndBorder. That method does nothing until Start has created
 * the image, so values set earlier take effect when Start runs.
 */
using Zalnonex.Platform.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.TextField {
    public class TextFieldBackground : MonoBehaviour {
        /// <summary>
        /// Used only while background is on; otherwise the fill becomes fully transparent white.
        /// </summary>
        private Color _backgroundColor = new Color(1, 1, 1);

        private Color _borderColor = new Color().SetFromRgb(0x282828);

        // Default values
        private float _borderThickness = 2;

        private bool _background;
        private bool _border;

        private TextMeshProUGUI _textMeshProUGuiComponent;

        private RectTransform _textFieldRectTransformComponent;

        private RawImageRounded _rawImageRoundedComponent;

        private RectTransform _rectTransformComponent;

        /// <summary>
        /// False by default, so the background does not receive pointer raycasts unless this is
        /// turned on.
        /// </summary>
        private bool _raycastTarget;

        /// <summary>
        /// Write-only; besides storing the text component, it caches that component's
        /// RectTransform, which Update uses as the source to copy from.
        /// </summary>
        public TextMeshProUGUI textMeshProUGuiComponent {
            set {
                _textMeshProUGuiComponent = value;
                _textFieldRectTransformComponent = _textMeshProUGuiComponent.gameObject.GetComponent<RectTransform>();
                // Force an update so that the rect transform can be retrieved for the first time.
                Update();
            }
        }

        public bool background {
            get => _background;
            set {
                if (_background != value) {
                    // Set new value and update
                    _background = value;
                    SetBackgroundAndBorder();
                }
            }
        }

        public bool border {
            get => _border;
            set {
                if (_border != value) {
                    // Set new value and update
                    _border = value;
                    SetBackgroundAndBorder();
                }
            }
        }

        public Color backgroundColor {
            get => _backgroundColor;
            set {
                if (_backgroundColor != value) {
                    // Set new value and update
                    _backgroundColor = value;
                    SetBackgroundAndBorder();
                }
            }
        }

        public Color borderColor {
            get => _borderColor;
            set {
                if (_borderColor != value) {
                    // Set new value and update
                    _borderColor = value;
                    SetBackgroundAndBorder();
                }
            }
        }

        public float borderThickness {
            get => _borderThickness;
            set {
                if (_borderThickness != value) {
                    // Set new value and update
                    _borderThickness = value;
                    SetBackgroundAndBorder();
                }
            }
        }
        
        public bool raycastTarget {
            get => _raycastTarget;
            set {
                if (_raycastTarget != value) {
                    // Set new value and update
                    _raycastTarget = value;
                    SetBackgroundAndBorder();
                }
            }
        }

        private void Start() {
            name = "Background and Border";
            _rectTransformComponent = gameObject.AddComponent<RectTransform>();
            _rawImageRoundedComponent = gameObject.AddComponent<RawImageRounded>();
            _rawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Inner;

            _rawImageRoundedComponent.constantStrokeWeight = false;

            SetBackgroundAndBorder();
        }

        /// <summary>
        /// Public so the text component setter can call it. Copying is skipped while neither
        /// background nor border is shown, and before Start has added this object's RectTransform.
        /// </summary>
        public void Update() {
            if (_background || _border) {
                if (_rectTransformComponent != null) {
                    _rectTransformComponent.CopyFrom(_textFieldRectTransformComponent);
                }
            }
        }

        private void SetBackgroundAndBorder() {
            if (_rawImageRoundedComponent != null) {
                if (_background) {
                    _rawImageRoundedComponent.color = _backgroundColor;
                } else {
                    _rawImageRoundedComponent.color = new Color(1, 1, 1, 0);
                }

                if (_border) {
                    _rawImageRoundedComponent.strokeColor = _borderColor;
                    _rawImageRoundedComponent.strokeWeight = _borderThickness;
                } else {
                    // A hidden border is cleared in both colour and weight, not by colour alone.
                    _rawImageRoundedComponent.strokeColor = new Color(1, 1, 1, 0);
                    _rawImageRoundedComponent.strokeWeight = 0;
                }

                // Set on every call, so the image keeps the current raycast setting along with the
                // colours.
                _rawImageRoundedComponent.raycastTarget = _raycastTarget;
            }
        }
    }
}
