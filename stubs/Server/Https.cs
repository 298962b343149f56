// Game server stand-in: the HTTPS side, sign-in (create, validate, link) and the CMS packages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// A sign-in: a name and password (the SDK's guest, AccountType 0), tied to one player.
		/// </summary>
		private class Account
		{
			public string Pass;
			public Player Player;
		}

		private const int PlaygroundAccount = 0;
		private const long GameKey = 1;
		// The Manager.ProtoV the client must have (the SDK's default).
		private const sbyte SdkProtocolVersion = 0;

		private readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>();
		private readonly Dictionary<string, Player> m_linkCodes = new Dictionary<string, Player>();
		private readonly Random m_random = new Random();

		private async Task ServeHttps(HttpContext ctx)
		{
			string[] path = ctx.Request.Path.Value.Trim('/').Split('/');
			if (path.Length == 4 && path[0] == "cms")
			{
				Tuning.Package p = Tuning[path[3]];
				if (p == null)
				{
					ctx.Response.StatusCode = 404;
					return;
				}
				ctx.Response.Headers.ETag = p.ETag;
				ctx.Response.ContentType = "application/zip";
				ctx.Response.ContentLength = p.Zip.Length;
				if (ctx.Request.Method == "GET")
					await ctx.Response.Body.WriteAsync(p.Zip, 0, p.Zip.Length);
				return;
			}
			if (ctx.Request.Method != "POST" || path.Length != 6 || path[0] != "auth" || path[1] != "api")
			{
				ctx.Response.StatusCode = 404;
				return;
			}
			string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
			string answer;
			lock (m_lock)
				answer = Auth(path[2] == "link" ? "link" : path[5], body);
			ctx.Response.ContentType = "text/plain";
			await ctx.Response.WriteAsync(answer);
		}

		/// <summary>
		/// The answers AccountManager parses: "token,socketIP,gKey,pKey,transportProtoV,sdkProtoV,chatIP" or
		/// "failed,reason".
		/// </summary>
		private string Auth(string op, string body)
		{
			JObject req;
			try { req = JObject.Parse(body); }
			catch (Exception) { return "failed,invalid_auth_data"; }
			switch (op)
			{
				case "create":
					if ((int?)req["type"] != PlaygroundAccount)
						return (int?)req["type"] == null ? "failed,invalid_auth_type" : "failed,invalid_auth_data";
					string name = (string)req["name"];
					if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty((string)req["pass"]))
						return "failed,empty";
					// The same name and password again is the account signing in again (a reconnect repeats the create).
					if (m_accounts.ContainsKey(name))
						return m_accounts[name].Pass == (string)req["pass"] ? SignIn(m_accounts[name].Player) : "failed,invalid_auth_inuse";
					Account acc = new Account { Pass = (string)req["pass"], Player = NewPlayer() };
					m_accounts[name] = acc;
					return SignIn(acc.Player);
				case "validate":
				{
					Account a = Find(req);
					return a == null ? "failed,invalid_user" : SignIn(a.Player);
				}
				case "genLinkToken":
				{
					Account a = Find(req);
					if (a == null)
						return "failed,invalid_user";
					string code = m_random.Next(100000, 1000000).ToString();
					m_linkCodes[code] = a.Player;
					return code;
				}
				case "useLinkToken":
				{
					// The signed-in account now opens the player that made the code.
					Account a = Find(req);
					Player p;
					if (a == null || !m_linkCodes.TryGetValue((string)req["code"] ?? string.Empty, out p))
						return "failed,invalid_auth_info";
					m_linkCodes.Remove((string)req["code"]);
					a.Player = p;
					return "ok";
				}
				case "link":
				{
					// "dst" becomes another sign-in to the player of "src". Only name/password accounts can be checked.
					Account src = Find(req["src"] as JObject);
					JObject dst = req["dst"] as JObject;
					if (src == null)
						return "failed,invalid_user";
					if (dst == null || (int?)dst["type"] != PlaygroundAccount || string.IsNullOrEmpty((string)dst["name"]))
						return "failed,invalid_auth_data";
					Account existing;
					if (m_accounts.TryGetValue((string)dst["name"], out existing) && existing.Player != src.Player)
						return "failed,invalid_auth_inuse";
					m_accounts[(string)dst["name"]] = new Account { Pass = (string)dst["pass"], Player = src.Player };
					return SignIn(src.Player);
				}
			}
			return "failed,invalid_auth_type";
		}

		private Account Find(JObject req)
		{
			Account a;
			if (req == null || (int?)req["type"] != PlaygroundAccount || !m_accounts.TryGetValue((string)req["name"] ?? string.Empty, out a))
				return null;
			return a.Pass == (string)req["pass"] ? a : null;
		}

		private string SignIn(Player p)
		{
			p.Token = Guid.NewGuid().ToString("N");
			return string.Join(",", p.Token, Address, GameKey, p.Key, Playground.Transport.ServiceManager.ProtocolVersion, SdkProtocolVersion, Address);
		}
	}
}
