using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	public class PetsTests : IDisposable
	{
		private readonly GameObject m_gameObject;
		private readonly List<GameObject> m_created = new List<GameObject>();

		public PetsTests()
		{
			// The game as far as pets reach it: its combat, and the global stats loaded from the game's stats asset.
			m_gameObject = new GameObject("Game");
			m_gameObject.SetActive(false);
			Game.instance = m_gameObject.AddComponent<Game>();
			Game.instance.Combat = new CombatManager();
			GlobalStats.SetStatsContainer(Resources.Load<StatsContainer>("Stats/GlobalStats").Clone());
		}

		public void Dispose()
		{
			foreach (GameObject created in m_created)
			{
				UnityEngine.Object.DestroyImmediate(created);
			}
			GlobalStats.SetStatsContainer(null);
			Game.instance = null;
			UnityEngine.Object.DestroyImmediate(m_gameObject);
		}

		[Fact]
		public void TheGoldTalentAddsItsBonusOnceWhileEnabledAndTakesItBackWhenDisabled()
		{
			// The shipped pet's visual, as the pool makes it for PetInstance, with its level 1 talent of 10% gold.
			GameObject pet = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Pets/GoldPetVisual"));
			m_created.Add(pet);
			PetTalentGlobalGoldBonus talent = pet.GetComponent<PetTalentGlobalGoldBonus>();
			int modified = 0;
			Game.instance.Combat.OnEnemyModified += () => ++modified;
			Stat<double> goldBoost = GlobalStats.GetStat<double>("GoldBoostFromPet");

			GameRig.RunFrames(2);
			Assert.True(talent.IsActive);
			Assert.Equal(10.0, goldBoost.Value);
			Assert.Equal("10", talent.GetDescriptionValue());
			Assert.Equal(1, modified);

			// Another pet's bonus on the same stat stays when this one is taken away.
			goldBoost.Set(goldBoost.Value + 5);
			pet.SetActive(false);
			Assert.False(talent.IsActive);
			Assert.Equal(5.0, goldBoost.Value);

			pet.SetActive(true);
			EngineLoop.RunFrame(0.02f);
			Assert.Equal(15.0, goldBoost.Value);
			Assert.Equal(3, modified);
		}
	}
}
