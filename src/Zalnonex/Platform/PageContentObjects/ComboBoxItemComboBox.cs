/*
 * Supplies the combo-box control for ComboBoxItem: it builds a ComboBox filled from itemListXml,
 * maps the base's color, interactability and answer hooks onto it, and keeps its accessible value
 * in step with the selection and the mark state. Every change of selection updates the accessible
 * value and then calls DispatchValueChanged. ShowAnswer and ShowMyAnswer switch the box between
 * showing the correct value and showing the learner's own choice.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Zalnonex.Platform.PageContentObjects
{
   public class ComboBoxItemComboBox : ComboBoxItem
   {
      private ComboBox _comboBoxComponent;

      protected override void Awake()
      {
         base.Awake();
      }

      protected override void Start()
      {
         // base.Start calls MakeInputControl, so the combo box exists before it is made accessible
         // here.
         base.Start();

         _comboBoxComponent.gameObject.AddAccessible(IAccessible.ObjectType.ComboBoxItemComboBox, xml);
         _comboBoxComponent.gameObject.AddInteractableStatusIgnorer();

         SetAccessibleValue();
      }

      protected override void MakeInputControl()
      {
         GameObject comboBoxObject = new GameObject();
         comboBoxObject.transform.SetParent(gameObject.transform, false);
         _comboBoxComponent = comboBoxObject.AddComponent<ComboBox>();

         // Options are filtered by this item's name node and sorted with the numeric sorter unless
         // @sort reads false, with true passed as the second argument.
         _comboBoxComponent.options = MakeList(xml.GetString("name").CleanUp(), xml.GetBool("@sort", true));
         _comboBoxComponent.prompt = localThemeXml.GetString("initial_box_text/display_text");
         _comboBoxComponent.width = xml.GetFloat("@width");
         _comboBoxComponent.height = xml.GetFloat("@height");
         _comboBoxComponent.unscalingFactor = unscalingFactor;
         _comboBoxComponent.fadeWhenNotInteractable = false;

         // The accessible value is updated before listeners hear of the change, so it already
         // reflects the new selection.
         _comboBoxComponent.OnValueChanged += (ComboBox target) =>
         {
            SetAccessibleValue();
            DispatchValueChanged();
         };

         // Selects the first option equal to @default; if none matches, the box keeps its initial
         // selection.
         if (xml.GetString("@default") != "")
         {
            for (int i = 0; i < _comboBoxComponent.options.Count; i++)
            {
               if (_comboBoxComponent.options[i] == xml.GetString("@default"))
               {
                  _comboBoxComponent.selectedIndex = i;
                  break;
               }
            }
         }

         List<string> MakeList(string dropdownName, bool sort)
         {
            List<string> returnList = new List<string>();

            foreach (XmlNode node in itemListXml.SelectNodes("item"))
            {
               // An item with no @addTo goes into every dropdown; otherwise it is added only when
               // its comma-separated @addTo list contains this dropdown's trimmed name, so addTo
               // Left,Right feeds the dropdowns named Left and Right.
               if (node.GetString("@addTo") == "")
               {
                  returnList.Add(node.InnerText);
               }
               else if (node.GetString("@addTo").SplitCommaDelimitedList().Contains(dropdownName.Trim()))
               {
                  returnList.Add(node.InnerText);
               }
            }

            if (sort)
            {
               returnList.Sort(new Extensions.StringX.NumericSorter());
            }

            return returnList;
         }
      }

      protected override bool allowInteractionInstructions
      {
         // False until the box exists, and after DisableInteractivity makes it non-interactable.
         get { return _comboBoxComponent != null && _comboBoxComponent.interactable; }
      }

      protected override string selectedAnswer
      {
         get { return _comboBoxComponent.selectedItem; }
      }

      protected override void SetInputControlColors(Color borderColor, Color fillColor)
      {
         _comboBoxComponent.borderColor = borderColor;
         _comboBoxComponent.fillColor = fillColor;
      }

      protected override void SetInputInteractable(bool interactable)
      {
         _comboBoxComponent.interactable = interactable;
      }

      protected override void SetAccessibleValue()
      {
         string separator = fullThemeXml.GetString("accessibility/announcements/separator/display_text");
         string value = xml.GetAccessibilityValueText();
         string hint = xml.GetAccessibilityHintText();

         // The selection joins the value only when something non-empty is selected; the prompt
         // joins the hint, and a mark state appends the matching announcement.
         if ((_comboBoxComponent.selectedIndex != -1) && (_comboBoxComponent.selectedItem != ""))
         {
            value = value.Join(_comboBoxComponent.selectedItem, separator);
         }

         if (_comboBoxComponent.prompt != "")
         {
            hint = hint.Join(_comboBoxComponent.prompt, separator);
         }

         if (_markedAsCorrect)
         {
            value = value.Join(fullThemeXml.GetString("accessibility/announcements/marked_correct/display_text"), separator);
         }
         else if (_markedAsIncorrect)
         {
            value = value.Join(fullThemeXml.GetString("accessibility/announcements/marked_incorrect/display_text"), separator);
         }

         _comboBoxComponent.gameObject.UpdateAccessible(null, value, hint);
      }

      public override void ShowAnswer()
      {
         // Hides the marks and restores the neutral colors while keeping the mark flags, then
         // shows the correct value as the caption.
         showMark = false;

         _comboBoxComponent.caption = xml.GetString("correctValue").CleanUp();
      }

      public override void ShowMyAnswer()
      {
         // Shows the marks again from the kept flags and refreshes the box so it displays its own
         // selection instead of the caption.
         showMark = true;

         _comboBoxComponent.RefreshShownValue();
      }
   }
}
