/*
 * Wraps a single LoadedMedia child in a vertical layout and passes its own settings down to it. On
 * Start it creates the child and copies the theme XML, content XML, both paths and the three
 * permission flags into it. The child is forced visible with no transition. When the child reports
 * it is ready, it is displayed and this object then raises its own ready-to-display. Its own
 * fade-in completing is reported as display complete. All setters must be assigned before Start,
 * because their values are copied only at that point.
 */
using UnityEngine;

using Zalnonex.Platform;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.Managers;

using UnityEngine.UI;


namespace Zalnonex.Platform.PageContentObjects
{
    public class InlineMedia : PageContentObject
    {
        #region Public Properties
        private string _graphicsPath;

        public string graphicsPath
        {
            set
            {
                _graphicsPath = value;
            }
        }
        #endregion
        #region Public Properties
        private string _xmlsPath;

        public string xmlsPath
        {
            set
            {
                _xmlsPath = value;
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Optional flag: when left unset it reads as false, and VerifyDependencies does not
        /// require it, unlike print and zoom.
        /// </summary>
        private bool? _allowShowAltText;

        public bool allowShowAltText
        {
            get
            {
                if (!_allowShowAltText.HasValue)
                {
                    return false;
                }

                return _allowShowAltText.Value;
            }
            set
            {
                _allowShowAltText = value;
            }
        }
        #endregion
        #region Public Properties
        private bool? _allowPrint;

        /// <summary>
        /// Write-only from outside; the private getter turns an unset value into false, though
        /// VerifyDependencies requires it to be set.
        /// </summary>
        public bool allowPrint
        {
            private get
            {
                if (!_allowPrint.HasValue)
                {
                    return false;
                }

                return _allowPrint.Value;
            }
            set
            {
                _allowPrint = value;
            }
        }
        #endregion
        #region Public Properties
        private bool? _allowZoom;

        public bool allowZoom
        {
            private get
            {
                if (!_allowZoom.HasValue)
                {
                    return false;
                }

                return _allowZoom.Value;
            }
            set
            {
                _allowZoom = value;
            }
        }
        #endregion

        /// <summary>
        /// Requires both paths and the print and zoom flags; the alt-text flag may stay unset.
        /// </summary>
        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();

            Contract.Requires(_graphicsPath != null, "_graphicsPath is not null");
            Contract.Requires(_xmlsPath != null, "_xmlsPath is not null");
            Contract.Requires(_allowPrint.HasValue, "_allowPrint is not null");
            Contract.Requires(_allowZoom.HasValue, "_allowZoom is not null");
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();

            VerticalLayoutGroup verticalLayoutGroup = gameObject.AddComponent<VerticalLayoutGroup>();
            // Both force-expand options are off so the media child keeps its own preferred size
            // instead of being stretched to fill this object.
            verticalLayoutGroup.childForceExpandWidth = false;
            verticalLayoutGroup.childForceExpandHeight = false;

            GameObject childGameObject = new GameObject();
            // Passing false keeps the child's local transform, so it sits inside this object's
            // layout rather than at its old world position.
            childGameObject.transform.SetParent(gameObject.transform, false);

            LoadedMedia loadedMedia = childGameObject.AddComponent<LoadedMedia>();
            loadedMedia.fullThemeXml = fullThemeXml;
            loadedMedia.localThemeXml = localThemeXml;
            loadedMedia.xml = xml;
            loadedMedia.graphicsPath = _graphicsPath;
            loadedMedia.xmlsPath = _xmlsPath;
            loadedMedia.allowShowAltText = allowShowAltText;
            loadedMedia.allowPrint = allowPrint;
            loadedMedia.allowZoom = allowZoom;
            // The child shows at once with no transition of its own; completion is tied to this
            // object's FadeInComplete instead.
            loadedMedia.startVisible = true;
            loadedMedia.useTransition = false;
            loadedMedia.OnReadyToDisplay += delegate (PageContentObject target)
            {
                // The child is told to display before this object dispatches ready, so listeners
                // reacting to this object find the media already displaying.
                target.Display();

                DispatchReadyToDisplay();
            };
        }

        /// <summary>
        /// Display complete is reported when this object's own fade-in ends, without waiting for
        /// any signal from the child.
        /// </summary>
        protected override void FadeInComplete()
        {
            DispatchDisplayComplete();
        }
    }
}
