/*
 * Keeps two independent listener lists, one per type parameter, and on notify hands each listener
 * to a delegate supplied by the caller. Each list is created on its first Register and set back to
 * null when its last listener is unregistered or ClearListeners runs.
 */
using System.Collections.Generic;

namespace Playground.Utils
{
	public class Notifier<T1, T2>
	{
		public delegate void NotifyDelT1 (T1 obj);
		public delegate void NotifyDelT2 (T2 obj);

		#region Properties
		
		protected List<T1> DelegatesT1 { get; set;}
		protected List<T2> DelegatesT2 { get; set;}
		
		#endregion
		
		//----------------------------
		#region Public Methods

		public Notifier()
		{
			
		}
		
		public void Register (T1 listener)
		{
			if(DelegatesT1 == null)
			{
				DelegatesT1 = new List<T1>();
				DelegatesT1.Add(listener);
				return;
			}
			
			// Removing first keeps one entry per listener and moves a listener that registers
			// again to the end of the notify order.
			DelegatesT1.Remove(listener); // Make sure we dont repeated registrations
			DelegatesT1.Add(listener);
		}

		public void Register (T2 listener)
		{
			if(DelegatesT2 == null)
			{
				DelegatesT2 = new List<T2>();
				DelegatesT2.Add(listener);
				return;
			}
			
			DelegatesT2.Remove(listener); // Make sure we dont repeated registrations
			DelegatesT2.Add(listener);
		}


		public void Unregister (T1 listener)
		{
			if(DelegatesT1 != null)
			{
				DelegatesT1.Remove(listener);
				
				int count = DelegatesT1.Count;
				// Setting the list back to null lets Register build a new list the next time a
				// listener is added.
				if(count == 0) DelegatesT1 = null;
			}
		}

		public void Unregister (T2 listener)
		{
			if(DelegatesT2 != null)
			{
				DelegatesT2.Remove(listener);
				
				int count = DelegatesT2.Count;
				if(count == 0) DelegatesT2 = null;
			}
		}
		
		public void NotifyT1 (NotifyDelT1 del)
		{
			if(DelegatesT1 != null)
			{
				// Walking a copy means listeners added or removed by a callback take effect on the
				// next notify, not during this pass.
				List<T1> snapshot = new List<T1>(DelegatesT1);
				int count = snapshot.Count;
				
				for(int i = 0; i < count; i++)
				{
					T1 listener = snapshot[i];
					del(listener);
				}
			}
		}

		public void NotifyT2 (NotifyDelT2 del)
		{
			if(DelegatesT2 != null)
			{
				List<T2> snapshot = new List<T2>(DelegatesT2);
				int count = snapshot.Count;
				
				for(int i = 0; i < count; i++)
				{
					T2 listener = snapshot[i];
					del(listener);
				}
			}
		}
		
		protected void ClearListeners()
		{
			if(DelegatesT1 != null)
				DelegatesT1 = null;

			if(DelegatesT2 != null)
				DelegatesT2 = null;
		}
		
		#endregion
	}
}
