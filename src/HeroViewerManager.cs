/*
 * Shows a hero inside an animated viewer. A camera renders a freshly made hero model into a
 * temporary RenderTexture, which a mesh displays, and one of two ring effects is switched on for
 * unlock or awake mode. Display runs only while nothing is shown. It places the hero and camera,
 * fires the "Go" trigger and starts coroutines that play the victory animation after a delay and
 * can close the viewer automatically. Close fires "Off", and after m_closeAnimationTime
 * HandleClosed hides the object, frees the texture and calls the stored callback.
 * PreloadHeroDisplay can run first so the texture and ring exist before Display.
 */
using System;
using System.Collections;
using Platform.Utility;
using UnityEngine;
using Logger = Platform.Logging.Logger;

public class HeroViewerManager : MonoSingleton<HeroViewerManager>
{
	/// <summary>
	/// Per-mode settings: the ring object to toggle, plus the position and uniform scale applied to
	/// m_parentFX when that mode is shown.
	/// </summary>
	[Serializable]
	public class ViewerTypeData
	{
		[SerializeField]
		[Tooltip("Ring FX GameObject to turn on/off")]
		protected GameObject m_ringFXObject;

		[SerializeField]
		protected Vector3 m_parentFXPosition;

		[SerializeField]
		protected float m_parentFXScale = 1f;

		public GameObject RingFXObject
		{
			get
			{
				return m_ringFXObject;
			}
		}

		public Vector3 ParentFXPosition
		{
			get
			{
				return m_parentFXPosition;
			}
		}

		public float ParentFXScale
		{
			get
			{
				return m_parentFXScale;
			}
		}

		public void SetRingEnabled(bool a_enabled)
		{
			if (m_ringFXObject != null)
			{
				m_ringFXObject.SetActive(a_enabled);
			}
		}
	}

	public const string SUBSYSTEM = "HeroViewerManager";

	public const string ANIM_OPEN = "Go";

	public const string ANIM_CLOSE = "Off";

	private const int MANAGER_TID = 762641273;

	[SerializeField]
	protected Animator m_animator;

	[SerializeField]
	protected MeshRenderer m_textureRenderer;

	[SerializeField]
	protected Camera m_camera;

	[SerializeField]
	protected Transform m_parentCamera;

	[SerializeField]
	protected Transform m_parentHero;

	[SerializeField]
	protected Transform m_parentSkyBox;

	[SerializeField]
	protected bool m_enableSkyboxAnimator = false;

	[SerializeField]
	protected Transform m_parentWedge;

	[SerializeField]
	protected Transform m_parentFX;

	[Header("Viewer Type Data")]
	[SerializeField]
	protected ViewerTypeData m_heroUnlockData;

	[SerializeField]
	protected ViewerTypeData m_heroAwakeData;

	[Header("Sounds")]
	[SerializeField]
	protected GlobalSoundGroup m_openPortalSound;

	[SerializeField]
	protected GlobalSoundGroup m_closePortalSound;

	private bool m_displaying;

	private Action m_closeCallback;

	private RenderTexture m_screenGrabRT;

	private WorldVariantData m_currentWorldData;

	private GameObject m_heroVisualGameObject;

	private GameObject m_skyboxInstance;

	private GameObject m_wedgeInstance;

	[SerializeField]
	protected string m_viewerLayer = "Viewer";

	[Header("Timings")]
	[SerializeField]
	protected float m_heroAnimWaitTime = 1f;

	[SerializeField]
	protected float m_autoCloseTime = 10f;

	[SerializeField]
	protected float m_closeAnimationTime = 3f;

	/// <summary>
	/// -1 means the layer has not been looked up yet. NameToLayer also returns -1 for an unknown
	/// name, so in that case the lookup repeats on every read.
	/// </summary>
	private int m_viewerLayerInt = -1;

	public int ViewerLayer
	{
		get
		{
			if (m_viewerLayerInt == -1)
			{
				m_viewerLayerInt = LayerMask.NameToLayer(m_viewerLayer);
			}
			return m_viewerLayerInt;
		}
	}

	protected override bool DestroyGameObjectOnQuit
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Returns null and logs an error if an instance already exists or the asset cannot be made.
	/// Otherwise it returns a new instance built from MANAGER_TID.
	/// </summary>
	protected static HeroViewerManager CreateSingleton()
	{
		if (MonoSingleton<HeroViewerManager>.HasInstance)
		{
			Logger.LogError("HeroViewerManager", "Attempt to CreateFromPrefab when HeroViewerManager already exists");
			return null;
		}
		HeroViewerManager heroViewerManager = AssetFactory.Instance().InstantiateComponent<HeroViewerManager>(MANAGER_TID);
		if (heroViewerManager == null)
		{
			Logger.LogError("HeroViewerManager", "Unable to create HeroViewerManager using AssetPath - " + MANAGER_TID);
			return null;
		}
		return heroViewerManager;
	}

	private HideFlags GetSingletonHideFlags()
	{
		return HideFlags.None;
	}

	/// <summary>
	/// The texture allocated here is reused by Display, because InitRenderTexture allocates only
	/// when none is held.
	/// </summary>
	public void PreloadHeroDisplay(HeroTemplateAsset a_hero, bool a_isUnlock)
	{
		InitRenderTexture();
		MonoSingleton<GameClient>.Instance.PoolObject(a_isUnlock ? m_heroUnlockData.RingFXObject : m_heroAwakeData.RingFXObject);
		Singleton<TextureRenderRequester>.Instance().IssueTextureRequest(a_hero.VisualPrefabID);
	}

	/// <summary>
	/// Calls made while a hero is shown are ignored, including their callback. m_displaying stays
	/// true until HandleClosed runs.
	/// </summary>
	public void Display(HeroInstance a_hero, bool a_isUnlock, bool a_autoClose = false, Action a_closeCallback = null)
	{
		if (!m_displaying)
		{
			m_displaying = true;
			m_closeCallback = a_closeCallback;
			SetupHero(a_hero);
			SetupFXRing(a_isUnlock);
			// The object is activated before the coroutines start, because Unity cannot start a
			// coroutine on an inactive GameObject.
			if (!base.gameObject.activeSelf)
			{
				base.gameObject.SetActive(true);
			}
			m_animator.SetTrigger("Go");
			m_openPortalSound.Play();
			StartCoroutine(PlayHeroAnimation());
			if (a_autoClose)
			{
				StartCoroutine(AutoClose());
			}
		}
	}

	public void Close()
	{
		if (m_displaying)
		{
			m_animator.SetTrigger("Off");
			m_closePortalSound.Play();
			StartCoroutine(WaitForClose());
		}
	}

	/// <summary>
	/// Scales on the animator and its direct children are reset to one, so the next opening starts
	/// from unit scale. The callback runs last, after m_displaying is cleared, so it may call
	/// Display again.
	/// </summary>
	private void HandleClosed()
	{
		m_displaying = false;
		base.gameObject.SetActive(false);
		m_animator.transform.localScale = Vector3.one;
		foreach (Transform item in m_animator.transform)
		{
			item.localScale = Vector3.one;
		}
		if (m_screenGrabRT != null)
		{
			// The texture is released here, so the next Display or preload allocates a new one
			// that matches the current screen height.
			RenderTexture.ReleaseTemporary(m_screenGrabRT);
			m_screenGrabRT = null;
		}
		m_textureRenderer.material.mainTexture = null;
		if (m_camera != null)
		{
			m_camera.targetTexture = null;
		}
		if (m_closeCallback != null)
		{
			m_closeCallback();
		}
	}

	protected void SetupHero(HeroInstance a_hero)
	{
		InitHeroVisual(a_hero);
		InitCamera(a_hero);
		InitRenderTexture();
	}

	/// <summary>
	/// The previous hero model is destroyed before the new one is made. A null hero leaves the old
	/// model in place.
	/// </summary>
	private void InitHeroVisual(HeroInstance a_hero)
	{
		if (a_hero != null)
		{
			if (m_heroVisualGameObject != null)
			{
				UnityEngine.Object.Destroy(m_heroVisualGameObject);
				m_heroVisualGameObject = null;
			}
			m_heroVisualGameObject = AssetFactory.Instance().InstantiateAsset(a_hero.HeroTemplate.VisualPrefabID);
			if (m_heroVisualGameObject != null)
			{
				// The whole hierarchy goes on the viewer layer, not just the root.
				m_heroVisualGameObject.SetLayerRecursive(ViewerLayer);
				m_heroVisualGameObject.transform.SetParent(m_parentHero, false);
				m_heroVisualGameObject.transform.localPosition = a_hero.HeroTemplate.Viewer.HeroPosition;
				m_heroVisualGameObject.transform.localRotation = Quaternion.Euler(a_hero.HeroTemplate.Viewer.HeroRotation);
			}
		}
	}

	private void InitCamera(HeroInstance a_hero)
	{
		if (a_hero != null && m_camera != null)
		{
			m_camera.transform.localPosition = a_hero.HeroTemplate.Viewer.CameraPosition;
			m_camera.transform.localRotation = Quaternion.Euler(a_hero.HeroTemplate.Viewer.CameraRotation);
		}
	}

	private void InitRenderTexture()
	{
		if (m_screenGrabRT == null)
		{
			RenderTextureFormat rTFormat = EverUIUtils.GetRTFormat();
			// Width is three quarters of the screen height. For example, a 1080-pixel-high screen
			// gives 810×1080 with a 16-bit depth buffer.
			int width = Mathf.FloorToInt(Screen.height * 0.75f);
			int height = Screen.height;
			m_screenGrabRT = RenderTexture.GetTemporary(width, height, 16, rTFormat);
		}
		m_textureRenderer.material.mainTexture = m_screenGrabRT;
		if (m_camera != null)
		{
			m_camera.targetTexture = m_screenGrabRT;
		}
	}

	private void SetupFXRing(bool a_isUnlock)
	{
		ViewerTypeData shownTypeData;
		ViewerTypeData otherTypeData;
		if (a_isUnlock)
		{
			shownTypeData = m_heroUnlockData;
			otherTypeData = m_heroAwakeData;
		}
		else
		{
			shownTypeData = m_heroAwakeData;
			otherTypeData = m_heroUnlockData;
		}
		// The other mode's ring is switched off first, so only the chosen ring stays visible when
		// both share an object.
		otherTypeData.SetRingEnabled(false);
		shownTypeData.SetRingEnabled(true);
		if (m_parentFX != null)
		{
			m_parentFX.localPosition = shownTypeData.ParentFXPosition;
			m_parentFX.localScale = new Vector3(shownTypeData.ParentFXScale, shownTypeData.ParentFXScale, shownTypeData.ParentFXScale);
		}
	}

	/// <summary>
	/// The victory animation plays only if the hero model exists after the wait and has a
	/// HeroVisual component.
	/// </summary>
	private IEnumerator PlayHeroAnimation()
	{
		yield return new WaitForSeconds(m_heroAnimWaitTime);
		if (m_heroVisualGameObject != null)
		{
			HeroVisual heroVisual = m_heroVisualGameObject.GetComponent<HeroVisual>();
			if (heroVisual != null)
			{
				heroVisual.PlayVictoryAnimation(false);
			}
		}
	}

	/// <summary>
	/// Close ignores this call if HandleClosed has already run.
	/// </summary>
	private IEnumerator AutoClose()
	{
		yield return new WaitForSeconds(m_autoCloseTime);
		Close();
	}

	private IEnumerator WaitForClose()
	{
		yield return new WaitForSeconds(m_closeAnimationTime);
		HandleClosed();
	}
}
