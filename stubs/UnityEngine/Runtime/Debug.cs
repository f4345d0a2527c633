// Stand-in for Unity: Debug and its logger. Every log goes to Debug.unityLogger.logHandler (at first, as in Unity,
// the default handler, which writes to standard error; settable; null falls back to the default) and then to
// Application.logMessageReceived; an exception arrives there as "ExceptionType: message".
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unity's LogType also has Assert, with value 1; this stub leaves it out.
	/// </summary>
	public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

	public interface ILogHandler
	{
		void LogFormat(LogType logType, Object context, string format, params object[] args);
		void LogException(Exception exception, Object context);
	}

	public interface ILogger : ILogHandler
	{
		ILogHandler logHandler { get; set; }
	}

	public class Logger : ILogger
	{
		internal static readonly ILogHandler s_default = new DefaultLogHandler();
		ILogHandler _logHandler;

		public Logger(ILogHandler logHandler) { _logHandler = logHandler; }

		public ILogHandler logHandler { get => _logHandler; set => _logHandler = value; }

		ILogHandler Handler => _logHandler ?? s_default;

		/// <summary>
		/// Unity's Logger drops a message when logEnabled is false or filterLogType filters its
		/// type out; this one passes every message on.
		/// </summary>
		public void LogFormat(LogType logType, Object context, string format, params object[] args)
		{
			try { Handler.LogFormat(logType, context, format, args); }
			catch (Exception e) { Console.Error.WriteLine("Log handler failed: " + e); }
			string message = args == null || args.Length == 0 ? format : string.Format(format, args);
			Application.RaiseLogMessage(message, logType == LogType.Log ? "" : Environment.StackTrace, logType);
		}

		public void LogException(Exception exception, Object context)
		{
			try { Handler.LogException(exception, context); }
			catch (Exception e) { Console.Error.WriteLine("Log handler failed: " + e); }
			Application.RaiseLogMessage(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		sealed class DefaultLogHandler : ILogHandler
		{
			public void LogFormat(LogType logType, Object context, string format, params object[] args)
			{
				string message = args == null || args.Length == 0 ? format : string.Format(format, args);
				Console.Error.WriteLine(logType == LogType.Log ? message : logType + ": " + message);
			}

			public void LogException(Exception exception, Object context) => Console.Error.WriteLine("Exception: " + exception);
		}
	}

	public static partial class Debug
	{
		static readonly Logger s_logger = new Logger(Logger.s_default);

		public static ILogger unityLogger => s_logger;

		static void Write(LogType type, object message)
			=> s_logger.LogFormat(type, null, "{0}", message == null ? "Null" : message.ToString());

		public static void Log(object message) => Write(LogType.Log, message);
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogException(Exception exception) => s_logger.LogException(exception, null);
		public static void LogException(Exception exception, Object context) => s_logger.LogException(exception, context);
	}
}
