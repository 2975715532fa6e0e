/*
 * Singleton that maps a loot entry's key to an item creator from the store's item factory. It uses
 * that creator to build the item, check availability and matching, and supply a display name and
 * icon. Keys that parse as an integer are matched against creator IDs, and other keys against
 * creator names. Display name, icon and create parameters are virtual hooks. The base versions
 * give a null name and a null icon with IconInfo.None.
 */
using UnityEngine;
using System;

namespace Platform.LootTables
{
	public class LootCreator : Singleton<LootCreator>
	{
		public enum IconInfo
		{
			None,
			MustDestroy
		}

		public object Create(LootEntryItem a_loot)
		{
			Factory.ICreator creator = FindCreator(a_loot);
			if (creator != null)
			{
				Factory.ICreator.CreateParams createParams = BuildCreateParams(a_loot);
				return creator.Create(createParams);
			}

			return null;
		}

		public LocalizationText GetDisplayName(LootEntryItem a_loot)
		{
			return GetDisplayName(a_loot.Key);
		}

		public LocalizationText GetDisplayName(string a_lootKey)
		{
			Factory.ICreator creator = FindCreator(a_lootKey);
			if (creator == null)
				return null;

			return GetDisplayName(creator);
		}

		public virtual bool IsAvailable(LootEntryItem a_loot)
		{
			return FindCreator(a_loot) != null;
		}

		public void LoadLootIcon(LootEntryItem a_loot, Action<Texture, IconInfo> OnIconLoaded)
		{
			LoadLootIcon(a_loot.Key, OnIconLoaded);
		}

		public void LoadLootIcon(string a_lootKey, Action<Texture, IconInfo> OnIconLoaded)
		{
			Factory.ICreator creator = FindCreator(a_lootKey);
			if (creator == null)
			{
				if (OnIconLoaded != null)
				{
					OnIconLoaded(null, IconInfo.None);
				}

				return;
			}

			LoadLootIcon(creator, OnIconLoaded);
		}

		public virtual bool Matches(LootEntryItem a_lhs, LootEntryItem a_rhs)
		{
			if (a_lhs == null || a_rhs == null)
				return false;

			// Same creator and same quantity, so a TID entry and a SKU entry for one item can
			// match. Two entries that both resolve to no creator also match when their quantities
			// are equal.
			if (FindCreator(a_lhs) == FindCreator(a_rhs) && a_lhs.Quantity == a_rhs.Quantity)
				return true;

			return false;
		}

		protected Factory.ICreator FindCreator(LootEntryItem a_loot)
		{
			// A null entry or an empty key resolves to no creator.
			if (a_loot == null || string.IsNullOrEmpty(a_loot.Key))
				return null;

			return FindCreator(a_loot.Key);
		}

		protected Factory.ICreator FindCreator(string a_lootKey)
		{
			int templateID = 0;
			// For example, key "42" is looked up only by ID 42 and key "coins" only by name. A
			// numeric name is therefore never found by name.
			if (Int32.TryParse(a_lootKey, out templateID))
			{
				return Store.Manager.ItemFactory.AllCreators.Find(a_creator => (int)a_creator.ID == templateID);
			}

			return Store.Manager.ItemFactory.AllCreators.Find(a_creator => a_creator.Name == a_lootKey);
		}

		protected virtual Factory.ICreator.CreateParams BuildCreateParams(LootEntryItem a_loot)
		{
			// Passes only the entry's quantity to the creator.
			return new Store.Creator.StoreCreateParams(a_loot.Quantity);
		}

		protected virtual LocalizationText GetDisplayName(Factory.ICreator a_creator)
		{
			return null;
		}

		protected virtual void LoadLootIcon(Factory.ICreator a_creator, Action<Texture, IconInfo> OnIconLoaded)
		{
			if (OnIconLoaded != null)
			{
				OnIconLoaded(null, IconInfo.None);
			}
		}
	}
}
