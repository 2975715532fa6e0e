/*
 * Full-screen image effect for brightness, contrast, saturation, bloom blur, chromatic offset,
 * warp and vignette. OnRenderImage works out which of the three optional features are active and
 * picks a matching material from Game.instance.PostFXMaterials by index. It then packs the
 * inspector values into shader vectors. When blur is on, it first downsamples the source into a
 * half-size temporary texture through the shared downsample material and binds that as _BlurTex.
 * It falls back to a plain blit when effects are unsupported, the source is empty, Game.instance
 * is missing or either material is null.
 */
using UnityEngine;

/// <summary>
/// Lanritro post process effects (brightness, contract, saturation, bloom, blur, ...)
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Rendering/KI/PostFX Lanritro (Lite)")]
public class PostFX_Lanritro_Lite : MonoBehaviour 
{
    /// <summary>
    /// Values double as indices into Game.instance.PostFXMaterials: bloom adds 4, warp adds 2 and
    /// chroma adds 1, so the array needs eight entries in this order.
    /// </summary>
    private enum MaterialType
    {
        NoBloomNoChromaNoWarp=0,
        NoBloomChromaNoWarp=1,
        NoBloomNoChromaWarp=2,
        NoBloomChromaWarp=3,
        BloomNoChromaNoWarp=4,
        BloomChromaNoWarp = 5,
        BloomNoChromaWarp = 6,
        BloomChromaWarp = 7
    }
    
    /// <summary>
    /// Seconds accumulated in LateUpdate; drives the warp texture scroll.
    /// </summary>
    private float timeVar = 0;

    [SerializeField] [RangeAttribute(0f, 2f)] public float Brightness = 1.0f;

    [SerializeField] [RangeAttribute(0f, 2f)] public float Contrast = 1.0f;

    [SerializeField] [RangeAttribute(0f, 2f)] public float Saturation = 1.0f;

    [SerializeField] public bool BloomBlurEnabled = true;

    [SerializeField] [RangeAttribute(0f, 2f)] public float BloomThreshhold = 1.0f;

    [SerializeField] [RangeAttribute(0f, 10f)] public float BloomIntensity = 3.0f;

    [SerializeField] [RangeAttribute(0f, 2f)] public float BlurAmount;

    [SerializeField] [RangeAttribute(0f, 50f)] public float BlurSizeX = 5.0f;

    [SerializeField] [RangeAttribute(0f, 50f)] public float BlurSizeY = 5.0f;

    [SerializeField] [RangeAttribute(-1f, 1f)] public float InnerBlurPercent = 0.25f;

    [SerializeField] public bool ChromaEnabled;

    [SerializeField] [RangeAttribute(-5f, 5f)] public float ChromaAmount;

    [SerializeField] [RangeAttribute(-1f, 1f)] public float InnerChromaPercent = 0.25f;

    [SerializeField] public bool WarpEnabled;

    [SerializeField] public Texture2D WarpTexture;

    [SerializeField] [RangeAttribute(-20f, 20f)] public float WarpAmount;

    [SerializeField] [RangeAttribute(-20f, 20f)] public float WarpScale = 1f;

    [SerializeField] [RangeAttribute(-2f, 2f)] public float WarpScrollX;

    [SerializeField] [RangeAttribute(-2f, 2f)] public float WarpScrollY;

    [SerializeField] [RangeAttribute(-1f, 1f)] public float InnerWarpPercent = 0.25f;

    [SerializeField] public Color VignetteColor = new Color(0f, 0f, 0f, 0f);

    [SerializeField] [RangeAttribute(0f, 1f)] public float InnerCenterHeight = 0.3f;

    /// <summary>
    /// Set by CheckSupport in Start; when false, OnRenderImage takes the plain blit path.
    /// </summary>
    private bool isSupported = true;

    private void CheckSupport()
    {
        isSupported = true;
        if (!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures)
        {
            enabled = false;
            isSupported = false;      
        }		
    }
	
    private void Start()
    {
        CheckSupport();	
    }

    private void LateUpdate()
    {
        timeVar += Time.deltaTime;
    }
	
    private void DoDefaultRender(RenderTexture source, RenderTexture destination)
    {
		// Discarding the destination before the blit tells Unity its old contents need not be
		// preserved.
		if (destination != null)
			destination.DiscardContents();
		Graphics.Blit(source, destination);
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!isSupported || source.width == 0 || source.height == 0 || Game.instance == null)
        {
            DoDefaultRender(source, destination);
            return;
        }
		
        bool useBlur = BloomBlurEnabled && (BlurSizeX > 0f || BlurSizeY > 0f);
        bool useChroma = ChromaEnabled && ChromaAmount != 0.0f;
        bool useWarp = WarpEnabled && WarpTexture != null && WarpAmount != 0.0f;

        MaterialType matType = MaterialType.NoBloomNoChromaNoWarp;

        // Covers seven of the eight combinations; with no feature active, matType keeps its
        // initial no-bloom value.
        if ((useBlur && useChroma) && useWarp) 
            matType = MaterialType.BloomChromaWarp;
        else if (useBlur && !useChroma && useWarp)
            matType = MaterialType.BloomNoChromaWarp;
        else if (useBlur && useChroma && !useWarp)
            matType = MaterialType.BloomChromaNoWarp;
        else if (useBlur && !useChroma && !useWarp)
            matType = MaterialType.BloomNoChromaNoWarp;

        else if (!useBlur && useChroma && useWarp)
            matType = MaterialType.NoBloomChromaWarp;
        else if (!useBlur && !useChroma && useWarp)
            matType = MaterialType.NoBloomNoChromaWarp;
        else if (!useBlur && useChroma && !useWarp)
            matType = MaterialType.NoBloomChromaNoWarp;

        Vector4 innerVals = new Vector4(
            Mathf.Clamp(InnerBlurPercent, -1f, 1f), 
            Mathf.Clamp(InnerChromaPercent, -1f, 1f), 
            Mathf.Clamp(InnerWarpPercent, -1f, 1f),
            Mathf.Clamp(InnerCenterHeight, 0.0f, 1.0f)
       );
       // Brightness is shifted so the default 1 becomes 0 and the range 0..2 becomes -1..1;
       // BlurAmount goes in w.
       Vector4 imgParams = new Vector4(-1.0f + Mathf.Max(0f, Brightness), Mathf.Max(0f, Contrast), Mathf.Max(0f, Saturation),  Mathf.Clamp(BlurAmount, 0.0f, 2.0f));
       
       // The threshold is lowered by 0.1 and clamped at zero, so the default 1.0 is sent as 0.9.
       Vector4 bloomParams = new Vector4(
            Mathf.Max(0f, BlurSizeX),
            Mathf.Max(0f, BlurSizeY),
            Mathf.Max(0f, BloomThreshhold - 0.1f),
            Mathf.Max(0f, BloomIntensity)
       );
      

        Material mat = Game.instance.PostFXMaterials[(int)matType];
        Material downSampleMat = Game.instance.PostFXDownsampleMaterial;

        if (mat == null || downSampleMat == null) 
        {
            DoDefaultRender(source, destination);
            return;
        }

        RenderTexture rtBlur = null;

        if (useBlur)
        {
            float renderPercent = 0.5f;
            float percentDivider = 1.0f / renderPercent;

            // Half resolution rounded up: a 1920x1081 source gives a 960x541 blur texture.
            int bWidth = Mathf.CeilToInt(source.width / percentDivider);
            int bHeight = Mathf.CeilToInt(source.height / percentDivider);

            rtBlur = RenderTexture.GetTemporary(bWidth, bHeight, 0, source.format);
			rtBlur.DiscardContents();
            rtBlur.filterMode = source.filterMode;

            RenderTexture.active = rtBlur;
            // Clears the temporary texture's colour to opaque black before the downsample pass
            // writes it.
            GL.Clear(false, true, new Color(0f, 0f, 0f, 1f));
            downSampleMat.SetVector("_InnerParams", innerVals);
            downSampleMat.SetVector("_ImgParams", imgParams);
            downSampleMat.SetVector("_BloomParams", bloomParams);
            Graphics.Blit(source, rtBlur, downSampleMat);

            mat.SetTexture("_BlurTex", rtBlur);
        }

        if (useWarp)
        {
            float warpX = timeVar * WarpScrollX;
            float warpY = timeVar * WarpScrollY;

            // Keeps only the fractional scroll part: timeVar 3.7 with WarpScrollX 0.5 gives 1.85,
            // then 0.85, which is sent as 1.35 after the 0.5 offset.
            warpX = warpX - Mathf.Floor(warpX);
            warpY = warpY - Mathf.Floor(warpY);

            mat.SetTexture("_WarpTex", WarpTexture);
            mat.SetVector("_WarpParams", new Vector4(WarpScale, WarpAmount * 0.1f, warpX + 0.5f, warpY + 0.5f));
        }

        if (useChroma)
        {
            // Four scaled copies of ChromaAmount; an amount of 5 gives (0.05, -0.1, 0.075, -0.04).
            mat.SetVector("_ChromaParams", new Vector4(ChromaAmount * 0.01f, ChromaAmount * -0.02f, ChromaAmount * 0.015f, ChromaAmount * -0.008f));
        }

        mat.SetVector("_BloomParams", bloomParams);
        mat.SetVector("_ImgParams", imgParams);
        mat.SetVector("_InnerParams", innerVals);
        // Vignette alpha is remapped from 0..1 to -1..1, so the default transparent colour sends
        // -1.
        mat.SetVector("_VignetteCol", new Vector4(VignetteColor.r, VignetteColor.g, VignetteColor.b, (VignetteColor.a * 2.0f)- 1.0f));

		if (destination != null)
			destination.DiscardContents();
        Graphics.Blit(source, destination, mat);
        // rtBlur is only allocated when useBlur is true, which requires BloomBlurEnabled, so this
        // releases the temporary texture taken above.
        if (BloomBlurEnabled && rtBlur)
        {
            RenderTexture.ReleaseTemporary(rtBlur);
        }
    }
}
