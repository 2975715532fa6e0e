/*
 * Popup for picking a new guild banner. Start shows the current banner once it loads and fetches
 * the available banners, which a coroutine turns into toggle rows, one per frame. Selecting a row
 * stores it in Banner, enables confirm when it has a key, and updates the preview once its image
 * loads. Confirm sends a master or officer edit with the banner key; on success OnBannerChanged
 * gets the URL and the popup destroys itself, as it also does on the back button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Common;
using Platform.Logging;

public class GuildChangeBannerUI : MonoBehaviour
{
	private const string SUBSYSTEM = "GuildChangeBannerUI";
	public static System.Action<string> OnBannerChanged;

	[SerializeField]
	[TemplateIDField(typeof(GuildBannerUI), "GuildBannerUI", "GuildBannerUI")]
	private int m_guildBannerUITID;

	[SerializeField]
	private Transform m_bannerEntryParent;

	[Tooltip("The toggle group where avatar images will be added.")]
	[SerializeField]
	private ToggleGroup m_group;

	[Tooltip("Image containing the currently selected avatar.")]
	[SerializeField]

	private RawImage m_selectedBannerImage;

	[SerializeField]
	private RawImage m_backgroundBannerImage;


	[SerializeField]
	private Button m_confirmButton;

	#region Properties
	private GuildBannerUI m_selectedBanner;
	protected GuildBannerUI Banner
	{
		get
		{
			return m_selectedBanner;
		}
		set
		{
			m_selectedBanner = value;
		}
	}

	#endregion

	#region MonoBehavior

	private void Start()
	{
		// Confirm and previews stay off until a banner is selected or the current one loads.
		m_confirmButton.interactable = false;
		m_selectedBannerImage.enabled = false;
		m_backgroundBannerImage.enabled = false;
		EverGuildManager.Instance().LoadBannerImage(EverGuildManager.Instance().LocalGuildInfo.BannerImageUrl, OnSelectedBannerLoaded);
		EverGuildManager.Instance().GetAvailableBannerImages(OnReceivedGuildBanners);
		if (GameClient.HasInstance)
		{
			// Unregistered in OnClose, which the back button and a successful edit both call.
			GameClient.Instance.ClientEventManager.RegisterForEvent (ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}

	private void OnSelectedBannerLoaded(Texture2D a_texture)
	{
		m_selectedBannerImage.texture = a_texture;
		m_backgroundBannerImage.material = GameClient.Instance.ClientConstants.GuildIconBannerData.GetBannerMaterial(EverGuildManager.Instance().LocalGuildInfo.BannerImageUrl);
		m_selectedBannerImage.enabled = true;
		m_backgroundBannerImage.enabled = true;
	}

	// Creates an entry for each background
	private IEnumerator AddGuildBannerCR()
	{
		var banners = EverGuildManager.Instance().BannerImageCache;

		// Each pair is a banner key and its URL; yielding after each one spreads the instantiation
		// over frames.
		foreach (KeyValuePair<string, string> avatar in banners)
		{
			AddBannerEntry(avatar.Key, avatar.Value, false);
			yield return null;
		}
	}

	private GuildBannerUI AddBannerEntry(string a_key, string a_url, bool a_selected)
	{
		// The template comes from the asset cache by template ID; a null template or instance
		// gives a null return and no row.
		GuildBannerUI bannerTemplate = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GuildBannerUI>(m_guildBannerUITID, 1, AssetCacher.FlushMethod.Remove);
		if(bannerTemplate != null)
		{
			GuildBannerUI banner = Instantiate(bannerTemplate);

			if (banner != null)
			{
				banner.SetBannerInfo(a_key, a_url);
				banner.transform.SetParent(m_bannerEntryParent, false);
				// The lambda captures this row, so the handler knows which banner changed.
				banner.Toggle.onValueChanged.AddListener((bool a_on) =>
				{
					OnBannerSelected(a_on, banner);
				});

				// With the ToggleGroup, turning one row on turns the previous one off, which fires
				// its listener with false.
				banner.Toggle.group = m_group;
				if (a_selected)
				{
					banner.Toggle.isOn = true;
				}
				return banner;
			}
		}
		return null;
	}

	private IEnumerator WaitForSelectedBannerCR()
	{
		if (m_selectedBannerImage == null)
		{
			yield break;
		}

		if (Banner == null)
		{
			yield break;
		}

		// Reads Banner on every pass, so a coroutine started for an earlier selection finishes on
		// the latest one.
		while (!Banner.IsImageLoaded)
		{
			yield return null;
		}

		if (m_backgroundBannerImage != null)
		{
			// The background material is looked up from the banner URL, as OnSelectedBannerLoaded
			// does for the current banner.
			m_backgroundBannerImage.material = GameClient.Instance.ClientConstants.GuildIconBannerData.GetBannerMaterial(Banner.URL);
		}

		m_selectedBannerImage.texture = Banner.Icon;
	}

	private void UpdateConfirmButton()
	{
		if (m_confirmButton != null)
		{
			m_confirmButton.interactable = (Banner != null && !string.IsNullOrEmpty(Banner.Key));
		}
	}

	#endregion

	#region Callbacks
	private void OnReceivedGuildBanners(Core.Common.GuildErrorCode a_errorCode)
	{
		StartCoroutine(AddGuildBannerCR());
	}

	private void OnBannerSelected(bool a_on, GuildBannerUI a_banner)
	{
		if(!a_on)
		{
			return;
		}

		Banner = a_banner;
		UpdateConfirmButton();
		StartCoroutine(WaitForSelectedBannerCR());
	}

	public void OnConfirmButton()
	{
		if (Banner != null && !string.IsNullOrEmpty(Banner.Key))
		{
			GuildInfo info = EverGuildManager.Instance().LocalGuildInfo;
			if (EverGuildManager.Instance().HasLocalPlayerInfo)
			{
				// Disabled before sending so the edit is not repeated; OnEditGuildResponse enables
				// it again.
				m_confirmButton.interactable = false;
				// Only the master and officer roles send an edit; the banner key is the last
				// argument.
				if (EverGuildManager.Instance().LocalPlayerInfo.Role == GuildMemberRole.MASTER)
				{
					EverGuildManager.Instance().MasterEditGuild(
						info.GuildID,
						OnEditGuildResponse,
						string.Empty,
						null,
						Banner.Key
						);
				}
				else if (EverGuildManager.Instance().LocalPlayerInfo.Role == GuildMemberRole.OFFICER)
				{
					EverGuildManager.Instance().OfficerEditGuild(
						info.GuildID,
						OnEditGuildResponse,
						string.Empty,
						null,
						Banner.Key
						);
				}
			}
		}
	}

	/// <summary>
	/// Callback to our guild modification request
	/// </summary>
	/// <param name="a_response">A_response.</param>
	private void OnEditGuildResponse(KIServiceClient.ServiceResponse a_response)
	{
		m_confirmButton.interactable = true;
		// Re-enabled before the error check, so a failed edit can be retried.
		if (EverGuildManager.Instance().DisplayError(EverGuildManager.GetErrorCode(a_response)))
		{
			return;
		}

		Logger.LogStatus(SUBSYSTEM, "Edit message of the day successful");

		if (OnBannerChanged != null)
		{
			OnBannerChanged(Banner.URL);
		}

		OnClose();
		
	}

	private void OnBackButton (EventParticipant a_participant, ClickerEvents a_event)
	{
		// Marks the back button event as handled before closing.
		if (a_participant.GetDataByType<BackButtonEventData>() != null) 
		{
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		}
		OnClose();
	}

	public void OnClose()
	{
		if (GameClient.HasInstance)
		{
			GameClient.Instance.ClientEventManager.UnregisterEvent (ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
		Destroy(gameObject);
	}

	#endregion
}
