/*
 * Builds a numbered question with the question text above an Answers child, laid out with the
 * number on the left and that column on the right. The question number, randomization seed and
 * submitted answer must be set before it starts: VerifyDependencies checks them, and the last two
 * are passed to the Answers child. Readiness waits for that child; when it reports ready, it is
 * displayed and this object then dispatches its own ready event. Answer submissions and
 * interaction instructions from the child are passed through to this object's listeners and
 * callers.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Managers;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.PageContentObjects {
  public class SelfReviewType2Question : PageContentObject, IInstructable {
    private const float SPACING = 10f;
    /// <summary>
    /// Replaces the answer blank in the on-screen text only; the spoken version uses the theme's
    /// question_blank text instead.
    /// </summary>
    private const string ANSWER_BLANK = "__________";

    /// <summary>
    /// Nullable so VerifyDependencies can tell an unset value from zero; the private getters throw
    /// if read while still null.
    /// </summary>
    private int? _questionNumber, _randomizationSeed;

    private string _submittedAnswer;

    private event System.Action<IQuestionManager> _onAnswerSubmitted;
    public event System.Action<IQuestionManager> OnAnswerSubmitted {
      add { _onAnswerSubmitted += value; }
      remove { _onAnswerSubmitted -= value; }
    }

    private TextFieldBase _questionNumberTextFieldBaseComponent, _questionTextFieldBaseComponent;
    private HorizontalLayoutGroup _horizontalLayoutGroupComponent;
    private Answers _answersComponent;

    /// <summary>
    /// Counts children that have not yet reported ready; this object's own ready event fires when
    /// the count returns to zero.
    /// </summary>
    private int _itemsToWaitFor;

    public int questionNumber { private get { return _questionNumber.Value; } set { _questionNumber = value; } }
    public int randomizationSeed { private get { return _randomizationSeed.Value; } set { _randomizationSeed = value; } }
    public string submittedAnswer { set { _submittedAnswer = value; } }

    protected override void VerifyDependencies() {
      base.VerifyDependencies();

      Contract.Requires(_questionNumber != null, "_questionNumber is not null");
      Contract.Requires(_randomizationSeed != null, "_randomizationSeed is not null");
      Contract.Requires(_submittedAnswer != null, "_submittedAnswer is not null");
    }

    protected override void Awake() {
      base.Awake();

      rectTransformComponent.anchorMin = new Vector2(0, 0);
      rectTransformComponent.anchorMax = new Vector2(1, 1);
      rectTransformComponent.pivot = new Vector2(0, 1);
    }

    protected override void Start() {
      base.Start();

      // Reset before CreateText increments it for the Answers child.
      _itemsToWaitFor = 0;

      CreateNumber();
      CreateText();

      _horizontalLayoutGroupComponent = gameObject.AddComponent<HorizontalLayoutGroup>();
      _horizontalLayoutGroupComponent.childAlignment = TextAnchor.UpperLeft;
      _horizontalLayoutGroupComponent.childForceExpandWidth = false;
      _horizontalLayoutGroupComponent.childForceExpandHeight = false;
      _horizontalLayoutGroupComponent.spacing = SPACING;
    }

    protected override void OnDestroy() {
      base.OnDestroy();
    }

    private void CreateNumber() {
      GameObject container = new GameObject();
      container.transform.SetParent(gameObject.transform, false);

      _questionNumberTextFieldBaseComponent = container.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("number/text_field_base"));
      // Shows the number followed by a period, so 4 becomes "4.".
      _questionNumberTextFieldBaseComponent.text = questionNumber.ToString() + ".";

      LayoutElementMinMatchPreferred layoutElementMinMatchPreferredComponent = container.AddComponent<LayoutElementMinMatchPreferred>();
      layoutElementMinMatchPreferredComponent.matchWidth = true;
    }

    private void CreateText() {
      GameObject container = new GameObject("Container");
      RectTransform containerRectTransform = container.AddComponent<RectTransform>();
      containerRectTransform.anchorMin = new Vector2(0, 0);
      containerRectTransform.anchorMax = new Vector2(1, 1);
      containerRectTransform.pivot = new Vector2(0, 1);
      container.transform.SetParent(gameObject.transform, false);

      // Stacks the question text above the answers, using the same spacing as the gap between the
      // number and the column.
      VerticalLayoutGroup verticalLayoutGroupComponent = container.AddComponent<VerticalLayoutGroup>();
      verticalLayoutGroupComponent.childForceExpandHeight = false;
      verticalLayoutGroupComponent.spacing = SPACING;

      GameObject question = new GameObject();
      question.transform.SetParent(container.transform, false);

      _questionTextFieldBaseComponent = question.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("text/text_field_base"));
      _questionTextFieldBaseComponent.text = xml.GetString("TB/text").ReplaceAnswerBlank(ANSWER_BLANK).CleanUp();

      string separator = fullThemeXml.GetString("accessibility/announcements/separator/display_text");

      string tempString = "";

      tempString = tempString.Join(_questionNumberTextFieldBaseComponent.text, separator);
      // The spoken value joins the number and the question, with the blank replaced by the theme's
      // spoken word.
      tempString = tempString.Join(_questionTextFieldBaseComponent.text.ReplaceAnswerBlank(fullThemeXml.GetString("accessibility/announcements/question_blank/display_text")), separator);

      question.AddAccessible(UserInterface.Accessibility.IAccessible.ObjectType.Question, xml, value: tempString);

      // Counted before the Answers child is created, so the count is 1 when that child later
      // reports ready and the handler brings it back to zero.
      ++_itemsToWaitFor;

      GameObject answers = new GameObject();
      // All Answers settings are assigned within this call, before its Start runs, so it builds
      // with this question's seed and submitted answer.
      _answersComponent = answers.AddComponent<Answers>();
      _answersComponent.fullThemeXml = fullThemeXml;
      _answersComponent.localThemeXml = localThemeXml.SelectSingleNode("answers");
      _answersComponent.xml = xml.SelectSingleNode("answers");
      _answersComponent.OnAnswerSubmitted += OnAnswerSubmittedFromAnswers;
      _answersComponent.OnReadyToDisplay += OnItemReadyToDisplay;
      _answersComponent.startVisible = true;
      _answersComponent.useTransition = false;
      _answersComponent.submittedAnswer = _submittedAnswer;
      _answersComponent.randomizationSeed = randomizationSeed;
      answers.transform.SetParent(container.transform, false);
    }

    private void OnItemReadyToDisplay(PageContentObject target) {
      // Each child is unsubscribed and displayed once. With only the Answers child counted, its
      // readiness alone triggers DispatchReadyToDisplay.
      target.OnReadyToDisplay -= OnItemReadyToDisplay;
      target.Display();

      --_itemsToWaitFor;
      if (_itemsToWaitFor == 0)
        DispatchReadyToDisplay();
    }

    private void OnAnswerSubmittedFromAnswers(IQuestionManager target) {
      // Submissions are only forwarded; with no listener they are dropped.
      if (_onAnswerSubmitted != null)
        _onAnswerSubmitted(target);
    }

    protected override void FadeInComplete() {
      DispatchDisplayComplete();
    }

    public bool requiresInteractionIcon { get { return true; } }

    /// <summary>
    /// Instructions come entirely from the Answers child, so this must be called after Start has
    /// run CreateText; before that, _answersComponent is null.
    /// </summary>
    public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText) {
      List<InteractionInstruction> returnValue = new List<InteractionInstruction>();

      returnValue.AddRange(_answersComponent.GetInteractionInstructions(mainInstructionText));

      return returnValue;
    }
  }
}
