/*
 * Serialized template holding the inputs for one BakedTexture: source material, mipmap and
 * low-memory flags, gradient sets and extra material properties, all exposed read-only.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu (menuName = "ScriptableObjects/Baked Texture Parmas Template")]
public partial class BakedTextureParamsTemplate : TemplateObject
{
	[SerializeField] private Material 				    sourceMaterial;
	[SerializeField] private bool					    m_mipmap = true;

	[SerializeField] private List<GradientSet> 		    m_gradientSets = new List<GradientSet>();
    [SerializeField] private List<MaterialProperty>	    m_properties = new List<MaterialProperty>();
	[SerializeField] private bool                       m_lowMemModel = true;

	public bool MipMap { get { return m_mipmap; }}
	/// <summary>
	/// Read-only wrapper; BakedTexture picks an entry from it by index.
	/// </summary>
	public IList<GradientSet> GradientSets	
	{ 
		get { return m_gradientSets.AsReadOnly (); } 
	}
    public IList<MaterialProperty> Properties 
    { 
        get { return m_properties.AsReadOnly (); } 
    }
    /// <summary>
    /// When true, TextureBaker halves the requested size if SystemProfile.LowMemory is set.
    /// </summary>
    public bool LowMemModel
    {
        get { return m_lowMemModel; }
    }
	public Material SourceMaterial { get { return sourceMaterial; }}
}
