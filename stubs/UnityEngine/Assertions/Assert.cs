// Stand-in for Unity: UnityEngine.Assertions. The program names the namespace in `using`s but calls none of
// its members, so the class stays empty until a caller needs one.
namespace UnityEngine.Assertions
{
	public static class Assert { }
}
