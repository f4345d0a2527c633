using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Utilities
{
	/// <summary>
	/// Utility helper methods for language and localization operations
	/// </summary>
	public static class LocalizationUtilities
	{
		/// <summary>
		/// IsValidLanguageCode anchors this pattern with ^ and $, so the order of the alternatives
		/// does not change which codes match. GetLanguageCodes splits it on '|', so it must stay
		/// one flat group of plain codes.
		/// </summary>
		public const string LANGUAGE_CODES_REGEX = "(af|sq|ara|arb|arg|ari|arj|ark|arl|arm|aro|arq|ars|art|ar|aft|are|ary|eu|be|bg|ca|zhh|zhc|zhs|zht|hr|cs|da|nlb|nl|en|ena|enc|enb|eni|enj|enn|enz|ent|eng|et|fo|fa|fi|frb|frc|frl|frm|fr|frh|gd|dea|dei|deu|de|dec|el|he|hi|hu|is|id|ga|it|itc|ja|ko|lv|lt|mk|ms|mt|no|pl|ptb|pt|rm|ro|rom|ru|rum|sz|sr|sk|sl|sb|esa|esb|esl|esc|eso|esd|ese|esv|esg|esh|esm|esn|esp|esu|esw|esr|es|esq|esx|sx|sv|svf|ta|th|ts|tn|tr|uk|ur|ve|vi|xh|ji|zu)";

		public const string ENGLISH = "en";

		static Dictionary<string, string> _lookup;

		/// <summary>
		/// Builds the code-to-name table once, before any member of the class is first used.
		/// </summary>
		static LocalizationUtilities()
		{
			_lookup = MakeLanguageNameLookup();
		}

		private static Dictionary<string, string> MakeLanguageNameLookup()
		{
			Dictionary<string, string> lookup = new Dictionary<string, string>();

			// A repeated key is not an error: its names are joined with ", ". For example, "ko"
			// maps to "Korean, Korean (Johab)".
			void Add(string key, string value)
			{
				if (!lookup.ContainsKey(key))
				{
					lookup.Add(key, value);
				}
				else
				{
					lookup[key] += ", " + value;
				}
			}

			Add("af", "Afrikaans");
			Add("sq", "Albanian");
			Add("ar", "Arabic");
			Add("ara", "Arabic (Algeria)");
			Add("arb", "Arabic (Bahrain)");
			Add("arg", "Arabic (Egypt)");
			Add("ari", "Arabic (Iraq)");
			Add("arj", "Arabic (Jordan)");
			Add("ark", "Arabic (Kuwait)");
			Add("arl", "Arabic (Lebanon)");
			Add("ary", "Arabic (Libya)");
			Add("arm", "Arabic (Morocco)");
			Add("aro", "Arabic (Oman)");
			Add("arq", "Arabic (Qatar)");
			Add("ars", "Arabic (Saudi Arabia)");
			Add("art", "Arabic (Syria)");
			Add("aft", "Arabic (Tunisia)");
			Add("are", "Arabic (U.A.E.)");
			Add("ary", "Arabic (Yemen)");
			Add("eu", "Basque");
			Add("be", "Belarusian");
			Add("bg", "Bulgarian");
			Add("ca", "Catalan");
			Add("zhh", "Chinese (Hong Kong SAR)");
			Add("zhc", "Chinese (PRC)");
			Add("zhs", "Chinese (Singapore)");
			Add("zht", "Chinese (Taiwan)");
			Add("hr", "Croatian");
			Add("cs", "Czech");
			Add("da", "Danish");
			Add("nlb", "Dutch (Belgium)");
			Add("nl", "Dutch (Standard)");
			Add("ena", "English (Australia)");
			Add("enz", "English (Belize)");
			Add("enc", "English (Canada)");
			Add("enb", "English (Caribbean)");
			Add("eni", "English (Ireland)");
			Add("enj", "English (Jamaica)");
			Add("enn", "English (New Zealand)");
			Add("enz", "English (South Africa)");
			Add("ent", "English (Trinidad)");
			Add("eng", "English (United Kingdom)");
			Add(ENGLISH, "English (United States)");
			Add("et", "Estonian");
			Add("fo", "Faeroese");
			Add("fa", "Farsi");
			Add("fi", "Finnish");
			Add("frb", "French (Belgium)");
			Add("frc", "French (Canada)");
			Add("frl", "French (Luxembourg)");
			Add("frm", "French (Moroccan)");
			Add("fr", "French (Standard)");
			Add("frh", "French (Switzerland)");
			Add("gd", "Gaelic (Scotland)");
			Add("dea", "German (Austria)");
			Add("dei", "German (Liechtenstein)");
			Add("deu", "German (Luxembourg)");
			Add("de", "German (Standard)");
			Add("dec", "German (Switzerland)");
			Add("el", "Greek");
			Add("he", "Hebrew");
			Add("hi", "Hindi");
			Add("hu", "Hungarian");
			Add("is", "Icelandic");
			Add("id", "Indonesian");
			Add("ga", "Irish");
			Add("it", "Italian (Standard)");
			Add("itc", "Italian (Switzerland)");
			Add("ja", "Japanese");
			Add("ko", "Korean");
			Add("ko", "Korean (Johab)");
			Add("lv", "Latvian");
			Add("lt", "Lithuanian");
			Add("mk", "Macedonian (FYROM)");
			Add("ms", "Malaysian");
			Add("mt", "Maltese");
			Add("no", "Norwegian (Bokmal)");
			Add("no", "Norwegian (Nynorsk)");
			Add("pl", "Polish");
			Add("ptb", "Portuguese (Brazil)");
			Add("pt", "Portuguese (Portugal)");
			Add("rm", "Rhaeto-Romanic");
			Add("ro", "Romanian");
			Add("rom", "Romanian (Republic of Moldova)");
			Add("ru", "Russian");
			Add("rum", "Russian (Republic of Moldova)");
			Add("sz", "Sami (Lappish)");
			Add("sr", "Serbian (Cyrillic)");
			Add("sr", "Serbian (Latin)");
			Add("sk", "Slovak");
			Add("sl", "Slovenian");
			Add("sb", "Sorbian");
			Add("esa", "Spanish (Argentina)");
			Add("esb", "Spanish (Bolivia)");
			Add("esl", "Spanish (Chile)");
			Add("esc", "Spanish (Colombia)");
			Add("eso", "Spanish (Costa Rica)");
			Add("esd", "Spanish (Dominican Republic)");
			Add("ese", "Spanish (Ecuador)");
			Add("esv", "Spanish (El Salvador)");
			Add("esg", "Spanish (Guatemala)");
			Add("esh", "Spanish (Honduras)");
			Add("esm", "Spanish (Mexico)");
			Add("esn", "Spanish (Nicaragua)");
			Add("esp", "Spanish (Panama)");
			Add("esu", "Spanish (Paraguay)");
			Add("esw", "Spanish (Peru)");
			Add("esr", "Spanish (Puerto Rico)");
			Add("es", "Spanish (Spain)");
			Add("esq", "Spanish (Uruguay)");
			Add("esx", "Spanish (Venezuela)");
			Add("sx", "Sutu");
			Add("sv", "Swedish");
			Add("svf", "Swedish (Finland)");
			Add("ta", "Tamil");
			Add("th", "Thai");
			Add("ts", "Tsonga");
			Add("tn", "Tswana");
			Add("tr", "Turkish");
			Add("uk", "Ukrainian");
			Add("ur", "Urdu");
			Add("ve", "Venda");
			Add("vi", "Vietnamese");
			Add("xh", "Xhosa");
			Add("ji", "Yiddish");
			Add("zu", "Zulu");

			return lookup;
		}

		/// <summary>
		/// Gets a list of all language codes
		/// </summary>
		/// <returns>A list of language codes</returns>
		public static List<string> GetLanguageCodes()
		{
			// Derived from the regex rather than the lookup table, so this list and
			// IsValidLanguageCode always agree.
			List<string> languageCodes = new List<string>(LANGUAGE_CODES_REGEX.Replace("(", "").Replace(")", "").Split('|'));
			// Sorted with the default string comparer, so callers get alphabetical order, not the
			// regex order.
			languageCodes.Sort();
			return languageCodes;
		}

		/// <summary>
		/// Gets a language code from a file name
		/// </summary>
		/// <param name="fileName">The file name in which to search for a language code</param>
		/// <returns>The string representation of a language code</returns>
		public static string GetLanguageCodeFromFileName(string fileName)
		{
			// The extension is dropped first, so "menu_fr.png" is read as "menu_fr" and yields
			// "fr".
			return GetLanguageCode(Path.GetFileNameWithoutExtension(fileName));
		}

		/// <summary>
		/// Gets a language code from a theme name
		/// </summary>
		/// <param name="themeName">The theme name in which to search for a language code</param>
		/// <returns>The string representation of a language code</returns>
		public static string GetLanguageCodeFromThemeName(string themeName)
		{
			return GetLanguageCode(themeName);
		}

		/// <summary>
		/// Falls back to "en" for null input, for text without an underscore, and for a suffix that
		/// is not a listed code. An explicit "_en" suffix therefore gives the same result as no
		/// suffix.
		/// </summary>
		private static string GetLanguageCode(string s)
		{
			if (s == null)
			{
				return ENGLISH;
			}

			if (s.LastIndexOf("_") != -1)
			{
				// Only the text after the last underscore counts, and it is lowered. For example,
				// "Intro_Main_FR" gives "fr".
				string parsed = s.Substring(s.LastIndexOf("_") + 1).ToLower();
				if (IsValidLanguageCode(parsed))
				{
					return parsed;
				}
				else
				{
					return ENGLISH;
				}
			}
			else
			{
				return ENGLISH;
			}
		}

		/// <summary>
		/// Get a language name for the given language code
		/// </summary>
		/// <param name="languageCode">Language code, such as "en"</param>
		/// <returns>The language name, such as "English"</returns>
		public static string GetLanguageName(string languageCode)
		{
			if (languageCode == null)
			{
				return null;
			}

			// Dictionary keys are compared ordinally, so lookups need the lower-case form. Null is
			// returned for any code missing from the table.
			if (_lookup.ContainsKey(languageCode))
			{
				return _lookup[languageCode];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns true if the given language code is english
		/// </summary>
		/// <param name="languageCode">The language code to check</param>
		/// <returns>True if the language code is english</returns>
		public static bool IsEnglishLanguageCode(string languageCode)
		{
			// Both the empty string and "en" count as English. Null does not.
			return (languageCode == "" || languageCode == ENGLISH);
		}

		/// <summary>
		/// Returns true if the given language code exists and is not english
		/// </summary>
		/// <param name="languageCode">The language code to check</param>
		/// <returns>True if the language code exists and is not english</returns>
		public static bool IsForeignLanguageCode(string languageCode)
		{
			// The code must be one of the listed codes and must differ from "en". Null returns
			// false.
			return (languageCode != null && IsValidLanguageCode(languageCode) && languageCode != ENGLISH);
		}

		/// <summary>
		/// Returns true if the given string is a language code
		/// </summary>
		/// <param name="languageCode">The language code to check</param>
		/// <returns>True if the language code is valid</returns>
		public static bool IsValidLanguageCode(string languageCode)
		{
			return (languageCode != null && languageCode.ToLower().IsMatchRegex("^" + LANGUAGE_CODES_REGEX + "$"));
		}

		/// <summary>
		/// Strips the language code from a given file name
		/// </summary>
		/// <param name="fileName">The file name to strip</param>
		/// <returns>The file name without a language code</returns>
		public static string StripLanguageCodeFromFileName(string fileName)
		{
			string languageCode = GetLanguageCodeFromFileName(fileName);
			// When no suffix is found, the code is "en". The pattern then only matches a literal
			// "_en" suffix, and any other name is returned unchanged.
			if (IsValidLanguageCode(languageCode))
			{
				// Group 3 holds the dot and everything after it, or nothing. For example,
				// "menu_fr.png" becomes "menu.png" and "menu_fr" becomes "menu".
				return fileName.ReplaceRegex("^(.*)(_" + languageCode + ")(\\..*|)$", "$1$3");
			}
			else
			{
				return fileName;
			}
		}

		/// <summary>
		/// Returns true if a valid translation alternate code
		/// </summary>
		/// <param name="translationAlternateCode">The code to check</param>
		/// <returns>True if the code is valid</returns>
		public static bool IsValidTranslationAlternateCode(string translationAlternateCode)
		{
			// Exactly one underscore guarantees that Split yields two parts, so parts[1] exists.
			if (translationAlternateCode.Count("_") == 1)
			{
				string[] parts = translationAlternateCode.Split('_');
				string first = parts[0];
				string second = parts[1];

				// Both halves must be non-empty. The first must be a listed language code and the
				// second must pass the IsNaN check as false.
				if (first != "" && second != "" && IsValidLanguageCode(first) && second.IsNaN() == false)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
	}
}
