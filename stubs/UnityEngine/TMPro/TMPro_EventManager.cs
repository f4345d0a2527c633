// Stand-in for TextMesh Pro: TMPro_EventManager. TEXT_CHANGED_EVENT is raised with the text object each time a
// text's mesh (its textInfo) is rebuilt; a listener's exception is logged and the others still run.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public class FastAction<A>
	{
		readonly List<Action<A>> _delegates = new List<Action<A>>();

		public void Add(Action<A> rhs)
		{
			if (!_delegates.Contains(rhs)) _delegates.Add(rhs);
		}

		public void Remove(Action<A> rhs) => _delegates.Remove(rhs);

		public void Call(A a)
		{
			foreach (Action<A> d in _delegates.ToArray()) Host.Call(() => d(a));
		}
	}

	public static class TMPro_EventManager
	{
		public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
	}
}
