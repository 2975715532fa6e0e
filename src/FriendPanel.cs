/*
 * Displays one player as a row in a friends list and handles that row's actions. SetUser binds a
 * user, its friend data and the owning group, and Refresh then redraws the portrait, buttons,
 * level, gift, activity, frames and guild. The type of the owning group decides which buttons and
 * frames show. The Can… properties ask the local player's handle about its relationship to the
 * user and gate each click handler. Handlers act through the local handle or FriendManager and
 * then call Refresh; friend-data load events and gift-collection events also trigger redraws.
 */
using Platform.Login;
using Platform.Login.AuthV1;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class FriendPanel : PlayerAvatarItem
{
    private const string SUBSYSTEM = "FriendPanel";

    [Header("Ever Friend Info")]
    [SerializeField]
    protected GameObject m_levelInfoRoot;
    [SerializeField]
    protected Text m_totalStarsText;
    [SerializeField]
    protected Text m_currentLevelText;

    [Header("Button Groups")]
    [Tooltip("Button to turn on if the Friend has sent an invite to the local user")]
    [SerializeField]
    protected GameObject m_acceptButton;
    [Tooltip("Button to turn on if the Friend has sent an invite to the local user")]
    [SerializeField]
    protected GameObject m_denyButton;
    [Tooltip("Button to turn on if the Friend can be removed")]
    [SerializeField]
    protected GameObject m_removeButton;
    [Tooltip("Button to turn on if the Friend can be invited")]
    [SerializeField]
    protected GameObject m_inviteButton;
    [Tooltip("Button to turn on if the Friend can be unblocked")]
    [SerializeField]
    protected GameObject m_unblockButton;

    [Header("Gifting")]
    [Tooltip("Animator for controlling the Gift")]
    [SerializeField]
    protected Animator m_animatorGift;

    [Header("Status")]
    [Tooltip("Object to display when the user is Pending")]
    [SerializeField]
    protected GameObject m_statusPending;
    [Tooltip("Text field to populate with text describing how active the user is")]
    [SerializeField]
    protected LocalizedText m_statusActivity;

    [Header("Guild")]
    [Tooltip("Object to toggle when friend is in a guild")]
    [SerializeField]
    protected GameObject m_guildRoot;
    [Tooltip("Text field to populate with the name of the guild the friend is in")]
    [SerializeField]
    protected Text m_guildNameText;
    [Tooltip("Image to apply the icon of the guild the friend is in to")]
    [SerializeField]
    protected RawImage m_guildImage;
    [Tooltip("Image to apply the banner of the guild the friend is in to")]
    [SerializeField]
    protected Image m_guildBannerImage;

    [Header("Border Frames")]
    [Tooltip("Frame to display for a KI Friend")]
    [SerializeField]
    protected GameObject m_friendFrame;
    [Tooltip("Frame to display for a Facebook Friend")]
    [SerializeField]
    protected GameObject m_facebookFrame;
    [Tooltip("Frame to display for a Recommended Friend")]
    [SerializeField]
    protected GameObject m_recommendedFrame;
    [Tooltip("Frame to display for a Blocked Friend")]
    [SerializeField]
    protected GameObject m_blockedFrame;
    [Tooltip("Frame to display behind friend activity")]
    [SerializeField]
    protected GameObject m_activityFrame;

    [Header("Messages")]
    [Tooltip("Use this for the name of the local player - (You)")]
    [SerializeField]
    protected LocalizationText m_localPlayerName;
    [Tooltip("Message to display when the user tries to invite a friend but is at the max")]
    [SerializeField]
    protected LocalizationText m_messageTooManyFriends;
    [Tooltip("Message to display to confirm the removal of a friend")]
    [SerializeField]
    protected LocalizationText m_messageConfirmDelete;
    [Tooltip("Message to display to confirm the unblocking of a user")]
    [SerializeField]
    protected LocalizationText m_messageConfirmUnblock;

    /// <summary>
    /// Set only by SetUser. When it is null, the level and guild sections are skipped.
    /// </summary>
    private FriendManager.EverFriendData m_friendData = null;
    /// <summary>
    /// The group that owns this row; its runtime type, not the user, selects which buttons and
    /// frames show.
    /// </summary>
    private EverFriendsGroup m_friendsGroup = null;

    /// <summary>
    /// Invoked after this row has refreshed because its friend data finished loading.
    /// </summary>
    public System.Action OnFriendDataUpdated = null;

    /// <summary>
    /// True for a non-null user that the local handle has not yet blocked; false whenever the local
    /// handle is missing.
    /// </summary>
    protected bool CanBlock
    {
        get
        {
            if (User == null)
                return false;

            KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;

            return localUser.playerHandle != null && !localUser.playerHandle.HasBlockedUser(User);
        }
    }

    /// <summary>
    /// True when the local handle lists the user as a pending friend; OnClickDelete tries this case
    /// first.
    /// </summary>
    protected bool CanCancelPending
    {
        get
        {
            if (User == null)
                return false;

            KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
 
            return localUser.playerHandle != null && localUser.playerHandle.HasPendingFriend(User);
        }
    }

    protected bool CanCollectGifts
    {
        get
        {
            if (User == null)
                return false;
            KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
            return localUser.playerHandle != null && localUser.playerHandle.HasGift(User);
        }
    }

    /// <summary>
    /// True when any of the three removal cases applies. OnClickDelete also allows deletion in a
    /// friend request group even when this is false.
    /// </summary>
    protected bool CanDelete
    {
        get
        {
            if (User == null)
                return false;

            return CanCancelPending || CanUnfriend || CanIgnore;
        }
    }

    /// <summary>
    /// Reads the recommended list through the type rather than through the local user's handle.
    /// </summary>
    protected bool CanIgnore
    {
        get
        {
            if (User == null)
                return false;

            return LocalPlayerHandle.HasRecommendedFriend(User);
        }
    }

    /// <summary>
    /// All of these must hold: the user exists, is not already marked as a friend on their own
    /// handle, the local handle is valid, and the user is neither pending nor blocked.
    /// </summary>
    protected bool CanInvite
    {
        get
        {
            if (User == null)
                return false;

            if (User.playerHandle != null && User.playerHandle.isFriend)
                return false;

            KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;

            if (localUser.playerHandle == null || !localUser.playerHandle.isValidHandle)
                return false;

            return !localUser.playerHandle.HasPendingFriend(User) && !localUser.playerHandle.HasBlockedUser(User);
        }
    }

    protected bool CanUnblock
    {
        get
        {
            if (User == null)
                return false;

            KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;

            return localUser.playerHandle != null && localUser.playerHandle.HasBlockedUser(User);
        }
    }

    protected bool CanUnfriend
    {
        get
        {
            if (User == null)
                return false;

            KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;

            return localUser.playerHandle != null && localUser.playerHandle.HasFriend(User);
        }
    }

    /// <summary>
    /// Same test as CanUnfriend: the local handle lists the user as a friend.
    /// </summary>
    public bool IsKIFriend
    {
        get
        {
            if (User == null)
                return false;

            KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;

            return localUser.playerHandle != null && localUser.playerHandle.HasFriend(User);
        }
    }

    /// <summary>
    /// True only when the row's user is the local user object itself. RefreshName uses this to show
    /// the localized label instead of the handle name.
    /// </summary>
    public bool IsPlayer
    {
        get
        {
            if (User == null)
                return false;

            KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;

            return User == localUser;
        }
    }

    /// <summary>
    /// These Is…Group properties test the runtime type of m_friendsGroup, and each is false until
    /// SetUser assigns a group.
    /// </summary>
    public bool IsKIFriendGroup
    {
        get
        {
            if (m_friendsGroup == null)
                return false;

            return m_friendsGroup is EverKIFriendsGroup;
        }
    }

    public bool IsFacebookFriendGroup
    {
        get
        {
            if (m_friendsGroup == null)
                return false;

            return m_friendsGroup is EverFacebookFriendsGroup;
        }
    }

    public bool IsRecommendedFriendGroup
    {
        get
        {
            if (m_friendsGroup == null)
                return false;

            return m_friendsGroup is EverRecommendedFriendsGroup;
        }
    }

    public bool IsFriendRequestGroup
    {
        get
        {
            if (m_friendsGroup == null)
                return false;

            return m_friendsGroup is EverRequestFriendsGroup;
        }
    }

    /// <summary>
    /// Same test as CanCancelPending, made public and used below to decide level, status and frame
    /// visibility.
    /// </summary>
    public bool IsPendingFriend
    {
        get
        {
            if (User == null)
                return false;

            KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;

            return localUser.playerHandle != null && localUser.playerHandle.HasPendingFriend(User);
        }
    }

    public bool IsBlockedGroup
    {
        get
        {
            if (m_friendsGroup == null)
                return false;

            return m_friendsGroup is EverBlockedFriendsGroup;
        }
    }


    public KIWrapUser User
    {
        get { return m_kiWrapUser; }
    }

    public FriendManager.EverFriendData FriendData
    {
        get { return m_friendData; }
    }

    /// <summary>
    /// Unregistering first detaches handlers from the previous FriendData before the field is
    /// replaced; without this, the old data would keep calling this row. Registering after the
    /// assignment attaches to the new data, and Refresh then redraws for the new user.
    /// </summary>
    public void SetUser(KIWrapUser a_user, FriendManager.EverFriendData a_friendData, EverFriendsGroup a_friendsGroup)
    {
        UnregisterEvents();
        InitializeAvatarItem(a_user);
        m_friendData = a_friendData;
        m_friendsGroup = a_friendsGroup;
        RegisterEvents();
        Refresh();
    }

    /// <summary>
    /// The FriendManager handler is added only if an instance exists at this moment; an instance
    /// created later is not subscribed.
    /// </summary>
    private void RegisterEvents()
    {
        if (FriendData != null)
        {
            FriendData.OnFriendLoaded += OnFriendDataLoaded;
        }
        if (FriendManager.HasInstance)
        {
            FriendManager.Instance.OnAllGiftsCollected += OnGiftCollected;
        }
    }

    private void UnregisterEvents()
    {
        if (FriendData != null)
        {
            FriendData.OnFriendLoaded -= OnFriendDataLoaded;
        }
        if (FriendManager.HasInstance)
        {
            FriendManager.Instance.OnAllGiftsCollected -= OnGiftCollected;
        }
    }

    /// <summary>
    /// Each step checks its own references, so a row with missing serialized objects or no user
    /// still refreshes the parts that do exist.
    /// </summary>
    public void Refresh()
    {
        RefreshPortrait();
        RefreshButtons();
        RefreshLevelData();
        RefreshGift();
        RefreshStatus();
        RefreshFrames();
        RefreshGuildData();
    }

    /// <summary>
    /// The local player's own row shows the localized text from m_localPlayerName; every other row
    /// uses the base name logic.
    /// </summary>
    protected override void RefreshName(bool a_kiWrapLoaded)
    {
        if (!IsPlayer)
        {
            base.RefreshName(a_kiWrapLoaded);
        }
        else
        {
            UpdateNameText(m_localPlayerName.Text);
        }
    }

    /// <summary>
    /// The first matching group type wins. A recommended group shows invite and remove, a request
    /// group shows accept and deny, and a group matching no type hides all five buttons.
    /// </summary>
    private void RefreshButtons()
    {
        bool bShowAcceptButton = false;
        bool bShowDenyButton = false;
        bool bShowRemoveButton = false;
        bool bShowUnblockButton = false;
        bool bShowInviteButton = false;

        if (IsKIFriendGroup)
        {
            bShowRemoveButton = true;
        }
        else if (IsFriendRequestGroup)
        {
            bShowAcceptButton = true;
            bShowDenyButton = true;
        }
        else if (IsFacebookFriendGroup)
        {
            bShowInviteButton = true;
        }
        else if (IsRecommendedFriendGroup)
        {
            bShowInviteButton = true;
            bShowRemoveButton = true;
        }
        else if (IsBlockedGroup)
        {
            bShowUnblockButton = true;
        }

        if (m_acceptButton != null)
            m_acceptButton.SetActive(bShowAcceptButton);

        if (m_denyButton != null)
            m_denyButton.SetActive(bShowDenyButton);

        if (m_removeButton != null)
            m_removeButton.SetActive(bShowRemoveButton);

        if (m_unblockButton != null)
            m_unblockButton.SetActive(bShowUnblockButton);

        if (m_inviteButton != null)
            m_inviteButton.SetActive(bShowInviteButton);
    }

    private void RefreshLevelData()
    {
        // Level info appears only after friend data has loaded and only when the user is not a
        // pending friend.
        if (m_levelInfoRoot != null)
            m_levelInfoRoot.SetActive(FriendData != null && FriendData.HasFriendData && !IsPendingFriend);

        if (FriendData != null)
        {
            if (m_totalStarsText != null)
                m_totalStarsText.text = FriendData.TotalStars.ToString();

            if (m_currentLevelText != null)
                m_currentLevelText.text = FriendData.HighestLevel.ToString();
        }

        if (m_statusPending != null)
        {
            // The pending marker appears only for pending users shown inside the KI friend group.
            m_statusPending.SetActive(IsPendingFriend && IsKIFriendGroup);
        }
    }

    private void RefreshGift()
    {
        if (User == null)
            return;

        // An inactive animator is skipped, so the gift state is applied on the first refresh after
        // it becomes active.
        if (m_animatorGift != null && m_animatorGift.isActiveAndEnabled)
        {
            m_animatorGift.SetBool("bShowGift", CanCollectGifts);
        }
    }

    private void RefreshStatus()
    {
        if (m_statusActivity != null)
        {
            LocalizationText tierText = null;

            if (User != null && User.playerHandle != null)
            {
                // Inactivity is measured in fractional days since the user's last activity, in
                // UTC.
                double daysInactive = (DateTime.UtcNow - User.playerHandle.lastActivityTime).TotalDays;
                IList<ClientConstants.FriendActivityTier> inactivityTiers = GameClient.Instance.ClientConstants.FriendActivityTiers;
                // Walks the tiers from last to first, keeping each tier whose cutoff is at least
                // the days inactive and stopping at the first one below it. With cutoffs 1, 7 and
                // 30 and 5 days inactive, 30 and then 7 are kept and 1 stops the loop, so the
                // 7-day tier is used. With 40 days the loop stops at once and no tier text is set.
                for (int iData = inactivityTiers.Count - 1; iData >= 0; --iData)
                {
                    var data = inactivityTiers[iData];
                    if (data.DayCutoff < daysInactive)
                        break;

                    tierText = data.TierText;
                }
            }

            m_statusActivity.m_text = tierText;
            m_statusActivity.RefreshText();

            // The activity frame is hidden when no tier matched.
            if (m_activityFrame != null)
                m_activityFrame.SetActive(tierText != null);
        }
    }

    private void RefreshFrames()
    {
        if (User == null)
            return;

        // Pending users get the friend frame even when they are shown outside the KI group.
        if (m_friendFrame != null)
        {
            m_friendFrame.SetActive(IsKIFriendGroup || IsPendingFriend || IsFriendRequestGroup);
        }

        if (m_facebookFrame != null)
        {
            m_facebookFrame.SetActive(IsFacebookFriendGroup);
        }

        if (m_recommendedFrame != null)
        {
            m_recommendedFrame.SetActive(IsRecommendedFriendGroup);
        }

        if (m_blockedFrame != null)
        {
            m_blockedFrame.SetActive(IsBlockedGroup);
        }
    }

    private void RefreshGuildData()
    {
        if (FriendData == null)
            return;

        // The guild root follows HasGuild; when there is no guild, the name and image are left
        // unchanged.
        if (m_guildRoot != null)
        {
            m_guildRoot.SetActive(FriendData.HasGuild);
        }

        if (FriendData.HasGuild)
        {
            if (m_guildNameText != null)
            {
                m_guildNameText.text = FriendData.GuildName;
            }

            if (m_guildImage != null)
            {
                // The image stays hidden while the banner loads asynchronously; GuildBannerLoaded
                // shows it again.
                m_guildImage.gameObject.SetActive(false);
                EverGuildManager.Instance().LoadBannerImage(FriendData.GuildBannerURL, GuildBannerLoaded);
            }
        }
    }

    private void GuildBannerLoaded(Texture2D a_banner)
    {
        if (m_guildImage != null)
        {
            m_guildBannerImage.material = GameClient.Instance.ClientConstants.GuildIconBannerData.GetBannerMaterial(m_playerFriendData.GuildBannerURL);
            m_guildImage.gameObject.SetActive(true);
            m_guildImage.texture = a_banner;
        }
    }

    /// <summary>
    /// Removes the event handlers so FriendData and FriendManager stop calling a destroyed row.
    /// </summary>
    void OnDestroy()
    {
        UnregisterEvents();
    }

    /// <summary>
    /// Redraws this row first and then notifies OnFriendDataUpdated listeners, so they see the
    /// updated state.
    /// </summary>
    private void OnFriendDataLoaded()
    {
        Refresh();

        if (OnFriendDataUpdated != null)
        {
            OnFriendDataUpdated();
        }
    }

    /// <summary>
    /// Does nothing when the user is already blocked or no handle exists; a successful block
    /// refreshes the row at once.
    /// </summary>
    public void OnClickBlock()
    {
        if (!CanBlock)
            return;

        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
        if (localUser.playerHandle != null)
        {
            localUser.playerHandle.BlockUser(User);
            Refresh();
        }
    }

    public void OnClickCancelRequest()
    {
        if (!CanCancelPending)
            return;

        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
        if (localUser.playerHandle != null)
        {
            localUser.playerHandle.CancelFriendRequest(User);
            Refresh();
        }
    }

    public void OnClickCollectGifts()
    {
        if (!CanCollectGifts)
            return;

        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
        if (localUser.playerHandle != null)
        {
            // The collect animation is triggered before the gifts are collected, because
            // OnGiftCollected plays only while the animator's gift flag is still set. Refresh
            // afterwards resets that flag from CanCollectGifts.
            OnGiftCollected();
            FriendManager.Instance.CollectFriendGifts(User);
            Refresh();
        }
    }

    /// <summary>
    /// Requires a valid local handle and then asks for confirmation. When the player confirms, the
    /// checks run again, and only the first match acts: cancel a pending request, unfriend, ignore
    /// a recommendation, or decline a request in a request group.
    /// </summary>
    public void OnClickDelete()
    {
        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;

        if (localUser.playerHandle == null || !localUser.playerHandle.isValidHandle)
            return;

        if (!CanDelete && !IsFriendRequestGroup)
            return;

        L10N.MadlibBlock args = new L10N.MadlibBlock();
        args.AddArg("NAME", User.playerHandle.userName);
        GenericPopupControl.DisplayWindow(null,
            m_messageConfirmDelete.GetStringWithFormat(args),
            GenericPopupControl.ButtonType.OK_CANCEL,
            delegate() 
            { 
                if (CanCancelPending)
                {
                    OnClickCancelRequest();
                }
                else if (CanUnfriend)
                {
                    OnClickUnfriend();
                }
                else if (CanIgnore)
                {
                    OnClickIgnore();
                }
                else if (IsFriendRequestGroup)
                {
                    localUser.playerHandle.DeclineFriendRequest(User);
                    Refresh();
                }

                // The entry is removed from FriendManager unless the user is still a Facebook
                // account friend.
                if (!localUser.playerHandle.HasAccountFriend(User, AuthenProvider.AP_FACEBOOK))
                {
                    FriendManager.Instance.RemoveEverFriendData(FriendData);
                }
            }, 
            null);
    }

    /// <summary>
    /// Ignoring a recommendation goes through the local handle and then redraws the row.
    /// </summary>
    public void OnClickIgnore()
    {
        if (!CanIgnore)
            return;

        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
        if (localUser.playerHandle != null)
        {
            localUser.playerHandle.IgnoreRecommendation(User);
            Refresh();
        }
    }

    /// <summary>
    /// Sends the request through FriendManager rather than directly through the handle.
    /// </summary>
    public void OnClickInvite()
    {
        if (!CanInvite)
            return;

        FriendManager.Instance.SendFriendRequest(User);
        Refresh();
    }

    /// <summary>
    /// Confirmation uses YES_NO buttons. The local user is fetched again when the player confirms,
    /// and the unblock runs only if a handle exists at that moment.
    /// </summary>
    public void OnClickUnblock()
    {
        if (!CanUnblock)
            return;

        L10N.MadlibBlock args = new L10N.MadlibBlock();
        args.AddArg("NAME", User.playerHandle.userName);
        GenericPopupControl.DisplayWindow(null,
            m_messageConfirmUnblock.GetStringWithFormat(args),
            GenericPopupControl.ButtonType.YES_NO,
            delegate() 
            { 
                KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
                if (localUser.playerHandle != null)
                {
                    localUser.playerHandle.Unblock(User);
                    Refresh();
                }
            }, 
            null);
    }

    /// <summary>
    /// Guarded by CanUnfriend, so users the local handle does not list as friends are left
    /// untouched.
    /// </summary>
    public void OnClickUnfriend()
    {
        if (!CanUnfriend)
            return;

        KIWrapLocalUser localUser = Social.localUser as KIWrapLocalUser;
        if (localUser.playerHandle != null)
        {
            localUser.playerHandle.Unfriend(User);
            Refresh();
        }
    }

    /// <summary>
    /// Plays the collect trigger only while a gift is shown. FriendManager's all-gifts-collected
    /// event also calls this method.
    /// </summary>
    private void OnGiftCollected()
    {
        if (m_animatorGift != null && m_animatorGift.isActiveAndEnabled && m_animatorGift.GetBool("bShowGift"))
        {
            m_animatorGift.SetTrigger("tGiftCollect");
        }
    }
}
