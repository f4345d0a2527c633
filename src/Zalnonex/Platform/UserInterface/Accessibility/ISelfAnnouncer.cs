namespace Zalnonex.Platform.UserInterface.Accessibility
{
	/// <summary>
	/// Marks a page presenter that announces its own contents to the screen reader.
	/// </summary>
	public interface ISelfAnnouncer
	{
	}
}
