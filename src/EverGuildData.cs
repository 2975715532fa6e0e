/*
 * Guild-level JSON data holding the last award time and an added weekly reward time split into
 * hours and minutes. UpdateData is the only in-code way to change the three values.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// OptIn means only the JsonProperty members are written, under the given keys.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class EverGuildData
{
	[JsonProperty("csrWeeklyRewardAddedTimeHours")]
	public int CsrWeeklyRewardAddedTimeHours { get; private set; }

	[JsonProperty("csrWeeklyRewardAddedTimeMinutes")]
	public int CsrWeeklyRewardAddedTimeMinutes { get; private set; }

	[JsonProperty("lastGuildAwardTime")]
	public DateTime LastGuildAwardTime { get; private set; }

	/// <summary>
	/// All three values are overwritten together, with no range check on the hours or minutes.
	/// </summary>
	public void UpdateData(DateTime a_lastGuildAwardTime, int a_csrWeeklyRewardAddedTimeHours, int a_csrWeeklyRewardAddedTimeMinutes)
	{
		LastGuildAwardTime = a_lastGuildAwardTime;
		CsrWeeklyRewardAddedTimeHours = a_csrWeeklyRewardAddedTimeHours;
		CsrWeeklyRewardAddedTimeMinutes = a_csrWeeklyRewardAddedTimeMinutes;
	}
}
