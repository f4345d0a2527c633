/*
 * String constants for page interaction types, split by the comments into interactive and other
 * types.
 */
namespace Zalnonex.Platform {
	public class PageInteractionTypeValue : IValue {
		private PageInteractionTypeValue() {}

		// interactive page types
		public const string ASSOCIATED = "associated";
		public const string DISSOCIATED = "dissociated";
		public const string FIND_AND_FIX = "find_and_fix";
		public const string MICRO = "micro";
		public const string PICFLIP = "picflip";
		public const string PICFLIP_POP = "picflip_pop";
		public const string TEXT = "text";
		public const string ZONE = "zone";
		public const string ZONE_MICRO = "zone_micro";
		public const string ZONE_POP = "zone_pop";
		/// <summary>
		/// Names and values differ here: ZOOM_PAN is zoompan and ZOOM_POP is zoompop, with no
		/// underscore.
		/// </summary>
		public const string ZOOM_PAN = "zoompan";
		public const string ZOOM_POP = "zoompop";

		// other page types
		public const string CALC = "calc";
		/// <summary>
		/// CALC and CALCULATION are separate values; nothing here maps one to the other.
		/// </summary>
		public const string CALCULATION = "calculation";
		public const string CLASSIFICATION = "classification";
		public const string CLASSIFICATION_TYPE_2 = "classification_type_2";
		public const string COMBO = "combo";
		public const string DND = "dnd";
		public const string MULTIPLE_CHOICE = "multiple_choice";
		public const string STEP_SEQUENCE = "step_sequence";
		public const string STEPS = "steps";
		public const string CUSTOM = "custom";
	}
}
