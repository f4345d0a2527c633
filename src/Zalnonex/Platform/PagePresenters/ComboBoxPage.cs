/*
 * Builds a page of dropdown and text-input fields laid over the first loaded graphic and grades
 * them against a limited number of attempts. Start processes the page XML: the "combo" node
 * supplies the attempt limit and the first media object becomes the host graphic. Once all items
 * are ready, one field is created per dropdown node and registered in _comboBoxItems, which
 * grading, answer display, locking and instructions all iterate. Each check consumes an attempt
 * and opens a remediation window. Dismissing that window completes the interaction once every
 * field is correct or no attempts remain.
 */
using System.Collections.Generic;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Windows;
using UnityEngine;
using System.Xml;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PagePresenters
{
    public class ComboBoxPage : PagePresenterBase
    {
        /// <summary>
        /// Object created for the first "media" node; every field is parented to its scaled
        /// container, and without it no fields are created at all.
        /// </summary>
        private GameObject _firstGraphic;

        /// <summary>
        /// Flag to indicate if the user has successfully completed this interaction.
        /// </summary>
        private bool _passed;

        /// <summary>
        /// Number of times the user may still check the answers
        /// </summary>
        private int _numberOfTriesRemaining;

        /// <summary>
        /// Fields in creation order; filled only in AllItemsReadyToDisplay, so it is empty until
        /// then.
        /// </summary>
        private List<ComboBoxItem> _comboBoxItems;
        protected override void Start()
        {
            base.Start();

            _passed = false;

            _comboBoxItems = new List<ComboBoxItem>();

            // The true argument is passed on to the base processing; PreProcessNode and
            // PostProcessNode below are its per-node hooks.
            ProcessXml(xml, true);
        }

        protected override bool PreProcessNode(XmlNode child)
        {
            if (child.LocalName == "combo")
            {
                // A missing attribute gives int.MaxValue, which the per-check decrement never
                // brings to zero in practice, so grading ends only when every field is correct.
                _numberOfTriesRemaining = child.GetInt("@numberOfTries", int.MaxValue);

                // Returns true only for the "combo" node and false for every other node.
                return true;
            }

            return false;
        }

        protected override void PostProcessNode(XmlNode child, GameObject currentObject)
        {
            // Only the first media object that was actually created is kept; later ones are
            // ignored.
            if (child.LocalName == "media" && currentObject != null && _firstGraphic == null)
            {
                _firstGraphic = currentObject;
            }
        }

        protected override void AllItemsReadyToDisplay()
        {
            if (_firstGraphic != null)
            {
                foreach (XmlNode node in xml.SelectNodes("combo/dropdowns/dropdown"))
                {
                    LoadedMedia mediaComponent = _firstGraphic.GetComponent<LoadedMedia>();

                    // A missing @type counts as "combo"; any type other than "combo" or "input" is
                    // skipped and gets no field.
                    if (node.GetString("@type", "combo") == "combo")
                    {
                        GameObject itemObject = new GameObject();
                        mediaComponent.AddToScaledContainer(itemObject);

                        // Fields live inside a scaled container, so this factor undoes its
                        // horizontal scale; a scale of 0.5 gives a factor of 2.
                        float unscalingFactor = 1f / mediaComponent.scaledContainerScale.x;

                        ComboBoxItemComboBox component = itemObject.AddComponent<ComboBoxItemComboBox>();
                        component.fullThemeXml = fullThemeXml;
                        component.localThemeXml = localThemeXml.SelectSingleNode("combo_box_page");
                        component.xml = node;
                        component.itemListXml = xml.SelectSingleNode("combo/list");
                        component.unscalingFactor = unscalingFactor;
                        // Any edit re-enables the check button, even after an earlier check
                        // disabled it.
                        component.OnValueChanged += OnValueChanged;

                        _comboBoxItems.Add(component);
                    }
                    else if (node.GetString("@type") == "input")
                    {
                        GameObject itemObject = new GameObject();
                        mediaComponent.AddToScaledContainer(itemObject);

                        float unscalingFactor = 1f / mediaComponent.scaledContainerScale.x;

                        ComboBoxItemInputBox component = itemObject.AddComponent<ComboBoxItemInputBox>();
                        component.fullThemeXml = fullThemeXml;
                        component.localThemeXml = localThemeXml.SelectSingleNode("combo_box_page");
                        component.xml = node;
                        component.itemListXml = xml.SelectSingleNode("combo/list");
                        component.unscalingFactor = unscalingFactor;
                        component.OnValueChanged += OnValueChanged;

                        _comboBoxItems.Add(component);
                    }
                }
            }

            // to start with, show the answer buttons disabled
            ShowButton(InteractionButtonMessage.Types.ShowAnswers);
            // Show answers stays disabled until an attempt limit runs out; check answers waits for
            // AllItemsDisplayed.
            DisableButton(InteractionButtonMessage.Types.ShowAnswers);

            ShowButton(InteractionButtonMessage.Types.CheckAnswers);
            DisableButton(InteractionButtonMessage.Types.CheckAnswers);

            base.AllItemsReadyToDisplay();
        }

        protected override void AllItemsDisplayed()
        {
            // all the items on the page is ready. enable the check answers button
            EnableButton(InteractionButtonMessage.Types.CheckAnswers);

            base.AllItemsDisplayed();
        }

        protected override void OnClickCheckAnswers(ButtonBase target)
        {
            CheckAnswers();
        }

        protected override void OnClickShowAnswers(ButtonBase target)
        {
            ShowAnswer();
        }

        protected override void OnClickShowMyAnswers(ButtonBase target)
        {
            ShowMyAnswer();
        }

        private void OnValueChanged(ComboBoxItem target)
        {
            EnableButton(InteractionButtonMessage.Types.CheckAnswers);
        }

        private void CheckAnswers()
        {
            // The attempt is used before grading; with numberOfTries="3" the third check ends the
            // interaction whatever the result.
            _numberOfTriesRemaining--;

            // Check and mark dropdowns
            int numberCorrect = CheckAndMarkDropdowns();

            // If they get all items correct, or are out of tries, then process the end result
            if (numberCorrect >= totalNumberOfComboBoxItemsToConsider || _numberOfTriesRemaining <= 0)
            {
                // The second pass runs only at the end, so items can apply their final marking. If
                // there are no fields, 0 of 0 counts as all correct and the first check ends the
                // interaction.
                CheckAndMarkDropdowns(finalRemediation:true);
                DisableInteractivity();

                // Set both on full success and on running out of attempts, so it means finished
                // rather than all correct.
                _passed = true;

                DisableButton(InteractionButtonMessage.Types.CheckAnswers);
            }

            // Show remediation panel
            ShowRemediation(totalNumberOfComboBoxItemsToConsider, numberCorrect);
        }

        private int CheckAndMarkDropdowns(bool finalRemediation = false)
        {
            int result = 0;

            foreach (ComboBoxItem item in _comboBoxItems)
            {
                if (item.CheckAnswers(finalRemediation))
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Used to create the counter/total in the remediation panel
        /// </summary>
        private int totalNumberOfComboBoxItemsToConsider
        {
            get
            {
                return _comboBoxItems.Count;
            }
        }

        #region Remediation methods
        private void ShowRemediation(int totalNumber, int numberCorrect)
        {
            // instantiate a remediationwindow
            XmlNode remediationNode = localThemeXml.SelectSingleNode("combo_box_page/remediation");

            string title;
            // Yields the theme's "number correct" text, the count, the "of" word and the total,
            // for example 2 and 3.
            string message = remediationNode.GetString("number_correct/display_text") + " " + numberCorrect + " "
                + remediationNode.GetString("of_word/display_text") + " " + totalNumber;
            bool successful;

            if (numberCorrect >= totalNumber)
            {
                title = remediationNode.GetString("successful/header/display_text");
                successful = true;
            }
            else
            {
                title = remediationNode.GetString("unsuccessful/header/display_text");
                successful = false;
            }

            // add percentage to the message if they didn't get it right
            if (numberCorrect < totalNumber)
            {
                message += "\n"; // new line to separate the more details from the results so far

                // P1 formats the ratio as a percentage with one decimal, for example 2 of 3 gives
                // 66.7 %, with the exact form depending on the current culture.
                message += remediationNode.GetString("percentage/display_text") + " " + ((float)numberCorrect / (float)totalNumber).ToString("P1");

                // Choosing the handler here decides whether dismissal can unlock show answers:
                // only a run that was not all correct offers it.
                ShowRemediationWindow(title, message, successful, new System.Action<RemediationWindow>(OnDismissedRemediationWindowNotAllCorrect));
                return;
            }

            ShowRemediationWindow(title, message, successful, new System.Action<RemediationWindow>(OnDismissedRemediationWindow));
        }

        private void OnDismissedRemediationWindow(RemediationWindow target)
        {
            // The handler detaches itself from the window's OnDismissed event before acting on it.
            target.OnDismissed -= OnDismissedRemediationWindow;

            // Before the interaction has finished, dismissing only closes the window, so the user
            // can edit and check again.
            if (_passed)
            {
                DispatchInteractionComplete();
                DispatchShowInteractionInstructions(false);
            }
        }

        private void OnDismissedRemediationWindowNotAllCorrect(RemediationWindow target)
        {
            target.OnDismissed -= OnDismissedRemediationWindowNotAllCorrect;

            if (_passed)
            {
                // out of tries, so let the user look at the correct answers
                EnableButton(InteractionButtonMessage.Types.ShowAnswers);
                // Show answers becomes available only when attempts ran out with errors; a fully
                // correct result never enables it.
                DispatchInteractionComplete();
                DispatchShowInteractionInstructions(false);
            }
        }
        #endregion

        #region Button-related things
        /// <summary>
        /// Show answers and show my answers swap button visibility, so only one of the two is
        /// offered at a time.
        /// </summary>
        private void ShowAnswer()
        {
            // Hide show answers button
            HideButton(InteractionButtonMessage.Types.ShowAnswers);

            // Show show my answers button
            ShowButton(InteractionButtonMessage.Types.ShowMyAnswers);

            foreach (ComboBoxItem item in _comboBoxItems)
            {
                item.ShowAnswer();
            }
        }

        private void ShowMyAnswer()
        {
            // Hide show my answers button
            HideButton(InteractionButtonMessage.Types.ShowMyAnswers);

            // Show show answers button
            ShowButton(InteractionButtonMessage.Types.ShowAnswers);

            // Set dropdowns back to showing the users input
            foreach (ComboBoxItem item in _comboBoxItems)
            {
                item.ShowMyAnswer();
            }
        }

        /// <summary>
        /// Called once grading has finished, so the user can no longer change the graded answers.
        /// </summary>
        private void DisableInteractivity()
        {
            foreach (ComboBoxItem item in _comboBoxItems)
            {
                item.DisableInteractivity();
            }
        }
        #endregion

        #region Interaction instructions
        public override bool requiresInteractionIcon
        {
            get
            {
                return true;
            }
        }

        public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            List<InteractionInstruction> instructions = new List<InteractionInstruction>();

            // Once the page is completed, an empty list is returned.
            if (!completed)
            {
                // use the instructions of the first item that provides any
                bool foundItemInstructions = false;
                foreach (ComboBoxItem item in _comboBoxItems)
                {
                    List<InteractionInstruction> itemInstructions = item.GetInteractionInstructions(mainInstructionText);
                    if (itemInstructions.Count > 0)
                    {
                        instructions.AddRange(itemInstructions);
                        foundItemInstructions = true;
                        // Only the first field that returns any instructions is used; later fields
                        // are not queried.
                        break;
                    }
                }

                // otherwise fall back to the default instructions
                if (!foundItemInstructions)
                {
                    instructions.AddRange(GetDefaultInstructions(mainInstructionText));
                }
            }

            return instructions;
        }
        #endregion
    }
}
