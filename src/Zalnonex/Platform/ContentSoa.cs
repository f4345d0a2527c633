/*
 * Content subclass that adds nothing; it loads XML through the base class.
 */
using UnityEngine;

namespace Zalnonex.Platform {
	public class ContentSoa : Content {
		private ContentSoa() {}
		
		public ContentSoa(MonoBehaviour coroutineTarget) : base(coroutineTarget) {}
	}
}
