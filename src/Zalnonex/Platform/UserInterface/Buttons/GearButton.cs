using System;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.Buttons
{
    /// <summary>
    /// Button drawn as a gear, optionally with a caption to the left, to the right or centred over
    /// it; each of the four states is a separately built gear.
    /// </summary>
    public class GearButton : ButtonBase
    {
        protected override void Start()
        {
            // base.Start must run first: it adds the Tooltip that the tooltipText setter needs and
            // applies the minimum size from XML.
            base.Start();

            this.gameObject.AddComponent<RectTransform>(this.xml.SelectSingleNode("rect_transform"));

            // This button doesn't look like it's a button.

            RawImage image = this.gameObject.AddComponent<RawImage>();
            // A fully transparent image still receives raycasts, so the whole button rectangle
            // stays clickable while drawing nothing.
            image.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

            // We must add this component.  It exists only to support laying out the
            // button label. Since the button label is on the GameObject of the 
            // GearButton (as a child), and the button is a single graphic,
            // the label has to be indicated so that it doesn't get colored accidentally.

            this.gameObject.AddComponent<NullLayoutGroup>();

            // Make up the states using the gears. The color passed to MakeState
            // is the color of the gear.

            this.defaultState = this.MakeState(this.xml.GetColor("states/default"));
            // Each MakeState call raises the preferred size through SetPreferredSize, so after all
            // four calls the button fits the largest state.
            this.hoveredState = this.MakeState(this.xml.GetColor("states/hovered"));
            this.pressedState = this.MakeState(this.xml.GetColor("states/pressed"));
            this.disabledState = this.MakeState(this.xml.GetColor("states/disabled"));

            // Pull out the tooltip text from the xml.

            this.tooltipText = this.xml.GetString("tooltip_text").CleanUp();

            // ... explicitly set the button's sizeover height and width.

            this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(this.preferredWidth, this.preferredHeight);

            // Make this GearButton IAccessible.

            this.gameObject.AddAccessible(IAccessible.ObjectType.ButtonGear, this.xml,
                null /*accessorKey*/,
                null /*overrideKey*/,
                this.xml.GetString("text_field_base/text", (tooltipText != "" ? tooltipText : null)));

            // Let the outside world know we had to do stuff.

            this.DispatchInitializedEvent();
        }

        //
        // Private
        //

        private GameObject MakeState(UnityEngine.Color color)
        {
            // The root is returned without a parent; the state setter places it under the button.
            GameObject state = new GameObject();
            state.AddComponent<RectTransform>();

            // First, make the gear image.

            GameObject gameObject = new GameObject("Graphic");
            gameObject.transform.SetParent(state.transform, false);

            gameObject.AddComponent<RectTransform>(this.xml.SelectSingleNode("rect_transform"));

            LayoutElement layoutElement = gameObject.AddComponent<LayoutElement>();
            // A width or height of 0 from XML means "derive it" below.
            layoutElement.preferredWidth = this.xml.GetFloat("rect_transform/width");
            layoutElement.preferredHeight = this.xml.GetFloat("rect_transform/height");

            RawImageGear image = gameObject.AddComponent<RawImageGear>();
            image.color = color;
            image.toothCount = 8;
            image.toothWidthFactor = 0.5f;
            image.toothTaperFactor = 0.25f;
            image.rootRadiusFactor = 0.78f;
            image.holeRadiusFactor = 0.34f;
            image.rotation = 0;

            image.showAccessibilityPerson = false;
            image.personScale = 0.85f;
            image.personStrokeWidthFactor = 0.1f;

            // Make the state based upon whether there is text or not.

            HorizontalLayoutGroup layoutGroup = state.AddComponent<HorizontalLayoutGroup>();
            // With force-expand off, the gear and the caption keep their own preferred sizes
            // instead of sharing the free space.
            layoutGroup.childForceExpandWidth = false;
            layoutGroup.childForceExpandHeight = false;

            // The state root shrinks or grows to fit its children.
            ContentSizeFitter contentSizeFitter = state.AddComponent<ContentSizeFitter>();
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // If we have text of any kind, then we don't want to be centered,
            // but rather lay out in a horizontal fashion with the gear and the text.

            String captionText = this.xml.GetString("caption/display_text").CleanUp();

            // With no caption, the gear stands alone and defaults to 40 by 40.
            if (captionText != "")
            {
                GameObject textObj = new GameObject();
                TextFieldBase textButton = textObj.AddComponent<TextFieldBase>();
                textButton.text = captionText;

                // Set the parent of the button temporarily to the rooted
                // state.  This will cause the text field to properly calculate
                // its height, since the text field is dependent upon having
                // some kind of canvas as a parent before it can calculate size!
                //
                // Text, since it is only drawn when notified, is resolved
                // when we first ask for it.  The layout constraint "Graphic"
                // prevents it from being properly calculated until it is attached.
                //
                // Kindof wierd and this seems to be a recent bug in unity.
                //
                // We cannot attach it until we need to, as there is no concept of
                // a void/neutral parent in unity.

                textObj.transform.SetParent(state.transform, false);
                // parentTemp is the state root, remembered so the text can be returned to it after
                // measuring.
                Transform parentTemp = textObj.transform.parent;

                // The button is part of a canvas, so the text can measure itself while attached
                // here.
                textObj.transform.SetParent(this.gameObject.transform, false);

                // We have to have an indication of how to draw the text,
                // with respect to the button itself.

                String buttonLabelPosition = this.xml.GetString("caption/position");

                if (buttonLabelPosition == "left")
                {
                    textButton.align = TextFieldAlign.Right;
                    textButton.halign = TextFieldHorizontalAlign.Right;
                    layoutGroup.childAlignment = TextAnchor.MiddleRight;

                    // Caption on the left means the text is the first child and the gear the last.
                    image.transform.SetAsLastSibling();
                    textObj.transform.SetAsFirstSibling();

                    // The rebuild makes the text's preferred sizes current before they are read
                    // below.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(textButton.rectTransform);

                    layoutGroup.spacing = 10.0f;

                    // A zero gear width falls back to the tallest of the gear and text heights.
                    // For example, a height of 24 and text heights of 18 and 16 give a width of
                    // 24.
                    if (layoutElement.preferredWidth == 0.0f)
                        layoutElement.preferredWidth = Mathf.Max(layoutElement.preferredHeight, textButton.preferredHeight, textButton.textHeight);

                    if (layoutElement.preferredHeight == 0.0f)
                        layoutElement.preferredHeight = Mathf.Max(layoutElement.preferredWidth, textButton.preferredHeight, textButton.textHeight);

                    // Side by side, the width is gear plus text plus spacing. For example, 24 + 80
                    // + 10 = 114; the height is the tallest part.
                    this.SetPreferredSize(layoutElement.preferredWidth + textButton.preferredWidth + layoutGroup.spacing, Mathf.Max(layoutElement.preferredHeight, textButton.preferredHeight, textButton.textHeight));
                }
                else if (buttonLabelPosition == "right")
                {
                    textButton.align = TextFieldAlign.Left;
                    textButton.halign = TextFieldHorizontalAlign.Left;
                    layoutGroup.childAlignment = TextAnchor.MiddleLeft;

                    image.transform.SetAsFirstSibling();
                    textObj.transform.SetAsLastSibling();

                    LayoutRebuilder.ForceRebuildLayoutImmediate(textButton.rectTransform);

                    layoutGroup.spacing = 10.0f;

                    if (layoutElement.preferredWidth == 0.0f)
                        layoutElement.preferredWidth = Mathf.Max(layoutElement.preferredHeight, textButton.preferredHeight, textButton.textHeight);

                    if (layoutElement.preferredHeight == 0.0f)
                        layoutElement.preferredHeight = Mathf.Max(layoutElement.preferredWidth, textButton.preferredHeight, textButton.textHeight);

                    this.SetPreferredSize(layoutElement.preferredWidth + textButton.preferredWidth + layoutGroup.spacing, Mathf.Max(layoutElement.preferredHeight, textButton.preferredHeight, textButton.textHeight));
                }
                else
                {
                    textButton.align = TextFieldAlign.Center;
                    textButton.halign = TextFieldHorizontalAlign.Center;

                    LayoutRebuilder.ForceRebuildLayoutImmediate(textButton.rectTransform);

                    // DestroyImmediate removes the horizontal group now rather than at the end of
                    // the frame, so it does not act on the children alongside the overlap group.
                    GameObject.DestroyImmediate(layoutGroup);

                    OverlapLayoutGroup overlayLayoutGroup = state.AddComponent<OverlapLayoutGroup>();
                    overlayLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                    overlayLayoutGroup.childControlWidth = true;
                    overlayLayoutGroup.childControlHeight = true;
                    overlayLayoutGroup.childForceExpandWidth = false;
                    overlayLayoutGroup.childForceExpandHeight = false;

                    if (layoutElement.preferredWidth == 0.0f)
                        layoutElement.preferredWidth = Mathf.Max(layoutElement.preferredHeight, textButton.preferredHeight, textButton.textHeight);

                    if (layoutElement.preferredHeight == 0.0f)
                        layoutElement.preferredHeight = Mathf.Max(layoutElement.preferredWidth, textButton.preferredHeight, textButton.textHeight);

                    // Overlaid, the width is the wider of the gear and the text, not their sum.
                    this.SetPreferredSize(Mathf.Max(layoutElement.preferredWidth, textButton.preferredWidth), Mathf.Max(layoutElement.preferredHeight, textButton.preferredHeight, textButton.textHeight));
                }

                // SetParent appends the text as the last child, which is already correct for a
                // right-hand caption.
                textObj.transform.SetParent(parentTemp.transform, false);

                // A left-hand caption must be moved back in front of the gear after reparenting.
                if (buttonLabelPosition == "left")
                    textObj.transform.SetAsFirstSibling();
            }
            else
            {
                if (layoutElement.preferredWidth == 0.0f)
                    layoutElement.preferredWidth = 40;

                if (layoutElement.preferredHeight == 0.0f)
                    layoutElement.preferredHeight = 40;

                this.SetPreferredSize(layoutElement.preferredWidth, layoutElement.preferredHeight);
            }

            return (state);
        }
    }

}
