/*
 * Builds the pet list from prefab instances of PetDisplay, one per pet TID, and tracks them in
 * m_petPanels. Display destroys every panel and rebuilds the list. Catalogue pets that pass the
 * star and level check appear locked, and then owned, temporary and active pets are found or
 * created and unlocked. PetManager unlock and lock events change single panels, while equip and
 * level-change events trigger a full rebuild. Subscriptions are made in Start and undone in
 * OnDestroy, which also destroys the panels.
 */
using System.Collections.Generic;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class PetInventoryView : MonoBehaviour
{
    public bool isOn
    {
        get
        {
            return m_petTab.isOn;
        }
        set
        {
            m_petTab.isOn = value;
        }
    }

    [TemplateIDField(typeof(GameObject), "Pet View Prefab")]
    [SerializeField] protected int m_displayPrefabID = 0;

    [SerializeField] protected Toggle m_petTab;
    [SerializeField] protected Transform m_petContainer;
    [SerializeField] protected ScrollRect m_scrollRect;
    [SerializeField] private GameObject m_banner;
    /// <summary>
    /// Loads the prefab from m_displayPrefabID on first use and reuses the cached object after
    /// that. A null result is retried on the next access.
    /// </summary>
    private GameObject PetPrefab
    {
        get
        {
            if (m_displayPrefabCache == null)
            {
                m_displayPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_displayPrefabID, 1, AssetCacher.FlushMethod.Remove);
            }
            return m_displayPrefabCache;
        }
    }

    private GameObject m_displayPrefabCache;
    /// <summary>
    /// Lookup by TID is a linear scan of this list. It holds only panels made by CreatePet and is
    /// emptied by ResetPets.
    /// </summary>
    private List<PetDisplay> m_petPanels = new List<PetDisplay>();

    private void Start()
    {
        PetManager.OnPetUnlocked += OnPetUnlocked;
        PetManager.OnPetLocked += OnPetLocked;
        PetManager.OnPetEquipped += OnPetEquipped;

        if(MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, OnUpdateEvent);
        }

        Display();
    }

    private void OnDestroy()
    {
        PetManager.OnPetUnlocked -= OnPetUnlocked;
        PetManager.OnPetLocked -= OnPetLocked;
        PetManager.OnPetEquipped -= OnPetEquipped;

        if(MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, OnUpdateEvent);
        }

        ResetPets();
    }

    public void OnPetUnlocked(int a_petID)
    {
        PetDisplay petDisplay = FindOrCreatePet(a_petID);
        if (petDisplay != null)
        {
            petDisplay.SetLocked(false);
        }
    }

    public void OnPetLocked(int a_petID)
    {
        PetDisplay petDisplay = FindOrCreatePet(a_petID);
        if (petDisplay != null)
        {
            petDisplay.SetLocked(true);
        }
    }

    public void OnPetEquipped(int a_petID)
    {
        PetDisplay petDisplay = FindOrCreatePet(a_petID);
        if (petDisplay != null)
        {
            petDisplay.SetLocked(false);
        }

        // After the single panel is unlocked, the whole list is rebuilt, which replaces the panel
        // just updated.
        Display();
    }

    public void Display()
    {
        ResetPets();

        List<ItemAsset> collection = InventoryManager.GetSpellCatalogue(SpellTab.Pet);
        foreach (ItemAsset asset in collection)
        {
            PetAsset pet = asset as PetAsset;
            if (pet != null)
            {
                // A catalogue pet is skipped while its unlock is unmet. Fewer stars than
                // UnlockStar hides it, more stars shows it, and equal stars also need
                // HighestLevelPlaythrough of at least UnlockLevel. For example, with UnlockStar 3
                // and UnlockLevel 10, 3 stars at level 9 hides the pet, while 3 stars at level 10
                // or 4 stars at any level shows it.
                if (GlobalStats.TotalStars < pet.UnlockStar
                    || (GlobalStats.TotalStars == pet.UnlockStar
                        && GlobalStats.HighestLevelPlaythrough < pet.UnlockLevel))
                {
                    continue;
                }

                PetDisplay petDisplay = FindOrCreatePet(pet.TID);
                // Catalogue pets start locked, and the passes below flip the same panel to
                // unlocked, because FindOrCreatePet keeps one panel per TID.
                petDisplay.SetLocked(true);
            }
        }

        // Owned and temporary pets are listed even if they fail the unlock check above.
        foreach (int petID in PetManager.Instance.OwnedPetIDs)
        {
            PetDisplay petDisplay = FindOrCreatePet(petID);
            petDisplay.SetLocked(false);
        }

        foreach (int petID in PetManager.Instance.TemporaryPetIDs)
        {
            PetDisplay petDisplay = FindOrCreatePet(petID);
            petDisplay.SetLocked(false);
        }

        // The active pet gets a null check because CreatePet returns null when its asset or the
        // prefab is missing.
        PetDisplay activePetDisplay = FindOrCreatePet(PetManager.Instance.ActivePetTID);
        if (activePetDisplay != null)
        {
            activePetDisplay.SetLocked(false);
        }
    }

    public void ResetScrollRectPosition()
    {
        // In a vertical ScrollRect, a normalized position of 1 is the top.
        m_scrollRect.verticalNormalizedPosition = 1;
    }

    public PetDisplay CreatePet(PetAsset a_template)
    {
        if (a_template == null || PetPrefab == null)
        {
            return null;
        }

        GameObject obj = Instantiate(PetPrefab);
        if (obj == null)
        {
            return null;
        }

        PetDisplay petDisplay = obj.GetComponent<PetDisplay>();
        if (petDisplay == null)
        {
            Destroy(obj);
            return null;
        }

        // Init runs before parenting, so text and icon are set on the detached instance.
        petDisplay.Init(a_template);

        if (m_petContainer != null)
        {
            // false keeps the prefab's local layout instead of preserving its world position.
            obj.transform.SetParent(m_petContainer, false);
            if (m_scrollRect != null)
            {
                //Only allow scrolling if there's more content that isn't the blank space
                m_scrollRect.enabled = m_petContainer.childCount > 2;
            }
        }

        if(m_banner != null && m_banner.transform != null)
        {
            // The banner is moved after each new panel so it stays last among its siblings.
            m_banner.transform.SetAsLastSibling();
        }

        m_petPanels.Add(petDisplay);

        return petDisplay;
    }

    public void ResetPets()
    {
        foreach (PetDisplay petDisplay in m_petPanels)
        {
            if (petDisplay != null)
            {
                // Unity defers Destroy to the end of the frame, so during Display the old panels
                // still count in the container's childCount used by CreatePet.
                Destroy(petDisplay.gameObject);
            }
        }

        m_petPanels.Clear();
    }

    public void PetTabValueChangedHandler(bool a_on)
    {
        // Visibility follows the toggle's current state, read through isOn.
        gameObject.SetActive(isOn);
    }

    private PetDisplay FindPet(int a_petID)
    {
        foreach (PetDisplay petDisplay in m_petPanels)
        {
            if (petDisplay != null && petDisplay.Pet.TID == a_petID)
            {
                return petDisplay;
            }
        }

        return null;
    }

    private PetDisplay FindOrCreatePet(int a_petID)
    {
        // Returns the existing panel for a TID or else builds one from PetManager's asset. The
        // result is null when that asset is null or the prefab cannot be used.
        return FindPet(a_petID) ?? CreatePet(PetManager.Instance.GetPet(a_petID));
    }

    private void OnUpdateEvent(EventParticipant a_participant, ClickerEvents a_event)
    {
        Display();
    }
}
