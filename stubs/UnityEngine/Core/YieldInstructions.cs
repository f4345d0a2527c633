// Stand-in for Unity: what a coroutine can yield. null waits a frame, WaitForSeconds waits game time
// (Time.time), WaitForEndOfFrame waits for the end of the current frame, a Coroutine waits for it to finish,
// an IEnumerator runs nested, an AsyncOperation waits until isDone. AsyncOperation is the base that later
// parts of the stand-in subclass (web requests, scene loading): they complete it through Complete(), or
// override Poll(), which Host calls at the start of every frame while the operation is not done.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, EndOfFrame, Child, Operation }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		internal Wait wait;
		internal int yieldFrame;
		internal double resumeAt;
		internal object waitingFor;
		internal Coroutine parent;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}

	public partial class AsyncOperation : YieldInstruction
	{
		bool _isDone;
		float _progress;
		Action<AsyncOperation> _completed;

		public AsyncOperation() { Host.s_operations.Add(this); }

		public bool isDone => _isDone;
		public float progress { get => _isDone ? 1f : _progress; internal set => _progress = value; }

		// A handler added after completion runs at once, as in Unity.
		public event Action<AsyncOperation> completed
		{
			add { if (_isDone) Host.Call(() => value(this)); else _completed += value; }
			remove => _completed -= value;
		}

		internal virtual void Poll() { }

		internal void Complete()
		{
			if (_isDone) return;
			_isDone = true;
			Host.s_operations.Remove(this);
			Action<AsyncOperation> handlers = _completed;
			_completed = null;
			if (handlers != null)
				foreach (Action<AsyncOperation> handler in handlers.GetInvocationList())
					Host.Call(() => handler(this));
		}
	}
}
