/*
 * Zooms or cuts the main camera's field of view onto the context's source object. The amount is
 * m_FOVAmount or, when that is zero, a positive FOVAmount from the context's ZoomData. It can then
 * aim the camera at a point m_rotationOffset above the source, and it can put back the rotation
 * kept in Game.instance.CameraRotation. A cut applies these to the transform at once, while a zoom
 * asks the CameraController to rotate. It returns false only when no zoom amount can be found.
 */
using UnityEngine;
using System;
  
[System.Serializable]
public class ZoomData : CommandActionData
{
    public float FOVAmount { get; set; }
}

public class ZoomOnObject : KeyFrameAction 
{
    #region Members

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_cutInsteadOfZoom = false;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_FOVAmount = 0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_focusOnTarget = false;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_resetCameraRotation = false;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_zoomDuration = 1.0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_rotationOffset = 3.0f;
    #endregion
    #region Methods

	public override bool RunCommand(GameActionContext a_context)
	{
        if (a_context == null)
        {
            return (true);
        }

        if (!a_context.SourceGameObject)
        {
            return (true);
        }

        // Retrieve zoom amount
        float zoomAmount;
        ZoomData data = a_context.GetDataByType<ZoomData>();

        // Zero means take the amount from context data: a ZoomData FOVAmount of 35 gives a zoom
        // amount of 35, while missing data or a value of 0 or less returns false. A negative
        // m_FOVAmount is used as it is.
        if (m_FOVAmount == 0)
        {
            if (data == null)
            {
                return (false);
            }
            else
            {
                if (data.FOVAmount <= 0)
                {
                    return (false);
                }
                else
                {
                    zoomAmount = data.FOVAmount;
                }
            }
        }
        else
        {
            zoomAmount = m_FOVAmount;
        }

        GameObject cameraObject = GameObject.FindGameObjectWithTag("MainCamera");
        if (cameraObject)
        {
            CameraController controller = cameraObject.GetComponent<CameraController>();
            if (m_rotationOffset != 0)
            {
                // With a nonzero offset, the current rotation is saved before anything changes,
                // and a later reset puts it back; with offset 0 the reset uses whatever rotation
                // an earlier call saved.
                Game.instance.CameraRotation = cameraObject.transform.rotation;
            }
            if (controller)
            {
                controller.TargetObject = a_context.SourceGameObject;
                if (m_cutInsteadOfZoom)
                {
                    controller.CutZoomToFOV(zoomAmount);
                    if (m_focusOnTarget)
                    {
                        // The aim point is raised by the offset: a source at (1,0,4) with offset 3
                        // gives (1,3,4).
                        cameraObject.transform.LookAt(new Vector3(a_context.SourceGameObject.transform.position.x, a_context.SourceGameObject.transform.position.y + m_rotationOffset, a_context.SourceGameObject.transform.position.z));
                    }

                    if (m_resetCameraRotation)
                    {
                        // This runs after the LookAt, so with both flags set and a nonzero offset
                        // the camera ends up at the rotation saved above.
                        cameraObject.transform.rotation = Game.instance.CameraRotation;
                    }
                }
                else
                {
                    controller.ZoomToFOV(zoomAmount, m_zoomDuration);
                    if (m_focusOnTarget)
                    {
                        // The look direction runs from the camera to the raised point, with world
                        // up as the up vector.
                        controller.RotateCameraTo(Quaternion.LookRotation((new Vector3(a_context.SourceGameObject.transform.position.x, a_context.SourceGameObject.transform.position.y + m_rotationOffset, a_context.SourceGameObject.transform.position.z)) - cameraObject.transform.position, Vector3.up));
                    }

                    if (m_resetCameraRotation)
                    {
                        // This rotation request is issued after the focus request.
                        controller.RotateCameraTo(Game.instance.CameraRotation);
                    }
                }
            }
        }
        return (true);
	}

    #endregion
}
