// Stand-in for the Unity engine: the selectable UI controls. Nothing is drawn and no pointer is read;
// the controls raise their events when the pointer events reach them (ExecuteEvents or a direct call).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public partial class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		[SerializeField] SpriteState m_SpriteState;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
		public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

		public virtual bool IsInteractable() { return m_Interactable; }

		/// <summary>Makes this the selected object of the current event system.</summary>
		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, null);
		}

		/// <summary>Called by the event system when another object takes the selection.</summary>
		internal virtual void OnDeselected() { }
	}

	public partial class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		/// <summary>A press runs the onClick listeners when the button is active and interactable.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_OnClick.Invoke();
		}
	}

	public partial class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null)
					m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null)
				{
					m_Group.RegisterToggle(this);
					if (m_IsOn)
						m_Group.NotifyToggleOn(this);
				}
			}
		}

		/// <summary>A change raises onValueChanged; turning on turns the other toggles of the group off, and
		/// the last toggle on in a group stays on.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value); }
		}

		void Set(bool value)
		{
			if (m_IsOn == value)
				return;
			m_IsOn = value;
			if (m_Group != null && IsActive() && (m_IsOn || !m_Group.AnyTogglesOn()))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this);
			}
			onValueChanged.Invoke(m_IsOn);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			isOn = !isOn;
		}

		protected override void OnDestroy()
		{
			if (m_Group != null)
				m_Group.UnregisterToggle(this);
			base.OnDestroy();
		}
	}

	public partial class ToggleGroup : UIBehaviour
	{
		readonly List<Toggle> m_Toggles = new List<Toggle>();

		internal void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
				m_Toggles.Add(toggle);
		}

		internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle t in m_Toggles.ToArray())
				if (t != toggle)
					t.isOn = false;
		}

		internal bool AnyTogglesOn() { return m_Toggles.Exists(t => t.isOn); }
	}

	public partial class Scrollbar : Selectable
	{
		[SerializeField] float m_Value;
		[SerializeField] float m_Size = 0.2f;

		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
	}
}
