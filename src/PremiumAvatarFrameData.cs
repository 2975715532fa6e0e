/*
 * A ScriptableObject asset that holds a serialized list of icon-name and sprite pairs, with a
 * lookup that picks the frame sprite for an avatar icon URL.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateETLObjectTypeAttribute("PremiumAvatarFrameData")]
[CreateAssetMenu(menuName = "ScriptableObjects/Premium Avatar Frame Data")]
public class PremiumAvatarFrameData : TemplateObject
{
    [SerializeField]
    private List<FrameData>     m_frameDatas            = new List<FrameData>();

    public List<FrameData>      FrameDatas 
    {
        get { return m_frameDatas; }
    }

    /// <summary>
    /// Returns the first entry whose IconName appears anywhere in the URL, so list order decides
    /// overlaps. With "gold" listed before "gold_star", ".../gold_star.png" matches "gold". Returns
    /// null when nothing matches.
    /// </summary>
    public Sprite               GetIconFrame(string a_iconUrl)
    {
        for(int i = 0; i < m_frameDatas.Count; i++)
        {
            FrameData data = m_frameDatas[i];

            if(a_iconUrl.Contains(data.IconName))
            {
                return data.IconFrame;
            }
        }

        return null;
    }

    [System.Serializable]
    public class FrameData
    {
        [SerializeField]
        private string              m_iconName      = null;
        
        [SerializeField]
        [Tooltip("Material for the banner")]
        private Sprite               m_iconFrame     = null;


        public string               IconName        { get { return m_iconName; } }
        public Sprite                IconFrame       { get { return m_iconFrame; } }
    }
}
