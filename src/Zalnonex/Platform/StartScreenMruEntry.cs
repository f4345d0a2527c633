namespace Zalnonex.Platform
{
	/// <summary>
	/// An entry of the start screen's most recently used list.
	/// </summary>
	public class StartScreenMruEntry
	{
		public string unitName { get; set; }
	}
}
