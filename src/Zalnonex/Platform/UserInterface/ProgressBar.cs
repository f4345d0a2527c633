/*
 * Builds a themed progress bar in Start from the local theme XML. It creates a LayoutElement
 * height, a Bar child that fills the object, a Fill child inside the bar, and a Caption text child
 * over it. percent and caption may be set before Start: they are stored then and applied once the
 * children exist, and later sets update the view at once. Both theme properties must be assigned
 * before Start, which checks them through VerifyDependencies.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.UserInterface
{
    /// <summary>
    /// A bar filled to the fraction done (percent, kept in 0..1; 1 is complete) with a caption over it.
    /// Local theme: height, bar/raw_image_rounded, fill/raw_image_rounded, caption/text_field_base.
    /// </summary>
    public class ProgressBar : MonoBehaviour, IThemed
    {
        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;

        /// <summary>
        /// Always within 0..1 and used directly as the fill's right anchor, so 0.25 fills a quarter
        /// of the bar's width.
        /// </summary>
        private float _percent;
        /// <summary>
        /// Never null, because the setter maps null to an empty string.
        /// </summary>
        private string _caption = "";

        private RectTransform _fillRectTransformComponent;
        private TextFieldBase _captionComponent;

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

        public float percent
        {
            get { return _percent; }
            // Clamped before use: 1.5 becomes 1 and -0.2 becomes 0.
            set { _percent = Mathf.Clamp01(value); UpdateFill(); }
        }

        public string caption
        {
            set
            {
                _caption = value ?? "";
                // Before Start there is no text component yet, so only _caption is stored; Start
                // copies it across.
                if (_captionComponent != null)
                {
                    _captionComponent.text = _caption;
                }
            }
        }

        //-------------------------------------------------------------------------

        private void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

        private void Awake()
        {
            gameObject.AddOrGetComponent<RectTransform>();
        }

        private void Start()
        {
            VerifyDependencies();

            // 20 is the fallback passed to GetFloat for the height key.
            gameObject.AddComponent<LayoutElement>().preferredHeight = _localThemeXml.GetFloat("height", 20f);

            GameObject bar = MakeChild("Bar", gameObject);
            bar.AddComponent<RawImageRounded>(_localThemeXml.SelectSingleNode("bar/raw_image_rounded"));

            GameObject fill = MakeChild("Fill", bar);
            _fillRectTransformComponent = fill.GetComponent<RectTransform>();
            fill.AddComponent<RawImageRounded>(_localThemeXml.SelectSingleNode("fill/raw_image_rounded"));

            // Caption is a child of the root, not of Bar, so it spans the whole bar area rather
            // than the fill.
            GameObject captionObject = MakeChild("Caption", gameObject);
            _captionComponent = captionObject.AddComponent<TextFieldBase>(_localThemeXml.SelectSingleNode("caption/text_field_base"));
            _captionComponent.text = _caption;

            // Applies a percent set before Start, which UpdateFill had skipped while no fill
            // existed.
            UpdateFill();
        }

        private void UpdateFill()
        {
            // Null until Start has built the fill.
            if (_fillRectTransformComponent != null)
            {
                // anchorMin stays (0,0) and sizeDelta zero from MakeChild, so the fill runs from
                // the bar's left edge to percent of its width.
                _fillRectTransformComponent.anchorMax = new Vector2(_percent, 1f);
            }
        }

        private static GameObject MakeChild(string name, GameObject parent)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            RectTransform rectTransform = child.AddComponent<RectTransform>();
            // Anchors at the parent's corners with a zero sizeDelta make each child exactly cover
            // its parent.
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.anchoredPosition = Vector2.zero;
            rectTransform.sizeDelta = Vector2.zero;
            return child;
        }
    }
}
