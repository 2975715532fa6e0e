/*
 * Drives a staged screen-transition effect by watching two inspector flags each frame and acting
 * once whenever one of them changes. Raising m_DevourerActive grabs the world view into one shared
 * render texture, maps it onto transition meshes and starts the devourer scene animations.
 * Lowering it maps a fresh grab onto closure meshes and starts a countdown that ends in
 * DespawnDevourer, which restores the main camera and frees the texture. Toggling
 * m_HeroUnlockActive reroutes the same texture to a hero capture camera and plays the unlock
 * animations. Each Setup method creates the texture when it is missing and takes it from a
 * competing camera before claiming it.
 */
using UnityEngine;

public class DevourerTest : MonoBehaviour
{
	/// <summary>
	/// Update compares this with m_PreviouslyActive, so each flip of the flag runs DevourerStart or
	/// DevourerEnd once.
	/// </summary>
	public bool m_DevourerActive;
	/// <summary>
	/// Holds the last value of m_DevourerActive that Update acted on; the start and end methods
	/// also overwrite it to make Update run them again.
	/// </summary>
	private bool m_PreviouslyActive;

	public GameObject m_DevourerEnemyPrefab;
	public GameObject m_DevourerScenePrefab;
	public Camera m_DevourerCamera;
	public Camera m_DevourerFullscreenCamera;

	/// <summary>
	/// One grab target shared by m_WorldCaptureCamera, m_WorldCaptureCameraEnd and
	/// m_HeroUnlockedCaptureCamera; it is built on demand and destroyed in DespawnDevourer.
	/// </summary>
	private RenderTexture m_ScreenGrabRT;

	public Camera m_WorldCaptureCamera;
	public Camera m_WorldCaptureCameraEnd;
	public GameObject m_DevourerFXPrefab;

	public GameObject m_ScreenTransitionObject;

	private SkinnedMeshRenderer[] m_ScreenTransitionRenderers;

	public GameObject m_HeroPrefab;

	public GameObject m_ClosureFXPrefab;
	public GameObject m_ScreenClosureObject;

	private SkinnedMeshRenderer[] m_ScreenClosureRenderers;

	private bool m_ClosureActive;
	/// <summary>
	/// Seconds left before the closure finishes; Update counts it down only while m_ClosureActive
	/// is set.
	/// </summary>
	private float m_ClosureCount;
	private float m_ClosureDuration = 2f;

	public bool m_HeroUnlockActive;
	private bool m_PreviousHeroActive;

	public Camera m_HeroUnlockedCaptureCamera;
	public GameObject m_HeroUnlockFXPrefab;
	public GameObject m_ScreenHeroUnlockObject;

	private MeshRenderer[] m_HeroUnlockRenderers;
	public GameObject m_HeroUnlocked_Hero;

	private Camera m_MainCamera;

	// Update is called once per frame
	void Update ()
	{
		// Camera.main only finds enabled cameras, so once DevourerStart disables this camera the
		// cached reference is the only way DespawnDevourer can turn it back on.
		if (!m_MainCamera)
		{
			m_MainCamera = Camera.main;
		}

		// Only one branch runs per frame: a devourer flip wins over a hero flip, which wins over
		// the closure countdown, so a hero flip made in the same frame waits a frame.
		if (m_WorldCaptureCamera)
		{
			if (m_DevourerActive != m_PreviouslyActive)
			{
				m_PreviouslyActive = m_DevourerActive;
				if (m_DevourerActive)
				{
					DevourerStart();
				}
				else
				{
					DevourerEnd();
				}
			}
			else if (m_HeroUnlockActive != m_PreviousHeroActive)
			{
				m_PreviousHeroActive = m_HeroUnlockActive;
				if (m_HeroUnlockActive)
				{
					HeroUnlockStart();
				}
				else
				{
					HeroUnlockEnd();
				}
			}
			else if (m_ClosureActive)
			{
				// With m_ClosureDuration of 2 and 60 fps, the count loses about 0.0167 per frame
				// and goes below zero after roughly 120 frames, and the despawn runs on the frame
				// after that.
				if (m_ClosureCount < 0f)
				{
					DespawnDevourer();
				}
				else
				{
					m_ClosureCount -= Time.deltaTime;
				}
			}
		}
	}

	private void CreateRenderTexture ()
	{
		// Width is three quarters of the screen height, so a 1080-pixel-high screen gives an
		// 810x1080 texture with a 24-bit depth buffer.
		m_ScreenGrabRT = new RenderTexture(Mathf.FloorToInt(Screen.height * 0.75f), Screen.height, 24, RenderTextureFormat.Default);
	}

	private void SetupWorldCamera ()
	{
		if (!m_ScreenGrabRT)
		{
			CreateRenderTexture();
		}

		if (m_WorldCaptureCamera && m_ScreenGrabRT)
		{
			// The hero camera is detached and disabled so it stops drawing into the texture the
			// world camera is about to use.
			if (m_HeroUnlockedCaptureCamera)
			{
				m_HeroUnlockedCaptureCamera.targetTexture = null;
				m_HeroUnlockedCaptureCamera.enabled = false;
			}

			m_WorldCaptureCamera.enabled = true;
			m_WorldCaptureCamera.targetTexture = m_ScreenGrabRT;
		}
	}

	private void SetupHeroCamera ()
	{
		if (!m_ScreenGrabRT)
		{
			CreateRenderTexture();
		}

		if (m_HeroUnlockedCaptureCamera && m_ScreenGrabRT)
		{
			if (m_WorldCaptureCamera)
			{
				// The world capture camera gives up the texture so only the hero camera writes
				// into it.
				m_WorldCaptureCamera.targetTexture = null;
				m_WorldCaptureCamera.enabled = false;
			}

			m_HeroUnlockedCaptureCamera.enabled = true;
			m_HeroUnlockedCaptureCamera.targetTexture = m_ScreenGrabRT;
		}
	}

	private void SetupWorldCameraEnd ()
	{
		if (!m_ScreenGrabRT)
		{
			CreateRenderTexture();
		}

		if (m_WorldCaptureCameraEnd && m_ScreenGrabRT)
		{
			// As in SetupWorldCamera, the hero camera is detached before the end camera claims the
			// texture.
			if (m_HeroUnlockedCaptureCamera)
			{
				m_HeroUnlockedCaptureCamera.targetTexture = null;
				m_HeroUnlockedCaptureCamera.enabled = false;
			}

			m_WorldCaptureCameraEnd.enabled = true;
			m_WorldCaptureCameraEnd.targetTexture = m_ScreenGrabRT;
		}
	}

	private void DevourerStart ()
	{
		SetupWorldCamera();

		// Every later step needs the world camera to hold the grab, so nothing happens if either
		// is missing.
		if (m_ScreenGrabRT && m_WorldCaptureCamera)
		{
			m_ScreenTransitionObject.SetActive(true);
			m_ScreenTransitionRenderers = m_ScreenTransitionObject.GetComponentsInChildren<SkinnedMeshRenderer>();

			if (m_ScreenTransitionRenderers != null && m_ScreenTransitionRenderers.Length > 0)
			{
				for (int i = 0; i < m_ScreenTransitionRenderers.Length; i++)
				{
					m_ScreenTransitionRenderers[i].enabled = true;
					// Renderer.material returns this renderer's own material instance, so each
					// transition renderer gets the grab without changing the shared asset.
					m_ScreenTransitionRenderers[i].material.mainTexture = m_ScreenGrabRT;
				}
			}

			// The main camera is switched off and the devourer scene started only once the capture
			// camera is writing into the grab.
			if (m_WorldCaptureCamera.targetTexture == m_ScreenGrabRT)
			{
				if (m_MainCamera)
				{
					m_MainCamera.enabled = false;
				}

				m_ScreenClosureObject.SetActive(false);
				m_DevourerCamera.enabled = true;

				if (m_DevourerScenePrefab)
				{
					m_DevourerScenePrefab.SetActive(true);
				}

				if (m_DevourerEnemyPrefab)
				{
					m_DevourerEnemyPrefab.SetActive(true);
				}

				if (m_DevourerFXPrefab)
				{
					m_DevourerFXPrefab.SetActive(true);
				}

				if (m_DevourerEnemyPrefab)
				{
					Animator animator = m_DevourerCamera.gameObject.GetComponentInChildren<Animator>();

					if (animator)
					{
						animator.SetTrigger("TD_Enabled");
					}
				}

				if (m_DevourerEnemyPrefab)
				{
					Animator animator = m_DevourerEnemyPrefab.GetComponentInChildren<Animator>();

					if (animator)
					{
						animator.SetTrigger("Spawn");
					}
				}

				if (m_DevourerFXPrefab)
				{
					Animator animator = m_DevourerFXPrefab.GetComponent<Animator>();

					if (animator)
					{
						animator.SetTrigger("Go");
					}
				}

				if (m_DevourerCamera)
				{
					Animator animator = m_DevourerCamera.gameObject.GetComponent<Animator>();

					if (animator)
					{
						animator.SetTrigger("CriticalImpact");
					}
				}
			}
			else
			{
				// Making the stored value differ from the flag makes Update call DevourerStart
				// again on the next frame.
				m_PreviouslyActive = !m_DevourerActive;
			}
		}
	}

	private void DevourerEnd ()
	{
		SetupWorldCameraEnd();

		if (m_ScreenGrabRT && m_WorldCaptureCameraEnd)
		{
			m_ScreenClosureObject.SetActive(true);
			m_ScreenClosureRenderers = m_ScreenClosureObject.GetComponentsInChildren<SkinnedMeshRenderer>();

			if (m_ScreenClosureRenderers != null && m_ScreenClosureRenderers.Length > 0)
			{
				for (int i = 0; i < m_ScreenClosureRenderers.Length; i++)
				{
					m_ScreenClosureRenderers[i].enabled = true;
					m_ScreenClosureRenderers[i].material.mainTexture = m_ScreenGrabRT;
				}
			}

			// Arms the countdown that makes Update call DespawnDevourer after m_ClosureDuration
			// seconds.
			m_ClosureActive = true;
			m_ClosureCount = m_ClosureDuration;

			// The transition meshes are hidden now that the closure meshes show the same texture.
			m_ScreenTransitionObject.SetActive(false);

			if (m_WorldCaptureCameraEnd.targetTexture == m_ScreenGrabRT)
			{
				if (m_ClosureFXPrefab)
				{
					m_ClosureFXPrefab.SetActive(true);
					Animator animator = m_ClosureFXPrefab.GetComponent<Animator>();

					if (animator)
					{
						animator.SetTrigger("Go");
					}

					if (m_HeroUnlocked_Hero)
					{
						m_HeroUnlocked_Hero.SetActive(false);
					}

					if (m_HeroUnlockedCaptureCamera)
					{
						m_HeroUnlockedCaptureCamera.enabled = false;
					}
				}
			}
			else
			{
				// Makes the stored value differ from the flag, so Update calls DevourerEnd again
				// on the next frame.
				m_PreviouslyActive = !m_DevourerActive;
			}
		}
	}

	/// <summary>
	/// Undoes both sequences: it turns the main camera and hero back on, shuts the devourer cameras
	/// and scene, and resets the closure effect. It then unhooks every renderer and camera from the
	/// grab before freeing it.
	/// </summary>
	private void DespawnDevourer ()
	{
		m_ClosureActive = false;
		m_ClosureCount = 0f;

		if (m_MainCamera)
		{
			m_MainCamera.enabled = true;
		}

		if (m_HeroPrefab)
		{
			m_HeroPrefab.SetActive(true);
		}

		if (m_MainCamera)
		{
			Animator animator = m_MainCamera.gameObject.GetComponent<Animator>();

			if (animator)
			{
				animator.SetTrigger("CriticalImpact");
			}
		}

		if (m_DevourerFullscreenCamera)
		{
			m_DevourerFullscreenCamera.enabled = false;
		}

		if (m_DevourerCamera)
		{
			m_DevourerCamera.enabled = false;
		}

		if (m_DevourerScenePrefab)
		{
			m_DevourerScenePrefab.SetActive(false);
		}

		if (m_DevourerEnemyPrefab)
		{
			if (m_DevourerEnemyPrefab)
			{
				m_DevourerEnemyPrefab.SetActive(true);

				Animator animator = m_DevourerEnemyPrefab.GetComponentInChildren<Animator>();

				if (animator)
				{
					animator.SetFloat("Respawn", 1f);
				}
			}

			m_DevourerEnemyPrefab.SetActive(false);
		}

		if (m_ClosureFXPrefab)
		{
			m_ClosureFXPrefab.SetActive(true);
			Animator animator = m_ClosureFXPrefab.GetComponent<Animator>();

			if (animator)
			{
				animator.SetTrigger("Reset");
			}
		}

		if (m_HeroUnlocked_Hero)
		{
			m_HeroUnlocked_Hero.SetActive(false);
		}

		if (m_HeroUnlockedCaptureCamera)
		{
			m_HeroUnlockedCaptureCamera.enabled = false;
		}

		if (m_WorldCaptureCameraEnd)
		{
			if (m_WorldCaptureCameraEnd.targetTexture)
			{
				m_WorldCaptureCameraEnd.targetTexture = null;
			}

			m_WorldCaptureCameraEnd.enabled = false;
		}

		// Materials are cleared before the texture is destroyed, so no material keeps pointing at
		// it.
		if (m_ScreenTransitionRenderers != null && m_ScreenTransitionRenderers.Length > 0)
		{
			for (int i = 0; i < m_ScreenTransitionRenderers.Length; i++)
			{
				m_ScreenTransitionRenderers[i].material.mainTexture = null;
			}
		}

		m_ScreenTransitionRenderers = null;

		if (m_ScreenClosureRenderers != null && m_ScreenClosureRenderers.Length > 0)
		{
			for (int i = 0; i < m_ScreenClosureRenderers.Length; i++)
			{
				m_ScreenClosureRenderers[i].material.mainTexture = null;
			}
		}

		// Nulling the arrays keeps a later call from touching these renderers again until a start
		// or end method fills them anew.
		m_ScreenClosureRenderers = null;

		if (m_ScreenGrabRT)
		{
			// The texture is released and destroyed here. The next Setup call builds a new texture
			// through CreateRenderTexture.
			if (m_WorldCaptureCamera && m_WorldCaptureCamera.targetTexture == m_ScreenGrabRT)
			{
				m_WorldCaptureCamera.targetTexture = null;
				m_WorldCaptureCamera.enabled = false;
			}

			// Release frees the GPU memory and Destroy removes the object; nulling the field lets
			// the next Setup call rebuild it through CreateRenderTexture.
			m_ScreenGrabRT.Release();
			Destroy(m_ScreenGrabRT);
			m_ScreenGrabRT = null;
		}

		m_ScreenClosureObject.SetActive(false);
	}

	/// <summary>
	/// Hands the shared texture to the hero capture camera, which takes it from the world camera,
	/// and maps it onto the hero unlock meshes. It then hides the hero and enemy and plays the
	/// unlock, fullscreen-camera and hero animations.
	/// </summary>
	private void HeroUnlockStart ()
	{
		SetupHeroCamera();

		if (m_ScreenGrabRT && m_HeroUnlockedCaptureCamera)
		{
			m_ScreenHeroUnlockObject.SetActive(true);
			// This object uses plain MeshRenderers, so skinned renderers under it are not given
			// the grab.
			m_HeroUnlockRenderers = m_ScreenHeroUnlockObject.GetComponentsInChildren<MeshRenderer>();

			if (m_HeroUnlockRenderers != null && m_HeroUnlockRenderers.Length > 0)
			{
				for (int i = 0; i < m_HeroUnlockRenderers.Length; i++)
				{
					m_HeroUnlockRenderers[i].material.mainTexture = m_ScreenGrabRT;
				}
			}

			if (m_HeroUnlockedCaptureCamera.targetTexture == m_ScreenGrabRT)
			{
				if (m_HeroPrefab)
				{
					m_HeroPrefab.SetActive(false);
				}

				if (m_DevourerEnemyPrefab)
				{
					m_DevourerEnemyPrefab.SetActive(false);
				}

				if (m_DevourerCamera)
				{
					m_DevourerCamera.enabled = false;
				}

				if (m_HeroUnlocked_Hero)
				{
					m_HeroUnlocked_Hero.SetActive(true);
				}

				if (m_HeroUnlockedCaptureCamera)
				{
					m_HeroUnlockedCaptureCamera.enabled = true;
				}

				if (m_DevourerFullscreenCamera)
				{
					m_DevourerFullscreenCamera.enabled = true;
				}

				if (m_HeroUnlockFXPrefab)
				{
					Animator animator = m_HeroUnlockFXPrefab.GetComponent<Animator>();

					if (animator)
					{
						animator.SetTrigger("Go");
					}
				}

				if (m_DevourerFullscreenCamera)
				{
					Animator animator = m_DevourerFullscreenCamera.gameObject.GetComponent<Animator>();

					if (animator)
					{
						animator.SetTrigger("CriticalImpact");
					}
				}

				if (m_HeroUnlocked_Hero)
				{
					m_HeroUnlocked_Hero.SetActive(true);
					Animator animator = m_HeroUnlocked_Hero.GetComponentInChildren<Animator>();

					if (animator)
					{
						animator.SetTrigger("CriticalStrike");
					}
				}
			}
			else
			{
				// The field was just set equal to the flag, so flipping it makes them differ and
				// Update calls HeroUnlockStart again on the next frame.
				m_PreviousHeroActive = !m_PreviousHeroActive;
			}
		}
	}

	/// <summary>
	/// Turns the world capture camera back on, respawns the enemy and switches the unlock effect
	/// off. It leaves the hero unlock camera and hero as they are; DespawnDevourer later disables
	/// them.
	/// </summary>
	private void HeroUnlockEnd ()
	{
		if (m_WorldCaptureCamera)
		{
			m_WorldCaptureCamera.enabled = true;
		}

		if (m_DevourerEnemyPrefab)
		{
			m_DevourerEnemyPrefab.SetActive(true);

			Animator animator = m_DevourerEnemyPrefab.GetComponentInChildren<Animator>();

			if (animator)
			{
				animator.SetFloat("Respawn", 1f);
			}
		}

		if (m_HeroUnlockFXPrefab)
		{
			Animator animator = m_HeroUnlockFXPrefab.GetComponent<Animator>();

			if (animator)
			{
				animator.SetTrigger("Off");
			}
		}
	}
}
