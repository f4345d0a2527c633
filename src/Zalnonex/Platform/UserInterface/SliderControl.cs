/*
 * Builds a themed slider. Awake adds a CanvasGroup and a clear RawImage that takes the pointer,
 * and Start builds Track, Fill and Handle children from the local theme XML. Left-button presses
 * and drags map the pointer's x across the track onto the value range. Every value change goes
 * through SetValue, including re-applies by the minValue, maxValue and wholeNumbers setters;
 * SetValue clamps, rounds, moves the visuals and raises OnValueChanged. The class is also its own
 * ILayoutElement, reporting the preferred sizes and flexible width set on it.
 */
using System;
using System.Xml;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.UserInterface
{
    /// <summary>
    /// A horizontal slider: a track, the part of it up to the value filled, and a handle at the value. Pressing or
    /// dragging on it moves the value to the pointer; the value stays in [minValue, maxValue], on whole numbers
    /// when wholeNumbers is set. Local theme (template_component/slider): track/{height,raw_image_rounded},
    /// fill/raw_image_rounded, handle/{size,raw_image_rounded}.
    /// </summary>
    public class SliderControl : MonoBehaviour, IThemed, IInteractable, IKeyboardNavigationAccepter, ILayoutElement, IPointerDownHandler, IDragHandler
    {
        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;

        /// <summary>
        /// Starts at 0 inside the default range 0..1.
        /// </summary>
        private float _value;
        private float _minValue;
        private float _maxValue = 1f;
        private bool _wholeNumbers;
        private bool _interactable = true;
        private float _preferredWidth = -1f;
        /// <summary>
        /// Uses the same -1 for no preference as preferredWidth.
        /// </summary>
        private float _preferredHeight = -1f;
        private bool _childForceExpandWidth;

        private CanvasGroup _canvasGroupComponent;
        private RectTransform _trackRectTransformComponent;
        private RectTransform _fillRectTransformComponent;
        private RectTransform _handleRectTransformComponent;

        public event Action<SliderControl> OnValueChanged;

        //-------------------------------------------------------------------------

        public XmlNode fullThemeXml
        {
            protected get { return _fullThemeXml; }
            set { _fullThemeXml = value; }
        }

        public XmlNode localThemeXml
        {
            protected get { return _localThemeXml; }
            set { _localThemeXml = value; }
        }

        public float value
        {
            get { return _value; }
            set { SetValue(value); }
        }

        public float minValue
        {
            get { return _minValue; }
            // Re-applying the value re-clamps it: a value of 0.8 becomes 0.9 when minValue is set
            // to 0.9, which raises OnValueChanged.
            set { _minValue = value; SetValue(_value); }
        }

        public float maxValue
        {
            get { return _maxValue; }
            // For example, a value of 0.8 becomes 0.5 when maxValue is set to 0.5.
            set { _maxValue = value; SetValue(_value); }
        }

        public bool wholeNumbers
        {
            get { return _wholeNumbers; }
            // Switching whole numbers on rounds the current value at once, so 2.6 becomes 3.
            set { _wholeNumbers = value; SetValue(_value); }
        }

        public bool interactable
        {
            get { return _interactable; }
            // Needs Awake to have created the CanvasGroup. Turning off blocksRaycasts also stops
            // the slider and its children from receiving pointer events.
            set
            {
                _interactable = value;
                _canvasGroupComponent.interactable = value;
                _canvasGroupComponent.blocksRaycasts = value;
            }
        }

        /// <summary>The width the slider asks of its layout; -1 for none.</summary>
        public float preferredWidth
        {
            get { return _preferredWidth; }
            // Marks the layout for rebuild so the parent layout reads the new size.
            set { _preferredWidth = value; SetLayoutDirty(); }
        }

        public float preferredHeight
        {
            get { return _preferredHeight; }
            set { _preferredHeight = value; SetLayoutDirty(); }
        }

        /// <summary>Whether the slider takes the width left over in its layout.</summary>
        public bool childForceExpandWidth
        {
            set { _childForceExpandWidth = value; SetLayoutDirty(); }
        }

        //-------------------------------------------------------------------------

        private void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

        private void Awake()
        {
            gameObject.AddOrGetComponent<RectTransform>();
            // The CanvasGroup lets the interactable setter switch interaction and raycasting for
            // the whole slider at once.
            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            gameObject.AddComponent<RawImage>().color = Color.clear;  // the area that takes the pointer
        }

        private void Start()
        {
            VerifyDependencies();

            // Read first because it both narrows the track and sizes the handle.
            float handleSize = _localThemeXml.GetFloat("handle/size", 24f);

            GameObject track = MakeChild("Track", gameObject);
            _trackRectTransformComponent = track.GetComponent<RectTransform>();
            // A width delta of -handleSize shrinks the track by half a handle on each side, so a
            // handle centred at either end stays inside the slider. A 200-wide slider with a 24
            // handle gets a 176-wide track.
            _trackRectTransformComponent.sizeDelta = new Vector2(-handleSize, _localThemeXml.GetFloat("track/height", 8f));
            track.AddComponent<RawImageRounded>(_localThemeXml.SelectSingleNode("track/raw_image_rounded"));

            GameObject fill = MakeChild("Fill", track);
            _fillRectTransformComponent = fill.GetComponent<RectTransform>();
            // With anchorMin (0,0), anchorMax (t,1) from UpdateVisuals and a zero sizeDelta, the
            // fill covers the track from its left edge to fraction t.
            _fillRectTransformComponent.anchorMin = Vector2.zero;
            _fillRectTransformComponent.sizeDelta = Vector2.zero;
            fill.AddComponent<RawImageRounded>(_localThemeXml.SelectSingleNode("fill/raw_image_rounded"));

            GameObject handle = MakeChild("Handle", track);
            _handleRectTransformComponent = handle.GetComponent<RectTransform>();
            // Both handle anchors become (t, 0.5), so sizeDelta is the handle's full size and it
            // sits centred on the value point.
            _handleRectTransformComponent.sizeDelta = new Vector2(handleSize, handleSize);
            handle.AddComponent<RawImageRounded>(_localThemeXml.SelectSingleNode("handle/raw_image_rounded"));

            // Shows a value set before Start; earlier UpdateVisuals calls found no fill and did
            // nothing.
            UpdateVisuals();
        }

        private void OnDestroy()
        {
            // Drops all listeners held by this destroyed slider.
            OnValueChanged = null;
        }

        //-------------------------------------------------------------------------

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the left button moves the value; other buttons are ignored.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                SetValueFromPointer(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                SetValueFromPointer(eventData);
            }
        }

        private void SetValueFromPointer(PointerEventData eventData)
        {
            Vector2 localPoint;
            // Also needs Start to have built the track. The conversion uses the press camera and
            // returns false when the screen point does not reach the track's plane, and then the
            // value is left unchanged.
            if (_interactable && BaseInputEventProcessor.interactivityEnabled && _trackRectTransformComponent != null &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_trackRectTransformComponent, eventData.position, eventData.pressEventCamera, out localPoint))
            {
                Rect track = _trackRectTransformComponent.rect;
                // InverseLerp gives the pointer's fraction across the track, clamped to 0..1, and
                // Lerp maps it into the range. With xMin -88, xMax 88 and x 44 the fraction is
                // 0.75, which in a 0..10 range gives 7.5.
                SetValue(Mathf.Lerp(_minValue, _maxValue, Mathf.InverseLerp(track.xMin, track.xMax, localPoint.x)));
            }
        }

        // Clamps (and rounds) the value; when it changes, moves the fill and handle and raises OnValueChanged.
        private void SetValue(float newValue)
        {
            // Rounding comes after clamping. Math.Round sends halves to the even neighbour by
            // default, so 7.5 becomes 8 and 6.5 becomes 6.
            newValue = Mathf.Clamp(newValue, _minValue, _maxValue);
            if (_wholeNumbers)
            {
                newValue = (float)Math.Round(newValue);
            }
            // An unchanged value raises nothing, so a drag that stays on the same whole number
            // sends no events.
            if (newValue != _value)
            {
                _value = newValue;
                UpdateVisuals();
                if (OnValueChanged != null)
                {
                    OnValueChanged(this);
                }
            }
        }

        private void UpdateVisuals()
        {
            // Null until Start runs; fill and handle are created together there, so one check
            // covers both.
            if (_fillRectTransformComponent != null)
            {
                // Gives the value's place in the range, so 7.5 in 0..10 gives 0.75. A range where
                // max is not above min gives 0, with no division.
                float t = _maxValue > _minValue ? (_value - _minValue) / (_maxValue - _minValue) : 0f;
                _fillRectTransformComponent.anchorMax = new Vector2(t, 1f);
                _handleRectTransformComponent.anchorMin = new Vector2(t, 0.5f);
                _handleRectTransformComponent.anchorMax = new Vector2(t, 0.5f);
            }
        }

        private void SetLayoutDirty()
        {
            // Awake makes sure the object has a RectTransform, so the cast is not null here.
            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }

        private static GameObject MakeChild(string name, GameObject parent)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            RectTransform rectTransform = child.AddComponent<RectTransform>();
            // Anchors stretch across the parent's width and pin to its vertical middle, so
            // sizeDelta.x is a width offset from the parent and sizeDelta.y is the child's height.
            rectTransform.anchorMin = new Vector2(0f, 0.5f);
            rectTransform.anchorMax = new Vector2(1f, 0.5f);
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            rectTransform.anchoredPosition = Vector2.zero;
            return child;
        }

        //------------------------------------------------------------------------- ILayoutElement

        public void CalculateLayoutInputHorizontal() { }
        /// <summary>
        /// Nothing to compute in advance, since the layout properties read the fields directly.
        /// </summary>
        public void CalculateLayoutInputVertical() { }
        /// <summary>
        /// A value of -1 tells Unity's layout system this element sets nothing for that property.
        /// </summary>
        public float minWidth { get { return -1f; } }
        /// <summary>
        /// 1 claims a share of the spare width when childForceExpandWidth is set; -1 claims none.
        /// </summary>
        public float flexibleWidth { get { return _childForceExpandWidth ? 1f : -1f; } }
        public float minHeight { get { return -1f; } }
        public float flexibleHeight { get { return -1f; } }
        /// <summary>
        /// Priority 1 outranks layout elements of priority 0 on the same object.
        /// </summary>
        public int layoutPriority { get { return 1; } }

        //------------------------------------------------------------------------- IKeyboardNavigationAccepter

        GameObject IKeyboardNavigationAccepter.gameObject
        {
            get { return gameObject; }
        }
    }
}
