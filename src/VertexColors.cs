/*
 * Pushes m_vertexColor into a material colour property (default _TintColor) on the MeshRenderer's
 * material, reapplying it in Update only when the colour differs from the last one applied.
 */
using UnityEngine;
using Random=UnityEngine.Random;

public class VertexColors : MonoBehaviour
{
	[SerializeField]
	protected MeshRenderer m_meshRenderer;
	[SerializeField]
	protected string m_materialColorProperty;
	protected Color m_previousColor=new Color(1,1,1);
	
	[SerializeField] protected Color m_vertexColor=new Color(1,1,1,1);
	
	protected Mesh m_currentMesh;
	protected Color[] m_initialColors;
  	
	private void Start()
	{
		if (m_meshRenderer==null)
		{
			m_meshRenderer=GetComponent<MeshRenderer>();
		}
		
		if(string.IsNullOrEmpty(m_materialColorProperty))
		{
			m_materialColorProperty="_TintColor";	
		}
		
		UpdateColors();
	}
	
	private void Update()
	{	
		if (m_meshRenderer==null)
		{
			return;
		}
		
		if (m_vertexColor==m_previousColor)
		{
			return;
		}
			
		UpdateColors();
	}
	
	private void UpdateColors()
	{
		m_meshRenderer.material.SetColor(m_materialColorProperty, m_vertexColor);
		// Remembered so Update skips SetColor until the serialized colour changes.
		m_previousColor=m_vertexColor;
	}
}
