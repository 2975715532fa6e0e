/*
 * Extends the UI toggle to play one sound group when it turns on and another when it turns off.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Platform.UI
{
    public class KIToggle : Toggle
    {
        #region Serialized Fields
        [SerializeField]
        public SpecificSoundGroup m_ToggleOnSound = null;

        [SerializeField]
        public SpecificSoundGroup m_ToggleOffSound = null;

        #endregion

        #region Private Interface

        protected override void Start()
        {
            base.Start();

            // Paired with the removal in OnDestroy, so a destroyed toggle stops reacting to value
            // changes.
            onValueChanged.AddListener(ToggleChanged);
        }

        protected override void OnDestroy()
        {
            onValueChanged.RemoveListener(ToggleChanged);

            base.OnDestroy();
        }

        void ToggleChanged(bool a_isOn)
        {
            if (isOn)
            {
                if (CheckSoundSet(m_ToggleOnSound))
                    m_ToggleOnSound.Play(null);
            }
            else
            {
                if (CheckSoundSet(m_ToggleOffSound))
                    m_ToggleOffSound.Play(null);
            }
        }

        /// <summary>
        /// A group counts as set only when it is non-null, its BankID is nonzero and its GroupName
        /// is non-empty; otherwise nothing plays.
        /// </summary>
        bool CheckSoundSet(SpecificSoundGroup a_sound)
        {
            if (a_sound != null && a_sound.BankID != 0 && !string.IsNullOrEmpty(a_sound.GroupName))
                return true;

            return false;
        }
        #endregion
    }
}
