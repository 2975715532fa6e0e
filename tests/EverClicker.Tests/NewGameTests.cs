using System.Reflection;
using Xunit;
using static EverClicker.Tests.GameRig;

namespace EverClicker.Tests
{
    public class NewGameTests
    {
        /// <summary>
        /// Game.OnStartNewGame, the START_NEW_GAME state's enter handler, with the context that
        /// Game.EndOfGame posts to it (the main scene's state machine is not built here), on the
        /// shipped zodiac progression and global stats. The essence and skill points it grants go
        /// to the ledger, which is not opened here: the test reads the rewards it computed.
        /// </summary>
        [Fact]
        public void AStarredNewGameRewardsItsEssenceSkillPointsAndItemsAndCompletesTheFirstZodiac()
        {
            // the main scene's player: logged in, with its saved data (Game.OnLoadPersist)
            StartTests.LoggedIn(a_folder =>
            {
                PersistenceTests.StartPersistence();
                using (GameWorld world = new GameWorld())
                {
                    // GameClient.Initialize's pool; Game.LoadPersistenceCR binds the global stats to their saved values
                    SetField(world.Client, "m_poolManager", new PoolManager());
                    GlobalStats.Container.PersistID = "GlobalStats";
                    GlobalStats.Container.LoadFromPersistence(false, false);
                    // Game.ZodiacProgressionLoaded keeps the asset that InitProgressionObjects loads.
                    SetField(world.Game, "m_zodiacProgressionData", AssetFactory.Instance().LoadAsset<ZodiacProgressionAsset>(1718461599));
                    Game.EndOfGameContext context = new Game.EndOfGameContext { m_starEarned = true, m_showRewards = true };
                    SetField(world.Game.StateMachine, "m_eventData", context);
                    typeof(Game).GetMethod("OnStartNewGame", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(world.Game, null);

                    Assert.Equal("10", context.m_essenceCompleteReward.ToString());
                    Assert.Equal("1", context.m_skillPointsCompleteReward.ToString());
                    Assert.True(context.m_firstGameCompletion);
                    Assert.Equal(new[] { 1001, 1002 }, context.m_itemsToReward);
                    // the new game keeps the star and the zodiac it completed
                    Assert.Equal(1L, GlobalStats.TotalStars.Value);
                    Assert.Equal(1L, GlobalStats.CurrentZodiac.Value);
                    Assert.Equal(0L, GlobalStats.CurrentZodiacStars.Value);
                    Assert.Equal(1L, GlobalStats.NewGameCount.Value);
                }
            });
        }
    }
}
