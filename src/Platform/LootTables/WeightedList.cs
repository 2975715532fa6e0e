/*
 * Serializable list of weighted entries, possibly nested, that picks one leaf at random in
 * proportion to weight. Roll first flattens the tree. At each level only available entries count,
 * and a nested entry's share is spread over its available children as rescaled copies of the
 * leaves. A static validator, installed for the life of a Validator, adds an extra availability
 * test for every entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Platform.LootTables
{
	[Serializable]
	public class WeightedList
	{
		[Serializable]
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public class Entry
		{
			[UnityEngine.SerializeField]
			[UnityEngine.Tooltip("Weighted chance of this entry being selected.")]
			private float m_weight = 0.0f;

			public Entry(float a_weight = 0.0f)
			{
				m_weight = a_weight;
			}

			public float Weight
			{
				get { return m_weight; }
			}

			public virtual bool IsAvailable()
			{
				// An entry with zero or negative weight is never available.
				if (Weight <= 0.0f)
					return false;

				if (IsValidData != null && !IsValidData(this))
					return false;

				IWeightedDataNested nested = this as IWeightedDataNested;
				// A branch is available only if at least one child is, checked recursively down
				// the tree.
				if (nested != null)
				{
					ICollection<Entry> nestedEntries = nested.NestedEntries;
					if (nestedEntries.IsNullOrEmpty())
						return false;

					foreach (Entry entry in nestedEntries)
					{
						if (entry.IsAvailable())
							return true;
					}

					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Installs the shared validator until it is disposed, so it is meant for a using block.
		/// Only one validator is active at a time, and a new one replaces the last.
		/// </summary>
		public class Validator : IDisposable
		{
			public Validator(WeightedDataValidator IsValid)
			{
				IsValidData = IsValid;
			}

			public void Dispose()
			{
				IsValidData = null;
			}
		}

		public delegate bool WeightedDataValidator(Entry a_data);

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		[UnityEngine.SerializeField]
		[UnityEngine.Tooltip("Weighted list data.")]
		private SerializedList m_list = new SerializedList(typeof(Entry));
		private List<Entry> m_flatList = new List<Entry>();

		private static WeightedDataValidator IsValidData = null;

		public WeightedList() { }
		public WeightedList(Type a_entryType)
		{
			// Entry itself is rejected too, since a type is not a subclass of itself.
			if (!a_entryType.IsSubclassOf(typeof(Entry)))
				throw new ArgumentException(string.Format("{0} must be derived from WeightedList.Entry", a_entryType.Name));

			m_list.SetListType(a_entryType);
		}

		public ReadOnlyCollection<Entry> Entries
		{
			get { return m_list.AsReadOnly<Entry>(); }
		}

		public void Add(Entry a_data)
		{
			m_list.Add(a_data);
		}

		public void Clear()
		{
			m_list.Clear();
		}

		public Entry Roll()
		{
			// The flat list is reused and rebuilt on each roll, so availability changes take
			// effect on the next roll.
			m_flatList.Clear();

			FlattenList(Entries, ref m_flatList);

			if (m_flatList.IsNullOrEmpty())
				return null;

			float total = m_flatList.Sum(a_entry => a_entry.Weight);
			// For example, with weights 1 and 3 the total is 4 and r falls in [0, 4). If r is
			// below 1 the first entry is picked; otherwise r minus 1 is below 3 and the second is
			// picked.
			float r = (float)sm_random.NextDouble() * total;
			foreach (Entry entry in m_flatList)
			{
				if (r < entry.Weight)
					return entry;

				r -= entry.Weight;
			}

			// Reached only if float rounding leaves r at or past the last weight.
			return null;
		}

		private static float ComputeAvailableWeight(ICollection<Entry> a_entries, out List<Entry> a_available)
		{
			a_available = null;

			if (a_entries.IsNullOrEmpty())
				return 0;

			float total = 0.0f;
			foreach (Entry entry in a_entries)
			{
				if (!entry.IsAvailable())
					continue;

				// Allocated lazily, so a level with no available entries leaves a_available null.
				if (a_available == null)
					a_available = new List<Entry>(a_entries.Count);

				a_available.Add(entry);
				total += entry.Weight;
			}

			return total;
		}

		private static void FlattenList(ICollection<Entry> a_entries, ref List<Entry> a_flatList, float a_scale = -1.0f)
		{
			if (a_flatList == null)
			{
				throw new ArgumentException("a_flatList cannot be null");
			}

			if (a_entries.IsNullOrEmpty())
				return;

			List<Entry> available = null;
			float availableWeight = ComputeAvailableWeight(a_entries, out available);

			if (available.IsNullOrEmpty())
				return;

			// At the top level the scale equals the level's own total, so top-level leaves keep
			// their weights.
			if (a_scale < 0.0f)
				a_scale = availableWeight;

			foreach (Entry entry in available)
			{
				// For example, a branch of weight 6 whose available children weigh 1 and 2 (total
				// 3) gives them 1*6/3 = 2 and 2*6/3 = 4. The branch's 6 is kept in the flat list.
				float scaledWeight = entry.Weight * a_scale / availableWeight;

				IWeightedDataNested nested = entry as IWeightedDataNested;
				if (nested == null)
				{
					// Each leaf type needs a public (own type, float) constructor. The copy
					// carries the scaled weight, and the stored entry keeps its own weight.
					Entry scaledCopy = (Entry)Activator.CreateInstance(entry.GetType(), entry, scaledWeight);
					a_flatList.Add(scaledCopy);
				}
				else
				{
					FlattenList(nested.NestedEntries, ref a_flatList, scaledWeight);
				}
			}
		}

		/// <summary>
		/// One generator, shared by every list and created once.
		/// </summary>
		private static System.Random sm_random = new System.Random();
	}
}
