/*
 * Builds and runs one on-page control from its XML node. Start reads the node to size and place a
 * RectTransform, draws a fill (magnifier, play/pause toggler, panel, table item, zone throbber,
 * single button or shaped fill), and adds shadow, aura, media, input and accessibility. Clicks,
 * hovers and branch highlights update a hovered/visited state that drives visibility, glow, auras,
 * captions and magnifier zoom, and are raised again through the public events for subscribers to
 * act on. Visited state is stored through Location, and a one-shot trap event tells its
 * subscribers when the control counts as done. Playback calls feed a frame-based script that sets
 * alpha, visibility, position and interactivity, and the theme XML, control XML and loaded media
 * must all be assigned before Start runs.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Controls {

    public class Control : MonoBehaviour, IThemed, IXmlDriven, IBranchingHighlight, IBranchingVisitable, IInstructable, ITrappable, IDisablable, IInteractable, IScriptable {
        public const string TABLE_ITEM_TYPE = "table_item";
        public const string TABLE_ITEM_TYPE_JUMP = "table_item_jump";
        public const string TABLE_ITEM_TYPE_JUMP_TO_STEP = "table_item_jumpToStep";
        public const string MAGNIFIER_EDIT_MODE = "magnifier_edit_mode";
        public const float DEFAULT_WIDTH = 20f;
        public const float DEFAULT_HEIGHT = 20f;
        public const float HIGHLIGHT_BOX_THICKNESS = 2f;
        public const float HIGHLIGHT_BOX_OUTLINE_THICKNESS = 1f;
        /// <summary>
        /// Drives the optional drop shadow. Iterations become CeilToInt(8) = 8, and the spread is
        /// divided by the zoom scale, so a magnifier with the default zoom of 2 gets a spread of 4
        /// on each axis.
        /// </summary>
        public const float SHADOW_SIZE = 8f;
        public const float ZONE_THROBBER_SIZE = 26.9f;
        private const string AURA_DEFAULT_COLOR = "0xFFFF00";
        private const string AURA_VISITED_COLOR = "0x00FF00";

        /// <summary>
        /// Root theme node. Child components (buttons, caption bubbles, instructions) take their
        /// local theme from paths under template_component/content in this node.
        /// </summary>
        private XmlNode _fullThemeXml;
        /// <summary>
        /// Read only for the glow colour fallback and handed on to the magnifier.
        /// </summary>
        private XmlNode _localThemeXml;
        private XmlNode _xml;
        private LoadedMedia _loadedMediaComponent;
        private RectTransform _rectTransformComponent;
        private CanvasGroup _canvasGroupComponent;
        /// <summary>
        /// Set only by SetControlForVideoPlayStarted/Stopped. It decides whether a toggler click
        /// raises pause or play.
        /// </summary>
        private bool _playing;
        /// <summary>
        /// Seeded in Start from Location's stored completion, so a control finished earlier starts
        /// out visited.
        /// </summary>
        private bool _visited;
        /// <summary>
        /// Gates shadow, aura and raycasts for zonepop targets. It stays true for every other
        /// control.
        /// </summary>
        private bool _zonepopTargetVisible = true;
        /// <summary>
        /// Base interactivity flag. The CanvasGroup takes raycasts only when isInteractiveType,
        /// this flag, _zonepopTargetVisible, _playBasedInteractable and _scriptBasedInteractable
        /// are all true.
        /// </summary>
        private bool _interactable = true;
        /// <summary>
        /// Current fill child. AssignToClassLevelFill destroys the previous one before storing a
        /// new one, so redraws never stack fills.
        /// </summary>
        private GameObject _fill;
        private CanvasGroup _fillCanvasGroupComponent;
        /// <summary>
        /// _fillAlpha is the wanted fill opacity. _fillVisible false forces the fill's CanvasGroup
        /// to 0 whatever _fillAlpha says.
        /// </summary>
        private float _fillAlpha = 1f;
        private bool _fillVisible = true;
        private ControlImageSet _controlImageSetComponent;
        private ControlMagnifier _controlMagnifierComponent;
        private ZonepopThrobber _zonepopThrobberComponent;
        private Aura _auraComponent;
        /// <summary>
        /// Second aura, created only for find_and_fix_target controls while they are hovered and
        /// destroyed on unhover.
        /// </summary>
        private Aura _auraComponentForFindAndFix;
        /// <summary>
        /// True only for magnifier controls highlighted with respondingToControl set. It picks
        /// which trigger flag set UnhighlightAllBranches uses for unhover and zoom-out.
        /// </summary>
        private bool _respondingToControl;
        private GameObject _shadow;
        private bool _shadowVisible = true;
        private bool _hovered;
        /// <summary>
        /// Set from outside. While hovered, a control in a table gets its own sorting Canvas
        /// instead of touching the ControlContainer.
        /// </summary>
        private bool _isInTable;
        /// <summary>
        /// The two toggler children overlap, and the Started/Stopped methods keep exactly one of
        /// them active.
        /// </summary>
        private GameObject _togglerPlayButton;
        private GameObject _togglerStopButton;
        private GameObject _captionBubble;
        /// <summary>
        /// Added in Start. Clicks report to it, and its flags decide whether
        /// GetInteractionInstructions starts the aura and builds instructions.
        /// </summary>
        private InstructionLimiter _instructionLimiterComponent;
        /// <summary>
        /// Alpha and visibility set by script commands. They reach the CanvasGroup only through
        /// SetEffectiveVisiblity.
        /// </summary>
        private float _alpha = 1f;
        private bool _visible = true;
        private bool _playBasedInteractable = true;
        private bool _playBasedVisible = true;
        private bool _scriptBasedInteractable = true;
        /// <summary>
        /// Script position in XML coordinates, where y grows downward. SetPosition negates y when
        /// writing anchoredPosition.
        /// </summary>
        private float _x;
        private float _y;

        /// <summary>
        /// Private backing fields for the public events, so that this class can invoke them, clear
        /// one-shot events after firing, and null them in OnDestroy.
        /// </summary>
        private event Action<Control> _onReadyToDisplay;
        private event Action<Control> _onClickBranch;
        private event Action<Control> _onEnterBranch;
        private event Action<Control> _onExitBranch;
        private event Action<Control> _onClickHotspot;
        private event Action<Control> _onClickPlay;
        private event Action<Control> _onClickPause;
        private event Action<Control> _onClickStop;
        private event Action<Control> _onClickNext;
        private event Action<Control> _onClickPrevious;
        private event Action<Control> _onClickJump;
        private event Action<Control> _onClickJumpToStep;
        /// <summary>
        /// Invoked by ReleaseTrap and then cleared, so each subscription is notified at most once.
        /// </summary>
        private event Action<ITrappable> _onTrapReleased;

        /// <summary>
        /// Raised one frame after media is ready, or after Start for throbbers, then cleared, so it
        /// fires once per control.
        /// </summary>
        public event Action<Control> OnReadyToDisplay {
            add => _onReadyToDisplay += value;
            remove => _onReadyToDisplay -= value;
        }

        public event Action<Control> OnClickBranch {
            add => _onClickBranch += value;
            remove => _onClickBranch -= value;
        }

        public event Action<Control> OnEnterBranch {
            add => _onEnterBranch += value;
            remove => _onEnterBranch -= value;
        }

        public event Action<Control> OnExitBranch {
            add => _onExitBranch += value;
            remove => _onExitBranch -= value;
        }

        public event Action<Control> OnClickHotspot {
            add => _onClickHotspot += value;
            remove => _onClickHotspot -= value;
        }

        // Viewable child types
        public event Action<Control> OnClickPlay {
            add => _onClickPlay += value;
            remove => _onClickPlay -= value;
        }

        /// <summary>
        /// Raised by pause controls, by a toggler clicked while _playing is true, and by the second
        /// button of a button-shaped panel.
        /// </summary>
        public event Action<Control> OnClickPause {
            add => _onClickPause += value;
            remove => _onClickPause -= value;
        }

        public event Action<Control> OnClickStop {
            add => _onClickStop += value;
            remove => _onClickStop -= value;
        }

        /// <summary>
        /// Raised by next and previous controls, which release the trap already in Start.
        /// </summary>
        public event Action<Control> OnClickNext {
            add => _onClickNext += value;
            remove => _onClickNext -= value;
        }

        public event Action<Control> OnClickPrevious {
            add => _onClickPrevious += value;
            remove => _onClickPrevious -= value;
        }

        // Playable child types
        public event Action<Control> OnClickJump {
            // Raised by jump controls, and by table_item or table_item_jump controls that have a
            // @jumpTarget.
            add => _onClickJump += value;
            remove => _onClickJump -= value;
        }

        public event Action<Control> OnClickJumpToStep {
            add => _onClickJumpToStep += value;
            remove => _onClickJumpToStep -= value;
        }

        public event Action<ITrappable> OnTrapReleased {
            add => _onTrapReleased += value;
            remove => _onTrapReleased -= value;
        }

        /// <summary>
        /// Invokes the subscribers and then drops them, so repeated calls do nothing until someone
        /// subscribes again. With two handlers attached, three calls run each handler once. Start,
        /// MarkAsVisited, the click callback and SetStateAsUnhovered all call it.
        /// </summary>
        public void ReleaseTrap() {
            if (_onTrapReleased != null) {
                _onTrapReleased(this);
                _onTrapReleased = null;
            }
        }

        /// <summary>
        /// Write-only from outside. Child components are configured from it during Start and later,
        /// so it must be set before Start.
        /// </summary>
        public XmlNode fullThemeXml {
            private get { return _fullThemeXml; }
            set { _fullThemeXml = value; }
        }

        public XmlNode localThemeXml {
            private get { return _localThemeXml; }
            set { _localThemeXml = value; }
        }

        public XmlNode xml {
            get { return _xml; }
            set { _xml = value; }
        }

        /// <summary>
        /// Write-only. It is checked in VerifyDependencies and passed on to the magnifier in
        /// DrawMagnifier.
        /// </summary>
        public LoadedMedia loadedMediaComponent {
            set { _loadedMediaComponent = value; }
        }

        /// <summary>
        /// Runs first in Start, so the caller must assign fullThemeXml, localThemeXml, xml and
        /// loadedMediaComponent after AddComponent and before the first frame.
        /// </summary>
        private void VerifyDependencies() {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_xml != null, "_xml is not null");
            Contract.Requires(_loadedMediaComponent != null, "_loadedMediaComponent is not null");
        }

        //========================
        // Public Implementations
        //========================

        public void HighlightBranch(int branchNumber, bool respondingToControl) {
            // Only magnifier controls remember respondingToControl. Every other type stores false,
            // so its later unhighlight always takes the non-responding path.
            if (xml.GetString("@type") == "magnifier") {
                _respondingToControl = respondingToControl;
            }
            else {
                _respondingToControl = false;
            }

            // Controls whose @branch differs are left unchanged. A match stops the aura and
            // becomes hovered, which marks it visited without releasing the trap. A magnifier then
            // zooms in if its trigger check passes, using the second flag when responding to a
            // control and the third otherwise.
            if (hasBranchNumber && this.branchNumber == branchNumber) {
                StopAura();
                SetStateAsHovered();
                if (_controlMagnifierComponent != null) {
                    if (_respondingToControl) {
                        if (ControlUtilities.HasZoomInTrigger(_xml, false, true, false) && !_controlMagnifierComponent.zoomedIn) {
                            _controlMagnifierComponent.ZoomIn();
                        }
                    }
                    else {
                        if (ControlUtilities.HasZoomInTrigger(_xml, false, false, true) && !_controlMagnifierComponent.zoomedIn) {
                            _controlMagnifierComponent.ZoomIn();
                        }
                    }
                }
            }
        }

        public void UnhighlightAllBranches() {
            // Called on every control, not just the highlighted one. After a responding highlight,
            // only a magnifier that passes the zoom-out check with the third flag and has a branch
            // is unhovered. Otherwise any branch control is unhovered, and that can release the
            // trap through SetStateAsUnhovered.
            if (_respondingToControl) {
                // For magnifier only: if not hovered and not responding to hotspot then hide the button after responding to a magnified hotspot
                if (_controlMagnifierComponent != null && ControlUtilities.HasZoomOutTrigger(xml, false, false, true) && hasBranchNumber) {
                    SetStateAsUnhovered();
                }
            }
            else {
                if (hasBranchNumber) {
                    SetStateAsUnhovered();
                }
            }

            // The zoom-out mirrors HighlightBranch: the second flag when the last highlight
            // responded to a control, the third otherwise. It only zooms out if the magnifier is
            // currently zoomed in.
            if (hasBranchNumber && _controlMagnifierComponent != null) {
                if (_respondingToControl) {
                    if (ControlUtilities.HasZoomOutTrigger(_xml, false, true, false) && _controlMagnifierComponent.zoomedIn) {
                        _controlMagnifierComponent.ZoomOut();
                    }
                }
                else {
                    if (ControlUtilities.HasZoomOutTrigger(_xml, false, false, true) && _controlMagnifierComponent.zoomedIn) {
                        _controlMagnifierComponent.ZoomOut();
                    }
                }
            }
        }

        /// <summary>
        /// Public path to visited. It differs from hover and highlight, which mark visited without
        /// releasing the trap.
        /// </summary>
        public void MarkAsVisited() {
            MarkAsVisitedNoTrapRelease();
            ReleaseTrap();
        }

        /// <summary>
        /// Uses the first trigger flag. When zoomed out with a zoom-in trigger it zooms in,
        /// otherwise when zoomed in with a zoom-out trigger it zooms out, so repeated link clicks
        /// toggle a magnifier that has both triggers.
        /// </summary>
        public void BranchLinkClicked(int branchNumber) {
            if (hasBranchNumber && this.branchNumber == branchNumber) {
                if (_controlMagnifierComponent != null) {
                    if (ControlUtilities.HasZoomInTrigger(_xml, true, false, false) && !_controlMagnifierComponent.zoomedIn) {
                        _controlMagnifierComponent.ZoomIn();
                    }
                    else if (ControlUtilities.HasZoomOutTrigger(_xml, true, false, false) && _controlMagnifierComponent.zoomedIn) {
                        _controlMagnifierComponent.ZoomOut();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the input components and leaves the CanvasGroup flags unchanged. Start is the
        /// only place that adds these components, so the control does not take clicks or hovers
        /// again. Unity's Destroy takes effect at the end of the frame.
        /// </summary>
        public void DisableInteractivity() {
            Destroy(gameObject.GetComponent(typeof(Clickable)));
            Destroy(gameObject.GetComponent(typeof(Hoverable)));
            Destroy(gameObject.GetComponent(typeof(FingerCursor)));
        }

        //=============
        // Unity Stuff
        //=============

        private void Start() {
            VerifyDependencies();

            // Added before anything else because click handlers and GetInteractionInstructions use
            // it.
            _instructionLimiterComponent = gameObject.AddComponent<InstructionLimiter>();

            string type = xml.GetString("@type");

            // A control completed earlier starts visited, which releases its trap near the end of
            // Start and colours its aura as visited.
            _visited = Location.HasBeenCompleted(xml);

            // The polygon check runs before the size update, so a polygon with fewer than three
            // points gets its @width/@height from the replacement triangle. Any control with
            // points then has its size rewritten from the points' bounding box.
            CheckPolygonPointCount();
            UpdateSizeAttributeFromPoints();

            _rectTransformComponent = gameObject.AddComponent<RectTransform>();
            _rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
            _rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
            // A sized control pivots at its top-left (0,1), so @x/@y name its top-left corner.
            // Without a size, or for old-style zonepop items, it pivots at its centre. For
            // example, @width=100 gives a pivot x of 0, and a missing @width gives 0.5.
            _rectTransformComponent.pivot = new Vector2(xml.GetFloat("@width") > 0f && !isOldStyleZonePopItemWithoutThrobber && !isOldStyleZonePopItemWithThrobber ? 0f : 0.5f,
                                                        xml.GetFloat("@height") > 0f && !isOldStyleZonePopItemWithoutThrobber && !isOldStyleZonePopItemWithThrobber ? 1f : 0.5f);
            _rectTransformComponent.sizeDelta = new Vector2(xml.GetFloat("@width", DEFAULT_WIDTH), xml.GetFloat("@height", DEFAULT_HEIGHT));
            // XML y grows downward while anchoredPosition y grows upward, hence the negation.
            // SetPosition uses the same rule for script moves.
            _rectTransformComponent.anchoredPosition = new Vector2(xml.GetFloat("@x"), -xml.GetFloat("@y"));

            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();

            // Applies the @alpha percentage at once. SetEffectiveVisiblity keeps preferring it
            // over script alpha whenever it is present.
            if (_visible && xml.NodeHasValue("@alpha")) {
                _canvasGroupComponent.alpha = alphaAttributeValue;
            }

            // Must exist before the show/hide calls below, because SetImageVisibility uses it
            // without a null check.
            _controlImageSetComponent = gameObject.AddComponent<ControlImageSet>();


            if (xml.GetBool("@show_shadow")) {    // only show shadows when explicitly set so
                _shadow = new GameObject("Shadow");
                _shadow.transform.SetParent(gameObject.transform, false);
                RectTransform shadowRectTransform = _shadow.AddComponent<RectTransform>();
                // Throbbers draw at a fixed size, so their shadow uses that size instead of the
                // control's size.
                shadowRectTransform.sizeDelta = isZonePopThrobber ? new Vector2(ZONE_THROBBER_SIZE, ZONE_THROBBER_SIZE) : _rectTransformComponent.sizeDelta;
                CanvasGroup shadowCanvasGroupComponent = _shadow.AddComponent<CanvasGroup>();
                // The shadow must not swallow clicks meant for the control.
                shadowCanvasGroupComponent.blocksRaycasts = false;
                shadowCanvasGroupComponent.interactable = false;
                // The magnifier's shadow is built at zoom scale, so the mask is rendered larger
                // and the spread below is divided back down.
                float computedScale = (_xml.GetString("@type") == "magnifier") ? ZOOM_SCALE : 1f;

                // sets background and everything
                RawImage shadowRawImageComponent = _shadow.AddComponent<RawImage>();
                shadowRawImageComponent.color = new Color(0f, 0f, 0f, 0.5f);
                // The shadow's shape comes from the control's mask, so polygons and circles cast
                // shaped shadows.
                shadowRawImageComponent.texture = GetMask(computedScale);

                // makes the background into a shadow
                DropShadow shadowDropShadowComponent = _shadow.AddComponent<DropShadow>();
                // The shadow is added as a child before any fill, so later children such as the
                // fill and the aura render above it.
                shadowDropShadowComponent.iterations = Mathf.CeilToInt(SHADOW_SIZE);
                shadowDropShadowComponent.shadowSpread = new Vector2(SHADOW_SIZE / computedScale, SHADOW_SIZE / computedScale);
                shadowDropShadowComponent.effectDistance = new Vector2(0f, 0f);
            }

            // Type checks come first and the shape checks after. So a table item with a
            // buttonCircle shape still gets the table fill, and only types not matched above fall
            // through to DrawSingleButton or DrawShapedFill.
            if (type == "magnifier") {
                DrawMagnifier();
            }
            else if (type == "play_pause_toggler") {
                DrawPlayPauseToggler();
            }
            else if (type == "panel") {
                DrawPanel();
            }
            else if (IsTableItem(type)) {
                DrawRectangleFillForTable();
            }
            else if (isZonePopThrobber) {
                DrawZoneThrobber();
            }
            else if (_xml.GetString("@shape") == "buttonCircle" || _xml.GetString("@shape") == "buttonSquare") {
                DrawSingleButton();
            }
            else {
                DrawShapedFill();
            }

            // Panels and button shapes get clicks through MechanicalButton callbacks instead, so
            // only the other interactive types receive Clickable, Hoverable and FingerCursor.
            if (isInteractiveType) {
                if (type != "panel" && _xml.GetString("@shape") != "buttonCircle" && _xml.GetString("@shape") != "buttonSquare") {
                    Clickable clickableComponent = gameObject.AddComponent<Clickable>();
                    clickableComponent.OnLeftClick += OnClickableLeftClick;

                    Hoverable hoverableComponent = gameObject.AddComponent<Hoverable>();
                    hoverableComponent.OnHoverableEnter += OnHoverableEnter;
                    hoverableComponent.OnHoverableExit += OnHoverableExit;

                    gameObject.AddComponent<FingerCursor>();
                }
            }

            // At this point all the other interactivity flags are still true, so the interactive
            // type alone decides. Later changes go through the interactable setter or
            // SetZonepopTargetVisibility.
            _canvasGroupComponent.blocksRaycasts = isInteractiveType;
            _canvasGroupComponent.interactable = isInteractiveType;

            // The aura is created before media loads, and BringAuraToTop then makes it the last
            // sibling so it draws above the shadow and the fill.
            AddAura();

            LoadMedia();

            BringAuraToTop();

            // hovered and zone controls start hidden and appear on hover, always controls start
            // shown, and throbbers are shown. Every other visibility value starts hidden.
            string visibility = xml.GetString("@visibility");
            if (visibility == "hovered" || visibility == "zone") {
                HideController();
            }
            else if (visibility == "always") {
                ShowController();
            }
            else if (isZonePopThrobber) {
                ShowController();
            }
            else if (isOnZonepopPage && hasBranchNumber && !isZonePopThrobber) {
                HideController();
            }
            else {
                HideController();
            }

            // Scripted controls start in the stopped playback state, so @interactiveWhen="playing"
            // begins non-interactive and "stopped" begins interactive.
            if (hasScript) {
                PlaybackStopped(1);
            }

            // Any size or position change, including script moves through SetPosition, redraws
            // outlined fills and corrects throbber scale in OnChange.
            _rectTransformComponent.gameObject.AddComponent<RectTransformChangeDetector>().OnChange += OnChange;

            // Releases the trap at once for controls that need no interaction: already visited,
            // neither branch nor interactive, media video controls, zoom targets and navigation
            // types. Others release on click, on MarkAsVisited, or on unhover once visited.
            if (_visited) {
                ReleaseTrap();
            }
            else if (!hasBranchNumber && !isInteractiveType) {
                ReleaseTrap();
            }
            else if (isMediaVideoControl) {
                ReleaseTrap();
            }
            else if (type == "zoom_target") {
                ReleaseTrap();
            }
            else if (type == "jump" || type == "jumpToStep" || type == "next" || type == "previous") {
                ReleaseTrap();
            }

            // A magnifier with no zoom trigger of any kind hides its fill. Its aura runs from the
            // start and is started again after the first media frame.
            if (type == "magnifier") {
                if (!ControlUtilities.HasZoomInTrigger(xml, true, true, true) && !ControlUtilities.HasZoomOutTrigger(xml, true, true, true)) {
                    fillVisible = false;
                }

                StartAura();
            }

            // Button shapes are skipped because MakeButton already puts accessibility text into
            // the MechanicalButton's XML. A zonePopItem element reports the type zone_throbber,
            // and an empty type gets a hint without a value.
            if (_xml.GetString("@shape") != "buttonCircle" && _xml.GetString("@shape") != "buttonSquare") {
                if (_xml.LocalName == "zonePopItem") {
                    type = "zone_throbber";
                }

                if (type == "") {
                    gameObject.AddAccessible(IAccessible.ObjectType.Control, xml, hintText: GetAccessibilityHintText());
                }
                else {
                    gameObject.AddAccessible(IAccessible.ObjectType.Control, xml, valueText: GetAccessibilityValueText(type), hintText: GetAccessibilityHintText());
                }
            }
        }

        private void OnDestroy() {
            // Hoverable exists only on interactive types that are not panels or buttons, hence
            // TryGetComponent.
            if (gameObject.TryGetComponent<Hoverable>(out Hoverable hoverableComponent)) {
                hoverableComponent.OnHoverableEnter -= OnHoverableEnter;
                hoverableComponent.OnHoverableExit -= OnHoverableExit;
            }

            // destroy all event handlers so they don't get called for destroyed components
            _onReadyToDisplay = null;
            _onClickBranch = null;
            _onEnterBranch = null;
            _onExitBranch = null;
            _onClickHotspot = null;
            _onClickPlay = null;
            _onClickPause = null;
            _onClickStop = null;
            _onClickNext = null;
            _onClickPrevious = null;
            _onClickJump = null;
            _onClickJumpToStep = null;
        }

        //*************
        // This method is called when the rect transform changes
        // (could indicate the zonepop size and/or position changed if the control is in a zonepop).
        //*************
        private void OnChange() {
            // Highlights and outlined ControlFill fills depend on the rect's geometry, so the
            // whole shaped fill is rebuilt. AssignToClassLevelFill destroys the old fill first.
            if (_xml.GetString("@type") == "highlight" || (xml.GetBool("@show_outline") && _fill.TryGetComponent<ControlFill>(out ControlFill controlFillComponent))) {
                DrawShapedFill();
            }

            if (isZonePopThrobber) {
                // Counter-scales throbbers so their drawn size stays at the XML size. For example,
                // a factor of 0.5 with a width of 20 sets sizeDelta to 40 at a scale of 0.5, so 40
                // × 0.5 = 20.
                float scaleFactor = gameObject.transform.parent.UnscaleFactor();
                transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
                _rectTransformComponent.sizeDelta = new Vector2(xml.GetFloat("@width", DEFAULT_WIDTH) / scaleFactor, xml.GetFloat("@height", DEFAULT_HEIGHT) / scaleFactor);
            }
        }

        /// <summary>
        /// Only the unculled case does work: it rebuilds the LineWorks canvas of the fill at
        /// PreRender. The hovered setter calls it with false after stacking changes.
        /// </summary>
        private void OnCullStateChanged(bool culled) {
            if (!culled) {
                if (_fill != null && _fill.TryGetComponent<LineWorks.LW_Canvas>(out LineWorks.LW_Canvas lineWorksComponent)) {
                    lineWorksComponent.Rebuild(CanvasUpdate.PreRender);
                }
            }
        }

        /// <summary>
        /// Clickable calls this with its target, and MechanicalButton callbacks call it with null,
        /// so null skips stopping propagation. When the node has questions, the container and this
        /// control's input are switched off and the click continues only in the questions callback.
        /// </summary>
        private void OnClickableLeftClick(Clickable target) {
            _instructionLimiterComponent.ObjectWasInteractedWith();

            if (target != null) {
                target.StopPropagation();
            }

            if (xml.NodeExists("questions")) {
                SetControlContainerInteractable(false);
                DisableInteractivity();
                gameObject.ShowPopupInlineQuestions(fullThemeXml, xml.SelectSingleNode("questions"), (InlineQuestions target2) => {
                    OnClickableLeftClickCallbackAction();
                });
            }
            else {
                OnClickableLeftClickCallbackAction();
            }
        }

        /// <summary>
        /// Runs in this order: re-enable the container, stop the aura, raise branch and hotspot
        /// events, raise one type-specific event, then release the trap. The trap release is
        /// unconditional, even when no handler is subscribed.
        /// </summary>
        private void OnClickableLeftClickCallbackAction() {
            SetControlContainerInteractable(true);

            StopAura();

            if (_xml.NodeHasValue("@branch") && _onClickBranch != null) {
                _onClickBranch(this);
            }

            if (_xml.NodeHasValue("@ID") && _onClickHotspot != null) {
                _onClickHotspot(this);
            }

            string type = _xml.GetString("@type");
            if (type == "play") {
                if (_onClickPlay != null) {
                    _onClickPlay(this);
                }
            }
            else if (type == "play_pause_toggler") {
                if (_playing) {
                    if (_onClickPause != null) {
                        _onClickPause(this);
                    }
                }
                else if (_onClickPlay != null) {
                    _onClickPlay(this);
                }
            }
            else if (type == "pause") {
                if (_onClickPause != null) {
                    _onClickPause(this);
                }
            }
            else if (type == "stop") {
                if (_onClickStop != null) {
                    _onClickStop(this);
                }
            }
            else if (type == "magnifier") {
                if (_controlMagnifierComponent != null) {
                    if (ControlUtilities.HasZoomInTrigger(xml, true, false, false) && !_controlMagnifierComponent.zoomedIn) {
                        _controlMagnifierComponent.ZoomIn();
                    }
                    else if (ControlUtilities.HasZoomOutTrigger(xml, true, false, false) && _controlMagnifierComponent.zoomedIn) {
                        _controlMagnifierComponent.ZoomOut();
                    }
                }
            }
            else if (type == "next") {
                if (_onClickNext != null) {
                    _onClickNext(this);
                }
            }
            else if (type == "previous") {
                if (_onClickPrevious != null) {
                    _onClickPrevious(this);
                }
            }
            else if (type == "jump" || ((type == TABLE_ITEM_TYPE || type == TABLE_ITEM_TYPE_JUMP) && _xml.NodeHasValue("@jumpTarget"))) {
                if (_onClickJump != null) {
                    _onClickJump(this);
                }
            }
            else if (type == "jumpToStep" || (type == TABLE_ITEM_TYPE_JUMP_TO_STEP && _xml.NodeHasValue("@jumpTarget"))) {
                if (_onClickJumpToStep != null) {
                    _onClickJumpToStep(this);
                }
            }

            ReleaseTrap();
        }

        /// <summary>
        /// Looks for a ControlContainer only on the direct parent and does nothing if there is
        /// none. The control is assumed to have a parent.
        /// </summary>
        private void SetControlContainerInteractable(bool controlsEnabled) {
            if (gameObject.transform.parent.gameObject.TryGetComponent<ControlContainer>(out ControlContainer controlContainerComponent)) {
                controlContainerComponent.enableControls = controlsEnabled;
            }
        }

        /// <summary>
        /// Uses the same visibility rules as SetStateAsHovered, except that visited is marked only
        /// for branch controls, after OnEnterBranch. The trap is not released here.
        /// </summary>
        private void OnHoverableEnter(Hoverable target) {
            string visibility = xml.GetString("@visibility");
            if (visibility == "hovered" || visibility == "zone") {
                ShowController();
            }
            else if (visibility == "always") {
                ShowController();
            }
            else if (isOnZonepopPage && hasBranchNumber && !isZonePopThrobber) {
                HideController();
            }
            else {
                HideController();
            }

            // The hovered setter applies glow, find-and-fix aura, caption, loading state and
            // stacking.
            hovered = true;

            if (xml.NodeHasValue("@branch")) {
                if (_onEnterBranch != null) {
                    _onEnterBranch(this);
                }
                MarkAsVisitedNoTrapRelease();
            }
        }

        /// <summary>
        /// Under touch input the exit is ignored, so a tapped control stays hovered until something
        /// unhovers it, such as UnhighlightAllBranches.
        /// </summary>
        private void OnHoverableExit(Hoverable target) {
            if (!BaseInputEventProcessor.usingTouchInput) {
                string visibility = xml.GetString("@visibility");
                if (visibility == "hovered" || visibility == "zone") {
                    HideController();
                }
                else if (visibility == "always") {
                    ShowController();
                }
                else if (isOnZonepopPage && hasBranchNumber && !isZonePopThrobber) {
                    HideController();
                }
                else {
                    HideController();
                }

                hovered = false;

                if (xml.NodeHasValue("@branch")) {
                    if (_onExitBranch != null) {
                        _onExitBranch(this);
                    }
                }
            }
        }

        //========================
        // Private Implementations
        //========================

        private bool hasMedia => ControlUtilities.HasMedia(_xml);

        /// <summary>
        /// Non-throbbers wait for the image set to report readiness. Throbbers have no media to
        /// load, so the coroutine starts at once. LoadMedia is called once, in Start, so the lambda
        /// is added only once.
        /// </summary>
        private void LoadMedia() {
            if (!isZonePopThrobber) {
                _controlImageSetComponent.fullThemeXml = _fullThemeXml;
                _controlImageSetComponent.xml = xml;
                _controlImageSetComponent.OnReadyToDisplay += (target) => {
                    StartCoroutine(FirstFrameOfLoadedMedia());
                };
                _controlImageSetComponent.LoadMedia();
            }
            else {
                StartCoroutine(FirstFrameOfLoadedMedia());
            }
        }

        /// <summary>
        /// Yields one frame first, then initializes the magnifier (if any), restarts its aura, and
        /// raises OnReadyToDisplay once before clearing it.
        /// </summary>
        private IEnumerator FirstFrameOfLoadedMedia() {
            yield return null;

            if (_controlMagnifierComponent != null) {
                _controlMagnifierComponent.Initialize();

                StartAura();
            }

            if (_onReadyToDisplay != null) {
                _onReadyToDisplay(this);
                _onReadyToDisplay = null;
            }
        }

        /// <summary>
        /// Visited is marked before hovered is set, so the SetImageVisibility call inside the
        /// hovered setter already sees visited = true.
        /// </summary>
        private void SetStateAsHovered() {
            MarkAsVisitedNoTrapRelease();

            string visibility = xml.GetString("@visibility");
            if (visibility == "hovered" || visibility == "zone") {
                ShowController();
            }
            else if (visibility == "always") {
                ShowController();
            }
            else if (isOnZonepopPage && hasBranchNumber && !isZonePopThrobber) {
                HideController();
            }
            else {
                HideController();
            }

            hovered = true;
        }

        /// <summary>
        /// The trap is released here only for visited controls on a zonepop page or on a branch
        /// without content. Other branch controls keep waiting for a click or MarkAsVisited.
        /// </summary>
        private void SetStateAsUnhovered() {
            string visibility = xml.GetString("@visibility");
            if (visibility == "hovered" || visibility == "zone") {
                HideController();
            }
            else if (visibility == "always") {
                ShowController();
            }
            else if (isOnZonepopPage && hasBranchNumber && !isZonePopThrobber) {
                HideController();
            }
            else {
                HideController();
            }

            hovered = false;

            if (isOnZonepopPage || isContentlessBranch) {
                if (_visited) {
                    ReleaseTrap();
                }
            }
        }

        /// <summary>
        /// Walks from the control's own node up through every ancestor, and returns true if any of
        /// them has a zonepop interaction type. The walk repeats on each read.
        /// </summary>
        private bool isOnZonepopPage { // note: this is controls in the existing zonepop, not the branching controls
            get {
                for (XmlNode node = xml; node != null; node = node.ParentNode) {
                    if (node.GetInteractionType().IsZonepopType()) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Like isOnZonepopPage, but the zonepop ancestor must also have list type pre_list or an
        /// empty list type.
        /// </summary>
        private bool isOnZonepopPageWithList {
            get {
                for (XmlNode node = xml; node != null; node = node.ParentNode) {
                    if (node.GetInteractionType().IsZonepopType()) {
                        if (node.GetListType() == "pre_list" || node.GetListType() == "") {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the nearest page ancestor and its branch[branchNumber] child. With no page ancestor
        /// the result is false. When that branch element is missing, BranchHasDisplayableContent
        /// returns false, so the branch counts as contentless.
        /// </summary>
        private bool isContentlessBranch {
            get {
                for (XmlNode node = xml; node != null; node = node.ParentNode) {
                    if (node.LocalName == "page") {
                        return !BranchHasDisplayableContent(GetBranchTag(node, branchNumber));
                    }
                }
                return false;
            }
        }

        private bool BranchHasDisplayableContent(XmlNode xml) {
            if (xml == null) {
                return false;
            }

            // For example, a branch with one content child counts as having content, whatever type
            // it is, while a branch with none is contentless.
            return xml.SelectNodes("content").Count > 0;    // any content type qualifies it as not contentless
        }

        private XmlNode GetBranchTag(XmlNode xml, int branchNumber) {
            // XPath positions start at 1, so branch number 2 selects the second branch child of
            // the page.
            return xml.SelectSingleNode("branch[" + branchNumber.ToString() + "]");
        }

        private void DrawMagnifier() {
            if (_controlMagnifierComponent == null) {
                _controlMagnifierComponent = gameObject.AddComponent<ControlMagnifier>();
                _controlMagnifierComponent.fullThemeXml = fullThemeXml;
                _controlMagnifierComponent.localThemeXml = localThemeXml;
                _controlMagnifierComponent._loadedMediaComponent = _loadedMediaComponent;
                _controlMagnifierComponent._shadow = _shadow;
            }
        }

        private float ZOOM_SCALE => xml.GetFloat("@zoom_scale", 2f);

        /// <summary>
        /// Each Draw method builds its object, parents it without keeping world position, and
        /// passes it to AssignToClassLevelFill so only one fill exists.
        /// </summary>
        private void DrawPlayPauseToggler() {
            float width = _xml.GetFloat("@width", DEFAULT_WIDTH);
            float height = _xml.GetFloat("@height", DEFAULT_HEIGHT);
            string shape = _xml.GetString("@shape");

            GameObject context = MakePlayPauseToggler(width, height, shape);
            context.transform.SetParent(gameObject.transform, false);

            AssignToClassLevelFill(context);
        }

        /// <summary>
        /// Builds play and pause children that overlap inside one fill container. Button shapes use
        /// MechanicalButtons, and other shapes use coloured fills with icons.
        /// </summary>
        private GameObject MakePlayPauseToggler(float width, float height, string shape) {
            string playType = "play";
            string pauseType = "pause";

            GameObject result = ControlUtilities.MakeFillContainer(width, height);

            if (_xml.GetString("@shape") == "buttonCircle" || _xml.GetString("@shape") == "buttonSquare") {
                // The click is handled before the visible child is switched, so the pause/play
                // choice in the click callback sees the state from before the click.
                _togglerPlayButton = MakeButton(playType, shape, width, height, (ButtonBase target) => {
                    OnClickableLeftClick(null);
                    SetControlForVideoPlayStarted();
                });
                _togglerPlayButton.transform.SetParent(result.transform, false);

                _togglerStopButton = MakeButton(pauseType, shape, width, height, (ButtonBase target) => {
                    OnClickableLeftClick(null);
                    SetControlForVideoPlayStopped();
                });
                _togglerStopButton.transform.SetParent(result.transform, false);
            }
            else {
                // Play uses the visited aura colour and pause uses the default aura colour. The
                // fill shape follows @shape, falling back to a rectangle.
                Color visitedColor = AURA_VISITED_COLOR.ToColor();
                Color defaultColor = AURA_DEFAULT_COLOR.ToColor();
                if (_xml.GetString("@shape") == "polygon") {
                    _togglerPlayButton = MakePolygonFill(width, height, visitedColor, "");
                    _togglerStopButton = MakePolygonFill(width, height, defaultColor, "");
                }
                else if (_xml.GetString("@shape") == "circle") {
                    _togglerPlayButton = MakeEllipseFill(width, height, visitedColor, "");
                    _togglerStopButton = MakeEllipseFill(width, height, defaultColor, "");
                }
                else {
                    _togglerPlayButton = MakeRectangleFill(width, height, visitedColor, "");
                    _togglerStopButton = MakeRectangleFill(width, height, defaultColor, "");
                }

                _togglerPlayButton.transform.SetParent(result.transform, false);
                DrawIconOnFillFromType(_togglerPlayButton, playType);

                _togglerStopButton.transform.SetParent(result.transform, false);
                DrawIconOnFillFromType(_togglerStopButton, pauseType);
            }

            // The toggler starts in the stopped state, showing play and hiding pause.
            SetControlForVideoPlayStopped();

            return result;
        }

        /// <summary>
        /// Public so that playback code can keep the toggler in step. Either child may still be
        /// null before the toggler is drawn.
        /// </summary>
        public void SetControlForVideoPlayStarted() {
            _playing = true;

            if (_togglerPlayButton != null) {
                _togglerPlayButton.SetActive(false);
            }

            if (_togglerStopButton != null) {
                _togglerStopButton.SetActive(true);
            }
        }

        public void SetControlForVideoPlayStopped() {
            _playing = false;

            if (_togglerPlayButton != null) {
                _togglerPlayButton.SetActive(true);
            }

            if (_togglerStopButton != null) {
                _togglerStopButton.SetActive(false);
            }
        }

        private void DrawPanel() {
            float width = _xml.GetFloat("@width", DEFAULT_WIDTH);
            float height = _xml.GetFloat("@height", DEFAULT_HEIGHT);
            string shape = _xml.GetString("@shape");

            GameObject context = MakePanel(width, height, shape);
            context.transform.SetParent(gameObject.transform, false);

            AssignToClassLevelFill(context);
        }

        /// <summary>
        /// Sizes scale with height/80. For height 80 and width 200: edge = 5, corner radius = 10,
        /// each button is (200 − 15) × 0.5 = 92.5 wide and 70 high, and the centres sit at ±48.75,
        /// which leaves a 5-unit gap between the buttons and a 5-unit margin at each side.
        /// </summary>
        private GameObject MakePanel(float width, float height, string shape) {
            GameObject result = ControlUtilities.MakeFillContainer(width, height);

            float scale2Degree = height / 80f;
            float edge = 5f * scale2Degree;

            // rounded rect background color
            RawImageRounded bgRawImageRoundedComponent = result.AddComponent<RawImageRounded>();
            bgRawImageRoundedComponent.color = "0x555555".ToColor();
            bgRawImageRoundedComponent.radius = 10f * scale2Degree;

            // outer shadow effect
            Shadow outerShadowShadowComponent = result.AddComponent<Shadow>();
            outerShadowShadowComponent.effectColor = new Color(0f, 0f, 0f, 0.25f);
            outerShadowShadowComponent.effectDistance = new Vector2(3f, -3f);

            width = (width - edge * 3f) * 0.5f;
            height = height - edge * 2f;
            float percent = width * 0.5f + edge * 0.5f;

            // These button callbacks report to the limiter and stop the aura, but they bypass
            // OnClickableLeftClick, so no branch or hotspot event and no trap release come from
            // panel buttons. The second button's callback raises OnClickPause.
            if (_xml.GetString("@shape") == "buttonCircle" || _xml.GetString("@shape") == "buttonSquare") {
                // play button
                GameObject play = MakeButton("play", _xml.GetString("@shape"), width, height, (ButtonBase target) => {
                    _instructionLimiterComponent.ObjectWasInteractedWith();

                    StopAura();
                    if (_onClickPlay != null) {
                        _onClickPlay(this);
                    }
                });
                play.GetComponent<RectTransform>().localPosition = new Vector3(-percent, 0f, 0f);
                play.transform.SetParent(result.transform, false);

                // pause button
                GameObject stop = MakeButton("stop", _xml.GetString("@shape"), width, height, (ButtonBase target) => {
                    _instructionLimiterComponent.ObjectWasInteractedWith();

                    StopAura();
                    if (_onClickPause != null) {
                        _onClickPause(this);
                    }
                });
                stop.GetComponent<RectTransform>().localPosition = new Vector3(+percent, 0f, 0f);
                stop.transform.SetParent(result.transform, false);
            }
            else {
                // play button
                string playType = "play";
                Color playColor = AURA_VISITED_COLOR.ToColor();
                GameObject play;
                if (_xml.GetString("@shape") == "polygon") {
                    play = MakePolygonFill(width, height, playColor, "");
                }
                else if (_xml.GetString("@shape") == "circle") {
                    play = MakeEllipseFill(width, height, playColor, "");
                }
                else {
                    play = MakeRectangleFill(width, height, playColor, "");
                }
                play.GetComponent<RectTransform>().localPosition = new Vector3(-percent, 0f, 0f);
                play.transform.SetParent(result.transform, false);
                DrawIconOnFillFromType(play, playType);

                // pause button
                string pauseType = "pause";
                Color pauseColor = AURA_DEFAULT_COLOR.ToColor();
                GameObject pause;
                if (_xml.GetString("@shape") == "polygon") {
                    pause = MakePolygonFill(width, height, pauseColor, "");
                }
                else if (_xml.GetString("@shape") == "circle") {
                    pause = MakeEllipseFill(width, height, pauseColor, "");
                }
                else {
                    pause = MakeRectangleFill(width, height, pauseColor, "");
                }
                pause.GetComponent<RectTransform>().localPosition = new Vector3(+percent, 0f, 0f);
                pause.transform.SetParent(result.transform, false);
                DrawIconOnFillFromType(pause, pauseType);
            }

            return result;
        }

        private void DrawZoneThrobber() {
            float width = ZONE_THROBBER_SIZE;
            float height = ZONE_THROBBER_SIZE;
            Color color = "0xFF9900".ToColor();
            string type = "";

            GameObject context = MakeZoneThrobber(width, height, color, type);
            context.transform.SetParent(gameObject.transform, false);

            AssignToClassLevelFill(context);
        }

        /// <summary>
        /// The throbber takes the visited state at creation. Later changes reach it through the
        /// visited setter and MarkAsVisitedNoTrapRelease.
        /// </summary>
        private GameObject MakeZoneThrobber(float width, float height, Color color, string type) {
            GameObject result = ControlUtilities.MakeFillContainer(width, height);

            GameObject zonepopThrobber = new GameObject();
            zonepopThrobber.transform.SetParent(result.transform, false);
            _zonepopThrobberComponent = zonepopThrobber.AddComponent<ZonepopThrobber>();
            _zonepopThrobberComponent.color = color;
            _zonepopThrobberComponent.visited = _visited;

            return result;
        }

        public bool isZonePopThrobber => ControlUtilities.IsZonePopThrobber(_xml);

        private bool isOldStyleZonePopItemWithThrobber => ControlUtilities.IsOldStyleZonePopItemWithThrobber(_xml);

        private bool isOldStyleZonePopItemWithoutThrobber => ControlUtilities.IsOldStyleZonePopItemWithoutThrobber(_xml);

        private void DrawSingleButton() {
            float width = _xml.GetFloat("@width", DEFAULT_WIDTH);
            float height = _xml.GetFloat("@height", DEFAULT_HEIGHT);
            string shape = _xml.GetString("@shape");
            string type = _xml.GetString("@type");

            GameObject context = MakeSingleButton(width, height, shape, type);
            context.transform.SetParent(gameObject.transform, false);

            AssignToClassLevelFill(context);
        }

        private GameObject MakeSingleButton(float width, float height, string shape, string type) {
            GameObject result = ControlUtilities.MakeFillContainer(width, height);

            GameObject button = MakeButton(type, shape, width, height, (ButtonBase target) => {
                OnClickableLeftClick(null);
            });
            button.transform.SetParent(result.transform, false);

            return result;
        }

        /// <summary>
        /// Joins the theme's generic type label and the label for this type with a space. For
        /// example, type play reads accessibility/control_types/type/display_text and
        /// accessibility/control_types/play/display_text.
        /// </summary>
        private string GetAccessibilityValueText(string type) {
            return fullThemeXml.GetString("accessibility/control_types/type/display_text") + " " + fullThemeXml.GetString("accessibility/control_types/" + type + "/display_text");
        }

        /// <summary>
        /// Hint text comes from the control's text, then from caption/text, and is null when
        /// neither is present.
        /// </summary>
        private string GetAccessibilityHintText() {
            return _xml.GetString("text", _xml.GetString("caption/text", null));
        }

        private GameObject MakeButton(string type, string shape, float width, float height, Action<ButtonBase> OnClickCallback) {
            GameObject button = new GameObject();
            MechanicalButton mechanicalButtonComponent = button.AddComponent<MechanicalButton>();
            mechanicalButtonComponent.fullThemeXml = fullThemeXml;
            mechanicalButtonComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/button");
            XmlNode buttonXml = XmlNodeExtensions.Create("<button" + (xml.NodeExists("@color_transform") ? " color_transform=\"" + xml.GetString("@color_transform") + "\"" : "") + "><type>" + type + "</type><shape>" + shape + "</shape><width>" + width + "</width><height>" + height + "</height></button>");
            if (type == "") {
                XmlNode accessibilityNode = buttonXml.AppendChild("<accessibility><hint><text></text></hint></accessibility>");
                accessibilityNode.SelectSingleNode("hint/text").InnerText = GetAccessibilityHintText();
            }
            else {
                XmlNode accessibilityNode = buttonXml.AppendChild("<accessibility><value><text></text></value><hint><text></text></hint></accessibility>");
                accessibilityNode.SelectSingleNode("value/text").InnerText = GetAccessibilityValueText(type);
                accessibilityNode.SelectSingleNode("hint/text").InnerText = GetAccessibilityHintText();
            }
            mechanicalButtonComponent.xml = buttonXml;
            mechanicalButtonComponent.OnClick += OnClickCallback;
            DrawIconOnFillFromType(button, type, 0.25f);

            return button;
        }

        private void DrawShapedFill(string type = null) {
            string shape = _xml.GetString("@shape");
            float width = _xml.GetFloat("@width", DEFAULT_WIDTH);
            float height = _xml.GetFloat("@height", DEFAULT_HEIGHT);
            Color mainFillColor = this.mainFillColor;

            if (type == null) {    // only need one
                type = _xml.GetString("@type");
            }

            GameObject context;
            if (shape == "polygon") {
                if (type == "distort") {
                    context = MakeFillQuadrilateralDistort(width, height, mainFillColor, type);
                }
                else {
                    context = MakePolygonFill(width, height, mainFillColor, type);
                }
            }
            else if (shape == "circle") {
                context = MakeEllipseFill(width, height, mainFillColor, type);
            }
            else {
                context = MakeRectangleFill(width, height, mainFillColor, type);
            }
            context.transform.SetParent(gameObject.transform, false);
            DrawIconOnFillFromType(context);

            AssignToClassLevelFill(context);
        }

        /// <summary>
        /// These wrappers pass null as the first argument plus the rect and highlightOutlineScale,
        /// so outlines follow the magnifier's outline scale when there is one.
        /// </summary>
        private GameObject MakePolygonFill(float width, float height, Color color, string type, float scale = 1f) {
            return ControlUtilities.MakePolygonFill(null, width, height, color, type, scale, _xml, _rectTransformComponent, highlightOutlineScale);
        }

        private GameObject MakeFillQuadrilateralDistort(float width, float height, Color color, string type, float scale = 1f) {
            // Forces the type to distort whatever the caller passed.
            type = "distort";
            return ControlUtilities.MakeFillQuadrilateralDistort(null, width, height, color, type, scale, _xml, _rectTransformComponent, highlightOutlineScale);
        }

        /// <summary>
        /// A polygon with fewer than three points gets a default triangle of (0,0), (40,0),
        /// (40,40), and its size becomes 40 × 40. The change is written into the shared XML
        /// document.
        /// </summary>
        private void CheckPolygonPointCount() {
            if (xml.GetString("@shape") == "polygon" && xml.SelectNodes("points/point").Count < 3) {
                xml.DeleteNodes("points", false);
                XmlNode newPoints = XmlNodeExtensions.Create("<points><point x=\"0\" y=\"0\"/><point x=\"40\" y=\"0\"/><point x=\"40\" y=\"40\"/></points>", xml.OwnerDocument);
                xml.AppendChild(newPoints);
                UpdateSizeAttributeFromPoints();
            }
        }

        /// <summary>
        /// Writes the points' bounding-box size with invariant culture, so the decimal point is
        /// always '.'. For example, x from −10 to 30 and y from 5 to 25 give width 40 and height
        /// 20. The minimum corner is not used for position.
        /// </summary>
        private void UpdateSizeAttributeFromPoints() {
            if (_xml.SelectNodes("points/point").Count > 0) {
                float minX = float.MaxValue;
                float maxX = float.MinValue;
                float minY = float.MaxValue;
                float maxY = float.MinValue;
                foreach (XmlNode point in _xml.SelectNodes("points/point")) {
                    minX = Mathf.Min(minX, point.GetFloat("@x"));
                    maxX = Mathf.Max(maxX, point.GetFloat("@x"));
                    minY = Mathf.Min(minY, point.GetFloat("@y"));
                    maxY = Mathf.Max(maxY, point.GetFloat("@y"));
                }
                _xml.SetAttribute("width", (maxX - minX).ToString(System.Globalization.CultureInfo.InvariantCulture));
                _xml.SetAttribute("height", (maxY - minY).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        private GameObject MakeEllipseFill(float width, float height, Color color, string type) {
            return ControlUtilities.MakeEllipseFill(null, width, height, color, type, _xml, _rectTransformComponent, highlightOutlineScale);
        }

        /// <summary>
        /// Stretch anchors with a zero sizeDelta make both the control and its fill exactly fill
        /// the parent.
        /// </summary>
        private void DrawRectangleFillForTable() {
            // the control stretches for table items (otherwise scaling never grew the table item)

            _rectTransformComponent.anchorMin = new Vector2(0f, 0f);
            _rectTransformComponent.anchorMax = new Vector2(1f, 1f);
            _rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
            _rectTransformComponent.sizeDelta = new Vector2(0f, 0f);

            GameObject fill = new GameObject("Fill");
            fill.transform.SetParent(gameObject.transform, false);
            RectTransform fillRectTransformComponent = fill.AddComponent<RectTransform>();
            fillRectTransformComponent.anchorMin = new Vector2(0f, 0f);
            fillRectTransformComponent.anchorMax = new Vector2(1f, 1f);
            fillRectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
            fillRectTransformComponent.sizeDelta = new Vector2(0f, 0f);
            RawImage fillRawImageComponent = fill.AddComponent<RawImage>();
            fillRawImageComponent.color = mainFillColor;

            AssignToClassLevelFill(fill);
        }

        private GameObject MakeRectangleFill(float width, float height, Color color, string type) {
            return ControlUtilities.MakeRectangleFill(null, width, height, color, type, _xml, _rectTransformComponent, highlightOutlineScale);
        }

        /// <summary>
        /// Every draw path ends here. The new fill gets its own CanvasGroup, and the current
        /// _fillAlpha and _fillVisible are applied at once.
        /// </summary>
        private void AssignToClassLevelFill(GameObject fill) {
            if (_fill != null) {
                Destroy(_fill);
            }
            _fill = fill;

            _fillCanvasGroupComponent = _fill.AddComponent<CanvasGroup>();
            SetFillCanvasGroupComponentAlpha();
        }

        private Color mainFillColor => ControlUtilities.GetMainFillColorFromType(_xml);

        private float alphaAttributeValue {
            get { return Mathf.Clamp01(xml.GetInt("@alpha", 100) / 100f); }
        }

        private float fillAlphaAttributeValue {
            get { return Mathf.Clamp01(xml.GetInt("@fill_alpha", 100) / 100f); }
        }

        private float mediaAlphaAttributeValue {
            get { return Mathf.Clamp01(xml.GetInt("@media_alpha", 100) / 100f); }
        }

        private void ShowController() {
            // Explicit @fill_alpha or @alpha sets full fill alpha, leaving the rest to
            // SetFillCanvasGroupComponentAlpha and the CanvasGroup. Without them a magnifier's
            // fill is hidden, highlight, button shapes, distort and throbbers are opaque, and
            // everything else is half transparent.
            if (_xml.NodeExists("@fill_alpha") || _xml.NodeExists("@alpha")) {
                fillAlpha = 1f;
            }
            else {
                if (_xml.GetString("@type") == "magnifier") {
                    fillAlpha = 0f;   // hide by default
                }
                else if (_xml.GetString("@type") == "highlight" || _xml.GetString("@shape") == "buttonCircle" || _xml.GetString("@shape") == "buttonSquare") {
                    fillAlpha = 1f;   // highlight draws a box outline at full opacity
                }
                else if (_xml.GetString("@type") == "distort") {
                    fillAlpha = 1f;   // distort draws a replacment image to fill in the box
                }
                else if (isZonePopThrobber) {
                    fillAlpha = 1f;   // zone_throbber draws a orange box outline at full opacity
                }
                else {
                    fillAlpha = 0.5f;
                }
            }

            // Media opacity follows @media_alpha, and SetControlImageSetComponentAlpha ignores it
            // for magnifiers.
            SetControlImageSetComponentAlpha(mediaAlphaAttributeValue);

            if (_zonepopThrobberComponent != null) {
                // A throbber with a colour transform shows at half alpha.
                if (xml.NodeHasValue("@color_transform")) {
                    _zonepopThrobberComponent.alpha = 0.5f;
                }
                else {
                    _zonepopThrobberComponent.alpha = 1f;
                }
            }

            shadowVisible = true;

            SetImageVisibility();
        }

        /// <summary>
        /// Hides fill, media and shadow but leaves the CanvasGroup alpha and raycasts alone, so a
        /// hidden control can still receive hover and clicks.
        /// </summary>
        private void HideController() {
            fillAlpha = 0f;
            SetControlImageSetComponentAlpha(0f);

            shadowVisible = false;

            SetImageVisibility();
        }

        private bool hovered {
            get { return _hovered; }
            set {
                _hovered = value;

                bool knockoutGlow = false;
                // Glow controls without @visibility switch between fully shown and hidden with
                // hover, and use a knockout glow. Glow controls that have a @visibility use a
                // non-knockout glow and keep their visibility rules.
                if (xml.GetBool("@show_glow") && xml.GetString("@visibility") == "") {
                    knockoutGlow = true;

                    if (_hovered) {
                        ShowController();
                        fillAlpha = 1f;
                        SetControlImageSetComponentAlpha(1f);
                        if (_zonepopThrobberComponent != null) {
                            _zonepopThrobberComponent.alpha = 1f;
                        }
                    }
                    else {
                        HideController();
                    }
                }

                if (_hovered) {
                    if (xml.GetBool("@show_glow")) {
                        AddGlowMaterial(knockoutGlow);
                    }
                    else {
                        RemoveGlowMaterial();
                    }
                }
                else {
                    RemoveGlowMaterial();
                }

                if (xml.GetString("@type") == "find_and_fix_target") {
                    if (_hovered) {
                        AddFindAndFixAura();
                    }
                    else {
                        RemoveFindAndFixAura();
                    }
                }

                if (_hovered) {
                    // The bubble is removed before a new one is added, because AddBubble does
                    // nothing while a bubble already exists.
                    if (_xml.GetString("caption/text").CleanUp() != "") {
                        RemoveCaptionBubble();
                        AddBubble(_xml.SelectSingleNode("caption"));
                    }
                }
                else {
                    RemoveCaptionBubble();
                }

                // Throbbers show their loading state exactly while hovered.
                loading = _hovered;

                SetImageVisibility();

                if (isInTable) {
                    // A table control gets its own Canvas sorted one above the highest order among
                    // its transforms, plus a GraphicRaycaster. Once added, the Canvas is kept
                    // after unhover and reused on later hovers.
                    if (!gameObject.TryGetComponent<Canvas>(out Canvas canvasComponent)) {    // but without this check, this code block will run on hover of a control in a table such as arms and sensors, on table items as well as activity steps.
                        canvasComponent = gameObject.AddComponent<Canvas>();
                        canvasComponent.overrideSorting = true;
                        canvasComponent.sortingOrder = gameObject.transform.GetMaxSortingOrder() + 1;
                        canvasComponent.vertexColorAlwaysGammaSpace = true; // fix material bugs in WebGL, but don't fix material bugs in other platforms, and don't fix hdr colors
                        gameObject.AddComponent<GraphicRaycaster>();    // needed for WebGL
                    }
                }
                else {
                    // Outside tables, a control on a zonepop page asks its parent ControlContainer
                    // to stay on top only while hovered.
                    if (isOnZonepopPage && gameObject.transform.parent.gameObject.TryGetComponent<ControlContainer>(out ControlContainer controlContainerComponent)) {
                        controlContainerComponent.alwaysOnTop = _hovered;
                    }
                }

                OnCullStateChanged(false); // may change hovered controls' parents to update their stacking order, which may then need to be rebuilt using the OnCullStateChanged callback
            }
        }

        private void AddGlowMaterial(bool knockout) {
            // The glow colour comes from @glow_color, then from the local theme's glow/color, then
            // (1,1,0). Its alpha is fixed at 0.65.
            Color color = xml.GetColor("@glow_color", localThemeXml.GetColor("glow/color", new Color(1f, 1f, 0f)));
            color.a = 0.65f;    // constant opacity
            Material material = MaterialExtensions.MakeGlow(color, 10f, knockout, true);

            bool hasLoadedMedia = false;

            if (_controlImageSetComponent != null) {
                _controlImageSetComponent.material = material;
                hasLoadedMedia = _controlImageSetComponent.hasLoadedImages;
            }

            // When the image set has loaded images, only the images get the glow material.
            // Otherwise every LineWorks canvas in the fill gets it and is fully rebuilt.
            if (_fill != null && !hasLoadedMedia) {    // controls might have a LW_Canvas fill and an image on top, and glow materials only seem to work on LW_Canvas, so apply the glow to just the fill. Clip-based controls won't have glow.
                foreach (LineWorks.LW_Canvas lineWorksCanvasComponent in _fill.GetComponentsInChildren<LineWorks.LW_Canvas>()) {
                    lineWorksCanvasComponent.material = material;
                    lineWorksCanvasComponent.ForceTotalRebuild();
                }
            }
        }

        /// <summary>
        /// Each call gives every LineWorks canvas a new instance of the default canvas material and
        /// rebuilds it.
        /// </summary>
        private void RemoveGlowMaterial() {
            if (_controlImageSetComponent != null) {
                _controlImageSetComponent.material = null;
            }

            if (_fill != null) {
                foreach (LineWorks.LW_Canvas lineWorksCanvasComponent in _fill.GetComponentsInChildren<LineWorks.LW_Canvas>()) {
                    lineWorksCanvasComponent.material = new Material(Canvas.GetDefaultCanvasMaterial());
                    lineWorksCanvasComponent.ForceTotalRebuild();
                }
            }
        }

        /// <summary>
        /// Throbbers hide the image set and show the throbber. Other controls push hovered and
        /// visited into the image set. The aura is updated in both cases.
        /// </summary>
        private void SetImageVisibility() {
            if (_zonepopThrobberComponent != null) {
                _controlImageSetComponent.visible = false;
                _zonepopThrobberComponent.visible = true;
            }
            else {
                _controlImageSetComponent.visible = true;
                _controlImageSetComponent.hovered = hovered;
                _controlImageSetComponent.visited = visited;
            }

            SetAuraStatus();
        }

        /// <summary>
        /// Nothing is set for magnifiers or before the image set exists.
        /// </summary>
        private void SetControlImageSetComponentAlpha(float value) {
            if (_controlImageSetComponent == null) {
                return;
            }

            if (_xml.GetString("@type") == "magnifier") {
                return;
            }

            _controlImageSetComponent.alpha = value;
        }

        private bool isInteractiveType => ControlUtilities.IsInteractiveType(_xml, false);

        private bool isMediaVideoControl => ControlUtilities.IsMediaVideoControl(_xml);

        /// <summary>
        /// The mask shape comes from the control's XML, with throbbers using the fixed throbber
        /// size. Start renders the shadow from it.
        /// </summary>
        public Texture2D GetMask(float scale = 1f) => ControlUtilities.GetMask(scale, _xml, isZonePopThrobber, ZONE_THROBBER_SIZE);

        public Vector2 maskPosition {
            get {
                int x = xml.GetInt("@x");
                int y = xml.GetInt("@y");
                int height = xml.GetInt("@height");
                y += height;
                return new Vector2(x, y);
            }
        }

        /// <summary>
        /// Only one bubble exists at a time. It uses the theme's caption_bubble template and the
        /// control's caption node.
        /// </summary>
        private void AddBubble(XmlNode captionBubbleXml) {
            if (captionBubbleXml == null || _captionBubble != null) {
                return;
            }

            _captionBubble = new GameObject();
            _captionBubble.transform.SetParent(gameObject.transform, false);

            CaptionBubble captionBubbleComponent = _captionBubble.AddComponent<CaptionBubble>();
            captionBubbleComponent.fullThemeXml = fullThemeXml;
            captionBubbleComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/caption_bubble");
            captionBubbleComponent.xml = captionBubbleXml;
        }

        /// <summary>
        /// DestroyImmediate removes the bubble in the same call, so a new bubble added right after
        /// does not overlap the old one.
        /// </summary>
        private void RemoveCaptionBubble() {
            DestroyImmediate(_captionBubble);
            _captionBubble = null;
        }

        /// <summary>
        /// These read the attributes on every call. hasBranchNumber is what separates branch
        /// controls from others throughout the class.
        /// </summary>
        public bool hasBranchNumber {
            get {
                return _xml.NodeHasValue("@branch");
            }
        }

        public int branchNumber {
            get {
                return _xml.GetInt("@branch");
            }
        }

        public int jumpTargetNumber {
            get {
                return _xml.GetInt("@jumpTarget");
            }
        }

        public int idNumber {
            get {
                return _xml.GetInt("@ID");
            }
        }

        /// <summary>
        /// World-space rectangle. GetInteractionInstructions compares its centre with half the
        /// screen width.
        /// </summary>
        public Rect rect {
            get {
                return _rectTransformComponent.GetWorldRect();
            }
        }

        public void SetZonepopTargetVisibility(bool visible) {
            // Only throbbers and targets on a zonepop page with a list take part. Showing restores
            // raycasts from the full flag combination, and hiding turns raycasts off whatever the
            // other flags say. Every other control is kept visible.
            if (isZonePopThrobber || isOnZonepopPageWithList) {    // only change visibility if this is a zonepop throbber or is a zonepop target control on a page that is in a zonepop with a list, and the list has been populated.
                _zonepopTargetVisible = visible;
                if (_zonepopTargetVisible) {
                    ShowController(); // to show zonepop throbber on
                    SetShadowStatus();
                    SetAuraStatus();
                    _canvasGroupComponent.blocksRaycasts = isInteractiveType && _interactable && _playBasedInteractable && _scriptBasedInteractable;
                    _canvasGroupComponent.interactable = isInteractiveType && _interactable && _playBasedInteractable && _scriptBasedInteractable;
                }
                else {
                    HideController();   // to show zonepop throbber off
                    SetShadowStatus();
                    SetAuraStatus();
                    _canvasGroupComponent.blocksRaycasts = false;
                    _canvasGroupComponent.interactable = false;
                }
            }
            else {
                _zonepopTargetVisible = true; // always visible if not a zonepop target control (unless on a control's script is set to hide it)
                SetShadowStatus();
                SetAuraStatus();
            }
        }

        /// <summary>
        /// Write-only. The shadow also needs _zonepopTargetVisible to be active, see
        /// SetShadowStatus.
        /// </summary>
        private bool shadowVisible {
            set {
                _shadowVisible = value;
                SetShadowStatus();
            }
        }

        private void SetShadowStatus() {
            if (_shadow != null) {
                _shadow.SetActive(_shadowVisible && _zonepopTargetVisible);
            }
        }

        /// <summary>
        /// Assigning the property to itself re-applies the combined flags to the CanvasGroup. The
        /// Playback methods and SetFrame do this after changing the play and script flags.
        /// </summary>
        public bool interactable {
            get { return _interactable; }
            set {
                _interactable = value;
                if (_interactable) {
                    _canvasGroupComponent.blocksRaycasts = isInteractiveType && _zonepopTargetVisible && _playBasedInteractable && _scriptBasedInteractable;
                    _canvasGroupComponent.interactable = isInteractiveType && _zonepopTargetVisible && _playBasedInteractable && _scriptBasedInteractable;
                }
                else {
                    _canvasGroupComponent.blocksRaycasts = false;
                    _canvasGroupComponent.interactable = false;
                }
            }
        }

        public bool isInTable {
            get { return _isInTable; }
            set { _isInTable = value; }
        }

        /// <summary>
        /// Static so other code can test a type string without an instance.
        /// </summary>
        public static bool IsTableItem(string type) {
            return type == TABLE_ITEM_TYPE || type == TABLE_ITEM_TYPE_JUMP || type == TABLE_ITEM_TYPE_JUMP_TO_STEP;
        }

        /// <summary>
        /// True for interactive types whose text is not blank after CleanUp and Trim.
        /// </summary>
        public bool requiresInteractionIcon => isInteractiveType && xml.GetString("text").CleanUp().Trim() != "";

        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText) {
            // Starts the aura only when peekAllowInstructions is true, even if no instruction is
            // produced below.
            if (_instructionLimiterComponent.peekAllowInstructions) {
                StartAura();
            }

            List<InteractionInstruction> interactionInstructionComponents = new List<InteractionInstruction>();

            string instructionText = _xml.GetString("text").CleanUp().Trim();
            bool hasInstructionText = instructionText != "";
            // The page's main instruction text stands in only for branch controls without text of
            // their own.
            if (instructionText == "" && hasBranchNumber && mainInstructionText != "") {
                instructionText = mainInstructionText.Trim();
            }

            // Returns an empty list when the control is script-hidden, has no text, or the limiter
            // disallows instructions.
            if (visible && instructionText != "" && _instructionLimiterComponent.allowInstructions) {
                int direction = 0;
                if (hasBranchNumber) {
                    // Branch controls in the right half of the screen default to direction 4, and
                    // others to 8. @instruction overrides either. Non-branch controls default to
                    // 0.
                    if (rect.center.x > Screen.width * 0.5f) {
                        direction = 4;
                    }
                    else {
                        direction = 8;
                    }
                }

                int computedDirection = xml.GetInt("@instruction", direction);

                Vector2 computedPointTo = new Vector2();
                computedPointTo = _rectTransformComponent.GetPositionCenter();

                // Throbbers point at their centre. Other controls shift the point by direction,
                // and polygons are then pulled in to an edge.
                if (!isZonePopThrobber) {
                    computedPointTo = InteractionInstruction.AdjustForDirection(computedPointTo, _rectTransformComponent, computedDirection, _xml.GetString("@shape") == "polygon");
                }

                if (_xml.GetString("@shape") == "polygon") {
                    computedPointTo = AdjustPolygonPointForInstruction(computedPointTo);
                }

                GameObject gameObjectItem = new GameObject();
                gameObjectItem.transform.SetParent(gameObject.transform, false);

                InteractionInstruction interactionInstructionComponent = gameObjectItem.AddComponent<InteractionInstruction>();
                interactionInstructionComponent.fullThemeXml = fullThemeXml;
                interactionInstructionComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
                interactionInstructionComponent.caption = instructionText;
                interactionInstructionComponent.pointTo = computedPointTo;
                interactionInstructionComponent.direction = computedDirection;
                // A control with its own text gets no flags. Otherwise a branch number above 0
                // adds BranchControl, and an unvisited control adds UnvisitedBranch, so a fresh
                // branch with borrowed text gets both.
                interactionInstructionComponent.flags = hasInstructionText ? 0 :
                        (branchNumber > 0 ? InteractionInstruction.Flags.BranchControl : 0) |
                        (!_visited ? InteractionInstruction.Flags.UnvisitedBranch : 0);

                interactionInstructionComponents.Add(interactionInstructionComponent);

                // Casts a segment from the bounding-box centre (width/2, −height/2 in local space,
                // since the pivot is top-left and y is negated) to the pointed-to position. It
                // tests it against every polygon edge, wrapping from the last point back to the
                // first, and keeps the intersection nearest the pointed-to position. With no
                // intersection the point is returned unchanged.
                Vector2 AdjustPolygonPointForInstruction(Vector3 pointTo) { // adjust the point for instruction line tracing to end at around the edge of the polygon instead of the top-left corner.
                    Vector2 from = new Vector2(0 + xml.GetFloat("@width") * 0.5f,
                                               0 - xml.GetFloat("@height") * 0.5f);

                    from = _rectTransformComponent.TransformPoint(from);

                    Vector2 to = pointTo;
                    float closestDistance = float.MaxValue;

                    Vector2 p1;
                    Vector2 p2;
                    int i = 1;
                    foreach (XmlNode _ in _xml.SelectNodes("points/point")) {
                        p1.x = 0f + _xml.GetFloat("points/point[" + i + "]/@x");
                        p1.y = 0f - _xml.GetFloat("points/point[" + i + "]/@y");
                        if (i < _xml.SelectNodes("points/point").Count) {
                            p2.x = 0f + _xml.GetFloat("points/point[" + (i + 1).ToString() + "]/@x");
                            p2.y = 0f - _xml.GetFloat("points/point[" + (i + 1).ToString() + "]/@y");
                        }
                        else {
                            p2.x = 0f + _xml.GetFloat("points/point[1]/@x");
                            p2.y = 0f - _xml.GetFloat("points/point[1]/@y");
                        }
                        i++;

                        p1 = _rectTransformComponent.TransformPoint(p1);
                        p2 = _rectTransformComponent.TransformPoint(p2);

                        if (MathUtilities.LineSegmentsIntersect(from.x, from.y, pointTo.x, pointTo.y, p1.x, p1.y, p2.x, p2.y)) {
                            Vector2 intersectionPoint = MathUtilities.LineSegmentIntersection(from.x, from.y, pointTo.x, pointTo.y, p1.x, p1.y, p2.x, p2.y);
                            float testDistance = MathUtilities.LineLength(intersectionPoint.x, intersectionPoint.y, pointTo.x, pointTo.y);
                            if (testDistance < closestDistance) {
                                closestDistance = testDistance;
                                to = intersectionPoint;
                            }
                        }
                    }

                    return to;
                }
            }

            return interactionInstructionComponents;
        }

        /// <summary>
        /// Write-only. It has effect only on throbbers and is driven by hovered.
        /// </summary>
        public bool loading {
            set {
                if (_zonepopThrobberComponent != null) {
                    _zonepopThrobberComponent.loading = value;    // pseudo-visible
                }
            }
        }

        /// <summary>
        /// Setting true stores completion through Location, so it survives a reload, and re-applies
        /// image and aura state. Setting false does not clear the stored completion.
        /// </summary>
        public bool visited {
            get { return _visited; }
            private set {
                _visited = value;

                if (_visited) {
                    Location.MarkAsCompleted(xml);
                }

                if (_zonepopThrobberComponent != null) {
                    _zonepopThrobberComponent.visited = _visited;
                }

                SetImageVisibility();
            }
        }

        /// <summary>
        /// Marks the throbber and the control visited without notifying trap subscribers. Hover and
        /// highlight paths use it, and MarkAsVisited adds the release.
        /// </summary>
        private void MarkAsVisitedNoTrapRelease() {
            if (_zonepopThrobberComponent != null) {
                _zonepopThrobberComponent.visited = true; // kind of an oversimplified assumption, but it works for the current implementation of zonepop targets
            }

            visited = true;
        }

        private float fillAlpha {
            set {
                _fillAlpha = value;
                SetFillCanvasGroupComponentAlpha();
            }
        }

        private bool fillVisible {
            set {
                _fillVisible = value;
                SetFillCanvasGroupComponentAlpha();
            }
        }

        private void SetFillCanvasGroupComponentAlpha() {
            if (_fillCanvasGroupComponent != null) {
                if (_fillVisible) {
                    if (hasMedia) {
                        if (_xml.GetBool("@show_outline") || _xml.NodeHasValue("@fill_alpha")) {
                            _fillCanvasGroupComponent.alpha = _fillAlpha;
                        }
                        else {
                            _fillCanvasGroupComponent.alpha = 0f;
                        }
                    }
                    else {
                        if (_xml.GetBool("@show_outline", true) || _xml.NodeHasValue("@fill_alpha")) {
                            _fillCanvasGroupComponent.alpha = _fillAlpha;
                        }
                        else {
                            _fillCanvasGroupComponent.alpha = 0f;
                        }
                    }
                }
                else {
                    _fillCanvasGroupComponent.alpha = 0f;
                }
            }
        }

        private void DrawIconOnFillFromType(GameObject context, string type = null, float alpha = 1f) {
            ControlUtilities.DrawIconOnFillFromType(context, _xml, alpha, type);
        }

        private void AddAura() {
            if (!PlatformSettings.screenshotMode && xml.GetBool("@show_aura")) {
                GameObject aura = new GameObject("Aura");
                aura.transform.SetParent(gameObject.transform, false);
                _auraComponent = aura.AddComponent<Aura>();
                _auraComponent.color = xml.GetString("@aura_color", AURA_DEFAULT_COLOR).ToColor();
                _auraComponent.fitUniform = isZonePopThrobber;
                _auraComponent.running = false;
            }
        }

        private void BringAuraToTop() {
            if (_auraComponent != null) {    // may still be null if screenshot mode option is set or not explicitly set to show aura
                _auraComponent.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// The aura is hidden while hovered and otherwise follows zonepop target visibility. Its
        /// colour switches to the visited colour once visited.
        /// </summary>
        private void SetAuraStatus() {
            if (_auraComponent != null) {    // may still be null if screenshot mode option is set or not explicitly set to show aura
                if (hovered) {
                    _auraComponent.visible = false;
                }
                else {
                    _auraComponent.visible = _zonepopTargetVisible;
                }

                if (visited) {
                    _auraComponent.color = AURA_VISITED_COLOR.ToColor();
                }
                else {
                    _auraComponent.color = xml.GetString("@aura_color", AURA_DEFAULT_COLOR).ToColor();
                }
            }
        }

        private void StartAura() {
            if (_auraComponent != null) {
                _auraComponent.running = true;
            }
        }

        private void StopAura() {
            if (_auraComponent != null) {
                _auraComponent.running = false;
            }
        }

        private void AddFindAndFixAura() {
            if (!PlatformSettings.screenshotMode && _auraComponentForFindAndFix == null) {
                GameObject aura = new GameObject("Aura for Find and Fix");
                aura.transform.SetParent(gameObject.transform, false);
                _auraComponentForFindAndFix = aura.AddComponent<Aura>();
                _auraComponentForFindAndFix.color = xml.GetString("@aura_color", AURA_DEFAULT_COLOR).ToColor();
                _auraComponentForFindAndFix.running = true;
            }
        }

        private void RemoveFindAndFixAura() {
            if (_auraComponentForFindAndFix != null) {
                Destroy(_auraComponentForFindAndFix.gameObject);
                _auraComponentForFindAndFix = null;
            }
        }

        /// <summary>
        /// Outlines use the magnifier's outline scale when there is a magnifier, and 1 otherwise.
        /// </summary>
        private float highlightOutlineScale => _controlMagnifierComponent == null ? 1f : _controlMagnifierComponent.highlightOutlineScale;

        public bool hasScript => _xml.SelectNodes("script/command").Count > 0 || _xml.GetString("@interactiveWhen") != "" || ControlUtilities.HasZoomInTriggerFrame(_xml) || ControlUtilities.HasZoomOutTriggerFrame(_xml);

        public void PlaybackStarted(long frame) {
            switch (xml.GetString("@interactiveWhen")) {
                case "playing":
                    _playBasedInteractable = true;
                    break;

                case "stopped":
                    _playBasedInteractable = false;
                    break;
            }

            SetEffectiveVisiblity();

            interactable = interactable;    // re-apply interactability to update interactability regarding play state
        }

        public void PlaybackStopped(long frame) {
            switch (xml.GetString("@interactiveWhen")) {
                case "playing":
                    _playBasedInteractable = false;
                    break;

                case "stopped":
                    _playBasedInteractable = true;
                    break;
            }

            SetEffectiveVisiblity();

            interactable = interactable;    // re-apply interactability to update interactability regarding play state
        }

        /// <summary>
        /// Applies the script for one frame in three stages: frame-exact magnifier zoom, commands
        /// stamped with exactly this frame, then at most one interpolation per variable.
        /// </summary>
        public void SetFrame(long frame) {
            // Walks backwards from the given command to the nearest earlier absolute value of the
            // variable or its Lerp form, skipping relative ones. With none found it returns the
            // default.
            float GetValueToLerpFrom(string variableName, int currentIndex, float defaultValue) {    // walks backwards to get environment
                float result = defaultValue;
                string variableLerpName = variableName + "Lerp";
                for (int i = currentIndex - 1; i >= 0; i--) {
                    XmlNode test = _xml.SelectNodes("script/command")[i];
                    if (test.GetString("variable") == variableName || test.GetString("variable") == variableLerpName) {
                        if (!IsRelativeLerp(test.GetString("value"))) {
                            result = test.GetFloat("value");
                            break;
                        }
                    }
                }
                return result;
            }

            if (_controlMagnifierComponent != null) {
                // Zoom triggers fire only on their exact frame and only when the zoom state would
                // change.
                if (ControlUtilities.HasZoomInTriggerFrame(_xml) && _xml.GetInt("@zoom_in_trigger_frame") == frame && !_controlMagnifierComponent.zoomedIn) {
                    _controlMagnifierComponent.ZoomIn();
                }
                if (ControlUtilities.HasZoomOutTriggerFrame(_xml) && _xml.GetInt("@zoom_out_trigger_frame") == frame && _controlMagnifierComponent.zoomedIn) {
                    _controlMagnifierComponent.ZoomOut();
                }
            }

            if (frame == 1) {
                // command is only written if different from initial state, so initial state always needs to be set (ignore relative versions here)
                alpha = 1f;
                visible = true;
                x = _xml.GetFloat("@x");
                y = _xml.GetFloat("@y");

                _scriptBasedInteractable = true;
                interactable = interactable;    // re-apply interactability to update interactability regarding script state
            }

            string current;
            // Commands run in document order, so two commands for one variable on the same frame
            // leave the later one's value. Relative values such as "+5" or "-0.5" are added to the
            // current value. For example, alpha 1 with "-0.5" becomes 0.5.
            foreach (XmlNode command in _xml.SelectNodes("script/command")) {
                if (command.GetInt("frame") == frame) {
                    current = command.GetString("variable");
                    switch (current) {
                        case "alpha":
                            if (IsRelativeLerp(command.GetString("value"))) {
                                alpha += command.GetFloat("value");
                            }
                            else {
                                alpha = command.GetFloat("value");
                            }
                            break;
                        case "visible":
                            visible = command.GetBool("value");
                            break;
                        case "x":
                            if (IsRelativeLerp(command.GetString("value"))) {
                                x += command.GetFloat("value");
                            }
                            else {
                                x = command.GetFloat("value");
                            }
                            break;
                        case "y":
                            if (IsRelativeLerp(command.GetString("value"))) {
                                y += command.GetFloat("value");
                            }
                            else {
                                y = command.GetFloat("value");
                            }
                            break;
                        case "instructions":
                            if (command.GetBool("value")) {
                                // Both cases look up the nearest Page above this control and do
                                // nothing when there is none.
                                Page pageComponent = gameObject.GetComponentInParent<Page>();
                                if (pageComponent != null) {
                                    pageComponent.ShowInteractionInstructions();
                                }
                            }
                            else {
                                Page pageComponent = gameObject.GetComponentInParent<Page>();
                                if (pageComponent != null) {
                                    pageComponent.HideInteractionInstructions();
                                }
                            }
                            break;
                        case "interactive":
                            _scriptBasedInteractable = command.GetBool("value");
                            interactable = interactable;    // re-apply interactability to update interactability regarding script state
                            break;
                    }
                }
            }

            // after initial states are set, apply lerps. Need to apply more than one if relative to be able to reach a previously defined value.
            bool xLerpApplied = false;
            bool yLerpApplied = false;
            bool alphaLerpApplied = false;
            foreach (XmlNode command in _xml.SelectNodes("script/command")) {
                if (command.GetUint("frame") >= frame) {
                    current = command.GetString("variable");
                    switch (current) {
                        // Example: an x command at frame 10 with value 100, followed by an xLerp
                        // at frame 20 with value 200. At frame 15, fromTime = 10, fromValue = 100,
                        // ratio = 0.5 and x = 150. At frame 20 the ratio is 1, so x = 200.
                        case "xLerp":
                            if (!xLerpApplied) {
                                xLerpApplied = true;
                                int commandIndex = command.NodeIndexOfType();
                                int xIndex = GetCommandXmlNodeIndexPrecedingCurrentNodeOrNullIfNotFound("x", commandIndex);
                                // With no earlier x or xLerp command, the lerp runs from frame 1
                                // and from @x.
                                uint fromTime = xIndex >= 0 ? _xml.SelectNodes("script/command")[xIndex].GetUint("frame") : 1;
                                float fromValue = xIndex >= 0 ? GetValueToLerpFrom("x", commandIndex, _xml.GetFloat("@x")) : _xml.GetFloat("@x");

                                // Nothing is interpolated until the current frame is past the
                                // start frame.
                                if (fromTime < frame) {
                                    uint toTime = command.GetUint("frame");
                                    float toValue = command.GetFloat("value");
                                    float ratio = Mathf.InverseLerp(fromTime, toTime, frame);
                                    x = Mathf.Lerp(fromValue, toValue, ratio);
                                }
                            }
                            break;
                        case "yLerp":
                            if (!yLerpApplied) {
                                yLerpApplied = true;
                                int commandIndex = command.NodeIndexOfType();
                                int yIndex = GetCommandXmlNodeIndexPrecedingCurrentNodeOrNullIfNotFound("y", commandIndex);
                                uint fromTime = yIndex >= 0 ? _xml.SelectNodes("script/command")[yIndex].GetUint("frame") : 1;
                                float fromValue = yIndex >= 0 ? GetValueToLerpFrom("y", commandIndex, _xml.GetFloat("@y")) : _xml.GetFloat("@y");

                                if (fromTime < frame) {
                                    uint toTime = command.GetUint("frame");
                                    float toValue = command.GetFloat("value");
                                    float ratio = Mathf.InverseLerp(fromTime, toTime, frame);
                                    y = Mathf.Lerp(fromValue, toValue, ratio);
                                }
                            }
                            break;
                        case "alphaLerp":
                            if (!alphaLerpApplied) {
                                alphaLerpApplied = true;
                                int commandIndex = command.NodeIndexOfType();
                                int alphaIndex = GetCommandXmlNodeIndexPrecedingCurrentNodeOrNullIfNotFound("alpha", commandIndex);
                                uint fromTime = alphaIndex >= 0 ? _xml.SelectNodes("script/command")[alphaIndex].GetUint("frame") : 1;
                                // Alpha lerps start from 1, the reset value, when no earlier alpha
                                // command is found.
                                float fromValue = alphaIndex >= 0 ? GetValueToLerpFrom("alpha", commandIndex, 1f) : 1f;

                                if (fromTime < frame) {
                                    uint toTime = command.GetUint("frame");
                                    float toValue = command.GetFloat("value");
                                    float ratio = Mathf.InverseLerp(fromTime, toTime, frame);
                                    alpha = Mathf.Lerp(fromValue, toValue, ratio);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the nearest earlier command for the variable or its Lerp form, or
        /// −1 if there is none. Relative commands match unless matchEvenWhenRelative is false.
        /// </summary>
        private int GetCommandXmlNodeIndexPrecedingCurrentNodeOrNullIfNotFound(string variableName, int currentIndex, bool matchEvenWhenRelative = true) {
            int result = -1;
            string variableLerpName = variableName + "Lerp";
            for (int i = currentIndex - 1; i >= 0; i--) {
                XmlNode test = _xml.SelectNodes("script/command")[i];
                if (test.GetString("variable") == variableName || test.GetString("variable") == variableLerpName) {
                    if (matchEvenWhenRelative || !IsRelativeLerp(test.GetString("value"))) {
                        result = i;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A value counts as relative when its first character is '+' or '-'.
        /// </summary>
        internal static bool IsRelativeLerp(string value) {
            return value.CharAt(0) == "+" || value.CharAt(0) == "-";
        }

        /// <summary>
        /// The alpha and visible setters re-apply the CanvasGroup alpha immediately.
        /// </summary>
        public float alpha {
            get { return _alpha; }
            set {
                _alpha = value;
                SetEffectiveVisiblity();
            }
        }

        public bool visible {
            get { return _visible; }
            set {
                _visible = value;
                SetEffectiveVisiblity();
            }
        }

        /// <summary>
        /// Private setters, so only SetFrame moves the control, by updating the anchored position.
        /// </summary>
        public float x {
            get { return _x; }
            private set {
                _x = value;
                SetPosition();
            }
        }

        public float y {
            get { return _y; }
            private set {
                _y = value;
                SetPosition();
            }
        }

        public bool scriptBasedInteractable => _scriptBasedInteractable;

        public bool scriptBasedInstructions => false;   // dummy value, all controls within a page show instructions only if .displayInstructions is set to true. This effectively allows controls to never show instructions.

        private void SetEffectiveVisiblity() {
            if (_visible && _xml.NodeHasValue("@alpha")) {
                _canvasGroupComponent.alpha = alphaAttributeValue;
                return;
            }
            else if (_visible && _playBasedVisible) {
                _canvasGroupComponent.alpha = _alpha;
            }
            else {
                _canvasGroupComponent.alpha = 0f;
            }
        }

        private void SetPosition() {
            _rectTransformComponent.anchoredPosition = new Vector2(_x, -_y);
        }
    }
}
