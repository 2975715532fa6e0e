using System.Collections.Generic;
using Core.Client;
using Platform.Utility;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Guild manager that sends commands under the EverGuildAPI name. It keeps the local player's
/// guild, member info and role counts in step with server replies.
/// </summary>
public class EverGuildManager : GuildManager
{
  //------------------------------------------------------------------------------
  //
  // Private Constants
  //
  //------------------------------------------------------------------------------
  #region Private Constants

  private const string SUBSYSTEM = "EverGuildManager";

  #endregion // Private Constants


  //------------------------------------------------------------------------------
  //
  // Public Constants
  //
  //------------------------------------------------------------------------------
  #region Public Constants

  public const int MAX_GUILD_MEMBERS    = 25;
  public const int MAX_MEMBER_REQUESTS  = 10;

  #endregion // Public Constants


  //------------------------------------------------------------------------------
  //
  // Protected Variables
  //
  //------------------------------------------------------------------------------
  #region Protected Variables

  /// <summary>
  /// Stored guild information for the local player. Null implies that the player is not in a guild.
  /// </summary>
  protected     GuildInfo           m_localGuildInfo;
  /// <summary>
  /// Stored guild membership information for the local player.
  /// </summary>
  protected     EverGuildMemberInfo m_localPlayerInfo;
  /// <summary>
  /// The number of officers in the local player's guild.
  /// </summary>
  protected     int                 m_localGuildOfficerCount;
  /// <summary>
  /// The number of leaders in the local player's guild.
  /// </summary>
  protected     int                 m_localGuildLeaderCount;

  protected float m_requestsTimer = 0;

  #endregion // Protected Variables


  //------------------------------------------------------------------------------
  //
  // Private Methods
  //
  //------------------------------------------------------------------------------
  #region Private Methods
  
  private void CallOnGuildCreated(Core.Common.GuildErrorCode a_errorCode, GuildInfo a_guildInfo) {
    if(OnGuildCreated != null) {
      OnGuildCreated(a_errorCode, a_guildInfo);
    }
  }

  /// <summary>
  /// Callback for the ExecuteCommand http request for "CreateGuild" in GuildServerUtility.cs.
  /// </summary>
  /// <param name="response"></param>
  private void OnGuildCreateReponse(KIServiceClient.ServiceResponse a_response) {
    Core.Common.GuildErrorCode errorCode = GetErrorCode(a_response);

    // Any non-None code shows a popup. Listeners are still told creation finished, with the code
    // and a null guild.
    if (DisplayError(errorCode)) {
      CallOnGuildCreated(errorCode, null);
      return;
    }

    // GetErrorCode decoded only the base response, so the body is decoded again as the
    // create-specific type to reach the guild.
    Core.Common.CreateGuildResponse responseData = ClientAPI.ValidateResponse<Core.Common.CreateGuildResponse>(a_response);
    if (responseData == null) {
      CallOnGuildCreated(Core.Common.GuildErrorCode.ServerResponseNull, null);
      Logger.LogError(SUBSYSTEM,"unable to decode response from server");
      return;
    }

    Logger.LogStatus(SUBSYSTEM,"Guild Creation successful");
    // The guild is stored before OnGuildCreated fires, so listeners already see it through
    // LocalGuildInfo.
    SetLocalGuildInfo(responseData.Guild);
    if(OnGuildCreated != null) {
      OnGuildCreated(errorCode, responseData.Guild);
    }
  }

  /// <summary>
  /// Callback for the ExecuteCommand http request for "RemoveMember" in GuildServerUtility.cs.
  /// </summary>
  /// <param name="response"></param>
  private void OnRemoveGuildMember(KIServiceClient.ServiceResponse a_response) {
    // On failure only the popup is shown. OnGuildMemberRemoved is raised only on success.
    if (DisplayError(GetErrorCode(a_response))) {
      return;
    }

    Logger.LogStatus(SUBSYSTEM,"Remove GuildMember successful");
    if(OnGuildMemberRemoved != null) {
      OnGuildMemberRemoved();
    }
  }

  /// <summary>
  /// Callback for the ExecuteCommand http request for "LeaveGuild" in GuildServerUtility.cs.
  /// </summary>
  /// <param name="response"></param>
  private void OnLeaveGuildComplete(KIServiceClient.ServiceResponse a_response) {
    if (DisplayError(GetErrorCode(a_response))) {
      return;
    }

    Logger.LogStatus(SUBSYSTEM,"LeaveGuild successful");
    // Leaving clears both the guild and the member info. Clearing the guild also persists an empty
    // cached ID and resets AskedToSeize.
    SetLocalGuildInfo(null);
    m_localPlayerInfo = null;
    if(OnGuildLeft != null) {
      OnGuildLeft();
    }
  }

  /// <summary>
  /// Callback for the ExecuteCommand http request for "RequestMembership" in GuildServerUtility.cs.
  /// </summary>
  /// <param name="response"></param>
  private void OnRequestMembershipComplete(KIServiceClient.ServiceResponse a_response) {
    if (DisplayError(GetErrorCode(a_response))) {
      return;
    }

    Logger.LogStatus(SUBSYSTEM,"RequestMembership successful");
    // A successful membership request raises the same OnGuildJoined event as a successful invite
    // update.
    if(OnGuildJoined != null) {
      OnGuildJoined();
    }
  }

  /// <summary>
  /// Callback for the ExecuteCommand http request for "UpdateInvite" in GuildServerUtility.cs.
  /// </summary>
  /// <param name="response"></param>
  private void OnUpdateInviteComplete(KIServiceClient.ServiceResponse a_response) {
    if (DisplayError(GetErrorCode(a_response))) {
      return;
    }

    Logger.LogStatus(SUBSYSTEM,"UpdateInvite successful");
    if(OnGuildJoined != null) {
      OnGuildJoined();
    }
  }

  /// <summary>
  /// Handle a guild error and show a message to the user if necessary.
  /// </summary>
  /// <param name="a_errorCode">The error code from the server.</param>
  /// <returns>
  /// <c>true</c> if there was an error and a_errorCode is not Core.Common.GuildErrorCode.None.
  /// <c>false</c> if a_errorCode is Core.Common.GuildErrorCode.None.
  /// </returns>
  public bool DisplayError(Core.Common.GuildErrorCode a_errorCode) {
    if (a_errorCode == Core.Common.GuildErrorCode.None) {
      return false;
    }
    
    // ERRID carries the numeric error code into the localized text.
    L10N.MadlibBlock madlibs = new L10N.MadlibBlock();
    madlibs.AddArg("ERRID", (int)a_errorCode);
    LocalizationText text = GetLocalizationTextForError(a_errorCode);
    GenericPopupControl.DisplayWindow(
        null,
        text.GetStringWithFormat(madlibs),
        GenericPopupControl.ButtonType.OK);
    return true;
  }

  /// <summary>
  /// Check the response from the server for error codes and log them, if necessary.
  /// </summary>
  /// <param name="a_response">The response from the server.</param>
  /// <param name="a_ignoreCode">An error code to ignore.</param>
  /// <returns>The error code from the server.</returns>
  public static Core.Common.GuildErrorCode GetErrorCode(KIServiceClient.ServiceResponse a_response, Core.Common.GuildErrorCode a_ignoreCode = Core.Common.GuildErrorCode.None) {
    // The disabled flag is checked before anything else. While the guild system is disabled, every
    // response, even a null one, maps to SystemDisabled and nothing is logged or decoded.
    if (GuildManager.GuildSystemDisabled) {
      return Core.Common.GuildErrorCode.SystemDisabled;
    }

    if (a_response == null) {
      Logger.LogError(SUBSYSTEM, "response from server is null");
      return Core.Common.GuildErrorCode.ServerResponseNull;
    }
    Core.Common.GuildBaseResponse responseData = ClientAPI.ValidateResponse<Core.Common.GuildBaseResponse>(a_response);
    if (responseData == null) {
      Logger.LogError(SUBSYSTEM, "unable to decode response from server");
      return Core.Common.GuildErrorCode.ServerResponseCorrupt;
    }

    // The ignore code only keeps this log line quiet. It is still returned, so the caller must
    // handle it.
    if (responseData.ErrorCode != Core.Common.GuildErrorCode.None && responseData.ErrorCode != a_ignoreCode) {
      Logger.LogError(SUBSYSTEM, "server returned error " + responseData.ToString());
    }

    // A SystemDisabled code from the server starts the shared disabled timer in GuildManager.
    if (responseData.ErrorCode == Core.Common.GuildErrorCode.SystemDisabled) {
      GuildManager.StartGuildDisabledTimer();
    }
    
    return responseData.ErrorCode;
  }

  /// <summary>
  /// The first table entry whose code matches wins. With no match, the default guild error message
  /// is used.
  /// </summary>
  private LocalizationText GetLocalizationTextForError(Core.Common.GuildErrorCode a_errorCode) {
    System.Collections.ObjectModel.ReadOnlyCollection<ClientConstants.GuildErrorMessage> errorMessages = GameClient.Instance.ClientConstants.ErrorMessages;
    int count = errorMessages.Count;
    for (int i = 0; i < count; i++) {
      if (errorMessages[i].ErrorCode == a_errorCode) {
        return errorMessages[i].ErrorMessage;
      }
    }
    return GameClient.Instance.ClientConstants.DefaultGuildErrorMessage;
  }

  /// <summary>
  /// Callback for the ExecuteCommand http request.
  /// </summary>
  /// <param name="a_response">The response from the server.</param>
  /// <param name="a_onCompleteHandler">The action to execute when the request has completed.</param>
  private void GetMembersCallback(KIServiceClient.ServiceResponse a_response, System.Action<Core.Common.GuildErrorCode, List<GuildMemberInfo>> a_onCompleteHandler) {
    Core.Common.GuildErrorCode errorCode = GetErrorCode(a_response);
    // Errors here are not shown in a popup, unlike the create, leave and invite callbacks. They
    // are only handed to the caller.
    if (errorCode != Core.Common.GuildErrorCode.None) {
      if (a_onCompleteHandler != null) {
        a_onCompleteHandler(errorCode, null);
      }
      return;
    }

    Core.Common.GetGuildMembersResponse responseData = ClientAPI.ValidateResponse<Core.Common.GetGuildMembersResponse>(a_response);
    if (responseData == null) {
      if (a_onCompleteHandler != null) {
        a_onCompleteHandler(Core.Common.GuildErrorCode.ServerResponseCorrupt, null);
      }
      return;
    }

    // Only MASTER and OFFICER roles are counted, and every other role is ignored. Masters are
    // passed on as the leader count.
    int masterCount = 0;
    int officerCount = 0;
    // Verify if we are in the list
    foreach (GuildMemberInfo memberInfo in responseData.Members) {
      // need to set LocalPlayerInfo regardless if we are a guild member
      // reason: we could be leaving or seizing guild that we are not a member of
      // In these cases we still need the LocalPlayerInfo to determine if we can leave or seize
      if (EverUserManager.Instance.HasLocalPlayerHandle && EverUserManager.Instance.LocalPlayerHandle.id == memberInfo.PlayerID) {
        SetLocalPlayerInfo(memberInfo);
      }
      // Count masters
      if (memberInfo.Role == Core.Common.GuildMemberRole.MASTER) {
        ++masterCount;
      }

      // Count officers
      if (memberInfo.Role == Core.Common.GuildMemberRole.OFFICER) {
        ++officerCount;
      }
    }
    // The counts are overwritten on every successful fetch, so an empty member list sets both to
    // zero.
    SetRoleData(masterCount, officerCount);

    // notify caller
    if (a_onCompleteHandler != null) {
      a_onCompleteHandler(Core.Common.GuildErrorCode.None, responseData.Members);
    }
  }

  /// <summary>
  /// Request the server to update info about the local player's guild.  The server will fill in default values if the inputs are left blank.
  /// </summary>
  public void UpdateEverGuildMemberInfo() {
    Core.Common.UpdateEverGuildMemberInfoRequest data = new Core.Common.UpdateEverGuildMemberInfoRequest();
    // Without a stored guild, the ID is sent as an empty string rather than null.
    data.GuildID        = m_localGuildInfo == null ? string.Empty : m_localGuildInfo.GuildID;
    data.PlayerID       = LocalPlayerHandleID;
    data.StarCount      = GlobalStats.NewGameCount;
    data.HighestLevel   = GlobalStats.HighestLevel;
    data.SetPremiumAvatars(MonoSingleton<PremiumAvatarManager>.Instance.UnlockedAvatars);
    Dictionary<string, object> parameters = new Dictionary<string, object>() {
                { "a_data", data },
              };
    // No callback is passed, so the reply is never processed. Only a failure to send is logged.
    if (!SendCGSRequest("UpdateEverGuildMemberInfo", parameters, null)) {
      Logger.LogError(SUBSYSTEM, "Error can't send UpdateEverGuildMemberInfo to server");
    }
  }

  /// <summary>
  /// Get pending membership requests to the local player's guild.
  /// <para>
  /// a_onCompleteHandler()
  ///   a_message - Error message.  null if no error.
  ///   a_totalRequests - The total number of pending requests.
  ///   a_onCompleteHandler() - Callback for when the request is finished being handled.
  /// </para>
  /// </summary>
  /// <param name="a_guildID"></param>
  /// <param name="a_onCompleteHandler"></param>
  /// <returns></returns>
  public override bool GetGuildRequests(string a_guildID, System.Action<Core.Common.GuildErrorCode, List<GuildPendingJoinInfo>> a_onCompleteHandler) {
    Core.Common.GetGuildRequestsRequest data = new Core.Common.GetGuildRequestsRequest();
    data.GuildID = a_guildID;

    Dictionary<string, object> parameters = new Dictionary<string, object>() {
                { "a_data", data },
              };
    bool status = SendCGSRequest("GetGuildRequests", parameters, response => {
      GetGuildRequestsCallback(response, a_onCompleteHandler);
    });
    return !status;
  }

  /// <summary>
  /// Callback for the ExecuteCommand http request to get membership requests for a guild.
  /// </summary>
  /// <param name="a_response"></param>
  private void GetGuildRequestsCallback(KIServiceClient.ServiceResponse a_response, System.Action<Core.Common.GuildErrorCode, List<GuildPendingJoinInfo>> a_onCompleteHandler) {
    int totalRequests = 0;
    // NoRequests is expected when nothing is pending. It is kept out of the error log but still
    // passed to the handler as the error code.
    Core.Common.GuildErrorCode errorCode = GetErrorCode(a_response, Core.Common.GuildErrorCode.NoRequests);
    if (errorCode != Core.Common.GuildErrorCode.None) {
      if (a_onCompleteHandler != null) {
        a_onCompleteHandler(errorCode, null);
      }
      // No requests still tells the listeners that none remain.
      if (errorCode == Core.Common.GuildErrorCode.NoRequests && OnPendingRequestsRemaining != null) {
        OnPendingRequestsRemaining(totalRequests);
      }
      return;
    }

    Core.Common.GetGuildRequestsResponse responseData = ClientAPI.ValidateResponse<Core.Common.GetGuildRequestsResponse>(a_response);
    if (responseData == null) {
      if (a_onCompleteHandler != null) {
        a_onCompleteHandler(Core.Common.GuildErrorCode.ServerResponseCorrupt, null);
      }
      return;
    }

    // notify caller
    if (a_onCompleteHandler != null) {
      // The caller's handler runs before the pending-count listeners.
      a_onCompleteHandler(Core.Common.GuildErrorCode.None, responseData.PendingJoinInfos);
    }

    // A null list counts as zero, so listeners always receive a count: three pending entries give
    // 3, and no list gives 0.
    if (OnPendingRequestsRemaining != null) {
      if (responseData.PendingJoinInfos != null) {
        totalRequests += responseData.PendingJoinInfos.Count;
      }
      OnPendingRequestsRemaining(totalRequests);
    }
  }

  /// <summary>
  /// Update the reward timer limit talking points. 
  /// </summary>
  /// <param name="a_addedTimeHours">hours to add</param>
  /// <param name="a_addedTimeMinutes">minutes to add</param>
  /// <returns></returns>
  public bool CSRUpdateWeeklyRewardAddedTime(int a_addedTimeHours, int a_addedTimeMinutes) {
    if (LocalGuildInfo == null) {
      return false;
    }

    Core.Common.CSRUpdateWeeklyRewardAddedTimeRequest data = new Core.Common.CSRUpdateWeeklyRewardAddedTimeRequest();
    // The ID comes from the persisted cache, not from m_localGuildInfo. SetLocalGuildInfo keeps
    // the two in step only when guild data exists.
    data.m_guildID = LocalGuildID;
    data.m_addedTimeHours = a_addedTimeHours;
    data.m_addedTimeMinutes = a_addedTimeMinutes;

    Dictionary<string, object> parameters = new Dictionary<string, object>() {
                { "a_data", data }
              };
    return SendCGSRequest("CSRUpdateWeeklyRewardAddedTime", parameters, new System.Action<KIServiceClient.ServiceResponse>(CSRUpdateWeeklyRewardAddedTimeCallback));
  }

  /// <summary>
  /// Callback for the ExecuteCommand http request for "CSRUpdateWeeklyRewardAddedTime" in GuildServerUtility.cs.
  /// </summary>
  /// <param name="response"></param>
  public void CSRUpdateWeeklyRewardAddedTimeCallback(KIServiceClient.ServiceResponse a_response) {
    // The response is not inspected. The guild is fetched again, with no handler, so the stored
    // guild info is refreshed from the server.
    GetPlayerGuild(null);
  }

  /// <summary>
  /// CSR utility to reset the guild's last reward time N minutes into the past
  /// Starts the crony reward cooldown sooner.
  /// </summary>
  /// <param name="a_addedTimeMinutes">how long in the past did the last reward happen</param>
  /// <returns></returns>
  public bool CSRResetLastRewardTime(int a_addedTimeMinutes) {
    if (m_localGuildInfo == null) {
      return false;
    }

    Core.Common.CSRResetLastRewardTimeRequest data = new Core.Common.CSRResetLastRewardTimeRequest();
    data.m_guildID              = m_localGuildInfo.GuildID;
    // This value is a count of minutes before now.
    data.m_resetBeforeMinutes   = a_addedTimeMinutes;

    Dictionary<string, object> parameters = new Dictionary<string, object>() {
                { "a_data", data },
              };
    return SendCGSRequest("CSRResetLastRewardTime", parameters, null);
  }

  /// <summary>
  /// Adds a premium avatar to guild members db
  /// </summary>
  /// <returns></returns>
  public bool CSRAddAvatar(string a_avatar)
  {
    // Add and remove share one request type. Only the command name tells the server which to do.
    Core.Common.CSRAddRemovePremiumAvatarRequest data = new Core.Common.CSRAddRemovePremiumAvatarRequest();
    data.m_avatar = a_avatar;
    Dictionary<string, object> parameters = new Dictionary<string, object>() 
    {
      { "a_data", data },
    };
    return SendCGSRequest("CSRAddAvatar", parameters, null);
  }

  /// <summary>
  /// Removes a premium avatar from guild members db
  /// </summary>
  /// <returns></returns>
  public bool CSRRemoveAvatar(string a_avatar)
  {
    Core.Common.CSRAddRemovePremiumAvatarRequest data = new Core.Common.CSRAddRemovePremiumAvatarRequest();
    data.m_avatar = a_avatar;
    Dictionary<string, object> parameters = new Dictionary<string, object>() 
    {
      { "a_data", data },
    };
    return SendCGSRequest("CSRRemoveAvatar", parameters, null);
  }

  /// <summary>
  /// Request the server to get player's guild info.  Invoke a_onCompleteHandler when done.
  /// </summary>
  /// <returns></returns>
  public override bool GetPlayerGuild(System.Action<Core.Common.GuildErrorCode, GuildInfo> a_onCompleteHandler) {
    Core.Common.GetPlayerGuildRequest data = new Core.Common.GetPlayerGuildRequest();
    data.PlayerID = LocalPlayerHandleID;
    Dictionary<string, object> parameters = new Dictionary<string, object>() {
                { "a_data", data },
              };
    bool status = SendCGSRequest("GetPlayerGuild", parameters, response => {
      GetPlayerGuildCallback(response, a_onCompleteHandler);
    });
    return !status;
  }

  /// <summary>
  /// Callback for the ExecuteCommand http request.  Get the guild info for the local player from a_response.
  /// </summary>
  /// <param name="a_response"></param>
  /// <param name="a_onCompleteHandler"></param>
  private void GetPlayerGuildCallback(KIServiceClient.ServiceResponse a_response, System.Action<Core.Common.GuildErrorCode, GuildInfo> a_onCompleteHandler) {
    // CallerNotInAnyGuild is an expected answer here, so it is passed as the ignore code to keep
    // it out of the error log.
    Core.Common.GuildErrorCode errorCode = GetErrorCode(a_response, Core.Common.GuildErrorCode.CallerNotInAnyGuild);
    if (errorCode != Core.Common.GuildErrorCode.None) {
      if (errorCode == Core.Common.GuildErrorCode.CallerNotInAnyGuild) {
        // Only "not in any guild" clears the stored guild. Every other error leaves it untouched.
        SetLocalGuildInfo(null);
      }
      if (a_onCompleteHandler != null) {
        a_onCompleteHandler(errorCode, null);
      }
      return;
    }

    GuildInfo guildInfo = null;
    Core.Common.GetPlayerGuildResponse responseData = ClientAPI.ValidateResponse<Core.Common.GetPlayerGuildResponse>(a_response);
    // If the body fails to decode, guildInfo stays null. The stored guild is then cleared, and the
    // handler still receives None with a null guild.
    if (responseData != null) {
      guildInfo = responseData.Guild;
    }

    if (errorCode == Core.Common.GuildErrorCode.None) {
      SetLocalGuildInfo(guildInfo);
    }

    if (a_onCompleteHandler != null) {
      a_onCompleteHandler(Core.Common.GuildErrorCode.None, guildInfo);
    }
  }

  #endregion // Private Methods


  //------------------------------------------------------------------------------
  //
  // Public Properties
  //
  //------------------------------------------------------------------------------
  #region Public Properties

  /// <summary>
  /// Returns true if this the local player is in a guild.  Otherwise return false.
  /// </summary>
  public bool     LocalPlayerIsGuildMember  { get { return m_localGuildInfo != null; } }
  /// <summary>
  /// Get the stored guild ID of the local player.  This can be empty if we don't know the guild ID.
  /// Usually the ID will not be stored if the player doesn't know what Guild they are in.
  /// </summary>
  public string   LocalGuildID              { get { return GuildPersistManager.Instance.GuildData == null ? string.Empty : GuildPersistManager.Instance.GuildData.CachedGuildID; } }
  /// <summary>
  /// Gets the GuildInfo of the local player's guild.
  /// </summary>
  public GuildInfo LocalGuildInfo           { get { return m_localGuildInfo; } }

  /// <summary>
  /// Gets a value indicating whether local guild member info is available.
  /// </summary>
  /// <value><c>true</c> if has local player info; otherwise, <c>false</c>.</value>
  public bool                 HasLocalPlayerInfo    { get { return m_localPlayerInfo != null; } }

  /// <summary>
  /// Gets the local guild member info.
  /// </summary>
  /// <value>The local guild member info or null if the member info has not been set yet.</value>
  public EverGuildMemberInfo  LocalPlayerInfo       { get { return m_localPlayerInfo; } }

  /// <summary>
  /// Gets the number of local guild officers.
  /// </summary>
  public int                  LocalGuildOfficerCount  { get { return m_localGuildOfficerCount; } }
  /// <summary>
  /// Gets the number of local guild leaders.
  /// </summary>
  public int                  LocalGuildLeaderCount   { get { return m_localGuildLeaderCount; } }

  /// <summary>
  /// Gets the id of the member chat channel for this guild. If the guild is unknown, returns null.
  /// </summary>
  public string GuildMemberChatChannel {
    get { return m_localGuildInfo == null ? null : m_localGuildInfo.MemberChatChannel; }
  }

  /// <summary>
  /// Gets the id of the officer chat channel for this guild. If the guild is unknown, returns null.
  /// </summary>
  public string GuildOfficerChatChannel {
    get { return m_localGuildInfo == null ? null : m_localGuildInfo.OfficerChatChannel; }
  }
  
  public Texture2D LocalGuildBanner {
    // No banner is looked up when the player has no guild.
    get { return LocalPlayerIsGuildMember ? GetCachedBanner(LocalGuildInfo.BannerImageUrl) : null; }
  }

  /// <summary>
  /// Return true if local player has been asked to seize the guild.
  /// Need to reset when CreateGuildUI is display (b/22759)
  /// </summary>
  public bool AskedToSeize { get; set; }

  #endregion // Public Properties

  public override void SetLocalPlayerInfo(GuildMemberInfo a_info)
  {
    // Null clears the stored info without raising OnLocalPlayerUpdated. An object that is not an
    // EverGuildMemberInfo is ignored, and the old value stays.
    if (a_info == null) {
      m_localPlayerInfo = null;
    } else if (a_info is EverGuildMemberInfo) {
      EverGuildMemberInfo info = (a_info as EverGuildMemberInfo);
      m_localPlayerInfo = info;
      if(OnLocalPlayerUpdated != null) {
        OnLocalPlayerUpdated();
      }
    }
  }

  public override void SetRoleData(int a_leaderCount, int a_officerCount)
  {
    m_localGuildLeaderCount = a_leaderCount;
    m_localGuildOfficerCount = a_officerCount;
  }

  public override void SetLocalGuildInfo(GuildInfo a_guildInfo)
  {
    // Both IDs are captured before the field is replaced. Null maps to an empty string, so joining
    // or leaving a guild compares as a change.
    string oldGuildID = m_localGuildInfo == null ? string.Empty : m_localGuildInfo.GuildID;
    string newGuildID = a_guildInfo == null ? string.Empty : a_guildInfo.GuildID;
    m_localGuildInfo = a_guildInfo;
    // Clearing the guild also resets the seize prompt flag.
    if (a_guildInfo == null)
    {
      AskedToSeize = false;
    }

    // The cached ID is persisted only when guild data exists. Without it, LocalGuildID keeps
    // returning an empty string.
    if (GuildPersistManager.Instance.GuildData != null)
    {
      GuildPersistManager.Instance.GuildData.CachedGuildID = newGuildID;
      GuildPersistManager.Instance.WriteToPersistence();
    }

    // If the guild ID has changed the user's friend info has changed
    if (oldGuildID != newGuildID)
    {
      FriendManager.Instance.PostFriendData();
    }

    // Listeners are notified on every call, even when the guild ID did not change.
    if(OnLocalGuildUpdated != null)
    {
      OnLocalGuildUpdated();
    }
  }

  public override void CreateGuild(string a_name, string a_description, 
    string a_bannerImage = null /* = DEFAULT_BANNER_IMAGE_KEY */, string a_MotD = "", 
    Core.Common.GuildRecruitmentStatus a_recruiting = Core.Common.GuildRecruitmentStatus.OPEN, object a_gameParams = null)
  {
    // Both null and empty banner keys fall back to the configured default icon.
    if (string.IsNullOrEmpty(a_bannerImage)) {
      a_bannerImage = DEFAULT_BANNER_IMAGE_KEY;
    }

    if (!CreateGuild(a_name, a_description, a_bannerImage, a_MotD, a_recruiting, 
      a_gameParams, OnGuildCreateReponse))
    {
      Logger.LogError(SUBSYSTEM,"Error sending CreateGuild Message to server");
    }
  }

  public override void RemoveGuildMember(string a_guildID, string a_playerID, 
    bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false, 
    bool a_deleteRequests = false, bool a_isCSR = false) 
  {
    if (!RemoveGuildMember(a_guildID, a_playerID, OnRemoveGuildMember, 
      a_sendMailToMembers, a_sendMailToOfficers, a_sendChatToMemberChannel, a_sendChatToOfficerChannel, 
      a_deleteRequests, a_isCSR)) 
    {
      Logger.LogError(SUBSYSTEM,"Error sending RemoveGuildMember Message to server");
    }
  }

  public override void LeaveGuild(string a_guildID)
  {
    if (!LeaveGuild(a_guildID, OnLeaveGuildComplete))
    {
      Logger.LogError(SUBSYSTEM, "Error sending LeaveGuild Message to server");
    }
  }

  public override void RequestMembership(string a_guildID, 
    bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false)
  {
    if (!RequestMembership(a_guildID, OnRequestMembershipComplete, 
      a_sendMailToMembers, a_sendMailToOfficers, a_sendChatToMemberChannel, a_sendChatToOfficerChannel))
    {
      Logger.LogError(SUBSYSTEM, "Error sending RequestMembership Message to server");
    }
  }

  public override void UpdateInvite(string a_guildID, string a_playerID, Core.Common.GuildMembershipAction a_action, 
    Core.Common.GuildMemberRole a_role = Core.Common.GuildMemberRole.MEMBER, 
    bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false)
  {
    if (!UpdateInvite(a_guildID, a_playerID, a_action, OnUpdateInviteComplete, 
      a_role, a_sendMailToMembers, a_sendMailToOfficers, a_sendChatToMemberChannel, a_sendChatToOfficerChannel))
    {
      Logger.LogError(SUBSYSTEM, "Error sending UpdateInvite Message to server");
    }
  }

  public override bool GetMembers(string a_guildID, System.Action<Core.Common.GuildErrorCode, List<GuildMemberInfo>> a_onCompleteHandler)
  {
    Core.Common.GetGuildMembersRequest data = new Core.Common.GetGuildMembersRequest();
    data.GuildID = a_guildID;
    Dictionary<string, object> parameters = new Dictionary<string, object>() {
                { "a_data", data },
              };
    bool status = SendCGSRequest("GetGuildMembers", parameters, response => {
      GetMembersCallback(response, a_onCompleteHandler);
    });
    return !status;
  }
  
  protected override string API_NAME
  {
    get { return "EverGuildAPI"; }
  }

  public override string DEFAULT_BANNER_IMAGE_KEY
  {
    get { return GameClient.Instance.ClientConstants.DefaultGuildIcon; }
  }
  
  /// <summary>
  /// The as-cast yields null when the shared instance is some other GuildManager subclass.
  /// </summary>
  public static new EverGuildManager Instance() { return GuildManager.Instance() as EverGuildManager; }
}
