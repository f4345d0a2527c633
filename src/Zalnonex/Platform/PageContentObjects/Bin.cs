/*
 * Abstract base for a content bin: a rounded, masked panel that holds child content, plus a popup
 * inside a masked container along its top edge that shows a description or remediation feedback.
 * Awake creates the Bin child. Start adds its visuals and layout and the BinPopup, then passes the
 * stored tab and body text to it. Changes to text, tab and remediation all lead to
 * SetAppearanceFromContents, which sets corner radii and the outline stroke, copies the
 * remediation state to the popup and refreshes the mask. Most setters check whether the popup
 * exists yet; binOpen reads and writes the popup directly, so it needs Start to have run.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects
{
    public abstract class Bin : PageContentObject
    {
        #region Constants

        /// <summary>
        /// Extra height added below the popup's tab and body when sizing the mask container.
        /// </summary>
        public const float SPACE_BETWEEN_POPUP_AND_BIN = 10;
        #endregion Constants

        /// <summary>
        /// None draws no outline; each other state draws a 4-wide inner stroke in its theme color.
        /// </summary>
        public enum RemediationState
        {
            None,
            Neutral,
            Correct,
            Incorrect
        };

        #region Private Members

        private GameObject _bin;
        private RectTransform _binRectTransformComponent;
        private RawImageRounded _binRawImageRoundedComponent;
        private RectTransform _popupMaskContainerRectTransformComponent;
        /// <summary>
        /// The tab and body text are stored here so text set before Start can be given to the popup
        /// when Start creates it.
        /// </summary>
        private string _popupTabText = "";
        private string _popupBodyText = "";
        private string _binDescription = "";
        private BinPopup _binPopupComponent;
        private RemediationState _remediationState = RemediationState.None;
        /// <summary>
        /// Defaults to true, which squares the bin's top corners.
        /// </summary>
        private bool _showPopupTab = true;

        #endregion //Private Members

        #region Private Properties

         #endregion //Private Properties

        #region Public Inherited Functions

        public override void CalculateLayoutInputVertical()
        {
            // Height is rebuilt from zero on every pass: the bin's rebuilt height plus the popup
            // tab height, e.g. 200 + 30 = 230. Min height equals preferred height, so the layout
            // cannot shrink it.
            preferredHeight = 0;

            if (_binRectTransformComponent != null)
            {
                // The forced rebuild runs the bin's layout and ContentSizeFitter first, so the
                // height read next matches the current content.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_binRectTransformComponent);
                preferredHeight += _binRectTransformComponent.rect.height;
            }

            if (_binPopupComponent != null)
            {
                preferredHeight += _binPopupComponent.tabHeight;
                UpdateMask();
            }

            minHeight = preferredHeight;
        }
        #endregion //Public Inherited Functions

        #region Public Inherited Properties
        #endregion //Public Inherited Properties

        #region MonoBehaviors

        override protected void Awake()
        {
            base.Awake();

            // The object is centered on its parent with zero size, and its height comes from the
            // layout values reported above.
            rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
            rectTransformComponent.sizeDelta = new Vector2(0, 0);

            // Created in Awake, so AddContent can parent children to it even before Start adds its
            // components.
            _bin = new GameObject("Bin");
            _bin.transform.SetParent(gameObject.transform, false);
        }


        override protected void Start()
        {
            base.Start();

            _binRectTransformComponent = _bin.AddComponent<RectTransform>();
            // Stretches to fill this object.
            _binRectTransformComponent.anchorMin = new Vector2(0, 0);
            _binRectTransformComponent.anchorMax = new Vector2(1f, 1f);
            _binRectTransformComponent.pivot = new Vector2(0, 0);
            _binRectTransformComponent.sizeDelta = new Vector2(0, 0);

            _binRawImageRoundedComponent = _bin.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("raw_image_rounded"));


            // Clips the child content to the rounded background while still drawing that
            // background.
            Mask maskComponent = _bin.AddComponent<Mask>();
            maskComponent.showMaskGraphic = true;

            OverlapLayoutGroup innterLayoutGroup = _bin.AddComponent<OverlapLayoutGroup>();
            // Children overlap inside a 10-unit inset on every side, and the fitter sets the bin's
            // height to their preferred height.
            innterLayoutGroup.padding = new RectOffset(10, 10, 10, 10);

            ContentSizeFitter fitter = _bin.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            GameObject popupMaskContainer = new GameObject("Popup Mask Container");
            popupMaskContainer.transform.SetParent(gameObject.transform, false);

            _popupMaskContainerRectTransformComponent = popupMaskContainer.AddComponent<RectTransform>();
            // The mask container spans the top edge with its pivot at its bottom, and it grows
            // from zero height only through UpdateMask.
            _popupMaskContainerRectTransformComponent.anchorMin = new Vector2(0, 1f);
            _popupMaskContainerRectTransformComponent.anchorMax = new Vector2(1f, 1f);
            _popupMaskContainerRectTransformComponent.pivot = new Vector2(0.5f, 0f);

            //Perhaps at a later time it would be better to abstract this out to a ContentSizeFitter, but that would also require abstracting the correpsonding tween effect
            _popupMaskContainerRectTransformComponent.sizeDelta = new Vector2(0, 0);

            // The RawImage gives the mask its shape; the mask hides it and it takes no raycasts,
            // so only the popup inside shows.
            RawImage popupMaskContainerRawImageComponent = popupMaskContainer.AddComponent<RawImage>();
            popupMaskContainerRawImageComponent.raycastTarget = false;

            Mask popupMaskComponent = popupMaskContainer.AddComponent<Mask>();
            popupMaskComponent.showMaskGraphic = false;

            GameObject gameObjectPopup = new GameObject("Popup");
            gameObjectPopup.transform.SetParent(popupMaskContainer.transform, false);
            _binPopupComponent = gameObjectPopup.AddComponent<BinPopup>();
            _binPopupComponent.fullThemeXml = fullThemeXml;
            _binPopupComponent.localThemeXml = localThemeXml;
            // Text assigned before Start is applied here; SetPopupBodyText then swaps in the
            // description if the body text is empty.
            _binPopupComponent.bodyText = _popupBodyText;
            _binPopupComponent.tabText = _popupTabText;
            SetPopupBodyText();

            // Applies radii, stroke and mask for the current state now that the image and popup
            // exist.
            SetAppearanceFromContents();
        }


        override protected void FadeInComplete()
        {
            DispatchDisplayComplete();
        }
        #endregion MonoBehaviors

        override protected void SoundPlaybackComplete()
        {

        }
        #region Protected Methods/Properties

        protected string popupTabText
        {
            get
            {
                return _popupTabText;
            }
            set
            {
                // Before Start this only stores the text, and Start later gives it to the popup.
                _popupTabText = value;

                if (_binPopupComponent != null)
                {
                    _binPopupComponent.tabText = _popupTabText;
                }

                SetAppearanceFromContents();
            }
        }


        protected string popupBodyText
        {
            get
            {
                return _popupBodyText;
            }
            set
            {
                _popupBodyText = value;
                SetPopupBodyText();
                SetAppearanceFromContents();
            }
        }

        private void SetPopupBodyText()
        {
            if (_binPopupComponent != null)
            {
                // An empty body falls back to the bin description, so the popup shows the
                // description until feedback text is set.
                if (_popupBodyText == "")
                {
                    _binPopupComponent.bodyText = _binDescription;
                }
                else
                {
                    _binPopupComponent.bodyText = _popupBodyText;
                }
            }

        }

        /// <summary>
        /// OpenBin sets the popup text and opens it; the highlight call then sets the outline state
        /// and applies the appearance again.
        /// </summary>
        public void ShowRemediation(string feedbackHeader, string feedbackMessage, bool correct)
        {
            OpenBin(feedbackHeader, feedbackMessage);

            if (correct == true)
            {
                HighlightBinCorrect();
            }
            else
            {
                HighlightBinIncorrect();
            }
        }

        protected virtual void HighlightBinCorrect()
        {
            _remediationState = RemediationState.Correct;
            SetAppearanceFromContents();
        }

        protected virtual void HighlightBinIncorrect()
        {
            _remediationState = RemediationState.Incorrect;
            SetAppearanceFromContents();
        }

        protected virtual void HighlightBinNeutral()
        {
            _remediationState = RemediationState.Neutral;
            SetAppearanceFromContents();
        }

        protected virtual void HighlightBinNone()
        {
            _remediationState = RemediationState.None;
            SetAppearanceFromContents();
        }

        protected void SetAppearanceFromContents()
        {

            // The theme radius is read again on every call.
            float radius = localThemeXml.GetFloat("raw_image_rounded/corners/radius");
            RawImageRounded.CornerRadii radii = new RawImageRounded.CornerRadii();

            // With the tab shown the top corners are square: a radius of 12 gives 12 on both
            // bottom corners and 0 on both top ones. Without the tab, all four corners are 12.
            if (_showPopupTab == true)
            {
                radii.bottomLeft = radius;
                radii.bottomRight = radius;
                radii.topLeft = 0;
                radii.topRight = 0;
            }
            else
            {
                radii.bottomLeft = radius;
                radii.bottomRight = radius;
                radii.topLeft = radius;
                radii.topRight = radius;
            }

            // Both image checks cover calls made before Start creates the image, such as from
            // setters.
            if (_binRawImageRoundedComponent != null)
            {
                _binRawImageRoundedComponent.radii = radii;
            }

            if (_binRawImageRoundedComponent != null)
            {
                if (_remediationState == RemediationState.None)
                {
                    _binRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.None;
                    _binRawImageRoundedComponent.strokeWeight = 0;
                }
                else
                {
                    _binRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Inner;
                    _binRawImageRoundedComponent.strokeWeight = 4;
                }

                // In the None state the stroke color is left as it was, since the stroke is off.
                switch (_remediationState)
                {
                    case RemediationState.None:
                        break;
                    case RemediationState.Neutral:
                        _binRawImageRoundedComponent.strokeColor = neutralColor;
                        break;

                    case RemediationState.Correct:
                        _binRawImageRoundedComponent.strokeColor = correctColor;
                        break;

                    case RemediationState.Incorrect:
                        _binRawImageRoundedComponent.strokeColor = incorrectColor;
                        break;
                }
            }

            if (_binPopupComponent != null)
            {
                // The popup takes the same remediation state as the bin outline.
                _binPopupComponent.remediationState = _remediationState;
            }

            UpdateMask();
        }

        private void UpdateMask()
        {
            if (_binPopupComponent != null && _popupMaskContainerRectTransformComponent != null)
            {
                // The container sits one tab height below the top edge.
                _popupMaskContainerRectTransformComponent.anchoredPosition = new Vector2(0, -_binPopupComponent.tabHeight);
                float currentMaskHeight = _popupMaskContainerRectTransformComponent.sizeDelta.y;
                // The height only grows: with a tab of 30 and a body of 100 it becomes 140, and if
                // the body later drops to 50 it stays at 140.
                _popupMaskContainerRectTransformComponent.sizeDelta = new Vector2(0, Mathf.Max(currentMaskHeight, _binPopupComponent.tabHeight + _binPopupComponent.bodyHeight + SPACE_BETWEEN_POPUP_AND_BIN));
            }
        }

        private void OpenBin(string headerText, string bodyText)
        {
            // Closing first runs the close path, including any subclass override, before the new
            // text is set and the bin reopens.
            CloseBin();

            // Both parts are joined with a blank line between them. If only one is non-empty it is
            // used alone. Two empty parts set an empty body, which falls back to the description.
            if (headerText != "" && bodyText != "")
            {
                popupBodyText = headerText + "\n\n" + bodyText;
            }
            else if (headerText != "")
            {
                popupBodyText = headerText;
            }
            else
            {
                popupBodyText = bodyText;
            }

            binOpen = true;
        }

        /// <summary>
        /// Child content goes under the Bin object, so its mask clips it and its overlap group lays
        /// it out.
        /// </summary>
        protected void AddContent(GameObject child)
        {
            child.transform.SetParent(_bin.transform, false);
        }

        protected void OpenBin()
        {
            binOpen = true;
        }

        public virtual void CloseBin()
        {
            binOpen = false;
        }

        protected bool binOpen
        {
            get
            {
                // Reads straight from the popup, so it needs Start to have created it.
                return _binPopupComponent.binOpen;
            }

            private set
            {
                // Appearance is refreshed before the popup's open state changes.
                SetAppearanceFromContents();
                _binPopupComponent.binOpen = value;
            }
        }

        protected string binDescription
        {
            get
            {
                return _binDescription;
            }

            set
            {
                // The description shows only while popupBodyText is empty.
                _binDescription = value;
                SetPopupBodyText();
                SetAppearanceFromContents();
            }
        }

        protected bool showPopupTab
        {
            get
            {
                return _showPopupTab;
            }

            set
            {
                _showPopupTab = value;
                // Passed to the popup only if the popup exists; the corner radii update either
                // way.
                if (_binPopupComponent != null)
                {
                    _binPopupComponent.showTab = _showPopupTab;
                }

                SetAppearanceFromContents();
            }
        }

        protected Color neutralColor
        {
            get
            {
                // Each access looks up the color in the theme again.
                return localThemeXml.GetColor("remediation/neutral/outline/effect_color");
            }
        }

        protected Color correctColor
        {
            get
            {
                return localThemeXml.GetColor("remediation/correct/outline/effect_color");
            }
        }

        protected Color incorrectColor
        {
            get
            {
                return localThemeXml.GetColor("remediation/incorrect/outline/effect_color");
            }
        }


        #endregion //Protected Methods
    }
}
