/*
 * Builds a button drawn as an arrow, configured entirely from the component's xml node. Start sets
 * up the root object, then builds four state objects (default, hovered, pressed, disabled) that
 * differ only in arrow color, and then registers accessibility data and signals that setup is
 * done. MakeState picks one of two builders. When a caption position is given, MakeStateHead
 * places a small arrowhead beside or under the caption text. Otherwise MakeStateFull draws a whole
 * arrow with the caption inside it. Each builder reports a size through SetPreferredSize, so the
 * same sizing work runs once per state.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.Buttons
{
  public class ArrowButton : ButtonBase
  {
    protected override void Start()
    {
      base.Start();

      // The RectTransform is configured from the xml "rect_transform" node through the extension
      // overload, not the plain Unity call.
      gameObject.AddComponent<RectTransform>(xml.SelectSingleNode("rect_transform"));
      RawImage fadeRawImage = gameObject.AddComponent<RawImage>();
      // Alpha 0, so this graphic draws nothing visible on the root.
      fadeRawImage.color = new Color(1f, 1f, 1f, 0f);
      // This is added before the states are built, so MakeStateFull's check finds it and does not
      // add a second one.
      gameObject.AddComponent<NullLayoutGroup>();

      // All four states read the same xml apart from the color path, so their layout and size
      // results are identical.
      defaultState = MakeState(xml.GetColor("states/default"));
      hoveredState = MakeState(xml.GetColor("states/hovered"));
      pressedState = MakeState(xml.GetColor("states/pressed"));
      disabledState = MakeState(xml.GetColor("states/disabled"));

      // An empty tooltip stays empty here and becomes null in the accessible fallback below.
      tooltipText = xml.GetString("tooltip_text").CleanUp();

      // This must run after the MakeState calls, which call SetPreferredSize.
      gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(preferredWidth, preferredHeight);

      // The accessible label is the caption text, with the tooltip (or null when it is empty)
      // passed as the GetString fallback.
      gameObject.AddAccessible(IAccessible.ObjectType.ButtonArrow, xml, null, null, xml.GetString("text_field_base/text", tooltipText != "" ? tooltipText : null));

      DispatchInitializedEvent();
    }

    /// <summary>
    /// A non-empty "caption/position" node selects the arrowhead-with-caption layout. Without it,
    /// the full arrow is drawn.
    /// </summary>
    private GameObject MakeState(Color color)
    {
      if (xml.NodeHasValue("caption/position"))
      {
        return MakeStateHead(color);
      }

      return MakeStateFull(color);
    }

    /// <summary>
    /// Returns a state object holding an arrowhead child, plus an optional caption. The layout
    /// group on the state is horizontal, or an overlap group when the caption is centred.
    /// </summary>
    private GameObject MakeStateHead(Color color)
    {
      // Create Gameobject as a GameObject as needed to override sizing.
      GameObject stateGameObject = new GameObject();
      stateGameObject.AddComponent<RectTransform>();

      GameObject arrowContainer = new GameObject("Graphic");
      arrowContainer.transform.SetParent(stateGameObject.transform, false);
      arrowContainer.AddComponent<RectTransform>(xml.SelectSingleNode("rect_transform"));

      // The arrow.
      LayoutElement preferredLayout = arrowContainer.AddComponent<LayoutElement>();
      // A width or height of 0 here means "derive it" and is filled in below from the caption
      // height, or with 40 when there is no caption.
      preferredLayout.preferredWidth = xml.GetFloat("rect_transform/width");
      preferredLayout.preferredHeight = xml.GetFloat("rect_transform/height");

      RawImageArrow rawImageArrow = arrowContainer.AddComponent<RawImageArrow>();
      rawImageArrow.color = color;

      if (xml.GetString("direction") == "left")
        rawImageArrow.direction = RawImageArrow.ArrowDirection.Left;
      else if(xml.GetString("direction") == "right")
        rawImageArrow.direction = RawImageArrow.ArrowDirection.Right;
      else if(xml.GetString("direction") == "up")
        rawImageArrow.direction = RawImageArrow.ArrowDirection.Up;
      else if(xml.GetString("direction") == "down")
        rawImageArrow.direction = RawImageArrow.ArrowDirection.Down;

      rawImageArrow.type = RawImageArrow.ArrowType.Head;
      rawImageArrow.arrowHeadAspectRatio = 1f;
      // Head-only arrow drawn with a square head.
      rawImageArrow.shaftThicknessFactor = 0.5f;

      HorizontalLayoutGroup layoutGroup = stateGameObject.AddComponent<HorizontalLayoutGroup>();
      layoutGroup.childForceExpandWidth = false;
      // Children keep their preferred sizes instead of stretching to fill the row.
      layoutGroup.childForceExpandHeight = false;

      // The state object shrinks or grows to the preferred size of its arrow and caption.
      ContentSizeFitter contentSizeFitter = stateGameObject.AddComponent<ContentSizeFitter>();
      contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
      contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

      // The caption.
      if (xml.NodeHasValue("text_field_base") && xml.GetString("text_field_base/text").CleanUp() != "")
      {
        // Zero padding, so the caption's RectOffset below is all zeros.
        int captionPadding = 0;

        GameObject textGrameObject = new GameObject();
        textGrameObject.transform.SetParent(stateGameObject.transform, false);
        TextFieldBase textFieldBase = textGrameObject.AddComponent<TextFieldBase>(xml.SelectSingleNode("text_field_base"));
        textFieldBase.interactable = false;
        textFieldBase.padding = new RectOffset(captionPadding, captionPadding, (int)(captionPadding * 0.5f), (int)(captionPadding * 0.5f));

        Transform textGameObjectParenet = textGrameObject.transform.parent;
        textGrameObject.transform.SetParent(gameObject.transform, false);

        // A right-pointing arrow always takes this branch, whatever the caption position. For
        // example, caption "right" with direction "right" still gets right-aligned text.
        if (xml.GetString("caption/position") == "left" || xml.GetString("direction") == "right")
        {
          textFieldBase.align = TextFieldAlign.Right;
          textFieldBase.halign = TextFieldHorizontalAlign.Right;
          layoutGroup.childAlignment = TextAnchor.MiddleRight;

          arrowContainer.transform.SetAsLastSibling();
          textGrameObject.transform.SetAsFirstSibling();

          // Rebuilding now makes the preferredWidth and preferredHeight read below reflect the
          // current text.
          LayoutRebuilder.ForceRebuildLayoutImmediate(textFieldBase.rectTransform);

          // The 10-unit gap between arrow and caption is also added into the width passed below.
          layoutGroup.spacing = 10;

          if (preferredLayout.preferredWidth == 0)
          {
            // If only the width is missing, it becomes the largest of the arrow height and the two
            // text heights. For example, height 30 with text heights 24 and 20 gives 30.
            preferredLayout.preferredWidth = Mathf.Max(preferredLayout.preferredHeight, textFieldBase.preferredHeight, textFieldBase.textHeight);
          }

          if (preferredLayout.preferredHeight == 0)
          {
            // When both sides were 0, the height copies the width just derived, so the arrowhead
            // comes out square.
            preferredLayout.preferredHeight = Mathf.Max(preferredLayout.preferredWidth, textFieldBase.preferredHeight, textFieldBase.textHeight);
          }

          // Arrow, caption and gap sit side by side. An arrow width of 24 with text width 80 gives
          // 24 + 80 + 10 = 114.
          SetPreferredSize(preferredLayout.preferredWidth + textFieldBase.preferredWidth + layoutGroup.spacing, Mathf.Max(preferredLayout.preferredHeight,  textFieldBase.preferredHeight, textFieldBase.textHeight));
        }
        else if (xml.GetString("caption/position") == "right" || xml.GetString("direction") == "left")
        {
          // Reached when the caption position is "right" or the direction is "left" and the first
          // branch did not match. This mirrors that branch with the arrow first.
          textFieldBase.align = TextFieldAlign.Left;
          textFieldBase.halign = TextFieldHorizontalAlign.Left;
          layoutGroup.childAlignment = TextAnchor.MiddleLeft;
          
          arrowContainer.transform.SetAsFirstSibling();
          textGrameObject.transform.SetAsLastSibling();

          LayoutRebuilder.ForceRebuildLayoutImmediate(textFieldBase.rectTransform);

          layoutGroup.spacing = 10;
          
          if (preferredLayout.preferredWidth == 0)
          {
            preferredLayout.preferredWidth = Mathf.Max(preferredLayout.preferredHeight, textFieldBase.preferredHeight, textFieldBase.textHeight);
          }
          
          if (preferredLayout.preferredHeight == 0)
          {
            preferredLayout.preferredHeight = Mathf.Max(preferredLayout.preferredWidth, textFieldBase.preferredHeight, textFieldBase.textHeight);
          }

          SetPreferredSize(preferredLayout.preferredWidth + textFieldBase.preferredWidth + layoutGroup.spacing, Mathf.Max(preferredLayout.preferredHeight, textFieldBase.preferredHeight, textFieldBase.textHeight));
        }
        else
        {
          // Any other combination centres the caption over the arrow.
          textFieldBase.align = TextFieldAlign.Center;
          textFieldBase.halign = TextFieldHorizontalAlign.Center;

          // This is not automatically marked as dirty by default.
          LayoutRebuilder.ForceRebuildLayoutImmediate(textFieldBase.rectTransform);

          // DestroyImmediate removes the horizontal group at once. Destroy would leave it in place
          // until the end of the frame while the overlap group is added.
          Object.DestroyImmediate(layoutGroup);
          OverlapLayoutGroup overlapLayoutGroup = stateGameObject.AddComponent<OverlapLayoutGroup>();
          overlapLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
          overlapLayoutGroup.childControlWidth = true;
          overlapLayoutGroup.childControlHeight = true;
          overlapLayoutGroup.childForceExpandWidth = false;
          overlapLayoutGroup.childForceExpandHeight = false;

          if (preferredLayout.preferredWidth == 0)
          {
            preferredLayout.preferredWidth = Mathf.Max(preferredLayout.preferredHeight, textFieldBase.preferredHeight, textFieldBase.textHeight);
          }
          
          if (preferredLayout.preferredHeight == 0)
          {
            preferredLayout.preferredHeight = Mathf.Max(preferredLayout.preferredWidth, textFieldBase.preferredHeight, textFieldBase.textHeight);
          }

          // The caption overlaps the arrow, so the width is the larger of the two rather than a
          // sum. Arrow 24 with text 80 gives 80.
          SetPreferredSize(Mathf.Max(preferredLayout.preferredWidth, textFieldBase.preferredWidth), Mathf.Max(preferredLayout.preferredHeight, textFieldBase.preferredHeight, textFieldBase.textHeight));
        }

        // Re-parenting appends the caption as the last child of the state.
        textGrameObject.transform.SetParent(textGameObjectParenet, false);

        // Re-parenting appends the caption last, so a left caption is moved back in front of the arrow.
        if (textFieldBase.halign == TextFieldHorizontalAlign.Right)
        {
          textGrameObject.transform.SetAsFirstSibling();
        }
      }
      else
      { 
        // No caption.
        // Set preferred size when there is no text.
        if (preferredLayout.preferredWidth == 0)
        {
          // With no caption to measure, a missing side defaults to 40 units.
          preferredLayout.preferredWidth = 40;
        }
        
        if (preferredLayout.preferredHeight == 0)
        {
          preferredLayout.preferredHeight = 40;
        }

        SetPreferredSize(preferredLayout.preferredWidth, preferredLayout.preferredHeight);
      }

      return stateGameObject;
    }

    /// <summary>
    /// Builds a state object whose single RawImageArrow fills its rect. When caption text exists, a
    /// TextFieldBase child is added and the rect's unset sides are sized by content.
    /// </summary>
    private GameObject MakeStateFull(Color color)
    {
      GameObject stateGameObject = new GameObject();

      // 100 and 40 are passed as GetFloat fallbacks for the arrow's size.
      Vector2 preferredSize = new Vector2(xml.GetFloat("rect_transform/width", 100), xml.GetFloat("rect_transform/height", 40));

      RectTransform rectTransform = stateGameObject.AddComponent<RectTransform>();
      rectTransform.sizeDelta = preferredSize;

      RawImageArrow rawImageArrow = stateGameObject.AddComponent<RawImageArrow>();
      rawImageArrow.color = color;

      if(xml.GetString("direction") == "left")
        rawImageArrow.direction = RawImageArrow.ArrowDirection.Left;
      else if(xml.GetString("direction") == "right")
        rawImageArrow.direction = RawImageArrow.ArrowDirection.Right;
      else if(xml.GetString("direction") == "up")
        rawImageArrow.direction = RawImageArrow.ArrowDirection.Up;
      else if(xml.GetString("direction") == "down")
        rawImageArrow.direction = RawImageArrow.ArrowDirection.Down;

      if (xml.NodeHasValue("text_field_base") && xml.GetString("text_field_base/text").CleanUp() != "")
      {
        rawImageArrow.type = RawImageArrow.ArrowType.Full;
        rawImageArrow.arrowHeadAspectRatio = 0.25f;
        // A full arrow with shaft is used only when there is a caption to sit in it. Otherwise the
        // component's own type and proportions stay unchanged.
        rawImageArrow.shaftThicknessFactor = 1f;

        // Horizontal padding is 10 and vertical padding is (int)(10 * 0.5) = 5.
        int captionPadding = 10;

        GameObject textGameObject = new GameObject();
        textGameObject.transform.SetParent(stateGameObject.transform, false);
        TextFieldBase tfb = textGameObject.AddComponent<TextFieldBase>(xml.SelectSingleNode("text_field_base"));
        tfb.interactable = false;
        tfb.padding = new RectOffset(captionPadding, captionPadding, (int)(captionPadding * 0.5f), (int)(captionPadding * 0.5f));

        // -1 marks a side left to content sizing when it is passed to SetPreferredSize.
        float preferredWidth = -1;
        float preferredHeight = -1;
        // These re-read the xml without the 100/40 fallbacks, so a missing or non-positive value
        // counts as unset.
        bool rectWidthNotSet = xml.GetFloat("rect_transform/width") <= 0;
        bool rectHeightNotSet = xml.GetFloat("rect_transform/height") <= 0;

        // If width and/or height are not set, the caption determines the size.
        if (rectWidthNotSet || rectHeightNotSet)
        {
          if (gameObject.GetComponent<NullLayoutGroup>() == null)
          {
            gameObject.AddComponent<NullLayoutGroup>();
          }

          textGameObject.AddComponent<NullLayoutGroup>();
          stateGameObject.AddComponent<NullLayoutGroup>();

          ContentSizeFitter contentSizeFitter = stateGameObject.AddComponent<ContentSizeFitter>();

          // With the width unset and the height fixed, the font autosizes, and only the height is
          // reported. For example, width 0 and height 30 gives SetPreferredSize(-1, 30).
          if (rectWidthNotSet)
          {
            if (!rectHeightNotSet)
            {
              tfb.fontAutosize = true;
            }

            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            preferredHeight = preferredSize.y;
          }

          // With the height unset, text wraps and the state grows vertically. Only the width is
          // reported, from preferredSize.x.
          if (rectHeightNotSet)
          {
            tfb.multiline = true;
            contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            preferredWidth = preferredSize.x;
          }
        }
        else
        {
          // With both sides fixed, the text wraps and shrinks to fit a box of exactly that size.
          tfb.fontAutosize = true;
          tfb.multiline = true;

          preferredWidth = preferredSize.x;
          preferredHeight = preferredSize.y;
        }

        SetPreferredSize(preferredWidth, preferredHeight);
      }
      else
      {
        // Without a caption, the raw xml sizes are reported with no fallbacks applied.
        SetPreferredSize(xml.GetFloat("rect_transform/width"), xml.GetFloat("rect_transform/height"));
      }

      return stateGameObject;
    }
  }
}
