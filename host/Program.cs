// The host example: it plays Unity's part for the player and no more. It sets Application.platform from its
// command line (--platform NAME, default Android; the rest of the command line is left for the program, e.g.
// Location's launch parameters -unit demo -version aa -edition 1 -lap 1 -contentUrl DIR/), builds the scene
// (a GameObject with Main; SceneManager.LoadScene builds it again), runs frames in real time, prints the log and
// changes of the window title, and reads commands from standard input, one a line:
//   click TEXT           click the topmost visible object whose name or shown text contains TEXT
//   click X Y            click at the screen point (pixels, origin bottom left)
//   key KEYCODE [ctrl|shift|alt]...   press a key (UnityEngine.KeyCode name, e.g. Return, RightArrow)
//   type TEXT            type the text
//   drag X1 Y1 X2 Y2     drag from one point to the other
//   wait SECONDS         let the program run before the next command
//   screen               print what is on the screen
//   quit                 stop (also at the end of the input, or when the program quits)
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Zalnonex.Platform;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Host
{
	public static class Program
	{
		static readonly BlockingCollection<string> s_commands = new BlockingCollection<string>();

		public static int Main(string[] args)
		{
			// The platform is Android unless --platform names another. A trailing --platform with
			// no value is ignored, and all other arguments are left for the program.
			UnityEngine.Host.platform = RuntimePlatform.Android;
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--platform" && !Enum.TryParse(args[i + 1], out UnityEngine.Host.platform))
				{
					Console.Error.WriteLine("unknown platform " + args[i + 1] + "; one of: " + string.Join(", ", Enum.GetNames(typeof(RuntimePlatform))));
					return 2;
				}
			// Subscribed before the scene is built, so messages logged while Main starts are
			// printed too.
			Application.logMessageReceived += (condition, stackTrace, type) =>
			{
				Console.WriteLine("[" + type + "] " + condition);
				if (type == LogType.Exception) Console.WriteLine(stackTrace);
			};
			// Standard input is read on its own thread so a blocking ReadLine never stalls frames.
			// As a background thread it does not keep the process alive, and CompleteAdding at the
			// end of input lets the loop finish.
			new Thread(() =>
			{
				for (string line; (line = Console.ReadLine()) != null;) s_commands.Add(line);
				s_commands.CompleteAdding();
			}) { IsBackground = true }.Start();

			// Kept so SceneManager.LoadScene can build the scene again; it is called here once for
			// the first scene.
			UnityEngine.Host.sceneBuilder = () => new GameObject("Main").AddComponent<Main>();
			UnityEngine.Host.sceneBuilder();

			var clock = Stopwatch.StartNew();
			double last = 0, busyUntil = 0;
			string title = null;
			while (!UnityEngine.Host.quitRequested)
			{
				double now = clock.Elapsed.TotalSeconds;
				// The frame time is held between 1 ms and 1/3 s, so after a 2 s stall the frame
				// sees 0.333 s.
				UnityEngine.Host.Frame((float)Math.Min(Math.Max(now - last, 0.001), 1.0 / 3.0));
				last = now;
				title = PrintTitleChange(title);
				if (now >= busyUntil)
				{
					// A command is taken only after the previous command's delay has passed. The
					// loop ends once input is closed and no command is left.
					if (s_commands.TryTake(out string command)) busyUntil = now + Run(command.Trim());
					else if (s_commands.IsCompleted) break;
				}
				// Paces frames to about 60 per second. A frame that ends 5 ms after it began
				// sleeps about 11.7 ms, and a slower one does not sleep.
				Thread.Sleep(Math.Max(0, (int)((last + 1.0 / 60.0 - clock.Elapsed.TotalSeconds) * 1000)));
			}
			return 0;
		}

		// Runs one command; returns the seconds to let the program run before the next.
		static double Run(string command)
		{
			string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// Everything after the first space, with inner spaces kept, for click TEXT, type and
			// wait.
			string rest = words.Length > 1 ? command.Substring(command.IndexOf(' ') + 1).Trim() : "";
			try
			{
				switch (words.Length == 0 ? "" : words[0])
				{
					case "": return 0;
					case "click":
						// Exactly two numbers click a point, so text that reads as two numbers
						// cannot be clicked by name.
						if (words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) UnityEngine.Host.Click(new Vector2(x, y));
						else UnityEngine.Host.Click(Find(rest));
						return 0.2;
					case "key":
						EventModifiers modifiers = EventModifiers.None;
						for (int i = 2; i < words.Length; i++) modifiers |= words[i] == "ctrl" ? EventModifiers.Control : words[i] == "shift" ? EventModifiers.Shift : words[i] == "alt" ? EventModifiers.Alt : throw new ArgumentException("modifier: ctrl, shift or alt");
						UnityEngine.Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true), modifiers);
						return 0.2;
					case "type": UnityEngine.Host.Type(rest); return 0.2;
					case "drag":
						float F(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
						UnityEngine.Host.Drag(new Vector2(F(1), F(2)), new Vector2(F(3), F(4)));
						return 0.3;
					case "wait": return double.Parse(rest, CultureInfo.InvariantCulture);
					case "screen": Console.Write(UnityEngine.Host.DescribeScreen()); return 0;
					case "quit": UnityEngine.Host.quitRequested = true; return 0;
					default: Console.WriteLine("? commands: click TEXT | click X Y | key KEYCODE [ctrl|shift|alt] | type TEXT | drag X1 Y1 X2 Y2 | wait SECONDS | screen | quit"); return 0;
				}
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
			{
				// Bad input is reported and the command is skipped with no delay. Other exception
				// types are not caught.
				Console.WriteLine("? " + command + ": " + e.Message);
				return 0;
			}
		}

		// The centre of the topmost visible object (the last in draw order) whose line on the screen contains the text.
		static Vector2 Find(string text)
		{
			Vector2? found = null;
			foreach (string line in UnityEngine.Host.DescribeScreen().Split('\n'))
			{
				// A line reads NAME (X, Y, W, H) TEXT. The centre of (10, 20, 100, 40) is (60,
				// 40). Later matches replace earlier ones, so the last, topmost, wins.
				Match m = Regex.Match(line, @"^(.*?) \(([-\d]+), ([-\d]+), (\d+), (\d+)\)(.*)$");
				if (m.Success && (m.Groups[1].Value.Contains(text) || m.Groups[6].Value.Contains(text)))
				{
					float G(int i) => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
					found = new Vector2(G(2) + G(4) / 2, G(3) + G(5) / 2);
				}
			}
			return found ?? throw new ArgumentException("nothing on the screen shows \"" + text + "\"");
		}

		/// <summary>
		/// Prints the title when it differs from the last one seen. With no WindowModifier the last
		/// title is kept.
		/// </summary>
		static string PrintTitleChange(string title)
		{
			WindowModifier[] modifiers = UnityEngine.Object.FindObjectsByType<WindowModifier>(FindObjectsSortMode.None);
			if (modifiers.Length == 0) return title;
			string now = modifiers[0].windowTitle + modifiers[0].windowTitleAdditional;
			if (now != title) Console.WriteLine("[Window title] " + now);
			return now;
		}
	}
}
