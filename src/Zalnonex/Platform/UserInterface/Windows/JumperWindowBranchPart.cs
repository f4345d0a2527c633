/*
 * Lists every content node of a branch as a numbered bold link reading "part N of total" in the
 * theme's words. The current part is coloured. When a link is clicked, its part number is stored
 * in selectedBranchPartNumber before the base class fires OnOk.
 */
using System;
using System.Xml;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.UserInterface.Windows {
	public class JumperWindowBranchPart : JumperWindowBase {
		
		private XmlNode _branchXml = null;
		public XmlNode branchXml {
			set {
				_branchXml = value;
			}
		}

		private Int32? _currentBranchPartNumber = null;
		public Int32 currentBranchPartNumber
		{
			// Reading this before a value is assigned throws, since .Value is taken from a null
			// Int32?.
			private get { return _currentBranchPartNumber.Value; }
			set {
				_currentBranchPartNumber = value;
			}
		}

		protected override void VerifyDependencies()
		{
			base.VerifyDependencies();
			Contract.Requires(_branchXml != null, "_branchXml is not null");
			Contract.Requires(_currentBranchPartNumber != null, "_currentBranchPartNumber is not null");
		}

		protected override void CreateList()
		{
			_title = _branchXml.GetString("title").CleanUp();

			// The theme colour carries a 0x prefix; for example 0x336699 becomes <color=#336699>.
			string selectedColor = "<color=#" + localThemeXml.GetString("message/colors/selected").Replace("0x", "") + ">";
			string endColor = "</color>";

			string linksString = "";
			Int32 partNumber = 1;
			Int32 numberOfParts = 0;
			Int32 highlightedItemIndex = 0;

			// this list starts at 0, not 1

			foreach (XmlNode nodeUnused in _branchXml.SelectNodes("content"))
			{
				++numberOfParts;

				// partNumber counts from 1 while highlightedItemIndex counts from 0: with three
				// parts and part 2 current, link "2" is coloured and highlightedItemIndex becomes
				// 1.
				if (partNumber == _currentBranchPartNumber)
				{
					highlightedItemIndex = numberOfParts - 1;
					linksString += selectedColor + ("<b>" + localThemeXml.GetString("strings/branch_part/display_text") + " " + partNumber.ToString() + " " + localThemeXml.GetString("strings/of_word/display_text") + " " + _branchXml.SelectNodes("content").Count.ToString() + "</b>").MakeLink(partNumber.ToString()) + endColor + "\n"; 
				}
				else
				{
					linksString += ("<b>" + localThemeXml.GetString("strings/branch_part/display_text") + " " + partNumber.ToString() + " " + localThemeXml.GetString("strings/of_word/display_text") + " " + _branchXml.SelectNodes("content").Count.ToString() + "</b>").MakeLink(partNumber.ToString()) + "\n"; 
				}

				++partNumber;
			}

			_message = linksString;
			// The local variable shadows the inherited property, so this. is needed to set the
			// property.
			this.highlightedItemIndex = highlightedItemIndex;
		}

		protected override void CreateButtons()
		{
		}

		private Int32 _selectedBranchPartNumber;
		public Int32 selectedBranchPartNumber
		{
			get { return _selectedBranchPartNumber; }
		}
		protected override void OnLinkClick(TextFieldBase target, string linkId, string linkText)
		{
			// The link id is the part number's text, so it parses back to the number shown in the
			// link.
			_selectedBranchPartNumber =  linkId.ToInt();  // strongly-typed link
			
			base.OnLinkClick(target, linkId, linkText);
		}
	}
}
