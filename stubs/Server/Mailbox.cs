// Game server stand-in: the players' mailboxes and the leaderboards.
using System;
using System.Collections.Generic;
using System.Linq;
using Playground;

namespace GameServer
{
	public partial class Server
	{
		public class Mail
		{
			public MailHead Head;
			public MailBody Body;
		}

		public const string GlobalLeaderboard = "global_leaderboard";

		private long m_nextMailKey = 1;

		private static InfoMailbox MailboxInfo(Player p)
		{
			long now = Now();
			p.Mails.RemoveAll(m => m.Head.Expires > 0 && m.Head.Time + m.Head.Expires * 1000L < now);
			return new InfoMailbox { Mails = p.Mails.Select(m => m.Head).ToList() };
		}

		private void RegisterMailAndBoards()
		{
			On<ReqMailbox, RspMailbox>(CommType.REQ_MAILBOX, (s, r) => new RspMailbox { Mailbox = MailboxInfo(s.Player) });
			On<ReqMailSend, RspMailSend>(CommType.REQ_MAIL_SEND, (s, r) =>
			{
				Player to;
				if (!m_players.TryGetValue(r.To, out to))
					return Failed<RspMailSend>(Error.GENERIC);
				Mail m = new Mail
				{
					Head = new MailHead { MailKey = m_nextMailKey++, From = s.Player.Key, Title = r.Title, Time = Now(), Expires = r.Expires, Tags = r.Tags },
					Body = new MailBody { Message = r.Message, Data = r.Data }
				};
				to.Mails.Add(m);
				if (to.Session != null)
					to.Session.Send(CommType.MSG_MAILBOX_UPDATE, 0, new MsgMailboxUpdate { Type = MailboxUpdateType.NEW, Head = m.Head, MailKey = m.Head.MailKey });
				return new RspMailSend();
			});
			On<ReqMailBody, RspMailBody>(CommType.REQ_MAIL_BODY, (s, r) =>
			{
				Mail m = s.Player.Mails.FirstOrDefault(x => x.Head.MailKey == r.MailKey);
				return m != null ? new RspMailBody { Body = m.Body } : Failed<RspMailBody>(Error.NULL_DATA);
			});
			// Executing a mail takes it out of the mailbox and hands back its data.
			On<ReqMailExecute, RspMailExecute>(CommType.REQ_MAIL_EXECUTE, (s, r) =>
			{
				Mail m = s.Player.Mails.FirstOrDefault(x => x.Head.MailKey == r.MailKey);
				if (m == null)
					return Failed<RspMailExecute>(Error.NULL_DATA);
				s.Player.Mails.Remove(m);
				return new RspMailExecute { Player = s.Player.Payload(), Data = m.Body.Data };
			});
			On<ReqMailDelete, RspMailDelete>(CommType.REQ_MAIL_DELETE, (s, r) =>
				s.Player.Mails.RemoveAll(x => x.Head.MailKey == r.MailKey) > 0 ? new RspMailDelete() : Failed<RspMailDelete>(Error.NULL_DATA));

			On<ReqLeaderboardInfo, RspLeaderboardInfo>(CommType.REQ_LEADERBOARD_INFO, (s, r) =>
				r.Name == GlobalLeaderboard ? new RspLeaderboardInfo { Info = BoardInfo() } : Failed<RspLeaderboardInfo>(Error.NULL_DATA));
			On<ReqLeaderboardList, RspLeaderboardList>(CommType.REQ_LEADERBOARD_LIST, (s, r) =>
				new RspLeaderboardList { Boards = new List<InfoLeaderboard> { BoardInfo() } });
			On<ReqLeaderboardMemberInfo, RspLeaderboardMemberInfo>(CommType.REQ_LEADERBOARD_MEMBER_INFO, (s, r) =>
			{
				if (r.Name != GlobalLeaderboard)
					return Failed<RspLeaderboardMemberInfo>(Error.NULL_DATA);
				long key = r.SKey != null ? long.Parse(r.SKey) : r.IKey;
				LeaderboardEntity e = Board(r.IncProfile != 0).FirstOrDefault(x => x.IKey == key);
				return e != null ? new RspLeaderboardMemberInfo { Entity = e } : Failed<RspLeaderboardMemberInfo>(Error.NULL_DATA);
			});
			On<ReqLeaderboardMembersBetweenRanks, RspLeaderboardMembersBetweenRanks>(CommType.REQ_LEADERBOARD_MEMBERS_BETWEEN_RANKS, (s, r) =>
			{
				if (r.Name != GlobalLeaderboard)
					return Failed<RspLeaderboardMembersBetweenRanks>(Error.NULL_DATA);
				IEnumerable<LeaderboardEntity> e = Board(r.IncProfile != 0).Where(x => x.Rank >= r.Start && x.Rank <= r.Finish);
				return new RspLeaderboardMembersBetweenRanks { Entities = (r.Asc != 0 ? e.OrderByDescending(x => x.Rank) : e).ToList() };
			});
			On<ReqLeaderboardMembersBetweenScores, RspLeaderboardMembersBetweenScores>(CommType.REQ_LEADERBOARD_MEMBERS_BETWEEN_SCORES, (s, r) =>
			{
				if (r.Name != GlobalLeaderboard)
					return Failed<RspLeaderboardMembersBetweenScores>(Error.NULL_DATA);
				IEnumerable<LeaderboardEntity> e = Board(r.IncProfile != 0).Where(x => x.Score >= r.Start && x.Score <= r.Finish);
				return new RspLeaderboardMembersBetweenScores { Entities = (r.Asc != 0 ? e.OrderBy(x => x.Score) : e).ToList() };
			});
		}

		private InfoLeaderboard BoardInfo()
		{
			return new InfoLeaderboard { Name = GlobalLeaderboard, Type = "player" };
		}

		/// <summary>
		/// Every player ranked by xp, highest first (rank 1).
		/// </summary>
		private List<LeaderboardEntity> Board(bool profiles)
		{
			int rank = 0;
			return m_players.Values.OrderByDescending(p => p.Long("xp")).ThenBy(p => p.Key).Select(p => new LeaderboardEntity
			{
				SKey = p.Key.ToString(), IKey = p.Key, Name = p.Name, Score = p.Long("xp"), Rank = ++rank,
				Profile = profiles ? Tuning.Pack(p.Profile()) : null
			}).ToList();
		}
	}
}
