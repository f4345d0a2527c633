/*
 * Animates a media container so that it zooms onto a rectangle described in XML when a branch is
 * highlighted, and back out when all branches are unhighlighted. HighlightBranch and
 * UnhighlightAllBranches lead to ZoomTo and Unzoom. ZoomIn finds the target scale and anchored
 * position for the branch's zoom_target control, and ZoomOut sets targets of scale 1 and position
 * zero. Either one sets the shared start and end fields and the _lerp flag. Update then
 * interpolates over a quarter second and, at the end, shows or hides the border and, for zoompops,
 * raises the open event. Start must run first because it builds the border's RectTransform, and
 * isZoompop must be assigned before dependencies are verified.
 */
using System;
using System.Xml;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects
{
    public class LoadedMediaDriverZoompan : LoadedMediaDriver, IBranchingHighlight
    {
        public LoadedMediaDriverZoompan() { }

        #region Events

        //! Raised when the zoommpop should open.
        public event Action<XmlNode, Rect> OnRequestZoompopOpen
        {
            add { _onRequestZoompopOpen += value; }
            remove { _onRequestZoompopOpen -= value; }
        }
        /// <summary>
        /// Backing delegate, raised only from OpenZonepopPopup once a zoom-in animation finishes.
        /// </summary>
        private event Action<XmlNode, Rect> _onRequestZoompopOpen;

        //! Raised when the zoompop should close.
        public event Action OnRequestZoompopClose
        {
            add { _onRequestZoompopClose += value; }
            remove { _onRequestZoompopClose -= value; }
        }
        /// <summary>
        /// Backing delegate, raised from ZoomOut through CloseZonepopPopup when isZoompop is true.
        /// </summary>
        private event Action _onRequestZoompopClose;

        #endregion

        #region Public properties

        //! True if the LoadedMediaDriverZoompan is associated with a Zoompop
        public bool isZoompop { private get { return _isZoompop.Value; } set { _isZoompop = value; } }

        #endregion

        #region LoadedMediaDriver

        /// <summary>
        /// Fails unless isZoompop was assigned; the isZoompop getter reads Nullable.Value, which
        /// would throw when no value has been set.
        /// </summary>
        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();
            Contract.Requires(_isZoompop.HasValue, "_isZoompop is not null");
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// The border object is created here so that Start can add its components and parent it.
        /// </summary>
        private void Awake()
        {
            _border = new GameObject("Border");
        }

        protected override void Start()
        {
            base.Start();

            // Required to prevent the loaded media from moving off the zoomable when the image was zoomed in,
            // unzoomed, and then the original image was resized.
            mainLoadedMediaComponent.aspectRatioFitterForLoadedMediaComponent.maintainPosition = true;

            // NOTE: This is necessary on the Mac.
            mainLoadedMediaComponent.gameObject.AddComponent<RawImage>();
            // The Mask on the media object clips child graphics to the media's rect while it is
            // scaled up.
            _maskComponent = mainLoadedMediaComponent.gameObject.AddComponent<Mask>();

            // NOTE: Turn off the Mask's Show Mask Graphic so that the mask doesn't affect its appearance.
            _maskComponent.showMaskGraphic = false;

            // Border code.
            _borderRectTransformComponent = _border.AddComponent<RectTransform>();

            // Wwe need to specify these.
            _borderRectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
            // Centered anchors and pivot mean that ZoomIn's anchoredPosition values are offsets
            // from the parent's center; the 100 by 100 size is replaced on every ZoomIn.
            _borderRectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
            _borderRectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
            _borderRectTransformComponent.sizeDelta = new Vector2(100f, 100f);

            // With a zoom safe area the border gets a themed outline; without one it gets only a
            // rounded image that ignores raycasts, so _borderOutlineComponent stays null.
            if(zoomSafeArea != null)
            {
                _border.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("frame/with_zoom_safe_area/raw_image_rounded"));
                _borderOutlineComponent = _border.AddComponent<Outline>(localThemeXml.SelectSingleNode("frame/outline"));
            }
            else
            {
                _border.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("frame/without_zoom_safe_area/raw_image_rounded")).raycastTarget = false;
            }

            // Sets the outline thickness for an unzoomed container; it does nothing when no
            // outline was added.
            SetOutlineSizeGivenContainerScale(1.0f);

            borderVisible = false;

            // With a safe area the border is a child of the container, so it scales and moves with
            // the zoomed content; otherwise it stays fixed over this object, where ZoomIn sizes it
            // to the whole parent.
            if (zoomSafeArea != null)
            {
                _border.transform.SetParent(container.transform, false);
            }
            else
            {
                _border.transform.SetParent(gameObject.transform, false);
            }
        }

        #endregion

        #region IBranchingHighlight

        /// <summary>
        /// A highlight that does not come from a control disables every Control under the
        /// container's parent; respondingToControl is also passed on as zoomInPlace.
        /// </summary>
        public void HighlightBranch(int branchNumber, bool respondingToControl)
        {
            if(!respondingToControl)
            {
                foreach(var control in container.transform.parent.gameObject.GetComponentsInChildren<Control>())
                {
                    control.interactable = false;
                }
            }

            ZoomTo(branchNumber, respondingToControl);
        }

        /// <summary>
        /// Zooms out first, then turns back on every Control that HighlightBranch may have
        /// disabled.
        /// </summary>
        public void UnhighlightAllBranches()
        {
            Unzoom();

            foreach(var control in container.transform.parent.gameObject.GetComponentsInChildren<Control>())
            {
                control.interactable = true;
            }
        }

        #endregion

        #region Interface

        /// <summary>
        /// Nullable so that VerifyDependencies can tell an unassigned value from false.
        /// </summary>
        private System.Nullable<bool> _isZoompop;

        /// <summary>
        ///     Zoom driver things.
        /// </summary>
        private const float _totalTime = 0.25f;
        /// <summary>
        /// While _lerp is true, Update advances the animation; _currentTime counts seconds and is
        /// clamped to _totalTime.
        /// </summary>
        private bool   _lerp;
        private float  _currentTime;

        /// <summary>
        /// Snapshots taken from the container's current state, so a zoom that starts mid-animation
        /// continues from where the container is.
        /// </summary>
        private Vector3 _startZoomScale;
        private Vector3 _endZoomScale;
        private Vector2 _startZoomPosition;
        private Vector2 _endZoomPosition;

        /// <summary>
        /// Tells Update whether, at the end of the animation, to show the border and open a zoompop
        /// or to hide the border.
        /// </summary>
        private bool   _zoomingIn  = false;
        private GameObject _border = null;
        private Outline _borderOutlineComponent = null;

        /// <summary>
        /// Zero means that no branch is zoomed; valid branches start at 1.
        /// </summary>
        private int _currentBranchNumber;
        private RectTransform _borderRectTransformComponent = null;
        private Mask _maskComponent = null;

        //! Xml zoom safe area - retrieve lazily as necessary.
        private XmlNode zoomSafeArea
        {
            // Scans the child control nodes on every access and returns the first one whose type
            // is zoom_safe_area, or null.
            get
            {
                foreach(XmlNode n in xml.SelectNodes("control"))
                {
                    if(n.GetString("@type") == "zoom_safe_area")
                    {
                        return (n);
                    }
                }

                return (null);
            }
        }

        private bool borderVisible
        {
            set { _border.SetActive(value); }
        }

        private bool IsValidBranchNumber(int branchNumber)
        {
            // Branch numbers count the branch siblings under xml's parent, starting at 1: with
            // three branch nodes, 1 to 3 are valid, and 0 or 4 are not.
            return ((xml != null) && (xml.ParentNode != null) && ((branchNumber > 0) && (branchNumber <= xml.ParentNode.SelectNodes("branch").Count)));
        }

        private XmlNode GetBranch(int branchNumber)
        {
            // The XPath position predicate is 1-based, which matches IsValidBranchNumber.
            return (xml.ParentNode.SelectSingleNode("branch[" + branchNumber + "]"));
        }

        /// <summary>
        /// Asking again for the current branch does nothing. With touch input the view first starts
        /// to unzoom, and a found target then overwrites those animation targets. A branch that is
        /// invalid or has no matching zoom_target ends in Unzoom, which also resets
        /// _currentBranchNumber to 0.
        /// </summary>
        private void ZoomTo(int branchNumber, bool zoomInPlace)
        {
            if(branchNumber != _currentBranchNumber)
            {
                if(BaseInputEventProcessor.usingTouchInput)
                {
                    Unzoom();
                }

                if(IsValidBranchNumber(branchNumber))
                {
                    _currentBranchNumber = branchNumber;

                    foreach(XmlNode control in xml.SelectNodes("control"))
                    {
                        if(control.GetString("@type") == "zoom_target")
                        {
                            if(control.GetInt("@branch") == branchNumber)
                            {
                                ZoomIn(control, branchNumber, zoomInPlace);
                                return;
                            }
                        }
                    }
                }

                Unzoom();
            }
        }

        private void Unzoom()
        {
            _currentBranchNumber = 0;
            ZoomOut();
        }

        private void ZoomIn(XmlNode control, int branchNumber, bool zoomInPlace)
        {
            borderVisible = false;
            ISizeLimited sizeLimitedComponent = gameObject.GetComponent<ISizeLimited>();
            // Half of the size limit is treated as the media's size in XML units.
            Vector2 maxLoadedMediaSize = new Vector2(sizeLimitedComponent.maxSize.x / 2.0f, sizeLimitedComponent.maxSize.y / 2.0f);
            Vector2 parentSize = new Vector2(((RectTransform)container.transform).rect.width, ((RectTransform)container.transform).rect.height);
            // Factors that convert XML coordinates into the container's rect units: a maxSize of
            // 2000 by 1000 gives 1000 by 500, and with a parent of 500 by 250 both factors are
            // 0.5.
            Vector2 parentToLoadedMediaAverageScale = new Vector2(parentSize.x / maxLoadedMediaSize.x,
                                                                  parentSize.y / maxLoadedMediaSize.y);

            Rect zoomRectangle = new Rect();
            if(zoomSafeArea != null)
            {
                zoomRectangle.size = new Vector2(zoomSafeArea.GetFloat("@width") * parentToLoadedMediaAverageScale.x,
                                                 zoomSafeArea.GetFloat("@height") * parentToLoadedMediaAverageScale.y);
            }
            else
            {
                zoomRectangle.size = parentSize;
            }

            // The zoom rectangle is centered on the control itself, on the safe area, or on the
            // parent, in that order of preference.
            if(zoomInPlace ||
               GetBranch(branchNumber).GetBool("@zoom_in_place", false))
            {
                // The control is already in the zoom safe area, so use its position.
                zoomRectangle.center = new Vector2((control.GetFloat("@x") + control.GetFloat("@width") * 0.5f) * parentToLoadedMediaAverageScale.x,
                                                   (control.GetFloat("@y") + control.GetFloat("@height") * 0.5f) * parentToLoadedMediaAverageScale.y);
            }
            else if(zoomSafeArea != null)
            {
                // The control is not in the zoom safe area, so use the zoom safe area.
                zoomRectangle.center = new Vector2((zoomSafeArea.GetFloat("@x") + zoomSafeArea.GetFloat("@width") * 0.5f) * parentToLoadedMediaAverageScale.x,
                                                   (zoomSafeArea.GetFloat("@y") + zoomSafeArea.GetFloat("@height") * 0.5f) * parentToLoadedMediaAverageScale.y);
            }
            else
            {
                // There is no zoom safe area. Zoom centered around the parent instead.
                zoomRectangle.center = new Vector2(parentSize.x * 0.5f,
                                                   parentSize.y * 0.5f);
            }

            // Each clamp moves the violating edge inward by the overshoot and the opposite edge
            // inward by the same amount, so the center is kept and the size shrinks: with a parent
            // width of 500, a span of 350 to 550 becomes 400 to 500.
            if(zoomRectangle.xMax > parentSize.x)
            {
                float diff = zoomRectangle.xMax - parentSize.x;
                zoomRectangle.xMin += diff;
                zoomRectangle.xMax -= diff;
            }

            if(zoomRectangle.xMin < 0.0f)
            {
                float diff = 0.0f - zoomRectangle.xMin;
                zoomRectangle.xMin += diff;
                zoomRectangle.xMax -= diff;
            }

            if(zoomRectangle.yMax > parentSize.y)
            {
                float diff = zoomRectangle.yMax - parentSize.y;
                zoomRectangle.yMin += diff;
                zoomRectangle.yMax -= diff;
            }

            if(zoomRectangle.yMin < 0.0f)
            {
                float diff = 0.0f - zoomRectangle.yMin;
                zoomRectangle.yMin += diff;
                zoomRectangle.yMax -= diff;
            }

            // The control's rect in container units, measured with y running down from the top, as
            // in the XML.
            Rect targetRectangle = new Rect((control.GetFloat("@x")) * parentToLoadedMediaAverageScale.x,
                                            (control.GetFloat("@y")) * parentToLoadedMediaAverageScale.y,
                                            (control.GetFloat("@width")) * parentToLoadedMediaAverageScale.x,
                                            (control.GetFloat("@height")) * parentToLoadedMediaAverageScale.y);

            // Takes the largest scale at which the target still fits the zoom rectangle on both
            // axes: a zoom area of 400 by 200 and a target of 100 by 100 give min(4, 2) = 2.
            float containerScale = Mathf.Min(zoomRectangle.width / targetRectangle.size.x, zoomRectangle.height / targetRectangle.size.y);

            // The computed scale never shrinks the content, but the zoom_scale override below is
            // used unclamped.
            containerScale = Mathf.Max(1.0f, containerScale);

            // Use the zoom_scale on the branch if specified, otherwise fall back to the calculated container scale.
            if(GetBranch(branchNumber).NodeHasValue("@zoom_scale"))
            {
                containerScale = GetBranch(branchNumber).GetFloat("@zoom_scale");
            }

            // For some reason the scale affects the apparent translation. Normalize that.
            Vector2 newContainerPosition = new Vector2(0.0f, 0.0f);
            // Moves the target center onto the zoom rectangle center, flipping y because
            // anchoredPosition y points up. For a parent of 500 by 250, a target center of (100,
            // 50), scale 2 and a zoom center of (250, 125), x = 150·2+250−250 = 300 and y =
            // −75·2−125+125 = −150.
            newContainerPosition.x -= targetRectangle.center.x - parentSize.x * 0.5f;
            newContainerPosition.y += targetRectangle.center.y - parentSize.y * 0.5f;
            newContainerPosition.x *= containerScale;
            newContainerPosition.y *= containerScale;

            // https://blogs.unity3d.com/2014/06/03/the-quest-for-the-rect-transform/
            newContainerPosition.x += zoomRectangle.center.x;
            newContainerPosition.y -= zoomRectangle.center.y;

            // Now put it in the correct space.
            newContainerPosition.x -= parentSize.x * 0.5f;
            newContainerPosition.y += parentSize.y * 0.5f;

            if(zoomSafeArea != null)
            {
                // The border is a child of the container here, so it is sized to the unscaled
                // target and the container's scale enlarges it.
                Vector2 newBorderSize = targetRectangle.size * 1.0f;
                _borderRectTransformComponent.sizeDelta = newBorderSize;

                // Starts at the parent's top-left corner relative to its center, then adds the
                // target center with y flipped.
                Vector2 newBorderPosition = new Vector2(-parentSize.x * 0.5f,
                                                         parentSize.y * 0.5f);

                newBorderPosition.x += targetRectangle.center.x;
                newBorderPosition.y -= targetRectangle.center.y;
                _borderRectTransformComponent.anchoredPosition = newBorderPosition;

                // Thins the outline in proportion to the zoom, so it keeps the same thickness on
                // screen.
                SetOutlineSizeGivenContainerScale(containerScale);
            }
            else
            {
                // Without a safe area the border covers the whole parent and is shown at once, not
                // at the end of the animation.
                _borderRectTransformComponent.sizeDelta = parentSize;
                _borderRectTransformComponent.anchoredPosition = new Vector2(0.0f, 0.0f);
                SetOutlineSizeGivenContainerScale(1.0f);
            }

            if(zoomSafeArea == null)
            {
                borderVisible = true;
            }

            // Starting from the current transform lets a new zoom interrupt one that is still
            // running.
            _startZoomScale = container.transform.localScale;
            _endZoomScale = new Vector3(containerScale, containerScale, 1.0f);
            _startZoomPosition = ((RectTransform)container.transform).anchoredPosition;
            _endZoomPosition = newContainerPosition;

            _currentTime = 0.0f;
            _zoomingIn = true;
            _lerp = true;
        }

        /// <summary>
        /// With a safe area the border hides as soon as zooming out starts; a zoompop is asked to
        /// close before the animation begins.
        /// </summary>
        private void ZoomOut()
        {
            if(zoomSafeArea != null)
            {
                borderVisible = false;
            }

            if(isZoompop)
            {
                CloseZonepopPopup();
            }

            _startZoomScale = container.transform.localScale;
            _endZoomScale = new Vector3(1.0f, 1.0f, 1.0f);
            _startZoomPosition = ((RectTransform)container.transform).anchoredPosition;
            _endZoomPosition = new Vector2(0.0f, 0.0f);

            _currentTime = 0.0f;
            _zoomingIn = false;
            _lerp = true;
        }

        /// <summary>
        /// Divides the themed effect distance by the container scale times this object's lossy x
        /// scale: a distance of 4 with a scale of 2 and a lossy scale of 1 gives 2.
        /// </summary>
        private void SetOutlineSizeGivenContainerScale(float scale)
        {
            if(_borderOutlineComponent != null)
            {
                scale *= this.transform.GetLossyScaleXSafe();

                _borderOutlineComponent.effectDistance = new Vector2(localThemeXml.GetFloat("frame/outline/effect_distance/x") / scale,
                                                                     localThemeXml.GetFloat("frame/outline/effect_distance/y") / scale);
            }
        }

        private void Update()
        {
            if(_lerp)
            {
                _currentTime += Time.deltaTime;

                // Clamping makes the last frame land exactly on the end values and makes the
                // equality check below reliable, since both sides hold the same constant.
                if(_currentTime > _totalTime)
                {
                    _currentTime = _totalTime;
                }

                // t runs from 0 to 1 over the quarter second, with the same t for scale and
                // position.
                float t = _currentTime / _totalTime;

                container.transform.localScale = Vector3.Lerp(_startZoomScale, _endZoomScale, t);
                ((RectTransform)container.transform).anchoredPosition = Vector2.Lerp(_startZoomPosition, _endZoomPosition, t);

                if(_currentTime == _totalTime)
                {
                    _lerp = false;

                    if(IsValidBranchNumber(_currentBranchNumber))
                    {
                        // zoom_border defaults to true; when it is false, the border keeps
                        // whatever visibility ZoomIn gave it.
                        if(GetBranch(_currentBranchNumber).GetBool("@zoom_border", true))
                        {
                            if(_zoomingIn)
                            {
                                borderVisible = true;
                            }
                            else
                            {
                                borderVisible = false;
                            }
                        }
                    }

                    // Any finished zoom-out hides the border, whatever the branch settings are.
                    if(!_zoomingIn)
                    {
                        borderVisible = false;
                    }

                    // A zoompop opens only after a zoom-in has finished on a valid branch; it
                    // receives the branch node and the rect that LoadedMedia reports for that
                    // branch.
                    if(isZoompop && IsValidBranchNumber(_currentBranchNumber) && _zoomingIn)
                    {
                        LoadedMedia loadedMedia = gameObject.GetComponent<LoadedMedia>();
                        OpenZonepopPopup(GetBranch(_currentBranchNumber), loadedMedia.ControlRectBranch(_currentBranchNumber));
                    }
                }
            }
        }

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        private void OpenZonepopPopup(XmlNode xml, Rect targetRectangle)
        {
            if(_onRequestZoompopOpen != null)
            {
                _onRequestZoompopOpen(xml, targetRectangle);
            }
        }

        /// <summary>
        /// Same as OpenZonepopPopup, but for the close event.
        /// </summary>
        private void CloseZonepopPopup()
        {
            if(_onRequestZoompopClose != null)
            {
                _onRequestZoompopClose();
            }
        }

        #endregion
    }
}
