/*
 * Builds the rules popup. Create loads the popup prefab through the asset cacher, instantiates it
 * and calls Init. Init fills the title and then, for each rules section in order, clones a header
 * template and a body template under the entry parent. Closing just destroys the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;

public class GuildRulesPopupUI : MonoBehaviour 
{
    #region Inspector variables
    [SerializeField]
    private Text m_title;

    [TemplateIDField(typeof(GameObject), "Header object", "Header object")]
    [SerializeField]
    private int m_headerTID;

    [TemplateIDField(typeof(GameObject), "Body object", "Body object")]
    [SerializeField]
    private int m_bodyTID;

    [SerializeField]
    private Transform m_entryParent;
    #endregion

    #region member
    private GuildRulesData.RulesData m_data;
    #endregion


    public static void Create(GuildRulesData.RulesData a_data, Transform a_parent)
    {
        // Null data creates nothing.
        if (a_data != null)
        {
            GuildRulesPopupUI prefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<GuildRulesPopupUI>(781974804, 1, AssetCacher.FlushMethod.Remove);
            if (prefab != null)
            {
                GuildRulesPopupUI window = GameObject.Instantiate(prefab);
                window.Init(a_data);
                // Init runs before parenting, and passing false keeps the prefab's local layout.
                window.transform.SetParent(a_parent, false);
            }
        }
    }

    public void Init(GuildRulesData.RulesData a_data)
    {
        m_data = a_data;

        if (m_title != null) m_title.text = m_data.PopupTitle;

        // Each template is fetched once and cloned for every section; a missing template skips
        // that half of every section.
        GameObject header = MonoSingleton<AssetCacher>.Instance.CacheAsset(m_headerTID, 1, AssetCacher.FlushMethod.Remove);
        GameObject body = MonoSingleton<AssetCacher>.Instance.CacheAsset(m_bodyTID, 1, AssetCacher.FlushMethod.Remove);
        // A header and a body are added per section, so the children alternate: two sections give
        // header, body, header, body.
        for (int i = 0; i < m_data.Sections.Count; i++)
        {
            GuildRulesData.RuleSection section = m_data.Sections[i];

            if (header != null)
            {
                GameObject headerObject = GameObject.Instantiate(header);
                if (headerObject != null)
                {
                    // Only the first Text found under the clone receives the string.
                    Text text = headerObject.GetComponentInChildren<Text>();
                    if (text != null)
                    {
                        text.text = section.Title;
                    }
                    headerObject.transform.SetParent(m_entryParent, false);
                }
            }

            if (body != null)
            {
                GameObject bodyObject = GameObject.Instantiate(body);
                if (bodyObject != null)
                {
                    Text text = bodyObject.GetComponentInChildren<Text>();
                    if (text != null)
                    {
                        text.text = section.Body;
                    }
                    bodyObject.transform.SetParent(m_entryParent, false);
                }
            }
        }
    }

    public void OnClose()
    {
        GameObject.Destroy(this.gameObject);
    }
}
