/*
 * Wraps a TextMeshProUGUI child in a Unity UI control that sizes, aligns, rotates, pads, borders
 * and colors text, and reports its size to Unity's layout system. Awake builds a background/border
 * child, then a text child, then a disabled link Clickable on the root. Property setters push
 * values into the TMP component and mark the cached sizes dirty. UpdateValues then resizes and
 * positions the text RectTransform from the stored width, height, alignment and rotation; layout
 * callbacks, Start, dimension changes, TMP dirty-layout notifications and most alignment setters
 * all lead into it. Static scale and spacing settings are shared by every instance, text changes
 * raise OnChange once at the end of a frame, and link clicks go to ExternalWindowUtilities, the
 * Glossary or OnLinkClick subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zalnonex.Platform.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

#region Developee Generated

namespace Zalnonex.Platform.TextField
{
    #region Classes

    /// <summary>
    /// Implements IColorizable through color, ILayoutElement by deriving widths and heights from
    /// the TMP component, and ILayoutSelfController by running UpdateValues for each axis.
    /// </summary>
    public class TextFieldBase : MonoBehaviour, Zalnonex.Platform.UserInterface.IColorizable, ILayoutElement, ILayoutSelfController
    {
        #region Properties (publics); fields (privates) - with publics first

        #region Fields

        /// <summary>
        /// Padding added to preferred width, widthOnOneLine and rotatedTextSize, but not to
        /// minWidth; a TMP preferred width of 100 is reported as 102.
        /// </summary>
        private const float EXTRA_WIDTH = 2.0f;
        private const float LINE_HEIGHT_RATIO = 150.0f;
        private const float WORD_SPACING_RATIO = 16.0f;
        private const float CHARACTER_SPACING_RATIO = 12.0f;

        /// <summary>
        /// Shared by all instances: Awake assigns it to each new text component, so it has to be
        /// set before an instance wakes for that instance to use it.
        /// </summary>
        private static TMP_FontAsset _fontAsset;

        /// <summary>
        /// Multipliers indexed by scaleSetting; _scaleFactor starts at the first entry, 1.0,
        /// matching the default setting of 0.
        /// </summary>
        private static readonly float[] _scaleFactors = new float[] { 1.0f, 1.15f, 1.3f, 1.5f, 1.75f, 2.0f };
        private static int _scaleSetting = 0;
        private static float _scaleFactor = _scaleFactors[_scaleSetting];

        /// <summary>
        /// Tables indexed by the three spacing settings; Awake copies the selected entries into TMP
        /// lineSpacing, wordSpacing and characterSpacing of each new text component.
        /// </summary>
        private static readonly float[] _lineSpacings = new float[] { 0.0f, 25.0f, 50.0f, 75.0f, 100.0f };
        private static readonly float[] _wordSpacings = new float[] { 0.0f, 8.0f, 16.0f, 24.0f, 32.0f };
        private static readonly float[] _characterSpacings = new float[] { 0.0f, 6.0f, 12.0f, 18.0f, 24.0f };
        private static int _lineSpacingSetting = 0;
        private static int _wordSpacingSetting = 0;
        private static int _characterSpacingSetting = 0;
        /// <summary>
        /// Current values picked from the tables; the static setters and Awake keep them in step
        /// with the setting indices.
        /// </summary>
        private static float _lineSpacing = 0.0f;
        private static float _wordSpacing = 0.0f;
        private static float _characterSpacing = 0.0f;

        /// <summary>
        /// Components created in Awake; the root holds the Canvas, CanvasGroup and Clickable, while
        /// the text and background live on two separate child objects.
        /// </summary>
        private GameObject _textField;
        private TextMeshProUGUI _textMeshProUGuiComponent;
        private TextFieldBackground _textFieldBackgroundComponent;
        private ItalicSpacingCorrector _italicSpacingCorrectorComponent;
        private RectTransform _rectTransformComponent;
        private Canvas _canvas;
        private CanvasGroup _canvasGroupComponent;
        private UserInterface.InputEventProcessors.Clickable _clickableComponentForLinks;
        /// <summary>
        /// When true, UpdateValues multiplies the explicit width, height and font size by
        /// _unscaleFactor.
        /// </summary>
        private bool _constantSize;
        private bool _fontAutosize;
        /// <summary>
        /// Replaced in Awake by a zero RectOffset and read by SetMargin to build the TMP margin.
        /// </summary>
        private RectOffset _padding;
        private bool _background;
        private bool _border;
        /// <summary>
        /// Positive values fix the text rect size on that axis; zero or less falls back to the root
        /// rect, then to TMP's preferred size.
        /// </summary>
        private float _width;
        private float _height;
        /// <summary>
        /// Kept in the range [0, 360) by the rotation setter through Mathf.Repeat.
        /// </summary>
        private float _rotation;
        private bool _multiline;
        private RectTransform _textFieldRectTransformComponent;
        /// <summary>
        /// Cached results of ComputeDerivedWidths, valid while _updateDerivedWidths is false and
        /// autosizing is off.
        /// </summary>
        private float _widthOfLongestWord;
        private float _widthOnOneLine;
        /// <summary>
        /// Last lossyScale seen by UpdateStoredUnscaleFactor; the unscale factor is recomputed only
        /// when the scale differs from this value.
        /// </summary>
        private Vector3 _lossyScale;
        /// <summary>
        /// The pending-change flag and the running end-of-frame coroutine; a non-null coroutine
        /// keeps Update from starting a second one.
        /// </summary>
        private bool _textChanged;
        private Coroutine _waitForEndOfFrame;
        private bool _hasItalics;
        private bool _alignUsingRotatedBounds;
        private bool _isRotated90Or270Degrees;

        /// <summary>
        /// Only kerning is enabled as an OpenType feature on the text component.
        /// </summary>
        private readonly List<OTL_FeatureTag> _fontFeatures = new List<OTL_FeatureTag> { OTL_FeatureTag.kern };

        /// <summary>
        /// _text is the raw value the caller set; _processedText is the ConvertMarkdown output that
        /// TMP displays and that the word widths are measured from.
        /// </summary>
        private string _text = "";
        private string _processedText = "";
        private TextFieldAlign _align = TextFieldAlign.Left;
        private float _alpha = 1.0f;
        private Color _color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        private TextFieldFontStyle _fontStyle = TextFieldFontStyle.Normal;
        /// <summary>
        /// Logical size; TMP receives fontSize × _scaleFactor × 2 in Awake and in the setter, so 12
        /// at scaleSetting 2 becomes 12 × 1.3 × 2 = 31.2.
        /// </summary>
        private float _fontSize = 12.0f;
        private bool _richText = true;
        /// <summary>
        /// Added to each side in the TMP margin and to both sides in the layout widths and the
        /// computed text size when border is true.
        /// </summary>
        private float _borderThickness = 2;
        private TextFieldHorizontalAlign _halign = TextFieldHorizontalAlign.Left;
        private TextFieldVerticalAlign _valign = TextFieldVerticalAlign.Top;

        // ILayoutElement Members
        private float _minHeight = -1;
        /// <summary>
        /// The -1 values stand until CalculateLayoutInputHorizontal and
        /// CalculateLayoutInputVertical fill them from the TMP component.
        /// </summary>
        private float _minWidth = -1;
        private float _preferredHeight = -1;
        private float _preferredWidth = -1;
        private float _flexibleHeight = -1;
        private float _flexibleWidth = -1;
        private int _layoutPriority = 1;

        private bool _updateDerivedWidths = true;  // Used by lazy evaluation getters for all derived widths
        /// <summary>
        /// 1.0 means no correction; it is recomputed only while constantSize is on and reset to 1.0
        /// when constantSize is turned off.
        /// </summary>
        private float _unscaleFactor = 1.0f;
        private bool _updateTextSize = true;  // Used as a lazy evaluation for _textSize
        /// <summary>
        /// Cached rendered size of the text, plus twice the border thickness on each axis when
        /// border is true.
        /// </summary>
        private Vector2 _textSize = new Vector2(0.0f, 0.0f);

        #region Events

        #endregion

        #endregion

        #endregion

        #region Methods (publics); properties (publics) - with publics first

        #region Static settings

        public static TMP_FontAsset fontAsset
        {
            // The getter is private, so only this class reads the shared font, in Awake.
            private get { return _fontAsset; }
            set { _fontAsset = value; }
        }

        public static int scaleSetting
        {
            get { return _scaleSetting; }
            set
            {
                // Out-of-range values are clamped rather than rejected: 9 becomes 5 (factor 2.0)
                // and -3 becomes 0 (factor 1.0).
                _scaleSetting = Mathf.Clamp(value, 0, maximumScaleSettingValue);
                _scaleFactor = _scaleFactors[_scaleSetting];
            }
        }

        public static int maximumScaleSettingValue
        {
            // Six entries give a highest valid setting of 5.
            get { return _scaleFactors.Length - 1; }
        }

        public static int lineSpacingSetting
        {
            get { return _lineSpacingSetting; }
            set
            {
                // Clamped like scaleSetting; 7 becomes 4, selecting a line spacing of 100.
                _lineSpacingSetting = Mathf.Clamp(value, 0, maximumLineSpacingSettingValue);
                _lineSpacing = _lineSpacings[_lineSpacingSetting];
            }
        }

        public static int wordSpacingSetting
        {
            get { return _wordSpacingSetting; }
            set
            {
                // A word spacing of 8 at setting 1 up to 32 at setting 4; larger values clamp to
                // 4.
                _wordSpacingSetting = Mathf.Clamp(value, 0, maximumWordSpacingSettingValue);
                _wordSpacing = _wordSpacings[_wordSpacingSetting];
            }
        }

        public static int characterSpacingSetting
        {
            get { return _characterSpacingSetting; }
            set
            {
                // A character spacing of 6 at setting 1 up to 24 at setting 4; larger values clamp
                // to 4.
                _characterSpacingSetting = Mathf.Clamp(value, 0, maximumCharacterSpacingSettingValue);
                _characterSpacing = _characterSpacings[_characterSpacingSetting];
            }
        }

        public static int maximumLineSpacingSettingValue
        {
            get { return _lineSpacings.Length - 1; }
        }

        public static int maximumWordSpacingSettingValue
        {
            get { return _wordSpacings.Length - 1; }
        }

        public static int maximumCharacterSpacingSettingValue
        {
            get { return _characterSpacings.Length - 1; }
        }

        #endregion

        #region ILayoutController

        /// <summary>
        /// Both ILayoutSelfController calls run the full UpdateValues, which covers both axes, so
        /// one layout pass runs it twice.
        /// </summary>
        public void SetLayoutHorizontal()
        {
            UpdateValues();
        }

        public void SetLayoutVertical()
        {
            UpdateValues();
        }

        #endregion

        #region ILayoutElement

        public void CalculateLayoutInputHorizontal()
        {
            // Skips the calculation until Awake has created the text component; the fields keep
            // their earlier values meanwhile.
            if (_textMeshProUGuiComponent != null)
            {
                if (_border)
                {
                    // Border thickness counts on both sides; a TMP preferred width of 100 with
                    // thickness 2 gives 100 + 4 + 2 = 106, and minWidth gets 4 added but not
                    // EXTRA_WIDTH.
                    _preferredWidth = _textMeshProUGuiComponent.preferredWidth + (_borderThickness * 2.0f) + EXTRA_WIDTH;
                    _minWidth = _textMeshProUGuiComponent.minWidth + (_borderThickness * 2.0f);
                    _flexibleWidth = _textMeshProUGuiComponent.flexibleWidth;
                }
                else
                {
                    _preferredWidth = _textMeshProUGuiComponent.preferredWidth + EXTRA_WIDTH;
                    _minWidth = _textMeshProUGuiComponent.minWidth;
                    _flexibleWidth = _textMeshProUGuiComponent.flexibleWidth;
                }
            }
        }

        public void CalculateLayoutInputVertical()
        {
            if (_textMeshProUGuiComponent != null)
            {
                // Empty text reports 0; otherwise the smaller of TMP's preferred height and the
                // rendered textHeight, plus 0.01, plus the top (y) and bottom (w) margins. A
                // preferred height of 40, a rendered height of 36 and margins of 2 and 3 give
                // 41.01.
                _preferredHeight = _textMeshProUGuiComponent.text == "" ? 0.0f : Mathf.Min(_textMeshProUGuiComponent.preferredHeight, textHeight) + 0.01f + _textMeshProUGuiComponent.margin.y + _textMeshProUGuiComponent.margin.w;
                // Minimum equals preferred, so the layout is asked never to make the control
                // shorter than the full text.
                _minHeight = _preferredHeight;
                _flexibleHeight = _textMeshProUGuiComponent.flexibleHeight;
            }
        }

        public float flexibleHeight
        {
            get { return _flexibleHeight; }
        }

        public float flexibleWidth
        {
            get { return _flexibleWidth; }
        }

        public float minHeight
        {
            get { return _minHeight; }
        }

        public float minWidth
        {
            get { return _minWidth; }
        }

        public float preferredHeight
        {
            get { return _preferredHeight; }
        }

        public float preferredWidth
        {
            get { return _preferredWidth; }
        }

        public int layoutPriority
        {
            get { return _layoutPriority; }
            set { _layoutPriority = value; }
        }
        /// <summary>
        /// The root RectTransform set up in Awake, not the text child's.
        /// </summary>
        public RectTransform rectTransform
        {
            get { return _rectTransformComponent; }
        }

        #endregion

        #region IColorizable members

        public Color color
        {
            get { return _color; }
            set
            {
                // Only a change is pushed to TMP; the background and border colors are separate
                // properties.
                if (_color != value)
                {
                    _color = value;
                    _textMeshProUGuiComponent.color = _color;
                }
            }
        }

        #endregion

        #region TextFieldBase members

        #endregion TextFieldBase members

        #endregion

        #region Methods (privates) - with publics first

        #region Events

        /// <summary>
        /// The public event wraps a private backing event so HandleLink and linksAreForGlossary can
        /// test and invoke the subscriber list directly.
        /// </summary>
        public event Action<TextFieldBase, string, string> OnLinkClick
        {
            add
            {
                _onLinkClick += value;
            }
            remove
            {
                _onLinkClick -= value;
            }
        }
        private event Action<TextFieldBase, string, string> _onLinkClick;

        /// <summary>
        /// Raised from OnDirtyLayout after UpdateValues has repositioned the text.
        /// </summary>
        public event Action<TextFieldBase> OnLayoutDirty
        {
            add
            {
                _onLayoutDirty += value;
            }
            remove
            {
                _onLayoutDirty -= value;
            }
        }
        private event Action<TextFieldBase> _onLayoutDirty;

        /// <summary>
        /// Raised only from CallTextChangedAtEndOfFrame, at most once per scheduled coroutine.
        /// </summary>
        public event Action<TextFieldBase> OnChange
        {
            add
            {
                _onChange += value;
            }
            remove
            {
                _onChange -= value;
            }
        }
        private event Action<TextFieldBase> _onChange;

        #endregion

        #region Unity MonoBehavior Methods

        void Awake()
        {
            // Zero padding, so SetMargin starts from border and italic adjustments only.
            _padding = new RectOffset(0, 0, 0, 0);

            //
            // Caching new RectTransform() might seem like a good idea, but it doesn't add much as there is little in the constructor anyway.
            // The bottleneck is GetComponent<>().
            // With recent versions of Unity GetComponent<>() is fast, but it is not without additional overhead.
            // To address the overhead when calling GetComponent<>() multiple times, the GameObjectExtensions.AddOrGetComponent() was
            // created.  This allows a class to check and acquire a reference to a component only if that reference is null.
            // This can save up to three GetComponent<>() calls on RectTransform, Canvas, and GraphicRaycaster.
            //

            _rectTransformComponent = gameObject.AddOrGetComponent<RectTransform>();
            // The root stretches to fill its parent with no size offset and a centered pivot.
            _rectTransformComponent.anchorMin = new Vector2(0.0f, 0.0f);
            _rectTransformComponent.anchorMax = new Vector2(1.0f, 1.0f);
            _rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
            _rectTransformComponent.sizeDelta = new Vector2(0.0f, 0.0f);

            // The Canvas is kept and exposed through the canvas property.
            _canvas = gameObject.AddOrGetComponent<Canvas>();

            gameObject.AddOrGetComponent<GraphicRaycaster>();  // this is added for the component editor

            // The CanvasGroup carries the control-wide alpha and the interactable and raycast
            // flags.
            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            _canvasGroupComponent.alpha = _alpha;

            // The background child is created before the text child, so it is the earlier sibling
            // and is drawn beneath the text; raycastTarget is off so it does not take clicks.
            GameObject _textFieldBackgroundGameObject = new GameObject();
            _textFieldBackgroundGameObject.transform.SetParent(gameObject.transform, false);
            _textFieldBackgroundComponent = _textFieldBackgroundGameObject.AddComponent<TextFieldBackground>();
            _textFieldBackgroundComponent.background = _background;
            _textFieldBackgroundComponent.border = _border;
            _textFieldBackgroundComponent.borderThickness = _borderThickness;
            _textFieldBackgroundComponent.raycastTarget = false;
            // Both flags are false by default, so the background child starts inactive.
            SetBackgroundAndBorderActiveStatus();

            _textField = new GameObject("TextField");
            _textField.transform.SetParent(gameObject.transform, false);
            // The text child gets the TMP component that every property below configures.
            _textMeshProUGuiComponent = _textField.AddComponent<TextMeshProUGUI>();
            _textField.AddComponent<TextFieldScaleStaticSetter>();
            _textMeshProUGuiComponent.alignment = TextAlignmentOptions.TopLeft;
            _textMeshProUGuiComponent.alpha = 1.0f;
            _textMeshProUGuiComponent.color = _color;
            _textMeshProUGuiComponent.enableAutoSizing = _fontAutosize;
            _textMeshProUGuiComponent.fontFeatures = _fontFeatures;
            // Wrapping follows _multiline: NoWrap keeps single-line fields on one line regardless
            // of width.
            _textMeshProUGuiComponent.textWrappingMode = _multiline ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
            _textMeshProUGuiComponent.extraPadding = true;
            _textMeshProUGuiComponent.font = fontAsset;
            // With the defaults this is 12 × 1.0 × 2 = 24; fontSizeMax matches it so autosizing
            // can only shrink the text, down to 1.
            _textMeshProUGuiComponent.fontSize = _fontSize * _scaleFactor * 2.0f;
            _textMeshProUGuiComponent.fontSizeMin = 1.0f;
            _textMeshProUGuiComponent.fontSizeMax = _fontSize * _scaleFactor * 2.0f;
            _textMeshProUGuiComponent.overflowMode = TextOverflowModes.Overflow;
            // Rich text starts off and is decided by SetRichText from the processed text.
            _textMeshProUGuiComponent.richText = false;
            _textMeshProUGuiComponent.text = "";
            _textMeshProUGuiComponent.useGUILayout = false;

            // Recomputes the spacing values from the current static indices before applying them
            // to this instance's text component.
            _lineSpacing = _lineSpacings[_lineSpacingSetting];
            _wordSpacing = _wordSpacings[_wordSpacingSetting];
            _characterSpacing = _characterSpacings[_characterSpacingSetting];
            _textMeshProUGuiComponent.lineSpacing = _lineSpacing;
            _textMeshProUGuiComponent.wordSpacing = _wordSpacing;
            _textMeshProUGuiComponent.characterSpacing = _characterSpacing;

            // TMP's dirty-layout notification runs UpdateValues and then raises OnLayoutDirty.
            _textMeshProUGuiComponent.RegisterDirtyLayoutCallback(OnDirtyLayout);

            // Stretch anchors and a top-left pivot as a starting point; SetPivotAndAlignment below
            // replaces anchors and pivot from the alignment settings.
            _textFieldRectTransformComponent = _textMeshProUGuiComponent.rectTransform;
            _textFieldRectTransformComponent.anchorMin = new Vector2(0.0f, 0.0f);
            _textFieldRectTransformComponent.anchorMax = new Vector2(1.0f, 1.0f);
            _textFieldRectTransformComponent.pivot = new Vector2(0.0f, 1.0f);
            _textFieldRectTransformComponent.sizeDelta = new Vector2(0.0f, 0.0f);

            // The background component gets the text component reference so it can follow the
            // text.
            _textFieldBackgroundComponent.textMeshProUGuiComponent = _textMeshProUGuiComponent;

            // These three need the text component and its RectTransform, so they run only after
            // both are created.
            SetRichText();
            SetMargin();
            SetPivotAndAlignment();

            // The Clickable stays disabled until the text setter finds at least one link.
            _clickableComponentForLinks = gameObject.AddComponent<UserInterface.InputEventProcessors.Clickable>();
            _clickableComponentForLinks.enabled = false;
            _clickableComponentForLinks.OnLeftClick += OnClickableLeftClick;
        }

        void Start()
        {
            // The first full sizing pass, after Awake has created all components.
            UpdateValues();
        }

        void OnRectTransformDimensionsChange()
        {
            // Guards against calls before Awake has created the text component; the rendered size
            // is marked stale because a new rect size can change wrapping.
            if (_textMeshProUGuiComponent != null)
            {
                UpdateValues();
                _updateTextSize = true;
            }
        }

        /// <summary>
        /// Registered with TMP in Awake; subscribers to OnLayoutDirty see the field after it has
        /// been resized and realigned.
        /// </summary>
        private void OnDirtyLayout()
        {
            UpdateValues();
            if (_onLayoutDirty != null)
            {
                _onLayoutDirty(this);
            }
        }

        #endregion

        #region UpdateValues

        void Update()
        {
            // Checked every frame while constantSize is on; UpdateValues runs only when the
            // unscale factor actually changed.
            if (_constantSize)
            {
                float oldUnscaleFactor = _unscaleFactor;
                UpdateStoredUnscaleFactor();
                if (_unscaleFactor != oldUnscaleFactor)
                {
                    UpdateValues();
                }
            }
            // Several text changes before the coroutine completes share one OnChange call, because
            // the flag stays true and only one coroutine runs.
            if (_textChanged && _waitForEndOfFrame == null)
            {
                _waitForEndOfFrame = StartCoroutine(CallTextChangedAtEndOfFrame());
            }
        }

        private IEnumerator CallTextChangedAtEndOfFrame()
        {
            // The flag and coroutine reference are cleared before subscribers run, so a handler
            // that sets text again schedules a fresh OnChange on a later frame.
            yield return new WaitForEndOfFrame();
            _textChanged = false;
            _waitForEndOfFrame = null;
            if (_onChange != null)
            {
                _onChange(this);
            }
        }

        /// <summary>
        /// Use this member to update all widths and font size if fontAutosize is off and
        /// all widths if fontAutosize is on
        /// </summary>
        public void UpdateValues()
        {
            // In some circumstances, the text size computed by ForceMeshUpdate() is smaller than the width and height specified by the user.
            // Those specified width and height are retained, which means that the resulting text field size will be one value in one dimension
            // and another value in the other.  In extreme cases this can lead to resulting text field one dimension being larger than the
            // specified width or height.
            void UpdateHorizontal()
            {
                // Explicit width wins, scaled when constantSize is on: width 200 with an unscale
                // factor of 0.5 gives 100. Otherwise the root width, then TMP's preferred width.
                if (_width > 0.0f)
                {
                    if (_constantSize)
                        _textFieldRectTransformComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _width * _unscaleFactor);
                    else
                        _textFieldRectTransformComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _width);
                }
                else if (_rectTransformComponent.rect.width > 0.0f)
                {
                    _textFieldRectTransformComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _rectTransformComponent.rect.width);
                }
                else
                {
                    _textFieldRectTransformComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _textMeshProUGuiComponent.preferredWidth);
                }
            }

            // In some circumstances, the text size computed by ForceMeshUpdate() is smaller than the width and height specified by the user.
            // Those specified width and height are retained, which means that the resulting text field size will be one value in one dimension
            // and another value in the other.  In extreme cases this can lead to resulting text field one dimension being larger than the
            // specified width or height.
            void UpdateVertical()
            {
                // Same order as the horizontal case: explicit height, then the root rect height,
                // then TMP's preferred height.
                if (_height > 0.0f)
                {
                    if (_constantSize)
                        _textFieldRectTransformComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _height * _unscaleFactor);
                    else
                        _textFieldRectTransformComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _height);
                }
                else if (_rectTransformComponent.rect.height > 0.0f)
                {
                    _textFieldRectTransformComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _rectTransformComponent.rect.height);
                }
                else
                {
                    _textFieldRectTransformComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _textMeshProUGuiComponent.preferredHeight);
                }
            }

            /// <summary>
            /// This method positions the underlying text field.  If the text is rotated by +90 or -90
            /// degrees or +-180 degrees, then the bounding box needs to be adjusted so that the alignment rules
            /// for TextMeshPro are respected.  This adjustment is done to the text field's RectTransform's
            /// anchored position.  Because the text field is a child of a control's parent, we know
            /// the bounding box of the text field has to align with the bounding box of the parent to
            /// satisfy the current alignment condition.
            /// </summary>
            void UpdateRotatedAlignment()
            {
                // Without rotated-bounds alignment, the anchors and pivot from
                // SetPivotFromAlignment place the text, so the offset is zero.
                if (!_alignUsingRotatedBounds)
                {
                    _textFieldRectTransformComponent.anchoredPosition = Vector2.zero;
                }
                else
                {
                    // Resets the offset before measuring, so the transformed corners show the
                    // unshifted position and an earlier adjustment is not added twice.
                    _textFieldRectTransformComponent.anchoredPosition = Vector2.zero;

                    Bounds textBounds = _textMeshProUGuiComponent.textBounds;
                    // The four corners of the rendered text bounds, in the text rect's local
                    // space.
                    Vector3[] corners = new Vector3[4];
                    corners[0] = new Vector3(textBounds.min.x, textBounds.min.y, 0.0f);
                    corners[1] = new Vector3(textBounds.min.x, textBounds.max.y, 0.0f);
                    corners[2] = new Vector3(textBounds.max.x, textBounds.max.y, 0.0f);
                    corners[3] = new Vector3(textBounds.max.x, textBounds.min.y, 0.0f);

                    // Each corner goes to world space and back into the root's space; the running
                    // min and max give the axis-aligned box around the rotated text.
                    Vector3 worldPosition = _textFieldRectTransformComponent.TransformPoint(corners[0]);
                    Vector3 localPosition = _rectTransformComponent.InverseTransformPoint(worldPosition);
                    Vector2 rotatedMinimum = localPosition;
                    Vector2 rotatedMaximum = localPosition;

                    // Finding the minimum and maximum 2D points in the rotated bounds.
                    // Remember, the rotation is around the centerpoint of the text field.
                    for (int i = 1; i < corners.Length; i++)
                    {
                        worldPosition = _textFieldRectTransformComponent.TransformPoint(corners[i]);
                        localPosition = _rectTransformComponent.InverseTransformPoint(worldPosition);
                        rotatedMinimum = Vector2.Min(rotatedMinimum, (Vector2)localPosition);
                        rotatedMaximum = Vector2.Max(rotatedMaximum, (Vector2)localPosition);
                    }

                    // The root rect in its own local space; each alignment case moves an edge or
                    // the center of the rotated box onto the matching edge or center of this rect.
                    Rect availableRect = _rectTransformComponent.rect;
                    Vector2 rotatedCenter = (rotatedMinimum + rotatedMaximum) * 0.5f;
                    Vector2 adjustment = Vector2.zero;

                    // At rotation 270 the local z angle is 90, so lines read upward: horizontal
                    // alignment acts on y with Left at yMin, and the top of the text faces -x so
                    // Top goes to xMin. Baseline matches no case and leaves that axis at 0.
                    void SetNegative90Alignment()
                    {
                        switch (_halign)
                        {
                            case TextFieldHorizontalAlign.Left: adjustment.y = availableRect.yMin - rotatedMinimum.y; break;
                            case TextFieldHorizontalAlign.Center: adjustment.y = availableRect.center.y - rotatedCenter.y; break;
                            case TextFieldHorizontalAlign.Right: adjustment.y = availableRect.yMax - rotatedMaximum.y; break;
                        }
                        switch (_valign)
                        {
                            case TextFieldVerticalAlign.Bottom: adjustment.x = availableRect.xMax - rotatedMaximum.x; break;
                            case TextFieldVerticalAlign.Middle: adjustment.x = availableRect.center.x - rotatedCenter.x; break;
                            case TextFieldVerticalAlign.Top: adjustment.x = availableRect.xMin - rotatedMinimum.x; break;
                        }
                    }

                    // At rotation 90 the lines read downward: Left goes to yMax and Top to xMax,
                    // the mirror of the 270 case.
                    void SetPositive90Alignment()
                    {
                        switch (_halign)
                        {
                            case TextFieldHorizontalAlign.Left: adjustment.y = availableRect.yMax - rotatedMaximum.y; break;
                            case TextFieldHorizontalAlign.Center: adjustment.y = availableRect.center.y - rotatedCenter.y; break;
                            case TextFieldHorizontalAlign.Right: adjustment.y = availableRect.yMin - rotatedMinimum.y; break;
                        }
                        switch (_valign)
                        {
                            case TextFieldVerticalAlign.Bottom: adjustment.x = availableRect.xMin - rotatedMinimum.x; break;
                            case TextFieldVerticalAlign.Middle: adjustment.x = availableRect.center.x - rotatedCenter.x; break;
                            case TextFieldVerticalAlign.Top: adjustment.x = availableRect.xMax - rotatedMaximum.x; break;
                        }
                    }

                    // At rotation 180 both axes flip: Left goes to xMax and Top to yMin.
                    void Set180Alignment()
                    {
                        switch (_halign)
                        {
                            case TextFieldHorizontalAlign.Left: adjustment.x = availableRect.xMax - rotatedMaximum.x; break;
                            case TextFieldHorizontalAlign.Center: adjustment.x = availableRect.center.x - rotatedCenter.x; break;
                            case TextFieldHorizontalAlign.Right: adjustment.x = availableRect.xMin - rotatedMinimum.x; break;
                        }
                        switch (_valign)
                        {
                            case TextFieldVerticalAlign.Bottom: adjustment.y = availableRect.yMax - rotatedMaximum.y; break;
                            case TextFieldVerticalAlign.Middle: adjustment.y = availableRect.center.y - rotatedCenter.y; break;
                            case TextFieldVerticalAlign.Top: adjustment.y = availableRect.yMin - rotatedMinimum.y; break;
                        }
                    }

                    // Direct mapping; with Left, a rect xMin of -50 and a box min x of -30 give
                    // adjustment.x = -20, moving the text 20 units left.
                    void SetUnrotatedAxisAlignment()
                    {
                        switch (_halign)
                        {
                            case TextFieldHorizontalAlign.Left: adjustment.x = availableRect.xMin - rotatedMinimum.x; break;
                            case TextFieldHorizontalAlign.Center: adjustment.x = availableRect.center.x - rotatedCenter.x; break;
                            case TextFieldHorizontalAlign.Right: adjustment.x = availableRect.xMax - rotatedMaximum.x; break;
                        }
                        switch (_valign)
                        {
                            case TextFieldVerticalAlign.Bottom: adjustment.y = availableRect.yMin - rotatedMinimum.y; break;
                            case TextFieldVerticalAlign.Middle: adjustment.y = availableRect.center.y - rotatedCenter.y; break;
                            case TextFieldVerticalAlign.Top: adjustment.y = availableRect.yMax - rotatedMaximum.y; break;
                        }
                    }

                    // Approximately lets near values such as 89.99999 count as 90; other angles
                    // such as 45 use the direct mapping on the rotated box.
                    if (Mathf.Approximately(_rotation, 270.0f))
                    {
                        SetNegative90Alignment();
                    }
                    else if (Mathf.Approximately(_rotation, 90.0f))
                    {
                        SetPositive90Alignment();
                    }
                    else if (Mathf.Approximately(_rotation, 180.0f))
                    {
                        Set180Alignment();
                    }
                    else
                    {
                        SetUnrotatedAxisAlignment();
                    }

                    _textFieldRectTransformComponent.anchoredPosition = adjustment;
                }
            }

            // The unscale factor is refreshed first so the sizes and font below use the current
            // value.
            UpdateStoredUnscaleFactor();
            if (_textFieldRectTransformComponent != null && _rectTransformComponent != null)
            {
                // Sizes are set before alignment because UpdateRotatedAlignment measures the text
                // bounds of the resized rect.
                UpdateHorizontal();
                UpdateVertical();
                UpdateRotatedAlignment();
            }
            if (_constantSize)
            {
                // Font size follows the unscale factor without the ×2 used in Awake and the
                // fontSize setter: 12 × 1.15 × 2.0 gives 27.6. fontSizeMax follows only when
                // autosizing, and SetMargin recomputes the italic margin from the new size.
                _textMeshProUGuiComponent.fontSize = _fontSize * _scaleFactor * _unscaleFactor;
                if (_fontAutosize)
                {
                    _textMeshProUGuiComponent.fontSizeMax = _fontSize * _scaleFactor * _unscaleFactor;
                }
                SetMargin();
            }
            // The background is refreshed only when it is shown.
            if (_background || _border)
            {
                _textFieldBackgroundComponent.Update();
            }
        }

        private void UpdateStoredUnscaleFactor()
        {
            // Recomputes only when the world scale changed since the last call; the factor comes
            // from the text rect's UnscaleFactor extension.
            if (_constantSize && transform.lossyScale != _lossyScale)
            {
                _lossyScale = transform.lossyScale;
                _unscaleFactor = _textFieldRectTransformComponent.UnscaleFactor();
            }
        }

        /// <summary>
        /// Gets and sets the horizontal alignment property of the TextFieldBase
        /// </summary>
        public TextFieldHorizontalAlign halign
        {
            get { return _halign; }
            set
            {
                // There is no equality check, so every assignment recomputes pivot, TMP alignment
                // and layout.
                _halign = value;
                SetPivotAndAlignment();
                UpdateValues();
            }
        }

        /// <summary>
        /// Gets and sets the vertical alignment property of the TextFieldBase
        /// </summary>
        public TextFieldVerticalAlign valign
        {
            get { return _valign; }
            set
            {
                // Like halign, each assignment realigns and reruns UpdateValues.
                _valign = value;
                SetPivotAndAlignment();
                UpdateValues();
            }
        }

        /// <summary>
        /// Sets the text rect's anchors and pivot first, then the TMP alignment flags; the halign,
        /// valign, align, rotation and alignUsingRotatedBounds setters all call it.
        /// </summary>
        private void SetPivotAndAlignment()
        {
            void SetPivotFromAlignment()
            {
                Vector2 alignment;
                if (_alignUsingRotatedBounds)
                {
                    // Centered anchors and pivot make the rotation turn about the rect's center;
                    // UpdateRotatedAlignment then shifts the rect into place.
                    var center = new Vector2(0.5f, 0.5f);
                    _textFieldRectTransformComponent.anchorMin = center;
                    _textFieldRectTransformComponent.anchorMax = center;
                    _textFieldRectTransformComponent.pivot = center;
                }
                else
                {
                    // Anchors and pivot share one point, so a zero offset pins that point of the
                    // text rect to the same point of the root: Right and Bottom give (1, 0).
                    // Baseline matches no case and leaves y at 0.
                    alignment = new Vector2();
                    switch (_halign)
                    {
                        case TextFieldHorizontalAlign.Center: alignment.x = 0.5f; break;
                        case TextFieldHorizontalAlign.Left: alignment.x = 0.0f; break;
                        case TextFieldHorizontalAlign.Right: alignment.x = 1.0f; break;
                    }
                    switch (_valign)
                    {
                        case TextFieldVerticalAlign.Bottom: alignment.y = 0.0f; break;
                        case TextFieldVerticalAlign.Middle: alignment.y = 0.5f; break;
                        case TextFieldVerticalAlign.Top: alignment.y = 1.0f; break;
                    }
                    _textFieldRectTransformComponent.anchorMin = alignment;
                    _textFieldRectTransformComponent.anchorMax = alignment;
                    _textFieldRectTransformComponent.pivot = alignment;
                }
            }

            void SetTextMeshProAlignment()
            {
                int actual_halign;
                int actual_valign;
                // Horizontal bits come from _align, not _halign, and are OR-ed with a vertical bit
                // from _valign: Right (0x04) with Middle (0x0200) gives 0x0204.
                actual_halign = _align switch
                {
                    TextFieldAlign.Center => 0x02,
                    TextFieldAlign.Justified => 0x08,
                    TextFieldAlign.Left => 0x01,
                    TextFieldAlign.Right => 0x04,
                    _ => 0x01
                };
                actual_valign = _valign switch
                {
                    TextFieldVerticalAlign.Bottom => 0x0400,
                    TextFieldVerticalAlign.Baseline => 0x0800,
                    TextFieldVerticalAlign.Middle => 0x0200,
                    TextFieldVerticalAlign.Top => 0x0100,
                    _ => 0x0100
                };
                _textMeshProUGuiComponent.alignment = (TextAlignmentOptions)(actual_halign | actual_valign);
            }

            SetPivotFromAlignment();
            SetTextMeshProAlignment();
        }

        /// <summary>
        /// Sets the TextMeshPro alignment value directly.  The align property and halign and valign properties
        /// have special semantics that need to be respected.
        /// </summary>
        public TextAlignmentOptions alignDirect
        {
            set
            {
                // Writes TMP alone; the next SetPivotAndAlignment call replaces it with the value
                // derived from align and valign.
                _textMeshProUGuiComponent.alignment = value;
            }
        }

        /// <summary>
        /// Gets and sets the horizontal alignment property of the TextFieldBase.  Setting this value
        /// also updates the halign property based on the following mapping
        /// 
        /// TextFieldAlign.Left ==> TextFieldHorizontalAlign.Left
        /// TextFieldAlign.Center ==> TextFieldHorizontalAlign.Center
        /// TextFieldAlign.Right ==> TextFieldHorizontalAlign.Right
        /// TextFieldAlign.Justified ==> TextFieldHorizontalAlign.Center
        ///
        /// Setting the align property also updates the pivot point based on the halign and valign
        /// properties.  Thus, align should be set FIRST before setting halign or valign directly.
        /// </summary>
        public TextFieldAlign align
        {
            get { return _align; }
            set
            {
                _align = value;
                // The switch sets _halign; SetPivotAndAlignment then rewrites the TMP alignment
                // from _align combined with _valign, replacing the value set here.
                switch (_align)
                {
                    case TextFieldAlign.Center:
                        _textMeshProUGuiComponent.alignment = TextAlignmentOptions.Center;
                        _halign = TextFieldHorizontalAlign.Center;
                        break;
                    case TextFieldAlign.Justified:
                        _textMeshProUGuiComponent.alignment = TextAlignmentOptions.Justified;
                        _halign = TextFieldHorizontalAlign.Center;
                        break;
                    case TextFieldAlign.Left:
                        _textMeshProUGuiComponent.alignment = TextAlignmentOptions.Left;
                        _halign = TextFieldHorizontalAlign.Left;
                        break;
                    case TextFieldAlign.Right:
                        _textMeshProUGuiComponent.alignment = TextAlignmentOptions.Right;
                        _halign = TextFieldHorizontalAlign.Right;
                        break;
                    default:
                        _textMeshProUGuiComponent.alignment = TextAlignmentOptions.Left;
                        _halign = TextFieldHorizontalAlign.Left;
                        break;
                }
                SetPivotAndAlignment();

                UpdateValues();
            }
        }

        public float alpha
        {
            get { return _alpha; }
            set
            {
                // The CanvasGroup alpha covers the background and border as well as the text.
                if (_alpha != value)
                {
                    _alpha = value;
                    _canvasGroupComponent.alpha = _alpha;
                }
            }
        }

        /// <summary>
        /// Gets and sets whether to scale according to the initial scale change of the TextFieldBase.
        /// Useful for preventing text from scaling when one of the containing panels is
        /// scaled.
        /// </summary>
        public bool constantSize
        {
            get { return _constantSize; }
            set
            {
                if (_constantSize != value)
                {
                    // Cached widths and text size are marked stale because the unscale factor
                    // changes sizes and font.
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    _constantSize = value;
                    // Going back to 1.0 makes UpdateValues use the unscaled width, height and font
                    // size.
                    if (!_constantSize)
                        _unscaleFactor = 1.0f;
                    UpdateValues();
                }
            }
        }

        /// <summary>
        /// Gets and sets whether to automatically size the text to fit within the dimensions
        /// of the field box.
        /// </summary>
        public bool fontAutosize
        {
            get { return _fontAutosize; }
            set
            {
                if (_fontAutosize != value)
                {
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    _fontAutosize = value;
                    // Only the TMP flag changes here; fontSizeMax comes from the fontSize setter
                    // or from UpdateValues.
                    _textMeshProUGuiComponent.enableAutoSizing = _fontAutosize;
                }
            }
        }

        public float fontSize
        {
            get { return _fontSize; }
            set
            {
                if (_fontSize != value)
                {
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    _fontSize = value;
                    // With a font size of 10 at scaleSetting 5 this sends 10 × 2.0 × 2 = 40 to TMP
                    // for both the size and the autosize maximum.
                    _textMeshProUGuiComponent.fontSize = _fontSize * _scaleFactor * 2.0f;
                    _textMeshProUGuiComponent.fontSizeMin = 1.0f;
                    _textMeshProUGuiComponent.fontSizeMax = _fontSize * _scaleFactor * 2.0f;
                }
            }
        }

        /// <summary>
        /// byte-like specification of font style
        /// </summary>
        public TextFieldFontStyle fontStyle
        {
            get { return _fontStyle; }
            set
            {
                // There is no equality check; SetMargin runs because the italic margin depends on
                // _hasItalics and the font size.
                _updateDerivedWidths = true;
                _updateTextSize = true;
                _fontStyle = value;
                _textMeshProUGuiComponent.fontStyle = _fontStyle.ToFontStyles();
                SetMargin();
            }
        }

        /// <summary>
        /// Gets and sets the text of the TextFieldBase
        /// </summary>
        public string text
        {
            get
            {
                return _text;
            }
            set
            {
                // Assigning the same string does nothing, so no OnChange is scheduled.
                if (_text != value)
                {
                    _textChanged = true;
                    _text = value;
                    _processedText = _text;
                    _processedText = _processedText.ConvertMarkdown();
                    // Runs after _processedText is updated, because rich text is enabled only when
                    // the processed text contains '<'.
                    SetRichText();
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    // TMP leaves control-character escape sequences in the text unparsed.
                    _textMeshProUGuiComponent.parseCtrlCharacters = false;
                    _textMeshProUGuiComponent.text = _processedText;
                    // Italics come from a "[i]" marker in the raw text or from an italic font
                    // style; the corrector component is added or destroyed to match.
                    _hasItalics = _text.Contains("[i]") || _textMeshProUGuiComponent.fontStyle.HasFlag(FontStyles.Italic);
                    if (_hasItalics)
                    {
                        if (_italicSpacingCorrectorComponent == null)
                        {
                            _italicSpacingCorrectorComponent = _textMeshProUGuiComponent.gameObject.AddComponent<ItalicSpacingCorrector>();
                        }
                    }
                    else
                    {
                        if (_italicSpacingCorrectorComponent != null)
                        {
                            Destroy(_italicSpacingCorrectorComponent);
                            _italicSpacingCorrectorComponent = null;
                        }
                    }
                    // SetMargin follows _hasItalics so the italic margin is current;
                    // ForceMeshUpdate refreshes textInfo so linkCount reflects the new text before
                    // the Clickable is enabled or disabled.
                    SetMargin();
                    _textMeshProUGuiComponent.ForceMeshUpdate();
                    LayoutRebuilder.MarkLayoutForRebuild(_rectTransformComponent);
                    _clickableComponentForLinks.enabled = linkCount > 0;
                }
            }
        }


        public bool richText
        {
            get { return _richText; }
            set
            {
                _richText = value;
                SetRichText();
            }
        }

        private void SetRichText()
        {
            if (_textMeshProUGuiComponent != null)
            {
                // Rich text needs both the flag and a '<' in the processed text; "a < b" with
                // richText on enables it, plain "ab" does not.
                _textMeshProUGuiComponent.richText = _richText && _processedText.Contains("<");
            }
        }

        public RectOffset padding
        {
            get { return _padding; }
            set
            {
                if (_padding != value)
                {
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    _padding = value;
                    SetMargin();
                }
            }
        }

        private void SetMargin()
        {
            if (_textMeshProUGuiComponent != null)
            {
                float extra_italic_margin;
                // The extra margin is added to the left and right only; at a TMP font size of 24
                // it is 4 on each side.
                if (_hasItalics)
                {
                    extra_italic_margin = _textMeshProUGuiComponent.fontSize > 0.0f ? _textMeshProUGuiComponent.fontSize / 6.0f : 0.0f;  // using 6.0f because the actual italic margin buffer seems to be between 1/7 and 1/6
                                                                                                               // using the font size, which seems to be about right.
                }
                else
                {
                    extra_italic_margin = 0.0f;
                }

                // With padding left 3, italics at font size 24 and a border of 2, the left margin
                // is 3 + 4 + 2 = 9; top and bottom get padding plus border only.
                if (_border)
                {
                    _textMeshProUGuiComponent.margin =
                        new Vector4(_padding.left + extra_italic_margin + _borderThickness, _padding.top + _borderThickness, _padding.right + extra_italic_margin + _borderThickness, _padding.bottom + _borderThickness);
                }
                else
                {
                    _textMeshProUGuiComponent.margin =
                        new Vector4(_padding.left + extra_italic_margin, _padding.top, _padding.right + extra_italic_margin, _padding.bottom);
                }
                // A margin change alters the rendered size, so textWidth and textHeight recompute
                // on their next read.
                _updateTextSize = true;
            }
        }

        public bool background
        {
            get { return _background; }
            set
            {
                if (_background != value)
                {
                    _background = value;
                    _textFieldBackgroundComponent.background = value;
                    SetBackgroundAndBorderActiveStatus();
                }
            }
        }

        /// <summary>
        /// Stored on the background component; fillColor below reads and writes the same value.
        /// </summary>
        public Color backgroundColor
        {
            get { return _textFieldBackgroundComponent.backgroundColor; }
            set { _textFieldBackgroundComponent.backgroundColor = value; }
        }

        public Color fillColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        public bool border
        {
            get { return _border; }
            set
            {
                if (_border != value)
                {
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    // Shows or hides the background child, since it is active while background or
                    // border is true.
                    _border = value;
                    _textFieldBackgroundComponent.border = value;
                    SetBackgroundAndBorderActiveStatus();
                }
            }
        }

        public Color borderColor
        {
            get { return _textFieldBackgroundComponent.borderColor; }
            set { _textFieldBackgroundComponent.borderColor = value; }
        }

        /// <summary>
        /// Gets and sets the band size of the border when border is true.  The value is in unscaled
        /// pixel units.
        /// </summary>
        public float borderThickness
        {
            get { return _borderThickness; }
            set
            {
                // The new thickness goes to the background component; the margin picks it up the
                // next time SetMargin runs.
                if (_borderThickness != value)
                {
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    _borderThickness = value;
                    _textFieldBackgroundComponent.borderThickness = value;
                }
            }
        }

        private void SetBackgroundAndBorderActiveStatus()
        {
            // One shared child draws both fill and border, so it is active when either is wanted.
            _textFieldBackgroundComponent.gameObject.SetActive(_background || _border);
        }

        /// <summary>
        /// Gets and sets the rotation in degrees of the text field's RectTransform.
        /// </summary>
        public float rotation
        {
            get { return _rotation; }
            set
            {
                // -90 becomes 270 and 450 becomes 90; Approximately skips changes too small to
                // matter.
                var canonical_value = Mathf.Repeat(value, 360.0f);
                var is_different = !Mathf.Approximately(_rotation, canonical_value);
                if (is_different)
                {
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    _rotation = canonical_value;
                    // The z angle is 360 minus rotation, so positive values turn clockwise: a
                    // rotation of 90 gives z = 270.
                    var local_euler_angles = new Vector3(0.0f, 0.0f, 360.0f - _rotation);
                    _textFieldRectTransformComponent.localEulerAngles = local_euler_angles;
                    // Computed once per change here so isRotated90Or270Degrees reads a stored
                    // flag.
                    _isRotated90Or270Degrees = Mathf.Approximately(_rotation, 90.0f) || Mathf.Approximately(_rotation, 270.0f);  // used for flexbox layout
                    SetPivotAndAlignment();
                    UpdateValues();
                }
            }
        }

        /// <summary>
        /// Gets the width of the longest unwrapped (space separated) single word of the text
        /// value of the TextFieldBase.
        /// </summary>
        public float widthOfLongestWord
        {
            get
            {
                // With autosizing on, the font size can change at any layout pass, so the widths
                // are recomputed on every read.
                if (_updateDerivedWidths || _fontAutosize)
                {
                    ComputeDerivedWidths();
                }
                return _widthOfLongestWord;
            }
        }

        /// <summary>
        /// Gets the width of the text of the TextFieldBase when all of the text is laid out on a single
        /// line.
        /// </summary>
        public float widthOnOneLine
        {
            get
            {
                if (_updateDerivedWidths || _fontAutosize)
                {
                    ComputeDerivedWidths();
                }
                return _widthOnOneLine;
            }
        }

        private void ComputeDerivedWidths()
        {
            _updateDerivedWidths = false;
            // Empty TMP text gives zero widths without measuring.
            if (_textMeshProUGuiComponent.text != "")
            {
                _widthOfLongestWord = 0.0f;
                // Words are split on spaces only, so line breaks and tabs stay inside a word; "big
                // elephant" reports the preferred width of "elephant" if that is the wider one.
                var words = _processedText.Split(' ');
                foreach (var s in words)
                {
                    _widthOfLongestWord = Mathf.Max(_widthOfLongestWord, _textMeshProUGuiComponent.GetPreferredValues(s).x);
                }
                // The whole processed text is measured unwrapped, plus EXTRA_WIDTH.
                _widthOnOneLine = _textMeshProUGuiComponent.GetPreferredValues(_processedText).x + EXTRA_WIDTH;
            }
            else
            {
                _widthOfLongestWord = 0.0f;
                _widthOnOneLine = 0.0f;
            }
        }

        /// <summary>
        /// Gets the actual width of the text in the TextFieldBase broken across
        /// regular lines of text include the border thickness, if the border or background members
        /// are true.
        /// </summary>
        public float textWidth
        {
            get
            {
                if (_updateTextSize)
                {
                    ComputeTextSize();
                }
                return _textSize.x;
            }
        }

        /// <summary>
        /// Gets the actual height of the text in the TextFieldBase broken across
        /// regular lines of text include the border thickness, is the border or background members
        /// are true.
        /// </summary>
        public float textHeight
        {
            get
            {
                if (_updateTextSize)
                {
                    ComputeTextSize();
                }
                return _textSize.y;
            }
        }

        /// <summary>
        /// Clears the flag first, then measures the rendered mesh; empty text yields (0, 0).
        /// </summary>
        private void ComputeTextSize()
        {
            _updateTextSize = false;
            if (_textMeshProUGuiComponent.text != "")
            {
                _textMeshProUGuiComponent.ForceMeshUpdate();
                // Rendered values come after ForceMeshUpdate so they match the current text,
                // margins and wrapping.
                _textSize = _textMeshProUGuiComponent.GetRenderedValues(false);
                if (_border)
                {
                    // A rendered size of 100 × 20 with a border of 2 gives 104 × 24.
                    _textSize.x += _borderThickness * 2;
                    _textSize.y += _borderThickness * 2;
                }
            }
            else
            {
                _textSize = new Vector2(0.0f, 0.0f);
            }
        }

        public Rect worldTextBounds
        {
            get
            {
                // The mesh is rebuilt first so textBounds matches the current text.
                _textMeshProUGuiComponent.ForceMeshUpdate();
                Rect v;
                v = new Rect();
                var min = _textMeshProUGuiComponent.textBounds.min;
                var max = _textMeshProUGuiComponent.textBounds.max;
                // Only the min and max corners are transformed into world space and used as the
                // rect's corners.
                min = _textMeshProUGuiComponent.rectTransform.TransformPoint(min);
                max = _textMeshProUGuiComponent.rectTransform.TransformPoint(max);
                v.min = min;
                v.max = max;
                return v;
            }
        }

        public Vector2 rotatedTextSize
        {
            get
            {
                // Measured with no size limits, so it is the unwrapped single-line size.
                Vector2 textSize = _textMeshProUGuiComponent.GetPreferredValues(_textMeshProUGuiComponent.text, float.PositiveInfinity, float.PositiveInfinity);
                textSize.x += EXTRA_WIDTH;
                float angleInRadians = _textMeshProUGuiComponent.rectTransform.localEulerAngles.z * Mathf.Deg2Rad;
                // The axis-aligned box of a rotated rectangle: 100 × 20 at a z angle of 90 gives
                // about 20 × 100, and at 0 it stays 100 × 20.
                float newWidth = Mathf.Abs(textSize.x * Mathf.Cos(angleInRadians)) + Mathf.Abs(textSize.y * Mathf.Sin(angleInRadians));
                float newHeight = Mathf.Abs(textSize.x * Mathf.Sin(angleInRadians)) + Mathf.Abs(textSize.y * Mathf.Cos(angleInRadians));
                return new Vector2(newWidth, newHeight);
            }
        }

        /// <summary>
        /// Indicates whether the text field is rotated 90 or 270 degrees.  This is especially helpful
        /// with flexbox layout so that when IsRotated90Or270Degrees is true, flex-basis, min-width, max-width, width,
        /// min-height, max-height, and height behavior can be swapped.
        /// </summary>
        public bool isRotated90Or270Degrees
        {
            get { return _isRotated90Or270Degrees; }
        }

        public bool alignUsingRotatedBounds
        {
            get { return _alignUsingRotatedBounds; }
            set
            {
                // Switches between corner-pinned anchors and centered anchors with a measured
                // offset.
                if (_alignUsingRotatedBounds != value)
                {
                    _alignUsingRotatedBounds = value;
                    SetPivotAndAlignment();
                    UpdateValues();
                }
            }
        }

        /// <summary>
        /// Gets and sets the width of the TextFieldBase's RectTransform.  When the width is 
        /// set to zero, the underlying TextMeshProUGUI property autosizes.
        /// </summary>
        public float width
        {
            get { return _width; }
            set
            {
                // The new width is applied on the next UpdateValues, from layout, a dimension
                // change or an alignment setter; this setter only updates caches and overflow
                // mode.
                if (_width != value)
                {
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    _width = value;
                    SetOverflowMode();
                }
            }
        }

        /// <summary>
        /// Gets and sets the height of the TextFieldBase's RectTransform.  When the height is 
        /// set to zero, the underlying TextMeshProUGUI property autosizes.
        /// </summary>
        public float height
        {
            get { return _height; }
            set
            {
                // Like width, the stored height takes effect on the next UpdateValues.
                if (_height != value)
                {
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    _height = value;
                    SetOverflowMode();
                }
            }
        }

        private void SetOverflowMode()
        {
            // Masking clips text to the rect only when both dimensions are fixed; with either one
            // free, text may overflow.
            if (_width > 0.0f && _height > 0.0f)
            {
                // because we cannot say overflow, which would overflow both horizontally and vertically
                _textMeshProUGuiComponent.overflowMode = TextOverflowModes.Masking;
            }
            else
            {
                _textMeshProUGuiComponent.overflowMode = TextOverflowModes.Overflow;
            }
        }

        public bool multiline
        {
            get { return _multiline; }
            set
            {
                if (_multiline != value)
                {
                    _updateDerivedWidths = true;
                    _updateTextSize = true;
                    _multiline = value;
                    if (_textMeshProUGuiComponent != null)
                    {
                        // Wrapping follows the flag, and the layout rebuild lets the new preferred
                        // sizes reach the parent.
                        _textMeshProUGuiComponent.textWrappingMode = _multiline ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
                    }
                    if (_rectTransformComponent != null)
                    {
                        LayoutRebuilder.MarkLayoutForRebuild(_rectTransformComponent);
                    }
                }
            }
        }

        public bool interactable
        {
            set
            {
                // Switches raycasts and interaction together on the CanvasGroup, the text and the
                // background.
                _canvasGroupComponent.blocksRaycasts = value;
                _canvasGroupComponent.interactable = value;
                _textMeshProUGuiComponent.raycastTarget = value;
                _textFieldBackgroundComponent.raycastTarget = value;
            }
        }

        /// <summary>
        /// Gets a value as to whether one is observing TMP links or custom glossary highlights.  The
        /// Library's policy is to use TMP text links for the Glossary, rather than the links for
        /// external items.   For the Library to make all decisions about what to do with links
        /// in TextFields it creates, this property can be used.
        ///
        /// The property is true when OnLinkClick is null, which is the default state for the event. 
        /// </summary>
        public bool linksAreForGlossary
        {
            // The answer depends only on whether OnLinkClick has subscribers.
            get { return _onLinkClick == null; }
        }

        private void OnClickableLeftClick(UserInterface.InputEventProcessors.Clickable target)
        {
            // Clicks with any modifier key are ignored; a hit on a link is handled and stopped so
            // it goes no further.
            if (!target.anyModifierPressed)
            {
                int linkIndex = _textMeshProUGuiComponent.GetLinkIndexUnderCursor();
                if (linkIndex != -1)
                {
                    HandleLink(linkIndex);
                    target.StopPropagation();
                }
            }
        }

        /// <summary>
        /// This is provided as a simulation of a single link click of underlying TMP implementation.
        /// One may want to highlight a link in a TMP text without using the mouse cursor.
        /// </summary>
        /// <param name="linkIndex">The number of the link to simulate the click on</param>
        public void DoSimulatedLinkClick(int linkIndex)
        {
            // -1 is ignored; other values must be valid indices into textInfo.linkInfo.
            if (linkIndex != -1)
            {
                HandleLink(linkIndex);
            }
        }

        private void HandleLink(int linkIndex)
        {
            if (linkIndex != -1)
            {
                // URL ids go to ExternalWindowUtilities.Show, other ids go to the Glossary when no
                // one subscribes to OnLinkClick, and otherwise to the subscribers.
                string id = _textMeshProUGuiComponent.textInfo.linkInfo[linkIndex].GetLinkID();
                string text = _textMeshProUGuiComponent.textInfo.linkInfo[linkIndex].GetLinkText();
                if (id.IsUrlHyperlink())
                {
                    Utilities.ExternalWindowUtilities.Show(id);
                }
                else if (linksAreForGlossary)
                {
                    Utilities.Glossary.Instance.OnGlossaryLinkClick(this, id, text);
                }
                else
                {
                    // Reached only when linksAreForGlossary is false, which means OnLinkClick has
                    // at least one subscriber.
                    _onLinkClick(this, id, text);
                }
            }
        }

        public int linkCount
        {
            // Read from textInfo, which the text setter refreshes with ForceMeshUpdate before
            // using this count.
            get { return _textMeshProUGuiComponent.textInfo.linkCount; }
        }

        public string GetLinkText(Vector2 worldPosition)
        {
            // Returns null when no link is found at the given world position.
            var linkText = default(string);
            var linkIndex = _textMeshProUGuiComponent.GetLinkIndex(worldPosition);
            if (linkIndex != -1)
            {
                linkText = _textMeshProUGuiComponent.textInfo.linkInfo[linkIndex].GetLinkText();
            }
            return linkText;
        }

        public List<Rect> GetFocusRects(int linkIndex, out int sortingOrder)
        {
            List<Rect> focusRects;
            focusRects = _textMeshProUGuiComponent.GetLinkWorldRects(linkIndex);
            // A link with no rects falls back to the whole control's world rect, so the caller
            // always gets at least one rect.
            if (focusRects.Count == 0)
            {
                focusRects = new List<Rect> { _rectTransformComponent.GetWorldRect() };
            }
            // One above the highest sorting order under this object, so a focus highlight draws
            // above the text.
            sortingOrder = gameObject.transform.GetMaxSortingOrder() + 1;
            return focusRects;
        }

        public Canvas canvas
        {
            get { return _canvas; }
        }

        public TextMeshProUGUI textMeshProUGuiComponent
        {
            get { return _textMeshProUGuiComponent; }
        }

        public void SetTextColor(Color color, int startIndex, int endIndex)
        {
            _textMeshProUGuiComponent.SetTextColor(color, startIndex, endIndex);
        }

        #endregion

        #endregion
    }

    #endregion

    #endregion
}
