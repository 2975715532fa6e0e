/*
 * Loot entry that yields a concrete item, named by a subclass-defined Key and a quantity.
 * Creation, display name, icon loading and availability are delegated to the LootCreator
 * singleton. The copy constructor carries over the quantity and icon, for the weight-scaled copies
 * that WeightedList makes.
 */
using System;
using UnityEngine;

namespace Platform.LootTables
{
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public abstract class LootEntryItem : LootEntry
	{
		[UnityEngine.SerializeField]
		[UnityEngine.Tooltip("Quantity of item received if chosen.")]
		private int m_quantity = 1;
		[UnityEngine.SerializeField]
		[UnityEngine.Tooltip("Icon used for display purposes for this loot that should take quantity into account (so, for example, 100 Coins looks different from 50 Coins).")]
		private UnityEngine.Texture m_displayIcon;

		public abstract string Key { get; }

		public LootEntryItem() { }
		public LootEntryItem(LootEntryItem a_copy, float a_weight) : base(a_copy, a_weight)
		{
			m_quantity = a_copy.m_quantity;
			m_displayIcon = a_copy.m_displayIcon;
		}

		public int Quantity
		{
			get { return m_quantity; }
		}

		public LocalizationText DisplayName
		{
			get { return LootCreator.Instance().GetDisplayName(this); }
		}

		public Texture DisplayIcon
		{
			get { return m_displayIcon; }
		}

		public object Create()
		{
			// A quantity of zero or less produces nothing and never reaches the creator.
			if (Quantity <= 0)
				return null;

			return LootCreator.Instance().Create(this);
		}

		public override bool IsAvailable()
		{
			if (!base.IsAvailable())
				return false;

			// An entry without a key stays available with no creator lookup. Create still returns
			// null for it, because FindCreator rejects empty keys.
			return string.IsNullOrEmpty(Key) || LootCreator.Instance().IsAvailable(this);
		}

		public void LoadLootIcon(Action<Texture, LootCreator.IconInfo> OnIconLoaded)
		{
			LootCreator.Instance().LoadLootIcon(this, OnIconLoaded);
		}
	}
}
