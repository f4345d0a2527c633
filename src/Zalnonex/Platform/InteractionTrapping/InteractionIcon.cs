/*
 * Shows an icon that sits at the right edge of its parent and slides in and out. Its caption
 * reports whether interaction is complete, and it keeps a list of InteractionInstruction objects
 * that decides whether instructions count as shown. Awake builds the root rect, an invisible
 * canvas group and the input listeners. Start requires the theme XML, graphics path, position and
 * visited flag to be assigned first. It reads sizes from the theme, builds the container, icon and
 * caption children, and starts two texture loads. When both loads report back, the icon gets its
 * texture and slides into view. All movement runs through one 0 to 1 show/hide value, with hover
 * extending the icon and exit retracting it. The public instruction methods rebuild the list, pick
 * which branch and default instruction stays active, and hide the whole icon when only tutorial
 * instructions remain.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.FileLoaders;
using Zalnonex.Platform.Theming;
using UnityEngine.UI;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Tweening;
using Zalnonex.Platform.Tweening.Easing;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.UserInterface.Accessibility;


namespace Zalnonex.Platform.InteractionTrapping
{
    /// <summary>
    /// All five write-only properties below must be set before Start runs, because Start calls
    /// VerifyDependencies first and then reads them through their private getters.
    /// </summary>
    public class InteractionIcon : MonoBehaviour, IThemed, IControllableGroup
    {
        private XmlNode _fullThemeXml;
        private XmlNode  _localThemeXml;
        private String  _themeGraphicsPath;
        /// <summary>
        /// Nullable so VerifyDependencies can tell an unassigned position or visited flag from a
        /// default one; the private getters call .Value, which throws InvalidOperationException if
        /// the value was never set.
        /// </summary>
        private Vector2? _position;
        private Boolean? _visited;

        /// <summary>
        /// Filled from the theme in Start; _width is additionally clamped to the window width
        /// there.
        /// </summary>
        private Single _width;
        private Single _height;
        private Single _iconWidth;
        private Single _iconHeight;
        private Int32  _padding;
        private Single _spacing;

        private RectTransform        _rectTransformComponent;
        private CanvasGroup          _canvasGroupComponent;
        private ScreenResizeDetector _screenResizeDetectorComponent;

        private GameObject               _iconAndMessageContainer;
        private RectTransform            _iconAndMessageContainerRectTransformComponent;
        private RawImage                 _iconRawImageComponent;
        private TextFieldBase            _captionTextFieldBaseComponent;
        /// <summary>
        /// Stays false until SetInitialPosition has placed the container once; until then
        /// SetPosition ignores animated requests.
        /// </summary>
        private Boolean                  _initialPositionSet;
        private Boolean                  _complete;
        /// <summary>
        /// True while the pointer is over the container; SetPosition turns it into the tween target
        /// (1 extended, 0 retracted).
        /// </summary>
        private Boolean                  _extended;
        /// <summary>
        /// Picks the caption variant. Clicks and toggles flip it, and UpdateInstructionsShown
        /// resets it from whether any instructions are held.
        /// </summary>
        private Boolean                  _instructionsShown;
        /// <summary>
        /// While true, global clicks and key presses do not hide the instructions, so clicking the
        /// icon itself is left to OnClickableLeftClick.
        /// </summary>
        private Boolean                  _mouseIsOverIcon;
        private ImageFileLoader          _completeTextureLoader;
        private ImageFileLoader          _incompleteTextureLoader;
        private List<InteractionInstruction> _interactionInstructions;
        private UnityTween               _unityTween;
        /// <summary>
        /// One tween object reused for every extend and retract. SetPositionPercentage keeps its
        /// begin equal to the last applied value, so each re-add starts from where the container
        /// currently is.
        /// </summary>
        private TweenFloatValue          _tweenShowHidePercentage;
        /// <summary>
        /// Backing delegates for the public events; OnDestroy sets both to null, dropping all
        /// subscribers.
        /// </summary>
        private event Action<InteractionIcon> _onShowInstructions = null;
        public  event Action<InteractionIcon> OnShowInstructions  { add { _onShowInstructions += value; } remove { _onShowInstructions -= value; } }
        private event Action<InteractionIcon> _onHideInstructions = null;
        public  event Action<InteractionIcon> OnHideInstructions  { add { _onHideInstructions += value; } remove { _onHideInstructions -= value; } }

        /// <summary>
        /// Number of texture loads still outstanding, set to 2 by LoadIconTextures.
        /// SetPreventDisplayBasedOnTutorialInstructions only applies visibility when this is zero.
        /// </summary>
        private Int32 _remainingItemsToLoad;
        /// <summary>
        /// True when every held instruction is a tutorial one; SetVisibility then keeps the icon
        /// invisible and non-interactive.
        /// </summary>
        private Boolean _preventDisplay;

        /// <summary>
        /// The theme node searched for the show_interaction_icon flag in SetVisibility; every other
        /// theme lookup in this class uses localThemeXml.
        /// </summary>
        public XmlNode fullThemeXml
        {
            private get { return _fullThemeXml; }
            set { _fullThemeXml = value; }
        }
        public XmlNode localThemeXml
        {
            private get { return _localThemeXml; }
            set { _localThemeXml = value; }
        }
        /// <summary>
        /// Prefix joined directly to the theme's image file names, with no separator added, to form
        /// the two texture paths.
        /// </summary>
        public String themeGraphicsPath
        {
            private get { return _themeGraphicsPath; }
            set { _themeGraphicsPath = value; }
        }
        /// <summary>
        /// Supplies the container's anchored position in Start; its y is reused by every slide
        /// computation.
        /// </summary>
        public Vector2 position
        {
            private get { return _position.Value; }
            set { _position = value; }
        }
        /// <summary>
        /// When true, Start marks the icon complete immediately, so the complete caption and
        /// texture are used from the outset.
        /// </summary>
        public Boolean visited
        {
            private get { return _visited.Value; }
            set { _visited = value; }
        }

        /// <summary>
        /// Checks that every value Start depends on was assigned; virtual so subclasses can require
        /// more.
        /// </summary>
        protected virtual void VerifyDependencies()
        {
            Contract.Requires( _fullThemeXml != null, "_fullThemeXml is not null" );
            Contract.Requires( _localThemeXml != null, "_localThemeXml is not null" );
            Contract.Requires( _themeGraphicsPath != null, "_themeGraphicsPath is not null" );
            Contract.Requires( _position.HasValue, "_position is not null" );
            Contract.Requires( _visited.HasValue, "_visited is not null" );
        }






        /// <summary>
        /// The root stretches over its parent (anchors 0 to 1, zero size delta) and is excluded
        /// from layout groups. It starts fully transparent and ignores raycasts and interaction;
        /// SetVisibility turns it on once the textures have loaded.
        /// </summary>
        private void Awake()
        {
            _complete              = false;
            _extended              = false;
            _instructionsShown     = false;
            _mouseIsOverIcon       = false;
            _interactionInstructions = new List<InteractionInstruction>();

            _rectTransformComponent = gameObject.AddComponent< RectTransform >( );
            _rectTransformComponent.anchorMin = new Vector2( 0.0f, 0.0f );
            _rectTransformComponent.anchorMax = new Vector2( 1.0f, 1.0f );
            _rectTransformComponent.pivot = new Vector2( 0.5f, 0.5f );
            _rectTransformComponent.sizeDelta = new Vector2( 0.0f, 0.0f );

            LayoutElement parentLayoutElement = gameObject.AddComponent< LayoutElement >( );
            parentLayoutElement.ignoreLayout = true;

            _canvasGroupComponent = gameObject.AddComponent< CanvasGroup >( );
            _canvasGroupComponent.alpha = 0.0f;
            _canvasGroupComponent.blocksRaycasts = false;
            _canvasGroupComponent.interactable = false;

            // Listens for presses anywhere, not just on the icon, so a click elsewhere can close
            // the instructions.
            var globalClickableComponent = gameObject.AddComponent< GlobalClickable >( );
            globalClickableComponent.priority = InputEventPriority.NORMAL;
            globalClickableComponent.OnDown  += OnGlobalClickableDown;

            // Any key press goes to OnKeyableKeyDown, which closes the instructions while the
            // pointer is away from the icon.
            var keyableComponent = gameObject.AddComponent< Keyable >( );
            keyableComponent.priority = InputEventPriority.NORMAL;
            keyableComponent.OnKeyDown  += OnKeyableKeyDown;
        }






        private void Start()
        {
            // Runs before anything reads the properties, so a missing dependency is reported here
            // rather than as a failure later in Start.
            VerifyDependencies();
            if ( visited )
            {
                _complete = true;
            }

            _width       = localThemeXml.GetFloat( "icon/width" );
            _height      = localThemeXml.GetFloat( "icon/height" );
            _iconWidth   = localThemeXml.GetFloat( "icon/icon_width" );
            _iconHeight  = localThemeXml.GetFloat( "icon/icon_height" );
            _padding     = localThemeXml.GetInt( "icon/padding" );
            _spacing     = localThemeXml.GetFloat( "icon/spacing" );
            Single windowWidth = _rectTransformComponent.GetWindowSize( true ).x;
            Single windowLeftFrameWidth = _rectTransformComponent.GetWindowLeftFrameThickness( );
            Single windowRightFrameWidth = _rectTransformComponent.GetWindowRightFrameThickness( );
            // Keeps the container inside the window frame with a 10-unit margin. Example: theme
            // width 400, window width 380, frames 5 and 5 give min(400, 380 - 20) = 360.
            _width = Mathf.Min( _width, windowWidth - ( windowLeftFrameWidth + windowRightFrameWidth + 10.0f ) );

            _iconAndMessageContainer = new GameObject( "Icon and Message Container" );
            _iconAndMessageContainer.transform.SetParent( gameObject.transform, false );

            _iconAndMessageContainerRectTransformComponent = _iconAndMessageContainer.AddComponent< RectTransform >( );
            // Anchor and pivot both sit at the root's bottom-right corner, so anchoredPosition
            // offsets the container from that corner; SetPositionPercentage later moves the pivot
            // between x 0 and x 1.
            _iconAndMessageContainerRectTransformComponent.anchorMin = new Vector2( 1.0f, 0.0f );
            _iconAndMessageContainerRectTransformComponent.anchorMax = new Vector2( 1.0f, 0.0f );
            _iconAndMessageContainerRectTransformComponent.pivot = new Vector2( 1.0f, 0.0f );
            _iconAndMessageContainerRectTransformComponent.sizeDelta = new Vector2( _width, _height );
            _iconAndMessageContainerRectTransformComponent.anchoredPosition = position;

            _iconAndMessageContainer.AddComponent< RawImageRounded >( localThemeXml.SelectSingleNode( "icon/raw_image_rounded" ) );

            // Lays the icon and caption out left to right, vertically centred, with the theme
            // padding on all four sides and the theme spacing between them.
            var horizontalLayoutGroup = _iconAndMessageContainer.AddComponent< HorizontalLayoutGroup >( );
            horizontalLayoutGroup.childAlignment       = TextAnchor.MiddleLeft;
            horizontalLayoutGroup.childControlWidth    = true;
            horizontalLayoutGroup.childControlHeight   = true;
            horizontalLayoutGroup.childForceExpandWidth  = false;
            horizontalLayoutGroup.childForceExpandHeight = false;
            horizontalLayoutGroup.padding              = new RectOffset( _padding, _padding, _padding, _padding );
            horizontalLayoutGroup.spacing              = _spacing;

            // Sizes the container horizontally to its preferred width, with maxWidth set to the
            // clamped _width.
            var contentSizeFitter = _iconAndMessageContainer.AddComponent< ContentSizeFitterMax >( );
            contentSizeFitter.maxWidth      = _width;
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            var clickableComponent = _iconAndMessageContainer.AddComponent< Clickable >( );
            clickableComponent.OnLeftClick += OnClickableLeftClick;
            var hoverableComponent = _iconAndMessageContainer.AddComponent< Hoverable >();
            hoverableComponent.OnHoverableEnter += OnHoverableEnter;
            hoverableComponent.OnHoverableExit  += OnHoverableExit;


            // The show/hide tween runs from 0 to 1 with a bouncing ease over one second, or
            // instantly when transitions are disabled. Each step calls
            // OnMotionChangeUpdateShowHide.
            _unityTween = _iconAndMessageContainer.AddComponent< UnityTween >( );
            _tweenShowHidePercentage = new TweenFloatValue( );
            _tweenShowHidePercentage.begin      = 0.0f;
            _tweenShowHidePercentage.finish     = 1.0f;
            _tweenShowHidePercentage.duration   = disableTransitions ? 0.0f : 1.0f;
            _tweenShowHidePercentage.ease       = Ease.EaseOutBounce;
            _tweenShowHidePercentage.obj        = gameObject;
            _tweenShowHidePercentage.OnMotionChange  += OnMotionChangeUpdateShowHide;

            // The layout element pins the icon's minimum and preferred size to the theme's
            // icon_width and icon_height, so the horizontal layout reserves exactly that slot.
            var iconObject = new GameObject( "Icon" );
            var iconRectTransformComponent = iconObject.AddComponent< RectTransform >( );
            iconRectTransformComponent.anchorMin = new Vector2( 0.5f, 0.5f );
            iconRectTransformComponent.anchorMax = new Vector2( 0.5f, 0.5f );
            iconRectTransformComponent.pivot = new Vector2( 0.5f, 0.5f );
            iconRectTransformComponent.sizeDelta = new Vector2( _iconWidth, _iconHeight );
            iconObject.transform.SetParent( _iconAndMessageContainer.transform, false );
            _iconRawImageComponent = iconObject.AddComponent< RawImage >();
            _iconRawImageComponent.color = new Color( 1.0f, 1.0f, 1.0f );
            var iconLayoutElement = iconObject.AddComponent< LayoutElement >( );
            iconLayoutElement.minWidth = _iconWidth;
            iconLayoutElement.minHeight = _iconHeight;
            iconLayoutElement.preferredWidth = _iconWidth;
            iconLayoutElement.preferredHeight = _iconHeight;

            // The caption takes its styling from the theme node; SetCaptionText fills it right
            // away, so the accessibility entry below reads real text.
            var captionObject = new GameObject( );
            captionObject.transform.SetParent( _iconAndMessageContainer.transform, false );
            _captionTextFieldBaseComponent = captionObject.AddComponent< TextFieldBase >( localThemeXml.SelectSingleNode( "icon/captions/text_field_base" ) );
            SetCaptionText( true );


            // The loads start here. Visibility and the entry slide wait until both loaders have
            // reported back in OnFileLoadComplete.
            LoadIconTextures( );
            // Forces a layout pass and snaps the container to its retracted state before any
            // animation can run.
            SetInitialPosition( );

            if ( !_extended )
            {
                // Unless the pointer is already over it, the retracted container (pivot x 0) is
                // moved to x 0. That puts its left edge on the root's right edge, fully past it,
                // so the entry tween in SetVisibility can slide it in.
                _iconAndMessageContainerRectTransformComponent.anchoredPosition = new Vector2( 0.0f, _iconAndMessageContainerRectTransformComponent.anchoredPosition.y );
            }

            _screenResizeDetectorComponent = gameObject.AddComponent< ScreenResizeDetector >( );
            // A resize only hides the instructions; the icon keeps its current extended or
            // retracted state.
            _screenResizeDetectorComponent.OnResize += OnResizeWindowHideInstructions;
            _iconAndMessageContainer.AddAccessible( IAccessible.ObjectType.InteractionIcon,
                localThemeXml, null, _captionTextFieldBaseComponent.text, null );
            _iconAndMessageContainer.AddInteractableStatusIgnorer( );

        }






        /// <summary>
        /// The counter is set before either Load call, so even a completion raised during Load sees
        /// the right count.
        /// </summary>
        private void LoadIconTextures( )
        {
            _remainingItemsToLoad = 2;

            _completeTextureLoader = new ImageFileLoader( this, true );
            _completeTextureLoader.OnFileLoadComplete  += OnFileLoadComplete;
            _completeTextureLoader.Load( themeGraphicsPath + localThemeXml.GetString( "icon/images/complete" ) );

            _incompleteTextureLoader = new ImageFileLoader( this, true );
            _incompleteTextureLoader.OnFileLoadComplete  += OnFileLoadComplete;
            _incompleteTextureLoader.Load( themeGraphicsPath + localThemeXml.GetString( "icon/images/incomplete" ) );
        }

        /// <summary>
        /// Every completion counts, whether or not it produced a texture; SetIconTexture skips a
        /// loader whose content is null. The second completion shows the icon with the entry slide
        /// and puts it in the shown-instructions state.
        /// </summary>
        private void OnFileLoadComplete( ImageFileLoader target )
        {
            target.OnFileLoadComplete  -= OnFileLoadComplete;

            _remainingItemsToLoad--;

            if ( _remainingItemsToLoad == 0 )
            {
                SetIconTexture( );
                SetVisibility(initialShowing: true);
                ShowInstructions( false );
            }
        }

        /// <summary>
        /// Checks run in order: screenshot mode, then _preventDisplay, then the theme flag (true
        /// when absent). Any failed check leaves the root transparent and non-interactive.
        /// </summary>
        private void SetVisibility(Boolean initialShowing=false)
        {
            if (PlatformSettings.screenshotMode)
            {
                _canvasGroupComponent.alpha = 0.0f;
                _canvasGroupComponent.blocksRaycasts = false;
                _canvasGroupComponent.interactable = false;
                return;
            }

            if (_preventDisplay)
            {
                _canvasGroupComponent.alpha = 0.0f;
                _canvasGroupComponent.blocksRaycasts = false;
                _canvasGroupComponent.interactable = false;
                return;
            }

            if ( fullThemeXml.GetBool( "template_component/content/presentation/show_interaction_icon", true ) )
            {
                if (_iconAndMessageContainerRectTransformComponent != null)
                {
                    // Only the first showing animates. Input stays off until the slide ends, so
                    // nothing can be clicked while the icon bounces in.
                    if (initialShowing)
                    {
                        _canvasGroupComponent.blocksRaycasts = false;
                        _canvasGroupComponent.interactable = false;
                        // Same x as the retracted position in SetPositionPercentage: the
                        // container's left edge sits the width of icon, padding and spacing inside
                        // the right edge, exposing just the icon. Example: 48 + 8 + 6 gives x =
                        // -62.
                        Vector2 veiledPosition = new Vector2(-( _iconWidth + _padding + _spacing ), position.y);

                        var tween = new TweenAnchoredPosition();
                        tween.begin     = new Vector2( 0.0f, _iconAndMessageContainerRectTransformComponent.anchoredPosition.y );
                        tween.finish    = veiledPosition;
                        tween.duration  = disableTransitions ? 0.0f : 1.0f;
                        tween.ease      = Ease.EaseOutBounce;
                        tween.obj       = _iconAndMessageContainer.gameObject;
                        tween.OnMotionFinish  += (target) =>
                        {
                            _canvasGroupComponent.blocksRaycasts = true;
                            _canvasGroupComponent.interactable = true;
                        };
                        _unityTween.Add(tween, false);
                    }
                }
                // On a later showing, input is re-enabled right away, but only if the icon was
                // hidden; a visible icon keeps its current interactive state, such as during a
                // running tween.
                if ( !initialShowing && _canvasGroupComponent.alpha == 0.0f )
                {
                    _canvasGroupComponent.blocksRaycasts = true;
                    _canvasGroupComponent.interactable = true;
                }
                _canvasGroupComponent.alpha = 1.0f;
                // Makes this group ignore parent canvas groups' alpha and interactable settings,
                // so the icon's visibility is decided only here.
                _canvasGroupComponent.ignoreParentGroups = true;
            }
            else
            {
                _canvasGroupComponent.alpha = 0.0f;
                _canvasGroupComponent.blocksRaycasts = false;
                _canvasGroupComponent.interactable = false;
            }
        }

        /// <summary>
        /// Closes the instructions without retracting, leaving the icon where the pointer left it.
        /// </summary>
        private void OnResizeWindowHideInstructions( )
        {
            if ( _instructionsShown )
            {
                HideInstructions( retractIcon:false );
            }
        }



        private void OnDestroy( )
        {
            _onShowInstructions = null;
            _onHideInstructions = null;
            Destroy( _screenResizeDetectorComponent );
            // DestroyTextures is called on this object when it is destroyed.
            gameObject.DestroyTextures( );
        }

        /// <summary>
        /// The pointer is over the icon when it is clicked, so hiding does not retract it. The
        /// screen reader then hears the text that now applies: the caption after hiding, or the
        /// instruction list after showing.
        /// </summary>
        private void OnClickableLeftClick(Clickable target)
        {
            if ( _instructionsShown )
            {
                HideInstructions( retractIcon:false );
                AnnounceCaption();
            }
            else
            {
                ShowInstructions( false );
                AnnounceAllInteractionInstructions();
            }
            target.StopPropagation();
        }

        /// <summary>
        /// Fires for presses anywhere. Presses on the icon itself are excluded by the hover flag,
        /// and a press elsewhere both hides the instructions and retracts the icon.
        /// </summary>
        private void OnGlobalClickableDown(GlobalClickable target)
        {
            if ( !_mouseIsOverIcon )
            {
                if ( _instructionsShown )
                {
                    HideInstructions( );
                }
            }
        }

        /// <summary>
        /// Hovering only extends the icon; it does not change whether instructions are shown.
        /// </summary>
        private void OnHoverableEnter(Hoverable target)
        {
            _mouseIsOverIcon = true;
            Extend( );
        }

        private void OnHoverableExit(Hoverable target)
        {
            _mouseIsOverIcon = false;
            Retract( );
        }

        /// <summary>
        /// Key presses only act when the pointer is away and instructions are open. They hide the
        /// instructions and then retract the icon.
        /// </summary>
        private void OnKeyableKeyDown(Keyable target)
        {
            if ( !_mouseIsOverIcon )
            {
                if ( _instructionsShown )
                {
                    HideInstructions( retractIcon:false );
                    if ( !_mouseIsOverIcon )
                    {
                        Retract( );
                    }
                }
            }
        }



        /// <summary>
        /// Public counterpart of the click handler. Unlike a click, hiding here also retracts the
        /// icon.
        /// </summary>
        public void ToggleInstructions( )
        {
            if ( _instructionsShown )
            {
                HideInstructions( );
                AnnounceCaption();
            }
            else
            {
                ShowInstructions( );
                AnnounceAllInteractionInstructions();
            }
        }

        public void RetractIcon( )
        {
            Retract( );
        }

        /// <summary>
        /// Public hide always retracts, even when instructions were already hidden.
        /// </summary>
        public void HideInstructions( )
        {
            HideInstructions( retractIcon:true );
        }

        /// <summary>
        /// Retracting happens whatever the current state. The caption update and the
        /// OnHideInstructions event only happen on a real change from shown to hidden.
        /// </summary>
        private void HideInstructions( Boolean retractIcon )
        {
            if ( retractIcon )
            {
                Retract( );
            }
            if ( _instructionsShown )
            {
                _instructionsShown = false;
                SetCaptionText( );

                _onHideInstructions?.Invoke( this );
            }
        }
        /// <summary>
        /// Only changes state, caption and event, and raises OnShowInstructions only on a change
        /// from hidden to shown; the icon's position is not touched.
        /// </summary>
        private void ShowInstructions( Boolean extendIcon=true )
        {
            if ( !_instructionsShown )
            {
                _instructionsShown = true;
                SetCaptionText( );

                _onShowInstructions?.Invoke( this );
            }
        }



        /// <summary>
        /// Repeated hover enters do nothing; only a change of _extended starts a tween.
        /// </summary>
        private void Extend( )
        {
            if ( !_extended )
            {
                _extended = true;
                SetPosition( );
            }
        }

        private void Retract( )
        {
            if ( _extended )
            {
                _extended = false;
                SetPosition( );
            }
        }



        /// <summary>
        /// The layout rebuild gives the container its real size before placement. It is snapped
        /// without animation to retracted (t = 0). If it was already extended, the flag is restored
        /// and an animated extend follows, which is now allowed because _initialPositionSet is
        /// true.
        /// </summary>
        private void SetInitialPosition( )
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate( _iconAndMessageContainer.transform as RectTransform );
            Boolean previouslyExtended = _extended;
            _extended = false;
            SetPosition( animate:false );
            _initialPositionSet = true;
            if ( previouslyExtended )
            {
                _extended = true;
                SetPosition( );
            }
        }

        /// <summary>
        /// Animated calls before initial placement are dropped, but _extended keeps the request and
        /// SetInitialPosition honours it. Example: retracted halfway (begin 0.4) and the pointer
        /// re-enters; finish becomes 1 and the tween runs 0.4 to 1.
        /// </summary>
        private void SetPosition( Boolean animate=true )
        {
            if ( !_initialPositionSet && animate )           { return; }
            if ( _iconAndMessageContainer == null )          { return; }

            // The target is the new state, and begin already holds the last applied value.
            _tweenShowHidePercentage.finish = _extended ? 1.0f : 0.0f;
            if ( animate )
            {
                _unityTween.Add( _tweenShowHidePercentage, false );
            }
            else
            {
                // Without animation, the target is applied directly, which also stores it as
                // begin.
                SetPositionPercentage( _tweenShowHidePercentage.finish );
            }
        }

        private void OnMotionChangeUpdateShowHide(ITween target)
        {
            SetPositionPercentage( ( ( TweenFloatValue )target ).currentValue );
        }

        /// <summary>
        /// Blends the container between retracted (pivot x 0, x = -(icon width + padding +
        /// spacing)) and extended (pivot x 1, x 0, whole container inside the right edge). Example
        /// with a 62-unit offset: t = 0.5 gives x -31 and pivot x 0.5. The y of both pivot and
        /// position stay fixed.
        /// </summary>
        private void SetPositionPercentage(Single t)
        {
            // Storing t as begin makes the next tween start from the current blend instead of
            // jumping.
            _tweenShowHidePercentage.begin = t;
            Vector2 extendedPosition = new Vector2( 0.0f, position.y );
            Vector2 retractedPosition = new Vector2( -( _iconWidth + _padding + _spacing ), position.y );
            Vector2 extendedPivot = new Vector2(1.0f, _iconAndMessageContainerRectTransformComponent.pivot.y);
            Vector2 retractedPivot = new Vector2(0.0f, _iconAndMessageContainerRectTransformComponent.pivot.y);

            _iconAndMessageContainerRectTransformComponent.anchoredPosition = Vector2.Lerp(retractedPosition, extendedPosition, t);
            _iconAndMessageContainerRectTransformComponent.pivot = Vector2.Lerp(retractedPivot, extendedPivot, t);
        }

        /// <summary>
        /// When set, every tween in this class gets zero duration.
        /// </summary>
        private Boolean disableTransitions
        {
            get { return PlatformSettings.disableTransitions; }
        }



        /// <summary>
        /// Runs only once. The caption switches to the complete message and the icon plays the swap
        /// animation; a visited icon is already complete in Start, so calling this later does
        /// nothing.
        /// </summary>
        public void MarkComplete()
        {
            if ( !_complete )
            {
                _complete = true;
                SetCaptionText( );
                SetIconTexture( );
            }
        }

        /// <summary>
        /// Does nothing until Start has created the caption field. Complete wins over the other two
        /// variants; otherwise the incomplete message gets a second line asking to hide or show.
        /// The accessibility text is updated only when the caption actually changes.
        /// </summary>
        private void SetCaptionText( Boolean extendWhenChanged=true )
        {
            if (_captionTextFieldBaseComponent != null)
            {
                String newCaption;
                if ( _complete )
                {
                    newCaption = localThemeXml.GetString("icon/captions/complete_message");
                }
                else if ( _instructionsShown )
                {
                    newCaption = localThemeXml.GetString( "icon/captions/incomplete_message" ) + "\n" + localThemeXml.GetString( "icon/captions/click_to_hide" );
                }
                else
                {
                    newCaption = localThemeXml.GetString("icon/captions/incomplete_message") + "\n" + localThemeXml.GetString("icon/captions/click_to_show");
                }

                if ( _captionTextFieldBaseComponent.text != newCaption )
                {
                    _captionTextFieldBaseComponent.text = newCaption;
                    _iconAndMessageContainer.UpdateAccessible( text: _captionTextFieldBaseComponent.text );

                }
            }
        }

        /// <summary>
        /// A complete icon changes texture through an animation; an incomplete one changes at once.
        /// Either way nothing happens until the matching loader has content, and texture changes
        /// are skipped until the icon exists.
        /// </summary>
        private void SetIconTexture( )
        {
            // Input is disabled, and the container slides to x 0 over a quarter second with its
            // current pivot. Then the complete texture is applied at its pixel size, and the
            // container bounces back to the retracted x with input restored. These tweens move the
            // position directly and bypass the show/hide percentage.
            void ChangeToCompletedIcon()
            {
                _canvasGroupComponent.blocksRaycasts = false;
                _canvasGroupComponent.interactable = false;

                var tweenToHidePosition = new TweenAnchoredPosition();
                tweenToHidePosition.begin      = _iconAndMessageContainerRectTransformComponent.anchoredPosition;
                tweenToHidePosition.finish     = new Vector2( 0.0f, _iconAndMessageContainerRectTransformComponent.anchoredPosition.y );
                tweenToHidePosition.duration   = disableTransitions ? 0.0f : 0.25f;
                tweenToHidePosition.obj        = _iconAndMessageContainer.gameObject;
                tweenToHidePosition.OnMotionFinish  += (target) =>
                {
                    ( _iconRawImageComponent.transform as RectTransform ).sizeDelta = new Vector2(
                        _completeTextureLoader.content.width, _completeTextureLoader.content.height );
                    _iconRawImageComponent.texture = _completeTextureLoader.content;

                    Vector2 finalPosition = new Vector2(-( _iconWidth + _padding + _spacing ), position.y);

                    var tweenToExtend = new TweenAnchoredPosition();
                    tweenToExtend.begin     = new Vector2( 0.0f, _iconAndMessageContainerRectTransformComponent.anchoredPosition.y );
                    tweenToExtend.finish    = finalPosition;
                    tweenToExtend.duration  = disableTransitions ? 0.0f : 1.0f;
                    tweenToExtend.ease      = Ease.EaseOutBounce;
                    tweenToExtend.obj       = _iconAndMessageContainer.gameObject;
                    // The texture is applied again after the second slide, with the same size and
                    // content as when the first slide ended.
                    tweenToExtend.OnMotionFinish  += (c) =>
                    {
                        _canvasGroupComponent.blocksRaycasts = true;
                        _canvasGroupComponent.interactable = true;
                        ( _iconRawImageComponent.transform as RectTransform ).sizeDelta = new Vector2(
                            _completeTextureLoader.content.width, _completeTextureLoader.content.height );
                        _iconRawImageComponent.texture = _completeTextureLoader.content;
                    };
                    _unityTween.Add(tweenToExtend, false);
                };
                _unityTween.Add(tweenToHidePosition, false);
            }


            if ( _iconRawImageComponent != null )
            {
                if ( _complete )
                {
                    if ( _completeTextureLoader != null && _completeTextureLoader.content != null )
                    {
                        ChangeToCompletedIcon( );
                    }
                }
                else
                {
                    if ( _incompleteTextureLoader != null && _incompleteTextureLoader.content != null )
                    {
                        ( _iconRawImageComponent.transform as RectTransform ).sizeDelta = new Vector2(
                            _incompleteTextureLoader.content.width, _incompleteTextureLoader.content.height );
                        _iconRawImageComponent.texture  = _incompleteTextureLoader.content;
                    }
                }
            }
        }
        /// <summary>
        /// Both announcements are skipped when no ScreenReader instance exists.
        /// </summary>
        private void AnnounceAllInteractionInstructions()
        {
            if(ScreenReader.Instance!=null)
                ScreenReader.Instance.AnnounceAllInteractionInstructions(_captionTextFieldBaseComponent.text);
        }

        private void AnnounceCaption()
        {
            if(ScreenReader.Instance!=null)
                ScreenReader.Instance.Announce(_captionTextFieldBaseComponent.text);
        }

        public void ClearInstructions()
        {
            // Iterates a copy because Dismiss can raise OnDismissed, whose handler removes the
            // instruction from _interactionInstructions; changing the list during a foreach over
            // it would throw.
            foreach ( var instruction in _interactionInstructions.ToArray() )
            {
                instruction.Dismiss();
            }
            _interactionInstructions.Clear();
            UpdateInstructionsShown();
            // With the list empty, the icon is no longer suppressed and instructions count as
            // hidden.
            SetPreventDisplayBasedOnTutorialInstructions();
        }
        public void SetInstructions( List<InteractionInstruction> interactionInstructions, String defaultInstructionText )
        {
            // Recycle dismisses the old instructions that are not carried over and returns the new
            // list, which replaces the old one before the helper adds and wires the new set.
            _interactionInstructions = Recycle( _interactionInstructions, interactionInstructions );
            SetAddInstructionsHelper( interactionInstructions, defaultInstructionText );
            UpdateInstructionsShown();
            SetPreventDisplayBasedOnTutorialInstructions();
        }
        /// <summary>
        /// Keeps existing objects that equal new ones, with equality checked by Contains and
        /// Equals, and dismisses the new duplicates. New instructions without a match are kept. Old
        /// ones not kept are dismissed. Example: existing [A, B] and new [A2, C] with A2 equal to A
        /// give [A, C], dismissing A2 and B. ToArray copies guard against dismissal handlers
        /// changing the lists.
        /// </summary>
        private List<InteractionInstruction> Recycle( List<InteractionInstruction> existingInstructions, List<InteractionInstruction> newInstructions )
        {
            var recycledInstructions = new List<InteractionInstruction>();

            foreach( InteractionInstruction newInstruction in newInstructions.ToArray() )
            {
                if ( existingInstructions.Contains( newInstruction ) )
                {
                    foreach( var existingInstruction in existingInstructions )
                    {
                        if ( existingInstruction.Equals( newInstruction ) )
                        {
                            recycledInstructions.Add( existingInstruction );
                            break;
                        }
                    }
                    newInstruction.Dismiss();
                }
                else
                {
                    recycledInstructions.Add( newInstruction );
                }
            }

            foreach( var existingInstruction in existingInstructions.ToArray() )
            {
                if ( !recycledInstructions.Contains( existingInstruction ) )
                {
                    existingInstruction.Dismiss();
                }
            }
            return recycledInstructions;
        }


        /// <summary>
        /// Unlike SetInstructions, existing instructions are kept and the new ones are merged in.
        /// </summary>
        public void AddInstructions( List<InteractionInstruction> interactionInstructions, String defaultInstructionText )
        {
            SetAddInstructionsHelper( interactionInstructions, defaultInstructionText );
            UpdateInstructionsShown();
            SetPreventDisplayBasedOnTutorialInstructions();
        }

        private void SetAddInstructionsHelper( List<InteractionInstruction> interactionInstructions, String defaultInstructionText )
        {
            // Merges the incoming instructions with AddRangeUnique.
            _interactionInstructions.AddRangeUnique( interactionInstructions );
            
            foreach ( InteractionInstruction interactionInstruction in interactionInstructions )
            {
                // Each incoming instruction removes itself from the list when dismissed, matched
                // by reference. The shown state and display suppression are then recomputed.
                interactionInstruction.OnDismissed += ( InteractionInstruction target ) =>
                {
                    if ( _interactionInstructions.ContainsReference( target ) )
                    {
                        _interactionInstructions.Remove( target );
                        UpdateInstructionsShown();
                        SetPreventDisplayBasedOnTutorialInstructions();
                    }
                };
                // An incoming object that is not in the list as that exact object, for example an
                // equal duplicate already there, is dismissed.
                if ( !_interactionInstructions.ContainsReference( interactionInstruction ) )
                {
                    interactionInstruction.Dismiss( );
                }
            }
            // Branch selection runs before default selection, so a default's caption match can
            // still deactivate a branch instruction that was just activated.
            ActivateSingleBranchRelatedInstruction();
            ActivateSingleDefaultInstruction();
        }
        
        
        
        
        private void UpdateInstructionsShown( )
        {
            // Shown exactly when any instruction is held, overriding any click state. No show or
            // hide event is raised here.
            _instructionsShown = _interactionInstructions.Count > 0;
            SetCaptionText( extendWhenChanged:false );
        }

        private void SetPreventDisplayBasedOnTutorialInstructions()
        {
            // An empty list never suppresses the icon. A non-empty list suppresses it only when no
            // instruction is non-tutorial.
            if(_interactionInstructions.Count == 0)
            {
                _preventDisplay = false;
            }
            else
            {
                Boolean hasNonTutInstructions = false;

                foreach (InteractionInstruction instruction in _interactionInstructions)
                {
                    if(!instruction.isForTutorial)
                    {
                        hasNonTutInstructions = true;
                        break;
                    }
                }

                if(hasNonTutInstructions)
                {
                    _preventDisplay = false;
                }
                else
                {
                    _preventDisplay = true;
                }
            }
            // Applied only while no texture load is outstanding; during loading,
            // OnFileLoadComplete's SetVisibility call picks up the new value.
            if(_remainingItemsToLoad == 0)
            {
                SetVisibility();
            }
        }
        
        /// <summary>
        /// Deactivates every branch-control and branch-link instruction, then activates at most
        /// one.
        /// </summary>
        private void ActivateSingleBranchRelatedInstruction()
        {
            InteractionInstruction firstUnvisitedBranchControl = null;
            InteractionInstruction firstVisitedBranchControl = null;
            
            InteractionInstruction firstUnvisitedBranchLink = null;
            InteractionInstruction firstVisitedBranchLink = null;
            
            List<InteractionInstruction> branchLinkDirectionalInstructions = new List<InteractionInstruction>();
            Boolean directionalLinksAreOnlyDirection = true;

            foreach ( InteractionInstruction interactionInstruction in _interactionInstructions )
            {
                if ( interactionInstruction.isForBranchControl )
                {
                    // The unvisited slot takes the first unvisited instruction. The visited slot
                    // takes the first instruction not placed in the unvisited slot.
                    if ( interactionInstruction.isForUnvisitedBranch && firstUnvisitedBranchControl == null )
                    {
                        firstUnvisitedBranchControl = interactionInstruction;
                    }
                    else if ( firstVisitedBranchControl == null )
                    {
                        firstVisitedBranchControl = interactionInstruction;
                    }
                    interactionInstruction.gameObject.SetActive(false);
                }
                else if ( interactionInstruction.isForBranchLink )
                {
                    if ( interactionInstruction.isForUnvisitedBranch && firstUnvisitedBranchLink == null )
                    {
                        firstUnvisitedBranchLink = interactionInstruction;
                    }
                    else if ( firstVisitedBranchLink == null )
                    {
                        firstVisitedBranchLink = interactionInstruction;
                    }
                    // Tutorial links are left out of the direction check. Any other link whose
                    // direction is not 2 (marked Up) cancels the pointing case below.
                    if(!interactionInstruction.isForTutLink)
                    {
                        if(interactionInstruction.direction == 2 /* Up */)
                        {
                            branchLinkDirectionalInstructions.Add(interactionInstruction);
                        }
                        else
                        {
                            directionalLinksAreOnlyDirection = false;
                        }
                    }
                    interactionInstruction.gameObject.SetActive(false);
                }
            }

            // When every non-tutorial link has direction 2 and at least one exists, the first one
            // is activated and pointed at the centre of their world positions' bounding box.
            // Example: (0,0), (4,2), (2,6) give (2,3).
            if(directionalLinksAreOnlyDirection && branchLinkDirectionalInstructions.Count > 0)
            {
                Single left     = Single.MaxValue;
                Single right    = Single.MinValue;
                Single bottom   = Single.MaxValue;
                Single top      = Single.MinValue;
                foreach(InteractionInstruction linkInstruction in branchLinkDirectionalInstructions)
                {
                    left    = Mathf.Min( left, linkInstruction.transform.position.x );
                    right   = Mathf.Max( right, linkInstruction.transform.position.x );
                    bottom  = Mathf.Min( bottom, linkInstruction.transform.position.y );
                    top     = Mathf.Max( top, linkInstruction.transform.position.y );
                }
                branchLinkDirectionalInstructions[0].pointTo = new Vector2( ( right + left ) * 0.5f, ( top + bottom ) * 0.5f );
                branchLinkDirectionalInstructions[0].gameObject.SetActive(true);
            }
            else if ( firstUnvisitedBranchLink != null )
            {
                firstUnvisitedBranchLink.gameObject.SetActive( true );
            }
            else if ( firstUnvisitedBranchControl != null )
            {
                firstUnvisitedBranchControl.gameObject.SetActive( true );
            }
            else if ( firstVisitedBranchLink != null )
            {
                firstVisitedBranchLink.gameObject.SetActive( true );
            }
            else if ( firstVisitedBranchControl != null )
            {
                firstVisitedBranchControl.gameObject.SetActive( true );
            }
        }
        /// <summary>
        /// Leaves only the first default-instruction entry active. It also deactivates any
        /// non-default instruction with the same caption as that entry.
        /// </summary>
        private void ActivateSingleDefaultInstruction()
        {
            InteractionInstruction firstDefaultInstruction = null;
            
            foreach ( InteractionInstruction interactionInstruction in _interactionInstructions )
            {
                if ( interactionInstruction.isForDefaultInstructions )
                {
                    if ( interactionInstruction.isForDefaultInstructions && firstDefaultInstruction == null )
                    {
                        firstDefaultInstruction = interactionInstruction;
                    }
                    else
                    {
                        interactionInstruction.gameObject.SetActive( false );
                    }
                }
            }
        
            if ( firstDefaultInstruction != null )
            {
                firstDefaultInstruction.gameObject.SetActive( true );
                foreach ( InteractionInstruction interactionInstruction in _interactionInstructions )
                {
                    if ( !interactionInstruction.isForDefaultInstructions && interactionInstruction.caption == firstDefaultInstruction.caption )
                    {
                        interactionInstruction.gameObject.SetActive( false );
                    }
                }
            }
        }
    }
}
