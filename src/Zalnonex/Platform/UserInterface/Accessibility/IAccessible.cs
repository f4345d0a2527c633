/*
 * Gives accessibility code one uniform description of an interface object: its texts, whether it
 * takes focus, its kind from ObjectType, and the GameObject it lives on.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.Accessibility
{
  public interface IAccessible
  {
    /// <summary>
    /// None is the first member and so the default value of an unset ObjectType.
    /// </summary>
    enum ObjectType
    {
      None,
      Accordion,
      AccordionExpandCollapse,
      AccordionPanelTitle,
      Answer,
      BinPopup,
      BranchLink,
      Bullet,
      Button,
      ButtonArrow,
      ButtonGear,
      ButtonGraphical,
      ButtonMechanical,
      ButtonSpeechBubble,
      ButtonText,
      ButtonUnknown,
      Callout,
      ClassificationItem,
      ComboBox,
      ComboBoxItemComboBox,
      ComboBoxItemInputBox,
      ContentTitle,
      Control,
      DragAndDropDragger,
      DragAndDropDropTarget,
      Formula,
      FormulaStep,
      FormulaTitle,
      GlossaryCategory,
      GlossaryDefinition,
      GlossaryTerm,
      GlossaryLink,
      Heading,
      HorizontalScrollbar,
      Image,
      InlineQuestion,
      InputBox,
      InteractionIcon,
      InteractionInstruction,
      Link,
      PageCounter,
      QualitySlider,
      Question,
      RevealSlider,
      SelfReviewQuestionReviewButton,
      Slider,
      SlideshowBackButton,
      SlideshowForwardButton,
      SlideshowTitle,
      StaticText,
      StepSequenceItem,
      Tab,
      TableCell,
      TextBox,
      TextZoomSlider,
      TitlePageLink,
      TitlePageLinkTitle,
      TocContent,
      TocSegment,
      VerticalScrollbar,
      VoiceSpeedSlider,
      Window,
      WindowTitle,
      XrayWindow,
      ZonepopPopup
    }

    string hint { get; set; }
    bool focusable { get; set; }
    string label { get; set; }
    string value { get; set; }
    ObjectType objectType { get; set; }
    /// <summary>
    /// The getter matches the gameObject property that every Unity component has, so MonoBehaviours
    /// implement it with no extra code.
    /// </summary>
    GameObject gameObject { get; }

    string ToString();
  }
}
