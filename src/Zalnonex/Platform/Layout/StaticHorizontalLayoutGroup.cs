using UnityEngine.UI;

namespace Zalnonex.Platform.Layout
{
	/// <summary>
	/// Horizontal layout group that sizes its children from their layout elements, counting their scale.
	/// </summary>
	public class StaticHorizontalLayoutGroup : ScaledHorizontalLayoutGroup
	{
	}
}
