/*
 * Builds and shows a popup window for zonepop content next to a target control, a list of
 * controls, or another object. Start checks that every setter has been called, creates a child
 * Page, adds a sorting-override Canvas, a hidden CanvasGroup and layout components, then loads
 * page XML built from the zonepop node's first content child and title. When the Page reports it
 * is ready, the popup shrinks oversized media, computes a screen-fit scale, sets its pivot and
 * position relative to the target, and fades and scales in through a coroutine. After a further
 * wait it raises OnDisplayStarted, clears the targets' loading flags and starts the page display.
 * Dismiss stops that coroutine and destroys the window.
 */
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform
{
    public class PageBranchZonepopPopup : MonoBehaviour, IThemed, IXmlDriven, IDismissable, IControllableGroup
    {
        /// <summary>
        /// Raised from AppearDismissCoroutine after the fade-in and the follow-up wait, just before
        /// the page begins display, and cleared in OnDestroy so subscribers are not held by a
        /// destroyed window.
        /// </summary>
        public event Action<PageBranchZonepopPopup> OnDisplayStarted;

        /// <summary>
        /// The full theme is handed to the Page as its theme, and its template_component/content
        /// node becomes the Page's local theme.
        /// </summary>
        public XmlNode fullThemeXml
        {
            private get { return _fullThemeXml; }
            set { _fullThemeXml = value; }
        }
        /// <summary>
        /// Supplies the window background colour, the outline node and the default window width
        /// used in Start.
        /// </summary>
        public XmlNode localThemeXml
        {
            private get { return _localThemeXml; }
            set { _localThemeXml = value; }
        }
        /// <summary>
        /// The zonepop node: read for its content and title children, its voice children and its
        /// zone_pop_* attributes.
        /// </summary>
        public XmlNode xml
        {
            get { return _xml; }
            set { _xml = value; }
        }

        public PageBranchZonepopPopup() : base() { }

        /// <summary>
        /// Applied to localScale by the appear coroutine and to the corner measurements in
        /// SetPosition; SetScreenFitScale caps it at 1, and it stays 1 until that runs.
        /// </summary>
        private float _screenFitScale = 1;

        /// <summary>
        /// Margin, in local units multiplied by lossyScale, kept between the window and each screen
        /// edge when SetPosition clamps the pivot.
        /// </summary>
        private const float PADDING = 20;
        /// <summary>
        /// Rect height, in local units, above which SetMediaHeights shrinks media, and the goal
        /// that ApproachSize searches toward.
        /// </summary>
        private const float MAX_ZONEPOP_HEIGHT = 1200;

        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;
        private XmlNode _xml;
        /// <summary>
        /// Its center is compared with the screen center and becomes the window's position, so it
        /// is treated as screen coordinates; its width and height set the placement offsets.
        /// </summary>
        private Rect _targetRectangle;
        public Rect targetRectangle { private get { return _targetRectangle; } set { _targetRectangle = value; } }
        /// <summary>
        /// A Control, a List&lt;Control&gt; or another object; its type decides the canvas sorting
        /// order, whether placement offsets apply, and which controls get their loading flag
        /// cleared.
        /// </summary>
        private object _target;
        public object target { set { _target = value; } }
        /// <summary>
        /// When non-empty, this overrides the zone_pop_angle attribute; it must be set to a string,
        /// even an empty one, before Start.
        /// </summary>
        private string _zonepopAngle;
        public string zonepopAngle { set { _zonepopAngle = value; } }
        /// <summary>
        /// When non-empty, this overrides the zone_pop_location attribute; an empty string means
        /// the attribute is used instead.
        /// </summary>
        private string _zonepopLocation;
        public string zonepopLocation { set { _zonepopLocation = value; } }

        private Page _pageComponent;
        private RectTransform _rectTransformComponent;
        private CanvasGroup _canvasGroupComponent;
        /// <summary>
        /// The running appear coroutine, or null. ZoomIn starts none while it is set, and Dismiss
        /// stops it.
        /// </summary>
        private Coroutine _zoomer;
        /// <summary>
        /// The window's preferred width, kept so ApproachSize can use it as the lower bound for
        /// media heights.
        /// </summary>
        private float _windowWidth;
        /// <summary>
        /// Makes Dismiss act only once.
        /// </summary>
        private bool _dismissed;

        /// <summary>
        /// Each of the six values checked here is read without null checks in Start or later, so
        /// all setters must run before Start.
        /// </summary>
        private void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_xml != null, "_xml is not null");
            Contract.Requires(_target != null, "_target is not null");
            Contract.Requires(_zonepopAngle != null, "_zonepopAngle is not null");
            Contract.Requires(_zonepopLocation != null, "_zonepopLocation is not null");
        }

        private void Awake()
        { }

        /// <summary>
        /// The Page is created and subscribed first, and LoadPage runs last, so the components and
        /// _windowWidth that the ready callback uses already exist.
        /// </summary>
        private void Start()
        {
            VerifyDependencies();
            // Add page, but don't display it yet.
            GameObject pageGameObject = new GameObject();
            pageGameObject.transform.SetParent(gameObject.transform, false);
            _pageComponent = pageGameObject.AddComponent<Page>();
            _pageComponent.fullThemeXml = fullThemeXml;
            _pageComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content");
            // The media panel background is shown only when zone_pop_transparent reads as false.
            _pageComponent.showMediaPanelBackground = !xml.GetBool("@zone_pop_transparent", true);
            _pageComponent.OnNavigate += OnNavigate;
            _pageComponent.OnReadyToDisplay += OnReadyToDisplay;
            _pageComponent.OnDisplayComplete += OnDisplayComplete;
            // Add and configure window visuals.
            _rectTransformComponent = gameObject.AddComponent<RectTransform>();
            Canvas canvasComponent = gameObject.AddComponent<Canvas>();
            canvasComponent.vertexColorAlwaysGammaSpace = true;
            canvasComponent.overrideSorting = true;
            // For a single Control with a maximum sorting order of 10 beneath it, the popup gets
            // 12. Without a control target it gets one above the maximum in its own hierarchy.
            if (_target is Control)
            {
                canvasComponent.sortingOrder = ((Control)_target).gameObject.transform.GetMaxSortingOrder() + 1 + 1; // +1 extra so zonepop bubble appears on top of control.
            }
            else if (_target is List<Control>)
            {
                if (((List<Control>)_target).Count > 0)
                {
                    canvasComponent.sortingOrder = ((List<Control>)_target)[0].gameObject.transform.GetMaxSortingOrder() + 1 + 1;
                }
                else // Clear playlist
                {
                    // An empty list has no control to sit above, so the popup's own hierarchy is
                    // used.
                    canvasComponent.sortingOrder = gameObject.transform.GetMaxSortingOrder() + 1;
                }
            }
            else
            {
                canvasComponent.sortingOrder = gameObject.transform.GetMaxSortingOrder() + 1;
            }
            _pageComponent.transform.SetParent(gameObject.transform, false);
            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            // Alpha 0 keeps the window invisible and non-interactive until the appear coroutine
            // fades it in, and it is also the coroutine's starting alpha.
            _canvasGroupComponent.alpha = 0;
            _canvasGroupComponent.interactable = false;
            _canvasGroupComponent.blocksRaycasts = false;
            HorizontalLayoutGroup horizontalLayoutGroupComponent = gameObject.AddComponent<HorizontalLayoutGroup>();
            // The rect follows the content's preferred size, which is what SetMediaHeights,
            // SetScreenFitScale and SetPosition measure after forcing a rebuild.
            ContentSizeFitter contentSizeFitterComponent = gameObject.AddComponent<ContentSizeFitter>();
            contentSizeFitterComponent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentSizeFitterComponent.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            gameObject.AddComponent<RawImageTag>().color = localThemeXml.GetColor("window/background_color");
            gameObject.AddComponent<Outline>(localThemeXml.SelectSingleNode("outline"));
            LayoutElement layoutElementComponent = gameObject.AddComponent<LayoutElement>();
            // Parent layout groups leave this window alone, so the pivot and position set in
            // SetPosition are not overridden.
            layoutElementComponent.ignoreLayout = true;
            if (xml.NodeHasValue("@zone_pop_width"))
            {
                // The attribute value is doubled: zone_pop_width 300 gives a preferred width of
                // 600.
                layoutElementComponent.preferredWidth = xml.GetFloat("@zone_pop_width") * 2.0f;
            }
            else
            {
                layoutElementComponent.preferredWidth = localThemeXml.GetFloat("window/width");
            }
            _windowWidth = layoutElementComponent.preferredWidth;
            LoadPage();
        }

        private void OnDestroy()
        {
            OnDisplayStarted = null;
        }

        private void OnNavigate(NavigationTarget target) { }

        /// <summary>
        /// The order matters: media heights change the size, the fit scale needs the final size,
        /// and positioning needs both size and scale before the window zooms in.
        /// </summary>
        private void OnReadyToDisplay(Page target)
        {
            if (ScreenReader.Instance != null && ScreenReader.Instance.enabled)
            {
                // With a screen reader active, the popup is registered as a non-focusable
                // accessible object, and it and every content object get an interactable-status
                // ignorer.
                gameObject.AddInteractableStatusIgnorer();
                gameObject.AddAccessible(IAccessible.ObjectType.ZonepopPopup, xml, null, null, null).focusable = false;
                foreach (PageContentObject pageContentObject in target.gameObject.GetComponentsInChildren<PageContentObject>())
                {
                    pageContentObject.gameObject.AddInteractableStatusIgnorer();
                }
            }
            SetMediaHeights();
            SetScreenFitScale();
            SetPosition();
            ZoomIn();
        }

        private void OnDisplayComplete(Page target) { }

        /// <summary>
        /// Builds the page XML: the first content child gets a vertical layout and a title header
        /// if there is a title; with no content but a title, an empty content node holds the
        /// header; with neither, nothing is loaded.
        /// </summary>
        private void LoadPage()
        {
            // Update xml to be an <content> node that displays all the widgets the zonepop had set.
            XmlNode pageXml = null;
            if (xml.SelectNodes("content").Count > 0)
            {
                // Cloning keeps the zonepop node unchanged by the attribute and header added
                // below.
                pageXml = xml.SelectSingleNode("content[1]").Clone();
                // Appending an attribute with an existing name replaces the old one, so any layout
                // already on the content is set to vertical.
                pageXml.Attributes.Append(pageXml.OwnerDocument.CreateAttribute("layout"));
                pageXml.SelectSingleNode("@layout").InnerXml = "vertical";
                // A title whose cleaned-up text is empty gets no header.
                if (xml.GetString("title").CleanUp(true) != "")
                {
                    AddTitleHeader(pageXml);
                }
            }
            else if (xml.GetString("title").CleanUp(true) != "")
            {
                pageXml = "<content></content>".Create(xml.OwnerDocument);
                AddTitleHeader(pageXml);
            }
            // Load page
            if (pageXml != null)
            {
                // Both calls return a node, and the reassignments keep the returned nodes for
                // Load.
                pageXml = pageXml.MarkAsZonepopContentPopup();
                pageXml = pageXml.NormalizeZonepopPopup();
                _pageComponent.Load(pageXml, true, false);
            }
        }

        /// <summary>
        /// Puts an H4 holding the cleaned title text in front of the page's children, and copies
        /// the zonepop's voice children into it when AllowTitleVoice allows.
        /// </summary>
        private void AddTitleHeader(XmlNode page)
        {
            // Voice is withheld when the parent's list type is pre_list, pre_list_with_target or
            // empty. A node with no parent always allows it.
            bool AllowTitleVoice()
            {
                if (xml != null && xml.ParentNode != null)
                {
                    if (xml.ParentNode.GetListType(true) == "pre_list" || xml.ParentNode.GetListType(true) == "" || xml.ParentNode.GetListType(true) == "pre_list_with_target")
                    {
                        return false;
                    }
                }
                return true;
            }

            XmlNode h4 = page.PrependChild("<H4><text>" + xml.GetString("title").CleanUp(true) + "</text></H4>");
            if (AllowTitleVoice())
            {
                // Voice nodes are cloned so the originals stay under the zonepop node.
                XmlNodeList voiceTagList = xml.SelectNodes("voice");
                foreach (XmlNode node in voiceTagList)
                {
                    h4.AppendChild(node.Clone());
                }
            }
        }

        /// <summary>
        /// After a rebuild, a window taller than MAX_ZONEPOP_HEIGHT gets a LayoutElement on each
        /// loaded media, starting at its maximum height. Priority 2 outranks the default-priority
        /// layout sources, and ApproachSize then searches for a height fraction.
        /// </summary>
        private void SetMediaHeights()
        { 
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformComponent);
            if (_rectTransformComponent.rect.height > MAX_ZONEPOP_HEIGHT)
            {
                List<LayoutElement> layoutElementComponents = new List<LayoutElement>();
                foreach (LoadedMedia loadedMediaComponent in _pageComponent.GetLoadedMediaComponents())
                {
                    LayoutElement layoutElementComponent = loadedMediaComponent.gameObject.AddComponent<LayoutElement>();
                    layoutElementComponent.preferredHeight = loadedMediaComponent.maxSize.y;
                    layoutElementComponent.layoutPriority = 2;
                    layoutElementComponents.Add(layoutElementComponent);
                }
                ApproachSize(layoutElementComponents, 0, 1);
            }
        }

        /// <summary>
        /// Bisects a fraction of each media's maxSize.y, raises heights below the window width to a
        /// floor, rebuilds, and halves the interval toward the side that keeps the height under the
        /// limit. Starting from 0 to 1, the interval narrows to under 0.01 after eight calls, and
        /// the last trial heights remain.
        /// </summary>
        private void ApproachSize(List<LayoutElement> layoutElementComponents, float minimumPercent, float maximumPercent)
        {
            float percent = (minimumPercent + maximumPercent) * 0.5f;
            foreach (LayoutElement layoutElementComponent in layoutElementComponents)
            {
                layoutElementComponent.preferredHeight = layoutElementComponent.gameObject.GetComponent<LoadedMedia>().maxSize.y * percent;
                // With a window width of 600 and a trial height of 500, a media item with aspect
                // ratio 1.5 gets 400, and one with aspect ratio 0.8 gets 600.
                if (layoutElementComponent.preferredHeight < _windowWidth)
                {
                    float aspectRatio = layoutElementComponent.gameObject.GetComponent<LoadedMedia>().aspectRatio;
                    if (aspectRatio > 1)
                    {
                        layoutElementComponent.preferredHeight = _windowWidth / aspectRatio;
                    }
                    else
                    {
                        layoutElementComponent.preferredHeight = _windowWidth;
                    }
                }
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformComponent);
            // The search also stops early if a rebuild lands exactly on the limit.
            if (Mathf.Abs(maximumPercent - minimumPercent) >= 0.01f)
            {
                if (_rectTransformComponent.rect.height > MAX_ZONEPOP_HEIGHT)
                {
                    foreach (LayoutElement layoutElementComponent in layoutElementComponents)
                    {
                        layoutElementComponent.preferredHeight /= percent;
                    }
                    ApproachSize(layoutElementComponents, minimumPercent, percent);
                }
                else if (_rectTransformComponent.rect.height < MAX_ZONEPOP_HEIGHT)
                {
                    foreach (LayoutElement layoutElementComponent in layoutElementComponents)
                    {
                        layoutElementComponent.preferredHeight /= percent;
                    }
                    ApproachSize(layoutElementComponents, percent, maximumPercent);
                }
            }
        }

        /// <summary>
        /// Destroys the window right away, without the fade-out path of AppearDismissCoroutine.
        /// Stopping _zoomer first keeps the appear sequence from running later steps.
        /// </summary>
        public void Dismiss()
        {
            if (!_dismissed)
            {
                _dismissed = true;
                if (_zoomer != null)
                {
                    StopCoroutine(_zoomer);
                }
                if (isActiveAndEnabled)
                {
                    RemoveWindow();
                }
                else
                {
                    RemoveWindow();
                }
            }
        }

        /// <summary>
        /// Fits the rect inside 1600 by 1200, less 80 times lossyScale, and never scales up. With
        /// lossyScale 1, a 2000 by 1000 rect gives min(1, 1520/2000, 1120/1000) = 0.76.
        /// </summary>
        private void SetScreenFitScale()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformComponent);
            _screenFitScale = Mathf.Min(1, (1600 - 80 * _rectTransformComponent.lossyScale.x) / _rectTransformComponent.rect.width, (1200 - 80 * _rectTransformComponent.lossyScale.y) / _rectTransformComponent.rect.height);
        }

        /// <summary>
        /// Chooses a direction from the target, sets the pivot so that the window lies along that
        /// direction at least radius units from the target center, then moves the pivot to keep the
        /// padded window on screen.
        /// </summary>
        private void SetPosition()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformComponent);
            // Calculate where to position the zonepop window.
            float radius = 200;
            // Calculate direction of window from target position.
            float length = 100000;
            Vector3 center = targetRectangle.center;
            Vector3 screenCenter = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
            // Reasonable default.
            float angle = Mathf.Atan2(screenCenter.y - center.y, screenCenter.x - center.x);
            // Try to display a tall zonepop window to the side of the target so that it can fit on the first try.
            if (_rectTransformComponent.rect.height > Screen.height * 0.5f / _rectTransformComponent.lossyScale.y)
            {
                if (center.x < screenCenter.x)
                {
                    angle = 0;
                    angle *= Mathf.Deg2Rad;
                }
                else
                {
                    angle = 180;
                    angle *= Mathf.Deg2Rad;
                }
            }
            if (_zonepopAngle != "")
            {
                // The input reads as clockwise degrees with 0 pointing up: 0 gives 450 degrees
                // (up), 90 gives 360 (right), and 180 gives 270 (down).
                angle = 360 - _zonepopAngle.ToFloat() + 90;
                angle *= Mathf.Deg2Rad;
            }
            else if (xml.NodeHasValue("@zone_pop_angle"))
            {
                angle = 360 - xml.GetFloat("@zone_pop_angle") + 90; // Need to remove the offset, because it was intended for threejs Y-up 3d space.
                angle *= Mathf.Deg2Rad;
            }
            Vector2 a = new Vector2(_rectTransformComponent.rect.center.x, _rectTransformComponent.rect.center.y);
            Vector2 b = new Vector2(a.x + length * Mathf.Cos(angle), a.y + length * Mathf.Sin(angle));
            // Finds where a long ray from the rect center along the angle leaves the rect.
            Vector2 pivot = MathUtilities.LineSegmentRectangleIntersection(a.x, a.y, b.x, b.y, _rectTransformComponent.rect.xMin, _rectTransformComponent.rect.xMax, _rectTransformComponent.rect.yMax, _rectTransformComponent.rect.yMin, 0.0f);
            if (_rectTransformComponent.rect.width != 0)
            {
                // Normalising the hit point and mirroring it puts the pivot on the edge facing the
                // target. For a 400 by 300 rect and angle 0, the hit point (200, 0) gives pivot
                // (0, 0.5).
                pivot.x = 1 - (pivot.x + _rectTransformComponent.rect.width * 0.5f) / _rectTransformComponent.rect.width;
            }
            if (_rectTransformComponent.rect.height != 0)
            {
                pivot.y = 1 - (pivot.y + _rectTransformComponent.rect.height * 0.5f) / _rectTransformComponent.rect.height;
            }
            if (_rectTransformComponent.rect.width != 0)
            {
                // Moving the pivot radius units outside that edge leaves a gap: in the 400-wide
                // example, x becomes 0 - 200/400 = -0.5, so the left edge sits 200 units right of
                // the target center.
                pivot.x -= (radius * Mathf.Cos(angle)) / _rectTransformComponent.rect.width;
            }
            if (_rectTransformComponent.rect.height != 0)
            {
                pivot.y -= (radius * Mathf.Sin(angle)) / _rectTransformComponent.rect.height;
            }
            _rectTransformComponent.pivot = pivot;
            _rectTransformComponent.position = center;
            // Reposition window based on placement node value.
            if (xml.NodeHasValue("@zone_pop_location") || _zonepopLocation != "")
            {
                Vector3 position = center;
                string placement = (_zonepopLocation != "") ? _zonepopLocation : xml.GetString("@zone_pop_location");
                float halfTargetWidth = targetRectangle.width * 0.5f;
                float halfTargetHeight = targetRectangle.height * 0.5f;
                if (!targetIsZonepopThrobber)
                {
                    if (placement == "1") // TOP_LEFT
                    {
                        position.x -= halfTargetWidth;
                        position.y += halfTargetHeight;
                    }
                    else if (placement == "2") // TOP_CENTER
                    {
                        position.y += halfTargetHeight;
                    }
                    else if (placement == "3") // TOP_RIGHT
                    {
                        position.x += halfTargetWidth;
                        position.y += halfTargetHeight;
                    }
                    else if (placement == "4") // RIGHT
                    {
                        position.x += halfTargetWidth;
                    }
                    else if (placement == "5") // BOTTOM_RIGHT
                    {
                        position.x += halfTargetWidth;
                        position.y -= halfTargetHeight;
                    }
                    else if (placement == "6") // BOTTOM_CENTER
                    {
                        position.y -= halfTargetHeight;
                    }
                    else if (placement == "7") // BOTTOM_LEFT
                    {
                        position.x -= halfTargetWidth;
                        position.y -= halfTargetHeight;
                    }
                    else if (placement == "8") // LEFT
                    {
                        position.x -= halfTargetWidth;
                    }
                }
                _rectTransformComponent.position = position;
            }
            // Corners are measured at the fit scale the coroutine will apply, so the clamping
            // matches the final on-screen size.
            Vector2 scaledSize = _rectTransformComponent.rect.size * _screenFitScale;
            Vector3[] corners = new Vector3[4];
            _rectTransformComponent.GetScaledWorldCorners(corners, _screenFitScale);
            float left = corners[0].x - PADDING * _rectTransformComponent.lossyScale.x;
            float right = corners[2].x + PADDING * _rectTransformComponent.lossyScale.x;
            float top = corners[1].y + PADDING * _rectTransformComponent.lossyScale.y;
            float bottom = corners[0].y - PADDING * _rectTransformComponent.lossyScale.y;
            // Clamp sides so that it's not too close to an edge.
            if (right > Screen.width)
            {
                Vector2 p = _rectTransformComponent.pivot;
                p.x += (right - Screen.width) / _rectTransformComponent.lossyScale.x / scaledSize.x;
                _rectTransformComponent.pivot = p;
            }
            else if (left < 0)
            {
                Vector2 p = _rectTransformComponent.pivot;
                p.x -= (0 - left) / _rectTransformComponent.lossyScale.x / scaledSize.x;
                _rectTransformComponent.pivot = p;
            }
            if (top > Screen.height)
            {
                Vector2 p = _rectTransformComponent.pivot;
                p.y += (top - Screen.height) / _rectTransformComponent.lossyScale.y / scaledSize.y;
                _rectTransformComponent.pivot = p;
            }
            else if (bottom < 0)
            {
                Vector2 p = _rectTransformComponent.pivot;
                p.y -= (0 - bottom) / _rectTransformComponent.lossyScale.y / scaledSize.y;
                _rectTransformComponent.pivot = p;
            }
        }

        private void ZoomIn()
        {
            if (_zoomer == null)
            {
                // 0.125 seconds for the appear animation.
                _zoomer = StartCoroutine(AppearDismissCoroutine(0.125f, false));
            }
        }

        /// <summary>
        /// Interpolates alpha and uniform scale from the current alpha toward 0 or 1, times the fit
        /// scale, rebuilding the layout each frame. When transitions are disabled the loop is
        /// skipped and the final values are set at once.
        /// </summary>
        private IEnumerator AppearDismissCoroutine(float seconds, bool dismiss)
        {
            if (PlatformSettings.disableTransitions)
            {
                seconds = 0;
            }
            float timer;
            float begin = _canvasGroupComponent.alpha;
            // Callouts stay hidden while the window animates and reappear one frame after the
            // final scale is set.
            _pageComponent.showCallouts = false;
            float finish = dismiss ? 0 : 1;
            timer = 0;
            while (timer < seconds)
            {
                float normalizedTime = timer / seconds;
                float value = Mathf.Lerp(begin, finish, normalizedTime);
                _canvasGroupComponent.alpha = value;
                _rectTransformComponent.localScale = new Vector3(value * _screenFitScale, value * _screenFitScale, value * _screenFitScale);
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformComponent);
                yield return null;
                // The timer advances after the yield, so the first frame shows the starting value.
                // At 60 fps, 0.125 seconds takes about eight frames.
                timer += Time.deltaTime;
            }
            _canvasGroupComponent.alpha = finish;
            _rectTransformComponent.localScale = new Vector3(finish * _screenFitScale, finish * _screenFitScale, finish * _screenFitScale);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformComponent);
            // _zoomer is cleared here, so a Dismiss during the wait below does not stop this
            // coroutine, but destroying the object ends it.
            _zoomer = null;
            yield return null;
            _pageComponent.showCallouts = true;
            if (dismiss)
            {
                RemoveWindow();
            }
            else
            {
                // Display waits 2.75 seconds when Sound.HasSounds is true and 0.75 seconds
                // otherwise.
                if (Sound.HasSounds())
                {
                    timer = 0;
                    while (timer < 2.75f)
                    {
                        yield return null;
                        timer += Time.deltaTime;
                    }
                }
                else
                {
                    timer = 0;
                    while (timer < 0.75f)
                    {
                        yield return null;
                        timer += Time.deltaTime;
                    }
                }
                if (OnDisplayStarted != null)
                {
                    OnDisplayStarted(this);
                }
                StopZonepopThrobberLoadingAnimation();
                _pageComponent.BeginDisplay();
            }
        }

        /// <summary>
        /// Destroying the GameObject also removes the Page child and runs OnDestroy.
        /// </summary>
        private void RemoveWindow()
        {
            GameObject.Destroy(gameObject);
        }

        /// <summary>
        /// Explicit IXmlDriven implementation that returns this component's GameObject.
        /// </summary>
        GameObject IXmlDriven.gameObject => gameObject;

        /// <summary>
        /// Clears loading on every control in a list target or on a single Control target; any
        /// other target is left untouched.
        /// </summary>
        private void StopZonepopThrobberLoadingAnimation()
        {
            if (_target is List<Control>)
            {
                List<Control> controls = (List<Control>)_target;
                foreach (Control control in controls)
                {
                    control.loading = false;
                }
            }
            else if (_target is Control)
            {
                Control control = (Control)_target;
                control.loading = false;
            }
        }

        /// <summary>
        /// True only for a single Control flagged isZonePopThrobber; a list target never counts.
        /// </summary>
        private bool targetIsZonepopThrobber
        {
            get
            {
                if (_target != null && _target is Control && ((Control)_target).isZonePopThrobber)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
