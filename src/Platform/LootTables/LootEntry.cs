/*
 * Base for every loot entry: adds a requirement list to a weighted entry. The entry is available
 * only when the weighted-entry checks pass and the requirements, tested with a null argument,
 * hold. The copy constructor clones the requirement list so that a copy does not share it with its
 * source.
 */
using System;

namespace Platform.LootTables
{
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public abstract class LootEntry : WeightedList.Entry
	{
		[UnityEngine.SerializeField]
		[UnityEngine.Tooltip("Requirements for the item to be an available selection.")]
		private RequirementList m_requirements = new RequirementList();

		public LootEntry () : base(0.0f) { }
		public LootEntry(LootEntry a_copy, float a_weight) : base(a_weight)
		{
			m_requirements = (RequirementList)a_copy.m_requirements.Clone();
		}

		public override bool IsAvailable()
		{
			if (!base.IsAvailable())
				return false;

			if (m_requirements != null && !m_requirements.TestRequirement(null))
				return false;

			return true;
		}
	}
}
