#region Namespaces

using System.Collections.Generic;


using Platform.Utility;
using Platform;

using UnityEngine;
using UnityEngine.UI;

using Logger = Platform.Logging.Logger;

#endregion

/// <summary>
/// Full-screen view of one planet's hero skills; created only through CreatePlanetZoomUI and
/// removed by OnClose, which destroys its own game object.
/// </summary>
public class PlanetZoomUI : MonoBehaviour
{
	private const int PLANET_ZOOM_UI_TID = 1313963197;

	//subsystem for logging
	private const string SUBSYSTEM = "PlanetZoomUI";

	#region Editor Variables

	[SerializeField][TemplateIDField(typeof(SkillSocketUI), "Skill Entry Prefab", "Skill Entry Prefab")] private int m_skillEntryTID; //TID of skill socket entry prefab

	[SerializeField][Header("UI Components")]
	private Text m_skillAmountText;
	[SerializeField] private Image m_planetImage; //image of planet
	[SerializeField] private Image m_heroIcon; //icon of hero
    	[SerializeField] private Transform m_skillEntryParent; //parent of entries for skills
	[SerializeField] private ScrollRect m_scrollRect;
	#endregion

	public ScrollRect ScrollRect
	{
		get { return m_scrollRect; }
	}

	//save parent of this ui for updating and other usages
	private PlanetUI m_planetUIParent;

	//list of entries for skill sockets
	private List<SkillSocketUI> m_skillSockets = new List<SkillSocketUI>();

	/// <summary>
	/// Initialize
	/// </summary>
	/// <param name="a_planetParent">parent planet ui object</param>
	/// <param name="a_heroTemplate">template for hero</param>
	public void Init(PlanetUI a_planetParent, HeroTemplateAsset a_heroTemplate)
	{
		// Kept so UpdateUI can read the planet sprite and hero portrait, and so socket changes can
		// refresh the planet underneath.
		m_planetUIParent = a_planetParent;

		EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENTER_PLANET_MENU);

		//tells settings to show the back button for this menu
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_OPEN_PLANET, null);
		// Must be balanced by the UnregisterEvent in OnClose; a screen destroyed some other way
		// stays registered for the back button.
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		
		//create a skill socket per skill in the hero
		for(int i=0; i<a_heroTemplate.Skill.SkillList.Count; i++)
		{
			// One entry is built per skill index, so entry i always maps to SkillList[i]; if the
			// prefab fails to load, that skill simply gets no entry.
			SkillSocketUI socketPrefab = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<SkillSocketUI>(m_skillEntryTID);
			if(socketPrefab != null)
			{
				SkillSocketUI entryUI = Instantiate(socketPrefab);

				if(entryUI != null)
				{
					// Passing false keeps the prefab's local layout rather than its world
					// position, so the layout group under the parent can place it.
					entryUI.transform.SetParent(m_skillEntryParent, false);
                    // Init needs the index, not the skill, because activation state is stored per
                    // index on the hero instance.
                    entryUI.Init(this, a_heroTemplate, i);
					m_skillSockets.Add(entryUI);
				}
			}
		}

		// Tells the map that a planet is open; OnClose reverses this with false, so the two calls
		// must stay paired.
		HomeworldMapUI.Instance.PlanetOpened(true);

		//update UI
		UpdateUI();
	}

	/// <summary>
	/// on close button can close this menu
	/// </summary>
	public void OnClose()
	{
		//tells settings to stop showing the back button for this menu
		Logger.LogStatus(SUBSYSTEM, "Closing planet zoom ui");
		// Notify and unregister both happen before Destroy, so no back-button event can reach this
		// object after it is gone.
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_CLOSE_PLANET, null);
		Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);

		HomeworldMapUI.Instance.PlanetOpened(false);

		//destroy the gameobject
		Destroy(gameObject);
	}

	/// <summary>
	/// Update the UI
	/// </summary>
	public void UpdateUI()
	{
		//display skillpoints
		if(m_skillAmountText != null)
		{
			// Reads the current balance on every call, so spending or refunding points shows up on
			// the next UpdateUI.
			m_skillAmountText.text = Platform.Utility.MonoSingleton<GameClient>.Instance.CurrentSkillPoints.ToDisplayString();
		}
		
		//get planet image
		if(m_planetImage != null)
		{
			//cache sprite
			SpriteDisplayData spriteData = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(m_planetUIParent.PlanetData.PlanetSpriteTID);
							//set the sprite
			if(spriteData != null)
			{
				m_planetImage.sprite = spriteData.UISprite;
			}
		}

		//show hero portrait
		if(m_heroIcon != null)
		{
			m_heroIcon.sprite = m_planetUIParent.HeroTemplate.PortraitIcon;
		}

		//update skill sockets
		for (int i = 0; i < m_skillSockets.Count; i++)
		{
			// Every socket is refreshed, not just the changed one, because each socket's cost
			// depends on how many others are active.
			m_skillSockets[i].UpdateSocket();
		}
	}

	/// <summary>
	/// Called when a socket status chenges, will require an update
	/// </summary>
	public void SocketChanged()
	{
		//update UI
		UpdateUI();
		//update planet below
		m_planetUIParent.UpdatePlanet();
	}

	/// <summary>
	/// Called by the back button
	/// </summary>
	/// <param name="a_participant">participant of the click</param>
	/// <param name="a_event">which event called this</param>
	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		// While a tutorial popup is up, the back button does not close this screen, and the event
		// is left incomplete for others to handle.
		if (EverClickerTutorialManager.Instance != null && EverClickerTutorialManager.Instance.TutorialPopupActive()) { return; }

		if (a_participant.GetDataByType<BackButtonEventData>() != null)
		{
			// Marks the back-button event as handled so whatever raised it knows a popup consumed
			// it.
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		}

		OnClose();
	}

	/// <summary>
	/// Instantiates a PlanetZoomUI object and sets it's parent to PlanetMenu
	/// </summary>
	/// <param name="a_planetParent">Parent planet ui of this ui</param>
	/// <param name="a_heroTemplate">Template for the hero</param>
	public static void CreatePlanetZoomUI(PlanetUI a_planetParent, HeroTemplateAsset a_heroTemplate)
	{
		// A null hero template means no screen is created at all, which lets Init assume the
		// template is valid.
		if (a_heroTemplate != null)
		{
			PlanetZoomUI planetZoomUIPrefab = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<PlanetZoomUI>(PLANET_ZOOM_UI_TID);
			if (planetZoomUIPrefab != null)
			{
				PlanetZoomUI planetZoomUI = MonoBehaviour.Instantiate<PlanetZoomUI>(planetZoomUIPrefab);
				if (planetZoomUI != null)
				{
					// Parented under the homeworld map with false so the prefab keeps its authored
					// layout.
					planetZoomUI.transform.SetParent(HomeworldMapUI.Instance.transform, false);
					planetZoomUI.Init(a_planetParent, a_heroTemplate);
				}
			}
		}
	}
}
