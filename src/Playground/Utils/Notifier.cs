using System.Collections.Generic;

namespace Playground.Utils
{
	/// <summary>
	/// Keeps an ordered list of listeners of type T; Notify hands each one to a delegate supplied
	/// by the caller.
	/// </summary>
	public class Notifier<T>
	{
		public delegate void NotifyDel (T obj);

		#region Properties
		
		protected List<T> Delegates { get; set;}
		
		#endregion
		
		//----------------------------
		#region Public Methods

		public Notifier()
		{
			
		}
		
		public void Register (T listener)
		{
			if(Delegates == null)
			{
				Delegates = new List<T>();
				Delegates.Add(listener);
				return;
			}

			// Removing first keeps each listener in the list once and moves a re-registered one to
			// the end of the call order.
			Delegates.Remove(listener); // Make sure we dont repeated registrations
			Delegates.Add(listener);
		}

		public void Unregister (T listener)
		{
			if(Delegates != null)
			{
				Delegates.Remove(listener);
				
				int count = Delegates.Count;
				// An emptied list is dropped so Notify does nothing and the next Register starts a
				// new list.
				if(count == 0) Delegates = null;
			}
		}
		
		public void Notify (NotifyDel del)
		{
			if(Delegates != null)
			{
				// A copy is walked, so listeners registered during this pass are first called on
				// the next Notify, and one that unregisters itself does not shift the others.
				T[] listeners = Delegates.ToArray();
				
				for(int i = 0; i < listeners.Length; i++)
				{
					T listener = listeners[i];
				  	del(listener);
				}
			}
		}

		protected void ClearListeners()
		{
			if(Delegates != null)
				Delegates = null;
		}

		#endregion
	}
}
