using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Platform;
using Platform.Utility;
using Core.Common;

namespace Core.Client
{
	/// <summary>
	/// Guild manager. Handles creating new guilds, and keeping track of user's guild related information
	/// </summary>
	public abstract class GuildManager : Singleton<GuildManager>
	{
		#region Private fields

		private string m_serverBaseURL;

		/// <summary>
		/// Banner textures are keyed by download URL, not by banner key.
		/// </summary>
		private Dictionary<string, Texture2D> m_guildBanners = new Dictionary<string, Texture2D>();
		/// <summary>
		/// The cache holds banner keys mapped to image URLs. It is ordered by the same comparer the
		/// platform uses for avatars.
		/// </summary>
		private SortedDictionary<string, string> m_bannerImageCache = new SortedDictionary<string, string>(new Platform.Login.PlayerHandle.AvatarSorter());
		/// <summary>
		/// This guards GetAvailableBannerImagesWeb against overlapping fetches.
		/// </summary>
		private bool m_requestingBannerImages;

		private const string SUBSYSTEM = "GuildManager";
		private const string RUNNABLE_NAME = "GuildManager";

		/// <summary>
		/// This is measured in seconds, compared against Time.realtimeSinceStartup.
		/// </summary>
		private const int DISABLED_TIMEOUT = 300;
		/// <summary>
		/// This is static, so one disable window is shared by every GuildManager. A value of 0
		/// means no disabled reply has been seen.
		/// </summary>
		private static float m_guildDisableStartTime;

		protected abstract string API_NAME { get; }

		public abstract string DEFAULT_BANNER_IMAGE_KEY { get; }

		#endregion

		#region Protected fields
		/// <summary>
		/// CGS call names are prefixed with the API name and a slash. For an API name of N, the
		/// "CreateGuild" call goes to "N/CreateGuild".
		/// </summary>
		protected string API { get { return API_NAME + "/"; } }

		public SortedDictionary<string, string> BannerImageCache
		{
			get { return m_bannerImageCache; }
		}

		#endregion

		#region Public fields

		/// <summary>
		/// Client callback for guild creation requests.
		/// Can have clients subscribe to see when creation is done and whether it succeeded or not.
		/// </summary>
		public static Action<GuildErrorCode, GuildInfo> OnGuildCreated { get; set; }

		/// <summary>
        /// Client callback for when a guild member is removed.
		/// </summary>
		public static Action OnGuildMemberRemoved { get; set; }

		/// <summary>
		/// Client callback for when the local player leaves a guild
		/// </summary>
		public static Action OnGuildLeft { get; set; }

		/// <summary>
		/// Client callback for when the local player joins a guild.
		/// </summary>
		public static Action OnGuildJoined { get; set; }

		/// <summary>
        /// Client callback for updates to the local guild
		/// </summary>
		public static Action OnLocalGuildUpdated { get; set; }

        /// <summary>
        /// Client callback for updates to the local player guild info
        /// </summary>
        public static Action OnLocalPlayerUpdated { get; set; }


        public static Action OnGuildSystemDisabled { get; set; }

		/// <summary>
        /// Client callback for information about pending membership requests (need to be provided to Client layer)
		/// </summary>
		public static Action<int> OnPendingRequestsRemaining { get; set; }

		/// <summary>
		/// Gets the local player handle key
		/// </summary>
		public static string LocalPlayerHandleID
		{
			get
			{
				// This stays empty when there is no platform local user or it has no player
				// handle. Requests that use this value then send an empty player ID.
				string handleKey = string.Empty;

				Platform.Login.AuthV1.KIWrapLocalUser localUser = UnityEngine.Social.localUser as Platform.Login.AuthV1.KIWrapLocalUser;
				if (localUser != null && localUser.playerHandle != null)
				{
					handleKey = localUser.playerHandle.id;
				}

				return handleKey;
			}
		}

		/// <summary>
		/// disable the ability to send calls and handle responses to guild server calls 
		/// </summary>
		public static bool GuildSystemDisabled
		{
			get
			{
				// The guild system counts as disabled only when a disable time has been recorded
				// (a zero start time means it never was) and no more than DISABLED_TIMEOUT seconds
				// have passed since then. Unity's realtimeSinceStartup keeps counting while the
				// game is paused or time-scaled. For example, a disabled reply at 100.0 s blocks
				// calls up to and including 400.0 s, and they go through again from 400.01 s.
				return m_guildDisableStartTime > 0f && (Time.realtimeSinceStartup - m_guildDisableStartTime) <= DISABLED_TIMEOUT;
			}
		}

		#endregion

		#region Create

		/// <summary>
		/// Called when instance is created.
		/// </summary>
		private void OnCreateInstance()
		{
			// When the GuildURL key is missing, the base URL is null. Every web call then requests
			// just its method name.
			m_serverBaseURL = ClientConfig.Instance().Get<string>("GuildURL", null);
		}

		#endregion

		#region CGS

		public abstract void CreateGuild(string a_name, string a_description, string a_bannerImage = null, string a_MotD = "", GuildRecruitmentStatus a_recruiting = GuildRecruitmentStatus.OPEN, object a_gameParams = null);

		public abstract void RemoveGuildMember(string a_guildID, string a_playerID, bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false, bool a_deleteRequests = false, bool a_isCSR = false);

		public abstract void LeaveGuild(string a_guildID);

		public abstract void RequestMembership(string a_guildID, bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false);

		public abstract void UpdateInvite(string a_guildID, string a_playerID, GuildMembershipAction a_action, GuildMemberRole a_role = GuildMemberRole.MEMBER,
									bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false);

		public bool CreateGuild(string a_name, string a_description, string a_bannerImage, string a_MotD, GuildRecruitmentStatus a_recruiting, 
			object a_gameParams, Action<KIServiceClient.ServiceResponse> a_responseHandler)
		{
			CreateGuildRequest cgsCallData = new CreateGuildRequest();
			cgsCallData.Name = a_name;
			cgsCallData.Description = a_description;
			cgsCallData.BannerImage = a_bannerImage;
			cgsCallData.MotD = a_MotD;
			cgsCallData.Recruiting = a_recruiting;
			cgsCallData.GameParams = a_gameParams;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			// The result is false only when the service client refuses to send. It is true while
			// the guild system is disabled even though nothing is sent.
			if (SendCGSRequest("CreateGuild", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		public bool AddGuildMember(string a_guildID, string a_playerID, Action<KIServiceClient.ServiceResponse> a_responseHandler, bool a_isCSR = false, 
			GuildMemberRole a_role = GuildMemberRole.MEMBER, bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false)
		{
			AddGuildMemberRequest cgsCallData = new AddGuildMemberRequest();
			cgsCallData.GuildID = a_guildID;
			cgsCallData.PlayerID = a_playerID;
			cgsCallData.IsCSR = a_isCSR;
			cgsCallData.Role = a_role;
			cgsCallData.SendMailToMembers = a_sendMailToMembers;
			cgsCallData.SendMailToOfficers = a_sendMailToOfficers;
			cgsCallData.SendChatToMemberChannel = a_sendChatToMemberChannel;
			cgsCallData.SendChatToOfficerChannel = a_sendChatToOfficerChannel;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("AddMember", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Protected overload to remove member with server side confirmation
		/// </summary>
		protected bool RemoveGuildMember(string a_guildID, string a_playerID, Action<KIServiceClient.ServiceResponse> a_responseHandler, 
										bool a_sendMailToMembers, bool a_sendMailToOfficers, bool a_sendChatToMemberChannel, bool a_sendChatToOfficerChannel, bool a_deleteRequests, bool a_isCSR)
		{

			RemoveGuildMemberRequest cgsCallData = new RemoveGuildMemberRequest();
			cgsCallData.GuildID = a_guildID;
			cgsCallData.ToRemovePlayerID = a_playerID;
			// The remover is always the local player. Only the target comes from the caller.
			cgsCallData.PlayerIDRemoving = LocalPlayerHandleID;
			cgsCallData.SendMailToMembers = a_sendMailToMembers;
			cgsCallData.SendMailToOfficers = a_sendMailToOfficers;
			cgsCallData.SendChatToMemberChannel = a_sendChatToMemberChannel;
			cgsCallData.SendChatToOfficerChannel = a_sendChatToOfficerChannel;
			cgsCallData.DeleteRequests = a_deleteRequests;
			cgsCallData.IsCSR = a_isCSR;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("RemoveMember", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		public bool SetGuildMemberRole(string a_guildID, string a_playerID, GuildMemberRole a_role, Action<KIServiceClient.ServiceResponse> a_responseHandler,
										bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false)
		{
			SetGuildMemberRoleRequest cgsCallData = new SetGuildMemberRoleRequest();
			// The requesting player is always the local player, not a parameter.
			cgsCallData.RequestingPlayerID = LocalPlayerHandleID;
			cgsCallData.TargetPlayerID = a_playerID;
			cgsCallData.GuildID = a_guildID;
			cgsCallData.Role = a_role;
			cgsCallData.SendMailToMembers = a_sendMailToMembers;
			cgsCallData.SendMailToOfficers = a_sendMailToOfficers;
			cgsCallData.SendChatToMemberChannel = a_sendChatToMemberChannel;
            cgsCallData.SendChatToOfficerChannel = a_sendChatToOfficerChannel;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("SetGuildMemberRole", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		public bool SeizeGuildMaster(string a_guildID, Action<KIServiceClient.ServiceResponse> a_responseHandler)
		{
			SeizeGuildMasterRequest cgsCallData = new SeizeGuildMasterRequest();
			cgsCallData.GuildID = a_guildID;
			// The seizing player is always the local player.
			cgsCallData.PlayerID = LocalPlayerHandleID;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("SeizeGuildMaster", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		public bool CSREditGuildMember(string a_guildID, string a_requestingPlayerID, string a_targetPlayerID, GuildMemberRole a_role, Action<KIServiceClient.ServiceResponse> a_responseHandler,
								bool a_isCSR = false, bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false)
		{
			EditGuildMemberRequest cgsCallData = new EditGuildMemberRequest();
			cgsCallData.IsCSR = a_isCSR;
			cgsCallData.GuildID = a_guildID;
			// Unlike SetGuildMemberRole, both the requesting and the target player are supplied by
			// the caller here.
			cgsCallData.RequestingPlayerID = a_requestingPlayerID;
			cgsCallData.TargetPlayerID = a_targetPlayerID;
			cgsCallData.Role = a_role;
			cgsCallData.SendMailToMembers = a_sendMailToMembers;
			cgsCallData.SendMailToOfficers = a_sendMailToOfficers;
			cgsCallData.SendChatToMemberChannel = a_sendChatToMemberChannel;
			cgsCallData.SendChatToOfficerChannel = a_sendChatToOfficerChannel;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("CSREditMember", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Deletes an existing guild.
		/// </summary>
		/// <param name="a_guildID">the guild id to delete</param>
		public bool CSRDeleteGuild(string a_guildID, Action<KIServiceClient.ServiceResponse> a_responseHandler)
		{
			DeleteGuildRequest cgsCallData = new DeleteGuildRequest();
			cgsCallData.GuildID = a_guildID;
			cgsCallData.PlayerID = LocalPlayerHandleID;
			// This request is always flagged as CSR, whatever the caller's role.
			cgsCallData.IsCSR = true;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("DeleteGuild", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		public bool CSREditGuild(string a_guildID, Dictionary<string, string> a_updatedProperties, Action<KIServiceClient.ServiceResponse> a_responseHandler, object a_gameParams = null,  bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false)
		{
			EditGuildRequest cgsCallData = new EditGuildRequest();
			cgsCallData.GuildID = a_guildID;
			// The property names and values go to the server exactly as given. No checking happens
			// on the client.
			cgsCallData.UpdatedProperties = a_updatedProperties;
			cgsCallData.SendMailToMembers = a_sendMailToMembers;
			cgsCallData.SendMailToOfficers = a_sendMailToOfficers;
			cgsCallData.SendChatToMemberChannel = a_sendChatToMemberChannel;
			cgsCallData.SendChatToOfficerChannel = a_sendChatToOfficerChannel;
			cgsCallData.GameParams = a_gameParams;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("CSREditGuild", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Edits attributes of an existing guild. 
		/// 
		/// Note: Setting an input param to its "Default" value essentially tells the server to leave the corresponding 
		/// property alone; e.g. passing a NULL string for, say, a_bannerImageKey will result in the server retaining 
		/// the existing, un-edited image so that different properties can be changed independently.
		/// </summary>
		/// <param name="a_guildID">the guild id to modify</param>
		/// <param name="a_description">The new description</param>
		/// <param name="a_recruiting">The new recruitment status.</param>
		/// <param name="a_bannerImageKey">The new banner image.</param>
		/// <param name="a_MotD">Message of the Day (i.e. requirement to join)</param>
		public bool MasterEditGuild(string a_guildID, Action<KIServiceClient.ServiceResponse> a_responseHandler,
									string a_description = "", GuildRecruitmentStatus? a_recruiting = null, string a_bannerImageKey = "",
									string a_MotD = "", object a_gameParams = null)
		{
			MasterEditGuildRequest cgsCallData = new MasterEditGuildRequest();
			cgsCallData.GuildID = a_guildID;
			// The editor is always the local player. Empty strings and a null recruiting status
			// are the defaults that, per the summary, leave those properties unchanged.
			cgsCallData.PlayerID = LocalPlayerHandleID;
			cgsCallData.Description = a_description;
			cgsCallData.Recruiting = a_recruiting;
			cgsCallData.Banner = a_bannerImageKey;
			cgsCallData.MotD = a_MotD;
			cgsCallData.GameParams = a_gameParams;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("MasterEditGuild", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// Uses the same request data as MasterEditGuild. Please check that call for documentation.
		/// </summary>
		/// <returns><c>true</c>, if edit guild was officered, <c>false</c> otherwise.</returns>
		/// <param name="a_guildID">A guild I.</param>
		/// <param name="a_description">A description.</param>
		/// <param name="a_recruiting">A recruiting.</param>
		/// <param name="a_bannerImageKey">A banner image key.</param>
		/// <param name="a_MotD">A mo t d.</param>
		public bool OfficerEditGuild(string a_guildID, Action<KIServiceClient.ServiceResponse> a_responseHandler,
									string a_description = "", GuildRecruitmentStatus? a_recruiting = null, string a_bannerImageKey = "",
									string a_MotD = "")
		{
			// This reuses the master edit request type but goes to a different call. GameParams is
			// never set, so it is always sent at its default.
			MasterEditGuildRequest cgsCallData = new MasterEditGuildRequest();
			cgsCallData.GuildID = a_guildID;
			cgsCallData.PlayerID = LocalPlayerHandleID;
			cgsCallData.Description = a_description;
			cgsCallData.Recruiting = a_recruiting;
			cgsCallData.Banner = a_bannerImageKey;
			cgsCallData.MotD = a_MotD;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("OfficerEditGuild", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		public bool InvitePlayer(string a_guildID, string a_playerID, Action<KIServiceClient.ServiceResponse> a_responseHandler, bool a_sendMailToMembers = false, 
			bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false)
		{
			GuildInviteRequest cgsCallData = new GuildInviteRequest();
			cgsCallData.GuildID = a_guildID;
			cgsCallData.PlayerID = a_playerID;
			cgsCallData.SendMailToMembers = a_sendMailToMembers;
			cgsCallData.SendMailToOfficers = a_sendMailToOfficers;
			cgsCallData.SendChatToMemberChannel = a_sendChatToMemberChannel;
			cgsCallData.SendChatToOfficerChannel = a_sendChatToOfficerChannel;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("InvitePlayer", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		public bool RequestMembership(string a_guildID, Action<KIServiceClient.ServiceResponse> a_responseHandler, bool a_sendMailToMembers = false,
											bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false)
		{
			RequestMembershipRequest cgsCallData = new RequestMembershipRequest();
			cgsCallData.GuildID = a_guildID;
			// The requester is always the local player.
			cgsCallData.PlayerID = LocalPlayerHandleID;
			cgsCallData.SendMailToMembers = a_sendMailToMembers;
			cgsCallData.SendMailToOfficers = a_sendMailToOfficers;
			cgsCallData.SendChatToMemberChannel = a_sendChatToMemberChannel;
			cgsCallData.SendChatToOfficerChannel = a_sendChatToOfficerChannel;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("RequestMembership", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Accept or decline an offer to join a guild. 
		/// 
		/// NOTE: Declining an offer will leave the associated entries in existence until they 
		/// can be deleted client side or otherwise flagged; client side should already be 
		/// removing the entry from any stored list within the player's profile such that 
		/// the membership notification is no longer seen in-game while the server has not yet 
		/// removed the data entirely, but the NotificationList stored within the player's profile
		/// is the single client-side source of truth for these operations.
		/// </summary>
		/// <param name="a_guildID">the guild id for the pending offer</param>
		/// <param name="a_action">Decline or Accept; procedurally irrelevant on failures</param>
		/// <param name="a_role">the role the player has in the guild</param>
		/// <param name="a_sendMailToMembers">if set to <c>true</c> [a send mail to members].</param>
		/// <param name="a_sendMailToOfficers">if set to <c>true</c> [a send mail to officers].</param>
		/// <param name="a_sendChatToMemberChannel">if set to <c>true</c> [a send chat to member channel].</param>
		/// <param name="a_sendChatToOfficerChannel">if set to <c>true</c> [a send chat to officer channel].</param>
		protected bool UpdateInvite(string a_guildID, string a_playerID, GuildMembershipAction a_action, Action<KIServiceClient.ServiceResponse> a_responseHandler, GuildMemberRole a_role = GuildMemberRole.MEMBER,
									bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false)
		{
			UpdateInviteRequest cgsCallData = new UpdateInviteRequest();
			cgsCallData.GuildID = a_guildID;
			// The player ID comes from the caller, unlike RequestMembership, which always uses the
			// local player.
			cgsCallData.PlayerID = a_playerID;
			cgsCallData.Action = a_action;
			cgsCallData.Role = a_role;
			cgsCallData.SendMailToMembers = a_sendMailToMembers;
			cgsCallData.SendMailToOfficers = a_sendMailToOfficers;
			cgsCallData.SendChatToMemberChannel = a_sendChatToMemberChannel;
			cgsCallData.SendChatToOfficerChannel = a_sendChatToOfficerChannel;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("UpdateInvite", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Updates a membership request, either by accepting a user, removing a
		/// user from the pending list, or blocking a user.
		/// </summary>
		public bool UpdateMembershipRequest(string a_guildID, string a_playerID, GuildMembershipAction a_action, Action<KIServiceClient.ServiceResponse> a_responseHandler, GuildMemberRole a_role = GuildMemberRole.MEMBER,
											bool a_sendMailToMembers = false, bool a_sendMailToOfficers = false, bool a_sendChatToMemberChannel = false, bool a_sendChatToOfficerChannel = false)
		{
			UpdateMembershipRequestRequest cgsCallData = new UpdateMembershipRequestRequest();
			cgsCallData.GuildID = a_guildID;
			cgsCallData.PlayerID = a_playerID;
			cgsCallData.Action = a_action;
			cgsCallData.Role = a_role;
			cgsCallData.SendMailToMembers = a_sendMailToMembers;
			cgsCallData.SendMailToOfficers = a_sendMailToOfficers;
			cgsCallData.SendChatToMemberChannel = a_sendChatToMemberChannel;
			cgsCallData.SendChatToOfficerChannel = a_sendChatToOfficerChannel;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("UpdateRequest", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Leave the given guild.
		/// </summary>
		protected bool LeaveGuild(string a_guildID, Action<KIServiceClient.ServiceResponse> a_responseHandler)
		{
			LeaveGuildRequest cgsCall = new LeaveGuildRequest();
			cgsCall.GuildID = a_guildID;
			// The leaving player is always the local player.
			cgsCall.PlayerID = LocalPlayerHandleID;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCall }
			};

			if (SendCGSRequest("LeaveGuild", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sets the recruitment status of a guild (to allow or prevent guild joining)
		/// </summary>
		public bool SetGuildRecruitmentStatus(string a_guildID, GuildRecruitmentStatus a_recruitmentStatus, Action<KIServiceClient.ServiceResponse> a_responseHandler)
		{
			SetGuildRecruitmentStatusRequest cgsCall = new SetGuildRecruitmentStatusRequest();
			cgsCall.GuildID = a_guildID;
			cgsCall.PlayerID = LocalPlayerHandleID;
			cgsCall.Status = a_recruitmentStatus;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCall }
			};

			if (SendCGSRequest("SetGuildRecruitmentStatus", form, a_responseHandler) == false)
			{
				// Only a refused send is logged here. Server-side failures reach just the response
				// handler.
				Platform.Logging.Logger.LogError(SUBSYSTEM, "Failed to set recruitment status of guild: " + a_guildID + " to " + a_recruitmentStatus);
				return false;
			}

			return true;
		}

		public bool ChangeGuildBanner(string a_guildID, string a_bannerImageKey, Action<KIServiceClient.ServiceResponse> a_responseHandler)
		{
			ChangeGuildBannerRequest cgsCallData = new ChangeGuildBannerRequest();
			cgsCallData.GuildID = a_guildID;
			// The modifying player is always the local player.
			cgsCallData.ModifyingPlayer = LocalPlayerHandleID;
			cgsCallData.BannerImageKey = a_bannerImageKey;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("ChangeGuildBanner", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		public bool UpdateGuildScore(string a_guildID, int a_scoreDelta, Action<KIServiceClient.ServiceResponse> a_responseHandler)
		{

			UpdateGuildScoreRequest cgsCallData = new UpdateGuildScoreRequest();
			cgsCallData.GuildID = a_guildID;
			// The delta is sent as given and may be negative. The server applies it.
			cgsCallData.FromPlayerID = LocalPlayerHandleID;
			cgsCallData.ScoreDelta = a_scoreDelta;

			Dictionary<string, object> form = new Dictionary<string, object>
			{
				{ "a_data", cgsCallData }
			};

			if (SendCGSRequest("UpdateGuildScore", form, a_responseHandler) == false)
			{
				return false;
			}

			return true;
		}

		#endregion

		#region Server URL functionality

		/// <summary>
		/// Finds guilds for browsing
		/// </summary>
		/// <param name="a_maxResults">the maximum number of results</param>
		/// <param name="a_maxMembership">the maximum number of members</param>
		public void BrowseGuilds<T>(int a_maxResults, int a_maxMembership, Action<GuildErrorCode, List<T>> a_onCompleteHandler) where T : GuildInfo
		{
			Runnable.Run(BrowseGuildsWeb(a_maxResults, a_maxMembership, a_onCompleteHandler), RUNNABLE_NAME);
		}

		/// <summary>
		/// Finds guilds for browsing
		/// </summary>
		/// <param name="a_maxResults">the maximum number of results</param>
		/// <param name="a_maxMembership">the maximum number of members</param>
		private IEnumerator BrowseGuildsWeb<T>(int a_maxResults, int a_maxMemberShip, Action<GuildErrorCode, List<T>> a_onCompleteHandler) where T : GuildInfo
		{
			// If the Guild System is supposed to be disabled, return here
			if (GuildSystemDisabled)
			{
				// Even the disabled result is delivered one frame later, so callers get the same
				// asynchronous timing on every path.
				yield return null;
				a_onCompleteHandler(GuildErrorCode.SystemDisabled, null);
				yield break;
			}

			const string METHOD = "browseGuilds";
			// The method name is appended directly to the configured base URL, so GuildURL has to
			// end with the path separator the endpoint expects.
			string URL = m_serverBaseURL + METHOD;

			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);

			//Send max membership for filtering.
			data.AddField("maxMembership", a_maxMemberShip);

			//Send max results you want.
			data.AddField("maxResults", a_maxResults);


			// The player's cid is sent both as a form field and as the transaction ID.
			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(URL, cid, data);

			// The response is polled once per frame until it completes. This loop has no timeout
			// of its own.
			while (request.isDone == false)
			{
				yield return null;
			}

			GuildErrorCode errorCode = GuildErrorCode.None;
			List<T> guildList = null;

			if (request.Status == OBMELIO.Status.Success)
			{
				Newtonsoft.Json.Linq.JObject requestResponse = request.json;

				if (requestResponse != null)
				{
					// A status of 0 means success, and any other value is mapped to a
					// GuildErrorCode through GetGuildErrorCode.
					int status = requestResponse.Value<int>("status");

					if (status == 0)
					{
						//Parse the list of guilds.
						Newtonsoft.Json.Linq.JArray result = requestResponse.Value<Newtonsoft.Json.Linq.JArray>("guilds");

						guildList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(result.ToString());

						// EmptyGuildList is set only when deserialization gives null. An empty
						// array still comes back as None with a zero-length list.
						if (guildList == null)
						{
							errorCode = GuildErrorCode.EmptyGuildList;
						}
					}
					else
					{
						string statusMessage = requestResponse.Value<string>("statusMessage");
						errorCode = GetGuildErrorCode(status, statusMessage);
					}
				}
				else
				{
					errorCode =  GuildErrorCode.WWWResponseEmpty;
				}
			}
			else
			{
				errorCode = GuildErrorCode.WWWRequestFailed;
			}
			

			if (a_onCompleteHandler != null)
			{
				a_onCompleteHandler(errorCode, guildList);
			}
		}


		/// <summary>
		/// Finds guilds for search, sends a name prefix to search guild names.
		/// </summary>
		/// <param name="a_maxResults">the maximum number of results</param>
		/// <param name="a_namePrefix">guild name prefix</param>
		public void SearchGuilds<T>(string a_namePrefix, int a_maxResults, Action<GuildErrorCode, List<T>> a_onCompleteHandler) where T : GuildInfo
		{
			Runnable.Run(SearchGuildsWeb(a_namePrefix, a_maxResults, a_onCompleteHandler), RUNNABLE_NAME);
		}

		/// <summary>
		/// Finds guilds for search, sends a name prefix to search guild names.
		/// </summary>
		/// <param name="a_maxResults">the maximum number of results</param>
		/// <param name="a_namePrefix">guild name prefix</param>
		private IEnumerator SearchGuildsWeb<T>(string a_namePrefix, int a_maxResults, Action<GuildErrorCode, List<T>> a_onCompleteHandler) where T : GuildInfo
		{
			// If the Guild System is supposed to be disabled, return here
			if (GuildSystemDisabled)
			{
				yield return null;
				a_onCompleteHandler(GuildErrorCode.SystemDisabled, null);
				yield break;
			}

			const string METHOD = "searchGuilds";
			string URL = m_serverBaseURL + METHOD;

			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);

			//Send your search prefix.
			data.AddField("name", a_namePrefix);

			//Send max results you want.
			data.AddField("maxResults", a_maxResults);

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(URL, cid, data);

			while (request.isDone == false)
			{
				yield return null;
			}

			GuildErrorCode errorCode = GuildErrorCode.None;
			List<T> guildList = null;

			if (request.Status == OBMELIO.Status.Success)
			{
				Newtonsoft.Json.Linq.JObject requestResponse = request.json;

				if (requestResponse != null)
				{
					int status = requestResponse.Value<int>("status");

					if (status == 0)
					{
						Newtonsoft.Json.Linq.JArray result = requestResponse.Value<Newtonsoft.Json.Linq.JArray>("guilds");
						// A missing guilds array leaves guildList null, which is reported as
						// SearchFail rather than an empty result.
						if (result != null)
						{
							guildList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(result.ToString());
						}

						if (guildList == null)
						{
							errorCode = GuildErrorCode.SearchFail;
						}
					}
					else
					{
						string statusMessage = requestResponse.Value<string>("statusMessage");
						errorCode = GetGuildErrorCode(status, statusMessage);
					}
				}
				else
				{
					errorCode = GuildErrorCode.WWWResponseEmpty;
				}
			}
			else
			{
				errorCode = GuildErrorCode.WWWRequestFailed;
			}
			

			if (a_onCompleteHandler != null)
			{
				a_onCompleteHandler(errorCode, guildList);
			}
		}

		/// <summary>
		/// Retrieves a guild by its id.
		/// </summary>
		/// <param name="a_guildID">The id of the guild.</param>
		public void GetGuildByID<T>(string a_guildID, Action<GuildErrorCode, T> a_onCompleteHandler) where T : GuildInfo
		{
			Runnable.Run(GetGuildByIDWeb(a_guildID, a_onCompleteHandler), RUNNABLE_NAME);
		}

		/// <summary>
		/// Retrieves a guild
		/// </summary>
		private IEnumerator GetGuildByIDWeb<T>(string a_guildID, Action<GuildErrorCode, T> a_onCompleteHandler) where T : GuildInfo
		{
			// If the Guild System is supposed to be disabled, return here
			if (GuildSystemDisabled)
			{
				yield return null;
				a_onCompleteHandler(GuildErrorCode.SystemDisabled, null);
				yield break;
			}

			const string METHOD = "getGuild";
			string URL = m_serverBaseURL + METHOD;

			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);
			data.AddField("guildId", a_guildID);

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(URL, cid, data);

			while (request.isDone == false)
			{
				yield return null;
			}

			GuildErrorCode errorCode = GuildErrorCode.None;
			T guildInfo = null;

			if (request.Status == OBMELIO.Status.Success)
			{

				Newtonsoft.Json.Linq.JObject requestResponse = request.json;

				if (requestResponse != null)
				{
					int status = requestResponse.Value<int>("status");

					if (status == 0)
					{
						// For a lookup by ID, a successful reply without a guildId is treated as
						// an unknown guild, unlike the player-guild call.
						string guildID = requestResponse.Value<string>("guildId");
						if (!string.IsNullOrEmpty(guildID))
						{
							// The whole reply, status fields included, is deserialized into T.
							guildInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(requestResponse.ToString());
						}
						else
						{
							errorCode = GuildErrorCode.UnknownGuild;
						}
					}
					else
					{
						string statusMessage = requestResponse.Value<string>("statusMessage");
						errorCode = GetGuildErrorCode(status, statusMessage);
					}
				}
				else
				{
					errorCode = GuildErrorCode.WWWResponseEmpty;
				}
			}
			else
			{
				errorCode = GuildErrorCode.WWWRequestFailed;
			}


			if (a_onCompleteHandler != null)
			{
				a_onCompleteHandler(errorCode, guildInfo);
			}
		}


		/// <summary>
		/// Gets the player guild.
		/// </summary>
		public virtual bool GetPlayerGuild(Action<GuildErrorCode, GuildInfo> a_onCompleteHandler)
		{
			Runnable.Run(GetPlayerGuildWeb(a_onCompleteHandler), RUNNABLE_NAME);

			return true;
		}

		/// <summary>
		/// Retrieves the player guild
		/// </summary>
		private IEnumerator GetPlayerGuildWeb(Action<GuildErrorCode, GuildInfo> a_onCompleteHandler)
		{
			// If the Guild System is supposed to be disabled, return here
			if (GuildSystemDisabled)
			{
				yield return null;
				a_onCompleteHandler(GuildErrorCode.SystemDisabled, null);
				yield break;
			}

			const string METHOD = "getPlayerGuild";
			string URL = m_serverBaseURL + METHOD;

			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(URL, cid, data);
			while (request.isDone == false)
			{
				yield return null;
			}

			GuildErrorCode errorCode = GuildErrorCode.None;
			GuildInfo guildInfo = null;

			if (request.Status == OBMELIO.Status.Success)
			{
				Newtonsoft.Json.Linq.JObject requestResponse = request.json;

				if (requestResponse != null)
				{
					int status = requestResponse.Value<int>("status");

					if (status == 0)
					{
						// A missing or empty guildId in a successful reply means the player is in
						// no guild. That leaves guildInfo null with no error code.
						string guildID = requestResponse.Value<string>("guildId");

						if (!string.IsNullOrEmpty(guildID))
						{
							// The guild is deserialized from the whole response object, so the
							// guild's fields sit at the top level next to status.
							guildInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<GuildInfo>(requestResponse.ToString());
						}

						//NOTE: No guildInfo when player doesn't have one is NOT an error.
					}
					else
					{
						string statusMessage = requestResponse.Value<string>("statusMessage");
						errorCode = GetGuildErrorCode(status, statusMessage);
					}
				}
				else
				{
					errorCode = GuildErrorCode.WWWResponseEmpty;
				}
			}
			else
			{
				errorCode = GuildErrorCode.WWWRequestFailed;
			}
			
			// The local guild is updated only on a clean reply. A null guildInfo here means the
			// player has no guild and is passed on as such, while failures leave the stored guild
			// untouched.
			if (errorCode == GuildErrorCode.None)
			{
				SetLocalGuildInfo(guildInfo);
			}

			if (a_onCompleteHandler != null)
			{
				a_onCompleteHandler(errorCode, guildInfo);
			}
		}

		/// <summary>
		/// Retrieve the list of request for the given guild. Only Guild Leaders and Officers will have access to this.
		/// </summary>
		/// <param name="a_guildID">the guild id</param>
		public void GetGuildInvites<T>(string a_guildID, Action<GuildErrorCode, List<T>> a_onCompleteHandler) where T : GuildPendingJoinInfo
		{
			Runnable.Run(GetGuildInvitesWeb(a_guildID, a_onCompleteHandler), RUNNABLE_NAME);
		}

		/// <summary>
		/// Retrieve the list of request for the given guild. Only Guild Leaders and Officers will have access to this.
		/// </summary>
		private IEnumerator GetGuildInvitesWeb<T>(string a_guildID, Action<GuildErrorCode, List<T>> a_onCompleteHandler) where T : GuildPendingJoinInfo
		{
			// If the Guild System is supposed to be disabled, return here
			if (GuildSystemDisabled)
			{
				yield return null;
				a_onCompleteHandler(GuildErrorCode.SystemDisabled, null);
				yield break;
			}

			const string METHOD = "getInvites";
			string URL = m_serverBaseURL + METHOD;

			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);
			data.AddField("guildId", a_guildID);

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(URL, cid, data);

			while (request.isDone == false)
			{
				yield return null;
			}

			GuildErrorCode errorCode = GuildErrorCode.None;
			List<T> inviteList = null;

			if (request.Status == OBMELIO.Status.Success)
			{
				Newtonsoft.Json.Linq.JObject requestResponse = request.json;

				if (requestResponse != null)
				{
					int status = requestResponse.Value<int>("status");

					if (status == 0)
					{
						Newtonsoft.Json.Linq.JArray result = requestResponse.Value<Newtonsoft.Json.Linq.JArray>("guilds");
						inviteList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(result.ToString());

						// An empty list counts as NoInvites, but the list itself, possibly empty,
						// is still passed to the handler.
						if (inviteList == null || inviteList.Count == 0)
						{
							errorCode = GuildErrorCode.NoInvites;
						}
					}
					else
					{
						string statusMessage = requestResponse.Value<string>("statusMessage");
						errorCode = GetGuildErrorCode(status, statusMessage);
					}
				}
				else
				{
					errorCode = GuildErrorCode.WWWResponseEmpty;
				}
			}
			else
			{
				errorCode = GuildErrorCode.WWWRequestFailed;
			}

			if (a_onCompleteHandler != null)
			{
				a_onCompleteHandler(errorCode, inviteList);
			}
		}

		/// <summary>
		/// Gets the player invites.
		/// </summary>
		public void GetPlayerInvites<T>(Action<GuildErrorCode, List<T>> a_onCompleteHandler) where T : GuildInfo
		{
			Runnable.Run(GetPlayerInvitesWeb(a_onCompleteHandler), RUNNABLE_NAME);
		}

		/// <summary>
		/// Retrieves the player invites
		/// </summary>
		private IEnumerator GetPlayerInvitesWeb<T>(Action<GuildErrorCode, List<T>> a_onCompleteHandler) where T : GuildInfo
		{
			// If the Guild System is supposed to be disabled, return here
			if (GuildSystemDisabled)
			{
				yield return null;
				a_onCompleteHandler(GuildErrorCode.SystemDisabled, null);
				yield break;
			}

			const string METHOD = "getMyInvites";
			string URL = m_serverBaseURL + METHOD;

			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(URL, cid, data);

			while (request.isDone == false)
			{
				yield return null;
			}
			GuildErrorCode errorCode = GuildErrorCode.None;
			List<T> inviteList = null;

			if (request.Status == OBMELIO.Status.Success)
			{
				Newtonsoft.Json.Linq.JObject requestResponse = request.json;

				if (requestResponse != null)
				{
					int status = requestResponse.Value<int>("status");

					if (status == 0)
					{
						Newtonsoft.Json.Linq.JArray result = requestResponse.Value<Newtonsoft.Json.Linq.JArray>("guilds");
						inviteList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(result.ToString());
						// As with guild invites, zero entries is reported as NoInvites while the
						// list is still passed along.
						if (inviteList == null || inviteList.Count == 0)
						{
							errorCode = GuildErrorCode.NoInvites;
						}
					}
					else
					{
						string statusMessage = requestResponse.Value<string>("statusMessage");
						errorCode = GetGuildErrorCode(status, statusMessage);
					}
				}
				else
				{
					errorCode = GuildErrorCode.WWWResponseEmpty;

				}
			}
			else
			{
				errorCode = GuildErrorCode.WWWRequestFailed;
			}

			if (a_onCompleteHandler != null)
			{
				a_onCompleteHandler(errorCode, inviteList);
			}
		}


		/// <summary>
		/// Retrieves the list of requests made to the guild. Only guild Leaders and Officers will have access to this.
		/// </summary>
		/// <param name="a_guildID">the guild id</param>
		public virtual bool GetGuildRequests(string a_guildID, Action<GuildErrorCode, List<GuildPendingJoinInfo>> a_onCompleteHandler)
		{
			Runnable.Run(GetGuildRequestsWeb(a_guildID, a_onCompleteHandler), RUNNABLE_NAME);

			return true;
		}

		/// <summary>
		/// Retrieves the list of requests made to the guild. Only guild Leaders and Officers will have access to this.
		/// </summary>
		/// <param name="a_guildID">the guild id</param>
		private IEnumerator GetGuildRequestsWeb(string a_guildID, Action<GuildErrorCode, List<GuildPendingJoinInfo>> a_onCompleteHandler)
		{
			// If the Guild System is supposed to be disabled, return here
			if (GuildSystemDisabled)
			{
				yield return null;
				a_onCompleteHandler(GuildErrorCode.SystemDisabled, null);
				yield break;
			}

			const string METHOD = "getRequests";
			string URL = m_serverBaseURL + METHOD;

			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);
			data.AddField("guildId", a_guildID);

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(URL, cid, data);

			while (request.isDone == false)
			{
				yield return null;
			}

			GuildErrorCode errorCode = GuildErrorCode.None;
			List<GuildPendingJoinInfo> requestList = null;

			if (request.Status == OBMELIO.Status.Success)
			{
				Newtonsoft.Json.Linq.JObject requestResponse = request.json;

				if (requestResponse != null)
				{
					int status = requestResponse.Value<int>("status");

					if (status == 0)
					{
						//Parse the list of players.
						Newtonsoft.Json.Linq.JArray playersArray = requestResponse.Value<Newtonsoft.Json.Linq.JArray>("players");

						if (playersArray != null)
						{
							requestList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GuildPendingJoinInfo>>(playersArray.ToString());
						}

						// A missing players array and an empty one both end as NoRequests.
						if (requestList == null || requestList.Count == 0)
						{
							errorCode = GuildErrorCode.NoRequests;
						}
					}
					else
					{
						string statusMessage = requestResponse.Value<string>("statusMessage");
						errorCode = GetGuildErrorCode(status, statusMessage);
					}
				}
				else
				{
					errorCode = GuildErrorCode.WWWResponseEmpty;
				}
			}
			else
			{
				errorCode = GuildErrorCode.WWWRequestFailed;
			}
			

			if (a_onCompleteHandler != null)
			{
				a_onCompleteHandler(errorCode, requestList);
			}
		}

		/// <summary>
		/// Gets the guild requests that the user has made and are still pending.
		/// </summary>
		public void GetPlayerRequests(Action<GuildErrorCode, List<GuildInfo>> a_onCompleteHandler)
		{
			Runnable.Run(GetPlayerRequestsWeb(a_onCompleteHandler), RUNNABLE_NAME);
		}

		/// <summary>
		/// Retrieves the guild requests that the user has made and are still pending.
		/// </summary>
		private IEnumerator GetPlayerRequestsWeb(Action<GuildErrorCode, List<GuildInfo>> a_onCompleteHandler)
		{
			// If the Guild System is supposed to be disabled, return here
			if (GuildSystemDisabled)
			{
				yield return null;
				a_onCompleteHandler(GuildErrorCode.SystemDisabled, null);
				yield break;
			}

			const string METHOD = "getMyRequests";
			string URL = m_serverBaseURL + METHOD;

			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(URL, cid, data);

			while (request.isDone == false)
			{
				yield return null;
			}

			GuildErrorCode errorCode = GuildErrorCode.None;
			List<GuildInfo> requestList = null;

			if (request.Status == OBMELIO.Status.Success)
			{
				Newtonsoft.Json.Linq.JObject requestResponse = request.json;

				if (requestResponse != null)
				{
					int status = requestResponse.Value<int>("status");

					if (status == 0)
					{
						Newtonsoft.Json.Linq.JArray result = requestResponse.Value<Newtonsoft.Json.Linq.JArray>("guilds");

						if (result != null)
						{
							requestList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GuildInfo>>(result.ToString());
						}

						// A missing or empty guild list is reported as NoRequests, and the list
						// may be null.
						if (requestList == null || requestList.Count == 0)
						{
							errorCode = GuildErrorCode.NoRequests;
						}
					}
					else
					{
						string statusMessage = requestResponse.Value<string>("statusMessage");
						errorCode = GetGuildErrorCode(status, statusMessage);
					}
				}
				else
				{
					errorCode = GuildErrorCode.WWWResponseEmpty;
				}
			}
			else
			{
				errorCode = GuildErrorCode.WWWRequestFailed;
			}
			

			if (a_onCompleteHandler != null)
			{
				a_onCompleteHandler(errorCode, requestList);
			}
		}


		/// <summary>
		/// Gets the guild members.
		/// </summary>
		/// <param name="a_guildID">the guild id</param>
		public virtual bool GetMembers(string a_guildID, Action<GuildErrorCode, List<GuildMemberInfo>> a_onCompleteHandler)
		{
			Runnable.Run(GetMembersWeb(a_guildID, a_onCompleteHandler), RUNNABLE_NAME);

			return true;

		}

		/// <summary>
		/// Retrieves the guild members
		/// </summary>
		/// <param name="a_guildID">the guild id</param>
		private IEnumerator GetMembersWeb(string a_guildID, Action<GuildErrorCode, List<GuildMemberInfo>> a_onCompleteHandler)
		{
			// If the Guild System is supposed to be disabled, return here
			if (GuildSystemDisabled)
			{
				yield return null;
				a_onCompleteHandler(GuildErrorCode.SystemDisabled, null);
				yield break;
			}

			const string METHOD = "getMembers";
			string URL = m_serverBaseURL + METHOD;

			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);
			data.AddField("guildId", a_guildID);

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(URL, cid, data);

			while (request.isDone == false)
			{
				yield return null;
			}

			GuildErrorCode errorCode = GuildErrorCode.None;
			List<GuildMemberInfo> memberList = null;

			if (request.Status == OBMELIO.Status.Success)
			{
				Newtonsoft.Json.Linq.JObject requestResponse = request.json;

				if (requestResponse != null)
				{
					int status = requestResponse.Value<int>("status");

					if (status == 0)
					{
						//Parse the list of members.
						Newtonsoft.Json.Linq.JArray result = requestResponse.Value<Newtonsoft.Json.Linq.JArray>("members");
						// An empty member list is reported as EmptyMemberList. Role counts are
						// then not updated, so the previous SetRoleData values stay in place.
						memberList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GuildMemberInfo>>(result.ToString());

						if (memberList == null || memberList.Count == 0)
						{
							errorCode = GuildErrorCode.EmptyMemberList;
						}
						else
						{
							int leaderCount = 0;
							int officerCount = 0;
							//load the local guilds players info if exists.
							foreach (GuildMemberInfo member in memberList)
							{
								// The local player's own member entry is handed to
								// SetLocalPlayerInfo as the list is scanned. This happens only
								// when a local player handle exists.
								if (EverUserManager.Instance.HasLocalPlayerHandle && EverUserManager.Instance.LocalPlayerHandle.id == member.PlayerID)
								{
									SetLocalPlayerInfo(member);
								}

								// Only MASTER and OFFICER roles are counted. Any other role adds
								// to neither count.
								if (member.Role == GuildMemberRole.MASTER)
								{
									leaderCount++;
								}

								if (member.Role == GuildMemberRole.OFFICER)
								{
									officerCount++;
								}
							}
							
							//update leaders, officers and members in guild
							SetRoleData(leaderCount, officerCount);
						}
					}
					else
					{
						string statusMessage = requestResponse.Value<string>("statusMessage");
						errorCode = GetGuildErrorCode(status, statusMessage);
					}
				}
				else
				{
					errorCode = GuildErrorCode.WWWResponseEmpty;
				}
			}
			else
			{
				errorCode = GuildErrorCode.WWWRequestFailed;
			}
			if (a_onCompleteHandler != null)
			{
				a_onCompleteHandler(errorCode, memberList);
			}
			
		}

		/// <summary>
		/// Subclasses receive the local player's member entry from the member list fetch.
		/// </summary>
		public abstract void SetLocalPlayerInfo(GuildMemberInfo a_info);
		/// <summary>
		/// This is called only for non-empty member lists. The counts include MASTER and OFFICER
		/// entries only.
		/// </summary>
		public abstract void SetRoleData(int a_leaderCount, int a_officerCount);
		/// <summary>
		/// This is called only when the player-guild fetch succeeded, and receives null when the
		/// player has no guild.
		/// </summary>
		public abstract void SetLocalGuildInfo(GuildInfo a_guildInfo);

		public void GetAvailableBannerImages(Action<GuildErrorCode> a_onCompleteHandler)
		{
			Runnable.Run(GetAvailableBannerImagesWeb(a_onCompleteHandler), RUNNABLE_NAME);
		}

		private IEnumerator GetAvailableBannerImagesWeb(Action<GuildErrorCode> a_onCompleteHandler)
		{
			// If the Guild System is supposed to be disabled, return here
			if (GuildSystemDisabled)
			{
				yield return null;
				a_onCompleteHandler(GuildErrorCode.SystemDisabled);
				yield break;
			}

			// Only one banner list fetch runs at a time. A call made while one is in flight ends
			// without ever invoking its own handler.
			if (m_requestingBannerImages)
			{
				yield break;
			}

			// This flag is set before the first yield, so a second coroutine started in the same
			// frame already sees it.
			m_requestingBannerImages = true;

			// This uses the same comparer as the cache, so swapping the whole dictionary in below
			// keeps the cache's key ordering.
			SortedDictionary<string, string> bannerImages = new SortedDictionary<string, string>(new Platform.Login.PlayerHandle.AvatarSorter());
			GuildErrorCode errorCode = GuildErrorCode.None;

			const string METHOD = "getAvailableBannerImages";
			string URL = m_serverBaseURL + METHOD;

			WWWForm data = new WWWForm();
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(URL, cid, data);

			while (request.isDone == false)
			{
				yield return null;
			}

			if (request.Status == OBMELIO.Status.Success)
			{

				Newtonsoft.Json.Linq.JObject requestResponse = request.json;

				if (requestResponse != null)
				{
					int status = requestResponse.Value<int>("status");

					if (status == 0)
					{
						Newtonsoft.Json.Linq.JArray bannerList = requestResponse.Value<Newtonsoft.Json.Linq.JArray>("result");
						if (bannerList != null)
						{
							foreach (Newtonsoft.Json.Linq.JToken bannerInfo in bannerList)
							{
								string key = bannerInfo.Value<string>("bannerImageKey");
								string url = bannerInfo.Value<string>("bannerImageUrl");

								// If a key appears more than once, the URL listed last wins, and a
								// duplicate never throws.
								bannerImages[key] = url;
							}
						}
					}
					else
					{
						string statusMessage = requestResponse.Value<string>("statusMessage");
						errorCode = GetGuildErrorCode(status, statusMessage);
					}
				}
				else
				{
					errorCode = GuildErrorCode.WWWResponseEmpty;
				}
			}
			else
			{
				errorCode = GuildErrorCode.WWWRequestFailed;
			}
			// The cache is replaced only when at least one banner came back. A failed, disabled or
			// empty reply keeps the previous cache instead of wiping it.
			if (bannerImages.Count > 0)
			{
				// The cache is swapped as a whole object, not updated in place. A caller still
				// holding the old dictionary from BannerImageCache keeps seeing the old entries.
				m_bannerImageCache = bannerImages;
			}

			if (a_onCompleteHandler != null)
			{
				a_onCompleteHandler(errorCode);
			}

			// The flag is cleared only after the handler has run. A fetch started from inside that
			// handler is therefore ignored by the guard above.
			m_requestingBannerImages = false;
		}

		#endregion

		#region Utitity

		/// <summary>
		/// The Coroutine is returned so a caller can yield on it and know the banner callback has
		/// already run.
		/// </summary>
		public Coroutine LoadBannerImage(string a_bannerURL, Action<Texture2D> a_onBannerImageLoaded = null)
		{
			return Runnable.Run(RetrieveBannerImage(a_bannerURL, a_onBannerImageLoaded), "RetrieveBannerImage");
		}

		private IEnumerator RetrieveBannerImage(string a_bannerURL, Action<Texture2D> a_onBannerImageLoaded = null)
		{
			Texture2D banner = null;

			// A null or empty URL skips loading entirely, and the callback receives a null
			// texture.
			if (m_guildBanners != null && string.IsNullOrEmpty(a_bannerURL) == false)
			{
				// Textures are cached by URL for the life of this manager, so each URL is
				// downloaded once per session once it has succeeded.
				if (m_guildBanners.ContainsKey(a_bannerURL))
				{
					banner = m_guildBanners[a_bannerURL];
				}
				else
				{
					OBMELIO.Request request = null;
					// Yielding on the nested coroutine waits until the download finishes. The
					// callback has filled in request by the time the next line runs.
					yield return Runnable.Run(Platform.Login.PlayerHandle.DownloadAvatar(a_bannerURL, (a_request) =>
					{
						request = a_request;
					}), "DownloadGuildBannerImage");

					if (request.Status == OBMELIO.Status.Success)
					{
						if (string.IsNullOrEmpty(request.error))
						{
							// A texture may be null here even on success. That null is still
							// cached below, and later loads of this URL will return null without
							// downloading again.
							banner = request.textureNonReadable;

							if (banner != null)
							{
								// Clamping stops the image's edges from sampling pixels from the
								// opposite side when it is drawn scaled or filtered.
								banner.wrapMode = TextureWrapMode.Clamp;
							}

							// Two loads of the same URL can overlap while both are downloading.
							// Checking again before Add stops the second one from throwing on a
							// duplicate key, and the first texture stored is kept.
							if (!m_guildBanners.ContainsKey(a_bannerURL))
							{
								m_guildBanners.Add(a_bannerURL, banner);
							}
						}
						else
						{
							Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("Failed to retrieve guild banner image from URL '{0}' with error: {1}", a_bannerURL, request.error));
						}
					}
					else
					{
						Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("Failed to retrieve guild banner image with status ({0}) from URL '{1}'", request.Status, a_bannerURL));
					}
				}
			}

			if (a_onBannerImageLoaded != null)
			{
				a_onBannerImageLoaded(banner);
			}
		}

		/// <summary>
		/// Returns null when the URL has never been loaded. This method never starts a download.
		/// </summary>
		protected Texture2D GetCachedBanner(string a_bannerURL)
		{
			Texture2D returnTexture = null;
			m_guildBanners.TryGetValue(a_bannerURL, out returnTexture);
			return returnTexture;
		}

		protected bool SendCGSRequest(string a_call, Dictionary<string, object> a_form, Action<KIServiceClient.ServiceResponse> a_responseHandler)
		{
			// While disabled, no request reaches the service, yet true is still returned. The
			// caller cannot tell a blocked call from a sent one by the return value, so response
			// handlers have to accept a null response.
			if (GuildSystemDisabled)
			{
				Runnable.Run(GuildDisabledCGSCR(a_responseHandler), RUNNABLE_NAME);
				return true;
			}

			// The CGS result goes straight to the handler. No check here turns a CGS disabled
			// reply into the disable timer.
			return KIServiceClient.Request(API + a_call, a_form, a_responseHandler);
		}

		private IEnumerator GuildDisabledCGSCR(Action<KIServiceClient.ServiceResponse> a_responseHandler)
		{
			// Waiting one frame means the handler never runs synchronously inside the caller's own
			// request call. Code after the call, such as subscribing or setting state, therefore
			// runs before the handler sees the null response.
			yield return null;

			// A null response is the only signal a CGS caller gets that the guild system is
			// disabled.
			if (a_responseHandler != null)
				a_responseHandler(null);
		}

		protected static void StartGuildDisabledTimer()
		{
			// Every call restarts the window from now. Repeated disabled replies keep extending it
			// instead of stacking.
			m_guildDisableStartTime = Time.realtimeSinceStartup;
			
			// The event fires again on each disabled reply, not just the first one.
			if (OnGuildSystemDisabled != null)
				OnGuildSystemDisabled();
		}

		private static GuildErrorCode GetGuildErrorCode(int a_statusCode, string a_statusMessage)
		{
			// Every web reply with a nonzero status passes through here, so any of them reporting
			// SystemDisabled starts or extends the pause for all guild calls, including the CGS
			// ones.
			GuildErrorCode guildError = GuildErrorHelper.GetGuildErrorCode(a_statusCode, a_statusMessage);
			// if we see a system disabled error, start the timer for the guild system to be disabled.
			if (guildError == GuildErrorCode.SystemDisabled)
			{
				StartGuildDisabledTimer();
			}
			return guildError;
		}
		#endregion
	}
}
