/*
 * String constants for media reference types, as an IValue type.
 */
namespace Zalnonex.Platform {
	public class MediaReferenceTypeValue : IValue {
		private MediaReferenceTypeValue() {}

		/// <summary>
		/// Unlike most value classes here, these are title-case phrases with spaces, so matching
		/// must use the exact text, such as Use As Is.
		/// </summary>
		public const string USE_AS_IS = "Use As Is";
		public const string TWO_D_ANIMATION = "2D Animation";
		public const string TWO_D_DRAWING = "2D Drawing";
		public const string THREE_D_ANIMATION = "3D Animation";
		public const string THREE_D_MODEL = "3D Model";
		public const string THREE_D_STILL = "3D Still";
		public const string FORMULA = "Formula";
		public const string PHOTO_RETOUCH = "Photo Retouch";
		public const string PHOTOGRAPH = "Photograph";
		public const string REALTIME_MODEL = "Realtime Model";
		public const string REALTIME_MODEL_ANIMATION = "Realtime Model Animation";
		/// <summary>
		/// This value holds a slash as well as spaces: Realtime 2D Asset/Sprite.
		/// </summary>
		public const string REALTIME_2D_ASSET_OR_SPRITE = "Realtime 2D Asset/Sprite";
		public const string REALTIME_2D_ANIMATION = "Realtime 2D Animation";
		public const string REALTIME_3D_CUBEMAP = "Realtime 3D Cubemap";
		public const string SHUTTERSTOCK = "Shutterstock";
		public const string TABLE = "Table";
		public const string VIDEO = "Video";
	}
}
