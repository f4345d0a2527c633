// Stand-in for Unity: PlayerPrefs, kept in Application.persistentDataPath/PlayerPrefs.txt (one "key<TAB>value"
// a line, with \\, \t, \n and \r escaped), read on first use and written on every change and on Save.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_values;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		static Dictionary<string, string> Values
		{
			get
			{
				if (s_values != null) return s_values;
				s_values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0) s_values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				return s_values;
			}
		}

		public static string GetString(string key) => Values.TryGetValue(key, out string value) ? value : "";

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
			Save();
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key)) Save();
		}

		public static void Save()
		{
			var text = new StringBuilder();
			foreach (var pair in Values) text.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
		}

		// Host.Reset: read the file again on next use (the path may have changed).
		internal static void Forget() => s_values = null;

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

		static string Unescape(string s)
		{
			var result = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { result.Append(s[i]); continue; }
				char next = s[++i];
				result.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
			}
			return result.ToString();
		}
	}
}
