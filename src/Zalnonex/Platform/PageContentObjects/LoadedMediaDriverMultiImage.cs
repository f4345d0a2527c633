/*
 * Loads the XML file named by the node's "file" attribute, keeps it in loadedXml, and hands
 * control to the subclass through ProcessLoadedXml; the subclass later reports its size through
 * Complete. A load error turns the object into an error display but still signals ready and trap
 * released. Subclasses place child media under imagesContainer, which GetFirstImage reads and the
 * paused setter walks.
 */
using System.Xml;
using Zalnonex.Platform.Config;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PagePresenters;
using Zalnonex.Platform.UserInterface;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects
{
    public abstract class LoadedMediaDriverMultiImage : LoadedMediaDriver
    {
        private XmlNode _loadedXml = null;
        private GameObject _imagesContainer = null;

        /// <summary>
        /// Null until the XML file finishes loading, so subclasses can rely on it from
        /// ProcessLoadedXml onward.
        /// </summary>
        protected XmlNode loadedXml
        {
            get
            {
                return _loadedXml;
            }
        }

        protected GameObject imagesContainer
        {
            get
            {
                return _imagesContainer;
            }
            set
            {
                _imagesContainer = value;
            }
        }

        protected abstract void ProcessLoadedXml();
        protected abstract void LoadMedia(XmlNode loadedXml);
        protected abstract void Complete(Vector2 defaultTextureSize);

        protected virtual void Awake()
        {

        }

        protected override void Start()
        {
            base.Start();
                // Testing
                if (xml.GetString("file") == CalculationPage.DUMMY_TABS_FILE_NAME)
                {
                    // The dummy tabs file is never loaded: Complete runs at once with a zero
                    // default texture size, and ProcessLoadedXml is skipped.
                    Complete(new Vector2(0, 0));
                }
                else
                {
                    XmlFile xmlFile = new XmlFile(this);
                    xmlFile.OnComplete += OnComplete;
                    xmlFile.OnError += OnError;
                    xmlFile.Load(xml.GetString("file"));
                }


            void OnComplete(XmlFile target)
            {
                // Both handlers detach on either outcome, so only the first event from this
                // XmlFile is handled.
                target.OnComplete -= OnComplete;
                target.OnError -= OnError;

                _loadedXml = target.xml;

                ProcessLoadedXml();
            }
            void OnError(XmlFile target)
            {
                target.OnComplete -= OnComplete;
                target.OnError -= OnError;

                this.MakeError(target.errorMessage);

                // Ensure the LoadedMedia and the Content try to display
                DispatchReadyToDisplay();
                DispatchTrapReleased();
            }
        }

        public LoadedMedia GetFirstImage()
        {
            LoadedMedia loadedMedia = null;
            if (_imagesContainer != null)
            {
                // Each pass reads child 0, so the result depends only on the first child; an empty
                // container skips the loop and returns null.
                foreach (Transform child in _imagesContainer.transform)
                {
                    loadedMedia = _imagesContainer.transform.GetChild(0).GetComponent<LoadedMedia>();
                    // Make sure we are not copying Table as a Tab at index 0 via Explain
                    if (loadedMedia != null && loadedMedia.GetComponent<LoadedMediaDriverTable>() != null)
                    {
                        // A first child carrying a table driver yields null rather than that
                        // media.
                        loadedMedia = null;
                    }
                }
            }
            return loadedMedia;
        }

        public override bool paused
        {
            get
            {
                return base.paused;
            }
            set
            {
                base.paused = value;

                foreach (Transform child in imagesContainer.transform)
                {
                    // Children without a driver are skipped; each driver gets the value read back
                    // through base.paused.
                    var lmd = child.gameObject.GetComponent<LoadedMediaDriver>();
                    if (lmd != null)
                    {
                        lmd.paused = paused;
                    }
                }
            }
        }
    }
}
