using System.Collections.Generic;
using System;
using UnityEngine;
using Platform;
using Platform.Utility;

/// <seealso cref="Platform.Persistence.PersistData"/>
/// <seealso cref="Platform.Persistence.PersistDataHooks"/>
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class PetManager
{
    /// <seealso cref="PetPersistData"/>
    PetPersistData m_petData;
    /// <summary>
    /// Raised when a pet joins the owned list through UnlockPet, and also when a pet is added to
    /// the temporary list.
    /// </summary>
    public static event Action<int> OnPetUnlocked;
    /// <summary>
    /// Raised when a pet leaves the owned list, and also when a temporary pet is removed.
    /// </summary>
    public static event Action<int> OnPetLocked;
    public static event Action<int> OnPetEquipped;
    public static event Action OnLoadComplete;
    
    // This is a static singleton instance which this manager uses.
    private static PetManager m_instance;

    /// <summary>
    /// Lazily creates the singleton on first access. HasInstance lets callers check for it without
    /// creating one.
    /// </summary>
    public static PetManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new PetManager();
            }
            return m_instance;
        }
    }

    public static bool HasInstance
    {
        get
        {
            return m_instance != null;
        }
    }

    /// <summary>
    /// Gets the pet data which is saved and loaded through persistence.
    /// </summary>
    /// <value>The <see cref="PetPersistData"/> object.</value>
    /// <seealso cref="PetPersistData"/>
    public PetPersistData PetData
    {
        get
        {
            // Loads on first read. If no PersistenceManager exists yet, m_petData stays null and
            // the next read tries the load again.
            if (m_petData == null)
            {
                LoadFromPersistence();
            }
            return m_petData;
        }
    }

    /// <seealso cref="PetPersistData.OwnedPets"/>
    public List<int> OwnedPetIDs
    {
        get { return PetData != null ? PetData.OwnedPets : null; }
    }

    /// <seealso cref="PetPersistData.TemporaryPets"/>
    public List<int> TemporaryPetIDs
    {
        get { return PetData != null ? PetData.TemporaryPets : null; }
    }
    /// <seealso cref="PetPersistData.ActivePetTID"/>
    public int ActivePetTID
    {
        get
        {
            return PetData.ActivePetTID;
        }
	    set
	    {		
            // A set before the data has loaded is silently dropped.
            if (PetData != null)
            {
                if (PetData.ActivePetTID != value)
                {
                    PetData.ActivePetTID = value;
                    // LastOwnedPetTID only records pets that are permanently owned, or 0. A
                    // temporary pet never becomes the fallback target.
                    if (IsPetOwned(PetData.ActivePetTID) || PetData.ActivePetTID == tid.NULL)
                    {
                        PetData.LastOwnedPetTID = PetData.ActivePetTID;
                    }
                    // Saves first, then rebuilds the in-game pet, then notifies listeners, so
                    // listeners see the saved state. Setting the same value does nothing at all.
                    WriteToPersistence();
                    Game.instance.DestroyActivePet();
                    Game.instance.RefreshPetAvatar();
                    if (OnPetEquipped != null)
                    {
                        OnPetEquipped(PetData.ActivePetTID);
                    }
                }
            }
	    }
    }

    /// <summary>
    /// Method for getting a pet from the inventory using its petTID.
    /// </summary>
    /// <param name="a_petTID">the pet TID that we want to find</param>
    /// <returns>The requested pet, if it exists. Null otherwise.</returns>
    public PetAsset GetPet(int a_petTID)
    {
        // TIDs of zero or below mean "no pet" and skip the inventory lookup.
        if (a_petTID > 0)
        {
            return InventoryManager.FindItemByTID(a_petTID) as PetAsset;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// This utility method gets a pet using a PetTID through the singleton instance.
    /// </summary>
    /// <param name="a_petTID">the pet TID of the pet we need to find.</param>
    /// <returns>A PetAsset object, if it was found, null otherwise.</returns>
    /// <seealso cref="PetAsset"/>
    public static PetAsset GetPetAsset(int a_petTID)
    {
        return Instance.GetPet(a_petTID);
    }

    /// <summary>
    /// Handle unlocking a pet.
    /// </summary>
    /// <param name="a_petTID">a_petTID.</param>
    /// <remarks>
    /// Called externally by Logic, determines when an individual pet is unlocked. Calls
    /// the SetActivePet function if the pet is already unlocked.
    /// </remarks>
    public void UnlockPet(int a_petTID)
    {
        // An unknown TID, or a pet that is already owned, falls through to SetActivePet instead of
        // being added a second time.
        if (GetPet(a_petTID) != null && IsPetOwned(a_petTID) == false)
        {
            PetData.OwnedPets.Add(a_petTID);
            // Ownership is promoted from temporary to permanent. RemoveTemporaryPet will not
            // change the active pet here because the pet is already owned.
            if(IsPetTemporarilyOwned(a_petTID))
            {
                RemoveTemporaryPet(a_petTID);
            }
            ActivePetTID = a_petTID;
            if (OnPetUnlocked != null)
            {                    
                OnPetUnlocked(a_petTID);
            }

            GameClient.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_UPGRADE_PURCHASED, null);
        }
        else
        {
            SetActivePet(a_petTID);
        }
    }

    /// <summary>
    /// Handle locking a pet.
    /// </summary>
    /// <param name="a_petTID">a_petTID.</param>
    /// <remarks>
    /// This method is intended to be externally called by Logic to lock a pet if 
    /// it's already been unlocked properly.
    /// </remarks>
    public void LockPet (int a_petTID)
    {
        // Remove returns false when the pet is not owned, so locking an unowned pet has no effect.
        if (PetData.OwnedPets.Remove (a_petTID))
        {
            if (ActivePetTID == a_petTID)
            {
                ActivePetTID = tid.NULL;
            }
            if (PetData.LastOwnedPetTID == a_petTID)
            {
				PetData.LastOwnedPetTID = tid.NULL;
            }
            WriteToPersistence ();
            if (OnPetLocked != null)
            {
                OnPetLocked(a_petTID);
            }
        }
    }

    /// <summary>
    /// Returns true only when the pet is owned or temporarily owned and is now active. Passing 0
    /// clears the active pet and returns false.
    /// </summary>
    public bool SetActivePet (int a_petTID)
    {
        if (a_petTID == tid.NULL)
        {
            ActivePetTID = tid.NULL;
            return false;
        }
        foreach (int owned in PetData.OwnedPets)
        {
            if (owned == a_petTID)
            {
                ActivePetTID = a_petTID;
                return true;
            }
        }
        if(IsPetTemporarilyOwned(a_petTID))
        {
            ActivePetTID = a_petTID;
            return true;
        }
        return false;
    }

    /**
     * Get the PetAsset mapped to our ActivePetTID.
     * @returns A PetAsset object.
     */
    public PetAsset GetActivePetAsset ()
    {
        return GetPetAsset (ActivePetTID);
    }

    /// <summary>
    /// Throws if a_pet is null.
    /// </summary>
    public bool IsPetOwned (PetAsset a_pet)
    {
        return IsPetOwned (a_pet.TID);
    }

    public bool IsPetOwned (int a_petTID)
    {
        foreach (int owned in PetData.OwnedPets)
        {
            if (a_petTID == owned)
            {
                return true;
            }
        }
        return false;
    }

    public void WriteToPersistence ()
    {
        if (Singleton<PersistenceManager>.HasInstance)
        {
            // Nothing is saved when no PersistenceManager exists, so changes made before it exists
            // stay only in memory.
            Singleton<PersistenceManager>.Instance ().SaveObject<PetPersistData> (PetData);
        }
    }

    public void LoadFromPersistence ()
    {
        if (!Singleton<PersistenceManager>.HasInstance)
        {
            return;
        }
        m_petData = Singleton<PersistenceManager>.Instance ().GetObject<PetPersistData> (default(string), true);

        // Repairs saved state that points at a pet no longer owned, then falls back to the first
        // owned pet. The load event fires after this repair.
        if (ActivePetTID != tid.NULL && !IsPetOwned (ActivePetTID) && !IsPetTemporarilyOwned(ActivePetTID))
        {
            ActivePetTID = tid.NULL;
        }
        if (ActivePetTID == tid.NULL && OwnedPetIDs.Count != 0)
        {
            SetActivePet (OwnedPetIDs [0]);
        }
        if (OnLoadComplete != null)
        {
            OnLoadComplete();
        }
    }

    public void AddTemporaryPet(int a_petTID, bool a_makeActive)
    {
        if (PetData != null)
        {
            // Duplicates and pets that are already owned are not added again. a_makeActive still
            // applies to them.
            if ((IsPetOwned(a_petTID) == false) && (IsPetTemporarilyOwned(a_petTID) == false))
            {
                TemporaryPetIDs.Add(a_petTID);
                WriteToPersistence();
                if (OnPetUnlocked != null)
                {
                    OnPetUnlocked(a_petTID);
                }
            }

            if(a_makeActive)
            {
                SetActivePet(a_petTID);
            }
        }
    }

    public void RemoveTemporaryPet(int a_petTID)
    {
        if (PetData != null)
        {
            if (IsPetTemporarilyOwned(a_petTID))
            {
                TemporaryPetIDs.Remove(a_petTID);
                // Only a temporary pet that was active needs a replacement. The fallback order is
                // the last owned pet, then the first owned pet, then none.
                if(ActivePetTID == a_petTID && !IsPetOwned(a_petTID))
                {
                    if (!tid.IsNull(PetData.LastOwnedPetTID))
                    {
                        SetActivePet(PetData.LastOwnedPetTID);
                    }
                    else if (PetData.OwnedPets.Count > 0)
                    {
                        SetActivePet(PetData.OwnedPets[0]);
                    }
                    else
                    {
                        SetActivePet(0);
                    }                    
                }
                WriteToPersistence();
                if (OnPetLocked != null)
                {
                    OnPetLocked(a_petTID);
                }
            }
        }
    }

    /// <summary>
    /// Throws if the data has not loaded, because TemporaryPetIDs is then null.
    /// </summary>
    public bool IsPetTemporarilyOwned(int a_petTID)
    {
        return TemporaryPetIDs.Contains(a_petTID);
    }
} // class PetManager
