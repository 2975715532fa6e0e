using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;

/// <summary>
/// Localized text object.
/// </summary>
[AddComponentMenu("SelnoDex/Localized Text", 3)]
public class LocalizedText : Text, ILocalizedText
{
    /// <summary> Should we convert the string to upper case after localizing? </summary>
    public bool m_bForceUpper = false;

    /// <summary> Should we convert the string to lower case after localizing? </summary>
    public bool m_bForceLower= false;

    /// <summary> What do we want to have localized, in text or key form?  Enter text or keys here. </summary>
    [Header("Localized Text Settings")]
    public LocalizationText m_text= new LocalizationText();

    /// <summary> Token values to insert into the localized string. </summary>
    [HideInInspector]
    public L10N.MadlibBlock m_madLibs = new L10N.MadlibBlock();


    #region ILocalizedText interface

    /// <summary> GameObject accessor </summary>
    public GameObject GameObject
    {
        get { return gameObject; }
    }
    
    /// <summary> Text accessor </summary>
    public LocalizationText LocalizationText
    {
        get { return m_text; }
        set { m_text = value; }
    }

    /// <summary> ForceUpper accessor </summary>
    public bool ForceUpper
    {
        get { return m_bForceUpper; }
        set { m_bForceUpper = value; }
    }

    /// <summary> ForceLower accessor </summary>
    public bool ForceLower
    {
        get { return m_bForceLower; }
        set { m_bForceLower = value; }
    }

    /// <summary> MadLibs accessor </summary>
    public L10N.MadlibBlock MadLibs
    {
        get { return m_madLibs; }
        set
        {
            if (value == null)
            {
                // Null clears the existing block instead of storing null, so RefreshText keeps a
                // usable block and shows the plain string.
                m_madLibs.Clear();
            }
            else
            {
                m_madLibs = value;
            }
        }
    }

    #endregion ILocalizedText interface


    #region MonoBehaviour interface

    protected override void Start()
    {
        base.Start();
        // Refreshing before subscribing ensures the label shows the current locale even if no
        // change event ever fires.
        RefreshText();

        // Register to the appropriate localization event.
        Singleton<KILocale>.Instance().OnLocaleChanged += OnLocaleChanged;
    }

    protected override void OnDestroy()
    {
        // This object may be destroyed after the locale singleton, so check for it first.
        if (Singleton<KILocale>.HasInstance)
        {
            // Unsubscribing is needed so the locale singleton does not hold this destroyed
            // component and call RefreshText on it.
            Singleton<KILocale>.Instance().OnLocaleChanged -= OnLocaleChanged;
        }

        base.OnDestroy();
    }

    #endregion MonoBehaviour interface


    /// <summary> Update the text based on the localization setting. </summary>
    public virtual void RefreshText()
	{
        if (m_text != null)
        {
            // An empty block uses the unformatted string, so tokens in the localized text are
            // shown as they stand.
            if (m_madLibs != null && !m_madLibs.Empty)
            {
                this.text = m_text.GetStringWithFormat(m_madLibs);
            }
            else
            {
                this.text = m_text.Text;
            }

            // Upper wins when both flags are set; casing uses the current culture and is applied
            // after tokens are inserted, so the values are recased too.
            if (m_bForceUpper)
            {
                this.text = text.ToUpper();
            }
            else if (m_bForceLower)
            {
                this.text = text.ToLower();
            }
        }
        else
        {
            // A null LocalizationText blanks the label rather than leaving old text.
            this.text = string.Empty;
        }
    }

    protected void OnLocaleChanged(CultureInfo a_cultureInfo, string a_isoCode)
    {
        RefreshText();
    }
}
