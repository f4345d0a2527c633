/*
 * Turns an accessible object type into text and into one of Unity's accessibility roles.
 * GetThemedText looks up the type's lower-cased enum name in theme XML. ToAccessibilityRole maps
 * the many project-specific types onto five roles: Button, StaticText, Slider, Image and None.
 */
using System.Xml;
using UnityEngine.Accessibility;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.UserInterface.Accessibility
{
  public static class IAccessibleObjectTypeExtensions
  {
    #region Constants
    const string THEME_TEXT_MISSING = "missing";

    #endregion


    #region Static Methods
    public static void Validate()
    {
    }

    public static string GetThemedText( this IAccessible.ObjectType instance, XmlNode localThemeXml )
    {
      // Example: ObjectType.ButtonSpeechBubble is looked up under the key "buttonspeechbubble".
      // Without theme XML the result is an empty string.
      if( localThemeXml != null )
      {
        string strMissing = "";
        return localThemeXml.GetString( instance.ToString().ToLower(), strMissing ).CleanUp( false );
      }

      return "";
    }

    public static AccessibilityRole ToAccessibilityRole( this IAccessible.ObjectType instance )
    {
      // Every case returns directly, so the first matching type decides the role; types with no
      // case here fall through to the default.
      switch( instance )
      {
        // Containers and structural types such as Accordion, Control, Window, XrayWindow and both
        // scrollbars get no role at all.
        case IAccessible.ObjectType.None: return AccessibilityRole.None;
        case IAccessible.ObjectType.Accordion: return AccessibilityRole.None;
        // Anything the user activates maps to Button. This includes accordion headers, answers,
        // links, tabs, page counters and table-of-contents entries.
        case IAccessible.ObjectType.AccordionExpandCollapse: return AccessibilityRole.Button;
        case IAccessible.ObjectType.AccordionPanelTitle: return AccessibilityRole.Button;
        case IAccessible.ObjectType.Answer: return AccessibilityRole.Button;
        case IAccessible.ObjectType.BinPopup: return AccessibilityRole.Button;
        case IAccessible.ObjectType.BranchLink: return AccessibilityRole.Button;
        // Read-only text maps to StaticText. This includes bullets, callouts, headings, glossary
        // entries, titles, questions and table cells.
        case IAccessible.ObjectType.Bullet: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.Button: return AccessibilityRole.Button;
        case IAccessible.ObjectType.ButtonArrow: return AccessibilityRole.Button;
        case IAccessible.ObjectType.ButtonGear: return AccessibilityRole.Button;
        case IAccessible.ObjectType.ButtonGraphical: return AccessibilityRole.Button;
        case IAccessible.ObjectType.ButtonMechanical: return AccessibilityRole.Button;
        case IAccessible.ObjectType.ButtonSpeechBubble: return AccessibilityRole.Button;
        case IAccessible.ObjectType.ButtonText: return AccessibilityRole.Button;
        case IAccessible.ObjectType.ButtonUnknown: return AccessibilityRole.Button;
        case IAccessible.ObjectType.Callout: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.ClassificationItem: return AccessibilityRole.Button;
        case IAccessible.ObjectType.ComboBox: return AccessibilityRole.Button;
        case IAccessible.ObjectType.ComboBoxItemComboBox: return AccessibilityRole.Button;
        // Inside a combo box, the item that is itself a combo box acts as a Button, while the
        // input-box item gets no role, the same as a plain InputBox.
        case IAccessible.ObjectType.ComboBoxItemInputBox: return AccessibilityRole.None;
        case IAccessible.ObjectType.ContentTitle: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.Control: return AccessibilityRole.None;
        // Both drag-and-drop parts get no role.
        case IAccessible.ObjectType.DragAndDropDragger: return AccessibilityRole.None;
        case IAccessible.ObjectType.DragAndDropDropTarget: return AccessibilityRole.None;
        case IAccessible.ObjectType.Formula: return AccessibilityRole.StaticText;
        // A formula and its title are read as text, but each formula step is a Button.
        case IAccessible.ObjectType.FormulaStep: return AccessibilityRole.Button;
        case IAccessible.ObjectType.FormulaTitle: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.GlossaryCategory: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.GlossaryDefinition: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.GlossaryTerm: return AccessibilityRole.StaticText;
        // Glossary terms, definitions and categories are text, while a glossary link is a Button.
        case IAccessible.ObjectType.GlossaryLink: return AccessibilityRole.Button;
        case IAccessible.ObjectType.Heading: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.HorizontalScrollbar: return AccessibilityRole.None;
        // Image is the only type mapped to the Image role.
        case IAccessible.ObjectType.Image: return AccessibilityRole.Image;
        // InlineQuestion and InputBox get no role, while Question is StaticText and Answer is
        // Button.
        case IAccessible.ObjectType.InlineQuestion: return AccessibilityRole.None;
        case IAccessible.ObjectType.InputBox: return AccessibilityRole.None;
        case IAccessible.ObjectType.InteractionIcon: return AccessibilityRole.Button;
        case IAccessible.ObjectType.InteractionInstruction: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.Link: return AccessibilityRole.Button;
        case IAccessible.ObjectType.PageCounter: return AccessibilityRole.Button;
        // QualitySlider, TextZoomSlider and VoiceSpeedSlider map to Button rather than Slider;
        // only RevealSlider and Slider get the Slider role.
        case IAccessible.ObjectType.QualitySlider: return AccessibilityRole.Button;
        case IAccessible.ObjectType.Question: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.RevealSlider: return AccessibilityRole.Slider;
        case IAccessible.ObjectType.SelfReviewQuestionReviewButton: return AccessibilityRole.Button;
        case IAccessible.ObjectType.Slider: return AccessibilityRole.Slider;
        case IAccessible.ObjectType.SlideshowBackButton: return AccessibilityRole.Button;
        case IAccessible.ObjectType.SlideshowForwardButton: return AccessibilityRole.Button;
        case IAccessible.ObjectType.SlideshowTitle: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.StaticText: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.StepSequenceItem: return AccessibilityRole.Button;
        case IAccessible.ObjectType.Tab: return AccessibilityRole.Button;
        case IAccessible.ObjectType.TableCell: return AccessibilityRole.StaticText;
        // TextBox is read as StaticText, unlike InputBox, which has no role.
        case IAccessible.ObjectType.TextBox: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.TextZoomSlider: return AccessibilityRole.Button;
        case IAccessible.ObjectType.TitlePageLink: return AccessibilityRole.Button;
        case IAccessible.ObjectType.TitlePageLinkTitle: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.TocContent: return AccessibilityRole.Button;
        case IAccessible.ObjectType.TocSegment: return AccessibilityRole.Button;
        case IAccessible.ObjectType.VerticalScrollbar: return AccessibilityRole.None;
        case IAccessible.ObjectType.VoiceSpeedSlider: return AccessibilityRole.Button;
        case IAccessible.ObjectType.Window: return AccessibilityRole.None;
        case IAccessible.ObjectType.WindowTitle: return AccessibilityRole.StaticText;
        case IAccessible.ObjectType.XrayWindow: return AccessibilityRole.None;
        case IAccessible.ObjectType.ZonepopPopup: return AccessibilityRole.None;
        // Any enum value not listed above becomes None.
        default: return AccessibilityRole.None;
      }
    }

    #endregion
  }
}
