/*
 * Arranges answer objects already parented under it into a grid once ArrangeItems is called. It
 * first sorts the children by answer text, then distributes them in order across three fixed-width
 * vertical columns that sit side by side under a horizontal layout group. Theme XML and
 * instruction text must be assigned before Start, where contracts check them. A CanvasGroup lets
 * the whole container be made non-interactive. On request it creates an interaction-instruction
 * marker pointing at its upper-left edge.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.UserInterface.Panels;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Data;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.Settings;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Uss;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.XmlPusher;

namespace Zalnonex.Platform.PageContentObjects
{
    public class SelfReviewType1AnswerContainer : MonoBehaviour, IThemed, IInstructable, IDisablable
    {
        // constants
        private const float GRID_SPACING = 20f;
        /// <summary>
        /// Fixed column count; both the number of columns and the per-column quota derive from it.
        /// </summary>
        private const int ITEM_COLUMN_COUNT = 3;

        // private members
        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;
        /// <summary>
        /// Null fails the contract in Start; an empty string means no instruction is produced.
        /// </summary>
        private string _interactionInstructions;
        private RectTransform _rectTransformComponent;
        private CanvasGroup _canvasGroupComponent;

        // public members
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

        public string interactionInstructions
        {
            set { _interactionInstructions = value; }
        }

        private void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            // These checks run in Start, so the setters must be called before Start runs.
            Contract.Requires(_interactionInstructions != null, "_interactionInstructions is not null");
        }

        private void Awake() 
        {
            _rectTransformComponent = gameObject.AddComponent<RectTransform>();

            // Stretch anchors fill the parent; the top-left pivot anchors content from the top
            // edge.
            _rectTransformComponent.anchorMin = new Vector2(0f, 0f);
            _rectTransformComponent.anchorMax = new Vector2(1f, 1f);
            _rectTransformComponent.pivot = new Vector2(0f, 1f);

            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
        }

        private void Start()
        {
            VerifyDependencies();
        }

        public void ArrangeItems()
        {
            ArrangeItems(gameObject);
        }

        private void ArrangeItems(GameObject answersContainer)  // create columns
        {
            // Sorting must come first, since reparenting takes children in their current sibling
            // order starting at index 0.
            SortAnswers(answersContainer);  // sort answers A-z before splitting into 3 columns
            
            HorizontalLayoutGroup horizontalLayout = answersContainer.AddComponent<HorizontalLayoutGroup>();
            horizontalLayout.spacing = GRID_SPACING;
            horizontalLayout.childAlignment = TextAnchor.UpperCenter;
            horizontalLayout.childForceExpandWidth = false;
            horizontalLayout.childForceExpandHeight = false;

            // Counted before the columns are added, so the new columns are not mistaken for
            // answers.
            int answerCount = answersContainer.transform.childCount;
            int columnCount = ITEM_COLUMN_COUNT;
            
            // create all columns first, before reparenting
            GameObject[] columns = new GameObject[columnCount];
            for(int columnNumber = 0 ; columnNumber < columnCount ; columnNumber++) // set up columns and place in array
            {
                GameObject column = MakeContainerColumn();
                column.transform.SetParent(answersContainer.transform, false);
                columns[columnNumber] = column;
            }

            // Rounding up keeps every answer within three columns; e.g. 7 answers give 3 per
            // column, filled 3, 3, 1, and 2 answers give 1, 1, 0.
            int itemsPerColumn = Mathf.CeilToInt((float)answerCount / (float)ITEM_COLUMN_COUNT);
            int currentColumn = 0;

            for(int i = 0; i < answerCount; i++)    // reparent answers into columns
            {
                // Index 0 is always the next answer, because each move removes it and the columns
                // were appended after all answers.
                answersContainer.transform.GetChild(0).transform.SetParent(columns[currentColumn].transform, false);
                
                // A column is left once it holds exactly the quota; since answerCount is at most
                // three times the quota, currentColumn never passes the last column. With zero
                // answers the loop does not run and three empty columns remain.
                if(columns[currentColumn].transform.childCount == itemsPerColumn) 
                {
                    currentColumn++;
                }
            }
        }

        private GameObject MakeContainerColumn()
        {
            GameObject columnContainer = new GameObject("AnswersContainerColumn");

            StaticVerticalLayoutGroup verticalLayout = columnContainer.AddComponent<StaticVerticalLayoutGroup>();
            verticalLayout.spacing = GRID_SPACING;
            verticalLayout.childAlignment = TextAnchor.UpperCenter;
            // Answers are stretched to the column width but keep their own heights.
            verticalLayout.childForceExpandWidth = true;
            verticalLayout.childForceExpandHeight = false;

            LayoutElement layoutElement = columnContainer.AddComponent<LayoutElement>();
            // Three columns plus two 20-unit gaps give a preferred row width of 940.
            layoutElement.preferredWidth = 300;

            return columnContainer;
        }

        private void SortAnswers(GameObject answersContainer)   // sort alphabetically
        {
            // string.CompareTo uses a culture-sensitive comparison; a pair in which either object
            // lacks an answer component compares equal.
            int AnswerTextAlphabeticalComparer(GameObject a, GameObject b)
            {
                SelfReviewType1Answer a1 = a.GetComponent<SelfReviewType1Answer>();
                SelfReviewType1Answer a2 = b.GetComponent<SelfReviewType1Answer>();

                if(a1 != null && a2 != null)
                {
                    return a1.answerText.CompareTo(a2.answerText);
                }

                return 0;
            }

            answersContainer.SortChildOrder(AnswerTextAlphabeticalComparer);
        }

        public void DisableInteractivity()
        {
            // Turning off both raycast blocking and interactable stops pointer hits and input on
            // every child.
            _canvasGroupComponent.blocksRaycasts = false;
            _canvasGroupComponent.interactable = false;
        }

        public bool requiresInteractionIcon
        {
            get { return true; }
        }

        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();

            string captionText = _interactionInstructions;

            // An empty caption yields an empty list, so no marker is created.
            if (captionText != "")
            {
                int direction = 8;

                Vector2 pointTo;
                pointTo.x = _rectTransformComponent.GetWorldRect().min.x;
                // Points at the container's left edge, an eighth of its height below the top; e.g.
                // a world rect spanning y 0 to 400 gives y = 350.
                pointTo.y = _rectTransformComponent.GetWorldRect().max.y - _rectTransformComponent.GetWorldRect().height * 0.125f;

                GameObject instructionsObject = new GameObject();
                instructionsObject.transform.SetParent(gameObject.transform, false);
                InteractionInstruction interactionInstruction = instructionsObject.AddComponent<InteractionInstruction>();
                interactionInstruction.fullThemeXml = fullThemeXml;
                // The instruction's local theme is looked up in the full theme, not this
                // container's local theme.
                interactionInstruction.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
                interactionInstruction.caption = captionText;
                interactionInstruction.pointTo = pointTo;
                interactionInstruction.direction = direction;
                interactionInstruction.flags = InteractionInstruction.Flags.Normal;
                interactionInstructions.Add(interactionInstruction);
            }

            // The list holds at most one instruction.
            return interactionInstructions;
        }
    }
}
