using UnityEngine;
using Object = UnityEngine.Object;


/// <summary>
/// Remove Effect Action. Remove a specified effect off of a game object
/// </summary>
public class RemoveEffectAction : KeyFrameAction
{
    /// <summary>
    /// Effect Id to remove off of an object in game.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_iEffectId = 0;

    public RemoveEffectAction() {}

    /// <summary>
    /// Initializes the action.
    /// </summary>
    /// <param name="a_owner">game object which owns the action.</param>
    /// <param name="a_parent">key frame which holds the action</param>
    public override void InitializeAction(UnityEngine.GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);
    }

    /// <summary>
    /// Runs the command.
    /// </summary>
    public override bool RunCommand(GameActionContext a_pContext)
    {
        if (a_pContext == null)
        {
            return true;
        }

        UnityEngine.GameObject pObj = a_pContext.SourceGameObject;
        if (!pObj)
        {
            return true;
        }

        // Id 0 is treated as "no effect", so a default-constructed action removes nothing.
        if (m_iEffectId != 0 && EffectManager.HasInstance)
        {
            EffectManager.Instance().RemoveEffect(m_iEffectId);
        }

        return true;
    }
};
