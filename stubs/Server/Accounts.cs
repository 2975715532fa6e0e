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
	}

	/// <summary>
	/// The accounts the server has made. A device logging in with no known cid gets a new anonymous
	/// account with a generated player handle; the file keeps them from one run to the next.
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
			return a_cid != null && m_byCid.TryGetValue(a_cid, out account) ? account : null;
		}

		/// <summary>A new account for the device; the caller saves it with Save.</summary>
		public Account Create(string a_deviceId)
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

		public void Save()
		{
			File.WriteAllText(m_file, JsonSerializer.Serialize(new List<Account>(m_byCid.Values)));
		}
	}
}
