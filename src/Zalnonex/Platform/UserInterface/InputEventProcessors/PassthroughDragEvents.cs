using UnityEngine;
using UnityEngine.EventSystems;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors
{
	/// <summary>
	/// Passes the drags its GameObject handles (a scroll view's ScrollRect) on to the nearest ancestor that handles them too.
	/// </summary>
	public class PassthroughDragEvents : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public void OnBeginDrag(PointerEventData eventData)
		{
			this.Propagate(eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			this.Propagate(eventData);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			this.Propagate(eventData);
		}
	}
}
