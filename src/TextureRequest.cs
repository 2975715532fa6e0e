/*
 * Holds one texture bake: copies of the source material and the property list, the size, mip flag,
 * completion callback and cache-bypass flag. Completion marks it done, runs the callback and then
 * destroys the material copy. Clear also destroys the target texture.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class TextureRequest
{
	public TextureRequest(Material src, List<MaterialProperty> props, int size, bool mip, Action<TextureRequest> onComplete, bool a_byPass = false, int a_id = 0) 
	{
		MipMap = mip;
		m_cacheID = a_id;
		if(m_cacheID == 0)
		{
			m_cacheID = CacheID;
		}
		// The material and the property list are both copied, so later changes by the caller do
		// not alter this request.
		SourceMaterial = new Material(src);
		Properties = new List<MaterialProperty>();
		Properties.AddRange(props);
		TextureSize = size;
		TextureCompleteEvent = onComplete;
		BypassCache = a_byPass;
	}
	
	public Material SourceMaterial { get; set; }
	public int TextureSize { get; set; }
	public bool MipMap { get; set; }
	public List<MaterialProperty> Properties { get; private set; }
	
	public Texture2D TargetTexture { get; set; }
	public TextureFormat Format { get; set; }
	public Action<TextureRequest> TextureCompleteEvent { get; set; }
	
	public bool BypassCache { get; set; }
	public bool IsComplete { get; private set; }
	
	private int m_cacheID = 0;
	public int CacheID
	{
		get 
		{ 
			// Zero means not computed. Without a material it returns 0 and caches nothing, so a
			// later read can still compute it.
			if (m_cacheID == 0)
			{
				if (SourceMaterial == null)
				{
					return 0;
				}
				m_cacheID = GenerateID(SourceMaterial, Properties, TextureSize, MipMap);
			}
			
			return m_cacheID; 
		}
	}
						
						
	public bool IsValid
	{
		get { return TextureCompleteEvent != null && SourceMaterial != null; }
	}
	
	/// <summary>
	/// Clearing the callback makes IsValid false, and zeroing the ID forces it to be regenerated.
	/// </summary>
	public void InValidate()
	{
		m_cacheID = 0;
		TextureCompleteEvent = null;
		IsComplete = false; 
	}
	
	public void Clear()
	{
		InValidate();
		if (TargetTexture != null)
		{
			UnityEngine.Object.Destroy(TargetTexture);
		}	
		ReleaseSourceMaterial();
	}
	
	/// <summary>
	/// The callback runs before the material copy is destroyed, so a handler can still read
	/// SourceMaterial.
	/// </summary>
	public void OnTextureComplete()
	{
		IsComplete = true;
		if (TextureCompleteEvent != null)
		{
			TextureCompleteEvent(this);
		}
		ReleaseSourceMaterial();
	}
	
	private void ReleaseSourceMaterial()
	{
		if (SourceMaterial != null)
		{
			UnityEngine.Object.Destroy(SourceMaterial);
			SourceMaterial = null;
		}
	}
 	
	public static int GenerateID(Material src, List<MaterialProperty> props, int size, bool mip)
	{
		// For example, name hash h, size 256 and mip on gives h+257, the same as size 257 with mip
		// off. Adding property hashes ignores their order, and the int sum wraps on overflow.
		int hashCode = src.name.GetHashCode() + (size + ((mip) ? 1 : 0));
		if(props != null)
		{
			for(int i = 0; i < props.Count; i++)
			{
				hashCode += props[i].GetHashCode();
			}
		}
		return hashCode;
	}
}
