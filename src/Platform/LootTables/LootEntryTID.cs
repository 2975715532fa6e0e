/*
 * Loot item keyed by an integer template ID, whose decimal text is the Key so that LootCreator
 * finds its creator by ID.
 */
using System;
using UnityEngine;

namespace Platform.LootTables
{
	[Serializable]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public class LootEntryTID : LootEntryItem
	{
		[TemplateIDField(typeof(TemplateObject), "Tid", "Template ID of the loot item.", typeof(TemplateID))]
		[UnityEngine.SerializeField]
		private int m_tid;

		public LootEntryTID() { }
		public LootEntryTID(LootEntryTID a_copy, float a_weight) : base(a_copy, a_weight)
		{
			m_tid = a_copy.m_tid;
		}

		public override string Key
		{
			get { return m_tid.ToString(); }
		}

		public override string ToString()
		{
			// The template is loaded only to name it. For example, a ScriptableObject named Sword
			// with ID 12 and quantity 3 prints "Sword [12] (3)". A missing asset, or an asset of
			// any other type, falls through to the missing-template text.
			UnityEngine.Object loadedTid = AssetFactory.Instance().LoadAsset<UnityEngine.Object>(m_tid);
			if (loadedTid != null)
			{
				if (loadedTid is ScriptableObject)
				{
					return string.Format("{0} [{1}] ({2})", (loadedTid as ScriptableObject).name, m_tid, Quantity);
				}
				else if (loadedTid is GameObject)
				{
					return string.Format("{0} [{1}] ({2})", (loadedTid as GameObject).name, m_tid, Quantity);
				}
			}

			return string.Format("<Missing Template> [{0}] ({1})", m_tid, Quantity);
		}
	}
}
