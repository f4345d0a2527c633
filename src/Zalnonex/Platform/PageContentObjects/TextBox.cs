/*
 * Start builds the item in one pass. It adds a text field from the local theme's text_field_base
 * and cleans the node's text. It highlights glossary terms unless the node turns that off, gives
 * the field a link cursor when the text can hold links, and registers an accessible entry before
 * signalling ready.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// A paragraph of text (a TB node's text, with its glossary terms highlighted); its voice plays after it appears.
	/// </summary>
	public class TextBox : PageContentObject
	{
		private string _themeGraphicsPath;

		public string themeGraphicsPath
		{
			set
			{
				_themeGraphicsPath = value;
			}
		}

		protected override void VerifyDependencies()
		{
			base.VerifyDependencies();

			Contract.Requires(_themeGraphicsPath != null, "_themeGraphicsPath is not null");
		}

		protected override void Start()
		{
			base.Start();

			TextFieldBase textFieldBaseComponent = AddTextField(localThemeXml.SelectSingleNode("text_field_base"));

			string text = xml.GetString("text").CleanUp();
			// Highlighting can add links, so the finger cursor comes with it. Without highlighting
			// the cursor is added only when the text itself has hyperlink markdown.
			if (!xml.NodeShouldHaveGlossaryHighlightingDisabled())
			{
				text = Glossary.Instance.HighlightGlossaryTerms(text, "", xml.GetString("@disableTerm").CleanUp());
				textFieldBaseComponent.gameObject.AddComponent<FingerCursorForLink>();
			}
			else if (text.HasHyperlinkMarkdown())
			{
				textFieldBaseComponent.gameObject.AddComponent<FingerCursorForLink>();
			}
			textFieldBaseComponent.text = text;

			gameObject.AddAccessible(IAccessible.ObjectType.TextBox, xml, null, textFieldBaseComponent.text);

			// Called last, once the text is set, so the item is reported ready only with its
			// content in place.
			DispatchReadyToDisplay();
		}

		protected override void FadeInComplete()
		{
			PlayVoice(xml, false);
		}
	}
}
