using UnityEngine;

using Platform;
using Platform.Logging;

/// <summary>
/// Plays the camera anim action. Used to play different camear animations in game
/// </summary>
public class PlayCameraAnimAction : KeyFrameAction
{
    /// <summary>
    /// Animation parameter name to play in game.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sParamName = string.Empty;

    /// <summary>
    ///  Tag which defines which camera object to target.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sTagName = "MainCamera";

    /// <summary>
    /// Constructor
    /// </summary>
    public PlayCameraAnimAction() {}

    public override bool RunCommand(GameActionContext a_context)
    {
        // When there is no override data the animation plays by default; override data suppresses
        // it only when PlayCameraAnim is false.
        CameraAnimOverrideData data = a_context.GetDataByType<CameraAnimOverrideData>();
        if (data == null || data.PlayCameraAnim)
        {
            GameObject pCamera = GameObject.FindGameObjectWithTag(m_sTagName);
            if (pCamera)
            {
                Animator pAnimator = pCamera.GetComponent<Animator>();
                if(pAnimator)
                {
                    // The bool is set to true and never cleared here, since the class has no Stop
                    // override.
                    pAnimator.SetBool(m_sParamName, true);
                }
            }
        }

        return true;
    }
};
