using System;
using UnityEngine;
using Platform;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// Focus On Object. Focus on a specific object in game
/// </summary>
public class FocusOnObject : KeyFrameAction
{
    /// <summary>
    /// does the focus use a cut transition instead of a pan
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_cutInsteadOfPan = false;

    /// <summary>
    /// Speed used to move the focus if a cut transition is not used. 
    /// Only used if m_cutInstead of pan is false.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_panSpeed = 0.2f;

    /// <summary>
    /// does the transition reset the camera back to no additional offset
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_resetMainCameraPosition = false;

    /// <summary>
    /// Keep object within y bounds.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_useYBounds = false;    

    public FocusOnObject()
    {
    }

    /// <summary>
    /// Focus on a specified object.
    /// </summary>
    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null)
        {
            return true;
        }

        GameObject owner = a_context.SourceGameObject;
        if (!owner)
        {
            return true;
        }

        GameObjectData pData = a_context.GetDataByType<GameObjectData>();
        if (pData == null)
        {
            // Unlike the other guards, missing object data reports failure.
            return false;
        }

        // When the reset flag is set and a Game exists, the camera goes to the game's base camera
        // position; otherwise it goes to the object's position.
        Vector3 position = ((m_resetMainCameraPosition && Game.instance != null)? Game.instance.CameraPosition : pData.ObjectPosition);

        // The camera is found by tag on every run; without a tagged camera or a CameraController,
        // the command succeeds without moving anything.
        GameObject pCamera = GameObject.FindGameObjectWithTag("MainCamera");
        if (pCamera)
        {
            CameraController pCameraController = pCamera.GetComponent<CameraController>();
            if (pCameraController)
            {
                if (m_cutInsteadOfPan)
                {
                    pCameraController.CutToPosition(position);
                }
                else
                {
                    // Pan speed and Y bounds apply only to panning; a cut ignores them.
                    pCameraController.PanToPosition(position, m_panSpeed, m_useYBounds);
                }
            }
        }

        return true;
    }
};
