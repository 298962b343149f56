using MsgPack;
using Playground.App;

namespace Playground.Extension
{
	/// <summary>
	/// The player's guild: the registered group it lives in and the guild tuning package.
	/// </summary>
	public class Guild
	{
		public Guild(Group group)
		{
			this.group = group;
			Update();
		}

		public Group group { get; private set; }
		public string name { get; private set; }
		public MessagePackObjectDictionary tuning { get; private set; }

		/// <summary>
		/// Re-reads the group after it changed.
		/// </summary>
		public void Update()
		{
			name = group.Name;
		}

		public void UpdateTuning(MessagePackObjectDictionary tuning)
		{
			this.tuning = tuning;
		}
	}
}
