namespace Platform
{
    namespace MissionSystem
    {
        /// <summary>
        /// The heroes a hero mission can follow, for the drop down of EverClickerHeroLevelStat and
        /// EverClickerHeroQuestStat. Each name is a hero's DebugName, which
        /// GameClient.GetHeroInstanceByName looks up. Only the hero the code itself names is known
        /// here; the others come with the hero data.
        /// </summary>
        public enum HeroAchievementStat
        {
            Fighter
        }
    }
}
