/*
 * Manages a UI panel whose items are the children of a container GameObject that a subclass
 * assigns. AddItem subscribes OnInstructionsRequestedListener to an item's instruction requests
 * and marks the panel active. RemoveItems unsubscribes every immediate child, removes the children
 * and marks the panel inactive. The active flag drives a CanvasGroup and a LayoutElement added in
 * Start, so an empty panel is invisible, ignores input and is left out of its parent's layout.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform
{
    public abstract class LayoutPanelBase : InstructionRequesterBase, IControllableGroup
    {
        /// <summary>
        /// These stay null until Start runs. SetFromActiveField null-checks them because the active
        /// setter can run before they exist.
        /// </summary>
        protected RectTransform _rectTransformComponent = null;
        protected CanvasGroup _canvasGroupComponent = null;
        protected LayoutElement _layoutElementComponent = null;

        /// <summary>
        /// This stays null in this class, and every method here that walks children does nothing
        /// while it is null. LayoutPanelMedia assigns its own GameObject.
        /// </summary>
        GameObject _container = null;
        bool _active = false;
        #region Unity callbacks
        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            // Reuses an existing RectTransform and adds one only when it is missing.
            _rectTransformComponent = gameObject.GetComponent<RectTransform>() != null ? gameObject.GetComponent<RectTransform>() : gameObject.AddComponent<RectTransform>();
            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            _layoutElementComponent = gameObject.AddComponent<LayoutElement>();

            // Applies _active now that the components exist. A value set earlier only updated the
            // field, so the panel starts hidden until the first AddItem.
            SetFromActiveField();
        }

        void OnDestroy()
        {
            // Calls RemoveItems so child requesters stop calling back into the destroyed panel.
            this.RemoveItems();
        }
        #endregion

        public GameObject container {get{return _container;} protected set{_container=value;}}
        /// <summary>
        /// Returns zero before Start has assigned the RectTransform.
        /// </summary>
        public virtual Vector2 contentSize {get {if (_rectTransformComponent != null) {return _rectTransformComponent.GetChildrenLocalRect().size;} else { return new Vector2(0, 0); } } }

        public virtual void RemoveItems()
        {
            if (container != null)
            {
                // Unsubscribing must happen before RemoveChildren, while the children can still be
                // enumerated. Only immediate children are visited.
                foreach (Transform aChild in container.transform)
                {
                    if (aChild.GetComponent<IInstructionRequester>() != null)
                    {
                        aChild.GetComponent<IInstructionRequester>().OnInstructionsRequested -= OnInstructionsRequestedListener;
                    }
                }
                container.RemoveChildren();
            }
            active = false;
            LayoutRebuilder.MarkLayoutForRebuild(_rectTransformComponent);
        }

        /// <summary>
        /// Subscribes the item but does not reparent it; LayoutPanelMedia places it under
        /// container. A single item is enough to make the panel active.
        /// </summary>
        public virtual void AddItem(GameObject item)
        {
            if (item.GetComponent<IInstructionRequester>() != null)
            {
                item.GetComponent<IInstructionRequester>().OnInstructionsRequested += OnInstructionsRequestedListener;
            }
            active = true;
            LayoutRebuilder.MarkLayoutForRebuild(_rectTransformComponent);
        }

        protected bool active { get { return _active; } set { _active = value; SetFromActiveField(); } }

        private void SetFromActiveField()
        {
            if (active == true)
            {
                if (_layoutElementComponent != null)
                {
                    _layoutElementComponent.ignoreLayout = false;
                }
                if (_canvasGroupComponent != null)
                {
                    _canvasGroupComponent.alpha = 1;
                    _canvasGroupComponent.blocksRaycasts = true;
                    _canvasGroupComponent.interactable = true;
                }
            }
            else
            {
                if (_layoutElementComponent != null)
                {
                    _layoutElementComponent.ignoreLayout = true;
                }
                if (_canvasGroupComponent != null)
                {
                    _canvasGroupComponent.alpha = 0;
                    _canvasGroupComponent.blocksRaycasts = false;
                    _canvasGroupComponent.interactable = false;
                }               
            }
        }

        #region IInstructionRequester
        public bool requiresInteractionIcon
        {
            get
            {
                if (_container != null)
                {
                    // Returns true at the first immediate child whose IInstructable needs an icon.
                    // Returns false when there is no container or no such child.
                    foreach (var child in _container.transform)
                    {
                        IInstructable instructable = ((Transform)child).gameObject.GetComponent<IInstructable>();
                        if (instructable != null)
                        {
                            if (instructable.requiresInteractionIcon)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }
        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            // Concatenates each immediate child's instructions in sibling order. Returns an empty
            // list, never null, when there is nothing to add.
            List<InteractionInstruction> instructions = new List<InteractionInstruction>();
            if (_container != null)
            {
                foreach (var child in _container.transform)
                {
                    IInstructable instructable = ((Transform)child).gameObject.GetComponent<IInstructable>();
                    if (instructable != null)
                    {
                        instructions.AddRange(instructable.GetInteractionInstructions(mainInstructionText));
                    }
                }
            }

            return instructions;
        }
        #endregion
    }
}
