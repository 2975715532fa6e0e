/*
 * Feeds a text material's _Params vector with the font size divided by the glyph texture's width
 * and height. It works for either a UI Text or a TextMesh on the same object. Start and OnEnable
 * reset all cached state and recompute. Update recomputes only when the texture was missing, its
 * size changed or the font size changed.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[AddComponentMenu("UI/Effects/KI/UI Text Pixel Size")]
public class UI_Text_PixelSize : MonoBehaviour {
	float m_TextureW, m_TextureH;
	float m_FontSize, m_PrevSize;
	Text m_Text;
	TextMesh m_TextMesh;
	Material m_Material;
	Texture m_MainTex;
	
	void clearParams()
	{
		m_TextureW = 0.0f;
		m_TextureH = 0.0f;
		
		m_FontSize = 0.0f;
		m_PrevSize = 0.0f;
		
		m_Text = null;
		m_TextMesh = null;
		m_Material = null;
		m_MainTex = null;
	}
	
	void updateParams()
	{
		// Components and material are looked up only while neither text component is cached;
		// clearParams forces a fresh lookup.
		if( m_Text == null && m_TextMesh == null ) {
			m_Text = gameObject.GetComponent<Text>();
			m_TextMesh = gameObject.GetComponent<TextMesh>();
			
			if( m_Material == null ) {
				if( m_Text != null ) {
					m_Material = m_Text.material;
				}
				else if( m_TextMesh != null ) {
					MeshRenderer rend = GetComponent<MeshRenderer>();
					if( rend ) {
						m_Material = rend.sharedMaterial;
					}
				}
			}			
		}
		
		if( m_Text != null ) {
			m_FontSize = m_Text.cachedTextGenerator.fontSizeUsedForBestFit;
		}
		else if( m_TextMesh != null ) {
			m_FontSize = m_TextMesh.fontSize;
		}
		
		if( m_MainTex == null || m_TextureW != m_MainTex.width || m_TextureH != m_MainTex.height || m_FontSize != m_PrevSize  ) {
			if( m_Material != null ) {
				if( m_MainTex == null ) {
					m_MainTex = m_Material.mainTexture;
				}
				
				if( m_MainTex != null && m_Material.HasProperty("_Params") ) {
					
					Vector4 params_ = new Vector4(0.0f,0.0f,0.0f,0.0f);
					
					m_TextureW = m_MainTex.width;
					m_TextureH = m_MainTex.height;
					
					if( m_TextureW != 0 ) {
						// Example: font size 32 on a 512-wide texture gives 32 / 512 * 0.005 =
						// 0.0003125; a zero dimension leaves that component at 0.
						params_.x = 1.0f / m_TextureW * m_FontSize * 0.005f;
					}
					if( m_TextureH != 0 ) {
						params_.y = 1.0f / m_TextureH * m_FontSize * 0.005f;
					}
					m_Material.SetVector("_Params", params_);
				}
				
				m_PrevSize = m_FontSize;
			}
		}
	}
	
	void Start() {
		clearParams();
		updateParams();
	}
	
	void OnEnable() {
		clearParams();
		updateParams();
	}

    void Update()
    {
		updateParams();

    }
	
	void OnRenderObject() {
	}
	
	void OnGUI() {
	}	
}
