// Replacement LMS server for tests and the host (not the real Zalnonex LMS).
// This file: launch_content_app.php (maintenance, launch location, compatibility, login status, the
// launch code of a content) and courses_app.php (navigation, listings, search, descriptions, content
// details), answered from data/catalogue.json and the user's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zalnonex.Lms
{
	public sealed partial class LmsServer
	{
		private Reply LaunchContent(Dictionary<string, string> form, Session session)
		{
			switch (Field(form, "f"))
			{
				case "checkSiteMaintenanceStatus":
					return new Reply().Add("siteMaintenanceStatus", _data.settings.SiteMaintenance ? "1" : "0");
				case "getWebGLLaunchLocation":
					return new Reply().Add("location", Resolve(_data.settings.WebglLaunchLocation));
				case "getCompatibilityVersioningNumber":
					return new Reply().Add("compatibilityVersioningNumber", _data.settings.CompatibilityVersion);
				case "getLoginStatus":
					return new Reply().Add("loginStatus", session != null ? "1" : "0");
				case "getFlashPlatformCode":
					return session == null ? NotLoggedIn() : FlashPlatformCode(form, session);
				default:
					return UnknownFunction(form, "f");
			}
		}

		// The launch data of a content; records the course as recent and the content as started.
		private Reply FlashPlatformCode(Dictionary<string, string> form, Session session)
		{
			LmsCourse course = _data.FindCourse(Field(form, "courseId"));
			LmsContent content = course?.Contents.Find(c => c.Id == Field(form, "contentId"));
			if (content == null) return ContentNotFound();
			UserState state = StateOf(session.user);
			state.recentCourses.Remove(course.Id);
			state.recentCourses.Insert(0, course.Id);
			if (!state.contentStarted.ContainsKey(content.Id)) state.contentStarted[content.Id] = DateTime.Now;
			state.bookmarks.TryGetValue(content.moduleName, out string[] bookmark);
			return new Reply()
				.Add("id", content.Id)
				.Add("passcode", content.Passcode)
				.Add("theme", content.Theme)
				.Add("loc", Resolve(content.Loc))
				.Add("unit", content.Unit)
				.Add("version", content.Version)
				.Add("edition", content.Edition)
				.Add("lap", content.Lap)
				.Add("xType", content.XType)
				.Add("soa", bookmark?[0] ?? "")
				.Add("page", bookmark?[1] ?? "")
				.Add("branch", bookmark?[2] ?? "")
				.Add("branchPart", bookmark?[3] ?? "")
				.Add("cType", content.Platform)
				.Add("url", Resolve(content.Url));
		}

		private Reply Courses(Dictionary<string, string> form, Session session)
		{
			LmsCatalogue catalogue = _data.catalogue;
			switch (Field(form, "func"))
			{
				case "getNavOptions":
				{
					var nav = catalogue.Nav.Select(n => new { id = n.Id, title = n.Title, type = n.Type })
						.Concat(catalogue.Collections.Select(c => new { id = c.Id.ToString(), title = c.ListTitle, type = "collection" }))
						.Where(n => session.user.NavOptions == null || session.user.NavOptions.Contains(n.id))
						.ToList();
					return new Reply().Json("nav", new { nav }).Add("navMsg", nav.Count == 0 ? _data.settings.NavMsg : "");
				}
				case "getRecentCourses":
					return new Reply().Json("courses", new { recentCourses = StateOf(session.user).recentCourses
						.Select(id => _data.FindCourse(id.ToString())).Where(c => c != null).Select(BaseCourse) });
				case "getCourses":
					return new Reply().Json("courses", new { courses = catalogue.Courses.Where(c => c.Standalone).Select(c => new
						{ id = c.Id, number = c.Number, title = c.Title, list_title = c.ListTitle, description = c.Description, group_by_unit = c.GroupByUnit }) });
				case "getPackages":
					return new Reply().Json("courses", new { packages = catalogue.Packages.Select(p => new
						{ id = p.Id, number = p.Number, title = p.Title, list_title = p.ListTitle, description = p.Description, group_by_unit = p.GroupByUnit }) });
				case "getLibraries":
					return new Reply().Json("courses", new { libraries = catalogue.Libraries.Select(Library) });
				case "getCollectionLibraries":
				{
					LmsCollection collection = catalogue.Collections.Find(c => c.Id.ToString() == Field(form, "collectionId"));
					if (collection == null) return Reply.Error("Data", "Collection not found.");
					return new Reply().Json("courses", new { libraries = collection.Libraries
						.Select(id => _data.FindLibrary(id.ToString())).Where(l => l != null).Select(Library) });
				}
				case "getCollections":
					return new Reply().Json("courses", new { collections = catalogue.Collections.Select(c => new { id = c.Id, list_title = c.ListTitle }) });
				case "getMatchingCourses":
				{
					string term = Field(form, "searchTerm").Trim();
					var found = term == "" ? new List<LmsCourse>() : catalogue.Courses.Where(c =>
						Contains(c.Title, term) || Contains(c.ListTitle, term) || Contains(c.Description, term) || Contains(c.Number, term)).ToList();
					return new Reply().Json("courses", new { matchingCourses = found.Select(BaseCourse) });
				}
				case "getCourseDescription":
				{
					LmsCourse course = _data.FindCourse(Field(form, "courseId"));
					return course == null ? CourseNotFound() : new Reply().Add("description", course.Description);
				}
				case "getLibraryDescription":
				{
					LmsGroup library = _data.FindLibrary(Field(form, "libraryId"));
					return library == null ? Reply.Error("Data", "Library not found.") : new Reply().Add("description", library.Description);
				}
				case "getPackageDescription":
				{
					LmsGroup package = _data.FindPackage(Field(form, "packageId"));
					return package == null ? Reply.Error("Data", "Package not found.") : new Reply().Add("description", package.Description);
				}
				case "getContentDetails":
					return ContentDetails(Field(form, "courseId"), Field(form, "contentId"), session);
				case "getCourseContent":
				{
					LmsCourse course = _data.FindCourse(Field(form, "courseId"));
					if (course == null) return CourseNotFound();
					return new Reply().Json("courseContent", new { courseContent = course.Contents.Select(c => new
					{
						content_id = c.Id, content_name = c.Name, content_title = c.Title, content_platform = c.Platform, icon_type = c.IconType,
						has_toc = c.HasToc, is_original_o2ed = c.IsOriginalO2ed, course_number = c.CourseNumber != "" ? c.CourseNumber : course.Number
					}) });
				}
				case "getSubCourseContent":
				{
					LmsCourse course = _data.FindCourse(Field(form, "courseId"));
					if (course == null) return CourseNotFound();
					return new Reply().Json("courseContent", new { courseContent = course.Units.Select(u => new
						{ id = course.Id + "-" + u.Number, number = u.Number, title = u.Title, list_title = u.ListTitle, description = u.Description }) });
				}
				case "getLibraryContent":
				{
					LmsGroup library = _data.FindLibrary(Field(form, "libraryId"));
					return library == null ? Reply.Error("Data", "Library not found.") : new Reply().Json("libraryContent", new { libraryContent = GroupContent(library) });
				}
				case "getPackageContent":
				{
					LmsGroup package = _data.FindPackage(Field(form, "packageId"));
					return package == null ? Reply.Error("Data", "Package not found.") : new Reply().Json("packageContent", new { packageContent = GroupContent(package) });
				}
				case "getLibraryCategoryContent":
				{
					LmsCategory category = _data.FindLibrary(Field(form, "libraryId"))?.Categories.Find(c => c.Id == Field(form, "categoryId"));
					return category == null ? Reply.Error("Data", "Category not found.") : new Reply().Json("libraryCategoryContent", CategoryCourses(category));
				}
				case "getPackageCategoryContent":
				{
					LmsCategory category = _data.FindPackage(Field(form, "packageId"))?.Categories.Find(c => c.Id == Field(form, "categoryId"));
					return category == null ? Reply.Error("Data", "Category not found.") : new Reply().Json("packageCategoryContent", CategoryCourses(category));
				}
				default:
					return UnknownFunction(form, "func");
			}
		}

		private static bool Contains(string text, string term)
		{
			return text != null && text.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private static object BaseCourse(LmsCourse c)
		{
			return new { id = c.Id, number = c.Number, title = c.Title, list_title = c.ListTitle, description = c.Description };
		}

		private static object Library(LmsGroup l)
		{
			return new { id = l.Id, number = l.Number, title = l.Title, list_title = l.ListTitle, description = l.Description, category_id = "" };
		}

		// The rows of a library or package: its categories (id "") and then its own courses.
		private List<object> GroupContent(LmsGroup group)
		{
			var rows = new List<object>();
			foreach (LmsCategory category in group.Categories)
			{
				rows.Add(new { id = "", list_title = category.Title, category_id = category.Id, group_by_unit = false });
			}
			foreach (int id in group.Courses)
			{
				LmsCourse course = _data.FindCourse(id.ToString());
				if (course != null) rows.Add(new { id = course.Id.ToString(), list_title = course.ListTitle, category_id = "", group_by_unit = course.GroupByUnit });
			}
			return rows;
		}

		private List<object> CategoryCourses(LmsCategory category)
		{
			return category.Courses.Select(id => _data.FindCourse(id.ToString())).Where(c => c != null).Select(c => (object)new
				{ id = c.Id, number = c.Number, title = c.Title, list_title = c.ListTitle, description = c.Description, category_id = category.Id }).ToList();
		}

		private Reply ContentDetails(string courseId, string contentId, Session session)
		{
			LmsCourse course = _data.FindCourse(courseId);
			LmsContent content = course?.Contents.Find(c => c.Id == contentId);
			if (content == null) return ContentNotFound();
			UserState state = StateOf(session.user);
			LmsQuiz quiz = _data.FindQuiz(courseId, contentId, "Quiz");
			LmsQuiz prequiz = _data.FindQuiz(courseId, contentId, "Pre-Quiz");
			Attempt quizGraded = GradedAttempt(state, quiz);
			Attempt prequizGraded = GradedAttempt(state, prequiz);
			LmsSettings settings = _data.settings;
			var info = new
			{
				content_id = content.Id,
				content_quiz_available = quiz != null ? "1" : "0",
				content_name = content.Name,
				content_title = content.Title,
				content_type = content.Type,
				content_platform = content.Platform,
				content_skill_pdf_available = "0",
				quiz_grade = Grade(quizGraded),
				prequiz_grade = Grade(prequizGraded),
				skill_tracking_grade = "",
				user_skill_grade_id = "",
				user_content_date_started = state.contentStarted.TryGetValue(content.Id, out DateTime started) ? started.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : "",
				quiz_id = quiz?.Id ?? "",
				prequiz_id = prequiz?.Id ?? "",
				eassessment_grade = "",
				eassessment_id = "",
				prequiz_button_has_grade = prequizGraded != null,
				quiz_button_has_grade = quizGraded != null,
				prequiz_button_grade = Grade(prequizGraded),
				quiz_button_grade = Grade(quizGraded),
				prequiz_button_text = prequizGraded != null ? settings.GradedQuizButtonText.Replace("{grade}", Grade(prequizGraded)) : settings.PrequizButtonText,
				launch_button_text = settings.LaunchButtonText,
				quiz_button_text = quizGraded != null ? settings.GradedQuizButtonText.Replace("{grade}", Grade(quizGraded)) : settings.QuizButtonText,
				prequiz_disabled = false,
				launch_disabled = content.LaunchDisabled,
				quiz_disabled = false,
				prequiz_hidden = prequiz == null,
				launch_hidden = false,
				quiz_hidden = quiz == null
			};
			string toc = string.Concat(content.Toc.Select(line => "<p>" + line + "</p>"));
			return new Reply().Add("toc", toc).Json("contentInfo", new { contentInfo = new[] { info } });
		}

		private static string Grade(Attempt attempt)
		{
			return attempt == null ? "" : attempt.grade.ToString(CultureInfo.InvariantCulture);
		}

		private Reply CourseNotFound()
		{
			return Reply.Error("Data", "Course not found.");
		}

		private Reply ContentNotFound()
		{
			return Reply.Error("Data", "Content not found.");
		}
	}
}
