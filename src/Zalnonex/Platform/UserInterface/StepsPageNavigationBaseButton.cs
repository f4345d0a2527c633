/*
 * Base for a single step button: the navigation assigns its labels, its branch and part position,
 * and its selected, visited and interactable flags. Pointer input from the Clickable and Hoverable
 * components added in Start sets the pressed and hovered flags, and a left click raises OnClick.
 * Every change to these flags calls the abstract SetStates so that subclasses can redraw. The
 * raycast filter ignores disabled or selected buttons, and visible drives the CanvasGroup that
 * Awake creates.
 */
using System;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;

namespace Zalnonex.Platform.UserInterface
{
    public abstract class StepsPageNavigationBaseButton : MonoBehaviour, ICanvasRaycastFilter, IInteractable
    {
        private XmlNode         _fullThemeXml;
        private XmlNode         _localThemeXml;

        private string _stepTitle;  // Title under step number
        private string _stepHeader;  // Header in step number bubble
        private string _stepHeaderNumber;  // Number in step number bubble
        /// <summary>
        /// Branch number, with 0 for the initial step; the navigation compares it with
        /// currentBranchNumber.
        /// </summary>
        private int _stepNumber;
        private int _substepNumber;
        private string _tooltip;
        private XmlNode         _media;

        private CanvasGroup _canvasGroupComponent;
        /// <summary>
        /// Buttons start interactable and visible; selected, visited, hovered and pressed start
        /// false.
        /// </summary>
        private bool        _interactable = true;
        private bool        _visible      = true;
        private bool        _selected;
        private bool        _visited;
        private bool        _hovered;
        private bool        _pressed;

        private event Action<StepsPageNavigationBaseButton> _onClick;

        /// <summary>
        /// Called after every change to the interactable, selected, visited, hover or press state,
        /// so subclasses redraw from the protected getters.
        /// </summary>
        protected abstract void SetStates();

        public event Action<StepsPageNavigationBaseButton> OnClick
        {
            add { _onClick += value; }
            remove { _onClick -= value; }
        }

        /// <summary>
        /// Rejecting raycasts on disabled or selected buttons lets pointer events pass through
        /// them, so the current step cannot be clicked again.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!_interactable) {
                return false;
            }
            if (_selected) {
                return false;
            }
            return true;
        }

        //---------------------------------------------------------------------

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

        public string stepTitle
        {
            protected get { return _stepTitle; }
            set { _stepTitle = value; }
        }

        public string stepHeader
        {
            protected get { return _stepHeader; }
            set { _stepHeader = value; }
        }

        public string stepHeaderNumber
        {
            protected get { return _stepHeaderNumber; }
            set { _stepHeaderNumber = value; }
        }

        public int stepNumber
        {
            get { return _stepNumber; }
            set { _stepNumber = value; }
        }

        public int substepNumber
        {
            get { return _substepNumber; }
            set { _substepNumber = value; }
        }

        public string tooltip
        {
            get { return _tooltip; }
            set { _tooltip= value; }
        }

        public XmlNode media
        {
            protected get { return _media; }
            set { _media = value; }
        }

        /// <summary>
        /// stepTitle, stepHeader and stepHeaderNumber must be set, even if only to "", before
        /// Start; tooltip and media may stay null.
        /// </summary>
        protected virtual void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_stepTitle != null, "_stepTitle is not null");
            Contract.Requires(_stepHeader != null, "_stepHeader is not null");
            Contract.Requires(_stepHeaderNumber != null, "_stepHeaderNumber is not null");
        }

        protected virtual void Awake()
        {
            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            // Applies any visible value assigned before Awake, now that the CanvasGroup exists.
            SetCanvasGroupFromVisible();
        }

        protected virtual void Start()
        {
            VerifyDependencies();
            // The input components are added only after the dependency check passes.
            var clickable = gameObject.AddComponent<Clickable>();
            clickable.OnLeftDown += OnClickableLeftDown;
            clickable.OnLeftUp += OnClickableLeftUp;
            clickable.OnLeftClick += OnClickableLeftClick;
            var hoverable = gameObject.AddComponent<Hoverable>();
            hoverable.OnHoverableEnter += OnHoverableEnter;
            hoverable.OnHoverableExit += OnHoverableExit;
            gameObject.AddComponent<FingerCursor>();
            // An empty title or tooltip is passed as null to the accessibility data, and a null
            // tooltip is also passed as null.
            gameObject.AddAccessible(IAccessible.ObjectType.Button, localThemeXml, null, (stepTitle != "") ? stepTitle : null, (tooltip != "") ? tooltip : null);
        }

        private void OnDestroy()
        {
            _onClick = null;
            // Releases textures made for this GameObject and stops any sound tied to this button.
            gameObject.DestroyTextures();
            Sound.StopSounds(this);
        }

        protected void AddTootip(string text)
        {
            // Adds no tooltip for null or empty text.
            if (text != null && text != "") {
                var tooltipComponent = gameObject.AddComponent<Tooltip>();
                tooltipComponent.fullThemeXml = fullThemeXml;
                tooltipComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/button/tooltip");
                tooltipComponent.text = text;
            }
        }

        private void OnClickableLeftClick(Clickable target)
        {
            if (_onClick != null) {
                _onClick(this);
            }
            target.StopPropagation();  // Prevent accidental indirect activation
        }

        private void OnClickableLeftDown(Clickable target)
        {
            // The click sound plays on press, not on release or click.
            Sound.PlaySoundEffect(Sound.SoundEffectType.ButtonClick, fullThemeXml);
            _pressed = true;
            SetStates();
        }

        private void OnClickableLeftUp(Clickable target)
        {
            _pressed = false;
            SetStates();
        }

        private void OnHoverableEnter(Hoverable target)
        {
            _hovered = true;
            SetStates();
        }

        private void OnHoverableExit(Hoverable target)
        {
            _hovered = false;
            SetStates();
        }

        //---------------------------------------------------------------------

        public bool interactable
        {
            get { return _interactable; }
            // Every assignment calls SetStates, even when the value is unchanged.
            set { _interactable = value; SetStates(); }
        }

        public bool selected
        {
            protected get { return _selected; }
            set { _selected = value; SetStates(); }
        }

        public bool visited
        {
            get { return _visited; }
            set { _visited = value; SetStates(); }
        }

        protected bool hovered
        {
            get { return _hovered; }
        }

        protected bool pressed
        {
            get { return _pressed; }
        }

        protected string stepHeaderCombined
        {
            get {
                // Adds a single space only when both parts are non-empty; header "Step" with
                // number "2a" gives "Step 2a", and a number on its own gives "2a".
                if (_stepHeader != "" && _stepHeaderNumber != "") {
                    return _stepHeader + " " + _stepHeaderNumber;
                } else if (_stepHeader != "") {
                    return _stepHeader;
                } else if (_stepHeaderNumber != "") {
                    return _stepHeaderNumber;
                }
                return "";
            }
        }

        public bool visible
        {
            get { return _visible; }
            set { _visible = value; SetCanvasGroupFromVisible(); }
        }

        private void SetCanvasGroupFromVisible()
        {
            // The null check covers a visible assignment made before Awake, which Awake applies
            // later; a hidden button becomes transparent and stops both raycasts and interaction.
            if (_canvasGroupComponent != null) {
                if (_visible) {
                    _canvasGroupComponent.alpha = 1;
                    _canvasGroupComponent.blocksRaycasts = true;
                    _canvasGroupComponent.interactable = true;
                } else {
                    _canvasGroupComponent.alpha = 0;
                    _canvasGroupComponent.blocksRaycasts = false;
                    _canvasGroupComponent.interactable = false;
                }
            }
        }
    }
}
