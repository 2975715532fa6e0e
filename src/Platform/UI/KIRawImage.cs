/*
 * Extends the UI raw image so destroying it clears its texture and, when the serialized flag is
 * set, first unloads that texture through Resources.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;


namespace Platform.UI
{
    [AddComponentMenu("SelnoDex/KI Raw Image", 2)]
    public class KIRawImage : UnityEngine.UI.RawImage
    {
        [SerializeField]
        public bool m_UnloadAssets = false;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (texture != null)
            {
                if(m_UnloadAssets)
                {
                    Resources.UnloadAsset(texture);
                }
                texture = null;
            }
        }
    }
}
