/*
 * Stores one serialized language code and, when SetLanguage is called, writes it as the asset
 * factory's locale preference.
 */
using UnityEngine;

public class LanguageSetting : MonoBehaviour
{
    [SerializeField]
    private string m_languageCode;

    public string LanguageCode
    {
        get
        {
            return m_languageCode;
        }
    }

    public void SetLanguage()
    {
        AssetFactory.Instance().SetLocalePreference(m_languageCode);
    }
}
