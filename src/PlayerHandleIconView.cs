/*
 * One avatar entry in the handle screen's list: holds a key and optional URL, fetches the image
 * and exposes it through Icon once IsImageLoaded is set. SetAvatarInfo stores the values and calls
 * Refresh, which starts ReloadImage; that either downloads the URL through OBMELIO or, with no
 * URL, loads the local user's account image for a key matching the active provider. SetImage
 * finishes both paths, applying the texture, premium frame and Loaded animation trigger, while a
 * failed load destroys the entry's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

using Platform;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Utility;
using UnityEngine.SocialPlatforms;

public class PlayerHandleIconView	: MonoBehaviour
{
	#region Public Properties

	/// <summary>
	/// Exposed so PlayerHandleControl can set group, listener and interactable state.
	/// </summary>
	public Toggle		Toggle
	{
		get { return m_toggle; }
	}
	/// <summary>
	/// Null when no image element is assigned or its texture is not a Texture2D.
	/// </summary>
	public Texture2D	Icon
	{
		get { return ( m_icon != null ? m_icon.texture as Texture2D : null ); }
	}
	public string		Key
	{
		get { return m_key; }
	}
	public string		URL
	{
		get { return m_url; }
	}
	public bool			IsImageLoaded
	{
		get; private set;		// Logic to ensure this is true is in SetImage()
	}

	#endregion
	#region Monobehaviour

	/// <summary>
	/// Hides the premium frame until SetImage decides it, then starts a fresh load.
	/// </summary>
	public void SetAvatarInfo( string a_key, string a_url )
	{
		m_key = a_key;
        m_url = a_url;
        UIUtils.SetActive(m_premiumAvatarFrameAnchor, false);

        Refresh( );
	}

    /// <summary>
    /// Downloaded textures are destroyed with the entry; an account image texture is only
    /// dereferenced.
    /// </summary>
    private void OnDestroy()
    {
        if (!string.IsNullOrEmpty(URL) && Icon != null)
        {
            Destroy(Icon);
            m_icon = null;
        }
		else if (Icon != null)
        {
            m_icon = null;
        }
    }

	/// <summary>
	/// Clears IsImageLoaded first so waiters such as WaitForSelectedIcon block until the new image
	/// arrives.
	/// </summary>
	public void Refresh( )
	{
		IsImageLoaded = false;
		StartCoroutine( ReloadImage() );
	}

    private void SetImage(Texture2D a_rawImage)
    {
        if (m_icon != null)
        {
            m_icon.texture = a_rawImage;
        }

        m_animator.SetTrigger("Loaded");

        bool isPremium = MonoSingleton<PremiumAvatarManager>.Instance.IsKeyPremiumAvatar(Key);
        if (isPremium)
        {
            UnityEngine.Sprite frame = MonoSingleton<GameClient>.Instance.ClientConstants.PremiumAvatarFrameData.GetIconFrame(Key);
            if (frame != null && m_premiumAvatarFrameImage != null)
            {
                m_premiumAvatarFrameImage.sprite = frame;
            }
        }
        UIUtils.SetActive(m_premiumAvatarFrameAnchor, isPremium);

        IsImageLoaded = true;
    }


	private System.Collections.IEnumerator ReloadImage()
	{
        // With no URL, only a key equal to the active provider's description loads the account
        // image; any other key stops here with IsImageLoaded still false.
        if (string.IsNullOrEmpty(URL))
        {
            KIWrapSocial social = UnityEngine.Social.Active as KIWrapSocial;
            string ssName = social.ProviderID.GetDescription();
            if (Key != ssName)
            {
				yield break;
            }
			
            KIWrapLocalUser user = UnityEngine.Social.localUser as KIWrapLocalUser;
            PlayerHandle.AvatarImageLoadParams loadParams = new PlayerHandle.AvatarImageLoadParams(social.ProviderID);
            user.LoadImage(loadParams, (bool a_success) =>
			{
				if (!a_success)
				{
					Destroy(gameObject);
					return;
				}

				if (user.image == null)
				{
					Destroy(gameObject);
					return;
				}

				SetImage(user.image);
			});
        }
        else
        {
            OBMELIO.Request request = OBMELIO.RequestContents(URL);
            // Poll once per frame until done; a failed status or missing texture removes the
            // entry.
            while (!request.isDone)
            {
                yield return null;
            }

            if (request.Status != OBMELIO.Status.Success)
            {
                Destroy(gameObject);
                yield break;
            }

            Texture2D image = request.texture;
            if (image == null)
            {
                Destroy(gameObject);
                yield break;
            }

			SetImage(image);
		}
	}

	/// <summary>
	/// Drives the animator's IsOn flag from the toggle state.
	/// </summary>
	public void IconSelectedHandler( bool a_on )
	{
		m_animator.SetBool( "IsOn", a_on );
	}
	#endregion
	#region Private Interface

	[SerializeField]
	protected Toggle	m_toggle					= null;
	[SerializeField]
	protected Animator	m_animator					= null;
	[SerializeField]
	[UnityEngine.Tooltip("UI element containing the icon.")]
	private RawImage	m_icon						= null;
	[SerializeField]
	private UnityEngine.UI.Image m_premiumAvatarFrameImage = null;
	[SerializeField]
	private UnityEngine.GameObject m_premiumAvatarFrameAnchor = null;

    private string		m_key						= null;
	private string		m_url						= null;

	#endregion
}
