/*
 * A serializable template that holds a list of item assets and exposes that same list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GlobalItemListAsset : TemplateObject
{
	[SerializeField] List<ItemAsset> m_itemObjList = new List<ItemAsset>();
	public List<ItemAsset> ItemList { get { return m_itemObjList; } }
}
