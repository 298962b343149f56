using System.Collections.Generic;

using Playground.Utils;

namespace Playground.App
{
	/// <summary>
	/// The local mailbox: the mail heads the server sent at login, kept current from the new and expired mail
	/// pushes.
	/// </summary>
	public class Mailbox : Notifier<IMailboxDelegate>, Protocol.IMailboxDelegate
	{
		public Mailbox(InfoMailbox info)
		{
			Info = info;
			Manager.Instance.ProtoMailbox.Register(this);
		}

		public InfoMailbox Info { get; set; }

		public void OnMailReceived(MailHead head)
		{
			if (Info == null)
				Info = new InfoMailbox();
			if (Info.Mails == null)
				Info.Mails = new List<MailHead>();
			Info.Mails.Add(head);
			Notify(d => d.OnMailUpdated());
		}

		public void OnMailExpired(long mailKey)
		{
			if (Info != null && Info.Mails != null)
				Info.Mails.RemoveAll(m => m.MailKey == mailKey);
			Notify(d => d.OnMailUpdated());
		}
	}
}
