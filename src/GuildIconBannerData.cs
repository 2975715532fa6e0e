using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class hold the references to banner materials for the different guild banners
/// </summary>
public class GuildIconBannerData : TemplateObject
{
  #region Public Types

  #region Public Structures

  /// <summary>
  /// Serializable so the entries can be edited in the Unity inspector as part of the list below.
  /// </summary>
  [System.Serializable]
  public class IconBannerData
  {
    #region Public Properties

    [SerializeField]
    private string m_guildIconName;
    [SerializeField,Tooltip("Material for the banner")]
    private Material m_bannerMaterial;

    /// <summary>
    /// Gets the name of the guild icon.
    /// </summary>
    /// <value>The name of the guild icon.</value>
    public string GuildIconName { get { return m_guildIconName; } }

    /// <summary>
    /// Gets the banner material.
    /// </summary>
    /// <value>The banner material.</value>
    public Material BannerMaterial { get { return m_bannerMaterial; } }

    #endregion
  }

  #endregion

  #endregion

  #region Public Properties

  /// <summary>
  /// The list order set in the inspector is the order GetBannerMaterial searches.
  /// </summary>
  [SerializeField]
  private List<IconBannerData> m_iconBannerDatas = new List<IconBannerData>();

  /// <summary>
  /// Gets the icon banner data enumerable.
  /// </summary>
  /// <value>The icon banner data.</value>
  public List<IconBannerData> IconBannerDatas { get { return m_iconBannerDatas; } }

  #endregion

  #region Public Methods

  /// <summary>
  /// Gets the banner material based on guild icon name passed in.
  /// </summary>
  /// <returns>The banner material.</returns>
  /// <param name="a_bannerURL">A banner URL.</param>
  public Material GetBannerMaterial(string a_bannerURL)
  {
    for (int i = 0; i < m_iconBannerDatas.Count; ++i)
    {
      IconBannerData bannerData = m_iconBannerDatas[i];
      // Matching is by substring, so the first entry whose icon name appears anywhere in the URL
      // wins, and list order matters. A null URL throws.
      if (a_bannerURL.Contains(bannerData.GuildIconName))
      {
        return bannerData.BannerMaterial;
      }
    }

    // Null means no entry matched, so callers must handle a missing material.
    return null;
  }
  #endregion
}
