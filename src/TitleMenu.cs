/*
 * Runs the title screen. Initialize stores the play callback, moves the menu under the first
 * Canvas found, subscribes to locale changes, picks a localized logo, and starts the logo
 * particles and sounds. Those particles and sounds are gated by m_hasValidLogoTexture, so they
 * stay off until a logo sprite has been set. The play, settings and show/hide calls switch the
 * effects off or on, and pressing play invokes the stored callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Platform.Login.AuthV1;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using Platform.Login;

public class TitleMenu : MonoBehaviour
{
    public const string SUBSYSTEM = "TitleMenu";

    [SerializeField] private Image m_logoImage;
    [SerializeField] private GameObject m_logoParticles;
    [SerializeField] private GenericSoundGroup m_logoFXSound;
    [SerializeField] protected Vector3 m_defaultLogoFXPos;
    [SerializeField] private Button m_playButton;
    /// <summary>
    /// The same name starts the ambient bed through Game.PlaySoundByName and stops it through
    /// AudioManager.
    /// </summary>
    [SerializeField] private string m_ambientSound = "Bed_Forest";
    [SerializeField] private int   m_ambientSoundBankID = 459791131;

    /// <summary>
    /// Searched in list order, so the first entry whose locale matches wins.
    /// </summary>
    [SerializeField] private List<LogoTextureData> m_logoData = new List<LogoTextureData>();

    private Action m_pressPlayAction;

    /// <summary>
    /// Set only when a logo sprite was applied; SetParticles checks it.
    /// </summary>
    private bool m_hasValidLogoTexture;

    //===============================================================================

    [Serializable]
    public class LogoTextureData
    {
        [SerializeField] public Sprite m_logo;

        [SerializeField] protected string m_locale;
        public string Locale
        {
            get
            {
                return m_locale;
            }
        }

        [SerializeField] protected Vector3 m_fxPosition;

        public Vector3 FXPosition
        {
            get
            {
                return m_fxPosition;
            }
        }

        //=======================================================

        public override string ToString()
        {
            return string.Format("LogoTextureData - Locale[{0}] FXPos[{1}]",
                                 Locale,
                                 FXPosition);
        }
    }

    //Initialization
    //===============================================================================

    public void Initialize(Action a_pressPlayAction)
    {
        m_pressPlayAction = a_pressPlayAction;

        Canvas canvas = UnityEngine.Object.FindObjectOfType<Canvas>();
        // Without a Canvas the menu returns early, with the play callback stored but no logo,
        // locale hook or effects.
        if (!canvas)
        {
            return;
        }
        
        EverUIUtils.SetParent(gameObject.GetComponent<RectTransform>(), canvas.transform);

        RegisterLocaleUpdate();
        SetLogoTexture();

        SetParticles(true);

        MonoSingleton<AudioManager>.Instance.FireEvent("PlayTitleScreen");
    }

    //==================================

    public void HidePlayButton()
    {
        SetParticles(false);
        m_playButton.gameObject.SetActive(false);
    }

    public void ShowPlayButton()
    {
        SetParticles(true);
        m_playButton.gameObject.SetActive(true);
    }
    
    //==================================

    public void OnClickPlay()
    {
        StartGame();
    }

    protected void StartGame()
    {
        SetParticles(false);

        if (m_pressPlayAction != null)
        {
            m_pressPlayAction();
        }
    }

    public void OnClickSettings()
    {
        SetParticles(false);

        // The settings popup is parented next to the menu, and its close callback turns the
        // effects back on.
        SettingsPopupControl.Create(gameObject.transform.parent, OnSettingsWindowClosed);
    }

    protected void OnDestroy()
    {
        UnregisterLocaleUpdate();

        StopAllCoroutines();
    }

    //=========================================================================

    protected void OnSettingsWindowClosed()
    {
        SetParticles(true);
    }

    //=========================================================================

    protected void SetParticles(bool a_enabled)
    {
        // A request to enable does nothing until a logo is in place; disabling always goes
        // through.
        bool shouldEnable = a_enabled && m_hasValidLogoTexture;

        if (m_logoParticles != null)
        {
            m_logoParticles.SetActive(shouldEnable);
        }

        // The particle object is toggled regardless, but sounds are touched only while an
        // AudioManager exists.
        if (MonoSingleton<AudioManager>.HasInstance)
        {
            if (shouldEnable)
            {
                m_logoFXSound.Play(this, null);
                Game.PlaySoundByName(m_ambientSound, m_ambientSoundBankID, null);
            }
            else
            {
                m_logoFXSound.Stop(this, 0f);
                MonoSingleton<AudioManager>.Instance.Stop(null, m_ambientSound, 1);
            }
        }
    }

    //Locale
    //===============================================================================

    protected void RegisterLocaleUpdate()
    {
        // With no KILocale the logo is still set once, but later locale changes will not update
        // it.
        if (Singleton<KILocale>.Instance() == null)
        {
            Logger.LogError(SUBSYSTEM, "KILocale does not exist. Unable to set localized logo");
            return;
        }

        Singleton<KILocale>.Instance().OnLocaleChanged += OnLocaleChanged;
    }

    protected void UnregisterLocaleUpdate()
    {
        if (Singleton<KILocale>.HasInstance)
        {
            Singleton<KILocale>.Instance().OnLocaleChanged -= OnLocaleChanged;
        }
    }

    protected void OnLocaleChanged(System.Globalization.CultureInfo a_cultureInfo, string a_isoCode)
    {
        // Only the logo and effect position change here; the particle state is not re-applied.
        SetLogoTexture();
    }

    //===============================================================================

    protected void SetLogoTexture()
    {
        KILocale locale = Singleton<KILocale>.Instance();
        LocIsoCode isoCode = locale != null ? locale.LocIsoCode : null;

        LogoTextureData logoData = null;

        if (isoCode != null)
        {
            logoData = GetTextureData(isoCode.DotNetIsoCode);
        }

        //Set to default if it can't find so things at least look not broken
        if (logoData == null)
        {
            // Falls back to the en-US logo when the current locale has none, so the screen still
            // shows a logo.
            logoData = GetTextureData("en-US");
        }
            
        // If even the fallback is missing, an error is logged, and the sprite and
        // m_hasValidLogoTexture stay as they were.
        if (logoData == null)
        {
            Logger.LogError(SUBSYSTEM, "Unable to get localized logo for Locale[" + (locale != null ? locale.Name : null) + "] ;");
            return;
        }
            
        Logger.LogStatus(SUBSYSTEM, "SetLogoTexture - Setting to texture - " + logoData.m_logo.name);
        m_logoImage.sprite = logoData.m_logo;
        m_logoImage.color = Color.white;

        Vector3 position = logoData != null ? logoData.FXPosition : m_defaultLogoFXPos;

        m_logoParticles.transform.localPosition = position;

        m_hasValidLogoTexture = true;
    }

    protected LogoTextureData GetTextureData(string a_locale)
    {
        LogoTextureData foundData = null;
        for (int i = 0; i < m_logoData.Count; ++i)
        {
            LogoTextureData data = m_logoData[i];
            if (data == null || 
                string.IsNullOrEmpty(data.Locale))
            {
                continue;
            }

            // Matches when the configured locale is a substring of the requested code: an entry
            // "en" matches both "en-US" and "en-GB", so list order decides between overlapping
            // entries.
            if (a_locale.Contains(data.Locale))
            {
                foundData = data;
                break;
            }
        }

        Logger.LogStatus(SUBSYSTEM, string.Format("GetTextureData - TextureName[{0}] Data[{1}]", 
                                    a_locale,
                                    foundData));

        return foundData;
    }
}
