// Stand-in for Unity: UIBehaviour, the base of UGUI components. The engine's messages are protected virtuals
// here (Host finds them by name and calls them); OnCanvasGroupChanged is sent by CanvasGroup when it changes.
namespace UnityEngine.EventSystems
{
	public abstract partial class UIBehaviour : MonoBehaviour
	{
		protected UIBehaviour() { }

		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnRectTransformDimensionsChange() { }
		protected virtual void OnBeforeTransformParentChanged() { }
		protected virtual void OnTransformParentChanged() { }
		protected virtual void OnDidApplyAnimationProperties() { }
		protected virtual void OnCanvasGroupChanged() { }

		public virtual bool IsActive() => isActiveAndEnabled;
		public bool IsDestroyed() => this == null;

		internal void SendCanvasGroupChanged() => OnCanvasGroupChanged();
	}
}
