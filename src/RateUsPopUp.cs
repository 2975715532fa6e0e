/*
 * Shows a singleton rating prompt under a given parent and drives the game state machine's modal
 * state: Create posts MODAL_POPUP and Destroy reports the popup closed. Choosing yes counts the
 * acceptance and opens the store page before closing; choosing no or pressing back just closes it.
 */
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using Logger = Platform.Logging.Logger;

public class RateUsPopUp : MonoBehaviour
{
   private const int RATE_US_POPUP_TID = 1657722063;

   protected static RateUsPopUp m_instance;

   /// <summary>
   /// Reuses the existing instance but moves it under the new parent on every call.
   /// </summary>
   public static void Create(Transform parent)
   {
      if ( m_instance == null )
      {
         m_instance = AssetFactory.Instance().InstantiateComponent<RateUsPopUp>(RATE_US_POPUP_TID);
      }

      EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), parent);

      if( Game.instance )
      {
         Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP);
      }
   }

   public static void Destroy()
   {
      if ( m_instance != null )
      {
         Destroy(m_instance.gameObject);
      }

      if( Game.instance )
      {
         Game.instance.ModalPopupClosed();
      }
   }

   public void OnClickNo()
   {
      Destroy();
   }

   /// <summary>
   /// A store failure is only logged, so the popup closes and the count stays incremented either
   /// way.
   /// </summary>
   public void OnClickedYes()
   {
      GlobalStats.RateMyAppYesCount.Add( 1 );

      try
      {
         NativeStore.Open("com.SelnoDex.Ever", null);
      }
      catch (System.Exception e)
      {
         Logger.LogError("STORE", e.Message);
      }

      Destroy();
   }

   /// <summary>
   /// Marks the back-button event as handled when its data is present.
   /// </summary>
   private void OnBackButton( EventParticipant a_participant, ClickerEvents a_event)
   {
      if ( a_participant.GetDataByType<BackButtonEventData>() != null )
         a_participant.GetDataByType<BackButtonEventData>().Complete = true;

      Destroy();
   }

   private void Start()
   {
      if ( MonoSingleton<GameClient>.HasInstance )
      {
         MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(
            ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP,
            OnBackButton);
      }
   }

   private void OnDestroy()
   {
      if ( MonoSingleton<GameClient>.HasInstance )
      {
         MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(
            ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP,
            OnBackButton);
      }
   }
}
