// Stand-in for Unity: UnityEvent with one argument and its listener delegate. Invoke calls the listeners in
// the order they were added; an exception in one is logged and the others still run.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public partial class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> listener in _listeners.ToArray()) Host.Call(() => listener(arg0));
		}
	}
}
