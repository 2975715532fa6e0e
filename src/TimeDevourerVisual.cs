/*
 * Runs a two-stage full-screen effect around a devourer enemy: a tear that shows a frozen frame of
 * the screen, then a close that shows a live camera feed. Init must run with a planet controller
 * before TriggerTimeDevourer. The trigger coroutine waits until the current fight has an enemy
 * object and the planet has stopped rotating. It then grabs the screen into a half-size render
 * texture, swaps the world environment and sound, hides the current world and spawns the devourer.
 * DevourerEnd swaps the snapshot for a texture that the grab camera fills every frame and starts
 * the close animation. This class creates the render textures and per-renderer material copies,
 * and frees them in OnDisable and CleanupMaterials.
 */
using System.Collections;
using UnityEngine;
using Platform.Utility;
using Platform.Logging;
// Used for the Time Devourer visual effects and
// the Screen Tear and Screen Close effects.
public class TimeDevourerVisual : MonoBehaviour
{
    /// <summary>
    /// Trigger names passed to SetTrigger on the tear animator and the close animator respectively.
    /// </summary>
    public const string ANIM_SCREEN_TEAR = "Go";
    public const string ANIM_SCREEN_CLOSE = "Go";

    [SerializeField] protected GameObject   m_DevourerFXPrefab;
    [SerializeField] protected Camera       m_ScreenGrabCamera;
    [SerializeField] protected GameObject   m_ScreenTransitionObject;
    [SerializeField] protected Animator     m_screenTearAnimator;
    [SerializeField] protected Animator     m_screenCloseAnimator;
    [SerializeField] protected GameObject   m_ScreenClosureObject;
    [SerializeField] protected World        m_world = null;
    public    GameObject ScreenTransitionObject { get { return m_ScreenTransitionObject; } } 
    public    World      World                  { get { return m_world; } }

    /// <summary>
    /// Set by Init; the trigger coroutine keeps waiting while this is null.
    /// </summary>
    private PlanetController                m_planetController      = null;
    private bool                            m_devourerSpawned       = false;
    public  bool                            HasDevourerSpawned      { get { return m_devourerSpawned; } }

    private GameObject                      m_timeDevourerEnemy     = null;
    /// <summary>
    /// Collected from the overlay objects' children, inactive ones included, so they are found
    /// while the overlays are switched off.
    /// </summary>
    private SkinnedMeshRenderer[]           m_screenTransitionRenderers = null;
    private SkinnedMeshRenderer[]           m_screenClosureRenderers = null;
    /// <summary>
    /// Half-screen snapshot used by the tear; created in GetScreenImage and released in DevourerEnd
    /// or OnDisable.
    /// </summary>
    private RenderTexture                   m_transitionRT          = null;
    private Animator                        m_TransitionAnimator    = null;
    /// <summary>
    /// Texture the grab camera renders into during the close phase.
    /// </summary>
    private RenderTexture                   m_ScreenGrabRT          = null;
    /// <summary>
    /// Cached from Game.instance.poolRoot; it is switched off just before the snapshot render, so
    /// its objects are left out of the captured frame, and switched back on in SpawnDevourer and
    /// DespawnDevourer.
    /// </summary>
    private GameObject                      m_PoolRoot              = null;

    /// <summary>
    /// Index i belongs to renderer i in the matching renderer array. Each copy is made on first use
    /// and destroyed by CleanupMaterials.
    /// </summary>
    private Material[]                      m_instancedTransitionMaterials;
    private Material[]                      m_instancedClosureMaterials;

    public void Start()
    {
        // Start sizes both material arrays from the renderer counts, so it must run before
        // GetScreenImage or DevourerEnd index into them.
        m_screenTransitionRenderers = m_ScreenTransitionObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        m_instancedTransitionMaterials = new Material[m_screenTransitionRenderers.Length];
        
        m_screenClosureRenderers = m_ScreenClosureObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        m_instancedClosureMaterials = new Material[m_screenClosureRenderers.Length];
    }

    /// <summary>
    /// Each render texture is released and then destroyed so its GPU memory is freed. The overlays
    /// are hidden and the material copies destroyed, so a later enable starts with no textures.
    /// </summary>
    private void OnDisable()
    {
        if (m_ScreenGrabRT != null)
        {
            m_ScreenGrabRT.Release();
            Destroy(m_ScreenGrabRT);
            m_ScreenGrabRT = null;
        }

        if (m_transitionRT != null)
        {
            m_transitionRT.Release();
            Destroy(m_transitionRT);
            m_transitionRT = null; 
        }

        if (m_ScreenTransitionObject != null)
        {
            m_ScreenTransitionObject.SetActive(false);
        }

        if (m_ScreenClosureObject != null)
        {
            m_ScreenClosureObject.SetActive(false);
        }

        CleanupMaterials();
    }

    /// <summary>
    /// The renderer array is cleared here, but the material arrays keep their size from Start. A
    /// later GetScreenImage fetches the renderers again, while the closure path still works.
    /// </summary>
    private void Reset()
    {
        m_planetController       = null;
        m_timeDevourerEnemy      = null;
        m_screenTransitionRenderers = null;
        m_TransitionAnimator     = null;
        m_PoolRoot               = null;
        m_devourerSpawned        = false;
        CleanupMaterials();
    }

    public void Init(PlanetController a_planetController)
    {
        // Reset clears the previous run's state, including the spawned flag, before the new
        // controller is stored.
        Reset();
        m_planetController = a_planetController;
    }

    public void TriggerTimeDevourer()
    {
        StartCoroutine(TriggerTimeDevourerCR());
    }

    private IEnumerator TriggerTimeDevourerCR()
    {
        yield return null;

        // These are needed for the fixed world.
        while ((Game.instance.CurrentFight == null) || // Keeps NPE from being thrown
            ((Game.instance.CurrentFight.EnemyObject == null) || // Not initialized
            ((m_planetController == null) || // Not initialized
            m_planetController.IsRotating))) // Can't be in motion)
        {
            // Polls once per frame with no timeout, so the effect never starts if the fight, its
            // enemy or the controller never appears, or if the planet keeps rotating.
            yield return null;
        }

        // Cached for SpawnDevourer and DespawnDevourer.
        m_timeDevourerEnemy = Game.instance.CurrentFight.EnemyObject;
        
        // Turn off the enemy so that there's no chance of collision with the screen tear/close.
        m_timeDevourerEnemy.transform.GetChild(0).gameObject.SetActive(false);
        // The enemy's first child is hidden before GetScreenImage renders, so it is absent from
        // the snapshot. Each yield moves the next step to a later frame.
        yield return null;

        // Screen Grab for screen tear effect
        GetScreenImage();
        // The world swap comes a frame after the grab, while the tear overlay still shows the
        // captured old world.
        yield return null;

        // Change world for devoured revealed
        m_world.SetWorldEnvironment(string.Empty);

        // Change sounds for things - this should be the new world.
        m_world.SetSound(Game.instance.CurrentFight.Position);

        // Turn on TSM stuff in TSM cameras that don't have it
        Game.instance.SetTriggerOnCurrentCamera("TD_Enabled");

        // Set the visibility of the the stages we want
        // These need to be after all the world SFX changes, as they will change the SFX based on the world set.
        m_planetController.HideCurrentWorld();

        // Shown again only after the world has been swapped and hidden.
        m_timeDevourerEnemy.transform.GetChild(0).gameObject.SetActive(true);
        
        SpawnDevourer();
    }

    private void GetScreenImage()
    {
        // Enable the transition objects
        m_ScreenTransitionObject.SetActive(true);

        // The pool root and the transition animator are looked up once and reused until Reset
        // clears them.
        if (m_PoolRoot == null)
        {
            m_PoolRoot = Game.instance.poolRoot;
        }

        if (m_screenTransitionRenderers == null)
        {
            m_screenTransitionRenderers = m_ScreenTransitionObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        }

        if (m_screenTransitionRenderers != null &&
            m_screenTransitionRenderers.Length > 0)
        {
            for (int i = 0; i < m_screenTransitionRenderers.Length; ++i)
            {
                m_screenTransitionRenderers[i].enabled = true;
            }
        }

        if (m_TransitionAnimator == null)
        {
            m_TransitionAnimator = m_ScreenTransitionObject.GetComponent<Animator>();
        }

        // Example: a 1920x1080 screen gives a 960x540 texture with a 16-bit depth buffer.
        var format = EverUIUtils.GetRTFormat();

        var width   = Screen.width/2;
        var height  = Screen.height/2;

        m_transitionRT = new RenderTexture(width, height, 16, format);
        m_transitionRT.name = "TearRT " + width + "x" + height + " format " + format;
        m_transitionRT.Create();

        if (m_ScreenGrabCamera == null ||
            m_transitionRT == null ||
            m_screenTransitionRenderers == null ||
            m_screenTransitionRenderers.Length == 0)
        {
            // On this early return the texture is already created, but no material points at it
            // and the pool root stays active.
            return;
        }

        if (m_PoolRoot)
        {
            m_PoolRoot.SetActive(false);
        }

        // RenderTexture.active is restored after the manual Render, so later rendering goes to the
        // previous target.
        var old = RenderTexture.active;

        m_ScreenGrabCamera.enabled = true;
        m_ScreenGrabCamera.targetTexture = m_transitionRT;

        RenderTexture.active = m_ScreenGrabCamera.targetTexture;
        m_ScreenGrabCamera.Render();

        RenderTexture.active = old;
        // The target is cleared right after the single Render, so the camera stops writing into
        // the snapshot; it is disabled at the end of the method.
        m_ScreenGrabCamera.targetTexture = null;

        for (int i = 0; i < m_screenTransitionRenderers.Length; ++i)
        {
            // A copy is made once per index and reused until CleanupMaterials. Only its
            // mainTexture is pointed at the new snapshot.
            if (m_instancedTransitionMaterials[i] == null)
            {
                m_instancedTransitionMaterials[i] = new Material(m_screenTransitionRenderers[i].material);
            }
            m_instancedTransitionMaterials[i].mainTexture = m_transitionRT;
            m_screenTransitionRenderers[i].enabled = true;
            m_screenTransitionRenderers[i].material = m_instancedTransitionMaterials[i];
        }

        m_ScreenGrabCamera.enabled = false;
    }

    /// <summary>
    /// Turns on the enemy and FX, sets DevourerOn on the transition animator, fires Spawn on the
    /// first Animator found under the enemy and fires the tear trigger. It is the only place that
    /// sets the spawned flag to true.
    /// </summary>
    private void SpawnDevourer()
    {
        if (m_PoolRoot)
        {
            m_PoolRoot.SetActive(true);
        }

        m_timeDevourerEnemy.SetActive(true);
        m_DevourerFXPrefab.SetActive(true);

        if (m_TransitionAnimator)
        {
            m_TransitionAnimator.SetBool("DevourerOn", true);
        }

        Animator enemyAnim = m_timeDevourerEnemy.GetComponentInChildren<Animator>();
        if (enemyAnim)
        {
            enemyAnim.SetTrigger("Spawn");
        }

        if (m_screenTearAnimator != null)
        {
            m_screenTearAnimator.SetTrigger(ANIM_SCREEN_TEAR);
        }

        m_devourerSpawned = true;
    }

    public void SetSound(CombatPosition a_position)
    {
        m_world.SetSound(a_position);
    }

    /// <summary>
    /// Each step is guarded, so this may be called before anything was spawned. HasDevourerSpawned
    /// stays true until Init resets it.
    /// </summary>
    public void DespawnDevourer()
    {
        if (m_PoolRoot)
        {
            m_PoolRoot.SetActive(true);
        }

        if (m_timeDevourerEnemy)
        {
            m_timeDevourerEnemy.SetActive(false);
        }

        if (m_TransitionAnimator)
        {
            m_TransitionAnimator.SetBool("DevourerOn", false);
        }

        if (m_world != null)
        {
            m_world.UnloadWorldPlaylist();
        }
    }

    private void CreateRenderTexture()
    {
        if (m_ScreenGrabRT != null)
        {
            m_ScreenGrabRT.Release();
            Destroy(m_ScreenGrabRT);
        }

        // Width is derived from screen height at a 3:4 ratio, then halved with integer division.
        // Example: height 1080 gives FloorToInt(810) / 2 = 405 wide and 540 high.
        int width   = Mathf.FloorToInt(Screen.height * 0.75f)/2;
        int height  = Screen.height/2;

        var format = EverUIUtils.GetRTFormat();

        m_ScreenGrabRT = new RenderTexture(width, height, 16, format);
        m_ScreenGrabRT.name = "ScreenCloseRT " + width + "x" + height + " format " + format;
        m_ScreenGrabRT.Create();
    }

    private void SetupWorldCamera()
    {
        // The camera stays enabled with this target, so it renders into ScreenGrabRT every frame.
        // Nothing happens if either the camera or the texture is missing.
        if (m_ScreenGrabCamera && m_ScreenGrabRT)
        {
            m_ScreenGrabCamera.enabled = true;
            m_ScreenGrabCamera.targetTexture = m_ScreenGrabRT;
        }
    }

    public void DevourerEnd()
    {
        // The tear snapshot and every material copy are freed before the close texture is created,
        // so no copy keeps pointing at the destroyed texture.
        if (m_transitionRT != null)
        {
            m_transitionRT.Release();
            Destroy(m_transitionRT);
            m_transitionRT = null;
        }

        CleanupMaterials();
        CreateRenderTexture();
        SetupWorldCamera();

        // The closure setup runs only when both the texture and the camera exist. The Game
        // triggers and the skybox step below run either way.
        if (m_ScreenGrabRT && m_ScreenGrabCamera)
        {
            m_ScreenClosureObject.SetActive(true);

            if (!m_screenClosureRenderers.IsNullOrEmpty())
            {
                for (int i = 0; i < m_screenClosureRenderers.Length; i++)
                {
                    // Indexes the closure material array sized in Start; copies are rebuilt here
                    // because CleanupMaterials just destroyed them.
                    if (m_instancedClosureMaterials[i] == null)
                    {
                        m_instancedClosureMaterials[i] = new Material(m_screenClosureRenderers[i].material);
                    }
                    m_instancedClosureMaterials[i].mainTexture = m_ScreenGrabRT;
                    m_screenClosureRenderers[i].enabled = true;
                    m_screenClosureRenderers[i].material = m_instancedClosureMaterials[i];
                }
            }

            m_ScreenTransitionObject.SetActive(false);

            // This holds when SetupWorldCamera assigned the texture, so the close animation starts
            // only when the camera is feeding the closure overlay.
            if (m_ScreenGrabCamera.targetTexture == m_ScreenGrabRT)
            {
                if (m_ScreenClosureObject)
                {
                    m_ScreenClosureObject.SetActive(true);
                }

                if (m_screenCloseAnimator != null)
                {
                    m_screenCloseAnimator.SetTrigger(ANIM_SCREEN_CLOSE);
                }
            }
        }
        
        if (Game.instance != null)
        {
            // Turn off TSM stuff in TSM cameras that don't have it
            Game.instance.SetTriggerOnCurrentCamera("TD_Disabled");
        }

        // Turn off particles for drop shadows
        if (Game.instance != null && Game.instance.currentSkybox != null)
        {
            // Without a GameObjectEnabler on the skybox the error is logged and the method
            // returns. This is its last step, so nothing else is skipped.
            GameObjectEnabler skyboxGameObjectEnabler = Game.instance.currentSkybox.GetComponent<GameObjectEnabler>();
            if (skyboxGameObjectEnabler == null)
            {
                Platform.Logging.Logger.LogError("TimeDevourerVisual", "Unable get GameObjectEnabler to turn off particles - " + Game.instance.currentSkybox);
                return;
            }

            skyboxGameObjectEnabler.Disable();
        }
    }

    private void CleanupMaterials()
    {
        // Entries are destroyed and set to null, but the arrays keep their lengths, so the next
        // use rebuilds copies index by index. Null or empty arrays are left alone.
        if (!m_instancedTransitionMaterials.IsNullOrEmpty())
        {
            for (int i = 0; i < m_instancedTransitionMaterials.Length; i++)
            {
                if (m_instancedTransitionMaterials[i] != null)
                {
                    Destroy(m_instancedTransitionMaterials[i]);
                    m_instancedTransitionMaterials[i] = null;
                }
            }
        }

        if (!m_instancedClosureMaterials.IsNullOrEmpty())
        {
            for (int i = 0; i < m_instancedClosureMaterials.Length; i++)
            {
                if (m_instancedClosureMaterials[i] != null)
                {
                    Destroy(m_instancedClosureMaterials[i]);
                    m_instancedClosureMaterials[i] = null;
                }
            }
        }
    }
}
