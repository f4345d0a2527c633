using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Zalnonex.Platform.Extensions
{
	/// <summary>
	/// Extension methods for <see cref="string"/>: display clean-up, number parsing, regular expressions and markup.
	/// </summary>
	public static partial class StringExtensions
	{
		const NumberStyles NUMBER_STYLES = NumberStyles.Float | NumberStyles.AllowThousands;
		static readonly string[] MARKUP_TAGS = { "b", "i", "u", "s", "sup", "sub", "mark" };
		const string MARK_COLOR = "#FFFF0080";

		//-------------------------------------------------------------------------------
		// Clean-up and lists
		//-------------------------------------------------------------------------------

		/// <summary>
		/// Cleans text read from XML for display: unifies line breaks, turns tabs and runs of spaces into one space,
		/// drops the spaces around line breaks and trims the ends.
		/// </summary>
		/// <param name="removeLineBreaks">Whether line breaks also become single spaces (one-line text).</param>
		public static string CleanUp(this string instance, bool removeLineBreaks = false)
		{
			if (string.IsNullOrEmpty(instance))
			{
				return "";
			}
			string result = instance.Replace("\r\n", "\n").Replace('\r', '\n').Replace('\t', ' ');
			result = Regex.Replace(result, " {2,}", " ");
			result = Regex.Replace(result, " ?\n ?", "\n");
			if (removeLineBreaks)
			{
				result = Regex.Replace(result, "\n+", " ");
			}
			return result.Trim(' ', '\n');
		}

		/// <summary>
		/// Cleans a message returned by the server for display: HTML line breaks become line breaks, other tags go,
		/// entities are decoded.
		/// </summary>
		public static string CleanUpReturnedMessage(this string instance)
		{
			if (string.IsNullOrEmpty(instance))
			{
				return "";
			}
			string result = Regex.Replace(instance, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
			return WebUtility.HtmlDecode(result.StripHtml()).CleanUp();
		}

		/// <summary>
		/// Trims user input that is sent to the server and removes control characters from it.
		/// </summary>
		public static string Sanitize(this string instance)
		{
			if (instance == null)
			{
				return "";
			}
			return Regex.Replace(instance, @"[\x00-\x1F\x7F]", "").Trim();
		}

		/// <summary>
		/// Removes HTML tags.
		/// </summary>
		public static string StripHtml(this string instance)
		{
			return instance == null ? "" : Regex.Replace(instance, "<[^>]*>", "");
		}

		/// <summary>
		/// Appends an item to a list held in a string; empty items are skipped and the separator only stands between items.
		/// </summary>
		public static string AppendToItemList(this string instance, string item, string separator)
		{
			if (string.IsNullOrEmpty(item))
			{
				return instance ?? "";
			}
			if (string.IsNullOrEmpty(instance))
			{
				return item;
			}
			return instance + separator + item;
		}

		/// <summary>
		/// Joins a value to this string with the separator between them; empty parts are skipped.
		/// </summary>
		public static string Join(this string instance, string value, string separator)
		{
			return instance.AppendToItemList(value, separator);
		}

		/// <summary>
		/// Joins two values to this string with the separator between them; empty parts are skipped.
		/// </summary>
		public static string Join(this string instance, string value1, string value2, string separator)
		{
			return instance.Join(value1, separator).Join(value2, separator);
		}

		/// <summary>
		/// Splits a comma delimited list into its trimmed, non-empty items.
		/// </summary>
		public static string[] SplitCommaDelimitedList(this string instance)
		{
			if (string.IsNullOrEmpty(instance))
			{
				return new string[0];
			}
			return instance.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		}

		/// <summary>
		/// Replaces the answer blank (a run of underscores) with the given text.
		/// </summary>
		public static string ReplaceAnswerBlank(this string instance, string replacement)
		{
			return Regex.Replace(instance ?? "", "_{3,}", match => replacement ?? "");
		}

		/// <summary>
		/// The character at the given index as a string, or "" outside the string.
		/// </summary>
		public static string CharAt(this string instance, int index)
		{
			if (instance == null || index < 0 || index >= instance.Length)
			{
				return "";
			}
			return instance[index].ToString();
		}

		/// <summary>
		/// The number of non-overlapping occurrences of a substring.
		/// </summary>
		public static int Count(this string instance, string value)
		{
			if (string.IsNullOrEmpty(instance) || string.IsNullOrEmpty(value))
			{
				return 0;
			}
			int count = 0;
			for (int index = instance.IndexOf(value, StringComparison.Ordinal); index != -1; index = instance.IndexOf(value, index + value.Length, StringComparison.Ordinal))
			{
				count++;
			}
			return count;
		}

		/// <summary>
		/// Removes double quotes around the string.
		/// </summary>
		public static string TrimQuotes(this string instance)
		{
			return instance == null ? "" : instance.Trim('"');
		}

		//-------------------------------------------------------------------------------
		// Numbers and colours
		//-------------------------------------------------------------------------------

		/// <summary>
		/// Whether the string is not a number ("" and "NaN" are not numbers).
		/// </summary>
		public static bool IsNaN(this string instance)
		{
			return double.IsNaN(instance.ToDouble());
		}

		/// <summary>
		/// The number in the string ("." decimal point, "," thousands), or <see cref="double.NaN"/>.
		/// </summary>
		public static double ToDouble(this string instance)
		{
			double value;
			if (instance != null && double.TryParse(instance, NUMBER_STYLES, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return double.NaN;
		}

		public static float ToFloat(this string instance)
		{
			return (float)instance.ToDouble();
		}

		/// <summary>
		/// The number in the string without its fraction, or 0 when it is not a number.
		/// </summary>
		public static int ToInt(this string instance)
		{
			double value = instance.ToDouble();
			if (double.IsNaN(value))
			{
				return 0;
			}
			return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Truncate(value)));
		}

		/// <summary>
		/// A number is true when it is not 0; otherwise "true" (any case) is true.
		/// </summary>
		public static bool ToBool(this string instance)
		{
			double value = instance.ToDouble();
			if (!double.IsNaN(value))
			{
				return value != 0;
			}
			return instance != null && instance.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A length such as "2em", "12px" or "12" in pixels for the given font size.
		/// </summary>
		public static float ToPixelValue(this string instance, float fontSize)
		{
			string value = (instance ?? "").Trim().ToLowerInvariant();
			if (value.EndsWith("em"))
			{
				return value.Substring(0, value.Length - 2).ToFloat() * fontSize;
			}
			if (value.EndsWith("px"))
			{
				value = value.Substring(0, value.Length - 2);
			}
			float pixels = value.ToFloat();
			return float.IsNaN(pixels) ? 0f : pixels;
		}

		/// <summary>
		/// A colour from "0xRRGGBB", "#RRGGBB" or "0xRRGGBBAA".
		/// </summary>
		public static Color ToColor(this string instance)
		{
			return new Color().SetFromRgb(instance ?? "");
		}

		/// <summary>
		/// The decimal character of the language whose code this is.
		/// </summary>
		public static string GetDecimalCharacter(this string instance)
		{
			return DoubleExtensions.GetDecimalCharacter(instance);
		}

		/// <summary>
		/// Compares dotted version numbers part by part, numerically ("1.10" &gt; "1.9"); missing parts count as 0.
		/// </summary>
		/// <returns>-1, 0 or 1.</returns>
		public static int CompareVersions(string versionA, string versionB)
		{
			string[] partsA = (versionA ?? "").Trim().Split('.');
			string[] partsB = (versionB ?? "").Trim().Split('.');
			for (int i = 0; i < Math.Max(partsA.Length, partsB.Length); i++)
			{
				string partA = i < partsA.Length ? partsA[i] : "";
				string partB = i < partsB.Length ? partsB[i] : "";
				string digitsA = Regex.Match(partA, @"^\d*").Value;
				string digitsB = Regex.Match(partB, @"^\d*").Value;
				int result = decimal.Parse("0" + digitsA).CompareTo(decimal.Parse("0" + digitsB));
				if (result == 0)
				{
					result = string.CompareOrdinal(partA.Substring(digitsA.Length), partB.Substring(digitsB.Length));
				}
				if (result != 0)
				{
					return Math.Sign(result);
				}
			}
			return 0;
		}

		//-------------------------------------------------------------------------------
		// Regular expressions and matching
		//-------------------------------------------------------------------------------

		/// <summary>
		/// Replaces every match of the pattern.
		/// </summary>
		/// <param name="caseSensitive">Whether letter case must match.</param>
		/// <param name="multiline">Whether ^ and $ match at line breaks.</param>
		public static string ReplaceRegex(this string instance, string pattern, string replacement, bool caseSensitive = true, bool multiline = false)
		{
			return Regex.Replace(instance ?? "", pattern, replacement, GetRegexOptions(caseSensitive, multiline));
		}

		public static bool IsMatchRegex(this string instance, string pattern, bool caseSensitive = true, bool multiline = false)
		{
			return instance != null && Regex.IsMatch(instance, pattern, GetRegexOptions(caseSensitive, multiline));
		}

		/// <summary>
		/// Splits at the matches of the pattern; captured groups stay in the result.
		/// </summary>
		public static string[] SplitRegex(this string instance, string pattern)
		{
			return Regex.Split(instance ?? "", pattern);
		}

		/// <summary>
		/// Whether the filter's characters appear in this string in order, ignoring case.
		/// </summary>
		public static bool IsMatchFuzzy(this string instance, string filter)
		{
			if (instance == null || filter == null)
			{
				return false;
			}
			int position = 0;
			foreach (char c in filter.ToLowerInvariant())
			{
				position = instance.ToLowerInvariant().IndexOf(c, position);
				if (position == -1)
				{
					return false;
				}
				position++;
			}
			return true;
		}

		static RegexOptions GetRegexOptions(bool caseSensitive, bool multiline)
		{
			return (caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase) | (multiline ? RegexOptions.Multiline : RegexOptions.None);
		}

		//-------------------------------------------------------------------------------
		// Encodings
		//-------------------------------------------------------------------------------

		/// <summary>
		/// URL unescaping as in ActionScript: "%XX" and "%uXXXX" become the character with that code ("+" stays).
		/// </summary>
		public static string Unescape(this string instance)
		{
			if (string.IsNullOrEmpty(instance))
			{
				return "";
			}
			return Regex.Replace(instance, "%u([0-9A-Fa-f]{4})|%([0-9A-Fa-f]{2})", match =>
				((char)int.Parse(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value, NumberStyles.HexNumber)).ToString());
		}

		/// <summary>
		/// Reads the characters of this string as the bytes of UTF-8 text; a string that is not UTF-8 is returned unchanged.
		/// </summary>
		public static string FromUtf8(this string instance)
		{
			if (string.IsNullOrEmpty(instance))
			{
				return "";
			}
			byte[] bytes = new byte[instance.Length];
			for (int i = 0; i < instance.Length; i++)
			{
				if (instance[i] > 0xFF)
				{
					return instance;
				}
				bytes[i] = (byte)instance[i];
			}
			try
			{
				return new UTF8Encoding(false, true).GetString(bytes);
			}
			catch (DecoderFallbackException)
			{
				return instance;
			}
		}

		//-------------------------------------------------------------------------------
		// Markup and types
		//-------------------------------------------------------------------------------

		/// <summary>
		/// Wraps the string in a TextMesh Pro link with the given id.
		/// </summary>
		public static string MakeLink(this string instance, string id)
		{
			return "<link=\"" + id + "\">" + instance + "</link>";
		}

		/// <summary>
		/// Turns the text markup into TextMesh Pro rich text: "[text](url)" becomes an underlined link, and
		/// [b], [i], [u], [s], [sup], [sub], [mark] with their closing tags become the matching tags.
		/// </summary>
		public static string ConvertMarkdown(this string instance)
		{
			if (string.IsNullOrEmpty(instance))
			{
				return "";
			}
			string result = Regex.Replace(instance, @"\[([^\[\]]+)\]\(([^()\s]+)\)", match => ("<u>" + match.Groups[1].Value + "</u>").MakeLink(match.Groups[2].Value));
			foreach (string tag in MARKUP_TAGS)
			{
				result = result.Replace("[" + tag + "]", tag == "mark" ? "<mark=" + MARK_COLOR + ">" : "<" + tag + ">").Replace("[/" + tag + "]", "</" + tag + ">");
			}
			return result;
		}

		/// <summary>
		/// Whether the text holds a markdown hyperlink "[text](url)".
		/// </summary>
		public static bool HasHyperlinkMarkdown(this string instance)
		{
			return instance.IsMatchRegex(@"\[[^\[\]]+\]\([^()\s]+\)");
		}

		/// <summary>
		/// Whether a link id is a web address.
		/// </summary>
		public static bool IsUrlHyperlink(this string instance)
		{
			return instance.IsMatchRegex(@"^(https?://|www\.)", false);
		}

		/// <summary>
		/// Whether an interaction type shows its branches in zonepop popups.
		/// </summary>
		public static bool IsZonepopType(this string instance)
		{
			return instance == PageInteractionTypeValue.ZONE_POP || instance == PageInteractionTypeValue.PICFLIP_POP;
		}

		/// <summary>
		/// Whether an interaction type is a picflip.
		/// </summary>
		public static bool IsFlipType(this string instance)
		{
			return instance == PageInteractionTypeValue.PICFLIP || instance == PageInteractionTypeValue.PICFLIP_POP;
		}

		/// <summary>
		/// Whether a callout type draws its arrow and background as one shape.
		/// </summary>
		public static bool IsCalloutArrowWithDrawnBackgroundType(this string instance)
		{
			switch (instance)
			{
				case LabelsTypeValue.FLOW:
				case LabelsTypeValue.POW:
				case LabelsTypeValue.SPEECH:
				case LabelsTypeValue.TAG:
				case LabelsTypeValue.THOUGHT:
					return true;
			}
			return false;
		}
	}
}
