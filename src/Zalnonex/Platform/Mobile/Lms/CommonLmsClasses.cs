/*
 * Turns the LMS server's reply, a string of key=value pairs joined by '&', into a read-only
 * response object, and wraps error details in a small error type. ZalnonexLmsResponse parses
 * everything once, in its constructor, into private fields. After that the properties only return
 * those fields, so a field whose key never arrived keeps its default: null, false, or -1 for the
 * integer fields. A reply containing "Fatal error:" skips pair parsing entirely and fills only the
 * error fields. Callers check hasError and then read error, which builds a ZalnonexLmsError from
 * the stored error type and message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Utilities.JSON;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using UnityEngine.EventSystems;

namespace Zalnonex.Platform.Mobile.Lms
{
	#region Public class ZalnonexLmsError

	// Why arent we using the built-in error class (bool hasError, string error)?
	// The built-in version doesnt provide a way to distinguish which mechanism produced the error.

	public class ZalnonexLmsError
	{
		/// <summary>
		/// Both start as empty strings, but the public constructor can store null here; ToString
		/// treats null and empty alike.
		/// </summary>
		private string _type = "";
		private string _message = "";

		/// <summary>
		/// Private, so every instance comes from the two-argument constructor.
		/// </summary>
		private ZalnonexLmsError() {}

		/// <summary>
		/// Either argument may be null or empty; ZalnonexLmsResponse.error passes its raw fields
		/// here even when no error was parsed.
		/// </summary>
		public ZalnonexLmsError(string type, string message)
		{
			_type = type;
			_message = message;
		}

		public string type { get { return _type; } }
		public string message { get { return _message; } }

		/// <summary>
		/// Returns the most informative text available: type "Fatal" with message "x" gives "Fatal:
		/// x", type alone gives "Fatal", and message alone gives the message. With both empty it
		/// falls back to Object.ToString, which is the class's full type name.
		/// </summary>
		public override string ToString()
		{
			if ((type != null) && (type != ""))
			{
				if ((_message != null) && (_message != ""))
				{
					return (_type + ": " + _message);
				}

				return _type; // endif: message null or empty
			}
			else if ((_message != null) && (_message != ""))
			{
				return _message;
			}
			return base.ToString();
		}
	}

	#endregion // Public class ZalnonexLmsError


	#region public class ZalnonexLmsResponse

	/// <summary>
	/// Holds one parsed server reply. No member writes the fields outside parsing, so an instance
	/// does not change after construction.
	/// </summary>
	public class ZalnonexLmsResponse
	{
		/// <summary>
		/// Kept unchanged so callers can see exactly what the server sent through
		/// rawServerResponse.
		/// </summary>
		private string _rawServerResponse;

		private string _errorType;
		private string _errorMsg;
		private string _compatibilityVersioningNumber;
		private string _newestAvailableAppVersion;
		private string _appFileDownloadUrl;
		private string _loginResponse;
		private string _appLogon;
		private string _description;
		private List<CourseContent> _courseContent;
		private List<SubcourseContent> _subcourseContent;
		private bool _cat;
		private List<LibraryContent> _libraryContent;
		private List<RecentCourse> _recentCourses;
		private List<Course> _courses;
		private List<LibraryCategoryContent> _libraryCategoryContent;
		private List<PackageCategoryContent> _packageCategoryContent;
		private List<Library> _libraries;
		private List<Package> _packages;
		private List<Collection> _collections;
		private List<ContentInfo> _contentInfo;
		private string _toc;
		private List<NavOption> _nav;
		private string _navMsg;
		private List<PackageContent> _packageContent;
		private List<MatchingCourse> _matchingCourses;
		private string _passcode;
		private string _theme;
		private string _loc;
		private string _unit;
		private string _version;
		private string _edition;
		private string _lap;
		private string _xType;
		private string _soa;
		private string _page;
		private string _branch;
		private string _branchPart;
		private string _cType;
		private string _url;
		private string _id;
		private string _swf;
		private string _verb;
		private string _startMsg;
		/// <summary>
		/// The three int fields use -1 to mean the key was absent or its value was not an integer,
		/// because 0 can be a real count or status.
		/// </summary>
		private int _totalQuestions = -1;
		private string _resp;
		private string _userQuizId;
		private string _questionText;
		private List<AssessmentAnswer> _answers;
		private string _image;
		private string _answerSelected;
		private int _timesSubmitted = -1;
		private string _assessmentType;
		private bool _answerSaved;
		private string _success;
		private string _numQuestions;
		private string _correctResponses;
		private string _incorrectResponses;
		private int _status = -1;
		private string _dateTaken;
		private bool _questionInactiveMsg;
		private bool _showCorrectAnswers;
		private string _timeToComplete;
		private bool _showRetakeQuizButton;
		private List<ReviewQuestion> _reviewQuestions;
		private string _reviewObjectives;
		private string _location;
		private bool _loggedIn;
		private bool _siteMaintenanceStatus;

		/// <summary>
		/// Private, so no instance can exist without a parsed reply.
		/// </summary>
		private ZalnonexLmsResponse() {}

		/// <summary>
		/// rawServerResponse must not be null, because parsing calls Contains on it straight away.
		/// An empty string yields no usable pairs and leaves every field at its default.
		/// </summary>
		public ZalnonexLmsResponse(string rawServerResponse)
		{
			_rawServerResponse = rawServerResponse;

			ParseServerResponse();
		}

		/// <summary>
		/// Dispatches each pair by exact, case-sensitive key match. When a key appears more than
		/// once, the later pair overwrites the earlier one, except for the four keys that ignore
		/// empty values.
		/// </summary>
		private void ParseServerResponse()
		{
			// Check for and handle fatal server error
			if (_rawServerResponse.Contains("Fatal error:"))
			{
				// A fatal reply is not read as pairs at all, so no other field is set, and
				// hasError is true because the type is "Fatal".
				_errorType = "Fatal";
				// Newlines are swapped for a placeholder so the greedy leading .* can run across
				// what were separate lines. It strips everything up to the last "Fatal error:"
				// marker and the whitespace after it, and the placeholder is then turned back into
				// newlines.
				_errorMsg = _rawServerResponse.Replace("\n", "[nnn]")
					.ReplaceRegex(@"^.*Fatal error\:\s*", "")
					.Replace("[nnn]", "\n");
				UnityEngine.Debug.LogError( _errorMsg.CleanUp(true));
			}
			else
			{
				// Values are not decoded before splitting, so a literal '&' inside a value would
				// cut it into two groups.
				string[] paramGroups = _rawServerResponse.Split('&');
				foreach (string paramGroup in paramGroups)
				{
					// The lazy first group ends the key at the first '=', so "a=b=c" yields key
					// "a" and value "b=c". A group with no '=' is skipped silently, for example
					// the empty group after a trailing '&'.
					if (paramGroup.IsMatchRegex(@"^(.*?)\=(.*)$"))
					{
						string key = paramGroup.ReplaceRegex(@"^(.*?)\=(.*)$", "$1");
						string encodedValue = paramGroup.ReplaceRegex(@"^(.*?)\=(.*)$", "$2");

						if (key == "errorType")
						{
							_errorType = encodedValue.Unescape();
						}
						else if (key == "errorMsg")
						{
							// Order matters: URL-style unescaping runs first, then surrounding
							// quotes are removed, and FromUtf8 is applied last to the unquoted
							// text.
							_errorMsg = encodedValue.Unescape().TrimQuotes().FromUtf8();
						}
						else if (key == "compatibilityVersioningNumber")
						{
							_compatibilityVersioningNumber = encodedValue.Unescape();
						}
						else if (key == "newestAvailableAppVersion")
						{
							_newestAvailableAppVersion = encodedValue.Unescape().TrimQuotes();
						}
						else if (key == "appFileDownloadUrl")
						{
							_appFileDownloadUrl = encodedValue.Unescape();
						}
						else if (key == "loginResponse")
						{
							_loginResponse = encodedValue.Unescape();
						}
						else if (key == "appLogon")
						{
							_appLogon = encodedValue.Unescape();
						}
						else if (key == "description")
						{
							_description = encodedValue.Unescape().TrimQuotes().FromUtf8();
						}
						else if (key == "courseContent")
						{
							if (encodedValue.Contains("content_id"))
							{
								// The list type is chosen by whether the raw JSON contains
								// "content_id": with it the value fills courseContent, without it
								// subcourseContent. The ?. leaves the list null when the parse
								// yields null.
								_courseContent = encodedValue.ParseJson<CourseContentList>()?.courseContent;
							}
							else
							{
								_subcourseContent = encodedValue.ParseJson<SubcourseContentList>()?.courseContent;
							}
						}
						else if (key == "cat")
						{
							// Boolean keys are true only for exactly "1" after unescaping; "true",
							// "01" or an empty value all give false.
							_cat = encodedValue.Unescape() == "1";
						}
						else if (key == "libraryContent")
						{
							// JSON-valued keys go to the parser without Unescape, unlike the plain
							// string keys.
							_libraryContent = encodedValue.ParseJson<LibraryContentList>()?.libraryContent;
						}
						else if (key == "libraryCategoryContent")
						{
							// This key and packageCategoryContent arrive as a bare JSON array, so
							// they use ParseJsonArray instead of a wrapper list type.
							_libraryCategoryContent = encodedValue.ParseJsonArray<LibraryCategoryContent>();
						}
						else if (key == "courses")
						{
							// The "courses" key carries several payload shapes. The wrapping
							// object's first property name, matched as a literal prefix with no
							// whitespace, selects which list is filled. A value starting with
							// anything else sets nothing and is not logged.
							if (encodedValue.StartsWith("{\"recentCourses\""))
							{
								_recentCourses = encodedValue.ParseJson<RecentCourseList>()?.recentCourses;
							}
							else if (encodedValue.StartsWith("{\"libraries\""))
							{
								_libraries = encodedValue.ParseJson<LibraryList>()?.libraries;
							}
							else if (encodedValue.StartsWith("{\"courses\""))
							{
								_courses = encodedValue.ParseJson<CoursesList>()?.courses;
							}
							else if (encodedValue.StartsWith("{\"packages\""))
							{
								_packages = encodedValue.ParseJson<PackageList>()?.packages;
							}
							else if (encodedValue.StartsWith("{\"collections\""))
							{
								_collections = encodedValue.ParseJson<CollectionsList>()?.collections;
							}
							else if (encodedValue.StartsWith("{\"matchingCourses\""))
							{
								_matchingCourses = encodedValue.ParseJson<MatchingCourseList>()?.matchingCourses;
							}
						}
						else if (key == "contentInfo")
						{
							_contentInfo = encodedValue.ParseJson<ContentInfoList>()?.contentInfo;
						}
						else if (key == "toc")
						{
							_toc = encodedValue.Unescape();
						}
						else if (key == "nav")
						{
							_nav = encodedValue.ParseJson<NavOptionList>()?.nav;
						}
						else if (key == "navMsg")
						{
							_navMsg = encodedValue.Unescape();
						}
						else if (key == "packageContent")
						{
							_packageContent = encodedValue.ParseJson<PackageContentList>()?.packageContent;
						}
						else if (key == "packageCategoryContent")
						{
							_packageCategoryContent = encodedValue.ParseJsonArray<PackageCategoryContent>();
						}
						else if (key == "passcode")
						{
							_passcode = encodedValue.Unescape();
						}
						else if (key == "theme")
						{
							_theme = encodedValue.Unescape();
						}
						else if (key == "loc")
						{
							_loc = encodedValue.Unescape();
						}
						else if (key == "cType")
						{
							_cType = encodedValue.Unescape();
						}
						else if (key == "unit")
						{
							_unit = encodedValue.Unescape();
						}
						else if (key == "version")
						{
							_version = encodedValue.Unescape();
						}
						else if (key == "edition")
						{
							_edition = encodedValue.Unescape();
						}
						else if (key == "lap")
						{
							_lap = encodedValue.Unescape();
						}
						else if (key == "xType")
						{
							_xType = encodedValue.Unescape();
						}
						else if (key == "soa")
						{
							// For soa, page, branch and branchPart an empty value is ignored. The
							// field then stays null, or keeps a value from an earlier pair,
							// instead of becoming an empty string.
							if (encodedValue != "")
							{
								_soa = encodedValue.Unescape();
							}
						}
						else if (key == "page")
						{
							if (encodedValue != "")
							{
								_page = encodedValue.Unescape();
							}
						}
						else if (key == "branch")
						{
							if (encodedValue != "")
							{
								_branch = encodedValue.Unescape();
							}
						}
						else if (key == "branchPart")
						{
							if (encodedValue != "")
							{
								_branchPart = encodedValue.Unescape();
							}
						}
						else if (key == "id")
						{
							_id = encodedValue.Unescape();
						}
						else if (key == "swf")
						{
							_swf = encodedValue.Unescape();
						}
						else if (key == "url")
						{
							_url = encodedValue.Unescape();
						}
						else if (key == "verb")
						{
							_verb = encodedValue.Unescape();
						}
						else if (key == "startMsg")
						{
							_startMsg = encodedValue.Unescape();
						}
						else if (key == "totalQuestions")
						{
							// TryParse writes 0 on failure, so the field is reset to keep -1 as
							// the unreadable marker: "12" gives 12, "abc" gives -1.
							if (!int.TryParse(encodedValue.Unescape(), out _totalQuestions))
							{
								_totalQuestions = -1;
							}
						}
						else if (key == "resp")
						{
							_resp = encodedValue.Unescape();
						}
						else if (key == "user_quiz_id")
						{
							_userQuizId = encodedValue.Unescape();
						}
						else if (key == "questionText")
						{
							_questionText = encodedValue.Unescape();
						}
						else if (key == "answers")
						{
							_answers = encodedValue.ParseJsonArray<AssessmentAnswer>();
						}
						else if (key == "image")
						{
							_image = encodedValue.Unescape().TrimQuotes().FromUtf8();
						}
						else if (key == "answerSelected")
						{
							_answerSelected = encodedValue.Unescape();
						}
						else if (key == "timesSubmitted")
						{
							if (!int.TryParse(encodedValue.Unescape(), out _timesSubmitted))
							{
								_timesSubmitted = -1;
							}
						}
						else if (key == "assessmentType")
						{
							_assessmentType = encodedValue.Unescape();
						}
						else if (key == "answerSaved")
						{
							_answerSaved = encodedValue.Unescape() == "1";
						}
						else if (key == "success")
						{
							_success = encodedValue.Unescape();
						}
						else if (key == "num_questions")
						{
							_numQuestions = encodedValue.Unescape();
						}
						else if (key == "correct_responses")
						{
							_correctResponses = encodedValue.Unescape();
						}
						else if (key == "incorrect_responses")
						{
							_incorrectResponses = encodedValue.Unescape();
						}
						else if (key == "status")
						{
							if (!int.TryParse(encodedValue.Unescape(), out _status))
							{
								_status = -1;
							}
						}
						else if (key == "date_taken")
						{
							_dateTaken = encodedValue.Unescape();
						}
						else if (key == "question_inactive_msg")
						{
							_questionInactiveMsg = (encodedValue.Unescape() == "1");
						}
						else if (key == "show_correct_answers")
						{
							_showCorrectAnswers = (encodedValue.Unescape() == "1");
						}
						else if (key == "time_to_complete")
						{
							_timeToComplete = encodedValue.Unescape();
						}
						else if (key == "show_retake_quiz_button")
						{
							_showRetakeQuizButton = (encodedValue.Unescape() == "1");
						}
						else if (key == "reviewQuestions")
						{
							_reviewQuestions = encodedValue.ParseJsonArray<ReviewQuestion>();
						}
						else if (key == "review_objectives")
						{
							// Make text display properly
							_reviewObjectives = encodedValue.Unescape().TrimQuotes().FromUtf8()
								.Replace("<textformat blockindent=\\\"400\\\">", "<pos=350>")
								.Replace("<\\/textformat>", "</pos>")
								.Replace("\\t", "")
								.Replace("<br><br>", "\n");
						}
						else if (key == "location")
						{
							_location = encodedValue.Unescape();
						}
						else if (key == "loginStatus")
						{
							// The server key is loginStatus, but it is stored and exposed as
							// loggedIn.
							_loggedIn = (encodedValue.Unescape() == "1");
						}
						else if (key == "siteMaintenanceStatus")
						{
							_siteMaintenanceStatus = (encodedValue.Unescape() == "1");
						}
						else
						{
							// Unknown keys are only logged, and parsing continues with the next
							// pair.
							UnityEngine.Debug.LogError("Unhandled parameter: " + key.Unescape());
						}
					}	
				}
			}
		}

		#region public properties

		/// <summary>
		/// Each property returns its parsed field as is, and list properties hand out the stored
		/// list itself. A property whose key was absent returns null, false or -1.
		/// </summary>
		public string compatibilityVersioningNumber
		{
			get { return _compatibilityVersioningNumber; }
		}

		public string newestAvailableAppVersion
		{
			get { return _newestAvailableAppVersion; }
		}

		public string appFileDownloadUrl
		{
			get { return _appFileDownloadUrl; }
		}

		public string loginResponse
		{
			get { return _loginResponse; }
		}

		public string description
		{
			get { return _description; }
		}

		public List<CourseContent> courseContent
		{
			get { return _courseContent; } 
		}

		public List<SubcourseContent> subcourseContent
		{
			get { return _subcourseContent; } 
		}
			
		public List<LibraryContent> libraryContent
		{
			get { return _libraryContent; }
		}

		public List<RecentCourse> recentCourses
		{
			get { return _recentCourses; }
		}

		public List<Course> courses
		{
			get { return _courses; }
		}

		public List<Library> libraries
		{
			get { return _libraries; }
		}

		public List<Package> packages
		{
			get { return _packages; }
		}

		public List<Collection> collections
		{
			get { return _collections; }
		}

		public List<LibraryCategoryContent> libraryCategoryContent
		{
			get { return _libraryCategoryContent; }
		}

		public List<PackageCategoryContent> packageCategoryContent
		{
			get { return _packageCategoryContent; }
		}

		public List<ContentInfo> contentInfo
		{
			get { return _contentInfo; }
		}

		public string toc
		{
			get { return _toc; }
		}

		public List<NavOption> nav
		{
			get { return _nav; } 
		}

		public string navMsg
		{
			get { return _navMsg; } 
		}

		public List<PackageContent> packageContent
		{
			get { return _packageContent; }
		}

		public List<MatchingCourse> matchingCourses
		{
			get { return _matchingCourses; }
		}

		public string passcode
		{
			get { return _passcode; }
		}

		public string theme
		{
			get { return _theme; }
		}

		public string unit
		{
			get { return _unit; }
		}

		public string version
		{
			get { return _version; }
		}

		public string edition
		{
			get { return _edition; }
		}

		public string lap
		{
			get { return _lap; }
		}

		public string xType
		{
			get { return _xType; }
		}

		public string soa
		{
			get { return _soa; }
		}

		public string page
		{
			get { return _page; }
		}

		public string branch
		{
			get { return _branch; }
		}

		public string branchPart
		{
			get { return _branchPart; }
		}

		public string cType
		{
			get { return _cType; }
		}

		public string loc
		{
			get { return _loc; }
		}

		public string url
		{
			get { return _url; }
		}

		public string verb
		{
			get { return _verb; }
		}

		public string startMsg
		{
			get { return _startMsg; }
		}

		public int totalQuestions
		{
			get { return _totalQuestions; }
		}

		public string resp
		{
			get { return _resp; }
		}

		public string questionText
		{
			get { return _questionText; }
		}

		public List<AssessmentAnswer> answers
		{
			get { return _answers; }
		}

		public string image
		{
			get { return _image; }
		}

		public string answerSelected
		{
			get { return _answerSelected; }
		}

		public int timesSubmitted
		{
			get { return _timesSubmitted; }
		}

		public bool answerSaved
		{
			get { return _answerSaved; }
		}

		public string success
		{
			get { return _success; }
		}

		public string numQuestions
		{
			get { return _numQuestions; }
		}

		public string correctResponses
		{
			get { return _correctResponses; }
		}

		public string incorrectResponses
		{
			get { return _incorrectResponses; }
		}

		public int status
		{
			get { return _status; }
		}

		public string dateTaken
		{
			get { return _dateTaken; }
		}

		public bool questionInactiveMsg
		{
			get { return _questionInactiveMsg; }
		}

		public bool showCorrectAnswers
		{
			get { return _showCorrectAnswers; }
		}

		public string timeToComplete
		{
			get { return _timeToComplete; }
		}

		public bool showRetakeQuizButton
		{
			get { return _showRetakeQuizButton; }
		}

		public List<ReviewQuestion> reviewQuestions
		{
			get { return _reviewQuestions; }
		}

		public string reviewObjectives
		{
			get { return _reviewObjectives; }
		}

		public string location
		{
			get { return _location; }
		}

		public bool loggedIn
		{
			get { return _loggedIn; }
		}

		public bool siteMaintenanceStatus
		{
			get { return _siteMaintenanceStatus; }
		}

		public string rawServerResponse
		{
			get { return _rawServerResponse; }
		}

		public bool hasError
		{
			// True when either the error type or the message is non-empty, so a reply that sets
			// only errorType still counts as an error.
			get { return ((_errorMsg != null) && (_errorMsg != "")) || ((_errorType != null) && (_errorType != "")); }
		}

		public ZalnonexLmsError error
		{ 
			// A new ZalnonexLmsError is built on every read, even when hasError is false. With no
			// error, that object's ToString is the type name, so check hasError first.
			get { return new ZalnonexLmsError(_errorType, _errorMsg); }
		}

		#endregion // public properties
	}

	#endregion // public class ZalnonexLmsResponse

}
