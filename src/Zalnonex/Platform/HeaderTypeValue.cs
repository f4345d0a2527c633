/*
 * String constants for header types in three parallel sets: identifiers, abbreviations and display
 * titles.
 */
namespace Zalnonex.Platform {
	public class HeaderTypeValue : IValue {
		private HeaderTypeValue() {}

		public const string ACTIVITY = "activity";
		public const string OBJECTIVE = "objective";
		public const string SELF_REVIEW = "self-review";
		public const string SKILL = "skill";
		public const string TUTORIAL = "tutorial";
		public const string UNKNOWN = "unknown";

		/// <summary>
		/// Abbreviations pair with identifiers by name prefix, so ACTIVITY goes with act; the
		/// pairing exists only in the naming, not in code.
		/// </summary>
		public const string ACTIVITY_ABBREVIATED = "act";
		public const string OBJECTIVE_ABBREVIATED = "obj";
		public const string SELF_REVIEW_ABBREVIATED = "sr";
		public const string SKILL_ABBREVIATED = "skl";
		public const string TUTORIAL_ABBREVIATED = "tut";
		public const string UNKNOWN_ABBREVIATED = "unk";

		/// <summary>
		/// Titles are capitalized display forms; DropdownValues over this type lists all eighteen
		/// constants.
		/// </summary>
		public const string ACTIVITY_TITLE = "Activity";
		public const string OBJECTIVE_TITLE = "Objective";
		public const string SELF_REVIEW_TITLE = "Self-Review";
		public const string SKILL_TITLE = "Skill";
		public const string TUTORIAL_TITLE = "Tutorial";
		public const string UNKNOWN_TITLE = "Unknown";
	}
}
