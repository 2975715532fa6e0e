// Stand-in for the Unity engine: InputField. Keys reach it through ProcessEvent: a character is typed at
// the caret and raises onValueChanged; Return ends the edit and raises onEndEdit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public partial class InputField : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = string.Empty;
		[SerializeField] Graphic m_Placeholder;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		int m_caret;
		bool m_focused;

		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
		public bool isFocused { get { return m_focused; } }

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text == value)
					return;
				m_Text = value;
				m_caret = Math.Min(m_caret, m_Text.Length);
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_focused = true;
		}

		public void DeactivateInputField()
		{
			if (!m_focused)
				return;
			m_focused = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public void MoveTextEnd(bool shift) { m_caret = m_Text.Length; }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			ActivateInputField();
		}

		internal override void OnDeselected() { DeactivateInputField(); }

		/// <summary>Handles one key: Return ends the edit, a character is typed at the caret.</summary>
		public void ProcessEvent(Event e)
		{
			// Unlike Unity's InputField, which also handles Backspace, Delete, Home, End, the
			// arrows and the copy and paste shortcuts, and applies content-type validation and the
			// character limit, this stub treats every other key that carries a character as text
			// to insert.
			if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
			{
				DeactivateInputField();
				return;
			}
			if (e.character == '\0')
				return;
			int at = m_caret;
			text = m_Text.Insert(at, e.character.ToString());
			m_caret = at + 1;
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}
	}
}
