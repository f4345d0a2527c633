/*
 * Creates one child Control for each "zonePopItem" node and each "control" node in its XML, relays
 * their events through its own events, and keeps its own rect placed and scaled to follow another
 * RectTransform. Every dependency setter must be assigned before Start runs, because Start checks
 * them first. Start counts the child nodes, and each child's ready event lowers that count. At
 * zero the container sets frame 1 on its scripted children and then raises OnReadyToDisplay. A
 * TrappableTracker holds every child, and when it reports all traps released the container
 * releases its own trap.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.InteractionTrapping;

using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Controls {
    public class ControlContainer : MonoBehaviour , IBranchingHighlight , IBranchingControls , IBranchingZonepop , IThemed , IXmlDriven , IInstructable , ITrappable , IScriptable {
        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;
        private XmlNode _xml;
        /// <summary>
        /// Nullable so VerifyDependencies can tell an unset size from a real zero. Together with
        /// _originalHeight it is the reference size that OnChange divides the followed transform's
        /// size by.
        /// </summary>
        private float? _originalWidth = null;
        private float? _originalHeight = null;
        /// <summary>
        /// The RectTransform this container follows. Start attaches a RectTransformChangeDetector
        /// to its GameObject, and OnChange reads its rect, scale and anchoredPosition.
        /// </summary>
        private RectTransform _transformToMatch;
        private LoadedMedia _loadedMediaComponent;
        private RectTransformChangeDetector _detector;

        private RectTransform _rectTransformComponent;
        private TrappableTracker _trappableTrackerComponent;
        private Canvas _canvasComponent;
        private CanvasGroup _canvasGroupComponent;

        /// <summary>
        /// Number of children that have not yet reported ready. Start sets it to the total of both
        /// node kinds, and OnControlReadyToDisplay decrements it.
        /// </summary>
        private int _controlsToLoad;

        /// <summary>
        /// Each public event has a private backing delegate so the class can invoke it, null it
        /// after a one-shot dispatch, and clear it in OnDestroy.
        /// </summary>
        private event Action<ControlContainer> _onReadyToDisplay;
        public event Action<ControlContainer> OnReadyToDisplay {
            add { _onReadyToDisplay += value; }
            remove { _onReadyToDisplay -= value; }
        }

        private event Action<Control> _onClickBranch;
        public event Action<Control> OnClickBranch {
            add { _onClickBranch += value; }
            remove { _onClickBranch -= value; }
        }

        private event Action<Control> _onEnterBranch;
        public event Action<Control> OnEnterBranch {
            add { _onEnterBranch += value; }
            remove { _onEnterBranch -= value; }
        }

        private event Action<Control> _onExitBranch;
        public event Action<Control> OnExitBranch {
            add { _onExitBranch += value; }
            remove { _onExitBranch -= value; }
        }

        private event Action<Control> _onClickHotspot;
        public event Action<Control> OnClickHotspot {
            add { _onClickHotspot += value; }
            remove { _onClickHotspot -= value; }
        }

        private event Action<Control> _onClickPlay;
        public event Action<Control> OnClickPlay {
            add { _onClickPlay += value; }
            remove { _onClickPlay -= value; }
        }

        private event Action<Control> _onClickPause;
        public event Action<Control> OnClickPause {
            add { _onClickPause += value; }
            remove { _onClickPause -= value; }
        }

        private event Action<Control> _onClickStop;
        public event Action<Control> OnClickStop {
            add { _onClickStop += value; }
            remove { _onClickStop -= value; }
        }

        private event Action<Control> _onClickNext;
        public event Action<Control> OnClickNext {
            add { _onClickNext += value; }
            remove { _onClickNext -= value; }
        }

        private event Action<Control> _onClickPrevious;
        public event Action<Control> OnClickPrevious {
            add { _onClickPrevious += value; }
            remove { _onClickPrevious -= value; }
        }

        private event Action<Control> _onClickJump;
        public event Action<Control> OnClickJump {
            add { _onClickJump += value; }
            remove { _onClickJump -= value; }
        }

        private event Action<Control> _onClickJumpToStep;
        public event Action<Control> OnClickJumpToStep {
            add { _onClickJumpToStep += value; }
            remove { _onClickJumpToStep -= value; }
        }

        private event Action<ITrappable> _onTrapReleased;
        public event Action<ITrappable> OnTrapReleased {
            add { _onTrapReleased += value; }
            remove { _onTrapReleased -= value; }
        }

        /// <summary>
        /// Invokes the subscribers, then drops them all, so a second call does nothing unless
        /// someone has subscribed again.
        /// </summary>
        public void ReleaseTrap() {
            if (_onTrapReleased != null) {
                _onTrapReleased(this);
                _onTrapReleased = null;
            }
        }

        public XmlNode fullThemeXml {
            set { _fullThemeXml = value; }
        }

        public XmlNode localThemeXml {
            set { _localThemeXml = value; }
        }

        public XmlNode xml {
            get { return _xml; }
            set { _xml = value; }
        }

        public float originalWidth {
            set { _originalWidth = value; }
        }

        public float originalHeight {
            set { _originalHeight = value; }
        }

        public RectTransform transformToMatch {
            set { _transformToMatch = value; }
        }

        public LoadedMedia loadedMediaComponent {
            set { _loadedMediaComponent = value; }
        }

        /// <summary>
        /// Called first in Start, so all seven setters must have been assigned before this
        /// component's first Start.
        /// </summary>
        private void VerifyDependencies() {
            Contract.Requires(_fullThemeXml != null , "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null , "_localThemeXml is not null");
            Contract.Requires(_xml != null , "_xml is not null");
            Contract.Requires(_originalWidth != null , "_originalWidth is not null");
            Contract.Requires(_originalHeight != null , "_originalHeight is not null");
            Contract.Requires(_transformToMatch != null , "_transformToMatch is not null");
            Contract.Requires(_loadedMediaComponent != null , "_loadedMediaComponent is not null");
        }

        /// <summary>
        /// Adds a RectTransform whose anchors stretch over the parent, plus a Canvas and
        /// CanvasGroup that alwaysOnTop and enableControls later adjust. It also adds a
        /// GraphicRaycaster so UI pointer raycasts reach graphics under this canvas.
        /// </summary>
        private void Awake() {
            _trappableTrackerComponent = gameObject.AddComponent<TrappableTracker>();
            // Subscribed here, before Start adds any children, so the release of the last child
            // trap is never missed.
            _trappableTrackerComponent.OnAllTrapsReleased += OnAllTrapsReleased;

            _rectTransformComponent = gameObject.AddComponent<RectTransform>();
            _rectTransformComponent.anchorMin = new Vector2(0.0f , 0.0f);
            _rectTransformComponent.anchorMax = new Vector2(1.0f , 1.0f);
            _rectTransformComponent.pivot = new Vector2(0.5f , 0.5f);

            _canvasComponent = gameObject.AddComponent<Canvas>();
            _canvasComponent.vertexColorAlwaysGammaSpace = true;

            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();

            gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        }


        /// <summary>
        /// Children whose hasScript is true. Only these receive the playback, frame and branch-link
        /// calls. The list is built in Start, so hasScript and those calls depend on Start having
        /// run.
        /// </summary>
        private List<Control> _scriptedControls;
        private void Start() {
            void TrackScriptedControls(Control control) {
                if (control.hasScript) {
                    _scriptedControls.Add(control);
                }
            }

            VerifyDependencies();

            _scriptedControls = new List<Control>();

            // Empties the tracker before this container's children are added to it.
            _trappableTrackerComponent.Clear();
            // The local theme's "controls" node is handed to every child as that child's local
            // theme.
            var localControlsThemeXml = _localThemeXml.SelectSingleNode("controls");

            // Counted before any child is created so the full total is known up front. For
            // example, two zonePopItem nodes and three control nodes give 5, and the fifth ready
            // report triggers the dispatch.
            _controlsToLoad = _xml.SelectNodes("zonePopItem").Count + _xml.SelectNodes("control").Count;

            foreach ( XmlNode controlXml in _xml.SelectNodes("zonePopItem") ) {
                var xmlType = controlXml.GetString("@shape");
                // A zonePopItem with an empty shape has visibility="always" written into its XML
                // node. This changes the XML document that the child then reads.
                if ( xmlType == "" ) {
                    controlXml.SetAttribute("visibility" , "always");
                }
                // Each child gets its own GameObject. It is parented with worldPositionStays
                // false, so its layout is relative to this container.
                var go = new GameObject();
                go.transform.SetParent(gameObject.transform , false);
                var control = go.AddComponent<Control>();
                control.fullThemeXml = _fullThemeXml;
                control.localThemeXml = localControlsThemeXml;
                control.xml = controlXml;
                control.loadedMediaComponent = _loadedMediaComponent;
                control.OnReadyToDisplay += OnControlReadyToDisplay;
                // zonePopItem children relay only ready, click, enter and exit. The hotspot, media
                // and navigation events are wired only for "control" nodes below.
                control.OnClickBranch += OnControlClick;
                control.OnEnterBranch += OnControlEnter;
                control.OnExitBranch += OnControlExit;

                // Both kinds of child are added to the trap tracker, so every child's trap must be
                // released before OnAllTrapsReleased fires.
                _trappableTrackerComponent.Add(control);
                TrackScriptedControls(control);
            }
            foreach ( XmlNode controlXml in _xml.SelectNodes("control") ) {
                var go = new GameObject();
                go.transform.SetParent(gameObject.transform , false);
                var control = go.AddComponent<Control>();
                control.fullThemeXml = _fullThemeXml;
                control.localThemeXml = localControlsThemeXml;
                control.xml = controlXml;
                control.loadedMediaComponent = _loadedMediaComponent;
                control.OnReadyToDisplay += OnControlReadyToDisplay;
                control.OnClickBranch += OnControlClick;
                control.OnEnterBranch += OnControlEnter;
                control.OnExitBranch += OnControlExit;
                control.OnClickHotspot += OnControlClickHotspot;
                control.OnClickPlay += OnControlClickPlay;
                control.OnClickPause += OnControlClickPause;
                control.OnClickStop += OnControlClickStop;
                control.OnClickNext += OnControlClickNext;
                control.OnClickPrevious += OnControlClickPrevious;
                control.OnClickJump += OnControlClickJump;
                control.OnClickJumpToStep += OnControlClickJumpToStep;

                _trappableTrackerComponent.Add(control);
                TrackScriptedControls(control);
            }

            // The detector lives on the followed object, not on this one, which is why OnDestroy
            // removes and destroys it explicitly.
            _detector = _transformToMatch.gameObject.AddComponent<RectTransformChangeDetector>();
            _detector.OnChange += OnChange;

            // Begin is called only after every child has been added to the tracker.
            _trappableTrackerComponent.Begin();

            // This covers XML with no child nodes. The count is already 0, so the container
            // reports ready at once.
            CheckDispatchReadyToDisplay();
        }

        /// <summary>
        /// Unhooks and destroys the detector on the other object, then drops every subscriber
        /// except those of OnTrapReleased.
        /// </summary>
        private void OnDestroy() {
            if ( _detector != null ) {
                _detector.OnChange -= OnChange;
                Destroy(_detector);
            }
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


        #region IScriptable
        /// <summary>
        /// True when at least one child created in Start has a script.
        /// </summary>
        public bool hasScript => _scriptedControls.Count > 0;

        /// <summary>
        /// Forwards the frame to the scripted children in creation order, zonePopItems first and
        /// then controls. The same holds for the three methods below.
        /// </summary>
        public void PlaybackStarted(long frame) {
            foreach (var control in _scriptedControls) {
                control.PlaybackStarted(frame);
            }
        }

        public void PlaybackStopped(long frame) {
            foreach (var control in _scriptedControls) {
                control.PlaybackStopped(frame);
            }
        }

        public void SetFrame(long frame) {
            foreach (var control in _scriptedControls) {
                control.SetFrame(frame);
            }
        }

        public void BranchLinkClicked(int branchNumber) {
            foreach (var control in _scriptedControls) {
                control.BranchLinkClicked(branchNumber);
            }
        }
        #endregion

        /// <summary>
        /// Places this container at the followed rect's top-left and scales it relative to the
        /// original size. Example: original size 100x50 and a followed rect of 200x100 at scale 1
        /// and anchoredPosition (300,200) give scale (2,2) and position (200,250). An original size
        /// of 0 is treated as 1, so the scale then equals the raw size. The position is always
        /// updated, but the scale changes only when both factors are positive.
        /// </summary>
        private void OnChange() {
            var cachedWidth = (float) _originalWidth;
            var cachedHeight = (float) _originalHeight;

            var width = _transformToMatch.rect.width * _transformToMatch.localScale.x;
            var height = _transformToMatch.rect.height * _transformToMatch.localScale.y;

            if ( cachedWidth == 0.0f ) {
                cachedWidth = 1.0f;
            }
            if ( cachedHeight == 0.0f ) {
                cachedHeight = 1.0f;
            }

            var scaleX = width / cachedWidth;
            var scaleY = height / cachedHeight;

            _rectTransformComponent.anchoredPosition = new Vector2(
                _transformToMatch.anchoredPosition.x - width * 0.5f,
                _transformToMatch.anchoredPosition.y + height * 0.5f
            );
            if ( scaleX > 0.0f && scaleY > 0.0f ) {
                _rectTransformComponent.localScale = new Vector3(scaleX , scaleY , 1.0f);
            }
        }

        /// <summary>
        /// Each child reports once when ready. The last report brings the count to zero.
        /// </summary>
        private void OnControlReadyToDisplay(Control target) {
            _controlsToLoad--;
            CheckDispatchReadyToDisplay();
        }

        /// <summary>
        /// SetFrame(1) runs before the dispatch, so scripted children are in their frame-1 state
        /// when listeners hear the container is ready.
        /// </summary>
        private void CheckDispatchReadyToDisplay() {
            if ( _controlsToLoad == 0 ) {
                SetFrame(1);
                DispatchReadyToDisplay();
            }
        }

        /// <summary>
        /// Subscribers are cleared after firing, so each subscription hears about readiness at most
        /// once.
        /// </summary>
        private void DispatchReadyToDisplay() {
            if ( _onReadyToDisplay != null ) {
                _onReadyToDisplay(this);
                _onReadyToDisplay = null;
            }
        }

        /// <summary>
        /// Both zonePopItem and control children route clicks here, and the handler forwards the
        /// clicked Control unchanged.
        /// </summary>
        private void OnControlClick(Control target) {
            if ( _onClickBranch != null ) {
                _onClickBranch(target);
            }
        }
        private void OnControlEnter(Control target) {
            if ( _onEnterBranch != null ) {
                _onEnterBranch(target);
            }
        }
        private void OnControlExit(Control target) {
            if ( _onExitBranch != null ) {
                _onExitBranch(target);
            }
        }
        private void OnControlClickHotspot(Control target) {
            if ( _onClickHotspot != null ) {
                _onClickHotspot(target);
            }
        }
        private void OnControlClickPlay(Control target) {
            if ( _onClickPlay != null ) {
                _onClickPlay(target);
            }
        }
        private void OnControlClickPause(Control target) {
            if ( _onClickPause != null ) {
                _onClickPause(target);
            }
        }
        private void OnControlClickStop(Control target) {
            if ( _onClickStop != null ) {
                _onClickStop(target);
            }
        }
        private void OnControlClickNext(Control target) {
            if ( _onClickNext != null ) {
                _onClickNext(target);
            }
        }
        private void OnControlClickPrevious(Control target) {
            if ( _onClickPrevious != null ) {
                _onClickPrevious(target);
            }
        }
        private void OnControlClickJump(Control target) {
            if ( _onClickJump != null ) {
                _onClickJump(target);
            }
        }
        private void OnControlClickJumpToStep(Control target) {
            if ( _onClickJumpToStep != null ) {
                _onClickJumpToStep(target);
            }
        }

        /// <summary>
        /// When the tracker reports that every child trap has been released, the container releases
        /// its own trap to its subscribers.
        /// </summary>
        private void OnAllTrapsReleased(TrappableTracker target) {
            ReleaseTrap();
        }

        /// <summary>
        /// Walks direct children only and calls into the Control that Start put on each child.
        /// </summary>
        public void HighlightBranch(int branchNumber , bool respondingToControl) {
            foreach ( Transform child in transform ) {
                child.gameObject.GetComponent<Control>().HighlightBranch(branchNumber , respondingToControl);
            }
        }
        public void UnhighlightAllBranches() {
            foreach ( Transform child in transform ) {
                child.gameObject.GetComponent<Control>().UnhighlightAllBranches();
            }
        }

        /// <summary>
        /// True as soon as any direct child's branchNumber matches.
        /// </summary>
        public bool HasControlForBranch(int branchNumber) {
            foreach ( Transform child in transform ) {
                var control = child.gameObject.GetComponent<Control>();
                if ( control.branchNumber == branchNumber ) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Calls OnChange first so this container's position and scale match the followed transform
        /// before the child's rect is read. It returns the first match in child order, or an empty
        /// Rect if none matches.
        /// </summary>
        public Rect ControlRectBranch(int branchNumber) {
            OnChange();
            foreach ( Transform child in transform ) {
                var control = child.gameObject.GetComponent<Control>();
                if ( control.branchNumber == branchNumber ) {
                    return control.rect;
                }
            }
            return new Rect();
        }
        /// <summary>
        /// Collects every direct child whose branch number matches, in child order. Returns an
        /// empty list when none match.
        /// </summary>
        public List<Control> ControlsForBranch(int branchNumber) {
            var results = new List<Control>();
            foreach ( Transform child in transform ) {
                var control = child.gameObject.GetComponent<Control>();
                if ( control.branchNumber == branchNumber ) {
                    results.Add(control);
                }
            }
            return results;
        }

        /// <summary>
        /// Shows the throbber on every child with this branch number, not just the first.
        /// </summary>
        public void ShowZonePopThrobber(int branchNumber) {
            foreach ( Transform child in transform ) {
                var control = child.gameObject.GetComponent<Control>();
                if ( control.branchNumber == branchNumber ) {
                    control.SetZonepopTargetVisibility(true);
                }
            }
        }
        /// <summary>
        /// Only children that have a branch number are touched.
        /// </summary>
        public void HideAllZonepopThrobbers() {
            foreach ( Transform child in transform ) {
                var control = child.gameObject.GetComponent<Control>();
                if ( control.hasBranchNumber ) {
                    control.SetZonepopTargetVisibility(false);
                }
            }
        }
        /// <summary>
        /// maxWidth holds the highest visited branch number, or 0 if none is visited. Unless random
        /// navigation is allowed, only visited branches and the branch right after the highest one
        /// are shown. Example: with 1 and 2 visited, branch 3 is shown and 4 is hidden. With
        /// nothing visited, only branch 1 is shown.
        /// </summary>
        public void ShowAllZonepopThrobbers(bool allowRandomNavigation) {
            int maxWidth = 0;
            foreach ( Transform child in transform ) {
                var control = child.gameObject.GetComponent<Control>();
                if ( control.hasBranchNumber && control.visited ) {
                    maxWidth = Mathf.Max(maxWidth , control.branchNumber);
                }
            }

            foreach ( Transform child in transform ) {
                var control = child.gameObject.GetComponent<Control>();
                if ( control.hasBranchNumber ) {
                    control.SetZonepopTargetVisibility(allowRandomNavigation || control.visited || (control.branchNumber == maxWidth + 1));
                }
            }
        }

        public void SetControlsForVideoPlayStarted() {
            foreach ( Transform child in transform ) {
                var control = child.gameObject.GetComponent<Control>();
                control.SetControlForVideoPlayStarted();
            }
        }

        public void SetControlsForVideoPlayStopped() {
            foreach ( Transform child in transform ) {
                var control = child.gameObject.GetComponent<Control>();
                control.SetControlForVideoPlayStopped();
            }
        }

        /// <summary>
        /// Setting true sorts this canvas one above the highest order reported by
        /// GetMaxSortingOrder and makes the CanvasGroup ignore parent groups. Setting false turns
        /// both off but leaves sortingOrder at its last value. The getter reports only
        /// overrideSorting.
        /// </summary>
        public bool alwaysOnTop {
            get { return _canvasComponent.overrideSorting; }
            set {
                if ( value ) {
                    _canvasComponent.overrideSorting = true;
                    _canvasComponent.sortingOrder = gameObject.transform.GetMaxSortingOrder() + 1;
                    _canvasGroupComponent.ignoreParentGroups = true;
                }
                else {
                    _canvasComponent.overrideSorting = false;
                    _canvasGroupComponent.ignoreParentGroups = false;
                }
            }
        }

        /// <summary>
        /// Setting it switches raycast blocking and interactability together. The getter reads only
        /// interactable.
        /// </summary>
        public bool enableControls {
            get { return _canvasGroupComponent.interactable; }
            set {
                _canvasGroupComponent.blocksRaycasts = value;
                _canvasGroupComponent.interactable = value;
            }
        }

        /// <summary>
        /// Unlike the other queries, this includes inactive Controls and Controls nested deeper
        /// than direct children.
        /// </summary>
        public List<Control> GetControls() {
            var result = new List<Control>();
            foreach ( var control in gameObject.GetComponentsInChildren<Control>(true) ) {
                result.Add(control);
            }
            return result;
        }

        /// <summary>
        /// True if any direct child's Control needs an interaction icon.
        /// </summary>
        public bool requiresInteractionIcon {
            get {
                foreach ( Transform child in transform ) {
                    var control = child.gameObject.GetComponent<Control>();
                    if ( control.requiresInteractionIcon ) {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Gathers instructions from each direct child that implements IInstructable, in child
        /// order, and skips children that do not.
        /// </summary>
        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText) {
            var result = new List<InteractionInstruction>();
            foreach ( Transform child in transform ) {
                var instructable = child.gameObject.GetComponent<IInstructable>();
                if ( instructable != null ) {
                    result.AddRange(instructable.GetInteractionInstructions(mainInstructionText));
                }
            }
            return result;
        }

        /// <summary>
        /// Explicit IXmlDriven implementation that exposes this component's GameObject.
        /// </summary>
        GameObject IXmlDriven.gameObject => gameObject;
    }
}
