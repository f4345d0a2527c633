/*
 * Provides one-character strings for a hyphen, a dash and special space and hyphen characters,
 * each built from its numeric character code.
 */
using UnityEngine;

namespace Zalnonex.Platform {
	/// <summary>
	/// Internal, so it can be reached only from within its own assembly.
	/// </summary>
	internal static class Character {
		/// <summary>
		/// HYPHEN is the plain hyphen, given as a literal rather than as a character code.
		/// </summary>
		public static readonly string HYPHEN = "-";
		/// <summary>
		/// Casting the code to char and adding an empty string yields a one-character string; the
		/// static initializer fills each field once.
		/// </summary>
		public static readonly string SOFT_HYPHEN = (char)173 + "";
		public static readonly string NON_BREAKING_HYPHEN = (char)8209 + "";
		public static readonly string NON_BREAKING_SPACE = (char)160 + "";
		public static readonly string EN_SPACE = (char)8194 + "";
		public static readonly string EM_SPACE = (char)8195 + "";
		public static readonly string THREE_PER_EM_SPACE = (char)8196 + "";
		public static readonly string FOUR_PER_EM_SPACE = (char)8197 + "";
		public static readonly string SIX_PER_EM_SPACE = (char)8198 + "";
		public static readonly string FIGURE_SPACE = (char)8199 + "";
		public static readonly string PUNCTUATION_SPACE = (char)8200 + "";
		public static readonly string THIN_SPACE = (char)8201 + "";
		public static readonly string HAIR_SPACE = (char)8202 + "";
		public static readonly string ZERO_WIDTH_SPACE = (char)8203 + "";
		public static readonly string NARROW_NON_BREAKING_SPACE = (char)8239 + "";
		public static readonly string EM_DASH = (char)8212 + "";
	}
}
