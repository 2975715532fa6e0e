/*
 * Shows how long the boss timer stays frozen and plays an FX object for that time. Show runs from
 * Start: it activates the view, requests the FX from the pool and subscribes to pause expiry, boss
 * win or loss, and time-gate completion. Update writes the remaining pause every frame. Any of
 * those events, or OnDestroy while the combat timer exists, runs CleanUp, which removes the FX and
 * every subscription but leaves the view object in place.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreezeTimerView : MonoBehaviour
{
	#region UI
		[SerializeField] protected Text m_timeText;
		/// <summary>
		/// Template id requested from the pool manager in Show.
		/// </summary>
		[SerializeField] [TemplateIDField(typeof(GameObject), "Freeze Timer FX Prefab", "FX to play while the timer is frozen")] protected int m_timerFXPrefabID;
	#endregion UI
	#region Pointers
		private GameObject m_timerFx;
	#endregion Pointers
	#region Called_from_Unity
		// ------------------------------------------------------------
		private void Start()
		{
			Show();
		} //Start

		// ------------------------------------------------------------
		private void Update()
		{
			// Skips the frame when no text is assigned or combat has no timer.
			if (m_timeText == null || Game.instance.Combat.Timer == null)
			{
				return;
			}

			m_timeText.text = EverUIUtils.FormatTime(Game.instance.Combat.Timer.PauseRemaining);
		} //Update

		// ------------------------------------------------------------
		private void OnDestroy()
		{
			// CleanUp reads Combat without checking it, so it runs only when the game and combat
			// exist, and this method also requires a timer.
			if(null == Game.instance){return;}
			if(null == Game.instance.Combat){return;}
			if(null == Game.instance.Combat.Timer){return;}

			CleanUp();
		} //OnDestroy
	#endregion Called_from_Unity
	#region Developer
		public void Show()
		{
			gameObject.SetActive(true);

			// The FX goes under this view's parent at its position, so it is a sibling rather than
			// a child.
			m_timerFx = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_timerFXPrefabID,
				transform.parent, transform.position);

			// Each subscription here has a matching removal in CleanUp.
			Game.instance.Combat.Timer.BossPauseExpiredEvent += BossPauseExpiredHandler;
			Game.instance.Combat.OnWinBossFight += WinBossFightHandler;
			Game.instance.Combat.OnLoseBossFight += LoseBossFightHandler;
			Game.instance.Combat.OnTimeGateFinished += TimeGateFinishedHandler;
		} //Show

		// ------------------------------------------------------------
		protected void BossPauseExpiredHandler()
		{
			CleanUp();
		} //BossPauseExpiredHandler

		// ------------------------------------------------------------
		private void CleanUp()
		{
			Destroy(m_timerFx);

			// The timer can be null when CleanUp is reached through a combat event; removing a
			// handler that is already gone does nothing, so running CleanUp twice is harmless.
			if(Game.instance.Combat.Timer != null)
			{
				Game.instance.Combat.Timer.BossPauseExpiredEvent -= BossPauseExpiredHandler;
			}

			Game.instance.Combat.OnWinBossFight -= WinBossFightHandler;
			Game.instance.Combat.OnLoseBossFight -= LoseBossFightHandler;
			Game.instance.Combat.OnTimeGateFinished -= TimeGateFinishedHandler;
		} //CleanUp

		// ------------------------------------------------------------
		private void TimeGateFinishedHandler(TimeGateInstance a_timeGate)
		{
			CleanUp();
		} //TimeGateFinishedHandler

		// ------------------------------------------------------------
		private void WinBossFightHandler()
		{
			CleanUp();
		} //WinBossFightHandler

		// ------------------------------------------------------------
		private void LoseBossFightHandler()
		{
			CleanUp();
		} //LoseBossFightHandler
	#endregion Developer
} //clas
