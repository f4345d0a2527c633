/*
 * Drives a magnifying-glass effect for a page control: it builds an enlarged, masked copy of the
 * page region under the control, optionally with an outline, a ghost of the source region and
 * leader lines between them, and animates between the unzoomed and zoomed states. Awake caches
 * sibling components and the control's XML, which supplies every setting. The theme XML must be
 * assigned before Start and the loaded media before Initialize, which builds the object tree once
 * and moves the ControlImageSet into the enlarged container. ZoomIn and ZoomOut drive a phase
 * machine of delay, border animation and zoom tween, where each coroutine starts the next.
 * UpdateZoom maps a 0 to 1 progress onto scale, position, blur, alpha and leader lines. The phase,
 * direction, zoomed flag and last progress value are shared state that lets a zoom reverse midway
 * and resume from where it stopped.
 */
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using LineWorks;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Localization;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Screenshotting;
using Zalnonex.Platform.Utilities;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Audio.AST;

using static Zalnonex.Platform.Extensions.GameObjectExtensions;
using static Zalnonex.Platform.Extensions.XmlNodeExtensions;

using TweenWaiter = System.Collections.IEnumerator;

namespace Zalnonex.Platform.Controls {
    public class ControlMagnifier : MonoBehaviour, IThemed {
        private XmlNode _fullThemeXml;
        /// <summary>
        /// Write-only from outside; read here as the source of the theme passed to the media copy
        /// built in AddMediaCopyForZoom.
        /// </summary>
        public XmlNode fullThemeXml { private get { return _fullThemeXml; } set { _fullThemeXml = value; } }
        private XmlNode _localThemeXml;
        /// <summary>
        /// Assigned from outside and only checked for null here; the media copy takes its local
        /// theme from a node under fullThemeXml instead.
        /// </summary>
        public XmlNode localThemeXml { private get { return _localThemeXml; } set { _localThemeXml = value; } }
        /// <summary>
        /// Runs from Start, after Awake has read _xml from the Control, so all three values must be
        /// in place by the first frame.
        /// </summary>
        private void VerifyDependencies() {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_xml != null, "_xml is not null");
        }
        #region Variables
        private GameObject _zoomContainer; // Used for masking region and hitbox
        /// <summary>
        /// The scaled-up capture container kept by MakeMaskedBitmapCapture; Initialize reparents
        /// the ControlImageSet into it.
        /// </summary>
        private GameObject _zoomImageContainer;
        /// <summary>
        /// Stays null when the ControlImageSet already has loaded images, because then the image
        /// set supplies the enlarged picture instead of a LoadedMedia copy.
        /// </summary>
        private Zalnonex.Platform.PageContentObjects.LoadedMedia _zoomImageLoadedMedia;
        /// <summary>
        /// Handle of the running tween coroutine; null means no tween is running, which
        /// zoomTweenIsPlaying relies on.
        /// </summary>
        private Coroutine _zoomTween;
        /// <summary>
        /// Target state, set when a zoom in or out begins rather than when it finishes.
        /// </summary>
        private bool _zoomedIn;
        private GameObject _zoomLeaderGhostContainer;
        private GameObject _zoomLeaderLines;
        private GameObject _zoomContainerBorder;
        private GameObject _zoomLeaderGhostContainerBorder;
        /// <summary>
        /// Direction of the current or last tween, used to ignore repeated requests in the same
        /// direction while a tween runs.
        /// </summary>
        private bool _zoomDirectionIn;
        /// <summary>
        /// Last progress passed to UpdateZoom, 0 fully out and 1 fully in, so a reversed tween can
        /// resume from the same point.
        /// </summary>
        private float _currentZoomInPercentage;
        private Vector2 _initialPositionOffset; // Used for allowing 0,0 to map to X,Y sometimes.
        private bool _highlightOutlineScaleForceOne; // Some shapes need to have no scale.
        private bool _initialized;
        private RectTransform _rectTransformComponent;
        private Control _controlComponent;
        private XmlNode _xml;
        private Color _color;
        private ControlImageSet _controlImageSetComponent;
        /// <summary>
        /// Not assigned in this class; DrawMagnifier and MakeMaskedBitmapCapture read its texture
        /// and textureSize, so it must be set before Initialize.
        /// </summary>
        public LoadedMedia _loadedMediaComponent;
        /// <summary>
        /// Optional; when present DrawMagnifier moves it into the zoom container so it scales and
        /// moves with the enlarged copy.
        /// </summary>
        public GameObject _shadow;
        private TweenPhase _tweenPhase;
        /// <summary>
        /// Phases run in order Delay, Border, ZoomIn when zooming in, and ZoomOut when zooming out,
        /// returning to Stopped at the end of each.
        /// </summary>
        private enum TweenPhase {
            Stopped, Delay,
            Border = 3,
            ZoomIn = 4,
            ZoomOut = 5,
        }
        #endregion
        #region Unity Hooks
        /// <summary>
        /// Requires Control and ControlImageSet on the same GameObject. The image set starts hidden
        /// and transparent so it only appears once the magnifier shows it.
        /// </summary>
        private void Awake() {
            _rectTransformComponent = gameObject.GetComponent<RectTransform>();
            _controlComponent = gameObject.GetComponent<Control>();
            _controlImageSetComponent = gameObject.GetComponent<ControlImageSet>();
            _controlImageSetComponent.alpha = 0.0f;
            _controlImageSetComponent.visible = false;
            _xml = _controlComponent.xml;
            // Fill colour used for every outline drawn by DrawShapeForMagnifier.
            _color = ControlUtilities.GetMainFillColorFromType(_xml);
        }
        private void Start() {
            VerifyDependencies();
        }
        #endregion
        #region Public Interface
        /// <summary>
        /// Must be called once; DrawMagnifier creates new GameObjects on every call.
        /// </summary>
        public void Initialize() {
            _initialized = true; //Mainly used to make sure images are preloaded before magnifier is setup
            //Build the zoom shape
            DrawMagnifier();

            // Done after DrawMagnifier because _zoomImageContainer only exists once the scaled-up
            // capture is built.
            _controlImageSetComponent.Reparent(_zoomImageContainer);
        }
        /// <summary>
        /// Ignored before Initialize. A zoom in starts only from Stopped or from a running zoom
        /// out, which StartTween1 reverses; requests during delay, border or zoom in are dropped.
        /// </summary>
        public void ZoomIn() {
            if (_initialized == true) {
                switch (_tweenPhase) {
                    case TweenPhase.ZoomOut:
                    case TweenPhase.Stopped:
                        StartTween1();
                        break;
                    case TweenPhase.Delay:
                    case TweenPhase.Border:
                    case TweenPhase.ZoomIn:
                        break;
                }
            }
        }
        /// <summary>
        /// Ignored before Initialize. During the delay or border phase the zoom is cancelled
        /// outright; during a zoom in or when stopped it runs the zoom out tween from the current
        /// progress.
        /// </summary>
        public void ZoomOut() {
            if (_initialized == true) {
                switch (_tweenPhase) {
                    case TweenPhase.Delay:
                    case TweenPhase.Border:
                        ResetTween2();
                        break;
                    case TweenPhase.ZoomIn:
                    case TweenPhase.Stopped:
                        StartTween4();
                        break;
                    case TweenPhase.ZoomOut:
                        break;
                }
            }
        }
        /// <summary>
        /// Reports the target state, so it turns true as soon as a zoom in begins, before the
        /// animation ends.
        /// </summary>
        public bool zoomedIn { get { return _zoomedIn; } }
        #endregion
        #region Magnifier Drawing Functions
        private void DrawMagnifier() { //The way these are drawn ignored mask. So in the case that someone needs stuff to cut off outside the image, I now need to make the actual zoomlines image.
                                       // Add leader lines
            if ((bool)XmlNodeExtensions.GetBool(_xml, "@show_border", true) == true) {
                // The ghost and leader lines only make sense when the enlarged copy is moved away
                // from its source, so a zero translate on both axes skips them.
                if ((float)XmlNodeExtensions.GetFloat(_xml, "@translate_x", 0.0f) != 0.0f || (float)XmlNodeExtensions.GetFloat(_xml, "@translate_y", 0.0f) != 0.0f) {
                    if ((bool)XmlNodeExtensions.GetBool(_xml, "@show_leader", false) == true) {
                        // Left empty here; UpdateZoom fills it with a fresh tangent shape on every
                        // call.
                        _zoomLeaderLines = new GameObject("Zoom Leader Lines");
                        _zoomLeaderLines.transform.SetParent(gameObject.transform, false);
                        RectTransform zoomLeaderLinesRectTransform = _zoomLeaderLines.AddComponent<RectTransform>();
                        zoomLeaderLinesRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                        zoomLeaderLinesRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                        zoomLeaderLinesRectTransform.pivot = new Vector2(0.5f, 0.5f);
                        zoomLeaderLinesRectTransform.sizeDelta = new Vector2(0, 0);
                        _zoomLeaderLines.AddComponent<CanvasGroup>();
                    }
                    // Add ghost container
                    if ((bool)XmlNodeExtensions.GetBool(_xml, "@show_ghost", false) == true) {
                        // Holds an unscaled copy of the source region plus outline, marking where
                        // the translated enlarged copy came from.
                        _zoomLeaderGhostContainer = new GameObject("Zoom Leader Ghost Container");
                        _zoomLeaderGhostContainer.transform.SetParent(gameObject.transform, false);
                        RectTransform zoomLeaderGhostContainerRectTransform = _zoomLeaderGhostContainer.AddComponent<RectTransform>();
                        zoomLeaderGhostContainerRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                        zoomLeaderGhostContainerRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                        zoomLeaderGhostContainerRectTransform.pivot = new Vector2(0.5f, 0.5f);
                        zoomLeaderGhostContainerRectTransform.sizeDelta = new Vector2(0, 0);
                        _zoomLeaderGhostContainer.AddComponent<CanvasGroup>();

                        // Add a bitmap clone into the container, and eventually apply the blur
                        GameObject unzoomedImageContainer = MakeMaskedBitmapCapture(false, false);
                        unzoomedImageContainer.transform.SetParent(_zoomLeaderGhostContainer.transform, false);

                        // Add the border
                        _zoomLeaderGhostContainerBorder = new GameObject("Border");
                        _zoomLeaderGhostContainerBorder.transform.SetParent(_zoomLeaderGhostContainer.transform, false);
                        RectTransform zoomLeaderGhostContainerBorderRectTransform = _zoomLeaderGhostContainerBorder.AddComponent<RectTransform>();
                        zoomLeaderGhostContainerBorderRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                        zoomLeaderGhostContainerBorderRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                        zoomLeaderGhostContainerBorderRectTransform.pivot = new Vector2(0.5f, 0.5f);
                        zoomLeaderGhostContainerBorderRectTransform.sizeDelta = new Vector2(0, 0);
                        DrawShapeForMagnifier(_zoomLeaderGhostContainerBorder, false);
                    }
                }
            }
            // Add zoom container
            _zoomContainer = new GameObject("Zoom Container");
            _zoomContainer.transform.SetParent(gameObject.transform, false);
            RectTransform zoomContainerRectTransform = _zoomContainer.AddComponent<RectTransform>();
            zoomContainerRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            zoomContainerRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            zoomContainerRectTransform.pivot = new Vector2(0.5f, 0.5f);
            zoomContainerRectTransform.sizeDelta = new Vector2(0, 0);
            _zoomContainer.AddComponent<CanvasGroup>();

            // Add a bitmap clone into the container, and apply the blur
            GameObject zoomImageContainer = MakeMaskedBitmapCapture(true, true);
            zoomImageContainer.transform.SetParent(_zoomContainer.transform, false);
            // Cancels the capture's scale-up so it starts at native size; with ZOOM_SCALE 2 the
            // capture is 2x and the container 0.5x, giving 1x. UpdateZoom later moves this scale
            // toward 1.
            _zoomContainer.transform.localScale = new Vector3(1 / ZOOM_SCALE, 1 / ZOOM_SCALE, 1);
            // Also move the shadow if there is one
            if (_shadow != null) {
                // Keeps its world placement while joining the zoom container; first sibling means
                // it draws beneath the capture.
                _shadow.transform.SetParent(_zoomContainer.transform, true);
                _shadow.transform.SetAsFirstSibling();
            }
            // Add the border.
            if ((bool)XmlNodeExtensions.GetBool(_xml, "@show_border", true) == true) {
                _zoomContainerBorder = new GameObject("Border");
                _zoomContainerBorder.transform.SetParent(_zoomContainer.transform, false);
                RectTransform zoomContainerBorderRectTransform = _zoomContainerBorder.AddComponent<RectTransform>();
                zoomContainerBorderRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                zoomContainerBorderRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                zoomContainerBorderRectTransform.pivot = new Vector2(0.5f, 0.5f);
                zoomContainerBorderRectTransform.sizeDelta = new Vector2(0, 0);
                // Outline only; turned back on below if any zoom trigger exists, so the container
                // can receive the trigger input.
                zoomContainerInteractable = false;
                DrawShapeForMagnifier(_zoomContainerBorder, true); //For now, don't use individual border variables. Only use main.
            }
            if (ControlUtilities.HasZoomInTrigger(_xml, true, true, true) ==true || ControlUtilities.HasZoomOutTrigger(_xml, true, true, true)==true) {
                zoomContainerInteractable = true;
            }
            // With a zoom-in trigger of either kind, everything stays hidden until ZoomIn is
            // called; without one the zoom starts on its own after the configured delay.
            if (ControlUtilities.HasZoomInTrigger(_xml, true, true, true) == true) {
                zoomContainerVisible = false;
                zoomImageLoadedMediaVisible = false;
                zoomLeaderGhostContainerVisible = false;
                zoomLeaderLinesVisible = false;
            } else if (ControlUtilities.HasZoomInTriggerFrame(_xml) == true) {
                zoomContainerVisible = false;
                zoomImageLoadedMediaVisible = false;
                zoomLeaderGhostContainerVisible = false;
                zoomLeaderLinesVisible = false;
            } else {
                StartTween1(); //Will not work until first frame or so.
            }
            // Add masking layer
            GameObject maskAndLayeringContainer = new GameObject("Masking and Layering Container");
            maskAndLayeringContainer.transform.SetParent(gameObject.transform, false);
            RectTransform maskAndLayeringContainerRectTransform = maskAndLayeringContainer.AddComponent<RectTransform>();
            maskAndLayeringContainerRectTransform.sizeDelta = new Vector2(_loadedMediaComponent.textureSize.x, _loadedMediaComponent.textureSize.y);
            // Centres this container on the media while the control sits at the origin. Example:
            // @x 100, @width 40, texture width 400 gives -100 - 20 + 200 = 80.
            float oMaskAndLayeringContainerRectTransformXPosition = 0.0f - (float)XmlNodeExtensions.GetFloat(_xml, "@x") - (float)XmlNodeExtensions.GetFloat(_xml, "@width", 20) * 0.5f + _loadedMediaComponent.textureSize.x * 0.5f;
            // Y is added rather than subtracted because XML y grows downward. Example: @y 50,
            // @height 40, texture height 300 gives 50 + 20 - 150 = -80.
            float oMaskAndLayeringContainerRectTransformYPosition = (float)XmlNodeExtensions.GetFloat(_xml, "@y") + (float)XmlNodeExtensions.GetFloat(_xml, "@height") * 0.5f - _loadedMediaComponent.textureSize.y * 0.5f;
            // The negated position puts the zoom container back on the control: with the example
            // values it is (-80, 80) inside a container at (80, -80).
            _initialPositionOffset = new Vector2(0 - oMaskAndLayeringContainerRectTransformXPosition, 0 - oMaskAndLayeringContainerRectTransformYPosition);
            maskAndLayeringContainerRectTransform.anchoredPosition = new Vector2(oMaskAndLayeringContainerRectTransformXPosition, oMaskAndLayeringContainerRectTransformYPosition);
            _zoomContainer.transform.SetParent(maskAndLayeringContainer.transform, false);
            _zoomContainer.transform.localPosition = _initialPositionOffset;
            // A RawImage with no texture used as a hidden mask clips the enlarged copy to the
            // media rectangle.
            if (XmlNodeExtensions.GetBool(_xml, "@mask_to_graphic", true) == true) {
                maskAndLayeringContainer.AddComponent<RawImage>().raycastTarget = false;
                maskAndLayeringContainer.AddComponent<Mask>().showMaskGraphic = false;
            } else {
                // Without masking, a separate canvas with override sorting draws the copy above
                // its neighbours, and the GraphicRaycaster lets that canvas receive input.
                Canvas masterCanvas = maskAndLayeringContainer.gameObject.AddComponent<Canvas>();
                masterCanvas.vertexColorAlwaysGammaSpace = true;
                masterCanvas.overrideSorting = true;
                // One above the highest sorting order GetMaxSortingOrder reports for this
                // transform, so the copy draws on top.
                masterCanvas.sortingOrder = gameObject.transform.GetMaxSortingOrder() + 1;
                maskAndLayeringContainer.gameObject.AddComponent<GraphicRaycaster>();
            }
        }
        /// <summary>
        /// True while a tween coroutine handle is held; StopMagnifierCoroutine clears it.
        /// </summary>
        private bool zoomTweenIsPlaying { get { return (_zoomTween != null); } }
        /// <summary>
        /// The three container visibility setters show their part only while the public visible
        /// flag is also true; hiding uses CanvasGroup alpha, so the objects stay active.
        /// </summary>
        private bool zoomContainerVisible {
            set {
                if (_zoomContainer != null) {
                    if (_visible == true && value == true) {
                        _zoomContainer.GetComponent<CanvasGroup>().alpha = 1.0f;
                    } else {
                        _zoomContainer.GetComponent<CanvasGroup>().alpha = 0.0f;
                    }
                }
            }
        }
        /// <summary>
        /// Also drives the shadow, which is activated or deactivated with the enlarged image and
        /// reconfigured each time it is shown.
        /// </summary>
        private bool zoomImageLoadedMediaVisible {
            set {
                if (_zoomImageLoadedMedia != null) {
                    _zoomImageLoadedMedia.visible = value;
                }

                if (_shadow != null) {
                    _shadow.SetActive(value);
                    if (value == true) {
                        // Magnifier controls scale the shadow by ZOOM_SCALE; other types use 1.
                        float shadowScale = XmlNodeExtensions.GetString(_xml, "@type") == "magnifier" ? ZOOM_SCALE : 1.0f;
                        DropShadow sd = _shadow.GetComponent<DropShadow>();
                        sd.iterations = Mathf.CeilToInt(8);
                        float thisScaleX = shadowScale * gameObject.transform.GetLossyScaleXSafe();
                        float thisScaleY = shadowScale * gameObject.transform.GetLossyScaleYSafe();
                        // Divides a spread of 8 by the effective scale so the shadow stays about 8
                        // units wide on screen. Example: lossy scale 1 and ZOOM_SCALE 2 gives
                        // spread 4 in local units.
                        sd.shadowSpread = new Vector2(8 / thisScaleX, 8 / thisScaleY);
                        sd.effectDistance = new Vector2(0, 0);
                    }
                }
            }
        }
        /// <summary>
        /// Setting alpha is skipped when the image set, not a LoadedMedia copy, supplies the
        /// enlarged picture.
        /// </summary>
        private float zoomImageLoadedMediaAlpha {
            set {
                if (_zoomImageLoadedMedia != null) {
                    _zoomImageLoadedMedia.alpha = value;
                }
            }
        }
        private bool zoomLeaderGhostContainerVisible {
            set {
                if (_zoomLeaderGhostContainer != null) {
                    if (_visible == true && value == true) {
                        _zoomLeaderGhostContainer.GetComponent<CanvasGroup>().alpha = 1.0f;
                    } else {
                        _zoomLeaderGhostContainer.GetComponent<CanvasGroup>().alpha = 0.0f;
                    }
                }
            }
        }
        private bool zoomLeaderLinesVisible {
            set {
                if (_zoomLeaderLines != null) {
                    if (_visible == true && value == true) {
                        _zoomLeaderLines.GetComponent<CanvasGroup>().alpha = 1.0f;
                    } else {
                        _zoomLeaderLines.GetComponent<CanvasGroup>().alpha = 0.0f;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the main loaded media's texture; see the overload for the parameters.
        /// </summary>
        private GameObject MakeMaskedBitmapCapture(bool scaleUp = true, bool storeBitmapGlobally = true) {
            return MakeMaskedBitmapCapture(_loadedMediaComponent.texture, scaleUp, storeBitmapGlobally);
        }
        /// <summary>
        /// Builds a container sized to the control and masked to its shape. scaleUp enlarges it by
        /// ZOOM_SCALE, and storeBitmapGlobally records it as the main zoom image.
        /// </summary>
        private GameObject MakeMaskedBitmapCapture(Texture texture, bool scaleUp = true, bool storeBitmapGlobally = true) {
            float displayScale = 1.0f;
            if (scaleUp == true) {
                displayScale = ZOOM_SCALE;
            }
            GameObject zoomImageContainer = new GameObject("Zoom Image Container");
            zoomImageContainer.transform.SetParent(gameObject.transform, false);
            RectTransform zoomImageContainerRectTransform = zoomImageContainer.AddComponent<RectTransform>();
            zoomImageContainerRectTransform.pivot = new Vector2(0.5f, 0.5f);
            zoomImageContainer.AddComponent<LayoutElement>().ignoreLayout = true;

            // The mask texture comes from ControlUtilities.GetMask for this control's shape; the
            // hidden mask graphic leaves only the clipping.
            zoomImageContainer.AddComponent<RawImage>().texture = ControlUtilities.GetMask(ZOOM_SCALE, _xml, ControlUtilities.IsZonePopThrobber(_xml), 26.9f);
            zoomImageContainer.AddComponent<Mask>().showMaskGraphic = false;
            // Sized to the control's own width and height, so the mask matches the control before
            // displayScale enlarges it.
            zoomImageContainerRectTransform.sizeDelta = new Vector2(XmlNodeExtensions.GetFloat(_xml, "@width"), XmlNodeExtensions.GetFloat(_xml, "@height"));
            zoomImageContainerRectTransform.localScale = new Vector3(displayScale, displayScale, 1.0f);
            if (storeBitmapGlobally == true) {
                _zoomImageContainer = zoomImageContainer;
                _zoomImageLoadedMedia = AddMediaCopyForZoom(zoomImageContainer, storeBitmapGlobally);
            } else {
                AddMediaCopyForZoom(zoomImageContainer, storeBitmapGlobally);
            }
            return zoomImageContainer;
        }
        /// <summary>
        /// Returns the LoadedMedia copy when one is built, or null when the ControlImageSet
        /// provides the picture; MakeMaskedBitmapCapture stores that result as
        /// _zoomImageLoadedMedia.
        /// </summary>
        private LoadedMedia AddMediaCopyForZoom(GameObject container, bool storeBitmapGlobally) {
            // Adds images and labels representing the big image of the magnifier.
            XmlNode controlNodeCopy = _xml.ParentNode.Clone();
            // Removing nested magnifiers keeps the copy from building its own magnifiers. The list
            // snapshot keeps removal from disturbing the live node list being enumerated.
            foreach (XmlNode node in new List<XmlNode>(controlNodeCopy.SelectNodes("control").OfType<XmlNode>())) { // Nested magnifiers are removed from the copy.
                if (XmlNodeExtensions.GetString(node, "@type") == "magnifier") {
                    node.ParentNode.RemoveChild(node);
                }
            }
            if (XmlNodeExtensions.GetBool(_xml, "@show_labels", true) == false) {
                foreach (XmlNode labelsNode in new List<XmlNode>(controlNodeCopy.SelectNodes("labels").OfType<XmlNode>())) {
                    labelsNode.ParentNode.RemoveChild(labelsNode);
                }
            }

            // A copy is built for the ghost, which never stores globally, or when the image set
            // has no loaded images. Otherwise the image set is reused and only gets the
            // background.
            if (_controlImageSetComponent.hasLoadedImages == false || storeBitmapGlobally == false) {
                GameObject loadedMediaOuterContainer = new GameObject("Zoom Image Callouts");
                loadedMediaOuterContainer.transform.SetParent(container.transform, false);
                LoadedMedia loadedMediaComponentCopy = loadedMediaOuterContainer.AddComponent<LoadedMedia>();
                loadedMediaComponentCopy.fullThemeXml =_fullThemeXml;
                // The copy's local theme is the graphic template inside the full theme rather than
                // this control's local theme.
                loadedMediaComponentCopy.localThemeXml = _fullThemeXml.SelectSingleNode("template_component/content/graphic");
                loadedMediaComponentCopy.xml = controlNodeCopy;
                loadedMediaComponentCopy.graphicsPath = Location.graphicsPath;
                loadedMediaComponentCopy.xmlsPath = Location.xmlsPath;
                // Printing, alt text, zoom and transitions are turned off so the copy acts as a
                // passive picture that is visible at once.
                loadedMediaComponentCopy.allowShowAltText = false;
                loadedMediaComponentCopy.allowPrint = false;
                loadedMediaComponentCopy.allowZoom = false;
                loadedMediaComponentCopy.startVisible = true;
                loadedMediaComponentCopy.useTransition = false;
                loadedMediaComponentCopy.texture = _loadedMediaComponent.texture;
                // Runs once the copy is ready. It shifts the copy by @x left and @y up so the page
                // area under the control lands in the masked container; y is positive because XML
                // y runs downward.
                loadedMediaComponentCopy.OnReadyToDisplay += delegate (PageContentObject target) {
                    RectTransform rectTransformOfTarget = target.gameObject.GetComponent<RectTransform>();
                    rectTransformOfTarget.anchoredPosition = new Vector2(0 - XmlNodeExtensions.GetFloat(_xml, "@x"), 0 + XmlNodeExtensions.GetFloat(_xml, "@y"));
                    if (XmlNodeExtensions.NodeHasValue(_xml, "@fill_color") == true) {
                        ((LoadedMedia)target).AddBackground(XmlNodeExtensions.GetColor(_xml, "@fill_color", Color.clear));
                    }
                };
                return loadedMediaComponentCopy;
            } else {
                if (XmlNodeExtensions.NodeHasValue(_xml, "@fill_color") == true) {
                    _controlImageSetComponent.AddBackground(XmlNodeExtensions.GetColor(_xml, "@fill_color", Color.clear));
                }
            }
            return null;
        }
        /// <summary>
        /// Draws the outline into context, or with redraw rebuilds the shape already under
        /// context's first child, which must exist from an earlier non-redraw call.
        /// </summary>
        private void DrawShapeForMagnifier(GameObject context, bool scaleUp = true, bool redraw = false) {
            float scale = 1.0f;
            if (scaleUp == true) {
                scale = ZOOM_SCALE;
            }
            // highlightOutlineScale returns 1 while the unscaled ghost outline is drawn; the
            // previous flag is restored at the end.
            bool tempGhostHighlightOutlineScaleForceOne = _highlightOutlineScaleForceOne;
            _highlightOutlineScaleForceOne = !scaleUp;
            // Draw the border
            float unscaledWidth = XmlNodeExtensions.GetFloat(_xml, "@width", 20) * scale;
            float unscaledHeight = XmlNodeExtensions.GetFloat(_xml, "@height", 20) * scale;
            Color color = _color;
            string lowLevelShapeType = XmlNodeExtensions.GetString(_xml, "@type");
            if (redraw == true) {
                GameObject zoomOutlinesShapeRoot = context.transform.GetChild(0).gameObject;
                if (XmlNodeExtensions.GetString(_xml, "@shape") == "polygon") {
                    // Only the polygon helper receives the scale factor; ellipse and rectangle get
                    // the scaled size alone.
                    ControlUtilities.MakePolygonFill(zoomOutlinesShapeRoot, unscaledWidth, unscaledHeight, color, lowLevelShapeType, scale, _xml, _rectTransformComponent, highlightOutlineScale);
                } else if (XmlNodeExtensions.GetString(_xml, "@shape") == "circle") {
                    ControlUtilities.MakeEllipseFill(zoomOutlinesShapeRoot, unscaledWidth, unscaledHeight, color, lowLevelShapeType, _xml, _rectTransformComponent, highlightOutlineScale);
                } else { // Rectangle border, default
                    ControlUtilities.MakeRectangleFill(zoomOutlinesShapeRoot, unscaledWidth, unscaledHeight, color, lowLevelShapeType, _xml, _rectTransformComponent, highlightOutlineScale);
                }
            } else {
                GameObject zoomOutlinesShape;
                if (XmlNodeExtensions.GetString(_xml, "@shape") == "polygon") {
                    zoomOutlinesShape = ControlUtilities.MakePolygonFill(null, unscaledWidth, unscaledHeight, color, lowLevelShapeType, scale, _xml, _rectTransformComponent, highlightOutlineScale);
                } else if (XmlNodeExtensions.GetString(_xml, "@shape") == "circle") {
                    zoomOutlinesShape = ControlUtilities.MakeEllipseFill(null, unscaledWidth, unscaledHeight, color, lowLevelShapeType, _xml, _rectTransformComponent, highlightOutlineScale);
                } else { // Rectangle border, default
                    zoomOutlinesShape = ControlUtilities.MakeRectangleFill(null, unscaledWidth, unscaledHeight, color, lowLevelShapeType, _xml, _rectTransformComponent, highlightOutlineScale);
                }
                zoomOutlinesShape.transform.SetParent(context.transform, false);
            }
            // Last sibling, so the outline draws over the captured image.
            context.transform.SetAsLastSibling();
            _highlightOutlineScaleForceOne = tempGhostHighlightOutlineScaleForceOne;
        }
        #endregion
        #region Tween Helper Functions
        /// <summary>
        /// Starts the zoom-in sequence. If a zoom out is running, it reverses straight into
        /// StartTween3, which resumes from the current progress and skips the delay and border.
        /// </summary>
        private void StartTween1() {
            _tweenPhase = TweenPhase.Delay;
            bool instantRestartOfZoom = false;
            // A zoom in already running, or a finished one, means there is nothing to do.
            if (zoomTweenIsPlaying == true) {
                if (_zoomDirectionIn == true) {
                    return;
                }
                instantRestartOfZoom = true;
            } else if (_zoomedIn == true) {
                return;
            }
            _zoomDirectionIn = true;
            _zoomedIn = true;
            // Everything is hidden first so the delay phase shows only the unzoomed page.
            zoomContainerVisible = false;
            zoomImageLoadedMediaVisible = false;
            zoomLeaderGhostContainerVisible = false;
            zoomLeaderLinesVisible = false;
            if (_controlImageSetComponent != null) {
                _controlImageSetComponent.visible = false;
            }
            if (instantRestartOfZoom == true) {
                StopMagnifierCoroutine();
                StartTween3();
            } else if (ZOOM_DELAY_TIME > 0f) {
                // Default delay is 2 seconds; screenshot mode makes it 0, which goes straight to
                // the border phase.
                _zoomTween = StartCoroutine(Tween1(ZOOM_DELAY_TIME));
            } else {
                StartTween2();
            }
        }
        /// <summary>
        /// Resets progress to 0 and shows only the zoom container, so the outline can animate
        /// before the image enlarges.
        /// </summary>
        private void StartTween2() {
            _tweenPhase = TweenPhase.Border;
            UpdateZoom(0.0f);
            zoomContainerVisible = true;
            zoomImageLoadedMediaVisible = false;
            zoomLeaderGhostContainerVisible = false;
            zoomLeaderLinesVisible = false;
            if (XmlNodeExtensions.GetString(_xml, "@zoom_image_animation") == "show_at_start") {
                SetImageVisibility();
            } else { // By default, hide the zoom image that's generated in MakeMaskedBitmapCapture
                _controlImageSetComponent.visible = false;
            }

            if (ZOOM_BORDER_TIME > 0f) {
                // "fade" runs Tween2_Compress; any unknown value, or a zero border time, uses
                // Tween2_Instant, which still waits one frame.
                if (ZOOM_BORDER_ANIMATION == "zoom") {
                    _zoomTween = StartCoroutine(Tween2_Zoom(ZOOM_BORDER_TIME));
                } else if (ZOOM_BORDER_ANIMATION == "draw") {
                    _zoomTween = StartCoroutine(Tween2_Draw(ZOOM_BORDER_TIME));
                } else if (ZOOM_BORDER_ANIMATION == "fade") {
                    _zoomTween = StartCoroutine(Tween2_Compress(ZOOM_BORDER_TIME));
                } else {
                    _zoomTween = StartCoroutine(Tween2_Instant(ZOOM_BORDER_TIME));
                }
            } else {
                _zoomTween = StartCoroutine(Tween2_Instant(ZOOM_BORDER_TIME));
            }
        }
        /// <summary>
        /// Cancels a zoom in during its delay or border phase. It removes the donut and mask
        /// Tween2_Draw may have added, clears the zoom flags and hides every part.
        /// </summary>
        private void ResetTween2() {
            //Remove zoom outline and set it back to 0 size.
            _zoomContainer.transform.localScale = new Vector3(0.0f / ZOOM_SCALE, 0.0f / ZOOM_SCALE, 1);
            RawImageDonut rd = _zoomContainer.GetComponent<RawImageDonut>();
            Mask tms = _zoomContainer.GetComponent<Mask>();
            // DestroyImmediate removes the components at once, so the mask no longer affects the
            // container this frame.
            DestroyImmediate(rd);
            DestroyImmediate(tms);
            _zoomContainer.GetComponent<CanvasGroup>().alpha = 0.0f;
            _zoomedIn = false;
            _zoomDirectionIn = false;
            UpdateZoom(0.0f);
            StopMagnifierCoroutine();
            zoomContainerVisible = false;
            zoomImageLoadedMediaVisible = false;
            zoomLeaderGhostContainerVisible = false;
            zoomLeaderLinesVisible = false;
            _controlImageSetComponent.visible = false;

            _tweenPhase = TweenPhase.Stopped;
        }
        /// <summary>
        /// The zoomed image is shown only if zooming changes something, meaning a scale above 1 or
        /// a nonzero translate; otherwise it would just sit on the original.
        /// </summary>
        private void StartTween3() {
            _tweenPhase = TweenPhase.ZoomIn;
            zoomContainerVisible = true;
            zoomImageLoadedMediaVisible = (ZOOM_SCALE > 1.0f || ((XmlNodeExtensions.GetFloat(_xml, "@translate_x", 0.0f) != 0.0f || XmlNodeExtensions.GetFloat(_xml, "@translate_y") != 0.0f)) == true);
            zoomLeaderGhostContainerVisible = true;
            zoomLeaderLinesVisible = true;
            SetImageVisibility();
            // With no duration or no visible change, progress jumps straight to 1.
            if (ZOOM_TIME > 0.0f && (ZOOM_SCALE > 1.0f || XmlNodeExtensions.GetFloat(_xml, "@translate_x", 0.0f) != 0.0f || XmlNodeExtensions.GetFloat(_xml, "@translate_y") != 0.0f)) {
                _zoomTween = StartCoroutine(Tween3(ZOOM_TIME));
            } else {
                UpdateZoom(1.0f);
                UpdateZoom(1.0f);
            }
        }
        /// <summary>
        /// Starts the zoom out. It returns early if a zoom out is already running, or if nothing is
        /// running and the zoom is already out.
        /// </summary>
        private void StartTween4() {
            _tweenPhase = TweenPhase.ZoomOut;
            if (zoomTweenIsPlaying == true) {
                if (_zoomDirectionIn == false) {
                    return;
                }
            } else if (_zoomedIn == false) {
                return;
            }
            _zoomedIn = false;
            _zoomDirectionIn = false;
            // Stopping a zoom in that is still running lets Tween4 take over from
            // _currentZoomInPercentage.
            StopMagnifierCoroutine();
            if (ZOOM_TIME > 0.0f && (ZOOM_SCALE > 1.0f || XmlNodeExtensions.GetFloat(_xml, "@translate_x", 0.0f) != 0.0f || XmlNodeExtensions.GetFloat(_xml, "@translate_y") != 0.0f)) {
                _zoomTween = StartCoroutine(Tween4(ZOOM_TIME));
            } else {
                UpdateZoom(0.0f);
                zoomContainerVisible = false;
                zoomImageLoadedMediaVisible = false;
                zoomLeaderGhostContainerVisible = false;
                zoomLeaderLinesVisible = false;
                _controlImageSetComponent.visible = false;
                _tweenPhase = TweenPhase.Stopped;
            }
        }
        /// <summary>
        /// Needs _zoomContainer, so it may only be set after DrawMagnifier has created it.
        /// </summary>
        private bool zoomContainerInteractable {
            set {
                _zoomContainer.GetComponent<CanvasGroup>().blocksRaycasts = value;
                _zoomContainer.GetComponent<CanvasGroup>().interactable = value;
            }
        }
        /// <summary>
        /// Applies progress p, where 0 is unzoomed and 1 is fully zoomed, to every part of the
        /// effect. It also reads _zoomContainer further down, so DrawMagnifier must have run.
        /// </summary>
        private void UpdateZoom(float p) {
            _currentZoomInPercentage = p;
            if (_zoomContainer != null) {
                // The container takes input only at the ends: fully in when it can be clicked to
                // zoom out, fully out when it can be clicked to zoom in.
                if (p == 1.0f && ControlUtilities.HasZoomOutTrigger(_xml, true, false, false) == true) {
                    zoomContainerInteractable = true;
                } else if (p == 0.0f && ControlUtilities.HasZoomInTrigger(_xml, true, false, false) == true) {
                    zoomContainerInteractable = true;
                } else {
                    zoomContainerInteractable = false;
                }
            }
            //Animate zoom outline.
            if (_zoomContainerBorder != null) {
                // Outlines are rebuilt each step because highlightOutlineScale changes with the
                // container scale.
                DrawShapeForMagnifier(_zoomContainerBorder, true, true);
            }
            if (_zoomLeaderGhostContainerBorder != null) {
                DrawShapeForMagnifier(_zoomLeaderGhostContainerBorder, false, true);
            }
            //Animate bitmap scale.
            //Apply blur shader if necessary.
            float percentage = p;
            // Moves from 1/ZOOM_SCALE at p 0, native size, to 1 at p 1, full enlargement. Example:
            // ZOOM_SCALE 2 and p 0.5 give 0.25 + 0.5 = 0.75, so the capture shows at 1.5x.
            float displayScale = (1.0f - percentage) / ZOOM_SCALE + percentage;
            if (XmlNodeExtensions.GetBool(_xml, "@show_blur") == true) {
                // Blur grows with progress; the default strength 10 at p 0.5 gives 10, and at p 1
                // gives 20.
                _loadedMediaComponent.ApplyBlur(ZOOM_BLUR_STRENGH * percentage * 2.0f);
            }
            //Also, fade out and fade in the zoom image
            if (ZOOM_IMAGE_ANIMATION == "fade") {
                zoomImageLoadedMediaAlpha = 1.0f * mediaAlphaAttributeValue;
                _controlImageSetComponent.alpha = percentage * mediaAlphaAttributeValue;
                _controlImageSetComponent.visible = true;
            } else if (ZOOM_IMAGE_ANIMATION == "crossfade") {
                zoomImageLoadedMediaAlpha = 1.0f * mediaAlphaAttributeValue;
                _controlImageSetComponent.alpha = percentage * mediaAlphaAttributeValue;
            } else if (ZOOM_IMAGE_ANIMATION == "show") {
                zoomImageLoadedMediaAlpha = 1.0f * mediaAlphaAttributeValue;
                _controlImageSetComponent.alpha = 1.0f * mediaAlphaAttributeValue;
            } else if (ZOOM_IMAGE_ANIMATION == "show_at_start") {
                zoomImageLoadedMediaAlpha = 1.0f * mediaAlphaAttributeValue;
                _controlImageSetComponent.alpha = 1.0f * mediaAlphaAttributeValue;
            }
            //Animate position if necessary.
            Vector2 zoomImageContainerPosition = _initialPositionOffset;
            zoomImageContainerPosition.x += percentage * XmlNodeExtensions.GetFloat(_xml, "@translate_x", 0.0f);
            // translate_y is negated because XML y grows downward while anchoredPosition y grows
            // upward.
            zoomImageContainerPosition.y += percentage * (0.0f - XmlNodeExtensions.GetFloat(_xml, "@translate_y", 0.0f));
            _zoomContainer.GetComponent<RectTransform>().anchoredPosition = zoomImageContainerPosition;

            //Zoom Image
            _zoomContainer.transform.localScale = new Vector3(displayScale, displayScale, 1);
            //Animate zoom-line positions if necessary.
            if (_zoomLeaderLines != null) {
                // Leader lines join a circle around the source to a circle around the moving copy.
                // Their y stays in XML's downward axis, and MakeTangentFill flips it.
                float x1 = 0f;
                float y1 = 0f;
                // Half the smaller side, so a 40 by 60 control gives 20; at p 1 with ZOOM_SCALE 2
                // the far radius is 40.
                float radius1 = Mathf.Min(XmlNodeExtensions.GetFloat(_xml, "@width"), XmlNodeExtensions.GetFloat(_xml, "@height")) * 0.5f;
                float x2 = x1 + percentage * XmlNodeExtensions.GetFloat(_xml, "@translate_x", 0.0f);
                float y2 = y1 + percentage * XmlNodeExtensions.GetFloat(_xml, "@translate_y", 0.0f);
                float radius2 = Mathf.Lerp(radius1, radius1 * ZOOM_SCALE, percentage);
                // Both radii grow by twice the outline thickness, 2 units, so the lines meet the
                // outside of the outlines.
                radius1 += ZOOM_BORDER_OUTLINE_THICKNESS * 2f;
                radius2 += ZOOM_BORDER_OUTLINE_THICKNESS * 2f;
                DrawOuterTangents(_zoomLeaderLines, x1, y1, radius1, x2, y2, radius2);
            }
        }
        /// <summary>
        /// Replaces the previous leader shape each call rather than editing it.
        /// </summary>
        private void DrawOuterTangents(GameObject context, float x1, float y1, float radius1, float x2, float y2, float radius2) {
            Vector2[] verts = MathUtilities.GetOuterTangents(x1, y1, radius1, x2, y2, radius2);
            context.RemoveChildren();
            MakeTangentFill(context, verts).transform.SetParent(context.transform, false);
        }
        /// <summary>
        /// Builds a closed, 25% black even-odd LineWorks path from the vertices; verts must hold at
        /// least one point because the first is reused to close the shape.
        /// </summary>
        private GameObject MakeTangentFill(GameObject context, Vector2[] verts) {
            //Input verts in -1,1 space
            //Output go world space centered on gameObject
            float unscaledWidth = 100f;
            float unscaledHeight = 100f;
            Color color = new Color(0f, 0f, 0f, 0.25f);
            float scale = 1f;
            GameObject resultGO = new GameObject("Zoom Leader Fill");
            RectTransform rt = resultGO.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(unscaledWidth, unscaledHeight);
            LW_Canvas canvas = ControlUtilities.MakeLineWorksCanvas(resultGO, unscaledWidth, unscaledHeight);

            LW_Fill mockLineWorkFill = LW_Fill.Create();
            mockLineWorkFill.color = color;
            mockLineWorkFill.fillRule = FillRule.EvenOdd;
            mockLineWorkFill.uvMode = UvMode.BoundingBox;
            LW_Path2D resultPath = LW_Path2D.Create(new LW_Point2D[0], true);
            resultPath.styles.Add(mockLineWorkFill);
            canvas.graphic.Add(resultPath);

            foreach (Vector2 v in verts)
                resultPath.points.Add(new LW_Point2D(new Vector2(v.x * scale - unscaledWidth * 0.5f, unscaledHeight - v.y * scale - unscaledHeight * 0.5f)));
            resultPath.points.Add(new LW_Point2D(new Vector2(verts[0].x * scale - unscaledWidth * 0.5f, unscaledHeight - verts[0].y * scale - unscaledHeight * 0.5f)));//Completes the shape.
            return resultGO;
        }
        /// <summary>
        /// Clearing the handle is what makes zoomTweenIsPlaying false, including when a tween calls
        /// this on itself just before starting the next phase.
        /// </summary>
        private void StopMagnifierCoroutine() {
            if (_zoomTween != null) {
                StopCoroutine(_zoomTween);
                _zoomTween = null;
            }
        }
        #endregion
        #region Specialized Access Variables
        /// <summary>
        /// Every setting is read from the control XML on each access, so changes to the node take
        /// effect on the next use.
        /// </summary>
        private float ZOOM_SCALE { get { return XmlNodeExtensions.GetFloat(_xml, "@zoom_scale", 2.0f); } }
        private float ZOOM_DELAY_TIME {
            get {
                // Screenshot mode removes all delays and forces the "show" animation, so the
                // magnifier lands in its final state almost at once.
                if (PlatformSettings.screenshotMode == true) {
                    return 0f;
                } else {
                    return XmlNodeExtensions.GetFloat(_xml, "@zoom_delay_time", 2f);
                }
            }
        }
        private float ZOOM_BORDER_TIME {
            get {
                if (PlatformSettings.screenshotMode == true) {
                    return 0f;
                } else {
                    return XmlNodeExtensions.GetFloat(_xml, "@zoom_border_time", 1f);
                }
            }
        }
        private string ZOOM_IMAGE_ANIMATION {
            get {
                if (PlatformSettings.screenshotMode == true) {
                    return "show";
                } else {
                    return XmlNodeExtensions.GetString(_xml, "@zoom_image_animation", "show");
                }
            }
        }
        private float ZOOM_TIME {
            get {
                if (PlatformSettings.screenshotMode == true) {
                    return 0f;
                } else {
                    return XmlNodeExtensions.GetFloat(_xml, "@zoom_time", 1f);
                }
            }
        }
        /// <summary>
        /// Base blur, doubled at full zoom in UpdateZoom.
        /// </summary>
        private float ZOOM_BLUR_STRENGH { get { return XmlNodeExtensions.GetFloat(_xml, "@zoom_blur_strength", 10); } }
        /// <summary>
        /// Defaults to "draw", the sweeping outline of Tween2_Draw.
        /// </summary>
        private string ZOOM_BORDER_ANIMATION { get { return XmlNodeExtensions.GetString(_xml, "@zoom_border_animation", "draw"); } }
        private float ZOOM_BORDER_OUTLINE_THICKNESS { get { return 1f; } }
        private float mediaAlphaAttributeValue { // Set the Zoom Images Alpha to the value that's in XML.
            get {
                // @media_alpha is a percent clamped to 0..1; 50 gives 0.5, 150 gives 1.
                return Mathf.Clamp01((float)(XmlNodeExtensions.GetInt(_xml, "@media_alpha", 100) / 100f));
            }
        }
        #endregion
        #region Other Functions
        private void SetImageVisibility() {
            _controlImageSetComponent.visible = true;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Ratio between the zoom container's and the control's UnscaleFactor, or 1 before the
        /// container exists or while an unscaled ghost outline is being drawn.
        /// </summary>
        public float highlightOutlineScale { // 1 unit of local distance is Standard--i.e., this is "ppi" of local space
            get {
                if (_zoomContainer != null) {
                    if (_highlightOutlineScaleForceOne == true) {
                        return 1.0f;
                    } else {
                        return _zoomContainer.GetComponent<RectTransform>().UnscaleFactor() / _rectTransformComponent.UnscaleFactor();
                    }
                } else {
                    return 1.0f;
                }
            }
        }
        private bool _visible = true;
        /// <summary>
        /// Stored so each container visibility setter also checks it, so false keeps them hidden
        /// through later tween steps.
        /// </summary>
        public bool visible {
            set {
                _visible = value;
                zoomLeaderLinesVisible = value;
                zoomLeaderGhostContainerVisible = value;
                zoomContainerVisible = value;
            }
        }
        #endregion
        #region Tweens
        /// <summary>
        /// Counts frame time up to the delay, then starts the border phase, or the zoom itself when
        /// borders are turned off.
        /// </summary>
        private TweenWaiter Tween1(float seconds) { // Delay before the border appears
            float timer;
            for (timer = 0.0f; timer < seconds; timer += Time.deltaTime) {
                yield return null;
            }
            StopMagnifierCoroutine();
            if (XmlNodeExtensions.GetBool(_xml, "@show_border", true) == true) {
                StartTween2();
            } else {
                StartTween3();
            }
        }
        /// <summary>
        /// Grows the container from 0 to 1/ZOOM_SCALE; with ZOOM_SCALE 2, halfway through gives
        /// 0.25.
        /// </summary>
        private TweenWaiter Tween2_Zoom(float seconds) {
            float timer;
            for (timer = 0.0f; timer < seconds; timer += Time.deltaTime) {
                float percentage = timer / seconds;
                _zoomContainer.transform.localScale = new Vector3(percentage / ZOOM_SCALE, percentage / ZOOM_SCALE, 1);
                yield return null;
            }
            //Make sure the outline is full size
            _zoomContainer.transform.localScale = new Vector3(1.0f / ZOOM_SCALE, 1.0f / ZOOM_SCALE, 1);
            StopMagnifierCoroutine();
            StartTween3();
        }
        /// <summary>
        /// Reveals the outline with a donut-shaped mask whose arc sweeps a full turn from the top.
        /// </summary>
        private TweenWaiter Tween2_Draw(float seconds) {
            RectTransform zoomContainerRect = _zoomContainer.GetComponent<RectTransform>();
            RawImageDonut zoomContainerRawImageDonutComponent = _zoomContainer.AddOrGetComponent<RawImageDonut>();
            Mask zoomContainerMaskComponent = _zoomContainer.AddOrGetComponent<Mask>();
            zoomContainerMaskComponent.showMaskGraphic = false;
            zoomContainerRawImageDonutComponent.beginAngle = 0.5f * Mathf.PI; //90 degrees
            zoomContainerRawImageDonutComponent.endAngle = 0.5f * Mathf.PI;
            //This way the image is exactly the right height for the arc. It's a square. Now lerping to the border, just like full circle borders work.
            float scale = Mathf.Sqrt(_rectTransformComponent.sizeDelta.x * _rectTransformComponent.sizeDelta.x + _rectTransformComponent.sizeDelta.y * _rectTransformComponent.sizeDelta.y);
            scale += 4.0f * highlightOutlineScale; // Add 2px of outline around each edge of the overlay
            zoomContainerRect.sizeDelta = new Vector2(scale, scale) * ZOOM_SCALE;
            float timer;
            for (timer = 0.0f; timer < seconds; timer += Time.deltaTime) {
                float percentage = timer / seconds;
                // End angle moves from the begin angle down by up to 2π radians as progress rises.
                zoomContainerRawImageDonutComponent.endAngle = zoomContainerRawImageDonutComponent.beginAngle - 360 * percentage * Mathf.Deg2Rad;
                yield return null;
            }
            zoomContainerRawImageDonutComponent.endAngle = zoomContainerRawImageDonutComponent.beginAngle - 2.0f * Mathf.PI;
            // Removed after the sweep so the mask no longer clips the container during the zoom.
            Destroy(zoomContainerRawImageDonutComponent);
            Destroy(zoomContainerMaskComponent);
            StopMagnifierCoroutine();
            StartTween3();
        }
        /// <summary>
        /// Fades the container's alpha from 0 to 1; this is the "fade" border animation.
        /// </summary>
        private TweenWaiter Tween2_Compress(float seconds) {
            float timer;
            for (timer = 0.0f; timer < seconds; timer += Time.deltaTime) {
                float percentage = timer / seconds;
                _zoomContainer.GetComponent<CanvasGroup>().alpha = percentage;
                yield return null;
            }
            _zoomContainer.GetComponent<CanvasGroup>().alpha = 1.0f;
            StopMagnifierCoroutine();
            StartTween3();
        }
        private TweenWaiter Tween2_Instant(float seconds) {
            yield return null;
            StopMagnifierCoroutine();
            StartTween3();
        }
        private TweenWaiter Tween3(float seconds) {
            float timer;
            // Starts partway when resuming: with a 1-second zoom and progress 0.4, the timer
            // starts at 0.4.
            for (timer = seconds * _currentZoomInPercentage; timer < seconds; timer += Time.deltaTime) {
                float percentage = timer / seconds;
                UpdateZoom(percentage);
                yield return null;
            }
            UpdateZoom(1.0f);
            StopMagnifierCoroutine();
            _tweenPhase = TweenPhase.Stopped;
        }
        /// <summary>
        /// Runs progress from its current value down to 0. Example: progress 0.7 and 1 second start
        /// the timer at 0.3, which reverses to 0.7.
        /// </summary>
        private TweenWaiter Tween4(float seconds) {
            float timer;
            for (timer = seconds * (1.0f - _currentZoomInPercentage); timer < seconds; timer += Time.deltaTime) {
                float percentage = timer / seconds;
                //Reverse timer;
                percentage = 1.0f - percentage;
                UpdateZoom(percentage);
                yield return null;
            }
            UpdateZoom(0.0f);
            StopMagnifierCoroutine();
            // Once fully out, every part is hidden and the phase returns to Stopped so ZoomIn can
            // start again.
            zoomContainerVisible = false;
            zoomImageLoadedMediaVisible = false;
            zoomLeaderGhostContainerVisible = false;
            zoomLeaderLinesVisible = false;
            _controlImageSetComponent.visible = false;
            _tweenPhase = TweenPhase.Stopped;
        }
        #endregion
    }
}
