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

        /// <summary>
        /// Stars given by support (a star gift mail, EverMailFactory, or the CSR AddStars command)
        /// on a zodiac of two stars: one star is added to it and does not complete it.
        /// </summary>
        [Fact]
        public void AStarGiftThatDoesNotFillTheZodiacAddsOnlyItsStars()
        {
            using (GameWorld world = new GameWorld())
            {
                ZodiacProgressionAsset progression = UnityEngine.ScriptableObject.CreateInstance<ZodiacProgressionAsset>();
                Zodiac zodiac = new Zodiac();
                SetField(zodiac, "m_starAmount", 2);
                SetField(progression, "m_zodiacs", new System.Collections.Generic.List<Zodiac> { zodiac });
                SetField(world.Game, "m_zodiacProgressionData", progression);

                CSRCommands.AddStarsToProgression(1);

                Assert.Equal(0L, GlobalStats.CurrentZodiac.Value);
                Assert.Equal(1L, GlobalStats.CurrentZodiacStars.Value);
                UnityEngine.Object.DestroyImmediate(progression);
            }
        }
    }
}
