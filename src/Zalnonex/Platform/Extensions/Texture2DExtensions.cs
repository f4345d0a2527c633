using System;
using Zalnonex.Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace Zalnonex.Platform.Extensions
{
    /// <summary>
    /// Provides additions to default Texture2D methods
    /// </summary>
    public static class Texture2DExtensions
    {

        #region Constants
        /// <summary>
        /// Render textures made here use 1 sample per pixel, which is no multisampling.
        /// </summary>
        private static readonly int ANTIALIAS_LEVEL = 1;
        /// <summary>
        /// This is the largest side, in pixels, of the block MakeSolid stamps across a texture.
        /// </summary>
        private static readonly int MAX_SOLID_CHUNK_SIZE = 50;
        #endregion

        /// <summary>
        /// Generate a gradient texture from black on the left to white on the right
        /// </summary>
        /// <param name="instance">Texture to generate gradient on</param>
        /// <returns>Texture with generated gradient on it</returns>
        public static Texture2D MakeHorizontalGradient(this Texture2D instance)
        {
            instance.ThrowIfNull(nameof(instance));
            // Shorthand for a black-to-white gradient from left to right.
            return instance.MakeHorizontalGradient(new Color(0, 0, 0), new Color(1, 1, 1));
        }

        /// <summary>
        /// Generate a gradient texture from the left color to the right color on a texture.
        /// </summary>
        /// <param name="instance">Texture to generate gradient on</param>
        /// <param name="leftColor">Color on left side of texture</param>
        /// <param name="rightColor">Color on right side of texture</param>
        /// <returns>Texture with generated gradient on it</returns>
        public static Texture2D MakeHorizontalGradient(
            this Texture2D instance,
            Color leftColor,
            Color rightColor)
        {
            instance.ThrowIfNull(nameof(instance));

            // Do it
            // NOTE - This can create large texture (>100 Megabytes) on a 8192x8192 px graphic.
            // If instance occurs, try to create your texture instead with Unity's CommandBuffer.Blit,
            // or use one solid-color texture, and apply it to a panel with the gradient applied to 
            // the color of the panel.  This will mimic the texture gradient, but without 
            // the memory overhead.  Be sure to test on the same platform as the target users will be
            // accessing the app... the overhead also depends on the actual hardware and its
            // implementation of graphics memory allocation.
            int width = instance.width;
            int height = instance.height;
            // Clamp stops bilinear sampling at an edge from pulling in the opposite edge's color.
            instance.wrapMode = TextureWrapMode.Clamp;
            for (int x = 0; x < width; x++)
            {

                // Generate the horizontal color
                Color color = Color.Lerp(leftColor, rightColor, (float)x / (float)(width - 1));

                // Apply the color to the vertical line
                for (int y = 0; y < height; y++)
                {
                    instance.SetPixel(x, y, color);
                }

            }

            // Apply the instance texture
            instance.Apply();

            // Done
            return instance;
        }

        /// <summary>
        /// Generate a gradient texture from black on the bottom to white on the top
        /// </summary>
        /// <param name="instance">Texture to generate gradient on</param>
        /// <returns>Texture with generated gradient on it</returns>
        public static Texture2D MakeVerticalGradient(this Texture2D instance)
        {
            instance.ThrowIfNull(nameof(instance));
            // Shorthand for a black-to-white gradient from bottom to top.
            return instance.MakeVerticalGradient(new Color(0, 0, 0), new Color(1, 1, 1));
        }

        /// <summary>
        /// Generate a gradient texture from bottomColor on the bottom colo to topColor on the top color
        /// on a texture.
        /// </summary>
        /// <param name="instance">Texture to generate gradient on</param>
        /// <param name="bottomColor">Color on bottom side of texture</param>
        /// <param name="topColor">Color on top side of texture</param>
        /// <returns>Texture with generated gradient on it</returns>
        public static Texture2D MakeVerticalGradient(
            this Texture2D instance,
            Color bottomColor,
            Color topColor)
        {
            instance.ThrowIfNull(nameof(instance));

            // Do it
            // NOTE - This can create large texture (>100 Megabytes) on a 8192x8192 px graphic.
            // If instance occurs, try to create your texture instead with Unity's CommandBuffer.Blit,
            // or use one solid-color texture, and apply it to a panel with the gradient applied to 
            // the color of the panel.  This will mimic the texture gradient, but without 
            // the memory overhead.  Be sure to test on the same platform as the target users will be
            // accessing the app... the overhead also depends on the actual hardware and its
            // implementation of graphics memory allocation.
            int width = instance.width;
            int height = instance.height;
            // Clamp stops bilinear sampling at an edge from pulling in the opposite edge's color.
            instance.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < height; y++)
            {

                // Generate the vertical color
                Color color = Color.Lerp(bottomColor, topColor, (float)y / (float)(height - 1));

                // Apply the color to the horizontal line
                for (int x = 0; x < width; x++)
                {
                    instance.SetPixel(x, y, color);
                }

            }

            // Apply the instance texture
            instance.Apply();

            // Done
            return instance;
        }

        /// <summary>
        /// Generate a mostly solid color.
        ///
        /// This uses the technique where a small amount of the texture is generated and then
        /// this chunk is stamped across the normal texture.  This is faster than random pixel
        /// generation but does not use as large of a jpg compression as a perfectly solid color.
        /// From my test, it still used <3kb for a 1024x1024 testure.  A perfectly uniform color
        /// texture would use ~<.5kb.
        /// </summary>
        /// <param name="instance">Texture to generate the color on</param>
        /// <param name="color">Color to fill entire texture with</param>
        /// <returns>Texture generated</returns>
        public static Texture2D MakeSolid(this Texture2D instance, Color color)
        {
            instance.ThrowIfNull(nameof(instance));

            // Generate vertical line
            int width = instance.width;
            int height = instance.height;
            // The chunk is one sixteenth of each side, capped at MAX_SOLID_CHUNK_SIZE. For
            // example, 1024 gives 64, which is capped to 50.
            int maxX = (int)(width * 0.0625f);
            int maxY = (int)(height * 0.0625F);

            // Limit the size of the chunk
            if (maxX > MAX_SOLID_CHUNK_SIZE)
            {
                maxX = MAX_SOLID_CHUNK_SIZE;
            }
            if (maxY > MAX_SOLID_CHUNK_SIZE)
            {
                maxY = MAX_SOLID_CHUNK_SIZE;
            }

            // If one of the dimensions is small, just assign
            // color to all pixels
            if (maxX == 0 || maxY == 0)
            {

                // Apply color to all pixels
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        instance.SetPixel(x, y, color);
                    }
                }

            }
            else
            {

                // Create small pixel array and set values to color
                int numArePixels = maxX * maxY;
                Color32[] arrayPixels = new Color32[numArePixels];
                Color32 color4 = (Color32)color;
                for (int i = 0; i < numArePixels; i++)
                {
                    arrayPixels[i] = color4;
                }

                // Stamp the small array across the texture
                for (int x = 0; x < width; x += maxX)
                {
                    // Edge chunks are trimmed so they don't run past the texture. For example, a
                    // 1024-pixel side with 50-pixel chunks gives 20 full chunks and a final one 24
                    // pixels wide.
                    int width1 = (maxX + x) > width ? width - x : maxX;
                    for (int y = 0; y < height; y += maxY)
                    {
                        int height1 = (maxY + y) > height ? height - y : maxY;
                        instance.SetPixels32(x, y, width1, height1, arrayPixels);
                    }

                }

            }

            // Apply the instance texture
            instance.Apply();

            // Done
            return instance;
        }

        /// <summary>
        /// Draw a texture that has the specified error message
        /// on a yellow background
        /// </summary>
        /// <param name="instance">Instance error message should be drawn</param>
        /// <param name="message">Error message to draw</param>
        /// <returns>Instance with message drawn</returns>
        public static Texture2D MakeError(this Texture2D instance, string message)
        {
            instance.ThrowIfNull(nameof(instance));

            // Create the camera
            GameObject goCamera = new GameObject();
            // A throwaway orthographic camera with a yellow clear color provides the background
            // the message is drawn on.
            Camera camera = goCamera.AddComponent<Camera>();
            camera.orthographic = true;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Color.yellow;

            // Attach the text field in the canvas
            GameObject text = new GameObject();
            text.transform.SetParent(goCamera.transform, false);
            TextMeshProUGUI textMeshProUGUI =
                text.AddComponent<TextMeshProUGUI>();
            textMeshProUGUI.text = message;
            textMeshProUGUI.color = Color.black;
            textMeshProUGUI.fontSize = 36;
            textMeshProUGUI.alignment = TextAlignmentOptions.CenterGeoAligned;
            // The margin is a tenth of the smaller side. For example, 512×256 gives 25 pixels on
            // each side.
            int adjSize =
                Mathf.Min(instance.width, instance.height) / 10;
            textMeshProUGUI.margin = new Vector4(adjSize, adjSize, adjSize, adjSize);

            // Create the canvas
            Canvas canvas = text.AddComponent<Canvas>();
            // The canvas is bound to the temporary camera, so the text is drawn into that camera's
            // target texture when it renders.
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = camera;
            canvas.vertexColorAlwaysGammaSpace = true;

            // Create target texture
            RenderTexture renderTexture = RenderTexture.GetTemporary(
                instance.width,
                instance.height,
                0,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.Default,
                ANTIALIAS_LEVEL);
            camera.targetTexture = renderTexture;
            camera.Render();
            // The rendered image is read back into the instance at its own size, then the
            // temporary objects and texture are released.
            instance.Blit(renderTexture);

            // Clean up
            UnityEngine.Object.Destroy(text);
            UnityEngine.Object.Destroy(goCamera);
            RenderTexture.ReleaseTemporary(renderTexture);

            // Done
            return instance;
        }

        /// <summary>
        /// Create a new texture with the old texture and a black
        /// bar with a message on it.
        /// </summary>
        /// <param name="instance">Texture to add caption to</param>
        /// <param name="message">Message to add</param>
        /// <returns>Texture with a message added to the side</returns>
        /// <param name="captionOnBottom">
        /// Whether the caption should be added on the bottom, otherwise add it on the top</param>
        /// <param name="baseFontSize">The font size</param>
        /// <param name="fontAutoSize">
        /// Whether the font size changes depending on the resolution of the texture.</param>
        public static Texture2D AddCaption(
            this Texture2D instance,
            string message,
            bool captionOnBottom = true,
            float baseFontSize = 24.0f,
            bool fontAutoSize = false)
        {
            // Check no message to add
            if (message == null || message == "")
            {
                return instance;
            }

            // Check the instance
            instance.ThrowIfNull(nameof(instance));

            // Create the camera
            GameObject goCamera = new GameObject();
            // White is cleared behind the black caption text.
            Camera camera = goCamera.AddComponent<Camera>();
            camera.orthographic = true;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Color.white;

            // Attach the text field in the canvas
            GameObject text = new GameObject();
            text.transform.SetParent(goCamera.transform, false);
            TextMeshProUGUI textMeshProUGUI =
                text.AddComponent<TextMeshProUGUI>();
            textMeshProUGUI.text = message;
            textMeshProUGUI.color = Color.black;
            if (fontAutoSize)
            {
                // The font scales with the smaller side relative to 800 pixels. For example, a
                // 1600×1200 texture with the default 24 gets 24 × 1.5 = 36.
                textMeshProUGUI.fontSize = baseFontSize * Mathf.Min(instance.width / 800.0f, instance.height / 800.0f);
            }
            else
            {
                textMeshProUGUI.fontSize = baseFontSize;
            }
            textMeshProUGUI.alignment = TextAlignmentOptions.TopLeft;
            textMeshProUGUI.margin = new Vector4(10, 10, 10, 10);

            // Create the canvas
            Canvas canvas = text.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = camera;
            canvas.vertexColorAlwaysGammaSpace = true;

            // Create target texture
            textMeshProUGUI.ForceMeshUpdate();
            RenderTexture renderTexture = RenderTexture.GetTemporary(
                instance.width,
                (int)textMeshProUGUI.renderedHeight + 20,
                0,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.Default,
                ANTIALIAS_LEVEL);
            camera.targetTexture = renderTexture;
            camera.Render();
            // The caption is rendered into one temporary texture, released, and then rendered
            // again into a second temporary texture of the same size. Only the second render is
            // read back.
            RenderTexture.ReleaseTemporary(renderTexture);
            renderTexture = RenderTexture.GetTemporary(
                instance.width,
                (int)textMeshProUGUI.renderedHeight + 20,
                0,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.Default,
                ANTIALIAS_LEVEL);
            camera.targetTexture = renderTexture;
            camera.Render();

            // Create a new texture for merging the instance
            // and the renderTexture
            Texture2D newTexture = new Texture2D(
                instance.width,
                instance.height + renderTexture.height,
                instance.format, true);

            // Add the instance
            if (captionOnBottom)
            {
                newTexture.Blit(instance, 0, renderTexture.height, false);
                newTexture.Blit(renderTexture);
            }
            else
            {
                newTexture.Blit(instance, 0, 0, false);
                // The positional Blit overload takes a Texture2D source, so the caption is first
                // read back from the render texture into a CPU-side texture and then placed above
                // the original image.
                Texture2D existingRenderTexture = new Texture2D(renderTexture.width, renderTexture.height);
                existingRenderTexture.Blit(renderTexture);
                newTexture.Blit(existingRenderTexture, 0, instance.height, false);
                UnityEngine.Object.Destroy(existingRenderTexture);
            }

            // Clean up
            UnityEngine.Object.Destroy(instance);
            instance = newTexture;
            UnityEngine.Object.Destroy(text);
            UnityEngine.Object.Destroy(goCamera);
            RenderTexture.ReleaseTemporary(renderTexture);

            // Done
            return instance;
        }

        /// <summary>
        /// Make a cursor image.  The instance creation is mainly
        /// to take a texture that was authored with bottom/left
        /// anchor, and instead create a texture that has that
        /// point at top/left.
        ///
        /// Because Android does not have canvases out of the box,
        /// this method is called during PlatformInstance awake
        /// to create all cursor textures, otherwise
        /// the MakeError texture generated to prevent exceptions
        /// from being thrown during upload would also appear for cursor textures.
        ///
        /// The width and height of these cursors cannot exceed 32x32 pixels
        /// (including transparent space), otherwise exception will
        /// be thrown.
        /// </summary>
        /// <param name="instance">Instance to make cursor of</param>
        /// <returns>Instance, converted so cursor anchor is at top left</returns>
        public static Texture2D MakeCursor(this Texture2D instance)
        {
            // Check input
            instance.ThrowIfNull(nameof(instance));

            // Create a 32x32 texture
            int resolution = 32;
            // Throws before anything is allocated. Either side above 32 pixels is rejected.
            if (instance.width > resolution || instance.height > resolution)
            {
                throw new ArgumentOutOfRangeException(
                    "Bad cursor size; should be " +
                    resolution + "×" + resolution +
                    " (or less)");
            }

            // Setup texture
            int cursorWidth = instance.width;
            int cursorHeight = instance.height;
            Texture2D newCursor = new Texture2D(resolution, resolution, TextureFormat.RGBA32, false);
            newCursor.wrapMode = instance.wrapMode;
            // Point filtering keeps cursor pixels unsmoothed.
            newCursor.filterMode = FilterMode.Point;
            newCursor.mipMapBias = 0;

            // Make background transparent
            for (int x = 0; x < resolution; x++)
            {
                for (int y = 0; y < resolution; y++)
                {
                    Color color = Color.clear;
                    newCursor.SetPixel(x, y, color);
                }
            }

            // Transfer image
            for (int x = 0; x < cursorWidth; x++)
            {
                for (int y = 0; y < cursorHeight; y++)
                {
                    Color color = instance.GetPixel(x, y);
                    // Rows are shifted up by the unused height, so the image's bottom-left anchor
                    // lands at the top-left of the 32×32 result. For example, a 16×16 image fills
                    // rows 16..31.
                    newCursor.SetPixel(x, y + (resolution - cursorHeight), color);
                }
            }

            // Apply changes
            newCursor.Apply();

            // Clean up
            UnityEngine.Object.Destroy(instance);

            // Done, return new cursor
            return newCursor;
        }

        /// <summary>
        /// Blend one texture with the instance texture and a specified material.
        /// </summary>
        /// <param name="instance">Texture to blend with</param>
        /// <param name="source">Texture to blend with</param>
        /// <param name="material">Material to use when blending</param>
        public static void Blit(this Texture2D instance, Texture source, Material material)
        {
            // Check input
            instance.ThrowIfNull(nameof(instance));
            source.ThrowIfNull(nameof(source));

            // Get existing render target
            RenderTexture oldRenderTexture = RenderTexture.active;

            // Check to resize instance
            if (instance.width != source.width || instance.height != source.height)
            {
                instance.Reinitialize(source.width, source.height);
            }

            // Load source into the graphics memory
            RenderTexture renderTexture = RenderTexture.GetTemporary(source.width, source.height);
            RenderTexture.active = renderTexture;
            Graphics.Blit(source, material);

            // Load instance from graphics memory into local memory
            instance.Blit(renderTexture);

            // Clean up
            RenderTexture.active = oldRenderTexture;
            RenderTexture.ReleaseTemporary(renderTexture);
        }

        /// <summary>
        /// Blend one texture with the instance texture
        /// </summary>
        /// <param name="instance">Texture to blend with</param>
        /// <param name="source">Texture to blend with</param>
        public static void Blit(this Texture2D instance, Texture source)
        {
            // Check input
            instance.ThrowIfNull(nameof(instance));
            source.ThrowIfNull(nameof(source));

            // Get the old texture so we don't mess
            // it up by changing the active render texture
            RenderTexture oldRenderTexture = RenderTexture.active;

            // Check if the source is a render texture..
            // .. if the source is a render texture, just read the pixels from it
            if (source is RenderTexture renderTexture)
            {
                // Set the active render texture
                RenderTexture.active = renderTexture;

                // Read the pixels from the active render texture
                instance.ReadPixels(
                    new Rect(0, 0, source.width, source.height),
                    0,
                    0);

                // Apply instance
                instance.Apply();

                // Reset the active render texture
                RenderTexture.active = oldRenderTexture;

            }
            // If we are here, we need to load the source texture into
            // a temporary render texture and read the pixels for it into
            // instance texture
            else
            {
                // Get the instance width and height
                int width = instance.width;
                int height = instance.height;

                // Create rendering texture to make blit possible
                RenderTexture blitTempTexture = RenderTexture.GetTemporary(
                    width,
                    height,
                    0,
                    RenderTextureFormat.ARGB32,
                    RenderTextureReadWrite.Default,
                    ANTIALIAS_LEVEL);

                // Load source into the graphics memory
                Graphics.Blit(source, blitTempTexture);

                // Load instance from graphics memory into local memory
                RenderTexture.active = blitTempTexture;
                instance.ReadPixels(
                    new Rect(0f, 0f, width, height),
                    0,
                    0);

                // Apply instance
                instance.Apply();

                // Clean up
                RenderTexture.active = oldRenderTexture;
                RenderTexture.ReleaseTemporary(blitTempTexture);

            }

        }

        /// <summary>
        /// Blend one source texture with instance texture.
        /// </summary>
        /// <param name="instance">Texture to blit on</param>
        /// <param name="source">Texture to blend on instance</param>
        /// <param name="x">x position to blend, can be negative</param>
        /// <param name="y">y position to blend, can be negative</param>
        /// <param name="alphaBlend">Whether alpha colors should be blended</param>
        public static void Blit(this Texture2D instance, Texture2D source, int x, int y, bool alphaBlend = false)
        {
            // Check input
            instance.ThrowIfNull(nameof(instance));
            source.ThrowIfNull(nameof(source));

            // Blend it
            instance.Blit(source, x, y, 0, 0, source.width, source.height, alphaBlend);
        }

        /// <summary>
        /// Blend one source texture with instance texture.
        /// </summary>
        /// <param name="instance">Texture to blit on</param>
        /// <param name="source">Texture to blend on instance</param>
        /// <param name="x">x position to blend, can be negative</param>
        /// <param name="y">y position to blend, can be negative</param>
        /// <param name="sourceX">x part of source texture to blend, can be negative</param>
        /// <param name="sourceY">y part of source texture to blend, can be negative</param>
        /// <param name="sourceWidth">width of source texture to blend</param>
        /// <param name="sourceHeight">height of source texture to blend</param>
        /// <param name="alphaBlend">Whether alpha colors should be blended</param>
        public static void Blit(
            this Texture2D instance,
            Texture2D source,
            int x,
            int y,
            int sourceX,
            int sourceY,
            int sourceWidth,
            int sourceHeight,
            bool alphaBlend = false)
        {
            // Check input
            instance.ThrowIfNull(nameof(instance));
            source.ThrowIfNull(nameof(source));

            // Correct for negative in source x and width if needed
            if (sourceX < 0)
            {
                int xToCrop = 0 - sourceX;
                sourceWidth -= xToCrop;
                sourceX += xToCrop;
            }

            // Correct for width of source texture
            if (sourceWidth > (source.width - sourceX))
            {
                int widthToRemove = sourceWidth - (source.width - sourceX);
                sourceWidth -= widthToRemove;
            }

            // Correct for negative in source y and height if needed
            if (sourceY < 0)
            {
                int yToRemove = 0 - sourceY;
                sourceHeight -= yToRemove;
                sourceY += yToRemove;
            }

            // Correct for height of source texture
            if (sourceHeight > (source.height - sourceY))
            {
                int heightToRemove = sourceHeight - (source.height - sourceY);
                sourceHeight -= heightToRemove;
            }

            // Correct for x if needed
            if (x < 0)
            {
                // Destination clipping also shifts the source window so the visible part stays
                // aligned. For example, with a 100-pixel source at x = -10, the first 10 source
                // columns are skipped and sourceX becomes 10.
                int xToRemove = 0 - x;
                sourceWidth -= xToRemove;
                sourceX += xToRemove;
                x = 0;
            }

            // Correct for width if needed
            if (x > instance.width - sourceWidth)
            {
                int widthToRemove = x - (instance.width - sourceWidth);
                sourceWidth -= widthToRemove;
            }

            // Correct for y if needed
            if (y < 0)
            {
                int yToRemove = 0 - y;
                sourceHeight -= yToRemove;
                sourceY += yToRemove;
                y = 0;
            }

            // Correct height if needed
            if (y > instance.height - sourceHeight)
            {
                int heightToRemove = y - (instance.height - sourceHeight);
                sourceHeight -= heightToRemove;
            }

            // Check we have width and height remaining
            if (sourceWidth > 0 && sourceHeight > 0)
            {

                // Blend pixel by pixel
                if (alphaBlend)
                {

                    // One Color is reused for every pixel. All four channels are overwritten
                    // before each SetPixel, so no value carries over between pixels.
                    Color finalColor = new Color();
                    for (int i = 0; i < sourceWidth; i++)
                    {
                        for (int j = 0; j < sourceHeight; j++)
                        {

                            // Do nothing if the source pixel is clear
                            Color sourceColor = source.GetPixel(sourceX + i, sourceY + j);
                            // A fully clear source pixel leaves the instance pixel untouched. A
                            // fully opaque one replaces it without reading the instance. Only
                            // alpha strictly between 0 and 1 goes through the blend math.
                            if (sourceColor.a == 0)
                            {
                                continue;
                            }

                            // Set pixel if the source is solid
                            if (sourceColor.a == 1)
                            {
                                instance.SetPixel(x + i, y + j, sourceColor);
                                continue;
                            }

                            // Blend if alpha is in between
                            Color instanceColor = instance.GetPixel(x + i, y + j);
                            // This is the "over" operator on straight (not premultiplied) alpha.
                            // For example, a source with a = 0.5 over an instance with a = 1 gives
                            // 0.5 + 1 × 0.5 = 1.
                            finalColor.a = sourceColor.a + (instanceColor.a * (1 - sourceColor.a));
                            // This guards the division by finalColor.a in the else branch.
                            if (finalColor.a == 0)
                            {
                                finalColor.r = 0;
                                finalColor.g = 0;
                                finalColor.b = 0;
                            }
                            else
                            {
                                finalColor.r = (sourceColor.r * sourceColor.a +
                                    instanceColor.r * instanceColor.a * (1 - sourceColor.a)) / finalColor.a;
                                finalColor.g = (sourceColor.g * sourceColor.a +
                                    instanceColor.g * instanceColor.a * (1 - sourceColor.a)) / finalColor.a;
                                finalColor.b = (sourceColor.b * sourceColor.a +
                                    instanceColor.b * instanceColor.a * (1 - sourceColor.a)) / finalColor.a;
                            }
                            instance.SetPixel(x + i, y + j, finalColor);

                        }

                    }
                }
                else
                {
                    // Above the threshold, pixels are copied one at a time, so no array covering
                    // the whole area is allocated.
                    if (sourceWidth * sourceHeight > TextureExtensions.MAX_SIZE_TO_USE_GETPIXELS)
                    {
                        // One pixel at a time
                        for (int i = 0; i < sourceWidth; i++)
                        {

                            // In rows
                            for (int j = 0; j < sourceHeight; j++)
                            {
                                instance.SetPixel(
                                x + i,
                                y + j,
                                source.GetPixel(sourceX + i, sourceY + j));
                            }

                        }
                    }
                    else
                    {
                        // As array
                        instance.SetPixels(
                            x,
                            y,
                            sourceWidth,
                            sourceHeight,
                            source.GetPixels(sourceX, sourceY, sourceWidth, sourceHeight));
                    }
                }
                instance.Apply();
            }
        }

        /// <summary>
        /// Crop a section out of a texture..
        /// </summary>
        /// <param name="instance">Texture to crop</param>
        /// <param name="x">Starting x-position of area to crop</param>
        /// <param name="y">Starting y-position of area to crop</param>
        /// <param name="width">Width of area to crop</param>
        /// <param name="height">Height of area to crop</param>
        /// <returns>Texture cropped</returns>
        public static Texture2D Crop(this Texture2D instance, int x, int y, int width, int height)
        {
            // Check for null
            instance.ThrowIfNull(nameof(instance));

            // Create new texture with area to crop
            Texture2D newTexture = new Texture2D(
                width,
                height,
                instance.format,
                instance.mipmapCount > 1);

            // Blit it
            newTexture.Blit(instance, 0, 0, x, y, width, height);

            // Clean up
            UnityEngine.Object.Destroy(instance);

            // Done, return new texture
            return newTexture;

        }

        /// <summary>
        /// Scale a texture to an increment like 5% size (0.95) or
        /// 200% size (2.0)
        /// </summary>
        /// <param name="instance">Texture to scale</param>
        /// <param name="scale">Scale to apply</param>
        /// <param name="filterMode">Filter type when scaling on the GPU</param>
        /// <returns>instance, scaled</returns>
        public static Texture2D Scale(this Texture2D instance, float scale, FilterMode filterMode = FilterMode.Bilinear)
        {
            // Check for null
            instance.ThrowIfNull(nameof(instance));

            // Store for later use
            bool hasMipmap = instance.mipmapCount > 1;
            TextureFormat textureFormat = instance.format;

            // Calculation new pixel dimensions
            int newWidth = Mathf.RoundToInt(instance.width * scale);
            int newHeight = Mathf.RoundToInt(instance.height * scale);

            // Create a temporary render texture to bridge the gap between
            // the instance which exists on the CPU and GPU, and the stretched
            // version that is essentially the same but stored only on the GPU.
            RenderTexture rt = RenderTexture.GetTemporary(
                newWidth,
                newHeight,
                0,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.Default);
            RenderTexture previousRenderTexture = RenderTexture.active;
            RenderTexture.active = rt;

            // Stretch on GPU - need to Graphics class to do
            Graphics.Blit(instance, rt);

            // Convert texture2D into GPU texture
            instance.Reinitialize(
                newWidth,
                newHeight,
                textureFormat,
                hasMipmap);

            // Bilinear scaling helps with
            instance.filterMode = filterMode;

            // Copy from the GPU into the instance (CPU)
            try
            {
                instance.ReadPixels(new Rect(0f, 0f, newWidth, newHeight), 0, 0);
                instance.Apply();
            }
            catch
            {
                // If the read fails, the error is logged and cleanup still runs. The resized
                // instance is returned either way.
                Debug.LogError("Read/Write is not enabled on texture " + instance.name);
            }

            // Clean up, set the render texture back to the default
            RenderTexture.ReleaseTemporary(rt);
            RenderTexture.active = previousRenderTexture;

            // Done
            return instance;
        }

        /// <summary>
        /// Blend a color onto the texture to make it more gray or colors
        /// </summary>
        /// <param name="instance">Texture instance blend color onto</param>
        /// <param name="color">The color to blend</param>
        /// <param name="weight">How much to weight instance color</param>
        public static void Blend(this Texture2D instance, Color color, float weight = 1f)
        {
            // Check for null
            instance.ThrowIfNull(nameof(instance));

            // Get info
            int width = instance.width;
            int height = instance.height;
            // Above the threshold, pixels are blended one at a time instead of through a full-size
            // array.
            if (width * height > TextureExtensions.MAX_SIZE_TO_USE_GETPIXELS)
            {
                // One pixel at a time
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        Color c = instance.GetPixel(x, y);
                        instance.SetPixel(x, y, c.Blend(color, weight));
                    }
                }
            }
            else
            {
                // As array
                var colors = instance.GetPixels();
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = colors[i].Blend(color, weight);
                }
                instance.SetPixels(colors);
            }

            // Apply changes
            instance.Apply();
        }

        /// <summary>
        /// Look on disk to see if the instance texture was imported with
        /// a mipmap.
        /// </summary>
        /// <param name="instance">Texture to test for mip map</param>
        /// <param name="maxWidth">Max width to accept mip map</param>
        /// <param name="maxHeight">Max height to accept mip map</param>
        /// <returns>True if mip map possible</returns>
        public static bool HasMipmap(this Texture2D instance, int maxWidth, int maxHeight)
        {
            // Check for null
            instance.ThrowIfNull(nameof(instance));

            // The smallest mipmap is 8x8 on the disk.  If the texture imported as 16x16 there
            // is no smaller mip map (2 levels).  If it was imported as 32x32 (3 levels: 32, 16, 8)
            // then there is a smaller mipmap-8.  The max level is set by the mipmapCount.

            // Look for smaller mipmaps sizes
            if (instance.mipmapCount > 0)
            {
                int level = 0;
                int width = instance.width;
                int height = instance.height;
                // Level 0 is never tested, so a texture with only one mip level, or one that
                // already fits, returns false. For example, 256×256 with maxima of 64 matches at
                // level 2 (64×64).
                for (int i = 1; i < instance.mipmapCount; i++)
                {
                    level = i;
                    width = Mathf.Max(1, instance.width >> level);
                    height = Mathf.Max(1, instance.height >> level);
                    if (width <= maxWidth && height <= maxHeight)
                    {
                        return true;
                    }
                }
            }

            // If we are here, return false
            return false;
        }

        /// <summary>
        /// Load the smaller mipmap from disk to reduce memory footprint.
        /// </summary>
        /// <param name="instance">Texture instance to optimize</param>
        /// <param name="maxWidth">Max width to serve mip map at</param>
        /// <param name="maxHeight">Max height to serve mip map at</param>
        public static void LoadWithMipMap(this Texture2D instance, int maxWidth, int maxHeight)
        {
            // Check for null
            instance.ThrowIfNull(nameof(instance));

            // The smallest mipmap is 8x8 on the disk.  If the texture imported as 16x16 there
            // is no smaller mip map (2 levels).  If it was imported as 32x32 (3 levels: 32, 16, 8)
            // then there is a smaller mipmap-8.  The max level is set by the mipmapCount.

            // Look for smaller mipmaps sizes
            if (instance.mipmapCount > 0)
            {
                int level = 0;
                int width = instance.width;
                int height = instance.height;
                // If no level fits, width and height stay at the last level checked, the smallest
                // available. For example, 256×256 with 3 levels and maxima of 32 loads 64×64.
                for (int i = 1; i < instance.mipmapCount; i++)
                {
                    level = i;
                    width = Mathf.Max(1, instance.width >> level);
                    height = Mathf.Max(1, instance.height >> level);
                    if (width <= maxWidth && height <= maxHeight)
                    {
                        break;
                    }
                }

                // If we think it is worth it, load it
                if (width * height <= instance.width * instance.height)
                {
                    // The chosen level's pixels are read before Reinitialize resizes the texture.
                    Color32[] pixels = instance.GetPixels32(level);
                    instance.Reinitialize(width, height);
                    instance.SetPixels32(pixels, 0);
                    instance.Apply();
                }
            }
        }

        /// <summary>
        /// Make a copy of the texture, preserving
        /// this data:
        /// -Width
        /// -Height
        /// -Format
        /// -Mipmap count
        /// -Filter mode
        /// -Wrap mode
        /// Width, Height, and Format cannot be changed.
        /// </summary>
        /// <param name="instance">Instance to make a copy of</param>
        /// <returns>Copy of instance with attributes</returns>
        public static Texture2D Clone(this Texture2D instance)
        {
            // Check for null
            instance.ThrowIfNull(nameof(instance));

            // Create new texture w/ same data
            Texture2D newTexture = new Texture2D(
                instance.width,
                instance.height,
                instance.format,
                instance.mipmapCount > 1);
            // Filter and wrap modes are copied explicitly because the constructor does not take
            // them.
            newTexture.filterMode = instance.filterMode;
            newTexture.wrapMode = instance.wrapMode;

            // Copy data to new texture
            Graphics.CopyTexture(instance, newTexture);
            newTexture.Apply();

            // Done, return copy
            return newTexture;
        }

    }
}
