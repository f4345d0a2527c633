using Zalnonex.Platform.UnityCallbackDispatchers;
using UnityEngine;

namespace Zalnonex.Platform.Layout
{
	/// <summary>
	/// Keeps this object last among its siblings whenever the parent's children change.
	/// </summary>
	public class KeepOnTopOfSiblings : MonoBehaviour
	{
		private OnTransformChildrenChangedDispatcher dispatcher;

		void OnDestroy()
		{
			if (this.dispatcher != null) {
				// The dispatcher lives on the parent, so it is removed here rather than left
				// behind.
				Destroy(this.dispatcher);
			}
		}

		void Awake()
		{
			// we put the dispatcher on the parent because the parent is the only common disposition that ALL objects have
			// every object that we want to stay on top of, plus this object, is a child of that object
			// (since this object is searching at the per-child level)
			this.dispatcher = this.gameObject.transform.parent.gameObject.AddComponent<OnTransformChildrenChangedDispatcher>();
			this.dispatcher.OnOnTransformChildrenChanged += delegate(OnTransformChildrenChangedDispatcher target) {
				var targetChildren = target.gameObject.transform.childCount;
				var targetClassComponentsCount = target.GetComponents<OnTransformChildrenChangedDispatcher>().Length;		// usually 1
				var targetChildrenWithoutClassComponents = targetChildren - targetClassComponentsCount;						// should be the number of children minus any class components		
				
				// When this object sits below the threshold, it moves to the last sibling index.
				if (this.gameObject.transform.GetSiblingIndex() < targetChildrenWithoutClassComponents) {
					this.gameObject.transform.SetSiblingIndex(targetChildren-1);
				}
			};
		}
	}
}
