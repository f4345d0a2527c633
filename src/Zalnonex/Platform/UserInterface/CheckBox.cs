/*
 * Builds a check box from code in Awake: a horizontal row holding a fixed-size box and a one-line
 * caption. A Clickable on the whole object routes each left click to OnClick, which flips selected
 * and raises OnChanged. Setting selected from code changes the box without raising the event. The
 * static font asset is read in Awake, so it must be set before check boxes are made and only
 * affects those made after.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors;

namespace Zalnonex.Platform.UserInterface
{
    /// <summary>A box with a check mark and a caption beside it; a click on either toggles it and raises OnChanged.</summary>
    public class CheckBox : MonoBehaviour
    {
        private const float BOX_SIZE = 30f;
        private const float FONT_SIZE = 24f;

        /// <summary>
        /// Shared by every check box.
        /// </summary>
        private static TMP_FontAsset _fontAsset;

        private RawImageCheckBox _boxComponent;
        private TextMeshProUGUI _captionComponent;

        public event Action<CheckBox> OnChanged;

        //-------------------------------------------------------------------------

        public static TMP_FontAsset fontAsset
        {
            get { return _fontAsset; }
            set { _fontAsset = value; }
        }

        public bool selected
        {
            get { return _boxComponent.selected; }
            set { _boxComponent.selected = value; }
        }

        public string caption
        {
            set { _captionComponent.text = value ?? ""; }
        }

        //-------------------------------------------------------------------------

        private void Awake()
        {
            // Adds a RectTransform only when missing, since a GameObject can hold just one
            // Transform.
            if (GetComponent<RectTransform>() == null)
            {
                gameObject.AddComponent<RectTransform>();
            }

            HorizontalLayoutGroup layoutGroup = gameObject.AddComponent<HorizontalLayoutGroup>();
            layoutGroup.childAlignment = TextAnchor.MiddleLeft;
            // With no forced expansion, the box keeps its 30-unit minimum size and the caption its
            // own text width.
            layoutGroup.childForceExpandWidth = false;
            layoutGroup.childForceExpandHeight = false;
            layoutGroup.spacing = 10f;

            GameObject box = new GameObject("Box");
            box.transform.SetParent(transform, false);
            box.AddComponent<RectTransform>();
            LayoutElement boxLayoutElement = box.AddComponent<LayoutElement>();
            boxLayoutElement.minWidth = BOX_SIZE;
            boxLayoutElement.minHeight = BOX_SIZE;
            _boxComponent = box.AddComponent<RawImageCheckBox>();
            _boxComponent.color = Color.white;
            _boxComponent.strokeColor = "0x282828".ToColor();
            _boxComponent.markColor = "0x282828".ToColor();

            GameObject caption = new GameObject("Caption");
            caption.transform.SetParent(transform, false);
            caption.AddComponent<RectTransform>();
            _captionComponent = caption.AddComponent<TextMeshProUGUI>();
            _captionComponent.font = _fontAsset;
            _captionComponent.fontSize = FONT_SIZE;
            _captionComponent.color = Color.black;
            // No wrapping keeps the caption on one line however narrow the row is.
            _captionComponent.textWrappingMode = TextWrappingModes.NoWrap;

            gameObject.AddComponent<Clickable>().OnLeftClick += OnClick;
        }

        private void OnDestroy()
        {
            // Drops subscribers so the destroyed check box no longer holds references to them.
            OnChanged = null;
        }

        private void OnClick(Clickable target)
        {
            selected = !selected;
            if (OnChanged != null)
            {
                OnChanged(this);
            }
            // After the toggle and the event, stops the click from propagating past this check
            // box.
            target.StopPropagation();
        }
    }
}
