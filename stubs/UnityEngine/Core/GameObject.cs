// Stand-in for Unity: GameObject, a named, tagged, (in)active node that holds a Transform and components.
// AddComponent runs Awake and OnEnable at once (when active) and queues Start; RequireComponent adds what a
// class requires; AddComponent<RectTransform>() replaces the Transform in place (its local position's values
// become the anchored position: a child made at its parent's origin sits at its anchors, as in Unity).
// Component lookups work by class or interface; SetActive delivers OnEnable/OnDisable down the hierarchy;
// SendMessageUpwards calls methods by name (private ones too).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum PrimitiveType { Sphere = 0 }

	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		internal bool _activeInHierarchy;
		internal string _tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null, false, true) { }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type type in components) AddComponent(type);
		}

		internal GameObject(string name, Transform parent, bool rectTransform, bool active)
		{
			_name = name ?? "";
			_activeSelf = active;
			_transform = (Transform)Component.Create(rectTransform ? typeof(RectTransform) : typeof(Transform), this);
			_components.Add(_transform);
			_transform.Attach(parent);
			_activeInHierarchy = active && (parent == null || parent.gameObject._activeInHierarchy);
			_transform._awoken = true;
			_transform._enabledState = _activeInHierarchy;
			if (_transform is RectTransform rt) rt.CheckDimensions(false);
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any value is kept in this stub, unlike Unity, which accepts only layers 0 to 31 and logs
		/// an error for others.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any tag is accepted here and null becomes "Untagged", unlike Unity, which throws for a
		/// tag that is not defined.
		/// </summary>
		public string tag { get => _tag; set => _tag = value ?? "Untagged"; }
		public bool activeSelf => _activeSelf;
		public bool activeInHierarchy => _activeInHierarchy;

		/// <summary>
		/// This stub makes an empty object named after the primitive type, unlike Unity, which also
		/// adds a mesh, a renderer and a collider.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());

		/// <summary>
		/// Only an exact match with an active object's own name is found here, unlike Unity, which
		/// also reads a name containing "/" as a path down the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Host.AllGameObjects())
				if (go._activeInHierarchy && go._name == name) return go;
			return null;
		}

		//------------------------- Activation

		public void SetActive(bool value)
		{
			if (_destroyed || _activeSelf == value) return;
			_activeSelf = value;
			RefreshActiveState();
		}

		// Recomputes activeInHierarchy from activeSelf and the parent, delivering Awake/OnEnable/OnDisable down the tree.
		internal void RefreshActiveState()
		{
			Transform parent = _transform._parent;
			bool now = _activeSelf && !_destroyed && (parent == null || parent.gameObject._activeInHierarchy);
			if (now == _activeInHierarchy) return;
			_activeInHierarchy = now;
			foreach (Component c in _components.ToArray())
			{
				if (_activeInHierarchy != now) return;
				if (c._destroyed || c._gameObject != this) continue;
				if (now) c.Activate(); else c.Deactivate();
			}
			foreach (Transform child in _transform._children.ToArray())
				if (child._parent == _transform) child.gameObject.RefreshActiveState();
		}

		//------------------------- Components

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (_destroyed) return null;
			if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
				return componentType == typeof(RectTransform) && !(_transform is RectTransform) ? ReplaceTransformWithRectTransform() : _transform;
			if (componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
			{
				Debug.LogError("AddComponent: '" + componentType + "' is not a component class that can be added.");
				return null;
			}
			Type single = DisallowingType(componentType);
			if (single != null && GetComponent(single) != null)
			{
				Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + _name + " because such a component is already added to the game object!");
				return null;
			}
			foreach (Type required in RequiredTypes(componentType))
			{
				if (GetComponent(required) != null) continue;
				if (required.IsAbstract || required.IsInterface)
				{
					Debug.LogError("Adding component failed. Add required component of type '" + required.Name + "' manually.");
					return null;
				}
				AddComponent(required);
			}
			Component component = Component.Create(componentType, this);
			if (component == null) return null;
			_components.Add(component);
			Host.RegisterComponent(component);
			if (_activeInHierarchy) component.Activate();
			return component;
		}

		static Type DisallowingType(Type type)
		{
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
				if (t.IsDefined(typeof(DisallowMultipleComponent), false)) return t;
			return null;
		}

		static IEnumerable<Type> RequiredTypes(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null) yield return t;
		}

		RectTransform ReplaceTransformWithRectTransform()
		{
			Transform old = _transform;
			var rt = (RectTransform)Component.Create(typeof(RectTransform), this);
			rt._parent = old._parent;
			rt._children.AddRange(old._children);
			foreach (Transform child in rt._children) child._parent = rt;
			List<Transform> siblings = old.Siblings;
			siblings[siblings.IndexOf(old)] = rt;
			rt._localRotation = old._localRotation;
			rt._localScale = old._localScale;
			rt.anchoredPosition3D = old._localPosition;
			rt._awoken = true;
			rt._enabledState = _activeInHierarchy;
			_components[_components.IndexOf(old)] = rt;
			_transform = rt;
			old._children.Clear();
			old._destroyed = true;
			rt.CheckDimensions(false);
			foreach (Transform child in rt._children.ToArray())
				if (child is RectTransform crt) crt.CheckDimensions(true);
			return rt;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _components)
				if (c is T t) return t;
			return default;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in _components)
				if (c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !_activeInHierarchy) return default;
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in _transform._children)
			{
				found = child.gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null) return found;
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			results.Clear();
			CollectInChildren(results, false);
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !_activeInHierarchy) return;
			foreach (Component c in _components)
				if (c is T t) list.Add(t);
			foreach (Transform child in _transform._children)
				child.gameObject.CollectInChildren(list, includeInactive);
		}

		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			for (Transform t = _transform; t != null; t = t._parent)
			{
				if (!includeInactive && !t.gameObject._activeInHierarchy) continue;
				T found = t.gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default;
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (Transform t = _transform; t != null; t = t._parent)
				if (includeInactive || t.gameObject._activeInHierarchy)
					foreach (Component c in t.gameObject._components)
						if (c is T found) list.Add(found);
			return list.ToArray();
		}

		//------------------------- Messages

		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			for (Transform t = _transform; t != null; t = t._parent)
				received |= t.gameObject.Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		static readonly Dictionary<(Type, string, Type), MethodInfo> s_messageMethods = new Dictionary<(Type, string, Type), MethodInfo>();

		bool Deliver(string methodName, object value)
		{
			if (!_activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in _components.ToArray())
			{
				if (!(c is MonoBehaviour) || c._destroyed) continue;
				MethodInfo method = MessageMethod(c.GetType(), methodName, value?.GetType());
				if (method == null) continue;
				received = true;
				Host.Call(c, method, method.GetParameters().Length == 1 ? new[] { value } : null);
			}
			return received;
		}

		static MethodInfo MessageMethod(Type type, string name, Type argType)
		{
			var key = (type, name, argType);
			if (s_messageMethods.TryGetValue(key, out MethodInfo found)) return found;
			MethodInfo noArgs = null, oneArg = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && (noArgs == null || oneArg == null); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) noArgs ??= m;
					else if (ps.Length == 1 && (argType == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsAssignableFrom(argType))) oneArg ??= m;
				}
			found = argType != null ? oneArg ?? noArgs : noArgs ?? oneArg;
			s_messageMethods[key] = found;
			return found;
		}

		//------------------------- Destroy

		internal override void DestroyNow()
		{
			if (_destroyed) return;
			_destroyQueued = true;
			var tree = new List<GameObject>();
			Collect(tree);
			foreach (GameObject go in tree)
				foreach (Component c in go._components.ToArray()) c.Deactivate();
			foreach (GameObject go in tree)
				foreach (Component c in go._components.ToArray())
					if (c._awoken && !c._destroyed) Host.Call(c, c.Life.OnDestroy);
			Transform parent = _transform._parent;
			_transform.Detach();
			tree.Clear();
			Collect(tree);
			foreach (GameObject go in tree)
			{
				go._destroyed = true;
				go._activeInHierarchy = false;
				foreach (Component c in go._components) c.MarkDestroyed();
			}
			if (parent != null && !parent._destroyed) parent.gameObject.SendToComponents(l => l.OnTransformChildrenChanged);
		}

		internal void Collect(List<GameObject> list)
		{
			list.Add(this);
			foreach (Transform child in _transform._children) child.gameObject.Collect(list);
		}

		internal void SendToComponents(Func<LifeCycle, MethodInfo> pick)
		{
			if (!_activeInHierarchy) return;
			foreach (Component c in _components.ToArray())
				if (c._awoken && !c._destroyed) Host.Call(c, pick(c.Life));
		}
	}
}
