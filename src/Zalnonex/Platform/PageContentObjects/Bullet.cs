/*
 * Builds one list row: a fixed-width, right-aligned marker column next to the item's text field,
 * both inside a horizontal layout. The owner sets bulletCharacter before Start runs, and
 * VerifyDependencies requires it to be non-null. Start reads the indent from the theme, builds the
 * hierarchy, highlights glossary terms, registers accessibility and then dispatches readiness.
 * FadeInComplete plays the item's voice, and SoundPlaybackComplete dispatches display complete.
 * widthOnOneLine lets a parent measure the row unwrapped.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zalnonex;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.Utilities;
using UnityEngine.Assertions;

namespace Zalnonex.Platform.PageContentObjects
{
	public class Bullet : PageContentObject
	{
		public string bulletCharacter
		{
			set
			{
				_bulletCharacter = value;
			}
		}
		
		protected override void VerifyDependencies()
		{
			base.VerifyDependencies();

			Contract.Requires(_bulletCharacter != null, "_bulletCharacter is not null");
		}
		
		protected override void Awake()
		{
			base.Awake();
		}
		
		protected override void Start()
		{
			base.Start();

			// The theme indent is a string converted to pixels relative to the body font size,
			// then truncated to an int.
			int indentPixels = (int)(localThemeXml.GetString("indent").ToPixelValue(localThemeXml.GetFloat("text_field_base/font_size")));
			// The 10 removed here is the row spacing set below, so marker column plus gap equals
			// the full indent, e.g. indent 40 gives a 30-pixel column, a 10-pixel gap, then text
			// at 40.
			indentPixels -= 10;
			
			// create the container that fits the vertical layout
			HorizontalLayoutGroup outerHorizontalLayoutGroupComponent = gameObject.AddComponent<HorizontalLayoutGroup>();
			outerHorizontalLayoutGroupComponent.childForceExpandWidth = false;
			outerHorizontalLayoutGroupComponent.childForceExpandHeight = false;
			// This must stay equal to the 10 subtracted from indentPixels, or text would no longer
			// start at the theme indent.
			outerHorizontalLayoutGroupComponent.spacing = 10; // gap between bullet and text
			
			// bullet object
			GameObject bulletContainer = new GameObject("Bullet Container");
			// Passing false keeps local layout values instead of preserving world position, as
			// with every SetParent call here.
			bulletContainer.transform.SetParent(gameObject.transform, false);
			HorizontalLayoutGroup bulletHorizontalLayoutGroupComponent = bulletContainer.AddComponent<HorizontalLayoutGroup>();
			bulletHorizontalLayoutGroupComponent.childForceExpandWidth = false;
			bulletHorizontalLayoutGroupComponent.childForceExpandHeight = false;
			// Upper alignment keeps the marker level with the first line of a wrapped item, and
			// right alignment puts it against the text.
			bulletHorizontalLayoutGroupComponent.childAlignment = TextAnchor.UpperRight;
			LayoutElement bulletLayoutElementComponent = bulletContainer.AddComponent<LayoutElement>();
			bulletLayoutElementComponent.minWidth = indentPixels;
			// Min and preferred are both pinned so the column keeps the indent width whether the
			// marker is narrow ("•") or wide ("12.").
			bulletLayoutElementComponent.preferredWidth = indentPixels;
			
			GameObject bulletCharacter = new GameObject("Bullet Character");
			bulletCharacter.transform.SetParent(bulletContainer.transform, false);
			// The marker uses the same text_field_base theme node as the body text, so both share
			// font and size.
			TextFieldBase bulletTextFieldBaseComponent = bulletCharacter.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("text_field_base"));
			bulletTextFieldBaseComponent.align = TextFieldAlign.Right;
			bulletTextFieldBaseComponent.halign = TextFieldHorizontalAlign.Right;
			// This reads the field, not the local GameObject that shares the property's name.
			bulletTextFieldBaseComponent.text = _bulletCharacter;

			// reference to the text field object
			_textField = new GameObject();
			_textField.transform.SetParent(gameObject.transform, false);
			_textFieldBaseComponent = _textField.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("text_field_base"));
			// Glossary terms are linked only when the node allows it, and disableTerm comes from
			// the parent node because the setting lives on the list, not the bullet.
			string text = xml.GetString("text").CleanUp();
			// should never disable term for image within bullet. Look at parent node
			if(!xml.NodeShouldHaveGlossaryHighlightingDisabled())
			{
				// hightlight glossary terms
				text = Glossary.Instance.HighlightGlossaryTerms(text, "", xml.ParentNode.GetString("@disableTerm").CleanUp());
				
				// add finger cursor for the glossary links
				_textFieldBaseComponent.gameObject.AddComponent<FingerCursorForLink>();
			}
			else if(text.HasHyperlinkMarkdown())
			{
				// add finger cursor because there is at least one web link
				_textFieldBaseComponent.gameObject.AddComponent<FingerCursorForLink>();
			}
			
			// Assigned only after highlighting so the field shows the linked markup, and the
			// accessible text below reads the same final string.
			_textFieldBaseComponent.text = text;
			
			// add accessibility
			gameObject.AddAccessible(IAccessible.ObjectType.Bullet, xml, null, _textFieldBaseComponent.text);
			
			// Readiness is signalled only after the text and accessibility are in place.
			DispatchReadyToDisplay();
		}

		protected override void FadeInComplete()
		{
			// Voice playback starts once the fade-in has finished.
			PlayVoice(xml, false);
		}

		protected override void SoundPlaybackComplete()
		{
			// Completion waits for the voice to end, which lets the parent sequence bullets.
			DispatchDisplayComplete();
		}
		
		public float widthOnOneLine
		{
			get
			{
				// Null until Start has built the text field, so earlier callers get 0.
				if(_textFieldBaseComponent != null)
				{
					int indentPixels = (int)(localThemeXml.GetString("indent").ToPixelValue(localThemeXml.GetFloat("text_field_base/font_size")));
					// The full indent is added back (column plus the 10-pixel gap), e.g. text 200
					// wide with indent 40 gives 240.
					return _textFieldBaseComponent.widthOnOneLine + indentPixels;
				}
				
				return 0;
			}
		}

		/// <summary>
		/// Set by the owning list before Start; the marker text is copied from here when the row is
		/// built.
		/// </summary>
		private string _bulletCharacter;
		
		private GameObject _textField;
		
		// reference to the text field component
		private TextFieldBase _textFieldBaseComponent;
	}
}
