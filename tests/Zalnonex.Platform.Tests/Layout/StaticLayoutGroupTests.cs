// The static (scaled) layout groups size their children from their layout elements and count each child's
// scale, so a child shrunk by its scale takes less room.
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Platform.Layout;

namespace Zalnonex.Platform.Tests.Layout
{
	/// <summary>
	/// The column is 300×500 with spacing 10 and no forced height expansion, so each child gets its
	/// preferred 100 and only the scale changes the room it takes.
	/// </summary>
	public class StaticLayoutGroupTests
	{
		public StaticLayoutGroupTests() => Host.Reset();

		[Fact]
		public void StaticColumnStacksItsChildrenByTheirScaledHeights()
		{
			var column = new GameObject("column");
			column.AddComponent<RectTransform>().sizeDelta = new Vector2(300f, 500f);
			StaticVerticalLayoutGroup group = column.AddComponent<StaticVerticalLayoutGroup>();
			group.spacing = 10f;
			group.childForceExpandHeight = false;
			var children = new RectTransform[3];
			for (int i = 0; i < 3; i++)
			{
				var child = new GameObject("child" + i);
				child.transform.SetParent(column.transform, false);
				children[i] = child.AddComponent<RectTransform>();
				child.AddComponent<LayoutElement>().preferredHeight = 100f;
			}
			children[1].localScale = new Vector3(0.5f, 0.5f, 1f);
			Host.Frame();

			Assert.Equal(100f, children[1].rect.height, 2);        // its own size, drawn at half
			// The third child's top lies below the first child (100), a gap (10), the halved
			// middle child (100 × 0.5 = 50) and a second gap (10): -170.
			Assert.Equal(-100f - 10f - 50f - 10f, children[2].offsetMax.y, 2); // below a 50-high middle child
			// 100 + 50 + 100 for the children plus two gaps of 10 is 270; the column adds no
			// padding here.
			Assert.Equal(270f, LayoutUtility.GetPreferredHeight((RectTransform)column.transform), 2);
		}
	}
}
