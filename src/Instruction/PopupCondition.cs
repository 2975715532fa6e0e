/*
 * Defines the hooks a popup uses to decide when to close or cancel, plus two serializable
 * conditions. Close conditions start only once every one reports CanConditionStart; after Start
 * they are polled through IsSatisfied and unhooked by Cleanup when the popup closes. The base
 * class can start at once and is always satisfied. TimerCondition measures scaled game time since
 * Start; ButtonPressedCondition listens for clicks on buttons whose names contain a watched
 * substring.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Instruction
{
	public abstract class PopupCondition
	{
		public virtual bool CanConditionStart()
		{
			return true;
		}

		public virtual void Start()
		{
		}

		public virtual bool IsSatisfied()
		{
			return true;
		}

		public virtual void Cleanup()
		{

		}
	}

	#region conditions
	[Serializable]
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public class TimerCondition : PopupCondition
	{
		public TimerCondition()
			: base()
		{

		}

		public float m_time;
		private float m_startTime;

		public override void Start()
		{
			m_startTime = Time.time;
		}

		/// <summary>
		/// Strictly greater: with m_time 2 and Start at 10.0, it becomes true only once Time.time
		/// passes 12.0.
		/// </summary>
		public override bool IsSatisfied()
		{
			return (Time.time - m_startTime) > m_time;
		}
	}

	[Serializable]
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public class ButtonPressedCondition : PopupCondition
	{
		public List<string> m_buttonNames = new List<string>();
		public bool m_lockOtherButtons;
		protected List<UnityEngine.UI.Button> m_buttons = new List<UnityEngine.UI.Button>();
		protected bool m_buttonHit;

		public ButtonPressedCondition()
			: base()
		{

		}

		/// <summary>
		/// Each watched name must be a substring of at least one active button in the scene; an
		/// empty list can start at once.
		/// </summary>
		public override bool CanConditionStart()
		{
			var buttons = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>();
		    foreach (var name in m_buttonNames)
		    {
		        if (Array.Find(buttons, button => (button.name.IndexOf(name) != -1)) == null)
		            return false;
		    }
			return true;
		}

		public override void Start()
		{
			// Hooks every button whose name contains any watched name, so one name can hook
			// several buttons.
			foreach (UnityEngine.UI.Button button in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>())
			{
				if (m_buttonNames.Find(watchedButtonName => (button.name.IndexOf(watchedButtonName) != -1)) != null)
				{
					AddButton(button);
				}
			}
		}

		public override bool IsSatisfied()
		{
			return m_buttonHit;
		}

		/// <summary>
		/// Buttons destroyed since Start are skipped; resetting m_buttonHit lets the condition
		/// start fresh again.
		/// </summary>
		public override void Cleanup()
		{
			foreach (var button in m_buttons)
			{
				if (!button)
					continue;
				button.onClick.RemoveListener(OnButtonClicked);
			}
			m_buttons.Clear();
			m_buttonHit = false;
		}

		public void OnButtonClicked()
		{
			OnButtonHit(true);
		}

		protected virtual void OnButtonHit(bool a_pressed)
		{
			if (a_pressed)
			{
				m_buttonHit = true;
			}
		}

		protected virtual void AddButton(UnityEngine.UI.Button a_button)
		{
			m_buttons.Add(a_button);
			// The button component is forced enabled, so a watched button can be clicked.
			a_button.enabled = true;

			if (a_button.onClick != null)
			{
				a_button.onClick.AddListener(OnButtonClicked);
			}
		}
	}
	#endregion
}
