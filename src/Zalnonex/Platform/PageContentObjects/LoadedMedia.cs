/*
 * Builds a fixed child hierarchy in Awake: Content, then Container (the RawImage fitted to the
 * texture's aspect ratio), then Scaled Container, whose units are XML units. Start either shows a
 * texture set beforehand or adds a driver chosen from the XML and waits for it to report a
 * texture. OnReadyToShow then adds the border, callouts and controls. Ready runs one frame later
 * when there are no controls, or once the control container reports ready; it sizes the item, adds
 * the hover buttons and dispatches ready to display. The trap is released only when both the
 * driver side and the controls side have released theirs, and the transitions share one coroutine
 * slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Zalnonex.Platform.Callouts;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// A media item of a page. It chooses a LoadedMediaDriver from its media XML (@type, the file's extension, placeholders),
    /// adds it to its own GameObject and shows the driver's texture in its container, fitted to its rectangle. Controls and
    /// callouts of the media lie over the texture; zoom, print and alt text buttons appear on hover.
    /// </summary>
    public class LoadedMedia : PageContentObject, ISizeLimited, IInstructable, ITrappable, IPausable, IBranchingHighlight, IBranchingControls, IBranchingZonepop, IPointerEnterHandler, IPointerExitHandler
    {
        public const string IS_FOR_SCREENSHOT_ATTRIBUTE_NAME = "is_for_screenshot";

        /// <summary>
        /// AddDriver compares these lists against Path.GetExtension lower-cased, so entries must be
        /// lower case and keep their leading dot. For example, "Photo.JPG" gives ".jpg" and
        /// matches. An extension found in neither list that is also not ".svg" gets the
        /// not-implemented driver.
        /// </summary>
        private static readonly string[] RASTER_EXTENSIONS = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tga" };
        private static readonly string[] VIDEO_EXTENSIONS = { ".mp4", ".mjpg", ".mov", ".m4v", ".webm" };

        /// <summary>
        /// Both paths must be set before VerifyDependencies runs. AddDriver combines the graphics
        /// path with the file name, and Inject hands both paths to every driver it sets up.
        /// </summary>
        private string _graphicsPath;
        private string _xmlsPath;
        /// <summary>
        /// Left null until a caller sets them. AddButtons compares each with "== true", so an unset
        /// permission counts as not allowed.
        /// </summary>
        private bool? _allowShowAltText;
        private bool? _allowPrint;
        private bool? _allowZoom;
        /// <summary>
        /// These values are remembered because the control and callout containers may not exist yet
        /// when they are set. AddControls and AddCallouts copy them in when they create the
        /// containers.
        /// </summary>
        private bool _enableControls = true;
        private bool _showCallouts = true;
        private bool _showBorder;
        private bool _paused;
        private float _alpha = 1f;
        private string _id = "";
        /// <summary>
        /// Set by the texture setter before Start, in which case no driver is added, or by each
        /// OnDriverReadyToDisplay. While it is null, textureSize is zero and aspectRatio is 1.
        /// </summary>
        private Texture _texture;
        /// <summary>
        /// Owned by this item. Each ApplyBlur destroys the previous one before making a new one,
        /// and OnDestroy destroys the last one.
        /// </summary>
        private Texture2D _blurredTexture;
        /// <summary>
        /// Set once, in OnReadyToShow. It turns on the per-frame scaling in LateUpdate and keeps
        /// later driver ready events from repeating the border, callout and control setup.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// The trap is released only when both flags are true. A side that has nothing to wait for
        /// sets its own flag: a preset texture sets the driver flag, and media without controls set
        /// the controls flag.
        /// </summary>
        private bool _driverTrapReleased;
        private bool _controlsTrapReleased;

        private LoadedMediaDriver _loadedMediaDriverComponent;
        private GameObject _content;
        private GameObject _container;
        private RawImage _containerRawImageComponent;
        private AspectRatioFitterForLoadedMedia _aspectRatioFitterForLoadedMediaComponent;
        private GameObject _scaledContainer;
        private GameObject _background;
        private GameObject _buttons;
        private ControlContainer _controlContainerComponent;
        private CalloutContainer _calloutContainerComponent;
        /// <summary>
        /// Only one transition runs at a time. _endTransition holds the action that puts the
        /// running transition in its final state, whether it finishes or is cut short.
        /// </summary>
        private Coroutine _transition;
        private Action _endTransition;

        #region Events
        /// <summary>
        /// Each event keeps a private backing field behind public add and remove accessors, so
        /// OnDestroy can drop every subscriber by setting the field to null.
        /// </summary>
        private event Action<Control> _onControlClickBranch;
        public event Action<Control> OnControlClickBranch { add { _onControlClickBranch += value; } remove { _onControlClickBranch -= value; } }

        private event Action<Control> _onControlEnterBranch;
        public event Action<Control> OnControlEnterBranch { add { _onControlEnterBranch += value; } remove { _onControlEnterBranch -= value; } }

        private event Action<Control> _onControlExitBranch;
        public event Action<Control> OnControlExitBranch { add { _onControlExitBranch += value; } remove { _onControlExitBranch -= value; } }

        private event Action<XmlNode, Rect> _onRequestZoompopOpen;
        public event Action<XmlNode, Rect> OnRequestZoompopOpen { add { _onRequestZoompopOpen += value; } remove { _onRequestZoompopOpen -= value; } }

        private event Action _onRequestZoompopClose;
        public event Action OnRequestZoompopClose { add { _onRequestZoompopClose += value; } remove { _onRequestZoompopClose -= value; } }

        private event Action<Control> _onControlClickHotspot;
        public event Action<Control> OnControlClickHotspot { add { _onControlClickHotspot += value; } remove { _onControlClickHotspot -= value; } }

        private event Action<Control> _onControlClickNext;
        public event Action<Control> OnControlClickNext { add { _onControlClickNext += value; } remove { _onControlClickNext -= value; } }

        private event Action<Control> _onControlClickPrevious;
        public event Action<Control> OnControlClickPrevious { add { _onControlClickPrevious += value; } remove { _onControlClickPrevious -= value; } }

        private event Action<Control> _onControlClickJump;
        public event Action<Control> OnControlClickJump { add { _onControlClickJump += value; } remove { _onControlClickJump -= value; } }

        private event Action<ITrappable> _onTrapReleased;
        public event Action<ITrappable> OnTrapReleased { add { _onTrapReleased += value; } remove { _onTrapReleased -= value; } }
        #endregion

        #region Public Properties
        public string graphicsPath
        {
            set { _graphicsPath = value; }
        }

        public string xmlsPath
        {
            set { _xmlsPath = value; }
        }

        public bool allowShowAltText
        {
            set { _allowShowAltText = value; }
        }

        public bool allowPrint
        {
            set { _allowPrint = value; }
        }

        public bool allowZoom
        {
            set { _allowZoom = value; }
        }

        /// <summary>
        /// Forwarded at once if the control container already exists; otherwise AddControls applies
        /// the stored value when it creates the container.
        /// </summary>
        public bool enableControls
        {
            set
            {
                _enableControls = value;
                if (_controlContainerComponent != null)
                {
                    _controlContainerComponent.enableControls = value;
                }
            }
        }

        public bool showCallouts
        {
            set
            {
                _showCallouts = value;
                if (_calloutContainerComponent != null)
                {
                    _calloutContainerComponent.visible = value;
                }
            }
        }

        public bool showBorder
        {
            set { _showBorder = value; }
        }

        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Forwarded to every LoadedMediaDriver component on this GameObject. That includes the
        /// zoompan and focus zoom add-ons, which Inject also sets up as drivers.
        /// </summary>
        public bool paused
        {
            get { return _paused; }
            set
            {
                _paused = value;
                foreach (LoadedMediaDriver driver in GetComponents<LoadedMediaDriver>())
                {
                    driver.paused = value;
                }
            }
        }

        /// <summary>
        /// The texture shown. Set before Start, it is shown as it is and no driver is chosen.
        /// </summary>
        public Texture texture
        {
            get { return _texture; }
            set
            {
                _texture = value;
                _containerRawImageComponent.texture = value;
            }
        }

        public Material material
        {
            get { return _containerRawImageComponent.material; }
            set { _containerRawImageComponent.material = value; }
        }

        /// <summary>
        /// Opacity of the texture (the item as a whole is shown and hidden through visible).
        /// </summary>
        public float alpha
        {
            get { return _alpha; }
            set
            {
                _alpha = value;
                Color color = _containerRawImageComponent.color;
                color.a = value;
                _containerRawImageComponent.color = color;
            }
        }

        /// <summary>
        /// Size of the media in the units of its XML (controls and callouts are placed in these): @width and @height when set, else the texture's.
        /// </summary>
        public Vector2 textureSize
        {
            // Worked example: a texture of 800 by 600 with only @width = 400 gives 400 by 400 ×
            // 600 / 800 = 300, so the texture's proportions are kept. When both attributes are set
            // they are used as given, even if the proportions differ.
            get
            {
                if (_texture == null)
                {
                    return Vector2.zero;
                }
                float width = xml.GetFloat("@width", 0f);
                float height = xml.GetFloat("@height", 0f);
                if (width > 0f && height > 0f)
                {
                    return new Vector2(width, height);
                }
                if (width > 0f)
                {
                    return new Vector2(width, width * _texture.height / _texture.width);
                }
                if (height > 0f)
                {
                    return new Vector2(height * _texture.width / _texture.height, height);
                }
                return new Vector2(_texture.width, _texture.height);
            }
        }

        /// <summary>
        /// Largest size to show the media at, in canvas units (twice the XML units), border included.
        /// </summary>
        public Vector2 maxSize
        {
            // Worked example: a textureSize of 400 by 300 with a border padding of 10 gives 820 by
            // 620. The padding is added twice because AddBorder insets the content on both sides.
            get { return textureSize * 2f + new Vector2(borderPaddingHorizontal, borderPaddingVertical); }
        }

        public float aspectRatio
        {
            get
            {
                Vector2 size = textureSize;
                // Falls back to 1 when the height is zero, which covers a missing texture.
                // OnReadyToShow passes this value to the aspect ratio fitter.
                return size.y > 0f ? size.x / size.y : 1f;
            }
        }

        /// <summary>
        /// Preferred size of what the driver put in the container.
        /// </summary>
        public Vector2 contentSize
        {
            get
            {
                Vector2 size = Vector2.zero;
                // Takes the largest preferred width and the largest preferred height separately,
                // so the result can pair one child's width with another child's height. Children
                // without a RectTransform are skipped, and an empty container gives zero.
                foreach (Transform child in _container.transform)
                {
                    if (child is RectTransform childRectTransform)
                    {
                        size.x = Mathf.Max(size.x, LayoutUtility.GetPreferredWidth(childRectTransform));
                        size.y = Mathf.Max(size.y, LayoutUtility.GetPreferredHeight(childRectTransform));
                    }
                }
                return size;
            }
        }

        public RectTransform rectTransform
        {
            get { return rectTransformComponent; }
        }

        /// <summary>
        /// Scale of the container that holds items placed in XML units (AddToScaledContainer).
        /// </summary>
        public Vector2 scaledContainerScale
        {
            get
            {
                // Recomputes the scale first, so the value is current even before LateUpdate has
                // run in this frame.
                UpdateScaledContainer();
                return _scaledContainer.transform.localScale;
            }
        }

        public float borderPaddingHorizontal
        {
            // Zero when no border is shown. Otherwise it is the padding on both sides; AddBorder
            // insets the content by the same amount.
            get { return _showBorder ? borderPadding * 2f : 0f; }
        }

        public float borderPaddingVertical
        {
            get { return _showBorder ? borderPadding * 2f : 0f; }
        }

        /// <summary>
        /// Media placed with @x or @y floats over the others rather than taking part in the layout.
        /// </summary>
        public bool isFloated
        {
            // Inject passes this flag to the driver.
            get { return xml.NodeHasValue("@x") || xml.NodeHasValue("@y"); }
        }

        public AspectRatioFitterForLoadedMedia aspectRatioFitterForLoadedMediaComponent
        {
            get { return _aspectRatioFitterForLoadedMediaComponent; }
        }

        private float borderPadding
        {
            get { return localThemeXml.GetFloat("border/padding", 0f); }
        }

        private bool isForScreenshot
        {
            get { return xml.GetBool("@" + IS_FOR_SCREENSHOT_ATTRIBUTE_NAME, false); }
        }
        #endregion

        #region Unity callbacks
        /// <summary>
        /// Both paths must be set by whoever creates the item before this check runs, or the
        /// contract fails.
        /// </summary>
        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();

            Contract.Requires(_graphicsPath != null, "_graphicsPath is not null");
            Contract.Requires(_xmlsPath != null, "_xmlsPath is not null");
        }

        protected override void Awake()
        {
            base.Awake();

            // The content (inside the border, if any) holds the container, fitted to the texture, and the controls and callouts over it.
            _content = MakeStretchedChild("Content", gameObject);
            // The container fills the content, and the fitter then shrinks it to the texture's
            // aspect ratio inside it. The ratio itself is only set in OnReadyToShow.
            _container = MakeStretchedChild("Container", _content);
            _containerRawImageComponent = _container.AddComponent<RawImage>();
            _aspectRatioFitterForLoadedMediaComponent = _container.AddComponent<AspectRatioFitterForLoadedMedia>();
            _aspectRatioFitterForLoadedMediaComponent.aspectMode = AspectRatioFitterForLoadedMedia.AspectMode.FitInParent;

            // Anchored at the container's top left corner with zero size. UpdateScaledContainer
            // scales it so that items placed in XML units land on the right spot of the picture.
            _scaledContainer = new GameObject("Scaled Container");
            _scaledContainer.transform.SetParent(_container.transform, false);
            RectTransform scaledContainerRectTransform = _scaledContainer.AddComponent<RectTransform>();
            scaledContainerRectTransform.anchorMin = new Vector2(0f, 1f);
            scaledContainerRectTransform.anchorMax = new Vector2(0f, 1f);
            scaledContainerRectTransform.sizeDelta = new Vector2(0f, 0f);
        }

        protected override void Start()
        {
            base.Start();

            // Registered before the driver is chosen, so the accessible entry exists even when the
            // media fails to load.
            gameObject.AddAccessible(IAccessible.ObjectType.Image, xml);

            // A texture set before Start is shown as it is. With no driver to wait for, the driver
            // side of the trap counts as released and setup continues at once.
            if (_texture != null)
            {
                _driverTrapReleased = true;
                OnReadyToShow();
                return;
            }

            // Inject must set the driver's XML, paths and container before the driver starts,
            // because those are what it loads from. The listeners then route its ready, trap and
            // control events through this item.
            _loadedMediaDriverComponent = AddDriver();
            Inject(_loadedMediaDriverComponent, DriverThemeXml());
            _loadedMediaDriverComponent.OnReadyToDisplay += OnDriverReadyToDisplay;
            _loadedMediaDriverComponent.OnTrapReleased += OnDriverTrapReleased;
            _loadedMediaDriverComponent.OnControlClickBranch += OnControlClick;
            _loadedMediaDriverComponent.OnControlEnterBranch += OnControlEnter;
            _loadedMediaDriverComponent.OnControlExitBranch += OnControlExit;
            _loadedMediaDriverComponent.OnInstructionsRequested += OnInstructionsRequestedListener;

            // Under a zoom-pan or zoom-pop parent, a zoompan component is added beside the chosen
            // driver. Its zoompop open and close requests are passed on through this item's own
            // events, and the null-conditional calls mean nothing happens when no one listens.
            string interactionType = xml.ParentNode != null ? xml.ParentNode.GetInteractionType() : "";
            if (interactionType == PageInteractionTypeValue.ZOOM_PAN || interactionType == PageInteractionTypeValue.ZOOM_POP)
            {
                LoadedMediaDriverZoompan zoompan = gameObject.AddComponent<LoadedMediaDriverZoompan>();
                zoompan.isZoompop = interactionType == PageInteractionTypeValue.ZOOM_POP;
                zoompan.OnRequestZoompopOpen += (branch, targetRectangle) => _onRequestZoompopOpen?.Invoke(branch, targetRectangle);
                zoompan.OnRequestZoompopClose += () => _onRequestZoompopClose?.Invoke();
                Inject(zoompan, localThemeXml.SelectSingleNode("zoompan"));
            }
        }

        /// <summary>
        /// After the media is ready, the scaled container is kept matched to the container's width
        /// every frame, because layout can resize the container at any time.
        /// </summary>
        private void LateUpdate()
        {
            if (_ready)
            {
                UpdateScaledContainer();
            }
        }

        /// <summary>
        /// Drops all event subscribers and destroys the blurred texture. The texture shown
        /// otherwise comes from the driver or the caller and is left alone here.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            _onControlClickBranch = null;
            _onControlEnterBranch = null;
            _onControlExitBranch = null;
            _onControlClickHotspot = null;
            _onControlClickNext = null;
            _onControlClickPrevious = null;
            _onControlClickJump = null;
            _onTrapReleased = null;
            _blurredTexture.DestroySafe();
        }

        /// <summary>
        /// The minimum is zero so a layout can shrink the media, and the preferred size is maxSize
        /// (twice the XML size plus the border) in both directions.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            minWidth = 0f;
            preferredWidth = maxSize.x;
        }

        public override void CalculateLayoutInputVertical()
        {
            minHeight = 0f;
            preferredHeight = maxSize.y;
        }

        /// <summary>
        /// Starts a playable component (such as video) on its own only when it asks for auto-start,
        /// screenshot mode is off, and no enclosing media's driver has said it handles auto-start
        /// itself.
        /// </summary>
        protected override void FadeInComplete()
        {
            base.FadeInComplete();

            IPlayable playable = GetComponent<IPlayable>();
            if (playable != null && playable.autoStart && !PlatformSettings.screenshotMode && !isAutoStartHandledAbove)
            {
                playable.Play();
            }
        }
        #endregion

        #region Driver
        // Chooses the driver: placeholders by their file name, then by @type, else by the file's extension. A file of the
        // graphics folder that is not there gives the error driver; an unknown type or extension, the not-implemented one.
        private LoadedMediaDriver AddDriver()
        {
            string type = xml.GetString("@type");
            string file = xml.GetString("file");

            // A picflip driver is added only when neither this GameObject nor any ancestor already
            // has one. It takes the parent node as its XML (see Inject), so it drives the whole
            // flip group.
            if (xml.ParentNode != null && xml.ParentNode.GetInteractionType().IsFlipType() && GetComponentInParent<LoadedMediaDriverPicflip>() == null)
            {
                return gameObject.AddComponent<LoadedMediaDriverPicflip>();
            }
            // Placeholder file names are checked before @type, so a placeholder file gets the
            // placeholder driver whatever its type.
            if (file == LoadedMediaDriverPlaceholder.PLACEHOLDER_FILE_NAME || file.StartsWith(LoadedMediaDriverPlaceholder.PLACEHOLDER_PREFIX))
            {
                return gameObject.AddComponent<LoadedMediaDriverPlaceholder>();
            }
            switch (type)
            {
                case "formula": return gameObject.AddComponent<LoadedMediaDriverFormula>();
                case "slideshow": return gameObject.AddComponent<LoadedMediaDriverSlideshow>();
                case "tabs": return gameObject.AddComponent<LoadedMediaDriverTabs>();
                case "collage": return gameObject.AddComponent<LoadedMediaDriverCollage>();
                case "xray": return gameObject.AddComponent<LoadedMediaDriverXray>();
                case "reveal": return gameObject.AddComponent<LoadedMediaDriverReveal>();
                case "table": return gameObject.AddComponent<LoadedMediaDriverTable>();
                case "interaction": return gameObject.AddComponent<LoadedMediaDriverInteraction>();
                case "qr": return gameObject.AddComponent<LoadedMediaDriverQRCode>();
                case "3d": return gameObject.AddComponent<LoadedMediaDriver3D>();
                case "blank":
                case "reference": return gameObject.AddComponent<LoadedMediaDriverBlank>();
                // An empty @type falls through to the choice by extension; any other unlisted type
                // gets the not-implemented driver.
                case "": break;
                default: return gameObject.AddComponent<LoadedMediaDriverNotImplemented>();
            }

            string extension = Path.GetExtension(file).ToLowerInvariant();
            bool isRaster = Array.IndexOf(RASTER_EXTENSIONS, extension) >= 0;
            bool isVideo = Array.IndexOf(VIDEO_EXTENSIONS, extension) >= 0;
            if (!isRaster && !isVideo && extension != ".svg")
            {
                return gameObject.AddComponent<LoadedMediaDriverNotImplemented>();
            }
            string path = Path.Combine(_graphicsPath, file);
            // Paths containing "://" skip the file check and are handed straight to the raster,
            // video or SVG driver. A local file that is missing gets the error driver, which shows
            // the file name and message set on it.
            if (!path.Contains("://") && !File.Exists(path))
            {
                LoadedMediaDriverError error = gameObject.AddComponent<LoadedMediaDriverError>();
                error.fileName = file;
                error.message = "File not found.";
                return error;
            }
            if (isRaster)
            {
                return gameObject.AddComponent<LoadedMediaDriverRaster>();
            }
            if (isVideo)
            {
                return gameObject.AddComponent<LoadedMediaDriverVideo>();
            }
            return gameObject.AddComponent<LoadedMediaDriverSvg>();
        }

        // The theme node of the driver: template_component/content/formula for formulas, else the graphic node's child named after the type.
        private XmlNode DriverThemeXml()
        {
            // The formula driver takes its theme from the full theme rather than from this
            // graphic's local theme node.
            if (_loadedMediaDriverComponent is LoadedMediaDriverFormula)
            {
                return fullThemeXml.SelectSingleNode("template_component/content/formula");
            }
            string type = xml.GetString("@type");
            // Matches the child element by local name, so a @type of "slideshow" selects the local
            // theme's "slideshow" element. A missing element falls back to the whole local theme.
            XmlNode node = type != "" ? localThemeXml.SelectSingleNode("*[local-name()='" + type + "']") : null;
            return node != null ? node : localThemeXml;
        }

        private void Inject(LoadedMediaDriver driver, XmlNode driverThemeXml)
        {
            driver.fullThemeXml = fullThemeXml;
            driver.localThemeXml = driverThemeXml != null ? driverThemeXml : localThemeXml;
            // A picflip driver reads the parent node, the flip group, instead of this media's
            // node; every other driver reads this media's own XML.
            driver.xml = driver is LoadedMediaDriverPicflip ? xml.ParentNode : xml;
            driver.graphicsPath = _graphicsPath;
            driver.xmlsPath = _xmlsPath;
            driver.container = _container;
            driver.isFloated = isFloated;
            driver.isFullscreenLayout = transform.IsContainedInFullscreenPage();
        }

        private void OnDriverReadyToDisplay(LoadedMediaDriver target)
        {
            // Each ready event from the driver replaces the texture shown. Only the first one sets
            // up the rest of the media.
            _texture = target.texture;
            _containerRawImageComponent.texture = _texture;
            if (!_ready)
            {
                // The focus zoom add-on is added only after the texture is known, because it sizes
                // its zoom from that texture.
                if (LoadedMediaDriverFocusZoom.HasFocusControl(xml))
                {
                    Inject(gameObject.AddComponent<LoadedMediaDriverFocusZoom>(), localThemeXml); // it sizes its zoom from the texture
                }
                OnReadyToShow();
            }
        }

        private void OnDriverTrapReleased(ITrappable target)
        {
            _driverTrapReleased = true;
            CheckTrapReleased();
        }

        // The texture is known: lay the controls and callouts over it; once they have started, the media is ready.
        private void OnReadyToShow()
        {
            // Also called directly from Start for a preset texture. The aspect ratio is set here
            // because it needs textureSize, which needs the texture.
            _ready = true;
            _aspectRatioFitterForLoadedMediaComponent.aspectRatio = aspectRatio;
            if (_showBorder)
            {
                AddBorder();
            }
            AddCallouts();
            // Without controls there is nothing to wait for: the controls side of the trap is
            // released and Ready runs one frame later. With controls, Ready waits for the control
            // container's ready event instead.
            if (!AddControls())
            {
                _controlsTrapReleased = true;
                CheckTrapReleased();
                StartCoroutine(ReadyNextFrame());
            }
        }

        /// <summary>
        /// Waiting one frame lets the callouts and the aspect ratio fitter start before the size
        /// change in Ready reaches them.
        /// </summary>
        private IEnumerator ReadyNextFrame()
        {
            yield return null;
            Ready();
        }

        // Sized now, the media's change reaches the controls and callouts, which follow the container from their start on.
        private void Ready()
        {
            // Only an item anchored at a single point gets an explicit size, here maxSize. A
            // stretched item takes its size from its parent.
            if (rectTransformComponent.anchorMin == rectTransformComponent.anchorMax)
            {
                rectTransformComponent.sizeDelta = maxSize;
            }
            if (!isForScreenshot)
            {
                AddButtons();
            }
            LayoutRebuilder.MarkLayoutForRebuild(rectTransformComponent);
            DispatchReadyToDisplay();
        }

        // Whether a driver of a media that holds this one starts its videos itself.
        private bool isAutoStartHandledAbove
        {
            // Starts at the parent, so a driver on this item's own GameObject does not count. It
            // returns true at the first ancestor whose driver reports willHandleAutoStart.
            get
            {
                Transform parent = transform.parent;
                while (parent != null)
                {
                    LoadedMediaDriver driver = parent.GetComponent<LoadedMediaDriver>();
                    if (driver != null && driver.willHandleAutoStart)
                    {
                        return true;
                    }
                    parent = parent.parent;
                }
                return false;
            }
        }
        #endregion

        #region Controls and callouts
        private bool AddControls()
        {
            // Returns false when there are no control or zonePopItem nodes; OnReadyToShow then
            // releases the controls side of the trap itself.
            if (xml.SelectNodes("control").Count + xml.SelectNodes("zonePopItem").Count == 0)
            {
                return false;
            }
            GameObject controlContainer = new GameObject("Control Container");
            controlContainer.transform.SetParent(_content.transform, false);
            _controlContainerComponent = controlContainer.AddComponent<ControlContainer>();
            _controlContainerComponent.fullThemeXml = fullThemeXml;
            _controlContainerComponent.localThemeXml = localThemeXml.SelectSingleNode("control_container");
            _controlContainerComponent.xml = xml;
            // Controls are placed in XML units against textureSize and follow the container's
            // rectangle. Play and stop go to any IPlayable on this GameObject, while pause reaches
            // only a video driver.
            _controlContainerComponent.originalWidth = textureSize.x;
            _controlContainerComponent.originalHeight = textureSize.y;
            _controlContainerComponent.transformToMatch = (RectTransform)_container.transform;
            _controlContainerComponent.loadedMediaComponent = this;
            _controlContainerComponent.enableControls = _enableControls;
            _controlContainerComponent.OnReadyToDisplay += OnControlContainerReadyToDisplay;
            _controlContainerComponent.OnTrapReleased += OnControlContainerTrapReleased;
            _controlContainerComponent.OnClickBranch += OnControlClick;
            _controlContainerComponent.OnEnterBranch += OnControlEnter;
            _controlContainerComponent.OnExitBranch += OnControlExit;
            _controlContainerComponent.OnClickHotspot += target => Dispatch(_onControlClickHotspot, target);
            _controlContainerComponent.OnClickNext += target => Dispatch(_onControlClickNext, target);
            _controlContainerComponent.OnClickPrevious += target => Dispatch(_onControlClickPrevious, target);
            _controlContainerComponent.OnClickJump += target => Dispatch(_onControlClickJump, target);
            _controlContainerComponent.OnClickPlay += target => GetComponent<IPlayable>()?.Play();
            _controlContainerComponent.OnClickPause += target => GetComponent<LoadedMediaDriverVideo>()?.Pause();
            _controlContainerComponent.OnClickStop += target => GetComponent<IPlayable>()?.Stop();
            return true;
        }

        private void AddCallouts()
        {
            // Callouts are created only when the XML has at least one labels node. They take the
            // local theme as a whole and follow the container just as the controls do.
            if (xml.SelectNodes("labels").Count == 0)
            {
                return;
            }
            GameObject calloutContainer = new GameObject("Callout Container");
            calloutContainer.transform.SetParent(_content.transform, false);
            _calloutContainerComponent = calloutContainer.AddComponent<CalloutContainer>();
            _calloutContainerComponent.fullThemeXml = fullThemeXml;
            _calloutContainerComponent.localThemeXml = localThemeXml;
            _calloutContainerComponent.xml = xml;
            _calloutContainerComponent.originalWidth = textureSize.x;
            _calloutContainerComponent.originalHeight = textureSize.y;
            _calloutContainerComponent.transformToMatch = (RectTransform)_container.transform;
            _calloutContainerComponent.visible = _showCallouts;
        }

        private void OnControlContainerReadyToDisplay(ControlContainer target)
        {
            Ready();
        }

        private void OnControlContainerTrapReleased(ITrappable target)
        {
            _controlsTrapReleased = true;
            CheckTrapReleased();
        }

        /// <summary>
        /// Both sides must have released before the media releases its own trap.
        /// </summary>
        private void CheckTrapReleased()
        {
            if (_driverTrapReleased && _controlsTrapReleased)
            {
                ReleaseTrap();
            }
        }

        /// <summary>
        /// Releases the trap of the media (the driver's and the controls' alike).
        /// </summary>
        public void ReleaseTrap()
        {
            // The handler list is taken and cleared before it is invoked. Each subscriber is
            // therefore called at most once, and a later release does nothing unless someone
            // subscribes again.
            _driverTrapReleased = true;
            _controlsTrapReleased = true;
            Action<ITrappable> onTrapReleased = _onTrapReleased;
            _onTrapReleased = null;
            if (onTrapReleased != null)
            {
                onTrapReleased(this);
            }
        }

        private void OnControlClick(Control target)
        {
            Dispatch(_onControlClickBranch, target);
        }

        private void OnControlEnter(Control target)
        {
            Dispatch(_onControlEnterBranch, target);
        }

        private void OnControlExit(Control target)
        {
            Dispatch(_onControlExitBranch, target);
        }

        /// <summary>
        /// Invokes the handlers only when there are any, so control events with no subscribers are
        /// simply dropped.
        /// </summary>
        private static void Dispatch(Action<Control> handlers, Control target)
        {
            if (handlers != null)
            {
                handlers(target);
            }
        }

        /// <summary>
        /// The change is passed to both the callout container and the driver, whichever of them
        /// exist, since either may draw labels.
        /// </summary>
        public void ModifyCallout(string labelName, string labelValue = null, string labelTextColor = null)
        {
            if (_calloutContainerComponent != null)
            {
                _calloutContainerComponent.ModifyCallout(labelName, labelValue, labelTextColor);
            }
            if (_loadedMediaDriverComponent != null)
            {
                _loadedMediaDriverComponent.ModifyCallout(labelName, labelValue, labelTextColor);
            }
        }

        // The driver and the add-ons beside it that take part in branching, and the control and callout containers.
        private List<T> BranchingParts<T>() where T : class
        {
            var parts = new List<T>();
            foreach (Component component in GetComponents<LoadedMediaDriver>())
            {
                if (component is T part)
                {
                    parts.Add(part);
                }
            }
            if (_controlContainerComponent is T controls)
            {
                parts.Add(controls);
            }
            if (_calloutContainerComponent is T callouts)
            {
                parts.Add(callouts);
            }
            return parts;
        }

        public void HighlightBranch(int branchNumber, bool respondingToControl)
        {
            foreach (IBranchingHighlight part in BranchingParts<IBranchingHighlight>())
            {
                part.HighlightBranch(branchNumber, respondingToControl);
            }
        }

        public void UnhighlightAllBranches()
        {
            foreach (IBranchingHighlight part in BranchingParts<IBranchingHighlight>())
            {
                part.UnhighlightAllBranches();
            }
        }

        public bool HasControlForBranch(int branchNumber)
        {
            foreach (IBranchingControls part in BranchingParts<IBranchingControls>())
            {
                if (part.HasControlForBranch(branchNumber))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the rectangle from the first part that has a control for the branch, or
        /// Rect.zero when none does.
        /// </summary>
        public Rect ControlRectBranch(int branchNumber)
        {
            foreach (IBranchingControls part in BranchingParts<IBranchingControls>())
            {
                if (part.HasControlForBranch(branchNumber))
                {
                    return part.ControlRectBranch(branchNumber);
                }
            }
            return Rect.zero;
        }

        /// <summary>
        /// Gathers the matching controls from every part, not just the first one, so the list can
        /// combine controls from the driver and the control container.
        /// </summary>
        public List<Control> ControlsForBranch(int branchNumber)
        {
            var controls = new List<Control>();
            foreach (IBranchingControls part in BranchingParts<IBranchingControls>())
            {
                controls.AddRange(part.ControlsForBranch(branchNumber));
            }
            return controls;
        }

        public void ShowZonePopThrobber(int branchNumber)
        {
            foreach (IBranchingZonepop part in BranchingParts<IBranchingZonepop>())
            {
                part.ShowZonePopThrobber(branchNumber);
            }
        }

        public void HideAllZonepopThrobbers()
        {
            foreach (IBranchingZonepop part in BranchingParts<IBranchingZonepop>())
            {
                part.HideAllZonepopThrobbers();
            }
        }

        public void ShowAllZonepopThrobbers(bool allowRandomNavigation)
        {
            foreach (IBranchingZonepop part in BranchingParts<IBranchingZonepop>())
            {
                part.ShowAllZonepopThrobbers(allowRandomNavigation);
            }
        }
        #endregion

        #region IInstructable
        public bool requiresInteractionIcon
        {
            get
            {
                return (_loadedMediaDriverComponent != null && _loadedMediaDriverComponent.requiresInteractionIcon)
                    || (_controlContainerComponent != null && _controlContainerComponent.requiresInteractionIcon);
            }
        }

        /// <summary>
        /// Instructions from the driver come before those from the control container; either is
        /// skipped when it does not exist.
        /// </summary>
        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            var interactionInstructions = new List<InteractionInstruction>();
            if (_loadedMediaDriverComponent != null)
            {
                interactionInstructions.AddRange(_loadedMediaDriverComponent.GetInteractionInstructions(mainInstructionText));
            }
            if (_controlContainerComponent != null)
            {
                interactionInstructions.AddRange(_controlContainerComponent.GetInteractionInstructions(mainInstructionText));
            }
            return interactionInstructions;
        }
        #endregion

        #region Appearance
        public void AddToScaledContainer(GameObject item)
        {
            item.transform.SetParent(_scaledContainer.transform, false);
            gameObject.AddOrGetComponent<UserInterface.InputEventProcessors.KeyboardControl.KeyboardNavigationIgnorer>(); // a click on an item in the picture focuses the item, not the picture
        }

        // The scaled container sits at the top left corner of the texture; one of its units is one XML unit of the media.
        private void UpdateScaledContainer()
        {
            // Worked example: a container 800 wide showing a texture whose XML width is 400 gives
            // a scale of 2, so one XML unit is two canvas units. With no width or texture yet, the
            // scale stays at 1. The scale is written only when it changes.
            float width = ((RectTransform)_container.transform).rect.width;
            float scale = textureSize.x > 0f && width > 0f ? width / textureSize.x : 1f;
            if (_scaledContainer.transform.localScale.x != scale)
            {
                _scaledContainer.transform.localScale = new Vector3(scale, scale, 1f);
            }
        }

        public void AddBackground(Color color)
        {
            // The background is created once, as the first sibling so it draws behind everything,
            // and takes no raycasts. Later calls only change its colour.
            if (_background == null)
            {
                _background = MakeStretchedChild("Background", gameObject);
                _background.AddComponent<RawImage>().raycastTarget = false;
                _background.transform.SetAsFirstSibling();
            }
            _background.GetComponent<RawImage>().color = color;
        }

        private void AddBorder()
        {
            // The border is drawn behind the content as the first sibling. The content is inset by
            // the padding on every side, matching the two paddings that maxSize adds.
            GameObject border = MakeStretchedChild("Border", gameObject);
            border.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("border/raw_image_rounded")).raycastTarget = false;
            border.transform.SetAsFirstSibling();
            RectTransform contentRectTransform = (RectTransform)_content.transform;
            contentRectTransform.offsetMin = new Vector2(borderPadding, borderPadding);
            contentRectTransform.offsetMax = new Vector2(-borderPadding, -borderPadding);
        }

        /// <summary>
        /// Zero sizeDelta with anchors at 0 and 1 makes the child fill its parent exactly.
        /// </summary>
        private static GameObject MakeStretchedChild(string name, GameObject parent)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            RectTransform childRectTransform = child.AddComponent<RectTransform>();
            childRectTransform.anchorMin = new Vector2(0f, 0f);
            childRectTransform.anchorMax = new Vector2(1f, 1f);
            childRectTransform.sizeDelta = new Vector2(0f, 0f);
            return child;
        }

        /// <summary>
        /// Shows the texture blurred; the strength is the size of the blur in texels (0 shows it sharp).
        /// </summary>
        public void ApplyBlur(float strength)
        {
            _blurredTexture.DestroySafe();
            _blurredTexture = null;
            Texture2D source = _texture as Texture2D;
            if (source == null || strength <= 0f)
            {
                _containerRawImageComponent.texture = _texture;
                return;
            }
            // Averaged down in blocks, then drawn stretched to full size: the lost detail is the blur.
            int block = Mathf.Max(1, Mathf.RoundToInt(1f + strength));
            // Worked example: a strength of 3 gives blocks of 4, so 1024 by 768 becomes 256 by
            // 192. A strength of 0.4 rounds to blocks of 1, which gives an unblurred copy.
            // Dividing with the floor drops leftover edge pixels when the size is not a multiple
            // of the block.
            int width = Mathf.Max(1, source.width / block);
            int height = Mathf.Max(1, source.height / block);
            Color[] sourcePixels = source.GetPixels();
            var pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color sum = Color.clear;
                    int count = 0;
                    // The loops are clamped to the source's size. A source narrower than one
                    // block, such as 3 pixels wide with blocks of 4, still gives one pixel
                    // averaged over its 3 columns, because count holds the real number of pixels
                    // added.
                    for (int sy = y * block; sy < Mathf.Min(source.height, (y + 1) * block); sy++)
                    {
                        for (int sx = x * block; sx < Mathf.Min(source.width, (x + 1) * block); sx++)
                        {
                            sum += sourcePixels[sy * source.width + sx];
                            count++;
                        }
                    }
                    pixels[y * width + x] = sum / count;
                }
            }
            // Made without mipmaps and with clamping, so the stretched low-resolution image does
            // not wrap its edges across to the other side. Only the displayed texture changes;
            // _texture keeps the sharp original for later calls.
            _blurredTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            _blurredTexture.wrapMode = TextureWrapMode.Clamp;
            _blurredTexture.SetPixels(pixels);
            _blurredTexture.Apply();
            _containerRawImageComponent.texture = _blurredTexture;
        }

        /// <summary>
        /// The texture a page takes its background colours from: the first image of a media made of several.
        /// </summary>
        public Texture GetTextureForBackgroundFill()
        {
            // For a media made of several images, this recurses into the first one and returns
            // null when there is none. Any other driver gives this item's own texture.
            LoadedMediaDriverMultiImage multiImage = _loadedMediaDriverComponent as LoadedMediaDriverMultiImage;
            if (multiImage != null)
            {
                LoadedMedia firstImage = multiImage.GetFirstImage();
                return firstImage != null ? firstImage.GetTextureForBackgroundFill() : null;
            }
            return _texture;
        }
        #endregion

        #region Buttons
        private bool hasAltText
        {
            // True when any of the label, value or hint accessibility texts is non-empty.
            get { return xml.GetAccessibilityLabelText() != "" || xml.GetAccessibilityValueText() != "" || xml.GetAccessibilityHintText() != ""; }
        }

        // Zoom, print and alt text buttons on the top right corner, above the media's own controls, shown while the pointer is over the media.
        private void AddButtons()
        {
            // Print is offered only in the Windows player, and a permission never set counts as
            // not allowed. No buttons are built when nothing is allowed or the theme has no
            // buttons node.
            bool zoom = _allowZoom == true;
            bool print = _allowPrint == true && Application.platform == RuntimePlatform.WindowsPlayer;
            bool altText = _allowShowAltText == true && hasAltText;
            XmlNode buttonsThemeXml = localThemeXml.SelectSingleNode("buttons");
            if ((!zoom && !print && !altText) || buttonsThemeXml == null)
            {
                return;
            }
            _buttons = new GameObject("Buttons");
            _buttons.transform.SetParent(gameObject.transform, false);
            RectTransform buttonsRectTransform = _buttons.AddComponent<RectTransform>(buttonsThemeXml.SelectSingleNode("rect_transform"));
            buttonsRectTransform.anchorMin = new Vector2(1f, 1f);
            buttonsRectTransform.anchorMax = new Vector2(1f, 1f);
            // Anchored at the top right corner with a bottom-right pivot, so the row sits just
            // above the media's top edge, aligned to its right.
            buttonsRectTransform.pivot = new Vector2(1f, 0f);
            buttonsRectTransform.anchoredPosition = new Vector2(0f, 0f);
            _buttons.AddComponent<HorizontalLayoutGroup>(buttonsThemeXml.SelectSingleNode("horizontal_layout_group"));
            ContentSizeFitter contentSizeFitterComponent = _buttons.AddComponent<ContentSizeFitter>();
            contentSizeFitterComponent.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentSizeFitterComponent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            _buttons.AddComponent<CanvasGroup>();
            _buttons.AddComponent<RawImage>().color = Color.clear; // the gaps round the buttons count as the media: the pointer keeps them shown on its way
            if (zoom)
            {
                MakeButton(buttonsThemeXml.SelectSingleNode("zoom"), OnClickZoom);
            }
            if (print)
            {
                MakeButton(buttonsThemeXml.SelectSingleNode("print"), OnClickPrint);
            }
            if (altText)
            {
                MakeButton(buttonsThemeXml.SelectSingleNode("alt_text"), OnClickAltText);
            }
            // The buttons start hidden, and OnPointerEnter shows them.
            buttonsVisible = false;
        }

        // Enter and exit only: a Hoverable would take the press from a Draggable above the media (the zoom window's).
        public void OnPointerEnter(PointerEventData eventData)
        {
            ShowPrintAndZoomButtons();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // _buttons stays null when AddButtons built nothing or has not run yet, and the
            // pointer events can arrive in either case.
            if (_buttons != null)
            {
                buttonsVisible = false;
            }
        }

        private void MakeButton(XmlNode buttonThemeXml, Action<ButtonBase> onClick)
        {
            GameObject button = new GameObject();
            button.transform.SetParent(_buttons.transform, false);
            button.MakeButton(buttonThemeXml, null).OnClick += onClick;
        }

        private bool buttonsVisible
        {
            // The CanvasGroup hides the whole row and, when hidden, also stops it taking clicks or
            // raycasts. It must only be set once _buttons exists.
            set
            {
                CanvasGroup canvasGroupComponent = _buttons.GetComponent<CanvasGroup>();
                canvasGroupComponent.alpha = value ? 1f : 0f;
                canvasGroupComponent.interactable = value;
                canvasGroupComponent.blocksRaycasts = value;
            }
        }

        public void ShowPrintAndZoomButtons()
        {
            if (_buttons != null)
            {
                buttonsVisible = true;
            }
        }

        private void OnClickZoom(ButtonBase target)
        {
            // The window is placed under the root of the hierarchy rather than under the media,
            // then given its themes and this media to show.
            ZoomWindow zoomWindowComponent = OpenWindow<ZoomWindow>("zoom_window");
            zoomWindowComponent.fullThemeXml = fullThemeXml;
            zoomWindowComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/zoom_window");
            zoomWindowComponent.loadedMedia = this;
        }

        private void OnClickPrint(ButtonBase target)
        {
            PrintUtilities.Print(this);
        }

        private void OnClickAltText(ButtonBase target)
        {
            AltTextWindow altTextWindowComponent = OpenWindow<AltTextWindow>("alt_text_window");
            altTextWindowComponent.fullThemeXml = fullThemeXml;
            altTextWindowComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/alt_text_window");
            altTextWindowComponent.xml = xml;
        }

        private T OpenWindow<T>(string name) where T : Component
        {
            GameObject window = new GameObject(name);
            window.transform.SetParent(transform.root, false);
            return window.AddComponent<T>();
        }
        #endregion

        #region Transitions
        public void FadeIn(float duration)
        {
            // Any running transition is first snapped to its end. Then the item is shown and its
            // CanvasGroup alpha rises from 0 to 1.
            EndTransition();
            visible = true;
            Animate(duration, t => canvasGroupComponent.alpha = t, null);
        }

        public void FadeOut(float duration)
        {
            EndTransition();
            // Alpha falls from 1 to 0, and the item is hidden only at the end, including when
            // another transition cuts this one short.
            Animate(duration, t => canvasGroupComponent.alpha = 1f - t, () => visible = false);
        }

        // Turns about its vertical axis into view.
        public void Flip(float duration, float width, float height)
        {
            EndTransition();
            // Moved to last sibling so it draws above its siblings, while its horizontal scale
            // grows from 0 to 1.
            transform.SetAsLastSibling();
            visible = true;
            Animate(duration, t => transform.localScale = new Vector3(t, 1f, 1f), null);
        }

        // Slides across the given area; right to left moves towards the left, in ends in place, out starts there.
        public void Slide(float duration, float width, float height, bool isRightToLeft, bool isIn)
        {
            EndTransition();
            Vector2 home = rectTransformComponent.anchoredPosition;
            float direction = isRightToLeft ? -1f : 1f;
            // Worked example: with a width of 500 going right to left, sliding in starts at home +
            // 500 and ends at home, while sliding out ends at home − 500. When finished, the
            // position always returns home and the item stays shown only if it slid in.
            Vector2 from = isIn ? home - new Vector2(direction * width, 0f) : home;
            Vector2 to = isIn ? home : home + new Vector2(direction * width, 0f);
            visible = true;
            Animate(duration, t => rectTransformComponent.anchoredPosition = Vector2.Lerp(from, to, t), () =>
            {
                rectTransformComponent.anchoredPosition = home;
                visible = isIn;
            });
        }

        // Grows out of (in) or shrinks into (out) a bottom corner: the right one when going right to left.
        public void CornerZoom(float duration, float width, float height, bool isRightToLeft, bool isIn)
        {
            EndTransition();
            Vector2 home = rectTransformComponent.anchoredPosition;
            // Worked example: for a 400 by 300 item going right to left, the corner is home +
            // (200, −150). The position follows the scale from the corner towards home, so the
            // item appears to grow out of or shrink into that corner.
            Vector2 corner = home + new Vector2((isRightToLeft ? 0.5f : -0.5f) * width, -0.5f * height);
            visible = true;
            Animate(duration, t =>
            {
                float scale = isIn ? t : 1f - t;
                transform.localScale = new Vector3(scale, scale, 1f);
                rectTransformComponent.anchoredPosition = Vector2.Lerp(corner, home, scale);
            }, () =>
            {
                transform.localScale = Vector3.one;
                rectTransformComponent.anchoredPosition = home;
                visible = isIn;
            });
        }

        private void Animate(float duration, Action<float> step, Action done)
        {
            // The finishing action applies the last step and then the completion action. It is
            // shared by the natural end and by an interruption, so both leave the same final
            // state.
            _endTransition = () =>
            {
                step(1f);
                if (done != null)
                {
                    done();
                }
            };
            _transition = StartCoroutine(AnimateCoroutine(duration, step));
        }

        // A transition started while another runs first puts the running one at its end.
        private void EndTransition()
        {
            if (_transition != null)
            {
                StopCoroutine(_transition);
                _transition = null;
                _endTransition();
            }
        }

        private IEnumerator AnimateCoroutine(float duration, Action<float> step)
        {
            // The step value runs from 0 up to just below 1 over the duration, once per frame.
            // With a duration of zero or less the loop never runs and the final state is applied
            // at once.
            for (float time = 0f; time < duration; time += Time.deltaTime)
            {
                step(time / duration);
                yield return null;
            }
            // Cleared before finishing, so a later EndTransition finds no transition running and
            // does not apply the end again.
            _transition = null;
            _endTransition();
        }
        #endregion
    }
}
