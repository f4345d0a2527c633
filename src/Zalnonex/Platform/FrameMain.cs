/*
 * Builds and runs the player's main frame, a themed panel whose graphic, titles, page counter,
 * platform buttons and interaction buttons are all configured from XML theme nodes that the theme
 * engine assigns before Start. Start checks those inputs and then starts an image load. The load
 * callback builds every child element, and OnComplete fires only after all seven platform buttons
 * report that they have loaded. Clicks are turned into the public events, while
 * HandleInteractionButtonMessage lets page content show, hide, enable or disable a fixed set of
 * interaction buttons. Setters such as tint, visible and isEarlyAccessContent store their value
 * and apply it once the matching component exists, whereas the title and page setters need the
 * frame already built.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System;
using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.FileLoaders;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Zalnonex.Platform {
  public class FrameMain : MonoBehaviour, IThemed, IInstructable, IInstructionRequester, IGameObjectProvider, IControllableGroup {
    /// <summary>
    /// All these paths are evaluated against localThemeXml, the frame's own theme node, except the
    /// last two, which ShowButton writes into a cloned button node.
    /// </summary>
    private const string RECT_TRANSFORM_XPATH = "rect_transform";
    private const string IMAGE_FILE_XPATH = "image/sprite/texture/file";
    private const string IMAGE_XPATH = "image";
    private const string MODULE_TITLE_TEXT_FIELD_BASE_XPATH = "lap_title/text_field_base";
    private const string SOA_TITLE_TEXT_FIELD_BASE_XPATH = "soa_title/text_field_base";
    private const string PAGE_TITLE_TEXT_FIELD_BASE_XPATH = "page_title/text_field_base";
    private const string PAGE_TITLE_RAW_IMAGE_ROUNDED_XPATH = "page_title/raw_image_rounded";
    private const string PAGE_TITLE_SHADOW_COLOR_XPATH = "page_title/outline/effect_color";
    /// <summary>
    /// Only the x component of the outline distance is read; MakePageTitle multiplies it by 4 to
    /// get the rounded background's shadow distance.
    /// </summary>
    private const string PAGE_TITLE_SHADOW_DISTANCE_X_XPATH = "page_title/outline/effect_distance/x";
    private const string PAGE_TITLE_ACCESSIBLE_XPATH = "page_title";
    private const string PAGE_COUNTER_TEXT_FIELD_BASE_XPATH = "page_counter/text_field_base";
    private const string PAGE_COUNTER_ACCESSIBLE_XPATH = "page_counter";
    /// <summary>
    /// SetPageCounter joins the page word and the of word with the two page numbers.
    /// </summary>
    private const string PAGE_COUNTER_PAGE_WORD_XPATH = "page_counter/strings/page_word/display_text";
    private const string PAGE_COUNTER_OF_WORD_XPATH = "page_counter/strings/of_word/display_text";
    private const string INTERACTION_BUTTONS_CONTAINER_RECT_TRANSFORM_XPATH = "buttons/interaction_interface/container/rect_transform";
    private const string INTERACTION_BUTTONS_CONTAINER_RAW_IMAGE_ROUNDED_XPATH = "buttons/interaction_interface/container/raw_image_rounded";
    private const string INTERACTION_BUTTONS_CONTAINER_HORIZONTAL_LAYOUT_GROUP_XPATH = "buttons/interaction_interface/container/horizontal_layout_group";
    private const string BACK_BUTTON_XPATH = "buttons/back";
    private const string FORWARD_BUTTON_XPATH = "buttons/forward";
    private const string MENU_BUTTON_XPATH = "buttons/menu";
    private const string RELOAD_BUTTON_XPATH = "buttons/reload";
    private const string SOUND_OFF_BUTTON_XPATH = "buttons/sound_off";
    private const string SOUND_ON_BUTTON_XPATH = "buttons/sound_on";
    private const string SOA_JUMPER_BUTTON_XPATH = "buttons/soa_jumper";
    private const string INTERACTION_CHECK_ANSWERS_BUTTON_XPATH = "buttons/interaction_interface/check_answers";
    private const string INTERACTION_NEXT_QUESTION_BUTTON_XPATH = "buttons/interaction_interface/next_question";
    private const string INTERACTION_SHOW_ANSWERS_BUTTON_XPATH = "buttons/interaction_interface/show_answers";
    private const string INTERACTION_SHOW_MY_ANSWERS_BUTTON_XPATH = "buttons/interaction_interface/show_my_answers";
    private const string INTERACTION_TRY_AGAIN_BUTTON_XPATH = "buttons/interaction_interface/try_again";
    private const string EXTERNAL_DOCUMENTS_BUTTON_XPATH = "buttons/external_documents";
    private const string TOOLTIP_TEXT_XPATH = "tooltip_text";
    /// <summary>
    /// These two paths are written, not read: ShowButton sets the instruction text and the
    /// instruction attribute on a clone of the external documents button node.
    /// </summary>
    private const string INSTRUCTIONS_INSTRUCTION_XPATH = "instructions/display_text";
    private const string NSTRUCTIONS_INSTRUCTION_ID_XPATH = "instructions/@instruction";

    private XmlNode _fullThemeXml;
    private XmlNode _localThemeXml;
    private string _themeGraphicsPath;
    private CanvasGroup _canvasGroupComponent;
    /// <summary>
    /// Texture produced by the image loader and used for the frame image; it is released in
    /// OnDestroy.
    /// </summary>
    private Texture2D _texture;
    private GameObject _moduleTitle;
    private TextFieldBase _moduleTitleTextFieldBaseComponent;
    private GameObject _soaTitle;
    private TextFieldBase _soaTitleTextFieldBaseComponent;
    private GameObject _pageTitle;
    private TextFieldBase _pageTitleTextFieldBaseComponent;
    private RawImageRounded _pageTitleRawImageRoundedComponent;
    private GameObject _pageCounter;
    private TextFieldBase _pageCounterTextFieldBaseComponent;
    private GameObject _earlyAccess;
    private TextFieldBase _earlyAccessTextFieldBaseComponent;
    /// <summary>
    /// Parent of the five answer-flow buttons, laid out horizontally; the external documents button
    /// is parented to the frame itself instead, so it never affects this container's visibility.
    /// </summary>
    private GameObject _interactionButtonsContainer;
    private GameObject _interactionCheckAnswerButton;
    private GameObject _externalDocumentsButton;
    private GameObject _interactionNextQuestionButton;
    private GameObject _interactionShowAnswersButton;
    private GameObject _interactionShowMyAnswersButton;
    private GameObject _interactionTryAgainButton;
    private GameObject _buttonsContainer;
    private GameObject _buttonSoundOff;
    private GameObject _buttonSoundOn;
    /// <summary>
    /// Both page numbers appear only through SetPageCounter, which rebuilds the whole counter
    /// string whenever either number changes.
    /// </summary>
    private int _totalNumberOfPages;
    private int _currentPageNumber;
    private bool _isEarlyAccessContent;
    /// <summary>
    /// Instructions raised for the currently enabled interaction button; entries leave the list
    /// when they are dismissed or when RemoveInteractionInstructions runs.
    /// </summary>
    private List<InteractionInstruction> _interactionInstructions = new List<InteractionInstruction>();

    /// <summary>
    /// Private backing events behind explicit add/remove accessors, so the class can raise them and
    /// OnDestroy can null them all at once.
    /// </summary>
    private event Action<FrameMain> _onComplete;
    private event Action _onBack;
    private event Action _onForward;
    private event Action _onMenu;
    private event Action _onPageCounter;
    private event Action _onSoaJumper;
    private event Action _onReload;
    private event Action _onSoundOff;
    private event Action _onSoundOn;
    private event Action<List<InteractionInstruction>> _onInstructionsRequested;

    /// <summary>
    /// Raised once, with this frame, when the last of the seven platform buttons finishes loading;
    /// the frame graphic and all text elements are already built by then.
    /// </summary>
    public event Action<FrameMain> OnComplete {
      add { _onComplete += value; }
      remove { _onComplete -= value; }
    }
    public event Action OnBack {
      add { _onBack += value; }
      remove { _onBack -= value; }
    }
    public event Action OnForward {
      add { _onForward += value; }
      remove { _onForward -= value; }
    }
    public event Action OnMenu {
      add { _onMenu += value; }
      remove { _onMenu -= value; }
    }
    public event Action OnPageCounter {
      add { _onPageCounter += value; }
      remove { _onPageCounter -= value; }
    }
    public event Action OnSoaJumper {
      add { _onSoaJumper += value; }
      remove { _onSoaJumper -= value; }
    }
    public event Action OnReload {
      add { _onReload += value; }
      remove { _onReload -= value; }
    }
    public event Action OnSoundOff {
      add { _onSoundOff += value; }
      remove { _onSoundOff -= value; }
    }
    public event Action OnSoundOn {
      add { _onSoundOn += value; }
      remove { _onSoundOn -= value; }
    }
    /// <summary>
    /// Receives the list of instructions built for a newly enabled interaction button; when nothing
    /// is subscribed, no list is built.
    /// </summary>
    public event Action<List<InteractionInstruction>> OnInstructionsRequested {
      add { _onInstructionsRequested += value; }
      remove { _onInstructionsRequested -= value; }
    }

    /// <summary>
    /// Set by the Theme Engine
    /// </summary>
    public XmlNode fullThemeXml {
      protected get { return _fullThemeXml; }
      set { _fullThemeXml = value; }
    }

    /// <summary>
    /// Set by the Theme Engine
    /// </summary>
    public XmlNode localThemeXml {
      protected get { return _localThemeXml; }
      set { _localThemeXml = value; }
    }

    /// <summary>
    /// Set by the Theme Engine
    /// </summary>
    public string themeGraphicsPath {
      set { _themeGraphicsPath = value; }
    }

    /// <summary>
    /// Stored in _tint and applied to the frame Image if it exists; a value set before the image
    /// has loaded is applied by OnFileLoadComplete.
    /// </summary>
    public Color tint {
      set {
				_tint = value;
				SetTint();
      }
    }

    /// <summary>
    /// Called first in Start, so all three theme values must be assigned before Start runs. The
    /// path check exists because MakeFrame prepends the path directly to the file name: "themes/"
    /// plus "frame.png" gives "themes/frame.png", while "themes" would give "themesframe.png".
    /// </summary>
    private void VerifyDependencies() {
      Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
      Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
      Contract.Requires(_themeGraphicsPath != null, "_themeGraphicsPath is not null");
      Contract.Requires(_themeGraphicsPath == "" || _themeGraphicsPath.Substring(_themeGraphicsPath.Length - 1, 1) == "/" || _themeGraphicsPath.Substring(_themeGraphicsPath.Length - 1, 1) == "\\", "_themeGraphicsPath is empty string or terminated by a slash");
    }

    private void Awake() {
    }

    /// <summary>
    /// Order matters here. The RectTransform and CanvasGroup must exist before visible is
    /// reapplied, because the visible setter skips the canvas group while it is null; reapplying is
    /// how a value set before Start takes effect. MakeFrame then starts an asynchronous build that
    /// finishes in OnFileLoadComplete.
    /// </summary>
    private void Start() {
      VerifyDependencies();
			gameObject.AddComponent<RectTransform>(localThemeXml.SelectSingleNode(RECT_TRANSFORM_XPATH));
      _canvasGroupComponent = gameObject.AddOrGetComponent<CanvasGroup>();
			visible = _visible;
      MakeFrame();
    }

    /// <summary>
    /// Clearing every event drops this frame's references to its subscribers before the object goes
    /// away.
    /// </summary>
    private void OnDestroy() {
			_onComplete = null;
			_onBack = null;
			_onForward = null;
			_onMenu = null;
			_onPageCounter = null;
			_onSoaJumper = null;
			_onReload = null;
			_onSoundOff = null;
			_onSoundOn = null;
			_onInstructionsRequested = null;
			// The texture comes from the loader rather than being a component of this object, so
			// it has to be destroyed explicitly to free it.
			Destroy(_texture);
      StopAllCoroutines();
		}

    /// <summary>
    /// Hiding goes through the CanvasGroup (alpha 0, no raycasts, not interactable), so the frame
    /// stays active and keeps its layout while invisible. Before Start the value is only stored.
    /// </summary>
    public bool visible {
      set {
				_visible = value;
				if (_canvasGroupComponent != null) {
					_canvasGroupComponent.blocksRaycasts = _visible;
					_canvasGroupComponent.interactable = _visible;
					_canvasGroupComponent.alpha = _visible ? 1 : 0;
				}
      }
    }

    /// <summary>
    /// Loading is asynchronous; the rest of the frame is built only when the loader raises
    /// OnFileLoadComplete, so no child element exists before that.
    /// </summary>
    private void MakeFrame() {
      string graphicFile = _themeGraphicsPath + localThemeXml.GetString(IMAGE_FILE_XPATH);
      var imageFileLoader = new ImageFileLoader(this);
			imageFileLoader.OnFileLoadComplete += OnFileLoadComplete;
      imageFileLoader.Load(graphicFile);
    }

    /// <summary>
    /// Detaches from the loader first, then builds in order. The image is made before SetTint so
    /// the stored tint lands on it, and every text element is made before the buttons, whose last
    /// load raises OnComplete.
    /// </summary>
    private void OnFileLoadComplete(ImageFileLoader target) {
      target.OnFileLoadComplete -= OnFileLoadComplete;
      _texture = target.content;
      gameObject.MakeImage(localThemeXml.SelectSingleNode(IMAGE_XPATH), _texture);
      SetTint();
      MakeModuleTitle();
      MakeSoaTitle();
      MakePageTitle();
      MakePageCounter();
      MakeEarlyAccessMessage();
      MakeInteractionButtonsContainer();
      MakeButtons();
    }

    /// <summary>
    /// Only the frame's own Image is tinted; nothing happens if that image has not been made yet.
    /// </summary>
    private void SetTint() {
      Image image = gameObject.GetComponent<Image>();
      if (image != null) {
				image.color = _tint;
      }
    }

    /// <summary>
    /// Each title is a fresh child GameObject whose TextFieldBase is configured from its theme
    /// node, with a marquee component added alongside it.
    /// </summary>
    private void MakeModuleTitle() {
      _moduleTitle = new GameObject();
      _moduleTitle.transform.SetParent(gameObject.transform, false);

      _moduleTitleTextFieldBaseComponent = _moduleTitle.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode(MODULE_TITLE_TEXT_FIELD_BASE_XPATH));
			_moduleTitle.AddComponent<TextFieldBaseMarquee>();
		}

    /// <summary>
    /// Unlike the module title, this title is clickable: a left click raises OnSoaJumper, just like
    /// the jumper button, with a finger cursor and a click sound.
    /// </summary>
    private void MakeSoaTitle() {
      _soaTitle = new GameObject();
      _soaTitle.transform.SetParent(gameObject.transform, false);

			_soaTitleTextFieldBaseComponent = _soaTitle.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode(SOA_TITLE_TEXT_FIELD_BASE_XPATH));
			_soaTitle.AddComponent<TextFieldBaseMarquee>();
			_soaTitle.AddComponent<FingerCursor>();
			_soaTitle.AddComponent<Clickable>().OnLeftClick += OnClickableLeftClickSoaTitle;
			_soaTitle.AddComponent<ClickableSound>();
    }

		/// <summary>
		/// The title grows to its preferred size up to a width of 1500. Its rounded background
		/// starts disabled and is turned on by currentPageTitle only when there is text. The shadow
		/// distance is the theme's x distance times 4, so an x of 2 gives 8.
		/// </summary>
		private void MakePageTitle() {
			_pageTitle = new GameObject();
			_pageTitle.transform.SetParent(gameObject.transform, false);

			_pageTitleTextFieldBaseComponent = _pageTitle.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode(PAGE_TITLE_TEXT_FIELD_BASE_XPATH));
			_pageTitle.AddComponent<TextFieldBaseMarquee>();
			var contentSizeFitter = _pageTitle.AddComponent<ContentSizeFitterMax>();
			contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			contentSizeFitter.maxWidth = 1500;
			
			_pageTitleRawImageRoundedComponent = _pageTitle.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode(PAGE_TITLE_RAW_IMAGE_ROUNDED_XPATH));
			_pageTitleRawImageRoundedComponent.enabled = false;
			_pageTitleRawImageRoundedComponent.shadowColor = localThemeXml.GetColor(PAGE_TITLE_SHADOW_COLOR_XPATH);
			_pageTitleRawImageRoundedComponent.shadowDistance = localThemeXml.GetFloat(PAGE_TITLE_SHADOW_DISTANCE_X_XPATH) * 4;
			_pageTitleRawImageRoundedComponent.shadowSoftness = 1;

			_pageTitle.AddComponent<ControllableGroup>();

			// The accessible value is set from the text at build time and kept in step by the
			// currentPageTitle setter.
			_pageTitle.AddAccessible(IAccessible.ObjectType.StaticText, localThemeXml.SelectSingleNode(PAGE_TITLE_ACCESSIBLE_XPATH), value: _pageTitleTextFieldBaseComponent.text);
    }

    /// <summary>
    /// The counter is sized to its text, and clicking it raises OnPageCounter. Its text stays as
    /// the theme node set it until a page number property is assigned.
    /// </summary>
    private void MakePageCounter() {
      _pageCounter = new GameObject();
      _pageCounter.transform.SetParent(gameObject.transform, false);

			_pageCounterTextFieldBaseComponent = _pageCounter.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode(PAGE_COUNTER_TEXT_FIELD_BASE_XPATH));
			var contentSizeFitter = _pageCounter.AddComponent<ContentSizeFitter>();
			contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			_pageCounter.AddComponent<FingerCursor>();
			_pageCounter.AddComponent<Clickable>().OnLeftClick += OnClickableLeftClickPageCounter;
			_pageCounter.AddComponent<ClickableSound>();

			_pageCounter.AddAccessible(IAccessible.ObjectType.PageCounter, localThemeXml.SelectSingleNode(PAGE_COUNTER_ACCESSIBLE_XPATH));
    }

		/// <summary>
		/// Visibility follows the stored early access flag, so a value set before the build is
		/// honoured.
		/// </summary>
		private void MakeEarlyAccessMessage() {
			_earlyAccessTextFieldBaseComponent = gameObject.MakeEarlyAccessText(localThemeXml);
			_earlyAccess = _earlyAccessTextFieldBaseComponent.gameObject;
			_earlyAccess.SetActive(_isEarlyAccessContent);
		}

    /// <summary>
    /// Built once and hidden straight away by SetInteractionButtonsContainerVisibility, since no
    /// answer-flow button exists yet; children are centred and keep their own size.
    /// </summary>
    private void MakeInteractionButtonsContainer() {
			_interactionButtonsContainer = new GameObject("Interaction Buttons Container");
			_interactionButtonsContainer.transform.SetParent(gameObject.transform, false);
			_interactionButtonsContainer.AddComponent<RectTransform>(localThemeXml.SelectSingleNode(INTERACTION_BUTTONS_CONTAINER_RECT_TRANSFORM_XPATH));
			_interactionButtonsContainer.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode(INTERACTION_BUTTONS_CONTAINER_RAW_IMAGE_ROUNDED_XPATH));
			var horizontalLayoutGroup = _interactionButtonsContainer.AddComponent<HorizontalLayoutGroup>(localThemeXml.SelectSingleNode(INTERACTION_BUTTONS_CONTAINER_HORIZONTAL_LAYOUT_GROUP_XPATH));
			horizontalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
			horizontalLayoutGroup.childForceExpandWidth = false;
			horizontalLayoutGroup.childForceExpandHeight = false;
			_interactionButtonsContainer.AddComponent<ControllableGroup>();
			SetInteractionButtonsContainerVisibility();
		}

    /// <summary>
    /// The setter swaps which of the two sound buttons is active: while sound is on, the sound-on
    /// button is shown and the sound-off one is hidden. It needs MakeButtons to have run, because
    /// both button fields are set there.
    /// </summary>
    public bool soundOn {
      get { return _soundOn; }
      set {
				_soundOn = value;
        if (_soundOn) {
					_buttonSoundOff.SetActive(false);
					_buttonSoundOn.SetActive(true);
        } else {
					_buttonSoundOff.SetActive(true);
					_buttonSoundOn.SetActive(false);
        }
      }
    }
      
		/// <summary>
		/// The counter starts at 7, one per CreateButton call below. Each button's load callback
		/// decrements it, and the one that reaches 0 raises OnComplete, so adding or removing a
		/// button here means changing that number or OnComplete fires too early or never.
		/// </summary>
		private void MakeButtons() {
			int numberOfButtonsToLoad;
			_buttonsContainer = new GameObject("Buttons Container");
			_buttonsContainer.transform.SetParent(gameObject.transform, false);
			RectTransform rectTransform = _buttonsContainer.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(0, 0);
			rectTransform.anchorMax = new Vector2(1, 1);
			rectTransform.sizeDelta = new Vector2(0, 0);

			numberOfButtonsToLoad = 7;
			CreateButton(localThemeXml.SelectSingleNode(BACK_BUTTON_XPATH), OnPlatformButtonClickBack, TutorialInstructable.MAIN_BACK_BUTTON);
			CreateButton(localThemeXml.SelectSingleNode(FORWARD_BUTTON_XPATH), OnPlatformButtonClickForward, TutorialInstructable.MAIN_NEXT_BUTTON);
			CreateButton(localThemeXml.SelectSingleNode(MENU_BUTTON_XPATH), OnPlatformButtonClickMenu, TutorialInstructable.MAIN_MENU_BUTTON);
			CreateButton(localThemeXml.SelectSingleNode(RELOAD_BUTTON_XPATH), OnPlatformButtonClickReload, TutorialInstructable.MAIN_REPEAT_BUTTON);
			_buttonSoundOff = CreateButton(localThemeXml.SelectSingleNode(SOUND_OFF_BUTTON_XPATH), OnPlatformButtonClickSoundOff, TutorialInstructable.MAIN_SOUND_BUTTON).gameObject;
			_buttonSoundOn = CreateButton(localThemeXml.SelectSingleNode(SOUND_ON_BUTTON_XPATH), OnPlatformButtonClickSoundOn, TutorialInstructable.MAIN_SOUND_BUTTON).gameObject;
			CreateButton(localThemeXml.SelectSingleNode(SOA_JUMPER_BUTTON_XPATH), OnPlatformButtonClickSoaJumper, TutorialInstructable.MAIN_SOA_JUMPER_BUTTON);

			// The explicit return separates the method body from the local function that follows.
			return;

			// Creates a platform button under the buttons container, hooks its click handler and,
			// when a tutorial id is given, tags it for the tutorial. The nested load callback
			// closes over numberOfButtonsToLoad, so one count is shared by all seven buttons.
			ButtonBase CreateButton(XmlNode xml, Action<ButtonBase> onClickCallback, string tutorialId = null) {
				GameObject gameObject = new GameObject();
				gameObject.transform.SetParent(_buttonsContainer.transform, false);
				ButtonBase buttonBase = gameObject.MakeButton(xml, onLoadCallback);
				buttonBase.OnClick += onClickCallback;
				if (tutorialId != null) {
					gameObject.AddComponent<TutorialInstructable>().tutorialId = tutorialId;
				}
				return buttonBase;

				void onLoadCallback(ButtonBase target) {
					--numberOfButtonsToLoad;
					// The sound-off button is hidden when it finishes loading because sound starts
					// on, matching the default _soundOn value.
					if (target.gameObject == _buttonSoundOff) {
						_buttonSoundOff.SetActive(false);
					}

					if (numberOfButtonsToLoad == 0) {
						_onComplete?.Invoke(this);
					}
				}
			}
		}

    private void OnPlatformButtonClickBack(ButtonBase target) {
			_onBack?.Invoke();
    }

    private void OnPlatformButtonClickForward(ButtonBase target) {
			_onForward?.Invoke();
    }

    private void OnPlatformButtonClickMenu(ButtonBase target) {
			_onMenu?.Invoke();
    }

    private void OnClickableLeftClickPageCounter(Clickable target) {
			_onPageCounter?.Invoke();
			target.StopPropagation();
    }

    private void OnPlatformButtonClickReload(ButtonBase target) {
			_onReload?.Invoke();
    }

		/// <summary>
		/// The sound-off button is the one shown while sound is off, so clicking it turns sound on.
		/// It updates the flag and the button visibility directly, without the soundOn setter, and
		/// then raises OnSoundOn.
		/// </summary>
		private void OnPlatformButtonClickSoundOff(ButtonBase target) {
			_soundOn = true;
			_buttonSoundOff.SetActive(false);
			_buttonSoundOn.SetActive(true);
			_onSoundOn?.Invoke();
    }

    /// <summary>
    /// Mirror of the handler above: clicking the visible sound-on button switches sound off, swaps
    /// the buttons and raises OnSoundOff.
    /// </summary>
    private void OnPlatformButtonClickSoundOn(ButtonBase target) {
			_soundOn = false;
			_buttonSoundOff.SetActive(true);
			_buttonSoundOn.SetActive(false);
			_onSoundOff?.Invoke();
    }

		private void OnPlatformButtonClickSoaJumper(ButtonBase target) {
			_onSoaJumper?.Invoke();
		}

    /// <summary>
    /// Like the page counter handler, this raises the event and then stops propagation of the click
    /// on the Clickable.
    /// </summary>
    private void OnClickableLeftClickSoaTitle(Clickable target) {
			_onSoaJumper?.Invoke();
			target.StopPropagation();
    }

    /// <summary>
    /// Stored and applied only if the early access text exists; otherwise MakeEarlyAccessMessage
    /// applies the stored value when it builds the text.
    /// </summary>
    public bool isEarlyAccessContent {
      set {
				_isEarlyAccessContent = value;
        if (_earlyAccess != null) {
					_earlyAccess.SetActive(_isEarlyAccessContent);
        }
      }
    }

    /// <summary>
    /// Reads return an empty string until the title is built; writes pass the text through CleanUp
    /// and need the title already built.
    /// </summary>
    public string moduleTitle {
      get {
				return _moduleTitleTextFieldBaseComponent != null ? _moduleTitleTextFieldBaseComponent.text : "";
      }
      set {
				_moduleTitleTextFieldBaseComponent.text = value.CleanUp();
      }
    }

    public string soaTitle {
      get {
				return _soaTitleTextFieldBaseComponent != null ? _soaTitleTextFieldBaseComponent.text : "";
      }
      set {
				_soaTitleTextFieldBaseComponent.text = value.CleanUp();
      }
    }

    /// <summary>
    /// Either page number setter rebuilds the counter text at once, so both need the page counter
    /// to exist.
    /// </summary>
    public int totalNumberOfPages {
      set {
				_totalNumberOfPages = value;
				SetPageCounter();
      }
    }

    public int currentPageNumber {
      set {
				_currentPageNumber = value;
				SetPageCounter();
      }
    }

		/// <summary>
		/// An empty title after CleanUp disables the rounded background, so no empty box is drawn;
		/// the accessible value is updated to the same text.
		/// </summary>
		public string currentPageTitle {
			get {
				return _pageTitleTextFieldBaseComponent.text;
			}
			set {
				_pageTitleTextFieldBaseComponent.text = value.CleanUp();
				_pageTitleRawImageRoundedComponent.enabled = _pageTitleTextFieldBaseComponent.text != "";
				if (_pageTitleTextFieldBaseComponent.gameObject.TryGetComponent(out IAccessible accessible)) {
					accessible.value = _pageTitleTextFieldBaseComponent.text;
				}
			}
		}
		
		/// <summary>
		/// For example, with a page word of "Page", an of word of "of", current page 3 and total
		/// 10, the text is "Page 3 of 10" before CleanUp. The accessible value is set to the final
		/// text, so the screen reader reads the same string.
		/// </summary>
		private void SetPageCounter() {
			_pageCounterTextFieldBaseComponent.text = $"{localThemeXml.GetString(PAGE_COUNTER_PAGE_WORD_XPATH)} {_currentPageNumber} {localThemeXml.GetString(PAGE_COUNTER_OF_WORD_XPATH)} {_totalNumberOfPages}".CleanUp();
			if (_pageCounterTextFieldBaseComponent.TryGetComponent(out IAccessible accessible)) {
				accessible.value = _pageCounterTextFieldBaseComponent.text;
			}
		}

		/// <summary>
		/// Defaults used until a setter runs: white tint (no visible tinting), visible, and sound
		/// on; the sound-off button is hidden at load to match the last of these.
		/// </summary>
		private Color _tint = new Color(1, 1, 1);
		private bool _visible = true;
		private bool _soundOn = true;
		
		/// <summary>
		/// Announce asks the screen reader to read the container's buttons, and Show builds or
		/// rebuilds the button for the message type. Any other action looks up the existing button
		/// and hides, enables or disables it, doing nothing if that button was never shown. Every
		/// message ends by restoring button order and container visibility.
		/// </summary>
		public void HandleInteractionButtonMessage(InteractionButtonMessage message) {
			if (message.action == InteractionButtonMessage.Actions.Anounce) {
				AnnounceButtons();
			} else if (message.action == InteractionButtonMessage.Actions.Show) {
				if (message.type == InteractionButtonMessage.Types.CheckAnswers) {
					_interactionCheckAnswerButton = ShowButton(_interactionButtonsContainer, _interactionCheckAnswerButton, INTERACTION_CHECK_ANSWERS_BUTTON_XPATH, message.onClickCallback);
				} else if (message.type == InteractionButtonMessage.Types.NextQuestion) {
					_interactionNextQuestionButton = ShowButton(_interactionButtonsContainer, _interactionNextQuestionButton, INTERACTION_NEXT_QUESTION_BUTTON_XPATH, message.onClickCallback);
				} else if (message.type == InteractionButtonMessage.Types.ShowAnswers) {
					_interactionShowAnswersButton = ShowButton(_interactionButtonsContainer, _interactionShowAnswersButton, INTERACTION_SHOW_ANSWERS_BUTTON_XPATH, message.onClickCallback);
				} else if (message.type == InteractionButtonMessage.Types.ShowMyAnswers) {
					_interactionShowMyAnswersButton = ShowButton(_interactionButtonsContainer, _interactionShowMyAnswersButton, INTERACTION_SHOW_MY_ANSWERS_BUTTON_XPATH, message.onClickCallback);
				} else if (message.type == InteractionButtonMessage.Types.TryAgain) {
					_interactionTryAgainButton = ShowButton(_interactionButtonsContainer, _interactionTryAgainButton, INTERACTION_TRY_AGAIN_BUTTON_XPATH, message.onClickCallback);
				} else if (message.type == InteractionButtonMessage.Types.ExternalDocuments) {
					// The external documents button goes on the frame, not in the interaction
					// container, and it is the only one given the message's XML.
					_externalDocumentsButton = ShowButton(gameObject, _externalDocumentsButton, EXTERNAL_DOCUMENTS_BUTTON_XPATH, message.onClickCallback, message.xml);
				}
			} else {
				GameObject button;
				if (message.type == InteractionButtonMessage.Types.CheckAnswers) {
					button = _interactionCheckAnswerButton;
				} else if (message.type == InteractionButtonMessage.Types.NextQuestion) {
					button = _interactionNextQuestionButton;
				} else if (message.type == InteractionButtonMessage.Types.ShowAnswers) {
					button = _interactionShowAnswersButton;
				} else if (message.type == InteractionButtonMessage.Types.ShowMyAnswers) {
					button = _interactionShowMyAnswersButton;
				} else if (message.type == InteractionButtonMessage.Types.TryAgain) {
					button = _interactionTryAgainButton;
				} else if (message.type == InteractionButtonMessage.Types.ExternalDocuments) {
					button = _externalDocumentsButton;
				} else {
					button = null;
				}

				if (button != null) {
					if (message.action == InteractionButtonMessage.Actions.Hide) {
						HideButton(button);
					} else if (message.action == InteractionButtonMessage.Actions.Enable) {
						EnableButton(button);
					} else if (message.action == InteractionButtonMessage.Actions.Disable) {
						DisableButton(button);
					}
				}
			}
			SetInteractionButtonOrder();
			SetInteractionButtonsContainerVisibility();
		}

		/// <summary>
		/// Any previous button of the same type is destroyed and a new one is made, so showing
		/// twice replaces the button rather than duplicating it. For the external documents button
		/// the theme node is cloned so the shared theme XML stays unchanged, and its instruction
		/// text is chosen from the message XML.
		/// </summary>
		private GameObject ShowButton(GameObject parent, GameObject button, string xPath, Action<ButtonBase> onClick, XmlNode xml = null) {
			Destroy(button);
			XmlNode xmlNode = localThemeXml.SelectSingleNode(xPath);
			if (xPath == EXTERNAL_DOCUMENTS_BUTTON_XPATH && xml != null) {
				xmlNode = xmlNode.Clone();
				string instructionText = "";
				// Order of choice: the ex_docs instructions text if it is non-empty, else the
				// first ex_doc with a non-empty doc_name, else the theme tooltip text. For
				// example, empty instructions and a first document named "Guide" give "Guide".
				if (xml.GetString("ex_docs/instructions") != "") {
					instructionText = xml.GetString("ex_docs/instructions");
				}
				else if (xml.GetString("ex_docs/ex_doc/doc_name") != "") {
					// XPath positions start at 1, hence i + 1.
					for (int i = 0; i < xml.SelectNodes("ex_docs/ex_doc").Count; i++) {
						if (xml.GetString($"ex_docs/ex_doc[{i + 1}]/doc_name") != "") {
							instructionText = xml.GetString($"ex_docs/ex_doc[{i + 1}]/doc_name");
							break;
						}
					}
					if (instructionText == "") {
						instructionText = xmlNode.GetString(TOOLTIP_TEXT_XPATH);
					}
				}
				else {
					instructionText = xmlNode.GetString(TOOLTIP_TEXT_XPATH);
				}
				xmlNode.SetInnerText(INSTRUCTIONS_INSTRUCTION_XPATH, instructionText);
				xmlNode.SetInnerText(NSTRUCTIONS_INSTRUCTION_ID_XPATH, "5");
			}
			return MakeInteractionButton(parent, xmlNode, onClick).gameObject;
		}

    /// <summary>
    /// Once the button has loaded, its parent's layout is rebuilt immediately, so the horizontal
    /// layout group places the button without waiting for the next layout pass.
    /// </summary>
    private static ButtonBase MakeInteractionButton(GameObject parent, XmlNode xml, Action<ButtonBase> onClickCallback) {
      GameObject buttonObject = new GameObject();
      buttonObject.transform.SetParent(parent.transform, false);
      ButtonBase buttonBase = buttonObject.MakeButton(xml, onLoadCallback);
      buttonBase.OnClick += onClickCallback;
      return buttonBase;

      void onLoadCallback(ButtonBase target) {
        LayoutRebuilder.ForceRebuildLayoutImmediate(target.transform.parent as RectTransform);
      }
    }

    /// <summary>
    /// The button is deactivated before Destroy because Destroy takes effect only at the end of the
    /// frame; the caller checks activeSelf straight after, so the container can hide in the same
    /// call. Any instructions shown for the button are dismissed.
    /// </summary>
    private void HideButton(GameObject button) {
      if (button != null) {
				button.SetActive(false);
				Destroy(button);
				RemoveInteractionInstructions();
      }
    }

    /// <summary>
    /// Acts only on a change of state, so enabling an already enabled button does not request its
    /// instructions again.
    /// </summary>
    private void EnableButton(GameObject button) {
      if (button != null) {
				ButtonBase buttonBase = button.GetComponent<ButtonBase>();
        if (!buttonBase.interactable) {
					buttonBase.interactable = true;
					RequestInteractionIntructions(button);
        }
      }
    }

    /// <summary>
    /// Likewise acts only when the button was interactable, dismissing the instructions that were
    /// requested when it was enabled.
    /// </summary>
    private void DisableButton(GameObject button) {
      if (button != null) {
				ButtonBase buttonBase = button.GetComponent<ButtonBase>();
        if (buttonBase.interactable) {
					buttonBase.interactable = false;
					RemoveInteractionInstructions();
        }
      }
    }

    /// <summary>
    /// Each present button is moved to the end in turn, so the last one moved ends up last. The
    /// resulting order is show my answers, show answers, try again, check answers, next question,
    /// with missing buttons skipped.
    /// </summary>
    private void SetInteractionButtonOrder() {
      if (_interactionShowMyAnswersButton != null) {
				_interactionShowMyAnswersButton.transform.SetAsLastSibling();
      }

      if (_interactionShowAnswersButton != null) {
				_interactionShowAnswersButton.transform.SetAsLastSibling();
      }

      if (_interactionTryAgainButton != null) {
				_interactionTryAgainButton.transform.SetAsLastSibling();
      }

      if (_interactionCheckAnswerButton != null) {
				_interactionCheckAnswerButton.transform.SetAsLastSibling();
      }

      if (_interactionNextQuestionButton != null) {
				_interactionNextQuestionButton.transform.SetAsLastSibling();
      }
    }

    /// <summary>
    /// The container is shown only if at least one of the five answer-flow buttons exists and is
    /// active itself. Hidden buttons were deactivated before being destroyed, and once destroyed
    /// they compare equal to null.
    /// </summary>
    private void SetInteractionButtonsContainerVisibility() {
      if (_interactionButtonsContainer != null) {
				bool show = false;

        if ((_interactionShowMyAnswersButton != null && _interactionShowMyAnswersButton.activeSelf)
            || (_interactionShowAnswersButton != null && _interactionShowAnswersButton.activeSelf)
            || (_interactionTryAgainButton != null && _interactionTryAgainButton.activeSelf)
            || (_interactionCheckAnswerButton != null && _interactionCheckAnswerButton.activeSelf)
            || (_interactionNextQuestionButton != null && _interactionNextQuestionButton.activeSelf)) {
          show = true;
        }

				_interactionButtonsContainer.SetActive(show);
      }
    }

		/// <summary>
		/// Nothing is announced when there is no screen reader instance.
		/// </summary>
		private void AnnounceButtons() {
			if (ScreenReader.Instance != null) {
				ScreenReader.Instance.AnnounceAllChildrenDelayed(_interactionButtonsContainer);
			}
		}

		/// <summary>
		/// Instructions already shown are dismissed first, so at most one button's instructions are
		/// tracked at a time. Each new instruction removes itself from the tracked list when it is
		/// dismissed, and AddRangeUnique keeps duplicates out.
		/// </summary>
		private void RequestInteractionIntructions(GameObject button) {
      if (button != null && button.GetComponent<ButtonBase>().enabled) {
				RemoveInteractionInstructions();
        if (_onInstructionsRequested != null) {
					List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();
					interactionInstructions.AddRange(button.GetComponent<ButtonBase>().GetInteractionInstructions(""));
					foreach (InteractionInstruction interactionInstruction in interactionInstructions) {
						interactionInstruction.OnDismissed += target => {
							if (_interactionInstructions.ContainsReference(target)) {
								_interactionInstructions.Remove(target);
							}
						};
					}
					_interactionInstructions.AddRangeUnique(interactionInstructions);
					_onInstructionsRequested(interactionInstructions);
        }
      }
    }

    /// <summary>
    /// Iterates over a copy because Dismiss can trigger the OnDismissed handler, which removes the
    /// instruction from _interactionInstructions during the loop; the final Clear removes any
    /// entries not taken out that way.
    /// </summary>
    private void RemoveInteractionInstructions() {
      foreach (InteractionInstruction interactionInstruction in _interactionInstructions.ToArray()) {
				interactionInstruction.Dismiss();
      }
			_interactionInstructions.Clear();
    }

    /// <summary>
    /// True when GetButtonsToAddInstructionsTo finds at least one qualifying button.
    /// </summary>
    public bool requiresInteractionIcon {
      get { return GetButtonsToAddInstructionsTo().Length != 0; }
    }

    public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText) {
      List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();
      foreach (ButtonBase button in GetButtonsToAddInstructionsTo()) {
        interactionInstructions.AddRange(button.GetInteractionInstructions(""));
      }
      return interactionInstructions;
    }

    /// <summary>
    /// Picks at most two buttons: the first interactable answer-flow button in the order next
    /// question, check answers, try again, show answers, show my answers, plus the external
    /// documents button when it is interactable. For example, when check answers and try again are
    /// both interactable, only check answers is taken.
    /// </summary>
    private ButtonBase[] GetButtonsToAddInstructionsTo() {
      List<ButtonBase> buttonsToAddInstructionsTo = new List<ButtonBase>();
      GameObject[] buttons = {
        _interactionNextQuestionButton, _interactionCheckAnswerButton, _interactionTryAgainButton, _interactionShowAnswersButton,
        _interactionShowMyAnswersButton
      };
      for (int i = 0; i < buttons.Length; i++) {
        if (buttons[i] != null && buttons[i].GetComponent<ButtonBase>().interactable) {
          buttonsToAddInstructionsTo.Add(buttons[i].GetComponent<ButtonBase>());
          break;
        }
      }
      if (_externalDocumentsButton != null && _externalDocumentsButton.GetComponent<ButtonBase>().interactable) {
				buttonsToAddInstructionsTo.Add(_externalDocumentsButton.GetComponent<ButtonBase>());
      }
      return buttonsToAddInstructionsTo.ToArray();
    }

    /// <summary>
    /// The six top-level children the frame builds; entries are null until the frame has been
    /// built.
    /// </summary>
    public List<GameObject> gameObjects {
      get { return new List<GameObject> { _moduleTitle, _soaTitle, _pageCounter, _buttonsContainer, _interactionButtonsContainer, _pageTitle }; }
    }
  }
}
