// Stand-in for Unity: CanvasGroup, alpha, interactability and raycast blocking for a subtree. Its alpha multiplies
// down the hierarchy (see Host.DescribeScreen), blocksRaycasts is its raycast filter answer (Graphic.Raycast),
// and a change is told to the UIBehaviours of the subtree (OnCanvasGroupChanged).
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[DisallowMultipleComponent]
	public sealed partial class CanvasGroup : Behaviour, ICanvasRaycastFilter
	{
		float _alpha = 1f;
		bool _interactable = true, _blocksRaycasts = true, _ignoreParentGroups;

		public float alpha { get => _alpha; set { value = Mathf.Clamp01(value); if (_alpha != value) { _alpha = value; Changed(); } } }
		public bool interactable { get => _interactable; set { if (_interactable != value) { _interactable = value; Changed(); } } }
		public bool blocksRaycasts { get => _blocksRaycasts; set { if (_blocksRaycasts != value) { _blocksRaycasts = value; Changed(); } } }
		public bool ignoreParentGroups { get => _ignoreParentGroups; set { if (_ignoreParentGroups != value) { _ignoreParentGroups = value; Changed(); } } }

		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;

		void Changed()
		{
			if (_gameObject == null || !_gameObject.activeInHierarchy) return;
			foreach (UIBehaviour b in _gameObject.GetComponentsInChildren<UIBehaviour>())
				if (b.isActiveAndEnabled) Host.Call(b.SendCanvasGroupChanged);
		}

		void OnEnable() => Changed();
		void OnDisable() => Changed();

		// The alpha the groups on this object and above give it (stops at a group that ignores its parents).
		internal static float CumulativeAlpha(Transform t)
		{
			float a = 1f;
			for (; t != null; t = t._parent)
				foreach (Component c in t.gameObject._components)
					if (c is CanvasGroup g && g.isActiveAndEnabled)
					{
						a *= g._alpha;
						if (g._ignoreParentGroups) return a;
					}
			return a;
		}
	}
}
