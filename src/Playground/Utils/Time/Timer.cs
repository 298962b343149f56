/*
 * Tracks a countdown whose start and length are read from a byte buffer, measured against
 * Playground.App.Manager.ServerNowUtc.
 */
using System;

namespace Playground.Utils.Time
{
	public class Timer
	{
		private ulong mStartTime;
		private uint mTime;
		
		//----------------------------
		#region Accessors
		
		public ulong startTime
		{
			get { return mStartTime; }
		}
		
		public uint time
		{
			get { return mTime; }
		}
		
		public ulong endTime
		{
			get { return startTime + time; }
		}

		public ulong now
		{
			get { return (ulong)Playground.App.Manager.ServerNowUtc; }
		}
		
		public uint elapsedTime
		{
			get { return (uint)(now - startTime); }
		}
		
		public uint remainingTime
		{
			get { return isRunning ? (uint)(endTime - now) : 0; }
		}
		
		public float percentElapsed
		{
			// Clamped to 0..1; for example, start 100, time 50 and now 125 give 25 / 50 = 0.5.
			get { return UnityEngine.Mathf.Clamp01(((float)elapsedTime)/((float)time)); }
		}
		
		public float percentRemaining
		{
			get { return 1.0f - percentElapsed; }
		}
		
		public bool isElapsed
		{
			get { return now > endTime; }
		}
		
		public bool isRunning
		{
			get { return !isElapsed; }
		}
		
		#endregion
		
		//----------------------------
		#region Public Methods
		
		public Timer(byte[] timer)
		{
			Update(timer);
		}
		
		public void Update(byte[] timer)
		{
			// Expects at least 12 bytes: a 64-bit start at offset 0 and a 32-bit duration at
			// offset 8, read in the machine's byte order.
			mStartTime = BitConverter.ToUInt64(timer, 0);
			mTime = BitConverter.ToUInt32(timer, 8);
		}
		
		public bool CanAccellerate(float timePerUnit, long maxUnits)
		{
			return (remainingTime < (timePerUnit * maxUnits));
		}
		
		public bool CanAccellerate(float timePerUnit, int maxUnits)
		{
			return (remainingTime < (timePerUnit * maxUnits));
		}
		
		public int GetAccellerateCost(float timePerUnit)
		{
			// Truncates the remaining time into units but charges at least 1 while running, so 30
			// remaining at 60 per unit still costs 1; an elapsed timer costs 0.
			return isRunning ? UnityEngine.Mathf.Max((int)((float)remainingTime / timePerUnit), 1) : 0;
		}
		
		#endregion
	}
}
