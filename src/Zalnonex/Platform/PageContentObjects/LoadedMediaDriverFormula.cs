/*
 * Renders a multi-step formula document from XML as accordion panels: one panel per step, or one
 * combined panel for zonepops and screenshots. Start reads the themed strings and creates the
 * accordion. It then either finishes at once for the dummy size-probe file or loads the XML file
 * asynchronously; SetFormula takes an already-parsed node instead. ProcessXml walks the steps/step
 * elements, opening a container per step through MakeNewContainer and sending title, media, TB and
 * command children to handlers that fill _currentContainer. Nested media load asynchronously and
 * are counted in _mediaToLoad, and the ready-to-display and trap-released events fire only once
 * that count is zero.
 */
using System;
using System.Text;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Utilities;
using Zalnonex.Platform.PagePresenters;
using Zalnonex.Platform.PageSupport;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.PageContentObjects {
	public partial class LoadedMediaDriverFormula : LoadedMediaDriver {
		public const int 			DEFAULT_WIDTH = 400;
		public const int 			DEFAULT_HEIGHT = 500;
		private const double		DEG_TO_RAD = (Math.PI / 180.0);
		private const double		RAD_TO_DEG = (180.0 / Math.PI);
		private const string		TRUNCATION_SUFFIX = "<size=50%>...</size>";
		private const string		STACKED_FRACTION_SUFFIX = "'''";
		private const string		STACKED_FRACTION_SUFFIX_REGEX = @".*'''$";
		/// <summary>
		/// Passed to AddLineBreakToContainer in combined mode: one break before each step's rule
		/// and two after its heading.
		/// </summary>
		private const int			LINE_SPACING = 8;
		/// <summary>
		/// Used as the minimum height of each step header.
		/// </summary>
		private const float			PARAGRAPH_SPACING = 20f;
		private const int			HEADER_HORIZONTAL_PADDING = 16;
		private const int			HEADER_VERTICAL_PADDING = 8;
		/// <summary>
		/// Padding on all four sides of every step container's VerticalLayoutGroup, in layout
		/// units.
		/// </summary>
		private const int			CONTENT_HORIZONTAL_PADDING = 40;
		private const int			CONTENT_VERTICAL_PADDING = 40;
		private const int			INTER_OPERATOR_SPACING = 16;

		private bool				_useRadians;
		private bool				_showTrailingZeros;
		private bool				_enableVerticalScrollBar;
		private bool				_roundNumbersInsteadOfTruncating;
		private XmlNode				_formatHeading;
		private XmlNode				_formatSubHeading;
		private XmlNode				_formatFormula;
		private XmlNode				_formatVariableDefinitionDescription;
		private XmlNode				_formatVariableDefinitionValue;
		private XmlNode				_formatTextBox;
		private XmlNode				_formatStepHeading;
		/// <summary>
		/// Working formula document; set from the loaded file in Start or from the node given to
		/// SetFormula.
		/// </summary>
		private XmlNode 			_loadedXml;
		/// <summary>
		/// Deep clone taken each time _loadedXml is replaced, so a separate copy of the document as
		/// loaded is kept.
		/// </summary>
		private XmlNode				_loadedXmlBackup;
		/// <summary>
		/// Created in Start; each container built by MakeNewContainer becomes one of its panels, so
		/// it must exist before ProcessXml runs.
		/// </summary>
		private Accordion			_accordionComponent;
		private GameObject			_stepsContainer;
		/// <summary>
		/// Target of every tag handler; in combined mode it is reused across steps instead of being
		/// replaced.
		/// </summary>
		private GameObject 			_currentContainer;
		private BackgroundStyle		_backgroundStyle;
		private bool 				_combineSteps; //steps are combined in one container and all unrelated content is hidden, see SetAppearanceForZonepop below
		private bool 				_useZonepopLayout; //simplifies layout setup specifically for rendering callout zonepops, see SetAppearanceForZonepop below
		/// <summary>
		/// Number of nested LoadedMedia still waiting for OnReadyToDisplay; incremented in
		/// ProcessMediaTag, decremented in its Ready callback, reset to zero in Start and
		/// ProcessXml.
		/// </summary>
		private int					_mediaToLoad;
		private bool				_backupShowTrailingZeros;

		/// <summary>
		/// Themed values are read first because later steps, such as MakeNewContainer, use the STR_
		/// and format fields they set.
		/// </summary>
		protected override void Start() {
			base.Start();
			SetThemedValues();

			_stepsContainer = new GameObject();
			_stepsContainer.transform.SetParent(container.transform, false);
			_accordionComponent = _stepsContainer.AddComponent<Accordion>();
			_accordionComponent.fullThemeXml = fullThemeXml;
			_accordionComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/accordion");
			_accordionComponent.showExpandCollapseButton = true;
			_accordionComponent.collapseUnfocusedPanels = true;
			_accordionComponent.verticalAlignType = Accordion.VerticalAlign.middle;
			// Applies the accordion sizing for the current _enableVerticalScrollBar value;
			// SetInitialEnableVerticalScrollbar reapplies it only when the value changes.
			SetAccordionEnableScrollBar();

			_mediaToLoad = 0;
			_loadedMedia.Clear();

			//this is a dummy formula used only to compute actual size, there is
			//no xml or anything to process, so we're done here
			if (xml.GetString("file") == CalculationPage.DUMMY_FORMULA_FILE_NAME)
			{
				// No steps are processed, so _mediaToLoad stays zero and Complete dispatches
				// ready-to-display straight away.
				Complete();
				return;
			}

			// The load is asynchronous; each local handler removes both subscriptions, so only one
			// of OnComplete or OnError runs, and only once.
			XmlFile p = new XmlFile(this);
			p.OnComplete += OnComplete;
			p.OnError += OnError;
			p.Load(xml.GetString("file"));

			void OnComplete(XmlFile target) {
				p.OnComplete -= OnComplete;
				p.OnError -= OnError;

				_loadedXml = p.xml;
				_loadedXmlBackup = _loadedXml.Clone();
				ProcessLoadedXml();
			}

			void OnError(XmlFile target) {
				p.OnComplete -= OnComplete;
				p.OnError -= OnError;
				// The error path dispatches ready and trap-released directly, without a
				// placeholder texture, so anything waiting on this media is not left blocked.
				MakeError(p.errorMessage);
				DispatchReadyToDisplay();
				DispatchTrapReleased();
			}
		}
		
		/// <summary>
		/// The scrollbar choice is made from the step count before the steps are built; Complete
		/// then sets the placeholder texture and dispatches if no media is pending.
		/// </summary>
		private void ProcessLoadedXml() {
			SetInitialEnableVerticalScrollbar();
			ProcessXml();

			Complete();
		}
		
		/// <summary>
		/// Unlike the file path, this forces a plain white background, clears earlier panels and
		/// does not call Complete, so no placeholder texture is created here.
		/// </summary>
		public void SetFormula(XmlNode formula) {
			_backgroundStyle = BackgroundStyle.PlainSolidWhite;
			_accordionComponent.RemoveAccordionPanels();
			ReplaceGreekCharacterCodes(formula);
			_loadedXml = formula;
			_loadedXmlBackup = _loadedXml.Clone();

			SetInitialEnableVerticalScrollbar();
			ProcessXml();
			
			CheckDispatchReadyToDisplay();
		}

		/// <summary>
		/// Forwards the callout change to every nested media that ProcessMediaTag added to
		/// _loadedMedia.
		/// </summary>
		public override void ModifyCallout(string labelName, string labelValue = null, string labelTextColor = null) {
			foreach (var lm in _loadedMedia) lm.ModifyCallout(labelName, labelValue, labelTextColor);
		}

		/// <summary>
		/// Transparent texture sized by widthToUse and heightToUse; with the default attributes
		/// that is 800 by 1000.
		/// </summary>
		private void Complete() {
			Texture2D placeholderTexture = new Texture2D(widthToUse, heightToUse);
			placeholderTexture.MakeSolid(Color.clear);
			texture = placeholderTexture;

			CheckDispatchReadyToDisplay();
		}
		
		/// <summary>
		/// Called from Complete, SetFormula and each media Ready callback, so whichever of these
		/// finds the count at zero, usually the last media to finish, fires the events.
		/// </summary>
		private void CheckDispatchReadyToDisplay() {
			if (_mediaToLoad == 0) {
				DispatchReadyToDisplay();
				DispatchTrapReleased();
			}
		}

		//must be called when loadedXml or _loadedXmlBackup has beeen instantiated or changed
		private void ProcessXml() {
			_mediaToLoad = 0;

			int currentStepNum = 0;
			_loadedMedia.Clear();
			// SelectNodes is evaluated again for each step to get the total, which is passed as
			// count minus one. With four steps the numbers run 0 to 3 with a total of 3: step 0
			// gets no header, and steps 1 to 3 read as 1 of 3, 2 of 3 and 3 of 3.
			foreach (XmlNode xmlStep in _loadedXml.SelectNodes("steps/step")) {
				MakeNewContainer(currentStepNum, (_loadedXml.SelectNodes("steps/step").Count - 1), xmlStep);
				currentStepNum++;
				foreach (XmlNode child in xmlStep.ChildNodes) {
					// Text, comment and other non-element children are skipped, and element names
					// not listed below are ignored.
					if (child.NodeType == XmlNodeType.Element) {
						switch (child.LocalName) {
							case "title":
								ProcessTitleTag(child);
								break;
							case "media":
								ProcessMediaTag(child);
								break;
							case "TB":
								ProcessTbTag(child);
								break;
							case "command":
								ProcessCommandTag(child); 
								break;
						}
					}
				}
			}

		}

		/// <summary>
		/// Builds a media node of type formula whose file is the dummy name, which Start recognises
		/// and completes without loading anything. Height is three quarters of the width, so a
		/// width of 400 gives 300. The callback receives the media's contentSize once it reports
		/// ready.
		/// </summary>
		public static void ComputeActualSize(XmlNode formulaDisplay, float width, Action<Vector2> onCompleteCallback = null) {

			XmlNode theme = Theme.Instance.xml;

			float mediaWidth = width;
			float mediaHeight = width * 0.75f;

			string dummyIsForScreenshotAttributeText = $"{LoadedMedia.IS_FOR_SCREENSHOT_ATTRIBUTE_NAME}=\"true\"";
			string dummyMediaWidthAttributeText = $"width=\"{mediaWidth.ToString()}\"";
			string dummyMediaHeightAttributeText = $"height=\"{mediaHeight.ToString()}\"";
			string dummyXml = $"<media {dummyIsForScreenshotAttributeText} type=\"formula\" {dummyMediaWidthAttributeText} {dummyMediaHeightAttributeText}>" +
					$"<file>{CalculationPage.DUMMY_FORMULA_FILE_NAME}</file>" +
					"</media>";
			XmlNode dummyMedia = XmlNodeExtensions.Create(dummyXml, false);

			GameObject currentObject = new GameObject();
			LoadedMedia loadedMediaScript = currentObject.AddComponent<LoadedMedia>();
			loadedMediaScript.fullThemeXml = theme;
			loadedMediaScript.localThemeXml = theme.SelectSingleNode("template_component/content/graphic");
			loadedMediaScript.xml = dummyMedia;
			loadedMediaScript.graphicsPath = Location.graphicsPath;
			loadedMediaScript.xmlsPath = Location.xmlsPath;
			loadedMediaScript.allowShowAltText = false;
			loadedMediaScript.allowPrint = false;
			loadedMediaScript.allowZoom = false;
			loadedMediaScript.startVisible = false;
			loadedMediaScript.useTransition = false;

			loadedMediaScript.OnReadyToDisplay += READY;

			void READY(PageContentObject target) {
				loadedMediaScript.OnReadyToDisplay -= READY;
				onCompleteCallback?.Invoke(loadedMediaScript.contentSize);
			}
		}
		
		/// <summary>
		/// Zero until Start has created the accordion.
		/// </summary>
		private Vector2 contentSize {
			get {
				if (_accordionComponent != null) {
					return _accordionComponent.contentSize;
				}
				return new Vector2(0f, 0f);
			}
		}

		/// <summary>
		/// Step 0 yields an empty title. For step 2 of 5 with the step title "Area", the result is
		/// the step text, " 2 ", the of text, " 5", the separator, a space and "Area"; the
		/// separator follows the total with no space before it.
		/// </summary>
		public static string MakeTitle(XmlNode currentStep, int currentStepNumber, int totalNumberOfSteps) {
			string title = "";
			//generate title string based on step number, no title, add title
			string strStep = XmlNodeExtensions.GetString(Theme.Instance.xml, "template_component/content/formula/step_heading/step/display_text");
			string strOf = XmlNodeExtensions.GetString(Theme.Instance.xml, "template_component/content/formula/step_heading/of/display_text");
			string strSep = XmlNodeExtensions.GetString(Theme.Instance.xml, "template_component/content/formula/step_heading/separator_char");
			if (currentStepNumber > 0) {			
				title = strStep + " " + currentStepNumber.ToString() + " " + strOf + " " + totalNumberOfSteps.ToString();

				if (XmlNodeExtensions.GetString(currentStep, "title").CleanUp(false) != "") {
					title += strSep + " " + XmlNodeExtensions.GetString(currentStep, "title").CleanUp(false);
				}
			}
			return title;
		}

		/// <summary>
		/// The attribute value doubled: the default 400 gives 800. Used for the placeholder texture
		/// and the accordion's scale target.
		/// </summary>
		private int widthToUse {
			get {
				return (int)(xml.GetInt("@width", DEFAULT_WIDTH) * 2.0f);
			}
		}
		
		private int heightToUse {
			get {
				return (int)(xml.GetInt("@height", DEFAULT_HEIGHT) * 2.0f);
			}
		}
		
		/// <summary>
		/// Uses the first ScrollPanel under the accordion and returns zero if there is none. When
		/// the vertical scrollbar shows, 30 is added to the width. Start must have run first, since
		/// _accordionComponent is dereferenced.
		/// </summary>
		public Vector2 GetScaledContentSize() {
			Vector2 scaledSize = new Vector2();
			ScrollPanel scrollPanel = _accordionComponent.gameObject.transform.GetComponentInChildren<ScrollPanel>();
			if (scrollPanel != null) {
				scaledSize.x = scrollPanel.contentScaledWidth;
				scaledSize.y = scrollPanel.contentScaledHeight;
				if (scrollPanel.verticalScrollbarVisible) {
					scaledSize.x += 30f;
				}
			}
			return scaledSize;
		}
		
		public bool VerticalScrollbarVisible() {
			ScrollPanel scrollPanel = _accordionComponent.gameObject.transform.GetComponentInChildren<ScrollPanel>();
			return (scrollPanel != null && scrollPanel.verticalScrollbarVisible);
		}
		
		/// <summary>
		/// Strings come from the formula section of the theme (localThemeXml), except
		/// STR_LESS_THAN, which is a fixed character reference. The three highlight, outline and
		/// rule colors all take the heading text color, and the operator line takes the formula
		/// text color, each prefixed with a space and '#'.
		/// </summary>
		private void SetThemedValues() {

			// Grab the language-specific text
			_languageCode = LocalizationUtilities.GetLanguageCodeFromThemeName(fullThemeXml.GetString("theme_name"));
			STR_LET = localThemeXml.GetString("subheading/let/display_text");
			STR_SUBSTITUTE = localThemeXml.GetString("subheading/substitute/display_text");
			STR_THEREFORE = localThemeXml.GetString("subheading/therefore/display_text");
			STR_WHERE = localThemeXml.GetString("subheading/where/display_text");

			STR_EQUALS = localThemeXml.GetString("symbols/EQUALS/display_text");
			STR_NOT_EQUALS = localThemeXml.GetString("symbols/NOT_EQUALS/display_text");
			STR_GREATER_THAN = localThemeXml.GetString("symbols/GREATER_THAN/display_text");
			STR_GREATER_THAN_OR_EQUALS = localThemeXml.GetString("symbols/GREATER_THAN_OR_EQUALS/display_text");
			STR_LESS_THAN = "&#60;";
			STR_LESS_THAN_OR_EQUALS  = localThemeXml.GetString("symbols/LESS_THAN_OR_EQUALS/display_text");
			STR_PLUS = localThemeXml.GetString("symbols/PLUS/display_text");
			STR_MINUS = localThemeXml.GetString("symbols/MINUS/display_text");
			STR_MULTIPLY = localThemeXml.GetString("symbols/MULTIPLY/display_text");
			STR_MULITPLY_DOT = localThemeXml.GetString("symbols/MULTIPLY_DOT/display_text");
			STR_DIVIDE_SLASH = localThemeXml.GetString("symbols/DIVIDE_SLASH/display_text");
			STR_DIVIDE_INLINE = localThemeXml.GetString("symbols/DIVIDE_INLINE/display_text");
			STR_FACTORIAL = localThemeXml.GetString("symbols/FACTORIAL/display_text");
			STR_PLUS_OR_MINUS = localThemeXml.GetString("symbols/PLUS_OR_MINUS/display_text");
			STR_ABSOLUTE_VALUE = localThemeXml.GetString("symbols/ABSOLUTE_VALUE/display_text");
			STR_OPEN_PAREN = localThemeXml.GetString("symbols/OPEN_PAREN/display_text");
			STR_CLOSE_PAREN = localThemeXml.GetString("symbols/CLOSE_PAREN/display_text");
			STR_OPEN_BRACKET = localThemeXml.GetString("symbols/OPEN_BRACKET/display_text");
			STR_CLOSE_BRACKET = localThemeXml.GetString("symbols/CLOSE_BRACKET/display_text");
			STR_OPEN_BRACE = localThemeXml.GetString("symbols/OPEN_BRACE/display_text");
			STR_CLOSE_BRACE = localThemeXml.GetString("symbols/CLOSE_BRACE/display_text");
			STR_SIN = localThemeXml.GetString("symbols/SIN/display_text");
			STR_COS = localThemeXml.GetString("symbols/COS/display_text");
			STR_TAN = localThemeXml.GetString("symbols/TAN/display_text");
			STR_LOG = localThemeXml.GetString("symbols/LOG/display_text");
			STR_LN = localThemeXml.GetString("symbols/LN/display_text");
			STR_ROUND = localThemeXml.GetString("symbols/ROUND/display_text");
			STR_MAX = localThemeXml.GetString("symbols/MAX/display_text");
			STR_MIN = localThemeXml.GetString("symbols/MIN/display_text");
			STR_PERCENT = localThemeXml.GetString("symbols/PERCENT/display_text");

			// Text formats for each kind of content; each is null if the theme lacks that path.
			_formatFormula = localThemeXml.SelectSingleNode("formula/text_field_base");
			_formatHeading = localThemeXml.SelectSingleNode("heading/text_field_base");
			_formatStepHeading = localThemeXml.SelectSingleNode("step_heading/text_field_base");
			_formatSubHeading = localThemeXml.SelectSingleNode("subheading/text_field_base");
			_formatTextBox = localThemeXml.SelectSingleNode("TB/text_field_base");
			_formatVariableDefinitionDescription = localThemeXml.SelectSingleNode("definitions/text_field_base");
			_formatVariableDefinitionValue = localThemeXml.SelectSingleNode("values/text_field_base");

			HIGHLIGHT_COLOR = " #" + localThemeXml.GetString("heading/text_field_base/color");
			FINAL_ANSWER_OUTLINE_COLOR = " #" + localThemeXml.GetString("heading/text_field_base/color");
			HORIZONTAL_RULE_COLOR = " #" + localThemeXml.GetString("heading/text_field_base/color");
			OPERATOR_LINE_COLOR = " #" + localThemeXml.GetString("formula/text_field_base/color");

			STR_STEP = localThemeXml.GetString("step_heading/step/display_text");	
			STR_OF = localThemeXml.GetString("step_heading/of/display_text");	
			STR_SEPARATOR = localThemeXml.GetString("step_heading/separator_char");	
        }

		/// <summary>
		/// Zonepop layout never scrolls; otherwise only a document with more than one step scrolls.
		/// The accordion is updated only when the value actually changes.
		/// </summary>
		private void SetInitialEnableVerticalScrollbar() {
			bool prevValue = _enableVerticalScrollBar;
			if (_useZonepopLayout) {
				_enableVerticalScrollBar = false;
			} else if (_loadedXml != null) {
				_enableVerticalScrollBar = (_loadedXml.SelectNodes("steps/step").Count > 1);
			} else {
				_enableVerticalScrollBar = false;
			}
			
			if (_enableVerticalScrollBar != prevValue) {
				SetAccordionEnableScrollBar();
			}
		}
		
		/// <summary>
		/// scaleToFit is the inverse of scrolling: a single-step formula is scaled to fit
		/// widthToUse, while multi-step content keeps its size and scrolls. The -1 height is passed
		/// through to sizeToScaleTo as given.
		/// </summary>
		private void SetAccordionEnableScrollBar() {
			if (_accordionComponent != null) {
				_accordionComponent.childAlignment = TextAnchor.MiddleCenter;
				_accordionComponent.sizeToScaleTo = new Vector2(widthToUse, -1);
				_accordionComponent.scaleToFit = !_enableVerticalScrollBar;
				_accordionComponent.useChildAlignment = true;
			}
		}
		
		/// <summary>
		/// Sets only flags read while the steps are built, so it must be called before ProcessXml
		/// to change the layout.
		/// </summary>
		public void SetAppearanceForZonepop() {
			//zonepops combine all steps into a single media. _useZonepopLayout controls some zoom settings and other behaviors, _combineSteps controls the steps themselves
			_useZonepopLayout = true;
			_combineSteps = true;
			_backgroundStyle = BackgroundStyle.PlainSolidWhite;
		}

		public void SetAppearanceForScreenshot() {
			//screenshots are similar to zonepops
			//zonepops combine all steps into a single media. _useZonepopLayout controls some zoom settings and other behaviors, _combineSteps controls the steps themselves
			_useZonepopLayout = true;
			_combineSteps = true;
			_backgroundStyle = BackgroundStyle.PlainSolidWhite;
		}
		
		/// <summary>
		/// Two paths. In combined mode, once a container exists, steps after the first get a rule
		/// and a step heading appended to the same container and return early. Otherwise a new
		/// container and header are built and added as an accordion panel.
		/// </summary>
		private void MakeNewContainer(int currentStepNumber, int totalNumberOfSteps, XmlNode currentStep) {
			if (_combineSteps && _currentContainer != null) {
				//we're done with the step header
				if (currentStepNumber > 0) {
					//we don't need it to end with space since there will be more...
					AddLineBreakToContainer(LINE_SPACING);
					AddHorizontalRuleToContainer();
					if (XmlNodeExtensions.GetString(currentStep, "title").CleanUp(false) != "") {
						AddTextToContainer(STR_STEP + " " + currentStepNumber.ToString() + " " + STR_OF + " " + totalNumberOfSteps.ToString() + STR_SEPARATOR + " " + XmlNodeExtensions.GetString(currentStep, "title").CleanUp(false), _formatStepHeading);
					} else {
						AddTextToContainer(STR_STEP + " " + currentStepNumber.ToString() + " " + STR_OF + " " + totalNumberOfSteps.ToString(), _formatStepHeading);
					}

					//more separation between the header and the remainder of the content
					AddLineBreakToContainer(LINE_SPACING);
					AddLineBreakToContainer(LINE_SPACING);
					
					//we're done with setup for an additional step heading
					return;
				}
			} else {
				
				// Steps will become unnecessarily visible on top of each other if they are added without this reference frame
				_currentContainer = new GameObject(_combineSteps ? "Combined Steps Container" : $"Step {currentStepNumber} Container");
				
				// Stretched across the parent's top edge with the pivot at top centre; the height
				// comes from the ContentSizeFitter.
				RectTransform rectTransform = _currentContainer.AddComponent<RectTransform>();
				rectTransform.anchorMin = new Vector2(0, 1);
				rectTransform.anchorMax = new Vector2(1, 1);
				rectTransform.pivot = new Vector2(0.5f, 1f);
				rectTransform.sizeDelta = new Vector2(0, 0);
				
				VerticalLayoutGroup verticalLayoutGroup = _currentContainer.AddComponent<VerticalLayoutGroup>();
				verticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
				verticalLayoutGroup.childForceExpandHeight = false;
				verticalLayoutGroup.padding = new RectOffset(CONTENT_HORIZONTAL_PADDING, CONTENT_HORIZONTAL_PADDING, CONTENT_VERTICAL_PADDING, CONTENT_VERTICAL_PADDING);

				// The vertical fit follows the preferred size, so the container grows with
				// whatever the tag handlers add.
				ContentSizeFitter cntSzFtr = _currentContainer.AddComponent<ContentSizeFitter>();
				cntSzFtr.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

				LayoutElement lEl = _currentContainer.AddComponent<LayoutElement>();
				
				// With separate steps, the first panel squares off its bottom corners, the last
				// (step number equal to the total) its top corners, and middle panels all corners,
				// so the stack reads as one rounded shape. A single-step document has a total of 0
				// and keeps all corners.
				if (_backgroundStyle == BackgroundStyle.ThemedRawImageRounded) {
					RawImageRounded rect = _currentContainer.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("background/raw_image_rounded"));
					if (!_combineSteps && totalNumberOfSteps != 0) {
						if (currentStepNumber == 0) {
							rect.bottomLeftRadius = 0;
							rect.bottomRightRadius = 0;
						} else if (currentStepNumber == totalNumberOfSteps) {
							rect.topLeftRadius = 0;
							rect.topRightRadius = 0;
						} else {
							rect.radius = 0;
						}
					}

					if (!localThemeXml.NodeHasValue("background/raw_image_rounded/fill/color")) {
						// Used only when the theme gives no fill color: the heading color is
						// blended with white using a factor of 0.96.
						rect.color = localThemeXml.GetColor("heading/text_field_base/color").Blend("0xFFFFFF", 0.96f);
					}
					
				} else if (_backgroundStyle == BackgroundStyle.PlainSolidWhite) {
					RawImage rect = _currentContainer.AddComponent<RawImage>();
					rect.color = new Color(1f, 1f, 1f);
				}
				
				_currentContainer.AddComponent<ControllableGroup>();
	 
				// Always created, but it is only given layout, background and a label for steps
				// after the first. Step 0 hands the accordion a bare header together with false as
				// the third argument.
				GameObject header = new GameObject("Header");
				if (currentStepNumber > 0) {

					RectTransform headerRectTransform = header.AddComponent<RectTransform>();
					headerRectTransform.anchorMin = new Vector2(0, 1);
					headerRectTransform.anchorMax = new Vector2(1, 1);
					headerRectTransform.pivot = new Vector2(0.5f, 0.5f);
					headerRectTransform.sizeDelta = new Vector2(0, 0);
					
					VerticalLayoutGroup headerVerticalLayoutGroup = header.AddComponent<VerticalLayoutGroup>();
					headerVerticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
					headerVerticalLayoutGroup.childForceExpandHeight = false;
					headerVerticalLayoutGroup.padding = new RectOffset(HEADER_HORIZONTAL_PADDING, HEADER_HORIZONTAL_PADDING, HEADER_VERTICAL_PADDING, HEADER_VERTICAL_PADDING);

					ContentSizeFitter headerContentSizeFitter = header.AddComponent<ContentSizeFitter>();
					headerContentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

					LayoutElement headerLayoutElement = header.AddComponent<LayoutElement>();
					headerLayoutElement.minHeight = PARAGRAPH_SPACING;
		
					RawImageRounded headerRect = header.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("heading/raw_image_rounded"));
					if (!localThemeXml.NodeHasValue("heading/raw_image_rounded/fill/color")) {
						// Same fallback as the container background, but with a blend factor of
						// 0.75.
						headerRect.color = localThemeXml.GetColor("heading/text_field_base/color").Blend("0xFFFFFF", 0.75f);
					}

					TextFieldBase label;
					if (XmlNodeExtensions.GetString(currentStep, "title").CleanUp(false) != "") {
						label = MakeTextField("&#9660; " + STR_STEP + " " + currentStepNumber.ToString() + " " + STR_OF + " " + totalNumberOfSteps.ToString() + STR_SEPARATOR + " " + XmlNodeExtensions.GetString(currentStep, "title").CleanUp(false), _formatStepHeading, true);
					} else {
						label = MakeTextField("&#9660; " + STR_STEP + " " + currentStepNumber.ToString() + " " + STR_OF + " " + totalNumberOfSteps.ToString(), _formatStepHeading, true);
					}

					label.transform.SetParent(header.transform, false);
					// The accessible text is taken from the label, so it matches the visible step
					// heading.
					header.AddAccessible(IAccessible.ObjectType.FormulaStep, localThemeXml.SelectSingleNode("heading"), text: label.text);
				}
				_accordionComponent.AddAccordionPanel(header, _currentContainer, (currentStepNumber > 0));
			}

		}

		/// <summary>
		/// Step titles are already used by MakeNewContainer when it builds headings, so the tag
		/// itself adds nothing.
		/// </summary>
		private void ProcessTitleTag(XmlNode xml) { }
		
		/// <summary>
		/// The counter is raised before the media is created so that CheckDispatchReadyToDisplay
		/// cannot fire until this media's Ready runs.
		/// </summary>
		private void ProcessMediaTag(XmlNode xml) {
			_mediaToLoad++;
			GameObject currentObjectContainer = new GameObject();
			currentObjectContainer.transform.SetParent(_currentContainer.transform, false);
			RectTransform rectTransform = currentObjectContainer.AddComponent<RectTransform>();
			HorizontalLayoutGroup horizontalLayoutGroupComponent = currentObjectContainer.AddComponent<HorizontalLayoutGroup>();
			horizontalLayoutGroupComponent.childControlHeight = true;
			horizontalLayoutGroupComponent.childControlWidth = true;
			horizontalLayoutGroupComponent.childForceExpandHeight = false;
			horizontalLayoutGroupComponent.childForceExpandWidth = true;
			horizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
			LayoutElement layoutElementComponent = currentObjectContainer.AddComponent<LayoutElement>();
			currentObjectContainer.AddComponent<ControllableGroup>();

			GameObject currentObject = new GameObject();
			LoadedMedia loadedMediaScript = currentObject.AddComponent<LoadedMedia>();
			currentObject.transform.SetParent(currentObjectContainer.transform, false);
			loadedMediaScript.fullThemeXml = fullThemeXml;
			loadedMediaScript.localThemeXml = graphicsLocalThemeXml;
			loadedMediaScript.xml = xml;
			loadedMediaScript.graphicsPath = graphicsPath;
			loadedMediaScript.xmlsPath = xmlsPath;
			loadedMediaScript.allowShowAltText = true;
			loadedMediaScript.allowPrint = true;
			loadedMediaScript.allowZoom = true;
			loadedMediaScript.startVisible = true;
			loadedMediaScript.useTransition = false;
			loadedMediaScript.OnReadyToDisplay += Ready;

			// Read the media height & width metadata and adjust the width of the media
			// which is what is used to determine the max zoom of zoomable media
			void Ready(PageContentObject target) {
				loadedMediaScript.OnReadyToDisplay -= Ready;
				// A LayoutElement's preferredWidth is negative until it is set, so this runs at
				// most once. It takes the media's own width, or 800 when that is negative, and
				// then stops the layout group from driving the width so the fixed value holds. For
				// example, a sizeDelta.x of 640 gives a preferredWidth of 640.
				if (layoutElementComponent.preferredWidth < 0) {
					float newWidth = loadedMediaScript.rectTransform.sizeDelta.x;
					if (newWidth < 0) {
						newWidth = 800;
					}
					layoutElementComponent.preferredWidth = newWidth;
					horizontalLayoutGroupComponent.childControlWidth = false;
				}
				_mediaToLoad--;
				CheckDispatchReadyToDisplay();
			}
			
			// Registered so that ModifyCallout can reach it.
			_loadedMedia.Add(loadedMediaScript);
		}
		
		private void ProcessTbTag(XmlNode xml) {
			// The displayed text is cleaned with CleanUp, while the accessibility text below is
			// read from the node without CleanUp.
			GameObject textFieldGameObject = AddTextToContainer(XmlNodeExtensions.GetString(xml, "text").CleanUp(false), _formatTextBox);
			Component accessibleComponent = textFieldGameObject.AddAccessible(Zalnonex.Platform.UserInterface.Accessibility.IAccessible.ObjectType.StaticText, text: xml.GetString("text"));
			accessibleComponent.gameObject.AddComponent<ControllableGroup>();
		}

	}

}
