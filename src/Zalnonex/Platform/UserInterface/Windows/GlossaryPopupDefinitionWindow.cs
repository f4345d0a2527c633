/*
 * Shows one term's definitions in a window that sizes itself to its scroll panel. Visited terms go
 * on a static stack shared by every instance: SetTerm pushes the term being left. The Escape
 * handler, swapped in for the base one in Start, pops back to the previous term, and only calls
 * the base handler to close the window once the stack is empty. Start clears the stack, so each
 * new window begins without history.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.Windows
{
	/// <summary>
	/// The window a glossary link in the text opens: the term's definitions in a scroll panel. A glossary link
	/// inside it shows that term in the same window; Escape goes back to the term shown before (the history),
	/// then closes the window.
	/// </summary>
	public class GlossaryPopupDefinitionWindow : GlossaryBaseWindow
	{
		/// <summary>
		/// Static, so it is shared by every instance; Start and ClearHistory empty it.
		/// </summary>
		private static readonly Stack<string> _history = new Stack<string>();

		private GameObject _definitionsContainer;
		private CanvasGroup _definitionsContainerCanvasGroupComponent;
		private ScrollPanel _scrollPanelComponent;

		/// <summary>Forgets the terms shown before (a new topic starts).</summary>
		public static void ClearHistory()
		{
			_history.Clear();
		}

		protected override void Start()
		{
			base.Start();

			_history.Clear();

			windowComponent = MakeWindow(localThemeXml.SelectSingleNode("window"));
			windowComponent.fitToContent = true;
			// The window follows the scroll panel's size because fitToContent is on.
			windowComponent.contentObjectSizeToFollow = _scrollPanelComponent;
			// The base handler is removed here and is reached only through
			// OnEscapeKeyPressedGoBack, once the history is empty.
			windowComponent.OnEscapeKeyPressed -= OnEscapeKeyPressed;
			windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressedGoBack;

			FillDefinitionsContainer(linkText);
		}

		protected override GameObject MakeWindowContents()
		{
			_definitionsContainer = new GameObject("Definitions");
			_definitionsContainer.AddComponent<RectTransform>();
			_definitionsContainer.AddComponent<LayoutElement>();
			VerticalLayoutGroup layoutGroupComponent = _definitionsContainer.AddComponent<VerticalLayoutGroup>();
			layoutGroupComponent.spacing = 10;
			layoutGroupComponent.childForceExpandHeight = false;
			_definitionsContainerCanvasGroupComponent = _definitionsContainer.AddComponent<CanvasGroup>();

			GameObject scrollPanel = new GameObject("Scroll Panel");
			RectTransform rectTransform = scrollPanel.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
			rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
			rectTransform.sizeDelta = new Vector2(0.0f, 0.0f);
			_scrollPanelComponent = scrollPanel.AddComponent<ScrollPanel>().Initialize(_definitionsContainer);
			_scrollPanelComponent.valign = ScrollPanelVerticalAlign.top;

			return scrollPanel;
		}

		protected override void FillDefinitionsContainer(string linkText)
		{
			AddDefinitions(linkText, _definitionsContainerCanvasGroupComponent, _definitionsContainer, localThemeXml);
		}

		protected override void AllMediaLoaded()
		{
			_definitionsContainerCanvasGroupComponent.alpha = 1;
			_scrollPanelComponent.ScrollToTop();
		}

		public override void SetTerm(string linkText)
		{
			// The term being left is pushed before it is overwritten. After A, B, C the stack
			// holds A and B, so Escape shows B, then A, then closes the window.
			_history.Push(this.linkText);
			this.linkText = linkText;
			FillDefinitionsContainer(linkText);
		}

		private void OnEscapeKeyPressedGoBack(Window target)
		{
			if (_history.Count > 0)
			{
				// The popped term is not pushed again, so going back only ever shrinks the
				// history.
				linkText = _history.Pop();
				FillDefinitionsContainer(linkText);
			}
			else
			{
				OnEscapeKeyPressed(target);
			}
		}
	}
}
