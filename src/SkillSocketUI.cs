
using Accounting;
using Platform.Utility;
using Platform.Analytics;
using Platform;

using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Logger = Platform.Logging.Logger;

/// <summary>
/// One skill entry in the planet zoom screen; activates a skill with skill points and refunds it
/// for gems.
/// </summary>
public class SkillSocketUI : MonoBehaviour
{
	//subsystem for logging
	private const string SUBSYSTEM = "SkillSocketUI";

	#region Editor Variables

	[SerializeField][Header("UI Components")]
	private Text m_nameText; //name of the skill
	[SerializeField] private Text m_descriptionText; //text label display of the skill's description
	[SerializeField] private GameObject m_descriptionObject; //show this when we wanna show description
	[SerializeField] private Text m_resourceCostText; // Amount of skill points required for activation
	[SerializeField] private GameObject m_skillPipObject; //When this isn't null && active, then it means this skill is activated
	[SerializeField] private GameObject m_activateButtonObject; //Show when not socketed to allow player to click to activate
	[SerializeField] private GameObject m_refundButtonObject; //Show when socketed to allow player to click to refund
	[SerializeField] private GameObject m_costObject; //shown when not socketed
	[SerializeField] private GameObject m_refundObject; //shown when socketed
	[SerializeField] private Text m_refundAmtText; //amount to refund
	[SerializeField] private Text m_refundCostAmtText; //cost to refund
	[SerializeField] private GameObject m_cannotAffordObject; //show when can't afford
	[SerializeField] private SpecificSoundGroup m_activateSkillPointSound; // Activation sound. Hooked into SFX editor. 
	[SerializeField] private SpecificSoundGroup m_refundedSkillPointSound; // Refund  sound. Hooked into SFX editor. 
	#endregion

	private PlanetSkillAsset m_heroSkill; //the actual skill that the user can toggle to socket
	private PlanetZoomUI m_parent; //save parent so we can update it properly
	private HeroInstance m_heroInstance; //save the info for the hero we are slotting up
	private int m_skillIndex = -1;

	/// <summary>
	/// Returns whether or not this is active skill that may or may not apply with the consideration of parent deactivations
	/// </summary>
	/// <returns>true if this socket is activated, false otherwise</returns>
	public bool IsSocketed
	{
		// Activation state lives on the hero instance by index, so it survives this UI being
		// destroyed and rebuilt.
		get { return m_heroInstance.IsSkillActive(m_skillIndex); }
	}

	/// <summary>
	/// Returns how much skillpoints are required to socket this skill
	/// [This escalates per socket activated]
	/// </summary>
	public int SkillCost
	{
		// Each other active skill adds a flat surcharge on top of this skill's base cost. For
		// example, with a base cost of 5, a surcharge of 2 and three other active skills, the cost
		// is 5 + 3*2 = 11.
		get
		{
			//how many skill points cost to socket this?
			int skillpointCost = 0;

			//iterate through all the sockets
			for (int i = 0; i < m_heroInstance.HeroTemplate.Skill.SkillList.Count; ++i)
			{
				// Don't include the cost of sockets that are unlocked because of parent socket deactivation
				PlanetSkillAsset skill = m_heroInstance.HeroTemplate.Skill.SkillList[i];
				// This skill is skipped, so its cost stays the same whether or not it is itself
				// active; that is what lets the refund amount match the amount paid.
				if (skill != m_heroSkill && m_heroInstance.IsSkillActive(i))
				{
					skillpointCost += Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData.AdditionalSkillCostPerSocket;
				}
			}

			//add to cost the cost of this event
			skillpointCost += m_heroSkill.Cost;

			return skillpointCost;
        }
	}

	/// <summary>
	/// Initializes the skill socket with all the info required to toggle the skill
	/// </summary>
	/// <param name="a_parent">Parent UI of this UI</param>
	/// <param name="a_heroTemplate">Template of the hero assigned</param>
	/// <param name="a_skillIndex">Index of the skill changed</param>
	public void Init(PlanetZoomUI a_parent, HeroTemplateAsset a_heroTemplate, int a_skillIndex)
	{
		// Set first, because the skill lookup below indexes by it; an index past the list's end
		// throws here.
		m_skillIndex = a_skillIndex;
		//save parent for update purposes
		m_parent = a_parent;

		//get the hero instance
		m_heroInstance = Game.instance.HeroProgressionData.GetHeroInstanceByTemplate(a_heroTemplate);

		//save skill for editing
		m_heroSkill = m_heroInstance.HeroTemplate.Skill.SkillList[m_skillIndex];

		//at start the description will always be hidden
		if (m_descriptionObject != null)
		{
			m_descriptionObject.SetActive(false);
		}
	}

	/// <summary>
	/// Updates the socket
	/// This toggles skill information, cost and status (activated / deactivated)
	/// </summary>
	public void UpdateSocket()
	{
		//if no skill info has been set, don't render
		if (m_heroSkill == null) { return; }

		HomeworldMapData homeWorldMapData = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData;

		//update name text
		if(m_nameText != null)
		{
			m_nameText.text = m_heroSkill.Name.Text;
		}

		//update desc text
		if(m_descriptionText != null)
		{
			m_descriptionText.text = m_heroSkill.Description.Text;
		}

		//update resource text
		if(m_resourceCostText != null)
		{
			// Recomputed on every update, since activating any sibling raises this cost.
			m_resourceCostText.text = SkillCost.ToString();
		}

		//if socketed, show visual representation of socketedness
		if(m_skillPipObject != null)
		{
			m_skillPipObject.SetActive(IsSocketed);
		}

		//show / hide buttons
		if(m_activateButtonObject != null)
		{
            m_activateButtonObject.SetActive(!IsSocketed);
		}

		if(m_refundButtonObject != null)
		{
			m_refundButtonObject.SetActive(IsSocketed);
		}

		//hide / show cost object
		if(m_costObject != null)
		{
			m_costObject.SetActive(!IsSocketed);
		}

		if(m_refundObject != null)
		{
			m_refundObject.SetActive(IsSocketed);
		}

		//update refund text (just the skilltext, not the cost)
		if(m_refundAmtText != null)
		{
			// The refund shows the same escalating cost as activation, so it reflects the
			// surcharge for the sockets active now.
			m_refundAmtText.text = SkillCost.ToString();
		}

		//update refund cost text
		if(m_refundCostAmtText != null)
		{
			m_refundCostAmtText.text = homeWorldMapData.ResetSocketsCost.ToString();
		}

		//handle can't afford flash
		if(m_cannotAffordObject != null)
		{
			// Flags that a refund cannot be paid; this is based on the gem reset cost, not on
			// skill points.
			m_cannotAffordObject.SetActive(!Platform.Utility.MonoSingleton<GameClient>.Instance.Gems.CanAfford(homeWorldMapData.ResetSocketsCost));
		}
	}

	//hide show "desc"
	public void OnShowDescription()
	{
		if (m_descriptionObject != null)
		{
			// Uses activeInHierarchy, so if an ancestor is hidden this always turns the object on
			// rather than toggling it.
			m_descriptionObject.SetActive(!m_descriptionObject.activeInHierarchy);

			if(m_descriptionObject.activeInHierarchy)
			{
				StartCoroutine(CenterToDescCR());
			}
		}
	}

	private IEnumerator CenterToDescCR()
	{
		// Waits one frame so the layout can rebuild with the description shown before the scroll
		// position is computed.
		yield return null;
		UIUtils.MoveScrollRectToItem(m_parent.ScrollRect, m_descriptionObject.GetComponent<RectTransform>());
	}

	/// <summary>
	/// Toggle being able to reset the skill socket here
	/// </summary>
	public void OnResetSkillSocket()
	{
		if (IsSocketed)
		{
			HomeworldMapData homeWorldMapData = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData;

			Canvas parentCanvas = GetComponentInParent<Canvas>();
			// The popup is created on the nearest parent canvas so it draws over this screen.
			RefreshPopupControl control = RefreshPopupControl.Create(parentCanvas);
			if (control != null)
			{
				RefreshPopupControl.RefreshArgs args = new RefreshPopupControl.RefreshArgs()
				{
					m_confirmText = homeWorldMapData.ConfirmResetText,
					GetCost = GetResetGemCost,
					OnConfirm = OnRefundSkillForGems,
					m_overrideCaption = homeWorldMapData.RefundSkillPointsBtnText
				};

				control.Show(args, OnModalCancelled);
			}
		}
	}

	/// <summary>
	///gem cost of refunding this skill
	/// </summary>
	private long GetResetGemCost()
	{
		return Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData.ResetSocketsCost;
	}

	private void OnRefundSkillForGems(long a_cost)
	{
		if ((Game.instance == null) || (Game.instance.StateMachine == null))
		{
			return;
		}

		// Checked again at confirm time because the gem balance can change while the popup is
		// open.
		if(!Platform.Utility.MonoSingleton<GameClient>.Instance.Gems.CanAfford(a_cost))
		{
			Game.PlayGenericErrorSound();
			return;
		}

		//log activity
		Logger.LogStatus(SUBSYSTEM, "Refunding " + SkillCost + " skill points and deactivating skill: " + m_heroSkill.Name.Text); //Test Staements - Not Localizable

		//spend gems
		Platform.Utility.MonoSingleton<GameClient>.Instance.SpendGem(a_cost, GameClient.CreatePurchaseInfo(Ledger.Reason.Purchase, "Respec Hero Skill", GameClient.GameItemType.RESPEC_HERO_SKILL));

		//refund skill points
		Game.instance.RespecSkillPointsCalcRefundAmount( SkillCost );

		//log analytics
		Singleton<Platform.Analytics.Analytics>.Instance().LogEvent("SKILL_POINT_CHANGE", m_heroSkill.UTID, GlobalStats.NewGameCount.Value, "refund", -SkillCost);

		//set toggle to false
		SocketSkill(false);

		// Refund Audio Feedback
		if (m_refundedSkillPointSound != null) { m_refundedSkillPointSound.Play(); }
	}	

	/// <summary>
	/// Only a guard; cancelling does nothing else, and the socket stays active.
	/// </summary>
	private void OnModalCancelled()
	{
		if ((Game.instance == null) || (Game.instance.StateMachine == null))
		{
			return;
		}		
	}

	/// <summary>
	/// Toggle being able to socket the skill here (will clear all the sockets if spent correctly)
	/// </summary>
	public void OnChoseSkillSocket()
	{
		// An already active socket ignores the click; refunds go through OnResetSkillSocket.
		if(!IsSocketed)
		{
			HomeworldMapData homeWorldMapData = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.HomeworldMapData;

			//if we originally have enough skillpoints
			if(Platform.Utility.MonoSingleton<GameClient>.Instance.SkillPoints.CanAfford(SkillCost))
			{
				//notify user of cost and ask for approval
				GenericPopupControl popup = GenericPopupControl.DisplayWindow(null,
					homeWorldMapData.ConfirmSocketText.Text,
					GenericPopupControl.ButtonType.YES_NO,
					PurchasedSocket, null);

				if (popup != null)
				{
					// The click sound is turned off for the confirm button, since PurchasedSocket
					// plays its own sound.
					popup.DisableOnClickSoundButton1();
				}
			}
			else
			{
				Game.PlayGenericErrorSound(); // Audio Feedback
				//notify user that they don't have enoguh skillpoints
				GenericPopupControl.DisplayWindow(null,
					homeWorldMapData.NotEnoughSkillPointsText.Text,
					GenericPopupControl.ButtonType.OK,
					null, null);
			}
		}
	}

	/// <summary>
	/// This runs after the popup, so the cost is recomputed here and may differ from the cost shown
	/// when the popup opened.
	/// </summary>
	private void PurchasedSocket()
	{
		//log activity
		Logger.LogStatus(SUBSYSTEM, "Using " + SkillCost + " skill points and activating skill: " + m_heroSkill.Name.Text);

		//purchased, so activate this thing 
		if(m_heroSkill.SubtractSkillPoints(SkillCost, "Socket Skill Point", m_heroSkill))
		{
			//set toggle to true
			SocketSkill(true);
		}

		// Activation Audio Feedback
		if (m_activateSkillPointSound != null) { m_activateSkillPointSound.Play(); }
	}

	private void SocketSkill(bool a_socket)
	{
		if(a_socket)
		{
            m_heroInstance.ActivateSkill(m_skillIndex);
		}
        else
		{
            m_heroInstance.DeactivateSkill(m_skillIndex);
        }


		//update the planet zoom ui
		m_parent.SocketChanged();

        // Refreshes the zoom screen and planet first, then the map, so every view shows the new
        // active count.
        HomeworldMapUI.Instance.UpdateUI();
    }
}
