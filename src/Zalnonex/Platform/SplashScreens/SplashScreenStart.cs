using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.FileLoaders;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using UnityEngine;
using UnityEngine.UI;
using Rect = UnityEngine.Rect;
using Sprite = UnityEngine.Sprite;
using Texture = UnityEngine.Texture;
using Texture2D = UnityEngine.Texture2D;

namespace Zalnonex.Platform.SplashScreens
{
    public class SplashScreenStart : SplashScreen
    {
        /// <summary>
        /// Base folder for the custom splash image only; the category image uses themeGraphicsPath
        /// instead. Must be non-null by Start.
        /// </summary>
        public string graphicsPath
        {
            set { _graphicsPath = value; }
        }
        private string _graphicsPath;

        /// <summary>
        /// Used by Start only when IsDisplayableMedia accepts it; otherwise the category image is
        /// shown.
        /// </summary>
        public XmlNode customSplashImage
        {
            set { _customSplashImage = value; }
        }
        private XmlNode _customSplashImage;

        /// <summary>
        /// Null until MakeTextFields creates the bar, so the input handlers check it before reading
        /// percent.
        /// </summary>
        private ProgressBar _progressBarComponent;

        private bool _spashSoundComplete;

        /// <summary>
        /// Defaults to false; when true, each text group gets a rounded translucent background,
        /// padding and extra width.
        /// </summary>
        public bool showTextBackground
        {
            private get
            {
                return _showTextBackground.Value;
            }

            set
            {
                _showTextBackground = value;
            }
        }
        private bool? _showTextBackground = false;

        /// <summary>
        /// Background opacity as a percentage, default 50; it is scaled by 0.01, so 50 gives a
        /// colour alpha of 0.5.
        /// </summary>
        public int textBackgroundAlpha
        {
            private get
            {
                return _textBackgroundAlpha.Value;
            }

            set
            {
                _textBackgroundAlpha = value;
            }
        }
        private int? _textBackgroundAlpha = 50;

        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();

            Contract.Requires(_graphicsPath != null, "_graphicsPath is not null");
            Contract.Requires(_showTextBackground != null, "_showTextBackground is not null");
            Contract.Requires(_textBackgroundAlpha != null, "_textBackgroundAlpha is not null");
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();

            // The flag is set here at once, so for this screen CheckComplete also waits on the
            // progress bar reaching 1.
            _spashSoundComplete = true;

            if (_customSplashImage.IsDisplayableMedia())
            {
                MakeCustomSplashImage();
            }
            else
            {
                MakeCategory();
            }
        }

        protected override void OnGlobalClickableClick(GlobalClickable target)
        {
            // Dismissal needs the bar to exist and to read exactly 1; a value of 0.999 still
            // leaves the screen up.
            if (_progressBarComponent != null && _progressBarComponent.percent == 1)
            {
                base.OnGlobalClickableClick(target);
            }
        }

        protected override void OnKeyableKeyDown(Keyable target)
        {
            if (_progressBarComponent != null && _progressBarComponent.percent == 1)
            {
                base.OnKeyableKeyDown(target);
            }
        }

        private void MakeCategory()
        {
            // Starts from the local theme's file; the first full-theme category whose id matches
            // categoryCode, ignoring case, replaces it. For example, code "ABC" matches id "abc".
            // With no match, the default stays.
            var imagePath = themeGraphicsPath +
                localThemeXml.GetString("category/image/sprite/texture/file");

            foreach (XmlNode categoryNode in fullThemeXml.SelectNodes("srg/product_categories/category"))
            {
                if (categoryNode.GetString("id").ToLower() == categoryCode.ToLower())
                {
                    imagePath = themeGraphicsPath +
                        categoryNode.GetString("splash/media/file");
                    break;
                }
            }

            var loader = new ImageFileLoader(this, false);
            loader.OnFileLoadComplete += OnCategoryFileLoadComplete;
            loader.Load(imagePath);
        }

        private void OnCategoryFileLoadComplete(ImageFileLoader target)
        {
            target.OnFileLoadComplete -= OnCategoryFileLoadComplete;
            category.MakeImage(localThemeXml.SelectSingleNode("category/image"), target.content);
            LoadLogos();
        }

        private void MakeCustomSplashImage()
        {
            // Joins the injected graphics path with the node's file attribute.
            var imagePath = _graphicsPath + _customSplashImage.GetString("file");
            var loader = new ImageFileLoader(this, false);
            loader.OnFileLoadComplete += OnCustomSplashImageFileLoadComplete;
            loader.Load(imagePath);

            // On this path the category is hidden and never loaded, and the loaded image leads to
            // MakeFrame instead of LoadLogos.
            category.SetActive(false);
        }

        private void OnCustomSplashImageFileLoadComplete(ImageFileLoader target)
        {
            var rectTransformComponent =
                customImage.GetComponent<RectTransform>();
            // Stretching the anchors across the parent lets FitInParent size the image against the
            // whole parent area.
            rectTransformComponent.anchorMin =
                new Vector2(0, 0);
            rectTransformComponent.anchorMax =
                new Vector2(1, 1);
            // Under FitInParent, the pivot sets which edge the fitted image hugs: halign "left"
            // gives pivot.x 0, against the left edge. Any other value centres it at 0.5, and an
            // absent attribute keeps the existing pivot.
            var pivot = rectTransformComponent.pivot;
            if (_customSplashImage.NodeHasValue("@halign"))
            {
                string align = _customSplashImage.GetString("@halign");
                if (align == "left")
                {
                    pivot.x = 0;
                }
                else if (align == "right")
                {
                    pivot.x = 1;
                }
                else
                {
                    pivot.x = 0.5f;
                }
            }
            if (_customSplashImage.NodeHasValue("@valign"))
            {
                string align = _customSplashImage.GetString("@valign");
                if (align == "top")
                {
                    pivot.y = 1;
                }
                else if (align == "bottom")
                {
                    pivot.y = 0;
                }
                else
                {
                    pivot.y = 0.5f;
                }
            }
            rectTransformComponent.pivot = pivot;

            var aspectRatioFitterComponent =
                customImage.AddComponent<AspectRatioFitter>();
            aspectRatioFitterComponent.aspectMode =
                AspectRatioFitter.AspectMode.FitInParent;
            // The float cast avoids integer division: 1920 by 1080 gives about 1.78 rather than 1.
            aspectRatioFitterComponent.aspectRatio =
                (float)target.content.width / target.content.height;

            var rawImage = customImage.AddComponent<RawImage>();
            rawImage.texture = target.content;

            MakeFrame();
        }

        protected override void MakeTextFields()
        {
            // The parameters shadow the fields of the same names, so each call reads its own group
            // node and settings.
            GameObject MakeVerticalLayoutGroupContainer(
                XmlNode localThemeXml, TextAnchor childAlignment,
                bool showTextBackground, float textBackgroundAlpha)
            {
                // The object is named after the XML element, for example "group1".
                var gameObject = new GameObject(localThemeXml.LocalName);
                var rectTransform = gameObject.AddComponent<RectTransform>(
                    localThemeXml.SelectSingleNode("rect_transform"));
                var verticalLayoutGroupComponent = gameObject.AddComponent<VerticalLayoutGroup>(
                    localThemeXml.SelectSingleNode("vertical_layout_group"));
                verticalLayoutGroupComponent.childAlignment = childAlignment;
                verticalLayoutGroupComponent.childControlHeight = true;
                verticalLayoutGroupComponent.childControlWidth = true;
                verticalLayoutGroupComponent.childForceExpandHeight = false;
                // Unlike the end screen, children here stretch to the group's full width.
                verticalLayoutGroupComponent.childForceExpandWidth = true;
                var contentSizeFitterComponent =
                    gameObject.AddComponent<ContentSizeFitterMax>();
                contentSizeFitterComponent.horizontalFit =
                    ContentSizeFitter.FitMode.PreferredSize;
                contentSizeFitterComponent.verticalFit =
                    ContentSizeFitter.FitMode.PreferredSize;
                // A workaround to set preferred width.
                contentSizeFitterComponent.preferredWidth = rectTransform.sizeDelta.x;

                if (showTextBackground)
                {
                    var textBackgroundComponent = gameObject.AddComponent<RawImageRounded>();
                    // The percentage is turned into a 0–1 alpha: 50 becomes 0.5.
                    textBackgroundComponent.color = new Color(1, 1, 1, textBackgroundAlpha * 0.01f);
                    textBackgroundComponent.radius = 30;
                    // A 30 pad on every side; the matching widening below adds 60, 30 for each
                    // horizontal side.
                    verticalLayoutGroupComponent.padding = new RectOffset(30, 30, 30, 30);
                    // Widen only when not exceeding 1600.
                    if ((rectTransform.anchoredPosition.x + contentSizeFitterComponent.preferredWidth + 60 < 1600))
                    {
                        contentSizeFitterComponent.preferredWidth += 60;
                    }
                }

                return gameObject;
            }

            var groupGameObject1 = MakeVerticalLayoutGroupContainer(localThemeXml.SelectSingleNode("group1"), TextAnchor.UpperLeft, showTextBackground, textBackgroundAlpha);
            groupGameObject1.transform.SetParent(gameObject.transform, false);

            var groupGameObject2 = MakeVerticalLayoutGroupContainer(localThemeXml.SelectSingleNode("group2"), TextAnchor.LowerRight, showTextBackground, textBackgroundAlpha);
            groupGameObject2.transform.SetParent(gameObject.transform, false);

            MakeLapTitle().transform.SetParent(groupGameObject1.transform, false);
            MakeUnitTitle().transform.SetParent(groupGameObject1.transform, false);
            MakeLoadingProgressTitle().transform.SetParent(groupGameObject2.transform, false);
            // MakeProgressBar assigns _progressBarComponent, so percentComplete,
            // progressBarMessage and the input handlers rely on this having run.
            MakeProgressBar().transform.SetParent(groupGameObject2.transform, false);
            MakeMultimediaPartNumber().transform.SetParent(groupGameObject2.transform, false);
            MakeCopyright().transform.SetParent(groupGameObject2.transform, false);

            // No removal timer is started here; removal waits for CheckComplete.
            DispatchCompleteEvent();
        }

        private GameObject MakeLoadingProgressTitle()
        {
            var gameObject = new GameObject("Loading Progress");
            var textFieldComponent = gameObject.AddComponent<TextField.TextFieldBase>(
                localThemeXml.SelectSingleNode("group2/progress/message/text_field_base"));
            textFieldComponent.text = localThemeXml.GetString(
                "group2/progress/message/display_text");
            return gameObject;
        }

        private GameObject MakeProgressBar()
        {
            var gameObject = new GameObject("Progress Bar");
            _progressBarComponent = gameObject.AddComponent<ProgressBar>();
            _progressBarComponent.fullThemeXml = fullThemeXml;
            // The bar gets the group2/progress node, while the loading message reads its own
            // message sub-node.
            _progressBarComponent.localThemeXml = localThemeXml.SelectSingleNode("group2/progress");
            return gameObject;
        }

        /// <summary>
        /// The setter rereads the bar's stored percent, not the argument, and calls CheckComplete
        /// only when it equals 1.
        /// </summary>
        public float percentComplete
        {
            get
            {
                return _progressBarComponent.percent;
            }

            set
            {
                _progressBarComponent.percent = value;

                if (_progressBarComponent.percent == 1)
                {
                    CheckComplete();
                }
            }
        }

        public string progressBarMessage
        {
            set
            {
                _progressBarComponent.caption = value;
            }
        }

        /// <summary>
        /// Sets the flag and then rechecks, so whichever comes last, sound end or full progress,
        /// starts the removal.
        /// </summary>
        private void OnSoundPlayComplete(Sound target)
        {
            _spashSoundComplete = true;
            CheckComplete();
        }

        private void CheckComplete()
        {
            // Both conditions must hold; removal then starts with zero delay.
            if (_spashSoundComplete && _progressBarComponent.percent == 1)
            {
                StartRemovalTimer(0);
            }
        }
    }
}
