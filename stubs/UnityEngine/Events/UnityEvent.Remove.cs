// Stand-in for Unity (part of UnityEvent used by the UGUI layer): removing a listener (ScrollRect drops its
// scrollbars' listeners when they change).
namespace UnityEngine.Events
{
	public partial class UnityEvent<T0>
	{
		public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);
	}
}
