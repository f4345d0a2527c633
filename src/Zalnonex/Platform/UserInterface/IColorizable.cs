using UnityEngine;

namespace Zalnonex.Platform.UserInterface
{
	/// <summary>
	/// An object whose colour can be set.
	/// </summary>
	public interface IColorizable
	{
		/// <summary>
		/// Named like Graphic.color, so a Graphic subclass implements it as is.
		/// </summary>
		Color color { get; set; }
	}
}
