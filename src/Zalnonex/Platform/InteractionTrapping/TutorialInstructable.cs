/*
 * A component that holds a tutorial id string, empty by default, for other code to set and read,
 * plus shared string keys naming the main and branch navigation buttons.
 */
using UnityEngine;

namespace Zalnonex.Platform.InteractionTrapping
{
	/// <summary>
	/// Tutorial instructable
	/// </summary>
	public class TutorialInstructable
		: MonoBehaviour
	{

		/// <summary>
		/// These are static readonly fields rather than const, so they are read at runtime and
		/// cannot serve as switch case labels or attribute arguments.
		/// </summary>
		public static readonly string MAIN_BACK_BUTTON = "main_back_button";
		public static readonly string MAIN_NEXT_BUTTON = "main_next_button";
		public static readonly string MAIN_MENU_BUTTON = "main_menu_button";
		public static readonly string MAIN_REPEAT_BUTTON = "main_repeat_button";
		public static readonly string MAIN_SOUND_BUTTON = "main_sound_button";
		public static readonly string MAIN_SOA_JUMPER_BUTTON = "main_soa_jumper_button";
		public static readonly string BRANCH_REPEAT_BUTTON = "branch_repeat_button";
		public static readonly string BRANCH_RETURN_BUTTON = "branch_return_button";

		/// <summary>
		/// Tutorial id value
		/// </summary>
		public string tutorialId
		{
			set
			{
				this._tutorialId = value;
			}

			get
			{
				return this._tutorialId;
			}
		}

		private string _tutorialId = "";
	}
}
