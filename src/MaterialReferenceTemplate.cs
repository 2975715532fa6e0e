/*
 * Template holding one material that MaterialTarget clones into its per-target dynamic material.
 */
using UnityEngine;

[CreateAssetMenu (menuName = "ScriptableObjects/Material Reference Template")]
public partial class MaterialReferenceTemplate : TemplateObject
{
	[SerializeField] private Material m_materialRef;
	public Material MaterialRef
	{
		get
		{ 
			return m_materialRef;
		}
	}
}
