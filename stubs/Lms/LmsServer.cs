// Replacement LMS server for tests and the host (not the real Zalnonex LMS).
// This file: the HTTP listener on 127.0.0.1, session cookies, routing of the client's paths to their
// handlers (LmsServer.*.cs), the static files (/course/ from the content folder, /content/ from the data
// folder) and the `key=value&key=value` answer format that ZalnonexLmsResponse parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Zalnonex.Lms
{
	public sealed class LmsLogEntry
	{
		public LmsLogEntry(DateTime time, string user, string func, IReadOnlyDictionary<string, string> fields)
		{
			this.time = time;
			this.user = user;
			this.func = func;
			this.fields = fields;
		}

		public DateTime time { get; }
		public string user { get; }
		public string func { get; }
		public IReadOnlyDictionary<string, string> fields { get; }

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(time.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)).Append('\t').Append(user).Append('\t').Append(func);
			foreach (var field in fields) sb.Append('\t').Append(field.Key).Append('=').Append(field.Value);
			return sb.ToString();
		}
	}

	public sealed partial class LmsServer
	{
		private const string CookieName = "LMSSESSID";

		private readonly string _dataDirectory;
		private readonly string _contentDirectory;
		private readonly LmsData _data;
		private readonly object _lock = new object();
		private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
		private readonly Dictionary<string, UserState> _userStates = new Dictionary<string, UserState>(StringComparer.OrdinalIgnoreCase);
		private readonly List<LmsLogEntry> _logs = new List<LmsLogEntry>();
		private readonly string _logFile = Path.Combine(Path.GetTempPath(), "zalnonex-lms.log");
		private HttpListener _listener;
		private int _nextAttemptId = 1;

		private sealed class Session
		{
			public LmsUser user;
			public LmsQuiz quiz;
		}

		private sealed class Attempt
		{
			public int id;
			public DateTime started;
			public DateTime submitted;
			public int correct;
			public int grade;
			public readonly Dictionary<int, int> answers = new Dictionary<int, int>();
			public readonly Dictionary<int, int> timesSubmitted = new Dictionary<int, int>();
		}

		private sealed class QuizRecord
		{
			public Attempt current; // being taken
			public Attempt graded;  // the last submitted attempt, kept until a retake resets it
		}

		private sealed class UserState
		{
			public List<int> recentCourses;
			public readonly Dictionary<string, DateTime> contentStarted = new Dictionary<string, DateTime>();
			public readonly Dictionary<string, string[]> bookmarks = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
			public readonly Dictionary<string, QuizRecord> quizzes = new Dictionary<string, QuizRecord>();
		}

		public LmsServer(string dataDirectory, string contentDirectory)
		{
			_dataDirectory = Path.GetFullPath(dataDirectory);
			_contentDirectory = Path.GetFullPath(contentDirectory);
			_data = LmsData.Load(_dataDirectory);
		}

		public int port { get; private set; }

		public string url => "http://127.0.0.1:" + port + "/";

		// Every logging.php call, oldest first.
		public IReadOnlyList<LmsLogEntry> logs
		{
			get { lock (_lock) return _logs.ToArray(); }
		}

		// Listens on 127.0.0.1:port; port 0 takes a free port (read it back from `port`).
		public void Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			this.port = port;
			_listener = new HttpListener();
			_listener.Prefixes.Add(url);
			_listener.Start();
			var listener = _listener;
			new Thread(() => Listen(listener)) { IsBackground = true, Name = "LMS listener" }.Start();
		}

		public void Stop()
		{
			if (_listener == null) return;
			_listener.Close();
			_listener = null;
		}

		private void Listen(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				Task.Run(() => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			try
			{
				string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
				if (request.HttpMethod == "GET" && path.StartsWith("course/"))
				{
					ServeFile(response, _contentDirectory, path.Substring("course/".Length));
				}
				else if (request.HttpMethod == "GET" && path.StartsWith("content/"))
				{
					ServeFile(response, Path.Combine(_dataDirectory, "content"), path.Substring("content/".Length));
				}
				else
				{
					Dictionary<string, string> form = ReadForm(request);
					Reply reply;
					lock (_lock)
					{
						Session session = null;
						Cookie cookie = request.Cookies[CookieName];
						if (cookie != null) _sessions.TryGetValue(cookie.Value, out session);
						reply = Dispatch(path, form, session);
					}
					if (reply == null)
					{
						WriteText(response, 404, "text/plain", "Not found: /" + path);
					}
					else
					{
						if (reply.cookie != null) response.AppendHeader("Set-Cookie", reply.cookie);
						WriteText(response, 200, "text/html; charset=utf-8", reply.ToString());
					}
				}
			}
			catch (Exception e)
			{
				try { WriteText(response, 500, "text/plain", "Fatal error: " + e.Message); } catch (Exception) { }
			}
		}

		private Reply Dispatch(string path, Dictionary<string, string> form, Session session)
		{
			switch (path)
			{
				case "common/login_ajax.php": return Login(form, session);
				case "common/launch_content_app.php": return LaunchContent(form, session);
				case "lms/courses_app.php": return session == null ? NotLoggedIn() : Courses(form, session);
				case "lms/take_assessment.php": return session == null ? NotLoggedIn() : TakeAssessment(form, session);
				case "lms/take_assessment_app.php": return session == null ? NotLoggedIn() : TakeAssessmentApp(form, session);
				case "lms/updater_app.php": return Updater(form);
				case "lms/logging.php": return session == null ? NotLoggedIn() : Logging(form, session);
				case "lms/platform_bookmarking.php": return session == null ? NotLoggedIn() : Bookmarking(form, session);
				default: return null;
			}
		}

		//------------------------- accounts and sessions

		private Reply Login(Dictionary<string, string> form, Session session)
		{
			if (Field(form, "func") != "loginProcess") return UnknownFunction(form, "func");
			if (session != null)
			{
				foreach (var pair in _sessions)
				{
					if (pair.Value == session) { _sessions.Remove(pair.Key); break; }
				}
			}
			if (Field(form, "logout") == "true")
			{
				return new Reply { cookie = CookieName + "=; Path=/; HttpOnly; Max-Age=0; Expires=Thu, 01 Jan 1970 00:00:00 GMT" };
			}
			if (_data.settings.SiteMaintenance) return new Reply().Add("loginResponse", "error 2");
			string email = Field(form, "user_email").Trim();
			LmsUser user = _data.users.Find(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
			if (user == null || user.Password != Field(form, "user_password")) return new Reply().Add("loginResponse", "error 1");
			string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
			_sessions[token] = new Session { user = user };
			return new Reply { cookie = CookieName + "=" + token + "; Path=/; HttpOnly" }.Add("loginResponse", "TRUE");
		}

		private Reply NotLoggedIn()
		{
			return Reply.Error("Session", _data.settings.SessionExpiredMsg);
		}

		private static Reply UnknownFunction(Dictionary<string, string> form, string key)
		{
			return Reply.Error("Request", "Unknown function: " + Field(form, key));
		}

		private UserState StateOf(LmsUser user)
		{
			if (!_userStates.TryGetValue(user.Email, out UserState state))
			{
				state = new UserState { recentCourses = new List<int>(user.RecentCourses) };
				_userStates[user.Email] = state;
			}
			return state;
		}

		//------------------------- version, update and maintenance

		private Reply Updater(Dictionary<string, string> form)
		{
			switch (Field(form, "func"))
			{
				case "getNewestAppFileVersion": return new Reply().Add("newestAvailableAppVersion", _data.settings.NewestAppVersion);
				case "getAppFileDownloadUrl": return new Reply().Add("appFileDownloadUrl", _data.settings.AppDownloadUrl);
				default: return UnknownFunction(form, "func");
			}
		}

		// A location from the data: absolute as it is, relative to this server's URL otherwise.
		private string Resolve(string location)
		{
			if (string.IsNullOrEmpty(location)) return "";
			return location.Contains("://") ? location : url + location.TrimStart('/');
		}

		//------------------------- logs and bookmarks

		private Reply Logging(Dictionary<string, string> form, Session session)
		{
			string func = Field(form, "func");
			switch (func)
			{
				case "logTimeInModule":
				case "logModuleLaunched":
				case "logModuleMuted":
				case "logVirtualTrainerLaunched":
				case "logVirtualTrainerLaunchedInformation":
				case "logNamedItem":
					break;
				default:
					return UnknownFunction(form, "func");
			}
			var fields = new Dictionary<string, string>(form);
			fields.Remove("func");
			var entry = new LmsLogEntry(DateTime.UtcNow, session.user.Email, func, fields);
			_logs.Add(entry);
			try { File.AppendAllText(_logFile, entry + Environment.NewLine); } catch (IOException) { }
			return new Reply();
		}

		private Reply Bookmarking(Dictionary<string, string> form, Session session)
		{
			if (Field(form, "func") != "saveBookmark") return UnknownFunction(form, "func");
			string moduleName = Field(form, "moduleName");
			if (moduleName == "") return Reply.Error("Bookmark", "No module name was given.");
			StateOf(session.user).bookmarks[moduleName] = new[] { Field(form, "soa"), Field(form, "page"), Field(form, "branch"), Field(form, "branch_part") };
			return new Reply();
		}

		//------------------------- HTTP helpers

		private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".xml", "text/xml; charset=utf-8" }, { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" },
			{ ".svg", "image/svg+xml" }, { ".mp3", "audio/mpeg" }, { ".ogg", "audio/ogg" }, { ".html", "text/html; charset=utf-8" },
			{ ".htm", "text/html; charset=utf-8" }, { ".txt", "text/plain; charset=utf-8" }, { ".json", "application/json" },
			{ ".css", "text/css" }, { ".js", "text/javascript" }, { ".ttf", "font/ttf" }, { ".otf", "font/otf" }, { ".mp4", "video/mp4" }
		};

		private static void ServeFile(HttpListenerResponse response, string root, string relativePath)
		{
			string fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(fullRoot, relativePath));
			if (!fullPath.StartsWith(fullRoot, StringComparison.Ordinal) || !File.Exists(fullPath))
			{
				WriteText(response, 404, "text/plain", "Not found: " + relativePath);
				return;
			}
			byte[] bytes = File.ReadAllBytes(fullPath);
			response.StatusCode = 200;
			response.ContentType = ContentTypes.TryGetValue(Path.GetExtension(fullPath), out string type) ? type : "application/octet-stream";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		private static void WriteText(HttpListenerResponse response, int status, string contentType, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		// The form fields of a POST (application/x-www-form-urlencoded) and of the query string.
		private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
		{
			var form = new Dictionary<string, string>();
			ParseForm(request.Url.Query.TrimStart('?'), form);
			if (request.HasEntityBody)
			{
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) ParseForm(reader.ReadToEnd(), form);
			}
			return form;
		}

		private static void ParseForm(string text, Dictionary<string, string> form)
		{
			foreach (string part in text.Split('&'))
			{
				if (part == "") continue;
				int i = part.IndexOf('=');
				string key = i < 0 ? part : part.Substring(0, i);
				string value = i < 0 ? "" : part.Substring(i + 1);
				form[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
			}
		}

		private static string Field(Dictionary<string, string> form, string key)
		{
			return form.TryGetValue(key, out string value) ? value : "";
		}

		// An answer: scalars URL-encoded (%XX), JSON values compact and raw, with no & % + or newline in them.
		private sealed class Reply
		{
			private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = false };
			private readonly List<string> _parts = new List<string>();
			public string cookie;

			public Reply Add(string key, string value)
			{
				_parts.Add(key + "=" + Uri.EscapeDataString(value ?? ""));
				return this;
			}

			public Reply Add(string key, int value)
			{
				return Add(key, value.ToString(CultureInfo.InvariantCulture));
			}

			public Reply Json(string key, object value)
			{
				// The default encoder writes & + < > ' and non-ASCII as \uXXXX; % can only stand inside strings.
				_parts.Add(key + "=" + JsonSerializer.Serialize(value, JsonOptions).Replace("%", "\\u0025"));
				return this;
			}

			public static Reply Error(string type, string message)
			{
				return new Reply().Add("errorType", type).Add("errorMsg", message);
			}

			public override string ToString()
			{
				return string.Join("&", _parts);
			}
		}
	}
}
