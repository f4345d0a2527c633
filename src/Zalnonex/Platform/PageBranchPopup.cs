using System;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.InteractionTrapping;


namespace Zalnonex.Platform
{
  /// \class PageBranchPopup
  /// \brief A pop-up window that contains a page and forward and back buttons.
  /// \details This type of popup block is a branch within a lesson that
  /// does not block navigation in the main window.  The content is
  /// defined using a child `page` node.
  /// The xml property describes the content and the theme
  /// referenced in the parent lesson.  A lesson with a branch 
  /// is shown here:
  /// \snippet theme/TestTheme1-Variations/Lessons/11_Branch_Popup_Forward/lesson.xml branchs
  /// The xml to describe the trap pages is: 
  /// \snippet theme/TestTheme1-Variations/Lessons/11_Branch_Popup_Forward/lesson.xml trap pages
  /// The PageBranchPopup is scripted with the PublishHandler class.
  public class PageBranchPopup : MonoBehaviour, IThemed, IXmlDriven, IDismissable, IPageable
  {
    private XmlNode _fullThemeXml = null;
    private XmlNode _localThemeXml = null;
    private XmlNode                                _xml = null;
    private Rect                                   _windowRect;
    private Vector2                                _pointTo;
    private bool                                   _isMicroBranch;
    private bool                                   _isSidebarBranch;
    private int                                    _numberOfButtonsToLoad = 0;
    private GameObject                             _closeButton = null;
    private GameObject                             _forwardButton = null;
    private GameObject                             _backButton = null;
    private GameObject                             _repeatButton = null;
    private Window                                 _windowComponent = null;
    private GameObject                             _branchTitle = null;
    private TextFieldBase                          _branchTitleTextFieldBaseComponent = null;
    private GameObject                             _branchPart = null;
    private TextFieldBase                          _branchPartTextFieldBaseComponent = null;
    private Page                                   _pageComponent = null;
    private string                                 _defaultTitle = "";
    private bool _showBackground = true;
    private bool _showBorder = true;
    private bool                                   _controlKeyPressed = false;
    private bool                                   _dismissed = false;
    private event Action<PageBranchPopup> _onDismissed = null;


    /// Invoked when this popup is dismissed by the user pressing any okay buttons defined by this popup.
    public event Action<PageBranchPopup> OnDismissed
    {
      add 
      {
        this._onDismissed += value;
      }

      remove
      {
        this._onDismissed -= value;
      }
    }


    // Interface properties
    public XmlNode fullThemeXml
    {
      protected get
      {
        return _fullThemeXml;
      }
      set 
      {
        _fullThemeXml = value;
      }
    }
    // Interface properties
    public XmlNode localThemeXml
    {
      protected get
      {
        return _localThemeXml;
      }
      set 
      {
        _localThemeXml = value;
      }
    }
    /// This is the subtree from the lesson xml that defines the branch popup window.
    /// Normally, this is set when the PageBranchPopup is instantiated by a
    /// PageBranchPublishScript (i.e. the lesson XML defines the title, inner content, and jumper nodes.
    public XmlNode xml
    {
      get
      {
        return _xml;
      }
      set
      {
        this._xml = value;
      }
    }


    /// <summary>
    /// This value is set by the script that instantiates this MicroBranch or SideBranchBranch instance.
    /// </summary>
    public Rect windowRect
    {
      set
      {
        _windowRect = value;
      }
    }


    /// <summary>
    /// This value is set by the script that instantiates this SideBranch instance.
    /// </summary>
    public Vector2 pointTo
    {
      set
      {
        _pointTo = value;
      }
    }


    /// <summary>
    /// This value can be passed in to allow for changing the default title if the xml does not specify a title.
    /// </summary>
    public string defaultTitle
    {
      set
      {
        _defaultTitle = value;
      }
    }


    /// <summary>
    /// This normally is set only by scripts that instantiate a MicroBranch instance.  MicroBranch instances seem
    /// like a dialog or a checklist, anchored in a fixed position.
    /// A block may have several branch popups, each either PopupWindowBranch, MicroPopupBranch, or SideBranchBranch instances.
    /// Only one of these three types of popup branches may be showing at a time.
    /// </summary>
    public bool isMicroBranch
    {
      set
      {
        _isMicroBranch = value;
      }
    }

    /// <summary>
    /// This normally is set only by scripts that instantiate a SideBranchBranch instance.  SideBranchBranch instances
    /// are like MicroBranch instances but are non-modal and appear on the side of the window.
    /// A block may have several branch popups, each either PopupWindowBranch, MicroPopupBranch, or SideBranchBranch instances.
    /// Only one of these three types of popup branches may be showing at a time.
    /// </summary>
    public bool isSidebarBranch
    {
      set
      {
        _isSidebarBranch = value;
      }
    }

    /// <summary>
    /// This normally is set only by scripts that instantiate a MicroBranch instance.  MicroBranch instances seem
    /// like a dialog or a checklist, anchored in a fixed position.  If the background should not show,
    /// set this value to false.  By default, in this case, the containing branch XML uses the `background_file`
    /// child node to define the background image.  Use local theming to change this.  
    /// </summary>
    public bool showBackground
    {
      set
      {
        _showBackground = value;
      }
    }

    /// <summary>
    /// Now that there are local theming settings for white frames and pointers, this is not normally used.
    /// </summary>
    public bool showBorder
    {
      set
      {
        _showBorder = value;
      }
    }


    // VerifyDependencies
    /// Validate that preconditions are satisfied.
    private void VerifyDependencies()
    {
      // The theme and branch xml must all be assigned by the instantiating script before Start
      // runs.
      Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
      Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
      Contract.Requires(_xml != null, "_xml is not null");
    }


    // Awake
    private void Awake()
    {
      // not used
    }


    //Start
    private void Start()
    {
      // Validate preconditions:
      VerifyDependencies();

      // Create the content and layout object for this branch popup container
      GameObject container = new GameObject();
      container.transform.SetParent(this.gameObject.transform, false);
      _pageComponent = container.AddComponent<Page>();
      _pageComponent.fullThemeXml = fullThemeXml;
      // The page is themed from the full theme's template_component/content, not from this popup's
      // local theme.
      _pageComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content");
      _pageComponent.showMediaPanelBackground = false;
      _pageComponent.OnNavigate += OnNavigate;
      _pageComponent.OnReadyToDisplay += OnReadyToDisplay;
      _pageComponent.OnDisplayComplete += OnDisplayComplete;

      // Create a window to contain the page that we are branching to
      _numberOfButtonsToLoad = 0;
      // The window is themed from the local theme's branch_page/window node.
      _windowComponent = gameObject.AddComponent<Window>(localThemeXml.SelectSingleNode("branch_page/window"));
      // A sidebar window is not clamped. A micro window is clamped to the screen content
      // rectangle. If both flags are set, the sidebar settings win.
      if (_isSidebarBranch)
      {
        _windowComponent.clampMode = Zalnonex.Platform.UserInterface.Windows.Window.ClampMode.None;
      }
      else if (_isMicroBranch)
      {
        _windowComponent.clampMode = Zalnonex.Platform.UserInterface.Windows.Window.ClampMode.ScreenContentRectangle;
      }
      // Micro and sidebar windows take their size and position from windowRect. Plain popups keep
      // the window's themed defaults.
      if (_isMicroBranch || _isSidebarBranch)
      {
        _windowComponent.width = _windowRect.width;
        _windowComponent.height = _windowRect.height;
        _windowComponent.windowX = _windowRect.x;
        _windowComponent.windowY = _windowRect.y;
      }
      if (_isSidebarBranch)
      {
        _windowComponent.pointTo = _pointTo;
      }
      _windowComponent.showBackground = _showBackground;
      _windowComponent.showBorder = _showBorder;
      _windowComponent.announceContents = false;
      _branchTitle = MakeBranchTitle();
      _windowComponent.AddToTitleArea(_branchTitle);
      // Only plain popups show the part indicator, so micro and sidebar branches cannot open the
      // part jumper.
      if (_isSidebarBranch == false && _isMicroBranch == false)
      {
        _branchPart = MakeBranchPart();
        _windowComponent.AddToTitleArea(_branchPart);
      }
      // Sidebar branches get no repeat button. The close button is likewise left out below.
      if (_isSidebarBranch == false)
      {
        _repeatButton = MakeButton(localThemeXml.SelectSingleNode("branch_page/buttons/reload"), OnClickRepeat, TutorialInstructable.BRANCH_REPEAT_BUTTON);
      }
      _backButton = MakeButton(localThemeXml.SelectSingleNode("branch_page/buttons/back"), OnClickBack);
      _forwardButton = MakeButton(localThemeXml.SelectSingleNode("branch_page/buttons/forward"), OnClickForward);
      if (_isSidebarBranch == false)
      {
        _closeButton = MakeButton(localThemeXml.SelectSingleNode("branch_page/buttons/close"), OnClickClose, TutorialInstructable.BRANCH_RETURN_BUTTON);
      }
      _windowComponent.AddToContentArea(_pageComponent.gameObject);
      _windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
      _windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;
      // Loads the first part now only if no button initialization is pending. Otherwise the
      // OnButtonInitialized call that brings the counter to zero does the load.
      LoadPageWhenReady();
    }


    /// Handle IMGUI events
    private void OnGUI()
    {
      bool ignoreEvent = false;
      switch (Event.current.type)
      {
        case EventType.Layout:
        case EventType.Repaint:
        case EventType.Ignore:
          ignoreEvent = true;
          break;
      }
      if (ignoreEvent == false)
      {
        // Ctrl state is sampled only from input events, never from Layout, Repaint or Ignore. The
        // flag lets a Ctrl-held click or key skip the interaction trap on close and forward.
        _controlKeyPressed = Event.current.control;
      }
    }


    // MakeBranchTitle
    private GameObject MakeBranchTitle()
    {
      // Start making the title area   
      GameObject component = new GameObject();
      _branchTitleTextFieldBaseComponent = component.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("branch_page/title/text_field_base"));
      component.AddComponent<TextFieldBaseMarquee>();
      // Falls back to defaultTitle when the branch xml has no title. defaultTitle therefore has to
      // be set before Start runs.
      _branchTitleTextFieldBaseComponent.text = XmlNodeExtensions.GetString(this._xml, "title", _defaultTitle).CleanUp();
      component.AddAccessible(IAccessible.ObjectType.WindowTitle, localThemeXml.SelectSingleNode("branch_page/title/text_field_base"), null, _branchTitleTextFieldBaseComponent.text);
      return component;
    }


    // MakeBranchPart
    private GameObject MakeBranchPart()
    {
      // Start making the part area   
      GameObject component = new GameObject();
      _branchPartTextFieldBaseComponent = component.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("branch_page/part/text_field_base"));
      _branchPartTextFieldBaseComponent.text = "".CleanUp();
      component.AddComponent<FingerCursor>();
      Clickable clickable = component.AddComponent<Clickable>();
      clickable.OnLeftClick += OnClickableLeftClickShowJumper;
      component.AddComponent<ClickableSound>();
      LayoutElementMinMatchPreferred componentLayoutElementMinMatchPreferred = component.AddComponent<LayoutElementMinMatchPreferred>();
      componentLayoutElementMinMatchPreferred.matchWidth = true;
      GameObjectExtensions.AddAccessible(component, IAccessible.ObjectType.Button, localThemeXml.SelectSingleNode("branch_page/part"), null, _branchPartTextFieldBaseComponent.text);
      return component;
    }


    // MakeButton
    private GameObject MakeButton(XmlNode xml, Action<ButtonBase> onClickCallback, string tutorialId=null)
    {
      // Create the game object
      _numberOfButtonsToLoad++;
      GameObject component = new GameObject();
      component.transform.SetParent(this.gameObject.transform, false);

      // Setup the button
      ButtonBase buttonBase = GameObjectExtensions.MakeButton(component, xml, OnButtonInitialized);
      buttonBase.OnClick += onClickCallback;

      // Check for tutorial instructable
      if (tutorialId != null)
      {
        TutorialInstructable instructable = component.AddComponent<TutorialInstructable>();
        instructable.tutorialId = tutorialId;
      }
      return component;
    }


    // OnButtonInitialized
    private void OnButtonInitialized(ButtonBase target)
    {
      // Buttons finish initializing through this callback. MakeButton increments the counter
      // before it creates each button, so the count reaches zero only after every pending button
      // has reported. The buttons are then added to the right button area in a fixed order:
      // repeat, back, forward, close. Buttons left null (repeat and close for a sidebar) are
      // skipped.
      _numberOfButtonsToLoad--;
      if (_numberOfButtonsToLoad == 0)
      {
        if (_repeatButton != null)
        {
          _windowComponent.AddToRightButtonArea(_repeatButton);
        }
        if (_backButton != null)
        {
          _windowComponent.AddToRightButtonArea(_backButton);
        }
        if (_forwardButton != null)
        {
          _windowComponent.AddToRightButtonArea(_forwardButton);
        }
        if (_closeButton != null)
        {
          _windowComponent.AddToRightButtonArea(_closeButton);
        }
      }
      LoadPageWhenReady();
    }


    // OnNavigate
    private void OnNavigate(NavigationTarget target)
    {
      // We are only listening for this event to suppress it.
    }


    // OnReadyToDisplay
    private void OnReadyToDisplay(Page target)
    {
      // Display starts as soon as the page reports it is ready.
      this._pageComponent.BeginDisplay();
    }


    // OnDisplayComplete
    private void OnDisplayComplete(Page target)
    {
      // We need this to stub the callback registration
    }


    // OnClickClose - Close window and remove.
    private void OnClickClose(ButtonBase target)
    {
      // Closing without the trap window needs every content node completed, plus a Ctrl press, a
      // released trap, or traps disabled globally. If any part is unvisited, even a Ctrl press
      // still shows the trap window. Choosing continue in that window dismisses anyway.
      if (allBranchPartsVisited)
      {
        if (this._controlKeyPressed || _pageComponent.trapReleased || PlatformSettings.disableInteractionTraps)
        {
          Dismiss();
          return;
        }
      }
      this.ShowTrapWindow(this.OnTrapContinueDismiss);
    }


    // OnClickForward - Show next branch part.
    private void OnClickForward(ButtonBase target)
    {
      // The trap check applies to every forward step. Back never shows a trap.
      if (_controlKeyPressed || _pageComponent.trapReleased || PlatformSettings.disableInteractionTraps)
      {
        NavigateForwardHelper();
        return;
      }
      this.ShowTrapWindow(this.OnTrapContinueNavigateForward);
    }


    // OnClickBack - Show previous branch part.
    private void OnClickBack(ButtonBase target)
    {
      NavigateBackHelper();
    }


    // OnClickRepeat - Reload content from XML and re-render content
    private void OnClickRepeat(ButtonBase target)
    {
      LoadPage();
    }


    // Occurs when the Enter key is pressed while the window has focus. The Close button will
    // typically have the "default" appearance in this event.
    private void OnEnterKeyPressed(Window target)
    {
      // Enter and Escape both go through the same close path as the close button. They pass null
      // because OnClickClose ignores its argument.
      OnClickClose(null);
    }


    // Occurs when the Escape key is pressed while the window has focus in a modal window. 
    // The Close button will typically have the "cancel" appearance in this event.
    private void OnEscapeKeyPressed(Window target)
    {
      OnClickClose(null);
    }
          
          
    // OnClickableLeftClickShowJumper - Asks for and handles the selection of a new branch part 
    // from the JumperWindow.
    private void OnClickableLeftClickShowJumper(Zalnonex.Platform.UserInterface.InputEventProcessors.Clickable target)
    {
      GameObject newGo = new GameObject();
      newGo.transform.SetParent(this.gameObject.transform, false);
      JumperWindowBranchPart jumperWindowBranchPart = newGo.AddComponent<JumperWindowBranchPart>();
      jumperWindowBranchPart.fullThemeXml = fullThemeXml;
      // Like the page, the jumper is themed from the full theme, not the local theme.
      jumperWindowBranchPart.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/jumper");
      jumperWindowBranchPart.branchXml = xml;
      jumperWindowBranchPart.currentBranchPartNumber = _currentBranchPartNumber;
      jumperWindowBranchPart.OnOk += OnOkBranchPartJumper;
      // Stops the click here so it does not also reach parent handlers.
      target.StopPropagation();
    }


    // OnOkBranchPartJumper - Handles the event that user selected a new branch part from the JumperWindow.
    // Shows the new branch part.
    private void OnOkBranchPartJumper(JumperWindowBase target)
    {
      // An out-of-range selection is clamped in LoadPage.
      _currentBranchPartNumber = ((JumperWindowBranchPart)target).selectedBranchPartNumber;
      LoadPage();
    }


    // ShowTrapWindow
    private void ShowTrapWindow(Action<TrapWindow> onContinue)
    {
      // The page stays paused while the trap window is open. Continue and return both unpause it.
      this._pageComponent.paused = true;
      this.gameObject.ShowInteractionTrapWindow(fullThemeXml, onContinue, this.OnTrapReturn);
    }


    // OnTrapContinueNavigateForward - Resumes the page and navigates forward
    private void OnTrapContinueNavigateForward(TrapWindow target)
    {
      _pageComponent.paused = false;
      NavigateForwardHelper();
    }


    // OnTrapContinueDismiss
    private void OnTrapContinueDismiss(TrapWindow target)
    {
      _pageComponent.paused = false;
      Dismiss();
    }


    // OnTrapReturn
    private void OnTrapReturn(TrapWindow target)
    {
      this._pageComponent.paused = false;
      // Instructions are re-shown only when the page had finished displaying before the trap
      // window opened.
      if (this._pageComponent.displayComplete == true)
      {
        _pageComponent.ShowInteractionInstructions();
      }
    }


    // LoadPageWhenReady
    private void LoadPageWhenReady()
    {
      if (_numberOfButtonsToLoad == 0)
      {
        this.LoadPage();
      }
    }


    // LoadPage
    public void LoadPage()
    {
      ClampBranchPartNumber();
      SetBranchPartState();
      SetButtonInteractableStates();
      // XPath positions are 1-based, so part numbers run from 1 to totalBranchParts. For example,
      // part 2 selects the second content child.
      XmlNode contentXml = _xml.SelectSingleNode("content[" + _currentBranchPartNumber.ToString() + "]");
      // Content that declares its own text safe area turns off the window's content area offsets.
      _windowComponent.adjustContentAreaOffsets = !contentXml.NodeHasTextSafeArea();
      _pageComponent.Load(contentXml, false, true);
    }


    // allBranchPartsVisited
    private bool allBranchPartsVisited
    {
      get
      {
        // With no content nodes, this returns true.
        foreach (XmlNode contentXmlNode in this.xml.SelectNodes("content"))
        {
          if (Location.HasBeenCompleted(contentXmlNode) == false)
            return false;
        }
        return true;
      }
    }


    // SetBranchPartState
    private void SetBranchPartState()
    {
      // The part indicator exists only for plain popups. Micro and sidebar branches skip this.
      if (this._branchPartTextFieldBaseComponent != null)
      {
        if (totalBranchParts > 1)
        {
          _branchPartTextFieldBaseComponent.gameObject.SetActive(true);
          // The text is the theme's branch_part string, the part number, the of_word string, and
          // the total, joined by spaces. Part 2 of 3 gives "<branch_part> 2 <of_word> 3".
          this._branchPartTextFieldBaseComponent.text = (localThemeXml.GetString("branch_page/strings/branch_part/display_text") + " " + _currentBranchPartNumber.ToString() + " " + localThemeXml.GetString("branch_page/strings/of_word/display_text") + " " + totalBranchParts.ToString()).CleanUp();
        }
        else
        {
          _branchPartTextFieldBaseComponent.gameObject.SetActive(false);
          this._branchPartTextFieldBaseComponent.text = "".CleanUp();
        }

        // Also update the accessible value if an IAccessible interface is attached to this component.
        if (this._branchPartTextFieldBaseComponent.TryGetComponent(out IAccessible accessibleComponent))
        {
          accessibleComponent.value = _branchPartTextFieldBaseComponent.text;
        }
      }
    }


    // SetButtonInteractableStates
    private void SetButtonInteractableStates()
    {
      if ((this._forwardButton != null) && (this._backButton != null))
      {
        if (this.totalBranchParts > 1)
        {
          _forwardButton.SetActive(true);
          _backButton.SetActive(true);

          // This is checked before the last-part case. With more than one part, part 1 always
          // allows forward only, and the last part allows back only.
          if (_currentBranchPartNumber == 1)
          {
            _forwardButton.GetComponent<ButtonBase>().interactable = true;
            _backButton.GetComponent<ButtonBase>().interactable = false;
          }
          else if (_currentBranchPartNumber == totalBranchParts)
          {
            _forwardButton.GetComponent<ButtonBase>().interactable = false;
            _backButton.GetComponent<ButtonBase>().interactable = true;
          }
          else
          {
            _forwardButton.GetComponent<ButtonBase>().interactable = true;
            _backButton.GetComponent<ButtonBase>().interactable = true;
          }
        }
        else
        {
          // A single part hides both navigation buttons and makes them non-interactable.
          _forwardButton.SetActive(false);
          _backButton.SetActive(false);
          _forwardButton.GetComponent<ButtonBase>().interactable = false;
          _backButton.GetComponent<ButtonBase>().interactable = false;
        }
      }
    }


    // total_branch_parts
    private int totalBranchParts
    {
      get
      {
        // Only direct content children of the branch node are counted.
        XmlNodeList list = this._xml.SelectNodes("content");
        return list.Count;
      }
    }


    // current_branch_number
    public int currentBranchNumber
    {
      get
      {
        return this._xml.NodeIndexOfType() + 1;
      }
    }


    // current_branch_part_number
    private int _currentBranchPartNumber = 1;
    public int currentBranchPartNumber
    {
      get
      {
        return _currentBranchPartNumber;
      }
      set
      {
        // The value is clamped at once, so _xml must already be set when this is assigned.
        _currentBranchPartNumber = value;
        this.ClampBranchPartNumber();
      }
    }


    // currentContent
    public XmlNode currentContent
    {
      get
      {
        return this._xml.SelectSingleNode("content[" + _currentBranchPartNumber.ToString() + "]");
      }
    }


    /// \copydoc IXmlDriven::UpdateXml()
    public void UpdateXml(XmlNode xml)
    {
      this.xml = xml;
      // Resets to part 1 so a part number from the previous xml does not carry over. The setter
      // clamps it against the new content count.
      this.currentBranchPartNumber = 1;
      this._branchTitleTextFieldBaseComponent.text = XmlNodeExtensions.GetString(this._xml, "title", _defaultTitle).CleanUp();
      this.LoadPage();
    }


    /// \copydoc IDismissable::Dismiss()
    public void Dismiss()
    {
      // Dismiss can be reached from the close button, Enter, Escape, a trap continue, or
      // NavigateForward on the last part. The flag makes sure the window is dismissed and
      // OnDismissed is raised only once.
      if (_dismissed == false)
      {
        _dismissed = true;
        _windowComponent.Dismiss();
        if (_onDismissed != null)
        {
          _onDismissed(this);
        }
      }
    }


    /// \copydoc IPageable::NavigateForward()
    public bool NavigateForward()
    {
      // While the page is still displaying, this returns true without changing the part.
      if (this._pageComponent.displayComplete == false)
      {
        return true;
      }

      // On the last part, forward means leave the branch. It returns false once dismissed, or true
      // when a trap window is shown instead.
      if (_currentBranchPartNumber >= totalBranchParts)
      {
        if (_controlKeyPressed || _pageComponent.trapReleased || PlatformSettings.disableInteractionTraps)
        {
          Dismiss();
          return false;
        }
        ShowTrapWindow(OnTrapContinueDismiss);
        return true;
      }

      if (_currentBranchPartNumber < totalBranchParts)
      {
        if (_controlKeyPressed || _pageComponent.trapReleased || PlatformSettings.disableInteractionTraps)
        {
          NavigateForwardHelper();
        }
        else
        {
          ShowTrapWindow(OnTrapContinueNavigateForward);
        }
        return true;
      }
      return false;
    }


    // NavigateForwardHelper
    private void NavigateForwardHelper()
    {
      _currentBranchPartNumber++;
      LoadPage();
    }


    /// \copydoc IPageable::NavigateBack()
    public bool NavigateBack()
    {
      if (this._pageComponent.displayComplete == false)
      {
        return true;
      }
      if (_currentBranchPartNumber > 1)
      {
        NavigateBackHelper();
        return true;
      }
      return false;
    }


    // NavigateBackHelper
    private void NavigateBackHelper()
    {
      _currentBranchPartNumber--;
      LoadPage();
    }


    // ClampBranchPartNumber
    private void ClampBranchPartNumber()
    {
      // Keeps the part number within 1..totalBranchParts. With 3 parts, 5 becomes 3 and 0 becomes
      // 1. Forward and back helpers rely on this to stay inside the part range.
      this._currentBranchPartNumber = Mathf.Clamp(_currentBranchPartNumber, 1, totalBranchParts);
    }
  }
}
