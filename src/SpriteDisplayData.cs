/*
 * An asset type, creatable from the editor's asset menu, that holds one Inspector-assigned sprite
 * and exposes it read-only for UI.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/Sprite Display Data")]
[CreateETLObjectType("SpriteDisplayData")]
public class SpriteDisplayData : TemplateObject
{
    [Header("Sprite Display Data")]
    [Tooltip("Sprite for UI")]
    [SerializeField]
    private Sprite m_uiSprite;
    public Sprite UISprite
    {
        get
        {
            return m_uiSprite;
        }
    }
}
