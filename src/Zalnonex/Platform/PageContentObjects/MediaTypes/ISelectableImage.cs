namespace Zalnonex.Platform.PageContentObjects.MediaTypes
{
	/// <summary>
	/// Media made of several images of which one is shown at a time (slideshow, tabs).
	/// </summary>
	public interface ISelectableImage
	{
	}
}
