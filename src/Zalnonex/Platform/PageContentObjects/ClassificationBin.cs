using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// A bin whose text lists the items correctly sorted into it. Each item can link to its
	/// remediation text.
	/// </summary>
	public class ClassificationBin : Bin
	{
		private const int PADDING = 10;

		protected override void Awake()
		{
			base.Awake();
			
			// so it doesn't grow when the width changes
			// AddItemIfCorrect relies on bin's rect to know where to put the answer

			rectTransformComponent.anchorMin = new Vector2(Convert.ToSingle(0.5), Convert.ToSingle(0.5));
			rectTransformComponent.anchorMax = new Vector2(Convert.ToSingle(0.5), Convert.ToSingle(0.5));
			rectTransformComponent.pivot = new Vector2(Convert.ToSingle(0.5), Convert.ToSingle(0.5));
		}

		protected override void Start()
		{
			// Clone the full theme before narrowing to "bin", as base.Start reads only the bin
			// section.
			subclassTheme = localThemeXml.Clone();
			localThemeXml = localThemeXml.SelectSingleNode("bin");
			
			base.Start();

			// container - contains the rest of the things so that they can be horizontally aligned
			GameObject container = new GameObject("Container");
			AddContent(container);
			container.AddComponent<RectTransform>();
			
			LayoutElement containerLayoutElementComponent = container.AddComponent<LayoutElement>();
			// Fixed height, so the bin does not change size as items are added.
			containerLayoutElementComponent.minHeight = 280;
			containerLayoutElementComponent.preferredHeight = 280;
			
			HorizontalLayoutGroup containerHorizontalLayoutGroupComponent = container.AddComponent<HorizontalLayoutGroup>();
			containerHorizontalLayoutGroupComponent.childForceExpandHeight = false;
			containerHorizontalLayoutGroupComponent.childForceExpandWidth = false;
			containerHorizontalLayoutGroupComponent.childAlignment = TextAnchor.UpperLeft;
			containerHorizontalLayoutGroupComponent.spacing = 20;
			containerHorizontalLayoutGroupComponent.padding = new RectOffset(PADDING, PADDING, PADDING, PADDING);
			
			// item list (text box)
			GameObject itemList = new GameObject();
			itemList.transform.SetParent(container.transform, false);
			_binTextTextFieldBaseComponent = itemList.AddComponent<TextFieldBase>(subclassTheme.SelectSingleNode("list/text_field_base"));
			_binTextTextFieldBaseComponent.OnLinkClick += new Action<TextFieldBase, string, string>(OnLinkClick);
			
			// the bin content contains the title which goes in the popup tab
			popupTabText = xml.GetString("title").CleanUp();
			
			// no body text
			popupBodyText = "";
			
			// Text found on the 2nd text block of the xml is used as the bin's description line
			binDescription = xml.GetString("TB[1]/text").CleanUp();
			
			// show the popup tab because there is information there
			showPopupTab = true;
			
			// set the color of the bin and the tab to match
			SetAppearanceFromContents();

			DispatchReadyToDisplay();
		}
		
		public override void CloseBin()
		{
			base.CloseBin();
			
			// remove the remediation due to the click out
			popupBodyText = "";
			
			HighlightBinNone();
			HighlightValue("");
		}

		/// <summary>
		/// The link id is an index into _remediations, written by AddItemIfCorrect. A non-numeric
		/// id makes int.Parse throw.
		/// </summary>
		private void OnLinkClick(TextFieldBase target, string linkId, string linkText)
		{
			if(linkId != "")
			{
				OpenBin();
				popupBodyText = _remediations[int.Parse(linkId, NumberStyles.Any, CultureInfo.InvariantCulture)];
				HighlightValue(linkText);
			}
		}
		
		/// <summary>
		/// Existing highlight tags are stripped first, so only one value is highlighted at a time.
		/// Every occurrence of the value is wrapped.
		/// </summary>
		private void HighlightValue(string value)
		{
			// highlights value in text block
			if(_binTextTextFieldBaseComponent != null && _binTextTextFieldBaseComponent.text != null && _binTextTextFieldBaseComponent.text != "")
			{
				// The theme colour drops "0x", so "0xFF8800" becomes "<color=#FF8800>".
				string beginTag = "<b><color=#" + subclassTheme.GetString("list/highlighted_item_color").Replace("0x", "") + ">";
				string endTag = "</color></b>";
				
				_binTextTextFieldBaseComponent.text =
					_binTextTextFieldBaseComponent.text.Replace(beginTag, "");
				
				_binTextTextFieldBaseComponent.text =
					_binTextTextFieldBaseComponent.text.Replace(endTag, "");
				
				if(value != null && value != "")
				{
					_binTextTextFieldBaseComponent.text =
						_binTextTextFieldBaseComponent.text.Replace(value, beginTag + value + endTag);
				}
			}
		}
		
		public bool IsCorrect(ClassificationItem item)
		{
			// True if any "content" node of this bin accepts the item. A bin with no content nodes
			// accepts nothing.
			foreach(XmlNode node in xml.SelectNodes("content"))
			{
				if(item.BelongsInBin(node))
				{
					return true;
				}
			}

			return false;
		}
		
		public bool AddItemIfCorrect(ClassificationItem item, bool isAlso)
		{
			// needs to flash the open tab (even if the bin is already open)
			// this code must appear here before the check if the thing is correct
			// otherwise the user will believe nothing happened if they drag an incorrect thing
			OpenBin();

			if(IsCorrect(item))
			{
				if(isAlso)
				{
					ShowRemediation(localThemeXml.GetString("remediation/also_correct/display_text"), item.correctRemediationText, true);
				}
				else
				{
					ShowRemediation(localThemeXml.GetString("remediation/correct/display_text"), item.correctRemediationText, true);
				}

				// Items without answer text are still counted correct but add nothing to the list.
				if(item.answerText != "")
				{
					// add newline at the beginning if adding a second item
					if(_binTextTextFieldBaseComponent.text != "")
					{
						_binTextTextFieldBaseComponent.text = "\n" + _binTextTextFieldBaseComponent.text;
					}
					
					// link the added text
					if(item.correctRemediationText != "")
					{
						// The newest item is placed on top. Its link id is the count before Add,
						// so it equals the index the remediation lands at.
						_binTextTextFieldBaseComponent.text = item.answerText.MakeLink(_remediations.Count.ToString()) + _binTextTextFieldBaseComponent.text;
						_remediations.Add(item.correctRemediationText);
					}
					else
					{
						_binTextTextFieldBaseComponent.text = item.answerText + _binTextTextFieldBaseComponent.text;
					}
					
					HighlightValue(item.answerText);
				}
				
				HighlightBinCorrect();
				
				return true;
			}
			else
			{
				ShowRemediation(localThemeXml.GetString("remediation/incorrect/display_text"), item.incorrectRemediationText, false);
			}

			return false;
		}
		
		public bool showHoveredHighlight
		{
			set
			{
				if(value)
				{
					HighlightBinNeutral();
				}
				else
				{
					HighlightBinNone();
				}
			}
		}
		
		private XmlNode subclassTheme;
		private TextFieldBase _binTextTextFieldBaseComponent;
		private List<string> _remediations = new List<string>();
	}
}
