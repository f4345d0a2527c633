/*
 * Provides the shared behaviour of XML-configured, themed UI buttons. Four child GameObjects hold
 * the default, hovered, pressed and disabled visuals, and only one is shown at a time through its
 * CanvasGroup. Awake creates empty placeholders; a subclass replaces them through the protected
 * state setters, which keep each placeholder's parent, sibling position and name and add the
 * CanvasGroup that makes visibility switching work. Start requires fullThemeXml, localThemeXml and
 * xml to be assigned beforehand, sizes the button from the xml, then adds cursor, tooltip, click
 * and hover components whose events drive the state property. Setting interactable to false forces
 * the disabled visual, turns off the cursor and tooltip, and makes IsRaycastLocationValid reject
 * every point.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System;
using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.DependencyTracking;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Notifications;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Zalnonex.Platform.UserInterface.Buttons
{
    /// <summary>
    /// A subclass's Start should call base.Start first, because the Tooltip that tooltipText writes
    /// to and the verified xml both come from there. Only after that should it assign the state
    /// objects.
    /// </summary>
    public abstract class ButtonBase : MonoBehaviour, IThemed, IXmlDriven, ILayoutElement, IInstructable, ICanvasRaycastFilter, IInteractable
    {
        /// <summary>
        /// Disabled is shown when set directly. It is also shown whenever interactable is false,
        /// whatever value is stored.
        /// </summary>
        protected enum ButtonState
        {
            Default = 0,
            Hovered = 1,
            Pressed = 2,
            Disabled = 3,
        }

        //
        // ICanvasRaycastFilter
        //

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // Do not interact with the widget if it is not interactable.

            if (!this._interactable)
                return (false);

            // Let the gear cast rays.

            return (true);
        }

        //
        // IThemed
        // IXmlDriven

        public XmlNode fullThemeXml
        {
            // Outside code assigns the theme through the public setter before Start, but only the
            // button and its subclasses can read it back.
            protected get
            {
                return (this._fullThemeXml);
            }
            set
            {
                this._fullThemeXml = value;
            }
        }
        public XmlNode localThemeXml
        {
            protected get
            {
                return (this._localThemeXml);
            }
            set
            {
                this._localThemeXml = value;
            }
        }
        public XmlNode xml
        {
            get
            {
                return (this._xml);
            }
            set
            {
                this._xml = value;
            }
        }
        GameObject IXmlDriven.gameObject
        {
            get
            {
                return this.gameObject;
            }
        }

        //
        // Start
        //

        protected virtual void VerifyDependencies()
        {
            // Start dereferences localThemeXml for the tooltip node and xml for the size, so these
            // must be assigned after AddComponent and before the first Start runs.
            Contract.Requires(this._fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(this._localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(this._xml != null, "_xml is not null");
        }

        //
        // ILayoutElement
        //

        public virtual void CalculateLayoutInputHorizontal()
        {
            // Height, width, and related values cannot be calculated 
            // until after RectTransform.delta<...> has been completely
            // initialized.

            return;
        }
        /// <summary>
        /// Both layout input passes do nothing. The layout system reads the stored fields, which
        /// change only through SetPreferredSize or the protected setters.
        /// </summary>
        public virtual void CalculateLayoutInputVertical()
        {
            return;
        }
        public float flexibleHeight
        {
            get
            {
                return (this._flexibleHeight);
            }
            protected set
            {
                this._flexibleHeight = value;
            }
        }
        public float flexibleWidth
        {
            get
            {
                return (this._flexibleWidth);
            }
            protected set
            {
                this._flexibleWidth = value;
            }
        }
        public float minHeight
        {
            get
            {
                return (this._minHeight);
            }
            protected set { this._minHeight = value; }
        }
        public float minWidth
        {
            get
            {
                return (this._minWidth);
            }
            protected set
            {
                this._minWidth = value;
            }
        }
        public float preferredHeight
        {
            get
            {
                return (this._preferredHeight);
            }
            protected set
            {
                this._preferredHeight = value;
            }
        }
        public float preferredWidth
        {
            get
            {
                return (this._preferredWidth);
            }
            protected set
            {
                this._preferredWidth = value;
            }
        }
        public int layoutPriority
        {
            get
            {
                return (this._layoutPriority);
            }
            set
            {
                this._layoutPriority = value;
            }
        }

        //
        // MonoBehaviour
        //

        protected virtual void Awake()
        {
            // The placeholders have no CanvasGroup, so SetStateVisibility leaves them untouched
            // until they are replaced. They exist so the state setters have a parent, sibling
            // index and name to copy. Awake runs before OnEnable, so the state setter never meets
            // a null state object.
            this._defaultState = new GameObject("Default State");
            this._defaultState.transform.SetParent(this.gameObject.transform, false);

            this._hoveredState = new GameObject("Hovered State");
            this._hoveredState.transform.SetParent(this.gameObject.transform, false);

            this._pressedState = new GameObject("Pressed State");
            this._pressedState.transform.SetParent(this.gameObject.transform, false);

            this._disabledState = new GameObject("Disabled State");
            this._disabledState.transform.SetParent(this.gameObject.transform, false);
        }
        protected virtual void Start()
        {
            // All of the stuff needed to be verified. For classes deriving from
            // this class, they need to validate all of the event handlers they
            // register in their overriding Start method.

            this.VerifyDependencies();

            // Seeds the preferred size from the xml. Because SetPreferredSize only grows the size,
            // later calls from a subclass can enlarge it but never shrink it.
            this.SetPreferredSize(this.xml.GetFloat("rect_transform/width"), this.xml.GetFloat("rect_transform/height"));

            // The cursor and tooltip are added before the state is first set, so the setter can
            // enable or disable them according to interactable.
            this.gameObject.AddComponent<FingerCursor>();

            Tooltip tooltip = this.gameObject.AddComponent<Tooltip>();
            tooltip.fullThemeXml = this.fullThemeXml;
            // The tooltip takes its local theme from the tooltip child of this button's local
            // theme. SelectSingleNode yields null if that child is absent.
            tooltip.localThemeXml = this.localThemeXml.SelectSingleNode("tooltip");

            // Applies visibility and the cursor and tooltip flags now that those components exist.
            this.state = ButtonState.Default;

            var clickable = this.gameObject.AddComponent<Clickable>();
            // The flag is copied only once, here, so allowModifier must be set before Start to
            // affect this Clickable.
            clickable.allowModifier = this._allowModifier;
            // Press shows Pressed and release returns to Hovered or Default. Only a completed
            // click raises OnClick.
            clickable.OnLeftDown += this.OnClickableLeftDown;
            clickable.OnLeftUp += this.OnClickableLeftUp;
            clickable.OnLeftClick += this.OnClickableLeftClick;

            var hoverable = this.gameObject.AddComponent<Hoverable>();
            // The hover handlers keep _isMouseOver current, so OnClickableLeftUp can choose
            // between Hovered and Default.
            hoverable.OnHoverableEnter += this.OnHoverableEnter;
            hoverable.OnHoverableExit += this.OnHoverableExit;
        }
        protected virtual void OnDestroy()
        {
            // Clearing both subscriber lists stops the destroyed button from holding references to
            // listener objects.
            this._onInitialized = null;
            this._onClick = null;

            this.StopAllCoroutines();

            this.gameObject.DestroyTextures();

            Sound.StopSounds(this);
        }
        private void OnDisable()
        {
            // Resetting to Default means a button disabled while hovered or pressed comes back
            // showing its default visual.
            this.state = ButtonState.Default;
        }
        private void OnEnable()
        {
            // Self-assignment reruns the setter to reapply visibility and the component flags.
            // OnEnable also runs once before Start, when FingerCursor and Tooltip do not exist
            // yet, which is why the setter null-checks them.
            this.state = this.state;
        }

        //
        // Event Handling
        //

        private void OnClickableLeftClick(Clickable target)
        {
            // OnClick subscribers run before StopPropagation is called on the Clickable.
            if (this._onClick != null)
                this._onClick(this);

            target.StopPropagation();
        }
        private void OnClickableLeftDown(Clickable target)
        {
            // The sound plays on press rather than on click, so it is heard even when no OnClick
            // follows.
            Sound.PlaySoundEffect(Sound.SoundEffectType.ButtonClick, this.fullThemeXml);
            this.state = ButtonState.Pressed;
        }
        private void OnClickableLeftUp(Clickable target)
        {
            // Example: press, move off (exit sets Default and clears the flag), release: the state
            // stays Default. Press and release while still over the button: the state becomes
            // Hovered.
            if (this._isMouseOver)
                this.state = ButtonState.Hovered;
            else
                this.state = ButtonState.Default;
        }
        private void OnHoverableEnter(Hoverable target)
        {
            this._isMouseOver = true;
            this.state = ButtonState.Hovered;
        }
        private void OnHoverableExit(Hoverable target)
        {
            this._isMouseOver = false;
            this.state = ButtonState.Default;
        }

        //
        // OnInitialized (event) 
        //

        public event Action<ButtonBase> OnInitialized
        {
            add
            {
                // Subscribers are called only when a subclass calls DispatchInitializedEvent.
                // OnDestroy removes them all.
                this._onInitialized += value;
            }
            remove
            {
                this._onInitialized -= value;
            }
        }

        //
        // OnClick (event)
        //

        public event Action<ButtonBase> OnClick
        {
            add
            {
                this._onClick += value;
            }
            remove
            {
                this._onClick -= value;
            }
        }

        //
        // Protected
        //

        protected GameObject defaultState
        {
            get { return _defaultState; }
            set
            {
                // The old object's parent, sibling index and name are read before it is destroyed,
                // so the replacement takes its exact place and the draw order among the four
                // states is kept. Object.Destroy removes the old object at the end of the frame,
                // so both exist briefly.
                var parent = this._defaultState.transform.parent;
                var index = this._defaultState.transform.GetSiblingIndex();
                var name = this._defaultState.name;
                var active = this._defaultState.activeSelf;

                ButtonBase.Destroy(this._defaultState);

                this._defaultState = value;
                this._defaultState.transform.SetParent(parent, false);
                this._defaultState.transform.SetSiblingIndex(index);
                this._defaultState.name = name;

                // This CanvasGroup is what SetStateVisibility toggles. Without it the replacement
                // would stay visible in every state.
                var canvasGroup = this._defaultState.AddComponent<CanvasGroup>();
                // Reapplies the current state so the new object is shown or hidden at once.
                this.state = this.state;
            }
        }
        protected GameObject hoveredState
        {
            get { return _hoveredState; }
            set
            {
                // Same replacement steps as defaultState: copy placement, destroy the old object,
                // add a CanvasGroup, reapply the state.
                var parent = this._hoveredState.transform.parent;
                var index = this._hoveredState.transform.GetSiblingIndex();
                var name = this._hoveredState.name;
                var active = this._hoveredState.activeSelf;

                ButtonBase.Destroy(this._hoveredState);

                this._hoveredState = value;
                this._hoveredState.transform.SetParent(parent, false);
                this._hoveredState.transform.SetSiblingIndex(index);
                this._hoveredState.name = name;

                var canvasGroup = this._hoveredState.AddComponent<CanvasGroup>();
                this.state = this.state;
            }
        }
        protected GameObject pressedState
        {
            get { return _pressedState; }
            set
            {
                // Same replacement steps as defaultState.
                var parent = this._pressedState.transform.parent;
                var index = this._pressedState.transform.GetSiblingIndex();
                var name = this._pressedState.name;
                var active = this._pressedState.activeSelf;

                ButtonBase.Destroy(this._pressedState);

                this._pressedState = value;
                this._pressedState.transform.SetParent(parent, false);
                this._pressedState.transform.SetSiblingIndex(index);
                this._pressedState.name = name;

                var canvasGroup = this._pressedState.AddComponent<CanvasGroup>();
                this.state = this.state;
            }
        }
        protected GameObject disabledState
        {
            get { return _disabledState; }
            set
            {
                // Same replacement steps as defaultState. The disabled object is the one shown
                // whenever interactable is false.
                var parent = this._disabledState.transform.parent;
                var index = this._disabledState.transform.GetSiblingIndex();
                var name = this._disabledState.name;
                var active = this._disabledState.activeSelf;

                ButtonBase.Destroy(this._disabledState);

                this._disabledState = value;
                this._disabledState.transform.SetParent(parent, false);
                this._disabledState.transform.SetSiblingIndex(index);
                this._disabledState.name = name;

                var canvasGroup = this._disabledState.AddComponent<CanvasGroup>();
                this.state = this.state;
            }
        }

        protected string tooltipText
        {
            get { return this._tooltipText; }
            set
            {
                this._tooltipText = value;
                // GetComponent finds the Tooltip added in Start, so this setter may only be used
                // after base.Start has run.
                this.gameObject.GetComponent<Tooltip>().text = this._tooltipText;
            }
        }
        /// <summary>
        /// Write-only, and like tooltipText it depends on the Tooltip that Start adds.
        /// </summary>
        public GameObject customTooltipObject
        {
            set
            {
                this.gameObject.GetComponent<Tooltip>().customTooltipObject = value;
            }
        }

        protected void SetPreferredSize(float width, float height)
        {
            // Mathf.Max lets the size only grow. Example: the width starts at -1, a call with 40
            // sets 40, and a later call with 30 leaves it at 40.
            this._preferredWidth = Mathf.Max(this._preferredWidth, width);
            this._preferredHeight = Mathf.Max(this._preferredHeight, height);
            // The cast yields null if this object's transform is not a RectTransform.
            LayoutRebuilder.MarkLayoutForRebuild(this.transform as RectTransform);
        }
        /// <summary>
        /// Raised only when a subclass calls this, typically at the end of its Start after all
        /// sizing is done.
        /// </summary>
        protected void DispatchInitializedEvent()
        {
            // Notify any interested party that we are done with initialization.
            //
            // Useful if we need to size something before drawing or
            // do other wierd things.

            if (this._onInitialized != null)
                this._onInitialized(this);
        }

        //
        // State
        //

        private ButtonState state
        {
            get
            {
                return this._state;
            }
            set
            {
                // All four visuals are hidden first and then one is shown. Example: interactable
                // and Pressed shows only the pressed object; not interactable shows only the
                // disabled object, whatever the stored state is.
                this._state = value;

                this.SetStateVisibility(this._defaultState, false);
                this.SetStateVisibility(this._hoveredState, false);
                this.SetStateVisibility(this._pressedState, false);
                this.SetStateVisibility(this._disabledState, false);

                if (this._interactable)
                {
                    if (this._state == ButtonState.Default)
                        this.SetStateVisibility(this._defaultState, true);
                    else if (this._state == ButtonState.Hovered)
                        this.SetStateVisibility(this._hoveredState, true);
                    else if (this._state == ButtonState.Pressed)
                        this.SetStateVisibility(this._pressedState, true);
                    else
                        this.SetStateVisibility(this._disabledState, true);
                }
                else
                    this.SetStateVisibility(this._disabledState, true);

                // The cursor and tooltip follow interactable, so a non-interactable button shows
                // neither.
                if (this._interactable)
                {
                    if (this.gameObject.GetComponent<FingerCursor>() != null)
                        this.gameObject.GetComponent<FingerCursor>().enabled = true;

                    if (this.gameObject.GetComponent<Tooltip>() != null)
                        this.gameObject.GetComponent<Tooltip>().enabled = true;
                }
                else
                {
                    if (this.gameObject.GetComponent<FingerCursor>() != null)
                        this.gameObject.GetComponent<FingerCursor>().enabled = false;

                    if (this.gameObject.GetComponent<Tooltip>() != null)
                        this.gameObject.GetComponent<Tooltip>().enabled = false;
                }
            }
        }
        private void SetStateVisibility(GameObject buttonState, bool visible)
        {
            // Objects without a CanvasGroup, such as the Awake placeholders, are left as they are.
            var canvasGroup = buttonState.GetComponent<CanvasGroup>();

            if (canvasGroup != null)
            {
                if (visible)
                {
                    canvasGroup.alpha = 1.0f;
                    canvasGroup.blocksRaycasts = true;
                    canvasGroup.interactable = true;
                }
                else
                {
                    // A hidden state is fully transparent and ignores raycasts, so it cannot catch
                    // pointer input meant for the visible one.
                    canvasGroup.alpha = 0.0f;
                    canvasGroup.blocksRaycasts = false;
                    canvasGroup.interactable = false;
                }
            }
        }

        //
        // IInteractable
        //

        bool IInteractable.enabled
        {
            get
            {
                // This maps to MonoBehaviour.enabled. Setting it to false runs OnDisable and
                // resets the state to Default.
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        //
        // IInstructable
        //

        public bool interactable
        {
            get
            {
                return _interactable;
            }
            set
            {
                _interactable = value;
                // Self-assignment reapplies visibility and the cursor and tooltip flags for the
                // new value.
                state = state;
            }
        }
        public string id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        /// <summary>
        /// Write-only. It is read only in Start, when it is copied to the Clickable.
        /// </summary>
        public bool allowModifier
        {
            set { this._allowModifier = value; }
        }
        /// <summary>
        /// Buttons never ask for an interaction icon.
        /// </summary>
        public bool requiresInteractionIcon
        {
            get { return (false); }
        }
        /// <summary>
        /// Returns an empty list, or a list with exactly one instruction when the button is
        /// interactable, has display text and sits on a RectTransform.
        /// </summary>
        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            List<InteractionInstruction> list = new List<InteractionInstruction>();

            // After CleanUp and Trim, text made only of whitespace counts as empty and yields no
            // instruction.
            string displayText = this.xml.GetString("instructions/display_text").CleanUp().Trim();

            if (this.interactable &&
                displayText != "" &&
                this.gameObject.transform as RectTransform != null)
            {
                // The direction is computed from the button's rect and the instructions node. It
                // is used both to place the pointer and to orient the instruction.
                int instructionDirection = InteractionInstruction.GetDirection(this.gameObject.transform as RectTransform, this.xml.SelectSingleNode("instructions"));
                Vector2 instructionPointTo = InteractionInstruction.GetWorldPointTo(this.gameObject.transform as RectTransform, instructionDirection);

                // Each call creates a new child GameObject under the button, so repeated calls add
                // further instruction objects.
                GameObject go = new GameObject();
                go.transform.SetParent(this.gameObject.transform, false);

                InteractionInstruction instruction = go.AddComponent<InteractionInstruction>();
                instruction.fullThemeXml = this.fullThemeXml;
                // The instruction's local theme comes from a fixed path in the full theme, not
                // from this button's localThemeXml.
                instruction.localThemeXml = this.fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");

                instruction.caption = displayText;
                instruction.pointTo = instructionPointTo;
                instruction.direction = instructionDirection;
                instruction.flags = InteractionInstruction.Flags.Normal;

                list.Add(instruction);
            }

            return (list);
        }

        #region Data members

        // ButtonBase

        private float _minHeight = -1.0f;
        /// <summary>
        /// A value of -1 marks a size not yet set. The first SetPreferredSize call replaces it,
        /// since any non-negative size exceeds -1.
        /// </summary>
        private float _minWidth = -1.0f;
        private float _preferredHeight = -1.0f;
        private float _preferredWidth = -1.0f;
        private float _flexibleHeight = -1.0f;
        private float _flexibleWidth = -1.0f;
        private int _layoutPriority = 1;
        private string _tooltipText = "";
        /// <summary>
        /// When false, IsRaycastLocationValid returns false for every point, so the button receives
        /// no pointer events.
        /// </summary>
        private bool _interactable = true;
        private bool _allowModifier = true;
        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;
        private XmlNode _xml;

        /// <summary>
        /// Private event fields back the public OnInitialized and OnClick accessors. They are
        /// invoked directly and nulled in OnDestroy.
        /// </summary>
        private event Action<ButtonBase> _onInitialized;
        private event Action<ButtonBase> _onClick;

        // State

        private GameObject _defaultState;
        private GameObject _hoveredState;
        private GameObject _pressedState;
        private GameObject _disabledState;
        /// <summary>
        /// Starts at Default, the enum's zero value, until Start or OnEnable assigns it through the
        /// setter.
        /// </summary>
        private ButtonState _state;
        /// <summary>
        /// Set by hover enter and cleared by hover exit. It decides whether releasing the button
        /// returns it to Hovered or to Default.
        /// </summary>
        private bool _isMouseOver;
        private string _id;

        #endregion
    }
}
