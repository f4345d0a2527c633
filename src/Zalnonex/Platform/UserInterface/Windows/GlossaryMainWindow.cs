/*
 * Lays out the term list and the definitions side by side, each in its own scroll panel; their
 * flexible widths of 1 and 2 give the definitions two thirds of the spare width. Clicking a term
 * link calls SetTerm with the link's id, which refills the definitions. AllMediaLoaded then
 * reveals the definitions and scrolls them to the top. Unlike the popup window, no history is
 * kept.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;

namespace Zalnonex.Platform.UserInterface.Windows
{
	/// <summary>
	/// The whole glossary: the list of terms, each a link, beside the definitions of the term chosen (linkText
	/// at first, if any). Local theme: window, title, buttons/ok, terms/text_field_base and the definitions' nodes.
	/// </summary>
	public class GlossaryMainWindow : GlossaryBaseWindow
	{
		/// <summary>
		/// Terms are listed in this dictionary's key order; the entries themselves are not read in
		/// this class.
		/// </summary>
		private SortedDictionary<string, XmlNode> _dictionary;

		private GameObject _definitionsContainer;
		private CanvasGroup _definitionsContainerCanvasGroupComponent;
		private ScrollPanel _definitionsScrollPanelComponent;

		/// <summary>The terms to list (term -> entry).</summary>
		public SortedDictionary<string, XmlNode> dictionary
		{
			set { _dictionary = value; }
		}

		protected override void VerifyDependencies()
		{
			base.VerifyDependencies();
			// The term list is built from this dictionary, so it must be set before Start.
			Contract.Requires(_dictionary != null, "_dictionary is not null");
		}

		protected override void Start()
		{
			base.Start();

			windowComponent = MakeWindow(localThemeXml.SelectSingleNode("window"));
			// The window keeps its own size instead of following its content.
			windowComponent.fitToContent = false;

			// With no linkText, the definitions stay empty until a term is clicked.
			if (linkText != "")
			{
				FillDefinitionsContainer(linkText);
			}
		}

		protected override GameObject MakeWindowContents()
		{
			GameObject contents = new GameObject("Glossary");
			RectTransform rectTransform = contents.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
			rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
			rectTransform.sizeDelta = new Vector2(0.0f, 0.0f);
			HorizontalLayoutGroup layoutGroupComponent = contents.AddComponent<HorizontalLayoutGroup>();
			layoutGroupComponent.spacing = 20;
			layoutGroupComponent.childForceExpandWidth = false;

			// The terms, one link a line.
			List<string> links = new List<string>();
			foreach (string term in _dictionary.Keys)
			{
				// The term is passed to MakeLink, and OnTermLinkClick passes the clicked link's id
				// to SetTerm.
				links.Add(term.MakeLink(term));
			}
			GameObject termsContainer = MakeContainer("Terms");
			GameObject termsObject = new GameObject("Term List");
			termsObject.transform.SetParent(termsContainer.transform, false);
			TextFieldBase termsTextFieldBaseComponent = termsObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("terms/text_field_base"));
			// One link per line, joined with "\n" below, so the text field must be multiline.
			termsTextFieldBaseComponent.multiline = true;
			termsTextFieldBaseComponent.text = string.Join("\n", links);
			termsTextFieldBaseComponent.OnLinkClick += OnTermLinkClick;
			termsObject.AddComponent<FingerCursorForLink>();
			termsObject.AddAccessible(IAccessible.ObjectType.StaticText, localThemeXml.SelectSingleNode("terms/text_field_base"));
			// Flexible width 1 against the definitions' 2.
			MakeScrollPanel(termsContainer, contents, 1);

			_definitionsContainer = MakeContainer("Definitions");
			// AllMediaLoaded sets its alpha to 1 once the definitions' media have loaded.
			_definitionsContainerCanvasGroupComponent = _definitionsContainer.AddComponent<CanvasGroup>();
			_definitionsScrollPanelComponent = MakeScrollPanel(_definitionsContainer, contents, 2);

			return contents;
		}

		protected override void FillDefinitionsContainer(string linkText)
		{
			AddDefinitions(linkText, _definitionsContainerCanvasGroupComponent, _definitionsContainer, localThemeXml);
		}

		protected override void AllMediaLoaded()
		{
			_definitionsContainerCanvasGroupComponent.alpha = 1;
			// Scrolls to the top so each new term starts at its first definition.
			_definitionsScrollPanelComponent.ScrollToTop();
		}

		public override void SetTerm(string linkText)
		{
			// The term is replaced with no history, unlike in the popup window.
			this.linkText = linkText;
			FillDefinitionsContainer(linkText);
		}

		private void OnTermLinkClick(TextFieldBase target, string linkId, string linkText)
		{
			// The link's id is used rather than its shown text.
			SetTerm(linkId);
		}

		private static GameObject MakeContainer(string name)
		{
			GameObject container = new GameObject(name);
			container.AddComponent<RectTransform>();
			container.AddComponent<LayoutElement>();
			VerticalLayoutGroup layoutGroupComponent = container.AddComponent<VerticalLayoutGroup>();
			layoutGroupComponent.spacing = 10;
			// Children keep their preferred heights instead of stretching to fill the container.
			layoutGroupComponent.childForceExpandHeight = false;
			return container;
		}

		private static ScrollPanel MakeScrollPanel(GameObject content, GameObject parent, float flexibleWidth)
		{
			GameObject scrollPanel = new GameObject("Scroll Panel");
			scrollPanel.transform.SetParent(parent.transform, false);
			scrollPanel.AddComponent<RectTransform>();
			scrollPanel.AddComponent<LayoutElement>().flexibleWidth = flexibleWidth;
			ScrollPanel scrollPanelComponent = scrollPanel.AddComponent<ScrollPanel>().Initialize(content);
			scrollPanelComponent.valign = ScrollPanelVerticalAlign.top;
			return scrollPanelComponent;
		}
	}
}
