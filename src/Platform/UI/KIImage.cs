/*
 * Extends the UI image so destroying it drops its sprite reference and, when the serialized flag
 * is set, first unloads that sprite's texture through Resources.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;


namespace Platform.UI
{
    [AddComponentMenu("SelnoDex/KI Image", 1)]
    public class KIImage : UnityEngine.UI.Image
    {
        [SerializeField]
        public bool m_UnloadAssets = false;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (sprite != null)
            {
                if(m_UnloadAssets)
                {
                    Resources.UnloadAsset(sprite.texture);
                }
                sprite = null;
            }
        }
    }
}
