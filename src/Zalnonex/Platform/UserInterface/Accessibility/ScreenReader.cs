/*
 * Drives spoken feedback for the Unity UI. One MonoBehaviour keeps the current controllables and
 * their accessibility hierarchy, and turns UI events into text built from theme XML strings before
 * handing that text to Announce; the events are focus, selection, drag, hover, combo box changes
 * and windows opening or closing. Start switches the component off after VerifyDependencies checks
 * that the theme XML nodes and the language code were assigned, so nothing is spoken until
 * StartScreenReader sets enabled. Fresh data is stored only through
 * OnControllableSetDataChangeHandler, and RequestUpdateData raises OnRequestUpdateData just before
 * lists are read. Whole-page or subtree reading runs as a coroutine tracked in _announceAll, which
 * StopVoice cancels, while a FocusFrame and a MouseTracking component added in Awake show the
 * spoken item and report hovered items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.PagePresenters;
using Zalnonex.Platform.Serialization;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.UserInterface.Widgets;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.Utility;
using UnityEngine;
using UnityEngine.Accessibility;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XmlNode = System.Xml.XmlNode;

namespace Zalnonex.Platform.UserInterface.Accessibility
{
    public class ScreenReader : MonoBehaviour
    {
        public ScreenReader()
        {
        }

        /// <summary>
        /// Raised with the controllable that AnnounceNext, AnnounceNextLink or AnnounceAllChildren
        /// moves focus to.
        /// </summary>
        public event Action<IControllable> OnFocusChange;
        /// <summary>
        /// Raised by RequestUpdateData just before the controllable list and hierarchy are read, so
        /// listeners can push fresh data through OnControllableSetDataChangeHandler first.
        /// </summary>
        public event Action OnRequestUpdateData;
        /// <summary>
        /// Asked by AnnounceAllFromCurrentlyFocused for the controllable behind the EventSystem
        /// selection. With several subscribers only the last one's return value is used, as with
        /// any multicast Func; with none, the result is null.
        /// </summary>
        public event Func<IControllable> OnRequestGetControllableFromCurrentlySelectedGameObject;

        /// <summary>
        /// Publishes this component as Instance, so the most recently awakened ScreenReader is the
        /// one returned.
        /// </summary>
        private void Awake()
        {
            _instance = this;

            // The focus frame and hover tracker live on the same GameObject as this component and
            // are created here, before any handler can use them.
            _focusFrameComponent = gameObject.AddComponent<FocusFrame>();

            _mouseTrackingComponent = gameObject.AddComponent<MouseTracking>();
            // Hover handler. Items managed by a picflip BranchLink only get the focus frame moved
            // onto them and are not spoken. Any other non-null item cuts off current reading and
            // reads its node. A null target does nothing.
            _mouseTrackingComponent.OnHoveredItemChange += (IControllable target) =>
            {
                if (IsHandledByPicflip(target))
                {
                    _focusFrameComponent.rect = target.frame;
                    return;
                }

                if (target != null)
                {
                    StopVoice();
                    Announce(target.accessibilityNode);
                }
            };

            // Both helpers start disabled; the mouseTracking setter is what turns MouseTracking
            // on.
            _focusFrameComponent.enabled = false;
            _mouseTrackingComponent.enabled = false;
        }

        /// <summary>
        /// Start runs after the Awake calls of scene objects, so the theme XML and language code
        /// must be assigned by then. The reader then turns itself off and stays silent until
        /// StartScreenReader.
        /// </summary>
        private void Start()
        {
            VerifyDependencies();
            enabled = false;
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        /// <summary>
        /// Stops coroutines started on this component, such as delayed reads and a running
        /// announce-all sequence.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Returns true only on the off-to-on transition; calling it while already running returns
        /// false and does nothing.
        /// </summary>
        public bool StartScreenReader()
        {
            if (!enabled)
            {
                // enabled must be set first, because RequestUpdateData and AnnounceAll both return
                // early while the component is disabled.
                enabled = true;
                RequestUpdateData();
                StopAnnounceAllCoroutine();
                // Reads the whole hierarchy, prefixed with the theme's starting message.
                AnnounceAll(_accessibilityHierarchy.ToList(), localThemeXml.GetString("screen_reader/starting/display_text"));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of StartScreenReader: returns true only on the on-to-off transition.
        /// </summary>
        public bool StopScreenReader()
        {
            if (enabled)
            {
                enabled = false;
                StopAnnounceAllCoroutine();
                // The stopping message goes through AnnounceWithoutEnabledCheck because enabled is
                // already false and Announce would drop it.
                AnnounceWithoutEnabledCheck(localThemeXml.GetString("screen_reader/stopping/display_text"));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Cancels any announce-all sequence and hides the focus frame. Most announcement paths
        /// call this first so reading restarts from the new item.
        /// </summary>
        public void StopVoice()
        {
            StopAnnounceAllCoroutine();
            _focusFrameComponent.rect = null;
        }

        /// <summary>
        /// Hides the focus frame only, leaving an announce-all sequence running.
        /// </summary>
        private void StopCurrentVoice()
        {
            _focusFrameComponent.rect = null;
        }

        private void SetFocus(AccessibilityNode accessibilityNode)
        {
            if (!enabled)
            {
                return;
            }
        }

        /// <summary>
        /// Builds the text as initial message, node text and final message joined with the
        /// separator, and moves the focus frame onto the node's frame. A null node still speaks the
        /// messages, which AnnounceNext uses for its "none" text.
        /// </summary>
        private void Announce(AccessibilityNode accessibilityNode, string initialMessage = null, string finalMessage = null)
        {
            if (enabled)
            {
                string textToSay = "";

                textToSay = textToSay.Join(initialMessage, textToReadSeparator);

                if (accessibilityNode != null)
                {
                    _focusFrameComponent.rect = accessibilityNode.frame;
                    textToSay = textToSay.Join(GetTextToSay(accessibilityNode), textToReadSeparator);
                }

                textToSay = textToSay.Join(finalMessage, textToReadSeparator);

                Announce(textToSay);
            }
        }

        /// <summary>
        /// Reads a GameObject: speaks its IAccessible text between the optional messages, then
        /// makes it the EventSystem selection and draws the focus frame around it.
        /// </summary>
        public void Announce(GameObject gameObject, string initialMessage = null, string finalMessage = null)
        {
            if (enabled)
            {
                if (gameObject != null)
                {
                    Announce(gameObject.GetComponent<IAccessible>(), initialMessage, finalMessage);

                    // Set the focus to the item that was announced.
                    EventSystem.current.SetSelectedGameObject(gameObject);
                    // The frame is computed from the object's world rect converted to screen space
                    // relative to its parent's RectTransform, and only when both the object and
                    // its parent have one.
                    if (gameObject.TryGetComponent(out RectTransform rectTransform) &&
                        gameObject.transform.parent.gameObject.TryGetComponent(out RectTransform parentRectTransform))
                    {
                        _focusFrameComponent.rect = rectTransform.GetWorldRect().WorldToScreen(parentRectTransform);
                    }
                }
                else
                {
                    // With no object, only the messages are spoken.
                    Announce((IAccessible)null, initialMessage, finalMessage);
                }
            }
        }

        /// <summary>
        /// Has no enabled check of its own; each caller in this class checks enabled before
        /// reaching it. A null message or component is skipped before joining, so passing only a
        /// component and finalMessage gives the component text followed by the final text.
        /// </summary>
        private void Announce(IAccessible accessibleComponent, string initialMessage = null, string finalMessage = null)
        {
            string textToSay = "";

            if (initialMessage != null)
            {
                textToSay = textToSay.Join(initialMessage, textToReadSeparator);
            }

            if (accessibleComponent != null)
            {
                textToSay = textToSay.Join(accessibleComponent.ToString(), textToReadSeparator);
            }

            if (finalMessage != null)
            {
                textToSay = textToSay.Join(finalMessage, textToReadSeparator);
            }

            Announce(textToSay);
        }

        /// <summary>
        /// The gate for public announcements: while disabled, text is dropped without a sound.
        /// </summary>
        public void Announce(string textToSay)
        {
            if (enabled)
            {
                AnnounceWithoutEnabledCheck(textToSay);
            }
        }

        private void AnnounceWithoutEnabledCheck(string textToSay)
        {
        }

        /// <summary>
        /// Re-reads the node of the remembered focus, or the theme's "none" text when nothing has
        /// focus.
        /// </summary>
        public void AnnounceCurrentlyFocused()
        {
            if (enabled)
            {
                if (_currentlyFocusedControllable != null)
                {
                    Announce(_currentlyFocusedControllable.accessibilityNode);
                }
                else
                {
                    Announce(localThemeXml.GetString("screen_reader/none/display_text"));
                }
            }
        }

        /// <summary>
        /// Moves to the next controllable (or the previous one, with reverse) for which
        /// HasValidComponent&lt;T&gt; is true, starting after _lastItemAnnounced and wrapping to
        /// the first match. Example: controllables A, B, C, D with matches B and D and B last
        /// announced: B clears stopAt, C is skipped, D is chosen. With D last announced the loop
        /// ends without nextMatch, so firstMatch B is read. With nothing announced yet, stopAt is
        /// null from the start and B is picked.
        /// </summary>
        public void AnnounceNext<T>(bool reverse) where T : MonoBehaviour
        {
            if (!enabled)
            {
                return;
            }

            StopVoice();


            // Works on a copy so reversing never reorders _controllables, which MouseTracking
            // shares by reference.
            List<IControllable> temp = new List<IControllable>(_controllables);

            if (reverse)
            {
                temp.Reverse();
            }

            // Until this item is passed, items are only checked for firstMatch, and the item
            // itself is never taken as the next match. If it is no longer in the list, stopAt
            // never clears and the search falls back to firstMatch.
            IControllable stopAt = _lastItemAnnounced;

            IControllable firstMatch = null;
            IControllable nextMatch = null;

            foreach (IControllable item in temp)
            {
                if (firstMatch == null && item.HasValidComponent<T>())
                {
                    firstMatch = item;
                }

                if (stopAt != null)
                {
                    if (item == stopAt)
                    {
                        stopAt = null;
                    }
                }
                else
                {
                    if (item.HasValidComponent<T>())
                    {
                        nextMatch = item;
                        break;
                    }
                }
            }

            AnnounceNext(nextMatch, firstMatch);
        }

        /// <summary>
        /// Same walk and wrap-around as AnnounceNext&lt;T&gt;, with IsLink as the test.
        /// </summary>
        public void AnnounceNextLink(bool reverse)
        {
            if (!enabled)
            {
                return;
            }

            StopVoice();

            // A controllable counts as a link when its type is Link or its GameObject carries a
            // BranchLink; a null controllable or GameObject never matches.
            bool IsLink(IControllable controllable)
            {
                // Check if the component is a link.
                if (controllable == null || controllable.gameObject == null)
                {
                    return false;
                }

                if (controllable.type == IControllable.Type.Link)
                {
                    return true;
                }

                if (controllable.gameObject.TryGetComponent(out BranchLink branch))
                {
                    return true;
                }

                return false;
            }

            // Copied for the same reason as in AnnounceNext<T>: reversing must not reorder the
            // shared list.
            List<IControllable> temp = new List<IControllable>(_controllables);

            if (reverse)
            {
                temp.Reverse();
            }

            IControllable stopAt = null;

            IControllable firstMatch = null;
            IControllable nextMatch = null;

            stopAt = _lastItemAnnounced;

            foreach (IControllable item in temp)
            {
                if (firstMatch == null && IsLink(item))
                {
                    firstMatch = item;
                }

                if (stopAt != null)
                {
                    if (item == stopAt)
                    {
                        stopAt = null;
                    }
                }
                else
                {
                    if (IsLink(item))
                    {
                        nextMatch = item;
                        break;
                    }
                }
            }

            AnnounceNext(nextMatch, firstMatch);
        }

        /// <summary>
        /// Shared tail of both searches. The chosen item becomes both the last announced item and
        /// the current focus, OnFocusChange listeners hear about it, then its node is read. With no
        /// match anywhere, the theme's "none" text is spoken with no node.
        /// </summary>
        private void AnnounceNext(IControllable nextMatch, IControllable firstMatch)
        {
            if (nextMatch != null)
            {
                _lastItemAnnounced = nextMatch;
                _currentlyFocusedControllable = _lastItemAnnounced;
                DispatchOnFocusChange(_lastItemAnnounced);
                Announce(nextMatch.accessibilityNode);
            }
            else if (firstMatch != null)
            {
                _lastItemAnnounced = firstMatch;
                _currentlyFocusedControllable = _lastItemAnnounced;
                DispatchOnFocusChange(_lastItemAnnounced);
                Announce(firstMatch.accessibilityNode);
            }
            else
            {
                Announce((AccessibilityNode)null, localThemeXml.GetString("screen_reader/none/display_text"));
            }
        }


        /// <summary>
        /// Clearing _announceAll before calling StopVoice matters. StopVoice calls back into this
        /// method, and the null handle makes that second call only reset the frame instead of
        /// recursing without end.
        /// </summary>
        private void StopAnnounceAllCoroutine()
        {
            if (_announceAll != null)
            {
                StopCoroutine(_announceAll);
                _announceAll = null;
                StopVoice();
            }

            _focusFrameComponent.rect = null;
        }

        /// <summary>
        /// Returns true only while an announce-all sequence is tracked, after setting
        /// _continueToNext. A false result tells the caller no sequence was running.
        /// </summary>
        public bool GoToNextIfAnnouncing()
        {
            if (enabled)
            {
                if (_announceAll != null)
                {
                    _continueToNext = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads a list of nodes one after another in a coroutine, moving the focus frame to each
        /// node as it is spoken. The list is wrapped in optional initial and final messages.
        /// </summary>
        private void AnnounceAll(List<AccessibilityNode> accessibilityNodes, string initialMessage = null, string finalMessage = null)
        {
            // Speaks a non-empty message and then yields one frame; a null or empty message
            // finishes at once without using a frame.
            IEnumerator AnnounceAndWaitUntilEndWithoutHotkeyCheck(string message)
            {
                if (message != null && message != "")
                {
                    Announce(message);
                    yield return null;
                }
            }

            // A Unity coroutine that yields an IEnumerator runs it to the end before going on. So
            // the order is initial message, every node, then final message, each taking one frame.
            IEnumerator DoAnnouncement(List<AccessibilityNode> accessibilityNodes)
            {
                _focusFrameComponent.rect = null;

                // An empty announcement goes out before the first message.
                Announce("");

                if (initialMessage != null && initialMessage != "")
                {
                    yield return AnnounceAndWaitUntilEndWithoutHotkeyCheck(initialMessage);
                }

                foreach (AccessibilityNode accessibilityNode in accessibilityNodes)
                {
                    // The frame moves before the node's text is spoken, so the highlight and the
                    // speech stay on the same item.
                    _focusFrameComponent.rect = accessibilityNode.frame;

                    yield return AnnounceAndWaitUntilEndWithoutHotkeyCheck(GetTextToSay(accessibilityNode));
                }

                _focusFrameComponent.rect = null;
                if (finalMessage != null && finalMessage != "")
                {
                    yield return AnnounceAndWaitUntilEndWithoutHotkeyCheck(finalMessage);
                }

                // Clearing the handle on normal completion makes GoToNextIfAnnouncing return false
                // again, and later StopAnnounceAllCoroutine calls leave the finished coroutine
                // alone.
                _announceAll = null;
            }

            if (enabled)
            {
                // Any running sequence is cancelled first so two sequences never interleave.
                StopAnnounceAllCoroutine();

                // An empty list starts nothing, so the initial and final messages are not spoken
                // either.
                if (accessibilityNodes.Count > 0)
                {
                    _announceAll = StartCoroutine(DoAnnouncement(accessibilityNodes));
                }
            }
        }

        /// <summary>
        /// Refreshes data, then reads every focusable controllable under root in _controllables
        /// order, or every controllable when root is null.
        /// </summary>
        public void AnnounceAllChildren(GameObject root, string initialMessage = null, string finalMessage = null, bool setFocusToFirstChild = true)
        {
            // Walks up from item through its parents. The item itself counts, so root's own
            // controllable is included.
            bool IsChildOf(GameObject item, GameObject parent)
            {
                for (Transform t = item.transform; t != null; t = t.parent)
                {
                    if (t.gameObject == parent)
                    {
                        return true;
                    }
                }
                return false;
            }

            if (enabled)
            {
                RequestUpdateData();
                StopVoice();

                List<AccessibilityNode> accessibilityNodes = new List<AccessibilityNode>();

                IControllable controllableToSelect = null;

                foreach (IControllable controllable in _controllables)
                {
                    if (root == null || IsChildOf(controllable.gameObject, root))
                    {
                        // Only objects for which IsAccessibleFocusble is true are read or
                        // considered for focus.
                        if (controllable.gameObject.IsAccessibleFocusble())
                        {
                            accessibilityNodes.Add(controllable.accessibilityNode);

                            if (setFocusToFirstChild && controllableToSelect == null)
                            {
                                controllableToSelect = controllable;
                            }
                        }
                    }
                }

                // When setFocusToFirstChild is true, the first readable child is sent to
                // OnFocusChange listeners before reading begins; _currentlyFocusedControllable is
                // not changed here.
                if (controllableToSelect != null)
                {
                    DispatchOnFocusChange(controllableToSelect);
                }

                AnnounceAll(accessibilityNodes, initialMessage, finalMessage);
            }
        }

        /// <summary>
        /// Waits four frames, then runs AnnounceAllChildren. The waiting coroutine is not stored in
        /// _announceAll, so StopVoice during those frames does not cancel it.
        /// </summary>
        public void AnnounceAllChildrenDelayed(GameObject root, string initialMessage = null, string finalMessage = null, bool setFocusToFirstChild = true)
        {
            IEnumerator DelayedAnnounce(GameObject root, string initialMessage = null, string finalMessage = null, bool setFocusToFirstChild = true)
            {
                yield return DelayFrames(4);
                AnnounceAllChildren(root, initialMessage, finalMessage, setFocusToFirstChild);
            }

            if (enabled)
            {
                StopVoice();
                StartCoroutine(DelayedAnnounce(root, initialMessage, finalMessage, setFocusToFirstChild));
            }
        }

        /// <summary>
        /// MonoBehaviour form of the delayed read; its messages come from GetInitialMessage and
        /// GetFinalMessage once the delay ends.
        /// </summary>
        public void AnnounceAllChildrenDelayed(MonoBehaviour root, bool setFocusToFirstChild = true)
        {
            IEnumerator DelayedAnnounce(MonoBehaviour root, bool setFocusToFirstChild = true)
            {
                yield return DelayFrames(4);
                AnnounceAllChildren(root, setFocusToFirstChild);
            }

            if (enabled)
            {
                StopVoice();
                StartCoroutine(DelayedAnnounce(root, setFocusToFirstChild));
            }
        }

        /// <summary>
        /// Yields null frameCount times, so it waits that many frames; zero or a negative count
        /// waits none.
        /// </summary>
        private IEnumerator DelayFrames(int frameCount)
        {
            for (int i = 0; i < frameCount; i++)
            {
                yield return null;
            }
        }

        /// <summary>
        /// A null root reads every controllable with no messages; otherwise the messages depend on
        /// root's type.
        /// </summary>
        public void AnnounceAllChildren(MonoBehaviour root, bool setFocusToFirstChild = true)
        {
            if (enabled)
            {
                if (root == null)
                {
                    AnnounceAllChildren(null, null, null, setFocusToFirstChild);
                }
                else
                {
                    AnnounceAllChildren(root.gameObject, GetInitialMessage(root), GetFinalMessage(root), setFocusToFirstChild);
                }
            }
        }

        /// <summary>
        /// Reads the entire hierarchy; a null argument gives no initial or final message.
        /// </summary>
        public void AnnounceAll(MonoBehaviour monoBehaviour = null)
        {
            if (enabled)
            {
                RequestUpdateData();
                StopVoice();
                AnnounceAll(_accessibilityHierarchy.ToList(), GetInitialMessage(monoBehaviour), GetFinalMessage(monoBehaviour));
            }
        }

        /// <summary>
        /// Reads from the selected item to the end of the hierarchy. Example: hierarchy n1, n2, n3,
        /// n4 with n3 focused gives n3, n4. Matching is by reference; if the focused node is not in
        /// the hierarchy the list stays empty and nothing is spoken.
        /// </summary>
        public void AnnounceAllFromCurrentlyFocused()
        {
            if (enabled)
            {
                RequestUpdateData();
                StopVoice();

                // The remembered focus is replaced by whatever the listener reports for the
                // EventSystem selection, which may be null.
                _currentlyFocusedControllable = DispatchOnRequestGetControllableFromCurrentlySelectedGameObject();

                bool found = false;

                if (_currentlyFocusedControllable != null && _currentlyFocusedControllable.accessibilityNode != null)
                {
                    List<AccessibilityNode> accessibilityNodes = new List<AccessibilityNode>();

                    foreach (AccessibilityNode accessiblityNode in _accessibilityHierarchy.ToList())
                    {
                        if (accessiblityNode == _currentlyFocusedControllable.accessibilityNode)
                        {
                            found = true;
                        }

                        if (found == true)
                        {
                            accessibilityNodes.Add(accessiblityNode);
                        }
                    }

                    AnnounceAll(accessibilityNodes);
                }
                else
                {
                    // With no selected controllable, or one without a node, the whole hierarchy is
                    // read.
                    AnnounceAll(_accessibilityHierarchy.ToList());
                }
            }
        }

        /// <summary>
        /// Reads only controllables whose IAccessible objectType is InteractionInstruction,
        /// preceded by captionText.
        /// </summary>
        public void AnnounceAllInteractionInstructions(string captionText)
        {
            IEnumerator DoAnnouncement()
            {
                // Wait a few frames for the accessibility hierarchy to update.
                yield return DelayFrames(4);

                // Data is refreshed after the wait so the filter sees the controllables as they
                // are then.
                RequestUpdateData();

                List<AccessibilityNode> accessibilityNodes = new List<AccessibilityNode>();

                foreach (IControllable controllable in _controllables)
                {
                    if (controllable.gameObject.TryGetComponent(out IAccessible accessibleComponent) &&
                        accessibleComponent.objectType == IAccessible.ObjectType.InteractionInstruction)
                    {
                        accessibilityNodes.Add(controllable.accessibilityNode);
                    }
                }

                AnnounceAll(accessibilityNodes, captionText);
            }
                
            if (enabled)
            {
                StopVoice();
                // The wrapper coroutine is stored in _announceAll during the delay. StopVoice or
                // another sequence can cancel it before reading starts, and GoToNextIfAnnouncing
                // returns true meanwhile.
                _announceAll = StartCoroutine(DoAnnouncement());
            }
        }

        /// <summary>
        /// Speaks the bin-opened text followed by the bin's own text.
        /// </summary>
        public void AnnounceBinPopupOpened(IAccessible accessibleComponent)
        {
            if (enabled)
            {
                Announce(GetAnnouncement("classification_bin_opened").Join(accessibleComponent.ToString(), textToReadSeparator));
            }
        }

        /// <summary>
        /// Speaks the bin-closed text followed by the bin's own text.
        /// </summary>
        public void AnnounceBinPopupClosed(IAccessible accessibleComponent)
        {
            if (enabled)
            {
                Announce(GetAnnouncement("classification_bin_closed").Join(accessibleComponent.ToString(), textToReadSeparator));
            }
        }

        /// <summary>
        /// Reads the question object after the removal text. As with any GameObject announcement,
        /// the question also becomes the EventSystem selection.
        /// </summary>
        public void AnnounceSelfReviewAnswerRemoved(SelfReviewType1Question selfReviewType1QuestionComponent)
        {
            if (enabled)
            {
                Announce(selfReviewType1QuestionComponent.gameObject,
                    GetAnnouncement("self_review_type_one_answer_removed"));
            }
        }

        public void AnnounceStepSequenceAllCorrect()
        {
            if (enabled)
            {
                Announce(GetAnnouncement("step_sequence_all_correct"));
            }
        }

        /// <summary>
        /// Each marked item goes through Announce(GameObject), which also selects it, so the last
        /// marked item ends up selected. The summary text comes after all of them.
        /// </summary>
        public void AnnounceStepSequenceNotAllCorrect(List<StepSequenceItem> markedItems)
        {
            if (enabled)
            {
                foreach (StepSequenceItem markedItem in markedItems)
                {
                    Announce(markedItem.gameObject);
                }
                Announce(GetAnnouncement("step_sequence_not_all_correct"));
            }
        }

        public void AnnounceStepSequenceCheckingAnswers()
        {
            if (enabled)
            {
                Announce(GetAnnouncement("step_sequence_checking_answers"));
            }
        }

        public void AnnounceStepSequenceBeginPlayback()
        {
            if (enabled)
            {
                Announce(GetAnnouncement("step_sequence_begin_playback"));
            }
        }

        public void AnnounceStepSequencePlaybackComplete()
        {
            if (enabled)
            {
                Announce(GetAnnouncement("step_sequence_playback_complete"));
            }
        }

        /// <summary>
        /// Speaks a picflip change only when the new image is a branch image. Image 1 is the base
        /// image, and image n (n of 2 or more) is the branch at index n − 2. Example: with three
        /// branch nodes, image 3 gives index 1, the second branch; image 1 or image 5 returns
        /// without speaking. Spoken order: branch-link label, branch title, hovered text, changed
        /// text, then the component's text.
        /// </summary>
        public void AnnouncePicflipImageChanged(XmlNode xml, int currentImageNumber, int newImageNumber, IAccessible accessibleComponent)
        {
            if (enabled)
            {
                string textToSay = "";

                textToSay = textToSay.Join(localThemeXml.GetString("object_types/branchlink/display_text"), textToReadSeparator);

                // if newImageNumber is greater than 1, it is not the base image.
                // The images start at newImageNumber = 1, and then the branch number = newImageNumber - 2.
                if (newImageNumber > 1 && (newImageNumber - 2) < xml.SelectNodes("branch").Count)
                {
                    textToSay = textToSay.Join(xml.SelectNodes("branch")[newImageNumber - 2].GetString("title"), textToReadSeparator);
                    textToSay = textToSay.Join(GetAnnouncement("picflip_hovered"), textToReadSeparator);
                }
                else
                {
                    return;
                }

                textToSay = textToSay.Join(GetAnnouncement("picflip_image_changed"), textToReadSeparator);
                textToSay = textToSay.Join(accessibleComponent.ToString(), textToReadSeparator);

                // Speech is cut only once there is something to say, so an ignored change leaves
                // current reading alone.
                StopVoice();
                Announce(textToSay);
            }
        }

        /// <summary>
        /// Reads the window after the four-frame delay, framed by the window_opened and
        /// display_complete texts chosen for a Window.
        /// </summary>
        public void AnnounceWindowOpened(Window windowComponent)
        {
            if (enabled)
            {
                AnnounceAllChildrenDelayed(windowComponent);
            }
        }

        /// <summary>
        /// Waits one frame before speaking the closed text.
        /// </summary>
        public void AnnounceWindowClosed()
        {
            if (enabled)
            {
                IEnumerator DoAnnouncement()
                {
                    yield return null;
                    Announce(GetAnnouncement("window_closed"));
                }

                StartCoroutine(DoAnnouncement());
            }
        }

        public void AnnounceBeginDragging()
        {
            if (enabled)
            {
                Announce(GetAnnouncement("draggable_begin_dragging"));
            }
        }

        public void AnnounceDragging()
        {
            if (enabled)
            {
                Announce(GetAnnouncement("draggable_dragging"));
            }
        }

        public void AnnounceEndDragging()
        {
            if (enabled)
            {
                Announce(GetAnnouncement("draggable_end_dragging"));
            }
        }

        public void AnnounceCancelDragging()
        {
            if (enabled)
            {
                Announce(GetAnnouncement("draggable_cancel_dragging"));
            }
        }

        /// <summary>
        /// Records the new focus only while enabled. Focus on a picflip-managed item only moves the
        /// frame, and null focus hides the frame.
        /// </summary>
        public void OnFocusChangeEventHandler(IControllable currentlyFocusedControllable)
        {
            if (enabled)
            {
                _currentlyFocusedControllable = currentlyFocusedControllable;

                if (currentlyFocusedControllable != null)
                {
                    if (IsHandledByPicflip(currentlyFocusedControllable))
                    {
                        _focusFrameComponent.rect = currentlyFocusedControllable.frame;
                        return;
                    }

                    SetFocus(currentlyFocusedControllable.accessibilityNode);
                }
                else
                {
                    _focusFrameComponent.rect = null;
                }
            }
        }

        /// <summary>
        /// Reacts to a controllable toggling its selected state. The first matching component, in
        /// this order, picks the wording: ClassificationItem, ComboBox, DragAndDropItemDragger,
        /// SelfReviewType1Answer, SliderControl, Scrollbar, Draggable, then a generic message.
        /// Drag-type items put the status text before the item text; slider, scrollbar and generic
        /// items put it after.
        /// </summary>
        public void OnSelectedChangeEventHandler(IControllable target)
        {
            if (!enabled)
            {
                return;
            }

            StopVoice();

            // Selecting a classification item starts dragging; deselecting reports whether it
            // landed in a bin.
            if (target.gameObject.TryGetComponent(out ClassificationItem classificationItem))
            {
                IAccessible classificationItemAccessible = classificationItem.gameObject.GetComponent<IAccessible>();
                if (target.selected)
                {
                    Announce(classificationItemAccessible, GetAnnouncement("draggable_begin_dragging"));
                }
                else
                {
                    if (classificationItem.isInBin)
                    {
                        Announce(classificationItemAccessible, GetAnnouncement("classification_item_end_dragging_in_bin"));
                    }
                    else
                    {
                        Announce(classificationItemAccessible, GetAnnouncement("classification_item_end_dragging_not_in_bin"));
                    }
                }
            }
            else if (target.gameObject.TryGetComponent(out ComboBox comboBox))
            {
                IAccessible comboBoxAccessible = comboBox.gameObject.GetComponent<IAccessible>();
                if (target.selected)
                {
                    Announce(comboBoxAccessible, GetAnnouncement("combobox_expanded"));
                }
                else
                {

                    // Copying the chosen option into the accessible value first makes the collapse
                    // announcement read the new choice.
                    if (comboBoxAccessible != null)
                    {
                        comboBoxAccessible.value = comboBox.selectedItem;
                    }

                    Announce(comboBoxAccessible, GetAnnouncement("combobox_collapsed"));
                }
            }
            else if (target.gameObject.TryGetComponent(out DragAndDropItemDragger dragAndDropItemDragger))
            {
                IAccessible dragAndDropItemDraggerAccessible = dragAndDropItemDragger.gameObject.GetComponent<IAccessible>();
                if (target.selected)
                {
                    Announce(dragAndDropItemDraggerAccessible, GetAnnouncement("draggable_begin_dragging"));
                }
                else
                {
                    // Release wording depends on whether the dragger still has a drop target.
                    if (dragAndDropItemDragger.currentDropTarget != null)
                    {
                        Announce(dragAndDropItemDraggerAccessible, GetAnnouncement("drag_and_drop_dragger_end_dragging_in_drop_target"));
                    }
                    else
                    {
                        Announce(dragAndDropItemDraggerAccessible, GetAnnouncement("drag_and_drop_dragger_end_dragging_not_in_drop_target"));
                    }
                }
            }
            else if (target.gameObject.TryGetComponent(out SelfReviewType1Answer selfReviewType1Answer))
            {
                var selfReviewType1AnswerAccessible = selfReviewType1Answer.gameObject.GetComponent<IAccessible>();
                if (target.selected)
                {
                    Announce(selfReviewType1AnswerAccessible, GetAnnouncement("draggable_begin_dragging"));
                }
                else
                {
                    // On release, answers report whether they went back into the answer pool.
                    if (selfReviewType1Answer.isInAnswerPool)
                    {
                        Announce(selfReviewType1AnswerAccessible, GetAnnouncement("self_review_type_one_answer_end_dragging_in_answer_pool"));
                    }
                    else
                    {
                        Announce(selfReviewType1AnswerAccessible, GetAnnouncement("self_review_type_one_answer_end_dragging_not_in_answer_pool"));
                    }
                }
            }
            else if (target.gameObject.TryGetComponent(out SliderControl sliderControl))
            {
                var sliderControlAccessible = sliderControl.gameObject.GetComponent<IAccessible>();
                if (target.selected)
                {
                    Announce(sliderControlAccessible, null, GetAnnouncement("selected"));
                }
                else
                {
                    Announce(sliderControlAccessible, null, GetAnnouncement("unselected"));
                }
            }
            else if (target.gameObject.TryGetComponent(out Scrollbar scrollbar))
            {
                IAccessible scrollbarAccessible = scrollbar.gameObject.GetComponent<IAccessible>();
                if (target.selected)
                {
                    Announce(scrollbarAccessible, null, GetAnnouncement("selected"));
                }
                else
                {
                    // Releasing a scrollbar inside a ScrollPanel re-reads the panel's contents
                    // instead of speaking the unselected text.
                    if (scrollbar.gameObject.TryGetComponentInParent(out ScrollPanel scrollPanel))
                    {
                        AnnounceAllChildren(scrollPanel);
                    }
                    else
                    {
                        Announce(scrollbarAccessible, null, GetAnnouncement("unselected"));
                    }
                }
            }
            else if (target.gameObject.TryGetComponent(out Draggable draggable))
            {
                // Plain draggables get only the begin or end dragging text, with no item text.
                if (target.selected)
                {
                    AnnounceBeginDragging();
                }
                else
                {
                    AnnounceEndDragging();
                }
            }
            else
            {
                IAccessible accessibleComponent = target.gameObject.GetComponent<IAccessible>();

                if (target.selected)
                {
                    Announce(accessibleComponent, null, GetAnnouncement("selected"));
                }
                else
                {
                    Announce(accessibleComponent, null, GetAnnouncement("unselected"));
                }
            }
        }

        public void OnShowAllChangeEventHandler(bool showAll)
        {
        }

        /// <summary>
        /// Ignored while disabled, so data pushed before StartScreenReader is not kept;
        /// StartScreenReader's RequestUpdateData lets listeners send it again. The list reference
        /// is shared with MouseTracking, then each node's label, value, hint, role, frame and state
        /// are rewritten.
        /// </summary>
        public void OnControllableSetDataChangeHandler(List<IControllable> controllables, AccessibilityHierarchy accessibilityHierarchy)
        {
            if (enabled)
            {
                _controllables = controllables;
                _accessibilityHierarchy = accessibilityHierarchy;
                _mouseTrackingComponent.controllables = _controllables;

                SetAccessibilityNodeData(controllables);
            }
        }

        /// <summary>
        /// Says what a dragged item is over, using the drop target that matches its component type.
        /// When no target is under it, only the generic dragging text is spoken.
        /// </summary>
        public void OnDragEventHandler(IControllable target)
        {
            // Static, so it captures no instance state. It scans active objects of type T in no
            // set order and returns the first whose RectTransform Contains the center of
            // target.rect, or null. With overlapping candidates, which one wins is not fixed by
            // any ordering here.
            static T GetTargetObjectInScreenStackAtRect<T>(IControllable target) where T : Component
            {
                foreach (T candidate in FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                {
                    if (candidate.gameObject != null && candidate.gameObject.TryGetComponent(out RectTransform rectTransform))
                    {
                        if (rectTransform.Contains(target.rect.center))
                        {
                            return candidate;
                        }
                    }
                }

                return default(T);
            }

            if (enabled)
            {
                if (target.gameObject.TryGetComponent(out ClassificationItem classificationItem))
                {
                    StopVoice();

                    ClassificationBin classificationBin = GetTargetObjectInScreenStackAtRect<ClassificationBin>(target);

                    if (classificationBin != null)
                    {
                        // GetComponentInChildren also checks the bin's own GameObject before its
                        // children.
                        IAccessible classificationBinAccessible = classificationBin.gameObject.GetComponentInChildren<IAccessible>();

                        string textToRead = GetAnnouncement("classification_item_over_bin");
                        if (classificationBinAccessible != null)
                        {
                            textToRead = textToRead.Join(classificationBinAccessible.ToString(), textToReadSeparator);
                        }

                        Announce(textToRead);
                    }
                    else
                    {
                        AnnounceDragging();
                    }
                }
                else if (target.gameObject.TryGetComponent(out DragAndDropItemDragger dragAndDropItemDragger))
                {
                    StopVoice();

                    DragAndDropItemDropTarget dropTarget = GetTargetObjectInScreenStackAtRect<DragAndDropItemDropTarget>(target);

                    if (dropTarget != null)
                    {
                        string textToRead = GetAnnouncement("drag_and_drop_dragger_over_drop_target");

                        if (dropTarget.gameObject.TryGetComponent(out IAccessible dropTargetAccessible))
                        {
                            textToRead = textToRead.Join(dropTargetAccessible.ToString(), textToReadSeparator);
                        }

                        Announce(textToRead);
                    }
                    else
                    {
                        AnnounceDragging();
                    }
                }
                else if (target.gameObject.TryGetComponent(out SelfReviewType1Answer selfReplySelfReviewType1Answer))
                {
                    StopVoice();

                    SelfReviewType1Question selfReplySelfReviewType1Question =
                        GetTargetObjectInScreenStackAtRect<SelfReviewType1Question>(target);

                    if (selfReplySelfReviewType1Question != null)
                    {
                        string textToRead = GetAnnouncement("self_review_type_one_answer_over_question");

                        if (selfReplySelfReviewType1Question.gameObject.TryGetComponent(
                            out IAccessible selfReplySelfReviewType1QuestionAccessible))
                        {
                            textToRead =
                                textToRead.Join(selfReplySelfReviewType1QuestionAccessible.ToString(),
                                    textToReadSeparator);
                        }

                        Announce(textToRead);
                    }
                    else
                    {
                        AnnounceDragging();
                    }
                }
                else if (target.gameObject.TryGetComponent(out StepSequenceItem stepSequenceItem))
                {
                    StopVoice();

                    // Example: dragging B between A and C gives the after text, A's text, the
                    // before text, then C's text. At the start of the sequence A is replaced by
                    // the "none" text, and at the end C is.
                    StepSequenceItem itemAfterThis = stepSequenceItem.GetItemAfterThis();
                    StepSequenceItem itemBeforeThis = stepSequenceItem.GetItemBeforeThis();

                    string textToRead = "";
                    if (itemBeforeThis != null)
                    {
                        textToRead = textToRead.Join(GetAnnouncement("step_sequence_after"), textToReadSeparator);
                        textToRead = textToRead.Join(itemBeforeThis.gameObject.GetComponent<IAccessible>().ToString(),
                            textToReadSeparator);
                    }
                    else
                    {
                        textToRead = textToRead.Join(GetAnnouncement("step_sequence_after"), textToReadSeparator);
                        textToRead = textToRead.Join(GetAnnouncement("step_sequence_none"), textToReadSeparator);
                    }

                    if (itemAfterThis != null)
                    {
                        textToRead = textToRead.Join(GetAnnouncement("step_sequence_before"), textToReadSeparator);
                        textToRead = textToRead.Join(itemAfterThis.gameObject.GetComponent<IAccessible>().ToString(),
                            textToReadSeparator);
                    }
                    else
                    {
                        textToRead = textToRead.Join(GetAnnouncement("step_sequence_before"), textToReadSeparator);
                        textToRead = textToRead.Join(GetAnnouncement("step_sequence_none"), textToReadSeparator);
                    }

                    Announce(textToRead);
                }
                else if (target.gameObject.TryGetComponent(out SliderControl sliderControl))
                {
                    StopVoice();

                    // Slider and scrollbar drags read the control's IAccessible text on each drag
                    // event.
                    if (sliderControl.gameObject.TryGetComponent(out IAccessible sliderControlAccessible))
                    {
                        Announce(sliderControlAccessible);
                    }
                    else
                    {
                        AnnounceDragging();
                    }
                }
                else if (target.gameObject.TryGetComponent(out Scrollbar scrollbar))
                {
                    StopVoice();

                    if (scrollbar.gameObject.TryGetComponent(out IAccessible scrollbarAccessible))
                    {
                        Announce(scrollbarAccessible);
                    }
                    else
                    {
                        AnnounceDragging();
                    }
                }
                else
                {
                    // Other dragged objects only get the dragging text.
                    StopVoice();
                    AnnounceDragging();
                }
            }
        }

        /// <summary>
        /// Reads the highlighted option and its position. Example: options Red, Green, Blue with
        /// itemIndex 1 gives "Green", the separator, then 2, the of_word text and 3. An index
        /// outside 0 to Count − 1 speaks nothing.
        /// </summary>
        public void OnComboBoxListItemChangeEventHandler(IControllable target)
        {
            if (!enabled)
            {
                return;
            }

            if (target.gameObject.TryGetComponent(out ComboBox comboBox))
            {
                if (target.itemIndex >= 0 && target.itemIndex < comboBox.options.Count)
                {
                    Announce(comboBox.options[target.itemIndex] + textToReadSeparator + (target.itemIndex + 1).ToString() + " " + GetAnnouncement("of_word") + " " + comboBox.options.Count.ToString());
                }
            }
        }

        /// <summary>
        /// Raises OnFocusChange only when it has subscribers.
        /// </summary>
        private void DispatchOnFocusChange(IControllable controllable)
        {
            if (OnFocusChange != null)
            {
                OnFocusChange(controllable);
            }
        }

        /// <summary>
        /// Raises OnRequestUpdateData only when it has subscribers.
        /// </summary>
        private void DispatchOnRequestUpdateData()
        {
            if (OnRequestUpdateData != null)
            {
                OnRequestUpdateData();
            }
        }

        /// <summary>
        /// Returns null when nobody has subscribed.
        /// </summary>
        private IControllable DispatchOnRequestGetControllableFromCurrentlySelectedGameObject()
        {
            if (OnRequestGetControllableFromCurrentlySelectedGameObject != null)
            {
                return OnRequestGetControllableFromCurrentlySelectedGameObject();
            }
            return null;
        }

        /// <summary>
        /// True when the controllable's BranchLink has XML whose parent's interaction_type
        /// attribute passes IsFlipType. For such items, hover and focus handling only move the
        /// focus frame.
        /// </summary>
        private bool IsHandledByPicflip(IControllable controllableComponent)
        {
            if (controllableComponent != null && controllableComponent.gameObject != null &&
                controllableComponent.gameObject.TryGetComponent(out BranchLink branchLinkComponent) && branchLinkComponent.xml != null &&
                branchLinkComponent.xml.ParentNode != null &&
                branchLinkComponent.xml.ParentNode.GetString("@interaction_type").IsFlipType())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing while disabled.
        /// </summary>
        private void RequestUpdateData()
        {
            if (enabled)
            {
                DispatchOnRequestUpdateData();
            }
        }

        private XmlNode _fullThemeXml;
        /// <summary>
        /// Full theme XML; within this class it is only checked for presence in VerifyDependencies,
        /// and the protected getter is open to subclasses.
        /// </summary>
        public XmlNode fullThemeXml
        {
            protected get { return _fullThemeXml; }
            set { _fullThemeXml = value; }
        }

        private XmlNode _localThemeXml;
        /// <summary>
        /// Every theme string is read from this node, so it must be set before anything is
        /// announced. Setting it also reloads the shared static separator from
        /// announcements/separator/display_text, so the static GetTextToSay and every instance use
        /// that value from then on.
        /// </summary>
        public XmlNode localThemeXml
        {
            protected get { return _localThemeXml; }
            set
            {
                _localThemeXml = value;
                _textToReadSeparator = _localThemeXml.GetString("announcements/separator/display_text");
            }
        }

        private string _languageCode;
        /// <summary>
        /// Write-only; VerifyDependencies requires it to have been set.
        /// </summary>
        public string languageCode
        {
            set { _languageCode = value; }
        }

        /// <summary>
        /// Virtual so subclasses can add checks; called once from Start.
        /// </summary>
        protected virtual void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_languageCode != null, "_languageCode is not null");
        }

        /// <summary>
        /// Replaced as a whole by OnControllableSetDataChangeHandler; whole-page reads take a
        /// snapshot with ToList.
        /// </summary>
        private AccessibilityHierarchy _accessibilityHierarchy = new AccessibilityHierarchy();

        /// <summary>
        /// Rewrites the accessibility node of each controllable in the list from that
        /// controllable's components.
        /// </summary>
        private void SetAccessibilityNodeData(List<IControllable> controllables)
        {
            // Chooses label, value, hint and role by the first matching case: a Link-type
            // controllable, any IAccessible, a ButtonBase, or none of these. Hint and value stay
            // empty except in the IAccessible and text-field link cases.
            void SetAccessibilityNodeData(IControllable controllable)
            {
                string hint = "";
                string label = "";
                string value = "";
                AccessibilityRole role;

                if (controllable != null && controllable.gameObject != null)
                {
                    if (controllable.type == IControllable.Type.Link)
                    {
                        // For a link inside a text field, the label is the glossary-link or link
                        // type text, and the value is the link text found at the controllable's
                        // rect center. A link without a TextFieldBase keeps an empty label.
                        if (controllable.gameObject.TryGetComponent(out TextFieldBase textField))
                        {
                            if (textField.linksAreForGlossary)
                            {
                                label = IAccessible.ObjectType.GlossaryLink.GetThemedText(localThemeXml.SelectSingleNode("object_types"));
                            }
                            else
                            {
                                label = IAccessible.ObjectType.Link.GetThemedText(localThemeXml.SelectSingleNode("object_types"));
                            }

                            value = textField.GetLinkText(controllable.rect.center);
                        }

                        role = IAccessible.ObjectType.Link.ToAccessibilityRole();
                    }
                    else if (controllable.gameObject.TryGetComponent(out IAccessible accessibleComponent))
                    {
                        // Trimmed so stray whitespace around theme or component text does not
                        // reach the spoken string.
                        hint = accessibleComponent.hint.Trim();
                        label = accessibleComponent.label.Trim();
                        value = accessibleComponent.value.Trim();
                        role = accessibleComponent.objectType.ToAccessibilityRole();
                    }
                    else if (controllable.HasValidComponent<ButtonBase>())
                    {
                        // Buttons without an IAccessible are labelled from their XML tooltip text.
                        label = controllable.gameObject.GetComponent<ButtonBase>().xml.GetString("tooltip_text").CleanUp(false);
                        role = AccessibilityRole.Button;
                    }
                    else
                    {
                        label = null;
                        role = AccessibilityRole.None;
                    }
                }
                else
                {
                    label = null;
                    role = AccessibilityRole.None;
                }

                // Controllables without a node are skipped. The frame is copied so the focus frame
                // and announce-all reading can draw around the item.
                if (controllable != null && controllable.accessibilityNode != null)
                {
                    AccessibilityNode accessibilityNode = controllable.accessibilityNode;

                    accessibilityNode.hint = hint;
                    accessibilityNode.label = label;
                    accessibilityNode.value = value;
                    accessibilityNode.frame = controllable.frame;
                    accessibilityNode.role = role;
                    // The node's state follows the controllable's selected flag.
                    if (controllable.selected)
                    {
                        accessibilityNode.state = AccessibilityState.Selected;
                    }
                    else
                    {
                        accessibilityNode.state = AccessibilityState.None;
                    }
                }
            }

            foreach (IControllable controllable in controllables)
            {
                SetAccessibilityNodeData(controllable);
            }
        }

        /// <summary>
        /// Picks the lead-in for reading a container from its runtime type, checked in the order
        /// shown. Unlisted types and ScrollPanel give null.
        /// </summary>
        private string GetInitialMessage(MonoBehaviour monoBehaviour)
        {
            string initialMessage = null;

            if (monoBehaviour != null)
            {
                if (monoBehaviour is Window)
                {
                    initialMessage = GetAnnouncement("window_opened");
                }
                else if (monoBehaviour is TableOfContents)
                {
                    initialMessage = GetAnnouncement("displaying_table_of_contents");
                }
                else if (monoBehaviour is Page)
                {
                    // A Page is described by its first child PagePresenterBase; if there is none,
                    // the recursive call gets null and returns null.
                    return GetInitialMessage(monoBehaviour.gameObject.GetComponentInChildren<PagePresenterBase>());
                }
                else if (monoBehaviour is PagePresenterBase pagePresenter)
                {
                    if (pagePresenter != null)
                    {
                        // Inside a branch popup, the first part adds the branch-window text and
                        // the parent node's title, if there is one. More than one content node
                        // adds branch_part with the part number, and the page text always follows.
                        // Example: part 2 of three content nodes gives branch_part followed by 2,
                        // then the displaying-page text.
                        if (pagePresenter.gameObject.TryGetComponentInParent(out PageBranchPopup pageBranchPopup))
                        {
                            if (pageBranchPopup.currentBranchPartNumber == 1)
                            {
                                initialMessage = GetAnnouncement("displaying_branch_window");

                                if (pagePresenter.xml.ParentNode.GetString("title") != "")
                                {
                                    initialMessage = initialMessage.Join(GetAnnouncement("window_title"), textToReadSeparator);
                                    initialMessage = initialMessage.Join(pagePresenter.xml.ParentNode.GetString("title"), textToReadSeparator);
                                }
                            }

                            // Add branch part
                            if (pageBranchPopup.currentContent.ParentNode.SelectNodes("content").Count > 1)
                            {
                                initialMessage = initialMessage.Join(GetAnnouncement("branch_part") + " " + pageBranchPopup.currentBranchPartNumber.ToString(), textToReadSeparator);
                            }

                            initialMessage = initialMessage.Join(GetAnnouncement("displaying_page"), textToReadSeparator);
                        }
                        else if (pagePresenter.gameObject.TryGetComponentInParent(out PageBranchZonepopPopup pageBranchZonepopPopup))
                        {
                            initialMessage = GetAnnouncement("displaying_popup");
                        }
                        else if (pagePresenter.gameObject.TryGetComponentInParent(out TitlePage titlePage))
                        {
                            initialMessage = GetAnnouncement("displaying_page");
                        }
                        else if (pagePresenter.gameObject.TryGetComponentInParent(out SelfReviewType1Page selfReplyType1Page))
                        {
                            initialMessage = GetAnnouncement("displaying_page");

                            if (pagePresenter.xml.GetString("header/title") != "")
                            {
                                initialMessage = initialMessage.Join(GetAnnouncement("page_title"), textToReadSeparator);
                                initialMessage = initialMessage.Join(pagePresenter.xml.GetString("header/title"), textToReadSeparator);
                            }
                        }
                        else if (pagePresenter.gameObject.TryGetComponentInParent(out SelfReviewType2Page selfReviewType2Page))
                        {
                            // Type 2 self-review pages announce only on the first question and
                            // before all questions are answered; otherwise there is no lead-in.
                            if (!selfReviewType2Page.allQuestionsAnswered && selfReviewType2Page.isFirstQuestion)
                            {
                                initialMessage = GetAnnouncement("displaying_page");

                                if (pagePresenter.xml.GetString("header/title") != "")
                                {
                                    initialMessage = initialMessage.Join(GetAnnouncement("page_title"), textToReadSeparator);
                                    initialMessage = initialMessage.Join(pagePresenter.xml.GetString("header/title"), textToReadSeparator);
                                }
                            }
                        }
                        else
                        {
                            // Ordinary pages use the title element directly under the presenter's
                            // XML, unlike self-review type 1, which uses header/title.
                            initialMessage = GetAnnouncement("displaying_page");

                            if (pagePresenter.xml.GetString("title") != "")
                            {
                                initialMessage = initialMessage.Join(GetAnnouncement("page_title"), textToReadSeparator);
                                initialMessage = initialMessage.Join(pagePresenter.xml.GetString("title"), textToReadSeparator);
                            }
                        }
                    }
                }
                else if (monoBehaviour is ScrollPanel scrollPanel)
                {
                }
                else if (monoBehaviour is InlineQuestions inlineQuestions)
                {
                    initialMessage = GetAnnouncement("displaying_inline_question");
                }
            }

            return initialMessage;
        }

        /// <summary>
        /// Any non-null container gets the display_complete text as its closing message; null gets
        /// none.
        /// </summary>
        private string GetFinalMessage(MonoBehaviour monoBehaviour)
        {
            string finalMessage = null;

            if (monoBehaviour != null)
            {
                finalMessage = GetAnnouncement("display_complete");
            }

            return finalMessage;
        }

        /// <summary>
        /// The themed role text is looked up under the roles node of the local theme.
        /// </summary>
        private string GetTextToSay(AccessibilityNode accessibilityNode)
        {
            return GetTextToSay(accessibilityNode.label, accessibilityNode.value, accessibilityNode.role.GetThemedText(localThemeXml.SelectSingleNode("roles")), accessibilityNode.hint);
        }

        /// <summary>
        /// Public and static so other code can build the same text. Joins label, value and hint in
        /// that order with the shared separator and trims the result.
        /// </summary>
        static public string GetTextToSay(string label, string value, string roleText, string hint)
        {
            return "".Join(label, textToReadSeparator).Join(value, textToReadSeparator).Join(hint, textToReadSeparator).Trim();
        }

        /// <summary>
        /// Example: "window_closed" reads announcements/window_closed/display_text from the local
        /// theme.
        /// </summary>
        private string GetAnnouncement(string name)
        {
            return localThemeXml.GetString("announcements/" + name + "/display_text");
        }

        /// <summary>
        /// Shared by reference with MouseTracking after each data update; the AnnounceNext searches
        /// copy it before reversing.
        /// </summary>
        private List<IControllable> _controllables = new List<IControllable>();

        /// <summary>
        /// Static and shared by all instances; holds this default until a localThemeXml assignment
        /// replaces it.
        /// </summary>
        private static string _textToReadSeparator = " — ";

        private static string textToReadSeparator
        {
            get { return _textToReadSeparator; }
        }


        /// <summary>
        /// Draws around whatever is being read; setting rect to null hides it.
        /// </summary>
        private FocusFrame _focusFrameComponent;

        /// <summary>
        /// Focus as last reported by focus events, navigation or the selection lookup.
        /// </summary>
        private IControllable _currentlyFocusedControllable;
        /// <summary>
        /// Starting point for the next AnnounceNext or AnnounceNextLink search.
        /// </summary>
        private IControllable _lastItemAnnounced;

        private bool _mouseTracking;

        /// <summary>
        /// Enables or disables the MouseTracking component. The on or off text is spoken only when
        /// the value actually changes and the reader is enabled.
        /// </summary>
        public bool mouseTracking
        {
            get { return _mouseTracking; }
            set
            {
                if (_mouseTracking != value)
                {
                    _mouseTracking = value;
                    _mouseTrackingComponent.enabled = _mouseTracking;
                    if (enabled)
                    {
                        if (_mouseTracking)
                        {
                            StopVoice();
                            Announce(localThemeXml.GetString("screen_reader/mouse_tracking_on/display_text"));
                        }
                        else
                        {
                            StopVoice();
                            Announce(localThemeXml.GetString("screen_reader/mouse_tracking_off/display_text"));
                        }
                    }
                }
            }
        }


        private float _speakingRate = 1.5f;

        /// <summary>
        /// Stored clamped to 0.1–10, but the change test compares against the unclamped value.
        /// Example: setting 20 stores 10; setting 20 again still differs from 10, so it is clamped
        /// and announced once more.
        /// </summary>
        public float speakingRate
        {
            get { return _speakingRate; }
            set
            {
                if (_speakingRate != value)
                {
                    _speakingRate = Mathf.Clamp(value, 0.1f, 10.0f);
                    if (enabled)
                    {
                        Announce(localThemeXml.GetString("screen_reader/speaking_rate/display_text") + " " + _speakingRate.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Static singleton assigned in Awake.
        /// </summary>
        private static ScreenReader _instance;

        public static ScreenReader Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Set by GoToNextIfAnnouncing while a sequence is tracked.
        /// </summary>
        private bool _continueToNext;

        /// <summary>
        /// Hover reporter added in Awake; enabled only through mouseTracking.
        /// </summary>
        private MouseTracking _mouseTrackingComponent;


        /// <summary>
        /// Static, so one announce-all handle is shared by every ScreenReader instance. It is
        /// non-null while a sequence, or the delay wrapper of AnnounceAllInteractionInstructions,
        /// is tracked.
        /// </summary>
        static private Coroutine _announceAll = null;
    }
}
