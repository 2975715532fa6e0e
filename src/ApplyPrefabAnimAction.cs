/*
 * Spawns a pooled effect prefab for an animation event. Play reads the owner from the
 * participant's HeroAnimationEventData and skips the effect when the hero's relic state does not
 * match m_bHeroRelicAttack. It then picks the owner or an enemy node and a named child transform.
 * It parents the pooled object either to that transform or to a shared EffectPool node, and gives
 * it to a TimedReturnObject for its lifetime. PreCacheAssets pools the prefab unless the device is
 * flagged low memory.
 */
using System;
using Platform;
using UnityEngine;
using Platform.Logging;
using Platform.Utility;

[Serializable]
public class ApplyPrefabAnimAction : AnimationAction
{
    private const string SUBSYSTEM = "ApplyPrefabAnimAction";
	
	[TemplateIDField(typeof(GameObject), "Effect TID", "Effect TID")]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_effectTID;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_effectLifetime;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bPlayOnTarget;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bAttachToParent;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bInheritParentScale;
	[Tooltip("The Name of the node which will be the parent of the prefab being applied.")]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sTransformId = string.Empty;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bHeroRelicAttack;

	/// <summary>
	/// Returns true even when nothing was pooled, so AnimationEventAsset.PreCacheAssets waits a
	/// frame after this action either way.
	/// </summary>
	public override bool PreCacheAssets()
	{
		if (!SystemProfile.LowMemory)
		{
			GameClient.Instance.PoolObject(m_effectTID);
		}
		return true;
	}

    public override void Play(EventParticipant a_participant)
    {
        if(a_participant == null)
        {
            return;
        }
        
        if(tid.IsNull(m_effectTID))
        {
            Logger.LogError(SUBSYSTEM, "Effect Prefab is null");
            return;
        }
        
        var animData = a_participant.GetDataByType<HeroAnimationEventData>();
        if( animData == null )
        {
            return;
        }

        var heroVisual = animData.Owner.GetComponent<HeroVisual>();
        if(heroVisual)
        {
            // The effect plays only when the hero's relic upgrade state equals m_bHeroRelicAttack;
            // for example, a relic-upgraded hero skips actions where the flag is false. Owners
            // without a HeroVisual are not filtered.
            if( (heroVisual.Hero.IsRelicUpgraded && !m_bHeroRelicAttack) || 
                (!heroVisual.Hero.IsRelicUpgraded && m_bHeroRelicAttack) )
            {
                return;
            }
        }

	    GameObject playingNode = null;
		// Effects played on the target need an active fight; without one, playingNode stays null
		// and Play returns. The EnemyNode child is created at m_enemyPosition the first time and
		// reused after that.
		if ( m_bPlayOnTarget )
		{
			Transform playOnNode;
			if ( Game.instance.CurrentFight != null )
			{
				playOnNode = Game.instance.gameObject.transform.FindChild("EnemyNode" );
				if ( playOnNode == null )
				{
					playingNode = new GameObject();
					playingNode.name = "EnemyNode";
					playingNode.transform.position = Game.instance.m_enemyPosition;
					playingNode.transform.parent = Game.instance.gameObject.transform;
				}
				else
				{
					playingNode = playOnNode.gameObject;
				}
			}
		}
		else
		{
			playingNode = animData.Owner;
		}

	    if(playingNode == null)
	    {
			return;
	    }
        
        var effect = GameClient.Instance.PoolManager.RequestObject(m_effectTID);
        if(effect == null)
        {
            return;
        }
		
		Transform objTransform = null;
        // Without a DataCacheBehavior, the child is looked up by name; with one, an empty
        // m_sTransformId skips the lookup. In every case a missing transform falls back to the
        // node's root transform.
        DataCacheBehavior dataCache = playingNode.GetComponent<DataCacheBehavior>();
		if( dataCache == null )
		{
			objTransform = playingNode.GetComponentWithName<Transform>( m_sTransformId );
		}
		else
		{
			if( !string.IsNullOrEmpty(m_sTransformId))
			{
				objTransform = dataCache.GetTransform( m_sTransformId );
				if( objTransform == null )
				{
					Logger.LogError( SUBSYSTEM, "Transform " + m_sTransformId + " not found, using root transform instead");
				}
			}
		}

		if( objTransform == null )
		{
			objTransform = playingNode.transform;
		}
        
		var objTf = effect.transform;		
		objTf.position = objTransform.position;
		objTf.forward = objTransform.forward;
		

		// Attached effects are parented to the chosen transform. Other effects go under an
		// EffectPool child of the game object, created when first needed, and can copy the
		// transform's local scale.
		if( m_bAttachToParent)
		{
			PoolUtility.SetObjectParent( objTf, objTransform);
		}
		else
		{
			Transform effectPoolTransform = Game.instance.gameObject.transform.FindChild( "EffectPool" );
			if( effectPoolTransform == null )
			{
				GameObject newParent = new GameObject();
				newParent.name = "EffectPool";
				newParent.transform.parent = Game.instance.gameObject.transform;
				effectPoolTransform = newParent.transform;
			}

			PoolUtility.SetObjectParent( objTf, effectPoolTransform );
			if( m_bInheritParentScale)
			{
				objTf.localScale = objTransform.localScale;
			}
		}

        PoolUtility.EnableParticleSystems(effect);
        
		// The lifetime is clamped to at least 0.01 seconds, so 0 or a negative value becomes 0.01.
		float effectLifetime = System.Math.Max(0.01f, this.m_effectLifetime);		
		new TimedReturnObject(effect, effectLifetime);
    }
}
