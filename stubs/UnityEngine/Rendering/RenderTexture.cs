// Stand-in for Unity: RenderTexture, a texture that cameras and Graphics.Blit draw into. Its pixels live in
// memory like a Texture2D's (initially transparent black); Texture2D.ReadPixels copies them from the active
// one. GetTemporary hands out a new texture named "TempBuffer ..." and ReleaseTemporary frees it.
namespace UnityEngine
{
	public partial class RenderTexture : Texture
	{
		static int s_temporaries;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		// Depth and format do not matter here: the pixels are RGBA bytes.
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) => Allocate(width, height);

		public static RenderTexture active { get; set; }

		// Allocates the pixel buffer again if it was released (contents cleared).
		public bool Create()
		{
			if (_pixels == null) Allocate(_width, _height);
			return true;
		}

		public void Release() => _pixels = null;

		/// <summary>
		/// Every call allocates a new texture here, unlike Unity, which reuses pooled ones.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
			RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
		{
			var texture = new RenderTexture(width, height, depthBuffer, format);
			texture.name = "TempBuffer " + ++s_temporaries + " " + width + "x" + height;
			return texture;
		}

		public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();

		internal override void DestroyNow()
		{
			if (active == this) active = null;
			base.DestroyNow();
		}
	}
}
