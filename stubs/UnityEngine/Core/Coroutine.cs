// Stands in for Unity's coroutines: Coroutine, YieldInstruction and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		internal string m_MethodName;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal float m_WaitUntil;
		internal bool m_Done;
		internal int m_ParkFrame;
		internal int m_ParkFixed;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Root = routine;
			m_Stack.Push(routine);
		}

		internal bool isDone { get { return m_Done; } }

		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
			PlayerLoopRunner.RemoveCoroutine(this);
		}

		// Is the thing this coroutine waits on finished? 'phase' tells where in the frame we are.
		internal bool Ready(CoroutinePhase phase)
		{
			object w = m_Wait;
			if (w is WaitForEndOfFrame) return phase == CoroutinePhase.EndOfFrame;
			if (w is WaitForFixedUpdate) return phase == CoroutinePhase.FixedUpdate && PlayerLoopRunner.fixedSteps > m_ParkFixed;
			// anything else resumes after Update, at the earliest in the frame after the one it yielded in
			if (phase != CoroutinePhase.Update || Time.frameCount <= m_ParkFrame) return false;
			if (w == null) return true;
			if (w is WaitForSeconds) return Time.time >= m_WaitUntil;
			if (w is Coroutine c) return c.m_Done;
			if (w is AsyncOperation op) return op.isDone;
			if (w is CustomYieldInstruction cy)
			{
				try { return !cy.keepWaiting; }
				catch (Exception e) { Debug.LogException(e, m_Owner); Stop(); return false; }
			}
			if (w is IEnumerator) return true;
			return true;
		}

		// Runs the routine up to its next yield.
		internal void Step()
		{
			m_Wait = null;
			while (!m_Done && m_Stack.Count > 0)
			{
				IEnumerator top = m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, m_Owner);
					Finish();
					return;
				}
				if (m_Done) return;
				if (!more)
				{
					m_Stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					m_Stack.Push(nested);
					continue;
				}
				if (y is Coroutine other && other.m_Done) continue;
				if (y is AsyncOperation op && op.isDone)
				{
					// Unity still waits one frame for a finished operation.
				}
				m_Wait = y;
				if (y is WaitForSeconds ws) m_WaitUntil = Time.time + ws.m_Seconds;
				m_ParkFrame = Time.frameCount;
				m_ParkFixed = PlayerLoopRunner.fixedSteps;
				PlayerLoopRunner.Park(this);
				return;
			}
			Finish();
		}

		void Finish()
		{
			m_Done = true;
			m_Stack.Clear();
			if (m_Owner != null) m_Owner.m_Coroutines.Remove(this);
		}
	}

	internal enum CoroutinePhase { FixedUpdate, Update, EndOfFrame }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_End = -1f;
		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public override bool keepWaiting
		{
			get
			{
				// This stub reads Time.unscaledTime, which stays fixed within a frame, while
				// Unity's reads Time.realtimeSinceStartup.
				if (m_End < 0f) m_End = Time.unscaledTime + waitTime;
				bool wait = Time.unscaledTime < m_End;
				if (!wait) m_End = -1f;
				return wait;
			}
		}

		public override void Reset() { m_End = -1f; }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}
}
