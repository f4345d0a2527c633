using UnityEngine;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// An object with a largest size it should be shown at, and the aspect ratio (width / height) it keeps.
	/// </summary>
	public interface ISizeLimited
	{
		Vector2 maxSize { get; }

		float aspectRatio { get; }
	}
}
