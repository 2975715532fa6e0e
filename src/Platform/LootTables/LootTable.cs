/*
 * ScriptableObject asset holding a requirement list and a weighted list of loot entries. Roll
 * flattens the nested entries into weight-scaled copies of the leaves and picks one. The result is
 * cast to LootEntryItem, which assumes every leaf entry is an item entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Platform.LootTables
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	[CreateAssetMenu(menuName = "ScriptableObjects/Loot Table")]
	public class LootTable : ScriptableObject, IWeightedDataNested
	{
		[SerializeField]
		[Tooltip("Requirements for the loot table to be available.")]
		private RequirementList m_requirements = new RequirementList();
		[SerializeField]
		[Tooltip("Loot table definition.")]
		private WeightedList m_table = new WeightedList(typeof(LootEntry));

		public ICollection<WeightedList.Entry> NestedEntries
		{
			get { return m_table.Entries; }
		}

		public bool IsAvailable()
		{
			if (m_requirements != null && !m_requirements.TestRequirement(null))
				return false;

			return true;
		}

		public LootEntryItem Roll()
		{
			// Returns null when no entry is available.
			return (LootEntryItem)m_table.Roll();
		}
	}
}
