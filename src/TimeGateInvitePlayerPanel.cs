/*
 * Shows one selectable row of the invite menu, with the friend's avatar, online status, guild name
 * and banner, and a checkbox. Create instantiates the prefab under the list directly after a given
 * header. Init checks the time gate's invite data, and for a user who already holds a pending
 * invite it shows the pending marker and disables and hides the toggle, so selection skips that
 * row. It then fills in the portrait, status and guild data.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using Platform.Login;
using Platform.Logging;
using Platform.Utility;

public class TimeGateInvitePlayerPanel : PlayerAvatarItem
{
	public const string SUBSYSTEM = "TimeGateInvitePlayerPanel";

	//Prefabs
	[SerializeField]
	private Toggle m_playerSelect = null;
	public Toggle PlayerSelect
    {
		get
        {
			return m_playerSelect;
		}
		set
		{
			m_playerSelect = value;
		}
    }
	[SerializeField]
	private Image m_checkbox = null;
	[SerializeField]
	private GameObject m_pendingInvite = null;
	/// <summary>
	/// Uses activeInHierarchy, so a panel in a collapsed section reports false even when the marker
	/// is set.
	/// </summary>
	public bool IsInvited
    {
		get
        {
			return m_pendingInvite.activeInHierarchy;
		}
    }

	//Status Subsystem
	[Tooltip("Object to display when the user is Online")]
	[SerializeField][Header("Status")]
	protected GameObject m_statusOnline = null;
	[Tooltip("Object to display when the user is Offline")]
	[SerializeField]
	protected GameObject m_statusOffline = null;

	//Guild
	[SerializeField][Header("Guild")]
	[Tooltip("Object to toggle when friend is in a guild")]
	protected GameObject m_guildRoot = null;
	[SerializeField]
	[Tooltip("Text field to populate with the name of the guild the friend is in")]
	protected Text m_guildNameText = null;
	[SerializeField]
	[Tooltip("Image to apply the banner of the guild the friend is in to")]
	protected RawImage m_guildImage = null;

	// Player data
	private FriendManager.EverFriendData m_player;

	/// <summary>
	/// With a null firstSibling the panel becomes the parent's first child; otherwise it goes
	/// immediately after firstSibling, ahead of any panels already placed there.
	/// </summary>
	public static TimeGateInvitePlayerPanel Create(Transform parent, GameObject firstSibling, GameObject a_prefab)
	{
		GameObject entry = Instantiate(a_prefab);
		TimeGateInvitePlayerPanel panel = entry.GetComponent<TimeGateInvitePlayerPanel>();
		EverUIUtils.SetParent(panel.GetComponent<RectTransform>(), parent);

		if (firstSibling == null)
		{
			panel.transform.SetSiblingIndex(0);
		}
		else
		{
			panel.transform.SetSiblingIndex(firstSibling.transform.GetSiblingIndex() + 1);
		}

		return panel;
	}

	private void OnDestroy()
    {
    }

	private void UpdateLocalizedText(LocalizedText a_field, string a_key, string a_text)
	{
		a_field.m_madLibs.AddArg(a_key, a_text);
		a_field.RefreshText();
	}

	public void Init(FriendManager.EverFriendData a_player, TimeGateInstance a_timeGate)
    {
		m_player = a_player;
		// A disabled toggle is what makes the menu's AutoSelect and SelectAll pass over this row;
		// hiding the toggle's parent removes the checkbox from view.
		if (m_player.User != null && m_player.User.playerHandle != null && m_player.User.playerHandle.isValidHandle
			&& a_timeGate.InstanceData.m_inviteData.HasInvitedUser(m_player.User.playerHandle.id))
        {
			m_pendingInvite.SetActive(true);
			m_playerSelect.enabled = false;
			m_playerSelect.transform.parent.gameObject.SetActive(false);
		}

		// The avatar is initialised even when the user is null; the null check on m_player comes
		// after it was already used above.
		InitializeAvatarItem(m_player == null ? null : m_player.User);

		RefreshPortrait();
		RefreshStatus();
        RefreshGuildData();
	}

	/// <summary>
	/// The row shows as online only for a valid handle in the Online state; any other state, or
	/// missing data, shows the offline object.
	/// </summary>
	private void RefreshStatus()
    {
		bool isOnline = false;

		if (m_player != null && m_player.User != null && m_player.User.playerHandle != null && m_player.User.playerHandle.isValidHandle)
		{
			UserState state = m_player.User.playerHandle.state;
			if (state == UserState.Online)
			{   
				isOnline = true;
			}
		}

		if (m_statusOnline != null)
		{
			m_statusOnline.SetActive(isOnline);
		}
		if (m_statusOffline != null)
		{
			m_statusOffline.SetActive(!isOnline);
		}
	}

	private void RefreshGuildData()
    {
		if (m_player == null)
			return;

		if (m_guildRoot != null)
		{
			m_guildRoot.SetActive(m_player.HasGuild);
		}

		if (m_player.HasGuild)
        {
			
			if(m_guildNameText != null)
            {
				m_guildNameText.text = m_player.GuildName;
            }
			if(m_guildImage != null)
            {
				// The banner stays hidden until GuildBannerLoaded supplies a texture.
				m_guildImage.gameObject.SetActive(false);
				EverGuildManager.Instance().LoadBannerImage(m_player.GuildBannerURL,GuildBannerLoaded);
            }
        }
    }

	private void GuildBannerLoaded(Texture2D a_banner)
    {
		if(m_guildImage != null)
        {
			m_guildImage.gameObject.SetActive(true);
			m_guildImage.texture = a_banner;
        }
    }

    public void ToggleSelectedPlayer(bool a_value)
    {
		// Reads the toggle's isOn, not a_value, so the checkbox image is shown exactly when the
		// toggle is on.
		m_checkbox.enabled = m_playerSelect.isOn;
    }

}
