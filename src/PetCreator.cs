/*
 * Sells a pet as an inventory item: it reuses ItemCreator's lazy item lookup and the same grant,
 * then also unlocks the pet identified by the item's TID.
 */
using Newtonsoft.Json;
using Platform.Logging;
using UnityEngine;

public class PetCreator : ItemCreator
{
    private const string SUBSYSTEM = "PetCreator";

    public override object CreateProduct(StoreCreateParams a_params)
    {
        Init();

        if (a_params.Quantity <= 0)
        {
            Logger.LogError(SUBSYSTEM, "Quantity == 0");
            return null;
        }

        if (m_item == null)
        {
            Logger.LogError(SUBSYSTEM, "m_item is null");
            return null;
        }

        Accounting.Ledger.Reason reason = Accounting.Ledger.Reason.Purchase;
        string transRefNum = GetTransRefNumFromParameters(a_params.CustomFields);

        // If no transac ref num, use reward. Should never get to this point if no transac id
        if (string.IsNullOrEmpty(transRefNum))
        {
            reason = Accounting.Ledger.Reason.Reward;
        }

        // Add an item
        InventoryManager.AddItem(m_item, a_params.Quantity, true, new Accounting.PurchaseInfo(reason)
        {
            gameDetails = "Item purchase",
            transactionReferenceNumber = transRefNum,
            templateId = m_itemTID,
        });

        // Unlock the pet.
        PetManager.Instance.UnlockPet(m_item.TID);

        return m_item;
    }

    private void UpdateName()
    {
        // Needs m_item already loaded, since Init is not called here; an item named Cat gives the
        // name KI-EVER-PET-Cat-0.
        string newName = string.Format("KI-EVER-PET-{0}-0", m_item.Name);
        Name = newName;
    }
}
