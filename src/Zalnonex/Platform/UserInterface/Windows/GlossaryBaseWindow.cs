/*
 * Base for windows that show the definitions of one glossary term. A subclass builds its Window
 * with MakeWindow, which adds a title, the content returned by MakeWindowContents and an OK
 * button. The subclass then fills a container with AddDefinitions, which writes the term header,
 * optional category headers and numbered definitions, and loads each definition's media.
 * AddDefinitions hides that container, counts the media still loading, and calls AllMediaLoaded
 * one frame after the count reaches zero. The OK button, Enter and Escape all dismiss the Window
 * that the subclass stores through the windowComponent property.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.Utilities;
using Zalnonex.Platform.PageContentObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.Windows
{
	/// <summary>Displays a large window with Glossary information for some word.</summary>
	public abstract class GlossaryBaseWindow : MonoBehaviour
	{
		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;

		private string _linkText;
		/// <summary>
		/// Handed, together with _xmlsPath, to every LoadedMedia created in AddDefinitions.
		/// </summary>
		private string _graphicsPath;
		private string _xmlsPath;

		private Window _windowComponent;

		/// <summary>
		/// Makes Dismiss act only once, however many times it is called.
		/// </summary>
		private bool _dismissed = false;

		/// <summary>Gets or sets the full theme for this window, which contains the entire theme
		/// that will be applied to the platform.</summary>
		public XmlNode fullThemeXml { protected get { return _fullThemeXml; } set { _fullThemeXml = value; } }

		/// <summary>Gets or sets the local theme for this window, as a subset of the full XML theme
		/// that will be used to initialize the platform. Therefore, the local theme has only a small subset
		/// of the information that the full theme does.</summary>
		public XmlNode localThemeXml { protected get { return _localThemeXml; } set { _localThemeXml = value; } }

		/// <summary>Gets or sets the text of the link that was clicked to open this Glossary Window.</summary>
		public string linkText { protected get { return _linkText; } set { _linkText = value; } }

		/// <summary>Gets or sets the file path location where media can be found, if this object needs to load media that it refers to.</summary>
		public string graphicsPath { set { _graphicsPath = value; } }

		/// <summary>Gets or sets the file path location where XML files can be found, if this object needs to load other XML files that it refers to.</summary>
		public string xmlsPath { set { _xmlsPath = value; } }

		/// <summary>Determines whether all members of this object which are required for the program to use this object are set and are OK.
		/// Asserts if contract assertions are enabled.</summary>
		protected virtual void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_linkText != null, "_linkText is not null");
			Contract.Requires(_graphicsPath != null, "_graphicsPath is not null");
			Contract.Requires(_xmlsPath != null, "_xmlsPath is not null");
		}

		/// <summary>
		/// Subclasses that override Start should call base.Start so that the checks in
		/// VerifyDependencies still run.
		/// </summary>
		protected virtual void Start()
		{
			VerifyDependencies();
		}

		private void OnDestroy()
		{
			StopAllCoroutines();
		}

		/// <summary>
		/// Builds the window but does not store it; OnClickOk and Dismiss use _windowComponent, so
		/// the caller must assign the result to windowComponent.
		/// </summary>
		protected Window MakeWindow(XmlNode windowTheme)
		{
			Window windowComponent = gameObject.AddComponent<Window>(windowTheme);
			windowComponent.AddToTitleArea(MakeTitle(localThemeXml.SelectSingleNode("title")).gameObject);
			windowComponent.AddToContentArea(MakeWindowContents());
			windowComponent.AddToRightButtonArea(MakeButton(localThemeXml.SelectSingleNode("buttons/ok"), OnClickOk).gameObject);

			windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
			windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;

			return windowComponent;
		}

		private TextFieldBase MakeTitle(XmlNode titleTheme)
		{
			GameObject titleObject = new GameObject();

			var textFieldBaseComponent = titleObject.AddComponent<TextFieldBase>(titleTheme.SelectSingleNode("text_field_base"));

			// The title cannot be interacted with. It is exposed to accessibility as a WindowTitle
			// that carries the text the theme gave it.
			textFieldBaseComponent.interactable = false;

			titleObject.AddAccessible(IAccessible.ObjectType.WindowTitle, titleTheme.SelectSingleNode("text_field_base"), null, textFieldBaseComponent.text);
			titleObject.AddInteractableStatusIgnorer();

			return textFieldBaseComponent;
		}

		protected abstract GameObject MakeWindowContents();

		/// <summary>
		/// The button is created with no parent, so the caller has to place it, as MakeWindow does
		/// with AddToRightButtonArea.
		/// </summary>
		protected ButtonBase MakeButton(XmlNode xml, Action<ButtonBase> onClickCallback)
		{
			void OnButtonInitialized(ButtonBase target)
			{

			}

			var button = new GameObject().MakeButton(xml, OnButtonInitialized);
			button.OnClick += onClickCallback;
			return button;
		}

		/// <summary>
		/// Rebuilds definitionsContainer for one term: a header, then one item per definition, each
		/// holding an optional category header, the numbered text and any media. The local
		/// functions share mediaCount and trigger AllMediaLoaded when loading completes.
		/// </summary>
		protected void AddDefinitions(string linkText, CanvasGroup definitionsContainerCanvasGroupComponent, GameObject definitionsContainer, XmlNode definitionsTheme)
		{
			// Counts distinct classid values; classids A, B, A give 2.
			int CountCategories(XmlNodeList definitions)
			{
				List<string> categoriesList = new List<string>();
				foreach (XmlNode definition in definitions)
				{
					if(!categoriesList.Contains(definition.GetString("classid")))
					{
						categoriesList.Add(definition.GetString("classid"));
					}
				}
				return categoriesList.Count;
			}

			// Each definition item is a centered vertical layout with 10 units of spacing,
			// stacking its category header, text and media.
			GameObject MakeContainerForDefinitionItem(string name)
			{
				GameObject containerItem = new GameObject(name);
				RectTransform rectTransform = containerItem.AddComponent<RectTransform>();
				rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
				rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
				rectTransform.pivot = new Vector2(0.5f, 0.5f);
				rectTransform.sizeDelta = new Vector2(0, 0);

				VerticalLayoutGroup layoutGroupComponent = containerItem.AddComponent<VerticalLayoutGroup>();
				layoutGroupComponent.spacing = 10;

				return containerItem;
			}

			void AddTermHeader(string linkText, XmlNode textFieldBaseTheme, GameObject containerToAddTo)
			{
				GameObject termObject = new GameObject();
				termObject.transform.SetParent(containerToAddTo.transform, false);
				var textFieldBaseComponent = termObject.AddComponent<TextFieldBase>(textFieldBaseTheme);
				// Shows the term that Glossary returns for linkText, not the link text itself.
				textFieldBaseComponent.text = Glossary.Instance.GetTerm(linkText);
				termObject.AddAccessible(IAccessible.ObjectType.GlossaryTerm, textFieldBaseTheme, null, textFieldBaseComponent.text);
			}

			void AddClassId(string classId, XmlNode textFieldBaseTheme, GameObject containerToAddTo)
			{
				GameObject categoryObject = new GameObject();
				categoryObject.transform.SetParent(containerToAddTo.transform, false);
				var textFieldBaseComponent = categoryObject.AddComponent<TextFieldBase>(textFieldBaseTheme);
				textFieldBaseComponent.text = Glossary.Instance.GetClassDescription(classId);
				categoryObject.AddAccessible(IAccessible.ObjectType.GlossaryCategory, textFieldBaseTheme, null, textFieldBaseComponent.text);
			}

			XmlNode titleTheme = definitionsTheme.SelectSingleNode("term/text_field_base");
			XmlNode categoryTheme = definitionsTheme.SelectSingleNode("category/text_field_base");
			XmlNode textFieldBaseTheme = definitionsTheme.SelectSingleNode("definition/text_field_base");
			XmlNode layoutElementTheme = definitionsTheme.SelectSingleNode("definition/graphic/layout_element");

			// The container starts invisible, and nothing in this method raises its alpha again.
			definitionsContainerCanvasGroupComponent.alpha = 0;

			// Counts media that have been created but have not yet reported ready; each handler
			// below lowers it by one.
			int mediaCount = 0;
			void OnMediaReadyToDisplay(PageContentObject target)
			{
				target.OnReadyToDisplay -= OnMediaReadyToDisplay;
				target.Display();
				--mediaCount;
				CheckIfAllMediaLoaded();
			}

			void CheckIfAllMediaLoaded()
			{
				if (mediaCount == 0)
				{
					StartCoroutine(CheckIfAllMediaLoaded_CanDisplay());
				}
			}

			// Waits one frame before calling AllMediaLoaded.
			IEnumerator CheckIfAllMediaLoaded_CanDisplay()
			{
				yield return null;
				AllMediaLoaded();
			}


			// Clears the output of any earlier call, so the container can be refilled for another
			// term.
			definitionsContainer.RemoveChildren();
			(definitionsContainer.transform as RectTransform).DetachChildren();

			string currentCategory = "";
			int definitionNumber = 1;

			// Sorting on classid keeps definitions of the same category next to each other, which
			// the change-of-category checks below depend on.
			var definitions = Glossary.Instance.GetDefinitionsListSortedOnClassId(linkText);

			AddTermHeader(linkText, titleTheme, definitionsContainer);

			foreach (XmlNode definition in definitions)
			{
				// If the term has two or more categories, then each category is displayed
				// as a header above its definitions, and the definition numbering restarts for each category.
				bool termHasMultipleCategories = CountCategories(definitions) > 1;
				// A term with a single definition in a single category gets no number.
				bool termHasMultipleDefinitions = termHasMultipleCategories || definitions.Count > 1;

				// Runs before currentCategory is updated. With classids A, A, B the numbers are 1
				// and 2 under A, then 1 under B. The first category needs no reset, because
				// definitionNumber already starts at 1.
				if (termHasMultipleCategories && currentCategory != "" && currentCategory != definition.GetString("classid"))
				{
					definitionNumber = 1;
				}

				var containerToAddTo = MakeContainerForDefinitionItem("Definition");
				containerToAddTo.transform.SetParent(definitionsContainer.transform, false);

				// Adds a category header only where the category changes, so each run of
				// definitions gets one header.
				if (termHasMultipleCategories && currentCategory != definition.GetString("classid"))
				{
					currentCategory = definition.GetString("classid");

					AddClassId(definition.GetString("classid"), categoryTheme, containerToAddTo);
				}

				// AddDefinition increments definitionNumber through the ref parameter.
				AddDefinition(linkText, definitions, definition, ref definitionNumber, termHasMultipleCategories, termHasMultipleDefinitions, textFieldBaseTheme, containerToAddTo);

				XmlNodeList mediaNodes = definition.SelectNodes("media");
				if (mediaNodes.Count > 0)
				{
					var mediaContainer = new GameObject("Media Container");
					mediaContainer.transform.SetParent(containerToAddTo.transform, false);
					mediaContainer.AddComponent<RectTransform>();
					VerticalLayoutGroup mediaContainerLayoutGroup = mediaContainer.AddComponent<VerticalLayoutGroup>();
					mediaContainerLayoutGroup.childForceExpandWidth = false;
					mediaContainerLayoutGroup.childAlignment = TextAnchor.UpperCenter;

					foreach (XmlNode mediaNode in mediaNodes)
					{
						// Counted before the handler is subscribed, so a ready event always has a
						// matching increment.
						++mediaCount;
						var mediaObject = new GameObject();
						mediaObject.transform.SetParent(mediaContainer.transform, false);
						var media = mediaObject.AddComponent<LoadedMedia>();
						media.fullThemeXml = _fullThemeXml;
						// The media's local theme comes from the graphic template in the full
						// theme, not from this window's local theme.
						media.localThemeXml = _fullThemeXml.SelectSingleNode("template_component/content/graphic");
						media.xml = mediaNode;
						media.graphicsPath = _graphicsPath;
						media.xmlsPath = _xmlsPath;
						media.allowShowAltText = true;
						media.allowPrint = true;
						media.allowZoom = true;
						media.startVisible = true;
						media.useTransition = false;
						media.OnReadyToDisplay += OnMediaReadyToDisplay;

						if (layoutElementTheme != null)
						{
							media.gameObject.AddComponent<LayoutElement>(layoutElementTheme);
						}
					}
				}
			}

			// With no media, no ready event ever arrives, so the completion check has to run here.
			if (mediaCount == 0)
			{
				CheckIfAllMediaLoaded();
			}
		}

		/// <summary>
		/// Adds one definition as a text field. When showBulletHeader is true, the text gets a
		/// number label and a hanging indent made with TextMeshPro indent and line-indent tags. It
		/// then increments definitionNumber for the next call.
		/// </summary>
		internal static void AddDefinition(string linkText, XmlNodeList definitions, XmlNode definition, ref int definitionNumber, bool showCategoryName, bool showBulletHeader,
			XmlNode textFieldBaseTheme, GameObject containerToAddTo)
		{
			// Measures the preferred width, in this field's font, of a label built from index + 1,
			// a no-break space and a period.
			float GetIndent(int index, TextFieldBase textFieldBaseComponent)
			{
				string spaces = "\x00A0";  // Unicode no-break space
				string text = (index + 1).ToString() + spaces + ".";
				var size = textFieldBaseComponent.textMeshProUGuiComponent.GetPreferredValues(text);

				return size.x;
			}

			var definitionObject = new GameObject();
			definitionObject.transform.SetParent(containerToAddTo.transform, false);
			definitionObject.AddComponent<VerticalLayoutGroup>();

			GameObject textFieldBaseObject = new GameObject();
			textFieldBaseObject.transform.SetParent(definitionObject.transform, false);
			TextFieldBase textFieldBaseComponent = textFieldBaseObject.AddComponent<TextFieldBase>(textFieldBaseTheme);

			string definitionNumberAndText = definitionNumber.ToString() + ".\u00A0";

			float previousIndent = GetIndent(definitionNumber, textFieldBaseComponent);
			// A measured width of 30 gives indent 30 and line-indent -30, so the number starts at
			// 0 and wrapped lines line up at 30. With showCategoryName the indent becomes 50, so
			// the first line starts at 20.
			float lineIndent = -previousIndent;
			float indent = previousIndent;

			if (showCategoryName)
			{
				indent += 20;
			}

			// HighlightGlossaryTerms marks up glossary terms inside the definition text, given the
			// current term.
			textFieldBaseComponent.text = (showBulletHeader ? "<indent=" + indent + "><line-indent=" + lineIndent + ">" + definitionNumberAndText : "")
				+ Glossary.Instance.HighlightGlossaryTerms(definition.GetString("text"), Glossary.Instance.GetTerm(linkText))
				+ (showBulletHeader ? "</line-indent></indent>" : "")
				;

			textFieldBaseComponent.gameObject.AddComponent<FingerCursorForLink>();

			// Screen readers get a plain "n. text" string without the indent tags.
			definitionObject.AddAccessible(IAccessible.ObjectType.GlossaryDefinition, textFieldBaseTheme, null, definitionNumber.ToString() + ". " + definition.GetString("text"));

			++definitionNumber;
		}

		/// <summary>
		/// Must hold the Window that MakeWindow returned, because OnClickOk and Dismiss both act on
		/// it.
		/// </summary>
		protected Window windowComponent { get { return _windowComponent; } set { _windowComponent = value; } }

		private void OnClickOk(ButtonBase target)
		{
			_windowComponent.Dismiss();
		}

		protected void OnEnterKeyPressed(Window target)
		{
			OnClickOk(null);
		}

		protected void OnEscapeKeyPressed(Window target)
		{
			OnClickOk(null);
		}

		protected abstract void FillDefinitionsContainer(string linkText);
		protected abstract void AllMediaLoaded();
		/// <summary>
		/// Public entry point through which a caller sets the term this window shows.
		/// </summary>
		public abstract void SetTerm(string linkText);

		public void Dismiss()
		{
			if (!_dismissed)
			{
				_dismissed = true;
				// The null check lets Dismiss run before a window has been stored.
				if (_windowComponent != null)
					_windowComponent.Dismiss();
			}
		}
	}
}
