// Stand-in for Unity: the rendering members of Camera. Nothing is drawn here: Render() clears the target
// RenderTexture to the camera's backgroundColor (clear flags SolidColor or Skybox) and leaves it at that, an
// honest blank picture. forceIntoRenderTexture is kept as set.
namespace UnityEngine
{
	public partial class Camera
	{
		public RenderTexture targetTexture { get; set; }
		public bool forceIntoRenderTexture { get; set; }

		public void Render()
		{
			RenderTexture target = targetTexture;
			if (target is null || clearFlags == CameraClearFlags.Depth) return;
			target.Create();
			Color32 background = backgroundColor;
			for (int i = 0; i < target._pixels.Length; i++) target._pixels[i] = background;
		}
	}
}
