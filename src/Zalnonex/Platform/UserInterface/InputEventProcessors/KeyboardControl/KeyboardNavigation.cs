/*
 * Keyboard-driven focus and activation for the UI: this MonoBehaviour installs key and
 * global-click listeners on its own GameObject, tracks one focused IControllable, and draws focus
 * indicators through a FocusIndicators component. A key press goes through a fixed chain:
 * magnifying glass, Shift "show all" mode, PageUp/PageDown page events, then per-control handlers
 * (combo box, draggable, input box, scrollbar, slider), and finally general arrow/Tab/Enter/Escape
 * navigation through ControllableSet. Before most lookups, UpdateData rebuilds the controllable
 * list from ControllableSetDataProvider, scoped to the focused Window. Mouse clicks hit-test that
 * list to move focus, and mouse motion or scrolling hides the rectangle. Focus, selection, drag
 * and data changes are reported through public events.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Accessibility;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.PagePresenters;
using Zalnonex.Platform.SplashScreens;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
    public class KeyboardNavigation : MonoBehaviour
    {
        /// <summary>
        /// Holds the current lists of controllables, global clickables, loaded media, interaction
        /// icons and the accessibility hierarchy. UpdateData refreshes it, and other code reads
        /// these lists directly, so readers always see the result of the last refresh.
        /// </summary>
        private ControllableSetDataProvider _controllableSetDataProvider;

        /// <summary>
        /// Spatial navigator built over the same provider. GetClosest picks the next controllable
        /// for a key event from the provider's data, so the callers run UpdateData first.
        /// </summary>
        private ControllableSet _controllableSet;

        /// <summary>
        /// Static, so every instance shares it. Key events set it false and a global click sets it
        /// true. It decides whether virtualMousePosition follows the real pointer or the stored
        /// value.
        /// </summary>
        private static bool _useRealMousePosition = true;
        /// <summary>
        /// Moved by the magnifying-glass arrows, by SetFocus, and by Update when the mouse moves
        /// while no key is held.
        /// </summary>
        private static Vector2 _virtualMousePosition;
        /// <summary>
        /// While real tracking is on, converts the mouse screen position to world space through
        /// Camera.main. Otherwise returns the stored virtual value unchanged.
        /// </summary>
        public static Vector2 virtualMousePosition
        {
            get
            {
                if (_useRealMousePosition)
                {
                    return Camera.main.ScreenToWorldPoint(Input.mousePosition);
                }

                return _virtualMousePosition;
            }
        }

        /// <summary>
        /// The GameObject this component sits on. It is the root passed to UpdateData and the place
        /// where DoMagnifyingGlass searches for a MagnifyingGlass child.
        /// </summary>
        private GameObject _topLevelGameObject;

        /// <summary>
        /// Master switch that Update and every input handler check before doing any work.
        /// </summary>
        private bool _keyboardNavigationEnabled = true;

        /// <summary>
        /// Draws either a single focus rectangle or, in show-all mode, rectangles for all
        /// controllables with numbers. Its visible flag is what focusRectangleVisible reports.
        /// </summary>
        private FocusIndicators _focusIndicatorsComponent;

        /// <summary>
        /// The one controllable that keyboard input acts on. Handlers receive it by ref and may
        /// replace it or set it to null. OnKeyableKeyDown compares it before and after the handler
        /// chain to decide which events to raise.
        /// </summary>
        private IControllable _currentlyFocusedControllable;

        /// <summary>
        /// Show-all mode. Pressing and releasing Shift on its own toggles it. While it is on,
        /// letters and digits jump between controllables and most other keys switch it off.
        /// </summary>
        private bool _showAll;

        /// <summary>
        /// Sampled every frame in Update. Key presses are ignored while it is true, so keyboard
        /// navigation does not act during a mouse press.
        /// </summary>
        private bool _anyMouseButtonDown;

        /// <summary>
        /// A Shift press waiting for its release to toggle show-all. Any other key, a click or a
        /// mode change clears it, which cancels the pending toggle.
        /// </summary>
        private Keyable _keyableWhenShowAllPressed;

        /// <summary>
        /// The window that was focused on the previous frame. When the focused window differs,
        /// Update hides the rectangle and refreshes the data.
        /// </summary>
        private Zalnonex.Platform.UserInterface.Windows.Window _lastFocusedWindow;

        /// <summary>
        /// Raised when PageDown is pressed while the focus is not an input box. The key is consumed
        /// only if a handler is attached.
        /// </summary>
        public event Action<KeyboardNavigation> OnNavigateForward
        {
            add
            {
                _onNavigateForward += value;
            }
            remove
            {
                _onNavigateForward -= value;
            }
        }

        /// <summary>
        /// PageUp counterpart of OnNavigateForward, with the same input-box and subscriber
        /// conditions.
        /// </summary>
        public event Action<KeyboardNavigation> OnNavigateBack
        {
            add
            {
                _onNavigateBack += value;
            }
            remove
            {
                _onNavigateBack -= value;
            }
        }

        /// <summary>
        /// Raised after a key press leaves a different controllable focused. The argument is the
        /// new focus and may be null, for example after Escape.
        /// </summary>
        public event Action<IControllable> OnFocusChange
        {
            add
            {
                _onFocusChange += value;
            }
            remove
            {
                _onFocusChange -= value;
            }
        }

        /// <summary>
        /// Raised when a key press flips the selected flag of the same controllable, or moves focus
        /// onto a controllable that is already selected.
        /// </summary>
        public event Action<IControllable> OnSelectedChange
        {
            add
            {
                _onSelectedChange += value;
            }
            remove
            {
                _onSelectedChange -= value;
            }
        }

        /// <summary>
        /// Raised with the new mode, but only when SetShowAll actually changes the value.
        /// </summary>
        public event Action<bool> OnShowAllChange
        {
            add
            {
                _onShowAllChange += value;
            }
            remove
            {
                _onShowAllChange -= value;
            }
        }

        /// <summary>
        /// Raised after each UpdateData by default, with the fresh controllable list and
        /// accessibility hierarchy.
        /// </summary>
        public event Action<List<IControllable>, AccessibilityHierarchy> OnControllableSetDataChange
        {
            add
            {
                _onControllableSetDataChange += value;
            }
            remove
            {
                _onControllableSetDataChange -= value;
            }
        }

        /// <summary>
        /// Raised for each keyboard step of a draggable, scrollbar or slider.
        /// </summary>
        public event Action<IControllable> OnDrag
        {
            add
            {
                _onDrag += value;
            }
            remove
            {
                _onDrag -= value;
            }
        }

        /// <summary>
        /// Raised when Up or Down moves the highlighted item of an expanded combo box.
        /// </summary>
        public event Action<IControllable> OnComboBoxListItemChange
        {
            add
            {
                _onComboBoxListItemChange += value;
            }
            remove
            {
                _onComboBoxListItemChange -= value;
            }
        }

        /// <summary>
        /// Backing delegates for the public events above. Each Dispatch method checks for null
        /// before invoking, so raising an event with no subscribers does nothing.
        /// </summary>
        private event Action<KeyboardNavigation> _onNavigateForward;

        private event Action<KeyboardNavigation> _onNavigateBack;

        private event Action<IControllable> _onFocusChange;

        private event Action<IControllable> _onSelectedChange;

        private event Action<bool> _onShowAllChange;

        private event Action<List<IControllable>, AccessibilityHierarchy> _onControllableSetDataChange;

        private event Action<IControllable> _onDrag;

        private event Action<IControllable> _onComboBoxListItemChange;

        /// <summary>
        /// Builds all collaborators at start-up. The components are added to this same GameObject,
        /// and the provider is created before the ControllableSet that wraps it.
        /// </summary>
        private void Awake()
        {
            _topLevelGameObject = gameObject;

            // FocusIndicators must exist before any call to focusRectangleVisible, which reads it
            // without a null check.
            _focusIndicatorsComponent = _topLevelGameObject.AddComponent<FocusIndicators>();

            Keyable keyable = _topLevelGameObject.AddComponent<Keyable>();
            // Both listeners use the GLOBAL_KEYBOARD_NAVIGATION priority, which sets where they
            // run relative to other Keyable and GlobalClickable listeners.
            keyable.priority = InputEventPriority.GLOBAL_KEYBOARD_NAVIGATION;
            keyable.OnKeyDown += OnKeyableKeyDown;
            keyable.OnKeyUp += OnKeyableKeyUp;

            GlobalClickable globalClickable = _topLevelGameObject.AddComponent<GlobalClickable>();
            globalClickable.priority = InputEventPriority.GLOBAL_KEYBOARD_NAVIGATION;
            globalClickable.OnDown += OnGlobalClickableDown;

            _controllableSetDataProvider = new ControllableSetDataProvider();

            _controllableSet = new ControllableSet(_controllableSetDataProvider);

            EventSystemEvents eventSystemEvents = gameObject.AddComponent<EventSystemEvents>();
            // Binds to whichever EventSystem is current at Awake. Later selection changes go to
            // FixInputBoxFocus.
            eventSystemEvents.eventSystem = EventSystem.current;
            eventSystemEvents.OnCurrentSelectedGameObjectChanged += OnCurrentSelectedGameObjectChanged;
        }

        /// <summary>
        /// Per-frame upkeep that keeps the data and the focus rectangle in step with window changes
        /// and the mouse. It never moves focus itself.
        /// </summary>
        private void Update()
        {
            if (_keyboardNavigationEnabled)
            {
                Zalnonex.Platform.UserInterface.Windows.Window window = Zalnonex.Platform.UserInterface.Windows.Window.GetFocusedWindow();
                // When focus moves to another window, the old rectangle is hidden and the list is
                // rebuilt for the new window's scope.
                if (window != _lastFocusedWindow)
                {
                    _lastFocusedWindow = window;
                    HideFocusRectangle(_currentlyFocusedControllable);
                    UpdateData();
                }

                // Scrolling moves items on screen, so the list and its rectangles are rebuilt.
                if (Input.mouseScrollDelta != Vector2.zero)
                {
                    UpdateData();
                }

                // Recorded here so OnKeyableKeyDown, which runs from input events, can refuse keys
                // during a mouse press.
                _anyMouseButtonDown = InputX.AnyMouseButton();

                // Any mouse motion or scroll leaves show-all mode and hides the rectangles.
                if (_showAll)
                {
                    if (InputX.MouseMoving() || Input.mouseScrollDelta != Vector2.zero)
                    {
                        _showAll = SetShowAll(false);
                        HideFocusRectangle(_currentlyFocusedControllable);
                    }
                }
                else
                {
                    // Only mouse motion with no key held pulls the virtual position to the
                    // pointer. Motion while a key is held leaves the keyboard-driven position
                    // alone.
                    if (!Input.anyKey && InputX.MouseMoving())
                    {
                        _virtualMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    }

                    // A visible single rectangle is hidden when its controllable has become
                    // invalid, or when the user moves the mouse or scrolls.
                    if (focusRectangleVisible)
                    {
                        if (!_currentlyFocusedControllable.IsValidItem())
                        {
                            HideFocusRectangle(_currentlyFocusedControllable);
                        }
                        else
                        {
                            if (InputX.MouseMoving() || Input.mouseScrollDelta != Vector2.zero)
                            {
                                HideFocusRectangle(_currentlyFocusedControllable);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for every key press. It snapshots the focused controllable and its selected
        /// flag, then offers the key to each stage until one claims it, and finally compares the
        /// result with the snapshot to raise focus and selection events. A real key that no stage
        /// claims hides the rectangle.
        /// </summary>
        private void OnKeyableKeyDown(Keyable target)
        {
            if (_keyboardNavigationEnabled && !_anyMouseButtonDown)
            {
                // These snapshots are used after the handler chain to tell a focus move from a
                // change of selected state.
                IControllable originalControllable = _currentlyFocusedControllable;
                bool originalSelectedState = _currentlyFocusedControllable != null ? _currentlyFocusedControllable.selected : false;

                // Any key press makes virtualMousePosition return the stored value instead of the
                // real pointer.
                _useRealMousePosition = false;

                // When clicking in the "white space" of the Calculation/Calculation Sequence and then hitting enter in one of the fields to run a calculation in the Vlab,
                // we lose focus if we call UpdateData() here (S59025).  By skipping it, we fix the problem (unless there's never any focus before the calculation is run, but 
                // the rectangle still doesn't appear after hitting enter (S59579)).
                if (!_currentlyFocusedControllable.IsValidItem())
                {
                    // If the user was focused in the Calculation or Calculation Sequence input fields when they hit Enter, skip this expensive operation
                    // in order to avoid some bugs when the calculation is progressing (i.e. avoid losing focus or an incorrect indicator redraw S59512/S59579)
                    UpdateData();
                    // With no valid focus, the list is rebuilt and focus is taken from whatever
                    // the EventSystem currently has selected, so navigation starts from that
                    // object.
                    _currentlyFocusedControllable = _controllableSetDataProvider.GetControllableFromCurrentlySelectedGameObject();
                }

                // Order matters. A magnifying glass swallows every key. Show-all comes next, then
                // the page events, then general navigation. Each stage returns true once it has
                // claimed the key.
                if (!DoMagnifyingGlass(target))
                {
                    if (!DoShowAll(target, ref _currentlyFocusedControllable, ref _showAll))
                    {
                        if (!DoNavigateForward(target, ref _currentlyFocusedControllable))
                        {
                            if (!DoKeyboardNavigation(target, ref _currentlyFocusedControllable))
                            {
                                // KeyCode.None marks events that carry no key code; these leave
                                // the rectangle as it is.
                                if (target.currentEvent.keyCode != KeyCode.None)
                                {
                                    if (focusRectangleVisible)
                                    {
                                        HideFocusRectangle(_currentlyFocusedControllable);
                                    }
                                }
                            }
                        }
                    }
                }

                // Equal references mean focus did not move, so only the selected flag is compared
                // with its snapshot.
                bool focusExistsStillExists = _currentlyFocusedControllable == originalControllable;
                if (focusExistsStillExists)
                {
                    // Example: Enter on an unselected scrollbar sets selected to true on the same
                    // reference, so only OnSelectedChange fires.
                    bool selectedStateHasChanged = _currentlyFocusedControllable.IsValidItem() && _currentlyFocusedControllable.selected != originalSelectedState;
                    if (selectedStateHasChanged)
                    {
                        DispatchOnSelectedChange(_currentlyFocusedControllable);
                    }
                }
                else
                {
                    // Focus moved, so OnFocusChange always fires. OnSelectedChange also fires when
                    // the new controllable is already selected.
                    DispatchOnFocusChange();

                    if (_currentlyFocusedControllable.IsValidItem())
                    {
                        if (_currentlyFocusedControllable.selected)
                        {
                            DispatchOnSelectedChange(_currentlyFocusedControllable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completes a pending show-all toggle. The mode flips only when the released key is Shift
        /// itself, InputX no longer reports Shift pressed, and DoShowAll recorded the press with no
        /// other key in between.
        /// </summary>
        private void OnKeyableKeyUp(Keyable target)
        {
            if (_keyboardNavigationEnabled)
            {
                _useRealMousePosition = false;

                // While Shift is still reported as pressed, the pending toggle is neither
                // completed nor cancelled.
                if (InputX.ShiftPressed())
                {
                    return;
                }

                if (target.currentEvent.keyCode == KeyCode.None)
                {
                    return;
                }

                // No pending press means another key or a click has already cancelled the toggle.
                if (_keyableWhenShowAllPressed == null)
                {
                    return;
                }

                // The pending press is cleared before the Shift test, so releasing any other key
                // also cancels the toggle.
                SetKeyableWhenShowAllPressed(null);

                if (target.currentEvent.keyCode.IsShiftKey())
                {
                    _showAll = SetShowAll(!_showAll);
                }
            }
        }

        /// <summary>
        /// A mouse press cancels a pending Shift toggle. In show-all mode the click only leaves
        /// that mode; otherwise it moves focus to the clicked item.
        /// </summary>
        private void OnGlobalClickableDown(GlobalClickable target)
        {
            if (_keyboardNavigationEnabled)
            {
                SetKeyableWhenShowAllPressed(null);

                if (_showAll)
                {
                    _showAll = SetShowAll(false);
                }
                else
                {
                    DoGlobalClickableDown(ref _currentlyFocusedControllable);
                }
            }
        }

        /// <summary>
        /// Forwards EventSystem selection changes, so input boxes selected by other code also
        /// become the keyboard focus.
        /// </summary>
        private void OnCurrentSelectedGameObjectChanged(GameObject previousSelectedGameObject, GameObject currentSelectedGameObject)
        {
            if (_keyboardNavigationEnabled)
            {
                FixInputBoxFocus(previousSelectedGameObject, currentSelectedGameObject, ref _currentlyFocusedControllable);
            }
        }

        /// <summary>
        // Handles mouse clicks by doing a hit test on each controllable item that is sorted ldrt.
        // if the new hit is the same hit that is already focused do nothing
        // if the new hit is a valid control then unfocus the old one and focus the new one
        // if the new hit is not a valid control then unfocus the old one and clear the focus
        // set the control focus indicator normally after steps complete
        /// </summary>
        /// <param name="controllable">the controllable currently focused when a mouse click happens</param>
        private void DoGlobalClickableDown(ref IControllable controllable)
        {
            // Rebuilds the list, then returns the first entry whose RectTransform contains the
            // point. The list order therefore decides between overlapping items. Returns null when
            // nothing is hit.
            IControllable FindHit(Vector2 mousePosition)
            {
                UpdateData();

                foreach (IControllable item in _controllableSetDataProvider.controllables)
                {
                    if ((item.gameObject.transform as RectTransform).Contains(mousePosition))
                    {
                        // return the first control that has the mouse over it
                        return item;
                    }
                }

                return null;
            }

            // A click hands virtualMousePosition back to the real pointer.
            _useRealMousePosition = true;

            // Only the x and y of the screen-space mouse position are passed to the hit test.
            IControllable newHit = FindHit(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
            if (newHit != null)
            {
                // A click on the scrollbar that belongs to the focused combo box keeps the combo
                // box focused and only hides the rectangle.
                if (controllable.HasValidComponent<ComboBox>() && newHit.HasValidComponent<Scrollbar>() && newHit.gameObject.GetComponent<Scrollbar>() == controllable.gameObject.GetComponentInChildren<Scrollbar>())
                {
                    //Caution: ping-pong [minimal slider drop down, until minimum or maximum slider]
                    HideFocusRectangle(controllable);
                    return;
                }

                // A focused draggable is unselected without the extra steps, so no simulated
                // cancel runs and the drag continues while focus moves to the new hit.
                if (controllable.HasValidComponent<Draggable>())
                {
                    DoUnselect(controllable, false, false); // still dragging
                    HideFocusRectangle(controllable);
                    controllable = newHit;
                    SetFocus(controllable);
                    return;
                }

                // Normal path: fully unselect the old item, hide its rectangle, then focus the
                // hit. SetFocus leaves the EventSystem selection alone when the hit is an expanded
                // combo box.
                DoUnselect(controllable, true, false);
                HideFocusRectangle(controllable);
                controllable = newHit;
                SetFocus(controllable);

                //Also match State
                if (controllable.HasValidComponent<ComboBox>())
                {
                    // The selected flag follows the clicked control. A click on an expanded combo
                    // box picks an option, so it is unselected. A click on a closed one opens it,
                    // so it becomes selected.
                    ComboBox comboBox = controllable.gameObject.GetComponent<ComboBox>();
                    if (comboBox.isExpanded)
                    {
                        //Caution: by user selecting a different option
                        controllable.selected = false;
                    }
                    else
                    {
                        //Caution: by user clicking to open it up
                        controllable.selected = true;
                        // itemIndex starts at the option already chosen, so Up and Down in
                        // HandledByComboBox move from there.
                        controllable.itemIndex = comboBox.selectedIndex;
                    }
                }
                else if (controllable.HasValidComponent<Scrollbar>())
                {
                    // Clicked scrollbars and sliders become selected, so the arrow keys adjust
                    // them at once through their handlers.
                    controllable.selected = true;
                }
                else if (controllable.HasValidComponent<SliderControl>())
                {
                    controllable.selected = true;
                }
            }
            else
            {
                // A click on empty space unselects the focused item but keeps the reference, so
                // the next key press navigates from it.
                DoUnselect(controllable, true, false);
            }
        }

        /// <summary>
        /// While any MagnifyingGlass exists under the root, it consumes every key. Arrows move the
        /// virtual position by 40 units per press, Escape destroys the glass's GameObject, and Tab
        /// and Enter do nothing. Example: two Right presses from x = 100 give x = 180.
        /// </summary>
        private bool DoMagnifyingGlass(Keyable target)
        {
            bool handled = false;

            MagnifyingGlass magnifyingGlassComponent = _topLevelGameObject.GetComponentInChildren<MagnifyingGlass>();
            if (magnifyingGlassComponent != null)
            {
                KeyCode keyCode = target.currentEvent.keyCode;
                if (keyCode.IsNavigationKey())
                {
                    if (keyCode == KeyCode.RightArrow)
                    {
                        _virtualMousePosition.x += 40;
                    }
                    else if (keyCode == KeyCode.LeftArrow)
                    {
                        _virtualMousePosition.x -= 40;
                    }
                    else if (keyCode == KeyCode.UpArrow)
                    {
                        _virtualMousePosition.y += 40;
                    }
                    else if (keyCode == KeyCode.DownArrow)
                    {
                        _virtualMousePosition.y -= 40;
                    }
                    else if (keyCode == KeyCode.Tab)
                    {
                    }
                }
                else if (keyCode == KeyCode.Escape)
                {
                    // Destroying the object ends this mode, so the next key goes through the
                    // normal chain.
                    Destroy(magnifyingGlassComponent.gameObject);
                }
                else if (keyCode.IsEnterKey())
                {
                }

                // Propagation stops for every key here, including keys that have no action.
                target.StopPropagation();
                handled = true;
            }

            return handled;
        }

        /// <summary>
        /// Returns true when show-all logic consumes the key. A bare Shift press only records
        /// itself for OnKeyableKeyUp. A Shift chord cancels both the pending toggle and the mode;
        /// Shift+Tab then goes on to navigation. While show-all is on, the HandleShowAllEquals
        /// tests run in order.
        /// </summary>
        private bool DoShowAll(Keyable target, ref IControllable controllable, ref bool showAll)
        {
            if (target.currentEvent.keyCode.IsShiftKey())
            {
                // Only the first Shift press is recorded. Auto-repeat or the second Shift key does
                // not replace it.
                if (_keyableWhenShowAllPressed == null)
                {
                    // Delay calling SetShowAll() until the show all key is released
                    SetKeyableWhenShowAllPressed(target);
                }

                return true;
            }

            // Another key while Shift is held makes a chord, not a toggle.
            if (InputX.ShiftPressed())
            {
                if (target.currentEvent.keyCode == KeyCode.Tab)
                {
                    SetKeyableWhenShowAllPressed(null);
                    // Returning false lets Shift+Tab continue to DoNavigateForward and
                    // DoKeyboardNavigation after show-all is switched off.
                    showAll = SetShowAll(false);
                    return false;
                }
                else if (target.currentEvent.keyCode == KeyCode.None)
                {
                    // Events without a key code during Shift are consumed without changing
                    // anything.
                    return true;
                }
             
                // Any other Shift chord leaves show-all and hides the rectangle, and still
                // consumes the key.
                SetKeyableWhenShowAllPressed(null);
                showAll = SetShowAll(false);
                HideFocusRectangle(controllable);
                return true;
            }

            if (HandleShowAllEquals0Test(target, ref controllable, ref showAll))
            {
                return true;
            }

            if (HandleShowAllEquals1Test(target, ref controllable, ref showAll))
            {
                return true;
            }

            if (HandleShowAllEquals2Test(target, ref controllable, ref showAll))
            {
                return true;
            }

            // A true result here means a navigation key switched show-all off. Returning false
            // lets the same key go on to page and keyboard navigation.
            if (HandleShowAllEquals3Test(target, ref controllable, ref showAll))
            {
                return false;
            }

            if (HandleShowAllEquals4Test(target, ref controllable, ref showAll))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// In show-all mode, letters and digits jump to a controllable through GetClosest, which
        /// receives the key event. Hover moves along, collapsible sliders are redirected, and the
        /// single rectangle is drawn there. Show-all itself stays on.
        /// </summary>
        private bool HandleShowAllEquals0Test(Keyable target, ref IControllable controllable, ref bool showAll)
        {
            if (showAll)
            {
                KeyCode keyCode = target.currentEvent.keyCode;
                if (keyCode.IsNumberKey() || keyCode.IsLetterKey())
                {
                    UpdateData();
                    DoSimulatedOnPointerExit(controllable);
                    controllable = _controllableSet.GetClosest(controllable, target);
                    DoSimulatedOnPointerEnter(controllable);
                    FixCollapseableSliderFocus(ref controllable);
                    DrawFocusRectangle(controllable);
                    target.StopPropagation();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Escape leaves show-all and hides the rectangles, consuming the key.
        /// </summary>
        private bool HandleShowAllEquals1Test(Keyable target, ref IControllable controllable, ref bool showAll)
        {
            if (showAll)
            {
                if (target.currentEvent.keyCode == KeyCode.Escape)
                {
                    SetKeyableWhenShowAllPressed(null);
                    showAll = SetShowAll(false);
                    HideFocusRectangle(controllable);
                    target.StopPropagation();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enter also leaves show-all and is consumed without activating anything.
        /// </summary>
        private bool HandleShowAllEquals2Test(Keyable target, ref IControllable controllable, ref bool showAll)
        {
            if (showAll)
            {
                if (target.currentEvent.keyCode.IsEnterKey())
                {
                    SetKeyableWhenShowAllPressed(null);
                    showAll = SetShowAll(false);
                    HideFocusRectangle(controllable);
                    target.StopPropagation();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Navigation keys only switch show-all off here. DoShowAll then returns false so the same
        /// key moves focus.
        /// </summary>
        private bool HandleShowAllEquals3Test(Keyable target, ref IControllable controllable, ref bool showAll)
        {
            if (showAll)
            {
                if (target.currentEvent.keyCode.IsNavigationKey())
                {
                    SetKeyableWhenShowAllPressed(null);
                    showAll = SetShowAll(false);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Events without a key code end show-all and are consumed.
        /// </summary>
        private bool HandleShowAllEquals4Test(Keyable target, ref IControllable controllable, ref bool showAll)
        {
            if (showAll)
            {
                if (target.currentEvent.keyCode == KeyCode.None)
                {
                    showAll = SetShowAll(false);
                    target.StopPropagation();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// PageDown and PageUp raise the forward and back events unless the focus is an input box,
        /// which keeps those keys. The key is consumed only when a subscriber received it.
        /// </summary>
        private bool DoNavigateForward(Keyable target, ref IControllable controllable)
        {
            bool handled = false;
            bool valid = !controllable.HasValidComponent<InputBox>();
            if (valid)
            {
                KeyCode keyCode = target.currentEvent.keyCode;
                if (keyCode == KeyCode.PageDown)
                {
                    if (_onNavigateForward != null)
                    {
                        _onNavigateForward(this);
                        handled = true;
                    }
                }
                else if (keyCode == KeyCode.PageUp)
                {
                    if (_onNavigateBack != null)
                    {
                        _onNavigateBack(this);
                        handled = true;
                    }
                }
            }

            if (handled)
            {
                target.StopPropagation();
            }

            return handled;
        }

        /// <summary>
        /// Core navigation, gated by ValidKeyCode.Test. It drops focus that lies outside the
        /// focused window, offers the key to type-specific handlers, and otherwise runs general
        /// navigation, Escape, or Enter activation. A true result scrolls the focus into view,
        /// makes it the EventSystem selection and stops propagation.
        /// </summary>
        private bool DoKeyboardNavigation(Keyable target, ref IControllable controllable)
        {
            // Decides whether Enter belongs to the focused window rather than to a control.
            // Returns true only for an unshifted Enter outside show-all with a window focused,
            // when there is no valid focus, or the focus is neither Clickable nor SliderControl
            // and lies outside that window.
            bool HandledByWindow(Keyable keyable, Zalnonex.Platform.UserInterface.Windows.Window focusedWindow, IControllable currentlyFocusedControllable)
            {
                bool handled = false;

                if (!keyable.shiftPressed)
                {
                    if (!_showAll)
                    {
                        if (keyable.currentEvent.keyCode.IsEnterKey())
                        {
                            if (focusedWindow != null)
                            {
                                if (!currentlyFocusedControllable.IsValidItem())
                                {
                                    handled = true;
                                }
                                else
                                {
                                    if ((!currentlyFocusedControllable.HasValidComponent<Clickable>()) && (!currentlyFocusedControllable.HasValidComponent<SliderControl>()))
                                    {
                                        if (!focusedWindow.Contains(currentlyFocusedControllable.gameObject))
                                        {
                                            handled = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return handled;
            }

            bool ok = false;

            KeyCode keyCode = target.currentEvent.keyCode;

            bool validKeyCode = ValidKeyCode.Test(keyCode);
            if (validKeyCode)
            {
                Zalnonex.Platform.UserInterface.Windows.Window focusedWindow = Zalnonex.Platform.UserInterface.Windows.Window.GetFocusedWindow();
                // Focus inside a window other than the focused one is discarded, so navigation
                // starts fresh inside the focused window.
                if (controllable != null && focusedWindow != null)
                {
                    if (!focusedWindow.Contains(controllable.gameObject))
                        controllable = null;
                }

                // Order matters. An active combo box, drag or input box gets the key before
                // scrollbars, sliders and general navigation.
                if (HandledByComboBox(keyCode, ref controllable))
                {
                    ok = true;
                }
                else if (HandledByDragger(keyCode, ref controllable))
                {
                    ok = true;
                }
                else if (HandledByInputField(keyCode, ref controllable))
                {
                    // An input box that claims the key keeps ok false, so the key is not stopped
                    // and SetFocus is skipped; the field processes the key itself.
                    ok = false;
                }
                else if (HandledByScrollbar(keyCode, controllable))
                {
                    ok = true;
                }
                else if (HandledBySliderControl(keyCode, controllable))
                {
                    ok = true;
                }
                else
                {
                    bool hideFocusRectangle = false;

                    // The old item loses its simulated hover before focus can move.
                    DoSimulatedOnPointerExit(controllable);

                    if (keyCode.IsNavigationKey())
                    {
                        ShowPrintAndZoomButtons();
                    }

                    // The list is rebuilt before GetClosest so it works on current positions.
                    UpdateData();

                    //Navigation Phase
                    if (keyCode.IsNavigationKey())
                    {
                        ok = true;
                        HideInteractionInstructions();

                        // When the rectangle is hidden and focus is valid, the first arrow or Tab
                        // press only reveals the rectangle on the current item, redirected for
                        // collapsible sliders. Home and End still jump. In every other case
                        // GetClosest moves focus.
                        if (!focusRectangleVisible && controllable.IsValidItem())
                        {
                            if (keyCode == KeyCode.Home || keyCode == KeyCode.End)
                            {
                                controllable = _controllableSet.GetClosest(controllable, target);
                            }
                            else
                            {
                                if (FixCollapseableSliderFocus(ref controllable)) //Case 45349 Collapsible Slider Workaround (First Focus)
                                {
                                    hideFocusRectangle = false;
                                }
                            }
                        }
                        else
                        {
                            controllable = _controllableSet.GetClosest(controllable, target);
                        }

                        DoSimulatedOnPointerEnter(controllable);
                    }
                    else if (keyCode == KeyCode.Escape)
                    {
                        // Escape hides the rectangle and clears focus. It returns early, so no
                        // SetFocus runs and null becomes the focus. The key is consumed only if
                        // the rectangle was visible.
                        ok = DoHideFocusRectangle(ref controllable);
                        HideInteractionInstructions();
                        if (ok)
                        {
                            target.StopPropagation();
                        }
                        return ok;
                    }
                    //Enter Phase
                    else if (keyCode.IsEnterKey())
                    {
                        // Every Enter first retracts all interaction icons.
                        RetractInteractionIcon();

                        // An Enter owned by the window passes through without being consumed.
                        if (HandledByWindow(target, focusedWindow, controllable))
                        {
                            ok = false;
                        }
                        else if (controllable.IsValidItem())
                        {
                            // Activation tries, in order, a text link, an interaction icon,
                            // Clickable components, and then selecting a combo box, scrollbar or
                            // slider. The first one that applies wins.
                            if (DoSimulatedLinkClick(controllable))
                            {
                                ok = true;
                                hideFocusRectangle = false;
                            }
                            else if (DoSimulatedInteractionIconClick(controllable))
                            {
                                ok = true;
                                hideFocusRectangle = false;
                            }
                            else if (DoSimulatedOnPointerClick(controllable))
                            {
                                ok = true;

                                hideFocusRectangle = false;

                                // focusedWindow == null is a workaround for clicking the EncouragementWindow not focusing the Start button
                                if (focusedWindow == null)
                                {
                                    // With no window focused, the rectangle is hidden now. The
                                    // coroutine hides it again next frame if the click has brought
                                    // a window into focus. The collapsible slider redirection
                                    // below overrides this and draws instead.
                                    StartCoroutine(DoUnselectCoroutine(controllable));
                                    hideFocusRectangle = true;
                                }
                                else
                                {
                                    hideFocusRectangle = false;
                                }

                                if (FixCollapseableSliderFocus(ref controllable)) //Case 45349 Collapsible Slider Workaround (Second Focus)
                                {
                                    hideFocusRectangle = false;
                                }
                            }
                            else if (controllable.HasValidComponent<ComboBox>())
                            {

                                // Enter opens a combo box, marks it selected and starts itemIndex
                                // at its current option, so later arrows move through its list.
                                ok = true;
                                controllable.selected = true;
                                controllable.gameObject.GetComponent<ComboBox>().Show();
                                controllable.itemIndex = controllable.gameObject.GetComponent<ComboBox>().selectedIndex;
                            }
                            else if (controllable.HasValidComponent<Scrollbar>())
                            {
                                ok = true;
                                controllable.selected = true;
                            }
                            else if (controllable.HasValidComponent<SliderControl>())
                            {
                                ok = true;
                                controllable.selected = true;
                            }

                            // Draggables also start a simulated drag on Enter, on top of any
                            // earlier action. They become selected, so HandledByDragger takes the
                            // next keys.
                            if (DoSimulatedOnBeginDrag(controllable))
                            {
                                ok = true;
                                controllable.selected = true;
                                hideFocusRectangle = false;
                            }
                        }
                        else if (DoSimulatedOnPointerClickGlobal(_controllableSetDataProvider.globalClickableComponents))
                        {
                            // Without a valid focus, Enter clicks the first global clickable that
                            // belongs to a splash screen or an interaction icon.
                            ok = true;
                            hideFocusRectangle = false;
                        }
                        else
                        {
                            ok = false;
                        }
                    }

                    // Update focus rectangles
                    if (hideFocusRectangle)
                    {
                        // Every general path ends by hiding or redrawing the rectangle for the
                        // resulting focus. DrawFocusRectangle hides it when that focus is invalid.
                        HideFocusRectangle(controllable);
                    }
                    else
                    {
                        DrawFocusRectangle(controllable);
                    }
                }

                if (ok)
                {
                    // ScrollTo returning true means the view moved, so the stored tabIndex is
                    // refreshed from a new data snapshot.
                    if (controllable.ScrollTo())
                    {
                        FixTabIndexAfterScrollTo(controllable);
                    }

                    // The EventSystem selection and the virtual pointer follow the new focus only
                    // when the key was consumed.
                    SetFocus(controllable);
                }
            }

            if (ok)
            {
                target.StopPropagation();
            }

            return ok;
        }

        /// <summary>
        /// Unselects the focus only when the rectangle was visible, and reports whether it did. The
        /// reference is cleared in both cases.
        /// </summary>
        private bool DoHideFocusRectangle(ref IControllable controllable)
        {
            bool handled;

            if (focusRectangleVisible)
            {
                DoUnselect(controllable);
                handled = true;
            }
            else
            {
                handled = false;
            }

            controllable = null;

            return handled;
        }

        /// <summary>
        /// Applies the mode and returns it, which is why callers write _showAll = SetShowAll(x).
        /// Turning the mode on unselects the focus and closes its combo dropdown, rebuilds the
        /// list, and draws numbered rectangles for all items. Turning it off redraws the single
        /// rectangle, moved for collapsible sliders.
        /// </summary>
        private bool SetShowAll(bool value)
        {
            bool changed = _showAll != value;
            _showAll = value;
            if (_showAll)
            {
                ShowPrintAndZoomButtons();

                DoUnselect(_currentlyFocusedControllable, true, true);
                UpdateData();
                DrawAllFocusRectangles(_currentlyFocusedControllable, _controllableSetDataProvider.controllables);
            }
            else
            {
                FixCollapseableSliderFocus(ref _currentlyFocusedControllable); //Case 45349 Collapsible Slider Workaround (Show All, Shift Last Focus)
                DrawFocusRectangle(_currentlyFocusedControllable);
            }

            // Any pending Shift toggle is dropped, whichever way the mode went.
            SetKeyableWhenShowAllPressed(null);

            // Calling with the current value still redraws, but raises no event.
            if (changed)
            {
                DispatchOnShowAllChange();
            }

            return _showAll;
        }

        /// <summary>
        /// Stops propagation of the previously stored press before storing the new value. Passing
        /// null just clears it.
        /// </summary>
        private void SetKeyableWhenShowAllPressed(Keyable value)
        {
            if (_keyableWhenShowAllPressed != null)
            {
                _keyableWhenShowAllPressed.StopPropagation();
            }

            _keyableWhenShowAllPressed = value;
        }

        /// <summary>
        /// Sets the focus on the provided controllable and
        /// manually fix the LYV ComboBox focus issue
        /// </summary>
        /// <param name="controllable">the object to focus</param>
        private void SetFocus(IControllable controllable)
        {
            // A valid item sets the virtual position to its rect center and becomes the
            // EventSystem selection, except for an expanded combo box. An invalid item resets the
            // virtual position to the raw screen mouse position.
            if (controllable.IsValidItem())
            {
                _virtualMousePosition = controllable.rect.center;

                if (!controllable.HasValidComponent<ComboBox>() || !controllable.gameObject.GetComponent<ComboBox>().isExpanded)
                {
                    EventSystem.current.SetSelectedGameObject(controllable.gameObject);
                }
            }
            else
            {
                _virtualMousePosition = Input.mousePosition;
            }
        }

        /// <summary>
        /// Intended to handle cases when other components update the InputBox focus
        /// when OnPointerClick is called on the interact() event
        /// </summary>
        /// <param name="previousSelectedGameObject">Previous selected game object</param>
        /// <param name="currentSelectedGameObject">Current selected game object</param>
        /// <param name="controllable">the object to focus</param>
        private void FixInputBoxFocus(GameObject previousSelectedGameObject, GameObject currentSelectedGameObject, ref IControllable controllable)
        {
            //Caution: might not work in situations where calculation page page item tooltips overlap, e.g. rm4's UserNote Button and Background Tooltip overlap
            if (currentSelectedGameObject != null && currentSelectedGameObject.GetComponent<InputBox>() != null) //Case 47714 too many inputs workaround
            {
                // Nothing happens when the selection is already the focused item. Otherwise the
                // list is rebuilt and FindMatch maps the GameObject to its controllable. With no
                // match, focus is unchanged.
                if (!controllable.IsValidItem() || controllable.gameObject != currentSelectedGameObject)
                {
                    UpdateData();
                    IControllable match = _controllableSetDataProvider.FindMatch(currentSelectedGameObject);
                    if (match != null)
                    {
                        controllable = match;
                        SetFocus(controllable);
                    }
                }
            }
        }

        /// <summary>
        /// Moves focus between a CollapsibleSlider and the slider inside it. Returns true only when
        /// a target was found and the reference was replaced.
        /// </summary>
        private bool FixCollapseableSliderFocus(ref IControllable controllable)
        {
            //Case 45349 Collapsible Slider Workaround

            if (controllable.IsValidItem())
            {
                // On the collapsible itself, focus moves to the first other controllable whose
                // SliderControl found in children is the same component.
                if (controllable.gameObject.GetComponent<CollapsibleSlider>() != null)
                {
                    UpdateData();
                    foreach (IControllable testControllable in _controllableSetDataProvider.controllables)
                    {
                        if (controllable.gameObject != testControllable.gameObject)
                        {
                            if (controllable.gameObject.GetComponentInChildren<SliderControl>() == testControllable.gameObject.GetComponentInChildren<SliderControl>())
                            {
                                controllable = testControllable;
                                return true;
                            }
                        }
                    }
                }
                else if (controllable.gameObject.GetComponentInParent<CollapsibleSlider>() != null)
                {
                    // On an item inside a collapsible, focus moves to the controllable of the
                    // nearest CollapsibleSlider parent.
                    GameObject parent = controllable.gameObject.GetComponentInParent<CollapsibleSlider>().gameObject;
                    UpdateData();
                    foreach (IControllable testControllable in _controllableSetDataProvider.controllables)
                    {
                        if (parent == testControllable.gameObject)
                        {
                            controllable = testControllable;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Undos OnSelected and does cleanup
        /// </summary>
        /// <param name="controllable">the controllable that has undergone a change</param>
        private void DoUnselect(IControllable controllable, bool doExtraOperations = true, bool hideComboBoxDropdown = false)
        {
            // Only a selected, valid item is touched, so calling this on an unselected or invalid
            // item does nothing. With doExtraOperations false, only the flag is cleared. With
            // true, hover ends, the combo dropdown closes when requested, draggables get a
            // simulated cancel, and the rectangle is hidden.
            if (controllable.IsValidItem())
            {
                if (controllable.selected == true)
                {
                    controllable.selected = false;

                    if (doExtraOperations)
                    {
                        DoSimulatedOnPointerExit(controllable);

                        if (hideComboBoxDropdown && controllable.HasValidComponent<ComboBox>())
                        {
                            // ComboBox Specific Unselect Code
                            controllable.gameObject.GetComponent<ComboBox>().Hide();
                        }

                        if (controllable.HasValidComponent<Draggable>())
                        {
                            // Draggable Specific Unselect Code
                            DoSimulatedOnCancelDrag(controllable);
                        }

                        // Called without an argument, so HideFocusRectangle does not send a second
                        // pointer exit.
                        HideFocusRectangle();
                    }
                }
            }
        }

        /// <summary>
        /// Sends a simulated hover to every enabled Hoverable. An input box is also selected.
        /// Returns whether anything responded.
        /// </summary>
        private bool DoSimulatedOnPointerEnter(IControllable controllable)
        {
            bool handled = false;

            if (controllable.IsValidItem())
            {
                Hoverable[] components = controllable.gameObject.GetComponents<Hoverable>();
                foreach (Hoverable component in components)
                {
                    if (component.enabled)
                    {
                        handled = true;
                        component.DoSimulatedOnPointerEnter();
                    }
                }
            }

            if (controllable.HasValidComponent<InputBox>())
            {
                handled = true;
                controllable.gameObject.GetComponent<InputBox>().Select();
            }

            return handled;
        }

        /// <summary>
        /// Mirrors the enter simulation for enabled Hoverables only. Input boxes are not
        /// deselected.
        /// </summary>
        private bool DoSimulatedOnPointerExit(IControllable controllable)
        {
            bool handled = false;

            if (controllable.IsValidItem())
            {
                Hoverable[] components = controllable.gameObject.GetComponents<Hoverable>();
                foreach (Hoverable component in components)
                {
                    if (component.enabled)
                    {
                        handled = true;
                        component.DoSimulatedOnPointerExit();
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// Each enabled Clickable receives down, up and click in that order, which imitates a full
        /// press. Returns true if at least one was enabled.
        /// </summary>
        private bool DoSimulatedOnPointerClick(IControllable controllable)
        {
            bool handled = false;

            if (controllable.IsValidItem())
            {
                Clickable[] components = controllable.gameObject.GetComponents<Clickable>();
                foreach (Clickable component in components)
                {
                    if (component.enabled)
                    {
                        handled = true;
                        component.DoSimulatedOnPointerDown();
                        component.DoSimulatedOnPointerUp();
                        component.DoSimulatedOnPointerClick();
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// Only enabled text fields that contain links respond. The link that is clicked is chosen
        /// by the controllable's itemIndex.
        /// </summary>
        private bool DoSimulatedLinkClick(IControllable controllable)
        {
            bool handled = false;

            if (controllable.IsValidItem())
            {
                TextFieldBase[] components = controllable.gameObject.GetComponents<TextFieldBase>();
                foreach (TextFieldBase component in components)
                {
                    if (component.enabled)
                    {
                        if (component.linkCount > 0)
                        {
                            handled = true;
                            component.DoSimulatedLinkClick(controllable.itemIndex);
                        }
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// Searches the item and its parents for an InteractionIcon. When one is found, the item is
        /// hovered and the icon's instructions are toggled.
        /// </summary>
        private bool DoSimulatedInteractionIconClick(IControllable controllable)
        {
            bool handled = false;

            if (controllable.IsValidItem())
            {
                GameObject gameObject = controllable.gameObject;
                InteractionIcon item = gameObject.GetComponentInParent<InteractionIcon>();
                if (item != null)
                {
                    handled = true;
                    DoSimulatedOnPointerEnter(controllable);
                    item.ToggleInstructions();
                }
            }

            return handled;
        }

        // Sub section of DoKeyboardNavigation() Enter Phase
        // if (IControllable.IsValidItem()) returns false
        // Allows the navigation sequence to actually click on a splash screen, interaction icon and review there own corresponding points 
        // in the loop ordering scenario
        private bool DoSimulatedOnPointerClickGlobal(List<GlobalClickable> globalClickableComponents)
        {
            // Clicks the object's GlobalClickable only if the object lies under a SplashScreen,
            // SplashScreenSelfReview or InteractionIcon.
            bool Call(GameObject item)
            {
                bool handled_loc = false;

                GlobalClickable clickableComponent = item.GetComponent<GlobalClickable>();

                if (item.GetComponentInParent<SplashScreen>() != null)
                {
                    clickableComponent.DoSimulatedOnPointerClick();
                    handled_loc = true;
                    return handled_loc;
                }

                if (item.GetComponentInParent<SplashScreenSelfReview>() != null)
                {
                    clickableComponent.DoSimulatedOnPointerClick();
                    handled_loc = true;
                    return handled_loc;
                }

                if (item.GetComponentInParent<InteractionIcon>() != null)
                {
                    clickableComponent.DoSimulatedOnPointerClick();
                    handled_loc = true;
                    return handled_loc;
                }

                return handled_loc;
            }

            bool handled = false;

            // The first qualifying entry in the provider's order wins, and the loop stops there.
            foreach (GlobalClickable singleClickablecomponent in globalClickableComponents)
            {
                GameObject item = singleClickablecomponent.gameObject;
                if (Call(item))
                {
                    handled = true;
                    break;
                }
            }

            return handled;
        }

        /// <summary>
        /// Pattern shared by the four drag simulations: each enabled Draggable gets the call, and
        /// the matching Dispatch method runs once if any did.
        /// </summary>
        private bool DoSimulatedOnBeginDrag(IControllable controllable)
        {
            bool handled = false;
            if (controllable.IsValidItem())
            {
                foreach (Draggable component in controllable.gameObject.GetComponents<Draggable>())
                {
                    if (component.enabled)
                    {
                        handled = true;
                        component.DoSimulatedOnBeginDrag();
                    }
                }
            }

            if (handled)
            {
                DispatchOnBeginDrag(controllable);
            }

            return handled;
        }

        /// <summary>
        /// The position is the target world position computed by HandledByDragger. Subscribers to
        /// OnDrag are notified after the components move.
        /// </summary>
        private bool DoSimulatedOnDrag(IControllable controllable, Vector3 position)
        {
            bool handled = false;

            if (controllable.IsValidItem())
            {
                foreach (Draggable component in controllable.gameObject.GetComponents<Draggable>())
                {
                    if (component.enabled)
                    {
                        handled = true;
                        component.DoSimulatedOnDrag(position);
                    }
                }
            }

            if (handled)
            {
                DispatchOnDrag(controllable);
            }

            return handled;
        }

        private bool DoSimulatedOnEndDrag(IControllable controllable)
        {
            bool handled = false;

            if (controllable.IsValidItem())
            {
                foreach (Draggable component in controllable.gameObject.GetComponents<Draggable>())
                {
                    if (component.enabled)
                    {
                        handled = true;
                        component.DoSimulatedOnEndDrag();
                    }
                }
            }

            if (handled)
            {
                DispatchOnEndDrag(controllable);
            }

            return handled;
        }

        private bool DoSimulatedOnCancelDrag(IControllable controllable)
        {
            bool handled = false;

            if (controllable.IsValidItem())
            {
                foreach (Draggable component in controllable.gameObject.GetComponents<Draggable>())
                {
                    if (component.enabled)
                    {
                        handled = true;
                        component.DoSimulatedOnCancelDrag();
                    }
                }
            }

            if (handled)
            {
                DispatchOnCancelDrag(controllable);
            }

            return handled;
        }

        /// <summary>
        /// Asks every LoadedMedia from the last refresh to show its print and zoom buttons. Called
        /// for navigation keys and when show-all starts.
        /// </summary>
        private void ShowPrintAndZoomButtons()
        {
            foreach (LoadedMedia item in _controllableSetDataProvider.loadedMediaComponents)
            {
                item.ShowPrintAndZoomButtons();
            }
        }

        /// <summary>
        /// Retracts every interaction icon from the last refresh. Called at the start of each Enter
        /// in general navigation.
        /// </summary>
        private void RetractInteractionIcon()
        {
            foreach (InteractionIcon item in _controllableSetDataProvider.interactionIcons)
            {
                item.RetractIcon();
            }
        }

        /// <summary>
        /// Hides instructions on every interaction icon from the last refresh. Called for
        /// navigation keys and Escape.
        /// </summary>
        private void HideInteractionInstructions()
        {
            foreach (InteractionIcon item in _controllableSetDataProvider.interactionIcons)
            {
                item.HideInstructions();
            }
        }

        /// <summary>
        /// Second stage of the hide after an Enter click with no window focused.
        /// </summary>
        private IEnumerator DoUnselectCoroutine(IControllable controllable)
        {
            // Waits one frame, so a window opened by the click has time to take focus.
            yield return null; // Defer the hide focus back to next frame
            if (Zalnonex.Platform.UserInterface.Windows.Window.GetFocusedWindow() != null)
            {
                HideFocusRectangle(controllable);
            }
        }

        /// <summary>
        /// Acts only on a selected combo box. Navigation keys are claimed only while it is
        /// expanded: the first press shows the rectangle, then Up and Down move itemIndex within
        /// 0..options.Count-1. Escape closes without committing, and Enter commits itemIndex to
        /// selectedIndex.
        /// </summary>
        private bool HandledByComboBox(KeyCode keyCode, ref IControllable controllable)
        {
            bool handled = false;

            bool valid = controllable.HasValidComponent<ComboBox>() && controllable.selected;
            if (valid)
            {
                ComboBox comboBox = controllable.gameObject.GetComponent<ComboBox>();
                if (comboBox != null)
                {
                    if (keyCode.IsNavigationKey())
                    {
                        if (comboBox.isExpanded)
                        {
                            handled = true;

                            if (!focusRectangleVisible)
                            {
                                DrawFocusRectangle(controllable);
                            }
                            else
                            {
                                // Left, Right and Tab are consumed here without moving the
                                // highlight.
                                if (keyCode == KeyCode.RightArrow || keyCode == KeyCode.LeftArrow)
                                {
                                    //Handled With Clever/Hacky Case 46330 Workaround
                                }
                                else if (keyCode == KeyCode.UpArrow)
                                {
                                    // Example: at index 0, Up gives -1, which is clamped back to
                                    // 0, so the list never wraps.
                                    controllable.itemIndex--;
                                    if (controllable.itemIndex < 0) //Source: LYV loops when up on very first dropdown item, S17231 proved to funnel focus from page to button
                                    {
                                        controllable.itemIndex = 0;
                                    }

                                    // The highlighted option is scrolled into view and the
                                    // list-item event is raised.
                                    if (controllable.ScrollTo())
                                    {
                                        FixTabIndexAfterScrollTo(controllable);
                                    }

                                    DispatchOnComboBoxListItemChange(controllable);
                                }
                                else if (keyCode == KeyCode.DownArrow)
                                {
                                    // Example: with 4 options at index 3, Down gives 4, which is
                                    // above 3 and is clamped back to 3.
                                    controllable.itemIndex++;
                                    if (controllable.itemIndex > comboBox.options.Count - 1) //Source: LYV loops when down on very last dropdown item, S17231 proved to funnel focus from page to button
                                    {
                                        controllable.itemIndex = comboBox.options.Count - 1;
                                    }

                                    if (controllable.ScrollTo())
                                    {
                                        FixTabIndexAfterScrollTo(controllable);
                                    }

                                    DispatchOnComboBoxListItemChange(controllable);
                                }
                                else if (keyCode == KeyCode.Tab)
                                {
                                    //Handled by Clever/Hacky => Hide Case 46330 Workaround
                                }
                                else
                                {
                                }

                                DrawFocusRectangle(controllable);
                            }
                        }
                        else
                        {
                            // A selected but closed combo box leaves navigation keys to general
                            // navigation.
                            handled = false;
                        }
                    }
                    //Case: Cancel / Escape
                    else if (keyCode == KeyCode.Escape)
                    {
                        // Escape and Enter both end with the combo box unselected and the single
                        // rectangle redrawn on it.
                        comboBox.Hide();
                        DoUnselect(controllable);
                        DrawFocusRectangle(controllable);
                        handled = true;
                    }
                    //Case: Accept / Enter
                    else if (keyCode.IsEnterKey())
                    {
                        comboBox.selectedIndex = controllable.itemIndex;
                        comboBox.Hide();
                        DoUnselect(controllable);
                        DrawFocusRectangle(controllable);
                        handled = true;
                    }
                    else
                    {
                        handled = false;
                    }
                }
                else
                {
                    handled = false;
                }
            }

            return handled;
        }

        /// <summary>
        /// For a selected draggable, the first navigation key only shows the rectangle. Later
        /// arrows move the object 40 units per press through a simulated drag. Example: from
        /// position (200, 100), Up sends (200, 140), and Tab sends the position unchanged. Escape
        /// cancels the drag and Enter ends it; both unselect.
        /// </summary>
        private bool HandledByDragger(KeyCode keyCode, ref IControllable controllable)
        {
            bool handled = false;
            if (controllable.HasValidComponent<Draggable>())
            {
                if (controllable.selected)
                {
                    if (keyCode.IsNavigationKey())
                    {
                        if (!focusRectangleVisible)
                        {
                            handled = true;
                            DrawFocusRectangle(controllable);
                        }
                        else
                        {
                            Vector3 position = controllable.gameObject.transform.position;

                            if (keyCode == KeyCode.RightArrow)
                            {
                                position.x += 40;
                            }
                            else if (keyCode == KeyCode.LeftArrow)
                            {
                                position.x -= 40;
                            }
                            else if (keyCode == KeyCode.UpArrow)
                            {
                                position.y += 40;
                            }
                            else if (keyCode == KeyCode.DownArrow)
                            {
                                position.y -= 40;
                            }
                            else if (keyCode == KeyCode.Tab)
                            {
                            }

                            // The key is claimed only if an enabled Draggable took the drag.
                            // Otherwise the key falls through to general navigation.
                            if (DoSimulatedOnDrag(controllable, position))
                            {
                                handled = true;
                                DrawFocusRectangle(controllable);
                            }
                        }
                    }
                    else if (keyCode == KeyCode.Escape)
                    {
                        if (DoSimulatedOnCancelDrag(controllable))
                        {
                            handled = true;
                            DoUnselect(controllable);
                            DrawFocusRectangle(controllable);
                        }
                    }
                    else if (keyCode.IsEnterKey())
                    {
                        if (DoSimulatedOnEndDrag(controllable))
                        {
                            handled = true;
                            DoUnselect(controllable);
                            DrawFocusRectangle(controllable);
                        }
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// A true result means the input field keeps the key. Enter inside CalculationPage or
        /// CalculationSequencePage input boxes is always kept. For a focused input box with text,
        /// arrows leave the field only from its edge, and all other keys stay with it.
        /// </summary>
        private bool HandledByInputField(KeyCode keyCode, ref IControllable controllable)
        {
            bool handled = false;

            //Case 55716 Calc Commit Fix
            if (keyCode.IsEnterKey() && EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<InputBox>() != null)
            {
                if (EventSystem.current.currentSelectedGameObject.GetComponentInParent<CalculationPage>() != null)
                {
                    return true;
                }

                if (EventSystem.current.currentSelectedGameObject.GetComponentInParent<CalculationSequencePage>() != null)
                {
                    return true;
                }
            }

            // A field with no TMP_InputField child or with empty text claims nothing, so arrows
            // move focus at once.
            bool component = controllable.HasValidComponent<InputBox>();
            if (component)
            {
                InputBox inputBox = controllable.gameObject.GetComponent<InputBox>();
                TMP_InputField inputField = controllable.gameObject.GetComponentInChildren<TMP_InputField>();
                if (inputField != null && inputField.text.Length > 0)
                {
                    // Anchor and focus can come in either order, so min and max give the selection
                    // range. A plain caret has min == max.
                    int min = Mathf.Min(inputField.selectionAnchorPosition, inputField.selectionFocusPosition);
                    int max = Mathf.Max(inputField.selectionAnchorPosition, inputField.selectionFocusPosition);

                    // A negative position means there is no caret, and the field claims nothing.
                    if (min >= 0)
                    {
                        if (keyCode.IsNavigationKey())
                        {
                            bool onFirstLine = inputField.textComponent.textInfo.characterInfo[min].lineNumber == 0;
                            bool onLastLine = inputField.textComponent.textInfo.characterInfo[min].lineNumber == inputField.textComponent.textInfo.lineCount - 1;

                            bool positionIsStart = min == 0 && min == max;
                            // Example: text "abc" with the caret at 3 and nothing selected gives
                            // positionIsEnd. Right then shows the rectangle and returns false so
                            // navigation moves on. With the caret at 2, the field keeps the key.
                            bool positionIsEnd = max == inputField.text.Length && min == max;

                            if (keyCode == KeyCode.RightArrow)
                            {
                                if (positionIsEnd)
                                {
                                    ShowFocusRectangle();
                                }
                                else
                                {
                                    handled = true; // InputField will handle
                                }
                            }
                            else if (keyCode == KeyCode.LeftArrow)
                            {
                                if (positionIsStart)
                                {
                                    ShowFocusRectangle();
                                }
                                else
                                {
                                    handled = true; // InputField will handle
                                }
                            }
                            else if (keyCode == KeyCode.UpArrow)
                            {
                                if (onFirstLine)
                                {
                                    ShowFocusRectangle();
                                }
                                else
                                {
                                    handled = true; // InputField will handle
                                }
                            }
                            else if (keyCode == KeyCode.DownArrow)
                            {
                                if (onLastLine)
                                {
                                    ShowFocusRectangle();
                                }
                                else
                                {
                                    handled = true; // InputField will handle
                                }
                            }
                            else if (keyCode == KeyCode.Tab)
                            {
                                // Tab leaves the field unless allowTabKey is set on the InputBox.
                                if (inputBox.allowTabKey)
                                {
                                    handled = true; // InputField will handle
                                }
                            }
                        }
                        else if (keyCode == KeyCode.Escape)
                        {
                            // Escape and Enter stay with the field, so they neither move focus nor
                            // hide the rectangle.
                            handled = true;
                        }
                        else if (keyCode.IsEnterKey())
                        {
                            handled = true;
                        }
                        else
                        {
                            handled = true; // Some character not handled by navigation or escape will be handled by the InputField
                        }
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// For a selected scrollbar, arrows along its direction step the value by a tenth of the
        /// handle size, clamped to 0..1. Example: value 0.5 and size 0.2, Right on LeftToRight
        /// gives 0.52. Arrows across its axis are not claimed but still redraw the rectangle.
        /// Escape and Enter unselect it.
        /// </summary>
        private bool HandledByScrollbar(KeyCode keyCode, IControllable controllable)
        {
            bool handled = false;
            if (controllable.HasValidComponent<Scrollbar>())
            {
                if (controllable.selected)
                {
                    if (keyCode.IsNavigationKey())
                    {
                        // The first navigation key after selection only shows the rectangle.
                        if (!focusRectangleVisible)
                        {
                            handled = true;
                            DrawFocusRectangle(controllable);
                        }
                        else
                        {
                            Scrollbar scrollbar = controllable.gameObject.GetComponent<Scrollbar>();
                            Scrollbar.Direction direction = scrollbar.direction;
                            float value = scrollbar.value;
                            float size = scrollbar.size;

                            if (keyCode == KeyCode.RightArrow)
                            {
                                if (direction == Scrollbar.Direction.LeftToRight)
                                {
                                    // Each branch sets handled only when the direction matches the
                                    // key's axis, so the other arrows fall through to general
                                    // navigation.
                                    scrollbar.value = Mathf.Clamp01(value + size * 0.1f);
                                    handled = true;
                                    DispatchOnDrag(controllable);
                                }
                                else if (direction == Scrollbar.Direction.RightToLeft)
                                {
                                    scrollbar.value = Mathf.Clamp01(value - size * 0.1f);
                                    handled = true;
                                    DispatchOnDrag(controllable);
                                }
                            }
                            else if (keyCode == KeyCode.LeftArrow)
                            {
                                if (direction == Scrollbar.Direction.LeftToRight)
                                {
                                    scrollbar.value = Mathf.Clamp01(value - size * 0.1f);
                                    handled = true;
                                    DispatchOnDrag(controllable);
                                }
                                else if (direction == Scrollbar.Direction.RightToLeft)
                                {
                                    scrollbar.value = Mathf.Clamp01(value + size * 0.1f);
                                    handled = true;
                                    DispatchOnDrag(controllable);
                                }
                            }
                            else if (keyCode == KeyCode.UpArrow)
                            {
                                if (direction == Scrollbar.Direction.BottomToTop)
                                {
                                    scrollbar.value = Mathf.Clamp01(value + size * 0.1f);
                                    handled = true;
                                    DispatchOnDrag(controllable);
                                }
                                else if (direction == Scrollbar.Direction.TopToBottom)
                                {

                                    scrollbar.value = Mathf.Clamp01(value - size * 0.1f);
                                    handled = true;
                                    DispatchOnDrag(controllable);
                                }
                            }
                            else if (keyCode == KeyCode.DownArrow)
                            {
                                if (direction == Scrollbar.Direction.BottomToTop)
                                {
                                    scrollbar.value = Mathf.Clamp01(value - size * 0.1f);
                                    handled = true;
                                    DispatchOnDrag(controllable);
                                }
                                else if (direction == Scrollbar.Direction.TopToBottom)
                                {
                                    scrollbar.value = Mathf.Clamp01(value + size * 0.1f);
                                    handled = true;
                                    DispatchOnDrag(controllable);
                                }
                            }
                            else if (keyCode == KeyCode.Tab)
                            {
                            }

                            DrawFocusRectangle(controllable);
                        }
                    }
                    else if (keyCode == KeyCode.Escape)
                    {
                        // Escape and Enter end the adjustment the same way: unselect, redraw, and
                        // call the matching drag dispatcher.
                        handled = true;
                        DoUnselect(controllable);
                        DrawFocusRectangle(controllable);
                        DispatchOnCancelDrag(controllable);
                    }
                    else if (keyCode.IsEnterKey())
                    {
                        handled = true;
                        DoUnselect(controllable);
                        DrawFocusRectangle(controllable);
                        DispatchOnEndDrag(controllable);
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// A selected slider claims every key, so general navigation never sees one while it is
        /// selected. Escape and Enter unselect it.
        /// </summary>
        private bool HandledBySliderControl(KeyCode keyCode, IControllable controllable)
        {
            bool handled = false;
            if (controllable.HasValidComponent<SliderControl>())
            {
                if (controllable.selected)
                {
                    handled = true;

                    if (keyCode.IsNavigationKey())
                    {
                        if (!focusRectangleVisible)
                        {
                            DrawFocusRectangle(controllable);
                        }
                        else
                        {
                            SliderControl sliderControl = controllable.gameObject.GetComponent<SliderControl>();
                            float divisions;
                            // The step is 1 for whole-number sliders and a tenth of the range
                            // otherwise. Example: a range of 0..50 gives steps of 5.
                            if (sliderControl.wholeNumbers)
                            {
                                divisions = 1f;
                            }
                            else
                            {
                                divisions = (sliderControl.maxValue - sliderControl.minValue) / 10f;
                            }

                            if (keyCode == KeyCode.RightArrow)
                            {
                                sliderControl.value += divisions;
                                DispatchOnDrag(controllable);
                            }
                            else if (keyCode == KeyCode.LeftArrow)
                            {
                                sliderControl.value -= divisions;
                                DispatchOnDrag(controllable);
                            }
                            else if (keyCode == KeyCode.UpArrow)
                            {
                            }
                            else if (keyCode == KeyCode.DownArrow)
                            {
                            }
                            else if (keyCode == KeyCode.Tab)
                            {
                            }

                            // Up, Down and Tab change nothing but still redraw the rectangle.
                            DrawFocusRectangle(controllable);
                        }
                    }
                    else if (keyCode == KeyCode.Escape)
                    {
                        DoUnselect(controllable);
                        DrawFocusRectangle(controllable);
                        DispatchOnCancelDrag(controllable);
                    }
                    else if (keyCode.IsEnterKey())
                    {
                        DoUnselect(controllable);
                        DrawFocusRectangle(controllable);
                        DispatchOnEndDrag(controllable);
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// Does nothing when the indicators are already hidden. Otherwise it ends hover on the
        /// given item, if valid, and hides the indicators. The default null only hides.
        /// </summary>
        private void HideFocusRectangle(IControllable controllable = null)
        {
            if (focusRectangleVisible)
            {
                // Skip the extra work if it was already hidden (Issue 53203)
                if (_focusIndicatorsComponent.visible && controllable.IsValidItem())
                {
                    DoSimulatedOnPointerExit(controllable);
                }

                _focusIndicatorsComponent.visible = false;
            }
        }

        private void ShowFocusRectangle()
        {
            _focusIndicatorsComponent.visible = true;
        }

        /// <summary>
        /// Reads the indicator component's flag, which every draw and hide call in this class goes
        /// through.
        /// </summary>
        private bool focusRectangleVisible
        {
            get { return _focusIndicatorsComponent.visible; }
        }

        /// <summary>
        /// Show-all drawing: every controllable is passed, the focused one separately, and numbers
        /// are shown.
        /// </summary>
        private void DrawAllFocusRectangles(IControllable controllable, List<IControllable> controllables)
        {
            _focusIndicatorsComponent.SetControllables(controllable, controllables);
            _focusIndicatorsComponent.showNumbers = true;
            ShowFocusRectangle();
        }

        /// <summary>
        /// An invalid focus hides the rectangle instead. A valid one is scrolled into view first,
        /// then drawn alone without numbers.
        /// </summary>
        private void DrawFocusRectangle(IControllable controllable)
        {
            if (!controllable.IsValidItem())
            {
                HideFocusRectangle(controllable);
                return;
            }

            if (controllable.ScrollTo())
            {
                FixTabIndexAfterScrollTo(controllable);
            }

            _focusIndicatorsComponent.SetControllables(controllable);
            _focusIndicatorsComponent.showNumbers = false;
            ShowFocusRectangle();
        }

        /// <summary>
        /// Rebuilds the provider from the root object, scoped to the currently focused window. Each
        /// refresh raises OnControllableSetDataChange unless the caller passes false.
        /// </summary>
        private void UpdateData(bool dispatchOnControllableSetDataChanged = true)
        {
            _controllableSetDataProvider.UpdateData(_topLevelGameObject, Zalnonex.Platform.UserInterface.Windows.Window.GetFocusedWindow());
            if (dispatchOnControllableSetDataChanged)
            {
                DispatchOnControllableSetDataChanged(_controllableSetDataProvider.controllables, _controllableSetDataProvider.accessibilityHierarchy);
            }
        }

        /// <summary>
        /// After a scroll, reloads the data and copies tabIndex from the entry with the same
        /// GameObject onto the held controllable. With no match, it is left unchanged.
        /// </summary>
        private void FixTabIndexAfterScrollTo(IControllable controllable)
        {
            //sa27572 cannot move scrollRect in safari workaround
            UpdateData();
            foreach (IControllable item in _controllableSetDataProvider.controllables)
            {
                if (controllable.gameObject == item.gameObject)
                {
                    controllable.tabIndex = item.tabIndex;
                    return;
                }
            }
        }

        /// <summary>
        /// Reports the field rather than a parameter, so subscribers always get the latest focus.
        /// </summary>
        private void DispatchOnFocusChange()
        {
            if (_onFocusChange != null)
            {
                _onFocusChange(_currentlyFocusedControllable);
            }
        }

        /// <summary>
        /// Subscribers receive the controllable whose selected flag is in question, not necessarily
        /// the latest focus.
        /// </summary>
        private void DispatchOnSelectedChange(IControllable controllable)
        {
            if (_onSelectedChange != null)
            {
                _onSelectedChange(controllable);
            }
        }

        private void DispatchOnShowAllChange()
        {
            if (_onShowAllChange != null)
            {
                _onShowAllChange(_showAll);
            }
        }

        /// <summary>
        /// Receives the provider's live lists, not copies made here.
        /// </summary>
        private void DispatchOnControllableSetDataChanged(List<IControllable> controllables, AccessibilityHierarchy accessibilityHierarchy)
        {
            if (_onControllableSetDataChange != null)
            {
                _onControllableSetDataChange(controllables, accessibilityHierarchy);
            }
        }

        private void DispatchOnBeginDrag(IControllable controllable)
        {
        }

        /// <summary>
        /// The only drag-related dispatcher that reaches subscribers, through OnDrag.
        /// </summary>
        private void DispatchOnDrag(IControllable controllable)
        {
            if (_onDrag != null)
            {
                _onDrag(controllable);
            }
        }

        private void DispatchOnEndDrag(IControllable controllable)
        {
        }

        private void DispatchOnCancelDrag(IControllable controllable)
        {
        }

        /// <summary>
        /// Notifies subscribers after itemIndex has been clamped and scrolled into view.
        /// </summary>
        private void DispatchOnComboBoxListItemChange(IControllable controllable)
        {
            if (_onComboBoxListItemChange != null)
            {
                _onComboBoxListItemChange(controllable);
            }
        }


        /************************************************************/
        /************************************************************/
        /************************************************************/
        /************************************************************/
        /************************************************************/
        // KeyboardNavigation Event Handlers

        public void OnFocusChangeEventHandler(IControllable currentlyFocusedControllable)
        {
            // Lets outside code set the focus. The reference is replaced, the EventSystem
            // selection follows when the value is non-null, and the rectangle is drawn, or hidden
            // when the item is invalid. No focus events are raised from here.
            _currentlyFocusedControllable = currentlyFocusedControllable;

            if (currentlyFocusedControllable != null)
            {
                EventSystem.current.SetSelectedGameObject(currentlyFocusedControllable.gameObject);
            }

            DrawFocusRectangle(currentlyFocusedControllable);
        }

        public void OnRequestUpdateDataEventHandler()
        {
            // Lets outside code force a refresh, which also raises OnControllableSetDataChange.
            UpdateData();
        }

        public IControllable OnRequestGetControllableFromCurrentlySelectedGameObjectEventHandler()
        {
            // Re-derives focus from the EventSystem selection using the last refreshed data,
            // without calling UpdateData first.
            _currentlyFocusedControllable = _controllableSetDataProvider.GetControllableFromCurrentlySelectedGameObject();

            return _currentlyFocusedControllable;
        }
    }
}
