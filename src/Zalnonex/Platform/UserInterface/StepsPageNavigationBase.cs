/*
 * Builds and drives a step-by-step navigation control from an XML definition whose "branch"
 * children each hold one or more "content" parts. The position is kept as a branch number, where 0
 * is an initial step before any branch, plus a 1-based part within that branch. That pair is
 * flattened into a single step index, which drives visited tracking and which step buttons are
 * enabled. Start checks that the theme and xml are assigned and then calls the three abstract
 * hooks, so subclasses draw the control with helpers such as AddStepsButtons, MakeButton and
 * SetStepButtonStates. Each navigation call clamps the new position, reapplies the state, marks
 * the step visited and either raises OnNavigate or realigns the control. Display shows the control
 * once every tracked button has initialized, slides the button container into place and then
 * raises OnDisplayComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Buttons.Types;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.UserInterface
{
    public abstract class StepsPageNavigationBase : MonoBehaviour, IThemed, IXmlDriven, IInstructable, IPageable
    {
        /// <summary>
        /// Length of the pivot slide in DisplayerCoroutine; because it advances in frame-sized
        /// steps, the final frame is snapped to the end pivot.
        /// </summary>
        private const float SLIDE_OUT_ANIMATION_SECONDS = 0.5f;
        /// <summary>
        /// Whole theme document, passed on to every button and instruction this control creates;
        /// localThemeXml holds only this control's own section.
        /// </summary>
        private XmlNode          _fullThemeXml;
        private XmlNode          _localThemeXml;

        /// <summary>
        /// Navigation definition whose "branch" children, each with "content" children, define the
        /// steps; its setter accepts only one assignment.
        /// </summary>
        private XmlNode         _xml;
        private RectTransform   _rectTransformComponent;
        private LayoutElement   _layoutElementComponent;
        private CanvasGroup     _canvasGroupComponent;

        /// <summary>
        /// Assigned by subclasses. When present, Display slides it in and
        /// GetInteractionInstructions points at it; when absent, Display reports completion at
        /// once.
        /// </summary>
        private GameObject      _interactionButtonsContainer;
        /// <summary>
        /// 0 is the initial step; 1..branchCount index "branch" nodes the way XPath does, so 1 is
        /// the first branch node.
        /// </summary>
        private int             _currentBranchNumber;
        /// <summary>
        /// 1-based index of the "content" node within the current branch; it starts at 1 because
        /// branch 0 counts as one part.
        /// </summary>
        private int             _currentBranchPartNumber = 1;

        /// <summary>
        /// One flag per flattened step, indexed like currentStepNumber so that index 0 is the
        /// initial step; SetVisitedMemo allocates it and allStepsVisited reads it.
        /// </summary>
        private bool[]         _visitedMemo;
        private int            _buttonsToLoad; // Number of buttons that have yet to load

        // MakeNavigation()         Recreates the navigation control based on current xml.
        // SetNavigationState()     Sets navigation control state based on current xml and state.
        // SetNavigationToCurrent() Moves the navigation control to the current state.
        protected abstract void MakeNavigation();
        protected abstract void SetNavigationState();
        protected abstract void SetNavigationToCurrent();

        /// <summary>
        /// Private backing events; the public accessors below only forward subscriptions, and
        /// OnDestroy clears both.
        /// </summary>
        private event Action<StepsPageNavigationBase> _onDisplayComplete;
        private event Action<StepsPageNavigationBase> _onNavigate;

        public event Action<StepsPageNavigationBase> OnDisplayComplete
        {
            add { _onDisplayComplete += value; }
            remove { _onDisplayComplete -= value; }
        }

        public event Action<StepsPageNavigationBase> OnNavigate
        {
            add { _onNavigate += value; }
            remove { _onNavigate -= value; }
        }

        //---------------------------------------------------------------------

        public virtual XmlNode fullThemeXml
        {
            protected get { return _fullThemeXml; }
            set { _fullThemeXml = value; }
        }

        public XmlNode localThemeXml
        {
            protected get { return _localThemeXml; }
            set { _localThemeXml = value; }
        }

        public XmlNode xml
        {
            get { return _xml; }
            // The Contract check allows one assignment only, so the step structure and everything
            // sized from it, such as the visited memo, stays fixed.
            set { Contract.Requires(_xml == null, "_xml is null"); _xml = value; }
        }

        /// <summary>
        /// All three documents must be assigned between adding the component and its Start, because
        /// Start builds the navigation from them.
        /// </summary>
        protected virtual void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_xml != null, "_xml is not null");
        }

        protected virtual void Awake()
        {
            // The components are added here, so the GameObject must arrive without them; a zero
            // anchored position and size delta leave sizing to subclasses.
            _rectTransformComponent = gameObject.AddComponent<RectTransform>();
            _rectTransformComponent.anchoredPosition = new Vector2(0, 0);
            _rectTransformComponent.sizeDelta = new Vector2(0, 0);

            _layoutElementComponent = gameObject.AddComponent<LayoutElement>();
            // ignoreLayout keeps a parent layout group from positioning or sizing this control.
            _layoutElementComponent.ignoreLayout = true;

            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            // ignoreParentGroups detaches it from ancestor CanvasGroup settings; alpha 0 keeps it
            // hidden until DisplayerCoroutine raises it after the buttons load.
            _canvasGroupComponent.ignoreParentGroups = true;
            _canvasGroupComponent.alpha = 0;
        }

        protected virtual void Start()
        {
            // The order matters: the navigation must exist before its state is applied, and
            // SetVisitedMemo runs last to mark the starting step as visited.
            VerifyDependencies();
            MakeNavigation();
            SetNavigationState();
            SetVisitedMemo();
        }

        private void OnDestroy()
        {
            // Dropping the handlers keeps a destroyed control from calling its listeners or
            // holding references to them.
            _onDisplayComplete = null;
            _onNavigate = null;
        }

        /// <summary>
        /// Creates one button of type T under container for the initial step and then one per
        /// "content" node, in flattened step order, so each child index equals its step index as
        /// SetStepButtonStates expects. Each button gets its branch number as stepNumber and its
        /// 1-based place in the branch as substepNumber. Wheel wedges also get an equal slice of a
        /// full circle.
        /// </summary>
        protected void AddStepsButtons<T>(GameObject container, XmlNode buttonTheme, bool showFullHeader, Action<StepsPageNavigationBaseButton> onClickStepButton, float wheelNavigationSize = 0, string tooltipOverride = null)
            where T : StepsPageNavigationBaseButton
        {
            // Every step, the initial one included, takes one pie segment; for example, 3 contents
            // give 4 segments, so arc is pi/2 radians.
            int segments = totalNumberOfSteps;
            float arc = 2.0f*Mathf.PI/segments;
            int segment = 0;  // Pie segment number

            // Here stepNumber is the branch number, not the flattened step; the initial button
            // uses 0.
            int stepNumber = 0;  // Step step number
            int substepNumber = 1;  // Substep step number

            // Initial step (None)
            GameObject stepNumberObject = new GameObject("Step Number");
            stepNumberObject.transform.SetParent(container.transform, false);
            var stepNumberComponent = stepNumberObject.AddComponent<T>();
            stepNumberComponent.fullThemeXml = this.fullThemeXml;
            stepNumberComponent.localThemeXml = buttonTheme;
            // A step without a title falls back to its header text as its label.
            if (GetStepTitle(stepNumber) != "") {
                stepNumberComponent.stepTitle = GetStepTitle(stepNumber);
            } else {
                stepNumberComponent.stepTitle = GetStepHeader(stepNumber);
            }
            stepNumberComponent.stepHeader = GetStepHeader(stepNumber);
            stepNumberComponent.stepHeaderNumber = GetStepHeaderNumber(stepNumber, substepNumber);
            stepNumberComponent.stepNumber = stepNumber;
            stepNumberComponent.substepNumber = substepNumber;
            stepNumberComponent.tooltip = tooltipOverride;
            stepNumberComponent.media = null;
            // The typeof tests match the exact types only, so subclasses of these button types get
            // neither branch.
            if (typeof(T) == typeof(StepsPageNavigationStepNumberButton)) {
                ((StepsPageNavigationStepNumberButton)(object)stepNumberComponent).showFullHeader = showFullHeader;
                // With the full header shown and a title present, the bullet placeholder that
                // stands for a hidden number is blanked rather than displayed.
                if (showFullHeader && GetStepTitle(stepNumber) != "" && GetStepHeaderNumber(stepNumber, substepNumber) == stepHeaderNumberPlaceholder) {
                    stepNumberComponent.stepHeaderNumber = "";
                }
            } else if (typeof(T) == typeof(StepsPageNavigationWheelWedgeButton)) {
                StepsPageNavigationWheelWedgeButton wheelWedge = (StepsPageNavigationWheelWedgeButton)(object)stepNumberComponent;
                wheelWedge.arc = arc;
                if (navigationLocation == "left") {
                    // Converts segment*arc from radians to degrees; with 4 segments, segment 1
                    // gives 90 degrees on the left and 360 minus that, 270, otherwise, which
                    // mirrors the wheel's direction.
                    wheelWedge.rotation = segment*arc*(360.0f/(2.0f*Mathf.PI));
                } else {
                    wheelWedge.rotation = 360f - segment*arc*(360.0f/(2.0f*Mathf.PI));
                }
                wheelWedge.size = wheelNavigationSize;
                // Spreads the highlight gradient over all segments, one colour per segment index.
                wheelWedge.highlightColor = ColorExtensions.MakeColorGradient(segments, segment);
                if (GetStepHeaderNumber(stepNumber, substepNumber) == stepHeaderNumberPlaceholder) {
                    stepNumberComponent.stepHeaderNumber = "";
                }
            }
            stepNumberComponent.OnClick += onClickStepButton;
            segment++;

            stepNumber++;
            substepNumber = 1;
            // XPath returns nodes in document order, so the buttons follow the same sequence that
            // currentStepNumber counts.
            foreach (XmlNode branch in xml.SelectNodes("branch")) {
                foreach (XmlNode content in branch.SelectNodes("content")) {
                    stepNumberObject = new GameObject("Step Number");
                    stepNumberObject.transform.SetParent(container.transform, false);
                    stepNumberComponent = stepNumberObject.AddComponent<T>();
                    stepNumberComponent.fullThemeXml = this.fullThemeXml;
                    stepNumberComponent.localThemeXml = buttonTheme;
                    if (GetStepTitle(stepNumber) != "") {
                        stepNumberComponent.stepTitle = GetStepTitle(stepNumber);
                    } else {
                        stepNumberComponent.stepTitle = GetStepHeader(stepNumber);
                    }
                    stepNumberComponent.stepHeader = GetStepHeader(stepNumber);
                    if (showFullHeader) {
                        // The full header appends the themed "of" text and the branch count; for
                        // example, branch 2 of 5 gives the number, that text and 5, separated by
                        // spaces.
                        stepNumberComponent.stepHeaderNumber = GetStepHeaderNumber(stepNumber, substepNumber) + " " + fullThemeXml.GetString("template_component/content/steps_page/navigation/strings/of/display_text") + " " + branchCount;
                    } else {
                        stepNumberComponent.stepHeaderNumber = GetStepHeaderNumber(stepNumber, substepNumber);
                    }
                    stepNumberComponent.stepNumber = stepNumber;
                    stepNumberComponent.substepNumber = substepNumber;
                    stepNumberComponent.tooltip = tooltipOverride;
                    // Every part of a branch gets that branch's first "media" node; the initial
                    // button gets none.
                    stepNumberComponent.media = branch.SelectSingleNode("media");
                    if (typeof(T) == typeof(StepsPageNavigationStepNumberButton)) {
                        ((StepsPageNavigationStepNumberButton)(object)stepNumberComponent).showFullHeader = showFullHeader;
                        if (showFullHeader && GetStepTitle(stepNumber) != "" && GetStepHeaderNumber(stepNumber, substepNumber) == stepHeaderNumberPlaceholder) {
                            stepNumberComponent.stepHeaderNumber = "";
                        }
                    } else if (typeof(T) == typeof(StepsPageNavigationWheelWedgeButton)) {
                        StepsPageNavigationWheelWedgeButton wheelWedge = (StepsPageNavigationWheelWedgeButton)(object)stepNumberComponent;
                        wheelWedge.arc = arc;
                        if (navigationLocation == "left") {
                            wheelWedge.rotation = segment*arc*(360.0f/(2.0f*Mathf.PI));
                        } else {
                            wheelWedge.rotation = 360f - segment*arc*(360.0f/(2.0f*Mathf.PI));
                        }
                        wheelWedge.size = wheelNavigationSize;
                        wheelWedge.highlightColor = ColorExtensions.MakeColorGradient(segments, segment);
                        if (GetStepHeaderNumber(stepNumber, substepNumber) == stepHeaderNumberPlaceholder) {
                            stepNumberComponent.stepHeaderNumber = "";
                        }
                    }
                    stepNumberComponent.OnClick += onClickStepButton;
                    segment++;

                    // Parts are numbered from 1 within each branch, so the second content of
                    // branch 2 has stepNumber 2 and substepNumber 2.
                    substepNumber++;
                }
                stepNumber++;
                substepNumber = 1;
            }

        }

        /// <summary>
        /// Counts the button as pending before creating it, so a callback that arrives during
        /// MakeButton still leaves the count balanced; DisplayerCoroutine waits until every pending
        /// button reports back.
        /// </summary>
        protected GameObject MakeButton(XmlNode xml, Action<ButtonBase> onClickCallback, GameObject container)
        {
            _buttonsToLoad++;

            GameObject buttonObject = new GameObject();
            buttonObject.transform.SetParent(container.transform, false);
            ButtonBase button = buttonObject.MakeButton(xml, OnButtonInitialized);
            button.OnClick += onClickCallback;
            return buttonObject;
        }

        private void OnButtonInitialized(ButtonBase target)
        {
            // Each initialized button lowers the count that holds back DisplayerCoroutine.
            _buttonsToLoad--;
        }

        /// <summary>
        /// Selects the button at the current branch and part, marks it visited, and enables buttons
        /// by the navigation rules. The local stepNumber counts every child, with or without a step
        /// button, so it equals the flattened step only while the container holds just the buttons
        /// from AddStepsButtons, in order.
        /// </summary>
        protected void SetStepButtonStates(GameObject stepButtonContainer)
        {
            int stepNumber = 0;
            if (stepButtonContainer != null) {
                foreach (Transform transformComponent in stepButtonContainer.transform) {
                    StepsPageNavigationBaseButton stepButton = transformComponent.gameObject.GetComponent<StepsPageNavigationBaseButton>();
                    if (stepButton != null) {
                        if (stepButton.stepNumber == currentBranchNumber && stepButton.substepNumber == currentBranchPartNumber) {
                            stepButton.selected = true;
                            stepButton.visited = true;
                        } else if (stepButton.stepNumber == 0 && currentBranchNumber == 0) {
                            stepButton.selected = true;
                            stepButton.visited = true;
                        } else {
                            // Deselecting leaves visited untouched, so a step that has been
                            // reached stays enabled.
                            stepButton.selected = false;
                        }
                        // A visited button is always enabled. Otherwise, without forward
                        // navigation only steps up to the current one are enabled, and without
                        // random navigation the next step is enabled too; at current step 3, that
                        // enables buttons 0 to 4.
                        if (stepButton.visited) {
                            stepButton.interactable = true;
                        } else if (!allowForwardNavigation) {
                            stepButton.interactable = (stepNumber <= currentStepNumber);
                        } else if (!allowRandomNavigation) {
                            stepButton.interactable = (stepNumber <= currentStepNumber + 1);
                        } else {
                            stepButton.interactable = true;
                        }
                    }
                    stepNumber++;
                }
            }
        }

        /// <summary>
        /// The slide moves from a top-centre pivot to the container's own pivot; without a
        /// container, the completion event fires at once.
        /// </summary>
        protected void Display()
        {
            if (_interactionButtonsContainer != null) {
                RectTransform containerRectTransform = _interactionButtonsContainer.transform as RectTransform;
                float seconds = SLIDE_OUT_ANIMATION_SECONDS;
                Vector2 initialPivot = new Vector2(0.5f, 1f);
                // The pivot is read before the coroutine changes it, so it becomes the resting
                // value.
                Vector2 finalPivot = containerRectTransform.pivot;
                StartCoroutine(DisplayerCoroutine(containerRectTransform, seconds, initialPivot, finalPivot));
            } else {
                DispatchDisplayComplete();
            }
        }

        private IEnumerator DisplayerCoroutine(RectTransform container, float seconds, Vector2 initialPivot, Vector2 finalPivot)
        {
            // Waits frame by frame until every button made through MakeButton has initialized, so
            // the control never appears half loaded.
            while (_buttonsToLoad > 0) {
                yield return null;
            }

            _canvasGroupComponent.alpha = 1;

            // Interpolates by elapsed time, one step per frame; at 0.25 s of 0.5 s the pivot is
            // halfway. The loop ends before percentage reaches 1, which is why the pivot is
            // snapped afterwards.
            for (float elapsed = 0; elapsed < seconds; elapsed += Time.deltaTime) {
                float percentage = elapsed/seconds;
                Vector2 pivot = Vector2.Lerp(initialPivot, finalPivot, percentage);
                container.pivot = pivot;
                yield return null;
            }
            container.pivot = finalPivot;  // Snap to final position
            DispatchDisplayComplete();
        }

        private void DispatchDisplayComplete()
        {
            if (_onDisplayComplete != null) {
                _onDisplayComplete(this);
            }
        }

        //---------------------------------------------------------------------

        public bool NavigateBack()
        {
            // Steps back one part, or to the last part of the previous branch, and returns false
            // only at the initial step. The branch must change before the part, because the part
            // setter and currentBranchPartCount read the current branch. A wheel subclass is also
            // turned to the new position.
            if (currentBranchPartNumber > 1) {
                currentBranchPartNumber--;
                SetNavigationState();
                SetVisitedMemo();
                DispatchNavigateEvent();
                if (this is StepsPageNavigationWheel) {
                    ((StepsPageNavigationWheel)this).SetWheelToCurrent();
                }
                return true;
            }
            if (currentBranchNumber > 0) {
                currentBranchNumber--;
                // currentBranchPartCount is read after the branch has changed, so it gives the new
                // branch's last part; going back from branch 3 part 1 to a branch with three parts
                // lands on part 3.
                currentBranchPartNumber = currentBranchPartCount;
                SetNavigationState();
                SetVisitedMemo();
                DispatchNavigateEvent();
                if (this is StepsPageNavigationWheel) {
                    ((StepsPageNavigationWheel)this).SetWheelToCurrent();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Advances within the branch, then to part 1 of the next branch, and returns false at the
        /// last part of the last branch. At the initial step the part count is 1, so the first call
        /// goes to branch 1, part 1.
        /// </summary>
        public bool NavigateForward()
        {
            if (currentBranchPartNumber < currentBranchPartCount) {
                currentBranchPartNumber++;
                SetNavigationState();
                SetVisitedMemo();
                DispatchNavigateEvent();
                if (this is StepsPageNavigationWheel) {
                    ((StepsPageNavigationWheel)this).SetWheelToCurrent();
                }
                return true;
            }
            if (currentBranchNumber < branchCount) {
                currentBranchNumber++;
                currentBranchPartNumber = 1;
                SetNavigationState();
                SetVisitedMemo();
                DispatchNavigateEvent();
                if (this is StepsPageNavigationWheel) {
                    ((StepsPageNavigationWheel)this).SetWheelToCurrent();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Assigns the branch before the part so that the part is clamped against the new branch.
        /// The change test uses the raw arguments, so a target that clamps to the current position
        /// still refreshes the state and raises the event.
        /// </summary>
        protected void MoveTo(int branchNumber, int branchPartNumber = 1)
        {
            if (currentBranchNumber != branchNumber || currentBranchPartNumber != branchPartNumber) {
                currentBranchNumber = branchNumber;
                currentBranchPartNumber = branchPartNumber;
                SetNavigationState();
                SetVisitedMemo();
                DispatchNavigateEvent();
            }
        }

        // Another version of MoveTo() which can be called externally after the navigation has been
        // initialized to synchronize its state. It moves the navigation control to the current state
        // and does not dispatch a navigate event.
        public void SetTo(int branchNumber, int branchPartNumber = 1)
        {
            // Uses the same order and clamping as MoveTo, but realigns the control through
            // SetNavigationToCurrent and raises no navigate event.
            if (currentBranchNumber != branchNumber || currentBranchPartNumber != branchPartNumber) {
                currentBranchNumber = branchNumber;
                currentBranchPartNumber = branchPartNumber;
                SetNavigationState();                               
                SetVisitedMemo();
                SetNavigationToCurrent();
            }
        }

        private void DispatchNavigateEvent()
        {
            if (_onNavigate != null) {
                _onNavigate(this);
            }
        }

        //---------------------------------------------------------------------

        protected RectTransform rectTransformComponent
        {
            get { return _rectTransformComponent; }
        }

        protected GameObject interactionButtonsContainer
        {
            get { return _interactionButtonsContainer; }
            set { _interactionButtonsContainer = value; }
        }

        protected bool isAtFirstStep
        {
            get { return currentBranchNumber == 0; }
        }

        /// <summary>
        /// True only on the last part of the last branch.
        /// </summary>
        protected bool isAtLastStep
        {
            get { return currentBranchNumber == branchCount && currentBranchPartNumber == currentBranchPartCount; }
        }

        private int branchCount
        {
            // The XPath query runs again on every read.
            get { return xml.SelectNodes("branch").Count; }
        }

        /// <summary>
        /// The initial step counts as a single part; otherwise this is the number of "content"
        /// nodes in the current branch, found through XPath's 1-based index.
        /// </summary>
        private int currentBranchPartCount
        {
            get {
                if (currentBranchNumber == 0) {
                    return 1;
                }
                return xml.SelectNodes("branch[" + currentBranchNumber + "]/content").Count;
            }
        }

        public int currentBranchNumber
        {
            get { return _currentBranchNumber; }
            set {
                // Clamps to 0..branchCount; with 3 branches, 5 becomes 3 and -1 becomes 0.
                if (value < 0) {
                    value = 0;
                } else if (value > branchCount) {
                    value = branchCount;
                }
                _currentBranchNumber = value;
            }
        }

        public int currentBranchPartNumber
        {
            get { return _currentBranchPartNumber; }
            set {
                // Clamps to 1..currentBranchPartCount of the branch that is current at assignment
                // time, which is why callers set the branch first.
                if (value < 1) {
                    value = 1;
                } else if (value > currentBranchPartCount) {
                    value = currentBranchPartCount;
                }
                _currentBranchPartNumber = value;
            }
        }

        protected int totalNumberOfSteps
        {
            // All content nodes plus one for the initial step; branches with 2, 3 and 1 contents
            // give 7 steps, indices 0 to 6.
            get { return xml.SelectNodes("branch/content").Count + 1; }
        }

        public int currentStepNumber
        {
            // Adds the content counts of every branch before the current one, then the part
            // number. With branches of 2, 3 and 1 contents, branch 2 part 2 gives 2+2 = 4 and
            // branch 3 part 1 gives 5+1 = 6; the initial step is 0.
            get
            {
                int stepNumber = 0;
                for (int branchNumber = 0; branchNumber < currentBranchNumber - 1; branchNumber++) {
                    stepNumber += xml.SelectNodes("branch[" + (branchNumber+1) + "]/content").Count;
                }
                if (currentBranchNumber != 0) {
                    stepNumber += currentBranchPartNumber;
                }
                return stepNumber;
            }
        }
        /// <summary>
        /// The same flattening as currentStepNumber, for any branch and part, with no clamping.
        /// </summary>
        protected int GetStepNumber(int branchNumber, int branchPartNumber)
        {
            int stepNumber = 0;
            for (int i = 0; i < branchNumber - 1; i++) {
                stepNumber += xml.SelectNodes("branch[" + (i+1) + "]/content").Count;
            }
            if (branchNumber != 0) {
                stepNumber += branchPartNumber;
            }
            return stepNumber;
        }
        /// <summary>
        /// With random navigation every step must have been visited; with linear progression,
        /// reaching the last step is enough. The memo is null until SetVisitedMemo first runs in
        /// Start or a navigation call.
        /// </summary>
        public bool allStepsVisited
        {
            get {
                if (allowRandomNavigation) {  // Check if all visited
                    // total counts "None" (before) button
                    for (int i = 0; i < totalNumberOfSteps; i++) {
                        if (!_visitedMemo[i]) {
                            return false;
                        }
                    }
                    return true;
                } else {  // linear progression - check if last was visited
                    return _visitedMemo[_visitedMemo.Length-1];
                }
            }
        }

        /// <summary>
        /// Allocates the memo on first use, sized from the xml at that moment, then marks the
        /// current flattened step; flags are set and never cleared.
        /// </summary>
        private void SetVisitedMemo()
        {
            if (_visitedMemo == null) {
                _visitedMemo = new bool[totalNumberOfSteps];
                for (int i = 0; i < _visitedMemo.Length; i++) {
                    _visitedMemo[i] = false;
                }
            }
            _visitedMemo[currentStepNumber] = true;
        }

        private bool allowForwardNavigation
        {
            // A missing attribute means forward navigation is allowed.
            get { return xml.GetBool("@allow_forward_navigation", true); }
        }

        private bool allowRandomNavigation
        {
            get {
                // Random navigation is on when the attribute allows it, when the platform setting
                // forces it, or once the location has been completed.
                return xml.GetBool("@allow_random_navigation", true) || PlatformSettings.alwaysAllowRandomStepsNavigation || Location.HasBeenCompleted(xml);
            }
        }

        protected string navigationLocation
        {
            // Only "left" is tested; any other value, including a missing attribute, gives
            // mirrored wedge rotation.
            get { return xml.GetString("@navigation_location"); }
        }

        private string GetStepHeader(int stepNumber)
        {
            // The initial step never shows a header.
            if (stepNumber == 0) {
                return "";
            } else {
                return GetStepHeader();
            }
        }

        protected string GetStepHeader()
        {
            // "none" hides the header; any other value picks a themed title of that name, falling
            // back to the generic step title, and no value uses the generic title.
            string header = xml.GetString("@step_title");  // Header attribute
            if (header == "none") {
                return "";  // Empty
            } else if (header != "") {
                return fullThemeXml.GetString("template_component/content/steps_page/navigation/strings/titles/" + xml.GetString("@step_title") + "/display_text", fullThemeXml.GetString("template_component/content/steps_page/navigation/strings/titles/step/display_text"));
            } else {
                return fullThemeXml.GetString("template_component/content/steps_page/navigation/strings/titles/step/display_text");
            }
        }

        /// <summary>
        /// Returns "" for the initial step and the bullet placeholder when step numbers are hidden.
        /// Otherwise it gives the themed numeral for the branch, and parts after the first add a
        /// themed suffix that defaults to a letter: part 2 gives 'a' and part 3 gives 'b', so
        /// branch 3 part 2 reads "3a" by default.
        /// </summary>
        private string GetStepHeaderNumber(int stepNumber, int substepNumber = 1)
        {
            if (stepNumber == 0) {
                return "";
            } else if (!xml.GetBool("@show_step_number", true)) {
                return stepHeaderNumberPlaceholder;
            } else if (substepNumber == 1) {
                return fullThemeXml.GetString("template_component/content/steps_page/navigation/strings/sequence/num" + stepNumber + "/display_text", stepNumber.ToString());
            } else {
                return fullThemeXml.GetString("template_component/content/steps_page/navigation/strings/sequence/num" + stepNumber + "/display_text", stepNumber.ToString()) + fullThemeXml.GetString("template_component/content/steps_page/navigation/strings/subsequence/num" + (substepNumber - 1) + "/display_text", ((char)((substepNumber-2) + 97)).ToString());
            }
        }

        public string GetThemedHeader()
        {
            // A placeholder number means numbers are hidden, so only the header is returned;
            // otherwise the header and number are joined by a space.
            if (currentBranchNumber == 0) {
                return GetStepTitle(0);
            } else if (GetStepHeaderNumber(currentBranchNumber, currentBranchPartNumber) == stepHeaderNumberPlaceholder) {
                return GetStepHeader();
            } else {
                return GetStepHeader() + " " + GetStepHeaderNumber(currentBranchNumber, currentBranchPartNumber);
            }
        }

        public string GetThemedHeaderVoice()
        {
            return "";
        }

        private string stepHeaderNumberPlaceholder
        {
            // Bullet text from the theme; GetStepHeaderNumber returns it when numbers are hidden,
            // and other code compares against it to detect that case.
            get { return fullThemeXml.GetString("template_component/content/steps_page/navigation/strings/bullet_character"); }
        }

        private string GetStepTitle(int stepNumber)
        {
            // Step 0 takes its title from the theme; other steps read their branch's "title"
            // element by its 1-based index.
            if (stepNumber == 0) {
                return fullThemeXml.GetString("template_component/content/steps_page/navigation/strings/sequence/num0/display_text");
            }
            return xml.GetString("branch[" + stepNumber + "]/title").CleanUp(false);
        }

        //---------------------------------------------------------------------

        public virtual bool requiresInteractionIcon { get { return false; } }

        public virtual List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            List<InteractionInstruction> instructions = new List<InteractionInstruction>();
            // Instruction for main interaction
            if (_interactionButtonsContainer != null && _interactionButtonsContainer.activeSelf) {
                string caption = mainInstructionText;
                if (caption != "") {
                    int direction = xml.GetInt("@instruction", InteractionInstruction.GetDirection(_interactionButtonsContainer.transform as RectTransform, null));
                    Vector2 pointTo = new Vector2();
                    pointTo.x = (_interactionButtonsContainer.transform as RectTransform).GetWorldRect().center.x;
                    pointTo.y = (_interactionButtonsContainer.transform as RectTransform).GetWorldRect().center.y;
                    pointTo = InteractionInstruction.AdjustForDirection(pointTo, _interactionButtonsContainer.transform as RectTransform, direction, false);
                    var instructionObject = new GameObject();
                    // The instruction is parented under this control, so it is destroyed with it.
                    instructionObject.transform.SetParent(gameObject.transform, false);
                    var instruction = instructionObject.AddComponent<InteractionInstruction>();
                    instruction.fullThemeXml = this.fullThemeXml;
                    instruction.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
                    instruction.caption = caption;
                    instruction.pointTo = pointTo;
                    instruction.direction = direction;
                    instruction.flags = InteractionInstruction.Flags.Normal;
                    instructions.Add(instruction);
                }
            }
            return instructions;
        }
    }
}
