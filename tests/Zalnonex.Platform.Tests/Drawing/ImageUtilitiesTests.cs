// ImageUtilities fills polygons scan line by scan line into pixels (polygon y runs down from the top, texture rows
// up from the bottom) and makes the masks that x-ray and reveal media cut with.
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.Tests.Drawing
{
	public class ImageUtilitiesTests
	{
		public ImageUtilitiesTests() => Host.Reset();

		// Right triangle with its right angle at the top left of a 20 x 10 image.
		static Vector2[] Triangle() => new[] { new Vector2(0f, 0f), new Vector2(20f, 0f), new Vector2(0f, 10f) };

		[Fact]
		public void PolygonMaskIsFilledInsideThePolygonOnly()
		{
			Texture2D mask = ImageUtilities.MakePolygonMask(Triangle());

			Assert.Equal(20, mask.width);
			Assert.Equal(10, mask.height);
			// Texture row 8 from the bottom is polygon row 1 from the top.
			Assert.Equal(1f, mask.GetPixel(2, 8).a);  // near the top left corner
			Assert.Equal(1f, mask.GetPixel(9, 6).a);  // 4 rows down: the triangle is 12 pixels wide there
			Assert.Equal(0f, mask.GetPixel(14, 6).a);
			Assert.Equal(0f, mask.GetPixel(18, 2).a); // bottom right, outside
		}

		[Fact]
		public void ScaledMaskGrowsAndInvertingSwapsInsideAndOutside()
		{
			Texture2D mask = ImageUtilities.MakePolygonMask(Triangle(), 2f);
			Assert.Equal(40, mask.width);
			// Scale 2 gives a 40 × 20 mask; (18, 12) is the inside point (9, 6) scaled.
			Assert.Equal(1f, mask.GetPixel(18, 12).a);

			Color[] pixels = ImageUtilities.FillPolygon(Triangle(), 20, 10, new Color(1f, 0f, 0f));
			// The pixels run row by row from the bottom, so index row × 20 + column: 8 × 20 + 2 is
			// pixel (2, 8).
			Assert.Equal(new Color(1f, 0f, 0f), pixels[8 * 20 + 2]);
			ImageUtilities.InvertMask(pixels);
			Assert.Equal(0f, pixels[8 * 20 + 2].a);
			// Pixel (18, 2) lay outside; inverting makes it opaque white.
			Assert.Equal(Color.white, pixels[2 * 20 + 18]);
		}
	}
}
