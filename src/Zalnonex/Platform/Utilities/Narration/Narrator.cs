namespace Zalnonex.Platform.Utilities.Narration
{
	/// <summary>
	/// Helpers for the narrators named by voices (e.g. "johnny", "maria_es").
	/// </summary>
	public static class Narrator
	{
		/// <summary>
		/// Gets the language code of a narrator: the suffix after its last "_" when it is a
		/// language code, otherwise English.
		/// </summary>
		public static string GetLanguageCode(string narrator)
		{
			return LocalizationUtilities.GetLanguageCodeFromThemeName(narrator);
		}
	}
}
