using System;
using UnityEngine;
using Platform;
using Platform.Logging;
using Platform.Utility;
using Object = UnityEngine.Object;

/// <summary>
/// Apply Effect Action.
/// 
/// Applies a specific clicker effect
/// </summary>
public class ApplyPrefabAction : KeyFrameAction
{
    /// <summary>
    /// Prefab associated with the effect
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_effectPrefab = null;

    /// <summary>
    /// effectTransformId
    /// 
    /// The name of the node which will be the parent of the prefab being applied.
    /// </summary>
    [Tooltip("The name of the node which will be the parent of the prefab being applied.")]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sTransformId = string.Empty;

    /// <summary>
    /// Prefab's active lifetime
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_effectLifetime = 0.0f;

    /// <summary>
    /// When true, the prefab plays on the current fight's enemy instead of the source object.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bPlayOnTarget = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bAttachToParent = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bInheritParentRotation = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bInheritParentScale = false;

    public ApplyPrefabAction() {}

    protected static string SUBSYSTEM = "ApplyPrefabAction";
    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);

        // The prefab is registered with the pool when the action initializes, so RequestObject has
        // something to hand out at run time.
        MonoSingleton<GameClient>.Instance.PoolObject(m_effectPrefab);
    }

    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null)
        {
            return true;
        }

        GameObject pOwner = a_context.SourceGameObject;
        if (!pOwner)
        {
            LogAction(a_context, LogLevel.Error, "Owner is null!");
            return true;
        }

        if (m_effectPrefab == null)
        {
            LogAction(a_context, LogLevel.Error, "Effect Prefab is null");
            return true;
        }

        GameObject gameObject = null;

        if (m_bPlayOnTarget)
        {
            FightData pFightData = Game.instance.CurrentFight;
            if (pFightData != null && 
                (pFightData.EnemyObject != null))
            {
                gameObject = pFightData.EnemyObject;
            }
        }
        else
        {
            gameObject = a_context.SourceGameObject;
        }

        // Returns false when the target cannot be resolved, for example when m_bPlayOnTarget is
        // set and no fight or enemy exists.
        if (!gameObject)
        {
            return false;
        }

        GameObject pEffect = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_effectPrefab);
        if (pEffect == null)
        {
            return false;
        }

        // This wrapper is filled in but never read afterwards.
        effectPrefabObject pEffectObject = new effectPrefabObject();
        pEffectObject.m_object = pEffect;

        Transform initTransform = null;
        DataCacheBehavior dataCacheObject = gameObject.GetComponentInChildren<DataCacheBehavior>();

        if(dataCacheObject == null)
        {
            // if no cache is used, find the component by name
            // no second name is used because both effect objects and data cache disallow having transform with same name
            initTransform = gameObject.GetComponentWithName<Transform>(m_sTransformId, false);
        }
        else if(!string.IsNullOrEmpty(m_sTransformId))
        {
            //no check for key existance because the cache's get posistion method will use root if key is empty/missing
            initTransform = dataCacheObject.GetTransform(m_sTransformId);

            if (!initTransform)
            {
                Platform.Logging.Logger.LogError(SUBSYSTEM, "Transform " + m_sTransformId + " not found, using root transform instead");
            }
        }

        // Falls back to the target's root when no transform id is set, or when the named node or
        // cache entry is missing.
        if(!initTransform)
        {
            //default behavior, no data cache is used or there is no associated key
            initTransform = gameObject.transform;
        }

        Transform objectTransform = pEffect.transform;
        objectTransform.position = initTransform.position;
        // Position and facing always come from the anchor, even when the effect is not parented.
        objectTransform.forward = initTransform.forward;

        if (m_bAttachToParent)
        {
            PoolUtility.SetObjectParent(pEffect.transform, initTransform);
        }
        else
        {
            // Detaching keeps the effect in world space, so it does not follow the anchor once
            // spawned.
            PoolUtility.SetObjectParent(pEffect.transform, null);

            // Rotation and scale are copied only when the effect is detached; an attached effect
            // takes them from its parent.
            if (m_bInheritParentRotation)
            {
                pEffect.transform.rotation = initTransform.rotation;
            }

            if (m_bInheritParentScale)
            {
                pEffect.transform.localScale = initTransform.localScale;
            }
        }

        PoolUtility.EnableParticleSystems(pEffect);

        // The lifetime is clamped to at least 0.01 seconds, so a 0 or negative value still returns
        // the object to the pool almost at once.
        float postTime = Math.Max(0.01f, m_effectLifetime);

        new TimedReturnObject(pEffect, postTime);
        return true;
    }

    protected class effectPrefabObject
    {
        public GameObject m_object = null;
        public bool m_bAdjustScale = false;
        public Vector3 m_scale = Vector3.zero;
    }
};
