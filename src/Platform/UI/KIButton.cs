/*
 * Extends the UI button so that destroying it clears its disabled, highlighted and pressed sprites
 * and, when a serialized flag is set, unloads their textures through Resources.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Platform.UI
{
    [AddComponentMenu("SelnoDex/KI Button", 0)]
    public class KIButton : UnityEngine.UI.Button
    {
        /// <summary>
        /// When true, destruction also unloads each swap sprite's texture, not only the reference.
        /// </summary>
        [SerializeField]
        private bool m_UnloadAssets = false;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Edits a copy of the sprite state; without writing it back at the end the button
            // would keep its sprites.
            var rStates = spriteState;
            if (rStates.disabledSprite != null)
            {
                if(m_UnloadAssets)
                {
                    Resources.UnloadAsset(rStates.disabledSprite.texture);
                }
                rStates.disabledSprite = null;

            }

            if (rStates.highlightedSprite != null)
            {
                if (m_UnloadAssets)
                {
                    Resources.UnloadAsset(rStates.highlightedSprite.texture);
                }
                rStates.highlightedSprite = null;
            }

            if (spriteState.pressedSprite != null)
            {
                if (m_UnloadAssets)
                {
                    Resources.UnloadAsset(rStates.pressedSprite.texture);
                }
                rStates.pressedSprite = null;
            }

            spriteState = rStates;
            targetGraphic = null;
        }
    }
}
