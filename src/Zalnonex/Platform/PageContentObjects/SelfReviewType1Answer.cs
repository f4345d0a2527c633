/*
 * Shows one answer as a padded, rounded box holding a child text field whose text is the cleaned
 * text of this object's XML node. It reports that text field's sizes, plus padding, to the layout
 * system. Awake centres the transform and adds a LayoutElement, whose ignoreLayout setting also
 * serves as the in-pool flag for drag and drop. Start builds the visuals, registers the text for
 * accessibility and then signals ready to display. The end of the fade-in signals display
 * complete.
 */
using System.Collections;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.Settings;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects
{
    public class SelfReviewType1Answer : PageContentObject
    {
        // private members
        private int _answerNumber;
        private OverlapLayoutGroup _overlapLayoutGroup;
        private GameObject _textField;
        private TextFieldBase _textFieldBaseComponent;
        private LayoutElement _layoutElementComponent;

        // public members
        public int answerNumber
        {
            get { return _answerNumber; }
            set { _answerNumber = value; }
        }

        // overrides
        public override void CalculateLayoutInputHorizontal()
        {
            // Sizes copy the child text field before padding is added; e.g. a preferred width of
            // 200 becomes 240 with the 20+20 padding set in Start.
            if(_textFieldBaseComponent != null) 
            {
                preferredWidth = _textFieldBaseComponent.preferredWidth;
                minWidth = _textFieldBaseComponent.minWidth;
                flexibleWidth = _textFieldBaseComponent.flexibleWidth;
            }
            
            if(_overlapLayoutGroup != null) 
            {
                // padding.horizontal is left plus right; flexible width is left unpadded.
                preferredWidth += _overlapLayoutGroup.padding.horizontal;
                minWidth += _overlapLayoutGroup.padding.horizontal;
            }
        }

        public override void CalculateLayoutInputVertical()
        {
            if(_textFieldBaseComponent != null) 
            {
                preferredHeight = _textFieldBaseComponent.preferredHeight;
                minHeight = _textFieldBaseComponent.minHeight;
                flexibleHeight = _textFieldBaseComponent.flexibleHeight;
            }

            if(_overlapLayoutGroup != null) 
            {
                // padding.vertical is top plus bottom, 10+10 = 20 here.
                preferredHeight += _overlapLayoutGroup.padding.vertical;
                minHeight += _overlapLayoutGroup.padding.vertical;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);

            // Added in Awake rather than Start so the pool methods and isInAnswerPool have a
            // component to use once Awake has run.
            _layoutElementComponent = gameObject.AddComponent<LayoutElement>();
        }

        protected override void Start()
        {
            base.Start();

            // add components
            gameObject.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("raw_image_rounded"));
            // The layout group exists before the text field is created, so the padding applies to
            // the text as soon as it is parented.
            _overlapLayoutGroup = gameObject.AddComponent<OverlapLayoutGroup>();

            _overlapLayoutGroup.padding = new RectOffset(20, 20, 10, 10);

            CreateText();
            
            // Must follow CreateText, which assigns _textFieldBaseComponent; the accessible label
            // is the same cleaned text the field shows.
            gameObject.AddAccessible(IAccessible.ObjectType.Answer, null, _textFieldBaseComponent.text, null);

            // Ready is signalled only after the visuals and the accessibility entry exist.
            DispatchReadyToDisplay();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Destroy(_textFieldBaseComponent);
            Destroy(_textField);
            Destroy(_layoutElementComponent);
        }

        // methods
        private void CreateText()
        {
            _textField = new GameObject();
            _textField.transform.SetParent(gameObject.transform, false);
            _textFieldBaseComponent = _textField.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("text/text_field_base"));
            // "." selects this node's own text, the same value answerText returns.
            _textFieldBaseComponent.text = xml.GetString(".").CleanUp(false);
        }

        protected override void FadeInComplete()
        {
            DispatchDisplayComplete();
        }

        public string answerText
        {
            // Reads the XML each time rather than the text field, so the value is available before
            // Start has created the field; the container sorts by it.
            get { return xml.GetString(".").CleanUp(false); }
        }

        /// <summary>
        /// For use in drag and drop, when moving from container to other UI. Prevents interference from container sorting.
        /// </summary>
        public void RemoveFromAnswerPool()
        {
            // With ignoreLayout set, the parent's layout group no longer positions or sizes this
            // item.
            _layoutElementComponent.ignoreLayout = true;
        }

        /// <summary>
        /// For use in drag and drop, controlled by the droppable regions.
        /// </summary>
        public void ReturnToAnswerPool()
        {
            _layoutElementComponent.ignoreLayout = false;
        }

        public bool isInAnswerPool
        {
            // The pool state has no separate flag; it is derived from ignoreLayout alone.
            get { return !_layoutElementComponent.ignoreLayout; }
        }

        // yield null once to skip a frame before deactivating
        public void HideAndDeactivate()
        {
            StartCoroutine(DeactivateRoutine());
        }

        private IEnumerator DeactivateRoutine()
        {
            yield return null;
            // Code running in the same frame as the call still sees the item visible.
            visible = false;
        }
    }
}
