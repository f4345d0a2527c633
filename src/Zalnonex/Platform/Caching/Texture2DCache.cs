using UnityEngine;
using System.Collections.Generic;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Caching
{
	public static class Texture2DCache
	{
		private static Dictionary<string, Texture2D> contentCache = new Dictionary<string, Texture2D>();
		
		// Texture2D added about 500ms to upload times in testing.  Should be OK to cache everything here.
		public static bool ShouldBeCached(string uri, Texture2D content)
		{
			// Both sides must be 1 to 199 pixels. For example, 199x199 is cached and 200x10 is
			// not.
			return !string.IsNullOrEmpty(uri) && content != null && content.width > 0 && content.height > 0 && content.width < 200 && content.height < 200; //Added size checks to prevent overuse of memory;
		}
		
		public static void CacheContent(string uri, Texture2D content)
		{
			// The first copy stored for a uri wins; later calls for the same uri do nothing.
			if (ShouldBeCached(uri, content) && !IsCached(uri))
			{
				contentCache.Add(uri, content.Clone());
			}
		}
		
		public static Texture2D GetCachedContent(string uri)
		{
			// Throws KeyNotFoundException for an uncached uri; check IsCached first.
			return contentCache[uri].Clone();
		}
		
		public static bool IsCached(string uri)
		{
			return contentCache.ContainsKey(uri);
		}
	}
}
