/*
 * Shows two media layers stacked in one stretched container, each under its own invisible Mask
 * whose RawImage the subclass's frame draws into. LoadMedia builds both layers from the first and
 * second tab and counts them down as they report ready. Only after both are ready does it call
 * Complete with the exterior layer's texture size. Complete then makes the texture, adds the frame
 * and dispatches ready.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// Base of media that show two images of the same size over each other (x-ray, reveal): tabs/tab[1] is the outside view,
    /// tabs/tab[2] the inside view. Each lies under a mask whose texture the frame of the subclass draws and moves.
    /// </summary>
    public abstract class LoadedMediaDriverMultiImageLayered : LoadedMediaDriverMultiImage
    {
        protected GameObject _frame;
        protected RawImage _exteriorViewMaskRawImageComponent;
        protected RawImage _interiorViewMaskRawImageComponent;
        protected LoadedMedia _exteriorViewLoadedMediaComponent;

        private int _mediaToLoad;

        /// <summary>
        /// Adds the frame (the x-ray window or the reveal slider) that draws the masks, to imagesContainer.
        /// </summary>
        protected abstract void AddMaskerAndFrame();

        protected override void Start()
        {
            // The container is created before base.Start, so it exists whenever LoadMedia parents
            // the layers to it.
            imagesContainer = MakeStretched("Images Container", container);
            base.Start();
        }

        protected override void ProcessLoadedXml()
        {
            LoadMedia(loadedXml);
        }

        protected override void LoadMedia(XmlNode loadedXml)
        {
            // Holds the number of layers still to report ready, which OnLayerReadyToDisplay
            // decrements.
            _mediaToLoad = 2;
            _exteriorViewLoadedMediaComponent = MakeLayer("Exterior View", loadedXml.SelectSingleNode("tabs/tab[1]/media"), out _exteriorViewMaskRawImageComponent);
            MakeLayer("Interior View", loadedXml.SelectSingleNode("tabs/tab[2]/media"), out _interiorViewMaskRawImageComponent);
        }

        private LoadedMedia MakeLayer(string name, XmlNode mediaXml, out RawImage maskRawImageComponent)
        {
            GameObject mask = MakeStretched(name + " Mask", imagesContainer);
            maskRawImageComponent = mask.AddComponent<RawImage>();
            // Because showMaskGraphic is false, the mask's texture only clips the layer under it
            // and is not drawn itself.
            mask.AddComponent<Mask>().showMaskGraphic = false;

            GameObject loadedMediaGameObject = MakeStretched(name, mask);
            LoadedMedia loadedMedia = loadedMediaGameObject.AddComponent<LoadedMedia>();
            loadedMedia.fullThemeXml = fullThemeXml;
            loadedMedia.localThemeXml = graphicsLocalThemeXml;
            // A missing tab falls back to a blank media instead of a null xml.
            loadedMedia.xml = mediaXml != null ? mediaXml : XmlNodeExtensions.Create("<media type=\"blank\"></media>");
            loadedMedia.graphicsPath = graphicsPath;
            loadedMedia.xmlsPath = xmlsPath;
            loadedMedia.startVisible = true;
            loadedMedia.useTransition = false;
            AddSubMediaControlBranchListeners(loadedMedia);
            loadedMedia.OnReadyToDisplay += OnLayerReadyToDisplay;
            return loadedMedia;
        }

        private void OnLayerReadyToDisplay(PageContentObject target)
        {
            // Each layer unsubscribes before being shown, so a second ready event from it cannot
            // be counted twice.
            target.OnReadyToDisplay -= OnLayerReadyToDisplay;
            target.Display();
            if (--_mediaToLoad == 0)
            {
                Complete(_exteriorViewLoadedMediaComponent.textureSize);
            }
        }

        protected override void Complete(Vector2 defaultTextureSize)
        {
            texture = CreateTextureFromXml(defaultTextureSize.x, defaultTextureSize.y);
            AddMaskerAndFrame();
            DispatchReadyToDisplay();
        }

        private static GameObject MakeStretched(string name, GameObject parent)
        {
            GameObject result = new GameObject(name);
            result.transform.SetParent(parent.transform, false);
            RectTransform rectTransform = result.AddComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(0f, 0f);
            rectTransform.anchorMax = new Vector2(1f, 1f);
            rectTransform.sizeDelta = new Vector2(0f, 0f);
            return result;
        }
    }
}
