// Stand-in for Unity: the engine's messages to scripts, found once per class by name (private methods and
// methods of base classes too, as Unity does) and cached. Host calls them through Host.Call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal sealed class LifeCycle
	{
		public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy,
			OnTransformChildrenChanged, OnTransformParentChanged, OnBeforeTransformParentChanged, OnRectTransformDimensionsChange;

		static readonly Dictionary<Type, LifeCycle> s_cache = new Dictionary<Type, LifeCycle>();

		public static LifeCycle Of(Type type)
		{
			if (s_cache.TryGetValue(type, out LifeCycle life)) return life;
			life = new LifeCycle();
			foreach (FieldInfo field in typeof(LifeCycle).GetFields())
				if (field.FieldType == typeof(MethodInfo)) field.SetValue(life, Find(type, field.Name));
			s_cache[type] = life;
			return life;
		}

		static MethodInfo Find(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null && !m.IsAbstract) return m;
			}
			return null;
		}
	}
}
