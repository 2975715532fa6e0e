/*
 * Shows one guild banner. SetBannerInfo stores a key and image URL and asks the guild manager to
 * load the texture. The load callback puts the texture into the RawImage, fires the animator's
 * Loaded trigger and sets IsImageLoaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuildBannerUI : MonoBehaviour
{
    [SerializeField]
    protected Toggle m_toggle;

    [SerializeField]
    protected Animator m_animator;

	[SerializeField]
	[Tooltip("UI element containing the icon.")]
	private RawImage m_icon;

	private string m_key;
	private string m_url;

	public Toggle Toggle     { get { return m_toggle; } }
	public Texture2D Icon    { get { return m_icon != null ? m_icon.texture as Texture2D : null; } }
	public string Key        { get { return m_key; } }
	public string URL        { get { return m_url; } }
	public bool IsImageLoaded{ get; private set; }

	public void SetBannerInfo(string a_key, string a_url)
	{
		m_key = a_key;
		m_url = a_url;
		Refresh();
	}

	private void OnDestroy()
	{
		if (Icon != null)
		{
			m_icon = null;
		}
	}

	/// <summary>
	/// Clears IsImageLoaded first. With an empty URL nothing is requested and the flag stays false.
	/// </summary>
	public void Refresh()
	{
		IsImageLoaded = false;
		
		if (!string.IsNullOrEmpty(URL))
		{
			EverGuildManager.Instance().LoadBannerImage(URL, OnImageLoaded);
		}
	}
	
	// This will set the image on the image UI object
	private void SetImage(Texture2D a_rawImage)
	{
		if (m_icon != null)
		{
			m_icon.texture = a_rawImage;
			m_icon.enabled = true;
		}

		if (m_animator != null)
		{
			m_animator.SetTrigger("Loaded");
		}

		IsImageLoaded = true;
	}

	private void OnImageLoaded(Texture2D a_texture)
	{
		SetImage(a_texture);
	}

	// Button needs this function
	public void BannerSelectedHandler(bool a_on)
    {
        // Mirrors the toggle state into the animator's IsOn parameter.
        m_animator.SetBool("IsOn", a_on);
    }
}
