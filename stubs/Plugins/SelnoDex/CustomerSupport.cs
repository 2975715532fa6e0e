// Stands in for the device's customer support desk as the game's Java class com.SelnoDex.player.CustomerSupport offers
// it. Opening a ticket files it with the player's ids (CID, PID and support id) and the time it opened: the desk keeps
// its tickets on the device (<run>/Device/support-tickets.json), writes each to the device's log (logcat) and answers
// that it opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace com.SelnoDex.player
{
	public static class CustomerSupport
	{
		public class Ticket
		{
			public int Id { get; set; }
			public string Cid { get; set; }
			public string Pid { get; set; }
			public string SupportId { get; set; }
			public DateTime Opened { get; set; }
		}

		/// <summary>Opens a new ticket for the player of these ids; true once it is kept.</summary>
		public static bool OpenTicket(string a_cid, string a_pid, string a_supportId)
		{
			string file = OS.DeviceFile("support-tickets.json");
			List<Ticket> tickets = File.Exists(file) ? JsonSerializer.Deserialize<List<Ticket>>(File.ReadAllText(file)) : new List<Ticket>();
			Ticket ticket = new Ticket { Id = tickets.Count + 1, Cid = a_cid, Pid = a_pid, SupportId = a_supportId, Opened = DateTime.UtcNow };
			tickets.Add(ticket);
			File.WriteAllText(file, JsonSerializer.Serialize(tickets));
			AndroidLogger.LogInfo("CustomerSupport", string.Format("Opened ticket {0} for CID[{1}] PID[{2}] SupportID[{3}]", ticket.Id, a_cid, a_pid, a_supportId));
			return true;
		}
	}
}
