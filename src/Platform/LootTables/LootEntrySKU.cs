/*
 * Loot item keyed by a SKU string, which LootCreator matches by creator name unless the string
 * parses as an integer. The copy constructor fits the (entry, weight) form that WeightedList uses
 * for scaled copies.
 */
using System;

namespace Platform.LootTables
{
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class LootEntrySKU : LootEntryItem
	{
		[UnityEngine.SerializeField]
		[UnityEngine.Tooltip("Sku of the loot item.")]
		private string m_sku;

		public LootEntrySKU() { }
		public LootEntrySKU(LootEntrySKU a_copy, float a_weight) : base(a_copy, a_weight)
		{
			m_sku = a_copy.m_sku;
		}

		public override string Key
		{
			get { return m_sku; }
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", m_sku, Quantity);
		}
	}
}
