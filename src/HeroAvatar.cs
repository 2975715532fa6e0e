/*
 * Shows a hero's portrait plus relic and quest badges, and redraws them whenever the tracked hero
 * raises its quest-completed or relic-applied event. SetHero detaches from the previous hero
 * before subscribing to the new one, so only one hero's events reach Refresh. OnDestroy detaches
 * as well.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroAvatar : MonoBehaviour
{
    [Tooltip("Avatar icon to set as the Hero Avatar")]
    [SerializeField] protected Image m_avatarIcon = null;
    [SerializeField] protected Image m_relicIcon = null;
    [SerializeField] protected Image m_questIcon = null;

    protected HeroInstance m_hero = null;
    public HeroInstance Hero { get { return m_hero; } }

    void OnDestroy()
    {
        UnregisterHeroEvents();
    }

    private void RegisterHeroEvents()
    {
        if (m_hero != null)
        {
            m_hero.OnQuestCompleted += OnHeroUpdated;
            m_hero.OnRelicApplied += OnHeroUpdated;
        }
    }

    private void UnregisterHeroEvents()
    {
        if (m_hero != null)
        {
            m_hero.OnQuestCompleted -= OnHeroUpdated;
            m_hero.OnRelicApplied -= OnHeroUpdated;
        }
    }

    public void SetHero(HeroInstance a_hero)
    {
        // A null hero is ignored, so the current hero and its subscriptions stay as they were.
        if (a_hero == null)
        {
            return;
        }

        // Unsubscribing first stops the old hero from still triggering Refresh after the switch.
        UnregisterHeroEvents();

        m_hero = a_hero;

        RegisterHeroEvents();

        Refresh();
    }

    public void Refresh()
    {
        if (m_hero == null)
        {
            return;
        }

        // Each image is optional and is updated only when assigned.
        if (m_avatarIcon != null)
        {
            m_avatarIcon.sprite = m_hero.HeroTemplate.PortraitIcon;
        }

        if (m_relicIcon != null)
        {
            m_relicIcon.gameObject.SetActive(m_hero.IsRelicUpgraded);
        }

        if (m_questIcon != null)
        {
            m_questIcon.gameObject.SetActive(m_hero.HasCompletedQuest);
        }
    }

    private void OnHeroUpdated()
    {
        Refresh();
    }
}
