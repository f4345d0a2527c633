/*
 * Keeps a shared, static pool of Texture2D objects so callers can get a texture of a given size
 * and format without always allocating one. Callers hand textures back through Release, which puts
 * them in a list. Each Get first drops destroyed entries and evicts the least-used pooled texture.
 * It then prefers an exact size-and-format match, next reshapes a pooled texture with
 * Reinitialize, and only then allocates. A parallel dictionary counts how often each texture has
 * been handed out, and that count decides eviction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.Pooling
{
    internal static class Texture2DPool
    {
        /// <summary>
        /// Textures available for reuse; a texture is not in this list while a caller holds it.
        /// </summary>
        private static readonly List<Texture2D> _texturePool = new List<Texture2D>();

        /// <summary>
        /// Times each texture has been returned by Get; the entry stays while the texture is out,
        /// so its count keeps growing across reuses.
        /// </summary>
        private static readonly Dictionary<Texture2D, int> _texturePoolUsageCount =
            new Dictionary<Texture2D, int>();

        public static Texture2D Get(int width, int height)
        {
            // Destroyed textures are purged first so eviction below only reads counts for live
            // textures.
            RemoveNullTextures();
            RemoveOldTextures();
            foreach (var texture in _texturePool)
            {
                if (texture.width == width && texture.height == height && texture.format == TextureFormat.RGBA32)
                {
                    // Removing inside the foreach is allowed here only because the method returns
                    // before the enumerator advances again.
                    _texturePool.Remove(texture);
                    IncrementUsageCount(texture);
                    return texture;
                }
            }

            // No exact match: the first pooled texture is reshaped to the requested size as RGBA32
            // with mipmaps rather than allocating.
            if (_texturePool.Count > 0)
            {
                var texture = _texturePool[0];
                _texturePool.RemoveAt(0);
                texture.Reinitialize(width, height, TextureFormat.RGBA32, true);
                IncrementUsageCount(texture);
                return texture;
            }

            var newTexture = new Texture2D(width, height);
            IncrementUsageCount(newTexture);
            return newTexture;
        }

        public static Texture2D Get(int width, int height, TextureFormat format)
        {
            RemoveNullTextures();
            RemoveOldTextures();
            foreach (var texture in _texturePool)
            {
                if (texture.width == width &&
                    texture.height == height &&
                    texture.format == format)
                {
                    _texturePool.Remove(texture);
                    IncrementUsageCount(texture);
                    return texture;
                }
            }

            // Second pass takes any pooled texture of the requested format and resizes it, keeping
            // that format.
            foreach (var texture in _texturePool)
            {
                if (texture.format == format)
                {
                    _texturePool.Remove(texture);
                    texture.Reinitialize(width, height);
                    IncrementUsageCount(texture);
                    return texture;
                }
            }

            var newTexture = new Texture2D(width, height, format, true);
            IncrementUsageCount(newTexture);
            return newTexture;
        }

        /// <summary>
        /// The usage count is kept, so a texture that has been handed out often is less likely to
        /// be evicted later.
        /// </summary>
        public static void Release(Texture2D texture)
        {
            _texturePool.Add(texture);
        }

        private static void RemoveNullTextures()
        {
            foreach (var texture in _texturePool.ToArray()) // Copy so you can modifiy list during for loop.
            {
                // Unity's overloaded equality treats destroyed objects as null, so this catches
                // textures destroyed elsewhere.
                if (texture == null)
                {
                    _texturePool.Remove(texture);
                    _texturePoolUsageCount.Remove(texture);
                }
            }
        }

        private static void IncrementUsageCount(Texture2D texture)
        {
            if (texture != null)
            {
                if (_texturePoolUsageCount.ContainsKey(texture))
                {
                    _texturePoolUsageCount[texture]++;
                }
                else
                {
                    _texturePoolUsageCount.Add(texture, 1);
                }
            }
        }

        /// <summary>
        /// Evicts exactly one texture per call when two or more are pooled, the one with the lowest
        /// usage count; a single pooled texture is never evicted. The comparison is strict, so ties
        /// go to the earliest entry: counts [3, 1, 1] evict the second.
        /// </summary>
        private static void RemoveOldTextures()
        {
            if (_texturePool.Count > 1)
            {
                var leastUsedUsageCount = int.MaxValue;
                Texture2D oldestTextureInPool = null;
                foreach (var texture in _texturePool)
                {
                    if (_texturePoolUsageCount[texture] < leastUsedUsageCount)
                    {
                        leastUsedUsageCount = _texturePoolUsageCount[texture];
                        oldestTextureInPool = texture;
                    }
                }
                if (oldestTextureInPool != null)
                {
                    _texturePool.Remove(oldestTextureInPool);
                    _texturePoolUsageCount.Remove(oldestTextureInPool);
                    // Frees the texture itself, not just the pool's reference to it.
                    Object.Destroy(oldestTextureInPool);
                }
            }
        }
    }
}
