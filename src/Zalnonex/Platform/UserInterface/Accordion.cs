/*
 * Builds a themed accordion: Awake stretches this object over its parent, creates an
 * AccordionPanelSet on a separate object and a child "Accordion Scroll" ScrollPanel that is
 * initialized with that panel set's object. Start needs both theme XML nodes set beforehand. It
 * maps the vertical alignment, optionally creates an expand/collapse-all button, copies the
 * behavior flags into the panel set and adds an AccordionLayoutGroup wired to these pieces. Panels
 * go into the panel set, whose height-changed and state-changed events drive scrolling to the
 * focused panel, layout rebuilds and the button's state. Layout setters forward their values to
 * the scroll panel.
 */
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.UserInterface
{
    public class Accordion : MonoBehaviour, IThemed, IControllableGroup
    {
        #region Private members
        /// <summary>
        /// Whole theme document, handed on unchanged to the expand/collapse button.
        /// </summary>
        private XmlNode _fullThemeXml;
        /// <summary>
        /// Theme node for this accordion; its "buttons/expand_collapse" and "title" children are
        /// read in Start and in SetTitleAccessibility.
        /// </summary>
        private XmlNode _localThemeXml;
        /// <summary>
        /// Starts at (-1, -1) and reaches the scroll panel through SetScrollPanelProperties until
        /// the sizeToScaleTo setter receives a different value.
        /// </summary>
        private Vector2 _sizeToScaleTo = new Vector2(-1, -1);
        private bool _showExpandCollapseButton;
        private bool _collapseUnfocusedPanels;
        private VerticalAlign _verticalAlignType;
        private AccordionPanelSet _accordionPanelSet;
        private ScrollPanel _stepScrollScrollPanelComponent;
        private AccordionExpandCollapseButton _accordionExpandCollapseButtonComponent;
        private bool _scaleToFit;
        private bool _useChildAlignment;
        private TextAnchor _childAlignment;
        #endregion

        /// <summary>
        /// Readable only by this class and subclasses; outside code can only assign.
        /// </summary>
        public XmlNode fullThemeXml { protected get { return _fullThemeXml; } set { _fullThemeXml = value; } }
        public XmlNode localThemeXml { protected get { return _localThemeXml; } set { _localThemeXml = value; } }
        public enum VerticalAlign { auto, top, middle, bottom }
        /// <summary>
        /// Write-only flags that Start reads once, so they must be assigned before Start runs to
        /// have any effect.
        /// </summary>
        public bool showExpandCollapseButton { set { _showExpandCollapseButton = value; } }
        public bool collapseUnfocusedPanels { set { _collapseUnfocusedPanels = value; } }
        public VerticalAlign verticalAlignType { set { _verticalAlignType = value; } }

        /// <summary>
        /// Called at the top of Start, before either theme node is dereferenced.
        /// </summary>
        private void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

        #region MonoBehavior methods
        /// <summary>
        /// Awake runs while AddComponent is executing, so the scroll panel already exists when any
        /// setter is called afterwards.
        /// </summary>
        private void Awake()
        {
            var rectTransform = gameObject.AddComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
            rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            rectTransform.sizeDelta = new Vector2(0, 0);

            // The panel set object is not parented here; it is passed to ScrollPanel.Initialize
            // below.
            var go1 = new GameObject();
            _accordionPanelSet = go1.AddComponent<AccordionPanelSet>();
            // Provisional values; Start overwrites both with the configured flags.
            _accordionPanelSet.allowExpandCollapseAll = true;
            _accordionPanelSet.collapseUnfocusedPanels = true;
            // These two handlers drive scrolling, layout rebuilds and the button state for the
            // rest of the accordion's life.
            _accordionPanelSet.OnAccordionPanelSetHeightChanged += OnAccordionPanelSetHeightChanged;
            _accordionPanelSet.OnAccordionPanelSetStateChanged += OnAccordionPanelSetStateChanged;
            go1.AddComponent<LayoutElement>();

            var go2 = new GameObject("Accordion Scroll");
            go2.transform.SetParent(transform, false);
            var rectTransform2 = go2.AddComponent<RectTransform>();
            rectTransform2.anchorMin = new Vector2(0.0f, 0.0f);
            rectTransform2.anchorMax = new Vector2(1.0f, 1.0f);
            // Top-left pivot, unlike the centered pivot of the accordion itself.
            rectTransform2.pivot = new Vector2(0.0f, 1.0f);
            rectTransform2.sizeDelta = new Vector2(0, 0);
            _stepScrollScrollPanelComponent = go2.AddComponent<ScrollPanel>();
            _stepScrollScrollPanelComponent.Initialize(go1);

            // Pushes the current layout fields, which are still their defaults unless a setter ran
            // earlier.
            SetScrollPanelProperties();
        }

        private void Start()
        {
            VerifyDependencies();

            // Each of the four enum values maps to the same-named ScrollPanelVerticalAlign; any
            // other value leaves valign untouched.
            if (_verticalAlignType == VerticalAlign.auto)
            {
                _stepScrollScrollPanelComponent.valign = ScrollPanelVerticalAlign.auto;
            }
            else if (_verticalAlignType == VerticalAlign.bottom)
            {
                _stepScrollScrollPanelComponent.valign = ScrollPanelVerticalAlign.bottom;
            }
            else if (_verticalAlignType == VerticalAlign.middle)
            {
                _stepScrollScrollPanelComponent.valign = ScrollPanelVerticalAlign.middle;
            }
            else if (_verticalAlignType == VerticalAlign.top)
            {
                _stepScrollScrollPanelComponent.valign = ScrollPanelVerticalAlign.top;
            }

            // Created before the layout group below so that its RectTransform can be handed over;
            // SetAsLastSibling places it after the scroll child.
            if (_showExpandCollapseButton)
            {
                var go = new GameObject();
                go.transform.SetParent(gameObject.transform, false);
                go.transform.SetAsLastSibling();
                _accordionExpandCollapseButtonComponent = go.AddComponent<AccordionExpandCollapseButton>();
                _accordionExpandCollapseButtonComponent.fullThemeXml = fullThemeXml;
                // Dereferences _localThemeXml directly, which is why VerifyDependencies runs
                // first.
                _accordionExpandCollapseButtonComponent.localThemeXml = _localThemeXml.SelectSingleNode("buttons/expand_collapse");
                // False means the next click expands all (see OnClickExpandCollapseAll).
                _accordionExpandCollapseButtonComponent.showStateTwo = false;
                _accordionExpandCollapseButtonComponent.OnClick += OnClickExpandCollapseAll;
            }

            _accordionPanelSet.allowExpandCollapseAll = _showExpandCollapseButton;
            _accordionPanelSet.collapseUnfocusedPanels = _collapseUnfocusedPanels;
            // Run after both flags are copied so the panel set state used by
            // SetExpandAllButtonState is final.
            SetExpandAllButtonState();

            var layoutGroup = gameObject.AddComponent<AccordionLayoutGroup>();
            layoutGroup.accordionRectTransformComponent = gameObject.GetComponent<RectTransform>();
            layoutGroup.accordionPanelSetRectTransformComponent = _accordionPanelSet.gameObject.GetComponent<RectTransform>();
            // Null when no button was created.
            layoutGroup.accordionExpandCollapseButtonRectTransformComponent = _accordionExpandCollapseButtonComponent != null ? _accordionExpandCollapseButtonComponent.gameObject.GetComponent<RectTransform>() : null;
            layoutGroup.accordionScrollPanelComponent = _stepScrollScrollPanelComponent;
            layoutGroup.childAlignment = TextAnchor.UpperRight;
            // Fixed 4-unit top and bottom padding; left and right are zero.
            layoutGroup.padding = new RectOffset(0, 0, 4, 4);
        }
        #endregion

        #region Accordion manipulation
        /// <summary>
        /// Wraps title and content in a new AccordionPanel; accessibility for the title is filled
        /// in one frame later by a coroutine.
        /// </summary>
        public void AddAccordionPanel(GameObject title, GameObject content, bool allowCollapse = true)
        {
            var accordionPanel = new GameObject().AddComponent<AccordionPanel>();
            accordionPanel.title = title;
            accordionPanel.content = content;
            accordionPanel.allowCollapse = allowCollapse;
            StartCoroutine(SetTitleAccessibility(title));
            AddAccordionPanel(accordionPanel);
        }

        /// <summary>
        /// Resumes after one frame. If the title already has an IAccessible, it fills only an empty
        /// or null value or hint from the theme's "title" node and keeps existing text. Otherwise
        /// it adds an accessible component of type AccordionPanelTitle configured from the same
        /// node. A title destroyed during that frame compares equal to null and is skipped.
        /// </summary>
        private IEnumerator SetTitleAccessibility(GameObject title)
        {
            yield return null;

            if (title != null)
            {
                if (title.TryGetComponent<Accessibility.IAccessible>(out var accessibleComponent))
                {
                    if (accessibleComponent.value == null || accessibleComponent.value == "") accessibleComponent.value = localThemeXml.SelectSingleNode("title").GetAccessibilityValueText();
                    if (accessibleComponent.hint == null || accessibleComponent.hint == "") accessibleComponent.hint = localThemeXml.SelectSingleNode("title").GetAccessibilityHintText();
                }
                else
                {
                    title.AddAccessible(Accessibility.IAccessible.ObjectType.AccordionPanelTitle, localThemeXml.SelectSingleNode("title"));
                }
            }
        }

        /// <summary>
        /// The button state is refreshed because adding a panel can raise the count above one and
        /// so make the button visible.
        /// </summary>
        private void AddAccordionPanel(AccordionPanel accordionPanel)
        {
            _accordionPanelSet.AddAccordionPanel(accordionPanel);
            SetExpandAllButtonState();
        }

        /// <summary>
        /// Only delegates; the button state is not refreshed here.
        /// </summary>
        public void RemoveAccordionPanels()
        {
            _accordionPanelSet.RemoveAccordionPanels();
        }
        #endregion

        #region Accordion Expand/Collapse actions
        /// <summary>
        /// Index checking is left to the panel set.
        /// </summary>
        public void ExpandPanel(int panelIndex)
        {
            _accordionPanelSet.ExpandPanel(panelIndex);
        }

        #endregion

        #region Expand/collapse button
        /// <summary>
        /// The button's current state picks the action: state two collapses all and state one
        /// expands all. The button state is then recomputed from the panel set.
        /// </summary>
        private void OnClickExpandCollapseAll(AccordionExpandCollapseButton target)
        {
            if (target.showStateTwo)
            {
                _accordionPanelSet.CollapseAll();
            }
            else
            {
                _accordionPanelSet.ExpandAll();
            }

            SetExpandAllButtonState();
        }
        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Scrolls before marking the layout so the focused panel stays in view after its height
        /// changes.
        /// </summary>
        private void OnAccordionPanelSetHeightChanged(AccordionPanelSet target)
        {
            ScrollToAccordionPanel(_accordionPanelSet.focusedPanel);
            UpdateLayout();
        }
        private void OnAccordionPanelSetStateChanged(AccordionPanelSet target)
        {
            SetExpandAllButtonState();
        }
        #endregion

        #region Private Accordion methods
        private void ScrollToAccordionPanel(AccordionPanel accordionPanel)
        {
            if (_stepScrollScrollPanelComponent != null && accordionPanel != null)
            {
                _stepScrollScrollPanelComponent.ScrollTo(accordionPanel.gameObject.transform as RectTransform, false);
            }
        }

        /// <summary>
        /// Has no effect without the button. The button shows only with two or more panels. With no
        /// last action, state two shows only when fully expanded. After a single panel is
        /// collapsed, state two shows unless all panels are collapsed. After any other action,
        /// state one shows. For example, with three expanded panels the user collapses one: the
        /// last action is CollapseAccordionPanel and the set is not fully collapsed, so
        /// showStateTwo is true and the next click collapses the rest.
        /// </summary>
        private void SetExpandAllButtonState()
        {
            if (_showExpandCollapseButton && _accordionExpandCollapseButtonComponent != null)
            {
                _accordionExpandCollapseButtonComponent.gameObject.SetActive(_accordionPanelSet.count > 1);
                if (_accordionPanelSet.lastActionPerformed == AccordionPanelSet.PanelSetAction.None)
                {
                    if (_accordionPanelSet.isFullyCollapsed)
                    {
                        _accordionExpandCollapseButtonComponent.showStateTwo = false;
                    }
                    else if (_accordionPanelSet.isFullyExpanded)
                    {
                        _accordionExpandCollapseButtonComponent.showStateTwo = true;
                    }
                    else
                    {
                        _accordionExpandCollapseButtonComponent.showStateTwo = false;
                    }
                }
                else if (_accordionPanelSet.lastActionPerformed == AccordionPanelSet.PanelSetAction.CollapseAccordionPanel)
                {
                    if (_accordionPanelSet.isFullyCollapsed)
                    {
                        _accordionExpandCollapseButtonComponent.showStateTwo = false;
                    }
                    else if (_accordionPanelSet.isFullyExpanded)
                    {
                        _accordionExpandCollapseButtonComponent.showStateTwo = true;
                    }
                    else
                    {
                        _accordionExpandCollapseButtonComponent.showStateTwo = true;
                    }
                }
                else
                {
                    _accordionExpandCollapseButtonComponent.showStateTwo = false;
                }
            }
        }

        /// <summary>
        /// Only marks the layout; Unity rebuilds it on its next layout pass, which runs
        /// AccordionLayoutGroup.
        /// </summary>
        private void UpdateLayout()
        {
            LayoutRebuilder.MarkLayoutForRebuild(gameObject.transform as RectTransform);
        }
        #endregion

        #region Layout properties
        /// <summary>
        /// This setter and the three below forward only when the value actually changes. The null
        /// check in SetScrollPanelProperties covers the case where the scroll panel does not exist
        /// yet.
        /// </summary>
        public bool scaleToFit
        {
            set
            {
                if (_scaleToFit != value)
                {
                    _scaleToFit = value;
                    SetScrollPanelProperties();
                }
            }
        }

        public Vector2 sizeToScaleTo
        {
            set
            {
                if (_sizeToScaleTo != value)
                {
                    _sizeToScaleTo = value;
                    SetScrollPanelProperties();
                }
            }
        }

        public bool useChildAlignment
        {
            set
            {
                if (_useChildAlignment != value)
                {
                    _useChildAlignment = value;
                    SetScrollPanelProperties();
                }
            }
        }

        public TextAnchor childAlignment
        {
            set
            {
                if (_childAlignment != value)
                {
                    _childAlignment = value;
                    SetScrollPanelProperties();
                }
            }
        }
        #endregion

        #region Panel size properties
        /// <summary>
        /// Always sends all four fields together, so one changed setter also reapplies the others.
        /// </summary>
        private void SetScrollPanelProperties()
        {
            if (_stepScrollScrollPanelComponent != null)
            {
                _stepScrollScrollPanelComponent.sizeToScaleTo = _sizeToScaleTo;
                _stepScrollScrollPanelComponent.scaleToFit = _scaleToFit;
                _stepScrollScrollPanelComponent.useChildAlignment = _useChildAlignment;
                _stepScrollScrollPanelComponent.childAlignment = _childAlignment;
            }
        }

        /// <summary>
        /// Returns a zero vector when no scroll panel exists.
        /// </summary>
        public Vector2 contentSize
        {
            get
            {
                return _stepScrollScrollPanelComponent != null ? _stepScrollScrollPanelComponent.contentSize : new Vector2(0, 0);
            }
        }
        #endregion
    }
}
