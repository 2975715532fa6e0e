/*
 * Fills a hero card's UI from one hero instance: portrait, name, title, flavor text, and localized
 * level, damage, quest and relic lines built from madlib argument blocks. Initialize must run
 * before the Hero property is read. It reads every serialized reference without null checks, so
 * all of them must be assigned. Heroes that are not awakened show the awaken prompt in place of
 * the four stat lines.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;

public class HeroDisplayCard : MonoBehaviour
{
    [SerializeField] private Image m_heroPortrait = null;
    [SerializeField] private Text m_heroName = null;
    [SerializeField] private Text m_heroTitle = null;
    [SerializeField] private Text m_heroLevel = null;
    [SerializeField] private Text m_heroDPS = null;
    [SerializeField] private Text m_heroQuests = null;
    [SerializeField] private Text m_heroRelics = null;
    [SerializeField] private Text m_heroFlavor = null;
    [SerializeField] private Text m_awakenHero = null;

    [SerializeField] private LocalizationText m_levelText = null;
    [SerializeField] private LocalizationText m_dpsText = null;
    [SerializeField] private LocalizationText m_questsText = null;
    [SerializeField] private LocalizationText m_relicsText = null;
    [SerializeField] private LocalizationText m_awakenText = null;

    [SerializeField] private GameObject m_relicIcon = null;
    [SerializeField] private GameObject m_questIcon = null;

    private HeroInstance m_hero;
    public HeroInstance Hero { get { return m_hero; } }

    public void Initialize(HeroInstance a_hero)
    {
        m_hero = a_hero;
        // The awaken prompt is shown only for heroes that are not awakened, and the four stat
        // labels follow the opposite rule.
        m_awakenHero.gameObject.SetActive(!m_hero.IsAwakened);
        m_heroLevel.gameObject.SetActive(m_hero.IsAwakened);
        m_heroDPS.gameObject.SetActive(m_hero.IsAwakened);
        m_heroQuests.gameObject.SetActive(m_hero.IsAwakened);
        m_heroRelics.gameObject.SetActive(m_hero.IsAwakened);
        m_relicIcon.SetActive(m_hero.IsRelicUpgraded);
        // The quest badge here follows IsLegendaryUnlocked, not HasCompletedQuest.
        m_questIcon.SetActive(m_hero.IsLegendaryUnlocked);

        m_heroPortrait.sprite = m_hero.HeroTemplate.PortraitIcon;
        m_heroName.text = m_hero.HeroTemplate.DisplayName;
        m_heroTitle.text = m_hero.HeroTemplate.TitleName;

        L10N.MadlibBlock levelMad = new L10N.MadlibBlock();
        levelMad.AddArg<long>("Amount", m_hero.HeroLevel);
        m_heroLevel.text = m_levelText.GetStringWithFormat(levelMad);

        L10N.MadlibBlock dpsMad = new L10N.MadlibBlock();
        // For the template whose DebugName is exactly "Fighter", the damage amount comes from the
        // global FighterDPAttack stat instead of the hero's own DPT stat.
        if (m_hero.HeroTemplate.DebugName == "Fighter")
            dpsMad.AddArg<string>("Amount", GlobalStats.FighterDPAttack.Value.ToDisplayString());
        else
            dpsMad.AddArg<string>("Amount", m_hero.HeroStats.HeroDPT.Value.ToDisplayString());
        // The damage Type label comes from the quest's completion upgrade.
        dpsMad.AddArg<string>("Type", m_hero.HeroTemplate.Quest.CompleteStatUpgrade.UpgradeTypeName);
        m_heroDPS.text = m_dpsText.GetStringWithFormat(dpsMad);

        L10N.MadlibBlock questMad = new L10N.MadlibBlock();
        questMad.AddArg<long>("Amount", m_hero.HeroStats.HeroQuestsCompleted.Value);
        // NNN receives the stat wrapper itself rather than its value, so the madlib block decides
        // how it is formatted.
        questMad.AddArg<StatWrapper<long>>("NNN", m_hero.HeroStats.HeroQuestDPTBonus);
        questMad.AddArg<string>("Type", m_hero.HeroTemplate.Quest.CompleteStatUpgrade.UpgradeTypeName);
        m_heroQuests.text = m_questsText.GetStringWithFormat(questMad);

        L10N.MadlibBlock relicMad = new L10N.MadlibBlock();
        relicMad.AddArg<long>("Amount", m_hero.HeroStats.HeroRelicLevel.Value);
        relicMad.AddArg<StatWrapper<long>>("NNN", m_hero.HeroStats.HeroRelicDPTBonus);
        // Unlike the quest line, the relic Type comes from the relic's own stat upgrade.
        relicMad.AddArg<string>("Type", m_hero.HeroTemplate.Relic.StatUpgrade.UpgradeTypeName);
        m_heroRelics.text = m_relicsText.GetStringWithFormat(relicMad);

        m_heroFlavor.text = m_hero.GetFlavorText();
        m_awakenHero.text = m_awakenText.Text;
    }
}
