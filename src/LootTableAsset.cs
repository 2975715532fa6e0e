/*
 * Template asset exposing its serialized list of loot entries through a getter.
 */
using UnityEngine;
using System.Collections.Generic;

public class LootTableAsset : TemplateObject
{
	public List<LootEntry> m_lootEntries;
	
	public List<LootEntry> LootEntries { get { return m_lootEntries; } }
}
