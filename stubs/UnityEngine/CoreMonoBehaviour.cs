// Stand-in for Unity's MonoBehaviour: coroutines (with Unity's yield instructions), Invoke and print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public class WaitForSecondsRealtime : YieldInstruction { internal readonly float seconds; public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Phase { Update, Fixed, EndOfFrame }
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal readonly string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Phase phase;
		internal float resumeAt = float.NegativeInfinity;
		internal bool realtime;
		internal Func<bool> waitFor;
		internal int yieldFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner; root = routine; this.methodName = methodName;
			stack.Push(routine);
		}

		internal bool Ready(Phase p)
		{
			if (done || phase != p) return false;
			if (p == Phase.Update && Time.frameCount <= yieldFrame) return false;
			if ((realtime ? Time.realtimeSinceStartup : Time.time) < resumeAt) return false;
			return waitFor == null || waitFor();
		}

		// runs until the next yield that waits
		internal void Step()
		{
			phase = Phase.Update; resumeAt = float.NegativeInfinity; realtime = false; waitFor = null; yieldFrame = Time.frameCount;
			while (!done)
			{
				if (owner.destroyed || !owner.go.activeInHierarchy) { done = true; return; }
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); done = true; return; }
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) { done = true; return; }
					continue;
				}
				object y = top.Current;
				switch (y)
				{
					case null: return;
					case WaitForSeconds w: resumeAt = Time.time + w.seconds; return;
					case WaitForSecondsRealtime w: resumeAt = Time.realtimeSinceStartup + w.seconds; realtime = true; return;
					case WaitForEndOfFrame _: phase = Phase.EndOfFrame; return;
					case WaitForFixedUpdate _: phase = Phase.Fixed; return;
					case Coroutine c: if (!c.done) { waitFor = () => c.done; return; } continue;
					case AsyncOperation op: if (!op.isDone) { waitFor = () => op.isDone; return; } continue;
					case IEnumerator e: stack.Push(e); continue;
					default: return;
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly List<(string method, float at, float repeat)> invokes = new List<(string, float, float)>();

		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = value == null ? Reflect.Find(GetType(), methodName) ?? Reflect.FindMessage(GetType(), methodName, null)
				: Reflect.FindMessage(GetType(), methodName, value);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Begin(routine, methodName);
		}

		Coroutine Begin(IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine, methodName);
			coroutines.Add(c);
			StandIn.Track(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines) if (c.root == routine) c.done = true; Prune(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; Prune(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in coroutines) if (c.methodName == methodName) c.done = true; Prune(); }
		public void StopAllCoroutines() { foreach (Coroutine c in coroutines) c.done = true; coroutines.Clear(); }
		void Prune() => coroutines.RemoveAll(c => c.done);

		public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time, -1f));
		/// <summary>
		/// A repeat rate of zero or less makes this a single call. Unity does the same for zero,
		/// but throws a UnityException for negative rates and for positive rates up to 0.00001.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add((methodName, Time.time + time, repeatRate));
		public void CancelInvoke() => invokes.Clear();
		public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);
		public bool IsInvoking(string methodName) => invokes.Any(i => i.method == methodName);
		public bool IsInvoking() => invokes.Count > 0;

		internal void RunInvokes()
		{
			for (int i = 0; i < invokes.Count; i++)
			{
				var inv = invokes[i];
				if (Time.time < inv.at) continue;
				if (inv.repeat > 0) invokes[i] = (inv.method, inv.at + inv.repeat, inv.repeat);
				else invokes.RemoveAt(i--);
				MethodInfo m = Reflect.Find(GetType(), inv.method);
				if (m == null) Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + inv.method + " couldn't be called.");
				else StandIn.Call(this, m, null);
				if (destroyed) return;
			}
		}
	}
}
