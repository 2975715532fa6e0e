/*
 * Base UI card for one spell, showing its icon, name, description, recipe ingredients with owned
 * and required counts, and a cast button. SetSpell assigns the spell. The CreateSpellComponents
 * coroutine builds the ingredient controls from the object pool, and afterwards Refresh and
 * RecountComponents update those controls in place. Casting sets FeastHall's IsCastingSpell flag
 * to block overlapping casts. The flag is cleared here only when a cast fails, and the button
 * state is re-evaluated when EVENT_ON_FINISH_SPELLCASTING arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpellCard : MonoBehaviour {
    public const string SUBSYSTEM = "SpellCard";

    [TemplateIDFieldAttribute(typeof(GameObject), "Component Prefab", "Prefab to use for the spell components")]
    [SerializeField]protected int m_componentPrefabID;

    [Header("Internal References")]
    [SerializeField]protected Image m_spellIcon;
    [SerializeField]protected Text m_spellName;
    [SerializeField]protected Text m_spellDescription;
    [SerializeField]protected Text m_spellCount;
    [SerializeField]protected Button m_castButton;
    [SerializeField]protected Transform m_ingredientsParent;

    protected SpellAsset m_spell;
    /// <summary>
    /// Ingredient controls in recipe order, with null items skipped. RecountComponents relies on
    /// this exact order.
    /// </summary>
    protected List<SpellComponentControl> m_components = new List<SpellComponentControl>();

    public Action<SpellCard> OnCastSpell;

    public SpellAsset Spell { get { return m_spell; } }

    public virtual bool CanShowOnCastable() {
        if (Spell != null && Spell.CanCast()) {
            return true;
        }

        return false;
    }

    protected virtual void OnEnable() {
        // Registration is skipped when there is no GameClient or event manager; the card then
        // receives no inventory or casting updates.
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance && Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager != null) {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnInventoryUpdated);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnInventoryUpdated);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FINISH_SPELLCASTING, OnFinishSpellCasting);
        }
    }

    protected virtual void OnDisable() {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance && Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager != null) {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnInventoryUpdated);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnInventoryUpdated);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_FINISH_SPELLCASTING, OnFinishSpellCasting);
        }
    }

    public void SetSpell(SpellAsset a_spell) {
        // A null argument is ignored and the previous spell is kept.
        if (a_spell == null) return;
        m_spell = a_spell;
    }

    public virtual void Refresh() {
        if (m_spell == null) return;

        RecountComponents();
        UpdateCastButton();

        // icon
        if (m_spellIcon != null) {
            var icon = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(m_spell.IconTID);
            if (icon != null) {
                m_spellIcon.sprite = icon.UISprite;
            }
        }

        // name
        if (m_spellName != null) {
            m_spellName.text = m_spell.Name;
        }

        // description
        if (m_spellDescription != null) {
            m_spellDescription.text = m_spell.Description;
        }

        // spell count
        if (m_spellCount != null) {
            // The count label is always blanked in this base version.
            m_spellCount.text = string.Empty;
        }
    }

    protected virtual void Cast() {
        ConditionalSounds conditionalSounds = m_castButton.gameObject.GetComponent<ConditionalSounds>();

        if (m_spell == null || !FeastHall.m_instance || FeastHall.m_instance.IsCastingSpell) return;

        bool success = false;

        // The flag is set before m_spell.Cast, so clicks arriving during the cast are rejected by
        // the guard above. Only a failed cast resets it, plays the failure sound and flashes the
        // button.
        FeastHall.m_instance.IsCastingSpell = true;

        if (m_spell.Cast()) {
            Game.PlaySoundByName(conditionalSounds.m_successSound, conditionalSounds.m_successSoundGroupID);
            success = true;
        } else {
            FeastHall.m_instance.IsCastingSpell = false;
            Game.PlaySoundByName(conditionalSounds.m_failureSound, conditionalSounds.m_failureSoundGroupID);
            conditionalSounds.Flash();
        }

        if (success) {
            OnCastSuccessful();
        }
    }

    protected virtual void OnCastSuccessful() {
        Refresh();

        Platform.Utility.MonoSingleton<MarketingManager>.Instance.PostEvent("spellCast");
    }

    public IEnumerator CreateSpellComponents() {
        if (m_spell != null) {
            // Old controls are detached and returned to the pool before new ones are requested, so
            // none are left under the parent.
            SpellComponentControl[] oldComponents = m_ingredientsParent.GetComponentsInChildren<SpellComponentControl>();
            foreach (SpellComponentControl component in oldComponents) {
                component.gameObject.transform.SetParent(null);
                Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(component.gameObject);
            }
            m_components.Clear();

            foreach (ItemQuantityAsset itemQuantity in m_spell.RecipeItems) {
                if (itemQuantity.Item == null) continue;
                bool prefabLoaded = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.HasPreloaded(m_componentPrefabID);

                // request the component prefab from the pool
                GameObject componentControlGO = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_componentPrefabID, null);
                if (componentControlGO == null) continue;

                // When the prefab was not preloaded, the coroutine waits one frame after the
                // request before using the object.
                if (prefabLoaded == false) {
                    yield return null;
                }

                SpellComponentControl componentControl = componentControlGO.GetComponent<SpellComponentControl>();
                componentControl.Initialize(m_ingredientsParent, itemQuantity.Item, m_spell);

                int quantityPossessed = InventoryManager.GetQuantity(itemQuantity.Item.TID);
                // An item counts as available when the owned quantity is at least the required
                // one. For example, owning 2 of 3 shows "2/3" in grey.
                componentControl.SetAvailable(quantityPossessed >= itemQuantity.Quantity, quantityPossessed, itemQuantity.Quantity);

                m_components.Add(componentControl);
            }
        }

        // Runs even without a spell; Refresh then returns at once.
        Refresh();
    }

    /// <summary>
    /// Follows the same order and null-skip rule as CreateSpellComponents so the indices line up.
    /// Recipe items beyond the number of existing controls are ignored. m_spell must be non-null,
    /// which the callers check.
    /// </summary>
    protected void RecountComponents() {
        int index = 0;

        foreach (var itemQuantity in m_spell.RecipeItems) {
            if (itemQuantity.Item == null) continue;
            int quantityPossessed = InventoryManager.GetQuantity(itemQuantity.Item.TID);
            if (index < m_components.Count) {
                m_components[index++].SetAvailable(quantityPossessed >= itemQuantity.Quantity, quantityPossessed, itemQuantity.Quantity);
            }
        }
    }

    protected virtual void UpdateCastButton() {
        if (m_castButton == null) return;

        if (m_spell == null || !m_spell.CanCast()) {
            m_castButton.gameObject.SetActive(false);
            m_castButton.interactable = false;
        } else {
            m_castButton.gameObject.SetActive(true);
            // The button is shown but not clickable while another cast is in progress or no feast
            // hall exists.
            m_castButton.interactable = FeastHall.m_instance != null && !FeastHall.m_instance.IsCastingSpell;
        }
    }

    protected void OnInventoryUpdated(EventParticipant a_participant, ClickerEvents a_event) {
        Refresh();
    }

    /// <summary>
    /// Updates only the button and the counts, not the full card.
    /// </summary>
    protected void OnFinishSpellCasting(EventParticipant a_participant, ClickerEvents a_event) {
        UpdateCastButton();
        RecountComponents();
    }

    public void OnCastButtonClicked() {
        Cast();
    }
}
