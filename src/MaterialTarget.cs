/*
 * Binds a referenced material to a list of renderers. Apply clones the material once, sets its
 * _MainTex to the supplied texture and assigns the clone to the renderers. DestroyDynamicMaterial
 * later detaches and destroys that clone using the same renderer filter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.Utility;


[System.Serializable]
public class MaterialTarget
{
	[TemplateIDField(typeof(MaterialReferenceTemplate), "Material ref", "Material ref")]
	[SerializeField] private int                m_materialRef;

	[SerializeField] private int                     m_textureSize;
	[SerializeField] private List<Renderer>          renderers = new List<Renderer>();

	private Material                    dynamicMaterial;

	public Material DynamicMat { get { return dynamicMaterial; } }

	public int MaterialRef
	{
		get { return m_materialRef; }
	}

	public int TextureSize
	{
		get { return m_textureSize; }
	}

	public void Apply (Texture2D tex, List<MaterialProperty> properties, int a_gradientSet)
	{			
		if(tid.IsNull(m_materialRef))
		{
			return;
		}

		// The clone is created on the first Apply only; later calls reuse it and just swap the
		// texture, and a template that fails to load leaves the renderers unchanged.
		if (dynamicMaterial == null)
		{
			MaterialReferenceTemplate materialRef = MonoSingleton<AssetCacher>.Instance.CacheAsset<MaterialReferenceTemplate>(
				m_materialRef, 1, AssetCacher.FlushMethod.Remove);
			if(materialRef == null)
			{
				return;
			}
			                                                                        
			dynamicMaterial = new Material (materialRef.MaterialRef);
			dynamicMaterial.name = materialRef.MaterialRef.name + " (MT Ins)";
		}

		dynamicMaterial.SetTexture(BakedTexture.TARGET_TEXTURE, tex);
		for (int x = 0; x < renderers.Count; ++x)
		{
			if (renderers[x] == null)
			{
				continue;
			}

			// A renderer with no shared material signals that this is a dynamic object
			if (a_gradientSet < 0 && renderers[x].sharedMaterial != null)
			{
				continue;
			}

			renderers[x].material = dynamicMaterial;
		}
	}

	public void DestroyDynamicMaterial (int a_gradientSet)
	{
		if (dynamicMaterial != null)
		{
			for (int x = 0; x < renderers.Count; ++x)
			{
				if (renderers[x] == null)
					continue;

				// No shared material signals that this is a dynamic object
				if (a_gradientSet < 0 && renderers[x].sharedMaterial != null)
					continue;

				// Clears only renderers still holding this clone, leaving any material assigned
				// since then in place.
				if (renderers[x].material == dynamicMaterial)
				{
					renderers[x].material = null;
				}
			}

			UnityEngine.Object.Destroy(dynamicMaterial);
			dynamicMaterial = null;
		}
	}
}
