using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Provides a console style popup window with an optional store button. Used by a few components to show rewards
/// and potential cross-sales.
/// </summary>
public class ExpandingPopup : MonoBehaviour
{
	private const string SUBSYSTEM = "ExpandingPopup";
	/// <summary>
	/// Asset ID for the ExpandingPopup prefab.
	/// </summary>
	private const int EXPANDING_POPUP_TID = 989586714;

	/// <summary>
	/// Data associated with a store's display text.
	/// </summary>
	[System.Serializable]
	public class StoreTextData
	{
		[SerializeField]
		protected SpellTab m_spellType;
		[SerializeField]
		protected LocalizationText m_text;
		[SerializeField]
		protected bool m_useMadlib;

		/// <summary>
		/// Property reference to the store's spell type.
		/// </summary>
		public SpellTab SpellType
		{
			get { return m_spellType; }
		}

		/// <summary>
		/// Property reference to the localized display text.
		/// </summary>
		public string DisplayText
		{
			get { return m_text.Text; }
		}

		/// <summary>
		/// Property referenced to if or if not madlibs should be applied to display text.
		/// </summary>
		public bool UseMadlib
		{
			get { return m_useMadlib;}
		}

		/// <summary>
		/// Gets the substituted display text using the provided madlib.
		/// </summary>
		/// <returns>The display text.</returns>
		/// <param name="a_madlibs">Magib list of tokens and substituted values.</param>
		public string GenerateText(L10N.MadlibBlock a_madlibs)
		{
			return m_text.GetStringWithFormat(a_madlibs);
		}
	}

	[SerializeField]
	protected VerticalLayoutGroup m_layoutGroup = null;
	[SerializeField]
	protected Text m_headerText = null; //Header item title.
	[SerializeField]
	protected Image m_itemIcon = null; //Icon that will be displayed.
	[SerializeField]
	protected Text m_descriptionText = null; //A than youe and a description of the item.
	[SerializeField]
	protected Text m_flavorText = null; //Flavor text for the item.
	[SerializeField]
	protected RectTransform m_storePanel = null; //Store panel
	[SerializeField]
	protected Button m_storeButton = null; //Button for going to the store.
	[SerializeField]
	protected Text m_storeText = null; //Text used for the store text.
	[SerializeField]
	protected List<StoreTextData> m_storeTextData = null; //List of data associated with specific item or currency store.
	[SerializeField]
	protected LocalizationText m_cauldronStoreText = null;

	protected static ExpandingPopup m_instance = null; //Singleton!

	private ItemAsset m_item = null;			//Item associated with the expanding popup.  May be null.
	private SpellAsset m_spell = null;			//Spell associated with the popup. May be null.
	private string m_disableRunnableID = null;	//Id for the delayed disable.

	/// <summary>
	/// Property reference to the item associated with the popup.
	/// </summary>
	public ItemAsset Item
	{
		get { return m_item; }
		set
		{
			m_item = value;
		}
	}

	/// <summary>
	/// Property reference to the spell associated with the popup.
	/// </summary>
	public SpellAsset Spell
	{
		get { return m_spell; }
		set
		{
			m_spell = value;
		}
	}

	/// <summary>
	/// Creates an instance of the expanding popup. Provides a parent for the popup so it can fit within the same parent
	/// as other initialized UI elements.
	/// </summary>
	/// <returns>The instance of the expanding popup.</returns>
	/// <param name="parent">Parent of the expanding popup.</param>
	public static ExpandingPopup Create(Transform parent)
	{
		// Only one popup is ever instantiated; later calls reuse it and just move it under the new
		// parent.
		if (m_instance == null)
		{
			m_instance = AssetFactory.Instance().InstantiateComponent<ExpandingPopup>(EXPANDING_POPUP_TID);
		}

		// Reparenting happens on every call so the shared instance follows whichever screen asked
		// for it.
		EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), parent, -1, true);
		// Item and spell are cleared on each Create so a reused instance never shows the previous
		// caller's content; callers set them before Show.
		m_instance.Item = null;
		m_instance.Spell = null;

		return m_instance;
	}

	private void Start()
	{
		if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
		{
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}

	void OnDestroy()
	{
		if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
		{
			Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}

		// A pending disable timer would call back into a destroyed object, so it is cancelled
		// here.
		if (m_disableRunnableID != null)
		{
			Runnable.Cancel(m_disableRunnableID);
			m_disableRunnableID = null;
		}
	}

	/// <summary>
	/// Refreshes the display info based on the current item that is stored.
	/// </summary>
	private void RefreshItem()
	{
		if (m_item == null)
		{
			return;
		}

		m_headerText.text = m_item.LocalizationName.Text;
		// The icon is only replaced when the sprite data loads; on failure the previous icon stays
		// visible.
		SpriteDisplayData sdd = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(m_item.IconTID, 1, AssetCacher.FlushMethod.Remove);
		if (sdd != null)
		{
			m_itemIcon.sprite = sdd.UISprite;
		}

		L10N.MadlibBlock madlibs = m_item.GetMadlibs();

		// Items without madlibs use the plain description, since formatting needs a token block.
		if (madlibs != null)
		{
			m_descriptionText.text = m_item.LocalizationDescription.GetStringWithFormat(madlibs);
		}
		else
		{
			m_descriptionText.text = m_item.LocalizationDescription.Text;
		}

		// Boosts and pets hide the flavor text, but it is still assigned so the label holds
		// current data.
		m_flavorText.gameObject.SetActive(!((m_item is BoostAsset) || (m_item is PetAsset))); //Only use flavor text when not a boost or pet asset
		m_flavorText.text = m_item.FlavorText;
	}

	/// <summary>
	/// Refreshes the display info based on the current spell that is stored.
	/// </summary>
	private void RefreshSpell()
	{
		string storeText = GetStoreText();

		// An empty store text is the signal to hide the store panel entirely.
		if (string.IsNullOrEmpty(storeText))
		{
			m_storePanel.gameObject.SetActive(false);
			return;
		}

		m_storePanel.gameObject.SetActive(true);
		m_storeText.text = storeText;
	}

	/// <summary>
	/// Shows the expanding popup with the information based on the item, spell, and specified flag.
	/// </summary>
	/// <param name="a_showStore">If set to <c>true</c> shows the store option.</param>
	public void Show(bool a_showStore = true)
	{
		// Cancelling a pending disable lets Show run during a close animation without the popup
		// being switched off afterwards.
		if (m_disableRunnableID != null)
		{
			Runnable.Cancel(m_disableRunnableID);
			m_disableRunnableID = null;
		}

		RefreshItem();

		// Store content is refreshed only when requested; otherwise the panel is forced off so a
		// stale panel cannot linger.
		if (a_showStore)
		{
			RefreshSpell();
		}
		else
		{
			m_storePanel.gameObject.SetActive(false);
		}

		//Only play animation when not already shown.
		if (gameObject.activeSelf)
		{
			return;
		}

		//Open animation

		gameObject.SetActive(true);

		Animator animator = GetComponent<Animator>();
		animator.Play("Expanding_Popup_Open");
	}

	/// <summary>
	/// Shows the expanding popup using the a title, description, and sprite.
	/// </summary>
	/// <param name="a_title">Headeer title for the popup.</param>
	/// <param name="a_description">Description.</param>
	/// <param name="a_icon">Sprite icon for the popup.</param>
	public void Show(string a_title, string a_description, Sprite a_icon)
	{
		if (m_disableRunnableID != null)
		{
			Runnable.Cancel(m_disableRunnableID);
			m_disableRunnableID = null;
		}

		m_headerText.text = a_title;
		m_descriptionText.text = a_description;
		m_itemIcon.sprite = a_icon;
		// This overload has no item or spell, so flavor text and store panel are always hidden.
		m_flavorText.gameObject.SetActive(false);
		m_storePanel.gameObject.SetActive(false);

		//Only play animation when not already shown.
		if (gameObject.activeSelf)
		{
			return;
		}

		//Open animation

		gameObject.SetActive(true);

		Animator animator = GetComponent<Animator>();
		animator.Play("Expanding_Popup_Open");
	}

	/// <summary>
	/// Handler for the expanding popup's store button.
	/// </summary>
	public void StoreButtonClickedHandler()
	{
		Hide();

		// The store opens under the popup's parent, which is the screen passed to Create.
		StoreScreen.Create(gameObject.transform.parent, GetStoreCategory(), null, false, false);

		// Item and spell are cleared after the category is read, since GetStoreCategory depends on
		// the item.
		Item = null;
		Spell = null;
	}

	/// <summary>
	/// Retrieves the store category for the item.  Use this when needing to open a specific store tab.
	/// </summary>
	/// <returns>The store category.</returns>
	private string GetStoreCategory()
	{

		if (m_item != null)
		{
			// Enchant and quest ingredients open the hero upgrades tab; every other case,
			// including no item, opens boosts.
			if (m_item.ItemIngredientType == ItemAsset.IngredientType.ENCHANT || m_item.ItemIngredientType == ItemAsset.IngredientType.QUEST)
			{
				return "Hero Upgrades";
			}
		}

		return "Boosts";
	}

	/// <summary>
	/// Retrieves the store text from the list of store text data.  This used the current spell's SpellType for a match.
	/// </summary>
	/// <returns>The store text.  Empty if the store button should be hidden.</returns>
	private string GetStoreText()
	{
		// A spell takes priority over an item; a spell whose tab has no matching entry hides the
		// store button.
		if (m_spell != null)
		{
			// The first entry with a matching tab wins, so duplicate tabs in the list are ignored
			// after the first.
			StoreTextData data = m_storeTextData.Find(entry => entry.SpellType == m_spell.SpellTab);
			if (data == null)
			{
				return string.Empty;
			}

			return data.DisplayText;
		}
		else if (m_item != null)
		{
			return m_cauldronStoreText.Text;
		}
		
		return string.Empty;
	}

	/// <summary>
	/// Hide the instance from the scene.
	/// </summary>
	public void Hide()
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.Play("Expanding_Popup_Close");
		}

		// The object is deactivated after 0.25 seconds so the close animation has time to play;
		// the timer id is kept so Show or OnDestroy can cancel it.
		m_disableRunnableID = GameUtils.AddTimer(Disable, "EP:Disable", 0.25f, false, -1f, true);
	}

	/// <summary>
	/// Disable the popup game object when it is no longer needed.  Needed for the animation to play.
	/// </summary>
	private void Disable()
	{
		gameObject.SetActive(false);
		m_disableRunnableID = null;
	}

	/// <summary>
	/// Handler for listening to the "back" button.
	/// </summary>
	/// <param name="a_participant">Participant for the back button.  Should always be the Clicker.</param>
	/// <param name="a_event">The associated event data.  Should always by "back button pressed".</param>
	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		// Marking the back-button event complete happens even when the popup is hidden.
		if (a_participant.GetDataByType<BackButtonEventData>() != null)
		{
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		}

		//Hide the expanding popup so it isn't visible on quest window.
		if (gameObject.activeSelf)
		{
			Hide();
			Item = null;
			Spell = null;
		}
	}
}
