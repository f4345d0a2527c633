/*
 * Drives the x-ray variant of a layered multi-image: it takes its caption from the second tab's
 * title in the loaded XML, then builds the window that positions the masks over the images and
 * hands it the masks, texture sizes and caption.
 */
using System.Xml;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects
{
    public class LoadedMediaDriverXray : LoadedMediaDriverMultiImageLayered
    {
        private string _caption;


        protected override void Awake()
        {
            // Reset before base.Awake so that, with no second tab, the caption stays empty and the
            // window uses its theme's default title.
            _caption = "";

            base.Awake();
        }

        protected override void LoadMedia(XmlNode loadedXml)
        {
            // XPath positions are 1-based, so tab[2] selects the second tab element.
            var xrayTabXml = loadedXml.SelectSingleNode("tabs/tab[2]");
            
            if(xrayTabXml != null)
            {
                _caption = xrayTabXml.GetString("title").CleanUp();
            }
            
            base.LoadMedia(loadedXml);
        }
        
        protected override void AddMaskerAndFrame()
        {
            // frame window
            _frame = new UnityEngine.GameObject();
            var framerXray = _frame.AddComponent<LoadedMediaDriverXrayWindow>();
            framerXray.fullThemeXml                 = fullThemeXml;
            framerXray.localThemeXml                = localThemeXml;
            framerXray.xml                          = xml;
            framerXray.caption                      = _caption;
            framerXray.exteriorViewMaskRawImage     = _exteriorViewMaskRawImageComponent;
            framerXray.interiorViewMaskRawImage     = _interiorViewMaskRawImageComponent;
            framerXray.exteriorViewTextureSize      = _exteriorViewLoadedMediaComponent.textureSize;
            framerXray.textureSize                  = new UnityEngine.Vector2(texture.width, texture.height);
            // The window's trap release is forwarded as this driver's own, so waiters are released
            // after the window's first drag, or at Start for a fixed window.
            framerXray.OnTrapReleased               += (target) => DispatchTrapReleased();
            _frame.transform.SetParent(imagesContainer.transform, false);
        }
    }
}
