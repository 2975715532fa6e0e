/*
 * Manages a pooled object's lifecycle. Start caches the child particle systems and their base
 * emission rates once. ResetFromTemplate readies a reused instance and restarts its effects, and
 * ReleaseObject hands it back. With particles, release stops emission, hides the listed objects
 * and polls until every system has died, then returns the object to its pool, or destroys it when
 * it has no pool.
 */
using UnityEngine;
using System.Collections;

public class ObjectPoolBehavior : MonoBehaviour {
	public GameObject[] hideOnRelease;
	public float autoDestroy;
	
	GameObjectPool.Pool pool = null;
	
	ParticleSystem[] particleSystems = null;
	float[] emitRates;
	
	bool initialized;
	bool released;
	bool destroyed;

	/// <summary>
	/// Guarded by initialized so the base rates are read once, before any scaling changes them.
	/// </summary>
	protected void Start () {
		// search in children for particle systems (not in this object so we can reset it)
		if(!initialized) {
			particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
			if(particleSystems.Length > 0) {
				emitRates = new float[particleSystems.Length];
				
				for(int i=0;i<particleSystems.Length;i++) {
					emitRates[i] = particleSystems[i].emission.rate.constant;
				}
			} else {
				particleSystems = null;
			}
			initialized = true;
		}
	}
	
	/// <summary>
	/// Scales from the cached base rates, not the current ones, so repeated calls don't compound;
	/// before Start has found systems it does nothing.
	/// </summary>
	public void SetEmissionRate(float r) {
		for(int i=0;particleSystems != null && i<particleSystems.Length;i++) {
			ParticleSystem.MinMaxCurve rate = particleSystems[i].emission.rate;
			rate.constant = emitRates[i] * r;
			ParticleSystem.EmissionModule emission = particleSystems[i].emission;
			emission.rate = rate;
		}
	}
	
	public void ReleaseObject() {
		// released turns repeat calls into no-ops until ResetFromTemplate clears it.
		if(released) {
			return;
		}
		released = true;
		
		// if we have particle effects, stop emitting
		if(particleSystems != null) {
			
			if(initialized) {
				for(int i=0;i<particleSystems.Length;i++) {
					ParticleSystem p = particleSystems[i];
					ParticleSystem.MinMaxCurve rate = p.emission.rate;
					rate.constant = 0;
					ParticleSystem.EmissionModule emission = p.emission;
					emission.rate = rate;
					p.Stop(true);
				}
				// hide objects
				for(int i=0;hideOnRelease != null && i<hideOnRelease.Length;i++) {
					hideOnRelease[i].SetActive(false);
				}
			}
			
			// wait for particle system to finish before releasing it to the pool
			StartCoroutine(ReleaseDelayed(0.5f));
		} else
		if(pool != null) {
			// A false result from the pool marks the object as destroyed.
			if(!pool.ReleaseInstance(gameObject)) {
				destroyed = true;
			}
		} else {
			destroyed = true;
			Destroy(gameObject);
		}
	}
	
	IEnumerator ReleaseDelayed(float a_delay = 0.5f)
	{
		while (true)
		{
			// Polls once per delay; the coroutine ends only when no system is alive.
			yield return new WaitForSeconds(a_delay);
			bool alive = false;
			
			// With no particle systems, alive stays false and the object is released after a
			// single delay.
			for(int i=0; !alive && particleSystems != null && i<particleSystems.Length; i++) {
				if(particleSystems[i].IsAlive()) {
					alive = true;
				}
			}
			
			// no alive particle systems... return to pool
			if(!alive) {
				if(pool != null) {
					pool.ReleaseInstance(gameObject);
				} else {
					destroyed = true;
					Destroy(gameObject);
				}
				break;
			}
		}
	}

	public void ReleaseObjectDelayed(float a_delay = 0.5f)
	{
		StartCoroutine(ReleaseDelayed(a_delay));
	}
	
	public virtual void OnResetFromTemplate(GameObject template) {
	}
	
	/// <summary>
	/// Reuse path that clears released so the object can be released again. It reapplies base rates
	/// and reshows hidden objects only after Start has run.
	/// </summary>
	public void ResetFromTemplate(GameObject template, GameObjectPool.Pool pool) {
		this.pool = pool;
		released = false;
		transform.localScale = template.transform.localScale;

		if(initialized) {
			for(int i=0;particleSystems != null && i<particleSystems.Length;i++) {
				ParticleSystem p = particleSystems[i];

                if (p == null)
                {
                    continue;
                }
				ParticleSystem.MinMaxCurve rate = p.emission.rate;
				rate.constant = emitRates[i];
				ParticleSystem.EmissionModule emission = p.emission;
				emission.rate = rate;
				p.Stop(true);
				// Each system is stopped and then replayed with a 0.1 s start delay, so the effect
				// starts again from its beginning.
				p.startDelay = .1f;
				p.Play(true);
			}
			// show objects
			for(int i=0;hideOnRelease != null && i<hideOnRelease.Length;i++) {
                if (hideOnRelease[i] == null)
                {
                    continue;
                }
				hideOnRelease[i].SetActive(true);
			}
		}

		OnResetFromTemplate(template);
		
		if(autoDestroy > 0) {
			// When autoDestroy is above zero, a timer calls ReleaseObject after that many seconds.
			GameUtils.AddTimer(ReleaseObject, "OPB:ReleaseObject", autoDestroy, false, -1f, true);
		}
	}
	
	/// <summary>
	/// True only after Start found at least one particle system.
	/// </summary>
	public bool hasParticles {
		get {
			return particleSystems != null;
		}
	}
}
