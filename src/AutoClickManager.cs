/*
 * Runs timed automatic attacks. Each clicker goes to a plain or a crit tracker, chosen when it is
 * added. Each tracker keeps its clickers sorted by interval and runs one coroutine on the
 * singleton that fires its attack event at the shortest interval. Ids come from one static
 * counter, so callers can cancel or query by id alone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Platform.Utility;

public class AutoClickManager : Platform.Utility.MonoSingleton<AutoClickManager>
{
	/// <summary>
	/// OnCreateInstance replaces both trackers with ones wired to the combat auto attack and auto
	/// crit attack.
	/// </summary>
	private AutoClickTracker m_autoClickTracker = new AutoClickTracker();
	private AutoClickTracker m_autoCritClickTracker = new AutoClickTracker();

	protected override bool DestroyGameObjectOnQuit
	{
		get { return true; }
	}

	public bool GetSingletonDestroyOnLoad()
	{
		return false;
	}

	public HideFlags GetSingletonHideFlags()
	{
		return HideFlags.DontSave;
	}

	protected void OnCreateInstance()
	{
		m_autoClickTracker = new AutoClickTracker { AutoClickEvent = Game.instance.Combat.AutoAttack };
		m_autoCritClickTracker = new AutoClickTracker { AutoClickEvent = Game.instance.Combat.AutoCritAttack };
	}

	public uint AddClicker(float a_interval, bool a_enforceCrits, Action a_startClickHandler)
	{
		if (a_enforceCrits)
		{
			return m_autoCritClickTracker.AddClicker(a_interval, a_startClickHandler);
		}

		return m_autoClickTracker.AddClicker(a_interval, a_startClickHandler);
	}

	public void CancelClicker(uint a_clickerID)
	{
		// Ids come from one counter shared by both trackers and do not repeat, so the normal tracker is
		// tried first and the crit one only if nothing was removed there.
		if (!m_autoClickTracker.CancelClicker(a_clickerID))
		{
			m_autoCritClickTracker.CancelClicker(a_clickerID);
		}
	}

	public bool IsClickerActive(uint a_clickerID)
	{
		AutoClickTracker.AutoClicker clicker = FindAutoClicker(a_clickerID);
		if (clicker == null)
			return false;
		// This is true only after Update has run and cleared the clicker's start handler. That
		// happens only while the clicker holds its tracker's shortest interval. A clicker added
		// with a null handler counts as active at once.
		return clicker.ClickStartEvent == null;
	}

	private AutoClickTracker.AutoClicker FindAutoClicker(uint a_clickerID)
	{
		AutoClickTracker.AutoClicker clicker = m_autoClickTracker.FindClicker(a_clickerID);
		if (clicker == null)
			clicker = m_autoCritClickTracker.FindClicker(a_clickerID);
		return clicker;
	}

	IEnumerator AutoClickerCR(AutoClickTracker a_tracker)
	{
		// StartCoroutine runs up to the first yield before AddClicker adds the clicker, so this
		// wait keeps the first Update from seeing an empty list.
		yield return null;

		while (a_tracker.Update())
		{
			// The wait is read after each click, so a newly added faster clicker takes effect from
			// the next wait.
			yield return new WaitForSeconds(a_tracker.WaitForSeconds);
		}
	}

	//used to keep track of auto click intervals in a sorted order
	//so the next auto click can be manual timed and not trigger erratically
	private class AutoClickTracker
	{
		public Action AutoClickEvent;
		public float WaitForSeconds
		{
			get
			{
				if (m_autoClickers.IsNullOrEmpty())
					return 0;
				return m_autoClickers[0].ClickInterval;
			}
		}

		private static uint m_clickerID = 0;

		private Coroutine m_autoClickCoroutine = null;
		private List<AutoClicker> m_autoClickers = new List<AutoClicker>();

		public AutoClicker FindClicker(uint a_clickerID)
		{
			return m_autoClickers.Find(clicker => { return clicker.ID == a_clickerID; });
		}

		public uint AddClicker(float a_interval, Action a_startClickHandler)
		{
			AutoClicker clicker = new AutoClicker { ClickInterval = a_interval, ID = m_clickerID++, ClickStartEvent = a_startClickHandler };
			// A coroutine is started only when the first clicker arrives, replacing any one still
			// held.
			if (m_autoClickers.IsNullOrEmpty())
			{
				if (m_autoClickCoroutine != null)
				{
					MonoSingleton<AutoClickManager>.Instance.StopCoroutine(m_autoClickCoroutine);
				}

				m_autoClickCoroutine = MonoSingleton<AutoClickManager>.Instance.StartCoroutine(MonoSingleton<AutoClickManager>.Instance.AutoClickerCR(this));
			}

			m_autoClickers.Add(clicker);
			// The list is sorted by ascending interval. Adding 2.0 then 0.5 gives [0.5, 2.0], so
			// clicks fire every 0.5 seconds until that clicker is cancelled, then every 2.0.
			m_autoClickers.Sort((a, b) => a.ClickInterval.CompareTo(b.ClickInterval));
			return clicker.ID;
		}

		public bool CancelClicker(uint a_clickerID)
		{
			if (m_autoClickers.IsNullOrEmpty())
				return false;
			return m_autoClickers.RemoveAll(clicker => { return clicker.ID == a_clickerID; }) > 0;
		}

		public bool Update()
		{
			if (m_autoClickers.IsNullOrEmpty())
			{
				// An empty list ends the loop and clears the handle, so the next AddClicker starts
				// a fresh coroutine.
				MonoSingleton<AutoClickManager>.Instance.StopCoroutine(m_autoClickCoroutine);
				m_autoClickCoroutine = null;
				return false;
			}

			//execute our start click handler if one is set
			if ( m_autoClickers[0].ClickStartEvent != null )
			{
				m_autoClickers[0].ClickStartEvent();
				m_autoClickers[0].ClickStartEvent = null;
			}

			AutoClickEvent();
			Game.instance.CheckAttackEffects();
			return true;
		}

		public class AutoClicker
		{
			public Action ClickStartEvent { get; set; }
			public float ClickInterval { get; set; }
			public uint ID { get; set; }
		}
	}
}
