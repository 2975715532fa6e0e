/*
 * Drives a texture bake for a list of material targets and pushes the result into their renderers.
 * Start or SetGradient calls RequestTexture. RequestTexture loads the params template and builds a
 * property list with the chosen gradient under _PalTex. It then either queues a bake on the
 * TextureBaker or, for a negative gradient index, applies the source material's _MainTex directly.
 * Completion goes through ApplyCompleteTexture, which updates every target, raises OnLoaded and
 * then drops the cached template and copied properties so the next request reloads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Platform.Utility;

public class BakedTexture : MonoBehaviour
{
	public const string TARGET_TEXTURE = "_MainTex";
	public const string GRADIENT_TEXTURE = "_PalTex";
	
	[TemplateIDField(typeof(BakedTextureParamsTemplate), "Baked Texture Params", "Baked Texture Params")]
	[SerializeField]
	private int m_paramsTID;

	protected bool m_bInitialized = false;

	public Action OnLoaded { get; set; }
	public bool Initialized { get { return m_bInitialized; } }
	public bool Requested 	{ get { return currentRequest != null; } }
	private TextureRequest currentRequest = null;

	/// <summary>
	/// Index into the params template's GradientSets; a negative value skips baking and selects the
	/// direct-apply branch in RequestTexture.
	/// </summary>
	[SerializeField] private int gradientSet = -1;
	[SerializeField] private List<MaterialTarget> targets = new List<MaterialTarget> ();
	public bool HasValidTargets
	{
		get { if (targets != null && targets.Count > 0) return true; return false; }
	}

	public IList<MaterialTarget> Targets
	{
		get { return targets.AsReadOnly (); }
	}

	private BakedTextureParamsTemplate m_paramsData;
	/// <summary>
	/// Loads the template lazily through AssetCacher and keeps it until ClearParamsData runs after
	/// each completion or invalidation; returns null whenever tid.IsNull(m_paramsTID) is true.
	/// </summary>
	private BakedTextureParamsTemplate ParamsData
	{
		get
		{
			if(tid.IsNull(m_paramsTID))
			{
				return null;
			}
			
			if(m_paramsData == null)
			{
				m_paramsData = MonoSingleton<AssetCacher>.Instance.CacheAsset<BakedTextureParamsTemplate>(
					m_paramsTID, 1, AssetCacher.FlushMethod.Remove);
			}
			
			return m_paramsData;
		}
	}

	public void Start ()
	{
		if (!m_bInitialized && currentRequest == null)
		{
			RequestTexture ();
		}
	}

	public void OnDestroy()
	{
		for(int i = 0; i < targets.Count; ++i)
		{
			targets[i].DestroyDynamicMaterial(gradientSet);
		}
	}
	
	public void SetGradientByName (string a_name)
	{
		// A missing name, unset ID or missing template falls back to gradient set 0; the scan
		// below takes the first case-insensitive ordinal match and skips null entries.
		if(string.IsNullOrEmpty(a_name)|| 
			tid.IsNull(m_paramsTID) || ParamsData == null)
		{
			SetGradient(0);
			return;
		}

		int gradSetIdx = -1;
		IList<GradientSet> gradSets = ParamsData.GradientSets;
		for(int i = 0; i < gradSets.Count && gradSetIdx == -1; ++i)
		{
			GradientSet gradSet = gradSets[i];
			if(gradSet != null && gradSet.Name.Equals(a_name, StringComparison.OrdinalIgnoreCase))
			{
				gradSetIdx = i;
			}
		}
		
		if(gradSetIdx == -1)
		{
			SetGradient(0);
			return;
		}
		
		SetGradient(gradSetIdx);
	}

	public void SetGradient (int g)
	{
		gradientSet = g;
		RequestTexture ();
	}

	private void OnTextureComplete (TextureRequest req)
	{
		ApplyCompleteTexture (req.TargetTexture);
	}
	private void ApplyCompleteTexture(Texture2D a_targetTexture)
	{
		for (int i =0; i < targets.Count; ++i)
		{
			targets[i].Apply(a_targetTexture, m_copiedProperties, gradientSet);
		}

		m_bInitialized = true;
		if (OnLoaded != null)
		{
			OnLoaded();
		}

		currentRequest = null;
		ClearParamsData();
	}

	private List<MaterialProperty> m_copiedProperties;
	public void RequestTexture ()
	{
		InvalidateRequest ();
		if (ParamsData == null || ParamsData.SourceMaterial == null)
			return;

		int texSize = TextureBaker.DEFAULT_TEXTURE_WIDTH;
		// Output size is the source _MainTex width if present, else the first target's
		// TextureSize, else 256; e.g. a 512-wide source gives 512, which the baker halves to 256
		// on low-memory devices when LowMemModel is set.
		Texture sourceTexture = ParamsData.SourceMaterial.GetTexture(TARGET_TEXTURE);
		if (sourceTexture == null && targets.Count > 0)
		{
			texSize = targets[0].TextureSize;
		}
		else
		if (sourceTexture != null)
		{
			texSize = sourceTexture.width;
		}

		if (gradientSet >= 0)
		{
			TextureBaker tb = TextureBaker.instance ?? FindObjectOfType<TextureBaker> ();

			if (tb != null)
			{
				CopyProperties(ParamsData);
				m_bInitialized = false;
				currentRequest = tb.RequestTexture (ParamsData.SourceMaterial, m_copiedProperties, 
					texSize, ParamsData.MipMap, OnTextureComplete, ParamsData.LowMemModel);
				if(m_bInitialized) // could be set to true if the request already completed
				{
					currentRequest = null;
				}
			}
			else
			{
				Platform.Logging.Logger.LogStatus ("BakedTexture", "Unable to find TextureBaker in Scene!");
				m_bInitialized = true;
			}
		}
		else
		{
			// With a negative gradient index there is no bake: the source texture is applied
			// as-is, and the targets only replace materials on renderers that have no shared
			// material.
			CopyProperties(ParamsData);
			ApplyCompleteTexture(ParamsData.SourceMaterial.GetTexture(TARGET_TEXTURE) as Texture2D);
		}
	}

	public void DisableRequest ()
	{
		m_bInitialized = true;
		InvalidateRequest ();
	}	
	
	private void InvalidateRequest()
	{
		if (currentRequest != null)
		{
			currentRequest.InValidate ();
			currentRequest = null;
			ClearParamsData();
		}
	}

	private void CopyProperties(BakedTextureParamsTemplate a_fromTemplate)
	{
		if (m_copiedProperties == null)
		{
			m_copiedProperties = new List<MaterialProperty> ();
		}

		m_copiedProperties.AddRange (a_fromTemplate.Properties);

		m_copiedProperties.RemoveAll ((MaterialProperty property) =>
		{
			return property.Name == GRADIENT_TEXTURE;
		});

		IList<GradientSet> gradientSets = a_fromTemplate.GradientSets;
		// With template gradient sets and a non-negative index, the set is referenced directly
		// (a_copy false); otherwise a GlobalGradientTexture entry carries the index for the
		// baker's GradientSetsData to resolve.
		if (gradientSets != null && gradientSets.Count > 0 && gradientSet >= 0)
		{
			m_copiedProperties.Add (new MaterialProperty (GRADIENT_TEXTURE, gradientSets[gradientSet], false));
		}
		else
		{
			m_copiedProperties.Add (new MaterialProperty (GRADIENT_TEXTURE, gradientSet));
		}
	}

	private void ClearParamsData()
	{
		// make sure we clear cached ref so it will be reloaded next time used
		m_paramsData = null;
		m_copiedProperties = null;
		// Also evicts the params template and every target's material reference from AssetCacher,
		// so each is fetched again by ID on next use.
		MonoSingleton<AssetCacher>.Instance.ClearItemFromCache (this.m_paramsTID);

		for(int i = 0; i < targets.Count; ++i)
		{
			MonoSingleton<AssetCacher>.Instance.ClearItemFromCache(targets[i].MaterialRef);
		}
	}
}
