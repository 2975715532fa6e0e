// Stand-in for the game's server: its accounts (one per device login), kept in a JSON file of the server's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace StandInServer
{
	public sealed class Account
	{
		public string Cid { get; set; }
		public string Pid { get; set; }
		public string SupportId { get; set; }
		public string DeviceId { get; set; }
		public string Handle { get; set; }
		public string HandleId { get; set; }
		public long LastActivity { get; set; }
		public string PushToken { get; set; }
		public string AvatarKey { get; set; }
	}

	/// <summary>
	/// The accounts the server has made. A device logging in with no known cid gets a new anonymous
	/// account with a generated player handle; the file keeps them from one run to the next. Safe
	/// to use from the server's thread and its host's.
	/// </summary>
	public sealed class Accounts
	{
		private readonly string m_file;
		private readonly Dictionary<string, Account> m_byCid = new Dictionary<string, Account>();

		public Accounts(string a_file)
		{
			m_file = a_file;
			if (File.Exists(a_file))
			{
				foreach (Account account in JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(a_file)))
				{
					m_byCid[account.Cid] = account;
				}
			}
		}

		public Account Find(string a_cid)
		{
			Account account;
			lock (m_byCid)
			{
				return a_cid != null && m_byCid.TryGetValue(a_cid, out account) ? account : null;
			}
		}

		public IEnumerable<Account> All
		{
			get { lock (m_byCid) { return new List<Account>(m_byCid.Values); } }
		}

		/// <summary>The account whose player handle has id a_handleId.</summary>
		public Account FindHandle(string a_handleId)
		{
			foreach (Account account in All)
			{
				if (account.HandleId == a_handleId)
				{
					return account;
				}
			}
			return null;
		}

		/// <summary>The account whose player handle is named a_name.</summary>
		public Account FindName(string a_name)
		{
			foreach (Account account in All)
			{
				if (account.Handle == a_name)
				{
					return account;
				}
			}
			return null;
		}

		/// <summary>A new account for the device; the caller saves it with Save.</summary>
		public Account Create(string a_deviceId)
		{
			lock (m_byCid)
			{
				int number = m_byCid.Count + 1;
				Account account = new Account
				{
					Cid = Guid.NewGuid().ToString("N"),
					Pid = Guid.NewGuid().ToString("N"),
					SupportId = (100000 + number).ToString(),
					DeviceId = a_deviceId,
					Handle = "Player" + number,
					HandleId = Guid.NewGuid().ToString("N"),
				};
				m_byCid[account.Cid] = account;
				return account;
			}
		}

		public void Save()
		{
			File.WriteAllText(m_file, JsonSerializer.Serialize(All));
		}
	}
}
