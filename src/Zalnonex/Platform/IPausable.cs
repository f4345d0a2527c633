namespace Zalnonex.Platform
{
	/// <summary>
	/// An object whose playback can be paused, e.g. while a window covers it.
	/// </summary>
	public interface IPausable
	{
		bool paused { get; set; }
	}
}
