/*
 * Asset holding two lists of store banner entries that map a banner string to localized text. A
 * plain entry matches when the whole string equals m_webBannerName ignoring case, and returns its
 * text unchanged. A mad-lib entry expects exactly two space-separated words: one must match
 * m_webBannerName and the other is inserted under m_token into the localized text.
 * m_bannerNamePosition chooses which word plays which role.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

using Random = UnityEngine.Random;


public class StoreBannerData : ScriptableObject
{
    [Serializable]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public class BannerData
    {
        public string m_webBannerName;

        public LocalizationText m_bannerText = new LocalizationText();

        public virtual bool IsValidBannerName(string a_banner)
        {
            return m_webBannerName.ToLower() == a_banner.ToLower();
        }

        /// <summary>
        /// a_banner is unused here; the mad-lib subclass needs it.
        /// </summary>
        public virtual string GetBannerText(string a_banner)
        {
            return m_bannerText.Text;
        }
    }
    public List<BannerData> m_bannerData = new List<BannerData>();
    
    [Serializable]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public class BannerMadLibData : BannerData
    {
        public string m_token;

        public enum BannerNamePosition
        {
            Post = 0,
            Pre,
        }
        public BannerNamePosition m_bannerNamePosition;

        public override bool IsValidBannerName(string a_banner)
        {
            // Splits on a single space only, so "Summer  Sale" with two spaces yields three parts
            // and is rejected.
            string[] splitBanner = a_banner.Split(new char[] { ' ' } );
            if( splitBanner.Length != 2 )
            {
                return false;
            }
            
            string firstName = null;
            // Post means the matched name is the second word: "Summer Sale" with m_webBannerName
            // "sale" matches, and GetBannerText then inserts "Summer".
            if (m_bannerNamePosition == BannerNamePosition.Post)
            {
                firstName = splitBanner[1];
            }
            else
            {
                firstName = splitBanner[0];
            }

            return firstName.ToLower() == m_webBannerName.ToLower();
        }

        public override string GetBannerText(string a_banner)
        {
            string[] splitBanner = a_banner.Split(new char[] { ' ' } );
            if( splitBanner.Length != 2 )
            {
                return null;
            }

            string firstName = null;
            if (m_bannerNamePosition == BannerNamePosition.Post)
            {
                firstName = splitBanner[0];
            }
            else
            {
                firstName = splitBanner[1];
            }

            L10N.MadlibBlock block = new L10N.MadlibBlock();
            block.AddArg<string>(m_token, firstName);

            return m_bannerText.GetStringWithFormat(block);
        }
    }
    public List<BannerMadLibData> m_bannerMadLibData = new List<BannerMadLibData>();
}
