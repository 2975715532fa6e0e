/*
 * One row in the guild browser. RefreshView fills the name, member count and banner material for a
 * guild, then starts an asynchronous banner texture load whose callback reveals the icon. Clear
 * hides the icon and stops that load, and the pooled list calls it when a row is recycled. Tapping
 * the row raises the static OnSetupEntrySelected with the row itself, which GuildSetupUI handles.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;
using System;
using Platform.Logging;

public class GuildSetupEntry : MonoBehaviour
{
        #region Events
        public static Action<GuildSetupEntry> OnSetupEntrySelected;
        #endregion

        #region Inspector Variables
        [SerializeField]
        private Text m_guildNameText;

        [SerializeField]
        private RawImage m_guildIcon;

        [SerializeField]
        private LocalizedText m_memberCountText;

        [SerializeField]
        private Image m_bannerImage;
        #endregion

        #region member
        private EverGuildInfo m_data;
        private Coroutine m_imageCR;
        #endregion
        #region Properties
        public EverGuildInfo GuildInfo
        {
            get { return m_data; }
        }
        #endregion
        #region ProfileImage


        /// <summary>
        /// Hides the icon and stops a pending banner load; it runs before every refresh and when
        /// the pool releases the row.
        /// </summary>
        public void Clear()
        {
            UIUtils.SetActive(m_guildIcon, false);
            if (m_imageCR != null)
            {
                StopCoroutine(m_imageCR);
                m_imageCR = null;
            }
        }

        public void RefreshView(EverGuildInfo a_data)
        {
            // Clear runs first, so the icon stays hidden until OnBannerLoaded shows the new
            // texture.
            Clear();
            m_data = a_data;
            if (m_guildNameText != null) m_guildNameText.text = a_data.Name;
            if (m_memberCountText != null)
            {
                // Fills the localized count, for example Amount 12 and Total MAX_GUILD_MEMBERS.
                m_memberCountText.MadLibs.AddArg("Amount", m_data.MemberCount);
                m_memberCountText.MadLibs.AddArg("Total", EverGuildManager.MAX_GUILD_MEMBERS);
                m_memberCountText.RefreshText();
            }

            if (m_bannerImage != null)
            {
                // The material is picked from the banner URL right away, while the texture itself
                // arrives later through OnBannerLoaded.
                m_bannerImage.material = MonoSingleton<GameClient>.Instance.ClientConstants.GuildIconBannerData.GetBannerMaterial(m_data.BannerImageUrl);
            }

            if (m_imageCR == null)
            {
                m_imageCR = EverGuildManager.Instance().LoadBannerImage(m_data.BannerImageUrl, OnBannerLoaded);
            }

            else
            {
                Platform.Logging.Logger.LogError("GuildSetupEntry", "Trying to load another guild banner");
            }
        }

        private void OnBannerLoaded(Texture2D a_banner)
        {
            if (m_guildIcon != null)
            {
                UIUtils.SetActive(m_guildIcon, true);
                m_guildIcon.texture = a_banner;
            }
        }

        public void OnEntrySelected()
        {
            if (OnSetupEntrySelected != null)
            {
                OnSetupEntrySelected(this);
            }
        }
    #endregion
}
