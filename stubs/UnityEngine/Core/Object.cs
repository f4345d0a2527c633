// Stand-in for Unity: UnityEngine.Object, the base of everything the engine owns. Instance IDs, names,
// Unity's null semantics (a destroyed object equals null and is false), Destroy (deferred to the end of the
// frame), DestroyImmediate, Instantiate (clones a hierarchy) and the Find* searches over the live scene.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
	public enum FindObjectsInactive { Exclude = 0, Include = 1 }

	public partial class Object
	{
		static int s_nextInstanceId;
		internal int _instanceId = --s_nextInstanceId;
		internal string _name = "";
		internal bool _destroyed;
		internal bool _destroyQueued;

		internal bool alive => !_destroyed;

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => _name;
		internal virtual void SetName(string value) => _name = value ?? "";

		public override string ToString() => _destroyed ? "null" : name + " (" + GetType().FullName + ")";
		public override int GetHashCode() => _instanceId;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

		static bool IsNull(Object o) => o is null || o._destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull) return aNull && bNull && (a is null || b is null || ReferenceEquals(a, b));
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		//------------------------- Destroy

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			Host.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			obj.DestroyNow();
		}

		internal virtual void DestroyNow() => _destroyed = true;

		//------------------------- Instantiate (of a GameObject: the program clones loaded prefabs)

		public static T Instantiate<T>(T original) where T : Object
		{
			if (!(original is GameObject source) || source._destroyed)
				throw new ArgumentException("The stand-in instantiates live GameObjects only.");
			return (T)(Object)CloneHierarchy(source);
		}

		static GameObject CloneHierarchy(GameObject source)
		{
			var map = new Dictionary<Object, Object>();
			GameObject clone = CloneObject(source, null, map);
			clone.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Value is Component c && !(c is Transform))
					RemapReferences(c, map);
			clone.SetActive(source.activeSelf);
			return clone;
		}

		static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name, parent, source.transform is RectTransform, parent != null && source.activeSelf);
			go._tag = source._tag;
			go.layer = source.layer;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.CopyLocalFrom(source.transform);
			foreach (Component c in source._components)
			{
				if (c is Transform || c._destroyed) continue;
				// Every field is copied here, including ones Unity does not serialize; Unity's
				// Instantiate copies only serialized data, so its clone leaves those other fields
				// at their initial values.
				var copy = (Component)c.MemberwiseClone();
				copy._instanceId = --s_nextInstanceId;
				copy._destroyQueued = false;
				copy.ResetForClone(go);
				go._components.Add(copy);
				Host.RegisterComponent(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform._children.ToArray())
				CloneObject(child.gameObject, go.transform, map);
			return go;
		}

		static void RemapReferences(Component c, Dictionary<Object, Object> map)
		{
			// Only fields whose declared type derives from Object are remapped here, so arrays and
			// lists of references in a clone still point into the original; Unity also remaps
			// references held in serialized arrays and lists.
			for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped))
						f.SetValue(c, mapped);
		}

		//------------------------- Find

		public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
			=> FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

		public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in Host.AllGameObjects())
			{
				if (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy) continue;
				if (go is T g) found.Add(g);
				foreach (Component c in go._components)
					if (!c._destroyed && c is T t) found.Add(t);
			}
			if (sortMode == FindObjectsSortMode.InstanceID) found.Sort((a, b) => a._instanceId.CompareTo(b._instanceId));
			return found.ToArray();
		}
	}
}
