// Stand-in for Unity: Application, Screen, Time and SystemInfo. What the player's host
// decides (platform, paths, URL, version, screen size) comes from Host; Time advances by each frame's
// deltaTime in Host.Frame.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17,
	}

	public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static RuntimePlatform platform => Host.platform;
		public static string dataPath => Host.dataPath;
		public static string persistentDataPath => Host.persistentDataPath;
		public static string absoluteURL => Host.absoluteURL ?? "";
		public static string version => Host.version;
		public static string unityVersion => "6000.0 (stand-in)";
		public static string productName => "Zalnonex Platform";
		public static bool isPlaying => true;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;

		public static void Quit() => Host.quitRequested = true;

		// Opens nothing: the URL is recorded in Host.openedUrls and logged.
		public static void OpenURL(string url)
		{
			Host.openedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		static bool s_raising;

		// Logs made inside a logMessageReceived handler are not raised again.
		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			if (s_raising || logMessageReceived == null) return;
			s_raising = true;
			try
			{
				foreach (LogCallback handler in logMessageReceived.GetInvocationList())
					try { handler(condition, stackTrace, type); }
					catch (Exception e) { Console.Error.WriteLine("logMessageReceived handler failed: " + e); }
			}
			finally { s_raising = false; }
		}

		internal static void ClearLogCallbacks() => logMessageReceived = null;
	}

	public static partial class Screen
	{
		public static int width => Host.screenWidth;
		public static int height => Host.screenHeight;
		public static Rect safeArea => new Rect(0f, 0f, Host.screenWidth, Host.screenHeight);
	}

	public static partial class Time
	{
		internal static double s_time;
		static float s_deltaTime;

		public static float time => (float)s_time;
		public static float deltaTime => s_deltaTime;
		// When above 0, every frame advances the game time by 1 / captureFramerate.
		public static int captureFramerate { get; set; }

		internal static void Advance(float deltaTime)
		{
			s_deltaTime = deltaTime;
			s_time += deltaTime;
		}

		internal static void Restart()
		{
			s_time = 0;
			s_deltaTime = 0f;
			captureFramerate = 0;
		}
	}

	public static class SystemInfo
	{
		public static OperatingSystemFamily operatingSystemFamily =>
			RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OperatingSystemFamily.MacOSX :
			RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OperatingSystemFamily.Windows :
			RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
	}
}
