/*
 * Serializable settings for each instruction popup, plus CallMethod, which pairs a game object
 * name with a method name. The popup type lives in boolean flags. GetPopupType reads the image
 * flag first, then the dialog flag, and falls back to Result. SetPopupType sets exactly one of the
 * three type flags and leaves m_spriteDialogPopup untouched. Most fields are plain data with
 * inspector defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Instruction
{
    [Serializable]
	public class CallMethod
	{
		public string m_gameObjectName;
		public string m_methodName;
	}
	
	/// <summary>
	/// This class is a serializable blob that sets up what each instruction
	/// popup should do.
	/// </summary>
	[Serializable]
	public class PopupParams
	{
		public bool m_dialogPopup = false;
		public bool m_imagePopup = false;
		public bool m_spriteDialogPopup = false;
		public bool m_resultPopup = false;
		public float m_spriteScale = 1.0f;
		public PopupSprites m_spriteToUse;
		public Vector2 m_positionEnd = new Vector2();
		public bool m_moveTilePath = false;
		public string m_objectToAttachTo;
		public bool m_moveToPoint;
		public bool m_useSpeaker;
		public float m_timeStepInterval = 0.5f;
		public LocalizationText text;
		public bool m_flipPanel;
		public GameObject m_spriteDialogObject;
		public Vector2 m_spriteDialogPosition;
		public Vector2 m_positionOffset;
		public List<int> m_boardIndices = new List<int>();
        public bool m_useClickBlocker = false;
        public bool m_lockAllButtons = false;
		public bool m_forceUIToFullScreen = false;
        public bool m_closeOpenPopups = false;
        public GameObject m_blackScreenParent;
		public bool m_closable = true;
		/// <summary>
		/// Exposed as DelayBeforeOpening. It is separate from m_dialogDelay, which
		/// DialogInstructionPopup uses to keep an opened popup's content hidden and to push back
		/// the speaker animation.
		/// </summary>
		public float m_delay = 0f;
		public Speaker m_speaker = new Speaker();
		public GameScreen.Tabs m_forceTabSwitch = GameScreen.Tabs.None;
		public List<string> m_objectsToHighlight = new List<string>();
		public bool m_animateHighlightedObjects = true;
		public ResultList m_Results = new ResultList();
		public float m_dialogDelay = 0;
		public SerializedList closeConditions = new SerializedList( typeof( PopupCondition ) );
        public SerializedList cancelConditions = new SerializedList(typeof(PopupCondition));
		public bool m_markTutorialAsComplete;
		public bool m_useBlackBackdrop;
		public GameObject m_floatingScreen;
		public bool m_usePlaceholder;
		public bool m_closeHomeworldMap;
		/// <summary>
		/// Defaults to And for the close conditions listed above.
		/// </summary>
		public Operator m_closeConditionOperator = Operator.And;
		public List<CallMethod> m_onCloseCallMethods = new List<CallMethod>();

		public float DelayBeforeOpening
		{
			get
			{
				return m_delay;
			}
		}

		public PopupType GetPopupType()
		{
			// Priority example: if both m_imagePopup and m_dialogPopup are true the result is
			// Sprite. If neither is true the result is Result, even when m_resultPopup is false.
			if (m_imagePopup)
			{
				return PopupType.Sprite;
			}
			else if (m_dialogPopup)
			{
				return PopupType.Dialog;
			}

			return PopupType.Result;
		}

		public void SetPopupType(PopupType a_type)
		{
			// Setting Sprite clears the dialog and result flags, so a later GetPopupType returns
			// the same type.
			m_imagePopup = (a_type == PopupType.Sprite);
			m_dialogPopup = (a_type == PopupType.Dialog);
			m_resultPopup = (a_type == PopupType.Result);
		}
	}
}
