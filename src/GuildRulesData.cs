/*
 * Template data holding the localized popup title and the ordered title-and-body sections for the
 * guild leaderboard rules popup, which GuildRulesPopupUI renders.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class GuildRulesData : TemplateObject
{
    [Serializable]
    public class RuleSection
    {
        [SerializeField]
        private LocalizationText m_title;

        [SerializeField]
        private LocalizationText m_body;

        public string Title
        {
            get { return m_title.Text; }
        }
        public string Body
        {
            get {return m_body.Text; }
        }
    }

    [Serializable]
    public class RulesData
    {
        [SerializeField]
        private LocalizationText m_popupTitle;

        [SerializeField]
        private List<RuleSection> m_sections;

        public string PopupTitle
        {
            get { return m_popupTitle.Text; }
        }

        public IList<RuleSection> Sections
        {
            // The list is wrapped read-only, so callers can read sections but cannot add, remove
            // or replace them.
            get { return m_sections.AsReadOnly(); }
        }
    }

    #region Inspector variables
    [SerializeField]
    [Tooltip("Rules data for the leaderboard popup")]
    private RulesData m_leaderboardRules;
    #endregion

    public RulesData LeaderboardRules
    {
        get { return m_leaderboardRules; }
    }
}
