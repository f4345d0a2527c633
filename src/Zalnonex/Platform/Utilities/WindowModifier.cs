using UnityEngine;

namespace Zalnonex.Platform.Utilities
{
	/// <summary>
	/// Holds the title of the standalone application's window: the application name and the extra part (the module).
	/// The player's host shows it on its window.
	/// </summary>
	public class WindowModifier : MonoBehaviour
	{
		public string windowTitle { get; set; } = "";

		public string windowTitleAdditional { get; set; } = "";
	}
}
