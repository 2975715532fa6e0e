/*
 * Each test builds a World that installs a cloned global stats container, a game client with its
 * event manager and planet controller, and an inactive Game. The test then creates heroes,
 * abilities, effects, the feast hall or the cauldron through the game's own types. World.Tick
 * advances time one frame at a time: the engine frame first, then the world tick event, then the
 * effect manager. The assertions read timers and global stats at chosen moments. Dispose expires
 * every effect, clears the static game references and destroys what the World tracked, so no stat
 * or singleton reaches the next test.
 */
using System;
using System.Collections.Generic;
using ClickerEffects;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
    /// <summary>
    /// Hero abilities, effects and results, boosts, the feast hall, relics and the cauldron, driven
    /// as the running game drives them.
    /// </summary>
    public class AbilitiesTests
    {
        [Fact]
        public void AHeroAbilityRunsItsStatEffectForItsDurationAndThenCoolsDown()
        {
            // Leaving the using block runs Dispose, which expires every effect and clears the
            // static references, so stats changed here do not reach the next test.
            using (World world = new World())
            {
                // The Fighter's ability: 50 more click damage for 10 seconds, every 30 seconds
                HeroAbilityTemplate ability = world.Hire("Fighter");
                // Subscribe before executing so the started event is caught; the list holds event
                // names in the order they fire.
                List<string> events = Record(ability);

                Assert.True(ability.ExecuteAbility(false, false));
                Assert.True(ability.IsOnCooldown);
                Assert.Equal(30f, ability.CooldownRemainingSeconds);
                Assert.Equal(10f, ability.ActiveTimeRemaining);
                Assert.Equal(50L, GlobalStats.DPAttackAbilityBoost.Value);
                Assert.False(ability.ExecuteAbility(false, false));

                // No ability node is free for this hero, so the trigger comes a frame later.
                world.Tick(0.5f);
                Assert.Equal(new[] { "started", "triggered" }, events);

                // 19 more half-second frames bring the total to 10 s, the full active time, and
                // the boost still holds at that mark.
                world.Tick(0.5f, 19);
                Assert.Equal(50L, GlobalStats.DPAttackAbilityBoost.Value);
                // The 21st frame, at 10.5 s, raises the complete event; the stat drops one frame
                // later, at 11 s.
                world.Tick(0.5f);
                Assert.Equal(new[] { "started", "triggered", "complete" }, events);
                world.Tick(0.5f);
                Assert.Equal(0L, GlobalStats.DPAttackAbilityBoost.Value);

                // The cooldown ran down with the active time and then by itself: 30 s in all.
                world.Tick(0.5f, 37);
                // 22 + 37 = 59 frames make 29.5 s, half a second short of the 30 s cooldown; the
                // 60th frame readies the ability and raises the ready event.
                Assert.True(ability.IsOnCooldown);
                world.Tick(0.5f);
                Assert.False(ability.IsOnCooldown);
                Assert.Equal(new[] { "started", "triggered", "complete", "ready" }, events);
                Assert.True(ability.ExecuteAbility(false, false));
            }
        }

        [Fact]
        public void ADuplicateOfAnActiveAbilityRunsItsClocksOnlyOnce()
        {
            using (World world = new World())
            {
                HeroAbilityTemplate ability = world.Hire("Fighter");
                Assert.True(ability.ExecuteAbility(false, false));
                // After 0.5 s, 9.5 s of active time and 29.5 s of cooldown remain.
                world.Tick(0.5f);

                // A duplicate replays the active phase and keeps the running cooldown.
                Assert.True(ability.ExecuteAbility(true, false));
                // The duplicate resets the active time to the full 10 s but leaves the cooldown at
                // 29.5 s.
                Assert.Equal(10f, ability.ActiveTimeRemaining);
                world.Tick(0.5f);
                // One more half second takes 0.5 from each clock, so the cooldown reads 29 rather
                // than dropping twice.
                Assert.Equal(9.5f, ability.ActiveTimeRemaining, 3);
                Assert.Equal(29f, ability.CooldownRemainingSeconds, 3);
            }
        }

        [Fact]
        public void TheAbilityActionOnTheHeroVisualRunsEveryKeyFrameDueAtOnce()
        {
            using (World world = new World())
            {
                // Two frames are due at time 0, a stat effect and the ability trigger, and an
                // empty frame waits at 0.5 s that the action reaches only on later ticks.
                GameAction action = new GameAction();
                action.m_keyFrames.Add(Frame(0f, new ApplyEffectAction { m_pEffect = StatEffect("DPTBoost", "7") }));
                action.m_keyFrames.Add(Frame(0f, new TriggerAbilityAction()));
                action.m_keyFrames.Add(Frame(0.5f, new KeyFrameAction()));
                HeroAbilityTemplate ability = world.Hire("Fighter");
                // An action the shipped ability does not hold, initialised as the ability's Start does
                GameRig.SetField(ability, "m_AbilityAction", action);
                action.Initialize(ability.gameObject);
                // The action plays on the current hero's visual, so the hero is made current
                // before the ability executes.
                world.MakeCurrentHero(ability.Hero);
                List<string> events = Record(ability);

                Assert.True(ability.ExecuteAbility(false, false));
                Assert.True(ability.HasActiveContext);
                // A single 0.25 s frame runs both time-0 frames: DPTBoost gets 7 and the trigger
                // event fires.
                world.Tick(0.25f);
                Assert.Equal(7L, GlobalStats.DPTBoost.Value);
                Assert.Equal(new[] { "started", "triggered" }, events);

                // Three more frames take the action to 1 s, past its last key frame at 0.5 s; by
                // then the context is gone and the action-complete event has fired.
                world.Tick(0.25f, 3);
                Assert.False(ability.HasActiveContext);
                Assert.Equal(new[] { "started", "triggered", "action complete" }, events);
            }
        }

        [Fact]
        public void TalentResultsFollowTheHeroAbilityAndARequirementKeepsAResultOff()
        {
            using (World world = new World())
            {
                HeroAbilityTemplate ability = world.Hire("Fighter");
                List<string> events = Record(ability);

                // A purchased talent: its effect is applied for the hero as HeroTalentInstance does.
                ClickerEffect talent = new ClickerEffect { m_eDurationType = ClickerEffect.DurationType.DT_CONSTANT };
                // Created by type name through Result; its 1.5 multiplier scales the ability's own
                // stat effect.
                ClickerResult stronger = Result("ApplyIncreaseAbilityEffectsResult");
                GameRig.SetField(stronger, "m_effectMultiplier", 1.5f);
                talent.m_effectResults.AddResult(stronger);
                // Applied only while the ability is active: crit chance base goes from 0.05 to
                // 0.05 + 0.25 = 0.3, then falls back when the active time ends.
                talent.m_effectResults.AddResult(new ApplyAbilityActiveResult { m_effectToApply = StatEffect("CriticalChanceBase", "0.25") });
                ApplyStatResult never = new ApplyStatResult { m_statName = "DPTBoost", m_statValue = "9" };
                // Negated by m_applyNOT, this requirement fails here, so the DPTBoost result is
                // never applied and the stat stays 0.
                never.m_ResultRequirements.AddRequirement(new Requirement { m_applyNOT = true });
                talent.m_effectResults.AddResult(never);
                Singleton<EffectManager>.Instance().ApplyEffect(HeroParticipant(ability.Hero), talent, false);
                // Applying the talent changes no stat yet; crit chance base still holds the 0.05
                // of the cloned stats asset.
                Assert.Equal(0.05, GlobalStats.CriticalChanceBase.Value, 5);

                Assert.True(ability.ExecuteAbility(false, false));
                // 50 × 1.5 = 75, while the crit bonus stays 0.25: the multiplier does not scale
                // the added active-result effect.
                Assert.Equal(75L, GlobalStats.DPAttackAbilityBoost.Value);
                Assert.Equal(0.3, GlobalStats.CriticalChanceBase.Value, 5);
                // After 20 half-second frames, 10 s, the crit bonus is gone and the blocked result
                // has still added nothing.
                world.Tick(0.5f, 20);
                Assert.Equal(0.05, GlobalStats.CriticalChanceBase.Value, 5);
                Assert.Equal(0L, GlobalStats.DPTBoost.Value);

                // A cooldown reset effect makes every hero ability ready again.
                ClickerEffect reset = new ClickerEffect { m_eDurationType = ClickerEffect.DurationType.DT_CONSTANT };
                reset.m_effectResults.AddResult(Result("ApplyResetHeroCooldownsResult"));
                Assert.True(ability.IsOnCooldown);
                // An empty participant is enough here; the reset clears this ability's running
                // cooldown and raises its ready event.
                Singleton<EffectManager>.Instance().ApplyEffect(new EventParticipant(), reset);
                Assert.False(ability.IsOnCooldown);
                Assert.Equal("ready", events[events.Count - 1]);

                Singleton<EffectManager>.Instance().RemoveEffect(talent);
                // With the talent removed, the effect modifier query is back to the neutral 1, so
                // the 1.5 multiplier no longer applies.
                Assert.Equal(1f, world.Game.QueryEffectModifiers(true));
            }
        }

        [Fact]
        public void OtherAbilitiesShortenCooldownsOnceAndOnlyReadyTheOnesCoolingDown()
        {
            using (World world = new World())
            {
                // CreateAbility gives each customized ability a 30 s cooldown and 10 s active
                // time; each setup lambda sets its customizer's field before the ability is wired
                // to it.
                HeroAbilityTemplate robot = world.CreateAbility<RobotCustomAbility>(c => GameRig.SetField(c, "m_cooldownModifier", 0.25f), "Robot");
                HeroAbilityTemplate chef = world.CreateAbility<AdjustCooldownsAbility>(c => GameRig.SetField(c, "m_adjustCooldownsBy", 0.5f), "Chef");
                HeroAbilityTemplate first = world.Hire("Fighter");
                HeroAbilityTemplate second = world.Hire("Ranger");
                // This stat ability is never executed, so it shows that the chef's adjustment
                // leaves a ready ability alone.
                HeroAbilityTemplate idle = world.CreateAbility<ApplyStatAbility>(c => { }, "Idle");
                List<string> idleEvents = Record(idle);

                // The robot's bonus is not its own, and the next ability to start spends it.
                Assert.True(robot.ExecuteAbility(false, false));
                Assert.Equal(30f, robot.CooldownRemainingSeconds);
                // The robot's 0.25 comes off the next started ability: 30 × (1 − 0.25) = 22.5 s
                // for the Fighter.
                Assert.True(first.ExecuteAbility(false, false));
                Assert.Equal(22.5f, first.CooldownRemainingSeconds, 3);
                // The bonus has been spent, so the Ranger gets its full 30 s.
                Assert.True(second.ExecuteAbility(false, false));
                Assert.Equal(30f, second.CooldownRemainingSeconds, 3);

                // Once their active time is over, the chef takes half a full cooldown off the
                // abilities cooling down; one that is ready stays as it is.
                world.Tick(0.5f, 21);
                // 21 frames make 10.5 s: 22.5 − 10.5 = 12 s remain for the Fighter and 30 − 10.5 =
                // 19.5 s for the Ranger.
                Assert.Equal(12f, first.CooldownRemainingSeconds, 3);
                Assert.True(chef.ExecuteAbility(false, false));
                world.Tick(0.5f);
                // The chef's cut is half of 30, or 15 s; after this frame the Fighter's 11.5 s are
                // used up, so it is ready, and the Ranger keeps 19.5 − 0.5 − 15 = 4 s.
                Assert.False(first.IsOnCooldown);
                Assert.Equal(4f, second.CooldownRemainingSeconds, 3);
                Assert.True(second.IsOnCooldown);
                // No event ever fired for the idle ability, and it was never put on cooldown.
                Assert.Empty(idleEvents);
                Assert.False(idle.IsOnCooldown);
            }
        }

        [Fact]
        public void AnEffectWhoseRequirementFailsTakesNothingAwayWhenItEnds()
        {
            using (World world = new World())
            {
                // A talent effect of 5 more crit damage for a second, whose requirement does not hold
                ClickerEffect effect = new ClickerEffect { m_eDurationType = ClickerEffect.DurationType.DT_TIMED, m_fDuration = 1f };
                effect.m_effectRequirements.AddRequirement(new Requirement { m_applyNOT = true });
                effect.m_effectResults.AddResult(new ApplyCriticalDamageValueBuffResult { m_value = "5" });
                Singleton<EffectManager>.Instance().ApplyEffect(new EventParticipant(), effect, false);
                // Nothing is added while the requirement fails.
                Assert.Equal(0L, GlobalStats.CriticalDamageBuffTalents.Value);

                // Four frames make 2 s, past the 1 s duration; on expiry the stat stays 0 rather
                // than dropping to −5, since nothing was added to take back.
                world.Tick(0.5f, 4);
                Assert.True(effect.Expired);
                Assert.Equal(0L, GlobalStats.CriticalDamageBuffTalents.Value);
            }
        }

        [Fact]
        public void AnAppliedCopyOfAnEffectKeepsTheNotOfANestedRequirementList()
        {
            using (World world = new World())
            {
                // 5 more crit damage, required not to meet an empty list (which every player meets)
                ClickerEffect effect = new ClickerEffect { m_eDurationType = ClickerEffect.DurationType.DT_CONSTANT };
                effect.m_effectRequirements.AddRequirement(new RequirementList { m_applyNOT = true });
                effect.m_effectResults.AddResult(new ApplyCriticalDamageValueBuffResult { m_value = "5" });

                // The list's NOT must carry into the effect as the manager applies it; otherwise
                // the empty list would pass and 5 would be added.
                Singleton<EffectManager>.Instance().ApplyEffect(new EventParticipant(), effect);
                Assert.Equal(0L, GlobalStats.CriticalDamageBuffTalents.Value);
            }
        }

        [Fact]
        public void ABoostRunsItsEffectForItsTimePlusTheFeastHallBonusAndSwitchesBoostTalents()
        {
            using (World world = new World())
            {
                // The DoubleDamage boost: 100% more hero damage for 20 seconds; the feast hall adds 5
                GlobalStats.FeastHallBoostDurationModifier.Set(5);
                // The stat is set before activation, and the boost's timer length comes out as 20
                // + 5 = 25 s.
                BoostAsset boost = Resources.Load<BoostAsset>("Boosts/DoubleDamage");
                // The Ranger's talent: 50% more gold while a boost runs (HeroTalentInstance applies a copy)
                ClickerEffect talent = Resources.Load<HeroTalentAsset>("Heroes/RangerTalent").Effect.Clone();
                Singleton<EffectManager>.Instance().ApplyEffect(new EventParticipant(), talent, false);
                BoostAsset ended = null;
                // Captures which boost the game reports as ended.
                world.Game.OnBoostEffectEndedEvent += a => ended = a;

                // As GameScreen.ActivateBoost uses a boost.
                BoostInstance instance = new BoostInstance(boost);
                bool expired = false;
                instance.OnBoostExpiredEvent += () => expired = true;
                instance.Activate();
                world.Game.OnBoostUsed(boost);
                Assert.True(instance.Active);
                Assert.Equal(25f, instance.BoostTimerLength);
                // DPTBoost 100 is the boost's 100%, and GoldDropBuff 0.5 is the Ranger talent's
                // 50%, on while the boost runs.
                Assert.Equal(100L, GlobalStats.DPTBoost.Value);
                Assert.Equal(0.5, GlobalStats.GoldDropBuff.Value, 5);

                // 50 frames are exactly 25 s and the boost is still active; the 51st frame ends
                // it, raises the instance's expired event and the game's ended event, and returns
                // both stats to 0.
                world.Tick(0.5f, 50);
                Assert.True(instance.Active);
                world.Tick(0.5f);
                Assert.False(instance.Active);
                Assert.True(expired);
                Assert.Same(boost, ended);
                Assert.Equal(0L, GlobalStats.DPTBoost.Value);
                Assert.Equal(0.0, GlobalStats.GoldDropBuff.Value, 5);
            }
        }

        [Fact]
        public void AnUpgradeSpellRaisesTheFeastHallAndItsBonusesUntilTheLastLevel()
        {
            using (World world = new World())
            {
                FeastHall hall = world.CreateFeastHall();
                HeroAbilityTemplate ability = world.Hire("Fighter");
                List<UpgradeSpellAsset> spells = hall.FeastHallProgression.FeastHallUpgradeLevels;

                // The first upgrade spell takes the hall to level 1 and counts one lifetime cast.
                Assert.True(spells[0].Cast());
                Assert.Equal(1, hall.GetFeastHallCurrentLevel());
                Assert.Equal(1, hall.TableRank);
                Assert.Equal(0.8, GlobalStats.FeastHallHeroCooldownModifier.Value, 5);
                Assert.Equal(5.0, GlobalStats.FeastHallBoostDurationModifier.Value, 5);
                Assert.Equal(1L, GlobalStats.LifetimeCastSpells.Value.LongValue());
                // With level 1's 0.8 modifier, the Fighter's 30 s cooldown becomes 30 × 0.8 = 24
                // s.
                Assert.True(ability.ExecuteAbility(false, false));
                Assert.Equal(24f, ability.CooldownRemainingSeconds, 3);

                // Every furniture rank is at its top, yet the hall level still rises.
                Assert.True(spells[1].Cast());
                Assert.Equal(2, hall.GetFeastHallCurrentLevel());
                Assert.Equal(1, hall.TableRank);
                Assert.Equal(0.6, GlobalStats.FeastHallHeroCooldownModifier.Value, 5);

                // Past the last level the spell is given back and nothing changes.
                Assert.True(spells[1].Cast());
                // The cast still returns true, yet the level stays 2 and the modifier stays 0.6.
                Assert.Equal(2, hall.GetFeastHallCurrentLevel());
                Assert.Equal(0.6, GlobalStats.FeastHallHeroCooldownModifier.Value, 5);
            }
        }

        [Fact]
        public void ARelicOfferIsKeptUntilRerolledAndARerollNeverOffersAHeroAgain()
        {
            using (World world = new World())
            {
                // Three heroes are offered: the Fighter, the unlocked Ranger and a Fighter copy
                // under its own id, so two rerolls can each offer a hero not offered before.
                world.Hire("Fighter");
                // Only unlocked heroes are offered; the Ranger is unlocked by the zodiac
                Assert.True(world.Hire("Ranger").Hero.Unlock());
                world.CreateAbility<ApplyStatAbility>(c => { }, "Third");
                FeastHall hall = world.CreateFeastHall();
                RelicSpellAsset relicSpell = Resources.Load<RelicSpellAsset>("Spells/Relic");
                Assert.True(relicSpell.Cast());
                // Casting the relic spell leaves the lifetime spell count at 0, unlike the upgrade
                // spell.
                Assert.Equal(0L, GlobalStats.LifetimeCastSpells.Value.LongValue());

                HeroInstance first = hall.SelectRelic();
                Assert.NotNull(first);
                // A second SelectRelic returns the same offer, and the chosen hero's id is held in
                // a global stat.
                Assert.Same(first, hall.SelectRelic());
                Assert.Equal(first.HeroTemplate.TID, GlobalStats.CurrentSelectedHeroEnchantWeapon.Value);

                // Each reroll offers a hero not yet offered; after two rerolls the count is 2,
                // CanReroll is false and RerollRelic refuses.
                Assert.True(hall.RerollRelic());
                HeroInstance second = hall.SelectedRelicHero;
                Assert.NotSame(first, second);
                Assert.True(hall.RerollRelic());
                HeroInstance third = hall.SelectedRelicHero;
                Assert.NotSame(first, third);
                Assert.NotSame(second, third);
                Assert.Equal(2L, GlobalStats.RelicRerollCount.Value);
                Assert.False(hall.CanReroll());
                Assert.False(hall.RerollRelic());

                // A new visit to the hall offers the same hero again.
                FeastHall nextVisit = world.CreateFeastHall();
                // The new hall gets a fresh progression copy but shares the World's global stats,
                // and it offers the third hero, the last one chosen.
                Assert.Same(third, nextVisit.SelectRelic());
            }
        }

        [Fact]
        public void FeedingTheCauldronAddsBuffedExperienceAndLevelsItUp()
        {
            using (World world = new World())
            {
                // Skills and talents adding 25% and 25% to the cauldron's experience
                GlobalStats.CauldronXPPercentBuff.Set(25);
                GlobalStats.CauldronXPPercentBuffSkills.Set(25);
                FeastHall hall = world.CreateFeastHall();
                CauldronView view = world.CreateCauldronView(hall);
                ItemAsset food = Resources.Load<ItemAsset>("Items/Stew");
                // Each stew carries 60 experience in its asset data.
                Assert.Equal(60, food.Experience);

                // The first stew leaves the cauldron at level 0 with 60 experience shown.
                view.AddItemWithCount(food, null, Vector3.zero);
                Assert.Equal(0, hall.CauldronLevel);
                Assert.Equal(60, view.CurrentEXP.Value.IntValue());
                view.AddItemWithCount(food, null, Vector3.zero);
                // The second stew crosses into level 1 with 20 experience carried over, and each
                // feed adds one to the lifetime count.
                Assert.Equal(1, hall.CauldronLevel);
                Assert.Equal(20, view.CurrentEXP.Value.IntValue());
                Assert.Equal(2L, GlobalStats.LifetimeAddedItemToCauldron.Value.LongValue());

                // While a spell is cast the cauldron takes nothing.
                hall.IsCastingSpell = true;
                view.AddItemWithCount(food, null, Vector3.zero);
                // Experience stays at 20 while IsCastingSpell is set.
                Assert.Equal(20, view.CurrentEXP.Value.IntValue());
                hall.IsCastingSpell = false;
                world.Tick(0.5f, 4);
            }
        }

        /// <summary>
        /// A constant effect adding a_value to a global stat.
        /// </summary>
        private static ClickerEffect StatEffect(string a_stat, string a_value)
        {
            ClickerEffect effect = new ClickerEffect { m_eDurationType = ClickerEffect.DurationType.DT_CONSTANT };
            // A dot in the value picks the stat type: "0.25" gives StatFloat and "7" gives
            // StatInt.
            StatDescription.StatType type = a_value.Contains(".") ? StatDescription.StatType.StatFloat : StatDescription.StatType.StatInt;
            effect.m_effectResults.AddResult(new ApplyStatResult { m_statName = a_stat, m_statValue = a_value, m_statType = type });
            return effect;
        }

        /// <summary>A result of a type the game's data names, created as loading the data does.</summary>
        private static ClickerResult Result(string a_typeName)
        {
            // The type is looked up by its bare name in the assembly that holds Game, and true
            // allows a non-public constructor; an unknown name makes GetType return null, and
            // CreateInstance then throws.
            return (ClickerResult)Activator.CreateInstance(typeof(Game).Assembly.GetType(a_typeName), true);
        }

        private static KeyFrame Frame(float a_time, KeyFrameAction a_command)
        {
            // Each key frame holds one command, which runs when the action reaches m_fTime.
            KeyFrame frame = new KeyFrame { m_fTime = a_time };
            frame.m_gameObjectCommands.Add(a_command);
            return frame;
        }

        private static EventParticipant HeroParticipant(HeroInstance a_hero)
        {
            EventParticipant participant = new EventParticipant();
            participant.AddData(new HeroEventData { HeroData = a_hero, EventCount = 1 });
            return participant;
        }

        private static List<string> Record(HeroAbilityTemplate a_ability)
        {
            // The handlers stay subscribed for the ability's lifetime, and the tests compare the
            // whole list, so both order and count matter.
            List<string> events = new List<string>();
            a_ability.OnAbilityStartedEvent += a => events.Add("started");
            a_ability.OnAbilityTriggeredEvent += a => events.Add("triggered");
            a_ability.OnAbilityActionCompleteEvent += a => events.Add("action complete");
            a_ability.OnAbilityCompleteEvent += a => events.Add("complete");
            a_ability.OnAbilityReadyEvent += a => events.Add("ready");
            return events;
        }

        /// <summary>
        /// The running game as these parts see it: the game client with its event manager and
        /// planet controller, the game instance, the global stats (a clone of the shipped stats
        /// asset) and the effect manager. Heroes, the feast hall progression and the items are
        /// the shipped assets; the scene's objects are built here with their serialized fields
        /// set as the inspector sets them.
        /// </summary>
        private sealed class World : IDisposable
        {
            public readonly GameClient Client;
            public readonly Game Game;
            private readonly List<UnityEngine.Object> m_objects = new List<UnityEngine.Object>();
            /// <summary>
            /// Evaluated when the World is built: it is true only if no AssetFactory existed then,
            /// so Dispose destroys the factory only in that case and leaves an earlier one in
            /// place.
            /// </summary>
            private readonly bool m_ownsAssetFactory = !Singleton<AssetFactory>.HasInstance;

            public World()
            {
                // The stats are a clone, so a test's stat changes stay off the loaded asset; the
                // clone is tracked so Dispose destroys it.
                StatsContainer container = Resources.Load<StatsContainer>("Stats/GlobalStats").Clone();
                GlobalStats.SetStatsContainer(container);
                m_objects.Add(container);

                GameObject clientObject = Track(new GameObject("GameClient"));
                Client = clientObject.AddComponent<GameClient>();
                // These fields are set by reflection in place of the inspector.
                GameRig.SetField(Client, "m_clientEventManager", clientObject.AddComponent<EventManager>());
                GameRig.SetField(Client, "m_poolManager", new PoolManager());
                // The planet object is inactive and parented to the client object, so it is
                // destroyed with the client and needs no tracking.
                GameObject planet = new GameObject("GlobalProgression");
                planet.SetActive(false);
                planet.transform.SetParent(clientObject.transform);
                Client.PlanetController = planet.AddComponent<PlanetController>();

                GameObject gameObject = Track(new GameObject("Game"));
                // Game's object starts inactive, so Game.instance is set here by hand.
                gameObject.SetActive(false);
                Game = gameObject.AddComponent<Game>();
                Game.instance = Game;
            }

            private GameObject Track(GameObject a_object)
            {
                m_objects.Add(a_object);
                return a_object;
            }

            /// <summary>
            /// The shipped hero a_name as HeroProgressionAsset makes it, with the copy of its
            /// ability prefab that HeroInstance.InitHeroAbility instantiates.
            /// </summary>
            public HeroAbilityTemplate Hire(string a_name)
            {
                // The hero's index is the number of heroes already added, so each hire takes the
                // next slot.
                return Add(new HeroInstance(Resources.Load<HeroTemplateAsset>("Heroes/" + a_name), Client.HeroDataInstances.Count));
            }

            /// <summary>
            /// A further hero, which the game does not ship: a copy of the Fighter under its own
            /// id, whose ability is an ability object with the customizer T.
            /// </summary>
            public HeroAbilityTemplate CreateAbility<T>(Action<T> a_setup, string a_heroName) where T : AbilityCustomizer
            {
                GameObject abilityObject = Track(new GameObject("ability"));
                T customizer = abilityObject.AddComponent<T>();
                HeroAbilityTemplate ability = abilityObject.GetComponent<HeroAbilityTemplate>();
                GameRig.SetField(customizer, "m_abilityTemplate", ability);
                a_setup(customizer);
                GameRig.SetField(ability, "m_abilityCustomizer", customizer);
                // A 30 s cooldown and 10 s active time, the numbers the cooldown tests compute
                // from.
                GameRig.SetField(ability, "m_iCoolDown", 30);
                GameRig.SetField(ability, "m_fAbilityEffect", 10f);

                // A copy of the Fighter asset, so the new name and prefab id leave the loaded
                // asset unchanged.
                HeroTemplateAsset template = UnityEngine.Object.Instantiate(Resources.Load<HeroTemplateAsset>("Heroes/Fighter"));
                template.Generate();
                GameRig.SetField(template, "m_debugName", a_heroName);
                GameRig.SetField(template, "m_abilityPrefabID", 0);
                m_objects.Add(template);
                HeroInstance hero = new HeroInstance(template, Client.HeroDataInstances.Count);
                // What HeroInstance.InitHeroAbility does with the ability prefab it instantiates.
                GameRig.SetField(hero, "m_ability", ability);
                ability.Init(hero, template.TID);
                return Add(hero);
            }

            private HeroAbilityTemplate Add(HeroInstance a_hero)
            {
                // The ability's object is tracked for Dispose; the zero-length frame then passes
                // without moving any timer.
                Track(a_hero.HeroAbility.gameObject);
                Client.AddHeroInstance(a_hero);
                EngineLoop.RunFrame(0f);
                return a_hero.HeroAbility;
            }

            /// <summary>
            /// Makes a_hero the hero on screen, with a visual that runs game actions.
            /// </summary>
            public void MakeCurrentHero(HeroInstance a_hero)
            {
                GameObject visualObject = Track(new GameObject("HeroVisual"));
                HeroVisual visual = visualObject.AddComponent<HeroVisual>();
                GameRig.SetField(visual, "m_gameActionBehavior", visualObject.AddComponent<GameActionBehavior>());
                GameRig.SetField(a_hero, "m_heroVisual", visual);
                // The current hero is set directly, without any selection flow.
                GameRig.SetField(Game, "m_currentHero", a_hero);
                EngineLoop.RunFrame(0f);
            }

            /// <summary>
            /// The feast hall as the scene holds it, with the shipped progression GameClient
            /// loads: two upgrade spells, two table ranks, one rank of all other furniture, and
            /// per-level bonuses.
            /// </summary>
            public FeastHall CreateFeastHall()
            {
                // Each call instantiates a new progression copy and installs it on the client, so
                // a later hall reads a fresh progression.
                FeastHallProgression progression = UnityEngine.Object.Instantiate(Resources.Load<FeastHallProgression>("Progression/FeastHallProgression"));
                Track(progression.gameObject);
                GameRig.SetField(Client, "<FeastHallProgression>k__BackingField", progression);

                GameObject ui = Track(new GameObject("FeastHallUI"));
                GameObject canvas = new GameObject("Canvas");
                canvas.transform.SetParent(ui.transform);
                canvas.AddComponent<Canvas>();
                GameObject hallObject = new GameObject("FeastHall");
                hallObject.transform.SetParent(ui.transform);
                // The hall and the canvas are siblings under one tracked root, so destroying the
                // root removes both.
                UIManager uiManager = hallObject.AddComponent<UIManager>();
                // The UI manager's Canvas property is filled by writing its storage directly.
                GameRig.SetField(uiManager, "<Canvas>k__BackingField", canvas.GetComponent<Canvas>());
                FeastHall hall = hallObject.AddComponent<FeastHall>();
                hall.m_uiManager = uiManager;
                EngineLoop.RunFrame(0f);
                return hall;
            }

            /// <summary>
            /// The cauldron tab of the feast hall screen, and the cauldron the hall shows.
            /// </summary>
            public CauldronView CreateCauldronView(FeastHall a_hall)
            {
                GameObject cauldron = Track(new GameObject("Cauldron"));
                CauldronBehaviour behaviour = cauldron.AddComponent<CauldronBehaviour>();
                behaviour.m_animator = cauldron.AddComponent<Animator>();
                // The hall's cauldron object is set by reflection.
                GameRig.SetField(a_hall, "m_feastHallCauldronObj", cauldron);

                GameObject tab = Track(new GameObject("CauldronTab"));
                CauldronView view = tab.AddComponent<CauldronView>();
                // Child objects are not tracked; they are destroyed with the tab.
                GameRig.SetField(view, "m_noItemPanel", Child(tab, "NoItems"));
                GameRig.SetField(view, "m_addAllToggle", Child(tab, "AddAll"));
                GameRig.SetField(view, "m_addOneToggle", Child(tab, "AddOne"));
                GameRig.SetField(view, "m_dpsFXObject", Child(tab, "DPSFX"));
                GameRig.SetField(view, "m_dpsText", Child(tab, "DPS").AddComponent<LocalizedText>());
                GameRig.SetField(view, "m_experienceBar", Child(tab, "Experience").AddComponent<LocalizedText>());
                GameRig.SetField(view, "m_fillBar", Child(tab, "Fill").AddComponent<UnityEngine.UI.Image>());
                GameRig.SetField(view, "m_itemTossAnchorPoint", Child(tab, "TossStart").transform);
                GameRig.SetField(view, "m_itemTossEndAnchorPoint", Child(tab, "TossEnd").transform);
                // These two Game members are set before the start-up frame of the view.
                Game.m_numericAbbreviator = new NumericAbbreviator();
                Game.Combat = new CombatManager();
                EngineLoop.RunFrame(0f);
                return view;
            }

            private static GameObject Child(GameObject a_parent, string a_name)
            {
                GameObject child = new GameObject(a_name);
                child.transform.SetParent(a_parent.transform);
                return child;
            }

            /// <summary>
            /// One frame of the running game: the engine frame, then the world tick and the
            /// effect update of Game.TickWorld.
            /// </summary>
            public void Tick(float a_deltaTime, int a_frames = 1)
            {
                for (int i = 0; i < a_frames; i++)
                {
                    // RunFrame comes first, and Time.deltaTime is read after it, so the world tick
                    // gets the delta of the frame just run.
                    EngineLoop.RunFrame(a_deltaTime);
                    // The world tick is skipped when nothing has subscribed.
                    if (Game.OnTickWorldEvent != null)
                    {
                        Game.OnTickWorldEvent(Time.deltaTime);
                    }
                    // Effects update last, after the world tick of the same frame.
                    Singleton<EffectManager>.Instance().Update();
                }
            }

            public void Dispose()
            {
                // Effects are expired while the stats container is still set, so any stat work
                // they do on expiry has a container to act on.
                Singleton<EffectManager>.Instance().ExpireAll();
                Singleton<EffectManager>.DestroyInstance(Singleton<EffectManager>.Instance());
                // The static references are cleared so the next World starts without the previous
                // Game or hall.
                Game.instance = null;
                FeastHall.m_instance = null;
                Leftovers.EndCoreManagers();
                foreach (UnityEngine.Object o in m_objects)
                {
                    UnityEngine.Object.DestroyImmediate(o);
                }
                // The container is cleared only after every tracked object has been destroyed.
                GlobalStats.SetStatsContainer(null);
                if (m_ownsAssetFactory)
                {
                    AssetFactory factory = AssetFactory.Instance();
                    Singleton<AssetFactory>.DestroyInstance(factory);
                    // The factory's game object is destroyed after its singleton registration is
                    // dropped.
                    UnityEngine.Object.DestroyImmediate(factory.gameObject);
                }
            }
        }
    }
}
