/*
 * Loot entry that refers to another LootTable asset and exposes that table's entries as nested, so
 * rolls descend into it. It is available only when the referenced table's own requirements pass
 * and this entry's own checks pass.
 */
using System;
using System.Collections.Generic;

namespace Platform.LootTables
{
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class LootEntryTable : LootEntry, IWeightedDataNested
	{
		[UnityEngine.SerializeField]
		[UnityEngine.Tooltip("Nested loot table.")]
		private LootTable m_table;

		public ICollection<WeightedList.Entry> NestedEntries
		{
			get { return (m_table != null) ? m_table.NestedEntries : null; }
		}

		public LootTable Table
		{
			get { return m_table; }
		}

		public override bool IsAvailable()
		{
			if (m_table != null)
			{
				if (!m_table.IsAvailable())
					return false;
			}

			return base.IsAvailable();
		}
	}
}
