/*
 * Wraps the learning server's HTTP endpoints as callback-style methods on a Unity component. Each
 * public method builds a form from a function selector field ("func" or "f", depending on the
 * endpoint) and its own arguments. It posts the form to the server root joined with an endpoint
 * path, and a small lambda picks out the response fields the caller needs. Every request goes
 * through SendWebRequest, which runs as a coroutine on this component, so results arrive on later
 * frames. Transport failures and server-reported errors both reach onFailure, and some methods
 * also turn particular server answers into failures. The only state shared between calls is the
 * static prelaunch URL.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Zalnonex.Platform.Mobile.Lms
{
    /// <summary>
    /// Calls may overlap because each one starts its own coroutine, so callbacks fire in the order
    /// the server replies, not the order of the calls.
    /// </summary>
    public class ZalnonexLms : MonoBehaviour
    {
        #region Public Variables
        /// <summary>
        /// Default server root. Endpoint paths are appended to it by plain concatenation, so it
        /// must end with a slash.
        /// </summary>
        public const string SERVER_URL = "https://www.lms-portal.example/";
        /// <summary>
        /// Used only by GetChatbotUrl when Location.isRunningInHouse is true; no request method
        /// posts here.
        /// </summary>
        public const string TESTING_SERVER_URL = "https://test.lms.lms-portal.example/";
        /// <summary>
        /// Endpoint paths are relative with no leading slash, matching the trailing slash on the
        /// roots.
        /// </summary>
        private const string LOGIN_URL = "common/login_ajax.php";
        private const string LAUNCH_CONTENT_APP_URL = "common/launch_content_app.php";
        private const string COURSES_APP_URL = "lms/courses_app.php";
        private const string TAKE_ASSESSMENT_URL = "lms/take_assessment.php";
        private const string TAKE_ASSESSMENT_APP_URL = "lms/take_assessment_app.php";
        private const string UPDATER_APP_URL = "lms/updater_app.php";
        private const string LOGGING_URL = "lms/logging.php";
        private const string PLATFORM_BOOKMARKING_URL = "lms/platform_bookmarking.php";
        private const string CHATBOT_URL = "lms/chatbot/chatbot.php";
        #endregion

        #region Private Variables
        /// <summary>
        /// Static, so all instances share it. It stays empty until InitializeForPrelaunch succeeds,
        /// and a failed call leaves any earlier value in place.
        /// </summary>
        private static string _prelaunchUrl = "";

        public static string prelaunchUrl { get { return _prelaunchUrl; } }

        /// <summary>
        /// Read on every access, so changing the environment variable redirects later requests. An
        /// unset variable gives null and falls back to the default root. An override must also end
        /// with a slash, because paths are joined by concatenation.
        /// </summary>
        public string serverUrl { get { return Environment.GetEnvironmentVariable("ZALNONEX_LMS_URL") ?? SERVER_URL; } }

        // Given a collection_id we can use the chatbot module without logging on. Intended to be
        // used in mobile apps that allow an administrator to determine which collections they
        // access the chatbot for.
        public string GetChatbotUrl(string collectionId, bool bypassAuth = false)
        {
            string baseUrl;

            // In-house builds go to the testing server and ignore the environment override that
            // serverUrl honours.
            if (Location.isRunningInHouse)
            {
                baseUrl = TESTING_SERVER_URL;
            }
            else
            {
                baseUrl = serverUrl;
            }

            // collectionId is inserted as given, without URL encoding, so it must already be valid
            // in a query string. Example: id 42 gives root + chatbot path + "?collection_id=42".
            string chatbotUrl = baseUrl + CHATBOT_URL + "?collection_id=" + collectionId;
            // The extra flag is appended only when bypassAuth is set; the server decides what it
            // does.
            if (bypassAuth)
                chatbotUrl += "&please=true";

            return chatbotUrl;
        }

        /// <summary>
        /// Reports whether a newer app build exists and where to download it, using two chained
        /// requests to the updater endpoint. The first fetches the newest version number. Only when
        /// the local version orders before it does the second request fetch the download URL.
        /// onSuccess gets (false, null) when no update is needed. A failure in either request goes
        /// to onFailure, and onSuccess is then not called.
        /// </summary>
        public void CheckPlatformVersionForUpdate(string platformVersion, Action<bool, string> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + UPDATER_APP_URL;
            WWWForm form = new WWWForm();
            // The updater endpoint selects its action through a "func" field, while the launch
            // endpoint uses "f".
            form.AddField("func", "getNewestAppFileVersion");

            SendWebRequest(url, form, (response) =>
            {
                // Equal versions count as up to date, so no download URL is requested for them.
                if (StringIsLessThan(platformVersion, response.newestAvailableAppVersion))
                {
                    string url = serverUrl + UPDATER_APP_URL;
                    WWWForm form = new WWWForm();
                    form.AddField("func", "getAppFileDownloadUrl");

                    SendWebRequest(url, form, (response) =>
                    {
                        ReturnUpdateStatus(true, response.appFileDownloadUrl);
                    }, onFailure);
                }
                else
                    ReturnUpdateStatus(false, null);

                // A local function, so both branches, including the nested callback, share one
                // null check on onSuccess.
                void ReturnUpdateStatus(bool updateAvailable, string updateFilePath)
                {
                    if (onSuccess != null)
                        onSuccess(updateAvailable, updateFilePath);
                }
            }, onFailure);
        }

        /// <summary>
        /// Maintenance is reported as a failure in the "Connection" category, so a caller that only
        /// handles onFailure treats it like a network problem. onSuccess means the site is
        /// available.
        /// </summary>
        public void CheckSiteMaintenanceStatus(Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LAUNCH_CONTENT_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("f", "checkSiteMaintenanceStatus");
            SendWebRequest(url, form, (response) =>
            {
                if (response.siteMaintenanceStatus)
                {
                    if (onFailure != null)
                        onFailure(new ZalnonexLmsError("Connection", "The LMS is undergoing scheduled maintenance"));
                }
                else
                {
                    if (onSuccess != null)
                        onSuccess();
                }
            }, onFailure);
        }

        /// <summary>
        /// Stores the fetched launch location in the static prelaunchUrl before calling onSuccess,
        /// so code inside that callback already sees the new value. A null location is a failure
        /// and does not touch the stored value.
        /// </summary>
        public void InitializeForPrelaunch(Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LAUNCH_CONTENT_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("f", "getWebGLLaunchLocation");
            SendWebRequest(url, form, (response) =>
            {
                if (response.location == null)
                {
                    if (onFailure != null)
                        onFailure(new ZalnonexLmsError("Connection", "Unable to obtain content path"));
                }
                else
                {
                    _prelaunchUrl = response.location;
                    if (onSuccess != null)
                        onSuccess();
                }
            }, onFailure);
        }

        /// <summary>
        /// Succeeds when VersionNumberCompatible finds the local version equal to or later than the
        /// server's compatibility number. Otherwise it fails in the "Version" category, so the
        /// caller can ask for an update.
        /// </summary>
        public void CheckCompatibilityVersionNumber(string platformVersion, Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LAUNCH_CONTENT_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("f", "getCompatibilityVersioningNumber");
            SendWebRequest(url, form, (response) =>
            {
                if (VersionNumberCompatible(platformVersion, response.compatibilityVersioningNumber))
                {
                    if (onSuccess != null)
                        onSuccess();
                }
                else
                {
                    if (onFailure != null)
                        onFailure(new ZalnonexLmsError("Version", "The Zalnonex eLearning app must be updated to continue"));
                }
            }, onFailure);
        }

        // LOGIN USER
        // The login mechanism that comes with the browser content will check to see if the user is logged
        // in by design - no need for us to do it first: 
        public void Login(string userName, string password, bool rememberUser, Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            // Both credentials pass through the Sanitize extension before being added. The
            // remember flag and app marker are sent as the literal strings "true" or "false".
            string url = serverUrl + LOGIN_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "loginProcess");
            form.AddField("user_email", userName.Sanitize());
            form.AddField("user_password", password.Sanitize());
            form.AddField("remember", rememberUser ? "true" : "false");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                // The server answers with a status string rather than a boolean. "TRUE" means
                // success, and "error 1" to "error 3" map to fixed messages. Matching is exact and
                // case-sensitive, so any other value, including null, falls to the unknown-error
                // branch.
                if (response.loginResponse == "TRUE")
                {
                    if (onSuccess != null)
                        onSuccess();
                }
                else if (response.loginResponse == "error 1")
                {
                    onFailure(new ZalnonexLmsError("Login", "Invalid Email/Password"));
                }
                else if (response.loginResponse == "error 2")
                {
                    // This is the same maintenance message as CheckSiteMaintenanceStatus, but here
                    // it arrives in the "Login" category instead of "Connection".
                    onFailure(new ZalnonexLmsError("Login", "The LMS is undergoing scheduled maintenance"));
                }
                else if (response.loginResponse == "error 3")
                {
                    onFailure(new ZalnonexLmsError("Login", "Error: Duplicate Login"));
                }
                else
                {
                    onFailure(new ZalnonexLmsError("Login", "An unknown error occurred."));
                }
            }, onFailure);
        }

        /// <summary>
        /// Uses the login endpoint with a logout flag. Any reply the server does not mark as an
        /// error counts as success, and the body is ignored.
        /// </summary>
        public void Logout(Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LOGIN_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "loginProcess");
            form.AddField("logout", "true");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess();
            }, onFailure);
        }

        /// <summary>
        /// Passes the server's loggedIn flag straight through; false is a successful answer, not a
        /// failure.
        /// </summary>
        public void GetLoginStatus(Action<bool> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LAUNCH_CONTENT_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("f", "getLoginStatus");
            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.loggedIn);
            }, onFailure);
        }

        /// <summary>
        /// Hands the whole parsed response to the caller, which must pick out the fields it needs.
        /// </summary>
        public void GetFlashPlatformCode(string courseId, string contentId, Action<ZalnonexLmsResponse> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LAUNCH_CONTENT_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("f", "getFlashPlatformCode");
            form.AddField("courseId", courseId);
            form.AddField("contentId", contentId);
            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response);
            }, onFailure);
        }

        /// <summary>
        /// Returns the navigation list together with the message string from the same response.
        /// </summary>
        public void GetNavOptions(Action<List<NavOption>, string> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getNavOptions");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.nav, response.navMsg);
            }, onFailure);
        }

        /// <summary>
        /// This and the list getters that follow post a func name plus the app marker to the
        /// courses endpoint, then pass one response field to onSuccess without checking it.
        /// </summary>
        public void GetRecentCourses(Action<List<RecentCourse>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getRecentCourses");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.recentCourses);
            }, onFailure);
        }

        public void GetContentDetails(string courseId, string contentId, Action<string, ContentInfo> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getContentDetails");
            form.AddField("courseId", courseId);
            form.AddField("contentId", contentId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                // Only the first contentInfo entry is passed on. A null or empty list gives null,
                // which CheckForQuiz treats as no quiz.
                if (onSuccess != null)
                    onSuccess(response.toc, (response.contentInfo != null && response.contentInfo.Count > 0) ? response.contentInfo[0] : null);
            }, onFailure);
        }

        public void GetSubcourseContent(string courseId, Action<List<SubcourseContent>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getSubCourseContent");
            form.AddField("courseId", courseId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.subcourseContent);
            }, onFailure);
        }

        public void GetPackageContent(string packageId, Action<List<PackageContent>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getPackageContent");
            form.AddField("packageId", packageId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.packageContent);
            }, onFailure);
        }

        public void GetLibraryContent(string libraryId, Action<List<LibraryContent>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getLibraryContent");
            form.AddField("libraryId", libraryId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.libraryContent);
            }, onFailure);
        }

        public void GetLibraryCategoryContent(string libraryId, string categoryId, Action<List<LibraryCategoryContent>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getLibraryCategoryContent");
            form.AddField("libraryId", libraryId);
            form.AddField("categoryId", categoryId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.libraryCategoryContent);
            }, onFailure);
        }

        public void GetPackageCategoryContent(string packageId, string categoryId, Action<List<PackageCategoryContent>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getPackageCategoryContent");
            form.AddField("packageId", packageId);
            form.AddField("categoryId", categoryId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.packageCategoryContent);
            }, onFailure);
        }

        public void GetCourseContent(string courseId, Action<List<CourseContent>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getCourseContent");
            form.AddField("courseId", courseId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.courseContent);
            }, onFailure);
        }

        public void GetCourses(Action<List<Course>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getCourses");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.courses);
            }, onFailure);
        }

        public void GetPackages(Action<List<Package>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getPackages");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.packages);
            }, onFailure);
        }

        public void GetLibraries(Action<List<Library>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getLibraries");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.libraries);
            }, onFailure);
        }

        /// <summary>
        /// Filters libraries by collection, but reads the same libraries field and uses the same
        /// callback type as GetLibraries.
        /// </summary>
        public void GetCollectionLibraries(string collectionId, Action<List<Library>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getCollectionLibraries");
            form.AddField("collectionId", collectionId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.libraries);
            }, onFailure);
        }

        public void GetCollections(Action<List<Collection>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getCollections");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.collections);
            }, onFailure);
        }

        public void GetCourseDescription(string courseId, Action<string> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getCourseDescription");
            form.AddField("courseId", courseId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.description);
            }, onFailure);
        }

        /// <summary>
        /// Sub-courses share the course description endpoint, so this just forwards its arguments
        /// to GetCourseDescription.
        /// </summary>
        public void GetSubCourseDescription(string courseId, Action<string> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            GetCourseDescription(courseId, onSuccess, onFailure);
        }

        public void GetLibraryDescription(string libraryId, Action<string> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getLibraryDescription");
            form.AddField("libraryId", libraryId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.description);
            }, onFailure);
        }

        /// <summary>
        /// Unlike its neighbours, this request omits the app marker field, and the search term is
        /// sent as given.
        /// </summary>
        public void GetSearchResults(string searchTerm, Action<List<MatchingCourse>> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;

            WWWForm form = new WWWForm();
            form.AddField("func", "getMatchingCourses");
            form.AddField("searchTerm", searchTerm);

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.matchingCourses);
            }, onFailure);
        }

        public void GetPackageDescription(string packageId, Action<string> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + COURSES_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getPackageDescription");
            form.AddField("packageId", packageId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.description);
            }, onFailure);
        }

        /// <summary>
        /// Works out quiz availability from content details and passes (hasQuiz, hasGrade) to
        /// onSuccess. A quiz counts only when details exist, it is not hidden, and its button text
        /// is not exactly "Reference". Example: quiz_hidden false, text "Quiz" and has-grade true
        /// give (true, true); the same with text "Reference" gives (false, false).
        /// </summary>
        public void CheckForQuiz(string courseId, string contentId, Action<bool, bool> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            GetContentDetails(courseId, contentId, (toc, contentInfo) =>
            {
                if (onSuccess != null)
                {
                    if (contentInfo != null && !contentInfo.quiz_hidden && contentInfo.quiz_button_text != "Reference")
                    {
                        if (contentInfo.quiz_button_has_grade)
                            onSuccess(true, true);
                        else
                            onSuccess(true, false);
                    }
                    else
                        onSuccess(false, false);
                }
            }, onFailure);
        }

        /// <summary>
        /// Prepares the server session for a quiz without starting it, and returns the verb, start
        /// message and question count. Course-level types send the course id and content-level
        /// types send the content id. Any other quizType adds neither the func field nor an id, so
        /// only the common fields below are posted.
        /// </summary>
        public void SetSessionQuizData(string courseId, string contentId, string quizType, Action<string, string, int> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + TAKE_ASSESSMENT_URL;

            WWWForm form = new WWWForm();
            switch (quizType)
            {
                case "eAssessment":
                case "eAssessment Express":
                case "Reassessment":
                case "Reassessment Express":
                    // The assessment and reassessment types, including Express variants, identify
                    // the quiz by course.
                    form.AddField("func", "setSessionCourseQuizData");
                    form.AddField("courseId", courseId);
                    break;
                case "Pre-Quiz":
                case "Quiz":
                    // Pre-Quiz and Quiz are content-level and identify the quiz by content.
                    form.AddField("func", "setSessionContentQuizData");
                    form.AddField("contentId", contentId);
                    break;
            }

            // startAssessment is sent empty here; BeginContentQuizRecording sends "1" to the same
            // endpoint to start the quiz.
            form.AddField("setSessionQuizData", "1");
            form.AddField("quizType", quizType);
            form.AddField("startAssessment", "");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.verb, response.startMsg, response.totalQuestions);
            }, onFailure);
        }

        /// <summary>
        /// Starts the quiz on the server with the same type switch as SetSessionQuizData, and also
        /// sends whether to reset the stored grade. The parameters take contentId before courseId,
        /// the reverse of SetSessionQuizData.
        /// </summary>
        public void BeginContentQuizRecording(string contentId, string courseId, string quizType, bool resetGrade, Action<string> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + TAKE_ASSESSMENT_URL;

            WWWForm form = new WWWForm();
            switch (quizType)
            {
                case "eAssessment":
                case "eAssessment Express":
                case "Reassessment":
                case "Reassessment Express":
                    form.AddField("func", "setSessionCourseQuizData");
                    form.AddField("courseId", courseId);
                    break;
                case "Pre-Quiz":
                case "Quiz":
                    form.AddField("func", "setSessionContentQuizData");
                    form.AddField("contentId", contentId);
                    break;
            }

            form.AddField("quizType", quizType);
            form.AddField("startAssessment", "1");
            form.AddField("resetGrade", resetGrade ? "1" : "0");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                {
                    // Any "FALSE" anywhere in the raw body overrides the parsed resp field, and
                    // onSuccess receives the literal "FALSE". Callers must test for that string,
                    // because this case does not reach onFailure.
                    if (response.rawServerResponse != null && response.rawServerResponse.Contains("FALSE"))
                        onSuccess("FALSE");
                    else
                        onSuccess(response.resp);
                }
            }, onFailure);
        }

        /// <summary>
        /// The question calls below use the app variant of the assessment script. None of them
        /// sends a course, content or quiz type, only the question id where needed.
        /// </summary>
        public void GetQuestionDetails(string questionId, Action<ZalnonexLmsResponse> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + TAKE_ASSESSMENT_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "getQuestionDetails");
            form.AddField("questionId", questionId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response);
            }, onFailure);
        }

        /// <summary>
        /// timesSubmitted goes through the int overload of AddField. onSuccess receives the
        /// server's answerSaved flag, so a false value still arrives through onSuccess.
        /// </summary>
        public void StoreQuizAnswers(string questionId, string answerId, int timesSubmitted, Action<bool> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + TAKE_ASSESSMENT_APP_URL;

            WWWForm form = new WWWForm();
            form.AddField("func", "storeQuizAnswers");
            form.AddField("questionId", questionId);
            form.AddField("answerId", answerId);
            form.AddField("timesSubmitted", timesSubmitted);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.answerSaved);
            }, onFailure);
        }

        /// <summary>
        /// Reports the answerSaved field, the same one StoreQuizAnswers reads.
        /// </summary>
        public void ResetQuestion(string questionId, Action<bool> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + TAKE_ASSESSMENT_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "resetQuestion");
            form.AddField("questionId", questionId);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.answerSaved);
            }, onFailure);
        }

        /// <summary>
        /// Posts only the func and app fields; the server's success string is passed through
        /// unchanged.
        /// </summary>
        public void SubmitAnswers(Action<string> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + TAKE_ASSESSMENT_APP_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "submitAnswers");
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response.success);
            }, onFailure);
        }

        /// <summary>
        /// Returns the whole response. Unlike the session setup methods, it sends contentId,
        /// courseId and quizType whatever the quiz type is.
        /// </summary>
        public void ReviewAssessment(string courseId, string contentId, string quizType, Action<ZalnonexLmsResponse> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + TAKE_ASSESSMENT_APP_URL;

            WWWForm form = new WWWForm();
            form.AddField("func", "reviewAssessment");
            form.AddField("contentId", contentId);
            form.AddField("courseId", courseId);
            form.AddField("quizType", quizType);
            form.AddField("app", "true");

            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess(response);
            }, onFailure);
        }

        /// <summary>
        /// The logging calls below ignore the response body: onSuccess only means no transport or
        /// server error occurred.
        /// </summary>
        public void LogModuleLaunched(string moduleName, Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LOGGING_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "logModuleLaunched");
            form.AddField("moduleName", moduleName);
            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess();
            }, onFailure);
        }

        public void LogModuleMuted(string moduleName, Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LOGGING_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "logModuleMuted");
            form.AddField("moduleName", moduleName);
            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess();
            }, onFailure);
        }

        public void LogVirtualTrainerLaunched(string virtualTrainerName, Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LOGGING_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "logVirtualTrainerLaunched");
            form.AddField("virtualTrainerName", virtualTrainerName);
            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess();
            }, onFailure);
        }

        /// <summary>
        /// This overload posts a different func name together with the extra PDF and setup details,
        /// so the server can tell the two overloads apart.
        /// </summary>
        public void LogVirtualTrainerLaunched(string virtualTrainerName, string pdfFileName, string setup, Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LOGGING_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "logVirtualTrainerLaunchedInformation");
            form.AddField("virtualTrainerName", virtualTrainerName);
            form.AddField("pdfFileName", pdfFileName);
            form.AddField("setup", setup);
            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess();
            }, onFailure);
        }

        public void LogTimeInModule(string userName, string moduleName, float increment, Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LOGGING_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "logTimeInModule");
            form.AddField("userName", userName);
            form.AddField("moduleName", moduleName);
            // Formatted with the invariant culture so the decimal separator is always a period.
            // For example, 1.5 is sent as "1.5" even where the device locale would write "1,5".
            form.AddField("increment", increment.ToString(System.Globalization.CultureInfo.InvariantCulture));
            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess();
            }, onFailure);
        }

        public void LogNamedItem(string name, Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + LOGGING_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "logNamedItem");
            form.AddField("name", name);
            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess();
            }, onFailure);
        }

        /// <summary>
        /// Posts the bookmark's four jump numbers under shorter field names, alongside the module
        /// name.
        /// </summary>
        public void SaveBookmark(BookmarkUtilities.Bookmark bookmark, string moduleName, Action onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            string url = serverUrl + PLATFORM_BOOKMARKING_URL;
            WWWForm form = new WWWForm();
            form.AddField("func", "saveBookmark");
            form.AddField("moduleName", moduleName);
            form.AddField("soa", bookmark.jumpSoaNumber);
            form.AddField("page", bookmark.jumpPageNumber);
            form.AddField("branch", bookmark.jumpBranchNumber);
            form.AddField("branch_part", bookmark.jumpBranchPartNumber);
            SendWebRequest(url, form, (response) =>
            {
                if (onSuccess != null)
                    onSuccess();
            }, onFailure);
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Orders versions with StringExtensions.CompareVersions rather than plain string
        /// comparison. It is true only when the platform version sorts strictly before the server
        /// value.
        /// </summary>
        internal static bool StringIsLessThan(string platformVersion, string phpVersion)
        {
            return StringExtensions.CompareVersions(platformVersion, phpVersion) < 0;
        }

        /// <summary>
        /// The complement of StringIsLessThan: true when the platform version is equal to or later
        /// than the server value.
        /// </summary>
        internal static bool VersionNumberCompatible(string platformVersion, string phpVersion)
        {
            return StringExtensions.CompareVersions(platformVersion, phpVersion) >= 0;
        }

        /// <summary>
        /// The single transport for every public method. It posts the form and sends the outcome to
        /// exactly one of the two callbacks, or to neither when that callback is null.
        /// </summary>
        private void SendWebRequest(string url, WWWForm form, Action<ZalnonexLmsResponse> onSuccess, Action<ZalnonexLmsError> onFailure)
        {
            IEnumerator DoSendWWWRequest()
            {
                // The using block disposes the request only after the callbacks have run. The
                // response object is built from the downloaded text before that happens.
                using (UnityWebRequest www = UnityWebRequest.Post(url, form))
                {
                    // A buffer handler keeps the whole body in memory, so downloadHandler.text can
                    // be read once the request completes.
                    www.downloadHandler = new DownloadHandlerBuffer();
                    // Yielding suspends the coroutine until the request finishes. Execution then
                    // resumes on the main thread on a later frame.
                    yield return www.SendWebRequest();

                    // The three failure results map to error categories: the host could not be
                    // reached, body handling failed, or the server returned an HTTP error status
                    // such as 404 or 500. Unity's error text becomes the message.
                    if (www.result == UnityWebRequest.Result.ConnectionError)
                    {
                        if (onFailure != null)
                            onFailure(new ZalnonexLmsError("Connection", www.error));
                    }
                    else if (www.result == UnityWebRequest.Result.DataProcessingError)
                    {
                        if (onFailure != null)
                            onFailure(new ZalnonexLmsError("Data Processing", www.error));
                    }
                    else if (www.result == UnityWebRequest.Result.ProtocolError)
                    {
                        if (onFailure != null)
                            onFailure(new ZalnonexLmsError("Protocol", www.error));
                    }
                    else
                    {
                        // Reached on success. A well-formed HTTP reply can still carry a server
                        // error, which the response object reports through hasError and error.
                        ZalnonexLmsResponse response = new ZalnonexLmsResponse(www.downloadHandler.text);
                        if (response.hasError)
                        {
                            if (onFailure != null)
                                onFailure(response.error);
                        }
                        else
                        {
                            if (onSuccess != null)
                                onSuccess(response);
                        }
                    }
                }
            }

            // StartCoroutine ties the request to this component. It cannot start while the
            // GameObject is inactive, and deactivating or destroying the object stops it, in which
            // case neither callback fires.
            StartCoroutine(DoSendWWWRequest());
        }
        #endregion
    }
}
