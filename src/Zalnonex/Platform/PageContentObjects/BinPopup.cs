/*
 * Builds a popup made of a header tab and a body panel, each showing text and styled from the
 * local theme XML, and slides it open or closed over its parent. A left click toggles binOpen,
 * which runs a short bounce tween on the popup's anchored position. The popup rises by the body
 * height plus a gap when opening and returns to zero when closing. Every setter and every tween
 * completion routes through SetAccessibleFromContents and SetAppearanceFromContents, which
 * recompute the screen-reader value, corner radii, padding, raycast blocking and remediation
 * outline from the current fields. Both theme nodes must be assigned before Start, because Start
 * builds all the child objects from them.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.Tweening;
using Zalnonex.Platform.Tweening.Easing;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects {
    /// <summary>
    /// Serves as a focus-rect provider through the rect property, whose result depends on the open
    /// state and on whether the tab is shown.
    /// </summary>
    public class BinPopup : MonoBehaviour, IThemed, IFocusRectProvider {
        private const int TAB_PADDING = 10;
        private const int BODY_PADDING = 10;
        /// <summary>
        /// The body stretches across the popup's full width, so a negative sizeDelta.x of this
        /// amount makes it narrower than the popup. For example, a 300-wide popup gets a 260-wide
        /// body, inset 20 on each side while its anchored x is zero.
        /// </summary>
        private const int POPUP_BODY_WIDTH_REDUCTION = 40;
        /// <summary>
        /// Added to the body height to get the open target. A body 120 high opens the popup to y =
        /// 130.
        /// </summary>
        private const float SPACE_BETWEEN_POPUP_AND_BIN = 10f;

        private XmlNode _fullThemeXml = null;
        private XmlNode _localThemeXml = null;

        /// <summary>
        /// Text and tab visibility are stored here until Start creates the text fields and copies
        /// them in. Setters called earlier only update these fields.
        /// </summary>
        private string _tabText = "";
        private string _bodyText = "";
        private bool _showTab = true;

        private RectTransform _rectTransformComponent = null;
        private CanvasGroup _canvasGroupComponent = null;
        /// <summary>
        /// Created in Awake. Both tween fields are non-null only while a motion is pending, because
        /// StopTweens clears them and binOpen and SetAppearanceFromContents test for that.
        /// </summary>
        private UnityTween _unityTween = null;
        private TweenAnchoredPosition _openBinTween = null;
        private TweenAnchoredPosition _closeBinTween = null;

        private RectTransform _tabRectTransformComponent = null;
        private RawImageRounded _tabRawImageRoundedComponent = null;
        private Zalnonex.Platform.TextField.TextFieldBase _tabTextTextFieldBaseComponent = null;
        private OverlapLayoutGroup _tabOverlapLayoutGroupComponent = null;
        private RectTransform _bodyRectTransformComponent = null;
        private RawImageRounded _bodyRawImageRoundedComponent = null;
        private Zalnonex.Platform.TextField.TextFieldBase _bodyTextTextFieldBaseComponent = null;
        /// <summary>
        /// The target state, set immediately by the binOpen setter. The on-screen position lags
        /// behind it until the tween finishes.
        /// </summary>
        private bool _binOpen = false;

        /// <summary>
        /// Chooses the outline style and color in SetAppearanceFromContents.
        /// </summary>
        private Bin.RemediationState _remediationState = Bin.RemediationState.None;

        public XmlNode fullThemeXml {
            private get {
                return _fullThemeXml;
            }
            set {
                _fullThemeXml = value;
            }
        }

        public XmlNode localThemeXml {
            private get {
                return _localThemeXml;
            }
            set {
                _localThemeXml = value;
            }
        }

        /// <summary>
        /// Write-only. Before Start this only stores the value, and the null check skips the
        /// missing text field.
        /// </summary>
        public string tabText {
            set {
                _tabText = value;
                if(_tabTextTextFieldBaseComponent != null) {
                    _tabTextTextFieldBaseComponent.text = _tabText;
                }
                SetAccessibleFromContents();
                SetAppearanceFromContents();
            }
        }

        public string bodyText {
            set {
                _bodyText = value;
                if(_bodyTextTextFieldBaseComponent != null) {
                    _bodyTextTextFieldBaseComponent.text = _bodyText;
                }
                SetAccessibleFromContents();
                SetAppearanceFromContents();
                // A body text change alters the body height. While open, the popup therefore
                // restarts the open tween from its current position so it settles at the new
                // height.
                if (_binOpen) {
                    StopTweens();
                    StartOpenTween();
                }
            }
        }

        public bool showTab {
            get {
                return _showTab;
            }
            set {
                _showTab = value;
                SetAccessibleFromContents();
                SetAppearanceFromContents();
            }
        }

        /// <summary>
        /// Start calls this first, since every component it adds reads from these nodes.
        /// </summary>
        private void VerifyDependencies() {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

        private void Awake() {
            // Adding the tween runner in Awake makes it exist before Start and before any later
            // open or close call adds tweens to it.
            _unityTween = gameObject.AddComponent<UnityTween>();
        }

        private void Start() {
            VerifyDependencies();
            // The anchored position of this RectTransform is the value the open and close tweens
            // animate.
            _rectTransformComponent = gameObject.AddComponent<RectTransform>(localThemeXml.SelectSingleNode("popup/rect_transform"));
            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            gameObject.AddComponent<NullLayoutGroup>();
            gameObject.AddComponent<FingerCursor>();
            // The whole popup, tab and body together, acts as one click target for toggling.
            gameObject.AddComponent<Clickable>().OnLeftClick += OnClickableLeftClickPopup;
            gameObject.AddComponent<ClickableSound>();
            // The accessible value starts as the tab text. SetAccessibleFromContents replaces it
            // as the state changes.
            gameObject.AddAccessible(IAccessible.ObjectType.BinPopup, localThemeXml, null, _tabText, null);

            GameObject tabGameObject = new GameObject("Popup Tab");
            tabGameObject.transform.SetParent(gameObject.transform, false);
            _tabRectTransformComponent = tabGameObject.AddComponent<RectTransform>(localThemeXml.SelectSingleNode("popup/header/rect_transform"));
            _tabRawImageRoundedComponent = tabGameObject.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("popup/header/raw_image_rounded"));
            // The minimum height is twice the corner radius so both rounded corners fit. A radius
            // of 8 gives a minimum of 16.
            tabGameObject.AddComponent<LayoutElement>().minHeight = localThemeXml.GetFloat("raw_image_rounded/corners/radius") * 2.0f;
            _tabOverlapLayoutGroupComponent = tabGameObject.AddComponent<OverlapLayoutGroup>();
            _tabOverlapLayoutGroupComponent.padding = new RectOffset(TAB_PADDING, TAB_PADDING, TAB_PADDING, TAB_PADDING);
            tabGameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            // Bottom-edge anchors, full width and a bottom-center pivot make the tab grow upward
            // from the popup's bottom edge as its text wraps.
            _tabRectTransformComponent.anchorMin = new Vector2(0.0f, 0.0f);
            _tabRectTransformComponent.anchorMax = new Vector2(1.0f, 0.0f);
            _tabRectTransformComponent.pivot = new Vector2(0.5f, 0.0f);
            GameObject tabTextGameObject = new GameObject();
            tabTextGameObject.transform.SetParent(tabGameObject.transform, false);
            _tabTextTextFieldBaseComponent = tabTextGameObject.AddComponent<Zalnonex.Platform.TextField.TextFieldBase>(localThemeXml.SelectSingleNode("popup/header/text/text_field_base"));
            // The text fields only display text; clicks are handled by the popup's Clickable.
            _tabTextTextFieldBaseComponent.interactable = false;
            _tabTextTextFieldBaseComponent.text = _tabText;

            GameObject bodyGameObject = new GameObject("Popup Body");
            bodyGameObject.transform.SetParent(gameObject.transform, false);
            _bodyRectTransformComponent = bodyGameObject.AddComponent<RectTransform>(localThemeXml.SelectSingleNode("popup/body/rect_transform"));
            _bodyRawImageRoundedComponent = bodyGameObject.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("popup/body/raw_image_rounded"));
            bodyGameObject.AddComponent<OverlapLayoutGroup>().padding = new RectOffset(BODY_PADDING, BODY_PADDING, BODY_PADDING, BODY_PADDING);
            bodyGameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            // The pivot is at the top while the anchors sit on the popup's bottom edge, so the
            // body hangs below the popup's origin. Opening raises the popup by the body height
            // plus the gap, so the body ends up 10 units above the closed position of the popup's
            // bottom edge.
            _bodyRectTransformComponent.anchorMin = new Vector2(0.0f, 0.0f);
            _bodyRectTransformComponent.anchorMax = new Vector2(1.0f, 0.0f);
            _bodyRectTransformComponent.pivot = new Vector2(0.5f, 1.0f);
            _bodyRectTransformComponent.sizeDelta = new Vector2(-POPUP_BODY_WIDTH_REDUCTION, 0.0f);
            GameObject bodyTextGameObject = new GameObject();
            bodyTextGameObject.transform.SetParent(bodyGameObject.transform, false);
            _bodyTextTextFieldBaseComponent = bodyTextGameObject.AddComponent<Zalnonex.Platform.TextField.TextFieldBase>(localThemeXml.SelectSingleNode("popup/body/text/text_field_base"));
            _bodyTextTextFieldBaseComponent.interactable = false;
            _bodyTextTextFieldBaseComponent.text = _bodyText;

            // Applied once the components exist, because earlier setter calls skipped the
            // components that were still null.
            SetAccessibleFromContents();
            SetAppearanceFromContents();
        }

        /// <summary>
        /// Only flips the target state; the binOpen setter decides whether a tween starts now or
        /// after the current one ends. The click is then stopped from propagating further.
        /// </summary>
        private void OnClickableLeftClickPopup(Clickable target) {
            binOpen = !binOpen;
            target.StopPropagation();
        }

        /// <summary>
        /// When open, the value combines the tab and body text with the separator text from the
        /// full theme. When closed, only the tab text is exposed.
        /// </summary>
        private void SetAccessibleFromContents() {
            if(gameObject.TryGetComponent(out IAccessible accessibleComponent)) {
                if(_binOpen) {
                    string separator = fullThemeXml.GetString("accessibility/announcements/separator/display_text");
                    accessibleComponent.value = _tabText.Join(_bodyText, separator);
                }else {
                    accessibleComponent.value = _tabText;
                }
            }
        }

        /// <summary>
        /// With the tab shown, the tab is rounded on top and the body on the bottom, so together
        /// they read as one shape. With the tab hidden, the body is rounded on all corners and the
        /// tab padding drops to zero.
        /// </summary>
        private void SetAppearanceFromContents() {
            float tabRadius = localThemeXml.GetFloat("raw_image_rounded/corners/radius");
            float bodyRadius = localThemeXml.GetFloat("raw_image_rounded/corners/radius");
            RawImageRounded.CornerRadii tabRadii = new RawImageRounded.CornerRadii();
            RawImageRounded.CornerRadii bodyRadii = new RawImageRounded.CornerRadii();
            RectOffset tabOverlapLayoutGroupPadding;
            if(_showTab) {
                tabRadii.bottomLeft = 0.0f;
                tabRadii.bottomRight = 0.0f;
                tabRadii.topLeft = tabRadius;
                tabRadii.topRight = tabRadius;
                bodyRadii.bottomLeft = bodyRadius;
                bodyRadii.bottomRight = bodyRadius;
                bodyRadii.topLeft = 0.0f;
                bodyRadii.topRight = 0.0f;
                tabOverlapLayoutGroupPadding = new RectOffset(TAB_PADDING, TAB_PADDING, TAB_PADDING, TAB_PADDING);
            }else {
                tabRadii.bottomLeft = 0.0f;
                tabRadii.bottomRight = 0.0f;
                tabRadii.topLeft = tabRadius;
                tabRadii.topRight = tabRadius;
                bodyRadii.bottomLeft = bodyRadius;
                bodyRadii.bottomRight = bodyRadius;
                bodyRadii.topLeft = bodyRadius;
                bodyRadii.topRight = bodyRadius;
                tabOverlapLayoutGroupPadding = new RectOffset(0, 0, 0, 0);
            }

            if(_tabRawImageRoundedComponent != null) {
                _tabRawImageRoundedComponent.radii = tabRadii;
            }
            if(_bodyRawImageRoundedComponent != null) {
                _bodyRawImageRoundedComponent.radii = bodyRadii;
            }
            if(_tabOverlapLayoutGroupComponent != null) {
                _tabOverlapLayoutGroupComponent.padding = tabOverlapLayoutGroupPadding;
            }
            if(_canvasGroupComponent != null) {
                // The popup takes clicks only when the body has text and the popup is either open
                // or showing its tab. An empty body is never clickable, and a closed popup with no
                // tab can be opened only by setting binOpen directly.
                if(_bodyText != "" && (_binOpen || _showTab)) {
                    _canvasGroupComponent.blocksRaycasts = true;
                    _canvasGroupComponent.interactable = true;
                }else {
                    _canvasGroupComponent.blocksRaycasts = false;
                    _canvasGroupComponent.interactable = false;
                }
            }

            // Remediation Correction
            if(_bodyRawImageRoundedComponent != null && _bodyRawImageRoundedComponent != null) {
                // None removes the outline. Neutral, Correct and Incorrect all draw a 4-unit inner
                // stroke in the matching theme color, and differ only in that color.
                switch(_remediationState) {
                case Bin.RemediationState.None:
                    _bodyRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.None;
                    _tabRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.None;
                    _bodyRawImageRoundedComponent.strokeWeight = 0.0f;
                    _tabRawImageRoundedComponent.strokeWeight = 0.0f;
                break;
                case Bin.RemediationState.Neutral:
                    _bodyRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Inner;
                    _tabRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Inner;
                    _bodyRawImageRoundedComponent.strokeWeight = 4.0f;
                    _tabRawImageRoundedComponent.strokeWeight = 4.0f;

                    if(_showTab) {
                        // While the tab is shown, the body uses per-side weights that zero the
                        // third side.
                        _bodyRawImageRoundedComponent.strokeWeights = new RawImageRounded.StrokeWeights(4.0f, 4.0f, 0.0f, 4.0f);
                    }

                    // The tab's per-side weights are applied only when closed with no close tween
                    // pending. OnMotionFinishCloseBinTween clears the tween and calls this method
                    // again, which applies them once the popup has settled.
                    if(_binOpen == false && _closeBinTween == null) {
                        _tabRawImageRoundedComponent.strokeWeights = new RawImageRounded.StrokeWeights(4.0f, 4.0f, 4.0f, 0.0f);
                    }

                    _bodyRawImageRoundedComponent.strokeColor = neutralColor;
                    _tabRawImageRoundedComponent.strokeColor = neutralColor;
                break;
                case Bin.RemediationState.Correct:
                    _bodyRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Inner;
                    _tabRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Inner;
                    _bodyRawImageRoundedComponent.strokeWeight = 4.0f;
                    _tabRawImageRoundedComponent.strokeWeight = 4.0f;

                    if(_showTab) {
                        _bodyRawImageRoundedComponent.strokeWeights = new RawImageRounded.StrokeWeights(4.0f, 4.0f, 0.0f, 4.0f);
                    }

                    if(_binOpen == false && _closeBinTween == null) {
                        _tabRawImageRoundedComponent.strokeWeights = new RawImageRounded.StrokeWeights(4.0f, 4.0f, 4.0f, 0.0f);
                    }

                    _bodyRawImageRoundedComponent.strokeColor = correctColor;
                    _tabRawImageRoundedComponent.strokeColor = correctColor;
                break;
                case Bin.RemediationState.Incorrect:
                    _bodyRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Inner;
                    _tabRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Inner;
                    _bodyRawImageRoundedComponent.strokeWeight = 4.0f;
                    _tabRawImageRoundedComponent.strokeWeight = 4.0f;

                    if(_showTab) {
                        _bodyRawImageRoundedComponent.strokeWeights = new RawImageRounded.StrokeWeights(4.0f, 4.0f, 0.0f, 4.0f);
                    }

                    if(_binOpen == false && _closeBinTween == null) {
                        _tabRawImageRoundedComponent.strokeWeights = new RawImageRounded.StrokeWeights(4.0f, 4.0f, 4.0f, 0.0f);
                    }

                    _bodyRawImageRoundedComponent.strokeColor = incorrectColor;
                    _tabRawImageRoundedComponent.strokeColor = incorrectColor;
                break;
                }
            }

            if(_tabRectTransformComponent != null) {
                // Hiding the tab deactivates its object; the radii and padding above are still
                // computed for it.
                _tabRectTransformComponent.gameObject.SetActive(_showTab);
            }
        }

        /// <summary>
        /// Write-only. Changing it re-runs both refresh methods so the outline updates at once.
        /// </summary>
        public Bin.RemediationState remediationState {
            set {
                _remediationState = value;
                SetAccessibleFromContents();
                SetAppearanceFromContents();
            }
        }

        public bool binOpen {
            get {
                return _binOpen;
            }
            set {
                // A tween starts only when the opposite tween is not currently playing. Otherwise
                // the running tween finishes and its handler reverses direction. For example,
                // opening during a close lets the close complete, and then
                // OnMotionFinishCloseBinTween starts the open.
                if(value == true && _binOpen == false) { // Opening bin
                    if(_closeBinTween == null || _closeBinTween.isPlaying == false) {
                        StopTweens();
                        StartOpenTween();
                    }
                } else if(value == false && _binOpen == true) { // Closing bin
                    if(_openBinTween == null || _openBinTween.isPlaying == false) {
                        StopTweens();
                        StartCloseTween();
                    }
                }

                // Stored in every case, so finish handlers always compare against the latest
                // requested state.
                _binOpen = value;

                SetAccessibleFromContents();
                SetAppearanceFromContents();
            }
        }
        private void StartOpenTween() {
            // Forces a layout rebuild so the body's rect height reflects its current text before
            // it is used as the target.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_bodyRectTransformComponent);

            _openBinTween = new TweenAnchoredPosition(Time.time);
            _openBinTween.duration = 0.25f;
            _openBinTween.ease = Ease.EaseOutBounce;
            _openBinTween.begin = _rectTransformComponent.anchoredPosition;
            // Only y changes, and x is driven to zero.
            _openBinTween.finish = new Vector2(0.0f, _bodyRectTransformComponent.rect.height + SPACE_BETWEEN_POPUP_AND_BIN);
            _openBinTween.obj = _rectTransformComponent.gameObject;
            _openBinTween.OnMotionFinish += OnMotionFinishOpenBinTween;
            _unityTween.Add(_openBinTween, false);
        }
        private void StartCloseTween() {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_bodyRectTransformComponent);

            _closeBinTween = new TweenAnchoredPosition(Time.time);
            _closeBinTween.duration = 0.25f;
            _closeBinTween.ease = Ease.EaseOutBounce;
            _closeBinTween.begin = _rectTransformComponent.anchoredPosition;
            _closeBinTween.finish = new Vector2(0.0f, 0.0f);
            _closeBinTween.obj = _rectTransformComponent.gameObject;
            _closeBinTween.OnMotionFinish += OnMotionFinishCloseBinTween;
            _unityTween.Add(_closeBinTween, false);
        }
        /// <summary>
        /// Unsubscribes and clears both tweens. If binOpen was set to false during the motion, it
        /// starts closing; otherwise it announces the opened popup.
        /// </summary>
        private void OnMotionFinishOpenBinTween(ITween target) {
            target.OnMotionFinish -= OnMotionFinishOpenBinTween;
            StopTweens();
            if(_binOpen == false) {
                StartCloseTween();
            }else {
                // The announcement is skipped when no ScreenReader instance exists or the object
                // has no accessible component.
                if(ScreenReader.Instance != null && gameObject.TryGetComponent(out IAccessible accessibleComponent)) {
                    ScreenReader.Instance.AnnounceBinPopupOpened(accessibleComponent);
                }
            }
        }
        /// <summary>
        /// Mirrors the open handler and also refreshes state. The refresh is needed because
        /// SetAppearanceFromContents held back the closed-tab stroke weights while _closeBinTween
        /// was set.
        /// </summary>
        private void OnMotionFinishCloseBinTween(ITween target) {
            target.OnMotionFinish -= OnMotionFinishCloseBinTween;
            StopTweens();
            if(_binOpen == true) {
                StartOpenTween();
            }else {
                if(ScreenReader.Instance != null && gameObject.TryGetComponent(out IAccessible accessibleComponent)) {
                    ScreenReader.Instance.AnnounceBinPopupClosed(accessibleComponent);
                }
            }

            SetAccessibleFromContents();
            SetAppearanceFromContents();
        }
        /// <summary>
        /// Detaching the finish handlers keeps a stopped tween from triggering a reversal. Nulling
        /// the fields resets the checks made in binOpen and SetAppearanceFromContents. Remove is
        /// then called on the runner.
        /// </summary>
        private void StopTweens() {
            if(_closeBinTween != null) {
                _closeBinTween.OnMotionFinish -= OnMotionFinishCloseBinTween;
                _closeBinTween = null;
            }
            if(_openBinTween != null) {
                _openBinTween.OnMotionFinish -= OnMotionFinishOpenBinTween;
                _openBinTween = null;
            }
            _unityTween.Remove();
        }

        /// <summary>
        /// Read from the local theme on each access; the same pattern holds for the correct and
        /// incorrect colors.
        /// </summary>
        private Color neutralColor {
            get {
                return localThemeXml.GetColor("remediation/neutral/outline/effect_color");
            }
        }

        private Color correctColor {
            get {
                return localThemeXml.GetColor("remediation/correct/outline/effect_color");
            }
        }

        private Color incorrectColor {
            get {
                return localThemeXml.GetColor("remediation/incorrect/outline/effect_color");
            }
        }

        /// <summary>
        /// Rebuilds the layout first so the height is current even in the same frame as a text
        /// change. Returns 0 before Start has created the tab.
        /// </summary>
        public float tabHeight {
            get {
                if(_tabRectTransformComponent != null) {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_tabRectTransformComponent);
                    return _tabRectTransformComponent.rect.height;
                }
                return 0.0f;
            }
        }

        /// <summary>
        /// Same approach as tabHeight, applied to the body. Returns 0 before Start.
        /// </summary>
        public float bodyHeight {
            get {
                if(_bodyRectTransformComponent != null) {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_bodyRectTransformComponent);
                    return _bodyRectTransformComponent.rect.height;
                }
                return 0.0f;
            }
        }

        /// <summary>
        /// Gives the visible area in world space. When open, it is the tab and body together, or
        /// only the body if the tab is hidden. When closed, it is only the tab, or an empty rect at
        /// the origin if the tab is hidden.
        /// </summary>
        public Rect rect {
            get {
                if(_binOpen) {
                    if(_showTab) {
                        return _tabRectTransformComponent.GetWorldRect().Union(_bodyRectTransformComponent.GetWorldRect());
                    }else {
                        return _bodyRectTransformComponent.GetWorldRect();
                    }
                } else {
                    if(_showTab) {
                        return _tabRectTransformComponent.GetWorldRect();
                    }else {
                        return new Rect(0.0f, 0.0f, 0.0f, 0.0f);
                    }
                }
            }
        }
    }
}
