/*
 * Extends the refresh popup with a second, super charge button that has its own arguments, prompt
 * and cost. Its update runs the base checks for the reroll button and then the same checks for the
 * super charge button, so both must be enabled and priced above zero. A charge effect object is
 * hidden when a purchase fails and shown again when the store reports that it has closed.
 */
using System;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class RefreshSuperChargePopupControl : RefreshPopupControl
{
   private const int POPUP_TID = 122306243;

   [SerializeField]
   [Tooltip("Text field containing the super charge prompt for the UI.")]
   private LocalizedText m_superChargeDescription;

   [SerializeField]
   [Tooltip("The super charge button.")]
   private RefreshButton m_superChargeButton = new RefreshButton();

   private LocalizationText m_confirmSuperChargeText;
   [SerializeField]
   protected GameObject m_chargeFX;

   /// <summary>
   /// The super charge button is configured before the base Show because the base call runs the
   /// overridden UpdateUIElements, which would cancel the popup while this button is still
   /// disabled. The store-closed listener added here is removed in OnDestroy.
   /// </summary>
   public void Show(RefreshArgs a_resetArgs, RefreshArgs a_superChargeArgs, System.Action OnCancel)
   {
      m_superChargeButton.Configure( a_superChargeArgs.GetCost, a_superChargeArgs.OnConfirm, a_superChargeArgs.m_overrideCaption );
      m_confirmSuperChargeText = a_superChargeArgs.m_confirmText;

      Show(a_resetArgs, OnCancel);

      MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(
         ClickerEvents.EVENT_ON_STORE_CLOSED,
         OnShopClosed);
   }

   protected override void OnDestroy()
   {
      base.OnDestroy();
      if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
      {
         MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(
            ClickerEvents.EVENT_ON_STORE_CLOSED,
            OnShopClosed);
      }
   }

   public static RefreshSuperChargePopupControl Create( Canvas a_canvasParent )
   {
      return Create<RefreshSuperChargePopupControl>(POPUP_TID, a_canvasParent);
   }

   protected override void UpdateUIElements()
   {
      base.UpdateUIElements();

      if (!m_superChargeButton.Enabled)
      {
         CancelPopup();
         return;
      }

      long superChargeCost = ( m_superChargeButton.GetGemCost == null )? (-1) : m_superChargeButton.GetGemCost();
      if ( superChargeCost <= 0 )
      {
         CancelPopup();
         return;
      }

      RefreshPrompt( m_superChargeDescription, m_confirmSuperChargeText, superChargeCost );
      m_superChargeButton.Refresh();
   }

   private void OnPopupClosed()
   {
      if ( m_chargeFX != null)
      {
         m_chargeFX.SetActive(true);
      }
   }

   public void ClickSuperCharge()
   {
      if ( m_superChargeButton.AttemptPurchase() )
      {
         Destroy();
      }
      else
      {
         NotifyPurchaseFailed();
      }
   }

   /// <summary>
   /// Hides the charge effect before offering the store.
   /// </summary>
   protected override void NotifyPurchaseFailed()
   {
      if ( m_chargeFX != null)
      {
         m_chargeFX.SetActive(false);
      }

      base.NotifyPurchaseFailed();
   }

   private void OnShopClosed(EventParticipant a_participant, ClickerEvents a_event)
   {
      OnPopupClosed();
   }
}
