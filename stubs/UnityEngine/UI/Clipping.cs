// Stand-in for Unity: the RectMask2D clipping pass (filled in with the masks).
namespace UnityEngine.UI
{
	internal static partial class Clipping
	{
		internal static void Perform() { }
	}
}
