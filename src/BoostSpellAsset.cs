/*
 * Casting the spell silently adds one item with the configured template ID as a reward and shows a
 * banner for it. It then clears the feast hall's casting flag and reports success.
 */
using UnityEngine;

public class BoostSpellAsset : SpellAsset
{
	[TemplateIDField( typeof(ItemAsset), "Item", "Item" )]
	[SerializeField] private int m_itemTID;
	public int ResultingItemTID { get { return m_itemTID; } }

	public override bool Process()
	{
		// If no item is set or none is found, nothing is granted, but the casting flag is still
		// cleared and true is returned.
		if (m_itemTID != tid.NULL)
		{
			ItemAsset itemAsset = InventoryManager.FindItemByTID(m_itemTID);
			if (itemAsset != null)
			{
				int itemCount = 1;
				bool silent = true;
				Accounting.PurchaseInfo reward = new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward);
				reward.gameDetails = "Cast boost spell";
				InventoryManager.AddItem(itemAsset, itemCount, silent, reward, true);

				Platform.Utility.MonoSingleton<ItemBannerManager>.Instance.ShowGeneric(itemAsset.IconTID, itemAsset.Name, true);
			}
		}

		FeastHall.m_instance.IsCastingSpell = false;

		return true;
	}
}
