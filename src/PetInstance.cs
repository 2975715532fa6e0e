/*
 * Holds the runtime state of the active pet: its asset, its pooled visual and its hero ability
 * component. When no asset was set through InitWithPet, the asset is fetched lazily from
 * PetManager. CreateVisualInstance builds the ability first and then the visual, whose Init
 * receives this instance. DestroyPetVisual returns the visual to the pool, and Reset tears down
 * the ability and rebuilds it.
 */
using Platform;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using System;

public class PetInstance
{
    private const string SUBSYSTEM = "PetInstance";

    private PetVisual m_petVisual;
    public PetVisual VisualInstance { get { return m_petVisual; } }
    public bool PetVisualActive { get { return m_petVisual != null; } }

    private PetAsset m_petAsset;
    public PetAsset PetAsset
    {
        get
        {
            // A null result from PetManager is not cached, so the lookup repeats on every access
            // until an asset is found.
            if (m_petAsset == null)
            {
                m_petAsset = PetManager.Instance.GetActivePetAsset();
            }
            return m_petAsset;
        }
    }
    /// <summary>
    /// Throws when PetAsset is null, because PetIndex reads through it without a check.
    /// </summary>
    public long PetIndex { get { return PetAsset.PetIndex; } }

    // Each hero is assigned an ability (BRRRRRRAAAAWWRRR)
    private HeroAbilityTemplate m_ability;
    public HeroAbilityTemplate HeroAbility { get { return m_ability; } }

    public Action<PetInstance> OnPetActive;
    public Action<PetInstance> OnPetInActive;

    /// <summary>
    /// Initializes with pet.
    /// </summary>
    /// <param name="a_asset">The pet that this hero instance will represent.</param>
    public void InitWithPet(PetAsset a_asset)
    {
        m_petAsset = a_asset;
    }

    /// <summary>
    /// Creates the visual instance.
    /// </summary>
    public void CreateVisualInstance()
    {
        // Ability init comes before visual creation so petVisual.Init can see m_ability. Repeat
        // calls do nothing while a visual exists.
        if (m_petVisual == null)
        {
            InitPetHeroAbility();
            m_petVisual = CreatePetVisual();
        }
    }

    /// <summary>
    /// Creates the visual object.
    /// </summary>
    /// <returns>The visual hero.</returns>
    private PetVisual CreatePetVisual()
    {
        if (PetAsset == null)
        {
            return null;
        }

        GameObject objectInstance = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(PetAsset.PetPrefabTID, Game.instance.Trans);
        if (objectInstance == null)
        {
            Logger.LogError(SUBSYSTEM, "CreatePetVisual - Unable to get PetVisual object from PoolManager. ");
            return null;            
        }

        PetVisual petVisual = objectInstance.GetComponent<PetVisual>();
        if (petVisual == null)
        {
            Logger.LogError(SUBSYSTEM, string.Format("CreatePetVisual - HeroVisual component does not exist on [{0}]", objectInstance));
            return null;
        }

        // Init goes in the abilities.
        petVisual.Init(this);

        // Start the object out disabled
        petVisual.TurnOffGameObject();

        // This fires before CreateVisualInstance assigns m_petVisual, so during the callback
        // VisualInstance still returns null.
        if (OnPetActive != null)
        {
            OnPetActive(this);
        }

        return petVisual;
    }

    public void DestroyPetVisual()
    {
        // Destroy the hero visual object or return it to the pool.
        if (m_petVisual != null)
        {
            // The object goes back to the pool, not destroyed, and OnPetInActive fires only when a
            // visual actually existed.
            MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(m_petVisual.gameObject);
            m_petVisual = null;
            if (OnPetInActive != null)
            {
                OnPetInActive(this);
            }
        }
    }

    public void InitPetHeroAbility()
    {
        // With no asset or no ability prefab, m_ability is left unchanged.
        if (PetAsset == null || PetAsset.AbilityPrefabTID == tid.NULL)
        {
            return;
        }

        m_ability = AssetFactory.Instance().InstantiateComponent<HeroAbilityTemplate>(PetAsset.AbilityPrefabTID);
        if (m_ability == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("HeroInstance() - [{0}] Unable to create ability instance", PetAsset));
        }
        else
        {
            // Init binds the ability to this pet and its TID before LoadFromPersistence restores
            // its saved state.
            m_ability.Init(this, PetAsset.TID);
            m_ability.LoadFromPersistence();
        }
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    public void Reset()
    {
        if (m_ability != null)
        {
            m_ability.Reset();
            GameObject.Destroy(m_ability.gameObject);
            m_ability = null;
        }

        if (m_petVisual != null)
        {
            m_petVisual.TurnOffGameObject();
            GameActionBehavior behav = m_petVisual.GetComponent<GameActionBehavior>();
            if (behav != null)
            {
                behav.Stop();
            }

            // The existing visual is kept and re-initialized, so it picks up the newly built
            // ability.
            InitPetHeroAbility();
            m_petVisual.Init(this);
        }

        // This only builds anything when no visual existed. Otherwise the guard in
        // CreateVisualInstance makes it do nothing.
        CreateVisualInstance();
    }
}
