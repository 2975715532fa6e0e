/*
 * Turns the public, protected and private methods of this MonoBehaviour into typed console
 * commands and carries them out against the running game. Awake hands both the instance and the
 * type to CSRCommandProcessor, which finds the methods marked with CSRCommand attributes. Most
 * commands check that a singleton they need exists (GameClient, Game.instance, GuildMenuUI,
 * PremiumUpgrades and others), change game state through it, and log what changed under the "CSR"
 * tag. Shared state is mostly the game's own, through GlobalStats and the managers; the only field
 * here is a static counter for memory dump file names. Helpers at the end do the work of several
 * commands: the stat replacers serve SetStat, the item helpers serve AddItem and RemoveItem, and
 * AddStarsToProgression serves AddStars. A few commands run as coroutines so they can wait a
 * frame, wait for the social panel to close, or delay the daily news.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Platform;
using Platform.CSR;
using Core;
using Platform.Login;
using Platform.Logging;
using Platform.Utility;
using Store;
using Accounting;
using Platform.DynamicMonetization;
using System.Collections;
using System.Reflection;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Command host component. Awake runs only once the GameObject is active, so registration needs
/// that. Several commands call StartCoroutine on this component, so it must stay enabled while they
/// run.
/// </summary>
public class CSRCommands : MonoBehaviour
{
	/// <summary>
	/// Suffix for memory dump file names. It is static and starts at zero in each process run, so
	/// the first dump of a new session writes to the same name as the first dump of an earlier
	/// session.
	/// </summary>
	static int m_nMemoryReportIndex = 0;

	void Awake()
	{
		// Setup command line entries.
		CSRCommandProcessor.RegisterCommands(this);
		// Registration is done with both the instance and the type because the class has instance
		// command methods and static ones, such as SetSkillPoints, SetTotalStars and AddStars.
		CSRCommandProcessor.RegisterCommands(GetType());
	}
	
	#region HelpCommands

	/// <summary>
	/// Special: Command to print the help output.
	/// <param name="a_searchPattern">string: Full or partial command to find.</param>
	/// </summary>
	[CSRCommand(
		m_command = "Help",
		m_description = "Help {command search pattern}: Lists all commands (optionally matching the pattern)."
	)]
	protected void HelpCommand(string a_searchPattern = null)
	{
		CSRCommandProcessor.PrintCommands(true, a_searchPattern); // Include help command? true.
	}

	[CSRCommand(
		m_command = "FPS",
		m_description = "FPS: Toggle display of FPS"
	)]
	protected void ToggleFPSDisplay()
	{
		// The FPSDisplay is kept on the CSRManager object, so it persists between calls. The first
		// call adds it, and a newly added component starts enabled. Each later call flips its
		// enabled flag.
		var fpsDisplay = CSRManager.Instance.GetComponent<FPSDisplay>();

		if(fpsDisplay == null)
		{
			CSRManager.Instance.gameObject.AddComponent<FPSDisplay>();
		}
		else
		{
			fpsDisplay.enabled = !fpsDisplay.enabled;
		}
	}
	
	[CSRCommand(
		m_command = "SystemInfo",
		m_description = "Display version, memory, and other values"
	)]
	protected void SystemInfo()
	{
		// These are copies of the display resolution, not the window size; they are reduced to an
		// aspect ratio below.
		int width = Screen.currentResolution.width;
		int height = Screen.currentResolution.height;

		// Divides both sides by the smallest shared factor from 2 to 199, and repeats until none
		// is left. For 1920x1080 it divides by 2 three times to reach 240x135, then by 3 to reach
		// 80x45, then by 5 to reach 16x9, which has no shared factor, so the log shows 16:9. A
		// shared factor of 200 or more is never removed.
		while (true)
		{
			bool changed = false;

			for (int j = 2; j < 200; j++)
			{
				if (width % j == 0 && height % j == 0)
				{
					width /= j;
					height /= j;
					changed = true;
					break;
				}
			}

			if (!changed)
				break;
		}

		// Screen.width and Screen.height give the current window, while the ratio comes from
		// Screen.currentResolution, so on a windowed player the two can disagree.
		Logger.LogStatus("CSR", string.Format("Screen size {0}x{1} dpi {2} res {3}:{4} ori {5}", Screen.width, Screen.height, Screen.dpi, width, height, Screen.orientation));
		// Argument 0, the memory size, is printed last, after the operating system (slot 1) and
		// its version (slot 2).
		Logger.LogStatus("CSR", string.Format("OS ver {1} {2} mem {0:N0}mb", OS.GetSystemMemorySize(), OS.GetOperatingSystem(), OS.GetVersion()));
		// The free storage estimate is in bytes; dividing by 1024 twice gives whole megabytes,
		// rounded down by integer division.
		Logger.LogStatus("CSR", string.Format("Storage free {0:N0}mb", OS.EstimateFreeStorageBytes() / 1024 / 1024));
		Logger.LogStatus("CSR", string.Format("Memory resident {0:N0}kb virtual {1:N0}kb", OS.GetResidentSize() / 1024, OS.GetVirtualSize() / 1024));
		Logger.LogStatus("CSR", string.Format("Network internet {0}", Application.internetReachability));
		Logger.LogStatus("CSR", string.Format("Unity ver {0} plat {1} lang {2}", Application.unityVersion, Application.platform, Application.systemLanguage));
		Logger.LogStatus("CSR", string.Format("Game ver {0}", ClientConfig.Instance().GetVersionInformation(true)));
	}

	[CSRCommand(
		m_command = "Version",
		m_description = "Version: Shows current client version and build revision."
	)]
	protected void ShowVersion()
	{
		Logger.LogStatus("CSR", ClientConfig.Instance().GetVersionInformation(true));
	}

	/// <summary>
	/// Comparison for List.Sort that orders entries by m_nMemoryUsed, largest first. b minus a is
	/// positive when b uses more, and returning 1 then places b ahead of a. Equal sizes return 0
	/// and keep no defined order.
	/// </summary>
	private int CompareMemoryUsage(MemoryUsage a, MemoryUsage b)
	{
		int nDelta = b.m_nMemoryUsed - a.m_nMemoryUsed;

		if (nDelta < 0)
		{
			return -1;
		}
		else if (nDelta > 0)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Running totals for one runtime type, built by DumpMemory: the number of objects found and
	/// the sum of their runtime sizes in bytes.
	/// </summary>
	class MemoryUsage
	{
		public System.Type m_Type;
		public int m_nCount;
		public int m_nMemoryUsed;
	}

	[CSRCommand(
		m_command = "ReportMemoryUsage",
		m_description = "ReportMemoryUsage: Reports memory usage to the console."
	)]
	protected void ReportMemoryUsage()
	{
		// Logs only the process sizes, in kilobytes, and writes no file, unlike DumpMemory.
		Logger.LogStatus("CSR", string.Format("Resident Size: {0}k, Virtual Size: {1}k\n", OS.GetResidentSize() / 1024, OS.GetVirtualSize() / 1024));
	}

	[CSRCommand(
		m_command = "DumpMemory",
		m_description = "DumpMemory: Writes a memory usage report to local storage."
	)]
	protected void DumpMemory()
	{
		// Resources.FindObjectsOfTypeAll with UnityEngine.Object also returns inactive objects and
		// loaded assets outside the scene, so the report covers more than the active hierarchy.
		UnityEngine.Object[] objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));

		Dictionary<System.Type, MemoryUsage> memUsage = new Dictionary<System.Type, MemoryUsage>();

		foreach (UnityEngine.Object obj in objects)
		{
			MemoryUsage use = null;

			// Groups by exact runtime type. The first object of a type creates its entry; later
			// objects of that type only raise the count and the byte total.
			if (!memUsage.TryGetValue(obj.GetType(), out use))
			{
				use = new MemoryUsage();
				use.m_Type = obj.GetType();
				memUsage[obj.GetType()] = use;
			}

			use.m_nCount++;
			use.m_nMemoryUsed += Profiler.GetRuntimeMemorySize(obj);
		}

		{
			List<MemoryUsage> sorted = new List<MemoryUsage>();

			foreach (KeyValuePair<System.Type, MemoryUsage> pair in memUsage)
			{
				sorted.Add(pair.Value);
			}

			// After sorting, the type that uses the most memory is written first.
			sorted.Sort(CompareMemoryUsage);

			StringBuilder sb = new StringBuilder();

			{
				sb.Append(string.Format("Resident Size: {0}k, Virtual Size: {1}k\n", OS.GetResidentSize() / 1024, OS.GetVirtualSize() / 1024));
				sb.Append("----------------------------\n");
				sb.Append("OBJECTS\n");
				sb.Append("----------------------------\n");

				foreach (MemoryUsage usage in sorted)
				{
					sb.Append(string.Format("Type: {0}, Count: {1}, Memory Used: {2} bytes\n", usage.m_Type.Name, usage.m_nCount, usage.m_nMemoryUsed));
				}

				// The Android external files directory is used when it is non-null; otherwise the
				// stable files directory is used. The index is raised only after the write, so the
				// logged path matches the written file, and the next dump gets the next number.
				string path = (OS.GetAndroidExternalFilesDirectory() ?? OS.GetStableFilesDirectory(false)) + "/MemoryReport_" + m_nMemoryReportIndex.ToString() + ".log";
				Serializer.WriteAllText(path, sb.ToString());
				m_nMemoryReportIndex++;
				Logger.LogStatus("CSR", string.Format("Memory Report {0} dumped.", path));
			}
		}
	}

	/// <summary>
	/// Relies only on PrivacyPolicy.OptOut; this method clears no PlayerPrefs keys itself.
	/// </summary>
	[CSRCommand(
		m_description = "ClearPrivacySettings: Clears privacy PlayerPrefs."
	)]
	protected void ClearPrivacySettings()
	{
		PrivacyPolicy.OptOut();
	}

	[CSRCommand(
		m_description = "GetPNToken: Displays the push notification token."
	)]
	protected void GetPNToken()
	{
		Logger.LogStatus("CSR", string.Format("PNToken: {0}", KIClientPN.Instance().Token));
	}

	[CSRCommand(
		m_description = "GetLoginIDs: Displays the client CID, PID, and SupportID."
	)]
	protected void GetLoginIDs()
	{
		string cid = null;
		string pid = null;
		string supportID = null;

		// All three IDs come back through out parameters in one call and are logged as they are,
		// null included.
		LoginIDs.GetAll(out cid, out pid, out supportID);

		Logger.LogStatus("CSR", string.Format("ContactID: {0}", cid));
		Logger.LogStatus("CSR", string.Format("ProfileID: {0}", pid));
		Logger.LogStatus("CSR", string.Format("SupportID: {0}", supportID));
		// If Social.localUser is not a Platform.Login.IAuthUser, the cast yields null and the next
		// two lines print "No Player Handle" and "0".
		Platform.Login.IAuthUser user = Social.localUser as Platform.Login.IAuthUser;
		bool handlePresent = user != null && user.playerHandle != null;
		Logger.LogStatus("CSR", string.Format("HandleID: {0}", (handlePresent)?user.playerHandle.id:"No Player Handle"));
		Logger.LogStatus("CSR", string.Format("AccountID: {0}", (user != null && !user.id.IsNullOrEmpty())? user.id : "0"));
	}

	#endregion

	#region ExplicitCommands

	/// <summary>
	/// The result arrives later through the callback, which only logs it. A null sku, the default,
	/// is passed unchanged to Purchasing.Purchase.
	/// </summary>
	[CSRCommand(
		m_description = "PurchaseSku: Starts the purchasing flow for a sku."
	)]
	protected void PurchaseSku(string a_sku = null)
	{		
		Logger.LogStatus("CSR", "CSR about to try to purchase SKU: " + a_sku);
		string sku = a_sku;
		
		Purchasing.Purchase(sku, 
			 delegate(Purchasing.Response response) {
			Logger.LogStatus("CSR", response.ToString());
		});
	}

	[CSRCommand(
		m_command = "RestartTutorial",
		m_description = "Resets all tutorials"
	)]
	public void RestartTutorial()
	{
		// Stops before the tutorial reset and menu toggle if GameClient is missing.
		if(!GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Command failed - Missing GameClient Instance");
			return;
		}
		// ToggleCSRMenu runs after the reset, so the menu changes state only when the reset call
		// returns normally.
		EverClickerTutorialManager.Instance.RestartTutorialsCSR();
		CSRManager.Instance.ToggleCSRMenu();
	}

	[CSRCommand(
		m_command = "StartTutorial",
		m_description = "Force start a tutorial"
	)]
	public void StartTutorialCommand(int a_tutorialID)
	{		
		// No guard here: the ID goes straight to the tutorial manager, unlike RestartTutorial,
		// which checks for GameClient first.
		EverClickerTutorialManager.Instance.ForceStartTutorialCSR(a_tutorialID);
	}

	[CSRCommand(
		m_command = "ClearTutorial",
		m_description = "Remove all active tutorials"
	)]
	public void ClearTutorialCommand()
	{
		EverClickerTutorialManager.Instance.ForceClearTutorialsCSR();
	}

	[CSRCommand(
		m_command = "PostChats",
		m_description = "PostChats: a_count, a_keyword"
	)]
	public void PostChats(int a_count, string a_keyword)
	{
		// Both arguments are required and are passed unchanged to ChatManager's fill routine.
		ChatManager.Instance.DebugFillChatWithMessages(a_count, a_keyword);
	}

	[CSRCommand(
		m_command = "CollectGuildEventRewards",
		m_description = "Sim guild point payout"
	)]
	public void CollectGuildEventRewards(int a_points)
	{
		// Acts only when the selected guild menu shows the leaderboard view. Any other view makes
		// the command do nothing, without a log entry.
		if (GuildMenuUI.Instance.SelectedMenu.View as GuildMenuLeaderboardView != null)
		{
			GuildMenuLeaderboardView glv = GuildMenuUI.Instance.SelectedMenu.View as GuildMenuLeaderboardView;
			glv.CSRCreateRewardScreen(a_points);
			CSRManager.Instance.ToggleCSRMenu();
		}
	}

	[CSRCommand(
		m_command = "ShowGuildError",
		m_description = "show error dialog for guild error"
	)]
	public void ShowGuildError(int a_errorCode = 0)
	{
		StartCoroutine(ShowGuildErrorCR(a_errorCode));
	}

	public IEnumerator ShowGuildErrorCR(int a_errorCode)
	{
		// Toggles the menu first, then yields one frame, so DisplayError runs on the frame after
		// the toggle.
		CSRManager.Instance.ToggleCSRMenu();
		yield return null;
		// C# enum casts accept any int, so a value outside GuildErrorCode reaches DisplayError
		// unchanged.
		Core.Common.GuildErrorCode gec = (Core.Common.GuildErrorCode)a_errorCode;
		EverGuildManager.Instance().DisplayError(gec);
	}

	[CSRCommand(
		m_command = "AddGuildScore",
		m_description = "adds points to your guild score"
	)]
	public void AddGuildScore(int a_score)
	{
		// Guild score changes need a local guild; without one the command logs and stops.
		if (EverGuildManager.Instance().LocalGuildInfo == null)
		{
			Logger.LogError("CSR", "local player isnt in guild");
			return;
		}

		// A false result means the request could not be sent; the third argument is passed as
		// null.
		if (!EverGuildManager.Instance().UpdateGuildScore(EverGuildManager.Instance().LocalGuildInfo.GuildID, a_score, null))
		{
			Logger.LogError("CSR", "failed to send message to server");
		}
	}
	
	[CSRCommand(
		m_command = "SetHalo",
		m_description = "sets your halo on or off"
	)]
	public void SetHalo(bool a_val)
	{
		Platform.Utility.MonoSingleton<FriendManager>.Instance.CSRSetPlayerHalo(a_val);
	}

	[CSRCommand(
		m_command = "PostGameEventChat",
		m_description = "Posts a game event chat"
	)]
	private void PostGameEventChat(int a_gameEventType, string a_playerName)
	{
		// Only event type 0 is handled: it sends a member-joined message, with the given name, on
		// the local guild's member chat channel. Any other value does nothing.
		if (a_gameEventType == 0)
		{
			EverChat.SendMemberJoinedMessage(EverGuildManager.Instance().LocalGuildInfo.MemberChatChannel, a_playerName);
		}
	}

	[CSRCommand(
		m_command = "SetWeeklyRewardAddedTime",
		m_description = "Add time to guild weekly event complete."
	)]
	private void SetWeeklyRewardAddedTime(int a_hours = 0, int a_minutes = 0)
	{
		// The leaderboard is refreshed right after a send that succeeds, and only if the guild UI
		// exists and its selected view is the leaderboard.
		if (!EverGuildManager.Instance().CSRUpdateWeeklyRewardAddedTime(a_hours, a_minutes))
		{
			Logger.LogError("CSR", "failed to send message to server");
			return;
		}
		else
		{
			if (GuildMenuUI.Instance != null && GuildMenuUI.Instance.SelectedMenu.View as GuildMenuLeaderboardView != null)
			{
				GuildMenuLeaderboardView glv = GuildMenuUI.Instance.SelectedMenu.View as GuildMenuLeaderboardView;
				glv.Refresh();
			}
		}
	}

	[CSRCommand(
		m_command = "ResetLastRewardTime",
		m_description = "resets guild weekly event"
	)]
	private void ResetLastRewardTime(int a_minutes = 2)
	{
		// Defaults to 2 minutes. On success it refreshes a visible leaderboard view, like
		// SetWeeklyRewardAddedTime.
		if (!EverGuildManager.Instance().CSRResetLastRewardTime(a_minutes))
		{
			Logger.LogError("CSR", "Failed to send request to server");
		}
		else
		{
			if (GuildMenuUI.Instance != null && GuildMenuUI.Instance.SelectedMenu.View as GuildMenuLeaderboardView != null)
			{
				GuildMenuLeaderboardView glv = GuildMenuUI.Instance.SelectedMenu.View as GuildMenuLeaderboardView;
				glv.Refresh();
			}
		}
	}

	[CSRCommand(
		m_command = "ServerAddAvatar",
		m_description = "Adds a premium avatar to server."
	)]
	private void ServerAddAvatar( string a_avatar )
	{
		// A null or empty avatar id returns before any request and logs nothing.
		if( string.IsNullOrEmpty( a_avatar ) )
		{
			return;
		}

		if( !EverGuildManager.Instance().CSRAddAvatar( a_avatar ) )
		{
			Logger.LogError( "CSR", "failed to send message to server" );
		}
	}

	[CSRCommand(
		m_command = "ServerRemoveAvatar",
		m_description = "removed a premium avatar from server."
	)]
	private void ServerRemoveAvatar( string a_avatar )
	{
		// Same guard as ServerAddAvatar: an empty id returns silently.
		if( string.IsNullOrEmpty( a_avatar ) )
		{
			return;
		}

		if( !EverGuildManager.Instance().CSRRemoveAvatar( a_avatar ) )
		{
			Logger.LogError( "CSR", "failed to send message to server" );
		}
	}

	[CSRCommand(
		m_command = "ClearTutorialID",
		m_description = "Remove IDs from persist"
	)]
	public void ClearTutorialIDCommand(int a_id1 = -1, int a_id2 = -1, int a_id3 = -1)
	{		
		// Each id is cleared only if positive, so the -1 defaults skip unused slots. For example,
		// ClearTutorialID 5 7 clears 5 and 7 and ignores the third slot.
		if(a_id1 > 0)
		{
			EverClickerTutorialManager.Instance.ClearTutorialID(a_id1);
		}
		if(a_id2 > 0)
		{
			EverClickerTutorialManager.Instance.ClearTutorialID(a_id2);
		}
		if(a_id3 > 0)
		{
			EverClickerTutorialManager.Instance.ClearTutorialID(a_id3);
		}
		// START_NEW_LOOP is posted and the menu is toggled even when no id was cleared.
		Game.instance.StateMachine.Post(Game.Events.START_NEW_LOOP, null, true);
		CSRManager.Instance.ToggleCSRMenu();
	}
	
	#endregion
	
	#region Player Commands
	
	[CSRCommand(
		m_command = "SetGold",
		m_description = "Sets to the gold amount")]
	private void SetGold(BigInteger a_goldAmount)
	{
		if(!GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Command failed - Missing GameClient Instance");
			return;
		}

		// The old balance is read before Set so the log can show both values. CreatePurchaseInfo
		// tags the change with Ledger.Reason.CSR.
		BigInteger prevGold = GameClient.Instance.CurrentGold;
		GameClient.Instance.Gold.Set( a_goldAmount, GameClient.CreatePurchaseInfo( Ledger.Reason.CSR ));
		Logger.LogStatus("CSR", string.Format("SetGold - NewValue[{0}] OldValue[{1}]", GameClient.Instance.CurrentGold.ToDisplayString(), prevGold.ToDisplayString()));
	}
	
	[CSRCommand(
		m_command = "AddGold",
		m_description = "Adds to the gold amount")]
	private void AddGoldCommand(BigInteger a_goldAmount = null)
	{
		if(!GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Command failed - Missing GameClient Instance");
			return;
		}

		// BigInteger here accepts null, so null marks "no argument" and is replaced by a fixed
		// default built from a decimal string.
		if( a_goldAmount == null )
			a_goldAmount = new BigInteger("10000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");
		
		BigInteger prevGold = GameClient.Instance.CurrentGold;
		// Adds to the balance instead of replacing it; the before and after values are read around
		// the call for the log.
		GameClient.Instance.AddGold(a_goldAmount, false);
		Logger.LogStatus("CSR", string.Format("AddGold - NewValue[{0}] OldValue[{1}]", GameClient.Instance.CurrentGold.ToDisplayString(), prevGold.ToDisplayString()));
	}
	
	[CSRCommand(
		m_command = "SpawnGold",
		m_description = "Spawns gold")]
	private void SpawnGoldCommand(BigInteger a_goldAmount = null, int a_spawnAmount = 10)
	{
		// With no amount given, 10 gold is spread over the spawns.
		if(a_goldAmount == null)
		{
			a_goldAmount = (ulong)10;
		}
		// The number of pickups is capped at 100.
		if(a_spawnAmount > 100)
		{
			a_spawnAmount = 100;
		}
		// The amount is raised to at least the number of pickups. For example, amount 5 with 20
		// pickups becomes amount 20; amount 10 with 150 pickups becomes 100 pickups and amount
		// 100.
		if(a_goldAmount < a_spawnAmount)
		{
			a_goldAmount = a_spawnAmount;
		}
		
		InventoryManager.SpawnGold(a_goldAmount, a_spawnAmount);
	}
	
	[CSRCommand(
		m_command = "SetEssence",
		m_description = "Sets to the essence amount")]
	private void SetEssence(BigInteger a_essenceAmount)
	{
		if(!GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Command failed - Missing GameClient Instance");
			return;
		}
		
		// Same pattern as SetGold: read the old value, Set with a CSR purchase info, then log new
		// and old.
		BigInteger prevEssence = GameClient.Instance.CurrentEssence;
		GameClient.Instance.Essence.Set( a_essenceAmount, GameClient.CreatePurchaseInfo( Ledger.Reason.CSR ));
		Logger.LogStatus("CSR", string.Format("SetEssence - NewValue[{0}] OldValue[{1}]", GameClient.Instance.CurrentEssence.ToDisplayString(), prevEssence.ToDisplayString()));
	}
	
	[CSRCommand(
		m_command = "AddEssence",
		m_description = "Adds essence")]
	private void AddEssenceCommand(BigInteger a_essenceAmount = null)
	{
		if(!GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Command failed - Missing GameClient Instance");
			return;
		}
		
		// Default essence amount when none is given; unlike AddGold, the add is tagged with a CSR
		// purchase info.
		if(a_essenceAmount == null)
		{
			a_essenceAmount = new BigInteger("1000000000000000000000");
		}
		
		BigInteger prevEssence = GameClient.Instance.CurrentEssence;
		GameClient.Instance.AddEssence(a_essenceAmount, GameClient.CreatePurchaseInfo( Ledger.Reason.CSR ));
		Logger.LogStatus("CSR", string.Format("AddEssence - NewValue[{0}] OldValue[{1}]", GameClient.Instance.CurrentEssence.ToDisplayString(), prevEssence.ToDisplayString()));
	}

	[CSRCommand(
		m_command = "PrintGoldVariableValues",
		m_description = "logs gold variable values")]
	private void PrintGoldVariableValues()
	{
		// Read-only: logs four drop-amount stats and changes nothing.
		Logger.LogStatus("CSR", "GlobalStats.BossGoldDropAmount = " + GlobalStats.BossGoldDropAmount.ToString());
		Logger.LogStatus("CSR", "GlobalStats.TimeGateEnemyGoldDropAmount = " + GlobalStats.TimeGateEnemyGoldDropAmount.ToString());
		Logger.LogStatus("CSR", "GlobalStats.GoldenEnemyGoldDropAmount = " + GlobalStats.GoldenEnemyGoldDropAmount.ToString());
		Logger.LogStatus("CSR", "GlobalStats.GoldDropAmount = " + GlobalStats.GoldDropAmount.ToString());
	}

	[CSRCommand(
		m_command = "SpawnEssence",
		m_description = "Spawns essence")]
	private void SpawnEssenceCommand(BigInteger a_essenceAmount = null, int a_spawnAmount = 1)
	{
		// Defaults to 1 essence over 1 pickup. Unlike SpawnGoldCommand, neither value is clamped.
		if(a_essenceAmount == null)
		{
			a_essenceAmount = (ulong)1;
		}
		
		InventoryManager.SpawnEssence(a_essenceAmount, a_spawnAmount);
	}
	
	[CSRCommand(
		m_command = "SetGems",
		m_description = "Sets to the gems amount")]
	private void SetGems(BigInteger a_gemAmount)
	{
		if(!GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Command failed - Missing GameClient Instance");
			return;
		}
		
		// Replaces the gem balance, with the same read, set and log order as SetGold.
		BigInteger prevGems = GameClient.Instance.CurrentGems;
		GameClient.Instance.Gems.Set( a_gemAmount, GameClient.CreatePurchaseInfo( Ledger.Reason.CSR ));
		Logger.LogStatus("CSR", string.Format("SetGems - NewValue[{0}] OldValue[{1}]", GameClient.Instance.CurrentGems.ToDisplayString(), prevGems.ToDisplayString()));
	}
	
	[CSRCommand(
		m_command = "AddGems",
		m_description = "Adds gems to your player")]
	private void AddGemsCommand(BigInteger a_gemAmount = null)
	{
		if(!GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Command failed - Missing GameClient Instance");
			return;
		}

		// Default gem amount used when the argument is null.
		if(a_gemAmount == null)
		{
			a_gemAmount = new BigInteger("1000000000000000000000");
		}
		
		BigInteger prevGems = GameClient.Instance.CurrentGems;
		GameClient.Instance.AddGems(a_gemAmount, GameClient.CreatePurchaseInfo( Ledger.Reason.CSR ));
		Logger.LogStatus("CSR", string.Format("AddGems - NewValue[{0}] OldValue[{1}]", GameClient.Instance.CurrentGems.ToDisplayString(), prevGems.ToDisplayString()));
	}
	
	[CSRCommand(
		m_command = "SetSkillPoints",
		m_description = "Sets to the SkillPoints amount")]
	public static void SetSkillPoints(BigInteger a_skillPointsAmount)
	{
		// Static so the static AddStarsToProgression can call it. It still needs a GameClient
		// instance and returns early without one.
		if(!GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Command failed - Missing GameClient Instance");
			return;
		}
		
		BigInteger prevSkillPoints = GameClient.Instance.CurrentSkillPoints;
		GameClient.Instance.SkillPoints.Set( a_skillPointsAmount, GameClient.CreatePurchaseInfo( Ledger.Reason.CSR ));
		Logger.LogStatus("CSR", string.Format("SetSkillPoints - NewValue[{0}] OldValue[{1}]", GameClient.Instance.CurrentSkillPoints.ToDisplayString(), prevSkillPoints.ToDisplayString()));
	}
	
	[CSRCommand(
		m_command = "AddSkillPoints",
		m_description = "Adds SkillPoints")]
	private void AddSkillPointsCommand(BigInteger a_skillPointsAmount = null)
	{
		if(!GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Command failed - Missing GameClient Instance");
			return;
		}
		
		// With no argument, the amount equals the current balance but is at least 50, so the
		// balance roughly doubles: 30 points gain 50 and reach 80, and 200 points gain 200 and
		// reach 400.
		if(a_skillPointsAmount == null)
		{
			a_skillPointsAmount = GameClient.Instance.CurrentSkillPoints;
			if(a_skillPointsAmount < 50)
			{
				a_skillPointsAmount = 50;
			}
		}
		
		BigInteger prevSkillPoints = GameClient.Instance.CurrentSkillPoints;
		// The purchase info carries the CSR reason, a "CSR" label and the hero skill template item
		// type.
		GameClient.Instance.AddSkillPoints(a_skillPointsAmount, GameClient.CreatePurchaseInfo( Ledger.Reason.CSR, "CSR", GameClient.GameItemType.HERO_SKILL_TEMPLATE ));
		
		// The map UI is refreshed only if it exists, so an open map shows the new total.
		if(HomeworldMapUI.Instance != null)
		{
			HomeworldMapUI.Instance.UpdateUI();
		}
		
		Logger.LogStatus("CSR", string.Format("AddSkillPoints - NewValue[{0}] OldValue[{1}]", GameClient.Instance.CurrentSkillPoints.ToDisplayString(), prevSkillPoints.ToDisplayString()));
	}

	[CSRCommand(
		m_command = "SetCauldronLevel",
		m_description = "Sets the cauldron to a specific level"
		)]
	private void SetCauldronLevel(int a_level)
	{
		// FeastHall is reached through its static instance field; nothing is changed while it is
		// null.
		if(FeastHall.m_instance == null)
		{
			Logger.LogError("CSR", "SetCauldronLevel - Failed because FeastHall is null");
			return;
		}

		// The level is not range-checked; the visual is updated after the value is stored.
		FeastHall.m_instance.CauldronLevel = a_level;
		FeastHall.m_instance.UpdateCauldronVisual();

		Logger.LogStatus("CSR", "SetCauldronLevel - Cauldron Level is now - " + FeastHall.m_instance.CauldronLevel);
	}
	#endregion

	#region Simulation Commands
	[CSRCommand(
		m_command = "KillEnemy",
		m_description = "kill the current enemy"
		)]
	private void KillEnemyCommand()
	{
		FightData cur = Game.instance.Combat.CurrentFight;
		// Damage equal to the remaining health is dealt only when a fight with a living target
		// exists.
		if(cur != null && cur.Sim != null && cur.Sim.curHealth > 0)
		{
			Game.instance.DealDirectDamage(cur.Sim.curHealth);
		}
	}

	[CSRCommand(
		m_command = "SetDPS",
		m_description = "Sets the current DPS to an amount")]
	private void SetDPSCommand(BigInteger a_dpsAmount)
	{
		// The value is handed to the combat override as it is; this method does no validation.
		Game.instance.Combat.SetDPSOverride(a_dpsAmount);
	}
	
	[CSRCommand(
		m_command = "SetHeroLevel",
		m_description = "Sets a hero by name to a specific level")]
	private void SetHeroLevelCommand(long a_heroLevel, string a_heroName = null)
	{
		if(Game.instance == null || !GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Game is not in a valid state to run this command");
			return;
		}

		// A non-empty name looks the hero up; otherwise the current hero is used. With an empty
		// name and no current hero, the error shows an empty name.
		HeroInstance hero = (!string.IsNullOrEmpty(a_heroName)) ? GameClient.Instance.GetHeroInstanceByName(a_heroName) : Game.instance.CurrentHero;
		if(hero == null)
		{
			Logger.LogError("CSR", string.Format("Hero '{0}' cannot be found.", a_heroName));
			return;
		}
		
		// The level must be positive.
		if(a_heroLevel <= 0)
		{
			Logger.LogError("CSR", string.Format("Cannot set hero level to [{0}] Must be a positive value", a_heroLevel));
			return;
		}
		
		// Moving forward goes through LevelUp with the difference, for example level 10 to 25
		// calls LevelUp(15). An equal level calls LevelUp(0). Moving backward writes the level
		// stat directly and logs a warning.
		if(a_heroLevel >= hero.HeroLevel)
		{
			long levelsToGain = a_heroLevel - hero.HeroLevel;
			hero.LevelUp(levelsToGain);
		}
		else
		{
			Logger.LogWarning("CSR", "Setting Hero Level backwards. This can mess up level tracking and other stats.");
			hero.HeroStats.HeroLevel.Set(a_heroLevel);
		}
		
		// FindObjectsOfType returns only active objects, so only visible hero panels refresh their
		// upgrade buttons.
		HeroPanel[] allPanels = GameObject.FindObjectsOfType<HeroPanel>();
		foreach(HeroPanel panel in allPanels)
		{
			panel.UpdateHeroUpgradeButtons();
		}
	}

	#endregion
	
	#region Item Commands

	[CSRCommand(
		m_command = "AddItem",
		m_description = "Adds to ALL items")]
	private void AddItemCommand(string a_itemName = "all", int a_quantity = 1)
	{
		// The name "all" (any case) adds the quantity to every item; any other name adds to that
		// one item. Persistence is written in both cases.
		AddItemHelper(a_itemName, a_quantity, true);
	}
	
	[CSRCommand(
		m_command = "AddItemID",
		m_description = "Adds to a specific item")]
	private void AddItemIDCommand(int a_itemTID, int a_quantity)
	{
		// The item lookup is checked before the quantity, so an unknown TID is reported even when
		// the quantity is also invalid.
		ItemAsset item = InventoryManager.FindItemByTID(a_itemTID);
		if(item == null)
		{
			Logger.LogError("CSR", "Unable to get item with TID - " + a_itemTID);
			return;
		}
		if( a_quantity <= 0 )
		{
			Logger.LogError("CSR", "Cannot Add to All Items with Quantity - " + a_quantity);
			return;
		}

		InventoryManager.AddItem(item, a_quantity, true, new PurchaseInfo( Ledger.Reason.CSR ));
		// A banner with the item's icon and name is shown after the item is added.
		ItemBannerManager.Instance.ShowGeneric(item.IconTID, item.Name, false);
	}

	[CSRCommand(
		m_command = "AddLotsOfItems",
		m_description = "Adds a lot of items")]
	private void AddLotsOfItems(int a_quantity = 1000)
	{
		// Same as AddItem with "all", with a default of 1000 of each item.
		AddItemHelper("all", a_quantity, true);
	}

	[CSRCommand(
		m_command = "RemoveItem",
		m_description = "Removes item quantity")]
	private void RemoveItem(string a_itemName = "all", int a_quantity = 1)
	{
		// Defaults remove one of every item.
		RemoveItemHelper(a_itemName, a_quantity, true);
	}
	
	[CSRCommand(
		m_command = "RemoveAllItems",
		m_description = "Removes all items")]
	private void RemoveAllItems()
	{
		// Removes at most 999 of each item; an item held in larger numbers keeps the rest.
		RemoveItem("all", 999);
	}

	[CSRCommand(
		m_command = "SpawnItem",
		m_description = "Spawns items")]
	private void SpawnItemCommand(int a_numberToSpawn = 1, bool a_useBossLoot = false)
	{
		// Both loot tables must exist, even though only one is used below.
		if(Game.instance == null || Game.instance.ItemProgression == null || Game.instance.BossItemProgression == null)
		{
			Logger.LogError("CSR", "Game/ItemProgression is null!");
			return;
		}
		
		// Zero or a negative count becomes one spawn.
		if(a_numberToSpawn <= 0)
		{
			a_numberToSpawn = 1;
		}

		LootTableAsset lootTable = (!a_useBossLoot)?Game.instance.ItemProgression : Game.instance.BossItemProgression;
		
		// Each pass makes a separate loot roll from the chosen table, tagged with the CSR reason.
		for(int numSpawned = 0; numSpawned < a_numberToSpawn; numSpawned++)
		{
			InventoryManager.SpawnLoot(lootTable, a_useBossLoot, null, new PurchaseInfo( Ledger.Reason.CSR ));
		}
		Logger.LogStatus("CSR", "SpawnItem - Successfully tried to spawn items");
	}

	[CSRCommand(
		m_command = "SetStat",
		m_description = "Sets a Global stat")]
	private void SetStatCommand(string a_statName, string a_statValue)
	{
		// Looks the stat up by name in GlobalStats; an unknown name logs and stops.
		Stat stat = GlobalStats.GetStat(a_statName);
		if(stat == null)
		{
			Logger.LogError("CSR", string.Format("Unable obtain '{0}' stat.", a_statName));
			return;
		}

		Type statType = stat.GetType();

		// String stats skip all parsing: the stat is swapped for a new StatString holding the raw
		// text.
		if(statType == typeof(StatString))
		{
			ReplaceStatString(a_statName, a_statValue, GlobalStats.Table);
			return;
		}

		// Runtime names of generic types end in a backtick and the type-parameter count, for
		// example StatList`1, so the split leaves "StatList" for the switches below. The first
		// generic argument chooses the parser.
		string statTypeName = stat.GetType().Name.Split('`')[0];
		Type generType = stat.GetType().GetGenericArguments()[0];
		string statStringValue = a_statValue;

		// BigInteger values are parsed with the game's numeric abbreviator.
		if( generType == typeof( BigInteger ))
		{
			BigInteger actualStatValue;
			actualStatValue = BigInteger.CreateWithValueZero;
			if(Game.instance && !Game.instance.m_numericAbbreviator.TryParse(statStringValue, out actualStatValue))
			{
				Logger.LogError("CSR", string.Format("Cannot parse '{0}' as BigInteger.", statStringValue));
				return;
			}
			// StatList is swapped for a list holding one child stat with the value, and Stat for a
			// plain stat set to the value. A formula stat is rebuilt, and any other kind is
			// reported as unsupported.
			switch(statTypeName)
			{
				case "StatList":
					ReplaceStatList(a_statName, actualStatValue, GlobalStats.Table);
					break;
				case "Stat":
					ReplaceStat(a_statName, actualStatValue, GlobalStats.Table);
					break;
				case "StatFormula":
					ReplaceFormula<BigInteger>(a_statName, "5", GlobalStats.Table);
					break;
				default:
					SetStatNotSupported(statTypeName);
					break;
			}
		}
		else if(generType == typeof(BigFloat))
		{
			BigFloat actualStatValue;
			// BigFloat values use BigFloat.TryParse, then take the same three-way choice as the
			// BigInteger branch.
			if(!BigFloat.TryParse(statStringValue, out actualStatValue))
			{
				Logger.LogError("CSR", string.Format("Cannot parse '{0}' as BigFloat.", statStringValue));
				return;
			}
			switch(statTypeName)
			{
				case "StatList":
					ReplaceStatList(a_statName, actualStatValue, GlobalStats.Table);
					break;
				case "Stat":
					ReplaceStat(a_statName, actualStatValue, GlobalStats.Table);
					break;
				case "StatFormula":
					ReplaceFormula<BigFloat>(a_statName, "5", GlobalStats.Table);
					break;
				default:
					SetStatNotSupported(statTypeName);
					break;
			}
		}
		else if(generType.IsPrimitive)
		{
			object actualStatValue;
			object[] parseValues = new object[] { statStringValue, null };
			// Reflection finds the primitive's static TryParse(string, out T); MakeByRefType
			// matches the out parameter. Invoke writes the parsed value back into parseValues[1],
			// which is why that slot starts as null.
			MethodInfo tryparse = generType.GetMethod("TryParse", new Type[] { typeof(string), generType.MakeByRefType() });
			if((bool)tryparse.Invoke(null, parseValues))
			{
				actualStatValue = parseValues[1];
			}
			else
			{
				Logger.LogError("CSR", string.Format("Cannot parse '{0}' as primitive.", statStringValue));
				return;
			}

			// Only long and double are handled past this point; other primitives such as int or
			// float parse but are then reported as unsupported.
			if(generType == typeof(long))
			{
				long statValue = (long)actualStatValue;
				switch(statTypeName)
				{
					case "StatList":
						ReplaceStatList(a_statName, statValue, GlobalStats.Table);
						break;
					case "Stat":
						ReplaceStat(a_statName, statValue, GlobalStats.Table);
						break;
					case "StatFormula":
						ReplaceFormula<long>(a_statName, "5", GlobalStats.Table);
						break;
					default:
						SetStatNotSupported(statTypeName);
						break;
				}
			}
			else if(generType == typeof(double))
			{
				double statValue = (double)actualStatValue;
				switch(statTypeName)
				{
					case "StatList":
						ReplaceStatList(a_statName, statValue, GlobalStats.Table);
						break;
					case "Stat":
						ReplaceStat(a_statName, statValue, GlobalStats.Table);
						break;
					case "StatFormula":
						ReplaceFormula<double>(a_statName, "5", GlobalStats.Table);
						break;
					default:
						SetStatNotSupported(statTypeName);
						break;
				}
			}
			else
			{
				SetStatNotSupported(statTypeName);
				return;
			}
		}
		else
		{
			SetStatNotSupported(statTypeName);
			return;
		}
	}

	[CSRCommand(
		m_command = "SetOwnedPet",
		m_description = "Adds pet.")]
	private void SetOwnedPet(int a_petTID = 0)
	{
		// Unlocks the pet and then makes it active; the TID defaults to 0.
		PetManager.Instance.UnlockPet(a_petTID);
		PetManager.Instance.SetActivePet(a_petTID);
	}

	[CSRCommand(
		m_command = "DisOwnPet",
		m_description = "Removes pet.")]
	private void DisOwnPet(int a_petTID = 0)
	{
		PetManager.Instance.LockPet(a_petTID);
		// The active pet is set to -1 only when it is the pet that was just locked.
		if(PetManager.Instance.ActivePetTID == a_petTID)
		{
			PetManager.Instance.SetActivePet(-1);
		}
	}

	#endregion

	#region Level/Program Commands

	[CSRCommand(
		m_command = "SetLevel",
		m_description = "Sets the simulation to a level")]
	private void SetLevelCommand(long a_level, long a_numberDefeated = 0)
	{
		// Runs only while the combat GameScreen exists and is active.
		if( GameScreen.Instance != null && GameScreen.Instance.gameObject.activeSelf)
		{
			if(a_level <= 0)
			{
				Logger.LogError("CSR", "Invalid level to set to - " + a_level);
				return;
			}
			if(a_numberDefeated < 0)
			{
				Logger.LogError("CSR", "Invalid number defeated to set to - " + a_numberDefeated);
				return;
			}

			// The defeated count is clamped to one below the fights in that level. For example,
			// with 10 fights and 15 requested, it becomes 9.
			if(a_numberDefeated >= CombatHelpers.FightsInLevel(a_level))
			{
				a_numberDefeated = CombatHelpers.FightsInLevel(a_level) - 1;
			}

			// The current and highest level stats are all overwritten with a_level, so setting a
			// lower level also lowers the highest-level stats.
			GlobalStats.CurrentLevel.Set(a_level);
			GlobalStats.CurrentDefeatedCount.Set(a_numberDefeated);
			GlobalStats.HighestLevel.Set(a_level);
			GlobalStats.HighestLevelPlaythrough.Set(a_level);
			
			// Combat reloads its level state from the stats just written, which is why the scrub
			// comes last.
			Game.instance.Combat.LevelScrubFromPersistence();
		}
		else
		{
			Logger.LogError("CSR", "Command must be run during combat game play");
		}
	}

	[CSRCommand(
		m_command = "ClearPersist",
		m_description = "Clears all persisted data")]
	private void ClearPersistCommand()
	{
		Singleton<PersistenceManager>.Instance().CSRClearAllData();
	}

	[CSRCommand(
		m_command = "NewGamePlus",
		m_description = "End the current game, going to the next NG+")]
	private void NewGamePlusCommand(bool a_starEarned = true, bool a_showRewards = true)
	{
		if(!Game.instance)
		{
			Logger.LogError("CSR", "Game.instance does not exist, NG+ cannot be invoked!");
			return;
		}

		// Clears combat visuals before ending the game: it hides the current world, fades the time
		// devourer world in, hides its transition object, and removes the current enemy. Each step
		// runs only if its object exists.
		if (Game.instance.Combat != null && Game.instance.Combat.Planet != null)
		{
			Game.instance.Combat.Planet.HideCurrentWorld();
			if (Game.instance.Combat.Planet.TimeDevourerWorld != null)
			{
				World currentWorld = Game.instance.Combat.Planet.GetTimeDevourerWorld();
				if (currentWorld != null)
				{
					currentWorld.SetWorldEnvironment("Fade In");
				}
				TimeDevourerVisual currentVisual = Game.instance.Combat.Planet.TimeDevourerWorld;
				if (currentVisual != null && currentVisual.ScreenTransitionObject != null)
				{
					currentVisual.ScreenTransitionObject.transform.parent.gameObject.SetActive(false);
				}
			}
			if (Game.instance.Combat.CurrentFight != null && Game.instance.Combat.CurrentFight.EnemyObject != null)
			{
				// The enemy object is deactivated and its reference on the fight is cleared.
				Game.instance.Combat.CurrentFight.EnemyObject.SetActive(false);
				Game.instance.Combat.CurrentFight.EnemyObject = null;
			}
		}
		// The time devourer defeat is recorded before EndOfGame receives the star and reward
		// flags.
		Game.instance.TimeDevourerDefeatedEndGame();
		Game.instance.EndOfGame(a_starEarned, a_showRewards);
	}

	[CSRCommand(
		m_command = "TapJoy",
		m_description = "Triggers the event popup for tapjoy")]
	private void TapJoyCommand()
	{
		// A prize event is created only when none is active; otherwise the command does nothing.
		if(!PrizeEventControl.IsEventActive)
		{
			PrizeEventControl.CreatePrizeEvent(null);
		}
	}

	[CSRCommand(
		m_command = "ResetCooldowns",
		m_description = "Resets hero ability cooldowns")]
	private void ResetCooldownsCommand()
	{
		// Needs GameClient; all hero cooldowns are reset in one call.
		if(!GameClient.HasInstance)
		{
			Logger.LogError("CSR", "Command failed - Missing GameClient Instance");
			return;
		}
		
		GameClient.Instance.ResetHeroCooldowns();
	}

	#endregion

	#region Premium Upgrades

	[CSRCommand(
		m_command = "AutoClicker",
		m_description = "Set the current auto clicker level")]
	private void AutoClickerCommand(int a_level = -1)
	{
		// Instance() can return null, which is checked before any change.
		PremiumUpgrades premiumUpgrades = Singleton<PremiumUpgrades>.Instance();
		if(premiumUpgrades == null)
		{
			Logger.LogError("CSR", "Unable to access PremiumUpgrades");
			return;
		}

		// -1 (the default) means one above the current level, for example level 3 becomes 4. Other
		// values from 0 up are set directly, and values below -1 are rejected.
		if( a_level < -1 )
		{
			Logger.LogError("CSR", "Invalid level to set the AutoClicker - " + a_level);
			return;
		}

		long currentPotLevel = a_level;
		if( currentPotLevel <= -1 )
		{
			currentPotLevel = Singleton<PremiumUpgrades>.Instance().AutoClickLevel + 1;
		}
		
		premiumUpgrades.SetAutoClickLevel(currentPotLevel, true);
		Logger.LogStatus("CSR", string.Format("Auto Clicker level set to level {0}", currentPotLevel));
	}

	[CSRCommand(
		m_command = "TreasureVault",
		m_description = "Set treasure vault level")]
	private void TreasureVaultCommand(int a_level = -1)
	{
		// Same rule as AutoClickerCommand: -1 raises the vault by one level, and other
		// non-negative values are set directly.
		PremiumUpgrades premiumUpgrades = Singleton<PremiumUpgrades>.Instance();
		if(premiumUpgrades == null)
		{
			Logger.LogError("CSR", "Unable to access PremiumUpgrades");
			return;
		}
		if( a_level < -1 )
		{
			Logger.LogError("CSR", "Invalid level to set the TreasureVault - " + a_level);
			return;
		}
		
		long currentPotLevel = a_level;
		if( currentPotLevel <= -1 )
		{
			currentPotLevel = Singleton<PremiumUpgrades>.Instance().TreasureVaultLevel + 1;
		}
		premiumUpgrades.SetTreasureVaultLevel(currentPotLevel, true);
		Logger.LogStatus("CSR", string.Format("Treasure Vault level set to level {0}", currentPotLevel));
	}

	[CSRCommand(
		m_command = "PotOfGold",
		m_description = "Set PotOfGold vault level")]
	private void PotOfGoldCommand(int a_level = 1)
	{
		// Defaults to setting level 1 directly; values below -1 are rejected.
		PremiumUpgrades premiumUpgrades = Singleton<PremiumUpgrades>.Instance();
		if(premiumUpgrades == null)
		{
			Logger.LogError("CSR", "Unable to access PremiumUpgrades");
			return;
		}
		if( a_level < -1 )
		{
			Logger.LogError("CSR", "Invalid level to set the PotOfGold - " + a_level);
			return;
		}

		long currentPotLevel = a_level;
		if( currentPotLevel <= -1 )
		{
			currentPotLevel = Singleton<PremiumUpgrades>.Instance().PotOfGoldLevel + a_level;
		}
		premiumUpgrades.SetPotOfGoldLevel(currentPotLevel, true);
		Logger.LogStatus("CSR", string.Format("PotOfGold level set to level {0}", currentPotLevel));
	}

	[CSRCommand(
		m_command = "BootsOfSpeed",
		m_description = "Set BootsOfSpeed level")]
	private void BootsOfSpeedCommand(int a_level = 1)
	{
		// Defaults to setting level 1 directly; values below -1 are rejected.
		PremiumUpgrades premiumUpgrades = Singleton<PremiumUpgrades>.Instance();
		if(premiumUpgrades == null)
		{
			Logger.LogError("CSR", "Unable to access PremiumUpgrades");
			return;
		}
		if( a_level < -1 )
		{
			Logger.LogError("CSR", "Invalid level to set the BootsOfSpeed - " + a_level);
			return;
		}

		long currentPotLevel = a_level;
		if( currentPotLevel <= -1 )
		{
			currentPotLevel = Singleton<PremiumUpgrades>.Instance().BootsOfSpeedLevel + a_level;
		}
		premiumUpgrades.SetBootsOfSpeed(currentPotLevel, true);
		Logger.LogStatus("CSR", string.Format("BootsOfSpeed level set to level {0}", currentPotLevel));
	}


	#endregion

	#region Prizes

	[CSRCommand(
		m_command = "SpawnPrize",
		m_description = "Spawns a prize orb"
		)]
	private void SpawnPrizeCommand()
	{
		// Spawns a prize orb through the prize progression with 0.0 and true as the two arguments.
		if(Game.instance == null || Game.instance.PrizeProgression == null)
		{
			Logger.LogError("CSR", "Cannot use command because Game.instance/PrizeProgression is null");
			return;
		}
		
		Game.instance.PrizeProgression.CSRSpawnPrize(0.0f, true);
	}

	#endregion

	#region Spirits

	[CSRCommand(
		m_command = "SummonSpirit",
		m_description = "Summons spirit by name")]
	private void SummonSpirit(string a_spiritName = null)
	{
		// An empty name is treated as not found. Either way a failed lookup logs and lists every
		// spirit through LogSpirits.
		SpiritTemplateAsset spirit = (string.IsNullOrEmpty(a_spiritName))?null : Game.instance.SpiritProgression.GetSpirit(a_spiritName);
		if(spirit == null)
		{
			Logger.LogError("CSR", "Cannot find spirit by name - " + a_spiritName);
			LogSpirits();
			return;
		}

		// The summon result is logged, not checked.
		bool success = Game.instance.SpiritProgression.SummonSpirit(spirit);
		Logger.LogStatus("CSR", string.Format("SummonSpirit - Attempt to summon Spirit[{0}] Passed[{1}]", spirit, success));
	}

	[CSRCommand(
		m_command = "SetSpiritLevel",
		m_description = "Set spirit level")]
	private void SetSpiritLevel(string a_spiritName, int a_level)
	{
		SpiritTemplateAsset spirit = (string.IsNullOrEmpty(a_spiritName))?null : Game.instance.SpiritProgression.GetSpirit(a_spiritName);
		if(spirit == null)
		{
			Logger.LogError("CSR", "Cannot find spirit by name - " + a_spiritName);
			LogSpirits();
			return;
		}

		// A successful level-up raises the spend-essence client event, so listeners react as they
		// would to a normal essence spend.
		bool success = Game.instance.SpiritProgression.LevelUpSpirit(spirit, a_level);
		if(success)
		{
			GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_SPEND_ESSENCE);
		}
		Logger.LogStatus("CSR", string.Format("SummonSpirit - Attempt to summon Spirit[{0}] Passed[{1}]", spirit, success));
	}

	[CSRCommand(
		m_command = "ClearSpirits",
		m_description = "Removes all Spirits")]
	private void ClearSpirits()
	{
		// Clears spirits by resetting the spirit progression's persisted state.
		Game.instance.SpiritProgression.ResetPersistence();
	}

	#endregion

	#region Star/Zodiac Commands
	[CSRCommand(
		m_command = "TotalStars",
		m_description = "Sets the total stars. Does NOT effect Zodiac"
		)]
	public static void SetTotalStars(long a_starAmount)
	{
		// Negative totals are refused and logged at status level, not as errors.
		if(a_starAmount < 0)
		{
			Logger.LogStatus("CSR", "Total star amount value must be >= 0. - " + a_starAmount);
			return;
		}
		
		long prevStars = GlobalStats.TotalStars.Value;
		GlobalStats.TotalStars.Set(a_starAmount);
		
		// The star text is updated only when the game screen exists.
		if(GameScreen.Instance != null)
		{
			GameScreen.Instance.SetStarText();
		}

		// The new-game count and the time devourer level count are set to the same value as the
		// total. This is why AddStarsToProgression reads the new-game count before calling here.
		GlobalStats.NewGameCount.Set(a_starAmount);
		GlobalStats.TimeDevourerLevelCount.Set(a_starAmount);
		
		if(HomeworldMapUI.Instance != null)
		{
			HomeworldMapUI.Instance.UpdateUI();
		}
		
		Logger.LogStatus("CSR", string.Format("SetTotalStars - Now[{0}] Previous[{1}]", GlobalStats.TotalStars.Value, prevStars));
	}
	
	[CSRCommand(
		m_command = "AddStars",
		m_description = "Adds and advanced progression to stars"
		)]
	public static void AddStars(int a_addCount)
	{
		AddStarsToProgression(a_addCount);
	}
	
	[CSRCommand(
		m_command = "SetZodiacStars",
		m_description = "Sets the current zodiac star amount")]
	private void SetZodiacStars(long a_starAmount)
	{
		if(a_starAmount < 0)
		{
			Logger.LogStatus("CSR", "Zodiac star amount value must be >= 0. - " + a_starAmount);
			return;
		}
		
		// Stars are capped at the current zodiac's StarAmount; for example, 7 requested with a
		// StarAmount of 5 stores 5.
		int zodiacIndex = 0;
		Zodiac zodiac = Game.instance.GetCurrentZodiac(out zodiacIndex);
		if(zodiac == null)
		{
			Logger.LogError("CSR", "Unable to get a zodiac using - current zodiac index [" + zodiacIndex + "]");
			return;
		}

		long newZodiacStarValue = a_starAmount;
		
		if(a_starAmount > zodiac.StarAmount)
		{
			newZodiacStarValue = zodiac.StarAmount;
		}

		long prevZodiacStars = GlobalStats.CurrentZodiacStars.Value;
		GlobalStats.CurrentZodiacStars.Set(newZodiacStarValue);
		
		Logger.LogStatus("CSR", string.Format("Current ZodiacIndex[{0}] NewStars[{1}] OldStars[{2}]", zodiacIndex, newZodiacStarValue, prevZodiacStars));
	}
	
	[CSRCommand(
		m_command = "SetZodiac",
		m_description = "Sets zodiac index and stars")]
	private void SetZodiacIndex(int a_zodiacIndex, long a_zodiacStars = 0)
	{
		// Negative index or stars are refused.
		if(a_zodiacIndex < 0 || a_zodiacStars < 0)
		{
			Logger.LogStatus("CSR", "Zodiac Index/Stars value must be >= 0. index - " + a_zodiacIndex + " ; stars - " + a_zodiacStars);
			return;
		}
		
		// An index past the last zodiac becomes Count, one past the end, with stars 0. For
		// example, with 12 zodiacs, an index of 20 stores 12.
		if(a_zodiacIndex > Game.instance.ZodiacProgression.Zodiacs.Count-1)
		{
			a_zodiacIndex = Game.instance.ZodiacProgression.Zodiacs.Count;
			a_zodiacStars = 0;
		}
		else
		{
			// A valid index keeps the index and caps the stars at that zodiac's StarAmount.
			Zodiac zodiac = Game.instance.ZodiacProgression.Zodiacs[a_zodiacIndex];
			if(a_zodiacStars > zodiac.StarAmount)
			{
				a_zodiacStars = zodiac.StarAmount;
			}
		}
		
		long prevZodiacIndex = GlobalStats.CurrentZodiac.Value;
		long prevZodiacStars = GlobalStats.CurrentZodiacStars.Value;
		GlobalStats.CurrentZodiac.Set(a_zodiacIndex);
		GlobalStats.CurrentZodiacStars.Set(a_zodiacStars);
		
		Logger.LogStatus("CSR", string.Format("Current ZodiacIndex[{0}] OldIndex[{1}] NewStars[{2}] OldStars[{3}]", a_zodiacIndex, prevZodiacIndex, a_zodiacStars, prevZodiacStars));
	}
	#endregion
	
	#region HeroCommands

	[CSRCommand(
		m_command = "AwakenHero",
		m_description = "Forcefully unlock and awaken Hero"
		)]
	private void AwakenHeroCommand(string a_heroName)
	{
		// Lookup by name; an unknown name logs and stops.
		HeroInstance hero = GameClient.Instance.GetHeroInstanceByName(a_heroName);
		if(hero == null)
		{
			Logger.LogError("CSR", string.Format("Unable to get a hero using the name - " + a_heroName));
			return;
		}
		
		// Lockable heroes are unlocked first so they can be awakened.
		if(hero.IsLockableHero)
		{
			hero.Unlock();
		}

		// The discount stat is saved, overridden with 100 while Awaken runs, and restored right
		// after.
		double storedAwakenCost = GlobalStats.HeroRelatedCostDiscount;
		GlobalStats.HeroRelatedCostDiscount.Set(100);
		hero.Awaken();
		GlobalStats.HeroRelatedCostDiscount.Set(storedAwakenCost);
	}

	[CSRCommand(
		m_command = "UnawakenHero",
		m_description = "Forcefully unawaken the provided Hero"
		)]
	private void UnawakenHeroCommand(string a_heroName)
	{
		HeroInstance hero = GameClient.Instance.GetHeroInstanceByName(a_heroName);
		if(hero == null)
		{
			Logger.LogError("CSR", string.Format("Unable to get a hero using the name - " + a_heroName));
			return;
		}
		
		// Clears the awake flag and takes the hero's DPT stat out of the global DPT list.
		hero.HeroStats.HeroAwake.Set(0);
		StatList<BigInteger> dpt = GlobalStats.DPT.Stat as StatList<BigInteger>;
		dpt.RemoveStat(hero.HeroStats.HeroDPT.Stat);
	}

	[CSRCommand(
		m_command = "UnlockHero",
		m_description = "Unlocks a hero"
		)]
	private void UnlockHero(string a_heroName)
	{
		HeroInstance hero = GameClient.Instance.GetHeroInstanceByName(a_heroName);
		if(hero == null)
		{
			Logger.LogError("CSR", string.Format("Unable to get a hero using the name - " + a_heroName));
			return;
		}
		
		bool prevUnlocked = hero.IsUnlocked;
		hero.Unlock();
		Logger.LogStatus("CSR", string.Format("Unlocking Hero[{0}] PrevUnlocked[{1}]", hero, prevUnlocked));
	}

	[CSRCommand(
		m_command = "UnlockAllHeroes",
		m_description = "Unlocks all heroes"
		)]
	private void UnlockAllHeroes()
	{
		int totalHeroesUnlocked = 0;
		// Counts only heroes that were locked and whose Unlock returned true.
		foreach(KeyValuePair<int, HeroInstance> kvp in GameClient.Instance.HeroDataInstances)
		{
			if(kvp.Value != null && !kvp.Value.IsUnlocked)
			{
				if(kvp.Value.Unlock())
				{
					totalHeroesUnlocked++;
				}
			}
		}
		
		Logger.LogStatus("CSR", string.Format("UnlockAllHeroes - TotalHeroesUnlocked[{0}]", totalHeroesUnlocked));
	}

	[CSRCommand(
		m_command = "SetHeroQuest",
		m_description = "Sets a Hero's Quest Completions"
		)]
	public void SetHeroQuest(string a_heroName, int a_completions)
	{
		// Negative completions are raised to 0.
		if(a_completions < 0)
		{
			a_completions = 0;
		}

		// "all" matches in any case and updates every non-null hero.
		if(a_heroName.Equals("all", System.StringComparison.CurrentCultureIgnoreCase))
		{
			foreach(KeyValuePair<int, HeroInstance> kvpHero in GameClient.Instance.HeroDataInstances)
			{
				if(kvpHero.Value == null)
				{
					continue;
				}

				// For each hero the stat is set first, then the quest upgrade is applied, then
				// OnQuestCompleted fires if it has listeners.
				kvpHero.Value.HeroStats.HeroQuestsCompleted.Set(a_completions);
				kvpHero.Value.ApplyQuestStatUpgrade();
				if(kvpHero.Value.OnQuestCompleted != null) { kvpHero.Value.OnQuestCompleted(); }
			}
		}
		else
		{
			HeroInstance hero = GameClient.Instance.GetHeroInstanceByName(a_heroName);
			if(hero == null)
			{
				Logger.LogError("CSR", string.Format("Unable to get a hero using the name - " + a_heroName));
				return;
			}

			hero.HeroStats.HeroQuestsCompleted.Set(a_completions);
			hero.ApplyQuestStatUpgrade();
			if(hero.OnQuestCompleted != null) { hero.OnQuestCompleted(); }
		}
		
		Logger.LogStatus("CSR", string.Format("SetHeroQuest - HeroName[{0}] now has quest completions[{1}]", a_heroName, a_completions));
	}
	[CSRCommand(
		m_command = "SetHeroRelic",
		m_description = "Sets a Hero's Relic enchants"
		)]
	public void SetHeroRelic(string a_heroName, int a_numEnchants)
	{
		// Same shape as SetHeroQuest, for relic level: clamp to 0, "all" or one hero, set, apply,
		// then fire OnRelicApplied.
		if(a_numEnchants < 0)
		{
			a_numEnchants = 0;
		}

		if(a_heroName.Equals("all", System.StringComparison.CurrentCultureIgnoreCase))
		{
			foreach(KeyValuePair<int, HeroInstance> kvpHero in GameClient.Instance.HeroDataInstances)
			{
				if(kvpHero.Value == null)
				{
					continue;
				}

				kvpHero.Value.HeroStats.HeroRelicLevel.Set(a_numEnchants);
				kvpHero.Value.ApplyRelicStatUpgrade();
				if(kvpHero.Value.OnRelicApplied != null) { kvpHero.Value.OnRelicApplied(); }
			}
		}
		else
		{
			HeroInstance hero = GameClient.Instance.GetHeroInstanceByName(a_heroName);
			if(hero == null)
			{
				Logger.LogError("CSR", string.Format("Unable to get a hero using the name - " + a_heroName));
				return;
			}

			hero.HeroStats.HeroRelicLevel.Set(a_numEnchants);
			hero.ApplyRelicStatUpgrade();
			if(hero.OnRelicApplied != null) { hero.OnRelicApplied(); }
		}
		
		Logger.LogStatus("CSR", string.Format("SetHeroQuest - HeroName[{0}] relic enchants are now[{1}]", a_heroName, a_numEnchants));
	}
	#endregion

	#region Time Gate
	[CSRCommand(
		m_command = "TimeGateStart",
		m_description = "Starts a test Time Gate"
		)]
	public void TimeGateStart(int a_timeGateIdx = 0)
	{
		// The index is used directly with no bounds check, unlike the session commands below.
		TimeGateInstance timeGateInstance = TimeGateManager.Instance.TimeGateInstances[a_timeGateIdx];
		Game.instance.Combat.StartTimeGate(timeGateInstance);
	}

	[CSRCommand(
		m_command = "TimeGateKey",
		m_description = "Creates a new TimeGateKey"
		)]
	public void TimeGateKey(bool a_drop = true, bool a_miniBoss = false)
	{
		// A random world is picked. With a_drop true the key spawns through InventoryManager; with
		// false the TimeGateManager creates it directly.
		World world = Game.instance.Combat.Planet.GetRandomWorld();
		if(a_drop)
		{
			InventoryManager.SpawnTimeGateKey(world, a_miniBoss);
		}
		else
		{
			TimeGateManager.Instance.CreateTimeGateKey(world, a_miniBoss);
		}
	}

	[CSRCommand(
		m_command = "TimeGateCreate",
		m_description = "Create a random TimeGate"
		)]
	public void TimeGateCreate()
	{
		// The manager provides the next key, and the create request reports its status through the
		// callback.
		TimeGateManager.PersistedTimeGateKey timeGateKey = TimeGateManager.Instance.GetNextTimeGateKey();
		TimeGateManager.Instance.CreateTimeGateEvent(timeGateKey,
			delegate(ZenvaTor.CreateTimeGateResponse.Status a_status) {
				Logger.LogStatus("CSR", "TimeGateCreate - Response - " + a_status);
		});
	}

	[CSRCommand(
		m_command = "TimeGateSession",
		m_description = "Send a TimeGate Session to server"
		)]
	public void TimeGateSession(int a_sessionKills, int a_timeGateIdx = 0)
	{
		// The index must fall inside the instance list; otherwise it logs the index and the total
		// and stops.
		if(a_timeGateIdx < 0 || a_timeGateIdx >= TimeGateManager.Instance.TimeGateInstances.Count)
		{
			Logger.LogStatus("CSR", string.Format("Unable to get time gate as index[{0}] - Total[{1}]", a_timeGateIdx, TimeGateManager.Instance.TimeGateInstances.Count));
			return;
		}
		TimeGateInstance timeGate = TimeGateManager.Instance.TimeGateInstances[a_timeGateIdx];
		// The kill count is stored on the instance before the session is sent.
		timeGate.KillsInLastSession = a_sessionKills;

		timeGate.SendTimeGateSession(
			delegate(ZenvaTor.SendTimeGateSessionResponse.Status a_status, TimeGateInstance a_timeGate) {
				Logger.LogStatus("CSR", "TimeGateSession - Response - " + a_status);
		});
	}

	[CSRCommand(
		m_command = "TimeGateSessionReset",
		m_description = "Reset TimeGate Session"
		)]
	public void TimeGateSessionReset(bool a_cooldown = true, bool a_sessionKills = false, int a_timeGateIdx = 0)
	{
		if(a_timeGateIdx < 0 || a_timeGateIdx >= TimeGateManager.Instance.TimeGateInstances.Count)
		{
			Logger.LogStatus("CSR", string.Format("Unable to get time gate as index[{0}] - Total[{1}]", a_timeGateIdx, TimeGateManager.Instance.TimeGateInstances.Count));
			return;
		}
		TimeGateInstance timeGate = TimeGateManager.Instance.TimeGateInstances[a_timeGateIdx];
		// The two flags choose whether the cooldown and the session kills are reset; the status
		// comes back through the callback.
		timeGate.ResetTimeGateSession( a_cooldown, a_sessionKills,
			delegate(ZenvaTor.ResetTimeGateSessionResponse.Status a_status) {
				Logger.LogStatus("CSR", "TimeGateSessionReset - Response - " + a_status);
		});
	}

	[CSRCommand(
		m_command = "TimeGateDupe",
		m_description = "Duplicates timegate entry"
		)]
	public void TimeGateInviteSelfLots(int a_numInvites = 150)
	{
		// Nothing happens without at least one instance to copy.
		if(TimeGateManager.Instance.TimeGateInstances.IsNullOrEmpty())
		{
			return;
		}

		// Pads the list up to a_numInvites by copying the last instance's Reference. For example,
		// 3 instances with the default 150 add 147 copies; a list already at 150 or more is left
		// alone.
		for(int i = TimeGateManager.Instance.TimeGateInstances.Count; i < a_numInvites; i++)
		{
			TimeGateInstance tgi = new TimeGateInstance(TimeGateManager.Instance.TimeGateInstances[TimeGateManager.Instance.TimeGateInstances.Count - 1].Reference);
			TimeGateManager.Instance.TimeGateInstances.Add(tgi);
		}
	}

	[CSRCommand(
		m_command = "TimeGateJoin",
		m_description = "Join a TimeGate out of our invites"
		)]
	public void TimeGateJoin()
	{
		TimeGateInstance timeGate = null;
		// The first non-null instance flagged as an invite is joined; later invites are ignored.
		foreach(TimeGateInstance tgi in TimeGateManager.Instance.TimeGateInstances)
		{
			if(tgi != null && tgi.IsInvite)
			{
				timeGate = tgi;
				break;
			}
		}

		if(timeGate == null)
		{
			Logger.LogStatus("CSR", "No Invited Time Gates to join");
			return;
		}

		timeGate.JoinTimeGateEvent(
			delegate(ZenvaTor.JoinTimeGateResponse.Status a_status) {
				Logger.LogStatus("CSR", "TimeGateJoin - Response - " + a_status);
		});
	}
	
	[CSRCommand(
		m_command = "TimeGateCollect",
		m_description = "Collect rewards of a TimeGate"
		)]
	public void TimeGateCollect(bool a_removeOnCollect = true, bool a_overrideCollectAll = false)
	{
		TimeGateInstance timeGate = null;
		// Collects from the first non-null instance flagged as a reward. The two flags go to
		// CollectRewards, and its result only says whether a request went out.
		foreach(TimeGateInstance tgi in TimeGateManager.Instance.TimeGateInstances)
		{
			if(tgi != null && tgi.IsReward)
			{
				timeGate = tgi;
				break;
			}
		}
		
		if(timeGate == null)
		{
			Logger.LogStatus("CSR", "No Reward Time Gates to collect");
			return;
		}
		
		bool requestSent = timeGate.CollectRewards(a_removeOnCollect, a_overrideCollectAll);
		Logger.LogStatus("CSR", "RequestSent = " + requestSent + " ; For - " + timeGate);
	}

	[CSRCommand(
		m_command = "TimeGateCleanUpTimeCSR",
		m_description = "Set kill time for TimeGate"
		)]
	public void TimeGateCleanUpTimeCSR(int a_days = 0, int a_hours = 0, int a_minutes = 0)
	{
		// Passes the days, hours and minutes to the static clean-up time setter on
		// TimeGateInstance.
		TimeGateInstance.CSRTimeGateCleanUpTime(a_days, a_hours, a_minutes);
	}

	[CSRCommand(
		m_command = "TimeGateCSR",
		m_description = "Complete a TimeGate"
		)]
	public void TimeGateCSR(bool a_forceComplete = true, int a_timeGateIdx = 0)
	{
		if(a_timeGateIdx < 0 || a_timeGateIdx >= TimeGateManager.Instance.TimeGateInstances.Count)
		{
			Logger.LogStatus("CSR", string.Format("Unable to get time gate as index[{0}] - Total[{1}]", a_timeGateIdx, TimeGateManager.Instance.TimeGateInstances.Count));
			return;
		}
		// Sends the force-complete flag for the chosen instance and logs the returned status.
		TimeGateInstance timeGate = TimeGateManager.Instance.TimeGateInstances[a_timeGateIdx];
		timeGate.CSRTimeGate( a_forceComplete,
			delegate(ZenvaTor.CSRTimeGateResponse.Status a_status) {
				Logger.LogStatus("CSR", "TimeGateCSR - Response - " + a_status);
		});
	}
	#endregion

	#region Miscellaneous

	[CSRCommand(
		m_command = "AddRecommended",
		m_description = "Adds recommended friends"
		)]
	public void AddRecommended(int a_usersToAdd = 5, int a_minValue = 0, int a_maxValue = 5, bool a_includeAlreadyRec = true)
	{
		// Zero or negative counts return at once.
		if(a_usersToAdd <= 0)
		{
			return;
		}
		
		// Friends are matched on the "NewGameCount" leaderboard, by ID, with scores between the
		// given minimum and maximum.
		Platform.Login.LocalPlayerHandle.RecommendCriteria criteria = new Platform.Login.LocalPlayerHandle.RecommendCriteria();
		criteria.MinValue = a_minValue;
		criteria.MaxValue = a_maxValue;
		criteria.ValueType = Platform.Login.LocalPlayerHandle.RecommendCriteria.LeaderboardValueType.Score;
		criteria.LeaderboardType = Platform.Login.LocalPlayerHandle.RecommendCriteria.LeaderboardNameType.ID;
		criteria.LeaderboardName = "NewGameCount";
		
		Platform.Login.LocalPlayerHandle.FindRecommendedFriends(a_includeAlreadyRec, a_usersToAdd,
			delegate(IUserProfile[] a_users) {
				// The callback logs the count, using zero for null, then each valid handle's user
				// name, and warns about invalid handles.
				Logger.LogStatus("CSR", string.Format("Added {0} recommended friends", a_users.CountOrZero()));
				Platform.Login.AuthV1.KIWrapUser wUser = null;
				if(!a_users.IsNullOrEmpty())
				{
					foreach(IUserProfile user in a_users)
					{
						wUser = user as Platform.Login.AuthV1.KIWrapUser;
						if(!wUser.playerHandle.isValidHandle)
						{
							Logger.LogWarning("CSR", "   Received invalid recommended friend");
							continue;
						}

						Logger.LogStatus("CSR", string.Format("   Added new recommended friend: {0}", wUser.playerHandle.userName));
					}
				}
		}, criteria);
	}
	
	[CSRCommand(
		m_command = "SetCSRButton",
		m_description = "Turns on/off the CSR Button"
		)]
	private void SetCSRButton(bool a_enabled = false)
	{
		// The button is shown or hidden only when CSRManager exists; the default false hides it.
		if(!CSRManager.HasInstance)
		{
			return;
		}
		CSRManager.Instance.ShowCSRButton(a_enabled);
	}

	[CSRCommand(
		m_command = "SetTBCache",
		m_description = "Set TextureBaker cache size"
		)]
	public void SetTBCache(int a_size)
	{
		// Looks up the scene's TextureBaker on each call and passes the new cache size to it.
		TextureBaker foundTextureBaker = FindObjectOfType<TextureBaker>();
		foundTextureBaker.SetCacheSize(a_size);
	}

	[CSRCommand(
		m_command = "ShowTBCacheInfo",
		m_description = "Show TextureBaker cache stats"
		)]
	public void ShowTBCacheInfo()
	{
		TextureBaker foundTextureBaker = FindObjectOfType<TextureBaker>();
		Logger.LogStatus("CSR", foundTextureBaker.GetCacheStats());
	}

	[CSRCommand(
		m_command = "SetTargetFPS",
		m_description = "Set Target Frame Rate"
		)]
	public void SetTargetFPS(int a_rate)
	{
		// Unity ignores targetFrameRate while vSync is on, so vSyncCount is set to 0 first.
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = a_rate;
	}

	[CSRCommand(
		m_command = "ToggleVFX",
		m_description = "Toggle Visual"
		)]
	public void ToggleVFX(string id, bool a)  
	{
		// The "world" and "pool" ids do nothing, and unknown ids are ignored.
		switch (id) {
			case "effects":
				GameObject.Find("Effects").SetActive(a);
				break;
			case "post":
				FindObjectOfType<PostFX_Lanritro_Lite>().enabled=a;
				break;
			case "world":
				break;
			case "pool":
				break;
			case "baker":
				FindObjectOfType<TextureBaker>().enabled=a;
				break;
		}
	}

	[CSRCommand(
		m_command = "ToggleWedgeDecor",
		m_description = "Toggles on/off all decorations in the wedges"
		)]
	public void ToggleWedgeDecor()  
	{
		// The flag is flipped first, and every painter is then set to match it.
		World.DisableWedgeDecorations = !World.DisableWedgeDecorations;
		
		// FindObjectsOfTypeAll also returns inactive objects, so painters hidden by an earlier
		// toggle are found again and can be shown.
		WedgePainter[] wedgePainters = Resources.FindObjectsOfTypeAll<WedgePainter>();
		foreach(WedgePainter wp in wedgePainters)
		{
			if(wp != null)
			{
				wp.gameObject.SetActive(!World.DisableWedgeDecorations);
			}
		}
		
		Logger.LogStatus("CSR", "ToggleWedgeDecor - Wedge Decorations Disabled  = " + World.DisableWedgeDecorations);
	}

	[CSRCommand(
		m_command = "ToggleUI",
		m_description = "Toggles on/off GameScreen/FeastHallScreen"
		)]
	public void ToggleUI()  
	{
		// Each screen is flipped on its own, so if only one was hidden, the two swap states.
		if(GameScreen.Instance)
		{
			GameScreen.Instance.gameObject.SetActive(!GameScreen.Instance.gameObject.activeSelf);
		}
		
		if(FeastHallScreen.Instance)
		{
			FeastHallScreen.Instance.gameObject.SetActive(!FeastHallScreen.Instance.gameObject.activeSelf);
		}
		
		Logger.LogStatus("CSR", "ToggleUI - UI toggled");
	}

	[CSRCommand(
		m_command = "ToggleWedgeShadows",
		m_description = "Toggles on/off wedge decoration shadows"
		)]
	public void ToggleWedgeShadows()  
	{
		World.DisableWedgeShadows = !World.DisableWedgeShadows;
		
		WedgePainter[] wedgePainters = Resources.FindObjectsOfTypeAll<WedgePainter>();
		foreach(WedgePainter wp in wedgePainters)
		{
			if(wp != null)
			{
				MeshRenderer[] renderers = wp.GetComponentsInChildren<MeshRenderer>();
				foreach(MeshRenderer mr in renderers)
				{
					if(mr != null)
					{
						// Each renderer's shadow casting follows its receiveShadows value, which
						// is set from the flag.
						mr.receiveShadows = World.DisableWedgeShadows;
						mr.shadowCastingMode = (!mr.receiveShadows) ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On;
					}
				}
			}
		}
		
		Logger.LogStatus("CSR", "ToggleWedgeShadows - Wedge Decoration Shadows Disabled  = " + World.DisableWedgeShadows);
	}

	[CSRCommand(
		m_command = "SetDrag",
		m_description = "Sets UI Pixel Drag Threshold"
		)]
	private void SetDrag(int a_dragThreshold = 0)
	{
		EventSystem eventSystem = FindObjectOfType(typeof(EventSystem)) as EventSystem;
		if(eventSystem == null)
		{
			Logger.LogError("CSR", "Unable to find object EventSystem");
			return;
		}
		
		// Zero or a negative value leaves the threshold alone and only reports the current value.
		if(a_dragThreshold > 0)
		{
			eventSystem.pixelDragThreshold = a_dragThreshold;
		}
		
		Logger.LogStatus("CSR", "SetDrag - UI Drag Threshold = " + eventSystem.pixelDragThreshold);
	}
	
	[CSRCommand(
		m_command = "SuspendedGame",
		m_description = "Simulates game suspended for one hour"
		)]
	private void SuspendedGame()
	{
		// Without an argument the coroutine sets the last collect time to one hour before now.
		SuspendedGameTime();
	}

	[CSRCommand(
		m_command = "SuspendedGameTime",
		m_description = "Simulates game suspended for duration"
		)]
	private void SuspendedGameTime(string a_lastPassiveCollectTime = null)
	{
		StartCoroutine(SuspendedGameTimeCR(a_lastPassiveCollectTime));
	}

	private IEnumerator SuspendedGameTimeCR(string a_lastPassiveCollectTime)
	{
		// The command window is found before any wait so it can be closed at the end.
		CSRCommandsView csrgui = (CSRCommandsView)FindObjectOfType(typeof(CSRCommandsView));

		if(GameScreen.Instance != null)
		{
			// Waits frame by frame until the social panel reports closed, so the pause does not
			// start while it is still open.
			GameScreen.Instance.CloseSocial();
			while(GameScreen.Instance.IsSocialOpen)
			{
				yield return null;
			}
		}
		// The collect time is changed between PAUSE and RESUME, so the resume acts on the new
		// time.
		Game.instance.StateMachine.Post(Game.Events.PAUSE);
		if (Singleton<PassiveSimulator>.HasInstance)
		{
			DateTime lastCollect = DateTime.UtcNow;
			lastCollect = lastCollect.AddHours(-1);
			
			if(!string.IsNullOrEmpty(a_lastPassiveCollectTime))
			{
				// Convert.ToDateTime parses with the current culture and throws on text it cannot
				// read, which ends the coroutine before RESUME.
				lastCollect = Convert.ToDateTime(a_lastPassiveCollectTime);
			}
			
			Singleton<PassiveSimulator>.Instance().SetLastCollectTime(lastCollect);
		}
		Game.instance.StateMachine.Post(Game.Events.RESUME);
		csrgui.CloseWindow();
	}

	[CSRCommand(
		m_command = "SetTDLevelCount",
		m_description = "Sets the time devourer level count"
		)]
	private void SetTDLevelCount(int a_killCount = -1)
	{
		long prevKillCount = GlobalStats.TimeDevourerLevelCount.Value;
		long prevSpawnLvl = GlobalStats.TimeDevourerSpawnLevel.Value;

		// A negative value (the default) only reports the current count and spawn level.
		if(a_killCount < 0)
		{
			Logger.LogStatus("CSR", string.Format("SetTDLevelCount - LevelCount[{0}] SpawnLevel[{1}]", prevKillCount, prevSpawnLvl));
			return;
		}

		GlobalStats.TimeDevourerLevelCount.Set(a_killCount);
		
		// The spawn level is read again after the set, so the log shows any change caused by the
		// new count.
		long newKillCount = GlobalStats.TimeDevourerLevelCount.Value;
		long newSpawnLvl = GlobalStats.TimeDevourerSpawnLevel.Value;
		
		Logger.LogStatus("CSR", string.Format("SetTDLevelCount - PrevCount[{0}] PrevSpawnLevel[{1}] ; NewCount[{2}] NewSpawnLevel[{3}]", prevKillCount, prevSpawnLvl, newKillCount, newSpawnLvl));
	}

	[CSRCommand(
		m_command = "ToggleDebugHiddenObjects",
		m_description = "Toggles debugging hidden objects on and off."
		)]
	private void ToggleDebugHiddenObjects()
	{
		World.DebugHiddenObjects = !World.DebugHiddenObjects;
		// The current world's hidden objects are reset so the new debug flag takes effect at once.
		Game.instance.Combat.Planet.CurrentWorld.ResetHiddenObjects();
		Logger.LogStatus("CSR", string.Format("ToggleDebugHiddenObjects - {0}", World.DebugHiddenObjects));
	}

	[CSRCommand(
		m_command = "SetRateUsReAskDelay",
		m_description = "Sets delay(hours) to ask to rate game."
		)]
	private void SetRateUsReAskDelay(int a_hoursDelay)
	{
		// The value is stored in hours, unchanged.
		GlobalStats.RateMyAppReAskDelayHR.Set(a_hoursDelay);
		Logger.LogStatus("CSR", string.Format("SetRateUsReAskDelay - {0}", a_hoursDelay));
	}

	[CSRCommand(
		m_command = "TurnOffLogging",
		m_description = "Turn off logging to improve performance"
		)]
	private void TurnOffLogging()
	{
		// Only the reactor named "LogDebug" is silenced; if it is not found, nothing changes.
		LogReactor reactor = Platform.Logging.Logger.FindReactor("LogDebug");
		if(reactor != null)
		{
			reactor.DefaultTriggerLevel = Platform.Logging.LogLevel.None;
		}
	}

	[CSRCommand(
		m_command = "TriggerWelcomeBackScreen",
		m_description = "Shows Welcome back with hours passed and daily news"
		)]
	private void TriggerWelcomeBackScreen(int a_hours = 3, bool a_triggerDailyNews = false, float a_waitTimeToTriggerNews = 3.0f)
	{
		// Hours are turned into seconds for the passive gold calculation, for example 3 hours
		// gives 10800.
		Singleton<PassiveSimulator>.Instance().CalculatePassiveGold(a_hours * 60 * 60);
		GameScreen.Instance.ShowSuspendedPlayPopup();
		
		if(a_triggerDailyNews)
		{
			// The news opens after a delay while the welcome popup is already showing, and the CSR
			// menu is toggled at once.
			StartCoroutine(TriggerDailyNewsCR(a_waitTimeToTriggerNews));
		}

		CSRManager.Instance.ToggleCSRMenu();
	}
	private IEnumerator TriggerDailyNewsCR(float a_waitTime)
	{
		// A wait of zero or less opens the news without yielding.
		if(a_waitTime > 0)
		{
			yield return new WaitForSeconds(a_waitTime);
		}

		OpenDailyNews();
	}

	private void OpenDailyNews()
	{
		string url = News.GetNewsURL();
		// Without a news URL in the client config, nothing opens.
		if(string.IsNullOrEmpty(url))
		{
			Logger.LogError("CSR", "OpenDailyNews - DailyNews URL is null/empty! Update Client Config");
			return;
		}
		WebViewWrapper.WebViewData data = new WebViewWrapper.WebViewData();
		data.m_url = url;
		// The page is passed as a one-element list because DisplayInterstitials takes a list of
		// views.
		data.AddDefaultPostData();

		// create webview desc
		List<WebViewWrapper.WebViewData> viewDataArray = new List<WebViewWrapper.WebViewData>();
		viewDataArray.Add(data);

		// open webview desc
		if( !InterstitialManager.Instance.DisplayInterstitials( viewDataArray, false ) )
		{
			Logger.LogError("CSR", "OpenDailyNews - Failed to display DailyNews. Check logs for errors.");
		}
		
		Logger.LogStatus("CSR", "OpenDailyNews - Daily news opened");
	}

	[CSRCommand(
		m_command = "DailyReward",
		m_description = "Opens the daily reward"
		)]
	private void DailyReward(string a_day = "")
	{
		int day = 0;
		// An empty argument leaves day at 0. A number is reduced modulo 8: 3 stays 3 and 9 becomes
		// 1, while 8 becomes 0 and logs an error. Text that is not a number also leaves 0 and logs
		// an error.
		if(!string.IsNullOrEmpty(a_day))
		{
			if(int.TryParse(a_day,out day))
			{
				day = day % 8;

				if(day == 0)
				{
					Logger.LogError("CSR", "DailyReward - Failed to parse day (1-7), defaulting the to current day in the schedule.");
				}
			}
			else
			{
				Logger.LogError("CSR", "DailyReward - Failed to parse day, defaulting the to current day in the schedule.");
			}
		}

		DailyRewardManager.Instance().CheckForRewards(true,day);
		Logger.LogStatus("CSR", "DailyReward - Daily reward opened");
	}

	[CSRCommand(
		m_command = "ClearDailyNews",
		m_description = "Clears the saved daily news time"
		)]
	private void ClearDailyNews()
	{
		bool cleared = MarketingManager.Instance.ClearDailyNews();
		Logger.LogStatus("CSR", "ClearDailyNews - cleared - " + cleared);
	}

	[CSRCommand(
		m_command = "AddDMEvent",
		m_description = "Send a named event to DM system"
		)]
	private void AddDMEvent(string a_eventFullName)
	{
		StringBuilder sb = new StringBuilder();
		
		// Splits on underscores: the first part is the event name and the rest are string
		// arguments. For example, "Buy_gem_5" posts "Buy" with "gem" and "5". Empty parts are
		// dropped, but the log keeps the original position, so "Buy__5" logs Arg[1] = 5.
		string[] parse = a_eventFullName.Split('_');
		string eventName = parse[0];
		sb.Append("EventName[" + eventName + "] ;");
		
		List<object> evArgs = new List<object>();
		if(parse.Length <= 1)
		{
			sb.Append(" Arguments = NULL");
		}
		else
		{
			sb.Append(" Arguments = ");
			for(int i = 1; i < parse.Length; i++)
			{
				string arg = parse[i];
				
				if(string.IsNullOrEmpty(arg))
				{
					continue;
				}
				
				evArgs.Add(arg);
				sb.Append(" Arg["+(i-1)+"] = " + arg);
			}
		}
		
		Logger.LogStatus("CSR", "Parsing EventFullName[" + a_eventFullName + "] = " + sb);
		
		// The args go as strings; the log says the event is sent on the next trigger, not
		// immediately.
		bool success = MarketingManager.Instance.PostEvent(eventName, evArgs.ToArray());
		if(!success)
		{
			Logger.LogError("CSR", string.Format("AddDMEvent failed for - EventName[{0}] Args[{1}]", eventName, evArgs));
			return;
		}
		
		Logger.LogStatus("CSR", "AddDMEvent - Success. Event will be sent on next Event Trigger");
	}

	[CSRCommand(
		m_command = "PostDMEvents",
		m_description = "Triggers DM events to be sent"
		)]
	private void PostDMEvents()
	{
		// Runs the marketing pause with the second flag false while in the feast hall state and
		// true elsewhere.
		Game.instance.AttemptMarketingPause(true, !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL), true);
		
		Logger.LogStatus("CSR", "PostDMEvents - Processing all dm triggers");
	}

	[CSRCommand(
		m_command = "SetDMEvent",
		m_description = "Sets a DM Event count"
		)]
	private void SetDMEvent(string a_eventName, int a_eventCount = 1)
	{
		// Event counts are kept per contact ID, so a CID is required.
		string cid = LoginIDs.CID;
		if(string.IsNullOrEmpty(cid))
		{
			Logger.LogError("CSR", "SetDMEvent - Failed because CID is null/empty");
			return;
		}
		
		// The count is read before and after SetCount so the log shows the effect, whether or not
		// it succeeded.
		int prevEventCount = EventCounts.GetCount(cid, a_eventName);
		bool success = EventCounts.SetCount(cid, a_eventName, a_eventCount);
		int newEventCount = EventCounts.GetCount(cid, a_eventName);
		Logger.LogStatus("CSR", string.Format("SetDMEvent - EventName[{0}] Success[{1}] PrevCount[{2}] NewCount[{3}]", a_eventName, success, prevEventCount, newEventCount));
	}

	[CSRCommand(
		m_command = "ClearDMEvents",
		m_description = "Clears the event count for dm events"
		)]
	private void ClearDMEvents()
	{
		string cid = LoginIDs.CID;
		if(string.IsNullOrEmpty(cid))
		{
			Logger.LogError("CSR", "SetDMEvent - Failed because CID is null/empty");
			return;
		}

		// Resets every event count for the current CID.
		bool success = EventCounts.ResetAll(cid);
		Logger.LogStatus("CSR", "ClearDMEvents - Success = " + success);
	}

	[CSRCommand(
		m_command = "SetTestHIOffer",
		m_description = "Test offers that come in for Events"
		)]
	private void SetTestHIOffer(bool a_enabled = true)
	{
		// Silently does nothing when MarketingManager does not exist; otherwise sets and logs the
		// test flag.
		if(!MarketingManager.HasInstance)
		{
			return;
		}
		MarketingManager.Instance.CSR_TestRecieveOffer = a_enabled;
		Logger.LogStatus("CSR", "SetTestHIOffer - Enabled = " + MarketingManager.Instance.CSR_TestRecieveOffer);
	}

	[CSRCommand(
		m_command = "CreateFriendGift",
		m_description = "Creates a Local Gift to local user"
		)]
	private void CreateFriendGift(int a_quantity = 1)
	{
		// Builds a local gift with a fixed resource id and the given quantity.
		SocialGift gift = new SocialGift("KI-EVER-RESOURCE-2", a_quantity);
		FriendManager.Instance.CreateGift(gift);
	}

    [CSRCommand(
        m_command = "StoreDump",
        m_description = "Logs the current store skus"
        )]
    private void StoreDumpCommand()
    {
        string output = "Package SKUs:\n";
        // Lists each package SKU on its own indented line in one log entry.
        foreach (string sku in EverStoreManager.GetPackageSKUs())
        {
            output = output + "      " + sku + "\n";
        }
        Platform.Logging.Logger.LogStatus( "CSR", output );
    }

	[CSRCommand(
		m_command = "LogSpirits",
		m_description = "Logs the spirits"
		)]
	private void LogSpirits()
	{
		// Also called by the spirit commands when a lookup fails. It logs the count, then each
		// spirit's name, level, cap and UID.
		SpiritProgressionAsset SPA = Game.instance.SpiritProgression;
		
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("Spirits:");
		sb.AppendLine("Count - " + SPA.SpiritList.Count);
		
		foreach(SpiritTemplateAsset spirit in SPA.SpiritList)
		{
			string name = spirit.DebugName;
			string level = spirit.Level.ToString();
			string maxLevel = spirit.LevelCap.ToString();
			string id = spirit.UID.ToString();
			sb.AppendLine( string.Format("    Name[{0}] - Level[{1}]  MaxLevel[{2}]  ID[{3}]", name, level, maxLevel, id));
		}
		
		Logger.LogStatus("CSR", sb);
	}
	
	[CSRCommand(
		m_command = "LogGlobal",
		m_description = "Logs stats"
		)]
	private void LogGlobalStats()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("GlobalStats:");
		StatsContainer container = GlobalStats.Container;
		
		List<Stat> foundList = new List<Stat>();
		
		// A missing container or table gives just the header.
		if( container != null && container.Table != null )
		{
			foreach(Stat stat in container.Table.AllStats)
			{
				foundList.Add(stat);
			}
		}
		
		// Sorted by name so the output order is stable between calls.
		foundList.Sort((lhs, rhs) => lhs.Name.CompareTo(rhs.Name));
		
		foreach(Stat stat in foundList)
		{
			string name = stat.Name;
			string output;
			
			// BigInteger stats use ToDisplayString, the same formatting as the currency logs;
			// other stats use ToString.
			Stat<BigInteger> biStat = stat as Stat<BigInteger>;
			if( biStat != null)
			{
				output = biStat.Value.ToDisplayString();
			}
			else
			{
				output = stat.ToString();
			}
			
			sb.AppendLine( string.Format("    {0} - {1}", name, output));
		}
		
		Logger.LogStatus("CSR", sb);
	}
	
	[CSRCommand(
		m_command = "LogHero",
		m_description = "Logs heroes stats"
		)]
	private void LogHeroStats(string a_heroName = null)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("Heroes:");
		
		// Typed as IEnumerable so it can hold either a one-hero list, cast back to List to add to,
		// or the values of all hero instances.
		IEnumerable<HeroInstance> foundHeroList = new List<HeroInstance>();
		if(!string.IsNullOrEmpty(a_heroName))
		{
			HeroInstance hero = GameClient.Instance.GetHeroInstanceByName(a_heroName);
			if(hero == null)
			{
				Logger.LogError("CSR", "Unable to find hero by name - " + a_heroName);
				return;
			}

			((List<HeroInstance>)foundHeroList).Add(hero);
		}
		else
		{
			foundHeroList = GameClient.Instance.HeroDataInstances.Values;
		}
		
		foreach(HeroInstance hero in foundHeroList)
		{
			sb.AppendLine(" - " + hero.DebugName);
			sb.AppendLine(string.Format("    Awakened[{0}] Unlocked[{1}] Lockable[{2}]", hero.IsAwakened, hero.IsUnlocked, hero.IsLockableHero));
			sb.AppendLine("    Stats:");
			
			List<Stat> foundList = new List<Stat>();
			
			// Heroes without stats still get their header lines, with an empty stat list.
			if( hero.HeroStats != null )
			{
				foreach(Stat stat in hero.HeroStats.Table.AllStats)
				{
					foundList.Add(stat);
				}
			}

			foundList.Sort((lhs, rhs) => lhs.Name.CompareTo(rhs.Name));
			
			foreach(Stat stat in foundList)
			{
				string name = stat.Name;
				string output;
				
				Stat<BigInteger> biStat = stat as Stat<BigInteger>;
				if( biStat != null)
				{
					output = biStat.Value.ToDisplayString();
				}
				else
				{
					output = stat.ToString();
				}
				
				sb.AppendLine( string.Format("      {0} - {1}", name, output));
			}
		}
		
		Logger.LogStatus("CSR", sb);
	}

	[CSRCommand(
		m_command = "MarkTutorialsSeen",
		m_description = "Disable/enable tutorials"
		)]
	private void MarkTutorialsSeen(bool a_val = true)
	{
		// Passes the flag to the tutorial manager, which marks all tutorials seen or unseen.
		EverClickerTutorialManager.Instance.MarkAllTutorialsSeen(a_val);
	}

	[CSRCommand(
		m_command = "PostGiftCollectedEvent",
		m_description = "will post a gift collected event into the tutorial"
		)]
	private void PostGiftCollectedEvent()
	{
		// Posts the collect-gift tutorial trigger with a null source.
		EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECT_GIFT);
	}

	[CSRCommand(
		m_command = "VibrateDevice",
		m_description = "Vibrate the device"
		)]
	private void VibrateDevice()
	{
		OS.VibrateDevice();
	}
	#endregion
	
	[CSRCommand(
		m_command = "Mem",
		m_description = "Toggle memory display"
	)]
	protected void ToggleMemoryDisplay()
	{
		// Same toggle as FPS: the first call adds the MemoryDisplay to CSRManager, and later calls
		// flip its enabled flag. It does nothing without CSRManager.
		if(CSRManager.HasInstance)
		{
			var memoryDisplay = CSRManager.Instance.GetComponent<MemoryDisplay>();

			if(memoryDisplay == null)
			{
				CSRManager.Instance.gameObject.AddComponent<MemoryDisplay>();
			}
			else
			{
				memoryDisplay.enabled = !memoryDisplay.enabled;
			}
		}
	}

    [CSRCommand
    (
        m_description = "Open pending purchase prompt"
    )]
    private void OpenPendingPurchase(string a_sku)
    {
        // Hands the SKU to the store screen's pending purchase prompt.
        StoreScreen.Instance.OpenPendingPurchaseCSR(a_sku);
    }

	[CSRCommand
	(
		m_description = "Call OnApplicationPause"
	)]
	private void CallOnApplicationPause(bool value = true)
	{
		// Calls the game's pause handler directly with the given value; the menu is toggled
		// afterward when CSRManager exists.
		Game.instance.OnApplicationPause(value);
		if(CSRManager.HasInstance)
		{
			CSRManager.Instance.ToggleCSRMenu();
		}
	}

	#region Premium Avatar/Guild Avatar
	[CSRCommand(
		m_description = "Unlock a premium avatar")]
	private void UnlockPremiumAvatar( string a_id )
	{
		// Unlocks the premium avatar with the given id through PremiumAvatarManager.
		PremiumAvatarManager.Instance.UnlockPremiumAvatar( a_id );
	}

	[CSRCommand(
		m_description = "Lock a premium avatar")]
	private void LockPremiumAvatar( string a_id )
	{
		// Locks the premium avatar with the given id through PremiumAvatarManager.
		PremiumAvatarManager.Instance.LockPremiumAvatar( a_id );
	}
	#endregion

	[CSRCommand(
		m_description = "Set chat update time")]
	private void SetChatRefreshTime(float a_time)
	{
		// Passes the time to ChatManager as the chat refresh time.
		ChatManager.Instance.SetRefreshTime(a_time);
	}

	#region Helpers
	
	private static void ReplaceStatList<T>(string a_statName, T a_value, StatsTable a_statsTable)
	{
		// The new list is built before the old stat is removed. It is added under the same name,
		// then gets one child stat named "CSR" holding the value.
		StatList<T> replacementList = new StatList<T>(a_statName);
		a_statsTable.RemoveStat(a_statName);
		a_statsTable.AddStat(replacementList, true);
		replacementList.AddStat(new Stat<T>("CSR", a_value));
	}
	
	private static void ReplaceStat<T>(string a_statName, T a_value, StatsTable a_statsTable)
	{
		// The replacement is registered in the table first and then given its value.
		Stat<T> replacementStat = new Stat<T>(a_statName);
		a_statsTable.RemoveStat(a_statName);
		a_statsTable.AddStat(replacementStat, true);
		replacementStat.Set(a_value);
	}
	
	private static void ReplaceFormula<T>(string a_statName, string a_formula, StatsTable a_statsTable)
	{
		// The formula text is built against the same table, with round-to-nearest, and needs no
		// Set afterward.
		StatFormula<T> replacementStat = new StatFormula<T>(a_statName, a_formula, BigInteger.RoundingModeType.RoundNearest, a_statsTable);
		a_statsTable.RemoveStat(a_statName);
		a_statsTable.AddStat(replacementStat, true);
	}

	private static void ReplaceStatString(string a_statName, string a_value, StatsTable a_statsTable)
	{
		// The new StatString carries the value from construction, so it is complete when added.
		StatString replacementStat = new StatString(a_statName, a_value);
		a_statsTable.RemoveStat(a_statName);
		a_statsTable.AddStat(replacementStat, true);
	}

	private void SetStatNotSupported(string a_typeName)
	{
		Logger.LogError("CSR", string.Format("SetStat does not support {0}.", a_typeName));
	}
	
	private static string TrimSKU( string a_sku )
	{
		// Lowercases and removes underscores, hyphens, spaces and periods, for example
		// "Gem_Pack-1.0" becomes "gempack10".
		return a_sku.ToLower().Replace("_", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty).Replace(".", string.Empty);
	}
	private void AddItemHelper(string a_itemName, int a_quantity, bool a_writeToPersist)
	{
		// Non-positive quantities are refused before any lookup.
		if( a_quantity <= 0 )
		{
			Logger.LogError("CSR", "Cannot Add to All Items with Quantity - " + a_quantity);
			return;
		}
		// ToLower then Equals makes "all" match in any case; the loop is timed and its duration
		// logged in milliseconds.
		if(a_itemName.ToLower().Equals("all"))
		{
			System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
			
			foreach(ItemAsset item in InventoryManager.GetAllItems())
			{
				InventoryManager.AddItem(item, a_quantity, true, new PurchaseInfo( Ledger.Reason.CSR ), a_writeToPersist);
			}
			sw.Stop();
			
			Logger.LogStatus("CSR", "Adding all items took " + sw.ElapsedMilliseconds);
		}
		else
		{
			// Any other name is resolved by name and that item gets the quantity.
			ItemAsset item = InventoryManager.FindItemByName(a_itemName);
			InventoryManager.AddItem(item, a_quantity, true, new PurchaseInfo( Ledger.Reason.CSR ), a_writeToPersist);
		}
	}
	
	private void RemoveItemHelper(string a_itemName, int a_quantity, bool a_writeToPersist)
	{
		if( a_quantity <= 0 )
		{
			Logger.LogError("CSR", "Cannot Remove 0 Items");
			return;
		}
		// "all" is matched with an invariant-culture, case-insensitive comparison.
		if(String.Compare(a_itemName, "all", StringComparison.InvariantCultureIgnoreCase) == 0)
		{
			System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
			
			foreach(ItemAsset item in InventoryManager.GetAllItems())
			{
				// Removes the smaller of the held and requested counts, so an item with 3 and a
				// request of 999 loses 3, and items with none are skipped.
				int subVal = Mathf.Min(InventoryManager.GetQuantity(item.TID), a_quantity);
				if(subVal > 0)
				{
					InventoryManager.SubtractItem(item.TID, subVal, true, new PurchaseInfo( Ledger.Reason.CSR ));
				}
			}
			sw.Stop();
			
			Logger.LogStatus("CSR", "Removing all items took " + sw.ElapsedMilliseconds);
		}
		else
		{
			ItemAsset item = InventoryManager.FindItemByName(a_itemName);
			int subVal = Mathf.Min(InventoryManager.GetQuantity(item.TID), a_quantity);
			if(subVal > 0)
			{				
				InventoryManager.SubtractItem(item.TID, subVal, true, new PurchaseInfo( Ledger.Reason.CSR ));
			}
		}
	}

	public static void AddStarsToProgression(long a_addCount)
	{
		// Zero or negative counts return without changes.
		if(a_addCount <= 0)
		{
			return;
		}
		// The new-game count is read before SetTotalStars overwrites it, so it shows whether this
		// is the first star gain.
		long prevTotalStars = GlobalStats.NewGameCount.Value;
		long totalStars = GlobalStats.TotalStars.Value;
		totalStars += a_addCount;
		// Skill points rise one per added star, the same as the total star count.
		BigInteger skillPoints = GameClient.Instance.CurrentSkillPoints;
		skillPoints += a_addCount;

		// SetTotalStars runs first, so the new-game and time devourer counts match the new total
		// before any rewards.
		SetTotalStars(totalStars);
		SetSkillPoints(skillPoints);

		// The first-new-game item rewards are granted only when the new-game count was 0.
		bool isStart = prevTotalStars == 0;

		// check for new game plus rewards
		if(isStart)
		{
			ZodiacProgressionAsset progression = Game.instance.ZodiacProgression;
			
			// new game plus item rewards
			if(progression.FirstNewGameItemRewards != null && progression.FirstNewGameItemRewards.Count > 0)
			{
				int itemRewardCount = progression.FirstNewGameItemRewards.Count;
				for(int i = 0; i < itemRewardCount; i++)
				{
					int itemTid = progression.FirstNewGameItemRewards[i];

					// Null template ids are skipped, and ids with no matching item are ignored.
					if(tid.IsNull(itemTid))
					{
						continue;
					}

					ItemAsset itemAward = InventoryManager.FindItemByTID(itemTid);
					if(itemAward != null)
					{
						InventoryManager.AddItem(itemAward, 1, true, new PurchaseInfo(Ledger.Reason.Reward) { gameDetails = "New game plus reward" }, true);
					}
				}
			}
		}

		// check for zodiac rewards
		do
		{
			// Each pass spends stars on the current zodiac. For example, at 3 of 5 stars, adding 4
			// fills it with 2, grants its rewards, moves to the next zodiac at 0 stars, and the
			// next pass stores the remaining 2.
			int zodiacIndex = -1;
			Zodiac zodiac = Game.instance.GetCurrentZodiac(out zodiacIndex);
			long starValue = GlobalStats.CurrentZodiacStars.Value;

			// stars to advance zodiacs
			if(zodiac != null)
			{
				if(starValue + a_addCount >= zodiac.StarAmount)
				{
					// Only the stars needed to fill the zodiac are taken from a_addCount; an exact
					// fill leaves 0 and ends the loop after advancing.
					long remainingNeeded = zodiac.StarAmount- starValue;
					a_addCount -= remainingNeeded;

					// hero reward
					if(zodiac.ZodiacTypeReward == Zodiac.ZodiacType.Hero)
					{
						// A hero-type zodiac unlocks its hero when the TID resolves.
						HeroInstance heroInstance = GameClient.Instance.GetHeroInstanceByTID(zodiac.HeroTemplateID, false);
						if(heroInstance != null)
						{
							heroInstance.Unlock();
						}
					}

					// item reward
					if(zodiac.ItemRewards != null && zodiac.ItemRewards.Count > 0)
					{
						int itemRewardCount = zodiac.ItemRewards.Count;
						for(int i = 0; i < itemRewardCount; i++)
						{
							int itemTid = zodiac.ItemRewards[i];
							
							if(tid.IsNull(itemTid))
							{
								continue;
							}
							
							ItemAsset itemAward = InventoryManager.FindItemByTID(itemTid);
							if(itemAward != null)
							{
								InventoryManager.AddItem(itemAward, 1, true, new PurchaseInfo(Ledger.Reason.Reward) { gameDetails = "New game plus reward" }, true);
							}
						}
					}

					// Moves to the next zodiac with its star count reset to 0.
					zodiacIndex++;

					GlobalStats.CurrentZodiac.Set(zodiacIndex);
					GlobalStats.CurrentZodiacStars.Set(0);

				}
				else
				{
					// Too few stars to fill it: they are all added to the current zodiac and the
					// loop ends.
					GlobalStats.CurrentZodiacStars.Set(starValue + a_addCount);
					a_addCount = 0;
				}
			}
			else
			{
				// With no current zodiac, all remaining stars go to the star count and the loop
				// ends.
				GlobalStats.CurrentZodiacStars.Set(starValue + a_addCount);
				a_addCount = 0;
			}
			
		}while(a_addCount > 0);

		// write when it's done
		InventoryManager.WriteToPersistence();
		
		GlobalStats.CurrentGold.Add(1);
	}
	#endregion


}
