/*
 * Runs a page presenter through a fixed sequence. The Page sets the properties, and Start checks
 * them, removes the previous items and applies the layout. Subclasses then call ProcessXml
 * (NormalContentPage and FindAndFixPage do so after base.Start), which registers each item with a
 * PageContentObjectDisplayer and places it in a panel. Readiness, display and completion are
 * reported through the events. DispatchInteractionComplete fires OnTrapReleased at most once per
 * subscription. Buttons shown are tracked so OnDestroy can hide them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.PagePresenters
{
	/// <summary>
	/// Base of the presenters a Page chooses for its XML. The presenter builds the page's items from the XML (ProcessXml, with
	/// hooks for the subclasses), puts them in the Page's panels, waits until they are all ready (OnReadyToDisplay), displays
	/// them one after another on BeginDisplay (OnDisplayComplete) and releases the page's trap when its interaction is complete.
	/// Interaction buttons are shown in the main chrome through SendMessageUpwards(Main.MESSAGE_TARGET_INTERACTION_BUTTON).
	/// </summary>
	public abstract class PagePresenterBase : MonoBehaviour, IThemed, ITrappable, IInstructable
	{
		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;
		private XmlNode _xml;
		private string _graphicsPath;
		private string _xmlsPath;
		private string _themeGraphicsPath;
		private LayoutPanelMedia _layoutPanelMediaComponent;
		private LayoutPanelText _layoutPanelTextComponent;
		private LayoutPanelText _layoutPanelTextComponent2;
		private Action<XmlNode> _setLayout;
		private Action<bool, bool> _removeItems;
		/// <summary>
		/// Nullable so VerifyDependencies can require that the Page set them; the bool getters
		/// throw while they are unset.
		/// </summary>
		private bool? _startVisible;
		private bool? _useTransition;
		private bool _paused;

		private PageContentObjectDisplayer _pageContentObjectDisplayer;
		/// <summary>
		/// Set once display finishes and not reset anywhere in this class; the paused setter reads
		/// it to decide whether to show the instructions again.
		/// </summary>
		private bool _displayComplete;
		/// <summary>
		/// Set by DispatchInteractionComplete; subclasses read it through completed to ignore
		/// further input and drop their instructions.
		/// </summary>
		private bool _completed;
		/// <summary>
		/// Whether the current item set has added media. AddText uses it to switch to the second
		/// text panel, and a reset in ProcessXml clears it.
		/// </summary>
		private bool _mediaAdded;
		/// <summary>
		/// Types shown and not yet hidden, each listed at most once; OnDestroy hides every one of
		/// them.
		/// </summary>
		private List<InteractionButtonMessage.Types> _shownButtons = new List<InteractionButtonMessage.Types>();

		private event Action<PagePresenterBase> _onReadyToDisplay;
		private event Action<PagePresenterBase> _onDisplayComplete;
		private event Action<PagePresenterBase> _onShowInteractionInstructions;
		private event Action<PagePresenterBase> _onHideInteractionInstructions;
		private event Action<PagePresenterBase> _onRequestMarkComplete;
		private event Action<ITrappable> _onTrapReleased;

		#region Events
		/// <summary>
		/// Each event wraps a private field so OnDestroy can drop all subscribers by setting the
		/// fields to null.
		/// </summary>
		public event Action<PagePresenterBase> OnReadyToDisplay
		{
			add { _onReadyToDisplay += value; }
			remove { _onReadyToDisplay -= value; }
		}

		public event Action<PagePresenterBase> OnDisplayComplete
		{
			add { _onDisplayComplete += value; }
			remove { _onDisplayComplete -= value; }
		}

		public event Action<PagePresenterBase> OnShowInteractionInstructions
		{
			add { _onShowInteractionInstructions += value; }
			remove { _onShowInteractionInstructions -= value; }
		}

		public event Action<PagePresenterBase> OnHideInteractionInstructions
		{
			add { _onHideInteractionInstructions += value; }
			remove { _onHideInteractionInstructions -= value; }
		}

		public event Action<PagePresenterBase> OnRequestMarkComplete
		{
			add { _onRequestMarkComplete += value; }
			remove { _onRequestMarkComplete -= value; }
		}

		public event Action<ITrappable> OnTrapReleased
		{
			add { _onTrapReleased += value; }
			remove { _onTrapReleased -= value; }
		}
		#endregion

		#region Properties set by the Page
		public XmlNode fullThemeXml
		{
			protected get { return _fullThemeXml; }
			set { _fullThemeXml = value; }
		}

		public XmlNode localThemeXml
		{
			protected get { return _localThemeXml; }
			set { _localThemeXml = value; }
		}

		public XmlNode xml
		{
			get { return _xml; }
			set { _xml = value; }
		}

		public string graphicsPath
		{
			protected get { return _graphicsPath; }
			set { _graphicsPath = value; }
		}

		public string xmlsPath
		{
			protected get { return _xmlsPath; }
			set { _xmlsPath = value; }
		}

		public string themeGraphicsPath
		{
			protected get { return _themeGraphicsPath; }
			set { _themeGraphicsPath = value; }
		}

		public LayoutPanelMedia layoutPanelMediaComponent
		{
			protected get { return _layoutPanelMediaComponent; }
			set { _layoutPanelMediaComponent = value; }
		}

		public LayoutPanelText layoutPanelTextComponent
		{
			protected get { return _layoutPanelTextComponent; }
			set { _layoutPanelTextComponent = value; }
		}

		// Null unless the page's layout uses a second text panel.
		public LayoutPanelText layoutPanelTextComponent2
		{
			protected get { return _layoutPanelTextComponent2; }
			set { _layoutPanelTextComponent2 = value; }
		}

		public Action<XmlNode> setLayout
		{
			set { _setLayout = value; }
		}

		// removeItems(retainInteractionIcon, retainAllExistingItems)
		public Action<bool, bool> removeItems
		{
			set { _removeItems = value; }
		}

		public bool startVisible
		{
			get { return _startVisible.Value; }
			set { _startVisible = value; }
		}

		public bool useTransition
		{
			get { return _useTransition.Value; }
			set { _useTransition = value; }
		}

		// Unpaused (the window that paused the page is gone): the instructions show again once the display is complete.
		public bool paused
		{
			protected get { return _paused; }
			set
			{
				// Counts as resumed only on a change from true to false; setting false when
				// already false sends nothing.
				bool resumed = _paused && !value;
				_paused = value;
				// Before display completes nothing is sent, because AllItemsDisplayed shows the
				// instructions itself.
				if (resumed && _displayComplete)
				{
					DispatchShowInteractionInstructions(true);
				}
			}
		}
		#endregion

		#region State
		public bool displayComplete
		{
			get { return _displayComplete; }
		}

		public bool isBranchPage
		{
			// True when the node given is a content element, as a branch holds (branch/content),
			// rather than a page node.
			get { return _xml.LocalName == "content"; }
		}

		protected bool completed
		{
			get { return _completed; }
		}

		protected PageContentObjectDisplayer pageContentObjectDisplayer
		{
			get { return _pageContentObjectDisplayer; }
		}
		#endregion

		//-------------------------
		#region Life cycle
		protected virtual void VerifyDependencies()
		{
			// Called first in Start. It requires every setting the Page must give, except
			// layoutPanelTextComponent2, which may stay null.
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_xml != null, "_xml is not null");
			Contract.Requires(_graphicsPath != null, "_graphicsPath is not null");
			Contract.Requires(_xmlsPath != null, "_xmlsPath is not null");
			Contract.Requires(_themeGraphicsPath != null, "_themeGraphicsPath is not null");
			Contract.Requires(_layoutPanelMediaComponent != null, "_layoutPanelMediaComponent is not null");
			Contract.Requires(_layoutPanelTextComponent != null, "_layoutPanelTextComponent is not null");
			Contract.Requires(_setLayout != null, "_setLayout is not null");
			Contract.Requires(_removeItems != null, "_removeItems is not null");
			Contract.Requires(_startVisible.HasValue, "_startVisible is not null");
			Contract.Requires(_useTransition.HasValue, "_useTransition is not null");
		}

		protected virtual void Awake()
		{
			// Made in Awake so it exists before any subclass adds items. Its two events route to
			// virtual methods that subclasses extend, as NormalContentPage does with
			// AllItemsDisplayed.
			_pageContentObjectDisplayer = new PageContentObjectDisplayer();
			_pageContentObjectDisplayer.OnAllItemsReadyToDisplay += target => AllItemsReadyToDisplay();
			_pageContentObjectDisplayer.OnAllItemsDisplayed += target => AllItemsDisplayed();
		}

		protected virtual void Start()
		{
			VerifyDependencies();

			_removeItems(false, false); // the items of the page shown before (a presenter may append to the page without a reset)
			// Applied once with this node; ProcessXml does not call it again, so processing
			// another node later keeps this layout.
			_setLayout(_xml);
		}

		protected virtual void OnDestroy()
		{
			// The interaction buttons belong to this page.
			foreach (InteractionButtonMessage.Types type in _shownButtons.ToArray())
			{
				// HideButton removes the type from _shownButtons, which is why the loop walks a
				// ToArray copy; removing from the list during its own foreach would throw.
				HideButton(type);
			}

			// Cleared here as on a reset in ProcessXml, so the displayer keeps no items of this
			// page.
			_pageContentObjectDisplayer.Clear();

			// Subscribers are dropped so dispatches after destruction reach no one and no delegate
			// keeps them referenced.
			_onReadyToDisplay = null;
			_onDisplayComplete = null;
			_onShowInteractionInstructions = null;
			_onHideInteractionInstructions = null;
			_onRequestMarkComplete = null;
			_onTrapReleased = null;
		}
		#endregion

		//-------------------------
		#region Processing the XML
		protected void ProcessXml(XmlNode node)
		{
			// Shortest form: a full reset with retainAllExistingItems and retainInteractionIcon
			// both false.
			ProcessXml(node, true);
		}

		protected void ProcessXml(XmlNode node, bool reset)
		{
			ProcessXml(node, reset, false, false);
		}

		/// <summary>
		/// Builds the items of node's children. reset first removes the items shown (all but the panels, the interaction icon when
		/// retainInteractionIcon, nothing when retainAllExistingItems) and starts a new set of items to display.
		/// </summary>
		protected void ProcessXml(XmlNode node, bool reset, bool retainAllExistingItems, bool retainInteractionIcon)
		{
			if (reset)
			{
				// removeItems takes (retainInteractionIcon, retainAllExistingItems), the reverse
				// of this method's parameter order.
				_removeItems(retainInteractionIcon, retainAllExistingItems);
				_pageContentObjectDisplayer.Clear();
				// A new set starts filling the first text panel until media is added again.
				_mediaAdded = false;
			}

			// When PreProcessRootNode returns true the children are skipped, but
			// PostProcessRootNode and FinishedAdding still run.
			if (!PreProcessRootNode(node))
			{
				foreach (XmlNode child in node.ChildNodes)
				{
					// Text, comment and whitespace nodes are skipped. An element that
					// PreProcessNode handles gets neither a default item nor a PostProcessNode
					// call.
					if (child.NodeType == XmlNodeType.Element && !PreProcessNode(child))
					{
						// PostProcessNode also runs when AddDefaultObject returns null, so
						// overrides receive null for elements that make no item.
						PostProcessNode(child, AddDefaultObject(child));
					}
				}
			}

			PostProcessRootNode(node);

			// Closes the set on every ProcessXml call, with or without reset.
			_pageContentObjectDisplayer.FinishedAdding();
		}

		/// <summary>
		/// Called before the children of the node given to ProcessXml; true when it handled them all (they are not processed).
		/// </summary>
		protected virtual bool PreProcessRootNode(XmlNode node)
		{
			return false;
		}

		/// <summary>
		/// Called for each child; true when it handled the child (no default item is made).
		/// </summary>
		protected virtual bool PreProcessNode(XmlNode child)
		{
			return false;
		}

		/// <summary>
		/// Called after the default item of a child was made (currentObject, null when the child has none).
		/// </summary>
		protected virtual void PostProcessNode(XmlNode child, GameObject currentObject)
		{
		}

		protected virtual void PostProcessRootNode(XmlNode node)
		{
		}

		// Makes the default item for a child node and adds it to its panel; null when the node makes none.
		private GameObject AddDefaultObject(XmlNode child)
		{
			GameObject childGameObject = null;
			PageContentObject pageContentObject = null;

			if (child.LocalName == "TB")
			{
				// A devnote text box is made only when devnotes are shown and the course is not
				// running from the early-access site; any other TB type is always made.
				if (child.GetString("@type") != TextBoxTypeValue.DEVNOTE || (PlatformSettings.showDevnotes && !Location.isRunningFromEarlyAccessSite))
				{
					childGameObject = new GameObject("TextBox");
					TextBox textBox = childGameObject.AddComponent<TextBox>();
					textBox.localThemeXml = _localThemeXml.SelectSingleNode("textbox");
					textBox.themeGraphicsPath = _themeGraphicsPath;
					pageContentObject = textBox;
				}
			}
			else if (child.NodeIsHeaderType())
			{
				childGameObject = new GameObject("Header");
				pageContentObject = childGameObject.AddComponent<Header>();
				pageContentObject.localThemeXml = _localThemeXml.SelectSingleNode("header");
			}
			else if (child.LocalName == "bulletedtextbox")
			{
				childGameObject = new GameObject("BulletedTextBox");
				pageContentObject = childGameObject.AddComponent<BulletedTextBox>();
				pageContentObject.localThemeXml = _localThemeXml.SelectSingleNode("bulleted_textbox");
			}
			else if (child.LocalName == "media" && child.IsDisplayableMedia())
			{
				childGameObject = new GameObject("LoadedMedia");
				LoadedMedia loadedMedia = childGameObject.AddComponent<LoadedMedia>();
				loadedMedia.localThemeXml = _localThemeXml.SelectSingleNode("graphic");
				loadedMedia.graphicsPath = _graphicsPath;
				loadedMedia.xmlsPath = _xmlsPath;
				loadedMedia.allowShowAltText = true;
				loadedMedia.allowPrint = true;
				loadedMedia.allowZoom = true;
				pageContentObject = loadedMedia;
			}
			else if (child.LocalName == "answers")
			{
				childGameObject = new GameObject("Answers");
				pageContentObject = childGameObject.AddComponent<Answers>();
				pageContentObject.localThemeXml = _localThemeXml.SelectSingleNode("answers");
			}
			else if (child.LocalName == "questions")
			{
				childGameObject = new GameObject("InlineQuestions");
				InlineQuestions inlineQuestions = childGameObject.AddComponent<InlineQuestions>();
				// Inline questions get the whole local theme node, while the other items get a
				// named child of it.
				inlineQuestions.localThemeXml = _localThemeXml;
				inlineQuestions.themeGraphicsPath = _themeGraphicsPath;
				inlineQuestions.alwaysOnTop = false;
				inlineQuestions.autoAdvanceQuestions = true;
				inlineQuestions.waitForAnswer = true;
				inlineQuestions.announceAll = false;
				pageContentObject = inlineQuestions;
			}
			else if (child.LocalName == "branch" && child.ParentNode.GetListType() != PageListTypeValue.NO_LIST)
			{
				childGameObject = new GameObject("BranchLink");
				BranchLink branchLink = childGameObject.AddComponent<BranchLink>();
				branchLink.localThemeXml = _localThemeXml.SelectSingleNode("branch_link");
				branchLink.postList = child.ParentNode.GetListType() == PageListTypeValue.POST_LIST;
				branchLink.showMedia = child.ParentNode.GetInteractionType() == "associated";
				// One more than NodeIndexOfType, matching the 1-based XPath position branch[n]
				// that NormalContentPage uses to find the branch again.
				branchLink.branchNumber = child.NodeIndexOfType() + 1;
				pageContentObject = branchLink;
			}

			// Reached for elements not matched above and for devnotes that are not shown.
			if (pageContentObject == null)
			{
				return null;
			}

			// Unity runs the component's Start later, not during AddComponent, so the xml and
			// flags set after this line are in place before it reads them.
			_pageContentObjectDisplayer.Add(pageContentObject);
			pageContentObject.fullThemeXml = _fullThemeXml;
			pageContentObject.xml = child;
			pageContentObject.startVisible = startVisible;
			pageContentObject.useTransition = useTransition;

			// Media, and the branch links of an associated page (shown with their media), go in the media panel.
			if (pageContentObject is LoadedMedia || (pageContentObject is BranchLink && child.ParentNode.GetInteractionType() == "associated"))
			{
				// Branch links of an associated page also go through AddMedia, so they set
				// _mediaAdded and text after them moves to the second text panel.
				AddMedia(childGameObject);
			}
			else
			{
				AddText(childGameObject);
			}

			return childGameObject;
		}

		protected void AddMedia(GameObject item)
		{
			// Any media added, including by a subclass calling AddMedia directly, sends later text
			// to the second panel.
			_mediaAdded = true;
			_layoutPanelMediaComponent.AddItem(item);
		}

		/// <summary>
		/// Adds a text item: to the second text panel, when the layout has one, once media has been added.
		/// </summary>
		protected void AddText(GameObject item)
		{
			// E.g. with two text panels and nodes TB, media, TB: the first TB goes to text panel
			// 1, the media to the media panel, and the second TB to text panel 2. Without a second
			// panel every text item goes to panel 1.
			if (_layoutPanelTextComponent2 != null && _mediaAdded)
			{
				_layoutPanelTextComponent2.AddItem(item);
			}
			else
			{
				_layoutPanelTextComponent.AddItem(item);
			}
		}
		#endregion

		//-------------------------
		#region Display
		public void BeginDisplay()
		{
			// Starts showing the items registered by ProcessXml; AllItemsDisplayed follows when
			// the displayer reports the last one.
			_pageContentObjectDisplayer.BeginDisplay();
		}

		protected virtual void AllItemsReadyToDisplay()
		{
			if (_onReadyToDisplay != null)
			{
				_onReadyToDisplay(this);
			}
		}

		/// <summary>
		/// Overrides should call base. It sets displayComplete, which the paused setter relies on,
		/// and shows the instructions.
		/// </summary>
		protected virtual void AllItemsDisplayed()
		{
			// Dispatched before the instructions, so their listeners already see displayComplete
			// true.
			DispatchDisplayComplete();
			DispatchShowInteractionInstructions(true);
		}

		protected void DispatchDisplayComplete()
		{
			_displayComplete = true;

			if (_onDisplayComplete != null)
			{
				_onDisplayComplete(this);
			}
		}

		protected void DispatchShowInteractionInstructions(bool show)
		{
			// show picks which event fires; with no subscriber for that event nothing happens.
			if (show && _onShowInteractionInstructions != null)
			{
				_onShowInteractionInstructions(this);
			}
			else if (!show && _onHideInteractionInstructions != null)
			{
				_onHideInteractionInstructions(this);
			}
		}

		/// <summary>
		/// The page is done without an interaction to complete.
		/// </summary>
		protected void DispatchRequestMarkComplete()
		{
			if (_onRequestMarkComplete != null)
			{
				_onRequestMarkComplete(this);
			}
		}

		/// <summary>
		/// The page's interaction is complete: its trap is released.
		/// </summary>
		protected void DispatchInteractionComplete()
		{
			// Set even when nothing subscribes, so completed turns true regardless.
			_completed = true;

			if (_onTrapReleased != null)
			{
				// The delegate is copied and the field cleared before the call, so the trap is
				// released at most once even if this runs again or a handler re-enters.
				Action<ITrappable> onTrapReleased = _onTrapReleased;
				_onTrapReleased = null;
				onTrapReleased(this);
			}
		}
		#endregion

		//-------------------------
		#region Navigation
		/// <summary>
		/// True when the presenter moved forward within the page itself; false leaves it to the owner to change pages.
		/// </summary>
		public virtual bool NavigateForward()
		{
			// The base presenter has no steps within a page, so it always leaves navigation to the
			// owner.
			return false;
		}

		public virtual bool NavigateBack()
		{
			return false;
		}
		#endregion

		//-------------------------
		#region Interaction buttons
		protected void ShowButton(InteractionButtonMessage.Types type)
		{
			// Kept unique so a single HideButton, whose List.Remove drops one entry, clears it;
			// the Show message is sent even when the button is already shown.
			if (!_shownButtons.Contains(type))
			{
				_shownButtons.Add(type);
			}
			SendInteractionButtonMessage(type, InteractionButtonMessage.Actions.Show);
		}

		protected void HideButton(InteractionButtonMessage.Types type)
		{
			// Removing a type that was not shown leaves the list unchanged, but the Hide message
			// is still sent.
			_shownButtons.Remove(type);
			SendInteractionButtonMessage(type, InteractionButtonMessage.Actions.Hide);
		}

		protected void EnableButton(InteractionButtonMessage.Types type)
		{
			SendInteractionButtonMessage(type, InteractionButtonMessage.Actions.Enable);
		}

		protected void DisableButton(InteractionButtonMessage.Types type)
		{
			SendInteractionButtonMessage(type, InteractionButtonMessage.Actions.Disable);
		}

		protected void AnnounceButtons()
		{
			SendInteractionButtonMessage(InteractionButtonMessage.Types.None, InteractionButtonMessage.Actions.Anounce);
		}

		private void SendInteractionButtonMessage(InteractionButtonMessage.Types type, InteractionButtonMessage.Actions action)
		{
			Action<ButtonBase> onClick = null;
			// Only these four types carry a click handler; any other type, including None for the
			// announce action, sends a null handler.
			switch (type)
			{
				case InteractionButtonMessage.Types.CheckAnswers:
					onClick = OnClickCheckAnswers;
					break;
				case InteractionButtonMessage.Types.NextQuestion:
					onClick = OnClickNextQuestion;
					break;
				case InteractionButtonMessage.Types.ShowAnswers:
					onClick = OnClickShowAnswers;
					break;
				case InteractionButtonMessage.Types.ShowMyAnswers:
					onClick = OnClickShowMyAnswers;
					break;
			}

			// SendMessageUpwards calls the method on this object and its ancestors;
			// DontRequireReceiver means no error when none has it.
			SendMessageUpwards(Main.MESSAGE_TARGET_INTERACTION_BUTTON, new InteractionButtonMessage(type, action, onClick), SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// Empty by default; subclasses override the handlers of the buttons they show.
		/// </summary>
		protected virtual void OnClickCheckAnswers(ButtonBase target)
		{
		}

		protected virtual void OnClickNextQuestion(ButtonBase target)
		{
		}

		protected virtual void OnClickShowAnswers(ButtonBase target)
		{
		}

		protected virtual void OnClickShowMyAnswers(ButtonBase target)
		{
		}
		#endregion

		//-------------------------
		#region Remediation
		protected void ShowRemediationWindow(string title, string message, bool correct, Action<RemediationWindow> onDismissed)
		{
			// Shown on Main's object with the full theme, not on this presenter.
			Main.Instance.gameObject.ShowRemediationWindow(_fullThemeXml, title, message, correct, onDismissed);
		}
		#endregion

		//-------------------------
		#region IInstructable
		public virtual bool requiresInteractionIcon
		{
			// FindAndFixPage overrides this to return true.
			get { return false; }
		}

		/// <summary>
		/// The instructions of the items in the panels.
		/// </summary>
		public virtual List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();

			// Collected in order: first text panel, second text panel when present, then media.
			interactionInstructions.AddRange(_layoutPanelTextComponent.GetInteractionInstructions(mainInstructionText));
			if (_layoutPanelTextComponent2 != null)
			{
				interactionInstructions.AddRange(_layoutPanelTextComponent2.GetInteractionInstructions(mainInstructionText));
			}
			interactionInstructions.AddRange(_layoutPanelMediaComponent.GetInteractionInstructions(mainInstructionText));

			return interactionInstructions;
		}

		protected List<InteractionInstruction> GetDefaultInstructions(string mainInstructionText)
		{
			// For subclasses whose panels give no instructions, as FindAndFixPage uses it.
			return InteractionInstruction.GetDefaultInstructions(transform, mainInstructionText, _xml, _fullThemeXml);
		}
		#endregion
	}
}
