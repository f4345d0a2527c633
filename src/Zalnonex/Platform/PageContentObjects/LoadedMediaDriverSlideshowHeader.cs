/*
 * Draws the slideshow's title bar: a rounded background holding a marquee title text and an image
 * counter. It reports its size to Unity's layout system from those two text fields. The owner sets
 * both theme nodes before Start, which checks them, builds the children and applies any title and
 * numbers set earlier. Until then the setters only store their values. Each text update recomputes
 * the title padding and the accessible label.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.TextField;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects
{
    public class LoadedMediaDriverSlideshowHeader : MonoBehaviour, ILayoutElement, IThemed
    {
        /// <summary>
        /// Pixels added on each side of the text fields in the reported sizes, and the counter's
        /// right inset.
        /// </summary>
        private const float PADDING_X = 10f;
        private const float PADDING_Y = 10f;

        // IThemed
        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;

        // Slideshow header
        private string _title;
        private int _currentImageNumber;
        private int _totalNumberOfImages;
        private bool _selected;

        private TextFieldBase _tabTextFieldBaseComponent;
        private TextFieldBase _imageCounterTextFieldBaseComponent;

        // ILayoutElement interface

        private float _minHeight = -1f;
        /// <summary>
        /// These stay at -1 until the text fields exist; Unity's layout system treats negative
        /// values as unset.
        /// </summary>
        private float _minWidth = -1f;
        private float _preferredHeight = -1f;
        private float _preferredWidth = -1f;
        private float _flexibleHeight = -1f;
        private float _flexibleWidth = -1f;
        /// <summary>
        /// Priority 1 lets these values win over layout elements of priority 0 on the same object.
        /// </summary>
        private int _layoutPriority = 1;

        /// <summary>
        /// Width comes from the title alone plus 10 pixels on each side, so the counter never
        /// widens the header: a title preferring 180 gives 200.
        /// </summary>
        public void CalculateLayoutInputHorizontal()
        {
            if (_tabTextFieldBaseComponent != null)
            {
                _preferredWidth = _tabTextFieldBaseComponent.preferredWidth + (PADDING_X * 2);
                _minWidth = _tabTextFieldBaseComponent.minWidth + (PADDING_X * 2);
                _flexibleWidth = _tabTextFieldBaseComponent.flexibleWidth;
            }
        }

        public void CalculateLayoutInputVertical()
        {
            if (_tabTextFieldBaseComponent != null)
            {
                _preferredHeight = _tabTextFieldBaseComponent.preferredHeight + (PADDING_Y * 2);
                _minHeight = _tabTextFieldBaseComponent.minHeight + (PADDING_Y * 2);
                _flexibleHeight = _tabTextFieldBaseComponent.flexibleHeight;
            }

            // The counter can only raise each height because both sides go through Mathf.Max. A
            // title of 24 and a counter of 30 give max(44, 50) = 50.
            if (_imageCounterTextFieldBaseComponent != null)
            {
                _preferredHeight = Mathf.Max(_preferredHeight, _imageCounterTextFieldBaseComponent.preferredHeight + (PADDING_Y * 2));
                _minHeight = Mathf.Max(_minHeight, _imageCounterTextFieldBaseComponent.minHeight + (PADDING_Y * 2));
                _flexibleHeight = Mathf.Max(_flexibleHeight, _imageCounterTextFieldBaseComponent.flexibleHeight);
            }
        }

        public float flexibleHeight { get { return _flexibleHeight; } }
        public float flexibleWidth { get { return _flexibleWidth; } }
        public float minHeight { get { return _minHeight; } }
        public float minWidth { get { return _minWidth; } }
        public float preferredHeight { get { return _preferredHeight; } }
        public float preferredWidth { get { return _preferredWidth; } }
        public int layoutPriority { get { return _layoutPriority; } set { _layoutPriority = value; } }

        /// <summary>
        /// The setters are public and the getters private, so owners can only inject theme nodes.
        /// VerifyDependencies requires both before Start builds anything.
        /// </summary>
        public XmlNode fullThemeXml
        {
            private get { return _fullThemeXml; }
            set { _fullThemeXml = value; }
        }

        public XmlNode localThemeXml
        {
            private get { return _localThemeXml; }
            set { _localThemeXml = value; }
        }

        protected virtual void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

        private void Awake()
        {
            // Stretched to the parent with a top-left pivot; the title container's layout group
            // sets its actual size.
            RectTransform gameObjectRectTransform = gameObject.AddComponent<RectTransform>();
            gameObjectRectTransform.anchorMin = new Vector2(0f, 0f);
            gameObjectRectTransform.anchorMax = new Vector2(1f, 1f);
            gameObjectRectTransform.pivot = new Vector2(0f, 1f);
        }

        private void Start()
        {
            VerifyDependencies();

            // The background comes first because the marquee below copies its colour.
            gameObject.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("raw_image_rounded"));

            GameObject tabTextGameObject = new GameObject("TabText");
            tabTextGameObject.transform.SetParent(gameObject.transform, false);
            _tabTextFieldBaseComponent = tabTextGameObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("title/text_field_base"));

            TextFieldBaseMarquee textFieldBaseMarqueeComponent = _tabTextFieldBaseComponent.gameObject.AddComponent<TextFieldBaseMarquee>();
            textFieldBaseMarqueeComponent.backgroundColor = gameObject.GetComponent<RawImageRounded>().color;
            textFieldBaseMarqueeComponent.showBackgroundWhenHovered = true;

            // Applies any title that was set before Start, when the text field did not yet exist.
            SetTitle();

            GameObject imageCounterTextGameObject = new GameObject("ImageCounterText");
            imageCounterTextGameObject.transform.SetParent(gameObject.transform, false);
            _imageCounterTextFieldBaseComponent = imageCounterTextGameObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("counter/text_field_base"));
            _imageCounterTextFieldBaseComponent.rectTransform.offsetMax = new Vector2(-PADDING_X, _imageCounterTextFieldBaseComponent.rectTransform.offsetMax.y);

            SetImageNumber();

            // The title moves after the counter in sibling order, so it draws over the counter.
            _tabTextFieldBaseComponent.gameObject.transform.SetAsLastSibling();

            gameObject.AddAccessible(IAccessible.ObjectType.SlideshowTitle, localThemeXml, null, _tabTextFieldBaseComponent.text + " " + _imageCounterTextFieldBaseComponent.text);
        }

        private void OnRectTransformDimensionsChange()
        {
            SetTitlePadding();
        }

        public string title
        {
            set
            {
                // The value is kept even before Start and shown once the title field exists; the
                // two number setters below behave the same way.
                _title = value;
                SetTitle();
            }
        }

        public int currentImageNumber
        {
            set
            {
                _currentImageNumber = value;
                SetImageNumber();
            }
        }

        public int totalNumberOfImages
        {
            set
            {
                _totalNumberOfImages = value;
                SetImageNumber();
            }
        }

        private void SetTitle()
        {
            if (_tabTextFieldBaseComponent != null)
            {
                _tabTextFieldBaseComponent.text = _title;
                SetTitlePadding();
                UpdateAccessible();
            }
        }

        private void SetImageNumber()
        {
            if (_imageCounterTextFieldBaseComponent != null)
            {
                // Formatted as current number, the theme's word, then total: 3 and 7 give 3, the
                // word, 7, separated by spaces.
                _imageCounterTextFieldBaseComponent.text = _currentImageNumber.ToString() + " " + localThemeXml.GetString("counter/of_word/display_text") + " " + _totalNumberOfImages.ToString();
                SetTitlePadding();
                UpdateAccessible();
            }
        }

        private void SetTitlePadding()
        {
            // title padding
            if (_tabTextFieldBaseComponent != null)
            {
                if (_imageCounterTextFieldBaseComponent != null)
                {
                    float actualWidth = gameObject.GetComponent<RectTransform>().rect.width;
                    // When the title's one-line width exceeds the room left beside the counter,
                    // the title gets 6 pixels of left padding and right padding equal to the
                    // counter width plus 20, so its text stays clear of the counter. With a
                    // 300-wide header and a 60-wide counter the room is 220: a 250-wide title gets
                    // right padding 80, and a 200-wide title gets none.
                    if (_tabTextFieldBaseComponent.widthOnOneLine > (actualWidth - (_imageCounterTextFieldBaseComponent.widthOnOneLine + (PADDING_X * 2))))
                    {
                        // need to account for the gutter between the tab and the counter
                        _tabTextFieldBaseComponent.padding = new RectOffset(6, (int)_imageCounterTextFieldBaseComponent.widthOnOneLine + ((int)PADDING_X * 2), 0, 0);
                    }
                    else
                    {
                        _tabTextFieldBaseComponent.padding = new RectOffset(0, 0, 0, 0);
                    }
                }
                else
                {
                    _tabTextFieldBaseComponent.padding = new RectOffset(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Rebuilds the accessible label from the title and counter texts, joined with the theme's
        /// separator. It reads _fullThemeXml directly, so the full theme must be set before any
        /// text changes.
        /// </summary>
        private void UpdateAccessible()
        {
            string separator = _fullThemeXml.GetString("accessibility/announcements/separator/display_text");
            string accessibleText = "";

            if (_tabTextFieldBaseComponent != null)
            {
                accessibleText = accessibleText.Join(_tabTextFieldBaseComponent.text, separator);
            }

            if (_imageCounterTextFieldBaseComponent != null)
            {
                accessibleText = accessibleText.Join(_imageCounterTextFieldBaseComponent.text, separator);
            }

            gameObject.UpdateAccessible(null, accessibleText);
        }
    }
}
