// NOT part of Unity's API: the Unity stand-in's scheduler for coroutines, Invoke and deferred Destroy
// (part of Host, see Host.cs).
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Host
	{
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var coroutine = new Coroutine(owner, routine);
			s_coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		// Runs the coroutine to its next yield and records what it waits for.
		static void Step(Coroutine c)
		{
			if (c.done) return;
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (System.Exception e) { Debug.LogException(e, c.owner); more = false; }
			if (c.done) return;
			if (!more) { Finish(c); return; }
			object yielded = c.routine.Current;
			c.yieldFrame = s_frame;
			c.waitingFor = yielded;
			c.wait = Coroutine.Wait.NextFrame;
			// Any yielded value not matched below, such as WaitForFixedUpdate, resumes on the next
			// frame here, whereas Unity resumes a WaitForFixedUpdate after the next physics step.
			switch (yielded)
			{
				case WaitForSeconds w:
					c.wait = Coroutine.Wait.Seconds;
					c.resumeAt = Time.s_time + w.seconds;
					break;
				case WaitForEndOfFrame _:
					c.wait = Coroutine.Wait.EndOfFrame;
					break;
				case Coroutine child:
					if (!child.done) { c.wait = Coroutine.Wait.Child; child.parent = c; }
					break;
				case AsyncOperation _:
					c.wait = Coroutine.Wait.Operation;
					break;
				case IEnumerator nested:
					Coroutine started = c.owner.StartCoroutine(nested);
					if (started != null && !started.done) { c.wait = Coroutine.Wait.Child; c.waitingFor = started; started.parent = c; }
					break;
			}
		}

		// A finished coroutine resumes the one waiting for it at once.
		static void Finish(Coroutine c)
		{
			c.done = true;
			Coroutine parent = c.parent;
			if (parent != null && !parent.done && parent.wait == Coroutine.Wait.Child && parent.waitingFor == c) Step(parent);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner._destroyed) { c.done = true; continue; }
				bool ready;
				if (endOfFrame) ready = c.wait == Coroutine.Wait.EndOfFrame;
				else
					switch (c.wait)
					{
						case Coroutine.Wait.NextFrame: ready = s_frame > c.yieldFrame; break;
						case Coroutine.Wait.Seconds: ready = s_frame > c.yieldFrame && Time.s_time >= c.resumeAt - 1e-6; break;
						case Coroutine.Wait.Operation: ready = s_frame > c.yieldFrame && ((AsyncOperation)c.waitingFor).isDone; break;
						default: ready = false; break;
					}
				if (ready) Step(c);
			}
			s_coroutines.RemoveAll(c => c.done);
		}

		internal static void StopCoroutine(Coroutine c) => c.done = true;

		internal static void StopCoroutines(Component owner)
		{
			foreach (Coroutine c in s_coroutines)
				if (c.owner == (object)owner) c.done = true;
		}

		//------------------------- Invoke

		sealed class PendingInvoke
		{
			public MonoBehaviour owner;
			public string methodName;
			public double at;
			public int frame;
		}

		static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay)
			=> s_invokes.Add(new PendingInvoke { owner = owner, methodName = methodName, at = Time.s_time + delay, frame = s_frame });

		internal static void CancelInvokes(Component owner, string methodName)
			=> s_invokes.RemoveAll(i => i.owner == (object)owner && (methodName == null || i.methodName == methodName));

		static void RunInvokes()
		{
			foreach (PendingInvoke invoke in s_invokes.ToArray())
			{
				if (invoke.frame >= s_frame || Time.s_time < invoke.at - 1e-6 || !s_invokes.Remove(invoke)) continue;
				if (invoke.owner._destroyed) continue;
				MethodInfo method = null;
				for (System.Type t = invoke.owner.GetType(); t != null && method == null; t = t.BaseType)
					method = t.GetMethod(invoke.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
				if (method == null) Debug.LogError("Trying to Invoke method: " + invoke.owner.GetType().Name + "." + invoke.methodName + " couldn't be called.");
				else Call(invoke.owner, method);
			}
		}

		//------------------------- Deferred destroy

		static readonly List<(Object obj, double at)> s_destroys = new List<(Object, double)>();

		internal static void QueueDestroy(Object obj, float delay) => s_destroys.Add((obj, Time.s_time + delay));

		static void RunDestroys()
		{
			for (int pass = 0; pass < 100; pass++)
			{
				var due = s_destroys.FindAll(d => d.at <= Time.s_time + 1e-6);
				if (due.Count == 0) return;
				s_destroys.RemoveAll(d => d.at <= Time.s_time + 1e-6);
				foreach (var d in due) d.obj.DestroyNow();
			}
		}
	}
}
