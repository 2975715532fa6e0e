/*
 * Loot entry that groups a nested weighted list. WeightedList treats it as a branch, spreading its
 * weight over the nested entries instead of picking it directly.
 */
using System;
using System.Collections.Generic;

namespace Platform.LootTables
{
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class LootEntryList : LootEntry, IWeightedDataNested
	{
		[UnityEngine.SerializeField]
		[UnityEngine.Tooltip("Nested list of entries.")]
		private WeightedList m_list = new WeightedList(typeof(LootEntry));

		public ICollection<WeightedList.Entry> NestedEntries
		{
			get { return (m_list != null) ? m_list.Entries : null; }
		}
	}
}
