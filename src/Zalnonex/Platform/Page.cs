/*
 * Builds one on-screen page of a course from an XML node and keeps its layout, background,
 * visibility and interaction icon in step with the page presenter that drives it. Awake creates a
 * full-stretch rect, a RawImage background, a CanvasGroup that starts hidden, and three child
 * panels (text, second text, media). The theme XML and media-background setters must be assigned
 * before Start. Load picks a PagePresenterBase subclass from the node's name and interaction type,
 * adds it to this game object with the panels and the SetLayout and RemoveItems delegates, and
 * subscribes to its events. When the presenter reports it is ready, the page rebuilds its layout,
 * waits for an IPageLayoutGroup to finish if one is in use, paints the background, becomes visible
 * and raises OnReadyToDisplay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.PagePresenters;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform
{
	/// <summary>
	/// This page class contains layout panels used to display media and text.
	/// This page class also holds the layout group component that produces the page's layout.
	/// </summary>
	public class Page : MonoBehaviour, IThemed, IPausable, IPageable, IControllableGroup
	{
		/*********************************************************************************/
		#region Instance Variables

		// Theme data for the entire course, which represents all children of 'course'.
		private XmlNode _fullThemeXml;

		// The theme data for the local context, which represents all children of 'course/theme'
		private XmlNode _localThemeXml;

		// Whether the background of the media pane is painted.
		private bool? _showMediaPanelBackground;

		// Component reference
		private RectTransform _rectTransformComponent;

		// Component reference
		private RawImage _rawImageComponent;

		// Layout panel that contains all of the media of this page.
		private GameObject _layoutPanelMedia;

		// Component reference
		private LayoutPanelMedia _layoutPanelMediaComponent;

		// Layout panel that contains all of the text of this page.
		private GameObject _layoutPanelText;

		// Component reference
		private LayoutPanelText _layoutPanelTextComponent;

		// Layout panel that contains all of the additional text of this page.
		private GameObject _layoutPanelText2;

		// Component reference
		private LayoutPanelText _layoutPanelTextComponent2;

		// Component reference: PagePresenter that holds the xml for this page, and manages navigation, trapping, and animation of the page.
		private PagePresenterBase _pagePresenter;

		// Component reference
		private LayoutGroup _layoutGroupComponent;

		// Component reference
		private CanvasGroup _canvasGroupComponent;

		// The contents of this page's interactionInstructions attribute.
		private string _interactionInstructions;

		// Component reference
		private InteractionIcon _interactionIconComponent;

		// An offset applied when the page starts.
		private int _firstPageOffset;

		/// <summary> Whether processors will run during this pages active display. </summary>
		private bool _paused;

		// Cache the contentRectangle from the layout group, this should not change.
		private Rect _contentRectangle;

		// The title of the loaded page.
		private string _title = "";

		#endregion Instance Variables
		/*********************************************************************************/
		#region Events

		private event Action<NavigationTarget> _onNavigate;
		/// <summary>
		/// Like _onNavigate, these backing delegates are wrapped by the public events below and are
		/// nulled in OnDestroy, which drops every outside subscriber at once.
		/// </summary>
		private event Action<Page> _onReadyToDisplay;
		private event Action<Page> _onDisplayComplete;
		/// <summary>
		/// Raised only from OnNavigateFromTitlePage, which is subscribed only when LoadPage creates
		/// a TitlePage presenter; other page types never raise it.
		/// </summary>
		public event Action<NavigationTarget> OnNavigate
		{
			add
			{
				_onNavigate += value;
			}
			remove
			{
				_onNavigate -= value;
			}
		}
		/// <summary>
		/// Raised from RebuildPanels after the background has been painted and the page made
		/// visible, so subscribers can rely on the page being shown.
		/// </summary>
		public event Action<Page> OnReadyToDisplay
		{
			add
			{
				_onReadyToDisplay += value;
			}
			remove
			{
				_onReadyToDisplay -= value;
			}
		}
		/// <summary>
		/// Forwarded unchanged from the current presenter's OnDisplayComplete.
		/// </summary>
		public event Action<Page> OnDisplayComplete
		{
			add
			{
				_onDisplayComplete += value;
			}
			remove
			{
				_onDisplayComplete -= value;
			}
		}

		#endregion Events
		/*********************************************************************************/
		#region Properties

		public XmlNode fullThemeXml
		{
			// Write-only; Start fails its dependency check unless this is set first. The same node
			// is then handed to both text panels, to every presenter created by LoadPage and to
			// the interaction icon.
			set
			{
				_fullThemeXml = value;
			}
		}

		/// <summary>
		/// Supplies the content rectangles, margins, text background alpha and icon placement used
		/// in SetLayout and the icon code; it must be set before Start.
		/// </summary>
		public XmlNode localThemeXml
		{
			set
			{
				_localThemeXml = value;
			}
		}

		/// <summary>
		/// Backed by a nullable so VerifyDependencies can tell "never set" from false; the private
		/// getter reads Value, which throws InvalidOperationException if nothing was ever assigned.
		/// </summary>
		public bool showMediaPanelBackground
		{
			private get
			{
				return _showMediaPanelBackground.Value;
			}
			set
			{
				_showMediaPanelBackground = value;
			}
		}

		#endregion Properties
		/*********************************************************************************/
		#region Lifecycle Methods (Awake, Start, OnDestroy)

		/// <summary>
		/// Make sure all dependencies are set.
		/// </summary>
		private void VerifyDependencies()
        {
			// All three values must be assigned by their setters before Start runs, because Start
			// reads each of them right after this check.
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_showMediaPanelBackground.HasValue, "_showMediaPanelBackground is not null");
		}

		/// <summary>
		/// Builds sub-components.
		/// </summary>
		private void Awake()
		{
			//Add and reference a rect transform
			_rectTransformComponent = gameObject.AddComponent<RectTransform>();
			// Anchors spanning 0..1 with zero offsets stretch the page to fill its parent rect
			// exactly.
			_rectTransformComponent.anchorMin = new Vector2(0,0);
			_rectTransformComponent.anchorMax = new Vector2(1,1);
			_rectTransformComponent.offsetMin = new Vector2(0, 0);
			_rectTransformComponent.offsetMax = new Vector2(0, 0);

			// This RawImage is the page background; it stays unpainted until RebuildPanels passes
			// it to the media panel's SetRawImage.
			_rawImageComponent = gameObject.AddComponent<RawImage>();

			_canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
			// Alpha 0 means the visible getter reads false from the start; the page stays hidden
			// until the visible setter is given true.
			_canvasGroupComponent.alpha = 0;

			// The three panels are created in the order text, second text, media, but SetLayout
			// later reorders their siblings; each panel's instruction requests are routed to
			// AddInstructions through OnInstructionsRequestedListener.
			_layoutPanelText = new GameObject();
			_layoutPanelText.transform.SetParent(gameObject.transform, false);
			_layoutPanelTextComponent = _layoutPanelText.AddComponent<LayoutPanelText>();
			_layoutPanelTextComponent.OnInstructionsRequested += OnInstructionsRequestedListener;

			_layoutPanelText2 = new GameObject();
			_layoutPanelText2.transform.SetParent(gameObject.transform, false);
			_layoutPanelTextComponent2 = _layoutPanelText2.AddComponent<LayoutPanelText>();
			_layoutPanelTextComponent2.OnInstructionsRequested += OnInstructionsRequestedListener;

			_layoutPanelMedia = new GameObject();
			_layoutPanelMedia.transform.SetParent(gameObject.transform, false);
			_layoutPanelMediaComponent = _layoutPanelMedia.AddComponent<LayoutPanelMedia>();
			_layoutPanelMediaComponent.OnInstructionsRequested += OnInstructionsRequestedListener;
		}

		/// <summary>
		/// Passes the theme data and settings to the panels.
		/// </summary>
		private void Start()
        {
			// The check runs first because the assignments that follow read the fields it
			// verifies.
			VerifyDependencies();

			_layoutPanelTextComponent.fullThemeXml = _fullThemeXml;
			_layoutPanelTextComponent.localThemeXml = _localThemeXml;

			_layoutPanelTextComponent2.fullThemeXml = _fullThemeXml;
			_layoutPanelTextComponent2.localThemeXml = _localThemeXml;

			// Only the media panel receives this flag; the text panels get their background
			// settings per node in SetLayout instead.
			_layoutPanelMediaComponent.showBackground = showMediaPanelBackground;
		}

		/// <summary>
		/// Clean up page resources.
		/// </summary>
		private void OnDestroy()
		{
			// Nulling the backing delegates releases all outside listeners so nothing is called on
			// a page that is being destroyed.
			_onNavigate = null;
			_onReadyToDisplay = null;
			_onDisplayComplete = null;

			// Stops a pending CoWaitFor, so RebuildPanels cannot run on a page that is being torn
			// down.
			StopAllCoroutines();

			// The presenter is a component on this same game object, so this removes the component
			// rather than a separate object.
			Destroy(_pagePresenter);
			// The icon lives on its own child object, which is destroyed as a whole and the field
			// cleared.
			if (_interactionIconComponent != null)
			{
				Destroy(_interactionIconComponent.gameObject);
				_interactionIconComponent = null;
			}
			Destroy(_layoutPanelText);
			Destroy(_layoutPanelMedia);
		}

		#endregion Lifecycle Methods (Awake, Start, OnDestroy)
		/*********************************************************************************/
		#region Loading and Setting XML

		public int firstPageOffset
		{
			// Read only in LoadPage, and only for TitlePage presenters, so it must be set before
			// Load is called with a header node.
			set
			{
				_firstPageOffset = value;
			}
		}

		/// <summary>
		/// Removes the presenter and destroys its game object.
		/// </summary>
		public void Clear() {
			// Passing null runs Load's empty path: the glossary is reset with null, instructions
			// are emptied, a transparent background is set, the page is hidden and the old
			// presenter destroyed without a new one being created.
			Load(null, false, true);
		}

		/// <summary>
		/// Loads xml, the node should always be a &lt;page&gt;, &lt;header&gt;, &lt;content&gt; or any of the SRTypeOneAndTwo Document Types.
		/// </summary>
		/// <param name="xml"></param>
		public void Load(XmlNode xml, bool startVisible, bool useTransition)
		{
			// Clear out the old glossary flags.
			Glossary.Instance.Reset(xml);

			//Set the interactionInstructions.
			if (xml != null)
			{
				// The cleaned, trimmed attribute text; AddInteractionIcon treats an empty string
				// as "no page instructions".
				_interactionInstructions = xml.GetString("@interaction_instructions").CleanUp().Trim();
			}
			else
			{
				_interactionInstructions = "";
			}

			if (xml != null)
			{ // If xml attributes exist.
				//Set a default background.
				_backgroundFill = xml.GetString("@background_fill");
				// Opaque white is passed as the default argument for the colour lookup; the fill
				// and colour are stored here and only used later, in RebuildPanels.
				_backgroundColor = xml.GetColor("@background_color", new Color(1,1,1));
			}
			else
			{ // If not, then just set a fully transparent background as default.
				// With no node the defaults are a colour fill with alpha 0, i.e. a fully
				// transparent background.
				_backgroundFill = "color";
				_backgroundColor = new Color(1, 1, 1, 0);
			}

			// The page is hidden before its presenter is swapped; it becomes visible again only
			// through RebuildPanels or OnLayoutComplete.
			visible = false;

			// DestroyImmediate rather than Destroy, because Destroy is deferred to the end of the
			// frame and the old presenter would otherwise still sit on this game object next to
			// the new one added by LoadPage; the field then refers to a destroyed component, which
			// Unity's null comparison treats as null.
			DestroyImmediate(_pagePresenter);
			// Both text backgrounds are switched off here; SetLayout turns them on again from the
			// node's @show_text_background attribute.
			_layoutPanelTextComponent.showBackground = false;
			_layoutPanelTextComponent2.showBackground = false;

			if (xml != null)
			{
				string nodeName = xml.LocalName;

				// The self-review document checks come before any node-name test, so those
				// document types choose their presenter regardless of the node's name.
				if (xml.IsDocumentTypeSelfReviewTypeOne())
				{
					_title = "";
					_pagePresenter = LoadPage<PagePresenters.SelfReviewType1Page>(xml);
				}
				else if (xml.IsDocumentTypeSelfReviewTypeTwo())
				{
					_title = "";
					_pagePresenter = LoadPage<PagePresenters.SelfReviewType2Page>(xml);
				}
				else if (nodeName == "header")
				{ // A header node is presented as the title page.
					_title = "";
					_pagePresenter = LoadPage<PagePresenters.TitlePage>(xml);
				}
				else if (nodeName == "content")
				{
					// Only content and page nodes carry a title; every other branch sets it to the
					// empty string.
					_title = xml.GetString("title").CleanUp();
					_pagePresenter = LoadPage<PagePresenters.NormalContentPage>(xml);
				}
				else if (nodeName == "page")
				{
					_title = xml.GetString("title").CleanUp();
					// For page nodes the interaction type picks the presenter: a page whose
					// interaction type is "calc" and that has two subcalculation children gets a
					// CalculationSequencePage, while the same page with no subcalculation children
					// gets a CalculationPage; an unlisted type falls through to NormalContentPage.
					string interactionType = xml.GetInteractionType();

					if (interactionType == "calc" || interactionType == "calculation")
					{
						if (xml.SelectNodes("subcalculation").Count > 0)
						{
							_pagePresenter = LoadPage<PagePresenters.CalculationSequencePage>(xml);
						}
						else
						{
							_pagePresenter = LoadPage<PagePresenters.CalculationPage>(xml);
						}
					}
					else if (interactionType == "classification")
					{
						_pagePresenter = LoadPage<PagePresenters.ClassificationTypeOnePage>(xml); // We have multiple formats for classification.
					}
					else if (interactionType == "classification_type_2")
					{
						_pagePresenter = LoadPage<PagePresenters.ClassificationTypeTwoPage>(xml); // We have multiple formats for classification.
					}
					else if (interactionType == "combo")
					{
						_pagePresenter = LoadPage<PagePresenters.ComboBoxPage>(xml);
					}
					else if (interactionType == "dnd")
					{
						_pagePresenter = LoadPage<PagePresenters.DragAndDropPage>(xml);
					}
					else if (interactionType == "find_and_fix")
					{
						_pagePresenter = LoadPage<PagePresenters.FindAndFixPage>(xml);
					}
					else if (interactionType == "multiple_choice")
					{
						_pagePresenter = LoadPage<PagePresenters.MultipleChoicePage>(xml);
					}
					else if (interactionType == "step_sequence")
					{
						_pagePresenter = LoadPage<PagePresenters.StepSequencePage>(xml);
					}
					else if (interactionType == "steps")
					{
						_pagePresenter = LoadPage<PagePresenters.StepsPage>(xml);
					}
					else
					{ // Default, include no interactions.
						_pagePresenter = LoadPage<PagePresenters.NormalContentPage>(xml);
					}
				}

				// The startVisible and useTransition arguments are copied onto the newly created
				// presenter.
				_pagePresenter.startVisible = startVisible;
				_pagePresenter.useTransition = useTransition;

				// Both the trap-release and the mark-complete events end in MarkComplete; each
				// handler unsubscribes itself when it fires.
				_pagePresenter.OnReadyToDisplay += OnPagePresenterReadyToDisplay;
				_pagePresenter.OnDisplayComplete += OnPagePresenterDisplayComplete;
				_pagePresenter.OnShowInteractionInstructions += OnPagePresenterShowInteractionInstructions;
				_pagePresenter.OnHideInteractionInstructions += OnPagePresenterHideInteractionInstructions;
				_pagePresenter.OnTrapReleased += OnPagePresenterTrapReleased;
				_pagePresenter.OnRequestMarkComplete += OnPageRequestMarkComplete;
			}
			else
			{
				// No presenter is created on this path, so no presenter events will arrive for it.
				_title = "";
			}
		}

		#endregion Loading and Setting XML
		/*********************************************************************************/
		#region Private Methods: functions to control the pages state, and it's children.

		public void BeginDisplay()
		{
			// The page's pause state is pushed to the presenter just before it starts displaying,
			// so a pause set while no presenter existed still applies; this dereferences the
			// presenter, so a page must be loaded first.
			_pagePresenter.paused = _paused;
			_pagePresenter.BeginDisplay();
		}

		/// <summary>
		/// Whether the processors of components contained in the page will run.
		/// </summary>
		public bool paused
		{
			get
			{
				return _paused;
			}
			set
			{
				// The presenter is only told about real changes and only if it exists, while the
				// media panel is updated on every assignment, even when the value is unchanged.
				if (_paused != value)
				{
					_paused = value;
					if (_pagePresenter != null)
					{
						_pagePresenter.paused = _paused;
					}
				}
				_layoutPanelMediaComponent.paused = paused;
			}
		}

		public bool displayComplete
		{
			get
			{
				// False whenever no presenter is loaded.
				return _pagePresenter != null && _pagePresenter.displayComplete;
			}
		}

		// Dynamically invoke a page presenter based on event.
		private PagePresenterBase LoadPage<T>(XmlNode xml) where T : PagePresenterBase
        {
			// The presenter is added as a component on this game object and receives the theme
			// nodes, the XML, the location paths and the panel references it will fill.
			T newPage = gameObject.AddComponent<T>();
			newPage.fullThemeXml = _fullThemeXml;
			newPage.localThemeXml = _localThemeXml;
			newPage.xml = xml;
			newPage.graphicsPath = Location.graphicsPath;
			newPage.xmlsPath = Location.xmlsPath;
			newPage.themeGraphicsPath = Location.themeGraphicsPath;
			newPage.layoutPanelMediaComponent = _layoutPanelMediaComponent;
			newPage.layoutPanelTextComponent = _layoutPanelTextComponent;
			// The second text panel is used only for a "vertical" layout on a node that has no
			// text safe area, is not a header and is not a classification or step_sequence
			// interaction; for example a page with layout "left" gets null here and the panel
			// object is deactivated.
			if (xml.NodeHasTextSafeArea())
            { // If the node has a text safe area, we don't get to use layoutPanelText2.
				_layoutPanelTextComponent2.gameObject.SetActive(false);
				newPage.layoutPanelTextComponent2 = null;
            }
			else if (xml.LocalName == "header")  // The first page of the lesson is a header.
			{ // No second text panel wherever there is a header.
				_layoutPanelTextComponent2.gameObject.SetActive(false);
				newPage.layoutPanelTextComponent2 = null;
			}
			else if (xml.GetInteractionType() == "classification" || xml.GetInteractionType() == "classification_type_2")
			{ // Classification never enables the second text panel.
				_layoutPanelTextComponent2.gameObject.SetActive(false);
				newPage.layoutPanelTextComponent2 = null;
			}
			else if (xml.GetInteractionType() == "step_sequence")
			{ // Step sequence only has one text panel.
				_layoutPanelTextComponent2.gameObject.SetActive(false);
				newPage.layoutPanelTextComponent2 = null;
			}
			else
			{
				switch (xml.GetLayoutType())
				{
					case "vertical":
						_layoutPanelTextComponent2.gameObject.SetActive(true); // Reactivate the second text panel.
						newPage.layoutPanelTextComponent2 = _layoutPanelTextComponent2;
						break;
					case "bottom":
					case "top":
					case "left":
					case "right":
					default:
						_layoutPanelTextComponent2.gameObject.SetActive(false);
						newPage.layoutPanelTextComponent2 = null;
						break;
				}
			}
			// These delegates let the presenter drive this page's SetLayout and RemoveItems
			// without holding a reference to the page.
			newPage.setLayout = SetLayout;
			newPage.removeItems = RemoveItems;

			// The check compares exact types, so subclasses of TitlePage are not wired up;
			// Convert.ChangeType returns the object itself because its runtime type already is
			// TitlePage.
			if (typeof(T) == typeof(TitlePage))
			{
				((TitlePage)Convert.ChangeType(newPage, typeof(TitlePage))).OnNavigate += OnNavigateFromTitlePage;
				((TitlePage)Convert.ChangeType(newPage, typeof(TitlePage))).firstPageOffset = _firstPageOffset;
			}
			return newPage;
        }

		/// <summary>
		/// Relays a title page's navigation request to the page's own OnNavigate subscribers.
		/// </summary>
		private void OnNavigateFromTitlePage(NavigationTarget target)
        {
			if (_onNavigate != null)
            {
				_onNavigate(target);
            }
        }

		// Handle PagePresenter events.
		private void OnPagePresenterReadyToDisplay(PagePresenterBase target)
		{
			// Forces the page rect's layout to rebuild at once, before any waiting or painting
			// starts.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformComponent);

			// Page layout groups finish their work over later frames, so the coroutine polls until
			// layoutComplete is true; any other layout group is treated as complete at once.
			if (_layoutGroupComponent is IPageLayoutGroup)
			{ // Wait to rebuild the layout for these instead.
				StartCoroutine(CoWaitFor((IPageLayoutGroup)_layoutGroupComponent));
			}
			else
			{
				RebuildPanels();
			}
		}

		/// <summary>
		/// Passes the presenter's completion straight on to the page's OnDisplayComplete
		/// subscribers.
		/// </summary>
		private void OnPagePresenterDisplayComplete(PagePresenterBase target)
		{
			if (_onDisplayComplete != null)
			{
				_onDisplayComplete(this);
			}
		}

		private void OnPagePresenterShowInteractionInstructions(PagePresenterBase target)
		{
			ShowInteractionInstructions();
		}

		private void OnPagePresenterHideInteractionInstructions(PagePresenterBase target)
		{
			HideInteractionInstructions();
		}

		private void OnPagePresenterTrapReleased(ITrappable target)
		{
			// The handler removes itself, so a single trap release marks the page complete only
			// once.
			target.OnTrapReleased -= OnPagePresenterTrapReleased;
			MarkComplete();
		}

		private void OnPageRequestMarkComplete(PagePresenterBase target)
		{
			// Both subscriptions are removed, so after an explicit completion request neither the
			// trap release nor a repeated request calls MarkComplete again.
			target.OnTrapReleased -= OnPagePresenterTrapReleased;
			target.OnRequestMarkComplete -= OnPageRequestMarkComplete;
			MarkComplete();
		}

		private void MarkComplete()
		{
			// Completion is recorded against the presenter's XML node; the icon is told only when
			// it is still attached under a parent.
			Location.MarkAsCompleted(_pagePresenter.xml);

			if (_interactionIconComponent != null && _interactionIconComponent.transform.parent != null)
			{
				_interactionIconComponent.MarkComplete();
			}
		}

		#endregion Private Methods
		/*********************************************************************************/
		#region Media Controls for PausePlayPseudo.cs

		/// <summary>
		/// Used by PausePlayPseudo to access contained loaded media objects.
		/// </summary>
		/// <returns></returns>
		public List<LoadedMedia> GetLoadedMediaComponents()
		{
			List<LoadedMedia> result = new List<LoadedMedia>();
			// GetComponentsInChildren also checks the media panel object itself, and by default
			// skips inactive objects.
			LoadedMedia[] lms = _layoutPanelMedia.gameObject.GetComponentsInChildren<LoadedMedia>();
			foreach (LoadedMedia lm in lms)
			{
				result.Add(lm);
			}
			return result;
		}

        #endregion
        /*********************************************************************************/
        #region Interaction Instructions

		private void OnInstructionsRequestedListener(List<InteractionInstruction> interactionInstructions)
        {
			// Every panel's instruction request arrives here and is handled exactly like an
			// outside call to AddInstructions.
			AddInstructions(interactionInstructions);
        }

		public void AddInstructions(List<InteractionInstruction> interactionInstructions)
		{
			// Add the instructions pane icon, creating it as necessary.
			if (interactionInstructions != null && interactionInstructions.Count > 0 && _interactionIconComponent == null)
			{
				AddInteractionIcon(true);
			}
			// A null parent means the icon object has been detached; in that case, or when no icon
			// could be created, each instruction is dismissed at once instead of being queued.
			if (_interactionIconComponent != null && _interactionIconComponent.transform.parent != null)
			{
				_interactionIconComponent.AddInstructions(interactionInstructions, "");
			}
			else
			{
				// The InteractionIcon is not available, so dismiss the InteractionInstructions right away.
				foreach (InteractionInstruction interactionInstruction in interactionInstructions)
				{
					interactionInstruction.Dismiss();
				}
			}
		}

		public void HideInteractionInstructions()
		{
			// Nothing happens if there is no icon or it has been detached from the page.
			if (_interactionIconComponent != null && _interactionIconComponent.transform.parent != null)
			{
				_interactionIconComponent.HideInstructions();
			}
		}

		/// <summary>
		/// This method is also used by the keyboard processor for Alt+M or "menu key" "m".
		/// </summary>
		public void ShowInteractionInstructions()
		{
			// A calculation page nested inside a CalculationSequencePage leaves the icon to that
			// parent and returns without doing anything.
			if (_pagePresenter as CalculationPage != null)
			{ // If it's a calculation page, the parent will handle the icon.
				if (gameObject.GetComponentInParent<CalculationSequencePage>() != null)
				{
					return;
				}
			}

			// A detached icon is destroyed and replaced with a new one; this call only recreates
			// it and does not open the instructions.
			if (_interactionIconComponent != null && _interactionIconComponent.transform.parent == null)
			{ // This means the icon object is detached, so it is replaced.
				Destroy(_interactionIconComponent.gameObject);
				_interactionIconComponent = null;
				AddInteractionIcon(false);
				return;
			}
			// Otherwise, we can run this as normal.
			if (_interactionIconComponent != null)
			{
				OnShowInstructions(_interactionIconComponent);
			}
			else
			{
				// With no icon yet, one is created without forcing, so it appears only if the
				// page, its panels or the course call for it.
				AddInteractionIcon(false);
			}
		}

		/// <summary>
		/// show is OR-ed across every source that can require an icon. Example: no instructions
		/// attribute, no presenter or panel needing an icon, but the course requires one on a
		/// non-branch page; show is false at the visited test, so visited becomes false, and show
		/// then turns true, so an unvisited icon is created. When a panel requires the icon,
		/// visited comes from the page's recorded completion instead.
		/// </summary>
		private void AddInteractionIcon(bool force = false)
		{
			bool visited;
			bool show = false;

			show |= force; 

			show |= _interactionInstructions != ""; 

			show |= _pagePresenter != null && _pagePresenter.requiresInteractionIcon; 

			show |= _layoutPanelMediaComponent.requiresInteractionIcon; 

			show |= _layoutPanelTextComponent.requiresInteractionIcon; 

			show |= _layoutPanelTextComponent2.requiresInteractionIcon;

			if (show == false && Main.Instance.requiresInteractionIcon)
			{ // The icon is only shown because the course requires it, so it starts as not visited.
				visited = false;
			}
			else
			{
				visited = Location.HasBeenCompleted(_pagePresenter.xml);
			}

			// Branch pages never get an icon only because the course requires one; they need a
			// page- or panel-level reason.
			if (_pagePresenter.isBranchPage == false)
			{
				show |= Main.Instance.requiresInteractionIcon;
			}

			if (show)
			{
				GameObject go = new GameObject();
				go.transform.SetParent(gameObject.transform, false);
				_interactionIconComponent = go.AddComponent<InteractionIcon>();
				_interactionIconComponent.fullThemeXml = _fullThemeXml;
				// The icon receives only the interaction_instructions subtree of the local theme,
				// not the whole local theme.
				_interactionIconComponent.localThemeXml = _localThemeXml.SelectSingleNode("interaction_instructions");
				_interactionIconComponent.themeGraphicsPath = Location.themeGraphicsPath;
				_interactionIconComponent.position = interactionIconPosition; // <-- This MUST be called after you have set local theme xml.
				_interactionIconComponent.visited = visited;
				_interactionIconComponent.OnShowInstructions += OnShowInstructions;
				_interactionIconComponent.OnHideInstructions += OnHideInstructions;
			}
		}

		/// <summary>
		/// Starts from the page centre and moves to the inner bottom-right corner of the window.
		/// Example: a 1000x800 page inside a 1200x900 window with a 10 right frame and a 20 bottom
		/// frame gives x = -500 + 600 - 10 = 90 and y = 400 - 450 + 20 = -30, before the theme's
		/// placement offset is added.
		/// </summary>
		private Vector2 interactionIconPosition
		{
			get
			{
				Vector2 position = new Vector2(0, 0);

				RectTransform pageTransform = ((Transform)gameObject.transform).GetComponent<RectTransform>();

				// Get page dimensions.
				Vector2 pageContainerSize = pageTransform.GetWindowSize(false);
				float bottomFrameThickness = pageTransform.GetWindowBottomFrameThickness();
				float rightFrameThickness = pageTransform.GetWindowRightFrameThickness();
				position.x -= _rectTransformComponent.rect.width * 0.5f;
				position.y += _rectTransformComponent.rect.height * 0.5f;
				position.x += pageContainerSize.x * 0.5f;
				position.y -= pageContainerSize.y * 0.5f;
				position.x -= rightFrameThickness;
				position.y += bottomFrameThickness;

				// Apply the icon position offset.
				if (pageTransform.IsContainedInWindow())
				{
					// Pages shown inside a window use the branch placement offset from the theme;
					// all other pages use the main placement offset.
					position += _localThemeXml.GetVector2("interaction_instructions/icon/placement/branch");
				}
				else
				{
					position += _localThemeXml.GetVector2("interaction_instructions/icon/placement/main");
				}
				return position;
			}
		}

		private void OnShowInstructions(InteractionIcon target)
		{
			if (visible == true)
			{ // This check prevents us from showing instructions when the page visibility is off.
				// The list is rebuilt on every request, page instructions first and course
				// instructions after; with no presenter an empty list is passed along with the
				// attribute text.
				List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();
				if (_pagePresenter != null)
				{ // Page instructions.
					interactionInstructions.AddRange(_pagePresenter.GetInteractionInstructions(_interactionInstructions));

					// Course instructions.
					interactionInstructions.AddRange(Main.Instance.GetInteractionInstructions(_interactionInstructions));
				}
				target.SetInstructions(interactionInstructions, _interactionInstructions);
			}
		}

		private void OnHideInstructions(InteractionIcon target)
		{
			// Hiding empties the icon's instructions, so the next show builds them again from
			// scratch.
			target.ClearInstructions();
		}

		public bool trapReleased
		{
			get
			{
				if (_pagePresenter != null)
				{
					if (_pagePresenter.xml.GetBool("@interaction_trap", true))
					{
						if (Location.HasBeenCompleted(_pagePresenter.xml))
						{
							return true;
						}
						if (_interactionIconComponent == null && displayComplete)
						{
							return true;
						}
						return false;
					}
					return true;
				}
				return false;
			}
		}

        #endregion
        /*********************************************************************************/
        #region Layout and Panel Management Functions

        /// <summary>
        /// The panels map directly to their XmlNodes, the pages format does not change which node goes to which panel.
        /// </summary>
        /// <param name="xml"></param>
        private void SetLayout(XmlNode xml)
		{
			// Function references help explain why the order in which you add GameObjects to their parents matters.
			void SetTextPanelFirst()
            {
				// Sibling order is the order Unity lays out and draws the children, so the panel
				// listed first comes first and later siblings draw on top; the two local helpers
				// place the three panels as text-first or media-first runs.
				_layoutPanelText.transform.SetAsFirstSibling();
				_layoutPanelMedia.transform.SetSiblingIndex(_layoutPanelText.transform.GetSiblingIndex()+1);
				_layoutPanelText2.transform.SetSiblingIndex(_layoutPanelMedia.transform.GetSiblingIndex() + 1);
			}

			void SetMediaPanelFirst()
			{
				_layoutPanelMedia.transform.SetAsFirstSibling();
				_layoutPanelText.transform.SetSiblingIndex(_layoutPanelMedia.transform.GetSiblingIndex()+1);
				_layoutPanelText2.transform.SetSiblingIndex(_layoutPanelText.transform.GetSiblingIndex() + 1);
			}

			// Moves the icon past the highest panel index so it draws above every panel; with
			// panels at 0, 1 and 2 the icon goes to index 3.
			void SetInteractionIconLast()
            {
				if (_interactionIconComponent != null)
				{
					int siblingIndex = 0;
					siblingIndex = Mathf.Max(siblingIndex, _layoutPanelMedia.transform.GetSiblingIndex());
					siblingIndex = Mathf.Max(siblingIndex, _layoutPanelText.transform.GetSiblingIndex());
					siblingIndex = Mathf.Max(siblingIndex, _layoutPanelText2.transform.GetSiblingIndex());
					siblingIndex++;
					_interactionIconComponent.gameObject.transform.SetSiblingIndex(siblingIndex);
				}
			}

			// The alpha attribute falls back to the theme's text_background/alpha when the node
			// does not set it; both text panels receive the same values.
			_layoutPanelTextComponent.showBackground = xml.GetBool("@show_text_background");
			_layoutPanelTextComponent.backgroundAlpha = xml.GetInt("@text_background_alpha", _localThemeXml.GetInt("text_background/alpha"));

			_layoutPanelTextComponent2.showBackground = xml.GetBool("@show_text_background");
			_layoutPanelTextComponent2.backgroundAlpha = xml.GetInt("@text_background_alpha", _localThemeXml.GetInt("text_background/alpha"));

			// Pending coroutines are stopped so an old CoWaitFor cannot fire for a layout group
			// that is about to go, and DestroyImmediate removes the old layout group and aspect
			// fitter before new ones are added to this object in the same call.
			StopAllCoroutines();
			DestroyImmediate(_layoutGroupComponent);
			DestroyImmediate(gameObject.GetComponent<AspectRatioFitter>());

			// The rect is reset to fill its parent again, undoing any size an earlier
			// AspectRatioFitter applied.
			_rectTransformComponent.anchorMin = new Vector2(0, 0);
			_rectTransformComponent.anchorMax = new Vector2(1, 1);
			_rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			_rectTransformComponent.sizeDelta = new Vector2(0, 0);
			_rectTransformComponent.offsetMin = new Vector2(0, 0);
			_rectTransformComponent.offsetMax = new Vector2(0, 0);

			string nodeName = xml.LocalName;
			// The content rectangle comes from a different theme entry depending on the node:
			// content nodes under a sidebar, other content nodes, headers, and all remaining nodes
			// each have their own.
			if (nodeName == "content")
			{
				// Set the mosaic's content rectangle to accomodate the sidebar, if needed.
				if (xml.ParentNode != null && xml.ParentNode.LocalName == "sidebar")
				{
					contentRectangle = _localThemeXml.GetRect("branch_page_sidebar/content_rectangle");
				}
				else
				{
					contentRectangle = _localThemeXml.GetRect("branch_page/content_rectangle");
				}
			}
			else if (nodeName == "header")
			{
				contentRectangle = _localThemeXml.GetRect("title_page/content_rectangle");
			}
			else
			{ // sr1, sr2, page
				contentRectangle = _localThemeXml.GetRect("content_rectangle");
			}

			if (xml.NodeHasTextSafeArea())
			{
				// Each text safe area attribute is doubled before use, so a textSafeAreaX of 50
				// gives an x of 100.
				Rect textSafeArea = new Rect(
				xml.GetFloat("@textSafeAreaX") * 2,
				xml.GetFloat("@textSafeAreaY") * 2,
				xml.GetFloat("@textSafeAreaWidth") * 2,
				xml.GetFloat("@textSafeAreaHeight") * 2
				);
				_layoutGroupComponent = SetupFullscreen(contentRectangle, textSafeArea, xml);

				// The text box sits in the middle, so the media panel is ordered first.
				SetMediaPanelFirst();

				// If the node is content we force the aspect ratio of content to be square.
				if (nodeName == "content")
				{ // Fullscreen needs an aspect ratio 1:1 or it will look very wrong.
					// EnvelopeParent with ratio 1 grows a square until it covers the whole parent,
					// so inside a 1600x900 parent the page becomes 1600x1600 and extends past the
					// top and bottom.
					AspectRatioFitter aspect = gameObject.AddComponent<AspectRatioFitter>();
					aspect.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
					aspect.aspectRatio = 1f;
				}
			}
			else if (nodeName == "header")
			{
				Rect textSafeArea = _localThemeXml.GetRect("title_page/text_safe_area");
				_layoutGroupComponent = SetupTitlePage(contentRectangle, textSafeArea, xml);
				SetMediaPanelFirst();
			}
			else if (xml.GetInteractionType() == "classification" || xml.GetInteractionType() == "classification_type_2")
			{ // Classification uses its own layout, so all the top panel text stays visible during this activity.
				_layoutGroupComponent = SetupClassificationInteractionPage(contentRectangle, xml);
				SetTextPanelFirst();
			}
			else if (xml.GetInteractionType() == "step_sequence")
			{
				_layoutGroupComponent = SetupStepSequenceInteractionPage(contentRectangle, xml);
				SetTextPanelFirst();
			}
			else
			{
				// In horizontal layouts a node named sr2 gets the VerticalSr2 media arrangement;
				// an unlisted layout value adds no layout group at all, and the padding step below
				// then skips, since the destroyed group compares as null.
				string layoutValue = xml.GetLayoutType();
				switch (layoutValue)
				{
					case "left":
						_layoutGroupComponent = SetupHorizontal(contentRectangle, (nodeName == "sr2"), PageHorizontalLayoutGroup.Layout.TextOnLeft, xml);
						SetMediaPanelFirst();
						break;
					case "right":
						_layoutGroupComponent = SetupHorizontal(contentRectangle, (nodeName == "sr2"), PageHorizontalLayoutGroup.Layout.TextOnRight, xml);
						SetMediaPanelFirst();
						break;
					case "vertical":
						_layoutGroupComponent = SetupVertical(contentRectangle, PageVerticalLayoutGroup.Layout.Auto, xml);
						SetTextPanelFirst();
						break;
					case "bottom":
						_layoutGroupComponent = SetupVertical(contentRectangle, PageVerticalLayoutGroup.Layout.TextAtBottom, xml);
						SetMediaPanelFirst();
						break;
					case "top":
						_layoutGroupComponent = SetupVertical(contentRectangle, PageVerticalLayoutGroup.Layout.TextAtTop, xml);
						SetMediaPanelFirst();
						break;
					default:
						break;
				}

				// Associated interactions replace the media arrangement chosen by the Setup call
				// above with a grid.
				if (xml.GetInteractionType() == "associated")
				{ // Gets Layed out as a mosaic of the Activity images.
					_layoutPanelMediaComponent.layoutGroupType = LayoutPanelMedia.LayoutGroupType.Grid;
				}

				// Apply padding values for image grid as needed.
				if (_layoutGroupComponent != null)
				{
					// Each padding side is replaced only when its attribute is present; sides
					// without an attribute keep the group's existing values.
					RectOffset padding = _layoutGroupComponent.padding;
					if (xml.NodeHasValue("@stepsPageInteractionPaddingLeft"))
					{ // left
						padding.left = xml.GetInt("@stepsPageInteractionPaddingLeft");
					}
					if (xml.NodeHasValue("@stepsPageInteractionPaddingRight"))
					{ // right
						padding.right = xml.GetInt("@stepsPageInteractionPaddingRight");
					}
					if (xml.NodeHasValue("@stepsPageInteractionPaddingTop"))
					{ // top
						padding.top = xml.GetInt("@stepsPageInteractionPaddingTop");
					}
					if (xml.NodeHasValue("@stepsPageInteractionPaddingBottom"))
					{ // bottom
						padding.bottom = xml.GetInt("@stepsPageInteractionPaddingBottom");
					}
					_layoutGroupComponent.padding = padding;
				}
			}

			// Text content panel alignment.
			if (nodeName == "header")
			{ // Title Page
				_layoutPanelTextComponent.valign = ScrollPanelVerticalAlign.middle;
				_layoutPanelTextComponent2.valign = ScrollPanelVerticalAlign.middle;
			}
			else if (xml.IsDocumentTypeSelfReviewTypeOne())
			{ // Self Review Type One
				_layoutPanelTextComponent.valign = ScrollPanelVerticalAlign.top;
				_layoutPanelTextComponent2.valign = ScrollPanelVerticalAlign.top;
			}
			else if (xml.IsDocumentTypeSelfReviewTypeTwo())
			{ // Self Review Type Two
				_layoutPanelTextComponent.valign = ScrollPanelVerticalAlign.top;
				_layoutPanelTextComponent2.valign = ScrollPanelVerticalAlign.top;
			}
			else
			{ // Everything else
				_layoutPanelTextComponent.valign = ScrollPanelVerticalAlign.auto;
				_layoutPanelTextComponent2.valign = ScrollPanelVerticalAlign.auto;
			}

			// This must run after the panels have been reordered, because it positions the icon
			// relative to their final sibling indices.
			SetInteractionIconLast();
		}

		/// <summary>
		/// Panels are placed side by side with the theme's center_margin as spacing;
		/// advanced-layout defaults are distribute evenly on, spread horizontally off, spread
		/// vertically on, and the media panel stacks its items vertically.
		/// </summary>
		private LayoutGroup SetupHorizontal(Rect contentRectangle, bool isForSr2, PageHorizontalLayoutGroup.Layout layout, XmlNode xml)
		{
			PageHorizontalLayoutGroup layoutGroupComponent = gameObject.AddComponent<PageHorizontalLayoutGroup>();
			layoutGroupComponent.spacing = _localThemeXml.GetFloat("center_margin");
			layoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
			layoutGroupComponent.childControlWidth = true;
			layoutGroupComponent.childControlHeight = true;
			layoutGroupComponent.childForceExpandWidth = true;
			layoutGroupComponent.childForceExpandHeight = true;
			layoutGroupComponent.contentRectangle = contentRectangle;
			layoutGroupComponent.layoutPanelMedia = _layoutPanelMedia;
			layoutGroupComponent.layoutPanelText = _layoutPanelText;
			layoutGroupComponent.layout = layout;
			SetAdvancedLayoutProperties(layoutGroupComponent, xml, true, false, true);

			if (isForSr2)
			{
				_layoutPanelMediaComponent.layoutGroupType = LayoutPanelMedia.LayoutGroupType.VerticalSr2;
			}
			else
			{
				_layoutPanelMediaComponent.layoutGroupType = LayoutPanelMedia.LayoutGroupType.Vertical;
			}

			return layoutGroupComponent;
		}

		private LayoutGroup SetupVertical(Rect contentRectangle, PageVerticalLayoutGroup.Layout layout, XmlNode xml)
		{
			// Unlike the horizontal setup, this group also receives the second text panel; its
			// defaults spread horizontally but not vertically, and media items run horizontally.
			PageVerticalLayoutGroup layoutGroupComponent = gameObject.AddComponent<PageVerticalLayoutGroup>();
			layoutGroupComponent.spacing = _localThemeXml.GetFloat("center_margin");
			layoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
			layoutGroupComponent.childControlWidth = true;
			layoutGroupComponent.childControlHeight = true;
			layoutGroupComponent.childForceExpandWidth = true;
			layoutGroupComponent.childForceExpandHeight = true;
			layoutGroupComponent.contentRectangle = contentRectangle;
			layoutGroupComponent.layoutPanelMedia = _layoutPanelMedia;
			layoutGroupComponent.layoutPanelText = _layoutPanelText;
			layoutGroupComponent.layoutPanelText2 = _layoutPanelText2;
			layoutGroupComponent.layout = layout;
			SetAdvancedLayoutProperties(layoutGroupComponent, xml, true, true, false);

			_layoutPanelMediaComponent.layoutGroupType = LayoutPanelMedia.LayoutGroupType.Horizontal;

			return layoutGroupComponent;
		}

		private LayoutGroup SetupFullscreen(Rect contentRectangle, Rect textSafeArea, XmlNode xml)
        { // Media First always.
			// The fullscreen group places panels by the content rectangle and the text safe area
			// only, with no spacing or advanced layout attributes applied.
			PageFullscreenLayoutGroup layoutGroupComponent = gameObject.AddComponent<PageFullscreenLayoutGroup>();
			layoutGroupComponent.childAlignment = TextAnchor.UpperLeft;
			layoutGroupComponent.contentRectangle = contentRectangle;
			layoutGroupComponent.layoutPanelMedia = _layoutPanelMedia;
			layoutGroupComponent.layoutPanelText = _layoutPanelText;
			layoutGroupComponent.textSafeArea = textSafeArea;

			_layoutPanelMediaComponent.layoutGroupType = LayoutPanelMedia.LayoutGroupType.Fullscreen;
			return layoutGroupComponent;
		}

		private LayoutGroup SetupTitlePage(Rect contentRectangle, Rect textSafeArea, XmlNode xml)
        {
			// The title page group likewise takes its text safe area from the theme's title_page
			// entry and applies no advanced attributes.
			PageTitlePageLayoutGroup layoutGroupComponent = gameObject.AddComponent<PageTitlePageLayoutGroup>();
			layoutGroupComponent.childAlignment = TextAnchor.UpperLeft;
			layoutGroupComponent.contentRectangle = contentRectangle;
			layoutGroupComponent.layoutPanelMedia = _layoutPanelMedia;
			layoutGroupComponent.layoutPanelText = _layoutPanelText;
			layoutGroupComponent.textSafeArea = textSafeArea;

			_layoutPanelMediaComponent.layoutGroupType = LayoutPanelMedia.LayoutGroupType.Vertical;
			return layoutGroupComponent;
        }

		private LayoutGroup SetupClassificationInteractionPage(Rect contentRectangle, XmlNode xml)
		{
			// Classification uses a fixed 20x20 spacing rather than the theme margin.
			PageClassificationInteractionLayoutGroup layoutGroupComponent = gameObject.AddComponent<PageClassificationInteractionLayoutGroup>();
			layoutGroupComponent.childAlignment = TextAnchor.UpperLeft;
			layoutGroupComponent.spacing = new Vector2(20f, 20f);
			layoutGroupComponent.contentRectangle = contentRectangle;
			layoutGroupComponent.layoutPanelMedia = _layoutPanelMedia;
			layoutGroupComponent.layoutPanelText = _layoutPanelText;

			_layoutPanelMediaComponent.layoutGroupType = LayoutPanelMedia.LayoutGroupType.Horizontal;
			return layoutGroupComponent;
		}

		private LayoutGroup SetupStepSequenceInteractionPage(Rect contentRectangle, XmlNode xml)
		{
			// Step sequence pages use the same fixed 20x20 spacing and horizontal media
			// arrangement as classification.
			PageStepSequenceInteractionLayoutGroup layoutGroupComponent = gameObject.AddComponent<PageStepSequenceInteractionLayoutGroup>();
			layoutGroupComponent.childAlignment = TextAnchor.UpperLeft;
			layoutGroupComponent.spacing = new Vector2(20f, 20f);
			layoutGroupComponent.contentRectangle = contentRectangle;
			layoutGroupComponent.layoutPanelMedia = _layoutPanelMedia;
			layoutGroupComponent.layoutPanelText = _layoutPanelText;

			_layoutPanelMediaComponent.layoutGroupType = LayoutPanelMedia.LayoutGroupType.Horizontal;
			return layoutGroupComponent;
		}

		private void SetAdvancedLayoutProperties(PageLayoutGroup layoutGroupComponent, XmlNode xml, bool distributeSpaceEvenlyDefault, bool spreadToEdgesHorizontalDefault, bool spreadToEdgesVerticalDefault, float mediaPanelWidthPercentageMaximumDefault = 100, float textPanelWidthPercentageMaximumDefault = 100)
		{
			// Advanced layout switches on when any alignment, spacing or width-limit attribute is
			// present, or when @layout reads "top" or "bottom".
			bool HasAdvancedLayoutAttributes(XmlNode node)
			{
				if (node.NodeHasValue("@panelHalign") || node.NodeHasValue("@panelValign"))
				{
					return true;
				}
				if (node.NodeHasValue("@distributeSpaceEvenly"))
				{
					return true;
				}
				if (node.NodeHasValue("@spreadToEdgesHorizontal"))
				{
					return true;
				}
				if (node.NodeHasValue("@spreadToEdgesVertical"))
				{
					return true;
				}
				if (node.NodeHasValue("@mediaPanelWidthPercentageMaximum"))
				{
					return true;
				}
				if (node.NodeHasValue("@textPanelWidthPercentageMaximum"))
				{
					return true;
				}
				if (node.GetString("@layout") == "bottom" || node.GetString("@layout") == "top")
				{ // <-- A safety in case content is authored incorrectly.
					return true;
				}
				return false;
			}

			// Any missing or unrecognised value falls back to centre or middle; for example
			// panelHalign "left" with no panelValign gives MiddleLeft, and neither attribute gives
			// MiddleCenter.
			TextAnchor GetChildAlignment(string pagePanelHalignValue, string pagePanelValignValue)
			{
				TextAnchor result;

				switch (pagePanelHalignValue)
				{
					case "center":
						switch (pagePanelValignValue)
						{
							case "bottom":
								result = TextAnchor.LowerCenter;
								break;
							case "middle":
								result = TextAnchor.MiddleCenter;
								break;
							case "top":
								result = TextAnchor.UpperCenter;
								break;
							default:
								result = TextAnchor.MiddleCenter;
								break;
						}
						break;
					case "left":
						switch (pagePanelValignValue)
						{
							case "bottom":
								result = TextAnchor.LowerLeft;
								break;
							case "middle":
								result = TextAnchor.MiddleLeft;
								break;
							case "top":
								result = TextAnchor.UpperLeft;
								break;
							default:
								result = TextAnchor.MiddleLeft;
								break;
						}
						break;
					case "right":
						switch (pagePanelValignValue)
						{
							case "bottom":
								result = TextAnchor.LowerRight;
								break;
							case "middle":
								result = TextAnchor.MiddleRight;
								break;
							case "top":
								result = TextAnchor.UpperRight;
								break;
							default:
								result = TextAnchor.MiddleRight;
								break;
						}
						break;
					default:
						switch (pagePanelValignValue)
						{
							case "bottom":
								result = TextAnchor.LowerCenter;
								break;
							case "middle":
								result = TextAnchor.MiddleCenter;
								break;
							case "top":
								result = TextAnchor.UpperCenter;
								break;
							default:
								result = TextAnchor.MiddleCenter;
								break;
						}
						break;
				}

				return result;
			}

			if (xml != null)
			{
				layoutGroupComponent.useAdvancedLayout = HasAdvancedLayoutAttributes(xml);
				// This replaces the MiddleCenter alignment the Setup methods set just before
				// calling here.
				layoutGroupComponent.childAlignment = GetChildAlignment(xml.GetString("@panelHalign"), xml.GetString("@panelValign"));
				layoutGroupComponent.distributeSpaceEvenly = xml.GetBool("@distributeSpaceEvenly", distributeSpaceEvenlyDefault);
				layoutGroupComponent.spreadToEdgesHorizontal = xml.GetBool("@spreadToEdgesHorizontal", spreadToEdgesHorizontalDefault);
				layoutGroupComponent.spreadToEdgesVertical = xml.GetBool("@spreadToEdgesVertical", spreadToEdgesVerticalDefault);
				// Width limits are clamped to 1..100 and turned into fractions: 60 becomes 0.6,
				// 150 becomes 1.0 and 0 becomes 0.01; a missing attribute gives 1.0.
				layoutGroupComponent.mediaPanelWidthPercentageMaximum = Mathf.Clamp(xml.GetFloat("@mediaPanelWidthPercentageMaximum", 100), 1, 100) * 0.01f;
				layoutGroupComponent.textPanelWidthPercentageMaximum = Mathf.Clamp(xml.GetFloat("@textPanelWidthPercentageMaximum", 100), 1, 100) * 0.01f;
			}
		}

		/// <summary>
		/// With retainAllExistingItems true nothing at all is removed. Otherwise every child except
		/// the three panels and the icon is destroyed, the icon follows unless retained, the panels
		/// are emptied, a page layout group is reset and the page is hidden.
		/// </summary>
		private void RemoveItems(bool retainInteractionIcon = false, bool retainAllExistingItems = false)
		{
			if (!retainAllExistingItems)
			{
				// Destroy is deferred to the end of the frame, so the child count and indices stay
				// stable while this loop runs.
				for (int i = 0; i < gameObject.transform.childCount; i++)
				{
					GameObject go = gameObject.transform.GetChild(i).gameObject;
					if (!(_interactionIconComponent != null && go == _interactionIconComponent.gameObject))
					{
						if (go != _layoutPanelMediaComponent.gameObject && go != _layoutPanelTextComponent.gameObject && go != _layoutPanelTextComponent2.gameObject)
						{ // Cant destroy the panels, but everything else gets thrown away onRemoveItems.
							Destroy(go);
						}
					}
				}
				if (!retainInteractionIcon && _interactionIconComponent != null)
				{
					Destroy(_interactionIconComponent.gameObject);
					_interactionIconComponent = null;
				}

				_layoutPanelMediaComponent.RemoveItems();
				_layoutPanelTextComponent.RemoveItems();
				_layoutPanelTextComponent2.RemoveItems();

				if (_layoutGroupComponent is IPageLayoutGroup)
				{
					((IPageLayoutGroup)_layoutGroupComponent).ResetLayout();
				}

				visible = false;
			}
		}

		public bool isFullscreenLayout
		{
			get
			{
				// False when there is no media panel; otherwise the media panel decides.
				return _layoutPanelMediaComponent != null && _layoutPanelMediaComponent.isFullscreenLayout;
			}
		}

		/// <summary>
		/// Assigned only in SetLayout, from the theme entry chosen for the node type.
		/// </summary>
		public Rect contentRectangle
		{ // Layout area for mosiac pieces, respects the rules of sr1, sr2, page, header, and content as specified in the theme.
			get
			{
				return _contentRectangle;
			}
			private set
			{
				_contentRectangle = value;
			}
		}

		public bool showCallouts
		{
			set
			{
				// Passed straight to the media panel; the page keeps no copy of its own.
				_layoutPanelMediaComponent.showCallouts = value;
			}
		}

		public bool visible
		{
			get
			{
				// Reads true only when all three flags are on, so the page counts as shown only
				// while it is both opaque and interactive.
				return _canvasGroupComponent.alpha == 1 && _canvasGroupComponent.blocksRaycasts == true && _canvasGroupComponent.interactable == true;
			}
			// The setter changes all three flags together, so the page is either fully shown and
			// interactive or fully hidden and inert.
			set
			{
				if (value)
				{ // Visible and interactable.
					_canvasGroupComponent.alpha = 1;
					_canvasGroupComponent.blocksRaycasts = true;
					_canvasGroupComponent.interactable = true;
				}
				else
				{ // Invisible and not interactable.
					_canvasGroupComponent.alpha = 0;
					_canvasGroupComponent.blocksRaycasts = false;
					_canvasGroupComponent.interactable = false;
				}
			}
		}

		public bool selfReviewSplashScreenVisible
		{
			get
			{
				// False for any presenter that is not a SelfReview.
				return _pagePresenter is SelfReview && ((SelfReview)_pagePresenter).splashScreenVisible;
			}
		}

		public void RemoveSelfReviewSplashScreen()
		{
			if (_pagePresenter is SelfReview)
			{
				((SelfReview)_pagePresenter).RemoveSplashScreen();
			}
		}

		public string title
		{
			get
			{
				return _title;
			}
		}

		public bool NavigateForward()
		{
			// Both navigation calls go directly to the presenter, so a page must be loaded first.
			return _pagePresenter.NavigateForward();
		}

		public bool NavigateBack()
		{
			return _pagePresenter.NavigateBack();
		}

		/// <summary>
		/// Does nothing unless a page layout group is in use. The page is hidden, the listener is
		/// removed before it is added so it is never registered twice, and the page shows again
		/// when the group reports its layout complete.
		/// </summary>
		public void ResetLayout()
        {
			if (_layoutGroupComponent is IPageLayoutGroup)
			{
				visible = false;
				((IPageLayoutGroup)_layoutGroupComponent).OnLayoutComplete -= OnLayoutComplete;
				((IPageLayoutGroup)_layoutGroupComponent).OnLayoutComplete += OnLayoutComplete;
				((IPageLayoutGroup)_layoutGroupComponent).ResetLayout();
			}
		}

		// This is a listener.
		private void OnLayoutComplete(IPageLayoutGroup target)
		{
			// The listener removes itself, so each ResetLayout makes the page visible only once.
			target.OnLayoutComplete -= OnLayoutComplete;
			visible = true;
		}

		#endregion Layout
		/*********************************************************************************/
		#region Background Management

		private string _backgroundFill = "color";
		private Color _backgroundColor = new Color(1, 1, 1, 0);

		private IEnumerator CoWaitFor(IPageLayoutGroup pageLayoutGroupComponent)
		{
			// Checks once per frame and paints only after the layout group reports it is complete.
			while(pageLayoutGroupComponent.layoutComplete == false)
            {
				yield return null;
            }
			RebuildPanels();
		}

		// Paints the background, then shows the page and reports it is ready.
		private void RebuildPanels()
		{
			// The media panel paints the page's own RawImage from the fill and colour stored by
			// Load.
			_layoutPanelMediaComponent.SetRawImage(_rawImageComponent, _backgroundFill, _backgroundColor);
			// Need to make this visible now.
			visible = true;
			if (_onReadyToDisplay != null)
			{
				_onReadyToDisplay(this);
			}
		}

		#endregion
	}
}
