/*
 * Base for a single answer control placed on a page at the x, y, width and height given in its
 * XML, with the control itself supplied by a subclass through the abstract members. Start
 * positions the item, has the subclass build its control, draws leader lines from the item toward
 * each leader point, loads hidden check and X mark images from the theme, and then signals ready.
 * CheckAnswers compares the subclass's selectedAnswer with correctValue and sets two mark flags.
 * The showMark setter turns these flags into mark visibility, control colors and an accessible
 * value. A value change clears the marks, a correct answer locks the item, and VerifyDependencies
 * requires itemListXml and unscalingFactor to be assigned.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.Utilities;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;


namespace Zalnonex.Platform.PageContentObjects
{
   public abstract class ComboBoxItem : PageContentObject, IInstructable, IDisablable
   {
      private XmlNode _itemListXml;
      /// <summary>
      /// Scales the leader line width and the mark size; reading it before assignment throws.
      /// </summary>
      private float? _unscalingFactor;
      /// <summary>
      /// Counts mark images still loading: it rises once per mark and falls as each one reports
      /// ready.
      /// </summary>
      private int _marksToLoad;
      private GameObject _checkMark;
      private GameObject _xMark;
      /// <summary>
      /// Holders made by AddLeaderLines, kept so that a rebuild can destroy the previous ones.
      /// </summary>
      private List<GameObject> _leaderLines;

      /// <summary>
      /// Result of the last check; at most one of the two flags is true, and both are cleared by
      /// ClearMarks.
      /// </summary>
      protected bool _markedAsCorrect;
      protected bool _markedAsIncorrect;

      /// <summary>
      /// Creates an input control to go into this ComboBoxItem.
      /// </summary>
      protected abstract void MakeInputControl();
      
      protected abstract bool allowInteractionInstructions { get; }
      protected abstract string selectedAnswer { get; }

      protected abstract void SetInputControlColors(Color borderColor, Color fillColor);
      protected abstract void SetInputInteractable(bool interactable);
      protected abstract void SetAccessibleValue();

      public abstract void ShowAnswer();
      public abstract void ShowMyAnswer();

      #region EVENTS
      public event System.Action<ComboBoxItem> OnValueChanged;
      #endregion

      #region CONFIGURABLES
      public XmlNode itemListXml
      {
         protected get { return _itemListXml; }
         set { _itemListXml = value; }
      }

      public float unscalingFactor
      {
         protected get { return _unscalingFactor.Value; }
         set { _unscalingFactor = value; }
      }
      #endregion
      
      protected override void VerifyDependencies()
      {
         base.VerifyDependencies();

         Contract.Requires(_itemListXml != null, "_itemListXml is not null");
         Contract.Requires(_unscalingFactor.HasValue, "_unscalingFactor is not null");
      }

      protected override void Awake()
      {
         // Set before base.Awake is called, so they are already in place for anything it does.
         startVisible = true;
         useTransition = false;

         base.Awake();

         rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
         rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
         rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);

         gameObject.AddComponent<FingerCursor>();

         _leaderLines = new List<GameObject>();
      }

      protected override void Start()
      {
         base.Start();

         // XML y grows downward, so it is negated for the anchored position, whose y grows upward;
         // @y 120 puts the item 120 below the parent's centre.
         rectTransformComponent.anchoredPosition = new Vector2(xml.GetFloat("@x"), -xml.GetFloat("@y"));
         rectTransformComponent.sizeDelta = new Vector2(xml.GetFloat("@width"), xml.GetFloat("@height"));

         // The control is built first so the leader lines' SetAsFirstSibling can move them behind
         // it, and the marks are added after both.
         MakeInputControl();
         AddLeaderLines();

         // Reset before the two loads raise it to 2; readiness is dispatched without waiting for
         // them.
         _marksToLoad = 0;
         LoadCheckAndXMark();

         DispatchReadyToDisplay();
      }

      protected override void OnDestroy()
      {
         base.OnDestroy();

         OnValueChanged = null;
      }

      protected void DispatchValueChanged()
      {
         // Marks are cleared only while someone is listening; once DisableInteractivity drops the
         // listeners, a change neither clears marks nor notifies.
         if (OnValueChanged != null)
         {
            ClearMarks();
            OnValueChanged(this);
         }
      }

      #region LEADER LINES
      private void AddLeaderLines()
      {
         // Both factors are 2: each line is built at double size inside a holder scaled by one
         // half, so the drawn length and width come out at their unscaled values.
         float lineScale = 2f;
         float scales = 2f;

         ClearLeaderLines();

         foreach (XmlNode leaderNode in xml.SelectNodes("leaders/leader"))
         {
            float sourcePositionX = xml.GetFloat("@x");
            float sourcePositionY = xml.GetFloat("@y");

            float targetPositionX = leaderNode.GetFloat("@x");
            float targetPositionY = leaderNode.GetFloat("@y");

            float offsetX = targetPositionX - sourcePositionX;
            // Offsets run from the item's centre to the leader point, with y flipped to the upward
            // axis.
            float offsetY = -(targetPositionY - sourcePositionY);
            // The line grows along its local up axis from a bottom-centre pivot, so the Atan2
            // heading is turned by -90 degrees: a point straight to the right (offset 100, 0)
            // gives 0 - 90 = -90, which turns up into right.
            float angle = Mathf.Atan2(offsetY, offsetX) * Mathf.Rad2Deg - 90;
            // Doubled to suit the half-scale holder: a point 100 away gives 200 here and 100 on
            // screen.
            float length = Mathf.Sqrt(offsetX * offsetX + offsetY * offsetY) * lineScale;
            float width = 4f * unscalingFactor * lineScale;

            // The segment from the centre is stretched 100000 times toward the point and tested
            // against the item's rectangle, doubled and widened by 2 on each side (passed as minX,
            // maxX, maxY, minY); the returned point becomes the line's start, and its distance
            // from the centre is taken off the length.
            Vector2 intersectionPoint = MathUtilities.LineSegmentRectangleIntersection(0, 0, offsetX * 100000, offsetY * 100000, rectTransformComponent.rect.min.x * lineScale - lineScale, rectTransformComponent.rect.max.x * lineScale + lineScale, rectTransformComponent.rect.max.y * scales + scales, rectTransformComponent.rect.min.y * scales - scales, 0);
            length -= Mathf.Sqrt(intersectionPoint.x * intersectionPoint.x + intersectionPoint.y * intersectionPoint.y);

            GameObject lineObject = new GameObject("Leader Line Container");
            lineObject.transform.SetParent(gameObject.transform, false); // Use 'false' to preserve local transformation
            // As first sibling the line comes before the control and marks, so they draw over it.
            lineObject.transform.SetAsFirstSibling();

            RectTransform body = lineObject.AddComponent<RectTransform>();
            // Half scale undoes the doubled length, width and rectangle used above.
            body.localScale = new Vector3(1.0f / lineScale, 1.0f / scales, 1f);

            GameObject leader = new GameObject("Leader Line");
            leader.transform.SetParent(lineObject.transform, false); // Use 'false' to preserve local transformation

            RectTransform leaderRectTransform = leader.AddComponent<RectTransform>();
            leaderRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            leaderRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            leaderRectTransform.pivot = new Vector2(0.5f, 0f);
            leaderRectTransform.sizeDelta = new Vector2(width, length);
            leaderRectTransform.Rotate(0, 0, angle);
            leaderRectTransform.anchoredPosition = intersectionPoint;

            LayoutElement layoutElementComponent = leader.AddComponent<LayoutElement>();
            // Kept out of any layout group, so only its anchored position and rotation place it.
            layoutElementComponent.ignoreLayout = true;

            leader.AddComponent<RawImage>(localThemeXml.SelectSingleNode("leader/raw_image"));
            leader.AddComponent<Outline>(localThemeXml.SelectSingleNode("leader/outline"));

            _leaderLines.Add(lineObject);
         }
      }

      private void ClearLeaderLines()
      {
         // Destroy only takes effect at the end of the frame, so each object is removed from the
         // list at once.
         while (_leaderLines.Count > 0)
         {
            Destroy(_leaderLines[0]);
            _leaderLines.RemoveAt(0);
         }
      }
      #endregion
      
      #region CHECK AND X MARKS
      private void LoadCheckAndXMark()
      {
         // Wraps the theme's image file name in a small media node for LoadedMedia.
         _checkMark = LoadCheckXMarkMedia(("<media><file>" + localThemeXml.GetString("remediation/correct/image") + "</file></media>").Create());
         _checkMark.transform.SetParent(gameObject.transform, false);
         _checkMark.AddComponent<LayoutElement>().ignoreLayout = true;
         // The check and X marks use separate theme sizes but the same top-right placement.
         SetMarkAlignment(_checkMark, localThemeXml.GetVector2("remediation/correct/size_delta"));

         _xMark = LoadCheckXMarkMedia(("<media><file>" + localThemeXml.GetString("remediation/incorrect/image") + "</file></media>").Create());
         _xMark.transform.SetParent(gameObject.transform, false);
         _xMark.AddComponent<LayoutElement>().ignoreLayout = true;
         SetMarkAlignment(_xMark, localThemeXml.GetVector2("remediation/incorrect/size_delta"));
      }

      private GameObject LoadCheckXMarkMedia(XmlNode xml)
      {
         _marksToLoad++;

         GameObject check = new GameObject();
         LoadedMedia loadedMedia = check.AddComponent<LoadedMedia>();
         loadedMedia.fullThemeXml = fullThemeXml;
         loadedMedia.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");

         loadedMedia.xml = xml;
         // Marks load from the theme graphics path, unlike the card media.
         loadedMedia.graphicsPath = Location.themeGraphicsPath;
         loadedMedia.xmlsPath = Location.xmlsPath;

         loadedMedia.OnReadyToDisplay += OnMediaCheckXMarkReadyToDisplay;

         // Created visible by default with no fade, then hidden at once and made non-interactive
         // until a check shows one.
         loadedMedia.startVisible = true;
         loadedMedia.useTransition = false;

         loadedMedia.interactable = false;
         loadedMedia.visible = false;

         return check;
      }

      private void SetMarkAlignment(GameObject mark, Vector2 sizeDelta)
      {
         Vector2 anchorMin;      // Bottom-left corner.
         Vector2 anchorMax;      // Top-right corner.
         Vector2 pivot;          // Corner on which the rectangle is positioned.

         // Anchored at the item's top-right corner with a centred pivot, so the mark's centre sits
         // on that corner.
         anchorMin.x = 1f;       // Right
         anchorMax.x = 1f;       // Right
         pivot.x = .5f;          // Center

         anchorMin.y = 1f;       // Top
         anchorMax.y = 1f;       // Top
         pivot.y = .5f;          // Center

         mark.gameObject.GetComponent<RectTransform>().anchorMin = anchorMin;
         mark.gameObject.GetComponent<RectTransform>().anchorMax = anchorMax;
         mark.gameObject.GetComponent<RectTransform>().pivot = pivot;
         mark.gameObject.GetComponent<RectTransform>().sizeDelta = sizeDelta;
      }

      private void OnMediaCheckXMarkReadyToDisplay(PageContentObject target)
      {
         // Detach the event handler, and then display the instance.
         target.OnReadyToDisplay -= OnMediaCheckXMarkReadyToDisplay;
         target.Display();

         _marksToLoad--;
      }

      /// <summary>
      /// Checks the answer and displays correctness markings.
      /// </summary>
      /// <param name="finalRemediation">Unused.</param>
      /// <returns>Whether the answer is correct or not.</returns>
      public bool CheckAnswers(bool finalRemediation)
      {
         bool itemIsCorrect = false;

         ClearMarks();

         // Plain string equality after CleanUp on the expected value only, so a selection Apple
         // matches correctValue Apple but not apple.
         if (selectedAnswer == xml.GetString("correctValue").CleanUp())
         {
            MarkAsCorrect();
            itemIsCorrect = true;
         }
         else
         {
            // A wrong answer leaves the item editable; the next value change clears the X through
            // DispatchValueChanged.
            MarkAsIncorrect();
            itemIsCorrect = false;
         }

         return itemIsCorrect;
      }

      protected void ClearMarks()
      {
         _markedAsCorrect = false;
         _markedAsIncorrect = false;
         showMark = false;
      }

      protected void MarkAsCorrect()
      {
         _markedAsCorrect = true;
         _markedAsIncorrect = false;
         showMark = true;

         // A correct item is locked, which also removes all value-change listeners.
         DisableInteractivity();
      }

      protected void MarkAsIncorrect()
      {
         _markedAsCorrect = false;
         _markedAsIncorrect = true;
         showMark = true;
      }

      protected bool showMark
      {
         set
         {
            // A mark shows only when marks are on and its flag is set; with both flags false,
            // turning marks on shows neither and keeps the neutral colors.
            checkMarkVisible = value && _markedAsCorrect;
            xMarkVisible = value && _markedAsIncorrect;

            if (value)
            {
               if (_markedAsCorrect)
               {
                  // Correct gives a green border and pale green fill, incorrect a red border and
                  // pale red fill, and any other case the neutral colors.
                  SetInputControlColors(new Color(0f, 0.8f, 0f), new Color(0.75f, 0.95f, 0.75f));
               }
               else if (_markedAsIncorrect)
               {
                  SetInputControlColors(new Color(0.8f, 0f, 0f), new Color(0.95f, 0.75f, 0.75f));
               }
               else
               {
                  SetInputControlColors("0x282828".ToColor(), new Color(255 / 255.0f, 255 / 255.0f, 255 / 255.0f));
               }
            }
            else
            {
               SetInputControlColors("0x282828".ToColor(), new Color(255 / 255.0f, 255 / 255.0f, 255 / 255.0f));
            }

            // Refreshes the accessible value so that announcements follow the mark state.
            SetAccessibleValue();
         }
      }

      private bool checkMarkVisible
      {
         get
         {
            return _checkMark.GetComponent<LoadedMedia>().visible;
         }

         set
         {
            if (_checkMark != null)
            {
               // Moved last so it draws above the control and leader lines; its scale is reapplied
               // from unscalingFactor on every set, and a set before the mark exists does nothing.
               _checkMark.transform.SetAsLastSibling();
               _checkMark.GetComponent<LoadedMedia>().visible = value;
               _checkMark.transform.localScale = new Vector3(1f, 1f, 1f) * unscalingFactor;
            }
         }
      }

      private bool xMarkVisible
      {
         get
         {
            return _xMark.GetComponent<LoadedMedia>().visible;
         }

         set
         {
            if (_xMark != null)
            {
               _xMark.transform.SetAsLastSibling();
               _xMark.GetComponent<LoadedMedia>().visible = value;
               _xMark.transform.localScale = new Vector3(1f, 1f, 1f) * unscalingFactor;
            }
         }
      }

      public bool marked
      {
         // True while either mark is shown; after ShowAnswer hides the marks this is false, even
         // though the flags remain.
         get { return checkMarkVisible || xMarkVisible; }
      }
      #endregion

      #region IDisablable IMPLEMENTATION
      public void DisableInteractivity()
      {
         // Uses the FingerCursor added in Awake.
         gameObject.GetComponent<FingerCursor>().enabled = false;
         SetInputInteractable(false);
         // Dropping all listeners also stops DispatchValueChanged from clearing marks later.
         OnValueChanged = null;
      }
      #endregion

      #region IInstructable IMPLEMENTATION
      public bool requiresInteractionIcon { get { return false; } }

      public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
      {
         List<InteractionInstruction> instructionList = new List<InteractionInstruction>();

         // The list stays empty when the subclass disallows instructions or the caption is empty.
         if (allowInteractionInstructions)
         {
            // Caption is read from @interaction_instructions with mainInstructionText passed as
            // the second argument, then passed through CleanUp.
            string caption = xml.GetString("@interaction_instructions", mainInstructionText).CleanUp();

            if (caption != "")
            {
               // @instruction, with 6 passed as the second argument, sets the direction that both
               // adjusts pointTo and goes to the instruction.
               int direction = xml.GetInt("@instruction", 6);

               Vector2 pointTo;
               // Starts at the centre of the item's world rectangle before AdjustForDirection
               // moves it.
               pointTo.x = rectTransformComponent.GetWorldRect().center.x;
               pointTo.y = rectTransformComponent.GetWorldRect().center.y;
               pointTo = InteractionInstruction.AdjustForDirection(pointTo, rectTransformComponent, direction, false);

               // Each call creates a new instruction object under this item and hands its
               // component to the caller.
               GameObject instructionObject = new GameObject();
               instructionObject.transform.SetParent(gameObject.transform, false);
               InteractionInstruction interactionInstructionComponent = instructionObject.AddComponent<InteractionInstruction>();

               interactionInstructionComponent.fullThemeXml = fullThemeXml;
               interactionInstructionComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
               interactionInstructionComponent.caption = caption;
               interactionInstructionComponent.pointTo = pointTo;
               interactionInstructionComponent.direction = direction;
               interactionInstructionComponent.flags = InteractionInstruction.Flags.Normal;

               instructionList.Add(interactionInstructionComponent);
            }
         }

         return instructionList;
      }
      #endregion
  }
}
