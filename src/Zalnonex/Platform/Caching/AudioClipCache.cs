using UnityEngine;
using System.Collections.Generic;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Caching
{
	public static class AudioClipCache
	{
		private static Dictionary<string, AudioClip> contentCache = new Dictionary<string, AudioClip>();
		
    /* 
     * Audio API does not allow dynamic copying of clips. This means that if there's a chance
     * that the clip will be used at runtime, it must be part of a textuer and not loaded dynamically
     * otherwise cached copies will get deleted mid-runtime
     */
		public static bool ShouldBeCached(string uri, AudioClip content)
		{
			// Only clips strictly between 0 and 5 seconds long are cached; a null clip or empty
			// uri never is.
			return !string.IsNullOrEmpty(uri) && content != null && content.length > 0 && content.length < 5;
		}
		
		public static void CacheContent(string uri, AudioClip content)
		{
			// Nothing is cached while AudioListener.pause is set. The first copy stored for a uri
			// is kept, never overwritten.
			if (ShouldBeCached(uri, content) && !IsCached(uri) && !AudioListener.pause)
			{
				contentCache.Add(uri, content.Clone());
			}
		}
		
		public static AudioClip GetCachedContent(string uri)
		{
			// Throws KeyNotFoundException for an uncached uri, so check IsCached first.
			return contentCache[uri].Clone();
		}
		
		public static bool IsCached(string uri)
		{
			return contentCache.ContainsKey(uri);
		}
	}
}
