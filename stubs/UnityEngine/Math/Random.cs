// Stand-in for Unity: UnityEngine.Random, a seedable random source backed by System.Random. Written from the program's calls.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random _random = new System.Random();

		public static void InitState(int seed) { _random = new System.Random(seed); }
		/// <summary>
		/// NextDouble never reaches 1 here, unlike Unity, whose value range includes 1.
		/// </summary>
		public static float value => (float)_random.NextDouble();
		public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? _random.Next(minInclusive, maxExclusive) : minInclusive;
	}
}
