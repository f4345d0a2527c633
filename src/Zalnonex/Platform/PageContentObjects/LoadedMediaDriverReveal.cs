/*
 * Builds a reveal slider on a new frame object in place of the base class's masker and frame,
 * handing it the theme XML, both view-mask raw images and both texture sizes. It relays the
 * slider's trap release and clips the image container.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects
{
	public class LoadedMediaDriverReveal : LoadedMediaDriverMultiImageLayered
	{
		protected override void AddMaskerAndFrame()
		{
			_frame = new GameObject();
			LoadedMediaDriverRevealSlider _boundsFrame = _frame.AddComponent<LoadedMediaDriverRevealSlider>();
			_boundsFrame.fullThemeXml = fullThemeXml;
			_boundsFrame.localThemeXml = localThemeXml;
			_boundsFrame.xml = xml;
			_boundsFrame.exteriorViewMaskRawImage = _exteriorViewMaskRawImageComponent;
			_boundsFrame.interiorViewMaskRawImage = _interiorViewMaskRawImageComponent;
			_boundsFrame.exteriorViewTextureSize = _exteriorViewLoadedMediaComponent.textureSize;
			_boundsFrame.textureSize = new Vector2(texture.width, texture.height);
			// The released target is ignored; the slider's release is re-dispatched as this
			// driver's own.
			_boundsFrame.OnTrapReleased += (InteractionTrapping.ITrappable target) => { DispatchTrapReleased(); };
			// Passing false keeps the frame's local transform values rather than its world
			// position.
			_frame.transform.SetParent(imagesContainer.transform, false);

			// Mask and RectMask2D clip the container's children, including the slider frame, to
			// its rect.
			imagesContainer.AddComponent<Mask>();
			imagesContainer.AddComponent<RectMask2D>();
		}
	}
}
