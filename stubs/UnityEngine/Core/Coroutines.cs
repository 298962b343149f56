// Stands in for UnityEngine.Coroutine and the yield instructions (WaitForSeconds, WaitForEndOfFrame...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Time, Realtime, EndOfFrame, Coroutine, Custom }

		internal MonoBehaviour m_owner;
		internal IEnumerator m_root;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;
		internal Wait m_wait;
		internal double m_until;
		internal int m_frame;
		internal bool m_waitEnd;
		internal object m_waitFor;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		internal float m_Seconds;

		public WaitForSecondsRealtime(float time) { m_Seconds = time; }

		/// <summary>
		/// Always false here, unlike Unity, where it stays true until the time has passed; the
		/// frame loop times this wait itself from m_Seconds.
		/// </summary>
		public override bool keepWaiting { get { return false; } }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
}
