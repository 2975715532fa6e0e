/*
 * Builds a tutorial popup that pairs an animated pointer sprite with a separately instantiated
 * dialog box and an optional speaker character, all configured from m_params. OnInit first
 * positions the sprite and triggers its animation, then creates the dialog, then hides everything
 * when a dialog delay is set. A timer turns it all back on later. The dialog is parented beside
 * the popup rather than under it, so OnClose destroys it explicitly. The speaker's animation also
 * runs from a timer, delayed by its own delay plus the dialog delay.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;
using Platform.Logging;
using System;
using System.Collections.Generic;

namespace Instruction
{
    /// <summary>
    /// Inspector-configured character drawn beside a dialog. InitSpeaker swaps the prefab reference
    /// for a live instance, so it must run before PlayAnimation.
    /// </summary>
    [System.Serializable]
    public class Speaker
    {
        public String m_speakerAnimation = String.Empty;
        public GameObject m_speakerObject;
        public Vector2 m_speakerPosition;
        public float m_speakerScale = 1f;

        public float m_speakerAnimationDelay;

        private Animator m_animator;

        public void InitSpeaker(GameObject a_parent)
        {
            // The field now holds the clone, not the prefab; calling InitSpeaker a second time
            // would clone the existing instance.
            m_speakerObject = GameObject.Instantiate(m_speakerObject);
            m_speakerObject.transform.SetParent(a_parent.transform, false);

            var speakerLayout = m_speakerObject.AddComponent<LayoutElement>();
            // Ignoring layout keeps a parent layout group from repositioning the speaker, so the
            // offset applied below stays in effect.
            speakerLayout.ignoreLayout = true;
            // Multiplies the instance's existing scale; a prefab scale of 2 with m_speakerScale
            // 0.5 ends at 1.
            m_speakerObject.transform.localScale *= m_speakerScale;
            m_speakerObject.transform.localPosition += new Vector3(m_speakerPosition.x, m_speakerPosition.y);
            // Index 0 makes the speaker the first child, so it is drawn behind the parent's other
            // children.
            m_speakerObject.transform.SetSiblingIndex(0);

            m_animator = m_speakerObject.GetComponentInChildren<Animator>();
        }

        public void PlayAnimation()
        {
            // An empty or null trigger name plays nothing. m_animator comes from InitSpeaker and
            // may be null if no Animator exists in the speaker's children.
            if (m_speakerAnimation != null && m_speakerAnimation.Length > 0)
            {
                m_animator.SetTrigger(m_speakerAnimation);
            }
        }
    }

    class SpriteDialogInstructionPopup : Popup
    {
        private Animator m_spriteAnimator;
        private Image m_image;
        private Boolean m_moveToPoint;

        /// <summary>
        /// Animator trigger name picked from m_spriteToUse in InitSprite.
        /// </summary>
        private string m_sAnimation = String.Empty;
        private GameObject m_dialogObject;

        private Text m_instructionText;
        /// <summary>
        /// World-space start and end points, filled only when m_moveToPoint is set; index 0 is
        /// where the sprite is placed.
        /// </summary>
        List<Vector2> m_tilePositions = new List<Vector2>();

        public SpriteDialogInstructionPopup()
        {

        }

        /// <summary>
        /// Order matters: DisableImages reads m_dialogObject and m_instructionText, which
        /// InitDialog creates.
        /// </summary>
        protected override void OnInit()
        {
            InitSprite();
            InitDialog();
            DisableImages();
        }

        private void InitDialog()
        {
           
            m_dialogObject = GameObject.Instantiate(m_params.m_spriteDialogObject);
            // Parenting to the popup's parent makes the dialog a sibling, not a child, so it is
            // not destroyed along with the popup; OnClose handles that.
            m_dialogObject.transform.SetParent(this.gameObject.transform.parent, false);

            // Resetting to zero first means only m_spriteDialogPosition decides the offset, not
            // the prefab's own position.
            m_dialogObject.transform.localPosition = Vector2.zero;
            m_dialogObject.transform.localPosition += new Vector3(m_params.m_spriteDialogPosition.x, m_params.m_spriteDialogPosition.y);

            m_instructionText = m_dialogObject.GetComponentInChildren<Text>();
            m_instructionText.text = m_params.text.Text;


            // Removes any Popup component carried by the dialog prefab, so the instantiated dialog
            // carries no Popup behaviour of its own and this popup alone manages it.
            Popup popup = m_dialogObject.GetComponentInChildren<Popup>();
            if (popup) {
                UnityEngine.Object.Destroy(popup);
            }

            if (m_params.m_flipPanel)
            {
                // GameObject.Find searches the whole scene by name and returns the first active
                // match, which need not belong to this dialog. Negating the x scale mirrors it
                // horizontally.
                GameObject panel = GameObject.Find("Panel");
                if (panel)
                {
                    panel.transform.localScale = new Vector2(-panel.transform.localScale.x, panel.transform.localScale.y);
                }
            }

            if (m_params.m_useSpeaker)
            {
                m_params.m_speaker.InitSpeaker(this.gameObject);

                // The delay is the sum of both values; with a speaker delay of 0.5 and a dialog
                // delay of 1.0, the speaker animates 1.5 seconds later.
                GameUtils.AddTimer(PlayAnimation, "PlayAnimation", m_params.m_speaker.m_speakerAnimationDelay + m_params.m_dialogDelay, false);
            }
        }

        private void InitSprite()
        {
            // The first Animator found among this popup's children is taken as the pointer
            // sprite's animator; a missing one is logged and initialization continues.
            m_spriteAnimator = this.gameObject.GetComponentInChildren<Animator>();
            if (!m_spriteAnimator)
            {
                Platform.Logging.Logger.LogError("SpriteInstructionPopup", "Prefab with Animator component expected in child object");
            }

            m_image = this.gameObject.GetComponentInChildren<Image>();
            if (!m_image)
            {
                Platform.Logging.Logger.LogError("SpriteInstructionPopup", "Prefab with Image component expected in child object");
            }

            m_spriteAnimator.transform.localScale = m_params.m_spriteScale * Vector2.one;

            // Maps each sprite choice to an animator trigger name; a value not listed keeps the
            // empty default.
            switch (m_params.m_spriteToUse)
            {
                case PopupSprites.Tap:
                    m_sAnimation = "tap";
                    break;
                case PopupSprites.TapAndHold:
                    m_sAnimation = "tap_and_hold";
                    break;
                case PopupSprites.Drag:
                    m_sAnimation = "drag";
                    break;
                case PopupSprites.Invisible:
                    m_sAnimation = "invisible";
                    break;
                case PopupSprites.Default:
                    m_sAnimation = "default";
                    break;
            }

            m_spriteAnimator.SetTrigger(m_sAnimation);

            m_moveToPoint = m_params.m_moveToPoint;

            // Move-to-point mode converts the offset and end point from this popup's local space
            // to world space and moves only the sprite there. The popup itself stays in place.
            if (m_moveToPoint)
            {
                m_tilePositions.Add(this.transform.TransformPoint(m_params.m_positionOffset));
                m_tilePositions.Add(this.transform.TransformPoint(m_params.m_positionEnd));
                m_spriteAnimator.transform.position = m_tilePositions[0];
            }
            else
            {
                // Otherwise the popup jumps to the attach target's world position when the lookup
                // finds one, then shifts by the offset in local units. With no target found, only
                // the offset applies.
                GameObject attachObject = GameObject_Extension.FindOrFindClone(m_params.m_objectToAttachTo);
                if (attachObject)
                {
                    this.gameObject.transform.position = attachObject.transform.position;
                }

                this.gameObject.transform.localPosition += new Vector3(m_params.m_positionOffset.x, m_params.m_positionOffset.y);
            }
        }

        void OnOpenAnimationComplete()
        {
            if (m_closing)
            {
                return;
            }
        }

        public void PlayAnimation()
        {
            m_params.m_speaker.PlayAnimation();
        }

        protected override void OnClose(bool a_cancelled)
        {
            // The sibling dialog is destroyed before the base close runs, since it would otherwise
            // outlive the popup.
            UnityEngine.Object.Destroy(m_dialogObject);
            base.OnClose(a_cancelled);
        }

        public void DisableImages()
        {
            // A zero or negative delay leaves everything visible and starts no timer.
            if (m_params.m_dialogDelay > 0)
            {
                //Disable black text images
                var images = m_dialogObject.GetComponentsInChildren<Image>();
                foreach (var img in images)
                {
                    if (img)
                    {
                        img.enabled = false;
                    }
                }

                m_instructionText.enabled = false;

                //Disable everclicker images
                var _img = this.gameObject.GetComponentInChildren<Image>();
                if (_img)
                {
                    _img.enabled = false;
                }

                var _ani = this.gameObject.GetComponentInChildren<Animator>();
                if (_ani)
                {
                    _ani.enabled = false;
                }

                // EnableDialog reverses exactly these steps once the delay has passed.
                GameUtils.AddTimer(EnableDialog, "EnableDialog", m_params.m_dialogDelay, false);
            }
        }

        /// <summary>
        /// Enables every Image under the dialog and the first Image and Animator under the popup,
        /// whatever their state was before DisableImages ran.
        /// </summary>
        public void EnableDialog()
        {
            //Enable black text images
            var images = m_dialogObject.GetComponentsInChildren<Image>();
            foreach (var img in images)
            {
                if (img)
                {
                    img.enabled = true;
                }
            }

            m_instructionText.enabled = true;

            //Enable everclicker images
            var _img = this.gameObject.GetComponentInChildren<Image>();
            if (_img)
            {
                _img.enabled = true;
            }

            var _ani = this.gameObject.GetComponentInChildren<Animator>();
            if (_ani)
            {
                _ani.enabled = true;
            }
        }
    }
}
