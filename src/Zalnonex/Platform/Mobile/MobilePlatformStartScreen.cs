/*
 * Takes the mobile app from start-up to the launch of a content. Start builds the top bar and
 * hidden containers, then chains the LMS checks (compatibility, maintenance, prelaunch) before the
 * login screen appears; a successful login fetches the navigation options and opens a listing
 * screen. Listing screens form a stack in _screens: a chosen item pushes the next screen, Back
 * pops one, and a navigation option clears the whole stack. A launch screen either opens a URL
 * outside the app, starts or reviews a quiz, or, for multimedia content, copies the LMS response
 * into the fields and raises OnLapSelected.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.ListingScreens;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.Mobile
{
	/// <summary>
	/// The mobile app's start: the LMS start-up checks, the login, the navigation options and listing screens, the quiz,
	/// and the launch of a content, which ends it with OnLapSelected and the location the LMS gave for it.
	/// </summary>
	public class MobilePlatformStartScreen : TopLevelScreenBase, ILocationProvider
	{
		#region Fields

		/// <summary>
		/// Sent to the LMS as the quiz type and shown as window and screen titles.
		/// </summary>
		private const string QUIZ_TYPE = "Quiz";

		private const string PRE_QUIZ_TYPE = "Pre-Quiz";

		/// <summary>
		/// Static and set from outside through a write-only setter; only together with
		/// _jumpLocation does ShowNavigation reopen a bookmark, and ReopenJumpLocation clears both
		/// so it happens once.
		/// </summary>
		private static bool _restarting = false;

		/// <summary>
		/// Read by the next ShowNavigation; a null moduleTitle in it means the user left the module
		/// for its quiz.
		/// </summary>
		private static BookmarkUtilities.Bookmark _jumpLocation = null;

		/// <summary>
		/// The stack of listing screens: the last is the one shown, the ones below it are kept
		/// inactive so PopScreen can show them again.
		/// </summary>
		private readonly List<ListingScreenBase> _screens = new List<ListingScreenBase>();

		/// <summary>
		/// Parallel to _questionButtons: index i in both lists is question i + 1, which OnFlagClick
		/// relies on when it maps a screen to its button.
		/// </summary>
		private readonly List<QuestionScreen> _questionScreens = new List<QuestionScreen>();

		private readonly List<MobilePlatformButtonQuestionNavigation> _questionButtons = new List<MobilePlatformButtonQuestionNavigation>();

		/// <summary>
		/// Flag, reset and submit, in that order; the active state of index 0 is read as "a quiz is
		/// running" by EndQuiz and OnBackClick.
		/// </summary>
		private readonly List<GameObject> _quizButtons = new List<GameObject>();

		/// <summary>
		/// Null when no quiz is shown; flag and reset do nothing then.
		/// </summary>
		private QuestionScreen _currentQuestionScreen;

		/// <summary>
		/// Set by ShowQuiz so that OnSubmitClick can open the review for the same quiz.
		/// </summary>
		private string _quizCourseId;

		private string _quizContentId;

		private string _quizType;

		/// <summary>
		/// The fields from here to _passcode are written only in LaunchMultimediaContent, just
		/// before OnLapSelected is raised, and are read by its handlers through the properties.
		/// </summary>
		private string _courseId;

		private string _contentId;

		private string _userName;

		private string _selectedUnitName;

		private string _selectedLetterVersion;

		private string _selectedEditionNumber;

		private string _selectedXtype;

		private string _selectedLapNumber;

		private string _selectedThemeName;

		private string _jumpSoaNumber;

		private string _jumpPageNumber;

		private string _jumpBranchNumber;

		private string _jumpBranchPartNumber;

		private string _contentUrl;

		private string _passcode;

		#endregion Fields

		#region Events

		/// <summary>
		/// Raised only when the LMS has returned the details of a multimedia content.
		/// </summary>
		private event Action<MobilePlatformStartScreen> _onLapSelected;
		public event Action<MobilePlatformStartScreen> OnLapSelected
		{
			add
			{
				_onLapSelected += value;
			}
			remove
			{
				_onLapSelected -= value;
			}
		}

		#endregion Events

		#region Properties

		/// <summary>
		/// Write-only: the flag is read only inside this class.
		/// </summary>
		public static bool restarting
		{
			set
			{
				_restarting = value;
			}
		}

		public static BookmarkUtilities.Bookmark jumpLocation
		{
			set
			{
				_jumpLocation = value;
			}
		}

		public string courseId { get { return _courseId; } }

		public string contentId { get { return _contentId; } }

		public string userName { get { return _userName; } }

		public string selectedUnitName { get { return _selectedUnitName; } }

		public string selectedLetterVersion { get { return _selectedLetterVersion; } }

		public string selectedEditionNumber { get { return _selectedEditionNumber; } }

		public string selectedXtype { get { return _selectedXtype; } }

		public string selectedLapNumber { get { return _selectedLapNumber; } }

		public string selectedThemeName { get { return _selectedThemeName; } }

		public string jumpSoaNumber { get { return _jumpSoaNumber; } }

		public string jumpPageNumber { get { return _jumpPageNumber; } }

		public string jumpBranchNumber { get { return _jumpBranchNumber; } }

		public string jumpBranchPartNumber { get { return _jumpBranchPartNumber; } }

		public string contentUrl { get { return _contentUrl; } }

		public string passcode { get { return _passcode; } }

		#endregion Properties

		#region Methods

		#region Unity Methods

		protected override void Start()
		{
			// This runs before Main loads the theme: the theme's fallback (from Resources) dresses the screens.
			fullThemeXml = Theme.Instance.xml;
			// The mobile node of the theme dresses this screen and is handed on as the local theme
			// to the screens it makes.
			localThemeXml = Theme.Instance.xml.SelectSingleNode("mobile");
			zalnonexLms = GetComponentInParent<ZalnonexLms>();
			// As the desktop StartScreen does: clickable parts click with the theme's sound before Main's stage 7.
			UserInterface.InputEventProcessors.ClickableSound.Initialize(fullThemeXml);

			base.Start();

			MakeContainers();
			// The main content container takes all the free height, so the listing screens inside
			// it can fill it.
			_mainContentContainer.AddComponent<LayoutElement>().flexibleHeight = 1;
			// The top bar keeps its height: its button rows' default force-expand would make it share the free height.
			_topBarLeftButtonContainer.transform.parent.GetComponent<LayoutElement>().flexibleHeight = 0;
			AddTopBarButton(_topBarLeftButtonContainer, "back", OnBackClick);
			AddTopBarButton(_topBarRightButtonContainer, "logout", OnLogoutClick);
			// The quiz buttons are added after logout, so the right-hand top bar shows logout,
			// flag, reset, submit.
			_quizButtons.Add(AddTopBarButton(_topBarRightButtonContainer, "flag", OnFlagClick));
			_quizButtons.Add(AddTopBarButton(_topBarRightButtonContainer, "reset", OnResetClick));
			_quizButtons.Add(AddTopBarButton(_topBarRightButtonContainer, "submit", OnSubmitClick));
			_quizButtons.ForEach(button => button.SetActive(false));
			// The containers stay hidden behind the login screen; ShowNavigation shows them after
			// a login.
			showContainers = false;

			// Runs after the containers exist, since the chain ends in showing the login screen.
			RunStartupChecks();
		}

		#endregion Unity Methods

		//-------------------------
		private void RunStartupChecks()
		{
			// Each check runs only after the one before it succeeds; the first failure is reported
			// and the chain stops, so the login screen never appears.
			zalnonexLms.CheckCompatibilityVersionNumber(Application.version, () =>
			{
				zalnonexLms.CheckSiteMaintenanceStatus(() =>
				{
					// Main set the location before the prelaunch URL was known: set it again (the theme's sounds are there).
					zalnonexLms.InitializeForPrelaunch(() => { Location.Initialize(); ShowLoginScreen(); }, OnStartupCheckError);
				}, OnStartupCheckError);
			}, OnStartupCheckError);
		}

		private void OnStartupCheckError(ZalnonexLmsError error)
		{
			ReportError(error);
		}

		//-------------------------
		private void ShowLoginScreen()
		{
			GameObject loginGameObject = new GameObject("Login Screen");
			loginGameObject.transform.SetParent(gameObject.transform, false);
			MobilePlatformLoginScreen loginScreen = loginGameObject.AddComponent<MobilePlatformLoginScreen>();
			loginScreen.fullThemeXml = fullThemeXml;
			loginScreen.localThemeXml = localThemeXml;
			loginScreen.OnLoginSubmitted += OnLoginSubmitted;
		}

		private void OnLoginSubmitted(MobilePlatformLoginScreen target)
		{
			// Blocks a second submission while the LMS login is pending.
			target.interactable = false;
			zalnonexLms.Login(target.userName, target.password, target.rememberUser, () =>
			{
				// The user name is kept only once the LMS accepts the login.
				_userName = target.userName;
				Destroy(target.gameObject);
				ShowNavigation();
			}, (ZalnonexLmsError error) =>
			{
				// A rejected login forgets the saved details, so they are not submitted again.
				MobilePlatformLoginScreen.ClearSavedLogin();
				ReportError(error, (OkCancelWindow window) =>
				{
					// A login submitted from saved details has no form yet: show a new screen with one.
					if (target.GetComponentInChildren<UserInterface.InputBox>() != null)
					{
						target.interactable = true;
					}
					else
					{
						Destroy(target.gameObject);
						ShowLoginScreen();
					}
				});
			});
		}

		//-------------------------
		private void ShowNavigation()
		{
			// The containers show at once, before the LMS returns the options.
			showContainers = true;
			zalnonexLms.GetNavOptions((List<NavOption> navOptions, string navMsg) =>
			{
				// With no options the LMS message is shown as read-only multiline text in the main
				// content and no listing screen opens.
				if (navOptions == null || navOptions.Count == 0)
				{
					GameObject messageGameObject = new GameObject("Navigation Message");
					messageGameObject.transform.SetParent(_mainContentContainer.transform, false);
					TextFieldBase message = messageGameObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("listing_screen/message/text_field_base"));
					message.multiline = true;
					message.text = navMsg;
					message.interactable = false;
					return;
				}
				foreach (NavOption navOption in navOptions)
				{
					AddNavigationButton(navOption);
				}
				// Both static values must be set; otherwise the first option opens as if it were
				// clicked.
				if (_jumpLocation != null && _restarting)
				{
					ReopenJumpLocation();
				}
				else
				{
					OpenNavOption(navOptions[0]);
				}
			}, OnListingScreenError);
		}

		private void AddNavigationButton(NavOption navOption)
		{
			GameObject buttonGameObject = new GameObject("Navigation Button " + navOption.id);
			buttonGameObject.transform.SetParent(_navigationButtonContainer.transform, false);
			MobilePlatformButton button = buttonGameObject.AddComponent<MobilePlatformButton>();
			button.fullThemeXml = fullThemeXml;
			button.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/button");
			button.xml = localThemeXml.SelectSingleNode("buttons/list");
			button.iconType = MobilePlatformButton.Icon.None;
			button.title = navOption.title;
			button.listTitle = navOption.title;
			button.highlighted = false;
			button.id = navOption.id;
			// The lambda captures this option, so each button opens its own.
			button.OnClick += (ButtonBase target) => OpenNavOption(navOption);
		}

		private void OpenNavOption(NavOption navOption)
		{
			// EndQuiz returns at once unless a quiz is running; an option then drops the whole
			// stack, so Back cannot lead back across options.
			EndQuiz();
			ClearScreens();
			switch (navOption.id)
			{
				case NavOption.ID.RECENT_COURSES:
					PushScreen<RecentCoursesListingScreen>(navOption.title);
					break;
				case NavOption.ID.E_ASSESSMENT:
					PushScreen<EAssessmentListingScreen>(navOption.title);
					break;
				case NavOption.ID.COURSES:
					PushScreen<StandaloneCoursesListingScreen>(navOption.title);
					break;
				case NavOption.ID.LIBRARIES:
					PushScreen<LibrariesListingScreen>(navOption.title);
					break;
				case NavOption.ID.PACKAGED_COURSES:
					PushScreen<PackagesListingScreen>(navOption.title);
					break;
				case NavOption.ID.SEARCH:
					PushScreen<SearchScreen>(navOption.title);
					break;
				default:
					// The other options are the collections (type "collection"), named by their id.
					PushScreen<CollectionLibrariesListingScreen>(navOption.title).collectionId = navOption.id;
					break;
			}
		}

		private void ReopenJumpLocation()
		{
			// Both statics are cleared before opening, so a later ShowNavigation (after logout and
			// login) opens the first option.
			BookmarkUtilities.Bookmark bookmark = _jumpLocation;
			_jumpLocation = null;
			_restarting = false;
			// A null module title becomes an empty screen title.
			ContentLaunchScreen screen = OpenContent(bookmark.courseId, bookmark.contentId, bookmark.moduleTitle ?? "");
			if (bookmark.moduleTitle == null)
			{
				// Left the module to take its quiz.
				screen.interactable = false;
				// The launch screen stays disabled until the quiz window is answered or fails; the
				// grade is not reset.
				BeginQuiz(screen, bookmark.courseId, bookmark.contentId, QUIZ_TYPE, false);
			}
		}

		//-------------------------
		private T PushScreen<T>(string title) where T : ListingScreenBase
		{
			// The old top is hidden, not destroyed, keeping its state for PopScreen.
			if (_screens.Count > 0)
			{
				_screens[_screens.Count - 1].gameObject.SetActive(false);
			}
			// MakeScreen alone does not push: the quiz's question screens are made with it and
			// stay out of _screens.
			T screen = MakeScreen<T>(title);
			_screens.Add(screen);
			return screen;
		}

		private T MakeScreen<T>(string title) where T : ListingScreenBase
		{
			GameObject screenGameObject = new GameObject(typeof(T).Name);
			screenGameObject.transform.SetParent(_mainContentContainer.transform, false);
			screenGameObject.AddComponent<RectTransform>();
			LayoutElement layoutElement = screenGameObject.AddComponent<LayoutElement>();
			// Flexible both ways so the screen fills the main content container.
			layoutElement.flexibleWidth = 1;
			layoutElement.flexibleHeight = 1;
			T screen = screenGameObject.AddComponent<T>();
			screen.fullThemeXml = fullThemeXml;
			screen.localThemeXml = localThemeXml;
			screen.zalnonexLms = zalnonexLms;
			screen.title = title ?? "";
			screen.OnItemSelected += OnItemSelected;
			// After the error window closes the screen is enabled again, unless it has been
			// destroyed by then (Unity's null check on destroyed objects).
			screen.OnError += (ZalnonexLmsError error) => ReportError(error, (OkCancelWindow window) => { if (screen != null) screen.interactable = true; });
			return screen;
		}

		// The screen below is enabled again once it shows: a launch screen then fetches its details (the grade) anew.
		private void PopScreen(bool reveal = true)
		{
			// Needs at least one screen, and at least two when reveal is true; OnBackClick checks
			// this, while OnSubmitClick passes false because it pushes a new screen right after.
			Destroy(_screens[_screens.Count - 1].gameObject);
			_screens.RemoveAt(_screens.Count - 1);
			if (reveal)
			{
				_screens[_screens.Count - 1].gameObject.SetActive(true);
				_screens[_screens.Count - 1].interactable = true;
			}
		}

		private void ClearScreens()
		{
			foreach (ListingScreenBase screen in _screens)
			{
				Destroy(screen.gameObject);
			}
			_screens.Clear();
		}

		// Opens the screen that the item chosen in a listing leads to.
		private void OnItemSelected(ListingScreenBase target)
		{
			// The order of tests matters: a LibraryCategoriesListingScreen item without the
			// category prefix fails its branch and falls through to the last one, which opens it
			// as a course.
			string id = target.selectedItemId;
			string title = target.selectedItemTitle;
			if (target is LibrariesListingScreen || target is CollectionLibrariesListingScreen)
			{
				PushScreen<LibraryCategoriesListingScreen>(title).libraryId = id;
			}
			else if (target is LibraryCategoriesListingScreen && id.StartsWith(ListingScreenBase.Prefix.CATEGORY_ID_PREFIX))
			{
				LibraryCategoryCoursesListingScreen screen = PushScreen<LibraryCategoryCoursesListingScreen>(title);
				screen.libraryId = ((LibraryCategoriesListingScreen)target).libraryId;
				// The prefix is cut off, so the category screen gets the bare category id.
				screen.categoryId = id.Substring(ListingScreenBase.Prefix.CATEGORY_ID_PREFIX.Length);
			}
			else if (target is PackagesListingScreen)
			{
				PushScreen<PackagesSubcategoryListingScreen>(title).packageId = id;
			}
			else if (target is PackagesSubcategoryListingScreen && id.StartsWith(ListingScreenBase.Prefix.CATEGORY_ID_PREFIX))
			{
				PackageCategoryCoursesListingScreen screen = PushScreen<PackageCategoryCoursesListingScreen>(title);
				screen.packageId = ((PackagesSubcategoryListingScreen)target).packageId;
				screen.categoryId = id.Substring(ListingScreenBase.Prefix.CATEGORY_ID_PREFIX.Length);
			}
			else if (id.StartsWith(ListingScreenBase.Prefix.GROUP_BY_UNIT_PREFIX))
			{
				// Tested on any screen type, after the library and package branches.
				PushScreen<SubcourseContentListingScreen>(title).courseId = id.Substring(ListingScreenBase.Prefix.GROUP_BY_UNIT_PREFIX.Length);
			}
			else if (target is SubcourseContentListingScreen)
			{
				GroupByUnitCourseContentListingScreen screen = PushScreen<GroupByUnitCourseContentListingScreen>(title);
				screen.courseId = ((SubcourseContentListingScreen)target).courseId;
				// Here id is a content number inside the course, not a course id.
				screen.courseContentNumber = id;
			}
			else if (target is CourseContentListingScreen)
			{
				// A content item ends the listing tree: its title becomes the launch screen's
				// title.
				OpenContent(((CourseContentListingScreen)target).courseId, id, title);
			}
			else if (target is GroupByUnitCourseContentListingScreen)
			{
				OpenContent(((GroupByUnitCourseContentListingScreen)target).courseId, id, title);
			}
			else
			{
				// A course: from the courses, recent courses, search, a category, or a library or package (id_<id>).
				PushScreen<CourseContentListingScreen>(title).courseId = id.StartsWith(ListingScreenBase.Prefix.ID_PREFIX) ? id.Substring(ListingScreenBase.Prefix.ID_PREFIX.Length) : id;
			}
		}

		//-------------------------
		private ContentLaunchScreen OpenContent(string courseId, string contentId, string title)
		{
			ContentLaunchScreen screen = PushScreen<ContentLaunchScreen>(title);
			screen.courseId = courseId;
			screen.contentId = contentId;
			// eBook and external SCORM content share one handler; quiz and pre-quiz differ only in
			// the type passed on.
			screen.OnLaunchMultimediaContentSelected += LaunchMultimediaContent;
			screen.OnLaunchEBookContentSelected += OpenContentUrl;
			screen.OnLaunchExternalScormPackageContentSelected += OpenContentUrl;
			screen.OnQuizSelected += (ContentLaunchScreen target, bool hasGrade) => OnQuizSelected(target, QUIZ_TYPE, hasGrade);
			screen.OnPreQuizSelected += (ContentLaunchScreen target, bool hasGrade) => OnQuizSelected(target, PRE_QUIZ_TYPE, hasGrade);
			return screen;
		}

		// WebGL content: the LMS gives its location, and the start screen is done.
		private void LaunchMultimediaContent(ContentLaunchScreen target)
		{
			zalnonexLms.GetFlashPlatformCode(target.courseId, target.contentId, (ZalnonexLmsResponse response) =>
			{
				// The ids come from the launch screen, the rest from the LMS response.
				_courseId = target.courseId;
				_contentId = target.contentId;
				_selectedThemeName = response.theme;
				_selectedUnitName = response.unit;
				_selectedLetterVersion = response.version;
				_selectedEditionNumber = response.edition;
				_selectedLapNumber = response.lap;
				_selectedXtype = response.xType;
				_passcode = response.passcode;
				_contentUrl = response.loc;
				_jumpSoaNumber = response.soa;
				_jumpPageNumber = response.page;
				_jumpBranchNumber = response.branch;
				_jumpBranchPartNumber = response.branchPart;
				// The start screen changes nothing else here; the handlers take over from the
				// properties.
				if (_onLapSelected != null)
				{
					_onLapSelected(this);
				}
			}, (ZalnonexLmsError error) => ReportError(error, (OkCancelWindow window) => target.interactable = true));
		}

		// eBook and external SCORM content open by their URL outside the app.
		private void OpenContentUrl(ContentLaunchScreen target)
		{
			zalnonexLms.GetFlashPlatformCode(target.courseId, target.contentId, (ZalnonexLmsResponse response) =>
			{
				// The app stays on the launch screen, so it is enabled again once the URL is
				// opened.
				ExternalWindowUtilities.Show(response.url);
				target.interactable = true;
			}, (ZalnonexLmsError error) => ReportError(error, (OkCancelWindow window) => target.interactable = true));
		}

		//-------------------------
		private void OnQuizSelected(ContentLaunchScreen target, string quizType, bool hasGrade)
		{
			// With a grade the review opens first; without one the quiz starts at once, not
			// resetting any grade.
			if (hasGrade)
			{
				ShowReview(target.courseId, target.contentId, quizType);
			}
			else
			{
				BeginQuiz(target, target.courseId, target.contentId, quizType, false);
			}
		}

		private void ShowReview(string courseId, string contentId, string quizType)
		{
			// The review is pushed above the launch screen, titled by the quiz type.
			AssessmentReviewScreen screen = PushScreen<AssessmentReviewScreen>(quizType);
			screen.courseId = courseId;
			screen.contentId = contentId;
			screen.quizType = quizType;
			screen.OnQuizSelected += (AssessmentReviewScreen target) =>
			{
				target.interactable = false;
				// Starting from the review resets the grade.
				BeginQuiz(target, courseId, contentId, quizType, true);
			};
		}

		// Asks the LMS for the quiz, confirms its start with the user, starts the recording and shows the questions.
		private void BeginQuiz(ListingScreenBase from, string courseId, string contentId, string quizType, bool resetGrade)
		{
			// Shared by every failure and by "return to home"; it ignores its window argument, so
			// it can be called with null.
			Action<OkCancelWindow> reenable = (OkCancelWindow window) => from.interactable = true;
			// The LMS gives the confirm caption, the start message and the number of questions,
			// which sets how many question screens ShowQuiz makes.
			zalnonexLms.SetSessionQuizData(courseId, contentId, quizType, (string verb, string startMsg, int totalQuestions) =>
			{
				GameObject windowGameObject = new GameObject("Begin Assessment Confirmation Window");
				windowGameObject.transform.SetParent(gameObject.transform, false);
				BeginAssessmentConfirmationWindow window = windowGameObject.AddComponent<BeginAssessmentConfirmationWindow>();
				window.fullThemeXml = fullThemeXml;
				window.localThemeXml = fullThemeXml.SelectSingleNode("template_component/begin_assessment_confirmation_window");
				window.title = quizType;
				window.message = startMsg;
				window.confirmButonCaption = verb;
				window.OnReturnToHome += (BeginAssessmentConfirmationWindow target) => reenable(null);
				window.OnBeginAssessment += (BeginAssessmentConfirmationWindow target) =>
				{
					zalnonexLms.BeginContentQuizRecording(contentId, courseId, quizType, resetGrade, (string resp) =>
					{
						// The LMS answers with the string "FALSE" when the quiz was not started;
						// any other answer shows the quiz.
						if (resp == "FALSE")
						{
							ReportError(quizType + " Error", localThemeXml.GetString("strings/quiz_not_started/display_text"), reenable);
						}
						else
						{
							ShowQuiz(courseId, contentId, quizType, totalQuestions);
						}
					}, (ZalnonexLmsError error) => ReportError(error, reenable));
				};
			}, (ZalnonexLmsError error) => ReportError(error, reenable));
		}

		//-------------------------
		// The quiz: a question screen a question (ids 1..N), a navigation button each in the side bar instead of the
		// navigation options, and flag, reset and submit in the top bar.
		private void ShowQuiz(string courseId, string contentId, string quizType, int totalQuestions)
		{
			// Clears any quiz still shown; with none running EndQuiz does nothing.
			EndQuiz();
			_quizCourseId = courseId;
			_quizContentId = contentId;
			_quizType = quizType;
			// Needs a screen on the stack: the launch or review screen is hidden behind the
			// questions, and EndQuiz shows it again.
			_screens[_screens.Count - 1].gameObject.SetActive(false);
			// The option buttons are hidden, not destroyed, and the question buttons join the same
			// container.
			foreach (Transform navigationButton in _navigationButtonContainer.transform)
			{
				navigationButton.gameObject.SetActive(false);
			}
			_quizButtons.ForEach(button => button.SetActive(true));

			for (int i = 1; i <= totalQuestions; i++)
			{
				// The format gets the number and the total: question 3 of 10 fills {0} with 3 and
				// {1} with 10.
				string caption = string.Format(localThemeXml.GetString("strings/question_number/display_text"), i, totalQuestions);
				QuestionScreen questionScreen = MakeScreen<QuestionScreen>(caption);
				// Question ids run from "1" to the total, as strings.
				questionScreen.questionId = i.ToString();
				questionScreen.themeGraphicsPath = Location.themeGraphicsPath;
				questionScreen.gameObject.SetActive(false);
				_questionScreens.Add(questionScreen);

				GameObject buttonGameObject = new GameObject("Question Button " + i);
				buttonGameObject.transform.SetParent(_navigationButtonContainer.transform, false);
				MobilePlatformButtonQuestionNavigation button = buttonGameObject.AddComponent<MobilePlatformButtonQuestionNavigation>();
				button.fullThemeXml = fullThemeXml;
				button.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/button");
				button.xml = localThemeXml.SelectSingleNode("buttons/question_navigation");
				button.title = caption;
				// Only the first question's button starts highlighted.
				button.highlighted = i == 1;
				button.completed = false;
				button.flagged = false;
				// questionScreen and button are declared inside the loop, so each lambda keeps its
				// own pair.
				button.OnClick += (ButtonBase target) => ShowQuestion(questionScreen);
				_questionButtons.Add(button);
				// The button shows as completed while its question has an answer selected.
				questionScreen.OnQuestionAnswerChanged += (QuestionScreen target) => button.completed = target.answerSelected;
			}
			// With zero questions no question screen is shown.
			if (_questionScreens.Count > 0)
			{
				ShowQuestion(_questionScreens[0]);
			}
		}

		private void ShowQuestion(QuestionScreen questionScreen)
		{
			foreach (QuestionScreen screen in _questionScreens)
			{
				screen.gameObject.SetActive(screen == questionScreen);
			}
			_currentQuestionScreen = questionScreen;
		}

		private void EndQuiz()
		{
			// Relies on Start having added the quiz buttons; with them hidden there is no quiz to
			// end.
			if (!_quizButtons[0].activeSelf)
			{
				return;
			}
			foreach (QuestionScreen screen in _questionScreens)
			{
				Destroy(screen.gameObject);
			}
			foreach (MobilePlatformButtonQuestionNavigation button in _questionButtons)
			{
				Destroy(button.gameObject);
			}
			_questionScreens.Clear();
			_questionButtons.Clear();
			_currentQuestionScreen = null;
			// Every child of the container is shown again, bringing back the navigation option
			// buttons.
			foreach (Transform navigationButton in _navigationButtonContainer.transform)
			{
				navigationButton.gameObject.SetActive(true);
			}
			_quizButtons.ForEach(button => button.SetActive(false));
			// Shows the screen the quiz was hiding.
			if (_screens.Count > 0)
			{
				_screens[_screens.Count - 1].gameObject.SetActive(true);
			}
		}

		//-------------------------
		private GameObject AddTopBarButton(GameObject container, string name, Action<ButtonBase> onClick)
		{
			// The shared button node is cloned so setting one button's text leaves it unchanged
			// for the others; "back" reads its text from strings/back/display_text.
			XmlNode buttonThemeXml = localThemeXml.SelectSingleNode("buttons/shared").Clone();
			buttonThemeXml.SetInnerText("text_field_base/text", localThemeXml.GetString("strings/" + name + "/display_text"));
			GameObject buttonGameObject = new GameObject(name);
			buttonGameObject.transform.SetParent(container.transform, false);
			buttonGameObject.MakeButton(buttonThemeXml, null).OnClick += onClick;
			return buttonGameObject;
		}

		private void OnBackClick(ButtonBase target)
		{
			// During a quiz, Back leaves the quiz and enables the screen below it instead of
			// popping.
			if (_quizButtons[0].activeSelf)
			{
				EndQuiz();
				_screens[_screens.Count - 1].interactable = true;
			}
			else if (_screens.Count > 1)
			{
				PopScreen();
			}
		}

		private void OnLogoutClick(ButtonBase target)
		{
			// The app is torn down only after the LMS confirms the logout; a failure is reported
			// and nothing changes.
			zalnonexLms.Logout(() =>
			{
				MobilePlatformLoginScreen.ClearSavedLogin();
				EndQuiz();
				ClearScreens();
				// The option buttons are destroyed; ShowNavigation makes them again after the next
				// login.
				foreach (Transform child in _navigationButtonContainer.transform)
				{
					Destroy(child.gameObject);
				}
				foreach (Transform child in _mainContentContainer.transform)
				{
					// Everything else in the main content goes, such as the navigation message.
					if (child.gameObject != _leftBarContainer)
					{
						Destroy(child.gameObject);
					}
				}
				showContainers = false;
				ShowLoginScreen();
			}, OnListingScreenError);
		}

		private void OnFlagClick(ButtonBase target)
		{
			if (_currentQuestionScreen != null)
			{
				_currentQuestionScreen.flagged = !_currentQuestionScreen.flagged;
				// The same index in the two parallel lists gives the question's button.
				_questionButtons[_questionScreens.IndexOf(_currentQuestionScreen)].flagged = _currentQuestionScreen.flagged;
			}
		}

		private void OnResetClick(ButtonBase target)
		{
			if (_currentQuestionScreen != null)
			{
				_currentQuestionScreen.Reset();
			}
		}

		private void OnSubmitClick(ButtonBase target)
		{
			// Copied at click time, so the review is for the quiz that was submitted.
			string courseId = _quizCourseId;
			string contentId = _quizContentId;
			string quizType = _quizType;
			zalnonexLms.SubmitAnswers((string success) =>
			{
				EndQuiz();
				// A quiz started from a review replaces that review: the old one is removed
				// without showing the screen below, and a fresh one is pushed.
				if (_screens[_screens.Count - 1] is AssessmentReviewScreen)
				{
					PopScreen(false);
				}
				ShowReview(courseId, contentId, quizType);
			}, OnListingScreenError);
		}

		#endregion Methods
	}
}
