// Stand-in for Unity: MonoBehaviour, the base of scripts. Its messages (Awake, OnEnable, Start, Update,
// LateUpdate, OnGUI, OnDisable, OnDestroy, ...) are found by name (see LifeCycle) and called by Host.
// Coroutines: the first step runs inside StartCoroutine, the rest in Host.Frame (see Host.Coroutines.cs).
// Invoke calls a method by name after a delay in game time.
using System.Collections;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		public bool useGUILayout { get; set; } = true;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null.");
				return null;
			}
			if (_destroyed || _gameObject == null || !_gameObject._activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Host.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this) Host.StopCoroutine(routine);
		}

		public void StopAllCoroutines() => Host.StopCoroutines(this);

		public void Invoke(string methodName, float time) => Host.AddInvoke(this, methodName, time);

		public void CancelInvoke(string methodName) => Host.CancelInvokes(this, methodName);
	}
}
