/*
 * Spawns a pooled effect object from a prefab when run and returns it to the pool on undo.
 * Placement follows three modes, chosen in order: under the ability effects root at a height
 * supplied by the game screen, as a UI element parented to the game screen, or at the world
 * position of the participant's game object. While spawned, the instance registers ToggleFX with
 * the game so the game can show or hide it. Undo unregisters it and hands the ability effect
 * height back to the game screen.
 */
using UnityEngine;
using Logger = Platform.Logging.Logger;

public class ApplyFXResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_fxPrefab;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_abilityEffect;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_uiEffect;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_playOnEnemy;

    /// <summary>
    /// Pooled instance held by this result between run and undo; null when nothing is spawned.
    /// </summary>
    private GameObject m_fxInstance;
    /// <summary>
    /// Height taken from the game screen at spawn time and handed back on undo.
    /// </summary>
    private float m_yTarget;

    public ApplyFXResult() : base()
    { }

    public override Result Clone()
    {
        ApplyFXResult res = new ApplyFXResult();
        res.m_fxPrefab = m_fxPrefab;
        res.m_abilityEffect = m_abilityEffect;
        res.m_uiEffect = m_uiEffect;
        res.m_playOnEnemy = m_playOnEnemy;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        if(m_fxPrefab == null)
        {
            Logger.LogError("ApplyFXResult", "Cannot apply fx result because fx prefab is null");
            return true;
        }

        // The ability and UI modes also need a game screen; without one, placement falls through
        // to the participant-based branch.
        if (m_abilityEffect && GameScreen.Instance != null)
        {
            m_yTarget = GameScreen.Instance.GetFirstAbilityEffectPosition();
            m_fxInstance = GameClient.Instance.PoolManager.RequestObject(m_fxPrefab, GameScreen.Instance.ActiveAbilityEffectsRoot.transform);
            m_fxInstance.transform.localPosition = new Vector3(0, m_yTarget, 0f);
        }
        else if (m_uiEffect && GameScreen.Instance != null)
        {
            m_fxInstance = GameClient.Instance.PoolManager.RequestObject(m_fxPrefab, null);
            RectTransform rt = m_fxInstance.GetComponent<RectTransform>();
            EverUIUtils.SetParent(rt, GameScreen.Instance.transform, -1);
            // Copies the prefab's rect settings onto the pooled instance after it has been
            // reparented.
            EverUIUtils.ApplyRectValues(m_fxPrefab.GetComponent<RectTransform>(), rt);
        }
        else
        {
            GameObjectEventData gameObjectData = a_participant.GetDataByType<GameObjectEventData>();
            // Without game object data, the instance is requested with no parent and no position.
            if (gameObjectData == null)
            {
                m_fxInstance = GameClient.Instance.PoolManager.RequestObject(m_fxPrefab, null);
            }
            else
            {
                m_fxInstance = GameClient.Instance.PoolManager.RequestObject(m_fxPrefab, null, gameObjectData.GameObject.transform.position);
            }
        }

        // Enemy placement overrides whatever position the chosen branch set. The Unity boolean
        // check skips an instance that has been destroyed.
        if (m_playOnEnemy && m_fxInstance)
        {
            m_fxInstance.transform.position = Game.instance.m_enemyPosition;
        }

        RegisterFX();

        return true;
    }

    private void RegisterFX()
    {
        if (Game.instance != null)
        {
            Game.instance.registerAbilityFxCallback(ToggleFX);
        }
    }

    private void UnregisterFX()
    {
        if (Game.instance != null)
        {
            Game.instance.removeAbilityFxCallback(ToggleFX);
        }
    }

    public void ToggleFX(bool a_active)
    {
        if (Game.instance != null && m_fxInstance != null)
        {
            m_fxInstance.SetActive(a_active);
        }
    }

    public override bool UndoResult()
    {
        if (Game.instance != null && m_fxInstance != null)
        {
            // The Unity boolean check catches an instance that was destroyed while the reference
            // remained.
            if (m_fxInstance)
            {
                // Reactivated before being returned, so the pool receives the instance active even
                // if the game had hidden it.
                if (!m_fxInstance.activeSelf)
                {
                    m_fxInstance.SetActive(true);
                }
                GameClient.Instance.PoolManager.ReturnObject(m_fxInstance);
                UnregisterFX();
                m_fxInstance = null;
            }

            if (m_abilityEffect && GameScreen.Instance != null)
            {
                GameScreen.Instance.SetFirstAbilityEffectPosition(m_yTarget);
            }
        }
        return true;
    }
}
