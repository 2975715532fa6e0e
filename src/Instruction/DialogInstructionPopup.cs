/*
 * A popup that shows instruction text with a next button. OnInit sets the text, shifts the
 * position by the offset, and either wires the button to close or hides it. It schedules the
 * speaker animation after the speaker delay plus the dialog delay. A positive dialog delay hides
 * the images, text and button until the EnableDialog timer fires. On close, the "Close" animator
 * flag is set and the popup is destroyed 0.15 seconds later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Instruction
{
	class DialogInstructionPopup : Popup
	{
		public Text m_instructionText;
		public Button m_nextButton;
		public Animator m_Animator;

		protected override void OnInit()
		{
			m_instructionText.text = m_params.text.Text;
			// Replaces any Animator assigned in the inspector with the one on this game object.
			m_Animator = gameObject.GetComponent<Animator>();

			gameObject.transform.localPosition += new Vector3(m_params.m_positionOffset.x, m_params.m_positionOffset.y);
	  
			if (m_params.m_closable)
			{
				m_nextButton.enabled = true;
				m_nextButton.onClick.AddListener(OnCloseButton);
			}
			else
			{
				m_nextButton.enabled = false;
				m_nextButton.image.gameObject.SetActive(false);
			}
			
			if (m_params.m_useSpeaker)
			{
				m_params.m_speaker.InitSpeaker(gameObject);
				// For example, a speaker delay of 0.5 and a dialog delay of 1 start the speaker
				// animation at 1.5 seconds, after the dialog has appeared.
				GameUtils.AddTimer(PlayAnimation, "DIP-PlayAnim", m_params.m_speaker.m_speakerAnimationDelay + m_params.m_dialogDelay);
			}

			if (m_params.m_dialogDelay > 0)
			{
				var list = gameObject.GetComponentsInChildren<Image>();
				foreach (var image in list)
				{
					if (image)
					{
						image.enabled = false;
					}
				}

				m_instructionText.enabled = false;
				// The button is disabled here even when closable; EnableDialog turns it back on.
				m_nextButton.enabled = false;

				GameUtils.AddTimer(EnableDialog, "DIP-EnableDialog", m_params.m_dialogDelay);
			}
		}

		public void EnableDialog()
		{
			var list = gameObject.GetComponentsInChildren<Image>();
			foreach (var image in list)
			{
				if (image)
				{
					image.enabled = true;
				}
			}

			m_instructionText.enabled = true;
			m_nextButton.enabled = true;
		}

		public void PlayAnimation()
		{
			m_params.m_speaker.PlayAnimation();
		}


		protected override void OnClose(bool a_cancelled)
		{
			m_Animator.SetBool("Close", true);
			StartCoroutine(PopupDestroy());
		}

		protected IEnumerator PopupDestroy()
		{
			const float animLength = 0.15f;

			// The wait lets the close animation play before DestroyPopup removes the popup.
			yield return new WaitForSeconds(animLength);

			DestroyPopup();
		}

		protected override void OnOpen()
		{
		}

		public void OnCloseButton()
		{
			CloseWindow();
		}
	}
}
