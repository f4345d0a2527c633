using UnityEngine.UI;

namespace Zalnonex.Platform.Layout
{
	/// <summary>
	/// Vertical layout group that sizes its children from their layout elements, counting their scale.
	/// </summary>
	public class StaticVerticalLayoutGroup : ScaledHorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
		public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
	}
}
