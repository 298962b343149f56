// Game server stand-in: the registry of script requests and messages, found by name, and the base handlers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameServer
{
	/// <summary>
	/// A script request: gets the request's MessagePack map as plain values (maps Dictionary&lt;string, object&gt;,
	/// arrays List&lt;object&gt;, integers long, floats float/double) and returns the reply data, usually
	/// Server.Success(...) or Server.Failure(...). The player's props go back with every reply.
	/// </summary>
	public delegate object ScriptHandler(Server server, Player player, Dictionary<string, object> args);

	/// <summary>
	/// A script message: no reply; args is the plain value sent (or null).
	/// </summary>
	public delegate void MessageHandler(Server server, Player player, object args);

	/// <summary>
	/// Marks a static ScriptHandler method as the player script request of that name (LocalPlayer.ScriptRequest).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ScriptRequestAttribute : Attribute
	{
		public readonly string Name;
		public ScriptRequestAttribute(string name) { Name = name; }
	}

	/// <summary>
	/// Marks a static MessageHandler method as the player script message of that name (LocalPlayer.ScriptMessage).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ScriptMessageAttribute : Attribute
	{
		public readonly string Name;
		public ScriptMessageAttribute(string name) { Name = name; }
	}

	/// <summary>
	/// Marks a static ScriptHandler method as the game script request or message of that name (App.Game).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class GameScriptAttribute : Attribute
	{
		public readonly string Name;
		public GameScriptAttribute(string name) { Name = name; }
	}

	public partial class Server
	{
		private readonly Dictionary<string, ScriptHandler> m_scriptRequests = new Dictionary<string, ScriptHandler>();
		private readonly Dictionary<string, MessageHandler> m_scriptMessages = new Dictionary<string, MessageHandler>();
		private readonly Dictionary<string, ScriptHandler> m_gameScripts = new Dictionary<string, ScriptHandler>();

		public Server()
		{
			foreach (Type t in typeof(Server).Assembly.GetTypes())
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					ScriptRequestAttribute req = m.GetCustomAttribute<ScriptRequestAttribute>();
					if (req != null)
						m_scriptRequests.Add(req.Name, m.CreateDelegate<ScriptHandler>());
					ScriptMessageAttribute msg = m.GetCustomAttribute<ScriptMessageAttribute>();
					if (msg != null)
						m_scriptMessages.Add(msg.Name, m.CreateDelegate<MessageHandler>());
					GameScriptAttribute game = m.GetCustomAttribute<GameScriptAttribute>();
					if (game != null)
						m_gameScripts.Add(game.Name, m.CreateDelegate<ScriptHandler>());
				}
			}
		}

		/// <summary>
		/// The reply envelope the client reads with GetSuccess/GetData.
		/// </summary>
		public static Dictionary<string, object> Success(object data = null)
		{
			return new Dictionary<string, object> { { "success", true }, { "data", data } };
		}

		/// <summary>
		/// A refused request: GetSuccess false, GetResponse the reason.
		/// </summary>
		public static Dictionary<string, object> Failure(string reason)
		{
			return new Dictionary<string, object> { { "success", false }, { "response", reason } };
		}

		/// <summary>
		/// The tutorial step reached, by its TutorialStepId name.
		/// </summary>
		[ScriptMessage("updateTutorial")]
		private static void UpdateTutorial(Server server, Player player, object args)
		{
			if (args is string)
				player["tutorial"] = args;
		}
	}
}
