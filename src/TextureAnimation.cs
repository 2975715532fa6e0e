/*
 * Animates one texture property on one of the renderer's materials each frame. Start maps the
 * target enum to a shader property name. It removes the component when the material index is out
 * of range or that material lacks the property, so LateUpdate can index materials without checks.
 * LateUpdate either scrolls the texture offset or grows its scale by m_animationRate per second;
 * other animation types do nothing.
 */
using UnityEngine;

/// <summary>
/// Adds animation to textures on a material, such as scrolling and scaling.
/// </summary>
public class TextureAnimation : MonoBehaviour
{
	public enum TextureAnimationType
	{
		None,
		Scroll,
		Scale,
		Timed,
		PingPong
	}
	
	public enum TextureAnimationTarget
	{
		None,
		Diffuse,
		ShadowMap,
		Falloff,
		Warp,
		Emissive
	}
	
	public TextureAnimationType m_animationType = TextureAnimationType.None;
	
	public TextureAnimationTarget m_animationTarget = TextureAnimationTarget.None;
	
	public Vector2 m_animationRate = new Vector2( 1.0f, 0.0f );
	
	public int m_materialIndex = 0;

	private string m_propertyName = "_MainTex";
	
	/// <summary>
	/// Shared accumulator for both modes: a wrapped offset when scrolling, an unwrapped scale when
	/// scaling.
	/// </summary>
	private Vector2 m_UVOffset = Vector2.zero;
	
	// Use this for initialization
	void Start() {	
		
		// Switch on target and assign shader property
		switch( m_animationTarget )
		{
			case TextureAnimationTarget.Diffuse:
				m_propertyName = "_MainTex";
				break;
			case TextureAnimationTarget.ShadowMap:
				m_propertyName = "_ShadowTex";
				break;
			case TextureAnimationTarget.Falloff:
				m_propertyName = "_FalloffTex";
				break;
			case TextureAnimationTarget.Warp:
				m_propertyName = "_WarpTex";
				break;
			case TextureAnimationTarget.Emissive:
				m_propertyName = "_EmisTex";
				break;
			default:
				m_propertyName = "_MainTex";
				break;
		}
		
		// Also rejects renderers with no materials, since any index then fails.
		if( m_materialIndex >= GetComponent<Renderer>().materials.Length || m_materialIndex < 0 || GetComponent<Renderer>().materials.Length <= 0 )
		{
			Destroy( this );
			return;	
		}
		
		if( !GetComponent<Renderer>().materials[m_materialIndex].HasProperty(m_propertyName) )
		{
			Destroy( this );
			return;
		}
	}

    void LateUpdate()
    {
        switch (m_animationType)
        {
            case TextureAnimationType.Scroll:
                m_UVOffset += (m_animationRate * Time.deltaTime);
                // Wraps each component into [0,1): an offset of 1.25 becomes 0.25, and -0.25
                // becomes 0.75.
                m_UVOffset[0] -= (float)(Mathf.Floor(m_UVOffset[0]));
                m_UVOffset[1] -= (float)(Mathf.Floor(m_UVOffset[1]));

                if (GetComponent<Renderer>().enabled)
                {
                    GetComponent<Renderer>().materials[m_materialIndex].SetTextureOffset(m_propertyName, m_UVOffset);
                }

                break;
            case TextureAnimationType.Scale:
                // Not wrapped and starting from zero, so with rate (1, 0) the X scale is about 2
                // after two seconds while Y stays 0.
                m_UVOffset += (m_animationRate * Time.deltaTime);

                if (GetComponent<Renderer>().enabled)
                {
                    GetComponent<Renderer>().materials[m_materialIndex].SetTextureScale(m_propertyName, m_UVOffset);
                }
                break;
        }
    }
}
