// Stand-in for Unity: Component (a part of a GameObject) and Behaviour (a component that can be enabled).
// Components are created by GameObject.AddComponent; their life-cycle state (Awake done, OnEnable delivered,
// Start done) lives here, the calls themselves are found by name in LifeCycle and made through Host.Call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		static GameObject s_constructingFor;
		internal GameObject _gameObject;
		internal bool _awoken, _enabledState, _started, _startQueued;
		LifeCycle _life;

		public Component()
		{
			_gameObject = s_constructingFor;
			s_constructingFor = null;
		}

		internal static Component Create(Type type, GameObject owner)
		{
			GameObject previous = s_constructingFor;
			s_constructingFor = owner;
			try { return (Component)Activator.CreateInstance(type, true); }
			catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
			finally { s_constructingFor = previous; }
		}

		internal LifeCycle Life => _life ??= LifeCycle.Of(GetType());

		public GameObject gameObject => _gameObject;
		public Transform transform => _gameObject?._transform;
		public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
		internal override string GetName() => _gameObject != null ? _gameObject.name : _name;
		internal override void SetName(string value) { if (_gameObject != null) _gameObject.name = value; else _name = value ?? ""; }

		public T GetComponent<T>() => _gameObject.GetComponent<T>();
		public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
		public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(List<T> results) => _gameObject.GetComponentsInChildren(results);
		public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => _gameObject.GetComponentsInParent<T>(includeInactive);

		public void SendMessageUpwards(string methodName, SendMessageOptions options) => _gameObject.SendMessageUpwards(methodName, null, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
			=> _gameObject.SendMessageUpwards(methodName, value, options);

		//------------------------- Life cycle

		internal bool enabledFlag => !(this is Behaviour b) || b._enabled;

		// The GameObject became active in the hierarchy (or the component was added to an active one).
		internal void Activate()
		{
			if (!_awoken)
			{
				_awoken = true;
				// Unity queues Start before Awake runs: components added inside Awake start after this one.
				if (enabledFlag && !_started) Host.QueueStart(this);
				Host.Call(this, Life.Awake);
				if (_destroyed || _gameObject == null || !_gameObject._activeInHierarchy) return;
			}
			if (enabledFlag && !_enabledState) Enable();
		}

		internal void Enable()
		{
			_enabledState = true;
			Host.Call(this, Life.OnEnable);
			if (!_started && !_destroyed) Host.QueueStart(this);
		}

		internal void Disable()
		{
			if (!_enabledState) return;
			_enabledState = false;
			Host.Call(this, Life.OnDisable);
		}

		// The GameObject became inactive in the hierarchy: OnDisable, and coroutines stop.
		internal void Deactivate()
		{
			Disable();
			Host.StopCoroutines(this);
		}

		internal override void DestroyNow()
		{
			if (_destroyed) return;
			_destroyQueued = true;
			Disable();
			if (_awoken) Host.Call(this, Life.OnDestroy);
			_gameObject?._components.Remove(this);
			MarkDestroyed();
		}

		internal void MarkDestroyed()
		{
			_destroyed = true;
			_enabledState = false;
			Host.StopCoroutines(this);
			Host.CancelInvokes(this, null);
		}

		// Instantiate: a memberwise copy belongs to the clone and has not been woken yet.
		internal void ResetForClone(GameObject owner)
		{
			_gameObject = owner;
			_awoken = _enabledState = _started = _startQueued = false;
		}
	}

	public partial class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (_destroyed || !_awoken || _gameObject == null || !_gameObject._activeInHierarchy) return;
				if (value) { if (!_enabledState) Enable(); }
				else Disable();
			}
		}

		public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject._activeInHierarchy;
	}
}
