using UnityEngine;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// An object with a largest size it should be shown at.
	/// </summary>
	public interface ISizeLimited
	{
		Vector2 maxSize { get; }
	}
}
