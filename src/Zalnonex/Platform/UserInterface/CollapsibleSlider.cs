/*
 * Builds a collapsible integer slider row on this component's own GameObject: a slider and a text
 * label laid out side by side. The row starts collapsed, with the slider at a fixed 50-unit width
 * and not interactive. A left click on the row expands the slider to fill the row and makes it
 * interactive; a left click on the label then collapses it again and raises OnComplete. Each
 * slider value change is passed on as a whole number to the overridable ValueChanged. Both theme
 * XML properties must be assigned before Unity calls Start, which checks them.
 */
using System;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.UserInterface
{
    public abstract class CollapsibleSlider : MonoBehaviour
    {
        /// <summary>
        /// Outside code can only set these theme nodes, while subclasses can also read them;
        /// MakeSlider reads only the full theme.
        /// </summary>
        XmlNode _fullThemeXml;
        XmlNode _localThemeXml;

        event Action<CollapsibleSlider> _onComplete;
        public event Action<CollapsibleSlider> OnComplete
        {
            add
            {
                _onComplete += value;
            }
            remove
            {
                _onComplete -= value;
            }
        }

        public XmlNode fullThemeXml
        {
            protected get
            {
                return _fullThemeXml;
            }
            set
            {
                _fullThemeXml = value;
            }
        }

        public XmlNode localThemeXml
        {
            protected get
            {
                return _localThemeXml;
            }
            set
            {
                _localThemeXml = value;
            }
        }

        /// <summary>
        /// Contract.Requires checks that both theme setters ran before Start.
        /// </summary>
        void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

        protected virtual void Awake() { }

        protected virtual void Start()
        {
            VerifyDependencies();
        }

        /// <summary>
        /// The local functions below share the captured expanded flag, slider component and the two
        /// clickables, so these must be assigned before Expand or Contract runs.
        /// </summary>
        protected void MakeSlider(float value, int minimumValue, int maximumValue, string label)
        {
            var self = this;

            GameObject MakeText(string caption)
            {
                var g = new GameObject();

                g.AddComponent<TextFieldBase>().text = caption;

                return g;
            }

            bool expanded = false;

            SliderControl sliderControlComponent = null;

            GameObject MakeSlider()
            {
                var g = new GameObject();

                sliderControlComponent = g.AddComponent<SliderControl>();
                sliderControlComponent.fullThemeXml = fullThemeXml;
                // The slider's local theme is taken from the full theme's
                // template_component/slider node, not from localThemeXml.
                sliderControlComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/slider");
                sliderControlComponent.preferredWidth = 50;
                sliderControlComponent.preferredHeight = 40;
                sliderControlComponent.childForceExpandWidth = false;
                sliderControlComponent.minValue = minimumValue;
                sliderControlComponent.maxValue = maximumValue;
                sliderControlComponent.wholeNumbers = true;
                sliderControlComponent.value = value;
                sliderControlComponent.OnValueChanged += target =>
                {
                    // With wholeNumbers set, the value is integral, so the cast only drops the
                    // fraction: 7.0 becomes 7, which ValueChanged then receives as a float.
                    self.ValueChanged((int)target.value);
                };

                return g;
            }

            Clickable clickableComponentOverall;
            Clickable clickableComponentText;
            // While expanded, the row-wide clickable is switched off, so only a click on the label
            // toggles the slider back.
            void Expand(Clickable target)
            {
                expanded = true;

                sliderControlComponent.preferredWidth = -1;
                sliderControlComponent.childForceExpandWidth = true;
                sliderControlComponent.interactable = true;

                clickableComponentOverall.enabled = false;
                clickableComponentText.enabled = true;
            }

            // Inside this method the name Contract means this local function, not the class used
            // in VerifyDependencies. Its width of 50 matches the initial width set in MakeSlider.
            void Contract(Clickable target)
            {
                expanded = false;

                sliderControlComponent.preferredWidth = 50;
                sliderControlComponent.childForceExpandWidth = false;
                sliderControlComponent.interactable = false;

                clickableComponentOverall.enabled = true;
                clickableComponentText.enabled = false;
            }

            // OnComplete fires only when the slider goes from expanded to collapsed, never when it
            // expands.
            void ToggleExpand(Clickable target)
            {
                if (expanded)
                {
                    Contract(target);

                    if (_onComplete != null)
                    {
                        _onComplete(self);
                    }
                }
                else
                {
                    Expand(target);
                }

                target.StopPropagation();
            }

            var g = gameObject;

            var rectTransformComponent = g.AddComponent<RectTransform>();

            rectTransformComponent.anchorMin = new Vector2(0.0f, 0.0f);
            rectTransformComponent.anchorMax = new Vector2(1.0f, 1.0f);
            rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
            rectTransformComponent.sizeDelta = new Vector2(0, 0);

            var horizontalLayoutComponent = g.AddComponent<HorizontalLayoutGroup>();

            horizontalLayoutComponent.childAlignment = TextAnchor.MiddleCenter;
            horizontalLayoutComponent.childForceExpandHeight = false;
            horizontalLayoutComponent.childForceExpandWidth = false;
            horizontalLayoutComponent.spacing = 10;

            var colorComponent = g.AddComponent<RawImage>();

            colorComponent.color = Color.clear;
            
            // The slider is created before the clickables and before the Contract call, because
            // Expand and Contract dereference sliderControlComponent. It is parented first, so it
            // comes before the label in the horizontal layout.
            var sliderControl = MakeSlider();

            sliderControl.transform.SetParent(g.transform, false);

            var text = MakeText(label);

            text.transform.SetParent(g.transform, false);

            clickableComponentOverall = g.AddComponent<Clickable>();
            clickableComponentText = text.AddComponent<Clickable>();

            clickableComponentOverall.OnLeftClick += ToggleExpand;
            clickableComponentText.OnLeftClick += ToggleExpand;

            g.AddComponent<FingerCursor>();

            // Contract ignores its argument, so null is passed here to put the row into its
            // collapsed starting state. This call needs both clickables already assigned.
            Contract(null);
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to react to slider values.
        /// </summary>
        protected virtual void ValueChanged(float value) { }
    }
}
