using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zalnonex.Platform.Logging
{
	/// <summary>
	/// The program's log handler: hands every message on to the handler that was in place when it was made
	/// (Unity's default). It must not log through Debug itself, which would come back here.
	/// </summary>
	public class PlatformLogHandler : ILogHandler
	{
		private readonly ILogHandler _previousLogHandler;

		public PlatformLogHandler()
		{
			_previousLogHandler = Debug.unityLogger.logHandler;
		}

		public void LogFormat(LogType logType, Object context, string format, params object[] args)
		{
			_previousLogHandler?.LogFormat(logType, context, format, args);
		}

		public void LogException(Exception exception, Object context)
		{
			_previousLogHandler?.LogException(exception, context);
		}
	}
}
