/*
 * Shows one time-gate reward entry beside a player avatar. Create only instantiates the prefab and
 * parents it, so the caller must then call Init, which stores the reward, fills the award text,
 * avatar, icon and quantity, marks the entry when the handle belongs to the local user, and
 * toggles the most-kills and longest-streak markers. RefreshName shows the unassigned-reward text
 * when no user is loaded, and clicks are passed on through OnMVPClickedEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Platform.Login.AuthV1;


public class TimeGateMVPPanel : PlayerAvatarItem
{
	private const string SUBSYSTEM = "TimeGateMVPPanel";
	
	[SerializeField] private LocalizedText m_award = null;
	
	[SerializeField] private Image m_awardIcon = null;
	
	[SerializeField] private Text m_awardAmountText = null;
	
	[SerializeField] private GameObject m_awardEarned = null;
	
	[SerializeField] private LocalizationText m_unassignedReward = null;
	
	[SerializeField] private Transform m_mostKillsParent = null;
	
	[SerializeField] private Transform m_longestStreakParent = null;
	
	/// <summary>
	/// Set in Init and exposed read-only through Reward.
	/// </summary>
	private ZenvaTor.TimeGateRewardData.Reward m_reward;
	public ZenvaTor.TimeGateRewardData.Reward Reward
	{
		get
		{
			return m_reward;
		}
	}
	
	/// <summary>
	/// Called with this panel on click; checked for null first, so having no subscriber is allowed.
	/// </summary>
	public System.Action<TimeGateMVPPanel> OnMVPClickedEvent;
	
	public static TimeGateMVPPanel Create(Transform parent, GameObject a_prefab)
	{
		GameObject go = GameObject.Instantiate(a_prefab);
		TimeGateMVPPanel panel = go.GetComponent<TimeGateMVPPanel>();
		EverUIUtils.SetParent(panel.GetComponent<RectTransform>(), parent, -1, true);
		return panel;
	}
	
	/// <summary>
	/// Adds the value as a named argument and re-renders, so the text reflects the new argument at
	/// once.
	/// </summary>
	private void UpdateLocalizedText(LocalizedText a_field, string a_key, string a_text)
	{
		a_field.m_madLibs.AddArg(a_key, a_text);
		a_field.RefreshText();
	}
	
	public void Init(TimeGateInstance a_timeGate, ZenvaTor.TimeGateRewardData.Reward a_reward, string a_award, string a_userHandleID, bool a_mostKills, bool a_longestStreak)
	{
		m_reward = a_reward;
		
		UpdateLocalizedText(m_award, "Award", a_award);
		
		InitializeAvatarItem(a_userHandleID);
		
		List<CommonDisplayData> displayData = a_timeGate.GetRewardDisplayData(a_reward);
		
		if (m_awardIcon != null)
		{
			// Only the first display entry's icon is used; a null or empty list clears the sprite.
			m_awardIcon.sprite = displayData == null || displayData.Count <= 0 ? null : displayData[0].GetIcon();
		}
		
		if (m_awardAmountText != null)
		{
			m_awardAmountText.text = m_reward.m_quantity.ToString();
		}
		
		// Show an icon saying this is the reward earned by the user.
		bool userReward = false;
		
		// Totally redundant, but let's be safe.
		KIWrapLocalUser kiWrapUser = Social.localUser as KIWrapLocalUser;
		// The entry is marked only when the local user is a KIWrapLocalUser with a player handle
		// whose id equals the given handle ID.
		if (kiWrapUser != null && kiWrapUser.playerHandle != null && kiWrapUser.playerHandle.id == a_userHandleID)
		{
			userReward = true;
		}
		
		if (m_awardEarned != null)
		{
			m_awardEarned.SetActive(userReward);
		}
		
		UIUtils.SetActive(m_mostKillsParent, a_mostKills);
		UIUtils.SetActive(m_longestStreakParent, a_longestStreak);
	}
	
	/// <summary>
	/// When the base class has no loaded user, the name shows the unassigned-reward text instead.
	/// </summary>
	protected override void RefreshName(bool a_kiWrapLoaded)
	{
		// If we have a user name, we don't want anything else, otherwise set it to the default.
		if (m_kiWrapUser != null)
		{
			base.RefreshName(a_kiWrapLoaded);
			return;
		}
		else
		{
			UpdateNameText(m_unassignedReward.Text);
			return;
		}
	}
	
	public void OnMVPRewardClicked()
	{
		if (OnMVPClickedEvent != null)
		{
			OnMVPClickedEvent(this);
		}
	}
}
