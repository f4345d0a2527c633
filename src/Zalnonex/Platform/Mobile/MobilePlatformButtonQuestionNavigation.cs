/*
 * Builds a clickable navigation row for one question: each of the four button states (default,
 * hovered, pressed, disabled) is a separate GameObject holding a rounded background, a checkbox,
 * the title text and a flag icon. Every state object adds its background, checkbox and flag to
 * shared lists, so the highlighted, completed and flagged setters can push a new value to all
 * copies at once. A setter called before Start only stores the value, because the lists are still
 * empty. Clicking a row clears the highlight on every sibling row under the same parent and then
 * highlights itself.
 */
using System.Collections.Generic;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Mobile
{
    public class MobilePlatformButtonQuestionNavigation : ButtonBase
    {
        private string _title;
        /// <summary>
        /// Unlike the other two flags this starts null, and the getter uses .Value, so it must be
        /// assigned before any state object is built or reading it throws
        /// InvalidOperationException.
        /// </summary>
        private bool? _highlighted;
        private bool? _completed = false;
        private bool? _flagged = false;

        /// <summary>
        /// MakeState adds exactly one entry to each of these lists per call, so after Start each
        /// holds four items, one per visual state.
        /// </summary>
        private List<RawImageRounded> _roundImageRoundedComponents = new List<RawImageRounded>();
        private List<GameObject> _flags = new List<GameObject>();
        private List<RawImageCheckBox> _checkBoxes = new List<RawImageCheckBox>();

        public string title { get => _title; set => _title = value; }

        /// <summary>
        /// The setter is public and the getter private; each assignment restyles the left stroke of
        /// every background built so far.
        /// </summary>
        public bool highlighted
        {
            private get =>
                _highlighted.Value;

            set
            {
                _highlighted = value;

                SetHighlights();
            }
        }

        /// <summary>
        /// Assigning restyles every background fill and ticks or clears every checkbox built so
        /// far.
        /// </summary>
        public bool completed
        {
            private get =>
                _completed.Value;

            set
            {
                _completed = value;

                SetCompletedState();
            }
        }

        /// <summary>
        /// Assigning shows or hides every flag icon built so far.
        /// </summary>
        public bool flagged
        {
            private get =>
                _flagged.Value;

            set
            {
                _flagged = value;

                SetFlaggedState();
            }
        }

        /// <summary>
        /// Requires the title and all three flags to be set, so the nullable getters used while
        /// building states cannot fail.
        /// </summary>
        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();

            Contract.Requires(_title != null, "_title is not null");
            Contract.Requires(_completed.HasValue, "_completed is not null");
            Contract.Requires(_highlighted.HasValue, "_highlighted is not null");
            Contract.Requires(_flagged.HasValue, "_flagged is not null");
        }

        protected override void Start()
        {
            base.Start();

            RectTransform myRectTransformComponent = gameObject.AddComponent<RectTransform>();
            NullLayoutGroup myNullLayoutGroupComponent = gameObject.AddComponent<NullLayoutGroup>();

            // Each call builds a full, independent copy of the row, so the background, checkbox
            // and flag lists each grow by one per call.
            defaultState = MakeState(xml.GetColor("states/default"));
            hoveredState = MakeState(xml.GetColor("states/hovered"));
            pressedState = MakeState(xml.GetColor("states/pressed"));
            disabledState = MakeState(xml.GetColor("states/disabled"));

            tooltipText = "";

            ((RectTransform)transform).CountedUpdate(this, 3, OnCountedUpdateComplete);

            // Subscribed after the states exist, so a click always has backgrounds to restyle.
            OnClick += OnClickSetHighlights;

            // The title doubles as the accessible name, so it must be set before Start.
            gameObject.AddAccessible(IAccessible.ObjectType.Button, xml, null, title, null);
        }

        /// <summary>
        /// Runs once the CountedUpdate started in Start has finished, and only then reports the
        /// button as initialized.
        /// </summary>
        private void OnCountedUpdateComplete()
        {
            DispatchInitializedEvent();
        }

        private GameObject MakeState(Color color)
        {
            GameObject result = new GameObject();

            RectTransform myRectTransformComponent = result.AddComponent<RectTransform>(xml.SelectSingleNode("rect_transform"));

            RawImageRounded myRawImageRoundedComponent = result.AddComponent<RawImageRounded>(xml.SelectSingleNode("raw_image_rounded"));

            myRawImageRoundedComponent.color = color;

            // Added before the Set calls below so the new background receives the current
            // highlight stroke.
            _roundImageRoundedComponents.Add(myRawImageRoundedComponent);

            SetHighlights();

            // Runs before this state's flag exists, so it only touches earlier flags; the new flag
            // is shown or hidden further down.
            SetFlaggedState();

            // Reassigns the fill of every background, this one included, to the completed or
            // regular fill color from the xml. The checkbox is not in the list yet and is ticked
            // separately below.
            SetCompletedState();

            HorizontalLayoutGroup myHorizontalLayoutGroupComponent = result.AddComponent<HorizontalLayoutGroup>(xml.SelectSingleNode("horizontal_layout_group"));

            myHorizontalLayoutGroupComponent.childForceExpandWidth = false;
            myHorizontalLayoutGroupComponent.childForceExpandHeight = false;
            myHorizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleLeft;

            GameObject checkBox = new GameObject("Box");

            checkBox.transform.SetParent(result.transform, false);

            LayoutElement myCheckBoxLayoutElementComponent = checkBox.AddComponent<LayoutElement>();

            // Minimum and preferred sizes are equal so the layout group neither shrinks nor grows
            // the box.
            myCheckBoxLayoutElementComponent.preferredWidth = xml.GetFloat("checkbox/width");
            myCheckBoxLayoutElementComponent.preferredHeight = xml.GetFloat("checkbox/height");
            myCheckBoxLayoutElementComponent.minWidth = xml.GetFloat("checkbox/width");
            myCheckBoxLayoutElementComponent.minHeight = xml.GetFloat("checkbox/height");

            RawImageCheckBox myRawImageCheckBoxComponent = checkBox.AddComponent<RawImageCheckBox>();

            myRawImageCheckBoxComponent.markStyle = RawImageCheckBox.MarkStyle.Square;
            myRawImageCheckBoxComponent.markColor = new Color(0, 0, 0);
            myRawImageCheckBoxComponent.selected = completed;

            _checkBoxes.Add(myRawImageCheckBoxComponent);

            GameObject textField = new GameObject();

            textField.transform.SetParent(result.transform, false);

            // The title is display only; with layoutPriority 2 its LayoutElement takes precedence
            // over lower-priority layout sources on the same object.
            TextFieldBase myTextFieldBaseComponent = textField.AddComponent<TextFieldBase>(xml.SelectSingleNode("title/text_field_base"));

            myTextFieldBaseComponent.interactable = false;
            myTextFieldBaseComponent.text = _title;
            textField.AddComponent<LayoutElement>().layoutPriority = 2;

            GameObject flag = new GameObject("Flag");

            flag.transform.SetParent(result.transform, false);

            RectTransform myFlagRectTransformComponent = flag.AddComponent<RectTransform>();

            myFlagRectTransformComponent.anchorMin = new Vector2(1, .5f);
            myFlagRectTransformComponent.anchorMax = new Vector2(1, .5f);
            myFlagRectTransformComponent.pivot = new Vector2(1, .5f);
            // Anchored to the right edge and moved left by the row's right padding, so the icon
            // sits inside that padding.
            myFlagRectTransformComponent.anchoredPosition = new Vector2(-result.GetComponent<HorizontalLayoutGroup>().padding.right, 0);
            myFlagRectTransformComponent.sizeDelta = new Vector2(xml.GetFloat("flag_icon/width"), xml.GetFloat("flag_icon/height"));

            LayoutElement myFlagLayoutElementComponent = flag.AddComponent<LayoutElement>();

            myFlagLayoutElementComponent.minWidth = myFlagRectTransformComponent.sizeDelta.x;
            myFlagLayoutElementComponent.preferredWidth = myFlagRectTransformComponent.sizeDelta.x;
            myFlagLayoutElementComponent.minHeight = myFlagRectTransformComponent.sizeDelta.y;
            myFlagLayoutElementComponent.preferredHeight = myFlagRectTransformComponent.sizeDelta.y;

            RawImage myFlagRawImageComponent = flag.AddComponent<RawImage>();
            string resourcePath = "Mobile/Textures/flag";

            // The texture must exist under Resources, because a null result makes the name
            // assignment throw.
            myFlagRawImageComponent.texture = Resources.Load<Texture2D>(resourcePath);
            myFlagRawImageComponent.texture.name = "LOADED_TEXTURE2D_RESOURCE";

            flag.SetActive(flagged);
            _flags.Add(flag);

            return result;
        }

        /// <summary>
        /// GetComponentsInChildren also returns this row and skips inactive ones, so after the loop
        /// only this row stays highlighted among the active rows. The row needs a parent transform.
        /// </summary>
        private void OnClickSetHighlights(ButtonBase target)
        {
            foreach (MobilePlatformButtonQuestionNavigation mobilePlatformButtonQuestionNavigation in gameObject.transform.parent.GetComponentsInChildren<MobilePlatformButtonQuestionNavigation>())
            {
                mobilePlatformButtonQuestionNavigation.highlighted = false;
            }

            highlighted = true;
        }

        /// <summary>
        /// Only the left stroke changes: highlighted rows take the highlighted_stroke color and
        /// weight, the others take the regular stroke values.
        /// </summary>
        private void SetHighlights()
        {
            foreach (RawImageRounded rawImageRounded in _roundImageRoundedComponents)
            {
                if (highlighted)
                {
                    rawImageRounded.leftStrokeColor = xml.GetColor("raw_image_rounded/highlighted_stroke/color");
                    rawImageRounded.leftStrokeWeight = xml.GetFloat("raw_image_rounded/highlighted_stroke/weights/left");
                }
                else
                {
                    rawImageRounded.leftStrokeColor = xml.GetColor("raw_image_rounded/stroke/color");
                    rawImageRounded.leftStrokeWeight = xml.GetFloat("raw_image_rounded/stroke/weights/left");
                }
            }
        }

        private void SetFlaggedState()
        {
            foreach (GameObject flag in _flags)
            {
                flag.SetActive(flagged);
            }
        }

        /// <summary>
        /// Fill color and checkbox always move together, so a completed row shows both the
        /// highlighted fill and a ticked box.
        /// </summary>
        private void SetCompletedState()
        {
            foreach (RawImageRounded rawImageRounded in _roundImageRoundedComponents)
            {
                if (completed)
                {
                    rawImageRounded.color = xml.GetColor("raw_image_rounded/highlighted_fill/color");
                }
                else
                {
                    rawImageRounded.color = xml.GetColor("raw_image_rounded/fill/color");
                }
            }

            foreach (RawImageCheckBox checkBox in _checkBoxes)
            {
                checkBox.selected = completed;
            }
        }
    }
}
