namespace Zalnonex.Platform.PagePresenters {
  #region using statements
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.Utilities;
#endregion

  public class CalculationPage : PagePresenterBase, ISelfAnnouncer {
    #region constants
    public static string DUMMY_FORMULA_FILE_NAME = "platform_calculation_page_formula.xml";
    public static string DUMMY_TABS_FILE_NAME = "platform_calculation_page_tabs.xml";
    #endregion

    #region fields
    // changeables
    private string STR_GIVENS = "Given";
    private string STR_DEFINITIONS = "Formula";
    private string STR_SOLUTION = "Solution";
    private string STR_IMAGE = "Image";
    private string STR_THE_CORRECT_ANSWER_IS = "The correct answer is:";

    /// <summary>
    /// Counts down the ready callbacks still expected before the page is built. Start resets it to
    /// 4 plus one per explanation image, and CheckIfAllMediaHasLoaded acts once it reaches zero.
    /// </summary>
    private int _mediaLeftToLoad = 4;

    private int _givensTab = -1;
    private int _definitionsTab = -1;
    private int _solutionsTab = -1;
    private int _firstImageTab = -1;

    private double _correctAnswerUnrounded;
    private double _correctAnswer;
    private int _numTries;
    private int _numProbs;
    private int _numDec;
    private int _tryCount;
    private int _probCount;

    private XmlNode _pageXml;
    private XmlNode _interactionXml;
    private XmlNode _interactionXmlBackup;

    private Keyable _keyableComponent;

    private CalculationPageAnswerBox _calculationPageAnswerBoxComponent;
    private LoadedMediaDriverTabs _loadedMediaTabsComponent;
    private LoadedMediaDriverFormula _loadedMediaDriverFormulaGivens;
    private LoadedMediaDriverFormula _loadedMediaDriverFormulaDefinitions;
    private LoadedMediaDriverFormula _loadedMediaDriverFormulaSolution;

    private List<LoadedMedia> _loadedMediaImages;

    private bool _checkAnswerButtonInteractable = false;
    private bool _nextQuestionButtonInteractable = false;

    private string _languageCode;

    private InlineQuestions _followupQuestionsComponent = null;
    #endregion

    #region methods
    protected override void Awake () {
      base.Awake ();

      _keyableComponent = this.gameObject.AddComponent<Keyable> ();
      _keyableComponent.priority = InputEventPriority.NORMAL;

      _keyableComponent.OnEnterKeyDown += OnKeyableEnterKeyDown;
    }

    protected override void Start () {
      base.Start ();

      // set up language specific strings & info
      _languageCode = LocalizationUtilities.GetLanguageCodeFromThemeName (fullThemeXml.GetString ("theme_name"));
      STR_GIVENS = localThemeXml.GetString ("calculation_page/strings/tabs/givens/display_text");
      STR_DEFINITIONS = localThemeXml.GetString ("calculation_page/strings/tabs/definitions/display_text");
      STR_SOLUTION = localThemeXml.GetString ("calculation_page/strings/tabs/solution/display_text");
      STR_IMAGE = localThemeXml.GetString ("calculation_page/strings/tabs/image/display_text");
      STR_THE_CORRECT_ANSWER_IS = localThemeXml.GetString ("calculation_page/strings/remediation/correct_answer_is/display_text");

      // make sure the check answers button is present and make it uninteractable
      ShowButton (InteractionButtonMessage.Types.CheckAnswers);
      checkAnswerButtonInteractable = false;

      // load the interaction xml
      _pageXml = xml;
      _interactionXml = _pageXml.SelectSingleNode ("calculation");
      _interactionXmlBackup = _interactionXml.Clone ();

      // set up some interaction xml driven constants
      _numDec = _interactionXml.GetInt ("@decimalPlaces");
      _numTries = Mathf.Max (_interactionXml.GetInt ("@maxTries"), 1);
      _numProbs = Mathf.Max (_interactionXml.GetInt ("@questionsMaxToAsk"), 1);
      if (_numProbs > 1) {
        ShowButton (InteractionButtonMessage.Types.NextQuestion);
        nextQuestionButtonInteractable = false;
      }

      // set up the loaded media images list
      _loadedMediaImages = new List<LoadedMedia> ();

      // prepare the total number of media items to await loading of
      _mediaLeftToLoad = 4; // number of dummy tabs media items
      // The 4 covers the tabs media, the givens formula, the definitions formula (or the direct
      // decrement when it is absent) and the solution formula. For example, two media nodes mean
      // six callbacks.
      _mediaLeftToLoad += _pageXml.SelectNodes ("media").Count; // plus the number of explanation images

      // start the cascade of loading that will build the whole interaction
      LoadTabInterface ();
    }

    protected override void OnDestroy () {
      base.OnDestroy ();

      Destroy (_keyableComponent);
    }

    /// <summary>
    /// These text node types are held back here. They are rendered by the ProcessXml call once all
    /// media has loaded, which is before the answer box is created.
    /// </summary>
    protected override bool PreProcessNode (XmlNode child) {
      switch (child.LocalName) {
      case "TB":
      case "bulletedtextbox":
      case "H4":
      case "ex_docs":
        return false;
      default:
        return true;
      }
    }

    protected override void AllItemsDisplayed () {
      // Also runs after each new question loads, and re-enables Check each time.
      checkAnswerButtonInteractable = true; // enable the check answer button, it was disabled in the start function when the interaction begun

      // AllItemsDisplayed gets called after initial content is loaded, and after each new questions loads.  We don't need to respond to the new loads here.

      base.AllItemsDisplayed ();

      if (ScreenReader.Instance != null) {
        ScreenReader.Instance.AnnounceAllChildrenDelayed (this, false);
      }
    }

    protected override void OnClickCheckAnswers (ButtonBase target) {
      _calculationPageAnswerBoxComponent.CloseBin ();

      // check the user's answer
      CheckAnswer ();
    }

    protected override void OnClickNextQuestion (ButtonBase target) {

      _calculationPageAnswerBoxComponent.CloseBin ();
      // Each new question reopens input, enables Check and disables Next.
      _calculationPageAnswerBoxComponent.inputEnabled = true;

      // enable this, starting a new question always allows you to answer it
      checkAnswerButtonInteractable = true;
      // disable this, since you just went to the new question
      nextQuestionButtonInteractable = false;

      // set up the next question
      PrepareQuestion ();
    }

    private void OnKeyableEnterKeyDown (Keyable target) {
      // Enter without modifiers acts as Check, or as Next when Check is disabled. StopPropagation
      // keeps other keyables from also handling the key.
      if (!target.anyModifierPressed) {
        if (checkAnswerButtonInteractable) {
          OnClickCheckAnswers (null);
          target.StopPropagation ();
        } else if (nextQuestionButtonInteractable) {
          OnClickNextQuestion (null);
          target.StopPropagation ();
        }
      }
    }

    // the whole interaction loads as a chained sequence

    private void LoadTabInterface () {
      // The tab strip takes half the content width and the full content height.
      XmlNode tabsMediaXml = XmlNodeExtensions.Create (
          "<media type=\"tabs\" width=\"" + (contentRectangleWidth * 0.5f).ToString () +
          "\" height=\"" + (contentRectangleHeight).ToString () + "\">" +
          "<file>" + DUMMY_TABS_FILE_NAME + "</file>" +
          "</media>"
      );

      GameObject go = new GameObject ();
      LoadedMedia loadedMedia = go.AddComponent<LoadedMedia> ();
      pageContentObjectDisplayer.Add (loadedMedia);

      loadedMedia.fullThemeXml = fullThemeXml;
      loadedMedia.localThemeXml = localThemeXml.SelectSingleNode ("graphic");
      loadedMedia.xml = tabsMediaXml;
      loadedMedia.graphicsPath = Location.graphicsPath;
      loadedMedia.xmlsPath = Location.xmlsPath;
      loadedMedia.startVisible = startVisible;
      loadedMedia.useTransition = useTransition;

      loadedMedia.OnReadyToDisplay += OnLoadedMediaDriverTabsReadyToDisplay;

      AddMedia (go);
    }

    private void OnLoadedMediaDriverTabsReadyToDisplay (PageContentObject target) {
      // Unsubscribing makes the handler run only once per media.
      target.OnReadyToDisplay -= OnLoadedMediaDriverTabsReadyToDisplay;

      _loadedMediaTabsComponent = target.gameObject.GetComponent<LoadedMediaDriverTabs> ();

      CheckIfAllMediaHasLoaded (1);

      // Images load before the formula engines so the image tabs take the lower tab numbers. The
      // givens, definitions and solution tabs are numbered from TabCount after the images.
      LoadExplanationImages (); // next
      LoadFormulaEngines (); // after explanation images
    }

    private void GotoDefaultTab () {
      // The solution tab is disabled for every question and re-enabled only through
      // GotoSolutionTab.
      _loadedMediaTabsComponent.DisableTab (_solutionsTab);
      // default_tab may name givens, definitions or image. A named tab that does not exist falls
      // back to the solution tab.
      if (_interactionXml.GetString ("@default_tab") != "") {
        if (_interactionXml.GetString ("@default_tab") == "givens" && _givensTab != -1) {
          _loadedMediaTabsComponent.MoveToImage (_givensTab);
        } else if (_interactionXml.GetString ("@default_tab") == "definitions" && _definitionsTab != -1) {
          _loadedMediaTabsComponent.MoveToImage (_definitionsTab);
        } else if (_interactionXml.GetString ("@default_tab") == "image" && _firstImageTab != -1) {
          _loadedMediaTabsComponent.MoveToImage (_firstImageTab);
        } else {
          GotoSolutionTab ();
        }
      } else {
        // Otherwise, choose in order of preference.
        if (_firstImageTab != -1) {
          _loadedMediaTabsComponent.MoveToImage (_firstImageTab);
        } else if (_givensTab != -1) {
          _loadedMediaTabsComponent.MoveToImage (_givensTab);
        } else if (_definitionsTab != -1) {
          _loadedMediaTabsComponent.MoveToImage (_definitionsTab);
        } else {
          GotoSolutionTab ();
        }
      }
    }

    private void GotoSolutionTab () {
      _loadedMediaTabsComponent.EnableTab (_solutionsTab);
      _loadedMediaTabsComponent.MoveToImage (_solutionsTab);
    }

    private void LoadFormulaEngines () {
      // tab 1

      float widthEach = contentRectangleWidth * 0.5f / 2;
      float height = contentRectangleHeight / 2;
      XmlNode formulaMediaXml = XmlNodeExtensions.Create (
          "<media type=\"formula\" width=\"" + widthEach.ToString () + "\" height=\"" + height.ToString () + "\">" +
          "<file>" + DUMMY_FORMULA_FILE_NAME + "</file>" +
          "</media>"
      );

      GameObject go = new GameObject ();
      LoadedMedia loadedMediaFromDummyDriverWithCallouts = go.AddComponent<LoadedMedia> ();

      loadedMediaFromDummyDriverWithCallouts.fullThemeXml = fullThemeXml;
      loadedMediaFromDummyDriverWithCallouts.localThemeXml = localThemeXml.SelectSingleNode ("graphic");
      loadedMediaFromDummyDriverWithCallouts.xml = formulaMediaXml;
      loadedMediaFromDummyDriverWithCallouts.graphicsPath = Location.graphicsPath;
      loadedMediaFromDummyDriverWithCallouts.xmlsPath = Location.xmlsPath;
      loadedMediaFromDummyDriverWithCallouts.startVisible = true;
      loadedMediaFromDummyDriverWithCallouts.useTransition = true;

      loadedMediaFromDummyDriverWithCallouts.OnReadyToDisplay += OnLoadedMediaDriverFormulaGivensReadyToDisplay;

      // Expects formulaDisplay to contain at least steps/step[1] and steps/step[2]. A missing node
      // makes SelectSingleNode return null here.
      if (_interactionXml.SelectSingleNode ("formulaDisplay/steps/step[1]").ChildNodes.Count > 0) {
        _givensTab = _loadedMediaTabsComponent.TabCount + 1;
        _loadedMediaTabsComponent.AddTab (STR_GIVENS, _givensTab, loadedMediaFromDummyDriverWithCallouts);
      } else {
        _givensTab = -1;
        // With an empty givens step, this media gets no tab but is still created, hidden and kept
        // out of layout. Every computation below goes through _loadedMediaDriverFormulaGivens, and
        // its ready callback still counts toward the load total.
        go.transform.SetParent (this.gameObject.transform, false);
        loadedMediaFromDummyDriverWithCallouts.visible = false;
        UnityEngine.UI.LayoutElement layoutComponent = go.AddComponent<UnityEngine.UI.LayoutElement> ();
        layoutComponent.ignoreLayout = true;
      }

      // tab 2

      if (_interactionXml.SelectSingleNode ("formulaDisplay/steps/step[2]").ChildNodes.Count > 0) {
        XmlNode formulaMediaXmlTab2 = XmlNodeExtensions.Create (
            "<media type=\"formula\" width=\"" + widthEach.ToString () + "\" height=\"" + height.ToString () + "\">" +
            "<file>" + DUMMY_FORMULA_FILE_NAME + "</file>" +
            "</media>"
        );

        LoadedMedia loadedMedia2WithCallouts = new GameObject ().AddComponent<LoadedMedia> ();

        loadedMedia2WithCallouts.fullThemeXml = fullThemeXml;
        loadedMedia2WithCallouts.localThemeXml = localThemeXml.SelectSingleNode ("graphic");
        loadedMedia2WithCallouts.xml = formulaMediaXmlTab2;
        loadedMedia2WithCallouts.graphicsPath = Location.graphicsPath;
        loadedMedia2WithCallouts.xmlsPath = Location.xmlsPath;
        loadedMedia2WithCallouts.startVisible = true;
        loadedMedia2WithCallouts.useTransition = true;

        loadedMedia2WithCallouts.OnReadyToDisplay += OnLoadedMediaDriverFormulaDefinitionsReadyToDisplay;

        _definitionsTab = _loadedMediaTabsComponent.TabCount + 1;
        _loadedMediaTabsComponent.AddTab (STR_DEFINITIONS, _definitionsTab, loadedMedia2WithCallouts);
      } else {
        _definitionsTab = -1;
        // No definitions media is created, so its share of the load count is taken off here to
        // keep the total reachable.
        CheckIfAllMediaHasLoaded (1);
      }

      // tab 3

      XmlNode formulaMediaXmlTab3 = XmlNodeExtensions.Create (
          "<media type=\"formula\" width=\"" + widthEach.ToString () + "\" height=\"" + height.ToString () + "\">" +
          "<file>" + DUMMY_FORMULA_FILE_NAME + "</file>" +
          "</media>"
      );

      LoadedMedia loadedMedia3WithCallouts = new GameObject ().AddComponent<LoadedMedia> ();

      loadedMedia3WithCallouts.fullThemeXml = fullThemeXml;
      loadedMedia3WithCallouts.localThemeXml = localThemeXml.SelectSingleNode ("graphic");
      loadedMedia3WithCallouts.xml = formulaMediaXmlTab3;
      loadedMedia3WithCallouts.graphicsPath = Location.graphicsPath;
      loadedMedia3WithCallouts.xmlsPath = Location.xmlsPath;
      loadedMedia3WithCallouts.startVisible = true;
      loadedMedia3WithCallouts.useTransition = true;

      loadedMedia3WithCallouts.OnReadyToDisplay += OnLoadedMediaDriverFormulaSolutionReadyToDisplay;

      _solutionsTab = _loadedMediaTabsComponent.TabCount + 1;
      _loadedMediaTabsComponent.AddTab (STR_SOLUTION, _solutionsTab, loadedMedia3WithCallouts);
    }

    private void OnLoadedMediaDriverFormulaGivensReadyToDisplay (PageContentObject target) {
      target.OnReadyToDisplay -= OnLoadedMediaDriverFormulaGivensReadyToDisplay;

      _loadedMediaDriverFormulaGivens = target.gameObject.GetComponent<LoadedMediaDriverFormula> ();

      CheckIfAllMediaHasLoaded (1);
    }

    private void SetFormulaGivensXml () {
      // The clone keeps _interactionXml unchanged while the steps are replaced for this tab only.
      XmlNode fd = _interactionXml.SelectSingleNode ("formulaDisplay[1]").Clone (); // build a new formula display xml out of the existing formula
      // replace the steps with just the given procedure steps
      fd.SetInnerXml ("steps", "<step>" + fd.SelectSingleNode ("steps/step[1]").InnerXml + "</step>");
      SetVariablesInStepsMedia (fd);

      if (_loadedMediaDriverFormulaGivens != null) {
        SetFormulaAndModifyCallouts (_loadedMediaDriverFormulaGivens, fd);
      }

      SetTogglerDefaultTabInStepsMedia (fd);
    }

    private void OnLoadedMediaDriverFormulaDefinitionsReadyToDisplay (PageContentObject target) {
      target.OnReadyToDisplay -= OnLoadedMediaDriverFormulaDefinitionsReadyToDisplay;

      _loadedMediaDriverFormulaDefinitions = target.gameObject.GetComponent<LoadedMediaDriverFormula> ();

      CheckIfAllMediaHasLoaded (1);
    }

    private void SetFormulaDefinitionsXml () {
      XmlNode fd = _interactionXml.SelectSingleNode ("formulaDisplay[1]").Clone (); // build a new formula display xml out of the existing formula
      // replace the steps with just the given formula definition steps
      fd.SetInnerXml ("steps", "<step>" + fd.SelectSingleNode ("steps/step[2]").InnerXml + "</step>");
      SetVariablesInStepsMedia (fd);

      if (_loadedMediaDriverFormulaDefinitions != null) {
        SetFormulaAndModifyCallouts (_loadedMediaDriverFormulaDefinitions, fd);
      }

      SetTogglerDefaultTabInStepsMedia (fd);
    }

    private void OnLoadedMediaDriverFormulaSolutionReadyToDisplay (PageContentObject target) {
      target.OnReadyToDisplay -= OnLoadedMediaDriverFormulaSolutionReadyToDisplay;

      _loadedMediaDriverFormulaSolution = target.gameObject.GetComponent<LoadedMediaDriverFormula> ();

      CheckIfAllMediaHasLoaded (1);
    }

    private void SetFormulaSolutionXml () {
      XmlNode fd = _interactionXml.SelectSingleNode ("formulaDisplay[1]").Clone (); // build a new formula display xml out of the existing formula
      // Created in fd's document so they can be inserted into fd.
      XmlNode answerSteps = XmlNodeExtensions.Create ("<steps></steps>", fd.OwnerDocument);
      XmlNode answerStep = XmlNodeExtensions.Create ("<step></step>", fd.OwnerDocument);

      // first the generic answer display (which is part of the developed answer in every calculation XML
      answerStep.AppendChild ("<TB><text>" + STR_THE_CORRECT_ANSWER_IS + "<BR /><BR /></text></TB>");
      answerStep.AppendChild ("<command>" + "enableVerticalScrollBar()" + "</command>");
      answerStep.AppendChild ("<command>" + "setDecimalPlaces(" + _numDec + ")" + "</command>");
      answerStep.AppendChild ("<command>" + "enableTrailingZeros" + "</command>");
      answerStep.AppendChild ("<command>" + "showReduction(1, 1000)" + "</command>");
      answerStep.AppendChild ("<command>" + "disableTrailingZeros" + "</command>");

      // Steps from the third onward are copied only when a third step exists and has content.
      // Otherwise the solution is only the generic answer step.
      if (fd.SelectNodes ("steps/step").Count > 2 && fd.SelectSingleNode ("steps/step[3]").ChildNodes.Count > 0) {
        answerSteps.AppendChild (answerStep);

        // then maybe another step after the generic answer display, though this step isn't something that is automatically generically designed because it could be anything
        // just add the next step after the generic answer display
        for (int i = 2; i < fd.SelectNodes ("steps/step").Count; i++) {
          string step3WithDecPlaces = fd.SelectSingleNode ("steps/step[" + (i + 1) + "]").OuterXml;
          // Inserts the decimal places after the first number in showFinalReduction. With _numDec
          // 2, "showFinalReduction(1, 500)" becomes "showFinalReduction(1,2, 500)".
          step3WithDecPlaces = step3WithDecPlaces.ReplaceRegex ("(showFinalReduction\\([^\\d]*[\\d]+)([^)]*\\))", "$1," + _numDec + "$2");
          answerSteps.AppendChild (step3WithDecPlaces);
        }
      } else {
        answerSteps.AppendChild (answerStep);
      }

      fd.ReplaceChild (answerSteps, fd.SelectSingleNode ("steps"));

      SetVariablesInStepsMedia (fd);

      SetFormulaAndModifyCallouts (_loadedMediaDriverFormulaSolution, fd);
      SetTogglerDefaultTabInStepsMedia (fd);
    }

    private void SetFormulaAndModifyCallouts (LoadedMediaDriverFormula loadedMediaDriverComponent, XmlNode formula) {
      loadedMediaDriverComponent.OnReadyToDisplay += OnReadyToDisplayModifyCallouts;
      loadedMediaDriverComponent.SetFormula (formula);

      // The handler removes itself so callouts are modified once for each SetFormula call.
      void OnReadyToDisplayModifyCallouts (LoadedMediaDriver target) {
        target.OnReadyToDisplay -= OnReadyToDisplayModifyCallouts;
        ModifyCallouts (target.gameObject.GetComponent<LoadedMedia> ());
      }
    }

    // sets the steps' variables in steps media nodes
    private void SetVariablesInStepsMedia (XmlNode stepsParent) {
      // Loop through the steps and the media xml values inside the steps and push the formula variable values into the step media labels.
      foreach (XmlNode step in stepsParent.SelectNodes ("steps/step")) {
        foreach (XmlNode media in step.SelectNodes ("media")) {
          foreach (XmlNode labels in media.SelectNodes ("labels")) {

            if (labels.GetString ("variable").IsMatchRegex ("^V[\\d]+$")) {
              // A label variable such as "V12" yields the formula variable ID "12".
              string variableID = labels.GetString ("variable").ReplaceRegex ("^(V)([\\d]+)$", "$2", true);

              if (variableID != "") {
                XmlNode variable = formulaOne.SelectSingleNode ("variable[@ID=" + variableID + "]");
                if (variable != null) {
                  string value = variable.GetString ("value");
                  string unit = variable.GetString ("unit");

                  labels.SetInnerText ("value", value);
                  // A variable with no value whose name starts the formula's rpnEquation is the
                  // answer. It gets the rounded correct answer, plus the answer unit when one
                  // exists.
                  if (value == "" && variable.GetString ("name") != "" && variable.GetString ("name") == variable.ParentNode.GetString ("rpnEquation").Substring (0, variable.GetString ("name").Length)) {
                    // Case for answers.
                    labels.SetInnerText ("value", _correctAnswer + "");
                    if (answerVariableUnit != "") {
                      labels.SetInnerText ("value", _correctAnswer + " " + answerVariableUnit);
                    }
                  } else if (unit != "") {
                    labels.SetInnerText ("value", value + " " + unit);
                  }
                } else {
                  Debug.Log ("Did not find a variable in the formula XML with ID=\"" + variableID + "\" to push into the graphic label named V" + variableID + ".");
                }
              }
            }
          }
        }
      }
    }

    // sets the steps' goto defaults in steps media nodes
    private void SetTogglerDefaultTabInStepsMedia (XmlNode stepsParent) {
      // Loop through the steps and the media xml values inside the steps and push the formula command values into the step media toggler default tab attribute.
      foreach (XmlNode step in stepsParent.SelectNodes ("steps/step")) {
        foreach (XmlNode media in step.SelectNodes ("media")) {
          foreach (XmlNode variable in formulaOne.SelectNodes ("variable")) {
            // Tab values are always computed with the givens engine, whichever tab's XML is being
            // processed.
            string variableValue = _loadedMediaDriverFormulaGivens.ComputeResultFromString (1, variable.GetString ("value"));

            if (variable.GetString ("command") == "gotoTab" &&
                variable.GetString ("mediaID") != "" &&
                media.GetString ("@mediaID") != "" &&
                variable.GetInt ("mediaID") == media.GetInt ("@mediaID")) {
              media.SetAttribute ("default_tab", variableValue);
            }
          }
        }
      }
    }

    private void LoadExplanationImages () {
      string desc;
      int imgNum = 0;

      // if there are images, leave room at the first tab for formulas
      if (_pageXml.SelectNodes ("media").Count > 0) {
        _firstImageTab = _loadedMediaTabsComponent.TabCount + 1;
      }

      // set up the image tabs
      foreach (XmlNode img in _pageXml.SelectNodes ("media")) {
        imgNum++;

        // set up the tab display text
        desc = img.GetString ("image_description").CleanUp ();
        if (desc == "") {
          if (_pageXml.SelectNodes ("media").Count > 1) {
            desc = STR_IMAGE + " " + imgNum; // eg Image 1
          } else {
            desc = STR_IMAGE; // eg Image
          }
        }

        LoadedMedia loadedMedia = new GameObject ().AddComponent<LoadedMedia> ();

        loadedMedia.fullThemeXml = fullThemeXml;
        loadedMedia.localThemeXml = localThemeXml.SelectSingleNode ("graphic");
        loadedMedia.xml = img;
        loadedMedia.graphicsPath = Location.graphicsPath;
        loadedMedia.xmlsPath = Location.xmlsPath;
        loadedMedia.allowShowAltText = true;
        loadedMedia.allowZoom = true;
        loadedMedia.startVisible = true;
        loadedMedia.useTransition = true;

        loadedMedia.OnReadyToDisplay += OnLoadedMediaImageReadyToDisplay;

        _loadedMediaTabsComponent.AddTab (desc, _loadedMediaTabsComponent.TabCount + 1, loadedMedia);
        _loadedMediaImages.Add (loadedMedia);
      }
    }

    private void OnLoadedMediaImageReadyToDisplay (PageContentObject target) {
      target.OnReadyToDisplay -= OnLoadedMediaImageReadyToDisplay;

      CheckIfAllMediaHasLoaded (1);
    }

    private void CheckIfAllMediaHasLoaded (int itemsLoaded) {
      _mediaLeftToLoad -= itemsLoaded;

      if (_mediaLeftToLoad <= 0) {

        GotoDefaultTab ();

        nextQuestionButtonInteractable = false;

        // parse rest of question xml (for raw text)
        ProcessXml (_pageXml, false, true, true);

        // Create the Answer Box after the TB elements so the colors of the TBs don't override the colors set in the answer box.
        LoadAnswerBox ();
        // Open the first problem (with the opening of a problem comes the view of a new correct answer).
        _calculationPageAnswerBoxComponent.inputEnabled = false;
        PrepareQuestion ();
        _calculationPageAnswerBoxComponent.inputEnabled = true;
      }
    }

    private void LoadAnswerBox () {
      GameObject go = new GameObject ();
      CalculationPageAnswerBox cpab = go.AddComponent<CalculationPageAnswerBox> ();
      pageContentObjectDisplayer.Add (cpab);

      cpab.fullThemeXml = fullThemeXml;
      cpab.localThemeXml = fullThemeXml.SelectSingleNode ("template_component/content/calculation_page/answer_box");
      cpab.xml = XmlNodeExtensions.Create ("<xml></xml>");

      cpab.startVisible = startVisible;
      cpab.useTransition = useTransition;

      SetFormulaGivensXml ();
      // The answer box's left side is the answer variable's name followed by " _=_", parsed by the
      // givens engine.
      cpab.lhs = _loadedMediaDriverFormulaGivens.ParseEquation (answerVariableName + " _=_", true);
      cpab.unit = answerVariableUnit;
      cpab.languageCode = _languageCode;

      cpab.OnSubmittedAnswerChange += OnSubmittedAnswerChange;

      AddText (go);

      _calculationPageAnswerBoxComponent = cpab;
    }

    private void OnSubmittedAnswerChange (CalculationPageAnswerBox target) {
      checkAnswerButtonInteractable = true;
    }

    /// <summary>
    /// The answer variable is the first variable of formula 1 with no value, minimum or maximum.
    /// Returns an empty string when there is none.
    /// </summary>
    private string answerVariableName {
      get {
        foreach (XmlNode formula in _interactionXml.SelectNodes ("formulaDisplay/formulas/formula")) {
          if (formula.GetString ("@ID") == "1") {
            foreach (XmlNode variable in formula.SelectNodes ("variable")) {
              if (IsAnswerVariable (variable)) {
                return variable.GetString ("name");
              }
            }
          }
        }

        return "";
      }
    }

    private string answerVariableUnit {
      get {
        foreach (XmlNode formula in _interactionXml.SelectNodes ("formulaDisplay/formulas/formula")) {
          if (formula.GetString ("@ID") == "1") {
            foreach (XmlNode variable in formula.SelectNodes ("variable")) {
              if (IsAnswerVariable (variable)) {
                return variable.GetString ("unit");
              }
            }
          }
        }

        return "";
      }
    }

    /// <summary>
    /// valueIncrement is not checked, so a variable with only an increment is randomised yet still
    /// counts as the answer here.
    /// </summary>
    private bool IsAnswerVariable (XmlNode variable) {
      return (variable.GetString ("value") == "" &&
              variable.GetString ("valueMinimum") == "" &&
              variable.GetString ("valueMaximum") == "");
    }

    private void PrepareQuestion () {
      // refresh remediation count
      _interactionXml = _interactionXmlBackup.Clone ();

      // now apply the random values for problem generation, starting with the given equation and its rpnVariables
      AddIdNumberToAllVariables (_interactionXml);

      _tryCount = 0;
      // Incremented before the check, so the first call sets up question 1. Once past _numProbs,
      // nothing is prepared.
      _probCount++;

      if (_probCount <= _numProbs) {
        GotoDefaultTab ();
        var hasTable = false;
        // for all of the variables in the given formula, set the random values
        foreach (XmlNode variable in formulaOne.SelectNodes ("variable")) {
          // set up random values and other features that get randomizer, but only if the @value attribute is empty
          if (variable.GetString ("value") == "") {
            double min;
            if (variable.GetString ("valueMinimum") != "" && !variable.GetString ("valueMinimum").IsNaN ()) {
              min = variable.GetDouble ("valueMinimum");
            } else {
              min = 1;
            }

            double max;
            if (variable.GetString ("valueMaximum") != "" && !variable.GetString ("valueMaximum").IsNaN ()) {
              max = variable.GetDouble ("valueMaximum");
            } else {
              // Defaults are min 1, max min + 1000 and step 1. Only valueMinimum = 5 gives a range
              // of 5 to 1005 in steps of 1.
              max = min + 1000;
            }

            double step;
            if (variable.GetString ("valueIncrement") != "" && !variable.GetString ("valueIncrement").IsNaN ()) {
              step = variable.GetDouble ("valueIncrement");
            } else {
              step = 1;
            }

            // set up the @value attribute using the above @value* attributes
            if (variable.GetString ("valueMinimum") != "" ||
              variable.GetString ("valueMaximum") != "" ||
              variable.GetString ("valueIncrement") != "") {
              variable.SetInnerText ("value", MathUtilities.RandomRange (min, max, step).ToString ());
            }
          } else if (variable.GetString ("value").CharAt (0) == "[") {
            hasTable = true;
          }
        }

        // Table-based variables are hidden variables that hold the address of cells in a table.
        // We get those addresses between brackets in the form [rows,columns] and use it to get a value from a table. Since they may depend on other computed
        // variables, SetFormulaGivensXml() needs to be called before. Still, we need to put the tables in the formula before that call. The dereferencing is done next.
        if (hasTable) {
          // The givens engine needs the current formula before it can evaluate the coordinate
          // variables below.
          SetFormulaGivensXml ();
          foreach (XmlNode variable in formulaOne.SelectNodes ("variable")) {
            if (variable.GetString ("value") != "" && variable.GetString ("value").CharAt (0) == "[") {
              // Remove brackets and spaces.
              variable.SetInnerText ("value", variable.GetString ("value").ReplaceRegex ("\\[", ""));
              variable.SetInnerText ("value", variable.GetString ("value").ReplaceRegex (" ", ""));
              // Split coordinates (row,column) from table string.
              var coordSplitResult = variable.GetString ("value").Split (']');
              // After the "[" and spaces are removed, the value is split on "]". Segment 0 holds
              // the row and column variable IDs, and each later segment is a comma-separated row.
              // For "[3,4][1,2][5,6]" with variable 3 = 1 and variable 4 = 1, rowIndex is 2 and
              // the result is "6".
              var coordCommaSplit = coordSplitResult[0].Split (',');
              // Split row and columns into numbers.
              var rowIndex = _loadedMediaDriverFormulaGivens.ComputeResultFromString (1, formulaOne.GetString (
                  "variable[@ID=\"" + coordCommaSplit[0] + "\"]/value")).ToInt () + 1; // Rows are counted from 1.
              var colIndex = _loadedMediaDriverFormulaGivens.ComputeResultFromString (1, formulaOne.GetString (
                  "variable[@ID=\"" + coordCommaSplit[1] + "\"]/value")).ToInt ();
              try {
                variable.SetInnerText ("value", coordSplitResult[rowIndex].Split (',')[colIndex]);
              } catch (Exception e) {
                if (rowIndex > coordSplitResult.Length - 1) {
                  throw new IndexOutOfRangeException ("Table row index (" + rowIndex + ") is out of bounds (max " + (coordSplitResult.Length - 1) + "): " + variable.GetString ("name"), e);
                } else if (colIndex > coordSplitResult[rowIndex].Split (',').Length - 1) {
                  throw new IndexOutOfRangeException ("Table column index (" + colIndex + ")is out of bounds (max " + (coordSplitResult[rowIndex].Split (',').Length - 1) + "): " + variable.GetString ("name"), e);
                }

                throw new IndexOutOfRangeException ("Error indexing table: " + variable.GetString ("name"), e);
              }
            }
          }
        }

        // now add all of the rpnVariables in the current formulaOne to every other formula - in case the given variable is used in other formulas (yes, the value will always be empty, but that's the point - the random variables were added to the formulaOne fd in the Lessons.xml, and now we have those newly set random and corresponding force-same-values randoms being added to the other formulas)
        foreach (XmlNode formula in _interactionXml.SelectNodes ("formulaDisplay/formulas/formula")) {
          // Copies each formula-one variable into every formula that lacks one of the same name.
          // Variables already present by name are left as they are.
          foreach (XmlNode variableOne in formulaOne.SelectNodes ("variable")) {
            bool foundVar = false;
            foreach (XmlNode variableN in formula.SelectNodes ("variable")) {
              if (variableN.GetString ("name") == variableOne.GetString ("name")) {
                foundVar = true;
              }
            }

            if (!foundVar) {
              formula.AppendChild (variableOne.Clone ());
            }
          }
        }

        // The rpnVariable corrections above need to be updated since they will now be different from the original ones that were pushed into every formula before.
        // Two sets of formula calc values will overwrite the formula calcs with the first set becasue of nested dictionary structure (there will be two instances of each rpn calc, but only the second instance inside the calcs parent will miss associating with the first instance. Therefore the old rpnVariables need to be updated by setting this same thing again.
        SetFormulaGivensXml ();

        // set up the correct answer
        if (answerVariableUnit + "" == "%") {
          _correctAnswerUnrounded = _loadedMediaDriverFormulaGivens.ComputeResult (1) * 100;
          _correctAnswer = _correctAnswerUnrounded.Round (_numDec);
        } else {
          _correctAnswerUnrounded = _loadedMediaDriverFormulaGivens.ComputeResult (1);
          _correctAnswer = _correctAnswerUnrounded.Round (_numDec);
        }

        // set up some xml related aspects of the answer box
        _calculationPageAnswerBoxComponent.correctAnswer = _correctAnswer.Localize (_languageCode, true, _numDec);
        // In knowledge-check debug mode the correct answer is prefilled into the answer box.
        if (PlatformSettings.knowledgeCheckDebugMode) {
          _calculationPageAnswerBoxComponent.submittedAnswer = _correctAnswer.Localize (_languageCode, true, _numDec);
        } else {
          _calculationPageAnswerBoxComponent.submittedAnswer = "";
        }
        _calculationPageAnswerBoxComponent.inputEnabled = true;

        // apply the values in the formulaOne to the loaded media callouts in the image tab images (callouts are not part of the formula graphic, just the graphics in the image tab)
        for (int i = 0; i < _loadedMediaImages.Count; i++) {
          ModifyCallouts (_loadedMediaImages[i]);
        }

        // reload the step formulas with the new formulaN variables - placed after the above formula xml and callout modification because latter builds off of the xml now being generated
        SetFormulaGivensXml ();
        SetFormulaDefinitionsXml ();
        SetFormulaSolutionXml ();
      }
    }

    private void ModifyCallouts (LoadedMedia loadedMediaComponent) {
      // modify the callouts
      foreach (XmlNode variable in formulaOne.SelectNodes ("variable")) {
        if (variable.GetString ("@ID") != "") {
          // Get the value of the variable.
          String value;
          if (IsAnswerVariable (variable)) {
            double answer = _loadedMediaDriverFormulaGivens.ComputeResult (1);
            // "R" keeps the full round-trip precision of the computed answer before it is
            // truncated below.
            value = answer.ToString ("R");
          } else {
            value = _loadedMediaDriverFormulaGivens.ComputeResultFromString (1, variable.GetString ("value"));
          }

          LoadedMediaDriverMultiImageSelectable loadedMeadiaMultiImageComponent;

          // If there are toggle commands in the XML, and the media id in the toggle is this media's id then apply the variables value to the image number.
          if (variable.GetString ("command") == "gotoTab" &&
              variable.GetString ("mediaID") != "" &&
              loadedMediaComponent.xml.GetString ("@mediaID") != "" &&
              variable.GetInt ("mediaID") == loadedMediaComponent.xml.GetInt ("@mediaID")) {
            loadedMeadiaMultiImageComponent = loadedMediaComponent.gameObject.GetComponent<LoadedMediaDriverMultiImageSelectable> ();
            if (loadedMeadiaMultiImageComponent != null && !value.IsNaN ()) {
              loadedMeadiaMultiImageComponent.MoveToImage (value.ToInt ());
            }
          }

          string callout = "V" + variable.GetString ("@ID");
          string output;
          if (value.IsNaN ()) {
            output = value + " " + variable.GetString ("unit");
          } else {
            // Callouts show at least four decimals, or _numDec + 3. With _numDec 2, that is 5
            // places.
            output = _loadedMediaDriverFormulaGivens.TruncateAndLocalize (value.ToDouble (), Mathf.Max (4, _numDec + 3)) + " " + variable.GetString ("unit");
          }

          // This kind of formatting is fragile.
          output = output.StripHtml (); // Remove the unit HTML tags
          output = output.Replace ('_', ' '); // Replace underscores with spaces

          loadedMediaComponent.ModifyCallout (callout, output, "0xDD0000");
        }
      }
    }

    private void AddIdNumberToAllVariables (XmlNode xml) {
      // Variables without an ID are numbered downward from int.MaxValue. Three of them get
      // 2147483647, 2147483646 and 2147483645, which keeps them apart from authored low IDs and
      // gives every variable a V-callout name.
      int displayAtIDCounter = int.MaxValue;

      foreach (XmlNode formula in xml.SelectNodes ("formulaDisplay/formulas/formula")) {
        foreach (XmlNode variable in formula.SelectNodes ("variable")) {
          if (variable.GetString ("@ID") == "") {
            variable.SetAttribute ("ID", displayAtIDCounter + "");
            displayAtIDCounter--;
          }
        }
      }
    }

    // method to check the answer
    private void CheckAnswer () {
      string answerString = _calculationPageAnswerBoxComponent.submittedAnswer;
      _calculationPageAnswerBoxComponent.inputEnabled = _calculationPageAnswerBoxComponent.inputEnabled;

      // check to see if answer is not blank
      if (answerString != "" && !answerString.IsNaN ()) {
        _tryCount++;
        // strip out extra 0s from answer
        answerString = answerString.ReplaceRegex ("^[0]*\\.", "0.");
        answerString = answerString.ReplaceRegex ("^-[0]*\\.", "-0.");
        // Reformats the input at its own precision, capped at 10 places, so the comparisons below
        // are string-to-string.
        answerString = answerString.ToDouble ().RoundAndPad (Mathf.Min (10, MathUtilities.NumberOfDecimalPlaces (answerString)));

        // then for correct answer
        if (answerString == _correctAnswer.RoundAndPad (_numDec)) {
          // if correct then show the remediation panel with the correct text
          ShowRemediationCorrect ();
        }
        // else for correct unrounded answer
        else if (answerString == _correctAnswerUnrounded.RoundAndPad (MathUtilities.NumberOfDecimalPlaces (answerString))) {
          // boiler plate remediation output for rounding error
          ShowRemediationIncorrect (answerString, true);
        }
        // else for other cases
        else {
          // check answer against anticipated miscalculations
          ShowRemediationIncorrect (answerString, false);
        }
      }
    }

    private void ShowRemediationCorrect () {
      // FEEDBACK SOUND :)
      Sound.PlaySoundEffect (Sound.SoundEffectType.CorrectAnswer, fullThemeXml);

      // get the remediation text from the correct theme, show it in the remediation panel
      string remediationText = localThemeXml.GetString ("calculation_page/strings/remediation/correct/display_text");

      _calculationPageAnswerBoxComponent.ShowRemediation ("", remediationText, true);
      checkAnswerButtonInteractable = false;
      _calculationPageAnswerBoxComponent.inputEnabled = false;

      // check for followup question
      if (!hasFollowupQuestion) {
        CheckForComplete ();
      }

      // The solution tab stays disabled until a correct answer, the final try or a default-tab
      // fallback.
      GotoSolutionTab ();

      ShowFollowupQuestions ();
    }

    private bool hasFollowupQuestion {
      get {
        return _interactionXml.NodeExists ("formulaDisplay/questions");
      }
    }

    private void ShowFollowupQuestions () {
      if (hasFollowupQuestion) {
        // set defaults if there are none
        if (!_interactionXml.NodeHasValue ("formulaDisplay/questions/@popup_location")) {
          _interactionXml.SelectSingleNode ("formulaDisplay/questions").SetAttribute ("popup_location", "6");
        }
        foreach (XmlNode answers in _interactionXml.SelectNodes ("formulaDisplay/questions/question/answers/answer")) {
          // An authored @correct is kept. Otherwise, an answer tied to a formula is correct when
          // that formula exists and evaluates nonzero. Answers with neither attribute are marked
          // false.
          if (answers.NodeHasValue ("@formulaID")) {
            if (!answers.NodeHasValue ("@correct")) {
              if (!_interactionXml.NodeExists ("formulaDisplay/formulas/formula[@ID='" + answers.GetString ("@formulaID") + "']")) {
                answers.SetAttribute ("correct", "false");
              } else if (_loadedMediaDriverFormulaGivens.ComputeResult (answers.GetInt ("@formulaID")) == 0) {
                answers.SetAttribute ("correct", "false");
              } else {
                answers.SetAttribute ("correct", "true");
              }
            }
          } else if (!answers.NodeHasValue ("@correct")) {
            answers.SetAttribute ("correct", "false");
          }
        }

        // Closing the popup clears the reference, so GetInteractionInstructions falls back to the
        // answer box, and then checks for completion.
        _followupQuestionsComponent = _calculationPageAnswerBoxComponent.gameObject.ShowPopupInlineQuestions (fullThemeXml, _interactionXml.SelectSingleNode ("formulaDisplay/questions"), target => {
          _followupQuestionsComponent = null;
          CheckForComplete ();
        });
      }
    }

    private void CheckForComplete () {
      // Completes after the last question. Otherwise a multi-question page enables Next.
      if (_probCount >= _numProbs) {
        DispatchInteractionComplete ();
      } else if (_numProbs > 1) {
        // user may continue on and choose to ask another question
        nextQuestionButtonInteractable = true;
      }
    }

    public XmlNode preparedXml {
      get {
        // Returns a copy so callers cannot change the live interaction XML.
        return _interactionXml.Clone ();
      }
    }

    public double correctAnswerUnrounded {
      get {
        return _correctAnswerUnrounded;
      }
    }

    private void ShowRemediationIncorrect (string answerString, bool roundingErrorOnly) {
      // FEEDBACK SOUND :(
      Sound.PlaySoundEffect (Sound.SoundEffectType.IncorrectAnswer, fullThemeXml);

      double submittedAnswer = answerString.ToDouble ();
      string remediationText = "";

      // check for specific remedations as specified by the correct theme
      if (roundingErrorOnly) {
        if (remediationText != "") {
          remediationText += "\n\n";
        }

        remediationText += localThemeXml.GetString ("calculation_page/strings/remediation/rounding_error/display_text");
      } else {
        remediationText += CheckAnswerAgainstAntipatedMiscalculations (submittedAnswer);
      }

      // lastly, check for the last try
      if (_tryCount >= _numTries) {
        checkAnswerButtonInteractable = false;
        _calculationPageAnswerBoxComponent.inputEnabled = false;

        // the roundingErrorOnly case avoids repeating the last try incorrect text
        if (!roundingErrorOnly) {
          if (remediationText != "") {
            remediationText += "\n\n";
          }

          remediationText += localThemeXml.GetString ("calculation_page/strings/remediation/incorrect_final_try/display_text");
        }

        GotoSolutionTab ();

        if (_probCount >= _numProbs) {
          DispatchInteractionComplete ();
        } else if (_numProbs > 1) {
          // user may continue on and choose to ask another question
          nextQuestionButtonInteractable = true;
        }
      } else if (!roundingErrorOnly) {
        if (remediationText != "") {
          remediationText += "\n\n";
        }

        remediationText += localThemeXml.GetString ("calculation_page/strings/remediation/incorrect/display_text");
      }

      // show the remediation panel with the generated remediation text
      _calculationPageAnswerBoxComponent.ShowRemediation ("", remediationText, false);
    }

    private string CheckAnswerAgainstAntipatedMiscalculations (double submittedAnswer) {
      foreach (XmlNode anticipatedMiscalculation in formulaOne.SelectNodes ("anticipatedMiscalculation")) {
        // Each anticipated miscalculation is compared at _numDec places, and the first match
        // supplies the feedback. When none match, the result is empty.
        double anticipatedMiscalculationRpnEquationResult = _loadedMediaDriverFormulaGivens.ComputeResultFromString (1, anticipatedMiscalculation.GetString ("rpnEquation")).ToDouble ();
        if (submittedAnswer.Round (_numDec) == anticipatedMiscalculationRpnEquationResult.Round (_numDec)) {
          // if so, add the text and return it
          return anticipatedMiscalculation.GetString ("text").CleanUp ();
        }
      }
      return "";
    }

    /// <summary>
    /// Always set through this property, because the setter also enables or disables the button.
    /// </summary>
    private bool checkAnswerButtonInteractable {
      get {
        return _checkAnswerButtonInteractable;
      }
      set {
        _checkAnswerButtonInteractable = value;
        if (_checkAnswerButtonInteractable) {
          EnableButton (InteractionButtonMessage.Types.CheckAnswers);
        } else {
          DisableButton (InteractionButtonMessage.Types.CheckAnswers);
        }
      }
    }

    private bool nextQuestionButtonInteractable {
      get {
        return _nextQuestionButtonInteractable;
      }
      set {
        _nextQuestionButtonInteractable = value;
        // The Next button is shown only when there is more than one question, so it is updated
        // only then.
        if (_numProbs > 1) {
          if (_nextQuestionButtonInteractable) {
            EnableButton (InteractionButtonMessage.Types.NextQuestion);
          } else {
            DisableButton (InteractionButtonMessage.Types.NextQuestion);
          }
        }
      }
    }

    private float contentRectangleWidth {
      get {
        return fullThemeXml.GetFloat ("template_component/content/content_rectangle/width");
      }
    }

    private float contentRectangleHeight {
      get {
        return fullThemeXml.GetFloat ("template_component/content/content_rectangle/height");
      }
    }

    private XmlNode formulaOne {
      get {
        return _interactionXml.SelectSingleNode ("formulaDisplay/formulas/formula[@ID=\"1\"]");
      }
    }

    public override bool requiresInteractionIcon {
      get {
        return true;
      }
    }

    public override List<InteractionTrapping.InteractionInstruction> GetInteractionInstructions (string mainInstructionText) {
      List<InteractionTrapping.InteractionInstruction> instructions = new List<InteractionTrapping.InteractionInstruction> ();

      if (!completed) {
        // No instructions are given while Next is enabled or once the page has completed.
        if (!nextQuestionButtonInteractable) {
          if (hasFollowupQuestion && _followupQuestionsComponent != null) {
            instructions.AddRange (_followupQuestionsComponent.GetInteractionInstructions (mainInstructionText));
          } else {
            instructions.AddRange (_calculationPageAnswerBoxComponent.GetInteractionInstructions (mainInstructionText));
          }
        }
      }

      return instructions;
    }
    #endregion
  }
}
