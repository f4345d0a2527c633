/*
 * Shows a popup after the pointer has rested on this object. On pointer enter, a coroutine waits
 * for the theme's delay, then Show builds the popup on the root canvas. The popup has its own
 * Canvas sorted on top and holds either the custom object or a text field. Hide runs on pointer
 * exit, disable and destroy: it stops a pending coroutine and destroys the popup, first moving the
 * custom object back under this object so it is kept. _showCoroutine and _popup together allow at
 * most one pending show or one visible popup.
 */
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.UserInterface
{
    /// <summary>
    /// Shows a popup with a text (or a custom object) under its object when the pointer has rested on it for the
    /// theme's delay; the popup goes when the pointer leaves or the tooltip is disabled. Local theme: delay (seconds),
    /// raw_image_rounded, vertical_layout_group (padding), text_field_base.
    /// </summary>
    public class Tooltip : MonoBehaviour, IThemed, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Gap between the owner's bottom edge and the popup, and also the margin kept from the
        /// screen edges when clamping.
        /// </summary>
        private const float GAP = 4f;

        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;

        private string _text = "";
        private GameObject _customTooltipObject;
        private GameObject _popup;
        private Coroutine _showCoroutine;

        //-------------------------------------------------------------------------

        public XmlNode fullThemeXml
        {
            protected get { return _fullThemeXml; }
            set { _fullThemeXml = value; }
        }

        public XmlNode localThemeXml
        {
            protected get { return _localThemeXml; }
            set { _localThemeXml = value; }
        }

        // The tooltip's own node, or the theme's default button tooltip for a button that has none.
        private XmlNode theme
        {
            // When neither node is set this is null, so the delay defaults to 1 second and every
            // themed component gets a null node.
            get { return _localThemeXml ?? (_fullThemeXml != null ? _fullThemeXml.SelectSingleNode("template_component/content/button/tooltip") : null); }
        }

        public string text
        {
            set { _text = value ?? ""; }
        }

        /// <summary>An object shown in the popup instead of the text; it waits, inactive, under this object.</summary>
        public GameObject customTooltipObject
        {
            set
            {
                _customTooltipObject = value;
                if (value != null)
                {
                    // The custom object waits here, inactive, until Show moves it into the popup.
                    value.transform.SetParent(transform, false);
                    value.SetActive(false);
                }
            }
        }

        //-------------------------------------------------------------------------

        public void OnPointerEnter(PointerEventData eventData)
        {
            // A second enter does nothing while a show is pending or the popup is up, and a
            // disabled tooltip never starts one.
            if (enabled && _popup == null && _showCoroutine == null)
            {
                _showCoroutine = StartCoroutine(ShowAfterDelay());
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Hide();
        }

        private void OnDisable()
        {
            Hide();
        }

        private IEnumerator ShowAfterDelay()
        {
            yield return new WaitForSeconds(theme != null ? theme.GetFloat("delay", 1f) : 1f);
            // Cleared before Show, so a later Hide does not try to stop a coroutine that has
            // already finished.
            _showCoroutine = null;
            Show();
        }

        private void Show()
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            // If there is no canvas or nothing to show, no popup is made and _popup stays null, so
            // the next enter tries again.
            if (canvas == null || (_text == "" && _customTooltipObject == null))
            {
                return;
            }
            XmlNode theme = this.theme;

            _popup = new GameObject("Tooltip");
            _popup.transform.SetParent(canvas.rootCanvas.transform, false);
            RectTransform popupRectTransform = _popup.AddComponent<RectTransform>();
            Canvas popupCanvas = _popup.AddComponent<Canvas>();
            popupCanvas.overrideSorting = true;
            // One above the highest sorting order found from this object, or TOOLTIPS if that is
            // higher.
            popupCanvas.sortingOrder = Mathf.Max(SortingOrder.TOOLTIPS, transform.GetMaxSortingOrder() + 1);  // above a window it is in
            // The popup never catches pointer events.
            _popup.AddComponent<CanvasGroup>().blocksRaycasts = false;
            _popup.AddComponent<RawImageRounded>(theme != null ? theme.SelectSingleNode("raw_image_rounded") : null);
            _popup.AddComponent<VerticalLayoutGroup>(theme != null ? theme.SelectSingleNode("vertical_layout_group") : null);
            // Sizes the popup to its content through the vertical layout group.
            ContentSizeFitter contentSizeFitterComponent = _popup.AddComponent<ContentSizeFitter>();
            contentSizeFitterComponent.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentSizeFitterComponent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            if (_customTooltipObject != null)
            {
                _customTooltipObject.transform.SetParent(_popup.transform, false);
                _customTooltipObject.SetActive(true);
            }
            else
            {
                GameObject textObject = new GameObject("Text");
                textObject.transform.SetParent(_popup.transform, false);
                textObject.AddComponent<TextFieldBase>(theme != null ? theme.SelectSingleNode("text_field_base") : null).text = _text;
            }

            // Under the object, centred, kept on the screen.
            Rect ownerRect = (transform as RectTransform).GetWorldRect();
            popupRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            popupRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            // With the pivot at the top centre, the position set next places the popup's top edge
            // just below the owner.
            popupRectTransform.pivot = new Vector2(0.5f, 1f);
            popupRectTransform.position = new Vector3(ownerRect.center.x, ownerRect.yMin - GAP, 0f);
            // Forces the layout to rebuild now, so the popup's size is known before it is clamped
            // to the screen.
            LayoutRebuilder.ForceRebuildLayoutImmediate(popupRectTransform);
            popupRectTransform.ClampToScreen(GAP);
        }

        private void Hide()
        {
            if (_showCoroutine != null)
            {
                StopCoroutine(_showCoroutine);
                _showCoroutine = null;
            }
            if (_popup != null)
            {
                if (_customTooltipObject != null)
                {
                    _customTooltipObject.SetActive(false);
                    // Moved back under this object before the popup is destroyed, so the custom
                    // object is not destroyed with it.
                    _customTooltipObject.transform.SetParent(transform, false);
                }
                Destroy(_popup);
                // Reset to null so that OnPointerEnter can show the popup again.
                _popup = null;
            }
        }

        private void OnDestroy()
        {
            Hide();
        }
    }
}
