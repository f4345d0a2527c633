// Replacement LMS server for tests and the host (not the real Zalnonex LMS).
// This file: the shapes of its data files (data/*.json, snake_case keys) and their loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Zalnonex.Lms
{
	internal sealed class LmsSettings
	{
		public bool SiteMaintenance { get; set; }
		public string CompatibilityVersion { get; set; } = "";
		public string NewestAppVersion { get; set; } = "";
		public string AppDownloadUrl { get; set; } = "";
		public string WebglLaunchLocation { get; set; } = "";
		public string NavMsg { get; set; } = "";
		public string SessionExpiredMsg { get; set; } = "";
		public string PrequizButtonText { get; set; } = "";
		public string LaunchButtonText { get; set; } = "";
		public string QuizButtonText { get; set; } = "";
		public string GradedQuizButtonText { get; set; } = "";
	}

	internal sealed class LmsUser
	{
		public string Email { get; set; } = "";
		public string Password { get; set; } = "";
		public string Name { get; set; } = "";
		public List<int> RecentCourses { get; set; } = new List<int>();
		public List<string> NavOptions { get; set; }
	}

	internal sealed class LmsNavOption
	{
		public string Id { get; set; } = "";
		public string Title { get; set; } = "";
		public string Type { get; set; } = "";
	}

	internal sealed class LmsCategory
	{
		public string Id { get; set; } = "";
		public string Title { get; set; } = "";
		public List<int> Courses { get; set; } = new List<int>();
	}

	internal sealed class LmsGroup // a library or a package
	{
		public int Id { get; set; }
		public string Number { get; set; } = "";
		public string Title { get; set; } = "";
		public string ListTitle { get; set; } = "";
		public string Description { get; set; } = "";
		public bool GroupByUnit { get; set; }
		public List<LmsCategory> Categories { get; set; } = new List<LmsCategory>();
		public List<int> Courses { get; set; } = new List<int>();
	}

	internal sealed class LmsCollection
	{
		public int Id { get; set; }
		public string ListTitle { get; set; } = "";
		public List<int> Libraries { get; set; } = new List<int>();
	}

	internal sealed class LmsUnit
	{
		public string Number { get; set; } = "";
		public string Title { get; set; } = "";
		public string ListTitle { get; set; } = "";
		public string Description { get; set; } = "";
	}

	internal sealed class LmsContent
	{
		public string Id { get; set; } = "";
		public string Name { get; set; } = "";
		public string Title { get; set; } = "";
		public string Type { get; set; } = "";
		public string Platform { get; set; } = "";
		public string IconType { get; set; } = "";
		public bool HasToc { get; set; }
		public bool IsOriginalO2ed { get; set; }
		public string CourseNumber { get; set; } = "";
		public List<string> Toc { get; set; } = new List<string>();
		public bool LaunchDisabled { get; set; }
		public string Theme { get; set; } = "";
		public string Unit { get; set; } = "";
		public string Version { get; set; } = "";
		public string Edition { get; set; } = "";
		public string Lap { get; set; } = "";
		public string XType { get; set; } = "";
		public string Passcode { get; set; } = "";
		public string Loc { get; set; } = "";
		public string Url { get; set; } = "";

		// The module name the player sends with bookmarks and logs (as Location.MakeModuleName builds it).
		public string moduleName
		{
			get
			{
				if (Unit == "" && Version == "" && Lap == "" && Edition == "") return "";
				string lap = Lap.Length < 2 ? "0" + Lap : Lap;
				return (XType != "" ? Unit + "-" + Version + lap + XType + "-E" + Edition
					: Unit + "-" + Version + "-E" + Edition + "-L" + lap).ToUpperInvariant();
			}
		}
	}

	internal sealed class LmsCourse
	{
		public int Id { get; set; }
		public string Number { get; set; } = "";
		public string Title { get; set; } = "";
		public string ListTitle { get; set; } = "";
		public string Description { get; set; } = "";
		public bool Standalone { get; set; }
		public bool GroupByUnit { get; set; }
		public List<LmsUnit> Units { get; set; } = new List<LmsUnit>();
		public List<LmsContent> Contents { get; set; } = new List<LmsContent>();
	}

	internal sealed class LmsCatalogue
	{
		public List<LmsNavOption> Nav { get; set; } = new List<LmsNavOption>();
		public List<LmsCollection> Collections { get; set; } = new List<LmsCollection>();
		public List<LmsGroup> Libraries { get; set; } = new List<LmsGroup>();
		public List<LmsGroup> Packages { get; set; } = new List<LmsGroup>();
		public List<LmsCourse> Courses { get; set; } = new List<LmsCourse>();
	}

	internal sealed class LmsQuestion
	{
		public string Text { get; set; } = "";
		public string Image { get; set; } = "";
		public List<string> Answers { get; set; } = new List<string>();
		public int Correct { get; set; }
		public string Note { get; set; } = "";
		public string Objective { get; set; } = "";
	}

	internal sealed class LmsQuiz
	{
		public string Id { get; set; } = "";
		public string ContentId { get; set; } = "";
		public int CourseId { get; set; }
		public string QuizType { get; set; } = "";
		public string StartMsg { get; set; } = "";
		public bool ShowCorrectAnswers { get; set; }
		public bool AllowRetake { get; set; }
		public List<LmsQuestion> Questions { get; set; } = new List<LmsQuestion>();
	}

	internal sealed class LmsData
	{
		public LmsSettings settings;
		public List<LmsUser> users;
		public LmsCatalogue catalogue;
		public List<LmsQuiz> quizzes;

		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower
		};

		public static LmsData Load(string directory)
		{
			return new LmsData
			{
				settings = Read<LmsSettings>(directory, "settings.json"),
				users = Read<List<LmsUser>>(directory, "users.json"),
				catalogue = Read<LmsCatalogue>(directory, "catalogue.json"),
				quizzes = Read<List<LmsQuiz>>(directory, "quizzes.json")
			};
		}

		private static T Read<T>(string directory, string fileName)
		{
			string path = Path.Combine(directory, fileName);
			return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options)
				?? throw new InvalidDataException(path + " is empty");
		}

		public LmsCourse FindCourse(string id) => catalogue.Courses.FirstOrDefault(c => c.Id.ToString() == id);
		public LmsGroup FindLibrary(string id) => catalogue.Libraries.FirstOrDefault(g => g.Id.ToString() == id);
		public LmsGroup FindPackage(string id) => catalogue.Packages.FirstOrDefault(g => g.Id.ToString() == id);

		public LmsQuiz FindQuiz(string courseId, string contentId, string quizType)
		{
			bool courseQuiz = !(quizType == "Quiz" || quizType == "Pre-Quiz");
			return quizzes.FirstOrDefault(q => q.QuizType == quizType
				&& (courseQuiz ? q.ContentId == "" && q.CourseId.ToString() == courseId : q.ContentId == contentId));
		}
	}
}
