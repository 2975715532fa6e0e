using UnityEngine;
using Platform.Utility;

/// <summary>
/// Apply Prefab to object action.
/// 
/// Used for effects like applying awakening effects to flame head
/// </summary>
public class ApplyPrefabToFHObject : KeyFrameAction
{
    /// <summary>
    /// Prefab to apply.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_creationEffect = null;

    /// <summary>
    /// Prefab's active lifetime
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_effectLifetime = 0.0f;

    /// <summary>
    /// Attach prefab to game object.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bAttachToObject = false;

    /// <summary>
    /// Constructor
    /// </summary>
    public ApplyPrefabToFHObject()
    {
    }

    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);

        // The creation effect is pooled during initialization so later requests can be served from
        // the pool.
        MonoSingleton<GameClient>.Instance.PoolObject(m_creationEffect);
    }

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

        GameObjectData data = a_context.GetDataByType<GameObjectData>();
        // Nothing is spawned without target data or a pool manager; the command still returns
        // true.
        if ((data == null) || 
            (data.GameObject == null) ||
            !MonoSingleton<GameClient>.HasInstance || MonoSingleton<GameClient>.Instance.PoolManager == null)
        {
            return true;
        }

        // Apply visual effect
        if (m_creationEffect)
        {
            Transform parentTransform = null;
            if (m_bAttachToObject)
            {
                parentTransform = data.GameObject.transform;
            }

            // With no parent the effect is unparented, but it is placed at the target's position
            // either way.
            GameObject visual = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_creationEffect,
                parentTransform,
                data.GameObject.transform.position);
			// A lifetime of 0 or less means no timed return, so the effect stays out of the pool
			// until something else returns it.
			if (visual && m_effectLifetime > 0.0f)
			{
				new TimedReturnObject(visual, m_effectLifetime);
			}
        }

        return true;
    }
}
