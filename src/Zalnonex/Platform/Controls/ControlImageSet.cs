/*
 * Loads up to three images described by the control's XML (default, hovered and visited media) as
 * LoadedMedia children, and shows at most one of them according to the hovered and visited flags.
 * LoadMedia counts each load it starts, and OnMediaReadyToDisplay counts it down and resizes this
 * object; once nothing is pending, OnReadyToDisplay fires a single time. Awake takes its XML from
 * a Control on the same object and may turn the RawImage into a shape mask. fullThemeXml has to be
 * set before LoadMedia, because every load reads it. Each write to alpha, visible, material,
 * hovered or visited reapplies all images through SetImageProperties.
 */
using System;
using System.Xml;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.Controls
{
    public class ControlImageSet : MonoBehaviour, IXmlDriven
    {
        private RectTransform _rectTransformComponent;
        private RawImage _rawImageComponent;

        private XmlNode _xml;
        /// <summary>
        /// The setter skips the raycast update when it is called before Awake creates the RawImage,
        /// or when the XML is null.
        /// </summary>
        public XmlNode xml
        {
            get { return _xml; }
            set
            {
                _xml = value;

                if (_rawImageComponent != null && _xml != null)
                {
                    // The RawImage receives raycasts only when there is hovered or visited media
                    // but no default media, or when a zoom trigger exists.
                    _rawImageComponent.raycastTarget = hasOnlyHoveredOrVisitedImageSpecified;
                    if (ControlUtilities.HasZoomInTrigger(xml, true, true, true) || ControlUtilities.HasZoomOutTrigger(xml, true, true, true))
                        _rawImageComponent.raycastTarget = true;
                }
            }
        }

        private XmlNode _fullThemeXml;
        public XmlNode fullThemeXml
        {
            get { return _fullThemeXml; }
            set { _fullThemeXml = value; }
        }

        private float _alpha = 1.0f;
        /// <summary>
        /// Write-only, like visible, material, hovered and visited; each write stores the value and
        /// then reapplies every image.
        /// </summary>
        public float alpha
        {
            set
            {
                _alpha = value;
                SetImageProperties();
            }
        }

        private bool _visible = true;
        public bool visible
        {
            set
            {
                _visible = value;
                SetImageProperties();
            }
        }

        private Material _material;
        public Material material
        {
            set
            {
                _material = value;
                SetImageProperties();
            }
        }

        private bool _hovered;
        public bool hovered
        {
            set
            {
                _hovered = value;
                SetImageProperties();
            }
        }

        private bool _visited;
        public bool visited
        {
            set
            {
                _visited = value;
                SetImageProperties();
            }
        }

        private event Action<ControlImageSet> _onReadyToDisplay;
        /// <summary>
        /// Subscribers are cleared after the event fires, so each handler runs at most once.
        /// </summary>
        public event Action<ControlImageSet> OnReadyToDisplay
        {
            add
            {
                _onReadyToDisplay += value;
            }
            remove
            {
                _onReadyToDisplay -= value;
            }
        }

        /// <summary>
        /// Counts the loads started by the latest LoadMedia call that have not yet reported ready;
        /// LoadMedia resets it to zero first.
        /// </summary>
        private int _mediaToLoad;

        /// <summary>
        /// When hovered or visited media is missing, those fields point at the default component,
        /// so one LoadedMedia can sit in several fields.
        /// </summary>
        private LoadedMedia _defaultImageLoadedMediaComponent;
        private LoadedMedia _hoveredImageLoadedMediaComponent;
        private LoadedMedia _visitedImageLoadedMediaComponent;

        /// <summary>
        /// True if any field is set, including fields that only alias the default component.
        /// </summary>
        public bool hasLoadedImages
        {
            get
            {
                if (_defaultImageLoadedMediaComponent != null)
                    return true;
                if (_hoveredImageLoadedMediaComponent != null)
                    return true;
                if (_visitedImageLoadedMediaComponent != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Like hasLoadedImages, but the component's own visible flag must also be set.
        /// </summary>
        public bool hasVisibleLoadedImages
        {
            get
            {
                if (_defaultImageLoadedMediaComponent != null && _defaultImageLoadedMediaComponent.visible)
                    return true;
                if (_hoveredImageLoadedMediaComponent != null && _hoveredImageLoadedMediaComponent.visible)
                    return true;
                if (_visitedImageLoadedMediaComponent != null && _visitedImageLoadedMediaComponent.visible)
                    return true;
                return false;
            }
        }

        private bool hasAnyMediaSpecifiedInXml
        {
            get
            {
                if (xml.SelectSingleNode("defaultImage/media").IsDisplayableMedia())
                    return true;
                if (xml.SelectSingleNode("hoveredImage/media").IsDisplayableMedia())
                    return true;
                if (xml.SelectSingleNode("visitedImage/media").IsDisplayableMedia())
                    return true;

                return false;
            }
        }

        private bool hasOnlyVisitedImageSpecified
        {
            get
            {
                if (xml.SelectSingleNode("defaultImage/media").IsDisplayableMedia())
                    return false;
                if (xml.SelectSingleNode("hoveredImage/media").IsDisplayableMedia())
                    return false;
                if (xml.SelectSingleNode("visitedImage/media").IsDisplayableMedia())
                    return true;
                return false;
            }
        }

        /// <summary>
        /// True when there is no default media but hovered or visited media exists; the xml setter
        /// uses it for raycasting.
        /// </summary>
        private bool hasOnlyHoveredOrVisitedImageSpecified
        {
            get
            {
                if (xml.SelectSingleNode("defaultImage/media").IsDisplayableMedia())
                    return false;
                if (xml.SelectSingleNode("hoveredImage/media").IsDisplayableMedia())
                    return true;
                if (xml.SelectSingleNode("visitedImage/media").IsDisplayableMedia())
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Needs a Control on the same GameObject to supply the XML. The RawImage starts fully
        /// transparent, so it can take raycasts without being seen.
        /// </summary>
        private void Awake()
        {
            _rectTransformComponent = gameObject.GetComponent<RectTransform>();
            _rawImageComponent = gameObject.AddComponent<RawImage>();
            _rawImageComponent.color = Color.clear;
            Control controlComponent = gameObject.GetComponent<Control>();
            xml = controlComponent.xml;
            if (ControlUtilities.HasZoomInTrigger(xml, true, true, true) || ControlUtilities.HasZoomOutTrigger(xml, true, true, true))
                _rawImageComponent.raycastTarget = true;

            // Set up a mask for circle or polygon shapes
            if (ControlUtilities.HasMedia(_xml))
            {
                string shape = _xml.GetString("@shape");
                string type = _xml.GetString("@type");

                if (shape == "circle" || shape == "polygon")
                {
                    if (type != "magnifier")
                    {
                        // For circles and polygons that are not magnifiers, the RawImage becomes a
                        // mask graphic. Because showMaskGraphic is false, its texture is not
                        // drawn, but it still clips the loaded images parented under this object.
                        _rawImageComponent.color = Color.white;
                        _rawImageComponent.texture = ControlUtilities.GetMask(1f, _xml, false, 0f);
                        _rawImageComponent.gameObject.AddComponent<Mask>().showMaskGraphic = false;
                    }
                }
            }
        }

        /// <summary>
        /// Moves each loaded image under newParent, keeping its local position, rotation and scale
        /// rather than its world placement.
        /// </summary>
        public void Reparent(GameObject newParent)
        {
            if (_defaultImageLoadedMediaComponent != null)
                _defaultImageLoadedMediaComponent.transform.SetParent(newParent.transform, false);
            if (_hoveredImageLoadedMediaComponent != null)
                _hoveredImageLoadedMediaComponent.transform.SetParent(newParent.transform, false);
            if (_visitedImageLoadedMediaComponent != null)
                _visitedImageLoadedMediaComponent.transform.SetParent(newParent.transform, false);
        }

        public void AddBackground(Color color)
        {
            if (_defaultImageLoadedMediaComponent != null)
                _defaultImageLoadedMediaComponent.AddBackground(color);
            if (_hoveredImageLoadedMediaComponent != null)
                _hoveredImageLoadedMediaComponent.AddBackground(color);
            if (_visitedImageLoadedMediaComponent != null)
                _visitedImageLoadedMediaComponent.AddBackground(color);
        }

        /// <summary>
        /// Default media loads first so that hovered and visited can fall back to it; if default is
        /// absent too, those fields end up null. With nothing displayable the count stays 0, and
        /// OnReadyToDisplay fires before this returns.
        /// </summary>
        public void LoadMedia()
        {
            _mediaToLoad = 0;
            if (xml.SelectSingleNode("defaultImage/media").IsDisplayableMedia())
            {
                _defaultImageLoadedMediaComponent = LoadMedia(xml.SelectSingleNode("defaultImage/media"));
                _defaultImageLoadedMediaComponent.gameObject.transform.SetParent(gameObject.transform, false);
            }
            if (xml.SelectSingleNode("hoveredImage/media").IsDisplayableMedia())
            {
                _hoveredImageLoadedMediaComponent = LoadMedia(xml.SelectSingleNode("hoveredImage/media"));
                _hoveredImageLoadedMediaComponent.gameObject.transform.SetParent(gameObject.transform, false);
            }
            else
            {
                _hoveredImageLoadedMediaComponent = _defaultImageLoadedMediaComponent;
            }
            if (xml.SelectSingleNode("visitedImage/media").IsDisplayableMedia())
            {
                _visitedImageLoadedMediaComponent = LoadMedia(xml.SelectSingleNode("visitedImage/media"));
                _visitedImageLoadedMediaComponent.gameObject.transform.SetParent(gameObject.transform, false);
            }
            else
            {
                _visitedImageLoadedMediaComponent = _defaultImageLoadedMediaComponent;
            }

            CheckDispatchReadyToDisplay();
        }

        /// <summary>
        /// Creates a LoadedMedia on a new root object, counts it as pending and subscribes to its
        /// ready callback; the caller parents it. _fullThemeXml must already be set.
        /// </summary>
        private LoadedMedia LoadMedia(XmlNode child)
        {
            _mediaToLoad++;

            LoadedMedia loadedMediaComponent = new GameObject().AddComponent<LoadedMedia>();
            loadedMediaComponent.fullThemeXml = _fullThemeXml;
            loadedMediaComponent.localThemeXml = _fullThemeXml.SelectSingleNode("template_component/content/graphic");
            loadedMediaComponent.xml = child;
            loadedMediaComponent.graphicsPath = Location.graphicsPath;
            loadedMediaComponent.xmlsPath = Location.xmlsPath;
            loadedMediaComponent.startVisible = true;
            loadedMediaComponent.useTransition = false;
            loadedMediaComponent.OnReadyToDisplay += OnMediaReadyToDisplay;

            return loadedMediaComponent;
        }

        private void OnMediaReadyToDisplay(PageContentObject target)
        {
            // Unsubscribes so this media is handled only once, then displays it and counts it as
            // done.
            target.OnReadyToDisplay -= OnMediaReadyToDisplay;
            target.Display();
            _mediaToLoad--;

            LoadedMedia loadedMediaComponent = (LoadedMedia)target;
            loadedMediaComponent.alpha = 1f;
            loadedMediaComponent.visible = true;
            AspectRatioFitter aspectRatioFitterComponent = target.gameObject.AddComponent<AspectRatioFitter>();

            // Magnifiers show the whole image inside the parent; other types cover the parent and
            // may be cropped.
            if (xml.GetString("@type") == "magnifier")
                aspectRatioFitterComponent.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            else
                aspectRatioFitterComponent.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;

            aspectRatioFitterComponent.aspectRatio = loadedMediaComponent.aspectRatio;

            Vector2 sizeDelta = _rectTransformComponent.sizeDelta;
            Vector2 pivot = _rectTransformComponent.pivot;
            // Without an XML width, the control takes the texture width and pivots on its left
            // edge; a missing height does the same with the top edge. A 320 by 240 texture and no
            // size attributes give a 320 by 240 rect pivoted at (0,1).
            if (!xml.NodeHasValue("@width"))
            {
                sizeDelta.x = loadedMediaComponent.textureSize.x;
                pivot.x = 0;
            }
            if (!xml.NodeHasValue("@height"))
            {
                sizeDelta.y = loadedMediaComponent.textureSize.y;
                pivot.y = 1;
            }
            _rectTransformComponent.sizeDelta = sizeDelta;
            _rectTransformComponent.pivot = pivot;

            // SetImageProperties runs after the visible = true above, and it decides which image
            // actually stays shown.
            SetColorTransform(loadedMediaComponent.gameObject);
            SetImageProperties();
            CheckDispatchReadyToDisplay();
        }

        /// <summary>
        /// Fires only when no load is pending, then drops all subscribers; a later call with
        /// nothing pending and no new subscribers does nothing.
        /// </summary>
        private void CheckDispatchReadyToDisplay()
        {
            if (_mediaToLoad == 0 && _onReadyToDisplay != null)
            {
                _onReadyToDisplay(this);
                _onReadyToDisplay = null;
            }
        }

        private void SetColorTransform(GameObject context)
        {
            // Magnifiers keep their colours; other types get @color_transform applied through
            // SetColor when it is present.
            if (xml.GetString("@type") == "magnifier")
                return;

            if (_xml.NodeHasValue("@color_transform"))
            {
                Color colorTransform = _xml.GetColor("@color_transform");
                context.SetColor(colorTransform);
            }
        }

        /// <summary>
        /// Hides every image first and only then shows one, which matters when fields alias the
        /// same component. With hovered set and no hovered media, the shared default object is
        /// hidden and then shown again. If the chosen field is null, nothing is shown.
        /// </summary>
        private void SetImageProperties()
        {
            if (_defaultImageLoadedMediaComponent != null)
            {
                _defaultImageLoadedMediaComponent.alpha = _alpha;
                _defaultImageLoadedMediaComponent.visible = false;
                _defaultImageLoadedMediaComponent.material = _material;
            }
            if (_hoveredImageLoadedMediaComponent != null)
            {
                _hoveredImageLoadedMediaComponent.alpha = _alpha;
                _hoveredImageLoadedMediaComponent.visible = false;
                _hoveredImageLoadedMediaComponent.material = _material;
            }
            if (_visitedImageLoadedMediaComponent != null)
            {
                _visitedImageLoadedMediaComponent.alpha = _alpha;
                _visitedImageLoadedMediaComponent.visible = false;
                _visitedImageLoadedMediaComponent.material = _material;
            }

            // Priority: hovered > visited > default
            if (_hovered)
            {
                if (_hoveredImageLoadedMediaComponent != null)
                    _hoveredImageLoadedMediaComponent.visible = _visible;
            }
            else if (_visited)
            {
                if (_visitedImageLoadedMediaComponent != null)
                    _visitedImageLoadedMediaComponent.visible = _visible;
            }
            else
            {
                if (_defaultImageLoadedMediaComponent != null)
                    _defaultImageLoadedMediaComponent.visible = _visible;
            }
        }
    }
}
