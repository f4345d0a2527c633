// Stand-in for Unity: Sprite, a rectangle of a texture with a pixels-per-unit scale (data only).
namespace UnityEngine
{
	public enum SpriteMeshType { FullRect = 0, Tight = 1 }

	public sealed partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public float pixelsPerUnit { get; private set; }

		/// <summary>
		/// The pivot is dropped, unlike Unity's Sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
		{
			if (texture is null) return null;
			return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture.name };
		}
	}
}
