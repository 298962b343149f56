/*
 * Checks Notifier: a repeated Register moves a listener last, each is called once per Notify, one
 * added mid-pass waits for the next pass, and Unregister and ClearListeners remove listeners.
 */
using System.Collections.Generic;
using Playground.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public class UtilsTests
	{
		/// <summary>
		/// Subclass to call ClearListeners from the test.
		/// </summary>
		class Listeners : Notifier<List<string>>
		{
			public void Clear() { ClearListeners(); }
		}

		[Fact]
		public void NotifierCallsInOrderOnceEachAndLateAddsWaitForTheNextPass()
		{
			var n = new Listeners();
			var a = new List<string>();
			var b = new List<string>();
			n.Register(a);
			n.Register(b);
			n.Register(a); // moves a last
			var seen = new List<List<string>>();
			// The list added on the first call waits for the next pass, so this pass sees only b
			// then a.
			n.Notify(l => { seen.Add(l); if (seen.Count == 1) n.Register(new List<string>()); });
			Assert.Equal(new[] { b, a }, seen);

			n.Unregister(a);
			n.Unregister(b);
			seen.Clear();
			n.Notify(l => seen.Add(l));
			Assert.Single(seen); // the one added during the first pass

			n.Clear();
			seen.Clear();
			n.Notify(l => seen.Add(l));
			Assert.Empty(seen);
		}
	}
}
