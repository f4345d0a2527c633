/*
 * Wraps a caller-supplied content object in a vertically scrolling view that is built at runtime,
 * and reports its size to Unity's layout system. Initialize must be called first: it records the
 * content, adds a second LayoutElement that outranks the content's own, and creates the empty
 * "Scroll View" child. Start then builds the ScrollRect, masked viewport, content holder and
 * scrollbar under that child and reparents the content into it. On each layout pass and each
 * frame, Update adjusts the second element's widths and the content pivot depending on whether the
 * scrollbar is showing. The scaleToFit, sizeToScaleTo and alignment setters switch the content
 * holder between scrolling at its own height and being fitted by a ContentSizeFitterMax, which
 * also turns the scrollbar off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform {
    /// <summary>
    /// Acts both as a layout element (the sizes it reports to a parent layout) and as a layout
    /// controller (SetLayoutHorizontal/Vertical), so Unity's layout rebuilds drive Update in
    /// addition to the per-frame call.
    /// </summary>
    public class ScrollPanel : MonoBehaviour, ILayoutElement, ILayoutGroup, IControllableGroup {
        /// <summary>
        /// Width reserved for the scrollbar. Together with the spacing below, 40 units are added to
        /// the reported preferred width and removed from the container's widths while the scrollbar
        /// is active.
        /// </summary>
        public const float VERTICAL_SCROLL_BAR_WIDTH = 30f;
        public const float VERTICAL_SCROLL_BAR_SPACING = 10f;
        
        /// <summary>
        /// Cached values returned by the ILayoutElement properties. A value of -1 means no value,
        /// which Unity's layout system ignores. _minWidth is never reassigned, so minWidth always
        /// reports -1.
        /// </summary>
        private float _minHeight = -1f;
        private float _minWidth = -1f;
        private float _preferredHeight = -1f;
        private float _preferredWidth = -1f;
        private float _flexibleHeight = -1f;
        private float _flexibleWidth = -1f;
        private int _layoutPriority = 1;         //higher number means our priority is more important
        
        private RectTransform _scrollViewViewportContentRectTransformComponent;   //rect transform attached to the Content game object (container.  In addition to this, in our specific layout, the the container and each panel is has thier own rect transforms, as well.)
        private ScrollPanelVerticalAlign _valign = ScrollPanelVerticalAlign.middle;             //alignemnt of the contents
        private GameObject _scrollView;             //gameobject that holds the ScrollView structure
        private RectTransform _scrollViewRectTransformComponent; //Our RectTransform component.
        private ScrollRect _scrollViewScrollRectComponent; //Our Scroll Rect that manages the holder/viewport/scroll structure.
        private GameObject _viewport;               //Viewport clipping gameobject that displays a portion of our content and sits as a child of the scroll container
        private RectTransform _viewportRectTransformComponent; //viewport rect transform component to use
        private GameObject _content;                //content game object that's resposible for holding our panels and the padding above and below it, and sits as a child of the viewport.
        private RectTransform _contentRectTransformComponent; //the content of the scrollbar viewport
        private GameObject _scrollbarVertical;      //controlling scrollbar.  Piece of our content that moves.  Separate from the main part of the panel.
        private Scrollbar _scrollbarVerticalScrollbarComponent; //the vertical scollbar to manage showing and hiding it.
        private GameObject _container;              //The container is the 'panel' that's displayed within the scrollview.  The scrollview is our container that sits above our panel.
        private LayoutElement _containerLayoutElementComponent; //The container's LayoutElemnt Component
        /// <summary>
        /// Added by Initialize with a priority one above the original element, so the layout system
        /// reads its widths instead. Update rewrites those widths from the original each time.
        /// </summary>
        private LayoutElement _containerLayoutElementComponent2; //The container's LayoutElemnt Component
        private bool _enableVerticalScrollbar = true; //whenter we should enable the scrollbar or not.
        private bool _scaleToFit = false; //if our container is bigger than the vailable space, will shrink til it fits.
        /// <summary>
        /// Handed to the ContentSizeFitterMax as its preferred width and height; the default of -1
        /// on each axis is passed on unchanged.
        /// </summary>
        private Vector2 _sizeToScaleTo = new Vector2(-1f, -1f);
        private bool _useChildAlignment = false;        //If we should align both the container and it's children.  Only applies when scaleToFit is ture.
        private TextAnchor _childAlignment = TextAnchor.UpperLeft; //the alignment of the panel.  Only apples when scaleToFit is true.
        private ContentSizeFitterMax _contentContentSizeFitterMax; //if our content size needs to fit its size.  only applies when scaleToFit is true.
        /// <summary>
        /// Raised by OnScrollViewScroll whenever the ScrollRect's position changes.
        /// </summary>
        private event Action<ScrollPanel> _onScroll;
        
        //necessary to listen to our scroll events
        public event Action<ScrollPanel> OnScroll {
            add { _onScroll += value; }
            remove { _onScroll -= value; }
        }
        
        /**
         * Initializes our scroll panel with the given content.
         */
        public ScrollPanel Initialize( GameObject content ) {
            // Must run before Start, which uses both _container and _scrollView; without this call
            // Start would dereference null fields.
            this._container = content;
            
            _container.GetComponent< RectTransform >();
            
            // The content is expected to already carry a LayoutElement. Its widths are the source
            // values copied here and in Update.
            this._containerLayoutElementComponent = _container.GetComponent< LayoutElement >();
            this._containerLayoutElementComponent2 = _container.AddComponent< LayoutElement >();
            
            // Copies the original widths so the new element starts out identical. With the higher
            // priority set next (for example 1 becomes 2), Unity's layout uses the copy, and the
            // original stays the reference that Update subtracts from.
            _containerLayoutElementComponent2.minWidth = _containerLayoutElementComponent.minWidth;
            _containerLayoutElementComponent2.preferredWidth = _containerLayoutElementComponent.preferredWidth;
            _containerLayoutElementComponent2.flexibleWidth = _containerLayoutElementComponent.flexibleWidth;
            _containerLayoutElementComponent2.layoutPriority = _containerLayoutElementComponent.layoutPriority + 1; //make our panel layout above its conatiner
            
            //create our scroll view gameobject and set it's parent to be us.
            _scrollView = new GameObject("Scroll View");
            // Passing false keeps the child's local values, so it is placed relative to this
            // panel.
            _scrollView.transform.SetParent( this.gameObject.transform, false );

            // Returns this so creation and initialization can be chained.
            return this;
        }

        /// <summary>
        /// Both layout controller calls run the same Update, so the container widths and content
        /// pivot are refreshed before the children are laid out.
        /// </summary>
        public void SetLayoutHorizontal() {
            this.Update();
        }

        public void SetLayoutVertical() {
            this.Update();
        }

        /// <summary>
        /// The content holder exists only after Start, so until then the cached -1 values are
        /// reported. Example: a content preferred width of 300 with the scrollbar showing gives 300
        /// + 30 + 10 = 340.
        /// </summary>
        public void CalculateLayoutInputHorizontal() {
            if (_contentRectTransformComponent != null) {
                _preferredWidth = LayoutUtility.GetPreferredWidth(_contentRectTransformComponent);
                
                if (_scrollbarVertical != null && _scrollbarVertical.activeSelf) {
                    _preferredWidth += VERTICAL_SCROLL_BAR_WIDTH + VERTICAL_SCROLL_BAR_SPACING;
                }
                
                _flexibleWidth = -1f;
            }
        }

        /// <summary>
        /// Uses the content holder's current rect height, not a preferred value. Example: a height
        /// of 500 gives a minimum of 50 and a preferred height of 500, so a parent may shrink the
        /// panel to a tenth and scroll the rest.
        /// </summary>
        public void CalculateLayoutInputVertical() {
            if (_contentRectTransformComponent != null) {
                _minHeight = _contentRectTransformComponent.rect.height * 0.1f;
                _preferredHeight = _contentRectTransformComponent.rect.height;
                this._flexibleHeight = -1f;
            }
        }

        public float flexibleHeight {
            get {
                return this._flexibleHeight;
            }
        }

        public float flexibleWidth {
            get {
                return this._flexibleWidth;
            }
        }

        public float minHeight {
            get {
                return this._minHeight;
            }
        }

        public float minWidth {
            get {
                return this._minWidth;
            }
        }

        public float preferredHeight {
            get {
                return this._preferredHeight;
            }
        }

        public float preferredWidth {
            get {
                return this._preferredWidth;
            }
        }

        /// <summary>
        /// The setter lets a caller change how this element ranks against other layout elements on
        /// the same object.
        /// </summary>
        public int layoutPriority {
            get {
                return this._layoutPriority;
            }
            set {
                this._layoutPriority = value;
            }
        }

        /// <summary>
        /// Runs once before the first frame, after Initialize has created _scrollView. Builds this
        /// → Scroll View → (Viewport → Content → container, Scrollbar Vertical). The calls at the
        /// end need every piece in place, so their order matters.
        /// </summary>
        private void Start() {
            //rect transform
            //instantiate our scroll view and a rect transform
            _scrollViewRectTransformComponent = _scrollView.AddComponent<RectTransform>();

            // Anchors at 0..1 with zero offsets stretch the scroll view to fill this panel
            // exactly.
            _scrollViewRectTransformComponent.anchorMin = new Vector2( 0f, 0f );
            _scrollViewRectTransformComponent.anchorMax = new Vector2( 1f, 1f );

            _scrollViewRectTransformComponent.pivot = new Vector2( 0.5f, 0.5f );
            _scrollViewRectTransformComponent.offsetMin = new Vector2( 0f, 0f );
            _scrollViewRectTransformComponent.offsetMax = new Vector2( 0f, 0f );

            //canvas
            Canvas scrollPanelCanvas = base.gameObject.AddComponent<Canvas>();
            scrollPanelCanvas.vertexColorAlwaysGammaSpace = true;
            
            // Together with the Canvas just added, the raycaster lets pointer events reach
            // graphics under this object, and RectMask2D clips them to the panel's rect.
            base.gameObject.AddComponent<GraphicRaycaster>();
            base.gameObject.AddComponent<RectMask2D>();

            // Scrolling is vertical only and clamped to the content edges with no elastic
            // overshoot. AutoHideAndExpandViewport lets the ScrollRect hide the bar and widen the
            // viewport when the content fits. Sensitivity 60 sets how far one wheel step moves.
            _scrollViewScrollRectComponent = _scrollView.AddComponent<ScrollRect>();
            _scrollViewScrollRectComponent.horizontal = false;
            _scrollViewScrollRectComponent.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
            _scrollViewScrollRectComponent.vertical = true;
            _scrollViewScrollRectComponent.verticalScrollbarSpacing = VERTICAL_SCROLL_BAR_SPACING;
            _scrollViewScrollRectComponent.scrollSensitivity = 60f;
            _scrollViewScrollRectComponent.movementType = ScrollRect.MovementType.Clamped;
            _scrollViewScrollRectComponent.elasticity = 0f;
            // Every change of the normalized scroll position goes to OnScrollViewScroll, which
            // raises OnScroll.
            _scrollViewScrollRectComponent.onValueChanged.AddListener( new UnityEngine.Events.UnityAction< Vector2 >( this.OnScrollViewScroll ) );

            _scrollView.AddComponent<PassthroughDragEvents>();

            //viewport
            _viewport = new GameObject("Viewport");
            _viewport.transform.SetParent( _scrollView.transform, false );
            _viewportRectTransformComponent = _viewport.AddComponent<RectTransform>();
            _viewportRectTransformComponent.anchorMin = new Vector2( 0f, 0f );
            _viewportRectTransformComponent.anchorMax = new Vector2( 1f, 1f );
            // Pivot at the top-left corner while stretched to fill the scroll view.
            _viewportRectTransformComponent.pivot = new Vector2( 0f, 1f );
            _viewportRectTransformComponent.offsetMin = new Vector2( 0f, 0f );
            _viewportRectTransformComponent.offsetMax = new Vector2( 0f, 0f );
            // The Mask needs a Graphic to define its clipping area. The RawImage serves that role,
            // is hidden by showMaskGraphic false, and does not catch pointer events.
            _viewport.AddComponent<RawImage>().raycastTarget = false;
            _viewport.AddComponent<UnityEngine.UI.Mask>().showMaskGraphic = false;

            //content
            _content = new GameObject("Content");
            _content.transform.SetParent( _viewport.transform, false );
            _contentRectTransformComponent = _content.AddComponent< RectTransform >();

            // Anchored to the viewport's top edge and stretched across its width. The height comes
            // from the ContentSizeFitter below, and the horizontal layout group sizes the
            // container inside it.
            _contentRectTransformComponent.anchorMin = new Vector2( 0f, 1f );
            _contentRectTransformComponent.anchorMax = new Vector2( 1f, 1f );

            // This starting pivot is vertically centered; Update replaces it according to the
            // scrollbar state and _valign.
            _contentRectTransformComponent.pivot = new Vector2( 0f, 0.5f );
            _contentRectTransformComponent.offsetMax = new Vector2( 0f, 0f );

            _contentRectTransformComponent.sizeDelta = new Vector2( 0f, 0f );
            _content.AddComponent<HorizontalLayoutGroup>();
            ContentSizeFitter contentContentSizeFitter = _content.AddComponent<ContentSizeFitter>();

            contentContentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // The caller's content moves under the content holder only at this point; before Start
            // it stays where it was.
            _container.transform.SetParent( _content.transform, false );

            // Created as a sibling of the viewport. It is wired into the ScrollRect later by
            // SetVerticalScrollbarState, not here.
            SetupVerticalScrollBar();

            _scrollViewScrollRectComponent.content = _content.GetComponent< RectTransform >();
            _scrollViewScrollRectComponent.viewport = _viewport.GetComponent< RectTransform >();

            // setup our scroll bar state
            SetVerticalScrollbarState();
            // Applies the flags set before Start. The scrollbar state comes first, then
            // scale-to-fit, which needs _content and may hide the scrollbar again.
            SetScrollPanelProperties();
        }

        /// <summary>
        /// Does nothing before Start, because _scrollbarVertical is still null then.
        /// </summary>
        private void Update() {
            if ( this._scrollbarVertical != null ) {
                if ( this._scrollbarVertical.activeSelf ) {
                    _scrollViewScrollRectComponent.movementType = ScrollRect.MovementType.Clamped;

                    // Example: an original preferred width of 400 becomes 360. An unset original
                    // of -1 becomes -41, which is still negative, so the layout system keeps
                    // treating it as unset.
                    this._containerLayoutElementComponent2.minWidth = this._containerLayoutElementComponent.minWidth - VERTICAL_SCROLL_BAR_WIDTH - VERTICAL_SCROLL_BAR_SPACING;
                    this._containerLayoutElementComponent2.preferredWidth = this._containerLayoutElementComponent.preferredWidth - VERTICAL_SCROLL_BAR_WIDTH - VERTICAL_SCROLL_BAR_SPACING;
                    this._containerLayoutElementComponent2.flexibleWidth = this._containerLayoutElementComponent.flexibleWidth;

                    // With pivot and anchor both at the top, the content's top edge stays pinned
                    // to the viewport's top as its height changes.
                    _contentRectTransformComponent.pivot = new Vector2( 0f, 1f );
                } else {
                    _scrollViewScrollRectComponent.movementType = ScrollRect.MovementType.Clamped;

                    this._containerLayoutElementComponent2.minWidth = this._containerLayoutElementComponent.minWidth;
                    this._containerLayoutElementComponent2.preferredWidth = this._containerLayoutElementComponent.preferredWidth;
                    this._containerLayoutElementComponent2.flexibleWidth = this._containerLayoutElementComponent.flexibleWidth;

                    // Sets the content pivot's y from _valign. The enum's zero value matches this
                    // first test and gets 0.6; the named tests below cover the other values, and
                    // anything else falls back to 0.5.
                    if (this._valign == default(ScrollPanelVerticalAlign)) {
                        this._contentRectTransformComponent.pivot = new Vector2( 0f, 0.6f );
                    } else if (this._valign == ScrollPanelVerticalAlign.top) {
                        _contentRectTransformComponent.pivot = new Vector2( 0f, 1f );
                    } else if (this._valign == ScrollPanelVerticalAlign.middle) {
                        _contentRectTransformComponent.pivot = new Vector2( 0f, 0.5f );
                    } else if ( this._valign == ScrollPanelVerticalAlign.bottom ) {
                        this._contentRectTransformComponent.pivot = new Vector2( 0f, 0f );
                    }
                    else {
                        _contentRectTransformComponent.pivot = new Vector2( 0f, 0.5f );
                    }

                    // Zero offsets return the viewport to filling the scroll view.
                    _viewportRectTransformComponent.offsetMin = new Vector2( 0f, 0f );
                    _viewportRectTransformComponent.offsetMax = new Vector2( 0f, 0f );
                }
            }
        }

        //if we are scrolling, pass along our event.
        private void OnScrollViewScroll(Vector2 eventData) {
            // Ignores the scroll position and hands listeners the panel itself, so they can query
            // it for sizes or visibility.
            if(_onScroll != null)
                _onScroll(this);
        }
        
        public bool enableVerticalScrollbar {
            set {
                // Acts only on a real change. Before Start it just records the flag, which Start
                // applies.
                if (_enableVerticalScrollbar != value) {
                    _enableVerticalScrollbar = value;
                    SetVerticalScrollbarState();
                }
            }
        }
        
        public bool verticalScrollbarVisible {
            get {
                // False before Start. After that it mirrors the scrollbar object's active state,
                // which SetVerticalScrollbarState controls.
                if(_scrollbarVertical != null)
                    return _scrollbarVertical.activeSelf;
                
                return false;
            }
        }

        //toggle our vertical scroll bar on or off.
        private void SetVerticalScrollbarState() {
            // The scrollbar is used only when it is enabled and scaleToFit is off; either flag
            // alone turns it off.
            if (_enableVerticalScrollbar && !_scaleToFit) {
                if (_scrollbarVertical != null) {
                    _scrollbarVertical.SetActive( true );
                    _scrollViewScrollRectComponent.verticalScrollbar = _scrollbarVerticalScrollbarComponent;

                    // Forces an immediate layout pass so that sizes depending on the scrollbar,
                    // such as the extra 40 in width, are current before this call returns.
                    Canvas.ForceUpdateCanvases();
                }

                if (_scrollViewScrollRectComponent != null) {
                    _scrollViewScrollRectComponent.movementType = ScrollRect.MovementType.Clamped;
                }

            }
            else {
                if (_scrollbarVertical != null) {
                    _scrollbarVertical.SetActive( false );
                    // The bar is detached from the ScrollRect as well as deactivated, so the
                    // ScrollRect no longer drives it.
                    _scrollViewScrollRectComponent.verticalScrollbar = null;
                }

                if (_scrollViewScrollRectComponent != null) {
                    _scrollViewScrollRectComponent.movementType = ScrollRect.MovementType.Clamped;
                }

            }
        }

        //setup our vertical scroll bar
        private void SetupVerticalScrollBar() {
            this._scrollbarVertical = new GameObject("Scrollbar Vertical");
            // Placed under the scroll view beside the viewport, so the viewport's mask does not
            // clip it.
            this._scrollbarVertical.transform.SetParent( _scrollView.transform, false );

            // The Scrollbar component returned by the helper is kept so SetVerticalScrollbarState
            // can attach and detach it.
            this._scrollbarVerticalScrollbarComponent = this._scrollbarVertical.MakeVerticalScrollBar( VERTICAL_SCROLL_BAR_WIDTH, 1f );
        }

        public ScrollPanelVerticalAlign valign {
            set {
                // Only stores the value. It takes effect on the next Update, and only while the
                // scrollbar is inactive.
                _valign = value;
            }
        }

        public void ScrollToBottom() {
            // These scroll helpers do nothing before Start, because the ScrollRect is created
            // there.
            if (_scrollViewScrollRectComponent != null) {
                _scrollViewScrollRectComponent.ScrollToBottom();
            }
        }

        public void ScrollToTop() {
            if (_scrollViewScrollRectComponent != null) {
                _scrollViewScrollRectComponent.ScrollToTop();
            }
        }

        public void ScrollTo(RectTransform target, bool bringToCenter = false) {
            if ( _scrollViewScrollRectComponent != null && target != null ) {
                // Converts the target to a world-space rect with GetWorldRect and passes it on;
                // the result is discarded. A null target does nothing.
                _scrollViewScrollRectComponent.ScrollTo( target.GetWorldRect(), bringToCenter );
            }
        }

        public bool ScrollTo(Rect target, bool bringToCenter = false) {
            // Returns the helper's result, or false if the ScrollRect does not exist yet.
            if ( _scrollViewScrollRectComponent != null ) {
                return _scrollViewScrollRectComponent.ScrollTo( target, bringToCenter );
            }

            return false;
        }

        public float contentHeight {
            get {
                // Unscaled height of the content holder; 0 before Start.
                if (_content != null) {
                    return (_content.transform as RectTransform).rect.height;
                }

                return 0f;
            }
        }

        public float contentScaledHeight {
            get {
                if (_content != null) {
                    // Multiplies by the holder's local scale, which the non-fit branch of
                    // SetScrollPanelProperties resets to 1. Example: a height of 500 at scale 0.8
                    // gives 400.
                    return (_content.transform as RectTransform).rect.height * _content.transform.localScale.y;
                }

                return 0f;
            }
        }

        public float contentScaledWidth {
            get {
                if (_content != null) {
                    return (_content.transform as RectTransform).rect.width * _content.transform.localScale.x;
                }

                return 0f;
            }
        }

        public Vector2 contentSize {
            get {
                if (_content != null) {
                    return (_content.transform as RectTransform).rect.size;
                }

                return new Vector2( 0f, 0f );
            }
        }

        public Vector2 contentContainerPivot {
            get {
                // Reports the pivot that Update last chose, or (0,0) before Start.
                if ( _contentRectTransformComponent != null ) {
                    return _contentRectTransformComponent.pivot;
                }
                
                return new Vector2( 0f, 0f );
            }
        }

        public bool scaleToFit {
            set {
                // Each of these setters reapplies all fit settings together, so they can be set in
                // any order. Before Start nothing is built yet, and Start applies the stored
                // values.
                this._scaleToFit = value;
                this.SetScrollPanelProperties();
            }
        }

        public Vector2 sizeToScaleTo {
            set {
                this._sizeToScaleTo = value;
                this.SetScrollPanelProperties();
            }
        }

        public bool useChildAlignment {
            set {
                this._useChildAlignment = value;
                this.SetScrollPanelProperties();
            }
        }

        public TextAnchor childAlignment {
            set {
                this._childAlignment = value;
                this.SetScrollPanelProperties();
            }
        }

        private void SetScrollPanelProperties() {
            if (this._scaleToFit) {
                if (_content != null) {
                    // Reuses the existing fitter only if it sits on the current content holder;
                    // otherwise any old one is destroyed and a new one is added.
                    if(_contentContentSizeFitterMax == null || _contentContentSizeFitterMax.gameObject != _content) {
                        GameObject.Destroy(_contentContentSizeFitterMax);
                        _contentContentSizeFitterMax = _content.AddComponent<ContentSizeFitterMax>();
                    }

                    this._contentContentSizeFitterMax.childAlignment = this._childAlignment;
                    this._contentContentSizeFitterMax.useChildAlignment = this._useChildAlignment;

                    // Scales the content to fit its parent on both axes, with the stored target
                    // size as the preferred dimensions.
                    _contentContentSizeFitterMax.scaleToFitParentWidth = true;
                    _contentContentSizeFitterMax.scaleToFitParentHeight = true;
                    _contentContentSizeFitterMax.preferredWidth = this._sizeToScaleTo.x;
                    _contentContentSizeFitterMax.preferredHeight = this._sizeToScaleTo.y;

                    _contentContentSizeFitterMax.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                    _contentContentSizeFitterMax.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

                    // scaleToFit is true on this path, so this hides and detaches the scrollbar.
                    this.SetVerticalScrollbarState();
                }
            }
            else {

                // Leaving fit mode removes the fitter. The steps below reset the scale to 1 and
                // the position to the anchor.
                Destroy(_contentContentSizeFitterMax);
                _contentContentSizeFitterMax = null;

                if (_content != null) {
                    _content.transform.localScale = new Vector3(1f, 1f, 1f);

                    var size = new Vector2(0f, 0f);

                    _contentRectTransformComponent.anchoredPosition = new Vector2(0f, 0f);

                    // Only an axis whose anchors coincide keeps its current rect size; a stretched
                    // axis gets a sizeDelta of 0 so it spans its anchors. With anchors x 0..1 and
                    // y 1..1 and a height of 500, sizeDelta becomes (0, 500).
                    if (_contentRectTransformComponent.anchorMin.x == _contentRectTransformComponent.anchorMax.x) {
                        size.x = _contentRectTransformComponent.rect.width;
                    }

                    if (_contentRectTransformComponent.anchorMin.y == _contentRectTransformComponent.anchorMax.y) {
                        size.y = _contentRectTransformComponent.rect.height;
                    }

                    _contentRectTransformComponent.sizeDelta = size;
                }

                // Runs whether or not the content exists, and turns the scrollbar back on if
                // enableVerticalScrollbar is set.
                this.SetVerticalScrollbarState();
            }
        }

    }
}
