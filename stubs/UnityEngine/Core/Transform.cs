// Stand-in for Unity: Transform, the position, rotation and scale of a GameObject in a parent/child
// hierarchy. Children keep their sibling order; scene roots keep creation order (Host keeps the root list).
// Re-parenting delivers OnBeforeTransformParentChanged/OnTransformParentChanged to the moved tree and
// OnTransformChildrenChanged to both parents. Enumerating a Transform yields its children.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = new Vector3(1f, 1f, 1f);

		internal Transform() { }

		//------------------------- Hierarchy

		internal List<Transform> Siblings => _parent != null ? _parent._children : Host.s_roots;

		internal void Attach(Transform parent)
		{
			_parent = parent;
			Siblings.Add(this);
		}

		internal void Detach()
		{
			Siblings.Remove(this);
			_parent = null;
		}

		/// <summary>
		/// Setting parent on a RectTransform logs no warning in this stub; Unity warns there and
		/// suggests SetParent with worldPositionStays set to false.
		/// </summary>
		public Transform parent { get => _parent; set => SetParent(value, true); }

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent is object && parent._destroyed) parent = null;
			if (ReferenceEquals(parent, _parent) || _destroyed) return;
			if (parent != null && parent.IsChildOf(this))
			{
				Debug.LogError("SetParent: a transform cannot become a child of itself or of its own children (" + name + ").");
				return;
			}
			Vector3 worldPosition = position, worldScale = lossyScale;
			Quaternion worldRotation = rotation;
			SendToTree(l => l.OnBeforeTransformParentChanged);
			Transform oldParent = _parent;
			Detach();
			Attach(parent);
			if (worldPositionStays)
			{
				_localRotation = parent == null ? worldRotation : Quaternion.Inverse(parent.rotation) * worldRotation;
				Vector3 parentScale = parent == null ? new Vector3(1f, 1f, 1f) : parent.lossyScale;
				_localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
				position = worldPosition;
			}
			gameObject.RefreshActiveState();
			if (this is RectTransform rt) rt.CheckDimensions(true);
			if (oldParent != null) oldParent.gameObject.SendToComponents(l => l.OnTransformChildrenChanged);
			if (parent != null) parent.gameObject.SendToComponents(l => l.OnTransformChildrenChanged);
			SendToTree(l => l.OnTransformParentChanged);
		}

		void SendToTree(System.Func<LifeCycle, System.Reflection.MethodInfo> pick)
		{
			gameObject.SendToComponents(pick);
			foreach (Transform child in _children.ToArray()) child.SendToTree(pick);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t._parent != null) t = t._parent;
				return t;
			}
		}

		public int childCount => _children.Count;
		public Transform GetChild(int index) => _children[index];

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < _children.Count; i++) yield return _children[i];
		}

		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current._children)
					if (child.name == part) { next = child; break; }
				if (next == null) return null;
				current = next;
			}
			return current;
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t._parent)
				if (ReferenceEquals(t, parent)) return true;
			return false;
		}

		public int GetSiblingIndex() => Siblings.IndexOf(this);

		public void SetSiblingIndex(int index)
		{
			List<Transform> siblings = Siblings;
			siblings.Remove(this);
			siblings.Insert(index < 0 ? 0 : index > siblings.Count ? siblings.Count : index, this);
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(Siblings.Count - 1);

		public void DetachChildren()
		{
			foreach (Transform child in _children.ToArray()) child.SetParent(null, true);
		}

		//------------------------- Position, rotation, scale

		internal virtual Vector3 GetLocalPosition() => _localPosition;
		internal virtual void SetLocalPosition(Vector3 value) => _localPosition = value;

		public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
		public Vector3 position
		{
			get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}

		public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
		public Quaternion rotation
		{
			get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
			set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }

		public Vector3 localScale { get => _localScale; set => _localScale = value; }
		/// <summary>
		/// Each axis is multiplied separately here, which ignores the parent's rotation; Unity
		/// reads lossyScale from the world matrix, so the two differ under a rotated parent with
		/// non-uniform scale.
		/// </summary>
		public Vector3 lossyScale => _parent == null ? _localScale : Multiply(_parent.lossyScale, _localScale);

		public void Rotate(float xAngle, float yAngle, float zAngle) => _localRotation = _localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		public void Rotate(Vector3 eulers) => Rotate(eulers.x, eulers.y, eulers.z);

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = _localRotation * Multiply(_localScale, point) + localPosition;
			return _parent == null ? p : _parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = _parent == null ? point : _parent.InverseTransformPoint(point);
			return DivideBy(Quaternion.Inverse(_localRotation) * (p - localPosition), _localScale);
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 v = _localRotation * Multiply(_localScale, vector);
			return _parent == null ? v : _parent.TransformVector(v);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = _parent == null ? vector : _parent.InverseTransformVector(vector);
			return DivideBy(Quaternion.Inverse(_localRotation) * v, _localScale);
		}

		// Instantiate copies the local placement of the original.
		internal virtual void CopyLocalFrom(Transform source)
		{
			_localRotation = source._localRotation;
			_localScale = source._localScale;
			_localPosition = source._localPosition;
		}

		static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		static Vector3 DivideBy(Vector3 a, Vector3 b) => new Vector3(Divide(a.x, b.x), Divide(a.y, b.y), Divide(a.z, b.z));
		static float Divide(float a, float b) => b == 0f ? 0f : a / b;
	}
}
